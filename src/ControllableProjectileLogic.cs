/*
 * Projectile steered by its source's aiming direction during a control window. ShootProjectile
 * resets the steering state, schedules self-destruction after controlTimer unless ReadyToTrigger
 * is set, and hands off to the base class. Update counts curControlTime down and scales the
 * reticle by a logistic curve of elapsed time plus a decaying flare offset. FixedUpdate sets
 * velocity to a forward dash along the shot direction plus accumulated sideways influence, both
 * scaled by that curve squared. Trigger entries are ignored, and DoVolley and DoFizzle end the
 * projectile by deactivating it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControllableProjectileLogic : ProjectileLogic
{
    public bool ReadyToTrigger { get; set; }
    public float controlTimer = 1;
    public Transform reticleIndicator;
    public float delay;

    float curControlTime;
    Rigidbody2D rb;

    Vector3 influence = Vector3.zero;

    bool flared = false;
    float indicatorFlare = 0;
    Vector2 dir;

    protected override void Awake()
    {
        base.Awake();
        rb = GetComponent<Rigidbody2D>();
    }

    public override void ShootProjectile(Vector2 velocity, DamageInfo dInfo, List<BuffData> targetBuffs)
    {
        if (!ReadyToTrigger)
        {
            Invoke("ControllableProjectileLogicDestroy", controlTimer);
        }

        dir = velocity.normalized;
        influence = Vector2.zero;
        flared = false;
        indicatorFlare = 0;
        if (reticleIndicator != null)
        {
            reticleIndicator.localScale = Vector3.one * 0.001f;
        }

        base.ShootProjectile(velocity, dInfo, targetBuffs);
    }

    void ControllableProjectileLogicDestroy()
    {
        Destroy(gameObject);
    }

    protected override void OnTriggerEnter2D(Collider2D col)
    {
        
    }

    protected virtual void OnEnable()
    {
        curControlTime = controlTimer;
    }

    float SizeCurve(float t)
    {
        // Logistic curve centered at delay with slope 8. With delay 0.5, t = 0 gives about 0.018,
        // t = 0.5 gives 0.5 and t = 1 gives about 0.982.
        return 1 / (1 + Mathf.Exp(-8 * (t - delay)));
    }

    protected override void Update()
    {
        if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
        {
            return;
        }

        curControlTime = Mathf.Max(0, curControlTime - Time.deltaTime);

        // Elapsed fraction from 0 to 1; for example, controlTimer 1 with 0.25 seconds left gives t
        // = 0.75.
        float t = 1 - curControlTime / controlTimer;

        float flareTarget = flared ? -1 : 0;
        // Frame-rate independent decay: the gap to the target shrinks by a factor of 0.00001 per
        // second. After FlareIndicator the target becomes -1, so the added +1 fades and then pulls
        // the reticle smaller.
        indicatorFlare = flareTarget + (indicatorFlare - flareTarget) * Mathf.Pow(0.00001f, Time.deltaTime);

        if (reticleIndicator != null)
            reticleIndicator.localScale = Vector3.one * (SizeCurve(t) + indicatorFlare);
    }

    void FixedUpdate()
    {
        // Without a source the velocity is left as the base shot set it.
        if (source)
        {
            float t = 1 - curControlTime / controlTimer;
            float s = SizeCurve(t);
            s *= s;

            // Forward speed ramps up to 10 as the curve approaches 1.
            Vector3 dashMomentum = (Vector3)dir * s * 10;
            influence += (Vector3)source.AimingDirection * Time.deltaTime * 20 * s;
            // Removing the component along dir keeps the steering purely sideways, so aiming
            // cannot speed up or reverse the dash.
            influence -= Vector3.Project(influence, (Vector3)dir);

            rb.velocity = dashMomentum + influence;
        }
    }

    protected void FlareIndicator()
    {
        indicatorFlare += 1;
        flared = true;
    }

    public virtual void DoVolley()
    {
        gameObject.SetActive(false);
    }

    public virtual void DoFizzle()
    {
        gameObject.SetActive(false);
    }
}

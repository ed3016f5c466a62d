/*
 * Moves a lobbed projectile along the ground at a fixed speed while a child lifter traces bounces
 * of halving height, and deals area damage once, when the first lob ends. Contact triggers are
 * ignored, so the landing cast is the only hit this class makes.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobberProjectileLogic : ProjectileLogic
{
    const float LobTime = 1.25f;
    const float LobHeight = 1.5f;
    const float Radius = 1f;
    const float LobDistance = 4.25f;

    public Transform lifter;

    bool landed = false;

    Vector2 forcedVelocity;

    public override void ShootProjectile(Vector2 velocity, DamageInfo dInfo, List<BuffData> targetBuffs)
    {
        base.ShootProjectile(velocity, dInfo, targetBuffs);
        if (velocity != Vector2.zero)
        {
            // Speed is fixed so that the first lob covers LobDistance: 4.25 / 1.25 = 3.4 units per
            // second, whatever speed was passed in.
            forcedVelocity = velocity.normalized * LobDistance / LobTime;
            GetComponent<Rigidbody2D>().velocity = forcedVelocity;
        }
    }
    protected override void OnTriggerEnter2D (Collider2D col){}

    protected override void Update()
    {
        base.Update();

        if (!landed && t > LobTime)
        {
            landed = true;
            // A cast distance of 0 turns this into an overlap test of a radius-1 circle at the
            // landing point, and knockback is computed from each hit collider's own position.
            RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.position, Radius, Vector2.up, 0, (int)damageLayerMask);
            foreach(RaycastHit2D h in hits)
            {
                dInfo.damageData.targetPos = h.collider.transform.position;
                dInfo.damageData.impactPosition = h.point;
                dInfo.CalcKnockback();
                h.collider.gameObject.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
            }
            if (impactFX != null)
                Instantiate(impactFX, transform.position, Quaternion.identity);
            if (abm)
                abm.Play("damage");
        }

		transform.rotation = Quaternion.identity;

        // Each bounce is the parabola 6p(1-p), peaking at 1.5 and halved for every finished lob:
        // at t = 1.875, rep = 1 and p = 0.5, so height = 0.75.
        float rep = Mathf.Floor(t / LobTime); 
        float p = Mathf.Repeat(t / LobTime, 1);
        float height = Mathf.Abs(-6 * p * (1 - p)) * Mathf.Pow(0.5f, rep);
        lifter.localPosition = new Vector3(0, height, 0);

        // Velocity is reapplied every frame, so collisions cannot change the course beyond one
        // frame, and the projectile stands still while input is locked.
        if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
            GetComponent<Rigidbody2D>().velocity = Vector3.zero;
        else
            GetComponent<Rigidbody2D>().velocity = forcedVelocity;
    }
}

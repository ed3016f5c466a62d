/*
 * A boss attack that waits at its start point, lowers its warning sprite as the phase countdown
 * runs out, then sweeps from the start transform to the end transform firing pairs of spiralling
 * projectiles. BossPhase drives it through UpdateCountdown during preparation and BeginAttack when
 * the attack window opens; Update advances the sweep and places the sprite every frame.
 */
using UnityEngine;

public class BossPhaseAttack : MonoBehaviour
{
    [SerializeField]
    private ProjectileLogic projectilePrefab;
    [SerializeField]
    private GameObject attackSpritePrefab;
    [SerializeField]
    private Transform startTransform;
    [SerializeField]
    private Transform endTransform;

    /// <summary>
    /// Zero means no attack is running: BeginAttack sets it and Update clears it when the time is
    /// used up.
    /// </summary>
    private float duration;
    private float timeSpent;
    private Animator attackSprite;
    private const float spriteInitialHeight = 3f;
    private Vector2 attackPosition;
    /// <summary>
    /// Holds the eased progress (0 to 1) at which the last projectile pair fired, not a time in
    /// seconds.
    /// </summary>
    private float lastShotTime;
    private float spriteHeight = spriteInitialHeight;
    private const float shotInterval = 0.1f;

    public void Start()
    {
        attackPosition = startTransform.transform.position;
        attackSprite = Instantiate<GameObject>(attackSpritePrefab).GetComponent<Animator>();
        attackSprite.transform.parent = transform;
        RefreshSprite();
    }

    public void UpdateCountdown(float timeUntilAttack)
    {
        // Only the last second actually moves the sprite, because the input is clamped to 0..1.
        // From 5 down to 1 second left the height stays 3, and at 0.5 seconds left it is 1.5.
        if (timeUntilAttack <= 5f)
        {
            attackSprite.SetTrigger("Awaken");
            spriteHeight = SmootherStep(timeUntilAttack) * spriteInitialHeight;
        }
    }

    public void BeginAttack(float time)
    {
        Debug.LogWarning("BossPhaseAttack BeginAttack");
        duration = time;
        timeSpent = 0f;
        attackSprite.SetTrigger("Awaken");
        attackSprite.SetTrigger("Active");
        spriteHeight = 0f;
    }

    private void Update()
    {
        if (duration != 0f)
        {
            timeSpent += Time.deltaTime;

            if (timeSpent < duration)
            {
                UpdateAttack();
            }
            else
            {
                duration = 0f;
                attackSprite.SetTrigger("Disappear");
            }
        }

        RefreshSprite();
    }

    private void RefreshSprite()
    {
        attackSprite.transform.position = attackPosition + Vector2.up * spriteHeight;
    }

    private float SmootherStep(float t)
    {
        t = Mathf.Clamp01(t);
        float t3 = t * t * t;
        float t4 = t3 * t;
        float t5 = t4 * t;
        // Quintic ease with zero slope at both ends: 0 gives 0, 0.5 gives 0.5, and 1 gives 1.
        return 6f * t5 - 15f * t4 + 10 * t3;
    }

    private void UpdateAttack()
    {
        float t = SmootherStep(timeSpent / duration);
        Vector2 startPosition = startTransform.transform.position;
        Vector2 endPosition = endTransform.transform.position;

        // Shots are spaced evenly in eased progress, 0.1/duration apart (about 0.011 for a
        // 9-second attack), so roughly 90 pairs fire. More of them fire per second mid-sweep,
        // where the easing is steepest, and the loop catches up when a frame skips several slots.
        while (lastShotTime + shotInterval / duration <= t)
        {
            lastShotTime += shotInterval / duration;

            attackPosition = Vector2.Lerp(startPosition, endPosition, t);

            Vector2 stepToward = (endPosition - startPosition).normalized;

            // The two projectiles turn away from the sweep direction in opposite senses by 720
            // degrees times progress, e.g. ±180 degrees at a quarter of the way, for two full
            // turns over the attack.
            ShootProjectile(attackPosition, Quaternion.Euler(0f, 0f, 720f * lastShotTime) * stepToward);
            ShootProjectile(attackPosition, Quaternion.Euler(0f, 0f, -720f * lastShotTime) * stepToward);
        }
    }

    private void ShootProjectile(Vector2 position, Vector2 direction)
    {
        // Each projectile deals 10 physical damage with 0.5 knockback, aimed from its spawn point
        // along direction.
        DamageInfo info = new DamageInfo(transform, AttackType.Physical, position, position + direction, 10);
        info.damageData.knockbackAmount = 0.5f;
        info.CalcKnockback();
        ProjectileLogic projectile = (ProjectileLogic)GameObject.Instantiate(projectilePrefab, position, transform.rotation);
        projectile.transform.parent = SceneParent.InstanceTransform;
        projectile.ShootProjectile(direction, info, null);
    }
}

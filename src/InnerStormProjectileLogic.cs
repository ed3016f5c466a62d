/*
 * Drives a freezing projectile that orbits its owner until told to release, then flies out and can
 * home on a target, or is pulled into a target transform and destroyed. Each physics step
 * FixedUpdate picks one of three modes: approach when ApproachTarget has set a transform, free
 * flight once released, and otherwise orbit around the owner. ReleaseInDirection only arms the
 * release, and the launch itself waits until the orbit lines up with the requested direction. When
 * GameSync exists, the projectile is added to the owner's SnowdancerControls online list when shot
 * and removed when it is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class InnerStormProjectileLogic : ProjectileLogic
{
    private PlayerControls playerControls;
    Rigidbody2D rigidbody;
    bool releasing = false;
    bool released = false;
    Vector2 releaseDirection;
    Transform approachTarget;
    Transform homingTarget;
    public bool AllowHoming { get; set; }

	public override void ShootProjectile(Vector2 velocity, DamageInfo dInfo, List<BuffData> targetBuffs)
    {
        // Every hit from this projectile is flagged as freezing, and the owner's controls are
        // looked up from the damage source slot so their transform can serve as the orbit centre.
        dInfo.damageData.isFreezing = true;
        playerControls = (PlayerControls)(PlayerManager.GetPlayerInSlot(dInfo.damageData.damageSourcePlayerSlot).controls);
        rigidbody = GetComponent<Rigidbody2D>();
        transform.position += 0.1f * (Vector3)Random.insideUnitCircle;
        base.ShootProjectile(velocity, dInfo, targetBuffs);
        // online sync
        if (GameSync.instance)
            playerControls.GetComponent<SnowdancerControls>().onlineProjectilesList.Add(this);
	}

    public void ReleaseInDirection(Vector2 direction)
    {
        // Only the first call counts, so a later call cannot change the direction while the orbit
        // is still lining up.
        if (!releasing)
        {
            releasing = true;
            releaseDirection = direction.normalized;
        }
    }

    public void ApproachTarget(Transform target)
    {
        approachTarget = target;
    }

    void FixedUpdate()
	{
        // While input is locked no force is applied in any mode, so the body keeps whatever
        // velocity it had.
        if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
            return;

        if (approachTarget != null)
        {
            var dt = (Vector2)approachTarget.position - (Vector2)transform.position;
            if (dt.magnitude < .2f)
            {
                if (GameSync.instance)
                    playerControls.GetComponent<SnowdancerControls>().onlineProjectilesList.Remove(this);
                Destroy(gameObject);
                return;
            }

            // This step damps the velocity and adds a pull in proportion to the gap: with a 1-unit
            // gap and a 0.02 s step, 1 unit/s is added after the 10% cut.
            rigidbody.velocity *= .9f;
            rigidbody.velocity += dt * 50 * Time.deltaTime;
        }
        else if (released) 
        {
            rigidbody.velocity *= .95f;
            Vector2 homingDirection = releaseDirection;
            if (homingTarget)
            {
                homingDirection = (Vector2)(homingTarget.transform.position - transform.position).normalized;
            }
            rigidbody.velocity += homingDirection * 100 * Time.deltaTime;
        }
        else
        {
            var separation = rigidbody.position - (Vector2)playerControls.transform.position;
            float dist = separation.magnitude;
            Vector2 radialOut = separation.normalized;
            Vector2 orbitDir = (rigidbody.velocity - (Vector2)Vector3.Project(rigidbody.velocity, (Vector3)radialOut)).normalized;

            rigidbody.velocity *= .99f;
            // This adds a spring toward the owner that grows with distance, plus a small push
            // along the current tangent: at distance 1 and a 0.02 s step it adds 4 units/s inward
            // and 0.5 units/s along the orbit.
            rigidbody.velocity += 100 * Time.deltaTime * (2 * radialOut * -dist + orbitDir / 4);
            Vector2 p = rigidbody.velocity.normalized;
            Vector2 destRelease = (Vector2)playerControls.transform.position + releaseDirection * 4;
            Vector2 opp = (destRelease - (Vector2)transform.position).normalized;
            // Launch happens only once the heading is within 25 degrees of the bearing to the
            // point 4 units from the owner along the release direction.
            if (releasing && Vector2.Angle(p, opp) < 25)
            {
                released = true;
                // The launch direction overshoots that bearing by half its difference from the
                // current heading. releaseDirection is then set to the pre-launch heading, which
                // the released branch steers along when no homing target is found.
                releaseDirection = (opp + (opp - p) / 2).normalized;
                rigidbody.velocity = releaseDirection * rigidbody.velocity.magnitude;
                releaseDirection = p;
                if (AllowHoming)
                {
                    // This sweeps a radius-2 circle 12 units ahead against the projectile's layer
                    // mask, and the first hit becomes the homing target.
                    var ray = Physics2D.CircleCast(transform.position, 2, rigidbody.velocity.normalized, 12,
                        LayerMask.GetMask(layerName));
                    if (ray.transform != null)
                    {
                        homingTarget = ray.transform;
                    }
                }
            }
        }
	}

	protected override void DestroyProjectile()
    {
        base.DestroyProjectile();

        // online sync
        if (GameSync.instance)
            playerControls.GetComponent<SnowdancerControls>().onlineProjectilesList.Remove(this);
	}
}

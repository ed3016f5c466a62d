/*
 * Charged dash attack: with enough energy it spends activateCost, sets the charge animation, arms
 * the charge collider, restarts dash smoke and dashes toward the nearest enemy along the facing
 * direction while making the owner invulnerable. ContinueSkill damages every object currently held
 * by the charge collider's manager, once per call. DeactivateSkill turns energy charging back on
 * and empties that list.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class WitchChargeAttack : SkillBasicMeleeAttack
{
    public BuffData buffData;
    public ChargeLevelData[] chargeLevels;
    /// <summary>
    /// Strength passed to ApplyDirForce for the dash.
    /// </summary>
    public float dashDirForce = 75;
    public float maxChargeTime = 1.5f;

    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        if (baseMovementManager.baseStats.stats.Energy >= activateCost)
        {
            // Energy is spent first; with too little the method returns null and nothing else
            // happens.
            baseMovementManager.baseStats.stats.Energy -= activateCost;

            // Unlike the blood field skill, the animation index is not advanced here.
            baseMovementManager.animator.SetInteger("SkillNumber", skillAnimationIndexList[currentAnimationIndex]);
            baseMovementManager.animator.SetBool("ChargeAttack", true);
            baseMovementManager.animator.SetTrigger("Attack");
            
            // The dash relies on PlayerControls members such as chargeCollider and footParticles.
            PlayerControls pc = baseMovementManager as PlayerControls;
            // Enable & Clear hit colliders
            if (pc.chargeCollider)
            {
                // Enabling and clearing the list means only objects touched during this charge are
                // damaged; the manager is pointed at this skill instance.
                pc.chargeCollider.GetComponent<Collider2D>().enabled = true;
                pc.chargeCollider.GetComponent<ChargeColliderManager>().collidingGameObjects.Clear();
                pc.chargeCollider.GetComponent<ChargeColliderManager>().skill = this;
            }

            // Dash smoke
            if (pc.footParticles != null)
            {
                // Emission scales with speed: velocity magnitude 3 gives rate 60. Toggling the
                // object off and on restarts the particles.
                pc.footParticles.emissionRate = 20 * pc.GetComponent<Rigidbody2D>().velocity.magnitude;
                pc.footParticles.enableEmission = true;
                pc.footParticles.gameObject.SetActive(false);
                pc.footParticles.gameObject.SetActive(true);
            }

            // Direction of stab towards nearest enemy
            RaycastHit2D ray;
            Vector2 direction;
            
            direction = pc.FacingDirection;
            // Casts a 0.15-radius circle up to 10 units along the facing direction, hitting only
            // the Enemy layer; on a hit the dash aims at that enemy instead.
            ray = Physics2D.CircleCast(baseMovementManager.transform.position,
                0.15f, direction, 10, LayerMask.GetMask("Enemy"));
            if (ray.transform != null)
            {
                direction =
                    (ray.transform.position - baseMovementManager.transform.position).normalized;
            }

            // Animator faces the chosen dash direction.
            pc.animator.SetFloat("MoveX", direction.x);
            pc.animator.SetFloat("MoveY", direction.y);
            
            pc.ApplyDirForce(dashDirForce, direction.normalized, 0.275f);
            pc.baseStats.isInvulnerable = true;
            PlaySound(baseMovementManager, "chargedActivate");
            
            SpawnEffectPrefabs(baseMovementManager, aggregateData);
            ActivateBuffs(baseMovementManager, selfBuffs);
            // skillObj points back to this skill.
            return new ActiveSkill(id){skillObj = this};
        }

        return null;
    }

    public override ActiveSkill ContinueSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        // Hurt enemies when invulnerable
        foreach (GameObject enemy in baseMovementManager.chargeCollider.GetComponent<ChargeColliderManager>()
                     .collidingGameObjects)
        {
            // Destroyed objects left in the list are skipped.
            if (enemy == null)
                continue;

            // A fresh DamageInfo is built per enemy on every call, so an enemy still in the list
            // is hit again next call.
            DamageInfo dInfo = new DamageInfo(baseMovementManager, this, aggregateData);
            Debug.LogWarning("hurtPause: " + dInfo.damageData.hurtPauseDuration);
            Debug.LogWarning("stun: " + dInfo.damageData.stunDuration);
            enemy.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
        }
        
        // The base is called without aggregateData.
        return base.ContinueSkill(baseMovementManager);
    }

    public override void DeactivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        baseMovementManager.baseStats.allowEnergyCharge = true;
        // Cleared so the next charge starts with no leftover targets.
        baseMovementManager.chargeCollider.GetComponent<ChargeColliderManager>().collidingGameObjects.Clear();
        base.DeactivateSkill(baseMovementManager);
    }
}

/*
 * Melee stab: SetupSkill copies the collider leniency to the owner and shows extra attack sprites
 * when it is positive. ActivateSkill, gated on energy, stores the aim direction in the animator,
 * starts attack colliders on layerName and disables the charge collider; DeactivateSkill stops the
 * colliders. On each damaged enemy the owner is pushed back against the stored stab direction and
 * may gain energy.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class WitchMeleeAttack : SkillBasicMeleeAttack
{
    /// <summary>
    /// These fields are kept out of JSON.
    /// </summary>
    [JsonIgnore]
    public BuffData buffData;
    [JsonIgnore]
    public ChargeLevelData[] chargeLevels;
    [JsonIgnore]
    public int attackColliderLeniency;
    [JsonIgnore]
    public float maxChargeTime = 1.5f;
    public override void SetupSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        base.SetupSkill(bmm, aggregateData);
        bmm.attackColliderLeniency = attackColliderLeniency;
        // Extra sprites appear only for leniency above zero.
        if (bmm.attackColliderLeniency > 0)
        {
            bmm.GetComponent<AttackSpriteManager>().ShowAdditionalSprites();
        }
    }

    public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        // Only gates on energy; below activateCost the method returns null.
        if (bmm.baseStats.stats.Energy >= activateCost)
        {
            // Sprite for melee stab changes depending on aiming direction
            Vector2 direction = bmm.AimingDirection;
            // Also read back in OnDamageEnemy to find the stab direction.
            bmm.animator.SetFloat("StabX", direction.x);
            bmm.animator.SetFloat("StabY", direction.y);

            // Set skill number
            bmm.animator.SetInteger("SkillNumber", skillAnimationIndexList[currentAnimationIndex]);
            bmm.animator.SetBool("ChargeAttack", true);
            bmm.animator.SetTrigger("Attack");

            // Prepare stab
            bmm.StartAttackColliders(layerName);

            // disable charge collider
            if (bmm.chargeCollider)
            {
                // Turned off and cleared so hits gathered by the charge collider do not apply
                // during the stab.
                bmm.chargeCollider.GetComponent<Collider2D>().enabled = false;
                bmm.chargeCollider.GetComponent<ChargeColliderManager>().collidingGameObjects.Clear();
            }

            PlaySound(bmm, "activate");
            ActivateBuffs(bmm, selfBuffs);
            return new ActiveSkill(id){skillObj = this};
        }

        return null;
    }

    public override void DeactivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        // Colliders stop before the base deactivation runs.
        bmm.StopAttackColliders();
        base.DeactivateSkill(bmm, aggregateData);
    }

    protected override void OnDamageEnemy(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData, 
        GameObject enemy)
    {
        // Reverse previous force from attack colliders
        Vector2 direction = new Vector2(bmm.animator.GetFloat("StabX"), bmm.animator.GetFloat("StabY"));
        // Example: stab (0.7,0.7) pushes the owner along (-0.7,-0.7) by momentumAmount.
        bmm.ApplyForceOverTime(momentumAmount, -direction, 0.1f);
        if (aggregateData != null)
        {
            // Each damaged enemy grants spawnCountBonus energy, e.g. 1 per hit.
            bmm.baseStats.stats.Energy += aggregateData.spawnCountBonus;
        }
    }
}

/*
 * Sustained spin attack built on the character's chargeCollider. Activation enables the collider,
 * applies selfBuffs and returns a new ActiveSkill without calling the base activation. Each
 * continue drains sustainCost energy and damages every object the ChargeColliderManager lists as
 * colliding. Once energy is zero or below, the skill deactivates, which hides the collider.
 */
using UnityEngine;

public class Tornado : AttackSkillInfo
{
    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        if (baseMovementManager.chargeCollider)
        {
            baseMovementManager.chargeCollider.SetActive(true);
        }
        // Built here rather than by the base activation, so no energy check runs at the start.
        ActiveSkill returnSkill = new ActiveSkill(id);
        returnSkill.skillObj = this;
        ActivateBuffs(baseMovementManager, selfBuffs);
        return returnSkill;
    }

    public override ActiveSkill ContinueSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        if (baseMovementManager.chargeCollider)
        {
            baseMovementManager.baseStats.stats.Energy -= sustainCost;
            foreach (GameObject gameobj in baseMovementManager.chargeCollider.GetComponent<ChargeColliderManager>().collidingGameObjects)
            {
                // Destroyed objects can stay in the list, so they are skipped.
                if (gameobj == null) continue;
                // A new DamageInfo is made for each target.
                DamageInfo dInfo = new DamageInfo(baseMovementManager, this, aggregateData);
                gameobj.SendMessage("Damage", (dInfo), SendMessageOptions.DontRequireReceiver);
            }
            if (baseMovementManager.baseStats.stats.Energy <= 0)
            {
                DeactivateSkill(baseMovementManager);
            }
        }
        return base.ContinueSkill(baseMovementManager);
    }

    public override void DeactivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        if (baseMovementManager.chargeCollider)
        {
            baseMovementManager.chargeCollider.SetActive(false);
            Debug.Log("Deactivating");
        }
        base.DeactivateSkill(baseMovementManager);
    }
}

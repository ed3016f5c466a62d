/*
 * Charge-melee version of the dash: it checks the energy cost, resets the "DashStop" animator flag
 * and puts the character on the "PlayerEvasion" layer before the charge-melee base activation. The
 * "Player" layer comes back on ContinueSkill and on DeactivateSkill, so evasion lasts only from
 * activation to the first continue or the end.
 */
using UnityEngine;

public class DashAttack : SkillChargeMeleeAttack
{
    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {

        int energyCost = activateCost - (aggregateData != null ? aggregateData.activeCostReduction : 0);
        // Below the cost it returns null silently, with no stamina sound.
        if (baseMovementManager.baseStats.stats.Energy < energyCost)
        {
            return null;
        }

        baseMovementManager.animator.SetBool("DashStop", false);
        baseMovementManager.gameObject.layer = LayerMask.NameToLayer("PlayerEvasion");

        return base.ActivateSkill(baseMovementManager, aggregateData);
    }

    public override ActiveSkill ContinueSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData)
    {
        baseMovementManager.gameObject.layer = LayerMask.NameToLayer("Player");
        return base.ContinueSkill(baseMovementManager, aggregateData);
    }

    public override void DeactivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        baseMovementManager.gameObject.layer = LayerMask.NameToLayer("Player");
        base.DeactivateSkill(baseMovementManager, aggregateData);
    }
}

/*
 * Short evasive hop: with enough energy it makes the player invulnerable, moves it to the
 * "PlayerEvasion" layer, nudges it hopDistance along its facing over dashTimer and returns the
 * base ActiveSkill. Otherwise it plays the stamina-needed sound and returns null.
 */
using UnityEngine;
using System;

public class SongweaverHop : BasicSkillInfo
{
    /// <summary>
    /// Distance in world units, multiplied by the facing vector passed to Nudge.
    /// </summary>
    public float hopDistance = 4;

    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        int energyCost = activateCost - (aggregateData != null ? aggregateData.activeCostReduction : 0);
        if (baseMovementManager.baseStats.stats.Energy >= energyCost)
        {
            PlayerControls pc = baseMovementManager as PlayerControls;
            pc.baseStats.isInvulnerable = true;
            pc.gameObject.layer = LayerMask.NameToLayer("PlayerEvasion");
            pc.Nudge(hopDistance * pc.FacingDirection, pc.dashTimer);
            pc.abm.Play(audioBank.GetClip(String.Empty));
            return base.ActivateSkill(baseMovementManager, aggregateData);
        }
        else
        {
            UIManager.PlayStaminaNeededSound();
        }
        return null;
    }

    public override void DeactivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        // Upgrade data is not forwarded to the base deactivation.
        base.DeactivateSkill(baseMovementManager, null);
    }
}

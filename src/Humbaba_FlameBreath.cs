/*
 * Plays the audio manager's "Activate" clip, then runs the inherited activation without upgrade
 * data.
 */
using UnityEngine;

public class Humbaba_FlameBreath : AttackSkillInfo
{
	public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
	{
		baseMovementManager.abm.Play("Activate"); // declared in special audio bank

		return base.ActivateSkill(baseMovementManager);
	}
}

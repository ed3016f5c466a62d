/*
 * Aims the arm blade at the current aiming input before the inherited activation runs.
 */
using UnityEngine;

public class LavaGiant_ArmBlade : SkillBasicMeleeAttack
{
	public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
	{
		LavaGiantControls lgc = baseMovementManager as LavaGiantControls;

		float angle =Vector2.Angle(Vector2.right, lgc.AimingInput);
		// Vector2.Angle is unsigned (0 to 180), so the sign of y makes aims below the axis
		// negative, e.g. (0, -1) gives -90.
		angle *= Mathf.Sign(lgc.AimingInput.y);
		lgc.SetArmBladeAngle(angle);

		return base.ActivateSkill(baseMovementManager, aggregateData);
	}
}

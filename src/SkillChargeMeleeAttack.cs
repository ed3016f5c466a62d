/*
 * A charge runs in phases. Activation points the character's ChargeColliderManager at this skill,
 * empties its list and switches the collider on. Delayed activation pushes the character with
 * chargeSpeed along the normalized aim for time seconds. Each continuation sends Damage to every
 * non-null object the collider holds, and deactivation empties the list again. ApplyForceOverTime
 * is the override point for the push.
 */
using UnityEngine;
using Newtonsoft.Json;

// A charge: the character rushes along its aim with the charge collider on, hurting what it runs into.
public class SkillChargeMeleeAttack : AttackSkillInfo
{
	[JsonIgnore] public float chargeSpeed = 50f;	// force of the rush
	[JsonIgnore] public float time = 0.3f;			// seconds the force is applied

	public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		ActiveSkill activeSkill = base.ActivateSkill(bmm, aggregateData);
		// Collider work happens only when the base activation succeeded and the character has a
		// charge collider.
		if(activeSkill != null && bmm.chargeCollider)
		{
			ChargeColliderManager ccm = bmm.chargeCollider.GetComponent<ChargeColliderManager>();
			if(ccm != null)
			{
				ccm.skill = this;
				// Emptying here and on deactivation keeps objects touched in an earlier charge out
				// of this one.
				ccm.collidingGameObjects.Clear();
			}
			bmm.chargeCollider.SetActive(true);
		}
		return activeSkill;
	}

	public override void DelayedActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		base.DelayedActivateSkill(bmm, aggregateData);
		ApplyForceOverTime(bmm, bmm.AimingDirection.normalized);
	}

	public override ActiveSkill ContinueSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		ChargeColliderManager ccm = bmm.chargeCollider ? bmm.chargeCollider.GetComponent<ChargeColliderManager>() : null;
		if(ccm != null)
		{
			// Nothing is removed from the list here, so an object still held gets Damage on each
			// continuation.
			foreach(GameObject enemy in ccm.collidingGameObjects)
			{
				if(enemy == null)
				{
					continue;
				}
				DamageInfo dInfo = new DamageInfo(bmm, this, aggregateData);
				dInfo.damageData.targetPos = enemy.transform.position;
				dInfo.damageData.impactPosition = enemy.transform.position;
				// Both positions are the enemy's own, set before the knockback is worked out from
				// them.
				dInfo.CalcKnockback();
				enemy.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
			}
		}
		return base.ContinueSkill(bmm, aggregateData);
	}

	public override void DeactivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		if(bmm.chargeCollider)
		{
			ChargeColliderManager ccm = bmm.chargeCollider.GetComponent<ChargeColliderManager>();
			if(ccm != null)
				ccm.collidingGameObjects.Clear();
		}
		base.DeactivateSkill(bmm, aggregateData);
	}

	protected virtual void ApplyForceOverTime(BaseMovementManager bmm, Vector2 dir)
	{
		bmm.ApplyForceOverTime(chargeSpeed, dir, time);
	}
}

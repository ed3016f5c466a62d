/*
 * A press first checks energy against the upgrade-reduced cost. It then spawns a reticle, launches
 * it along the aim and stores it for that character. On release the character's reticle is taken
 * out of the map. If it is still active, it fires through OnReticleTrigger when energy covers the
 * cost, and fizzles otherwise. Energy is spent only when the reticle fires, not on the press.
 */
using UnityEngine;
using System.Collections.Generic;

// A steered shot: pressing sends out a reticle the player steers; releasing triggers it where it is.
public class SkillControllableProjectileAttack : AttackSkillInfo
{
	// the reticle each character has out (the skill asset is shared)
	private Dictionary<BaseMovementManager, ControllableProjectileLogic> reticles = new Dictionary<BaseMovementManager, ControllableProjectileLogic>();

	public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		// Cost is activateCost minus activeCostReduction, so 30 with a reduction of 5 needs 25
		// energy; without upgrade data the full cost applies.
		int cost = activateCost - (aggregateData != null ? aggregateData.activeCostReduction : 0);
		if(bmm.baseStats.stats.Energy < cost)
		{
			return null;
		}

		GameObject reticlePrefab = GetSkillPrefab(aggregateData);
		if(reticlePrefab == null)
		{
			return null;
		}

		bmm.animator.SetTrigger("Attack");
		PlaySound(bmm, "activate");

		Vector3 pos = bmm.projSpawnParent != null ? bmm.projSpawnParent.position : bmm.transform.position;
		GameObject obj = (GameObject)GameObject.Instantiate(reticlePrefab, pos, Quaternion.identity);
		obj.transform.SetParent(SceneParent.InstanceTransform);
		ControllableProjectileLogic reticle = obj.GetComponent<ControllableProjectileLogic>();
		if(reticle != null)
		{
			reticle.ShootProjectile(bmm.AimingDirection.normalized, new DamageInfo(bmm, this, aggregateData), targetBuffs);
			// Keyed by character, so a shared skill asset can hold one reticle per character at
			// once; a second press by the same character replaces its stored entry.
			reticles[bmm] = reticle;
		}

		// The ActiveSkill is returned even if the prefab lacks ControllableProjectileLogic; then
		// no reticle is stored and release fires nothing.
		return new ActiveSkill(id) { skillObj = this };
	}

	public override void DeactivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		ControllableProjectileLogic reticle;
		if(reticles.TryGetValue(bmm, out reticle))
		{
			// The entry is removed before firing, so a second deactivation for the same character
			// finds nothing.
			reticles.Remove(bmm);
			if(reticle != null && reticle.gameObject.activeSelf)
			{
				int cost = activateCost - (aggregateData != null ? aggregateData.activeCostReduction : 0);
				if(bmm.baseStats.stats.Energy >= cost)
					OnReticleTrigger(bmm, aggregateData, reticle);
				else
					reticle.DoFizzle();
			}
		}
		base.DeactivateSkill(bmm, aggregateData);
	}

	// the player let go: the reticle fires where it is
	protected virtual void OnReticleTrigger(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData, ControllableProjectileLogic reticle)
	{
		reticle.DoVolley();
		// The same reduced cost that DeactivateSkill checked is taken here.
		bmm.baseStats.stats.Energy -= activateCost - (aggregateData != null ? aggregateData.activeCostReduction : 0);
	}
}

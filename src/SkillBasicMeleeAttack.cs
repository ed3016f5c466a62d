/*
 * Each object is damaged at most once per trigger, even when several colliders hold it. A swing
 * only does its work in OnAttackTriggered. Activation and deactivation just open and close the
 * colliders for layerName. If no collider has an AttackColliderManager, a circle cast ahead of the
 * character takes their place. Subclasses react to every enemy hit through OnDamageEnemy.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

// A close attack: the swing opens the character's attack colliders and hits what they hold when the attack triggers.
public class SkillBasicMeleeAttack : AttackSkillInfo
{
	[JsonIgnore] public float momentumAmount;		// push forward on the swing

	public override void SetupSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
	{
		base.SetupSkill(bmm, aggregateData);
		// The mask is built from layerName only when none was set, so a mask assigned directly is
		// kept.
		if(layerMask.value == 0 && !string.IsNullOrEmpty(layerName))
			layerMask = LayerMask.GetMask(layerName);
	}

	public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		ActiveSkill activeSkill = base.ActivateSkill(bmm, aggregateData);
		// Colliders open only when the base activation returned an ActiveSkill, so a refused
		// activation leaves them closed.
		if(activeSkill != null && !string.IsNullOrEmpty(layerName))
			bmm.StartAttackColliders(layerName);
		return activeSkill;
	}

	public override void OnAttackTriggered(BaseMovementManager bmm, int attackDirection, SkillUpgradeAggregateData aggregateData = null)
	{
		base.OnAttackTriggered(bmm, attackDirection, aggregateData);

		if(momentumAmount != 0)
			bmm.ApplyForceOverTime(momentumAmount, bmm.FacingDirection, 0.1f);

		// hit also prevents double hits: if colliders A and B both hold enemy E, E is added and
		// damaged on A and skipped on B.
		List<GameObject> hit = new List<GameObject>();
		bool hasColliders = false;
		foreach(GameObject obj in bmm.attackColliders)
		{
			AttackColliderManager acm = obj != null ? obj.GetComponent<AttackColliderManager>() : null;
			if(acm == null)
			{
				continue;
			}
			hasColliders = true;
			foreach(GameObject enemy in acm.CollidingGameObjects)
			{
				if(!hit.Contains(enemy) && IsEnemyAttackable(enemy))
				{
					hit.Add(enemy);
					DamageEnemy(bmm, aggregateData, enemy);
				}
			}
		}

		// The cast is centred attackRange ahead along FacingDirection; for example, position
		// (2,0), facing (1,0) and range 1.5 give (3.5,0). On this path DamageEnemy is not used, so
		// each object left in hit gets OnDamageEnemy here.
		if(!hasColliders)
		{
			Vector2 position = (Vector2)bmm.transform.position + bmm.FacingDirection * attackRange;
			CircleCastAttack(bmm, aggregateData, position, null, hit);
			foreach(GameObject enemy in hit)
				OnDamageEnemy(bmm, aggregateData, enemy);
		}

		// OnAttackHit fires once per trigger however many enemies were hit, and not at all on a
		// miss.
		if(hit.Count > 0)
			OnAttackHit(bmm, aggregateData);
	}

	public override void DeactivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		bmm.StopAttackColliders();
		base.DeactivateSkill(bmm, aggregateData);
	}

	private void DamageEnemy(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData, GameObject enemy)
	{
		DamageInfo dInfo = new DamageInfo(bmm, this, aggregateData);
		dInfo.damageData.targetPos = enemy.transform.position;
		dInfo.damageData.impactPosition = enemy.transform.position;
		// Target and impact positions are both set to the enemy's position before CalcKnockback
		// runs.
		dInfo.CalcKnockback();
		enemy.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);

		BaseMovementManager enemyBmm = enemy.GetComponent<BaseMovementManager>();
		// Only targets with a BaseMovementManager get buffs; others still get the Damage message.
		if(enemyBmm)
			ActivateBuffs(enemyBmm, targetBuffs);

		OnDamageEnemy(bmm, aggregateData, enemy);
	}

	// called for every enemy the attack hits
	protected virtual void OnDamageEnemy(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData, GameObject enemy)
	{
	}
}

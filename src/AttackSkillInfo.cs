using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class AttackSkillInfo : BasicSkillInfo
{
	#region Public Variables

	[JsonIgnore] public AttackType type;								//the type of attack for this skill
	[JsonIgnore] public float selfKnockBackForce;						//the amount of knockback on self after using this attack

	[JsonIgnore] public float damageMultiplier = 1f;					//the multiplier used when dealing damage with this skill
	[JsonIgnore] public float attackRadius = 1;							//the radius of the attack
	[JsonIgnore] public float attackRange = 1;							//the range from the grid to use for attack
	[JsonIgnore] public float knockback = 1;							//the force of the knockback when hit with this attack
	[JsonIgnore] public float hurtPauseDuration = 0.1f;					//the amount of time the enemy would pause on hit
	[JsonIgnore] public float stunDuration = 0.2f;						//the amount of time the enemy would be stunned on hit
	
	[JsonIgnore] public bool ignoreShields;								//will ignore shields if set to true
	[JsonIgnore] public bool ignoreIFrames;								//will ignore iframes if set to true

	[JsonIgnore] public string layerName;								//the name of the layer we're masking against. Put it in this variable instead of setting it here.
																		//sometimes we don't have the layer ready at compile (ie. player/enemy layer). in that case,
																		//don't worry about setting 'layerMask'. Just use this string, and when the skill activates
																		//the function SetupLayerMask will be called, which sets the layerMask variable to this string
	[JsonIgnore] public LayerMask layerMask;							//the layermask (layer) to check against. Actually just an int because string didn't work

	#endregion
	
	#region Public Functions
	
	public virtual void OnAttackTriggered(BaseMovementManager bmm, int attackDirection, SkillUpgradeAggregateData aggregateData = null)
	{
		PlaySound(bmm, "attack");
	}
	
	public virtual void OnAttackHit(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{

	}
	#endregion
	
	#region Protected Functions
	
	protected bool IsEnemyAttackable(GameObject enemy)
	{
		return (enemy != null
		            && enemy.activeSelf
		            && enemy.GetComponent<Collider2D>().enabled
		            && !(enemy.layer == LayerMask.NameToLayer("PlayerEvasion"))
		        );
	}
	
	//damages every enemy within the attack radius around position
	protected void CircleCastAttack(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData, Vector2 position, DamageInfo baseDamageInfo = null, List<GameObject> enemiesAlreadyHit = null)
	{
		float _attackRadius = attackRadius;
		if(aggregateData != null)
			_attackRadius += aggregateData.attackRadiusBonus;
		
		RaycastHit2D[] hits = Physics2D.CircleCastAll(
			position,
			_attackRadius,
			Vector2.up,
			0f,
			layerMask);
		
		for(int i = 0; i < hits.Length; i++)
		{
			RaycastHit2D hit = hits[i];
			GameObject victim = hits[i].collider.gameObject;
			
			if(enemiesAlreadyHit == null || !enemiesAlreadyHit.Contains(victim)) {
				if(enemiesAlreadyHit != null)
					enemiesAlreadyHit.Add(victim);
				
				DamageInfo d = baseDamageInfo;
				if(d == null)
					d = new DamageInfo(bmm, this, aggregateData);
				
				// inject data into damage info
				d.damageData.targetPos = hits[i].collider.transform.position;
				d.damageData.impactPosition = hit.point;
				d.CalcKnockback();
					
				hits[i].collider.gameObject.SendMessage("Damage", d, SendMessageOptions.DontRequireReceiver);
					
				BaseMovementManager enemyBmm = hits[i].collider.gameObject.GetComponent<BaseMovementManager>();
				if(enemyBmm)
					ActivateBuffs(enemyBmm, targetBuffs);
			}
		}
	}
	
	#endregion
}

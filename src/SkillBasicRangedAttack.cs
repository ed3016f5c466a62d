/*
 * Fires one projectile each time the skill continues, before the base continuation runs.
 * ShootProjectile takes the prefab from GetSkillPrefab, which gets the upgrade data, and spawns it
 * at projSpawnParent or at the character. It then hands it to SpawnPrefab, which subclasses may
 * override. The default instantiates it under the scene parent and launches its ProjectileLogic
 * along the normalized aim with the skill's target buffs.
 */
using UnityEngine;

// A shot: when the attack continues, a projectile flies off in the aiming direction.
public class SkillBasicRangedAttack : AttackSkillInfo
{
	public override ActiveSkill ContinueSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		ShootProjectile(bmm, aggregateData);
		return base.ContinueSkill(bmm, aggregateData);
	}

	protected void ShootProjectile(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
	{
		GameObject projectile = GetSkillPrefab(aggregateData);
		// With no prefab the continuation still runs; only the shot is skipped.
		if(projectile == null)
		{
			return;
		}

		Vector3 pos = bmm.projSpawnParent != null ? bmm.projSpawnParent.position : bmm.transform.position;
		Vector2 dir = bmm.AimingDirection.normalized;
		SpawnPrefab(bmm, projectile, pos, dir, new DamageInfo(bmm, this, aggregateData));
	}

	protected virtual void SpawnPrefab(BaseMovementManager bmm, GameObject prefab, Vector3 pos, Vector2 dir, DamageInfo dInfo)
	{
		GameObject obj = (GameObject)GameObject.Instantiate(prefab, pos, Quaternion.identity);
		obj.transform.SetParent(SceneParent.InstanceTransform);
		ProjectileLogic pLogic = obj.GetComponent<ProjectileLogic>();
		if(pLogic != null)
			pLogic.ShootProjectile(dir, dInfo, targetBuffs);
	}
}

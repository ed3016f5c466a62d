/*
 * ActivateSkill spreads the shards evenly around the caster and records them for that character.
 * DeactivateSkill takes that record out, releases the shards along the current aim, and raises a
 * snow puppet, either through the snowdancer's network commands or locally. AddBuddy keeps puppets
 * in the owner's skill object pool under this skill's id.
 */
using UnityEngine;
using System.Collections.Generic;

// The snowdancer's inner storm: pressing gathers ice shards that circle the snowdancer; releasing sends them
// along the aim and raises a snow puppet. Keeps track of the snow puppets it has raised for their owner.
public class InnerStormSkill : AttackSkillInfo
{
	public GameObject snowBuddyPrefab;
	public int shardCount = 3;
	public int staminaHeal = 10;

	// the shards each character has circling (the skill asset is shared)
	private Dictionary<BaseMovementManager, List<InnerStormProjectileLogic>> shards = new Dictionary<BaseMovementManager, List<InnerStormProjectileLogic>>();

	public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		ActiveSkill activeSkill = base.ActivateSkill(bmm, aggregateData);
		GameObject shardPrefab = GetSkillPrefab(aggregateData);
		if(activeSkill == null || shardPrefab == null)
		{
			return activeSkill;
		}

		List<InnerStormProjectileLogic> list = new List<InnerStormProjectileLogic>();
		// Example: 3 shards plus a bonus of 1 gives 4 shards at 0°, 90°, 180° and 270°. A count of
		// 0 or less spawns none but still records an empty list.
		int count = shardCount + (aggregateData != null ? aggregateData.spawnCountBonus : 0);
		for(int i = 0; i < count; i++)
		{
			float angle = i * Mathf.PI * 2 / count;
			Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
			// Each shard spawns half a unit out from the caster along its angle.
			GameObject obj = (GameObject)GameObject.Instantiate(shardPrefab, bmm.transform.position + (Vector3)dir * 0.5f, Quaternion.identity);
			obj.transform.SetParent(SceneParent.InstanceTransform);
			InnerStormProjectileLogic shard = obj.GetComponent<InnerStormProjectileLogic>();
			// The starting direction is the radius turned 90° counterclockwise, so shards set off
			// tangentially. Each shard gets its own DamageInfo.
			shard.ShootProjectile(new Vector2(-dir.y, dir.x), new DamageInfo(bmm, this, aggregateData), targetBuffs);
			list.Add(shard);
		}
		// Keyed by character because the asset is shared; a later activation by the same character
		// replaces the earlier list.
		shards[bmm] = list;
		return activeSkill;
	}

	public override void DeactivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		base.DeactivateSkill(bmm, aggregateData);

		List<InnerStormProjectileLogic> list;
		// With nothing recorded for this character, there is no release and no puppet.
		if(!shards.TryGetValue(bmm, out list))
		{
			return;
		}
		// Removed before release, so a second deactivate does nothing.
		shards.Remove(bmm);

		Vector2 direction = bmm.AimingDirection;
		foreach(InnerStormProjectileLogic shard in list)
		{
			if(shard != null)
				shard.ReleaseInDirection(direction);
		}

		SnowdancerControls snowdancer = bmm as SnowdancerControls;
		if(snowdancer == null)
		{
			return;
		}
		// Online, the release is also sent as a command and the puppet is spawned by command.
		// Offline, the puppet is spawned locally, and only when a prefab is set.
		if(GameSync.instance != null)
		{
			snowdancer.CallCmdShardsReleaseInDirection(direction);
			snowdancer.CallCmdSpawnSnowPuppet(snowdancer.PlayerSlot, bmm.transform.position, staminaHeal);
		}
		else if(snowBuddyPrefab != null)
		{
			GameObject buddy = (GameObject)GameObject.Instantiate(snowBuddyPrefab, bmm.transform.position, Quaternion.identity);
			buddy.transform.SetParent(SceneParent.InstanceTransform);
			SnowPuppet puppet = buddy.GetComponent<SnowPuppet>();
			puppet.StaminaHealAmount = staminaHeal;
			puppet.SetOwner(snowdancer.PlayerSlot);
		}
	}

	public void AddBuddy(BaseMovementManager owner, GameObject buddy)
	{
		if(owner == null || buddy == null)
		{
			return;
		}

		List<GameObject> pool;
		// The pool is created on first use, destroyed entries are pruned, and duplicates are not
		// added.
		if(!owner.skillObjPool.TryGetValue(id, out pool))
		{
			pool = new List<GameObject>();
			owner.skillObjPool.Add(id, pool);
		}
		pool.RemoveAll(g => g == null);
		if(!pool.Contains(buddy))
			pool.Add(buddy);
	}
}

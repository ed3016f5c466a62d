using UnityEngine;
using System.Collections.Generic;

// The summed bonuses of all upgrades bought for one skill.
public class SkillUpgradeAggregateData
{
	public float attackRadiusBonus;
	public float durationBonus;
	public float effectMultiplierBonus;
	public float damageMultiplierBonus;
	public float dashForceBonus;
	public int activeCostReduction;
	public int sustainCostReduction;
	public int spawnCountBonus;

	// replacement prefab of the most important upgrade (lowest priority number); used when it beats the skill's own
	public GameObject prefab;
	public int prefabPriority = int.MaxValue;
	public List<GameObject> effectPrefabs = new List<GameObject>();
}

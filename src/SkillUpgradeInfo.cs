using UnityEngine;
using System.Collections.Generic;

// One shop upgrade for a skill: bonuses added to the skill, maybe a replacement prefab.
public class SkillUpgradeInfo : ScriptableObject
{
	public BasicSkillInfo baseSkillInfo;

	public float attackRadiusBonus;
	public float durationBonus;
	public float effectMultiplierBonus;
	public float damageMultiplierBonus;
	public float dashForceBonus;
	public int activeCostReduction;
	public int sustainCostReduction;
	public int spawnCountBonus;

	public GameObject prefab;
	public int prefabPriority = 5;
	public List<GameObject> effectPrefabs = new List<GameObject>();
}

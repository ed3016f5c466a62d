/*
 * Holds one equipped skill asset with its own copy of the upgrade list. The upgrades are summed
 * into a SkillUpgradeAggregateData that other code reads in place of the individual upgrades. The
 * constructor builds the sum once, and UpdateAggregateData must run again after skillUpgrades
 * changes. ChargeTime and SustainCost are worked out from the asset and that sum.
 */
using UnityEngine;
using System.Collections.Generic;

// One equipped skill with the upgrades bought for it.
public class SkillData
{
	public const float DefaultChargeTime = 1f;

	public BasicSkillInfo skillInfo;
	public List<SkillUpgradeInfo> skillUpgrades;
	public SkillUpgradeAggregateData AggregateData = new SkillUpgradeAggregateData();

	public SkillData(BasicSkillInfo skill, List<SkillUpgradeInfo> upgrades)
	{
		skillInfo = skill;
		// Copying means later edits to the caller's list do not reach this one; a null list
		// becomes empty.
		skillUpgrades = upgrades != null ? new List<SkillUpgradeInfo>(upgrades) : new List<SkillUpgradeInfo>();
		UpdateAggregateData();
	}

	public void UpdateAggregateData()
	{
		// A fresh object is filled and swapped in at the end, so code holding the old
		// AggregateData keeps the old totals.
		SkillUpgradeAggregateData agg = new SkillUpgradeAggregateData();
		foreach(SkillUpgradeInfo up in skillUpgrades)
		{
			if(up == null)
			{
				continue;
			}
			agg.attackRadiusBonus += up.attackRadiusBonus;
			agg.durationBonus += up.durationBonus;
			agg.effectMultiplierBonus += up.effectMultiplierBonus;
			agg.damageMultiplierBonus += up.damageMultiplierBonus;
			agg.dashForceBonus += up.dashForceBonus;
			agg.activeCostReduction += up.activeCostReduction;
			agg.sustainCostReduction += up.sustainCostReduction;
			agg.spawnCountBonus += up.spawnCountBonus;
			// The lowest priority number wins and ties keep the earlier upgrade: priorities 5 then
			// 3 give the second prefab, 3 then 3 the first. The int.MaxValue start lets any
			// upgrade with a prefab win.
			if(up.prefab != null && up.prefabPriority < agg.prefabPriority)
			{
				agg.prefab = up.prefab;
				agg.prefabPriority = up.prefabPriority;
			}
			if(up.effectPrefabs != null)
				agg.effectPrefabs.AddRange(up.effectPrefabs);
		}
		AggregateData = agg;
	}

	// hold time for a full charge: the last charge level of skills that have them
	public float ChargeTime
	{
		get
		{
			ChargeLevelData[] levels = null;
			if(skillInfo is WitchMeleeAttack)
			{
				levels = ((WitchMeleeAttack)skillInfo).chargeLevels;
			}
			else if(skillInfo is WitchChargeAttack)
			{
				levels = ((WitchChargeAttack)skillInfo).chargeLevels;
			}
			// Other skill types, and charge arrays that are null or empty, give DefaultChargeTime.
			if(levels != null && levels.Length > 0)
				return levels[levels.Length - 1].requiredChargeTime;
			return DefaultChargeTime;
		}
	}

	public int SustainCost
	{
		get
		{
			if(skillInfo == null)
			{
				return 0;
			}
			// Clamped at zero: a cost of 4 with a reduction of 6 gives 0.
			return Mathf.Max(0, skillInfo.sustainCost - AggregateData.sustainCostReduction);
		}
	}
}

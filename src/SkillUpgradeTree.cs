using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a helper class that holds the upgrade slots. 
/// </summary>
public class SkillUpgradeTree : MonoBehaviour {
	public List<SkillUpgradeSlot> slots = new List<SkillUpgradeSlot>();

	public void AssignData(PlayerData pData, List<UpgradeShopData> skillUpgrades) {

	}

	public void UpdateAvailability(PlayerData pData, List<UpgradeShopData> skillUpgrades) {
	}
}

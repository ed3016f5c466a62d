/*
 * Asset setting how many upgrades a shopkeeper offers, one to four, plus fixed upgrades.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradeShopkeeperData : ScriptableObject {

    [Range(1, 4)]
    public int itemCount = 4;

    public List<UpgradeShopData> fixedUpgrades = new List<UpgradeShopData>();
}

/*
 * Asset describing one purchasable upgrade: tier, skill info before and after, icon, cost,
 * description and upgrades required first.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradeShopData : ScriptableObject {

    [Range (1, 2)]
    public int tier = 1;
    public BasicSkillInfo basicSkillInfo;
    public BasicSkillInfo improvedSkillInfo;
    public SkillUpgradeInfo skillUpgradeInfo;
    public Sprite iconSprite;
    public int cost;
    public string description;

    public List<UpgradeShopData> prerequisites = new List<UpgradeShopData>();
}

/*
 * Holds one class's setup as an asset with no behaviour: identity, availability, portrait, colour
 * and palette swaps, prefab, base stats, skill and combo-skill lists, and two upgrade-shop lists.
 */
using UnityEngine;
using System.Collections.Generic;

// A playable class: its defaults (stats, skills, prefab), palettes and shop upgrades.
public class PlayerClassData : ScriptableObject
{
	public PlayerClass playerClass;
	public string defaultName;
	public Gender gender;
	public bool isAvailable = true;

	public Sprite portrait;
	public Color color = Color.white;
	public PaletteSwap[] paletteSwaps = new PaletteSwap[0];

	public GameObject prefab;
	public BaseStatData stats = new BaseStatData();
	public List<BasicSkillInfo> skills = new List<BasicSkillInfo>();
	public List<BasicSkillInfo> comboSkills = new List<BasicSkillInfo>();

	public List<UpgradeShopData> upgrades = new List<UpgradeShopData>();
	public List<UpgradeShopData> defaultUpgrades = new List<UpgradeShopData>();
}

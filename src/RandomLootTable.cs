// Loot an enemy or prop drops: each entry drops its prefab with its own chance, once per roll.
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomLootTable : ScriptableObject
{
	[Serializable]
	public class LootEntry
	{
		public GameObject loot;
		[Range(0f, 1f)]
		public float chance = 1f;
	}

	public int rolls = 1;
	public List<LootEntry> entries = new List<LootEntry>();

	public List<GameObject> GetLoot()
	{
		List<GameObject> drops = new List<GameObject>();
		for (int r = 0; r < rolls; r++)
		{
			foreach (LootEntry entry in entries)
			{
				if (entry.loot != null && UnityEngine.Random.value < entry.chance)
					drops.Add(entry.loot);
			}
		}
		return drops;
	}
}

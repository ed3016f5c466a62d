/*
 * Hands out random location-name parts for one name source, drawing from three localized pools
 * without replacement. Each pool is filled lazily from I2 localization keys built from the
 * source's name and part number, and is filled again once it has been emptied.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RandomLocationNameInfo
{
	public string name;

	public List<string> part1List;

	public List<string> part2List;

	public List<string> part3List;

	public WorldMapRandomNameData nameSource;

	public RandomLocationNameInfo(WorldMapRandomNameData wmrnd)
	{
		nameSource = wmrnd;
		part1List = new List<string>();
		part2List = new List<string>();
		part3List = new List<string>();
	}

	public string GetRandomPart1(System.Random rnd)
	{
		if (part1List.Count == 0)
		{
			PopulateNames(nameSource.part1List, "WorldMap/" + nameSource.name + "_pt1_", part1List);
		}
		return GetRandomString(part1List, rnd);
	}

	public string GetRandomPart2(System.Random rnd)
	{
		if (part2List.Count == 0)
		{
			PopulateNames(nameSource.part2List, "WorldMap/" + nameSource.name + "_pt2_", part2List);
		}
		return GetRandomString(part2List, rnd);
	}

	public string GetRandomPart3(System.Random rnd)
	{
		if (part3List.Count == 0)
		{
			PopulateNames(nameSource.part3List, "WorldMap/" + nameSource.name + "_pt3_", part3List);
		}
		return GetRandomString(part3List, rnd);
	}

	/// <summary>
	/// Only the count of namesToUse matters; its strings are never read. Keys are the prefix plus
	/// the index, e.g. WorldMap/&lt;name&gt;_pt1_0, then _pt1_1.
	/// </summary>
	private void PopulateNames(List<string> namesToUse, string locPrefix, List<string> namesOut)
	{
		for (int i = 0; i < namesToUse.Count; i++)
		{
			namesOut.Add(I2.Loc.ScriptLocalization.Get(locPrefix + i, false));
		}
	}

	/// <summary>
	/// Removes the picked entry, so a part cannot repeat until its pool refills. An empty pool
	/// throws, because Next(0) returns 0 and index 0 does not exist.
	/// </summary>
	private string GetRandomString(List<string> names, System.Random rnd)
	{
		int index = rnd.Next(names.Count);
		string result = names[index];
		names.RemoveAt(index);
		return result;
	}
}

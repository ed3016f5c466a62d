/*
 * Picks one sprite from a list, with each entry's chance proportional to its integer weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WaterEdgeRandomizer
{
	public Sprite edgeSprite;

	public int randomnessWeight;

	public static Sprite GetRandomSprite(List<WaterEdgeRandomizer> givenList)
	{
		int totalWeight = 0;
		foreach (WaterEdgeRandomizer given in givenList)
		{
			totalWeight += given.randomnessWeight;
		}
		// The roll runs from 1 to the total; with weights 3 and 1, rolls 1 to 3 pick the first
		// entry and 4 the second. All-zero weights fall through to the first entry.
		int roll = UnityEngine.Random.Range(1, totalWeight + 1);
		int cumulativeWeight = 0;
		for (int i = 0; i < givenList.Count; i++)
		{
			cumulativeWeight += givenList[i].randomnessWeight;
			if (roll <= cumulativeWeight)
			{
				return givenList[i].edgeSprite;
			}
		}
		return givenList[0].edgeSprite;
	}
}

using UnityEngine;
using System.Collections.Generic;

// Small shared helpers: facing directions, rarity rolls, the verbose-logging switch.
public static class Util
{
	// verbose logging for dialogue and myth rules
	public static bool Debug = false;

	// facing indexes: 0 down, 1 left, 2 up, 3 right; NoDirection for a zero vector
	public const int NoDirection = 5;

	public static Vector2 ConvertDirectionToVector2(this int direction)
	{
		switch(direction)
		{
		case 0: return Vector2.down;
		case 1: return Vector2.left;
		case 2: return Vector2.up;
		case 3: return Vector2.right;
		}
		return Vector2.zero;
	}

	public static int ConvertVector2ToDirection(Vector2 v)
	{
		if(v.sqrMagnitude < 0.0001f)
		{
			return NoDirection;
		}
		if(Mathf.Abs(v.x) > Mathf.Abs(v.y))
			return v.x < 0 ? 1 : 3;
		return v.y < 0 ? 0 : 2;
	}

	// same odds as TagsInfo.GetRandomRarityLevel, drawn from the given generator
	public static RarityLevel GetRarity(System.Random random)
	{
		double roll = random.NextDouble() * 100.0;
		if(roll < 55.5)
		{
			return RarityLevel.Common;
		}
		if(roll < 85.5)
		{
			return RarityLevel.Uncommon;
		}
		if(roll < 95.5)
		{
			return RarityLevel.Rare;
		}
		if(roll < 98.5)
		{
			return RarityLevel.VeryRare;
		}
		if(roll < 99.5)
		{
			return RarityLevel.Epic;
		}
		return RarityLevel.Legendary;
	}

	public static List<IRarity> GetObjectsOfRarity(RarityLevel rarity, List<IRarity> objects)
	{
		if(objects == null)
		{
			return new List<IRarity>();
		}
		return objects.FindAll(o => o != null && o.rarity == rarity);
	}
}

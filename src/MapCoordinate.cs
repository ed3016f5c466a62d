/*
 * A serializable integer x,y grid position used to index the world map.
 */
using System;
using UnityEngine;

[Serializable]
public class MapCoordinate
{
	[SerializeField]
	public int x;

	[SerializeField]
	public int y;

	public MapCoordinate()
	{
		x = 0;
		y = 0;
	}

	public MapCoordinate(int _x, int _y)
	{
		x = _x;
		y = _y;
	}

	/// <summary>
	/// Compares by value; a null argument throws.
	/// </summary>
	public bool SameAs(MapCoordinate other)
	{
		return x == other.x && y == other.y;
	}
}

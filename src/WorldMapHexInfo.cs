/*
 * Holds the serializable data for one world-map hex: grid coordinate, terrain flags, an optional
 * location with its modifiers, a generated name, a pathfinding node, access and completion state,
 * and the tile object that displays it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WorldMapHexInfo
{
	public MapCoordinate coordinate;

	public List<LocationConnection> connections = new List<LocationConnection>();

	public WorldTileType tileType;

	public GameObject tileObject;

	public Sprite hexSprite;

	public LocationInfo locationInfo;

	public List<WorldMapLocationModifier> mapMods = new List<WorldMapLocationModifier>();

	public string locationName;

	public WorldPathNode pathNode = new WorldPathNode();

	public bool completed;

	public bool accessable;

	public int hexSeed;

	public WorldMapHexInfo()
	{
		coordinate = new MapCoordinate(0, 0);
		tileType = WorldTileType.nothing;
		tileObject = null;
		locationInfo = null;
		completed = false;
		accessable = false;
		hexSeed = 0;
		locationName = string.Empty;
	}
}

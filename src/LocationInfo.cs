// One world-map location asset: what kind of place it is, its icon, name, biome and, for adventures, the map to generate.
using UnityEngine;

public class LocationInfo : ScriptableObject
{
	public WorldMapLocationType locationType;
	public Sprite locationSprite;
	// "Random" or "???" show the name generated into the hex instead.
	public string locationName;
	public WorldTileType baseTileType;
	public MapInfo mapInfo;
	// Scene loaded for this location; adventures without one use the map generator scene.
	public string sceneName;
}

// A modifier put on a world-map adventure: an icon and description, and map content merged into the adventure's generation.
using UnityEngine;

public class WorldMapLocationModifier : ScriptableObject
{
	public Sprite icon;
	public WorldTileType biomeType;
	public string description;
	public MapInfo mapInfo;
}

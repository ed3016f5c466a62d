/// <summary>
/// Per-hex pathfinding state: cost G, heuristic H, their sum F, a test state and the parent hex.
/// </summary>
[System.Serializable]
public class WorldPathNode
{
	public bool isWalkable;

	public float G;

	public float H;

	public NodeState state;

	public WorldMapHexInfo parentNode;

	public float F => G + H;

	public WorldPathNode(WorldMapHexInfo hex, bool overrideIsWalkable = false)
	{
		if (overrideIsWalkable)
		{
			isWalkable = true;
		}
		else
		{
			// Mountains and hexes that hold a location block walking unless overrideIsWalkable is
			// set.
			isWalkable = hex.tileType != WorldTileType.mountain && !hex.locationInfo;
		}
		state = NodeState.Untested;
		parentNode = null;
	}

	public WorldPathNode()
	{
		isWalkable = false;
		G = 0f;
		H = 0f;
		state = NodeState.Untested;
		parentNode = null;
	}
}

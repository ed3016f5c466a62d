// A path of a generated adventure map between two nodes, from the first node's position to the second's.
using System.Collections.Generic;
using UnityEngine;

public class MapPath
{
	public List<MapNode> connectingNodes = new List<MapNode>();
	public Vector2[] points;
	public PathType pathType;

	public MapPath(MapNode start, MapNode end, PathType type)
	{
		connectingNodes.Add(start);
		connectingNodes.Add(end);
		points = new Vector2[] { start.position, end.position };
		pathType = type;
	}
}

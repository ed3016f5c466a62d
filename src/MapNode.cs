// A node of a generated adventure map: its role, place, size and the paths that meet at it.
using System.Collections.Generic;
using UnityEngine;

public class MapNode
{
	public NodeType nodeType;
	public Vector2 nodeSize;
	public Vector2 position;
	public float radius;
	public List<MapPath> connectingPaths = new List<MapPath>();

	public MapNode(NodeType type, Vector2 size, Vector2 position, float radius)
	{
		nodeType = type;
		nodeSize = size;
		this.position = position;
		this.radius = radius;
	}
}

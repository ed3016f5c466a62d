// The node and path graph of one generated adventure map, its bounds, and the chunks chosen for its routes.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Being static, both lists are shared by every MapGenData instance rather than belonging to one
/// map.
/// </summary>
public class MapGenData
{
	// Unique chunks already placed (and those reserved while building a route), so none is placed twice.
	public static List<GameObject> UniqueChunksSpawned = new List<GameObject>();
	/// <summary>
	/// PickChunks removes every chunk in this list from its candidates and adds each unique chunk
	/// it picks, so a unique chunk is picked at most once across all elements and routes that use
	/// it.
	/// </summary>
	public static List<GameObject> UniqueChunksSpawnedTemp = new List<GameObject>();

	public List<WorldMapLocationModifier> mapMods = new List<WorldMapLocationModifier>();
	public Vector2 origin;
	/// <summary>
	/// lowestPos and highestPos bound every node added through AddMapNode; both start at the
	/// origin, so the box always contains the origin even when no node covers it.
	/// </summary>
	public Vector2 lowestPos;
	public Vector2 highestPos;
	public bool spawningSkyline;
	public float skylineYPosition;
	public List<MapNode> mapNodes = new List<MapNode>();
	public List<MapPath> mapPaths = new List<MapPath>();
	public MapNode highestNode;

	public int numEmptyNodes;
	public int numSideRouteContentNodes;
	public List<GameObject> mainNodeChunks = new List<GameObject>();
	public List<GameObject> sideNodeChunks = new List<GameObject>();
	public List<ChunkSortInfo> mainChunkSortInfo = new List<ChunkSortInfo>();

	public MapGenData(Vector3 origin)
	{
		// The Vector3 argument is stored as a Vector2, so its z value is dropped.
		this.origin = origin;
		lowestPos = origin;
		highestPos = origin;
		// The modifiers of the world-map location being entered add their content to this map.
		if (WorldMapManager.adventureMapInfo != null && WorldMapManager.instance != null)
		{
			// Modifiers are copied only when an adventure map is set, a WorldMapManager exists and
			// it reports a current hex.
			WorldMapHexInfo hex = WorldMapManager.instance.GetCurrentLocation();
			if (hex != null)
				mapMods.AddRange(hex.mapMods);
		}
	}

	public void AddMapNode(MapNode node)
	{
		mapNodes.Add(node);
		// Per axis, the half-extent is the larger of half the node size and the radius. For
		// example, nodeSize (10,4) and radius 3 give half (5,3), so a node at (20,0) spans (15,-3)
		// to (25,3).
		Vector2 half = new Vector2(Mathf.Max(node.nodeSize.x * 0.5f, node.radius), Mathf.Max(node.nodeSize.y * 0.5f, node.radius));
		Vector2 low = node.position - half, high = node.position + half;
		lowestPos = new Vector2(Mathf.Min(lowestPos.x, low.x), Mathf.Min(lowestPos.y, low.y));
		highestPos = new Vector2(Mathf.Max(highestPos.x, high.x), Mathf.Max(highestPos.y, high.y));
	}

	public void AddMapPath(MapNode start, MapNode end, PathType pathType)
	{
		MapPath path = new MapPath(start, end, pathType);
		mapPaths.Add(path);
		// Both end nodes get the same path object, so the graph can be walked from either node;
		// connecting the same pair twice gives two separate paths.
		start.connectingPaths.Add(path);
		end.connectingPaths.Add(path);
	}

	public MapNode LastMapNode()
	{
		return mapNodes.Count > 0 ? mapNodes[mapNodes.Count - 1] : null;
	}

	public void PrepareMainRouteInfo(MapInfo info)
	{
		// The count is added rather than assigned, so calling this twice adds up. Random.Range
		// with ints excludes its maximum, so the +1 makes it inclusive: min 2 and max 4 give 2, 3
		// or 4.
		numEmptyNodes += Random.Range(info.minEmptyNodes, info.maxEmptyNodes + 1);
		foreach (MapElementInfo element in info.mainNodesChunks)
		{
			foreach (GameObject chunk in PickChunks(info, element))
			{
				// Chunks whose element fixes a point on the path keep that fraction for sorting;
				// all others go into the unordered main list.
				if (element.specifyPositionOnPath)
					mainChunkSortInfo.Add(new ChunkSortInfo(chunk, element.pointOnPath));
				else
					mainNodeChunks.Add(chunk);
			}
		}
	}

	public void PrepareSideRouteInfo(MapInfo info)
	{
		foreach (MapElementInfo element in info.sideNodesChunks)
		{
			List<GameObject> chunks = PickChunks(info, element);
			sideNodeChunks.AddRange(chunks);
			// Each chunk picked here stands for one side-route content node.
			numSideRouteContentNodes += chunks.Count;
		}
	}

	// Between min and max chunks tagged "<theme> <search>" that pass their conditions; a unique chunk is taken once.
	List<GameObject> PickChunks(MapInfo info, MapElementInfo element)
	{
		List<GameObject> picked = new List<GameObject>();
		// Conditions are checked once per element; if they fail, no chunk of that element is
		// placed at all.
		if (!MHCondition.AllConditionsMet(element.conditions))
			return picked;
		// The count is inclusive of max, and each slot can stay empty, so fewer chunks than count
		// may be returned.
		int count = Random.Range(element.min, element.max + 1);
		for (int i = 0; i < count; i++)
		{
			// Candidates are fetched again on every pass, so a unique chunk reserved earlier in
			// this loop is already excluded. The query is the theme tag, a space, then the
			// element's search.
			List<GameObject> candidates = MapGenerator.CheckChunkConditionals(TagsInfo.GetObjectsWithTagStartingWith(info.chunkThemeTag + " " + element.tagsSearch, true));
			candidates.RemoveAll(c => UniqueChunksSpawnedTemp.Contains(c));
			GameObject chunk = TagsInfo.GetRandomGameobjectFromList(candidates);
			// When no candidate remains, this slot is skipped rather than retried.
			if (chunk == null)
				continue;
			Chunk c2 = chunk.GetComponent<Chunk>();
			// Only chunks that have a Chunk component marked unique are reserved; any other chunk
			// can be picked again.
			if (c2 != null && c2.isUnique)
				UniqueChunksSpawnedTemp.Add(chunk);
			picked.Add(chunk);
		}
		return picked;
	}
}

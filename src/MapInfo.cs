// One adventure-map definition: the chunk theme, camp scene, route shape and which chunks go on the main, side and themed routes.
using System.Collections.Generic;
using UnityEngine;

public class MapInfo : ScriptableObject
{
	// Matched with Contains against the biome names (desert, jungle, burntjungle, mountain, river, snow, graveyard, general, all).
	public string chunkThemeTag = "";
	public string campScene = "";
	public string pathTypeTag = "";
	public Vector2 mainRouteDirection = new Vector2(1f, 0f);
	public bool scanPathfinding = true;
	public bool hasSkyline;
	public bool isVerticalMountainMap;
	public bool hasWind;
	public float chanceToSpawnSkyline;
	public float maxDistanceLoopConnections = 60f;
	public float chanceOfLoopConnection = 0.3f;
	public float blockingEdgesThickness = 10f;
	public float minPathThickness = 4f;
	public float extraDistanceBetweenNodes = 5f;
	public MapElementInfo startNodeChunk = new MapElementInfo();
	public MapElementInfo endNodeChunk = new MapElementInfo();
	// Main route: a random number of empty nodes plus the chunks of mainNodesChunks.
	public int minEmptyNodes = 2;
	public int maxEmptyNodes = 4;
	public List<MapElementInfo> mainNodesChunks = new List<MapElementInfo>();
	public List<MapElementInfo> spawnOnMainPaths = new List<MapElementInfo>();
	public List<MapElementInfo> spawnOnSidePaths = new List<MapElementInfo>();
	public GameObject mountainStepsPrefab;
	public List<ThemedSideRoute> themedSideRoutes = new List<ThemedSideRoute>();
	// One side node is grown for each chunk picked from these.
	public List<MapElementInfo> sideNodesChunks = new List<MapElementInfo>();
}

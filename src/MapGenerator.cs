/*
 * Generates a level procedurally from a seed, in a fixed sequence. Init settles the map settings
 * and where the seed comes from. A coroutine then waits for resources, seeds UnityEngine.Random
 * and runs each stage in turn. The node stage records start, main, end, themed, side, loop and sky
 * nodes and their paths in mapGenData; the terrain stage turns them into the integer grid in map
 * and fills it with blocking, ground, path and decoration objects. The minimap, wind and
 * pathfinding scan follow, and the component then disables itself. Every stage draws from one
 * seeded random sequence, so reordering stages or changing how many Random calls any stage makes
 * changes the level a given seed produces.
 */
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    public bool ShowGizmos = true;
    /// <summary>
    /// Side length in world units of one cell of the terrain grid in map; every conversion between
    /// cell indices and world positions in the terrain, ground, blocking and decoration stages
    /// multiplies by it.
    /// </summary>
    private float tileSize = 1.25f;
    [HideInInspector]
    public int curSeed = 0;
    public LayerMask stairsLayerMask;

    #region map_vars

    /// <summary>
    /// When set, Init treats the scene as prebuilt: it only scans pathfinding, starts music and
    /// clears the loading flag, generating nothing.
    /// </summary>
    public bool isAStaticScene = false;
    public Texture2D mapTexture;
    public Vector2 mapCenterPoint;
    public MapInfo mapInfo;
    /// <summary>
    /// Created fresh in Init at this object's position; its nodes, paths, lowestPos and highestPos
    /// are filled by the node stage and read by every later stage.
    /// </summary>
    public MapGenData mapGenData;   //holds all map info (nodes, paths, etc)

    int _mapSeed = 0;
    /// <summary>
    /// Zero means no seed has been chosen yet; Init then copies the world map seed, and
    /// DistributedGenerateMap falls back further if it is still zero.
    /// </summary>
    public int mapSeed
    {
        get
        {
            return _mapSeed;
        }
        set
        {
            Debug.Log("MapGenerator.mapSeed = " + value);
            _mapSeed = value;
        }
    }
    /// <summary>
    /// Running total of blocking chunks spawned by CheckAndPlaceBlockingChunks over all its calls;
    /// unlike instantiationCounter it is never reset.
    /// </summary>
    int blockTCount = 0;
    public AstarPath aStar;
    /// <summary>
    /// Per-stage counter, reset at the start of each method that uses it, so it only reflects the
    /// most recent stage.
    /// </summary>
    int instantiationCounter = 0;
    public Wind windPrefab;
    private int mapWidth;
    private int mapHeight;
    /// <summary>
    /// Terrain grid indexed [x, y] with codes set by DrawBlockingTerrain: -1 is no terrain, 0 is
    /// open ground in a node or along a path, 1 is blocking terrain not yet covered, and 2 is
    /// blocking terrain already covered by a placed chunk.
    /// </summary>
    private int[,] map;
    public GameObject shadowPrefab;
    public bool testingMode;
    public GameObject startChunk;
    public GameObject endChunk;

    /// <summary>
    /// Icon positions collected as node chunks are created and handed to the minimap drawer after
    /// the terrain stage; cleared at the start of each generation.
    /// </summary>
    List<MiniMapIconInfo> miniMapIcons = new List<MiniMapIconInfo>();
    /// <summary>
    /// Filled by Init with up, right, down and left, in that order; the side-node search and the
    /// loop-path angle test index into it, so it must be filled before generation starts.
    /// </summary>
    List<Vector2> orthdirections = new List<Vector2>();

    /// <summary>
    /// Last turn roll from GetMainPathDirection; a roll of 0 is ignored right after a roll of 1 and
    /// vice versa, so the main route never turns one way and straight back the other way on
    /// consecutive nodes.
    /// </summary>
    int lastDirection = -1;

    #endregion map_vars

    private void Update()
    {

    }

    /// <summary>
    /// Gets called before Start()
    /// </summary>
    private void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        //If we're playing the game normally, generate a map like normal
        if (!testingMode)
        {
            // With testingMode set nothing starts generation from here; Init is public and has to
            // be called explicitly.
            Init();
        }
    }

    /// <summary>
    /// Entry point for generation. A disabled component returns at once, which is also what stops a
    /// second run after DistributedGenerateMap disables itself at the end. The map info must be
    /// final before the camp scene, the static-scene branch and the mod theme sync read it.
    /// </summary>
    public void Init()
    {
        //Return: this script is disabled
        if (this.enabled == false)
            return;

        //Handle getting map info from the world map
        if (WorldMapManager.adventureMapInfo != null)
        {
            Debug.Log("Using worldmapmanager mapinfo");
            // Map settings chosen on the world map replace the ones assigned in the Inspector.
            mapInfo = WorldMapManager.adventureMapInfo;
        }

        // The unique-chunk registries are static, so without clearing they would carry chunks
        // placed in a previous level into this one and exclude them here.
        MapGenData.UniqueChunksSpawned.Clear();
        MapGenData.UniqueChunksSpawnedTemp.Clear();

        aStar = GetComponent<AstarPath>();

        // An empty campScene falls back to a fixed desert camp name, so the camp load always has a
        // scene name.
        GameManager.campLevelToLoad = mapInfo.campScene;
        if (GameManager.campLevelToLoad == string.Empty)
        {
            Debug.LogError("Camp Scene name is invalid! Defaulting to desert camp");
            GameManager.campLevelToLoad = "CampDesert";
        }
        else
        {
            Debug.Log("Camp scene is " + mapInfo.campScene);
        }

        //Return: this is a preset map
        if (isAStaticScene)
        {
            // A preset scene still needs its pathfinding grid scanned, but keeps whatever graph
            // size the scene already has.
            if (aStar)
                aStar.Scan();

            MusicManager.InitMusic(mapInfo);

            Debug.Log("Loaded a static scene!");
            Debug.Log("Game Manager: setting level is loading to false");
            GameManager.LevelIsLoading = false;
            return;
        }

        // A seed already set on this component wins; otherwise the world map's adventure seed is
        // used, which may itself be zero and is then handled in DistributedGenerateMap.
        if (mapSeed == 0)
            mapSeed = WorldMapManager.adventureMapSeed;

        // GetOrthagonalDirection picks from this list by index, so its order is part of what a
        // seed reproduces.
        orthdirections.Add(new Vector2(0, 1));
        orthdirections.Add(new Vector2(1, 0));
        orthdirections.Add(new Vector2(0, -1));
        orthdirections.Add(new Vector2(-1, 0));

        // Node and path data start at this object's position, so the start chunk is placed there.
        mapGenData = new MapGenData(transform.position);
        // Update mapinfo to match parent map
        for (int i = 0; i < mapGenData.mapMods.Count; i++)
        {
            // Copying the parent's theme tag into each mod's map info makes the mods' tag searches
            // return chunks of this map's theme.
            if (mapGenData.mapMods[i].mapInfo != null)
            {
                mapGenData.mapMods[i].mapInfo.chunkThemeTag = this.mapInfo.chunkThemeTag;
            }
        }

        // Generation runs as a coroutine, so Init returns before the level exists.
        GenerateMap();
    }

    /// <summary>
    /// Starts generation directly, without the seed, direction and map-data setup that Init
    /// performs first.
    /// </summary>
    void OnNetworkLoadedLevel()
    {
        GenerateMap();
    }

    /// <summary>
    /// Resizes the first two A* graphs, used as ground and air grids, to the final map bounds and
    /// scans. It relies on DrawBlockingTerrain having widened lowestPos and highestPos by 40 units
    /// on every side. Example: bounds 300 by 200 with node size 0.5 give a 600 by 400 node grid
    /// centred on the middle of the bounds.
    /// </summary>
    void SetupPathfinding()
    {
        if (!mapInfo.scanPathfinding)
            return;

        Debug.Log("<color=#FF853d><i>SCANNING PATHFINDING</i></color>");

        Vector2 center = (mapGenData.lowestPos + mapGenData.highestPos) / 2;
        Vector2 size = mapGenData.highestPos - mapGenData.lowestPos;

        // The casts require graphs 0 and 1 to be grid graphs; any other graph type at either index
        // throws an invalid cast.
        GridGraph gGround = (GridGraph)AstarPath.active.astarData.graphs[0];
        gGround.width = Mathf.CeilToInt(size.x / gGround.nodeSize);
        gGround.depth = Mathf.CeilToInt(size.y / gGround.nodeSize);
        // Width and depth are rounded up to whole nodes and the world size is derived from them,
        // so the grid may overshoot the bounds by up to one node on each axis.
        gGround.UpdateSizeFromWidthDepth();
        gGround.center = center;

        Debug.Log("Node size: " + gGround.nodeSize);

        GridGraph gAir = (GridGraph)AstarPath.active.astarData.graphs[1];
        gAir.width = Mathf.CeilToInt(size.x / gAir.nodeSize);
        gAir.depth = Mathf.CeilToInt(size.y / gAir.nodeSize);
        gAir.UpdateSizeFromWidthDepth();
        gAir.center = center;

        aStar.Scan();
    }

    /// <summary>
    /// Draws from the random state before curSeed is applied, so it differs between runs.
    /// </summary>
    int GetRandomSeed()
    {
        return Random.Range(0, int.MaxValue);
    }

    /// <summary>
    /// Prevent the game from freezing while we gen a level
    /// </summary>
    /// <returns>The map.</returns>
    IEnumerator DistributedGenerateMap()
    {
        // Waits until the resource loader exists and has finished loading, and, when GameSync
        // exists, until a nonzero mapSeed has been set.
        while (ResourceLoader.Instance == null || !ResourceLoader.Instance.FinishedLoading || (GameSync.instance != null && mapSeed == 0))
        {
            yield return null;
        }

        Debug.Log("Resource loader is ready");

        // A nonzero mapSeed is used as is; otherwise the world map seed is used when GameSync
        // exists, else a random seed is drawn and logged.
        if (mapSeed == 0)
        {
            if (GameSync.instance != null)
                curSeed = WorldMapManager.adventureMapSeed;
            else
            {
                curSeed = GetRandomSeed();
                Debug.Log("Got a random seed: " + curSeed);
            }
        }
        else
        {
            curSeed = mapSeed;
        }

        EnemySpawnManager.BeginMapGen();

        // From here on every UnityEngine.Random call belongs to the level's sequence; the same
        // seed with the same map data and the same code path builds the same level.
        UnityEngine.Random.seed = curSeed;
        Debug.Log("Map Seed: " + curSeed);

        // Minimap icons and pending linked interiors are cleared so nothing carries over from an
        // earlier generation.
        miniMapIcons.Clear();

        CreateInteriorAndLink.linkedInteriorsToCreate.Clear();

        if (mapInfo.hasSkyline)
        {
            float rndSkylineResult = UnityEngine.Random.Range(0f, 1f);
            // Range over floats can return exactly 1, so a chance of 1 is also checked directly to
            // make the skyline certain.
            if (rndSkylineResult < mapInfo.chanceToSpawnSkyline || mapInfo.chanceToSpawnSkyline == 1)
            {
                mapGenData.spawningSkyline = true;
            }
        }

        #region NODES & PATHS

        // The start chunk comes from prefabs whose tags start with the theme tag and the start
        // element's search text, and is placed at the origin as the first node.
        List<GameObject> grabbedObjects = TagsInfo.GetObjectsWithTagStartingWith(mapInfo.chunkThemeTag + " " + mapInfo.startNodeChunk.tagsSearch, true);
        GameObject newObject = TagsInfo.GetRandomGameobjectFromList(grabbedObjects);
        startChunk = CreateNodeWithChunk(newObject, mapGenData.origin, NodeType.start);

        // Main nodes are chained outward from the start node, each one spacing step from the last.
        CreateMainNodes();

        // Passing true skips the sideways turn roll, so the end chunk continues along
        // mainRouteDirection with only a small random tilt, or upward on vertical maps.
        Vector2 endDir = GetMainPathDirection(true);
        Debug.LogWarning("EndDir: " + endDir);

        grabbedObjects = TagsInfo.GetObjectsWithTagStartingWith(mapInfo.chunkThemeTag + " " + mapInfo.endNodeChunk.tagsSearch, true);
        Debug.LogWarning(mapInfo.chunkThemeTag + " " + mapInfo.endNodeChunk.tagsSearch);
        Debug.LogWarning("Found " + grabbedObjects.Count + " objects");
        newObject = TagsInfo.GetRandomGameobjectFromList(grabbedObjects);
        // Spacing uses the end chunk's own radius plus the last node's radius and
        // extraDistanceBetweenNodes.
        endChunk = CreateNodeWithChunk(newObject, GetNextNodePosition(newObject.GetComponent<Chunk>().radius, endDir), NodeType.end);

        //Add map paths between main nodes
        for (int i = 1; i < mapGenData.mapNodes.Count; i++)
        {
            // Each node is joined to the one before it in mapNodes order; the list holds only the
            // start, main and end nodes at this point, so this draws one unbroken chain.
            mapGenData.AddMapPath(mapGenData.mapNodes[i - 1], mapGenData.mapNodes[i], PathType.main);
        }

        // The order matters because each step reads node types left by the ones before: themed
        // routes start from main nodes, side branches from Blank, main and event nodes, and loops
        // are tried from side nodes.
        CreateThemedSideRoutes();
        CreateSideNodesAndPaths();
        CreatePathLoops();

        // The sky node goes last so it attaches above the highest node of the finished layout.
        if (mapGenData.spawningSkyline)
            CreateSkyNode();

        #endregion NODES & PATHS

        #region TERRAIN & OBJECTS

        // Terrain must follow the node stage because it rasterises every node and path, and it
        // widens the stored bounds that all later stages use.
        DrawBlockingTerrain();

        // Mountain steps avoid obstacle colliders, so the blocking chunks have to exist first.
        if (mapInfo.isVerticalMountainMap)
            AddMountainSteps();

        // Each object placed here takes the midpoint of one path of the given type; main and side
        // paths are filled separately.
        AddPathObjects(mapInfo.spawnOnMainPaths, PathType.main);
        AddPathObjects(mapInfo.spawnOnSidePaths, PathType.side);
        DrawGroundTilesOnPaths();

        DrawGroundDecoration();

        #endregion TERRAIN & OBJECTS

        #region LINKED INTERIORS

        //If we have interior chunks to add, spawn 'em near the top of the camp
        if (CreateInteriorAndLink.linkedInteriorsToCreate.Count > 0)
        {
            // Queued interiors are spawned beyond the top-right corner of the map and linked to
            // their teleporters.
            CreateLinkedInteriors();
        }

        #endregion LINKED INTERIORS

        Debug.Log("Generated map");

        // The minimap is drawn from the final terrain grid and the collected icons, so it has to
        // come after every stage that changes map.
        MiniMapLogic.DrawMapTexture(map, mapWidth, mapHeight, mapGenData, miniMapIcons);
        Debug.Log("Minimap drawn!");

        #region WIND GAMBLE

        if (mapInfo.hasWind)
        {
            // The wind starts at the left edge, vertically centred, with a 3 unit wide collider as
            // tall as the map, and travels to the right edge. Example: lowestPos.y -40 and
            // highestPos.y 160 give yPos 60 and a collider height of 200.
            float yPos = ((mapGenData.highestPos.y - mapGenData.lowestPos.y) / 2) + mapGenData.lowestPos.y;
            Wind wind = (Wind)Instantiate(windPrefab, new Vector3(mapGenData.lowestPos.x, yPos, 0), Quaternion.identity);
            wind.direction = new Vector2(1, 0);
            wind.speed = 200f;
            wind.duration = 10f;
            wind.GetComponent<BoxCollider2D>().size = new Vector2(3f, mapGenData.highestPos.y - mapGenData.lowestPos.y);
            wind.StartWindWithEndPos(new Vector3(mapGenData.lowestPos.x, yPos, 0f), new Vector3(mapGenData.highestPos.x, yPos, 0f));
        }

        #endregion WIND GAMBLE

        Debug.Log("Wind set up");

        // Two end-of-frame waits let the frame finish; objects removed with Destroy in the
        // decoration pass are only gone once the frame ends, so the scan doesn't see them.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Debug.Log("Start pathfinding!");
        //We don't need to create paths until everything in the map has been added
        SetupPathfinding();

        // Waits out any scan still in progress before the level is declared loaded.
        while (aStar.isScanning)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Debug.Log("Pathfinding finished");

        MusicManager.InitMusic(mapInfo);

        Debug.Log("Game Manager: setting level is loading to false");
        // The loading flag and the end of the enemy spawn phase come only after the scan has
        // finished.
        GameManager.LevelIsLoading = false;
        EnemySpawnManager.EndMapGen(this);


        // Disabling the component makes Init and GenerateMap return early from now on, so the
        // level is generated once.
        this.enabled = false;
        Debug.Log("Deactivating");
    }

    /// <summary>
    /// Generate the map
    /// </summary>
    public void GenerateMap()
    {
        // Without map settings there is nothing to generate, so the coroutine is never started.
        if (mapInfo == null)
        {
            return;
        }

        Debug.Log("Map info check passed");

        if (this.enabled == false)
            return;

        StartCoroutine(DistributedGenerateMap());
    }

    /// <summary>
    /// Builds LinkInterior
    /// </summary>
    private void CreateLinkedInteriors()
    {
        // Interiors start at the top-right corner of the widened bounds, offset 50 units up and
        // right, and each further one goes 50 units more to the right. Example: highestPos (200,
        // 150) puts the first at (250, 200) and the second at (300, 200).
        Vector3 position = new Vector3(mapGenData.highestPos.x, mapGenData.highestPos.y, 0);
        // Spawn exteriors
        foreach (var linkedInteriorInfo in CreateInteriorAndLink.linkedInteriorsToCreate)
        {
            GameObject interior = (GameObject)Instantiate(linkedInteriorInfo.chunkObject, position + new Vector3(50, 50, 0), Quaternion.identity);
            position += new Vector3(50, 0, 0);
            interior.transform.parent = SceneParent.InstanceTransform;
            var chunkOnMap = interior.GetComponent<InteriorChunkSpawnManager>();
            if (chunkOnMap)
            {
                // The link runs both ways: the interior's teleporter targets the return spawn
                // transform, and the original exterior teleporter targets the interior's spawn
                // point.
                var teleporter = chunkOnMap.teleportToSpawnPoint;
                teleporter.SetSpawnPoint(linkedInteriorInfo.returnSpawnTransform);
                var originalChunk = linkedInteriorInfo.originalTeleporter;
                originalChunk.SetSpawnPoint(chunkOnMap.spawnPoint);
            }
            else
            {
                Debug.LogError("Trying to link an interior chunk and something is missing");
            }

        }
    }

    /// <summary>
    /// Places at most one set of mountain steps per path, near its midpoint, skipping spots near
    /// obstacles or within 25 units of steps already placed. Paths are tried in mapPaths order, so
    /// earlier paths win when two spots would be too close.
    /// </summary>
    private void AddMountainSteps()
    {
        List<Vector2> objectLocations = new List<Vector2>();

        foreach (var path in mapGenData.mapPaths)
        {
            if (mapInfo.mountainStepsPrefab)
            {
                // The spot slides along the segment by up to 15% of its length either side of the
                // midpoint. Example: a 40 unit path gives maxOffset 6, so the steps land 14 to 26
                // units from either end.
                float maxOffset = Vector2.Distance(path.points[0], path.points[1]) * 0.15f;
                Vector2 center = (path.points[0] + path.points[1]) / 2;
                Vector2 dir = (path.points[0] - path.points[1]).normalized;
                float offset = UnityEngine.Random.Range(-maxOffset, maxOffset);
                Vector3 newPos = center + (dir * offset);

                //Check for blocking terrain nearby
                LayerMask layerMask = LayerMask.GetMask("Obstacle", "InvisibleObstacle");
                // A spot within 2 units of any Obstacle or InvisibleObstacle collider is skipped
                // rather than moved.
                Collider2D col = Physics2D.OverlapCircle(newPos, 2f, layerMask);
                if (col) // is not null
                    continue;

                //Check for steps nearby
                bool tooCloseToSteps = false;
                for (int j = 0; j < objectLocations.Count; j++)
                {
                    if (Vector2.Distance(objectLocations[j], newPos) < 25)
                    {
                        //Too close to other steps
                        tooCloseToSteps = true;
                        break;
                    }
                }
                if (tooCloseToSteps)
                    continue;

                var mountainSteps = (GameObject)Instantiate(mapInfo.mountainStepsPrefab, newPos, Quaternion.identity) as GameObject;
                mountainSteps.transform.parent = SceneParent.InstanceTransform;
                objectLocations.Add(newPos);

                MountainStepsLogic msl = mountainSteps.GetComponent<MountainStepsLogic>();
                // Hands the map data to the steps' own wall setup.
                msl.AddWalls(mapGenData);
            }
        }
    }

    /// <summary>
    /// Create skyline node if we're generating one here (random)
    /// </summary>
    private void CreateSkyNode()
    {
        // Tries to add a sky chunk straight above the highest node, joins it to that node with a
        // side path, and records the world height of the spawned sky prefab. If no chunk is found,
        // spawningSkyline is cleared so the terrain, ground and decoration stages don't clip at a
        // skyline height that was never set.
        Vector2 nodePos;
        Chunk chunk = null;
        GameObject chunkObject = TagsInfo.GetRandomGameobjectFromList(TagsInfo.GetObjectsWithTheseExactTags(mapInfo.chunkThemeTag + " skychunk"));
        MapNode curNode = mapGenData.highestNode;

        if (chunkObject)
        {
            chunk = chunkObject.GetComponent<Chunk>();
            // The sky node sits one spacing step straight up from the highest node, using both
            // radii and extraDistanceBetweenNodes.
            nodePos = GetNextNodePosition(curNode, chunk.radius, Vector2.up);

            if (chunk)
            {
                CreateNodeWithChunk(chunkObject, nodePos, NodeType.side);
                // The path starts from the node captured before CreateNodeWithChunk, because
                // creating the sky node may make it the new highestNode.
                mapGenData.AddMapPath(curNode, mapGenData.LastMapNode(), PathType.side);

                GameObject skyPrefab = (GameObject)Instantiate(chunk.skyPrefab, nodePos + (Vector2.up * chunk.skylineOffset), Quaternion.identity);
                skyPrefab.transform.parent = SceneParent.InstanceTransform;
                // Later stages read this height: terrain cells more than one tile above it stay
                // empty, and ground blocks and decorations near or above it are not spawned.
                mapGenData.skylineYPosition = skyPrefab.transform.position.y;
            }
            else
            {
                mapGenData.spawningSkyline = false;
                return;
            }
        }
        else
        {
            mapGenData.spawningSkyline = false;
            return;
        }
    }

    /// <summary>
    /// Connects nodes at random
    /// The idea is we make paths look like rope highways by doing this
    /// </summary>
    private void CreatePathLoops()
    {
        // For each side node with at most two paths, gathers nodes it could join with an extra
        // side path, then, with probability chanceOfLoopConnection, joins it to the nearest one. A
        // candidate must be a side, main, event or Blank node with at most two paths, within
        // maxDistanceLoopConnections, close to an axis direction, outside 36 degrees of existing
        // paths at both ends, and not crossing any path that touches neither node.
        List<MapNode> possiblePaths = new List<MapNode>();

        for(int i = 0; i < mapGenData.mapNodes.Count; i++)
        {
            if (mapGenData.mapNodes[i].nodeType == NodeType.side)
            {
                // The candidate list is shared by all side nodes, so it is emptied before each
                // one.
                possiblePaths.Clear();

                //Only connect if we have 2 paths or fewer
                if (mapGenData.mapNodes[i].connectingPaths.Count > 2)
                    continue;

                //First: find all valid connections
                for(int j = 0; j < mapGenData.mapNodes.Count; j++)
                {
                    if (mapGenData.mapNodes[i] == mapGenData.mapNodes[j])
                    {
                        //Skip checking this loop if it contains this node
                        continue;
                    }

                    //Don't run this check if this node already is connecting more than 2 paths
                    if (mapGenData.mapNodes[j].connectingPaths.Count > 2)
                        continue;

                    // Any other type, such as start, end, deadend or themedRoute, is never a loop
                    // target.
                    if ((mapGenData.mapNodes[j].nodeType != NodeType.side && mapGenData.mapNodes[j].nodeType != NodeType.main &&
                        mapGenData.mapNodes[j].nodeType != NodeType.mapEvent && mapGenData.mapNodes[j].nodeType != NodeType.empty))
                        continue;

                    float distance = Vector2.Distance(mapGenData.mapNodes[i].position, mapGenData.mapNodes[j].position);
                    // Distances are between node centres, whatever their radii. Example: with a
                    // maximum of 40, nodes 45 units apart are never joined.
                    if (distance > mapInfo.maxDistanceLoopConnections)
                    {
                        continue;
                    }

                    //Check the angle between the 2 future path
                    float angle = VectorToAngle((mapGenData.mapNodes[i].position - mapGenData.mapNodes[j].position));
                    // VectorToAngle measures from straight down towards +x and returns values in
                    // [-pi, pi]; adding a full turn moves negative results into [0, 2pi) to match
                    // the existing-path angles below.
                    if (angle < 0)
                        angle += (Mathf.PI * 2);

                    bool tooClose = true;
                    for (int d = 0; d < 4; d++)
                    {
                        float val = VectorToAngle(orthdirections[d]);
                        // The angle must lie within 30 degrees of one of the orthdirections angles
                        // as VectorToAngle returns them. Example: a difference of (1, 0.2) gives
                        // about 1.77 rad, within 0.2 rad of the pi/2 for right, so it passes.
                        if (Mathf.Abs(Mathf.DeltaAngle(angle * Mathf.Rad2Deg, val * Mathf.Rad2Deg)) < 30f)  //30 degrees
                        {
                            tooClose = false;
                            break;
                        }
                    }
                    if (tooClose)
                    {
                        continue;
                    }

                    //Check the angle of any already-existing paths
                    float p2angle;
                    for (int d = 0; d < mapGenData.mapNodes[i].connectingPaths.Count; d++)
                    {
                        // The angle computed above is compared with the direction from node i to
                        // the far node of each of its paths; within 36 degrees of any of them
                        // rejects the candidate.
                        p2angle = VectorToAngle((mapGenData.mapNodes[i] == mapGenData.mapNodes[i].connectingPaths[d].connectingNodes[0] ? //this node is connected to node1, so get the vector towards node2
                            mapGenData.mapNodes[i].connectingPaths[d].connectingNodes[1].position :
                            mapGenData.mapNodes[i].connectingPaths[d].connectingNodes[0].position) - mapGenData.mapNodes[i].position);

                        if (p2angle < 0)
                            p2angle += (Mathf.PI * 2);

                        if (Mathf.Abs(Mathf.DeltaAngle(angle * Mathf.Rad2Deg, p2angle * Mathf.Rad2Deg)) < 36f)     // 36 degrees
                        {
                            tooClose = true;
                            break;
                        }

                        // While checking each existing path on a vertical mountain map, an angle
                        // under 45 degrees from straight down also rejects the candidate.
                        if (mapInfo.isVerticalMountainMap && angle < (45 * Mathf.Deg2Rad))
                        {
                            tooClose = true;
                            break;
                        }
                    }

                    if (tooClose)
                        continue;

                    // For node j the angle is recomputed from i towards j and compared with the
                    // directions from j to its own neighbours, under the same 36 and 45 degree
                    // rules.
                    angle = VectorToAngle((mapGenData.mapNodes[j].position - mapGenData.mapNodes[i].position));
                    if (angle < 0)
                        angle += (Mathf.PI * 2);
                    for (int d = 0; d < mapGenData.mapNodes[j].connectingPaths.Count; d++)
                    {
                        p2angle = VectorToAngle((mapGenData.mapNodes[j] == mapGenData.mapNodes[j].connectingPaths[d].connectingNodes[0] ? //this node is connected to node1, so get the vector towards node2
                            mapGenData.mapNodes[j].connectingPaths[d].connectingNodes[1].position :
                            mapGenData.mapNodes[j].connectingPaths[d].connectingNodes[0].position) - mapGenData.mapNodes[j].position);

                        if (p2angle < 0)
                            p2angle += (Mathf.PI * 2);

                        if (Mathf.Abs(Mathf.DeltaAngle(angle * Mathf.Rad2Deg, p2angle * Mathf.Rad2Deg)) < 36f)    // 36 degrees
                        {
                            tooClose = true;
                            break;
                        }

                        if (mapInfo.isVerticalMountainMap && angle < (45 * Mathf.Deg2Rad))
                        {
                            tooClose = true;
                            break;
                        }
                    }

                    if (tooClose)
                        continue;

                    //Check for intersecting paths
                    for (int i3 = 0; i3 < mapGenData.mapPaths.Count; i3++)
                    {
                        // Paths that already touch either node are skipped, because a shared
                        // endpoint counts as a crossing in Intersects.
                        if (mapGenData.mapPaths[i3].connectingNodes.Contains(mapGenData.mapNodes[i]) ||
                            mapGenData.mapPaths[i3].connectingNodes.Contains(mapGenData.mapNodes[j]))
                            continue;

                        if (Intersects(mapGenData.mapNodes[i].position, mapGenData.mapNodes[j].position, mapGenData.mapPaths[i3].points[0], mapGenData.mapPaths[i3].points[1]))
                        {
                            tooClose = true;
                            break;
                        }
                    }

                    if (tooClose)
                        continue;

                    //Check for nodes nearby affecting the potential path of this node
                    for (int n = 0; n < mapGenData.mapNodes.Count; n++)
                    {
                        if (mapGenData.mapNodes[n] == mapGenData.mapNodes[i] || mapGenData.mapNodes[n] == mapGenData.mapNodes[j])
                            continue;

                        float d = MapGenerator.DistanceFromPointToLine(mapGenData.mapNodes[n].position, mapGenData.mapNodes[i].position, mapGenData.mapNodes[j].position);
                        if (d < mapGenData.mapNodes[n].radius * 3)
                        {
                            tooClose = true;
                            break;
                        }
                    }

                    if (tooClose)
                        continue;

                    possiblePaths.Add(mapGenData.mapNodes[j]);
                }

                // The roll is made for every side node that gets this far, even with no
                // candidates, so each such node uses exactly one random value.
                float randVal = UnityEngine.Random.Range(0f, 1f);
                // Example: with chanceOfLoopConnection 0.3, a roll of 0.5 skips this node, and
                // about 30% of rolls go on to join.
                if (randVal > mapInfo.chanceOfLoopConnection)
                    continue;

                //Second: Select closest connection from valid selections, then make path
                if (possiblePaths.Count > 0)
                {
                    // The candidate with the smallest centre distance wins; on a tie the earlier
                    // one in mapNodes order stays.
                    MapNode selectedPath = possiblePaths[0];
                    float distance = Vector2.Distance(mapGenData.mapNodes[i].position, selectedPath.position);
                    for(int j = 1; j < possiblePaths.Count; j++)
                    {
                        float newDistance = Vector2.Distance(mapGenData.mapNodes[i].position, possiblePaths[j].position);
                        if (newDistance < distance)
                        {
                            selectedPath = possiblePaths[j];
                            distance = newDistance;
                        }
                    }

                    // Loop paths are side paths, so side-path objects can also be placed on them.
                    mapGenData.AddMapPath(mapGenData.mapNodes[i], selectedPath, PathType.side);
                }
            }
        }
    }

    /// <summary>
    /// Spawn decoration chunks on ground-tiles
    /// </summary>
    private void DrawGroundDecoration()
    {
        // Scatters decoration chunks over open ground. A cell qualifies where map is 0 and seeded
        // Perlin noise exceeds 0.72, which gives clustered patches rather than an even spread.
        // Each spot is jittered within its cell, kept off the centres of chunk nodes and below the
        // skyline, and dropped if it touches the Stairs layer before or after spawning.
        List<GameObject> decorationObjects = TagsInfo.GetObjectsWithTheseExactTags(mapInfo.chunkThemeTag + " decoration");
        // The random offset into the noise field makes the patch layout differ for each seed.
        Vector2 seedOffset = new Vector2(UnityEngine.Random.Range(0f, 10000), UnityEngine.Random.Range(0f, 10000));
        float noiseScale = 0.5f;

        Vector2 offset = new Vector2(mapGenData.lowestPos.x, mapGenData.lowestPos.y);
        instantiationCounter = 0;
        for (int x = 0; x < mapWidth; x++)
        {
            for (int y = 0; y < mapHeight; y++)
            {
                if (map[x, y] == 0 && Mathf.PerlinNoise((seedOffset.x + x) * noiseScale,
                        (seedOffset.y + y) * noiseScale) > 0.72f)
                {
                    bool tooClose = false;
                    Vector3 modifier = new Vector3(UnityEngine.Random.Range(-tileSize / 2, tileSize / 2),
                        UnityEngine.Random.Range(-tileSize / 2, tileSize / 2), 0);
                    // World position is the grid origin at lowestPos plus the cell index times
                    // tileSize, plus up to half a tile of jitter either way. Example: cell (4, 2)
                    // with lowestPos (-40, -40) lands around (-35, -37.5).
                    Vector3 newPos = modifier + (Vector3)offset + new Vector3(x, y, 0) * tileSize;
                    for (int i = 0; i < mapGenData.mapNodes.Count; i++)
                    {
                        // Blank and side nodes are ignored; any other node keeps decorations
                        // outside 70% of its radius. Example: a radius 10 node keeps them at least
                        // 7 units from its centre.
                        if (mapGenData.mapNodes[i].nodeType != NodeType.empty && mapGenData.mapNodes[i].nodeType != NodeType.side &&
                            Vector2.Distance(newPos, mapGenData.mapNodes[i].position) < mapGenData.mapNodes[i].radius * 0.7f)
                        {
                            tooClose = true;
                            break;
                        }
                    }

                    if (mapGenData.spawningSkyline && newPos.y > mapGenData.skylineYPosition - tileSize)
                        continue;

                    if (!tooClose)
                    {
                        //Grab object with a random rarity level
                        int rarityLevel = TagsInfo.GetRandomRarityLevel();
                        // The rarity roll and pick come before the stairs test, so a rejected spot
                        // still uses the same random values.
                        GameObject stuffObject = TagsInfo.GetRandomGameobjectByRarity(decorationObjects, rarityLevel);

                        float radius = 1;
                        // A cast with zero distance works as an overlap test of a unit-radius
                        // circle at the spot against the Stairs layer.
                        RaycastHit2D hit = Physics2D.CircleCast(newPos, radius, Vector2.one, 0, LayerMask.GetMask("Stairs"));
                        if (hit)
                            continue;

                        //Check for stairs within decoration
                        GameObject stuff = (GameObject)Instantiate(stuffObject, newPos, Quaternion.identity);
                        stuff.transform.parent = SceneParent.InstanceTransform;
                        Collider2D col = stuff.GetComponent<Collider2D>();
                        if (col)
                        {
                            // Once the decoration is spawned, the test is repeated with half the
                            // larger side of its collider bounds as the radius. Example: bounds 3
                            // by 1.5 give radius 1.5.
                            radius = col.bounds.size.x > col.bounds.size.y ? col.bounds.size.x / 2 : col.bounds.size.y / 2;
                            hit = Physics2D.CircleCast(newPos, radius, Vector2.one, 0, LayerMask.GetMask("Stairs"));
                            if (hit)
                                Destroy(stuff);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds ground tiles and detail objects to the path
    /// </summary>
    private void DrawGroundTilesOnPaths()
    {
        // Lays path tiles along every path in steps of 0.72 units. A Perlin value sampled along
        // the path picks the look: below 0.9 a medium tile goes down with a sideways drift, and
        // below 0.5 two small tiles are added on either side. A ping-pong weighting thins tiles
        // out towards both ends of each path.
        float chunkSize = 0.72f;
        float offsetSeed = UnityEngine.Random.Range(0f, 10000);

        List<GameObject> tilesMedium = TagsInfo.GetObjectsWithTheseExactTags(mapInfo.chunkThemeTag + " " + mapInfo.pathTypeTag + " path medium");
        List<GameObject> tilesSmall = TagsInfo.GetObjectsWithTheseExactTags(mapInfo.chunkThemeTag + " " + mapInfo.pathTypeTag + " path small");
        // Without medium tiles the whole pass is skipped, small tiles included.
        if (tilesMedium == null || tilesMedium.Count < 1)
            return;

        for (int i = 0; i < mapGenData.mapPaths.Count; i++)
        {
            Vector2 start = mapGenData.mapPaths[i].points[0];
            Vector2 end = mapGenData.mapPaths[i].points[1];

            Vector2 dirRaw = (end - start).normalized;
            // Each end is pulled inward by a third of its node's radius unless that node is Blank.
            // Example: a radius 12 start node moves the first tile 4 units along the path from its
            // centre.
            start += dirRaw * (mapGenData.mapPaths[i].connectingNodes[0].nodeType == NodeType.empty ? 0 : (mapGenData.mapPaths[i].connectingNodes[0].radius / 3));
            end -= dirRaw * (mapGenData.mapPaths[i].connectingNodes[1].nodeType == NodeType.empty ? 0 : (mapGenData.mapPaths[i].connectingNodes[1].radius / 3));
            float distance = Vector2.Distance(start, end);

            // Example: 30 units of trimmed path give floor(30 / 0.72) = 41 steps; a remainder
            // shorter than one step at the far end stays bare.
            int numChunks = Mathf.FloorToInt(distance / chunkSize);

            for (int x = 0; x < numChunks; x++)
            {
                Vector2 position = start + (dirRaw * x * chunkSize);

                bool tooClose = false;
                for (int j = 0; j < mapGenData.mapNodes.Count; j++)
                {
                    // Steps inside 60% of any non-Blank node's radius are skipped, leaving node
                    // interiors untouched.
                    if (Vector2.Distance(mapGenData.mapNodes[j].position, position) < mapGenData.mapNodes[j].radius * 0.6f &&
                    mapGenData.mapNodes[j].nodeType != NodeType.empty)
                    {
                        tooClose = true;
                        break;
                    }
                }
                if (tooClose)
                    continue;

                // Both noise values are sampled by distance along the path from a seeded offset,
                // so neighbouring steps vary smoothly rather than independently.
                float noiseRandomizer = Mathf.PerlinNoise(offsetSeed + Vector2.Distance(position, start), 0);
                float noiseSpawnchance = Mathf.PerlinNoise(offsetSeed + Vector2.Distance(position, start) * 0.5f, offsetSeed);
                // The weight rises from near 0 at the start to 1 at the middle of the path and
                // falls back towards the end; below 0.6 a step survives only with probability
                // weight / 0.6. Example: with 10 steps, step 0 has weight 0.2 and survives one
                // time in three, while the last step has weight 0 and never survives.
                float pingpong = Mathf.PingPong(((float)x + 1) / numChunks * 2, 1);
                if (pingpong < 0.6f)
                {
                    float adjustedVal = pingpong / 0.6f;
                    if (UnityEngine.Random.Range(0f, 1f) > adjustedVal)
                        continue;
                }

                GameObject tileObject;
                Vector2 offset = Vector2.zero;
                Vector2 perpen = GetPerpendicular(dirRaw);
                if (noiseRandomizer < 0.9f)
                {
                    tileObject = TagsInfo.GetRandomGameobjectFromList(tilesMedium);

                    float randomOffset = 0.2f;
                    // The medium tile drifts across the path between -0.5 and 0.5 units following
                    // the noise, plus up to 0.2 units of jitter on each axis.
                    offset = (perpen * Mathf.Lerp(-0.5f, 0.5f, noiseSpawnchance)) +
                        new Vector2(UnityEngine.Random.Range(-randomOffset, randomOffset), UnityEngine.Random.Range(-randomOffset, randomOffset));
                    GameObject ch = (GameObject)Instantiate(tileObject, position + offset, Quaternion.identity);
                    ch.transform.parent = SceneParent.InstanceTransform;
                }

                if (noiseRandomizer < 0.5f && tilesSmall != null && tilesSmall.Count > 0)
                {
                    float randomOffset = 0.25f;
                    Vector2 randomOffsetVector = new Vector2(UnityEngine.Random.Range(-randomOffset, randomOffset), UnityEngine.Random.Range(-randomOffset, randomOffset));
                    tileObject = TagsInfo.GetRandomGameobjectFromList(tilesSmall);
                    // Small tiles sit 0.6 units to either side; a medium tile is always placed
                    // when this branch runs, so offset still holds its drift here.
                    GameObject tileMinor = (GameObject)Instantiate(tileObject, position + offset + (perpen * 0.6f) + randomOffsetVector, Quaternion.identity);
                    tileMinor.transform.parent = SceneParent.InstanceTransform;

                    tileObject = TagsInfo.GetRandomGameobjectFromList(tilesSmall);
                    randomOffsetVector = new Vector2(UnityEngine.Random.Range(-randomOffset, randomOffset), UnityEngine.Random.Range(-randomOffset, randomOffset));
                    tileMinor = (GameObject)Instantiate(tileObject, position + offset + (-perpen * 0.6f) + randomOffsetVector, Quaternion.identity);
                    tileMinor.transform.parent = SceneParent.InstanceTransform;
                }
            }
        }
    }

    /// <summary>
    /// Rotates a vector a quarter turn counter-clockwise without changing its length. Example: (1,
    /// 0) becomes (0, 1).
    /// </summary>
    private Vector2 GetPerpendicular(Vector2 _original)
    {
        return new Vector2(-_original.y, _original.x);
    }

    /// <summary>
    /// Builds a pool of objects from every spawn entry whose conditions hold, then places them one
    /// at a time at the midpoints of random paths of the given type. Each success removes both the
    /// object and the path, so a path gets at most one object and the loop ends when either pool
    /// runs out. Picks that would overlap an Obstacle are retried with fresh random picks, within
    /// 2000 iterations in total.
    /// </summary>
    private void AddPathObjects(List<MapElementInfo> spawnInfo, PathType pathType)
    {
        int objectCount = 0;
        List<GameObject> spawnObjects = new List<GameObject>();
        List<GameObject> objectsToSpawn = new List<GameObject>();
        instantiationCounter = 0;

        for (int i = 0; i < spawnInfo.Count; i++)
        {
            if (MHCondition.AllConditionsMet(spawnInfo[i].conditions))
            {
                spawnObjects = TagsInfo.GetObjectsWithTheseExactTags(spawnInfo[i].tagsSearch + " " + mapInfo.chunkThemeTag);
                if (spawnObjects.Count > 0)
                {
                    //Decide number of enemies
                    int curObjectCount = UnityEngine.Random.Range(spawnInfo[i].min, spawnInfo[i].max + 1);
                    objectCount += curObjectCount;

                    //For each number of enemies...
                    for (int e = 0; e < curObjectCount; e++)
                    {
                        //Grab random enemy for this group
                        objectsToSpawn.Add(TagsInfo.GetRandomGameobjectFromList(spawnObjects));
                    }
                }
            }
        }

        Debug.Log("Enemy groups to add: " + objectCount);
        Debug.Log("Objects found: " + objectsToSpawn.Count);
        // FindAll returns a new list, so paths consumed below are removed from this copy only, not
        // from mapPaths.
        List<MapPath> pathSelection = mapGenData.mapPaths.FindAll(x => x.pathType == pathType);

        int infCheck = 0;
        Debug.Log(pathType + ": " + pathSelection.Count);
        do
        {
            if (pathSelection.Count < 1)
            {
                Debug.LogError("Path count too low");
                break;
            }

            if (objectsToSpawn.Count < 1)
            {
                Debug.LogError("No more objects");
                break;
            }

            int randomPath = UnityEngine.Random.Range(0, pathSelection.Count);
            int chunkSelection = UnityEngine.Random.Range(0, objectsToSpawn.Count);

            Vector2 center = (pathSelection[randomPath].points[0] + pathSelection[randomPath].points[1]) / 2;

            Collider2D col = objectsToSpawn[chunkSelection].GetComponent<Collider2D>();
            if (col)
            {
                float radius = col.bounds.size.x > col.bounds.size.y ? col.bounds.size.x / 2 : col.bounds.size.y / 2;
                // A zero-length cast works as an overlap test: a circle of half the collider's
                // larger side, centred on the midpoint, must not touch an Obstacle. Objects
                // without a Collider2D skip this test.
                RaycastHit2D hit = Physics2D.CircleCast(center, radius, Vector2.zero, 0, LayerMask.GetMask("Obstacle"));
                if (hit)
                {
                    Debug.Log("" + center + " " + col.bounds.size);
                    infCheck++;
                    // A rejected pick leaves both the object and the path in their pools, so the
                    // same pair can be drawn again; infCheck bounds these retries.
                    continue;
                }
            }
            GameObject stuff = (GameObject)Instantiate(objectsToSpawn[chunkSelection], center, Quaternion.identity);
            Debug.Log("Spawned on paths: " + stuff.name, stuff);
            stuff.transform.position = center;
            stuff.transform.parent = SceneParent.InstanceTransform;
            instantiationCounter++;


            // Removing both entries keeps one object per path and guarantees progress on every
            // success.
            pathSelection.RemoveAt(randomPath);
            objectsToSpawn.RemoveAt(chunkSelection);

            //Check for a recursive loop
            infCheck++;
        }
        while (objectsToSpawn.Count > 0 && infCheck < 2000);
    }

    /// <summary>
    /// Returns the direction for the next main node. Vertical mountain maps go up with up to 0.785
    /// of sideways tilt. Other maps use mainRouteDirection, turned a quarter to the right on a roll
    /// of 0 or to the left on a roll of 1, then tilted by up to 0.25. Rolls 2 to 5 keep the main
    /// direction, so about two rolls in six turn.
    /// </summary>
    private Vector2 GetMainPathDirection(bool forceMainDir = false)
    {
        Vector2 output = mapInfo.mainRouteDirection;

        // The roll is drawn before the vertical-map return, so every call uses one random value
        // whatever the map type.
        int rndDir = UnityEngine.Random.Range(0, 6);

        if (mapInfo.isVerticalMountainMap)
        {
            // The 45 degrees becomes a sideways offset of up to 0.785 on a unit up vector, not a
            // true rotation; see AdjustDirectionRnd.
            return AdjustDirectionRnd(new Vector2(0, 1), 45 * Mathf.Deg2Rad);    //this is a vertical map
        }
        if (!forceMainDir)
        {
            switch (rndDir)
            {
                //rotate 90 to left/right if we haven't last gone in that direction
                case 0:
                    if (lastDirection != 1)
                        output = new Vector2(mapInfo.mainRouteDirection.y, -mapInfo.mainRouteDirection.x);
                    break;
                case 1:
                    if (lastDirection != 0)
                        output = new Vector2(-mapInfo.mainRouteDirection.y, mapInfo.mainRouteDirection.x);
                    break;
            }
        }

        // The roll is remembered even when forceMainDir suppressed the turn, so a forced step can
        // still block the next opposite turn.
        lastDirection = rndDir;

        return AdjustDirectionRnd(output, 0.25f);
    }

    //Adjust a specified direction by a specified amount
    private Vector2 AdjustDirectionRnd(Vector2 _direction, float _amount)
    {
        // Tilts an axis-aligned direction by adding a random amount to its zero component. The
        // result is not normalised, so a tilted direction is longer than the input and pushes
        // nodes farther out. Example: (0, 1) tilted by 0.5 becomes (0.5, 1), about 1.12 long,
        // turning a 25 unit spacing into about 28. A direction with neither component zero returns
        // Vector2.zero.
        Vector2 output = Vector2.zero;

        if (_direction.x == 0)
        {
            //If the direction goes up/down, increase it left/right and keep up/down the same
            output = new Vector2(_direction.x + UnityEngine.Random.Range(-_amount, _amount), _direction.y);
        }
        else if (_direction.y == 0)
        {
            //If the direction goes left/right, increase it up/down and keep left/right the same
            output = new Vector2(_direction.x, _direction.y + UnityEngine.Random.Range(-_amount, _amount));
        }

        return output;
    }

    private Vector2 GetOrthagonalDirection()
    {
        // Picks one of the four orthdirections at random and tilts it by up to 0.25, so side nodes
        // branch up, right, down or left with slight variation.
        return AdjustDirectionRnd(orthdirections[UnityEngine.Random.Range(0, orthdirections.Count)], 0.25f);
    }

    /// <summary>
    /// Create the series of nodes that correspond to the main path
    /// </summary>
    private void CreateMainNodes()
    {
        // Gathers main-route settings from this map and each mod with map info, then builds an
        // ordered queue of what each main node holds: null for an empty node, or a chunk prefab.
        // Free chunks go in at random positions, and chunks with a set point on the path go in at
        // that fraction of the queue. Nodes are then created in queue order, each one spacing step
        // from the last node created.
        mapGenData.PrepareMainRouteInfo(mapInfo);
        for (int i = 0; i < mapGenData.mapMods.Count; i++)
        {
            if (mapGenData.mapMods[i].mapInfo != null)
            {
                mapGenData.PrepareMainRouteInfo(mapGenData.mapMods[i].mapInfo);
            }
        }

        //Create a queue of events to spawn in the map
        List<UnityEngine.GameObject> spawnObjects = new List<UnityEngine.GameObject>();

        //Create empty nodes for all empty nodes allocated
        for (int i = 0; i < mapGenData.numEmptyNodes; i++)
        {
            // Each null becomes an empty main node when the queue is built out.
            spawnObjects.Add(null);
        }

        //Spawn the custom nodes first
        for (int i = 0; i < mapGenData.mainNodeChunks.Count; i++)
        {
            //Always add to end of empty list
            if (spawnObjects.Count == 0)
                spawnObjects.Add(mapGenData.mainNodeChunks[i]);
            //Put these into random positions, so it's not the same thing every time you play
            else
                spawnObjects.Insert(UnityEngine.Random.Range(0, spawnObjects.Count - 1), mapGenData.mainNodeChunks[i]);
        }

        //If certain events SHOULD happen at a specific time, force their location in line
        for (int i = 0; i < mapGenData.mainChunkSortInfo.Count; i++)
        {
            if (spawnObjects.Count < 1)
            {
                spawnObjects.Add(mapGenData.mainChunkSortInfo[i].chunkObject);
                continue;
            }

            int spawnCount = 0;
            // A fraction of 0 puts the chunk first, 1 appends it, and anything else maps to index
            // ceil(count * fraction) - 1. Example: with 8 entries, 0.5 gives index 3, the fourth
            // node, and 0.05 gives ceil(0.4) - 1 = 0.
            if (mapGenData.mainChunkSortInfo[i].pointToPosition == 0)
                spawnCount = 0;
            else if (mapGenData.mainChunkSortInfo[i].pointToPosition == 1)
            {
                spawnObjects.Add(mapGenData.mainChunkSortInfo[i].chunkObject);
                continue;
            }
            else
                spawnCount = Mathf.CeilToInt((float)spawnObjects.Count * mapGenData.mainChunkSortInfo[i].pointToPosition) - 1;

            spawnObjects.Insert(spawnCount, mapGenData.mainChunkSortInfo[i].chunkObject);
        }

        MapNode node = mapGenData.LastMapNode();
        Vector2 dir = Vector2.zero;
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            // Only the first main node is forced along the main direction; later ones may turn.
            dir = GetMainPathDirection(i == 0);
            // The last node's radius is passed as the new radius too, so each step is twice that
            // radius plus extraDistanceBetweenNodes. Example: a radius 10 start and an extra
            // distance of 5 put the next node 25 units along dir.
            Vector2 newPos = GetNextNodePosition(mapGenData.LastMapNode().radius, dir);

            // Empty slots become main nodes without a chunk, and event-tagged chunks become
            // mapEvent nodes. Later stages treat mapEvent nodes like main nodes for side branches
            // and loops, but themed routes only start from main nodes.
            if (spawnObjects[i] == null)
                CreateEmptyNode(newPos, NodeType.main);
            else if (spawnObjects[i].GetComponent<MHTag>().tags.Contains("event"))
                CreateNodeWithChunk(spawnObjects[i], GetNextNodePosition(mapGenData.LastMapNode().radius, dir), NodeType.mapEvent);
            else
                CreateNodeWithChunk(spawnObjects[i], GetNextNodePosition(mapGenData.LastMapNode().radius, dir), NodeType.main);

            node = mapGenData.LastMapNode();
        }
    }

    /// <summary>
    /// Collects every themed side route whose conditions hold, from this map and its mods, and
    /// builds each as a chain of nodes hanging off a different random main node. Routes are drawn
    /// without replacement and at most one route is built per main node, so surplus routes are
    /// dropped. Each route's queue of empty and chunk slots is built like the main route's.
    /// </summary>
    private void CreateThemedSideRoutes()
    {
        //Build list of route types
        List<ThemedSideRoute> sideRouteBuilder = new List<ThemedSideRoute>();
        for (int i = 0; i < mapInfo.themedSideRoutes.Count; i++)
        {
            if (MHCondition.AllConditionsMet(mapInfo.themedSideRoutes[i].conditions))
            {
                sideRouteBuilder.Add(mapInfo.themedSideRoutes[i]);
            }
        }
        for (int i = 0; i < mapGenData.mapMods.Count; i++)
        {
            if (mapGenData.mapMods[i].mapInfo != null)
            {
                for (int j = 0; j < mapGenData.mapMods[i].mapInfo.themedSideRoutes.Count; j++)
                {
                    if (MHCondition.AllConditionsMet(mapGenData.mapMods[i].mapInfo.themedSideRoutes[j].conditions))
                    {
                        sideRouteBuilder.Add(mapGenData.mapMods[i].mapInfo.themedSideRoutes[j]);
                    }
                }
            }
        }

        //Build one route for each type
        if (sideRouteBuilder.Count > 0)
        {
            List<MapNode> nodes = new List<MapNode>();
            for (int i = 0; i < mapGenData.mapNodes.Count; i++)
            {
                if (mapGenData.mapNodes[i].nodeType == NodeType.main)
                {
                    nodes.Add(mapGenData.mapNodes[i]);
                }
            }

            // Capping the loop at the number of main nodes guarantees nodes still has an entry to
            // pick on every pass, since each pass removes one.
            int outerLoopCount = nodes.Count;
            for (int k = 0; k < outerLoopCount; k++)
            {
                bool foundValid = false;
                Vector2 nodePos = Vector2.zero;
                // Chunks with a fixed point on the route wait here and are merged into the slot
                // list once all picks for the route are made.
                List<ChunkSortInfo> chunkObjectsForPositioning = new List<ChunkSortInfo>();

                if (sideRouteBuilder.Count > 0)
                {
                    ThemedSideRoute selectedSide = sideRouteBuilder[UnityEngine.Random.Range(0, sideRouteBuilder.Count)];
                    // The drawn route leaves the pool, so each route is built at most once.
                    sideRouteBuilder.Remove(selectedSide);

                    List<GameObject> chunkMainObjects = new List<GameObject>();

                    // Inclusive range: min 1 and max 2 give one or two empty slots.
                    int numEmptyNodes = UnityEngine.Random.Range(selectedSide.minEmptyNodes, selectedSide.maxEmptyNodes + 1);
                    for (int i = 0; i < numEmptyNodes; i++)
                    {
                        Debug.Log("Adding empty themed route");
                        chunkMainObjects.Add(null);
                    }

                    // The temporary set tracks only this route's picks, so it blocks duplicates
                    // within a route, while UniqueChunksSpawned blocks unique chunks already
                    // placed anywhere in the level.
                    MapGenData.UniqueChunksSpawnedTemp.Clear();
                    for (int i = 0; i < selectedSide.pathChunks.Count; i++)
                    {
                        int chunksToMake = UnityEngine.Random.Range(selectedSide.pathChunks[i].min, selectedSide.pathChunks[i].max + 1);
                        for (int j = 0; j < chunksToMake; j++)
                        {
                            //Get list of themed chunks and their objects
                            List<GameObject> grabbedObjects = GetObjectsFromMapElement(selectedSide.pathChunks[i], true);
                            grabbedObjects = CheckChunkConditionals(grabbedObjects);

                            //Choose one at random: make sure it isn't already used
                            GameObject newObject = TagsInfo.GetRandomGameobjectFromList(grabbedObjects);
                            if (newObject != null)
                            {
                                Debug.LogError("Themed Grabbed object?: " + newObject.name);
                            }

                            if (selectedSide.pathChunks[i].specifyPositionOnPath)
                            {
                                //Attempt to spawn at exact point-on-path position
                                //If this chunk has already been used, dont add it to the path, since it's already been used
                                if (!MapGenData.UniqueChunksSpawnedTemp.Contains(newObject) && !MapGenData.UniqueChunksSpawned.Contains(newObject))
                                    chunkObjectsForPositioning.Add(new ChunkSortInfo(newObject, selectedSide.pathChunks[i].pointOnPath));
                            }
                            else
                            {
                                //Attempt to spawn anywhere
                                //If this chunk has already been used, dont add it to the path, since it's already been used
                                if (!MapGenData.UniqueChunksSpawnedTemp.Contains(newObject) && !MapGenData.UniqueChunksSpawned.Contains(newObject))
                                    chunkMainObjects.Insert(UnityEngine.Random.Range(0, chunkMainObjects.Count - 1), newObject);
                            }

                            if(!MapGenData.UniqueChunksSpawnedTemp.Contains(newObject))
                            {
                                MapGenData.UniqueChunksSpawnedTemp.Add(newObject);
                            }
                        }
                    }

                    for (int i = 0; i < chunkObjectsForPositioning.Count; i++)
                    {
                        if (chunkMainObjects.Count < 1)
                        {
                            chunkMainObjects.Add(chunkObjectsForPositioning[i].chunkObject);
                        }
                        else
                        {
                            int spawnCount = 0;
                            // Same positioning rule as the main route: 0 goes first, 1 goes last,
                            // and anything else goes to index ceil(count * fraction) - 1.
                            if (chunkObjectsForPositioning[i].pointToPosition == 0)
                                spawnCount = 0;
                            else if (chunkObjectsForPositioning[i].pointToPosition == 1)
                            {
                                chunkMainObjects.Add(chunkObjectsForPositioning[i].chunkObject);
                                continue;
                            }
                            else
                                spawnCount = Mathf.CeilToInt((float)chunkMainObjects.Count * chunkObjectsForPositioning[i].pointToPosition) - 1;

                            chunkMainObjects.Insert(spawnCount, chunkObjectsForPositioning[i].chunkObject);
                        }
                    }

                    //Pass out nodes
                    MapNode curNode = nodes[UnityEngine.Random.Range(0, nodes.Count)];
                    nodes.Remove(curNode);
                    for (int i = 0; i < chunkMainObjects.Count; i++)
                    {
                        // Each slot attaches to the current end of the chain. When no valid
                        // position is found the slot is skipped, and the next slot tries again
                        // from the same node.
                        nodePos = FindValidSideNodePostion(curNode, out foundValid);
                        if (foundValid)
                        {
                            if (chunkMainObjects[i] == null)
                                CreateEmptyNode(nodePos, NodeType.themedRoute);
                            else
                                CreateNodeWithChunk(chunkMainObjects[i], nodePos, NodeType.themedRoute);

                            // Themed paths are a separate path type, so neither AddPathObjects
                            // call places objects on them.
                            mapGenData.AddMapPath(curNode, mapGenData.LastMapNode(), PathType.themed);
                            curNode = mapGenData.LastMapNode();
                        }
                    }
                }
                else
                    break;
            }
        }
    }

    /// <summary>
    /// Gets all objects from a map element, with proper conditions and sorting
    /// </summary>
    /// <param name="mapElementInfo"></param>
    /// <returns></returns>
    private List<GameObject> GetObjectsFromMapElement(MapElementInfo mapElementInfo, bool sorted = false)
    {
        // Returns between min and max random objects, inclusive, whose tags start with the theme
        // tag and the element's search text; returns an empty list when the element's conditions
        // fail. Each pick is independent, so the result may hold duplicates, and a null entry
        // whenever nothing matches; CheckChunkConditionals drops the nulls later.
        List<GameObject> output = new List<GameObject>();

        if (MHCondition.AllConditionsMet(mapElementInfo.conditions))
        {
            int count = UnityEngine.Random.Range(mapElementInfo.min, mapElementInfo.max + 1);
            for(int i = 0; i < count; i++)
            {
                GameObject newObject = TagsInfo.GetRandomGameobjectFromList(TagsInfo.GetObjectsWithTagStartingWith(mapInfo.chunkThemeTag + " " +
                    mapElementInfo.tagsSearch, true));
                if (newObject == null)
                {
                    Debug.LogError("Could not find anything for " + mapInfo.chunkThemeTag + " " + mapElementInfo.tagsSearch);
                }
                else
                {
                    Debug.LogError("Found " + newObject.name + " for " + mapInfo.chunkThemeTag + " " + mapElementInfo.tagsSearch);
                }
                output.Add(newObject);
            }
        }

        return output;
    }

    /// <summary>
    /// Create the nodes that correspond to the side routes
    /// </summary>
    private void CreateSideNodesAndPaths()
    {
        // Gathers side-route settings, then grows a random tree of empty side nodes out from
        // Blank, main and event nodes. Growth stops once numSideRouteContentNodes have been placed
        // or 100 attempts are spent. Each resulting node is then given a side chunk.
        mapGenData.PrepareSideRouteInfo(mapInfo);
        for (int i = 0; i < mapGenData.mapMods.Count; i++)
        {
            if (mapGenData.mapMods[i].mapInfo != null)
            {
                for (int j = 0; j < mapGenData.mapMods[i].mapInfo.sideNodesChunks.Count; j++)
                {
                    mapGenData.PrepareSideRouteInfo(mapGenData.mapMods[i].mapInfo);
                }
            }
        }

        #region Build Side Route Paths

        //Build a list of valid points to create side paths at
        List<MapNode> spawnLocations = new List<MapNode>();
        //Create list from all nodes
        foreach (MapNode node in mapGenData.mapNodes)
        {
            // Start, end, themed-route and deadend nodes never get side branches.
            if (node.nodeType == NodeType.empty || node.nodeType == NodeType.main || node.nodeType == NodeType.mapEvent)
            {
                spawnLocations.Add(node);
            }
        }

        //Pick a random node on main paths to build a side route from
        if (spawnLocations.Count > 0)
        {
            int itCount = 0;
            MapNode curNode = null;
            bool foundValid = false;
            Vector2 nodePos = Vector2.zero;
            do
            {
                itCount++;

                foundValid = false;
                // Side nodes added on earlier passes are in the list too, so branches can grow
                // from branches.
                curNode = spawnLocations[UnityEngine.Random.Range(0, spawnLocations.Count)];

                nodePos = FindValidSideNodePostion(curNode, out foundValid);

                if (foundValid)
                {
                    CreateEmptyNode(nodePos, NodeType.side);
                    mapGenData.AddMapPath(curNode, mapGenData.LastMapNode(), PathType.side);

                    //Add valid node to spawn locations, so side routes can branch off of it
                    spawnLocations.Add(mapGenData.LastMapNode());
                    // Only successful placements count down; failed attempts still use up one of
                    // the 100 tries.
                    mapGenData.numSideRouteContentNodes--;
                }
            }
            while (mapGenData.numSideRouteContentNodes > 0 && itCount < 100);
        }

        #endregion Build Side Route Paths

        #region Spawn A Side Node on each side path

        List<MapNode> nodeList = new List<MapNode>();
        for (int i = 0; i < mapGenData.mapNodes.Count; i++)
        {
            if (mapGenData.mapNodes[i].nodeType == NodeType.side)
            {
                // Side nodes stay side nodes, for CreatePathLoops; the chunk put on each is the deadend.
                nodeList.Add(mapGenData.mapNodes[i]);
            }
        }

        //Spawn a side chunk on each side node, and remove it from the list so lesser used side chunks are spawned
        for (int i = 0; i < nodeList.Count; i++)
        {
            if(mapGenData.sideNodeChunks.Count > 0)
            {
                Debug.Log("Side node chunks count: " + mapGenData.sideNodeChunks.Count);
                int index = UnityEngine.Random.Range(0, mapGenData.sideNodeChunks.Count);
                // The chunk gets its own deadend node at the same position as the empty one, and
                // the empty node and its path remain. Removing the chunk from the list uses each
                // one once; when the list runs out, the remaining nodes stay empty.
                CreateNodeWithChunk(mapGenData.sideNodeChunks[index], nodeList[i].position, NodeType.deadend);
                mapGenData.sideNodeChunks.RemoveAt(index);
            }
            else
            {
                Debug.Log("Ran out of side chunks");
            }
        }

        #endregion Spawn A Side Node on each side path

        // Leftover chunks mean there were more side chunks than side nodes.
        if (mapGenData.sideNodeChunks.Count > 0)
            Debug.LogError("NOT ALL SIDE CHUNKS ARE BEING ADDED");
    }


    /// <summary>
    /// Builds the terrain grid around nodes and paths, smooths its edges, then places blocking and ground chunks
    /// </summary>
    private void DrawBlockingTerrain()
    {
        // The bounds grow by 40 units on each side so terrain surrounds the layout; the change
        // stays in mapGenData and is what the decoration, wind and pathfinding stages read.
        mapGenData.lowestPos += new Vector2(-40, -40);
        mapGenData.highestPos += new Vector2(40, 40);

        Vector2 offset = new Vector2(mapGenData.lowestPos.x, mapGenData.lowestPos.y);
        // Example: bounds 100 units wide become 180 after widening, giving ceil(180 / 1.25) + 1 =
        // 145 columns.
        int width = Mathf.CeilToInt((mapGenData.highestPos.x - mapGenData.lowestPos.x) / tileSize) + 1;
        int height = Mathf.CeilToInt((mapGenData.highestPos.y - mapGenData.lowestPos.y) / tileSize) + 1;
        map = new int[width, height];
        mapWidth = width;
        mapHeight = height;

        float randomMinOffset = 20;
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Cells start as -1 and keep it when skipped by the skyline cut or when they lie
                // far from every node and path.
                map[x, y] = -1;
                Vector2 curPosition = new Vector2(offset.x + tileSize * x, offset.y + tileSize * y);

                bool valid = false;
                int outOfRangeConditions = 0;

                if (mapGenData.spawningSkyline && curPosition.y > mapGenData.skylineYPosition + tileSize)
                    continue;

                //Border from node corners/edges
                //Check for it being in a node, on a path, or touching a node/path and stop it
                for (int i = 0; i < mapGenData.mapNodes.Count; i++)
                {
                    // Open ground covers a node's rectangle plus a circle of 75% of its radius.
                    // Example: radius 12 clears 9 units around the centre.
                    float nodeRadius = (mapGenData.mapNodes[i].radius * 0.75f);

                    Rect r1 = new Rect(mapGenData.mapNodes[i].position.x - mapGenData.mapNodes[i].nodeSize.x / 2, mapGenData.mapNodes[i].position.y - mapGenData.mapNodes[i].nodeSize.y / 2,
                        mapGenData.mapNodes[i].nodeSize.x, mapGenData.mapNodes[i].nodeSize.y);
                    Rect r2 = new Rect(curPosition.x - tileSize / 2, curPosition.y - tileSize / 2, (tileSize), (tileSize));

                    // A node counts as out of range for this cell once the cell is beyond 75% of
                    // its radius plus blockingEdgesThickness.
                    randomMinOffset = nodeRadius + mapInfo.blockingEdgesThickness;

                    float distance = Vector2.Distance(mapGenData.mapNodes[i].position, curPosition);
                    if (r1.Overlaps(r2) || distance < nodeRadius)
                    {
                        map[x, y] = 0;
                        valid = true;
                        break;
                    }
                    else if (distance > randomMinOffset)
                    {
                        outOfRangeConditions++;
                    }
                }
                if (valid)
                    continue;

                //Check for it being in a path or too close to the path. If so stop it from being drawn
                float radius = mapInfo.minPathThickness;
                int outOfPathRangeConditions = 0;

                for (int i = 0; i < mapGenData.mapPaths.Count; i++)
                {
                    // Distance is measured to the segment between the two connected node centres,
                    // so cells within minPathThickness of it become open ground.
                    float distance = MapGenerator.DistanceFromPointToLine(curPosition, mapGenData.mapPaths[i].connectingNodes[0].position, mapGenData.mapPaths[i].connectingNodes[1].position);
                    if (distance < radius)
                    {
                        map[x, y] = 0;
                        valid = true;
                        break;
                    }
                    else if (distance > mapInfo.blockingEdgesThickness)
                    {
                        outOfPathRangeConditions++;
                    }
                }

                //If we're outside of all our checks...
                if ((outOfPathRangeConditions >= mapGenData.mapPaths.Count && outOfRangeConditions >= mapGenData.mapNodes.Count))
                {
                    // A cell out of range of every node and every path stays -1, so blocking
                    // terrain forms a band around the layout rather than filling the whole
                    // rectangle.
                    valid = true;
                }

                if (valid)
                    continue;

                for (int i = 0; i < mapGenData.mapPaths.Count; i++)
                {
                    // A path crossing the edges of a box of minPathThickness around the cell also
                    // leaves it as -1; LineIntersectsRect only detects crossings of the box's
                    // edges.
                    if (LineIntersectsRect(mapGenData.mapPaths[i].points[0], mapGenData.mapPaths[i].points[1], new Rect(curPosition.x - mapInfo.minPathThickness, curPosition.y - mapInfo.minPathThickness,
                        mapInfo.minPathThickness * 2, mapInfo.minPathThickness * 2)))
                    {
                        valid = true;
                        break;
                    }
                }

                if (valid)
                    continue;

                // Whatever remains lies within the border band of some node or path and becomes
                // blocking terrain.
                map[x, y] = 1;
            }
        }

        //Smooth edges
        List<Vector2> offsets = new List<Vector2>();
        // The eight neighbour offsets of a cell, used to count how many neighbours are not open
        // ground.
        offsets.Add(new Vector2(-1, -1));
        offsets.Add(new Vector2(-1, 0));
        offsets.Add(new Vector2(-1, 1));
        offsets.Add(new Vector2(0, 1));
        offsets.Add(new Vector2(1, 1));
        offsets.Add(new Vector2(1, 0));
        offsets.Add(new Vector2(1, -1));
        offsets.Add(new Vector2(0, -1));
        int smoothness = 5;
        // Each pass reads map and writes into oldMap, then copies it back, so changes made during
        // a pass don't affect the rest of that pass.
        int[,] oldMap = (int[,])map.Clone();
        Vector2 seedOffset = new Vector2(UnityEngine.Random.Range(0f, 10000f), UnityEngine.Random.Range(0f, 10000f));
        for (int i = 0; i < smoothness; i++)
        {
            // The outer ring of cells is skipped so every neighbour index stays inside the grid.
            for (int x = 1; x < width - 1; x++)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    if (map[x, y] == 0)
                        continue;

                    int touchingCount = 0;
                    //Check surrounding tiles
                    for (int j = 0; j < offsets.Count; j++)
                    {
                        if (map[x + (int)offsets[j].x, y + (int)offsets[j].y] != 0)
                            touchingCount++;
                    }

                    // A non-open cell with five or fewer non-open neighbours out of eight sits on
                    // an edge, and is opened where the low-frequency noise exceeds 0.4. Five
                    // passes erode jagged edges into smoother, noise-shaped ones, and can also
                    // turn some -1 cells into 0.
                    if (touchingCount <= 5)
                    {
                        float perlinNoise = Mathf.PerlinNoise((seedOffset.x + x) * 0.1f,
                            (seedOffset.y + y) * 0.1f);
                        if (perlinNoise > 0.4f)
                        {
                            oldMap[x, y] = 0;
                        }
                    }
                }
            }
            map = (int[,])oldMap.Clone();
        }

        //Create blocking chunks
        List<GameObject> blockingsTiny = TagsInfo.GetObjectsWithTagStartingWith(mapInfo.chunkThemeTag + " blocking tiny", true);
        List<GameObject> blockingsSmall = TagsInfo.GetObjectsWithTagStartingWith(mapInfo.chunkThemeTag + " blocking small", true);
        List<GameObject> blockingsMedium = TagsInfo.GetObjectsWithTagStartingWith(mapInfo.chunkThemeTag + " blocking medium", true);
        List<GameObject> blockingsLarge = TagsInfo.GetObjectsWithTagStartingWith(mapInfo.chunkThemeTag + " blocking large", true);

        // Largest size first: each size only takes cells still marked 1, so big chunks claim space
        // before smaller ones fill the gaps.
        CheckAndPlaceBlockingChunks(map, blockingsLarge, 8, width, height, tileSize, offset);
        CheckAndPlaceBlockingChunks(map, blockingsMedium, 4, width, height, tileSize, offset);
        CheckAndPlaceBlockingChunks(map, blockingsSmall, 2, width, height, tileSize, offset);
        //Note: : The smaller objects don't spawn as often because by this time, some of their terrain has been converted to medium
        CheckAndPlaceBlockingChunks(map, blockingsTiny, 1, width, height, tileSize, offset, 0.5f);

        //Draw GROUND tiles behind EVERYTHING
        GameObject chunkBackground = TagsInfo.GetRandomGameobjectFromList(TagsInfo.GetObjectsWithTagStartingWith(mapInfo.chunkThemeTag + " background", true));
        // Background ground goes down in 8 by 8 cell blocks wherever a block holds any cell other
        // than -1.
        GenerateGroundTiles(map, chunkBackground, 8, width, height, tileSize, offset);
    }

    /// <summary>
    /// This checks the total grid, then draws ground tiles in a chunked version
    /// Ex: 8 blocks and scans if any terrain is found, then draws a chunk at half the resolution
    /// </summary>
    /// <param name="map"></param>
    /// <param name="chunkObject"></param>
    /// <param name="size"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="tileSize"></param>
    /// <param name="offset"></param>
    private void GenerateGroundTiles(int[,] map, GameObject chunkObject, int size, int width, int height, float tileSize, Vector2 offset)
    {
        //Generate grid, scale down by size
        int[,] chunkMap = new int[Mathf.CeilToInt((float)width / size) + 1, Mathf.CeilToInt((float)height / size) + 1];
        // Only blocks that start at least size cells before the top and right edges are examined,
        // and unexamined entries in chunkMap stay 0. Example: with 145 columns and size 8, the
        // last examined block starts at column 136 and covers up to column 143.
        for (int x = 0; x < width - size; x += size)
        {
            for (int y = 0; y < height - size; y += size)
            {
                bool foundTerrain = false;
                chunkMap[x / size, y / size] = 0;

                for (int i = 0; i < size; i++)
                {
                    for (int j = 0; j < size; j++)
                    {
                        // Any cell that isn't -1, whether open, blocking or covered, marks the
                        // whole block as needing ground.
                        if (map[x + i, y + j] != -1)
                        {
                            foundTerrain = true;
                            break;
                        }
                    }
                    if (foundTerrain)
                        break;
                }

                if (foundTerrain)
                    chunkMap[x / size, y / size] = 1;
            }
        }

        //Instantiate chunks based on scaled grid
        instantiationCounter = 0;
        for (int x = 0; x < Mathf.CeilToInt((float)width / size) + 1; x++)
        {
            for (int y = 0; y < Mathf.CeilToInt((float)height / size) + 1; y++)
            {
                if (chunkMap[x, y] == 1)
                {
                    // The chunk is centred on its block: the block origin plus (size - 1)
                    // half-tiles. Example: size 8 and tileSize 1.25 put it 4.375 units in from the
                    // centre of the block's first cell.
                    Vector3 position = new Vector3(offset.x + tileSize * (x * size) + (size - 1) * (tileSize / 2), offset.y + tileSize * (y * size) + (size - 1) * (tileSize / 2), 0);
                    // Blocks whose centre is above, or within half a block below, the skyline are
                    // skipped.
                    if (mapGenData.spawningSkyline && position.y > mapGenData.skylineYPosition - (tileSize * size) / 2)
                        continue;

                    GameObject mapChunk = (GameObject)Instantiate(chunkObject, position, Quaternion.identity);
                    mapChunk.transform.parent = SceneParent.InstanceTransform;
                }
            }
        }
    }

    /// <summary>
    /// Checks the blocking terrain grid for chunks that can fit in the remaining empty space and spawns chunks
    /// </summary>
    private void CheckAndPlaceBlockingChunks(int[,] map, List<GameObject> chunkList, int size, int width, int height, float tileSize, Vector2 offset, float spawnChance = 1)
    {
        // Scans cells column by column and places a chunk wherever the size by size square
        // starting at a cell is entirely 1, then marks that square 2 so no other chunk overlaps
        // it.
        instantiationCounter = 0;
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // The strict bounds keep the whole square inside the grid, with at least one cell
                // to spare at the right and top edges.
                if (map[x, y] == 1 && (x + size < width && y + size < height))
                {
                    //Check map sample
                    bool invalid = false;

                    for (int i = 0; i < size; i++)
                    {
                        for (int j = 0; j < size; j++)
                        {
                            //This must be: != 1, as 2's are already filled during this call
                            if (map[x + i, y + j] != 1)
                            {
                                invalid = true;
                                break;
                            }
                        }
                        if (invalid)
                        {
                            break;
                        }
                    }

                    if (!invalid)
                    {
                        //Create the chunk: math is required to get the middle of the multigrid
                        //Fill up map with the added value
                        Vector3 position = new Vector3(offset.x + tileSize * x + (size - 1) * (tileSize / 2), offset.y + tileSize * y + (size - 1) * (tileSize / 2), 0);
                        GameObject chunk = TagsInfo.GetRandomGameobjectFromList(chunkList);
                        // With an empty chunk list every pick is null, so that size places nothing
                        // and leaves its cells to the next, smaller size.
                        if (chunk == null)
                            continue;

                        GameObject objectToSpawn = null;
                        // With the default of 1, every fit is filled. Below 1, a fit is filled
                        // only when the roll exceeds spawnChance, so 0.5 fills about half, and
                        // unfilled squares stay 1.
                        if ((spawnChance < 1 && UnityEngine.Random.Range(0f, 1f) > spawnChance) || spawnChance == 1)
                        {
                            objectToSpawn = (GameObject)Instantiate(chunk, position, Quaternion.identity);
                            objectToSpawn.transform.parent = SceneParent.InstanceTransform;
                            instantiationCounter++;
                            blockTCount++;
                            //fill the chunk
                            for (int i = 0; i < size; i++)
                            {
                                for (int j = 0; j < size; j++)
                                {
                                    map[x + i, y + j] = 2;
                                }
                            }
                        }
                    }
                }
            }
        }

        Debug.Log("Created " + instantiationCounter + "objects!");
    }

    /// <summary>
    /// Returns a perpendicular direction to the node's paths, with a certain amount of added variance
    /// </summary>
    /// <param name="_mapNode"></param>
    /// <returns></returns>
    private Vector2 FindSidePathDirection(MapNode _mapNode)
    {
        // Nodes with more than two paths get no direction; with one path, each component comes
        // from an integer Range(-1, 1).
        if (_mapNode.connectingPaths.Count > 2)
            return Vector2.zero;

        if (_mapNode.connectingPaths.Count == 1)
            return new Vector2(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1));

        // With two paths, the two directions are averaged, the first taken from its node 0 to its
        // node 1 and the second from its node 1 to its node 0, and the result is tilted by up to
        // 45 degrees either way.
        Vector2 dir1 = (_mapNode.connectingPaths[0].connectingNodes[1].position - _mapNode.connectingPaths[0].connectingNodes[0].position).normalized;
        Vector2 dir2 = (_mapNode.connectingPaths[1].connectingNodes[0].position - _mapNode.connectingPaths[1].connectingNodes[1].position).normalized;
        Vector2 perpendicular = ((dir1 + dir2) / 2).normalized;

        float angle = VectorToAngle(perpendicular);

        //add random offset to new path direction
        angle += UnityEngine.Random.Range(-45 * Mathf.Deg2Rad, 45 * Mathf.Deg2Rad);

        Debug.Log(angle);

        perpendicular = AngleToVector(angle);

        return perpendicular;
    }

    private Vector2 FindValidSideNodePostion(MapNode _node, out bool foundValid)
    {
        // Tries random directions from the node; the counter is checked after every attempt,
        // including those ended by continue, so there are at most 101 tries. A direction is
        // accepted when the new path is outside 36 degrees of every path at the node, crosses no
        // path that doesn't touch the node, and ends clear of every other node. On failure
        // foundValid is false and the returned zero vector must not be used.
        int contraIt = 0; //If we ever spend too long on near a position, fail silently
        Vector2 perpendicular;
        Vector2 nodeEndPos;
        bool foundFirstInvalidPosition = false;
        float vector1Angle;
        float vector2Angle;
        float randRange = 0;
        do
        {
            foundFirstInvalidPosition = false;
            if (mapInfo.isVerticalMountainMap)
                perpendicular = AdjustDirectionRnd(new Vector2(0, 1), 45 * Mathf.Deg2Rad);
            else
                perpendicular = GetOrthagonalDirection();

            // The candidate sits one spacing step away, using the origin node's radius for both
            // ends: radius 10 and an extra distance of 5 give 25 units times the tilted
            // direction's length.
            nodeEndPos = GetNextNodePosition(_node, _node.radius, perpendicular);

            //this value ranges from [-pi,pi]
            vector1Angle = VectorToAngle(perpendicular);
            if (vector1Angle < 0)
                vector1Angle += (Mathf.PI * 2);

            //Check that new nodes have a minmimum angle between path
            for (int i = 0; i < _node.connectingPaths.Count; i++)
            {
                vector2Angle = VectorToAngle((_node == _node.connectingPaths[i].connectingNodes[0] ? //this node is connected to node1, so get the vector towards node2
                    _node.connectingPaths[i].connectingNodes[1].position :
                    _node.connectingPaths[i].connectingNodes[0].position) - _node.position);

                if (vector2Angle < 0)
                    vector2Angle += (Mathf.PI * 2);

                if (Mathf.Abs(Mathf.DeltaAngle(vector2Angle * Mathf.Rad2Deg, vector1Angle * Mathf.Rad2Deg)) < 36f)     // 36 degrees
                {
                    foundFirstInvalidPosition = true;
                    break;
                }
            }
            if (foundFirstInvalidPosition)
                continue;

            //Check that new nodes wont intersect with existing paths
            for (int i = 0; i < mapGenData.mapPaths.Count; i++)
            {
                // Paths touching the origin node are excluded, because their shared endpoint would
                // always count as a crossing.
                if (_node != mapGenData.mapPaths[i].connectingNodes[0] && _node != mapGenData.mapPaths[i].connectingNodes[1] && Intersects(_node.position, nodeEndPos, mapGenData.mapPaths[i].connectingNodes[0].position, mapGenData.mapPaths[i].connectingNodes[1].position))
                {
                    foundFirstInvalidPosition = true;
                    break;
                }
            }
            if (foundFirstInvalidPosition)
                continue;

            //Check that new nodes aren't too close to existing nodes
            randRange = 0;
            for (int i = 0; i < mapGenData.mapNodes.Count; i++)
            {
                if (_node != mapGenData.mapNodes[i])
                {
                    // The required clearance is the origin node's radius plus
                    // extraDistanceBetweenNodes plus the other node's radius. Example: radii 10
                    // and 8 with an extra 5 need at least 23 units.
                    randRange = _node.radius + mapInfo.extraDistanceBetweenNodes + mapGenData.mapNodes[i].radius;
                    if (Vector2.Distance(nodeEndPos, mapGenData.mapNodes[i].position) < randRange)
                    {
                        foundFirstInvalidPosition = true;
                        break;
                    }
                }
            }
            if (foundFirstInvalidPosition)
                continue;

            if (foundFirstInvalidPosition)
                continue;
            else
            {
                foundValid = true;
                return nodeEndPos;
            }
        }
        while (contraIt++ < 100);
        foundValid = false;

        return Vector2.zero;
    }

    #region greatmathhelpers
    //Angle to vector expects angle in radians
    private Vector2 AngleToVector(float angle)
    {
        // Inverse of VectorToAngle: angle 0 maps to (0, -1) and pi/2 to (1, 0).
        return new Vector2(Mathf.Sin(angle), -Mathf.Cos(angle));
    }

    //Angle returned is in radians
    private float VectorToAngle(Vector2 vector)
    {
        // Measures from straight down towards +x: (0, -1) gives 0, (1, 0) gives pi/2, (0, 1) gives
        // pi and (-1, 0) gives -pi/2.
        return Mathf.Atan2(vector.x, -vector.y);
    }
    #endregion greatmathhelpers

    /// <summary>
    /// Gets the new position to place a new node at based on the target's last created node
    /// </summary>
    /// <param name="_newNodeRadius"></param>
    /// <param name="_direction"></param>
    /// <returns></returns>
    private Vector2 GetNextNodePosition(float _newNodeRadius, Vector2 _direction)
    {
        // The last node's radius, the new node's radius and extraDistanceBetweenNodes are added,
        // then scaled by the direction's length. Example: radii 10 and 6, an extra 5 and a unit
        // direction give 21 units.
        float distance = mapGenData.LastMapNode().radius + _newNodeRadius + mapInfo.extraDistanceBetweenNodes;

        return (_direction * distance) + mapGenData.LastMapNode().position;
    }

    /// <summary>
    /// Gets the new position to place a new node at based on the _originNode
    /// </summary>
    /// <param name="_originNode"></param>
    /// <param name="_newNodeRadius"></param>
    /// <param name="_direction"></param>
    /// <returns></returns>
    private Vector2 GetNextNodePosition(MapNode _originNode, float _newNodeRadius, Vector2 _direction)
    {
        // Same spacing as the overload above, measured from the given node instead of the last one
        // created.
        float distance = _originNode.radius + _newNodeRadius + mapInfo.extraDistanceBetweenNodes;

        return (_direction * distance) + _originNode.position;
    }

    /// <summary>
    /// Creates a non-node object that shouldn't interfere with path gen normally
    /// </summary>
    /// <param name="_gameObject"></param>
    /// <param name="_position"></param>
    private void CreateMapObject(GameObject _gameObject, Vector2 _position)
    {
        // A null prefab is ignored.
        if (_gameObject == null)
            return;

        GameObject newObject = (GameObject)Instantiate(_gameObject, _position, Quaternion.identity);
        newObject.transform.parent = SceneParent.InstanceTransform;
    }

    /// <summary>
    /// Creates a MapNode and Instantiates an object it is tied to
    /// </summary>
    /// <param name="_nodeObject"></param>
    /// <param name="_position"></param>
    private GameObject CreateNodeWithChunk(GameObject _nodeObject, Vector2 _position, NodeType _nodeType)
    {
        //Malformed node: create empty version
        if (_nodeObject == null)
        {
            // A null prefab still produces a node, an empty one, so callers that link a path to
            // LastMapNode always have a node to link; only the returned object is null.
            CreateEmptyNode(_position, _nodeType);
            return null;
        }

        // Size and radius come from the prefab's Chunk component, which every node prefab must
        // carry.
        MapNode mapNode = new MapNode(_nodeType, new Vector2(_nodeObject.GetComponent<Chunk>().width, _nodeObject.GetComponent<Chunk>().height),
            _position, _nodeObject.GetComponent<Chunk>().radius);

        // highestNode tracks the node with the largest y, and on a tie the earlier node stays;
        // CreateSkyNode builds on it.
        if(mapGenData.highestNode == null || mapNode.position.y > mapGenData.highestNode.position.y)
        {
            mapGenData.highestNode = mapNode;
        }

        mapGenData.AddMapNode(mapNode);

        GameObject map = (GameObject)Instantiate(_nodeObject, _position, Quaternion.identity);
        map.transform.parent = SceneParent.InstanceTransform;
        // The icon comes from the prefab and is drawn at the node position on the minimap.
        var icon = _nodeObject.GetComponent<MiniMapIcon>();
        if (icon != null)
        {
            miniMapIcons.Add(new MiniMapIconInfo(_position, icon.icon));
        }

        // Unique chunks are registered once placed, so CheckChunkConditionals and the themed route
        // picker leave them out for the rest of the level.
        if (_nodeObject.GetComponent<Chunk>().isUnique && !MapGenData.UniqueChunksSpawned.Contains(_nodeObject))
        {
            MapGenData.UniqueChunksSpawned.Add(_nodeObject);
        }

        return map;
    }

    /// <summary>
    /// Creates a MapNode with no chunk
    /// </summary>
    /// <param name="_position"></param>
    private void CreateEmptyNode(Vector2 _position, NodeType _nodeType)
    {
        // Empty nodes have a fixed 10 by 10 size and radius 10, which set their spacing and the
        // open ground cleared around them.
        MapNode mapNode = new MapNode(_nodeType, new Vector2(10, 10), _position, 10);

        mapGenData.AddMapNode(mapNode);

        if (mapGenData.highestNode == null || mapNode.position.y > mapGenData.highestNode.position.y)
        {
            mapGenData.highestNode = mapNode;
        }
    }

    /// <summary>
    /// Gets the distance from a point to a line
    /// </summary>
    /// <param name="_point"></param>
    /// <param name="_linePoint1"></param>
    /// <param name="_linePoint2"></param>
    /// <returns></returns>
    public static float DistanceFromPointToLine(Vector2 _point, Vector2 _linePoint1, Vector2 _linePoint2)
    {
        // Distance is to the nearest point of the segment, not of the infinite line: a point
        // beyond either end measures to that end.
        Vector2 closest = GetClosestPointOnLineSegment(_linePoint1, _linePoint2, _point);
        return Vector2.Distance(_point, closest);
    }

    /// <summary>
    /// Gets the closest point on a line segment
    /// </summary>
    /// <param name="A"></param>
    /// <param name="B"></param>
    /// <param name="P"></param>
    /// <returns></returns>
    public static Vector2 GetClosestPointOnLineSegment(Vector2 A, Vector2 B, Vector2 P)
    {
        // Projects P onto AB and clamps the parameter to [0, 1]. Example: A (0, 0), B (10, 0) and
        // P (4, 3) give parameter 0.4 and the point (4, 0); P (-2, 1) gives a negative parameter
        // and returns A.
        Vector2 AP = P - A;   //Vector from A to P   
        Vector2 AB = B - A;  //Vector from A to B
        float MagnitudeAB = AB.SqrMagnitude(); //Magnitude of AB vector (it's length squared)     
        float ABAPproduct = Vector2.Dot(AP, AB); //The DOT product of a_to_p and a_to_b     
        float distance = ABAPproduct / MagnitudeAB; //The normalized "distance" from a to your closest point  

        if (distance < 0)     //Check if P projection is over vectorAB     
        {
            return A;
        }
        else if (distance > 1)
        {
            return B;
        }
        else
        {
            return A + AB * distance;
        }
    }

    /// <summary>
    /// Returns true if two passed lines intersect
    /// </summary>
    /// <param name="a1"></param>
    /// <param name="a2"></param>
    /// <param name="b1"></param>
    /// <param name="b2"></param>
    /// <returns></returns>
    private bool Intersects(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
    {
        // Solves a1 + t*b = b1 + u*d with 2D cross products; both t and u must lie in [0, 1].
        // Parallel or collinear segments return false, and touching at an endpoint counts as
        // crossing. Example: (0,0)-(2,2) and (0,2)-(2,0) give t = u = 0.5, so true.
        Vector2 b = a2 - a1;
        Vector2 d = b2 - b1;
        float bDotDPerp = b.x * d.y - b.y * d.x;

        // if b dot d == 0, it means the lines are parallel so have infinite intersection points
        if (bDotDPerp == 0)
            return false;

        Vector2 c = b1 - a1;
        float t = (c.x * d.y - c.y * d.x) / bDotDPerp;
        if (t < 0 || t > 1)
            return false;

        float u = (c.x * b.y - c.y * b.x) / bDotDPerp;
        if (u < 0 || u > 1)
            return false;

        return true;
    }

    /// <summary>
    /// Checks if a passed line intersects a passed rectangle
    /// </summary>
    /// <param name="a1"></param>
    /// <param name="a2"></param>
    /// <param name="_rect"></param>
    /// <returns></returns>
    private bool LineIntersectsRect(Vector2 a1, Vector2 a2, Rect _rect)
    {
        //Check all 4 sides of the rect
        if (Intersects(a1, a2, new Vector2(_rect.x, _rect.y), new Vector2(_rect.x + _rect.width, _rect.y)))
            return true;
        // After the bottom edge above, the right, top and left edges are tested in turn, and the
        // first crossing returns true. A segment lying wholly inside the rectangle crosses no edge
        // and gives false.
        if (Intersects(a1, a2, new Vector2(_rect.x + _rect.width, _rect.y), new Vector2(_rect.x + _rect.width, _rect.y + _rect.height)))
            return true;
        if (Intersects(a1, a2, new Vector2(_rect.x, _rect.y + _rect.height), new Vector2(_rect.x + _rect.width, _rect.y + _rect.height)))
            return true;
        if (Intersects(a1, a2, new Vector2(_rect.x, _rect.y), new Vector2(_rect.x, _rect.y + _rect.height)))
            return true;

        return false;
    }

    /// <summary>
    /// Returns a new list holding only prefabs that are not null, carry a Chunk component, meet
    /// that chunk's conditions, and are not unique chunks already placed in this level. The input
    /// list is left unchanged, and an empty input gives an empty list.
    /// </summary>
    public static List<GameObject> CheckChunkConditionals(List<GameObject> chunkObjects)
    {
        List<GameObject> newObjects = new List<GameObject>();

        for (int i = 0; i < chunkObjects.Count; i++)
        {
            if (chunkObjects[i] == null)
            {
                Debug.Log("Chunk is null");
                continue;
            }

            Chunk chunk = chunkObjects[i].GetComponent<Chunk>();
            if (chunk)
            {
                if (MHCondition.AllConditionsMet(chunk.conditions))
                {
                    if (chunk.isUnique && MapGenData.UniqueChunksSpawned.Contains(chunkObjects[i]))
                    {
                        Debug.Log("Skipping " + chunkObjects[i].name + " because it's unique and is already in use");
                        continue;
                    }
                    else
                        newObjects.Add(chunkObjects[i]);
                }
                else
                {
                    Debug.Log("Skipping " + chunkObjects[i].name + " because it failed MHCondition check");
                    continue;
                }
            }
            else
            {
                Debug.Log("Skipping " + chunkObjects[i].name + " because it doesn't have a chunk component (huh?)");
            }
        }

        return newObjects;
    }
}

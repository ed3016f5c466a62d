// The world-map panel: generates the hex map of locations and their connections from the world seed, moves each player's
// cursor, takes the players' choices and, once all have chosen, sends the party to the chosen location.
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapManager : BasePanel
{
	/// <summary>
	/// Set by the first Generate run; UpdateInput and RefreshTiles act only through this object, so
	/// another copy of the panel forwards to it.
	/// </summary>
	public static WorldMapManager instance;
	// Map and seed of the adventure being entered (null outside adventures).
	public static MapInfo adventureMapInfo;
	/// <summary>
	/// Copied from the chosen hex's hexSeed on travel, so a hex always builds from the same seed.
	/// </summary>
	public static int adventureMapSeed;

	/// <summary>
	/// Zero means no seed yet: Generate then takes the server's seed online or draws a fresh one
	/// and keeps it here, so a later rebuild reuses it.
	/// </summary>
	public int seed;
	public bool mapHasGenerated;
	public bool testingMode;

	/// <summary>
	/// Indexed [x, y]; y grows downward on screen, and odd rows sit half a tile to the right.
	/// </summary>
	public WorldMapHexInfo[,] worldMap;
	/// <summary>
	/// The hex the party stands on; accessibility and the shown lines are worked out from it.
	/// </summary>
	public MapCoordinate currentGroupCoord;
	public List<LocationConnection> allConnections = new List<LocationConnection>();
	public LocationInfo startCityLocationInfo;

	// Per player slot.
	public List<MapCoordinate> currentCursorCoordinate = new List<MapCoordinate>();
	public List<MapCoordinate> selectedHex = new List<MapCoordinate>();
	public List<bool> confirmedLocation = new List<bool>();
	public List<GameObject> cursors = new List<GameObject>();

	// 0 ground, 1 water, 2 desert, 3 jungle, 4 swamp, 5 mountain, 6 plains, 7 sand, 8 border, 9 late jungle, 10 snow.
	public List<Sprite> tileSprites = new List<Sprite>();
	// 0 accessible, 1 under a cursor, 2 completed.
	public List<Sprite> selectionCircles = new List<Sprite>();
	public GameObject cursorsParent;
	public GameObject tileChild2;
	public GameObject selectionCirclesParent;

	// Generation settings.
	public int mapWidth = 14;
	public int mapHeight = 9;
	public Vector2 tileSpacing = new Vector2(100f, 86f);
	public GameObject tilePrefab;
	public GameObject tilesParent;
	public GameObject linePrefab;
	public GameObject linesParent;
	// Indexed by HomeTown: the city the party starts from.
	public List<LocationInfo> homeTownLocations = new List<LocationInfo>();
	public List<LocationInfo> cityLocations = new List<LocationInfo>();
	public List<LocationInfo> landmarkLocations = new List<LocationInfo>();
	public List<LocationInfo> adventureLocations = new List<LocationInfo>();
	public int adventureCount = 12;
	public List<WorldMapLocationModifier> locationModifiers = new List<WorldMapLocationModifier>();
	public int maxModsPerLocation = 2;
	public int connectionsPerLocation = 2;
	// Adventure that replaces the chosen one on the final day.
	public LocationInfo finalEncounterLocation;
	public WorldMapRandomNameData randomNameData;

	const string GeneratedMapScene = "MapGenPlayground";
	const int PlayerSlots = 4;

	/// <summary>
	/// Each entry seeds one region centre; order matters, because ties between centres go to the
	/// earlier entry.
	/// </summary>
	static readonly WorldTileType[] biomes = { WorldTileType.desert, WorldTileType.jungle, WorldTileType.mountain, WorldTileType.snow, WorldTileType.plains, WorldTileType.swamp, WorldTileType.water };

	/// <summary>
	/// With spread false, Generate reaches no yield, so this loop builds the whole map within this
	/// call.
	/// </summary>
	public void GenerateWorldMap()
	{
		IEnumerator steps = Generate(false);
		while (steps.MoveNext())
		{
		}
	}

	public void GenerateWorldMapAsync()
	{
		mapHasGenerated = false;
		// The panel is usually inactive while the map is built, so the work runs on the game manager then.
		MonoBehaviour runner = isActiveAndEnabled ? (MonoBehaviour)this : GameManager.Instance;
		// When the panel is inactive and there is no GameManager, the map is built at once
		// instead.
		if (runner != null)
			runner.StartCoroutine(Generate(true));
		else
			GenerateWorldMap();
	}

	IEnumerator Generate(bool spread)
	{
		if (instance == null)
			instance = this;
		mapHasGenerated = false;
		// Online, every game builds the server's map: the server hands its seed on through GameSync, and a client waits for it.
		bool client = GameSync.instance != null && !GameSync.IsServer();
		// Only the spread build waits; a synchronous build on a client that has no seed yet uses
		// its own seed field.
		while (client && spread && GameSync.instance.worldSeed == 0)
		{
			yield return null;
		}
		if (client && GameSync.instance.worldSeed != 0)
			seed = GameSync.instance.worldSeed;
		// Next(1, int.MaxValue) never returns zero, so the seed handed to GameSync can't look like
		// the unset value a client waits on.
		if (seed == 0)
			seed = new System.Random().Next(1, int.MaxValue);
		if (GameSync.IsServer())
			GameSync.instance.NetworkworldSeed = seed;
		// All later random choices draw from this one generator in a fixed order; the same seed
		// gives the same map on every machine only while that order of draws is kept.
		System.Random rng = new System.Random(seed);
		EnsurePlayerLists();
		ClearGenerated();

		// At least 3 by 3, so there is an inner area inside the border ring for the region
		// centres.
		int w = Mathf.Max(3, mapWidth), h = Mathf.Max(3, mapHeight);
		worldMap = new WorldMapHexInfo[w, h];
		GenerateTerrain(rng, w, h);
		// Each yield lets a frame pass between stages when the build is spread.
		if (spread)
		{
			yield return null;
		}

		PlaceLocations(rng);
		if (spread)
		{
			yield return null;
		}

		ConnectLocations();
		if (spread)
		{
			yield return null;
		}

		// Tiles are created row by row, one frame per row when spread.
		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
				CreateTile(worldMap[x, y]);
			if (spread)
			{
				yield return null;
			}
		}

		// Lines and accessibility are refreshed only after every tile exists, since the refresh
		// reads each hex's tileObject.
		UpdateShownConnections();
		UpdateMapChanges();
		mapHasGenerated = true;
	}

	/// <summary>
	/// Destroys the tiles and lines of an earlier build so a rebuild does not stack them;
	/// currentGroupCoord is set again when the start city is placed.
	/// </summary>
	void ClearGenerated()
	{
		if (worldMap != null)
		{
			foreach (WorldMapHexInfo hex in worldMap)
			{
				if (hex != null && hex.tileObject)
					Destroy(hex.tileObject);
			}
		}
		foreach (LocationConnection c in allConnections)
		{
			if (c.lineInfo)
				Destroy(c.lineInfo.gameObject);
		}
		allConnections.Clear();
		currentGroupCoord = null;
	}

	void GenerateTerrain(System.Random rng, int w, int h)
	{
		// Each inner hex takes the biome of the nearest of a few random centres; the edge is border, with scattered peaks.
		int centreCount = biomes.Length;
		Vector2[] centres = new Vector2[centreCount];
		for (int i = 0; i < centreCount; i++)
			centres[i] = new Vector2(1 + rng.Next(w - 2), 1 + rng.Next(h - 2));
		for (int x = 0; x < w; x++)
		{
			for (int y = 0; y < h; y++)
			{
				WorldMapHexInfo hex = new WorldMapHexInfo();
				hex.coordinate = new MapCoordinate(x, y);
				if (x == 0 || y == 0 || x == w - 1 || y == h - 1)
				{
					hex.tileType = WorldTileType.border;
				}
				else
				{
					int nearest = 0;
					for (int i = 1; i < centreCount; i++)
					{
						// Strict comparison: a hex equally near two centres keeps the earlier one.
						if (HexDistance(x, y, (int)centres[i].x, (int)centres[i].y) < HexDistance(x, y, (int)centres[nearest].x, (int)centres[nearest].y))
							nearest = i;
					}
					WorldTileType biome = biomes[nearest];
					// Water regions take no draw; every other inner hex draws once, and 8% of them
					// become ground mountain peaks whatever their region.
					if (biome == WorldTileType.water)
						hex.tileType = WorldTileType.water;
					else if (rng.NextDouble() < 0.08)
						hex.tileType = WorldTileType.ground | WorldTileType.mountain;
					else
						hex.tileType = WorldTileType.ground | biome;
				}
				worldMap[x, y] = hex;
			}
		}
	}

	void PlaceLocations(System.Random rng)
	{
		List<LocationInfo> toPlace = new List<LocationInfo>();
		startCityLocationInfo = null;
		// The party's home town is used as an index; a missing or null entry falls back to the
		// first city.
		int home = PlayerManager.Instance != null && PlayerManager.Instance.partyData != null ? (int)PlayerManager.Instance.partyData.homeTown : 0;
		if (home < homeTownLocations.Count)
			startCityLocationInfo = homeTownLocations[home];
		if (startCityLocationInfo == null && cityLocations.Count > 0)
			startCityLocationInfo = cityLocations[0];
		// The start city goes first, so it gets the first pick of hexes.
		if (startCityLocationInfo != null)
			toPlace.Add(startCityLocationInfo);
		foreach (LocationInfo li in cityLocations)
		{
			if (li != null && li != startCityLocationInfo)
				toPlace.Add(li);
		}
		foreach (LocationInfo li in landmarkLocations)
		{
			if (li != null)
				toPlace.Add(li);
		}
		List<LocationInfo> adventures = adventureLocations.FindAll(li => li != null);
		// Adventures are drawn with replacement, so one LocationInfo may sit on several hexes,
		// each with its own seed, name and modifiers.
		for (int i = 0; i < adventureCount && adventures.Count > 0; i++)
			toPlace.Add(adventures[rng.Next(adventures.Count)]);

		RandomLocationNameInfo names = randomNameData != null ? new RandomLocationNameInfo(randomNameData) : null;
		foreach (LocationInfo li in toPlace)
		{
			WorldMapHexInfo hex = PickLocationHex(rng, li.baseTileType);
			// When no hex is left, the remaining locations are not placed.
			if (hex == null)
				break;
			hex.locationInfo = li;
			hex.hexSeed = rng.Next(1, int.MaxValue);
			hex.locationName = li.locationName;
			if ((li.locationName == "Random" || li.locationName == "???") && names != null && randomNameData.part1List.Count > 0 && randomNameData.part2List.Count > 0)
				hex.locationName = names.GetRandomPart1(rng) + " " + names.GetRandomPart2(rng);
			if (li.locationType == WorldMapLocationType.adventure && locationModifiers.Count > 0)
			{
				// Draws 0 to maxModsPerLocation picks; repeated picks are dropped, so with the
				// default 2 a hex ends with 0, 1 or 2 modifiers.
				int modCount = rng.Next(maxModsPerLocation + 1);
				for (int m = 0; m < modCount; m++)
				{
					WorldMapLocationModifier mod = locationModifiers[rng.Next(locationModifiers.Count)];
					if (mod != null && !hex.mapMods.Contains(mod))
						hex.mapMods.Add(mod);
				}
			}
			if (li == startCityLocationInfo)
			{
				currentGroupCoord = new MapCoordinate(hex.coordinate.x, hex.coordinate.y);
				// The start city counts as done, so it can never be chosen as a destination.
				hex.completed = true;
			}
		}
	}

	// A free land hex at least two steps from every other location, of the wanted biome when there is one.
	WorldMapHexInfo PickLocationHex(System.Random rng, WorldTileType biome)
	{
		List<WorldMapHexInfo> free = new List<WorldMapHexInfo>();
		List<WorldMapHexInfo> matching = new List<WorldMapHexInfo>();
		foreach (WorldMapHexInfo hex in worldMap)
		{
			if (!IsOpenLand(hex) || hex.locationInfo)
				continue;
			bool crowded = false;
			foreach (WorldMapHexInfo other in worldMap)
			{
				// A distance under 2 means the same or an adjacent hex, so locations stay at least
				// two steps apart.
				if (other.locationInfo && HexDistance(hex.coordinate.x, hex.coordinate.y, other.coordinate.x, other.coordinate.y) < 2)
				{
					crowded = true;
					break;
				}
			}
			if (crowded)
				continue;
			free.Add(hex);
			// Flags are tested bitwise: asking for desert matches a ground|desert hex; nothing
			// accepts any hex.
			if (biome != WorldTileType.nothing && (hex.tileType & biome) != 0)
				matching.Add(hex);
		}
		// With no hex of the wanted biome, any free hex is used.
		List<WorldMapHexInfo> pool = matching.Count > 0 ? matching : free;
		return pool.Count > 0 ? pool[rng.Next(pool.Count)] : null;
	}

	static bool IsOpenLand(WorldMapHexInfo hex)
	{
		// Needs the ground flag and none of mountain, border or water, so peaks and the edge ring
		// never hold a location.
		return (hex.tileType & WorldTileType.ground) != 0 && (hex.tileType & (WorldTileType.mountain | WorldTileType.border | WorldTileType.water)) == 0;
	}

	void ConnectLocations()
	{
		List<WorldMapHexInfo> locations = new List<WorldMapHexInfo>();
		foreach (WorldMapHexInfo hex in worldMap)
		{
			if (hex.locationInfo)
				locations.Add(hex);
		}
		// Each location links to its nearest neighbours that can be reached over land.
		foreach (WorldMapHexInfo a in locations)
		{
			List<WorldMapHexInfo> others = locations.FindAll(o => o != a);
			// Candidates are tried nearest first, so links go to close neighbours.
			others.Sort((p, q) => Distance(a, p).CompareTo(Distance(a, q)));
			int made = 0;
			foreach (WorldMapHexInfo b in others)
			{
				if (made >= connectionsPerLocation)
					break;
				// A link already made from the other side counts towards the quota without adding
				// a line.
				if (Connected(a, b))
				{
					made++;
					continue;
				}
				// The way must exist over land and pass the detour limit in FindPath; otherwise
				// the next nearest is tried.
				if (FindPath(a, b))
				{
					AddConnection(a, b);
					made++;
				}
			}
		}
		// Then every location is joined to the start's group by the closest link between the groups.
		if (locations.Count == 0)
			return;
		// Joining starts from the party's hex, or the first location when there is none.
		WorldMapHexInfo start = GetCurrentLocation() ?? locations[0];
		while (true)
		{
			List<WorldMapHexInfo> reached = Reachable(start);
			if (reached.Count >= locations.Count)
				break;
			WorldMapHexInfo bestA = null, bestB = null;
			foreach (WorldMapHexInfo a in reached)
			{
				foreach (WorldMapHexInfo b in locations)
				{
					// Picks the closest pair between the reached group and the rest; no path check
					// is made here, so this link is added even without a land way.
					if (!reached.Contains(b) && (bestA == null || Distance(a, b) < Distance(bestA, bestB)))
					{
						bestA = a;
						bestB = b;
					}
				}
			}
			// Each round brings at least one more location into the group, so the loop ends after
			// at most one round per location.
			AddConnection(bestA, bestB);
		}
	}

	void AddConnection(WorldMapHexInfo a, WorldMapHexInfo b)
	{
		UIDrawLine line = null;
		if (linePrefab)
		{
			GameObject go = Instantiate(linePrefab);
			go.transform.SetParent((linesParent ? linesParent : gameObject).transform, false);
			line = go.GetComponent<UIDrawLine>();
			if (line)
				line.SetPoints(TilePosition(a.coordinate), TilePosition(b.coordinate));
			go.SetActive(false);
		}
		// The same connection is stored in the list and on both hexes, so Connected and Reachable
		// find it from either end.
		LocationConnection c = new LocationConnection(a.coordinate, b.coordinate, line);
		allConnections.Add(c);
		a.connections.Add(c);
		b.connections.Add(c);
	}

	static bool Connected(WorldMapHexInfo a, WorldMapHexInfo b)
	{
		foreach (LocationConnection c in a.connections)
		{
			// Either end is checked, because which hex is start depends on which side made the
			// link.
			if (c.start.SameAs(b.coordinate) || c.end.SameAs(b.coordinate))
				return true;
		}
		return false;
	}

	List<WorldMapHexInfo> Reachable(WorldMapHexInfo start)
	{
		List<WorldMapHexInfo> reached = new List<WorldMapHexInfo> { start };
		// The list also serves as the queue: it grows while being walked, giving a breadth-first
		// search.
		for (int i = 0; i < reached.Count; i++)
		{
			foreach (LocationConnection c in reached[i].connections)
			{
				WorldMapHexInfo other = Hex(c.start.SameAs(reached[i].coordinate) ? c.end : c.start);
				if (!reached.Contains(other))
					reached.Add(other);
			}
		}
		return reached;
	}

	// A* over walkable hexes; a link is kept only if the way is not much longer than the straight distance.
	bool FindPath(WorldMapHexInfo from, WorldMapHexInfo to)
	{
		// Every hex gets a fresh node on each call, so one search leaves nothing behind for the
		// next.
		foreach (WorldMapHexInfo hex in worldMap)
			hex.pathNode = new WorldPathNode(hex, hex == from || hex == to);
		List<WorldMapHexInfo> open = new List<WorldMapHexInfo> { from };
		from.pathNode.state = NodeState.Open;
		from.pathNode.H = Distance(from, to);
		while (open.Count > 0)
		{
			// The open list is scanned for the lowest F each step.
			WorldMapHexInfo current = open[0];
			foreach (WorldMapHexInfo o in open)
			{
				if (o.pathNode.F < current.pathNode.F)
					current = o;
			}
			if (current == to)
				return current.pathNode.G <= Distance(from, to) * 2 + 2;
			open.Remove(current);
			current.pathNode.state = NodeState.Closed;
			foreach (WorldMapHexInfo next in Neighbours(current.coordinate))
			{
				// Water and border hexes are never entered; this test does not block mountain
				// peaks.
				if (!next.pathNode.isWalkable || next.pathNode.state == NodeState.Closed || (next.tileType & (WorldTileType.water | WorldTileType.border)) != 0)
					continue;
				float g = current.pathNode.G + 1;
				// A hex already open by an equal or shorter way keeps its old parent and cost.
				if (next.pathNode.state == NodeState.Open && g >= next.pathNode.G)
					continue;
				next.pathNode.G = g;
				next.pathNode.H = Distance(next, to);
				next.pathNode.parentNode = current;
				if (next.pathNode.state != NodeState.Open)
				{
					next.pathNode.state = NodeState.Open;
					open.Add(next);
				}
			}
		}
		return false;
	}

	List<WorldMapHexInfo> Neighbours(MapCoordinate c)
	{
		List<WorldMapHexInfo> result = new List<WorldMapHexInfo>();
		int odd = c.y & 1;
		// Offsets follow the odd-row shift: from even row (4, 2) the row neighbours are (3, 1),
		// (4, 1), (3, 3) and (4, 3); from odd row (4, 3) they are (4, 2), (5, 2), (4, 4) and (5,
		// 4).
		int[,] offsets = { { 1, 0 }, { -1, 0 }, { odd - 1, 1 }, { odd, 1 }, { odd - 1, -1 }, { odd, -1 } };
		for (int i = 0; i < 6; i++)
		{
			int x = c.x + offsets[i, 0], y = c.y + offsets[i, 1];
			if (x >= 0 && y >= 0 && x < worldMap.GetLength(0) && y < worldMap.GetLength(1))
				result.Add(worldMap[x, y]);
		}
		return result;
	}

	static int Distance(WorldMapHexInfo a, WorldMapHexInfo b)
	{
		return HexDistance(a.coordinate.x, a.coordinate.y, b.coordinate.x, b.coordinate.y);
	}

	// Steps between two hexes of offset rows (odd rows shifted right).
	static int HexDistance(int x1, int y1, int x2, int y2)
	{
		// Converts offset rows to axial coordinates: (0, 0) to (0, 1) gives 1 step, but (0, 0) to
		// (1, 1) gives 2, since odd rows shift right.
		int q1 = x1 - (y1 - (y1 & 1)) / 2, q2 = x2 - (y2 - (y2 & 1)) / 2;
		int dq = q1 - q2, dr = y1 - y2;
		return (Mathf.Abs(dq) + Mathf.Abs(dr) + Mathf.Abs(dq + dr)) / 2;
	}

	Vector2 TilePosition(MapCoordinate c)
	{
		// Centres the map on the origin: at 14 by 9 with spacing 100 by 86, hex (0, 0) lands at
		// (-650, 344) and (0, 1) at (-600, 258).
		float x = (c.x - (worldMap.GetLength(0) - 1) * 0.5f + ((c.y & 1) == 1 ? 0.5f : 0f)) * tileSpacing.x;
		float y = ((worldMap.GetLength(1) - 1) * 0.5f - c.y) * tileSpacing.y;
		return new Vector2(x, y);
	}

	void CreateTile(WorldMapHexInfo hex)
	{
		if (!tilePrefab)
			return;
		GameObject tile = Instantiate(tilePrefab);
		tile.transform.SetParent((tilesParent ? tilesParent : gameObject).transform, false);
		tile.GetComponent<RectTransform>().anchoredPosition = TilePosition(hex.coordinate);
		hex.tileObject = tile;
		WorldMapTileInfo info = tile.GetComponent<WorldMapTileInfo>();
		if (!info)
			return;
		info.coord = new MapCoordinate(hex.coordinate.x, hex.coordinate.y);
		// Only land tiles get water edges.
		if ((hex.tileType & WorldTileType.water) == 0 && info.waterEdges != null && info.waterEdges.Count > 0)
		{
			List<WorldMapHexInfo> around = Neighbours(hex.coordinate);
			List<bool> edges = new List<bool>();
			// One flag per neighbour, in Neighbours' order, limited to the shorter of the two
			// lists.
			for (int i = 0; i < Mathf.Min(info.waterEdges.Count, around.Count); i++)
				edges.Add((around[i].tileType & WorldTileType.water) != 0);
			info.SetWaterBorders(edges);
			if (info.waterObject)
				info.DetachWaterEdges();
		}
	}

	public WorldMapHexInfo GetCurrentLocation()
	{
		return Hex(currentGroupCoord);
	}

	WorldMapHexInfo Hex(MapCoordinate c)
	{
		// The (-1, -1) no-selection marker and a null coordinate both give null.
		if (worldMap == null || c == null || c.x < 0 || c.y < 0 || c.x >= worldMap.GetLength(0) || c.y >= worldMap.GetLength(1))
			return null;
		return worldMap[c.x, c.y];
	}

	public void UpdateMapChanges()
	{
		if (worldMap == null)
			return;
		WorldMapHexInfo current = GetCurrentLocation();
		foreach (WorldMapHexInfo hex in worldMap)
			hex.accessable = hex.locationInfo && current != null && hex != current && Connected(current, hex);
		RefreshTiles();
	}

	void RefreshTiles()
	{
		// Only the live instance drives tile visuals.
		if (worldMap == null || instance != this)
			return;
		foreach (WorldMapHexInfo hex in worldMap)
		{
			WorldMapTileInfo tile = hex.tileObject ? hex.tileObject.GetComponent<WorldMapTileInfo>() : null;
			if (tile)
				tile.UpdateTile(hex);
		}
	}

	public void UpdateShownConnections()
	{
		foreach (LocationConnection c in allConnections)
		{
			if (c.lineInfo)
				c.lineInfo.gameObject.SetActive(testingMode || (currentGroupCoord != null && (c.start.SameAs(currentGroupCoord) || c.end.SameAs(currentGroupCoord))));
		}
	}

	void EnsurePlayerLists()
	{
		// Pads each list to four slots; (-1, -1) in selectedHex means nothing chosen.
		while (currentCursorCoordinate.Count < PlayerSlots)
		{
			currentCursorCoordinate.Add(new MapCoordinate());
		}
		while (selectedHex.Count < PlayerSlots)
		{
			selectedHex.Add(new MapCoordinate(-1, -1));
		}
		while (confirmedLocation.Count < PlayerSlots)
		{
			confirmedLocation.Add(false);
		}
	}

	public void SetupCursors()
	{
		EnsurePlayerLists();
		if (worldMap == null)
			return;
		// Cursors start on the first open location next to the party, or on the party's own hex.
		WorldMapHexInfo start = GetCurrentLocation();
		// Takes the first match in the array's order, lowest x first, then lowest y.
		foreach (WorldMapHexInfo hex in worldMap)
		{
			if (hex.accessable && !hex.completed)
			{
				start = hex;
				break;
			}
		}
		for (int i = 0; i < PlayerSlots; i++)
		{
			confirmedLocation[i] = false;
			selectedHex[i] = new MapCoordinate(-1, -1);
			// Each cursor gets its own coordinate object, because MoveCursor and SelectSpot change
			// x and y in place and a shared object would move every cursor together.
			currentCursorCoordinate[i] = start != null ? new MapCoordinate(start.coordinate.x, start.coordinate.y) : new MapCoordinate();
			if (i >= cursors.Count || !cursors[i])
				continue;
			PlayerData pd = PlayerManager.GetPlayerInSlot(i);
			// A cursor shows only for a slot that holds a player, tinted with that player's
			// colour.
			cursors[i].SetActive(pd != null);
			if (pd != null && cursors[i].GetComponent<Image>())
				cursors[i].GetComponent<Image>().color = pd.color;
			MoveCursorObject(i);
		}
		RefreshTiles();
	}

	public void SetCursorsVisibility(bool visible)
	{
		for (int i = 0; i < cursors.Count; i++)
		{
			if (cursors[i])
				cursors[i].SetActive(visible && PlayerManager.GetPlayerInSlot(i) != null);
		}
	}

	void MoveCursorObject(int slot)
	{
		WorldMapHexInfo hex = Hex(currentCursorCoordinate[slot]);
		if (slot < cursors.Count && cursors[slot] && hex != null && hex.tileObject)
			cursors[slot].GetComponent<RectTransform>().anchoredPosition = hex.tileObject.GetComponent<RectTransform>().anchoredPosition;
	}

	public override void UpdateInput(int playerNumber, Player unused)
	{
		// UIManager sets the prefab's component as the current panel; the live map is the instance.
		if (instance != null && instance != this)
		{
			instance.UpdateInput(playerNumber, unused);
			return;
		}
		// playerNumber counts from 1, slots from 0.
		int slot = playerNumber - 1;
		if (worldMap == null || slot < 0 || slot >= PlayerSlots)
			return;
		// Online, each machine handles only its own slot's input.
		if (GameSync.instance != null && GameSync.instance.localPlayerSlot != slot)
			return;
		EnsurePlayerLists();
		MenuInput input = GameManager.GetPlayerSlotMenuInput(slot);
		// Only one of confirm, cancel or move is handled per call, and movement is locked while a
		// choice stands.
		if (input.Confirm && !confirmedLocation[slot])
		{
			WorldMapHexInfo hex = Hex(currentCursorCoordinate[slot]);
			if (hex != null && hex.accessable && !hex.completed)
				SendSelection(playerNumber, hex.coordinate, false);
		}
		else if (input.Cancel && confirmedLocation[slot])
		{
			SendSelection(playerNumber, selectedHex[slot], true);
		}
		else if (!confirmedLocation[slot])
		{
			// Right plus Up gives (1, 1), which normalises to about (0.71, 0.71).
			Vector2 dir = new Vector2((input.Right ? 1f : 0f) - (input.Left ? 1f : 0f), (input.Up ? 1f : 0f) - (input.Down ? 1f : 0f));
			if (dir != Vector2.zero)
				MoveCursor(slot, dir.normalized);
		}
	}

	void SendSelection(int playerNumber, MapCoordinate spot, bool revert)
	{
		UIManager.PlayConfirmSound();
		// Online the choice goes as a command through the local player's object; offline it is
		// applied directly.
		if (GameSync.instance != null)
			GameSync.instance.localPlayerObj.CallCmdWorldMapSelectSpot(playerNumber, spot, revert);
		else
			SelectSpot(playerNumber, spot, revert);
	}

	// To the open location that lies most nearly in the pressed direction.
	void MoveCursor(int slot, Vector2 dir)
	{
		Vector2 from = TilePosition(currentCursorCoordinate[slot]);
		WorldMapHexInfo best = null;
		float bestScore = float.MaxValue;
		foreach (WorldMapHexInfo hex in worldMap)
		{
			if (!hex.accessable || hex.coordinate.SameAs(currentCursorCoordinate[slot]))
				continue;
			Vector2 to = TilePosition(hex.coordinate) - from;
			float along = Vector2.Dot(to.normalized, dir);
			// A dot product under 0.3 means more than about 72 degrees off the pressed direction.
			if (along < 0.3f)
				continue;
			// Distance over alignment: a hex 100 units dead ahead scores 100, one 200 units away
			// at 45 degrees scores about 283, so the first wins.
			float score = to.magnitude / along;
			if (score < bestScore)
			{
				bestScore = score;
				best = hex;
			}
		}
		if (best == null)
			return;
		currentCursorCoordinate[slot].x = best.coordinate.x;
		currentCursorCoordinate[slot].y = best.coordinate.y;
		UIManager.PlayScrollSound();
		MoveCursorObject(slot);
		RefreshTiles();
	}

	public void SelectSpot(int playerNumber, MapCoordinate spot, bool revertPrevious)
	{
		EnsurePlayerLists();
		int slot = playerNumber - 1;
		if (slot < 0 || slot >= PlayerSlots)
			return;
		// Cancelling clears only the flag; the previous selectedHex stays until a new choice
		// replaces it.
		if (revertPrevious)
		{
			confirmedLocation[slot] = false;
			RefreshTiles();
			return;
		}
		WorldMapHexInfo hex = Hex(spot);
		// Checked again here, since the choice may arrive from another machine.
		if (hex == null || !hex.accessable || hex.completed)
			return;
		currentCursorCoordinate[slot].x = spot.x;
		currentCursorCoordinate[slot].y = spot.y;
		selectedHex[slot] = new MapCoordinate(spot.x, spot.y);
		confirmedLocation[slot] = true;
		MoveCursorObject(slot);
		RefreshTiles();

		// Once every playing slot has chosen, the party goes to the leader's choice.
		for (int i = 0; i < PlayerSlots; i++)
		{
			// Slots without a player are not waited for.
			if (PlayerManager.GetPlayerInSlot(i) != null && !confirmedLocation[i])
				return;
		}
		PlayerData leader = PlayerManager.GetLeader();
		// The leader's choice wins when the leader has confirmed; otherwise the slot that chose
		// last decides.
		int leaderSlot = leader != null && confirmedLocation[leader.playerNumber - 1] ? leader.playerNumber - 1 : slot;
		GoToLocation(selectedHex[leaderSlot]);
	}

	void GoToLocation(MapCoordinate coord)
	{
		WorldMapHexInfo hex = Hex(coord);
		currentGroupCoord = new MapCoordinate(coord.x, coord.y);
		for (int i = 0; i < confirmedLocation.Count; i++)
			confirmedLocation[i] = false;
		// The hex's own seed drives the adventure's map.
		adventureMapSeed = hex.hexSeed;
		adventureMapInfo = null;
		// The override sets adventureMapInfo itself; cities and landmarks leave it null.
		if (!OverrideMapWithFinalEncounter(hex.locationInfo) && hex.locationInfo.locationType == WorldMapLocationType.adventure)
			adventureMapInfo = hex.locationInfo.mapInfo;
		UpdateShownConnections();
		UpdateMapChanges();
		if (UIManager.IsWorldMapShown())
			UIManager.CloseWorldMap();
		GameManager.LoadSceneFromWorldMap(GetCurrentLocationSceneName());
	}

	public void CompleteCurrentLocation()
	{
		WorldMapHexInfo hex = GetCurrentLocation();
		// Completed hexes are refused by both input and SelectSpot, so the party can't return to
		// them as a destination.
		if (hex != null)
			hex.completed = true;
	}

	// A party coordinate that is off the map or not on a location is moved to the start city; true when it was fixed.
	public bool VerifyAndFixCurrentLocation()
	{
		WorldMapHexInfo hex = GetCurrentLocation();
		if (hex != null && hex.locationInfo)
			return false;
		if (worldMap == null)
			return false;
		WorldMapHexInfo fallback = null;
		foreach (WorldMapHexInfo h in worldMap)
		{
			// Prefers the start city's hex; without one, the first location in array order is
			// used.
			if (h.locationInfo && (fallback == null || h.locationInfo == startCityLocationInfo))
				fallback = h;
		}
		if (fallback == null)
			return false;
		currentGroupCoord = new MapCoordinate(fallback.coordinate.x, fallback.coordinate.y);
		UpdateShownConnections();
		UpdateMapChanges();
		return true;
	}

	public string GetCurrentLocationSceneName()
	{
		WorldMapHexInfo hex = GetCurrentLocation();
		if (hex == null || !hex.locationInfo)
			return string.Empty;
		if (!string.IsNullOrEmpty(hex.locationInfo.sceneName))
			return hex.locationInfo.sceneName;
		// An adventure without a scene of its own uses the generated map scene; other locations
		// load the scene named like their asset.
		return hex.locationInfo.locationType == WorldMapLocationType.adventure ? GeneratedMapScene : hex.locationInfo.name;
	}

	// On the final day an adventure becomes the final encounter; true when its map replaced the location's.
	public bool OverrideMapWithFinalEncounter(LocationInfo location)
	{
		if (finalEncounterLocation == null || finalEncounterLocation.mapInfo == null || location == null || location.locationType != WorldMapLocationType.adventure)
			return false;
		// Only applies while the game manager's endGameOnDeath is set.
		if (GameManager.Instance == null || !GameManager.Instance.endGameOnDeath)
			return false;
		adventureMapInfo = finalEncounterLocation.mapInfo;
		return true;
	}
}

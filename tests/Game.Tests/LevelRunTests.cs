using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestSetup;

// A run: the home town, the world map, generated adventure levels and their enemies, as the start program builds them.
public class LevelRunTests : System.IDisposable
{
	internal static readonly List<string> problems = new List<string>();

	// The adventure chosen last outlives Engine.Reset; other tests' map generators must not pick it up.
	public void Dispose() { WorldMapManager.adventureMapInfo = null; WorldMapManager.adventureMapSeed = 0; }

	// Boots the start program to the hub, then gives the party one hero on the keyboard, as the title's class select would.
	internal static void Boot(bool fresh = true)
	{
		Engine.Reset();
		string dir = Path.Combine(System.AppContext.BaseDirectory, "LevelRun");
		if (fresh && Directory.Exists(dir)) Directory.Delete(dir, true);
		PlayerHost.Host.Prepare(dir);
		// Not the very first start, whose one-time message waits for a hero.
		PlayerPrefs.SetInt("DefaultSettingsTriggered", 2);
		PlayerPrefs.SetInt("ShowedStartUpMessage", 1);
		GameManager.levelToLoad = string.Empty;
		problems.Clear();
		Application.logMessageReceived += (text, stack, type) =>
		{
			if (type == LogType.Exception || text.StartsWith("Cannot")) problems.Add(text + "\n" + stack);
		};
		PlayerHost.Boot.Start();
		for (int f = 0; f < 1500 && !(SceneManager.GetActiveScene().name == "Graveyard" && GraveyardManager.Instance != null
			&& Object.FindObjectOfType<LoadNextScene>() == null); f++)
			Engine.Step();
		Engine.RunFrames(30);
		PlayerManager.Instance.AssignPlayerClasses(new List<int> { 0 });
		ControllerManager.EraseOnPlayerSlotJoined();
		Press(KeyCode.E);
	}

	internal static void Load(string scene)
	{
		bool done = false;
		System.Action onDone = () => done = true;
		GameManager.Instance.OnLevelLoadComplete += onDone;
		if (scene != null) GameManager.LoadLevel(scene);
		for (int f = 0; f < 3000 && !done; f++) Engine.Step();
		GameManager.Instance.OnLevelLoadComplete -= onDone;
		Assert.True(done, "level did not load");
		Engine.RunFrames(10);
	}

	static PlayerControls Hero => PlayerManager.Players[0].controls;

	internal static void Press(KeyCode key, int frames = 6)
	{
		Input.SetKey(key, true);
		Engine.RunFrames(frames);
		Input.SetKey(key, false);
		Engine.RunFrames(frames);
	}

	// The generated level's chunks: name and position of each.
	static string Layout() => string.Join(";", Object.FindObjectsOfType<MHTag>().Where(t => t.GetComponent<Chunk>() || t.GetComponent<EnemyGroupSpawner>())
		.Select(t => t.name + (Vector2)t.transform.position).OrderBy(s => s));

	static string Adventure(int seed)
	{
		WorldMapManager.adventureMapInfo = Resources.Load("MapInfo/DesertMapInfo") as MapInfo;
		WorldMapManager.adventureMapSeed = seed;
		GameManager.LoadSceneFromWorldMap("MapGenPlayground");
		Load(null);
		return Layout();
	}

	// A run saved in a river adventure (the level load saves it) loads into its map from the title's Load Game at the next start.
	[Fact]
	public void LoadGame_OfARunSavedInARiverAdventure_LoadsItsMap()
	{
		Boot();
		WorldMapManager map = UIManager.Instance.worldMapManager;
		map.seed = 5;
		map.GenerateWorldMap();
		WorldMapHexInfo river = map.worldMap.Cast<WorldMapHexInfo>().First(h => h.locationInfo != null && h.locationInfo.name == "RiverAdventure");
		map.currentGroupCoord = river.coordinate;
		WorldMapManager.adventureMapInfo = river.locationInfo.mapInfo;
		WorldMapManager.adventureMapSeed = 7;
		GameManager.LoadSceneFromWorldMap("MapGenPlayground");
		Load(null);
		PlayerPrefs.Save();  // as the program does when it ends

		Boot(false);
		WorldMapManager.adventureMapInfo = null;
		GraveyardManager.selectedMenuTarget = GraveyardManager.GraveyardMenuTarget.LoadGame;
		// As the hub's Load Game spot does: the reset's destroys take effect at the frame's end, then the title loads.
		GameManager.Instance.Reset_Internal(false);
		Engine.Step();
		SceneManager.LoadScene("TitleScreen");
		Engine.RunFrames(60);
		Press(KeyCode.E);  // the first slot
		Load(null);
		Assert.Equal("MapGenPlayground", SceneManager.GetActiveScene().name);
		Assert.Equal("RiverMapInfo", GameObject.FindWithTag("MapGenerator").GetComponent<MapGenerator>().mapInfo.name);
		Assert.NotNull(GameObject.Find("river start(Clone)"));
		Assert.True(problems.Count == 0, string.Join("\n----\n", problems));
	}

	[Fact]
	public void GeneratedLevel_FollowsItsSeed_AndThePartySpawnsAtTheStartChunk()
	{
		Boot();
		string first = Adventure(1234);
		GameObject start = GameObject.Find("desert start(Clone)");
		Assert.NotNull(start);
		Assert.True(Vector2.Distance(Hero.transform.position, start.transform.position) < 1f);
		Assert.NotNull(GameObject.Find("desert end(Clone)"));
		Assert.Equal(first, Adventure(1234));
		Assert.NotEqual(first, Adventure(99));
		Assert.True(problems.Count == 0, string.Join("\n----\n", problems));
	}

	[Fact]
	public void WorldMap_ReachedThroughTheHomeTownsWayOut_LoadsTheChosenLocation()
	{
		Boot();
		PlayerManager.Instance.partyData.homeTown = HomeTown.HomeDesert;
		WorldMapManager map = UIManager.Instance.worldMapManager;
		map.seed = 5;
		map.GenerateWorldMap();
		Load("DesertIntro");
		Vector2 portal = GameObject.Find("Portal").transform.position;
		Input.SetKey(KeyCode.W, true);
		for (int f = 0; f < 600 && Hero.transform.position.y < portal.y; f++) Engine.Step();
		Input.SetKey(KeyCode.W, false);
		Press(KeyCode.E);
		Assert.True(UIManager.IsWorldMapShown());

		Press(KeyCode.E, 40);  // the day banner over the map
		Press(KeyCode.E);
		Load(null);
		// The cursor started on the first open location, an adventure for this world seed: its map is generated.
		LocationInfo chosen = map.GetCurrentLocation().locationInfo;
		Assert.Equal(WorldMapLocationType.adventure, chosen.locationType);
		Assert.Equal("MapGenPlayground", SceneManager.GetActiveScene().name);
		Assert.Same(chosen.mapInfo, GameObject.FindWithTag("MapGenerator").GetComponent<MapGenerator>().mapInfo);
		Assert.True(problems.Count == 0, string.Join("\n----\n", problems));
	}

	[Fact]
	public void EnemyInAggroRange_ChasesTheHero_AndItsAttackClipHurtsIt()
	{
		Boot();
		Adventure(1234);
		BasicEnemyAI enemy = Object.FindObjectsOfType<BasicEnemyAI>().First();
		enemy.TeleportTo(Hero.transform.position + new Vector3(3f, 0f));
		Engine.RunFrames(2);
		int health = Hero.baseStats.stats.Health;
		float distance = Vector2.Distance(enemy.transform.position, Hero.transform.position);
		for (int f = 0; f < 900 && Hero.baseStats.stats.Health == health; f++) Engine.Step();
		Assert.True(Vector2.Distance(enemy.transform.position, Hero.transform.position) < distance);
		Assert.True(Hero.baseStats.stats.Health < health);
		Assert.True(problems.Count == 0, string.Join("\n----\n", problems));
	}

	[Fact]
	public void EnemyAggroingWhileAnotherChases_ComesToTheHeroToo()
	{
		Boot();
		Adventure(1234);
		BasicEnemyAI[] enemies = Object.FindObjectsOfType<BasicEnemyAI>();
		BasicEnemyAI first = enemies[0], second = enemies[1];
		first.TeleportTo(Hero.transform.position + new Vector3(3f, 0f));
		Until(() => Vector2.Distance(first.transform.position, Hero.transform.position) < 2.5f, 900);
		// The first still walks up (as the arena's two enemies come): the second walks up on its own, not the hero to it.
		second.TeleportTo(Hero.transform.position + new Vector3(0f, 4f));
		Vector2 placed = second.transform.position;
		Until(() => Vector2.Distance(second.transform.position, Hero.transform.position) < 1.5f && Vector2.Distance(second.transform.position, placed) > 2f, 1200);
		Assert.True(problems.Count == 0, string.Join("\n----\n", problems));
	}
}

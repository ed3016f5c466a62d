/*
 * Tests grouped J1 to J7. Each starts from Fresh, which resets the engine, empties a per-test
 * folder and reattaches a log collector. Most then build only the managers a job needs from plain
 * GameObjects, with no scene loaded. NewGameManager fills the GameManager hierarchy while it is
 * inactive and activates it last. StartGame steps one frame and stops the coroutines, so only the
 * synchronous boot has run. Join, Tap and the menu builders layer slots, input and panels on top.
 * Statics that outlive Engine.Reset are put back in finally blocks or in DefaultSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static PlayerHost.Boot;
using static TestSetup;

// Jobs J1-J7: build mode, controller input and joining, level load, content loading, settings, menus and messages.
public class CoreJobsTests
{
	// ---- shared setup ----

	// Stands in for PlayerControls, whose Update hands each joined player's input to the UI.
	public class MenuDriver : MonoBehaviour
	{
		/// <summary>
		/// Runs every frame for each joined player, handing its number and Rewired player to the
		/// UI, so menus get input without any spawned player controls.
		/// </summary>
		void Update()
		{
			foreach (PlayerData p in PlayerManager.Players) UIManager.UpdateInput(p.playerNumber, p.player);
		}
	}

	/// <summary>
	/// Records, in order, which button callback the message panel sent; the methods are private and
	/// are reached by name, as Unity messages are.
	/// </summary>
	public class Receiver : MonoBehaviour
	{
		public List<string> got = new List<string>();
		void YesButtonClicked() => got.Add("YesButtonClicked");
		void NoButtonClicked() => got.Add("NoButtonClicked");
	}

	/// <summary>
	/// Filled by the handler Reopen attaches; exception lines have their stack trace appended to
	/// the text.
	/// </summary>
	static readonly List<string> log = new List<string>();

	/// <summary>
	/// Deletes any folder left by an earlier run of the same test, so each test starts with no
	/// prefs or saves.
	/// </summary>
	static string Fresh(string name)
	{
		Engine.Reset();
		string dir = Path.Combine(AppContext.BaseDirectory, "CoreJobs", name);
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		Reopen(dir);
		return dir;
	}

	// Same folders again, as a restarted program would have.
	static void Reopen(string dir)
	{
		// Clearing the log here means a test that restarts midway asserts only on lines logged
		// after the restart.
		PlayerHost.Host.Prepare(dir);
		log.Clear();
		Application.logMessageReceived += (text, stack, type) => log.Add(type + ": " + text + (type == LogType.Exception ? stack : ""));
	}

	internal static GameManager NewGameManager(GameMode mode)
	{
		// The root stays inactive while children and fields are filled, so GameManager's Awake
		// runs only at SetActive(true), with every reference already assigned.
		var root = new GameObject("GameManager");
		root.SetActive(false);
		GameObject settings = Child(root, "SettingsManager");
		Child(root, "SFXManager").AddComponent<AudioBankManager>();
		GameObject players = Child(root, "PlayerManager");
		GameObject cooking = Child(root, "CookingManager");
		// Kept inactive; the GameManager receives them through playerManagerInstance and
		// cookingManagerInstance.
		players.SetActive(false);
		cooking.SetActive(false);
		GameManager gm = root.AddComponent<GameManager>();
		GameVersion version = ScriptableObject.CreateInstance<GameVersion>();
		// Awake_WipesOldPrefsOnce expects this exact string stored under versionNumber.
		version.versionNumber = "1.2.3";
		gm.gameVersion = version;
		gm.mode = mode;
		// The Rewired input manager lives on its own prefab object, handed to the GameManager
		// rather than parented under the root.
		GameObject rewired = Engine.NewPrefab("Rewired Input Manager");
		rewired.AddComponent<Rewired.InputManager>();
		gm.inputManager = rewired;
		gm.cookingManagerInstance = cooking;
		gm.playerManagerInstance = players;
		SettingsManager sm = settings.AddComponent<SettingsManager>();
		sm.masterMixer = new AudioMixer();
		sm.languages = new List<string> { "English", "French" };
		// The settings tests read indices against this order: index 0 is 1280 wide, index 1 is
		// 1600 by 900, index 2 is 1920 by 1080.
		sm.resolutions = new[] { Res(1280, 720), Res(1600, 900), Res(1920, 1080) };
		players.AddComponent<PlayerManager>().defaultPlayerClasses = new List<int>();
		root.SetActive(true);
		return gm;
	}

	// Settings live in statics that outlast Engine.Reset: put back what other tests expect.
	static void DefaultSettings()
	{
		// Difficulty index 1 and language index 0 (English) are what the other tests assume when
		// they start.
		SettingsManager.DifficultyIndex = 1;
		SettingsManager.languageIndex = 0;
		I2.Loc.LocalizationManager.CurrentLanguage = "English";
	}

	static MHResolution Res(int w, int h) => new MHResolution { width = w, height = h };

	// The GameManager's Awake and the synchronous part of its Start (managers awake, Rewired started, settings
	// loaded); the rest of the boot (canvas, level wait) belongs to other jobs. Then the controllers are set up
	// as the end of Start does.
	static GameManager StartGame(GameMode mode = GameMode.Release)
	{
		GameManager gm = NewGameManager(mode);
		Engine.Step();
		gm.StopAllCoroutines();
		ControllerManager.InitializeControllers(-1);
		return gm;
	}

	/// <summary>
	/// Two steps, one for the press and one for the release, so a following Tap of the same key is
	/// a new press and not a hold.
	/// </summary>
	static void Tap(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Step();
	}

	// A device joins with its confirm key; the hub takes the slot into play, as GraveyardManager.OnPlayerSlotJoined does.
	static int Join(KeyCode confirm)
	{
		// Stays -1 when no slot joined during the tap, for example when joining is closed or the
		// device already has a slot.
		int joined = -1;
		Action<int> onJoin = slot =>
		{
			joined = slot;
			// Marks the slot as playing and numbers it slot+1, so slot 0 becomes player 1 and slot
			// 1 becomes player 2.
			PlayerManager.GetRawPlayerInSlot(slot).playing = true;
			PlayerManager.GetRawPlayerInSlot(slot).playerNumber = slot + 1;
		};
		ControllerManager.AllowNewPlayers = true;
		ControllerManager.OnPlayerSlotJoined += onJoin;
		Tap(confirm);
		// Unsubscribed right after the tap, so later presses in the same test don't reach this
		// handler or change joined.
		ControllerManager.OnPlayerSlotJoined -= onJoin;
		return joined;
	}

	static UIManager AwakeUi()
	{
		// The UIManager is disabled before activation: its Awake runs, its Update does not, so
		// only the test and MenuDriver feed it input.
		var g = new GameObject("Canvas");
		g.SetActive(false);
		g.AddComponent<RectTransform>();
		UIManager ui = g.AddComponent<UIManager>();
		ui.enabled = false;
		g.SetActive(true);
		return ui;
	}

	static AnimatedButton Button(GameObject parent, string name, float y)
	{
		GameObject b = Child(parent, name, true);
		b.transform.localPosition = new Vector3(0f, y, 0f);
		b.AddComponent<Animator>();
		return b.AddComponent<AnimatedButton>();
	}

	static List<Image> Cursors(GameObject parent)
	{
		var list = new List<Image>();
		// Four cursor images, one for each player slot.
		for (int i = 0; i < 4; i++) list.Add(Child(parent, "Cursor" + i, true).AddComponent<Image>());
		return list;
	}

	static BasePanel VerticalMenu(int count)
	{
		var g = new GameObject("Menu");
		g.SetActive(false);
		g.AddComponent<RectTransform>();
		BasePanel panel = g.AddComponent<BasePanel>();
		for (int i = 0; i < count; i++) panel.animatedButtons.Add(Button(g, "Button" + i, -100f * i));
		// Each button is linked to the next one down and back; the first has no up target and the
		// last no down target, so moving past an end leaves the index where it is.
		for (int i = 0; i + 1 < count; i++)
		{
			panel.animatedButtons[i].downTarget = panel.animatedButtons[i + 1];
			panel.animatedButtons[i + 1].upTarget = panel.animatedButtons[i];
		}
		panel.playerCursors = Cursors(g);
		g.SetActive(true);
		return panel;
	}

	static bool Anim(AnimatedButton b, string param) => b.GetComponent<Animator>().GetBool(param);

	// ---- J1 Boot the game and apply the build mode ----

	[Theory]
	[InlineData(GameMode.Development, "CHAR_SNOWDANCER", 0, 1)]
	[InlineData(GameMode.Demo, "CHAR_SONGWEAVER", 1, 0)]
	[InlineData(GameMode.Release, "HOME_DESERT_VILLAGE", 0, 1)]
	public void InitGameMode_SetsTheUnlocksOfTheBuildMode(GameMode mode, string flag, int earned, int expected)
	{
		Fresh("InitGameMode");
		GameManager gm = NewGameManager(mode);
		// Development and Release raise their flag from 0 to 1, while Demo drops CHAR_SONGWEAVER
		// from 1 to 0.
		EventFlagManager.SetMetaFlagNoPlaythroughUnlock(flag, earned);

		// SaveManager.LoadMetaData re-applies the mode this way after reading the meta save.
		gm.SendMessage("InitGameMode");

		Assert.Equal(mode, GameManager.Mode);
		Assert.Equal(expected, EventFlagManager.GetMetaFlag(flag));
		// Mode is static and survives Engine.Reset, so it is put back to Release for later tests.
		GameManager.Mode = GameMode.Release;
	}

	[Fact]
	public void Awake_WipesOldPrefsOnce_ThenKeepsThem()
	{
		string dir = Fresh("DefaultSettings");
		// Stored before any GameManager has run: the first Awake deletes it and sets
		// DefaultSettingsTriggered to 2.
		PlayerPrefs.SetFloat("Master_Volume", -10f);
		PlayerPrefs.Save();
		NewGameManager(GameMode.Release);
		Assert.False(PlayerPrefs.HasKey("Master_Volume"));
		Assert.Equal(2, PlayerPrefs.GetInt("DefaultSettingsTriggered"));
		PlayerPrefs.SetFloat("Master_Volume", -10f);
		PlayerPrefs.Save();

		// A simulated restart on the same folder: the marker is already set, so the value written
		// after the first wipe survives this Awake.
		Engine.Reset();
		Reopen(dir);
		NewGameManager(GameMode.Release);
		Assert.Equal(-10f, PlayerPrefs.GetFloat("Master_Volume"));
		Assert.Equal("1.2.3", PlayerPrefs.GetString("versionNumber"));
	}

	// ---- J2 Read controller input and hot-join controllers ----

	[Fact]
	public void ConfirmOnUnusedDevices_JoinsFreeSlots_AndFillsTheirInput()
	{
		Fresh("Join");
		StartGame();
		// Before any device joins, slot 0 reports None.
		Assert.Equal("None", ControllerManager.GetControllerDescriptionForPlayerSlot(0));

		// Return and E count as separate devices here: Return takes slot 0 as Keyboard, and E
		// takes slot 1 as Keyboard & Mouse.
		Assert.Equal(0, Join(KeyCode.Return));
		Assert.Equal(1, Join(KeyCode.E));

		Assert.Equal("Keyboard", ControllerManager.GetControllerDescriptionForPlayerSlot(0));
		Assert.Equal("Keyboard & Mouse", ControllerManager.GetControllerDescriptionForPlayerSlot(1));
		Assert.Contains(log, l => l.StartsWith("Warning: Adding Keyboard") && l.EndsWith("to RewiredPlayer 0"));
		Input.SetKey(KeyCode.RightArrow, true);
		Input.SetKey(KeyCode.A, true);
		Engine.Step();
		// RightArrow drives slot 0 to +1 and A drives slot 1 to -1, so each slot reads only its
		// own device.
		Assert.Equal(1f, GameManager.playerInput[0].AxisRawX);
		Assert.Equal(-1f, GameManager.playerInput[1].AxisRawX);
		Input.SetKey(KeyCode.Escape, true);
		Engine.Step();
		// Escape registers as the system-menu press for both slots in the same frame.
		Assert.True(GameManager.playerInput[0].SystemMenuPressed);
		Assert.True(GameManager.playerInput[1].SystemMenuPressed);
	}

	[Fact]
	public void AJoiningPress_IsNotAlsoASystemConfirm()
	{
		Fresh("JoinPressSuppressed");
		StartGame();
		ControllerManager.AllowNewPlayers = true;
		Input.SetKey(KeyCode.Return, true);
		Engine.Step();
		// The press that joins slot 0 is held back from the system menu, so it does not also
		// confirm in that frame.
		Assert.True(ControllerManager.PlayerSlotHasOnlyKeyboard(0));
		Assert.False(GameManager.GetSystemMenuInput().Confirm);
		Input.SetKey(KeyCode.Return, false);
		Engine.Step();

		// Only a fresh press after the release confirms, and a device that already has a slot does
		// not take slot 1.
		Input.SetKey(KeyCode.Return, true);
		Engine.Step();
		Assert.True(GameManager.GetSystemMenuInput().Confirm);
		Assert.False(ControllerManager.PlayerSlotHasController(1));
	}

	[Fact]
	public void NobodyJoins_WhileJoiningIsClosed_OrWithADeviceInUse()
	{
		Fresh("JoinRefused");
		StartGame();
		// With joining closed, a confirm tap leaves slot 0 empty.
		ControllerManager.AllowNewPlayers = false;
		Tap(KeyCode.Return);
		Assert.False(ControllerManager.PlayerSlotHasController(0));

		ControllerManager.AllowNewPlayers = true;
		Tap(KeyCode.Return);
		// A second tap by the same device does not take another slot.
		Tap(KeyCode.Return);
		Assert.True(ControllerManager.PlayerSlotHasController(0));
		Assert.False(ControllerManager.PlayerSlotHasController(1));
	}

	[Fact]
	public void AHeldMenuDirection_RepeatsAfterAFifthOfASecond_ThenEvery70ms()
	{
		Fresh("MenuRepeat");
		StartGame();
		var fired = new List<int>();
		Input.SetKey(KeyCode.DownArrow, true);
		// The key is held for 40 frames; fired collects the index of each frame in which Down
		// reads true.
		for (int f = 0; f < 40; f++)
		{
			Engine.Step();
			if (GameManager.GetSystemMenuInput().Down) fired.Add(f);
		}
		Input.SetKey(KeyCode.DownArrow, false);
		// After the release, Down stays false for 20 frames, so no pending repeat fires late.
		for (int f = 0; f < 20; f++)
		{
			Engine.Step();
			Assert.False(GameManager.GetSystemMenuInput().Down);
		}

		// First fire on frame 0, the next on frame 12 or 13, then one every 5 frames; for example
		// 0, 12, 17, 22, 27, 32, 37 gives seven fires, within the minimum of six.
		Assert.Equal(0, fired[0]);
		Assert.InRange(fired[1], 12, 13);
		for (int i = 2; i < fired.Count; i++) Assert.Equal(5, fired[i] - fired[i - 1]);
		Assert.True(fired.Count >= 6);
	}

	[Fact]
	public void MustFlushInput_ClearsTheSlotForOneFrame()
	{
		Fresh("Flush");
		StartGame();
		Join(KeyCode.Return);
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.Step();
		Assert.Equal(1f, GameManager.playerInput[0].AxisRawX);

		// The flag zeroes slot 0's input for one frame and is cleared by it; the still-held key
		// reads +1 again on the frame after.
		GameManager.mustFlushInput[0] = true;
		Engine.Step();
		Assert.Equal(0f, GameManager.playerInput[0].AxisRawX);
		Assert.False(GameManager.mustFlushInput[0]);
		Engine.Step();
		Assert.Equal(1f, GameManager.playerInput[0].AxisRawX);
	}

	// ---- J3 Load a level behind the loading screen ----

	static void BuildVillage()
	{
		// Builds the DesertVillage scene: a SceneParent holding a static-scene MapGenerator whose
		// MapInfo names the desert theme and camp, plus a tagged spawn point and a main camera.
		// Both roots are activated only after everything is attached.
		var sceneParent = new GameObject("SceneParent");
		sceneParent.SetActive(false);
		sceneParent.tag = "SceneParent";
		GameObject mapGen = Child(sceneParent, "MapGenerator");
		mapGen.tag = "MapGenerator";
		MapGenerator mg = mapGen.AddComponent<MapGenerator>();
		mg.isAStaticScene = true;
		MapInfo info = ScriptableObject.CreateInstance<MapInfo>();
		info.chunkThemeTag = "desert";
		info.campScene = "CampDesert";
		mg.mapInfo = info;
		sceneParent.AddComponent<SceneParent>();
		Child(sceneParent, "SpawnPoint").tag = "SpawnPoint";
		var cam = new GameObject("Main Camera");
		cam.SetActive(false);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraManager>();
		sceneParent.SetActive(true);
		cam.SetActive(true);
	}

	[Fact]
	public void LoadLevel_ReplacesTheHubWithTheNewLevel()
	{
		Fresh("LoadLevel");
		PlayerHost.Boot.Start();
		// Registered after booting and before the load, so loading DesertVillage runs this
		// builder.
		SceneManager.sceneBuilders["DesertVillage"] = BuildVillage;
		// Waits for the hub as the boot test does, with at most 1500 frames, then lets 30 more
		// pass.
		for (int f = 0; f < 1500 && !(GraveyardManager.Instance != null && UnityEngine.Object.FindObjectOfType<LoadNextScene>() == null); f++) Engine.Step();
		Engine.RunFrames(30);
		Assert.NotNull(GraveyardManager.Instance);
		// Kept so the test can check that the hub was destroyed when the new level replaced it.
		GameObject hub = GameObject.FindGameObjectWithTag("SceneParent");
		bool done = false;
		GameManager.Instance.OnLevelLoadComplete += () => done = true;

		GameManager.LoadLevel("DesertVillage");
		// Input is blocked as soon as the load is requested, before any frame has passed.
		Assert.Equal(InputAccess.BlockAll, PlayerManager.GetGlobalInputAccess());
		for (int f = 0; f < 600 && !done; f++) Engine.Step();

		Assert.True(done);
		Assert.False(GameManager.LevelIsLoading);
		Assert.Equal("DesertVillage", GameManager.lastLoadedLevel);
		Assert.Equal("DesertVillage", SceneManager.GetActiveScene().name);
		Assert.True(hub == null);
		Assert.Null(GraveyardManager.Instance);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<SceneParent>());
		Assert.Equal(InputAccess.AllowAll, PlayerManager.GetGlobalInputAccess());
		Assert.Equal(1, PlayerPrefs.GetInt("ShowedStartUpMessage"));
		Assert.Contains(log, l => l.Contains("Level load complete!"));
	}

	[Fact]
	public void LoadLevel_WhileALevelIsLoading_IsRefused()
	{
		Fresh("LoadRefused");
		// Fakes a load already in progress through statics; the finally block restores them
		// because they outlive Engine.Reset.
		GameManager.lastLoadedLevel = "DesertVillage";
		GameManager.levelToLoad = "DesertVillage";
		GameManager.LevelIsLoading = true;
		try
		{
			GameManager.LoadLevel("MountainValley");
			// The refused request leaves levelToLoad unchanged and only logs an error.
			Assert.Equal("DesertVillage", GameManager.levelToLoad);
			Assert.Contains(log, l => l.StartsWith("Error: Tried to load level MountainValley"));
		}
		finally { GameManager.LevelIsLoading = false; GameManager.levelToLoad = ""; GameManager.lastLoadedLevel = ""; }
	}

	[Fact]
	public void LoadingScreen_SkipsTheSplashAfterAReset_AndHoldsTheSceneFor5Seconds()
	{
		Fresh("LoadingScreen");
		// An empty builder: the loader sees the scene, but the scene creates nothing.
		SceneManager.sceneBuilders["DesertVillage"] = () => { };  // in the build
		// The reset marker makes the loading screen skip its splash (animator disabled, logo
		// hidden) and clear the marker to 0.
		PlayerPrefs.SetInt("hasGameBeenReset", 1);
		GameManager.levelToLoad = "DesertVillage";
		GameManager.LevelIsLoading = true;
		ResourceLoader.loadCounter = ResourceLoader.loadItemsTotal = 0;
		var canvas = new GameObject("LoadingCanvas");
		canvas.SetActive(false);
		canvas.AddComponent<RectTransform>();
		canvas.AddComponent<CanvasGroup>();
		GameObject screen = Child(canvas, "LoadingScreen", true);
		LoadNextScene lns = screen.AddComponent<LoadNextScene>();
		lns.progressBar = Child(screen, "Bar", true).AddComponent<Image>();
		lns.splashAnimator = Child(screen, "Splash", true).AddComponent<Animator>();
		lns.splashLogo1 = Child(screen, "Logo1", true);
		lns.splashLogo2 = Child(screen, "Logo2", true);
		try
		{
			canvas.SetActive(true);
			Engine.Step();
			Assert.False(lns.splashAnimator.enabled);
			Assert.False(lns.splashLogo1.activeSelf);
			Assert.Equal(0, PlayerPrefs.GetInt("hasGameBeenReset"));

			// The loading flag drops within ten frames, but the scene switch is held: at frame 280
			// it has not happened, and by frame 340 it has.
			Engine.RunFrames(10);
			Assert.False(GameManager.LevelIsLoading);
			Engine.RunFrames(270);
			Assert.NotEqual("DesertVillage", SceneManager.GetActiveScene().name);
			Engine.RunFrames(60);
			Assert.Equal("DesertVillage", SceneManager.GetActiveScene().name);
			// The loading canvas survives the scene change, and the bar stands at 0.45, checked to
			// two decimals.
			Assert.True(canvas != null && canvas.activeSelf);
			Assert.Equal(0.45f, lns.progressBar.fillAmount, 2);
		}
		finally { GameManager.levelToLoad = ""; GameManager.LevelIsLoading = false; }
	}

	// ---- J4 Load game content and biome prefab sets ----

	static GameObject Tagged(string path, RarityLevel rarity, params string[] tags)
	{
		// With a null path, the prefab is named Item and not registered; otherwise it takes the
		// last part of the path as its name and is registered under the full path.
		GameObject g = Engine.NewPrefab(path == null ? "Item" : Path.GetFileName(path));
		MHTag t = g.AddComponent<MHTag>();
		t.rarityLevel = rarity;
		t.tags = tags.ToList();
		if (path != null) Resources.Register(path, g);
		return g;
	}

	[Fact]
	public void ResourceLoader_LoadsTheLevelsBiomeAndTheGeneralSet()
	{
		Fresh("ResourceLoader");
		GameObject dune = Tagged("ProcGen/Desert/Dune", RarityLevel.Common, "desert", "chunk");
		GameObject rock = Tagged("ProcGen/General/Rock", RarityLevel.Common, "prop");
		GameObject tree = Tagged("ProcGen/Jungle/Tree", RarityLevel.Common, "jungle");
		// One path for each set: desert, general and jungle; with the level's theme set to desert,
		// the jungle tree must not appear in the loaded items.
		TagsInfo info = ScriptableObject.CreateInstance<TagsInfo>();
		info.taggedDesertItemsPath = new List<string> { "ProcGen/Desert/Dune" };
		info.taggedItemsPath = new List<string> { "ProcGen/General/Rock" };
		info.taggedJungleItemsPath = new List<string> { "ProcGen/Jungle/Tree" };
		Resources.Register("runtimeTagInfo", info);

		var sceneParent = new GameObject("SceneParent");
		GameObject mapGen = Child(sceneParent, "MapGenerator");
		MapGenerator mg = mapGen.AddComponent<MapGenerator>();
		// Disabled so it does no generation of its own; the test only needs its MapInfo's theme
		// tag present.
		mg.enabled = false;
		mg.mapInfo = ScriptableObject.CreateInstance<MapInfo>();
		mg.mapInfo.chunkThemeTag = "desert";
		var holder = new GameObject("ResourceLoader");
		// Kept inactive until both resource lists are assigned, so its Awake finds them set.
		holder.SetActive(false);
		ResourceLoader rl = holder.AddComponent<ResourceLoader>();
		rl.dialogueList = ScriptableObject.CreateInstance<ResourceList>();
		rl.networkedItemsList = ScriptableObject.CreateInstance<ResourceList>();
		holder.SetActive(true);

		Assert.False(rl.FinishedLoading);
		// Loading spreads over several frames, with at most 300 steps allowed.
		for (int f = 0; f < 300 && !rl.FinishedLoading; f++) Engine.Step();

		Assert.True(rl.FinishedLoading);
		Assert.Same(rl, ResourceLoader.Instance);
		Assert.Contains(dune, rl.itemsList);
		Assert.Contains(rock, rl.generalItemsList);
		Assert.DoesNotContain(tree, rl.itemsList);
		// Of the three prefabs, only the dune carries the desert tag, so the lookup returns
		// exactly it.
		Assert.Equal(new[] { dune }, TagsInfo.GetObjectsWithTag("desert").ToArray());
		Assert.Contains(log, l => l.StartsWith("Log: Resource Loader: loading desert took"));
	}

	[Fact]
	public void GetPooledResource_ReusesAnExpiredInstance_ButAlwaysCopiesUnpooledPrefabs()
	{
		Fresh("Pool");
		var sceneParent = new GameObject("SceneParent");
		Child(sceneParent, "MapGenerator").AddComponent<MapGenerator>().enabled = false;
		ResourceLoader rl = ResourceLoader.Instance;
		GameObject spark = Engine.NewPrefab("Spark");
		// Lifetime 0.5 s; 40 frames later the first instance has deactivated and is handed out
		// again, active once more.
		spark.AddComponent<PooledResource>().lifeTime = 0.5f;
		GameObject plain = Engine.NewPrefab("Plain");

		GameObject first = rl.GetPooledResource(spark);
		// While the first instance is still active, a second request gets a new one.
		Assert.NotSame(first, rl.GetPooledResource(spark));
		Engine.RunFrames(40);
		Assert.False(first.activeSelf);
		GameObject again = rl.GetPooledResource(spark);
		Assert.Same(first, again);
		Assert.True(again.activeSelf);
		// A prefab without PooledResource is copied on every call; a null prefab gives null.
		Assert.NotSame(rl.GetPooledResource(plain), rl.GetPooledResource(plain));
		Assert.Null(rl.GetPooledResource(null));
	}

	[Theory]
	[InlineData(RarityLevel.Rare, RarityLevel.Epic, true)]
	[InlineData(RarityLevel.Rare, RarityLevel.Rare, true)]
	[InlineData(RarityLevel.Rare, RarityLevel.Uncommon, false)]
	public void GetRandomGameobjectByRarity_FallsBackToLowerRarities(RarityLevel has, RarityLevel asked, bool found)
	{
		Fresh("Rarity");
		GameObject g = Tagged(null, has, "x");
		// The only item is Rare: asking for Epic or Rare finds it by falling back downward, while
		// asking for Uncommon does not, because Rare is above it.
		GameObject pick = TagsInfo.GetRandomGameobjectByRarity(new List<GameObject> { g }, (int)asked);
		Assert.Equal(found, pick == g);
		Assert.Equal(found, pick != null);
	}

	// ---- J5 Change settings; pause and options menus ----

	[Fact]
	public void Settings_SavedInOneSession_AreLoadedAtTheNextStart()
	{
		string dir = Fresh("Settings");
		StartGame();
		// These volumes and the options test's 0.75 all read back on the mixer as value × 48 − 48:
		// 0.5 → −24, 0.25 → −36, 0.75 → −12.
		SettingsManager.SetMasterVolume(0.5f);
		SettingsManager.SetMusicVolume(0.25f);
		SettingsManager.SetVerticalSync(false);
		SettingsManager.SetScreenResolution(1);
		SettingsManager.DifficultyIndex = 2;
		SettingsManager.SetLanguageIndex(1);
		SettingsManager.Save();

		// A simulated restart on the same folder; the statics go back to defaults first, so the
		// asserted values come from the saved settings and not from leftovers.
		Engine.Reset();
		Reopen(dir);
		SettingsManager.DifficultyIndex = 1;
		SettingsManager.languageIndex = 0;
		I2.Loc.LocalizationManager.CurrentLanguage = "English";
		StartGame();

		SettingsManager.instance.masterMixer.GetFloat("MasterVolume", out float master);
		SettingsManager.instance.masterMixer.GetFloat("MusicVolume", out float music);
		Assert.Equal(-24f, master, 3);
		Assert.Equal(-36f, music, 3);
		Assert.Equal(0, QualitySettings.vSyncCount);
		Assert.Equal(1, SettingsManager.resolutionIndex);
		// Resolution index 1 is the 1600 by 900 entry in NewGameManager's list.
		Assert.Equal(1600, Screen.width);
		Assert.Equal(Difficulty.HARD, SettingsManager.GetDifficulty());
		// Language index 1 is French in the settings list, which the localization reports as
		// French (Canada).
		Assert.Equal("French (Canada)", I2.Loc.LocalizationManager.CurrentLanguage);
		DefaultSettings();
	}

	[Fact]
	public void FirstStart_UsesTheScreensResolution_NormalDifficulty_AndFullScreen()
	{
		Fresh("SettingsFirstRun");
		// Starting from 0 shows that a first start sets difficulty 1 rather than keeping what it
		// finds.
		SettingsManager.DifficultyIndex = 0;
		StartGame();
		// Index 2, the last and largest entry in the list.
		Assert.Equal(2, SettingsManager.resolutionIndex);
		Assert.Equal(1, SettingsManager.DifficultyIndex);
		Assert.True(SettingsManager.WantsFullScreen);
		Assert.Equal(1, PlayerPrefs.GetInt("FullScreen"));
	}

	[Fact]
	public void Revert_RestoresTheSavedResolutionAndDifficulty()
	{
		Fresh("SettingsRevert");
		StartGame();
		SettingsManager.SetScreenResolution(0);
		SettingsManager.DifficultyIndex = 0;
		SettingsManager.Save();
		SettingsManager.SetScreenResolution(2);
		SettingsManager.DifficultyIndex = 2;

		// Revert returns to the values last saved, not to defaults: resolution 0 (1280 wide) and
		// difficulty 0, read as EASY.
		SettingsManager.Revert();

		Assert.Equal(0, SettingsManager.resolutionIndex);
		Assert.Equal(1280, Screen.width);
		Assert.Equal(Difficulty.EASY, SettingsManager.GetDifficulty());
		DefaultSettings();
	}

	/// <summary>
	/// Left inactive, so the panel's Awake and OnEnable run only when the UI code shows it.
	/// </summary>
	static T UiPanel<T>(string name) where T : BasePanel
	{
		var g = new GameObject(name);
		g.SetActive(false);
		g.AddComponent<RectTransform>();
		return g.AddComponent<T>();
	}

	[Fact]
	public void PauseMenu_OpensOnlyWhenNothingElseHoldsTheInput_AndPausesTheAI()
	{
		Fresh("Pause");
		StartGame();
		UIManager ui = AwakeUi();
		PausePanel pause = UiPanel<PausePanel>("Pause");
		pause.optionsPanel = UiPanel<OptionsPanel>("Options");
		pause.graveyardOptionsPanel = UiPanel<OptionsPanel>("GraveyardOptions");
		ui.pausePanel = pause;
		BasePanel other = UiPanel<BasePanel>("Other");

		// Two refusals first: menu-only input access blocks the pause panel, and so does another
		// panel already being current.
		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
		UIManager.ShowPausePanel();
		Assert.Null(ui.CurrentPanel);
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		ui.CurrentPanel = other;
		UIManager.ShowPausePanel();
		Assert.Same(other, ui.CurrentPanel);
		ui.CurrentPanel = null;

		UIManager.ShowPausePanel();
		Assert.Same(pause, ui.CurrentPanel);
		Assert.True(pause.gameObject.activeSelf);
		Assert.True(GameManager.pausedai);
		UIManager.ClosePausePanel();
		Assert.Null(ui.CurrentPanel);
		Assert.False(GameManager.pausedai);
		Assert.False(pause.gameObject.activeSelf);
		Assert.Equal(InputAccess.AllowAll, PlayerManager.GetGlobalInputAccess());

		// A reopen right after closing is refused; 30 frames later it succeeds.
		UIManager.ShowPausePanel();
		Assert.Null(ui.CurrentPanel);
		Engine.RunFrames(30);
		UIManager.ShowPausePanel();
		Assert.Same(pause, ui.CurrentPanel);
	}

	[Fact]
	public void OptionsOutsideTheHub_UseTheGameOptionsPanel_AndSaveOnLeaving()
	{
		Fresh("Options");
		StartGame();
		UIManager ui = AwakeUi();
		ui.pausePanel = UiPanel<PausePanel>("Pause");
		ui.pausePanel.optionsPanel = UiPanel<OptionsPanel>("Options");
		ui.pausePanel.graveyardOptionsPanel = UiPanel<OptionsPanel>("GraveyardOptions");
		// With all prefs deleted first, any key found afterwards must have been written when the
		// panel was hidden.
		PlayerPrefs.DeleteAll();

		UIManager.ShowOptionsPanel();
		// With no hub loaded, the level's options panel is used, so the graveyard one stays
		// inactive.
		Assert.True(UIManager.OptionsPanelOpen);
		Assert.False(ui.pausePanel.graveyardOptionsPanel.gameObject.activeSelf);
		SettingsManager.SetSFXVolume(0.75f);
		UIManager.HideOptionsPanel();

		Assert.False(UIManager.OptionsPanelOpen);
		// 0.75 is stored as −12, and ResolutionIndex is present too, so hiding the panel saved the
		// whole settings set.
		Assert.Equal(-12f, PlayerPrefs.GetFloat("SFX_Volume"), 3);
		Assert.True(PlayerPrefs.HasKey("ResolutionIndex"));
	}

	// ---- J6 Rebind keys ----

	static RectTransform Rt(GameObject parent, string name) => Child(parent, name, true).GetComponent<RectTransform>();

	// The key-binding menu as the options panel opens it, with one keyboard-and-mouse player joined.
	static KeybindingPlayerPanel OpenKeyBinding()
	{
		StartGame();
		UIManager ui = AwakeUi();
		// One stat panel per slot, created inactive, before any player joins.
		for (int i = 0; i < 4; i++)
		{
			var sp = new GameObject("StatPanel" + i);
			sp.SetActive(false);
			sp.AddComponent<CanvasGroup>();
			ui.statPanels.Add(sp.AddComponent<StatPanel>());
		}
		GameManager.lastLoadedLevel = "Graveyard";
		// E joins slot 0 as the keyboard-and-mouse device, whose map the binding rows show.
		Join(KeyCode.E);

		var root = new GameObject("KeyBindingPanel");
		root.SetActive(false);
		root.AddComponent<RectTransform>();
		KeyBindingPanel kb = root.AddComponent<KeyBindingPanel>();
		kb.bindingBlocker = Child(root, "Blocker", true);
		GameObject pg = Child(root, "Player1", true);
		KeybindingPlayerPanel p = pg.AddComponent<KeybindingPlayerPanel>();
		Set(p, "kbp", kb);
		Set(p, "playerLabel", Child(pg, "Label", true).AddComponent<Text>());
		Set(p, "noControllersObject", Child(pg, "NoControllers", true));
		p.playerSelectHighlight = Rt(pg, "Highlight");
		p.highlightLeftArrow = Rt(pg, "Left");
		p.highlightRightArrow = Rt(pg, "Right");
		p.selectorTransform = Rt(pg, "Selector");
		p.selectorBackgroundTransform = Rt(pg, "SelectorBackground");
		p.blocker = Rt(pg, "RowBlocker");
		p.scrollParent = Rt(pg, "Scroll");
		GameObject type = Child(pg, "InputType", true);
		type.AddComponent<Animator>();
		p.animatedButtons.Add(type.AddComponent<OptionsScrollingSelector>());
		// Thirteen binding rows, each linked under the one above, starting below the input-type
		// selector; row 0 shows Confirm's key, row 1 Cancel's and row 4 a mouse button.
		for (int i = 0; i < 13; i++)
		{
			GameObject row = Child(pg, "Row" + i, true);
			row.AddComponent<Animator>();
			OptionsKeybindingSelector sel = row.AddComponent<OptionsKeybindingSelector>();
			sel.labelText = Child(row, "Name", true).AddComponent<Text>();
			sel.keyText = Child(row, "Key", true).AddComponent<Text>();
			AnimatedButton above = p.animatedButtons[p.animatedButtons.Count - 1];
			above.downTarget = sel;
			sel.upTarget = above;
			p.keybindingSelectors.Add(sel);
			p.animatedButtons.Add(sel);
		}
		// ShowWindow runs only after every field of both panels is filled.
		Set(kb, "keybindingPlayerPanels", new[] { p });
		Set(kb, "optionsPanel", UiPanel<OptionsPanel>("Options"));
		Set(kb, "graveyardOptionsPanel", UiPanel<OptionsPanel>("GraveyardOptions"));
		kb.ShowWindow();
		return p;
	}

	static Rewired.ControllerMap KeyboardMap() =>
		PlayerManager.GetRawPlayerInSlot(0).player.controllers.maps.GetMap(Rewired.ControllerType.Keyboard, 0, 0, 0);

	/// <summary>
	/// Names of the keys bound to the action in slot 0's keyboard map; an action with no binding
	/// gives an empty array rather than null.
	/// </summary>
	static string[] Keys(string action) =>
		(KeyboardMap().GetElementMapsWithAction(action) ?? new Rewired.ActionElementMap[0]).Select(e => e.elementIdentifierName).ToArray();

	static void DefaultBindings()
	{
		// The four player slots and the system player get their default keyboard and mouse maps
		// back, since the rebinding tests change maps that persist past the test.
		foreach (Rewired.Player pl in Enumerable.Range(0, 4).Select(i => Rewired.ReInput.players.GetPlayer(i)).Append(Rewired.ReInput.players.SystemPlayer))
		{
			pl.controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Keyboard);
			pl.controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Mouse);
		}
	}

	// Opens editing (system confirm), walks down to the Cancel row and starts polling.
	static void PollForCancel(KeybindingPlayerPanel p)
	{
		// Space is the system confirm; editing starts on the input-type selector, and two S taps
		// reach row 1, Cancel, whose key text shows "..." while polling.
		Tap(KeyCode.Space);
		Assert.True(p.isBeingEdited);
		Tap(KeyCode.S);
		Tap(KeyCode.S);
		Tap(KeyCode.Space);
		Assert.True(p.IsPolling);
	}

	[Fact]
	public void Rebinding_MovesTheKeyToTheNewAction_AndIsSavedOnClose()
	{
		Fresh("Rebind");
		try
		{
			KeybindingPlayerPanel p = OpenKeyBinding();
			Assert.Equal("E", p.keybindingSelectors[0].keyText.text);
			Assert.Equal("Left Mouse Button", p.keybindingSelectors[4].keyText.text);
			PollForCancel(p);
			Assert.Equal("...", p.keybindingSelectors[1].keyText.text);

			// E is Confirm's key; binding it to Cancel moves it there, leaving Confirm with no key
			// and row 0 blank.
			Tap(KeyCode.E);

			Assert.False(p.IsPolling);
			Assert.Equal(new[] { "E" }, Keys("Cancel"));
			Assert.Empty(Keys("Confirm"));
			Assert.Equal("E", p.keybindingSelectors[1].keyText.text);
			Assert.Equal("", p.keybindingSelectors[0].keyText.text);
			// The first Escape ends editing; the second closes the panel.
			Tap(KeyCode.Escape);
			Assert.False(p.isBeingEdited);
			Tap(KeyCode.Escape);
			Assert.False(p.gameObject.activeInHierarchy);
			// Outside the hub, closing goes back to the level's options.
			Assert.NotNull(GameObject.Find("Options"));
			Assert.Null(GameObject.Find("GraveyardOptions"));

			Input.SetKey(KeyCode.E, true);
			Engine.Step();
			Assert.True(GameManager.playerInput[0].CancelPressed);
			Assert.False(GameManager.playerInput[0].ConfirmPressed);
			// The defaults are loaded, then the stored user data over them; Cancel is still on E,
			// so closing the panel saved the change.
			DefaultBindings();
			Rewired.ReInput.userDataStore.Load();
			Assert.Equal(new[] { "E" }, Keys("Cancel"));
		}
		finally { DefaultBindings(); GameManager.lastLoadedLevel = ""; }
	}

	[Fact]
	public void Rebinding_OntoAFixedActionsKey_IsRefused_AndResetRestoresTheDefaults()
	{
		Fresh("RebindRefused");
		try
		{
			KeybindingPlayerPanel p = OpenKeyBinding();
			PollForCancel(p);
			// LeftShift belongs to Skill2, which keeps its key, so polling ends with Cancel still
			// on Q.
			Tap(KeyCode.LeftShift);
			Assert.False(p.IsPolling);
			Assert.Equal(new[] { "Q" }, Keys("Cancel"));
			Assert.Equal(new[] { "LeftShift" }, Keys("Skill2"));

			Tap(KeyCode.Space);
			Tap(KeyCode.E);
			Assert.Equal(new[] { "E" }, Keys("Cancel"));
			// Delete restores the default bindings: Cancel goes back to Q and Confirm to E.
			Tap(KeyCode.Delete);
			Assert.Equal(new[] { "Q" }, Keys("Cancel"));
			Assert.Equal(new[] { "E" }, Keys("Confirm"));
			Assert.Equal("Q", p.keybindingSelectors[1].keyText.text);
		}
		finally { DefaultBindings(); GameManager.lastLoadedLevel = ""; }
	}

	// ---- J7 Navigate menus with several players; HUD counters and message pop-ups ----

	static BasePanel TwoPlayerMenu(int buttons)
	{
		// E joins slot 0 and Return joins slot 1; the panel is shown for slot 0's player, while
		// MenuDriver feeds both slots' input to it.
		StartGame();
		UIManager ui = AwakeUi();
		new GameObject("Driver").AddComponent<MenuDriver>();
		Join(KeyCode.E);
		Join(KeyCode.Return);
		BasePanel panel = VerticalMenu(buttons);
		ui.CurrentPanel = panel;
		panel.ShowWindow(PlayerManager.GetPlayerInSlot(0));
		return panel;
	}

	[Fact]
	public void TwoPlayers_MoveThroughOneMenuIndependently_AndConfirm()
	{
		Fresh("Menu");
		BasePanel panel = TwoPlayerMenu(3);
		List<AnimatedButton> b = panel.animatedButtons;

		// S is slot 0's down and DownArrow slot 1's, so each index moves on its own; a third
		// DownArrow at the last button leaves slot 1 at 2.
		Tap(KeyCode.S);
		Assert.Equal(1, panel.playerButtonIndex[0]);
		Assert.Equal(0, panel.playerButtonIndex[1]);
		Assert.True(Anim(b[1], "Highlighted"));
		Tap(KeyCode.DownArrow);
		Tap(KeyCode.DownArrow);
		Assert.Equal(2, panel.playerButtonIndex[1]);
		Tap(KeyCode.DownArrow);
		Assert.Equal(2, panel.playerButtonIndex[1]);

		// A confirmation records the player number, not the slot: slot 1 confirms as player 2, and
		// slot 0 as player 1.
		Tap(KeyCode.Return);
		Assert.Equal(new List<int> { 2 }, b[2].playerConfirmation);
		Assert.True(Anim(b[2], "Pressed"));
		Tap(KeyCode.E);
		Assert.Equal(new List<int> { 1 }, b[1].playerConfirmation);
		// Slot 0's cursor has moved to the height of the button it highlights.
		Assert.Equal(b[1].transform.position.y, panel.playerCursors[0].rectTransform.position.y, 3);
	}

	[Fact]
	public void AButtonOnePlayerConfirmed_CannotBeConfirmedByAnother()
	{
		Fresh("MenuTaken");
		BasePanel panel = TwoPlayerMenu(2);
		AnimatedButton first = panel.animatedButtons[0];
		Tap(KeyCode.S);
		Tap(KeyCode.Return);
		Assert.Equal(new List<int> { 2 }, first.playerConfirmation);

		// Slot 0 moves back up to the button player 2 confirmed and presses confirm: its index
		// changes, but the confirmation list still holds only player 2.
		Tap(KeyCode.W);
		Tap(KeyCode.E);
		Assert.Equal(0, panel.playerButtonIndex[0]);
		Assert.Equal(new List<int> { 2 }, first.playerConfirmation);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Cancel_WithNothingConfirmed_ClosesTheMenuOnlyWhenAllowed(bool allowClose)
	{
		Fresh("MenuCancel");
		BasePanel panel = TwoPlayerMenu(2);
		panel.allowManualWindowClose = allowClose;
		// Q is slot 0's cancel; with no button confirmed, the panel closes only when manual
		// closing is allowed.
		Tap(KeyCode.Q);
		Assert.Equal(!allowClose, panel.gameObject.activeSelf);
	}

	[Fact]
	public void ATeamChoiceMessage_WaitsForEveryPlayer_ThenCallsTheSender()
	{
		// The booted hub (start program): two wisps joined, by E and by Return.
		FrontEndStoryTests.BootToGraveyard("Message");
		// Set before the two presses below, which join the two wisps.
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		FrontEndStoryTests.Press(KeyCode.E);
		FrontEndStoryTests.Press(KeyCode.Return);
		UIManager ui = UIManager.Instance;
		Receiver sender = new GameObject("Shrine").AddComponent<Receiver>();

		// As TribeData asks the team to choose an upgrade.
		UIManager.ShowMessagePanel(sender.gameObject, "Offer", "Accept the gift?", Vector3.zero, true, 0, "Take", "Leave");
		FrontEndStoryTests.RunSeconds(3f);  // the panel takes keys after three seconds
		MessagePanel panel = (MessagePanel)ui.OverlayPanel;
		Assert.Same(ui.transform, panel.transform.parent);
		Assert.Equal("Offer", panel.title.text);
		Assert.True(panel.panelObject.activeSelf);
		Assert.Equal("Take", panel.animatedButtons[1].GetComponentInChildren<Text>().text);
		Assert.Equal(InputAccess.OnlyMenu, PlayerManager.GetGlobalInputAccess());
		Assert.True(GameManager.pausedai);

		// One player's confirm alone calls nothing and leaves the panel up; only the second
		// player's confirm sends YesButtonClicked to the sender.
		Tap(KeyCode.E);
		Assert.Empty(sender.got);
		Assert.True(panel.panelObject.activeSelf);
		FrontEndStoryTests.Press(KeyCode.Return);

		// Closing the panel also resumes the AI, clears the overlay and gives all input back.
		Assert.Equal(new List<string> { "YesButtonClicked" }, sender.got);
		Assert.False(GameManager.pausedai);
		Assert.False(panel.panelObject.activeSelf);
		Assert.Null(ui.OverlayPanel);
		Assert.Equal(InputAccess.AllowAll, PlayerManager.GetGlobalInputAccess());
	}
}

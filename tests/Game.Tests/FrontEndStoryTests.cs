/*
 * Drives the game in a simulated engine and checks the front end and story systems against what
 * the player sees. Each test resets the engine and boots into the graveyard hub through
 * BootToGraveyard, which also gives it a fresh temporary home directory. The test then builds UI
 * objects, writes save files, sets flags or presses keys, and asserts the outcome. The managers
 * are static and shared, so the setup order matters: reset first, then boot, then build the scene
 * under test. Press and RunSeconds advance time in frames, and Set, Get and Until come from
 * TestSetup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestSetup;

// Jobs J8-J17: graveyard hub, title menu, character select, home-town vote, save slots, flags and meta progress,
// event sequences, graph dialogues with votes, legacy dialogues, calendar.
public class FrontEndStoryTests
{
	// ---- shared setup ----
	static string NewHome(string name)
	{
		// The folder is temp/tfront/name-XXXXXXXX, where the suffix is the first eight hex digits
		// of a new GUID, so two runs of the same test never share save files.
		string dir = Path.Combine(Path.GetTempPath(), "tfront", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		Directory.CreateDirectory(dir);
		// BootToGraveyard ignores the returned path; the restart test in J13 finds the location
		// again through the HOME environment variable.
		PlayerHost.Host.Prepare(dir);
		return dir;
	}

	// Boots the game as the player does and runs until the graveyard hub is ready for players.
	internal static void BootToGraveyard(string name, GameMode mode = GameMode.Release, Action beforeBoot = null)
	{
		// Engine.Reset does not clear the static GameManager load fields, so the next lines clear
		// them by hand; otherwise a half-finished load from an earlier test could redirect this
		// boot.
		Engine.Reset();
		// A fresh process: no level load left over from an earlier test.
		GameManager.LevelIsLoading = false;
		// The chained assignment empties both levelToLoad and lastLoadedLevel.
		GameManager.levelToLoad = GameManager.lastLoadedLevel = "";
		NewHome(name);
		// A returning player: settings already defaulted once, start-up note already read.
		PlayerPrefs.SetInt("DefaultSettingsTriggered", 2);
		PlayerPrefs.SetInt("ShowedStartUpMessage", 1);
		// The callback runs after the home and the prefs are prepared but before Start. This lets
		// a test place files that the boot will read, as the demo meta-save test does.
		beforeBoot?.Invoke();
		// The mode is set only for the boot. The finally block restores Release even if Start or a
		// step throws, so a later test is not left in Demo or Development.
		PlayerHost.Boot.mode = mode;
		try
		{
			PlayerHost.Boot.Start();
			// The loop waits until three things are true: the Graveyard scene is active, the hub
			// manager exists, and no LoadNextScene object remains. It is capped at 1500 steps, so
			// a boot that never arrives reaches the assert below instead of hanging.
			for (int i = 0; i < 1500 && !(SceneManager.GetActiveScene().name == "Graveyard" && GraveyardManager.Instance != null
				&& UnityEngine.Object.FindObjectOfType<LoadNextScene>() == null); i++)
				Engine.Step();
		}
		finally { PlayerHost.Boot.mode = GameMode.Release; }
		// Sixty more frames let the hub finish its own start-up before the test acts.
		Engine.RunFrames(60);
		Assert.NotNull(GraveyardManager.Instance);
	}

	/// <summary>
	/// The key is held for holdFrames frames, released, and then `after` frames run. Tests pass
	/// after = 1 when they must check state straight after the key takes effect.
	/// </summary>
	internal static void Press(KeyCode key, int holdFrames = 2, int after = 10)
	{
		Input.SetKey(key, true);
		Engine.RunFrames(holdFrames);
		Input.SetKey(key, false);
		Engine.RunFrames(after);
	}

	/// <summary>
	/// The frame count is the seconds divided by frameTime, rounded up, plus one, so at least s
	/// seconds pass. For example, a frame time of 0.02 turns 1.5 s into 75 + 1 = 76 frames.
	/// </summary>
	internal static void RunSeconds(float s) { Engine.RunFrames(Mathf.CeilToInt(s / Engine.frameTime) + 1); }

	/// <summary>
	/// The object starts inactive so that no Awake or OnEnable runs before the RectTransform and
	/// the parent are in place. Passing active = false leaves it inactive so the caller can add
	/// more components first.
	/// </summary>
	static GameObject Ui(string name, Transform parent = null, bool active = true)
	{
		var g = new GameObject(name);
		g.SetActive(false);
		g.AddComponent<RectTransform>();
		if (parent != null) g.transform.SetParent(parent, false);
		if (active) g.SetActive(true);
		return g;
	}

	/// <summary>
	/// The button stays inactive until both the Animator and the AnimatedButton are added, so the
	/// button's Awake and OnEnable find their Animator.
	/// </summary>
	static AnimatedButton Button(string name, Transform parent)
	{
		GameObject g = Ui(name, parent, false);
		g.AddComponent<Animator>();
		AnimatedButton b = g.AddComponent<AnimatedButton>();
		g.SetActive(true);
		return b;
	}

	/// <summary>
	/// Builds a graph with one root node whose ID is "root" and whose text is "text of " plus the
	/// id. Tests find the graph later through IsDialogueOpenOrQueued by that id.
	/// </summary>
	static NewDialogueGraphInfo Graph(string id)
	{
		var g = ScriptableObject.CreateInstance<NewDialogueGraphInfo>();
		g.name = id;
		g.dialogueGraphId = id;
		g.rootDialogueID = "root";
		var info = new NewDialogueInfo { ID = "root", dialogueText = "text of " + id };
		g.nodes.Add(new NewDialogueNode { isRoot = true, newDialogueInfo = info });
		return g;
	}

	/// <summary>
	/// Each int is a class index into the class list. The result is the shared Players list itself,
	/// so later changes to the party show up in it.
	/// </summary>
	static List<PlayerData> Party(params int[] classes)
	{
		PlayerManager.Instance.AssignPlayerClasses(new List<int>(classes));
		return PlayerManager.Players;
	}

	// The scene's wisp class asset (inspector data of the Graveyard scene).
	static PlayerClassData Wisp()
	{
		// The wisp gets the prefab of the first class asset, and reflection writes it into the hub
		// manager's private field, so players who join use this asset.
		var wisp = ScriptableObject.CreateInstance<PlayerClassData>();
		wisp.name = "WispPlayer";
		wisp.prefab = PlayerManager.Instance.playerClassDataList[0].prefab;
		Set(GraveyardManager.Instance, "wispClassData", wisp);
		return wisp;
	}

	// Class assets carry four palettes, as the shipped ones do.
	static void Palettes()
	{
		// Only empty palette arrays are replaced, and each new one holds four null entries.
		foreach (PlayerClassData c in PlayerManager.Instance.playerClassDataList)
			if (c.paletteSwaps.Length == 0) c.paletteSwaps = new PaletteSwap[4];
	}

	/// <summary>
	/// The path is plain concatenation: slot 3 gives SaveDataPath + gameSaveDataName + "3" +
	/// saveFileExtension. DeleteSave and GetPCSaveDetails in J12 take the name part without the
	/// extension.
	/// </summary>
	static string SlotFile(int slot) => SaveManager.SaveDataPath + SaveManager.gameSaveDataName + slot + SaveManager.saveFileExtension;

	static void WriteSlot(int slot, GameSaveData gsd)
	{
		// The folder is created first, because a fresh home may not have it yet.
		Directory.CreateDirectory(SaveManager.SaveDataPath);
		JSONParser.SaveJSON(SlotFile(slot), gsd);
	}

	// ---- J8 graveyard hub ----
	[Fact]
	public void J8_JoiningInTheGraveyardSpawnsAWispAtTheStart()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j8");
		PlayerClassData wisp = Wisp();
		// With the intro marked as shown, pressing E joins a wisp directly; the next test covers
		// the first join, where the flag is still 0.
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		Assert.True(ControllerManager.AllowNewPlayers);

		Press(KeyCode.E);

		PlayerData p = PlayerManager.GetPlayerInSlot(0);
		Assert.NotNull(p);
		Assert.Same(wisp, p.playerClassData);
		Assert.NotNull(p.controls);
		// The joined wisp takes its stats from the scene's wisp asset; the checks cover base speed
		// 4500, player number 1 (numbers start at 1), and a spawn within one unit of the hub's
		// start position.
		Assert.Equal(4500f, p.stats.baseSpeed);
		Assert.Equal(1, p.playerNumber);
		Assert.True(Vector2.Distance(GraveyardManager.Instance.startPosition.position, p.controls.transform.position) < 1f);
		Assert.Equal(1, PlayerManager.PlayerCount);
	}

	[Fact]
	public void J8_TheFirstJoinEverPlaysTheIntroWhoseDialogueShowsItsTextAndClosesOnConfirm()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j8intro");
		// The fresh home starts with no meta flags, so the first join counts as the first join
		// ever.
		Assert.Equal(0, EventFlagManager.GetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString()));

		// Only one frame runs after the key, which shows that the flag and the event queue start
		// at once, not after the intro plays.
		Press(KeyCode.E, 2, 1);

		Assert.Equal(1, EventFlagManager.GetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString()));
		// The flag is also written into the meta save data, not only into the live flag store.
		Assert.Equal(1, SaveManager.Instance.msd.metaEventFlags[MetaFlag.SUPERINTRO_SHOWN.ToString()]);
		Assert.True(EventManager.IsProcessingEvents);
		// Six seconds let the intro reach its dialogue and finish animating the text.
		RunSeconds(6f);
		DialoguePanel dp = UIManager.Instance.dialoguePanel;
		Assert.True(dp.gameObject.activeInHierarchy);
		Assert.Equal("Welcome, little wisp.", dp.descText.text);
		Assert.Equal("Roa", dp.titleText.text);

		Press(KeyCode.E, 2, 1);
		RunSeconds(6f);

		Assert.False(EventManager.IsProcessingEvents);
		Assert.Null(UIManager.Instance.OverlayPanel);
		Transform wisp = PlayerManager.GetPlayerInSlot(0).controls.transform;
		Vector3 before = wisp.position;
		// Holding W for 30 frames and seeing the wisp rise more than 0.5 units shows that control
		// returned once the intro closed.
		Press(KeyCode.W, 30, 1);
		Assert.True(wisp.position.y > before.y + 0.5f);
	}

	[Theory]
	[InlineData(1, 0, 0, 0)]
	[InlineData(2, 0, 0, 1)]
	[InlineData(3, 0, 0, 2)]
	[InlineData(3, 1, 0, 3)]
	[InlineData(3, 1, 1, 4)]
	public void J8_GameEndDialogueFollowsPlaythroughsAndAshurFlags(int playthroughs, int arenaOpen, int ashurDefeated, int expected)
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j8end");
		var dialogues = new List<NewDialogueGraphInfo>();
		// Five one-node graphs named roa0 to roa4 stand in the scripted slots, and the id that
		// gets queued shows which slot was chosen. Per the data: 1, 2 and 3 playthroughs pick 0, 1
		// and 2; an open arena with 3 playthroughs picks 3; and a defeated Ashur picks 4.
		for (int i = 0; i < 5; i++) dialogues.Add(Graph("roa" + i));
		Set(GraveyardManager.Instance, "roaScriptedDialogues", dialogues.ToArray());
		SaveManager.Instance.msd.playthroughsCompleted = playthroughs;
		EventFlagManager.SetMetaFlag(MetaFlag.ASHUR_ARENA_OPEN.ToString(), arenaOpen);
		EventFlagManager.SetMetaFlag(MetaFlag.ASHUR_DEFEATED.ToString(), ashurDefeated);

		GraveyardManager.Instance.ShowGameEndDialogue();

		for (int i = 0; i < 5; i++)
			Assert.Equal(i == expected, NewDialogueManager.IsDialogueOpenOrQueued("roa" + i));
		// From three playthroughs on, the arena flag ends up at 1 even if it was set to 0; below
		// three, it keeps whatever value the test gave it.
		Assert.Equal(playthroughs >= 3 ? 1 : arenaOpen, EventFlagManager.GetMetaFlag(MetaFlag.ASHUR_ARENA_OPEN.ToString()));
	}

	// ---- J9 title menu ----
	static readonly string[] TitleButtons = { "Load Game", "New Game", "Online", "Options", "Feedback", "Exit Game" };

	/// <summary>
	/// The static mode and the menu target are set before the title's start-up code runs. The root
	/// stays inactive until every field is wired, and then two frames let Start run. The button
	/// indices follow TitleButtons: 0 is Load, 1 is New, 2 Online, 3 Options, 4 Feedback, 5 Exit.
	/// </summary>
	static TitleManager BuildTitle(GameMode mode, GraveyardManager.GraveyardMenuTarget target)
	{
		GameManager.Instance.mode = mode;
		GraveyardManager.selectedMenuTarget = target;
		GameObject root = Ui("TitleManager", null, false);
		root.AddComponent<AudioBankManager>();
		TitleManager tm = root.AddComponent<TitleManager>();
		tm.titlePanel = Ui("TitlePanel", root.transform);
		tm.titlePanel.AddComponent<CanvasGroup>();
		tm.loadPanel = Ui("LoadPanel", root.transform, false);
		tm.devMode = Ui("DevMode", root.transform);
		tm.betaText = Ui("BetaText", root.transform);
		tm.betaMessage = Ui("BetaMessage", root.transform);
		tm.newGameButtonAnimator = tm.titlePanel.AddComponent<Animator>();
		tm.buttons = new List<AnimatedButton>();
		foreach (string n in TitleButtons) tm.buttons.Add(Button(n, tm.titlePanel.transform));
		GameObject csp = Ui("ClassSelectPanel", root.transform, false);
		tm.csp = csp.AddComponent<ClassSelectPanel>();
		root.SetActive(true);
		Engine.RunFrames(2);
		return tm;
	}

	[Fact]
	public void J9_TheMenuChosenInTheGraveyardIsPressedAtOnce()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j9");
		TitleManager tm = BuildTitle(GameMode.Release, GraveyardManager.GraveyardMenuTarget.LoadGame);

		// When the hub chose Load Game, the title panel is hidden, the load panel is already open,
		// and only menu input is allowed.
		Assert.False(tm.titlePanel.activeSelf);
		Assert.True(tm.loadPanel.activeSelf);
		Assert.Equal(InputAccess.OnlyMenu, PlayerManager.GetGlobalInputAccess());
	}

	[Theory]
	[InlineData(GameMode.Demo, false, false)]
	[InlineData(GameMode.Release, true, false)]
	[InlineData(GameMode.Development, true, true)]
	public void J9_DemoHidesTheFullGameButtonsAndOnlyDevelopmentShowsDevMode(GameMode mode, bool fullButtons, bool dev)
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j9mode");
		TitleManager tm = BuildTitle(mode, GraveyardManager.GraveyardMenuTarget.LoadGame);

		// Indices 0, 2, 3 and 4 are Load, Online, Options and Feedback, and they show only in the
		// full game. New Game shows in every mode. Exit Game is not checked here.
		foreach (int i in new[] { 0, 2, 3, 4 }) Assert.Equal(fullButtons, tm.buttons[i].gameObject.activeSelf);
		Assert.True(tm.buttons[1].gameObject.activeSelf);
		Assert.Equal(fullButtons, tm.betaText.activeSelf);
		Assert.Equal(dev, tm.devMode.activeSelf);
	}

	[Fact]
	public void J9_NewGameWithAllSlotsFullOpensTheLoadPanel_ExitGameQuits()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j9full");
		// Every slot up to MAX_SAVES gets a file, so choosing New Game opens the load panel
		// instead of character select.
		for (int i = 1; i <= SaveManager.MAX_SAVES; i++) WriteSlot(i, new GameSaveData());
		TitleManager tm = BuildTitle(GameMode.Release, GraveyardManager.GraveyardMenuTarget.NewGame);

		Assert.True(SaveManager.SaveSlotsFull);
		Assert.True(tm.loadPanel.activeSelf);
		Assert.False(tm.csp.gameObject.activeSelf);

		// The hover comes first, as it would with a mouse, and then button 5, Exit Game, is
		// clicked; the test expects a quit request.
		tm.OnMouseButtonHover(tm.buttons[5]);
		tm.OnMouseClick(tm.buttons[5]);
		Assert.True(Application.quitRequested);
	}

	// ---- J10 character select ----
	[Fact]
	public void J10_NameFieldStripsMarkupCharacters()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j10");
		GameObject g = Ui("Selector", null, false);
		ClassSelector cs = g.AddComponent<ClassSelector>();
		cs.playerName = Ui("Name", g.transform).AddComponent<InputField>();
		cs.sections = new[] { Ui("S0", g.transform), Ui("S1", g.transform) };
		g.SetActive(true);
		// In C# this literal is Ro/a\%<b>. Cleaning the name removes /, \, %, < and >, which
		// leaves "Roab".
		cs.playerName.text = "Ro/a\\%<b>";

		cs.OnNameEntered(cs.playerName.text);

		Assert.Equal("Roab", cs.playerName.text);
	}

	[Fact]
	public void J10_ASecondBlockedNameNoticeStaysItsFullTwoSeconds()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j10block");
		GameObject g = Ui("ClassSelectPanel", null, false);
		ClassSelectPanel csp = g.AddComponent<ClassSelectPanel>();
		// With no selectors, only the blocked-name logic runs. The TextAsset is split at newlines,
		// and each name becomes a dictionary key.
		csp.classSelectors = new ClassSelector[0];
		csp.blockedNamesText = new TextAsset("Badname\nOther");
		csp.infoPanel = Ui("Info", g.transform, false);
		csp.infoPanel.AddComponent<Canvas>();
		g.SetActive(true);
		Engine.RunFrames(2);
		Assert.True(csp.blockedNames.ContainsKey("Badname"));

		// The notice is shown at 0 s and again at 1.5 s. At 2.5 s it is still visible, although
		// the first notice alone would have ended at 2.0. At 3.7 s it is hidden, after the second
		// notice's 3.5 s end.
		csp.ShowBlockedNameError();
		RunSeconds(1.5f);
		csp.ShowBlockedNameError();
		RunSeconds(1f);
		Assert.True(csp.infoPanel.activeSelf);
		RunSeconds(1.2f);
		Assert.False(csp.infoPanel.activeSelf);
	}

	// ---- J11 home-town vote ----
	[Fact]
	public void J11_TheVoteGreysTheLockedTowns_ATieGoesTheLeadersWay_AndStartsTheRunInItsIntroLevel()
	{
		// The booted hub: the wisp walks up to New Game; in the title's class select both keyboard players join and confirm, and
		// after the countdown the home-town vote opens.
		UnityEngine.Engine.Reset();
		// The keys must come in this order. E joins the wisp, W held for 25 frames walks it to New
		// Game, and E with 120 frames after opens the menu. Then E and Return join two keyboard
		// players in class select, and the loop confirms their choices.
		BootToGraveyard("j11");
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		Press(KeyCode.E);
		Input.SetKey(KeyCode.W, true);
		Engine.RunFrames(25);
		Input.SetKey(KeyCode.W, false);
		Press(KeyCode.E, 2, 120);
		Press(KeyCode.E);
		Press(KeyCode.Return);
		for (int i = 0; i < 4; i++) { Press(KeyCode.E); Press(KeyCode.Return); }
		// Until gives the countdown up to 300 steps to open the home-town vote.
		Until(() => UnityEngine.Object.FindObjectOfType<HomeSelectionPanel>() != null, 300);
		HomeSelectionPanel hsp = UnityEngine.Object.FindObjectOfType<HomeSelectionPanel>();
		HomeTownButton snow = hsp.hometownButtons.Find(b => b.homeTown == HomeTown.HomeSnow);
		Assert.False(snow.unlocked);
		Assert.False(snow.GetComponent<AnimatedButton>().enabled);
		// A locked town shows the localized "Locked" text, and its button is disabled.
		Assert.Equal(I2.Loc.ScriptLocalization.Get("Title/Locked", false), snow.villageName.text);
		RunSeconds(1f);

		// S moves the first player's choice down. E locks in Mountain for the leader and Return
		// locks in Desert for the second player. The 1–1 tie goes to the leader's Mountain, which
		// sets its event flag and loads MountainIntro in save slot 1.
		Press(KeyCode.S);
		Press(KeyCode.E);  // the leader: Mountain
		Press(KeyCode.Return);  // the second player: Desert

		Assert.Equal(HomeTown.HomeMountain, PlayerManager.Instance.partyData.homeTown);
		Assert.Equal(1, EventFlagManager.GetEventFlag(HomeTown.HomeMountain.ToString()));
		Until(() => GameManager.levelToLoad == "MountainIntro", 900);
		Assert.True(GameManager.Instance.hasGameStarted);
		Assert.Equal(1, SaveManager.Instance.currentSaveSlot);
		Assert.Equal(0, CampManager.campedTimes);
	}

	// ---- J12 save slots ----
	[Fact]
	public void J12_SaveThenLoadRoundTripsTheRun()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j12trip");
		// Classes 2 and 3 are the Druid and the Witch, as the assert on the loaded party shows.
		Palettes();
		Party(2, 3);
		PlayerManager.GetPlayerInSlot(0).playerName = "Ash";
		PlayerManager.Instance.partyData.homeTown = HomeTown.HomeForest;
		// The world map's location assets (inspector data of the map panel): the party's home town.
		var town = ScriptableObject.CreateInstance<LocationInfo>();
		town.locationType = WorldMapLocationType.city;
		town.locationName = "DesertTown";
		WorldMapManager.instance.cityLocations.Add(town);
		WorldMapManager.instance.seed = 1234;
		// The map is generated asynchronously, so the loop steps the engine up to 600 times until
		// it reports completion; the seed 1234 must come back through the save.
		WorldMapManager.instance.GenerateWorldMapAsync();
		for (int i = 0; i < 600 && !WorldMapManager.instance.mapHasGenerated; i++) Engine.Step();
		Assert.True(WorldMapManager.instance.mapHasGenerated);
		// As the J17 asserts show, one half-day after Reset is date 1 in the day, which the load
		// must restore.
		CalendarLogic.Reset();
		CalendarLogic.IncreaseTimeOfDay();
		EventFlagManager.SetEventFlag("met_roa", 5);
		SaveManager.Instance.currentSaveSlot = 4;

		SaveManager.SaveGameData();
		Assert.True(File.Exists(SlotFile(4)));
		// Every saved value is scrambled before loading: the calendar, the flag, the party, the
		// home town and the slot number. Each assert below can then pass only if LoadGameData
		// restored that value.
		CalendarLogic.Reset();
		EventFlagManager.SetEventFlag("met_roa", 0);
		PlayerManager.ClearPlayerData();
		PlayerManager.Instance.partyData.homeTown = HomeTown.HomeDesert;
		SaveManager.Instance.currentSaveSlot = 1;
		SaveManager.LoadGameData(4);

		Assert.Equal(4, SaveManager.Instance.currentSaveSlot);
		Assert.True(GameManager.Instance.hasGameStarted);
		Assert.Equal(HomeTown.HomeForest, PlayerManager.Instance.partyData.homeTown);
		Assert.Equal(1, CalendarLogic.GetCurrentDateIndex());
		Assert.Equal(TimeOfDay.Day, CalendarLogic.timeOfDay);
		Assert.Equal(5, EventFlagManager.GetEventFlag("met_roa"));
		Assert.Equal(new[] { PlayerClass.Druid, PlayerClass.Witch }, PlayerManager.Players.ConvertAll(p => p.playerClass));
		Assert.Equal("Ash", PlayerManager.GetPlayerInSlot(0).playerName);
		Assert.Equal(1234, SaveManager.Instance.gsd.worldMapSeed);
	}

	[Theory]
	[InlineData(new[] { 1, 2, 4 }, 3, false)]
	[InlineData(new[] { 1, 2, 3, 4, 5 }, 1, true)]
	public void J12_NewRunsTakeTheFirstFreeSlot(int[] used, int expectedSlot, bool full)
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j12slots");
		// Slots 1, 2 and 4 are used, so the first free slot is 3. All five used means full, and
		// the index falls back to 1. Slot 9 beforehand proves that UpdateSaveIndex sets the value.
		foreach (int s in used) WriteSlot(s, new GameSaveData());
		SaveManager.Instance.currentSaveSlot = 9;

		SaveManager.UpdateSaveIndex();

		Assert.Equal(expectedSlot, SaveManager.Instance.currentSaveSlot);
		Assert.Equal(used.Length, SaveManager.SaveCount);
		Assert.Equal(full, SaveManager.SaveSlotsFull);
	}

	[Fact]
	public void J12_DeletingASlotFreesIt_MissingSlotsLoadNothing()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j12del");
		WriteSlot(3, new GameSaveData { currentDateIndex = 4 });
		CalendarLogic.Reset();

		// DeleteSave takes the name without the extension. Loading the missing slot afterwards
		// leaves the calendar at date 0 and the game not started.
		SaveManager.DeleteSave(SaveManager.gameSaveDataName + 3);
		SaveManager.LoadGameData(3);

		Assert.False(File.Exists(SlotFile(3)));
		Assert.Equal(0, SaveManager.SaveCount);
		Assert.Null(SaveManager.GetPCSaveDetails(SaveManager.gameSaveDataName + 3));
		Assert.Equal(0, CalendarLogic.GetCurrentDateIndex());
		Assert.False(GameManager.Instance.hasGameStarted);
	}

	// ---- J13 flags and meta progress ----
	[Fact]
	public void J13_MetaFlagsSurviveARestartThroughTheMetaSave()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j13");
		EventFlagManager.SetMetaFlag(MetaFlag.CHAR_SUNCULTIST.ToString(), 1);
		// Setting a meta flag also writes it into the current run's playthrough unlocks.
		Assert.Equal(1, SaveManager.Instance.gsd.playthroughUnlocks.metaEventFlags[MetaFlag.CHAR_SUNCULTIST.ToString()]);
		SaveManager.SaveMetaData();
		PlayerPrefs.Save(); // as quitting does
		// The home path is read from HOME before the reset, so that the restart can point the host
		// back at the same files.
		string home = Environment.GetEnvironmentVariable("HOME");

		Engine.Reset();
		// Unlike BootToGraveyard, this boot keeps the prefs and the meta save on disk, so only
		// what was saved can survive.
		PlayerHost.Host.Prepare(Path.GetDirectoryName(home));
		PlayerHost.Boot.Start();
		for (int i = 0; i < 1500 && GraveyardManager.Instance == null; i++) Engine.Step();
		Engine.RunFrames(60);

		Assert.Equal(1, EventFlagManager.GetMetaFlag(MetaFlag.CHAR_SUNCULTIST.ToString()));
		// The Sun Cultist flag makes class index 4 available, while index 5 stays locked.
		Assert.True(PlayerManager.Instance.playerClassDataList[4].isAvailable);
		Assert.False(PlayerManager.Instance.playerClassDataList[5].isAvailable);
	}

	[Fact]
	public void J13_DemoModeDoesNotReadTheMetaSave()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j13demo", GameMode.Demo, () =>
		{
			// The meta save is written before Start, so a Release boot would find it; in Demo both
			// values stay at 0.
			var msd = new MetaSaveData();
			msd.metaEventFlags[MetaFlag.CHAR_SONGWEAVER.ToString()] = 1;
			msd.playthroughsCompleted = 3;
			Directory.CreateDirectory(SaveManager.SaveDataPath);
			JSONParser.SaveJSON(SaveManager.SaveDataPath + SaveManager.metaSaveDataName + SaveManager.saveFileExtension, msd);
		});

		Assert.Equal(0, SaveManager.Instance.msd.playthroughsCompleted);
		Assert.Equal(0, EventFlagManager.GetMetaFlag(MetaFlag.CHAR_SONGWEAVER.ToString()));
	}

	[Theory]
	[InlineData(0, false, new string[0])]
	[InlineData(1, true, new[] { "BIOME_RIVER", "HOME_RIVER_VILLAGE" })]
	[InlineData(2, false, new[] { "BIOME_RIVER", "HOME_RIVER_VILLAGE", "BIOME_SNOW", "HOME_SNOW_VILLAGE" })]
	[InlineData(2, true, new[] { "BIOME_RIVER", "HOME_RIVER_VILLAGE", "BIOME_SNOW", "HOME_SNOW_VILLAGE", "CHAR_SNOWDANCER" })]
	public void J13_PlaythroughsUnlockRiverThenSnowAndTheSnowdancer(int playthroughs, bool bothClasses, string[] expected)
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j13auto");
		// The whole meta save is replaced, so only these flags feed the unlock rules. One
		// playthrough unlocks the river biome and its home. Two also unlock the snow biome and its
		// home. The Snowdancer needs two playthroughs and both the Songweaver and Sun Cultist
		// flags.
		MetaSaveData msd = SaveManager.Instance.msd = new MetaSaveData { playthroughsCompleted = playthroughs };
		msd.metaEventFlags["CHAR_SONGWEAVER"] = 1;
		msd.metaEventFlags["CHAR_SUNCULTIST"] = bothClasses ? 1 : 0;

		SaveManager.Instance.ManageAutomaticUnlocks();

		foreach (string f in new[] { "BIOME_RIVER", "HOME_RIVER_VILLAGE", "BIOME_SNOW", "HOME_SNOW_VILLAGE", "CHAR_SNOWDANCER" })
			Assert.Equal(Array.IndexOf(expected, f) >= 0, msd.metaEventFlags.ContainsKey(f) && msd.metaEventFlags[f] == 1);
	}

	[Fact]
	public void J13_EventFlagsSetAddAndResetToTheGlobalDefaults()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j13flags");
		var log = new List<string>();
		Application.logMessageReceived += (text, stack, type) => log.Add(text);

		// ModifyEventFlag adds to the stored value (2 + 3 = 5), and it starts a missing flag from
		// 0, which gives -1.
		EventFlagManager.SetEventFlag("bridge_burned", 2);
		EventFlagManager.ModifyEventFlag("bridge_burned", 3);
		EventFlagManager.ModifyEventFlag("new_flag", -1);

		Assert.Equal(5, EventFlagManager.GetEventFlag("bridge_burned"));
		Assert.Equal(-1, EventFlagManager.GetEventFlag("new_flag"));
		// The log line has two spaces before "value".
		Assert.Contains("key: bridge_burned  value: 5", log);
		// After the delete, the cleared flag and a flag never set both read as 0.
		EventFlagManager.DeleteEventFlags();
		Assert.Equal(0, EventFlagManager.GetEventFlag("bridge_burned"));
		Assert.Equal(0, EventFlagManager.GetEventFlag("unknown"));
	}

	// ---- J14 event sequences ----
	class StepLog : MonoBehaviour
	{
		/// <summary>
		/// The event steps reach this list through SendMessage with the method name OnStep.
		/// </summary>
		public List<int> steps = new List<int>();
		void OnStep(int n) { steps.Add(n); }
	}

	/// <summary>
	/// Each step calls OnStep on the target with the step number. By default it ends Immediate, so
	/// consecutive steps can all run without waiting.
	/// </summary>
	static EventData Step(Transform target, int n, EventEndTrigger end = EventEndTrigger.Immediate) =>
		new EventData(EventDataType.SendMessage, end) { eventTarget = target, methodName = "OnStep", stepNumber = n };

	[Fact]
	public void J14_AnEventTriggerPlaysTheLocalEventsInOrder()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j14");
		StepLog log = new GameObject("Target").AddComponent<StepLog>();
		var lemObj = new GameObject("LocalEvents");
		LocalEventManager lem = lemObj.AddComponent<LocalEventManager>();
		lem.events = new List<EventData> { Step(log.transform, 1), Step(log.transform, 2), Step(log.transform, 3) };
		var trig = new GameObject("Trigger");
		// The trigger collider feeds the LocalEventManager listed as a listener. With triggerAll
		// set, all its events play; with triggerOnlyOnce set, the trigger deactivates after one
		// use.
		trig.AddComponent<BoxCollider2D>().isTrigger = true;
		EventTrigger et = trig.AddComponent<EventTrigger>();
		et.listeners.Add(lemObj);
		et.triggerAll = true;
		et.triggerOnlyOnce = true;
		// The walker is on the Player layer and starts away from the trigger at (50, 50). Its
		// kinematic Rigidbody2D is needed for the 2D trigger contact to register.
		var walker = new GameObject("Walker") { layer = LayerMask.NameToLayer("Player") };
		walker.transform.position = new Vector3(50f, 50f);
		walker.AddComponent<CircleCollider2D>();
		walker.AddComponent<Rigidbody2D>().isKinematic = true;
		Engine.RunFrames(2);

		// Moving the walker onto the trigger and then running ten frames plays steps 1, 2 and 3 in
		// list order.
		walker.transform.position = trig.transform.position;
		Engine.RunFrames(10);

		Assert.Equal(new[] { 1, 2, 3 }, log.steps);
		Assert.False(trig.activeSelf);
		Assert.False(EventManager.IsProcessingEvents);
	}

	[Fact]
	public void J14_StepsWaitForTheirTimeOrTheirFinishEvent_WorldMapGoesLast()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j14wait");
		StepLog log = new GameObject("Target").AddComponent<StepLog>();
		// WorldMap is queued first, yet the assert below finds it at the end, so adding events
		// keeps it last. Step 6 is inserted at index 0 and therefore runs before everything else.
		EventManager.AddEvent(new EventData(EventDataType.WorldMap, EventEndTrigger.WaitForFinishEvent));
		EventManager.AddEvent(new EventData(EventDataType.Choice, EventEndTrigger.WaitSetTime) { waitTime = 1f });
		EventManager.AddEvent(new EventData(EventDataType.Choice, EventEndTrigger.WaitForFinishEvent));
		EventManager.AddEvent(Step(log.transform, 7));
		EventManager.AddEvent(Step(log.transform, 6), 0);
		Assert.Equal(EventDataType.WorldMap, EventManager.Instance.events[EventManager.Instance.events.Count - 1].eventDataType);

		// After three frames only step 6 has run, and the queue is held by the 1 s timed choice.
		Engine.RunFrames(3);
		Assert.Equal(new[] { 6 }, log.steps);
		Assert.Equal(EventEndTrigger.WaitSetTime, EventManager.Instance.CurrentEvent.eventEndTrigger);
		RunSeconds(1.1f);
		Assert.Equal(EventEndTrigger.WaitForFinishEvent, EventManager.Instance.CurrentEvent.eventEndTrigger);
		// Finishing a Message does not end the Choice that is waiting for its finish event; only
		// the matching Choice type releases it and lets step 7 run.
		EventManager.OnNormalEventFinished(EventDataType.Message);
		Engine.RunFrames(5);
		Assert.Equal(EventDataType.Choice, EventManager.Instance.CurrentEvent.eventDataType);
		Assert.Equal(new[] { 6 }, log.steps);
		EventManager.OnNormalEventFinished(EventDataType.Choice);
		Engine.RunFrames(1);

		Assert.Equal(new[] { 6, 7 }, log.steps);
		Assert.Equal(EventDataType.WorldMap, Assert.Single(EventManager.Instance.events).eventDataType);
	}

	// ---- J15 graph dialogues ----
	static NewDialogueResponse Response(string verb, string link = null)
	{
		// Without a link, the response exits the dialogue and its local node ID is the verb. With
		// a link, it becomes an Internal link to that node.
		return new NewDialogueResponse { verb = verb, localLinkedNodeID = link ?? verb, nodeLinkType = link == null ? NodeLinkType.ExitDialogue : NodeLinkType.Internal,
			conditionsList = new List<MHCondition>(), responseVerbToReplace = "" };
	}

	[Fact]
	public void J15_ATiedTeamVoteByKeysGoesTheLeadersWayAndCountsTheDissent()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j15");
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		// E and Return join two keyboard wisps, which become the two voters.
		Press(KeyCode.E);
		Press(KeyCode.Return);
		List<PlayerData> party = PlayerManager.Players;
		Assert.Equal(2, party.Count);
		// Player two's charisma is raised by 5.
		party[1].stats.charisma += 5;
		NewDialogueGraphInfo g = Graph("vote");
		NewDialogueResponse help = Response("Help"), leave = Response("Leave");
		leave.adjustTrait = ScriptableObject.CreateInstance<TraitData>();
		leave.adjustTrait.id = leave.adjustTrait.spriteName = "kind";
		// A sprite is registered under the trait's sprite name "kind".
		ResourceLoader.Instance.traitSprites["kind"] = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
		leave.adjustTraitAmount = 2;
		g.nodes[0].newDialogueInfo.responseList = new List<NewDialogueResponse> { help, leave };
		NewDialogueManager.InitializeDialogue(g, null, false);
		RunSeconds(5f);

		// Player one (E) picks Help. Player two moves down and picks Leave with Return, which
		// makes a 1–1 tie. Per the asserts, Leave wins, player one is counted as voting against
		// the majority, and only player two gains the "kind" trait from Leave.
		Press(KeyCode.E);
		Press(KeyCode.DownArrow);
		Press(KeyCode.Return);
		RunSeconds(3f);

		Assert.Equal(1, party[0].trackingInfo.votesAgainstMajority);
		Assert.Equal(0, party[1].trackingInfo.votesAgainstMajority);
		Assert.False(party[0].CheckTraitCondition("kind"));
		Assert.True(party[1].CheckTraitCondition("kind"));
		Assert.False(NewDialogueManager.IsDialogueOpenOrQueued("vote"));
	}

	[Fact]
	public void J15_ResponsesAreFilteredByConditionsReplacedByVerbAndCappedAtThree()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j15resp");
		EventFlagManager.SetEventFlag("knows_roa", 1);
		var info = new NewDialogueInfo();
		info.responseList.Clear();
		NewDialogueResponse talk = Response("Talk"), fight = Response("Fight"), hidden = Response("Hidden"), greet = Response("Greet"),
			leave = Response("Leave"), extra = Response("Extra");
		// Hidden requires knows_roa compared with 0, which the stored 1 fails. Greet's own
		// condition holds, so it takes Talk's place.
		hidden.conditionsList.Add(new MHCondition { conditionType = ResponseConditionType.FlagSet, flagName = "knows_roa", flagValue = 0 });
		greet.replacesOtherResponse = true;
		greet.responseVerbToReplace = "Talk";
		greet.conditionsList.Add(new MHCondition { conditionType = ResponseConditionType.FlagSet, flagName = "knows_roa", flagValue = 1 });
		info.responseList.AddRange(new[] { talk, fight, hidden, greet, leave, extra });

		List<NewDialogueResponse> shown = info.GetCurrentResponseList(null, null, null);

		// The six responses leave Greet, Fight, Leave and Extra after filtering, and the cap of
		// three drops Extra. Greet's responseID is "3", its index in the list.
		Assert.Equal(new[] { "Greet", "Fight", "Leave" }, shown.ConvertAll(r => r.verb));
		Assert.Equal("3", greet.responseID);
	}

	[Theory]
	[InlineData(FlagCheckTypes.Exactly, 2, 2, true)]
	[InlineData(FlagCheckTypes.LessThan, 3, 3, false)]
	[InlineData(FlagCheckTypes.GreaterThan, 4, 3, true)]
	[InlineData(FlagCheckTypes.EqualOrLessThan, 3, 3, true)]
	[InlineData(FlagCheckTypes.EqualOrGreatThan, 2, 3, false)]
	[InlineData(FlagCheckTypes.LessThan, null, 1, true)]
	public void J15_FlagConditionsCompareTheStoredValue(FlagCheckTypes check, int? stored, int value, bool met)
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j15flag");
		// Per the data: 2 exactly 2 passes, 3 < 3 fails, 4 > 3 passes, 3 ≤ 3 passes, 2 ≥ 3 fails.
		// A missing flag reads 0, so 0 < 1 passes.
		if (stored.HasValue) EventFlagManager.SetEventFlag("river_flag", stored.Value);
		var c = new MHCondition { conditionType = ResponseConditionType.FlagSet, flagName = "river_flag", flagCheckType = check, flagValue = value };
		var date = new MHCondition { conditionType = ResponseConditionType.CalendarDate, flagCheckType = check, statAmount = value };
		// The date condition compares the current date with statAmount in the same way, using the
		// same stored value.
		CalendarLogic.instance.currentDateIndex = stored ?? 0;

		Assert.Equal(met, c.ConditionMet(null));
		Assert.Equal(met, date.ConditionMet(null));
		// The added time-of-day condition always matches the current time, so the combined result
		// equals the flag condition alone.
		Assert.Equal(met, MHCondition.AllConditionsMet(new List<MHCondition> { c, new MHCondition { conditionType = ResponseConditionType.TimeOfDay, timeOfDay = CalendarLogic.timeOfDay } }));
	}

	[Fact]
	public void J15_PlayerNumberFlagsAndMetaFlagsAndHeroChecks()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j15more");
		List<PlayerData> party = Party(0, 1);
		EventFlagManager.SetEventFlag("chosen_one", 2);
		// With checkPlayerNumber, the flag value is compared with the player's number, so 2
		// matches only party[1], since numbers start at 1.
		var chosen = new MHCondition { conditionType = ResponseConditionType.FlagSet, flagName = "chosen_one", checkPlayerNumber = true };
		var meta = new MHCondition { conditionType = ResponseConditionType.MetaFlagSet, metaFlag = MetaFlag.TALK_TO_SPIRITS };
		var notMeta = new MHCondition { conditionType = ResponseConditionType.MetaFlagSet, metaFlag = MetaFlag.TALK_TO_SPIRITS, metaFlagSet = false };
		var hero = new MHCondition { conditionType = ResponseConditionType.CheckPrevBiomeHeroClass, biome = HomeTown.HomeRiver, playerClass = PlayerClass.Witch };
		// Classes 0 and 1 contain no Witch, so the NoneInParty check holds.
		var witchInParty = new MHCondition { conditionType = ResponseConditionType.CheckClass, checkTarget = ActionTarget.NoneInParty, playerClass = PlayerClass.Witch };

		Assert.False(chosen.ConditionMet(party[0]));
		Assert.True(chosen.ConditionMet(party[1]));
		Assert.False(meta.ConditionMet(null));
		Assert.True(notMeta.ConditionMet(null));
		Assert.False(hero.ConditionMet(null));
		Assert.True(witchInParty.ConditionMet(null));
		EventFlagManager.SetMetaFlag(MetaFlag.TALK_TO_SPIRITS.ToString(), 1);
		// The river hero memorial now records a Witch, which the hero check for the river biome
		// reads.
		SaveManager.Instance.msd.riverHeroMemorialData = new MetaSaveData.ConstellationData { playerClass = PlayerClass.Witch };
		Assert.True(meta.ConditionMet(null));
		Assert.False(notMeta.ConditionMet(null));
		Assert.True(hero.ConditionMet(null));
	}

	// ---- J16 legacy dialogues ----
	static DialogueNPC LegacyNpc(PlayerData pd)
	{
		GameObject g = new GameObject("OldNpc");
		g.SetActive(false);
		// The NPC stays inactive until its data and player are assigned, so its start-up code sees
		// them.
		DialogueNPC npc = g.AddComponent<DialogueNPC>();
		npc.npcData = new NPCData { npcName = "Elder", moods = new List<NPCMoodPair>(), dialogueConditions = new List<DialogueCondition>() };
		npc.pData = pd;
		g.SetActive(true);
		return npc;
	}

	[Fact]
	public void J16_ALegacyDialogueQueuesItsStepsAndAppliesTheFirstNode()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j16");
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		Press(KeyCode.E);  // joins by keyboard, so E answers the dialogue
		List<PlayerData> party = PlayerManager.Players;
		DialogueNPC npc = LegacyNpc(party[0]);
		// A '<' that opens no tag, mid-line and among the last two characters.
		string json = "{\"firstNode\":{\"description\":\"Welcome. I <3 you <3\",\"eventFlagKey\":\"met_elder\",\"eventFlagValue\":1,\"choices\":[]}}";
		new GameObject("DialogueManager").AddComponent<DialogueManager>();

		// The first node carries "<3" twice, once mid-line and once in the last two characters. It
		// also sets met_elder to 1. Starting the dialogue queues a Dialogue step followed by a
		// Camera step.
		DialogueManager.InitializeDialogue(json, npc, 1);

		List<EventDataType> queued = EventManager.Instance.events.ConvertAll(e => e.eventDataType);
		Assert.Equal(new[] { EventDataType.Dialogue, EventDataType.Camera }, queued);
		Engine.RunFrames(3);
		Assert.Equal(1, EventFlagManager.GetEventFlag("met_elder"));
		// Timed, so a text animation that never yields fails the test instead of hanging it.
		Assert.True(System.Threading.Tasks.Task.Run(() => RunSeconds(3f)).Wait(30000));
		// The text must be shown unchanged, with neither "<3" treated as a tag.
		Assert.Equal("Welcome. I <3 you <3", UIManager.Instance.dialoguePanel.descText.text);
		Press(KeyCode.E, 2, 1);
		RunSeconds(3f);
		Assert.Null(UIManager.Instance.OverlayPanel);
	}

	[Fact]
	public void J16_AModTraitFileBeatsTheShippedOne()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j16mod");
		List<PlayerData> party = Party(0);
		DialogueNPC npc = LegacyNpc(party[0]);
		DialogueManager dm = new GameObject("DialogueManager").AddComponent<DialogueManager>();
		// Reflection fills the manager's private npc and player fields, because ApplyTrait is
		// static and acts on that state.
		Set(dm, "npc", npc);
		dm.npcData = npc.npcData;
		Set(dm, "pData", party[0]);
		string traits = Path.Combine(Application.dataPath, "ModData", "Traits");
		Directory.CreateDirectory(traits);
		File.WriteAllText(Path.Combine(traits, "brave.txt"), "{\"id\":\"brave\",\"flourish\":\"\"}");

		DialogueManager.ApplyTrait(new DialogueNode { resultTraitID = "brave" });

		Assert.True(party[0].CheckTraitCondition("brave"));
	}

	// ---- J17 calendar ----
	static void Advance(int halfDays) { for (int i = 0; i < halfDays; i++) CalendarLogic.IncreaseTimeOfDay(); }

	[Fact]
	public void J17_TheSecondMorningBringsTheDay2Message()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j17");
		Party(0);
		CalendarLogic.instance.day2Message_NoCultist = Graph("day2_plain");
		CalendarLogic.instance.day2Message_SunCultist = Graph("day2_cult");
		CalendarLogic.Reset();

		// Advance calls IncreaseTimeOfDay once per half-day. Two half-days after Reset give date 1
		// at night, and the third gives date 2 in the day, which is when the plain day-2 message
		// queues and the cultist one does not.
		Advance(2);
		Assert.Equal(1, CalendarLogic.GetCurrentDateIndex());
		Assert.Equal(TimeOfDay.Night, CalendarLogic.timeOfDay);
		Assert.False(NewDialogueManager.IsDialogueOpenOrQueued("day2_plain"));
		Advance(1);

		Assert.Equal(2, CalendarLogic.GetCurrentDateIndex());
		Assert.Equal(TimeOfDay.Day, CalendarLogic.timeOfDay);
		Assert.True(NewDialogueManager.IsDialogueOpenOrQueued("day2_plain"));
		Assert.False(NewDialogueManager.IsDialogueOpenOrQueued("day2_cult"));
	}

	[Fact]
	public void J17_TheFifthMorningIsTheFinalDayAndTheDateStopsThere()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j17final");
		CalendarLogic.Reset();
		// Date 4 at night is not yet the final day.
		CalendarLogic.instance.currentDateIndex = 4;
		CalendarLogic.timeOfDay = TimeOfDay.Night;
		CalendarLogic.CheckForFinalDay();
		Assert.False(GameManager.Instance.endGameOnDeath);

		// Index 7 in the day reads back as 5, so the date stops at 5. Five days make 10 half-days,
		// and the final-day check then ends the game on death.
		CalendarLogic.instance.currentDateIndex = 7;
		CalendarLogic.timeOfDay = TimeOfDay.Day;
		Assert.Equal(5, CalendarLogic.GetCurrentDateIndex());
		CalendarLogic.CheckForFinalDay();

		Assert.True(GameManager.Instance.endGameOnDeath);
		Assert.Equal(10, CalendarLogic.GetCurrentHalfDays());
	}

	[Fact]
	public void J17_LongTermBuffsRunOutWithTheirHalfDaysUnlessPermanent()
	{
		UnityEngine.Engine.Reset();
		BootToGraveyard("j17buff");
		PlayerData pd = Party(0)[0];
		CalendarLogic.Reset();
		var data = ScriptableObject.CreateInstance<BuffData>();
		data.duration = 2;
		var meal = new LongTermBuffEffect(data, true);
		// The blessing is built with the four-argument constructor on its own copy of the data,
		// and its last flag is the one the test treats as permanent.
		var blessing = new LongTermBuffEffect(UnityEngine.Object.Instantiate(data), CalendarLogic.GetCurrentHalfDays(), false, true);  // another buff
		pd.AddLongTermBuff(meal);
		pd.AddLongTermBuff(blessing);

		// Duration 2 means the meal survives one half-day and is gone after the second, while the
		// blessing stays.
		Advance(1);
		Assert.Contains(meal, pd.longTermBuffs);
		Advance(1);

		Assert.DoesNotContain(meal, pd.longTermBuffs);
		Assert.Contains(blessing, pd.longTermBuffs);
	}

	[Fact]
	public void J17_TheDayBannerWaitsForEveryPlayerEachDay()
	{
		// The booted hub's canvas holds the calendar and its banner; two wisps joined, by E and by Return.
		UnityEngine.Engine.Reset();
		BootToGraveyard("j17banner");
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		// E and Return join two wisps, and the banner needs one confirmation from each.
		Press(KeyCode.E);
		Press(KeyCode.Return);
		DayChangePanel panel = UICalendarManager.instance.dayChangePanel;
		CalendarLogic.Reset();
		Advance(1);

		// One half-day after Reset is the first morning. After E the banner is still the overlay;
		// it closes only after Return, the second player's key.
		UICalendarManager.UpdateCalendarUI();  // as the world map opens in the first morning
		Press(KeyCode.E);
		Assert.Same(panel, UIManager.Instance.OverlayPanel);
		Press(KeyCode.Return);
		Until(() => !panel.gameObject.activeSelf, 60);
		Assert.Null(UIManager.Instance.OverlayPanel);

		// On date 5 the banner shows the localized final-day title, and its Animator's Day
		// parameter is set to 5.
		CalendarLogic.instance.currentDateIndex = 5;
		UICalendarManager.UpdateCalendarUI();
		Press(KeyCode.E);

		Assert.Same(panel, UIManager.Instance.OverlayPanel);
		Assert.Equal(I2.Loc.ScriptLocalization.Get("WorldMap/FinalDay"), Get<Text>(panel, "titleText").text);
		Assert.Equal(5, panel.GetComponent<Animator>().GetInteger("Day"));
	}
}

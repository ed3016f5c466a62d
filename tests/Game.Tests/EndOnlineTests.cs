/*
 * xUnit tests that drive end-of-run, shop, online and tool features of the game through a
 * simulated engine, using the helpers imported from TestSetup. Every test first calls Fresh to
 * clear engine and network state and give itself an empty folder. It then builds only the
 * GameObjects and components the code under test reads, setting their fields and singletons
 * directly, often by reflection. The test then calls the game method, sometimes steps frames, and
 * checks the resulting UI text, static state, files on disk or lines captured in the shared log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.Network;
using Xunit;
using static TestSetup;

// Jobs J39-J50: upgrade shop, traits, adventure end and currency, run end (demo), lobby, online sync, achievements,
// tribe turn, bug report, world props, cheat window, test tools.
public class EndOnlineTests
{
	// ---- shared setup ----
	static readonly List<string> log = new List<string>();

	// A fresh world with its own folders (data, home, working folder) and no network session.
	static string Fresh(string name)
	{
		// Reset comes first so no object or component from an earlier test is still alive when
		// this one builds its scene.
		Engine.Reset();
		// Clearing the GameSync singleton and forcing OFFLINE makes calls such as
		// GameManager.GainCurrency take their single-machine path unless a test starts a host
		// itself.
		GameSync.instance = null;
		GameSync.gameState = GameSync.GameState.OFFLINE;
		GameManager.waitingForSync = false;
		string dir = Path.Combine(AppContext.BaseDirectory, "EndOnline", name);
		// Leftovers from an earlier run (log files, save files, marker files) are removed so they
		// can't change what the test reads back.
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		Directory.CreateDirectory(dir);
		PlayerHost.Host.Prepare(dir);
		// The data folder must exist because Achievements writes its platform marker files into
		// it.
		Directory.CreateDirectory(Application.dataPath);
		log.Clear();
		// The handler is added after Engine.Reset, so messages logged from here on reach the list.
		Application.logMessageReceived += (text, stack, type) => log.Add(text);
		return dir;
	}

	/// <summary>
	/// Creates a named child with a RectTransform, so UI components added to it have a rect.
	/// Passing false to SetParent keeps the child's local position, rotation and scale.
	/// </summary>
	static GameObject Child(GameObject parent, string name)
	{
		var g = new GameObject(name);
		g.transform.SetParent(parent.transform, false);
		g.AddComponent<RectTransform>();
		return g;
	}

	/// <summary>
	/// Installs a GameManager as the singleton, with version "1.2.3", which the bug report test
	/// expects in its status text. All four playerInput slots are filled, so later reads of any
	/// slot's input find an object.
	/// </summary>
	static GameManager Game(GameMode mode = GameMode.Release)
	{
		GameManager gm = Dormant<GameManager>("GameManager");
		gm.mode = mode;
		GameVersion v = ScriptableObject.CreateInstance<GameVersion>();
		v.versionNumber = "1.2.3";
		gm.gameVersion = v;
		Set(typeof(GameManager), "instance", gm);
		GameManager.lastLoadedLevel = "Camp";
		for (int i = 0; i < 4; i++) GameManager.playerInput[i] = new PlayerInput();
		return gm;
	}

	// The canvas's UIManager as a scene holds it, without its Awake; tests wire the panels they use.
	static UIManager Ui()
	{
		// The UIManager is set as the singleton by reflection, and its private audio bank is
		// supplied because the panels shown in these tests use it.
		UIManager ui = Dormant<UIManager>("Canvas");
		ui.gameObject.AddComponent<RectTransform>();
		Set(typeof(UIManager), "instance", ui);
		Set(ui, "abm", ui.gameObject.AddComponent<AudioBankManager>());
		return ui;
	}

	static StatPanel StatPanelFor(UIManager ui)
	{
		// One stat panel with a buff icon panel child, added to the UI's list; the shop test needs
		// one per player.
		StatPanel sp = Dormant<StatPanel>("StatPanel");
		sp.buffIconPanel = Child(sp.gameObject, "BuffIconPanel").AddComponent<BuffIconPanel>();
		ui.statPanels.Add(sp);
		return sp;
	}

	static EventManager Events()
	{
		// Starts with an empty events list so a test can count exactly what the code under test
		// adds; the tribe choice test expects two.
		EventManager em = Dormant<EventManager>("EventManager");
		em.events = new List<EventData>();
		Set(typeof(EventManager), "instance", em);
		return em;
	}

	// The menu input a slot's controller gives this frame, as GameManager.UpdateInput fills it.
	static void Press(int slot, bool right = false, bool confirm = false, bool cancel = false)
	{
		// A whole new PlayerInput replaces the slot's old one, so no button from an earlier press
		// is still held.
		PlayerInput pi = new PlayerInput();
		pi.MenuInput = new MenuInput { Right = right, Confirm = confirm, Cancel = cancel };
		GameManager.playerInput[slot] = pi;
	}

	// ---- J39 Upgrade shop ----
	static UpgradeShopData Offer(string id, int cost)
	{
		// The same skill stands as both the basic and the improved form. Its class is Witch,
		// matching the player that OpenShop sets up.
		BasicSkillInfo skill = ScriptableObject.CreateInstance<BasicSkillInfo>();
		skill.name = skill.id = id;
		skill.playerClass = PlayerClass.Witch;
		UpgradeShopData d = ScriptableObject.CreateInstance<UpgradeShopData>();
		d.name = id;
		d.basicSkillInfo = skill;
		d.improvedSkillInfo = skill;
		d.cost = cost;
		return d;
	}

	/// <summary>
	/// Builds one player panel with two slots. The first slot's rightTarget is the second and the
	/// second's leftTarget is the first, so menu navigation can move between them.
	/// </summary>
	static SkillUpgradePanel Shop(out SkillUpgradePlayerPanel panel)
	{
		var root = new GameObject("SkillUpgradePanel");
		root.AddComponent<RectTransform>();
		SkillUpgradePanel shop = root.AddComponent<SkillUpgradePanel>();
		GameObject p = Child(root, "PlayerPanel1");
		p.AddComponent<Animator>();
		panel = p.AddComponent<SkillUpgradePlayerPanel>();
		panel.slotsParent = Child(p, "Slots");
		panel.arrowsParent = Child(p, "Arrows");
		panel.closeText = Child(p, "Close").AddComponent<Text>();
		panel.readyText = Child(p, "Ready").AddComponent<Text>();
		// Money text sits two levels deep, under Money and then Amount.
		panel.moneyText = Child(Child(p, "Money"), "Amount").AddComponent<Text>();
		for (int i = 0; i < 2; i++)
		{
			GameObject s = Child(panel.slotsParent, "Slot" + i);
			s.AddComponent<Animator>();
			SkillUpgradeSlot slot = s.AddComponent<SkillUpgradeSlot>();
			slot.icon = Child(s, "Icon").AddComponent<Image>();
			slot.iconBackground = Child(s, "IconBg").AddComponent<Image>();
			slot.background = Child(s, "Bg").AddComponent<Image>();
			slot.titleText = Child(s, "Title").AddComponent<Text>();
			slot.descriptionText = Child(s, "Desc").AddComponent<Text>();
			slot.costText = Child(s, "Cost").AddComponent<Text>();
			slot.highlight = Child(s, "Highlight").AddComponent<Image>();
			slot.buttonImage = Child(s, "Button").AddComponent<Image>();
			panel.slots.Add(slot);
		}
		panel.slots[0].rightTarget = panel.slots[1].gameObject;
		panel.slots[1].leftTarget = panel.slots[0].gameObject;
		shop.upgradeTreePanels.Add(panel);
		return shop;
	}

	// One Witch with `opals` at a shop offering the given upgrades (fixed offers).
	static PlayerData OpenShop(int opals, out SkillUpgradePlayerPanel panel, params UpgradeShopData[] offers)
	{
		// Order matters: the game and player exist before the UI, and the stat panel, event
		// manager and shop panel are wired before ShowUpgradeShopPanel runs. The class's own
		// upgrade list starts empty, so only the keeper's fixed offers can fill the slots.
		Game();
		PlayerData pd = Players(1, heroes: true)[0];
		pd.playerClass = PlayerClass.Witch;
		pd.playerClassData = ScriptableObject.CreateInstance<PlayerClassData>();
		pd.playerClassData.upgrades = new List<UpgradeShopData>();
		pd.stats.opals = opals;
		SkillUpgradePanel shop = Shop(out panel);
		UIManager ui = Ui();
		StatPanelFor(ui);
		Events();
		Set(ui, "skillUpgradePanel", shop);
		UpgradeShopkeeperData keeper = ScriptableObject.CreateInstance<UpgradeShopkeeperData>();
		// itemCount equals the number of fixed offers, so every slot gets one of them.
		keeper.itemCount = offers.Length;
		keeper.fixedUpgrades = new List<UpgradeShopData>(offers);
		UIManager.ShowUpgradeShopPanel(keeper);
		return pd;
	}

	[Fact]
	public void Shop_ReadyClosesTheShop()
	{
		Fresh("Shop");
		UpgradeShopData first = Offer("FireBolt2", 30), second = Offer("IceWall2", 50);
		SkillUpgradePlayerPanel panel;
		PlayerData pd = OpenShop(100, out panel, first, second);
		// While the shop is open only menu input is allowed, and the money text shows the 100
		// opals with the currency glyph.
		Assert.Equal(InputAccess.OnlyMenu, PlayerManager.GetGlobalInputAccess());
		Assert.Equal("100 <b>Ф</b>", panel.moneyText.text);

		// Cancel from the only player marks that panel ready. Because every player is then ready,
		// the shop hides, no panel is current and all input is allowed again.
		Press(0, cancel: true);
		UIManager.UpdateInput(1, pd.player);
		Assert.True(panel.isReady);
		Assert.False(UIManager.GetUpgradeShopPanel().gameObject.activeSelf);
		Assert.Null(UIManager.Instance.CurrentPanel);
		Assert.Equal(InputAccess.AllowAll, PlayerManager.GetGlobalInputAccess());

		// A fixed offer the class's list lacks, with more items asked than there are to give, still opens the shop.
		pd.playerClassData.upgrades.Add(first);
		// Three items are asked for while only two fixed offers exist, and the class list holds
		// only one of them.
		UpgradeShopkeeperData keeper = ScriptableObject.CreateInstance<UpgradeShopkeeperData>();
		keeper.itemCount = 3;
		keeper.fixedUpgrades = new List<UpgradeShopData> { second, first };
		// The call runs on a task with a five-second wait, so a slot fill that never ends fails
		// the assertion instead of hanging the run.
		Assert.True(System.Threading.Tasks.Task.Run(() => UIManager.ShowUpgradeShopPanel(keeper)).Wait(5000), "the shop never opened");
		// The slots take the fixed offers in list order: second first, then first.
		Assert.Same(second, panel.slots[0].upgradeData);
		Assert.Same(first, panel.slots[1].upgradeData);
		Assert.True(panel.slots[1].gameObject.activeSelf);
	}

	// ---- J40 Traits ----
	static TraitData TraitKind(string title, int maleLines, int femaleLines)
	{
		// The gain line lists hold only nulls; only their length matters here, as it decides
		// whether a gender has a line to pick.
		TraitData td = ScriptableObject.CreateInstance<TraitData>();
		td.id = title;
		td.title = title;
		td.spriteName = title + "Icon";
		td.priority = 2;
		td.traitGainTextMale = new List<string>(new string[maleLines]);
		td.traitGainTextFemale = new List<string>(new string[femaleLines]);
		td.traitLossTextMale = new List<string>();
		td.traitLossTextFemale = new List<string>();
		return td;
	}

	/// <summary>
	/// A female with one female line (and no male lines) gets the key made from the trait id, the
	/// "f" suffix and index 0.
	/// </summary>
	[Theory]
	[InlineData(Gender.Female, 0, 1, "Traits/Trait_Gain_Kind_f_0")]
	public void Trait_GainLineOnlyWhenTheGenderHasLines(Gender g, int male, int female, string expected)
	{
		Fresh("TraitGain");
		Assert.Equal(expected, new Trait(TraitKind("Kind", male, female)).GetGainString(g));
	}

	// ---- J41 Adventure end: shared currency ----
	[Fact]
	public void Currency_OpalsGoToEveryPlayerAndTheCollectorIsCounted()
	{
		Fresh("Currency");
		Game();
		List<PlayerData> party = Players(3, heroes: true);
		UIManager ui = Ui();
		// The currency text prefab is given its text child, and the UI instantiates it as a child
		// of the canvas, where the test finds it below.
		GameObject text = Engine.NewPrefab("CurrencyText");
		text.AddComponent<RectTransform>();
		text.AddComponent<CurrencyCollectionTextLogic>().currencyText = Child(text, "Text").AddComponent<Text>();
		ui.currencyCollectText = text;

		// Collector slot 2 is party[1]. All three players get the 25 opals, but only party[1] has
		// them counted as collected, while party[0] stays at 0.
		GameManager.GainCurrency(2, 25);
		UIManager.ShowCurrencyCollectedAmount(2, 25);

		Assert.All(party, p => Assert.Equal(25, p.stats.opals));
		Assert.Equal(0, party[0].trackingInfo.opalsCollected);
		Assert.Equal(25, party[1].trackingInfo.opalsCollected);
		CurrencyCollectionTextLogic shown = ui.GetComponentInChildren<CurrencyCollectionTextLogic>(true);
		Assert.Equal("+25<b>\u0444</b>", shown.currencyText.text);
	}

	// ---- J42 End of a run: the demo ends at the demo end ----
	[Fact]
	public void Demo_EndShowsTheMythSplashAndDeletesTheRunsSaves()
	{
		Fresh("DemoEnd");
		// Demo mode makes ShowEndOfDemoPanel end the run.
		Game(GameMode.Demo);
		List<PlayerData> party = Players(1);
		party[0].portrait = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
		UIManager ui = Ui();
		GameObject splash = Engine.NewPrefab("MythSplashPanel");
		splash.AddComponent<RectTransform>();
		MythSplashPanel msp = splash.AddComponent<MythSplashPanel>();
		msp.resultImage = Child(splash, "Result").AddComponent<Image>();
		msp.playerPortraitImage = Child(splash, "Portrait").AddComponent<Image>();
		msp.button = Child(splash, "Button");
		msp.resultSprites = new List<Sprite>();
		// Nine result sprites are supplied so the index the panel picks is in range; the test
		// expects the sixth (index 5).
		for (int i = 0; i < 9; i++) msp.resultSprites.Add(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
		ui.mythSplashPanelPrefab = splash;
		Directory.CreateDirectory(SaveManager.SaveDataPath);
		// Five run save files and one meta save file are written. After the demo ends, every run
		// save is gone, the meta save remains, and the event flag set below is back to 0.
		for (int i = 1; i <= 5; i++) File.WriteAllText(SaveManager.SaveDataPath + "gameSaveData" + i + SaveManager.saveFileExtension, "{}");
		File.WriteAllText(SaveManager.SaveDataPath + "metaSaveData" + SaveManager.saveFileExtension, "{}");
		EventFlagManager.SetEventFlag("DemoFlag", 3);

		ui.ShowEndOfDemoPanel();

		MythSplashPanel shown = ui.GetComponentInChildren<MythSplashPanel>(true);
		Assert.Same(shown, UIManager.Instance.OverlayPanel);
		Assert.True(shown.gameObject.activeSelf);
		Assert.Same(msp.resultSprites[5], shown.resultImage.sprite);
		Assert.Same(party[0].portrait, shown.playerPortraitImage.sprite);
		Assert.Equal(InputAccess.OnlyMenu, PlayerManager.GetGlobalInputAccess());
		for (int i = 1; i <= 5; i++) Assert.False(File.Exists(SaveManager.SaveDataPath + "gameSaveData" + i + SaveManager.saveFileExtension));
		Assert.True(File.Exists(SaveManager.SaveDataPath + "metaSaveData" + SaveManager.saveFileExtension));
		Assert.Equal(0, EventFlagManager.GetEventFlag("DemoFlag"));
	}

	// ---- J43 Online lobby ----
	static LobbyMainMenu Lobby(string joinCode)
	{
		// The stored join code is written before the menu is built, because the menu's input field
		// is filled from it.
		if (joinCode != null) { PlayerPrefs.SetString("JoinIP", joinCode); PlayerPrefs.Save(); }
		var root = new GameObject("LobbyManager");
		// The root stays inactive while fields are wired, so the components' startup code only
		// runs once every reference is set.
		root.SetActive(false);
		LobbyManager lm = root.AddComponent<LobbyManager>();
		lm.topPanel = Child(root, "TopPanel").AddComponent<LobbyTopPanel>();
		lm.statusInfo = Child(lm.topPanel.gameObject, "Status").AddComponent<Text>();
		lm.mainMenuPanel = Child(root, "MainMenu").GetComponent<RectTransform>();
		lm.lobbyPanel = Child(root, "LobbyPanel").GetComponent<RectTransform>();
		lm.onlineLoadPanel = Child(root, "LoadPanel").GetComponent<RectTransform>();
		// The lobby panel starts hidden; hosting shows it.
		lm.lobbyPanel.gameObject.SetActive(false);
		GameObject info = Child(root, "InfoPanel");
		info.AddComponent<Canvas>();
		LobbyInfoPanel ip = info.AddComponent<LobbyInfoPanel>();
		ip.infoText = Child(info, "Info").AddComponent<Text>();
		ip.buttonText = Child(info, "ButtonText").AddComponent<Text>();
		ip.singleButton = Child(info, "Single").AddComponent<Button>();
		ip.doubleButton1 = Child(info, "Double1").AddComponent<Button>();
		ip.doubleButton2 = Child(info, "Double2").AddComponent<Button>();
		ip.lobbyManager = lm;
		info.SetActive(false);
		lm.infoPanel = ip;
		lm.lobbyPlayerNoSavePrefab = Engine.NewPrefab("LobbyPlayer").AddComponent<LobbyPlayer>();
		GameObject menuGo = lm.mainMenuPanel.gameObject;
		// The menu object is inactive while LobbyMainMenu is added and wired, then switched on
		// after the root, so its startup sees its input fields and the manager.
		menuGo.SetActive(false);
		LobbyMainMenu menu = menuGo.AddComponent<LobbyMainMenu>();
		menu.lobbyManager = lm;
		menu.lobbyPanel = lm.lobbyPanel;
		menu.ipInput = Child(menuGo, "Code").AddComponent<InputField>();
		menu.matchNameInput = Child(menuGo, "Match").AddComponent<InputField>();
		menu.joinWaitingText = Child(menuGo, "Waiting");
		root.SetActive(true);
		menuGo.SetActive(true);
		return menu;
	}

	[Fact]
	public void Lobby_HostANewGameOpensTheLoopbackHostForTheTitleScreen()
	{
		Fresh("LobbyHost");
		Game();
		LobbyMainMenu menu = Lobby("1234");
		Assert.Equal("1234", menu.ipInput.text);
		Assert.Equal(GameSync.GameState.OFFLINE, GameSync.gameState);

		// Hosting needs two frames. After that the server is running, the lobby panel shows, sync
		// is in its initial state and the title screen is queued.
		menu.OnClickHost();
		Engine.RunFrames(2);

		Assert.True(NetworkServer.active);
		Assert.True(menu.lobbyPanel.gameObject.activeSelf);
		Assert.Equal(GameSync.GameState.INITIAL_SYNCH, GameSync.gameState);
		Assert.Equal("TitleScreen", GameManager.levelToLoad);
		Assert.Equal("Hosting", menu.lobbyManager.statusInfo.text);

		// Going back stops the server, sets the status to Offline and shows the main menu again.
		menu.lobbyManager.GoBackButton();
		Assert.False(NetworkServer.active);
		Assert.Equal("Offline", menu.lobbyManager.statusInfo.text);
		Assert.True(menu.gameObject.activeSelf);
	}

	[Fact]
	public void Lobby_DottedCodeIsReplacedAndJoiningFailsWithAMessage()
	{
		Fresh("LobbyJoin");
		Game();
		UIManager ui = Ui();
		ui.loadingPanel = new GameObject("LoadingPanel");
		Animator loading = ui.loadingPanel.AddComponent<Animator>();
		LobbyMainMenu menu = Lobby("10.0.0.1");
		// A stored code with dots is not shown; the field falls back to "0000".
		Assert.Equal("0000", menu.ipInput.text);

		menu.ipInput.text = "4321";
		// Joining first saves the typed code, then fails without an active client. It shows the
		// localized failure text in the info panel and sets the loading panel's FadeOut.
		menu.OnClickJoin();

		Assert.Equal("4321", PlayerPrefs.GetString("JoinIP"));
		Assert.False(NetworkClient.active);
		LobbyInfoPanel info = menu.lobbyManager.infoPanel;
		Assert.True(info.gameObject.activeSelf);
		Assert.Equal(I2.Loc.ScriptLocalization.Get("Title/JoinMatchFailed"), info.infoText.text);
		Assert.True(loading.GetBool("FadeOut"));
		Assert.True(menu.gameObject.activeSelf);
	}

	// ---- J44 Keeping peers in sync (loopback host) ----
	public class TestHost : NetworkManager
	{
		/// <summary>
		/// The object to add as each connecting client's player; HostSession sets it to the
		/// PlayerSync for slot 0.
		/// </summary>
		public GameObject player;
		public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			// Adds the stored player object for the connection, so the host's own client ends up
			// with that PlayerSync as its local player.
			NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
		}
	}

	// A host session: GameSync spawned, and this machine's PlayerSync as the local player of slot 0.
	static GameSync HostSession()
	{
		var sync = new GameObject("PlayerSync");
		sync.AddComponent<NetworkIdentity>();
		sync.AddComponent<PlayerSync>().playerSlot = 0;
		var gsGo = new GameObject("GameSync");
		gsGo.AddComponent<NetworkIdentity>();
		GameSync gs = gsGo.AddComponent<GameSync>();
		// Empty prefab lists are enough, since these tests spawn no projectiles or effects.
		gs.projectilePrefabs = new GameObject[0];
		gs.effectPrefabs = new GameObject[0];
		TestHost host = new GameObject("NetworkManager").AddComponent<TestHost>();
		host.player = sync;
		host.StartHost();
		// Made here rather than placed in a scene, it is spawned as the server spawns what it makes.
		NetworkServer.Spawn(gsGo);
		// One step lets the host's client connect and the local player be set up before the
		// session is used.
		Engine.Step();
		return gs;
	}

	[Fact]
	public void Sync_BarrierRunsTheDelegateWhenEverySlotHasFinished()
	{
		Fresh("SyncBarrier");
		Game();
		Players(1);
		GameSync gs = HostSession();
		Assert.Same(gs, GameSync.instance);
		Assert.Equal(0, gs.localPlayerSlot);
		Assert.True(gs.localPlayerSync.isLocalPlayer);

		int ran = 0;
		// Starting an operation sets the global wait flag and marks slot 0, the only player, as
		// RUNNING; the delegate has not run yet.
		gs.StartSyncOperation(() => ran++);
		Assert.True(GameManager.waitingForSync);
		Assert.Equal(GameSync.SyncState.RUNNING, gs.syncState[0]);
		Assert.Equal(0, ran);

		// Ending it on the only slot completes the barrier. After the RPC arrives the delegate has
		// run once, the wait flag is cleared and the slot is back to NOT_STARTED.
		gs.EndSyncOperation();
		Engine.Step();  // the host's own client takes the server's RPC on its next update
		Assert.Equal(1, ran);
		Assert.False(GameManager.waitingForSync);
		Assert.Equal(GameSync.SyncState.NOT_STARTED, gs.syncState[0]);
	}

	[Fact]
	public void Sync_CurrencyGoesThroughTheHostOnceAndOnlyForTheLocalSlot()
	{
		Fresh("SyncCurrency");
		Game();
		List<PlayerData> party = Players(2, heroes: true);
		GameSync gs = HostSession();
		// Both players' controls are spawned so each has its own netId, which the currency sync
		// uses to tell them apart.
		NetworkServer.Spawn(party[0].controls.gameObject);
		NetworkServer.Spawn(party[1].controls.gameObject);
		gs.localPlayerObj = party[0].controls;
		Assert.NotEqual(party[0].controls.netId, party[1].controls.netId);

		// Slot 2 is not this machine's local slot (party[0], slot 1), so nothing is sent and no
		// one's opals change.
		GameManager.GainCurrency(2, 40);
		Engine.Step();
		Assert.All(party, p => Assert.Equal(0, p.stats.opals));

		// Slot 1 is local, so the host applies 40 opals to each player once. Only party[0] has
		// them counted as collected, and the collection is logged.
		GameManager.GainCurrency(1, 40);
		Engine.Step();  // the host's own client takes the server's RPC on its next update
		Assert.All(party, p => Assert.Equal(40, p.stats.opals));
		Assert.Equal(40, party[0].trackingInfo.opalsCollected);
		Assert.Contains(log, l => l.Contains("Player 1 collected 40 opals"));
	}

	// ---- J45 Platform achievements ----
	static void PlatformsOff()
	{
		// Steam, its manager, the achievement manager's cached reference and the fake achieved set
		// are all reset by reflection. Galaxy's stats are marked not ready and dropped as well, so
		// each test starts with no platform.
		SteamAPI.Shutdown();
		Set(typeof(SteamManager), "s_EverInialized", false);
		Set(typeof(SteamManager), "instance", null);
		Set(typeof(AchievementManager), "_steamManager", null);
		Get<HashSet<string>>(typeof(SteamUserStats), "achieved").Clear();
		Set(typeof(GogGalaxyManager), "statsReady", false);
		Set(typeof(Galaxy.Api.GalaxyInstance), "stats", null);
	}

	static AchievementManager Achievements(string marker)
	{
		PlatformsOff();
		// The marker file is written before the manager is created, so whatever it reads at
		// startup finds it.
		if (marker != null) File.WriteAllText(Path.Combine(Application.dataPath, marker), "");
		return new GameObject("AchievementManager").AddComponent<AchievementManager>();
	}

	static bool OnSteam(string key)
	{
		bool got;
		// Reads the unlock flag for one key from the Steam user stats.
		SteamUserStats.GetAchievement(key, out got);
		return got;
	}

	static bool OnGalaxy(string key)
	{
		Galaxy.Api.IStats stats = Galaxy.Api.GalaxyInstance.Stats();
		// Reads the private set of keys the Galaxy stats object has stored.
		return Get<HashSet<string>>(stats, "stored").Contains(key);
	}

	[Fact]
	public void Achievements_EndingAndPartyUnlockOnSteamWhenItsMarkerFileExists()
	{
		Fresh("AchSteam");
		Game();
		List<PlayerData> party = Players(2);
		// With this party, a basic win unlocks Abandoned, Theology and Treasurer (party[1] holds
		// 501 opals). WarsWithinWars and CloneWars stay locked.
		party[0].playerClass = PlayerClass.SunCultist;
		party[1].playerClass = PlayerClass.Songweaver;
		party[1].stats.opals = 501;
		AchievementManager am = Achievements("use_steam");
		Assert.True(AchievementManager.usingSteam);
		Assert.NotNull(am.GetComponent<SteamManager>());

		AchievementManager.OnEndGame(EndingType.BasicWin);

		Assert.True(OnSteam("Abandoned"));
		Assert.True(OnSteam("Theology"));
		Assert.True(OnSteam("Treasurer"));
		Assert.False(OnSteam("WarsWithinWars"));
		Assert.False(OnSteam("CloneWars"));
	}

	[Fact]
	public void Achievements_WithoutAMarkerFileNoPlatformIsUsed()
	{
		Fresh("AchNone");
		Game();
		Players(1);
		AchievementManager am = Achievements(null);
		AchievementManager.OnEndGame(EndingType.BasicFail);
		AchievementManager.OnEventFlagTriggered("HumbabaKilled");

		Assert.False(AchievementManager.usingSteam);
		Assert.False(AchievementManager.usingGogGalaxy);
		Assert.Null(am.GetComponent<SteamManager>());
		// Steam is started only after the game code ran, so the lookups below can answer and show
		// that nothing was unlocked.
		SteamAPI.Init();
		Assert.False(OnSteam("ANewAge"));
		Assert.False(OnSteam("Humbaba"));
	}

	[Theory]
	[InlineData(9, "")]
	[InlineData(10, "FinalVictory")]
	[InlineData(30, "FinalVictory Legendary Demigod")]
	public void Achievements_ArenaWavesUnlockAtTenTwentyThirty(int waves, string expected)
	{
		Fresh("AchArena");
		Achievements("use_steam");
		// Nine waves unlock nothing, ten unlock FinalVictory, and thirty unlock all three.
		AchievementManager.OnGraveyardArenaCleared(waves);
		foreach (string key in new[] { "FinalVictory", "Legendary", "Demigod" })
			Assert.Equal(expected.Contains(key), OnSteam(key));
	}

	[Fact]
	public void Achievements_GalaxyDropsUnlocksBeforeItsStatsArrive()
	{
		Fresh("AchGalaxy");
		Achievements("use_gog_galaxy");
		Assert.True(AchievementManager.usingGogGalaxy);
		// One step starts the manager, but Galaxy stats are not ready yet.
		Engine.Step();

		// An unlock before stats are ready is dropped and logged, and it is not replayed once
		// stats arrive three frames later; only an unlock made after that is stored.
		AchievementManager.OnEventFlagTriggered("FamiliarBoar");
		Assert.False(OnGalaxy("Hildsvinni"));
		Assert.Contains(log, l => l.Contains("before stats ready: Hildsvinni"));

		Engine.RunFrames(3);
		Assert.False(OnGalaxy("Hildsvinni"));
		AchievementManager.OnEventFlagTriggered("FamiliarGryphon");
		Assert.True(OnGalaxy("MightyZiz"));
	}

	// ---- J46 Tribe turn (the part that runs: buildings and upgrade choices) ----
	static TribeStructure Building(string name)
	{
		TribeStructure ts = ScriptableObject.CreateInstance<TribeStructure>();
		ts.structureName = name;
		ts.action = new TribeAction { actionName = name + "Work" };
		ts.prefab = Engine.NewPrefab(name);
		return ts;
	}

	[Fact]
	public void Tribe_EnabledPlotsGetTheirBuildingsUnderBuildings()
	{
		Fresh("TribeBuild");
		// A dormant ResourceLoader stands as the singleton, which the tribe manager's startup
		// needs.
		Set(typeof(ResourceLoader), "instance", Dormant<ResourceLoader>("ResourceLoader"));
		// The Buildings object exists before the manager starts, because the built structures are
		// placed under it.
		var buildings = new GameObject("Buildings");
		TribeData td = ScriptableObject.CreateInstance<TribeData>();
		td.plots = new List<TribePlot>
		{
			new TribePlot { label = "Farm", pos = new Vector3(2, 3, 0), structures = new List<TribeStructure> { Building("Hut"), Building("Farm") }, chosenStructure = 1 },
			new TribePlot { label = "Shrine", pos = new Vector3(5, 0, 0), structures = new List<TribeStructure> { Building("Shrine") }, isEnabledAtStart = false },
		};
		td.choiceEvents = new List<TribeChoice>();
		var g = new GameObject("TribeManager");
		// The manager stays inactive until its default data is set, so its startup builds from
		// that data.
		g.SetActive(false);
		g.AddComponent<TribeManager>().tribeDefaultData = td;
		g.SetActive(true);

		Assert.Equal(1, buildings.transform.childCount);
		Transform farm = buildings.transform.GetChild(0);
		Assert.StartsWith("Farm", farm.name);
		Assert.Equal(new Vector3(2, 3, 0), farm.localPosition);
		Assert.Null(TribeManager.Instance.tribeData.plots[1].structureInstance);
	}

	[Theory]
	[InlineData(9, false, 0)]
	[InlineData(10, false, 1)]
	[InlineData(10, true, 0)]
	public void Tribe_UpgradeChoiceOnlyWhenItsStatIsReachedAndNotYetMade(int faith, bool made, int queued)
	{
		Fresh("TribeChoice");
		Game();
		Players(1);
		UIManager ui = Ui();
		MessagePanel mp = Dormant<MessagePanel>("MessagePanel");
		Set(ui, "messagePanel", mp);
		EventManager em = Events();
		TribeData td = ScriptableObject.CreateInstance<TribeData>();
		// Faith 9 is below the required 10, so nothing is queued. At 10 with no choice made, one
		// choice is queued, one message is added and two events are added. A choice already made
		// queues nothing.
		td.faith = faith;
		td.choiceEvents = new List<TribeChoice> { new TribeChoice { title = "Temple", description = "Build a temple?", reqStat = TribeStat.Faith, reqValue = 10, choiceMade = made, choice1 = Building("Temple"), choice2 = Building("Altar") } };
		new GameObject("TribeManager").AddComponent<TribeManager>().tribeData = td;

		Queue<TribeChoice> choices = td.CheckChoiceEventReq();

		Assert.Equal(queued, choices.Count);
		Assert.Equal(queued, mp.messageQueue.Count);
		Assert.Equal(queued == 1 ? 2 : 0, em.events.Count);
	}

	// ---- J47 Bug report (the upload is not run: it would post to the network) ----
	internal static BugReporting BugReporter()
	{
		// The static log stream from an earlier reporter is closed and every static, including
		// Instance, is cleared, so the new component starts logging from scratch.
		Stream old = Get<Stream>(typeof(BugReporting), "logFileStream");
		if (old != null) old.Dispose();
		Set(typeof(BugReporting), "logFileStream", null);
		Set(typeof(BugReporting), "logMessages", null);
		typeof(BugReporting).GetProperty("Instance").SetValue(null, null);
		return new GameObject("BugReporting").AddComponent<BugReporting>();
	}

	[Fact]
	public void BugReport_LogGoesToTheOlderFileAndRepeatsReferToTheFirst()
	{
		string dir = Fresh("BugLog");
		// An existing Log1.txt from a previous session must stay untouched; this session writes
		// Log2.txt.
		File.WriteAllText(Path.Combine(dir, "Log1.txt"), "previous session");
		BugReporting br = BugReporter();
		Debug.Log("Door is stuck");
		// A second reporter (a duplicate game manager's, as the online play scene reloads the loading screen) goes; the file stays open.
		UnityEngine.Object.DestroyImmediate(new GameObject("BugReporting").AddComponent<BugReporting>().gameObject);
		Debug.Log("Door is stuck");
		// The reporter is destroyed before the file is read back.
		UnityEngine.Object.DestroyImmediate(br.gameObject);

		Assert.Equal("previous session", File.ReadAllText(Path.Combine(dir, "Log1.txt")));
		string text = File.ReadAllText(Path.Combine(dir, "Log2.txt"));
		// The first occurrence of a message is written as "##" with a number and a timestamp line.
		// A repeat later in the file is written with a single "#" and that same number.
		Match first = Regex.Match(text, @"##(\d+) Log [0-9: -]+\nDoor is stuck\n");
		Assert.True(first.Success, text);
		Assert.Matches(@"(^|\n)#" + first.Groups[1].Value + @" Log [0-9: -]+\nDoor is stuck\n", text.Substring(first.Index + first.Length));
	}

	[Fact]
	public void BugReport_KeyBOpensTheFormStopsTimeAndTheReportCarriesTheGameState()
	{
		Fresh("BugForm");
		Game();
		UIManager ui = Ui();
		ui.pausePanel = Dormant<PausePanel>("PausePanel");
		// Platforms are off, so the status reports that Steam is not running.
		PlatformsOff();
		BugReporting br = BugReporter();

		// B is held for one step and then released; that opens the form and sets the time scale to
		// 0.
		Input.SetKey(KeyCode.B, true);
		Engine.Step();
		Input.SetKey(KeyCode.B, false);

		Assert.True(BugReporting.Shown);
		Assert.Equal(0f, Time.timeScale);
		// GetStatusInfo is private and is invoked by reflection with the Any flags from TestSetup;
		// the version comes from Game.
		string status = (string)typeof(BugReporting).GetMethod("GetStatusInfo", Any).Invoke(br, null);
		Assert.Contains("Game version: 1.2.3", status);
		Assert.Contains("Steam ID: Not running Steam.", status);
		Assert.Contains("Online multiplayer: off", status);
		UnityEngine.Object.DestroyImmediate(br.gameObject);
	}

	// ---- J48 World props ----
	[Fact]
	public void Prop_BreaksAfterItsHitsAndDropsItsLootInTheScene()
	{
		Fresh("Smash");
		Game();
		Players(1);
		var sceneParent = new GameObject("SceneParent");
		// Dropped loot is parented to the object tagged SceneParent.
		sceneParent.tag = "SceneParent";
		RandomLootTable table = ScriptableObject.CreateInstance<RandomLootTable>();
		// A chance of 1 makes the single entry drop every time.
		table.entries.Add(new RandomLootTable.LootEntry { loot = Engine.NewPrefab("Opal"), chance = 1f });
		var prop = new GameObject("Pot");
		prop.transform.position = new Vector3(4, 2, 7);
		SpriteRenderer sr = prop.AddComponent<SpriteRenderer>();
		prop.AddComponent<BoxCollider2D>();
		SmashableObject so = prop.AddComponent<SmashableObject>();
		so.hitsRequired = 2;
		so.lootTable = table;
		// One step lets the prop's startup run before it is hit.
		Engine.Step();

		// With two hits required, the first hit neither destroys the prop nor drops loot.
		prop.SendMessage("Damage", new DamageInfo());
		Assert.False(so.isBeingDestroyed);
		Assert.Equal(0, sceneParent.transform.childCount);

		// The second hit starts destruction and hides the sprite. The loot appears at the prop's x
		// and y with z set to 0 and carries a LootSlider, and the prop is gone after the next
		// step.
		prop.SendMessage("Damage", new DamageInfo());
		Assert.True(so.isBeingDestroyed);
		Assert.False(sr.enabled);
		Transform loot = sceneParent.transform.GetChild(0);
		Assert.Equal(new Vector3(4, 2, 0), loot.position);
		Assert.NotNull(loot.GetComponent<LootSlider>());
		Engine.Step();
		Assert.True(prop == null);
	}

	[Theory]
	[InlineData(1.234f, 0, -123)]
	public void Prop_LowerObjectsDrawInFront(float y, int offset, int order)
	{
		Fresh("ZLayer");
		var g = new GameObject("Tree");
		// The object stays inactive until its position is set, so the first sorting update uses
		// that y.
		g.SetActive(false);
		g.transform.position = new Vector3(0, y, 0);
		SpriteRenderer sr = g.AddComponent<SpriteRenderer>();
		g.AddComponent<ZLayerBasedOnY>().layerOffSetAmount = offset;
		g.SetActive(true);
		Engine.Step();
		// For y 1.234 with no offset, the sorting order is -123.
		Assert.Equal(order, sr.sortingOrder);
	}

	[Fact]
	public void Prop_WaterEdgeNeverPicksAZeroWeightSprite()
	{
		Fresh("WaterEdge");
		Sprite a = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), b = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), c = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		// With weights 3, 0 and 1, the zero-weight sprite b must never be picked, and a should
		// come out about three times in four.
		var list = new List<WaterEdgeRandomizer> { new WaterEdgeRandomizer { edgeSprite = a, randomnessWeight = 3 }, new WaterEdgeRandomizer { edgeSprite = b, randomnessWeight = 0 }, new WaterEdgeRandomizer { edgeSprite = c, randomnessWeight = 1 } };
		// A fixed seed makes the 400 draws the same on every run; about 300 of them are expected
		// to be a, within 250 to 350.
		UnityEngine.Random.InitState(7);
		int na = 0, nc = 0;
		for (int i = 0; i < 400; i++)
		{
			Sprite s = WaterEdgeRandomizer.GetRandomSprite(list);
			Assert.NotSame(b, s);
			if (s == a) na++; else nc++;
		}
		Assert.InRange(na, 250, 350);
		Assert.Equal(400, na + nc);
	}

	// ---- J49 Cheat window ----
	[Theory]
	[InlineData(GameMode.Development)]
	[InlineData(GameMode.Release)]
	public void Cheats_BackquoteTogglesThemButReleaseNeverShowsTheWindow(GameMode mode)
	{
		Fresh("Cheats");
		// Backquote pressed and released once turns cheats on in both modes.
		GameManager gm = BootedGame(mode);
		Input.SetKey(KeyCode.BackQuote, true);
		Engine.Step();
		Input.SetKey(KeyCode.BackQuote, false);
		Engine.Step();
		Assert.True(gm.cheatsEnabled);

		// Once a Wolf prefab can be loaded from Resources, one step adds it to the enemy list in
		// Development but leaves the list empty in Release.
		Resources.Register("ProcGenPrefabs/Enemies/Wolf", Engine.NewPrefab("Wolf"));
		Engine.Step();
		Assert.Equal(mode == GameMode.Release ? 0 : 1, gm.enemyGameObjectList.Count);

		// A second press turns cheats off again.
		Input.SetKey(KeyCode.BackQuote, true);
		Engine.Step();
		Assert.False(gm.cheatsEnabled);
	}

	// The GameManager object as the loading scene holds it, awake and through the first part of its Start.
	static GameManager BootedGame(GameMode mode)
	{
		// After one step the manager is awake and has begun its Start. Its coroutines are then
		// stopped so the loading sequence goes no further.
		GameManager gm = CoreJobsTests.NewGameManager(mode);
		Engine.Step();
		gm.StopAllCoroutines();
		return gm;
	}

	// ---- J50 Test tools ----
	[Fact]
	public void TestTools_CompressTestRoundTripsItsThreeSamples()
	{
		Fresh("Compress");
		// One step runs the component, which logs "are equal: True" once for each of its three
		// samples.
		new GameObject("CompressTest").AddComponent<CompressTest>();
		Engine.Step();
		Assert.Equal(3, log.FindAll(l => l == "are equal: True").Count);
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Network;
using Xunit;

// A second game on this machine joins the hosted lobby over TCP and plays on through the home-town vote, the home town, the
// world map, an adventure, camp and the next day's world map to the next level; a join with no host fails.
public class OnlineLobbyTests : IDisposable
{
	// A port on which no test listens.
	const int Port = 47977;
	static readonly List<string> log = new List<string>();

	// Hosting leaves the game in its online state, and the world map's choice its adventure (a saved game's load cut short, its
	// online save loading, the hub's greeting on show); the next tests start offline, with no dialogue showing.
	public void Dispose()
	{
		TestSetup.NoDialogueShowing();
		Engine.Reset();
		GameSync.instance = null;
		GameSync.gameState = GameSync.GameState.OFFLINE;
		SaveManager.isLoadingOnlineGame = false;
		WorldMapManager.adventureMapInfo = null;
		WorldMapManager.adventureMapSeed = 0;
		CampManager.campedTimes = 0;
		if (joiner == null) return;
		if (!joiner.HasExited) joiner.Kill();
		joiner.Dispose();
		joiner = null;
		Directory.Delete(Path.Combine(AppContext.BaseDirectory, profile), true);
	}

	static void Click(Component panel, string button) => panel.transform.Find(button).GetComponent<Button>().onClick.Invoke();

	// The booted game's title opened on its lobby menu (the hub's Online spot).
	static LobbyManager LobbyMenu(string name, Action beforeBoot = null)
	{
		FrontEndStoryTests.BootToGraveyard(name, GameMode.Release, beforeBoot);
		log.Clear();
		Application.logMessageReceived += (text, stack, type) => log.Add(type + ": " + text + (type == LogType.Exception ? stack : ""));
		GraveyardManager.selectedMenuTarget = GraveyardManager.GraveyardMenuTarget.Online;
		// As the hub's Online spot does, in a frame: the reset's destroys take effect at its end, then the title loads.
		GameManager.Instance.Reset_Internal(false);
		Engine.Step();
		SceneManager.LoadScene("TitleScreen");
		for (int i = 0; i < 1500 && (LobbyManager.s_Singleton == null || !LobbyManager.s_Singleton.mainMenuPanel.gameObject.activeInHierarchy); i++)
			Engine.Step();
		return LobbyManager.s_Singleton;
	}

	[Fact]
	public void JoiningWithNoHost_ShowsTheGamesMessageAndTheMenuAgain()
	{
		LobbyManager lm = LobbyMenu("NoHost");
		lm.networkPort = Port;
		lm.mainMenuPanel.GetComponent<LobbyMainMenu>().ipInput.text = "127.0.0.1";
		Click(lm.mainMenuPanel, "Join");
		Engine.RunFrames(2);

		Assert.False(NetworkClient.active);
		Assert.True(lm.infoPanel.gameObject.activeSelf);
		Assert.True(lm.mainMenuPanel.gameObject.activeSelf);
		Assert.Contains(log, l => l.StartsWith("Error: Could not connect to 127.0.0.1:" + Port));
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
	}

	// The joining game: a second start program (real time, its own folders) fed typed lines as a user types them; what it logged.
	static Process joiner;
	static string profile;
	static readonly StringBuilder output = new StringBuilder();
	static Stopwatch clock;

	// The host plays as the joiner does, in real time.
	static void RunUntil(Func<bool> done, double seconds = 300)
	{
		while (clock.Elapsed.TotalSeconds < seconds && !done())
		{
			Engine.Step();
			Thread.Sleep(10);
		}
	}

	static void Wait(double seconds)
	{
		double end = clock.Elapsed.TotalSeconds + seconds;
		RunUntil(() => clock.Elapsed.TotalSeconds > end, end + 1);
	}

	static int Joined(string text)
	{
		lock (output) return output.ToString().Split(text).Length - 1;
	}

	static bool Joiner(string text, int count = 1) => Joined(text) >= count;

	// The heroes of a level's load, the given one since the run began, spawned in both games.
	static bool BothSpawned(int load) => log.FindAll(l => l == "Log: All players spawned everywhere").Count == load
		&& Joiner("Player in slot 1 spawned on this client", load);

	// The same key in both games (the host's, then the joiner's typed line).
	static void Both(KeyCode key, string line)
	{
		FrontEndStoryTests.Press(key);
		joiner.StandardInput.WriteLine(line);
	}

	// This test's game hosts on the lobby's own port and a second start program joins (with `mode`, and the mod files `mod` writes in
	// each game's data folder): lobby, class, Ready and the home-town vote, until both heroes have spawned in the home town on both
	// and the joining game has set the town up (its second "Delegates called!", the hub's being the first; a hero that
	// moved before it could walk into a trigger that reached the joining game's interact panel unassigned).
	static void BothInTheHomeTown(string mode = "Release", Action<string> mod = null)
	{
		// The joining game's own folders beside the program, as a returning player's: settings defaulted, start-up note read.
		profile = "join-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Engine.Reset();
		PlayerHost.Host.Prepare(Path.Combine(AppContext.BaseDirectory, profile));
		PlayerPrefs.SetInt("DefaultSettingsTriggered", 2);
		PlayerPrefs.SetInt("ShowedStartUpMessage", 1);
		PlayerPrefs.Save();
		mod?.Invoke(Application.dataPath);
		LobbyManager lm = LobbyMenu("Host", () => mod?.Invoke(Application.dataPath));
		Click(lm.mainMenuPanel, "Host");
		Engine.RunFrames(2);
		Assert.True(NetworkServer.active);

		Thread feeder = StartJoiner(mode, true);
		// The host's class, then Ready once the joiner has its row; its vote, for a world whose location right (D) of the home town is
		// an adventure (the joining game's vote comes as its input).
		clock = Stopwatch.StartNew();
		RunUntil(() => UnityEngine.Object.FindObjectsOfType<LobbyPlayer>().Length == 2, 150);
		foreach (KeyCode k in new[] { KeyCode.E, KeyCode.D, KeyCode.E, KeyCode.E, KeyCode.E, KeyCode.E }) FrontEndStoryTests.Press(k);
		PlayerHost.Boot.Command("+click Ready");
		RunUntil(() => UIManager.Instance != null && UIManager.Instance.CurrentPanel is HomeSelectionPanel, 150);
		WorldMapManager.instance.seed = 917455359;
		FrontEndStoryTests.Press(KeyCode.E);
		RunUntil(() => log.Contains("Log: CutscenePlayer: playing movie Opening") && Joiner("CutscenePlayer: playing movie Opening"));
		RunUntil(() => BothSpawned(1) && Joiner("Delegates called!", 2));
		feeder.Join();
	}

	// The joining game's start program (with `mode`, in its profile's folders): its hub, the first join's greeting, the walk to the
	// Online spot, the room code, for a new game a class, Ready, and later its vote; the thread that types them.
	static Thread StartJoiner(string mode, bool newGame)
	{
		lock (output) output.Clear();
		var psi = new ProcessStartInfo("dotnet", "Player.dll --profile " + profile + " --mode " + mode)
		{
			WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
		};
		joiner = Process.Start(psi);
		joiner.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		joiner.BeginOutputReadLine();
		var lines = new List<KeyValuePair<double, string>>();
		double t = 21;
		void At(double wait, string line) { t += wait; lines.Add(new KeyValuePair<double, string>(t, line)); }
		At(0, "e"); At(4, "e"); At(4, "d");
		for (int i = 0; i < 5; i++) At(0.3, "d");
		for (int i = 0; i < 4; i++) At(0.3, "w");
		At(0.3, "e"); At(11, "+click IPInput"); At(0.5, "\"127.0.0.1"); At(0.5, "");
		At(4, newGame ? "e" : "+click Ready");
		if (newGame)
		{
			foreach (string k in new[] { "d", "e", "e", "e", "e" }) At(0.3, k);
			At(2, "+click Ready");
			At(25, "e");
		}
		Process typing = joiner;
		var feeder = new Thread(() =>
		{
			var started = Stopwatch.StartNew();
			foreach (var l in lines)
			{
				while (started.Elapsed.TotalSeconds < l.Key) Thread.Sleep(50);
				typing.StandardInput.WriteLine(l.Value);
			}
		}) { IsBackground = true };
		feeder.Start();
		return feeder;
	}

	[Fact]
	public void ASecondGameJoinsOverTheSocket_BothVotesStartTheRunAndBothPlayOnThroughTheSameLevelsAndCamp()
	{
		BothInTheHomeTown();
		// In the home town the host's hero walks up into the way out and uses it: the world map opens in both games, and each
		// chooses the location under its cursor; both then load the one level that the server's world seed put there.
		TestSetup.Hold(KeyCode.W, () => GameSync.instance.localPlayerObj.transform.position.y > 3.5f);
		FrontEndStoryTests.Press(KeyCode.E);
		RunUntil(() => UIManager.Instance.CurrentPanel is WorldMapManager && Joiner("setting current panel to WorldMapPanel"));
		Both(KeyCode.D, "d");
		Wait(0.5);
		Both(KeyCode.E, "e");
		RunUntil(() => BothSpawned(2));
		// The host's hero steps beside the adventure's way out (as the arena tests do) and uses it; the results, then camp, in both.
		PlayerControls hero = GameSync.instance.localPlayerObj;
		hero.TeleportTo(Array.Find(UnityEngine.Object.FindObjectsOfType<PortalObject>(), p => p.goToCamp).transform.position);
		CameraManager.Instance.TeleportToTarget(hero.transform);
		Wait(1);  // its new position reaches the other game
		FrontEndStoryTests.Press(KeyCode.E);
		RunUntil(() => log.Contains("Log: Trait change counter: 0") && Joiner("Trait change counter"));
		Wait(2);  // the cards come up
		Both(KeyCode.E, "e");
		RunUntil(() => BothSpawned(3));
		// Each hero walks up to the hunt and takes it; after the night, the day's banner waits for both games' confirm.
		GameObject hunt = GameObject.Find("Hunting");
		hero = GameSync.instance.localPlayerObj;
		Input.SetKey(KeyCode.D, true);
		TestSetup.Hold(KeyCode.W, () => hero.interactables.Contains(hunt));
		Input.SetKey(KeyCode.D, false);
		FrontEndStoryTests.Press(KeyCode.E);
		joiner.StandardInput.WriteLine(">w");
		RunUntil(() => PlayerManager.Players[1].controls.transform.position.y > -1f);
		joiner.StandardInput.WriteLine("<w");
		joiner.StandardInput.WriteLine("e");
		RunUntil(() => UIManager.Instance.OverlayPanel is DayChangePanel && Joiner("setting overlay panel to DayChangePanel"));
		int closed = Joined("setting overlay panel to null");
		Both(KeyCode.E, "e");
		RunUntil(() => UIManager.Instance.OverlayPanel == null && Joiner("setting overlay panel to null", closed + 1));
		Both(KeyCode.E, "e");
		RunUntil(() => BothSpawned(4));
		EndJoiner();

		string joined = output.ToString();
		Assert.Equal(2, log.FindAll(l => l.StartsWith("Log: PlayerHook for player ")).Count);
		Assert.Equal(2, GameSync.instance.playerSyncs.Count);
		Assert.Same(NetworkServer.connections[0], GameSync.instance.playerSyncs[1].connectionToClient);
		Assert.Contains("Log: Received FINISH command for player slot 1", log);
		Assert.Contains("Replaced meta data with host's meta data", joined);
		Assert.Contains("TitleManager: actually replacing Home Selection", joined);
		// Both votes counted: the joining game's reached the host's vote, and the host's start of the run reached the joining game.
		Assert.Contains("Log: Confirm pressed for player number 2", log);
		Assert.Contains("Log: CutscenePlayer: playing movie Opening", log);
		Assert.Contains("CutscenePlayer: playing movie Opening", joined);
		// The world map's choices and camp: the same world in both games, and the same levels loaded in both, in order: the home
		// town, the adventure, camp and the location chosen after the day's banner.
		Assert.Equal(GameSync.instance.worldSeed, WorldMapManager.instance.seed);
		Assert.Equal(new[] { "DesertIntro", "MapGenPlayground", "CampRiver", "MapGenPlayground" }, Levels(log));
		Assert.Equal(Levels(log), Levels(new List<string>(joined.Split('\n'))));
		NoException();
	}

	// Online, a hero's death went back into itself until the host's stack overflowed. Each hero falls in its own game (the
	// joining game's by its cheat window); the party's death dialogue comes up in both, each answers, and both wake at camp.
	[Fact]
	public void OnlineThePartysWipeTakesBothGamesToCamp()
	{
		BothInTheHomeTown("Development");
		Wait(2);
		PlayerControls hero = GameSync.instance.localPlayerObj;
		hero.SendMessage("Damage", new DamageInfo(hero.transform, AttackType.Unblockable, hero.transform.position, hero.transform.position, 200));
		foreach (string line in new[] { "BackQuote", "[>> SHOW PLAYER OPTIONS]", "[Damage Players]", "[Damage Players]", "[Hide Cheats]" })
		{
			joiner.StandardInput.WriteLine(line);
			Wait(0.5);
		}
		RunUntil(() => UIManager.Instance.OverlayPanel is DialoguePanel && Joiner("Processing Dialogue event from queue: MultiDeath"));
		Wait(2);
		Both(KeyCode.E, "e");
		RunUntil(() => BothSpawned(2));
		// At camp the host's hero cooks and the joining game's hunts; the cooking's dialogues, whose source is the camp's
		// manager, come up in both games and each answers; the dish is cooked and both games go on through the night to the next day.
		Wait(2);
		hero = GameSync.instance.localPlayerObj;
		GameObject cook = GameObject.Find("Cooking");
		Input.SetKey(KeyCode.W, true);
		TestSetup.Hold(KeyCode.A, () => hero.interactables.Contains(cook));
		Input.SetKey(KeyCode.W, false);
		FrontEndStoryTests.Press(KeyCode.E);
		joiner.StandardInput.WriteLine(">w");
		RunUntil(() => PlayerManager.Players[1].controls.transform.position.y > -1f, 600);
		joiner.StandardInput.WriteLine("<w");
		joiner.StandardInput.WriteLine("e");
		RunUntil(() => UIManager.Instance.cookingPanel != null && UIManager.Instance.cookingPanel.gameObject.activeSelf
			&& Joiner("setting current panel to CookingPanel"), 600);
		Wait(1);
		foreach (KeyCode k in new[] { KeyCode.E, KeyCode.D, KeyCode.E }) FrontEndStoryTests.Press(k);  // Fish, Ice
		foreach (string graph in new[] { "CookConfirm", "CookNew" })
		{
			RunUntil(() => NewDialogueManager.CurrentDialogueGraph?.dialogueGraphId == graph && Joiner("Processing Dialogue event from queue: " + graph), 600);
			for (int i = 0; i < 2 && NewDialogueManager.CurrentDialogueGraph?.dialogueGraphId == graph; i++)
			{
				Wait(2);
				Both(KeyCode.E, "e");
			}
		}
		RunUntil(() => UIManager.Instance.OverlayPanel is DayChangePanel && Joiner("setting overlay panel to DayChangePanel"), 600);
		EndJoiner();

		Assert.Contains("Log: Received message OnCookingPanelEnded", log);
		Assert.Contains("Received message OnCookingPanelEnded", output.ToString());
		Assert.Contains("Attempting to cook", output.ToString());
		Assert.True(UIManager.Instance.OverlayPanel is DayChangePanel);
		Assert.Equal(new[] { "DesertIntro", "CampDesert" }, Levels(log));
		Assert.Equal(Levels(log), Levels(new List<string>(output.ToString().Split('\n'))));
		NoException();
	}

	// The README's mod NPC, in both games' data folders, answered online by the host's hero: both boxes go on to the answer's
	// node and close.
	[Fact]
	public void OnlineTheModNpcIsAnsweredInBothGames()
	{
		BothInTheHomeTown(mod: StoryTraitTests.ElderMod);
		PlayerControls hero = GameSync.instance.localPlayerObj;
		TestSetup.Hold(KeyCode.A, () => hero.interactables.Contains(GameObject.Find("Elder")));
		Wait(1);  // its new position reaches the other game
		FrontEndStoryTests.Press(KeyCode.E);
		RunUntil(() => Joiner("Sprite name: ElderIdle"));
		Wait(2);  // the text has come
		FrontEndStoryTests.Press(KeyCode.E);
		RunUntil(() => Joiner("key: rested  value: 1"));
		Wait(2);
		FrontEndStoryTests.Press(KeyCode.E);
		RunUntil(() => UIManager.Instance.OverlayPanel == null && Joiner("On dialogue close finished"));
		EndJoiner();

		Assert.Equal(1, EventFlagManager.GetEventFlag("rested"));
		NoException();
	}

	// Online, the party's fall on the final day ends the run in both games: each goes through its myths to GameEnd, the
	// relaunch dialog and Roa's game-end dialogue (the joining game threw for want of the run's meta data, its own stop showed the
	// failed join's message, and the ended session's GameSync stayed on, so Roa's dialogue was lost); Yes takes each back to the hub,
	// offline, where a wisp joins.
	[Fact]
	public void OnlineTheFinalDaysFallEndsTheRunInBothGames_AndYesGoesBackToTheOfflineHub()
	{
		BothInTheHomeTown("Development");
		// The host's cheat window (a development build's, as `--mode Development` starts it) moves the calendar on to the final
		// morning; each game closes the calendar's messages.
		GameManager.Instance.mode = GameMode.Development;
		FrontEndStoryTests.Press(KeyCode.BackQuote);
		int shown = Joined("Processing Dialogue event from queue");
		for (int i = 0; i < 9; i++)
		{
			GUI.Click(">>");
			Wait(2);
			if (!(UIManager.Instance.OverlayPanel is DialoguePanel)) continue;
			RunUntil(() => Joiner("Processing Dialogue event from queue", shown + 1), 480);
			shown++;
			Wait(2);
			int closed = Joined("On dialogue close finished");
			Both(KeyCode.E, "e");
			RunUntil(() => UIManager.Instance.OverlayPanel == null && Joiner("On dialogue close finished", closed + 1), 480);
		}
		// Each hero falls in its own game (the joining game's by its cheat window); the ending's death dialogue, then the movie.
		PlayerControls hero = GameSync.instance.localPlayerObj;
		hero.SendMessage("Damage", new DamageInfo(hero.transform, AttackType.Unblockable, hero.transform.position, hero.transform.position, 200));
		foreach (string line in new[] { "BackQuote", "[>> SHOW PLAYER OPTIONS]", "[Damage Players]", "[Damage Players]", "[Hide Cheats]" })
		{
			joiner.StandardInput.WriteLine(line);
			Wait(0.5);
		}
		RunUntil(() => UIManager.Instance.OverlayPanel is DialoguePanel && Joiner("Processing Dialogue event from queue: BasicEndingDeath"), 480);
		Wait(2);
		Both(KeyCode.E, "e");
		// Each game's two myths (E in each), GameEnd, Roa's game-end dialogue (E) and the relaunch dialog.
		for (int k = 1; k <= 2; k++)
		{
			RunUntil(() => log.FindAll(l => l.EndsWith("OnEventStarted FinalMyth")).Count == k && Joiner("OnEventStarted FinalMyth", k), 480);
			Wait(4);
			Both(KeyCode.E, "e");
		}
		RunUntil(() => log.Exists(l => l.StartsWith("Log: Processing Dialogue event from queue: RoaGameEnd"))
			&& Joiner("Processing Dialogue event from queue: RoaGameEnd"), 480);
		Wait(2);
		Both(KeyCode.E, "e");
		RunUntil(() => log.Contains("Warning: LogLive: EventManager OnEventFinished ResetGraveyard") && Joiner("OnEventFinished ResetGraveyard"), 480);
		Assert.True(LobbyManager.s_Singleton.infoPanel.gameObject.activeInHierarchy);
		// Yes in each: the hub loads again, offline, and E makes a wisp join.
		const string hub = "Resource Loader: loading graveyard took";
		int hubs = log.FindAll(l => l.Contains(hub)).Count, joinerHubs = Joined(hub);
		int wisps = log.FindAll(l => l.EndsWith(" joined: 0")).Count, joinerWisps = Joined(" joined: 0");
		PlayerHost.Boot.Command("+click Yes");
		joiner.StandardInput.WriteLine("+click Yes");
		RunUntil(() => log.FindAll(l => l.Contains(hub)).Count > hubs && Joiner(hub, joinerHubs + 1), 480);
		Wait(2);
		Both(KeyCode.E, "e");
		RunUntil(() => log.FindAll(l => l.EndsWith(" joined: 0")).Count > wisps && Joiner(" joined: 0", joinerWisps + 1), 480);
		EndJoiner();

		string joined = output.ToString();
		foreach (string step in new[] { "OnEventStarted GameEnd", "OnEventStarted ShowRelaunchDialog", "Processing Dialogue event from queue: RoaGameEnd" })
		{
			Assert.Contains(log, l => l.Contains(step));
			Assert.Contains(step, joined);
		}
		Assert.DoesNotContain("The online game could not be joined.", joined);
		Assert.DoesNotContain(log, l => l.Contains("called on server"));
		Assert.True(GameSync.instance == null);
		Assert.True(log.FindAll(l => l.EndsWith(" joined: 0")).Count > wisps && Joined(" joined: 0") > joinerWisps);
		Assert.False(NetworkServer.active);
		Assert.Equal(GameSync.GameState.OFFLINE, GameSync.gameState);
		NoException();
	}

	// Online, a dialogue opens on every game by its id, which each game looks up in the dialogue list. Every dialogue that
	// the booted start program's managers and selectors hold (in the hub, at camp, and the boss arena's) is found there by its id.
	[Fact]
	public void EveryDialogueOfTheStartProgram_IsFoundByItsIdInTheDialogueList()
	{
		FrontEndStoryTests.BootToGraveyard("Dialogues");
		var held = new List<NewDialogueGraphInfo>();
		HeldInScene(held);
		GameManager.LoadLevel("CampDesert", string.Empty);
		TestSetup.Until(() => SceneManager.GetActiveScene().name == "CampDesert" && !GameManager.LevelIsLoading, 600);
		HeldInScene(held);
		Held(Resources.Load<GameObject>("ProcGen/desert/BossArena").GetComponent<ArenaChunkInfo>(), held, 0);

		Assert.Superset(new HashSet<string> { "Day2", "Shopkeeper", "CookConfirm", "FinalMorningMulti", "BasicEndingDeath", "BossDefeated" }, new HashSet<string>(held.ConvertAll(g => g.dialogueGraphId)));
		Assert.Empty(held.ConvertAll(g => g.dialogueGraphId).FindAll(id => ResourceLoader.Instance.GetDialogueGraph(id)?.dialogueGraphId != id));
	}

	// The dialogues that the live objects' components hold, and those of their inactive children (a village shown later).
	static void HeldInScene(List<NewDialogueGraphInfo> held)
	{
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			if (t.parent == null) foreach (MonoBehaviour b in t.GetComponentsInChildren<MonoBehaviour>(true)) Held(b, held, 0);
	}

	// The dialogues an object holds: in its fields, in their lists, and in the plain objects of those (a selector's options, a wave's actions).
	static void Held(object o, List<NewDialogueGraphInfo> held, int depth)
	{
		if (o is NewDialogueGraphInfo g) held.Add(g);
		else if (o == null || depth > 5 || o is string || depth > 0 && o is UnityEngine.Object || o.GetType().IsPrimitive) return;
		else if (o is System.Collections.IEnumerable list) foreach (object e in list) Held(e, held, depth + 1);
		else foreach (System.Reflection.FieldInfo f in o.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
			Held(f.GetValue(o), held, depth + 1);
	}

	const string load = "Error: Received network command to load level ";

	static List<string> Levels(List<string> lines) => lines.FindAll(l => l.StartsWith(load)).ConvertAll(l => l.Substring(load.Length).Trim());

	static void NoException()
	{
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
		Assert.DoesNotContain("Exception", output.ToString());
	}

	static void EndJoiner()
	{
		joiner.StandardInput.Close();
		if (!joiner.WaitForExit(5000)) joiner.Kill();
	}

	// An online run saved in the home town is hosted again from the lobby menu's Host Saved Game (E on its slot in the
	// online load panel); a second start of the joining game joins and takes the host's save, both Ready, and both games rebuild
	// the saved world map and load the saved level with the saved heroes.
	[Fact]
	public void ASavedOnlineRunIsHostedAgain_BothGamesLoadTheSavedLevelWithTheSavedHeroes()
	{
		BothInTheHomeTown();
		EndJoiner();
		// The host's save goes with it into its second start's folders.
		const string file = SaveManager.onlineGameSaveDataName + "1" + SaveManager.saveFileExtension;
		string saved = File.ReadAllText(SaveManager.SaveDataPath + file);
		GameSync.instance = null;
		GameSync.gameState = GameSync.GameState.OFFLINE;
		LobbyManager lm = LobbyMenu("Host", () => { Directory.CreateDirectory(SaveManager.SaveDataPath); File.WriteAllText(SaveManager.SaveDataPath + file, saved); });
		Click(lm.mainMenuPanel, "Host Saved Game");
		Engine.RunFrames(10);
		FrontEndStoryTests.Press(KeyCode.E);
		Engine.RunFrames(2);
		Assert.True(NetworkServer.active);
		Thread feeder = StartJoiner("Release", false);
		clock = Stopwatch.StartNew();
		// The host is Ready once the joiner's lobby row is there; Ready alone starts the game without it.
		RunUntil(() => UnityEngine.Object.FindObjectsOfType<LobbyPlayer>().Length == 2, 150);
		PlayerHost.Boot.Command("+click Ready");
		RunUntil(() => BothSpawned(1));
		feeder.Join();
		EndJoiner();

		GameSaveData save = JSONParser.LoadJSONString<GameSaveData>(saved);
		Assert.Equal("DesertIntro", save.townSceneName);
		Assert.Equal(new[] { "DesertIntro" }, Levels(log));
		Assert.Equal(Levels(log), Levels(new List<string>(output.ToString().Split('\n'))));
		Assert.Equal(save.worldMapSeed, WorldMapManager.instance.seed);
		Assert.Contains("WM seed: " + save.worldMapSeed + " ", output.ToString());
		Assert.Equal(save.currentDateIndex, CalendarLogic.instance.currentDateIndex);
		Assert.Equal(save.psds.ConvertAll(p => p.playerName + p.playerClass), PlayerManager.Players.ConvertAll(p => p.playerName + p.playerClass));
		Assert.Equal(save.psds[1].bsd.maxHealth, PlayerManager.Players[1].stats.maxHealth);
		Assert.Contains("PlayerStats synced: slot 1 data: {\"playerName\":\"" + save.psds[1].playerName + "\",\"playerClass\":" + (int)save.psds[1].playerClass, output.ToString());
		NoException();
	}
}

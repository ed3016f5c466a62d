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

// Issue 29: a second game on this machine joins the hosted lobby over TCP and plays on through the home-town vote, the home town and
// the world map to the next level; a join with no host fails.
public class OnlineLobbyTests : IDisposable
{
	// A port on which no test listens.
	const int Port = 47977;
	static readonly List<string> log = new List<string>();

	// Hosting leaves the game in its online state, and the world map's choice its adventure; the next tests start offline.
	public void Dispose()
	{
		Engine.Reset();
		GameSync.instance = null;
		GameSync.gameState = GameSync.GameState.OFFLINE;
		WorldMapManager.adventureMapInfo = null;
		WorldMapManager.adventureMapSeed = 0;
	}

	static void Click(Component panel, string button) => panel.transform.Find(button).GetComponent<Button>().onClick.Invoke();

	// The booted game's title opened on its lobby menu (the hub's Online spot).
	static LobbyManager LobbyMenu(string name)
	{
		FrontEndStoryTests.BootToGraveyard(name);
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

	// The joining game is a second start program (real time, its own folders) fed typed lines as a user types them; this test's game hosts
	// on the lobby's own port.
	[Fact]
	public void ASecondGameJoinsOverTheSocket_BothVotesStartTheRunAndTheWorldMapTakesBothToOneLevel()
	{
		// The joining game's own folders beside the program, as a returning player's: settings defaulted, start-up note read.
		string profile = "join-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Engine.Reset();
		PlayerHost.Host.Prepare(Path.Combine(AppContext.BaseDirectory, profile));
		PlayerPrefs.SetInt("DefaultSettingsTriggered", 2);
		PlayerPrefs.SetInt("ShowedStartUpMessage", 1);
		PlayerPrefs.Save();
		LobbyManager lm = LobbyMenu("Host");
		Click(lm.mainMenuPanel, "Host");
		Engine.RunFrames(2);
		Assert.True(NetworkServer.active);

		var output = new StringBuilder();
		var psi = new ProcessStartInfo("dotnet", "Player.dll --profile " + profile)
		{
			WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
		};
		using (Process joiner = Process.Start(psi))
		{
			joiner.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			joiner.BeginOutputReadLine();
			// Its hub, the first join's greeting, the walk to the Online spot, the room code, a class, Ready; later its vote.
			var lines = new List<KeyValuePair<double, string>>();
			double t = 21;
			void At(double wait, string line) { t += wait; lines.Add(new KeyValuePair<double, string>(t, line)); }
			At(0, "e"); At(4, "e"); At(4, "d");
			for (int i = 0; i < 5; i++) At(0.3, "d");
			for (int i = 0; i < 4; i++) At(0.3, "w");
			At(0.3, "e"); At(11, "+click IPInput"); At(0.5, "\"127.0.0.1"); At(0.5, "");
			At(4, "e");
			foreach (string k in new[] { "d", "e", "e", "e", "e" }) At(0.3, k);
			At(2, "+click Ready");
			At(25, "e");
			var feeder = new Thread(() =>
			{
				var clock = Stopwatch.StartNew();
				foreach (var l in lines)
				{
					while (clock.Elapsed.TotalSeconds < l.Key) Thread.Sleep(50);
					joiner.StandardInput.WriteLine(l.Value);
				}
			}) { IsBackground = true };
			feeder.Start();
			try
			{
				// The host plays as the joiner does, in real time: its class, then Ready once the joiner has its row.
				var clock = Stopwatch.StartNew();
				void RunUntil(Func<bool> done, double seconds = 240)
				{
					while (clock.Elapsed.TotalSeconds < seconds && !done())
					{
						Engine.Step();
						Thread.Sleep(10);
					}
				}
				bool Joiner(string text, int count = 1)
				{
					lock (output) return output.ToString().Split(text).Length > count;
				}
				RunUntil(() => NetworkServer.connections.Count == 1, 150);
				foreach (KeyCode k in new[] { KeyCode.E, KeyCode.D, KeyCode.E, KeyCode.E, KeyCode.E, KeyCode.E }) FrontEndStoryTests.Press(k);
				PlayerHost.Boot.Command("+click Ready");
				RunUntil(() => UIManager.Instance != null && UIManager.Instance.CurrentPanel is HomeSelectionPanel, 150);
				// The host's vote; the joining game's comes as its input.
				FrontEndStoryTests.Press(KeyCode.E);
				RunUntil(() => log.Contains("Log: CutscenePlayer: playing movie Opening") && Joiner("CutscenePlayer: playing movie Opening"));
				// In the home town the host's hero walks up into the way out and uses it: the world map opens in both games, and each
				// chooses the location under its cursor; both then load the one level that the server's world seed put there.
				RunUntil(() => log.Contains("Log: All players spawned everywhere") && Joiner("Player in slot 1 spawned on this client"));
				CampEndTests.Hold(KeyCode.W, () => GameSync.instance.localPlayerObj.transform.position.y > 3.5f);
				FrontEndStoryTests.Press(KeyCode.E);
				RunUntil(() => UIManager.Instance.CurrentPanel is WorldMapManager && Joiner("setting current panel to WorldMapPanel"));
				FrontEndStoryTests.Press(KeyCode.E);
				joiner.StandardInput.WriteLine("e");
				RunUntil(() => log.FindAll(l => l == "Log: All players spawned everywhere").Count == 2 && Joiner("Player in slot 1 spawned on this client", 2));
			}
			finally
			{
				joiner.StandardInput.Close();
				if (!joiner.WaitForExit(5000)) joiner.Kill();
			}
		}
		Directory.Delete(Path.Combine(AppContext.BaseDirectory, profile), true);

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
		// The world map's choice: the same world in both games, and the same level loaded in both.
		Assert.Equal(GameSync.instance.worldSeed, WorldMapManager.instance.seed);
		string level = log.FindLast(l => l.StartsWith("Error: Received network command to load level ")).Substring(7);
		Assert.NotEqual("Received network command to load level DesertIntro", level);
		Assert.Contains(level, joined);
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
		Assert.DoesNotContain("Exception", joined);
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Network;
using Xunit;

// Issue 21: a second peer joins the hosted lobby; the lobby starts the game; inputs, commands and sync vars reach the peers.
public class OnlineLobbyTests : IDisposable
{
	static readonly List<string> log = new List<string>();

	// Hosting leaves the game in its online state; the next tests start offline.
	public void Dispose()
	{
		Engine.Reset();
		GameSync.instance = null;
		GameSync.gameState = GameSync.GameState.OFFLINE;
	}

	static void Click(Component panel, string button) => panel.transform.Find(button).GetComponent<Button>().onClick.Invoke();

	static LobbyPlayer Row(NetworkConnection conn) => Array.Find(UnityEngine.Object.FindObjectsOfType<LobbyPlayer>(), p => conn == null ? p.isLocalPlayer : p.connectionToClient == conn);

	// The booted game's title opened on its lobby menu (the hub's Online spot), hosted, and a second peer connected to its room code.
	static NetworkClient HostWithPeer(string name, out LobbyManager lm)
	{
		FrontEndStoryTests.BootToGraveyard(name);
		log.Clear();
		Application.logMessageReceived += (text, stack, type) => log.Add(type + ": " + text + (type == LogType.Exception ? stack : ""));
		// As the hub's Online spot loads the title.
		GraveyardManager.selectedMenuTarget = GraveyardManager.GraveyardMenuTarget.Online;
		GameManager.Instance.Reset_Internal(false);
		SceneManager.LoadScene("TitleScreen");
		for (int i = 0; i < 1500 && (LobbyManager.s_Singleton == null || !LobbyManager.s_Singleton.mainMenuPanel.gameObject.activeInHierarchy); i++)
			Engine.Step();
		lm = LobbyManager.s_Singleton;
		Click(lm.mainMenuPanel, "Host");
		Engine.RunFrames(2);
		var peer = new NetworkClient();
		peer.Connect(LobbyWaitingText.roomCode, lm.networkPort);
		Engine.RunFrames(10);
		return peer;
	}

	static LobbyClassSelector Column(LobbyPlayer p) => Array.Find(UnityEngine.Object.FindObjectsOfType<LobbyClassSelector>(), c => c.lobbyPlayer == p);

	// Each picks a class in the lobby's class select: the host by keys (E takes the keyboard, D the next class, E on through name,
	// palette and confirm), the peer by its column's arrow and confirm button.
	static void PickClasses(NetworkClient peer)
	{
		foreach (KeyCode k in new[] { KeyCode.E, KeyCode.D, KeyCode.E, KeyCode.E, KeyCode.E, KeyCode.E }) FrontEndStoryTests.Press(k);
		LobbyClassSelector other = Column(Row(peer.connection));
		peer.Act(() => { Click(other.arrows[1], "Right"); Click(other.confirmButton.transform.parent, "ConfirmButton"); });
	}

	// Both lobby players have picked and are ready: the peer's game player in the play scene.
	static NetworkClient InPlayScene(string name, out PlayerSync other)
	{
		NetworkClient peer = HostWithPeer(name, out LobbyManager lm);
		PickClasses(peer);
		Row(null).readyButton.onClick.Invoke();
		peer.Act(() => Row(peer.connection).readyButton.onClick.Invoke());
		Engine.RunFrames(3);
		other = Array.Find(UnityEngine.Object.FindObjectsOfType<PlayerSync>(), s => s.connectionToClient == peer.connection);
		return peer;
	}

	[Fact]
	public void PeerJoinsAndBothReady_ThePlaySceneLoadsWithBothPlayersHooked()
	{
		NetworkClient peer = HostWithPeer("Join", out LobbyManager lm);
		Assert.True(peer.isConnected);
		Assert.Single(NetworkServer.connections);
		Assert.Equal(UnityEngine.Network.player.ipAddress, lm.GetComponentInChildren<LobbyWaitingText>().codeText.text);
		Assert.NotNull(Row(peer.connection));
		Assert.Equal("Player 2", Row(peer.connection).playerName);

		int before = Column(Row(peer.connection)).classIndex;
		PickClasses(peer);
		Assert.Equal(1, Row(null).playerClassIndex);
		Assert.Equal(before + 1, Row(peer.connection).playerClassIndex);
		Row(null).readyButton.onClick.Invoke();
		Engine.RunFrames(2);
		Assert.DoesNotContain("Log: PlayerHook for player Player 1", log);
		peer.Act(() => Row(peer.connection).readyButton.onClick.Invoke());
		// The play scene, the loading screen, loads the title; the host's data goes out and the first sync operation begins.
		for (int i = 0; i < 1500 && !log.Contains("Log: syncState 1 is not yet finished, still waiting"); i++)
			Engine.Step();

		Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
		Assert.Contains("Log: PlayerHook for player Player 1", log);
		Assert.Contains("Log: PlayerHook for player Player 2", log);
		Assert.Equal("Player 2", PlayerManager.GetPlayerInSlot(1).playerName);
		Assert.Equal(PlayerManager.Instance.playerClassDataList[before + 1].playerClass, PlayerManager.GetPlayerInSlot(1).playerClass);
		Assert.Equal(PlayerManager.Instance.playerClassDataList[1].playerClass, PlayerManager.GetPlayerInSlot(0).playerClass);
		Assert.Equal(2, GameSync.instance.playerSyncs.Count);
		Assert.Equal(1, GameSync.instance.playerSyncs[1].playerSlot);
		Assert.Equal(before + 1, GameSync.instance.playerSyncs[1].classIndex);
		Assert.Same(peer.connection, GameSync.instance.playerSyncs[1].connectionToClient);
		Assert.True(GameSync.instance.playerSyncs[0].isLocalPlayer);

		// The barrier waits for the peer's slot too; then the home-town vote opens.
		Assert.Null(UnityEngine.Object.FindObjectOfType<HomeSelectionPanel>());
		PlayerSync other = GameSync.instance.playerSyncs[1];
		peer.Act(() => { other.CallCmdStartSyncOperation(1); other.CallCmdEndSyncOperation(1); });
		Assert.IsType<HomeSelectionPanel>(UIManager.Instance.CurrentPanel);
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void PeerInputReachesTheHostAsACommandAndComesBackAsTheRpc()
	{
		NetworkClient peer = InPlayScene("Input", out PlayerSync other);
		var rpcs = new List<int>();
		peer.RegisterHandler(MsgType.Rpc, m => rpcs.Add(m.reader.ReadUInt16()));
		peer.GetStatsOut(out int sentBefore, out _, out _, out _);
		GameManager.playerInput[1].ConfirmPressed = true;

		peer.Act(() => other.PropagateLocalInput());
		peer.GetStatsOut(out int sentAfter, out _, out _, out _);
		Assert.Equal(sentBefore + 1, sentAfter);
		Assert.Contains("Log: Received input on server for player slot: 1 confirmation: True cancel: False", log);
		Assert.Single(rpcs);
		Assert.Contains("Log: Received input on client for player slot: 1 confirmation: True cancel: False", log);
		GameManager.playerInput[1].ConfirmPressed = false;
		Engine.Step();
		Assert.Contains("Log: Processing network input for player 2", log);
	}

	[Fact]
	public void ChangedPlayerNameGoesToThePeerInTheNextUpdate()
	{
		NetworkClient peer = InPlayScene("SyncVar", out PlayerSync other);
		GameObject copy = UnityEngine.Object.Instantiate(other.gameObject);
		PlayerSync copied = copy.GetComponent<PlayerSync>();
		var ids = new List<NetworkInstanceId>();
		peer.RegisterHandler(MsgType.UpdateVars, m => { ids.Add(m.reader.ReadNetworkId()); copied.OnDeserialize(m.reader, false); });
		Engine.Step();
		Assert.Empty(ids);

		other.NetworkplayerName = "Ada";
		Assert.Equal("Player 2", copied.playerName);
		Engine.Step();
		Assert.Equal(new[] { other.netId }, ids);
		Assert.Equal("Ada", copied.playerName);
		Assert.Equal(1, copied.playerSlot);
	}

	// The booted game on Steam (its marker file) with the lobby menu: the host hosts and invites through the overlay; the peer accepts
	// the invite in its own process, whose join path (back to the lobby menu, which resets the connections) resets only its own.
	[Fact]
	public void AnAcceptedSteamInviteJoinsTheHostsLobby()
	{
		FrontEndStoryTests.BootToGraveyard("SteamInvite", beforeBoot: () =>
		{
			SteamAPI.Shutdown();
			typeof(SteamManager).GetField("s_EverInialized", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
			File.WriteAllText(Path.Combine(Application.dataPath, "use_steam"), "");
		});
		log.Clear();
		Application.logMessageReceived += (text, stack, type) => log.Add(type + ": " + text + (type == LogType.Exception ? stack : ""));
		// The title's manager, which the join waits for (its menus are not needed here).
		var title = new GameObject("TitleCanvas");
		title.SetActive(false);
		TitleManager tm = title.AddComponent<TitleManager>();
		tm.devMode = new GameObject("DevMode");
		tm.enabled = false;
		title.SetActive(true);
		LobbyManager lm = LobbyManager.s_Singleton;
		lm.ChangeTo(lm.mainMenuPanel);
		Click(lm.mainMenuPanel, "Host");
		Engine.RunFrames(2);
		AchievementManager.SteamManager.OnSteamInviteClicked();
		Engine.RunFrames(2);

		var peer = new NetworkClient();
		peer.Act(() => SteamFriends.AcceptGameInvite());
		Engine.RunFrames(200);

		Assert.True(NetworkServer.active);
		Assert.Single(NetworkServer.connections);
		Assert.Same(lm.client.connection, NetworkServer.connections[0]);
		Assert.Equal("Player 2", Row(NetworkServer.connections[0]).playerName);
		Assert.True(Row(null).connectionToClient.isConnected);
		Assert.Contains("Error: Trying to join game on IP: " + UnityEngine.Network.player.ipAddress, log);
	}
}

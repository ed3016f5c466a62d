// The start: the title screen's online lobby (the LobbyManager object, its panels with the lobby's class select, and the lobby and game
// player prefabs) and the play scene's GameSync, as the editor's scene and prefabs would hold them, and the start program's own lines
// that click a button or a text field (see Command).
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.Network;

namespace PlayerHost
{
	public static partial class Boot
	{
		static partial void AddLobby(GameObject titleCanvas, TitleManager tm)
		{
			// The title holds no lobby of its own: its lobby is the first scene's, which the engine keeps over the scenes
			// (DontDestroyOnLoad, in the network manager's Awake), and which the title manager's Start looks up.
			LobbyManager lm = LobbyManager.s_Singleton;
			tm.lobbyPanel = lm.gameObject;
			// The online home-town vote hides the lobby's class select.
			tm.homeSelectPanel.GetComponent<HomeSelectionPanel>().networkClassSelectPanel = lm.GetComponentInChildren<ClassSelectPanel>(true);
		}

		// The loading scene, the lobby's play scene, holds the game's GameSync, disabled until a server spawns it. It also holds the
		// LobbyManager, kept over the scenes, which a Steam lobby entered at start (SteamManager.OnLobbyEnter) finds; loaded again as
		// the play scene, the kept one stays and the scene's own destroys itself in its Awake.
		static partial void AddGameSync()
		{
			Lobby().gameObject.SetActive(true);
			GameObject sync = Root("GameSync");
			sync.AddComponent<NetworkIdentity>();
			GameSync gs = sync.AddComponent<GameSync>();
			gs.projectilePrefabs = new GameObject[0];
			gs.effectPrefabs = new GameObject[0];
			// The holders of the objects spawned while a level loads and of those to be destroyed.
			gs.spawnedObjectsHolder = Child(sync, "SpawnedObjects").transform;
			gs.objectsToDestroyHolder = Child(sync, "ObjectsToDestroy").transform;
		}

		// The scene that a saved online game's loading screen loads, where the host's save is handed on: a scene root with a disabled
		// map generator, as the loading scene holds.
		public static void BuildOnlineLoadProxy()
		{
			GameObject sceneParent = SceneRoot(out GameObject mapGen);
			MapGenerator mg = mapGen.AddComponent<MapGenerator>();
			mg.isAStaticScene = true;
			mg.enabled = false;
			sceneParent.SetActive(true);
		}

		// The root "LobbyManager" (kept over resets by name) with the PlayerHook, its top bar, message panel, main menu and lobby
		// panel (inactive until the title's Online button opens them).
		public static LobbyManager Lobby()
		{
			GameObject root = CanvasRoot("LobbyManager");
			LobbyManager lm = root.AddComponent<LobbyManager>();
			root.AddComponent<PlayerHook>();
			lm.lobbyPlayerNoSavePrefab = LobbyPlayerPrefab<LobbyPlayer>("LobbyPlayer");
			lm.lobbyPlayerFromSavePrefab = LobbyPlayerPrefab<LobbyPlayerFromSave>("LobbyPlayerFromSave");
			lm.lobbyPlayerPrefab = lm.lobbyPlayerNoSavePrefab;  // the dedicated server's, which the menu does not set
			lm.gamePlayerPrefab = Engine.NewPrefab("NetworkPlayer");
			lm.gamePlayerPrefab.AddComponent<NetworkIdentity>();
			lm.gamePlayerPrefab.AddComponent<PlayerSync>();
			ClientScene.RegisterPrefab(lm.gamePlayerPrefab);

			lm.topPanel = Child(root, "TopPanel", true).AddComponent<LobbyTopPanel>();
			lm.statusInfo = Child(lm.topPanel.gameObject, "StatusInfo", true).AddComponent<Text>();
			lm.hostInfo = Child(lm.topPanel.gameObject, "HostInfo", true).AddComponent<Text>();
			Button(lm.topPanel.gameObject, "Back").onClick.AddListener(lm.GoBackButton);

			GameObject info = Child(root, "InfoPanel", true);
			info.AddComponent<Canvas>();
			LobbyInfoPanel ip = info.AddComponent<LobbyInfoPanel>();
			ip.lobbyManager = lm;
			ip.infoText = Child(info, "InfoText", true).AddComponent<Text>();
			ip.singleButton = Button(info, "OK");
			ip.buttonText = ip.singleButton.gameObject.AddComponent<Text>();
			ip.doubleButton1 = Button(info, "Yes");
			Child(ip.doubleButton1.gameObject, "Text", true).AddComponent<Text>();
			ip.doubleButton2 = Button(info, "No");
			Child(ip.doubleButton2.gameObject, "Text", true).AddComponent<Text>();
			info.SetActive(false);
			lm.infoPanel = ip;

			GameObject lobby = Child(root, "LobbyPanel", true);
			lobby.AddComponent<LobbyPlayerList>();
			lobby.AddComponent<LobbyWaitingText>().codeText = Child(lobby, "RoomCode", true).AddComponent<Text>();
			LobbyClassSelect(lobby);
			lobby.SetActive(false);
			lm.lobbyPanel = lobby.GetComponent<RectTransform>();
			// The online load panel: the online runs' save slots, and its Cancel button.
			lm.onlineLoadPanel = Child(root, "OnlineLoadPanel", true).GetComponent<RectTransform>();
			lm.onlineLoadPanel.gameObject.SetActive(false);
			OnlineLoadGamePanel olp = lm.onlineLoadPanel.gameObject.AddComponent<OnlineLoadGamePanel>();
			SaveSlots(olp);
			Button(olp.gameObject, "Cancel").onClick.AddListener(olp.OnCancel);
			GameObject serverList = Child(root, "ServerListPanel", true);
			serverList.SetActive(false);

			GameObject menuGo = Child(root, "MainMenuPanel", true);
			menuGo.SetActive(false);
			LobbyMainMenu menu = menuGo.AddComponent<LobbyMainMenu>();
			menu.lobbyManager = lm;
			menu.lobbyPanel = lm.lobbyPanel;
			menu.lobbyServerList = serverList.GetComponent<RectTransform>();
			menu.ipInput = Child(menuGo, "IPInput", true).AddComponent<InputField>();
			menu.matchNameInput = Child(menuGo, "MatchNameInput", true).AddComponent<InputField>();
			menu.joinWaitingText = Child(menuGo, "JoinWaitingText", true);
			Button(menuGo, "Host").onClick.AddListener(menu.OnClickHost);
			Button(menuGo, "Join").onClick.AddListener(menu.OnClickJoin);
			Button(menuGo, "Host Saved Game").onClick.AddListener(menu.OnClickHostSavedGame);
			Button(menuGo, "Dedicated").onClick.AddListener(menu.OnClickDedicated);
			Button(menuGo, "Server List").onClick.AddListener(menu.OnClickOpenServerList);
			lm.mainMenuPanel = menuGo.GetComponent<RectTransform>();
			return lm;
		}

		// The lobby's class select: a column for each lobby player's slot, with the scroll arrows and confirm button a mouse clicks.
		static void LobbyClassSelect(GameObject lobby)
		{
			GameObject select = Child(lobby, "ClassSelectPanel", true);
			select.AddComponent<LobbyClassSelectPanel>();
			ClassSelectPanel csp = select.AddComponent<ClassSelectPanel>();
			csp.classSelectors = new ClassSelector[4];
			for (int i = 0; i < 4; i++)
			{
				ClassSelector column = ClassColumn(select, i);
				LobbyClassSelector lcs = column.gameObject.AddComponent<LobbyClassSelector>();
				foreach (var f in typeof(ClassSelector).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
					f.SetValue(lcs, f.GetValue(column));
				Object.DestroyImmediate(column);
				lcs.playerName.onEndEdit.RemoveAllListeners();
				lcs.playerName.onEndEdit.AddListener(lcs.OnNameEntered);
				Button(lcs.arrows[0].gameObject, "Left").onClick.AddListener(() => lcs.OnClassScrollButtonClick(-1f));
				Button(lcs.arrows[1].gameObject, "Right").onClick.AddListener(() => lcs.OnClassScrollButtonClick(1f));
				lcs.confirmButton.GetComponent<Button>().onClick.AddListener(lcs.OnConfirmButtonClick);
				csp.classSelectors[i] = lcs;
			}
			ClassSelectParts(csp);
		}

		// A class select panel's texts, info panel and the names a player may not take (a placeholder list).
		static void ClassSelectParts(ClassSelectPanel csp)
		{
			csp.waitingText = Child(csp.gameObject, "WaitingText", true).AddComponent<Text>();
			csp.countdownText = Child(csp.gameObject, "CountdownText", true).AddComponent<Text>();
			csp.infoPanel = Child(csp.gameObject, "InfoPanel", true);
			csp.infoPanel.AddComponent<Canvas>();
			csp.infoPanel.SetActive(false);
			csp.blockedNamesText = new TextAsset("Admin\nModerator\nServer");
		}

		static Button Button(GameObject parent, string name)
		{
			GameObject b = Child(parent, name, true);
			b.AddComponent<Image>();
			return b.AddComponent<Button>();
		}

		// A lobby row: its player and its Ready button.
		static LobbyPlayer LobbyPlayerPrefab<T>(string name) where T : LobbyPlayer
		{
			GameObject prefab = Engine.NewPrefab(name);
			prefab.AddComponent<RectTransform>();
			prefab.AddComponent<NetworkIdentity>();
			LobbyPlayer player = prefab.AddComponent<T>();
			player.readyButton = Button(prefab, "Ready");
			ClientScene.RegisterPrefab(prefab);
			return player;
		}

		// The start program's own lines, which begin with "+": "+click NAME" clicks the first active button of that name, or the text
		// field of that name (which then takes the typed text), as the mouse would.
		public static void Command(string line)
		{
			string[] words = line.Substring(1).Split(new[] { ' ' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
			string verb = words.Length > 0 ? words[0] : "";
			if (verb == "click" && words.Length > 1)
			{
				Button button = System.Array.Find(Object.FindObjectsOfType<Button>(), b => b.name == words[1].Trim() && b.IsInteractable());
				InputField field = System.Array.Find(Object.FindObjectsOfType<InputField>(), f => f.name == words[1].Trim());
				if (button != null) button.onClick.Invoke();
				else if (field != null) field.ActivateInputField();
				else System.Console.Out.WriteLine("[player] no button " + words[1]);
			}
			else System.Console.Out.WriteLine("[player] unknown line: " + line);
		}
	}
}

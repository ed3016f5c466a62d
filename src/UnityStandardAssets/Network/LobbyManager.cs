/*
 * The online lobby's network manager. It switches the lobby panels, keeps the hosting/loading flags
 * the menus set, starts the host once the lobby panel opens for a hosting player, joins a game by
 * address, and on the server, once every lobby player is ready, hands the lobby class select's choices to the party and
 * each lobby player's data to the game player through the LobbyHook.
 * Matchmaking and joining report their failures through the info panel.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
    public class LobbyManager : NetworkLobbyManager
    {
        public static LobbyManager s_Singleton;
        public static int localPlayerSlot = -1;

        public LobbyInfoPanel infoPanel;
        public LobbyTopPanel topPanel;
        public RectTransform mainMenuPanel;
        public RectTransform lobbyPanel;
        public RectTransform onlineLoadPanel;
        public Text statusInfo;
        public Text hostInfo;

        public LobbyPlayer lobbyPlayerNoSavePrefab;
        public LobbyPlayer lobbyPlayerFromSavePrefab;
        public string offlineSceneName = "Disconnected";
        public string defaultOnlineScene = "LoadingScreen";
        public string onlineLoadScene = "LoadingScreen";

        public bool isMatchmaking;
        public bool isHosting;
        public bool isLoadingGame;
        public bool errorShown;

        public delegate void BackButtonDelegate();
        public BackButtonDelegate backDelegate;

        private RectTransform currentPanel;

        private new void Awake()
        {
            base.Awake();
            if (singleton == this)
            {
                s_Singleton = this;
                backDelegate = SimpleBackClbk;
            }
        }

        public void ChangeTo(RectTransform newPanel)
        {
            if (currentPanel != null)
            {
                currentPanel.gameObject.SetActive(false);
            }
            if (newPanel != null)
            {
                newPanel.gameObject.SetActive(true);
            }
            currentPanel = newPanel;

            if (newPanel == mainMenuPanel)
            {
                backDelegate = SimpleBackClbk;
                SetServerInfo("Offline", "None");
                isMatchmaking = false;
            }
            else if (newPanel != null && newPanel == lobbyPanel && isHosting)
            {
                // The menu sets the lobby player prefab after switching panels, so host on the next frame.
                StartCoroutine(StartHostNextFrame());
            }
        }

        IEnumerator StartHostNextFrame()
        {
            yield return null;
            if (isHosting && currentPanel == lobbyPanel && !NetworkServer.active)
            {
                StartHost();
            }
        }

        public void GoBackButton()
        {
            if (backDelegate != null)
            {
                backDelegate();
            }
        }

        public void SimpleBackClbk()
        {
            ChangeTo(mainMenuPanel);
        }

        public void StopServerClbk()
        {
            StopServer();
            ChangeTo(mainMenuPanel);
        }

        public void StopHostClbk()
        {
            ResetLobbyManager();
            ChangeTo(mainMenuPanel);
        }

        // Back to the state the lobby starts in: no server, client or match, and no lobby players.
        public void ResetLobbyManager()
        {
            offlineScene = string.Empty;
            if (NetworkServer.active)
            {
                StopHost();
            }
            else if (client != null)
            {
                StopClient();
            }
            StopMatchMaker();
            if (LobbyPlayerList._instance != null)
            {
                LobbyPlayerList._instance.RemoveAllPlayers();
            }
            isHosting = false;
            isMatchmaking = false;
            isLoadingGame = false;
            errorShown = false;
            backDelegate = SimpleBackClbk;
        }

        // The lobby's buttons answer to the local player's slot.
        public void updateButtonsSlot()
        {
            foreach (AnimatedButton button in GetComponentsInChildren<AnimatedButton>(true))
            {
                button.selectedPlayerNumber = localPlayerSlot + 1;
            }
        }

        public void showRelaunchConfirmationDialogue()
        {
            gameObject.SetActive(true);
            ChangeTo(null);
            infoPanel.Display(ScriptLocalization.Get("Title/RelaunchOnlineGame"), ScriptLocalization.Get("General/Yes"), ScriptLocalization.Get("General/No"), RelaunchClbk, null);
        }

        // Ends the online session (the reset then takes its offline path) so a new one can be started.
        void RelaunchClbk()
        {
            GameSync.gameState = GameSync.GameState.OFFLINE;
            GameManager.Instance.Reset(false);
        }

        // The end of an online run: the session ends and its GameSync goes, as the reset's offline path ends one; the game state stays
        // online until the relaunch dialog's Yes, so that the end's steps run as for an online game over. It loads no offline scene, as
        // the run's end set, though a level loaded since (the end's graveyard, when the other game's part of the sync came late) set
        // it again.
        public void DisconnectEveryone()
        {
            offlineScene = null;
            if (NetworkServer.active)
            {
                StopHost();
            }
            else
            {
                StopClient();
            }
            Destroy(GameSync.instance.gameObject);
        }

        // The room code is this machine's address.
        public void UpdateServerAddress()
        {
            networkAddress = UnityEngine.Network.player.ipAddress;
            LobbyWaitingText.roomCode = networkAddress;
        }

        // As for the host, the game is in its first sync, and the lobby's play scene then loads the title.
        public void JoinGameOnIP(string address)
        {
            isHosting = false;
            GameSync.gameState = GameSync.GameState.INITIAL_SYNCH;
            GameManager.levelToLoad = "TitleScreen";
            networkAddress = address;
            ChangeTo(lobbyPanel);
            SetServerInfo("Connecting...", networkAddress);
            StartClient();
        }

        public void SetServerInfo(string status, string host)
        {
            if (statusInfo != null)
            {
                statusInfo.text = status;
            }
            if (hostInfo != null)
            {
                hostInfo.text = host;
            }
        }

        public override void OnStartHost()
        {
            backDelegate = StopHostClbk;
            SetServerInfo("Hosting", networkAddress);
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);
            ChangeTo(mainMenuPanel);
            if (!errorShown)
            {
                errorShown = true;
                infoPanel.Display(ScriptLocalization.Get("Title/JoinMatchFailed"), "OK", null);
            }
        }

        public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            base.OnMatchCreate(success, extendedInfo, matchInfo);
            if (!success)
            {
                Debug.LogWarning("Could not create match: " + extendedInfo);
                StopMatchMaker();
                ChangeTo(mainMenuPanel);
                infoPanel.Display(ScriptLocalization.Get("Title/CreateMatchFailed"), "OK", null);
            }
        }

        // Everyone is ready: the lobby's class select hands each player's class, name and slot to the party before the game loads
        // (a saved game's party is its save's, loaded again as the lobby's class select cleared the party when it showed).
        public override void OnLobbyServerPlayersReady()
        {
            if (isLoadingGame)
            {
                SaveManager.LoadOnlineGameData(SaveManager.Instance.currentSaveSlot);
                GameManager.levelToLoad = "OnlineLoadProxy";
            }
            else
            {
                lobbyPanel.GetComponentInChildren<ClassSelectPanel>(true).AssignCharData();
            }
            base.OnLobbyServerPlayersReady();
        }

        // A joined game's client has loaded the play scene: the lobby players' classes and names go to its party too.
        public override void OnLobbyClientSceneChanged(NetworkConnection conn)
        {
            if (!NetworkServer.active)
            {
                LobbyPlayerList._instance.UpdatePlayerManagerList();
            }
        }

        public override bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer)
        {
            LobbyHook hook = GetComponent<LobbyHook>();
            if (hook != null)
            {
                hook.OnLobbyServerSceneLoadedForPlayer(this, lobbyPlayer, gamePlayer);
            }
            return true;
        }
    }
}

/*
 * Drives the main lobby menu. On enable it marks the game offline, restores the last join code,
 * rebinds the input fields and tears down any matchmaker, clients and running server. Each button
 * handler sets up the shared lobby manager (hosting flag, lobby player prefab, target scene, back
 * callback) and changes its panel, and hosting and joining both refresh the server address first.
 * Pressing Return in the code or match-name field triggers a join or match creation. The Cancel
 * button of Rewired's system player deactivates the lobby manager and loads another level.
 */
using UnityEngine;

using UnityEngine.UI;


using UnityEngine.Networking;
using Rewired;


namespace UnityStandardAssets.Network
{
    public partial class LobbyMainMenu : MonoBehaviour

    {
        public LobbyManager lobbyManager;



        public RectTransform lobbyServerList;

        public RectTransform lobbyPanel;



        //For Direct IP connection
        public InputField ipInput;

        public InputField matchNameInput;

        public GameObject joinWaitingText;

        public void OnEnable()
        {
            //GameSync

            GameSync.gameState = GameSync.GameState.OFFLINE;

            lobbyManager.topPanel.ToggleVisibility(true);



            ipInput.onEndEdit.RemoveAllListeners();

            ipInput.onEndEdit.AddListener(onEndEditIP);



            //We don't currently use internet address as the joining IP address.
            if (PlayerPrefs.HasKey("JoinIP"))
            {
                ipInput.text = PlayerPrefs.GetString("JoinIP");
            }

            // A stored value containing a dot is swapped for a fixed code, so a dotted address is
            // never offered as the join input.
            if (ipInput.text.Contains("."))
            {
                ipInput.text = "0000"; //don't let resource.host cause everyone to crash.
            }


            joinWaitingText.SetActive(true);

            matchNameInput.onEndEdit.RemoveAllListeners();

            matchNameInput.onEndEdit.AddListener(onEndEditGameName);



            lobbyManager.offlineScene = string.Empty;
            lobbyManager.isHosting = false;

            // This runs on every enable, so anything left open from a previous session is closed
            // whenever the menu reappears.
            ResetConnections();
        }


        public void OnClickHost()

        {
            // Only the new-game host path resets the lobby manager first; the saved-game path
            // keeps its current state.
            lobbyManager.ResetLobbyManager();

            lobbyManager.UpdateServerAddress();


            GameSync.gameState = GameSync.GameState.INITIAL_SYNCH;
            lobbyManager.isHosting = true;
            lobbyManager.ChangeTo(lobbyPanel);

            lobbyManager.isLoadingGame = false;

            lobbyManager.errorShown = false;
            // The no-save prefab goes with the default online scene below, while the saved-game
            // path uses the from-save prefab and the load scene.
            lobbyManager.lobbyPlayerPrefab = lobbyManager.lobbyPlayerNoSavePrefab;

            lobbyManager.playScene = lobbyManager.defaultOnlineScene;

            GameManager.levelToLoad = "TitleScreen";
        }



        public void OnClickHostSavedGame()

        {
            lobbyManager.UpdateServerAddress();

            GameSync.gameState = GameSync.GameState.INITIAL_SYNCH;
            lobbyManager.isHosting = true;

            lobbyManager.backDelegate = lobbyManager.SimpleBackClbk;
            lobbyManager.ChangeTo(lobbyManager.onlineLoadPanel);

            lobbyManager.isLoadingGame = true;

            lobbyManager.errorShown = false;
            lobbyManager.lobbyPlayerPrefab = lobbyManager.lobbyPlayerFromSavePrefab;

            // Unlike OnClickHost, this path leaves GameManager.levelToLoad unchanged.
            lobbyManager.playScene = lobbyManager.onlineLoadScene;
        }



        public void OnClickJoin()

        {
            lobbyManager.UpdateServerAddress();



            // The code is saved before joining so the next OnEnable can put it back in the field.
            PlayerPrefs.SetString("JoinIP", ipInput.text);

            PlayerPrefs.Save();



            lobbyManager.JoinGameOnIP(ipInput.text);



            joinWaitingText.SetActive(false);
        }



        public void OnClickDedicated()

        {
            lobbyManager.ChangeTo(null);

            lobbyManager.StartServer();



            // Back here stops the server, unlike the simple back callback used by the saved-game
            // and match-list paths.
            lobbyManager.backDelegate = lobbyManager.StopServerClbk;

            lobbyManager.SetServerInfo("Dedicated Server", lobbyManager.networkAddress);
        }



        public void OnClickOpenServerList()

        {

            lobbyManager.StartMatchMaker();

            lobbyManager.backDelegate = lobbyManager.SimpleBackClbk;

            lobbyManager.ChangeTo(lobbyServerList);

        }



        private void onEndEditIP(string text)

        {

            // onEndEdit also fires when the field loses focus, so this key check limits joining to
            // an actual Return press.
            if (Input.GetKeyDown(KeyCode.Return))

            {

                OnClickJoin();

            }

        }



        private void onEndEditGameName(string text)

        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                OnClickCreateMatchmakingGame();
            }
        }


        //In this case, let's call this before control mapping is initialized, because there are no controllers in this state.
        private void Update()

        {
            // Polled every frame while the menu is enabled, using the system player so no
            // controller mapping is needed.
            if (ReInput.players.GetSystemPlayer().GetButtonDown("Cancel"))
            {
                Back();
            }

        }



        public void Back()
        {
            lobbyManager.gameObject.SetActive(false);
            GameManager.LoadLevel("Graveyard", string.Empty);
        }



        private void ResetConnections()

        {

            lobbyManager.StopMatchMaker();



            // Every client in the process is disconnected, not only the lobby manager's own.
            foreach (NetworkClient c in NetworkClient.allClients)

            {

                c.Disconnect();

            }



            if (NetworkServer.active)

            {

                // Shutdown followed by Reset clears the server state, so a later host or dedicated
                // start begins fresh.
                NetworkServer.Shutdown();

                NetworkServer.Reset();

            }

        }

    }
}

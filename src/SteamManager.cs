using UnityEngine;
using System.Collections;
using System;
using System.Text;
using Steamworks;
using UnityStandardAssets.Network;
using I2.Loc;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    private static bool s_EverInialized = false;
    private static SteamManager instance;
    private static SteamManager Instance
    {
        get
        {
            return instance ?? new GameObject("SteamManager").AddComponent<SteamManager>();
        }
    }

    private bool m_bInitialized = false;

    public static bool Initialized
    {
        get
        {
            return Instance.m_bInitialized;
        }
    }

    private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
    static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }

    LobbyCreated_t lobbyCreated_t;

    protected Callback<LobbyCreated_t> m_LobbyCreated;
    protected Callback<LobbyEnter_t> m_LobbyEnter;
    protected Callback<GameLobbyJoinRequested_t> m_LobbyJoinRequested;

    void Awake()
    {
        // Only one instance of SteamManager at a time!
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        if (s_EverInialized)
        {
            // This is almost always an error.
            // The most common case of this happening is when SteamManager gets destroyed,
            // because of Application.Quit(), and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
            // You should never call Steamworks functions in your OnDestroy, always prefer OnDisable if possible.
            throw new Exception("Tried to Initialize the SteamAPI twice in one session!");
        }

        // We want our SteamManager Instance to persist across scenes.
        DontDestroyOnLoad(gameObject);

        if (!Packsize.Test())
        {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
        }

        try
        {
            // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
            // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.

            // Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
            // remove steam_appid.txt from the game depot. eg: "(AppId_t)480" or "new AppId_t(480)".
            // See the Valve documentation for more information: https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
            if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid))
            {
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        { // We catch this exception here, as it will be the first occurrence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

            Application.Quit();
            return;
        }

        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
        // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

            return;
        }

        s_EverInialized = true;
    }

    // This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
    void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
        }

        if (!m_bInitialized)
        {
            return;
        }

        if (m_SteamAPIWarningMessageHook == null)
        {
            // Set up our callback to receive warning messages from Steam.
            // You must launch with "-debug_steamapi" in the launch args to receive warnings.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }

        if (m_LobbyEnter == null)
        {
            m_LobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
        }

        if (m_LobbyJoinRequested == null)
        {
            m_LobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequestReceived);
        }

        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "+connect_lobby" && args.Length >= i + 2)
            {
                ulong parsedLobby = 0;
                if (!ulong.TryParse(args[i + 1], out parsedLobby))
                {
                    Debug.LogError("Could not parse Lobby ID: " + args[i + 1]);
                    return;
                }

                joinedLobby = new CSteamID(parsedLobby);
                m_joinState = JoinState.CLIENT_INVITE_ACCEPTED;
                SteamMatchmaking.JoinLobby(joinedLobby);

                GameManager.levelToLoad = "TitleScreen";
                GraveyardManager.selectedMenuTarget = GraveyardManager.GraveyardMenuTarget.Online;
            }
        }
    }

    // OnApplicationQuit gets called too early to shutdown the SteamAPI.
    // Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
    // Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
    void OnDestroy()
    {
        if (instance != this)
        {
            return;
        }

        instance = null;

        if (!m_bInitialized)
        {
            return;
        }

        SteamAPI.Shutdown();
    }

    void Update()
    {
        if (!m_bInitialized)
        {
            return;
        }

        // Run Steam client callbacks
        SteamAPI.RunCallbacks();
    }

    JoinState m_joinState = JoinState.NONE;

    CSteamID joinedLobby = CSteamID.Nil;

    enum JoinState
    {
        NONE,
        HOST_CREATING_LOBBY,
        HOST_IN_LOBBY,
        CLIENT_INVITE_ACCEPTED,
        CLIENT_IN_LOBBY
    }

    public void OnSteamInviteClicked()
    {
        Debug.LogError("Steam Invite button clicked.");

        if (m_joinState == JoinState.HOST_IN_LOBBY)
        {
            Debug.LogError("Lobby already created. Inviting Players.");
            SteamFriends.ActivateGameOverlayInviteDialog(joinedLobby);
            return;
        }

        if (m_joinState != JoinState.NONE)
        {
            return;
        }

        m_joinState = JoinState.HOST_CREATING_LOBBY;
        joinedLobby = CSteamID.Nil;

        Debug.LogError("Attempting to create Steam Lobby.");
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, 4);
        if (m_LobbyCreated == null)
        {
            m_LobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        }
    }

    void OnLobbyCreated(LobbyCreated_t pCallback)
    {
        if (pCallback.m_eResult == EResult.k_EResultOK)
        {
            m_joinState = JoinState.HOST_IN_LOBBY;
            joinedLobby = new CSteamID(pCallback.m_ulSteamIDLobby);
            SteamMatchmaking.SetLobbyData(joinedLobby, "hostIP", LobbyWaitingText.roomCode);
            SteamMatchmaking.SetLobbyData(joinedLobby, "hostRegion", PlayerPrefs.GetString("ServerRegion"));
            SteamFriends.ActivateGameOverlayInviteDialog(joinedLobby);
            Debug.LogError("Lobby successfuly created. Inviting Players.");
        }
        else
        {
            joinedLobby = CSteamID.Nil;
            m_joinState = JoinState.NONE;
            Debug.LogError("Could not create Steam Lobby");
            LobbyManager.s_Singleton.infoPanel.Display(ScriptLocalization.Get("Title/CreateMatchFailed"), "OK", null);
        }
    }

    public void OnExitMHLobby()
    {
        if (m_joinState == JoinState.NONE)
        {
            return;
        }

        Debug.LogError("Leaving Steam Lobby");
        m_joinState = JoinState.NONE;

        if (joinedLobby != CSteamID.Nil)
        {
            SteamMatchmaking.LeaveLobby(joinedLobby);
        }

        joinedLobby = CSteamID.Nil;
        Debug.LogError("Left Lobby.");
    }

    void OnLobbyJoinRequestReceived(GameLobbyJoinRequested_t pCallback)
    {
        Debug.LogError("Join Request accepted In-Game. Game in progress: " + GameManager.Instance.hasGameStarted);

        if (GameManager.Instance.hasGameStarted)
        {
            LobbyManager lbMgr = LobbyManager.s_Singleton;

            if (GameSync.instance)
            {
                lbMgr.gameObject.SetActive(true);
                lbMgr.ChangeTo(null);
                lbMgr.infoPanel.Display(ScriptLocalization.Get("Title/OnlineGameInProgress"), "OK", null);
            }
            else
            {
                lbMgr.gameObject.SetActive(true);
                lbMgr.ChangeTo(null);

                lbMgr.infoPanel.Display(ScriptLocalization.Get("Title/EndGameAndJoin"), "OK", ScriptLocalization.Get("General/No"), OnJoinLobbyFromGame, OnCancelJoinLobbyFromGame);
                m_joinState = JoinState.CLIENT_INVITE_ACCEPTED;
                joinedLobby = pCallback.m_steamIDLobby;
            }
        }
        else
        {
            m_joinState = JoinState.CLIENT_INVITE_ACCEPTED;
            joinedLobby = pCallback.m_steamIDLobby;
            SteamMatchmaking.JoinLobby(joinedLobby);
        }

        Debug.LogError("User accepted request to join lobby " + pCallback.m_steamIDLobby + " from user " + SteamFriends.GetFriendPersonaName(pCallback.m_steamIDFriend));

        UIManager.Instance.pausePanel.optionsPanel.keybindingPanel.CloseWindow();
        UIManager.Instance.pausePanel.optionsPanel.CloseWindow();
    }

    void OnJoinLobbyFromGame()
    {
        SteamMatchmaking.JoinLobby(joinedLobby);
    }

    void OnCancelJoinLobbyFromGame()
    {
        m_joinState = JoinState.NONE;
        joinedLobby = CSteamID.Nil;
    }

    void OnLobbyEnter(LobbyEnter_t pCallback)
    {
        if (pCallback.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            Debug.LogError("Could not enter Steam Lobby: " + pCallback.m_EChatRoomEnterResponse);
            LobbyManager.s_Singleton.infoPanel.Display(ScriptLocalization.Get("Title/JoinMatchFailed"), "OK", null);
            return;
        }

        Debug.LogError("Entered Steam Lobby.");

        joinedLobby = new CSteamID(pCallback.m_ulSteamIDLobby);

        string hostIP = string.Empty;
        string hostRegion = string.Empty;
        if (m_joinState == JoinState.CLIENT_INVITE_ACCEPTED)
        {
            hostIP = SteamMatchmaking.GetLobbyData(joinedLobby, "hostIP");
            hostRegion = SteamMatchmaking.GetLobbyData(joinedLobby, "hostRegion");
        }

        switch (m_joinState)
        {
            case JoinState.CLIENT_INVITE_ACCEPTED:
                {
                    PlayerPrefs.SetString("ServerRegion", hostRegion);

                    StartCoroutine(JoinGameOnHostIP(hostIP));
                    SteamMatchmaking.LeaveLobby(joinedLobby);
                    m_joinState = JoinState.CLIENT_IN_LOBBY;
                    break;
                }
            case JoinState.HOST_CREATING_LOBBY:
            case JoinState.HOST_IN_LOBBY:
                {
                    return;
                }
        }
    }

    IEnumerator JoinGameOnHostIP(string hostIP)
    {
        if (GameManager.Instance.hasGameStarted)
        {
            Debug.LogError("A game is already in progress, resetting game");
            GameManager.Instance.Reset(false);
            while (ResourceLoader.HasInstance == false && !ResourceLoader.Instance.FinishedLoading)
            {
                yield return null;
            }
        }

        TitleManager tm = FindObjectOfType<TitleManager>();
        while (ResourceLoader.HasInstance == false || (ResourceLoader.Instance.FinishedLoading == false || tm == null))
        {
            tm = FindObjectOfType<TitleManager>();
            yield return new WaitForSeconds(0.1f);
        }

        Debug.LogError("Trying to join game on IP: " + hostIP);
        LobbyManager lbMgr = LobbyManager.s_Singleton;
        lbMgr.gameObject.SetActive(true);
        lbMgr.ChangeTo(lbMgr.mainMenuPanel);
        yield return null;

        lbMgr.JoinGameOnIP(hostIP);
        lbMgr.mainMenuPanel.GetComponent<LobbyMainMenu>().joinWaitingText.SetActive(false);
    }
}

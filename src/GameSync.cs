/*
 * Holds the replicated state of a networked session on one persistent object: seeds, player
 * counts, difficulty, camp results and world-map cursor positions flow from the server to clients
 * through SyncVars and sync lists, and server-to-client RPCs carry level loads, meta and save
 * data, teleports, deaths and camp events. After a level load the server sets allPlayersSpawned.
 * Its hook makes the server broadcast its meta data and makes each client wait until its local
 * spawn count reaches the server's before firing the spawn delegates. A per-slot RUN/FINISH
 * barrier runs a stored post-sync delegate on every client. Coroutines spread network spawns and
 * destroys over frames.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Kept across scene loads by DontDestroyOnLoad. The static instance always points at the most
/// recently started copy, because Start destroys any earlier one.
/// </summary>
public class GameSync : NetworkBehaviour
{
    /// <summary>
    /// Dirty bit 1. A client runs the hook when a changed value arrives through OnDeserialize. A
    /// host runs it through the NetworkworldSeed setter.
    /// </summary>
    [SyncVar(hook = "OnChangeWorldSeed")]
    public int worldSeed;
    /// <summary>
    /// Dirty bit 2. The hook also pushes the value into the scene's MapGenerator.
    /// </summary>
    [SyncVar(hook = "OnChangeAdventureSeed")]
    public int adventureSeed;

    /// <summary>
    /// Dirty bit 4. Only OnLevelWasLoaded on the server sets it, and its hook starts the
    /// spawn-delegate and meta-data steps.
    /// </summary>
    [SyncVar(hook = "OnAllPlayersSpawnedChanged")]
    public bool allPlayersSpawned;
    /// <summary>
    /// Dirty bit 8. Its hook only stores the value.
    /// </summary>
    [SyncVar(hook = "OnTotalLobbyPlayersChanged")]
    public int numLobbyPlayers;
    /// <summary>
    /// Dirty bit 16, with no hook. The server fills it from playerSyncs.Count after a level load.
    /// DelayedAllPlayerSpawnCheck waits while it is 0, and CheckForDisconnectedPlayers compares
    /// connections against it.
    /// </summary>
    [SyncVar]
    public int numServerPlayers; // assume all spawned players are applicable to the game

    /// <summary>
    /// moveSpawnedObjectsToScene empties this holder into the scene parent.
    /// </summary>
    public Transform spawnedObjectsHolder;
    /// <summary>
    /// GraduallyDestroyObjects parks deactivated networked objects here until its coroutine
    /// destroys them.
    /// </summary>
    public Transform objectsToDestroyHolder;

    /// <summary>
    /// Set from playerSyncs.Count on each level load. DelayedAllPlayerSpawnCheck waits until it
    /// reaches numServerPlayers.
    /// </summary>
    public int localPlayersSpawned;

    /// <summary>
    /// Fired once per level load, after the local spawn count catches up. Start subscribes
    /// spawnObjects, so the server spawns its scene objects at that point.
    /// </summary>
    public delegate void AllPlayersSpawned();
    public AllPlayersSpawned allPlayersSpawnedDelegate;
    /// <summary>
    /// Fired one end-of-frame after allPlayersSpawnedDelegate, so its handlers see whatever the
    /// first group set up.
    /// </summary>
    public delegate void PostPlayersSpawned();
    public PostPlayersSpawned postPlayersSpawnedDelegate;
    /// <summary>
    /// Set by StartSyncOperation and run, then cleared, by RpcOnSyncRunDelegate once every player
    /// has passed the barrier.
    /// </summary>
    public delegate void PostSync();
    public PostSync postSyncDelegate;

    /// <summary>
    /// Null means no networked session. IsServerOrOffline then reports true, while IsServer and
    /// IsClient report false.
    /// </summary>
    public static GameSync instance;
    /// <summary>
    /// StartSyncOperation and EndSyncOperation send their commands through this reference or
    /// localPlayerObj, and they wait in a coroutine while both are null.
    /// </summary>
    public PlayerSync localPlayerSync;
    public PlayerControls localPlayerObj;

    /// <summary>
    /// Dirty bit 32, with no hook. It is sent as an int.
    /// </summary>
    [SyncVar]
    public Difficulty difficultySetting = Difficulty.NORMAL;

    /// <summary>
    /// INITIAL_SYNCH makes RpcUseHostMetaData start and end a barrier. RpcStartGame and
    /// RpcUseHostSaveData switch the state to PLAYING. The field is static, so it outlives any
    /// single GameSync.
    /// </summary>
    public enum GameState { OFFLINE, INITIAL_SYNCH, PLAYING };
    public static GameState gameState = GameState.OFFLINE;

    /// <summary>
    /// One peer's camp activity result. The playerNumber is carried on the wire as a packed
    /// unsigned value.
    /// </summary>
    public struct CampResultNetData { public string activity; public CampResult resultQuality; public int playerNumber; };
    public struct NetWorldMapPos { public int x; public int y; };

    /// <summary>
    /// Sync list whose items cross the network in the field order used below. SerializeItem and
    /// DeserializeItem must keep the same order and types.
    /// </summary>
    public class SyncCampResults : SyncListStruct<CampResultNetData>
    {
        public override void SerializeItem(NetworkWriter writer, CampResultNetData item)
        {
            writer.Write(item.activity);
            writer.Write((int)item.resultQuality);
            // A negative number still round-trips through the unchecked casts, for example -1
            // becomes 4294967295 and reads back as -1, though it takes more packed bytes.
            writer.WritePackedUInt32((uint)item.playerNumber);
        }

        public override CampResultNetData DeserializeItem(NetworkReader reader)
        {
            var item = new CampResultNetData();
            item.activity = reader.ReadString();
            item.resultQuality = (CampResult)reader.ReadInt32();
            item.playerNumber = (int)reader.ReadPackedUInt32();
            return item;
        }
    };
    /// <summary>
    /// Dirty bit 64. Start hooks OnCampResultChanged onto it, and Awake binds it to this behaviour
    /// under kListcampResults.
    /// </summary>
    public SyncCampResults campResults = new SyncCampResults();

    /// <summary>
    /// One JSON string per player slot, padded to four empty strings in Start. RpcSyncPlayerStats
    /// replaces an entry by index, so slot must be 0 to 3.
    /// </summary>
    public List<string> playerStats = new List<string>();

    public class SyncWorldMapCursorPos : SyncListStruct<NetWorldMapPos>
    {
        public override void SerializeItem(NetworkWriter writer, NetWorldMapPos item)
        {
            // The coordinates are sent as packed unsigned values and cast back to int on read.
            writer.WritePackedUInt32((uint)item.x);
            writer.WritePackedUInt32((uint)item.y);
        }

        public override NetWorldMapPos DeserializeItem(NetworkReader reader)
        {
            var item = new NetWorldMapPos();
            item.x = (int)reader.ReadPackedUInt32();
            item.y = (int)reader.ReadPackedUInt32();
            return item;
        }
    };
    /// <summary>
    /// Dirty bit 128. Start pads it to four entries, one per slot, each at 15,11.
    /// </summary>
    public SyncWorldMapCursorPos worldMapCursorPos = new SyncWorldMapCursorPos();


    /// <summary>
    /// Stays -1 until Start finds a local PlayerSync. It is the slot number sent with every barrier
    /// command.
    /// </summary>
    public int localPlayerSlot = -1;

    /// <summary>
    /// Kept sorted by playerSlot. OnStartServer clears it, and its count becomes both
    /// numServerPlayers and localPlayersSpawned on a level load.
    /// </summary>
    public List<PlayerSync> playerSyncs = new List<PlayerSync>();

    /// <summary>
    /// Server-side barrier state per player slot. The four entries fit slots 0 to 3, which
    /// ClientFinishedOperation derives as playerNumber - 1.
    /// </summary>
    public enum SyncState { NOT_STARTED, RUNNING, FINISHED };
    public SyncState[] syncState = new SyncState[4];
    /// <summary>
    /// Marks a slot whose FINISH reached the server while the slot was not RUNNING. It is reset
    /// together with syncState when a barrier completes.
    /// </summary>
    SyncState[] tempSyncState = new SyncState[4];
    /// <summary>
    /// Recorded by StartSyncOperation. RpcOnSyncRunDelegate runs the stored delegate only when this
    /// is false.
    /// </summary>
    bool postSyncIsNull = true;

    /// <summary>
    /// Filled by GraduallyDestroyObjects and drained from the end by
    /// GraduallyDestroyObjectsCoroutine.
    /// </summary>
    private List<GameObject> graduallyDestroyList = new List<GameObject>();
    /// <summary>
    /// Filled by AddObjectToSpawnList and drained from the end by GraduallySpawnObjectsCoroutine.
    /// </summary>
    private List<GameObject> graduallySpawnList = new List<GameObject>();

    public GameObject[] projectilePrefabs;
    public GameObject[] effectPrefabs;
    /// <summary>
    /// Built in Start from the prefab arrays so GetProjectilePrefab and GetEffectPrefab can look up
    /// prefabs by key.
    /// </summary>
    Dictionary<ProjectileLogic.ProjectileRef, GameObject> projectileDictionary = new Dictionary<ProjectileLogic.ProjectileRef, GameObject>();
    Dictionary<EffectInstance.Type, GameObject> effectDictionary = new Dictionary<EffectInstance.Type, GameObject>();

    /// <summary>
    /// Message ids for the sync lists and RPCs. Each value is assigned and registered in the static
    /// constructor. CreateRpcWriter sends the same number and the receiver routes by it, so every
    /// peer must use identical values.
    /// </summary>
    private static int kListcampResults;
    private static int kListworldMapCursorPos;
    private static int kRpcRpcStartGame;
    private static int kRpcRpcLoadLevel;
    private static int kRpcRpcUseHostMetaData;
    private static int kRpcRpcUseHostSaveData;
    private static int kRpcRpcOnSyncRunDelegate;
    private static int kRpcRpcTeleportParty;
    private static int kRpcRpcResultsAllReady;
    private static int kRpcRpcCheatRegisterEnemy;
    private static int kRpcRpcSyncPlayerStats;
    private static int kRpcRpcSyncDeath;
    private static int kRpcRpcShowCampResults;
    private static int kRpcRpcSetCampGeneralEvent;
    private static int kRpcRpcSetCampFollowUpEvent;

    /// <summary>
    /// Runs once per type before any instance exists. It registers a static invoker for each RPC
    /// and sync-list id so incoming messages reach the matching method on the target GameSync.
    /// </summary>
    static GameSync()
    {
        kRpcRpcStartGame = 169449681;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcStartGame, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcStartGame));
        kRpcRpcLoadLevel = -624223333;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcLoadLevel, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcLoadLevel));
        kRpcRpcUseHostMetaData = 1673397211;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcUseHostMetaData, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUseHostMetaData));
        kRpcRpcUseHostSaveData = -1046218931;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcUseHostSaveData, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUseHostSaveData));
        kRpcRpcOnSyncRunDelegate = -633903085;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcOnSyncRunDelegate, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnSyncRunDelegate));
        kRpcRpcTeleportParty = -1331620520;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcTeleportParty, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcTeleportParty));
        kRpcRpcResultsAllReady = -2011663819;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcResultsAllReady, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcResultsAllReady));
        kRpcRpcCheatRegisterEnemy = -820184107;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcCheatRegisterEnemy, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCheatRegisterEnemy));
        kRpcRpcSyncPlayerStats = 1298409536;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcSyncPlayerStats, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSyncPlayerStats));
        kRpcRpcSyncDeath = -1526659594;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcSyncDeath, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSyncDeath));
        kRpcRpcShowCampResults = 303140501;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcShowCampResults, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcShowCampResults));
        kRpcRpcSetCampGeneralEvent = -1756716718;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcSetCampGeneralEvent, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetCampGeneralEvent));
        kRpcRpcSetCampFollowUpEvent = -347971314;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GameSync), kRpcRpcSetCampFollowUpEvent, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetCampFollowUpEvent));
        kListcampResults = -2111033466;
        NetworkBehaviour.RegisterSyncListDelegate(typeof(GameSync), kListcampResults, new NetworkBehaviour.CmdDelegate(InvokeSyncListcampResults));
        kListworldMapCursorPos = 289422949;
        NetworkBehaviour.RegisterSyncListDelegate(typeof(GameSync), kListworldMapCursorPos, new NetworkBehaviour.CmdDelegate(InvokeSyncListworldMapCursorPos));
        NetworkCRC.RegisterBehaviour("GameSync", 0);
    }

    /// <summary>
    /// Binds both sync lists to this behaviour and their ids before Start fills them or any message
    /// arrives.
    /// </summary>
    private void Awake()
    {
        campResults.InitializeBehaviour(this, kListcampResults);
        worldMapCursorPos.InitializeBehaviour(this, kListworldMapCursorPos);
    }

    void Start()
    {
        // A newer GameSync takes over. The old object and everything on it are destroyed rather
        // than this one.
        if( instance != null)
        {
            Debug.LogWarning("Destroying old GameSync");
            Destroy(instance.gameObject);
        }
        DontDestroyOnLoad(gameObject);
        instance = this;
        
        // Gives every one of the four slots a cursor entry so later index access by slot has an
        // item to read.
        while( worldMapCursorPos.Count < 4 )
        {
            var npos = new NetWorldMapPos();
            npos.x = 15;
            npos.y = 11;
            worldMapCursorPos.Add( npos );
        }

        // Pads to four slots so RpcSyncPlayerStats can assign by index without growing the list.
        while (playerStats.Count < 4)
        {
            playerStats.Add(string.Empty);
        }

        // If there are any network players that were spawned while this object was inactive (first level loaded),
        // there's a chance they will register now after GameSync was initialized, so search for them.
        var allPlayerSyncs = FindObjectsOfType<PlayerSync>();

        foreach (var playerSync in allPlayerSyncs)
        {
            // Skips PlayerSyncs that already registered themselves, so none is listed twice.
            if (playerSyncs.Contains(playerSync)) continue;

            playerSyncs.Add(playerSync);
            // Sorting after each add keeps the list ordered by slot. For example, finding slots 2,
            // 0 and 1 leaves 0, 1, 2.
            playerSyncs.Sort((PlayerSync a, PlayerSync b) => a.playerSlot - b.playerSlot);

            if (playerSync.isLocalPlayer)
            {
                localPlayerSlot = playerSync.playerSlot;
                localPlayerSync = playerSync;
                Debug.Log("local player sync assigned from game sync");
            }
        }

        // The server spawns scene network objects when all players have spawned. spawnObjects does
        // nothing on a pure client.
        allPlayersSpawnedDelegate += spawnObjects;
        campResults.Callback = OnCampResultChanged;

        // Prefabs without a ProjectileLogic are skipped. If two prefabs share a projectileRef, the
        // later one replaces the earlier.
        foreach( var projectilePrefab in projectilePrefabs)
        {
            ProjectileLogic p = projectilePrefab.GetComponent<ProjectileLogic>();
            if (p)
            {
                projectileDictionary[p.projectileRef] = projectilePrefab;
                Debug.Log("Registered projectile: " + p.projectileRef);
            }
        }

        // Same rule for effects: a prefab needs an EffectInstance, and the last prefab of a type
        // wins.
        foreach(var effectPrefab in effectPrefabs)
        {
            EffectInstance e = effectPrefab.GetComponent<EffectInstance>();
            if( e )
            {
                effectDictionary[e.type] = effectPrefab;
                Debug.Log("Registered effect: " + e.type);
            }
        }

        // This loop runs for the object's lifetime and only spawns once objects are queued and no
        // sync is pending.
        StartCoroutine(GraduallySpawnObjectsCoroutine());
    }

    /// <summary>
    /// Runs on each sync-list change. Once the result count reaches PlayerManager.PlayerCount, this
    /// peer reports the barrier finished. Every later change while the count stays at or above that
    /// number reports it again.
    /// </summary>
    void OnCampResultChanged( SyncList<CampResultNetData>.Operation op, int index )
    {
        Debug.Log("Camp results synced, count = " + campResults.Count);
        if( campResults.Count >= PlayerManager.PlayerCount)
        {
            foreach(var result in campResults)
            {
                Debug.Log("Activity: " + result.activity + " Q: " + result.resultQuality+" player: "+result.playerNumber);
            }
            EndSyncOperation();
        }
    }

    private void OnGUI()
    {
    }

    /// <summary>
    /// The server rebuilds its player list from scratch, so the count taken on level load reflects
    /// only players registered since the server started.
    /// </summary>
    public override void OnStartServer()
    {
        playerSyncs.Clear();
    }

    /// <summary>
    /// Polls every half second while this peer is the server. It stops once the online game is
    /// over. If connected peers fall below numServerPlayers, it loads the Disconnected scene and
    /// destroys this object.
    /// </summary>
    public IEnumerator CheckForDisconnectedPlayers()
    {
        while(IsServer())
        {
            if (GameManager.Instance && GameManager.Instance.isOnlineGameOver)
            {
                yield break;
            }
            int validConnections = 0;
            // The connections list can hold null entries, so only non-null, connected entries
            // count.
            for ( int i=0; i < NetworkServer.connections.Count; ++i)
            {
                if( NetworkServer.connections[i] != null && NetworkServer.connections[i].isConnected)
                {
                    ++validConnections;
                }
            }
            ++validConnections; // the host is always valid, since it's the server
            // For example, with numServerPlayers 3 and two connected clients, 2 + 1 = 3 and
            // polling continues. If one client drops, 1 + 1 = 2 is less than 3 and the session
            // ends.
            if ( validConnections < numServerPlayers)
            {
                // Stops every coroutine on this object, including the gradual spawn loop, before
                // the scene changes and the object is destroyed.
                StopAllCoroutines();
                Debug.Log("Loading Disconnected scene");
                UnityEngine.SceneManagement.SceneManager.LoadScene("Disconnected");
                Destroy(gameObject);
                yield break;
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Subscribed to allPlayersSpawnedDelegate in Start. Only the server spawns the scene's network
    /// objects.
    /// </summary>
    public void spawnObjects()
    {
        if( IsServer())
        {
            NetworkServer.SpawnObjects();
        }
    }

    /// <summary>
    /// Writing through the property stores the value. On a host the hook guard is already set here,
    /// so the setter does not call this hook again. The field is then read back into
    /// WorldMapManager.
    /// </summary>
    void OnChangeWorldSeed(int newSeed)
    {
        NetworkworldSeed = newSeed;
        WorldMapManager.instance.seed = worldSeed;
    }

    /// <summary>
    /// The static adventureMapSeed is set even when no MapGenerator exists. Only the generator's
    /// own seed depends on finding the object named MapGenerator.
    /// </summary>
    void OnChangeAdventureSeed(int newSeed)
    {
        NetworkadventureSeed = newSeed;

        WorldMapManager.adventureMapSeed = adventureSeed;
        var generator = GameObject.Find("MapGenerator");
        if( generator )
        {
            generator.GetComponent<MapGenerator>().mapSeed = newSeed;
            return;
        }

        Debug.LogError("GameSync: Could not find map generator!");
    }

    /// <summary>
    /// Unity calls this after each scene load. It reloads all resources, restores the lobby's
    /// configured offline scene, and on the server publishes the spawn signal and player count.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        Debug.Log(name + " (GameSync): Finished OnLevelWasLoaded for " + GameManager.lastLoadedLevel);
        // fixes bug where late joiner doesn't load resources
        ResourceLoader.Instance.LoadByBiome("all");
        UnityStandardAssets.Network.LobbyManager.s_Singleton.offlineScene = UnityStandardAssets.Network.LobbyManager.s_Singleton.offlineSceneName;

        if (isServer)
        {
            Debug.Log(name + " (GameSync): Signaling all players have spawned");
            // On a host this setter runs the hook before numServerPlayers is set.
            // DelayedAllPlayerSpawnCheck keeps waiting while the count is 0, so that order is
            // tolerated.
            NetworkallPlayersSpawned = true;
            NetworknumServerPlayers = playerSyncs.Count;
        }

        // Counts PlayerSyncs known on this peer. Clients compare it with the server's count before
        // firing the spawn delegates.
        localPlayersSpawned = playerSyncs.Count;
    }

    /// <summary>
    /// A host is both client and server, so it runs both branches: the delegate wait and the
    /// meta-data broadcast. A false value is only stored.
    /// </summary>
    void OnAllPlayersSpawnedChanged( bool allSpawned )
    {
        NetworkallPlayersSpawned = allSpawned;
        if( allPlayersSpawned)
        {
            Debug.Log( "According to the server, all players have spawned!");
            // all players need to be spawned _and_ this has syncronized over the server before there is a card to go off
            if( IsClient() )
            {
                // Started by name. StopCoroutine with the same string could end it.
                StartCoroutine("DelayedAllPlayerSpawnCheck");
                
            }
            if( IsServer() )
            {
                StartCoroutine(SendHostMetaData());
            }
        }
    }

    /// <summary>
    /// Yields frame by frame until the server count is known and this peer has spawned at least
    /// that many players. For example, with numServerPlayers 3 and localPlayersSpawned 2 it keeps
    /// waiting. The two delegate groups then fire on the static instance one end-of-frame apart.
    /// </summary>
    IEnumerator DelayedAllPlayerSpawnCheck()
    {
        while( numServerPlayers == 0 || localPlayersSpawned < numServerPlayers)
        {
            yield return null;
        }
        Debug.Log( "server number of players: "+numServerPlayers + " local players spawned: "+localPlayersSpawned);

        yield return new WaitForEndOfFrame();
        if (instance.allPlayersSpawnedDelegate != null)
        {
            instance.allPlayersSpawnedDelegate();
        }
        Debug.Log("allPlayersSpawnedDelegate fired");
        yield return new WaitForEndOfFrame();
        if (instance.postPlayersSpawnedDelegate != null)
        {
            instance.postPlayersSpawnedDelegate();
        }
        Debug.Log("postSpawnedDelegate fired");
        Debug.Log("Delegates called!");
    }

    void OnTotalLobbyPlayersChanged( int newNum)
    {
        NetworknumLobbyPlayers = newNum;
    }

    /// <summary>
    /// Lets gameplay code act when there is no session at all, or when this peer is the server.
    /// </summary>
    public static bool IsServerOrOffline()
    {
        return instance == null || IsServer();
    }

    public static bool IsServer()
    {
        if( instance == null )
        {
            return false;
        }
        return instance.isServer;
    }

    public static bool IsClient()
    {
        if( instance == null )
        {
            return false;
        }
        return instance.isClient;
    }

    public static NetworkConnection GetConnection()
    {
        return GameSync.GetConnection();
    }

    public static NetworkConnection GetPlayerId()
    {
        return GameSync.GetPlayerId();
    }

    /// <summary>
    /// JSON shape of one memorial entry. The host produces it with ConvertToStruct, and clients
    /// turn it back into MetaSaveData.ConstellationData.
    /// </summary>
    [System.Serializable]
    public struct NetConstellationData
    {
        public bool isLeader;
        public int playerClass;
        public int homeTown;
        public int colorPalette;
        public string playerName;
        public string constellationName;
        public int gender;
        public bool wasVictorious;
    }

    /// <summary>
    /// Every field is already a JSON string. The whole struct is serialized again, so these arrive
    /// as escaped strings inside the outer JSON. An empty memorial string stands for no data.
    /// </summary>
    public struct NetMetaData
    {
        public string eventFlags;
        public string metaEventFlags;
        public string cookingMetaData;

        public string desertHeroMemorialData;
        public string forestHeroMemorialData;
        public string mountainHeroMemorialData;
        public string riverHeroMemorialData;
        public string snowHeroMemorialData;
    }

    /// <summary>
    /// Runs on the server after all players spawn. It gathers event flags, cooking data, five
    /// memorials and meta flags into one compressed RPC, then sends the stored save file as well
    /// when an online save is being resumed.
    /// </summary>
    public IEnumerator SendHostMetaData()
    {
        // wait a final moment to ensure all players are instantiated
        yield return new WaitForSeconds(0.2f);

        var netMetaData = new NetMetaData();
        netMetaData.eventFlags = JsonConvert.SerializeObject(EventFlagManager.Instance.eventFlagDict);
        netMetaData.cookingMetaData = JsonConvert.SerializeObject(SaveManager.Instance.msd.cookingMetaData);
        if (SaveManager.Instance.msd.desertHeroMemorialData != null)
        {
            netMetaData.desertHeroMemorialData = JsonConvert.SerializeObject(SaveManager.Instance.msd.desertHeroMemorialData.ConvertToStruct());
        }
        else
        {
            netMetaData.desertHeroMemorialData = string.Empty;
        }
        if (SaveManager.Instance.msd.forestHeroMemorialData != null)
        {
            netMetaData.forestHeroMemorialData = JsonConvert.SerializeObject(SaveManager.Instance.msd.forestHeroMemorialData.ConvertToStruct());
        }
        else
        {
            netMetaData.forestHeroMemorialData = string.Empty;
        }

        if (SaveManager.Instance.msd.mountainHeroMemorialData != null)
        {
            netMetaData.mountainHeroMemorialData = JsonConvert.SerializeObject(SaveManager.Instance.msd.mountainHeroMemorialData.ConvertToStruct());
        }
        else
        {
            netMetaData.mountainHeroMemorialData = string.Empty;
        }
        if (SaveManager.Instance.msd.riverHeroMemorialData != null)
        {
            netMetaData.riverHeroMemorialData = JsonConvert.SerializeObject(SaveManager.Instance.msd.riverHeroMemorialData.ConvertToStruct());
        }
        else
        {
            netMetaData.riverHeroMemorialData = string.Empty;
        }
        if (SaveManager.Instance.msd.snowHeroMemorialData != null)
        {
            netMetaData.snowHeroMemorialData = JsonConvert.SerializeObject(SaveManager.Instance.msd.snowHeroMemorialData.ConvertToStruct());
        }
        else
        {
            netMetaData.snowHeroMemorialData = string.Empty;
        }

        // The save's meta flags win when non-empty. Otherwise EventFlagManager's dictionary is
        // used. If both are empty, an error is logged and the empty save dictionary is sent.
        if (SaveManager.Instance.msd.metaEventFlags.Count > 0)
        {
            netMetaData.metaEventFlags = JsonConvert.SerializeObject(SaveManager.Instance.msd.metaEventFlags);
        }
        else if (EventFlagManager.Instance.metaFlagDict.Count > 0)
        {
            netMetaData.metaEventFlags = JsonConvert.SerializeObject(EventFlagManager.Instance.metaFlagDict);
        }
        else
        {
            Debug.LogError("Could not find valid meta data dictionary!!");
            netMetaData.metaEventFlags = JsonConvert.SerializeObject(SaveManager.Instance.msd.metaEventFlags);
        }

        
        var serializedData = JsonConvert.SerializeObject(netMetaData);
        // Encoded as UTF-8, then compressed. RpcUseHostMetaData reverses these steps in the
        // opposite order.
        CallRpcUseHostMetaData( CompressionHelper.Compress(System.Text.Encoding.UTF8.GetBytes(serializedData)) );

        // A saved game goes on (the lobby hosted it, and its save is loaded): every game takes the host's save.
        if (UnityStandardAssets.Network.LobbyManager.s_Singleton.isLoadingGame && SaveManager.isLoadingOnlineGame)
        {
            // The path joins the save folder, the online save name, the current slot number and
            // the extension. The file is read as text and sent compressed like the meta data.
            string saveData = System.IO.File.ReadAllText(SaveManager.SaveDataPath + SaveManager.onlineGameSaveDataName + SaveManager.Instance.currentSaveSlot + SaveManager.saveFileExtension);
            CallRpcUseHostSaveData(CompressionHelper.Compress(System.Text.Encoding.UTF8.GetBytes(saveData)));
        }
    }

    // The host's save starts the saved game: a joined game loads it, and each game rebuilds the saved world map and loads the
    // saved level.
    [ClientRpc]
    void RpcUseHostSaveData(byte[] compressedData)
    {
        // The host already holds this save, so only remote clients parse and load the received
        // text.
        if (!IsServer())
        {
            SaveManager.LoadReceivedOnlineGameData(System.Text.Encoding.UTF8.GetString(CompressionHelper.Decompress(compressedData)));
        }
        // Started by name on SaveManager, so the world-map coroutine runs on that object rather
        // than on this one.
        SaveManager.Instance.StartCoroutine("GenerateSavedWorldMap");
        gameState = GameState.PLAYING;
    }

    /// <summary>
    /// Each step is wrapped so a failure is logged instead of leaving the handler. A missing panel
    /// is only logged, and the state and lobby settings are still applied.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcStartGame(int winningButton)
    {
        try
        {
            var homePanel = FindObjectOfType<HomeSelectionPanel>();
            if (homePanel == null)
            {
                Debug.LogError("Could not find HomeSelectionPanel to start the game");
            }
            else
            {
                homePanel.StartGame(winningButton);
            }

            foreach (PlayerData player in PlayerManager.Players)
            {
                if (player.controls != null && player.controls.isLocalPlayer)
                {
                    break;
                }
            }

            gameState = GameState.PLAYING;
            if (UnityStandardAssets.Network.LobbyManager.s_Singleton != null)
            {
                // From now on a lost connection sends the lobby to the Disconnected scene. The
                // player cap is set to the server's current count.
                UnityStandardAssets.Network.LobbyManager.s_Singleton.offlineScene = "Disconnected";
                UnityStandardAssets.Network.LobbyManager.s_Singleton.maxPlayers = numServerPlayers;
            }
        }
        catch (System.Exception e)
        {
           Debug.LogException(e);
        }
    }

    /// <summary>
    /// The level load itself is done by GameManager. Exceptions are logged.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcLoadLevel(string levelName)
    {
        try
        {

            GameManager.Instance.LoadLevelFromRPC(levelName);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Every client, including the host, decodes the meta data. Only remote clients overwrite their
    /// local meta data with it. During INITIAL_SYNCH each peer starts a barrier with a
    /// home-selection delegate and then reports it finished, so the panel is replaced everywhere
    /// only after all players processed the data.
    /// </summary>
    [ClientRpc]
    void RpcUseHostMetaData(byte[] compressedData)
    {
        try {
            var arrayData = CompressionHelper.Decompress(compressedData);
            var jsonData = System.Text.Encoding.UTF8.GetString(arrayData);

            NetMetaData netMetaData = JsonConvert.DeserializeObject<NetMetaData>(jsonData);

            // Looked up once here and reused for the remote-client branch below.
            var title = FindObjectOfType<TitleManager>();
            // The host keeps its own meta data and only joins the barrier, using this class's
            // ReplaceHomeSelectionPanel.
            if (IsServer() && gameState == GameState.INITIAL_SYNCH )
            {
                StartSyncOperation( new PostSync(ReplaceHomeSelectionPanel));
            }

            if (!IsServer())
            {
                SaveManager.Instance.msd.cookingMetaData = JsonConvert.DeserializeObject<CookingMetaFileData>(netMetaData.cookingMetaData);
                CookingManager.Instance.copyFromMetaData(false);
                Debug.Log("Raw cooking string: " + netMetaData.cookingMetaData);

                // An empty memorial string means the host had none, so the local entry is cleared
                // rather than kept.
                if (!string.IsNullOrEmpty(netMetaData.desertHeroMemorialData))
                {
                    SaveManager.Instance.msd.desertHeroMemorialData = new MetaSaveData.ConstellationData(JsonConvert.DeserializeObject<NetConstellationData>(netMetaData.desertHeroMemorialData));
                }
                else
                {
                    SaveManager.Instance.msd.desertHeroMemorialData = null;
                }
                if (!string.IsNullOrEmpty(netMetaData.forestHeroMemorialData))
                {
                    SaveManager.Instance.msd.forestHeroMemorialData = new MetaSaveData.ConstellationData(JsonConvert.DeserializeObject<NetConstellationData>(netMetaData.forestHeroMemorialData));
                }
                else
                {
                    SaveManager.Instance.msd.forestHeroMemorialData = null;
                }
                if (!string.IsNullOrEmpty(netMetaData.mountainHeroMemorialData))
                {
                    SaveManager.Instance.msd.mountainHeroMemorialData = new MetaSaveData.ConstellationData(JsonConvert.DeserializeObject<NetConstellationData>(netMetaData.mountainHeroMemorialData));
                }
                else
                {
                    SaveManager.Instance.msd.mountainHeroMemorialData = null;
                }
                if (!string.IsNullOrEmpty(netMetaData.riverHeroMemorialData))
                {
                    SaveManager.Instance.msd.riverHeroMemorialData = new MetaSaveData.ConstellationData(JsonConvert.DeserializeObject<NetConstellationData>(netMetaData.riverHeroMemorialData));
                }
                else
                {
                    SaveManager.Instance.msd.riverHeroMemorialData = null;
                }
                if (!string.IsNullOrEmpty(netMetaData.snowHeroMemorialData))
                {
                    SaveManager.Instance.msd.snowHeroMemorialData = new MetaSaveData.ConstellationData(JsonConvert.DeserializeObject<NetConstellationData>(netMetaData.snowHeroMemorialData));
                }
                else
                {
                    SaveManager.Instance.msd.snowHeroMemorialData = null;
                }
                // The received meta flags replace the save's flags, and event flags replace the
                // live dictionary.
                SaveManager.Instance.msd.metaEventFlags = JsonConvert.DeserializeObject<Dictionary<string, int>>(netMetaData.metaEventFlags);
                EventFlagManager.Instance.eventFlagDict = JsonConvert.DeserializeObject<Dictionary<string, int>>(netMetaData.eventFlags);
                // Both managers now share one dictionary object, so a change through either is
                // seen by the other.
                EventFlagManager.Instance.metaFlagDict = SaveManager.Instance.msd.metaEventFlags;
                SaveManager.Instance.gsd.temporaryMetaSave = SaveManager.Instance.msd;  // the run's meta data, which a joining game never saves
                Debug.Log("Replaced meta data with host's meta data. It contained " + SaveManager.Instance.msd.metaEventFlags.Count + " flags.\n" + netMetaData.metaEventFlags + netMetaData.eventFlags);
                if (gameState == GameState.INITIAL_SYNCH)
                {
                    // With a title manager and its home panel present, its own replace method
                    // becomes the post-sync action and the title panel is hidden now. Otherwise
                    // this class's fallback search is used.
                    if (title != null && title.homeSelectPanel != null)
                    {
                        StartSyncOperation(new PostSync(title.ReplaceHomeSelectionPanel));
                        title.titlePanel.gameObject.SetActive(false);
                    }
                    else
                    {
                        StartSyncOperation(new PostSync(ReplaceHomeSelectionPanel));
                    }

                    // Logged as an error in debug builds and as a plain message otherwise.
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogError("Processed metadata. Waiting for everyone to get here to replace home selection");
                    }
                    else
                    {
                        Debug.Log("Processed metadata. Waiting for everyone to get here to replace home selection");
                    }
                }
            }
            // Comes after the start of the barrier on every peer, because the server counts a
            // FINISH as normal only once that slot is RUNNING.
            if (gameState == GameState.INITIAL_SYNCH)
            {
                EndSyncOperation();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

    }

    /// <summary>
    /// Used as a post-sync delegate. It prefers the static TitleManager when set, otherwise it uses
    /// the one found in the scene. When neither exists during INITIAL_SYNCH, it restarts a bounded
    /// wait, and outside that state it just returns.
    /// </summary>
    void ReplaceHomeSelectionPanel()
    {
        // The TitleManager singleton can be null even while the title manager exists, so search for it as well.
        var titleManager = FindObjectOfType<TitleManager>();
        if (titleManager == null && TitleManager.currentTitleManager == null)
        {
            if( gameState == GameState.INITIAL_SYNCH)
            {
                // Stopping first keeps a single waiting coroutine even if this runs several times.
                StopCoroutine("WaitForTitleManagerAndReplaceHomeSelection");
                StartCoroutine("WaitForTitleManagerAndReplaceHomeSelection");
            }
            return;
        }

        if (TitleManager.currentTitleManager != null)
        {
            titleManager = TitleManager.currentTitleManager;
            Debug.LogError("Found TitleManager through static variable.");
        }
        Debug.LogError("Found TitleManager. Replacing Home Selection");
        titleManager.ReplaceHomeSelectionPanel();
    }

    /// <summary>
    /// Waits one frame, then checks every 0.3 s until a TitleManager appears or elapsed time
    /// reaches 2.0. The checks happen at 0, 0.3 and so on up to 1.8, so there are seven waits and
    /// about 2.1 s at most. If none is found, it gives up without acting.
    /// </summary>
    IEnumerator WaitForTitleManagerAndReplaceHomeSelection()
    {
        float elapsedTime = 0;

        Debug.LogError("Could not find TitleManager. Waiting a little bit");
        yield return new WaitForEndOfFrame();

        while (FindObjectOfType<TitleManager>() == null && TitleManager.currentTitleManager == null && elapsedTime < 2.0f)
        {
            elapsedTime += 0.3f;
            yield return new WaitForSeconds(0.3f);
        }

        if (!(FindObjectOfType<TitleManager>() == null && TitleManager.currentTitleManager == null))
        {
            ReplaceHomeSelectionPanel();
        }
    }

    /// <summary>
    /// Begins a barrier on this peer. Spawning from the queue pauses while waitingForSync is true.
    /// The given delegate replaces any pending one. The RUN command for localPlayerSlot goes
    /// through PlayerSync when there is no PlayerControls or when the PlayerSync is local, and
    /// through PlayerControls otherwise.
    /// </summary>
    public void StartSyncOperation(PostSync syncDelegate)
    {
        if( localPlayerObj == null && localPlayerSync == null)
        {
            // With neither local reference available no command can be sent, so the call retries
            // once one appears.
            StartCoroutine(WaitAndStartSyncOperation(syncDelegate));
            return;
        }
        GameManager.waitingForSync = true;
        postSyncIsNull = syncDelegate == null;
        if (syncDelegate != null)
        {
            postSyncDelegate = new PostSync(syncDelegate);
        }
        else
        {
            postSyncDelegate = null;
        }
        if (localPlayerObj == null || (localPlayerSync != null && localPlayerSync.isLocalPlayer))
        {
            localPlayerSync.CallCmdStartSyncOperation(localPlayerSlot);
        }
        else 
        {
            localPlayerObj.CallCmdStartSyncOperation(localPlayerSlot);    
        }
    }

    /// <summary>
    /// Checks every frame and then repeats the full call, so the delegate is stored only when the
    /// command can be sent.
    /// </summary>
    IEnumerator WaitAndStartSyncOperation(PostSync syncDelegate)
    {
        Debug.Log("Waiting to StartSyncOperation");
        while (localPlayerObj == null && localPlayerSync == null)
        {
            yield return null;
        }

        StartSyncOperation(syncDelegate);
    }

    /// <summary>
    /// Same frame-by-frame wait for EndSyncOperation.
    /// </summary>
    IEnumerator WaitAndEndSyncOperation()
    {
        Debug.Log("Waiting to EndSyncOperation");
        while (localPlayerObj == null && localPlayerSync == null)
        {
            yield return null;
        }

        EndSyncOperation(); 
    }


    /// <summary>
    /// Sends this peer's FINISH for localPlayerSlot, deferring in a coroutine until a local player
    /// reference exists. PlayerSync is used only when there is no PlayerControls and the PlayerSync
    /// is local.
    /// </summary>
    public void EndSyncOperation()
    {
        if (localPlayerObj == null && localPlayerSync == null)
        {
            StartCoroutine(WaitAndEndSyncOperation());
            return;
        }
        if (localPlayerObj == null && localPlayerSync.isLocalPlayer)
        {
            localPlayerSync.CallCmdEndSyncOperation(localPlayerSlot);
        }
        else 
        {
            localPlayerObj.CallCmdEndSyncOperation(localPlayerSlot);
        }
    }

    /// <summary>
    /// Server side of RUN for one slot. NOT_STARTED moves to RUNNING. A RUN in any other state is
    /// logged and leaves the state as it was. Client peers ignore the call.
    /// </summary>
    public void ClientStartSyncOperation(int playerSlot)
    {
        if (IsServer())
        {
            Debug.Log("Received RUN command for player slot " + playerSlot);

            if (syncState[playerSlot] == SyncState.NOT_STARTED)
            {
                syncState[playerSlot] = SyncState.RUNNING;
            }
            else
            {
                Debug.LogError("Received RUN command for player slot " + playerSlot + " but the state is " + syncState[playerSlot]);
            }

            if (syncState[playerSlot] == SyncState.RUNNING && tempSyncState[playerSlot] == SyncState.FINISHED)
            {
                Debug.Log("Using previously received FINISH command for player slot " + playerSlot);
                ClientFinishedOperation(playerSlot);
            }
        }
    }

    /// <summary>
    /// Server side of FINISH. The slot becomes FINISHED even if it was not RUNNING, and that case
    /// is also recorded in tempSyncState. Only slots of players in PlayerManager.Players are
    /// checked, so absent slots never block. For example, with two players the first FINISH waits,
    /// and the second resets both slots and broadcasts the delegate RPC.
    /// </summary>
    public void ClientFinishedOperation(int playerSlot)
    {
        if (IsServer())
        {
            Debug.Log("Received FINISH command for player slot " + playerSlot);

            if (syncState[playerSlot] == SyncState.RUNNING)
            {
                syncState[playerSlot] = SyncState.FINISHED;
            }
            else
            {
                Debug.LogError("Received FINISH command for player slot " + playerSlot + " but the state is " + syncState[playerSlot]);
                tempSyncState[playerSlot] = SyncState.FINISHED;
                syncState[playerSlot] = SyncState.FINISHED;
            }

            bool hasFinished = true;
            foreach (PlayerData player in PlayerManager.Players)
            {
                // playerNumber counts from 1, so player 1 maps to slot 0.
                if (syncState[player.playerNumber - 1] != SyncState.FINISHED)
                {
                    Debug.Log("syncState " + (player.playerNumber - 1) + " is not yet finished, still waiting");
                    hasFinished = false;
                }
            }

            if (hasFinished)
            {
                // Slots are reset before the RPC goes out, so the next barrier can begin as soon
                // as clients react.
                foreach (PlayerData player in PlayerManager.Players)
                {
                    syncState[player.playerNumber - 1] = SyncState.NOT_STARTED;
                    tempSyncState[player.playerNumber - 1] = SyncState.NOT_STARTED;
                }
                CallRpcOnSyncRunDelegate();
            }
        }
    }

    /// <summary>
    /// Runs the stored delegate at most once per barrier, then clears it. waitingForSync is cleared
    /// even when no delegate was stored.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcOnSyncRunDelegate()
    {
        try
        {
            Debug.Log( "Running post sync delegate in this client");
            if (postSyncDelegate != null && !postSyncIsNull)
            {
                postSyncDelegate();
                postSyncDelegate = null;
                Debug.Log("Cleared all delegates");
            }
            GameManager.waitingForSync = false;
            
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// The teleport is done by TeleportToSpawnPoint. Exceptions are logged.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcTeleportParty(Vector3 position, bool isInterior)
    {
        try
        {
            TeleportToSpawnPoint.TeleportPartyLogic(position, isInterior);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    [ClientRpc(channel = 1)]
    public void RpcResultsAllReady()
    {
        UIManager.NetResultsAllReady();
    }

    /// <summary>
    /// Clients need the prefab registered with ClientScene to create the object NetworkServer.Spawn
    /// announces, so the index RPC is sent first.
    /// </summary>
    public void CheatSpawnEnemy(int enemyIndex, GameObject enemyObject)
    {
        CallRpcCheatRegisterEnemy( enemyIndex);
        NetworkServer.Spawn(enemyObject);
    }

    /// <summary>
    /// enemyIndex indexes GameManager's enemy list. An out-of-range index throws and is logged.
    /// </summary>
    [ClientRpc(channel = 1)]
    void RpcCheatRegisterEnemy( int enemyIndex)
    {
        try
        {
            Debug.Log("Registering " + GameManager.Instance.enemyGameObjectList[enemyIndex].name );
            ClientScene.RegisterPrefab(GameManager.Instance.enemyGameObjectList[enemyIndex]);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Takes the last child each time. SetParent removes it from the holder, so childCount drops
    /// until the holder is empty and no index shifts under the loop.
    /// </summary>
    public void moveSpawnedObjectsToScene()
    {
        if( SceneParent.InstanceTransform == null )
        {
            Debug.LogError("SceneParent not found!! Cannot move spawned objects");
            return;
        }
        while( spawnedObjectsHolder.childCount > 0)
        {
            spawnedObjectsHolder.GetChild(spawnedObjectsHolder.childCount - 1).SetParent(SceneParent.InstanceTransform);
        }
    }

    /// <summary>
    /// Returns null for an invalid hash. Otherwise it scans every NetworkIdentity and compares
    /// asset ids as strings. When several objects match, the last one found is returned.
    /// </summary>
    public static GameObject FindNetworkedObject(NetworkHash128 netHash)
    {
        GameObject returnObj = null;
        if( !netHash.IsValid() )
        {
            return returnObj;
        }
        var allNetworkObjs = FindObjectsOfType<NetworkIdentity>();
        foreach (var netId in allNetworkObjs)
        {
            if ( netId.assetId.ToString() == netHash.ToString())
            {
                returnObj = netId.gameObject;
                Debug.Log("Found object " + returnObj.name + " by network asset id");
            }
        }
        return returnObj;
    }

    // Moves the networked children to the objects to destroy holder and destroys them incrementally
    public void GraduallyDestroyObjects( GameObject sceneParent )
    {
        // A null parent is only logged, and nothing is destroyed or queued.
        if (sceneParent == null)
        {
            Debug.LogWarning("Called GraduallyDestroyObjects with null sceneParent");
            return;
        }
        // Walks from the end because reparenting removes children from sceneParent. Non-networked
        // children are destroyed together with the parent below.
        for (int i = sceneParent.transform.childCount - 1; i >= 0; i--)
        {
            var child = sceneParent.transform.GetChild(i);
            if (child.GetComponent<NetworkIdentity>() != null)
            {
                // Deactivated at once so the object stops acting while it waits for the coroutine.
                child.gameObject.SetActive(false);
                child.SetParent(objectsToDestroyHolder);
                graduallyDestroyList.Add(child.gameObject);
            }
        }

        Destroy(sceneParent);
        // Every call starts another coroutine. All of them pop from the same shared list.
        StartCoroutine(GraduallyDestroyObjectsCoroutine());
    }

    /// <summary>
    /// Destroys from the end of the list and yields one end-of-frame after every third counted
    /// entry. Null entries are counted but skip the yield check. For example, seven live objects
    /// yield after the third and sixth.
    /// </summary>
    IEnumerator GraduallyDestroyObjectsCoroutine()
    {
        Debug.Log("GraduallyDestroyObjectsCoroutine: going to destroy " + graduallyDestroyList.Count + " objects.");
        int destroyedObjs = 0;

        while(graduallyDestroyList.Count > 0)
        {
            ++destroyedObjs;
            GameObject obj = graduallyDestroyList[graduallyDestroyList.Count - 1];
            graduallyDestroyList.RemoveAt(graduallyDestroyList.Count - 1);
            if( obj == null)
            {
                continue;
            }
            Destroy(obj);

            if (destroyedObjs % 3 == 0)
            {
                yield return new WaitForEndOfFrame();
            }

        }
        Debug.Log( "GraduallyDestroyObjectsCoroutine: finished destroying objects.");
    }

    /// <summary>
    /// Queued objects are spawned by the server loop later, the most recently added first.
    /// </summary>
    public void AddObjectToSpawnList( GameObject obj)
    {
        graduallySpawnList.Add(obj);
    }

    /// <summary>
    /// Never ends. Each frame it spawns only while the queue has items, no barrier is pending and
    /// resources have finished loading. It yields after every fifth spawn and waits a frame
    /// whenever it cannot spawn.
    /// </summary>
    IEnumerator GraduallySpawnObjectsCoroutine()
    {
        int spawnedObjs = 0;

        for (; ; )
        {
            if (graduallySpawnList.Count > 0 && !GameManager.waitingForSync
                && ResourceLoader.Instance.FinishedLoading)
            { // yeah... NetworkServer.Spawn can not only be time consuming, but become intensive because of creating new spawned objects
                // must space these guys out, and also ensure they don't get spawned in the middle of a play card bit


                GameObject obj = graduallySpawnList[graduallySpawnList.Count - 1];
                graduallySpawnList.RemoveAt(graduallySpawnList.Count - 1);
                // A null entry is logged and the loop moves on within the same frame.
                if (obj == null)
                {
                    Debug.LogError("Trying to spawn null object!");
                    continue;
                }
                
                NetworkServer.Spawn(obj);
                spawnedObjs++;
                if (spawnedObjs % 5 == 0)
                {
                    yield return new WaitForEndOfFrame();
                }

                // Resetting the counter lets the next batch spawn five objects before its first
                // yield.
                if (graduallySpawnList.Count == 0)
                {
                    spawnedObjs = 0;
                    Debug.Log("GraduallySpawnObjectsCoroutine: finished spawning objects.");
                }
            }
            
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// The payload is compressed UTF-8 JSON of PlayerSaveData for one slot. A slot outside 0 to 3
    /// throws at the list index, and the exception is logged.
    /// </summary>
    [ClientRpc(channel=Channels.DefaultReliable)]
    public void RpcSyncPlayerStats( byte[] compressedData, int playerSlot)
    {
        try
        {
            var arrayData = CompressionHelper.Decompress(compressedData);
            var jsonData = System.Text.Encoding.UTF8.GetString(arrayData);
            playerStats[playerSlot] = jsonData;
            OnPlayerStatsChanged( playerSlot );
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }


    /// <summary>
    /// Rebuilds save data from the current local player and copies only the name, improved skills,
    /// skill upgrades, traits and long-term buffs from the received JSON. It then writes the result
    /// back, so every other field keeps its local value.
    /// </summary>
    void OnPlayerStatsChanged( int playerSlot )
    {
        if (playerSlot < 0 || playerSlot >= playerStats.Count)
        {
            return;
        }
        Debug.Log("PlayerStats synced: slot " + playerSlot + " data: " + playerStats[playerSlot]);
        var playerStatUpdate = JsonConvert.DeserializeObject<PlayerSaveData>(playerStats[playerSlot]);
        var player = PlayerManager.GetPlayerInSlot(playerSlot);
        var updatedSaveData = new PlayerSaveData(player);
        updatedSaveData.playerName = playerStatUpdate.playerName;
        updatedSaveData.improvedSkills = playerStatUpdate.improvedSkills;
        updatedSaveData.skillUpgrades = playerStatUpdate.skillUpgrades;
        updatedSaveData.traits = playerStatUpdate.traits;
        updatedSaveData.longTermBuffs = playerStatUpdate.longTermBuffs;
        updatedSaveData.WriteToPlayerData(player);
    }

    /// <summary>
    /// A creature that is null on this client, or already dead, is skipped. Otherwise Die is sent
    /// by message with damage info built from the received data.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcSyncDeath( GameObject deadCreature, DamageData damageData )
    {
        try
        {
            Debug.Log("Received remote kill request");
            if (deadCreature != null)
            {
                var enemyStats = deadCreature.GetComponent<BaseStatsManager>();
                if (enemyStats != null && !enemyStats.stats.dead)
                {
                    deadCreature.SendMessage("Die", new DamageInfo(damageData));
                }
            }

        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Returns null for a reference whose prefab was not registered in Start.
    /// </summary>
    public GameObject GetProjectilePrefab( ProjectileLogic.ProjectileRef reference )
    {
        if( projectileDictionary.ContainsKey(reference))
        {
            return projectileDictionary[reference];
        }
        return null;
    }

    /// <summary>
    /// Returns null for an effect type whose prefab was not registered in Start.
    /// </summary>
    public GameObject GetEffectPrefab( EffectInstance.Type effectType )
    {
        if( effectDictionary.ContainsKey( effectType ) )
        {
            return effectDictionary[effectType];
        }
        return null;
    }


    /// <summary>
    /// Forwards to CampManager. Exceptions are logged.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcShowCampResults()
    {
        try
        {
            CampManager.Instance.ShowResults();
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Forwards the event graph id and player to CampManager. Exceptions are logged.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcSetCampGeneralEvent(string eventGraphId, int player)
    {
        try
        {
            CampManager.Instance.NetSetCampGeneralEvent(eventGraphId, player);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Forwards the follow-up event graph id and slot to CampManager. Exceptions are logged.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcSetCampFollowUpEvent(string eventGraphId, int playerSlot)
    {
        try
        {
            CampManager.Instance.NetSetCampFollowUpEvent(eventGraphId, playerSlot);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// On a host the hook runs first with the guard set. The hook writes this property again, the
    /// guard skips the hook, and the inner SetSyncVar stores the value and marks bit 1. For
    /// example, setting 42 stores 42 and passes 42 to WorldMapManager before the outer SetSyncVar
    /// runs.
    /// </summary>
    public int NetworkworldSeed
    {
        get { return worldSeed; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnChangeWorldSeed(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref worldSeed, 1u);
        }
    }

    /// <summary>
    /// Same hook-guard pattern, marking dirty bit 2.
    /// </summary>
    public int NetworkadventureSeed
    {
        get { return adventureSeed; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnChangeAdventureSeed(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref adventureSeed, 2u);
        }
    }

    /// <summary>
    /// Same pattern, marking dirty bit 4. The hook starts coroutines on a host.
    /// </summary>
    public bool NetworkallPlayersSpawned
    {
        get { return allPlayersSpawned; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnAllPlayersSpawnedChanged(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref allPlayersSpawned, 4u);
        }
    }

    /// <summary>
    /// Same pattern, marking dirty bit 8.
    /// </summary>
    public int NetworknumLobbyPlayers
    {
        get { return numLobbyPlayers; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnTotalLobbyPlayersChanged(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref numLobbyPlayers, 8u);
        }
    }

    /// <summary>
    /// No hook, so the setter only stores the value and marks bit 16.
    /// </summary>
    public int NetworknumServerPlayers
    {
        get { return numServerPlayers; }
        set { SetSyncVar(value, ref numServerPlayers, 16u); }
    }

    /// <summary>
    /// No hook, so the setter only stores the value and marks bit 32.
    /// </summary>
    public Difficulty NetworkdifficultySetting
    {
        get { return difficultySetting; }
        set { SetSyncVar(value, ref difficultySetting, 32u); }
    }

    /// <summary>
    /// Applies an incoming change to campResults on a client. Without an active client it is logged
    /// and ignored.
    /// </summary>
    protected static void InvokeSyncListcampResults(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList campResults called on server.");
            return;
        }
        ((GameSync)obj).campResults.HandleMsg(reader);
    }

    /// <summary>
    /// Applies an incoming change to worldMapCursorPos on a client. Without an active client it is
    /// logged and ignored.
    /// </summary>
    protected static void InvokeSyncListworldMapCursorPos(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList worldMapCursorPos called on server.");
            return;
        }
        ((GameSync)obj).worldMapCursorPos.HandleMsg(reader);
    }

    /// <summary>
    /// Every RPC invoker checks this first and drops the message when no client is active.
    /// </summary>
    static bool CheckRpcOnClient(string rpcName)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC " + rpcName + " called on server.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each invoker reads arguments in the order and encoding its CallRpc method writes them.
    /// Changing one side alone corrupts the message.
    /// </summary>
    protected static void InvokeRpcRpcStartGame(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcStartGame")) return;
        ((GameSync)obj).RpcStartGame((int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcLoadLevel(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcLoadLevel")) return;
        ((GameSync)obj).RpcLoadLevel(reader.ReadString());
    }

    protected static void InvokeRpcRpcUseHostMetaData(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcUseHostMetaData")) return;
        ((GameSync)obj).RpcUseHostMetaData(reader.ReadBytesAndSize());
    }

    protected static void InvokeRpcRpcUseHostSaveData(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcUseHostSaveData")) return;
        ((GameSync)obj).RpcUseHostSaveData(reader.ReadBytesAndSize());
    }

    protected static void InvokeRpcRpcOnSyncRunDelegate(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcOnSyncRunDelegate")) return;
        ((GameSync)obj).RpcOnSyncRunDelegate();
    }

    protected static void InvokeRpcRpcTeleportParty(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcTeleportParty")) return;
        // Read as a vector then a bool, matching CallRpcTeleportParty.
        var position = reader.ReadVector3();
        var isInterior = reader.ReadBoolean();
        ((GameSync)obj).RpcTeleportParty(position, isInterior);
    }

    protected static void InvokeRpcRpcResultsAllReady(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcResultsAllReady")) return;
        ((GameSync)obj).RpcResultsAllReady();
    }

    protected static void InvokeRpcRpcCheatRegisterEnemy(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcCheatRegisterEnemy")) return;
        ((GameSync)obj).RpcCheatRegisterEnemy((int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcSyncPlayerStats(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcSyncPlayerStats")) return;
        // Reads the length-prefixed byte array first, then the packed slot.
        var compressedData = reader.ReadBytesAndSize();
        var playerSlot = (int)reader.ReadPackedUInt32();
        ((GameSync)obj).RpcSyncPlayerStats(compressedData, playerSlot);
    }

    protected static void InvokeRpcRpcSyncDeath(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcSyncDeath")) return;
        var deadCreature = reader.ReadGameObject();
        // The damage data is read with the reader that matches the _WriteDamageData_None call used
        // when sending.
        var damageData = Unity.GeneratedNetworkCode._ReadDamageData_None(reader);
        ((GameSync)obj).RpcSyncDeath(deadCreature, damageData);
    }

    protected static void InvokeRpcRpcShowCampResults(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcShowCampResults")) return;
        ((GameSync)obj).RpcShowCampResults();
    }

    protected static void InvokeRpcRpcSetCampGeneralEvent(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcSetCampGeneralEvent")) return;
        var eventGraphId = reader.ReadString();
        var player = (int)reader.ReadPackedUInt32();
        ((GameSync)obj).RpcSetCampGeneralEvent(eventGraphId, player);
    }

    protected static void InvokeRpcRpcSetCampFollowUpEvent(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!CheckRpcOnClient("RpcSetCampFollowUpEvent")) return;
        var eventGraphId = reader.ReadString();
        var playerSlot = (int)reader.ReadPackedUInt32();
        ((GameSync)obj).RpcSetCampFollowUpEvent(eventGraphId, playerSlot);
    }

    /// <summary>
    /// Every CallRpc method checks this first, so only an active server sends.
    /// </summary>
    static bool CheckRpcOnServer(string rpcName)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function " + rpcName + " called on client.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes the RPC header: a zero short, the Rpc message type, the packed RPC id and this
    /// object's netId. Receivers route by the id to the registered invoker and by the netId to this
    /// object.
    /// </summary>
    NetworkWriter CreateRpcWriter(int rpcId)
    {
        var writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)MsgType.Rpc);
        writer.WritePackedUInt32((uint)rpcId);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        return writer;
    }

    /// <summary>
    /// The button index travels as a packed unsigned value on channel 1.
    /// </summary>
    public void CallRpcStartGame(int winningButton)
    {
        if (!CheckRpcOnServer("RpcStartGame")) return;
        var writer = CreateRpcWriter(kRpcRpcStartGame);
        writer.WritePackedUInt32((uint)winningButton);
        SendRPCInternal(writer, 1, "RpcStartGame");
    }

    public void CallRpcLoadLevel(string levelName)
    {
        if (!CheckRpcOnServer("RpcLoadLevel")) return;
        var writer = CreateRpcWriter(kRpcRpcLoadLevel);
        writer.Write(levelName);
        SendRPCInternal(writer, 1, "RpcLoadLevel");
    }

    public void CallRpcUseHostMetaData(byte[] compressedData)
    {
        if (!CheckRpcOnServer("RpcUseHostMetaData")) return;
        var writer = CreateRpcWriter(kRpcRpcUseHostMetaData);
        // The array is written with a length prefix, which ReadBytesAndSize reads back.
        writer.WriteBytesFull(compressedData);
        SendRPCInternal(writer, 0, "RpcUseHostMetaData");
    }

    public void CallRpcUseHostSaveData(byte[] compressedData)
    {
        if (!CheckRpcOnServer("RpcUseHostSaveData")) return;
        var writer = CreateRpcWriter(kRpcRpcUseHostSaveData);
        writer.WriteBytesFull(compressedData);
        SendRPCInternal(writer, 0, "RpcUseHostSaveData");
    }

    public void CallRpcOnSyncRunDelegate()
    {
        if (!CheckRpcOnServer("RpcOnSyncRunDelegate")) return;
        var writer = CreateRpcWriter(kRpcRpcOnSyncRunDelegate);
        SendRPCInternal(writer, 1, "RpcOnSyncRunDelegate");
    }

    public void CallRpcTeleportParty(Vector3 position, bool isInterior)
    {
        if (!CheckRpcOnServer("RpcTeleportParty")) return;
        var writer = CreateRpcWriter(kRpcRpcTeleportParty);
        writer.Write(position);
        writer.Write(isInterior);
        SendRPCInternal(writer, 1, "RpcTeleportParty");
    }

    public void CallRpcResultsAllReady()
    {
        if (!CheckRpcOnServer("RpcResultsAllReady")) return;
        var writer = CreateRpcWriter(kRpcRpcResultsAllReady);
        SendRPCInternal(writer, 1, "RpcResultsAllReady");
    }

    public void CallRpcCheatRegisterEnemy(int enemyIndex)
    {
        if (!CheckRpcOnServer("RpcCheatRegisterEnemy")) return;
        var writer = CreateRpcWriter(kRpcRpcCheatRegisterEnemy);
        writer.WritePackedUInt32((uint)enemyIndex);
        SendRPCInternal(writer, 1, "RpcCheatRegisterEnemy");
    }

    public void CallRpcSyncPlayerStats(byte[] compressedData, int playerSlot)
    {
        if (!CheckRpcOnServer("RpcSyncPlayerStats")) return;
        var writer = CreateRpcWriter(kRpcRpcSyncPlayerStats);
        writer.WriteBytesFull(compressedData);
        writer.WritePackedUInt32((uint)playerSlot);
        // Sent on channel 0, matching the DefaultReliable channel in the RPC attribute.
        SendRPCInternal(writer, 0, "RpcSyncPlayerStats");
    }

    public void CallRpcSyncDeath(GameObject deadCreature, DamageData damageData)
    {
        if (!CheckRpcOnServer("RpcSyncDeath")) return;
        var writer = CreateRpcWriter(kRpcRpcSyncDeath);
        writer.Write(deadCreature);
        Unity.GeneratedNetworkCode._WriteDamageData_None(writer, damageData);
        SendRPCInternal(writer, 1, "RpcSyncDeath");
    }

    public void CallRpcShowCampResults()
    {
        if (!CheckRpcOnServer("RpcShowCampResults")) return;
        var writer = CreateRpcWriter(kRpcRpcShowCampResults);
        SendRPCInternal(writer, 1, "RpcShowCampResults");
    }

    public void CallRpcSetCampGeneralEvent(string eventGraphId, int player)
    {
        if (!CheckRpcOnServer("RpcSetCampGeneralEvent")) return;
        var writer = CreateRpcWriter(kRpcRpcSetCampGeneralEvent);
        writer.Write(eventGraphId);
        writer.WritePackedUInt32((uint)player);
        SendRPCInternal(writer, 1, "RpcSetCampGeneralEvent");
    }

    public void CallRpcSetCampFollowUpEvent(string eventGraphId, int playerSlot)
    {
        if (!CheckRpcOnServer("RpcSetCampFollowUpEvent")) return;
        var writer = CreateRpcWriter(kRpcRpcSetCampFollowUpEvent);
        writer.Write(eventGraphId);
        writer.WritePackedUInt32((uint)playerSlot);
        SendRPCInternal(writer, 1, "RpcSetCampFollowUpEvent");
    }

    /// <summary>
    /// Writes the dirty mask only before the first changed value, so an update holds the mask once,
    /// followed by the values.
    /// </summary>
    void WriteDirtyBitsOnce(NetworkWriter writer, ref bool wroteDirtyBits)
    {
        if (!wroteDirtyBits)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
            wroteDirtyBits = true;
        }
    }

    /// <summary>
    /// With forceAll, all six values and both lists are written in fixed order and the method
    /// returns true. Otherwise the mask and then only the dirty fields are written in bit order.
    /// For example, bits 5 write the mask 5, then worldSeed, then allPlayersSpawned.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)worldSeed);
            writer.WritePackedUInt32((uint)adventureSeed);
            writer.Write(allPlayersSpawned);
            writer.WritePackedUInt32((uint)numLobbyPlayers);
            writer.WritePackedUInt32((uint)numServerPlayers);
            writer.Write((int)difficultySetting);
            Unity.GeneratedNetworkCode._WriteStructSyncCampResults_GameSync(writer, campResults);
            Unity.GeneratedNetworkCode._WriteStructSyncWorldMapCursorPos_GameSync(writer, worldMapCursorPos);
            return true;
        }

        bool wroteDirtyBits = false;
        if ((syncVarDirtyBits & 1u) != 0u)
        {
            WriteDirtyBitsOnce(writer, ref wroteDirtyBits);
            writer.WritePackedUInt32((uint)worldSeed);
        }
        if ((syncVarDirtyBits & 2u) != 0u)
        {
            WriteDirtyBitsOnce(writer, ref wroteDirtyBits);
            writer.WritePackedUInt32((uint)adventureSeed);
        }
        if ((syncVarDirtyBits & 4u) != 0u)
        {
            WriteDirtyBitsOnce(writer, ref wroteDirtyBits);
            writer.Write(allPlayersSpawned);
        }
        if ((syncVarDirtyBits & 8u) != 0u)
        {
            WriteDirtyBitsOnce(writer, ref wroteDirtyBits);
            writer.WritePackedUInt32((uint)numLobbyPlayers);
        }
        if ((syncVarDirtyBits & 16u) != 0u)
        {
            WriteDirtyBitsOnce(writer, ref wroteDirtyBits);
            writer.WritePackedUInt32((uint)numServerPlayers);
        }
        if ((syncVarDirtyBits & 32u) != 0u)
        {
            WriteDirtyBitsOnce(writer, ref wroteDirtyBits);
            writer.Write((int)difficultySetting);
        }
        if ((syncVarDirtyBits & 64u) != 0u)
        {
            WriteDirtyBitsOnce(writer, ref wroteDirtyBits);
            Unity.GeneratedNetworkCode._WriteStructSyncCampResults_GameSync(writer, campResults);
        }
        if ((syncVarDirtyBits & 128u) != 0u)
        {
            WriteDirtyBitsOnce(writer, ref wroteDirtyBits);
            Unity.GeneratedNetworkCode._WriteStructSyncWorldMapCursorPos_GameSync(writer, worldMapCursorPos);
        }
        // With nothing dirty, a zero mask is still written and false is returned.
        if (!wroteDirtyBits)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }
        return wroteDirtyBits;
    }

    /// <summary>
    /// Must read fields in the same order and encoding that OnSerialize writes. The initial
    /// snapshot assigns fields directly without running any hook.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            worldSeed = (int)reader.ReadPackedUInt32();
            adventureSeed = (int)reader.ReadPackedUInt32();
            allPlayersSpawned = reader.ReadBoolean();
            numLobbyPlayers = (int)reader.ReadPackedUInt32();
            numServerPlayers = (int)reader.ReadPackedUInt32();
            difficultySetting = (Difficulty)reader.ReadInt32();
            Unity.GeneratedNetworkCode._ReadStructSyncCampResults_GameSync(reader, campResults);
            Unity.GeneratedNetworkCode._ReadStructSyncWorldMapCursorPos_GameSync(reader, worldMapCursorPos);
            return;
        }

        // For updates the mask chooses the fields. Bits 1, 2, 4 and 8 pass their values to the
        // hooks, bits 16 and 32 assign directly, and bits 64 and 128 read the lists. For example,
        // a mask of 5 reads a seed and then a bool.
        int dirtyBits = (int)reader.ReadPackedUInt32();
        if ((dirtyBits & 1) != 0)
        {
            OnChangeWorldSeed((int)reader.ReadPackedUInt32());
        }
        if ((dirtyBits & 2) != 0)
        {
            OnChangeAdventureSeed((int)reader.ReadPackedUInt32());
        }
        if ((dirtyBits & 4) != 0)
        {
            OnAllPlayersSpawnedChanged(reader.ReadBoolean());
        }
        if ((dirtyBits & 8) != 0)
        {
            OnTotalLobbyPlayersChanged((int)reader.ReadPackedUInt32());
        }
        if ((dirtyBits & 16) != 0)
        {
            numServerPlayers = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyBits & 32) != 0)
        {
            difficultySetting = (Difficulty)reader.ReadInt32();
        }
        if ((dirtyBits & 64) != 0)
        {
            Unity.GeneratedNetworkCode._ReadStructSyncCampResults_GameSync(reader, campResults);
        }
        if ((dirtyBits & 128) != 0)
        {
            Unity.GeneratedNetworkCode._ReadStructSyncWorldMapCursorPos_GameSync(reader, worldMapCursorPos);
        }
    }
}

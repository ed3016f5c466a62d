/*
 * Keeps a singleton set of four player slots, one per Rewired player; only slots marked playing
 * count as joined and appear in Players. Awake builds the slots, AssignPlayerClasses refills them,
 * and OnLevelLoadComplete spawns each active slot's character at a tagged spawn point before
 * running per-level setup. In GameSync sessions only the server spawns, and setup waits on
 * GameSync delegates. Leadership goes to the highest charisma, and drop-outs pass through a
 * confirmation dialogue that remembers the slot. When every player is dead a death dialogue is
 * chosen, and DeathPanelClosed later revives everyone and reloads camp.
 */
using UnityEngine;
using UnityEngine.Networking;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Manages the players in the game (all 4 of them), the listing of players and what class they use is in the playerInfo list.
/// When sceneLoaded is called, the players are spawned at a spawnpoint.
/// </summary>
public class PlayerManager : MonoBehaviour {
  /// <summary>
  /// Last leader recorded by isNewLeader; AssignPlayerClasses also resets it.
  /// </summary>
  public static PlayerData currentLeader = null;

  private int counter = 0;

  private static PlayerManager instance;
  public static PlayerManager Instance {
    get {
      return instance;
    }
  }

  public PartyData partyData;

  public List<PlayerClassData> playerClassDataList;

  private List<PlayerData> playerDataList;

  /// <summary>
  /// Last value given to SetGlobalInputAccess, returned by GetGlobalInputAccess.
  /// </summary>
  private static InputAccess InputAccess;

  public bool soloDebug = false;
  public bool spawnSameClass = false;
  public bool alreadySpawned = false;
  [Range(1, 4)]
  public int soloDebugSpawnCount = 2;

  public NewDialogueGraphInfo soloDeathDialogueGraph;
  public NewDialogueGraphInfo multiDeathDialogueGraph;
  public NewDialogueGraphInfo basicEndingDeathDialogueGraph;
  public NewDialogueGraphInfo advancedEndingDeathDialogueGraph;
  public NewDialogueGraphInfo dropOutDialogueGraph;  
  public List<NewDialogueGraphInfo> newLeaderDialogues = new List<NewDialogueGraphInfo>();

  public List<int> defaultPlayerClasses = new List<int>() { 0 };

  /// <summary>
  /// Slot of the pending drop-out request; -1 means no request.
  /// </summary>
  private int lastDropOutRequestSlot = -1;
  
  /// <summary>
  /// Gives 0 when no active player has a mouse, so MousePlayerSlot is -1 in that case. Otherwise it
  /// uses the first active player whose Rewired controllers include the mouse.
  /// </summary>
  public static int MousePlayerNumber {
    get {
      PlayerData mousePlayer = MousePlayer;
      return mousePlayer == null ? 0 : mousePlayer.playerNumber;
    }
  }
  public static int MousePlayerSlot { get { return MousePlayerNumber - 1; } }
  public static PlayerData MousePlayer {
    get {
      for (int i = 0; i < Players.Count; ++i) {
        PlayerData playerData = Players[i];
        if (playerData.player != null && playerData.player.controllers.hasMouse) {
          return playerData;
        }
      }
      return null;
    }
  }

  static bool IsPlayerActive (PlayerData playerData) {
    return playerData != null && playerData.playing;
  }
  public static List<PlayerData> Players {
    get {
      // Builds a new list of the playing slots on every call, in slot order. It returns null when
      // no manager exists.
      return Instance == null ? null : new List<PlayerData>(Instance.playerDataList.Where(IsPlayerActive));
    }
  }

  /// <summary>
  /// Cached list of active players who have stats and are not dead. It is rebuilt only when some
  /// slot's live state differs from its membership in the cache, so callers get the same list
  /// object between changes.
  /// </summary>
  static List<PlayerData> livePlayers = new List<PlayerData>();
  public static List<PlayerData> LivePlayers {
    get {
      bool needsRefresh = false;
      int liveCount = 0;
      for (int i = 0; i < instance.playerDataList.Count; i++) {
        PlayerData playerData = instance.playerDataList[i];
        bool isLive = IsPlayerActive(playerData) && playerData.stats != null && !playerData.stats.dead;
        if (isLive) {
          liveCount++;
        }
        if (isLive && !livePlayers.Contains(playerData)) {
          needsRefresh = true;
          break;
        }
        if (!isLive && livePlayers.Contains(playerData)) {
          needsRefresh = true;
          break;
        }
      }
      if (!needsRefresh && liveCount != livePlayers.Count) {
        needsRefresh = true;
      }
      if (needsRefresh) {
        livePlayers = new List<PlayerData>(Instance.playerDataList.Where((PlayerData p) => IsPlayerActive(p) && p.stats != null && !p.stats.dead));
      }
      return livePlayers;
    }
  }

  // This returns the number of players who are currently playing
  public static int PlayerCount {
    get {
      return Instance.playerDataList.Count(IsPlayerActive);
    } 
  }
  // This returns the total number of player slots
  public static int PlayerSlotCount {
    get {
      return Instance.playerDataList.Count;
    }
  }
  /// <summary>
  /// Returns null for an out-of-range index or for a slot that is not playing, so slot 3 in a
  /// two-player game gives null.
  /// </summary>
  public static PlayerData GetPlayerInSlot(int slot) {
    if (Instance != null && Instance.playerDataList != null && slot >= 0 && slot < Instance.playerDataList.Count && IsPlayerActive (Instance.playerDataList [slot])) {
      return Instance.playerDataList[slot];
    } else {
      return null;
    }
  }

  public static PlayerControls GetPlayerControlsInSlot(int slot) {
    PlayerData playerData = GetPlayerInSlot(slot);
    if (playerData != null && playerData.controls != null) {
      return playerData.controls;
    } else {
      return null;
    }
  }
  /// <summary>
  /// Unlike GetPlayerInSlot, returns the slot even when it is not playing, and does no range check.
  /// </summary>
  public static PlayerData GetRawPlayerInSlot(int slot) {
    return Instance.playerDataList[slot];
  }

  /// <summary>
  /// With no slot given, takes the first slot that is not playing: with slots 0 and 1 playing it
  /// picks slot 2 and sets playerNumber to 3. An explicit slot overwrites whatever is there. The
  /// data is bound to the Rewired player of the same index and marked playing, and -1 is returned
  /// when every slot is taken.
  /// </summary>
  public static int AddPlayerData(PlayerData pd, int slot = -1) {
    if (slot < 0) {
      slot = 0;
      for (; slot < Instance.playerDataList.Count && IsPlayerActive (Instance.playerDataList [slot]); slot++) {
        // pass
      }
    }
    if (slot < Instance.playerDataList.Count) {
      Instance.playerDataList[slot] = pd;
      pd.playerNumber = slot + 1;
      pd.player = ReInput.players.GetPlayer(slot);
      pd.playing = true;
      Debug.Log("Adding player in slot " + slot);
      return slot;
    } else {
      Debug.LogError("PlayerManager.AddPlayerData: trying to add a player when the game is already full");
      Debug.LogError("Player Count: " + PlayerCount);
      return -1;
    }
  }

  /// <summary>
  /// Replaces the list with four fresh slots, each bound to the Rewired player of its index. It
  /// does nothing before Awake has set the instance.
  /// </summary>
  public static void ClearPlayerData () {
    if(instance) {
      Debug.Log ("Clearing player data");
      instance.playerDataList = new List<PlayerData>();
      for (int i = 0; i < 4; ++i) {
        instance.playerDataList.Add (new PlayerData ());
        instance.playerDataList [i].player = ReInput.players.GetPlayer (i);
      }
    }
  }

  /// <summary>
  /// Dropping out is allowed only outside a GameSync session, with at least two players, and only
  /// for a slot that is playing.
  /// </summary>
  public static bool CanDropOut(int playerSlot) {
    return GameSync.instance == null && PlayerCount > 1 && GetPlayerInSlot (playerSlot) != null;
  }

  /// <summary>
  /// Stores the slot and opens the drop-out dialogue. The drop itself happens in DropPlayer, which
  /// checks the rules again because the party may change in between.
  /// </summary>
  public static void RequestDropOut(int playerSlot) {
    if (!CanDropOut (playerSlot)) {
      return;
    }
    Instance.lastDropOutRequestSlot = playerSlot;
    NewDialogueManager.InitializeDialogue (Instance.dropOutDialogueGraph, GetPlayerInSlot (playerSlot), jumpToEnd: true, source: Instance.gameObject);
  }

  void DropPlayer() {
    if (CanDropOut (lastDropOutRequestSlot)) {
      DropOutPlayer (GetPlayerInSlot (lastDropOutRequestSlot));
      lastDropOutRequestSlot = -1;
    }
  }

  /// <summary>
  /// The slot comes from playerNumber, and the call is refused when that slot does not hold this
  /// exact data. On success the character object is destroyed and stat panels for empty slots are
  /// hidden. A CheckNewLeader event is then queued so leadership is recomputed.
  /// </summary>
  public static void DropOutPlayer(PlayerData pd) {
    int slot = pd.playerNumber - 1;
    if (GetPlayerInSlot (slot) != pd) {
      Debug.LogError ("PlayerManager.DropOutPlayer: player not found");
    } else {
      pd.playing = false;
      Destroy (pd.controls.gameObject);
      pd.controls = null; // just in case Destroy doesn't do this immediate
      UIManager.Instance.HideUnusedCampStatPanels();
      UIManager.Instance.HideUnusedStatPanels();
      EventManager.AddEvent(new EventData(EventDataType.CheckNewLeader), -1);
    }
  }

  /// <summary>
  /// Linear search that returns the first entry for the class, or null when none matches.
  /// </summary>
  public static PlayerClassData GetClassData(PlayerClass playerClass) {
    foreach (PlayerClassData pcd in Instance.playerClassDataList) {
      if (pcd.playerClass == playerClass) {
        return pcd;
      }
    }
    return null;
  }

  /// <summary>
  /// Returns true only when a leader was recorded before and differs from the current one. The
  /// first call just records the leader and returns false. With no players it returns false and
  /// leaves the record unchanged.
  /// </summary>
  public static bool isNewLeader() {
    PlayerData currentLeaderTemp = PlayerManager.GetLeader();
    if (currentLeaderTemp == null) {
      return false;
    } else if (currentLeader == null) {
      currentLeader = currentLeaderTemp;
      return false;
    } else if (currentLeader == currentLeaderTemp) {
      return false;
    }
    currentLeader = currentLeaderTemp;
    return true;
  }

  // Leader of party refers to the player with the highest charisma, or the only player in solo.
  public static PlayerData GetLeader() {
    List<PlayerData> pds = Players;
    if (pds == null) {
      return null;
    } else if (pds.Count == 0) {
      return null;
    } else if (pds.Count == 1) {
      return pds[0];
    }
    // Ties keep the earlier slot because only a strictly higher TotalCharisma replaces the best.
    // With charisma 5, 7, 7, the second player leads.
    int highestScore = pds[0].stats.TotalCharisma;
    PlayerData highestScorer = pds[0];
    for (int i = 1; i < pds.Count; i++) {
      if (pds[i].stats.TotalCharisma > highestScore) {
        highestScorer = pds[i];
        highestScore = pds[i].stats.TotalCharisma;
      }
    }
    return highestScorer;
  }

  /// <summary>
  /// Takes a 1-based player number, so player 1 maps to slot 0. Returns false when that slot is
  /// empty or has no character.
  /// </summary>
  public static bool SetInputAccess(int playerNumber, InputAccess inputAccess) {
    PlayerControls controls = GetPlayerControlsInSlot(playerNumber - 1);
    if (controls != null) {
      controls.inputAccess = inputAccess;
      return true;
    }
    return false;
  }

  public static InputAccess GetGlobalInputAccess() {
    return InputAccess;
  }

  /// <summary>
  /// Applies to every active player that currently has a character, and stores the value for
  /// GetGlobalInputAccess.
  /// </summary>
  public static void SetGlobalInputAccess(InputAccess inputAccess) {
    for (int i = 0; i < Players.Count; ++i) {
      PlayerData pd = Players [i];
      if (pd.controls != null) {
        pd.controls.inputAccess = inputAccess;
      }
    }
    InputAccess = inputAccess;
  }

  /// <summary>
  /// Asks every interactable near each active player to refresh against that player's controls.
  /// </summary>
  public static void RefreshInteractables() {
    for(int i = 0; i < PlayerCount; ++i) {
      List<GameObject> interactables = Players[i].controls.interactables;
      for (int j = 0; j < interactables.Count; j++) {
        interactables [j].GetComponent<InteractableObject>().Refresh(Players [i].controls);
      }
    }
  }

  /// <summary>
  /// A second manager disables and destroys itself and returns early, so it never clears the first
  /// one's slots. Offline, the default classes are assigned, but every slot is then marked not
  /// playing, so nobody counts as joined until AddPlayerData runs again.
  /// </summary>
  void Awake() {
    if (instance == null) {
      instance = this;
    }
    if (instance != this) {
      enabled = false;
      Destroy(gameObject);
      return;
    }
    ClearPlayerData();
    if(GameSync.instance == null) {
      AssignPlayerClasses(defaultPlayerClasses);
      foreach(PlayerData pd in playerDataList) {
        pd.playing = false;
      }
    }
    counter++;
  }

  /// <summary>
  /// Offline, Init runs at once. In a GameSync session it waits for allPlayersSpawnedDelegate and
  /// then unsubscribes itself.
  /// </summary>
  void Start() {
    if (GameSync.instance == null) {
      Init();
    } else {
      GameSync.instance.allPlayersSpawnedDelegate += Init;
    }
  }

  /// <summary>
  /// Indices 4, 5 and 6 of playerClassDataList are tied to the three character meta flags, so the
  /// list needs at least seven entries. A flag above zero makes that class available.
  /// </summary>
  public void UpdateUnlockedClasses()
  {
    playerClassDataList [4].isAvailable = EventFlagManager.GetMetaFlag (MetaFlag.CHAR_SUNCULTIST.ToString ()) > 0;
    playerClassDataList [5].isAvailable = EventFlagManager.GetMetaFlag (MetaFlag.CHAR_SONGWEAVER.ToString ()) > 0;
    playerClassDataList [6].isAvailable = EventFlagManager.GetMetaFlag (MetaFlag.CHAR_SNOWDANCER.ToString ()) > 0;
  }

  public void Init () {
    Debug.Log("Number of Players: " + PlayerCount);
    
    CameraManager.ResetCameraTracking();

    if (GameSync.instance != null) {
      GameSync.instance.allPlayersSpawnedDelegate -= Init;
    }
    return;
  }

  /// <summary>
  /// In a GameSync session whose players are not all spawned, setup is deferred to
  /// postPlayersSpawnedDelegate and only the server spawns. Otherwise characters are spawned and
  /// set up right away. Long-term buffs are refreshed in both cases.
  /// </summary>
  public void OnLevelLoadComplete () {
    if (GameSync.instance != null && !GameSync.instance.allPlayersSpawned) {
      GameSync.instance.postPlayersSpawnedDelegate += OnLevelLoadedSetup;
      if (GameSync.IsServer ()) {
        SpawnCharacters ();
      }
    } else {
      SpawnCharacters ();
      OnLevelLoadedSetup ();
    }
    Instance.UpdateLongTermBuffs ();
  }
  public void OnLevelLoadedSetup () {
    CameraManager.ResetCameraTracking ();
    // Stat panels stay hidden in scenes whose name contains TitleScreen.
    if (!Application.loadedLevelName.Contains ("TitleScreen")) {
      UIManager.Instance.ShowStatPanels ();
    }

    foreach(PlayerData pd in PlayerManager.Players) {
      pd.ResetRecentTrait();
    }
    
    if (GameSync.instance != null) {
      CameraManager.ResetCameraMode ();
      // Unsubscribing makes the deferred setup run once per level load.
      GameSync.instance.postPlayersSpawnedDelegate -= OnLevelLoadedSetup;
    }
    // The familiar is spawned only outside camp.
    if(partyData.isFamiliarActive && !GameManager.IsInCamp)
      FamiliarManager.Instance.spawnFamiliar();

    UIManager.InitializeBuffIcons();
    return;
  }

  /// <summary>
  /// Clears all slots first, so earlier player data is replaced, then fills the slots in order with
  /// the class at each given index. spawnPos is the fallback that SpawnCharacters uses when the
  /// scene has no spawn point.
  /// </summary>
  public void AssignPlayerClasses(List<int> playerClassIndexes) {
    ClearPlayerData(); 
    for (int i = 0; i < playerClassIndexes.Count; ++i) {
      PlayerData playerData = new PlayerData ();
      AddPlayerData (playerData);
      playerData.AssignClassData (playerClassDataList [playerClassIndexes [i]]);

      switch (playerData.playerNumber) {
        case 1:
          playerData.spawnPos = new Vector2(-0.2f, 0.2f);
          break;
        case 2:
          playerData.spawnPos = new Vector2(0.2f, 0.2f);
          break;
        case 3:
          playerData.spawnPos = new Vector2(-0.2f, -0.2f);
          break;
        case 4:
          playerData.spawnPos = new Vector2(0.2f, -0.2f);
          break;
      }
    }

    Debug.Log("Player count: " + PlayerCount);
    if (PlayerCount == 1) { currentLeader = Players[0]; }
    else { currentLeader = GetLeader(); } // only using this in combat as of right now for initialization, but currentLeader should generally be updated outside of combat too
  }

  public void SpawnCharactersFromCheatMenu () {
    SpawnCharacters ();
  }
  void SpawnCharacters () {
    if (GameSync.instance != null && !GameSync.IsServer ()) {
      return;
    }

    Debug.Log ("<color=#FFFF00> <i>SPAWNING CHARACTERS!!! </i></color>");

    GameObject spawnPoint = null;

    // Get the location to spawn at
    GameObject[] spawnPoints = GameObject.FindGameObjectsWithTag ("SpawnPoint");

    // Prefers the tagged point named GameManager.spawnPointName, then one named SpawnPoint, then
    // the first tagged point; when names repeat, the last match wins. With no tagged points,
    // spawnPoint stays null.
    if (spawnPoints.Length > 0) {
      GameObject defaultSpawn = spawnPoints [0];
      for (int i = 0; i < spawnPoints.Length; i++) {
        if (spawnPoints [i].name == GameManager.spawnPointName) {
          spawnPoint = spawnPoints [i];
        }
        if (spawnPoints [i].name == "SpawnPoint") {
          defaultSpawn = spawnPoints [i];
        }
      }
      if (defaultSpawn == null) { Debug.Log ("Default spawn is null. This should never happen."); }
      if (spawnPoint == null) {
        Debug.Log ("Using default spawn");
        spawnPoint = defaultSpawn;
      }
      Debug.Log ("Spawn point name: " + spawnPoint.name);
    }

    // Spawn each character
    List<Vector3> offsetList = new List<Vector3> ();
    // Per-slot offsets around the spawn point: a spawn point at (3, 2) puts slot 2 at (2.5, 1.5).
    offsetList.Add (new Vector3 (-0.5f, 0.5f));
    offsetList.Add (new Vector3 (0.5f, 0.5f));
    offsetList.Add (new Vector3 (-0.5f, -0.5f));
    offsetList.Add (new Vector3 (0.5f, -0.5f));

    // Runs when no network client is active or this is the server. The server first publishes how
    // many players it has.
    if (!NetworkClient.active || GameSync.IsServer ()) {
      if (GameSync.IsServer ()) {
        GameSync.instance.NetworknumServerPlayers = PlayerManager.Players.Count;
      }

      for (int i = 0; i < playerDataList.Count; i++) {
        PlayerData pData = GetPlayerInSlot (i);
        if (pData != null) {
          Vector2 spawnOffset = pData.spawnPos;
          // Without a spawn point, the slot's spawnPos is used as an absolute position.
          if (spawnPoint != null) {
            spawnOffset = spawnPoint.transform.position + offsetList [i];
          }
          SpawnCharacterForSlot (i, spawnOffset);
        }
      }
    }

    alreadySpawned = true;
  }

  /// <summary>
  /// Tracking info is reset even when the slot already has a character, but no second character is
  /// created. Unity's null check on controls also treats a destroyed object as missing.
  /// </summary>
  public void SpawnCharacterForSlot (int slot, Vector2 spawnPosition) {
    PlayerData pData = GetPlayerInSlot (slot);
    if (pData == null) {
      return;
    }
    pData.trackingInfo.ResetInfo ();
    if (pData.controls != null && pData.controls.gameObject != null) {
      return;
    }
    GameObject player = Instantiate(pData.prefab);
    player.transform.parent = SceneParent.InstanceTransform;
    player.transform.position = spawnPosition;
    pData.controls = player.GetComponent<PlayerControls> ();
    pData.controls.Init (pData, false);
    // The character may or may not handle UpdateShadowColor.
    player.SendMessage ("UpdateShadowColor", SendMessageOptions.DontRequireReceiver);

    //SYNC - Spawn an instance for everyone else
    if (GameSync.IsServer()) {
      Debug.Log ("START SPAWN");
      // On the server the character is tagged with its slot and spawned on clients through the
      // matching player sync. Its stats are then sent in an RPC with the slot, as PlayerSaveData
      // JSON encoded in UTF-8 and compressed.
      player.GetComponent<NetworkPlayerManager> ().Networkslot = slot;
      GameSync.instance.playerSyncs.Find (x => x.playerSlot == slot).SpawnNewPlayerOnClients (player);
      Debug.Log ("SPAWNED A " + pData.playerClass);

      PlayerSaveData playerSave = new PlayerSaveData(pData);
      string mssave = JsonConvert.SerializeObject(playerSave);

      byte[] message = CompressionHelper.Compress(Encoding.UTF8.GetBytes(mssave));
      GameSync.instance.CallRpcSyncPlayerStats (message, slot);
    }

  }

  /****************************
  =============================
  *** LONG TERM BUFF CHECK  ***
  =============================
  *****************************/

	public void UpdateLongTermBuffs () {
    foreach (PlayerData pd in Players) {
      pd.UpdateLongTermBuffs ();
    }
	}


  /// <summary>
  /// Returns as soon as any active player is alive. Once all are dead, the boss bar is hidden,
  /// music is stopped and the current map location is completed before the mode decides what
  /// follows. Demo shows the end-of-demo panel after two seconds. endGameOnDeath locks input to
  /// menus and picks the ending dialogue by the advanced_ending flag. Otherwise a graveyard,
  /// multiplayer or solo death dialogue starts with the first active player as its subject.
  /// </summary>
  public static void CheckIsEveryoneIsDead () {
    foreach (PlayerData pd in Players)
      if (!pd.stats.dead)
        return;
		


    //When the party dies...
    //Get rid of the boss bar, so it won't be accessible later on
    UIManager.SetBossHealthBarVisible(false);
    MusicManager.StopAllMusic();
    //Tell the map that we finished this location (mostly for first time death, to unlock Clementine)
    if(WorldMapManager.instance) WorldMapManager.instance.CompleteCurrentLocation();

    if(GameManager.Mode == GameMode.Demo){
      UIManager.Instance.Invoke("ShowEndOfDemoPanel", 2f);
      return;
    }
		
    if(GameManager.Instance.endGameOnDeath) {//e.g., Ascension
      PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
      if(EventFlagManager.GetEventFlag("advanced_ending") >= 1) {
      NewDialogueManager.InitializeDialogue(Instance.advancedEndingDeathDialogueGraph, Players[0], false, Instance.gameObject);
      }
      else {
        NewDialogueManager.InitializeDialogue(Instance.basicEndingDeathDialogueGraph, Players[0], false, Instance.gameObject);
      }
      return; 
    }

    // Reset State :)
    if (GraveyardManager.Instance && GraveyardManager.Instance.gameObject != null) {
      NewDialogueManager.InitializeDialogue (GraveyardManager.Instance.diedInArenaDialogue, Players [0], false, GraveyardManager.Instance.gameObject);
    } else if (PlayerCount > 1) {
      // In a GameSync session only the server starts the dialogue.
      if(!GameSync.instance || GameSync.instance.isServer) {
        NewDialogueManager.InitializeDialogue (Instance.multiDeathDialogueGraph, Players [0], false, Instance.gameObject);
      }
    } else {
      NewDialogueManager.InitializeDialogue (Instance.soloDeathDialogueGraph, Players [0], false, Instance.gameObject);
    }
  }

  /// <summary>
  /// Restarts the delayed sequence.
  /// </summary>
  public void DeathPanelClosed () {
    StopCoroutine ("DelayedDeathPanelClosed");
    StartCoroutine ("DelayedDeathPanelClosed");
  }
  /// <summary>
  /// Fades out, waits 0.6 seconds and revives every character. It then sets night, clears the
  /// adventure map info and loads the camp level before fading back in.
  /// </summary>
  IEnumerator DelayedDeathPanelClosed () {
    UIManager.FadeOut ();
    yield return new WaitForSeconds (0.6f);
    Debug.Log ("Party died, loading last camp scene");
    MakeAllNotDead();
    CalendarLogic.timeOfDay = TimeOfDay.Night;
    WorldMapManager.adventureMapInfo = null;
    GameManager.LoadLevel (GameManager.campLevelToLoad, string.Empty);
    UIManager.FadeIn ();
  }

  void MakeAllNotDead() {
    foreach (PlayerData pd in Players) {
      if (pd.controls) {
        pd.controls.baseStats.Revive ();
      }
    }
    UIManager.HideRevivePanels ();
  }

  public void OnNetworkLoadedLevel () {
    Debug.Log (name + ": On network loaded level");
  }

  /// <summary>
  /// Only the registered instance clears the static, so a duplicate destroyed in Awake leaves it in
  /// place.
  /// </summary>
  void OnDestroy() {
    if (instance == this) {
      instance = null;
    }
  }
}

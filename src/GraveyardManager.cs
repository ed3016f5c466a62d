/*
 * Runs the graveyard hub scene: it admits joining players as wisps, swaps wisp bodies for revived
 * constellation heroes and back, tracks arena waves and the best score, and drives the title
 * panel, background music, the first-time intro and the trip to and from the dream village.
 * Control enters through Unity callbacks (Awake, Start, Update, trigger events), through
 * controller slot-join events and through public methods called by arena, dialogue and event code.
 * The single Instance, the per-slot arrays realPlayerSaveData and realPlayerPalettes, the
 * start-zone list and the arena wave counter are the state these paths share. LevelLoadComplete
 * must run before anyone can join, because it sets readyForPlayers.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GraveyardManager : MonoBehaviour
{

  const string levelName = "Graveyard";

  /// <summary>
  /// Cleared by LevelLoadComplete once the graveyard has finished loading.
  /// </summary>
  public static bool allowPausePanel = true;

  public Transform startPosition;

  [SerializeField]
  private PlayerClassData wispClassData;

  public GameObject reviveFXPrefab;

  /// <summary>
  /// Starts at 0 in OnArenaTriggered, and NewArenaWaveStarted raises it by one, so the first wave
  /// reads 1.
  /// </summary>
  public int CurrentArenaWave
  {
    get { return currentArenaWave; }
  }

  /// <summary>
  /// Ten waves make one iteration. Wave 10 gives floor(0.9) = 0, wave 11 gives 1, and wave 0,
  /// before any wave starts, gives floor(-0.1) = -1.
  /// </summary>
  public int ArenaIterationsCompleted
  {
    get
    {
      return Mathf.FloorToInt((CurrentArenaWave - 1) / 10f);
    }
  }

  public GameObject graveyardTitlePanel;
  public GameObject roaObject;
  public GameObject graveyardGroundObject;

  public NewDialogueGraphInfo[] roaScriptedDialogues;

  public MemorialStatueSprites memorialSprites;

  public GameObject heroStatuePrefab;

  public GameObject graveyardArenaPrefab;

  public NewDialogueGraphInfo diedInArenaDialogue;
  public NewDialogueGraphInfo enterDreamVillageDialogue;

  private int currentArenaWave;

  public GameObject ArenaPanel;
  public GameObject pressStartPanel;

  public Text currentArenaScoreText;
  public Text highestArenaScoreText;

  /// <summary>
  /// Indexed by player slot (playerNumber - 1), so it covers slots 0 to 3. ReviveHeroGhost fills
  /// it, and ReviveRealHeroes reads it to merge saved skills back in.
  /// </summary>
  public PlayerSaveData[] realPlayerSaveData = new PlayerSaveData[4];
  /// <summary>
  /// Filled in Start from every GraveyardTrigger in the scene. The arena methods hide and show them
  /// as a group, and unblockAllTriggers marks them joined.
  /// </summary>
  List<GraveyardTrigger> allActiveTriggers = new List<GraveyardTrigger>();
  /// <summary>
  /// Ground colliders under graveyardGroundObject. They are turned off while the arena runs and
  /// turned back on when it closes.
  /// </summary>
  List<Collider2D> allGroundColliders = new List<Collider2D>();
  public static GraveyardMenuTarget selectedMenuTarget;
  public NewDialogueGraphInfo roaGreetingFirst;
  public NewDialogueGraphInfo roaGreetingFirstOldFan;
  public GameObject[] graveyardObjsToActivate;
  public GameObject[] dreamVillageObjsToActivate;
  public GameObject dreamVillageTrigger;

  public static GraveyardManager Instance { get; private set; }

  public List<Constellation> Constellations { get; private set; }

  /// <summary>
  /// Runs on Instance, so a graveyard manager must be alive when this is called.
  /// </summary>
  public static Coroutine ShowNewConstellationAnimation(MetaFlag flag)
  {
    Debug.LogWarning("ShowNewConstellationAnimation " + flag);
    return Instance.StartCoroutine(Instance.NewConstellationAnimation(flag));
  }

  /// <summary>
  /// Finds the constellation whose metaFlag matches, pans the camera to its animator, and waits for
  /// the pan coroutine to end before lighting it. After 1.5 seconds it turns the light off again.
  /// An unknown flag logs an error and ends at once.
  /// </summary>
  IEnumerator NewConstellationAnimation(MetaFlag flag)
  {
    Constellation constellationStatue = Instance.Constellations.Find((c) => c.metaFlag == flag);
    if (constellationStatue == null)
    {
      Debug.LogError("Could not find statue for " + flag);

      yield break;
    }

    var trigger = constellationStatue.GetComponent<GraveyardTrigger>();
    var constellationTransform = trigger.constellationAnimator.transform;


    CameraManager.ResetCameraTracking();
    yield return CameraManager.Instance.StartCoroutine(
      CameraManager.Instance.CameraPanToPositionCoroutine(constellationTransform.position, false));

    trigger.LightAndShowSpawnAnimation();
    yield return new WaitForSeconds(1.5f);

    trigger.SetLit(false);
  }
  private bool titleMusicConfirmed;

  /// <summary>
  /// Swaps the interacting player's body for a ghost of the hero stored under
  /// constellationToRevive, in the same slot and at the same spot. It returns early with an error
  /// if the interactor has no PlayerControls.
  /// </summary>
  public void ReviveHeroGhost(GameObject interactor, MetaFlag constellationToRevive)
  {
    PlayerControls pc;
    if (interactor == null || (pc = interactor.GetComponent<PlayerControls>()) == null)
    {
      Debug.LogError("Could not retrieve PlayerControls.");
      return;
    }

    int playerSlot = pc.playerNumber - 1;

    Vector3 spawnPosition = pc.transform.position;
    // The raw slot data is changed in place. The old body is destroyed and controls cleared before
    // new class data is assigned, so SpawnCharacterForSlot builds a fresh body from this data.
    var playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);

    //Assign palette/playerdata
    GameObject.Destroy(pc.gameObject);
    playerData.controls = null;
    var constellation = SaveManager.Instance.msd.constellationData[constellationToRevive];
    playerData.AssignClassData(PlayerManager.Instance.playerClassDataList.Find(c => c.playerClass == constellation.playerClass), false);
    playerData.SetPalette(4);

    playerData.playerName = constellation.playerName;

    if (constellation.playerSaveData != null)
    {
      playerData.stats = constellation.playerSaveData.bsd;
    }

    playerData.playing = true;

    //Copy Traits
    playerData.traits.Clear();
    // Traits come from the meta-unlock constellation list and not from the save data. If no entry
    // matches, the player ends up with no traits.
    var cData = GameManager.Instance.GetComponent<EndGameManager>().metaUnlockData.constellations.Find((x) => x.flag == constellationToRevive);
    if (cData != null)
    {
      foreach (var trait in cData.traits)
      {
        playerData.traits.Add(new Trait(trait));
      }
    }

    //Clear skills
    playerData.skills = new List<BasicSkillInfo>(playerData.skills);
    foreach (var s in new List<BasicSkillInfo>(playerData.skills))
    {
      playerData.skills.Remove(s);
    }

    Debug.Log("Replacing hero for slot : " + playerSlot);
    PlayerManager.Instance.SpawnCharacterForSlot(playerSlot, spawnPosition);

    // Stores this constellation's palette and save data for the slot. ReviveRealHeroes reads them
    // back later.
    Instance.realPlayerPalettes[playerSlot] = constellation.colorPalette;
    Instance.realPlayerSaveData[playerSlot] = constellation.playerSaveData;

    UIManager.Instance.AssignInteractPanel();

    GameObject.Instantiate(reviveFXPrefab, spawnPosition, default(Quaternion));
  }

  /// <summary>
  /// Before the first wave, resets the wave count and hides the graveyard's ground colliders, this
  /// object's own box collider, Roa, every graveyard trigger and the dream-village trigger.
  /// OnArenaClosed undoes each step.
  /// </summary>
  public void OnArenaTriggered()
  {
    currentArenaWave = 0;

    foreach (var c in allGroundColliders)
    {
      c.enabled = false;
    }
    var bc = GetComponent<BoxCollider2D>();
    bc.enabled = false;
    roaObject.SetActive(false);

    foreach (var trigger in allActiveTriggers)
    {
      trigger.gameObject.SetActive(false);
    }

    dreamVillageTrigger.SetActive(false);
  }

  public void OnArenaClosed()
  {
    foreach (var c in allGroundColliders)
    {
      c.enabled = true;
    }
    var bc = GetComponent<BoxCollider2D>();
    bc.enabled = true;
    roaObject.SetActive(true);


    foreach (var trigger in allActiveTriggers)
    {
      trigger.gameObject.SetActive(true);
    }

    dreamVillageTrigger.SetActive(true);

  }
  public void SwitchBG(string newBG, float volume = 1.0f)
  {
    StartCoroutine(SwitchBGCoroutine(newBG, volume));
  }

  /// <summary>
  /// Stops all music, waits half a second, then starts the new background track and fades it to the
  /// given volume over 5 seconds.
  /// </summary>
  IEnumerator SwitchBGCoroutine(string newBG, float volume)
  {
    MusicManager.StopAllMusic();
    yield return new WaitForSeconds(0.5f);
    MusicManager.PlayBGSound(newBG);
    MusicManager.Instance.BGSounds.FadeToVolume(volume, 5.0f, false);
  }

  /// <summary>
  /// Restores every player from a ghost to their own class in the same slot and at the same
  /// position. Name, stats and traits are captured before the body is destroyed and written back
  /// afterward. Skills saved for the slot are merged in.
  /// </summary>
  public void ReviveRealHeroes()
  {
    SwitchBG("GraveyardArena", 0.5f);

    foreach (var playerData in PlayerManager.Players)
    {
      var pName = playerData.playerName;
      var stats = playerData.stats;
      var pTraits = new List<Trait>(playerData.traits);
      var playerPosition = playerData.controls.transform.position;

      GameObject.Destroy(playerData.controls.gameObject);

      playerData.controls = null;

      playerData.AssignClassData(playerData.playerClassData, false);

      var saveData = realPlayerSaveData[playerData.playerNumber - 1];
      if (saveData != null)
      {
        playerData.stats = saveData.bsd;

        // Each saved improved-skill id is matched against the class's upgrade list. Ids with no
        // match are skipped, and skills already present are not added twice.
        foreach (var imp in saveData.improvedSkills)
        {
          //Find info
          var impSkill = imp;
          var info = playerData.playerClassData.upgrades.Find((u) =>
            u.improvedSkillInfo != null && u.improvedSkillInfo.id == impSkill);
          if (info != null)
          {
            var skill = info.improvedSkillInfo;
            if (skill != null && !playerData.improvedSkills.Contains(skill))
            {
              playerData.improvedSkills.Add(skill);
            }
          }
        }

        // Works the same way as the improved-skill merge, but matches skill upgrades by name.
        foreach (var up in saveData.skillUpgrades)
        {
          //Find info
          var upSkill = up;
          var info = playerData.playerClassData.upgrades.Find((u) =>
            u.skillUpgradeInfo != null && u.skillUpgradeInfo.name == upSkill);
          if (info != null)
          {
            var skillUp = info.skillUpgradeInfo;
            if (skillUp != null && !playerData.skillUpgrades.Contains(skillUp))
            {
              playerData.skillUpgrades.Add(skillUp);
            }
          }
        }
      }

      // realPlayerPalettes is read with the same slot index as realPlayerSaveData.
      playerData.SetPalette(realPlayerPalettes[playerData.playerNumber - 1]);
      playerData.playerName = pName;
      playerData.stats = stats;
      playerData.traits = pTraits;

      PlayerManager.Instance.SpawnCharacterForSlot(playerData.playerNumber - 1, playerPosition);

      GameObject.Instantiate(reviveFXPrefab, playerPosition, default(Quaternion));
    }
  }

  /// <summary>
  /// Forwards the meta-data load to every GraveyardArena, moves the calendar on from night, and
  /// shows the dream-village trigger only when ASHUR_DEFEATED is above 0.
  /// </summary>
  public void OnMetaDataLoaded()
  {
    var arenas = UnityEngine.Object.FindObjectsOfType<GraveyardArena>();
    foreach (var a in arenas)
    {
      a.OnMetaDataLoaded();
    }

    if (CalendarLogic.timeOfDay == TimeOfDay.Night)
    {
      CalendarLogic.IncreaseTimeOfDay();
    }

    dreamVillageTrigger.SetActive(EventFlagManager.GetMetaFlag(MetaFlag.ASHUR_DEFEATED.ToString()) > 0);
  }

  /// <summary>
  /// Coroutine that rebuilds the graveyard for a fresh start. Each step is separated by a 0.1
  /// second wait. It destroys the PlayerHolder object, along with any hidden wisp placed there by
  /// ShowGameEndDialogue, clears player data and reinitialises controllers. After that it either
  /// fades the title in or, at end game, reloads meta data.
  /// </summary>
  public IEnumerator ResetGraveyard(bool isEndGame = false)
  {
    yield return new WaitForSeconds(0.1f);

    GraveyardArena.ResetMetaDataFlag();
    ConstellationPanel.EndGameMode = false;
    GameManager.Instance.endGameOnDeath = false;
    var holder = GameObject.Find("PlayerHolder");
    GameObject.Destroy(holder);
    PlayerManager.ClearPlayerData();
    yield return new WaitForSeconds(0.1f);

    ControllerManager.InitializeControllers();

    yield return new WaitForSeconds(0.1f);

    if (!isEndGame)
    {
      TitleFadeIn();
    }
    else
    {
      SaveManager.LoadMetaData();
    }


    yield return new WaitForSeconds(0.1f);

    OnMetaDataLoaded();

    // Reports the ResetGraveyard event as finished, so the event queued at the end of
    // ShowGameEndDialogue can complete.
    EventManager.OnNormalEventFinished(EventDataType.ResetGraveyard);

    LevelLoadComplete(isEndGame);

    PlayerManager.Instance.UpdateUnlockedClasses();

    // The join handler is attached here after LevelLoadComplete, which may attach it first when
    // isEndGame is true. The erase call runs in between.
    ControllerManager.EraseOnPlayerSlotJoined();
    ControllerManager.OnPlayerSlotJoined += OnPlayerSlotJoined;

  }


  /// <summary>
  /// Players standing inside this object's trigger collider. Only wisps are added, by
  /// OnTriggerEnter2D, and Update prunes destroyed entries.
  /// </summary>
  List<PlayerControls> playersInStartZone = new List<PlayerControls>();
  int[] realPlayerPalettes = new int[4];

  bool _allowJoin = false;

  /// <summary>
  /// The press-start panel is toggled only when the value changes, but
  /// ControllerManager.AllowNewPlayers is written on every call.
  /// </summary>
  void SetAllowJoin(bool allow)
  {
    if (_allowJoin != allow)
    {
      _allowJoin = allow;
      pressStartPanel.SetActive(_allowJoin);
    }


    ControllerManager.AllowNewPlayers = _allowJoin;
  }

  void Awake()
  {
    // Gathers every Constellation under the scene parent, including inactive ones, so later
    // lookups by flag can find hidden statues.
    Constellations = new List<Constellation>(SceneParent.InstanceTransform.GetComponentsInChildren<Constellation>());
    Instance = this;
    // Appends a random number from 1 to 99, which shows up in the Awake and join log lines.
    gameObject.name += Random.Range(1, 100);
    Debug.Log("Awake of " + gameObject.name);
  }

  bool readyForPlayers = false;

  /// <summary>
  /// Subscribes LevelLoadComplete to the game manager's load event, which is what later sets
  /// readyForPlayers.
  /// </summary>
  void Start()
  {

    GameManager.Instance.OnLevelLoadComplete += LevelLoadComplete;

    GameManager.lastLoadedLevel = "Gaveyard";// only used if game crashes


    if (ConstellationPanel.EndGameMode)
    {
      //In endgame, we've already loaded.  If we clear the players, they will join us late and we have
      //problems w/ lighting & other stuff (the inventory at least).
      TitleFadeOut();
    }
    else
    {
      //New Game, graveyard w/ no arena
      PlayerManager.ClearPlayerData();
      ControllerManager.InitializeControllers();
    }

    // Collected only once here, so triggers or ground colliders added after Start are not shown or
    // hidden by the arena methods.
    allActiveTriggers = new List<GraveyardTrigger>(FindObjectsOfType<GraveyardTrigger>());
    allGroundColliders = new List<Collider2D>(graveyardGroundObject.GetComponentsInChildren<Collider2D>());

    MiniMapLogic.HideMiniMap();

    // Removes the run's level scenes when the graveyard is reached through the end-game sequence.
    if (GameManager.Instance.endGameSequenceStarted)
    {//Unload it now so we can't see it, including players
      SceneManager.UnloadScene("MapGenPlayground");
      SceneManager.UnloadScene("HiddenMoonTemple");
    }
  }

  /// <summary>
  /// Detaches the join handler and blocks new players. Instance is cleared only if it still points
  /// to this object, so a newer manager is left in place.
  /// </summary>
  void OnDestroy()
  {
    ControllerManager.OnPlayerSlotJoined -= OnPlayerSlotJoined;
    ControllerManager.AllowNewPlayers = false;

    if (Instance == this)
    {
      Instance = null;
    }
  }

  /// <summary>
  /// Every frame it resets the last-loaded level name, drops destroyed start-zone entries and
  /// recomputes whether joining is allowed. Joining is allowed once loading is done and either a
  /// player stands in the start zone or no players exist yet.
  /// </summary>
  void Update()
  {
    GameManager.lastLoadedLevel = levelName;

    for (int i = 0; i < playersInStartZone.Count; i++)
    {
      if (playersInStartZone[i] == null || playersInStartZone[i].gameObject == null)
      {
        // Stepping i back after RemoveAt keeps the next entry, which has shifted into slot i, from
        // being skipped.
        playersInStartZone.RemoveAt(i);
        i--;
      }
    }

    SetAllowJoin(readyForPlayers && (playersInStartZone.Count > 0 || PlayerManager.PlayerCount == 0));

    //to stop players from opening minimap
    if (MiniMapLogic.instance)
    {
      MiniMapLogic.instance.menuDisabled = true;
      MiniMapLogic.HideMiniMap();
    }
  }

  /// <summary>
  /// Parameterless overload matching the OnLevelLoadComplete delegate. It always re-attaches the
  /// join handler.
  /// </summary>
  private void LevelLoadComplete()
  {
    LevelLoadComplete(true);
  }

  private void LevelLoadComplete(bool addCallback = true)
  {
    // Unsubscribes itself, so each subscription runs the load-complete work only once.
    GameManager.Instance.OnLevelLoadComplete -= LevelLoadComplete;

    UIManager.HideLoadingPanel();
    UIManager.Instance.CurrentPanel = null;

    if (addCallback)
    {
      ControllerManager.OnPlayerSlotJoined += OnPlayerSlotJoined;
    }

    ResourceLoader.Instance.LoadByBiome("graveyard");

    //follow roa
    CameraManager.ResetCameraTracking();

    //Player tracking is false here but needs to follow players because there aren't necessarily any moving targets.
    if (CameraManager.Instance.trackingTarget != null && CameraManager.Instance.trackingTarget.GetComponent<TrackingCameraTarget>() != null)
    {
      CameraManager.Instance.trackingTarget.GetComponent<TrackingCameraTarget>().trackPlayers = true;
    }

    allowPausePanel = false;

    // Allows SetAllowJoin in Update to open joining.
    readyForPlayers = true;
  }

  /// <summary>
  /// Marks every remaining graveyard trigger as joined and skips entries that have been destroyed.
  /// </summary>
  void unblockAllTriggers()
  {
    for (int i = 0; i < allActiveTriggers.Count; i++)
    {
      if (allActiveTriggers[i] != null)
      {
        allActiveTriggers[i].playerJoined = true;
      }
    }
  }

  /// <summary>
  /// Handles a controller claiming a slot. It acts only if that slot is not yet playing: the slot
  /// becomes a wisp, and the very first time it plays the intro sequence instead of spawning right
  /// away.
  /// </summary>
  void OnPlayerSlotJoined(int playerSlot)
  {
    // Detaches and returns if the graveyard manager is already gone.
    if (Instance == null)
    {//before this level is destroyed, as objects are destroyed
      ControllerManager.OnPlayerSlotJoined -= OnPlayerSlotJoined;
      return;
    }

    if (gameObject != null)
    {//before this level is unloaded, players are destroyed, we may still check input in Update()
      Debug.Log(gameObject.name + " joined: " + playerSlot);
    }
    var playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);

    if (!playerData.playing)
    {
      playerData.AssignClassData(wispClassData, false);
      playerData.playing = true;

      if (EventFlagManager.GetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString()) == 0)
      {
        //Don't want to appear again in non end game playthroughs
        EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
        ShowFirstTimeSequence();
        unblockAllTriggers();
      }
      else
      {

        unblockAllTriggers();

        // If no start position is assigned, one is created under this manager at local (1.73,
        // -3.2), so later spawns and teleports have a target.
        if (startPosition == null)
        {
          startPosition = new GameObject("StartPosition").transform;
          startPosition.SetParent(transform);
          startPosition.localPosition = new Vector3(1.73f, -3.2f);//irl position
        }

        PlayerManager.Instance.SpawnCharacterForSlot(playerSlot, startPosition.position);

        // Wisps in the graveyard move at a fixed base speed of 4500, which is set again on each
        // respawn here.
        playerData.stats.baseSpeed = 4500.0f;
        playerData.controls.playerNumber = playerSlot + 1;
        playerData.playerNumber = playerSlot + 1;

        UIManager.Instance.AssignInteractPanel();

        TitleFadeOut();
      }
    }
  }

  /// <summary>
  /// Reached from UpdateInput when a wisp cancels out in the start zone. It frees the slot,
  /// destroys its body and brings the title back once no players remain.
  /// </summary>
  void OnPlayerSlotLeft(int playerSlot)
  {
    Debug.Log("GraveyardManager left: " + playerSlot);

    var playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);

    playerData.playing = false;

    var c = playerData.controls;

    if (c)
    {
      GameObject.Destroy(c.gameObject);
      PlayerManager.GetRawPlayerInSlot(playerSlot).controls = null;
    }

    UIManager.Instance.AssignInteractPanel();

    if (PlayerManager.PlayerCount < 1)
    {
      TitleFadeIn();
    }
  }

  /// <summary>
  /// Hides every InteractPanel and plays the title FadeIn. Clearing the pending FadeOut trigger
  /// stops a queued fade-out from firing right after.
  /// </summary>
  void TitleFadeIn()
  {
    foreach (var p in FindObjectsOfType<InteractPanel>())
    {
      p.gameObject.SetActive(false);
    }

    Animator animator = graveyardTitlePanel.GetComponent<Animator>();
    if (animator)
    {
      animator.ResetTrigger("FadeOut");
      animator.SetTrigger("FadeIn");
    }

    MiniMapLogic.HideMiniMap();
  }

  /// <summary>
  /// The first call on each manager also fades out exploration music and starts the graveyard
  /// background at half volume. titleMusicConfirmed blocks later calls from restarting it.
  /// </summary>
  void TitleFadeOut()
  {
    Animator animator = graveyardTitlePanel.GetComponent<Animator>();
    if (animator)
    {
      animator.ResetTrigger("FadeIn");
      animator.SetTrigger("FadeOut");
    }

    MiniMapLogic.HideMiniMap();

    if (!titleMusicConfirmed)
    {
      titleMusicConfirmed = true;

      MusicManager.Instance.ExplorationMusic.FadeToVolume(0.0f, 2.0f, false);
      MusicManager.PlayBGSound(levelName);
      MusicManager.Instance.BGSounds.FadeToVolume(0.5f, 5.0f, false);
    }
  }

  /// <summary>
  /// Revives each player in place, then passes their collider to OnTriggerEnter2D, which turns any
  /// non-wisp back into a wisp or records a wisp in the start zone. PlayerManager.Players must all
  /// have live controls.
  /// </summary>
  public void TransformPlayersBackToWisp()
  {
    SwitchBG(levelName, 0.5f);
    foreach (var player in PlayerManager.Players)
    {
      player.controls.RevivedByPlayer(1, false);
      OnTriggerEnter2D(player.controls.GetComponent<Collider2D>());
    }

    UIManager.Instance.HideStatPanels();
  }

  /// <summary>
  /// Reached by name through the SendMessage events queued in ShowFirstTimeSequence, so the method
  /// name and step numbers must match those events. All steps act on slot 0.
  /// </summary>
  void OnShowFirstTimeSequenceStep(int stepNumber)
  {
    switch (stepNumber)
    {
      // Step 1 spawns a wisp, moves it onto Roa and hides its renderer, so the intro dialogue has
      // a speaker that cannot be seen.
      case 1:
        {
          int playerSlot = 0;
          var playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);

          playerData.AssignClassData(wispClassData, false);
          playerData.playing = true;

          PlayerManager.Instance.SpawnCharacterForSlot(playerSlot, startPosition.position);

          playerData.stats.baseSpeed = 4500.0f;
          playerData.controls.playerNumber = playerSlot + 1;
          playerData.playerNumber = playerSlot + 1;

          UIManager.Instance.AssignInteractPanel();

          playerData.controls.gameObject.transform.position = roaObject.transform.position;
          playerData.controls.GetComponent<Renderer>().enabled = false;
        }
        break;
      // Step 2 removes that hidden wisp after the dialogue and marks the slot as not playing.
      case 2:
        {
          int playerSlot = 0;
          var playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);
          playerData.playing = false;

          var c = playerData.controls;

          if (c)
          {
            GameObject.Destroy(c.gameObject);
            PlayerManager.GetRawPlayerInSlot(playerSlot).controls = null;
          }
        }
        break;
      // Step 3 respawns the wisp at the start position and sets the camera target to follow
      // players.
      case 3:
        {
          int playerSlot = 0;
          var playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);

          playerData.AssignClassData(wispClassData, false);
          playerData.playing = true;



          PlayerManager.Instance.SpawnCharacterForSlot(playerSlot, startPosition.position);

          playerData.stats.baseSpeed = 4500.0f;
          playerData.controls.playerNumber = playerSlot + 1;
          playerData.playerNumber = playerSlot + 1;

          UIManager.Instance.AssignInteractPanel();

          if (CameraManager.Instance.trackingTarget != null && CameraManager.Instance.trackingTarget.GetComponent<TrackingCameraTarget>() != null)
          {
            CameraManager.Instance.trackingTarget.GetComponent<TrackingCameraTarget>().trackPlayers = true;
          }
        }
        break;
    }
  }

  /// <summary>
  /// Fires for colliders entering this object's trigger and is also called directly by
  /// TransformPlayersBackToWisp. A wisp is only recorded as being in the start zone. Any other
  /// class is destroyed and respawned as a wisp in place, with palette 0 and the revive effect.
  /// </summary>
  void OnTriggerEnter2D(Collider2D character)
  {
    PlayerControls control = character.GetComponent<PlayerControls>();
    if (control == null)
      return;
    int playerSlot = control.playerNumber - 1;

    PlayerData playerData = PlayerManager.GetPlayerInSlot(playerSlot);

    Vector3 spawnPosition = control.transform.position;

    // The wisp is recognised by its class data asset name, not by comparing against wispClassData.
    if (playerData.playerClassData.name == "WispPlayer")
    {
      playersInStartZone.Add(control);
      return;
    }
    GameObject.Destroy(playerData.controls.gameObject);
    playerData.controls = null;
    playerData.AssignClassData(wispClassData, false);
    playerData.SetPalette(0);
    playerData.playing = true;

    PlayerManager.Instance.SpawnCharacterForSlot(playerSlot, spawnPosition);
    GameObject.Instantiate(reviveFXPrefab, spawnPosition, default(Quaternion));

    playerData.stats.baseSpeed = 4500.0f;

    UIManager.Instance.AssignInteractPanel();
  }

  void OnTriggerExit2D(Collider2D character)
  {
    PlayerControls control = character.GetComponent<PlayerControls>();
    if (control == null)
      return;
    playersInStartZone.Remove(control);
  }

  /// <summary>
  /// Called after the died-in-arena dialogue. It closes the arena, turns players back into wisps at
  /// the start position, saves a new best wave if one was reached, hides the wave panel and
  /// destroys every PatrolRoute under the scene parent.
  /// </summary>
  public void DiedInArenaDialogueShown()
  {
    var chunk = UnityEngine.Object.FindObjectOfType<ArenaChunkInfo>();
    if (chunk)
    {
      StartCoroutine(chunk.GraveyardCloseArena());
    }

    TransformPlayersBackToWisp();

    foreach (var player in PlayerManager.Players)
    {
      player.controls.transform.position = startPosition.position;
    }

    if (SaveManager.Instance.msd.highestArenaWaveScore < currentArenaWave)
    {
      SaveManager.Instance.msd.highestArenaWaveScore = currentArenaWave;
      SaveManager.SaveMetaData();
    }

    ArenaPanel.SetActive(false);

    var patrolRoutes = SceneParent.InstanceTransform.GetComponentsInChildren<PatrolRoute>();
    foreach (var pr in patrolRoutes)
    {
      GameObject.Destroy(pr.gameObject);
    }

  }

  /// <summary>
  /// After a cleared arena, players who have not yet beaten Ashur get the arena closed and the
  /// dream-village dialogue. Otherwise the endless arena starts.
  /// </summary>
  public void GraveyardArenaCleared()
  {
    var chunk = FindObjectOfType<ArenaChunkInfo>();
    if (chunk)
    {
      StartCoroutine(chunk.GraveyardArenaCleared());
    }

    AchievementManager.OnGraveyardArenaCleared(CurrentArenaWave);

    if (EventFlagManager.GetMetaFlag(MetaFlag.ASHUR_DEFEATED.ToString()) <= 0)
    {

      Instance.OnArenaClosed();
      NewDialogueManager.InitializeDialogue(enterDreamVillageDialogue, PlayerManager.GetLeader(), true, gameObject);
    }
    else
    {
      EndlessArenaManager.Instance.OnStartEndlessArena();
    }
  }

  /// <summary>
  /// Called at the start of each wave. The best-score text shows the current wave when it beats the
  /// saved best, for example saved 7 and wave 8 shows 8. The saved value changes only in
  /// DiedInArenaDialogueShown.
  /// </summary>
  public void NewArenaWaveStarted()
  {
    currentArenaWave++;

    currentArenaScoreText.text = "" + currentArenaWave;

    if (SaveManager.Instance.msd.highestArenaWaveScore < currentArenaWave)
    {
      highestArenaScoreText.text = currentArenaScoreText.text;
    }
    else
    {
      highestArenaScoreText.text = "" + SaveManager.Instance.msd.highestArenaWaveScore;
    }

    ArenaPanel.SetActive(true);
  }

  public enum GraveyardMenuTarget
  {
    NewGame,
    LoadGame,
    Online
  }

  public static bool detailPanelCanceledThisFrame = false;

  /// <summary>
  /// Called per player with a 1-based number. Cancel drops a wisp out only while it stands in the
  /// start zone, no detail panel is showing, input is fully open and no detail panel was cancelled
  /// this frame. The system menu opens options only outside the start zone.
  /// </summary>
  public void UpdateInput(int playerNumber)
  {
    int playerSlot = playerNumber - 1;
    var gameInput = GameManager.playerInput[playerSlot];

    if (gameInput.MenuInput.Cancel &&
      PlayerManager.GetGlobalInputAccess() == InputAccess.AllowAll &&
          !GraveyardCanvas.Instance.isShowingDetails &&
          !detailPanelCanceledThisFrame &&
          PlayerManager.GetRawPlayerInSlot(playerSlot).playerClassData == wispClassData
          && playersInStartZone.Contains(PlayerManager.GetPlayerControlsInSlot(playerSlot)))
    {
      if (PlayerManager.CanDropOut(playerSlot))
      {
        PlayerManager.DropOutPlayer(PlayerManager.GetRawPlayerInSlot(playerSlot));
      }
      ControllerManager.ClearControllersForPlayerSlot(playerSlot);

      OnPlayerSlotLeft(playerSlot);
    }
    else if (gameInput.SystemMenuPressed && !GraveyardCanvas.Instance.isShowingDetails
      && !detailPanelCanceledThisFrame
      && !playersInStartZone.Contains(PlayerManager.GetPlayerControlsInSlot(playerSlot)))//player shouldn't be in the start zone.
    {
      PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

      UIManager.ShowOptionsPanel();
    }

    // The flag is static, so the first UpdateInput call in a frame clears it for every later
    // player.
    detailPanelCanceledThisFrame = false;
  }

  /// <summary>
  /// Queues a camera pan to Roa and then picks Roa's line from the completed playthrough count and
  /// meta flags. One playthrough uses entry 0 and two use entry 1. Later runs use entry 2 once,
  /// when they open the Ashur arena, then entry 3 until Ashur is defeated, and entry 4 after that.
  /// roaScriptedDialogues therefore needs five entries.
  /// </summary>
  public void ShowGameEndDialogue()
  {
    //focus camera on roa
    EventManager.AddEvent(new EventData(EventDataType.CameraPanToPosition, EventEndTrigger.WaitForFinishEvent) { eventTarget = GraveyardManager.Instance.roaObject.transform });

    var tcpNum = SaveManager.Instance.msd.playthroughsCompleted;
    NewDialogueGraphInfo info = null;

    if (tcpNum == 1)
    {
      info = roaScriptedDialogues[0];
    }
    else if (tcpNum == 2)
    {
      info = roaScriptedDialogues[1];
    }
    else if (EventFlagManager.GetMetaFlag(MetaFlag.ASHUR_ARENA_OPEN.ToString()) == 0)
    {
      EventFlagManager.SetMetaFlag(MetaFlag.ASHUR_ARENA_OPEN.ToString(), 1);
      info = roaScriptedDialogues[2];
    }
    else if (EventFlagManager.GetMetaFlag(MetaFlag.ASHUR_DEFEATED.ToString()) == 0)
    {
      info = roaScriptedDialogues[3];
    }
    else
    {
      info = roaScriptedDialogues[4];
    }

    // While a game is playing, the player list is replaced by one placeholder bound to the system
    // input player. It then gets the hidden wisp from intro step 1 to answer the dialogue.
    if (GameSync.gameState == GameSync.GameState.PLAYING)
    {
      var placeholderPlayer = new PlayerData();
      PlayerManager.ClearPlayerData();
      PlayerManager.AddPlayerData(placeholderPlayer);
      PlayerManager.GetPlayerInSlot(0).player = ReInput.players.SystemPlayer;
      OnShowFirstTimeSequenceStep(1);
      // The hidden wisp that answers Roa is held with the run's hidden heroes, which the graveyard's reset takes away.
      PlayerManager.GetPlayerInSlot(0).controls.transform.parent = GameObject.Find("PlayerHolder").transform;
    }

    GameManager.Instance.endGameSequenceStarted = false;
    NewDialogueManager.InitializeDialogue(info, PlayerManager.GetLeader(), true, roaObject);

    // Queued last, so the graveyard reset runs after the dialogue.
    EventManager.AddEvent(new EventData(EventDataType.ResetGraveyard, EventEndTrigger.WaitForFinishEvent));


  }

  /// <summary>
  /// Builds the intro shown on the first join. From two playthroughs on, the snow biome and village
  /// constellations are revealed, plus the snow-dancer one if both the song-weaver and sun-cultist
  /// flags are above 0. Constellations unlocked at start are never included.
  /// </summary>
  private void ShowFirstTimeSequence()
  {
    List<MetaFlag> shownConstellations = new List<MetaFlag>();
    TitleFadeOut();

    if (SaveManager.Instance.msd.playthroughsCompleted >= 2)//Patch for first iteration since corn exists by default
    {
      shownConstellations.Add(MetaFlag.BIOME_SNOW);
      shownConstellations.Add(MetaFlag.HOME_SNOW_VILLAGE);

      //If both classes are unlocked, show the corn textures/constellation
      var mData = SaveManager.Instance.msd;
      if (mData.metaEventFlags.ContainsKey(MetaFlag.CHAR_SONGWEAVER.ToString()) && mData.metaEventFlags[MetaFlag.CHAR_SONGWEAVER.ToString()] > 0
      && mData.metaEventFlags.ContainsKey(MetaFlag.CHAR_SUNCULTIST.ToString()) && mData.metaEventFlags[MetaFlag.CHAR_SUNCULTIST.ToString()] > 0)
      {
        shownConstellations.Add(MetaFlag.CHAR_SNOWDANCER);
      }
    }

    List<ConstellationData> runConstellations = new List<ConstellationData>();
    var eManager = GameManager.Instance.GetComponent<EndGameManager>();

    for (int i = 0; i < eManager.metaUnlockData.staticConstellations.Count; i++)
    {
      if (eManager.metaUnlockData.staticConstellations[i].unlockedAtStart)
      {//starter class
        continue;
      }

      if (shownConstellations.Contains(eManager.metaUnlockData.staticConstellations[i].flag))
      {
        runConstellations.Add(eManager.metaUnlockData.staticConstellations[i]);
      }
    }

    // Each matching Constellation object and its GraveHeroStatue children are activated before the
    // end-game manager shows them.
    if (runConstellations.Count > 0)
    {
      //Sets all matching constellations and their statues active.
      foreach (var c in Constellations)
      {
        if (c != null && runConstellations.Find(x => x.flag == c.metaFlag) != null)
        {
          Debug.Log("Found constellation " + c.metaFlag.ToString());
          c.gameObject.SetActive(true);

          for (int i = 0; i < c.transform.childCount; i++)
          {
            if (c.transform.GetChild(i).GetComponent<GraveHeroStatue>())
            {
              c.transform.GetChild(i).GetComponent<GraveHeroStatue>().gameObject.SetActive(true);
            }
          }
        }
      }
      eManager.ShowNewStaticConstellations(runConstellations);
    }

    // Automatic unlocks run before the event flag manager is pointed at the meta flags and the
    // unlocked classes are refreshed.
    SaveManager.Instance.ManageAutomaticUnlocks();
    EventFlagManager.Instance.metaFlagDict = SaveManager.Instance.msd.metaEventFlags;
    PlayerManager.Instance.UpdateUnlockedClasses();


    // The queued order is: pan to Roa, step 1, then a dialogue started here that chooses its
    // greeting by whether any playthrough is complete. After that come step 2, a pan to the start
    // position and step 3.
    EventManager.AddEvent(new EventData(EventDataType.CameraPanToPosition, EventEndTrigger.WaitForFinishEvent) { eventTarget = roaObject.transform });
    EventManager.AddEvent(new EventData(EventDataType.SendMessage, EventEndTrigger.Immediate) { eventTarget = this.transform, stepNumber = 1, methodName = "OnShowFirstTimeSequenceStep" });

    if (SaveManager.Instance.msd.playthroughsCompleted > 0)
    {
      NewDialogueManager.InitializeDialogue(roaGreetingFirstOldFan, new PlayerData(), true, roaObject);
    }
    else
    {
      NewDialogueManager.InitializeDialogue(roaGreetingFirst, new PlayerData(), true, roaObject);
    }

    EventManager.AddEvent(new EventData(EventDataType.SendMessage, EventEndTrigger.Immediate) { eventTarget = this.transform, stepNumber = 2, methodName = "OnShowFirstTimeSequenceStep" });
    EventManager.AddEvent(new EventData(EventDataType.CameraPanToPosition, EventEndTrigger.WaitForFinishEvent) { eventTarget = startPosition });
    EventManager.AddEvent(new EventData(EventDataType.SendMessage, EventEndTrigger.Immediate) { eventTarget = this.transform, stepNumber = 3, methodName = "OnShowFirstTimeSequenceStep" });
  }

  /// <summary>
  /// Saves meta data, swaps the graveyard objects for the dream-village ones and skips null
  /// entries. It then moves every player onto the dream-village trigger and switches to the Dream
  /// background at full volume.
  /// </summary>
  public void TeleportToDreamVillage()
  {
    SaveManager.SaveMetaData();
    foreach (var go in graveyardObjsToActivate)
    {
      if (go != null)
      {
        go.SetActive(false);
      }
    }

    foreach (var go in dreamVillageObjsToActivate)
    {
      if (go != null)
      {
        go.SetActive(true);
      }
    }

    foreach (var player in PlayerManager.Players)
    {
      player.controls.transform.position = dreamVillageTrigger.transform.position;
    }
    GetComponent<BoxCollider2D>().enabled = false;//block entry back in until Ashur dies

    SwitchBG("Dream");
  }

  /// <summary>
  /// Reverses TeleportToDreamVillage. It restores the objects and trigger, turns players back into
  /// wisps at the start position, reopens this object's collider and returns to the graveyard
  /// background at full volume.
  /// </summary>
  public void TeleportBackFromDreamVillage()
  {

    //Graveyard setup...

    foreach (var go in graveyardObjsToActivate)
    {
      if (go != null)
      {
        go.SetActive(true);
      }
    }

    foreach (var go in dreamVillageObjsToActivate)
    {
      if (go != null)
      {
        go.SetActive(false);
      }
    }

    dreamVillageTrigger.SetActive(true);

    TransformPlayersBackToWisp();

    foreach (var player in PlayerManager.Players)
    {
      player.controls.transform.position = startPosition.position;
    }

    GetComponent<BoxCollider2D>().enabled = true;

    SwitchBG(levelName, 1.0f);
  }
}

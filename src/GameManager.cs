/*
 * Persistent singleton that starts the game's global systems and then runs the flow between
 * scenes. Awake claims the static instance, survives scene loads and builds the menu controllers.
 * Start activates managers, spawns the input manager and canvas, applies mode unlocks and starts
 * WaitUntilLevelLoaded for the scene already open. LoadLevel sets the shared static load state and
 * restarts that coroutine, which unloads the old scene and adds the new one additively; when a
 * GameSync object exists it wraps the load in sync barriers. Each frame Update copies Rewired
 * input into the static playerInput slots, LateUpdate clears flagged slots, and OnGUI draws a
 * debug cheat window outside Release mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Network;
using DeltaDNA;
using PrefabEvolution;
using I2.Loc;

public class GameManager : MonoBehaviour
{
    public string currentLanguage = "English";
    /// <summary>
    /// Base name of the binary save that DeleteGameData removes; with the default value it targets
    /// Application.dataPath + "/SaveData/GameSave.bin".
    /// </summary>
    public string saveFileName = "GameSave";
    public GameVersion gameVersion;
    /// <summary>
    /// Ending played by the cheat window's End Game button; BeginEndSequence overwrites it with
    /// whichever ending actually starts.
    /// </summary>
    public EndingType ending = EndingType.BasicFail;
    /// <summary>
    /// PauseAI invokes the first and ResumeAI the second, each before the tagged objects' behaviour
    /// graphs are paused or restarted; both fields use the PauseAIEvent delegate type.
    /// </summary>
    public GameManager.PauseAIEvent pauseAIEvent;
    public GameManager.PauseAIEvent unPauseAIEvent;
    /// <summary>
    /// One-shot request: UpdateInput forces MenuInput.Confirm on every occupied slot for a single
    /// frame and then clears the flag.
    /// </summary>
    public bool triggerAllPlayerConfirm;
    /// <summary>
    /// canvasPrefab is instantiated once in Start, and only if no canvas instance exists yet.
    /// </summary>
    public GameObject canvasPrefab;
    public GameObject cookingManagerInstance;
    public GameObject playerManagerInstance;
    private GameObject canvasInstance;

    /// <summary>
    /// Prefab instantiated in Start; ReplaceInputManager later destroys that instance and
    /// instantiates inputManagerNativeInput in its place.
    /// </summary>
    public GameObject inputManager;
    private GameObject inputManagerInstance;
    public GameObject inputManagerNativeInput;

    private static GameManager instance;

    public static bool useHitFreeze = true;
    /// <summary>
    /// Per-slot input snapshot for four slots. UpdateInput rewrites it every frame for slots that
    /// have a Rewired player, and LateUpdate resets a slot to a default PlayerInput when the
    /// matching mustFlushInput entry is set.
    /// </summary>
    public static PlayerInput[] playerInput = new PlayerInput[4];

    /// <summary>
    /// Set an entry to true to make LateUpdate wipe that slot's input at the end of the frame;
    /// LateUpdate then clears the flag.
    /// </summary>
    public static bool[] mustFlushInput = new bool[4];
    /// <summary>
    /// Reset_Internal sets this back to zero.
    /// </summary>
    public static int timesCamped = 0;

    /// <summary>
    /// Static copy of the inspector field mode, refreshed in Awake and again in InitGameMode, so
    /// static code such as OnLevelWasLoaded can read it.
    /// </summary>
    public static GameMode Mode = GameMode.Release;
    public string startingLanguage = "English";

    public GameMode mode;
    /// <summary>
    /// In this class only SetUpFinalDayEvents sets this.
    /// </summary>
    public bool endGameOnDeath = false;

    public bool endGameSequenceStarted = false;
    [HideInInspector]
    public bool hasGameStarted = false;
    /// <summary>
    /// BeginEndSequence sets this when a GameSync object exists.
    /// </summary>
    public bool isOnlineGameOver = false;

    //Cheats
    public bool cheatsEnabled = false;

    /// <summary>
    /// Switches OnGUI from the cheat window to the dialogue selector. It is only read while
    /// cheatsEnabled is true, which the backquote key toggles in Update.
    /// </summary>
    public bool dialoguesEnabled;

    /// <summary>
    /// Cutscene name sets that BeginEndSequence hands to CutscenePlayer; the FR set is used when
    /// the current language code is fr-CA.
    /// </summary>
    public FinalCutscenes finalCutscenes;
    public FinalCutscenes finalCutscenesFR;



    /// <summary>
    /// Created in Awake: one controller for the system player and one per player slot, both updated
    /// by UpdateInput.
    /// </summary>
    private static MenuController systemMenuController;
    private static List<MenuController> playerMenuControllers = new List<MenuController>();
    private MouseManager mouseManager;
    /// <summary>
    /// Mirrors the cheat toggle; the value is pushed into every player's stats only on the frame
    /// the toggle changes.
    /// </summary>
    public static bool playersAreInvincible = false;
    /// <summary>
    /// levelToLoad names the scene WaitUntilLevelLoaded will load. LoadLevel and RemoteLoadLevel
    /// set it; the reset path sets it to LoadingScreen, and LoadTitleScreen then clears it when
    /// offline.
    /// </summary>
    [HideInInspector]
    public static string levelToLoad = string.Empty;
    /// <summary>
    /// Name of the scene currently loaded, updated after each load and by OnLevelWasLoaded.
    /// IsInCamp and IsInVillage match substrings of it, and Reset_Internal empties it.
    /// </summary>
    public static string lastLoadedLevel = string.Empty;
    public static string campLevelToLoad = string.Empty;
    /// <summary>
    /// Spawn point name that LoadLevel records alongside the target scene; it is empty when the
    /// caller gives none.
    /// </summary>
    public static string spawnPointName = string.Empty;
    private Rect cheatWindowRect = new Rect(20f, 20f, 120f, 50f);
    /// <summary>
    /// enemyGameObjectList holds parentless enemy prefabs. OnGUI fills it lazily the first time the
    /// cheat window draws with an empty list, and SpawnEnemy indexes into it.
    /// </summary>
    [HideInInspector]
    public List<GameObject> enemyGameObjectList = new List<GameObject>();
    [HideInInspector]
    public int enemySpawnIndex;

    private bool showLevelsToLoad;
    private bool showCookingMenu;
    private bool cheatsShowPlayerOptions;
    /// <summary>
    /// Cheat-menu state: a player count kept in 1..4, a class index per slot, and the adventure
    /// seed text that ParseAdventureSeed reads.
    /// </summary>
    private int numberOfPlayers = 1;
    private int[] playerPrefabSelections = new int[4];
    private string cheatsAdventureSeed = "0";

    /// <summary>
    /// LoadLevel sets this to refuse overlapping loads. WaitUntilLevelLoaded keeps waiting while it
    /// is true, so a load only finishes once it is cleared. RemoteLoadLevel waits for it to become
    /// true.
    /// </summary>
    public static bool LevelIsLoading = false;
    /// <summary>
    /// Sync barrier flag: set before a GameSync operation and polled by WaitUntilLevelLoaded;
    /// postLoadSyncDelegate clears it after the post-load barrier.
    /// </summary>
    public static bool waitingForSync = false;
    /// <summary>
    /// True when the current scene was opened without LoadLevel (set in Awake). In that case
    /// WaitUntilLevelLoaded skips the unload and the additive load and treats the open scene as
    /// loaded. LoadLevel sets it to false.
    /// </summary>
    public static bool loadingSceneDirectly = true;

    /// <summary>
    /// Raised as the last step of WaitUntilLevelLoaded, after saving, scene activation and minimap
    /// setup.
    /// </summary>
    public event Action OnLevelLoadComplete;

    /// <summary>
    /// The additive load in progress; the wait loop in WaitUntilLevelLoaded treats null as
    /// finished.
    /// </summary>
    private AsyncOperation loadOp;
    public static bool pausedai = false;


    /// <summary>
    /// UpdateInput consumes this: when true, the system menu confirm is suppressed for that frame
    /// and the flag resets.
    /// </summary>
    public bool IgnoreSystemInputThisFrame { get; set; }

    public static GameManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Looked up with GetComponent on every access, so it is null if the component is not on this
    /// object.
    /// </summary>
    public EndGameManager EndGameManager
    {
        get
        {
            return GetComponent<EndGameManager>();
        }
    }

    /// <summary>
    /// Substring test on lastLoadedLevel: a scene named, for example, MountainCamp counts. After
    /// Reset_Internal empties the name, the result is false.
    /// </summary>
    public static bool IsInCamp
    {
        get
        {
            return lastLoadedLevel.Contains("Camp");
        }
    }

    /// <summary>
    /// Same substring test as IsInCamp; DesertVillage, JungleVillage and RiverVillage all match.
    /// </summary>
    public static bool IsInVillage
    {
        get
        {
            return lastLoadedLevel.Contains("Village");
        }
    }

    /// <summary>
    /// Needs Awake to have created systemMenuController; before that the static field is null.
    /// </summary>
    public static MenuInput GetSystemMenuInput()
    {
        return systemMenuController.MenuInput;
    }

    /// <summary>
    /// playerSlot indexes the four-slot playerInput array, so valid values are 0 to 3.
    /// </summary>
    public static MenuInput GetPlayerSlotMenuInput(int playerSlot)
    {
        return playerInput[playerSlot].MenuInput;
    }

    /// <summary>
    /// Sets both the menu confirm and the raw confirm press for the slot. For an occupied slot the
    /// next UpdateInput overwrites both from the device, so the forced press lasts only until then.
    /// </summary>
    public static void ForceMenuConfirmForPlayerSlot(int playerSlot)
    {
        Debug.Log("Forcing menu confirm for playerSlot " + playerSlot);
        playerInput[playerSlot].MenuInput.Confirm = true;
        playerInput[playerSlot].ConfirmPressed = true;
    }

    /// <summary>
    /// Singleton guard: the first GameManager to wake becomes the instance. Each later one destroys
    /// its own GameObject and returns, so only the first one's setup below runs.
    /// </summary>
    void Awake()
    {
        if (GameManager.instance == null)
        {
            GameManager.instance = this;
        }

        if (GameManager.instance != this)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }

        Debug.Log("Moon Hunters version " + this.gameVersion.versionNumber);

        // Appends a random number from 0 to 99, since the int overload of Random.Range excludes
        // its upper bound; for example GameManager could become GameManager42.
        name += UnityEngine.Random.Range(0, 100);

        // Marks the open scene as loaded without LoadLevel, so the first WaitUntilLevelLoaded run
        // from Start neither unloads nor reloads it.
        loadingSceneDirectly = true;

        // Keeps this object alive across scene loads; on a reset, LoadTitleScreen is the path that
        // destroys it.
        DontDestroyOnLoad(this);

        ControllerManager.Init();

        mouseManager = gameObject.AddComponent<MouseManager>();

        SettingsManager.instance = GetComponentInChildren<SettingsManager>();

        // One system controller plus four slot controllers, matching the four playerInput slots
        // that UpdateInput indexes.
        systemMenuController = new MenuController();
        for (int i = 0; i < 4; i++)
        {
            playerMenuControllers.Add(new MenuController());
        }

        // Seeds lastLoadedLevel with the scene open at start-up.
        lastLoadedLevel = UnityEngine.Application.loadedLevelName;

        // Order matters: DefaultSettingsCheck may wipe all PlayerPrefs, so VersionCheck writes the
        // version afterwards and the version survives the wipe.
        DefaultSettingsCheck();
        VersionCheck();

        Mode = this.mode;

        Debug.Log("Running game mode: " + Mode);
    }

    /// <summary>
    /// Runs as a coroutine after Awake. Managers and the input manager come up first and settings
    /// load; then it waits half a second before building the canvas and applying mode unlocks. The
    /// loading panel appears for any start scene other than Graveyard or TitleScreen.
    /// WaitUntilLevelLoaded starts while loadingSceneDirectly is still true.
    /// </summary>
    private IEnumerator Start()
    {
        cookingManagerInstance.SetActive(true);
        playerManagerInstance.SetActive(true);

        inputManagerInstance = Instantiate(this.inputManager) as GameObject;

        SettingsManager.Load();

        //Wait for some time for rewired to init properly
        yield return new WaitForSeconds(0.5f);

        if (canvasInstance == null)
        {
            if (this.canvasPrefab != null)
            {
                canvasInstance = Instantiate(this.canvasPrefab);
            }
        }

        InitGameMode();

        if (UnityEngine.Application.loadedLevelName != "Graveyard" && UnityEngine.Application.loadedLevelName != "TitleScreen")
        {
            UIManager.ShowLoadingPanel();
        }

        // WaitUntilLevelLoaded runs up to its first wait; the two calls below then run in the same
        // frame, before the level-finishing steps.
        StartCoroutine(WaitUntilLevelLoaded());
        PlayerManager.Instance.UpdateUnlockedClasses();
        ControllerManager.InitializeControllers(-1);
    }

    private void VersionCheck()
    {
        // Rewritten on every launch with the version from gameVersion.
        PlayerPrefs.SetString("versionNumber", this.gameVersion.versionNumber);
    }

    private void DefaultSettingsCheck()
    {
        // GetInt returns 0 for a missing key. So on a first launch (0), or with any other stored
        // marker, every PlayerPrefs key is wiped and 2 is stored, and later launches skip the
        // wipe.
        if (PlayerPrefs.GetInt("DefaultSettingsTriggered") != 2)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("DefaultSettingsTriggered", 2);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Applies meta unlock flags for the inspector mode without counting them as playthrough
    /// unlocks. Development sets every listed flag to 1, and Demo sets an explicit 1 or 0 for each.
    /// Release only sets three villages and three biomes to 1 and leaves other flags at whatever
    /// value they already have.
    /// </summary>
    private void InitGameMode()
    {
        Mode = this.mode;

        switch (Mode)
        {
            case GameMode.Development:
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.CHAR_SUNCULTIST.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.CHAR_SONGWEAVER.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.CHAR_SNOWDANCER.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_DESERT.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_FOREST.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_MOUNTAIN.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_RIVER.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_SNOW.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_DESERT_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_FOREST_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_MOUNTAIN_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_RIVER_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_SNOW_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_DRUID.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_RITUALIST.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_SONGWEAVER.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_SPELLBLADE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_SUNCULTIST.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_WITCH.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_SNOWDANCER.ToString(), 1);
                break;

            case GameMode.Demo:
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.CHAR_SUNCULTIST.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.CHAR_SONGWEAVER.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.CHAR_SNOWDANCER.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_DESERT.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_FOREST.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_MOUNTAIN.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_RIVER.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_SNOW.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_DESERT_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_FOREST_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_MOUNTAIN_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_RIVER_VILLAGE.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_SNOW_VILLAGE.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_DRUID.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_RITUALIST.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_SONGWEAVER.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_SPELLBLADE.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_SUNCULTIST.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_WITCH.ToString(), 0);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.PALETTE_SNOWDANCER.ToString(), 0);

                break;

            case GameMode.Release:
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_DESERT_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_FOREST_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.HOME_MOUNTAIN_VILLAGE.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_DESERT.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_FOREST.ToString(), 1);
                EventFlagManager.SetMetaFlagNoPlaythroughUnlock(MetaFlag.BIOME_MOUNTAIN.ToString(), 1);
                break;
        }
    }

    /// <summary>
    /// Coroutine that swaps the input manager. It waits for three frame ends before and after
    /// destroying the given object and the current input manager, so both are gone before the reset
    /// runs. Then it instantiates inputManagerNativeInput.
    /// </summary>
    public IEnumerator ReplaceInputManager(GameObject oldRewired)
    {

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Destroy(oldRewired);
        Destroy(inputManagerInstance);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        levelToLoad = "Graveyard";
        Reset();

        inputManagerInstance = Instantiate(inputManagerNativeInput);

    }

    /// <summary>
    /// Loads the resources for the biome of the current adventure map, then loads the given scene
    /// </summary>
    /// <param name="_sceneName">Scene name</param>
    public static void LoadSceneFromWorldMap(string _sceneName)
    {
        // Without adventure map info the biome resource load is skipped, and the scene still
        // loads.
        if (WorldMapManager.adventureMapInfo != null)
        {
            ResourceLoader.Instance.LoadByBiome(WorldMapManager.adventureMapInfo.chunkThemeTag);
        }

        LoadLevel(_sceneName);
    }

    /// <summary>
    /// Immediate-mode GUI, which Unity can call several times per frame. In debug, two buttons save
    /// the game and load slot 1. The cheat window appears only when cheatsEnabled is on and the
    /// inspector mode is not Release. Both windows use id 0, and only one of them is drawn per
    /// call.
    /// </summary>
    private void OnGUI()
    {
        if (Util.Debug)
        {
            if (GUILayout.Button("SaveGameData"))
            {
                SaveManager.SaveGameData();
            }
            if (GUILayout.Button("LoadGameData"))
            {
                SaveManager.LoadGameData(1);
            }
        }

        if (instance.cheatsEnabled && this.mode != GameMode.Release)
        {
            // Enemy prefabs are loaded from Resources whenever the list is empty; only objects
            // without a parent are kept.
            if (instance.enemyGameObjectList == null || instance.enemyGameObjectList.Count == 0)
            {
                GameObject[] gameObjectArray = Resources.LoadAll<GameObject>("ProcGenPrefabs/Enemies");

                foreach (GameObject o in gameObjectArray)
                {
                    if (o.transform.parent == null)
                    {
                        enemyGameObjectList.Add(o);
                    }
                }
            }

            if (!instance.dialoguesEnabled)
            {
                GUILayout.Window(0, cheatWindowRect, CheatWindow, "CHEATS!!", GUILayout.Width(300f));
            } else
            {
                GUILayout.Window(0, cheatWindowRect, CheatWindowDialogueSelector, "Dialogue Selector", GUILayout.Width(1500f));
            }
        }
    }

    /// <summary>
    /// Index of the selected 100-entry page of dialogue paths, or -1 before any page is chosen.
    /// lastDialogueShown holds the short name of the last dialogue launched from the selector.
    /// </summary>
    private int cheatSelectedDialoguePortion = -1;
    private string lastDialogueShown = String.Empty;

    /// <summary>
    /// Draws page buttons over ResourceLoader's dialogue path list, then one button per dialogue on
    /// the selected page. With 250 paths the pages are labelled 0 - 100, 100 - 200 and 200 - 300
    /// (indexes 0 to 2), and each label's upper number is exclusive. Buttons wrap to a new row
    /// after every fifth.
    /// </summary>
    private void CheatWindowDialogueSelector(int windowID)
    {
        // Back returns to the cheat window; Hide closes both windows.
        if (GUILayout.Button("Back to Cheats"))
        {
            instance.cheatsEnabled = true;
            instance.dialoguesEnabled = false;
        }

        if (GUILayout.Button("Hide"))
        {
            instance.cheatsEnabled = false;
            instance.dialoguesEnabled = false;
        }

        //dialogue index selector

        GUILayout.BeginVertical("box");
        var i = 0;
        var increment = 100;
        var indexBtnIndex = 0;
        GUILayout.BeginHorizontal();
        int charCount = 0;
        while (i < ResourceLoader.Instance.dialogueList.resourcePaths.Count)
        {
            if (GUILayout.Button((i) + " - " + (i+increment)))
            {
                cheatSelectedDialoguePortion = indexBtnIndex;
            }

            i += increment;
            indexBtnIndex++;
            charCount++;


            // charCount > 4 closes a row after five buttons and opens the next one.
            if (charCount > 4)
            {
                charCount = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Last Dialogue Shown:");
        GUILayout.Label(lastDialogueShown);
        GUILayout.EndHorizontal();

        //dialogue triggering
        GUILayout.BeginVertical("box");
        GUILayout.BeginHorizontal();
        if (cheatSelectedDialoguePortion >= 0)
        {
            // Page p covers path indexes p*100 to p*100+99, so page 2 is 200 to 299. Indexes past
            // the end of the list throw inside the try and are skipped, so the last page shows
            // only the remaining entries.
            var x = cheatSelectedDialoguePortion * increment;
            charCount = 0;
            for (int j = x; j < x + increment; j++)
            {
                try
                {
                    // The button label is the last '/'-separated segment of the resource path; for
                    // example Dialogues/Camp/Intro shows as Intro.
                    var splits = ResourceLoader.Instance.dialogueList.resourcePaths[j].Split(new char[] {'/'});
                    var nameString = splits[splits.Length - 1];

                    if (GUILayout.Button(nameString))
                    {
                        CheatLaunchDialogue(j);
                    }
                } catch (Exception)
                {

                }

                charCount++;
                
                if (charCount > 4)
                {
                    charCount = 0;
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
            }            
        }

        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Loads the dialogue graph at that path. If it exists, the method records its short name and
    /// starts it with the party leader; a path that fails to load does nothing.
    /// </summary>
    private void CheatLaunchDialogue(int index)
    {
        var d = Resources.Load<NewDialogueGraphInfo>(ResourceLoader.Instance.dialogueList.resourcePaths[index]);
        if (d)
        {
            var splits = ResourceLoader.Instance.dialogueList.resourcePaths[index].Split(new char[] { '/' });
            lastDialogueShown = splits[splits.Length - 1];
            NewDialogueManager.InitializeDialogueInternal(d, PlayerManager.GetLeader(), true);
        }
    }

    /// <summary>
    /// Main cheat window. Each button acts on the frame it is clicked, and the fields are redrawn
    /// from current values on every call.
    /// </summary>
    private void CheatWindow(int windowID)
    {
        if (GUILayout.Button("Hide Cheats"))
        {
            instance.cheatsEnabled = false;
        }
        if (GUILayout.Button("Dialogue Selector"))
        {
            instance.dialoguesEnabled = true;
        }

        GUILayout.BeginVertical("box");

        // Full reset: Reset_Internal followed by LoadTitleScreen.
        if (GUILayout.Button("RESET GAME"))
        {
            Reset();
        }

        // Deleting all prefs also removes DefaultSettingsTriggered, so the next launch's
        // DefaultSettingsCheck wipes prefs again and stores the marker anew.
        if (GUILayout.Button("RESET PLAYER PREFS"))
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("ShowHUD"))
        {
            UIManager.Instance.SetStatPanelVisibility(true);
        }
        if (GUILayout.Button("HideHUD"))
        {
            UIManager.Instance.SetStatPanelVisibility(false);
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("SetupCursors"))
        {
            WorldMapManager.instance.SetupCursors();
        }
        if (GUILayout.Button("ShowCursor"))
        {
            WorldMapManager.instance.SetCursorsVisibility(true);
        }
        if (GUILayout.Button("HideCursor"))
        {
            WorldMapManager.instance.SetCursorsVisibility(false);
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Load Game Slot:");
        // Each of slots 1 to 5 resets the game first and then loads that save slot.
        if (GUILayout.Button("1"))
        {
            this.Reset();
            SaveManager.LoadGameData(1);
        }
        if (GUILayout.Button("2"))
        {
            this.Reset();
            SaveManager.LoadGameData(2);
        }
        if (GUILayout.Button("3"))
        {
            this.Reset();
            SaveManager.LoadGameData(3);
        }
        if (GUILayout.Button("4"))
        {
            this.Reset();
            SaveManager.LoadGameData(4);
        }
        if (GUILayout.Button("5"))
        {
            this.Reset();
            SaveManager.LoadGameData(5);
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("World Map Seed: ");
        if (WorldMapManager.instance != null)
        {

            // The field is rebuilt from the current seed on each call and parsed straight back
            // into it. int.TryParse writes 0 when parsing fails, so clearing the field or typing
            // 12a sets the seed to 0.
            string temp = GUILayout.TextField(WorldMapManager.instance.seed.ToString());
            int.TryParse(temp, out WorldMapManager.instance.seed);
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Adventure Seed: ");
        if (WorldMapManager.instance != null)
        {
            // Parsed into a local and written back only if it differs. A failed parse also yields
            // 0, so an unparsable entry resets the adventure seed to 0.
            string temp = GUILayout.TextField(WorldMapManager.adventureMapSeed.ToString());
            int seed = 0;
            int.TryParse(temp, out seed);
            if (WorldMapManager.adventureMapSeed != seed)
            {
                WorldMapManager.adventureMapSeed = seed;
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginVertical("box");

        if (GUILayout.Button(cheatsShowPlayerOptions ? "<< HIDE PLAYER OPTIONS" : ">> SHOW PLAYER OPTIONS"))
        {
            cheatsShowPlayerOptions = !cheatsShowPlayerOptions;
        }

        if (cheatsShowPlayerOptions)
        {

            GUILayout.Label("PLAYER SELECTION:");

            GUILayout.BeginHorizontal();
            // The count is clamped after each button so it stays within 1 to 4; at 4, pressing +
            // gives 5, which clamps back to 4.
            if (GUILayout.Button("-"))
            {
                numberOfPlayers--;
            }
            numberOfPlayers = Mathf.Clamp(numberOfPlayers, 1, 4);

            GUILayout.Label(numberOfPlayers.ToString() + " Players");

            if (GUILayout.Button("+"))
            {
                numberOfPlayers++;
            }

            numberOfPlayers = Mathf.Clamp(numberOfPlayers, 1, 4);

            GUILayout.EndHorizontal();

            GUILayout.BeginVertical("box");
            // Each slot's class index is clamped to 0..totalClasses-1 around its buttons, which
            // keeps the label lookup in range.
            int totalClasses = PlayerManager.Instance.playerClassDataList.Count;

            for (int i = 0; i < numberOfPlayers; i++)
            {
                GUILayout.BeginHorizontal();

                if (GUILayout.Button("<"))
                {
                    playerPrefabSelections[i]--;
                }

                playerPrefabSelections[i] = Mathf.Clamp(playerPrefabSelections[i], 0, totalClasses - 1);
                GUILayout.Label("P" + (i + 1).ToString() + ": " + PlayerManager.Instance.playerClassDataList[playerPrefabSelections[i]].playerClass.ToString());

                if (GUILayout.Button(">"))
                {
                    playerPrefabSelections[i]++;
                }

                playerPrefabSelections[i] = Mathf.Clamp(playerPrefabSelections[i], 0, totalClasses - 1);

                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();

            // Rebuilds the party. It destroys each player's control object, assigns the classes
            // chosen for the first numberOfPlayers slots and clears alreadySpawned so the spawn
            // runs again. It then resets camera tracking and sends Init to the UI again, with no
            // error if nothing receives it.
            if (GUILayout.Button("GENERATE NEW PLAYERS"))
            {
                foreach (PlayerData pData in PlayerManager.Players)
                {
                    if (pData.controls)
                    {
                        Destroy(pData.controls.gameObject);
                    }
                }

                List<int> selectedClasses = new List<int>();
                for (int i = 0; i < numberOfPlayers; i++)
                {
                    selectedClasses.Add(playerPrefabSelections[i]);
                }

                PlayerManager.Instance.AssignPlayerClasses(selectedClasses);

                UIManager.Instance.ShowStatPanels();

                PlayerManager.Instance.alreadySpawned = false;
                PlayerManager.Instance.SpawnCharactersFromCheatMenu();

                CameraManager.ResetCameraTracking();
                UIManager.Instance.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
            }

            // Gives every player one effect for each long-term buff resource.
            if (GUILayout.Button("Add Long Term Buff"))
            {
                foreach (PlayerData pData in PlayerManager.Players)
                {
                    foreach (BuffData bd in ResourceLoader.Instance.longTermBuffs)
                    {
                        pData.AddLongTermBuff(new LongTermBuffEffect(bd, false));
                    }
                }
            }
            if(GUILayout.Button("Add 1000 Opals"))
            {
                foreach(PlayerData pData in PlayerManager.Players)
                {
                    pData.stats.opals += 1000;
                }
            }
            // For each of the class's upgrades, adds its improved skill if it has one and
            // otherwise its skill upgrade, then initialises the player's controls again with the
            // updated data.
            if (GUILayout.Button("Unlock all skills"))
            {
                foreach (PlayerData pData in PlayerManager.Players)
                {
                    PlayerClassData classData = pData.playerClassData;
                    foreach (UpgradeShopData usd in classData.upgrades)
                    {
                        if (usd.improvedSkillInfo != null)
                        {
                            pData.improvedSkills.Add(usd.improvedSkillInfo);
                        }
                        else if (usd.skillUpgradeInfo != null)
                        {
                            pData.skillUpgrades.Add(usd.skillUpgradeInfo);
                        }
                    }
                    pData.controls.Init(pData, true);
                }
            }
            GUILayout.BeginHorizontal();
            // The int overload of Random.Range excludes its upper bound, so the index falls in
            // 0..count-1.
            if (GUILayout.Button("Get familiar"))
            {
                FamiliarManager fm = FamiliarManager.Instance;
                int familiarCount = fm.familiarDataList.Count;
                fm.acquireFamiliar(fm.familiarDataList[UnityEngine.Random.Range(0, familiarCount)]);
            }
            // Each player gets one trait picked at random from all trait resources; the removal
            // button below picks one of the player's own traits.
            if (GUILayout.Button("Add random trait"))
            {
                foreach (PlayerData pData in PlayerManager.Players)
                {
                    pData.InsertTrait(ResourceLoader.Instance.traits[UnityEngine.Random.Range(0, ResourceLoader.Instance.traits.Count)]);
                }
            }
            if (GUILayout.Button("Remove random trait"))
            {
                foreach (PlayerData pData in PlayerManager.Players)
                {
                    pData.RemoveTrait(pData.traits[UnityEngine.Random.Range(0, pData.traits.Count)].id);
                }
            }
            GUILayout.EndHorizontal();
            // Sends 50 unblockable damage to each player's controls, using the player's own
            // transform as source and position. SendMessage skips receivers that lack a Damage
            // method.
            if (GUILayout.Button("Damage Players"))
            {
                foreach (PlayerData pData in PlayerManager.Players)
                {
                    PlayerControls pControls = pData.controls;
                    if (pControls != null)
                    {
                        pControls.SendMessage("Damage", new DamageInfo(pControls.transform, AttackType.Unblockable, pControls.transform.position, pControls.transform.position, 50), SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
        GUILayout.EndVertical();

        GUILayout.BeginHorizontal();
        // Toggles the main orthographic camera between size 5 and 15; any size other than exactly
        // 5, such as 8, goes to 5.
        if (GUILayout.Button("Zoom Camera"))
        {
            Camera mainCamera = Camera.main;
            if (mainCamera.orthographicSize == 5)
            {
                mainCamera.orthographicSize = 15;
            }
            else
            {
                mainCamera.orthographicSize = 5;
            }
        }

        if (GUILayout.Button("Screen fade in"))
        {
            UIManager.FadeIn();
        }

        if (GUILayout.Button("Screen fade out"))
        {
            UIManager.FadeOut();
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("SHOW WORLD MAP"))
        {
            UIManager.ShowWorldMap();
        }
        // Sets accessable on every hex in the world map grid, walking both dimensions of the 2D
        // array.
        if (GUILayout.Button("PROVIDE ALL LOCATIONS"))
        {
            WorldMapHexInfo[,] allHexes = WorldMapManager.instance.worldMap;
            int indexLimit_x = allHexes.GetLength(0);
            int indexLimit_y = allHexes.GetLength(1);

            for (int x = 0; x < indexLimit_x; x++)
            {
                for (int y = 0; y < indexLimit_y; y++)
                {
                    WorldMapHexInfo hexInfo = allHexes[x, y];
                    hexInfo.accessable = true;
                }
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label("Speak to animals/ghosts");
        if (GUILayout.Button("yes"))
        {
            EventFlagManager.SetEventFlag("SpeakWithGhosts", 1);
            EventFlagManager.SetEventFlag("SpeakWithAnimals", 1);
        }
        if (GUILayout.Button("no"))
        {
            EventFlagManager.SetEventFlag("SpeakWithGhosts", 0);
            EventFlagManager.SetEventFlag("SpeakWithAnimals", 0);
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();

        // Lock keeps the desert village at 1 and sets forest, mountain and river to 0; Unlock sets
        // all four to 1. Neither button touches the snow village flag.
        if (GUILayout.Button("Lock all Home Towns"))
        {
            EventFlagManager.SetMetaFlag(MetaFlag.HOME_DESERT_VILLAGE.ToString(), 1);
            EventFlagManager.SetMetaFlag(MetaFlag.HOME_FOREST_VILLAGE.ToString(), 0);
            EventFlagManager.SetMetaFlag(MetaFlag.HOME_MOUNTAIN_VILLAGE.ToString(), 0);
            EventFlagManager.SetMetaFlag(MetaFlag.HOME_RIVER_VILLAGE.ToString(), 0);
        }

        if (GUILayout.Button("Unlock all Home Towns"))
        {
            EventFlagManager.SetMetaFlag(MetaFlag.HOME_DESERT_VILLAGE.ToString(), 1);
            EventFlagManager.SetMetaFlag(MetaFlag.HOME_FOREST_VILLAGE.ToString(), 1);
            EventFlagManager.SetMetaFlag(MetaFlag.HOME_MOUNTAIN_VILLAGE.ToString(), 1);
            EventFlagManager.SetMetaFlag(MetaFlag.HOME_RIVER_VILLAGE.ToString(), 1);
        }
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        GUILayout.BeginVertical("box");
        // The toggle reveals the level list. The village buttons pass an empty spawn point, and
        // the others get the same through LoadLevel's default.
        showLevelsToLoad = GUILayout.Toggle(showLevelsToLoad, "Load a Level");

        if (showLevelsToLoad)
        {
            if (GUILayout.Button("DesertVillage"))
            {
                LoadLevel("DesertVillage", string.Empty);
            }
            if (GUILayout.Button("Valley"))
            {
                LoadLevel("MountainValley", string.Empty);
            }
            if (GUILayout.Button("JungleVillage"))
            {
                LoadLevel("JungleVillage", string.Empty);
            }
            if (GUILayout.Button("MountainVillage"))
            {
                LoadLevel("MountainVillage", string.Empty);
            }
            if (GUILayout.Button("RiverVillage"))
            {
                LoadLevel("RiverVillage", string.Empty);
            }
            if (GUILayout.Button("TitleScreen"))
            {
                LoadLevel("TitleScreen");
            }
            if (GUILayout.Button("CaveSilkhood"))
            {
                LoadLevel("CaveSilkhood");
            }

            if (GUILayout.Button("DesertSpecialSolarium"))
            {
                LoadLevel("DesertSpecialSolarium");
            }

            if (GUILayout.Button("Volcano"))
            {
                LoadLevel("MountainSpecialVolcano");
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Seed: ");
            cheatsAdventureSeed = GUILayout.TextField(cheatsAdventureSeed, 35);
            GUILayout.EndHorizontal();
            // Each adventure button loads that biome's MapInfo from Resources and sets the
            // adventure seed from the text field (0 if it does not parse). It stores the map info,
            // loads the biome's resources and then loads MapGenPlayground.
            if (GUILayout.Button("Desert Adventure"))
            {
                MapInfo mapInfo = Resources.Load("MapInfo/DesertMapInfo") as MapInfo;
                WorldMapManager.adventureMapSeed = ParseAdventureSeed(cheatsAdventureSeed);
                WorldMapManager.adventureMapInfo = mapInfo;
                ResourceLoader.Instance.LoadByBiome(WorldMapManager.adventureMapInfo.chunkThemeTag);
                LoadLevel("MapGenPlayground");
            }
            if (GUILayout.Button("Forest Adventure"))
            {
                MapInfo mapInfo = Resources.Load("MapInfo/JungleMapInfo") as MapInfo;
                WorldMapManager.adventureMapSeed = ParseAdventureSeed(cheatsAdventureSeed);
                WorldMapManager.adventureMapInfo = mapInfo;
                ResourceLoader.Instance.LoadByBiome(WorldMapManager.adventureMapInfo.chunkThemeTag);
                LoadLevel("MapGenPlayground");
            }
            if (GUILayout.Button("Mountain Adventure"))
            {
                MapInfo mapInfo = Resources.Load("MapInfo/MountainMapInfo") as MapInfo;
                WorldMapManager.adventureMapSeed = ParseAdventureSeed(cheatsAdventureSeed);
                WorldMapManager.adventureMapInfo = mapInfo;
                ResourceLoader.Instance.LoadByBiome(WorldMapManager.adventureMapInfo.chunkThemeTag);
                LoadLevel("MapGenPlayground");
            }

            if (GUILayout.Button("River Adventure"))
            {
                MapInfo mapInfo = Resources.Load("MapInfo/RiverMapInfo") as MapInfo;
                WorldMapManager.adventureMapSeed = ParseAdventureSeed(cheatsAdventureSeed);
                WorldMapManager.adventureMapInfo = mapInfo;
                ResourceLoader.Instance.LoadByBiome(WorldMapManager.adventureMapInfo.chunkThemeTag);
                LoadLevel("MapGenPlayground");
            }
            if (GUILayout.Button("Snow Adventure"))
            {
                MapInfo mapInfo = Resources.Load("MapInfo/SnowMapInfo") as MapInfo;
                WorldMapManager.adventureMapSeed = ParseAdventureSeed(cheatsAdventureSeed);
                WorldMapManager.adventureMapInfo = mapInfo;
                ResourceLoader.Instance.LoadByBiome(WorldMapManager.adventureMapInfo.chunkThemeTag);
                LoadLevel("MapGenPlayground");
            }
            if (GUILayout.Button("DevTestMapInfo"))
            {
                MapInfo mapInfo = Resources.Load("MapInfo/DevTestMapInfo") as MapInfo;
                WorldMapManager.adventureMapSeed = ParseAdventureSeed(cheatsAdventureSeed);
                WorldMapManager.adventureMapInfo = mapInfo;
                ResourceLoader.Instance.LoadByBiome(WorldMapManager.adventureMapInfo.chunkThemeTag);
                LoadLevel("MapGenPlayground");
            }



        }
        GUILayout.EndVertical();

        GUILayout.Space(5);

        GUILayout.BeginVertical("box");
        showCookingMenu = GUILayout.Toggle(showCookingMenu, "Cooking");
        if (showCookingMenu)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Unlock all Ingredients"))
            {
                CookingManager.Instance.unlockAllIngredients();
            }

            if (GUILayout.Button("Unlock all Recipes"))
            {
                CookingManager.Instance.unlockAllRecipes();
            }

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Lock all Ingredients"))
            {
                CookingManager.Instance.lockAllIngredients();
            }

            if (GUILayout.Button("Lock all Recipes"))
            {
                CookingManager.Instance.lockAllRecipes();
            }

            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();

        GUILayout.Space(5);
        if (GUILayout.Button("Kill All Enemies"))
        {
            KillAllEnemies();
        }

        // Compares the value before and after, so stats change only on the frame the toggle flips;
        // then every current player gets the new invincibility.
        bool prevPlayerInvincibility = playersAreInvincible;
        bool newPlayerInvincibility = GUILayout.Toggle(playersAreInvincible, "Invincibility");
        if (prevPlayerInvincibility != newPlayerInvincibility)
        {
            playersAreInvincible = newPlayerInvincibility;
            foreach (PlayerData pData in PlayerManager.Players)
            {
                pData.stats.isInvincible = playersAreInvincible;
            }
        }

        //cheat disabling hit freeze
        useHitFreeze = GUILayout.Toggle(useHitFreeze, "HitFreeze");

        GUILayout.BeginVertical("box");
        GUILayout.BeginHorizontal();
        GUILayout.Label("Time:");
        GUILayout.Label(CalendarLogic.GetDate() + " - " + CalendarLogic.timeOfDay.ToString());

        // Advances the time of day by one step, then checks whether that made it the final day.
        if (GUILayout.Button(">>"))
        {
            CalendarLogic.IncreaseTimeOfDay();
            CalendarLogic.CheckForFinalDay();
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Reload Current Scene"))
        {
            // After a reset lastLoadedLevel is empty, so the button falls back to the name of the
            // scene Unity reports as loaded.
            if (lastLoadedLevel == string.Empty)
            {
                lastLoadedLevel = UnityEngine.Application.loadedLevelName;
            }
            LoadLevel(lastLoadedLevel);
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        // Plays the ending stored in the ending field, which is BasicFail unless something changed
        // it.
        if (GUILayout.Button("End Game"))
        {
            BeginEndSequence(ending);
        }
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

    }

    /// <summary>
    /// Destroys each object tagged Enemy; FindGameObjectsWithTag only returns active objects, so
    /// inactive enemies remain.
    /// </summary>
    public void KillAllEnemies()
    {
        GameObject[] aliveEnemies = GameObject.FindGameObjectsWithTag("Enemy");

        for (int i = 0; i < aliveEnemies.Length; i++)
        {
            GameObject.Destroy(aliveEnemies[i]);
        }
    }

    /// <summary>
    /// Returns the parsed value or 0: 42 gives 42, while abc, an empty string or a number beyond
    /// int range gives 0, because TryParse fails and writes 0.
    /// </summary>
    private static int ParseAdventureSeed(string text)
    {
        int seed = 0;
        Int32.TryParse(text, out seed);
        return seed;
    }

    /// <summary>
    /// Only the registered instance clears the static and uninitialises controllers. Duplicates
    /// destroyed in Awake never became the instance, so they skip this.
    /// </summary>
    void OnDestroy()
    {
        if (GameManager.instance == this)
        {
            GameManager.instance = null;

            ControllerManager.Uninit();
        }
    }

    /// <summary>
    /// Unity callback after a scene load. It records the scene and reactivates the UI in any scene
    /// except TitleScreen and Disconnected. Outside Demo mode it autosaves when the party's current
    /// world-map cell is a city.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        lastLoadedLevel = UnityEngine.Application.loadedLevelName;

        if (UIManager.Instance != null)
        {
            if (UnityEngine.Application.loadedLevelName != "TitleScreen" && UnityEngine.Application.loadedLevelName != "Disconnected")
            {
                UIManager.Instance.gameObject.SetActive(true);
                if (WorldMapManager.instance != null && WorldMapManager.instance.worldMap != null && WorldMapManager.instance.currentGroupCoord != null)
                {
                    LocationInfo locationInfo = WorldMapManager.instance.worldMap[WorldMapManager.instance.currentGroupCoord.x, WorldMapManager.instance.currentGroupCoord.y].locationInfo;
                    if (Mode != GameMode.Demo && locationInfo != null && locationInfo.locationType == WorldMapLocationType.city)
                    {
                        SaveManager.SaveGameData();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Arms endGameOnDeath on the instance, so an instance must already exist.
    /// </summary>
    public static void SetUpFinalDayEvents()
    {
        instance.endGameOnDeath = true;
    }

    /// <summary>
    /// Deletes the meta save and, for slots 1 through MAX_SAVES, both the offline and the online
    /// save; with three slots that is gameSaveData1..3 and onlineGameSaveData1..3. It then resets
    /// through the fade-out path.
    /// </summary>
    void OnEraseProgressConfirmed()
    {
        Debug.Log("Erasing All Progress");
        SaveManager.DeleteMetaSave();
        for (int i = 1; i <= SaveManager.MAX_SAVES; ++i)
        {
            SaveManager.DeleteSave("gameSaveData" + i);
            SaveManager.DeleteSave("onlineGameSaveData" + i);
        }

        ResetFromDialogue();
    }

    /// <summary>
    /// Starts the ending. It stops music, hides death totem pointers, records the ending, reports
    /// it to achievements and limits players to menu input. It then picks the cutscene from
    /// finalCutscenes, or from finalCutscenesFR when the language code is fr-CA, and adds a history
    /// flag to each player. Online, it marks the game over and disconnects everyone inside a sync
    /// operation before the movie plays.
    /// </summary>
    public static void BeginEndSequence(EndingType endType)
    {
        MusicManager.StopAllMusic();

        DeathTotemPointerManager.SetPointersActive(false);

        GameManager.instance.ending = endType;

        AchievementManager.OnEndGame(endType);

        UnityEngine.Debug.Log("<color=red>BEGIN END-OF-GAME SEQUENCE: " + endType + "</color>");

        PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

        UnityEngine.Debug.Log("<FINAL CUTSCENE TOTALLY LOADED HERE>");
        string cutscene = string.Empty;

        UnityEngine.Debug.Log("Current language: " + LocalizationManager.CurrentLanguage);

        string historyFlag = string.Empty;

        // Only the four Basic and Advanced endings set a history flag; RealFinalBad, RealFinal and
        // Charmed leave it as string.Empty. An ending not listed here leaves cutscene empty.
        switch (endType)
        {
            case EndingType.BasicWin:
                UnityEngine.Debug.Log("Basic WIN Cutscene");
                historyFlag = "winbasic";
                if (LocalizationManager.CurrentLanguageCode == "fr-CA")
                {
                    UnityEngine.Debug.Log("French case");
                    cutscene = instance.finalCutscenesFR.basicWin;
                }
                else
                    cutscene = instance.finalCutscenes.basicWin;

                break;
            case EndingType.BasicFail:
                UnityEngine.Debug.Log("Basic FAIL Cutscene");
                historyFlag = "losebasic";
                if (LocalizationManager.CurrentLanguageCode == "fr-CA")
                {
                    cutscene = instance.finalCutscenesFR.basicFail;
                }
                else
                    cutscene = instance.finalCutscenes.basicFail;
                break;
            case EndingType.AdvancedWin:
                UnityEngine.Debug.Log("Advanced WIN Cutscene");
                historyFlag = "wintrue";

                if (LocalizationManager.CurrentLanguageCode == "fr-CA")
                {
                    cutscene = instance.finalCutscenesFR.advancedWin;
                }
                else
                    cutscene = instance.finalCutscenes.advancedWin;
                break;

            case EndingType.AdvancedFail:
                historyFlag = "losetrue";
                UnityEngine.Debug.Log("Advanced FAIL Cutscene");
                if (LocalizationManager.CurrentLanguageCode == "fr-CA")
                {
                    cutscene = instance.finalCutscenesFR.advancedFail;
                }
                else
                    cutscene = instance.finalCutscenes.advancedFail;

                break;

            case EndingType.RealFinalBad:
                UnityEngine.Debug.Log("REAL FINAL Cutscene");
                if (LocalizationManager.CurrentLanguageCode == "fr-CA")
                {
                    cutscene = instance.finalCutscenesFR.realFinalBad;
                }
                else
                    cutscene = instance.finalCutscenes.realFinalBad;
                break;

            case EndingType.RealFinal:
                UnityEngine.Debug.Log("REAL FINAL Cutscene");
                if (LocalizationManager.CurrentLanguageCode == "fr-CA")
                {
                    cutscene = instance.finalCutscenesFR.realFinal;
                }
                else
                    cutscene = instance.finalCutscenes.realFinal;
                break;

            case EndingType.Charmed:
                UnityEngine.Debug.Log("CHARMED Cutscene");
                if (LocalizationManager.CurrentLanguageCode == "fr-CA")
                {
                    cutscene = instance.finalCutscenesFR.charmed;
                }
                else
                    cutscene = instance.finalCutscenes.charmed;
                break;
        }

        // Each player's history gets the flag; after a basic win, for example, winbasic is
        // appended.
        foreach (PlayerData pData in PlayerManager.Players)
        {
            pData.playerHistory.Add(historyFlag);
        }

        if (GameSync.instance)
        {
            instance.isOnlineGameOver = true;
        }

        if (GameSync.IsServer())
        {
        }

        // Clearing offlineScene keeps NetworkManager from switching to an offline scene when the
        // connection ends.
        if (NetworkManager.singleton != null)
        {
            NetworkManager.singleton.offlineScene = null;
        }

        // Everyone is disconnected inside a start/end sync pair.
        if (GameSync.instance)
        {
            GameSync.instance.StartSyncOperation(LobbyManager.s_Singleton.DisconnectEveryone);
            GameSync.instance.EndSyncOperation();
        }

        // Passes this object and the name of EndOfFinalCutscene along with the chosen movie.
        CutscenePlayer.PlayMovieTexture(cutscene, instance.gameObject, "EndOfFinalCutscene");
    }

    /// <summary>
    /// Hands over to the EndGameManager on this object for the epilogue.
    /// </summary>
    void EndOfFinalCutscene()
    {
        UnityEngine.Debug.Log("<SHOWING FINAL EPILOGUE AND MYTH>");
        this.EndGameManager.BeginEndGameSequence ();
    }

    /// <summary>
    /// Unlocks default ingredients by message. Then, when the persistent spirit and animal talk
    /// meta flags are above 0, it copies them into this run's event flags.
    /// </summary>
    public void AddStartGameEventFlags()
    {
        CookingManager.Instance.SendMessage("unlockDefaultIngredients");
        if (EventFlagManager.GetMetaFlag(MetaFlag.TALK_TO_SPIRITS.ToString()) > 0)
        {
            EventFlagManager.SetEventFlag("SpeakWithGhosts", 1);
        }

        if (EventFlagManager.GetMetaFlag(MetaFlag.TALK_TO_ANIMALS.ToString()) > 0)
        {
            EventFlagManager.SetEventFlag("SpeakWithAnimals", 1);
        }
    }

    /// <summary>
    /// Spawns an enemy prefab at the camera's x and y with z set to 0. Offline, or on the server,
    /// the prefab is instantiated, and the server also reports the index and object to GameSync. On
    /// any other peer nothing is created here.
    /// </summary>
    private void SpawnEnemy(int enemyIndex)
    {
        Vector3 inFront = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0);
        GameObject instObj = null;

        if (GameSync.instance == null || GameSync.IsServer())
        {
            instObj = Instantiate(enemyGameObjectList[enemyIndex], inFront, Quaternion.identity) as GameObject;
        }

        if (GameSync.IsServer())
        {
            GameSync.instance.CheatSpawnEnemy(enemyIndex, instObj);
        }
    }

    public void ResetFromDialogue()
    {
        StartCoroutine(ResetFromDialogueCoroutine());
    }

    /// <summary>
    /// Fades out and waits 0.6 seconds before resetting; unlocks are reset only in Demo mode.
    /// </summary>
    IEnumerator ResetFromDialogueCoroutine()
    {
        Debug.Log("Resetting the game");

        UIManager.FadeOut();

        yield return new WaitForSeconds(0.6f);

        levelToLoad = "LoadingScreen";

        Reset(mode == GameMode.Demo ? true : false);
    }

    /// <summary>
    /// Public reset entry: tears down state, then takes the title path. resetUnlocks also relocks
    /// cooking and the biome meta flags.
    /// </summary>
    public void Reset(bool resetUnlocks = false)
    {
        Reset_Internal(resetUnlocks);
        levelToLoad = "LoadingScreen";
        LoadTitleScreen();
    }

    /// <summary>
    /// Tears down run state. It marks the reset in PlayerPrefs and clears save data, calendar,
    /// input manager, UI, world map, event flags, camera mode and the cached meta save. Online
    /// during play it only shows the lobby relaunch dialogue and returns. Otherwise it shuts the
    /// network down, resets the lobby and destroys the remaining root objects that are not on the
    /// keep list.
    /// </summary>
    public void Reset_Internal(bool resetUnlocks = false)
    {
        Debug.Log("Resetting");

        PlayerPrefs.SetInt("hasGameBeenReset", 1);

        // With resetUnlocks, cooking recipes and ingredients are relocked and copied to meta data.
        // The desert and forest biomes stay unlocked while mountain, river and snow are locked,
        // and then meta data is saved.
        if (resetUnlocks == true)
        {
            CookingManager.Instance.lockAllRecipes();
            CookingManager.Instance.lockAllIngredients();
            CookingManager.Instance.copyToMetaData();

            EventFlagManager.SetMetaFlag(MetaFlag.BIOME_DESERT.ToString(), 1);
            EventFlagManager.SetMetaFlag(MetaFlag.BIOME_FOREST.ToString(), 1);
            EventFlagManager.SetMetaFlag(MetaFlag.BIOME_MOUNTAIN.ToString(), 0);
            EventFlagManager.SetMetaFlag(MetaFlag.BIOME_RIVER.ToString(), 0);
            EventFlagManager.SetMetaFlag(MetaFlag.BIOME_SNOW.ToString(), 0);
            SaveManager.EndGameSaveMetaData();
        }

        // A fresh GameSaveData replaces the in-memory save data for the run.
        SaveManager.Instance.gsd = new GameSaveData();

        CalendarLogic.Reset();

        Destroy(inputManagerInstance);

        if (UIManager.Instance)
        {
            Destroy(UIManager.Instance.gameObject);
        }

        timesCamped = 0;

        // Adventure map info and seed are cleared, so the next run starts with no adventure
        // chosen.
        WorldMapManager.adventureMapInfo = null;
        WorldMapManager.adventureMapSeed = 0;
        if (WorldMapManager.instance)
        {
            Destroy(WorldMapManager.instance.gameObject);
        }

        // Destroy takes effect at the end of the frame, so UIManager.Instance can still be reached
        // here and its world map reference is cleared.
        if (UIManager.Instance)
        {
            UIManager.Instance.worldMapManager = null;
        }

        EventFlagManager.DeleteEventFlags();

        CameraManager.ResetCameraMode();

        SaveManager.Instance.combinedMetaSaveData = null;

        LobbyManager manager = LobbyManager.s_Singleton;
        // This early return skips the root-object sweep and leaves lastLoadedLevel unchanged.
        if (GameSync.gameState == GameSync.GameState.PLAYING && manager != null)
        {
            manager.showRelaunchConfirmationDialogue();
            return;
        }
        else
        {
            // Offline reset while a GameSync object still exists: the state is set to OFFLINE,
            // every client disconnects, an active server shuts down and the sync object is
            // destroyed.
            if (GameSync.instance)
            {
                GameSync.gameState = GameSync.GameState.OFFLINE;

                foreach (NetworkClient client in NetworkClient.allClients)
                {
                    client.Disconnect();
                }

                if (NetworkServer.active)
                {
                    NetworkServer.Shutdown();
                }

                Destroy(GameSync.instance.gameObject);
            }
            if (manager != null)
            {
                manager.ResetLobbyManager();
                manager.ChangeTo(manager.mainMenuPanel);
                manager.mainMenuPanel.gameObject.SetActive(false);
            }
        }

        // determine what we should not destroy for resetting

        GameObject[] gameObjectArray = GameObject.FindObjectsOfType<GameObject>();
        for (int i = 0; i < gameObjectArray.Length; ++i)
        {
            GameObject go = gameObjectArray[i];
            // Root objects are destroyed except this one, the DDNA object and its two notification
            // objects, objects named AchievementManager or LobbyManager, and any object holding a
            // Rewired InputManager. FindObjectsOfType only returns active objects.
            if (go != gameObject
                && go.transform.parent == null
                && go != DDNA.Instance.gameObject
                && go != DDNA.Instance.IosNotifications
                && go != DDNA.Instance.AndroidNotifications
                && go.name != "AchievementManager"
                && go.name != "LobbyManager"
                && go.GetComponent<Rewired.InputManager>() == null)
            {
                Destroy(go);
            }
        }

        // Cleared so IsInCamp and IsInVillage read false and the cheat reload falls back to the
        // loaded scene.
        lastLoadedLevel = string.Empty;
    }

    #region Loading

    /// <summary>
    /// Acts only offline. It destroys this object and clears the instance straight away, so the
    /// deferred OnDestroy no longer matches and does not uninitialise controllers a second time. It
    /// then clears levelToLoad and loads the LoadingScreen scene non-additively.
    /// </summary>
    void LoadTitleScreen()
    {
        if (!GameSync.instance)
        {
            Destroy(this.gameObject);
            instance = null;
            ControllerManager.Uninit();
            levelToLoad = string.Empty;
            UnityEngine.Application.LoadLevel("LoadingScreen");
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Backquote toggles the cheat flag; OnGUI still keeps the window hidden in Release mode.
        if (Input.GetKeyDown(KeyCode.BackQuote))
        {
            cheatsEnabled = !cheatsEnabled;
        }

        UpdateInput();
    }

    /// <summary>
    /// Starts a scene change. It blocks input, resets network spawn counters, revives players, ends
    /// a Druid's wolf transform, shows the loading panel and hides the minimap. It also stores the
    /// target and spawn point, then starts WaitUntilLevelLoaded on the instance.
    /// </summary>
    public static void LoadLevel(string _scene, string _spawnPointName = "")
    {
        // While LevelIsLoading is true and lastLoadedLevel is, say, MountainValley,
        // LoadLevel("DesertVillage") logs an error and returns here, and the current load carries
        // on. TitleScreen and OnlineLoadProxy are exempt.
        if (LevelIsLoading && lastLoadedLevel != "TitleScreen" && lastLoadedLevel != "OnlineLoadProxy")
        {
            Debug.LogError("Tried to load level " + _scene + " but GameManager is already loading " + levelToLoad);
            return;
        }

        PlayerManager.SetGlobalInputAccess(InputAccess.BlockAll);

        if (GameSync.instance != null)
        {
            GameSync.instance.localPlayersSpawned = 0;
            GameSync.instance.NetworkallPlayersSpawned = false;
        }
        // Every player is marked alive and loses any pending pause choice before the scene
        // changes.
        foreach (var player in PlayerManager.Players)
        {
            player.stats.dead = false;
            player.pausePlayerChoice = string.Empty;

            if (player.playerClass == PlayerClass.Druid && player.controls != null)
            {
                // An active DruidWolfTransform buff is deactivated on the Druid's controls.
                var wolfEffect = player.controls.activeEffects.Find(ae => ae.id == "DruidWolfTransform") as BuffEffect;
                if (wolfEffect != null)
                    wolfEffect.Deactivate(player.controls);
            }
        }

        UIManager.ShowLoadingPanel();

        levelToLoad = _scene;
        spawnPointName = _spawnPointName;

        // The minimap menu is disabled and the minimap hidden during the load;
        // WaitUntilLevelLoaded sets its visibility again at the end.
        if (MiniMapLogic.instance)
        {
            MiniMapLogic.instance.menuDisabled = true;
            MiniMapLogic.HideMiniMap();
        }

        loadingSceneDirectly = false;
        LevelIsLoading = true;

        Debug.Log("Game Manager: setting level is loading to true");

        // LoadLevel is static, so the coroutine runs on the instance, which requires Awake to have
        // run.
        instance.StartCoroutine(instance.WaitUntilLevelLoaded());
    }

    /// <summary>
    /// Coroutine that completes a load. After 0.6 s it passes a sync barrier online and the server
    /// swaps player objects. Unless loading directly, it tears down the old scene. It waits for
    /// resources and loads the new scene additively (offline here, online through the RPC), then
    /// waits for that load. It cleans up assets, passes a second barrier, and finally re-enables
    /// objects, restores input, saves and sets the active scene.
    /// </summary>
    IEnumerator WaitUntilLevelLoaded()
    {
        yield return new WaitForSeconds(0.6f);

        // First barrier: a sync operation with no delegate, started and ended 0.1 s apart; the
        // loop then waits until waitingForSync is cleared.
        if (GameSync.instance)
        {
            waitingForSync = true;
            GameSync.instance.StartSyncOperation(null);

            yield return new WaitForSeconds(0.1f);

            GameSync.instance.EndSyncOperation();

            while (waitingForSync)
            {
                yield return null;
            }

            if (GameSync.IsServer())
            {
                if (GameSync.instance.localPlayerObj != null)
                {
                    foreach (PlayerData pData in PlayerManager.Players)
                    {
                        try
                        {
                            // Player numbers are 1-based, so player 2 uses playerSyncs[1]. A
                            // failure for one player is logged and the loop continues.
                            NetworkServer.ReplacePlayerForConnection(pData.controls.connectionToClient, GameSync.instance.playerSyncs[pData.playerNumber - 1].gameObject, 0);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Could not replace player object : " + e.Message);
                        }

                    }
                }
            }
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (GameSync.instance)
        {
            // Waits until the local player sync object reports that it is the local player.
            while (!GameSync.instance.localPlayerSync.isLocalPlayer)
            {
                yield return null;
            }
        }

        if (GameSync.instance)
        {
            // The second barrier starts here and is ended only after the new scene has loaded;
            // postLoadSyncDelegate clears waitingForSync for the wait further down.
            waitingForSync = true;
            GameSync.instance.StartSyncOperation(postLoadSyncDelegate);

            Debug.Log("Player Objects replaced, Ready to load the next level");
        }
        else
        {
            Debug.Log("Starting Level load to " + levelToLoad);
        }

        CutscenePlayer.SetScreenBlack(false);
        UIManager.Instance.blackScreen.SetBool("Fade", false);

        // For a LoadLevel call the old scene is torn down. Unless coming from TitleScreen, the
        // server moves spawned objects, destroys player control objects and gradually destroys the
        // SceneParent's objects, and every peer unloads lastLoadedLevel. Finally the object tagged
        // SceneParent is destroyed.
        if (!loadingSceneDirectly)
        {
            //Clean up assets from the current level
            if (lastLoadedLevel != "TitleScreen")
            {
                if (GameSync.IsServer())
                {
                    GameSync.instance.moveSpawnedObjectsToScene();

                    foreach (PlayerData pData in PlayerManager.Players)
                    {
                        if (pData != null && pData.controls != null)
                        {
                            Destroy(pData.controls.gameObject);
                        }
                    }


                    //Destroy all gameObjects generated online
                    GameSync.instance.GraduallyDestroyObjects(GameObject.FindGameObjectWithTag("SceneParent"));
                }
                SceneManager.UnloadScene(lastLoadedLevel);
            }

            Destroy(GameObject.FindGameObjectWithTag("SceneParent"));
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Debug.Log("Finished destroying SceneParent!");

        // Waits until ResourceLoader reports that its loads are done.
        while (!ResourceLoader.Instance.FinishedLoading)
        {
            yield return null;
        }

        OfflineGame offlineGame = GetComponent<OfflineGame>();

        // Offline, a LoadLevel call clears the OfflineGame object list and turns collection on;
        // EnableObjects activates what was collected once the load finishes.
        if (GameSync.instance == null)
        {
            if (!loadingSceneDirectly)
                offlineGame.enabledObjects.Clear();
            offlineGame.canAddObjects = true;
        }

        if (GameSync.instance)
        {
            if (GameSync.IsServer())
            {
                // During the initial sync the server waits 3 s more before telling peers to load.
                if (GameSync.gameState == GameSync.GameState.INITIAL_SYNCH)
                {
                    yield return new WaitForSeconds(3f);
                }

                if (Debug.isDebugBuild)
                    Debug.LogError("Sending RPC to load level " + levelToLoad);

                // Online, this file sets loadOp only in RemoteLoadLevel, which LoadLevelFromRPC
                // starts.
                GameSync.instance.CallRpcLoadLevel(levelToLoad);
            }
        }
        else if (!loadingSceneDirectly)
        {
            instance.loadOp = Application.LoadLevelAdditiveAsync(levelToLoad);
        }


        // Waits until the additive load (if any) is done, LevelIsLoading has been cleared and
        // resources are ready. With a direct load loadOp is null, so only the other two conditions
        // count.
        while ((loadOp != null && !loadOp.isDone) || LevelIsLoading || !ResourceLoader.Instance.FinishedLoading)
        {
            yield return null;
        }

        // After loading, unused assets are unloaded, EvolvePrefab components are removed while
        // their objects stay, and a garbage collection is forced.
        Resources.UnloadUnusedAssets();

        EvolvePrefab[] evolves = FindObjectsOfType<EvolvePrefab>();

        foreach (EvolvePrefab evolve in evolves)
        {
            Destroy(evolve);
        }

        GC.Collect();

        Debug.Log("Level load complete! Waiting to sync all clients...");
        if (GameSync.instance)
        {
            // Ends the post-load barrier started above.
            GameSync.instance.EndSyncOperation();
        }

        while (waitingForSync)
        {
            yield return null;
        }

        Debug.Log("Sync complete!");

        // From here on lastLoadedLevel names the new scene, which IsInCamp reads below.
        lastLoadedLevel = levelToLoad;

        yield return new WaitForEndOfFrame();

        offlineGame.EnableObjects();

        SceneParent sceneParent = FindObjectOfType<SceneParent>();
        // The SceneParent manages particle activation in every scene except SnowVillage.
        if (sceneParent && lastLoadedLevel != "SnowVillage")
        {
            sceneParent.StartCoroutine(sceneParent.ManageParticleSystemActivation());
        }

        yield return new WaitForEndOfFrame();

        // A scene opened directly, outside the graveyard, marks slot 0 as playing.
        if (loadingSceneDirectly == true && GraveyardManager.Instance == null)
        {
            PlayerManager.GetRawPlayerInSlot(0).playing = true;
        }

        PlayerManager.Instance.OnLevelLoadComplete();

        // Online, waits until GameSync reports that every player has spawned.
        if (GameSync.instance != null)
        {
            while (!GameSync.instance.allPlayersSpawned)
            {
                yield return null;
            }
        }

        if (IsInCamp)
        {
            CalendarLogic.instance.CheckForTimedEvents();
        }

        UIManager.Instance.ShowStatPanels();
        CameraManager.Instance.Init();

        // Offline, input is fully restored; online it stays blocked while the current event is a
        // dialogue.
        if ((GameSync.instance == null) || (EventManager.Instance.CurrentEvent == null || EventManager.Instance.CurrentEvent.eventDataType != EventDataType.Dialogue))
        {
            PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
        }

        // Later loads take the normal unload and additive path.
        loadingSceneDirectly = false;
        bool showMinimap = true;
        // In a city or landmark whose map generator is a static scene, the minimap draws the
        // generator's prebuilt texture.
        if (WorldMapManager.instance != null && WorldMapManager.instance.worldMap != null && WorldMapManager.instance.currentGroupCoord != null)
        {
            LocationInfo li = WorldMapManager.instance.worldMap[WorldMapManager.instance.currentGroupCoord.x, WorldMapManager.instance.currentGroupCoord.y].locationInfo;
            if (li != null)
            {
                if (li.locationType == WorldMapLocationType.city || li.locationType == WorldMapLocationType.landmark)
                {
                    GameObject mapGenObj = GameObject.FindGameObjectWithTag("MapGenerator");
                    if (mapGenObj)
                    {
                        MapGenerator mg = mapGenObj.GetComponent<MapGenerator>();
                        if (mg.isAStaticScene)
                        {
                            MiniMapLogic.DrawStaticTexture(mg.mapTexture, mg.mapCenterPoint);
                        }
                    }
                }
            }
        }


        if (GameSync.instance == null)
        {
            // Offline, outside Graveyard and TitleScreen, the start-up message event is queued
            // once. The PlayerPrefs marker set to 1 keeps it from appearing again until prefs are
            // deleted.
            if (lastLoadedLevel != "Graveyard" &&
                    lastLoadedLevel != "TitleScreen")
            {
                Debug.Log("Checking for start up message: " + PlayerPrefs.GetInt("ShowedStartUpMessage"));

                if (PlayerPrefs.GetInt("ShowedStartUpMessage") != 1)
                {
                    EventManager.AddEvent(new EventData(EventDataType.StartUpMessage, EventEndTrigger.WaitForFinishEvent));

                    PlayerPrefs.SetInt("ShowedStartUpMessage", 1);
                }
            }
        }

        // The minimap is shown except in a camp scene or while a GraveyardManager exists.
        if (IsInCamp || GraveyardManager.Instance != null)
        {
            showMinimap = false;
        }

        MiniMapLogic.ShowMiniMap(showMinimap);

        // Autosaves after every load except in Demo mode.
        if (mode != GameMode.Demo)
        {
            SaveManager.SaveGameData();
        }
        
        if (!loadingSceneDirectly)
        {
            // Ambient light is captured before the active scene switches and written back
            // afterwards, because Unity applies lighting settings from the active scene.
            Color ambientColor = RenderSettings.ambientLight;

            // An empty levelToLoad skips the switch and leaves the active scene as it was.
            if (levelToLoad != string.Empty)
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(levelToLoad));

            if (GameSync.instance)
            {
                GameSync.instance.moveSpawnedObjectsToScene();
            }
            
            RenderSettings.ambientLight = ambientColor;
        }
        
        if (OnLevelLoadComplete != null)
        {
            OnLevelLoadComplete();
        }
    }

    /// <summary>
    /// Entry point for a network load command; it logs the command and starts RemoteLoadLevel.
    /// </summary>
    public void LoadLevelFromRPC(string levelName)
    {
        if (Debug.isDebugBuild)
            Debug.LogError("Received network command to load level " + levelName);
        else
            Debug.Log("Received network command to load level " + levelName);

        StartCoroutine(RemoteLoadLevel(levelName));
    }

    /// <summary>
    /// The command may arrive before this peer's own LoadLevel has set LevelIsLoading. The
    /// coroutine waits for that flag and for resources, then marks the game PLAYING and starts the
    /// additive load, which WaitUntilLevelLoaded polls through loadOp.
    /// </summary>
    IEnumerator RemoteLoadLevel(string levelName)
    {
        if (!LevelIsLoading)
        {
            Debug.Log("RemoteLoadLevel command arrived too early, waiting to load " + levelName);
        }

        while (!LevelIsLoading || !ResourceLoader.Instance.FinishedLoading)
        {
            yield return null;
        }

        Debug.Log("Starting level load now " + levelName);

        GameSync.gameState = GameSync.GameState.PLAYING;

        levelToLoad = levelName;
        instance.loadOp = Application.LoadLevelAdditiveAsync(levelToLoad);
    }

    /// <summary>
    /// Removes itself from GameSync's post-sync delegate so it runs once per barrier, then releases
    /// WaitUntilLevelLoaded's waitingForSync loop.
    /// </summary>
    void postLoadSyncDelegate()
    {
        Debug.Log("Running postLoadSyncDelegate");
        GameSync.instance.postSyncDelegate -= postLoadSyncDelegate;
        waitingForSync = false;
    }

    public static void OnLoadSuccessful()
    {

    }

    #endregion

    /// <summary>
    /// Deletes dataPath/SaveData/&lt;saveFileName&gt;.bin if it exists; a missing file leaves
    /// nothing to do.
    /// </summary>
    public static void DeleteGameData()
    {
        if (System.IO.File.Exists(Application.dataPath + "/SaveData/" + instance.saveFileName + ".bin"))
        {
            System.IO.File.Delete(Application.dataPath + "/SaveData/" + instance.saveFileName + ".bin");
        }
    }

    /// <summary>
    /// Online, only the peer whose local slot matches sends the command. localPlayerSlot is
    /// 0-based, so slot 1 handles player number 2 and other numbers are ignored on this peer.
    /// Offline the gain is applied directly.
    /// </summary>
    public static void GainCurrency(int _playerNumber, int _amount)
    {
        if (GameSync.instance)
        {
            if (_playerNumber == GameSync.instance.localPlayerSlot + 1)
                GameSync.instance.localPlayerObj.CallCmdRemoteCall2Integers(RPCType.GainCurrency, _playerNumber, _amount);
        }
        else
        {
            GameManager.LocalGainCurrency(_playerNumber, _amount);
        }
    }

    /// <summary>
    /// Opals are shared: only the collector's tracking grows by the amount, but every player's
    /// opals rise by it. If player 1 gains 10 with three players, each gets +10 opals and only
    /// player 1 gets +10 opalsCollected. An empty slot still credits everyone.
    /// </summary>
    public static void LocalGainCurrency(int _playerNumber, int _amount)
    {
        PlayerData pData = PlayerManager.GetPlayerInSlot(_playerNumber - 1);
        if (pData != null) { pData.trackingInfo.opalsCollected += _amount; }

        foreach (PlayerData p in PlayerManager.Players)
        {
            p.stats.opals += _amount;
        }
    }

    /// <summary>
    /// Fires pauseAIEvent and sets pausedai. It then pauses the NodeCanvas behaviour graph on every
    /// active object tagged Enemy or Player that has a GraphOwner.
    /// </summary>
    public static void PauseAI()
    {
        if (instance.pauseAIEvent != null)
        {
            instance.pauseAIEvent();
        }

        Debug.Log("AI PAUSED");
        pausedai = true;
        GameObject[] enemyObjects = GameObject.FindGameObjectsWithTag("Enemy");

        foreach (GameObject current in enemyObjects)
        {
            var graph = current.GetComponent<NodeCanvas.GraphOwner>();

            if (graph != null)
            {
                graph.PauseBehaviour();
            }
        }
        enemyObjects = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject current in enemyObjects)
        {
            var graph = current.GetComponent<NodeCanvas.GraphOwner>();
            if (graph != null)
            {
                graph.PauseBehaviour();
            }
        }
    }

    /// <summary>
    /// Mirror of PauseAI: fires unPauseAIEvent, clears pausedai and starts the same graphs again.
    /// </summary>
    public static void ResumeAI()
    {
        if (instance.unPauseAIEvent != null)
        {
            instance.unPauseAIEvent();
        }
        pausedai = false;
        GameObject[] enemyObjects = GameObject.FindGameObjectsWithTag("Enemy");

        foreach (GameObject current in enemyObjects)
        {
            var graph = current.GetComponent<NodeCanvas.GraphOwner>();
            if (graph != null)
            {
                graph.StartBehaviour();
            }
        }
        enemyObjects = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject current in enemyObjects)
        {
            var graph = current.GetComponent<NodeCanvas.GraphOwner>();
            if (graph != null)
            {
                graph.StartBehaviour();
            }
        }
    }

    public delegate void PauseAIEvent();
    public delegate void UnPauseAIEvent();

#region RewiredCode
	/// <summary>
	/// Polls ControllerManager, then copies each occupied slot's Rewired state into playerInput.
	/// Pressed means the button went down this frame, Held that it is down, and Released that it
	/// came up this frame. Slot menu controllers update from the same Rewired player, and the
	/// system player drives systemMenuController.
	/// </summary>
	private void UpdateInput()
	{
        
		ControllerManager.UpdateInput();
        
		for (int i = 0; i < PlayerManager.PlayerSlotCount; ++i)
		{
			PlayerData pSlot = PlayerManager.GetRawPlayerInSlot(i);
			if (pSlot == null)
			{
				continue;
			}
            
			Rewired.Player rPlayer = pSlot.player;
			if (rPlayer == null)
			{
				continue;
			}

			playerInput[i].AxisX = rPlayer.GetAxis("Move X");
			playerInput[i].AxisRawX = rPlayer.GetAxisRaw("Move X");

			playerInput[i].AxisY = rPlayer.GetAxis("Move Y");
			playerInput[i].AxisRawY = rPlayer.GetAxisRaw("Move Y");

			// When the raw move axis is exactly 0, the raw menu axis fills in. With an idle stick
			// and a menu-right value of 1, AxisRawX becomes 1. The smoothed AxisX and AxisY get no
			// fallback.
			if (playerInput[i].AxisRawX == 0f)
			{
				playerInput[i].AxisRawX = rPlayer.GetAxisRaw("Menu X");
			}

			if (playerInput[i].AxisRawY == 0f)
			{
				playerInput[i].AxisRawY = rPlayer.GetAxisRaw("Menu Y");
			}
			
			playerInput[i].ConfirmPressed = rPlayer.GetButtonDown("Confirm");
			playerInput[i].ConfirmHeld = rPlayer.GetButton("Confirm");

			playerInput[i].CancelPressed = rPlayer.GetButtonDown("Cancel");
			playerInput[i].CancelHeld = rPlayer.GetButton("Cancel");

			playerInput[i].MiniMapPressed = rPlayer.GetButtonDown("MiniMap");
			playerInput[i].SystemMenuPressed = rPlayer.GetButtonDown("SystemMenu");

			playerInput[i].AttackPressed = rPlayer.GetButtonDown("Attack");
			playerInput[i].AttackHeld = rPlayer.GetButton("Attack");
			playerInput[i].AttackReleased = rPlayer.GetButtonUp("Attack");

			playerInput[i].DefendPressed = rPlayer.GetButtonDown("Defend");
			playerInput[i].DefendHeld = rPlayer.GetButton("Defend");
			playerInput[i].DefendReleased = rPlayer.GetButtonUp("Defend");

			playerInput[i].SkillPressed = rPlayer.GetButtonDown("Skill");
			playerInput[i].SkillHeld = rPlayer.GetButton("Skill");
			playerInput[i].SkillReleased = rPlayer.GetButtonUp("Skill");

			playerInput[i].Skill2Pressed = rPlayer.GetButtonDown("Skill2");
			playerInput[i].Skill2Held = rPlayer.GetButton("Skill2");
			playerInput[i].Skill2Released = rPlayer.GetButtonUp("Skill2");

			playerInput[i].CheerPressed = rPlayer.GetButtonDown("Cheer");
			playerInput[i].CheerHeld = rPlayer.GetButton("Cheer");
			playerInput[i].CheerReleased = rPlayer.GetButtonUp("Cheer");

			playerMenuControllers[i].UpdateInput(rPlayer);
			playerInput[i].MenuInput = playerMenuControllers[i].MenuInput;

			// Forcing happens after the menu input copy, so the forced confirm is not overwritten
			// this frame.
			if (triggerAllPlayerConfirm)
			{
				Debug.Log ("Forced confirm for slot " + i);
				playerInput[i].MenuInput.Confirm = true;
			}

			if (playerInput[i].MenuInput.Confirm)
			{
				Debug.Log ("Player slot " + i + " Confirm");
			}
		    // Escape sets the system menu press for every occupied slot, in addition to the
		    // Rewired button.
		    if (Input.GetKeyDown (KeyCode.Escape))
		    {
		        playerInput[i].SystemMenuPressed = true;
		    }
        }

		// Cleared after the loop, so the forced confirm applies for one frame only.
		triggerAllPlayerConfirm = false;

        var sRPlayer = Rewired.ReInput.players.SystemPlayer;
        systemMenuController.UpdateInput(sRPlayer);

        // Suppresses the system confirm for this frame only, then resets the flag.
        if (IgnoreSystemInputThisFrame)
        {
            systemMenuController.SuppressConfirm();
            IgnoreSystemInputThisFrame = false;
        }

        if (systemMenuController.MenuInput.Confirm)
        {
            Debug.Log("System Confirm");
        }
    }

	/// <summary>
	/// Runs after Update has filled the slots, so any slot flagged in mustFlushInput is reset to a
	/// default PlayerInput and the flag cleared before the next frame.
	/// </summary>
	void LateUpdate()
	{
		for (int i = 0; i < 4; ++i)
		{
			if (mustFlushInput[i]) 
			{
				playerInput[i] = new PlayerInput();
				mustFlushInput[i] = false;
			}
		}
	}

	#endregion
}

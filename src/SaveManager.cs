/*
 * Saves and restores game progress as JSON files in a per-user folder: up to MAX_SAVES numbered
 * game slots, matching online slots, and one meta save that carries unlocks across playthroughs. A
 * single component instance, set in Start, holds the live meta data (msd), game data (gsd) and an
 * end-of-game merge buffer; most static methods reach these through Instance, so Start must run
 * before they are called. Loading a game fills the calendar, player, flag and cooking managers. A
 * coroutine then rebuilds the world map from the saved seed, reapplies completed hexes, loads
 * biome resources and switches scene. The static isLoadingOnlineGame flag picks the online file
 * prefix and skips the loading panel and the map rebuild.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Globalization;

public class SaveManager : MonoBehaviour
{
	//-------------- Constants ------------------------//
	
	public const int kSaveDataMaxSize = 1024 * 64;
	/// <summary>
	/// Base file names. A game or online save appends its 1-based slot number and
	/// saveFileExtension, so offline slot 3 becomes gameSaveData3.bin under SaveDataPath.
	/// </summary>
	public const string metaSaveDataName = "metaSaveData";
	public const string gameSaveDataName = "gameSaveData";
	public const string onlineGameSaveDataName = "onlineGameSaveData";
	public const string saveFileExtension = ".bin";

    // Path where the save data will be stored.
	private const string SaveDataPathSuffix = "/MoonHunters/SaveData/";
	/// <summary>
	/// Number of numbered slots for each save kind; every slot loop here runs from 1 through this
	/// value inclusive.
	/// </summary>
	public const int MAX_SAVES = 5;

	//-------------- Vars ------------------------//

	
    public static string SaveDataPath
    {
        // Joins the user's personal folder, a Library/Application Support segment and
        // SaveDataPathSuffix; every save, migration and backup path in the class is built by
        // appending to this string.
        get
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Library/Application Support/" + SaveDataPathSuffix;
        }
    }
	/// <summary>
	/// Assigned in Start; the static methods use it without null checks, so calling them before any
	/// SaveManager has started throws.
	/// </summary>
	public static SaveManager Instance = null;

	/// <summary>
	/// Live meta data for cross-playthrough unlocks; each game save also stores it as
	/// temporaryMetaSave, and a load takes it back from there.
	/// </summary>
	public MetaSaveData msd;
	public GameSaveData gsd;
	/// <summary>
	/// Merge buffer filled by GenerateEndGameMetaData and folded into the meta file by
	/// EndGameSaveMetaData, which then sets it back to null.
	/// </summary>
	public MetaSaveData combinedMetaSaveData;
	bool isHandlingMetaData = false;
	/// <summary>
	/// Shared across the load path: it picks the online file prefix, hides the loading panel and
	/// skips world-map regeneration. It is cleared on a failed read, on a missing file, or at the
	/// end of GenerateSavedWorldMap.
	/// </summary>
	public static bool isLoadingOnlineGame = false;
	/// <summary>
	/// 1-based slot, used to build the load file name and as the target of SaveGameData;
	/// UpdateSaveIndex chooses it for a new game.
	/// </summary>
	public int currentSaveSlot = 1;
	
	private Texture2D savedataIcon; // Only used for PS4, ignore otherwise

    //-------------- Handlers ------------------------//

	public static void LoadReceivedOnlineGameData(string saveData)
	{
		// The online flag is raised first so that OnLoadSuccessful skips the loading panel and the
		// map coroutine; it is lowered again if the string does not parse.
		isLoadingOnlineGame = true;
        Instance.gsd = JSONParser.LoadJSONString<GameSaveData>(saveData);
        if(Instance.gsd != null)
		{ 
			Debug.Log("Online GameData successfully read!"); 
		}
		else
		{
			Debug.LogError("Online GameData could not be read!");
			isLoadingOnlineGame = false;
			return;
		}
        Instance.OnLoadSuccessful();
		// The received save's town scene becomes the next level; OnLoadSuccessful has already set
		// the same value on its online branch.
		GameManager.levelToLoad = Instance.gsd.townSceneName;
	}
	
    /// <summary>
    /// Forces the online prefix, so slot 2 reads onlineGameSaveData2.bin; if the file is missing,
    /// LoadGameData clears the flag again.
    /// </summary>
    public static void LoadOnlineGameData(int slotNumber = 1)
    {
        isLoadingOnlineGame = true;
        LoadGameData(slotNumber);
    }

    public static void LoadGameData(int slotNumber = 1)
    {			
		// The slot is kept even when the file is missing, so a later SaveGameData writes into this
		// slot.
		Instance.currentSaveSlot = slotNumber;
		Instance.isHandlingMetaData = false;

        // The prefix comes from the static flag at call time, not from an argument, so a caller
        // that wants the online file must set the flag first, as LoadOnlineGameData does.
        string saveFileName = SaveDataPath + (isLoadingOnlineGame ? onlineGameSaveDataName : gameSaveDataName) + slotNumber + saveFileExtension;

        if (System.IO.File.Exists(saveFileName))
        {
            Instance.gsd = JSONParser.LoadJSONFile<GameSaveData>(saveFileName);
            Debug.Log("Got the GSD!");
            Instance.OnLoadSuccessful();
        }
        else
        {
            // With no file nothing loads and gsd keeps its previous value; only the flag is
            // cleared, so the next offline load uses the normal prefix.
            isLoadingOnlineGame = false;
        }
    }

    /// <summary>
    /// Pushes the newly loaded gsd into the running game: calendar date and time, party and
    /// per-slot player data, meta and run event flags, and cooking unlocks. It then marks the game
    /// as started and either rebuilds the world map or queues the saved town scene.
    /// </summary>
    void OnLoadSuccessful()
    {
        if(!SaveManager.isLoadingOnlineGame)
			UIManager.ShowLoadingPanel();
                    
        CalendarLogic.instance.currentDateIndex = SaveManager.Instance.gsd.currentDateIndex;
        CalendarLogic.timeOfDay = SaveManager.Instance.gsd.timeOfDay;

		// MANAGE FINAL DAY OF WEEK
		CalendarLogic.CheckForFinalDay();

		PlayerManager.Instance.partyData = SaveManager.Instance.gsd.partyData;
		// Player classes are assigned before the loop below writes each saved player into
		// GetPlayerInSlot(i); save entry i maps to slot i by position.
		PlayerManager.Instance.AssignPlayerClasses(Instance.gsd.GetPlayerClassIndexes());

        for (int i = 0; i < SaveManager.Instance.gsd.psds.Count; i++)
        {
            PlayerSaveData psd = SaveManager.Instance.gsd.psds[i];
            PlayerData pd = PlayerManager.GetPlayerInSlot(i);
            psd.WriteToPlayerData(pd);
        }

        // The meta snapshot stored inside the game save replaces the live msd, and its flag table
        // becomes the event manager's meta flags.
        SaveManager.Instance.msd = SaveManager.Instance.gsd.temporaryMetaSave;
        EventFlagManager.Instance.metaFlagDict = SaveManager.Instance.msd.metaEventFlags;
        EventFlagManager.Instance.eventFlagDict = SaveManager.Instance.gsd.eventFlagDict;
		CookingManager.Instance.copyFromMetaData(true);

        GameManager.Instance.hasGameStarted = true;
        GameManager.Instance.AddStartGameEventFlags();
        GraveyardManager.allowPausePanel = true;

        if(!isLoadingOnlineGame)
        {
            // Started by name, so the string must match the coroutine method below. On this path
            // the scene switch happens only when that coroutine finishes.
            StartCoroutine("GenerateSavedWorldMap");
        }
        else
        {
            GameManager.levelToLoad = gsd.townSceneName;
        }
    }

    /// <summary>
    /// Rebuilds the saved world map from its seed and applies saved progress, then preloads biome
    /// resources and loads the town scene. Each wait loop yields one frame per check.
    /// </summary>
    IEnumerator GenerateSavedWorldMap()
    {
        if (Debug.isDebugBuild)
            Debug.LogError("Starting to generate saved world map. WM seed: " + SaveManager.Instance.gsd.worldMapSeed + " ADV seed: " + SaveManager.Instance.gsd.adventureMapSeed);
        else
            Debug.Log("Starting to generate saved world map. WM seed: " + SaveManager.Instance.gsd.worldMapSeed + " ADV seed: " + SaveManager.Instance.gsd.adventureMapSeed);
        if (WorldMapManager.instance != null)
        {
            // The completed list below is indexed against the grid generated from this seed, so it
            // lines up only when the seed matches the one SaveGameData stored.
            WorldMapManager.instance.seed = SaveManager.Instance.gsd.worldMapSeed;
            WorldMapManager.instance.GenerateWorldMapAsync();
            while (!WorldMapManager.instance.mapHasGenerated)
            {
                yield return null;
            }

			WorldMapManager.adventureMapSeed = SaveManager.Instance.gsd.adventureMapSeed;

            if (Instance.gsd == null)
            {
                Debug.LogError("SaveManager: Trying to generate world map from empty game save!");
            }            

            if (WorldMapManager.instance.worldMap == null)
            {
                Debug.Log("SaveManager: World map manager did not generate world map!");
            }
            
            // Walks the grid in the same row-major order that SaveGameData used to flatten it: in
            // a 3 by 4 grid, cell [1,2] reads list entry 1*4+2 = 6.
            int index = 0;
            WorldMapHexInfo[,] worldMap = WorldMapManager.instance.worldMap;
            for (int i = 0; i < worldMap.GetLength(0); i++)
            {
                for (int j = 0; j < worldMap.GetLength(1); j++)
                {
                    WorldMapHexInfo location = worldMap[i, j];
                    location.completed = SaveManager.Instance.gsd.worldMapCompletedList[index];
                    index++;
                }
            }

            WorldMapManager.instance.currentGroupCoord = SaveManager.Instance.gsd.currentGroupcoord;
            WorldMapManager.instance.UpdateShownConnections();
            EventFlagManager.Instance.eventFlagDict = SaveManager.Instance.gsd.eventFlagDict;
            WorldMapManager.instance.UpdateMapChanges();

			// When the saved coordinate had to be corrected, the saved scene name is replaced with
			// the corrected location's scene, so the final LoadLevel goes there.
			if(WorldMapManager.instance.VerifyAndFixCurrentLocation())
			{
				gsd.townSceneName = WorldMapManager.instance.GetCurrentLocationSceneName();
				Debug.LogError("Fixed location coordinate, forcing scene to " + gsd.townSceneName);
			}

            // A final encounter takes precedence when it applies; otherwise the adventure map info
            // comes from the current location, if that location has info.
            if (!WorldMapManager.instance.OverrideMapWithFinalEncounter(WorldMapManager.instance.GetCurrentLocation().locationInfo))
                if (WorldMapManager.instance.GetCurrentLocation().locationInfo != null)
                    WorldMapManager.adventureMapInfo = WorldMapManager.instance.GetCurrentLocation().locationInfo.mapInfo;
        }

        if (WorldMapManager.instance == null)
        {
            Debug.LogError("SaveManager: World map manager is missing!");
        }
        else if (WorldMapManager.instance.GetCurrentLocation().locationInfo == null)
        {
            Debug.LogError("Location info is null at " + WorldMapManager.instance.GetCurrentLocation().coordinate.x + ", " + WorldMapManager.instance.GetCurrentLocation().coordinate.y);
        }
        else
        {
            Debug.Log("Location name: " + WorldMapManager.instance.GetCurrentLocation().locationName + " at " + WorldMapManager.instance.GetCurrentLocation().coordinate.x + ", " + WorldMapManager.instance.GetCurrentLocation().coordinate.y);
            // The prefabs of the map that loads, as the world-map route loads them (GameManager.LoadSceneFromWorldMap).
            string biome = WorldMapManager.adventureMapInfo != null ? WorldMapManager.adventureMapInfo.chunkThemeTag : WorldMapManager.instance.GetCurrentLocation().locationInfo.baseTileType.ToString();
            Debug.Log("Loading resources for biome: " + biome);

            // Resources are picked by the adventure map's chunk theme tag when one is set, and
            // otherwise by the location's base tile type name; the coroutine then waits until
            // loading reports finished.
            ResourceLoader.Instance.LoadByBiome(biome);
            ResourceLoader.Instance.RegisterNetworkPrefabs();

            while (!ResourceLoader.Instance.FinishedLoading)
            {
                yield return null;
            }
        }

		isLoadingOnlineGame = false;
		GameManager.LoadLevel(gsd.townSceneName);   
	}

    public static void SaveGameData()
    {
        // In a networked session only the server writes saves, and clients return without touching
        // disk; with no GameSync instance the save always goes ahead.
        if(GameSync.instance && !GameSync.IsServer())
		{
			return;
		}

        if (WorldMapManager.instance.GetCurrentLocation() == null)
        {
            Debug.LogWarning("WorldMapManager: Location is invalid, won't save.");
            return;
        }

        // Playthrough unlocks survive the reset to a fresh GameSaveData; every other field is
        // rebuilt from the live managers below.
        PlaythroughUnlocks unlocks = SaveManager.Instance.gsd.playthroughUnlocks;
        SaveManager.Instance.gsd = new GameSaveData();
        SaveManager.Instance.gsd.playthroughUnlocks = unlocks;
        // Calendar info.
        
        SaveManager.Instance.gsd.currentDateIndex = CalendarLogic.GetCurrentDateIndex();

        SaveManager.Instance.gsd.timeOfDay = CalendarLogic.timeOfDay;
        // Written with the invariant culture so the text does not depend on the machine's locale;
        // GetSaveDetails shows it as entry 3.
        SaveManager.Instance.gsd.dateTime = System.DateTime.Now.ToString(CultureInfo.InvariantCulture);

        SaveManager.Instance.gsd.eventFlagDict = EventFlagManager.Instance.eventFlagDict;

        List<PlayerSaveData> psds = new List<PlayerSaveData>();

        // Entries follow PlayerManager.Players order, and OnLoadSuccessful writes entry i back
        // into slot i.
        foreach (PlayerData pd in PlayerManager.Players)
        {
            psds.Add(new PlayerSaveData(pd));
        }

		SaveManager.Instance.gsd.worldMapSeed = WorldMapManager.instance.seed;
		SaveManager.Instance.gsd.adventureMapSeed = WorldMapManager.adventureMapSeed;
		// The last loaded level becomes the scene that reopens on load.
		SaveManager.Instance.gsd.townSceneName = GameManager.lastLoadedLevel;

		SaveManager.Instance.gsd.locationName = WorldMapManager.instance.GetCurrentLocation().locationName;
		SaveManager.Instance.gsd.partyData = PlayerManager.Instance.partyData;

        SaveManager.Instance.gsd.psds = psds;
        SaveManager.Instance.gsd.currentGroupcoord = WorldMapManager.instance.currentGroupCoord;

        // Flattens the completed flags row by row, so a 3 by 4 map yields 12 entries;
        // GenerateSavedWorldMap reads them back in the same order.
        List<bool> worldMapCompletedList = new List<bool>();
        WorldMapHexInfo[,] wmhi = WorldMapManager.instance.worldMap;
        int xLength = wmhi.GetLength(0);
        int yLength = wmhi.GetLength(1);

        for (int i = 0; i < xLength; i++)
        {
            for (int j = 0; j < yLength; j++)
            {
                WorldMapHexInfo location = wmhi[i, j];
                worldMapCompletedList.Add(location.completed);
            }
        }

        SaveManager.Instance.gsd.worldMapCompletedList = worldMapCompletedList;
        // The live meta data is stored inside the game save so that loading can restore it.
        SaveManager.Instance.gsd.temporaryMetaSave = SaveManager.Instance.msd;

        if (!System.IO.Directory.Exists(SaveDataPath))
        {
            System.IO.Directory.CreateDirectory(SaveDataPath);
        }

        // The online prefix depends on whether a GameSync instance exists, not on
        // isLoadingOnlineGame; the slot number is currentSaveSlot.
        JSONParser.SaveJSON(SaveDataPath + (GameSync.instance ? onlineGameSaveDataName : gameSaveDataName) + Instance.currentSaveSlot + saveFileExtension, Instance.gsd);

        Debug.Log("Game save successful!");
    }

	/// <summary>
	/// Fills saveDetails with two name entries from the first player, the player count and the save
	/// time, so the array needs at least four entries. For the meta file it only checks that the
	/// file exists and leaves the array untouched. Returns false when the file is absent.
	/// </summary>
	public static bool GetSaveDetails(string saveName, ref string[] saveDetails)
    {
		string saveFileName = SaveDataPath + saveName + saveFileExtension;

		Debug.Log("Path: " + saveFileName);

		// Put some data in the out var :D
		if(System.IO.File.Exists(saveFileName))
		{
			if(saveName == metaSaveDataName)
				return true;

			GameSaveData readableSave = JSONParser.LoadJSONFile<GameSaveData>(saveFileName);
			saveDetails[0] = readableSave.psds[0].playerName;
			saveDetails[1] = readableSave.psds[0].playerName;
			saveDetails[2] = readableSave.psds.Count + " Players";
			saveDetails[3] = readableSave.dateTime;

			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Returns the whole parsed save for a bare name such as gameSaveData2, or null when the file
	/// is absent.
	/// </summary>
	public static GameSaveData GetPCSaveDetails(string saveName)
	{
		string saveFileName = SaveDataPath + saveName + saveFileExtension;
		
		// Put some data in the out var :D
		if(System.IO.File.Exists(saveFileName))
		{
			GameSaveData readableSave = JSONParser.LoadJSONFile<GameSaveData>(saveFileName);

			return readableSave;
		}
		else
		{
			return null;
		}
	}

	public static int SaveCount
	{
		get
		{
			// Counts only existing offline slots 1 through MAX_SAVES and ignores online saves;
			// files in slots 1 and 4 give a count of 2.
			int saveCount = 0;
			string tempFileName = string.Empty;
			for(int i = 1; i <= MAX_SAVES; i++)
			{
				tempFileName = SaveDataPath + gameSaveDataName + i + saveFileExtension;

				if(System.IO.File.Exists(tempFileName))
					saveCount++;
			}

			return saveCount;
		}
	}

	public static bool SaveSlotsFull
	{
		get
		{
			// True once every offline slot file exists, that is, once the count reaches 5.
			return SaveCount >= MAX_SAVES;
		}
	}

	/// <summary>
	/// Picks the lowest slot with no file for the chosen prefix: with slots 1 and 2 present, it
	/// picks slot 3. When all five exist it falls back to slot 1, as the logged message says.
	/// </summary>
	public static void UpdateSaveIndex(bool isOnline = false)
	{
        string SaveFileName = isOnline ? onlineGameSaveDataName : gameSaveDataName;

		string tempFileName = string.Empty;
		for(int i = 1; i <= MAX_SAVES; i++)
		{
			tempFileName = SaveDataPath + SaveFileName + i + saveFileExtension;

			if(! System.IO.File.Exists(tempFileName))
			{
				Instance.currentSaveSlot = i;
				return;
			}
		}

		Debug.LogError("SaveManager: No empty slots! Overwriting slot 1");
		Instance.currentSaveSlot = 1;
	}

	/// <summary>
	/// Takes a bare name without extension, such as onlineGameSaveData4, and does nothing when the
	/// file is absent.
	/// </summary>
	public static void DeleteSave(string saveName)
	{
		Debug.Log("Trying to delete save: " + saveName);

		string saveFileName = SaveDataPath + saveName + saveFileExtension;

		if(File.Exists(saveFileName))
		{
			File.Delete(saveFileName);
		}
	}

	public static void DeleteMetaSave()
	{
		Debug.Log("Trying to delete metaSave: " + metaSaveDataName);
		
		string saveFileName = SaveDataPath + metaSaveDataName + saveFileExtension;
		
		if(File.Exists(saveFileName))
		{
			File.Delete(saveFileName);
		}
	}

	public static void LoadMetaData()
	{
		// msd is reset before the existence check. A missing file therefore leaves a blank
		// MetaSaveData in place, and the method returns before flags, game mode or cooking data
		// are touched.
		SaveManager.Instance.msd = new MetaSaveData();

		SaveManager.Instance.isHandlingMetaData = true;

        string saveFileName = SaveDataPath + metaSaveDataName + saveFileExtension;

        if (System.IO.File.Exists(saveFileName))
		{
			SaveManager.Instance.msd = JSONParser.LoadJSONFile<MetaSaveData>(saveFileName);

			// A file that fails to parse falls back to fresh meta data, which then goes into
			// flags, game mode and cooking just as a real load would.
			if (SaveManager.Instance.msd == null)
			{
				Debug.LogError("Metadata load failed. Creating new Metadata");
				SaveManager.Instance.msd = new MetaSaveData();
			}

			EventFlagManager.Instance.metaFlagDict = SaveManager.Instance.msd.metaEventFlags;
			
			// InitGameMode is called by message name, so the receiving method must keep exactly
			// that name.
			GameManager.Instance.SendMessage("InitGameMode");
			CookingManager.Instance.copyFromMetaData(true);
		}
        else
		{
			Debug.LogError("Metadata file does not exist.");
			return;
		}

        // PSD added . Not for save/load, but for showing the sample stats for Constellations on Class Select.

        foreach (MetaFlag constellationFlag in SaveManager.Instance.msd.constellationData.Keys)
        {
            // An active constellation with no sample player gets one built from its class defaults
            // for the class-select stat preview; an existing sample only has its class brought
            // back in step.
            MetaSaveData.ConstellationData constellation = SaveManager.Instance.msd.constellationData[constellationFlag];
            bool isConstellationMetaFlagActive = GameManager.Instance.EndGameManager.metaUnlockData.constellations.Any(cd => cd.flag == constellationFlag && cd.isActive);
            if (isConstellationMetaFlagActive && constellation.playerSaveData == null)
            {
                PlayerSaveData playerSaveData = new PlayerSaveData();
                PlayerClassData pcd = PlayerManager.GetClassData(constellation.playerClass);
                BaseStatData originalStats = pcd.stats;
                BaseStatData bsd = new BaseStatData();

                bsd.agility = originalStats.agility;
                // For the preview, every base stat except agility is raised by 10: strength 5
                // becomes 15, while agility 5 stays 5.
                bsd.charisma = originalStats.charisma + 10;
                bsd.endurance = originalStats.endurance + 10;
                bsd.faith = originalStats.faith + 10;
                bsd.intellect = originalStats.intellect + 10;
                bsd.spirit = originalStats.spirit + 10;
                bsd.strength = originalStats.strength + 10;

                playerSaveData.bsd = bsd;
                playerSaveData.playerClass = pcd.playerClass;
                playerSaveData.skillUpgrades = new List<string>();
                playerSaveData.improvedSkills = new List<string>();

                // Each default upgrade adds its skill upgrade name and its improved skill name,
                // and either is skipped when null.
                if (pcd != null && pcd.defaultUpgrades != null)
                {
                    foreach (UpgradeShopData usd in pcd.defaultUpgrades)
                    {
                        if (usd.skillUpgradeInfo != null)
                        {
                            playerSaveData.skillUpgrades.Add(usd.skillUpgradeInfo.name);
                        }
                        if (usd.improvedSkillInfo != null)
                        {
                            playerSaveData.improvedSkills.Add(usd.improvedSkillInfo.name);
                        }
                    }
                }
                Debug.LogWarning("inserting stats for " + constellation.constellationName);
                constellation.playerSaveData = playerSaveData;
            }
            else if(constellation != null && constellation.playerSaveData != null)
            {
                // Keeps the stored sample's class in step with the constellation's class.
                constellation.playerSaveData.playerClass = constellation.playerClass;
            }
        }
	}

	// Used to save relevant metadata from playthrough.
	public static void EndGameSaveMetaData()
	{
		// Reloads meta data from disk first, so the merge below starts from the saved file rather
		// than the live msd; with no file, LoadMetaData leaves a blank MetaSaveData.
		SaveManager.Instance.isHandlingMetaData = true;
		LoadMetaData();
		MetaSaveData metaSaveData = SaveManager.Instance.msd;

		// The merge runs only after GenerateEndGameMetaData has filled the buffer. The buffer is
		// cleared at the end, so a second call without a new generate skips this block.
		if(SaveManager.Instance.combinedMetaSaveData != null)
		{
			// Counted again here on the reloaded data, because the increment in
			// GenerateEndGameMetaData went to the msd that LoadMetaData has since replaced.
			metaSaveData.playthroughsCompleted++;

            Debug.Log("Updating meta save data with combined meta save data. Playthroughs completed: " + metaSaveData.playthroughsCompleted);

			// Buffer entries win for flags and constellations alike: existing keys are overwritten
			// and new keys are added.
			foreach(string metaFlagKey in SaveManager.Instance.combinedMetaSaveData.metaEventFlags.Keys)
			{
                Debug.Log("Adding MetaFlag: " + metaFlagKey);
				if(metaSaveData.metaEventFlags.ContainsKey(metaFlagKey))
					metaSaveData.metaEventFlags[metaFlagKey] = SaveManager.Instance.combinedMetaSaveData.metaEventFlags[metaFlagKey];
				else
					metaSaveData.metaEventFlags.Add(metaFlagKey, SaveManager.Instance.combinedMetaSaveData.metaEventFlags[metaFlagKey]);
			}

			foreach(MetaFlag constellationFlag in SaveManager.Instance.combinedMetaSaveData.constellationData.Keys)
			{
                Debug.Log("Adding Constellation: " + constellationFlag.ToString());
                if (metaSaveData.constellationData.ContainsKey(constellationFlag))
					metaSaveData.constellationData[constellationFlag] = SaveManager.Instance.combinedMetaSaveData.constellationData[constellationFlag];
				else
					metaSaveData.constellationData.Add(constellationFlag, SaveManager.Instance.combinedMetaSaveData.constellationData[constellationFlag]);
			}
			
			// A memorial entry is replaced only when the buffer holds one, so a null never erases
			// a stored memorial.
			if(SaveManager.Instance.combinedMetaSaveData.desertHeroMemorialData != null)
				metaSaveData.desertHeroMemorialData = SaveManager.Instance.combinedMetaSaveData.desertHeroMemorialData;
			
			if(SaveManager.Instance.combinedMetaSaveData.forestHeroMemorialData != null)
				metaSaveData.forestHeroMemorialData = SaveManager.Instance.combinedMetaSaveData.forestHeroMemorialData;
			
			if(SaveManager.Instance.combinedMetaSaveData.mountainHeroMemorialData != null)
				metaSaveData.mountainHeroMemorialData = SaveManager.Instance.combinedMetaSaveData.mountainHeroMemorialData;
			
			if(SaveManager.Instance.combinedMetaSaveData.riverHeroMemorialData != null)
				metaSaveData.riverHeroMemorialData = SaveManager.Instance.combinedMetaSaveData.riverHeroMemorialData;
			
			if(SaveManager.Instance.combinedMetaSaveData.snowHeroMemorialData != null)
				metaSaveData.snowHeroMemorialData = SaveManager.Instance.combinedMetaSaveData.snowHeroMemorialData;
		}

		// Recipes and ingredients unlocked this run are merged into the meta lists without
		// duplicates; this reads gsd.playthroughUnlocks, so gsd must be set.
		foreach(string recipeUnlocked in SaveManager.Instance.gsd.playthroughUnlocks.cookingMetaData.RecipesUnlocked)
		{
			if (!metaSaveData.cookingMetaData.RecipesUnlocked.Contains(recipeUnlocked))
			{
				metaSaveData.cookingMetaData.RecipesUnlocked.Add(recipeUnlocked);
			}
		}
		foreach(string ingredientUnlocked in SaveManager.Instance.gsd.playthroughUnlocks.cookingMetaData.IngredientsUnlocked)
		{
			if (!metaSaveData.cookingMetaData.IngredientsUnlocked.Contains(ingredientUnlocked))
			{
				metaSaveData.cookingMetaData.IngredientsUnlocked.Add(ingredientUnlocked);
			}
		}
		// Writes to disk before notifying achievements, then empties the buffer.
		SaveMetaData();
		AchievementManager.OnMetaSave(metaSaveData);
		SaveManager.Instance.combinedMetaSaveData = null;
	}

	/// <summary>
	/// Creates the save folder if needed, then writes msd to metaSaveData.bin.
	/// </summary>
	public static void SaveMetaData()
	{
		if(!System.IO.Directory.Exists(SaveDataPath))
		{
			System.IO.Directory.CreateDirectory(SaveDataPath);
		}
		
		JSONParser.SaveJSON(SaveDataPath + metaSaveDataName + saveFileExtension, SaveManager.Instance.msd);
	}

	public static void GenerateEndGameMetaData()
	{
		// Seeds the merge buffer with the meta snapshot carried in the game save, then adds this
		// run's unlocks to it; EndGameSaveMetaData consumes the buffer.
		SaveManager.Instance.combinedMetaSaveData = SaveManager.Instance.gsd.temporaryMetaSave;
		
		PlaythroughUnlocks saveData = SaveManager.Instance.gsd.playthroughUnlocks;
		// The count goes up before the thresholds are tested, so moving from 1 to 2 completed runs
		// unlocks both the river and the snow flag sets below.
		SaveManager.Instance.msd.playthroughsCompleted++;

		if(SaveManager.Instance.msd.playthroughsCompleted >= 1)
		{
			if(saveData.metaEventFlags.ContainsKey(MetaFlag.BIOME_RIVER.ToString()))
				saveData.metaEventFlags[MetaFlag.BIOME_RIVER.ToString()] = 1;
			else
				saveData.metaEventFlags.Add(MetaFlag.BIOME_RIVER.ToString(), 1);

			if(saveData.metaEventFlags.ContainsKey(MetaFlag.HOME_RIVER_VILLAGE.ToString()))
				saveData.metaEventFlags[MetaFlag.HOME_RIVER_VILLAGE.ToString()] = 1;
			else
				saveData.metaEventFlags.Add(MetaFlag.HOME_RIVER_VILLAGE.ToString(), 1);
		}

		if(SaveManager.Instance.msd.playthroughsCompleted >= 2)
		{
			if(saveData.metaEventFlags.ContainsKey(MetaFlag.BIOME_SNOW.ToString()))
				saveData.metaEventFlags[MetaFlag.BIOME_SNOW.ToString()] = 1;
			else
				saveData.metaEventFlags.Add(MetaFlag.BIOME_SNOW.ToString(), 1);

			if(saveData.metaEventFlags.ContainsKey(MetaFlag.HOME_SNOW_VILLAGE.ToString()))
				saveData.metaEventFlags[MetaFlag.HOME_SNOW_VILLAGE.ToString()] = 1;
			else
				saveData.metaEventFlags.Add(MetaFlag.HOME_SNOW_VILLAGE.ToString(), 1);

			if(saveData.metaEventFlags.ContainsKey(MetaFlag.CHAR_SNOWDANCER.ToString()))
				saveData.metaEventFlags[MetaFlag.CHAR_SNOWDANCER.ToString()] = 1;
			else
				saveData.metaEventFlags.Add(MetaFlag.CHAR_SNOWDANCER.ToString(), 1);
		}

        if (SaveManager.Instance.msd.playthroughsCompleted >= 3)
        {
            if (saveData.metaEventFlags.ContainsKey(MetaFlag.PLAYED_IN_SNOW.ToString()))
                saveData.metaEventFlags[MetaFlag.PLAYED_IN_SNOW.ToString()] = 1;
            else
                saveData.metaEventFlags.Add(MetaFlag.PLAYED_IN_SNOW.ToString(), 1);
        }

        // Having a Snowdancer in the finishing party unlocks its palette whatever the run count.
        if (PlayerManager.Players.Any(p=>p.playerClass==PlayerClass.Snowdancer))
        {
            if (saveData.metaEventFlags.ContainsKey(MetaFlag.PALETTE_SNOWDANCER.ToString()))
                saveData.metaEventFlags[MetaFlag.PALETTE_SNOWDANCER.ToString()] = 1;
            else
                saveData.metaEventFlags.Add(MetaFlag.PALETTE_SNOWDANCER.ToString(), 1);
        }


        // Run flags are added to the buffer only when missing, so values already in the buffer are
        // kept.
        foreach (string flag in saveData.metaEventFlags.Keys)
        {
            if (!SaveManager.Instance.combinedMetaSaveData.metaEventFlags.ContainsKey(flag))
            {
                SaveManager.Instance.combinedMetaSaveData.metaEventFlags.Add(flag, saveData.metaEventFlags[flag]);
            }
        }

        // Unlike plain flags, constellation keys always overwrite: this run's matching flag and
        // constellation data replace whatever the buffer held.
        foreach (MetaFlag constKey in saveData.constellationData.Keys)
        {
            string constFlag = constKey.ToString();
            if (!SaveManager.Instance.combinedMetaSaveData.constellationData.ContainsKey(constKey))
            {
                Debug.Log("Combined Meta Data: adding " + constFlag);
                SaveManager.Instance.combinedMetaSaveData.metaEventFlags[constFlag] = saveData.metaEventFlags[constFlag.ToString()];
                SaveManager.Instance.combinedMetaSaveData.constellationData[constKey] = saveData.constellationData[constKey];
            }
            else
            {
                Debug.Log("Combined Meta Data: updating " + constFlag);
                SaveManager.Instance.combinedMetaSaveData.metaEventFlags[constFlag] = saveData.metaEventFlags[constFlag.ToString()];
                SaveManager.Instance.combinedMetaSaveData.constellationData[constKey] = saveData.constellationData[constKey];
            }
        }
    }
	
	/// <summary>
	/// Fills save-slot parameters for a console target; the size is kSaveDataMaxSize in KiB, 65536
	/// / 1024 = 64.
	/// </summary>
	static void SetupGameParams(ref Sony.PS4.SavedGame.SaveLoad.SavedGameSlotParams saveParams)
	{
		saveParams.userId = 0;
		saveParams.titleId = null;
		saveParams.dirName = string.Empty;
		saveParams.fileName = "unitySaveData";
		saveParams.sizeKiB = kSaveDataMaxSize / 1024;
	}

    /// <summary>
    /// Sets only the title and subtitle in the second console type's save-slot parameters.
    /// </summary>
    static void SetupGameParams(ref Sony.Vita.SavedGame.SaveLoad.SavedGameSlotParams saveParams)
    {
        saveParams.title = "Test Vita Title";
        saveParams.subTitle = "Test Vita SubTitle";
    }

    void Start ()
	{
		// An earlier instance's component is destroyed and replaced, so the most recently started
		// SaveManager is the one every static call reaches.
		if (Instance != null)
		{
			Destroy(Instance);
		}
		
		Instance = this;
		StandardStart();

		// Logging is switched off in release builds.
		Debug.logger.logEnabled = Debug.isDebugBuild;
	}

    /// <summary>
    /// Migrates old .txt saves to .bin for every game slot, every online slot and the meta file,
    /// touching each one only when its .bin is absent.
    /// </summary>
    void RunSaveFileCheck()
    {
		// FIX FOR ALL THE CHANGES TO SAVE FILE TYPE. VERY IMPORTANT!
		string oldFileName = string.Empty;
		string newFileName = string.Empty;
		string backupFileName = string.Empty;

		for(int i = 1; i <= MAX_SAVES; i++)
		{
			// Game Save
			oldFileName = SaveDataPath + gameSaveDataName + i + ".txt";
			newFileName = SaveDataPath + gameSaveDataName + i + saveFileExtension;
			backupFileName = SaveDataPath + gameSaveDataName + i + ".bkp";

            if (!System.IO.File.Exists(newFileName) && System.IO.File.Exists(oldFileName))
            {
                // File.Replace needs an existing destination, so an empty .bin is created first.
                // The old file's contents then move to the .bin name, the empty file goes to .bkp,
                // and that backup is deleted.
                File.Create(newFileName).Close();
                File.Replace(oldFileName, newFileName, backupFileName);
                File.Delete(backupFileName);
            }

            // Online Game Save
            oldFileName = SaveDataPath + onlineGameSaveDataName + i + ".txt";
            newFileName = SaveDataPath + onlineGameSaveDataName + i + saveFileExtension;
            backupFileName = SaveDataPath + onlineGameSaveDataName + i + ".bkp";

            // Online slots skip with continue and the meta file with return, which has the same
            // effect as the combined condition used for game saves.
            if (System.IO.File.Exists(newFileName))
                continue;

            if (System.IO.File.Exists(oldFileName))
            {
                File.Create(newFileName).Close();
                File.Replace(oldFileName, newFileName, backupFileName);
                File.Delete(backupFileName);
            }
        }
		
		// Meta Save
		oldFileName = SaveDataPath + metaSaveDataName + ".txt";
		newFileName = SaveDataPath + metaSaveDataName + saveFileExtension;
		backupFileName = SaveDataPath + metaSaveDataName + ".bkp";
		
		if(System.IO.File.Exists(newFileName))
			return;
		
        if(System.IO.File.Exists(oldFileName))
        {
            File.Create(newFileName).Close();
            File.Replace(oldFileName, newFileName, backupFileName);
            File.Delete(backupFileName);
        }
	}

    void StandardStart()
    {
		// Migration must run before the meta check so that a meta file stored only as .txt is
		// found as .bin.
		RunSaveFileCheck();

		string[] saveDetails = new string[4];
		
		// For the meta name, GetSaveDetails only tests that the file exists and leaves saveDetails
		// unfilled.
		if(GetSaveDetails(metaSaveDataName, ref saveDetails))
        {
            Debug.Log("Found meta data. Loading");

            // Demo mode never reads the stored meta file and works on a blank one.
            if (GameManager.Mode != GameMode.Demo)
            {
                LoadMetaData();

                if (GraveyardManager.Instance != null)
                {
                    GraveyardManager.Instance.OnMetaDataLoaded();
                }
            }
            else
            {
                // NOT LOADING ACTUAL DATA
                Instance.msd = new MetaSaveData();
            }
        }
        else
        {
            Debug.Log("Creating new meta data");
            SaveManager.Instance.msd = new MetaSaveData();

            // With no meta file, the end-game path reloads (finding nothing), merges any buffer
            // and writes the result out as the first meta file.
            EndGameSaveMetaData();
        }

        // Create backup of all save files
        if(!PlayerPrefs.HasKey("BackupDone") || PlayerPrefs.GetInt("BackupDone") <= 0)
        {
            // Backups run once per PlayerPrefs store: a missing key or a value of 0 or below
            // triggers them, and the key is then set to 1.
            createBackupFolder();
            PlayerPrefs.SetInt("BackupDone", 1);
        }
    }

    /// <summary>
    /// Copies the meta file and every existing game and online slot into a backup folder named
    /// after today's short date.
    /// </summary>
    void createBackupFolder()
    {
        // Create name of backup directory
        string date = System.DateTime.Now.ToShortDateString();
        // Slashes in the short date would create nested folders, so they are turned into
        // underscores.
        date = date.Replace('/', '_');
        string backupFolderName = SaveDataPath + "backup_" + date;

        // Create directory
        if (!Directory.Exists(backupFolderName))
        {
            Directory.CreateDirectory(backupFolderName);

        }
        string MetaSaveData = SaveDataPath + metaSaveDataName + ".bin";
        string metaBackup = backupFolderName + "/" + metaSaveDataName + ".bin";

        // Existing backup files are never overwritten, so a second run on the same day keeps the
        // first copies.
        if (File.Exists(MetaSaveData) && !File.Exists(metaBackup))
        {
            File.Copy(MetaSaveData, metaBackup);
        }

        for (int i = 1; i <= MAX_SAVES; i++)
        {
            string gameSaveData = SaveDataPath + gameSaveDataName + i + saveFileExtension;
            string onlineSaveData = SaveDataPath + SaveManager.onlineGameSaveDataName + i + saveFileExtension;
            string gameBackup = backupFolderName + "/" + gameSaveDataName + i + saveFileExtension;
            string onlineBackup = backupFolderName + "/" + onlineGameSaveDataName + i + saveFileExtension;

            if (File.Exists(gameSaveData) && !File.Exists(gameBackup))
            {
                File.Copy(gameSaveData, gameBackup);
            }
            if (File.Exists(onlineSaveData) && !File.Exists(onlineBackup))
            {
                File.Copy(onlineSaveData, onlineBackup);
            }
        }
    }

    /// <summary>
    /// Re-applies the unlocks implied by the completed count straight onto msd, and saves only when
    /// at least one playthrough is complete.
    /// </summary>
    public void ManageAutomaticUnlocks()
    {
		bool mustSave = false;
        if (msd.playthroughsCompleted >= 1)
        {
            msd.metaEventFlags[MetaFlag.BIOME_RIVER.ToString()] = 1;
            msd.metaEventFlags[MetaFlag.HOME_RIVER_VILLAGE.ToString()] = 1;
			mustSave = true;

		}

		if (msd.playthroughsCompleted >= 2)
		{
			msd.metaEventFlags[MetaFlag.BIOME_SNOW.ToString()] = 1;
			msd.metaEventFlags[MetaFlag.HOME_SNOW_VILLAGE.ToString()] = 1;

			// Snowdancer needs two completions, and both the Songweaver and the Suncultist flag
			// must be present and above 0.
			if(msd.metaEventFlags.ContainsKey(MetaFlag.CHAR_SONGWEAVER.ToString()) && msd.metaEventFlags[MetaFlag.CHAR_SONGWEAVER.ToString()] > 0 &&
			   msd.metaEventFlags.ContainsKey(MetaFlag.CHAR_SUNCULTIST.ToString()) && msd.metaEventFlags[MetaFlag.CHAR_SUNCULTIST.ToString()] > 0)
			{
				msd.metaEventFlags[MetaFlag.CHAR_SNOWDANCER.ToString()] = 1;
			}
			mustSave = true;
		}

		if(mustSave)
			SaveMetaData();
    }
}

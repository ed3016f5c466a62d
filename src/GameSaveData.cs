/*
 * Plain serializable state of one run, with no logic beyond listing each saved player's class.
 */
using System.Collections.Generic;

// One saved run, written as JSON by SaveManager.
[System.Serializable]
public class GameSaveData
{
	public string townSceneName;
	public string dateTime;
	public string locationName;
	public int currentDateIndex;
	public int worldMapSeed;
	public int adventureMapSeed;
	public TimeOfDay timeOfDay;
	public PartyData partyData = new PartyData();
	public List<PlayerSaveData> psds = new List<PlayerSaveData>();
	public MetaSaveData temporaryMetaSave;
	public Dictionary<string, int> eventFlagDict = new Dictionary<string, int>();
	public List<bool> worldMapCompletedList = new List<bool>();
	public MapCoordinate currentGroupcoord;
	/// <summary>
	/// Starts with empty collections, so a fresh save has empty lists and dictionaries rather than
	/// nulls.
	/// </summary>
	public PlaythroughUnlocks playthroughUnlocks = new PlaythroughUnlocks {
		metaEventFlags = new Dictionary<string, int>(),
		cookingMetaData = new CookingMetaFileData { RecipesUnlocked = new List<string>(), IngredientsUnlocked = new List<string>() },
		constellationData = new Dictionary<MetaFlag, MetaSaveData.ConstellationData>()
	};

	/// <summary>
	/// Results follow the order of psds. A null psds gives an empty list.
	/// </summary>
	public List<int> GetPlayerClassIndexes()
	{
		List<int> indexes = new List<int>();
		if(psds != null)
		{
			foreach(PlayerSaveData psd in psds)
				indexes.Add((int)psd.playerClass);
		}
		return indexes;
	}
}

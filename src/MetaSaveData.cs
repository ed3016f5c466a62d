/*
 * Holds profile-wide progress: event flags as string-to-int counts, remembered heroes keyed by
 * MetaFlag, cooking unlocks, the best arena wave and the number of playthroughs completed. It also
 * keeps one memorial hero per home biome, and GetPrevBiomeHero maps a HomeTown to that field.
 * ConstellationData converts to and from GameSync.NetConstellationData so a hero can be sent over
 * the network. The struct carries its enums as ints and has no mythText, isNew or playerSaveData,
 * so an entry built from one leaves those at their defaults.
 */
using System.Collections.Generic;

// Progress kept across runs (profile-wide), written as JSON by SaveManager.
public class MetaSaveData
{
	// one hero remembered in the sky or at a home village memorial
	public class ConstellationData
	{
		public string mythText;
		public bool isNew;
		public string playerName;
		public PlayerClass playerClass;
		public HomeTown homeTown;
		public bool isLeader;
		public Gender gender;
		public string constellationName;
		public int colorPalette;
		public PlayerSaveData playerSaveData;
		public bool wasVictorious;

		public ConstellationData() {}

		/// <summary>
		/// The ints are cast straight to the enums; a number outside an enum's defined values is
		/// not checked and is kept as an unnamed value.
		/// </summary>
		public ConstellationData(GameSync.NetConstellationData data)
		{
			isLeader = data.isLeader;
			playerClass = (PlayerClass)data.playerClass;
			homeTown = (HomeTown)data.homeTown;
			colorPalette = data.colorPalette;
			playerName = data.playerName;
			constellationName = data.constellationName;
			gender = (Gender)data.gender;
			wasVictorious = data.wasVictorious;
		}

		public GameSync.NetConstellationData ConvertToStruct()
		{
			GameSync.NetConstellationData data = new GameSync.NetConstellationData();
			data.isLeader = isLeader;
			data.playerClass = (int)playerClass;
			data.homeTown = (int)homeTown;
			data.colorPalette = colorPalette;
			data.playerName = playerName;
			data.constellationName = constellationName;
			data.gender = (int)gender;
			data.wasVictorious = wasVictorious;
			return data;
		}
	}

	public Dictionary<string, int> metaEventFlags = new Dictionary<string, int>();
	public Dictionary<MetaFlag, ConstellationData> constellationData = new Dictionary<MetaFlag, ConstellationData>();
	/// <summary>
	/// Both lists start out empty rather than null, so a new profile can be read and added to
	/// without null checks.
	/// </summary>
	public CookingMetaFileData cookingMetaData = new CookingMetaFileData { RecipesUnlocked = new List<string>(), IngredientsUnlocked = new List<string>() };
	public int highestArenaWaveScore;
	public int playthroughsCompleted;

	public ConstellationData desertHeroMemorialData;
	public ConstellationData forestHeroMemorialData;
	public ConstellationData mountainHeroMemorialData;
	public ConstellationData riverHeroMemorialData;
	public ConstellationData snowHeroMemorialData;

	public ConstellationData GetPrevBiomeHero(HomeTown homeTown)
	{
		switch(homeTown)
		{
		case HomeTown.HomeDesert: return desertHeroMemorialData;
		case HomeTown.HomeForest: return forestHeroMemorialData;
		case HomeTown.HomeMountain: return mountainHeroMemorialData;
		case HomeTown.HomeRiver: return riverHeroMemorialData;
		case HomeTown.HomeSnow: return snowHeroMemorialData;
		}
		// Any HomeTown without a memorial field, or a memorial not yet recorded, gives null, and
		// callers must handle that.
		return null;
	}
}

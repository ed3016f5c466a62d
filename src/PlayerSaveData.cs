/*
 * Serializable snapshot of one player. The PlayerData constructor reduces skills, traits and buffs
 * to ids or names, and WriteToBuffer and ReadFromBuffer store the result as a fixed binary
 * sequence. WriteToPlayerData merges the snapshot into an existing player, while
 * GeneratePlayerData builds a new one. Both resolve the ids back through the class upgrade list
 * and ResourceLoader.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSaveData
{
	private const int kSaveDataMaxSize = 65536;

	public string playerName;

	public PlayerClass playerClass;

	public int playerPaletteIndex;

	public BaseStatData bsd;

	public List<string> improvedSkills = new List<string> ();

	public List<string> skillUpgrades = new List<string> ();

	public List<string> traits = new List<string> ();

	public Dictionary<string, int> traitScores = new Dictionary<string, int> ();

	/// <summary>
	/// Long-term buff id mapped to its startHalfDays value.
	/// </summary>
	public Dictionary<string, int> longTermBuffs = new Dictionary<string, int> ();

	/// <summary>
	/// The parameterless constructor leaves this null until ReadFromBuffer fills it.
	/// </summary>
	public List<string> history;

	public PlayerSaveData ()
	{
	}

	/// <summary>
	/// Null traits are skipped. longTermBuffs uses Dictionary.Add, so two buffs with the same id
	/// throw.
	/// </summary>
	public PlayerSaveData (PlayerData pd)
	{
		playerName = pd.playerName;
		playerClass = pd.playerClass;
		playerPaletteIndex = pd.playerPaletteIndex;

		bsd = pd.stats;

		foreach (BasicSkillInfo improvedSkill in pd.improvedSkills) {
			improvedSkills.Add (improvedSkill.id);
		}
		foreach (SkillUpgradeInfo skillInfo in pd.skillUpgrades) {
			skillUpgrades.Add (skillInfo.name);
		}
		foreach (Trait trait in pd.traits) {
			if (trait == null) {
				continue;
			}
			traits.Add (trait.id);
		}
		foreach (LongTermBuffEffect buff in pd.longTermBuffs) {
			longTermBuffs.Add (buff.id, buff.startHalfDays);
		}

		traitScores = pd.trait_scores;

		history = pd.playerHistory;
	}


	/// <summary>
	/// Field order here is the file format and must match ReadFromBuffer exactly: name, class as
	/// int, palette index, stats, three lists, two dictionaries, then history.
	/// </summary>
	public void WriteToBuffer (System.IO.BinaryWriter writer)
	{
		writer.Write (playerName);
		writer.Write ((int)playerClass);
		writer.Write (playerPaletteIndex);
		bsd.WriteToBuffer (writer);

		WriteList (writer, improvedSkills);
		WriteList (writer, skillUpgrades);
		WriteList (writer, traits);
		WriteDictionary (writer, traitScores);
		WriteDictionary (writer, longTermBuffs);
		WriteList (writer, history);
	}

	/// <summary>
	/// Writes the count first, then each string; ["a","b"] writes int 2 followed by two
	/// length-prefixed strings.
	/// </summary>
	void WriteList (System.IO.BinaryWriter writer, List<string> list)
	{
		writer.Write (list.Count);
		foreach (string s in list) {
			writer.Write (s);
		}
	}

	/// <summary>
	/// Writes the count, then each key and value in the dictionary's enumeration order.
	/// </summary>
	void WriteDictionary (System.IO.BinaryWriter writer, Dictionary<string, int> dict)
	{
		writer.Write (dict.Count);
		foreach (KeyValuePair<string, int> kv in dict) {
			writer.Write (kv.Key);
			writer.Write (kv.Value);
		}
	}

	public void ReadFromBuffer (System.IO.BinaryReader reader)
	{
		playerName = reader.ReadString ();

		playerClass = (PlayerClass)reader.ReadInt32 ();
		
		playerPaletteIndex = reader.ReadInt32 ();

		bsd = new BaseStatData ();
		bsd.ReadFromBuffer (reader);

		Debug.Log ("Reading improved skills");
		improvedSkills = ReadList (reader);
		Debug.Log ("Reading skill upgrades");
		skillUpgrades = ReadList (reader);
		Debug.Log ("Reading trait names");
		traits = ReadList (reader);
		Debug.Log ("Reading trait scores");
		traitScores = ReadDictionary (reader);
		Debug.Log ("Long Term Buffs");
		longTermBuffs = ReadDictionary (reader);
		Debug.Log ("Reading trait names");
		history = ReadList (reader);

	}

	/// <summary>
	/// Reads the count, then that many strings; a count of 0 gives an empty list.
	/// </summary>
	List<string> ReadList (System.IO.BinaryReader reader)
	{
		int count = reader.ReadInt32 ();
		List<string> list = new List<string> ();
		for (int i = 0; i < count; i++) {
			list.Add (reader.ReadString ());
		}
		return list;
	}

	/// <summary>
	/// Merges into a player whose class data is already set. The saved playerClass is not applied
	/// here, and palette visuals come from that class's paletteSwaps at the saved index. Ids that
	/// no longer resolve are dropped, and items the player already has are not added twice.
	/// </summary>
	public void WriteToPlayerData (PlayerData pd)
	{
		pd.playerName = playerName;
		pd.stats = bsd;

		pd.playerPaletteIndex = playerPaletteIndex;
		pd.color = pd.playerClassData.paletteSwaps [playerPaletteIndex].baseColor;
		pd.portrait = pd.playerClassData.paletteSwaps [playerPaletteIndex].portrait;
		pd.pixelPortrait = pd.playerClassData.paletteSwaps [playerPaletteIndex].pixelPortrait;
		pd.paletteAnimator = pd.playerClassData.paletteSwaps [playerPaletteIndex].animator;

		foreach (string imp in improvedSkills) {
			UpgradeShopData data = pd.playerClassData.upgrades.Find (u => u.improvedSkillInfo != null && u.improvedSkillInfo.id == imp);
			if (data != null) {
				var skillInfo = data.improvedSkillInfo;
				if (skillInfo != null && !pd.improvedSkills.Contains (skillInfo)) {
					pd.improvedSkills.Add (skillInfo);
				}
			}
		}
		foreach (string su in skillUpgrades) {
			UpgradeShopData data = pd.playerClassData.upgrades.Find (u => u.skillUpgradeInfo != null && u.skillUpgradeInfo.name == su);
			if (data != null) {
				var skillInfo = data.skillUpgradeInfo;
				if (skillInfo != null && !pd.skillUpgrades.Contains (skillInfo)) {
					pd.skillUpgrades.Add (skillInfo);
				}
			}
		}
		foreach (string tr in traits) {
			var trait = ResourceLoader.Instance.traits.Find (t => t.id == tr);
			if (trait != null && !pd.traits.Contains (trait)) {
				pd.traits.Add (trait);
			}
		}

		// Skipped when both refer to the same list; otherwise entries the player lacks are
		// appended.
		if (history != pd.playerHistory) {
			foreach (string livingHistory in history) {
				if (!pd.playerHistory.Contains (livingHistory)) {
					pd.playerHistory.Add (livingHistory);
				}
			}
		}

		foreach (KeyValuePair<string, int> ltb in longTermBuffs) {
			var buff = ResourceLoader.Instance.longTermBuffs.Find (b => b.name == ltb.Key);
			// The buff is added only if none of the player's buffs resolves by name to the same
			// BuffData.
			if (pd.longTermBuffs.Find (x => ResourceLoader.Instance.longTermBuffs.Find (b => b.name == x.id) == buff) == null) {
				pd.AddLongTermBuff (new LongTermBuffEffect (buff, ltb.Value, false, false));
			}
		}
	}

	/// <summary>
	/// Dictionary.Add throws if the stream repeats a key.
	/// </summary>
	Dictionary<string, int> ReadDictionary (System.IO.BinaryReader reader)
	{
		int count = reader.ReadInt32 ();
		Dictionary<string, int> dict = new Dictionary<string, int> ();
		for (int i = 0; i < count; i++) {
			dict.Add (reader.ReadString (), reader.ReadInt32 ());
		}
		return dict;
	}

	public PlayerData GeneratePlayerData ()
	{
		var pd = new PlayerData ();

		pd.playerName = playerName;
		pd.playerClass = playerClass;
		// Class data is looked up by the enum's integer value, so playerClassDataList must follow
		// the enum order; a class stored as 2 uses entry 2.
		pd.playerClassData = PlayerManager.Instance.playerClassDataList [(int)pd.playerClass];
		pd.playerPaletteIndex = playerPaletteIndex;

		pd.stats = bsd;
			
		// The player is new, so resolved skills and traits are added without duplicate checks, and
		// unresolved ids are dropped.
		foreach (string imp in improvedSkills) {
			UpgradeShopData data = pd.playerClassData.upgrades.Find (u => u.improvedSkillInfo != null && u.improvedSkillInfo.id == imp);
			if (data != null) {
				var skillInfo = data.improvedSkillInfo;
				if (skillInfo != null) {
					pd.improvedSkills.Add (skillInfo);
				}
			}
		}
		foreach (string su in skillUpgrades) {
			UpgradeShopData data = pd.playerClassData.upgrades.Find (u => u.skillUpgradeInfo != null && u.skillUpgradeInfo.name == su);
			if (data != null) {
				var skillInfo = data.skillUpgradeInfo;
				if (skillInfo != null) {
					pd.skillUpgrades.Add (skillInfo);
				}
			}
		}
		foreach (string tr in traits) {
			var trait = ResourceLoader.Instance.traits.Find (t => t.id == tr);
			if (trait != null) {
				pd.traits.Add (trait);
			}
		}
		pd.trait_scores = traitScores;

		pd.playerHistory = history;

		Debug.Log ("Assigning player history!");
		for (int i = 0; i < history.Count; i++) {
			Debug.Log (history [i]);
		}

		foreach (KeyValuePair<string, int> kv in longTermBuffs) {
			BuffData longTermBuff = ResourceLoader.Instance.longTermBuffs.Find (b => b.name == kv.Key);
			pd.AddLongTermBuff (new LongTermBuffEffect(longTermBuff, kv.Value, false, false));
		}

		Debug.Log ("Generated long term buff! Count : " + longTermBuffs.Count);

		return pd;
	}
}

using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

// One player slot: who plays it, the class, stats, skills, traits and the run's history.
public class PlayerData
{
	public int playerNumber;			// 1-based slot number
	public int playerPaletteIndex;
	public PlayerControls controls;
	public Color color = Color.white;
	public string playerName = "";
	public string pausePlayerChoice;
	public string startingText = "";

	public BaseStatData stats = new BaseStatData();
	public Rewired.Player player;
	public bool playing;
	public bool onlineAwardReceived;

	public Sprite portrait;
	public Sprite pixelPortrait;
	public PlayerClassData playerClassData;
	public PlayerClass playerClass;
	public AnimatorOverrideController paletteAnimator;
	public RuntimeAnimatorController uiAnimator;

	public TrackingInfo trackingInfo = new TrackingInfo();
	public List<TraitQueueInfo> traitQueue = new List<TraitQueueInfo>();
	public List<Trait> traits = new List<Trait>();
	public List<Trait> startingTraits = new List<Trait>();
	public Trait recentTrait;
	public List<string> playerHistory = new List<string>();
	public List<string> eventResultText = new List<string>();
	public Dictionary<string, int> trait_scores = new Dictionary<string, int>();

	public List<BasicSkillInfo> skills = new List<BasicSkillInfo>();
	public List<BasicSkillInfo> comboSkills = new List<BasicSkillInfo>();
	public List<BasicSkillInfo> improvedSkills = new List<BasicSkillInfo>();
	public List<SkillUpgradeInfo> skillUpgrades = new List<SkillUpgradeInfo>();

	public List<LongTermBuffEffect> longTermBuffs = new List<LongTermBuffEffect>();
	public ActiveEffectEvent longTermBuffAdded = new ActiveEffectEvent();

	public Vector2 spawnPos;
	public GameObject prefab;

	public List<AdventureAward> awardsWon = new List<AdventureAward>();
	public AdventureAward selectedAward;

	// the stats each long-term buff was applied to, so removal undoes only what was done
	private Dictionary<LongTermBuffEffect, BaseStatData> appliedBuffs = new Dictionary<LongTermBuffEffect, BaseStatData>();

	// copies the class defaults; resetProgress also clears what a run has gathered (traits, upgrades, history, buffs)
	public void AssignClassData(PlayerClassData classData, bool resetProgress = true)
	{
		if(classData == null)
		{
			return;
		}

		playerClassData = classData;
		playerClass = classData.playerClass;
		playerName = classData.defaultName;
		prefab = classData.prefab;

		stats = classData.stats != null
			? JsonConvert.DeserializeObject<BaseStatData>(JsonConvert.SerializeObject(classData.stats))
			: new BaseStatData();
		stats.DeriveStats(true, true);

		skills = classData.skills != null ? new List<BasicSkillInfo>(classData.skills) : new List<BasicSkillInfo>();
		comboSkills = classData.comboSkills != null ? new List<BasicSkillInfo>(classData.comboSkills) : new List<BasicSkillInfo>();

		if(resetProgress)
		{
			traits.Clear();
			startingTraits.Clear();
			traitQueue.Clear();
			trait_scores.Clear();
			recentTrait = null;
			playerHistory.Clear();
			eventResultText.Clear();
			improvedSkills.Clear();
			skillUpgrades.Clear();
			foreach(LongTermBuffEffect buff in new List<LongTermBuffEffect>(longTermBuffs))
				RemoveLongTermBuff(buff);
			trackingInfo.ResetInfo();

			if(classData.defaultUpgrades != null)
			{
				foreach(UpgradeShopData usd in classData.defaultUpgrades)
				{
					if(usd == null)
					{
						continue;
					}
					if(usd.improvedSkillInfo != null && !improvedSkills.Contains(usd.improvedSkillInfo))
						improvedSkills.Add(usd.improvedSkillInfo);
					if(usd.skillUpgradeInfo != null && !skillUpgrades.Contains(usd.skillUpgradeInfo))
						skillUpgrades.Add(usd.skillUpgradeInfo);
				}
			}
		}

		SetPalette(0);
	}

	public void SetPalette(int index)
	{
		playerPaletteIndex = index;
		if(playerClassData == null || playerClassData.paletteSwaps == null || index < 0 || index >= playerClassData.paletteSwaps.Length)
			return;

		PaletteSwap swap = playerClassData.paletteSwaps[index];
		color = swap.baseColor;
		portrait = swap.portrait;
		pixelPortrait = swap.pixelPortrait;
		paletteAnimator = swap.animator;
	}

	public bool CheckTraitCondition(string traitId)
	{
		return traits.Exists(t => t != null && t.id == traitId);
	}

	public bool CheckStatCondition(Stat stat, int value)
	{
		return stats != null && stats.GetStat(stat) >= value;
	}

	// amount 0 removes the trait at once; otherwise its score drops by amount and it goes when the score runs out.
	// Returns true when the trait was removed.
	public bool RemoveTrait(string traitId, int amount = 0)
	{
		Trait trait = traits.Find(t => t != null && t.id == traitId);
		if(trait == null)
		{
			return false;
		}

		if(amount > 0)
		{
			int score;
			trait_scores.TryGetValue(traitId, out score);
			score -= amount;
			if(score > 0)
			{
				trait_scores[traitId] = score;
				return false;
			}
		}

		traits.Remove(trait);
		trait_scores.Remove(traitId);
		if(recentTrait == trait)
		{
			recentTrait = null;
		}
		AddHistory("-" + traitId);
		return true;
	}

	// isRecent marks the trait as gained during this adventure (shown on the results screen)
	public void InsertTrait(Trait trait, bool isRecent = false)
	{
		if(trait == null)
		{
			return;
		}

		int score;
		trait_scores.TryGetValue(trait.id, out score);
		trait_scores[trait.id] = score + Trait.defaultAddAmount;

		if(!CheckTraitCondition(trait.id))
			traits.Add(trait);
		AddHistory("+" + trait.id);

		if(isRecent)
			recentTrait = trait;
	}

	// the traits that dialogue answers and actions queued are gained and shown on the player's HUD
	public void ProcessTraitQueue()
	{
		foreach(TraitQueueInfo info in traitQueue)
		{
			if(info.trait == null)
			{
				continue;
			}
			Trait trait = new Trait(info.trait);
			InsertTrait(trait, true);
			UIManager.ShowNewTrait(playerNumber, trait);
		}
		traitQueue.Clear();
	}

	// gained and lost traits are kept as +id / -id, the form the myth rules match
	void AddHistory(string entry)
	{
		if(!GetPlayerHistory().Contains(entry))
			playerHistory.Add(entry);
	}

	public void ResetRecentTrait()
	{
		recentTrait = null;
	}

	public List<string> GetPlayerHistory()
	{
		if(playerHistory == null)
		{
			playerHistory = new List<string>();
		}
		return playerHistory;
	}

	public void AddLongTermBuff(LongTermBuffEffect buff)
	{
		if(buff == null)
		{
			return;
		}

		// one of each buff (the save keeps one entry a buff): the new one takes the old one's place, its days renewed
		foreach(LongTermBuffEffect old in longTermBuffs.FindAll(b => b.id == buff.id))
		{
			RemoveLongTermBuff(old);
		}
		longTermBuffs.Add(buff);
		if(controls != null && controls.baseStats != null && controls.baseStats.stats != null)
		{
			buff.Activate(controls);
			appliedBuffs[buff] = controls.baseStats.stats;
		}
		longTermBuffAdded.Invoke(buff);
	}

	public void RemoveLongTermBuff(LongTermBuffEffect buff)
	{
		if(buff == null || !longTermBuffs.Remove(buff))
		{
			return;
		}

		BaseStatData appliedTo;
		if(appliedBuffs.TryGetValue(buff, out appliedTo) && controls != null && controls.baseStats != null && controls.baseStats.stats == appliedTo)
			buff.Deactivate(controls);
		else
			buff.deactivateEvent.Invoke();
		appliedBuffs.Remove(buff);
	}

	// long-term buffs run on calendar half-days: those whose time is up are removed
	public void UpdateLongTermBuffs()
	{
		foreach(LongTermBuffEffect buff in new List<LongTermBuffEffect>(longTermBuffs))
		{
			if(!buff.CheckTimer(controls))
				RemoveLongTermBuff(buff);
			else
				buff.updateEvent.Invoke();
		}
	}
}

/*
 * Holds one character's core attributes, temporary item bonuses and the combat values derived from
 * them, plus current health and energy. Most totals follow one pattern: the base value plus a flat
 * temporary bonus, scaled by one plus a fractional modifier, then truncated to an int. DeriveStats
 * turns the core totals into max health, max energy and the base combat values, so temporary
 * fields should be set before it runs. The Health and Energy setters clamp their input and, for
 * the local player's stats, push the new values over the network. WriteToBuffer and ReadFromBuffer
 * exchange ten ints in a fixed order.
 */
using UnityEngine;
using System;

[Serializable]
public class BaseStatData
{
	
	#region VARIABLES

	//These are temporary modifiers, and they are recalculated when picking up items/etc.
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempAgility;
	/// <summary>
	/// Modifier fields are fractions added to one, so 0.25 scales a total by 1.25 and the default
	/// of zero leaves it unchanged.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempAgilityModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempCharisma;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempCharismaModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempEndurance;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempEnduranceModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempFaith;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempFaithModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempIntellect;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempIntellectModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempSpirit;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempSpiritModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempStrength;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempStrengthModifier;

	//These are our core stats.
	public int agility = 1;
	public int charisma = 1;
	public int endurance = 1;
	public int faith = 1;
	public int intellect = 1;
	public int spirit = 1;
	public int strength = 1;
	public int opals;
	/// <summary>
	/// Not serialized to JSON; DeriveStats with fullHeal writes this field directly, skipping the
	/// clamp and the network sync in the Health setter.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore] public int health;
	/// <summary>
	/// Zero means the unscaled max health of a non-player has not been captured yet; DeriveStats
	/// stores it once so repeated calls scale from the same base.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int baseMaxHealth;
	public int maxHealth;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempMaxHealth;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempMaxHealthModifier;
	/// <summary>
	/// Read and written through Energy, whose setter clamps it to MaxEnergy.
	/// </summary>
	private int energy;
	public int maxEnergy;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempMaxEnergy;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempMaxEnergyModifier;

	//These are derived stats.
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int basePhysAttack = 1;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempPhysAttack;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempPhysAttackModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int baseMagAttack = 1;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempMagAttack;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempMagAttackModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int baseHealPower = 1;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempHealPower;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempHealPowerModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int basePhysDefense = 1;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempPhysDefense;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempPhysDefenseModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int baseMagDefense = 1;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public int tempMagDefense;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempMagDefenseModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float baseEnergyRecoverRate = 1;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempEnergyRecoverRate;
	/// <summary>
	/// DeriveStats replaces this default with 3000 plus 100 per point of TotalAgility.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore] public float baseSpeed = 1500f;
	[Newtonsoft.Json.JsonIgnore] public float tempSpeed;
	public float difficultyModifier = 0.2f;
	[Newtonsoft.Json.JsonIgnore] public float tempSpeedModifier;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float baseAttackSpeed = 1f;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempAttackSpeed;
	[Newtonsoft.Json.JsonIgnore][HideInInspector] public float tempAttackSpeedModifier;

	//extra
	[Newtonsoft.Json.JsonIgnore] public int revivesRemaining = 5;
	[Newtonsoft.Json.JsonIgnore] public bool dead;
	[Newtonsoft.Json.JsonIgnore] public bool isInvincible;
	[Newtonsoft.Json.JsonIgnore] public bool doNotScaleHealth;

	#endregion
	
	#region FUNCTIONS

	/// <summary>
	/// Example: agility 10, tempAgility 2, modifier 0.5 gives 12 * 1.5 = 18; the cast truncates,
	/// and the result never drops below 1.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore] public int TotalAgility { get { return Mathf.Max(1, (int)((agility + tempAgility)*(1+tempAgilityModifier))); } }
	[Newtonsoft.Json.JsonIgnore] public int TotalCharisma { get { return Mathf.Max(1, (int)((charisma + tempCharisma)*(1+tempCharismaModifier))); } }
	[Newtonsoft.Json.JsonIgnore] public int TotalEndurance { get { return Mathf.Max(1, (int)((endurance + tempEndurance)*(1+tempEnduranceModifier))); } }
	[Newtonsoft.Json.JsonIgnore] public int TotalFaith { get { return Mathf.Max(1, (int)((faith + tempFaith)*(1+tempFaithModifier))); } }
	[Newtonsoft.Json.JsonIgnore] public int TotalIntellect { get { return Mathf.Max(1, (int)((intellect + tempIntellect)*(1+tempIntellectModifier))); } }
	/// <summary>
	/// Unlike the other totals, spirit may fall to 0, which makes the energy recovery base in
	/// DeriveStats zero.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore] public int TotalSpirit { get { return Mathf.Max(0, (int)((spirit + tempSpirit)*(1+tempSpiritModifier))); } }
	[Newtonsoft.Json.JsonIgnore] public int TotalStrength { get { return Mathf.Max(1, (int)((strength + tempStrength)*(1+tempStrengthModifier))); } }
	[Newtonsoft.Json.JsonIgnore] public int Health
	{
		get
		{
			return health;
		}
		set
		{
			// Keeps health within 0 to MaxHealth, so the total including temporary bonuses is the
			// cap.
			var stat = Mathf.Clamp(value, 0, MaxHealth);
			if (GameSync.instance && PlayerManager.GetPlayerInSlot(GameSync.instance.localPlayerSlot).stats == this)
			{
				if (GameSync.instance.localPlayerObj != null)
				{
					// A sync is sent only for an actual change, and it carries the current Energy
					// so both values stay paired on the remote side.
					if (stat != health)
					{
						GameSync.instance.localPlayerObj.CallCmdSyncHealthAndEnergy(GameSync.instance.localPlayerSlot, stat, Energy);
					}
				}
			}
			health = stat;
		}
	}
	/// <summary>
	/// No lower bound here, unlike the attribute totals.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]public int MaxHealth { get { return (int)((maxHealth + tempMaxHealth)*(1+tempMaxHealthModifier)); } }
	[Newtonsoft.Json.JsonIgnore]public int Energy
	{
		get
		{
			return energy;
		}
		set
		{
			// Clamped to the total MaxEnergy, including temporary bonuses.
			var stat = Mathf.Clamp(value, 0, MaxEnergy);
			if (GameSync.instance && PlayerManager.GetPlayerInSlot(GameSync.instance.localPlayerSlot)?.stats == this)
			{
				if (GameSync.instance.localPlayerObj != null)
				{
					// Only drops in energy are synced; increases such as regeneration change the
					// local value without sending a command.
					if (stat < energy)
					{
						GameSync.instance.localPlayerObj.CallCmdSyncHealthAndEnergy(GameSync.instance.localPlayerSlot, Health, stat);
					}
				}
			}
			energy = stat;
		}
	}
	[Newtonsoft.Json.JsonIgnore]
	public int MaxEnergy
	{
		// The getter returns the scaled total, but the setter writes the raw maxEnergy field, so
		// reading back after a set can differ when temporary values are nonzero.
		get { return (int)((maxEnergy + tempMaxEnergy) * (1f + tempMaxEnergyModifier)); }
		set { maxEnergy = value; }
	}
	/// <summary>
	/// Example: base 5, temp 0, modifier 0.3 gives 6.5, truncated to 6.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]public int PhysAttack { get { return (int)((basePhysAttack + tempPhysAttack)*(1+tempPhysAttackModifier)); } }
	[Newtonsoft.Json.JsonIgnore]public int MagAttack { get { return (int)((baseMagAttack + tempMagAttack)*(1+tempMagAttackModifier)); } }
	[Newtonsoft.Json.JsonIgnore]public int HealPower { get { return (int)((baseHealPower + tempHealPower)*(1+tempHealPowerModifier)); } }
	[Newtonsoft.Json.JsonIgnore]public int PhysDefense { get { return (int)((basePhysDefense + tempPhysDefense)*(1+tempPhysDefenseModifier)); } }
	[Newtonsoft.Json.JsonIgnore]public int MagDefense { get { return (int)((baseMagDefense + tempMagDefense)*(1+tempMagDefenseModifier)); } }
	[Newtonsoft.Json.JsonIgnore]public float EnergyRecoveryRate { get { return (baseEnergyRecoverRate + tempEnergyRecoverRate); } }
	[Newtonsoft.Json.JsonIgnore]public float Speed { get { return (baseSpeed + tempSpeed) * (1f+tempSpeedModifier); } }
	[Newtonsoft.Json.JsonIgnore]public float AttackSpeed { get { return (baseAttackSpeed + tempAttackSpeed) * (1f+tempAttackSpeedModifier); } }

	/// <summary>
	/// Any type other than Physical or Magical, such as Unblockable, falls back to physical attack.
	/// </summary>
	public int GetAttack(AttackType type) {
		switch(type) {
			case AttackType.Physical: return PhysAttack;
			case AttackType.Magical: return MagAttack;
		}
		return PhysAttack;
	}
	/// <summary>
	/// Unblockable and unmatched types return 0 so no defense reduces the hit.
	/// </summary>
	public int GetDef(AttackType type) {
		switch(type) {
			case AttackType.Physical: return PhysDefense;
			case AttackType.Magical: return MagDefense;
			case AttackType.Unblockable: return 0;
		}
		return 0;
	}
	/// <summary>
	/// Sets AtkPower, DefPower, and MaxHealth based on the contents of our stats and variable multipliers
	/// </summary>
	/// <param name="isPlayer">If set to <c>true</c>, this is the player's stats.</param>
	public void DeriveStats(bool isPlayer, bool fullHeal = false)
	{
		// Players get 70 plus TotalEndurance; non-players keep their set max health unless scaled
		// below.
		if (isPlayer)
		{
			maxHealth = 70 + TotalEndurance;
		}
		else
		{
			if(!doNotScaleHealth)
			{
	            // Captures the configured value on the first call so later calls do not compound
	            // the scaling.
	            if (baseMaxHealth == 0)
	                baseMaxHealth = maxHealth;

	            if(PlayerManager.Instance != null)
	            {
	                // Each player beyond the first adds half the base. Example: 3 players gives
	                // adj 2, so base 100 becomes 100 * 2 = 200. With PlayerManager.Instance null,
	                // maxHealth stays unchanged.
	                int playerCountAdj = PlayerManager.PlayerCount - 1;
	                maxHealth = Mathf.FloorToInt(baseMaxHealth * (1f + 0.5f * playerCountAdj));
	            }
			}
		}
		// Example: TotalFaith 10 gives maxEnergy 100, which MaxEnergy then scales by the temporary
		// energy fields.
		maxEnergy = 90 + TotalFaith;
		
		if (fullHeal)
		{
			// Uses the raw maxHealth, not MaxHealth, and bypasses the sync, while Energy goes
			// through its clamping and syncing setter.
			health = maxHealth;
			Energy = maxEnergy;
		}
		
		// Example: TotalStrength 9 gives 4.5, truncated to 4; TotalEndurance 12 gives defenses of
		// 2 each.
		basePhysAttack = (int)(TotalStrength / 2f);
		baseMagAttack = (int)(TotalIntellect / 2f);
		basePhysDefense = (int)(TotalEndurance / 5f);
		baseMagDefense = (int)(TotalEndurance / 5f);
		// Both branches use the same formula; agility 5 gives 3500.
		if (isPlayer)
		{
			baseSpeed = 3000 + TotalAgility * 100;
		}
		else
		{
			baseSpeed = 3000 + TotalAgility * 100;
		}
		baseAttackSpeed = 1f;
		// Example: TotalSpirit 10 gives 0.7.
		baseEnergyRecoverRate = TotalSpirit * 0.07f;
	}

	/// <summary>
	/// Returns the raw attribute without temporary bonuses; an unmatched Stat returns 0.
	/// </summary>
	public int GetStat(Stat stat)
	{
		int value = 0;
		switch (stat)
		{
		case Stat.Agility:
			value = agility;
			break;
		case Stat.Charm:
			value = charisma;
			break;
		case Stat.Endurance:
			value = endurance;
			break;
		case Stat.Faith:
			value = faith;
			break;
		case Stat.Intellect:
			value = intellect;
			break;
		case Stat.Spirit:
			value = spirit;
			break;
		case Stat.Strength:
			value = strength;
			break;
		}
		
		return value;
	}
	
	/// <summary>
	/// Returns the localized name of an associated player stat
	/// </summary>
	/// <returns>The statName.</returns>
	/// <param name="stat">Stat.</param>
	public static string GetStatName(Stat stat)
	{
		// The localization key is "PlayerInfo/" followed by the enum member's name.
		return I2.Loc.ScriptLocalization.Get("PlayerInfo/" + stat.ToString());
	}

	public static string GetDerivedStatName(DerivedStat stat)
	{
		// None and unmatched values return this empty string; the other cases either use the enum
		// name or a fixed key under "PlayerInfo/".
		string output = string.Empty;
		switch (stat)
		{
		case DerivedStat.None:
			break;
		case DerivedStat.MaxHealth:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/" + stat.ToString());
			break;
		case DerivedStat.MaxEnergy:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/" + stat.ToString());
			break;
		case DerivedStat.PhysAttack:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/PhysicalDmg");
			break;
		case DerivedStat.MagAttack:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/MagicalDmg");
			break;
		case DerivedStat.PhysDefense:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/" + stat.ToString());
			break;
		case DerivedStat.MagDefense:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/" + stat.ToString());
			break;
		case DerivedStat.HealPower:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/Health");
			break;
		case DerivedStat.EnRecovery:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/EnergyRegen");
			break;
		case DerivedStat.Speed:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/" + stat.ToString());
			break;
		case DerivedStat.AttackSpeed:
			output = I2.Loc.ScriptLocalization.Get("PlayerInfo/" + stat.ToString());
			break;
		default:
			break;
		}
		return output;
	}

	#region NETWORKING
	/// <summary>
	/// Writes ten Int32 values; ReadFromBuffer must read them in exactly this order. Health,
	/// energy, temporary fields and derived bases are not sent.
	/// </summary>
	public void WriteToBuffer(System.IO.BinaryWriter writer)
	{
		writer.Write((Int32)agility);
		writer.Write((Int32)charisma);
		writer.Write((Int32)endurance);
		writer.Write((Int32)faith);
		writer.Write((Int32)intellect);
		writer.Write((Int32)spirit);
		writer.Write((Int32)strength);
		writer.Write((Int32)opals);
		writer.Write((Int32)maxHealth);
		writer.Write((Int32)maxEnergy);
	}
	/// <summary>
	/// Restores only the ten written fields and does not recompute derived values; the reader must
	/// be positioned at the first of them.
	/// </summary>
	public void ReadFromBuffer(System.IO.BinaryReader reader)
	{
		agility = reader.ReadInt32();
		charisma = reader.ReadInt32();
		endurance = reader.ReadInt32();
		faith = reader.ReadInt32();
		intellect = reader.ReadInt32();
		spirit = reader.ReadInt32();
		strength = reader.ReadInt32();
		opals = reader.ReadInt32();
		maxHealth = reader.ReadInt32();
		maxEnergy = reader.ReadInt32();
	}
	#endregion
	#endregion
}

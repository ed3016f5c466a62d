/*
 * Applies a data-driven buff or debuff to a character. Init copies the durations, tick settings,
 * per-tick health and energy amounts and stat change lists from a BuffData. Activate adds each
 * listed change into the character's temporary stat fields and re-derives stats, and Deactivate
 * subtracts the same amounts and re-derives again. Flat changes go into integer temp fields and
 * percentage changes into fractional temp modifier fields, most of them scaled by a shared
 * multiplier. ActivateOnTick handles the periodic part by sending a heal or damage message and
 * adding energy.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffEffect : ActiveEffect
{	
	/// <summary>
	/// Per-tick health change used only by ActivateOnTick: positive heals, negative damages, and
	/// zero sends nothing.
	/// </summary>
	public int healthAmount;
	/// <summary>
	/// Per-tick energy change, added to current energy on every tick whatever its sign.
	/// </summary>
	public int energyAmount;

	public Sprite icon;

	/// <summary>
	/// Primary stat changes; each entry's mode picks flat or percentage handling in both Activate
	/// and Deactivate.
	/// </summary>
	public List<StatValuePair> statChanges = new List<StatValuePair>();

	/// <summary>
	/// Derived stat changes; a MaxHealth entry also adjusts current health when it is applied or
	/// removed.
	/// </summary>
	public List<DerivedStatValuePair> derivedStatChanges = new List<DerivedStatValuePair>();


	/// <summary>
	/// Scale for the stat changes. It starts at 1 and Init adds its argument, so the default 0
	/// leaves 1.0 and passing 0.5 gives 1.5; the parameterless constructor keeps 1.
	/// </summary>
	private float modifier = 1;

	public BuffEffect() {}

	public BuffEffect(BuffData data, float modifier = 0) {
		Init(data, modifier);
	}
	
	/// <summary>
	/// Returns early on null data, leaving every field at its default. useTimer is only ever set to
	/// true here, never cleared, so a zero or negative duration keeps whatever value it already
	/// had. The change lists are taken from data as they are, not copied here.
	/// </summary>
	protected void Init(BuffData data, float modifier = 0) {
		if(data == null) return;

		this.id = data.name;
		this.timer = this.duration = data.duration;
		if(data.duration > 0) {
			this.useTimer = true;
		}
		this.tick = data.tick;
		this.useTickTimer = (data.tick > 0);
		this.healthAmount = data.healthChangeAmount;
		this.energyAmount = data.energyChangeAmount;
		this.statChanges = data.statChanges;
		this.derivedStatChanges = data.derivedStatChanges;
		
		this.modifier += modifier;

		this.icon = data.icon;
		this.hiddenFromUI = data.hiddenFromUI;
	}
	
	/// <summary>
	/// Returns without changes if the manager, its stats or its GameObject is missing. Each entry
	/// adds into the temp fields, so calling Activate twice stacks the change, and it takes two
	/// Deactivate calls to undo it.
	/// </summary>
	public override void Activate(BaseMovementManager bmm) {
		if(bmm == null || bmm.baseStats == null || bmm.baseStats.stats == null || bmm.gameObject == null) return;

		foreach(StatValuePair svp in statChanges) {
			// A flat change is scaled and then truncated to int: a value of 20 with modifier 1.5
			// adds 30, and a value of 5 adds 7 because 7.5 truncates toward zero.
			if(svp.mode == StatMode.Normal) {
				switch(svp.stat) {
				case Stat.Agility:
					bmm.baseStats.stats.tempAgility += (int)(svp.value*modifier);
					break;
				case Stat.Charm:
					bmm.baseStats.stats.tempCharisma += (int)(svp.value*modifier);
					break;
				case Stat.Endurance:
					bmm.baseStats.stats.tempEndurance += (int)(svp.value*modifier);
					break;
				case Stat.Faith:
					bmm.baseStats.stats.tempFaith += (int)(svp.value*modifier);
					break;
				case Stat.Intellect:
					bmm.baseStats.stats.tempIntellect += (int)(svp.value*modifier);
					break;
				case Stat.Spirit:
					bmm.baseStats.stats.tempSpirit += (int)(svp.value*modifier);
					break;
				case Stat.Strength:
					bmm.baseStats.stats.tempStrength += (int)(svp.value*modifier);
					break;
				}
			} else if(svp.mode == StatMode.Percentage) {
				// Percentages are stored as fractions, so a value of 20 with modifier 1.5 adds 0.3
				// to the temp modifier.
				switch(svp.stat) { 
				case Stat.Agility:
					bmm.baseStats.stats.tempAgilityModifier += svp.value*modifier/100f;
					break;
				case Stat.Charm:
					bmm.baseStats.stats.tempCharismaModifier += svp.value*modifier/100f;
					break;
				case Stat.Endurance:
					bmm.baseStats.stats.tempEnduranceModifier += svp.value*modifier/100f;
					break;
				case Stat.Faith:
					bmm.baseStats.stats.tempFaithModifier += svp.value*modifier/100f;
					break;
				case Stat.Intellect:
					bmm.baseStats.stats.tempIntellectModifier += svp.value*modifier/100f;
					break;
				case Stat.Spirit:
					bmm.baseStats.stats.tempSpiritModifier += svp.value*modifier/100f;
					break;
				case Stat.Strength:
					bmm.baseStats.stats.tempStrengthModifier += svp.value*modifier/100f;
					break;
				}
			}
		}

		
		foreach(DerivedStatValuePair svp in derivedStatChanges) {
			if(svp.mode == StatMode.Normal) {
				switch(svp.stat) {
				case DerivedStat.MaxHealth:
					// Max health is read before the temp value changes so that the heal below can
					// measure how much it moved.
					int maxHealth = bmm.baseStats.stats.MaxHealth;
					bmm.baseStats.stats.tempMaxHealth += (int)svp.value;
					// heal for the difference
					bmm.baseStats.stats.Health += bmm.baseStats.stats.MaxHealth - maxHealth;
					break;
				case DerivedStat.MaxEnergy:
					bmm.baseStats.stats.tempMaxEnergy += (int)(svp.value*modifier);
					break;
				case DerivedStat.PhysAttack:
					bmm.baseStats.stats.tempPhysAttack += (int)(svp.value*modifier);
					break;
				case DerivedStat.MagAttack:
					bmm.baseStats.stats.tempMagAttack += (int)(svp.value*modifier);
					break;
				case DerivedStat.HealPower:
					bmm.baseStats.stats.tempHealPower += (int)(svp.value*modifier);
					break;
				case DerivedStat.PhysDefense:
					bmm.baseStats.stats.tempPhysDefense += (int)(svp.value*modifier);
					break;
				case DerivedStat.MagDefense:
					bmm.baseStats.stats.tempMagDefense += (int)(svp.value*modifier);
					break;
				case DerivedStat.EnRecovery:
					bmm.baseStats.stats.tempEnergyRecoverRate += (int)(svp.value*modifier);
					break;
				case DerivedStat.Speed:
					bmm.baseStats.stats.tempSpeed += (int)(svp.value*modifier);
					break;
				case DerivedStat.AttackSpeed:
					bmm.baseStats.stats.tempAttackSpeed += (int)(svp.value*modifier);
					break;
				}
			} else if(svp.mode == StatMode.Percentage) {
				switch(svp.stat) {
				case DerivedStat.MaxHealth:
					// Same before-and-after capture as the flat case, applied to the fractional
					// max health modifier.
					int maxHealth = bmm.baseStats.stats.MaxHealth;
					bmm.baseStats.stats.tempMaxHealthModifier += svp.value*modifier/100f;
					// heal for the difference
					bmm.baseStats.stats.Health += bmm.baseStats.stats.MaxHealth - maxHealth;
					break;
				case DerivedStat.MaxEnergy:
					bmm.baseStats.stats.tempMaxEnergyModifier += svp.value*modifier/100f;
					break;
				case DerivedStat.PhysAttack:
					bmm.baseStats.stats.tempPhysAttackModifier += svp.value*modifier/100f;
					break;
				case DerivedStat.MagAttack:
					bmm.baseStats.stats.tempMagAttackModifier += svp.value*modifier/100f;
					break;
				case DerivedStat.HealPower:
					bmm.baseStats.stats.tempHealPowerModifier += svp.value*modifier/100f;
					break;
				case DerivedStat.PhysDefense:
					bmm.baseStats.stats.tempPhysDefenseModifier += svp.value*modifier/100f;
					break;
				case DerivedStat.MagDefense:
					bmm.baseStats.stats.tempMagDefenseModifier += svp.value*modifier/100f;
					break;
				case DerivedStat.EnRecovery:
					bmm.baseStats.stats.tempEnergyRecoverRate += svp.value*modifier/100f;
					break;
				case DerivedStat.Speed:
					bmm.baseStats.stats.tempSpeedModifier += svp.value*modifier/100f;
					break;
				case DerivedStat.AttackSpeed:
					bmm.baseStats.stats.tempAttackSpeedModifier += svp.value*modifier/100f;
					break;
				}
			}
		}
		
		// Recomputes derived values from the updated temp fields; the flag tells DeriveStats
		// whether this manager is tagged Player.
		bmm.baseStats.stats.DeriveStats(bmm.tag=="Player");

		// Animator playback speed follows the freshly derived attack speed, so animations speed up
		// or slow down with the buff.
		if(bmm.animator != null) {
			bmm.animator.speed = bmm.baseStats.stats.AttackSpeed;
		}
	}

	/// <summary>
	/// Mirrors Activate: each case subtracts what Activate added, with the same scaling and
	/// truncation, so a flat 20 at modifier 1.5 removes 30 again. This balances only if the lists
	/// and modifier are the same as when Activate ran. Base teardown runs last.
	/// </summary>
	public override void Deactivate(BaseMovementManager bmm) {
		if(bmm == null || bmm.baseStats == null || bmm.baseStats.stats == null || bmm.gameObject == null) return;

		foreach(StatValuePair svp in statChanges) {
			if(svp.mode == StatMode.Normal) {
				switch(svp.stat) {
				case Stat.Agility:
					bmm.baseStats.stats.tempAgility -= (int)(svp.value*modifier);
					break;
				case Stat.Charm:
					bmm.baseStats.stats.tempCharisma -= (int)(svp.value*modifier);
					break;
				case Stat.Endurance:
					bmm.baseStats.stats.tempEndurance -= (int)(svp.value*modifier);
					break;
				case Stat.Faith:
					bmm.baseStats.stats.tempFaith -= (int)(svp.value*modifier);
					break;
				case Stat.Intellect:
					bmm.baseStats.stats.tempIntellect -= (int)(svp.value*modifier);
					break;
				case Stat.Spirit:
					bmm.baseStats.stats.tempSpirit -= (int)(svp.value*modifier);
					break;
				case Stat.Strength:
					bmm.baseStats.stats.tempStrength -= (int)(svp.value*modifier);
					break;
				}
			} else if(svp.mode == StatMode.Percentage) {
				switch(svp.stat) { 
				case Stat.Agility:
					bmm.baseStats.stats.tempAgilityModifier -= svp.value*modifier/100f;
					break;
				case Stat.Charm:
					bmm.baseStats.stats.tempCharismaModifier -= svp.value*modifier/100f;
					break;
				case Stat.Endurance:
					bmm.baseStats.stats.tempEnduranceModifier -= svp.value*modifier/100f;
					break;
				case Stat.Faith:
					bmm.baseStats.stats.tempFaithModifier -= svp.value*modifier/100f;
					break;
				case Stat.Intellect:
					bmm.baseStats.stats.tempIntellectModifier -= svp.value*modifier/100f;
					break;
				case Stat.Spirit:
					bmm.baseStats.stats.tempSpiritModifier -= svp.value*modifier/100f;
					break;
				case Stat.Strength:
					bmm.baseStats.stats.tempStrengthModifier -= svp.value*modifier/100f;
					break;
				}
			}
		}
		
		foreach(DerivedStatValuePair svp in derivedStatChanges) {
			if(svp.mode == StatMode.Normal) {
				switch(svp.stat) {
				case DerivedStat.MaxHealth:
					bmm.baseStats.stats.tempMaxHealth -= (int)svp.value;
					// keep health within the lowered maximum
					bmm.baseStats.stats.Health = bmm.baseStats.stats.Health;
					break;
				case DerivedStat.MaxEnergy:
					bmm.baseStats.stats.tempMaxEnergy -= (int)(svp.value*modifier);
					break;
				case DerivedStat.PhysAttack:
					bmm.baseStats.stats.tempPhysAttack -= (int)(svp.value*modifier);
					break;
				case DerivedStat.MagAttack:
					bmm.baseStats.stats.tempMagAttack -= (int)(svp.value*modifier);
					break;
				case DerivedStat.HealPower:
					bmm.baseStats.stats.tempHealPower -= (int)(svp.value*modifier);
					break;
				case DerivedStat.PhysDefense:
					bmm.baseStats.stats.tempPhysDefense -= (int)(svp.value*modifier);
					break;
				case DerivedStat.MagDefense:
					bmm.baseStats.stats.tempMagDefense -= (int)(svp.value*modifier);
					break;
				case DerivedStat.EnRecovery:
					bmm.baseStats.stats.tempEnergyRecoverRate -= (int)(svp.value*modifier);
					break;
				case DerivedStat.Speed:
					bmm.baseStats.stats.tempSpeed -= (int)(svp.value*modifier);
					break;
				case DerivedStat.AttackSpeed:
					bmm.baseStats.stats.tempAttackSpeed -= (int)(svp.value*modifier);
					break;
				}
			} else if(svp.mode == StatMode.Percentage) {
				switch(svp.stat) {
				case DerivedStat.MaxHealth:
					bmm.baseStats.stats.tempMaxHealthModifier -= svp.value*modifier/100f;
					// keep health within the lowered maximum
					bmm.baseStats.stats.Health = bmm.baseStats.stats.Health;
					break;
				case DerivedStat.MaxEnergy:
					bmm.baseStats.stats.tempMaxEnergyModifier -= svp.value*modifier/100f;
					break;
				case DerivedStat.PhysAttack:
					bmm.baseStats.stats.tempPhysAttackModifier -= svp.value*modifier/100f;
					break;
				case DerivedStat.MagAttack:
					bmm.baseStats.stats.tempMagAttackModifier -= svp.value*modifier/100f;
					break;
				case DerivedStat.HealPower:
					bmm.baseStats.stats.tempHealPowerModifier -= svp.value*modifier/100f;
					break;
				case DerivedStat.PhysDefense:
					bmm.baseStats.stats.tempPhysDefenseModifier -= svp.value*modifier/100f;
					break;
				case DerivedStat.MagDefense:
					bmm.baseStats.stats.tempMagDefenseModifier -= svp.value*modifier/100f;
					break;
				case DerivedStat.EnRecovery:
					bmm.baseStats.stats.tempEnergyRecoverRate -= svp.value*modifier/100f;
					break;
				case DerivedStat.Speed:
					bmm.baseStats.stats.tempSpeedModifier -= svp.value*modifier/100f;
					break;
				case DerivedStat.AttackSpeed:
					bmm.baseStats.stats.tempAttackSpeedModifier -= svp.value*modifier/100f;
					break;
				}
			}
		}

		if(bmm.animator != null) {
			bmm.animator.speed = bmm.baseStats.stats.AttackSpeed;
		}

		bmm.baseStats.stats.DeriveStats(bmm.tag=="Player");

		base.Deactivate(bmm);
	}
	
	/// <summary>
	/// Returns false without doing anything when the manager or its stats are missing; otherwise
	/// the result comes from the base tick handling.
	/// </summary>
	public override bool ActivateOnTick(BaseMovementManager bmm) {
		if(bmm == null || bmm.baseStats == null || bmm.baseStats.stats == null || bmm.gameObject == null) return false;


		// The target acts as its own source, and both positions are its own position.
		DamageInfo di = new DamageInfo(bmm.transform, AttackType.Unblockable, bmm.transform.position, bmm.transform.position, healthAmount);
		// Flips the sign of the stored amount, so a healthAmount of -10, if stored as given,
		// reaches the Damage handler as 10.
		di.damageData.damageAmount *= -1;
		// Zero sends no message. DontRequireReceiver means there is no error when no component on
		// the object has a matching method.
		if(healthAmount > 0) {
            bmm.SendMessage("Heal", di, SendMessageOptions.DontRequireReceiver);
		} else if(healthAmount < 0) {
            bmm.SendMessage("Damage", di, SendMessageOptions.DontRequireReceiver);
		}

		// Energy changes every tick, even when healthAmount is zero.
		bmm.baseStats.stats.Energy += energyAmount;

		return base.ActivateOnTick(bmm);
	}
}

/*
 * Assembles the DamageData for one hit and remembers which player dealt it. The skill and explicit
 * constructors both chain to the default one, pass the source through SetSource, and finish with
 * CalcKnockback. SourcePlayerControls turns the stored slot back into a player.
 */
using UnityEngine;

// One hit on its way to a target (sent with SendMessage "Damage"/"Heal"/"Die"): the DamageData plus who dealt it.
public class DamageInfo
{
	public DamageData damageData;

	private PlayerControls sourceControls;

	/// <summary>
	/// A slot of -1 means no player dealt the hit. The other constructors start from here, except
	/// the copy constructor.
	/// </summary>
	public DamageInfo()
	{
		damageData.damageSourcePlayerSlot = -1;
	}

	/// <summary>
	/// Takes the data as given, slot included; sourceControls stays null, so SourcePlayerControls
	/// resolves the player from the slot alone.
	/// </summary>
	public DamageInfo(DamageData damageData)
	{
		this.damageData = damageData;
	}

	// a hit by a character's skill: amount from the attacker's attack stat and the skill's multiplier
	public DamageInfo(BaseMovementManager source, BasicSkillInfo skill, SkillUpgradeAggregateData aggregateData = null) : this()
	{
		AttackSkillInfo attack = skill as AttackSkillInfo;
		// A skill that is not an AttackSkillInfo counts as Magical, with multiplier 1.
		damageData.type = attack != null ? attack.type : AttackType.Magical;

		float multiplier = attack != null ? attack.damageMultiplier : 1f;
		if(aggregateData != null)
			multiplier += aggregateData.damageMultiplierBonus;

		if(source != null)
		{
			SetSource(source.transform);
			if(source.baseStats != null && source.baseStats.stats != null)
			{
				int amount = Mathf.RoundToInt(source.baseStats.stats.GetAttack(damageData.type) * multiplier);
				// Example: attack 10 with multiplier 0.04 rounds to 0 and is raised to 1. A zero
				// or negative multiplier keeps the rounded value.
				damageData.damageAmount = (multiplier > 0) ? Mathf.Max(1, amount) : amount;
			}
		}

		if(attack != null)
		{
			damageData.knockbackAmount = attack.knockback;
			damageData.hurtPauseDuration = attack.hurtPauseDuration;
			damageData.stunDuration = attack.stunDuration;
			damageData.ignoreShields = attack.ignoreShields;
			damageData.ignoreIFrames = attack.ignoreIFrames;
		}

		// SetSource put source and target at the same point, so the knockback direction here is
		// zero unless targetPos is changed and CalcKnockback runs again.
		CalcKnockback();
	}

	public DamageInfo(Transform source, AttackType type, Vector2 sourcePos, Vector2 targetPos, int damage = 0, float knockback = 0,
		Vector2? impactPos = null, float hurtPause = 0, float stun = 0, bool ignoreShields = false, bool ignoreIFrames = false) : this()
	{
		SetSource(source);
		damageData.type = type;
		damageData.sourcePos = sourcePos;
		damageData.targetPos = targetPos;
		// With no impact point given, the impact is at the target.
		damageData.impactPosition = impactPos.HasValue ? impactPos.Value : targetPos;
		damageData.damageAmount = damage;
		damageData.knockbackAmount = knockback;
		damageData.hurtPauseDuration = hurtPause;
		damageData.stunDuration = stun;
		damageData.ignoreShields = ignoreShields;
		damageData.ignoreIFrames = ignoreIFrames;
		CalcKnockback();
	}

	// the attacking player, or null when the hit does not come from a player
	public PlayerControls SourcePlayerControls
	{
		get
		{
			// The cached controls are used only while their slot still matches; otherwise the
			// player is looked up by slot.
			if(sourceControls != null && sourceControls.playerNumber - 1 == damageData.damageSourcePlayerSlot)
				return sourceControls;
			if(damageData.damageSourcePlayerSlot >= 0)
				return PlayerManager.GetPlayerControlsInSlot(damageData.damageSourcePlayerSlot);
			return null;
		}
	}

	// knockback pushes away from the source, along source -> target
	public void CalcKnockback()
	{
		Vector2 dir = damageData.targetPos - damageData.sourcePos;
		// Very short vectors give zero direction instead of normalizing a near-zero length.
		damageData.knockbackDirection = dir.sqrMagnitude > 0.000001f ? dir.normalized : Vector2.zero;
		damageData.knockbackForce = damageData.knockbackDirection * damageData.knockbackAmount;
	}

	private void SetSource(Transform source)
	{
		if(source == null)
		{
			return;
		}
		damageData.sourcePos = source.position;
		damageData.targetPos = source.position;
		damageData.impactPosition = source.position;
		sourceControls = source.GetComponent<PlayerControls>();
		// playerNumber counts from 1 and slots count from 0, so player 1 is slot 0.
		if(sourceControls != null)
			damageData.damageSourcePlayerSlot = sourceControls.playerNumber - 1;
	}
}

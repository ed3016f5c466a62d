/*
 * Core combat and character enums, plus the DamageData packet that carries one hit's amount,
 * knockback, stun, positions and bypass flags. GeneratedNetworkCode serializes DamageData field by
 * field in this declaration order.
 */
using UnityEngine;

public enum ButtonState {None, Held, Down, Up};
/// <summary>
/// Uses powers of two so directions combine as bit flags; for example, South | East = 9, and None
/// means no bits are set.
/// </summary>
public enum Directions {None = 0, South = 1, West = 2, North = 4, East = 8};
public enum DiagDirections {NW, NE, SW, SE};
public enum AttackType {Physical, Magical, Unblockable}
public enum StatMinMaxModifying { Min, Max, Both }
public enum ModRarity { tier1, tier2, tier3 }
public enum Difficulty {EASY, NORMAL, HARD }

public enum DerivedStat { None, MaxHealth, MaxEnergy, PhysAttack, MagAttack, HealPower, PhysDefense, MagDefense, EnRecovery, Speed, AttackSpeed}

[System.Serializable]
public struct DerivedStatValuePair
{
    public DerivedStat stat;
    public StatMode mode;
    public float value;
}

[System.Serializable]
public struct DamageData
{
    //Damage Value
    public bool fromServer;
    public int damageSourcePlayerSlot;
    public AttackType type;
    public int damageAmount;
    public float knockbackAmount;
    public float hurtPauseDuration;
    public float stunDuration;
    public bool isFreezing;
    //Knockback Direction
    public Vector2 knockbackDirection;

    public Vector2 sourcePos;
    public Vector2 targetPos;
    public Vector2 knockbackForce;

    //Visuals
    public Vector3 impactPosition;

    //Bypassing Effects
    public bool ignoreShields;
    public bool ignoreIFrames;
}

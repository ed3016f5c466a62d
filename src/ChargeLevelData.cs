/*
 * Serializable settings for one charge level: cost, charge time and attack modifiers.
 */
using System;

[Serializable]
public class ChargeLevelData
{
	public int cost;
	public float requiredChargeTime;
	public int attackModifier;
	public int knockback;
	public float colliderModifier;

	public float directForce;
	public float directForceDuration;
}

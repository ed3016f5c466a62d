/*
 * A charge that, once attached, stops taking space and claims the target's single protectingCharge
 * slot if it is free. If the slot later holds anything other than this charge, the charge
 * activates itself. On ending, it clears the slot only if it still holds it.
 */
using UnityEngine;

public class SongweaverChargeProtection : SongweaverCharge
{
    private bool started = false;
    private const float triggerBuffer = 0.5f;
    private const int staminaRegen = 30;

    protected override void OnChargeEffectBegin()
    {
        // With TakesSpace off, FindOpenSpotNear neither moves this charge nor pushes other charges
        // away from it.
        TakesSpace = false;
    }

    protected override void OnChargeEffectUpdate()
    {
        if (IsControlledHere)
        {
            // A charge that finds the slot taken never claims it and keeps checking on later
            // updates.
            if (!started && Target.baseStats.protectingCharge == null)
            {
                started = true;
                Target.baseStats.protectingCharge = this;
            }

            // Fires only after this charge has claimed the slot and the slot now holds a different
            // value, including null.
            if (started && Target.baseStats.protectingCharge != this)
            {
                // something else is already protecting this
                SongweaverChargeRemote.ChargeActivate(this);
            }
        }
    }

    protected override void OnChargeEffectEnd()
    {
        if (IsControlledHere && Target != null && Target.baseStats.protectingCharge == this)
        {
            Target.baseStats.protectingCharge = null;
        }
    }
}

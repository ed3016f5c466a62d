/*
 * A charge that, once attached, gives its target 30 energy a single time, but only when the target
 * is missing more than that, and then activates.
 */
using UnityEngine;

public class SongweaverChargeSpirit : SongweaverCharge
{
    private bool usedUp = false;
    private const int staminaRegen = 30;

    protected override void OnChargeEffectUpdate()
    {
        if (IsControlledHere && !usedUp)
        {
            var playerStats = Target.baseStats.stats;
            // With MaxEnergy 100 and Energy 65 the gap is 35, so energy becomes 95; at Energy 75
            // the gap is 25 and the charge keeps waiting.
            if (playerStats.MaxEnergy - playerStats.Energy > staminaRegen)
            {
                usedUp = true;
                playerStats.Energy += staminaRegen;
                SongweaverChargeRemote.ChargeActivate(this);
            }
        }
    }
}

/*
 * Controlled reticle attack: when the reticle triggers, it passes the caster and fireballSelfBuff
 * to the reticle if that buff is set. It then starts the volley and only afterwards deducts the
 * activation cost, less any upgrade reduction.
 */
using UnityEngine;

public class SunCultistSolarPrayer : SkillControllableProjectileAttack
{
    public BuffData fireballSelfBuff;

    protected override void OnReticleTrigger(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData, ControllableProjectileLogic reticle)
    {
        if (fireballSelfBuff != null)
        {
            SunCultistSolarPrayerReticle solarReticle = reticle.GetComponent<SunCultistSolarPrayerReticle>();
            solarReticle.SelfBuffTarget = bmm;
            solarReticle.SelfBuff = fireballSelfBuff;
        }

        reticle.DoVolley();

        bmm.baseStats.stats.Energy -= activateCost - (aggregateData != null ? aggregateData.activeCostReduction : 0);
    }
}

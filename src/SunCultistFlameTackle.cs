/*
 * Charged flame tackle: SetupSkill readies the character's LinearSpawner on the network.
 * DelayedActivateSkill resets the charge speed; for a charge of at least 0.5 s it also enables the
 * spawner and adds the upgrade dash-force bonus. On deactivation the spawner stops. If the spawner
 * had been enabled and explodeOnFinish is set, an explosion prefab spawns and every collider
 * within attackRadius takes damage and targetBuffs.
 */
using UnityEngine;

public class SunCultistFlameTackle : SkillChargeMeleeAttack
{
    public bool explodeOnFinish;

    /// <summary>
    /// Holds the configured chargeSpeed, read on first use (-1 means not yet read), so bonuses
    /// added to chargeSpeed don't build up across tackles.
    /// </summary>
    private float baseChargeSpeed = -1;

    public override void SetupSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        base.SetupSkill(bmm, aggregateData);
        bmm.GetComponent<LinearSpawner>().InitSpawnOnNetwork();
    }

    public override void DelayedActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        if (baseChargeSpeed < 0)
        {
            baseChargeSpeed = chargeSpeed;
        }
        // E.g. a configured 10 with bonus 4 gives 14 for a long charge, and the next tackle starts
        // again from 10.
        chargeSpeed = baseChargeSpeed;

        if (bmm.attackChargeTime >= 0.5F)
        {
            bmm.GetComponent<LinearSpawner>().enabled = true;
            if (aggregateData != null)
            {
                chargeSpeed += aggregateData.dashForceBonus;
            }
        }
        // sustainCost is charged on every delayed activation, short or long.
        bmm.baseStats.stats.Energy -= sustainCost;
        base.DelayedActivateSkill(bmm, aggregateData);
    }

    public override void DeactivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        LinearSpawner ls = bmm.GetComponent<LinearSpawner>();
        // The spawner's state before Deactivate decides whether the tackle ends in an explosion.
        bool wasDestroying = ls.enabled;
        ls.Deactivate();
        if (wasDestroying && explodeOnFinish)
        {
            Vector2 dir = bmm.MovementInput;
            // The visual sits 1.5 units along the movement input and half a unit up, while the
            // damage is centred on the character.
            GameObject.Instantiate(prefab, bmm.transform.position + (Vector3)dir * 1.5F + Vector3.up * 0.5F, Quaternion.identity);
            CameraManager.ShakeCamera(0.3F, 0.3F);
            RaycastHit2D[] hits = Physics2D.CircleCastAll(bmm.transform.position, attackRadius, Vector2.up, 0, layerMask);
            for (int i = 0; i < hits.Length; i++)
            {
                DamageInfo dInfo = new DamageInfo(bmm, this, null);
                dInfo.damageData.targetPos = hits[i].collider.transform.position;
                dInfo.damageData.impactPosition = hits[i].point;
                hits[i].collider.gameObject.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
                BaseMovementManager targetBmm = hits[i].collider.gameObject.GetComponent<BaseMovementManager>();
                if (targetBmm)
                {
                    ActivateBuffs(targetBmm, targetBuffs);
                }
            }
        }

        base.DeactivateSkill(bmm);
    }

    protected override void ApplyForceOverTime(BaseMovementManager bmm, Vector2 dir)
    {
        // Uses the possibly boosted chargeSpeed together with the skill's time value.
        bmm.ApplyForceOverTime(chargeSpeed, dir, time);
    }
}

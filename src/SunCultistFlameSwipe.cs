/*
 * Melee swipe that won't start while the animator's "Attack" flag is set. Once held past about
 * 0.317 s of charge, each continue with enough energy spends sustainCost to launch a homing flame
 * projectile along the aiming direction.
 */
using UnityEngine;

public class SunCultistFlameSwipe : SkillBasicMeleeAttack
{
    public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        if (bmm.animator.GetBool("Attack"))
        {
            return null;
        }
        else
        {
            return base.ActivateSkill(bmm, aggregateData);
        }
    }

    public override ActiveSkill ContinueSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        // The check repeats on every ContinueSkill call, so each call past the threshold fires
        // another projectile.
        if (bmm.attackChargeTime > 0.31666666F)
        {
            if (bmm.baseStats.stats.Energy >= sustainCost)
            {
                bmm.baseStats.stats.Energy -= sustainCost;
                GameObject attack = (GameObject)GameObject.Instantiate(prefab, bmm.transform.position, Quaternion.identity);
                HomingProjectileLogic projLogic = attack.GetComponent<HomingProjectileLogic>();
                projLogic.target = bmm.transform;
                DamageInfo dInfo = new DamageInfo(bmm, this, aggregateData);
                projLogic.ShootProjectile(bmm.AimingDirection, dInfo, targetBuffs);
            }
        }
        return base.ContinueSkill(bmm, aggregateData);
    }
}

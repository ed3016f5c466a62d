/*
 * Area sword swing: ActivateSkill only defers to the base class, and the hit happens in
 * DelayedActivateSkill, which ContinueSkill calls. That method puts a circle-cast attack
 * attackRange ahead in the character's direction, plays the "attack" sound, shakes the camera and
 * spawns the prefab at the hit point.
 */
using System;
using UnityEngine;

[Serializable]
public class SpellBladeAoESwingSwordAttack : AttackSkillInfo
{
    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        return base.ActivateSkill(baseMovementManager, aggregateData);
    }

    public override void DelayedActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        float damageMult = damageMultiplier;
        if (aggregateData != null)
        {
            damageMult += aggregateData.damageMultiplierBonus;
        }

        // The stored _direction becomes a vector, scaled by attackRange, to place the hit centre
        // in front of the character.
        Vector2 attackPosition = (Vector2)baseMovementManager.transform.position + Util.ConvertDirectionToVector2(baseMovementManager._direction) * attackRange;

        PlaySound(baseMovementManager, "attack");
        CameraManager.ShakeCamera(0.3f, 0.35f);
        CircleCastAttack(baseMovementManager, aggregateData, attackPosition);

        if (prefab)
        {
            Instantiate(prefab, attackPosition, Quaternion.identity);
        }
    }

    public override ActiveSkill ContinueSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        // The hit runs before the base continue logic.
        DelayedActivateSkill(bmm, aggregateData);
        return base.ContinueSkill(bmm, aggregateData);
    }
}

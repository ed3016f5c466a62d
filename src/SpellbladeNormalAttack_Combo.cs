/*
 * Three-hit basic melee combo, counted in the animator's "ComboCount" integer. Each activation
 * while the animator is still in a state tagged with this skill's id advances the count, up to 3;
 * a fresh activation restarts at 1. When the attack triggers, the third hit makes the local
 * character fire a tornado projectile, and earlier hits spawn hint objects. Landing a hit pushes
 * the attacker back and advances a SpellbladeComboEffect; every third combo step then draws
 * sustainCost energy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SpellbladeNormalAttack_Combo : SkillBasicMeleeAttack
{
    /// <summary>
    /// Copied onto each SpellbladeComboEffect that ActivateBuffs creates.
    /// </summary>
    public bool useBuff;
    /// <summary>
    /// Tornado lifetime in seconds, before any upgrade durationBonus.
    /// </summary>
    public float tornadoBaseDuration = 1.5f;
    /// <summary>
    /// Indexed by combo count minus one: entry 0 for the first hit, entry 1 for the second.
    /// </summary>
    public List<GameObject> tornadoHints = new List<GameObject>();

    public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        Animator animator = bmm.animator;

        bool combo = animator.GetCurrentAnimatorStateInfo(0).IsTag(this.id);
        if (!combo)
        {
            // Leaving the combo state resets the count, so the next hit counts as hit 1.
            animator.SetInteger("ComboCount", 0);
        }
        int comboCount = animator.GetInteger("ComboCount");
        // A fourth press in one combo returns null until the combo state ends.
        if (comboCount < 3)
        {
            animator.SetInteger("ComboCount", comboCount + 1);
            return base.ActivateSkill(bmm, aggregateData);
        }
        else
        {
            return null;
        }
    }

    public override void ActivateBuffs(BaseMovementManager bmm, List<BuffData> buffDataList)
    {
        foreach (BuffData bd in buffDataList)
        {
            // An effect is added only when none with the buff's name exists, so repeated
            // activations don't stack copies.
            SpellbladeComboEffect effect = bmm.activeEffects.Find(a => a.id == bd.name) as SpellbladeComboEffect;
            if (effect == null)
            {
                effect = new SpellbladeComboEffect(bd);
                effect.useBuff = useBuff;
                bmm.AddActiveEffect(effect);
            }
        }
    }

    private void DoTornado(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        int comboCount = bmm.animator.GetInteger("ComboCount");
        Vector3 direction = new Vector3(bmm.animator.GetFloat("MoveX"), bmm.animator.GetFloat("MoveY"), 0).normalized;
        Vector3 pos = bmm.transform.position + direction * 0.75f;

        // Only the local character spawns the real tornado; on other characters, hit 3 falls into
        // the hint branch instead.
        if (comboCount == 3 && bmm.IsLocalBmm)
        {
            GameObject obj = prefab;
            // The upgrade prefab is used only when its prefabPriority is lower than the skill's
            // own.
            if (aggregateData != null && aggregateData.prefab != null &&
                aggregateData.prefabPriority < prefabPriority)
            {
                obj = aggregateData.prefab;
            }

            GameObject tornado = (GameObject)GameObject.Instantiate(obj, pos, Quaternion.identity);
            tornado.transform.parent = SceneParent.InstanceTransform;
            ProjectileLogic pLogic = tornado.GetComponent<ProjectileLogic>();
            pLogic.bulletLifeTime = tornadoBaseDuration;
            if (aggregateData != null)
            {
                pLogic.bulletLifeTime += aggregateData.durationBonus;
            }
            pLogic.ShootProjectile(direction, new DamageInfo(bmm, this, aggregateData), targetBuffs);
        }
        else
        {
            // Guards combo counts past the end of the hint list; e.g. a count of 3 with two hints
            // spawns nothing.
            if (comboCount - 1 < tornadoHints.Count)
            {
                GameObject hint = tornadoHints[comboCount - 1];
                GameObject tornado = (GameObject)GameObject.Instantiate(hint, pos, Quaternion.identity);
                tornado.transform.parent = SceneParent.InstanceTransform;
            }
        }
    }

    public override void OnAttackTriggered(BaseMovementManager bmm, int attackDirection, SkillUpgradeAggregateData aggregateData = null)
    {
        base.OnAttackTriggered(bmm, attackDirection, aggregateData);
        DoTornado(bmm, aggregateData);
    }

    public override void OnAttackHit(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        // A negative force along facing pushes the attacker back for 0.1 seconds.
        bmm.ApplyForceOverTime(-selfKnockBackForce, bmm.FacingDirection, 0.1f);
        // The combo effect is found by the name of the first selfBuffs entry.
        SpellbladeComboEffect effect = bmm.activeEffects.Find(a => a.id == selfBuffs[0].name) as SpellbladeComboEffect;
        if (effect != null)
        {
            effect.IncreaseCombo(bmm);
            // E.g. combo counts 3, 6 and 9 each cost sustainCost energy when enough is available;
            // otherwise nothing is deducted.
            if (effect.comboCount > 0 && effect.comboCount % 3 == 0 && bmm.baseStats.stats.Energy >= sustainCost)
            {
                bmm.baseStats.stats.Energy -= sustainCost;
            }
        }
        base.OnAttackHit(bmm, null);
    }
}

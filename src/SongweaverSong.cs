/*
 * Songweaver song: once the base activation succeeds, it can damage everything within the attack
 * radius around the caster. It then spawns a song visual and releases each configured charge
 * through SongweaverChargeRemote, spread on a circle around the caster. Buffs for characters hit
 * by the direct attack go out as a RemoteCall per hit. On receipt, the handler finds the caster's
 * SongweaverSong by skill id and applies its targetBuffs. SetupSkill must run first so the handler
 * for that key is registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SongweaverSong : AttackSkillInfo
{
    /// <summary>
    /// When true, activation also does an immediate circle-cast hit around the caster.
    /// </summary>
    public bool directAttackSong;
    /// <summary>
    /// One charge is spawned per entry, each with its own chargeType.
    /// </summary>
    public List<SongweaverCharge> chargesToRelease = new List<SongweaverCharge>();

    public override void SetupSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        base.SetupSkill(bmm, aggregateData);
        RemoteCall.RegisterHandler(RemoteCall.Key.SongweaverSongApplyBuffs, new Action<GameObject, string, GameObject>(ApplyBuffsRemotely));

    }

    public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        ActiveSkill skill = base.ActivateSkill(bmm, aggregateData);
        // A null from the base means activation was refused, so nothing is spawned.
        if (skill == null)
        {
            return null;
        }

        float damageMult = damageMultiplier;
        GameObject songPrefab = prefab;
        if (aggregateData != null)
        {
            damageMult += aggregateData.damageMultiplierBonus;
            // An upgrade prefab replaces the skill's own song visual.
            if (aggregateData.prefab != null)
            {
                songPrefab = aggregateData.prefab;
            }
        }

        if (directAttackSong)
        {
            OnAttackTriggered(bmm.transform, Mathf.RoundToInt(bmm.baseStats.stats.GetAttack(type) * damageMult), bmm.transform.position, aggregateData);
        }

        if (songPrefab)
        {
            GameObject.Instantiate(songPrefab, bmm.transform.position, Quaternion.identity);
        }

        for (int i = 0; i < chargesToRelease.Count; i++)
        {
            float attackRad = attackRadius;
            if (aggregateData != null)
            {
                attackRad += aggregateData.attackRadiusBonus;
            }

            Vector3 pos = bmm.transform.position;
            // Several charges are spaced evenly on a 0.5-unit circle; e.g. 4 charges sit at 0, 90,
            // 180 and 270 degrees. A single charge stays at the caster's position.
            if (chargesToRelease.Count > 1)
            {
                float angle = ((float)i / (float)chargesToRelease.Count) * Mathf.PI * 2;
                pos += 0.5f * new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
            }

            SongweaverChargeRemote.ChargeSpawn(new SongweaverChargeManager.ChargeSpawnData()
            {
                ChargeType = chargesToRelease[i].chargeType,
                Source = bmm.gameObject,
                Position = pos,
                TriggerRadius = attackRad,
                TriggerLayerMask = layerMask.value,
                DamageData = new DamageInfo(bmm, this, aggregateData).damageData
            });
        }

        return skill;
    }

    /// <summary>
    /// Handler for RemoteCall.Key.SongweaverSongApplyBuffs: it resolves both objects to movement
    /// managers, finds the caster's skill instance by id and applies that instance's targetBuffs to
    /// the target.
    /// </summary>
    private static void ApplyBuffsRemotely(GameObject source, string skillId, GameObject target)
    {
        Debug.LogWarning("ApplyBuffsRemotely " + source.name + " " + skillId + " " + target.name);

        BaseMovementManager sourceManager = source.GetComponent<BaseMovementManager>();
        BaseMovementManager targetManager = target.GetComponent<BaseMovementManager>();

        SongweaverSong song = (SongweaverSong)BasicSkillInfo.GetCharacterSkill(sourceManager, skillId);

        song.ActivateBuffs(targetManager, song.targetBuffs);
    }

    private void OnAttackTriggered(Transform source, int damage, Vector2 attackPosition, SkillUpgradeAggregateData aggregateData = null)
    {
        float attackRad = attackRadius;
        if (aggregateData != null)
        {
            attackRad += aggregateData.attackRadiusBonus;
        }

        DamageInfo dInfo = new DamageInfo(source.GetComponent<BaseMovementManager>(), this, aggregateData);
        // A zero-distance circle cast works as an overlap test of radius attackRad at
        // attackPosition.
        RaycastHit2D[] hits = Physics2D.CircleCastAll(attackPosition, attackRad, Vector2.up, 0, layerMask);
        foreach (RaycastHit2D hit in hits)
        {
            // One DamageInfo is shared by all hits; its target position, impact point and
            // knockback are overwritten for each hit before sending.
            dInfo.damageData.targetPos = hit.collider.transform.position;
            dInfo.damageData.impactPosition = hit.point;

            dInfo.CalcKnockback();

            hit.collider.gameObject.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);

            BaseMovementManager targetBmm = hit.collider.GetComponent<BaseMovementManager>();
            if (targetBmm)
            {
                Debug.LogWarning("Sending ApplyBuffsRemotely " + source.gameObject.name + " " + id + " " + targetBmm.gameObject.name);
                RemoteCall.Send(new Action<GameObject, string, GameObject>(ApplyBuffsRemotely), source.gameObject, id, targetBmm.gameObject);
            }

            
        }
    }
}

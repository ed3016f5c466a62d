/*
 * Defines a song skill: a fixed note sequence that played notes must match, and the energy rules
 * for running it. SetupSkill builds one song field per character, sets it up with any upgrade
 * bonuses, and stores it inactive in the character's skill object pool under the skill id.
 * ActivateSkill pays the activation cost and shows the pooled object. UpdateSkill pays the sustain
 * cost on each call and shuts the skill down once energy runs short. DeactivateSkill hides the
 * object and turns energy charging back on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class SongSkillInfo : AttackSkillInfo
{
    public string songName = "Nameless Song";
    public List<Note> notes = new List<Note>();
    public bool allowEnergyCharge;

    public float duration;
    public float effectMultiplierBonus;

    /// <summary>
    /// The match is exact in length and order: notes cast to 2,0,1 match played indexes 2,0,1, but
    /// played 2,0 fails on the count check before any comparison.
    /// </summary>
    public bool CheckSong(List<MusicNote> playedNotes)
    {
        if (playedNotes.Count != notes.Count) return false;
        for (int i = 0; i < notes.Count; i++)
        {
            if (playedNotes[i].noteIndex != (int)notes[i]) return false;
        }

        return true;
    }

    public override void SetupSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        base.SetupSkill(baseMovementManager, aggregateData);

        // The upgrade's prefab replaces the skill's own only when it is set and its prefabPriority
        // is strictly lower than this skill's.
        GameObject chosenPrefab = (aggregateData != null && aggregateData.prefab != null && aggregateData.prefabPriority < prefabPriority) ? aggregateData.prefab : prefab;
        GameObject spawnedObject = Instantiate(chosenPrefab, baseMovementManager.transform.position, Quaternion.identity) as GameObject;
        spawnedObject.transform.parent = baseMovementManager.transform;

        SongField songField = spawnedObject.GetComponent<SongField>();
        if (songField)
        {
            DamageInfo d = new DamageInfo(baseMovementManager, this, aggregateData);
            // Bonuses are added to the base values. For example, duration 5 plus durationBonus 2
            // gives 7, and radius 3 plus attackRadiusBonus 1 gives 4, which SongField turns into a
            // scale of 6.
            songField.duration = duration + (aggregateData != null ? aggregateData.durationBonus : 0);
            songField.Init(attackRadius + (aggregateData != null ? aggregateData.attackRadiusBonus : 0), d, effectMultiplierBonus + (aggregateData != null ? aggregateData.effectMultiplierBonus : 0));
            // The id is set after Init; SongField.End sends it with ClearSong.
            songField.id = id;
        }

        spawnedObject.SetActive(false);
        List<GameObject> skillObjList = new List<GameObject>();
        skillObjList.Add(spawnedObject);
        // Dictionary.Add throws on a duplicate key, so running SetupSkill twice for the same id on
        // one character raises an exception.
        baseMovementManager.skillObjPool.Add(id, skillObjList);
    }

    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        // The check is strictly greater than the cost: with cost 20 and energy 20 the skill does
        // not start and null is returned. The sustain check in UpdateSkill accepts equality.
        if (baseMovementManager.baseStats.stats.Energy > activateCost)
        {
            baseMovementManager.baseStats.stats.Energy -= activateCost;
            ActiveSkill activeSkill = new ActiveSkill(id);
            activeSkill.tick = 0.3f;
            activeSkill.useTickTimer = true;
            activeSkill.skillObj = this;
            // This setting lasts until DeactivateSkill sets it back to true.
            baseMovementManager.baseStats.allowEnergyCharge = allowEnergyCharge;

            // When layer 0 is already in a state tagged song, the trigger is not set again, so the
            // animation does not restart.
            if (!baseMovementManager.animator.GetCurrentAnimatorStateInfo(0).IsTag("song"))
            {
                baseMovementManager.animator.SetTrigger("PlaySong");
            }

            Dictionary<string, List<GameObject>> objects = baseMovementManager.skillObjPool;
            if (objects != null && objects.ContainsKey(id))
            {
                objects[id][0].SetActive(true);
            }

            return activeSkill;
        }

        return null;
    }

    public override bool UpdateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        // The sustain cost is lowered by the upgrade's reduction; for example, 10 minus 4 takes 6
        // energy per call.
        int sustain = sustainCost;
        if (aggregateData != null)
        {
            sustain -= aggregateData.sustainCostReduction;
        }

        if (baseMovementManager.baseStats.stats.Energy >= sustain)
        {
            baseMovementManager.baseStats.stats.Energy -= sustain;
            // False means the skill keeps running; true is returned only after the skill has been
            // torn down for lack of energy.
            return false;
        }
        else
        {
            // The current skill is cleared first, then the stored skill info is told to
            // deactivate. That call brings energy charging back and hides the pooled object.
            baseMovementManager.currentSkill = null;
            if (baseMovementManager.currentSkillData != null)
            {
                if (baseMovementManager.currentSkillData.skillInfo != null)
                {
                    baseMovementManager.currentSkillData.skillInfo.DeactivateSkill(baseMovementManager);
                    baseMovementManager.currentSkillData = null;
                }
            }
        }

        return true;
    }

    public override void DeactivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        baseMovementManager.baseStats.allowEnergyCharge = true;
        Dictionary<string, List<GameObject>> objects = baseMovementManager.skillObjPool;
        if (objects != null && objects.ContainsKey(id))
        {
            objects[id][0].SetActive(false);
        }

        base.DeactivateSkill(baseMovementManager);
    }
}

/*
 * Beam attack that keeps one beam object per skill id in the owner's skillObjPool, created hidden
 * in SetupSkill. Beam visibility and aim are sent through RemoteCall to the handler registered in
 * SetupSkill, which finds this skill by id on the target object and shows or hides its beam.
 * ActivateSkill sends a hidden state and sets tick, ContinueSkill shows the beam and stops energy
 * charging, UpdateSkill drains energy and deals damage each call, and DeactivateSkill hides the
 * beam and restores charging.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class BeamSkill : AttackSkillInfo
{
    /// <summary>
    /// Kept out of JSON; handed to the beam in SetupBeam.
    /// </summary>
    [JsonIgnore]
    public List<Vector2> beamWidthLevels;

    public override void SetupSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        base.SetupSkill(bmm, aggregateData);
        SetupBeam(bmm);
        // Every RemoteCall.Send below targets WitchBeamRefreshRemotely, so it must be registered
        // under this key before any send arrives.
        RemoteCall.RegisterHandler<GameObject, string, bool, Vector2>(RemoteCall.Key.WitchBeamRefresh, WitchBeamRefreshRemotely);
    }

    public WitchBeamLogic GetBeam(BaseMovementManager bmm)
    {
        // Null until SetupBeam has filled the pool for this id; only the first pooled object is
        // treated as the beam.
        if (bmm.skillObjPool != null && bmm.skillObjPool.ContainsKey(id))
        {
            return bmm.skillObjPool[id][0].GetComponent<WitchBeamLogic>();
        }
        return null;
    }

    private bool IsBeamActive(BaseMovementManager bmm)
    {
        WitchBeamLogic beam = GetBeam(bmm);
        // A hidden beam counts as inactive, which makes UpdateSkill stop draining energy.
        return beam != null && beam.gameObject.activeSelf;
    }

    private void SetupBeam(BaseMovementManager bmm)
    {
        GameObject beamObj = UnityEngine.Object.Instantiate(prefab, bmm.transform.position, Quaternion.identity);
        // Parented to the owner so the beam follows it.
        beamObj.transform.parent = bmm.transform;

        // beam setup
        WitchBeamLogic beam = beamObj.GetComponent<WitchBeamLogic>();
        // The cast expects the owner to be a PlayerControls.
        beam.playerNumber = ((PlayerControls)bmm).playerNumber;
        beam.startPointObject = bmm.transform;
        beam.SetWidthLevels(beamWidthLevels);
        beam.HideBeam();

        // Dictionary.Add throws on an existing key, so this setup runs once per owner and skill
        // id.
        bmm.skillObjPool.Add(id, new List<GameObject> { beamObj });
    }

    private static void WitchBeamRefreshRemotely(GameObject gameObject, string skillId, bool beamActive, Vector2 direction)
    {
        BaseMovementManager bmm = gameObject.GetComponent<BaseMovementManager>();
        // The message carries only the object and id, so the receiving side resolves its own skill
        // instance here.
        BeamSkill skill = (BeamSkill)GetCharacterSkill(bmm, skillId);
        skill.WitchBeamRefresh(bmm, beamActive, direction);
    }

    private void WitchBeamRefresh(BaseMovementManager bmm, bool beamActive, Vector2 direction)
    {
        WitchBeamLogic beam = GetBeam(bmm);
        if (beam != null)
        {
            if (beamActive)
            {
                beam.ShowBeam(bmm.transform.position, direction);
            }
            else
            {
                beam.HideBeam();
            }
            // Set in both branches; when hiding, callers pass Vector2.zero.
            beam.TargetDirection = direction;
        }
    }

    public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        ActiveSkill activeSkill = base.ActivateSkill(bmm, aggregateData);
        // A null from the base means the skill did not activate, so nothing is sent.
        if (activeSkill == null)
        {
            return null;
        }
        RemoteCall.Send(WitchBeamRefreshRemotely, bmm.gameObject, id, false, Vector2.zero);
        activeSkill.tick = timer;
        return activeSkill;
    }

    public override ActiveSkill ContinueSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        // Only the local instance sends updates and changes energy state; remote copies follow
        // through the message.
        if (bmm.IsLocalBmm)
        {
            WitchBeamLogic beam = GetBeam(bmm);
            RemoteCall.Send(WitchBeamRefreshRemotely, bmm.gameObject, id, true, bmm.AimingDirection);
            PlaySound(bmm, "loop");

            // Restored in DeactivateSkill.
            bmm.baseStats.allowEnergyCharge = false;
        }

        return new ActiveSkill(id);
    }

    public override bool UpdateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        if (!IsBeamActive(bmm) || !bmm.IsLocalBmm)
        {
            return false;
        }

        // Example: sustainCost 5 with a reduction of 2 costs 3 per update; with 2 energy left the
        // skill deactivates and returns true.
        int newSustainCost = sustainCost;
        if (aggregateData != null)
        {
            newSustainCost -= aggregateData.sustainCostReduction;
        }

        if (bmm.baseStats.stats.Energy < newSustainCost)
        {
            DeactivateSkill(bmm, aggregateData);
            return true;
        }

        bmm.baseStats.stats.Energy -= newSustainCost;
        // Resent every update so remote beams track the current aim.
        RemoteCall.Send(WitchBeamRefreshRemotely, bmm.gameObject, id, true, bmm.AimingDirection);
        OnSpecialTriggered(bmm, aggregateData);
        return false;
    }

    public override void DeactivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        base.DeactivateSkill(bmm, aggregateData);
        RemoteCall.Send(WitchBeamRefreshRemotely, bmm.gameObject, id, false, Vector2.zero);
        bmm.baseStats.allowEnergyCharge = true;
        // Energy charging is turned back on here, matching the switch-off in ContinueSkill.
        bmm.animator.SetTrigger("StopBeam");
    }

    public void OnSpecialTriggered(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        // Damage and knockback are applied only by the local instance.
        if(!bmm.IsLocalBmm) return;
        
        WitchBeamLogic beam = GetBeam(bmm);
        if (beam != null)
        {
            DamageInfo dInfo = new DamageInfo(bmm, this, aggregateData);
            beam.OnAttackTriggered(dInfo);

            // Move in opposite direction to fly in beams
            Vector2 otherDirection = beam.beamDirection;
            // Example: beamDirection (1,0) with selfKnockBackForce 10 pushes the owner with force
            // (-10,0).
            bmm.GetComponent<Rigidbody2D>().AddForce(-otherDirection * selfKnockBackForce);
        }
    }
}

/*
 * Adds a timed wolf transformation to player controls. SetTransformation stores the transform and
 * its upgrade data and restarts the timer. While the player is alive, transformed and has full
 * input access, Update adds up frame time and calls TransformTick each time the total passes the
 * transform's interval. Init first calls DoTransformation with false and clears the request flag,
 * then runs base initialization.
 */
using UnityEngine.Networking;
using UnityEngine;

public class DruidControls : PlayerControls
{
    private DruidWolfTransform transformationInfo;
    private SkillUpgradeAggregateData transformationAggregateData;
    private float transformationTimer = 0;
    public DruidControls() { }
    public bool TransformRequested { get; set; }
    /// <summary>
    /// True whenever transform info is set, so passing null to SetTransformation ends it.
    /// </summary>
    public bool IsTransformed { get => transformationInfo != null; }
    public void SetTransformation(DruidWolfTransform info, SkillUpgradeAggregateData aggregateData)
    {
        transformationInfo = info;
        transformationAggregateData = aggregateData;
        transformationTimer = 0;
    }

    public override void Init(PlayerData pData, bool fullHeal = false)
    {
        if (IsTransformed)
        {
            TransformRequested = false;
            transformationInfo.DoTransformation(this, transformationAggregateData, false);
        }
        base.Init(pData, fullHeal);
    }

    protected override void Update()
    {
        base.Update();
        if (!baseStats.stats.dead && IsTransformed && inputAccess == InputAccess.AllowAll)
        {
            transformationTimer += Time.deltaTime;
            if (transformationTimer > transformationInfo.timer)
            {
                // Resetting to zero drops any overshoot: with a 1-second interval, a tick at 1.02
                // seconds starts the next count from 0, not 0.02.
                transformationTimer = 0;
                transformationInfo.TransformTick(this, transformationAggregateData);
            }
        }
    }

    private void UNetVersion()
    {
    }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool result = false;
        // Writes no state of its own, so the result is only the base class's changed flag.
        result |= base.OnSerialize(writer, forceAll);
        return result;
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}

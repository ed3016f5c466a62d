using UnityEngine;

// The druid's wolf form: a toggle that holds an effect on the druid and drains energy every `timer` seconds.
public class DruidWolfTransform : BasicSkillInfo
{
	public const string EffectId = "DruidWolfTransform";

	public BuffData wolfBuff;					// stat changes while a wolf
	public RuntimeAnimatorController wolfAnimator;

	public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		DruidControls druid = bmm as DruidControls;
		if(druid == null)
		{
			return base.ActivateSkill(bmm, aggregateData);
		}

		if(druid.IsTransformed)
		{
			DoTransformation(druid, aggregateData, false);
			return null;
		}

		ActiveSkill activeSkill = base.ActivateSkill(bmm, aggregateData);
		if(activeSkill != null)
			DoTransformation(druid, aggregateData, true);
		return activeSkill;
	}

	public void DoTransformation(DruidControls controls, SkillUpgradeAggregateData aggregateData, bool transform)
	{
		if(transform)
		{
			controls.SetTransformation(this, aggregateData);
			BuffEffect effect = wolfBuff != null ? new BuffEffect(wolfBuff) : new BuffEffect();
			effect.id = EffectId;
			effect.useTimer = false;
			controls.AddActiveEffect(effect);
			if(wolfAnimator != null)
				controls.animator.runtimeAnimatorController = wolfAnimator;
		}
		else
		{
			controls.SetTransformation(null, null);
			controls.RemoveActiveEffect(EffectId);
			if(controls.defaultAnimator != null)
				controls.animator.runtimeAnimatorController = controls.defaultAnimator;
		}
		controls.TransformRequested = false;
	}

	// each tick the form costs its sustain; without the energy the druid turns back
	public void TransformTick(DruidControls controls, SkillUpgradeAggregateData aggregateData)
	{
		int cost = sustainCost - (aggregateData != null ? aggregateData.sustainCostReduction : 0);
		if(cost <= 0)
		{
			return;
		}
		if(controls.baseStats.stats.Energy >= cost)
			controls.baseStats.stats.Energy -= cost;
		else
			DoTransformation(controls, aggregateData, false);
	}
}

// A skill in use on a character; deactivating it ends the skill it came from.
public class ActiveSkill : ActiveEffect
{
	public BasicSkillInfo skillObj;

	public ActiveSkill() {}

	public ActiveSkill(string id)
	{
		this.id = id;
	}

	// a skill that lasts a fixed number of seconds
	public ActiveSkill(string id, int duration) : this(id)
	{
		this.timer = this.duration = duration;
		useTimer = true;
	}

	// every tick seconds (set by the skill) the skill's update runs; true ends it
	public override bool ActivateOnTick(BaseMovementManager bmm)
	{
		if(skillObj == null)
		{
			return false;
		}
		SkillData data = bmm.currentSkillData;
		return skillObj.UpdateSkill(bmm, data != null && data.skillInfo == skillObj ? data.AggregateData : null);
	}

	public override void Deactivate(BaseMovementManager bmm)
	{
		Finish(bmm, null);
	}

	public virtual void Deactivate(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		Finish(bmm, aggregateData);
	}

	private void Finish(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
	{
		if(skillObj != null && bmm != null)
			skillObj.DeactivateSkill(bmm, aggregateData);
		base.Deactivate(bmm);
	}
}

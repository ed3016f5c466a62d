/// <summary>
/// Timed skill effect: Activate adds 2 to the holder's tempAttackSpeed and Deactivate subtracts the
/// same 2, so each activation must be matched by one deactivation.
/// </summary>
public class AttackSpeedBoost : ActiveSkill
{
    public AttackSpeedBoost(string id, float timer)
    {
        this.id = id;
        this.timer = timer;
        useTimer = true;
    }
    public override void Activate(BaseMovementManager bmm)
    {
        bmm.baseStats.stats.tempAttackSpeed += 2f;
        base.Activate(bmm);
    }
    public override void Deactivate(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        bmm.baseStats.stats.tempAttackSpeed -= 2f;
        base.Deactivate(bmm);
    }
}

using UnityEngine;

// The giant's stomp: when the foot lands everything around it is hit.
public class LavaGiant_Stomp : AttackSkillInfo
{
	public override ActiveSkill ContinueSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		if(layerMask.value == 0 && !string.IsNullOrEmpty(layerName))
			layerMask = LayerMask.GetMask(layerName);
		CircleCastAttack(bmm, aggregateData, bmm.transform.position);
		PlaySound(bmm, "attack");
		return base.ContinueSkill(bmm, aggregateData);
	}
}

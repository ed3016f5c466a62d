/*
 * NodeCanvas condition that passes while UIManager reports busy, for agents with a
 * BaseMovementManager.
 */
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	
	[Category("Condition")]
	[AgentType(typeof(BaseMovementManager))]
	public class CheckIfUIBusy : ConditionTask
	{
        protected override bool OnCheck()
        {
            return UIManager.IsBusy;
        }
	}
}

/*
 * A NodeCanvas Movement action for agents with a BaseMovementManager; running it does no work.
 */
using UnityEngine;
using ParadoxNotion.Design;


namespace NodeCanvas.Actions{

	[Category("Movement")]
	[AgentType(typeof(BaseMovementManager))]
	public class TargetLastAttacker : ActionTask {

		protected override void OnExecute()
		{
		}
	}
}

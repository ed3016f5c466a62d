/*
 * A NodeCanvas action that stops an enemy by sending its BasicEnemyAI a zero pathing vector, then
 * ends at once.
 */
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{

	[Category("Movement")]
	public class StopAIMovement : ActionTask
	{
        public StopAIMovement() {}
		protected override void OnExecute(){
            BasicEnemyAI ai = agent.GetComponent<BasicEnemyAI>();
            ai.UpdatePathing(Vector2.zero, false);
			EndAction();
		}
	}
}

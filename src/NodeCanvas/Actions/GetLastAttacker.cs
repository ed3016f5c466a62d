/*
 * Behaviour-tree action that copies the agent's last attacker from its stats manager into a
 * blackboard variable and ends successfully at once.
 */
using UnityEngine;
using NodeCanvas;
using NodeCanvas.Actions;
using NodeCanvas.Variables;

namespace NodeCanvas.Actions {
    [Category("Movement")]
    public class GetLastAttacker : ActionTask
    {
        public BBGameObject target;

        protected override void OnExecute ()
        {
            target.value  = agent.GetComponent<BaseStatsManager> ().lastAttacker;
            EndAction(true);
        }
    }
}

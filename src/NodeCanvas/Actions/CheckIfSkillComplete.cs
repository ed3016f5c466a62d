/*
 * Behaviour-tree condition that succeeds when the agent's movement manager has no current skill,
 * meaning no skill is running.
 */
using UnityEngine;

namespace NodeCanvas.Actions
{
    [Category("Condition")]
    [Task.AgentType(typeof(BaseMovementManager))]
    [Description("Returns Success if current anim has no tag (i.e. is interruptible).")]
    public class CheckIfSkillComplete : ConditionTask
    {
        protected override bool OnCheck()
        {
          return agent.GetComponent<BaseMovementManager>().currentSkill == null;
        }
    }
}

/*
 * Behaviour-tree movement task that reuses MoveToTarget2D's pathing but aims at a point 2 units
 * from the agent, directly away from the target. For example, an agent at (0,0) with its target at
 * (3,0) paths to (-2,0).
 */
using UnityEngine;
using NodeCanvas;
using NodeCanvas.Actions;

namespace NodeCanvas.Actions
{
    [Category("Movement")]
    public class MoveAwayFromTarget2D : MoveToTarget2D
    {
        
        protected override void SeekTarget()
        {
            if (target != null && target.value != null)
            {
                Vector3 dir = agent.transform.position + (agent.transform.position - target.value.transform.position).normalized * 2f;
                seeker.StartPath(agent.transform.position, dir, OnPathComplete, 1 << bmm.pathfindingLayer);
                lastWaypointTime = Time.time + Random.Range(0f, .25f);
            }
        }
    }
}

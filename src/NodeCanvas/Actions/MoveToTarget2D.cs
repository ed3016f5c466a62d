/*
 * Drives an agent to a target object along paths from its Seeker. OnExecute fails at once without
 * a BaseMovementManager, Seeker or target, and otherwise asks for a path. Each OnUpdate asks again
 * once repathRate seconds have passed, walks the waypoints of the latest path and feeds the
 * normalized direction to BasicEnemyAI; OnStop feeds it zero. The task succeeds within
 * stopDistance of the target or past the last waypoint, and fails when the target goes missing.
 */
using UnityEngine;
using NodeCanvas;
using NodeCanvas.Variables;
using Pathfinding;

namespace NodeCanvas.Actions
{
	// Behaviour-tree task: paths the agent to the target object, re-pathing now and then, and finishes on arrival.
	[Category("Movement")]
	public class MoveToTarget2D : ActionTask
	{
		public BBGameObject target;
		public float repathRate = 0.5f;
		public float nextWaypointDistance = 0.3f;
		public float stopDistance = 0.5f;

		protected Seeker seeker;
		protected BaseMovementManager bmm;
		protected float lastWaypointTime;

		private BasicEnemyAI ai;
		private Path path;
		private int currentWaypoint;

		protected override void OnExecute()
		{
			bmm = agent.GetComponent<BaseMovementManager>();
			ai = agent.GetComponent<BasicEnemyAI>();
			seeker = agent.GetComponent<Seeker>();
			if(bmm == null || seeker == null || target == null || target.value == null)
			{
				EndAction(false);
				return;
			}
			path = null;
			SeekTarget();
		}

		protected override void OnUpdate()
		{
			if(target == null || target.value == null)
			{
				EndAction(false);
				return;
			}

			if(Vector2.Distance(agent.transform.position, target.value.transform.position) <= stopDistance)
			{
				EndAction(true);
				return;
			}

			// Replies arrive later through OnPathComplete, so until then the old path is followed,
			// and nothing moves while path is still null.
			if(Time.time > lastWaypointTime + repathRate)
				SeekTarget();

			if(path == null || path.vectorPath == null || currentWaypoint >= path.vectorPath.Count)
				return;

			Vector2 toWaypoint = path.vectorPath[currentWaypoint] - agent.transform.position;
			if(toWaypoint.magnitude < nextWaypointDistance)
			{
				currentWaypoint++;
				if(currentWaypoint >= path.vectorPath.Count)
				{
					EndAction(true);
					return;
				}
				toWaypoint = path.vectorPath[currentWaypoint] - agent.transform.position;
			}

			if(ai != null)
				ai.UpdatePathing(toWaypoint.normalized);
		}

		protected override void OnStop()
		{
			if(ai != null)
				ai.UpdatePathing(Vector2.zero);
		}

		protected virtual void SeekTarget()
		{
			if(target != null && target.value != null)
			{
				// 1 << pathfindingLayer is a mask with one graph bit set: layer 2 gives 4. The
				// repath clock is stamped when the request is made, not when the reply comes.
				seeker.StartPath(agent.transform.position, target.value.transform.position, OnPathComplete, 1 << bmm.pathfindingLayer);
				lastWaypointTime = Time.time;
			}
		}

		public void OnPathComplete(Path p)
		{
			if(p == null)
			{
				return;
			}
			path = p;
			currentWaypoint = 0;
		}
	}
}

// Stand-in for NodeCanvas's graph owners (NodeCanvas.GraphOwner, NodeCanvas.BehaviourTrees.BehaviourTreeOwner), written for this build: see README.
// The graph is a list of tasks run as a repeating sequence, one step per frame in Update: a condition that fails, or an
// action that ends unsuccessfully, restarts the sequence on the next frame; an action runs OnExecute then OnUpdate each
// frame until EndAction. The graph starts when the owner is enabled and stops when it is disabled.
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas
{
	public class GraphOwner : MonoBehaviour
	{
		public List<Task> tasks = new List<Task>();
		int index;
		bool running;

		void OnEnable() { StartBehaviour(); }
		void OnDisable() { StopBehaviour(); }

		public void StartBehaviour() { running = true; }

		public void PauseBehaviour() { running = false; }

		public void StopBehaviour()
		{
			running = false;
			if (index < tasks.Count && tasks[index] is ActionTask a && a.owner == this) a.EndAction(false);
			index = 0;
		}

		void Update()
		{
			for (int n = 0; running && n < tasks.Count; n++)
			{
				if (index >= tasks.Count) index = 0;
				Task t = tasks[index];
				if (t != null && t.owner != this) tasks[index] = t = t.BindTo(this);
				bool ok = true;
				if (t is ConditionTask c) ok = c.Check();
				else if (t is ActionTask a)
				{
					a.Tick();
					if (a.isRunning) return;
					ok = a.lastResult;
				}
				if (!running) return;
				if (!ok) { index = 0; return; }
				if (++index >= tasks.Count) { index = 0; return; }
			}
		}
	}
}

namespace NodeCanvas.BehaviourTrees
{
	public class BehaviourTreeOwner : GraphOwner { }
}

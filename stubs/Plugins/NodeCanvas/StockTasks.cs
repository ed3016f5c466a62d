// Stand-in for the few stock tasks of NodeCanvas (NodeCanvas.Actions, NodeCanvas.Conditions) that an enemy's behaviour tree
// uses, written for this build: see README. Find the closest object with a tag, check the distance to it, call a named
// method on the agent, wait.
using System.Reflection;
using NodeCanvas.Variables;
using UnityEngine;

namespace NodeCanvas.Actions
{
	// Saves the closest active object with the tag; fails when there is none.
	[Category("GameObject")]
	public class FindClosestWithTag : ActionTask
	{
		public string searchTag = "Untagged";
		public BBGameObject saveObjectAs;

		protected override void OnExecute()
		{
			GameObject closest = null;
			float best = float.MaxValue;
			foreach (GameObject g in GameObject.FindGameObjectsWithTag(searchTag))
			{
				float d = Vector2.Distance(g.transform.position, agent.transform.position);
				if (d < best) { best = d; closest = g; }
			}
			saveObjectAs.value = closest;
			EndAction(closest != null);
		}
	}

	// Calls a method of the agent's components by name, with the object or string parameter it takes; a method that
	// returns a bool ends the action with that result.
	[Category("Script Control")]
	public class ExecuteFunction : ActionTask
	{
		public string functionName;
		public BBGameObject gameObjectParameter;
		public string stringParameter;

		protected override void OnExecute()
		{
			foreach (Component c in agent.GetComponents<Component>())
			{
				MethodInfo m = c.GetType().GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m == null) continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? new object[0] : new object[] { ps[0].ParameterType == typeof(string) ? (object)stringParameter : gameObjectParameter.value };
				object result = m.Invoke(c, args);
				EndAction(!(result is bool b) || b);
				return;
			}
			EndAction(false);
		}
	}

	[Category("✫ Utility")]
	public class Wait : ActionTask
	{
		public float waitTime = 1f;
		float started;

		protected override void OnExecute() { started = Time.time; }
		protected override void OnUpdate() { if (Time.time - started >= waitTime) EndAction(true); }
	}
}

namespace NodeCanvas.Conditions
{
	// True while the target is within the distance of the agent.
	[Category("GameObject")]
	public class CheckDistanceToGameObject : ConditionTask
	{
		public BBGameObject checkTarget;
		public BBFloat distance;

		protected override bool OnCheck()
		{
			return checkTarget.value != null && Vector2.Distance(agent.transform.position, checkTarget.value.transform.position) <= distance.value;
		}
	}
}

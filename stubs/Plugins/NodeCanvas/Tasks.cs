// Stand-in for NodeCanvas's tasks and their attributes (NodeCanvas, ParadoxNotion.Design), written for this build: see README.
using System;
using System.Reflection;
using NodeCanvas.Variables;
using UnityEngine;

namespace NodeCanvas
{
	[Serializable]
	public abstract class Task
	{
		[AttributeUsage(AttributeTargets.Class)]
		public class AgentTypeAttribute : Attribute { public Type type; public AgentTypeAttribute(Type type) { this.type = type; } }

		internal GraphOwner owner;

		// The agent is the graph owner's component: the callers reach the agent's object through it.
		public Component agent { get { return owner; } }

		// Binds a copy of the task to an owner (an instantiated owner's list holds its prefab's tasks, which stay unrun, so
		// no owner starts from another's running state): each blackboard variable field is bound to the owner's Blackboard
		// under its variable name (the field's name unless one was given).
		internal Task BindTo(GraphOwner o)
		{
			Task t = (Task)MemberwiseClone();
			t.owner = o;
			Blackboard bb = o.GetComponent<Blackboard>();
			for (Type ty = t.GetType(); ty != typeof(Task); ty = ty.BaseType)
				foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (typeof(BBVariable).IsAssignableFrom(f.FieldType))
					{
						BBVariable v = (BBVariable)f.GetValue(t);
						v = v == null ? (BBVariable)Activator.CreateInstance(f.FieldType) : v.Copy();
						if (string.IsNullOrEmpty(v.name)) v.name = f.Name;
						v.blackboard = bb;
						f.SetValue(t, v);
					}
			return t;
		}
	}

	public abstract class ActionTask : Task
	{
		public bool isRunning { get; private set; }
		internal bool lastResult;

		protected virtual void OnExecute() { }
		protected virtual void OnUpdate() { }
		protected virtual void OnStop() { }

		public void EndAction(bool success = true)
		{
			if (!isRunning) return;
			isRunning = false;
			lastResult = success;
			OnStop();
		}

		internal void Tick()
		{
			if (!isRunning) { isRunning = true; OnExecute(); }
			if (isRunning) OnUpdate();
		}
	}

	public abstract class ConditionTask : Task
	{
		protected virtual bool OnCheck() { return true; }
		internal bool Check() { return OnCheck(); }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CategoryAttribute : Attribute { public string category; public CategoryAttribute(string category) { this.category = category; } }

	[AttributeUsage(AttributeTargets.Class)]
	public class DescriptionAttribute : Attribute { public string description; public DescriptionAttribute(string description) { this.description = description; } }
}

namespace ParadoxNotion.Design
{
	[AttributeUsage(AttributeTargets.Class)]
	public class AgentTypeAttribute : Attribute { public Type type; public AgentTypeAttribute(Type type) { this.type = type; } }
}

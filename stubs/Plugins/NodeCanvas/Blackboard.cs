// Stand-in for NodeCanvas's Blackboard component and its variables (NodeCanvas, NodeCanvas.Variables), written for this build: see README.
using System;
using System.Collections.Generic;
using NodeCanvas.Variables;
using UnityEngine;

namespace NodeCanvas
{
	public class Blackboard : MonoBehaviour
	{
		public List<VariableData> variables = new List<VariableData>();

		public void SetDataValue(string name, object value)
		{
			VariableData d = variables.Find(v => v.name == name);
			if (d != null && (value == null || d.Type.IsInstanceOfType(value))) { d.Value = value; return; }
			if (d != null) variables.Remove(d);
			d = (VariableData)Activator.CreateInstance(typeof(VariableData<>).MakeGenericType(value == null ? typeof(object) : value.GetType()));
			d.name = name;
			d.Value = value;
			variables.Add(d);
		}

		public VariableData<T> GetData<T>(string name, bool warnIfMissing)
		{
			VariableData<T> d = variables.Find(v => v.name == name) as VariableData<T>;
			if (d == null && warnIfMissing) Debug.LogWarning("Blackboard: no " + typeof(T).Name + " variable '" + name + "' on " + gameObject.name);
			return d;
		}

		internal object GetDataValue(string name)
		{
			VariableData d = variables.Find(v => v.name == name);
			return d == null ? null : d.Value;
		}
	}
}

namespace NodeCanvas.Variables
{
	[Serializable]
	public abstract class VariableData
	{
		public string name;
		internal abstract Type Type { get; }
		internal abstract object Value { get; set; }
	}

	[Serializable]
	public class VariableData<T> : VariableData
	{
		public T value;
		public T GetValue() { return value; }
		public void SetValue(T newValue) { value = newValue; }
		internal override Type Type { get { return typeof(T); } }
		internal override object Value { get { return value; } set { this.value = value == null ? default(T) : (T)value; } }
	}

	// A task's variable field: bound to a blackboard variable by name when its graph owner runs it, else local.
	[Serializable]
	public abstract class BBVariable
	{
		public string name;
		[NonSerialized] internal Blackboard blackboard;
		internal BBVariable Copy() { return (BBVariable)MemberwiseClone(); }
	}

	[Serializable]
	public class BBGameObject : BBVariable
	{
		[SerializeField] GameObject local;
		public GameObject value
		{
			get { return blackboard && !string.IsNullOrEmpty(name) && blackboard.GetDataValue(name) is GameObject g ? g : local; }
			set { if (blackboard && !string.IsNullOrEmpty(name)) blackboard.SetDataValue(name, value); else local = value; }
		}
	}

	[Serializable]
	public class BBFloat : BBVariable
	{
		[SerializeField] float local;
		/// <summary>
		/// This stub has only a getter, unlike NodeCanvas's BBFloat, whose value can also be set.
		/// </summary>
		public float value { get { return blackboard && !string.IsNullOrEmpty(name) && blackboard.GetDataValue(name) is float f ? f : local; } }
	}
}

// Stand-in for the Unity engine's MonoBehaviour, coroutines and yield instructions (scripting API), written for this build: see README.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, enabledState, started, startQueued;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object r = Engine.CallNamed(this, methodName, value, out bool found);
			if (!found) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return r is IEnumerator e ? Engine.StartRoutine(this, e, methodName) : null;
		}
		public void StopCoroutine(IEnumerator routine) => Engine.StopRoutines(this, c => c.root == routine);
		public void StopCoroutine(string methodName) => Engine.StopRoutines(this, c => c.methodName == methodName);
		public void StopCoroutine(Coroutine routine) => Engine.StopRoutines(this, c => c == routine);
		public void StopAllCoroutines() => Engine.StopRoutines(this, c => true);

		public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
		public bool IsInvoking(string methodName) => Engine.invokes.Exists(i => i.owner == this && i.method == methodName);

		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal Engine.Wait kind;
		internal double until;
		internal int frame;
		internal object waitOn;
		internal bool done;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float prog;
		public bool isDone => done;
		public float progress => prog;
		public bool allowSceneActivation { get; set; } = true;
		internal virtual void Tick() { }
		internal void Finish() { done = true; prog = 1f; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object result;
		internal int startFrame;
		public Object asset => result;
		internal override void Tick() { if (Time.frameCount > startFrame) Finish(); }
	}
}

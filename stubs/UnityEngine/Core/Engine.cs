// Stand-in for the Unity engine player's frame loop and object lifecycle, written for this build: see README.
// Host/test API: Engine.Step(), RunFrames(n), RunUntilQuit(maxFrames), Reset(); frameTime (seconds a frame, default 1/60);
// NewPrefab(name): a GameObject outside the scene (no Awake/Update, not found by Find) whose children are parented first, then given components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static float frameTime = 1f / 60f;
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<Inv> invokes = new List<Inv>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, double>> timedDestroy = new List<KeyValuePair<Object, double>>();
		internal static readonly List<AsyncOperation> asyncOps = new List<AsyncOperation>();
		internal static event Action Resetting;
		internal static bool inFixed;
		static double fixedAccum;

		internal enum Wait { Frame, Seconds, EndOfFrame, Routine, Async }
		internal sealed class Inv { public MonoBehaviour owner; public string method; public double due; public float rate; public int frame; }

		public static GameObject NewPrefab(string name)
		{
			var g = new GameObject(name);
			g.isAsset = true;
			return g;
		}

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Step(); }
		public static int RunUntilQuit(int maxFrames)
		{
			int n = 0;
			while (n < maxFrames && !Application.quitting) { Step(); n++; }
			return n;
		}

		public static void Step()
		{
			Time.BeginFrame(frameTime);
			Input.BeginFrame();
			// What a click between frames (the start program's, a test's) destroyed is gone before the frame's scene load, as the engine
			// handles a click inside a frame and destroys at that frame's end.
			RunDestroys(double.NegativeInfinity);
			SceneManagement.SceneManager.RunPendingLoad();
			RunStarts();
			fixedAccum += Time.deltaTime;
			while (fixedAccum >= Time.fixedDeltaTime - 1e-6 && Time.fixedDeltaTime > 0f)
			{
				fixedAccum -= Time.fixedDeltaTime;
				inFixed = true;
				try
				{
					ForEachLive("FixedUpdate");
					try { Physics2D.Step(Time.fixedDeltaTime); } catch (Exception e) { Debug.LogException(e); }
				}
				finally { inFixed = false; }
			}
			RunStarts();
			ForEachLive("Update");
			Animator.live.RemoveAll(a => a.destroyed);
			foreach (Animator a in Animator.live.ToArray()) a.Tick();
			int f = Time.frameCount;
			double now = Time.timeAsDouble;
			ResumeWhere(c => c.frame < f && (c.kind == Wait.Frame
				|| (c.kind == Wait.Seconds && now >= c.until - 1e-6)
				|| (c.kind == Wait.Async && ((AsyncOperation)c.waitOn).isDone)));
			RunInvokes();
			foreach (AsyncOperation op in asyncOps.ToList()) { try { op.Tick(); } catch (Exception e) { Debug.LogException(e); } }
			asyncOps.RemoveAll(o => o.isDone);
			ForEachLive("LateUpdate");
			RunDestroys(now);  // the frame's destroys are done before it renders (OnGUI)
			ForEachLive("OnGUI");
			ResumeWhere(c => c.kind == Wait.EndOfFrame);
			RunDestroys(now);
		}

		static void RunDestroys(double now)
		{
			foreach (var kv in timedDestroy.Where(kv => kv.Value <= now + 1e-6).ToList()) { timedDestroy.Remove(kv); pendingDestroy.Add(kv.Key); }
			while (pendingDestroy.Count > 0)
			{
				Object o = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				if (o) DestroyNow(o);
			}
		}

		public static void Reset()
		{
			foreach (GameObject g in gameObjects.ToList()) if (!g.destroyed && g.transform.parent == null) { try { DestroyNow(g); } catch (Exception) { } }
			gameObjects.Clear(); behaviours.Clear(); startQueue.Clear(); routines.Clear(); invokes.Clear();
			pendingDestroy.Clear(); timedDestroy.Clear(); asyncOps.Clear();
			fixedAccum = 0;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.ResetMemory();
			Resources.ResetState();
			Application.ResetState();
			SceneManagement.SceneManager.ResetState();
			Debug.ResetState();
			Screen.ResetState();
			Networking.NetworkClient.ResetState();
			Networking.NetworkServer.Reset();
			Resetting?.Invoke();
		}

		static void RunStarts()
		{
			while (startQueue.Count > 0)
			{
				MonoBehaviour mb = startQueue[0];
				startQueue.RemoveAt(0);
				mb.startQueued = false;
				// An object destroyed before its first frame (as a duplicate singleton destroys itself in Awake) is never started.
				if (mb.destroyed || mb.started || !mb.enabledState || DestroyPending(mb)) continue;
				mb.started = true;
				object r = Call(mb, "Start");
				if (r is IEnumerator e && mb) StartRoutine(mb, e, null);
			}
		}

		internal static bool DestroyPending(Component c)
		{
			for (Transform t = c.transform; t != null; t = t.parent)
				if (pendingDestroy.Contains(t.gameObject)) return true;
			return pendingDestroy.Contains(c);
		}

		static void ForEachLive(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.enabledState && !mb.destroyed && Find(mb.GetType(), message) != null) Call(mb, message);
		}

		// ---- messages ----
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MethodInfo Find(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out MethodInfo m)) return m;
			for (Type x = t; x != null && m == null && x != typeof(MonoBehaviour); x = x.BaseType)
				m = x.GetMethods(All).FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition);
			methods[(t, name)] = m;
			return m;
		}

		static readonly Dictionary<(Type, string), MethodInfo[]> named = new Dictionary<(Type, string), MethodInfo[]>();
		static MethodInfo[] Candidates(Type t, string name)
		{
			if (!named.TryGetValue((t, name), out MethodInfo[] cands))
			{
				cands = new MethodInfo[0];
				for (Type x = t; x != null && x != typeof(MonoBehaviour) && cands.Length == 0; x = x.BaseType)
					cands = x.GetMethods(All).Where(mi => mi.Name == name && !mi.IsGenericMethodDefinition).ToArray();
				named[(t, name)] = cands;
			}
			return cands;
		}

		static MethodInfo FindWithArg(Type t, string name, object arg)
		{
			MethodInfo[] cands = Candidates(t, name);
			MethodInfo one = cands.FirstOrDefault(mi => mi.GetParameters().Length == 1
				&& (arg == null ? !mi.GetParameters()[0].ParameterType.IsValueType : mi.GetParameters()[0].ParameterType.IsInstanceOfType(arg)));
			MethodInfo zero = cands.FirstOrDefault(mi => mi.GetParameters().Length == 0);
			return arg == null ? zero ?? one : one ?? zero;
		}

		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
			catch (Exception e) { Debug.LogException(e, mb); }
			return null;
		}

		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Find(mb.GetType(), name);
			return m == null ? null : Invoke(mb, m, null);
		}

		internal static object CallNamed(MonoBehaviour mb, string name, object arg, out bool found)
		{
			MethodInfo m = FindWithArg(mb.GetType(), name, arg);
			found = m != null;
			if (m == null) return null;
			return Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
		}

		internal static bool Send(GameObject g, string name, object arg)
		{
			if (g.destroyed || !g.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in g.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				object r = CallNamed(mb, name, arg, out bool found);
				any |= found;
				if (r is IEnumerator e && mb) StartRoutine(mb, e, null);
			}
			return any;
		}

		// An animation event: the receiver's parameter type chooses which of the event's parameters it gets.
		internal static void SendEvent(GameObject g, AnimationEvent e)
		{
			if (g.destroyed || !g.activeInHierarchy) return;
			foreach (Component c in g.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				MethodInfo m = Candidates(mb.GetType(), e.functionName).FirstOrDefault(mi => mi.GetParameters().Length <= 1);
				if (m == null) continue;
				object arg = null;
				if (m.GetParameters().Length == 1)
				{
					Type p = m.GetParameters()[0].ParameterType;
					arg = p == typeof(int) ? e.intParameter : p == typeof(float) ? e.floatParameter : p == typeof(string) ? e.stringParameter
						: p == typeof(AnimationEvent) ? e : (object)e.objectReferenceParameter;
				}
				object r = Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (r is IEnumerator en && mb) StartRoutine(mb, en, null);
			}
		}

		// ---- lifecycle ----
		internal static void ActivateTree(GameObject root)
		{
			foreach (GameObject g in root.Tree(false).ToList())
				foreach (Component c in g.components.ToArray())
					if (g.Live && !c.destroyed) Activate(c);
		}

		internal static void Activate(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.destroyed) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				behaviours.Add(mb);
				Call(mb, "Awake");
			}
			if (mb.enabledField && !mb.enabledState && !mb.destroyed && mb.go.Live) Enable(mb);
		}

		internal static void Enable(MonoBehaviour mb)
		{
			mb.enabledState = true;
			Call(mb, "OnEnable");
			if (!mb.started && !mb.startQueued && !mb.destroyed) { mb.startQueued = true; startQueue.Add(mb); }
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (!mb.enabledState) return;
			mb.enabledState = false;
			Call(mb, "OnDisable");
		}

		static IEnumerable<GameObject> SelfActiveTree(GameObject g)
		{
			yield return g;
			foreach (Transform ch in g.transform.children.ToList())
				if (ch.gameObject.activeSelfField)
					foreach (GameObject x in SelfActiveTree(ch.gameObject)) yield return x;
		}

		internal static void DeactivateTree(GameObject root)
		{
			foreach (GameObject g in SelfActiveTree(root).ToList())
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour mb)
					{
						Disable(mb);
						StopRoutines(mb, r => true);
					}
		}

		internal static bool Serializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false);
		internal static void InitSerializedFields(object o) => InitFields(o, 0);
		static void InitFields(object o, int depth)
		{
			if (depth > 4) return;
			Type type = o.GetType();
			if (type.Assembly == typeof(Engine).Assembly) return;
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
				if (f.GetValue(o) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(o, "");
				else if (t.IsArray && t.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
				else if (t.IsClass && !t.IsAbstract && Engine.Serializable(t) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
					&& !typeof(IEnumerable).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null && t != type)
				{
					object v = Activator.CreateInstance(t);
					f.SetValue(o, v);
					InitFields(v, depth + 1);
				}
			}
		}

		internal static void ScheduleDestroy(Object o, float t)
		{
			if (t > 0f) timedDestroy.Add(new KeyValuePair<Object, double>(o, Time.timeAsDouble + t));
			else if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject g)
			{
				if (g.Live) DeactivateTree(g);
				DestroyTree(g);
				Transform p = g.transform.parent;
				if (p != null) p.children.Remove(g.transform);
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
			else if (o is Component c)
			{
				if (c is MonoBehaviour mb) { Disable(mb); Forget(mb); if (mb.awoken) Call(mb, "OnDestroy"); }
				c.destroyed = true;
				c.go?.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static void DestroyTree(GameObject g)
		{
			g.destroyed = true;
			foreach (Component c in g.components.ToArray())
			{
				if (c is MonoBehaviour mb) { Forget(mb); if (mb.awoken) Call(mb, "OnDestroy"); }
				c.destroyed = true;
			}
			foreach (Transform ch in g.transform.children.ToList()) DestroyTree(ch.gameObject);
			gameObjects.Remove(g);
		}

		static void Forget(MonoBehaviour mb)
		{
			StopRoutines(mb, r => true);
			invokes.RemoveAll(i => i.owner == mb);
			behaviours.Remove(mb);
		}

		internal static IEnumerable<Object> FindLive(Type type)
		{
			foreach (GameObject g in gameObjects.ToArray())
			{
				if (g.destroyed || !g.Live) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				else foreach (Component c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		// ---- coroutines ----
		internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator e, string name)
		{
			if (e == null) return null;
			if (mb.destroyed || !mb.go.Live)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = mb, root = e, methodName = name };
			c.stack.Push(e);
			routines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopRoutines(MonoBehaviour mb, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in routines.Where(r => r.owner == mb && which(r)).ToList()) Finish(c);
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true;
			routines.Remove(c);
			foreach (Coroutine w in c.waiters.ToList()) if (!w.done) Resume(w);
			c.waiters.Clear();
		}

		static void ResumeWhere(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in routines.Where(ready).ToList()) if (!c.done) Resume(c);
		}

		static void Resume(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, c.owner); Finish(c); return; }
				if (c.done) return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				c.frame = Time.frameCount;
				c.waitOn = null;
				switch (y)
				{
					case WaitForSeconds w: c.kind = Wait.Seconds; c.until = Time.timeAsDouble + w.seconds; return;
					case WaitForEndOfFrame _: c.kind = Wait.EndOfFrame; return;
					case Coroutine r:
						if (r.done) continue;
						c.kind = Wait.Routine; c.waitOn = r; r.waiters.Add(c); return;
					case AsyncOperation op:
						if (op.isDone) continue;
						c.kind = Wait.Async; c.waitOn = op; return;
					case IEnumerator inner:
						c.stack.Push(inner); continue;
					default: c.kind = Wait.Frame; return;
				}
			}
		}

		// ---- invoke ----
		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
		{
			invokes.Add(new Inv { owner = mb, method = method, due = Time.timeAsDouble + time, rate = rate, frame = Time.frameCount });
		}

		static void RunInvokes()
		{
			double now = Time.timeAsDouble;
			foreach (Inv i in invokes.Where(x => x.due <= now + 1e-6 && x.frame < Time.frameCount).OrderBy(x => x.due).ToList())
			{
				if (!invokes.Contains(i)) continue;
				if (i.rate > 0f) { i.due += i.rate; i.frame = Time.frameCount; } else invokes.Remove(i);
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				if (Find(i.owner.GetType(), i.method) == null) { Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called."); continue; }
				Call(i.owner, i.method);
			}
		}
	}
}

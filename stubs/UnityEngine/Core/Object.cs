// Stand-in for the Unity engine's Object (scripting API), written for this build: see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int id = ++nextId;
		internal bool destroyed;
		internal bool dontDestroy;
		string _name = "";

		public virtual string name { get => _name; set => _name = value; }
		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
			else target.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => Engine.FindLive(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindLive(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = Engine.FindLive(type).ToList();
			Array arr = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation, null);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation, null);

		static Object Clone(Object original, Vector3? pos, Quaternion? rot, Transform parent)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var map = new Dictionary<object, object>();
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map, typeof(Object));
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var m = new Dictionary<object, object>();
			GameObject root = CloneTree(srcGo, m);
			root.name = srcGo.name + "(Clone)";
			if (srcGo.transform.parent != null)
			{
				root.transform.localPosition = srcGo.transform.position;
				root.transform.localRotation = srcGo.transform.rotation;
				root.transform.localScale = srcGo.transform.lossyScale;
			}
			foreach (var kv in m.ToList())
				if (kv.Key is Component c) CopyFields(c, kv.Value, m, c is Transform ? typeof(Transform) : BaseOf(c));
			if (parent != null) root.transform.SetParentNoActivation(parent, false);
			if (pos.HasValue) root.transform.position = pos.Value;
			if (rot.HasValue) root.transform.rotation = rot.Value;
			root.isAsset = false;
			root.MarkAsset(root.transform.parent != null && root.transform.parent.gameObject.isAsset);
			Engine.ActivateTree(root);
			return m[original] as Object;
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, true);
			go.isAsset = true;
			go.activeSelfField = src.activeSelfField;
			go.tagField = src.tagField;
			go.layer = src.layer;
			map[src] = go;
			if (src.transform is RectTransform) go.AddComponentRaw(typeof(RectTransform));
			Transform st = src.transform, t = go.transform;
			t.CopyLocal(st);
			map[st] = t;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				Component nc = go.AddComponentRaw(c.GetType());
				if (c is Behaviour b) ((Behaviour)nc).enabledField = b.enabledField;
				map[c] = nc;
			}
			foreach (Transform child in st.children)
			{
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.SetParentNoActivation(t, false);
			}
			return go;
		}

		static Type BaseOf(Component c) => c is MonoBehaviour ? typeof(MonoBehaviour) : c is Behaviour ? typeof(Behaviour) : typeof(Component);

		static void CopyFields(object src, object dst, Dictionary<object, object> map, Type stop)
		{
			for (Type t = src.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly) // a readonly field is not serialized: the copy keeps its own (a collider's physics id)
						f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			// A null field value stays null in the copy here, unlike Unity's serialization, which
			// gives a null field of a serializable class type a new default instance and a null
			// string an empty one.
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (map.TryGetValue(v, out object mapped)) return mapped;
			if (v is Object) return v;
			Type t = v.GetType();
			if (v is Delegate d)
			{
				if (d.GetInvocationList().Length == 1 && d.Target != null && map.TryGetValue(d.Target, out object nt))
					return Delegate.CreateDelegate(t, nt, d.Method);
				return v;
			}
			if (t.IsArray)
			{
				var a = (Array)v;
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (object o in (IList)v) nl.Add(CopyValue(o, map));
				return nl;
			}
			if (t.IsValueType)
			{
				if (t.Namespace == "UnityEngine" || !Engine.Serializable(t)) return v;
				object box = v;
				CopyFields(v, box = Activator.CreateInstance(t), map, null);
				return box;
			}
			if (Engine.Serializable(t) && !(v is IEnumerable) && t.GetConstructor(Type.EmptyTypes) != null)
			{
				object n = Activator.CreateInstance(t);
				// Registering the copy in the map makes two fields that pointed at the same plain
				// serializable object share one copy here, unlike Unity's default serialization,
				// which gives each such field its own copy.
				map[v] = n;
				CopyFields(v, n, map, null);
				return n;
			}
			return v;
		}
	}
}

// Stand-in for the Unity engine's GameObject (scripting API), written for this build: see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;
		internal bool isAsset;
		internal string tagField = "Untagged";
		internal string scene = SceneManagement.SceneManager.SceneForNewObject;
		Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool raw)
		{
			this.name = name;
			_transform = new Transform();
			Attach(_transform);
			Engine.gameObjects.Add(this);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is stored as the layer in this stub, unlike Unity, which logs an error and
		/// rejects a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag in this stub, and null becomes Untagged, unlike Unity,
		/// which throws when the tag is not defined in the Tag Manager.
		/// </summary>
		public string tag { get => tagField; set => tagField = value ?? "Untagged"; }
		public bool activeSelf => activeSelfField;
		public bool activeInHierarchy => !destroyed && activeSelfField && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
		internal bool Live => activeInHierarchy && !isAsset;

		void Attach(Component c) { c.go = this; components.Add(c); }

		internal Component AddComponentRaw(Type type)
		{
			if (type == typeof(Transform)) return _transform;
			if (type == typeof(RectTransform) && _transform is RectTransform) return _transform;
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is RectTransform rt)
			{
				rt.TakeOver(_transform);
				components[components.IndexOf(_transform)] = rt;
				rt.go = this;
				_transform = rt;
				return rt;
			}
			Attach(c);
			Engine.InitSerializedFields(c);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in ((RequireComponent)a).Types())
					if (GetComponent(r) == null) AddComponent(r);
			Component c = AddComponentRaw(componentType);
			if (Live) Engine.Activate(c);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform ch in _transform.children.ToList())
				foreach (GameObject g in ch.gameObject.Tree(includeInactive)) yield return g;
		}
		public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			foreach (GameObject g in Tree(includeInactive)) { Component c = g.GetComponent(type); if (c != null) return c; }
			return null;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = _transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public void SetActive(bool value)
		{
			if (destroyed || activeSelfField == value) return;
			bool was = Live;
			activeSelfField = value;
			if (isAsset) return;
			if (!was && Live) Engine.ActivateTree(this);
			else if (was && !Live) Engine.DeactivateTree(this);
		}

		internal void MarkAsset(bool asset)
		{
			isAsset = asset;
			foreach (Transform c in _transform.children) c.gameObject.MarkAsset(asset);
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			foreach (GameObject g in Tree(false).ToList()) any |= Engine.Send(g, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		static IEnumerable<GameObject> LiveObjects() => Engine.gameObjects.Where(g => g.Live && !g.destroyed);
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject g in LiveObjects())
					if (g.transform.parent == null && g.name == parts[0])
					{
						Transform t = g.transform.Find(parts[1]);
						if (t != null && t.gameObject.Live) return t.gameObject;
					}
				return null;
			}
			return LiveObjects().FirstOrDefault(g => g.name == name);
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// A tag that is not defined just finds nothing and gives null here, unlike Unity, which
		/// throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => LiveObjects().FirstOrDefault(g => g.tagField == tag);
		public static GameObject[] FindGameObjectsWithTag(string tag) => LiveObjects().Where(g => g.tagField == tag).ToArray();
	}
}

// Stand-in for the Unity engine's Transform and RectTransform (scripting API), written for this build: see README.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		internal Transform() { }

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = Norm(value); }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 lossyScale => parentField == null ? ls : Vector3.Scale(parentField.lossyScale, ls);

		public Vector3 position
		{
			get => parentField == null ? lp : parentField.TransformPoint(lp);
			set => lp = parentField == null ? value : parentField.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentField == null ? lr : parentField.rotation * lr;
			set => lr = parentField == null ? Norm(value) : Quaternion.Inverse(parentField.rotation) * Norm(value);
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

		static Quaternion Norm(Quaternion q)
		{
			float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return m < 1e-6f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		/// <summary>
		/// Internal in this stub, so game code can't call TransformPoint or InverseTransformPoint,
		/// unlike Unity, where both are public.
		/// </summary>
		internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}

		public Transform parent { get => parentField; set => SetParent(value, true); }
		public Transform root { get { Transform t = this; while (t.parentField != null) t = t.parentField; return t; } }
		public int childCount => children.Count;
		/// <summary>
		/// A bad index throws the list's ArgumentOutOfRangeException in this stub, unlike Unity,
		/// which throws a UnityException saying the child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			GameObject g = gameObject;
			bool was = g.Live;
			SetParentNoActivation(p, worldPositionStays);
			bool asset = p != null && p.gameObject.isAsset;
			if (asset != g.isAsset) g.MarkAsset(asset);
			if (!was && g.Live) Engine.ActivateTree(g);
			else if (was && !g.Live) Engine.DeactivateTree(g);
		}

		internal void SetParentNoActivation(Transform p, bool stays)
		{
			if (p == parentField) return;
			for (Transform x = p; x != null; x = x.parentField) if (x == this) { Debug.LogError("Cannot make a transform a child of itself."); return; }
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			parentField?.children.Remove(this);
			parentField = p;
			p?.children.Add(this);
			if (stays)
			{
				position = wp; rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(Div(wsc.x, ps.x), Div(wsc.y, ps.y), Div(wsc.z, ps.z));
			}
		}

		internal void CopyLocal(Transform src) { lp = src.lp; lr = src.lr; ls = src.ls; }

		internal void TakeOver(Transform old)
		{
			CopyLocal(old);
			parentField = old.parentField;
			if (parentField != null) parentField.children[parentField.children.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (Transform c in children) c.parentField = this;
			old.children.Clear();
			old.destroyed = true;
		}

		public void SetAsLastSibling() { if (parentField == null) return; parentField.children.Remove(this); parentField.children.Add(this); }

		public void Rotate(Vector3 eulers) => localRotation = lr * Quaternion.Euler(eulers);
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void Translate(Vector3 translation) => position += rotation * translation;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
	}

	public sealed class RectTransform : Transform
	{
		/// <summary>
		/// Internal fields in this stub, so game code can't set anchors or pivot, unlike Unity's
		/// public properties.
		/// </summary>
		internal Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		Vector2 Size
		{
			get
			{
				var pr = parentField as RectTransform;
				if (pr == null) return sizeDelta;
				Rect r = pr.rect;
				return new Vector2(r.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, r.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
			}
		}
		public Rect rect { get { Vector2 s = Size; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }

		Vector2 AnchorRef
		{
			get
			{
				var pr = parentField as RectTransform;
				if (pr == null) return Vector2.zero;
				Rect r = pr.rect;
				float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
				return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
			}
		}
		public Vector2 anchoredPosition
		{
			get { Vector2 a = AnchorRef; Vector3 p = localPosition; return new Vector2(p.x - a.x, p.y - a.y); }
			set { Vector2 a = AnchorRef; localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z); }
		}
	}
}

// Stand-in for the Unity engine's Collider2D, CircleCollider2D, BoxCollider2D and PolygonCollider2D (scripting API),
// written for this build: see README. Shapes are world circles and axis-aligned boxes (a polygon by its bounds).
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		static int nextPhysId;
		internal readonly int physId = ++nextPhysId;
		public bool isTrigger;
		public Vector2 offset;

		public Bounds bounds
		{
			get
			{
				Physics2D.Shape s = GetShape();
				Vector2 h = s.circle ? new Vector2(s.r, s.r) : s.half;
				return new Bounds(new Vector3(s.c.x, s.c.y, transform.position.z), new Vector3(h.x * 2f, h.y * 2f, 0f));
			}
		}

		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

		internal Vector2 WorldScale()
		{
			Vector3 s = transform.lossyScale;
			return new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
		}

		/// <summary>
		/// Scales and shifts the offset but ignores the transform's rotation, which the engine
		/// applies to both the offset and the shape.
		/// </summary>
		internal Vector2 WorldPoint(Vector2 local)
		{
			Vector2 s = WorldScale();
			Vector3 p = transform.position;
			return new Vector2(p.x + local.x * s.x, p.y + local.y * s.y);
		}

		internal virtual Physics2D.Shape GetShape() => Physics2D.Shape.Box(WorldPoint(offset), Vector2.zero);
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override Physics2D.Shape GetShape() { Vector2 s = WorldScale(); return Physics2D.Shape.Circle(WorldPoint(offset), radius * Mathf.Max(s.x, s.y)); }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override Physics2D.Shape GetShape() { Vector2 s = WorldScale(); return Physics2D.Shape.Box(WorldPoint(offset), new Vector2(size.x * s.x, size.y * s.y) * 0.5f); }
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[0];
		internal override Physics2D.Shape GetShape()
		{
			// No points gives a zero-size box that can still touch others; the engine's empty
			// polygon has no shape.
			if (points == null || points.Length == 0) return base.GetShape();
			Vector2 min = points[0], max = points[0];
			foreach (Vector2 p in points) { min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y)); max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y)); }
			Vector2 s = WorldScale();
			Vector2 half = (max - min) * 0.5f;
			return Physics2D.Shape.Box(WorldPoint(offset + (min + max) * 0.5f), new Vector2(half.x * s.x, half.y * s.y));
		}
	}
}

// Stand-in for the Unity engine's Physics2D (scripting API), written for this build: see README.
// Plain 2D physics: bodies move by their velocity, overlapping colliders get trigger/collision messages and
// solid contacts with a dynamic body are pushed apart; queries answer from the live colliders.
// No gravity (a top-down game). Shapes: circles and axis-aligned boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = ~0;

		internal struct Shape
		{
			public bool circle;
			public Vector2 c, half;
			public float r;
			public static Shape Circle(Vector2 c, float r) => new Shape { circle = true, c = c, r = r };
			public static Shape Box(Vector2 c, Vector2 half) => new Shape { c = c, half = half };
			public float MinX => c.x - (circle ? r : half.x);
			public float MaxX => c.x + (circle ? r : half.x);
		}

		// Overlap of a and b: normal points from b to a, depth > 0 when they overlap, point on b's surface.
		internal static bool Overlap(Shape a, Shape b, out Vector2 normal, out float depth, out Vector2 point)
		{
			if (a.circle && b.circle)
			{
				Vector2 d = a.c - b.c; float m = d.magnitude;
				normal = m > 1e-6f ? d / m : Vector2.up;
				depth = a.r + b.r - m; point = b.c + normal * b.r;
			}
			else if (!a.circle && !b.circle)
			{
				Vector2 d = a.c - b.c;
				float ox = a.half.x + b.half.x - Mathf.Abs(d.x), oy = a.half.y + b.half.y - Mathf.Abs(d.y);
				if (ox < oy) { normal = new Vector2(d.x < 0f ? -1f : 1f, 0f); depth = ox; }
				else { normal = new Vector2(0f, d.y < 0f ? -1f : 1f); depth = oy; }
				Vector2 lo = new Vector2(Mathf.Max(a.c.x - a.half.x, b.c.x - b.half.x), Mathf.Max(a.c.y - a.half.y, b.c.y - b.half.y));
				Vector2 hi = new Vector2(Mathf.Min(a.c.x + a.half.x, b.c.x + b.half.x), Mathf.Min(a.c.y + a.half.y, b.c.y + b.half.y));
				point = (lo + hi) * 0.5f;
			}
			else if (a.circle)
			{
				CircleBox(a.c, a.r, b, out normal, out depth, out point);
			}
			else
			{
				CircleBox(b.c, b.r, a, out normal, out depth, out point);
				point -= normal * depth;
				normal = -normal;
			}
			return depth > 0f;
		}

		// Circle against box: normal from the box to the circle, point on the box.
		static void CircleBox(Vector2 c, float r, Shape box, out Vector2 normal, out float depth, out Vector2 point)
		{
			Vector2 lo = box.c - box.half, hi = box.c + box.half;
			Vector2 q = new Vector2(Mathf.Clamp(c.x, lo.x, hi.x), Mathf.Clamp(c.y, lo.y, hi.y));
			Vector2 d = c - q; float m = d.magnitude;
			if (m > 1e-6f) { normal = d / m; depth = r - m; point = q; return; }
			// Centre inside the box: leave by the nearest face.
			float[] gaps = { c.x - lo.x, hi.x - c.x, c.y - lo.y, hi.y - c.y };
			int k = 0; for (int i = 1; i < 4; i++) if (gaps[i] < gaps[k]) k = i;
			normal = k == 0 ? Vector2.left : k == 1 ? Vector2.right : k == 2 ? Vector2.down : Vector2.up;
			depth = r + gaps[k];
			point = c + normal * gaps[k];
		}

		internal static bool Live(Collider2D c) => c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;
		static bool InMask(Collider2D c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

		static List<Collider2D> LiveColliders(int mask)
		{
			var list = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>()) if (Live(c) && InMask(c, mask)) list.Add(c);
			return list;
		}

		// ---- the fixed step ----

		// Solid colliders closer than this still touch (so a resting contact stays, as in the engine).
		const float ContactOffset = 0.01f;
		struct Pair { public Collider2D a, b; public bool trigger; public Vector2 normal, point; }
		static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();

		internal static void Step(float dt)
		{
			foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
				if (body != null && body.gameObject.activeInHierarchy) body.Integrate(dt);

			// Every layer pairs with every other here; the engine's layer collision matrix, which
			// can turn off contacts between two layers, is not consulted.
			var cols = LiveColliders(AllLayers);
			int n = cols.Count;
			var shapes = new Shape[n]; var bodies = new Rigidbody2D[n];
			for (int i = 0; i < n; i++) { shapes[i] = cols[i].GetShape(); bodies[i] = cols[i].attachedRigidbody; }
			var order = new int[n]; for (int i = 0; i < n; i++) order[i] = i;
			Array.Sort(order, (p, q) => { int s = shapes[p].MinX.CompareTo(shapes[q].MinX); return s != 0 ? s : cols[p].physId.CompareTo(cols[q].physId); });

			var now = new Dictionary<long, Pair>();
			for (int oi = 0; oi < n; oi++)
			{
				int i = order[oi];
				for (int oj = oi + 1; oj < n; oj++)
				{
					int j = order[oj];
					if (shapes[j].MinX > shapes[i].MaxX + ContactOffset) break;
					Rigidbody2D bi = bodies[i], bj = bodies[j];
					if (bi == null && bj == null) continue;
					if (bi != null && bi == bj) continue;
					bool trigger = cols[i].isTrigger || cols[j].isTrigger;
					bool di = bi != null && bi.Dynamic, dj = bj != null && bj.Dynamic;
					if (!trigger && !di && !dj) continue;
					int a = i, b = j;
					if (cols[a].physId > cols[b].physId) { a = j; b = i; }
					Overlap(shapes[a], shapes[b], out Vector2 normal, out float depth, out Vector2 point);
					if (depth <= (trigger ? 0f : -ContactOffset)) continue;
					now[Key(cols[a], cols[b])] = new Pair { a = cols[a], b = cols[b], trigger = trigger, normal = normal, point = point };
					if (!trigger && depth > 0f) Separate(bodies[a], bodies[b], normal, depth);
				}
			}

			foreach (var kv in now)
			{
				bool stay = touching.TryGetValue(kv.Key, out Pair old) && old.trigger == kv.Value.trigger;
				if (!stay && touching.ContainsKey(kv.Key)) Send(old, "Exit");
				// Stay goes out every step, sleeping bodies included, while the engine sends no
				// stay events for a sleeping body.
				Send(kv.Value, stay ? "Stay" : "Enter");
			}
			foreach (var kv in touching) if (!now.ContainsKey(kv.Key)) Send(kv.Value, "Exit");
			touching = now;
		}

		static long Key(Collider2D a, Collider2D b) => ((long)a.physId << 32) | (uint)b.physId;

		static void Separate(Rigidbody2D ba, Rigidbody2D bb, Vector2 normal, float depth)
		{
			bool da = ba != null && ba.Dynamic, db = bb != null && bb.Dynamic;
			// Two dynamic bodies each take half the depth at once, whatever their masses; the
			// engine's solver shares the push by mass over its iterations.
			float share = da && db ? 0.5f : 1f;
			if (da) { ba.position += normal * (depth * share); float v = Vector2.Dot(ba.velocity, normal); if (v < 0f) ba.velocity -= normal * v; }
			if (db) { bb.position -= normal * (depth * share); float v = Vector2.Dot(bb.velocity, normal); if (v > 0f) bb.velocity -= normal * v; }
		}

		static void Send(Pair p, string phase)
		{
			if (p.trigger)
			{
				string msg = "OnTrigger" + phase + "2D";
				Deliver(p.a, msg, p.b);
				Deliver(p.b, msg, p.a);
			}
			else
			{
				string msg = "OnCollision" + phase + "2D";
				bool exit = phase == "Exit";
				Deliver(p.a, msg, Make(p.b, p.a, p.point, p.normal, exit));
				Deliver(p.b, msg, Make(p.a, p.b, p.point, -p.normal, exit));
			}
		}

		static Collision2D Make(Collider2D other, Collider2D self, Vector2 point, Vector2 normal, bool exit) => new Collision2D
		{
			collider = other, otherCollider = self, rigidbody = other != null ? other.attachedRigidbody : null,
			contacts = exit ? new ContactPoint2D[0] : new[] { new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = self } }
		};

		// To the collider's object and, when the body sits on another object, to the body's object too.
		static void Deliver(Collider2D self, string msg, object arg)
		{
			if (self == null || self.gameObject == null) return;
			GameObject go = self.gameObject;
			Rigidbody2D body = self.attachedRigidbody;
			GameObject bodyGo = body != null ? body.gameObject : null;
			try { go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver); }
			catch (Exception e) { Debug.LogException(e); }
			if (bodyGo != null && bodyGo != go)
			{
				try { bodyGo.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		// ---- queries ----

		static Collider2D[] OverlapAll(Shape probe, int layerMask)
		{
			var hits = new List<Collider2D>();
			foreach (Collider2D c in LiveColliders(layerMask))
				if (Overlap(probe, c.GetShape(), out _, out _, out _)) hits.Add(c);
			return hits.ToArray();
		}

		/// <summary>
		/// Unlike the engine's, this query, OverlapAreaAll and the casts need an explicit layerMask
		/// and take no minDepth or maxDepth.
		/// </summary>
		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
		{
			Collider2D[] all = OverlapAll(Shape.Circle(point, radius), layerMask);
			return all.Length > 0 ? all[0] : null;
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => OverlapAll(Shape.Circle(point, radius), layerMask);

		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask) =>
			OverlapAll(Shape.Box((pointA + pointB) * 0.5f, new Vector2(Mathf.Abs(pointA.x - pointB.x), Mathf.Abs(pointA.y - pointB.y)) * 0.5f), layerMask);

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			RaycastHit2D[] all = CircleCastAll(origin, radius, direction, distance, layerMask);
			return all.Length > 0 ? all[0] : default(RaycastHit2D);
		}

		public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
		{
			RaycastHit2D[] all = CircleCastAll(origin, radius, direction, distance, layerMask);
			int count = Math.Min(all.Length, results.Length);
			Array.Copy(all, results, count);
			return count;
		}

		// Sweeps a circle from origin along direction; colliders it starts in are hit at distance 0. Sorted by distance.
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			Vector2 dir = direction.normalized;
			bool sweep = dir != Vector2.zero && distance > 0f;
			if (float.IsInfinity(distance)) distance = 1e6f;
			var hits = new List<RaycastHit2D>();
			Shape probe = Shape.Circle(origin, radius);
			foreach (Collider2D c in LiveColliders(layerMask))
			{
				Shape s = c.GetShape();
				if (Overlap(probe, s, out Vector2 n0, out _, out Vector2 p0))
				{
					hits.Add(new RaycastHit2D { collider = c, point = p0, normal = sweep ? -dir : n0, distance = 0f, fraction = 0f });
					continue;
				}
				if (!sweep) continue;
				float t = s.circle ? RayCircle(origin, dir, s.c, s.r + radius) : RayRoundedBox(origin, dir, s, radius);
				if (t < 0f || t > distance) continue;
				Vector2 at = origin + dir * t;
				Vector2 onShape = s.circle ? s.c + (at - s.c).normalized * s.r
					: new Vector2(Mathf.Clamp(at.x, s.c.x - s.half.x, s.c.x + s.half.x), Mathf.Clamp(at.y, s.c.y - s.half.y, s.c.y + s.half.y));
				hits.Add(new RaycastHit2D { collider = c, point = onShape, normal = (at - onShape).normalized, distance = t, fraction = t / distance });
			}
			hits.Sort((p, q) => p.distance.CompareTo(q.distance));
			return hits.ToArray();
		}

		// First t >= 0 where origin + dir * t enters the circle, or -1.
		static float RayCircle(Vector2 o, Vector2 dir, Vector2 c, float r)
		{
			Vector2 m = o - c;
			float b = Vector2.Dot(m, dir), cc = Vector2.Dot(m, m) - r * r;
			if (cc <= 0f) return 0f;
			if (b > 0f) return -1f;
			float disc = b * b - cc;
			return disc < 0f ? -1f : -b - (float)Math.Sqrt(disc);
		}

		static float RayBox(Vector2 o, Vector2 dir, Vector2 c, Vector2 half)
		{
			float tmin = 0f, tmax = float.MaxValue;
			for (int k = 0; k < 2; k++)
			{
				float oo = k == 0 ? o.x : o.y, d = k == 0 ? dir.x : dir.y, lo = (k == 0 ? c.x - half.x : c.y - half.y), hi = (k == 0 ? c.x + half.x : c.y + half.y);
				if (Math.Abs(d) < 1e-9f) { if (oo < lo || oo > hi) return -1f; continue; }
				float t1 = (lo - oo) / d, t2 = (hi - oo) / d;
				if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; }
				tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return -1f;
			}
			return tmin;
		}

		// The box grown by r with rounded corners: two grown boxes and four corner circles.
		static float RayRoundedBox(Vector2 o, Vector2 dir, Shape s, float r)
		{
			float best = -1f;
			void Take(float t) { if (t >= 0f && (best < 0f || t < best)) best = t; }
			Take(RayBox(o, dir, s.c, new Vector2(s.half.x + r, s.half.y)));
			Take(RayBox(o, dir, s.c, new Vector2(s.half.x, s.half.y + r)));
			for (int sx = -1; sx <= 1; sx += 2)
				for (int sy = -1; sy <= 1; sy += 2)
					Take(RayCircle(o, dir, s.c + new Vector2(sx * s.half.x, sy * s.half.y), r));
			return best;
		}
	}
}

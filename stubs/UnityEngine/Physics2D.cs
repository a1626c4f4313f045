// Stand-in for Unity's 2D physics queries (Physics2D, Collider2D, BoxCollider2D, CircleCollider2D, RaycastHit2D): shapes on unrotated objects.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public abstract class Collider2D : Behaviour {
		public Vector2 offset;

		/// <summary>
		/// Rotation is ignored in this stub: boxes stay axis-aligned and points are only scaled,
		/// while Unity's colliders turn with their transform.
		/// </summary>
		internal Vector2 Center {
			get {
				Vector3 p = transform.position, s = transform.lossyScale;
				return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
			}
		}

		internal bool Live => m_Enabled && gameObject.activeInHierarchy;

		internal abstract bool Contains(Vector2 p);
		internal abstract bool OverlapsCircle(Vector2 c, float r);

		public bool OverlapPoint(Vector2 point) { return Live && Contains(point); }
	}

	public class BoxCollider2D : Collider2D {
		Vector2 m_Size = Vector2.one;

		public Vector2 size { get => m_Size; set => m_Size = value; }

		Vector2 Half {
			get {
				Vector3 s = transform.lossyScale;
				return new Vector2(Math.Abs(m_Size.x * s.x) / 2f, Math.Abs(m_Size.y * s.y) / 2f);
			}
		}

		internal override bool Contains(Vector2 p) {
			Vector2 c = Center, h = Half;
			return Math.Abs(p.x - c.x) <= h.x && Math.Abs(p.y - c.y) <= h.y;
		}

		internal override bool OverlapsCircle(Vector2 p, float r) {
			Vector2 c = Center, h = Half;
			float dx = Math.Max(Math.Abs(p.x - c.x) - h.x, 0f), dy = Math.Max(Math.Abs(p.y - c.y) - h.y, 0f);
			return dx * dx + dy * dy <= r * r;
		}
	}

	public class CircleCollider2D : Collider2D {
		float m_Radius = 0.5f;

		public float radius { get => m_Radius; set => m_Radius = value; }

		float WorldRadius {
			get {
				Vector3 s = transform.lossyScale;
				return m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}

		internal override bool Contains(Vector2 p) { return (p - Center).sqrMagnitude <= WorldRadius * WorldRadius; }
		internal override bool OverlapsCircle(Vector2 p, float r) { return (p - Center).sqrMagnitude <= (WorldRadius + r) * (WorldRadius + r); }
	}

	public struct RaycastHit2D {
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform => (object)collider == null ? null : collider.transform;

		public static implicit operator bool(RaycastHit2D hit) { return (object)hit.collider != null; }
	}

	public static class Physics2D {
		public const int DefaultRaycastLayers = ~(1 << 2);

		static List<Collider2D> Colliders(int layerMask) {
			var list = new List<Collider2D>();
			foreach (Collider2D c in EngineLoop.Find(typeof(Collider2D), false))
				if (c.m_Enabled && ((1 << c.gameObject.layer) & layerMask) != 0)
					list.Add(c);
			return list;
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) {
			return Colliders(layerMask).FindAll(c => c.OverlapsCircle(point, radius)).ToArray();
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) {
			return Colliders(layerMask).Find(c => c.Contains(point));
		}

		// The ray meets each collider in the plane z = its object's z; hits sorted by that z, nearest (lowest) first.
		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			var hits = new List<(float z, int i, RaycastHit2D hit)>();
			Vector3 o = ray.origin, d = ray.direction;
			if (Math.Abs(d.z) < 1e-6f)
				return new RaycastHit2D[0];
			foreach (var c in Colliders(layerMask)) {
				float z = c.transform.position.z, t = (z - o.z) / d.z;
				if (t < 0f || t > distance)
					continue;
				Vector2 p = new Vector2(o.x + d.x * t, o.y + d.y * t);
				if (c.Contains(p))
					hits.Add((z, hits.Count, new RaycastHit2D { collider = c, point = p, distance = t }));
			}
			hits.Sort((a, b) => a.z != b.z ? a.z.CompareTo(b.z) : a.i.CompareTo(b.i));
			return hits.ConvertAll(h => h.hit).ToArray();
		}

		public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			var hits = GetRayIntersectionAll(ray, distance, layerMask);
			return hits.Length > 0 ? hits[0] : default;
		}
	}
}

// Stand-in for UnityEngine.Physics2D: point and ray queries over the enabled 2D colliders of active
// objects; nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D m_Collider;
		public Vector2 m_Point;
		public Vector2 m_Normal;
		public float m_Distance;
		public float m_Fraction;

		public Collider2D collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector2 point { get { return m_Point; } set { m_Point = value; } }
		public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public float fraction { get { return m_Fraction; } set { m_Fraction = value; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
	}

	public class Physics2D
	{
		public const int DefaultRaycastLayers = -5;

		private static bool s_QueriesHitTriggers = true;

		// The enabled colliders of active objects in the layers of the mask, by increasing z.
		private static List<Collider2D> Candidates(int layerMask)
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (c == null || !c.isActiveAndEnabled) continue;
				if (c.isTrigger && !s_QueriesHitTriggers) continue;
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				list.Add(c);
			}
			list.Sort((a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
			return list;
		}

		public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers); }

		public static Collider2D OverlapPoint(Vector2 point, int layerMask)
		{
			foreach (Collider2D c in Candidates(layerMask))
				if (c.OverlapPoint(point)) return c;
			return null;
		}

		public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, DefaultRaycastLayers); }

		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
		{
			List<Collider2D> hits = new List<Collider2D>();
			foreach (Collider2D c in Candidates(layerMask))
				if (c.OverlapPoint(point)) hits.Add(c);
			return hits.ToArray();
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			RaycastHit2D[] all = RaycastAll(origin, direction, distance, layerMask);
			return all.Length > 0 ? all[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers); }

		// Hits by increasing distance.
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			Vector2 dir = direction.normalized;
			float max = float.IsInfinity(distance) ? 1E+30f : distance;
			foreach (Collider2D c in Candidates(layerMask))
			{
				float d = c.RaycastDistance(origin, dir, max);
				if (d < 0f) continue;
				RaycastHit2D h = new RaycastHit2D();
				h.m_Collider = c;
				h.m_Distance = d;
				h.m_Point = origin + dir * d;
				h.m_Normal = -dir;
				h.m_Fraction = max > 0f ? d / max : 0f;
				hits.Add(h);
			}
			hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
			return hits.ToArray();
		}
	}
}

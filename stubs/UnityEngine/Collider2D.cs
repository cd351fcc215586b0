// Stand-in for UnityEngine.Collider2D and BoxCollider2D: shapes kept as values, tested against points and
// rays in the object's own space (no simulation).
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 m_Offset = Vector2.zero;
		public bool m_IsTrigger = false;

		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		// World-space box around the shape.
		public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(m_Offset), Vector3.zero); } }

		// Whether the world point lies inside the shape.
		public virtual bool OverlapPoint(Vector2 point) { return false; }

		// Distance along the world ray to the shape, or -1 when it is missed.
		internal virtual float RaycastDistance(Vector2 origin, Vector2 direction, float maxDistance) { return -1f; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector2 h = m_Size * 0.5f;
				Vector3 p0 = t.TransformPoint(new Vector3(m_Offset.x - h.x, m_Offset.y - h.y, 0f));
				Bounds b = new Bounds(p0, Vector3.zero);
				b.Encapsulate(t.TransformPoint(new Vector3(m_Offset.x + h.x, m_Offset.y - h.y, 0f)));
				b.Encapsulate(t.TransformPoint(new Vector3(m_Offset.x - h.x, m_Offset.y + h.y, 0f)));
				b.Encapsulate(t.TransformPoint(new Vector3(m_Offset.x + h.x, m_Offset.y + h.y, 0f)));
				Vector3 c = b.center;
				c.z = t.position.z;
				Vector3 s = b.size;
				s.z = 0f;
				return new Bounds(c, s);
			}
		}

		public override bool OverlapPoint(Vector2 point)
		{
			Transform t = transform;
			Vector3 l = t.InverseTransformPoint(new Vector3(point.x, point.y, t.position.z));
			float hx = Mathf.Abs(m_Size.x) * 0.5f, hy = Mathf.Abs(m_Size.y) * 0.5f;
			return Mathf.Abs(l.x - m_Offset.x) <= hx && Mathf.Abs(l.y - m_Offset.y) <= hy;
		}

		internal override float RaycastDistance(Vector2 origin, Vector2 direction, float maxDistance)
		{
			Transform t = transform;
			float z = t.position.z;
			Vector2 dir = direction.normalized;
			Vector3 lo = t.InverseTransformPoint(new Vector3(origin.x, origin.y, z));
			Vector3 ld = t.InverseTransformPoint(new Vector3(origin.x + dir.x, origin.y + dir.y, z)) - lo;
			float hx = Mathf.Abs(m_Size.x) * 0.5f, hy = Mathf.Abs(m_Size.y) * 0.5f;
			float tmin = 0f, tmax = maxDistance;
			float[] o = { lo.x - m_Offset.x, lo.y - m_Offset.y };
			float[] d = { ld.x, ld.y };
			float[] h = { hx, hy };
			for (int i = 0; i < 2; i++)
			{
				if (Mathf.Abs(d[i]) < 1E-12f)
				{
					if (o[i] < -h[i] || o[i] > h[i]) return -1f;
					continue;
				}
				float t1 = (-h[i] - o[i]) / d[i];
				float t2 = (h[i] - o[i]) / d[i];
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return -1f;
			}
			return tmin;
		}
	}
}

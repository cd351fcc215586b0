// Stand-in for UnityEngine.Camera: keeps its settings and projects points with a plain perspective or
// orthographic projection from its own transform (looking along its local +z); draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float m_FieldOfView = 60f;
		public bool m_Orthographic = false;
		public float m_OrthographicSize = 5f;
		public float m_NearClipPlane = 0.3f;
		public float m_FarClipPlane = 1000f;
		public float m_Depth = 0f;
		public int m_CullingMask = -1;
		public Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		public Color m_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		public CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		public float m_Aspect = -1f;

		// The camera rendering at the moment; nothing renders here, so it stays null.
		public static Camera current { get { return null; } }

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				Camera best = null;
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
				{
					if (c == null || !c.isActiveAndEnabled) continue;
					if (c.gameObject.tag != "MainCamera") continue;
					if (best == null || c.m_Depth < best.m_Depth) best = c;
				}
				return best;
			}
		}

		// The enabled cameras of active objects, by depth.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
					if (c != null && c.isActiveAndEnabled) list.Add(c);
				list.Sort((a, b) => a.m_Depth.CompareTo(b.m_Depth));
				return list.ToArray();
			}
		}

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }

		// Normalised viewport rectangle on the screen.
		public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

		public Rect pixelRect
		{
			get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); }
			set { m_Rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		public float aspect
		{
			get
			{
				if (m_Aspect > 0f) return m_Aspect;
				float h = m_Rect.height * Screen.height;
				return h > 0f ? m_Rect.width * Screen.width / h : 1f;
			}
			set { m_Aspect = value; }
		}

		// World to camera space (camera space looks along +z here; scale is ignored).
		private Vector3 ToLocal(Vector3 world)
		{
			Transform t = transform;
			return Quaternion.Inverse(t.rotation) * (world - t.position);
		}

		private Vector3 ToWorld(Vector3 local)
		{
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		// Half extents of the view at distance z.
		private void HalfSize(float z, out float hw, out float hh)
		{
			if (m_Orthographic)
			{
				hh = m_OrthographicSize;
			}
			else
			{
				hh = z * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			}
			hw = hh * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = ToLocal(position);
			float hw, hh;
			HalfSize(l.z, out hw, out hh);
			if (hw == 0f || hh == 0f) return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(0.5f + 0.5f * l.x / hw, 0.5f + 0.5f * l.y / hh, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hw, hh;
			HalfSize(position.z, out hw, out hh);
			Vector3 l = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
			return ToWorld(l);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			float x = pr.width != 0f ? (position.x - pr.x) / pr.width : 0f;
			float y = pr.height != 0f ? (position.y - pr.y) / pr.height : 0f;
			return new Vector3(x, y, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		public Ray ViewportPointToRay(Vector3 position)
		{
			if (m_Orthographic)
			{
				Vector3 o = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
				return new Ray(o, transform.rotation * Vector3.forward);
			}
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
			return new Ray(near, near - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				// Unity's camera space is right-handed (looks along -z).
				Transform t = transform;
				Matrix4x4 m = Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
				Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
				return flip * m;
			}
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_Orthographic)
				{
					float hw = m_OrthographicSize * aspect;
					return Matrix4x4.Ortho(-hw, hw, -m_OrthographicSize, m_OrthographicSize, m_NearClipPlane, m_FarClipPlane);
				}
				return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
			}
		}

		// Nothing is drawn.
		public void Render() { }
	}
}

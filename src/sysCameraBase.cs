/*
 * Base for one camera behaviour: it stores a position, zoom, Y offset, X/Y range and lens shift,
 * and subclasses override Update, GetPos and the enable hooks to move it. Every screen-to-world
 * and world-to-screen conversion goes through one frustum calculation. That calculation combines
 * GetPos, the main camera's vertical field of view, the screen aspect and the lens shift, so a
 * subclass that overrides GetPos also changes every world-point result.
 */
using UnityEngine;

/// <summary>
/// One camera behaviour (follow, fixed, focus ...) held on the sysCameraOperator's stack. The
/// operator updates the top one and takes its position and lens shift. The world points of the
/// screen are computed from the position and the main camera's field of view.
/// </summary>
public class sysCameraBase
{
	/// <summary>
	/// Shared counter for ids. Each constructor pre-increments it, so the first camera gets id 1
	/// and each later one the next number.
	/// </summary>
	private static int s_UniqId = 0;

	private string m_CamName = string.Empty;
	protected Vector2 m_LensShift = Vector2.zero;
	private Vector3 m_CamPos = Vector3.zero;
	private float m_CamZoom = 0f;
	private float m_CamOffsetY = 0f;
	/// <summary>
	/// Range limits start at the float extremes. They stay that way until SetRange or
	/// SetRangeMinX/MaxX narrows them.
	/// </summary>
	private float m_CamMinX = float.MinValue;
	private float m_CamMaxX = float.MaxValue;
	private float m_CamMinY = float.MinValue;
	private float m_CamMaxY = float.MaxValue;
	private int m_UniqId = 0;
	private bool m_Initialized = false;

	// ポーズ中も更新するか
	public bool isValidPause = true;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public sysCameraBase(string name)
	{
		m_CamName = name;
		// The operator returns this id from PushCamera. Because ids start at 1, its -1 result for
		// a null camera cannot match a real id.
		m_UniqId = ++s_UniqId;
	}

	public string name { get { return m_CamName; } }
	public bool isInitialized { get { return m_Initialized; } }

	public int GetUniqId()
	{
		return m_UniqId;
	}

	///////////////////////////////////////////////////////////////////////////
	// 根幹
	///////////////////////////////////////////////////////////////////////////
	public virtual void Initialize()
	{
		m_Initialized = true;
	}

	public virtual void Release()
	{
		m_Initialized = false;
	}

	public virtual void Update()
	{
	}

	public virtual bool IsMove()
	{
		return false;
	}

	///////////////////////////////////////////////////////////////////////////
	// 切り替え
	///////////////////////////////////////////////////////////////////////////
	public virtual void OnEnabled()
	{
	}

	/// <summary>
	/// The default just forwards to the parameterless overload. A subclass that does not need the
	/// previous camera can override only that one. The operator calls this overload whenever
	/// another camera was on the stack.
	/// </summary>
	public virtual void OnEnabled(sysCameraBase prevCamera)
	{
		OnEnabled();
	}

	public virtual void OnDisabled()
	{
	}

	/// <summary>
	/// Called by the operator's LockLensShift on the top camera, at the moment the operator stops
	/// copying this camera's lens shift.
	/// </summary>
	public virtual void OnLock()
	{
	}

	///////////////////////////////////////////////////////////////////////////
	// パラメータ
	///////////////////////////////////////////////////////////////////////////
	public virtual Vector3 GetPos()
	{
		return m_CamPos;
	}

	public virtual void SetPos(Vector3 pos)
	{
		m_CamPos = pos;
	}

	public virtual float GetZoom()
	{
		return m_CamZoom;
	}

	public virtual void SetZoom(float zoom)
	{
		m_CamZoom = zoom;
	}

	public virtual float GetOffsetY()
	{
		return m_CamOffsetY;
	}

	public virtual void SetOffsetY(float offset)
	{
		m_CamOffsetY = offset;
	}

	public virtual void SetLensShift(float x, float y)
	{
		m_LensShift = new Vector2(x, y);
	}

	public Vector2 GetLensShift()
	{
		return m_LensShift;
	}

	public virtual float GetRangeMinX()
	{
		return m_CamMinX;
	}

	public virtual float GetRangeMaxX()
	{
		return m_CamMaxX;
	}

	public virtual void SetRange(float minx, float miny, float maxx, float maxy)
	{
		m_CamMinX = minx;
		m_CamMinY = miny;
		m_CamMaxX = maxx;
		m_CamMaxY = maxy;
	}

	public virtual void SetRangeMinX(float minx)
	{
		m_CamMinX = minx;
	}

	public virtual void SetRangeMaxX(float maxx)
	{
		m_CamMaxX = maxx;
	}

	///////////////////////////////////////////////////////////////////////////
	// スクリーンとワールド
	///////////////////////////////////////////////////////////////////////////
	// 垂直画角(度)
	protected static float GetFov()
	{
		// Camera.main can be null, and a non-positive field of view would give a degenerate view.
		// Both cases fall back to 60 degrees.
		Camera cam = Camera.main;
		if(cam != null && cam.fieldOfView > 0f)
		{
			return cam.fieldOfView;
		}
		return 60f;
	}

	protected static float GetAspect()
	{
		// A zero screen height would divide by zero, so the aspect falls back to 16:9.
		if(Screen.height > 0)
		{
			return (float)Screen.width / Screen.height;
		}
		return 16f / 9f;
	}

	// 距離 dist での画面の半分の大きさ
	protected static Vector2 GetHalfView(float dist)
	{
		// Half height is dist * tan(fov / 2). Example: dist 10 and fov 60 give 10 * tan(30°) ≈
		// 5.77; with a 16:9 aspect the half width is ≈ 10.26. Abs makes a point behind the camera
		// give the same size as one in front.
		float h = Mathf.Abs(dist) * Mathf.Tan(GetFov() * 0.5f * Mathf.Deg2Rad);
		return new Vector2(h * GetAspect(), h);
	}

	/// <summary>
	/// 画面上の割合(0～1)の点を奥行 z のワールド座標へ
	/// </summary>
	protected Vector3 GetViewportWorldPoint(float vx, float vy, float z)
	{
		Vector3 pos = GetPos();
		float dist = z - pos.z;
		Vector2 half = GetHalfView(dist);
		// Lens shift moves the view centre by a fraction of the full view width. Example: shift.x
		// 0.1 with half.x 10.26 moves the centre 2.05 units right.
		float cx = pos.x + m_LensShift.x * half.x * 2f;
		float cy = pos.y + m_LensShift.y * half.y * 2f;
		// vx and vy map 0..1 to -1..1 around the shifted centre. So vx 0 gives the left edge cx -
		// half.x, 0.5 gives the centre and 1 gives the right edge; values outside 0..1 land off
		// screen.
		return new Vector3(cx + (vx * 2f - 1f) * half.x, cy + (vy * 2f - 1f) * half.y, z);
	}

	public virtual Vector3 GetLeftTopWorldPoint(float z)      { return GetViewportWorldPoint(0f, 1f, z); }
	public virtual Vector3 GetLeftCenterWorldPoint(float z)   { return GetViewportWorldPoint(0f, 0.5f, z); }
	public virtual Vector3 GetLeftBottomWorldPoint(float z)   { return GetViewportWorldPoint(0f, 0f, z); }
	public virtual Vector3 GetTopCenterWorldPoint(float z)    { return GetViewportWorldPoint(0.5f, 1f, z); }
	public virtual Vector3 GetCenterWorldPoint(float z)       { return GetViewportWorldPoint(0.5f, 0.5f, z); }
	public virtual Vector3 GetBottomCenterWorldPoint(float z) { return GetViewportWorldPoint(0.5f, 0f, z); }
	public virtual Vector3 GetRightTopWorldPoint(float z)     { return GetViewportWorldPoint(1f, 1f, z); }
	public virtual Vector3 GetRightCenterWorldPoint(float z)  { return GetViewportWorldPoint(1f, 0.5f, z); }
	public virtual Vector3 GetRightBottomWorldPoint(float z)  { return GetViewportWorldPoint(1f, 0f, z); }

	/// <summary>
	/// スクリーン座標(ピクセル)を、カメラからの距離 depth のワールド座標へ
	/// </summary>
	public Vector3 ScreenToWorldPoint(float x, float y, float depth)
	{
		Vector3 pos = GetPos();
		// Max(1, ...) keeps the division finite when the screen reports zero size. Here depth is
		// measured from the camera's z, while GetWorldPointFromScreen takes an absolute z.
		float w = Mathf.Max(1, Screen.width);
		float h = Mathf.Max(1, Screen.height);
		return GetViewportWorldPoint(x / w, y / h, pos.z + depth);
	}

	/// <summary>
	/// スクリーン座標(ピクセル)を、奥行 z のワールド座標へ
	/// </summary>
	public Vector3 GetWorldPointFromScreen(float x, float y, float z)
	{
		float w = Mathf.Max(1, Screen.width);
		float h = Mathf.Max(1, Screen.height);
		return GetViewportWorldPoint(x / w, y / h, z);
	}

	/// <summary>
	/// ワールド座標をスクリーン座標(ピクセル、z はカメラからの距離)へ
	/// </summary>
	public Vector3 WorldPointToScreenPoint(Vector3 world)
	{
		Vector3 pos = GetPos();
		float dist = world.z - pos.z;
		Vector2 half = GetHalfView(dist);
		float cx = pos.x + m_LensShift.x * half.x * 2f;
		float cy = pos.y + m_LensShift.y * half.y * 2f;
		// Inverse of GetViewportWorldPoint. When the point lies on the camera's z plane, half is
		// zero and the result falls back to the screen centre. The returned z is the signed
		// distance, so points behind the camera come back negative.
		float vx = (half.x > 0f) ? ((world.x - cx) / half.x + 1f) * 0.5f : 0.5f;
		float vy = (half.y > 0f) ? ((world.y - cy) / half.y + 1f) * 0.5f : 0.5f;
		return new Vector3(vx * Screen.width, vy * Screen.height, dist);
	}
}

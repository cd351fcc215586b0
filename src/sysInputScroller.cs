/*
 * Turns touch or mouse input into a scroll position in camera screen units, with easing, a flick
 * boost, and limits that either act as a wall or spring back. Zoom by pinch or mouse wheel is
 * optional. Update runs each frame with a callback that maps touch info to 2D positions:
 * m_TouchPos is the target and m_Pos eases toward it. SetRange projects a world-space range at the
 * zoom depth into screen-space limits, with the camera briefly moved to the origin, and
 * SetCameraPos and GetCameraPos convert between the two spaces. The zoom limits default to 0, so
 * call SetZoomRange before any SetRange or zoom, or every zoom is clamped to 0.
 */
using UnityEngine;

/// <summary>
/// 入力操作を元にスクロール位置を取得
/// </summary>
public class sysInputScroller
{
	public delegate Vector2 GetTouchPosFunc(sysInputManager.TouchInfo touchInfo);

	public enum Mode
	{
		SCROLL_X,
		SCROLL_Y,
		SCROLL_XY,
	}
	
	public static float FLICK_STRENGTH = 20.0f;
	public static float SCROLL_SPEED = 0.1f;
	
	public enum RangeSuppression
	{
		WALL,
		SPRING,
	}
	
	// 内部変数
	bool m_Enable = true;
	Mode m_Mode = Mode.SCROLL_XY;
	bool m_Touch;
	bool m_Pinch;
	bool m_Flick;
	Camera m_Camera;
	/// <summary>
	/// m_TouchPos is the target position and m_Pos the current position that follows it. The Start
	/// fields anchor the drag to where it began.
	/// </summary>
	Vector2 m_TouchPosStart = Vector2.zero;
	Vector2 m_TouchPosPrev = Vector2.zero;
	Vector2 m_TouchPos = Vector2.zero;
	Vector2 m_PosStart = Vector2.zero;
	Vector2 m_Pos = Vector2.zero;
	/// <summary>
	/// m_PosMin and m_PosMax are the screen-space limits derived in SetRange. m_RangeMin and
	/// m_RangeMax keep the world-space values passed to it.
	/// </summary>
	Vector2 m_PosMin = Vector2.zero;
	Vector2 m_PosMax = Vector2.zero;
	Vector2 m_RangeMin = Vector2.zero;
	Vector2 m_RangeMax = Vector2.zero;
	/// <summary>
	/// m_Time is seconds without movement input. It is reset by an accepted drag step or a zoom
	/// change, and grows only on frames with no active touch.
	/// </summary>
	float m_Time;
	int m_TouchId;
	/// <summary>
	/// m_TouchFrame counts frames while the gap to the target stays at 20 or more. Flick detection
	/// and IsMove both read it.
	/// </summary>
	int m_TouchFrame;
	float m_PinchLength;
	float m_PinchStartZoom;
	float m_PinchZoom;
	float m_ZoomRatio = 2.0f;
	float m_Zoom;
	float m_ZoomMin;
	float m_ZoomMax;
	float m_FlickStrength = 20.0f;
	float m_ScrollSpeed = 0.1f;
	RangeSuppression m_Left;
	RangeSuppression m_Right;
	RangeSuppression m_Top;
	RangeSuppression m_Bottom;
	bool m_ZoomValid;
	/// <summary>
	/// The default rectangle is effectively unbounded, and it is checked only while m_InputRectFlag
	/// is set.
	/// </summary>
	Rect m_InputRect = new Rect(0.0f, 0.0f, float.MaxValue, float.MaxValue);
	bool m_InputRectFlag = false;
	
	public Vector2 rangeMin {get{return m_RangeMin;}}
	public Vector2 rangeMax {get{return m_RangeMax;}}
	
	public void Initialize(Camera cam, Mode mode, float flickStrength, float scrollSpeed)
	{
		m_Camera = cam;
		m_Mode = mode;
		m_FlickStrength = flickStrength;
		m_ScrollSpeed = scrollSpeed;
	}
	
	public void Reset()
	{
		m_Touch = false;
		m_Pinch = false;
	}
	
	public void Release()
	{
		m_Camera = null;
	}
	
	public void Update(GetTouchPosFunc get_touch_pos)
	{
		// A local copy is used so that a pointer outside the rectangle counts as no touch for this
		// frame only, without changing m_Enable. The pointer is compared against the rectangle's
		// centre and absolute half-size.
		bool enable = m_Enable;
		
		// 入力範囲の更新
		if(m_InputRectFlag)
		{
			Vector2 in_pos = Input.mousePosition;
			float dx = in_pos.x - m_InputRect.center.x;
			float dy = in_pos.y - m_InputRect.center.y;
			if( Mathf.Abs(dx) > Mathf.Abs(m_InputRect.width * 0.5f ) ||
				Mathf.Abs(dy) > Mathf.Abs(m_InputRect.height * 0.5f ) )
			{
				enable = false;
			}
		}

		if( enable && sysInputManager.touchCount > 0 )
		{
			// 指３本以上はとりあえず全部無効
			if( sysInputManager.touchCount > 2 )
			{
				// Three or more fingers cancel both drag and pinch, and skip easing and limits for
				// this frame.
				m_Touch = false;
				m_Pinch = false;
				return;
			}
			
			// ズーム機能が有効の状態で２本に増えたら切り替える
			if( m_ZoomValid )
			{
				if( sysInputManager.touchCount == 2 )
				{
					Vector3 v = Vector3.zero;
					// ピンチ状態遷移
					m_Touch = false;
					if( !m_Pinch )
					{
						m_Pinch = true;
						// When a pinch starts, the finger distance and the current zoom are
						// recorded as the baseline.
						v = get_touch_pos( sysInputManager.touchInfo[0] ) - get_touch_pos( sysInputManager.touchInfo[1] );
						m_PinchLength = v.magnitude;
						m_PinchStartZoom = m_Zoom;
						m_PinchZoom = m_Zoom;
					}
					v = get_touch_pos( sysInputManager.touchInfo[0] ) - get_touch_pos( sysInputManager.touchInfo[1] );
					float sl = v.magnitude;
					if( sl < m_PinchLength )
					{
						// Example: with a ratio of 2, a start distance of 200 and a current
						// distance of 300, the target zoom is the start zoom + 100 × 2 × 0.0025,
						// which is the start zoom + 0.5.
						m_PinchZoom = m_PinchStartZoom + ( sl - m_PinchLength ) * m_ZoomRatio * 0.0025f;
					}
					else
					{
						m_PinchZoom = m_PinchStartZoom + ( sl - m_PinchLength ) * m_ZoomRatio * 0.0025f;
					}
					// The zoom follows the pinch target whenever it differs, moving a tenth of
					// the gap per frame.
					if( !Mathf.Approximately( m_PinchZoom, m_Zoom ) )
					{
						m_Time = 0.0f;
						
						// Example: a zoom of 10 with a target of 11 gives 10.1 this frame.
						// SetRange then clamps that value and stores it in m_Zoom, which the
						// following SetCameraPos uses as its depth.
						float zoom = m_Zoom +(m_PinchZoom - m_Zoom) * 0.1f;

						// 回転を考慮して更新前のカメラ位置を補正する
						Vector3 last_center = GetCameraCenterPos( -m_Zoom );
						SetRange( m_RangeMin.x, m_RangeMin.y, m_RangeMax.x, m_RangeMax.y, zoom );
						
						SetCameraPos( new Vector3( last_center.x, last_center.y, m_Zoom ) );
					}
					// While pinching, drag, easing and limits are skipped.
					return;
				}
				else
				{
					// Dropping below two fingers clears the pinch, so the next two-finger frame
					// takes a new baseline.
					m_Pinch = false;
				}
			}
			
			// 最初に押さえた指１本をドラッグ判定として扱う
			sysInputManager.TouchInfo touch = sysInputManager.touchInfo[0];
			if( touch != null )
			{
				Vector2 pos = get_touch_pos( touch );
				if( !m_Touch )
				{
					// On the first touch frame, the target and previous target are set to the
					// current position, so the view does not jump.
					m_TouchId = touch.uniqid;
					m_Flick = false;
					m_Touch = true;
					m_TouchFrame = 0;
					m_PosStart = m_Pos;
					m_TouchPosStart = pos;
					m_TouchPos = m_Pos;
					m_TouchPosPrev = m_Pos;
				}
				
				// タッチ指が切り替わっている
				if( m_TouchId != touch.uniqid )
				{
					// If a different finger is now first, its input is ignored until every finger
					// is released.
					return;
				}
				
				// Maps the finger to scroll space as the start position plus the finger's
				// movement. Example: m_PosStart (100, 0), start finger (500, 300) and current
				// finger (480, 300) give (80, 0).
				pos = m_PosStart + (pos - m_TouchPosStart);
				Vector2 step = pos - m_TouchPosPrev;
				// Steps of 5 units or less, measured from m_TouchPosPrev, are ignored to filter
				// jitter. On an accepted step the old target becomes m_TouchPosPrev.
				if( step.sqrMagnitude > 5.0f * 5.0f )
				{
					m_Time = 0.0f;
					m_TouchPosPrev = m_TouchPos;
					m_TouchPos = pos;
				}
			}
		}
		else
		{
			// フリック入力でスピードを上げる
			if( !m_Pinch && m_Touch )
			{
				// On release after 1 to 19 moving frames with a gap over 5, the target is pushed
				// further along the gap. For example, a gap of 8 with a strength of 20 moves it
				// 160 more.
				Vector2 flick_diff = m_TouchPos - m_Pos;
				float dif = flick_diff.magnitude;
				if( m_TouchFrame > 0 && m_TouchFrame < 20 && dif > 5.0f )
				{
					m_Flick = true;
					m_TouchFrame = 0;
					m_TouchPos += flick_diff * m_FlickStrength;
				}
			}
			m_Touch = false;
			m_Pinch = false;
			m_Time += Time.deltaTime;
		}
		
		Vector2 diff = m_TouchPos - m_Pos;
		float mag = 0.0f;
		if( m_Mode == Mode.SCROLL_X )		{	mag = Mathf.Abs( diff.x );	}
		else if( m_Mode == Mode.SCROLL_Y )	{	mag = Mathf.Abs( diff.y ); 	}
		else 								{	mag = diff.magnitude;	}
		
		// A gap of 10 or less stops motion and clears the flick. Otherwise m_Pos covers half the
		// gap, or m_ScrollSpeed of it during a flick. For example, a gap of 100 moves 50. A gap
		// under 20 resets the frame count before the increment, so the count only grows while the
		// gap stays at 20 or more.
		if( mag > 10.0f )
		{
			float speed = m_ScrollSpeed;
			if( mag < 20.0f )
			{
				m_TouchFrame = 0;
			}
			++m_TouchFrame;
			if( !m_Flick )
			{
				speed = 0.5f;
			}
			if( m_Mode == Mode.SCROLL_X )
			{
				m_Pos.x += diff.x * speed;
			}
			else if( m_Mode == Mode.SCROLL_Y )
			{
				m_Pos.y += diff.y * speed;
			}
			else
			{
				m_Pos += diff * speed;
			}
		}
		else
		{
			m_Flick = false;
			m_TouchFrame = 0;
		}
		
		// 移動限界制限
		if( m_Mode == Mode.SCROLL_X || m_Mode == Mode.SCROLL_XY)
		{
			if( m_Pos.x < m_PosMin.x )
			{
				// A wall snaps both position and target to the limit. A spring pulls both 20% of
				// the way back each frame, so a limit of 0 and a position of -50 give -40.
				if( m_Left == RangeSuppression.WALL )
				{
					m_TouchPos.x = m_PosMin.x;
					m_Pos.x = m_PosMin.x;
				}
				else if( m_Left == RangeSuppression.SPRING )
				{
					m_TouchPos.x += (m_PosMin.x - m_TouchPos.x) *0.2f;
					m_Pos.x += (m_PosMin.x - m_Pos.x) *0.2f;
				}
			}
			else if( m_Pos.x > m_PosMax.x )
			{
				if( m_Right == RangeSuppression.WALL )
				{
					m_TouchPos.x = m_PosMax.x;
					m_Pos.x = m_PosMax.x;
				}
				else if( m_Right == RangeSuppression.SPRING )
				{
					m_TouchPos.x += (m_PosMax.x - m_TouchPos.x) *0.2f;
					m_Pos.x += (m_PosMax.x - m_Pos.x) *0.2f;
				}
			}
		}
		if( m_Mode == Mode.SCROLL_Y || m_Mode == Mode.SCROLL_XY )
		{
			// On the vertical axis, the lower limit uses the bottom setting and the upper limit
			// uses the top setting.
			if( m_Pos.y < m_PosMin.y )
			{
				if( m_Bottom == RangeSuppression.WALL )
				{
					m_TouchPos.y = m_PosMin.y;
					m_Pos.y = m_PosMin.y;
				}
				else if( m_Bottom == RangeSuppression.SPRING )
				{
					m_TouchPos.y += (m_PosMin.y - m_TouchPos.y) * 0.2f;
					m_Pos.y += (m_PosMin.y - m_Pos.y) * 0.2f;
				}
			}
			else if( m_Pos.y > m_PosMax.y )
			{
				if( m_Top == RangeSuppression.WALL )
				{
					m_TouchPos.y = m_PosMax.y;
					m_Pos.y = m_PosMax.y;
				}
				else if( m_Top == RangeSuppression.SPRING )
				{
					m_TouchPos.y += (m_PosMax.y - m_TouchPos.y) *0.2f;
					m_Pos.y += (m_PosMax.y - m_Pos.y) *0.2f;
				}
			}
		}
		
		if( enable && m_ZoomValid )
		{
			float zdiff = sysInputManager.GetMouseWheel();
			// A wheel change is applied in one step, with no easing, and uses the same recentring
			// as the pinch.
			float zoom = m_Zoom + zdiff * m_ZoomRatio;
			if( zoom != m_Zoom )
			{
				// 回転を考慮して更新前のカメラ位置を補正する
				Vector3 last_center = GetCameraCenterPos(-m_Zoom);
				SetRange( m_RangeMin.x, m_RangeMin.y, m_RangeMax.x, m_RangeMax.y, zoom );
				SetCameraPos( new Vector3( last_center.x, last_center.y , m_Zoom) );
			}
		}
	}

	public void InputEnable()
	{
		m_Enable = true;
	}
	
	public void InputDisable()
	{
		m_Enable = false;
	}
	
	// 入力が有効になる範囲を限定設定
	public void InputRectEnable( float x, float y, float width, float height)
	{
		m_InputRectFlag = true;
		// These values are in the same pixel space as Input.mousePosition, which Update compares
		// against.
		m_InputRect.Set(x,y,width,height);
	}
	
	// 入力が有効になる範囲を限定設定(GUI座標系)
	public void InputRectEnable_GUIScreen( float x, float y, float width, float height)
	{
		m_InputRectFlag = true;
		
		Vector2 start = sysHelper.GUIScreenToCameraScreen(x, y);
		Vector2 end = sysHelper.GUIScreenToCameraScreen(x + width, y + height);
		
		float x2 = start.x;
		float y2 = start.y;
		// The width and height come from the converted corners and may be negative. Update uses
		// absolute half-sizes, so such a rectangle still works.
		float width2 = end.x - start.x;
		float height2 = end.y - start.y;
		
		m_InputRect.Set(x2,y2,width2,height2);
	}
	
	// 入力が有効になる範囲の限定設定解除
	public void InputRectDisable()
	{
		m_InputRectFlag = false;
	}

	public float GetTime()
	{
		return m_Time;
	}

	public void SetZoom( float zoom )
	{
		SetRange( m_RangeMin.x, m_RangeMin.y, m_RangeMax.x, m_RangeMax.y, zoom );
		return;
	}

	public float GetZoom()
	{
		return m_Zoom;
	}
	
	// 位置に移動
	public void SetPos( float x, float y )
	{
		// Both position and target are set, so there is no easing, and any drag in progress is
		// cancelled.
		m_Touch = false;
		m_Pos.x = m_TouchPos.x = x;
		m_Pos.y = m_TouchPos.y = y;
		return;
	}
	
	// 位置に移動
	public void SetPos( Vector2 pos )
	{
		SetPos( pos.x, pos.y );
		return;
	}
	
	// 位置を取得
	public Vector2 GetPos()
	{
		return m_Pos;
	}
	
	// カメラ中心を移動
	public void SetCameraPos( float x, float y, float z )
	{
		SetCameraPos( new Vector3(x,y,z) );
	}
	
	// カメラ中心を移動
	public void SetCameraPos( Vector2 pos )
	{
		if( m_Camera != null )
		{
			// 座標をレンジ内に抑えます。
			if( pos.x < m_RangeMin.x )
			{
				pos.x = m_RangeMin.x;
			}
			else if( pos.x > m_RangeMax.x )
			{
				pos.x = m_RangeMax.x;
			}
			if( pos.y < m_RangeMin.y )
			{
				pos.y = m_RangeMin.y;
			}
			else if( pos.y > m_RangeMax.y )
			{
				pos.y = m_RangeMax.y;
			}

			Vector3 pos_org = m_Camera.transform.position;
			// The camera is moved to the origin for the projection, so the result depends on its
			// rotation and projection but not its position. The original position is restored
			// afterwards.
			m_Camera.transform.position = Vector3.zero;
			
			m_Pos = m_TouchPos = m_Camera.WorldToScreenPoint( pos );
			
			m_Camera.transform.position = pos_org;
		}
		else
		{
			m_Pos = m_TouchPos = Vector2.zero;
		}
	}
	
	// カメラ中心を移動
	public void SetCameraPos( Vector3 pos )
	{
		if( m_Camera != null )
		{
			// 座標をレンジ内に抑えます。
			if( pos.x < m_RangeMin.x )
			{
				pos.x = m_RangeMin.x;
			}
			else if( pos.x > m_RangeMax.x )
			{
				pos.x = m_RangeMax.x;
			}
			if( pos.y < m_RangeMin.y )
			{
				pos.y = m_RangeMin.y;
			}
			else if( pos.y > m_RangeMax.y )
			{
				pos.y = m_RangeMax.y;
			}

			Vector3 pos_org = m_Camera.transform.position;
			m_Camera.transform.position = Vector3.zero;
			
			m_Pos = m_TouchPos = m_Camera.WorldToScreenPoint( pos );
			
			m_Camera.transform.position = pos_org;
			
			// The z value becomes the zoom directly, without the SetZoomRange clamp.
			m_Zoom = pos.z;
		}
		else
		{
			m_Pos = m_TouchPos = Vector2.zero;
		}
	}

	// カメラ位置を取得
	public Vector3 GetCameraPos()
	{
		if ( m_Camera != null )
		{
			// 座標逆算して戻す
			Vector3 pos_org = m_Camera.transform.position;
			m_Camera.transform.position = Vector3.zero;
			// Does the reverse of SetCameraPos: the current position is unprojected at depth
			// m_Zoom with the camera at the origin.
			Vector3 pos = m_Camera.ScreenToWorldPoint( new Vector3(m_Pos.x, m_Pos.y, m_Zoom) );
			m_Camera.transform.position = pos_org;
			return pos;
		}
		
		return Vector3.zero;
	}

	// カメラの中心位置を取得
	public Vector3 GetCameraCenterPos( float z )
	{
		if( m_Camera != null )
		{
			// Unlike the other conversions, this one uses the camera's real position.
			return m_Camera.ScreenToWorldPoint( new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, z ) );
		}
		return Vector3.zero;
	}
	
	public void SetRange( float minx, float miny, float maxx, float maxy, float zoom )
	{
		m_RangeMin.x = minx;
		m_RangeMin.y = miny;
		m_RangeMax.x = maxx;
		m_RangeMax.y = maxy;
		
		if( zoom < m_ZoomMin )
		{
			zoom = m_ZoomMin;
		}
		else if( zoom > m_ZoomMax )
		{
			zoom = m_ZoomMax;
		}
		
		if( m_Camera != null )
		{
			Vector3 pos_org = m_Camera.transform.position;
			m_Camera.transform.position = Vector3.zero;

			Vector3 pos0 = m_Camera.WorldToScreenPoint( new Vector3( minx, miny, zoom ) );
			Vector3 pos1 = m_Camera.WorldToScreenPoint( new Vector3( maxx, maxy, zoom ) );
			
			m_Camera.transform.position = pos_org;
			
			// The projection of the world maximum corner is stored as the screen minimum, and the
			// projection of the minimum corner as the screen maximum.
			m_PosMin.x = pos1.x;
			m_PosMin.y = pos1.y;
			m_PosMax.x = pos0.x;
			m_PosMax.y = pos0.y;
		}
		else
		{
			// Without a camera, the world values are used directly as limits.
			m_PosMin.x = minx;
			m_PosMin.y = miny;
			m_PosMax.x = maxx;
			m_PosMax.y = maxy;
		}
		
		m_Zoom = zoom;
	}
	
	// 指定範囲に制限する
	public void SetRange( float minx, float miny, float maxx, float maxy )
	{
		// Same as the overload that takes a zoom, but keeps the current m_Zoom.
		m_RangeMin.x = minx;
		m_RangeMin.y = miny;
		m_RangeMax.x = maxx;
		m_RangeMax.y = maxy;

		if( m_Camera != null )
		{
			Vector3 pos_org = m_Camera.transform.position;
			m_Camera.transform.position = Vector3.zero;

			Vector3 pos0 = m_Camera.WorldToScreenPoint( new Vector3( minx, miny, m_Zoom ) );
			Vector3 pos1 = m_Camera.WorldToScreenPoint( new Vector3( maxx, maxy, m_Zoom ) );
			
			m_Camera.transform.position = pos_org;

			m_PosMin.x = pos1.x;
			m_PosMin.y = pos1.y;
			m_PosMax.x = pos0.x;
			m_PosMax.y = pos0.y;
		}
		else
		{
			m_PosMin.x = minx;
			m_PosMin.y = miny;
			m_PosMax.x = maxx;
			m_PosMax.y = maxy;
		}
	}
	
	// 制限範囲最小位置を取得
	public Vector2 GetRangeMin()
	{
		return m_PosMin;
	}
	
	// 制限範囲最大位置を取得
	public Vector2 GetRangeMax()
	{
		return m_PosMax;
	}
	
	// ズーム範囲を設定
	public void SetZoomRange( float min, float max )
	{
		m_ZoomMin = min;
		m_ZoomMax = max;
	}
	
	// ズーム機能を有効にする
	public void ZoomEnable()
	{
		m_ZoomValid = true;
		// With no ratio given, the default of 2 is used.
		m_ZoomRatio = 2.0f;
	}
	public void ZoomEnable( float ratio )
	{
		m_ZoomValid = true;
		m_ZoomRatio = ratio;
	}
	
	// ズーム機能を無効にする
	public void ZoomDisable()
	{
		m_ZoomValid = false;
	}

	// 左右制限時の挙動を設定
	public void SetLeftRightRageSuppression( RangeSuppression supp )
	{
		m_Left = supp;
		m_Right = supp;
	}

	// 左制限時の挙動を設定
	public void SetLeftRageSuppression( RangeSuppression supp )
	{
		m_Left = supp;
	}

	// 右制限時の挙動を設定
	public void SetRightRageSuppression( RangeSuppression supp )
	{
		m_Right = supp;
	}

	// 上下制限時の挙動を設定
	public void SetTopBottomRageSuppression( RangeSuppression supp )
	{
		m_Top = supp;
		m_Bottom = supp;
	}

	// 上制限時の挙動を設定
	public void SetTopRageSuppression( RangeSuppression supp )
	{
		m_Top = supp;
	}

	// 下制限時の挙動を設定
	public void SetBottomRageSuppression( RangeSuppression supp )
	{
		m_Bottom = supp;
	}

	public bool IsMove()
	{
		// True while the scroll is still easing over a gap of 20 or more.
		return m_TouchFrame > 0;
	}
}

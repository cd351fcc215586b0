/*
 * Builds one snapshot of touches per frame from the engine's Input and hands that same snapshot to
 * every query made during the frame. Any public read goes through touchInfo or touchCount, which
 * call Refresh; Refresh rebuilds only when Time.frameCount has changed since the last build. Track
 * keeps one TouchInfo per fingerId in s_Active, so the same object is updated from frame to frame,
 * building up time and delta. A fresh uniqid is given whenever a touch begins or shows up
 * untracked. Mouse button 0 is reported as finger -1, and only in frames with no real touches.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 入力(タッチ)の管理。エンジンの Input のタッチとマウスを、フレームごとにタッチ情報にまとめる。
/// マウスの左ボタンはタッチが無い時の1本目のタッチとして扱う。
/// </summary>
public class sysInputManager {
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// タッチ情報
	/// </summary>
	public class TouchInfo {
		// タッチごとの一意な番号
		public int uniqid;
		// エンジンの指番号
		public int fingerId;
		// 画面上の位置
		public Vector2 pos;
		// 前フレームからの移動量
		public Vector2 delta;
		// 押された位置
		public Vector2 startPos;
		// 押してからの時間
		public float time;
		// このフレームで押された
		public bool isBegin;
		// 動いている
		public bool isMove;
		// このフレームで離された
		public bool isEnd;
	}

	// マウスの指番号
	private const int MOUSE_FINGER = -1;

	// 入力の有効
	public static bool isEnable = true;

	// 振りの閾値
	private static float s_ShakeThreshold = 0.0f;

	/// <summary>
	/// Starts at -1 so the first query always rebuilds, since Time.frameCount does not go below
	/// zero.
	/// </summary>
	private static int s_Frame = -1;
	/// <summary>
	/// Counts up for each new TouchInfo and is never reset, so a uniqid is not reused while the
	/// program runs.
	/// </summary>
	private static int s_NextUniqid = 1;
	private static TouchInfo[] s_Touches = new TouchInfo[0];
	/// <summary>
	/// Maps fingerId to the TouchInfo carried between frames. An entry leaves when its touch ends
	/// or its finger is no longer reported.
	/// </summary>
	private static Dictionary<int, TouchInfo> s_Active = new Dictionary<int, TouchInfo>();

	//============================================================================================================
	/// <summary>
	/// 今のフレームのタッチ
	/// </summary>
	public static TouchInfo[] touchInfo {
		// Returns the shared array itself. Its TouchInfo objects are the ones Track keeps changing
		// in later frames while the touch lasts.
		get { Refresh(); return s_Touches; }
	}

	/// <summary>
	/// 今のフレームのタッチ数
	/// </summary>
	public static int touchCount {
		get { Refresh(); return s_Touches.Length; }
	}

	public static void Enable() {
		isEnable = true;
	}

	public static void Disable() {
		isEnable = false;
	}

	public static void SetShakeThreshold( float threshold ) {
		s_ShakeThreshold = threshold;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// タッチしているか
	/// </summary>
	public static bool IsTouch() {
		return touchCount > 0;
	}

	/// <summary>
	/// このフレームで押されたか
	/// </summary>
	public static bool IsTouchDown() {
		TouchInfo[] touches = touchInfo;
		for ( int i = 0; i < touches.Length; ++i ) {
			if ( touches[i].isBegin ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// このフレームで離されたか
	/// </summary>
	public static bool IsTouchUp() {
		TouchInfo[] touches = touchInfo;
		for ( int i = 0; i < touches.Length; ++i ) {
			if ( touches[i].isEnd ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// An out-of-range index gives null rather than throwing.
	/// </summary>
	public static TouchInfo GetTouchInfo( int index ) {
		TouchInfo[] touches = touchInfo;
		if ( index >= 0 && index < touches.Length ) {
			return touches[index];
		}
		return null;
	}

	/// <summary>
	/// The uniqid follows one touch even if its index changes between frames. Null is returned once
	/// the touch is no longer reported; its last frame still includes it with isEnd set.
	/// </summary>
	public static TouchInfo GetTouchInfoFromUniqid( int uniqid ) {
		TouchInfo[] touches = touchInfo;
		for ( int i = 0; i < touches.Length; ++i ) {
			if ( touches[i].uniqid == uniqid ) {
				return touches[i];
			}
		}
		return null;
	}

	/// <summary>
	/// マウスホイールの回転量
	/// </summary>
	public static float GetMouseWheel() {
		return Input.GetAxis( "Mouse ScrollWheel" );
	}

	//------------------------------------------------------------------------------------------------------------
	// フレームが変わっていればエンジンの入力から作り直す
	private static void Refresh() {
		// Repeated queries in one frame reuse s_Touches, so isBegin and isEnd stay true for the
		// whole frame.
		int frame = Time.frameCount;
		if ( frame == s_Frame ) {
			return;
		}
		s_Frame = frame;

		List<TouchInfo> list = new List<TouchInfo>();
		HashSet<int> seen = new HashSet<int>();
		int count = Input.touchCount;
		for ( int i = 0; i < count; ++i ) {
			Touch t = Input.GetTouch( i );
			bool began = t.phase == TouchPhase.Began;
			// Canceled is treated the same as Ended, so a cancelled touch also reports isEnd.
			bool ended = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
			list.Add( Track( t.fingerId, t.position, began, ended ) );
			seen.Add( t.fingerId );
		}
		// The mouse is read only when no touch exists, so on a touch device the two never show up
		// together.
		if ( count == 0 ) {
			bool down = Input.GetMouseButtonDown( 0 );
			bool up = Input.GetMouseButtonUp( 0 );
			// The release frame is included so the mouse touch is reported once more with isEnd
			// set.
			if ( down || up || Input.GetMouseButton( 0 ) ) {
				Vector3 m = Input.mousePosition;
				list.Add( Track( MOUSE_FINGER, new Vector2( m.x, m.y ), down, up ) );
				seen.Add( MOUSE_FINGER );
			}
		}

		// 見えなくなった指は終わり
		List<int> gone = new List<int>();
		// Keys are gathered first and removed afterwards, because removing from a Dictionary while
		// enumerating it throws.
		foreach ( KeyValuePair<int, TouchInfo> pair in s_Active ) {
			if ( !seen.Contains( pair.Key ) ) {
				gone.Add( pair.Key );
			}
		}
		for ( int i = 0; i < gone.Count; ++i ) {
			s_Active.Remove( gone[i] );
		}

		s_Touches = list.ToArray();
	}

	private static TouchInfo Track( int fingerId, Vector2 pos, bool began, bool ended ) {
		TouchInfo info;
		// A Began phase always starts a new TouchInfo, even if the fingerId still has an entry. A
		// finger seen for the first time in a later phase also starts fresh, with isBegin true.
		if ( began || !s_Active.TryGetValue( fingerId, out info ) ) {
			info = new TouchInfo();
			info.uniqid = s_NextUniqid++;
			info.fingerId = fingerId;
			info.pos = pos;
			info.startPos = pos;
			info.time = 0.0f;
			info.isBegin = true;
			info.delta = Vector2.zero;
			s_Active[fingerId] = info;
		} else {
			info.isBegin = false;
			// If the touch was at (10,20) last frame and is at (13,20) now, delta is (3,0) and
			// isMove becomes true.
			info.delta = pos - info.pos;
			info.pos = pos;
			// On its first frame a touch has time 0; deltaTime is added from the second frame on.
			info.time += Time.deltaTime;
		}
		info.isMove = info.delta.sqrMagnitude > 0.0f;
		info.isEnd = ended;
		if ( ended ) {
			// The entry is dropped here, but this frame's array still holds the returned info.
			s_Active.Remove( fingerId );
		}
		return info;
	}
}
//============================================================================================================
//end.

/*
 * Holds cameras in a list used as a stack, with the last element on top. Push and pop call
 * OnDisabled/OnEnabled on the cameras involved and can start an interpolation from the current
 * view position. Each LateUpdate, once Initialize has run, the top camera is updated and m_Pos
 * eases toward its position or snaps to it. The lens shift is then copied unless locked, the
 * shaker is advanced, and the shaken position goes to UpdateImpl, which subclasses override to
 * move a real camera.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a stack of cameras and, each frame, updates the top one and moves the view to its
/// position (eased in after a push or pop with interpolation), adds the shake and calls
/// UpdateImpl with the result.
/// </summary>
public class sysCameraOperator : MonoBehaviour
{
	// 補間の割合(1フレーム)
	private const float INTERP_RATE = 0.1f;
	// 補間終了の距離
	private const float INTERP_END = 0.01f;

	/// <summary>
	/// The top camera is the last element, so GetCamera, Release and GetCameraInStack all work from
	/// the end.
	/// </summary>
	private List<sysCameraBase> m_Stack = new List<sysCameraBase>();
	private sysShaker m_Shaker = new sysShaker();
	private Vector3 m_Pos = Vector3.zero;
	private Vector2 m_LensShift = Vector2.zero;
	private bool m_Interp = false;
	private bool m_LensShiftLock = false;
	private bool m_InputEnable = true;
	private bool m_Initialized = false;

	/// <summary>
	/// 補間中か
	/// </summary>
	public bool isInterp { get { return m_Interp; } }

	/// <summary>
	/// レンズシフトを固定中か
	/// </summary>
	public bool isLensShiftLocked { get { return m_LensShiftLock; } }

	public bool isInputEnable { get { return m_InputEnable; } }
	public sysShaker shaker { get { return m_Shaker; } }

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public virtual void Initialize()
	{
		// Clears the stack without calling Release on the cameras; only Release does that.
		m_Stack.Clear();
		m_Shaker.Reset();
		m_Interp = false;
		m_LensShiftLock = false;
		m_InputEnable = true;
		m_Initialized = true;
	}

	/// <summary>
	/// 解放：積まれているカメラを全て解放
	/// </summary>
	public virtual void Release()
	{
		// Walks top-down, so cameras are disabled and released in the reverse of the order they
		// were pushed.
		for(int i = m_Stack.Count - 1; i >= 0; i--)
		{
			m_Stack[i].OnDisabled();
			m_Stack[i].Release();
		}
		m_Stack.Clear();
		m_Shaker.Reset();
		m_Interp = false;
		m_Initialized = false;
	}

	///////////////////////////////////////////////////////////////////////////
	// カメラスタック
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// カメラを積む(interp で今の位置から補間して移る)：カメラのIDを返す
	/// </summary>
	public int PushCamera(bool interp, sysCameraBase camera)
	{
		// A null camera returns -1 and leaves the stack untouched.
		if(camera == null)
		{
			return -1;
		}
		sysCameraBase prev = GetCamera();
		if(prev != null)
		{
			// The covered camera is only disabled, not released. It keeps its state and gets
			// OnEnabled again when the camera above it is popped.
			prev.OnDisabled();
		}
		m_Stack.Add(camera);
		// A popped camera was released, so pushing the same instance again initializes it again. A
		// camera already initialized elsewhere is used as is.
		if(!camera.isInitialized)
		{
			camera.Initialize();
		}
		if(prev != null)
		{
			camera.OnEnabled(prev);
		}
		else
		{
			camera.OnEnabled();
		}
		// Interpolation needs a previous camera. The first push snaps m_Pos to the new camera's
		// position so the view does not ease in from zero.
		m_Interp = interp && prev != null;
		if(!m_Interp)
		{
			m_Pos = camera.GetPos();
		}
		return camera.GetUniqId();
	}

	public void PopCamera()
	{
		// The parameterless pop always interpolates back to the camera below.
		PopCamera(true);
	}

	/// <summary>
	/// 一番上のカメラを外す
	/// </summary>
	public void PopCamera(bool interp)
	{
		if(m_Stack.Count == 0)
		{
			return;
		}
		sysCameraBase top = m_Stack[m_Stack.Count - 1];
		// Unlike a covered camera, the popped one is disabled and released.
		m_Stack.RemoveAt(m_Stack.Count - 1);
		top.OnDisabled();
		top.Release();

		sysCameraBase next = GetCamera();
		if(next != null)
		{
			// The camera below receives the popped one as its previous camera. If the stack is now
			// empty, interpolation stops and m_Pos keeps its last value.
			next.OnEnabled(top);
			m_Interp = interp;
			if(!m_Interp)
			{
				m_Pos = next.GetPos();
			}
		}
		else
		{
			m_Interp = false;
		}
	}

	/// <summary>
	/// 一番上のカメラ
	/// </summary>
	public sysCameraBase GetCamera()
	{
		return (m_Stack.Count > 0) ? m_Stack[m_Stack.Count - 1] : null;
	}

	/// <summary>
	/// 一番上のカメラが TM ならそれを返す
	/// </summary>
	public TM GetCamera<TM>() where TM : sysCameraBase
	{
		// Returns null both when the stack is empty and when the top camera is of another type.
		return GetCamera() as TM;
	}

	/// <summary>
	/// 積まれている中から TM のカメラ(上から)
	/// </summary>
	public TM GetCameraInStack<TM>() where TM : sysCameraBase
	{
		// Searches from the top, so the camera nearest the top wins when several match.
		for(int i = m_Stack.Count - 1; i >= 0; i--)
		{
			TM cam = m_Stack[i] as TM;
			if(cam != null)
			{
				return cam;
			}
		}
		return null;
	}

	/// <summary>
	/// 今の表示位置
	/// </summary>
	public Vector3 GetPos()
	{
		return m_Pos;
	}

	public Vector2 GetLensShift()
	{
		return m_LensShift;
	}

	///////////////////////////////////////////////////////////////////////////
	// レンズシフト・入力
	///////////////////////////////////////////////////////////////////////////
	public void LockLensShift()
	{
		// While locked, m_LensShift keeps the last value copied in LateUpdate, even across camera
		// pushes and pops.
		m_LensShiftLock = true;
		sysCameraBase cam = GetCamera();
		if(cam != null)
		{
			cam.OnLock();
		}
	}

	public void UnlockLensShift()
	{
		m_LensShiftLock = false;
	}

	public void InputEnable()
	{
		m_InputEnable = true;
	}

	public void InputDisable()
	{
		m_InputEnable = false;
	}

	///////////////////////////////////////////////////////////////////////////
	// 揺れ
	///////////////////////////////////////////////////////////////////////////
	public void RequestShake(sysShaker.Type type, int seed, float time, Vector3 pow, Vector3 dirc, float hold)
	{
		m_Shaker.Shake(type, seed, time, pow, Vector3.zero, dirc, hold);
	}

	public void RequestShakeX(sysShaker.Type type, int seed, float time, Vector3 pow, float hold)
	{
		m_Shaker.ShakeX(type, seed, time, pow, hold);
	}

	public void RequestShakeY(sysShaker.Type type, int seed, float time, Vector3 pow, float hold)
	{
		m_Shaker.ShakeY(type, seed, time, pow, hold);
	}

	public void ResetShake()
	{
		m_Shaker.Reset();
	}

	///////////////////////////////////////////////////////////////////////////
	// 更新
	///////////////////////////////////////////////////////////////////////////
	protected virtual void LateUpdate()
	{
		if(!m_Initialized)
		{
			return;
		}
		// With no camera on the stack, nothing is updated and UpdateImpl is not called, so the
		// view stays where it last was.
		sysCameraBase cam = GetCamera();
		if(cam == null)
		{
			return;
		}

		// The top camera updates first, so this frame's movement is already in the target.
		cam.Update();

		Vector3 target = cam.GetPos();
		if(m_Interp)
		{
			// Each frame covers 10% of the remaining gap. Example: a gap of 10 shrinks to 10 *
			// 0.9^n after n frames and falls below 0.01 after 66 frames. Because the step is per
			// frame, the duration depends on frame rate.
			m_Pos = m_Pos + (target - m_Pos) * INTERP_RATE;
			// Comparing squared lengths avoids a square root. The final snap removes the tail that
			// the geometric easing would never close.
			if((target - m_Pos).sqrMagnitude < INTERP_END * INTERP_END)
			{
				m_Pos = target;
				m_Interp = false;
			}
		}
		else
		{
			m_Pos = target;
		}

		if(!m_LensShiftLock)
		{
			m_LensShift = cam.GetLensShift();
		}

		m_Shaker.Update();
		// The shake offset goes only into the value passed to UpdateImpl. m_Pos stays unshaken, so
		// the shake never feeds into the easing.
		UpdateImpl(m_Pos + m_Shaker.offset);
	}

	/// <summary>
	/// 派生：位置をカメラへ反映
	/// </summary>
	protected virtual void UpdateImpl(Vector3 pos)
	{
	}
}

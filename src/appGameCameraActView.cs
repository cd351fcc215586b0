/*
 * Plays a queue of camera moves while pausing gimmick actions on objects whose element is alive.
 * Callers enqueue cameras with AddCameraAct. In the main state, each frame where the current
 * camera is still, the camera operator is not interpolating and the queue is not empty, the next
 * camera is dequeued and pushed onto appCameraOperator. Before that push, the camera this view
 * pushed earlier is popped, so the view keeps at most one camera of its own on the stack. The view
 * loads nothing and goes from open straight to main. Closing lifts the pause and pops the view's
 * camera.
 */
using System;
using System.Collections.Generic;

public class appGameCameraActView : sysViewBase {

    /// <summary>
    /// Pairs a camera with the lerp flag that is later handed to PushCamera.
    /// </summary>
    private class CameraActInfo {

		private sysCameraBase	m_Camera = null;
		private bool			m_LerpAtStart = true;

		public CameraActInfo(sysCameraBase cam, bool lerpAtStart) {
			m_Camera = cam;
			m_LerpAtStart = lerpAtStart;
		}

		public sysCameraBase Camera{ get { return m_Camera; }}
        public bool LerpAtStart		{ get { return m_LerpAtStart; }}
    }

	private enum Phase {
		NONE = 0,

		ACT_CAMERA,
	}

	// -----------------------------------------------
	// member
	private Phase m_Phase;

	/// <summary>
	/// True once this view has pushed a camera, so the next change pops it first; closing resets
	/// it.
	/// </summary>
	private bool m_IsInited;

	/// <summary>
	/// Cameras are played in the order they were added.
	/// </summary>
	private Queue<CameraActInfo>	m_CameraActQueue = new Queue<CameraActInfo>();

	//=========================================================================
	// callback
	private enum TouchEvent {
		SKIP,

		MAX,
	};

	public appGameCameraActView(string id) : base(id) {

	}

	public override void Initialize(sysViewController controller) {
		base.Initialize(controller);

		// The skip event is registered, but its handler returns false without acting.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.SKIP, OnTouchSkip);
	}

	public override void Release() {
		base.Release();
	}
    
    public override void Update() {
		base.Update();
    }
    
    public override void UpdateBackground() {
		base.UpdateBackground();
    }

	/// <summary>
	/// Besides storing the phase, resets the state machine's timer and proc counter.
	/// </summary>
	private void SetPhase(Phase phase) {
		m_Phase = phase;

		m_State.time = 0.0f;
		m_State.proc = 0;
	}

	private Phase GetPhase() {
		return m_Phase;
	}

	//================================================================
	// Action

	public void AddCameraAct(sysCameraBase camera, bool lerpAtStart) {
		// Null cameras are dropped, so the queue never holds an entry without a camera.
		if (camera == null) {
			return;
		}

		m_CameraActQueue.Enqueue(new CameraActInfo(camera, lerpAtStart));
	}

	//================================================================
	// Touch Event
	private bool OnTouchSkip(sysEventController.Message msg) {
		return false;
	}

	//======================================================
	// カメラアクト
	//======================================================
	private void ChangeCameraAct() {
        // カメラ変更
        if (IsEndCameraAct()) {
            return;
        }

        // Reached only from StateMain_Main, whose extra checks together with IsEndCameraAct
        // returning false mean the queue is not empty here, so Dequeue does not throw.
        CameraActInfo cameraAct = m_CameraActQueue.Dequeue();

        if (cameraAct != null) {
			// 現在の座標を取得
			UnityEngine.Vector3 nowPos = appCameraOperator.instance.GetPos();

			// 一個ポップする
			if(m_IsInited){
				appCameraOperator.instance.PopCamera(false);
			}

			// 現在の位置を退避させたカメラにおいておく
			appCameraOperator.instance.GetCamera().SetPos (nowPos);

			// プッシュした位置へ慣性補間かけて移動
			appCameraOperator.instance.PushCamera(cameraAct.LerpAtStart, cameraAct.Camera);
			m_IsInited = true;
        }
    }

    /// <summary>
    /// True only when the current camera is not moving, no interpolation is running and the queue
    /// is empty; a move in progress counts as not finished even with an empty queue.
    /// </summary>
    public bool IsEndCameraAct() {
		if(appCameraOperator.instance.GetCamera().IsMove()) {
			return false;
		}
		if(appCameraOperator.instance.isInterp){
			return false;
		}
        
		return m_CameraActQueue.Count == 0;
	}

	//======================================================
	// Request State
	protected override void     StateChange(sysStateMachine state) {
	}

	//==================================
	// StateLoad
	protected override void StateLoad_Begin(sysStateMachine state) {
		base.StateLoad_Begin(state);
	}
	protected override void StateLoad_Main(sysStateMachine state) {
		base.StateLoad_Main(state);
	}
	protected override void StateLoad_End(sysStateMachine state) {
		base.StateLoad_End(state);
	}

	//==================================
	// StateOpen
	protected override void StateOpen_Begin(sysStateMachine state) {
		// Only objects whose element is alive are paused; the same filter is used to lift the
		// pause on close.
		appObjectLayer.defaultLayer.SetGimmickActionPause(true, (appObject p)=>{
			return p.elementBase.isAlive;
		});
	}
	
	protected override void StateOpen_Main(sysStateMachine state) {
		state.RequestState("main");
	}
	
	protected override void StateOpen_End(sysStateMachine state) {
		base.StateOpen_End(state);
	}

	//==================================
	// StateClose

	protected override void StateClose_Begin(sysStateMachine state) {
		appObjectLayer.defaultLayer.SetGimmickActionPause(false, (appObject p)=>{
			return p.elementBase.isAlive;
		});

		// カメラを閉じる
		appCameraOperator.instance.PopCamera(true);
		m_IsInited = false;
	}
	
	protected override void StateClose_Main(sysStateMachine state) {
		state.RequestState("idle");
	}
	
	protected override void StateClose_End(sysStateMachine state) {
		base.StateClose_End(state);
	}

	//==================================
	// StateMain
	protected override void StateMain_Begin(sysStateMachine state) {
		base.StateMain_Begin(state);
	}

	protected override void StateMain_Main(sysStateMachine state) {
        // カメラ変更
        if (!IsEndCameraAct() && !appCameraOperator.instance.GetCamera().IsMove() && !appCameraOperator.instance.isInterp) {
            ChangeCameraAct();
        }
	}
	
	protected override void StateMain_End(sysStateMachine state) {
		base.StateMain_End(state);
	}
}

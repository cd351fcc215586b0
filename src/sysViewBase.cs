/*
 * Base for a view that sysViewController attaches to a layer and drives through a sysStateMachine
 * with six registered states. The controller calls Attach, then Initialize and Start, which enters
 * init. The default flow is init, then load, then open and main. RequestClose moves the view
 * through close to idle, and Reopen restarts a view that was closed because another layer covered
 * it. Private flags (m_Closing, m_ClosedByCover, m_OpenPending) coordinate these requests with the
 * controller, and private begin wrappers update them before calling the overridable State*_Begin
 * methods.
 */
using UnityEngine;

/// <summary>
/// ビューの基底。ビューコントローラーにレイヤーとして積まれ、
/// init -> load -> open -> main -> close -> idle のステートマシンで動く。
/// 各ステートの開始/更新/終了は State*_Begin/_Main/_End を継承先で上書きする。
/// </summary>
public class sysViewBase {
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 基本ステートの番号(m_State の登録順)
	/// </summary>
	public class State {
		/// <summary>
		/// The constructor registers the states in this same order, and every comparison against
		/// GetCurrentState or GetRequestState relies on the two agreeing.
		/// </summary>
		public const int IDLE	= 0;
		public const int INIT	= 1;
		public const int LOAD	= 2;
		public const int OPEN	= 3;
		public const int MAIN	= 4;
		public const int CLOSE	= 5;
	}

	/// <summary>
	/// 基本ステートの番号(State と同じ)
	/// </summary>
	public class StateType {
		public const int IDLE	= State.IDLE;
		public const int LOAD	= State.LOAD;
		public const int OPEN	= State.OPEN;
		public const int MAIN	= State.MAIN;
		public const int CLOSE	= State.CLOSE;
	}

	/// <summary>
	/// サブステートの親の番号(State と同じ)
	/// </summary>
	public class View {
		public const int MAIN	= State.MAIN;
	}

	/// <summary>
	/// サブステートの親の番号(State と同じ)
	/// </summary>
	public class queueType {
		public const int DEFAULT = State.MAIN;
	}

	/// <summary>
	/// ステート内の進行番号(proc)の始まり。ステート開始時の proc は 0
	/// </summary>
	public class ProcessStep {
		public const int MAIN	= sysStateMachine.PROC_UPDATE;
	}

	/// <summary>
	/// カメラのパース調整(メインカメラに付ける)
	/// </summary>
	public class CameraPerspectiveEditor : sysMonoBehaviour.CameraPerspectiveEditor {
	}

	// 基本ステートの名前
	public const string STATE_IDLE	= "idle";
	/// <summary>
	/// These names are the keys used with AddState, RequestState and Reset.
	/// </summary>
	public const string STATE_INIT	= "init";
	public const string STATE_LOAD	= "load";
	public const string STATE_OPEN	= "open";
	public const string STATE_MAIN	= "main";
	public const string STATE_CLOSE	= "close";

	// タッチイベントのグループ名
	public const string EVENT_GROUP = "view";

	//------------------------------------------------------------------------------------------------------------
	// ID
	protected string m_Id = string.Empty;

	// ビューコントローラ
	protected sysViewController m_ViewController = null;

	// 所属レイヤー
	private sysViewLayer m_Layer = null;

	// タッチイベント
	protected sysEventController m_TouchEvent = null;

	// 読み込み要求
	protected sysAsset.RequestBuffer m_Requests = new sysAsset.RequestBuffer();

	// ステート
	protected sysStateMachine m_State = new sysStateMachine();

	// オープン/クローズ完了
	protected bool m_OpenEnd = false;
	/// <summary>
	/// Set when the close state ends, and cleared when load, open or close begins.
	/// </summary>
	protected bool m_CloseEnd = false;

	// クローズ中(継承先で使う)
	protected bool m_Close = false;

	// 入力可能
	protected bool m_InputEnable = false;

	// ポーズ単位
	protected sysPauseProc m_PauseProc = sysPauseProc.Default;

	// コントローラーからクローズを要求された(idle まで更新する)
	private bool m_Closing = false;
	// 上にビューが積まれたためにクローズした(戻った時に開き直す)
	private bool m_ClosedByCover = false;
	// 読み込みか開く途中で main に着いていない(その途中で idle に来たら開く)
	private bool m_OpenPending = false;

	//============================================================================================================
	public sysViewBase( string id ) {
		// The state machine is built here, so states can be requested before Initialize runs,
		// though Start is what enters init.
		m_Id = id;

		// 基本ステート(番号は State の値)
		m_State.AddState( STATE_IDLE,	_StateIdle_Begin,	StateIdle_Main,		StateIdle_End );
		// Idle, load, open, main and close register private wrappers as begin callbacks, so the
		// flag bookkeeping runs even if a subclass override skips base; init uses its override
		// directly.
		m_State.AddState( STATE_INIT,	StateInit_Begin,	StateInit_Main,		StateInit_End );
		m_State.AddState( STATE_LOAD,	_StateLoad_Begin,	StateLoad_Main,		StateLoad_End );
		m_State.AddState( STATE_OPEN,	_StateOpen_Begin,	StateOpen_Main,		StateOpen_End );
		m_State.AddState( STATE_MAIN,	_StateMain_Begin,	StateMain_Main,		StateMain_End );
		m_State.AddState( STATE_CLOSE,	_StateClose_Begin,	StateClose_Main,	StateClose_End );
		m_State.SetChangeCallback( StateChange );
	}

	//------------------------------------------------------------------------------------------------------------
	public string GetId() {
		return m_Id;
	}

	public sysViewController viewController {
		get { return m_ViewController; }
	}

	public sysEventController touchEvent {
		get { return m_TouchEvent; }
	}

	public sysStateMachine state {
		get { return m_State; }
	}

	/// <summary>
	/// 所属レイヤー
	/// </summary>
	public sysViewLayer layer {
		get { return m_Layer; }
	}

	/// <summary>
	/// 一番上のレイヤーにいるか
	/// </summary>
	public bool isActive {
		// Becomes false as soon as the controller requests a close, even while the layer is still
		// on top. It is also false before Attach.
		get { return m_Layer != null && m_ViewController != null && m_ViewController.GetCurrentLayer() == m_Layer && !m_Closing; }
	}

	/// <summary>
	/// メインステート(とそのサブステート)か
	/// </summary>
	public bool isMainState {
		get { return m_State.IsState( State.MAIN ); }
	}

	/// <summary>
	/// オープンステートか
	/// </summary>
	public bool isOpenState {
		// Compares the current state exactly, while isMainState goes through IsState.
		get { return m_State.GetCurrentState() == State.OPEN; }
	}

	/// <summary>
	/// 開き終わっているか
	/// </summary>
	public bool isOpened {
		// m_OpenEnd turns true when open ends, so this is already true during that transition and
		// not only once main has begun.
		get { return m_OpenEnd || isMainState; }
	}

	/// <summary>
	/// 閉じている途中か閉じたか
	/// </summary>
	public bool isClose {
		// Also true while a close is only requested and has not started yet.
		get {
			return m_Closing || m_CloseEnd ||
				m_State.GetCurrentState() == State.CLOSE || m_State.GetRequestState() == State.CLOSE;
		}
	}

	/// <summary>
	/// 一番上のレイヤーにいないか、閉じ終わっているか
	/// </summary>
	public bool isClosed {
		// Any view not on the top layer counts as closed, including one merely covered by another
		// layer.
		get { return !isActive || ( m_CloseEnd && m_State.GetCurrentState() == State.IDLE ); }
	}

	/// <summary>
	/// ポーズ中か
	/// </summary>
	public bool isPaused {
		get { return m_PauseProc != null && m_PauseProc.isPaused; }
	}

	/// <summary>
	/// 入力可能か
	/// </summary>
	public bool isInputEnable {
		get { return m_InputEnable; }
	}

	public void SetPauseProc( sysPauseProc proc ) {
		m_PauseProc = proc;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 初期化(コントローラーに積まれた時に呼ばれる)
	/// </summary>
	public virtual void Initialize( sysViewController controller ) {
		m_ViewController = controller;
		// A touch event controller is created only the first time; calling Initialize again keeps
		// the existing one.
		if ( m_TouchEvent == null ) {
			m_TouchEvent = new sysEventController( EVENT_GROUP, m_Id );
		}
	}

	/// <summary>
	/// 解放(レイヤーから外れた時に呼ばれる)
	/// </summary>
	public virtual void Release() {
		if ( m_TouchEvent != null ) {
			m_TouchEvent.Release();
		}
		// Lets go of what this view asked the loader for
		m_Requests.Unload();
	}

	/// <summary>
	/// 更新(一番上のレイヤーの時)
	/// </summary>
	public virtual void Update() {
		// The controller calls this for views on the top layer, views on a removing layer and
		// views still closing.
		m_State.Update();
	}

	/// <summary>
	/// 更新(上に別のレイヤーが積まれている時)
	/// </summary>
	public virtual void UpdateBackground() {
	}

	/// <summary>
	/// タッチイベントの処理。レイヤーが入力可能な時だけ処理し、それ以外は捨てる
	/// </summary>
	public virtual void UpdateEvent() {
		if ( m_TouchEvent != null ) {
			// When the layer cannot take input, queued touches are cleared, not kept, so input
			// during loading or opening is dropped. The check is passed as a delegate, so it reads
			// the layer's state each time it is invoked.
			if ( m_Layer != null && m_Layer.isInput ) {
				m_TouchEvent.Update( () => m_Layer.isInput );
			} else {
				m_TouchEvent.Clear();
			}
		}
	}

	/// <summary>
	/// 戻る(このビューのレイヤーを閉じる)
	/// </summary>
	protected virtual bool OnTouchReturn( sysEventController.Message msg ) {
		if ( m_ViewController != null ) {
			// Pop closes whatever layer is on top, which is not necessarily this view's layer;
			// Close targets this view's own layer.
			m_ViewController.Pop();
		}
		return false;
	}

	/// <summary>
	/// 一番上のレイヤーに戻った
	/// </summary>
	public virtual void OnActiveEnable() {
	}

	/// <summary>
	/// 上に別のレイヤーが積まれた
	/// </summary>
	public virtual void OnActiveDisable() {
	}

	/// <summary>
	/// 入力を有効にする
	/// </summary>
	public virtual void OnInputEnable() {
		m_InputEnable = true;
	}

	/// <summary>
	/// 入力を無効にする
	/// </summary>
	public virtual void OnInputDisable() {
		m_InputEnable = false;
	}

	/// <summary>
	/// このビューのレイヤーを閉じる
	/// </summary>
	public void Close() {
		// Does nothing before Attach; CloseLayer also ignores a layer that is already being
		// removed.
		if ( m_ViewController != null && m_Layer != null ) {
			m_ViewController.CloseLayer( m_Layer );
		}
	}

	/// <summary>
	/// オブジェクトの複製
	/// </summary>
	protected static Object Instantiate( Object original ) {
		// sysViewBase is not a UnityEngine.Object, so this gives subclasses the short name.
		return Object.Instantiate( original );
	}

	//------------------------------------------------------------------------------------------------------------
	// コントローラーから
	internal void Attach( sysViewController controller, sysViewLayer layer ) {
		m_ViewController	= controller;
		m_Layer				= layer;
	}

	internal void Start() {
		// Enters init, whose default Main immediately requests load.
		m_State.Reset( STATE_INIT );
	}

	// コントローラーからクローズを要求する
	internal void RequestClose( bool byCover ) {
		// m_OpenPending is cleared first so that reaching idle from this close does not trigger a
		// reopen.
		m_ClosedByCover = byCover;
		m_OpenPending = false;
		int cur = m_State.GetCurrentState();
		// Still in init or load, or no state yet: there is nothing shown to close, so the view
		// jumps straight to idle without a close state. m_ClosedByCover is still recorded for
		// Reopen.
		if ( cur == State.INIT || cur == State.LOAD || cur < 0 ) {
			// まだ開いていないので閉じる処理はしない
			m_Closing = false;
			m_State.Reset( STATE_IDLE );
			return;
		}
		// Already idle with no pending request: nothing to do.
		if ( cur == State.IDLE && m_State.GetRequestState() < 0 ) {
			m_Closing = false;
			return;
		}
		// In every other case, including idle with a request pending, the close state is
		// requested. m_Closing makes the controller keep calling Update until the view reaches
		// idle.
		m_Closing = true;
		m_State.RequestState( STATE_CLOSE );
	}

	// 上のレイヤーが無くなって戻ってきた
	internal void Reopen() {
		// Only views closed by ClosePush have m_ClosedByCover set. Views closed through CloseLayer
		// pass false and are never reopened here.
		if ( m_ClosedByCover ) {
			m_ClosedByCover = false;
			m_Closing = false;
			// Goes straight to open without passing through load again.
			m_State.RequestState( STATE_OPEN );
		}
	}

	// コントローラーのクローズ要求を処理中か
	internal bool isClosing {
		get { return m_Closing; }
	}

	// 閉じ終わって idle にいるか
	internal bool isIdle {
		// A pending request means idle is about to be left, so that does not count as idle.
		get { return m_State.GetCurrentState() == State.IDLE && m_State.GetRequestState() < 0; }
	}

	internal void UpdateClosing() {
		// Clearing this lets the controller go back to UpdateBackground for a covered view.
		if ( m_Closing && isIdle ) {
			m_Closing = false;
		}
	}

	// 入力を受け付けるステートか(読み込み・開閉の途中でない)
	internal bool isStable {
		get {
			int cur = m_State.GetCurrentState();
			int req = m_State.GetRequestState();
			// Loading, opening and closing states all block input, as does a requested close or an
			// unfinished controller close.
			if ( cur == State.INIT || cur == State.LOAD || cur == State.OPEN || cur == State.CLOSE ) {
				return false;
			}
			if ( req == State.CLOSE ) {
				return false;
			}
			return !m_Closing;
		}
	}

	//------------------------------------------------------------------------------------------------------------
	// ステート変更時
	protected virtual void StateChange( sysStateMachine state ) {
	}

	// 状態：アイドル(読み込みか開く途中から来たら開く)
	private void _StateIdle_Begin( sysStateMachine state ) {
		StateIdle_Begin( state );
		// m_OpenPending is still set only if the view reached idle during load or open, for
		// example when a subclass requests idle there, so opening is restarted.
		if ( m_OpenPending && !m_Closing ) {
			state.RequestState( STATE_OPEN );
		}
	}
	protected virtual void StateIdle_Begin( sysStateMachine state ) {
	}
	protected virtual void StateIdle_Main( sysStateMachine state ) {
	}
	protected virtual void StateIdle_End( sysStateMachine state ) {
	}

	// 状態：初期化(読み込みへ)
	protected virtual void StateInit_Begin( sysStateMachine state ) {
	}
	protected virtual void StateInit_Main( sysStateMachine state ) {
		state.RequestState( STATE_LOAD );
	}
	protected virtual void StateInit_End( sysStateMachine state ) {
	}

	// 状態：読み込み(要求が全て終わったらオープンへ)
	private void _StateLoad_Begin( sysStateMachine state ) {
		// Entering load starts a fresh open cycle, so both completion flags are reset.
		m_OpenPending = true;
		m_OpenEnd = false;
		m_CloseEnd = false;
		StateLoad_Begin( state );
	}
	protected virtual void StateLoad_Begin( sysStateMachine state ) {
	}
	protected virtual void StateLoad_Main( sysStateMachine state ) {
		// Moves on once m_Requests reports nothing outstanding; a view that requested nothing goes
		// to open right away.
		if ( !m_Requests.IsBusy() ) {
			state.RequestState( STATE_OPEN );
		}
	}
	protected virtual void StateLoad_End( sysStateMachine state ) {
	}

	// 状態：オープン
	private void _StateOpen_Begin( sysStateMachine state ) {
		// Set again here because Reopen enters open directly without load.
		m_OpenPending = true;
		m_OpenEnd = false;
		m_CloseEnd = false;
		StateOpen_Begin( state );
	}
	protected virtual void StateOpen_Begin( sysStateMachine state ) {
	}
	protected virtual void StateOpen_Main( sysStateMachine state ) {
		// The default opens instantly; an override can stay in open and request main when its
		// animation is done.
		state.RequestState( STATE_MAIN );
	}
	protected virtual void StateOpen_End( sysStateMachine state ) {
		// An override that skips base leaves m_OpenEnd false, and isOpened then depends only on
		// reaching main.
		m_OpenEnd = true;
	}

	// 状態：メイン(開き終わった)
	private void _StateMain_Begin( sysStateMachine state ) {
		// Reaching main completes the open, so idle no longer triggers a reopen.
		m_OpenPending = false;
		StateMain_Begin( state );
	}
	protected virtual void StateMain_Begin( sysStateMachine state ) {
	}
	protected virtual void StateMain_Main( sysStateMachine state ) {
	}
	protected virtual void StateMain_End( sysStateMachine state ) {
	}

	// 状態：クローズ
	private void _StateClose_Begin( sysStateMachine state ) {
		m_OpenEnd = false;
		m_CloseEnd = false;
		StateClose_Begin( state );
	}
	protected virtual void StateClose_Begin( sysStateMachine state ) {
	}
	protected virtual void StateClose_Main( sysStateMachine state ) {
		// The default closes instantly; an override can stay in close until it is done, then
		// request idle.
		state.RequestState( STATE_IDLE );
	}
	protected virtual void StateClose_End( sysStateMachine state ) {
		// As with open, an override must call base for isClosed to see the close as finished.
		m_CloseEnd = true;
	}
}
//============================================================================================================
//end.

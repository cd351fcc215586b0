/*
 * Base component for a scene. Its Start coroutine waits for the game manager and debug menu, for
 * Activate, and for OnStart to return true, then runs Load and LoadPost and calls Initialize.
 * Initialize registers the load, loaded, loadPost, setup and idle states, and by default these
 * pass from load to idle with one request per step. Each frame, Update first advances any pending
 * scene change. Then, once initialized and while the scene manager is not changing scenes, it
 * clears hit state and updates the view controller and the state machine. Scene changes are
 * requested through PushScene or ResetScene and run as numbered steps in SceneChanger.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// シーンオブジェクト
/// </summary>
[AddComponentMenu("Scripts/System/Game/sysScene")]
public class sysScene : sysMonoBehaviour {

	protected delegate void SceneChangeCallback();

	// シーンマネージャー
	protected sysSceneManager m_SceneManager;

	// ビューコントローラ
	private sysViewController m_ViewController = new sysViewController();

	// アクティベート
	private bool		m_Activate;

	// スタートアップ
	private bool		m_Startup;

	// 次のステート
	protected sysStateMachine	m_State = new sysStateMachine();
	/// <summary>
	/// Stored by ResetState and RequestState and emptied when they are called without a next state;
	/// nothing in this class reads it, so it is there for derived states to use.
	/// </summary>
	protected	string			m_StateNext = string.Empty;

	// シーン切り替え
	private int			m_SceneChange = -1;
	/// <summary>
	/// Picks between the scene manager's ResetScene and PushScene at step 110.
	/// </summary>
	private bool		m_ResetScene;
	private bool		m_NextSceneSame;
	private string		m_NextScene = string.Empty;

	// ティップス
	protected int	m_TipsType = -1;

	// BGM自動再生無効
	private bool		m_BGMContinue;

	/// <summary>
	/// プロパティーを取得します.
	/// </summary>
	public	sysViewController	viewController	{ get { return m_ViewController; } }

	/// <summary>
	/// プロパティーを取得します.
	/// </summary>
	public	string	prevState		{ get { return m_State.GetPrevStateName(); } }

	/// <summary>
	/// プロパティーを取得します.
	/// </summary>
	public	string	currentState	{ get { return m_State.GetCurrentStateName(); } }
	public	int		currentStateProc{ get { return m_State.proc;} }

	/// <summary>
	/// プロパティーを取得します.
	/// </summary>
	public	string		nextScene		{ get { return m_NextScene; } }

	/// <summary>
	/// プロパティーを取得します.
	/// </summary>
	public	bool		bgmContinue		{ get{ return m_BGMContinue;} set{ m_BGMContinue = value;} }

	///////////////////////////////////////////////////////////////////////////
	protected virtual void Awake () {
		m_Startup		= false;
		m_BGMContinue	= false;
		// Frees unused assets and forces a garbage collection as each scene object wakes, before
		// its loading starts in Start.
		UnityEngine.Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
	}

	///////////////////////////////////////////////////////////////////////////
	protected virtual IEnumerator Preparation () {
		// gmの初期化が終わっていなければ1フレーム待つ
		if (sysMonoSingleton<sysGameManager>.instance.isInitialized == false) {
			yield return null;
		}

		// デバッグメニューの初期化が終わっていなければ1フレーム待つ
		if (sysMonoSingleton<sysDebugMenu>.instance.isInitialized == false) {
			yield return null;
		}

		// シーンマネージャー
		m_SceneManager = sysMonoSingleton<sysGameManager>.instance.sceneManager;
	}

	///////////////////////////////////////////////////////////////////////////
	protected virtual IEnumerator Load () {
		yield break;
	}

	///////////////////////////////////////////////////////////////////////////
	protected virtual IEnumerator LoadPost () {
		yield break;
	}

	///////////////////////////////////////////////////////////////////////////
	protected virtual IEnumerator Start () {
		// 準備
		yield return StartCoroutine(Preparation());

		// Activeになるまで停止
		while (m_Activate == false) {
			yield return null;
		}
		// 継承先で行いたい処理を行う初回１Ｆ
		while (OnStart() == false) {
			yield return null;
		}

		// ロード
		yield return StartCoroutine(Load());

		yield return StartCoroutine(LoadPost());

		// 初期化
		Initialize ();
	}

	///////////////////////////////////////////////////////////////////////////
	// 開始時の初回1Fに実行する関数
	protected virtual	bool	OnStart()	{ return true;}

	///////////////////////////////////////////////////////////////////////////
	public override void Initialize () {
		base.Initialize ();

		// ヒットコントローラの生成
		sysHitController.Create ();

		// ビューコントローラの初期化
		m_ViewController.Initialize		();
		m_State.SetChangeCallback		(StateChange);
		m_State.AddState ("idle",		StateIdle_Begin,	StateIdle,		StateIdle_End);
		m_State.AddState ("load",		StateLoad_Begin,	StateLoad,		StateLoad_End);
		m_State.AddState ("loaded",		StateLoaded_Begin,	StateLoaded,	StateLoaded_End);
		m_State.AddState ("loadPost",	StateLoadPost_Begin,StateLoadPost,	StateLoadPost_End);
		m_State.AddState ("setup",		StateSetup_Begin,	StateSetup,		StateSetup_End);
		// Starts the chain at load; with the default handlers each update requests the next state:
		// load, loaded, loadPost, setup, then idle.
		m_State.Reset ("load");
	}

	///////////////////////////////////////////////////////////////////////////
	public override void Release () {
		// ビューコントローラの解放
		m_ViewController.Release		();

		// ヒットコントローラの破棄
		sysHitController.Destroy ();

		base.Release ();
	}

	///////////////////////////////////////////////////////////////////////////
	protected virtual void Update () {
		// シーン切り替え処理
		SceneChanger();

		if (isInitialized == false) {
			return;
		}

		// シーン変更中は停止
		if (m_SceneManager.IsSceneChange()) {
			return;
		}

		// ヒットの現在状態をクリア
		sysHitController.PreparationAll ();

		// ビューコントローラのUpdateイベント処理
		m_ViewController.UpdateEvent();

		// フレームステート
		m_State.Update();

		// シーン切替は重いのでそのフレームではコントロールの更新を行わない
		if (!IsChangeScene ()) {
			// コントロールの更新
			m_ViewController.Update();
		}
	}
	
	// シーンチェンジ中かどうか
	protected bool IsChangeScene() {
		return (m_SceneChange != -1);
	}
	 
	///////////////////////////////////////////////////////////////////////////
	public virtual	void	PushScene(string next, bool sameFlag, int tipsType)
	{
		m_ResetScene	= false;
		m_NextSceneSame = sameFlag;
		m_NextScene	= next;
		// Step 0 makes the next SceneChanger call run StateSceneChanger_Begin; a second request
		// before the change finishes overwrites the target and sets the step back to 0.
		m_SceneChange	= 0;
		m_TipsType = tipsType;
	}

	public virtual	void	PushScene(string next, bool sameFlag)
	{
		m_ResetScene	= false;
		m_NextSceneSame = sameFlag;
		m_NextScene	= next;
		m_SceneChange	= 0;
		m_TipsType = -1;
	}


	public virtual	void	PushScene(string next)
	{
		PushScene(next, false);
	}

	public virtual	void	ResetScene(string next, bool sameFlag)
	{
		m_ResetScene	= true;
		m_NextSceneSame = sameFlag;
		m_NextScene	= next;
		m_SceneChange	= 0;
		m_TipsType = -1;
	}

	public virtual	void	ResetScene(string next)
	{
		ResetScene(next, false);
	}

	/// <summary>
	/// By default waits one frame and then invokes the callback, which moves the step from 101 to
	/// 110; an override that never invokes it leaves the change at 101.
	/// </summary>
	protected virtual IEnumerator SceneChange(string next, SceneChangeCallback callback)
	{
		yield return null;

		if (callback != null) {
			callback();
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// 有効化
	public void Activate () {
		m_Activate = true;
	}

	///////////////////////////////////////////////////////////////////////////
	// 起動完了
	protected void Startup () {
		m_Startup = true;
	}

	// ステートを初期化する
	public void ResetState(string stateName, string nextState) {
		m_StateNext = nextState;
		m_State.Reset(stateName);
	}

	// ステートを初期化する
	public void ResetState(string stateName) {
		m_StateNext = string.Empty;
		m_State.Reset(stateName);
	}

	// ステートの変更を要求する
	public void RequestState(string stateName, string nextState) {
		m_StateNext = nextState;
		m_State.RequestState(stateName);
	}

	// ステートの変更を要求する
	public void RequestState(string stateName) {
		m_StateNext = string.Empty;
		m_State.RequestState(stateName);
	}

	/// <summary>
	/// 起動完了しているかどうかを取得します.
	/// </summary>
	public bool IsStartup () {
		return	m_Startup;
	}

	/// <summary>
	/// アイドル状態かを調べます.
	/// </summary>
	public	bool	IsIdle()				{ if( m_State.EqualState("idle")		)	return	true; return false; }

	/// <summary>
	/// ロード状態かを調べます.
	/// </summary>
	public	bool	IsLoading()				{ if( m_State.EqualStateAndReq("load")	||
												  m_State.EqualStateAndReq("loaded")||
												  m_State.EqualStateAndReq("loadPost"))	return	true; return false; }

	/// <summary>
	/// シーン切り変え中かを調べます.
	/// </summary>
	public	bool	IsSceneChange()			{ if( m_State.EqualStateAndReq("changer"))	return	true; return false; }

	///////////////////////////////////////////////////////////////////////////
	// ステート変更時
	protected virtual void StateChange(sysStateMachine state)	{
	}

	///////////////////////////////////////////////////////////////////////////
	// 状態：アイドル
	protected virtual void StateIdle_Begin(sysStateMachine state)	{}
	protected virtual void StateIdle(sysStateMachine state)		{
	}
	protected virtual void StateIdle_End(sysStateMachine state)	{}

	///////////////////////////////////////////////////////////////////////////
	// 状態：ロード
	protected virtual void StateLoad_Begin(sysStateMachine state)	{}
	protected virtual void StateLoad(sysStateMachine state)		{
		RequestState("loaded");
	}
	protected virtual void StateLoad_End(sysStateMachine state)	{}

	///////////////////////////////////////////////////////////////////////////
	// 状態：ロード完了
	protected virtual void StateLoaded_Begin(sysStateMachine state)	{}
	protected virtual void StateLoaded(sysStateMachine state)			{
		// ロード完了後状態に遷移
		RequestState("loadPost");
	}
	protected virtual void StateLoaded_End(sysStateMachine state)	{}

	///////////////////////////////////////////////////////////////////////////
	// 状態：ロード完了後
	protected virtual void StateLoadPost_Begin(sysStateMachine state)	{}
	protected virtual void StateLoadPost(sysStateMachine state)		{
		// セットアップ状態に遷移
		RequestState("setup");
	}
	protected virtual void StateLoadPost_End(sysStateMachine state)	{}

	///////////////////////////////////////////////////////////////////////////
	// 状態：初期化
	protected virtual void StateSetup_Begin(sysStateMachine state)	{}
	protected virtual void StateSetup(sysStateMachine state)		{
		RequestState("idle");
	}
	protected virtual void StateSetup_End(sysStateMachine state)	{}

	///////////////////////////////////////////////////////////////////////////
	// シーン切り替え用各処理
	protected virtual void SceneChanger()
	{
		if (m_SceneChange == -1) {
			return;
		}

		switch (m_SceneChange) {

			// Step 0 runs once and then moves to 100, so later frames go to StateSceneChanger.
			case	0:
				StateSceneChanger_Begin ();
				m_SceneChange = 100;
				break;
			default:
				StateSceneChanger();
				break;
		}
	}

	protected virtual void StateSceneChanger_Begin()
	{
		// An empty target is only logged; the change still goes on with it.
		if (m_NextScene == string.Empty) {
			Debug.LogError("次のシーン名が設定されていません");
		}

		// View controller events are paused from here; nothing in this class unpauses them.
		m_ViewController.eventPause = true;
	}

	protected virtual void StateSceneChanger()
	{
		switch (m_SceneChange) {
			case 	100:
				// The step moves to 101 before the coroutine starts, so the next frame does not
				// start it again.
				m_SceneChange = 101;
				StartCoroutine(SceneChange(m_NextScene, delegate() {
					m_SceneChange = 110;
				}));
				break;
			case	101:
				Debug.Log("scene change waiting ....");
				break;
			case	110:
				// 200 is short-lived: StateSceneChanger_End below sets the step back to -1 right
				// after the scene manager call.
				m_SceneChange = 200;

				if (m_ResetScene) {
					m_SceneManager.ResetScene(m_NextScene, m_NextSceneSame);
				} else {
					m_SceneManager.PushScene(m_NextScene, m_NextSceneSame);
				}

				StateSceneChanger_End();
				break;
		}
	}
	protected virtual void StateSceneChanger_End()
	{
		// Returns all change fields to their idle values so that IsChangeScene reports false
		// again.
		m_ResetScene = false;
		m_NextSceneSame = false;
		m_NextScene = string.Empty;
		m_SceneChange = -1;
	}
}

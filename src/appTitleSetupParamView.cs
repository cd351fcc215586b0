using System.Collections;

/// <summary>
/// マスタデータセットアップ
/// </summary>
public class appTitleSetupParamView : sysViewBase
{
	//========================================================================================
	// 定数宣言
	//----------------------------------------------------------------------------------------
	/// <summary>
	/// タッチイベント用定数
	/// </summary>
	private enum TouchEvent
	{
		END = 0,
		MAX
	}

	//========================================================================================
	// メンバ変数宣言
	//----------------------------------------------------------------------------------------
	private bool m_Loaded = false;

	/// <summary>
	///	コンストラクタ
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public appTitleSetupParamView(string id)
	: base( id ){
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="controller">view を管理している view controller.</param>
	/// <returns></returns>
	public override void Initialize( sysViewController controller ){
		base.Initialize( controller );

		SetupUITouchEvent();
	}

	/// <summary>
	/// 開放
	/// </summary>
	/// <returns></returns>
	public override void Release(){
		base.Release();
	}
	
	////========================================================================================
	//// ファンクション
	////----------------------------------------------------------------------------------------
	
	/// <summary>
	/// UIのタップイベントをセットアップ
	/// </summary>
	private void SetupUITouchEvent(){
		// A single END event. Its handler pops this view so the root flow moves on.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)TouchEvent.END,						TouchEvent.END,				OnTouchLoadEnd );
	}

	private bool OnTouchLoadEnd( sysEventController.Message msg ){
		viewController.Pop();
		return false;
	}
	/// <summary>
	/// Loading の開始処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
	}
	
	/// <summary>
	/// Loading の終了処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateLoad_End( sysStateMachine state ){
	}
	
	/// <summary>
	/// Open State の開始時処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateOpen_Begin( sysStateMachine state )
	{
	}
	
	/// <summary>
	/// Open State のアップデート
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateOpen_Main( sysStateMachine state ){
		// Open does nothing of its own and goes straight to main.
		state.RequestState( "main" );
		
	}
	
	/// <summary>
	/// Open State の終了処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateOpen_End( sysStateMachine state ){
		// スーパークラスの処理を呼び出す
		base.StateOpen_End(state);
	}

	/// <summary>
	/// Close State の開始時処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateClose_Begin( sysStateMachine state ){
	}

	/// <summary>
	///Close State のアップデート
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateClose_Main( sysStateMachine state ){
		// Close goes straight to idle.
		state.RequestState( "idle" );
		
	}
		
	/// <summary>
	/// Close State の終了処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateClose_End( sysStateMachine state ){
		m_CloseEnd = true;
	}

	////========================================================================================
	//// ステートマシーンコールバック
	////----------------------------------------------------------------------------------------
	/// <summary>
	/// Load関数
	/// </summary>
	protected System.Collections.IEnumerator Load(){
		// Coroutines run on the current scene, not on this view.
		sysScene scene = sysSceneManager.instance.current;	
		
		// Each master table is initialized and loaded only when not yet valid, so re-entering the
		// title keeps tables that are already loaded.
		if( !appMessageParam.isValid ) {
			appMessageParam.Initialize();
			scene.StartCoroutine( appMessageParam.Load() );
		}
		
		if( !appPlayerParam.isValid ) {
			appPlayerParam.Initialize();
			scene.StartCoroutine( appPlayerParam.Load() );
		}
		
		if( !appRarityParam.isValid ) {
			appRarityParam.Initialize();
			scene.StartCoroutine( appRarityParam.Load() );
		}

		if( !appProductParam.isValid ) {
			appProductParam.Initialize();
			scene.StartCoroutine( appProductParam.Load() );
		}

		if( !appStageParam.isValid ) {
			appStageParam.Initialize();
			scene.StartCoroutine( appStageParam.Load() );
		}

		if( !appCharaParam.isValid ) {
			appCharaParam.Initialize();
			scene.StartCoroutine( appCharaParam.Load() );
		}

		if( !appItemParam.isValid ) {
			appItemParam.Initialize();
			scene.StartCoroutine( appItemParam.Load() );
		}

		// Tips use their own download variants of the valid and loaded flags.
		if( !appTipsParam.isValidDownload ) {
			appTipsParam.InitializeDownload();
			scene.StartCoroutine( appTipsParam.Load() );
		}

		if( !appCollectionParam.isValid ) {
			appCollectionParam.Initialize();
			scene.StartCoroutine( appCollectionParam.Load() );
		}

		// 全部の読み込みが終わるまで待つ
		bool	loaded = false;
		// Checks every flag again each pass and yields one frame per pass. It always yields at
		// least once, even when everything is already loaded.
		do {
			loaded = true;
			
			if( !appMessageParam.isLoaded ) {
				loaded = false;
			}
			
			if( !appPlayerParam.isLoaded ) {
				loaded = false;
			}
			
			if( !appRarityParam.isLoaded ) {
				loaded = false;
			}

			if( !appProductParam.isLoaded ) {
				loaded = false;
			}

			if( !appStageParam.isLoaded ) {
				loaded = false;
			}

			if( !appCharaParam.isLoaded ) {
				loaded = false;
			}

			if( !appItemParam.isLoaded ) {
				loaded = false;
			}

			if( !appTipsParam.isDownloadLoaded ) {
				loaded = false;
			}

			if( !appCollectionParam.isLoaded ) {
				loaded = false;
			}

			yield return null;
		} while( loaded == false );
		
		// Signals StateMain_Main that the END event may be sent.
		m_Loaded = true;
	}


	/// <summary>
	/// StateMain の開始処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateMain_Begin( sysStateMachine state ){
		// スーパークラスの処理を呼び出す
		base.StateMain_Begin(state);
		// Cleared before the coroutine starts, so a repeated main begin waits for a fresh load.
		m_Loaded = false;
		sysScene scene = sysSceneManager.instance.current;
		scene.StartCoroutine( Load() );
	}
	
	/// <summary>
	/// StateMain のアップデート
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateMain_Main( sysStateMachine state ){
		// スーパークラスの処理を呼び出す
		base.StateMain_Main(state);

		// ロードが終わるまで待つ
		if( m_Loaded == false ){
			// Keeps the view on screen until every awaited table is loaded.
			return;
		}
		// Sent every update once loading is done. The END handler pops this view.
		touchEvent.Send(TouchEvent.END);

	}

	

	/// <summary>
	/// StateMain の終了処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateMain_End( sysStateMachine state ){
		// スーパークラスの処理を呼び出す
		base.StateMain_End(state);
	}
	/// <summary>
	/// 詳細情報ダウンロード
	/// </summary>
	/// <returns></returns>
	protected void StateMain_ParamLoad(){
		touchEvent.Send(TouchEvent.END);
	}

}

/*
 * Runs the title-screen startup sequence as a phase machine. Each main-state update dispatches on
 * m_Phase to a StateMain_ step, which usually sends a touch event; that event's handler advances
 * m_Phase with SetPhase and pushes a child view onto viewController. The steps run from an opening
 * movie or maintenance screen through contract, version check, login, an optional session,
 * download, master and user data setup, purchase and tutorial checks, quest resume and
 * information. The sequence ends by pushing the home or title scene. SetPhase also zeroes
 * m_State.proc and m_State.time, which the multi-step phases (Resume, CheckNextDay, ToHome) use as
 * their own sub-step counter. Shared data lives in static helpers such as appPlayerPrefs,
 * appTipsManager and appNetwork, so the phase order decides what data exists when each step reads
 * it.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class appTitleRootView : sysViewBase
{
	//========================================================================================
	// 定数宣言
	//----------------------------------------------------------------------------------------
	private enum Phase
	{
		/// <summary>
		/// Phases are only linked to touch events through the switch in StateMain_Main, not by
		/// value. CheckNextDay and End have no touch event of their own, and End has no case there,
		/// so an update in End does nothing.
		/// </summary>
		Movie = 0,
		ChangeDay,
		Contract,
		Title,
		CheckVersion,
		Login,
		BELDARIXSession,
		Download,
		SetupParam,
		GetUserParam,
		CheckPurchase,
		CheckTutorial,
		Resume,
		Information,
		CheckNextDay,
		ToHome,
		End,
		Maintenance
	}
	/// <summary>
	/// MAX must stay last because its value, 17 with the current members, sizes the touch event
	/// table in Initialize; a new event added after MAX would fall outside the table.
	/// </summary>
	private enum TouchEvent
	{
		MOVIE = 0,
		CHANGE_DAY,
		CONTRACT,
		TITLE,
		CHECKVERSION,
		LOGIN,
		BELDARIX_SESSION,
		DOWNLOAD,
		SETUPPARAM,
		GETUSERPARAM,
		CHECKPURCHASE,
		CHECKTUTORIAL,
		RESUME,
		INFORMATION,
		TOHOME,
		TOTITLE,
		MAINTENANCE,
		MAX
	}

	//========================================================================================
	// メンバ変数宣言
	//----------------------------------------------------------------------------------------
	Phase		m_Phase = Phase.Movie;

	/// <summary>
	///	コンストラクタ
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public appTitleRootView(string id)
	: base( id ){
		// This only gives m_Phase a starting value; StateMain_Begin chooses the real first phase
		// again through DecideStartProc.
		SetPhase( Phase.Movie );
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="controller">view を管理している view controller.</param>
	/// <returns></returns>
	public override void Initialize( sysViewController controller ){
		base.Initialize( controller );

		// The table holds MAX slots (17), one for each handler registered below; each handler maps
		// one event to one OnTouch method.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0,	TouchEvent.MOVIE,				OnTouchMovie );
		touchEvent.SetProcess(0,	TouchEvent.CHANGE_DAY,			OnTouchChangeDay );
		touchEvent.SetProcess(0,	TouchEvent.CONTRACT,            OnTouchContract );
		touchEvent.SetProcess(0,	TouchEvent.TITLE,               OnTouchTitle    );
		touchEvent.SetProcess(0,	TouchEvent.CHECKVERSION,		OnTouchCheckVersion );
		touchEvent.SetProcess(0,	TouchEvent.LOGIN,				OnTouchLogin );
		touchEvent.SetProcess(0,	TouchEvent.BELDARIX_SESSION, 		OnTouchBeldaRixSession);
		touchEvent.SetProcess(0,	TouchEvent.DOWNLOAD,			OnTouchDownload );
		touchEvent.SetProcess(0,	TouchEvent.SETUPPARAM,			OnTouchSetupParam );
		touchEvent.SetProcess(0,	TouchEvent.GETUSERPARAM,		OnTouchGetUserParam );
		touchEvent.SetProcess(0,	TouchEvent.CHECKPURCHASE,		OnTouchCheckPurchase );
		touchEvent.SetProcess(0,	TouchEvent.CHECKTUTORIAL,		OnTouchCheckTutorial );
		touchEvent.SetProcess(0,	TouchEvent.RESUME,				OnTouchResume );
		touchEvent.SetProcess(0,	TouchEvent.INFORMATION,			OnTouchInformation );
		touchEvent.SetProcess(0,	TouchEvent.TOHOME,				OnTouchToHome );
		touchEvent.SetProcess(0,	TouchEvent.TOTITLE,				OnTouchToTitle );
		touchEvent.SetProcess(0,	TouchEvent.MAINTENANCE,			OnTouchMaintenance );
	}

	/// <summary>
	/// 開放
	/// </summary>
	/// <returns></returns>
	public override void Release(){
		base.Release();
	}

	/// <summary>
	/// アクティブ化
	/// </summary>
	/// <returns></returns>
	public override void OnActiveEnable() {
		base.OnActiveEnable();
	}

	////========================================================================================
	//// ファンクション
	////----------------------------------------------------------------------------------------

	/// <summary>
	/// メンテナンス表示への移行
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool OnTouchMaintenance( sysEventController.Message msg ){
		// Closes any open tips window, pops the current top view and shows the maintenance view in
		// its place. m_Phase is not changed here.
		appTipsManager.CloseDeactivate();
		viewController.Pop();
		viewController.Push( "maintenance", new appTitleMaintenanceView("maintenance") );
		return false;
	}

	/// <summary>
	/// ムービーシーン
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchMovie( sysEventController.Message msg ){
		// 新規かコンティニュー化は、ここで判定する

		if( appPlayerPrefs.IsValidUuid() )
		{
			// Compares the contract version from the common constants with the last contract id
			// the player accepted. For example, a constant of 3 and a stored 3 lead to the new-day
			// check, while a stored 2 sends the player to the Contract phase.
			int param1 = appCommonParam.GetConstInt( appCommonParam.Category.SYSTEM,appCommonParam.CONTRACT_VER );
			int param2 = appPlayerPrefs.GetLastContractId();
			if( param1 == param2 ){
				if( appPlayerPrefs.IsPassNewDay() ){
					// 日付切り替え
					SetPhase( Phase.ChangeDay );
					// Returns before the movie push, so when a new day has passed the movie is not
					// shown; the ChangeDay phase pushes the next-day view instead.
					return false;
				}
				SetPhase( Phase.Title );
			}else{
				// 契約更新
				SetPhase( Phase.Contract );
			}
		}else{
			// 初回
			// 契約更新
			SetPhase( Phase.Contract );
		}


		// Reached for the Title and Contract branches, including the first launch without a valid
		// UUID. The phase was already set above, so the step after the movie is decided before the
		// movie view opens.
		viewController.Push( "movie", new appTitleMovieView("movie") );
		return false;
	}

	/// <summary>
	/// After the next-day view, the sequence goes straight to CheckVersion and skips the Contract
	/// and Title phases.
	/// </summary>
	private bool OnTouchChangeDay( sysEventController.Message msg ){
		// 日付切り替わり
		SetPhase( Phase.CheckVersion );

		viewController.Push( "nextDay", new appChangeNextDayView( "nextDay") );

		return false;
	}

	/// <summary>
	/// The contract view is followed by the title view, so a new or re-contracting player sees both
	/// before the version check.
	/// </summary>
	private bool	OnTouchContract( sysEventController.Message msg )
	{
		// 新規時
		// 契約更新
		SetPhase( Phase.Title );

		viewController.Push( "constract", new appTitleConstractView("constract") );
		return false;
	}

	private bool	OnTouchTitle( sysEventController.Message msg )
	{
		SetPhase( Phase.CheckVersion );

		viewController.Push( "titleMain", new appTitleMainView("titleMain") );
		return false;
	}

	/// <summary>
	/// バージョンのチェック
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchCheckVersion( sysEventController.Message msg ){
		SetPhase( Phase.Login );

		viewController.Push( "checkVersion", new appTitleCheckVersionView( "checkVersion") );
		if( appUIRootContainer.instance != null )
		{
			// Looks for a child named "Black" under the 2D anchor and deactivates it. The
			// container instance and the child are both null-checked, so a missing UI root or
			// child skips this step.
			GameObject lodaing = GameObjectUtil.FindChild( appUIRootContainer.Anchor2D.gameObject,"Black" );
			if( lodaing != null ){
				lodaing.SetActive( false );
			}

		}
		return false;
	}

	/// <summary>
	/// ログイン
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchLogin( sysEventController.Message msg ){
		// The next phase only sends the session event when a session is present; otherwise
		// StateMain_BELDARIXSession jumps to Download.
		SetPhase( Phase.BELDARIXSession );

		viewController.Push( "login", new appTitleLoginView( "login" ) );
		return false;
	}

	/// <summary>
	/// セッションの確立
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchBeldaRixSession( sysEventController.Message msg ){
		SetPhase( Phase.Download );

		viewController.Push( "session", new appBELDARIXSessionView( "session" ) );
		return false;
	}

	/// <summary>
	/// ダウンロード(仮)
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchDownload( sysEventController.Message msg ){
		SetPhase( Phase.SetupParam );

		viewController.Push( "download", new	appTitleDownloadView( "download" ) );

		return false;
	}

	/// <summary>
	/// マスターの読み込み
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchSetupParam( sysEventController.Message msg ){
		// The setupparam view loads the master tables and pops itself when they are all loaded.
		SetPhase( Phase.GetUserParam );

		viewController.Push( "setupparam", new	appTitleSetupParamView("setupparam") );

		return false;
	}

	/// <summary>
	/// ユーザーデータ取得
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchGetUserParam( sysEventController.Message msg ){

		// ここで非プレイアブルアセットをたんまりDLする手はず
		if( appPlayerPrefs.GetSafeMode() == false )
		{
			// Background loads are queued only outside safe mode. They cover texture atlases, one
			// built-in atlas, asset bundles, data tables and text packs, where each pack name is
			// given the list of files to read from it.
			appAsset.loader.BgLoad ( "textures/atlas_infoimage" );
			appAsset.loader.BgLoad ( "textures/atlas_information" );
			appAsset.loader.BgLoad ( "textures/atlas_home" );
			appAsset.loader.BgLoad ( "textures/atlas_charactericondivision" );

			appAsset.loader.BgLoadBuiltin ( "atlas/texture/atlas_item.png" );

			appAsset.loader.BgLoadAssetBundle ( "shader" );
			appAsset.loader.BgLoadAssetBundle ( "se_all" );
			appAsset.loader.BgLoadAssetBundle ( "voice_all" );

			appAsset.loader.BgLoad ( "exp_tbl" );
			appAsset.loader.BgLoad ( "abilities" );
			appAsset.loader.BgLoad ( "bomb_effects" );
			appAsset.loader.BgLoad ( "gimmicks" );
			appAsset.loader.BgLoad ( "achievements" );

			appAsset.loader.BgLoadPack ( "pack_settings" , new string[] { "chara_settings.txt", "gimmick_settings.txt", "weather_settings.txt" } );
			appAsset.loader.BgLoadPack ( "pack_bosssettings" , new string[] { "boss_settings.txt" } );

			appAsset.loader.BgLoadPack ( "pack_tips" , new string[] { "tips.txt" } );


		}

		// A nonzero purchase age limit adds the CheckPurchase phase before CheckTutorial. For
		// example, 0 goes directly to CheckTutorial, while any other value shows the purchase
		// check first.
		if( appPlayerPrefs.GetMoneyLimitAge() != 0 )
		{
			// 購入制限年齢が設定されている場合、購入制限年齢チェック画面へ
			SetPhase( Phase.CheckPurchase );
		}
		else
		{
			// そうでない場合、チュートリアルチェック画面へ
			SetPhase( Phase.CheckTutorial );
		}
		viewController.Push( "getparam", new	appTitleGetUserParamView("getparam") );

		return false;
	}

	/// <summary>
	/// 購入制限年齢のチェック
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchCheckPurchase( sysEventController.Message msg ){
		SetPhase( Phase.CheckTutorial );

		viewController.Push( "checkpurchase", new appTitleCheckPurchaseView("checkpurchase") );

		return false;
	}

	/// <summary>
	/// チュートリアルのチェック
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchCheckTutorial( sysEventController.Message msg ){
		// Queues a background load of the asset for each character in the current deck. Null deck,
		// list, entry, param, root or asset, or a character not found, just skips that entry.
		appPlayerPrefs.UserDeckParam deck = appPlayerPrefs.CurrentDeck;
		if( deck != null )
		{	
			if( deck.list != null )
			{
				appNetworkElement.DataChara data = new	appNetworkElement.DataChara();
				for( int i = 0 ; i < deck.list.Length ; i++ )
				{
					if( deck.list[i] != null )
					{
						if( appPlayerPrefs.TryGetCharaData( deck.list[i].id, out data ))
						{
							// チュートリアルではパッケージをダウンロード済みして
							// アセットをロードしておく
							if( data.param != null )
							{
								if( data.param.root != null )
								{
									appObjectData.AssetBase asset = data.param.root.GetAsset();
									if( asset != null )
									{
										appAsset.loader.BgLoad( asset.GetFileName() );
									}
								}
							}
						}
					}
				}

			}
		}
		// The tutorial-skip view is pushed only in the tutorial. Unlike the other handlers, the
		// phase is set after the push, and Resume follows in both cases.
		if( appPlayerPrefs.IsTutorial() ){
			// チュートリアル
			viewController.Push( "tutorialskip", new appTitleTutorialSkipView("tutorialskip") );
		}

		SetPhase( Phase.Resume );

		return false;
	}

	/// <summary>
	/// レジュームのチェック
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchResume( sysEventController.Message msg ){
		// Closes the tips window opened during loading before the resume window appears.
		appTipsManager.CloseDeactivate();
		SetPhase( Phase.Information );

		viewController.Push( "titleResume", new appTitleWindowView( "titleResume", appTitleWindowView.WINDOW_TYPE.RESUME ) );

		return false;
	}

	/// <summary>
	/// インフォメーションの表示
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchInformation( sysEventController.Message msg ){
		appTipsManager.CloseDeactivate();
		SetPhase( Phase.CheckNextDay );

		// The layer id is read before Push runs, so the info view receives the id of the layer
		// that was on top before it.
		viewController.Push( "info" , new appInfomationView( "info" ,viewController.GetCurrentLayer().GetId() ) );

		return false;
	}

	/// <summary>
	///	ホームへ
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchToHome( sysEventController.Message msg )
	{
		// 友達招待再開判定
		if( appPlayerPrefs.isInvitePhaseReset )
		{
			// The invite phase is reset only when its flag is set.
			appPlayerPrefs.ResetInvitePhasePostTutorial();
		}
		SetPhase( Phase.End );
		// bgmContinue is set before the scene push so that it is in place when the home scene is
		// requested. Phase End has no case in StateMain_Main, so this view does nothing more after
		// this point.
		sysSceneManager.instance.current.bgmContinue = true;
		sysSceneManager.instance.current.PushScene( "home" );
		return false;

	}

	/// <summary>
	///	タイトルへ
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	private bool	OnTouchToTitle( sysEventController.Message msg )
	{
		SetPhase( Phase.End );
		sysSceneManager.instance.current.bgmContinue = true;
		// Used when the date changed during the title sequence: the title scene is pushed again
		// with a second argument of true.
		sysSceneManager.instance.current.PushScene( "title", true );

		return false;

	}

	/// <summary>
	///	フェイズ切り替え
	/// </summary>
	/// <param name="phase"></param>
	/// <returns></returns>
	private void SetPhase( Phase phase ){
		// Resume, CheckNextDay and ToHome start at case 0 only because their counter is zeroed
		// here. Without this, a phase entered with a leftover proc of 10 would skip its request or
		// setup step.
		m_State.proc = 0;
		m_State.time = 0.0f;
		m_Phase = phase;
	}

	/// <summary>
	/// 親ステートの更新
	/// </summary>
	/// <param name="state"></param>
	/// <returns></returns>
	protected override void StateChange( sysStateMachine state ){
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
		// スーパークラスの処理を呼び出す
		base.StateOpen_Main(state);
	}
	
	/// <summary>
	/// Open State の終了処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateOpen_End( sysStateMachine state ){
		m_OpenEnd = true;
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
		// スーパークラスの処理を呼び出す
		base.StateClose_Main(state);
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
	/// StateMain の開始処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateMain_Begin( sysStateMachine state ){
		// スーパークラスの処理を呼び出す
		base.StateMain_Begin(state);

		// Runs after the base begin, so an earlier maintenance notice takes priority over the
		// movie each time the main state starts.
		DecideStartProc();
	}

	/// <summary>
	/// 開始フェイズの決定
	/// </summary>
	private void DecideStartProc(){
		// この時点でメンテナンスが来ていたら、メンテナンス表示から行う
		if( appPlayerPrefs.isMaintenance ){
			SetPhase( Phase.Maintenance );
		}
		else{
			SetPhase( Phase.Movie );
		}
	}

	/// <summary>
	/// StateMain のアップデート
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateMain_Main( sysStateMachine state ){
		// Called on every main-state update; the phases with a single step resend their event on
		// each update while their phase stays current.
		switch( m_Phase )
		{
		case Phase.Maintenance:
			StateMain_Maintenance();
			break;
		case Phase.Movie:
			StateMain_Movie();
			break;
		case Phase.ChangeDay:
			StateMain_ChangeDay();
			break;
		case Phase.Contract:
			StateMain_Constract();
			break;
		case Phase.Title:
			StateMain_Title();
			break;
		case Phase.CheckVersion:
			StateMain_CheckVersion();
			break;
		case Phase.Login:
			StateMain_Login();
			break;
		case Phase.BELDARIXSession:
			StateMain_BELDARIXSession();
			break;
		case Phase.Download:
			StateMain_Download();
			break;
		case Phase.SetupParam:
			StateMain_SetupParam();
			break;
		case Phase.GetUserParam:
			StateMain_GetUserParam();
			break;
		case Phase.CheckPurchase:
			StateMain_GetCheckPurchase();
			break;
		case Phase.CheckTutorial:
			StateMain_GetCheckTutorial();
			break;
		case Phase.Resume:
			StateMain_Resume();
			break;
		case Phase.Information:
			StateMain_Information();
			break;
		case Phase.CheckNextDay:
			StateMain_CheckNextDay();
			break;

		case Phase.ToHome:
			StateMain_ToHome();
			break;

		}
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
	/// メンテナンス
	/// </summary>
	/// <returns></returns>
	protected void StateMain_Maintenance(){
		touchEvent.Send( TouchEvent.MAINTENANCE );
	}

	/// <summary>
	/// ムービー
	/// </summary>
	/// <returns></returns>
	protected void StateMain_Movie(){
		touchEvent.Send( TouchEvent.MOVIE );
	}

	/// <summary>
	/// 日付切替
	/// </summary>
	/// <returns></returns>
	protected void StateMain_ChangeDay(){
		touchEvent.Send( TouchEvent.CHANGE_DAY );
	}

	/// <summary>
	/// 契約
	/// </summary>
	/// <returns></returns>
	protected void StateMain_Constract(){
		touchEvent.Send( TouchEvent.CONTRACT );
	}

	/// <summary>
	/// タイトル
	/// </summary>
	/// <returns></returns>
	protected void StateMain_Title(){
		touchEvent.Send( TouchEvent.TITLE );
	}

	/// <summary>
	/// バージョンチェック
	/// </summary>
	/// <returns></returns>
	protected void StateMain_CheckVersion(){
		touchEvent.Send( TouchEvent.CHECKVERSION );
	}

	/// <summary>
	/// ログイン
	/// </summary>
	/// <returns></returns>
	protected void StateMain_Login(){
		touchEvent.Send( TouchEvent.LOGIN );
	}

	/// <summary>
	/// セッション
	/// </summary>
	/// <returns></returns>
	protected void StateMain_BELDARIXSession(){
		// Without a session, the phase moves to Download with no session view, and the next update
		// sends the download event.
		if( appBELDARIXSession.HaveBELDARIXAppSession() ){
			touchEvent.Send( TouchEvent.BELDARIX_SESSION );
		}else{
			SetPhase( Phase.Download );
		}
	}

	/// <summary>
	/// 初回時 をダウンロード
	/// </summary>
	/// <returns></returns>
	protected void StateMain_Download(){
		touchEvent.Send( TouchEvent.DOWNLOAD );
	}

	/// <summary>
	/// 初回むマスタ読み込み
	/// </summary>
	/// <returns></returns>
	protected void StateMain_SetupParam(){
		// Waits while a tips window is still open; each update does nothing until there is no
		// manager or its window is closed. The download tips window is then opened and the event
		// is sent once, because the handler changes the phase.
		if( appTipsManager.HasInstance() == false || appTipsManager.Instance.IsClosed ) {
			appTipsManager.ActivateRequestParam requestParam = new appTipsManager.ActivateRequestParam();
			requestParam.ActiveButtonNext = true;
			requestParam.ActiveButtonPrev = true;
			requestParam.IsRandom = true;
			appTipsManager.CreateAndActive( appTipsParam.DispType.ADD_DOWNLOAD ,appTipsManager.TipsWindowType.BIG_WINDOW,requestParam);

			touchEvent.Send( TouchEvent.SETUPPARAM );
		}
	}
	



	/// <summary>
	/// ユーザーパラ読み込み
	/// </summary>
	/// <returns></returns>
	protected void StateMain_GetUserParam(){

		// Opens the tips window with no wait, unlike SetupParam, then sends the event whose
		// handler queues the background loads.
		appTipsManager.ActivateRequestParam requestParam = new appTipsManager.ActivateRequestParam();
		requestParam.ActiveButtonNext = true;
		requestParam.ActiveButtonPrev = true;
		requestParam.IsRandom = true;
		appTipsManager.CreateAndActive( appTipsParam.DispType.GAMEOVER ,appTipsManager.TipsWindowType.BIG_WINDOW,requestParam);

		touchEvent.Send( TouchEvent.GETUSERPARAM );
	}

	/// <summary>
	/// 購入制限を取得
	/// </summary>
	/// <returns></returns>
	protected void StateMain_GetCheckPurchase(){

		touchEvent.Send( TouchEvent.CHECKPURCHASE );
	}

	/// <summary>
	/// チュートリアルのチェック
	/// </summary>
	/// <returns></returns>
	protected void StateMain_GetCheckTutorial(){

		touchEvent.Send( TouchEvent.CHECKTUTORIAL );
	}

	/// <summary>
	/// レジューム読み込み
	/// </summary>
	/// <returns></returns>
	protected void StateMain_Resume(){
		// Step 0 queues the resume request and moves proc to 10. Step 10 falls to default and
		// waits, so the request is queued once. The phase advances through the success callback's
		// event or through the early returns to Information.
		switch (m_State.proc)
		{
		case 0:
		{
			// With no stored quest, or a quest id the server check rejects, there is nothing to
			// resume and the phase moves straight to Information.
			System.Collections.IDictionary quest = appPlayerPrefs.GetQuest();
			if( quest == null ){
				SetPhase( Phase.Information );
				break;
			}

			// レジュームしてワンモア
			long quest_id = MiniJSONUtil.GetSafeLong( quest , "quest_id" );
			if( appNetworkUtil.IsValidServerId( quest_id ) == false ){
				SetPhase( Phase.Information );
				break;
			}

			appNetElm_QuestResume.Request api_req = new appNetElm_QuestResume.Request();
			api_req.user_quest_id = quest_id;

			appNetElm_QuestResume api = new appNetElm_QuestResume( api_req );
			// The error-begin callback closes the tips window. The retry callback reopens the same
			// kind of tips window that GetUserParam showed, so the loading screen returns while
			// the request is retried.
			api.SetMaintenanceCountProc( appNetworkElement.MaintenanceCountProc.Update );
			api.OnErrBegin = () => {
				appTipsManager.CloseDeactivate();
			};
			// Only an INVALID_PARAMETER result clears the stored quest, so the next check finds no
			// quest; other errors keep it.
			api.OnError = ( appNetworkElement elm ) => {
				if( elm != null )
				{
					appNetworkElement.ResponseCommon common = elm.GetResponse<appNetworkElement.ResponseCommon>();
					if( common != null && common.resultStatus == appNetwork.ResultStatus.INVALID_PARAMETER )
					{
						appPlayerPrefs.ClearQuest();
					}
				}
			};
			api.AtRetry = () => {
				appTipsManager.ActivateRequestParam requestParam = new appTipsManager.ActivateRequestParam();
				requestParam.ActiveButtonNext = true;
				requestParam.ActiveButtonPrev = true;
				requestParam.IsRandom = true;
				appTipsManager.CreateAndActive( appTipsParam.DispType.GAMEOVER ,appTipsManager.TipsWindowType.BIG_WINDOW,requestParam);
			};
			api.OnSuccess = ( appNetworkElement elm ) => {
				// The response is read from the captured api, not from elm. A null response does
				// not send RESUME, so the phase then stays in Resume at step 10.
				appNetElm_QuestResume.Response response = api.GetResponse<appNetElm_QuestResume.Response>();
				if( response != null ){
					// レジュームデータを溜めて
					appPlayerPrefs.resumeData = response.resume;
					touchEvent.Send( TouchEvent.RESUME );
				}
			};

			appNetwork.instance.RequestAdd( api );
			// Any value that has no case of its own would do here; 10 only keeps step 0 from
			// running again.
			m_State.proc = 10;
			break;
		}
		default:
			break;
		}
	}

	/// <summary>
	/// インフォメーション読み込み
	/// </summary>
	/// <returns></returns>
	protected void StateMain_Information(){
		touchEvent.Send( TouchEvent.INFORMATION );
	}

	/// <summary>
	/// 日付チェック
	/// </summary>
	/// <returns></returns>
	protected void StateMain_CheckNextDay(){
		// Step 0 checks the clock and the day. If either needs attention, it queues a time-adjust
		// request and waits at step 5, which falls to default, until the connection-end callback
		// sets step 10. Step 10 decides between the title reload and home.
		switch( m_State.proc ){
		case 0:{
			// タイトルに戻ってきたり、アプリケーションを放置した際にクリテイカルすることがある
			// 関係ありそうな所に判定を入れて、日付が変わった、または歯車が変わってきている場合は
			// 日付切り替えから行わせる
			if(  appNetworkUtil.CheckAbsoluteTimeAndClientTime()  || appPlayerPrefs.IsPassNewDay() ){
				// 時刻合わせが行われていない場合その場に、
				// 通信だけ実行しておく
				appNetElm_AdjustTime req = new appNetElm_AdjustTime();
				// This callback is the only route from step 5 to step 10, and it also closes the
				// connecting icon started below.
				req.OnCnctEnd = () => {
					m_State.proc = 10;
					appUIUtil.CloseConnectingIcon();
				};
				m_State.proc = 5;
				appNetwork.instance.RequestAdd(req);
				// The icon is started after the request is queued and stays open until OnCnctEnd
				// closes it.
				appUIUtil.StartConnectingIcon();
			}else{
				// 成功を即答
				state.proc = 10;
			}
			break;}

		// The day is checked again after the time adjustment. A passed day reloads the title scene
		// through TOTITLE so that the date change runs from the start; otherwise ToHome is entered
		// with proc reset to 0.
		case 10:{
			// 日付切り替え
			if(  appPlayerPrefs.IsPassNewDay() ){
				// 日付切り替え
				// おリロード発動するってわけ
				touchEvent.Send( TouchEvent.TOTITLE );
			}else{
				SetPhase( Phase.ToHome );
			}
			break;}

		default:
			break;
		}
	}

	/// <summary>
	/// ホームへ
	/// </summary>
	/// <returns></returns>
	protected void StateMain_ToHome(){
		// Step 0 opens the tips window, step 10 sends TOHOME, and step 100 has no case, so the
		// home event is sent once even if updates continue.
		switch( m_State.proc ){
		case 0:
		{
			// ここでゲームオーバーＴｉｐｓを表示しておきましょう
			appTipsManager.ActivateRequestParam requestParam = new appTipsManager.ActivateRequestParam();
			requestParam.ActiveButtonNext = true;
			requestParam.ActiveButtonPrev = true;
			requestParam.IsRandom = true;
			appTipsManager.CreateAndActive( appTipsParam.DispType.GAMEOVER ,appTipsManager.TipsWindowType.BIG_WINDOW,requestParam);
			m_State.proc = 10;
			break;
		}
		case 10:
			touchEvent.Send( TouchEvent.TOHOME );
			m_State.proc = 100;
			break;
		}
	}


	
}

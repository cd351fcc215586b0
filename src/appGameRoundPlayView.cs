/*
 * Shows the pause, continue-choice and retire-confirmation windows during repeated-round play, all
 * taken from one loaded prefab. To change windows, the code stores a WindowType in
 * m_WindowTypeReq. UpdateWindow, run by StateOpen_Main or the "changer" state, closes the active
 * window and waits until it has closed. It then activates and fills the new window and clears the
 * request. Each window's opened event moves the state machine to its pause, continue or retire
 * state, which turns input on. Button taps reach the OnTouch handlers with an EventProc code, and
 * these either request another window or pop this view and set the player's state and round
 * result.
 */
using UnityEngine;

public class appGameRoundPlayView : appUIWindowViewBase
{
	//=========================================================================
	// ■　定義
	//=========================================================================

	// イベント処理
	private enum EventProc : int
	{
		/// <summary>
		/// Values are implicit ints sent as "proc" by button bindings and timeout sends, then cast
		/// back in the OnTouch handlers, so the order of entries must stay fixed.
		/// </summary>
		PAUSE_RETIRE = 0,		// ポーズ:途中終了

		CONTINUE_USEORB,		// コンティニュー選択:ストーン更新
		CONTINUE_BONUS,			// コンティニュー選択:報酬あり
		CONTINUE_END,			// コンティニュー選択:終了する
		CONTINUE_RETIRE,		// コンティニュー選択:途中終了
		CONTINUE_RETIRE_BONUS,	// コンティニュー選択:途中終了(報酬あり)

		RETIRE_CANCEL,			// 途中終了確認:キャンセル
		RETIRE_OK,				// 途中終了確認:はい
	}

	// タッチイベント
	private enum TouchEvent : int
	{
		/// <summary>
		/// Each value is an event slot registered in Initialize; MAX sizes touchEvent, so any new
		/// event must come before it.
		/// </summary>
		CLOSE = 0,

		PAUSE = 1,
		CONTINUE = 2,
		RETIRE = 3,
			
		MAX,
	}
	
	// ウインドウの種類
	public enum WindowType
	{
		/// <summary>
		/// NONE in m_WindowTypeReq means no window change is pending; UpdateEvent forwards events
		/// only in that case.
		/// </summary>
		NONE = 0,
		
		PAUSE,    // ポーズ

		CONTINUE_USEORB,    // コンティニュー選択:ストーン更新
		CONTINUE_END,			// コンティニュー選択:終了のみ
		CONTINUE_ORB_EMPTY,		// コンティニュー選択:オーブ・完走ｓなし(戻るのみ)
		CONTINUE_NOORB_BONUS,	// コンティニュー選択:オーブなし(報酬あり)

		RETIRE_PAUSE,    // 途中終了確認
		RETIRE_CONTINUE, // 途中終了確認(コンティニュー画面から)
	}

	// 表示グループ
	private const int GROUP_RETIRE_PAUSE = 1;
	/// <summary>
	/// These group numbers overlap the continue groups' values, but they pick groups inside the
	/// "Retire" window, not the "Continue" window.
	/// </summary>
	private const int GROUP_RETIRE_NOCONT = 2;

	// 表示グループ
	private const int GROUP_CONTINUE_USEORB = 1;
	/// <summary>
	/// Passed to SetupWindow_Continue to choose which group of the "Continue" window is shown and
	/// which buttons are bound.
	/// </summary>
	private const int GROUP_CONTINUE_END = 2;
	private const int GROUP_CONTINUE_ORB_EMPTY = 3;
	private const int GROUP_CONTINUE_NOORB_BONUS = 4;
	
	// フェーズの種類
	private enum Phase
	{
		NONE = 0
	};

	//=========================================================================
	// ■　メンバー変数
	//=========================================================================

	// ウインドウ種類
	private WindowType m_WindowTypeReq;
	/// <summary>
	/// Set from m_WindowType on every swap, so RETIRE_CANCEL can go back to the window that opened
	/// the retire prompt.
	/// </summary>
	private WindowType m_WindowTypePrev;
	/// <summary>
	/// The window type now shown; StateContinue_Main reads it to pick the timeout action.
	/// </summary>
	private WindowType m_WindowType;
	
	// その他
	private NGUIWindowBase m_WindowClose = null;
	private Phase			m_Phase = Phase.NONE;
		
	/// <summary>
	/// Fields of the active window group merged with the background's fields; StateContinue_Main
	/// writes the "time" label through it.
	/// </summary>
	sysValueList m_ValueList;

	//=========================================================================
	// ■　メソッド定義
	//=========================================================================

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appGameRoundPlayView( string id, WindowType window ) : base( id )
	{
		// Only records the request; the window itself is built later when StateOpen_Main calls
		// UpdateWindow.
		SetWindow( window );
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// ステート登録
		m_State.AddState( "changer",
						  null,
		                  StateChanger,
		                  null );
		
		m_State.AddState( "pause",
		                  StatePause_Begin,
		                  StatePause_Main,
		                  StatePause_End );

		m_State.AddState( "continue",
		                  StateContinue_Begin,
		                  StateContinue_Main,
		                  StateContinue_End );
		
		m_State.AddState( "retire",
		                  StateRetire_Begin,
		                  StateRetire_Main,
		                  StateRetire_End );

		// タッチイベント
		touchEvent.Initialize( (int)TouchEvent.MAX );
		
		// All four handlers are registered in group 0 and keyed by TouchEvent slot.
		touchEvent.SetProcess( 0, TouchEvent.CLOSE, OnTouchClose );
		touchEvent.SetProcess( 0, TouchEvent.PAUSE, OnTouchPause );
		touchEvent.SetProcess( 0, TouchEvent.CONTINUE, OnTouchContinue );
		touchEvent.SetProcess( 0, TouchEvent.RETIRE, OnTouchRetire );
		
		// The global pause is applied only when the view is first requested as PAUSE; continue
		// windows open without it here.
		if( m_WindowTypeReq == WindowType.PAUSE ){
			sysPauseProc.PauseAll( true );
			m_PauseProc = sysPauseProc.Push( "roundplay" );
		}

		// Set for every window type and cleared in Release.
		appCommon.instance.battleInfo.isPause = true;
	}
	
	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
		appCommon.instance.battleInfo.isPause = false;

		// Resumes based on whether the default pause processor reports paused, not on which type
		// this view was opened with.
		if( sysPauseProc.Default.isPaused ){
			sysPauseProc.Pop( "roundplay" );
			m_PauseProc = sysPauseProc.Default;
			sysPauseProc.PauseAll( false );
		}
		
		base.Release();
	}

	/// <summary>
	/// 更新のイベント処理
	/// </summary>
	public override void UpdateEvent()
	{
		// Events are held back while a window change is pending, so taps on a closing window are
		// not handled.
		if( m_WindowTypeReq == WindowType.NONE ){
			base.UpdateEvent();
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// 描画より前の更新
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	// フェーズの設定
	private void SetPhase( Phase phase )
	{
		m_Phase = phase;
		// Resets the state timer and step counter so the new phase starts from zero.
		m_State.time = 0.0f;
		m_State.proc = 0;
	}

	// フェーズの取得
	private Phase GetPhase()
	{
		return m_Phase;
	}

	// タッチ処理:戻る
	protected override bool OnTouchClose( sysEventController.Message msg )
	{
		appSoundManager.instance.PlaySE( "btnBack" );
		// Hands the close to OnTouchReturn with no message after playing the back sound.
		OnTouchReturn( null );
		return false;
	}

	// タッチ処理:ポーズ
	private bool OnTouchPause( sysEventController.Message msg )
	{
		// The "proc" value comes from the int bound to the pressed button in SetupWindow_Pause.
		EventProc proc = (EventProc)msg.GetValueInt( "proc" );
		switch( proc ){
		case EventProc.PAUSE_RETIRE:	// 途中終了選択時

			appSoundManager.instance.PlaySE( "btnNext" );
			SetWindow( WindowType.RETIRE_PAUSE );

			break;
		}

		return false;
	}

	// タッチ処理:コンティニュー選択
	private bool OnTouchContinue( sysEventController.Message msg )
	{
		EventProc proc = (EventProc)msg.GetValueInt( "proc" );
		// The timeout sends in StateContinue_Main set "auto" to true; in that case auto mode is
		// turned on and the main view's auto buttons are refreshed.
		bool autoMode = msg.GetValueBool( "auto" );
		
		switch( proc ){
		case EventProc.CONTINUE_USEORB:

			if( autoMode ){
				appCommon.instance.OnAutoMode();
				appGameMainView mainView = sysSceneManager.instance.current.viewController.GetView( "gameMain" ) as appGameMainView;
				if( mainView != null )
					mainView.SetAutoModeButtons( appCommon.instance.IsAutoMode() );
			}
			
			appSoundManager.instance.PlaySE( "btnNext" );
			// The view is popped before the player is set to REVIVE. The bonus case below follows
			// the same steps.
			viewController.Pop();

			appTeamManager.localPlayer.SetState( appTeamPlayer.State.REVIVE );
			break;

		case EventProc.CONTINUE_BONUS:

			if( autoMode ){
				appCommon.instance.OnAutoMode();
				appGameMainView mainView = sysSceneManager.instance.current.viewController.GetView( "gameMain" ) as appGameMainView;
				if( mainView != null )
					mainView.SetAutoModeButtons( appCommon.instance.IsAutoMode() );
			}
			
			appSoundManager.instance.PlaySE( "btnNext" );
			viewController.Pop();

			appTeamManager.localPlayer.SetState( appTeamPlayer.State.REVIVE );
			break;
			
		case EventProc.CONTINUE_END:

			// While the local area is loading, the tap is ignored and the window stays open.
			// RETIRE_OK has the same guard.
			if( appStageSetting.IsLocalAreaLoad() )	return false;

			appSoundManager.instance.PlaySE( "btnNext" );
			// Ending from the continue window records FAILED_STAMINA, while confirming a retire
			// records SUCCESS.
			appCommon.instance.roundPlay.SetResult( appGameParam.RoundPlay.Result.FAILED_STAMINA );
			viewController.Pop();

			appTeamManager.localPlayer.SetState( appTeamPlayer.State.RETIRE );
			break;

		case EventProc.CONTINUE_RETIRE:

			appSoundManager.instance.PlaySE( "btnNext" );
			// The plain continue window leads to the RETIRE_PAUSE group, and the bonus variant
			// below leads to RETIRE_CONTINUE. m_WindowTypePrev keeps the continue window so cancel
			// can return to it.
			SetWindow( WindowType.RETIRE_PAUSE );

			break;

		case EventProc.CONTINUE_RETIRE_BONUS:

			appSoundManager.instance.PlaySE( "btnNext" );
			SetWindow( WindowType.RETIRE_CONTINUE );

			break;
		}
		
		return false;
	}

	// タッチ処理:途中終了処理
	private bool OnTouchRetire( sysEventController.Message msg )
	{
		EventProc proc = (EventProc)msg.GetValueInt( "proc" );
		
		switch( proc ){
		case EventProc.RETIRE_CANCEL:

			appSoundManager.instance.PlaySE( "btnBack" );
			// Returns to whichever window was shown before the retire prompt, either PAUSE or a
			// continue type.
			SetWindow( m_WindowTypePrev );

			break;
			
		case EventProc.RETIRE_OK:

			if( appStageSetting.IsLocalAreaLoad() )	return false;

			appSoundManager.instance.PlaySE( "btnNext" );
			viewController.Pop();

			// Set after popping; the local player then moves to RETIRE.
			appCommon.instance.roundPlay.SetResult( appGameParam.RoundPlay.Result.SUCCESS );
			
			appTeamManager.localPlayer.SetState( appTeamPlayer.State.RETIRE );
			
			break;
		}
		return false;
	}

	// ウインドウ変更をチェック
	private NGUIWindowBase CheckWindow()
	{
		// While a change is pending, this returns null and moves to "changer" once. The state Main
		// methods then skip that frame's work.
		if( m_WindowTypeReq != WindowType.NONE ){
			
			if( m_State.GetCurrentStateName() != "changer" ){
				m_State.RequestState("changer");
			}
			return null;
		}
		
		return GetActiveWindow();
	}
	
	// ウインドウ変更
	private NGUIWindowBase UpdateWindow()
	{
		NGUIWindowBase window = GetActiveWindow();
			
		if( m_WindowTypeReq != WindowType.NONE ){

			// Input stays off through the swap; the next state's Begin turns it back on.
			OnInputDisable();
			
			// 今のやつ閉じる
			if( window != null ){
				// The returned window is kept in m_WindowClose while it closes.
				m_WindowClose = Window.Disactivate( true );
			}
			
			// With nothing closing, the swap happens in this same frame. Otherwise it waits: for
			// example, going from pause to retire closes "Pause" over several frames, then builds
			// "Retire" once IsClosed is true.
			if( m_WindowClose == null || m_WindowClose.IsClosed() ){
				m_WindowClose = null;

				// ウインドウ入れ替え
				m_WindowTypePrev = m_WindowType;
				// Prev is captured before overwriting, which RETIRE_CANCEL relies on.
				m_WindowType = m_WindowTypeReq;
				
				switch( m_WindowType ){
				case WindowType.PAUSE : SetupWindow_Pause(); break;

				case WindowType.CONTINUE_USEORB: SetupWindow_Continue( GROUP_CONTINUE_USEORB ); break;
				case WindowType.CONTINUE_END:    SetupWindow_Continue( GROUP_CONTINUE_END ); break;
				case WindowType.CONTINUE_ORB_EMPTY: SetupWindow_Continue( GROUP_CONTINUE_ORB_EMPTY ); break;
				case WindowType.CONTINUE_NOORB_BONUS: SetupWindow_Continue( GROUP_CONTINUE_NOORB_BONUS ); break;

				case WindowType.RETIRE_PAUSE :    SetupWindow_Retire( GROUP_RETIRE_PAUSE ); break;
				case WindowType.RETIRE_CONTINUE : SetupWindow_Retire( GROUP_RETIRE_NOCONT ); break;
				}
				
				window = GetActiveWindow();

				// Cleared only after setup, so CheckWindow and UpdateEvent treat the swap as
				// pending until the new window exists.
				m_WindowTypeReq = WindowType.NONE;
			}
		}

		return window;
	}

	// ウインドウ設定
	private void SetWindow( WindowType window )
	{
		// Only queues the change; UpdateWindow applies it on a later state update.
		m_WindowTypeReq = window;
	}
	

	// ウインドウセットアップ　ポーズ
	private void SetupWindow_Pause()
	{
		NGUIWindowBase window = ActivateWindow( "Pause" );
		// The pause window uses its whole value list, with no group selection.
		m_ValueList = window.valueList;

		NGUIWindowBase bg = GetActiveBg();
		if( bg != null ){
			// Background fields are merged in so one list serves both label setup and button
			// lookup.
			m_ValueList.Add( bg.valueList );
		}
		SetupCommonLabel( m_ValueList );
		
		// タッチイベントのバインディング
		m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("cancel"), TouchEvent.CLOSE );
		// Retire is bound as a PAUSE event carrying PAUSE_RETIRE, which OnTouchPause turns into
		// the RETIRE_PAUSE window.
		m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("retire"), TouchEvent.PAUSE, (int)EventProc.PAUSE_RETIRE );
		
		// オープン直後に状態遷移
		window.AddEvent( NGUIWindowBase.EVENT_OPENED, delegate( NGUIWindowBase.EventDesc desc ){
			// The state moves only once the open animation has finished, so input is enabled after
			// the window is fully open.
			m_State.RequestState( "pause" );
		} );
	}

	// ウインドウセットアップ　コンティニュー選択
	private void SetupWindow_Continue( int group )
	{
		NGUIWindowBase window = ActivateWindow( "Continue" );
		// Every group is hidden first, and then only the chosen group's objects are re-enabled
		// below.
		window.DisableGroupObject();
		
		m_ValueList = window.GetGroupValueListAll( group );

		NGUIWindowBase bg = GetActiveBg();
		if( bg != null ){
			m_ValueList.Add( bg.valueList );
		}
		
		m_ValueList.EnableGroupObjectAll();
		
		SetupCommonLabel( m_ValueList );
		
		// タッチイベントのバインディング
		
		// ボタン
		if( group == GROUP_CONTINUE_USEORB ){
			// USEORB and NOORB_BONUS get ok and retire buttons with different procs; END and
			// ORB_EMPTY get only an ok button that ends the run.
			m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("ok"),     TouchEvent.CONTINUE, (int)EventProc.CONTINUE_USEORB );
			m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("retire"), TouchEvent.CONTINUE, (int)EventProc.CONTINUE_RETIRE );
		} else if( group == GROUP_CONTINUE_NOORB_BONUS ){
			m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("ok"),     TouchEvent.CONTINUE, (int)EventProc.CONTINUE_BONUS );
			m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("retire"), TouchEvent.CONTINUE, (int)EventProc.CONTINUE_RETIRE_BONUS );
		} else {
			m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("ok"),     TouchEvent.CONTINUE, (int)EventProc.CONTINUE_END );
		}
		
		// オープン直後に状態遷移
		window.AddEvent( NGUIWindowBase.EVENT_OPENED, delegate( NGUIWindowBase.EventDesc desc ){
			m_State.RequestState( "continue" );
		} );
	}

	// ウインドウセットアップ　再挑戦確認
	private void SetupWindow_Retire( int group )
	{
		NGUIWindowBase window = ActivateWindow( "Retire" );
		// Same hide-then-enable pattern as the continue window, with the group choosing the retire
		// text variant.
		window.DisableGroupObject();
		
		m_ValueList = window.GetGroupValueListAll( group );

		NGUIWindowBase bg = GetActiveBg();
		if( bg != null ){
			m_ValueList.Add( bg.valueList );
		}
		
		m_ValueList.EnableGroupObjectAll();

		// タッチイベントのバインディング
		m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("cancel"), TouchEvent.RETIRE, (int)EventProc.RETIRE_CANCEL );
		// Both retire groups use the same two procs; only the window they came from differs,
		// through m_WindowTypePrev.
		m_BtnContainer.BindButtonToEventEx( m_ValueList.GetFieldUIButton("retire"), TouchEvent.RETIRE, (int)EventProc.RETIRE_OK );

		// オープン直後に状態遷移
		window.AddEvent( NGUIWindowBase.EVENT_OPENED, delegate( NGUIWindowBase.EventDesc desc ){
			m_State.RequestState( "retire" );
		} );
	}

	// 共通ラベル設定
	private void SetupCommonLabel( sysValueList valueList )
	{
		appGameParam.RoundPlay roundPlay = appCommon.instance.roundPlay;
		
		// These fields are filled from the current round-play data each time a pause or continue
		// window is built.
		valueList.SetField( "quest", roundPlay.GetQuestName() );			// クエスト名
		valueList.SetField( "repeatnum", roundPlay.GetRepeatNum() );		// 全周回数
		valueList.SetField( "restorb", roundPlay.GetRestOrbNum() );			// オーブ残数
		valueList.SetField( "clearnum", roundPlay.GetClearNum() );			// クリア数

		// The rate is scaled by 100 and floored, so 0.257 becomes 25.
		valueList.SetField( "nocont", Mathf.Floor( roundPlay.GetNoContinueRate()*100.0f ) );	// 完走制コンティニュー適用率
				
		valueList.SetField( "exp", sysHelper.GetString(roundPlay.GetExp(), true) );		// 経験値

		valueList.SetField( "coin", sysHelper.GetString(roundPlay.GetCoin(), true) );	// コイン

		// ストーン入手情報
		appNetworkElement.DataItem[] itemsChara = roundPlay.GetItems( appCommonParam.ItemType.CHARA );
		appNetworkElement.DataItem[] itemsBuildup = roundPlay.GetItems( appCommonParam.ItemType.BUILDUP );
		appNetworkElement.DataItem[] itemsEvol = roundPlay.GetItems( appCommonParam.ItemType.EVOLUTION );
		
		// The false and true flags split the buildup items into two separate counts, shown as
		// "kame" and "tas".
		int stoneKame = roundPlay.GetBuildupItemCount( itemsBuildup, false );
		int stoneTas  = roundPlay.GetBuildupItemCount( itemsBuildup,  true );
		
		valueList.SetField( "unit", sysHelper.GetString(appUIUtil.GetItemCnt(itemsChara), true) );
		valueList.SetField( "evo",  sysHelper.GetString(appUIUtil.GetItemCnt(itemsEvol),  true) );
		valueList.SetField( "kame", sysHelper.GetString(stoneKame, true) );
		valueList.SetField( "tas",  sysHelper.GetString(stoneTas,  true) );

		valueList.SetField( "continue", roundPlay.GetContinueNum() );	// コンティニュー回数
	}
	
	// 状態処理:変更
	protected override void StateChange( sysStateMachine state )
	{
	}

	// 状態処理:ロード中
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// The request is stored under "window" so StateLoad_End can fetch it after loading.
		m_Requests.Add( "window", appAsset.loader.LoadBuiltin( true,
															   "Prefabs/UI/Quest/Panel_QuestLapWindow.prefab",
		                                                       null ) );
	}
	
	protected override void StateLoad_Main( sysStateMachine state )
	{
		base.StateLoad_Main( state );
	}
	
	protected override void StateLoad_End( sysStateMachine state )
	{
		base.StateLoad_End( state );

		// UI部品の登録
		sysAssetLoader.RequestInfo request = m_Requests.Get( "window" );
		if( request != null ){
			// Window objects are registered only when the load request exists.
			SetupLoadedWindowObject( request );		
		}
	
		// Every "Close" button in the prefab sends the CLOSE event.
		m_BtnContainer.BindButtonToEventArray( "Close", TouchEvent.CLOSE );
	}

	// 状態処理:オープン中
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// Power-up flashes are paused while the view is open and resumed in StateClose_End.
		appUIPowerUpFlashController.SetPause( true );
		appItemController.instance.StopUiEffects();
	}
	
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// During opening, this performs the first swap to the window requested in the constructor.
		UpdateWindow();
	}
	
	protected override void StateOpen_End( sysStateMachine state )
	{
		base.StateOpen_End( state );
	}

	// 状態処理:クローズ中
	protected override void StateClose_Begin( sysStateMachine state )
	{
		base.StateClose_Begin( state );
	}
	
	protected override void StateClose_Main( sysStateMachine state )
	{
		base.StateClose_Main( state );	
	}
	
	protected override void StateClose_End( sysStateMachine state )
	{
		base.StateClose_End( state );	
		// Undoes the SetPause(true) from StateOpen_Begin.
		appUIPowerUpFlashController.SetPause( false );
	}

	// ステート：切り替え
	private void StateChanger( sysStateMachine state )
	{
		// Runs every frame until the pending window is swapped in; its opened event then leaves
		// this state.
		UpdateWindow();
	}

	// ステート：ポーズ选択
	void StatePause_Begin( sysStateMachine state )
	{
		OnInputEnable();
	}
	void StatePause_Main( sysStateMachine state )
	{
		// The frame is skipped while a window change is pending.
		if( CheckWindow() == null ){
			return;
		}
		if( appStageSetting.IsLocalAreaLoad() ){
			// While the local area is loading, the pause window closes itself by sending CLOSE.
			touchEvent.Send((int)TouchEvent.CLOSE);
			return;
		}
	}
	void StatePause_End( sysStateMachine state )
	{
		OnInputDisable();
	}

	// ステート：コンティニュー选択
	void StateContinue_Begin( sysStateMachine state )
	{
		OnInputEnable();
	}
	void StateContinue_Main( sysStateMachine state )
	{
		appGameParam.RoundPlay roundPlay = appCommon.instance.roundPlay;
		
		if( CheckWindow() == null ){
			return;
		}

		// Remaining time is the wait limit minus elapsed state time. For example, 10 - 3.4 = 6.6,
		// which is shown as "7" by the F0 format.
		float waitTime = roundPlay.GetContinueWaitTime() - state.time;
		// On timeout the window picks for the player: USEORB and NOORB_BONUS continue with "auto"
		// set, while END and ORB_EMPTY end the run.
		if( waitTime <= 0.0f ){
			waitTime = 0.0f;
			
			// 時間切れ
			if( m_WindowType == WindowType.CONTINUE_USEORB ){
				
				// ストーン消費で上位を選択
				touchEvent.Send( TouchEvent.CONTINUE, delegate( sysEventController.Message msg ){
					msg.valueList.AddField( "proc", (int)EventProc.CONTINUE_USEORB );
					msg.valueList.AddField( "auto", true );
				} );
				
			} else if( m_WindowType == WindowType.CONTINUE_END ){
				
				// 終了する
				touchEvent.Send( TouchEvent.CONTINUE, delegate( sysEventController.Message msg ){
					msg.valueList.AddField( "proc", (int)EventProc.CONTINUE_END );
				} );

			} else if( m_WindowType == WindowType.CONTINUE_ORB_EMPTY ){
				
				// 終了する
				touchEvent.Send( TouchEvent.CONTINUE, delegate( sysEventController.Message msg ){
					msg.valueList.AddField( "proc", (int)EventProc.CONTINUE_END );
				} );

			} else if( m_WindowType == WindowType.CONTINUE_NOORB_BONUS ){
				
				// 報酬ありで上位を選択
				touchEvent.Send( TouchEvent.CONTINUE, delegate( sysEventController.Message msg ){
					msg.valueList.AddField( "proc", (int)EventProc.CONTINUE_BONUS );
					msg.valueList.AddField( "auto", true );
				} );

			}
		}
		
		// ラベル設定
		if( m_ValueList != null ){
			// The label updates every frame and stays at 0 after the timeout.
			m_ValueList.SetField( "time", string.Format("{0:F0}", waitTime) );
		}
	}
	void StateContinue_End( sysStateMachine state )
	{
		OnInputDisable();
	}	

	// ステート：途中終了確認
	void StateRetire_Begin( sysStateMachine state )
	{
		OnInputEnable();
	}
	void StateRetire_Main( sysStateMachine state )
	{
		// The retire prompt has no timer; it only waits for a button or a window change.
		if( CheckWindow() == null ){
			return;
		}
	}
	void StateRetire_End( sysStateMachine state )
	{
		// Input stays disabled until the next state's Begin turns it back on.
		OnInputDisable();
	}	
}

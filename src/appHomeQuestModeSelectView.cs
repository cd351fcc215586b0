/*
 * Builds the quest mode selection panel for one quest. It offers solo, multiplayer, clear-pass and
 * auto-lap entries, and has a second window variant for choosing a multiplayer recruiting type.
 * When the prefab load finishes, the window objects are set up from the player's auto-lap
 * eligibility and the buttons are bound to the touch handlers registered in Initialize. After the
 * window opens, the state machine goes either to a one-time auto-lap tutorial dialog or straight
 * to main. Most handlers set mode flags in the shared value list, pop this view and push the next
 * screen.
 */
using UnityEngine;

public class appHomeQuestModeSelectView : appUIWindowViewBase
{
	#region enums

	// タッチイベント
	private enum TouchEvent
	{
		/// <summary>
		/// These values are the touch event slots, and Initialize sizes the table from MAX, so any
		/// new event must be added before MAX.
		/// </summary>
		RETURN = 0,
		SOLO,
		MULTI,
		CLEAR_PASS,
		AUTO_LAPS,
		AROUND,
		LINE,
		MAX
	}

	//ウィンドウの種類
	public enum WindowType
	{
		/// <summary>
		/// The value is cast to int to index WINDOW_KEYS, so this order must match that array; MAX
		/// is only the unset default and has no key.
		/// </summary>
		MODE_SELECT,
		MULTI_TYPE_SELECT,
		MAX
	}

	#endregion enums

	#region members


	private appUIBadge		m_AutoLapBadge;
	/// <summary>
	/// Set by SetupObjects when loading finishes, so it stays false until then; it drives the
	/// alert, badge and button state and gates IsTutorial.
	/// </summary>
	private bool			m_IsPlayableAutoLap;

	// ウィンドウプレハブ名
	private readonly string RESOURCE_PATH		= "Prefabs/UI/Quest/Panel_QuestModeSelect.prefab";
	/// <summary>
	/// Used both as the tutorial dialog's view id and as the stored tutorial flag key.
	/// </summary>
	private readonly string TUTORIAL_KEY		= "autoLapTutorial";

	// ウィンドウ名
	private readonly string[] WINDOW_KEYS = new string[]
	{
		"ModeSelect",
		"MultiTypeSelect"
	};

	private WindowType		m_Type		= WindowType.MAX;
	private int				m_QuestId	= -1;

	#endregion members

	#region function

	/**
	 * コンストラクタ
	 */
	public appHomeQuestModeSelectView( string id, WindowType type, int questId )
	: base( id )
	{
		m_Type		= type;
		m_QuestId	= questId;
	}

	/**
	 * ウィンドウ遷移
	 */
	protected override NGUIWindowBase ActivateWindow()
	{
		// ウィンドウ遷移
		return Window.Activate( WINDOW_KEYS[ (int)m_Type ] );
	}

	/**
	 * 初期化
	 */
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// Sizing by MAX gives every TouchEvent value a slot; every handler here is registered in
		// group 0.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( 0,		TouchEvent.RETURN,		OnTouchClose);
		touchEvent.SetProcess( 0,		TouchEvent.SOLO,		OnSolo);
		touchEvent.SetProcess( 0,		TouchEvent.MULTI,		OnMulti);
		touchEvent.SetProcess( 0,		TouchEvent.CLEAR_PASS,	OnClearPass);
		touchEvent.SetProcess( 0,		TouchEvent.AUTO_LAPS,	OnAutoLaps);

		touchEvent.SetProcess( 0,		TouchEvent.AROUND,		OnMulti_Around);
		touchEvent.SetProcess( 0,		TouchEvent.LINE,		OnMulti_Line);

		// Adds a "tutorial" state whose three steps show the dialog, wait for it to close and then
		// store the seen flag; StateOpen_Main selects it.
		m_State.AddState( "tutorial",	new sysStateMachine.StateMethod( StateTutorial_Begin ),	new sysStateMachine.StateMethod( StateTutorial_Main ),	new sysStateMachine.StateMethod( StateTutorial_End ) );
	}

	/**
	 * オブジェクトセットアップ
	 */
	private void SetupObjects( GameObject root )
	{
		if( root == null ){ return; }

		bool isAutoLap;
		bool isClearCrown;
		bool isMaxStamina;
		bool isNotOpen;
		bool isLimitOver;
		// The out flags give the reason auto-lap is unavailable; here they are only used to choose
		// the alert text.
		m_IsPlayableAutoLap = appPlayerPrefs.IsPlayableAutoPlay( m_QuestId, out isAutoLap, out isClearCrown, out isMaxStamina, out isNotOpen, out isLimitOver );

		GameObject obj = GameObjectUtil.FindChildAll( root, "AutoLaps", true );
		UILabel alert = ( obj != null ) ? GameObjectUtil.FindChildComponentAll<UILabel>( obj, "Alert", true ) : null;
		if( alert != null )
		{
			// The alert is visible only when auto-lap cannot be played.
			alert.gameObject.SetActive( !m_IsPlayableAutoLap );
			appMessageParam.MessageSet msg = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Quest", "ModeSelect" );
			if( msg != null )
			{
				string key = string.Empty;

				// The first true flag wins in this priority order: with both isClearCrown and
				// isMaxStamina true, the key is autoLapFailCrown. If no flag is set, the key stays
				// empty.
				if     ( isAutoLap )	{ key = "autoLapCannot"; }
				else if( isClearCrown ) { key = "autoLapFailCrown"; }
				else if( isMaxStamina ) { key = "autoLapFailStaminaMax"; }
				else if( isNotOpen )	{ key = "autoLapNotOpen"; }
				else if( isLimitOver )	{ key = "autoLapLimitOver"; }

				alert.text = msg.GetString( key );
			}
		}

		GameObject linkObj = GameObjectUtil.FindChildAll( root, "BadgeAutoLap", true );
		m_AutoLapBadge = new appUIBadge( linkObj );
		m_AutoLapBadge.SetLabel( "Label" );
		int count = appPlayerPrefs.playerData.auto_play_count;
		m_AutoLapBadge.SetNum( count );
		// The badge shows the auto-play count and is hidden when auto-lap is unavailable or the
		// count is zero or below; a count of 3 with auto-lap unavailable still hides it.
		if( !m_IsPlayableAutoLap || count <= 0 )
		{
			m_AutoLapBadge.Deactivate();
		}

		UIButton btn = m_BtnContainer.GetSearchButton( "Btn_AutoLaps" );
		if( btn != null )
		{
			// The button stays disabled while auto-lap is unavailable, so OnAutoLaps cannot be
			// reached through it.
			btn.isEnabled = m_IsPlayableAutoLap;
		}
	}

	/**
	 * イベント登録
	 */
	private void BindEvent()
	{
		m_BtnContainer.BindButtonToEvent("Btn_Return",		TouchEvent.RETURN,		true);
		m_BtnContainer.BindButtonToEvent("Btn_Solo",		TouchEvent.SOLO,		true);
		m_BtnContainer.BindButtonToEvent("Btn_Multi",		TouchEvent.MULTI,		true);
		m_BtnContainer.BindButtonToEvent("Btn_Clearpass",	TouchEvent.CLEAR_PASS,	true);
		m_BtnContainer.BindButtonToEvent("Btn_AutoLaps",	TouchEvent.AUTO_LAPS,	true);

		// マルチ募集の優先タイプ
		m_BtnContainer.BindButtonToEvent("Btn_Around",		TouchEvent.AROUND,		true);
		m_BtnContainer.BindButtonToEvent("Btn_Line",		TouchEvent.LINE,		false);
	}

	/**
	 * 状態 : ロード_開始
	 */
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The request is keyed by this view's id, and StateLoad_End reads it back with the same
		// id.
		m_Requests.Add( this.GetId(), appAsset.loader.LoadBuiltin(true, RESOURCE_PATH, null));
	}

	/**
	 * 状態 : ロード_終了待ち
	 */
	protected override void StateLoad_End(sysStateMachine state)
	{
		sysAssetLoader.RequestInfo info = m_Requests.Get(this.GetId());
		if(info != null)
		{
			// The loaded window is set up first, then SetupObjects and BindEvent work on the
			// button container's root and buttons.
			SetupLoadedWindowObject(info);
			SetupObjects(m_BtnContainer.RootObject);
			BindEvent();
		}
	}

	/**
	 * 状態 : オープン_開始
	 */
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		ActivateWindow();
	}

	/**
	 * 状態 : オープン_メイン
	 */
	protected override void StateOpen_Main(sysStateMachine state)
	{
		NGUIWindowBase window = Window.current;
		// A null current window counts as opened, so the state still advances.
		if( window == null || window.IsOpened() )
		{
			// IsTutorial can store the seen flag as a side effect when the player's rank is above
			// 10.
			string state_tag = IsTutorial() ? "tutorial" : "main";
			state.RequestState( state_tag );
		}
	}

	/**
	 * 状態 : チュートリアル_開始
	 */
	private void StateTutorial_Begin(sysStateMachine state)
	{
		appCommonWindowView window = new appCommonWindowView( TUTORIAL_KEY, appCommonWindowView.WindowType.SINGLE, false );
		if( window != null )
		{
			string title = string.Empty;
			string text = string.Empty;
			string button = string.Empty;
			appMessageParam.MessageSet msg = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Quest", "AutoLapTutorial" );
			if( msg != null )
			{
				title = msg.GetString( "title" );
				text = msg.GetString( "message" );
			}
			button = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "System", "base", "ok" );

			window.SetTitle( title );
			window.SetMessage( text );
			window.SetButtonLabel( button, 0 );

			// The pushed dialog is what StateTutorial_Main polls for to detect that it has closed.
			viewController.Push( window.GetId(), (sysViewBase)window );
		}
	}

	/**
	 * 状態 : チュートリアル_メイン
	 */
	private void StateTutorial_Main(sysStateMachine state)
	{
		// Polled on each main-state update; once no common window view is found, the dialog is
		// treated as closed.
		appCommonWindowView window = viewController.GetView<appCommonWindowView>();
		if( window == null )
		{
			// ウィンドウが閉じられた
			state.RequestState( "main" );
		}
	}

	/**
	 * 状態 : チュートリアル_終了
	 */
	private void StateTutorial_End(sysStateMachine state)
	{
		// Runs when the tutorial state is left, so the flag is saved only after the dialog has
		// closed.
		appPlayerPrefs.SetTutorialFlag( TUTORIAL_KEY, true );
		appPlayerPrefs.SaveTutorial();
	}

	/**
	 * イベント : ソロ
	 */
	private bool OnSolo( sysEventController.Message msg )
	{
		// Clears the shared "multi" flag before popping this view and pushing deck selection in
		// solo mode.
		appCommon.instance.valueList.SetField( "multi", false );

		viewController.Pop();
		viewController.ClosePush("deckSelect", new appHomeDeckSelectView( "deckSelect", appHomeDeckSelectView.ViewType.QUEST_SOLO));

		appSoundManager.instance.PlaySE( "btnNext", 1.0f );
		return false;
	}

	/**
	 * イベント : マルチ
	 */
	private bool OnMulti( sysEventController.Message msg )
	{
		// 一旦いきなりマルチに飛ばします
		OnMulti_Around( msg );
		return false;
	}

	/**
	 * イベント : クリアパス
	 */
	private bool OnClearPass( sysEventController.Message msg )
	{
		appCommon.instance.valueList.SetField( "multi", false );

		viewController.Pop();
		// Unlike the other entries, this uses Push rather than ClosePush and passes the quest id
		// on.
		viewController.Push( "clearPass", new appHomeClearPassView( "clearPass", m_QuestId ) );

		appSoundManager.instance.PlaySE( "btnNext", 1.0f );
		return false;
	}

	/**
	 * イベント : オートラップ
	 */
	private bool OnAutoLaps( sysEventController.Message msg )
	{
		appCommon.instance.valueList.SetField( "multi", false );

		viewController.Pop();
		// Same flow as solo except the deck selection opens in auto-lap mode.
		viewController.ClosePush("deckSelect", new appHomeDeckSelectView( "deckSelect", appHomeDeckSelectView.ViewType.QUEST_AUTOLAP ));

		appSoundManager.instance.PlaySE( "btnNext", 1.0f );
		return false;
	}

	/**
	 * イベント : マルチ_周りを優先
	 */
	private bool OnMulti_Around( sysEventController.Message msg )
	{
		// Sets both "multi" and "multi_rec" before deck selection opens in multiplayer host mode.
		appCommon.instance.valueList.SetField("multi", true);
		appCommon.instance.valueList.SetField("multi_rec", true);

		viewController.Pop();
		viewController.ClosePush("deckSelect", new appHomeDeckSelectView( "deckSelect", appHomeDeckSelectView.ViewType.QUEST_MULTI_HOST));

		appSoundManager.instance.PlaySE( "btnNext", 1.0f );
		return false;
	}

	/**
	 * イベント : マルチ_レートを優先
	 */
	private bool OnMulti_Line( sysEventController.Message msg )
	{
		appCommon.instance.valueList.SetField("multi", true);
		appCommon.instance.valueList.SetField("multi_rec", true);
		appSoundManager.instance.PlaySE( "btnNext", 1.0f );
		return false;
	}

	/**
	 * チュートリアルか
	 */
	private bool IsTutorial()
	{
		// The tutorial shows only when auto-lap is playable, no flag is stored yet and rank is 10
		// or lower. At rank 11 the flag is set and the method returns false; at rank 10 it returns
		// true.
		if( !m_IsPlayableAutoLap ) { return false; }

		// ローカルに記録されていたら未読み判定
		if( appPlayerPrefs.IsTutorialFlag( TUTORIAL_KEY ) ) { return false; }

		// Rank10以降は問答無用で未読みではない
		if( appPlayerPrefs.playerData.rank > 10 )
		{
			// Setting the flag makes later calls return early at the stored-flag check.
			appPlayerPrefs.SetTutorialFlag( TUTORIAL_KEY, true );
			return false;
		}

		// 以上を満たさなかったらチュートリアル
		return true;
	}
	#endregion function
}

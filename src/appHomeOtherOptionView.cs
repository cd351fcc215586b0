/**
	appHomeOtherOptionView.cs
	オプション情報メニュー
*/
public class appHomeOtherOptionView : sysViewBase {

	/// <summary>
	/// Each value is both the event id registered in Initialize and the id bound to a named button
	/// in BindEvent. MAX sizes the touch table, so new entries must go before MAX.
	/// </summary>
	private enum TouchEvent
	{
		RETURN,
		SOUND,
		NICK_NAME,
		DIRECTION,
		AUTO_LOCK,
		SAFE_MODE,
		SCREEN_REVERSE,
		MOVIE,
		DOWNLOAD,
		STAGE_SETTING,
		DEFULT_DECK,
		MAX
	}

	// ## フィールド ##
	private appUIButtonContainer m_BtnContainer;			// ボタン.
	/// <summary>
	/// Created in StateLoad_End on the loaded root object. Open() and Close() start the
	/// transitions, and the state methods poll IsOpened and IsClosed to know when to move on.
	/// </summary>
	private appUiOpenCloseController m_OpenClose = null;	// 開閉管理.

	// ## protected メソッド ##
	public appHomeOtherOptionView( string id ) : base( id )
	{
	}

	// ## publuc メソッド ##
	// リソースのパス.
	private static readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_OtherOption.prefab";

	// Viewを初期化.
	public override void Initialize( sysViewController controller )
	{
		// 基底の初期化.
		base.Initialize( controller );

		// タッチイベントの初期化.
		touchEvent.Initialize( (int)TouchEvent.MAX );

		// Every handler is registered on group 0 under its TouchEvent id. A new button needs an
		// entry here, a binding in BindEvent and a member in the enum ahead of MAX.
		touchEvent.SetProcess( 0, TouchEvent.RETURN, OnTouchReturn );
		touchEvent.SetProcess( 0, TouchEvent.SOUND, OnSound );
		touchEvent.SetProcess( 0, TouchEvent.NICK_NAME, OnNickName );
		touchEvent.SetProcess( 0, TouchEvent.DIRECTION, OnDirection );
		touchEvent.SetProcess( 0, TouchEvent.AUTO_LOCK, OnAutoLock );
		touchEvent.SetProcess( 0, TouchEvent.SAFE_MODE, OnSafeMode );
		touchEvent.SetProcess( 0, TouchEvent.SCREEN_REVERSE, OnScreenReverse );
		touchEvent.SetProcess( 0, TouchEvent.MOVIE, OnMovie );
		touchEvent.SetProcess( 0, TouchEvent.DOWNLOAD, OnDownload );
		touchEvent.SetProcess( 0, TouchEvent.STAGE_SETTING, OnStageSetting );
		touchEvent.SetProcess( 0, TouchEvent.DEFULT_DECK, OnDefaultDeck );
	}

	// ## private メソッド ##
	// セットアップ.
	private void Setup()
	{
		// オブジェクトのセットアップ.
		ObjectsSetup();

		// 各種イベントを紐付け.
		BindEvent();
	}

	// オブジェクトの設定.
	private void ObjectsSetup()
	{
	}

	// 各ボタンのイベントを紐付け.
	private void BindEvent()
	{
		// Each prefab button name is tied to the TouchEvent id whose handler was registered in
		// Initialize. Only the return button passes the extra "btnBack" argument.
		m_BtnContainer.BindButtonToEvent( "Btn_Return", TouchEvent.RETURN, "btnBack" );
		m_BtnContainer.BindButtonToEvent( "Btn_Sound", TouchEvent.SOUND );
		m_BtnContainer.BindButtonToEvent( "Btn_NickName", TouchEvent.NICK_NAME );
		m_BtnContainer.BindButtonToEvent( "Btn_Direction", TouchEvent.DIRECTION );
		m_BtnContainer.BindButtonToEvent( "Btn_AutoLock", TouchEvent.AUTO_LOCK );
		m_BtnContainer.BindButtonToEvent( "Btn_SafeMode", TouchEvent.SAFE_MODE );
		m_BtnContainer.BindButtonToEvent( "Btn_ScreenReverse", TouchEvent.SCREEN_REVERSE );
		m_BtnContainer.BindButtonToEvent( "Btn_Movie", TouchEvent.MOVIE );
		m_BtnContainer.BindButtonToEvent( "Btn_DownloadConfig", TouchEvent.DOWNLOAD );
		m_BtnContainer.BindButtonToEvent( "Btn_StageSetting", TouchEvent.STAGE_SETTING );
		m_BtnContainer.BindButtonToEvent( "Btn_DefaultDeck", TouchEvent.DEFULT_DECK );
	}

	// このインスタンスが破棄される際に実行される処理.
	public override void Release()
	{
		// The null check covers a load that produced no request, since StateLoad_End then never
		// builds the container. Nulling the field keeps a second Release from releasing it again.
		if( m_BtnContainer != null )
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}
		base.Release();
	}

	// ロード開始.
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// リソースパスをリストに入れます.
		m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, RESOURCE_PATH ) );
	}

	// ロードの終了を待ちます.
	protected override void StateLoad_End( sysStateMachine state )
	{
		// The request is looked up under the same GetId() key that StateLoad_Begin stored it
		// under.
		sysAssetLoader.RequestInfo a_request = m_Requests.Get( GetId() );
		// When no request is found, nothing is built and both m_BtnContainer and m_OpenClose keep
		// their earlier values.
		if( a_request != null )
		{
			// The container has to exist first: the open/close controller is initialized on its
			// RootObject, and Setup binds buttons through it.
			m_BtnContainer = appUIUtil.SetupButtonContainer( a_request, GetId() );

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );

			Setup();

			// The panel is hidden once it is wired up, and stays invisible until StateOpen_Begin
			// activates it again.
			m_BtnContainer.RootObject.SetActive( false );
		}
	}

	// 開く.
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// The root is activated before Open() so the open transition runs on a visible object.
		m_BtnContainer.RootObject.SetActive( true );
		m_OpenClose.Open();
	}

	// 開く.
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// The state stays in open until the controller reports the transition finished, then moves
		// to "main".
		if( m_OpenClose.IsOpened == true )
		{
			state.RequestState( "main" );
		}
	}

	// 開く.
	protected override void StateOpen_End( sysStateMachine state )
	{
		m_OpenEnd = true;
	}

	// 閉じる.
	protected override void StateClose_Begin( sysStateMachine state )
	{
		m_OpenClose.Close();
	}

	// 閉じる.
	protected override void StateClose_Main( sysStateMachine state )
	{
		// The view stays in close until the transition completes, then returns to "idle", which
		// leads to StateClose_End.
		if( m_OpenClose.IsClosed == true )
		{
			state.RequestState( "idle" );
		}
	}

	// 閉じる.
	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;
		// The root is deactivated again, matching its hidden state right after loading.
		m_BtnContainer.RootObject.SetActive( false );
	}
	// サウンド設定を押した時の処理.
	private bool OnSound( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "sound", new appHomeOtherWindowView( "sound", appHomeOtherWindowView.ViewMode.SOUND ) );

		// Each settings handler follows the same steps: ClosePush with a key, then a new
		// appHomeOtherWindowView with that same id string, whose ViewMode picks the page, then the
		// "btnNext" sound, then return false.
		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
	// ニックネーム設定を押した時の処理.
	private bool OnNickName( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "nickName", new appHomeOtherWindowView( "nickName", appHomeOtherWindowView.ViewMode.NICK_NAME ) );

		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
	// ゲーム中の操作方向を押した時の処理.
	private bool OnDirection( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "direction", new appHomeOtherWindowView( "direction", appHomeOtherWindowView.ViewMode.DIRECTION ) );

		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
	// オートロック設定を押した時の処理.
	private bool OnAutoLock( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "autoLock", new appHomeOtherWindowView( "autoLock", appHomeOtherWindowView.ViewMode.AUTO_LOCK ) );

		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
	// フレンドモード設定を押した時の処理.
	private bool OnSafeMode( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "safeMode", new appHomeOtherWindowView( "safeMode", appHomeOtherWindowView.ViewMode.SAFE_MODE ) );

		// This handler pushes ViewMode.SAFE_MODE under the key "safeMode", whatever the label on
		// the button says.
		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
	// 画面反転を押した時の処理.
	private bool OnScreenReverse( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "screenReverse", new appHomeOtherWindowView( "screenReverse", appHomeOtherWindowView.ViewMode.SCREEN_REVERSE ) );

		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
	// ムービーを押した時の処理.
	private bool OnMovie( sysEventController.Message msg )
	{
		return false;
	}
	// ダウンロードを押した時の処理.
	private bool OnDownload( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "downloadOption", new appHomeOtherWindowView( "downloadOption", appHomeOtherWindowView.ViewMode.DOWNLOAD ) );

		// The button is named Btn_DownloadConfig, but the pushed view's key and id are
		// "downloadOption".
		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
	// ステージ設定を押した時の処理.
	private bool OnStageSetting( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "stageSetting", new appHomeOtherWindowView( "stageSetting", appHomeOtherWindowView.ViewMode.STAGE_SETTING ) );

		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
	// デフォルト編集成を押した時の処理.
	private bool OnDefaultDeck( sysEventController.Message msg )
	{
		// 次ページに移行.
		viewController.ClosePush( "defaultDeck", new appHomeOtherWindowView( "defaultDeck", appHomeOtherWindowView.ViewMode.DEFAULT_DECK ) );

		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}
}

/**
	appHomeOtherSuportView.cs
	サポートメニュー
*/

public class appHomeOtherSuportView : sysViewBase {

	/// <summary>
	/// These values are the event ids used in both Initialize and BindEvent. MAX sets the size of
	/// the touch table.
	/// </summary>
	private enum TouchEvent
	{
		RETURN,
		HELP,
		INQUIRY,
		MAX
	}

	// ## フィールド ##
	private appUIButtonContainer m_BtnContainer;			// ボタン.
	/// <summary>
	/// Created in StateLoad_End. Its IsOpened and IsClosed flags gate the moves to "main" and
	/// "idle".
	/// </summary>
	private appUiOpenCloseController m_OpenClose = null;	// 開閉管理.

	// ## protected メソッド ##
	public appHomeOtherSuportView( string id ) : base( id )
	{
	}

	// ## publuc メソッド ##
	// リソースのパス.
	private static readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_OtherSuport.prefab";

	// Viewを初期化.
	public override void Initialize( sysViewController controller )
	{
		// 基底の初期化.
		base.Initialize( controller );

		// タッチイベントの初期化.
		touchEvent.Initialize( (int)TouchEvent.MAX );

		// All three handlers share group 0. Each id here matches a button bound in BindEvent.
		touchEvent.SetProcess( 0, TouchEvent.RETURN, OnTouchReturn );
		touchEvent.SetProcess( 0, TouchEvent.HELP, OnHelp );
		touchEvent.SetProcess( 0, TouchEvent.INQUIRY, OnInquiry );
	}

	// ## private メソッド ##
	// セットアップ.
	private void Setup()
	{
		// 各種イベントを紐付け.
		BindEvent();
	}

	// 各ボタンのイベントを紐付け.
	private void BindEvent()
	{
		// As in the other menus, only the return button gets the "btnBack" argument.
		m_BtnContainer.BindButtonToEvent( "Btn_Return", TouchEvent.RETURN, "btnBack" );
		m_BtnContainer.BindButtonToEvent( "Btn_Help", TouchEvent.HELP );
		m_BtnContainer.BindButtonToEvent( "Btn_Inquiry", TouchEvent.INQUIRY );
	}

	// このインスタンスが破棄される際に実行される処理.
	public override void Release()
	{
		// If loading never built a container, the field is null and only base.Release runs.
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
		sysAssetLoader.RequestInfo a_request = m_Requests.Get( GetId() );
		if( a_request != null )
		{
			// The container is built from the loaded request. The controller and the bindings both
			// depend on its RootObject.
			m_BtnContainer = appUIUtil.SetupButtonContainer( a_request, GetId() );

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );

			Setup();

			// The panel stays hidden until StateOpen_Begin.
			m_BtnContainer.RootObject.SetActive( false );
		}
	}

	// 開く.
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// The root is activated before Open() so the transition is visible.
		m_BtnContainer.RootObject.SetActive( true );
		m_OpenClose.Open();
	}

	// 開く.
	protected override void StateOpen_Main( sysStateMachine state )
	{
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
		if( m_OpenClose.IsClosed == true )
		{
			state.RequestState( "idle" );
		}
	}

	// 閉じる.
	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;
		m_BtnContainer.RootObject.SetActive( false );
	}

	// ヘルプを押した時の処理.
	private bool OnHelp( sysEventController.Message msg )
	{
		// URL.
		string a_url = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "URL", "base", "help" );
		// With an empty or missing URL, no browser opens and no sound plays. Otherwise query
		// parameters are appended in a fixed order: friend_code, app_version (with "1.0.0" passed
		// as the default), device, os_name fixed to "AOS", and os_version.
		if( string.IsNullOrEmpty( a_url ) == false )
		{
			// ユーザーIDを紐付け
			a_url += string.Format( "?friend_code={0}", appPlayerPrefs.playerData.friend_code );

			// アプリのバージョン
			a_url += string.Format( "&app_version={0}",
									sysUtilPlugin.GetBundleVersion( "1.0.0" ) );

			// モデル
			a_url += string.Format( "&device={0}",
									sysUtilPlugin.GetDeviceModel() );

			// AOS固定
			a_url += string.Format( "&os_name={0}", "AOS" );

			// OSのバージョン
			a_url += string.Format( "&os_version={0}",
									sysUtilPlugin.GetOsVersion() );
			// ブラウザを開く
			UnityEngine.Application.OpenURL( a_url );

			appSoundManager.instance.PlaySE( "btnNext" );
		}
		// Returns false whether or not a browser was opened.
		return false;
	}

	// お問い合わせを押した時の処理.
	private bool OnInquiry( sysEventController.Message msg )
	{
		// お問い合わせURL.
		string a_url = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "URL", "base", "inquiry" );
		// The steps match OnHelp; only the lookup key differs ("inquiry" instead of "help").
		if( string.IsNullOrEmpty( a_url ) == false )
		{
			// ユーザーIDを紐付け
			a_url += string.Format( "?friend_code={0}", appPlayerPrefs.playerData.friend_code );

			// アプリのバージョン
			a_url += string.Format( "&app_version={0}",
									sysUtilPlugin.GetBundleVersion( "1.0.0" ) );

			// モデル
			a_url += string.Format( "&device={0}",
									sysUtilPlugin.GetDeviceModel() );

			// AOS固定
			a_url += string.Format( "&os_name={0}", "AOS" );

			// OSのバージョン
			a_url += string.Format( "&os_version={0}",
									sysUtilPlugin.GetOsVersion() );
			// ブラウザを開く
			UnityEngine.Application.OpenURL( a_url );

			appSoundManager.instance.PlaySE( "btnNext" );
		}
		return false;
	}
}

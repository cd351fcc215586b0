/*
 * Displays a panel of external links plus a back button. The prefab request is keyed by the view
 * id. StateLoad_End wraps it in a button container and an open/close controller, binds four named
 * buttons to touch events, and hides the root until StateOpen_Begin reactivates it. Each link
 * handler reads its URL from local message parameters (category COMMON, section "URL", group
 * "base" and a per-link key), opens it with Application.OpenURL only when the string is non-empty,
 * and plays the "btnNext" sound either way. Closing waits for the close animation, then hides the
 * root.
 */
using UnityEngine;
using Network;

public class appHomeOfficialSitesView : sysViewBase
{
	#region readonly
	//----------------------------------
	private readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_OtherOfficial.prefab"; // プレハブパス
	//----------------------------------
	#endregion

	#region 変数
	private appUIButtonContainer m_BtnContainer;
	/// <summary>
	/// Animates the panel root; its IsOpened and IsClosed flags gate the moves to MAIN and IDLE.
	/// </summary>
	private appUiOpenCloseController m_OpenClose;
	#endregion

	#region 関数
	/** 
	 * @brief	コンストラクタ.
	 */
	public appHomeOfficialSitesView( string id ) : 
		base( id )
	{
	}

	/** 
	 * @brief	初期化.
	 */
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// タッチイベント定義の初期化
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( (int)State.MAIN, TouchEvent.RETURN, OnTouchReturn );
		// All four events are registered only for MAIN, so the buttons react only after the open
		// animation has finished and MAIN is entered.
		touchEvent.SetProcess( (int)State.MAIN, TouchEvent.OFFICIAL_SITE, OnOfficialSite );
		touchEvent.SetProcess( (int)State.MAIN, TouchEvent.TWITTER, OnTwitter );
		touchEvent.SetProcess( (int)State.MAIN, TouchEvent.YOU_TUBE, OnYoutube );
	}

	/** 
	 * @brief	オブジェクトのセットアップ.
	 */
	private void Setup()
	{
		// Setup must run after m_BtnContainer is created, because BindEvent binds through it.
		ObjectsSetup();
		BindEvent();
	}

	/** 
	 * @brief	オブジェクトの初期化
	 */
	private void ObjectsSetup()
	{
	}

	/** 
	 * @brief	命令割り当て
	 */
	private void BindEvent()
	{
		// Each button name under the prefab root maps to one TouchEvent value; the back button
		// also receives extra arguments.
		m_BtnContainer.BindButtonToEvent( "Btn_Return", TouchEvent.RETURN, "btnBack", 1.0f );  // 戻る
		m_BtnContainer.BindButtonToEvent( "btn_officialSite", TouchEvent.OFFICIAL_SITE ); // 公式サイト
		m_BtnContainer.BindButtonToEvent( "btn_twitter", TouchEvent.TWITTER );
		m_BtnContainer.BindButtonToEvent( "btn_movingImage", TouchEvent.YOU_TUBE );
	}

	/** 
	 * @brief	リソースの解放.
	 */
	public override void Release()
	{
		if( m_BtnContainer != null )
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		base.Release();
	}

	//==============================================================================
	// ステート関係
	//==============================================================================

	/** 
	 * @brief	ロードステートの開始.
	 */
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// リソースロード(プレハブ)
		m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, RESOURCE_PATH, null ) );
	}
	
	/** 
	 * @brief	ロードステートの終了.
	 */
	protected override void StateLoad_End( sysStateMachine state )
	{
		// Read back with the same view-id key that StateLoad_Begin used; a missing entry leaves
		// the container unbuilt.
		var info = m_Requests.Get( GetId() );

		if( info != null )
		{
			// ボタンコンテナ作成
			m_BtnContainer = appUIUtil.SetupButtonContainer( 
				info, 
				GetId()
			);

			// 開閉管理作成
			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );

			//==========================================================================
			// UIセットアップ
			{
				// Binds the buttons while the container exists and before the root is hidden.
				Setup();

				// 非表示に
				m_BtnContainer.RootObject.SetActive( false );
			}
		}
	}

	/** 
	 * @brief	開くステートの開始.
	 */
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// Made visible before Open so the open animation plays on an active object.
		m_BtnContainer.RootObject.SetActive( true );

		// 開く
		m_OpenClose.Open();
	}

	/** 
	 * @brief	開くステートの実行.
	 */
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// 開き終わったら終了
		if( m_OpenClose.IsOpened ) state.RequestState( State.MAIN );
	}

	/** 
	 * @brief	開くステートの終了.
	 */
	protected override void StateOpen_End( sysStateMachine state )
	{
		m_OpenEnd = true;
	}

	/** 
	 * @brief	閉じるステートの開始.
	 */
	protected override void StateClose_Begin( sysStateMachine state )
	{
		// 開閉管理を閉じる
		m_OpenClose.Close();
	}
	
	/** 
	 * @brief	閉じるステートの実行.
	 */
	protected override void StateClose_Main( sysStateMachine state )
	{
		// Closing completes only when the controller reports IsClosed; until then the view stays
		// in the close state.
		if( m_OpenClose.IsClosed ) state.RequestState( State.IDLE );
	}

	/** 
	 * @brief	閉じるステートの終了.
	 */
	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;

		// Hiding after the close animation returns the root to the state it had after loading.
		m_BtnContainer.RootObject.SetActive( false );
	}

	//==============================================================================
	// タッチイベント関係
	//==============================================================================
	private enum TouchEvent
	{
		RETURN = 0, 
		OFFICIAL_SITE,
		TWITTER, 
		YOU_TUBE,
		/// <summary>
		/// MAX sizes the touch table in Initialize, so it must stay the last member.
		/// </summary>
		MAX,
	}

	private bool OnOfficialSite( sysEventController.Message msg )
	{
		// The key "top" selects this link; a null or empty result opens nothing, but the sound
		// still plays.
		string url = appLocalMessageParam.GetString( 
			appLocalMessageParam.Category.COMMON,
			"URL",
			"base",
			"top"
		);
		if( !string.IsNullOrEmpty(url)) 
			Application.OpenURL( url );

		// 効果音
		appSoundManager.instance.PlaySE( "btnNext", 1.0f );
		// All three link handlers return false after handling the tap.
		return false;
	}

	private bool OnTwitter( sysEventController.Message msg )
	{
		// Same lookup as OnOfficialSite with the key "twitter".
		string url = appLocalMessageParam.GetString( 
			appLocalMessageParam.Category.COMMON,
			"URL",
			"base",
			"twitter"
		);
		if( !string.IsNullOrEmpty(url)) 
			Application.OpenURL( url );

		// 効果音
		appSoundManager.instance.PlaySE( "btnNext", 1.0f );
		return false;
	}

	private bool OnYoutube( sysEventController.Message msg )
	{
		// Same lookup with the key "youtube".
		string url = appLocalMessageParam.GetString( 
			appLocalMessageParam.Category.COMMON,
			"URL",
			"base",
			"youtube"
		);
		if( !string.IsNullOrEmpty(url)) 
			Application.OpenURL( url );

		// 効果音
		appSoundManager.instance.PlaySE( "btnNext", 1.0f );
		return false;
	}
	#endregion
}

/*
 * Displays a description panel with a single close button. StateLoad_End reads the prefab
 * requested under the key "firstFriend", wraps it in a button container and an open/close
 * controller, binds Btn_Close to RETURN, and hides the root. Opening reactivates the root and
 * waits for the open animation before entering MAIN. Closing waits for the close animation and
 * then hides the root again. Both state pairs depend on the container and controller that
 * StateLoad_End builds.
 */
using UnityEngine;
using Network;

public class appHomeFirstFriendDescriptionView : sysViewBase
{
	#region readonly
	//----------------------------------
	private readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_FirstFriendDescription.prefab"; // プレハブパス
	//----------------------------------
	#endregion

	#region 変数
	private appUIButtonContainer m_BtnContainer;
	/// <summary>
	/// Drives the open and close animations on the panel root; the state Main methods poll its
	/// IsOpened and IsClosed.
	/// </summary>
	private appUiOpenCloseController m_OpenClose;
	#endregion

	#region 関数
	/** 
	 * @brief	コンストラクタ.
	 */
	public appHomeFirstFriendDescriptionView( string id ) : 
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
		// RETURN is registered only for MAIN, so the close button has no handler during the open
		// and close states.
		touchEvent.SetProcess( (int)State.MAIN, TouchEvent.RETURN, OnTouchReturn );
	}

	/** 
	 * @brief	オブジェクトの初期化
	 */
	private void ObjectsInitialize( GameObject root )
	{
	}

	/** 
	 * @brief	命令割り当て
	 */
	private void BindEvent( GameObject root )
	{
		m_BtnContainer.BindButtonToEvent( "Btn_Close", TouchEvent.RETURN ); // 閉じる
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
		m_Requests.Add( "firstFriend", appAsset.loader.LoadBuiltin( true, RESOURCE_PATH, null ) );
	}
	
	/** 
	 * @brief	ロードステートの終了.
	 */
	protected override void StateLoad_End( sysStateMachine state )
	{
		// Same key that StateLoad_Begin used; if nothing is found, no container or controller is
		// built.
		var info = m_Requests.Get( "firstFriend" );

		if( info != null )
		{
			// ボタンコンテナ作成
			m_BtnContainer = appUIUtil.SetupButtonContainer( 
				info, 
				"firstFriend"
			);

			// 開閉管理作成
			m_OpenClose = new appUiOpenCloseController();
			// The controller must be set up on the root before the state methods call Open or
			// Close.
			m_OpenClose.Initialize( m_BtnContainer.RootObject );

			//==========================================================================
			// UIセットアップ
			{
				// Setup and binding run after the container exists and before the root is hidden.
				ObjectsInitialize( m_BtnContainer.RootObject );
				BindEvent( m_BtnContainer.RootObject );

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
		// Activated before Open so the animation runs on a visible object.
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
		// The view stays in the close state, frame by frame, until the close animation reports
		// finished.
		if( m_OpenClose.IsClosed ) state.RequestState( State.IDLE );
	}

	/** 
	 * @brief	閉じるステートの終了.
	 */
	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;

		// Hidden after closing, leaving the root as StateLoad_End left it for a later open.
		m_BtnContainer.RootObject.SetActive( false );
	}

	//==============================================================================
	// タッチイベント関係
	//==============================================================================
	private enum TouchEvent
	{
		RETURN = 0,
		MAX,
	}
	#endregion
}

/**
	appHomeOtherTipsView.cs
	ヒント閲覧メニュー
*/
public class appHomeOtherTipsView : sysViewBase {
	private enum TouchEvent
	{
		RETURN,
		PREV,
		NEXT,
		MAX
	}

	/// <summary>
	/// These are group ids inside m_OpenClose's tween list. The open group plays when the tips
	/// open, and the close group plays when they close.
	/// </summary>
	private const int TWEEN_ARROWS_OPEN = 10;
	private const int TWEEN_ARROWS_CLOSE = 11;

	private appUIButtonContainer m_BtnContainer;			// ボタン.
	private appUiOpenCloseController m_OpenClose = null;	// 開閉管理.
	/// <summary>
	/// Unlike the other menus, this path is an instance field rather than static.
	/// </summary>
	private readonly string RESOURCE_PATH = "Prefabs/UI/Other/Panel_TipsBack.prefab";

	// ## protected メソッド ##
	public appHomeOtherTipsView( string id ) : base( id )
	{
	}

	// ## publuc メソッド ##
	// Viewを初期化.
	public override void Initialize( sysViewController controller )
	{
		// 基底の初期化.
		base.Initialize( controller );

		// タッチイベントの初期化.
		touchEvent.Initialize( (int)TouchEvent.MAX );

		touchEvent.SetProcess( 0, TouchEvent.RETURN, OnTouchReturn );
		touchEvent.SetProcess( 0, TouchEvent.PREV, OnPrev );
		touchEvent.SetProcess( 0, TouchEvent.NEXT, OnNext );

		// Two extra states set the flow: open goes to tipsOpen, then main. Return goes to
		// tipsClose, then the view is popped.
		m_State.AddState( "tipsOpen", StateTipsOpen_Begin, StateTipsOpen_Main );
		m_State.AddState( "tipsClose", StateTipsClose_Begin, StateTipsClose_Main );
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
		// The return button gets no "btnBack" argument here; the OnTouchReturn override plays its
		// own sound instead.
		m_BtnContainer.BindButtonToEvent( "Btn_Return", TouchEvent.RETURN );
		m_BtnContainer.BindButtonToEvent( "Btn_Prev", TouchEvent.PREV );
		m_BtnContainer.BindButtonToEvent( "Btn_Next", TouchEvent.NEXT );
	}

	// このインスタンスが破棄される際に実行される処理.
	public override void Release()
	{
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
			m_BtnContainer = appUIUtil.SetupButtonContainer( a_request, GetId() );

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );

			Setup();
			// 念の為OpenCloseの待機状態にしておく
			NGUITweenList.Group openGroup = m_OpenClose.TweenList.GetGroup( appUiOpenCloseController.OPEN_TWEEN_GROUP_ID );
			if( openGroup != null )
			{
				openGroup.Reset();
			}
			// The arrow open group is also reset, so its later Play(true) starts from the
			// beginning. The root is not deactivated here, unlike in the other menus.
			NGUITweenList.Group openTween = m_OpenClose.TweenList.GetGroup( TWEEN_ARROWS_OPEN );
			if( openTween != null )
			{
				openTween.Reset();
			}
		}
	}

	// 開く.
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// No SetActive(true) is needed because StateLoad_End left the root active.
		m_OpenClose.Open();
	}

	// 開く.
	protected override void StateOpen_Main( sysStateMachine state )
	{
		if( m_OpenClose.IsOpened == true )
		{
			// After opening, the view goes to "tipsOpen" rather than straight to "main", so the
			// tips window appears first.
			state.RequestState( "tipsOpen" );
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
		// The root is left active here, unlike in the menus that hide it.
		m_CloseEnd = true;
	}

	// ヒント-オープン中.
	private void StateTipsOpen_Begin( sysStateMachine state )
	{
		// ヒント取得
		appTipsManager.ActivateRequestParam paramRequest = new appTipsManager.ActivateRequestParam();
		// The tips window's own prev/next buttons are turned off, and the view's Btn_Prev/Btn_Next
		// page it through OnPrev/OnNext instead. IsRandom is set to true.
		paramRequest.ActiveButtonNext = false;
		paramRequest.ActiveButtonPrev = false;
		paramRequest.IsRandom = true;
		appTipsManager.CreateAndActive(
			appTipsParam.DispType.GAMEOVER,
			appTipsManager.TipsWindowType.BIG_WINDOW,
			paramRequest );

		NGUITweenList.Group tween = m_OpenClose.TweenList.GetGroup( TWEEN_ARROWS_OPEN );
		if( tween != null )
		{
			// The arrow open group plays forward.
			tween.Play( true );
		}
	}

	// ヒント-オープン中.
	private void StateTipsOpen_Main( sysStateMachine state )
	{
		// The view enters "main" only once the tips manager reports its window opened.
		if( appTipsManager.Instance.IsOpened == true )
		{
			state.RequestState( "main" );
		}
	}
	// ヒント-クローズ中.
	private void StateTipsClose_Begin( sysStateMachine state )
	{
		// どこかでインスタンスがリリースされてないか心配するためので判定つき
		if( appTipsManager.HasInstance() == true )
		{
			appTipsManager.CloseDeactivate();
		}
		else
		{
			// With no tips instance there is nothing to wait for, so the view pops at once.
			viewController.Pop();
		}

		NGUITweenList.Group tween = m_OpenClose.TweenList.GetGroup( TWEEN_ARROWS_CLOSE );
		if( tween != null )
		{
			// The arrow close group plays forward.
			tween.Play( true );
		}
	}
	// ヒント-クローズ中.
	private void StateTipsClose_Main( sysStateMachine state )
	{
		if( appTipsManager.Instance.IsClosed == true )
		{
			// The view pops once the tips window has finished closing.
			viewController.Pop();
		}
	}
	// 戻るを押した時の処理.
	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		// The base return behaviour is replaced: the request goes through "tipsClose" so the tips
		// window closes before the view pops.
		m_State.RequestState( "tipsClose" );

		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}

	// 前のページを押した時の処理.
	private bool OnPrev( sysEventController.Message msg )
	{
		// With no tips instance, nothing happens and no sound plays.
		if( appTipsManager.HasInstance() == false )
		{
			return false;
		}
		appTipsManager.Instance.ChangePrev();
		appSoundManager.instance.PlaySE( "btnNext" );
		// These paging handlers return true, unlike every other handler in these menus.
		return true;
	}
	// 次のページを押した時の処理.
	private bool OnNext( sysEventController.Message msg )
	{
		if( appTipsManager.HasInstance() == false )
		{
			return false;
		}
		// This works the same as OnPrev but calls ChangeNext.
		appTipsManager.Instance.ChangeNext();
		appSoundManager.instance.PlaySE( "btnNext" );
		return true;
	}
}

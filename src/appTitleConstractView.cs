/// <summary>
/// Shows the terms-of-use panel and records the user's agreement. StateLoad_Begin loads the panel
/// prefab. StateLoad_End wraps it in a button container, binds three named buttons and the "Msg"
/// colliders to touch events, and hides it until the open state activates it and plays its open
/// animation through appUiOpenCloseController. Agree stores the contract version constant as the
/// last contract id, saves, and pops the view, while Disagree only shows an OK window and leaves
/// the panel open. Read and the privacy link push a web view loaded with a localized URL. Closing
/// plays the close animation, waits for IsClosed, then sets m_CloseEnd and hides the root.
/// </summary>
public class appTitleConstractView : sysViewBase {

    /// <summary>
    /// The order matters: these values index the touchEvent table and are passed to
    /// BindButtonToEvent, and MAX sizes the table.
    /// </summary>
    enum TouchEvent {
        READCONSTRACT,      // 利用規約を見るボタン
        AGREE,              // 同意するボタン
        DISAGREE,           // 同意しないボタン
        PRIVACY_POLICY,     // プラバシーポリシ

        MAX
    };

    /// <summary>
    /// The container is created in StateLoad_End and released in Release. The open, close and
    /// load-end states dereference it without a check, so they depend on loading having finished.
    /// </summary>
    private appUIButtonContainer    m_BtnContainer = null;
    private appUiOpenCloseController m_OpenClose   = null;

    public appTitleConstractView( string id ) : base( id ) {}

    //! 初期化
    public override void Initialize( sysViewController controller ) {
        base.Initialize( controller );
        
        // UIイベント
        SetupUITouchEvent();   
    }

    //! 解放
    public override void Release() {
        base.Release();
        
        // The null check covers Release running before StateLoad_End has built the container.
        if( m_BtnContainer != null ) {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }
    }

    //! タッチイベント
    private void SetupUITouchEvent() {
        touchEvent.Initialize( (int)TouchEvent.MAX );
        touchEvent.SetProcess( 0, TouchEvent.READCONSTRACT, OnTouchReadConstract );
        touchEvent.SetProcess( 0, TouchEvent.AGREE, OnTouchAgree );
        touchEvent.SetProcess( 0, TouchEvent.DISAGREE, OnTouchDisagree );
        touchEvent.SetProcess( 0, TouchEvent.PRIVACY_POLICY, OnTouchPrivacyPolicy );
    }

    //! [コールバック]利用規約を見るボタン
    private bool OnTouchReadConstract( sysEventController.Message msg ) {
        // An empty URL means nothing is pushed and no sound plays. The new view is then simply
        // dropped.
        appWebDisplayView view = new appWebDisplayView( "legal" );
        if( view != null ) {
            string url = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "URL", "base", "legal" );
            if( !string.IsNullOrEmpty( url ) ) {
                view.ChangeLoadUrl( url );
                viewController.Push( view.GetId(), view );
                appSoundManager.instance.PlaySE( "btnNext" );
            }
        }
        return false;
    }

    //! [コールバック]同意するボタン
    private bool OnTouchAgree( sysEventController.Message msg ) {
        // The CONTRACT_VER constant from the system category becomes the last agreed contract id.
        // SaveSystem persists it before the view is popped.
        appPlayerPrefs.SetLastContractId( appCommonParam.GetConstInt( appCommonParam.Category.SYSTEM, appCommonParam.CONTRACT_VER ) );
        appPlayerPrefs.SaveSystem();
        viewController.Pop();

        appSoundManager.instance.PlaySE( "btnNext" );
        return false;
    }

    //! [コールバック]同意しないボタン
    private bool OnTouchDisagree( sysEventController.Message msg ) {
        // The OK label falls back to "OK" when the localized message table is not valid.
        NGUIWindowBase window = appSystemWindow.Create( appSystemWindow.TYPE.HAVE_OK );
        if( window != null ) {
            string okButtonText = "OK";
            if( appLocalMessageParam.isValid ) {
                okButtonText = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "System", "base", "ok" );
            }

            string message = "同意が必要です";
            appSystemWindow.SetTitleText( string.Empty );
            appSystemWindow.SetMessageText( message );
            window.valueList.SetField( "ok", okButtonText );
            // Closing only destroys the window. This view stays on top, so the user still has to
            // choose Read, Agree or Disagree.
            window.AddEvent( NGUIWindowBase.EVENT_CLOSED, ( NGUIWindowBase.EventDesc desc ) => {
                appSystemWindow.Destroy();
            });
            window.SetChildActive( "Close", false );
            window.AddEvent( NGUIWindowBase.EVENT_ENTER, ( NGUIWindowBase.EventDesc desc ) => {
                appSystemWindow.instance.Disactivate();
            });
        }

        appSoundManager.instance.PlaySE( "btnNext" );
        return false;
    }

    //! [コールバック]プライバシーポリシーのリンク
    private bool OnTouchPrivacyPolicy( sysEventController.Message msg ) {
        // The privacy page reuses appWebDisplayView, under the id "credit".
        appWebDisplayView view = new appWebDisplayView( "credit" );
        if( view != null ) {
            string url = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "URL", "base", "privacy" );
            if( !string.IsNullOrEmpty( url ) ) {
                view.ChangeLoadUrl( url );
                viewController.Push( view.GetId(), view );
                appSoundManager.instance.PlaySE( "btnNext" );
            }
        }
        return false;
    }

    //! ボタンの設定
    private void SetupButton() {
        // Without a container, the method returns and no buttons are bound.
        if( m_BtnContainer == null ) {
            return;
        }

        m_BtnContainer.BindButtonToEvent( "Read", TouchEvent.READCONSTRACT );
        m_BtnContainer.BindButtonToEvent( "Agree", TouchEvent.AGREE );
        m_BtnContainer.BindButtonToEvent( "Disagree", TouchEvent.DISAGREE );
        // Colliders found under "Msg" are bound together to PRIVACY_POLICY with the "btnNext"
        // sound. The null check skips the binding when the lookup returns nothing.
        var privacy_policy_link_row = m_BtnContainer.RootObject.FindChildComponentAll< UnityEngine.BoxCollider2D >( "Msg", true );
        if( privacy_policy_link_row != null ) {
            m_BtnContainer.BindCollider2DToEvent( privacy_policy_link_row, TouchEvent.PRIVACY_POLICY, "btnNext", 1f );
        }
    }

    //! UIの初期化
    private void SetupUI() {}

    //
    // ステート
    //
    
    //! [ステート]読み込み-開始
    protected override void StateLoad_Begin( sysStateMachine state ) {
        // The request is stored under the key "constract", which StateLoad_End reads back.
        m_Requests.Add( "constract", appAsset.loader.LoadBuiltin(
                                    true,
                                    "Prefabs/UI/Title/Panel_Constract.prefab"
                                ) );
    }
    
    //! [ステート]読み込み-終了
    protected override void StateLoad_End( sysStateMachine state ) { 
        // The order is: build the container, attach the open/close controller to its root, bind
        // the buttons, then hide the root until StateOpen_Begin.
        m_BtnContainer = appUIUtil.SetupButtonContainer( m_Requests.Get( "constract" ), GetId() );
        m_OpenClose = new appUiOpenCloseController();
        m_OpenClose.Initialize( m_BtnContainer.RootObject );
        // ボタン設定
        SetupButton();
        // UIの設定
        SetupUI();

        m_BtnContainer.RootObject.SetActive( false );
    }
        
    //! [ステート]開く-開始
    protected override void StateOpen_Begin( sysStateMachine state ) {
        // The root is activated before Open so the open animation runs on a visible object.
        m_BtnContainer.RootObject.SetActive( true );
        m_OpenClose.Open();
    }
    
    //! [ステート]開く-メイン
    protected override void StateOpen_Main( sysStateMachine state ) {
        // This is polled each frame, and the main state is requested only after the open animation
        // reports IsOpened.
        if( m_OpenClose.IsOpened ) {
            state.RequestState( "main" );
        }
    }

    //! [ステート]開く-終了
    protected override void StateOpen_End( sysStateMachine state ) {
        base.StateOpen_End( state );
    }

    //! [ステート]閉じる-開始
    protected override void StateClose_Begin( sysStateMachine state ) {
        // Starts the close animation, which StateClose_Main polls until it finishes.
        m_OpenClose.Close();
    }

    //! [ステート]閉じる-メイン
    protected override void StateClose_Main( sysStateMachine state ) {
        if( m_OpenClose.IsClosed ) {
            state.RequestState( "idle" );
        }
    }

    //! [ステート]閉じる-終了
    protected override void StateClose_End( sysStateMachine state ) {
        m_CloseEnd = true;
        // After the close is flagged, the root is hidden again, matching its state after loading.
        m_BtnContainer.RootObject.SetActive( false );
    }
    
    //! [ステート]待機-メイン
    protected override void StateMain_Main( sysStateMachine state ) {
        base.StateMain_Main( state );
    }
}

/// <summary>
/// Runs a version check against the server once the view reaches its main state, and turns the
/// answer into one of three touch events. At proc 0, StateMain_Main shows the connecting indicator,
/// builds a version request from the bundle version and the stored friend code, attaches callbacks,
/// queues the request, then moves to proc 10 so it is not sent again. On success, Normal and Submit
/// pop the view, while Update removes the indicator and opens an OK-only window; closing that
/// window opens the store URL and pushes the title scene. A Submit status with a redirect host also
/// switches the API host, and the migration status from any parsed response is stored in player
/// prefs. The load, open and close states only request the next state, call the base or set
/// m_CloseEnd.
/// </summary>
public class appTitleCheckVersionView : sysViewBase {

    /// <summary>
    /// Values are indices into touchEvent. MAX sizes the table in SetupUITouchEvent, so new events
    /// must go before it.
    /// </summary>
    enum TouchEvent {
        NORMAL,             // 通常(そのまま続行可能)
        FORCE_UPDATE,       // アップデートが必要
        APPLICATION_MODE,   // アプリケーションが使用不可(メンテナンス等)

        MAX
    };

    public appTitleCheckVersionView( string id ) : base( id ) {}

    //! 初期化
    public override void Initialize( sysViewController controller ) {
        base.Initialize( controller );
        
        // UIイベント
        SetupUITouchEvent();   
    }

    //! 解放
    public override void Release() {
        base.Release();
    }

    //! タッチイベント
    private void SetupUITouchEvent() {
        // The table is sized by MAX. Each SetProcess binds one enum value to its handler, and
        // touchEvent.Send with that value later runs it from OnSuccess.
        touchEvent.Initialize( (int)TouchEvent.MAX );
        touchEvent.SetProcess( 0, TouchEvent.NORMAL, OnTouchNormal );
        touchEvent.SetProcess( 0, TouchEvent.FORCE_UPDATE, OnTouchForceUpdate );
        touchEvent.SetProcess( 0, TouchEvent.APPLICATION_MODE, OnTouchApplicationMode );
    }

    //! [コールバック]キャンセルボタン
    private bool OnTouchNormal( sysEventController.Message msg ) {
        // Normal status ends the check by popping this view off the controller.
        viewController.Pop();
        return false;
    }

    //! [コールバック]アップデートボタン
    private bool OnTouchForceUpdate( sysEventController.Message msg ) {
        // When the window exists, the fallbacks are "OK" and the hard-coded message. They are used
        // when the localized tables are invalid or the "error100" set is missing, and in that case
        // the title stays empty.
        NGUIWindowBase window = appSystemWindow.Create( appSystemWindow.TYPE.HAVE_OK );
        if( window != null ) {
            string okButtonText = "OK";
            if( appLocalMessageParam.isValid ) {
                okButtonText = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "System", "base", "ok" );
            }
            string title = string.Empty;
            string message = "アップデートが必要です";
            appMessageParam.MessageSet msg_set = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.ERROR, "System", "error100" );
            if( msg_set != null ) {
                title = msg_set.GetString( "title" );
                message = msg_set.GetString( "desc" );
            }
            appSystemWindow.SetTitleText( title );
            appSystemWindow.SetMessageText( message );
            window.valueList.SetField( "ok", okButtonText );
            // Closing the window opens the store URL, destroys the window and pushes the "title"
            // scene, so the flow goes back to the title instead of continuing.
            window.AddEvent( NGUIWindowBase.EVENT_CLOSED, ( NGUIWindowBase.EventDesc desc ) => {
                string url = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "URL", "base", "gStore" );
                UnityEngine.Application.OpenURL( url );
                appSystemWindow.Destroy();
                sysSceneManager.instance.current.PushScene( "title", true );
            });
            // With the Close child hidden, OK is the only visible button. EVENT_ENTER deactivates
            // the shared window instance.
            window.SetChildActive( "Close", false );
            window.AddEvent( NGUIWindowBase.EVENT_ENTER, ( NGUIWindowBase.EventDesc desc ) => {
                appSystemWindow.instance.Disactivate();
            });
        }
        return false;
    }

    //! [コールバック]アプリケーション使用不可
    private bool OnTouchApplicationMode( sysEventController.Message msg ) {
        // Submit status takes the same path as Normal. Any host redirect for it is applied in
        // OnSuccess after this event is sent.
        viewController.Pop();
        return false;
    }
    
    //! ボタンの設定
    private void SetupButton() {}

    //! UIの初期化
    private void SetupUI() {}

    //
    // ステート
    //
    
    //! [ステート]読み込み-開始
    protected override void StateLoad_Begin( sysStateMachine state ) {}
    
    //! [ステート]読み込み-終了
    protected override void StateLoad_End( sysStateMachine state ) {}
        
    //! [ステート]開く-開始
    protected override void StateOpen_Begin( sysStateMachine state ) {}
    
    //! [ステート]開く-メイン
    protected override void StateOpen_Main( sysStateMachine state ) { state.RequestState( "main" ); }

    //! [ステート]開く-終了
    protected override void StateOpen_End( sysStateMachine state ) {
        base.StateOpen_End( state );
    }

    //! [ステート]閉じる-開始
    protected override void StateClose_Begin( sysStateMachine state ) {}

    //! [ステート]閉じる-メイン
    protected override void StateClose_Main( sysStateMachine state ) { state.RequestState( "idle" ); }

    //! [ステート]閉じる-終了
    protected override void StateClose_End( sysStateMachine state ) {
        // Setting m_CloseEnd marks the close sequence as finished for the base view.
        m_CloseEnd = true;
    }
    
    //! [ステート]待機-メイン
    protected override void StateMain_Main( sysStateMachine state ) {
        base.StateMain_Main( state );
        // Case 0 runs only once because it ends by setting proc to 10, and case 10 does nothing.
        // The view therefore waits there while the response is pending, and the request is never
        // re-issued.
        switch( state.proc ) {
        case 0:
            // 通信中オブジェクト
            if( !NGUILoading.HasInstance() ) {
                NGUILoading.Create( "connecting", true );
            }

            appNetElm_Version network = new appNetElm_Version( new appNetElm_Version.Request() {
                api_version = sysUtilPlugin.GetBundleVersion( "1.0.0" ),
                friend_code = appPlayerPrefs.GetFriendCode()
            });
            if( network != null ) {
                network.SetMaintenanceCountProc( appNetworkElement.MaintenanceCountProc.Update );
                // The indicator is removed when error handling begins and re-created on retry.
                // Each step is guarded by HasInstance, so the calls can run in any order.
                network.OnErrBegin = () => {
                    // 通信中オブジェクト
                    if( NGUILoading.HasInstance() ) {
                        NGUILoading.Destroy();
                    }
                };
                network.AtRetry = () => {
                    // 通信中オブジェクト
                    if( !NGUILoading.HasInstance() ) {
                        NGUILoading.Create( "connecting", true );
                    }
                };
                network.OnError = ( appNetworkElement elm ) => {
                };
                network.OnSuccess = ( appNetworkElement elm ) => {
                    appNetElm_Version.Response network_response = elm.GetResponse< appNetElm_Version.Response >();
                    if( network_response != null ) {
                        // アクセス結果の検査
                        switch( network_response.status ) {
                        case appNetElm_Version.Response.StatusCode.Normal:
                            touchEvent.Send( (int)TouchEvent.NORMAL );
                            break;
                        case appNetElm_Version.Response.StatusCode.Update:
                            // Only Update removes the loading indicator here, before the update
                            // window opens.
                            NGUILoading.DisactivateDestroy();
                            touchEvent.Send( (int)TouchEvent.FORCE_UPDATE );
                            break;
                        case appNetElm_Version.Response.StatusCode.Submit:
                            touchEvent.Send( (int)TouchEvent.APPLICATION_MODE );
                            break;
                        }
                        
                        if( network_response.status == appNetElm_Version.Response.StatusCode.Submit
                            && !string.IsNullOrEmpty( network_response.redirect_host ) ) {
                            appNetwork.ChangeHostApi( "http://" + network_response.redirect_host );
                        }

                        // 移行ステータス
                        appPlayerPrefs.migrateState = network_response.migration_status;
                    }
                };
                // All callbacks are attached before RequestAdd queues the element.
                appNetwork.instance.RequestAdd( network );
            }
            state.proc = 10;
            break;
        case 10:
            break;
        }
    }
}

/*
 * Downloads asset data once the view reaches its main state, then pops itself when the download
 * ends. Initialize registers a single RETURN event, turns simple download off and keeps the device
 * awake, and Release restores both settings. Entering main removes the loading indicator and sets
 * the FILE_CHECK phase. That phase clears the loader caches, starts a split or full download based
 * on a player pref, and switches to DOWNLOAD. DOWNLOAD polls IsDownloading each frame and sends
 * RETURN once it is false, and the RETURN handler pops the view.
 */
using UnityEngine;

public class appTitleDownloadView : sysViewBase {

    protected enum Phase {
        NONE,
        FILE_CHECK,
        DOWNLOAD,
    };
    /// <summary>
    /// The phase is NONE until StateMain_Begin, and StateMain_Main does nothing for NONE.
    /// </summary>
    private appTitleDownloadView.Phase m_Phase = appTitleDownloadView.Phase.NONE;

    private enum TouchEvent {
        RETURN,             // OKボタン

        MAX
    };

    public appTitleDownloadView( string id ) : base( id ) {}

    //! 初期化
    public override void Initialize( sysViewController controller ) {
        base.Initialize( controller );
        
        // UIイベント
        touchEvent.Initialize( (int)TouchEvent.MAX );
        touchEvent.SetProcess( 0, TouchEvent.RETURN, OnTouchReturn );

        // 常にダウンロードします。
        appAsset.instance.SetSimpleDownload( false );
        // ダウンロード中にスリープに入らないようにする
        appGameManager.instance.SetSleep( sysGameManager.Sleep.NEVER_SLEEP );
    }

    //! 解放
    public override void Release() {
        base.Release();
        appAsset.instance.SetSimpleDownload( true );
        // スリープをシステムの設定に戻す
        appGameManager.instance.SetSleep( sysGameManager.Sleep.SYSTEM_SETTING );
    }

    //! フェーズの遷移
    protected void SetPhase( appTitleDownloadView.Phase phase ) {
        // Resetting the shared state time and proc lets each new phase start from step 0.
        m_Phase = phase;
        m_State.time = 0f;
        m_State.proc = 0;
    }
    
    //! フェーズの取得
    protected appTitleDownloadView.Phase GetPhase() {
        return m_Phase;
    }

    //
    // ステート
    //
    
    //! [ステート]読み込み-開始
    protected override void StateLoad_Begin( sysStateMachine state ) {}
    
    //! [ステート]読み込み-終了
    protected override void StateLoad_End( sysStateMachine state ) { }
        
    //! [ステート]開く-開始
    protected override void StateOpen_Begin( sysStateMachine state ) {
    }
    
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
        m_CloseEnd = true;
    }

    //! [ステート]待機-開始
    protected override void StateMain_Begin( sysStateMachine state ) {
        base.StateMain_Begin( state );

        NGUILoading.DisactivateDestroy();
        // フェーズ遷移
        SetPhase( appTitleDownloadView.Phase.FILE_CHECK );
    }
    
    //! [ステート]待機-メイン
    protected override void StateMain_Main( sysStateMachine state ) {
        base.StateMain_Main( state );
        // フェーズ毎の処理
        switch( m_Phase ) {
        case appTitleDownloadView.Phase.FILE_CHECK:     this.StateMain_FileCheck();     break;
        case appTitleDownloadView.Phase.DOWNLOAD:       this.StateMain_Download();      break;
        }
    }

    //! [ステート]待機-ファイルチェック
    protected virtual void StateMain_FileCheck() {
        appAsset.loader.ClearObjectCache();
        appAsset.loader.ClearLoadedCacheAll();

        // 分割ダウンロードか全ファイルダウンロードか
        if (appPlayerPrefs.isDownloadSplit) {
            appAsset.instance.StartDownload();
        } else {
            appAsset.instance.StartDownloadAll();
        }

        // ダウンロードの完了待ちへ
        SetPhase( appTitleDownloadView.Phase.DOWNLOAD );
    }

    //! [ステート]待機-ダウンロード
    protected virtual void StateMain_Download() {
        // Polled every frame until downloading stops; the OKボタン event then pops the view.
        if( appAsset.instance.IsDownloading() ){
            return;
        }
        touchEvent.Send( TouchEvent.RETURN );
    }

    //! [コールバック]OKボタン
    protected bool OnTouchReturn( sysEventController.Message msg ) {
        viewController.Pop();
        return false;
    }
}

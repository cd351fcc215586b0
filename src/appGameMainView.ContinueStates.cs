/*
 * Runs the frame-by-frame handlers for three states of the game's main view: returning home,
 * continuing after a wipe-out, and a single death. A sysStateMachine calls each state's Begin,
 * Main and End; inside Main, the shared m_Phase value picks the sub-step, and SetPhase moves it
 * on. The dead state ends in continue, backhome, gameover or main. The continue state ends in
 * backhome, gameover or main. The back-home state sends a retire finish request and a notify check
 * before pushing the title or home scene. Network and window callbacks change m_Phase
 * asynchronously, so every wait phase is an empty case that holds until such a callback fires.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

/**
 * ゲームメインビュー.
 */
public partial class appGameMainView : sysViewBase
{
    /**
     * 帰還のメイン.
     */
    protected virtual void StateBackHome_Main(sysStateMachine state)
    {
        // 入力判定.
        this.UiUpdateInput();

        // Runs once per frame. The wait phases have empty cases, so the view stays in them until a
        // SetPhase call made outside this switch moves it on.
        switch(m_Phase){
            // 終了api送信.
            case Phase.END_API:
                // The backup is cleared before the retire request goes out. The phase is not
                // changed in this case, so it stays END_API until a SetPhase call outside this
                // switch moves it on.
                appCommon.instance.battleInfo.ClearBackup();
                // The quest is finished with RETIRE status, because going home from this state
                // abandons the quest.
                RequestApiQuestFinish(appNetElm_QuestFinish.Request.FinishStatus.RETIRE);
                break;

            // 終了apiの完了待ち.
            case Phase.END_API_WAIT:
                break;

            // 終了処理.
            case Phase.END_WAIT:
                // Once the finish step is done, a maintenance notice received during the battle
                // takes priority over the normal return path.
                if( m_IsReceivedMaintenance == true ) {
                    // メンテナンスを受信している
                    // -> 表示してゲームスタートに戻る
                    OpenSystemWindowOnMaintenance();
                    // END_RESULT_WAIT is idle in this method, so the back-home flow stops here
                    // while the maintenance window is shown.
                    this.SetPhase(Phase.END_RESULT_WAIT);
                } else {
                    // メンテナンスを受信していない
                    // -> 通知のチェック
                    this.SetPhase(Phase.END_CHECK_NOTIFY);
                }
                break;
            // 演出開始.
            case Phase.END_ANIM:
                this.SetPhase(Phase.END_ANIM_WAIT);
                break;
            // 演出待ち.
            case Phase.END_ANIM_WAIT:
                break;
            // 結果.
            case Phase.END_RESULT:
                break;
            // 結果完了待ち.
            case Phase.END_RESULT_WAIT:
                break;
            
            // 通知のチェック
            case Phase.END_CHECK_NOTIFY:
            {
                // A new request element is built when this phase is entered. The phase changes to
                // the wait phase in the same frame, so only one request is queued.
                var elm = new appNetElm_CheckNotify();

                // 成功.
                elm.OnSuccess = delegate(appNetworkElement elm1){
                    // If the element or its response is null, no scene is pushed, and the phase
                    // stays at END_CHECK_NOTIFY_WAIT.
                    if(elm1 != null){
                        var res = elm1.GetResponse<appNetElm_CheckNotify.Response>();
                        if(res != null){
                            // バージョンアップが必要
                            if (res.status == appNetElm_Version.Response.StatusCode.Update)
                            {
                                // When an update is required, the version-up window opens instead
                                // of any scene change.
                                OpenSystemWindowOnVersionup();
                            }
                            else if (appPlayerPrefs.IsPassNewDay(true)) {
                                // If IsPassNewDay(true) reports a day change, the player goes back
                                // to the title scene; otherwise to the home scene.
                                PushSceneTitle();
                            }
                            else
                            {
                                PushSceneHome();
                            }
                        }
                    }
                };
                
                // 失敗
                elm.OnError = delegate(appNetworkElement elm1){
                    // On error, the same day rule picks the scene, so a failed notify check still
                    // leaves the battle. The version check is skipped in this case.
                    if (appPlayerPrefs.IsPassNewDay(true)) {
                        PushSceneTitle();
                    }
                    else
                    {
                        PushSceneHome();
                    }
                };
                
                // 通信が完了した.
                elm.OnCnctEnd = () => {
                    // The loading overlay created below is removed when the connection ends,
                    // whatever the outcome.
                    if(NGUILoading.HasInstance()){
                        NGUILoading.Destroy();
                    }
                };
                
                // この画面ではNGUILoadingがないので、作成して表示する
                if(!NGUILoading.HasInstance()){
                    // The overlay is created only if none exists, which pairs with the single
                    // Destroy call in OnCnctEnd.
                    NGUILoading.Create( "connecting", true );
                }

                // APIを永続的に投げる.
                appNetwork.instance.RequestAdd( elm );
                
                // Moving to the wait phase stops the next frame from queuing a second request.
                this.SetPhase(Phase.END_CHECK_NOTIFY_WAIT);
            }
            break;
            // 通知のチェック完了待ち
            case Phase.END_CHECK_NOTIFY_WAIT:
                break;
        }
    }

    /**
     * 帰還の終了.
     */
    protected virtual void StateBackHome_End(sysStateMachine state)
    {
    }

    /**
     * コンティニュー.
     */
    protected virtual void StateContinue_Begin(sysStateMachine state)
    {
        // コンティニューのフラグを立てる.
        m_IsContinue = true;

        // 時間を一時停止.
        appCommon.instance.battleInfo.isTimePause = true;

        // ボス狂暴化技の確認
        appStageSetting aStageSetting = appTeamManager.localTeam.stageSetting;
        // If the current area's first boss is past ANGER_STEP.START, it is forced back to START
        // and made to run the NUT action. This check is the same as the one in StateDead_Begin.
        if(aStageSetting != null)
        {
            // エリア情報の取得
            appStageSetting.AreaInfo aAreaInfo = aStageSetting.GetCurrentArea();
            // Only the first entry of bossElements is checked; any other bosses in the area are
            // left as they are.
            if(
                   (aAreaInfo != null)
                && (aAreaInfo.bossElements != null)
                && (aAreaInfo.bossElements.Count > 0)
            ){
                // ボスキャラの取得
                appBossElement aCharaBoss = aAreaInfo.bossElements[0] as appBossElement;
                // The `as` cast gives null for an element that isn't an appBossElement, so such an
                // area skips the rage handling.
                if(aCharaBoss != null)
                {
                    // ボスのアクショングループの取得
                    appCharaBossActGrp aActionGroup = aCharaBoss.GetOwner() as appCharaBossActGrp;
                    // The check relies on the enum order, where `> START` means further along. A
                    // boss already in appBossAction_Nut is skipped, so the forced action is not
                    // requested twice.
                    if(
                        (aActionGroup != null)
                        &&(!(aActionGroup.action.current is appBossAction_Nut))    // 怒り強制入力の反映中ならスルー.
                        && ( aActionGroup.AngerStep > appCharaBoss.ANGER_STEP.START )
                    ){
                        if(aActionGroup != null)
                        {
                            // The camera is moved before the anger step is reset and the action is
                            // forced.
                            aActionGroup.CameraPopAnger();      // カメラ動かす.
                        }
                        
                        // 狂暴化.
                        aActionGroup.AngerStep = appCharaBoss.ANGER_STEP.START;
                        
                        // 狂暴化強制アクション.
                        aActionGroup.RequestActionForce( appBossAction.Type.NUT );
                        
                        // アクションリセット.
                        aActionGroup.ResetActionGroup();
                    }
                }
            }
        }
        
        // ボス以外のポーズ.
        appTeamManager.instance.CallTeam(
            delegate(appTeam team){
                
                // オブジェクト一時停止.
                team.GetObjectLayer().SetActionPause(true,
                    delegate(appObject p) {
                        // Each team's object layer pauses only objects that are alive and not
                        // bosses. The boss keeps acting, and dead objects are left untouched.
                        return
                                p.elementBase.isAlive
                            &&  !(p.elementBase is appBossElement);
                    }
                );
            }
        );
        
        // キャラの状態変更.
        appTeamManager.localPlayer.SetState(appTeamPlayer.State.CONTINUE);
        // Both the local player and the team manager's master state enter CONTINUE, so other
        // systems see the pause.
        appTeamManager.instance.SetMasterState(appTeamManager.MasterState.CONTINUE);
        
        // StateContinue_Main starts from END_WAIT. The phase enum is shared with the back-home
        // state.
        this.SetPhase(Phase.END_WAIT);
    }
    
    /**
     * コンティニューのメイン.
     */
    protected virtual void StateContinue_Main(sysStateMachine state)
    {
        // 入力判定.
        this.UiUpdateInput();

        // The phases here reuse names from the back-home flow but follow their own path: END_WAIT,
        // END_ANIM, END_ANIM_WAIT, END_RESULT, END_RESULT_WAIT, then continue or shop phases.
        switch(m_Phase){
            case Phase.END_WAIT:
                // END_WAIT and END_ANIM each last one frame before the animation wait begins.
                this.SetPhase(Phase.END_ANIM);
                break;
            case Phase.END_ANIM:
                this.SetPhase(Phase.END_ANIM_WAIT);
                break;
            // 演出待ち.
            case Phase.END_ANIM_WAIT:
            {
                // 1秒以降のタッチもしくは3秒後に.
                if((state.time >= 1f && sysInputManager.touchCount > 0)
                    || state.time >= 3f){
                    // 復活ボイス.
                    appTeamPlayer.Member member = appTeamManager.localPlayer.GetLeaderMember();
                    // The step above moves on when state.time is at least 1 and the screen is
                    // touched, or at least 3 regardless. For example, a touch at 0.5 is ignored,
                    // while a touch at 1.2 advances. A missing leader member skips the voice but
                    // still advances the phase.
                    if(member != null){
                        // The element is used without a null check. The revive voice plays only
                        // for elements on the default layer.
                        appCharaElement element = member.GetElement();
                        // キャラ個別.
                        if(element.IsDefaultLayer()){
                            // キャラのオーナーから.
                            if(element.hasOwner){
                                // An element with an owner plays the voice through its object.
                                element.GetOwner().PlayVOICE(appObject.Sound.VOICE_REV);
                            }
                            // データベースから.
                            else{
                                // Without an owner, the revive voice comes from the element's
                                // database sound and plays through the global sound manager.
                                appObjectData.SoundBase sound = element.dataBase.GetSound();
                                if(sound != null){
                                    appSoundManager.instance.PlayVOICE(sound.GetVoiceRev());
                                }
                            }
                        }
                    }
                    
                    // END_RESULT opens the continue choice window on the next frame.
                    this.SetPhase(Phase.END_RESULT);
                }
            }
            break;
            // 結果.
            case Phase.END_RESULT:
                // 音量を下げる.
                {
                    // The saved volume also serves as an "already lowered" flag. If it is 0 or
                    // less, the current BGM master volume is saved and cut to 30%, so 0.8 becomes
                    // 0.24. END_RESULT is entered again after the shop or a free-continue
                    // mismatch. The guard stops the volume being lowered twice and stops the saved
                    // value being overwritten with the reduced one. If the saved master volume was
                    // 0, the guard stays open, but 0 × 0.3 is still 0.
                    if(m_RegisterBgmVolume <= 0.0f){
                        m_RegisterBgmVolume = appSoundManager.instance.GetMasterVolumeBGM();
                        appSoundManager.instance.SetMasterVolumeBGM(m_RegisterBgmVolume * 0.3f);
                    }
                    // The projectile sound rate follows the same guard. It is set to a flat 0.3,
                    // not scaled from its old value; ResumeSoundVolume is called later in
                    // END_CONTINUE.
                    if(m_RegisterProjectileSEVolumeRate <= 0.0f){
                        m_RegisterProjectileSEVolumeRate = appProjectileManager.volumeRate;
                        appProjectileManager.instance.SetVolumeRate(0.3f);
                    }
                }

                // 周回プレイか.
                appGameParam.RoundPlay aRoundPlay = appCommon.instance.roundPlay;
                // Round play uses appGameRoundPlayView with a window type picked from the orb
                // state. Other play uses the plain continue window. Both are pushed as new layers.
                if(aRoundPlay.IsPlay() == true)
                {
                    // フリーのコンティニューか.
                    if( appCommon.instance.battleInfo.isFreeContinue == true )
                    {
                        // オーブなしでラウンドプレイルーレットで利用したオーブ分だけ回復する.
                        viewController.Push("roundplay", new appGameRoundPlayView("roundplay", appGameRoundPlayView.WindowType.CONTINUE_NOORB_BONUS));
                    }
                    else
                    {
                        // Round-play choice order: a free continue gets CONTINUE_NOORB_BONUS;
                        // then, if orbs may be used, USEORB when the rest count is above 0,
                        // otherwise ORB_EMPTY; if orbs may not be used, CONTINUE_END.
                        if( aRoundPlay.IsContinueUseOrb() == true )
                        {
                            // オーブのが足りるか.
                            if( aRoundPlay.GetRestOrbNum() > 0 )
                            {
                                // オーブが足りる場合
                                viewController.Push("roundplay", new appGameRoundPlayView("roundplay", appGameRoundPlayView.WindowType.CONTINUE_USEORB));
                            }
                            else
                            {
                                // オーブが足りない場合.
                                viewController.Push("roundplay", new appGameRoundPlayView("roundplay", appGameRoundPlayView.WindowType.CONTINUE_ORB_EMPTY));
                            }
                        }
                        else
                        {
                            // コンティニューボタンが使えない 見逃して帰る. 周回プレイルーレットは１回目のロードで終わり.
                            viewController.Push("roundplay", new appGameRoundPlayView("roundplay", appGameRoundPlayView.WindowType.CONTINUE_END));
                        }
                    }
                }
                else
                {
                    // Outside round play, a free continue shows the no-orb host window; otherwise
                    // the normal host window.
                    if( appCommon.instance.battleInfo.isFreeContinue == true )
                    {
                        // オーブ消費のないコンティニュー
                        viewController.Push("continue", new appGameWindowView("continue", appGameWindowView.WINDOW_TYPE.CONTINUE_HOST_NOORB));
                    }
                    else
                    {
                        viewController.Push("continue", new appGameWindowView("continue", appGameWindowView.WINDOW_TYPE.CONTINUE_HOST));
                    }
                }
                
                // END_RESULT_WAIT then polls the local player's state, which the pushed window is
                // expected to change.
                this.SetPhase(Phase.END_RESULT_WAIT);
                break;
            // 結果完了待ち.
            case Phase.END_RESULT_WAIT:
                // 周回プレイの勢いで全滅した
                if( appCommon.instance.IsBattleClear() == true )
                {
                    // If the battle is cleared while the window is open, the player is forced to
                    // REVIVE. The branch below then sees IsBattleClear and continues without a
                    // request.
                    appTeamManager.localPlayer.SetState( appTeamPlayer.State.REVIVE );
                }
            
                // 状態が帰還.
                if(appTeamManager.localPlayer.IsState(appTeamPlayer.State.BACKHOME))
                {
                    // The local player's state picks the next machine state: BACKHOME, GAMEOVER or
                    // RETIRE, or REVIVE. Any other state keeps polling.
                    state.RequestState("backhome");
                }
                // 状態が敗北かクエスト中断
                else if(appTeamManager.localPlayer.IsState(appTeamPlayer.State.GAMEOVER)
                    || appTeamManager.localPlayer.IsState(appTeamPlayer.State.RETIRE))
                {
                    state.RequestState("gameover");
                }
                // 状態が復活.
                else if(appTeamManager.localPlayer.IsState(appTeamPlayer.State.REVIVE))
                {
                    // NOTE : bug9132.
                    //        API通信の地下クエストかどうか判断しているのを
                    //        表示ボスの出現数が０かどうかで判定してたが、
                    //        バトルの終了フラグで判定するようにする.
                    
                    // オフラインか地下クエストのフラグが立った場合通信なしでコンティニューしてください.
                    if( appCommon.instance.IsBattleClear() == true || appNetwork.instance.haveSID == false ) {
                        // No continue request is sent when the battle is already cleared or there
                        // is no SID; the continue is applied locally.
                        this.SetPhase(Phase.END_CONTINUE);
                    } else {
                        // Otherwise the server must approve the continue first.
                        this.SetPhase(Phase.END_CONTINUE_API);
                    }
                }
                break;
            // コンティニューAPI送信.
            case Phase.END_CONTINUE_API:
                // オーブが足りるかチェック.
                if( appCommon.instance.battleInfo.isFreeContinue == true || appPlayerPrefs.playerData.totalMoney >= 1 ) {
                    // The request is built only for a free continue or when totalMoney is at least
                    // 1. Otherwise the flow goes straight to the shop prompt without contacting
                    // the server.
                    var param = new appNetElm_QuestContinue.Request();
                    param.user_quest_id = appCommon.instance.battleInfo.userQuestId;
                    // The request carries the next count. For example, continueNum 2 sends 3, and
                    // the local count rises only in END_CONTINUE after approval.
                    param.continue_cnt = appCommon.instance.battleInfo.continueNum + 1;
                    
                    // フリーのコンティニューのフラグ( 周回プレイ用).
                    param.use_free_continue = appCommon.instance.battleInfo.isFreeContinue;
                    
                    // The request element wraps the parameters; the callbacks below are attached
                    // before it is queued.
                    var api = new appNetElm_QuestContinue( param );
                    
                    // 通信中アイコン表示.
                    appUIUtil.StartConnectingIcon();
                    
                    // The connecting icon is closed when the connection ends, whatever the
                    // outcome.
                    api.OnCnctEnd = () => {
                        appUIUtil.CloseConnectingIcon();
                    };
                    
                    // 失敗.
                    api.OnError = delegate(appNetworkElement elm){
                    
                        // レスポンスの取得
                        var res = api.GetResponse<appNetworkElement.ResponseCommon>();
                        // Only two result statuses are handled. Any other status, or a null
                        // response, leaves the phase at END_CONTINUE_API_WAIT, whose case is
                        // empty.
                        if( res != null ) {
                        
                            // Too few orbs on the server side leads to the same shop prompt as the
                            // local balance check.
                            if(res.resultStatus == appNetwork.ResultStatus.MONEY_INSUFFICIENT){
                                // オーブが足りない場合.
                                this.SetPhase(Phase.END_CONTINUE_SHOP_PRE);
                                
                            } else if( res.resultStatus == appNetwork.ResultStatus.QUEST_FREE_CONTINUE_MISMATCHIHED ) {
                                // フリーコンティニューの不一致( 時間切れでフリーコンティニューが終わったとき).
                                appCommon.instance.battleInfo.isFreeContinue = false;
                                
                                // リザルトへ直行.
                                this.SetPhase(Phase.END_RESULT);
                            }
                        }
                    };
                    
                    // 成功.
                    api.OnSuccess = delegate(appNetworkElement elm1){
                        // The stored player data is replaced with the returned user, which
                        // refreshes totalMoney for later checks.
                        var res = api.GetResponse<appNetElm_QuestContinue.Response>();
                        if( res != null ) {
                            appPlayerPrefs.playerData = res.user;
                        }
                        
                        // A free continue is used up by this success and is not counted as an orb
                        // use.
                        if( appCommon.instance.battleInfo.isFreeContinue == true )
                        {
                            // フリーのコンティニューのフラグを使ったら解除(周回).
                            appCommon.instance.battleInfo.isFreeContinue = false;
                        }
                        else
                        {
                            // 通常のコンティニュー.
                            
                            // 周回プレイの使用オーブ数セット.
                            appGameParam.RoundPlay aRoundPlayData = appCommon.instance.roundPlay;
                            if( aRoundPlayData.IsPlay() == true )
                            {
                                // A paid continue during round play adds one to the used orb
                                // count, so 4 becomes 5.
                                aRoundPlayData.SetUsedOrbNum( aRoundPlayData.GetUsedOrbNum()+1 );
                            }
                        }
                        
                        // Once the server approves, END_CONTINUE applies the continue locally.
                        this.SetPhase(Phase.END_CONTINUE);
                    };

                    // The request is queued, and the phase moves to an idle wait that only the
                    // callbacks above can leave.
                    appNetwork.instance.RequestAdd( api );
                    this.SetPhase(Phase.END_CONTINUE_API_WAIT);
                    
                } else {
                    // Neither a free continue nor any money: the request is skipped and the shop
                    // prompt opens.
                    this.SetPhase(Phase.END_CONTINUE_SHOP_PRE);
                }
                break;
            // This phase is idle until OnSuccess or OnError sets another phase.
            case Phase.END_CONTINUE_API_WAIT:
                break;
            // コンティニュー.
            case Phase.END_CONTINUE:
                // コンティニュー数加算。バックアップも取得（周回プレイ用）.
                appCommon.instance.battleInfo.AddContinue();
                // それにより周回プレイのContinueNumも加算する
                if( appCommon.instance.roundPlay.IsPlay() == true )
                {
                    // AddContinue raises battleInfo.continueNum first, and the round-play counter
                    // is then copied from it, so the two stay equal.
                    appCommon.instance.roundPlay.SetContinueNum( appCommon.instance.battleInfo.continueNum );
                }

                // キャラの状態変更.
                appTeamManager.localPlayer.SetState(appTeamPlayer.State.GAMING);
                // Life is filled to its maximum and the revive is announced to the OTHERS receiver
                // group.
                appTeamManager.localPlayer.SendLifeMax();
                appBattleEvent.instance.PlayerRevive(appBattleEvent.ReceiverGroup.OTHERS);
                
                // Clearing this flag lets the anger attack run again after the continue.
                m_CalledAngerAttack = false;
                
                // Restores the volumes lowered in END_RESULT.
                ResumeSoundVolume();
                
                // The machine leaves the continue state only once every player is back in play,
                // which END_CONTINUE_WAIT checks.
                this.SetPhase(Phase.END_CONTINUE_WAIT);
                break;

            // コンティニューの完了を待つ.
            case Phase.END_CONTINUE_WAIT:
                // 周回プレイの勢いで全滅した
                if( appCommon.instance.IsBattleClear() == true )
                {
                    // If the battle is already cleared, other players are not waited for. The
                    // local player's objects revive with 999 seconds of invincibility, and the
                    // view returns to main at once.
                    appTeamManager.localPlayer.SendLifeMax();
                    appBattleEvent.instance.PlayerRevive(appBattleEvent.ReceiverGroup.OTHERS);
                    
                    appTeamManager.localPlayer.CallObject(
                        delegate( appObject p ){
                            p.OnRevive();
                            p.SetInvin( 999f );
                        }
                    );
                    appTeamManager.instance.SetMasterState(appTeamManager.MasterState.GAMING);
                    
                    state.RequestState( "main" );
                    break;
                }
                
                // next starts true and any player not in GAMING clears it. With two players, one
                // still in CONTINUE keeps this phase, and the check runs again next frame.
                bool next = true;
                // Player達がプレイ( 自分以外も ) 可能な状態になるまで、プレイ不可で維持する
                System.Action<appTeamPlayer> playerCheck = delegate( appTeamPlayer player ) {
                    if( player.GetState() != appTeamPlayer.State.GAMING ) {
                        next = false;
                    }
                };
                appTeamManager.instance.CallPlayer( playerCheck );
                // When all players are back, the team is reset: the revive count is set to the
                // team count, every player element's anger is filled, and the rescue count rises
                // by one.
                if( next == true ) {
                    // 復活回数を戻す
                    appTeamManager.instance.SetReviveNum(appTeamManager.instance.GetTeamNum());
                    
                    // チームのキャラ達の状態を初期化
                    appTeamManager.instance.CallPlayerElement(delegate(appCharaElement p){

                        // 怒りを最大まで増加.
                        p.AddAnger( p.param.GetAngerMax() );
                    });
                    
                    // 救出回数を増やす
                    appTeamManager.instance.SetRescueNum( appTeamManager.instance.GetRescueNum()+1 );
                    
                    // 無敵時間.
                    appTeamManager.instance.CallPlayerObject(
                        delegate( appObject p ){
                            // Every player object revives with 2 seconds of invincibility, unlike
                            // the 999 used when the battle is cleared.
                            p.OnRevive();
                            p.SetInvin( 2f );
                        }
                    );
                    // Other participants are told about the continue before the master state
                    // returns to GAMING.
                    appBattleEvent.instance.Continue(appBattleEvent.ReceiverGroup.OTHERS);
                    // マスター状態をゲーム中へ.
                    appTeamManager.instance.SetMasterState(appTeamManager.MasterState.GAMING);

                    // バックアップ取得.
                    appCommon.instance.battleInfo.TakeBackup();
                    
                    // The backup is taken after the team is restored, so it holds the state after
                    // the continue.
                    state.RequestState("main");
                }
                break;

            case Phase.END_CONTINUE_SHOP_PRE:
                // If the window can't be created, the phase stays the same and creation is tried
                // again next frame.
                NGUIWindowBase window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
                if(window != null){
                    // The title and message come from the UI message set. The Japanese literals
                    // below are used only when that set is missing.
                    appMessageParam.MessageSet set = appMessageParam.GetMessageSet(appMessageParam.Category.UI,"Panel_Game","Continue");

                    // system_window from api_message
                    if(set != null){
                        window.valueList.SetField("Title",set.GetString("window"));
                        window.valueList.SetField("Msg",set.GetString("info02"));
                    }
                    // 任意.
                    else{

                        window.valueList.SetField("Title",       "コンティニュー");

                        window.valueList.SetField("Msg" ,       "オーブがありません。ショップへ進みます。");
                    }
                    
                    // The "button" field defaults to 0 and is set to 1 only by the ENTER handler.
                    // Closing without pressing OK returns to the continue choice.
                    window.valueList.AddField("button", 0);
                    
                    window.AddEvent(
                        NGUIWindowBase.EVENT_CLOSED,
                        delegate(NGUIWindowBase.EventDesc desc){
                            // The CLOSED handler reads the field: 0 goes back to END_RESULT and 1
                            // goes to the shop.
                            if(window.valueList.GetFieldInt("button") == 0){
                                this.SetPhase(Phase.END_RESULT);
                            }
                            else{
                                this.SetPhase(Phase.END_CONTINUE_SHOP);
                            }
                            // The system window is destroyed inside its own close handler, after
                            // the branch has been chosen.
                            appSystemWindow.Destroy();
                        }
                    );

                    window.AddEvent(
                        NGUIWindowBase.EVENT_ENTER,
                        delegate(NGUIWindowBase.EventDesc desc){
                            window.valueList.SetField("button", 1);
                            // Pressing OK records the choice and deactivates the window; the
                            // branch itself is taken in the CLOSED handler.
                            appSystemWindow.instance.Disactivate();
                        }
                    );
                    // This phase is idle while the window is open; only the CLOSED handler leaves
                    // it.
                    this.SetPhase(Phase.END_CONTINUE_SHOP_PRE_WAIT);
                }
                break;
            case Phase.END_CONTINUE_SHOP_PRE_WAIT:
                break;
            case Phase.END_CONTINUE_SHOP:
                // The shop opens through the age verification view, pushed as a new layer.
                viewController.Push("ageVeification", new appShopAgeVeificationView("ageVeification",false));
                // The next phase returns to END_RESULT.
                this.SetPhase(Phase.END_CONTINUE_SHOP_WAIT);
                break;
            // ショップ帰りを待つ.
            case Phase.END_CONTINUE_SHOP_WAIT:
                // This view's states run only while its layer is on top, so this phase runs once the
                // shop's layer is closed and returns to END_RESULT, which shows the continue window
                // again with the updated balance.
                this.SetPhase(Phase.END_RESULT);
                break;
        }
    }
    
    /**
     * コンティニューの終了.
     */
    protected virtual void StateContinue_End(sysStateMachine state)
    {
        // コンティニューのフラグを降ろす.
        m_IsContinue = false;
    }
    
    //=========================================================================.
    // 死亡処理.
    //=========================================================================.
    /**
     * 死亡
     */
    protected virtual void StateDead_Begin(sysStateMachine state)
    {
        // ボス狂暴化技の確認
        appStageSetting aStageSetting = appTeamManager.localTeam.stageSetting;
        // The boss rage reset here is the same as in StateContinue_Begin: the first boss past
        // START with no NUT action running is forced back to START and into NUT.
        if(aStageSetting != null)
        {
            // エリア情報の取得
            appStageSetting.AreaInfo aAreaInfo = aStageSetting.GetCurrentArea();
            if(
                   (aAreaInfo != null)
                && (aAreaInfo.bossElements != null)
                && (aAreaInfo.bossElements.Count > 0)
            ){
                // ボスキャラの取得
                appBossElement aCharaBoss = aAreaInfo.bossElements[0] as appBossElement;
                // The cast gives null for a non-boss element, which skips the reset.
                if(aCharaBoss != null)
                {
                    // ボスのアクショングループの取得
                    appCharaBossActGrp aActionGroup = aCharaBoss.GetOwner() as appCharaBossActGrp;
                    // The check relies on the enum order; a boss already running appBossAction_Nut
                    // is skipped.
                    if(
                        (aActionGroup != null)
                        &&(!(aActionGroup.action.current is appBossAction_Nut))    // 怒り強制入力の反映中ならスルー.
                        && ( aActionGroup.AngerStep > appCharaBoss.ANGER_STEP.START )
                    ){
                        if(aActionGroup != null)
                        {
                            aActionGroup.CameraPopAnger();      // カメラ動かす.
                        }
                        
                        // 狂暴化.
                        aActionGroup.AngerStep = appCharaBoss.ANGER_STEP.START;
                        
                        // 狂暴化強制アクション.
                        aActionGroup.RequestActionForce( appBossAction.Type.NUT );
                        
                        // アクションリセット.
                        aActionGroup.ResetActionGroup();
                    }
                }
            }
        }
        
        // ボス以外のポーズ.
        appObjectLayer.defaultLayer.SetActionPause(true,
            delegate(appObject p) {
                // Unlike the continue state, only appObjectLayer.defaultLayer is paused, not each
                // team's layer. Living non-boss objects stop; bosses keep acting.
                return
                        p.elementBase.isAlive
                    &&  !(p.elementBase is appBossElement);
            }
        );

        // キャラの状態変更.
        appTeamManager.localPlayer.SetState(appTeamPlayer.State.DEAD);
        
        // StateDead_Main starts from DEAD_WAIT.
        this.SetPhase(Phase.DEAD_WAIT);
    }

    /**
     * 死亡のメイン.
     */
    protected virtual void StateDead_Main(sysStateMachine state)
    {
        // 入力判定.
        this.UiUpdateInput();
        
        // DEAD_WAIT decides the outcome of the death once; DEAD_END then routes to the next
        // machine state.
        switch(m_Phase){
            // リザルトの完了待ち.
            case Phase.DEAD_WAIT:
                // The death is handled only while the local player is still DEAD. Any other state
                // holds the phase at DEAD_WAIT without counting a death.
                if(!appTeamManager.localPlayer.IsState(appTeamPlayer.State.DEAD)){
                    break;
                }

                // A death after the battle is cleared is not counted; the player simply returns to
                // GAMING.
                if( appCommon.instance.IsBattleClear() == true )
                {
                    appTeamManager.localPlayer.SetState(appTeamPlayer.State.GAMING);
                }
                else
                {
                    // 死んだ回数を加算.
                    appTeam aLocalTeam = appTeamManager.localTeam;
                    if(aLocalTeam != null)
                    {
                        // The team's death count rises only when the local team exists.
                        aLocalTeam.AddDeadCount();
                    }
                    
                    // チュートリアルの場合は残機を減らさない.
                    if( !appCommon.instance.IsTutorial() )
                    {
                        // Outside the tutorial, each death uses one revive. With 3 the count drops
                        // to 2 and play resumes; with 1 it drops to 0 and the continue state
                        // follows. In the tutorial the count doesn't change.
                        appTeamManager.instance.SetReviveNum( appTeamManager.instance.GetReviveNum() - 1 );
                    }

                    // Revives left, so play resumes in place without the continue window.
                    if( appTeamManager.instance.GetReviveNum() > 0 )
                    {
                        appTeamManager.localPlayer.SetState(appTeamPlayer.State.GAMING);
                    }
                    else
                    {
                        // CONTINUE makes DEAD_END request the "continue" state.
                        appTeamManager.localPlayer.SetState(appTeamPlayer.State.CONTINUE);
                    }
                }
                // The outcome is decided once; DEAD_END then runs every frame until a state is
                // requested.
                this.SetPhase(Phase.DEAD_END);
                break;
            // States are checked in order: CONTINUE, BACKHOME, GAMEOVER or RETIRE, then cleared or
            // GAMING.
            case Phase.DEAD_END:
                // 状態がコンティニュー.
                if(appTeamManager.localPlayer.IsState(appTeamPlayer.State.CONTINUE))
                {
                    state.RequestState("continue");
                }
                // 状態が帰還.
                else if(appTeamManager.localPlayer.IsState(appTeamPlayer.State.BACKHOME))
                {
                    state.RequestState("backhome");
                }
                // 状態が敗北かクエスト中断
                else if(appTeamManager.localPlayer.IsState(appTeamPlayer.State.GAMEOVER)
                    || appTeamManager.localPlayer.IsState(appTeamPlayer.State.RETIRE))
                {
                    state.RequestState("gameover");
                }
                // バトル終了かゲーム中か.
                else if( appCommon.instance.IsBattleClear() == true || appTeamManager.localPlayer.IsState(appTeamPlayer.State.GAMING) )
                {
                    // 状態がゲーム中.
                    appTeamManager.localPlayer.SetState(appTeamPlayer.State.GAMING);

                    // The revive waits until state.time is above 2. The player is then set to full
                    // life, and every object of the local player, including rescued characters,
                    // revives with an event sent to others.
                    if(state.time > 2f)
                    {
                        // ライフを最大に戻す.
                        appTeamManager.localPlayer.SendLifeMax();
                        
                        // 自機と救出キャラ等、複数の生存状態のキャラを復活.
                        appTeamManager.localPlayer.CallObject(
                            delegate (appObject obj){
                                appBattleEvent.instance.ObjectRevive(appBattleEvent.ReceiverGroup.OTHERS,obj.elementBase);
                                obj.OnRevive();
                            }
                        );
                        
                        // Only this branch returns to main. If no branch matches, the phase polls
                        // again each frame.
                        state.RequestState("main");
                    }
                }
                break;
        }
    }
    
    /**
     * 死亡メインの終了.
     */
    protected virtual void StateDead_End(sysStateMachine state)
    {
    }

    /** ボスゲージ */
    public appUIBossGauge EnemyGauge
    {
        // Read-only access to the boss gauge held by this view.
        get { return m_EnemyGauge; }
    }

    /** ボス討伐進捗ゲージ */
    public appUIMultiSlider ProgressGauge
    {
        get { return m_ProgressGauge; }
    }

}

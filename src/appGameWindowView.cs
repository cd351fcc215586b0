/// <summary>
/// Shows the in-game popup windows (pause, game over, start, host or guest continue, clear), chosen
/// by the WINDOW_TYPE passed at construction. Initialize registers the touch handlers and two extra
/// states, and pauses the whole game for a single-player pause; Release undoes this. The load state
/// fetches one shared prefab. ActivateWindow then picks the child window by name and runs the setup
/// for its type. Opening sends game over and clear into their own timed states. The main state
/// closes the window on a timer, on battle clear, on a local area load, or when the host's room
/// state moves on.
/// </summary>
public class appGameWindowView : appUIWindowViewBase
{
    /// <summary>
    /// Each value is a slot index in touchEvent, registered in Initialize; MAX only sizes the
    /// table.
    /// </summary>
    private enum TouchEvent
    {
        RESUME,
        QUIT,
        CLOSE,
        EDIT,
        CONTINUE,

        MAX
    }

    /// <summary>
    /// The order must match WindowName, because ActivateWindow indexes that array with
    /// (int)m_WindowType; MAX has no entry there.
    /// </summary>
    public enum WINDOW_TYPE
    {
        PAUSE = 0,//ポーズ
        GAMEOVER,//ゲームオーバー
        START,//スタート
        CONTINUE_HOST,//続きから(ホストが決める)
        /// <summary>
        /// Uses the same "ContinueHost" window as CONTINUE_HOST but enables value-list group 2
        /// instead of 1.
        /// </summary>
        CONTINUE_HOST_NOORB,
        CONTINUE_GUEST,//続きから(ゲストが待機)
        GAMECLEAR,//ゲームクリア

        MAX
    }

    /// <summary>
    /// Written to m_ValueListGroupId in Setup_Pause before GroupSetup runs; multiplayer is checked
    /// before bonus, so a bonus quest in multiplayer gets group 2.
    /// </summary>
    private const int PAUSE_SINGLE_PLAY_GRP_ID = 1;
    private const int PAUSE_MULTI_PLAY_GRP_ID = 2;
    private const int PAUSE_BONUS_PLAY_GRP_ID = 3;

    /// <summary>
    /// Passed to Setup_ContinueHost to choose which value-list group of the ContinueHost window is
    /// enabled.
    /// </summary>
    private const int GROUP_CONTINUE_HOST_USEORB = 1;
    private const int GROUP_CONTINUE_HOST_NOORB = 2;

    private WINDOW_TYPE m_WindowType = WINDOW_TYPE.PAUSE;

    /// <summary>
    /// Only START turns this on, in the constructor; StateMain_Main clears it after sending CLOSE,
    /// so the automatic close is sent once.
    /// </summary>
    private bool m_IsAutoClose = false;

    /// <summary>
    /// Seconds a START window stays up. m_Elapse adds sysTimerManager.DeltaTime each main frame,
    /// and CLOSE goes out on the first frame where the total reaches 1.0.
    /// </summary>
    private float m_WaitTime = 1.0f;

    private float m_Elapse = 0.0f;

    /// <summary>
    /// Built in Setup_ContinueHost from the chosen group's value lists plus the active background's
    /// list, so EnableGroupObjectAll reaches both.
    /// </summary>
    private sysValueList m_ValueList;

    /// <summary>
    /// Seven names, one per WINDOW_TYPE from PAUSE to GAMECLEAR; both host continue types map to
    /// "ContinueHost".
    /// </summary>
    private string[] WindowName = new string[] {
		"Pause",
		"GameOver",
        "Start",
        "ContinueHost",
        "ContinueHost",
        "ContinueGuest",
        "Clear",
    };

    public appGameWindowView(string id, WINDOW_TYPE wtype) : base(id)
    {
        this.m_WindowType = wtype;

        if (this.m_WindowType == WINDOW_TYPE.START)
        {
            this.m_IsAutoClose = true;
        }
    }

    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // Sized to TouchEvent.MAX so that every SetProcess index below has a slot.
        this.touchEvent.Initialize((int)TouchEvent.MAX);

        this.touchEvent.SetProcess(0, TouchEvent.RESUME, this.OnTouchResume);
        this.touchEvent.SetProcess(0, TouchEvent.QUIT, this.OnTouchQuit);
        this.touchEvent.SetProcess(0, TouchEvent.CLOSE, this.OnTouchClose);
        this.touchEvent.SetProcess(0, TouchEvent.EDIT, this.OnTouchEdit);
        this.touchEvent.SetProcess(0, TouchEvent.CONTINUE, this.OnTouchContinue);

        // ゲームオーバー
        this.m_State.AddState("gameover", StateGameOver_Begin, StateGameOver_Main);
        // ゲームクリア
        this.m_State.AddState("gameclear", StateGameClear_Begin, StateGameClear_Main);

        // マルチプレイ以外はポーズさせる
        if (this.m_WindowType == WINDOW_TYPE.PAUSE && !appCommon.instance.battleInfo.isMultiPlay)
        {
            // Only a single-player pause stops the game, since a multiplayer match keeps running.
            // The pushed entry is stored in m_PauseProc so Release can pop the same one under the
            // same condition.
            sysPauseProc.PauseAll(true);
            this.m_PauseProc = sysPauseProc.Push("menu");
        }

        // Set for every window type, not only PAUSE.
        appCommon.instance.battleInfo.isPause = true;
    }

    public override void Release()
    {
        // ロード中はポーズ解除しない
        var stage_setting = appTeamManager.localTeam.GetStageSetting();
        // While the stage is loading, isPause is left true when the window goes away.
        if(stage_setting.IsLoad() == false)
        {
            appCommon.instance.battleInfo.isPause = false;
        }

        // Uses the same condition as Initialize, so the pause entry is popped only when one was
        // pushed. It is popped and reset to Default before the global pause is lifted.
        if(this.m_WindowType == WINDOW_TYPE.PAUSE && !appCommon.instance.battleInfo.isMultiPlay)
        {
            sysPauseProc.Pop(this.m_PauseProc);
            this.m_PauseProc = sysPauseProc.Default;

            sysPauseProc.PauseAll(false);
        }
        base.Release();
    }

    // 背景の更新.
    public override void UpdateBackground()
    {
        base.UpdateBackground();

        if(this.m_WindowType == WINDOW_TYPE.PAUSE)
        {
            // If a local area load starts while this pause window is under the retire confirmation
            // from OnTouchQuit, that confirmation is popped so it does not stay on top.
            if (appStageSetting.IsLocalAreaLoad() == true)
            {
                var current_view = viewController.GetCurrentView<appCommonWindowView>();
                if (current_view != null && current_view.GetId() == "checkRetire")
                {
                    // 共通UIが出ていたら戻らせる
                    viewController.Pop();
                }
            }
        }
    }

    protected override NGUIWindowBase ActivateWindow()
    {
        // If the named window cannot be activated, no setup runs and null is returned;
        // StateOpen_Begin then requests its next state at once.
        NGUIWindowBase window = Window.Activate(this.WindowName[(int)this.m_WindowType]);
        if (window != null)
        {
            switch (this.m_WindowType)
            {
                case WINDOW_TYPE.PAUSE:
                    Setup_Pause();
                    break;

                case WINDOW_TYPE.START:
                    Setup_Start();
                    break;

                case WINDOW_TYPE.CONTINUE_HOST:
                    Setup_ContinueHost(GROUP_CONTINUE_HOST_USEORB);
                    break;
                case WINDOW_TYPE.CONTINUE_HOST_NOORB:
                    Setup_ContinueHost(GROUP_CONTINUE_HOST_NOORB);
                    break;

                // The guest window binds no buttons here; StateMain_Main closes it by watching the
                // host's room state.
                case WINDOW_TYPE.CONTINUE_GUEST:
                    break;

                case WINDOW_TYPE.GAMECLEAR:
                    Setup_Clear();
                    break;
            }
        }

        return window;
    }

    protected override bool OnTouchClose(sysEventController.Message msg)
    {
        // The close button goes through the base OnTouchReturn; the handlers here all return
        // false.
        this.OnTouchReturn(null);
        return false;
    }

    private bool OnTouchResume(sysEventController.Message msg)
    {
        appSoundManager.instance.PlaySE("btnNext");
        // Popping this view leads to Release, which lifts the single-player pause.
        this.viewController.Pop();
        return false;
    }
    private bool OnTouchQuit(sysEventController.Message msg)
    {
        // ローカルエリアロード中なら出さない
        if (appStageSetting.IsLocalAreaLoad() == true)
        {
            // During a local area load the tap is accepted but has no effect: no sound and no
            // confirmation.
            return true;
        }

        appSoundManager.instance.PlaySE("btnBack");

        // リタイア確認
        {
            // The confirmation gets its own "retire" pause entry. Both button callbacks pop it;
            // the left one runs OnRetire first.
            var messages = new appCommonWindowView("checkRetire", appCommonWindowView.WindowType.DOUBLE, false);
            if (messages != null)
            {
                var check_retire_pause_proc = sysPauseProc.Push("retire");
                messages.SetPauseProc(check_retire_pause_proc);

                {
                    var sets = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Panel_Game", "Retire");
                    if (sets != null)
                    {
                        messages.SetTitle(sets.GetString("title"));
                        // With free continue, the retire text comes from the messageNoOrb key.
                        if (appCommon.instance.battleInfo.isFreeContinue)
                        {
                            messages.SetMessage(sets.GetString("messageNoOrb"));
                        }
                        else
                        {
                            messages.SetMessage(sets.GetString("message"));
                        }

                        // 共通系のメッセージ取得
                        var common_sets = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
                        // ボタンテキスト取得
                        if (common_sets != null)
                        {
                            // Button 0 is labelled yes and matches the left callback; button 1 is
                            // no and matches the right.
                            messages.SetButtonLabel(common_sets.GetString("yes"), 0);
                            messages.SetButtonLabel(common_sets.GetString("no"), 1);
                        }

                        messages.SetOnDoubleLeft(() =>
                        {
                            this.OnRetire();
                            sysPauseProc.Pop(check_retire_pause_proc);
                        });
                        messages.SetOnDoubleRight(() =>
                        {
                            sysPauseProc.Pop(check_retire_pause_proc);
                        });
                        // The confirmation is pushed only when the Retire message set was found.
                        this.viewController.Push(messages.GetId(), messages);
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// リタイア
    /// </summary>
    /// <returns></returns>
    private bool OnRetire()
    {
        // ローカルエリアロード中はなし
        if (appStageSetting.IsLocalAreaLoad() == true)
        {
            return false;
        }

        // Only a top layer with id "continue" or "pause" is popped here; any other layer is left
        // in place.
        var layer = this.viewController.GetCurrentLayer();
        if(layer != null)
        {
            if(layer.GetId() == "continue" || layer.GetId() == "pause")
            {
                this.viewController.Pop();
            }
        }

        // マルチは相手が消えてもリタイヤに見えるよう、強制変更
        if (m_WindowType == WINDOW_TYPE.CONTINUE_HOST || m_WindowType == WINDOW_TYPE.CONTINUE_GUEST||m_WindowType == WINDOW_TYPE.PAUSE)
        {
            appTeamManager.localPlayer.SetState(appTeamPlayer.State.RETIRE);
        }
        else
        {
            appTeamManager.localPlayer.SetState(appTeamPlayer.State.BACKHOME);
        }
        
        
        appGameMultiView game = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMultiView;
        if (game != null)
        {
            // The disconnect runs only when "gameMain" is an appGameMultiView, a Photon manager
            // exists and this client is not the master. The game view disconnects first, then
            // Photon.
            if( appPhotonManager.HasInstance() == true && appPhotonManager.instance.IsMasterClient() == false)
            {
                // ホストでない場合はゲームから抜ける
                game.Disconnect();
                // photonからも抜ける
                appPhotonManager.instance.Disconnect();
            }
        }

        // Returns true once the player state is set; false only during a local area load.
        return true;
    }

    private bool OnTouchEdit(sysEventController.Message msg)
    {
        return false;
    }

    private bool OnTouchContinue(sysEventController.Message msg)
    {
        appSoundManager.instance.PlaySE("btnNext");

        // The view is popped before REVIVE is set, so the pause is released first.
        this.viewController.Pop();

        // コンテニュー
        appTeamManager.localPlayer.SetState(appTeamPlayer.State.REVIVE);

        return false;
    }

    private void Setup_Clear()
    {
        var window = Window.current;

        // The quest name is written only when both the label and the quest data exist.
        var label = window.valueList.GetFieldUILabel("questName");
        if (label != null)
        {
            var quest = appCommon.instance.battleInfo.questData;
            if (quest != null)
            {
                label.text = quest.GetName();
            }
        }
    }

    private void Setup_Pause()
    {
        var window = Window.current;

        // ゲーム情報読み込んで
        var battle_info = appCommon.instance.battleInfo;
        // With no battle info or quest, setup stops before any group or button binding.
        if (battle_info == null) { return; }
        var quest = battle_info.questData;
        if (quest == null) { return; }

        appMessageParam.MessageSet sets = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Panel_Game", "ClearTime");
        appMessageParam.MessageSet menu_sets = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Panel_Game", "Menu");
        

        m_ValueListGroupId = PAUSE_SINGLE_PLAY_GRP_ID;
        if (battle_info.isMultiPlay == true)
        {
            m_ValueListGroupId = PAUSE_MULTI_PLAY_GRP_ID;
        }
        else if (quest.IsBonus())
        {
            m_ValueListGroupId = PAUSE_BONUS_PLAY_GRP_ID;
        }

        // ボタングループ設定
        GroupSetup(window);

        // PQuit gets a third argument that is false during the tutorial.
        if (this.m_BtnContainer != null)
        {
            this.m_BtnContainer.BindButtonToEvent("btn_close", appGameWindowView.TouchEvent.RESUME);
            this.m_BtnContainer.BindButtonToEvent("PResume", appGameWindowView.TouchEvent.RESUME);
			this.m_BtnContainer.BindButtonToEvent("PQuit", appGameWindowView.TouchEvent.QUIT, !appCommon.instance.IsTutorial());
        }

		// ステージ名
		string stageName = string.Empty;
		// クエスト名
		string questName = quest.GetName();

		// Stageマスタ情報取得.
		appStageParam.Data stageData = appStageParam.GetData(quest.GetStageId());
		// stageName stays empty when the quest's stage has no master data.
		if( stageData != null )
		{
			// Stage名
			stageName = stageData.GetName();
		}

		AddLabelParam( "stageName", stageName );
		AddLabelParam( "questName", questName );

        // クリアタイム情報

        float single_time = 999.99f;
        // When no clear-time entry exists, single_time keeps 999.99 and is_record stays false, so
        // the timeRecord label shows the noRecord text instead of a time.
        bool is_record = false;

        var times = appEventParam.GetClearTimes(quest.GetStageId());
        if (times != null)
        {
            var time = times.GetClearTimeInfo(quest.GetIdToLong());
            if (time != null)
            {
                single_time = time.singleTime;
                is_record = true;
            }
        }


        {
            string record = sets.GetString("recordTime");
            // Newlines are removed from each caption before it is set.
            AddLabelParam("capRecord", record.Replace("\n", string.Empty));
            record = sets.GetString("clearTimeS");
            AddLabelParam("capRecS", record.Replace("\n", string.Empty));
            record = sets.GetString("clearTimeA");
            AddLabelParam("capRecA", record.Replace("\n", string.Empty));

            string str = appUIUtil.ConvDateStringTime( single_time );
            AddLabelParam("timeRecord", is_record?str: sets.GetString("noRecord"));
            AddLabelParam("timeSLabel", appUIUtil.ConvDateStringTime(quest.GetSpeedClearTimeS()));
            AddLabelParam("timeALabel", appUIUtil.ConvDateStringTime(quest.GetSpeedClearTimeA()));

            AddLabelParam("caLabel", menu_sets.GetString("caution"));

            AddLabelParam("caBonus", menu_sets.GetString("notRecord"));
        }

        // Labels queued by AddLabelParam are resolved against the window only after all of them
        // have been added.
        if (this.m_Labels.Count > 0)
        {
            for (int i = 0, max = this.m_Labels.Count; i < max; i++)
            {
                this.m_Labels[i].SearchLabel(window);
            }
        }
    }

    private void Setup_Start()
    {
        if (this.m_BtnContainer != null)
        {
            // The BG and SwordR tweens are bound with their own delays and tween names.
            this.m_BtnContainer.BindTweenToEvent ("BG",     null, 0.09f, "startMarch2", 1.0f);
            this.m_BtnContainer.BindTweenToEvent("SwordR", null, 0.3f, "startMarch3", 1.0f);
        }
    }

    private void Setup_ContinueHost(int groupId)
    {
        if (this.m_BtnContainer != null)
        {
            this.m_BtnContainer.BindButtonToEvent("CHYes", appGameWindowView.TouchEvent.CONTINUE);
            this.m_BtnContainer.BindButtonToEvent("CHNo", appGameWindowView.TouchEvent.QUIT);
        }

        var window = Window.current;
        // All group objects are disabled first, so only the chosen group and the background end up
        // enabled.
        window.DisableGroupObject();
        m_ValueList = window.GetGroupValueListAll(groupId);
        var bg = GetActiveBg();
        if (bg != null)
        {
            m_ValueList.Add(bg.valueList);
        }
        m_ValueList.EnableGroupObjectAll();

        // ステータス情報を埋めて行く
        {
            var sets = appMessageParam.GetMessageSet(
               appMessageParam.Category.UI, "Panel_Game", "Continue");
            if (sets != null)
            {
                // オーブ数
                {
                    var label = window.valueList.GetFieldUILabel( "haveOrbNum" );
                    if( label != null )
                    {
                        // The orb count is the player's totalMoney, passed as the format argument
                        // for the orbNum text.
                        label.text = sets.GetString( "orbNum", appPlayerPrefs.playerData.totalMoney.ToString() );                
                    }
                }

                // メッセージ
                {
                    var label = window.valueList.GetFieldUILabel("message");
                    if (label != null)
                    {
                        // The message key depends on whether this is multiplayer.
                        var type = appCommon.instance.battleInfo.isMultiPlay ? "continue_multi" : "continue_single";
                        var message = sets.GetString(type);
                        label.text = message;
                    }
                }
            }
        }
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Every window type loads the same prefab under the request key "pause", which
        // StateLoad_End reads back.
        this.m_Requests.Add("pause", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/InGame/Panel_GameWindow.prefab"));
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        var request = this.m_Requests.Get("pause");
        if (request != null)
        {
            this.SetupLoadedWindowObject(request);
        }

        // Every button named "Close" in the prefab sends the CLOSE event.
        this.m_BtnContainer.BindButtonToEventArray("Close", appGameWindowView.TouchEvent.CLOSE);
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // ポップアップが出ているときはパワーアップエフェクトを止める				
        appUIPowerUpFlashController.SetPause(true);
        appItemController.instance.StopUiEffects();


        string nextState = "main";
        switch (m_WindowType)
        {
            case WINDOW_TYPE.GAMEOVER:
                nextState = "gameover";
                appSoundManager.instance.StopBGM();
                appSoundManager.instance.PlaySE("withdrawal", 1.0f);
                break;

            case WINDOW_TYPE.GAMECLEAR:
                nextState = "gameclear";
                appSoundManager.instance.PlaySE("startMarch2", 1.0f);
                break;

            // Any other type uses the base open flow. Only game over and clear activate the window
            // here and switch state once EVENT_OPENED fires.
            default:
                base.StateOpen_Begin(state);
                return;
        }


        NGUIWindowBase w = this.ActivateWindow();
        if (w != null)
        {
            w.AddEvent(NGUIWindowBase.EVENT_OPENED, (NGUIWindowBase.EventDesc desc) =>
            {
                this.m_State.RequestState(nextState);
            });
        }
        else
        {
            this.m_State.RequestState(nextState);
        }
    }

    protected override void StateClose_End(sysStateMachine state)
    {
        base.StateClose_End(state);
        appUIPowerUpFlashController.SetPause(false);
    }

    protected override void StateMain_Main(sysStateMachine state)
    {
        base.StateMain_Main(state);

        //	自動で閉じる
        if (this.m_IsAutoClose)
        {
            this.m_Elapse += sysTimerManager.DeltaTime;
            if (this.m_Elapse >= this.m_WaitTime)
            {
                // Sending CLOSE goes through OnTouchClose, which calls the base return handling.
                this.touchEvent.Send((int)TouchEvent.CLOSE);
                this.m_IsAutoClose = false;
            }
        }

        appCommon.instance.battleInfo.UpdateClearTarget();
        
        bool is_battle_end = false;
        // A cleared battle closes every window type before the per-type checks run.
        is_battle_end |=  appCommon.instance.IsBattleClear();
        if(is_battle_end == true)
        {
            // 終了したら閉じる
            this.touchEvent.Send((int)TouchEvent.CLOSE);
            return;
        }

        switch (this.m_WindowType)
        {
            case WINDOW_TYPE.PAUSE:
                // ローカル開始など、強制終了するなら
                if (appStageSetting.IsLocalAreaLoad() == true)
                {
                    this.touchEvent.Send((int)TouchEvent.CLOSE);
                    return;
                }
                break;

            case WINDOW_TYPE.GAMEOVER:
                break;

            case WINDOW_TYPE.CONTINUE_GUEST:
                // マッチングしていない場合は即座に閉じる.
                bool is_close = !appPhotonManager.IsRoomHost() || !appPhotonManager.IsConnected();
                if (is_close == true)
                {
                    this.touchEvent.Send((int)TouchEvent.CLOSE);
                }
                else
                {
                    // ホストの状態に応じて閉じる.
                    ExitGames.Client.Photon.LoadBalancing.Room room = appPhotonManager.instance.GetRoom();
                    is_close = (room == null);
                    if (is_close == false)
                    {
                        appTeamManager.MasterState master_state  = appPhotonUtil.GetState(room);
                        is_close |= (master_state == appTeamManager.MasterState.GAMING);
                        is_close |= (master_state == appTeamManager.MasterState.RETIRE);
                        is_close |= (master_state == appTeamManager.MasterState.GAME_OVER);
                        is_close |= (master_state == appTeamManager.MasterState.GAME_CLEAR);
                    }

                    if (is_close == true)
                    {
                        this.touchEvent.Send((int)TouchEvent.CLOSE);
                    }
                }
                break;
        }
    }

    private void StateGameOver_Begin(sysStateMachine state)
    {

    }

    private void StateGameOver_Main(sysStateMachine state)
    {
        // The game-over state keeps the popup up for 3 seconds, then pops it and reports GAMEOVER
        // for the local player.
        if (state.GetTime() > 3.0f)
        {
            this.viewController.Pop();

            // ゲームオーバー通知
            appTeamManager.localPlayer.SetState(appTeamPlayer.State.GAMEOVER);
        }
    }

    private void StateGameClear_Begin(sysStateMachine state)
    {
    }

    private void StateGameClear_Main(sysStateMachine state)
    {
        // The clear window closes on a touch or after 3 seconds, whichever comes first; no player
        // state is set here.
        var is_touch = sysInputManager.IsTouchDown() == true;

        var is_next = false;
        is_next |= is_touch == true;
        is_next |= state.time >= 3.0f;

        if (is_next == true)
        {
            this.viewController.Pop();
        }
    }
}

/*
 * Shows the result window between laps of an automatic repeated quest run, and decides whether the
 * run goes on to another lap, ends, or is cancelled. When loading ends, it records the lap's
 * rewards and clear count, then asks for the CONTINUE or END window based on repeats left, stamina
 * and orbs. Every window change goes through m_WindowTypeReq: SetWindow records the request,
 * CheckWindow moves the state machine to "changer", and UpdateWindow closes the current window and
 * builds the new one. Each window's opened event then requests its own state. In the "continue"
 * state a Phase sub-machine counts down, checks stamina, and either refreshes user data or spends
 * an orb over the network before pushing the "game" scene.
 */
using System.Text;
using UnityEngine;

using Message = sysEventController.Message;

public class appGameRoundPlayResultView : appUIWindowViewBase
{
    /// <summary>
    /// Group indices passed to GetGroupValueListAll in SetupWindow_End, one per finished RoundPlay
    /// result; a result matching none of them leaves group 0.
    /// </summary>
    private const int GROUP_END_SUCCESS = 1;
    private const int GROUP_END_FAILED_STAMINA = 2;
    private const int GROUP_END_FAILED_CONTINUE = 3;
    private const int GROUP_END_FAILED_CONNECT = 4;

    /// <summary>
    /// Pending window request; NONE means no switch is pending. While it is set, UpdateEvent skips
    /// event processing and CheckWindow returns null.
    /// </summary>
    private WindowType m_WindowTypeReq;
    private WindowType m_WindowType;
    /// <summary>
    /// Window being closed during a switch, kept across frames until IsClosed reports true.
    /// </summary>
    private NGUIWindowBase m_WindowClose;
    /// <summary>
    /// Sub-step inside the "continue" state; change it only through SetPhase so the state timer
    /// restarts with it.
    /// </summary>
    private Phase m_Phase;
    /// <summary>
    /// Active window's value list with the background's values merged in; the label update methods
    /// read and write through it.
    /// </summary>
    private sysValueList m_ValueList;

    public appGameRoundPlayResultView(string id) : base(id)
    {
    }

    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // "changer" has only a main step, which calls UpdateWindow each frame until the requested
        // window is set up; that window's opened event then requests the matching state.
        m_State.AddState("changer", null, StateChanger, null);
        m_State.AddState("continue", StateContinue_Begin, StateContinue_Main, StateContinue_End);
        m_State.AddState("end", StateEnd_Begin, StateEnd_Main, StateEnd_End);
        m_State.AddState("cancel", StateCancel_Begin, StateCancel_Main, StateCancel_End);

        // Process slots are indexed by the TouchEvent values, and MAX gives the slot count.
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.CLOSE, OnTouchClose);
        touchEvent.SetProcess(0, TouchEvent.CONTINUE, OnTouchContinue);
        touchEvent.SetProcess(0, TouchEvent.END, OnTouchEnd);
        touchEvent.SetProcess(0, TouchEvent.CANCEL, OnTouchCancel);
    }

    public override void Release()
    {
        // Pops the pause entry keyed "roundplay" and unpauses everything before the base release
        // runs.
        if(sysPauseProc.Default.isPaused)
        {
            sysPauseProc.Pop("roundplay");
            m_PauseProc = sysPauseProc.Default;
            sysPauseProc.PauseAll(false);
        }
        base.Release();
    }

    public override void UpdateEvent()
    {
        // Input is dropped while a window switch is pending, so buttons of a closing window cannot
        // fire handlers.
        if(m_WindowTypeReq == WindowType.NONE)
            base.UpdateEvent();
    }

    public override void Update()
    {
        base.Update();
    }

    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

    /// <summary>
    /// Resetting state time to 0 makes the MAIN_RESULT countdown restart from the full display time
    /// whenever that phase is entered again.
    /// </summary>
    private void SetPhase(Phase phase)
    {
        m_Phase = phase;
        m_State.time = 0f;
        m_State.proc = 0;
    }

    private Phase GetPhase()
    {
        return m_Phase;
    }
    
    /// <summary>
    /// True if stamina covers the quest cost, or if auto recovery is off and orbs remain. Example:
    /// stamina 5, cost 10, 2 orbs, auto recovery off gives true; the same with auto recovery on
    /// gives false, so the recovery timer is shown instead.
    /// </summary>
    private bool IsStamina()
    {
        var roundPlay = appCommon.instance.roundPlay;

        // フレ値を満たしている
        if(appPlayerPrefs.GetStamina() >= roundPlay.GetQuestStamina())
            return true;

        if(!roundPlay.IsStaminaAutoRecover() && roundPlay.GetRestOrbNum() > 0) 
            return true;

        return false;
    }

    protected override bool OnTouchClose (sysEventController.Message msg)
    {
        // The close button acts the same as the view's return action.
        OnTouchReturn(null);

        return false;
    }

    bool OnTouchContinue(sysEventController.Message msg)
    {
        // The proc value comes from the field bound in SetupWindow_Continue.
        EventProc proc = (EventProc)msg.GetValueInt("proc");

        // イレギュラーなタイミングでクリック無視
        if(GetPhase() != Phase.MAIN_RESULT)
            return true;

        switch(proc)
        {
        // NEXT skips whatever is left of the countdown and goes straight to the stamina check.
        case EventProc.CONTINUE_NEXT:
            appSoundManager.instance.PlaySE("btnNext");
            SetPhase(Phase.MAIN_CHECK_STAMINA);
            break;

        case EventProc.CONTINUE_CANCEL:
            appSoundManager.instance.PlaySE("btnNext");
            SetWindow(WindowType.CANCEL);
            break;
        }
        return false;
    }

    bool OnTouchEnd(sysEventController.Message msg)
    {
        EventProc proc = (EventProc)msg.GetValueInt("proc");
        // Both END procs clear the round play, mark it not playing and save. They then pop this
        // view if the home scene is already current, or push "home" otherwise; UNITBOX also sets
        // the flag that opens the unit top at home.
        switch(proc)
        {
            // ユニットBOX
        case EventProc.END_UNITBOX:
        {
            appSoundManager.instance.PlaySE("btnNext");
            appCommon.instance.roundPlay.Clear();
            appPlayerPrefs.roundPlayParams.isPlay = false;
            appPlayerPrefs.SaveOption();

            appPlayerPrefs.isOpenUnitTopAtHome = true;

            var scene = sysSceneManager.instance.current;
            if(scene is appHomeScene)
            {
                viewController.Pop();
            }
            else
            {
                scene.PushScene("home", true, 4);
            }
            break;
        }

        // ホーム画面
        case EventProc.END_HOME:
        {
            appSoundManager.instance.PlaySE("btnNext");
            appCommon.instance.roundPlay.Clear();
            appPlayerPrefs.roundPlayParams.isPlay = false;
            appPlayerPrefs.SaveOption();

            var scene = sysSceneManager.instance.current;
            if(scene is appHomeScene)
            {
                viewController.Pop();
            }
            else
            {
                scene.PushScene("home", true, 4);
            }
            break;
        }
        }
        return false;
    }

    bool OnTouchCancel(sysEventController.Message msg)
    {
        // CANCEL procs are sent from the yes/no dialog's closed callback in SetupWindow_Cancel,
        // not bound to buttons directly.
        EventProc proc = (EventProc)msg.GetValueInt("proc");
        switch(proc)
        {
        case EventProc.CANCEL_BACK:
            appSoundManager.instance.PlaySE("btnBack");
            SetWindow(WindowType.CONTINUE);
            break;

        case EventProc.CANCEL_OK:
            appSoundManager.instance.PlaySE("btnNext");
            appCommon.instance.roundPlay.Clear();
            appPlayerPrefs.roundPlayParams.isPlay = false;
            appPlayerPrefs.SaveOption();

            // Unlike the END path, confirming a cancel always pushes "home", even when the current
            // scene is already home.
            sysSceneManager.instance.current.PushScene("home", true, 4);
            break;

        }
        return false;
    }

    /// <summary>
    /// Called first by each state's main step. With no switch pending it returns the active window.
    /// Otherwise it moves to "changer" once and returns null, so the caller skips its work this
    /// frame.
    /// </summary>
    NGUIWindowBase CheckWindow()
    {
        if(m_WindowTypeReq == WindowType.NONE)
            return GetActiveWindow();

        if(m_State.GetCurrentStateName() != "changer")
        {
            m_State.RequestState("changer");
        }

        return null;
    }

    /// <summary>
    /// Runs each frame from the open and changer states. On a pending request it disables input and
    /// starts closing the active window. It waits across frames until that window is closed, then
    /// builds the requested window and clears the request.
    /// </summary>
    NGUIWindowBase UpdateWindow()
    {
        NGUIWindowBase active = GetActiveWindow();
        if(m_WindowTypeReq != WindowType.NONE)
        {
            OnInputDisable();
            if(active != null)
                m_WindowClose = Window.Disactivate(false);

            // If no window was active, m_WindowClose is null and the new window is set up in the
            // same frame.
            if(m_WindowClose == null || m_WindowClose.IsClosed())
            {
                m_WindowClose = null;

                m_WindowType = m_WindowTypeReq;
                switch(m_WindowType)
                {
                case WindowType.CONTINUE:  SetupWindow_Continue();  break;
                case WindowType.END:       SetupWindow_End();       break;
                case WindowType.CANCEL:    SetupWindow_Cancel();    break;
                }
                active = GetActiveWindow();
                // The request is cleared only after setup, so the request stays pending until the
                // new window exists.
                m_WindowTypeReq = WindowType.NONE;
            }
        }
        return active;
    }

    void SetWindow(WindowType window)
    {
        // Only records the request; the switch happens later, through CheckWindow and
        // UpdateWindow.
        m_WindowTypeReq = window;
    }

    void SetupWindow_Continue()
    {
        var window = ActivateWindow("Continue");

        // Background values are merged so that field lookups cover both the window and the
        // background.
        m_ValueList = window.valueList;
        var bgWindow = GetActiveBg();
        if(bgWindow != null)
            m_ValueList.Add(bgWindow.valueList);

        SetupCommonLabel(m_ValueList);
        // Labels start with the full display time; StateContinue_Main updates them as the time
        // runs down.
        UpdateContinueLabel(m_ValueList, appCommon.instance.roundPlay.GetResultDispTime());

        // Both buttons send the CONTINUE event and differ only in the proc value.
        m_BtnContainer.BindButtonToEventEx(m_ValueList.GetFieldUIButton("next"),   TouchEvent.CONTINUE, (int)EventProc.CONTINUE_NEXT);
        m_BtnContainer.BindButtonToEventEx(m_ValueList.GetFieldUIButton("cancel"), TouchEvent.CONTINUE, (int)EventProc.CONTINUE_CANCEL);

        // Opening leads to the "continue" state, which enables input and sets MAIN_RESULT.
        window.AddEvent(NGUIWindowBase.EVENT_OPENED, (desc) =>
        {
            m_State.RequestState("continue");
        });
    }

    void SetupWindow_End()
    {
        var window = ActivateWindow("End");

        // BGグループ
        window.DisableGroupObject();
        var roundPlay = appCommon.instance.roundPlay;

        // Example: FAILED_CONNECT selects group 4, while any result not listed keeps group 0.
        int groupIndex = 0;
        if(roundPlay.GetResult() == appGameParam.RoundPlay.Result.SUCCESS)
        {
            // 成功
            groupIndex = GROUP_END_SUCCESS;
        }
        else if(roundPlay.GetResult() == appGameParam.RoundPlay.Result.FAILED_STAMINA)
        {
            // 中断(フレ不足)
            groupIndex = GROUP_END_FAILED_STAMINA;
        }
        else if(roundPlay.GetResult() == appGameParam.RoundPlay.Result.FAILED_CONTINUE)
        {
            // 中断(コンティニュー不可)
            groupIndex = GROUP_END_FAILED_CONTINUE;
        }
        else if(roundPlay.GetResult() == appGameParam.RoundPlay.Result.FAILED_CONNECT)
        {
            // 中断(接続エラー)
            groupIndex = GROUP_END_FAILED_CONNECT;
        }

        m_ValueList = window.GetGroupValueListAll(groupIndex);
        var bgWindow = GetActiveBg();
        if(bgWindow != null)
            m_ValueList.Add(bgWindow.valueList);

		m_ValueList.EnableGroupObjectAll();

        // 共通の数値系ラベル
        SetupCommonLabel(m_ValueList);
        UpdateEndLabel(m_ValueList, appCommon.instance.roundPlay.GetResultDispTime());
        m_BtnContainer.BindButtonToEventEx(m_ValueList.GetFieldUIButton("unitbox"), TouchEvent.END, (int)EventProc.END_UNITBOX);
        m_BtnContainer.BindButtonToEventEx(m_ValueList.GetFieldUIButton("home"),    TouchEvent.END, (int)EventProc.END_HOME);
        // "ok" and "home" both map to END_HOME; UpdateEndLabel shows only one of them, depending
        // on the current scene.
        m_BtnContainer.BindButtonToEventEx(m_ValueList.GetFieldUIButton("ok"),      TouchEvent.END, (int)EventProc.END_HOME);

        window.AddEvent(NGUIWindowBase.EVENT_OPENED, (desc) =>
        {
            m_State.RequestState("end");
        });
    }

    void SetupWindow_Cancel()
    {
        // ウィンドウ消す
        Window.Disactivate(false);

        var window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_YESNO);
        if(window != null)
        {
            appSystemWindow.SetTitleText("中断確認");
            appSystemWindow.SetMessageText("自動周回を中止しますか？");
            window.valueList.SetField("yes", "はい");
            window.valueList.SetField("no" , "いいえ");
            // The "btn" field holds the choice: false until yes is pressed. Yes and no both
            // deactivate the dialog, so the closed callback runs either way and sends CANCEL_OK or
            // CANCEL_BACK from this flag.
            window.valueList.SetField("btn", false);

            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (desc) =>
            {
                if(window.valueList.GetFieldBool("btn"))
                {
                    touchEvent.Send(TouchEvent.CANCEL, (msg) => { msg.valueList.AddField("proc", (int)EventProc.CANCEL_OK); });
                }
                else
                {
                    touchEvent.Send(TouchEvent.CANCEL, (msg) => { msg.valueList.AddField("proc", (int)EventProc.CANCEL_BACK); });
                }
                appSystemWindow.Destroy();
            });

            // The dialog's close control is hidden, so yes and no are the only ways out.
            window.SetChildActive("Close", false);
            window.AddEvent(NGUIWindowBase.EVENT_YES, (desc) =>
            {
                window.valueList.SetField("btn", true);
                appSystemWindow.instance.Disactivate();
            });

            window.AddEvent(NGUIWindowBase.EVENT_NO, (desc) =>
            {
                appSystemWindow.instance.Disactivate();
            });
            window.AddEvent(NGUIWindowBase.EVENT_OPENED, (desc) =>
            {
                // Opening the dialog leads to the "cancel" state, which enables input.
                m_State.RequestState("cancel");
            });
        }
    }

    // コンティニュー・しゅびょー共通で使用するラベルに対しての設定
    void SetupCommonLabel(sysValueList valueList)
    {
        // クエスト名
        var roundPlay = appCommon.instance.roundPlay;

        // The "loopmsg", "orb" and "prevcont_cont" fields hold format templates from the window.
        // Each is read, formatted with round-play numbers and written back over itself.
        valueList.SetField("quest", appCommon.instance.roundPlay.GetQuestName());

        // 周回ループ数
        valueList.SetField("loopmsg", string.Format(valueList.GetFieldString("loopmsg"), roundPlay.GetClearNum(), roundPlay.GetRestRepeatNum()));

        // 素材数
        valueList.SetField("orb", string.Format(valueList.GetFieldString("orb"), roundPlay.GetRestOrbNum()));

        // コンティニュー回数
        if(roundPlay.GetContinueNum() == 0) {
            // With zero continues, the no-continue line is shown instead of the formatted count.
            valueList.SetActive("prevcont_cont",   false);
            valueList.SetActive("prevcont_nocont",  true);
        } else {
            valueList.SetActive("prevcont_cont",   true, string.Format(valueList.GetFieldString("prevcont_cont"), roundPlay.GetContinueNum()));
            valueList.SetActive("prevcont_nocont", false);
        }
        // Rate is floored after scaling: 0.876 becomes "87%".
        valueList.SetField("nocont", Mathf.Floor(roundPlay.GetNoContinueRate() * 100f) + "%");

        valueList.SetField("exp", sysHelper.GetString(roundPlay.GetExp(), true));
        valueList.SetField("coin", sysHelper.GetString(roundPlay.GetCoin(), true));

        var unitItems = roundPlay.GetItems(appCommonParam.ItemType.CHARA);
        var bukItems  = roundPlay.GetItems(appCommonParam.ItemType.BUILDUP);
        var evoItems  = roundPlay.GetItems(appCommonParam.ItemType.EVOLUTION);

        // The same build-up items are counted twice, with flag false for "kame" and true for
        // "tas".
        int bukCnt = roundPlay.GetBuildupItemCount(bukItems, false);
        int bukCnt2 = roundPlay.GetBuildupItemCount(bukItems, true);

        valueList.SetField("unit", sysHelper.GetString(appUIUtil.GetItemCnt(unitItems), true));
        valueList.SetField("evo",  sysHelper.GetString(appUIUtil.GetItemCnt(evoItems),  true));
        valueList.SetField("kame", sysHelper.GetString(bukCnt, true));
        valueList.SetField("tas",  sysHelper.GetString(bukCnt2, true));
    }

    /// <summary>
    /// Called at setup and every frame in MAIN_RESULT with the remaining time. Without enough
    /// stamina, the next button is disabled and its message grayed. With auto recovery on, the time
    /// to recover is shown; with it off, the run is marked FAILED_STAMINA and END is requested.
    /// </summary>
    void UpdateContinueLabel(sysValueList valueList, float time)
    {
        var roundPlay = appCommon.instance.roundPlay;

        UIButton btn = m_ValueList.GetFieldUIButton("next");
        UILabel  msg = m_ValueList.GetFieldUILabel("nextmsg");
        if(!IsStamina())
        {
            if(btn != null) btn.isEnabled = false;
            if(msg != null) msg.color = Color.gray;

            int stamina = appPlayerPrefs.GetStamina();
            if(stamina < roundPlay.GetQuestStamina())
            {
                // 素材があれば自動的に回復させる
                if(roundPlay.IsStaminaAutoRecover())
                {
                    long recSec = appPlayerPrefs.GetStaminaRecoverTimeSec(roundPlay.GetQuestStamina());
                    // Example: recSec 3725 gives hour 1, leaving 125, then minute 2, leaving 5 as
                    // seconds, shown as "01:02:05".
                    int hour = (int)Mathf.Floor((float)(recSec / 3600.0));
                    recSec -= (hour * 3600);
                    int minute = (int)Mathf.Floor(recSec / 60.0f);
                    recSec -= minute * 60;
                    int second = (int)recSec;

                    m_ValueList.SetActive("autopush", false);
                    m_ValueList.SetActive("recstamina", true);
                    m_ValueList.SetField("rectime", string.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, second));
                }
                // 素材がなく自動回復させようがない
                else
                {
                    roundPlay.SetResult(appGameParam.RoundPlay.Result.FAILED_STAMINA);
                    SetWindow(WindowType.END);
                }
            }
        }
        else
        {
            if(btn != null) btn.isEnabled = true;
            if(msg != null) msg.color = Color.white;

            // Rounding up shows 0.2 seconds left as 1; the auto-advance notice is hidden once it
            // reaches 0.
            int sec = Mathf.CeilToInt(time);
            m_ValueList.SetField("time", string.Format("{0:N0}", sec));
            m_ValueList.SetActive("autopush", (sec > 0));
            m_ValueList.SetActive("recstamina", false);
        }

        return;
    }

    void UpdateEndLabel(sysValueList valueList, float time)
    {

        // On the home scene "ok" is shown, because END_HOME pops back there; elsewhere "home" is
        // shown and pushes the home scene.
        if(sysSceneManager.instance.current is appHomeScene)
        {
            valueList.SetActive("ok", true);
            valueList.SetActive("home", false);
        }
        else
        {
            valueList.SetActive("ok", false);
            valueList.SetActive("home", true);
        }

        return;
    }

    protected override void StateChange(sysStateMachine state)
    {
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The callback is null; the loaded prefab is fetched by the "window" key in StateLoad_End.
        m_Requests.Add("window", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Quest/Panel_QuestLapResult.prefab", (sysAsset.Callback)null));
    }

    protected override void StateLoad_Main(sysStateMachine state)
    {
        base.StateLoad_Main(state);
    }

    /// <summary>
    /// Picks the first window. If the result is no longer PLAYING, it goes straight to END without
    /// recording rewards again. Otherwise it adds the lap's bonus and exp, counts the clear, and
    /// checks the repeats left.
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
        base.StateLoad_End(state);

        var request = m_Requests.Get("window");
        if(request != null)
        {
            SetupLoadedWindowObject(request);
        }

        // クローズボタンを登録
        m_BtnContainer.BindButtonToEventArray("Close", TouchEvent.CLOSE);

        // BEGINステートで戻るときに結果バレしちゃわないように
        var roundPlay = appCommon.instance.roundPlay;
        if(roundPlay.GetResult() != appGameParam.RoundPlay.Result.PLAYING)
        {
            SetWindow(WindowType.END);
        }
        else
        {

            // 報酬を獲得するストア
            roundPlay.AddItem(ref appPlayerPrefs.gotBonus, appPlayerPrefs.questExp);
            roundPlay.AddClearNum();

            if(roundPlay.GetRestRepeatNum() > 0)
            {
                bool isContinue = true;

                // フレ不足
                if(appPlayerPrefs.GetStamina() < roundPlay.GetQuestStamina() &&
                   roundPlay.GetRestOrbNum() == 0 && !roundPlay.IsStaminaAutoRecover())
                {
                    roundPlay.SetResult(appGameParam.RoundPlay.Result.FAILED_STAMINA);
                    isContinue = false;
                }

                if(isContinue)
                    SetWindow(WindowType.CONTINUE);
                else
                    SetWindow(WindowType.END);
            }
            else
            {
                // No repeats left means every lap finished, so the run succeeds.
                roundPlay.SetResult(appGameParam.RoundPlay.Result.SUCCESS);

                SetWindow(WindowType.END);
            }
        }
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        // The first requested window is built here, during the open state.
        UpdateWindow();
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        base.StateOpen_End(state);
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
        base.StateClose_Begin(state);
    }

    protected override void StateClose_Main(sysStateMachine state)
    {
        base.StateClose_Main(state);
    }

    protected override void StateClose_End(sysStateMachine state)
    {
        base.StateClose_End(state);
    }

    void StateChanger(sysStateMachine state)
    {
        UpdateWindow();
    }

    void StateContinue_Begin(sysStateMachine state)
    {
        OnInputEnable();
        SetPhase(Phase.MAIN_RESULT);
    }

    void StateContinue_Main(sysStateMachine state)
    {
        var roundPlay = appCommon.instance.roundPlay;
        // A null window means a switch is pending, so phase logic waits.
        if(CheckWindow() == null) return;

        switch(m_Phase)
        {
        // [1]
        case Phase.MAIN_RESULT:

            // タイマー減算
            float t = roundPlay.GetResultDispTime() - state.time;
            if(t < 0.0) t = 0;

            // 表示更新
            UpdateContinueLabel(m_ValueList, t);

            // The next lap starts automatically only when stamina suffices; otherwise the result
            // stays up until the player cancels or the cost is covered.
            if(t <= 0 && IsStamina()) {
                SetPhase(Phase.MAIN_CHECK_STAMINA);
            }
            break;

        // [2]
        case Phase.MAIN_CANCEL:
            break;

        // [3]
        case Phase.MAIN_CHECK_STAMINA:
            // Order of choice: enough stamina refreshes user data, orbs left spend one, and
            // otherwise the run fails to the END window.
            if(appPlayerPrefs.GetStamina() >= roundPlay.GetQuestStamina())
            {
                SetPhase(Phase.MAIN_API_USERDATA);
            }
            else if(roundPlay.GetRestOrbNum() > 0)
            {
                SetPhase(Phase.MAIN_API_STAMINARECOVER);
            }
            else
            {
                roundPlay.SetResult(appGameParam.RoundPlay.Result.FAILED_STAMINA);
                SetWindow(WindowType.END);
                SetPhase(Phase.MAIN_RESULT);
            }
            break;

        // [4] UserDataAPI発行(フレ値チェック)
        case Phase.MAIN_API_USERDATA:
            // Moving to the WAIT phase first makes the request go out once; the WAIT case does
            // nothing until the callback acts.
            SetPhase(Phase.MAIN_API_USERDATA_WAIT);

            var api = new appNetElm_UserGet();
            api.OnSuccess = (elm) =>
            {
                var rs = elm.GetResponse<appNetElm_UserGet.Response>();
                if(rs != null)
                {
                    appPlayerPrefs.playerData = rs.user;
                }

                // Stamina is checked again with the server's user data. If it is still short, the
                // phase returns to MAIN_RESULT and the countdown restarts.
                if(appPlayerPrefs.GetStamina() >= roundPlay.GetQuestStamina())
                {
                    // Pushing the game scene starts the next lap.
                    sysSceneManager.instance.current.PushScene("game", true);
                }
                else
                {
                    SetPhase(Phase.MAIN_RESULT);
                }
            };
            appNetwork.instance.RequestAdd(api);
            break;

        // [5] フレ回復API発行
        case Phase.MAIN_API_STAMINARECOVER:
            SetPhase(Phase.MAIN_API_STAMINARECOVER_WAIT);

            if(!appNetwork.instance.haveSID)
            {
                touchEvent.Send(TouchEvent.CONTINUE, (msg) => { msg.valueList.AddField("proc", (int)EventProc.CONTINUE_NEXT); });
                break;
            }

            var req = new appNetElm_MoneyUse.Request();
            // The first shop item entry is the one spent.
            req.shop_item_id = (int)appPlayerPrefs.shopItemDatas[0].id;

            var api2 = new appNetElm_MoneyUse(req);
            api2.OnSuccess = (elm) =>
            {
                var rs = api2.GetResponse<appNetElm_MoneyUse.Response>();
                if(rs != null)
                {
                    // The used orb count grows only when a response arrives, just before the next
                    // lap starts.
                    roundPlay.SetUsedOrbNum(roundPlay.GetUsedOrbNum() + 1);
                    sysSceneManager.instance.current.PushScene("game", true);
                }
            };
            appNetwork.instance.RequestAdd(api2);
            break;

        // [6] ユーザーデータAPI完了を待つ
        case Phase.MAIN_API_USERDATA_WAIT:
            break;
        }
    }

    void StateContinue_End(sysStateMachine state)
    {
        OnInputDisable();
    }

    /// <summary>
    /// The run is marked not playing as soon as the END window opens, before any button is pressed.
    /// </summary>
    void StateEnd_Begin(sysStateMachine state)
    {
        OnInputEnable();

        appGameManager.instance.SetSleep(sysGameManager.Sleep.SYSTEM_SETTING);

        appPlayerPrefs.roundPlayParams.isPlay = false;
        appPlayerPrefs.SaveOption();

    }

    void StateEnd_Main(sysStateMachine state)
    {
        if(CheckWindow() == null) return;

    }

    void StateEnd_End(sysStateMachine state)
    {
        OnInputDisable();
    }

    void StateCancel_Begin(sysStateMachine state)
    {
        OnInputEnable();
    }

    void StateCancel_Main(sysStateMachine state)
    {
        if(CheckWindow() == null) return;

    }

    void StateCancel_End(sysStateMachine state)
    {
        OnInputDisable();
    }

    /// <summary>
    /// Values index the touch process slots registered in Initialize.
    /// </summary>
    private enum TouchEvent
    {
        CLOSE = 0,
        CONTINUE,
        END,
        CANCEL,

        MAX,
    }

    /// <summary>
    /// NONE doubles as "no pending request" for m_WindowTypeReq.
    /// </summary>
    private enum WindowType
    {
        NONE = 0,
        CONTINUE,
        END,
        CANCEL,

    };

    /// <summary>
    /// Carried as the integer "proc" field of event messages; each handler casts it back.
    /// </summary>
    private enum EventProc
    {
        //コンティニュー
        CONTINUE_NEXT = 0,
        CONTINUE_CANCEL,

        //終了
        END_UNITBOX,
        END_HOME,

        // 途中終了 
        CANCEL_BACK,
        CANCEL_OK
    }

    private enum Phase
    {
        // プログラム側しか使いませんよー
        NONE = 0,
        MAIN_RESULT,            //    リザルトの表示
        MAIN_CANCEL,            //    途中終了
        MAIN_CHECK_STAMINA,     //    フレ値のチェック

        MAIN_API_USERDATA,            //    UserDataAPI発行
        MAIN_API_USERDATA_WAIT,            //    UserDataAPI完了を待つ

        MAIN_API_STAMINARECOVER,            //    フレ回復
        MAIN_API_STAMINARECOVER_WAIT,            //    フレ回復まち
    }
}

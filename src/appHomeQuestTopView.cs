/*
 * Drives the quest top screen through its load, open, main, tutorial and close states on the
 * view's state machine. Loading checks the client clock against the server, moves to the title
 * scene after a day change, and otherwise builds the panel from a prefab. Opening waits for
 * banners, plays the open animation, then enters the tutorial or main state, and the top queued
 * input in appHomeParams is replayed when it targets this view. Button handlers set a stage
 * category and close-push a quest list, while m_IsCloseBack decides whether the shared background
 * closes with this view.
 */
using System;
using UnityEngine;

/*
 * メインクエスト画面ビュー.
 */
public class appHomeQuestTopView : sysViewBase {
    /*
     * タッチイベント.
     */
    public enum TouchEvent: int {
        /// <summary>
        /// Each value is a slot in the touchEvent table sized by MAX in Initialize, and ButtonSetup
        /// binds the prefab's buttons to these ids.
        /// </summary>
        RETURN,
        NORMAL,
        EVENT,
        TICKET,
        BANNER,
        EVENT_SCHEDULE,
        //
        MAX,
    }

    /*
     * 開始フェーズ.
     */
    enum OpenPhase: int {
        /// <summary>
        /// Stored in state.proc during OPEN: BANNER waits for banner data, OPEN shows the panel,
        /// OPEN_WAIT waits for the animation, and END idles until the requested state takes over.
        /// </summary>
        BANNER,
        OPEN,
        OPEN_WAIT,
        //
        END
    };

    /*
     * 終了フェーズ.
     */
    enum ClosePhase: int {
        /// <summary>
        /// Stored in state.proc during CLOSE; the two OPEN_HOME_BACK phases run only when
        /// StateClose_Begin decides the home main background must be reopened first.
        /// </summary>
        OPEN_HOME_BACK,
        OPEN_HOME_BACK_WAIT,
        CLOSE,
        CLOSE_WAIT,
        // 終了.
        END,
    }

    /*
     * プライベート変数.
     */
    private appUIButtonContainer m_BtnContainer        = null;
    private appUiOpenCloseController m_OpenClose       = null;
    private appUiOpenCloseController m_BackOpenClose   = null;
    private GameObject m_ActiveRoot                    = null;
    private appBannerController m_BannerCtrl           = null;
    private GameObject m_TasQuestBadge                 = null;
    private appUIBadge m_TicketBadge                   = null;
    private GameObject m_TicketNone                    = null;

    /// <summary>
    /// Loaded in StateLoad_Main at proc 10.
    /// </summary>
    private readonly string PREFAB_NAME = "Prefabs/UI/Quest/Panel_QuestTop.prefab";
    /// <summary>
    /// Set once the tutorial window is closed, and read by IsTutorial to skip the tutorial
    /// afterwards.
    /// </summary>
    private readonly string TUTORIAL_KEY = "questTutorial";

    /// <summary>
    /// Tween ids passed to the background controller's Open and Close. TWEEN_BACK_IN's value 10 is
    /// also used as a step number in StateLoad_Main and as the rank limit in IsTutorial.
    /// </summary>
    private const int TWEEN_BACK_IN = 10;
    private const int TWEEN_BACK_OUT = 11;

    // クローズ時に背景を閉じるか.
    private bool m_IsCloseBack = true;

    /*
     * コンストラクタ.
     */
    public appHomeQuestTopView(string id)
        : base(id)
    {
        // With |=, isDirty becomes true if the setter returns true, and only then is
        // SaveBeginnerSupport called.
        bool isDirty = false;
        isDirty |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.HOME_QUEST, true);

        if (isDirty) {
            appPlayerPrefs.SaveBeginnerSupport();
        }
    }

    /*
     * バック開いているか.
     */
    public bool isBackOpened
    {
        get
        {
            // Returns true while no background controller exists, so code that polls this before
            // ObjectSetup has run does not wait on it.
            return (m_BackOpenClose != null ? m_BackOpenClose.IsOpened : true);
        }
    }

    /*
     * バック閉じているか.
     */
    public bool isBackClosed
    {
        get
        {
            // Like isBackOpened, a missing controller counts as closed.
            return (m_BackOpenClose != null ? m_BackOpenClose.IsClosed : true);
        }
    }

    /*
     * 初期化.
     */
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);
        // The table holds MAX entries, six here, before the handlers are registered, and each
        // handler runs on a PULL event.
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess((int)sysEventController.Type.PULL, TouchEvent.RETURN, this.OnTouchReturn);
        touchEvent.SetProcess((int)sysEventController.Type.PULL, TouchEvent.NORMAL, this.OnNormal);
        touchEvent.SetProcess((int)sysEventController.Type.PULL, TouchEvent.EVENT, this.OnEvent);
        touchEvent.SetProcess((int)sysEventController.Type.PULL, TouchEvent.TICKET, this.OnTicket);
        touchEvent.SetProcess((int)sysEventController.Type.PULL, TouchEvent.BANNER, this.OnTouchBanner);
        touchEvent.SetProcess((int)sysEventController.Type.PULL, TouchEvent.EVENT_SCHEDULE, this.OnEventSchedule);
        // メインステート追加
        m_State.AddState("tutorial", new sysStateMachine.StateMethod(this.StateTutorial_Begin), this.StateTutorial_Main, this.StateTutorial_End);
        // バナーコントローラ初期化
        m_BannerCtrl = new appBannerController();
        // Created here, before loading, because StateOpen_Begin, StateOpen_Main and StateMain_Main
        // all use this controller.
        m_BannerCtrl.enableSpriteSnap = true;
        m_BannerCtrl.Initialize(20);
    }

    /*
     * オブジェクトセットアップ.
     */
    private void ObjectSetup()
    {
        // ボタンセットアップ
        this.ButtonSetup();
        // 背景コントローラー制御
        m_BackOpenClose = new appUiOpenCloseController();
        // Must exist before SetBackgroundActive at the end of this method, which returns at once
        // when the controller is null.
        m_BackOpenClose.Initialize(GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Background", true));

        // バッジ
        m_TasQuestBadge = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "BadgeEvent", true);
        m_TicketBadge = new appUIBadge(GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "BadgeTicket", true));
        m_TicketNone = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "LabelNoneTicket", true);
        // RefreshBadge needs both badge fields found above, and its result enables the ticket
        // button only when a usable ticket exists or when the badge object is missing.
        bool hasItems = RefreshBadge();

        UIButton ticketButton = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, "Btn_Ticket", true);

        if (ticketButton != null)
        {
            ticketButton.isEnabled = hasItems;
        }

        // バナー
        GameObject banner = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Banner");
        // Without a Banner object the controller gets no root, but StateOpen_Begin still requests
        // banner data.
        if (banner != null) {
            m_BannerCtrl.SetRootObject(banner);
            m_BannerCtrl.SetAdventObject("Advent");
            m_BannerCtrl.SetSingleBanner(false);
        }

        // 回るやつのルート
        m_ActiveRoot = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "ActiveRoot", true);

        // 背景を開く
        this.SetBackgroundActive(true);
    }

    /*
     * ボタンセットアップ.
     */
    private void ButtonSetup()
    {
        // Names must match objects in the prefab. The banner area responds through a 2D collider
        // instead of a button.
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN);
        m_BtnContainer.BindButtonToEvent("Btn_Normal", TouchEvent.NORMAL);
        m_BtnContainer.BindButtonToEvent("Btn_Event",  TouchEvent.EVENT);
        m_BtnContainer.BindButtonToEvent("Btn_Ticket", TouchEvent.TICKET);
        m_BtnContainer.BindButtonToEvent("btn_schadule", TouchEvent.EVENT_SCHEDULE);
        m_BtnContainer.BindCollider2DToEvent("BannerPanel", TouchEvent.BANNER);
    }

    /*
     * 解放.
     */
    public override void Release()
    {
        // The handlers set EVENT or TICKET, so the category is returned to NORMAL here, and the
        // atlas loaded in StateLoad_Begin is unloaded.
        base.Release();
        // UI 解放
        if (m_BtnContainer != null) {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }
        if (m_BannerCtrl != null) {
            m_BannerCtrl.Release();
            m_BannerCtrl = null;
        }
        // ホームのパラメータのステージ種別をノーマルに戻す
        appHomeParams.Instance.SetStageCategory(appCommonParam.StageCategory.NORMAL);
        // アトラス
        appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
    }

    /*
     * ステート：LOAD：開始.
     */
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // アトラス読み込む
        appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);
    }

    /*
     * ステート：LOAD：主処理.
     */
    protected override void StateLoad_Main(sysStateMachine state)
    {
        // Steps: 0 checks the clock, 5 waits for the time request, 10 checks for a day change and
        // starts the prefab load, and 20 lets the base class finish loading.
        switch (state.proc) {
        case 0:
            // 日付変更チェック、絶対時間を取得して、正しければステートを進める
            if (appNetworkUtil.CheckAbsoluteTimeAndClientTime()) {
                //絶対時間の取得
                // データ受信完了後にコールされる処理
                var adjustTimeElm = new appNetElm_AdjustTime();
                // The request's completion callback moves proc from 5 to 10, and until then case 5
                // does nothing each frame.
                adjustTimeElm.OnCnctEnd = () => {
                    state.proc = (int)TWEEN_BACK_IN;
                };

                appNetwork.instance.RequestAdd(adjustTimeElm);
                state.proc = 5;
            }
            else {
                // 問題なければそのまま進める
                state.proc = (int)TWEEN_BACK_IN;
            }
            break;

        case 5:
            // NOP: 絶対時間取得中
            break;

        // This step number reuses the value of TWEEN_BACK_IN.
        case 10:
            // 日付が変わっているか？
            if (appPlayerPrefs.IsPassNewDay()) {
                // After a day change the title scene is pushed and proc becomes 100, which matches
                // no case, so this view stops loading.
                sysSceneManager.instance.current.PushScene("title", true);

                // 完了まで待機
                state.proc = 100;
                return; //完了まで抜ける
            }

            // The request is stored under GetId(), and case 20 hands polling to the base
            // implementation.
            m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_NAME));
            state.proc = 20;
            break;

        case 20:
            // 標準実装.
            base.StateLoad_Main(state);
            break;
        }
    }

    /*
     * ステート：LOAD：終了.
     */
    protected override void StateLoad_End(sysStateMachine state)
    {
        // The request is looked up under the literal questTop, while StateLoad_Main stores it
        // under GetId(), so the panel is built only when the view was constructed with that id.
        sysAssetLoader.RequestInfo request = m_Requests.Get("questTop");
        if (request != null) {
            // ボタン作成
            m_BtnContainer = appUIUtil.SetupButtonContainer(request, "questTop");

            // 開閉コントローラー作成
            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(m_BtnContainer.RootObject);

            // オブジェクトセットアップ
            this.ObjectSetup();

            // Stays hidden until OpenPhase.OPEN activates it after the banners have loaded.
            m_BtnContainer.RootObject.SetActive(false);
        }
    }

    /*
     * ステート：MAIN：主処理.
     */
    protected override void StateMain_Main(sysStateMachine state)
    {
        base.StateMain_Main(state);
        if(m_BannerCtrl != null){
            // Banners keep animating while the view is in its main state.
            m_BannerCtrl.Update();
        }
    }

    /*
     * ステート：OPEN：開始.
     */
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // バナっこ
        if(m_BannerCtrl != null){
            // 表示取得
            m_BannerCtrl.UnloadAtlas();
            m_BannerCtrl.SetParam(appNetworkElement.DataBanner.DispId.Quest);
            m_BannerCtrl.SetSingleBanner(false);
            m_BannerCtrl.RequestLoad();
            // The loading icon is started only when a banner controller exists, which matches the
            // close in OpenPhase.BANNER.
            appUIUtil.StartLoadingIcon();
        }

        // 回るやつ駆動開始
        if (m_ActiveRoot != null && !m_ActiveRoot.activeSelf) {
            // Turned on here and off again in StateClose_End.
            m_ActiveRoot.SetActive(true);
        }

        state.proc = (int)OpenPhase.BANNER;
    }

    /*
     * ステート：OPEN：主処理.
     */
    protected override void StateOpen_Main(sysStateMachine state)
    {
        switch((OpenPhase)state.proc){
        case OpenPhase.BANNER:
            // With no banner controller this phase passes at once. Otherwise it repeats each frame
            // until IsLoadEnd returns true.
            if (m_BannerCtrl != null) {
                if (!m_BannerCtrl.IsLoadEnd()) {
                    break;
                }
                appUIUtil.CloseLoadingIcon();
            }
            state.proc = (int)OpenPhase.OPEN;
            break;

        case OpenPhase.OPEN:
            if (m_BtnContainer != null) {
                m_BtnContainer.RootObject.SetActive(true);
            }

            if (m_OpenClose != null) {
                m_OpenClose.Open();
            }

            // バナー初期化と生成
            if (m_BannerCtrl != null) {
                // Banner objects are built only after their data finished loading in the BANNER
                // phase.
                m_BannerCtrl.Setup();
                m_BannerCtrl.SetUpdateSprite(true);
            }

            state.proc = (int)OpenPhase.OPEN_WAIT;
            break;

        case OpenPhase.OPEN_WAIT:
            // バナーの更新
            if(m_BannerCtrl != null){
                m_BannerCtrl.Update();
            }

            // ウインドウオープンアニメが終わるまで待機
            if (m_OpenClose.IsOpened) {
                // IsTutorial chooses between the tutorial and main states, and sprite updates
                // switched on in OPEN are switched off once the change is requested.
                string state_name = IsTutorial() ? "tutorial" : "main";
                state.RequestState(state_name);

                m_BannerCtrl.SetUpdateSprite(false);
                state.proc = (int)OpenPhase.END;
            }
            break;
        }
    }

    /*
     * ステート：OPEN：終了.
     */
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;

        // メインステートへ遷移指示が来ているかチェック
        if (state.GetRequestStateName() != "tutorial") {
            appHomeParams.HomeInputQueue queue = appHomeParams.Instance.GetTopQueue();
            if (queue != null && queue.viewName == this.GetId()) {
                this.touchEvent.Send(queue.touchEvent);
                appHomeParams.Instance.DequeueInput();
            }
        }

        // Home characters stay hidden while this view is open, and OnTouchReturn shows them again.
        appHomeCharaManager.instance.SetDisp(false);
    }

    /*
     * ステート：CLOSE：開始.
     */
    protected override void StateClose_Begin(sysStateMachine state)
    {
        // Starts the panel's close animation, which CLOSE_WAIT polls.
        m_OpenClose.Close();

        sysViewLayer topLayer = this.viewController.GetCurrentLayer();
        string topLayerId = (topLayer != null ? topLayer.GetId() : string.Empty);

        // ホームメインとクエストリスト以外ではホームの背景を開く
        bool isSkip = !(topLayerId == "homeMain" || topLayerId == "questList");
        state.proc = (isSkip ? (int)ClosePhase.OPEN_HOME_BACK : (int)ClosePhase.CLOSE);
    }

    /*
     * ステート：CLOSE：主処理.
     */
    protected override void StateClose_Main(sysStateMachine state)
    {
        ClosePhase phase = (ClosePhase)state.proc;
        switch (phase) {
        case ClosePhase.OPEN_HOME_BACK:      // ホームメインのビュー開く
            // ホーム画面の背景を開く
            appHomeMainView mainView = this.viewController.GetView<appHomeMainView>();
            if (mainView != null) {
                mainView.SetBackgroundActive(true);
            }
            state.proc = (int)ClosePhase.OPEN_HOME_BACK_WAIT;
            break;

        case ClosePhase.OPEN_HOME_BACK_WAIT: // ホームメインのビュー開くの待機
            // ホーム画面の背景が開くのを待つ
            appHomeMainView mainViewBackOpen = this.viewController.GetView<appHomeMainView>();
            // A missing home main view counts as opened so the close can continue.
            if (mainViewBackOpen == null || mainViewBackOpen.isBackOpened) {
                state.proc = (int)ClosePhase.CLOSE;
            }
            break;

        case ClosePhase.CLOSE:      // ビューを閉じる
            // 背景を閉じる
            if (m_IsCloseBack) {
                m_BackOpenClose.Close((int)TWEEN_BACK_OUT);
            }
            state.proc = (int)ClosePhase.CLOSE_WAIT;
            break;

        case ClosePhase.CLOSE_WAIT: // ビューを閉じる待機
            if (m_OpenClose.IsClosed) {
                // Idle is requested only after the panel has closed and, when the background was
                // also closing, after its tween has finished too.
                if(!m_IsCloseBack || m_BackOpenClose.IsClosed) {
                    state.RequestState("idle");

                    state.proc = (int)ClosePhase.END;
                }
            }
            break;
        }
    }

    /*
     * ステート：CLOSE：終了.
     */
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;

        // 戻るとき以外は次の画面でバック表示するため
        m_IsCloseBack = true;

        // 回るやつ駆動停止
        if (m_ActiveRoot != null && m_ActiveRoot.activeSelf) {
            m_ActiveRoot.SetActive(false);
        }
    }

    /*
     * ステート：TUTORIAL：開始.
     */
    private void StateTutorial_Begin(sysStateMachine state)
    {
        // 単体ウィンドウ生成.
        appCommonWindowView view = new appCommonWindowView("questTutorial", appCommonWindowView.WindowType.SINGLE, false);
        if (view != null) {
            // Missing message data gives an empty title and message. The OK label comes from the
            // local common messages.
            appMessageParam.MessageSet message_set = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "SupportWindow", "Quest");
            string title = message_set != null ? message_set.GetString("title") : string.Empty;
            string message = message_set != null ? message_set.GetString("message") : string.Empty;
            string ok = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");

            view.SetTitle(title);
            view.SetMessage(message);
            view.SetButtonLabel(ok, 0);

            // StateTutorial_Main then polls the controller until this window is gone.
            this.viewController.Push(view.GetId(), view);
        }
    }

    /*
     * ステート：TUTORIAL：主処理.
     */
    private void StateTutorial_Main(sysStateMachine state)
    {
        // The main state is requested on the first frame GetView finds no appCommonWindowView.
        appCommonWindowView view = viewController.GetView<appCommonWindowView>();
        if (view == null) {
            state.RequestState("main");
        }
    }

    /*
     * ステート：TUTORIAL：終了.
     */
    private void StateTutorial_End(sysStateMachine state)
    {
        // The flag is saved so IsTutorial skips the tutorial on later opens, and then the queued
        // input held back in StateOpen_End is replayed.
        appPlayerPrefs.SetTutorialFlag(TUTORIAL_KEY, true);
        appPlayerPrefs.SaveTutorial();

        appHomeParams.HomeInputQueue queue = appHomeParams.Instance.GetTopQueue();
        if (queue != null && queue.viewName == this.GetId()) {
            this.touchEvent.Send(queue.touchEvent);
            appHomeParams.Instance.DequeueInput();
        }
    }

    /*
     * イベント：戻るボタンタッチ.
     */
    protected override bool OnTouchReturn(sysEventController.Message msg)
    {
        // Taps are ignored unless the view is in its main state.
        if (!this.isMainState) {
            return false;
        }

        appSoundManager.instance.PlaySE("btnBack");
        this.viewController.Pop();
        // Shows again the characters that StateOpen_End hid.
        appHomeCharaManager.instance.SetDisp(true);

        return false;
    }

    /*
     * ノーマルダンジョンボタンを押したとき.
     */
    private bool OnNormal(sysEventController.Message msg)
    {
        if (!this.isMainState) {
            return false;
        }
        // The sound plays before CheckBoxOver, so it is heard even when the box-over window stops
        // the move.
        appSoundManager.instance.PlaySE("btnNext");

        bool isOver = CheckBoxOver();
        if(isOver){
            return false;
        }

        // The category is stored in appHomeParams and passed to the list view, and m_IsCloseBack
        // is cleared so the CLOSE phase leaves the background open.
        appHomeParams.Instance.SetStageCategory(appCommonParam.StageCategory.NORMAL);
        this.viewController.ClosePush("questList", new appHomeQuestListView("questList", appCommonParam.StageCategory.NORMAL));
        m_IsCloseBack = false;

        return false;
    }

    /*
     * イベントボタンを押したとき.
     */
    private bool OnEvent(sysEventController.Message msg)
    {
        if (!this.isMainState) {
            return false;
        }
        appSoundManager.instance.PlaySE("btnNext");

        bool isOver = CheckBoxOver();
        if (isOver) {
            return false;
        }

        // Same flow as OnNormal with the EVENT category.
        appHomeParams.Instance.SetStageCategory(appCommonParam.StageCategory.EVENT);
        this.viewController.ClosePush("questList", new appHomeQuestListView("questList", appCommonParam.StageCategory.EVENT));
        m_IsCloseBack = false;

        return false;
    }

    /*
     * チケットを押したとき.
     */
    private bool OnTicket(sysEventController.Message msg)
    {
        if (!this.isMainState) {
            return false;
        }
        appSoundManager.instance.PlaySE("btnNext");

        bool isOver = CheckBoxOver();
        if(isOver) {
            return false;
        }

        // Same flow with the TICKET category, which the banner's BeginnerMulti case also uses.
        appHomeParams.Instance.SetStageCategory(appCommonParam.StageCategory.TICKET);
        this.viewController.ClosePush("questList", new appHomeQuestListView("questList", appCommonParam.StageCategory.TICKET));
        m_IsCloseBack = false;
        return false;
    }

    /*
     *　バナーをタッチしたとき.
     */
    private bool OnTouchBanner(sysEventController.Message msg)
    {
        if (m_BannerCtrl != null) {
            // This handler does not check the main state, but the handlers it calls do. Each
            // acting case queues an input addressed to questList, then opens the list.
            switch (m_BannerCtrl.GetCurrentParamMoveDest()) {

                // latestQuest and firstFriend queue the same input, which pairs data.val1 with the
                // latest quest id, and both open the normal list.
                case appBannerController.MoveDest.latestQuest:{
                    // 最新クエスト
                    appNetworkElement.DataBanner data = m_BannerCtrl.GetCurrentParam();
                    appHomeParams.Instance.EnqueueInput("questList", 1, data.val1, appEventParam.GetLatestQuestId());
                    this.OnNormal(msg);
                    break;
                }

                case appBannerController.MoveDest.firstFriend:{
                    // フレンド初回
                    appNetworkElement.DataBanner data = m_BannerCtrl.GetCurrentParam();
                    appHomeParams.Instance.EnqueueInput("questList", 1, data.val1, appEventParam.GetLatestQuestId());
                    this.OnNormal(msg);
                    break;
                }

                case appBannerController.MoveDest.eventQuest:{
                    // イベントクエスト
                    appNetworkElement.DataBanner data = m_BannerCtrl.GetCurrentParam();
                    appHomeParams.Instance.EnqueueInput("questList", 1, data.val1, data.val2);
                    this.OnEvent(msg);
                    break;
                }

                case appBannerController.MoveDest.quest:{
                    // 各種クエスト
                    appNetworkElement.DataBanner data = m_BannerCtrl.GetCurrentParam();
                    // Only BeginnerMulti banners act here, by opening the ticket list. Other quest
                    // banners do nothing.
                    if(data.disp_cond == appNetworkElement.DataBanner.DispCondition.BeginnerMulti){
                        appHomeParams.Instance.EnqueueInput("questList", 1, data.val1, data.val2);
                        this.OnTicket(msg);
                    }
                    break;
                }
                default:
                    m_BannerCtrl.IsPushed();
                    break;
            }
        }

        return false;
    }

    /*
     * イベントスケジュールボタンを押したとき.
     */
    private bool OnEventSchedule(sysEventController.Message msg)
    {
        if (!this.isMainState) {
            return false;
        }

        // Unlike the list handlers, this one does not call CheckBoxOver, and it plays its sound
        // after the close-push.
        this.viewController.ClosePush("eventSchedule", new appHomeEventScheduleView("eventSchedule"));
        m_IsCloseBack = false;
        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

    /*
     * 背景背景状態設定.
     */
    public void SetBackgroundActive(bool active)
    {
        // Does nothing until ObjectSetup has created the controller. Otherwise it opens with
        // TWEEN_BACK_IN or closes with TWEEN_BACK_OUT, and only when the background is not already
        // in that state.
        if (m_BackOpenClose == null) { return; }

        if (active) {
            if (!m_BackOpenClose.IsOpen) {
                m_BackOpenClose.Open((int)TWEEN_BACK_IN);
            }
        }
        else {
            if (!m_BackOpenClose.IsClose) {
                m_BackOpenClose.Close((int)TWEEN_BACK_OUT);
            }
        }
    }

    /*
     * バッジ更新.
     */
    private bool RefreshBadge()
    {
        // バッジ表示
        if (m_TicketBadge == null) {
            // Without the ticket badge nothing is counted and true is returned, which leaves the
            // ticket button enabled.
            return true;
        }

        // TASクエスト.
        if (m_TasQuestBadge != null) {
            m_TasQuestBadge.SetActive(appUIUtil.IsTasQuestOpen());
        }

        long nowTime = appNetworkElement.GetCurrentTime();
        appNetworkElement.DataItem[] dataItems = appPlayerPrefs.playerData.items;

        if(dataItems != null){
            // An item counts when it has a valid server id, is a quest ticket with a positive
            // count, has ticket data, and its stage maps to an event with at least one period
            // containing nowTime, one of which has isTypeOpen set.
            dataItems = Array.FindAll(dataItems, (o)=>{
                if(!appNetworkUtil.IsValidServerId(o.item_id)){ return false; }
                if(o.item_type != (int)appCommonParam.ItemType.QUEST_TICKET){ return false; }
                if(o.cnt <= 0){ return false; }

                // チケット取得
                var data = appItemParam.GetTicketData(o.item_id);
                if(data == null){ return false; }

                // ステージに対応するイベント取得
                appEventParam.EventInfo info = appEventParam.GetTicketValue((int)data.GetStageId());
                if(info == null){ return false; }

                // チケット対象のイベント取得
                var evs = info.datas.FindAll((ev)=>{return ev.GetStartAt() <= nowTime && nowTime <= ev.GetEndAt();});
                if(evs == null || evs.Count <= 0){ return false; }

                // 生きているやつがいるか
                var alives = evs.Find((ev)=>{return ev.isTypeOpen;});
                if(alives == null){ return false; }

                return true;
            });
        }

        // Counts matching item entries, not the sum of their cnt values.
        bool result = (dataItems != null && dataItems.Length > 0);

        if(!result){
            m_TicketBadge.Deactivate();
            if(m_TicketNone != null){
                m_TicketNone.SetActive(true);
            }
        }
        else{
            // Example: three matching entries show 3, and 120 entries show 99.
            int num = Mathf.Clamp(dataItems.Length, 0, 99); // 99を超える場合は99
            m_TicketBadge.Activate();
            m_TicketBadge.SetNum(num);

            if(m_TicketNone != null){
                m_TicketNone.SetActive(false);
            }
        }
        return result;
    }

    /*
     * BOXあふれ確認.
     */
    private bool CheckBoxOver()
    {
        // Returns false at once when the box is not over. Otherwise it pushes the three-button
        // window and returns true so the caller stops before changing screens.
        if (!appUIUtil.IsBoxOver()) {
            return false;
        }

        appCommonWindowView view = new appCommonWindowView("boxOver" ,appCommonWindowView.WindowType.TRIPLE, true);
        if (view != null) {
            var messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Common", "BoxLimit");
            // If the message set is missing, the window is still pushed, but with no labels or
            // callbacks.
            if (messageSet != null) {
                view.SetTitle(messageSet.GetString("title"));
                view.SetMessage(messageSet.GetString("message"));
                view.SetButtonLabel(messageSet.GetString("extend"), 0);
                view.SetButtonLabel(messageSet.GetString("composite"), 1);
                view.SetButtonLabel(messageSet.GetString("sell"), 2);
                view.SetOnTripleLeft(OnExtend);
                view.SetOnTripleCenter(OnComposite);
                view.SetOnTripleRight(OnSell);
            }
            this.viewController.Push(view.GetId(), view);
        }

        return true;
    }

    private void OnExtend()
    {
        // Each option first rolls back to the homeMain layer, then pushes its screen on top of it.
        viewController.Rollback("homeMain");
        this.viewController.Push("shopTop", new appShopTopView("shopTop"));
    }

    private void OnComposite()
    {
        viewController.Rollback("homeMain");
        this.viewController.Push("unitTop", new appUnitTopView("unitTop"));
        // The unit list is close-pushed over unitTop in composite mode, and the home main
        // background is reopened through the homeMain layer.
        appHomeUnitListView view = new appHomeUnitListView("selectComposite", appHomeUnitListView.WindowType.COMPOSITE);
        if (view != null) {
            viewController.ClosePush(view.GetId(), view);
        }
        var layer = viewController.GetLayer("homeMain");
        if(layer != null){
            appHomeMainView mainView = layer.GetView<appHomeMainView>();
            if(mainView != null){
                mainView.SetBackgroundActive(true);
            }
        }

    }

    private void OnSell()
    {
        viewController.Rollback("homeMain");
        this.viewController.Push("unitTop", new appUnitTopView("unitTop"));
        // Same as OnComposite, but opens the sale list.
        appHomeUnitListView view = new appHomeUnitListView("unitSale", appHomeUnitListView.WindowType.SALE);
        if (view != null) {
            viewController.ClosePush(view.GetId(), view);
        }
        var layer = viewController.GetLayer("homeMain");
        if(layer != null){
            appHomeMainView mainView = layer.GetView<appHomeMainView>();
            if(mainView != null){
                mainView.SetBackgroundActive(true);
            }
        }
    }

    /*
     * チュートリアルかどうか.
     */
    private bool IsTutorial()
    {
        // Once the flag is set, the tutorial is never chosen again.
        if(appPlayerPrefs.IsTutorialFlag(this.TUTORIAL_KEY)){
            return false;
        }

        // プレイヤーランクが１０を超えたらチュートリアルは出さない
        if(appPlayerPrefs.playerData.rank > TWEEN_BACK_IN){
            appPlayerPrefs.SetTutorialFlag(this.TUTORIAL_KEY, true);
            return false;
        }
        return true;
    }
}

/*
 * Shows a scrolling list of quest stages for one category (normal, hard, event or ticket), opens a
 * quest sub-window under a tapped stage, and routes a chosen quest through stamina, ticket and
 * mode checks to the next view. The constructor picks the category, Initialize registers touch
 * handlers and extra states, and the load state loads the prefab, then Setup fills a per-category
 * cache of filtered stage data and builds a small pool of stage cells plus one pivot per stage.
 * While the view runs, ListUpdate moves pooled cells onto whichever pivots the panel can currently
 * see, so only a handful of cells serve any number of stages. Static fields keep the last
 * normal/hard choice, the boss-info display mode and each category's scroll position across view
 * instances, and the quest-out/quest-in states swap categories through a callback stored by
 * SetOnQuestOutEnd.
 */
using UnityEngine;
using System.Collections.Generic;


///<summary>
/// クエストリストView
///</summary>
public class appHomeQuestListView : sysViewBase
{
    /// <summary>
    /// Shop item id that OnRecover looks up in the cached shop item list; the matching entry's id
    /// is sent in the money-use request that buys a stamina refill.
    /// </summary>
    private const long STAMINA_SHOP_ITEM_ID = 95000100; // 体力回復項目ID

    //statics
     private static appCommonParam.StageCategory m_RegistCategory;

     /// <summary>
     /// Static saved scroll state per category, read by GetCategoryRegist and written by
     /// SetCategoryRegist; each stays null until that category is first closed, left by quest-out
     /// or left by the return button, and a null value makes quest-in reset the scroll instead of
     /// restoring it.
     /// </summary>
     private static appHomeQuestListView.CategoryRegist       m_NormalRegist;
     private static appHomeQuestListView.CategoryRegist       m_HardRegist;
     private static appHomeQuestListView.CategoryRegist       m_EventRegist;
     private static appHomeQuestListView.CategoryRegist       m_TicketResist;

     /// <summary>
     /// Static boss-info toggle flipped by OnBossInfo; every cell applies it when UIStage.Setup
     /// runs, so cells taken from the pool later still show the chosen mode.
     /// </summary>
     private static appHomeQuestListView.UIStage.DispMode m_StageDispMode;

    /// <summary>
    /// Size of the stage cell pool cloned once in CreateClones. Cells are recycled between pivots,
    /// so at most this many stages show content at once; extra visible pivots stay empty until
    /// another pivot gives its cell back.
    /// </summary>
    private const int STAGE_OBJECT_MAX = 5;

    //非画面表示時オブジェクトのルート
    private GameObject m_DisableRoot;


    //inject
    private appUIButtonContainer m_BtnContainer;
    /// <summary>
    /// Opens and closes the whole panel; created in load step 20, opened in the open phase
    /// PREVENT_CRUMPLE and closed in StateClose_Begin, with IsOpened and IsClosed polled to move
    /// on.
    /// </summary>
    private appUiOpenCloseController m_OpenClose;

    //datas
   private appCommonParam.StageCategory m_StageCategory;

    /// <summary>
    /// Id of the stage whose quest window is open, set by OnStage and cleared when that cell is
    /// tapped again; OnQuest re-reads the stage data from it and ignores quest taps while it is
    /// empty.
    /// </summary>
    private string m_StageId = string.Empty;

    // 外部からの遷移要求
    private appHomeParams.HomeInputQueue m_InputQueue;

    /// <summary>
    /// Filtered, sorted stages of the current category, taken from m_ValidDataCach. Index i here is
    /// the same index as pivot i in m_StagePivots; the array is replaced on a category change and
    /// after a time check.
    /// </summary>
    private appStageParam.Data[] m_ValidStages;

    // SCROLL VIEW
    private appHomeQuestListView.UIQuestList m_UI;

    /// <summary>
    /// The "StagePivot" template found in the prefab; CreateClones hides it, and ListUpdate
    /// instantiates it again whenever more stages exist than pivots.
    /// </summary>
    private GameObject m_PivotOrigin;
    /// <summary>
    /// Found by ObjectsSetup; OnStage springs this scroll view to the tapped stage's position.
    /// </summary>
    private UIScrollViewExt m_StageScrollView;
    /// <summary>
    /// Panel of the stage scroll view; ListUpdate asks it which pivot widgets are on screen and
    /// returns at once while it is null.
    /// </summary>
    private UIPanel m_Panel;
    /// <summary>
    /// The "BG" collider that SetScrollCollidersEnable switches together with the stage cell
    /// colliders.
    /// </summary>
    private Collider2D m_ScrollCollider;

    /// <summary>
    /// Cells currently attached to a pivot. A cell moves between this list and m_DeactiveStages,
    /// and DisablePivot checks both lists so a cell is never held twice.
    /// </summary>
    private List<appHomeQuestListView.Stage> m_ActiveStages = new List<appHomeQuestListView.Stage>();
    /// <summary>
    /// Pool of unattached cells parked under m_DisableRoot; ListUpdate always takes the one at
    /// index 0 and DisablePivot appends returned cells at the end.
    /// </summary>
    private List<appHomeQuestListView.Stage> m_DeactiveStages = new List<appHomeQuestListView.Stage>();
    /// <summary>
    /// One pivot per valid stage, laid out by the grid; pivot i always shows stage i of
    /// m_ValidStages when it holds a cell.
    /// </summary>
    private List<Pivot> m_StagePivots = new List<Pivot>();

    /// <summary>
    /// Used in seconds as a short settle delay: before the scroll-force motion starts, before
    /// quest-in plays, and before the panel's open tween starts after icons are ready.
    /// </summary>
    private const float SCROLL_FORCE_RATE = 0.1f;
    private const float SCROLL_FORCE_END_THRESHOLD = 6.0f;
    /// <summary>
    /// Scroll position of the stage requested from outside, computed once in StateScrollForce_Begin
    /// from that stage's index.
    /// </summary>
    private Vector3 m_ScrollForceTarget = Vector3.zero;

    /// <summary>
    /// Stage count that the pivot visibility sweep at the end of ListUpdate last handled; the -1
    /// start value forces that sweep on the first call.
    /// </summary>
    private int m_ActivePivotsNum = -1;

    /// <summary>
    /// Last value passed to SetScrollCollidersEnable, so StateMain_Main only touches the colliders
    /// when the wanted value changes.
    /// </summary>
    private bool m_IsScrollCollidersEnable = true;
    /// <summary>
    /// Touch state of the previous main-state frame; a true-to-false change marks the finger being
    /// lifted.
    /// </summary>
    private bool m_IsTouch;

    // END

    private System.Action    m_OnQuestOutEnd;

    /// <summary>
    /// Quest chosen in OnQuest, kept until OnQuestFix consumes it, either at once or when the
    /// ticket confirmation's left button is pressed; OnQuestFix sets it back to null.
    /// </summary>
    private appStageParam.QuestData m_QuestCach;

    private void CreateClones()
    {
        // With no valid stages the view pops itself and returns before m_UI is created; load step
        // 30 reads the still-null m_UI as nothing to show.
        if (m_ValidStages == null
            || m_ValidStages.Length == 0)
        {
            viewController.Pop();
            return;
        }

        GameObject root = m_BtnContainer.RootObject;

        if (root != null)
        {
            // The parking root is switched on while cells are cloned and parented under it; Setup
            // switches it off again after the first ListUpdate, which hides every pooled cell.
            m_DisableRoot = GameObjectUtil.FindChildAll( root, "DisableRoot", true);
            if (m_DisableRoot != null)
            {
                m_DisableRoot.SetActive( true);
            }

            // Create StageButtons
            GameObject buttonRoot = GameObjectUtil.FindChildAll(root, "Btn_Stage", true);
            if (buttonRoot != null)
            {
                // Asks for STAGE_OBJECT_MAX copies of the Btn_Stage template; each copy becomes
                // one pooled cell.
                GameObject[] dups = appUIUtil.DuplicateObject(buttonRoot, STAGE_OBJECT_MAX);
                for (int i=0; dups != null && i<dups.Length; i++)
                {
                    GameObject dupElm = dups[ i];
                    if( dupElm == null) continue;

                    // Zero-padded names, so copy 0 becomes "Btn_Stage01" and copy 4 "Btn_Stage05".
                    dupElm.name = "Btn_Stage" + (i + 1).ToString("00");
                    dupElm.transform.parent = buttonRoot.transform.parent;
                    // Placeholder transform only; the cell is re-parented under the parking root
                    // below and later under a pivot by Pivot.Connect.
                    dupElm.transform.localPosition = Vector3.down * i;
                    dupElm.transform.localScale = Vector3.one;
                    dupElm.transform.localRotation = Quaternion.identity;

                    UIButton button = dupElm.GetComponent<UIButton>();
                    if (button != null)
                    {
                        // Every cell button raises STAGE with its pool index as stageUiId. Because
                        // cells are recycled, the id names the cell rather than a stage, and
                        // OnStage finds the cell by UIStage.uiId and reads its stage data from
                        // there.
                        var bvm = m_BtnContainer.BindButtonToEvent(button, TouchEvent.STAGE);
                        if (bvm != null) bvm.values.SetField("stageUiId", i);
                    }

					// The cell's uiId is the same i stored in stageUiId above, which is what lets
					// OnStage and StateScrollForce_End match them.
					UIStage      stage  = new UIStage(dupElm, m_StageCategory, i);
                    Stage        holder = new Stage();

                    if (stage != null && holder != null)
                    {
                        // Cells start stacked under the parking root at one unit apart until
                        // ListUpdate hands them to pivots.
                        if (m_DisableRoot != null)
                        {
                            Transform t = stage.Root.transform;
                            t.parent = m_DisableRoot.transform;
                            t.localPosition = Vector3.down * i;
                            t.localScale = Vector3.one;
                            t.localRotation = Quaternion.identity;
                        }

                        holder.uiObj = stage;

                        // Every cell starts in the pool; none is active until ListUpdate finds a
                        // visible pivot.
                        m_DeactiveStages.Add(holder);
                    }
                }
            }

            // create pivots
            buttonRoot = GameObjectUtil.FindChildAll(root, "StagePivot", true);
            if (buttonRoot != null)
            {
                m_PivotOrigin = buttonRoot;

                List<Pivot> pivots = new List<Pivot>();

                // A copy of the pivot template is the source for duplication, while the template
                // itself is hidden below and kept as m_PivotOrigin for later additions.
                GameObject dupOrigin = GameObject.Instantiate(buttonRoot) as GameObject;
                if (dupOrigin != null)
                {
                    dupOrigin.transform.parent = buttonRoot.transform.parent;
                    dupOrigin.transform.localPosition = buttonRoot.transform.localPosition;
                    dupOrigin.transform.localScale = buttonRoot.transform.localScale;
                    dupOrigin.transform.localRotation = buttonRoot.transform.localRotation;

                    // 複製
                    GameObject[] dups = appUIUtil.DuplicateObject(dupOrigin, m_ValidStages.Length);
                    for (int i = 0; dups != null && i < dups.Length; i++)
                    {
                        GameObject dupElm = dups[i];
                        if (dupElm == null) continue;

                        // Named "StagePivot01", "StagePivot02" and so on; ListUpdate continues the
                        // same numbering when it adds pivots.
                        dupElm.name = "StagePivot" + (i + 1).ToString("00");
                        dupElm.transform.parent = buttonRoot.transform.parent;
                        dupElm.transform.localPosition = Vector3.down * i;
                        dupElm.transform.localScale = Vector3.one;
                        dupElm.transform.localRotation = Quaternion.identity;

                        Pivot holder = new Pivot();
                        if (holder != null)
                        {
                            holder.obj = dupElm;
                            holder.widget = dupElm.GetComponent<UIWidget>();
                            holder.spring = dupElm.GetComponent<SpringPosition>();
                            // pivotId equals the stage index the pivot stands for.
                            holder.pivotId = i;
                            holder.stage = null;

                            pivots.Add(holder);
                        }
                    }

                    // The pivot list is replaced only when the source copy could be made;
                    // otherwise it stays the empty list from the field initialiser, and ListUpdate
                    // then pops the view.
                    m_StagePivots = pivots;
                }

                // Hiding the template keeps the grid from laying it out as a stage row.
                buttonRoot.SetActive(false);

            }
        }

        // Creating m_UI marks a finished setup for later checks. SetButtonsFromCatecory reads
        // m_ValidDataCach, which Setup fills before calling CreateClones.
        m_UI = new UIQuestList(root, m_StageCategory);
        m_UI.SetButtonsFromCatecory(this, m_StageCategory);

        // The named buttons raise the events whose handlers Initialize registered.
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN);
        m_BtnContainer.BindButtonToEvent("Btn_NormalMode", TouchEvent.NORMAL_MODE);
        m_BtnContainer.BindButtonToEvent("Btn_HardMode", TouchEvent.HARD_MODE);
        m_BtnContainer.BindButtonToEvent("Btn_BossInfoDisplay", TouchEvent.BOSS_INFO);
    }

    private void ObjectsSetup()
    {
        // Runs after CreateClones; a null m_UI means setup stopped early, so nothing is looked up.
        if (m_UI == null) return;

        GameObject root = m_BtnContainer.RootObject;

        if (root != null)
        {
            // m_Panel is derived from this scroll view; a missing scroll view leaves m_Panel null,
            // and ListUpdate then does nothing.
            m_StageScrollView = GameObjectUtil.FindChildComponentAll<UIScrollViewExt>(root, "StageScrollView", true);
            m_Panel = m_StageScrollView != null ? m_StageScrollView.panel : null;

            // The background collider switched off during quest window animations and forced
            // scrolling.
            m_ScrollCollider = GameObjectUtil.FindChildComponentAll<Collider2D>( root, "BG", true);
        }

    }

#region sysViewBase

    /// <summary>
    /// Loaded in load step 0 and stored in m_Requests under this view's id.
    /// </summary>
    private readonly static string PREFAB_PATH = "Prefabs/UI/Quest/Panel_QuestList.prefab";

    /// <summary>
    /// Resolves the category to show. A queued external request addressed to this view wins: its
    /// lValue is a stage id, and that stage's own category is used, e.g. lValue 1001 turns into
    /// GetData("1001") and its category. Otherwise a NORMAL request may become HARD through the
    /// remembered m_RegistCategory.
    /// </summary>
    public appHomeQuestListView( string id, appCommonParam.StageCategory category)
    	: base(id)
    {
        m_InputQueue = appHomeParams.Instance.GetTopQueue();
        if (m_InputQueue != null
            && m_InputQueue.viewName == this.GetId())
        {
            var data = appStageParam.GetData( m_InputQueue.lValue.ToString());
            if (data != null) category = data.GetCategory();

            // The queue entry is removed from the shared queue, but m_InputQueue still holds it so
            // the open state can run scrollForce and replay the touch.
            appHomeParams.Instance.DequeueInput();
        }
        else if (category == appCommonParam.StageCategory.NORMAL)
        {
            if( m_RegistCategory == appCommonParam.StageCategory.NORMAL
                || m_RegistCategory == appCommonParam.StageCategory.HARD) category = m_RegistCategory;

            // ビギナーサポートページ
            bool bIsSave = false;
            // The beginner support flag is saved only when the setter returns true.
            bIsSave |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.QUEST_NORMAL, true);
            if( bIsSave)        appPlayerPrefs.SaveBeginnerSupport();
        }

        m_StageCategory = category;
        // Only NORMAL and HARD are remembered, so opening an event or ticket list does not change
        // which of the two comes back next time.
        if (category == appCommonParam.StageCategory.NORMAL
            || category == appCommonParam.StageCategory.HARD)
        {
            m_RegistCategory = category;
        }
    }

    /// <summary>
    /// Registers the touch handlers for every TouchEvent except MAX and adds this view's own states
    /// on top of the base ones: questIn and questOut for switching category, timeCheck for clock
    /// sync, hardTutorial, and scrollForce for external jumps.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // The touch table is sized by TouchEvent.MAX, so each enum member before MAX can have one
        // handler.
        touchEvent.Initialize((int)TouchEvent.MAX);


        touchEvent.SetProcess((int)queueType.DEFAULT,
            TouchEvent.RETURN,
            this.OnTouchReturn);

        touchEvent.SetProcess((int)queueType.DEFAULT,
            TouchEvent.STAGE,
            this.OnStage);

        touchEvent.SetProcess((int)queueType.DEFAULT,
            TouchEvent.QUEST,
            this.OnQuest);

        touchEvent.SetProcess((int)queueType.DEFAULT,
            TouchEvent.NORMAL_MODE,
            this.OnNormalMode);

        touchEvent.SetProcess((int)queueType.DEFAULT,
            TouchEvent.HARD_MODE,
            this.OnHardMode);

        touchEvent.SetProcess((int)queueType.DEFAULT,
            TouchEvent.BOSS_INFO,
            this.OnBossInfo);

		m_State.AddState((int)queueType.DEFAULT, "questIn",
			new sysStateMachine.StateMethod(this.StateQuestIn_Begin),
			new sysStateMachine.StateMethod(this.StateQuestIn_Main),
			new sysStateMachine.StateMethod(this.StateQuestIn_End));

		m_State.AddState((int)queueType.DEFAULT, "questOut",
			new sysStateMachine.StateMethod(this.StateQuestOut_Begin),
			new sysStateMachine.StateMethod(this.StateQuestOut_Main),
			new sysStateMachine.StateMethod(this.StateQuestOut_End));

		// timeCheck has only a begin step; leaving it is done by OnTimeCheckConnectEnd when the
		// network request finishes.
		m_State.AddState((int)queueType.DEFAULT, "timeCheck",
			new sysStateMachine.StateMethod(this.StateTimeCheck_Begin), null, null);

		// hardTutorial has only a begin step; the pushed window's buttons request the next state.
		m_State.AddState((int)queueType.DEFAULT, "hardTutorial",
			new sysStateMachine.StateMethod(this.StateHardModeTutorial_Begin), null, null);

	    // scrollForce is entered from the open state only when an external request named this
	    // view.
	    m_State.AddState((int) queueType.DEFAULT,
		    "scrollForce",
		    this.StateScrollForce_Begin,
		    this.StateScrollForce_Main,
		    this.StateScrollForce_End);
    }

    private void Setup()
    {
        // Cleared first because Dictionary.Add throws on a key that already exists; all four
        // categories are filled so the mode buttons can check the other category's stage count.
        m_ValidDataCach.Clear();
        m_ValidDataCach.Add(appCommonParam.StageCategory.NORMAL, GetValidStageData(appCommonParam.StageCategory.NORMAL));
        m_ValidDataCach.Add(appCommonParam.StageCategory.EVENT, GetValidStageData(appCommonParam.StageCategory.EVENT));
        m_ValidDataCach.Add(appCommonParam.StageCategory.TICKET, GetValidStageData(appCommonParam.StageCategory.TICKET));
        m_ValidDataCach.Add(appCommonParam.StageCategory.HARD, GetValidStageData(appCommonParam.StageCategory.HARD));

        // Must come after the cache is filled and before CreateClones, which needs the stage count
        // for pivots.
        m_ValidStages = GetValidStageDataFromCash(m_StageCategory);

        this.CreateClones();
        // ObjectsSetup must come before ListUpdate, because ListUpdate returns early while m_Panel
        // is null.
        this.ObjectsSetup();
        this.ListUpdate();

        if (m_DisableRoot != null)
        {
            // Hidden last so pooled cells that ListUpdate left unassigned disappear with their
            // parking root.
            m_DisableRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Frees the button container, every cell in both lists, the selected quest id and the
    /// character icon atlas loaded in StateLoad_Begin, then clears both cell lists.
    /// </summary>
    public override void Release()
    {
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        // Each cell is released whether it is on a pivot or pooled; null holders and cells are
        // skipped.
        for (int i = 0; i < m_ActiveStages.Count; i++)
        {
            var ui = m_ActiveStages[i] != null ? m_ActiveStages[i].uiObj : null;
            if (ui != null) ui.Release();
        }

        for (int i = 0; i < m_DeactiveStages.Count; i++)
        {
            var ui = m_DeactiveStages[i] != null ? m_DeactiveStages[i].uiObj : null;
            if (ui != null) ui.Release();
        }

        m_ActiveStages.Clear();
        m_DeactiveStages.Clear();

        // Clears the quest id shared through appHomeParams, which OnQuestFix sets when a quest is
        // picked.
        appHomeParams.Instance.SetQuestId(string.Empty);

        base.Release();

        appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
    }

    public override void Update()
    {
        base.Update();

        // Lets the quest list keep the stage grid repositioned while the quest window animates.
        if (m_UI != null) m_UI.Update();
    }

    protected override void StateInit_Main(sysStateMachine state)
    {
        // 端末時間がずれていれば先に時刻合わせを行う
        var next = appNetworkUtil.CheckAbsoluteTimeAndClientTime() ? "timeCheck" : "load";
        state.RequestState(next);
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // 日付を跨いだらタイトルへ戻す
        if (appPlayerPrefs.IsPassNewDay())
        {
            // Crossing into a new day sends the player to the title scene and skips the atlas
            // load.
            sysSceneManager.instance.current.PushScene("title", true);
            return;
        }

        // Load step 0 waits for this atlas load through IsBusy before asking for the prefab.
        appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);

        // The loading overlay is removed in StateOpen_End, or in load step 30 when there is
        // nothing to show.
        if (!NGUILoading.HasInstance()) NGUILoading.Create("loading", false);
    }

    protected override void StateLoad_Main(sysStateMachine state)
    {
        // Steps 0, 10, 20 and 30: wait for the atlas and request the prefab, wait for the request,
        // build the UI, then continue or pop.
        switch (state.proc)
        {
            case 0:
                if (!appUIAtlasContainer.instance.IsBusy())
                {
                    // Stored under this view's id; step 20 reads it back with the same key.
                    m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_PATH, null));
                    state.proc = 10;
                }
                break;

            case 10:
                if (m_Requests.IsBusy()) return;

                state.proc = 20;
                break;

            case 20:
                {
                    var info = m_Requests.Get(GetId());
                    // A missing result leaves m_UI null, which sends step 30 to the pop branch.
                    if (info != null)
                    {
                        m_BtnContainer = appUIUtil.SetupButtonContainer(info, GetId());

                        m_OpenClose = new appUiOpenCloseController();
                        // The open/close controller must exist before Setup, because later states
                        // rely on it and reset its open tween group right after.
                        m_OpenClose.Initialize(m_BtnContainer.RootObject);

                        Setup();

                        // Resets the open tween group so the panel starts from its first pose when
                        // Open is called in the open state.
                        var gTween = m_OpenClose.TweenList.GetGroup(appUiOpenCloseController.OPEN_TWEEN_GROUP_ID);
                        if (gTween != null) gTween.Reset();
                    }

                    state.proc = 30;
                }
                break;

            case 30:
                // A non-null m_UI means Setup got through CreateClones; the base handling then
                // moves the view on.
                if (m_UI != null)
                {
                    base.StateLoad_Main(state);
                }
                else
                {
                    // 表示できるステージが無い
                    if (NGUILoading.HasInstance()) NGUILoading.Destroy();

                    viewController.Pop();
                }
                break;
        }
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        // Nothing to restore when setup stopped early.
        if (m_UI == null) return;

        // RESTORE POS
        var regist = GetCategoryRegist(m_StageCategory);
        if (regist != null)
        {
            m_UI.SetStageScrollPos(regist.scrollPos, regist.panelOffset);
            ListUpdate();
        }
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // 日付を跨いだらタイトルへ戻す
        if (appPlayerPrefs.IsPassNewDay())
        {
            sysSceneManager.instance.current.PushScene("title", true);
            return;
        }

        // Forced, immediate grid layout so pivots stand in their final places before visibility is
        // checked.
        m_UI.Reposition(true);

        var questTop = viewController.GetView("questTop") as appHomeQuestTopView;
        // The quest top view's background is switched on first; the OPEN_QUEST_BACK phase waits
        // for it before the home background is hidden.
        if (questTop != null) questTop.SetBackgroundActive(true);

        state.proc = (int)OpenPhase.OPEN_QUEST_BACK;
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Cells are ticked every frame here so their icons can finish loading, which the
        // ICON_SETUP_WAIT phase waits for.
        m_ActiveStages.ForEach(o => o.uiObj.Update());

        switch ((OpenPhase)state.proc)
        {
            case OpenPhase.OPEN_QUEST_BACK:
                {
                    var questTop = viewController.GetView("questTop") as appHomeQuestTopView;
                    // A missing quest top view counts as ready, so the phase never waits forever.
                    if (questTop == null || questTop.isBackOpened) state.proc = (int)OpenPhase.CLOSE_HOME_BACK;
                }
                break;

            case OpenPhase.CLOSE_HOME_BACK:
                {
                    var mainView = viewController.GetView("homeMain") as appHomeMainView;
                    if (mainView != null) mainView.SetBackgroundActive(false);

                    // The panel's root is shown only after the backgrounds are swapped.
                    m_BtnContainer.RootObject.SetActive(true);

                    state.proc = (int)OpenPhase.ICON_SETUP_WAIT;
                }
                break;

            case OpenPhase.ICON_SETUP_WAIT:
                {
                    // アイコンの読み込み待ち
                    var index = m_ActiveStages.FindIndex(o => !o.uiObj.IsIconSetuped());
                    // FindIndex gives -1 when every active cell reports its icons ready, and also
                    // when no cell is active.
                    if (index < 0)
                    {
                        state.proc = (int)OpenPhase.PREVENT_CRUMPLE;
                        // Time is reset so PREVENT_CRUMPLE waits SCROLL_FORCE_RATE seconds after
                        // the icons are ready before playing the open tween.
                        state.time = 0.0f;
                    }
                }
                break;

            case OpenPhase.PREVENT_CRUMPLE:
                if (state.time > SCROLL_FORCE_RATE)
                {
                    m_OpenClose.Open();
                    state.proc = (int)OpenPhase.END;
                }
                break;

            case OpenPhase.END:
                if (m_OpenClose.IsOpened)
                {
                    // A pending external request goes to scrollForce, which scrolls to the stage
                    // and replays the stored touch.
                    if (m_InputQueue != null && m_InputQueue.viewName == GetId())
                    {
                        state.RequestState("scrollForce");
                        break;
                    }

                    var next = "main";

                    // ハードモードが解禁されていればチュートリアルを出す
                    if (m_StageCategory == appCommonParam.StageCategory.NORMAL
                        && !appPlayerPrefs.isHardTutorialDisplayed)
                    {
                        var hards = GetValidStageDataFromCash(appCommonParam.StageCategory.HARD);
                        if (hards != null && hards.Length > 0) next = "hardTutorial";
                    }

                    state.RequestState(next);
                }
                break;
        }
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        // Marks the open as finished for the base view.
        m_OpenEnd = true;

        if (NGUILoading.HasInstance()) NGUILoading.Destroy();
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
        // The close tween starts at once; the phases below only handle the home background.
        m_OpenClose.Close();

        // ホーム背景を使う画面へ戻る場合は背景の切り替えを省く
        var layer = viewController.GetCurrentLayer();
        var layerId = layer != null ? layer.GetId() : string.Empty;
        // Returning to a view that uses the home background skips reopening it: a current layer of
        // "homeMain", "questTop" or "questMode" jumps straight to CLOSE, while any other layer id,
        // or none, starts at OPEN_HOME_BACK.
        var isOpenHomeBack = !(layerId == "homeMain" || layerId == "questTop" || layerId == "questMode");

        state.proc = isOpenHomeBack ? (int)ClosePhase.OPEN_HOME_BACK : (int)ClosePhase.CLOSE;

        // SAVE POS
        var scrollPos = Vector3.zero;
        var offset = Vector2.zero;

        // With restrict set to true the view is first clamped inside its bounds, so the saved
        // position is always a valid resting one.
        var result = m_UI.GetStageScrollPos( ref scrollPos, ref offset, true);
        if (result)
        {
            SetCategoryRegist(
                new CategoryRegist( scrollPos, offset),
                m_StageCategory);
        }
    }

    protected override void StateClose_Main(sysStateMachine state)
    {
        // idle is requested whenever the close tween has finished, whatever phase is current.
        if (m_OpenClose.IsClosed) state.RequestState("idle");

        switch ((ClosePhase)state.proc)
        {
            case ClosePhase.OPEN_HOME_BACK:
                {
                    var mainView = viewController.GetView<appHomeMainView>();
                    if (mainView != null) mainView.SetBackgroundActive(true);

                    state.proc = (int)ClosePhase.OPEN_HOME_BACK_WAIT;
                }
                break;

            case ClosePhase.OPEN_HOME_BACK_WAIT:
                {
                    var mainView = viewController.GetView<appHomeMainView>();
                    // Waits for the home view's background to finish opening; a missing home view
                    // counts as done.
                    if (mainView == null || mainView.isBackOpened) state.proc = (int)ClosePhase.CLOSE;
                }
                break;

            case ClosePhase.CLOSE:
                if (m_OpenClose.IsClosed)
                {
                    state.RequestState("idle");
                    state.proc = (int)ClosePhase.END;
                }
                break;
        }
    }

    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;

        // The panel root is hidden only after the close finished.
        m_BtnContainer.RootObject.SetActive(false);
    }

    protected override void StateMain_Begin(sysStateMachine state)
    {
        base.StateMain_Begin(state);
    }

    protected override void StateMain_Main(sysStateMachine state)
    {
        base.StateMain_Main(state);

        // Once the main state has run more than 0.2 seconds, cells are reassigned every frame as
        // the list scrolls.
        if (state.time > 0.2f) ListUpdate();

        // Cell and background colliders are turned off while the quest window animates and back on
        // afterwards, with SetScrollCollidersEnable called only when the value changes.
        var isEnable = IsStageCollidersEnabled();
        if (isEnable != m_IsScrollCollidersEnable) SetScrollCollidersEnable(isEnable);

        // 指を離したらスクロール範囲内に戻す
        var isTouch = sysInputManager.IsTouch();
        // When the finger lifts with no quest window open, the stage view springs back inside the
        // range computed from the stage count.
        if (m_IsTouch && !isTouch && !m_UI.QuestWindow.IsOpen())
        {
            m_UI.RestrictWithinBounds(m_ValidStages.Length);
        }

        m_IsTouch = isTouch;
    }

#endregion

    // 表示範囲内のピボットにステージを割り当てる
    private void ListUpdate()
    {
        // Walks the valid stages by index. For each, pivot i is fetched or created, and if the
        // panel sees its widget and it holds no cell, the first pooled cell is set up with stage i
        // and attached; a pivot that is no longer seen gives its cell back to the pool. With 12
        // stages and a pool of 5, only on-screen pivots carry cells, and scrolling moves cells
        // from the top pivots to the bottom ones.
        if (m_Panel == null) return;

        if (m_StagePivots == null || m_StagePivots.Count <= 0)
        {
            // Without any pivot the list cannot show anything, so the view pops itself.
            viewController.Pop();
            return;
        }

        for (int i = 0; m_ValidStages != null && i < m_ValidStages.Length; i++)
        {
            Pivot pivot = null;

            // More stages than pivots happens after the stage list grows, e.g. after a time check
            // or a category change; a new pivot is only made when at least one already exists.
            if (i >= m_StagePivots.Count)
            {
                // 足りないピボットを追加する
                if (m_StagePivots.Count > 0)
                {
                    var obj = m_PivotOrigin != null ? GameObject.Instantiate(m_PivotOrigin) as GameObject : null;
                    if (obj != null)
                    {
                        // Continues the pivot numbering, so with 6 pivots the new one is named
                        // "StagePivot07".
                        appUIUtil.GameObjectInitialize(obj, m_PivotOrigin.transform.parent, "StagePivot" + (m_StagePivots.Count + 1).ToString("00"));
                        obj.SetActive(true);

                        pivot = new Pivot();
                        if (pivot != null)
                        {
                            pivot.obj = obj;
                            pivot.widget = obj.GetComponent<UIWidget>();
                            pivot.spring = obj.GetComponent<SpringPosition>();
                            pivot.pivotId = i;
                            pivot.stage = null;

                            m_StagePivots.Add(pivot);
                        }

                        // Forced grid layout so the new pivot takes its row before its visibility
                        // is tested.
                        m_UI.Reposition(true);
                    }
                }
            }
            else
            {
                pivot = m_StagePivots[i];
            }

            if (pivot == null) continue;

            var widget = pivot.widget;
            if (widget == null) continue;

            var isVisible = false;
            isVisible |= m_ValidStages == null || i >= m_ValidStages.Length;
            isVisible |= m_Panel.IsVisible(widget);

            if (isVisible)
            {
                var current = pivot.stage != null ? pivot.stage.uiObj : null;
                // A pivot that already holds a cell only refreshes that cell.
                if (current != null) current.Update();

                // Already marked visible: it either holds a cell or got one earlier, so no new
                // cell is taken.
                if (pivot.isVisible) continue;
                // With an empty pool a visible pivot stays empty, and is tried again on a later
                // call after some other pivot gives its cell back.
                if (m_DeactiveStages.Count <= 0) continue;

                var stage = m_DeactiveStages[0];
                if (stage != null)
                {
                    // The cell is filled with stage i, so the stage shown always matches the
                    // pivot's index; the static display mode is applied at the same time.
                    if (stage.uiObj != null) stage.uiObj.Setup(m_StageCategory, m_ValidStages[i], m_StageDispMode);

                    // Re-parents the cell under the pivot at local origin, then links cell and
                    // pivot both ways so DisablePivot can find the cell later.
                    pivot.Connect(stage.uiObj);
                    stage.pivot = pivot;
                    pivot.stage = stage;

                    m_ActiveStages.Add(stage);
                    // Index 0 is removed to match the cell taken above.
                    m_DeactiveStages.RemoveAt(0);
                }

                pivot.isVisible = true;
            }
            else if (pivot.isVisible)
            {
                // A pivot that scrolled out of view returns its cell to the pool and is marked not
                // visible.
                DisablePivot(pivot);
            }
        }

        // ステージ数に合わせてピボットの表示を切り替える
        if (m_ActivePivotsNum != m_ValidStages.Length)
        {
            // Runs only when the stage count differs from the count handled last time, so the
            // SetActive sweep over all pivots happens once per change.
            for (int i = 0; i < m_StagePivots.Count; i++)
            {
                var widget = m_StagePivots[i] != null ? m_StagePivots[i].widget : null;
                if (widget != null) widget.gameObject.SetActive(i <= m_ValidStages.Length);
            }

            m_ActivePivotsNum = m_ValidStages.Length;
        }
    }

    // 有効ステージ
    private Dictionary<appCommonParam.StageCategory, appStageParam.Data[]> m_ValidDataCach = new Dictionary<appCommonParam.StageCategory, appStageParam.Data[]>();
    /// <summary>
    /// Builds a category's stage list. Null stages are skipped; HARD needs hard quests opened;
    /// NORMAL and HARD need the stage open; TICKET needs an owned ticket for the stage; NORMAL,
    /// EVENT and HARD need event info with an open-type event; and every stage needs at least one
    /// valid quest. Returns null only when the category has no data at all, otherwise an array that
    /// may be empty.
    /// </summary>
    public appStageParam.Data[] GetValidStageData(appCommonParam.StageCategory category)
    {
        appStageParam.Data[] library = appStageParam.GetDatas(category);
        if (library != null)
        {
            var valid = new List<appStageParam.Data>();

            for( int i=0; i<library.Length; i++)
            {
                //無効（NULL）は対象にしない
                appStageParam.Data stage = library[i];
                if( stage == null) continue;

                var valids = (appStageParam.QuestData[])null;


                // HARD：購入していないクエストはハードモードに入れない
                if (category == appCommonParam.StageCategory.HARD)
                {
                    // When hard quests are not opened every HARD stage is skipped, which leaves
                    // the HARD list empty and hides the hard button.
                    if (!appPlayerPrefs.IsOpenHardQuest()) continue;
                }

                // NORMAL：HARD共用、ステージが出ていないものは対象にしない
                if (( category == appCommonParam.StageCategory.NORMAL)
                    || (category == appCommonParam.StageCategory.HARD) )
                {
                    // NORMAL and HARD share the same stage-open check by stage id.
                    if (!appEventParam.IsStageOpen(stage.GetIdToLong())) continue;
                }

                // TICKET：チケットを持ってないクエストは出ない
                if (category == appCommonParam.StageCategory.TICKET)
                {

                    var items = appPlayerPrefs.playerData.items;
                    if (items == null) continue;

					// An item matches when it is a quest ticket, its count is above zero, it has
					// ticket data, and that ticket's stage id equals this stage's id.
					System.Predicate<appNetworkElement.DataItem> match = o =>
					{
						if (o.item_type != (int) appCommonParam.ItemType.QUEST_TICKET) return false;

						// 所持数が無ければ弾く
						if (o.cnt <= 0) return false;

						var ticket = appItemParam.GetTicketData(o.item_id);
						if (ticket == null) return false;
						
						// 対象ステージのチケットか
						if (stage.GetIdToInt() != ticket.GetStageId()) return false;

						return true;
					};

					// 存在しない場合弾く
					appNetworkElement.DataItem res = System.Array.Find(items, match);
					// Array.Find yields the element type's default when no item matches; the stage
					// is kept only when the found item's id passes IsValidServerId.
					if (!appNetworkUtil.IsValidServerId(res.item_id)) continue;
                }

                // EventInfo・OpenEvents検査
                var bIsEventType = false;
                bIsEventType |= category == appCommonParam.StageCategory.NORMAL;
                bIsEventType |= category == appCommonParam.StageCategory.EVENT;
                bIsEventType |= category == appCommonParam.StageCategory.HARD;
                // The event info lookup runs for NORMAL, EVENT and HARD; a stage without info,
                // without open events, or without an open-type event among them is dropped.
                if (bIsEventType)
                {
                    
                    //EventInfoを取得
                    var info = (appEventParam.EventInfo)null;
                    switch (category)
                    {
                        case appCommonParam.StageCategory.NORMAL:
                            info = appEventParam.GetNormalValue(stage.GetIdToInt());
                            break;

                        case appCommonParam.StageCategory.EVENT:
                            info = appEventParam.GetEventValue(stage.GetIdToInt());
                            break;

                        case appCommonParam.StageCategory.TICKET:
                            info = appEventParam.GetTicketValue(stage.GetIdToInt());
                            break;

                        case appCommonParam.StageCategory.HARD:
                            info = appEventParam.GetHardValue(stage.GetIdToInt());
                            break;
                    }
                    
                    if (info == null) continue;

                    var events = info.openEvents;
                    if (events == null) continue;

                    //ステージ表示条件に合致するかを判定
                    var valid_event = System.Array.Find(events, o => o.isTypeOpen);
                    if (valid_event == null) continue;
                }

                // The same quest filter is used here, in the quest window and in OnQuest, so a
                // stage is listed only if its quest window would show at least one quest.
                valids = GetValidQuestData(stage, category);
                if (valids != null && valids.Length > 0)
                {
                    valid.Add(stage);
                }
            }

            // 並び替え
            if (category == appCommonParam.StageCategory.EVENT)
            {
                // The comparator subtracts a from b, giving descending order: priorities 3 and 7
                // put the 7 first.
                valid.Sort((a, b) =>
                {
                    return b.GetBannerPriority() - a.GetBannerPriority();
                });
            }
            else
            {
                // Non-event categories are ordered by stage id from highest to lowest.
                valid.Sort((a, b) =>
                {
                    return b.GetIdToInt() - a.GetIdToInt();
                });
            }

            return valid.ToArray();
        }

        return null;
    }
    public appStageParam.Data[] GetValidStageDataFromCash(appCommonParam.StageCategory category)
    {
        // Returns null for a category not yet cached, e.g. when called before Setup has run.
        if (m_ValidDataCach != null && m_ValidDataCach.ContainsKey(category)) return m_ValidDataCach[category];

        return null;
    }

    //指定ステージ・カテゴリにおける有効クエスト群を取得する
    public static appStageParam.QuestData[] GetValidQuestData( appStageParam.Data stage, appCommonParam.StageCategory category)
    {
        // A null stage has no quests to show.
        if (stage == null) return null;

        //NORMAL、HARDにおいてクリア情報を取得できるか判定
        var clearData = new appNetworkElement.DataQuest();
        // NORMAL and HARD need the stage's clear record; without one no quest is valid, so the
        // stage is hidden from the list.
        if ((category == appCommonParam.StageCategory.NORMAL) || (category == appCommonParam.StageCategory.HARD))
        {
            if (!appEventParam.GetClearDatas(stage.GetIdToLong(), out clearData)) return null;
        }

        var quests = stage.GetQuests();

        // 表示対象のみ
        quests = quests != null ? System.Array.FindAll( quests, o => o.IsDisp()) : null;

        if (quests == null || quests.Length == 0) return null;

        var valids = (List<appStageParam.QuestData>)null;

        if (category == appCommonParam.StageCategory.EVENT
            || category == appCommonParam.StageCategory.TICKET)
        {
            // EVENT and TICKET keep every quest, while NORMAL and HARD reveal quests one at a time
            // as earlier ones are cleared.
            valids = _GetValidQuestListEVENT( category, quests, ref clearData);
        }
        else if (category == appCommonParam.StageCategory.NORMAL
            || category == appCommonParam.StageCategory.HARD)
        {
            valids = _GetValidQuestListNORMAL_HARD(category, quests, ref clearData);
        }

        if( valids == null || valids.Count == 0) return null;

        // Sorted by id from highest to lowest; quest button "Btn_QuestNN" maps to index NN-1 of
        // this order, which is how OnQuest finds the tapped quest.
        valids.Sort((a, b) =>
        {
            return b.GetIdToInt() - a.GetIdToInt();
        });

        return valids.ToArray();
    }

    // クリア済みと最初の未クリアのクエストを抽出して返す：NORMAL、HARD版
    private static List<appStageParam.QuestData> _GetValidQuestListNORMAL_HARD(
        appCommonParam.StageCategory category,
        appStageParam.QuestData[] quests,
        ref appNetworkElement.DataQuest clearData)
    {
        // Walks the quests in their stored order: a cleared non-bonus quest is kept, a cleared
        // bonus quest is dropped, and the first uncleared quest is kept and ends the walk. For A
        // cleared, B a cleared bonus, C uncleared and D, the result is A and C. The clear flag is
        // read by the position in the array passed in.
        var valids = new List<appStageParam.QuestData>();

        for( int i=0; i<quests.Length; i++)
        {
            if (quests[i] == null) continue;

            // 未クリアのものまで表示する
            if (!clearData.IsClear(i))
            {
                valids.Add(quests[i]);
                break;
            }

            // クリア済みのボーナスクエストは出さない
            if (!quests[i].IsBonus())
            {
                valids.Add( quests[i]);
            }
        }

        return valids;
    }

    // 全クエストを返す：EVENT、TICKET版
    private static List<appStageParam.QuestData> _GetValidQuestListEVENT(
        appCommonParam.StageCategory category,
        appStageParam.QuestData[] quests,
        ref appNetworkElement.DataQuest clearData)
    {
        //前提条件判定なし
        var valids = new List<appStageParam.QuestData>();

        // Copies every non-null quest; no clear data is consulted.
        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i] == null) continue;

            valids.Add(quests[i]);
        }

        return valids;
    }

    private void StateHardModeTutorial_Begin(sysStateMachine state)
    {
        // Two-button window; the hard-coded Japanese texts are used only when the message set
        // cannot be found.
        var window = new appCommonWindowView("hardTutorial", appCommonWindowView.WindowType.DOUBLE, false);
        if (window != null)
        {
            var title = "ハードモード解禁";
            var message = "ハードモードが解禁されました。\nハードモードは大幅に難易度が上昇していますが、\nよりよい報酬を入手可能です。\n十分に準備をして挑戦しましょう！";
            var left = "ハードモードに挑戦する";
            var right = "ノーマルモードを続ける";

            var mset = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "HardTutorial");
            if (mset != null)
            {
                title = mset.GetString("title");
                message = mset.GetString("message");
                left = mset.GetString("toHard");
                right = mset.GetString("toNormal");
            }

            window.SetTitle(title);
            window.SetMessage(message);

            window.SetButtonLabel(left, (int)appCommonWindowView.ButtonIndex.LEFT);
            window.SetButtonLabel(right, (int)appCommonWindowView.ButtonIndex.RIGHT);

            // Left switches to hard mode through quest-out and quest-in; right just enters the
            // main state.
            window.SetOnDoubleLeft(OnToHardMode);
            window.SetOnDoubleRight(OnToNormalMode);

            viewController.Push(window.GetId(), window);

            // The flag is saved when the window is pushed, so the tutorial does not come back even
            // if neither button is pressed.
            appPlayerPrefs.isHardTutorialDisplayed = true;
            appPlayerPrefs.SaveOption();
        }
    }

    private void OnToHardMode()
    {
        // クエスト画面を退場させて、開いた時にハードモードに変更
        m_State.RequestState("questOut");
        SetOnQuestOutEnd("questIn", OnChangeToHard);

        // The mode buttons are updated at once, before the list animation finishes.
        m_UI.SetButtonsFromCatecory(this, appCommonParam.StageCategory.HARD);

        // Entering hard mode counts as having seen it, which hides the red arrow next time the
        // buttons are set up.
        appPlayerPrefs.isHardModeDisplayed = true;
        appPlayerPrefs.SaveOption();
    }

    private void OnToNormalMode()
    {
        // Keeps the normal list and goes on to regular interaction.
        m_State.RequestState("main");
    }

    private void StateTimeCheck_Begin(sysStateMachine state)
    {
        // 絶対時間と端末時間のズレを取得
        appNetElm_AdjustTime request = new appNetElm_AdjustTime();
        // The next state is chosen in OnTimeCheckConnectEnd once the request finishes.
        request.OnCnctEnd = OnTimeCheckConnectEnd;
        appNetwork.instance.RequestAdd(request);

        if (!NGUILoading.HasInstance()) NGUILoading.Create("connecting", false);

        // Input stays blocked until the time request completes.
        OnInputDisable();

        // Clears the base close flags so a later close runs its full sequence.
        m_Close = false;
        m_CloseEnd = false;
    }

    private void OnTimeCheckConnectEnd()
    {
        // Runs when the time request finishes; it removes the overlay and unblocks input.
        if( NGUILoading.HasInstance()) NGUILoading.Destroy();

        OnInputEnable();

        // 有効ステージ
        string nextState = string.Empty;
        // A built UI only needs its stage data refreshed before reopening; without one the view
        // goes through the full load.
        if (m_BtnContainer != null)
        {
            m_ValidDataCach.Clear();
            m_ValidDataCach.Add(appCommonParam.StageCategory.NORMAL, GetValidStageData(appCommonParam.StageCategory.NORMAL));
            m_ValidDataCach.Add(appCommonParam.StageCategory.EVENT, GetValidStageData(appCommonParam.StageCategory.EVENT));
            m_ValidDataCach.Add(appCommonParam.StageCategory.TICKET, GetValidStageData(appCommonParam.StageCategory.TICKET));
            m_ValidDataCach.Add(appCommonParam.StageCategory.HARD, GetValidStageData(appCommonParam.StageCategory.HARD));

            // Stage lists are rebuilt because the corrected clock can open or end events; the
            // pivots are adjusted later by ListUpdate.
            m_ValidStages = GetValidStageDataFromCash(m_StageCategory);

            nextState = "open";
        }
        else
        {
            nextState = "load";

        }

        m_State.RequestState(nextState);

        //復帰時にリストが再配置されていないので、再配置する
        bool bIsOpend = m_ActiveStages.Find(o => 
        {
            var bIsOpen = true;

            if (o.uiObj == null) return false;

            return o.uiObj.IsOpen == bIsOpen;
        }) != null;

        if (m_UI != null && bIsOpend)
        {
            m_UI.CloseStage(m_ActiveStages.ToArray());
            m_UI.ResetScrollPosition();
        }
    }

    /// <summary>
    /// State requested when the quest-out tween and the quest window have both finished; set by
    /// SetOnQuestOutEnd.
    /// </summary>
    private string m_QuestOutNextState = string.Empty;

    /// <summary>
    /// Ignored unless this list is the current view. A first press closes an open stage's quest
    /// window; a press with nothing open saves the scroll state and pops the view. Always returns
    /// false.
    /// </summary>
    protected override bool OnTouchReturn( sysEventController.Message msg)
    {
        // 表示中の画面かチェック
        var curr = viewController.GetCurrentView<appHomeQuestListView>();
        if (curr == null) return false;

        appSoundManager.instance.PlaySE("btnBack");

        // Looks for any active cell marked open.
        var isOpend = m_ActiveStages.Find(o =>
        {
            if (o.uiObj == null) return false;
            return o.uiObj.IsOpen;
        }) != null;

        if (isOpend)
        {
            m_UI.CloseStage(m_ActiveStages.ToArray());
        }
        else
        {
            // SAVE POS
            var scrollPos = Vector3.zero;
            var offset = Vector2.zero;

            var result = m_UI.GetStageScrollPos( ref scrollPos, ref offset, true);
            if (result)
            {
                SetCategoryRegist(
                    new CategoryRegist( scrollPos, offset),
                    m_StageCategory);
            }

            viewController.Pop();
        }

        return false;
    }

    /// <summary>
    /// Ignored while the quest window animates. The cell is found by the pool index sent with the
    /// button. Tapping a closed cell while another is open only closes the open one, so a second
    /// tap is needed; tapping a closed cell with nothing open opens its quest window; tapping the
    /// open cell closes it.
    /// </summary>
    private bool OnStage( sysEventController.Message msg)
    {
        if (m_UI.QuestWindow.IsAnim()) return false;
        appSoundManager.instance.PlaySE("btnNext");

        sysValue uiId;
        if (msg.valueList.TryGetField("stageUiId", out uiId))
        {
            var id = uiId.v_int;

            // Without pivots there is no list to act on.
            if (m_StagePivots == null || m_StagePivots.Count <= 0) return false;

            // 開いていないものを開く
            var stage = m_ActiveStages.Find(o => o.uiObj.uiId == id);
            if (stage == null) return false;

            var ui = stage.uiObj;
            if (ui == null) return false;

            if (!ui.IsOpen)
            {
                //開いているものがあったら閉じて置く
                var bIsOpened = m_ActiveStages.Find(o =>
                {
                    var bIsOpen = true;

                    if (o.uiObj == null) return false;
                    return o.uiObj.IsOpen == bIsOpen;
                }) != null;

                if (bIsOpened)
                {
                    m_UI.CloseStage(m_ActiveStages.ToArray());
                    return false;
                }

                var param = ui.stageData;
                
                if( param != null)
                {
                    // Opens the quest window under the tapped cell and returns only quest button
                    // objects created by this call.
                    var objs = m_UI.OpenStage(
                    stage.uiObj,
                    m_ActiveStages,
                    m_StageCategory);

                    // The stage's index in m_ValidStages is found by reference; GetTargetPos turns
                    // it into a scroll position, e.g. row height 120 and index 2 give the start
                    // position plus 240 upward.
                    var index = System.Array.FindIndex(m_ValidStages, o => param == o);
                    var targetPos = m_UI.GetTargetPos( index);

                    // Springs the stage view so the tapped stage moves to the top of the list.
                    SpringPanel.Begin(
                        m_StageScrollView.gameObject,
                        targetPos,
                        8.0f);

                    for (int i = 0; i < objs.Length; i++)
                    {
                        var btn = objs[i].GetComponent<UIButton>();
                        if (btn == null) continue;

                        var vm = objs[i].GetComponent<UIButtonViewMessage>();
                        // Buttons that already carry a view message were bound on an earlier open
                        // and are skipped.
                        if (vm != null) continue;

                        int j;
                        // The number in the name is the quest's 1-based position, so "Btn_Quest03"
                        // yields 3 and sends index 2.
                        if (!int.TryParse(objs[i].name.Replace("Btn_Quest", string.Empty), out j)) continue;

                        vm = m_BtnContainer.BindButtonToEvent(btn, TouchEvent.QUEST, null, 1f);
                        if (vm != null) vm.values.SetField("index", j - 1);
                    }

                    // Switches the weather panel to details for the opened stage and sets the
                    // battle weather pattern.
                    SetWeatherReport(param, m_StageCategory);
                }

                // メッセージボックス用値確保
                m_StageId = param.GetId();
            }
            else
            {
                // Tapping the open cell closes its window and forgets the stage id, so quest taps
                // are ignored afterwards.
                m_UI.CloseStage( m_ActiveStages.ToArray());

                m_StageId = string.Empty;
            }
        }
        return false;
    }

    private bool OnQuest( sysEventController.Message msg)
    {
        // The sound plays only when this list is the current view, but the rest still runs.
        var curr = viewController.GetCurrentView<appHomeQuestListView>();
        if (curr != null) appSoundManager.instance.PlaySE("btnNext");

        sysValue index;
        if (msg.valueList.TryGetField("index", out index))
        {
            var idx = index.v_int;

            // A quest tap without an opened stage is ignored.
            if (string.IsNullOrEmpty( m_StageId)) return false;

            // データ再取得
            var data = appStageParam.GetData(m_StageId);
            // The quest list is rebuilt with the same filter and order the window used, so the
            // sent index points at the tapped quest.
            var quests = GetValidQuestData( data, m_StageCategory);
            var quest = quests != null && idx >= 0 && idx < quests.Length ? quests[idx] : null;
            if (quest == null) return false;

            var stageId = (int)quest.GetStageId();

            // スタミナチェック
            var stamina = appPlayerPrefs.GetStamina() + appPlayerPrefs.playerData.extend_stamina;
            var max = appPlayerPrefs.GetStaminaMax() + appPlayerPrefs.playerData.extend_stamina;

            var need = appEventParam.GetStamina(quest);

            // 規定値に届いていない場合、最大までMAXにしても駄目な場合は弾く
            if (max < need)
            {
                // Even a full refill would not be enough, so only an OK window is shown.
                var win1 = new appCommonWindowView("insuffcientStamina", appCommonWindowView.WindowType.SINGLE, false);
                if (win1 != null)
                {
                    var mset = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "Stamina");
                    if (mset != null)
                    {
                        win1.SetTitle(mset.GetString("insufficientTitle"));
                        win1.SetMessage(mset.GetString("insufficientMsg"));
                    }

                    var ok = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
                    win1.SetButtonLabel(ok, 0);

                    viewController.Push(win1.GetId(), win1);
                }

                return false;
            }
            else if (stamina < need)
            {
                // A refill would be enough: a yes/no window whose yes button starts OnRecover.
                var win2 = new appCommonWindowView("failInStamina", appCommonWindowView.WindowType.DOUBLE, false);
                if (win2 != null)
                {
                    var mset = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "Stamina");
                    if (mset != null)
                    {
                        win2.SetTitle(mset.GetString("title"));
                        win2.SetMessage(mset.GetString("message"));
                    }

                    var mset_comm = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
                    if (mset_comm != null)
                    {
                        win2.SetButtonLabel(mset_comm.GetString("yes"), (int)appCommonWindowView.ButtonIndex.LEFT);
                        win2.SetButtonLabel(mset_comm.GetString("no"), (int)appCommonWindowView.ButtonIndex.RIGHT);
                    }

                    win2.SetOnDoubleLeft(OnRecover);

                    viewController.Push(win2.GetId(), win2);
                }

                return false;
            }

            // チケットならば
            if (m_StageCategory == appCommonParam.StageCategory.TICKET)
            {
                // Ticket quests ask for confirmation, showing the ticket count and the stage name,
                // before anything else runs.
                var win3 = new appCommonWindowView("useTicketConfirm", appCommonWindowView.WindowType.DOUBLE, false);
                if (win3 != null)
                {
                    var title = "チケット使用";
                    var message = "対象のチケットが１枚必要です。\n「<name>」をプレイしますか？\n所持数：<n>枚";
                    var left = "はい";
                    var right = "いいえ";

                    // チケットの持ち数を取得
                    System.Predicate<appHomeQuestListView.Stage> match = o =>
                    {
                        var cb = o.uiObj;
                        if (cb == null) return false;

                        return cb.stageId == stageId;
                    };

                    var num = 0;
                    var stage = m_ActiveStages.Find(match);
                    var cell = stage != null ? stage.uiObj : null;
                    var ticket = cell != null ? cell.Ticket : null;
                    if (ticket != null)
                    {
                        num = ticket.TicketNumValue;
                    }

                    var mset = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "UseTicket");
                    if (mset != null)
                    {
                        title = mset.GetString("title");
                        message = mset.GetString("message");
                    }

                    var mset_comm = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
                    if (mset_comm != null)
                    {
                        left = mset_comm.GetString("yes");
                        right = mset_comm.GetString("no");
                    }
                    
                    
                    // クエスト名を入れる
                    var data_2 = appStageParam.GetData((long)stageId);
                    var name = data_2 != null ? data_2.GetName() : string.Empty;

                    // The placeholders are replaced after the message set has had a chance to
                    // replace the default text, so a loaded message gets them filled too.
                    message = message.Replace("<name>", name);
                    message = message.Replace("<n>", num.ToString());

                    win3.SetTitle(title);
                    win3.SetMessage(message);

                    win3.SetButtonLabel(left, 0);
                    win3.SetButtonLabel(right, 1);

                    // Stored for OnQuestFix, which runs only if the left button is pressed.
                    m_QuestCach = quest;

                    win3.SetOnDoubleLeft(OnQuestFix);

                    viewController.Push(win3.GetId(), win3);
                }

                return false;
            }

            // Non-ticket quests with enough stamina go straight on.
            m_QuestCach = quest;

            OnQuestFix();
        }

        return false;
    }

    private void OnQuestFix()
    {
        // Nothing to do when no quest is pending.
        if (m_QuestCach == null) return;

        // The selected quest id is shared through appHomeParams; the beginner window's yes handler
        // reads it back.
        appHomeParams.Instance.SetQuestId(m_QuestCach.GetId());

        // Multi quests go to the beginner host window when the stage type is BEGINNER_MULTI, to
        // the mode select view when single play is also allowed, otherwise to host deck selection.
        // Single-only quests go to solo deck selection, and a quest that is neither pushes no
        // view.
        if (m_QuestCach.IsMulti())
        {
            // ビギナーならビギナー系ウィンドウ
            var stage = appStageParam.GetDataFromQuestId(m_QuestCach.GetId());
            if (stage != null && stage.GetType() == appCommonParam.StageType.BEGINNER_MULTI)
            {
                // ビギナー固定でダイアログを一個はかませる
                viewController.ClosePush("beginHost", _CreateBeginnerMultiWindowView(stage.GetName()));
                appSoundManager.instance.PlaySE("btnNext", 1f);
            }
            else if( m_QuestCach.IsSingle())
            {
                // マルチで一人
				viewController.Push("questMode", new appHomeQuestModeSelectView( "questMode", appHomeQuestModeSelectView.WindowType.MODE_SELECT, m_QuestCach.GetIdToInt()));

			}
			else
            {
                // マルチで複数
                viewController.ClosePush("deckSelect", new appHomeDeckSelectView("deckSelect", appHomeDeckSelectView.ViewType.QUEST_MULTI_HOST));
            }
        }
        else if (m_QuestCach.IsSingle())
        {
            // シングル
            viewController.ClosePush("deckSelect", new appHomeDeckSelectView("deckSelect", appHomeDeckSelectView.ViewType.QUEST_SOLO));
        }

        // Cleared so a later confirmation cannot start the same quest again.
        m_QuestCach = null;
    }

    private bool OnNormalMode(sysEventController.Message msg)
    {
        // Only valid while showing HARD, and ignored while a quest-out is already running.
        if (m_StageCategory != appCommonParam.StageCategory.HARD) return false;
        if (m_State.GetCurrentStateName() == "questOut") return false;

        m_UI.SetButtonsFromCatecory(this, appCommonParam.StageCategory.NORMAL);

        appSoundManager.instance.PlaySE("btnNext");

        // 通常に戻す
        m_State.RequestState("questOut");
        // Quest-out plays first; OnChangeToNormal switches the data before quest-in.
        SetOnQuestOutEnd("questIn", OnChangeToNormal);

        return false;
    }

    private bool OnHardMode(sysEventController.Message msg)
    {
        // Only valid while showing NORMAL, and ignored while a quest-out is already running.
        if (m_StageCategory != appCommonParam.StageCategory.NORMAL) return false;
        if (m_State.GetCurrentStateName() == "questOut") return false;

        m_UI.SetButtonsFromCatecory(this, appCommonParam.StageCategory.HARD);

        appSoundManager.instance.PlaySE("btnNext");

        // ハードモードに切り替える
        m_State.RequestState("questOut");
        SetOnQuestOutEnd("questIn", OnChangeToHard);

        // ハードモードで入室したことをセーブしておく
        appPlayerPrefs.isHardModeDisplayed = true;
        appPlayerPrefs.SaveOption();

        return false;
    }


    // スタミナ回復確認中
    private void OnRecover()
    {
        // オーブ持ち数が０の場合、ショップに飛ばす：プレイヤーデータから取得
        if (appPlayerPrefs.playerData.totalMoney <= 0)
        {
            // With no currency the player is offered the shop, which the single button reaches
            // through EnqueueShopInputQueue.
            var window = new appCommonWindowView("noneOrb", appCommonWindowView.WindowType.SINGLE, true);
            if (window != null)
            {
                var mset = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Common", "Message");
                if (mset != null)
                {
                    window.SetTitle(mset.GetString("noneOrbTitle"));
                    window.SetMessage(mset.GetString("noneOrb"));
                }

                string singleButtonLabel = "購入";
                // The hard-coded label is replaced by the message lookup in every case.
                singleButtonLabel = appMessageParam.GetString(appMessageParam.Category.UI, "Gacha", "Top", "buy");

                window.SetButtonLabel(singleButtonLabel, 0);

				window.SetOnSingle(EnqueueShopInputQueue);


				viewController.Push(window.GetId(), window);

            }

            return;
        }

        // Uses the shop item list held in player prefs; without it nothing happens.
        appNetworkElement.DataShopItem[] result = appPlayerPrefs.shopItemDatas;

        if (result == null) return;

		var resultItem = System.Array.Find( result, (i) => i.id == STAMINA_SHOP_ITEM_ID);

		// When no entry matches the stamina item id, no request is sent.
		if ( resultItem.id == 0) return;

        // The success handler stores the returned player data; the error handlers clean up the
        // overlay and input.
        var request = new appNetElm_MoneyUse(	new appNetElm_MoneyUse.Request() { shop_item_id = resultItem.id });
        request.OnSuccess = OnRecoverSuccess;
        request.OnErrBegin = OnRecoverErrorBegin;
        request.OnError = OnRecoverError;
        appNetwork.instance.RequestAdd(request);

        if (!NGUILoading.HasInstance()) NGUILoading.Create("connecting", true);

        // Input stays blocked until OnRecoverSuccess or OnRecoverError re-enables it.
        OnInputDisable();

    }

    private void OnRecoverSuccess(appNetworkElement elm)
    {
        // The response's user data replaces the local player data and is saved, which carries the
        // refilled stamina.
        var data = elm.GetResponse<appNetElm_MoneyUse.Response>();
        if (data != null)
        {
            appPlayerPrefs.playerData = data.user;
            appPlayerPrefs.SavePlayer();
        }

        if (NGUILoading.HasInstance()) NGUILoading.Destroy();

        OnInputEnable();
    }

    private void OnRecoverErrorBegin()
    {
        // Only the overlay is removed here; input comes back in OnRecoverError.
        if(NGUILoading.HasInstance()) NGUILoading.Destroy();
    }

    private void OnRecoverError(appNetworkElement elm)
    {
        // Input blocked by OnRecover is unblocked after a failed purchase.
        OnInputEnable();
    }

    private void EnqueueShopInputQueue()
    {
        // 背面を見せとく
        var mainView = viewController.GetView<appHomeMainView>();
        // The home background is shown and the quest top background hidden before the age check,
        // so the screen behind the next view looks right.
        if (mainView != null) mainView.SetBackgroundActive(true);

        var questView = viewController.GetView<appHomeQuestTopView>();
        if (questView != null) questView.SetBackgroundActive(false);

        // 年齢認証をはさんでおく
        viewController.ClosePush("ageVeification", new appShopAgeVeificationView("ageVeification", false));
    }

    public override void OnActiveEnable()
    {
        // Runs when the view becomes active again. An event list with a drifting clock restarts at
        // timeCheck, which rebuilds the stage lists and reopens.
        base.OnActiveEnable();

        // イベント表示中に時間のずれがあればチェックする
        if (m_UI != null
            && m_StageCategory == appCommonParam.StageCategory.EVENT
            && appNetworkUtil.CheckAbsoluteTimeAndClientTime())
        {
            m_State.Reset( "timeCheck");
        }
    }

    private void OnChangeToNormal()
    {
        // Called at the end of quest-out; quest-in then shows the new list.
        m_StageCategory = appCommonParam.StageCategory.NORMAL;

        // Pivots are not rebuilt here; ListUpdate adds pivots if the new list is longer, and
        // quest-out already returned every cell to the pool.
        m_ValidStages = GetValidStageDataFromCash(m_StageCategory);
    }

    private void OnChangeToHard()
    {
        // Same as the normal switch but for HARD, taking the cached HARD list.
        m_StageCategory = appCommonParam.StageCategory.HARD;

        m_ValidStages = GetValidStageDataFromCash(m_StageCategory);
    }

    private bool OnBossInfo( sysEventController.Message msg)
    {
        // Ignored outside the main state.
        if (!isMainState) return false;
        
        //m_StageDispMode の列挙値を変更する
        switch( m_StageDispMode)
        {
            case UIStage.DispMode.NORMAL:
                m_StageDispMode = UIStage.DispMode.BOSS_INFO;
                break;

            case UIStage.DispMode.BOSS_INFO:
                m_StageDispMode = UIStage.DispMode.NORMAL;
                break;

            default:
                break;
        }

        //active stage を要求局面に応じて表示変更する。
        for( int i=0; i<m_ActiveStages.Count; i++)
        {
            var cell = m_ActiveStages[i].uiObj;
            if (cell != null) cell.SetDispMode(m_StageDispMode);
        }
        
        appSoundManager.instance.PlaySE("btnNext", 1f);
        return false;
    }

    #region Quest In/Out

    private void StateQuestIn_Begin(sysStateMachine state)
    {
        // Weather goes back to the general view because no stage is open after a category switch.
        m_UI.Weather.SetType( UIWeather.Type.INFOMATION);
        m_UI.SetCaption( appMessageParam.GetString( appMessageParam.Category.UI, "Quest", "Category", m_StageCategory.ToString()));

        // A category with a saved scroll state reopens where it was left; otherwise the view
        // starts from the top.
        var regist = GetCategoryRegist(m_StageCategory);
        if (regist != null)
        {
            m_UI.SetStageScrollPos(regist.scrollPos, regist.panelOffset);
        }
        else
        {
            m_UI.ResetScrollPosition();
        }

        // Remembers the new category so the next NORMAL request reopens it.
        if (m_StageCategory == appCommonParam.StageCategory.NORMAL
            || m_StageCategory == appCommonParam.StageCategory.HARD)
        {
            m_RegistCategory = m_StageCategory;
        }
    }

    private void StateScrollForce_Begin(sysStateMachine state)
    {
        // Without an external request there is nothing to scroll to.
        if (m_InputQueue == null)
        {
            state.RequestState("main");
            return;
        }

        // 値確認
        var id = m_InputQueue.lValue;
        // The request's lValue is a stage id; a stage not in the current list skips straight to
        // main.
        var index = System.Array.FindIndex(m_ValidStages, o => o.GetIdToLong() == id);
        
        if (index < 0)
        {
            state.RequestState("main");
            return;
        }

        // Target position of that stage's row.
        m_ScrollForceTarget = m_UI.GetTargetPos(index);

        // Touch is off for cells and background while the list is moved by code.
        SetScrollCollidersEnable(false);
    }

    private void StateScrollForce_Main(sysStateMachine state)
    {
        switch (state.proc)
        {
            // Step 0 waits SCROLL_FORCE_RATE seconds before moving.
            case 0:
                if (state.time > SCROLL_FORCE_RATE) state.proc = 10;
                break;

            case 10:

                var scrollPos = Vector3.zero;
                var offset = Vector2.zero;
                m_UI.GetStageScrollPos( ref scrollPos, ref offset, false);

                // Each frame moves 20% of the remaining distance. From 200 units away the gap goes
                // 160, 128, 102.4, 81.9, 65.5, 52.4, 41.9, 33.6, and the last one is below the
                // 36-unit threshold, so main is requested after eight frames.
                var pos = Vector3.Lerp(scrollPos, m_ScrollForceTarget, 0.2f);
                m_UI.SetStageScrollPos(pos);

                var diff = m_ScrollForceTarget - pos;
                var threshold = 48 * 0.75f;
                if (diff.magnitude <= threshold) state.RequestState("main");
                // A three-second limit ends the motion even if the threshold is never reached.
                if (state.time > 3.0f) state.RequestState("main");

                // 念のため
                ListUpdate();
                break;
        }
    }

    private void StateScrollForce_End(sysStateMachine state)
    {
        // Colliders switched off in StateScrollForce_Begin are switched back on.
        SetScrollCollidersEnable(true);

        // ボタン処理を行う（移譲）
        var id = (int)m_InputQueue.lValue;

        var stage = m_ActiveStages.Find(o => 
        {
            var cb = o.uiObj;
            if (cb == null) return false;

            return cb.stageId == id;
        });

        if (stage != null)
        {
            var ll = stage.uiObj.uiId;

            touchEvent.Send(m_InputQueue.touchEvent, o => 
            {
                o.valueList.SetField("stageUiId", ll);
            });
        }

        // Cleared so a later open goes to the regular main state.
        m_InputQueue = null;
    }

    private void StateQuestIn_Main(sysStateMachine state)
	{
		switch( state.proc)
		{
			case 0:
				{
					// Waits SCROLL_FORCE_RATE seconds, then assigns cells before the quest-in
					// tween starts.
					if (state.time > SCROLL_FORCE_RATE)
					{
						this.ListUpdate();
						state.proc = 10;
					}
				}
				break;

			case 10:
				{
					// Plays the quest-in tween group, and step 20 waits until none of its tweens
					// is still enabled.
					m_UI.BeginQuestIn();

					state.proc = 20;
				}
				break;

			case 20:
				{
					if (m_UI.IsQuestInEnd())
					{
						state.RequestState("main");
					}
				}
				break;
		}

	}

    private void StateQuestIn_End(sysStateMachine state)
    {
        // Undoes the input and collider blocking set by StateQuestOut_Begin.
        OnInputEnable();
        SetScrollCollidersEnable(true);
    }

    private void StateQuestOut_Begin(sysStateMachine state)
    {
        // Input and colliders stay off until quest-in ends.
        OnInputDisable();
        m_UI.BeginQuestOut();
        m_UI.Weather.SetType(UIWeather.Type.INFOMATION);
        // Any open stage window closes as the list leaves.
        m_UI.CloseStage( m_ActiveStages.ToArray());

        SetScrollCollidersEnable( false);
    }

    private void StateQuestOut_Main(sysStateMachine state)
    {
        // Waits for both the quest-out tween and the quest window's closing animation before
        // requesting the stored next state.
        if (m_UI.IsQuestOutEnd() && m_UI.QuestWindow.IsAnim() == false)
        {
            // 再設定
            state.RequestState(m_QuestOutNextState);
        }
    }

    private void StateQuestOut_End(sysStateMachine state)
    {
        // Every pivot gives its cell back to the pool, so the next category starts with a full
        // pool.
        if (m_StagePivots != null)
        {
            foreach (var p in m_StagePivots)
            {
                this.DisablePivot(p);
            }
        }

        // SAVE POS
        var scrollPos = Vector3.zero;
        var offset = Vector2.zero;

        // Saved before the callback runs, so the scroll state is stored for the category being
        // left rather than the one being entered.
        var result = m_UI.GetStageScrollPos( ref scrollPos, ref offset, true);
        if (result)
        {
            SetCategoryRegist(
                new CategoryRegist( scrollPos, offset),
                m_StageCategory);
        }

        // The callback changes the category and stage list while the list is hidden.
        if (m_OnQuestOutEnd != null)
        {
            m_OnQuestOutEnd();
        }


    }
    #endregion

    // 天気予報の表示
    private void SetWeatherReport(appStageParam.Data data, appCommonParam.StageCategory category)
    {
        // The battle weather pattern is reset first, so a stage without a weather event does not
        // keep a previous stage's weather.
        appCommon.instance.battleInfo.SetWeatherPatternId(appCommonParam.WeatherPatternId.NONE);

        if (data == null) return;

        var weather = m_UI.Weather;
        if (weather == null) return;

        var info = (appEventParam.EventInfo)null;
        // The event info is chosen by the view's current category.
        switch (m_StageCategory)
        {
            case appCommonParam.StageCategory.NORMAL:
                info = appEventParam.GetNormalValue(data.GetIdToInt());
                break;

            case appCommonParam.StageCategory.EVENT:
                info = appEventParam.GetEventValue(data.GetIdToInt());
                break;

            case appCommonParam.StageCategory.TICKET:
                info = appEventParam.GetTicketValue(data.GetIdToInt());
                break;

            case appCommonParam.StageCategory.HARD:
                info = appEventParam.GetHardValue(data.GetIdToInt());
                break;
        }

        var events = info != null ? info.openEvents : null;
        if (events != null && events.Length > 0)
        {
            // The stage's weather entry is chosen by the weather event's type; without a weather
            // event or entry the report shows NONE.
            var weatherEvent = System.Array.Find(events, o => o.isTypeWeather);
            var stageWeather = weatherEvent != null ? data.GetWeather(weatherEvent.GetWeatherType()) : null;
            var reportId = stageWeather != null ? stageWeather.reportId : appCommonParam.WeatherReportId.NONE;

            weather.SetWeather(reportId);

            if (weatherEvent != null)
            {
                appCommon.instance.battleInfo.SetWeatherPatternId(weatherEvent.GetWeatherType());
            }
        }

        // The panel switches to its detail view even when no weather applies.
        weather.SetType(UIWeather.Type.DETAIL);
    }

    private static appHomeQuestListView.Status GetQuestState(appStageParam.QuestData quest)
    {
        // Status of one quest: CLEAR when the whole stage or this quest is cleared, NEW when it
        // was never played, otherwise NONE.
        if (quest == null) return Status.NONE;

        var stageId = quest.GetStageId();
        var questId = quest.GetIdToLong();
        var index = quest.GetIndex();

        appNetworkElement.DataQuest clearData;
        if (appEventParam.GetClearDatas(stageId, out clearData))
        {
            var stage = appStageParam.GetData(stageId.ToString());
            if (stage != null && clearData.IsClearAll(stage.GetQuestNum())) return Status.CLEAR;

            // The clear flag is read at the quest's own index.
            if (clearData.IsClear(index)) return Status.CLEAR;
        }

        // 未挑戦ならNEW
        if (!appPlayerPrefs.IsGoneQuest(questId)) return Status.NEW;

        return Status.NONE;
    }

    private static appHomeQuestListView.Status GetStageState(appStageParam.Data stage)
    {
        // Status of a stage: CLEAR when all its quests are cleared, NEW when any reachable quest
        // was never played, otherwise NONE.
        if (stage == null) return Status.NONE;

        appNetworkElement.DataQuest clearData;
        if (appEventParam.GetClearDatas(stage.GetIdToLong(), out clearData)
            && clearData.IsClearAll(stage.GetQuestNum()))
        {
            return Status.CLEAR;
        }

        var quests = stage.GetQuests();
        var category = stage.GetCategory();

        for (int i = 0; quests != null && i < quests.Length; i++)
        {
            // Played quests do not make the stage NEW.
            if (appPlayerPrefs.IsGoneQuest(quests[i].GetIdToLong())) continue;

            // NORMAL・HARDは前のクエストが未クリアなら出現していない
            if (i > 0
                && (category == appCommonParam.StageCategory.NORMAL || category == appCommonParam.StageCategory.HARD)
                && !clearData.IsClear(i - 1)) continue;

            return Status.NEW;
        }

        return Status.NONE;
    }

    private bool IsStageCollidersEnabled()
    {
        // Colliders are wanted only when the quest window is neither opening nor closing.
        return !m_UI.QuestWindow.IsAnim();
    }
    private void SetScrollCollidersEnable( bool isEnable)
    {
        // The cell whose window is open keeps its collider so it can be tapped to close; other
        // active cells follow the flag.
        if (m_ActiveStages != null)
        {
            foreach (var s in m_ActiveStages)
            {
                var ui = s.uiObj;
                if (ui == null) continue;
                
                if( ui.IsOpen)
                    ui.SetColliderEnable(true);
                else
                    ui.SetColliderEnable(isEnable);
            }
        }

        // Pooled cells follow the flag too.
        if (m_DeactiveStages != null)
        {
            foreach (var s in m_DeactiveStages)
            {
                var ui = s.uiObj;
                if (ui == null) continue;

                ui.SetColliderEnable(isEnable);
            }
        }

        // 対策としてスクロールバー自体も落としとく
        var collider = m_ScrollCollider;
        if (collider != null) collider.enabled = isEnable;

        // Recorded so StateMain_Main can skip calls when the value is unchanged.
        m_IsScrollCollidersEnable = isEnable;
    }

    private void SetOnQuestOutEnd( string nextState, System.Action onEnd)
    {
        // Both values are read when quest-out finishes: the state to request and the callback to
        // run.
        m_QuestOutNextState = nextState;
        m_OnQuestOutEnd = onEnd;
    }

    private appHomeQuestListView.CategoryRegist GetCategoryRegist( appCommonParam.StageCategory category)
    {
        // Returns null for an unknown category or one with nothing saved yet.
        switch( category)
        {
            case appCommonParam.StageCategory.NORMAL:  return m_NormalRegist;
            case appCommonParam.StageCategory.HARD: return m_HardRegist;
            case appCommonParam.StageCategory.EVENT: return m_EventRegist;
            case appCommonParam.StageCategory.TICKET: return m_TicketResist;
        }

        return null;
    }

    private bool SetCategoryRegist(appHomeQuestListView.CategoryRegist regist, appCommonParam.StageCategory category)
    {
        // Returns false and stores nothing for a category without a slot.
        switch (category)
        {
            case appCommonParam.StageCategory.NORMAL:
                m_NormalRegist = regist;
                return true;

            case appCommonParam.StageCategory.HARD:
                m_HardRegist = regist;
                return true;

            case appCommonParam.StageCategory.EVENT:
                m_EventRegist = regist;
                return true;

            case appCommonParam.StageCategory.TICKET:
                m_TicketResist = regist;
                return true;
        }

        return false;
    }

    // ビギナー向けマルチのホスト確認ウィンドウ
    private appCommonWindowView _CreateBeginnerMultiWindowView(string questName)
    {
        // Builds the beginner host confirmation. The stage name replaces "<stage>" in the title,
        // the beginner character data fills the window, and yes sets the party, flags a multi play
        // with the selected quest id in the shared value list, and pushes the host view; no does
        // nothing.
        var window = new appBegginerMultiWindowView("beginHost", appBegginerMultiWindowView.Side.Host);
        var charas = appBeginnerMultiCharaData.GetCharas();

        var mset = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "BeginHost");
        if (mset != null)
        {
            window.SetTitle(mset.GetString("title").Replace("<stage>", questName));
            window.SetMessage(mset.GetString("msgHost"));

            window.AddLabelParam("HostMsg", mset.GetString("quesHost"));
            window.AddLabelParam("TopMsg", mset.GetString("msgHost"));
            window.AddLabelParam("BraveBallDesc", appBeginnerMultiCharaData.GetLeaderBraveBallDesc());

            window.SetButtonLabel(appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Button", "yes"), 0);
            window.SetButtonLabel(appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Button", "no"), 1);
        }

        window.SetCharaParams(charas);
        window.SetCharaIconType(appUICharaDataIcon.DispType.LUCK);

        window.SetOnDoubleLeft(() =>
        {
            appBeginnerMultiCharaData.SetMemberToQuestDesc();

            appCommon.instance.valueList.SetField("multi", true);
            appCommon.instance.valueList.SetField("multi_rec", true);
            // Reads the quest id that OnQuestFix stored before creating this window.
            appCommon.instance.valueList.SetField("quest", appHomeParams.Instance.QuestId);
            appCommon.instance.valueList.SetField("map", string.Empty);

            viewController.Push("multiQuest", new appHomeQuestMultiView("multiQuest", appHomeQuestMultiView.ViewMode.HOST));
        });
        window.SetOnDoubleRight(() => { });

        return window;
    }

	#region UTILS

	/// <summary>
	/// Links one pooled cell to the pivot it sits on; both fields are set together in ListUpdate.
	/// </summary>
	private class Stage
	{
		public Pivot pivot;

        public UIStage uiObj;
	}

	/// <summary>
	/// A slot for one stage row. isVisible is true once ListUpdate has handled it as on screen, and
	/// DisablePivot resets it.
	/// </summary>
	private class Pivot
	{
        public GameObject obj;
        public UIWidget widget;
        public SpringPosition spring;

        public int pivotId;

		public Stage stage;

		public bool isVisible = false;

		/// <summary>
		/// Re-parents the cell's root under this pivot with local position, scale and rotation
		/// reset, so the cell sits where the grid put the pivot.
		/// </summary>
		public void Connect(UIStage target)
		{
			if (target == null) return;
			if (obj == null) return;

			var dupObj = target.Root;
			if (dupObj == null) return;

			dupObj.transform.parent = obj.transform;
			dupObj.transform.localPosition = Vector3.zero;
			dupObj.transform.localScale = Vector3.one;
			dupObj.transform.localRotation = Quaternion.identity;
		}
	}

	private bool DisablePivot(appHomeQuestListView.Pivot pivot)
	{
		// Returns false only for a null pivot; otherwise the pivot is marked not visible even if
		// no cell moved.
		if (pivot == null) return false;

		var stage = pivot.stage;
		if (stage != null)
		{
            if (stage.uiObj != null)
            {
                // The cell moves only when it is active and not already pooled, so it never ends
                // up in both lists; the move also needs the cell root and the parking root.
                if( m_ActiveStages.Contains( stage) && !m_DeactiveStages.Contains( stage))
                {
                    var ob = stage.uiObj.Root;
                    if (ob != null && m_DisableRoot != null)
                    {
                        // 親オブジェクトを変更する
                        ob.transform.parent = m_DisableRoot.transform;
                        ob.transform.localPosition = Vector3.zero;
                        ob.transform.localScale = Vector3.one;
                        ob.transform.localRotation = Quaternion.identity;

                        m_ActiveStages.Remove(stage);
                        m_DeactiveStages.Add(stage);
                    }
                }
            }
		}

		pivot.isVisible = false;

		return true;
	}

	#endregion

    #region UI&UTILS

    private class CategoryRegist
    {
        /// <summary>
        /// NGUI scroll views move their transform and shift the panel clip offset the other way, so
        /// both values are needed to put the view back exactly.
        /// </summary>
        public Vector3      scrollPos   = Vector3.zero;
        public Vector2      panelOffset = Vector2.zero;


        public CategoryRegist(Vector3 in_scrollPos, Vector2 in_panelOffset)
        {
            scrollPos = in_scrollPos;
            panelOffset = in_panelOffset;

        }
    }
    private class UIQuestList
    {
        /// <summary>
        /// Tween group ids for the list's quest-in and quest-out animations.
        /// </summary>
        private const int     TWEEN_QUEST_IN  = 12;
        private const int     TWEEN_QUEST_OUT = 13;

        /// <summary>
        /// The quest sub-window shared by all stage cells.
        /// </summary>
        private UIQuestWindow m_Quest;
        private UIWeather m_Weather;

        private UILabel m_Caption;
        private UIGrid[] m_Grids;
        private Vector3 m_StageScrollStartPos = Vector3.zero;
        private Vector2 m_StageScrollStartOffset = Vector2.zero;

        private GameObject m_BtnNormal;
        private GameObject m_BtnHard;
        private GameObject m_HardArrow;


        private UIDragScrollView m_DragScroll;
        private UIScrollView m_StageView;
        private UIScrollView m_QuestView;
        private UIGrid m_StageGrid;
        private NGUITweenList m_QuestListTweens;
        /// <summary>
        /// Time since the quest window stopped animating; the stage grid keeps being repositioned
        /// for 0.5 seconds after that.
        /// </summary>
        private float m_RepositionLossTime;
        /// <summary>
        /// Size of the pivot template; its height is one stage row, used for scroll targets and
        /// bounds.
        /// </summary>
        private Vector2 m_StageWidgetSize = Vector2.zero;


        public UIQuestList(GameObject root, appCommonParam.StageCategory category)
        {

            // Finds its widgets under the panel root and records the stage scroll view's start
            // position and clip offset, which every later scroll position is measured from.
            m_Quest = new appHomeQuestListView.UIQuestWindow(GameObjectUtil.FindChildAll(root, "Quest", true));
            m_Weather = new UIWeather(GameObjectUtil.FindChildAll(root, "WeatherForecast", true));

            var caption = GameObjectUtil.FindChildAll(root, "Caption", true);
            if (caption != null)
            {
                m_Caption = GameObjectUtil.FindChildComponentAll<UILabel>(caption, "Label", true);
            }

            // Every grid under the root, inactive ones included, is laid out by Reposition.
            m_Grids = root.GetComponentsInChildren<UIGrid>( true);

            this.Reposition(true);

            this.m_BtnNormal = GameObjectUtil.FindChildAll(root, "Btn_NormalMode", true);
            this.m_BtnHard = GameObjectUtil.FindChildAll(root, "Btn_HardMode", true);
            this.m_HardArrow = GameObjectUtil.FindChildAll(root, "FastHardMode", true);

            var caption2 = appMessageParam.GetString(appMessageParam.Category.UI, "Quest", "Category", category.ToString());
            this.SetCaption(caption2);

            m_DragScroll = GameObjectUtil.FindChildComponentAll<UIDragScrollView>(root, "BG", true);
            m_StageView = GameObjectUtil.FindChildComponentAll<UIScrollView>(root, "StageScrollView", true);
            m_QuestView = GameObjectUtil.FindChildComponentAll<UIScrollView>( root, "QuestScrollView", true);
            m_StageGrid = GameObjectUtil.FindChildComponentAll<UIGrid>( root, "ListGrid", true);

            // スクロールビューの[Start]位置を取っておく
            m_StageScrollStartPos = m_StageView != null ? m_StageView.transform.localPosition : Vector3.zero;
            m_StageScrollStartOffset = m_StageView != null ? m_StageView.panel.clipOffset : Vector2.zero;

            // 戻っても困らないように初期化しておく
            if (m_StageView != null)
            {
                m_StageView.ResetPosition();

                // STAGE_PIVOTオブジェクトを取得、localSizeを取っておく
                var prefab_widget = GameObjectUtil.FindChildComponentAll<UIWidget>(m_StageView.gameObject, "StagePivot", true);
                if (prefab_widget != null)
                {
                    m_StageWidgetSize = prefab_widget.localSize;
                }
            }

            if (m_QuestView != null)
            {
                m_QuestView.ResetPosition();
            }

            // BOSS詳細情報ボタンに対する処理
            var bossInfoButton = GameObjectUtil.FindChildAll( root, "Btn_BossInfoDisplay", true);
            if (bossInfoButton != null)
            {
                // The boss info button only appears in the event list.
                bossInfoButton.SetActive((category == appCommonParam.StageCategory.EVENT) ? true : false);
            }

            //areaList Tweenルートの実装
            m_QuestListTweens = new NGUITweenList();
            m_QuestListTweens.Initialize(root);

            // Plays the OPENED tween group at once so the list's widgets start in their opened
            // pose.
            var gTween = m_QuestListTweens.GetGroup(appUiOpenCloseController.OPENED_TWEEN_GROUP_ID);
            if (gTween != null) gTween.Play(true);
        }

        public appHomeQuestListView.UIQuestWindow QuestWindow
        {
            get
            {
                return m_Quest;
            }
        }
        public appHomeQuestListView.UIQuest[] Quests
        {
            get
            {
                return m_Quest != null ? m_Quest.Quests : null;
            }
        }

        public appHomeQuestListView.UIWeather Weather
        {
            get
            {
                return m_Weather;
            }
        }

        public void Update()
        {
            if (m_Quest != null)
            {
                m_Quest.Update();

                // クエストが展開している間のみ更新
                if (m_StageGrid != null)
                {
                    // The grid follows the quest window as it grows or shrinks, and the timer
                    // restarts each animated frame.
                    if (m_Quest.IsAnim())
                    {
                        m_StageGrid.Reposition();
                        m_RepositionLossTime = 0.0f;
                    }
                    else
                    {
                        m_RepositionLossTime += sysTimerManager.DeltaTime;
                        if (m_RepositionLossTime < 0.5f)
                        {
                            m_StageGrid.Reposition();
                        }
                    }
                }
            }
        }

        public void SetCaption(string value)
        {
            if (m_Caption != null) m_Caption.text = value;
        }

        /// <summary>
        /// Marks the cell whose stage id matches as open and all others as closed. The open cell's
        /// drag moves the quest list, the background drag is switched to the quest scroll view, and
        /// the quest window is set up under the open cell. Returns only the quest button objects
        /// made by this call.
        /// </summary>
        public GameObject[] OpenStage( appHomeQuestListView.UIStage stage, List<appHomeQuestListView.Stage> stages, appCommonParam.StageCategory category)
        {
            var objs = new GameObject[0];

            for (int i = 0; i < stages.Count; i++)
            {
                var s = stages[i].uiObj;
                if (s == null) continue;

                if (s.stageId == stage.stageId)
                {
                    s.IsOpen = true;

                    s.SetDragTargetView(m_QuestView);
                    s.Event.SetCharButtonEnable(true);

                    // The quest window is placed under the opened cell's root.
                    objs = m_Quest.Setup(stage.stageData, category, s.Root);
                }
                else
                {
                    s.IsOpen = false;

                    s.SetDragTargetView(m_StageView);

                }
            }

            if (m_DragScroll != null)
            {
                if (m_QuestView != null)
                {
                    m_QuestView.ResetPosition();
                }

                m_DragScroll.scrollView = m_QuestView;
            }

            // Smooth reposition, so the rows below slide to make room for the window.
            this.Reposition(false);

            return objs;
        }

        public void CloseStage(appHomeQuestListView.Stage[] stages)
        {
            // Does nothing when the window is already closed.
            if (m_Quest.IsClosed()) return;

            m_Quest.Close();

            foreach (var stage in stages)
            {
                var s = stage.uiObj;
                if (s == null) continue;

                s.IsOpen = false;
                s.SetDragTargetView(m_StageView);
                // Character buttons in the event part work only while a stage is open.
                s.Event.SetCharButtonEnable(false);
            }

            m_Weather.SetType(UIWeather.Type.INFOMATION);

            if (m_DragScroll != null)
            {
                // Background drags scroll the stage list again.
                m_DragScroll.scrollView = m_StageView;
            }


            this.Reposition(false);
        }

        /// <summary>
        /// isForce true lays out at once with no smoothing; false lets the grids animate to their
        /// places.
        /// </summary>
        public void Reposition( bool isForce)
        {
            if( m_Grids == null) return;
        
            // 各グリッドを再配置
            foreach( var g in m_Grids)
            {
                g.repositionNow = isForce;
                g.animateSmoothly = !isForce;
                g.Reposition();
            }
        }

        public void ResetScrollPosition()
        {
            if (m_StageView != null)
            {
                // Resets the stage view's scroll and then calls Press(true) on it.
                m_StageView.ResetPosition();

                if (m_StageView != null)
                    m_StageView.Press(true);
            }
        }

        public void BeginQuestIn()
        {
            var gTween = m_QuestListTweens.GetGroup(TWEEN_QUEST_IN);
            if (gTween != null) gTween.Play(true);
        }

        /// <summary>
        /// Finished when no tween in the group is still enabled; a missing group counts as
        /// finished.
        /// </summary>
        public bool IsQuestInEnd()
        {
            var gTween = m_QuestListTweens.GetGroup(TWEEN_QUEST_IN);
            if (gTween == null) return true;

            foreach (var t in gTween.tweens)
            {
                if (t.enabled) return false;
            }

            return true;
        }

        public void BeginQuestOut()
        {
            var g_tween = m_QuestListTweens.GetGroup(TWEEN_QUEST_OUT);
            if (g_tween != null) g_tween.Play(true);
        }

        public bool IsQuestOutEnd()
        {
            var gTween = m_QuestListTweens.GetGroup(TWEEN_QUEST_OUT);
            if (gTween == null) return true;

            foreach (var t in gTween.tweens)
            {
                if (t.enabled) return false;
            }

            return true;
        }

        /// <summary>
        /// The normal button shows only in HARD when NORMAL has stages, and the hard button only in
        /// NORMAL when HARD has stages. The red arrow shows with the hard button until the player
        /// has entered hard mode.
        /// </summary>
        public void SetButtonsFromCatecory( appHomeQuestListView parent, appCommonParam.StageCategory category)
        {
            if (parent == null) return;

            if (this.m_BtnNormal != null)
            {
                var active = (category == appCommonParam.StageCategory.HARD);
                if (active)
                {
                    var stages = parent.GetValidStageDataFromCash(appCommonParam.StageCategory.NORMAL);
                    active = stages != null && stages.Length > 0;
                }

                this.m_BtnNormal.SetActive(active);
            }

			// ハードボタン
			var isHardActive = false;

            if (this.m_BtnHard != null)
            {
                var active = (category == appCommonParam.StageCategory.NORMAL);
                if (active)
                {
                    var stages = parent.GetValidStageDataFromCash(appCommonParam.StageCategory.HARD);
                    active = stages != null && stages.Length > 0;
                }

                this.m_BtnHard.SetActive(active);

                // ボタン上げ
                if (active)
                {
                    isHardActive = active;

                    // 未入室者には赤矢印を出す
                    isHardActive &= !appPlayerPrefs.isHardModeDisplayed;
                }
            }


            // 赤矢印
            SetActiveHardArrow(isHardActive);

        }
        public void SetActiveHardArrow( bool isActive)
        {
            if (this.m_HardArrow != null) m_HardArrow.SetActive(isActive);
        }
        
        /// <summary>
        /// Sets both the transform position and the clip offset, then refreshes the scrollbars;
        /// returns false when there is no stage view.
        /// </summary>
        public bool SetStageScrollPos(Vector3 pos, Vector2 offset )
        {
            if( this.m_StageView == null) return false;

            // スクロールビューの位置とパネルのclipOffsetを合わせて設定する
            this.m_StageView.transform.localPosition = pos;
            this.m_StageView.panel.clipOffset = offset;
            this.m_StageView.UpdateScrollbars();

            return true;
        }
        /// <summary>
        /// Converts a position measured from the start into a transform position and a matching
        /// clip offset. With start position and offset at zero, target (0,240) gives position
        /// (0,240) and offset (0,-240), so the content shows that row while the panel's visible
        /// area stays in place.
        /// </summary>
        public bool SetStageScrollPos(Vector3 targetPos)
        {
            if( this.m_StageView == null) return false;

            // PanelTop(=pos): 原点固定、clipOffset: plus
            var pos = targetPos - m_StageScrollStartPos;
            var offset = (Vector2)(-pos) + m_StageScrollStartOffset;
 
            return this.SetStageScrollPos(pos, offset);
        }
        /// <summary>
        /// isRestrict first clamps the view inside its bounds, so the values read back are a
        /// resting position.
        /// </summary>
        public bool GetStageScrollPos(ref Vector3 pos, ref Vector2 offset, bool isRestrict)
        {
            if (this.m_StageView == null) return false;

            if (isRestrict) this.m_StageView.RestrictWithinBounds(true);

            pos = this.m_StageView.transform.localPosition;
            offset = this.m_StageView.panel.clipOffset;

            return true;
        }

        /// <summary>
        /// Allowed y runs from the start y to one row height times (stage count minus 3), or 0 with
        /// 3 or fewer stages. With a row height of 120 and 7 stages the end is 480, so a view at y
        /// 600 springs back to 480.
        /// </summary>
        public void RestrictWithinBounds(int stageNum)
        {
            if( m_StageView == null) return;

            var pos = m_StageView.transform.localPosition;
            var start = m_StageScrollStartPos;
            var finish = Vector3.up * ((m_StageWidgetSize.y) * (((stageNum > 3) ? (stageNum - 3) : 0)));

            var bIsWithinBounds = (start.y <= pos.y) && (pos.y <= finish.y);

            if (!bIsWithinBounds)
            {
                var PickedPos = pos;
                PickedPos.y = Mathf.Clamp( PickedPos.y, start.y, finish.y);

                // Springs to the clamped position with strength 8 after the spring is created.
                SpringPanel spPanel = SpringPanel.Begin(m_StageView.gameObject, PickedPos, 13.0f);
                spPanel.strength = 8.0f;
            }
        }

        public Vector3 GetTargetPos(int index)
        {
            // Row index times row height above the start position, e.g. index 3 with height 100
            // gives start plus 300 upward.
            return m_StageScrollStartPos + Vector3.up * (m_StageWidgetSize.y * index);
        }

    }

    /// <summary>
    /// One pooled stage cell: the common part (name, attribute, status, rank), the normal, event
    /// and ticket parts, a "TAS" badge and a small state machine. When a stage has several
    /// attributes, characters or bosses, that machine cycles close then open every 1.5 seconds, and
    /// each open shows the next one.
    /// </summary>
    private class UIStage
    {
        private const float CHANGE_INTERVAL = 1.5f;
        const int TWEEN_ICON_OPEN = 20;
        const int TWEEN_ICON_CLOSE = 21;

        public enum DispMode
        {
            NORMAL,
            BOSS_INFO,
        };

        #region create

        private GameObject m_Root;

        private UIButton m_Button;

        private UIStageCommon m_Common;
        private UIStageNormal m_Normal;
        private UIStageEvent m_Event;
        private UIStageTicket m_Ticket;

        private GameObject m_TasQuestBadge;

        private bool m_IsOpen = false;

        private GameObject m_CenterPivot;

        private UIDragScrollView m_Drag;
        private BoxCollider2D m_Collider;

        private int m_StageId;
        private appStageParam.Data m_StageData;
        /// <summary>
        /// Pool index, matching the stageUiId on the cell's button; -1 only when the cell was
        /// created without a root.
        /// </summary>
        private int m_UiId = -1;

        private sysStateMachine m_State;

        private NGUITweenList m_TweenList;
        #endregion

        public UIStage(GameObject root, appCommonParam.StageCategory category, int uiId)
        {
            m_Root = root;

            if (root != null)
            {
                m_Button = root.GetComponent<UIButton>();

				m_Common = new UIStageCommon(this, GameObjectUtil.FindChildAll(root, "Common", true));
                m_Normal = new UIStageNormal(this, GameObjectUtil.FindChildAll(root, "Normal", true));
                m_Event = new UIStageEvent(this, GameObjectUtil.FindChildAll(root, "Event", true));
                m_Ticket = new UIStageTicket(this, GameObjectUtil.FindChildAll(root, "Ticket", true));

                m_TasQuestBadge = GameObjectUtil.FindChildAll(root, "BadgeEvent", true);

                m_Drag = root.GetComponent<UIDragScrollView>();
                m_CenterPivot = GameObjectUtil.FindChildAll(root, "CenterPivot", true);
                m_Collider = root.GetComponent<BoxCollider2D>();

                m_UiId = uiId;

                // State
                m_State = new sysStateMachine();
                // main waits, close plays the icon close tween, open advances the icons and plays
                // the open tween, then back to main.
                m_State.AddState((int)queueType.DEFAULT, "main", null, StateMain_Main, null);
                m_State.AddState((int)queueType.DEFAULT, "open", this.StateOpen_Begin, this.StateOpen_Main, null);
                m_State.AddState((int)queueType.DEFAULT, "close", this.StateClose_Begin, this.StateClose_Main, null);
                
                m_State.Reset("main");

                m_TweenList = new NGUITweenList();
                m_TweenList.Initialize(root, true);

                // The OPENED tween group plays at creation so the cell starts fully shown.
                var g = m_TweenList.GetGroup(appUiOpenCloseController.OPENED_TWEEN_GROUP_ID);
                if(g != null) g.Play(true);
            }
        }

        public GameObject Root
        {
            get
            {
                return m_Root;
            }
        }
        public UIStageCommon Common
        {
            get
            {
                return m_Common;
            }
        }
        public UIStageNormal Normal
        {
            get
            {
                return m_Normal;
            }
        }
        public UIStageEvent Event
        {
            get
            {
                return m_Event;
            }
        }
        public UIStageTicket Ticket
        {
            get
            {
                return m_Ticket;
            }
        }

        public NGUITweenList tweenList
        {
            get
            {
                return m_TweenList;
            }
        }

        /// <summary>
        /// Ticks the event and ticket icons and this cell's state machine; called by ListUpdate and
        /// by the open state each frame.
        /// </summary>
        public void Update()
        {
            if (m_Event != null)
            {
                m_Event.Update();
            }
			if (m_Ticket != null)
			{
                m_Ticket.Update();
            }

            if(m_State != null)m_State.Update();
        }

        /// <summary>
        /// Ready when both the event and ticket parts report their icons set up; a missing part
        /// counts as ready.
        /// </summary>
        public bool IsIconSetuped()
        {
            if(m_Event != null)
            {
                if (!m_Event.IsIconSetuped()) return false;
            }
            if (m_Ticket != null)
            {
                if (!m_Ticket.IsIconSetuped()) return false;
            }
            return true;
        }

        /// <summary>
        /// Releases only the event part and drops its reference.
        /// </summary>
        public void Release()
        {
			if (m_Event != null) 
			{
				m_Event.Release();
				m_Event = null;
			}
			
			return;
        }
        public bool IsOpen
        {
            get
            {
                return m_IsOpen;
            }
            set
            {
                m_IsOpen = value;
            }
        }

        public int stageId { get { return m_StageId; } }

        public appStageParam.Data stageData { get { return m_StageData; } }

        public int uiId { get { return m_UiId; } }

        /// <summary>
        /// With several attributes, characters or bosses, switches to close once 1.5 seconds have
        /// passed in main; otherwise the cell stays in main.
        /// </summary>
        public void StateMain_Main(sysStateMachine state)
        {
            var flag = false;
            flag |= m_Common != null && m_Common.isAttributesPlural;
            flag |= m_Event != null && (m_Event.isCharasPlural || m_Event.isBossPlural);

            if (flag && state.time >= CHANGE_INTERVAL)
            {
                state.RequestState("close");
            }
        }

        public void StateOpen_Begin(sysStateMachine state)
        {
            // Advances the attribute and the event character or boss to the next in their lists
            // before the open tween plays.
            if (m_Common != null) m_Common.OnOpen();
            if (m_Event != null) m_Event.OnOpen();

            var tween = m_TweenList.GetGroup(TWEEN_ICON_OPEN);
            if (tween != null) tween.Play(true);
        }

        public void StateOpen_Main(sysStateMachine state)
        {
            var tween = m_TweenList.GetGroup(TWEEN_ICON_OPEN);
            // Back to main when the open tween group is missing or finished.
            if (tween == null || tween.IsDisable())
            {
                state.RequestState("main");
            }
        }

        public void StateClose_Begin(sysStateMachine state)
        {
            var tween = m_TweenList.GetGroup(TWEEN_ICON_CLOSE);
            if (tween != null)
                tween.Play(true);
        }

        public void StateClose_Main(sysStateMachine state)
        {
            var tween = m_TweenList.GetGroup(TWEEN_ICON_CLOSE);
            // After closing, open runs, which shows the next icon.
            if (tween == null || tween.IsDisable())
            {
                state.RequestState("open");
            }
        }

        /// <summary>
        /// Fills a pooled cell with a stage: stage state, category visuals, badge, remaining time
        /// and information text from the stage's events, the stage id on the button message, and
        /// the event, common and ticket parts. Because cells are reused, every field shown is set
        /// again here.
        /// </summary>
        public void Setup(appCommonParam.StageCategory category, appStageParam.Data data, DispMode mode)
        {
            m_StageData = data;
            m_StageId = data.GetIdToInt();

			appHomeQuestListView.Status status = appHomeQuestListView.GetStageState(data);

            this.SetCategory(category);
            this.SetStatus(status);
            this.SetTasQuestBadge(data.GetType());

            // EventInfo, OpenEvent取得
            var info = (appEventParam.EventInfo)null;
            switch (category)
            {
                case appCommonParam.StageCategory.NORMAL:
                    info = appEventParam.GetNormalValue(data.GetIdToInt());
                    break;
                case appCommonParam.StageCategory.EVENT:
                    info = appEventParam.GetEventValue(data.GetIdToInt());
                    break;
                case appCommonParam.StageCategory.TICKET:
                    info = appEventParam.GetTicketValue(data.GetIdToInt());
                    break;
                case appCommonParam.StageCategory.HARD:
                    info = appEventParam.GetHardValue(data.GetIdToInt());
                    break;
            }

            
            if (info != null)
            {
                var events = info.openEvents;

                if (events != null)
                {
                    // Time and information are cleared first so a reused cell keeps nothing from
                    // its previous stage.
                    this.SetTime(string.Empty, false);
                    this.SetInfomation(string.Empty);

                    // テキスト無ければボーナス文
                    var text = System.Array.Find(events, o => o.isTypeText);
                    var hasText = text != null;
                    var isBonusSet = false;

                    // 出現表示、ステージテキスト取得、
                    foreach (var v in events)
                    {
                        // 出現期間の残り時間
                        if (v.isTypeOpen)
                        {
                            var endAt = v.GetEndAt();
                            // The remaining time is shown only for event stages with less than a
                            // year left.
                            this.SetTime(appUIUtil.ConvTimeRemainingToString(appNetworkUtil.GetElapsedTime(endAt), false), IsDispRestTime(category ,endAt));
                        }

                        if (!isBonusSet)
                        {
                            if (v.isTypeText)
                            {
                                this.SetInfomation(v.GetText());
                                isBonusSet = true;
                            }

                            if (!hasText)
                            {
                                if (v.isTypeExpDouble || v.isTypeGoldDouble || v.isTypeDropTriple || v.isTypeStaminaHalf || v.isTypeDropDouble)
                                {
                                    this.SetInfomation(appMessageParam.GetString(appMessageParam.Category.UI, "Quest", "Event", v.GetEventType().ToString()));
                                    isBonusSet = true;
                                }
                            } 
                        }
                        
                    }
                }

            }

            var vm = m_Root.GetComponent<UIButtonViewMessage>();
            if (vm != null)
            {
                // The stage id is written onto the cell's button message as well.
                vm.values.SetField("stageId", data.GetIdToInt());
            }

            var isBoss = false;

            if( m_Event != null)
            {
                m_Event.Setup(data, mode);
                // The event part reports whether the stage has bosses, which the common part uses
                // to force NORMAL mode when there are none.
                isBoss = m_Event.isBoss;
            }

            if (m_Common != null) m_Common.Setup( data, status, mode, isBoss);
            if (m_Ticket != null)
            {
                m_Ticket.SetCharIds(data.GetCharaIds());
                // The ticket count shown here is what OnQuest reads for the confirmation message.
                m_Ticket.SetTicketNum(appPlayerPrefs.GetTicketNum(data.GetIdToInt()));
            }

            var gTween = m_TweenList.GetGroup(appUiOpenCloseController.OPENED_TWEEN_GROUP_ID);
            if (gTween != null) gTween.Play(true);
        }

        public void SetCategory(appCommonParam.StageCategory category)
        {
            // 背景
            if (m_Common != null)
            {
                // The background sprite is copied onto every button state so hovering or pressing
                // keeps the hard or normal colour.
                this.m_Common.SetupBackground(category);

				// ステージ背景に色をつけたので必須
				if(m_Button != null )
				{
					string spriteName = this.m_Common.bgSpriteName;
					m_Button.normalSprite = spriteName;
					m_Button.hoverSprite = spriteName;
					m_Button.pressedSprite = spriteName;
					m_Button.disabledSprite = spriteName;
				}
			}

            if (m_Normal != null)
            {
                // The normal part shows for NORMAL and HARD, the event part for EVENT and the
                // ticket part for TICKET.
                m_Normal.SetActive(category == appCommonParam.StageCategory.NORMAL || category == appCommonParam.StageCategory.HARD);
            }

            if (m_Event != null)
            {
                m_Event.SetActive(category == appCommonParam.StageCategory.EVENT);
            }

			if( m_Ticket != null)
			{
				m_Ticket.SetActive( (category == appCommonParam.StageCategory.TICKET));
			}

        }

        public void SetStatus(appHomeQuestListView.Status status)
        {
            if (m_Common != null) m_Common.SetStatus(status);
        }

        public void SetTasQuestBadge(appCommonParam.StageType type)
        {
            if (m_TasQuestBadge != null)
            {
                // The badge appears only for the TAS stage type.
                m_TasQuestBadge.SetActive(type == appCommonParam.StageType.TAS);
            }
        }

		public void SetInfomation(string text)
		{
			// The text goes to every part; hidden parts just keep it.
			if (m_Normal != null)
			{
				m_Normal.SetInfomation( text);
			}
            if (m_Event != null)
            {
                m_Event.SetInfomation(text);
            }
			if (m_Ticket != null)
			{
				m_Ticket.SetInformation( text);
			}

		}

        public void SetTime(string text, bool isActive)
        {
            // The ticket part has no time label, so only the normal and event parts get it.
            if (m_Normal != null)
            {
            	m_Normal.SetTime(text, isActive);
            }
        
            if (m_Event != null)
            {
            	m_Event.SetTime(text, isActive);
            }
        }

		public void SetDragTargetView( UIScrollView view)
		{
			if( m_Drag != null) m_Drag.scrollView = view;
		}
		public void SetColliderEnable(bool isEnable)
		{
			if(this.m_Collider != null) this.m_Collider.enabled = isEnable;
		}

        /// <summary>
        /// The event part applies the mode first and reports whether the stage has bosses; the
        /// common part uses that to decide its own tween.
        /// </summary>
        public void SetDispMode(DispMode mode)
        {
            var isBoss = false;
                
            if( m_Event != null)
            {
                this.m_Event.SetDispMode(mode);
                isBoss = m_Event.isBoss;
            }

            if( m_Common != null)
            {
                this.m_Common.SetDispMode(mode, isBoss);
            }
        }

        private bool IsDispRestTime( appCommonParam.StageCategory category, long endAt)
        {
            // Only event stages show a countdown. With endAt − now = 86400 it shows; with 40000000
            // it is hidden, as that exceeds 31536000, the number of seconds in 365 days.
            if (category != appCommonParam.StageCategory.EVENT) return false;
            
            // 表示条件
            var current = appNetworkElement.GetCurrentTime();
            var rest = (endAt - current);
            return rest < (ONE_YEAR_UNIX_TIME);
        }

        private const long ONE_YEAR_UNIX_TIME = 31536000;
    }

    private class UIStageCommon
    {
        /// <summary>
        /// Tween group ids that slide the stage info area in or out for the boss-info mode.
        /// </summary>
        private const int TWEEN_OPEN_STAGE_INFO = 25;
        private const int TWEEN_CLOSE_STAGE_INFO = 26;

        #region create

        private UIStage m_Parent;

		private UILabel m_Name;
		private UISprite m_Attribute;
		private UISprite m_Background;
		private UIStatus m_Status;
		private UISprite m_Rank;
		private GameObject m_NoRank;

        private appHomeQuestListView.UIStage.DispMode m_CurrentMode;

		#endregion

        public UIStageCommon(UIStage parent, GameObject root)
        {
            m_Parent = parent;

            if (root != null)
            {
                m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Name", true);
                m_Attribute = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Attribute", true);
                m_Background = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Bg", true);
                m_Rank = GameObjectUtil.FindChildComponentAll<UISprite>(root, "RankSprite", true);
                m_NoRank = GameObjectUtil.FindChildAll(root, "NoRank", true);

                m_Status = new UIStatus(GameObjectUtil.FindChildAll(root, "Status", true));
            }
        }

        public string bgSpriteName { get { return m_Background != null ? m_Background.spriteName : string.Empty; } }

        /// <summary>
        /// True with two or more attributes, which makes the cell's state machine rotate the icon.
        /// </summary>
        public bool isAttributesPlural { get { return m_Attrs != null ? (m_Attrs.Length >= 2) : false; } }

        public void OnOpen()
        {
            // Advances cyclically: with 3 attributes the index goes 0, 1, 2, 0.
            if (m_Attrs == null || m_Attrs.Length < 2) return;

            m_AttrIdx = m_AttrIdx >= m_Attrs.Length - 1 ? 0 : ++m_AttrIdx;
            if (m_Attribute != null)
            {
                m_Attribute.spriteName = appUIUtil.GetAttributeIconName(m_Attrs[m_AttrIdx]);
            }
        }
        private appCommonParam.AttrType[] m_Attrs;
        private int m_AttrIdx;

        // STAGE名：相性の良い属性アイコン：クリア状況：最速クリアランク：ボス情報：
        public void Setup(appStageParam.Data data, appHomeQuestListView.Status status, appHomeQuestListView.UIStage.DispMode mode, bool isBoss)
        {
            // Fills the common part: name, first attribute icon (hidden when there is none), speed
            // rank, display mode, and a reset of the info tween for the current mode so a reused
            // cell starts in a still pose.
            this.SetName(data.GetName());

            m_Attrs = data.GetAttrs();
            if (m_Attrs != null && m_Attrs.Length > 0)
            {
                this.SetAttribute(m_Attrs[0]);
                if (m_Attribute != null) m_Attribute.gameObject.SetActive(true);
            }
            else
            {
                if (m_Attribute != null) this.m_Attribute.gameObject.SetActive(false);
            }

            // The attribute rotation restarts from the first entry.
            m_AttrIdx = 0;

            // New stages show neither rank nor the no-rank marker.
            this.SetRank( data, status == appHomeQuestListView.Status.NEW);

            this.SetDispMode(mode, isBoss);

            if (m_Parent != null)
            {
                // Resets the group matching the current mode to its starting pose.
                var t = (m_CurrentMode == UIStage.DispMode.NORMAL) ? TWEEN_CLOSE_STAGE_INFO : TWEEN_OPEN_STAGE_INFO;
                var g = m_Parent.tweenList.GetGroup(t);

                // 初期状態にリセットする
                if (g != null) g.Reset();
            }

        }

        private void SetName(string name)
        {
            if (m_Name != null) m_Name.text = name;
        }

        private void SetAttribute(appCommonParam.AttrType attr)
        {
            if (m_Attribute != null) m_Attribute.spriteName = appUIUtil.GetAttributeIconName(attr);
        }

        public void SetupBackground(appCommonParam.StageCategory category)
        {
            // ハードならば色変えする
            if (m_Background != null)
            {
                // HARD uses the "_r" variant of the background sprite.
                var name = category == appCommonParam.StageCategory.HARD ? "bg_deco03_r" : "bg_deco03";
                m_Background.spriteName = name;
            }
        }
        private void SetRank(appStageParam.Data data, bool isNew)
        {
            // 新規ならランク・ノーランクとも表示しない
            if( isNew)
            {
                // For a new stage both rank objects are hidden and nothing more is computed.
                if (m_Rank != null) m_Rank.gameObject.SetActive(false);
                if (m_NoRank != null) m_NoRank.SetActive(false);

                return;
            }

            // 以下既読の場合
            if( data == null)
            {
                if (m_Rank != null) m_Rank.gameObject.SetActive(false);
                if (m_NoRank != null) m_NoRank.SetActive(true);

                return;
            }

            // StageのQuest数が０でもランクなし
            var quests = data.GetQuests();
            if (quests == null || quests.Length <= 0)
            {
                if (m_Rank != null) m_Rank.gameObject.SetActive(false);
                if (m_NoRank != null) m_NoRank.SetActive(true);

                return;
            }

            var stageId = data.GetIdToLong();
            // Starts at S and keeps the smallest enum value of the per-quest ranks. An uncleared
            // bonus quest makes the whole result NONE and stops the loop.
            var result = appCommonParam.SpeedClearRank.S;
            
            // 各クエストの速度ランクのうち最低のものを取得する
            for( int i=0; i<quests.Length; i++)
            {
                if (quests[i].IsBonus())
                {
                    // ボーナスクエストは未クリアならランクなし
                    var a = appEventParam.IsQuestClear(quests[i].GetIdToLong());
                    if (a == false)
                    {
                        result = appCommonParam.SpeedClearRank.NONE;
                        break;
                    }

                    continue;
                }

                var questId = quests[i].GetIdToLong();
                // Each non-bonus quest's clear time is turned into a speed rank.
                var time = appEventParam.GetClearTime(stageId, questId, false);

                var current = appUIUtil.GetSpeedClearRank(quests[i], time);

                if (current < result) result = current;
            }

            if (m_Rank != null){
				m_Rank.spriteName = appUIUtil.GetSpeedClearRankSpriteNameInHome(result);
				// The rank sprite shows unless the result is NONE, and the no-rank marker shows
				// exactly then.
				m_Rank.gameObject.SetActive(result != appCommonParam.SpeedClearRank.NONE);
            }
            if (m_NoRank != null) m_NoRank.SetActive(result == appCommonParam.SpeedClearRank.NONE);

        }

        public void SetStatus(appHomeQuestListView.Status status)
        {
            if (m_Status != null) m_Status.Setup(status);
        }
        public void SetDispMode(appHomeQuestListView.UIStage.DispMode mode, bool isBoss)
        {
            // Stages without bosses always use NORMAL, whatever the requested mode.
            if (!isBoss) mode = appHomeQuestListView.UIStage.DispMode.NORMAL;

            // Tweens play only when the mode changes: the other group is stopped first and the new
            // one plays if it is not already running.
            if (m_Parent != null && m_CurrentMode != mode)
            {
                var open_tween = (mode == appHomeQuestListView.UIStage.DispMode.NORMAL) ? TWEEN_OPEN_STAGE_INFO : TWEEN_CLOSE_STAGE_INFO;
                var close_tween = (mode == appHomeQuestListView.UIStage.DispMode.BOSS_INFO) ? TWEEN_OPEN_STAGE_INFO : TWEEN_CLOSE_STAGE_INFO;

                // 前のTweenを強制終了しておく
                var g = m_Parent.tweenList.GetGroup(close_tween);
                if (g != null) g.Stop();

                g = m_Parent.tweenList.GetGroup(open_tween);
                if (g != null && g.IsDisable()) g.Play(true);
            }

            // Stored even when unchanged, so the next call compares against the latest mode.
            m_CurrentMode = mode;

        }

    }

    private class UIStageNormal
    {
        private GameObject m_Root;

        private UILabel m_Info;
        private GameObject m_InfoBg;
        private UILabel m_Time;

        /// <summary>
        /// Starts with empty, hidden information and time labels.
        /// </summary>
        public UIStageNormal(UIStage parent, GameObject root)
        {
            m_Root = root;

            if (root != null)
            {
                m_Info = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Information", true);
                m_InfoBg = GameObjectUtil.FindChildAll(root, "LabelBG", true);
                m_Time = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Time", true);

                this.SetInfomation(string.Empty);
                this.SetTime(string.Empty, false);
            }
        }

        public void SetActive(bool active)
        {
            if (m_Root != null) m_Root.SetActive(active);
        }
        public void SetInfomation(string msg)
        {
            // 情報ラベルに値を入れる
            if (m_Info != null)
            {
                // An empty message hides both the label and its background.
                m_Info.gameObject.SetActive(!string.IsNullOrEmpty(msg));

                m_Info.text = msg;
            }

            // 背景の表示もOnOffさせる
            if (m_InfoBg != null) m_InfoBg.SetActive( !string.IsNullOrEmpty(msg));
        }
        public void SetTime(string msg, bool isActive)
        {
            if (m_Time != null)
            {
                m_Time.text = msg;
                // The time label's visibility follows isActive, not the text.
                m_Time.gameObject.SetActive( isActive);
            }
        }
    }

    private class UIStageEvent
    {
        /// <summary>
        /// Tween group ids for the boss info area, used in the direction opposite to the common
        /// part's ids.
        /// </summary>
        private const float CHANGE_INTERVAL = 1.5f;
        const int TWEEN_ICON_OPEN = 20;
        const int TWEEN_ICON_CLOSE = 21;

        const int TWEEN_OPEN_BOSS_INFO = 26;
        const int TWEEN_CLOSE_BOSS_INFO = 25;

        private UIStage m_Parent;
        private GameObject m_Root;

        private appUICharaDataIcon m_Icon;

        private UILabel m_Name;
        private UILabel m_Rarity;
        private UILabel m_Infomation;
        private UILabel m_Time;
		private UIButton m_BtnChara;

        private UILabel m_BossName;
        private UILabel m_BossSpecies;

		/// <summary>
		/// The display mode currently shown by this part; SetDispMode plays tweens only when it
		/// changes.
		/// </summary>
		private appHomeQuestListView.UIStage.DispMode m_CurrentMode;

		private long[] m_CharIds = new long[0];
        private int m_CurrentCharIndex = 0;

		private long[] m_BossIds = new long[0];
        private int m_CurrentBossIndex = 0;

        public bool isCharasPlural { get { return m_CharIds != null ? (m_CharIds.Length >= 2) : false; } }
        public bool isBossPlural { get { return m_BossIds != null ? (m_BossIds.Length >= 2) : false; } }
		/// <summary>
		/// A stage counts as having a boss when it has at least one boss id.
		/// </summary>
		public bool isBoss { get { return m_BossIds != null ? (m_BossIds.Length > 0) : false; } }

        public void Update()
		{
			// The character icon needs ticking while it loads.
			if( m_Icon != null) m_Icon.Update();
		}

		public void Release()
		{
			if( m_Icon != null)
			{
				m_Icon.Release();
				m_Icon = null;
			}
		}

        public void OnOpen()
        {
            // Advances the character cyclically and, only when a character list exists, the boss
            // too: with 2 bosses the index goes 0, 1, 0.
            if (m_CharIds == null || m_CharIds.Length <= 0) return;

            m_CurrentCharIndex = m_CurrentCharIndex >= m_CharIds.Length - 1 ? 0 : ++m_CurrentCharIndex;
            this.SetCharId(m_CharIds[m_CurrentCharIndex]);

            if (m_BossIds == null || m_BossIds.Length <= 0) return;

            m_CurrentBossIndex = m_CurrentBossIndex >= m_BossIds.Length - 1 ? 0 : ++m_CurrentBossIndex;
            this.SetBossId(m_BossIds[m_CurrentBossIndex]);
        }

        public void SetActive(bool active)
        {
            if (m_Root != null) m_Root.SetActive(active);
        }

        /// <summary>
        /// With a null root every field stays unset, and each method checks its field before use.
        /// </summary>
        public UIStageEvent(UIStage parent, GameObject root)
        {
            if( root == null) return;

            m_Root = root;
            m_Parent = parent;

            var icon = new appUICharaDataIcon(
                GameObjectUtil.FindChildAll(root, "CharaButton", true),
                appUICharaDataIcon.IconType.LIST);
            if (icon != null)
            {
            	var chara = icon.charaIcon;
            	if(chara!=null) {
					// Names the child objects the icon uses for its layers; the empty string is
					// passed as the last argument.
					chara.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "Flash", "Frame", "RainbowBG", string.Empty);
				}
			}
     		m_Icon = icon;

            m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "CharaName", true);
            m_Rarity = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Rarity", true);
            m_Infomation = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Information", true);
			m_Time = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Time", true);
			m_BtnChara = GameObjectUtil.FindChildComponentAll<UIButton>(root, "CharaButton", true);


			var bossRoot = GameObjectUtil.FindChildAll( root, "BossInfoObj", true);
			if( bossRoot != null)
			{
				this.m_BossName = GameObjectUtil.FindChildComponentAll<UILabel>(bossRoot, "BossNameLabel", true);
				this.m_BossSpecies = GameObjectUtil.FindChildComponentAll<UILabel>(bossRoot, "BossTribeLabel", true);
			}

			SetInfomation(string.Empty);

			// 予約情報は今使いどころがないので、隠しておく
			var reserve = GameObjectUtil.FindChildAll(root, "ReserveObj", true);
			// The "ReserveObj" child is hidden.
			if( reserve != null) reserve.SetActive(false);
		}

        /// <summary>
        /// Fills the event part with the stage's characters and bosses, applies the mode, and
        /// resets the boss tween for that mode so a reused cell starts still.
        /// </summary>
        public void Setup(appStageParam.Data data, appHomeQuestListView.UIStage.DispMode mode)
        {
            if (data == null) return;

            this.SetCharIds(data.GetCharaIds());
            this.SetBossIds(data.GetBossIds());

            this.SetDispMode(mode);

            if (m_Parent != null)
            {
                var t = (m_CurrentMode == appHomeQuestListView.UIStage.DispMode.BOSS_INFO) ? TWEEN_CLOSE_BOSS_INFO : TWEEN_OPEN_BOSS_INFO;
                var g = m_Parent.tweenList.GetGroup(t);

                // 初期状態にリセットする
                if (g != null) g.Reset();
            }
        }

		#region CHARACTER SETUP
		private void SetCharIds( long[] ids)
        {
            m_CharIds = ids;

            // The first id is shown, or 0 when the list is empty; the index restarts at 0.
            var id = ids != null && ids.Length > 0 ? ids[0] : 0;
            this.SetCharId(id);

            m_CurrentCharIndex = 0;
        }
        private void SetCharId(long id)
        {
            if (m_Icon != null)
            {
                // Unknown character data hides the icon and clears name and rarity.
                var d = appCharaParam.GetData(id);
                if (d != null)
                {
                    m_Icon.Activate();

                    m_Icon.SetCharaParamId(d.GetIdToInt(), true);

                    this.SetName(d);
                    this.SetRarity(d);
                }
                else
                {
                    m_Icon.Deactivate();

                    this.SetName(null);
                    this.SetRarity(null);
                }
            }
        }
		#endregion

		#region BOSS SETUP

		private void SetBossIds(long[] ids)
        {
            m_BossIds = ids;

            var id = ids != null && ids.Length > 0 ? ids[0] : 0;
            this.SetBossId(id);

            m_CurrentBossIndex = 0;
        }

        private void SetBossId(long id)
        {
            var name = string.Empty;
			var species = string.Empty;

			// Unknown boss data leaves both labels empty, coloured with the entry for
			// AttrType.NONE.
			var data = appBossParam.GetData( id);

			var attr = appCommonParam.AttrType.NONE;

			if( data != null)
			{
				name = data.GetName();

				var val = data.GetSpeciesType();
				species = appMessageParam.GetString( appMessageParam.Category.UI, "Unit", "Species", val.ToString());

				attr = data.GetAttrType();
			}
				
			// Labels take the colour of the boss's attribute from ATTRIBUTE_COLOR_TABLE.
			var color = appUIUtil.ATTRIBUTE_COLOR_TABLE[(int)attr];

			appUIUtil.SetLabelText( m_BossName, name, color);
			appUIUtil.SetLabelText( m_BossSpecies, species, color);

		}

		#endregion

		public void SetDispMode(appHomeQuestListView.UIStage.DispMode mode)
        {
            // Same rule as the common part: without bosses the mode falls back to NORMAL.
            if (!isBoss) mode = appHomeQuestListView.UIStage.DispMode.NORMAL;

            if (m_Parent != null && m_CurrentMode != mode)
            {
                var open_tween = (mode == appHomeQuestListView.UIStage.DispMode.BOSS_INFO)? TWEEN_OPEN_BOSS_INFO : TWEEN_CLOSE_BOSS_INFO;
                var close_tween = (mode == appHomeQuestListView.UIStage.DispMode.NORMAL) ? TWEEN_OPEN_BOSS_INFO : TWEEN_CLOSE_BOSS_INFO;

                // 前のTweenを強制終了しておく
                var g = m_Parent.tweenList.GetGroup(close_tween);
                if (g != null) g.Stop();

                g = m_Parent.tweenList.GetGroup(open_tween);
                if (g != null && g.IsDisable()) g.Play(true);
            }

            m_CurrentMode = mode;
        }

        /// <summary>
        /// The name is coloured by the character's attribute; null data clears it.
        /// </summary>
        public void SetName(appCharaParam.Data data)
        {
            if (data == null)
            {
                appUIUtil.SetLabelText(m_Name, string.Empty);
                return;
            }

            appCommonParam.AttrType attr = data.GetAttrType();
            UnityEngine.Color color = appUIUtil.ATTRIBUTE_COLOR_TABLE[(int)attr];
            appUIUtil.SetLabelText(m_Name, data.GetName(), color);
        }
        public void SetRarity(appCharaParam.Data data)
        {
            if (data == null)
            {
                appUIUtil.SetLabelText(m_Rarity, string.Empty);
                return;
            }

            // Rarity 5 is shown as "★5"; zero or less shows nothing.
            var rarity = data.GetRarity();
            if (rarity <= 0)
            {
                appUIUtil.SetLabelText(m_Rarity, string.Empty);
                return;
            }

            var text = "★" + rarity.ToString();
            var attr = data.GetAttrType();
            appUIUtil.SetLabelText(m_Rarity, text, appUIUtil.ATTRIBUTE_COLOR_TABLE[(int)attr]);
        }
        public void SetInfomation( string text)
        {
			if( m_Infomation != null)
			{
				// Empty text hides the label.
				m_Infomation.gameObject.SetActive(!string.IsNullOrEmpty(text));
				m_Infomation.text = text;
			}
		}

		public void SetTime( string msg, bool isActive)
		{
			if( m_Time != null)
			{
				m_Time.gameObject.SetActive( isActive);
				m_Time.text = msg;
			}
		}

		public void SetCharButtonEnable( bool enable)
		{
			// Turned on and off by OpenStage and CloseStage.
			if( m_BtnChara != null) m_BtnChara.isEnabled = enable;
		}

		public bool IsIconSetuped()
		{
			// オブジェクトの読み込み待ち	
			if( m_Icon == null) return true;
			var chara = m_Icon.charaIcon;
			if( chara != null)
			{
				if( chara.IsDataEmpty == true) return true;
			}

			return m_Icon.isIconSetuped;
		}

    }

	/// <summary>
	/// Ticket part of a cell: a character icon that cycles every 1.5 seconds through its own state
	/// machine and open/close controller, an information label, and the owned ticket count.
	/// </summary>
	private class UIStageTicket
    {
        private const float CHANGE_INTERVAL = 1.5f;
        private const int TWEEN_ICON_OPEN = 20;
        private const int TWEEN_ICON_CLOSE = 21;


        private GameObject m_Root;

        private appUICharaListIcon m_Icon;

        private UILabel m_Information;
        private UILabel m_TicketNum;
		private UIButton m_BtnChara;

		private int m_TicketNumValue;

        private sysStateMachine m_State;
        private long[] m_CharIds = new long[0];

        /// <summary>
        /// Index of the character shown; StateCharIconOpen_Begin advances it before each open.
        /// </summary>
        private int m_CurrentIndex;
        /// <summary>
        /// Time spent in main, counted from sysTimerManager.DeltaTime and reset on each open.
        /// </summary>
        private float m_ElapsedTime;

        private appUiOpenCloseController m_OpenClose;

        public UIStageTicket(UIStage parent, GameObject root)
        {
            m_Root = root;

            if (root != null)
            {
                var icon = new appUICharaListIcon(GameObjectUtil.FindChildAll(root, "CharaButton", true));
                if(icon != null) icon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "Flash", "Frame", "RainbowBG", string.Empty );
                m_Icon = icon;

                m_Information = GameObjectUtil.FindChildComponentAll<UILabel>( root, "Information", true);
                m_TicketNum = GameObjectUtil.FindChildComponentAll<UILabel>( root, "PossessValue", true);

                m_OpenClose = new appUiOpenCloseController();
                if (m_OpenClose != null)
                {
                    m_OpenClose.Initialize(root, true);
                }


                var state = new sysStateMachine();
                if (state != null)
                {
                    state.AddState((int)queueType.DEFAULT, "main", null, this.StateMain_Main, null);
                    state.AddState((int)queueType.DEFAULT, "open", this.StateCharIconOpen_Begin, this.StateCharIconOpen_Main, null);
                    state.AddState((int)queueType.DEFAULT, "close",this.StateCharIconClose_Begin, this.StateCharIconClose_Main, null);

                    state.Reset("main");
                }

                m_State = state;
            }


		}

        public int TicketNumValue
        {
            get
            {
                return m_TicketNumValue;
            }
        }

        /// <summary>
        /// Ticks the rotation machine and the icon.
        /// </summary>
        public void Update()
        {
            if(m_State != null)m_State.Update();
            if(m_Icon != null)m_Icon.Update();
        }

        public void StateMain_Main( sysStateMachine state)
        {
            // Rotation only runs with two or more characters.
            if( m_CharIds == null || m_CharIds.Length < 2) return;

            m_ElapsedTime += sysTimerManager.DeltaTime;
            if (m_ElapsedTime >= CHANGE_INTERVAL)
            {
                state.RequestState("close");
            }
        }

        public void StateCharIconOpen_Begin(sysStateMachine state)
        {
            m_ElapsedTime = 0.0f;


            // Advances cyclically: with 3 ids the index goes 0, 1, 2, 0.
            m_CurrentIndex = m_CurrentIndex >= m_CharIds.Length - 1 ? 0 : ++m_CurrentIndex;

            var param = appCharaParam.GetData(m_CharIds[m_CurrentIndex]);
            if (param != null && m_Icon != null)
            {
                m_Icon.SetCharaParamId(param, true);
            }

            // The open tween plays and the main step of open waits for IsOpened.
            m_OpenClose.Open(TWEEN_ICON_OPEN);
        }
        public void StateCharIconOpen_Main(sysStateMachine state)
        {
            if (m_OpenClose.IsOpened)
            {
                state.RequestState("main");
            }
        }
        public void StateCharIconClose_Begin(sysStateMachine state)
        {
            // After closing, open runs again, showing the next character.
            m_OpenClose.Close(TWEEN_ICON_CLOSE);
        }

        public void StateCharIconClose_Main(sysStateMachine state)
        {
            if (m_OpenClose.IsClosed)
            {
                state.RequestState("open");
            }
        }
        public void SetActive(bool active)
        {
            if (m_Root != null) m_Root.SetActive(active);
        }

        public void SetCharId(long id)
        {
            if (m_Icon != null)
            {
                var d = appCharaParam.GetData(id);
                if (d != null)
                {
                    m_Icon.SetCharaParamId(d, true);
                }
                else
                {
                    // An id without data disables the icon.
                    m_Icon.Disactivate();
                }
            }
        }

        public void SetCharIds(long[] ids)
        {
            // Only the first character is shown here; the rotation index is not changed.
            m_CharIds = ids;

            var id = ids != null && ids.Length > 0 ? ids[0] : 0;
            this.SetCharId(id);
        }

		public void SetInformation( string text)
		{
			if( m_Information != null)
			{
				m_Information.gameObject.SetActive(!string.IsNullOrEmpty(text));
				m_Information.text = text;
			}
		}

		/// <summary>
		/// The number is kept as a value so OnQuest can put it in the confirmation message.
		/// </summary>
		public void SetTicketNum( int num)
		{
			if( m_TicketNum != null)
			{
				m_TicketNum.text = num.ToString();
			}
			
			this.m_TicketNumValue = num;
		}

		public void SetCharaButtonEnable( bool isEnable)
		{
			if( this.m_BtnChara != null) this.m_BtnChara.isEnabled = isEnable;
		}

		public bool IsIconSetuped()
		{
			// オブジェクトの読み込み待ち	
			if( m_Icon == null) return true;
			
			// An icon without data, or a missing icon, counts as ready.
			if (m_Icon.IsDataEmpty) return true;

			return m_Icon.isSetuped;
		}
    }

    /// <summary>
    /// The quest sub-window shared by all stages. When a stage opens it is re-parented under that
    /// cell and filled with quest rows; when it closes it follows its previous parent's position
    /// during the close tween and then returns to its default parent.
    /// </summary>
    private class UIQuestWindow
    {
        const int TWEEN_OPEN = 10;
        const int TWEEN_CLOSE = 11;

        private UnityEngine.Transform m_RootTrans;
        private UIPanel m_Panel;

        private GameObject m_Origin;
        private System.Collections.Generic.List<appHomeQuestListView.UIQuest> m_Quests = new System.Collections.Generic.List<appHomeQuestListView.UIQuest>();

        private UnityEngine.Transform m_DefaultParent = null;
        /// <summary>
        /// Parent the panel had before the last ConnectParent, which the window follows while
        /// closing.
        /// </summary>
        private UnityEngine.Transform m_PrevParent = null;
        /// <summary>
        /// True once the window has returned to its default parent after a close; Close sets it
        /// back to false.
        /// </summary>
        private bool m_IsCloseEnd;

        private appUiOpenCloseController m_OpenClose;

        /// <summary>
        /// The panel starts with alpha 0 and the quest button template hidden; Setup shows the
        /// panel.
        /// </summary>
        public UIQuestWindow(GameObject root)
        {
            m_RootTrans = root.transform;
            m_Panel = root.GetComponent<UIPanel>();
            m_Origin = GameObjectUtil.FindChildAll(root, "Btn_Quest", true);

            m_DefaultParent = root.transform.parent;

            m_OpenClose = new appUiOpenCloseController();

            if (m_Panel != null)
            {
                m_Panel.alpha = 0.0f;
            }
            if (m_OpenClose != null)
            {
                m_OpenClose.Initialize(root, true);
            }
            if (m_Origin != null) {
                m_Origin.SetActive(false);
            }
        }

        public appHomeQuestListView.UIQuest[] Quests
        {
            get
            {
                return m_Quests.ToArray();
            }
        }

        public void Update()
        {
            if (!m_IsCloseEnd)
            {
                // While closing, the window follows its previous parent's position, so it moves
                // with the stage cell it came from.
                if (m_OpenClose.IsClosing && m_RootTrans != null && m_PrevParent != null)
                {
                    // 閉じている間は元の親の位置に合わせる
                    m_RootTrans.localPosition = m_PrevParent.localPosition;
                }

                // Once closed it goes back under its default parent and stops checking.
                if (m_OpenClose.IsClosed == true)
                {
                    ConnectParent(m_DefaultParent, false);

                    m_IsCloseEnd = true;
                }
            }
        }

        /// <summary>
        /// Reuses existing quest rows and creates rows only past the current count, then
        /// deactivates the leftover rows. With 3 rows and 5 valid quests, 3 are refreshed and 2
        /// created as "Btn_Quest04" and "Btn_Quest05"; only those 2 are returned, so the caller
        /// binds events just once per row.
        /// </summary>
        public GameObject[] Setup(appStageParam.Data data, appCommonParam.StageCategory category, GameObject parent)
        {
            var objs = new System.Collections.Generic.List<GameObject>();

			// パネルを見せる
			if( m_Panel != null)
			{
				// The panel becomes visible on first use.
				m_Panel.alpha = 1.0f;
			}

			var valids = appHomeQuestListView.GetValidQuestData(data, category);

			int i;
			for( i=0; valids != null && i<valids.Length; i++)
			{
				// 該当IDが存在していれば上書き
				if( i < m_Quests.Count)
				{
					m_Quests[ i].Refresh( category, valids[i]);
				}
				else
				{
					var obj = this.CreateClone( m_Origin);
					if( obj != null)
					{
						// The row number is its list position plus one, the number OnStage parses
						// back into a quest index.
						obj.name = "Btn_Quest" + ((m_Quests.Count) + 1).ToString("00");
						obj.transform.parent = m_Origin.transform.parent;
						obj.transform.localPosition = Vector3.down * (m_Quests.Count + 1);
						obj.transform.localScale = Vector3.one;
						obj.transform.localRotation = Quaternion.identity;

						m_Quests.Add( new appHomeQuestListView.UIQuest( obj, category, valids[ i]));
						objs.Add( obj);
					}
				}
			}

			for( ; i<m_Quests.Count; i++)
			{
				m_Quests[ i].Deactivate();
			}

			// The window moves under the opened stage cell at local origin before the open tween
			// plays.
			this.ConnectParent( parent.transform, true);

            if (m_OpenClose != null)
            {
                m_OpenClose.Open(TWEEN_OPEN);
            }

			return objs.ToArray();
		}

        private GameObject CreateClone( GameObject origin)
		{
			if( origin == null) return null;

			return GameObject.Instantiate( origin) as GameObject;
		}

		public void Close()
		{
            if(m_OpenClose != null)m_OpenClose.Close(TWEEN_CLOSE);
            // Lets Update watch for the end of the close tween and re-parent the window.
            m_IsCloseEnd = false;
		}

		public void ConnectParent( Transform parent, bool isReset)
		{
			if( m_Panel != null)
			{
				var trans = m_Panel.transform;

				// Records the current parent before moving, so the window can follow it while
				// closing.
				m_PrevParent = trans.parent;

				trans.parent = parent;
				
				if( isReset)
				{
					trans.localPosition = Vector3.zero;
					trans.localScale = Vector3.one;
					trans.localRotation = Quaternion.identity;
				}
			}
		}

		public bool IsAnim()
		{
			// Animating means opening or closing.
			return this.IsOpening() || this.IsClosing() == true;
		}

		public bool IsOpen()
		{
			return m_OpenClose != null ? m_OpenClose.IsOpen : false;
		}
		public bool IsOpening()
		{
			return m_OpenClose != null ? m_OpenClose.IsOpening : false;
		}
		public bool IsOpened()
		{
			return m_OpenClose != null ? m_OpenClose.IsOpened : false;
		}
		public bool IsClose()
		{
			return m_OpenClose != null ? m_OpenClose.IsClose : false;
		}
		public bool IsClosing()
		{
			return m_OpenClose != null ? m_OpenClose.IsClosing : false;
		}
		public bool IsClosed()
		{
			return m_OpenClose != null ? m_OpenClose.IsClosed : false;
		}
    }

    private class UIQuest
    {
        private GameObject m_Root;
        private UIButton m_Button;
        private UISprite m_Background;

        private UILabel m_Name;
        /// <summary>
        /// One slot per status before NONE, so NEW and CLEAR each have an object and NONE shows
        /// neither.
        /// </summary>
        private GameObject[] m_Status = new GameObject[ (int)appHomeQuestListView.Status.NONE];
        private UILabel m_Stamina;

        private UISprite m_Rank;
        private GameObject m_NoRank;

        private UILabel m_QuestInfo;

        private GameObject m_TimeRoot;
        private UILabel m_TimeValue;

        private appHomeQuestListView.Status m_StatusType = appHomeQuestListView.Status.NONE;

        /// <summary>
        /// Finds the row's widgets, fills it from the quest data and shows it.
        /// </summary>
        public UIQuest(GameObject root, appCommonParam.StageCategory category, appStageParam.QuestData data)
        {
            m_Root = root;
            m_Button = root.GetComponent<UIButton>();
            m_Background = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Bg", true);

            m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Name", true);
            m_Status[(int)appHomeQuestListView.Status.NEW] = GameObjectUtil.FindChildAll(root, "New", true);
            m_Status[(int)appHomeQuestListView.Status.CLEAR] = GameObjectUtil.FindChildAll(root, "Clear", true);

            var obj = GameObjectUtil.FindChildAll(root, "Stamina", true);
            if (obj != null)
            {
                m_Stamina = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Value", true);
            }

            obj = GameObjectUtil.FindChildAll(root, "RecordTime", true);
            if (obj != null)
            {
                m_TimeRoot = obj;
                m_TimeValue = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "SecondLabel", true);
            }

            obj = GameObjectUtil.FindChildAll(root, "RankObj", true);
            if (obj != null)
            {
                m_Rank = GameObjectUtil.FindChildComponentAll<UISprite>(obj, "RankSprite", true);
                m_NoRank = GameObjectUtil.FindChildAll(obj, "NoRank", true);
            }

            m_QuestInfo = GameObjectUtil.FindChildComponentAll<UILabel>(root, "InfoQuestLabel", true);

            this.Refresh(category, data);

            this.Activate();
        }

        public appHomeQuestListView.Status Status
        {
            get
            {
                return m_StatusType;
            }
        }

        public void Activate()
        {
            if (m_Root != null) m_Root.SetActive(true);
        }
        public void Deactivate()
        {
            if (m_Root != null) m_Root.SetActive(false);
        }

        /// <summary>
        /// Fills a row from quest data. The clear time starts at 999.99 when no records exist;
        /// IsNotClear decides whether the time counts as a record, which controls both the time and
        /// rank displays.
        /// </summary>
        public void Refresh( appCommonParam.StageCategory category, appStageParam.QuestData data)
        {
            appHomeQuestListView.Status status = appHomeQuestListView.GetQuestState(data);

            this.SetName(data.GetName());
            this.SetStatus(status);
            this.SetStamina(appEventParam.GetStamina(data));

            var isClear = true;
            var time = (float)(999.99);

            var times = appEventParam.GetClearTimes( data.GetStageId());
            if (times != null)
            {
                time = times.GetClearTimeSingle(data.GetIdToLong());
            }

            // 記録が無ければ未クリア扱い
            if (appEventParam.ClearInfo.RecordTimes.IsNotClear(time))
            {
                isClear = false;
            }

            this.SetClearTime(isClear, time);
            this.SetClearRank(data, status, isClear, time);
            this.SetStageInfo(data);

            SetupBackground(category);

            this.Activate();
        }

        private void SetName(string value)
        {
            if (m_Name != null) m_Name.text = value;
        }
        private void SetStatus( appHomeQuestListView.Status status)
        {
            // Shows only the object whose index equals the status.
            for (int i = 0; i < (int)appHomeQuestListView.Status.NONE; i++)
            {
                m_Status[i].SetActive((int)status == i);
            }

            m_StatusType = status;
        }
        private void SetStamina(int value)
        {
            if (m_Stamina != null) m_Stamina.text = value.ToString();
        }

        private void SetClearTime(bool isRecord, float time)
        {
            bool flag = isRecord;
            // The time shows only for a record below 999.99.
            flag &= (time < 999.99f);

            if (m_TimeRoot != null) m_TimeRoot.SetActive(flag);
            if (m_TimeValue != null) m_TimeValue.text = appUIUtil.ConvDateStringTime(time);
        }

        private void SetClearRank(appStageParam.QuestData data, 
            appHomeQuestListView.Status status, 
            bool isRecord,
            float time)
        {
            if (m_Rank != null)
            {
                // The rank sprite shows only when a clear time was recorded.
                m_Rank.gameObject.SetActive(isRecord);

                var rank = appUIUtil.GetSpeedClearRank( data, time);
                m_Rank.spriteName = appUIUtil.GetSpeedClearRankSpriteNameInHome(rank);

            }
            if (m_NoRank != null)
            {
                // The no-rank marker shows for a quest without a record that is not NEW.
                m_NoRank.SetActive(!isRecord && status != appHomeQuestListView.Status.NEW);
            }
        }

        private void SetStageInfo(appStageParam.QuestData quest) {
            // ADVENT_5以外なら非表示
            var data = quest.GetStageData();

            // The difficulty label appears only for the ADVENT_5 stage type, with its text looked
            // up by the quest's difficulty name.
            if (data == null || data.GetType() != appCommonParam.StageType.ADVENT_5)
            {
                if (m_QuestInfo != null) m_QuestInfo.gameObject.SetActive(false);
                return;
            }

            if (m_QuestInfo != null)
            {
                m_QuestInfo.gameObject.SetActive(true);
            }
            var difficultstring = quest.GetQuestDifficult().ToString();
            var windowString = appMessageParam.GetString(appMessageParam.Category.UI, "Quest", "Event", difficultstring);

            appUIUtil.SetLabelText(m_QuestInfo, windowString);

        }
        private void SetupBackground(appCommonParam.StageCategory category)
        {
            // ハードならば色変え
            if (m_Background != null)
            {
                // HARD uses the "_r" variant, and every button state gets the same sprite so
                // pressing keeps the colour.
                var name = category == appCommonParam.StageCategory.HARD ? "bg_deco04_r" : "bg_deco04";
                m_Background.spriteName = name;


                // ボタンも同じスプライトにする
                if(m_Button != null)
                {
                    m_Button.normalSprite = name;
                    m_Button.hoverSprite = name;
                    m_Button.pressedSprite = name;
                    m_Button.disabledSprite = name;
                }

            }
        }
    }

    /// <summary>
    /// Holds a root object that Activate and Deactivate show or hide.
    /// </summary>
    private class UICharaInfo
    {
        private GameObject m_Root;

        public UICharaInfo(GameObject root)
        {
            if( root == null)return;

            m_Root = root;
        }

        public void Activate()
        {
            if (m_Root != null) m_Root.SetActive(true);
        }
        public void Deactivate()
        {
            if (m_Root != null) m_Root.SetActive(false);
        }
    }

    private class UIStatus
    {
        private GameObject m_New;
        private GameObject m_Clear;

        /// <summary>
        /// Both status objects are hidden at creation through Setup(NONE).
        /// </summary>
        public UIStatus(GameObject root)
        {
            if (root != null)
            {
                m_New = GameObjectUtil.FindChildAll(root, "New", true);
                m_Clear = GameObjectUtil.FindChildAll(root, "Clear", true);
            }

            this.Setup( appHomeQuestListView.Status.NONE);
        }

        public void Setup(appHomeQuestListView.Status status)
        {
            // NEW shows the new marker, CLEAR the clear marker, NONE neither.
            if (m_New != null) m_New.SetActive(status == appHomeQuestListView.Status.NEW);
            if (m_Clear != null) m_Clear.SetActive(status == appHomeQuestListView.Status.CLEAR);
        }
    }

    /// <summary>
    /// Weather forecast area with an overview and a detail view, one child object per weather
    /// report id, and name and message labels.
    /// </summary>
    private class UIWeather
    {
        public enum Type
        {
            INFOMATION,
            DETAIL,

            MAX,
        }

        /// <summary>
        /// Number of weather report slots; slot i is looked up by the name of WeatherReportId value
        /// i.
        /// </summary>
        private const int WEATHER_REPORT_NUM = 19;

        private GameObject[] m_Roots = new GameObject[(int)Type.MAX];

        private GameObject[] m_Weathers = new GameObject[WEATHER_REPORT_NUM];

        private UILabel m_Name;
        private UILabel m_Message;

        public UIWeather(GameObject root)
        {
            m_Roots[(int)Type.INFOMATION] = GameObjectUtil.FindChildAll(root, "Information", true);
            m_Roots[(int)Type.DETAIL] = GameObjectUtil.FindChildAll(root, "Detail", true);

            var weather = GameObjectUtil.FindChildAll(root, "Weathers", true);
            if (weather != null)
            {
                for (int i = 0; i < m_Weathers.Length; i++ )
                {
                    // Each slot is found under "Weathers" by the enum member's name; a missing
                    // child leaves the slot null.
                    m_Weathers[i] = GameObjectUtil.FindChildAll(weather, ((appCommonParam.WeatherReportId)i).ToString(), true);
                }
            }

			m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Name", true);
			m_Message = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Message", true);

			// Starts in the overview view.
			this.SetType(Type.INFOMATION);
        }

        public void SetType( Type type)
        {
            // Shows only the view whose index equals the type.
            for (int i = 0; m_Roots != null && i < m_Roots.Length; i++ )
            {
                if (m_Roots[i] != null) { m_Roots[i].SetActive((i == (int)type)); }
            }
        }

        public void SetWeather(appCommonParam.WeatherReportId type)
        {
            // 名前と説明
            var mset = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Quest");
            if (mset != null) {
                var text = mset.GetString("WeatherTitle", type.ToString());
                appUIUtil.SetLabelText(m_Name, text);

                text = mset.GetString("WeatherMessage", type.ToString());
                appUIUtil.SetLabelText(m_Message, text);
            }

            // GameObjectの表示
            for (int i = 0; i < m_Weathers.Length; i++ )
            {
                if (m_Weathers[i] != null) m_Weathers[i].SetActive((int)type == i);
            }
        }
    }
    #endregion

    /// <summary>
    /// Steps of StateClose_Main: reopen the home background, wait for it, wait for the close tween,
    /// then end.
    /// </summary>
    private enum ClosePhase
    {
        OPEN_HOME_BACK,
        OPEN_HOME_BACK_WAIT,
        CLOSE,
        END,
    }

    /// <summary>
    /// Steps of StateOpen_Main in order: wait for the quest top background, hide the home
    /// background, wait for icons, wait a short delay, then open and choose the next state.
    /// </summary>
    private enum OpenPhase
    {
        OPEN_QUEST_BACK,
        CLOSE_HOME_BACK,
        ICON_SETUP_WAIT,
        PREVENT_CRUMPLE,
        END,
    }

    /// <summary>
    /// NONE is last on purpose of sizing: UIQuest uses its value as the status object count.
    /// </summary>
    public enum Status
    {
        NEW,
        CLEAR,
        NONE,
    }

    /// <summary>
    /// MAX sizes the touch table in Initialize; every member before it gets a handler there.
    /// </summary>
    public enum TouchEvent
    {
        RETURN,
        STAGE,
        QUEST,
        NORMAL_MODE,
        HARD_MODE,
        BOSS_INFO,
        MAX,
    }
}

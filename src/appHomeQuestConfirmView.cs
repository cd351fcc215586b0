/*
 * Shows the confirmation panel for starting a quest and, on OK, hands off to the game scene.
 * StateLoad_Begin requests the prefab. StateLoad_End builds the button container and open/close
 * controller from it and keeps the root hidden. The open states activate the root and wait for the
 * open animation before moving to "main"; the close states wait for the close animation, move to
 * "idle" and hide the root again. OK fills the loading screen with names looked up from the
 * current quest id, raises buddy display counts and pushes the game scene, while Cancel plays a
 * sound and pops the view.
 */
using UnityEngine;

// クエスト速戦開始画面
public class appHomeQuestConfirmView : sysViewBase
{
    appUIButtonContainer m_BtnContainer;
    appUiOpenCloseController m_OpenClose;
    /// <summary>
    /// Set on the first OK touch and never cleared in this class, so any later OK on the same
    /// instance returns at once and the game scene is pushed only once.
    /// </summary>
    bool m_ClickedStart;

    private readonly string RESOURCE_PATH = "Prefabs/UI/Quest/Panel_QuestConfirm.prefab";

    private enum TouchEvent
    {
        OK,
        CANCEL,
        MAX
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="id"></param>
    public appHomeQuestConfirmView(string id) : base(id)
    {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="controller"></param>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);
        // The table is sized to MAX so that both OK and CANCEL are valid slots; the SetProcess
        // calls below depend on this running first.
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.OK, OnOK);
        touchEvent.SetProcess(0, TouchEvent.CANCEL, OnTouchReturn);
    }

    /// <summary>
    /// イベントと結びつけ
    /// </summary>
    private void BindEvent()
    {
        // The names must match buttons in the loaded prefab; this runs from StateLoad_End only
        // after m_BtnContainer has been built.
        m_BtnContainer.BindButtonToEvent("Btn_OK", TouchEvent.OK);
        m_BtnContainer.BindButtonToEvent("Btn_Cancel", TouchEvent.CANCEL);
    }

    /// <summary>
    /// 解放
    /// </summary>
    public override void Release()
    {
        // The container is null if loading never finished; nulling it after release keeps a second
        // Release from releasing it again.
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        base.Release();
    }

    /// <summary>
    /// ロード状態開始
    /// </summary>
    /// <param name="state"></param>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Keyed by the view id, which StateLoad_End uses to read back the loaded result.
        m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, RESOURCE_PATH));
    }

    /// <summary>
    /// ロード状態終了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateLoad_End(sysStateMachine state)
    {
        var info = m_Requests.Get(GetId());
        // When the load yields no info, nothing is built and both the container and the controller
        // stay null.
        if (info != null)
        {
            m_BtnContainer = appUIUtil.SetupButtonContainer(info, GetId());
            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(m_BtnContainer.RootObject);
            BindEvent();
            // Kept inactive until StateOpen_Begin so the panel is not seen between loading and
            // opening.
            m_BtnContainer.RootObject.SetActive(false);
        }
    }

    /// <summary>
    /// 表示開始状態開始
    /// </summary>
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        m_BtnContainer.RootObject.SetActive(true);
        m_OpenClose.Open();
    }

    /// <summary>
    /// 表示開始状態メイン
    /// </summary>
    /// <param name="state"></param>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Polled each frame; the view stays in the open state until the controller reports that
        // the open animation has finished.
        if (m_OpenClose.IsOpened == true)
        {
            state.RequestState("main");
        }
    }

    /// <summary>
    /// 表示開始状態終了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;
    }

    /// <summary>
    /// 表示終了状態はじめ
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_Begin(sysStateMachine state)
    {
        m_OpenClose.Close();
        m_Close = true;
    }

    /// <summary>
    /// 表示終了状態メイン
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_Main(sysStateMachine state)
    {
        if (m_OpenClose.IsClosed == true)
        {
            state.RequestState("idle");
        }
    }

    /// <summary>
    /// 表示終了状態終了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;
        // Hidden again so the next open starts from the same inactive root as after loading.
        m_BtnContainer.RootObject.SetActive(false);
    }

    /// <summary>
    /// 戻る
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    protected override bool OnTouchReturn(sysEventController.Message msg)
    {
        // Acts only when this view is the controller's current view; otherwise it returns with no
        // sound and no pop. Every path returns false.
        appHomeQuestConfirmView self = viewController.GetCurrentView<appHomeQuestConfirmView>();
        if (self == null)
            return false;
        appSoundManager.instance.PlaySE("btnBack");
        viewController.Pop();
        return false;
    }

    /// <summary>
    /// OKボタン
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private bool OnOK(sysEventController.Message msg)
    {
        if (m_ClickedStart == true)
            return false;
        appSoundManager.instance.PlaySE("btnNext");
        m_ClickedStart = true;

        // Both names default to empty, so a failed lookup leaves the matching label blank.
        string stageName = string.Empty;
        string questName = string.Empty;

        appStageParam.Data stageData = appStageParam.GetDataFromQuestId(appHomeParams.Instance.QuestId);
        if(stageData != null) {
            stageName = stageData.GetName();
        }

        appStageParam.QuestData questData = appStageParam.GetQuestData(appHomeParams.Instance.QuestId);
        if(questData != null) {
            questName = questData.GetName();
        }

        NGUIWindowBase loading = NGUILoading.Create("quest_start", true);
        if(loading != null) {
            UILabel label = loading.valueList.GetFieldUILabel("questName");
            if(label != null) {
                label.text = stageName;
            }

            label = loading.valueList.GetFieldUILabel("mapName");
            if (label != null) {
                label.text = questName;
            }
        }
        // Runs before the scene change so the buddies shown in the friend select view have their
        // display counts raised; that method also clears its cached list.
        appHomeQuestFriendSelectView.UpdateBuddyDispCount();
        sysSceneManager.instance.current.PushScene("game");
        return false;
    }
}

/*
 * Drives the home-screen mission panel: it builds display entries by joining achievement master
 * definitions with the player's achievement records, filtered by ViewMode, and shows them as a
 * scrolling list with a detail pane. UIMission keeps a fixed pool of row widgets (UIItem);
 * ListUpdate binds pooled rows to whichever entries are inside the scroll viewport and returns the
 * others to the pool, while m_VisibleList records which mission ids currently have a row. UIBody
 * shows the selected entry's text, reward icons and receive button. The view's state machine runs
 * load, open and main, then uses custom states to swap the detail pane on selection, switch
 * between the active and received lists, and send the achieve request after an external URL is
 * opened. Initialize must run before StateLoad_End, because it fills the static reward template
 * that the entry-building code reads.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


public class appHomeMissionView : sysViewBase
{
    /// <summary>
    /// Loaded as a built-in asset in StateLoad_Begin, keyed by this view's id, and turned into the
    /// button container in StateLoad_End.
    /// </summary>
    private static readonly string RESOURCE_PATH = "Prefabs/UI/Home/Panel_MissionHome.prefab";
    /// <summary>
    /// Shared line template for the &lt;rewards&gt; tag in Data.ConvertAchievementTag, read once
    /// per reward. It stays empty until Initialize assigns it, so entries built before that would
    /// expand &lt;rewards&gt; into bare newlines, one per reward.
    /// </summary>
    public static string m_RewardMsgTmp = string.Empty;

    /// <summary>
    /// The values are the event ids given to touchEvent.SetProcess and BindButtonToEvent. MAX is
    /// the count passed to touchEvent.Initialize, so any new event must be placed before it.
    /// </summary>
    private enum TouchEvent
    {
        RETURN,
        SELECT,
        RECEIVE,
        MODE_CHANGE,

        MAX,
    }

    /// <summary>
    /// Chooses which records GetDispDatas returns, which text the mode button and the empty label
    /// show, and which close/open state chain OnModeChange starts.
    /// </summary>
    private enum ViewMode
    {
        ACTIVE,
        RECEIVED,
    }

    /// <summary>
    /// One list entry that pairs a master achievement definition with the player's record. title
    /// and desc stay empty until SetMessageParam fills them.
    /// </summary>
    private class Data
    {
        private appAchievementParam.Data m_Master;
        /// <summary>
        /// GetDispDatas replaces this with the player's matching record (or whatever its Find
        /// returns when there is none) before the entry is used anywhere.
        /// </summary>
        public appNetworkElement.DataAchievement status = new appNetworkElement.DataAchievement();

        private string m_Title = string.Empty;
        private string m_Desc = string.Empty;


        public Data(appAchievementParam.Data achieveParam)
        {
            m_Master = achieveParam;
        }


        /// <summary>
        /// Entries are matched by this value in m_VisibleList, in selection (m_SelectedId,
        /// m_NewOpenId) and in Refresh. It falls back to 0 when no master is attached.
        /// </summary>
        public int Id { get { return (m_Master != null) ? m_Master.id : 0; } }
        public appAchievementParam.Data master { get { return m_Master; } }
        public string title { get { return m_Title; } }
        public string desc { get { return m_Desc; } }


        /// <summary>
        /// Copies the "Title" and "Desc" strings of the message set named by master.messageKey,
        /// then substitutes tags. A null array, a null master or a missing set logs and leaves both
        /// strings empty; a non-mission master returns silently with both strings empty.
        /// </summary>
        public void SetMessageParam(appMessageParam.MessageArray messageArray)
        {
            if (messageArray == null)
            {
                appDebugMenu.LogError("messageArray がnull @ " + GetType());
                return;
            }

            if (master == null)
            {
                appDebugMenu.LogError("master がnull @ " + GetType());
                return;
            }

            if (master.isMission == false)
            {
                return;
            }

            string key = master.messageKey;
            appMessageParam.MessageSet messageSet = messageArray.GetMessageSet(key);
            if (messageSet == null)
            {
                appDebugMenu.LogError("MessageSet がnull @ " + key);
                return;
            }

            m_Title = messageSet.GetString("Title");
            m_Desc = messageSet.GetString("Desc");

            ConvertAchievementTag();
        }

        /// <summary>
        /// Substitutes the master's condition values into &lt;n1&gt;, &lt;n2&gt;, and so on in both
        /// strings, then expands reward tags in the description only. A string that is empty on
        /// entry is left as it is.
        /// </summary>
        private void ConvertAchievementTag()
        {
            if (master == null)
            {
                appDebugMenu.LogError("masterデータがない @ " + GetType());
                return;
            }

            bool isTitle = string.IsNullOrEmpty(m_Title) == false;
            bool isDesc = string.IsNullOrEmpty(m_Desc) == false;

            // タグ置換
            // タイトル
            // 説明
            // <n1>,<n2>,..
            if (master.conditionValues != null)
            {
                // Tags are one-based and the array is zero-based. With conditionValues {3, 10},
                // "<n1>" becomes "3" and "<n2>" becomes "10"; an "<n3>" in the text stays as
                // written.
                for (int i = 1, imax = master.conditionValues.Length; i <= imax; ++i)
                {
                    if (isTitle)
                    {
                        m_Title = m_Title.Replace("<n" + i + ">", master.conditionValues[i - 1].ToString());
                    }
                    if (isDesc)
                    {
                        m_Desc = m_Desc.Replace("<n" + i + ">", master.conditionValues[i - 1].ToString());
                    }
                }
            }

            // <rewards><item[n]><item[n]_n><suffix[n]>
            if (isDesc && master.rewards != null && master.rewards.Length > 0)
            {
                // Reward tags are expanded only when the description is non-empty and the master
                // has at least one reward. The two forms are exclusive: once <rewards> is present,
                // numbered tags such as <item1> are not replaced.
                appNetworkElement.DataItem[] rewards = master.rewards;

                // <rewards> は特殊
                // Item[1],Item[2]とか記述してない場合
                if (desc.Contains("<rewards>"))
                {
                    // Builds one line per reward from m_RewardMsgTmp, filling <item>, <item_n> and
                    // <suffix>. Every line, the last included, ends with "\n". With template
                    // "<item> x<item_n>" and rewards A×1 and B×3, the result is "A x1\nB x3\n".
                    string tmp = string.Empty;
                    // 報酬1 \n
                    // 報酬2 \n
                    // 報酬3
                    for (int i = 0; (rewards != null) && (i < rewards.Length); ++i)
                    {
                        string rewardStr = m_RewardMsgTmp;
                        string itemName = appHomeMissionView.GetItemName(rewards[i], true);
                        // The suffix text is looked up under Common/Suffix, using the reward's
                        // ItemType enum name as the key.
                        string suffix = appMessageParam.GetString(appMessageParam.Category.UI,
                                                                  "Common",
                                                                  "Suffix",
                                                                  ((appCommonParam.ItemType)rewards[i].item_type).ToString());

                        rewardStr = rewardStr.Replace("<item>", itemName);
                        rewardStr = rewardStr.Replace("<item_n>", appHomeMissionView.GetItemCountString(rewards[i]));
                        rewardStr = rewardStr.Replace("<suffix>", suffix);

                        tmp += (rewardStr + "\n");
                    }
                    m_Desc = m_Desc.Replace("<rewards>", tmp);
                }
                else if (desc.Contains("<item"))
                {
                    // Reward i fills the tags numbered i+1: rewards[0] fills <item1>, <item1_n>
                    // and <suffix1>. Numbered tags that appear in the text but have no matching
                    // reward are left as written.
                    for (int i = 0; (rewards != null) && (i < rewards.Length); ++i)
                    {
                        // <item[n]>
                        // <item[n]_n>
                        // <suffix[n]>
                        string itemName = appHomeMissionView.GetItemName(rewards[i], true);
                        string suffix = appMessageParam.GetString(appMessageParam.Category.UI,
                                                                  "Common",
                                                                  "Suffix",
                                                                  ((appCommonParam.ItemType)rewards[i].item_type).ToString());

                        m_Desc = m_Desc.Replace("<item" + (i + 1) + ">", itemName);
                        m_Desc = m_Desc.Replace("<item" + (i + 1) + "_n>", appHomeMissionView.GetItemCountString(rewards[i]));
                        m_Desc = m_Desc.Replace("<suffix" + (i + 1) + ">", suffix);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Owns the list side of the panel: the row pool, the detail body, the mode-button label, the
    /// scroll parts, the empty-list label and their open/close controllers. Rows move between
    /// m_DisableItems and m_ActiveItems only through ActivateItem and DisableItem, and each move
    /// takes a row out of one list before adding it to the other.
    /// </summary>
    private class UIMission
    {
        /// <summary>
        /// Tween group ids passed to appUiOpenCloseController and TweenList.GetGroup; they have to
        /// match the groups set up on the prefab's tween lists.
        /// </summary>
        private const int TWEEN_EMPTY_OPEN = 30;
        private const int TWEEN_EMPTY_LOOP = 31;
        private const int TWEEN_EMPTY_CLOSE = 32;

        private const int TWEEN_LIST_OPEN = 40;
        private const int TWEEN_LIST_CLOSE = 41;
        private const int TWEEN_LIST_OPEN_QUICK = 45;
        private const int TWEEN_LIST_CLOSE_QUICK = 46;

        /// <summary>
        /// Rows bound to visible entries. ActivateItem re-sorts this list by MissionId each time a
        /// row is added.
        /// </summary>
        private List<appHomeMissionView.UIItem> m_ActiveItems = new List<appHomeMissionView.UIItem>();
        /// <summary>
        /// Free rows. ListUpdate always takes index 0, and DisableItem appends to the end, so rows
        /// are reused in the order they were released.
        /// </summary>
        private List<appHomeMissionView.UIItem> m_DisableItems = new List<appHomeMissionView.UIItem>();

        private appHomeMissionView.UIBody m_Body;
        private UILabel m_ModeChangeLabel;

        private UIScrollViewExt m_ListScrollView;
        private UIScrollBar m_ListScrollBar;
        private UIWidget m_BackWidget;
        private appUIScrollLoopView m_ScrollLoop;
        private UIGrid m_ScrollGrid;

        private UILabel m_Empty;
        private appUiOpenCloseController m_EmptyOpenClose;
        private appUiOpenCloseController m_ListOpenClose;


        /// <summary>
        /// Finds up to itemMax rows named Mission01, Mission02 and so on under "MissonSelect";
        /// missing names are skipped, so the pool can hold fewer rows than itemMax. Every row
        /// starts hidden, without data and unselected in the free pool. With a null root the
        /// constructor returns, leaving every widget reference null and both lists empty.
        /// </summary>
        public UIMission(GameObject root, List<appHomeMissionView.Data> datas, int itemMax)
        {
            if (root == null)
            {
                return;
            }

            // ミッション一覧
            GameObject missionSelect = GameObjectUtil.FindChildAll(root, "MissonSelect");
            List<appHomeMissionView.UIItem> items = new List<appHomeMissionView.UIItem>();
            if (missionSelect != null)
            {
                // The names must match the ones CreateClone gives: i = 0 looks for "Mission01" and
                // i = 6 looks for "Mission07". The loop index becomes the row's ItemId, which is
                // also the "itemId" value BindEvent attaches to the button with the same name.
                for (int i = 0; i < itemMax; ++i)
                {
                    GameObject obj = GameObjectUtil.FindChildAll(missionSelect, "Mission" + (i + 1).ToString("00"));
                    if (obj != null)
                    {
                        appHomeMissionView.UIItem item = new appHomeMissionView.UIItem(obj, i);
                        if (item != null)
                        {
                            item.SetActive(false);
                            item.SetItemData(null);
                            item.SetSelectActive(false);
                            items.Add(item);
                        }
                    }
                }
            }
            // 非表示はあらかじめ生成しておく
            m_DisableItems = items;

            // ミッション詳細
            m_Body = new appHomeMissionView.UIBody(GameObjectUtil.FindChildAll(root, "MissonDetail"));

            // アチーブメント完了済みへの遷移ボタン
            GameObject toCompButton = GameObjectUtil.FindChildAll(root, "Btn_ToCompletion");
            if (toCompButton != null)
            {
                m_ModeChangeLabel = GameObjectUtil.FindChildComponentAll<UILabel>(toCompButton, "Label");
            }

            // スクロール
            GameObject scrollView = GameObjectUtil.FindChildAll(root, "MissonSelect");
            if (scrollView != null)
            {
                m_ListScrollView = GameObjectUtil.FindChildComponentAll<UIScrollViewExt>(scrollView, "ScrollView");
                m_ListScrollBar = GameObjectUtil.FindChildComponentAll<UIScrollBar>(scrollView, "ScrollBar");

                if (m_ListScrollView != null)
                {
                    // ScrollのLoopViewとGridを取ってくる
                    m_ScrollLoop = m_ListScrollView.gameObject.GetComponent<appUIScrollLoopView>();
                    m_ScrollGrid = GameObjectUtil.FindChildComponentAll<UIGrid>(m_ListScrollView.gameObject, "Grid");
                    if (m_ScrollGrid != null)
                    {
                        // ListUpdate places each row itself, using SetPos with positions from
                        // GetPosInGrid; it only reads the grid's cell size and arrangement.
                        m_ScrollGrid.enabled = false;
                    }
                }
            }

            // ミッションなし表示
            // defaultは非表示
            m_Empty = GameObjectUtil.FindChildComponentAll<UILabel>(root, "LabelNone");
            if (m_Empty != null)
            {
                m_EmptyOpenClose = new appUiOpenCloseController();
                m_EmptyOpenClose.Initialize(m_Empty.gameObject);
            }
            // The empty label is hidden outright, not through a tween, so nothing shows until
            // EmptyOpen runs.
            SetEmptyActiveForce(false);

            // ミッション開け閉め
            if (missionSelect != null)
            {
                // The list tween starts open or closed depending on whether any entries exist when
                // the panel is built. This is why Setup loads m_Datas before it creates this
                // object.
                m_ListOpenClose = new appUiOpenCloseController();
                m_ListOpenClose.Initialize(missionSelect);

                // データがあればOpen
                if (datas != null && datas.Count > 0)
                {
                    m_ListOpenClose.Open(TWEEN_LIST_OPEN);
                }
                else
                {
                    m_ListOpenClose.Close(TWEEN_LIST_CLOSE);
                }
            }
        }

        public List<appHomeMissionView.UIItem> AcitiveItems { get { return m_ActiveItems; } }
        public List<appHomeMissionView.UIItem> DisableItems { get { return m_DisableItems; } }
        public appHomeMissionView.UIBody Body { get { return m_Body; } }

        public UIWidget BackWidget { get { return m_BackWidget; } }
        public UIScrollViewExt ScrollView { get { return m_ListScrollView; } }
        public appUIScrollLoopView ScrollLoop { get { return m_ScrollLoop; } }
        public UIGrid ScrollGrid { get { return m_ScrollGrid; } }


        /// <summary>
        /// Advances the reward-text scrolling of each active row whose root object is active, then
        /// advances the body's character icons.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (m_ActiveItems != null)
            {
                for (int i = 0; m_ActiveItems != null && i < m_ActiveItems.Count; ++i)
                {
                    if (m_ActiveItems[i] != null && m_ActiveItems[i].isActive == true)
                    {
                        m_ActiveItems[i].Update(deltaTime);
                    }
                }
            }

            if (m_Body != null)
            {
                m_Body.Update();
            }
        }

        /// <summary>
        /// Highlights the active row whose MissionId equals id and clears the highlight on the
        /// other active rows. Returns that row's ItemId, or 0 when no active row shows that
        /// mission. Rows in the free pool are not touched.
        /// </summary>
        public int SelectFromId(int id)
        {
            int retItemId = 0;

            for (int i = 0; m_ActiveItems != null && i < m_ActiveItems.Count; ++i)
            {
                if (m_ActiveItems[i] == null)
                {
                    continue;
                }

                if (m_ActiveItems[i].MissionId == id)
                {
                    m_ActiveItems[i].SetSelectActive(true);
                    retItemId = m_ActiveItems[i].ItemId;
                }
                else
                {
                    m_ActiveItems[i].SetSelectActive(false);
                }
            }

            return retItemId;
        }

        /// <summary>
        /// The reverse of SelectFromId: matches on the pool index carried by the tapped button and
        /// returns that row's MissionId, or 0 when no active row has that index.
        /// </summary>
        public int SelectFromItemId(int itemId)
        {
            int retMissionId = 0;

            for (int i = 0; m_ActiveItems != null && i < m_ActiveItems.Count; ++i)
            {
                if (m_ActiveItems[i] == null)
                {
                    continue;
                }

                if (m_ActiveItems[i].ItemId == itemId)
                {
                    m_ActiveItems[i].SetSelectActive(true);
                    retMissionId = m_ActiveItems[i].MissionId;
                }
                else
                {
                    m_ActiveItems[i].SetSelectActive(false);
                }
            }

            return retMissionId;
        }

        /// <summary>
        /// The label names the mode the button switches to: in ACTIVE mode it shows the
        /// "toReceived" text, and in RECEIVED mode it shows "toActive".
        /// </summary>
        public void SetMode(appHomeMissionView.ViewMode mode)
        {
            if (m_ModeChangeLabel != null)
            {
                switch (mode)
                {
                    case appHomeMissionView.ViewMode.ACTIVE:
                        m_ModeChangeLabel.text = appMessageParam.GetString(
                            appMessageParam.Category.UI,
                            "HomeTop",
                            "Mission",
                            "toReceived");
                        break;
                    case appHomeMissionView.ViewMode.RECEIVED:
                        m_ModeChangeLabel.text = appMessageParam.GetString(
                            appMessageParam.Category.UI,
                            "HomeTop",
                            "Mission",
                            "toActive");
                        break;
                }
            }
        }

        /// <summary>
        /// Forwards to the loop view's ScrollReset; does nothing when the scroll view has no
        /// appUIScrollLoopView.
        /// </summary>
        public void ScrollReset()
        {
            if (m_ScrollLoop != null)
            {
                m_ScrollLoop.ScrollReset();
            }
        }

        /// <summary>
        /// Pulls the scroll content back inside its bounds, which can be needed after ListUpdate
        /// resizes the back widget.
        /// </summary>
        public void RestrictWithinBounds()
        {
            if (m_ScrollLoop != null)
            {
                m_ScrollLoop.ScrollView.RestrictWithinBounds(true);
            }
        }

        /// <summary>
        /// Does nothing while the empty label is already open. Otherwise it activates the label,
        /// sets the text for the mode ("noneActive" or "noneReceived"), plays the open tween and
        /// then starts the looping group.
        /// </summary>
        public void EmptyOpen(appHomeMissionView.ViewMode mode)
        {
            if (m_EmptyOpenClose.IsOpen == true)
            {
                return;
            }

            if (m_Empty != null)
            {
                SetEmptyActiveForce(true);

                string defKey = (mode == appHomeMissionView.ViewMode.ACTIVE) ? "noneActive" : "noneReceived";
                m_Empty.text = appMessageParam.GetString(
                    appMessageParam.Category.UI,
                    "HomeTop",
                    "Mission",
                    defKey);
            }

            if (m_EmptyOpenClose != null)
            {
                m_EmptyOpenClose.Open(TWEEN_EMPTY_OPEN);

                var tweenG = m_EmptyOpenClose.TweenList.GetGroup(TWEEN_EMPTY_LOOP);
                if (tweenG != null)
                {
                    tweenG.Play(true);
                }
            }
        }

        /// <summary>
        /// Does nothing while the label is already closing. Each looping tween is rewound, sampled
        /// at its start and disabled before the close tween plays, so the next EmptyOpen starts the
        /// loop from its first frame.
        /// </summary>
        public void EmptyClose()
        {
            if (m_EmptyOpenClose.IsClose == true)
            {
                return;
            }

            if (m_EmptyOpenClose != null)
            {
                // loop止める
                var tweenG = m_EmptyOpenClose.TweenList.GetGroup(TWEEN_EMPTY_LOOP);
                if (tweenG != null && tweenG.tweens.Length > 0)
                {
                    foreach (UITweener tw in tweenG.tweens)
                    {
                        tw.ResetToBeginning();
                        tw.Sample(0, false);
                        tw.enabled = false;
                    }
                }

                m_EmptyOpenClose.Close(TWEEN_EMPTY_CLOSE);
            }
        }

        /// <summary>
        /// Plays an open tween only from the closing/closed state; isQuick selects the quick
        /// variant. ListClose mirrors this from the open state.
        /// </summary>
        public void ListOpen(bool isQuick)
        {
            if (m_ListOpenClose != null && m_ListOpenClose.IsClose == true)
            {
                int tweenId = (isQuick == true) ? TWEEN_LIST_OPEN_QUICK : TWEEN_LIST_OPEN;
                m_ListOpenClose.Open(tweenId);
            }
        }

        public void ListClose(bool isQuick)
        {
            if (m_ListOpenClose != null && m_ListOpenClose.IsOpen == true)
            {
                int tweenId = (isQuick == true) ? TWEEN_LIST_CLOSE_QUICK : TWEEN_LIST_CLOSE;
                m_ListOpenClose.Close(tweenId);
            }
        }

        /// <summary>
        /// Reports the controller's IsClosed rather than IsClose, the property ListOpen checks.
        /// Returns false when there is no controller, which keeps StateBodyOpen_Begin from
        /// rebuilding the rows.
        /// </summary>
        public bool IsListClosed()
        {
            if (m_ListOpenClose != null)
            {
                return m_ListOpenClose.IsClosed;
            }
            return false;
        }

        public void SetEmptyActiveForce(bool isActive)
        {
            if (m_Empty != null)
            {
                m_Empty.gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// Moves a row from the free pool to the active list. A row that is already active is not
        /// added a second time, and the sort by MissionId runs only when a row is actually added.
        /// </summary>
        public void ActivateItem(appHomeMissionView.UIItem item)
        {
            if (item == null)
            {
                return;
            }

            // Disable -> Active
            if (m_DisableItems != null && m_DisableItems.Contains(item))
            {
                m_DisableItems.Remove(item);
            }
            if (m_ActiveItems != null && m_ActiveItems.Contains(item) == false)
            {
                m_ActiveItems.Add(item);
                m_ActiveItems.Sort((appHomeMissionView.UIItem a, appHomeMissionView.UIItem b) =>
                                   { return a.MissionId.CompareTo(b.MissionId); });
            }
        }

        /// <summary>
        /// Moves a row back to the free pool, appending it at the end. This does not change the
        /// row's visibility; callers hide it first with SetItemData(null).
        /// </summary>
        public void DisableItem(appHomeMissionView.UIItem item)
        {
            if (item == null)
            {
                return;
            }

            // Active -> Disable
            if (m_ActiveItems != null && m_ActiveItems.Contains(item) == true)
            {
                m_ActiveItems.Remove(item);
            }
            if (m_DisableItems != null && m_DisableItems.Contains(item) == false)
            {
                m_DisableItems.Add(item);
            }
        }

        /// <summary>
        /// Clears each active row's data, which hides it and drops its highlight, and returns it to
        /// the pool. Callers must also clear m_VisibleList, as Refresh and StateBodyOpen_Begin do;
        /// otherwise ListUpdate would treat those missions as still shown and never bind them
        /// again.
        /// </summary>
        public void DisableAllItem()
        {
            appHomeMissionView.UIItem tmpItem = null;

            while (m_ActiveItems != null && m_ActiveItems.Count > 0)
            {
                tmpItem = m_ActiveItems[0];
                if (tmpItem == null)
                {
                    continue;
                }

                tmpItem.SetItemData(null);
                DisableItem(tmpItem);
            }

            m_ActiveItems.Clear();
        }

        /// <summary>
        /// Returns the first active row showing the mission, or null when that mission is off
        /// screen or not yet bound.
        /// </summary>
        public appHomeMissionView.UIItem GetItemInActive(int id)
        {
            if (m_ActiveItems == null)
            {
                return null;
            }

            return m_ActiveItems.Find((appHomeMissionView.UIItem o) => { return o.MissionId == id; });
        }

        /// <summary>
        /// Checks the highlight on the active row with that pool index. It is false when that row
        /// is not in the active list.
        /// </summary>
        public bool IsSelected(int itemId)
        {
            if (m_ActiveItems == null)
            {
                return false;
            }

            appHomeMissionView.UIItem target = m_ActiveItems.Find((appHomeMissionView.UIItem o) => { return o.ItemId == itemId; });
            return (target != null) ? target.isSelect : false;
        }
    }

    /// <summary>
    /// One reusable list row. ItemId is its fixed pool index, and MissionId changes with every
    /// SetItemData call. Besides the bindings, the row scrolls its reward summary sideways when the
    /// text is wider than its panel.
    /// </summary>
    private class UIItem
    {
        /// <summary>
        /// Speed in local units per second: at 60, a frame of 1/30 s moves the text 2 units.
        /// </summary>
        private const float ACHIEVEMENT_SCROLL_SPEED = 60f;

        private GameObject m_Root;
        private Transform m_Trans;

        private UILabelExt m_Title;

        private GameObject m_Select;

        private UIWidget m_Widget;

        private UIPanel m_AchievementPanel;
        private UILabel m_Achievement;
        private GameObject m_ProgressRoot;
        private UILabel m_ProgressNow;
        private UILabel m_ProgressEnd;
        private GameObject m_Achieved;
        private GameObject m_NotAchieved;
        private GameObject m_Completion;
        private GameObject m_New;

        private GameObject m_RemainTimeRoot;
        private UILabel m_RemainTime;

        private int m_ItemId;
        /// <summary>
        /// Set only when SetItemData receives data with a master. SetItemData(null) leaves it
        /// unchanged, so a row in the pool still carries the id of its last mission.
        /// </summary>
        private int m_MissionId;

        /// <summary>
        /// root must not be null, because its transform is read directly. UIMission only constructs
        /// rows from objects it has found.
        /// </summary>
        public UIItem(GameObject root, int itemId)
        {
            m_Root = root;
            m_Trans = root.transform;
            m_Title = GameObjectUtil.FindChildComponentAll<UILabelExt>(root, "Title");
            m_Select = GameObjectUtil.FindChildAll(root, "Select");
            m_Widget = root.GetComponent<UIWidget>();
            m_Achieved = GameObjectUtil.FindChildAll(root, "Achieved");
            m_NotAchieved = GameObjectUtil.FindChildAll(root, "NotAchieved");
            m_Completion = GameObjectUtil.FindChildAll(root, "Completion");
            m_New = GameObjectUtil.FindChildAll(root, "NewMission");

            // Achievement Content
            GameObject rewardContent = GameObjectUtil.FindChildAll(root, "RewardContent");
            if (rewardContent != null)
            {
                m_AchievementPanel = GameObjectUtil.FindChildComponentAll<UIPanel>(rewardContent, "ContentPanel");
                m_Achievement = GameObjectUtil.FindChildComponentAll<UILabel>(rewardContent, "Label");
                m_ProgressRoot = GameObjectUtil.FindChildAll(rewardContent, "ProgressStatus");
                m_ProgressNow = GameObjectUtil.FindChildComponentAll<UILabel>(rewardContent, "Now");
                m_ProgressEnd = GameObjectUtil.FindChildComponentAll<UILabel>(rewardContent, "Max");
            }

            // Expiration date
            GameObject dateObj = GameObjectUtil.FindChildAll(root, "ExpirationDate");
            if (dateObj != null)
            {
                m_RemainTimeRoot = dateObj;
                m_RemainTime = GameObjectUtil.FindChildComponentAll<UILabel>(dateObj, "ExpirationDateLabel");
            }

            m_ItemId = itemId;
        }

        /// <summary>
        /// Uses activeSelf, so a row counts as active even when a parent object is inactive.
        /// </summary>
        public bool isActive { get { return (m_Root != null) ? m_Root.activeSelf : false; } }
        public bool isSelect { get { return (m_Select != null) ? m_Select.activeSelf : false; } }
        public GameObject Root { get { return m_Root; } }
        public UIWidget Widget { get { return m_Widget; } }

        public int ItemId { get { return m_ItemId; } }
        public int MissionId { get { return m_MissionId; } }


        /// <summary>
        /// Scrolling is skipped while the label fits within 90% of the panel width: with a panel of
        /// 500, a 400-wide label stays still (450 &gt; 400), but a 480-wide label scrolls. Each
        /// frame moves the text left by deltaTime × 60.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (m_AchievementPanel == null || m_Achievement == null)
            {
                return;
            }

            // 収まるならスクロールなし
            if (m_AchievementPanel.width * 0.9f > m_Achievement.width)
            {
                return;
            }

            Vector3 achievePos = m_Achievement.transform.localPosition;

            achievePos.x -= deltaTime * ACHIEVEMENT_SCROLL_SPEED;

            // 表示域範囲外
            if (m_AchievementPanel.IsVisible(m_Achievement) == false)
            {
                // The text wraps only after it has left the panel on the left side. It then jumps
                // to x = panel width, still outside on the right, and keeps moving left until it
                // comes back into view.
                if (achievePos.x < 0)
                {
                    achievePos.x = m_AchievementPanel.width;
                }
            }

            m_Achievement.transform.localPosition = achievePos;
        }

        public void SetActive(bool isActive)
        {
            if (m_Root != null)
            {
                m_Root.SetActive(isActive);
            }
        }

        /// <summary>
        /// Binds a row to an entry. Null data hides the row and clears its highlight; data without
        /// a master only hides it. Otherwise the method fills the title, reward summary, progress,
        /// status badges, remaining time and the New badge, then rewinds the scrolling text to x =
        /// 0.
        /// </summary>
        public void SetItemData(appHomeMissionView.Data data)
        {
            if (data == null)
            {
                SetActive(false);
                SetSelectActive(false);
                return;
            }

            appAchievementParam.Data  dataM = data.master;
            appNetworkElement.DataAchievement dataU = data.status;

            if (dataM == null)
            {
                SetActive(false);
                return;
            }

            m_MissionId = dataM.id;

            // タイトル, Achievement, 進捗
            if (m_Title != null)
            {
                UILabelExtUtil.SetTagText(m_Title, data.title);
            }
            if (m_Achievement != null)
            {
                // Each reward fills the HomeTop/Mission "reward" template, with <item> wrapped in
                // an NGUI color tag and <n> set to the count. Filled pieces are joined by single
                // spaces with none after the last, so two rewards give "piece1 piece2". When that
                // message set is missing, each reward adds nothing except the separator.
                appMessageParam.MessageSet messageSetHome = appMessageParam.GetMessageSet(
                        appMessageParam.Category.UI,
                        "HomeTop",
                        "Mission");
                string achieveStr = string.Empty;
                appNetworkElement.DataItem[] rewards = dataM.rewards;
                for (int i = 0; rewards != null && i < rewards.Length; ++i)
                {
                    string tmp = messageSetHome != null ? messageSetHome.GetString("reward") : string.Empty;
                    string itemName = appHomeMissionView.GetItemName(rewards[i], false);
                    string num = appHomeMissionView.GetItemCountString(rewards[i]);

                    tmp = tmp.Replace("<item>", "[FAD800FF]" + itemName + "[-]");
                    tmp = tmp.Replace("<n>", num);

                    achieveStr += tmp;
                    // 末尾チェック
                    if (i < rewards.Length - 1)
                    {
                        achieveStr += " ";
                    }
                }

                m_Achievement.text = achieveStr;
            }
            // 進捗状況
            int achieveNow = 0;
            int achieveEnd = 0;
            // The flag returned by player prefs decides whether progress is shown, and now is
            // clamped to [0, end]. For now = 3 and end = 10, "3"/"10" shows when the flag allows
            // it. For now = 12 and end = 10, now becomes 10, and because end <= now the progress
            // is hidden.
            bool isDispProgress = appPlayerPrefs.GetAchievementProgressValues(dataM, out achieveNow, out achieveEnd);
            achieveNow = Mathf.Clamp(achieveNow, 0, achieveEnd);

            // Now/Max が同じなら非表示
            if (achieveEnd <= achieveNow)
            {
                isDispProgress = false;
            }

            SetProgressDisp(isDispProgress);
            // The values are written even when the progress group is hidden.
            SetProgressValue(achieveNow, achieveEnd);

            // Achieved/NotArchieved Completion
            bool isServerData = appNetworkUtil.IsValidServerId(dataU.achievement_id);
            if (m_Achieved != null)
            {
                m_Achieved.SetActive(isServerData == true && dataU.state == appNetworkElement.DataAchievement.State.Achieved);
            }
            if (m_NotAchieved != null)
            {
                m_NotAchieved.SetActive(isServerData == false);
            }
            if (m_Completion != null)
            {
                m_Completion.SetActive(dataU.state == appNetworkElement.DataAchievement.State.Received);
            }

            // 残り時間
            const bool IS_DISP_TRUE = true;
            // The remaining time is shown only for entries without server data whose master has an
            // end time enabled. The flag starts true and each condition is ANDed into it, so a
            // server entry is hidden even when it has an end time.
            isDispProgress = IS_DISP_TRUE;
            // サーバデータなら非表示
            isDispProgress &= (!isServerData);
            // 有効期限が設定されていないなら非表示
            isDispProgress &= (dataM.isEndAtEnable == IS_DISP_TRUE);

            SetRemainTimeDisp(isDispProgress);
            // The text is computed from endAt even when its group is hidden.
            SetRemainTime(dataM.endAt);

            // New
            if (m_New != null)
            {
                // ローカルとサーバのデータで分ける
                bool isDispNew = false;

                // Server entries get the New badge while they are Achieved and not yet in the
                // achieved read list; other entries get it while they are not in the not-achieved
                // read list. UIBody.SetData adds to these same lists, which is why callers refresh
                // the row after filling the body.
                if (isServerData == true)
                {
                    // Achievedで、なおかつ未読なら
                    isDispNew = !appPlayerPrefs.IsMissionReadInAchieved(dataM.id)
                                && dataU.state == appNetworkElement.DataAchievement.State.Achieved;
                }
                else
                {
                    // 未読であれば
                    isDispNew = !appPlayerPrefs.IsMissionReadInNotAchieved(dataM.id);
                }

                m_New.SetActive(isDispNew);
            }

            // アチーブメントの文字列をリセット
            if (m_Achievement != null)
            {
                m_Achievement.transform.localPosition = Vector3.zero;
            }
        }

        public void SetSelectActive(bool isActive)
        {
            if (m_Select != null)
            {
                m_Select.SetActive(isActive);
            }
        }

        private void SetProgressDisp(bool isDisp)
        {
            if (m_ProgressRoot != null)
            {
                m_ProgressRoot.SetActive(isDisp);
            }
        }

        /// <summary>
        /// now is clamped again here, so a caller that skips the clamp in SetItemData still cannot
        /// show a value outside [0, end].
        /// </summary>
        private void SetProgressValue(int now, int end)
        {
            now = Mathf.Clamp(now, 0, end);

            if (m_ProgressNow != null)
            {
                m_ProgressNow.text = now.ToString();
            }
            if (m_ProgressEnd != null)
            {
                m_ProgressEnd.text = end.ToString();
            }
        }

        private void SetRemainTimeDisp(bool isDisp)
        {
            if (m_RemainTimeRoot != null)
            {
                m_RemainTimeRoot.SetActive(isDisp);
            }
        }

        /// <summary>
        /// end_at is converted by GetElapsedTime and then formatted by ConvTimeRemainingToString
        /// before it goes into the label.
        /// </summary>
        private void SetRemainTime(long end_at)
        {
            if (m_RemainTime != null)
            {
                m_RemainTime.text = appUIUtil.ConvTimeRemainingToString(appNetworkUtil.GetElapsedTime(end_at), false);
            }
        }

        /// <summary>
        /// Positions are local to the rows' parent and come from GetPosInGrid in ListUpdate.
        /// </summary>
        public void SetPos(Vector3 pos)
        {
            if (m_Trans != null)
            {
                m_Trans.localPosition = pos;
            }
        }
    }

    /// <summary>
    /// The detail pane for the selected entry: title, description, receive button, reward icons
    /// laid out in a grid, and an open/close tween. m_Data holds the last entry given to SetData,
    /// which OnReceive and Refresh read back.
    /// </summary>
    private class UIBody
    {
        private const int TWEEN_OPEN = 20;
        private const int TWEEN_CLOSE = 21;
        private const int TWEEN_OPEN_QUICK = 25;
        private const int TWEEN_CLOSE_QUICK = 26;

        private const string RECEIVE_MSG_KEY = "buttonGet";

        /// <summary>
        /// Holds one character reward's data icon, luck icon and count label; the three are cloned
        /// and switched on and off together.
        /// </summary>
        private struct CharaIcon
        {
            public appUICharaDataIcon dataIcon;
            public appUILuckIcon luckIcon;
            public UILabel numLabel;
        }

        private UILabelExt m_Title;
        private UILabelExt m_Message;
        private UIButton m_Button;
        private UILabel m_BtnMessage;


        private UIGrid m_IconsGrid;
        private UIScrollView m_ScrollView;

        private appUiOpenCloseController m_OpenClose;

        private appHomeMissionView.Data m_Data;
        /// <summary>
        /// Starts with the prefab's template icons as entry 0 and grows by cloning in
        /// SetupRewardItems. It never shrinks; slots beyond the current rewards are just
        /// deactivated. m_ItemIcons works the same way.
        /// </summary>
        private List<appHomeMissionView.UIBody.CharaIcon> m_CharaIcons = new List<appHomeMissionView.UIBody.CharaIcon>();
        private List<appUIItemIcon> m_ItemIcons = new List<appUIItemIcon>();


        /// <summary>
        /// Wraps the prefab's CharIcon, Luck and ItemIcon objects as the first slots, with index 0
        /// and no origin, so they keep their place in the hierarchy. It also builds the open/close
        /// controller and forces the open group to its starting pose, so the pane begins closed.
        /// </summary>
        public UIBody(GameObject root)
        {
            m_Title = GameObjectUtil.FindChildComponentAll<UILabelExt>(root, "Title");
            m_Message = GameObjectUtil.FindChildComponentAll<UILabelExt>(root, "Message");
            GameObject button = GameObjectUtil.FindChildAll(root, "Btn_Receive");
            if (button != null)
            {
                m_Button = button.GetComponent<UIButton>();
                m_BtnMessage = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Label");
            }

            // 報酬キャラアイコン
            appUICharaDataIcon chara = SetupCharIcon(GameObjectUtil.FindChildAll(root, "CharIcon"), null, 0);
            appUILuckIcon chaLuck = SetupLuckIcon(GameObjectUtil.FindChildAll(root, "Luck"), null);
            UILabel chaNum = (chara != null) ? GameObjectUtil.FindChildComponentAll<UILabel>(chara.rootObject, "Num") : null;
            appHomeMissionView.UIBody.CharaIcon charaIcon = new CharaIcon();
            charaIcon.dataIcon = chara;
            charaIcon.luckIcon = chaLuck;
            charaIcon.numLabel = chaNum;
            m_CharaIcons.Add(charaIcon);

            // 報酬アイテムアイコン
            m_ItemIcons.Add(SetupItemIcon(GameObjectUtil.FindChildAll(root, "ItemIcon"), null, 0));

            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(root);

            // 開きと閉じを閉じた状態から始める
            NGUITweenList.Group tg = m_OpenClose.TweenList.GetGroup(TWEEN_OPEN);
            if (tg != null && tg.tweens != null)
            {
                foreach (UITweener tw in tg.tweens)
                {
                    tw.ResetToBeginning();
                    tw.Sample(0, false);
                    tw.enabled = false;
                }
            }

            // 報酬 Icon
            GameObject iconBase = GameObjectUtil.FindChildAll(root, "MissonBase");
            if (iconBase != null)
            {
                m_IconsGrid = GameObjectUtil.FindChildComponentAll< UIGrid>(iconBase, "Grid");
            }

            m_ScrollView = GameObjectUtil.FindChildComponentAll<UIScrollView>(root, "ScrollView");
        }

        /// <summary>
        /// All four states report true when there is no controller, so the states waiting on
        /// IsOpened or IsClosed move on at once.
        /// </summary>
        public bool IsOpen { get { return (m_OpenClose != null) ? m_OpenClose.IsOpen : true; } }
        public bool IsClose { get { return (m_OpenClose != null) ? m_OpenClose.IsClose : true; } }
        public bool IsOpened { get { return (m_OpenClose != null) ? m_OpenClose.IsOpened : true; } }
        public bool IsClosed { get { return (m_OpenClose != null) ? m_OpenClose.IsClosed : true; } }

        public appHomeMissionView.Data Data { get { return m_Data; } }


        public void Update()
        {
            if (m_CharaIcons != null)
            {
                foreach (appHomeMissionView.UIBody.CharaIcon cha in m_CharaIcons)
                {
                    appUICharaDataIcon charIcon = cha.dataIcon;
                    if (charIcon != null)
                    {
                        charIcon.Update();
                    }
                }
            }
        }

        /// <summary>
        /// A tween plays only from the closing/closed state, but the scroll position is reset on
        /// every call, including calls while the pane is already open.
        /// </summary>
        public void Open(bool isQuick)
        {
            if (m_OpenClose != null && m_OpenClose.IsClose == true)
            {
                int tweenId = (isQuick == true) ? TWEEN_OPEN_QUICK : TWEEN_OPEN;
                m_OpenClose.Open(tweenId);
            }

            // 開いた時にスクロール位置を戻す
            if (m_ScrollView != null)
            {
                m_ScrollView.ResetPosition();
            }
        }

        public void Close(bool isQuick)
        {
            if (m_OpenClose != null && m_OpenClose.IsOpen == true)
            {
                int tweenId = (isQuick == true) ? TWEEN_CLOSE_QUICK : TWEEN_CLOSE;
                m_OpenClose.Close(tweenId);
            }
        }

        /// <summary>
        /// data must not be null, because data.master is read directly. When the master is null the
        /// method returns without storing m_Data. Otherwise it fills the text, sets up the button,
        /// rebuilds the reward icons, records that the mission was read, and only then stores data.
        /// </summary>
        public void SetData(appHomeMissionView.Data data) 
        {
            appAchievementParam.Data dataM = data.master;
            appNetworkElement.DataAchievement dataU = data.status;
            if (dataM == null)
            {
                return;
            }

            appNetworkElement.DataItem[] rewards = dataM.rewards;

            // タイトル, メッセージ, 報酬
            if (m_Title != null)
            {
                UILabelExtUtil.SetTagText(m_Title, data.title);
            }
            if (m_Message != null)
            {
                UILabelExtUtil.SetTagText(m_Message, data.desc);
            }

            // ボタン範囲, ボタン文字列, ボタン有効無効
            if (m_Button != null)
            {
                // The button is visible only in the Achieved state, so the enabled state and label
                // chosen below matter only then.
                m_Button.gameObject.SetActive(dataU.state == appNetworkElement.DataAchievement.State.Achieved);

                // ローカルデータはここで決める
                bool isEnabled = false;
                string msgStr = string.Empty;

                // A record without a valid server id is handled as local. Only an OpenURL
                // condition enables the button, labelled "buttonChallenge"; any other local entry
                // shows a disabled "buttonReceive" in gray. For server records the button is
                // enabled exactly when the state is Achieved.
                if (appNetworkUtil.IsValidServerId(dataU.id) == false)
                {
                    // ローカルデータ
                    // OpenURLなら挑戦
                    isEnabled = (dataM.conditionType == appAchievementParam.Condition.OpenURL);
                    string msgKey = (isEnabled == true) ? "buttonChallenge" : "buttonReceive";
                    msgStr = appMessageParam.GetString(
                        appMessageParam.Category.UI,
                        "HomeTop",
                        "Mission",
                        msgKey);
                }
                else
                {
                    // サーバデータ
                    isEnabled = (dataU.state == appNetworkElement.DataAchievement.State.Achieved);
                    msgStr = appMessageParam.GetString(
                        appMessageParam.Category.UI,
                        "HomeTop",
                        "Mission",
                        "buttonReceive");
                }

                m_Button.isEnabled = isEnabled;
                if (m_BtnMessage != null)
                {
                    m_BtnMessage.text = msgStr;
                    m_BtnMessage.color = (isEnabled == true) ? Color.white : Color.gray;
                }
            }

            // 報酬
            SetupRewardItems(rewards);

            // ミッション開いたフラグ
            bool isSaveState = false;
            // Records the read in the same list UIItem checks for the New badge. The player data
            // is saved only when the Add call returns true.
            if (appNetworkUtil.IsValidServerId(data.status.achievement_id))
            {
                isSaveState = appPlayerPrefs.AddReadMissionInAchieved(data.Id);
            }
            else
            {
                isSaveState = appPlayerPrefs.AddReadMissionInNotAchieved(data.Id);
            }
            if (isSaveState == true)
            {
                appPlayerPrefs.SavePlayer();
            }

            m_Data = data;
        }

        /// <summary>
        /// Deactivates every slot first, so icons from the previous mission disappear even when
        /// rewards is null. Character rewards then fill m_CharaIcons in order, and other rewards
        /// fill m_ItemIcons. Example: rewards [chara, item, item] with one slot of each kind use
        /// CharaIcon01 and ItemIcon01, and clone ItemIcon02.
        /// </summary>
        private void SetupRewardItems(appNetworkElement.DataItem[] rewards)
        {
            // 一旦全部非表示に
            foreach (appHomeMissionView.UIBody.CharaIcon cha in m_CharaIcons)
            {
                if (cha.dataIcon != null)
                {
                    cha.dataIcon.Deactivate();
                }
                if (cha.luckIcon != null)
                {
                    cha.luckIcon.Deactivate();
                }
                if (cha.numLabel != null)
                {
                    cha.numLabel.gameObject.SetActive(false);
                }
            }
            foreach (appUIItemIcon item in m_ItemIcons)
            {
                if (item != null)
                {
                    item.Deactivate();
                }
            }

            if (rewards == null)
            {
                return;
            }

            // 足りない分はクローンを追加
            int charaReward = 0;
            int itemReward = 0;
            foreach (appNetworkElement.DataItem reward in rewards)
            {
                appCommonParam.ItemType itemType = (appCommonParam.ItemType)reward.item_type;

                if (itemType == appCommonParam.ItemType.CHARA)
                {
                    // A slot is cloned when the number of slots used so far reaches the list size.
                    // Because entry 0 always exists, the second character reward clones entry 0's
                    // data icon and luck icon and places them beside it.
                    if (m_CharaIcons.Count <= charaReward)
                    {
                        appHomeMissionView.UIBody.CharaIcon chaIcon = new CharaIcon();
                        if (m_CharaIcons.Count > 0)
                        {
                            chaIcon.dataIcon = SetupCharIcon(
                                UnityEngine.Object.Instantiate<GameObject>(m_CharaIcons[0].dataIcon.rootObject),
                                m_CharaIcons[0].dataIcon.rootObject,
                                m_CharaIcons.Count);
                            chaIcon.luckIcon = SetupLuckIcon(
                                UnityEngine.Object.Instantiate<GameObject>(m_CharaIcons[0].luckIcon.Root),
                                m_CharaIcons[0].luckIcon.Root);
                            chaIcon.numLabel = (chaIcon.dataIcon != null) ? GameObjectUtil.FindChildComponentAll<UILabel>(chaIcon.dataIcon.rootObject, "Num") : null;
                        }
                        m_CharaIcons.Add(chaIcon);
                    }

                    if (charaReward < m_CharaIcons.Count)
                    {
                        var charaIcon = m_CharaIcons[charaReward];

                        appUICharaDataIcon icon = charaIcon.dataIcon;
                        if (icon != null)
                        {
                            icon.Activate();
                            // Character rewards always show level 1 and luck 1. The count label
                            // reads "x " followed by the formatted count.
                            icon.SetCharaParamId(reward.item_id, true);
                            icon.SetLevel(1);
                        }
                        appUILuckIcon luck = charaIcon.luckIcon;
                        if (luck != null)
                        {
                            luck.Activate();
                            luck.SetLuckValue(1, 0, 0);
                        }
                        UILabel num = charaIcon.numLabel;
                        if (num != null)
                        {
                            num.gameObject.SetActive(true);
                            num.text = "x " + appHomeMissionView.GetItemCountString(reward);
                        }
                    }
                    ++charaReward;
                    continue;
                }

                // Same pattern for item slots, cloned from entry 0; the third slot is named
                // "ItemIcon03".
                if (m_ItemIcons.Count <= itemReward)
                {
                    appUIItemIcon item = SetupItemIcon(
                        UnityEngine.Object.Instantiate<GameObject>(m_ItemIcons[0].Root),
                        m_ItemIcons[0].Root,
                        m_ItemIcons.Count);
                    if (item != null)
                    {
                        m_ItemIcons.Add(item);
                    }
                }

                // Guards the case where cloning returned null and no slot was added.
                if (itemReward < m_ItemIcons.Count)
                {
                    appUIItemIcon item = m_ItemIcons[itemReward];
                    if (item != null)
                    {
                        item.Activate();
                        item.SetItemData(reward);
                        item.SetNumString(appHomeMissionView.GetItemCountString(reward));
                    }
                }
                ++itemReward;
            }

            // 名前順にソートして
            if (m_IconsGrid != null)
            {
                // Reorders every child of the grid by name so Reposition lays them out in that
                // order. "CharaIcon01" sorts before "ItemIcon01", and the two-digit numbers keep
                // "ItemIcon10" after "ItemIcon09".
                List<Transform> childs = new List<Transform>();
                for (int i = 0; i < m_IconsGrid.transform.childCount; ++i)
                {
                    childs.Add(m_IconsGrid.transform.GetChild(i));
                }
                childs.Sort((Transform a, Transform b) => { return string.Compare(a.name, b.name); });
                for (int i = 0; i < childs.Count; ++i)
                {
                    childs[i].SetSiblingIndex(i);
                }

                // 整列かける
                m_IconsGrid.Reposition();
            }
        }

        /// <summary>
        /// Binds the character icon's child objects using the LIST icon type and renames the object
        /// "CharaIcon" plus a two-digit index + 1. When an origin is given, the clone takes the
        /// template's parent and local transform, so it joins the same grid.
        /// </summary>
        private appUICharaDataIcon SetupCharIcon(GameObject obj, GameObject origin, int index)
        {
            appUICharaDataIcon ret = new appUICharaDataIcon(obj, appUICharaDataIcon.IconType.LIST);
            if (ret != null)
            {
                appUICharaIcon icon = ret.charaIcon;
                if (icon != null)
                {
                    icon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty);
                }

                ret.SetLevelLabel("LvLabel");
                ret.SetLvMaxObject("Max");
                ret.SetLvMaxWithTas("MaxRainbow");
                ret.ChangeDispType(appUICharaDataIcon.DispType.LEVEL);
            }
            if (obj != null)
            {
                obj.transform.name = "CharaIcon" + (index + 1).ToString("00");
                if (origin != null)
                {
                    obj.transform.parent = origin.transform.parent;
                    obj.transform.localPosition = origin.transform.localPosition;
                    obj.transform.localScale = origin.transform.localScale;
                    obj.transform.localRotation = origin.transform.localRotation;
                }
            }
            return ret;
        }

        /// <summary>
        /// Unlike the other two setups, this one does not rename the object, so a cloned luck icon
        /// keeps the name Instantiate gave it.
        /// </summary>
        private appUILuckIcon SetupLuckIcon(GameObject obj, GameObject origin)
        {
            appUILuckIcon luckIcon = new appUILuckIcon(obj, false);
            if (luckIcon != null)
            {
                luckIcon.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "ExtLuck", "ExtLuckMax");
            }
            if (obj != null && origin != null)
            {
                obj.transform.parent = origin.transform.parent;
                obj.transform.localPosition = origin.transform.localPosition;
                obj.transform.localScale = origin.transform.localScale;
                obj.transform.localRotation = origin.transform.localRotation;
            }
            return luckIcon;
        }

        /// <summary>
        /// Binds the "Item" sprite and the "Num" label with the "x " prefix, renames the object
        /// "ItemIcon" plus a two-digit index + 1, and copies the template's parent and local
        /// transform when an origin is given.
        /// </summary>
        private appUIItemIcon SetupItemIcon(GameObject obj, GameObject origin, int index)
        {
            appUIItemIcon ret = new appUIItemIcon(obj);
            if (ret != null)
            {
                ret.SetMainSprite("Item");
                ret.SetNumLabel("Num");
                ret.SetNumPrefix("x ");
            }
            if (obj != null)
            {
                obj.transform.name = "ItemIcon" + (index + 1).ToString("00");
                if (origin != null)
                {
                    obj.transform.parent = origin.transform.parent;
                    obj.transform.localPosition = origin.transform.localPosition;
                    obj.transform.localScale = origin.transform.localScale;
                    obj.transform.localRotation = origin.transform.localRotation;
                }
            }
            return ret;
        }

        private string GetMessageText(appHomeMissionView.Data data, appNetworkElement.DataItem[] rewards)
        {
            if (data == null)
            {
                return string.Empty;
            }

            if (rewards == null || rewards.Length <= 0)
            {
                return string.Empty;
            }

            appAchievementParam.Data dataM = data.master;
            if (dataM == null)
            {
                return string.Empty;
            }

            // メッセージパラメータ
            string msg = appMessageParam.GetString(
                appMessageParam.Category.UI,
                "Achievement",
                "Desc",
                dataM.messageKey);

            // 主にConditionを参照して置き換え

            switch(dataM.conditionType)
            {
                case appAchievementParam.Condition.QuestClear:
                case appAchievementParam.Condition.MultiGuestClear:
                    int[] conditionValues = dataM.conditionValues;
                    if (conditionValues != null)
                    {
                        if (conditionValues.Length > 0)
                        {
                            int questId = conditionValues[0];
                            appStageParam.QuestData quest = appStageParam.GetQuestData(questId.ToString());
                            appStageParam.Data dataStage = (quest != null) ? appStageParam.GetData((int)quest.GetStageId()) : null;

                            // 置き換え文
                            string condQuestName = string.Empty;
                            string condCategoryName = string.Empty;
                            if (dataStage != null)
                            {
                                condQuestName += dataStage.GetName() + " ";
                            }

                            if (quest != null)
                            {
                                condQuestName += quest.GetName();

                                // ハードクリアが求められる場合もあるので付け足し
                                switch (dataStage.GetCategory())
                                {
                                    case appCommonParam.StageCategory.NORMAL:
                                    case appCommonParam.StageCategory.HARD:
                                        string headder = appMessageParam.GetString(
                                            appMessageParam.Category.UI,
                                            "Achievement",
                                            "Suport",
                                            "mode_prefix");
                                        string category = appMessageParam.GetString(
                                            appMessageParam.Category.UI,
                                            "HomeTop",
                                            "StageCategory",
                                            dataStage.GetCategory().ToString());
                                        condCategoryName = headder + category;
                                        break;
                                }
                            }
                        
                            // ステージ値適用
                            msg = msg.Replace("<quest1>", condQuestName);
                            msg = msg.Replace("<mode1>", condCategoryName);
                        }

                        // クリア回数
                        if (conditionValues.Length > 1)
                        {
                            int clearTimes = conditionValues[1];
                            msg = msg.Replace("<n1>", clearTimes.ToString());
                        }
                    }

                    // タグ置換え
                    // <reward>
                    // <item>
                    // <item_n>
                    // <suffix>
                    string rewardString = string.Empty;
                    string rewardMsgTmp = appMessageParam.GetString(
                        appMessageParam.Category.UI,
                        "Achievement",
                        "Suport",
                        "reward");
                    for (int i = 0; rewards != null && i < rewards.Length; ++i)
                    {
                        string rewardStr = rewardMsgTmp;

                        // <reward>
                        string itemName = appHomeMissionView.GetItemName(rewards[i], true);
                        string itemNum = appHomeMissionView.GetItemCountString(rewards[i]);
                        string suffix = appMessageParam.GetString(
                            appMessageParam.Category.UI,
                            "Common",
                            "Suffix",
                            ((appCommonParam.ItemType)rewards[i].item_type).ToString());

                        rewardStr = rewardStr.Replace("<item>", itemName);
                        rewardStr = rewardStr.Replace("<item_n>", itemNum);
                        rewardStr = rewardStr.Replace("<suffix>", suffix);

                        rewardString += rewardStr + "\n";
                    }
                    msg = msg.Replace("<reward>", rewardString);
                    break;

                case appAchievementParam.Condition.MultiQuestClear:
                    // condValueに表示すべき値がきてる感じ
                    int[] cValues = dataM.conditionValues;

                    for (int i = 0; cValues != null && i < cValues.Length; ++i)
                    {
                        msg = msg.Replace("<n" + (i + 1) + ">", cValues[i].ToString());
                    }

                    // タグ置換え
                    // <reward>
                    // <item>
                    // <item_n>
                    // <suffix>
                    string reward = string.Empty;
                    string rewardMsg = appMessageParam.GetString(
                        appMessageParam.Category.UI,
                        "Achievement",
                        "Suport",
                        "reward");
                    for (int i = 0; rewards != null && i < rewards.Length; ++i)
                    {
                        string rewardStr = rewardMsg;

                        string itemName = appHomeMissionView.GetItemName(rewards[i], true);
                        string itemNum = appHomeMissionView.GetItemCountString(rewards[i]);
                        string suffix = appMessageParam.GetString(
                            appMessageParam.Category.UI,
                            "Common",
                            "Suffix",
                            ((appCommonParam.ItemType)rewards[i].item_type).ToString());

                        rewardStr = rewardStr.Replace("<item>", itemName);
                        rewardStr = rewardStr.Replace("<item_n>", itemNum);
                        rewardStr = rewardStr.Replace("<suffix>", suffix);

                        reward += rewardStr + "\n";
                    }
                    msg = msg.Replace("<reward>", reward);
                    break;

                case appAchievementParam.Condition.AttainUnitLevelMax:
                case appAchievementParam.Condition.EvolveUnit:
                    int[] condValues = dataM.conditionValues;
                    if (condValues != null)
                    {
                        if (condValues.Length > 0)
                        {
                            int rarity = condValues[0];
                            msg = msg.Replace("<rare1>", rarity.ToString());
                        }
                        if (condValues.Length > 1)
                        {
                            int num = condValues[1];
                            msg = msg.Replace("<n1>", num.ToString());
                        }
                    }
                    break;

                default:
                    // 決められた場所
                    // <n1>
                    // <n2>
                    // <n3>
                    // アチーブの説明文に入っている感じ
                    int[] condValue = dataM.conditionValues;
                    for (int i = 0; condValue != null && i < condValue.Length; ++i)
                    {
                        msg = msg.Replace("<n" + (i + 1) + ">", condValue[i].ToString());
                    }
                    break;
            }

            // 報酬の個別タグ
            for (int i = 0; rewards != null && i < rewards.Length; ++i)
            {
                string itemName = appHomeMissionView.GetItemName(rewards[i], true);
                string num = appHomeMissionView.GetItemCountString(rewards[i]);
                string suffix = appMessageParam.GetString(
                    appMessageParam.Category.UI,
                    "Common",
                    "Suffix",
                    ((appCommonParam.ItemType)rewards[i].item_type).ToString());

                msg = msg.Replace("<item" + (i + 1) + ">", itemName);
                msg = msg.Replace("<item" + (i + 1) + "_n>", num);
                msg = msg.Replace("<suffix" + (i + 1) + ">", suffix);
            }

            return msg;
        }
    }


    /// <summary>
    /// Entries of the current mode, in display order. It is reassigned by GetDispDatas in many
    /// places. The scroll onDrag lambda reads this field each time it runs, so it always uses the
    /// latest list.
    /// </summary>
    private List<appHomeMissionView.Data> m_Datas = new List<appHomeMissionView.Data>();
    /// <summary>
    /// Mission ids that currently have a bound row, kept sorted and without duplicates. It has to
    /// be cleared together with every DisableAllItem call.
    /// </summary>
    private List<int> m_VisibleList = new List<int>();

    /// <summary>
    /// Number of row objects cloned, pooled and bound to buttons. When more entries than this are
    /// visible at once, the extra entries get no row until one is freed.
    /// </summary>
    private const int ITEM_MAX = 7;
    private appUIButtonContainer m_BtnContainer;
    private appUiOpenCloseController m_OpenClose;
    private appHomeMissionView.UIMission m_UI;
    private appHomeMissionView.ViewMode m_Mode;
    /// <summary>
    /// Mission id to highlight; ListUpdate reapplies it to any row it rebinds, so the highlight
    /// follows the mission while scrolling.
    /// </summary>
    private int m_SelectedId = 0;

    /// <summary>
    /// Mission to load into the body after bodyClose finishes. StateBodyClose_Main goes to bodyOpen
    /// only when IsValidServerId accepts this value, and StateBodyOpen_Begin resets it to 0 once it
    /// has been used.
    /// </summary>
    private int m_NewOpenId = 0;
    /// <summary>
    /// Position of the selected mission in m_Datas, stored on selection. OnReceiveSuccess uses it
    /// to choose the mission that takes its place. It starts at -1.
    /// </summary>
    private int m_CurrentIndex = -1;
    /// <summary>
    /// Master id of the local OpenURL mission last opened. OnActiveEnable starts callAPI while it
    /// is valid, and only a successful achieve response resets it to 0.
    /// </summary>
    private int m_JumpURLAchieveId = 0;
    /// <summary>
    /// achievement_id of the record being received; after success it picks the master whose rewards
    /// the result window lists.
    /// </summary>
    private int m_ReceiveId = 0;

    /// <summary>
    /// Set after a successful receive. It makes bodyClose close the body and list instantly, and
    /// makes bodyOpen rebuild all rows once the list is closed. StateBodyOpen_Begin clears it every
    /// time it runs.
    /// </summary>
    private bool m_IsRefreshWithList = false;


    /// <summary>
    /// Marks the home-mission beginner flag as set and saves only when the setter reports a change.
    /// </summary>
    public appHomeMissionView(string id) : base(id)
    {
        bool isSave = false;

        // はじめて開いた状態にする
        isSave |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.HOME_MISSION, true);

        if (isSave == true)
        {
            appPlayerPrefs.SaveBeginnerSupport();
        }
    }


    /// <summary>
    /// Registers the touch handlers and the custom states; callAPI is the only state with an end
    /// handler. The reward template is read here, before StateLoad_End calls Setup, because
    /// building entries reads it.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        touchEvent.Initialize((int)appHomeMissionView.TouchEvent.MAX);

        // タッチ関係初期化
        touchEvent.SetProcess(0, appHomeMissionView.TouchEvent.RETURN, new sysEventController.EventProcess(OnTouchReturn));
        touchEvent.SetProcess(0, appHomeMissionView.TouchEvent.SELECT, new sysEventController.EventProcess(OnSelect));
        touchEvent.SetProcess(0, appHomeMissionView.TouchEvent.RECEIVE, new sysEventController.EventProcess(OnReceive));
        touchEvent.SetProcess(0, appHomeMissionView.TouchEvent.MODE_CHANGE, new sysEventController.EventProcess(OnModeChange));

        m_State.AddState("bodyOpen", new sysStateMachine.StateMethod(this.StateBodyOpen_Begin), new sysStateMachine.StateMethod(this.StateBodyOpen_Main), null);
        m_State.AddState("bodyClose", new sysStateMachine.StateMethod(this.StateBodyClose_Begin), new sysStateMachine.StateMethod(this.StateBodyClose_Main), null);

        m_State.AddState("activeOpen", new sysStateMachine.StateMethod(this.StateActiveOpen_Begin), new sysStateMachine.StateMethod(this.StateActiveOpen_Main), null);
        m_State.AddState("activeClose", new sysStateMachine.StateMethod(this.StateActiveClose_Begin), new sysStateMachine.StateMethod(this.StateActiveClose_Main), null);

        m_State.AddState("receivedOpen", new sysStateMachine.StateMethod(this.StateReceivedOpen_Begin), new sysStateMachine.StateMethod(this.StateReceivedOpen_Main), null);
        m_State.AddState("receivedClose", new sysStateMachine.StateMethod(this.StateReceivedClose_Begin), new sysStateMachine.StateMethod(this.StateReceivedClose_Main), null);

        m_State.AddState("callAPI", new sysStateMachine.StateMethod(this.StateCallAPI_Begin), new sysStateMachine.StateMethod(this.StateCallAPI_Main), new sysStateMachine.StateMethod(this.StateCallAPI_End));

        // Missionの文字テンプレ
        m_RewardMsgTmp = appMessageParam.GetString(
            appMessageParam.Category.UI,
            "Achievement",
            "Suport",
            "reward");
    }

    /// <summary>
    /// The order matters: entries first, because UIMission opens or closes the list based on them;
    /// then the clones, because ObjectsSetup looks up Mission01 and onward by name; then event
    /// binding, which needs those buttons to exist.
    /// </summary>
    private void Setup()
    {
        m_Datas = GetDispDatas(appPlayerPrefs.achievement, m_Mode);
        CreateClone();
        ObjectsSetup();
        BindEvent();
    }

    /// <summary>
    /// Renames the template "Misson" to Mission01 and duplicates it ITEM_MAX times. Each returned
    /// object is named by its index starting at Mission01, parented beside the template and stacked
    /// one unit lower per index; ListUpdate sets the real positions later.
    /// </summary>
    private void CreateClone()
    {
        GameObject missionObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Misson", true);
        if (missionObj != null)
        {
            missionObj.name = "Mission01";
            GameObject[] missons = appUIUtil.DuplicateObject(missionObj, ITEM_MAX);
            for (int i = 0; missons != null && i < missons.Length; ++i)
            {
                missons[i].name = "Mission" + (i + 1).ToString("00");
                missons[i].transform.parent = missionObj.transform.parent;
                missons[i].transform.localPosition = Vector3.down * i;
                missons[i].transform.localScale = Vector3.one;
                missons[i].transform.localRotation = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// Builds the list controller and hooks the scroll's onDrag to ListUpdate, so rows are bound
    /// and released while dragging. Every grid in the prefab, inactive ones included, is then
    /// repositioned once.
    /// </summary>
    private void ObjectsSetup()
    {
        m_UI = new appHomeMissionView.UIMission(m_BtnContainer.RootObject, m_Datas, ITEM_MAX);
        if (m_UI != null)
        {
            m_UI.SetMode(m_Mode);
        }
        UIScrollViewExt list = m_UI.ScrollView;
        if (list != null)
        {
            list.onDrag = () => { ListUpdate(m_Datas); };
        }

        // gridの整列
        UIGrid[] grids = m_BtnContainer.RootObject.GetComponentsInChildren<UIGrid>(true);
        if (grids != null)
        {
            foreach (UIGrid grid in grids)
            {
                grid.Reposition();
            }
        }
    }

    /// <summary>
    /// "Close" and "Btn_Return" both raise RETURN. Each row button carries its loop index as
    /// "itemId", the same value UIMission assigned as that row's ItemId.
    /// </summary>
    private void BindEvent()
    {
        m_BtnContainer.BindButtonToEvent("Close", appHomeMissionView.TouchEvent.RETURN);
        m_BtnContainer.BindButtonToEvent("Btn_Return", appHomeMissionView.TouchEvent.RETURN);
        m_BtnContainer.BindButtonToEvent("Btn_Receive", appHomeMissionView.TouchEvent.RECEIVE);
        m_BtnContainer.BindButtonToEvent("Btn_ToCompletion", appHomeMissionView.TouchEvent.MODE_CHANGE);

        for (int i = 0; i < ITEM_MAX; ++i)
        {
            UIButton target = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, "Mission" + (i + 1).ToString("00"));
            if (target == null)
            {
                continue;
            }

            UIButtonViewMessage msg = m_BtnContainer.BindButtonToEvent(target, appHomeMissionView.TouchEvent.SELECT);
            if (msg != null)
            {
                msg.values.SetField("itemId", i);
            }
        }
    }

    public override void Release()
    {
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        base.Release();
    }

    /// <summary>
    /// Binds pooled rows to whichever entries are visible. For each entry index it computes the
    /// cell position and compares visibility with m_VisibleList. Unchanged visible entries are
    /// moved into place, newly visible ones take pool[0], and newly hidden ones release their row.
    /// Finally the back widget is resized to span every entry so the scroll range fits. An empty
    /// list shrinks the back widget to zero, opens the empty label and closes the list.
    /// </summary>
    private void ListUpdate(List<appHomeMissionView.Data> datas)
    {
        if (m_UI == null)
        {
            return;
        }

        appUIScrollLoopView scroll = m_UI.ScrollLoop;
        UIGrid grid = m_UI.ScrollGrid;
        if (scroll == null || grid == null)
        {
            return;
        }

        // 空を表示
        if (datas == null || datas.Count <= 0)
        {
            // 空になったら0に変更
            if (scroll.IsEqualSize(Vector2.zero) == false)
            {
                scroll.ResizeBackWidget(Vector2.zero);
            }
            m_UI.EmptyOpen(m_Mode);
            m_UI.ListClose(false);
            return;
        }
        m_UI.EmptyClose();

        Vector3 posInGrid = Vector3.zero;
        Vector3 gridPos = grid.transform.localPosition;
        // IsVisible below receives twice this vector as the cell extent; for example, a 400×100
        // cell passes (800, 200).
        Vector3 gridCellSizeHalf = new Vector3(grid.cellWidth, grid.cellHeight, 0.0f);

        // データ数は無限に増えないので そのままでいい
        for (int i = 0; i < datas.Count; ++i)
        {
            posInGrid = GetPosInGrid(i, grid, 0);

            // Visible判定
            bool isVisible = scroll.IsVisible(posInGrid + gridPos, gridCellSizeHalf * 2);
            // Whether this mission already has a bound row, according to m_VisibleList.
            bool isInActive = (m_VisibleList.FindIndex((int o) => { return o == datas[i].Id; }) >= 0);

            // 変わらない分岐
            if (isVisible == isInActive)
            {
                if (isVisible == true)
                {
                    appHomeMissionView.UIItem item = m_UI.GetItemInActive(datas[i].Id);
                    if (item != null)
                    {
                        item.SetPos(posInGrid);
                    }
                }
                continue;
            }

            if (isVisible == true)
            {
                // 非表示のものがあれば使う
                if (m_UI.DisableItems.Count > 0)
                {
                    // A newly visible entry is bound only when the pool has a free row; otherwise
                    // it stays unbound until another row is released.
                    appHomeMissionView.UIItem tmpItem = m_UI.DisableItems[0];
                    if (tmpItem == null)
                    {
                        continue;
                    }

                    tmpItem.SetItemData(datas[i]);
                    tmpItem.SetActive(true);
                    tmpItem.SetPos(posInGrid);
                    // Rows are highlighted from m_SelectedId, so a recycled row shows the right
                    // selection.
                    tmpItem.SetSelectActive(datas[i].Id == m_SelectedId);
                    m_UI.ActivateItem(tmpItem);
                    AddVisibleList(datas[i].Id);
                }
            }
            else
            {
                // Activeから非表示に移行する分岐

                appHomeMissionView.UIItem tmpItem = m_UI.GetItemInActive(datas[i].Id);
                if (tmpItem == null)
                {
                    continue;
                }

                tmpItem.SetItemData(null);
                m_UI.DisableItem(tmpItem);
                RemoveVisibleList(datas[i].Id);
            }
        }

        // The back widget size depends only on the entry count and the grid, so scrolling can
        // reach every entry even though only pooled rows exist.
        Vector2 backSize = appUIUtil.GetBackWidgetSize(datas.Count, grid);
        if (scroll.IsEqualSize(backSize) == false)
        {
            scroll.ResizeBackWidget(backSize);
        }
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, appHomeMissionView.RESOURCE_PATH, null));
    }

    /// <summary>
    /// Builds the button container from the loaded asset and the open/close controller for the
    /// whole root, runs Setup, and then forces tween group 0 to its starting pose so the panel
    /// stays closed until StateOpen_Main opens it.
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
        sysAssetLoader.RequestInfo assetRequest = m_Requests.Get(GetId());

        if (assetRequest != null)
        {
            m_BtnContainer = appUIUtil.SetupButtonContainer(assetRequest, GetId());
            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(m_BtnContainer.RootObject);

            Setup();

            // 開きと閉じを閉じた状態から始める
            NGUITweenList.Group tg = m_OpenClose.TweenList.GetGroup(0);
            if (tg != null && tg.tweens != null)
            {
                foreach (UITweener tw in tg.tweens)
                {
                    tw.ResetToBeginning();
                    tw.Sample(0, false);
                    tw.enabled = false;
                }
            }
        }
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
    }
    /// <summary>
    /// proc 0 waits until the state has run for more than 0.2 s. proc 10 opens the panel, resets
    /// the scroll and shows the first entry or the empty label. proc 20 waits for the open tween to
    /// finish before requesting main, and proc 100 does nothing afterwards.
    /// </summary>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        switch(state.proc)
        {
            case 0:
                // Home側でカメラ情報を固定させているので、
                // Home ← Missionのときのクロスフェードのタイミングを合わせる
                if (state.time > 0.2f)
                {
                    state.proc = 10;
                }
                break;

            case 10:
                m_OpenClose.Open();

                if (m_UI != null)
                {
                    // スクロール位置初期化
                    m_UI.ScrollReset();

                    // 先頭のデータを表示
                    if (m_Datas.Count > 0)
                    {
                        // m_SelectedId is set before ListUpdate runs, so the row ListUpdate binds
                        // for the first entry comes up highlighted.
                        int firstId = m_Datas[0].Id;
                        m_UI.SelectFromId(firstId);
                        m_SelectedId = firstId;

                        // データ割り当て, 開き
                        if (m_UI.Body != null)
                        {
                            // The body is filled before the row, so the read flag is recorded
                            // first and the row's New badge is already off when the row is
                            // refreshed.
                            m_UI.Body.SetData(m_Datas[0]);
                            m_UI.Body.Open(false);

                            appHomeMissionView.UIItem item = m_UI.GetItemInActive(firstId);
                            if (item != null)
                            {
                                item.SetItemData(m_Datas[0]);
                            }
                        }

                        ListUpdate(m_Datas);
                    }
                    else
                    {
                        // ミッションなし表示
                        m_UI.EmptyOpen(m_Mode);
                    }
                }

                state.proc = 20;
                break;

            case 20:
                if (m_OpenClose.IsOpened)
                {
                    state.RequestState("main");
                    state.proc = 100;
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Hides the home characters while the panel is shown; OnTouchReturn shows them again.
    /// </summary>
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;

        // キャラ非表示
        appHomeCharaManager.instance.SetDisp(false);
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
        m_OpenClose.Close();
    }
    /// <summary>
    /// Goes to idle once the close tween has finished.
    /// </summary>
    protected override void StateClose_Main(sysStateMachine state)
    {
        if (m_OpenClose.IsClosed)
        {
            state.RequestState("idle");
        }
    }
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;
    }

    /// <summary>
    /// Advances the rows' scrolling text and the body's character icons each frame while in main.
    /// </summary>
    protected override void StateMain_Main(sysStateMachine state)
    {
        if (m_UI != null)
        {
            m_UI.Update(sysTimerManager.DeltaTime);
        }
    }

    /// <summary>
    /// During a refresh, and only once the list has fully closed, all rows are rebound to the new
    /// data, the scroll is clamped, the list is quickly reopened and m_NewOpenId is highlighted.
    /// Then, if the body is closed, it is filled with that mission, the mission's row is refreshed
    /// and m_NewOpenId is cleared. When no entry has that id, the body reopens with its previous
    /// content.
    /// </summary>
    private void StateBodyOpen_Begin(sysStateMachine state)
    {
        if (m_IsRefreshWithList == true && m_UI.IsListClosed() == true)
        {
            // リスト閉じ終わってるときはリストの更新をかけてしまう
            m_UI.DisableAllItem();
            m_VisibleList.Clear();

            ListUpdate(m_Datas);

            // ここで 再表示に伴う背景のリサイズで Viewに映りこんでいる可能性があるので戻す
            // 即時ならリサイズ演出はなし
            m_UI.RestrictWithinBounds();

            // 中身開き
            m_UI.ListOpen(true);

            // 選択しなおす
            m_UI.SelectFromId(m_NewOpenId);
            m_SelectedId = m_NewOpenId;
        }

        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body != null && body.IsClosed)
        {
            // 対応するデータ探して書き込んで
            appHomeMissionView.Data data = m_Datas.Find((appHomeMissionView.Data o) => { return o.Id == m_NewOpenId; });
            if (data != null)
            {
                body.SetData(data);

                appHomeMissionView.UIItem item = m_UI.GetItemInActive(data.Id);
                if (item != null)
                {
                    item.SetItemData(data);
                }

                m_NewOpenId = 0;
            }


            // 開く
            body.Open(m_IsRefreshWithList);
        }

        m_IsRefreshWithList = false;
    }
    /// <summary>
    /// Returns to main as soon as the body has opened, or at once when there is no body; the rows
    /// keep updating meanwhile.
    /// </summary>
    private void StateBodyOpen_Main(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body == null || body.IsOpened)
        {
            state.RequestState("main");
        }

        if (m_UI != null)
        {
            m_UI.Update(sysTimerManager.DeltaTime);
        }
    }

    /// <summary>
    /// During a refresh the body and list close with the quick tweens; an ordinary selection closes
    /// only the body, with the normal tween.
    /// </summary>
    private void StateBodyClose_Begin(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body != null && body.IsOpened)
        {
            // 一覧更新するときは即時で閉じる
            body.Close(m_IsRefreshWithList);
        }

        // リストの更新をかけるときは完全に閉じてしまう
        if (m_IsRefreshWithList == true)
        {
            m_UI.ListClose(true);
        }
    }
    /// <summary>
    /// Once the body is closed, the next state depends on whether a mission is waiting in
    /// m_NewOpenId.
    /// </summary>
    private void StateBodyClose_Main(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body == null || body.IsClosed)
        {
            // 次に開くデータがあるならbodyOpen状態へ
            string requestStateName = appNetworkUtil.IsValidServerId(m_NewOpenId) ? "bodyOpen" : "main";
            state.RequestState(requestStateName);
        }
    }

    /// <summary>
    /// Switches to ACTIVE, rebuilds the entries, resets the scroll and the button label, and
    /// rebinds the rows. It then opens the list and a body for the first entry, or shows the empty
    /// label. Input was turned off by the close state and is turned back on in the Main step.
    /// </summary>
    private void StateActiveOpen_Begin(sysStateMachine state)
    {
        m_Mode = appHomeMissionView.ViewMode.ACTIVE;
        m_Datas = GetDispDatas(appPlayerPrefs.achievement, m_Mode);

        m_UI.ScrollReset();
        m_UI.SetMode(m_Mode);
        Refresh(m_Datas);

        if (m_Datas.Count > 0)
        {
            m_UI.ListOpen(false);
            if (m_UI.Body != null)
            {
                m_UI.Body.SetData(m_Datas[0]); // 一発目
                m_UI.Body.Open(false);

                m_SelectedId = m_Datas[0].Id;
                m_UI.SelectFromId(m_SelectedId);

                appHomeMissionView.UIItem item = m_UI.GetItemInActive(m_SelectedId);
                if (item != null)
                {
                    item.SetItemData(m_Datas[0]);
                }
            }
        }
        else
        {
            // 空表示
            m_UI.EmptyOpen(m_Mode);
        }
    }
    /// <summary>
    /// With no entries it goes back to main at once instead of waiting for a body that never opens.
    /// </summary>
    private void StateActiveOpen_Main(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body == null || body.IsOpened || m_Datas.Count <= 0)
        {
            m_State.RequestState("main");
            OnInputEnable();
        }
    }

    /// <summary>
    /// First half of the switch to RECEIVED: closes the body, list and empty label and disables
    /// input. StateActiveClose_Main then moves on to receivedOpen once the body has closed.
    /// </summary>
    private void StateActiveClose_Begin(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body != null && body.IsOpened == true)
        {
            body.Close(false);
        }
        m_UI.ListClose(false);
        m_UI.EmptyClose();

        OnInputDisable();
    }
    private void StateActiveClose_Main(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body == null || body.IsClosed)
        {
            m_State.RequestState("receivedOpen");
        }
    }

    /// <summary>
    /// The RECEIVED counterpart of StateActiveOpen_Begin, with the same steps and the same
    /// empty-list handling.
    /// </summary>
    private void StateReceivedOpen_Begin(sysStateMachine state)
    {
        m_Mode = appHomeMissionView.ViewMode.RECEIVED;
        m_Datas = GetDispDatas(appPlayerPrefs.achievement, m_Mode);

        m_UI.ScrollReset();
        m_UI.SetMode(m_Mode);
        Refresh(m_Datas);

        if (m_Datas.Count > 0)
        {
            m_UI.ListOpen(false);
            if (m_UI.Body != null)
            {
                m_UI.Body.SetData(m_Datas[0]); // 一発目
                m_UI.Body.Open(false);

                m_SelectedId = m_Datas[0].Id;
                m_UI.SelectFromId(m_SelectedId);

                appHomeMissionView.UIItem item = m_UI.GetItemInActive(m_SelectedId);
                if (item != null)
                {
                    item.SetItemData(m_Datas[0]);
                }
            }
        }
        else
        {
            // 空表示
            m_UI.EmptyOpen(m_Mode);
        }
    }
    /// <summary>
    /// As in StateActiveOpen_Main, an empty list returns to main without waiting for the body.
    /// </summary>
    private void StateReceivedOpen_Main(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body == null || body.IsOpened || m_Datas.Count <= 0)
        {
            m_State.RequestState("main");
            OnInputEnable();
        }
    }

    /// <summary>
    /// First half of the switch back to ACTIVE: mirrors StateActiveClose_Begin and hands over to
    /// activeOpen.
    /// </summary>
    private void StateReceivedClose_Begin(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body != null && body.IsOpened == true)
        {
            body.Close(false);
        }
        m_UI.ListClose(false);
        m_UI.EmptyClose();

        OnInputDisable();
    }
    private void StateReceivedClose_Main(sysStateMachine state)
    {
        appHomeMissionView.UIBody body = (m_UI != null) ? m_UI.Body : null;
        if (body == null || body.IsClosed)
        {
            m_State.RequestState("activeOpen");
        }
    }

    /// <summary>
    /// Sends the achieve request for the mission whose URL was opened, shows the loading overlay
    /// and disables input. The response callbacks request main, which runs StateCallAPI_End. An
    /// invalid id goes straight back to main without a request.
    /// </summary>
    private void StateCallAPI_Begin(sysStateMachine state)
    {
        // アチーブメント達成を送信
        if (appNetworkUtil.IsValidServerId(m_JumpURLAchieveId) == false)
        {
            state.RequestState("main");
            return;
        }

        appNetElm_AchievementAchieve.Request reqArg = new appNetElm_AchievementAchieve.Request();

        if (reqArg == null)
        {
            state.RequestState("main");
            return;
        }

        reqArg.achievement_id = m_JumpURLAchieveId;
        appNetElm_AchievementAchieve achveElm = new appNetElm_AchievementAchieve(reqArg);

        if (achveElm != null)
        {
            if (NGUILoading.HasInstance() == false)
            {
                NGUILoading.Create("connecting", false);
            }

            OnInputDisable();

            achveElm.OnSuccess = OnAchievementAchieveSuccess;
            achveElm.OnErrBegin = OnAchievementAchieveErrorBegin;
            achveElm.OnError = OnAchievementAchieveError;

            appNetwork.instance.RequestAdd(achveElm);
        }
        else
        {
            state.RequestState("main");
        }
    }
    /// <summary>
    /// Intentionally empty: the state waits here until a network callback requests main.
    /// </summary>
    private void StateCallAPI_Main(sysStateMachine state)
    {
    }
    /// <summary>
    /// Rebuilds the entries for the current mode and the rows, turns input back on and removes the
    /// overlay if one is still there.
    /// </summary>
    private void StateCallAPI_End(sysStateMachine state)
    {
        m_Datas = GetDispDatas(appPlayerPrefs.achievement, m_Mode);
        Refresh(m_Datas);

        OnInputEnable();
        if (NGUILoading.HasInstance() == true)
        {
            NGUILoading.Destroy();
        }
    }

    /// <summary>
    /// While a jump id is pending, becoming active again starts the achieve request before anything
    /// else.
    /// </summary>
    public override void OnActiveEnable()
    {
        base.OnActiveEnable();
        if (appNetworkUtil.IsValidServerId(m_JumpURLAchieveId))
        {
            // jump先のIDがあるなら先に通信すすめるよ
            m_State.RequestState("callAPI");
        }
    }

    protected override bool OnTouchReturn(sysEventController.Message msg)
    {
        appSoundManager.instance.PlaySE("btnBack", 1f);
        appHomeCharaManager.instance.SetDisp(true);

        return base.OnTouchReturn(msg);
    }

    /// <summary>
    /// Accepted only in main. The tapped row's pool index is read from "itemId"; tapping the row
    /// that is already highlighted does nothing. Otherwise the row is highlighted, bodyClose
    /// starts, and the mission becomes both the next body content and the selection, with its index
    /// kept for OnReceiveSuccess. It returns false on every path.
    /// </summary>
    private bool OnSelect(sysEventController.Message msg)
    {
        if (m_State.GetCurrentStateName() != "main")
        {
            return false;
        }

        sysValue itemData;
        if (msg.valueList.TryGetField("itemId", out itemData))
        {
            // ボタン位置トレース
            int itemId = itemData.v_int;

            bool isSelected = m_UI.IsSelected(itemId);
            if (isSelected == true)
            {
                // 選択済みなら何もしない
                return false;
            }

            if (m_UI != null)
            {
                int missionId = m_UI.SelectFromItemId(itemId);

                // アニメーション開始
                m_State.RequestState("bodyClose");

                // アニメーション後処理
                m_NewOpenId = missionId; // 開く際に取得するデータID
                m_SelectedId = missionId;

                // 選択したIDからIndexを逆算
                if (m_Datas != null && m_Datas.Count > 0)
                {
                    m_CurrentIndex = m_Datas.FindIndex((appHomeMissionView.Data o) => { return o.Id == missionId; });
                }
            }

            appSoundManager.instance.PlaySE("btnNext", 1f);
        }
        return false;
    }

    /// <summary>
    /// Accepted only in main. For a local entry it remembers the master id for callAPI and opens
    /// the URL built from conditionString in the external browser. For a server entry it sends the
    /// receive request with the record's id and keeps its achievement_id for the result window. The
    /// overlay and the disabled input stay until a callback clears them.
    /// </summary>
    private bool OnReceive(sysEventController.Message msg)
    {
        if (m_State.GetCurrentStateName() != "main")
        {
            return false;
        }

        if (m_UI == null || m_UI.Body == null)
        {
            return false;
        }

        int id = m_UI.Body.Data.Id;
        appHomeMissionView.Data data = m_Datas.Find((appHomeMissionView.Data o) => { return o.Id == id; });
        if (data != null)
        {
            appNetworkElement.DataAchievement achievement = data.status;

            if (appNetworkUtil.IsValidServerId(achievement.id) == false)
            {
                // ローカルデータなら
                appAchievementParam.Data achievementParam = data.master;
                if (achievementParam == null)
                {
                    return false;
                }

                // The id is stored before the URL is checked, so it stays pending even when no URL
                // results.
                m_JumpURLAchieveId = achievementParam.id;

                string url = appUIUtil.ChangeURL(achievementParam.conditionString);
                if (string.IsNullOrEmpty(url))
                {
                    return false;
                }

                Application.OpenURL(url);

                return false;
            }

            m_ReceiveId = (int)data.status.achievement_id;
            // DB送信
            appNetElm_AchievementReceive api = new appNetElm_AchievementReceive(new appNetElm_AchievementReceive.Request
            {
                user_achievement_id = data.status.id,
            });

            if (api != null)
            {
                api.OnSuccess = OnReceiveSuccess;
                api.OnErrBegin = OnReceiveErrorBegin;
                api.OnError = OnReceiveError;
            }

            appNetwork.instance.RequestAdd(api);

            // ロードそして入力切る
            if (NGUILoading.HasInstance() == false)
            {
                NGUILoading.Create("connecting", false);
            }

            OnInputDisable();

            appSoundManager.instance.PlaySE("btnNext", 1f);
        }
        return false;
    }

    /// <summary>
    /// Accepted only in main. It starts the close state of the current mode, whose Main step opens
    /// the other mode.
    /// </summary>
    private bool OnModeChange(sysEventController.Message msg)
    {
        if (m_State.GetCurrentStateName() != "main")
        {
            return false;
        }

        string requestState = (m_Mode == appHomeMissionView.ViewMode.ACTIVE) ? "activeClose" : "receivedClose";
        m_State.RequestState(requestState);
        appSoundManager.instance.PlaySE("btnNext", 1f);
        return false;
    }

    /// <summary>
    /// Stores the returned user and achievement records, saves them, and rebuilds the entries; the
    /// received mission drops out of the ACTIVE list. It shows the result window, picks the next
    /// mission and starts a quick bodyClose with a full list refresh.
    /// </summary>
    private void OnReceiveSuccess(appNetworkElement elm)
    {
        appNetElm_AchievementReceive.Response response = elm.GetResponse<appNetElm_AchievementReceive.Response>();

        // プレイヤー情報更新
        // アチーブメント更新
        if (response != null)
        {
            appPlayerPrefs.playerData = response.user;
            appPlayerPrefs.SetAchievementDatas(response.user_achievements);

            // 保存
            appPlayerPrefs.SavePlayer();
        }

        // Uiデータあたらしくする
        m_Datas = GetDispDatas(appPlayerPrefs.achievement, m_Mode);

        // ロードそして入力解除
        if (NGUILoading.HasInstance() == true)
        {
            NGUILoading.Destroy();
        }
        OnInputEnable();

        // 受け取った旨のウィンドウ表示
        CreateReceivedWindow(appAchievementParam.GetData(m_ReceiveId));

        // 次に開くデータの選択
        m_NewOpenId = 0;
        // Example: with five entries, receiving index 2 leaves four, and index 2 now holds the
        // mission that followed it. Receiving index 4 leaves index 4 out of range, so index 3
        // opens. An empty list leaves m_NewOpenId at 0, and bodyClose then returns to main.
        if (m_Datas != null && m_Datas.Count > 0)
        {
            // リストから消えていくので同じインデックスの値を次に開く
            if (m_CurrentIndex >= 0 && m_CurrentIndex < m_Datas.Count)
            {
                m_NewOpenId = m_Datas[m_CurrentIndex].Id;
            }
            else
            {
                // An index of -1 or 0 falls back to 0.
                m_CurrentIndex = (m_CurrentIndex <= 0) ? 0 : m_CurrentIndex - 1;
                m_NewOpenId = m_Datas[m_CurrentIndex].Id;
            }
        }

        m_State.RequestState("bodyClose");

        // リストの一斉リフレッシュをかける
        m_IsRefreshWithList = true;
    }
    /// <summary>
    /// Only the overlay is removed here; OnReceiveError restores input. The state stays main,
    /// because OnReceive never left it.
    /// </summary>
    private void OnReceiveErrorBegin()
    {
        if (NGUILoading.HasInstance() == true)
        {
            NGUILoading.Destroy();
        }
    }
    private void OnReceiveError(appNetworkElement elm)
    {
        OnInputEnable(); // 入力つけるだけ
    }

    /// <summary>
    /// Merges the returned record into appPlayerPrefs.achievement by achievement_id, replacing a
    /// match or appending, and assigns the new array. It then clears the jump id, restores input,
    /// requests main (which triggers StateCallAPI_End) and rebuilds the ACTIVE list.
    /// </summary>
    private void OnAchievementAchieveSuccess(appNetworkElement elm)
    {
        appNetElm_AchievementAchieve.Response response = elm.GetResponse<appNetElm_AchievementAchieve.Response>();
        if (response != null)
        {
            appNetworkElement.DataAchievement achieveData = response.user_achievement;
            appNetworkElement.DataAchievement[] achieves = appPlayerPrefs.achievement;
            if (achieves != null)
            {
                List<appNetworkElement.DataAchievement> list = new List<appNetworkElement.DataAchievement>();
                list.AddRange(achieves);
                int indx = list.FindIndex((appNetworkElement.DataAchievement o) => { return o.achievement_id == achieveData.achievement_id; });
                if (indx >= 0 && indx < achieves.Length)
                {
                    list[indx] = achieveData;
                }
                else
                {
                    list.Add(achieveData);
                }
                achieves = list.ToArray();
            }
            else
            {
                achieves = new appNetworkElement.DataAchievement[] { achieveData };
            }
            // 保存して参照を変えておく
            appPlayerPrefs.achievement = achieves;
        }
        m_JumpURLAchieveId = 0;

        // ロードそして入力解除
        if (NGUILoading.HasInstance() == true)
        {
            NGUILoading.Destroy();
        }
        OnInputEnable();

        m_State.RequestState("main");

        // 未受け取り一覧を更新
        m_Mode = appHomeMissionView.ViewMode.ACTIVE;
        m_Datas = GetDispDatas(appPlayerPrefs.achievement, m_Mode);
        Refresh(m_Datas);
    }
    private void OnAchievementAchieveErrorBegin()
    {
        if (NGUILoading.HasInstance() == true)
        {
            NGUILoading.Destroy();
        }
    }
    /// <summary>
    /// Returns to main without clearing m_JumpURLAchieveId, so the next OnActiveEnable sends the
    /// request again.
    /// </summary>
    private void OnAchievementAchieveError(appNetworkElement elm)
    {
        OnInputEnable(); // 入力つけるだけ
        m_State.RequestState("main");
    }

    /// <summary>
    /// DBのアチーブメントデータから表示すべきリストを展開して返す
    /// </summary>
    /// <param name="datas"></param>
    /// <param name="mode"></param>
    /// <returns></returns>
    private List<appHomeMissionView.Data> GetDispDatas(appNetworkElement.DataAchievement[] datas, appHomeMissionView.ViewMode mode)
    {
        appMessageParam.MessageArray msgs = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Achievement");

        switch (mode)
        {
            case appHomeMissionView.ViewMode.ACTIVE:
                List<appHomeMissionView.Data> active = new List<appHomeMissionView.Data>();

                List<appNetworkElement.DataAchievement> achievements = new List<appNetworkElement.DataAchievement>();
                // Every caller passes appPlayerPrefs.achievement as datas, so this check is the
                // null guard for datas itself.
                if (appPlayerPrefs.achievement != null)
                {
                    achievements.AddRange(datas);
                }

                Dictionary<int, appAchievementParam.Data> achieveParams = appAchievementParam.GetDatas();
                if (achieveParams != null)
                {
                    foreach (KeyValuePair<int, appAchievementParam.Data> param in achieveParams)
                    {
                        appAchievementParam.Data achieveParam = param.Value;
                        if (achieveParam == null)
                        {
                            continue;
                        }

                        // ミッションなら
                        if (achieveParam.isMission == false)
                        {
                            continue;
                        }

                        // 親が必要なら
                        if (appNetworkUtil.IsValidServerId(achieveParam.parentId))
                        {
                            if (achievements == null)
                            {
                                continue;
                            }
                            appNetworkElement.DataAchievement parentAchievement = achievements.Find((appNetworkElement.DataAchievement o) => { return o.achievement_id == achieveParam.parentId; });
                            if (appNetworkUtil.IsValidServerId(parentAchievement.achievement_id) == false)
                            {
                                continue;
                            }
                        }

                        appNetworkElement.DataAchievement achievement = achievements.Find((appNetworkElement.DataAchievement o) => { return o.achievement_id == achieveParam.id; });

                        // 表示条件にあっているかの確認 ローカルデータであれば 有効無効も拾う
                        if (IsDispByDisclosure(achieveParam, achievement) == false)
                        {
                            continue;
                        }

                        appHomeMissionView.Data resultData = new appHomeMissionView.Data(achieveParam);
                        if (resultData != null)
                        {
                            // データ代入して
                            resultData.status = achievement;
                            resultData.SetMessageParam(msgs);

                            // 受け取り済み以外
                            if (achievement.state != appNetworkElement.DataAchievement.State.Received)
                            {
                                active.Add(resultData);
                            }
                        }
                    }
                }

                // ソート
                active.Sort(SortAchieves);

                return active;

            case appHomeMissionView.ViewMode.RECEIVED:
                List<appHomeMissionView.Data> received = new List<appHomeMissionView.Data>();
                for (int i = 0; datas != null && i < datas.Length; ++i)
                {
                    appAchievementParam.Data achieveParam = appAchievementParam.GetData((int)datas[i].achievement_id);
                    if (achieveParam == null)
                    {
                        continue;
                    }

                    // ミッションであっているかの確認
                    if (achieveParam.isMission == false)
                    {
                        continue;
                    }

                    appHomeMissionView.Data data = new appHomeMissionView.Data(achieveParam);
                    if (data != null)
                    {
                        data.status = datas[i];
                        data.SetMessageParam(msgs);
                        if (datas[i].state == appNetworkElement.DataAchievement.State.Received)
                        {
                            received.Add(data);
                        }
                    }
                }

                // ソート
                received.Sort(SortAchieves);

                return received;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns every row to the pool and empties m_VisibleList. If the body's mission is still
    /// among the new entries, the body is refilled from the new entry so its text and button follow
    /// the new state. ListUpdate then rebinds the visible rows; a mission that is no longer listed
    /// stays in the body with its old data.
    /// </summary>
    private void Refresh(List<appHomeMissionView.Data> datas)
    {
        if (m_UI == null)
        {
            return;
        }

        m_UI.DisableAllItem();
        m_VisibleList.Clear();

        appHomeMissionView.UIBody body = m_UI.Body;
        if (body != null)
        {
            appHomeMissionView.Data activeData = body.Data;
            appAchievementParam.Data achievementParam = (activeData != null) ? activeData.master : null;

            // 表示中のがあったら データ更新
            if (achievementParam != null)
            {
                int achieveId = achievementParam.id;
                appHomeMissionView.Data targetData = datas.Find((appHomeMissionView.Data o) => { return o.Id == achieveId; });
                if (targetData != null)
                {
                    body.SetData(targetData);
                }
            }
        }

        ListUpdate(datas);
    }

    /// <summary>
    /// Each item type takes its name from its own master table, and missing entries give an empty
    /// string. Quest tickets use the generic ticket name; in the detail text (isBody) the
    /// "ticketName" template is appended with &lt;name&gt; set to the stage name, so "Ticket" plus
    /// "(&lt;name&gt;)" with stage "Forest" gives "Ticket(Forest)".
    /// </summary>
    private static string GetItemName(appNetworkElement.DataItem item, bool isBody)
    {
        appCommonParam.ItemType itemType = (appCommonParam.ItemType)item.item_type;

        switch (itemType)
        {
            case appCommonParam.ItemType.BUILDUP:
                appItemParam.BuildupData buildupData = appItemParam.GetBuildupData((long)item.item_id);
                return (buildupData != null) ? buildupData.GetName() : string.Empty;
            case appCommonParam.ItemType.EVOLUTION:
                appItemParam.EvolutionData evolutionData = appItemParam.GetEvolutionData((long)item.item_id);
                return (evolutionData != null) ? evolutionData.GetName() : string.Empty;
            case appCommonParam.ItemType.CHARA:
                appCharaParam.Data charaData = appCharaParam.GetData(item.item_id);
                return (charaData != null) ? charaData.GetName() : string.Empty;
            case appCommonParam.ItemType.QUEST_TICKET:
                appMessageParam.MessageSet titleMessage = appMessageParam.GetMessageSet(appMessageParam.Category.UI,
                                                                                        "HomeTop",
                                                                                        "Mission");
                string ticketStr = appMessageParam.GetString(appMessageParam.Category.UI,
                                                             "Common",
                                                             "Item",
                                                             itemType.ToString());
                if (isBody == true)
                {
                    // どのクエストのチケットか
                    string ticketName = (titleMessage != null) ? titleMessage.GetString("ticketName") : string.Empty;
                    appItemParam.TicketData ticket = appItemParam.GetTicketData((long)item.item_id);
                    appStageParam.Data stage = (ticket != null) ? appStageParam.GetData((int)ticket.GetStageId()) : null;
                    if (stage != null)
                    {
                        ticketName = ticketName.Replace("<name>", stage.GetName());
                        ticketStr += ticketName;
                    }
                }
                return ticketStr;
            case appCommonParam.ItemType.GACHA_TICKET:
                appItemParam.TicketData ticketMaster = appItemParam.GetTicketData((long)item.item_id);
                return (ticketMaster != null) ? ticketMaster.GetName() : string.Empty;
            default:
                return appMessageParam.GetString(appMessageParam.Category.UI,
                                                 "Common",
                                                 "Item",
                                                 itemType.ToString());
        }
    }

    /// <summary>
    /// Type 2 counts are formatted by GetCommaValueString; every other type uses plain ToString, so
    /// 12345 becomes "12345".
    /// </summary>
    private static string GetItemCountString(appNetworkElement.DataItem item)
    {
        if (item.item_type == 2)
        {
            return appUIUtil.GetCommaValueString(item.cnt);
        }
        
        return item.cnt.ToString();
    }

    /// <summary>
    /// 条件に合っているかの確認
    /// AdHockで uAchieveがないときにDataが有効無効になるタイムスタンプをもたせてるからね
    /// </summary>
    /// <param name="master"></param>
    /// <param name="achievement"></param>
    /// <returns></returns>
    public static bool IsDispByDisclosure(appAchievementParam.Data master, appNetworkElement.DataAchievement achievement)
    {
        if (master == null)
        {
            return false;
        }

        // 閲覧期間
        bool isDisp = true;
        if (appNetworkUtil.IsValidServerId(achievement.id) == false) // ローカルデータなら
        {
            // 無効なら非表示
            if (master.enabled == false)
            {
                isDisp = false;
            }
            else
            {
                long currentTime = appNetworkElement.GetCurrentTime();
                if (master.isStartAtEnable == true)
                {
                    isDisp &= master.startAt < currentTime;
                }
                if (master.isEndAtEnable == true)
                {
                    isDisp &= currentTime < master.endAt;
                }
            }
        }
        if (isDisp == false)
        {
            return false;
        }

        // disclose情報
        switch (master.disclosureType)
        {
            case appAchievementParam.Disclosure.None:
                return true;

            case appAchievementParam.Disclosure.UserRank:
                int[] condRank = master.disclosureValues;
                if (condRank == null || condRank.Length <= 0)
                {
                    return false;
                }

                return appPlayerPrefs.playerData.rank >= condRank[0];

            case appAchievementParam.Disclosure.AchievementClear:
                int[] disCondAchive = master.disclosureValues;
                appNetworkElement.DataAchievement[] achieveList = appPlayerPrefs.achievement;
                // With no player records at all this rule fails, even when disclosureValues is
                // empty. With records present and no values listed, it passes.
                if (achieveList == null || achieveList.Length <= 0)
                {
                    return false;
                }

                for (int i = 0; disCondAchive != null && i < disCondAchive.Length; ++i)
                {
                    int achieveId = disCondAchive[i];
                    appNetworkElement.DataAchievement tmpAchv = System.Array.Find(achieveList, (appNetworkElement.DataAchievement o) => { return o.achievement_id == achieveId; });
                    if (appNetworkUtil.IsValidServerId(tmpAchv.id) == false)
                    {
                        return false;
                    }

                    if (tmpAchv.state != appNetworkElement.DataAchievement.State.Received)
                    {
                        return false;
                    }
                }
                return true;
            case appAchievementParam.Disclosure.FirstFriend:
                if (appNetworkUtil.IsValidServerId(achievement.id))
                {
                    return true;
                }

                return appPlayerPrefs.playerData.is_beginner;

            default:
                return false;
        }
    }

    /// <summary>
    /// Gridの添え字から配置場所を取得
    /// </summary>
    /// <param name="index"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    private Vector3 GetPosInGrid(int index, UIGrid grid, int offset)
    {
        if (grid == null)
        {
            return Vector3.zero;
        }

        int cellWidth = Mathf.CeilToInt(grid.cellWidth);
        int cellHeight = Mathf.CeilToInt(grid.cellHeight);
        int indexCol = 0;
        int indexRow = 0;
        Vector3 posOffset = Vector3.zero;
        switch (grid.arrangement)
        {
            case UIGrid.Arrangement.Horizontal:
                int hCol = grid.maxPerLine;
                if (hCol > 0)
                {
                    indexCol = index % hCol;
                    indexRow = Mathf.FloorToInt(index / hCol);
                }
                else
                {
                    // 0スタート
                    indexCol = index;
                    indexRow = 0;
                }

                posOffset.y = -(offset);
                break;

            case UIGrid.Arrangement.Vertical:
                int vRow = grid.maxPerLine;
                if (vRow > 0)
                {
                    indexRow = index % vRow;
                    indexCol = Mathf.FloorToInt(index / vRow);
                }
                else
                {
                    // 0スタート
                    indexRow = index;
                    indexCol = 0;
                }

                posOffset.x = offset;
                break;
        }

        Vector3 ret = Vector3.zero;
        ret.x = indexCol * cellWidth;
        ret.y = indexRow * -cellHeight;

        return ret + posOffset;
    }

    /// <summary>
    /// Returns false and changes nothing when the list is missing or already holds the id;
    /// otherwise it adds the id and re-sorts ascending.
    /// </summary>
    private bool AddVisibleList(int id)
    {
        if (m_VisibleList == null)
        {
            return false;
        }

        if (m_VisibleList.Contains(id))
        {
            return false;
        }

        m_VisibleList.Add(id);

        // 加えてソートしておく
        m_VisibleList.Sort((int a, int b) => { return a.CompareTo(b); });

        return true;
    }

    /// <summary>
    /// Returns true only when the id was present and has been removed.
    /// </summary>
    private bool RemoveVisibleList(int id)
    {
        if (m_VisibleList == null)
        {
            return false;
        }

        if (m_VisibleList.Contains(id) == false)
        {
            return false;
        }

        m_VisibleList.Remove(id);

        return true;
    }

    /// <summary>
    /// Achieveの達成度からソートするメソッドです
    /// </summary>
    /// <param name="dataA"></param>
    /// <param name="dataB"></param>
    /// <returns></returns>
    private int SortAchieves(appHomeMissionView.Data dataA, appHomeMissionView.Data dataB)
    {
        bool isAchieveA = appNetworkUtil.IsValidServerId(dataA.status.id);
        bool isAchieveB = appNetworkUtil.IsValidServerId(dataB.status.id);

        // サーバデータ持ちは上
        if (isAchieveA == isAchieveB)
        {
            // 優先度
            return dataB.master.dispPriority.CompareTo(dataA.master.dispPriority);
        }
        else
        {
            return (isAchieveA) ? -1 : 1;
        }
    }

    /// <summary>
    /// 報酬受け取ったウィンドウ表示
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private bool CreateReceivedWindow(appAchievementParam.Data data)
    {
        if (data == null)
        {
            return false;
        }

        // レアアイテムを見つける
        appNetworkElement.DataItem[] rares = data.rewards;
        if (rares != null && rares.Length > 0)
        {
            rares = System.Array.FindAll(rares, (appNetworkElement.DataItem o) => { return o.item_id == 46000200 || o.item_id == 47100100; });
        }

        bool isRares = rares != null && rares.Length > 0;

        // ウィンドウ表示
        appCommonWindowView.WindowType windowType = (isRares == true) ? appCommonWindowView.WindowType.RARE_ITEM_GET : appCommonWindowView.WindowType.SINGLE;
        appCommonWindowView activeWindow = new appCommonWindowView("achievementReceived", windowType, false);
        if (activeWindow != null)
        {
            string title = string.Empty;
            string titleLabel = string.Empty;
            string message = string.Empty;
            string closeButton = string.Empty;

            appMessageParam.MessageSet titleMessage = appMessageParam.GetMessageSet(appMessageParam.Category.UI,
                                                                                    "HomeTop",
                                                                                    "Mission");
            if (titleMessage != null)
            {
                title = titleMessage.GetString((isRares == true) ? "rareItemTitle" : "receiveTitle");
                titleLabel = titleMessage.GetString((isRares == true) ? "rareItemSubTitle" : string.Empty);
                message = titleMessage.GetString((isRares == true) ? "rareItemMsg" : "receiveMsg");
            }

            closeButton = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON,
                                                         "System",
                                                         "base",
                                                         "ok");

            activeWindow.SetTitle(title);
            activeWindow.SetMessage(message);
            if (isRares == true)
            {
                activeWindow.AddLabelParam("RareItemTitle", titleLabel);
                activeWindow.SetItemParams(rares);
                activeWindow.SetSEParam(new appCommonWindowView.SEParam("genkiSet", 0.4f),
                                        appCommonWindowView.SEParam.State.OPEN);
            }
            activeWindow.SetButtonLabel(closeButton, 0);

            viewController.Push(activeWindow.GetId(), activeWindow);
        }

        return true;
    }

    private static string GetTitleText(appHomeMissionView.Data data)
    {
        if (data == null)
        {
            return string.Empty;
        }

        appAchievementParam.Data dataM = data.master;
        if (dataM == null)
        {
            return string.Empty;
        }

        string titleStr = appMessageParam.GetString(appMessageParam.Category.UI, "Achievement", "Title", ((int)dataM.conditionType).ToString());

        switch (dataM.conditionType)
        {
            case appAchievementParam.Condition.QuestClear:
                int questId = dataM.GetConditionValueSafe(0);
                appStageParam.QuestData quest = appStageParam.GetQuestData(questId.ToString());
                if (quest != null)
                {
                    titleStr = titleStr.Replace("<quest1>", quest.GetName());

                    appStageParam.Data dataStage = appStageParam.GetData((int)quest.GetStageId());
                    if (dataStage != null)
                    {
                        string header = string.Empty;
                        string category = string.Empty;

                        appCommonParam.StageCategory stageType = dataStage.GetCategory();
                        switch (stageType)
                        {
                            case appCommonParam.StageCategory.NORMAL:
                            case appCommonParam.StageCategory.HARD:
                                header = appMessageParam.GetString(
                                    appMessageParam.Category.UI,
                                    "Achievement",
                                    "Suport",
                                    "mode_prefix");

                                category = appMessageParam.GetString(
                                    appMessageParam.Category.UI,
                                    "HomeTop",
                                    "StageCategory",
                                    stageType.ToString());
                                break;
                        }

                        titleStr = titleStr.Replace("<mode1>", header + category);
                    }
                }
                break;
            default:
                titleStr = titleStr.Replace("<n1>", dataM.GetConditionValueSafe(0).ToString());
                break;
        }

        return titleStr;
    }
}

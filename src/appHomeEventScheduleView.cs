/*
 * Shows a home-screen panel with a scrolling list of scheduled event quests, split into three tabs
 * selected by the ADVENT, EVENT and TURTLE buttons. On load, StateLoad_End builds the panel and
 * calls ObjectSetup. GetStageDatas collects and sorts the event entries for the current Mode, and
 * UIEventSchedule hands them to UIList. UIList recycles a fixed pool of UIItem rows as the list
 * scrolls, and each UIItem runs its own small state machine to rotate between several attributes,
 * drop characters or bosses. A tab tap closes the list, reloads the data for the new Mode in
 * StateListClose_Main, then reopens it, and the view's m_State moves between "main", "listClose"
 * and "listOpen" to control this.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ホーム画面イベント情報画面クラス.
/// </summary>
public class appHomeEventScheduleView : sysViewBase
{
    // 以下、ビュー・ステート関係.
    private appUIButtonContainer m_BtnContainer = null;

    /// <summary>
    /// Tweens the whole panel in StateOpen_Main and StateClose_Begin; it is created in
    /// StateLoad_End and is separate from the list's own open/close controller inside UIList.
    /// </summary>
    private appUiOpenCloseController m_OpenClose = null;


#region State.

    /// <summary>
    /// オープン状態のプロック.
    /// </summary>
    private enum OpenStateProc
    {
        /// <summary>
        /// StateOpen_Main steps through these values in order using state.proc. Icons must finish
        /// loading before the 0.1 second wait begins, and the panel tween must finish before the
        /// view moves to "main".
        /// </summary>
        ICON_SETUP = 0,                 //!< アイコンの準備.
        OPEN_WAIT,                      //!< オープン前のウェイト.
        OPENED_WAIT,                    //!< オープン終了の待機.
        END,                            //!< 終了.
    }

#endregion State.

#region Touch Event.

    /// <summary>
    /// タップイベントのパターン.
    /// </summary>
    private enum TouchEvent
    {
        /// <summary>
        /// These values are the handler slots registered in Initialize; MAX gives the table size
        /// passed to touchEvent.Initialize.
        /// </summary>
        RETURN = 0,
        ADVENT,
        EVENT,
        TURTLE,
        MAX
    };

    /// <summary>
    /// Needs m_BtnContainer, so StateLoad_End calls it only after SetupButtonContainer has built
    /// the container from the loaded prefab.
    /// </summary>
    private void BindEvent()
    {
        // ボタンにイベントをバインド.
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN);
        m_BtnContainer.BindButtonToEvent("Btn_Advent", TouchEvent.ADVENT);
        m_BtnContainer.BindButtonToEvent("Btn_Event", TouchEvent.EVENT);
        m_BtnContainer.BindButtonToEvent("Btn_Turtle", TouchEvent.TURTLE);
    }

#endregion Touch Event.

#region Quest Data Class.

    /// <summary>
    /// Selects which stage types IsAddEvent accepts and which tab button UIEventSchedule.SetMode
    /// shows as On.
    /// </summary>
    private enum Mode
    {
        ADVENT = 0,
        EVENT,
        TURTLE,
        MAX,
    };

    /// <summary>
    /// Built in ObjectSetup from the loaded prefab root, and released and set to null in Release.
    /// </summary>
    private UIEventSchedule m_UI = null;
    
    /// <summary>
    /// Holds the list currently shown. It is null when no event matches the mode, and UIList keeps
    /// the same reference for scrolling.
    /// </summary>
    private List<appEventParam.Data> m_Datas = null;

    /// <summary>
    /// Set by a tab handler and applied in StateListClose_Main once the list has closed; only then
    /// is it copied into m_CurrentMode.
    /// </summary>
    private Mode m_NextMode = Mode.ADVENT;

    /// <summary>
    /// Because the field is static it outlives this view instance, so ObjectSetup in a later
    /// instance opens on the last tab the user chose.
    /// </summary>
    private static Mode m_CurrentMode = Mode.ADVENT;

    /// <summary>
    /// Groups the three tab switches and the scrolling list found under the panel root.
    /// </summary>
    private class UIEventSchedule
    {
        private UISwitchObject m_BtnAdvent = null;

        private UISwitchObject m_BtnEvent = null;

        private UISwitchObject m_BtnTurtle = null;

        private UIList m_List = null;

        /// <summary>
        /// When root is null every field stays null; Release, Update and SetMode then do nothing,
        /// and IsSetupedCharaIcon reports ready.
        /// </summary>
        public UIEventSchedule(GameObject root)
        {
            if (root == null) return;

            m_BtnAdvent = new UISwitchObject(GameObjectUtil.FindChildAll(root, "Btn_Advent"), "On", "Off");
            m_BtnEvent = new UISwitchObject(GameObjectUtil.FindChildAll(root, "Btn_Event"), "On", "Off");
            m_BtnTurtle = new UISwitchObject(GameObjectUtil.FindChildAll(root, "Btn_Turtle"), "On", "Off");
            m_List = new UIList(GameObjectUtil.FindChildAll(root, "ScrollView"));
        }

        public UIList list { get { return m_List; } }

        public void Release()
        {
            if (m_List != null)
            {
                m_List.Release();
            }
        }

        public void Update()
        {
            if (m_List != null)
            {
                m_List.Update();
            }
        }

        /// <summary>
        /// The list is filled before the tab state is set, so the highlighted button always matches
        /// the data just loaded.
        /// </summary>
        public void Setup(ref List<appEventParam.Data> list, Mode mode)
        {
            m_List.Setup(ref list);
            SetMode(mode);
        }

        /// <summary>
        /// Exactly one tab shows its On child, and the other two show Off. For example, Mode.EVENT
        /// turns Btn_Event On and Btn_Advent and Btn_Turtle Off.
        /// </summary>
        public void SetMode(Mode mode)
        {
            if (m_BtnAdvent != null)
            {
                m_BtnAdvent.SetActive(mode == Mode.ADVENT);
            }
            if (m_BtnEvent != null)
            {
                m_BtnEvent.SetActive(mode == Mode.EVENT);
            }
            if (m_BtnTurtle != null)
            {
                m_BtnTurtle.SetActive(mode == Mode.TURTLE);
            }
        }

        /// <summary>
        /// Used by StateOpen_Main to hold back the panel tween until the visible rows have their
        /// character icons ready.
        /// </summary>
        public bool IsSetupedCharaIcon()
        {
            return m_List != null ? m_List.IsSetupedCharaIcon() : true;
        }
    }

    /// <summary>
    /// Shows the event list with a pool of ITEM_MAX row objects. Rows are attached to the grid only
    /// while their cell is in view, and they are parked under DisableRoot otherwise.
    /// </summary>
    private class UIList
    {
        /// <summary>
        /// Size of the row pool. At most this many rows can be shown at once, however long the data
        /// list is.
        /// </summary>
        private const int ITEM_MAX = 10;

        /// <summary>
        /// Tween group ids passed to the list's open/close controller, which are distinct from the
        /// 20/21 used by each row.
        /// </summary>
        private const int TWEEN_OPEN = 30;
        private const int TWEEN_CLOSE = 31;

        /// <summary>
        /// Parent for pooled rows that are not in use, so they stay out of the grid.
        /// </summary>
        private GameObject m_DisableRoot = null;

        private UIScrollViewExt m_ScrollView = null;

        private appUIScrollLoopView m_ScrollLoop = null;

        private UIGrid m_ScrollGrid = null;

        private appUiOpenCloseController m_OpenClose = null;

        /// <summary>
        /// Rows currently attached to the grid. OnDrag keeps this list sorted by UIItem.id so
        /// ActiveItemBinarySearch can find them.
        /// </summary>
        private List<UIItem> m_ActiveList = new List<UIItem>();

        /// <summary>
        /// Free rows. OnDrag always takes a row from index 0 and returns released rows to the end.
        /// </summary>
        private List<UIItem> m_DeactiveList = new List<UIItem>();

        /// <summary>
        /// Sorted display ids of rows that are shown. OnDrag checks it to tell whether a cell's
        /// visibility has changed since the last pass.
        /// </summary>
        private List<long> m_VisibleList = new List<long>();

        private List<appEventParam.Data> m_Datas = null;

        /// <summary>
        /// Finds the scroll pieces, hooks OnDrag to scrolling, builds the row pool from the "Event"
        /// template, and starts the open tween at once.
        /// </summary>
        public UIList(GameObject root)
        {
            if (root == null) return;

            m_DisableRoot = GameObjectUtil.FindChildAll(root, "DisableRoot");
            m_ScrollLoop = root.GetComponent<appUIScrollLoopView>();
            m_ScrollGrid = GameObjectUtil.FindChildComponentAll<UIGrid>(root, "Grid");
            m_ScrollView = root.GetComponent<UIScrollViewExt>();
            if (m_ScrollView != null)
            {
                m_ScrollView.onDrag = OnDrag;
            }

            // The template is moved under DisableRoot first, so the copies made from it are also
            // placed there and stay hidden until OnDrag uses them.
            GameObject item = GameObjectUtil.FindChildAll(root, "Event");
            if (item != null)
            {
                if (m_DisableRoot != null)
                {
                    item.transform.parent = m_DisableRoot.transform;
                }

                // The copies are named Event01, Event02 and so on, and stacked one unit apart
                // downward. Each one is wrapped in a UIItem and added to the free pool.
                GameObject[] items = appUIUtil.DuplicateObject(item, ITEM_MAX);
                for (int i = 0; items != null && i < items.Length; ++i)
                {
                    items[i].name = "Event" + (i + 1).ToString("00");
                    items[i].transform.parent = item.transform.parent;
                    items[i].transform.localPosition = Vector3.down * i;
                    items[i].transform.localRotation = Quaternion.identity;
                    UIItem uiItem = new UIItem(items[i]);
                    if (uiItem != null)
                    {
                        m_DeactiveList.Add(uiItem);
                    }
                }
            }

            // The list tween starts as soon as the list is built, which is separate from the
            // panel's own open tween in StateOpen_Main.
            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(root, true);

            m_OpenClose.Open(TWEEN_OPEN);
        }

        public bool isOpened { get { return m_OpenClose.IsOpened; } }
        public bool isClosed { get { return m_OpenClose.IsClosed; } }

        /// <summary>
        /// Releases the character icons of rows in both the active and free lists; the lists
        /// themselves are kept.
        /// </summary>
        public void Release()
        {
            for (int i = 0; i < m_ActiveList.Count; ++i)
            {
                if (m_ActiveList[i] != null)
                {
                    m_ActiveList[i].Release();
                }
            }
            for (int i = 0; i < m_DeactiveList.Count; ++i)
            {
                if (m_DeactiveList[i] != null)
                {
                    m_DeactiveList[i].Release();
                }
            }
        }

        /// <summary>
        /// Only rows attached to the grid are ticked, so parked rows do not load icons or rotate
        /// their contents.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < m_ActiveList.Count; ++i)
            {
                if (m_ActiveList[i] != null)
                {
                    m_ActiveList[i].Update();
                }
            }
        }

        /// <summary>
        /// Runs on every scroll drag and from Setup, syncing pooled rows with the cells that are
        /// currently visible. Each data index has four outcomes: visible and already shown, so it
        /// is only moved; newly visible, so it takes a free row; newly hidden, so its row goes back
        /// to the pool; or neither, so nothing happens. Finally it resizes the back widget to fit
        /// all entries.
        /// </summary>
        public void OnDrag()
        {
            if (m_ScrollLoop == null || m_ScrollGrid == null) return;
            if (m_Datas == null || m_Datas.Count <= 0) return;

            Vector3 pos = Vector3.zero;
            Vector3 gridPos = m_ScrollGrid.transform.localPosition;
            Vector3 cellSize = new Vector3(m_ScrollGrid.cellWidth, m_ScrollGrid.cellHeight, 0.0f);
            for (int i = 0; i < m_Datas.Count; ++i)
            {
                long dispId = GetDispId(m_Datas[i], i);
                pos = appUIUtil.GetPosInGrid(i, m_ScrollGrid);
                // The size passed is doubled so that cells just outside the viewport count as
                // visible, and rows are attached a little before they scroll into view.
                bool isVisible = m_ScrollLoop.IsVisible(pos + gridPos, cellSize * 2.0f);
                bool isRegistered = m_VisibleList.Contains(dispId);
                if (isVisible == isRegistered)
                {
                    if (isVisible == true)
                    {
                        UIItem item = ActiveItemBinarySearch(m_ActiveList, dispId, 0, m_ActiveList.Count);
                        if (item != null)
                        {
                            item.SetPos(pos);
                        }
                    }
                }
                else
                {
                    if (isVisible == true)
                    {
                        // When all ten pooled rows are in use, this visible entry is skipped on
                        // this pass and picked up on a later call once a row has been freed.
                        if (m_DeactiveList.Count <= 0) continue;
                        UIItem item = m_DeactiveList[0];
                        if (item == null) continue;
                        item.Setup(m_Datas[i], dispId);
                        item.Connect(m_ScrollGrid.transform);
                        item.SetPos(pos);
                        m_ActiveList.Add(item);
                        m_DeactiveList.RemoveAt(0);
                        // Both lists are re-sorted after every insert so that the binary search by
                        // id keeps working. Removals in the other branch keep the order, so they
                        // need no sort.
                        m_ActiveList.Sort((UIItem a, UIItem b) =>
                        {
                            return a.id.CompareTo(b.id);
                        });
                        m_VisibleList.Add(dispId);
                        m_VisibleList.Sort((long a, long b) =>
                        {
                            return a.CompareTo(b);
                        });
                    }
                    else
                    {
                        // Setup(null, 0) clears the row's id but leaves its labels. The row is
                        // then parked under DisableRoot and moved back to the free pool.
                        UIItem item = ActiveItemBinarySearch(m_ActiveList, dispId, 0, m_ActiveList.Count);
                        if (item == null) continue;
                        item.Setup(null, 0);
                        if (m_DisableRoot != null)
                        {
                            item.Connect(m_DisableRoot.transform);
                        }
                        m_ActiveList.Remove(item);
                        m_DeactiveList.Add(item);
                        m_VisibleList.Remove(dispId);
                    }
                }
            }
            // The back widget follows the full entry count rather than the ten pooled rows, which
            // lets the scroll view cover the whole list.
            Vector2 backWidgetSize = appUIUtil.GetBackWidgetSize(m_Datas.Count, m_ScrollGrid);
            if(!m_ScrollLoop.IsEqualSize(backWidgetSize))
            {
                m_ScrollLoop.ResizeBackWidget(backWidgetSize);
            }
        }

        /// <summary>
        /// Replaces the data and shows it from the top. All rows are returned to the pool first so
        /// that ids left from the old list do not match new entries. Then the scroll position is
        /// reset and the loop view is updated before OnDrag fills the visible cells. A null or
        /// empty list leaves the grid empty.
        /// </summary>
        public void Setup(ref List<appEventParam.Data> list)
        {
            m_Datas = list;
            DisableAllItems();
            if (m_ScrollView != null)
            {
                m_ScrollView.ResetPositionForce();
            }
            if (m_ScrollLoop != null)
            {
                m_ScrollLoop.Update();
            }
            OnDrag();
        }

        /// <summary>
        /// Parks every active row and moves all of them into the free pool in one step, which also
        /// clears the visible-id record.
        /// </summary>
        private void DisableAllItems()
        {
            for (int i = 0; i < m_ActiveList.Count; ++i)
            {
                UIItem item = m_ActiveList[i];
                if (item == null) continue;

                item.Setup(null, 0);
                if (m_DisableRoot != null)
                {
                    item.Connect(m_DisableRoot.transform);
                }
            }
            m_DeactiveList.AddRange(m_ActiveList);
            m_ActiveList.Clear();
            m_VisibleList.Clear();
        }

        /// <summary>
        /// Recursive binary search on the list sorted by id. maxIdx is passed as Count, so the
        /// middle index can reach Count, and the bounds check then returns null. For example, with
        /// ids [0,2,5] and key 5, the index ranges go 0..3 (middle 1, id 2) then 2..3 (middle 2, id
        /// 5) and the row is found. Key 7 goes on to middle 3, which is out of range, so it returns
        /// null.
        /// </summary>
        private UIItem ActiveItemBinarySearch(List<UIItem> list, long key, int minIdx, int maxIdx)
        {
            if (minIdx > maxIdx) return null;

            int centerIdx = minIdx + (maxIdx - minIdx) / 2;

            if (centerIdx < 0 || centerIdx >= list.Count)
            {
                return null;
            }

            UIItem line = list[centerIdx];
            if (line == null)
            {
                return null;
            }

            long lineId = line.id;
            if (lineId > key)
            {
                return ActiveItemBinarySearch(list, key, minIdx, centerIdx - 1);
            }
            else if (lineId < key)
            {
                return ActiveItemBinarySearch(list, key, centerIdx + 1, maxIdx);
            }

            return line;
        }

        /// <summary>
        /// Only opens from the fully closed state; calls made while a tween is running are ignored.
        /// </summary>
        public void Open()
        {
            if (m_OpenClose.IsClose == true && m_OpenClose.IsClosed == true)
            {
                m_OpenClose.Open(TWEEN_OPEN);
            }
        }

        /// <summary>
        /// Only closes from the fully opened state, which mirrors Open.
        /// </summary>
        public void Close()
        {
            if (m_OpenClose.IsOpen == true && m_OpenClose.IsOpened == true)
            {
                m_OpenClose.Close(TWEEN_CLOSE);
            }
        }

        /// <summary>
        /// Returns true when no active row reports an icon that is not ready; an empty active list
        /// also counts as ready.
        /// </summary>
        public bool IsSetupedCharaIcon()
        {
            return m_ActiveList.FindIndex((UIItem o) =>
            {
                return !o.isSetupedCharaIcon;
            }) < 0;
        }
    }

    /// <summary>
    /// One pooled list row. It shows an event's period, text, stage name and attribute, a drop
    /// character and a boss species. When a stage has several attributes or drop characters, its
    /// state machine cycles main → close → setup → open → main to show the next one.
    /// </summary>
    private class UIItem
    {
        /// <summary>
        /// Seconds spent in "main" before the row fades out to show the next attribute, drop
        /// character or boss.
        /// </summary>
        private const float CHANGE_INTERVAL = 1.5f;

        private const int TWEEN_OPEN = 20;
        private const int TWEEN_CLOSE = 21;

        private Transform m_Trans = null;

        private UILabel m_Period = null;
        private UILabel m_Text = null;

        private UILabel m_StageName = null;
        private UISprite m_Attribute = null;

        private appUICharaDataIcon m_CharIcon = null;

        private GameObject m_DropInfoRoot = null;
        private UILabel m_DropRarity = null;
        private UILabel m_DropName = null;
        private UILabel m_BossSpecies = null;

        /// <summary>
        /// Sort and search key used by UIList; it is set by Setup even when data is null.
        /// </summary>
        private long m_DispId = 0;
        private appCommonParam.AttrType[] m_Attributes = null;
        private long[] m_DropCharIds = null;
        private long[] m_BossIds = null;

        /// <summary>
        /// Current position in each rotation array. StateSetup_Begin advances each one and wraps it
        /// back to 0 after the last entry.
        /// </summary>
        private int m_AttributeIndex = -1;
        private int m_DropCharIndex = -1;
        private int m_BossIndex = -1;

        /// <summary>
        /// Only these two flags start a rotation in StateMain_Main. Boss ids advance only as a side
        /// effect of a rotation started by one of them.
        /// </summary>
        private bool m_IsAttributePlural = false;
        private bool m_IsDropCharPlural = false;

        private appUiOpenCloseController m_OpenClose = null;

        private sysStateMachine m_State = null;

        public UIItem(GameObject root)
        {
            if (root == null) return;

            m_Trans = root.transform;

            m_Period = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Time");
            m_Text = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Information");
            m_StageName = GameObjectUtil.FindChildComponentAll<UILabel>(root, "StageName");
            m_Attribute = GameObjectUtil.FindChildComponentAll<UISprite>(root, "StageAttribute");
            m_DropInfoRoot = GameObjectUtil.FindChildAll(root, "CharaInfo");
            if (m_DropInfoRoot != null)
            {
                m_DropRarity = GameObjectUtil.FindChildComponentAll<UILabel>(m_DropInfoRoot, "Rarity");
                m_DropName = GameObjectUtil.FindChildComponentAll<UILabel>(m_DropInfoRoot, "CharaName");
                m_BossSpecies = GameObjectUtil.FindChildComponentAll<UILabel>(m_DropInfoRoot, "Tribe");
            }

            // The list-type icon is told the names of its child objects. The last slot is given an
            // empty name.
            m_CharIcon = new appUICharaDataIcon(GameObjectUtil.FindChildAll(root, "CharaButton"), appUICharaDataIcon.IconType.LIST);
            appUICharaIcon icon = m_CharIcon.charaIcon;
            if (icon != null)
            {
                icon.SetIconObjects(
                    "Chara",
                    "BG",
                    "Attribute",
                    "Weapon",
                    "LightBG",
                    "Frame",
                    "RainbowBG",
                    string.Empty);
            }

            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(GameObjectUtil.FindChildAll(root, "AnimRoot"), true);

            // Every row starts in "main". "setup" has work at entry, and its main step waits for
            // the icon before moving on to "open".
            m_State = new sysStateMachine();
            m_State.AddState("main", null, StateMain_Main);
            m_State.AddState("setup", StateSetup_Begin, StateSetup_Main);
            m_State.AddState("open", StateOpen_Begin, StateOpen_Main);
            m_State.AddState("close", StateClose_Begin, StateClose_Main);
            m_State.Reset("main");
        }
        
        public long id { get { return m_DispId; } }

        /// <summary>
        /// Reports not ready when the row has no icon object.
        /// </summary>
        public bool isSetupedCharaIcon { get { return m_CharIcon != null ? m_CharIcon.isIconSetuped : false; } }

        public void Release()
        {
            if (m_CharIcon != null)
            {
                m_CharIcon.Release();
            }
        }
        public void Update()
        {
            if (m_CharIcon != null)
            {
                m_CharIcon.Update();
            }
            if (m_State != null)
            {
                m_State.Update();
            }
        }

        /// <summary>
        /// Fills the row from one event entry. The period label shows start ～ end. The info text
        /// comes from sibling entries of the same stage that have exactly the same start and end.
        /// Stage data then fills the rest.
        /// </summary>
        public void Setup(appEventParam.Data data, long dispId)
        {
            m_DispId = dispId;

            // A null entry only resets the id; labels keep what they showed before, which is how
            // rows are parked.
            if (data == null) return;

            if (m_Period != null)
            {
                string start = appUIUtil.ConvDateStringMonthTimeSla(data.GetStartAt());
                string end = appUIUtil.ConvDateStringMonthTimeSla(data.GetEndAt());
                m_Period.text = start + " ～ " + end ;
            }

            if (m_Text != null)
            {
                long limitStart = data.GetStartAt();
                long limitEnd = data.GetEndAt();
                string text = string.Empty;
                // A text-type entry wins and stops the loop. Otherwise each matching entry's
                // event-type message replaces the text, so the last one found is kept, and an
                // empty message keeps the earlier text.
                appEventParam.Data[] eventInfos = appEventParam.GetEventDatas((int)data.GetStageId());
                for (int i = 0; eventInfos != null && i < eventInfos.Length; ++i)
                {
                    if (limitStart != eventInfos[i].GetStartAt() || limitEnd != eventInfos[i].GetEndAt()) continue;
                    if (eventInfos[i].isTypeText)
                    {
                        text = eventInfos[i].GetText();
                        break;
                    }
                    string str = appMessageParam.GetString(appMessageParam.Category.UI, "Quest", "Event", eventInfos[i].GetEventType().ToString());
                    if (!string.IsNullOrEmpty(str))
                    {
                        text = str;
                    }
                }

                m_Text.text = text;
            }

            SetupStageParam(appStageParam.GetData((int)data.GetStageId()));
        }

        /// <summary>
        /// Fills the stage name and the first attribute, drop character and boss, and stores the
        /// arrays that StateSetup_Begin rotates through later.
        /// </summary>
        public void SetupStageParam(appStageParam.Data data)
        {
            if (data == null) return;

            if (m_StageName != null)
            {
                m_StageName.text = data.GetName();
            }

            if (m_Attribute != null)
            {
                // With more than one attribute, StateMain_Main will start rotating, for example
                // with two attributes the sprite alternates between them every cycle.
                m_AttributeIndex = 0;
                m_Attributes = data.GetAttrs();
                m_IsAttributePlural = m_Attributes != null && m_Attributes.Length > 1;
                if (m_Attributes != null && m_Attributes.Length > 0)
                {
                    m_Attribute.spriteName = appUIUtil.GetAttributeIconName(m_Attributes[0]);
                }
            }

            m_DropCharIndex = 0;
            m_DropCharIds = data.GetCharaIds();
            m_IsDropCharPlural = m_DropCharIds != null && m_DropCharIds.Length > 1;
            // With no drop characters, the icon is deactivated and the drop info block is hidden.
            // Otherwise the block is shown only when the first character's data exists.
            if (m_DropCharIds == null || m_DropCharIds.Length <= 0)
            {
                if (m_CharIcon != null)
                {
                    m_CharIcon.Deactivate();
                }
                if (m_DropInfoRoot != null)
                {
                    m_DropInfoRoot.SetActive(false);
                }
            }
            else
            {
                int id = (int)m_DropCharIds[0];
                bool isActive = SetupCharaInfo(id);
                if (m_DropInfoRoot != null)
                {
                    m_DropInfoRoot.SetActive(isActive);
                }
            }

            // The boss label is set even when there are no bosses, clearing it to an empty string
            // in white.
            m_BossIndex = 0;
            m_BossIds = data.GetBossIds();
            Color color = Color.white;
            string species = string.Empty;
            bool isBossExists = m_BossIds != null && m_BossIds.Length > 0;
            if (isBossExists == true)
            {
                species = GetBossSpecies(m_BossIds[0], ref color);
            }
            appUIUtil.SetLabelText(m_BossSpecies, species, color);
        }

        /// <summary>
        /// Shows one drop character: the icon takes the id first. The rarity and name labels are
        /// coloured by the character's attribute, and true is returned only when character data was
        /// found.
        /// </summary>
        private bool SetupCharaInfo(int id)
        {
            if (m_CharIcon != null)
            {
                m_CharIcon.Activate();
                m_CharIcon.SetCharaParamId(id, true);
            }

            appCharaParam.Data data = appCharaParam.GetData(id);
            if (data != null)
            {
                // The colour table is indexed by the attribute type's integer value.
                Color attrColor = appUIUtil.ATTRIBUTE_COLOR_TABLE[(int)data.GetAttrType()];

                if (m_DropRarity != null)
                {
                    m_DropRarity.gameObject.SetActive(!(data == null));
                }
                // The rarity label reads as a star followed by the number, for example 4 gives
                // "★4".
                string rarity = "★" + (data != null ? data.GetRarity().ToString() : "1");
                appUIUtil.SetLabelText(m_DropRarity, rarity, attrColor);
                appUIUtil.SetLabelText(m_DropName, data.GetName(), attrColor);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Used by UIList after Connect to place the row at its grid cell position.
        /// </summary>
        public void SetPos(Vector3 pos)
        {
            if (m_Trans != null)
            {
                m_Trans.localPosition = pos;
            }
        }

        /// <summary>
        /// Re-parents the row and resets its local position, scale and rotation. It returns false
        /// only when the row has no transform.
        /// </summary>
        public bool Connect(Transform parent)
        {
            if (m_Trans == null) return false;

            m_Trans.parent = parent;
            m_Trans.localPosition = Vector3.zero;
            m_Trans.localScale = Vector3.one;
            m_Trans.localRotation = Quaternion.identity;

            return true;
        }

        /// <summary>
        /// Rows with a single attribute and a single drop character stay here forever. Others start
        /// the close → setup → open cycle once 1.5 seconds have passed in this state.
        /// </summary>
        private void StateMain_Main(sysStateMachine state)
        {
            if (m_IsAttributePlural == false && m_IsDropCharPlural == false) return;
            if (state.time > CHANGE_INTERVAL)
            {
                state.RequestState("close");
                return;
            }
        }

        /// <summary>
        /// Runs while the row is hidden, so the new content appears with the open tween. For
        /// example, with three attributes the index goes 0→1→2→0.
        /// </summary>
        private void StateSetup_Begin(sysStateMachine state)
        {
            m_AttributeIndex = m_Attributes != null && m_AttributeIndex >= m_Attributes.Length - 1 ? 0 : ++m_AttributeIndex;
            if (m_Attribute != null && m_Attributes != null && m_AttributeIndex < m_Attributes.Length)
            {
                m_Attribute.spriteName = appUIUtil.GetAttributeIconName(m_Attributes[m_AttributeIndex]);
            }

            // The icon is given the next character before "setup" waits on isIconSetuped, so the
            // row does not reopen with a blank icon.
            m_DropCharIndex = m_DropCharIds != null && m_DropCharIndex >= m_DropCharIds.Length - 1 ? 0 : ++m_DropCharIndex;
            if (m_CharIcon != null && m_DropCharIds != null && m_DropCharIndex < m_DropCharIds.Length)
            {
                int id = (int)m_DropCharIds[m_DropCharIndex];
                SetupCharaInfo(id);
            }

            // Boss species rotates in step with the other rotations, and the label falls back to
            // white empty text when no boss is found.
            m_BossIndex = m_BossIds != null && m_BossIndex >= m_BossIds.Length - 1 ? 0 : ++m_BossIndex;
            Color color = Color.white;
            string species = string.Empty;
            if (m_BossIds != null && m_BossIndex < m_BossIds.Length)
            {
                species = GetBossSpecies(m_BossIds[m_BossIndex], ref color);
            }
            appUIUtil.SetLabelText(m_BossSpecies, species, color);
        }

        /// <summary>
        /// Waits for the new character icon to finish loading before starting the open tween.
        /// </summary>
        private void StateSetup_Main(sysStateMachine state)
        {
            if (m_CharIcon != null && m_CharIcon.isIconSetuped == false) return;
            state.RequestState("open");
        }

        /// <summary>
        /// Starts the row's own open tween (group 20). StateOpen_Main waits for it and then returns
        /// the row to "main", which resets that state's timer.
        /// </summary>
        private void StateOpen_Begin(sysStateMachine state)
        {
            m_OpenClose.Open(TWEEN_OPEN);
        }

        private void StateOpen_Main(sysStateMachine state)
        {
            if (m_OpenClose.IsOpened == true)
            {
                state.RequestState("main");
            }
        }

        /// <summary>
        /// Starts the row's close tween (group 21); StateClose_Main moves to "setup" once the row
        /// is fully closed.
        /// </summary>
        private void StateClose_Begin(sysStateMachine state)
        {
            m_OpenClose.Close(TWEEN_CLOSE);
        }

        private void StateClose_Main(sysStateMachine state)
        {
            if (m_OpenClose.IsClosed == true)
            {
                state.RequestState("setup");
            }
        }

        /// <summary>
        /// Looks up the boss and returns the localized species name. color is changed only when the
        /// boss exists; otherwise an empty string is returned and the caller's colour is kept.
        /// </summary>
        private string GetBossSpecies(long id, ref Color color)
        {
            appBossParam.Data data = appBossParam.GetData(id);
            if (data != null)
            {
                color = appUIUtil.ATTRIBUTE_COLOR_TABLE[(int)data.GetAttrType()];
                string key = data.GetSpeciesType().ToString();
                return appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Species", key);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Pairs an On and an Off object so that a single flag shows one and hides the other.
    /// </summary>
    private class UISwitchObject
    {
        private GameObject m_On = null;
        private GameObject m_Off = null;

        public UISwitchObject(GameObject on, GameObject off)
        {
            m_On = on;
            m_Off = off;
        }

        public UISwitchObject(GameObject root, string on, string off)
        {
            if (root != null)
            {
                m_On = GameObjectUtil.FindChildAll(root, on);
                m_Off = GameObjectUtil.FindChildAll(root, off);
            }
        }

        /// <summary>
        /// The On object is active when isActive is true, and the Off object is active when it is
        /// false.
        /// </summary>
        public void SetActive(bool isActive)
        {
            const bool is_act_transform_node = true;
            if (m_On != null) m_On.SetActive(isActive == is_act_transform_node);
            if (m_Off != null) m_Off.SetActive(!isActive);
        }

        public void On()
        {
            SetActive(true);
        }

        public void Off()
        {
            SetActive(false);
        }
    }

    /// <summary>
    /// Builds the key that rows are sorted and searched by: the row's position in the data list.
    /// For example, index 2 gives 2. A null entry gets long.MaxValue, so it sorts after every
    /// real row.
    /// </summary>
    private static long GetDispId(appEventParam.Data data, int index)
    {
        return (data != null) ? index : long.MaxValue;
    }

#endregion Quest Data Class.

#region Quest Function.

    /// <summary>
    /// Builds the list for one tab from all event info keyed by stage id. Each stage passes through
    /// IsAddEvent, and the matching entries are gathered and sorted. Null is returned when no event
    /// info exists or nothing matches.
    /// </summary>
    private List<appEventParam.Data> GetStageDatas(Mode mode, long limit)
    {
        Dictionary<long, appEventParam.EventInfo> eventDatas = appEventParam.eventDatas;
        if (eventDatas == null || eventDatas.Count <= 0)
        {
            return null;
        }

        List<appEventParam.Data> resultList = new List<appEventParam.Data>();

        List<appEventParam.Data> list = new List<appEventParam.Data>();
        // One server-time reading is shared by every stage check, so all entries are judged
        // against the same moment.
        long now = appNetworkElement.GetCurrentTime();
        foreach (KeyValuePair<long, appEventParam.EventInfo> pair in eventDatas)
        {
            // openList is assigned by IsAddEvent on every call, but only the entries of accepted
            // stages are added.
            if (IsAddEvent(pair.Value.datas, pair.Key, now, limit, mode, out list) == true)
            {
                resultList.AddRange(list);
            }
        }
        if (resultList == null || resultList.Count <= 0)
        {
            return null;
        }

        // Open events come first in end-time order, followed by the rest in start-time order; see
        // SortEventQuests.
        resultList.Sort(SortEventQuests);

        return resultList;
    }

    /// <summary>
    /// Accepts a stage when its stage type fits the mode and at least one of its entries is
    /// open-type, starts before limit and has not yet ended. The matching entries come back in
    /// openList.
    /// </summary>
    private bool IsAddEvent(List<appEventParam.Data> datas, long stageId, long nowTime, long limit, Mode mode, out List<appEventParam.Data> openList)
    {
        openList = null;

        appStageParam.Data data = appStageParam.GetData((int)stageId);
        if (data == null)
        {
            return false;
        }

        appCommonParam.StageType stageType = data.GetType();
        // ADVENT accepts only ADVENT_5, EVENT accepts only ADVENT_4, and TURTLE accepts either
        // KAME_FORECAST or RARE_KAME_FORECAST.
        switch (mode)
        {
            case Mode.ADVENT:
                if (stageType != appCommonParam.StageType.ADVENT_5)
                {
                    return false;
                }
                break;
            case Mode.EVENT:
                if (stageType != appCommonParam.StageType.ADVENT_4)
                {
                    return false;
                }
                break;
            case Mode.TURTLE:
                if (stageType != appCommonParam.StageType.KAME_FORECAST && stageType != appCommonParam.StageType.RARE_KAME_FORECAST)
                {
                    return false;
                }
                break;
        }

        // For example, with limit set to midnight at the end of tomorrow, an entry starting at
        // noon tomorrow and ending next week is kept. An entry starting exactly at limit, or one
        // that has already ended, is dropped.
        System.Predicate<appEventParam.Data> isOpened =
            (appEventParam.Data o) =>
            {
                if (o.isTypeOpen == false)
                {
                    return false;
                }
                if (limit <= o.GetStartAt())
                {
                    return false;
                }
                return nowTime < o.GetEndAt();
            };
        openList = datas.FindAll(isOpened);
        if (openList == null || openList.Count <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// An open entry sorts before one that is not open. Two open entries are ordered by earlier end
    /// time, and two others by earlier start time, for example start 100 before start 200.
    /// </summary>
    private int SortEventQuests(appEventParam.Data a, appEventParam.Data b)
    {
        bool isOpenA = a.IsOpenEvent();
        bool isOpenB = b.IsOpenEvent();
        if (isOpenA == true && isOpenB == false)
        {
            return -1;
        }
        else if (isOpenA == false && isOpenB == true)
        {
            return 1;
        }
        else if (isOpenA == true && isOpenB == true)
        {
            long endA = (a != null) ? a.GetEndAt() : long.MaxValue;
            long endB = (b != null) ? b.GetEndAt() : long.MaxValue;
            return endA.CompareTo(endB);
        }

        long startA = (a != null) ? a.GetStartAt() : long.MaxValue;
        long startB = (b != null) ? b.GetStartAt() : long.MaxValue;
        return startA.CompareTo(startB);
    }

    /// <summary>
    /// Returns the Unix time at 00:00 two days after today, which is the end of tomorrow. For
    /// example, at 15:00 on day D it gives 00:00 on day D+2, and GetStageDatas uses it as the upper
    /// bound on start times.
    /// </summary>
    private long GetTomorrowEndTime()
    {
        long now = appNetworkElement.GetCurrentTime();

        DateTime time = sysTimerManager.GetTimeFromUnixSec(now);
        // Two days are added first and then the time of day is dropped, which gives midnight at
        // the end of tomorrow.
        time = time.AddDays(2);
        DateTime limit = new DateTime(time.Year, time.Month, time.Day);

        return sysTimerManager.GetUnixSec(limit);
    }

#endregion Quest Function.

#region System.

    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public appHomeEventScheduleView(string id)
        : base(id)
    {
    }

    /// <summary>
    /// リソースファイルパスを設定.
    /// </summary>
    private readonly string RESOURCE_PATH = "Prefabs/UI/Quest/Panel_EventSchedule.prefab";

    /// <summary>
    /// 初期化.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // タッチイベント登録.
        touchEvent.Initialize((int)TouchEvent.MAX);
        // Each tap handler is registered in the same slot as its TouchEvent value, which is the
        // slot BindEvent binds its button to.
        touchEvent.SetProcess(0, TouchEvent.RETURN, this.OnTouchReturn);
        touchEvent.SetProcess(0, TouchEvent.ADVENT, this.OnAdvent);
        touchEvent.SetProcess(0, TouchEvent.EVENT, this.OnEvent);
        touchEvent.SetProcess(0, TouchEvent.TURTLE, this.OnTurtle);

        // These states run the tab switch; the list is closed, reloaded and reopened while the
        // rest of the panel stays up.
        m_State.AddState("listOpen", StateListOpen_Begin, StateListOpen_Main);
        m_State.AddState("listClose", StateListClose_Begin, StateListClose_Main);
    }

    /// <summary>
    /// データセットアップ.
    /// </summary>
    private void ObjectSetup(GameObject root)
    {
        // Uses m_CurrentMode, so the first list shown is the tab last chosen in any instance; no
        // data leaves the list empty.
        m_UI = new UIEventSchedule(root);
        long limit = GetTomorrowEndTime();
        m_Datas = GetStageDatas(m_CurrentMode, limit);
        m_UI.Setup(ref m_Datas, m_CurrentMode);
    }

    /// <summary>
    /// 解放処理.
    /// </summary>
    public override void Release()
    {
        // The button container and the UI tree are released before the base class, and both are
        // set to null.
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        if (m_UI != null)
        {
            m_UI.Release();
            m_UI = null;
        }

        base.Release();
    }

    /// <summary>
    /// 更新処理.
    /// </summary>
    public override void Update()
    {
        // The base update runs the view state machine first; m_UI then ticks the list rows.
        base.Update();

        if (m_UI != null)
        {
            m_UI.Update();
        }
    }

    /// <summary>
    /// ロード状態の最初のフレーム呼び出し.
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // リソースの取得.
        m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, this.RESOURCE_PATH));
    }

    /// <summary>
    /// ロード状態の最後のフレーム呼び出し.
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
        // ロードしたオブジェクトの構築.
        sysAssetLoader.RequestInfo ri = m_Requests.Get(GetId());
        // If the load request is missing nothing is built, and later states that use m_UI or
        // m_OpenClose expect this step to have succeeded.
        if (ri != null)
        {
            m_BtnContainer = appUIUtil.SetupButtonContainer(ri, GetId());
            m_OpenClose = new appUiOpenCloseController();
            // The panel controller must exist before ObjectSetup and before the tween reset below,
            // both of which rely on the loaded root.
            m_OpenClose.Initialize(m_BtnContainer.RootObject);
            ObjectSetup(m_BtnContainer.RootObject);

            // タッチイベントのバインド.
            BindEvent();

            // Open前のデフォルト設定.
            NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(appUiOpenCloseController.OPEN_TWEEN_GROUP_ID);
            // Resetting the open tween group puts the panel at the start of its open animation, so
            // it does not show before StateOpen_Main plays it.
            if (group != null && group.tweens.Length > 0)
            {
                group.Reset();
            }
        }
    }

    /// <summary>
    /// オープン状態の最初のフレーム呼び出し.
    /// </summary>
    protected override void StateOpen_Begin(sysStateMachine state)
    {
    }

    /// <summary>
    /// オープン状態のメインステップ呼び出し.
    /// </summary>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Moves through OpenStateProc one step per frame as each wait condition is met; END only
        // idles until the state changes.
        switch ((OpenStateProc)state.proc)
        {
            case OpenStateProc.ICON_SETUP:
                if (m_UI.IsSetupedCharaIcon() == true)
                {
                    state.proc = (int)OpenStateProc.OPEN_WAIT;
                    state.time = 0.0f;
                }
                break;
            case OpenStateProc.OPEN_WAIT:
                // The 0.1 second pause counts from the moment the icons became ready, because
                // ICON_SETUP resets state.time.
                if (state.time > 0.1f)
                {
                    m_OpenClose.Open();
                    state.proc = (int)OpenStateProc.OPENED_WAIT;
                }
                break;
            case OpenStateProc.OPENED_WAIT:
                if (m_OpenClose.IsOpened == true)
                {
                    state.RequestState("main");
                    state.proc = (int)OpenStateProc.END;
                }
                break;
            case OpenStateProc.END:
                break;
        }
    }

    /// <summary>
    /// オープン状態の最後のフレーム呼び出し.
    /// </summary>
    protected override void StateOpen_End(sysStateMachine state)
    {
        // Signals the base view that opening has finished.
        m_OpenEnd = true;
    }

    /// <summary>
    /// クローズ状態の最初のフレーム呼び出し.
    /// </summary>
    protected override void StateClose_Begin(sysStateMachine state)
    {
        // Starts the whole-panel close tween; StateClose_Main then waits for it.
        m_OpenClose.Close();
    }

    /// <summary>
    /// クローズ状態のメインステップ呼び出し.
    /// </summary>
    protected override void StateClose_Main(sysStateMachine state)
    {
        if (m_OpenClose.IsClosed == true)
        {
            // After the panel has fully closed, the view moves to "idle".
            state.RequestState("idle");
        }
    }

    /// <summary>
    /// クローズ状態の最後のフレーム呼び出し.
    /// </summary>
    protected override void StateClose_End(sysStateMachine state)
    {
        // Signals the base view that closing has finished.
        m_CloseEnd = true;
    }

    /// <summary>
    /// リストオープン状態の最初のフレーム呼び出し.
    /// </summary>
    private void StateListOpen_Begin(sysStateMachine state)
    {
        // m_UI.list may be null when the panel root lacked a usable list; each list state then
        // passes straight through.
        UIList list = m_UI.list;
        if (list != null)
        {
            list.Open();
        }
    }

    /// <summary>
    /// リストオープン状態のメインステップ呼び出し.
    /// </summary>
    private void StateListOpen_Main(sysStateMachine state)
    {
        UIList list = m_UI.list;
        // Returns to "main", where taps are accepted again, only after the list tween has
        // finished.
        if (list == null || list.isOpened == true)
        {
            state.RequestState("main");
            return;
        }
    }

    /// <summary>
    /// リストクローズ状態の最初のフレーム呼び出し.
    /// </summary>
    private void StateListClose_Begin(sysStateMachine state)
    {
        UIList list = m_UI.list;
        if (list != null)
        {
            list.Close();
        }
    }

    /// <summary>
    /// リストクローズ状態のメインステップ呼び出し.
    /// </summary>
    private void StateListClose_Main(sysStateMachine state)
    {
        UIList list = m_UI.list;
        if (list == null || list.isClosed == true)
        {
            // The new data is loaded while the list is hidden. m_CurrentMode is updated only here,
            // so a mode change that never reaches this point leaves the old tab current.
            long limit = GetTomorrowEndTime();
            m_Datas = GetStageDatas(m_NextMode, limit);
            m_UI.Setup(ref m_Datas, m_NextMode);
            m_CurrentMode = m_NextMode;
            state.RequestState("listOpen");
            return;
        }
    }

    /// <summary>
    /// タッチイベント.戻る.
    /// </summary>
    /// <param name="msg">メッセージ</param>
    protected override bool OnTouchReturn(sysEventController.Message msg)
    {
        // Taps are handled only in "main", so a tap during opening, closing or a tab switch is
        // ignored.
        if (m_State.GetCurrentStateName() != "main") return false;

        viewController.Pop();
        appSoundManager.instance.PlaySE("btnBack");

        return false;
    }

    private bool OnAdvent(sysEventController.Message msg)
    {
        if (m_State.GetCurrentStateName() != "main") return false;
        // Tapping the tab that is already shown does nothing; otherwise the list is closed and
        // reloaded as ADVENT.
        if (m_CurrentMode == Mode.ADVENT) return false;

        m_NextMode = Mode.ADVENT;
        m_State.RequestState("listClose");
        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

    private bool OnEvent(sysEventController.Message msg)
    {
        if (m_State.GetCurrentStateName() != "main") return false;
        // Same flow as OnAdvent, switching to the EVENT tab.
        if (m_CurrentMode == Mode.EVENT) return false;

        m_NextMode = Mode.EVENT;
        m_State.RequestState("listClose");
        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

    private bool OnTurtle(sysEventController.Message msg)
    {
        if (m_State.GetCurrentStateName() != "main") return false;
        // Same flow as OnAdvent, switching to the TURTLE tab.
        if (m_CurrentMode == Mode.TURTLE) return false;

        m_NextMode = Mode.TURTLE;
        m_State.RequestState("listClose");
        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

#endregion System.
}

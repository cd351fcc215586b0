/*
 * Runs one scrollable unit list window that serves several screens, chosen by WindowType: deck
 * building, strengthening, evolution, material and sale selection, friend rental, a plain list and
 * the collection book. After the prefab loads, SetupButton restores the static RegistData
 * settings, builds the character data, groups it into DataCategory entries, filters and sorts
 * them, then clones a fixed pool of 70 icon buttons and binds their events. Only icons near the
 * visible area are live: ListUpdate runs on open, on drag and while the spring panel moves, moves
 * Icon objects between the m_DisableIcons pool and per-category IconCategory lists, and places
 * them with GetPosInGrid. Taps reach touchEvent handlers that change m_Selects, the deck or the
 * filters and then call Refresh, which rebuilds m_CategoryDataCach. On close, the sort, filters
 * and scroll position go back into RegistData for the next instance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One view class drives every list screen; m_Type, fixed in the constructor, picks the window key,
/// the tap event bound to each icon, the scroll bar, the lock and gray rules and which filters
/// apply.
/// </summary>
public class appHomeUnitListView : appUIWindowViewBase {
    /// <summary>
    /// Loaded in StateLoad_Begin under this view's id; StateLoad_Main looks the request up by the
    /// same id once the loader is no longer busy.
    /// </summary>
    private const string PREFAB_NAME = "Prefabs/UI/Unit/Panel_UnitList.prefab";

    /// <summary>
    /// Indexed by (int)m_Type in ActivateWindow and ObjectsInitialize, so it must keep exactly one
    /// entry per WindowType value before MAX (eight today); a new WindowType needs a new entry here
    /// or those lookups go out of range.
    /// </summary>
    private static readonly string[] WINDOW_KEYS = {
        string.Empty,
        string.Empty,
        string.Empty,
        "UnitComposeSelect",
        "UnitSaleSelect",
        "UnitFriendRental",
        string.Empty,
        string.Empty
    };

    /// <summary>
    /// Set once by the constructor; it is never changed afterwards, so every per-type branch in the
    /// class sees the same value for the whole life of the view.
    /// </summary>
    private WindowType m_Type = WindowType.MAX;

    /// <summary>
    /// Created in SetupButton; most handlers and Refresh use it without a null check, so they rely
    /// on SetupButton having run during loading.
    /// </summary>
    private UIUnitList m_UI;
    /// <summary>
    /// Parking parent for pooled category tabs; CreateClone deactivates it, so any tab connected
    /// here is hidden without being destroyed.
    /// </summary>
    private GameObject m_DisableRoot;
    private UIPanel m_Panel;

    /// <summary>
    /// Bit mask of FILTER flags; Filter tests each bit on its own, so several conditions combine
    /// with AND.
    /// </summary>
    private int m_Filter     = (int)FILTER.NONE;
    private SORT m_SortType  = SORT.ATTRIBUTE;
    private appUICharaDataIcon.DispType m_IconType;
    /// <summary>
    /// Threshold passed to appUIUtil.CheckRarityOver before a sale, and also written into the
    /// warning text in place of "&lt;n&gt;".
    /// </summary>
    private const int CHECK_RARITY = 3;
    /// <summary>
    /// Box size used to test whether a category tab lies inside the scroll view; tabs outside it go
    /// back to the tab pool.
    /// </summary>
    private readonly Vector2 CATEGORY_TAG_SIZE = new Vector2(200f, 120f);

    /// <summary>
    /// Static, so settings written in StateClose_End survive this instance and are read by the next
    /// list view's SetupButton, whatever its WindowType.
    /// </summary>
    private static RegistData m_RegistDatas = new RegistData();

    /// <summary>
    /// Number of icon buttons cloned in CreateClone; it caps how many icons can be live at once,
    /// and ListUpdateVisible skips slots when the pool is empty.
    /// </summary>
    private const int ICON_MAX       = 70;
    /// <summary>
    /// Number of category tab clones; SetupCategoryTab returns null when all of them are in use.
    /// </summary>
    private const int CATEGORY_TAG_MAX = 5;
    /// <summary>
    /// Vertical space reserved above each category's icons when tabs are shown; both list passes
    /// add it so their height totals match.
    /// </summary>
    private const int CATEGORY_TAG_OFFSET = 50;
    /// <summary>
    /// Gap added between consecutive categories (not after the last one) when ListUpdate totals the
    /// content height.
    /// </summary>
    private const int CATEGORY_INTERVAL = 50;
    /// <summary>
    /// Tween group of the "None" label's open animation; CompornentSetup picks the tween by this
    /// group number.
    /// </summary>
    private const int NONE_ANIM_OPEN = 11;
    /// <summary>
    /// Tween group of the "None" label's close animation; the same value 10 also serves as a load
    /// and open state step number and as the cap on m_Selects in the material and sale handlers.
    /// </summary>
    private const int NONE_ANIM_CLOSE = 10;
    /// <summary>
    /// Id given to dummy characters built by CreateDataChara; wherever it appears, char_id is used
    /// as the key in its place.
    /// </summary>
    private const long INVALID_ID = -1000L;

    /// <summary>
    /// The "None" object shown by DispNone when there is nothing to list.
    /// </summary>
    private GameObject     m_Empty;
    /// <summary>
    /// False until the first OnActiveEnable, so the first activation skips Refresh; OnDecision_Sale
    /// clears it and OnSaleSuccess sets it again.
    /// </summary>
    private bool           m_IsRefresh   = false;
    private UITweener      m_TweenNoneOpen;
    private UITweener      m_TweenNoneClose;
    /// <summary>
    /// Last state passed to DispNone, so the open and close tweens only replay when emptiness
    /// changes.
    /// </summary>
    private bool           m_PrevNoneFlag = false;

    /// <summary>
    /// Fetched lazily in StateMain_Main from the scroll loop object; while it is enabled the list
    /// is rebuilt every frame.
    /// </summary>
    private SpringPanel    m_SpringPanel = null;

    private appUIScrollLoopView m_ScrollLoop;
    private UIGrid m_Grid;

    /// <summary>
    /// Filled by SetDeckData; until then deckParam is null and CompareInDeck falls through to the
    /// other sort keys.
    /// </summary>
    private Deck m_Deck = new Deck();

    /// <summary>
    /// Selected unit ids in tap order; an entry's index plus one is the number drawn on its icon,
    /// and CompareIsSelect sorts by that index.
    /// </summary>
    private List<long> m_Selects = new List<long>();

    /// <summary>
    /// Minimum rarity for the RARITY filter bit; only SetFilter and AddFilter with FILTER.RARITY
    /// change it.
    /// </summary>
    private int m_RarityFilter = 1;

    /// <summary>
    /// Attribute, weapon and job lists hold the allowed values; a unit passes a filter bit only if
    /// its value is in the list, so an empty list hides every unit.
    /// </summary>
    private List<appCommonParam.AttrType> m_AttributeFilter = new List<appCommonParam.AttrType>();
    private List<appCommonParam.WeaponType> m_WeaponFilter  = new List<appCommonParam.WeaponType>();
    private List<appCommonParam.JobType> m_JobFilter        = new List<appCommonParam.JobType>();
    /// <summary>
    /// Jobs the job filter window shows, as returned by UIJobFilter.Initialize in Refresh; compared
    /// with m_JobFilter to tell whether the job filter narrows anything.
    /// </summary>
    private List<appCommonParam.JobType> m_EnableJobs       = new List<appCommonParam.JobType>();
    /// <summary>
    /// Every job found among all listed characters, gathered in SetupButton; used as the "all jobs"
    /// default.
    /// </summary>
    private List<appCommonParam.JobType> m_ValidJobs        = new List<appCommonParam.JobType>();

    /// <summary>
    /// Per category, the ids that currently have a live icon; ListUpdateInvisible and
    /// ListUpdateVisible compare it with visibility to decide what to activate or release.
    /// </summary>
    private List<appHomeUnitListView.IconVisible> m_VisibleUnitList = new List<appHomeUnitListView.IconVisible>();
    /// <summary>
    /// Live icons grouped by category value, sorted by category and, inside each group, by key so
    /// GetIconBinarySearch can work.
    /// </summary>
    private List<appHomeUnitListView.IconCategory> m_ActiveIcons   = new List<appHomeUnitListView.IconCategory>();
    /// <summary>
    /// Pool of inactive icons; icons are taken from index 0 and added back at the end.
    /// </summary>
    private List<Icon>       m_DisableIcons   = new List<Icon>();
    /// <summary>
    /// Category data currently on screen, after filtering and sorting; every ListUpdate lays out
    /// from it.
    /// </summary>
    private DataCategory[]   m_CategoryDataCach = new DataCategory[0];
    private List<UICategoryTab> m_ActiveTabs   = new List<UICategoryTab>();
    private List<UICategoryTab> m_DisableTabs  = new List<UICategoryTab>();
    /// <summary>
    /// Cloned character buttons in clone order; the index here becomes the "iconId" sent with each
    /// tap and matches Icon.iconId.
    /// </summary>
    private List<UIButton> m_CharButtons       = new List<UIButton>();
    /// <summary>
    /// Ids of every member of every saved deck, gathered once in CompornentSetup; such units can't
    /// be picked as material or sold.
    /// </summary>
    private List<long>     m_InDeckIds         = new List<long>();

    /// <summary>
    /// Sets the beginner support flags that match the window type, then seeds the selection with
    /// the materials already stored in appHomeParams.
    /// </summary>
    public appHomeUnitListView(string id, WindowType type)
        : base(id)
    {
        m_Type = type;

        if (m_Type == WindowType.COMPOSITE)
        {
            // The flags are ORed so SaveBeginnerSupport runs only when at least one
            // SetBeginnerSupportFlag call reports a change.
            bool flag = false;
            flag |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.HOME_STRENGTHENING, true);
            flag |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.UNIT_STRENGTHENING, true);

            if (flag)
            {
                appPlayerPrefs.SaveBeginnerSupport();
            }
        }
        else if (m_Type == WindowType.SELECT_EVOLVE)
        {
            bool flag = false;
            flag |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.HOME_EVOLUTION, true);
            flag |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.UNIT_EVOLUTION, true);

            if (flag)
            {
                appPlayerPrefs.SaveBeginnerSupport();
            }
        }
        else if (m_Type == WindowType.FRIEND_RENTAL)
        {
            bool flag = false;
            flag |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.HOME_RENTALUNIT, true);
            flag |= appPlayerPrefs.SetBeginnerSupportFlag(appBeginnerSupport.Type.UNIT_RENTALUNIT, true);

            if (flag)
            {
                appPlayerPrefs.SaveBeginnerSupport();
            }
        }

        // Seeding from shared Materials means reopening material selection shows the earlier picks
        // already numbered.
        m_Selects.AddRange(appHomeParams.Instance.Materials);
    }

    //==============================================.
    private bool IsLockCheckWindow
    {
        get
        {
            return (m_Type == WindowType.COMPOSITE ||
                    m_Type == WindowType.SELECT_MATERIAL ||
                    m_Type == WindowType.SALE);
        }
    }

    /// <summary>
    /// Picks the window key for this screen type from WINDOW_KEYS.
    /// </summary>
    protected override NGUIWindowBase ActivateWindow()
    {
        return Window.Activate(WINDOW_KEYS[(int)m_Type]);
    }

    /// <summary>
    /// Maps each TouchEvent to its handler for the MAIN state; the table is sized by
    /// TouchEvent.MAX, so new events must come before MAX.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        touchEvent.Initialize((int)TouchEvent.MAX);

        touchEvent.SetProcess((int)State.MAIN, TouchEvent.RETURN         , OnTouchClose      );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SELECT_ORGANIZE, OnSelectOrganize );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SELECT_COMPOSITE, OnSelectComposite   );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SELECT_EVOLVE   , OnSelectEvolve   );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SELECT_MATERIAL , OnSelectMaterial );
        // Material and sale reset share OnReset, which clears the selection and then adjusts
        // whichever panel matches m_Type.
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.RESET_MATERIAL  , OnReset          );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.DECISION_MATERIAL, OnDecision_Material);    
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SELECT_SALE      , OnSelectSale    );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.RESET_SALE       , OnReset    );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.DECISION_SALE    , OnDecision_Sale);
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SELECT_RENTAL     , OnFriendRental       );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.DECISION_RENTAL , OnDecision_FriendRental);
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SHOW_STATUS     , OnUnitStatus       );

        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SORT_OPEN       , OnSortOpen         );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SORT_SELECT     , OnSortSelect       );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.SORT_CLOSE      , OnSortClose        );

        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_OPEN     , OnFilterOpen       );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_ATTRIBUTE_ALL, OnFilterAttributeAll);
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_ATTRIBUTE    , OnFilterAttribute);
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_WEAPON_ALL    , OnFilterWeaponAll  );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_WEAPON        , OnFilterWeapon     );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_JOB_ALL      , OnFilterJobAll     );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_JOB_ALL_CLAER , OnFilterJobAllClear);
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_JOB      , OnFilterJob        );
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_DECISION, OnFilterDecision);
        touchEvent.SetProcess((int)State.MAIN, TouchEvent.FILTER_CLOSE    , OnFilterClose    );
    }

    /// <summary>
    /// Builds the whole list once the prefab is in place. The order matters: settings are restored
    /// and filters built before the data is grouped, icons are cloned before CompornentSetup wraps
    /// them, and Refresh at the end rebuilds the category cache with the completed job filter.
    /// </summary>
    private void SetupButton()
    {
        m_UI = new UIUnitList(m_BtnContainer.RootObject, m_Type);
        // Filter bits, sort and icon type come from the static RegistData, so the list opens as it
        // was last closed.
        m_Filter = m_RegistDatas.filter;
        m_SortType = m_RegistDatas.sortType;
        m_IconType = m_RegistDatas.iconType;

        switch (m_Type)
        {
            case WindowType.SELECT_EVOLVE:
                // Evolution selection lists only units that have evolve or mutate entries.
                AddFilter(FILTER.ABLE_EVOLVE);
                break;
            case WindowType.COLLECTION:
                // The collection always opens sorted by number with number icons, and it drops the
                // saved filter arrays so the next list of any type rebuilds them from the check
                // boxes.
                m_SortType = SORT.NUMBER;
                m_IconType = appUICharaDataIcon.DispType.NUMBER;
                m_RegistDatas.attributeFilter = null;
                m_RegistDatas.weaponFilter = null;
                m_RegistDatas.jobFilter = null;
                break;
        }

        // Clearing first drops any saved ABLE_EVOLVE or RARITY bit; SELECT_EVOLVE gets its bit
        // back in Refresh.
        ClearFilter();
        AddFilter(FILTER.ATTRIBUTE);
        AddFilter(FILTER.WEAPON);
        AddFilter(FILTER.JOB);

        //属性のクローン
        m_AttributeFilter.Clear();
        // With no saved list, the allowed attributes are read from the check boxes as the prefab
        // left them.
        if(m_RegistDatas.attributeFilter == null) {
            FilterItem[] items = m_UI.Filter.Attributes;
            foreach(FilterItem a in items) {
                if(a.IsCheck) {
                    m_AttributeFilter.Add((appCommonParam.AttrType)a.Type);
                }
            }
        }
        else {
            m_AttributeFilter.AddRange(m_RegistDatas.attributeFilter);
        }

        //武器のクローン
        m_WeaponFilter.Clear();
        if(m_RegistDatas.weaponFilter == null) {
            FilterItem[] items = m_UI.Filter.Weapons;
            foreach(FilterItem a in items) {
                if(a.IsCheck) {
                    m_WeaponFilter.Add((appCommonParam.WeaponType)a.Type);
                }
            }
        }
        else {
            m_WeaponFilter.AddRange(m_RegistDatas.weaponFilter);
        }

        //職業のクローン
        bool flag = false;
        m_JobFilter.Clear();
        // A saved job list is used only if it did not cover every enabled job; otherwise flag
        // stays false and all valid jobs are used below.
        if(m_RegistDatas.jobFilter != null && !m_RegistDatas.isRegistJobFilterAll) {
            m_JobFilter.AddRange(m_RegistDatas.jobFilter);
            flag = true;
        }

        appNetworkElement.DataChara[] datas = GetCharaDatas(m_Type, IsCollectionFromParam());
        DataCategory[] categories = GetCategoryDatas(datas, m_SortType);
        // This first pass runs before the job list default is filled in; Refresh at the end
        // filters again with the final lists.
        categories = Filter(categories, m_Filter, m_Type == WindowType.COLLECTION);
        Sort(ref categories, m_SortType);

        // Runs before any Icon exists, so here it only reaches the friend rental icon.
        SetIconsType(m_IconType);
        CreateClone();

        CompornentSetup(datas, categories);
        ObjectsInitialize(m_BtnContainer.RootObject, GetCharas(categories));
        BindEvents();

        //職業フィルターのセットア
        if(datas != null) {
            m_ValidJobs.Clear();
            for(int j=0 ; j < datas.Length ; ++j) {
                appNetworkElement.DataChara charaData = datas[j];
                if(charaData.param == null) {
                    continue;
                }
                appCharaParam.Data param = charaData.param.root as appCharaParam.Data;
                if(param == null) {
                    continue;
                }
                appCommonParam.JobType job = param.GetJobType();
                if(!m_ValidJobs.Contains(job)) {
                    m_ValidJobs.Add(job);
                }
            }
        }
        // An empty job filter with no saved list becomes "all valid jobs", so the JOB bit hides
        // nothing on first open.
        if(m_JobFilter.Count <= 0 && !flag) {
            m_JobFilter.AddRange(m_ValidJobs.ToArray());
        }

        RefreshFilters();

        // Rebuilds data and icon type without laying out icons; StateOpen_Begin and StateOpen_Main
        // call ListUpdate later.
        Refresh(false, false);
    }

    /// <summary>
    /// Makes the pool of icon buttons from the single "CharaButton" template and picks which scroll
    /// bar the scroll view uses.
    /// </summary>
    private void CreateClone()
    {
        m_DisableRoot = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "DisableRoot");

        GameObject reference = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "CharaButton");
        if(reference != null)
        {
            // When a DisableRoot exists, the template is moved under the grid and hidden so the
            // clones, parented next to it, land in the grid.
            if(m_DisableRoot != null)
            {
                m_DisableRoot.SetActive(false);

                GameObject gridObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "UnitListGrid");
                if(gridObj != null)
                {
                    reference.transform.parent = gridObj.transform;
                }
                reference.SetActive(false);
            }

            // Seventy clones are named Btn_Chara001 to Btn_Chara070; CompornentSetup finds them
            // again by these names in the same order.
            GameObject[] clone = appUIUtil.DuplicateObject(reference, ICON_MAX);
            if(clone != null)
            {
                for(int i=0 ; i<clone.Length ; ++i)
                {
                    clone[i].name = "Btn_Chara" + (i+1).ToString("000");
                    clone[i].transform.parent = reference.transform.parent;
                    clone[i].transform.localPosition = Vector3.zero;
                    clone[i].transform.localScale = Vector3.one;
                    clone[i].transform.localRotation = Quaternion.identity;

                    UIButton btn = clone[i].GetComponent<UIButton>();
                    if(btn != null)
                    {
                        // The first clone is kept in m_CharButtons but not registered with the
                        // container; every clone still gets an iconId equal to its index.
                        if(i != 0)
                        {
                            m_BtnContainer.AddButton(btn);
                        }
                        m_CharButtons.Add(btn);
                    }
                }
            }
        }

        m_Panel = GameObjectUtil.FindChildComponentAll<UIPanel>(m_BtnContainer.RootObject, "Scroll View");

        GameObject scroll = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Scroll View");
        if(scroll != null)
        {
            UIScrollView uiScroll = scroll.GetComponent<UIScrollView>();
            if(uiScroll != null)
            {
                UIScrollBar shortBar = null;
                scroll = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "ScrollBarShort");
                if(scroll != null)
                {
                    shortBar = scroll.GetComponent<UIScrollBar>();
                }
                UIScrollBar longBar = null;
                scroll = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "ScrollBarLong");
                if(scroll != null)
                {
                    longBar = scroll.GetComponent<UIScrollBar>();
                }

                bool flag = false;
                flag |= m_Type == WindowType.SELECT_MATERIAL;
                flag |= m_Type == WindowType.FRIEND_RENTAL;
                flag |= m_Type == WindowType.SALE;
                // Material, rental and sale screens get the short bar and hide the long one; every
                // other type does the reverse.
                if(flag)
                {
                    uiScroll.verticalScrollBar = shortBar;
                    if(longBar != null)
                    {
                        longBar.gameObject.SetActive(false);
                    }
                }
                else
                {
                    uiScroll.verticalScrollBar = longBar;
                    if(shortBar != null)
                    {
                        shortBar.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Wraps the cloned buttons in appUICharaDataIcon objects and pools them, clones the category
    /// tabs, reads the "None" tweens, gathers deck members and hooks the drag callback.
    /// </summary>
    private void CompornentSetup(appNetworkElement.DataChara[] charas, DataCategory[] categories)
    {
        // Keeps the filtered and sorted categories; StateOpen_Begin lays them out.
        m_CategoryDataCach = categories;

        UIButton btn = null;

        UILabel none = GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "LabelNone", true);
        if(none != null)
        {
            UITweener[] uiTweens = none.GetComponents<UITweener>();
            if(uiTweens != null && uiTweens.Length > 0)
            {
                for(int i=0 ; i<uiTweens.Length ; ++i)
                {
                    // Tween groups 11 and 10 tell the open and close animations of the "None"
                    // label apart.
                    if(uiTweens[i].tweenGroup == NONE_ANIM_OPEN)
                    {
                        m_TweenNoneOpen = uiTweens[i];
                    }
                    else if(uiTweens[i].tweenGroup ==  NONE_ANIM_CLOSE)
                    {
                        m_TweenNoneClose = uiTweens[i];
                    }
                }
            }
        }

        // Starts in the "not empty" state with the close tween played, so DispNone plays the open
        // tween the first time the list is empty.
        if(m_TweenNoneClose != null)
        {
            m_PrevNoneFlag = false;
            m_TweenNoneClose.PlayForward();
        }

        if(charas != null)
        {
            List<appUICharaDataIcon> iconList = new List<appUICharaDataIcon>();
            // Walks Btn_Chara001, 002 and on, stopping at the first name the container cannot
            // find, so icon order follows clone order.
            for(int reference = 1
                ; (btn = m_BtnContainer.GetSearchButton("Btn_Chara" + reference.ToString("000"))) != null
                ; reference++)
            {
                appUICharaDataIcon icon = new appUICharaDataIcon(btn.gameObject, appUICharaDataIcon.IconType.LIST);
                if(icon == null)
                {
                    continue;
                }
                appUICharaIcon charaIcon = icon.charaIcon;
                if(charaIcon != null)
                {
                    charaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", "Empty");
                    icon.SetLuckObjects("Luck", "LuckLabel", "LuckMax", "ExtLuck", "ExtLuckMax");
                    icon.SetLevelLabel("LvLabel");
                    icon.SetLvMaxObject("Max");
                    icon.SetLvMaxWithTas("MaxRainbow");
                    icon.SetNew("New");
                    icon.SetUsing("Using");
                    icon.SetLock("Lock");
                    icon.SetSelect("Select");
                    icon.SetHPLabel("HPLabel");
                    icon.SetAttackLabel("AttackLabel");
                    icon.SetSpeedLabel("SpeedLabel");
                    icon.SetNumberLabel("NumberLabel");
                }
                iconList.Add(icon);
            }

            // Icons get ids 0, 1, 2… in the same order as m_CharButtons, which is how a tap's
            // iconId finds its Icon.
            int iconId = 0;
            for(int i = 0; i < iconList.Count; i++)
            {
                appUICharaDataIcon iconObj = iconList[i];
                Icon icon = new Icon();
                icon.dataIcon = iconObj;
                icon.iconId = iconId++;
                m_DisableIcons.Add(icon);
            }
        }

        GameObject tabObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "CategoryTab");
        if(tabObj != null) {
            // Five tab clones named CategoryTab01 to 05 start parked under DisableRoot and go into
            // the tab pool.
            GameObject[] clone = appUIUtil.DuplicateObject(tabObj, CATEGORY_TAG_MAX);
            for(int i = 0; clone != null && i < clone.Length; ++i) {
                GameObject obj = clone[i];
                if(obj == null) {
                    continue;
                }

                obj.name = "CategoryTab" + (i + 1).ToString("00");
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = Vector3.one;
                obj.transform.localRotation = Quaternion.identity;

                UICategoryTab uiTab = new UICategoryTab();
                if(uiTab != null) {
                    uiTab.root = obj;
                    uiTab.label = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "Label");
                    uiTab.Connect(m_DisableRoot);
                    m_DisableTabs.Add(uiTab);
                }
            }
        }

        // Reset buttons start enabled only if materials were carried over in m_Selects.
        m_UI.CompositeSelect.SetButtonResetEnable(m_Selects.Count > 0);
        m_UI.Sale.SetButtonResetEnable(m_Selects.Count > 0);

        // The rental panel starts showing the unit currently saved as the friend rental.
        if(m_Type == WindowType.FRIEND_RENTAL)
        {
            appUICharaDataIcon icon = m_UI.FriendRental.Icon;
            if(icon != null)
            {
                long friendId = appPlayerPrefs.GetFriendRentalId();
                icon.SetCharaDataId(friendId);
            }
        }

        SetIconsType(m_IconType);

        UIGrid[] grids = m_BtnContainer.RootObject.GetComponentsInChildren<UIGrid>();
        for(int i=0 ; i<grids.Length ; ++i)
        {
            grids[i].Reposition();
        }

        // Collects member ids of all saved decks, counting only each deck's valid members, so
        // material and sale screens can refuse or grey them.
        appPlayerPrefs.UserDeckParam[] decks = appPlayerPrefs.ownDecks;
        if(decks != null && decks.Length > 0)
        {
            for(int j=0 ; j<decks.Length ; ++j)
            {
                appPlayerPrefs.UserDeckParam d = decks[j];
                int len = d.GetValidMemberCount();
                for(int l=0 ; l<len ; ++l)
                {
                    appPlayerPrefs.UserDeckParam.MemberParam p = d.GetParam(l);
                    if(p != null)
                    {
                        m_InDeckIds.Add(p.id);
                    }
                }
            }
        }

        m_ScrollLoop = GameObjectUtil.FindChildComponentAll<appUIScrollLoopView>(m_BtnContainer.RootObject, "Scroll View", true);
        if(m_ScrollLoop != null)
        {
            m_Grid = GameObjectUtil.FindChildComponentAll<UIGrid>(m_ScrollLoop.gameObject, "UnitListGrid", true);
            if(m_Grid != null)
            {
                // The grid's own layout is disabled because GetPosInGrid places each icon by hand;
                // an enabled grid would reposition them.
                m_Grid.enabled = false;
            }

            UIScrollViewExt scrollExt = m_ScrollLoop.ScrollView as UIScrollViewExt;
            if(scrollExt != null)
            {
                // Every drag of the scroll view reruns ListUpdate so icons are swapped in as new
                // rows come into view.
                scrollExt.onDrag = OnDrag;
            }
        }
    }

    /// <summary>
    /// Binds list buttons, sort buttons and the three filter pages to touch events, attaching the
    /// values each handler reads from the message.
    /// </summary>
    private void BindEvents()
    {
        UIButton btn = null;

        for(int reference = 0; reference < m_CharButtons.Count; reference++)
        {
            btn = m_CharButtons[reference];
            // Tap behaviour follows the window type, holding a button always opens the status
            // view, and the button's index is attached as "iconId".
            NGUIButtonHoldExtention values = BindEventToButtonInList(btn, m_Type);
            if(values != null)
            {
                values.SetHoldEvent(m_Id, TouchEvent.SHOW_STATUS);
                values.values.AddField("iconId", reference);
            }
        }

        m_BtnContainer.BindButtonToEvent("Btn_Sort", TouchEvent.SORT_OPEN);
        m_BtnContainer.BindButtonToEvent("Btn_SortClose", TouchEvent.SORT_CLOSE);

        GameObject sortWindow = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "SortWindow");
        if(sortWindow != null)
        {
            for(int i = 0; i < (int)SORT.MAX; i++)
            {
                // Sort buttons are found by "Btn_" plus the SORT name, so renaming a SORT value
                // needs the prefab object renamed too; "type" holds the SORT index.
                btn = GameObjectUtil.FindChildComponentAll<UIButton>(sortWindow, "Btn_" + ((SORT)i).ToString());
                if(btn != null)
                {
                    UIButtonViewMessage msg = m_BtnContainer.BindButtonToEvent(btn, TouchEvent.SORT_SELECT, "btnNext", 1f);
                    if(msg != null)
                    {
                        msg.values.AddField("type", i);
                    }
                }
            }
        }

        UIButtonViewMessage uibtnCom;
        //属性
        uibtnCom = m_BtnContainer.BindButtonToEvent("Btn_AttributeFilter", TouchEvent.FILTER_OPEN);
        if(uibtnCom != null)
        {
            // All three filter buttons raise FILTER_OPEN; the "type" value tells OnFilterOpen
            // which page to show.
            uibtnCom.values.SetField("type", (int)FILTER.ATTRIBUTE);
        }

        //武器
        uibtnCom = m_BtnContainer.BindButtonToEvent("Btn_WeaponFilter", TouchEvent.FILTER_OPEN);
        if(uibtnCom != null)
        {
            uibtnCom.values.SetField("type", (int)FILTER.WEAPON);
        }

        //職業
        uibtnCom = m_BtnContainer.BindButtonToEvent("Btn_JobFilter", TouchEvent.FILTER_OPEN);
        if(uibtnCom != null)
        {
            uibtnCom.values.SetField("type", (int)FILTER.JOB);
        }

        m_BtnContainer.BindButtonToEvent("Btn_FilterClose", TouchEvent.FILTER_CLOSE);

        GameObject filterWindow = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "FilterWindow");
        if(filterWindow != null)
        {
            GameObject attrFilter = GameObjectUtil.FindChildAll(filterWindow, "Attribute");
            if(attrFilter != null)
            {
                GameObject checkBox = GameObjectUtil.FindChildAll(attrFilter, "CheckBox_Attribute_ALL");
                if(checkBox != null)
                {
                    btn = GameObjectUtil.FindChildComponentAll<UIButton>(checkBox, "CheckBox");
                    if(btn != null)
                    {
                        m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_ATTRIBUTE_ALL);
                    }
                }

                // One check box per attribute, found by enum name; its "type" is the enum index
                // that UIFilterItems.Check matches against FilterItem.Type.
                for(int i = 0; i < (int)appCommonParam.AttrType.NUM; i++)
                {
                    string attrName = ((appCommonParam.AttrType)i).ToString();
                    checkBox = GameObjectUtil.FindChildAll(attrFilter, "CheckBox_Attribute_" + attrName);
                    if(checkBox != null)
                    {
                        btn = GameObjectUtil.FindChildComponentAll<UIButton>(checkBox, "CheckBox");
                        if(btn != null)
                        {
                            UIButtonViewMessage msg = m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_ATTRIBUTE);
                            if(msg != null)
                            {
                                msg.values.AddField("type", i);
                            }
                        }
                    }
                }

                btn = GameObjectUtil.FindChildComponentAll<UIButton>(attrFilter, "Btn_OK");
                if(btn != null)
                {
                    m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_DECISION, "btnNext", 1f);
                }
            }

            GameObject weaponFilter = GameObjectUtil.FindChildAll(filterWindow, "Weapon");
            if(weaponFilter != null)
            {
                GameObject checkBox = GameObjectUtil.FindChildAll(weaponFilter, "CheckBox_Weapon_ALL");
                if(checkBox != null)
                {
                    btn = GameObjectUtil.FindChildComponentAll<UIButton>(checkBox, "CheckBox");
                    if(btn != null)
                    {
                        m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_WEAPON_ALL);
                    }
                }

                for(int i = 0; i < (int)appCommonParam.WeaponType.NUM; i++)
                {
                    string weaponName = ((appCommonParam.WeaponType)i).ToString();
                    checkBox = GameObjectUtil.FindChildAll(weaponFilter, "CheckBox_Weapon_" + weaponName);
                    if(checkBox != null)
                    {
                        btn = GameObjectUtil.FindChildComponentAll<UIButton>(checkBox, "CheckBox");
                        if(btn != null)
                        {
                            UIButtonViewMessage msg = m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_WEAPON);
                            if(msg != null)
                            {
                                msg.values.AddField("type", i);
                            }
                        }
                    }
                }

                btn = GameObjectUtil.FindChildComponentAll<UIButton>(weaponFilter, "Btn_OK");
                if(btn != null)
                {
                    m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_DECISION, "btnNext", 1f);
                }
            }

            GameObject jobFilter = GameObjectUtil.FindChildAll(filterWindow, "Job");
            if(jobFilter != null)
            {
                // The job page has select-all and clear-all buttons in place of an ALL check box.
                btn = GameObjectUtil.FindChildComponentAll<UIButton>(jobFilter, "Btn_SelectAll");
                if(btn != null)
                {
                    m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_JOB_ALL);
                }

                btn = GameObjectUtil.FindChildComponentAll<UIButton>(jobFilter, "Btn_CancelAll");
                if(btn != null)
                {
                    m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_JOB_ALL_CLAER);
                }

                GameObject checkBox = null;
                for(int i = 0; i < (int)appCommonParam.JobType.NUM; i++)
                {
                    string jobName = ((appCommonParam.JobType)i).ToString();
                    checkBox = GameObjectUtil.FindChildAll(jobFilter, "CheckBox_Job_" + jobName);
                    if(checkBox != null)
                    {
                        btn = GameObjectUtil.FindChildComponentAll<UIButton>(checkBox, "CheckBox");
                        if(btn != null)
                        {
                            UIButtonViewMessage msg = m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_JOB);
                            if(msg != null)
                            {
                                msg.values.SetField("type", i);
                            }
                        }
                    }
                }

                btn = GameObjectUtil.FindChildComponentAll<UIButton>(jobFilter, "Btn_OK");
                if(btn != null)
                {
                    m_BtnContainer.BindButtonToEvent(btn, TouchEvent.FILTER_DECISION, "btnNext", 1f);
                }
            }
        }

        // Decision and reset buttons for every panel are bound whatever the type; buttons missing
        // from a panel simply bind nothing.
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN);

        m_BtnContainer.BindButtonToEvent("Btn_UnitComposeSelectOk", TouchEvent.DECISION_MATERIAL);
        m_BtnContainer.BindButtonToEvent("Btn_UnitComposeSelectReset", TouchEvent.RESET_MATERIAL);

        m_BtnContainer.BindButtonToEvent("Btn_UnitSaleSelectOk", TouchEvent.DECISION_SALE);
        m_BtnContainer.BindButtonToEvent("Btn_UnitSaleSelectReset", TouchEvent.RESET_SALE);

        m_BtnContainer.BindButtonToEvent("Btn_UnitFriendRentalOk", TouchEvent.DECISION_RENTAL);
    }

    /// <summary>
    /// Fills the material preview, applies a per-window scroll pivot offset from the window
    /// background's values and sets the title.
    /// </summary>
    private void ObjectsInitialize(GameObject root, appNetworkElement.DataChara[] charas)
    {
        GameObject scroll = null;
        if(m_Type == WindowType.SELECT_MATERIAL)
        {
            SetCompositeParams();
        }

        if(m_Type == WindowType.ORGANIZE ||
           m_Type == WindowType.SELECT_MATERIAL ||
           m_Type == WindowType.SALE ||
           m_Type == WindowType.FRIEND_RENTAL)
        {
            NGUIWindowList.WindowObject window = Window.GetWindowObject(WINDOW_KEYS[(int)m_Type]);
            if(window != null && window.background != null)
            {
                sysValue param;
                // The offset is applied only when the background carries a "ScrollOffset" value.
                window.background.valueList.TryGetField("ScrollOffset", out param);
                if(param != null)
                {
                    scroll = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Scroll View");
                    if(scroll != null)
                    {
                        UIScrollViewExt scrollExt = scroll.GetComponent<UIScrollViewExt>();
                        if(scrollExt != null)
                        {
                            scrollExt.pivotOffset = param.v_Vector4;
                        }
                    }
                }
            }
        }

        m_Empty = GameObjectUtil.FindChildAll(root, "None");
        m_UI.SetTitleLabel(m_Type, m_SortType);
    }

    /// <summary>
    /// Ticks the UI, every live icon and every pooled icon each frame, presumably so pooled icons
    /// can finish loading before they are shown.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if(m_UI != null) {
            m_UI.Update();
        }

        for(int i = 0; m_ActiveIcons != null && i < m_ActiveIcons.Count; i++) {
            if(m_ActiveIcons != null) {
                m_ActiveIcons[i].Update();
            }
        }

        for(int i = 0; m_DisableIcons != null && i < m_DisableIcons.Count; i++) {
            if(m_DisableIcons != null && m_DisableIcons[i].dataIcon != null) {
                m_DisableIcons[i].dataIcon.Update();
            }
        }
    }

    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

    
    /// <summary>実質カテゴリアイコンリスト更新処理</summary>
    private void ListUpdate(ref DataCategory[] datas)
    {
        // An empty list returns every live icon to the pool, shrinks the back widget to zero and
        // shows the "None" state.
        bool IsNone = (datas == null || datas.Length <= 0);
        DispNone(IsNone);

        if(IsNone) {
            for(int i = 0; m_ActiveIcons != null && i < m_ActiveIcons.Count; ++i) {
                IconCategory iconCategory = m_ActiveIcons[i];
                if(iconCategory == null) {
                    continue;
                }

                List<Icon> icons = iconCategory.icons;
                for(int j = 0; icons != null && j < icons.Count; ++j) {
                    Icon icon = icons[j];
                    if(icon == null) {
                        continue;
                    }
                    appUICharaDataIcon dataIcon = icon != null ? icon.dataIcon : null;
                    appUICharaIcon charaIcon = dataIcon != null ? dataIcon.charaIcon : null;
                    if(charaIcon != null) {
                        charaIcon.Index.Disactivate();
                        charaIcon.FreeColor(Color.white);
                    }

                    icon.SetActive(false);

                    RemoveActiveIcon(icon);
                    m_DisableIcons.Add(icon);
                }

            }

            Vector2 size = Vector2.zero;
            if(m_ScrollLoop != null && !m_ScrollLoop.IsEqualSize(size)) {
                m_ScrollLoop.ResizeBackWidget(size);
            }
            return;
        }

        if(datas == null || datas.Length <= 0) {
            return;
        }
        if(m_ScrollLoop == null || m_Grid == null) 
        {
            return;
        }

        // アイコンを全てループさせるために...
        int height = 0;
        bool isDispTab= IsDispCategoryTab(m_SortType);

        // ループ外からループさせる。
        for(int i = 0; i < datas.Length; ++i) {
            ListUpdateInvisible(ref datas[i], ref height, isDispTab);

            if(i < datas.Length - 1) {
                height += CATEGORY_INTERVAL;
            }
        }

        // ループ内にループさせる。
        height = 0;
        for(int i = 0; i < datas.Length; ++i) {
            ListUpdateVisible(ref datas[i], ref height, isDispTab);

            if(i < datas.Length - 1) {
                height += CATEGORY_INTERVAL;
            }
        }

        // ScrollViewを拡げる処理
        Vector2 backSize = GetBackWidgetSize(m_Grid, height);
        // The back widget is resized only when its size changed, and it sets how far the scroll
        // view can move.
        if(!m_ScrollLoop.IsEqualSize(backSize)) {
            m_ScrollLoop.ResizeBackWidget(backSize);
        }
    }

    /// <summary> 見えている時、見えていないの比較の上、更新処理 </summary>
    private void ListUpdateVisible(ref DataCategory data, ref int height, bool isDispTab)
    {
        if(data == null) {
            return;
        }

        // Visibility is tested with a box three cells wide and tall, so icons come alive a little
        // before they scroll into view.
        Vector3 visibleSize = new Vector3(m_Grid.cellWidth, m_Grid.cellHeight, 0);
        Vector3 gridPos = m_Grid.transform.localPosition;

        List<appNetworkElement.DataChara> dataMap = data.charaDatas;
        int activeCount = 0;

        // タブのセットアップ
        Vector3 tabPos = Vector3.zero;
        UICategoryTab tab = null;
        if(isDispTab) {
            // The tab sits CATEGORY_TAG_OFFSET above the running height, then the icons start
            // below it.
            tabPos = Vector3.down * (height - CATEGORY_TAG_OFFSET);
            tab = SetupCategoryTab(ref data, tabPos, gridPos);

            height += CATEGORY_TAG_OFFSET;
        }

        for(int i = 0; i < dataMap.Count; i++) {
            // Entries without a valid server id are skipped unless they are collection dummies
            // marked INVALID_ID.
            if(!appNetworkUtil.IsValidServerId(dataMap[i].id)) {
                if(dataMap[i].id != INVALID_ID) {
                    continue;
                }
            }

            // Dummies are keyed by char_id and real units by id; the visible list and binary
            // search use the same key.
            long dataId = ((dataMap[i].id == INVALID_ID) ? dataMap[i].char_id : dataMap[i].id);

            Vector3 localPos = GetPosInGrid(i, m_Grid, height);

            bool isVisible = m_ScrollLoop.IsVisible(localPos + gridPos, visibleSize * 3);
            bool isIcon = IsVisibledIcon(dataId, data.categoryValue);

            // When visibility and the icon record agree, a visible slot only has its position and
            // values refreshed; the case of neither is left alone.
            if(isVisible == isIcon) {
                if(isVisible) {
                    Icon icon = GetIconInActive(dataMap[i], data.categoryValue);
                    if(icon != null) {
                        icon.SetPos(localPos);
                        UpdateCharaDataIcon(dataMap[i], icon.dataIcon);
                        ++activeCount;
                    }
                }
            }
            else if(isVisible) {
                // If all 70 icons are in use, the slot stays empty until the first pass frees one.
                if(m_DisableIcons.Count <= 0) {
                    continue;
                }

                if(m_DisableIcons[0] == null) {
                    continue;
                }
                Icon icon = m_DisableIcons[0];
                icon.SetActive(true);
                icon.SetPos(localPos);
                icon.Setup(dataMap[i], data.categoryValue, m_IconType);

                // 図鑑画面でステータス取得
                if(m_Type == WindowType.COLLECTION) {
                    // Collection icons show owner or helper status by colour, read from the saved
                    // collection data.
                    appNetworkElement.DataCharaCollection.Status status = appPlayerPrefs.GetCollectionStatus((int)dataMap[i].char_id);
                    icon.SetStatus(status);
                }

                UpdateCharaDataIcon(dataMap[i], icon.dataIcon);

                AddActiveIconWithSort(icon);
                m_DisableIcons.Remove(icon);
                AddVisibled(dataId, data.categoryValue);
                ++activeCount;
            }
        }

        // 高さの判定
        Vector2 backSize = appUIUtil.GetBackWidgetSize(dataMap.Count, m_Grid);
        // The category's height comes from appUIUtil.GetBackWidgetSize for its icon count, rounded
        // up to whole pixels.
        height += Mathf.CeilToInt(backSize.y);

        // カテゴリータブの後始末
        GameObject tabObj = tab != null ? tab.root : null;

        if(tabObj != null) {
            bool isDispObj = tabObj != null ? tabObj.activeSelf : false;

            // 前フレームと判定が変わったとき、位置調整・移動をする。
            if(isDispObj != activeCount > 0) {
                if(isDispObj && m_Grid != null) {
                    tab.Connect(m_Grid.gameObject);
                    tab.SetPos(tabPos);
                }
                else {
                    tab.Connect(m_DisableRoot);
                }
            }
        }
    }

    /// <summary>  見えている時、見えていないの比較の上、更新処理 </summary>
    private void ListUpdateInvisible(ref DataCategory data, ref int height, bool isDispTab)
    {
        List<appNetworkElement.DataChara> dataMap = data.charaDatas;

        Vector3 visibleSize = new Vector3(m_Grid.cellWidth, m_Grid.cellHeight, 0);
        Vector3 gridPos = m_Grid.transform.localPosition;

        for(int i = 0; i < dataMap.Count; i++) {
            if(!appNetworkUtil.IsValidServerId(dataMap[i].id)) {
                if(dataMap[i].id != INVALID_ID) {
                    continue;
                }
            }

            long dataId = ((dataMap[i].id == INVALID_ID) ? dataMap[i].char_id : dataMap[i].id);

            Vector3 localPos = GetPosInGrid(i, m_Grid, height);

            bool isVisible = m_ScrollLoop.IsVisible(localPos + gridPos, visibleSize * 3);

            // 枠内表示中ならパス
            if(isVisible) {
                continue;
            }

            bool isIcon = IsVisibledIcon(dataId, data.categoryValue);

            if(!isIcon) {
                continue;
            }

            Icon icon = GetIconInActive(dataMap[i], data.categoryValue);
            if(icon == null) {
                // A record with no matching icon is dropped so the second pass can give the slot a
                // fresh icon.
                RemoveVisibled(dataId, data.categoryValue);
                continue;
            }

            RemoveActiveIcon(icon);
            m_DisableIcons.Add(icon);

            RemoveVisibled(dataId, data.categoryValue);

            icon.SetActive(false);
            icon.Reset();
        }

        // タブ分の高さを確保
        if(isDispTab) {
            height += CATEGORY_TAG_OFFSET;
        }

        // アイコンリスト全体の幅・高さ
        Vector2 backSize = appUIUtil.GetBackWidgetSize(dataMap.Count, m_Grid);
        height += Mathf.CeilToInt(backSize.y);
    }

    /// <summary>
    /// Copies one character's values to an icon, pushing id, level and luck only when they differ
    /// or the id changed, then sets the selection number, deck marks, lock mark and grey tint.
    /// </summary>
    private void UpdateCharaDataIcon(appNetworkElement.DataChara chara, appUICharaDataIcon dataIcon)
    {
        if(dataIcon == null) {
            return;
        }

        bool isChanged = false;

        // Dataの設定
        if(dataIcon.dataId != chara.id || dataIcon.paramId != chara.char_id) {
            // Units with a server id are looked up by id; others are drawn from the passed data as
            // a dummy under INVALID_ID.
            if(appNetworkUtil.IsValidServerId(chara.id)) {
                dataIcon.SetCharaDataId(chara.id);
            }
            else {
                dataIcon.SetCharaDataId(INVALID_ID);
                dataIcon.SetCharaDataDummy(chara, true);
            }

            isChanged = true;
        }

        // Levelの設定
        if(dataIcon.level != chara.level || isChanged) {
            dataIcon.SetLevel(chara.level);

            if(m_IconType == appUICharaDataIcon.DispType.LEVEL) {
                dataIcon.ChangeDispType(m_IconType);
            }
        }

        // 幸運値の設定
        if(dataIcon.luck != chara.totalLuck || isChanged) {
            dataIcon.SetLuck(chara.luck, chara.bonus_luck, chara.extend_luck);
            if(m_IconType == appUICharaDataIcon.DispType.LUCK) {
                dataIcon.ChangeDispType(m_IconType);
            }
        }

        appUICharaIcon charaIcon = dataIcon.charaIcon;
        if(charaIcon != null) {
            // A selected unit shows its 1-based place in m_Selects; for example the third pick
            // shows 3.
            var selectIndex = m_Selects.FindIndex((long o) => { return (o == chara.id); });
            if(selectIndex != -1) {
                charaIcon.Index.Activate();
                charaIcon.Select(selectIndex + 1);
            }
            else {
                charaIcon.Index.Disactivate();
            }
        }

        // In deck building, the slot being edited is marked as selected and other deck members as
        // in use.
        if(m_Type == WindowType.ORGANIZE) {
            long dataId = dataIcon.dataId;
            if(dataId == m_Deck.selected) {
                dataIcon.SetSelectDisp(m_Deck.deckParam.IsInDeck(dataId));
                dataIcon.SetUsingDisp(false);
            }
            else {
                dataIcon.SetUsingDisp(m_Deck.deckParam.IsInDeck(dataId));
                dataIcon.SetSelectDisp(false);
            }
        }

        dataIcon.SetLockDisp(dataIcon.isLock);
        // On lock-check screens a unit that is locked, is the base unit, is in a deck or is the
        // fixed rental unit counts as coloured; coloured units turn grey except on the
        // strengthening screen, and uncoloured ones lose all marks.
        if(IsLockCheckWindow && charaIcon != null) {
            const bool HAS_COLOR_FordPlayer = true;
            bool HasColor = false;
            if(dataIcon.isLock) {
                HasColor = true;
            }
            if(appHomeParams.Instance.Selected == dataIcon.dataId) {    // キャラ強化 選択キャラ
                dataIcon.SetSelectDisp(true);
                HasColor = true;
            }
            else if(m_InDeckIds.Contains(dataIcon.dataId)) {            // 編成画面で使われているキャラ
                dataIcon.SetUsingDisp(true);
                HasColor = true;
            }
            else if(appPlayerPrefs.IsFriendRentalUnit(dataIcon.dataId)) {   // レンタル固定キャラ
                dataIcon.SetUsingDisp(true);
                HasColor = true;
            }

            bool useGray = false;
            if(m_Type != WindowType.COMPOSITE) {   
                useGray = (HasColor == HAS_COLOR_FordPlayer);
            }
            
            if(useGray) {
                charaIcon.SelectColor(Color.gray);
            }
            else {
                charaIcon.FreeColor(Color.white);
            }

            // 全て白色だったら、Disable表示をすべて消すようにする。
            if(!HasColor) {
                dataIcon.SetUsingDisp(false);
                dataIcon.SetLockDisp(false);
                dataIcon.SetSelectDisp(false);
            }
        }
    }

    /// <summary>
    /// Gives the category a tab from the pool when its position is visible and returns it when not,
    /// then sets its position and label; returns null if no tab is shown.
    /// </summary>
    private UICategoryTab SetupCategoryTab(ref DataCategory data, Vector3 pos, Vector3 offset)
    {
        if(data == null) {
            return null;
        }

        UICategoryTab tab = data.categoryTab;
        bool isVisible = false;

        if(m_ScrollLoop != null) {
            isVisible = m_ScrollLoop.IsVisible(pos + offset, CATEGORY_TAG_SIZE);
        }

        // A visible category with no tab takes the first pooled tab and moves it under the grid.
        if(isVisible && tab == null) {
            
            // [Open]空きはあるか？
            if(m_DisableTabs.Count <= 0) {
                return null;
            }

            tab = m_DisableTabs[0];
            data.categoryTab = tab;
            tab.Connect(m_Grid.gameObject);

            m_DisableTabs.RemoveAt(0);
            m_ActiveTabs.Add(data.categoryTab);
        }

        if(!isVisible && tab != null) {

            // [Close]解放
            tab.Connect(m_DisableRoot);

            data.categoryTab = null;
            if(m_ActiveTabs.Contains(tab)) {
                m_ActiveTabs.Remove(tab);
            }
            m_DisableTabs.Add(tab);
            return null;
        }

        if(tab == null) {
            return null;
        }

        tab.SetPos(pos);

        string value = data.name;

        // An empty category name hides the tab object, as happens for the single unnamed category
        // ConvertCategoryFromArray makes.
        bool isDispObj = !string.IsNullOrEmpty(value);

        GameObject obj = tab.root;
        UILabel text = tab != null ? tab.label : null;

        if(obj != null && obj.activeSelf != isDispObj) {
            obj.SetActive(isDispObj);
        }

        if(text != null) {
            text.text = value;
        }

        return tab;
    }

    /// <summary>
    /// Releases the UI, every live and pooled icon and the icon atlas loaded in StateLoad_Begin.
    /// </summary>
    public override void Release()
    {
        base.Release();

        if(m_UI != null) {
            m_UI.Release();
        }

        for(int i = 0; m_ActiveIcons != null && i < m_ActiveIcons.Count; ++i) {
            m_ActiveIcons[i].Release();
        }
        m_ActiveIcons.Clear();

        m_DisableIcons.ForEach(delegate(Icon o) {
            if(o.dataIcon != null) {
                o.dataIcon.Release();
            }
        });
        m_DisableIcons.Clear();

        appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
    }

    /// <summary>
    /// Starts the prefab load and the icon atlas load and shows a loading indicator if none exists;
    /// StateOpen_Main removes it.
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        m_Requests.Add(
            GetId(),
            appAsset.loader.LoadBuiltin(true, PREFAB_NAME, null)
        );

        appUIAtlasContainer.instance.AtlasLoad("atlas_charactericondivision", true);

        if(!NGUILoading.HasInstance()) {
            NGUILoading.Create("loading", false);
        }
    }

    /// <summary>
    /// Step 0 waits for the asset requests, step 10 sets up the window and the whole list, and step
    /// 20 waits on icon setup before passing to the base load step; step numbers reuse the value of
    /// NONE_ANIM_CLOSE.
    /// </summary>
    protected override void StateLoad_Main(sysStateMachine state)
    {
        switch(state.proc)
        {
        case 0:
            {
                if(m_Requests.IsBusy())
                {
                    // まだ準備中なのでダメ
                    return;
                }

                state.proc = NONE_ANIM_CLOSE;
                return;
            }

        case NONE_ANIM_CLOSE:
            {
                sysAssetLoader.RequestInfo info = m_Requests.Get(GetId());
                if(info != null)
                {
                    SetupLoadedWindowObject(info);
                    SetupButton();
                }

                state.proc = NONE_ANIM_CLOSE + 10;
            }
            break;

        case NONE_ANIM_CLOSE + 10:
            {
                bool flag = true;
                // Passes when no live category has all its icons set up, and the pool has no icon
                // still setting up; at load time no icons are live, so the pool decides.
                flag &= m_ActiveIcons.Find(o => !o.IsIconsSetuped()) == null;   // カテゴリーアイコンリスト
                flag &= m_DisableIcons.Find(o => !o.isIconSetuped) == null;     // Disableアイコンリスト
                
                if(flag)
                {
                    base.StateLoad_Main(state);
                }
            }
            break;
        }
    }

    protected override void StateLoad_End(sysStateMachine state)
    {

    }

    /// <summary>
    /// Lays icons out before the open animation so the first frame shows them.
    /// </summary>
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        ListUpdate(ref m_CategoryDataCach);
    }

    /// <summary>
    /// Step 0 shows the default background and resets its first tween group, step 10 restores the
    /// scroll and lays out again, step 20 waits on icons, and step 30 starts the base open and
    /// tween group 3 after 0.1 seconds.
    /// </summary>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        base.StateOpen_Main(state);
        switch(state.proc)
        {
        case 0:
            {
                NGUIWindowBase window = Window.backgroundDefault;
                GameObject backgroundDefault = window != null ? window.gameObject : null;
                if(backgroundDefault != null && !backgroundDefault.activeSelf)
                {
                    backgroundDefault.SetActive(true);

                    NGUITweenList.Group group = window.tweenList.GetGroup(0);
                    if(group != null)
                    {
                        group.Reset();
                    }
                }
                state.proc = NONE_ANIM_CLOSE;
            }
            break;

        case NONE_ANIM_CLOSE:
            {
                if(m_Type != WindowType.COLLECTION) {
                    // 前回の編成画面に合わせる
                    if(!m_RegistDatas.isFirstAwake) {
                        Vector3 scrollPos = m_RegistDatas.scrollPos;
                        Vector2 panelOffset = m_RegistDatas.panelOffset;

                        int height = m_ScrollLoop.BackWidget.height - Mathf.CeilToInt(m_Panel.height);
                        scrollPos.y = height > 0 ? Mathf.Clamp(scrollPos.y, 0, height) : 0;
                        panelOffset.y = -scrollPos.y;

                        m_UI.SetScrollPos(scrollPos, panelOffset);
                        m_ScrollLoop.Update();
                    }

                    // Cleared after the first open so later opens restore the saved scroll; the
                    // collection never restores or saves it.
                    m_RegistDatas.isFirstAwake = false;

                }

                ListUpdate(ref m_CategoryDataCach);

                state.proc = NONE_ANIM_CLOSE + 10;
                break;
            }

        case NONE_ANIM_CLOSE + 10:
            m_ActiveIcons.ForEach(o => o.Update());

            bool test = false;
            test |= m_ActiveIcons.Count <= 0;
            test |= m_ActiveIcons.Find(o => !o.IsIconsSetuped()) != null;

            // Moves on when there are no live icons or some category has all its icons set up,
            // then resets the timer for the 0.1 second wait.
            if(test) {
                state.time = 0.0f;
                state.proc = NONE_ANIM_CLOSE + 20;
            }

            break;

        case NONE_ANIM_CLOSE + 20:
                if(state.time > 0.1f) {

                    // The base open begin runs here, after the icons are in place, not in
                    // StateOpen_Begin.
                    base.StateOpen_Begin(state);
                    NGUIWindowBase window = Window.current;
                    NGUITweenList.Group group = window != null ? window.tweenList.GetGroup(3) : null;

                    if(group != null) {
                        group.Play(true, true);
                    }

                    window = Window.background;
                    group = window != null ? window.tweenList.GetGroup(3) : null;

                    if(group != null) {
                        group.Play(true, true);
                    }

                if(NGUILoading.HasInstance()) {
                    NGUILoading.Destroy();
                }
                
                    state.proc = 100;
                }

            break;
        }
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        base.StateOpen_End(state);

        m_UI.ScrollView.UpdateScrollbars();
    }

    /// <summary>
    /// Saves this screen's settings for the next list view, except from the collection, which has
    /// settings of its own.
    /// </summary>
    protected override void StateClose_End(sysStateMachine state)
    {
        base.StateClose_End(state);
        Window.Disable();

        switch(m_Type)
        {
        case WindowType.SELECT_EVOLVE:
            // SubFilter flips the bit with XOR, so this clears ABLE_EVOLVE only because
            // SELECT_EVOLVE always has it set by now.
            SubFilter(FILTER.ABLE_EVOLVE);
            break;
        }

        // 次回判別をできるようにするためのデータの保存
        if(m_Type != WindowType.COLLECTION) {
            Vector3 scrollPos = Vector3.zero;
            Vector2 panelOffset = Vector2.zero;
            bool result = m_UI.GetScrollPos(ref scrollPos, ref panelOffset);
            if(result) {
                m_RegistDatas.scrollPos = scrollPos;
                m_RegistDatas.panelOffset = panelOffset;
            }

            m_RegistDatas.filter = m_Filter;
            m_RegistDatas.sortType = m_SortType;
            m_RegistDatas.iconType = m_IconType;
            // クローン
            m_RegistDatas.attributeFilter = m_AttributeFilter.ToArray();
            m_RegistDatas.weaponFilter = m_WeaponFilter.ToArray();
            m_RegistDatas.jobFilter = m_JobFilter.ToArray();
            // If every enabled job was allowed, the next SetupButton ignores the saved job list
            // and allows all valid jobs.
            m_RegistDatas.isRegistJobFilterAll = (m_JobFilter.Count >= m_EnableJobs.Count);
        }
    }
    
    /// <summary>
    /// While the spring panel moves the view, rebuilds the list every frame so icons follow it as
    /// they do during onDrag.
    /// </summary>
    protected override void StateMain_Main(sysStateMachine state)
    {
        if(m_SpringPanel == null && m_ScrollLoop != null){
            m_SpringPanel = m_ScrollLoop.gameObject.GetComponent<SpringPanel>();
        }

        if(m_SpringPanel != null && m_SpringPanel.enabled) {
            OnDrag();
        }
    }
    
    /// <summary>
    /// When the view becomes active again, drops any selected unit that has since been locked,
    /// fixing the tint, the material preview or the sale total, then refreshes unless this is the
    /// first activation or a sale confirmation is pending.
    /// </summary>
    public override void OnActiveEnable()
    {
        base.OnActiveEnable();

        for(int i=0 ; m_Selects != null && i<m_Selects.Count ; ++i)
        {
            bool isLock = appPlayerPrefs.IsLockUnit(m_Selects[i]);
            if(isLock)
            {
                long id = m_Selects[i];
                m_Selects.Remove(id);
                Icon[] icons = GetIconsInActive(id);
                for(int j=0 ; icons != null && j<icons.Length ; ++j)
                {
                    Icon icon = icons[j];
                    appUICharaDataIcon dataIcon = icon != null ? icon.dataIcon : null;
                    appUICharaIcon charaIcon = dataIcon != null ? dataIcon.charaIcon : null;
                    if(charaIcon != null)
                    {
                        charaIcon.FreeColor(Color.white);
                    }
                    m_Selects.Remove(id);

                    if(m_UI != null)
                    {
                        if(m_Type == WindowType.SELECT_MATERIAL)
                        {
                            SetCompositeParams();
                            UICompositeSelectWindow window = m_UI.CompositeSelect;
                            if(window != null)
                            {
                                window.SetButtonResetEnable(m_Selects.Count > 0);
                            }
                        }
                        else if(m_Type == WindowType.SALE)
                        {
                            appCharaParam.Data paramData = dataIcon.paramData;
                            if(paramData != null)
                            {
                                m_UI.Sale.Sub(paramData.GetPrice());
                            }

                            UISaleWindow window = m_UI.Sale;
                            if(window != null)
                            {
                                if(m_Selects.Count > 0)
                                {
                                    window.SetButtonResetEnable(true);
                                }
                                else
                                {
                                    window.SetButtonResetEnable(false);
                                    window.SetValue(0, 0);
                                }
                            }
                        }
                    }
                }
                // Steps the index back after a removal so the next id, which moved into this slot,
                // is not skipped.
                --i;
            }
        }

        if(m_IsRefresh)
        {
            Refresh(true, false);
        }
        m_IsRefresh = true;
    }

    public void OnDrag() {
        ListUpdate(ref m_CategoryDataCach);
    }

    /// <summary>
    /// Leaving the strengthening list clears the base unit choice so it does not carry into later
    /// screens.
    /// </summary>
    protected override bool OnTouchClose(sysEventController.Message msg)
    {
        base.OnTouchClose(msg);

        if(m_Type == WindowType.COMPOSITE)
        {
            appHomeParams.Instance.SetSelected(0);
        }
        return false;
    }

    /// <summary>
    /// In deck building, tapping the unit already in the edited slot removes it and saves; tapping
    /// another unit confirms a switch if the slot holds one or places it directly.
    /// </summary>
    private bool OnSelectOrganize(sysEventController.Message msg)
    {
        int iconId = msg.GetValueInt("iconId");
        Icon icon = GetIconFromIconId(iconId);
        appUICharaDataIcon dataIcon = icon != null ? icon.dataIcon : null;
        if(dataIcon == null)
        {
            return false;
        }
        if(dataIcon.isEmpty)
        {
            return false;
        }

        long addDataId = dataIcon.dataId;
        appPlayerPrefs.UserDeckParam deckParam = m_Deck.deckParam;

        if(deckParam == null)
        {
            return false;
        }

        long currentId = m_Deck.selected;
        if(addDataId == currentId)
        {
            deckParam.RemoveArrange(m_Deck.selectedIndex);
            OnDecision_Organize();
            appSoundManager.instance.PlaySE("btnNext");
            return false;
        }

        if(appNetworkUtil.IsValidServerId(currentId))
        {
            appHomeConfirmUnitSwitchView addView = new appHomeConfirmUnitSwitchView("confirmSwirch", currentId, addDataId);
            if(addView != null)
            {
                addView.SetOnOK(ChangeUnit);
                viewController.Push(addView.GetId(), addView);
            }
        }
        else
        {
            ChangeUnit(addDataId);
        }

        appSoundManager.instance.PlaySE("btnNext");
        return false;
    }
    /// <summary>
    /// Puts addId into the edited slot and, if addId was already in the deck, moves the slot's old
    /// unit into addId's place. With deck A, B, C, D, editing slot 1 and picking D gives A, D, C,
    /// B; picking E not in the deck gives A, E, C, D.
    /// </summary>
    private void ChangeUnit(long addId)
    {
        int MEMBER_MAX = 4;
        appPlayerPrefs.UserDeckParam deckParam = m_Deck.deckParam;
        long currentId = m_Deck.selected;
        int selectedIndex = m_Deck.selectedIndex;
        int addIndex = -1;
        appPlayerPrefs.UserDeckParam.MemberParam currentInfo = null;
        appPlayerPrefs.UserDeckParam.MemberParam addInfo = null;

        // Scans four slots for where the current and added units already sit.
        for(int i = 0; i < MEMBER_MAX; ++i)
        {
            appPlayerPrefs.UserDeckParam.MemberParam paramInfo = deckParam.GetParam(i);
            if(paramInfo == null)
            {
                continue;
            }

            if(currentId == paramInfo.id)
            {
                currentInfo = paramInfo;
            }
            if(addId == paramInfo.id)
            {
                addIndex = i;
                addInfo = paramInfo;
            }
        }

        if(selectedIndex >= 0 && selectedIndex < MEMBER_MAX)
        {
            // When both units are already members, their whole member entries are swapped;
            // otherwise only ids are written.
            if(currentInfo != null && addInfo != null)
            {
                deckParam.Add(selectedIndex, addInfo);
            }
            else
            {
                deckParam.Add(selectedIndex, addId);
            }
        }
        if(addIndex >= 0 && addIndex < MEMBER_MAX)
        {
            if(currentInfo != null && addInfo != null)
            {
                deckParam.Add(addIndex, currentInfo);
            }
            else
            {
                deckParam.Add(addIndex, currentId);
            }
        }
        OnDecision_Organize();
    }
    /// <summary>
    /// Makes slot 0 leader when the deck has members but no leader, lets the deck repair itself,
    /// saves the player data and closes.
    /// </summary>
    private void OnDecision_Organize()
    {
        appPlayerPrefs.UserDeckParam deckParam = m_Deck.deckParam;
        if(deckParam.GetLeaderParam() == null &&
           deckParam.GetValidMemberCount() > 0)
        {
            deckParam.SetLeader(0);
        }
        deckParam.CheckAndRepairData();

        appPlayerPrefs.SavePlayer();

        OnTouchClose(null);
    }

    /// <summary>
    /// On the strengthening list, opens the composite screen for a unit below its maximum level;
    /// for a unit at maximum it first asks, and only "yes" continues.
    /// </summary>
    private bool OnSelectComposite(sysEventController.Message msg)
    {
        int iconId = msg.GetValueInt("iconId");
        Icon icon =  GetIconFromIconId(iconId);
        if(icon != null)
        {
            appUICharaDataIcon dataIcon = icon.dataIcon;
            if(dataIcon == null || dataIcon.isEmpty)
            {
                return false;
            }

            long dataId = dataIcon.dataId;
            appNetworkElement.DataChara data;
            if(appPlayerPrefs.TryGetCharaData(dataId, out data))
            {
                appCharaParam.Data param = data.param != null ? data.param.root as appCharaParam.Data : null;
                if(param == null)
                {
                    return false;
                }

                if(data.level < param.GetLvMax())
                {
                    appHomeParams.Instance.SetSelected(icon.dataIcon.dataId);
                    viewController.ClosePush("unitComposite", new appHomeUnitCompositeView("unitComposite", icon.dataId));
                }
                else
                {
                    appCommonWindowView  commonView = new appCommonWindowView("levelMax", appCommonWindowView.WindowType.DOUBLE, false);
                    if(commonView != null)
                    {
                        appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(
                            appMessageParam.Category.UI,
                            "Unit",
                            "List"
                        );
                        if(messageSet != null)
                        {
                            commonView.SetTitle(messageSet.GetString("levelMaxTitle"));
                            commonView.SetMessage(messageSet.GetString("levelMaxMessage"));
                        }

                        messageSet = appMessageParam.GetMessageSet(
                            appMessageParam.Category.UI,
                            "Common",
                            "Button"
                        );
                        if(messageSet != null)
                        {
                            commonView.SetButtonLabel(messageSet.GetString("yes"), 0);
                            commonView.SetButtonLabel(messageSet.GetString("no"), 1);

                            commonView.SetOnDoubleLeft(
                                delegate()
                                {
                                    appHomeParams.Instance.SetSelected(icon.dataIcon.dataId);
                                    viewController.ClosePush("unitComposite", new appHomeUnitCompositeView("unitComposite", icon.dataId));
                                }
                            );
                            commonView.SetOnDoubleRight(
                                delegate()
                                {
                                    // 何もしない
                                }
                            );
                        }

                        viewController.Push(commonView.GetId(), commonView);
                    }
                }
            }
        }
        appSoundManager.instance.PlaySE("btnNext");
        return false;
    }

    /// <summary>
    /// Toggles a unit as a strengthening material. The base unit, locked units, deck members and
    /// the rental unit can't be picked, and at most 10 may be picked; deselecting renumbers the
    /// rest.
    /// </summary>
    private bool OnSelectMaterial(sysEventController.Message msg)
    {
        int iconId = msg.GetValueInt("iconId");
        Icon icon = GetIconFromIconId(iconId);
        if(icon != null)
        {
            appUICharaDataIcon dataIcon = icon.dataIcon;
            if(dataIcon == null || dataIcon.isEmpty) {
                return false;
            }

            appUICharaIcon ui = dataIcon.charaIcon;
            if(appHomeParams.Instance.Selected == dataIcon.dataId) {
                return false;
            }

            if(dataIcon.isLock) {
                return false;
            }

            if(m_InDeckIds.Contains(dataIcon.dataId)) {     // 編成中
                return false;
            }

            if(appPlayerPrefs.IsFriendRentalUnit(dataIcon.dataId)) {    // レンタル固定キャラ
                return false;
            }

            if(ui != null)
            {
                if(!m_Selects.Contains(dataIcon.dataId))    // 選択
                {
                    if(m_Selects.Count >= NONE_ANIM_CLOSE)
                    {
                        return false;
                    }

                    m_Selects.Add(dataIcon.dataId);
                    ui.Index.Activate();
                    // The new pick's number is the selection count after adding, which is its
                    // 1-based place in m_Selects.
                    ui.Select(m_Selects.Count);
                    appSoundManager.instance.PlaySE("btnNext");
                }
                else        // 解除
                {
                    ui.Index.Disactivate();
                    ui.FreeColor(Color.white);
                    m_Selects.Remove(dataIcon.dataId);
                    SelectedIconsIncrement();

                    appSoundManager.instance.PlaySE("btnBack");
                }
            }
        }

        if(m_Type == WindowType.SELECT_MATERIAL)
        {
            SetCompositeParams();
        }

        m_UI.CompositeSelect.SetButtonResetEnable(m_Selects.Count > 0);
        return false;
    }

    /// <summary>
    /// Clears every selection mark and the selection, then resets the material preview to the base
    /// unit's current values or the sale panel to zero.
    /// </summary>
    private bool OnReset(sysEventController.Message msg)
    {
        for(int i=0 ; i<m_Selects.Count ; ++i)
        {
            long id = m_Selects[i];
            Icon[] icons = GetIconsInActive(id);
            for(int j=0 ; icons!=null && j<icons.Length ; ++j)
            {
                appUICharaDataIcon dataIcon = icons[j].dataIcon;
                appUICharaIcon charaIcon = dataIcon != null ? dataIcon.charaIcon : null;
                if(charaIcon != null)
                {
                    charaIcon.Index.Disactivate();
                    charaIcon.FreeColor(Color.white);
                }
            }
        }

        m_Selects.Clear();

        if(m_Type == WindowType.SELECT_MATERIAL)
        {
            long selected = appHomeParams.Instance.Selected;
            appNetworkElement.DataChara chara;
            appPlayerPrefs.TryGetCharaData(selected, out chara);
            appCharaParam.Data param = chara.param != null ? chara.param.root as appCharaParam.Data : null;
            m_UI.CompositeSelect.SetEmpirical(0);
            m_UI.CompositeSelect.SetLevel(chara.level, param, chara.extend_hp, chara.extend_attack, chara.extend_speed);
            m_UI.CompositeSelect.SetCost(0);
            m_UI.CompositeSelect.SetLuck(chara.luck, chara.bonus_luck, chara.extend_luck);
        }
        else if(m_Type == WindowType.SALE)
        {
            m_UI.Sale.SetValue(0, 0);    
        }

        m_UI.CompositeSelect.SetButtonResetEnable(false);
        m_UI.Sale.SetButtonResetEnable(false);

        appSoundManager.instance.PlaySE("btnBack");
        
        return false;
    }

    /// <summary>
    /// Stores the selection as the shared material list the composite screen reads, then closes.
    /// </summary>
    private bool OnDecision_Material(sysEventController.Message msg)
    {
        appHomeParams.Instance.Materials.Clear();
        for(int i=0 ; i<m_Selects.Count ; ++i)
        {
            appHomeParams.Instance.Materials.Add(m_Selects[i]);
        }

        OnTouchClose(msg);
        return false;
    }

    /// <summary>
    /// Opens the status view on hold or list tap, using the unit id, friend id or param id
    /// depending on what the icon shows.
    /// </summary>
    private bool OnUnitStatus(sysEventController.Message msg)
    {
        appUICharaDataIcon dataIcon = null;
        int iconId = msg.GetValueInt("iconId");
        Icon icon = GetIconFromIconId(iconId);
        if(icon != null)
        {
            dataIcon = icon.dataIcon;
        }

        if(dataIcon == null || dataIcon.isEmpty)
        {
            return false;
        }

        appHomeUnitStatusView.ViewMode viewMode = appHomeUnitStatusView.ViewMode.DATA;
        long id = 0;

        switch(dataIcon.paramType)
        {
        case appUICharaDataIcon.ParamType.UNIT:     viewMode = appHomeUnitStatusView.ViewMode.DATA; id = dataIcon.dataId;       break;
        case appUICharaDataIcon.ParamType.FRIEND:   viewMode = appHomeUnitStatusView.ViewMode.FRIEND; id = dataIcon.friendId;    break;
        case appUICharaDataIcon.ParamType.PARAM:    viewMode = appHomeUnitStatusView.ViewMode.PARAM; id = dataIcon.paramId;     break;
        }

        appHomeUnitStatusView addView = new appHomeUnitStatusView("unitStatus", id, viewMode);
        if(addView != null)
        {
            // Collection用
            if(m_Type == WindowType.COLLECTION)
            {
                appCharaParam.Data param = dataIcon.paramData;
                if(param != null)
                {
                    addView.SetLevel(param.GetLvMax());
                    addView.SetLuck(1, 0, 0);
                    float hp = Mathf.Floor(param.GetExtLifeMax() * 0.001f);
                    float attack = Mathf.Floor(param.GetExtAtkMax() * 0.001f);
                    float speed = Mathf.Floor(param.GetExtSpdMax() * 0.001f);
                    addView.SetExtParams(hp, attack, speed);
                }
                addView.SetIsLevelActive(false);
                addView.SetIsLuckActive(false);
            }
            viewController.Push(addView.GetId(), addView);
        }

        dataIcon.SetNewDisp(false);

        return false;
    }

    /// <summary>
    /// Opens the evolution screen for the tapped unit; the evolution filter has already limited the
    /// list.
    /// </summary>
    private bool OnSelectEvolve(sysEventController.Message msg)
    {
        int iconId = msg.GetValueInt("iconId");
        Icon icon = GetIconFromIconId(iconId);
        appUICharaDataIcon dataIcon = icon != null ? icon.dataIcon : null;
        if(dataIcon == null || dataIcon.isEmpty)
        {
            return false;
        }

        viewController.ClosePush("unitEvolve", new appHomeUnitEvolveView("unitEvolve", icon.dataId));
        appSoundManager.instance.PlaySE("btnNext");
        return false;
    }

    /// <summary>
    /// Toggles a unit for sale under the same rules as material picking, keeping the sale panel's
    /// price total and count in step.
    /// </summary>
    private bool OnSelectSale(sysEventController.Message msg)
    {
        int iconId = msg.GetValueInt("iconId");
        Icon icon = GetIconFromIconId(iconId);

        if(icon == null) {
            return false;
        }

        appUICharaDataIcon dataIcon = icon.dataIcon;
        if(dataIcon == null || dataIcon.isEmpty) {
            return false;
        }

        appUICharaIcon ui = dataIcon.charaIcon;

        if(dataIcon.isLock) {
            return false;
        }

        if(m_InDeckIds.Contains(dataIcon.dataId)) {     // 編成中
            return false;
        }

        if(appPlayerPrefs.IsFriendRentalUnit(dataIcon.dataId)) {    // レンタル固定キャラ
            return false;
        }

        if(ui != null)
        {
            if(!m_Selects.Contains(dataIcon.dataId))    // 選択
            {
                if(m_Selects.Count >= NONE_ANIM_CLOSE)
                {
                    return false;
                }

                m_Selects.Add(dataIcon.dataId);
                ui.Index.Activate();
                ui.Select(m_Selects.Count);
                if(dataIcon.paramData != null) {
                    m_UI.Sale.Add(dataIcon.paramData.GetPrice());
                }
                appSoundManager.instance.PlaySE("btnNext");
            }
            else        // 解除
            {
                ui.Index.Disactivate();
                ui.FreeColor(Color.white);
                m_Selects.Remove(dataIcon.dataId);

                if(dataIcon.paramData != null) {
                    m_UI.Sale.Sub(dataIcon.paramData.GetPrice());
                }
                SelectedIconsIncrement();
                appSoundManager.instance.PlaySE("btnBack");
            }
        }

        m_UI.Sale.SetButtonResetEnable(m_Selects.Count > 0);
        return false;
    }

    /// <summary>
    /// Shows a confirmation listing every selected unit; "yes" goes on to the rarity check, and
    /// m_IsRefresh is cleared so reactivation does not refresh meanwhile.
    /// </summary>
    private bool OnDecision_Sale(sysEventController.Message msg)
    {
        if(m_Selects == null || m_Selects.Count <= 0)
        {
            return false;
        }
        m_IsRefresh = false;
        appCommonWindowView commonView = new appCommonWindowView("saleConfirm", appCommonWindowView.WindowType.ICON, false);
        if(commonView != null)
        {
            appCommonWindowView.CharaParams[] charas = new appCommonWindowView.CharaParams[m_Selects.Count];
            for(int i=0 ; i<charas.Length ; ++i)
            {
                appNetworkElement.DataChara data;
                if(appPlayerPrefs.TryGetCharaData(m_Selects[i], out data))
                {
                    charas[i] = new appCommonWindowView.CharaParams(data.id, data.level, data.luck, data.bonus_luck, data.extend_luck);
                }
            }

            appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(
                appMessageParam.Category.UI,
                "Unit",
                "SaleConfirm"
            );
            if(messageSet != null)
            {
                commonView.SetTitle(messageSet.GetString("title"));
                commonView.SetMessage(messageSet.GetString("message"));
            }

            messageSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
            if(messageSet != null)
            {
                commonView.SetButtonLabel(messageSet.GetString("yes"), 0);
                commonView.SetButtonLabel(messageSet.GetString("no"), 1);
            }

            commonView.SetOnDoubleLeft(OnSaleCheckRarity);
            commonView.SetCharaParams(charas);
            commonView.SetCharaIconType(appUICharaDataIcon.DispType.LEVEL);
            viewController.Push(commonView.GetId(), commonView);

            appSoundManager.instance.PlaySE("btnNext");
        }
        return false;
    }

    /// <summary>
    /// Sells at once if no selected unit passes CheckRarityOver for rarity 3; otherwise shows a
    /// second confirmation listing those units.
    /// </summary>
    private void OnSaleCheckRarity()
    {
        long[] id = m_Selects.ToArray();
        appNetworkElement.DataChara[] overRarity = appUIUtil.CheckRarityOver(id, CHECK_RARITY);
        if(overRarity == null || overRarity.Length <= 0)
        {
            OnSaled();
            return;
        }

        appCommonWindowView commonView = new appCommonWindowView("saleConfirm", appCommonWindowView.WindowType.ICON, false);
        if(commonView != null)
        {
            appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(
                appMessageParam.Category.UI,
                "Unit",
                "RarityConfirm"
            );
            if(messageSet != null)
            {
                commonView.SetTitle(messageSet.GetString("title"));
                string message = messageSet.GetString("message");
                message = message.Replace("<n>", CHECK_RARITY.ToString());
                commonView.SetMessage(message);
            }

            messageSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
            if(messageSet != null)
            {
                commonView.SetButtonLabel(messageSet.GetString("yes"), 0);
                commonView.SetButtonLabel(messageSet.GetString("no"), 1);
            }

            appCommonWindowView.CharaParams[] charas = new appCommonWindowView.CharaParams[overRarity.Length];
            for(int i=0 ; i<charas.Length ; ++i)
            {
                charas[i] = new appCommonWindowView.CharaParams(overRarity[i].id, overRarity[i].level, overRarity[i].luck, overRarity[i].bonus_luck, overRarity[i].extend_luck);
            }
            commonView.SetCharaParams(charas);
            commonView.SetCharaIconType(appUICharaDataIcon.DispType.LEVEL);
            commonView.SetOnDoubleLeft(OnSaled);

            viewController.Push(commonView.GetId(), commonView);
        }
    }

    /// <summary>
    /// Refuses a sale that would leave fewer than four units, otherwise sends the sell request with
    /// a connecting indicator and input disabled until a result arrives.
    /// </summary>
    private void OnSaled()
    {
        if( IsSaleFailed(appPlayerPrefs.charaDatas.Length, m_Selects.Count) )
        {
            appCommonWindowView commonView = new appCommonWindowView("cannotSale", appCommonWindowView.WindowType.SINGLE, false);
            if(commonView != null)
            {
                appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(
                    appMessageParam.Category.UI,
                    "Unit",
                    "Sale"
                );
                if(messageSet != null)
                {
                    commonView.SetTitle(messageSet.GetString("cannotTitle"));
                    commonView.SetMessage(messageSet.GetString("cannotMessage"));
                }

                string ok = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
                commonView.SetButtonLabel(ok, 0);

                viewController.Push(commonView.GetId(), commonView);
            }
            return;
        }
        long[] id = m_Selects.ToArray();
        appNetElm_CharSell elm = new appNetElm_CharSell(
            new appNetElm_CharSell.Request
            {
                user_char_ids = id
            }
        );
        if(elm != null)
        {
            elm.OnSuccess = OnSaleSuccess;
            elm.OnErrBegin = OnSaleErrorBegin;
            elm.OnError = OnSaleError;
        }
        appNetwork.instance.RequestAdd(elm);
        if(!NGUILoading.HasInstance())
        {
            NGUILoading.Create("connecting", true);
        }
        OnInputDisable();
    }

    /// <summary>
    /// Stores the returned user and unit data, clears selection marks and the sale panel, and
    /// refreshes so sold units' icons are pooled by DisableLostIcon.
    /// </summary>
    private void OnSaleSuccess(appNetworkElement elm)
    {
        appNetElm_CharSell.Response response = elm.GetResponse<appNetElm_CharSell.Response>();
        if(response != null)
        {
            appPlayerPrefs.playerData = response.user;
            appPlayerPrefs.SetCharaData(response.user_chars);
            appPlayerPrefs.SavePlayer();
        }

        for(int i=0 ; i<m_Selects.Count ; ++i)
        {
            long id = m_Selects[i];
            Icon[] icons = GetIconsInActive(id);
            for(int j=0 ; icons!=null && j<icons.Length ; ++j)
            {
                appUICharaDataIcon dataIcon = icons[j].dataIcon;
                appUICharaIcon charaIcon = dataIcon != null ? dataIcon.charaIcon : null;
                if(charaIcon != null)
                {
                    charaIcon.FreeColor(Color.white);
                    charaIcon.Index.Disactivate();
                }
            }
        }

        m_Selects.Clear();

        m_UI.Sale.Clear();
        m_UI.Sale.SetButtonResetEnable(false);

        m_IsRefresh = true;
        Refresh(true, false);

        if(NGUILoading.HasInstance())
        {
            NGUILoading.Destroy();
        }
        OnInputEnable();
    }
    private void OnSaleErrorBegin()
    {
        if(NGUILoading.HasInstance())
        {
            NGUILoading.Destroy();
        }
    }
    private void OnSaleError(appNetworkElement elm)
    {
        OnInputEnable();
    }

    /// <summary>
    /// Only previews the tapped unit in the rental panel; nothing is saved until the decision is
    /// confirmed.
    /// </summary>
    private bool OnFriendRental(sysEventController.Message msg)
    {
        int iconId = msg.GetValueInt("iconId");
        Icon icon = GetIconFromIconId(iconId);
        appUICharaDataIcon dataIcon = icon != null ? icon.dataIcon : null;
        if(dataIcon == null || dataIcon.isEmpty)
        {
            return false;
        }

        m_UI.FriendRental.Icon.SetCharaDataId(icon.dataId);

        appSoundManager.instance.PlaySE("btnNext");
        return false;
    }

    /// <summary>
    /// Asks for confirmation showing the previewed unit with the panel's display type; "yes" sends
    /// the request.
    /// </summary>
    private bool OnDecision_FriendRental(sysEventController.Message msg)
    {
        appCommonWindowView commonView = new appCommonWindowView("confirmFriendRental", appCommonWindowView.WindowType.ICON, false);
        if(commonView != null) {

            appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(
                appMessageParam.Category.UI,
                "Unit",
                "FriendRental"
            );
            if(messageSet != null) {
                commonView.SetTitle(messageSet.GetString("title"));
                commonView.SetMessage(messageSet.GetString("message"));
            }

            messageSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base"); 
            if(messageSet != null) {
                commonView.SetButtonLabel(messageSet.GetString("yes"), 0);
                commonView.SetButtonLabel(messageSet.GetString("no"), 1);
            }

            appUICharaDataIcon icon = m_UI.FriendRental.Icon;
            appNetworkElement.DataChara data;
            appPlayerPrefs.TryGetCharaData(icon.dataId, out data);

            appCommonWindowView.CharaParams[] charas = new appCommonWindowView.CharaParams[]{
                new appCommonWindowView.CharaParams(data.id, data.level, data.luck, data.bonus_luck, data.extend_luck)
            };

            commonView.SetCharaParams(charas);
            commonView.SetCharaIconType(icon.Disp);
            commonView.SetOnDoubleLeft(OnFixedFriendRental);
            viewController.Push(commonView.GetId(), commonView);

            appSoundManager.instance.PlaySE("btnBack");
        }
        return false;
    }

    /// <summary>
    /// Sends the previewed unit's id as the leader character; on success the player data is saved
    /// and this view is popped.
    /// </summary>
    private void OnFixedFriendRental()
    {
        appNetElm_UserSetLeaderChar elm = new appNetElm_UserSetLeaderChar(
            new appNetElm_UserSetLeaderChar.Request
            {
                user_char_id = m_UI.FriendRental.Icon.dataId
            }
        );
        elm.OnSuccess = OnFixedFriendRentalSuccess;
        elm.OnErrBegin = OnFixedFriendRentalErrorBegin;
        elm.OnError = OnFixedFriendRentalError;

        appNetwork.instance.RequestAdd(elm);

        if(!NGUILoading.HasInstance())
        {
            NGUILoading.Create("connecting", true);
        }
        OnInputDisable();
    }
    private void OnFixedFriendRentalSuccess(appNetworkElement elm)
    {
        appNetElm_UserSetLeaderChar.Response response = elm.GetResponse<appNetElm_UserSetLeaderChar.Response>();
        if(response != null)
        {
            appPlayerPrefs.playerData = response.user;
            appPlayerPrefs.SavePlayer();

            viewController.Pop();
        }

        if(NGUILoading.HasInstance())
        {
            NGUILoading.Destroy();
        }
        OnInputEnable();
    }
    private void OnFixedFriendRentalErrorBegin()
    {
        if(NGUILoading.HasInstance())
        {
            NGUILoading.Destroy();
        }
    }
    private void OnFixedFriendRentalError(appNetworkElement elm)
    {
        OnInputEnable();
    }

    private bool OnSortOpen(sysEventController.Message msg)
    {
        if(m_UI.Sort != null)
        {
            m_UI.Sort.Activate(m_SortType);
        }

        appSoundManager.instance.PlaySE("btnNext");
        return false;
    }

    /// <summary>
    /// Applies the chosen sort, resets the scroll to its start and rebuilds the list with every
    /// icon released, since category layout may change.
    /// </summary>
    private bool OnSortSelect(sysEventController.Message msg)
    {
        sysValue value;
        if(msg.valueList.TryGetField("type", out value))
        {
            SORT type = (SORT)value.v_int;
            SetSortType(type);

            m_UI.ScrollPositionReset();
            if(m_ScrollLoop != null)
            {
                m_ScrollLoop.Update();
            }

            Refresh(true, true);
        }

        if(m_UI.Sort != null)
        {
            m_UI.Sort.Deactivate();
        }
        return false;
    }
    
    private bool OnSortClose(sysEventController.Message msg)
    {
        if(m_UI.Sort != null)
        {
            m_UI.Sort.Deactivate();
        }

        appSoundManager.instance.PlaySE("btnNext");
        return false;
    }

    /// <summary>
    /// Opens the filter page named by the button's "type" and loads its check boxes from the
    /// current lists, so unconfirmed changes from an earlier visit are dropped.
    /// </summary>
    private bool OnFilterOpen(sysEventController.Message msg)
    {
        if(m_UI.Filter != null)
        {
            int type = msg.valueList.GetFieldInt("type");
            switch((FILTER)type)
            {
            case FILTER.ATTRIBUTE:
                m_UI.Filter.OpenAttribute();
                RefreshAttributeFilter();
                break;
            case FILTER.WEAPON:
                m_UI.Filter.OpenWeapon();
                RefreshWeaponFilter();
                break;
            case FILTER.JOB:
                m_UI.Filter.OpenJob();
                RefreshJobFilters();
                break;
            }
        }

        appSoundManager.instance.PlaySE("btnNext");
        return false;
    }
    /// <summary>
    /// Flips the ALL box and sets every attribute box to the ALL box's new state.
    /// </summary>
    private bool OnFilterAttributeAll(sysEventController.Message msg)
    {
        FilterItem all = m_UI.Filter.AttributeAll;

        bool flag = all.IsCheck;
        if(flag)
        {
            all.UnCheck();
        }
        else
        {
            all.Check();
        }

        FilterItem[] items = m_UI.Filter.Attributes;
        foreach(FilterItem item in items)
        {
            if(flag)
            {
                item.UnCheck();
            }
            else
            {
                item.Check();
            }
        }
        return false;
    }
    
    /// <summary>
    /// Toggles one attribute; unchecking clears ALL, and checking the last unchecked one sets ALL.
    /// </summary>
    private bool OnFilterAttribute(sysEventController.Message msg)
    {
        if(m_UI == null || m_UI.Filter == null) {
            return false;
        }
        UIAttributeFilter window = m_UI.Filter.Attribute;
        if(window == null) {
            return false;
        }

        sysValue type;
        if(msg.valueList.TryGetField("type", out type)) 
        {
            bool flag = window.Check(type.v_int);
            appSoundManager.instance.PlaySE(flag ? "btnNext" : "btnBack");

            if(!flag) 
            {
                FilterItem all = window.All;
                if(all.IsCheck) {
                    all.UnCheck();
                }
            }
            else if(window.IsCheckAll()) {
                FilterItem all = window.All;
                if(!all.IsCheck) {
                    all.Check();
                }
            }
        }
        return false;
    }
    
    private bool OnFilterWeaponAll(sysEventController.Message msg)
    {
        if(m_UI == null || m_UI.Filter == null) {
            return false;
        }
        UIWeaponFilter window = m_UI.Filter.Weapon;
        if(window == null) {
            return false;
        }

        FilterItem all = window.All;

        bool flag = all.IsCheck;
        if(flag)
        {
            all.UnCheck();
        }
        else
        {
            all.Check();
        }

        FilterItem[] items = window.Items;
        foreach(FilterItem item in items)
        {
            if(flag)
            {
                item.UnCheck();
            }
            else
            {
                item.Check();
            }
        }
        return false;
    }
    private bool OnFilterWeapon(sysEventController.Message msg)
    {
        if(m_UI == null || m_UI.Filter == null) {
            return false;
        }

        UIWeaponFilter window = m_UI.Filter.Weapon;
        if(window == null) {
            return false;
        }

        sysValue type;
        if(msg.valueList.TryGetField("type", out type))
        {
            bool flag = window.Check(type.v_int);
            appSoundManager.instance.PlaySE(flag ? "btnNext" : "btnBack");

            if(!flag)
            {
                FilterItem all = window.All;
                if(all.IsCheck)
                {
                    all.UnCheck();
                }
            }
            else if(window.IsCheckAll())
            {
                FilterItem all = window.All;
                if(!all.IsCheck)
                {
                    all.Check();
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Checks every job box currently built; jobs without a visible box are not in Items.
    /// </summary>
    private bool OnFilterJobAll(sysEventController.Message msg)
    {
        if(m_UI == null || m_UI.Filter == null) {
            return false;
        }

        FilterItem[] items = m_UI.Filter.Jobs;
        if(items != null)
        {
            for(int i=0 ; i<items.Length ; ++i)
            {
                FilterItem item = items[i];
                if(item == null)
                {
                    continue;
                }

                item.Check();
            }
        }
        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }
    private bool OnFilterJobAllClear(sysEventController.Message msg)
    {
        if(m_UI == null || m_UI.Filter == null) {
            return false;
        }

        FilterItem[] items = m_UI.Filter.Jobs;
        if(items != null)
        {
            for(int i=0 ; i<items.Length ; ++i)
            {
                FilterItem item = items[i];
                if(item == null)
                {
                    continue;
                }

                item.UnCheck();
            }
        }
        appSoundManager.instance.PlaySE("btnBack");

        return false;
    }
    private bool OnFilterJob(sysEventController.Message msg)
    {
        if(m_UI == null || m_UI.Filter == null) {
            return false;
        }
        UIJobFilter window = m_UI.Filter.Job;
        if(window == null) {
            return false;
        }

        sysValue type;
        if(msg.valueList.TryGetField("type", out type))
        {
            bool flag = window.Check(type.v_int);
            appSoundManager.instance.PlaySE(flag ? "btnNext" : "btnBack");
        }
        return false;
    }
    
    /// <summary>
    /// Rebuilds the three filter lists from the boxes, reapplies the filter bits, closes the window
    /// and rebuilds with every icon released.
    /// </summary>
    private bool OnFilterDecision(sysEventController.Message msg)
    {
        if(m_UI == null || m_UI.Filter == null) {
            return false;
        }

        ClearFilter();

        m_AttributeFilter.Clear();
        m_WeaponFilter.Clear();
        m_JobFilter.Clear();

        // 属性
        FilterItem[] items = m_UI.Filter.Attributes;
        for(int i = 0; items != null && i < items.Length; ++i)
        {
            FilterItem item = items[i];
            if(item == null) {
                continue;
            }

            if(item.IsCheck) {
                m_AttributeFilter.Add((appCommonParam.AttrType)item.Type);
            }
        }

        // 武器
        items = m_UI.Filter.Weapons;
        for(int i = 0; items != null && i < items.Length; ++i)
        {
            FilterItem item = items[i];
            if(item == null) {
                continue;
            }

            if(item.IsCheck) {
                m_WeaponFilter.Add((appCommonParam.WeaponType)item.Type);
            }
        }

        // 職業
        items = m_UI.Filter.Jobs;
        for(int i = 0; items != null && i < items.Length; ++i)
        {
            FilterItem item = items[i];
            if(item == null) {
                continue;
            }

            if(item.IsCheck) {
                m_JobFilter.Add((appCommonParam.JobType)item.Type);
            }
        }

        // In the collection, a job filter that leaves out no enabled job is widened to every valid
        // job, since unregistered entries may have jobs outside the enabled set.
        if(m_Type == WindowType.COLLECTION && !IsJobFilterEnable()) {
            m_JobFilter.Clear();
            m_JobFilter.AddRange(m_ValidJobs.ToArray());
        }

        AddFilter(FILTER.ATTRIBUTE);
        AddFilter(FILTER.WEAPON);
        AddFilter(FILTER.JOB);

        if(m_UI.Filter != null) {
            m_UI.Filter.SetActive(false);
        }

        Refresh(true, true);

        return false;
    }
    
    private bool OnFilterClose(sysEventController.Message msg)
    {
        if(m_UI.Filter != null)
        {
            m_UI.Filter.SetActive(false);
        }

        appSoundManager.instance.PlaySE("btnNext");
        return false;
    }

    /// <summary>
    /// Filters each category's unit list in place and keeps only categories left with units; a
    /// null, empty or FILTER.NONE input comes back as is.
    /// </summary>
    private DataCategory[] Filter(DataCategory[] categoryDatas, int filter, bool isCollection)
    {
        if(categoryDatas == null || categoryDatas.Length <= 0)
        {
            return categoryDatas;
        }

        if(filter == (int)FILTER.NONE)
        {
            return categoryDatas;
        }

        List<DataCategory> filterList = new List<DataCategory>();
        for(int i=0 ; i<categoryDatas.Length ; ++i)
        {
            DataCategory o = categoryDatas[i];
            if(o == null)
            {
                continue;
            }

            if(o.charaDatas == null || o.charaDatas.Count <= 0)
            {
                continue;
            }

            List<appNetworkElement.DataChara> list = Filter(o.charaDatas, filter, isCollection);
            if(list != null && list.Count > 0)
            {
                o.charaDatas = list;
                filterList.Add(o);
            }
        }

        return filterList.ToArray();
    }
    /// <summary>
    /// Selected units always pass so the current picks stay visible; others need root param data
    /// and must pass each set bit. With bits 0x1C, a unit must match the attribute, weapon and job
    /// lists.
    /// </summary>
    private List<appNetworkElement.DataChara> Filter(List<appNetworkElement.DataChara> in_list, int filter, bool isCollection)
    {
        List<appNetworkElement.DataChara> out_list = new List<appNetworkElement.DataChara>();

        for(int i=0 ; i<in_list.Count ; ++i)
        {
            appNetworkElement.DataChara data = in_list[i];
            if(m_Selects.Contains(data.id))
            {
                out_list.Add(data);
                continue;
            }
            if(data.param == null)
            {
                continue;
            }

            // Check
            appCharaParam.Data charParam = data.param.root as appCharaParam.Data;
            if(charParam == null)
            {
                continue;
            }

            bool flag = true;
            if((filter & (int)FILTER.ABLE_EVOLVE) == (int)FILTER.ABLE_EVOLVE)
            {
                flag &= IsAbleEvolve(data, charParam);
            }

            if((filter & (int)FILTER.RARITY) == (int)FILTER.RARITY)
            {
                flag &= IsRarityOver(data, charParam, m_RarityFilter);
            }

            if((filter & (int)FILTER.ATTRIBUTE) == (int)FILTER.ATTRIBUTE)
            {
                flag &= m_AttributeFilter.Contains(charParam.GetAttrType());
            }

            if((filter & (int)FILTER.WEAPON) == (int)FILTER.WEAPON)
            {
                flag &= m_WeaponFilter.Contains(charParam.GetWeaponType());
            }

            if((filter & (int)FILTER.JOB) == (int)FILTER.JOB)
            {
                flag &= m_JobFilter.Contains(charParam.GetJobType());
            }

            if(flag)
            {
                out_list.Add(data);
            }
        }

        return out_list;
    }

    #region Filter
    /// <summary>
    /// A unit can evolve when its param data lists at least one evolve or mutate entry.
    /// </summary>
    private bool IsAbleEvolve(appNetworkElement.DataChara data, appCharaParam.Data charParam)
    {
        appCharaParam.Data.EvolveParam[] evolves = charParam.GetEvolves();
        appCharaParam.Data.MutateParam[] mutates = charParam.GetMutates();

        bool flagEvolves = (evolves != null && evolves.Length > 0);
        bool flagMutates = (mutates != null && mutates.Length > 0);
        return (flagEvolves || flagMutates);
    }
    private bool IsRarityOver(appNetworkElement.DataChara data, appCharaParam.Data charParam, int threshold)
    {
        return (charParam.GetRarity() >= threshold);
    }

    public void SetFilter(FILTER mask)
    {
        m_Filter = (int)mask;
    }
    public void SetFilter(FILTER mask, int value)
    {
        m_Filter = (int)mask;
        if(mask == FILTER.RARITY)
        {
            m_RarityFilter = value;
        }
    }
    /// <summary>
    /// AddFilter sets bits with OR, so adding a bit twice has no further effect.
    /// </summary>
    public void AddFilter(FILTER mask)
    {
        m_Filter |= (int)mask;
    }
    public void AddFilter(FILTER mask, int value)
    {
        m_Filter |= (int)mask;
        if(mask == FILTER.RARITY)
        {
            m_RarityFilter = value;
        }
    }
    /// <summary>
    /// XOR toggles, so calling this on an unset bit would set it.
    /// </summary>
    public void SubFilter(FILTER mask)
    {
        m_Filter ^= (int)mask;
    }
    public void ClearFilter()
    {
        m_Filter = 0;
    }
    #endregion

    /// <summary>
    /// Sorts the category order and then each category's unit list with the same SORT; returns
    /// false for null or empty input.
    /// </summary>
    private bool Sort(ref DataCategory[] categoryDatas, SORT type)
    {
        if(categoryDatas == null || categoryDatas.Length <= 0)
        {
            return false;
        }

        List<DataCategory> categoryList = new List<DataCategory>();
        categoryList.AddRange(categoryDatas);

        Sort(ref categoryList, type);

        if(categoryList == null || categoryList.Count <= 0)
        {
            return false;
        }

        categoryDatas = categoryList.ToArray();
        foreach(DataCategory category in categoryList)
        {
            if(category == null)
            {
                continue;
            }
            List<appNetworkElement.DataChara> datas = category.charaDatas;
            Sort(ref datas, type);
        }
        return true;
    }
    /// <summary>
    /// Lists of zero or one category are left untouched; the default order is by category value,
    /// ascending.
    /// </summary>
    private bool Sort(ref List<DataCategory> list, SORT type)
    {
        if(list == null || list.Count <= 1)
        {
            return false;
        }

        System.Comparison<DataCategory> sort = null;
        switch(type)
        {
        case SORT.RARITY:       sort = CompareRarity;       break;
        case SORT.SPECIES:      sort = CompareSpecies;      break;
        case SORT.ABILITY:      sort = CompareAbility;      break;
        case SORT.LEADER_SKILL: sort = CompareLeaderAbility;break;
        default:                sort = ((DataCategory a, DataCategory b) =>
        {
            int aCategory = a.categoryValue;
            int bCategory = b.categoryValue;
            return aCategory.CompareTo(bCategory);
        });                                                 break;
        }

        if(sort != null)
        {
            list.Sort(sort);
        }
        return true;
    }
    private int CompareRarity(DataCategory dataA, DataCategory dataB)
    {
        // Higher rarity categories come first.
        return dataB.categoryValue.CompareTo(dataA.categoryValue);
    }
    private int CompareSpecies(DataCategory dataA, DataCategory dataB)
    {
        int priorityA = appCommonParam.GetSortPriorityFromSpecies((appCommonParam.SpeciesType)dataA.categoryValue);
        int priorityB = appCommonParam.GetSortPriorityFromSpecies((appCommonParam.SpeciesType)dataB.categoryValue);
        return priorityA.CompareTo(priorityB);
    }
    private int CompareAbility(DataCategory dataA, DataCategory dataB)
    {
        int priorityA = appAbility.GetSortPriorityFromAbilityType((appAbility.Type)dataA.categoryValue);
        int priorityB = appAbility.GetSortPriorityFromAbilityType((appAbility.Type)dataB.categoryValue);
        return priorityA.CompareTo(priorityB);
    }
    /// <summary>
    /// Orders leader skill categories by skill type priority, then by dispPriority with the higher
    /// value first.
    /// </summary>
    private int CompareLeaderAbility(DataCategory dataA, DataCategory dataB)
    {
        int priorityA = appAbility.GetSortPriorityFromLeaderSkillType((appAbility.Type)dataA.intValue);
        int priorityB = appAbility.GetSortPriorityFromLeaderSkillType((appAbility.Type)dataB.intValue);

        int ret = priorityA.CompareTo(priorityB);
        if(ret != 0) {
            return ret;
        }

        return dataB.dispPriority.CompareTo(dataA.dispPriority);
    }
    /// <summary>
    /// Rarity, species, ability and leader skill sorts reach DefaultSort here, since their main
    /// order is set at category level.
    /// </summary>
    private bool Sort(ref List<appNetworkElement.DataChara> list, SORT type)
    {
        if(list == null || list.Count <= 0)
        {
            return false;
        }

        System.Comparison<appNetworkElement.DataChara> sort = null;
        switch(type)
        {
        case SORT.ATTRIBUTE:    sort = CompareAttribute;    break;
        case SORT.TAKE:         sort = CompareTake;         break;
        case SORT.HP:           sort = CompareHp;           break;
        case SORT.ATTACK:       sort = CompareAttack;       break;
        case SORT.SPEED:        sort = CompareSpeed;        break;
        case SORT.LEVEL:        sort = CompareLevel;        break;
        case SORT.LUCK:         sort = CompareLuck;         break;
        case SORT.NUMBER:       sort = CompareNumber;       break;
        default:                sort = DefaultSort;         break;
        }

        if(sort != null)
        {
            list.Sort(sort);
        }
        return true;
    }

    /// <summary>
    /// Deck members sort first, in slot order; the comparison decides nothing when neither unit is
    /// in the deck or no deck is set.
    /// </summary>
    private bool CompareInDeck(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB, ref int result)
    {
        appPlayerPrefs.UserDeckParam deckParam = m_Deck.deckParam;
        if(deckParam == null)
        {
            return false;
        }

        int setIdxA = deckParam.GetInDeckIndex(charaA.id);
        int setIdxB = deckParam.GetInDeckIndex(charaB.id);

        if(setIdxA < 0)
        {
            setIdxA = int.MaxValue;
        }
        if(setIdxB < 0)
        {
            setIdxB = int.MaxValue;
        }

        if(setIdxA == int.MaxValue && setIdxB == int.MaxValue)
        {
            return false;
        }

        result = setIdxA.CompareTo(setIdxB);
        return true;
    }
    /// <summary>
    /// Selected units sort before unselected ones, in selection order.
    /// </summary>
    private bool CompareIsSelect(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB, ref int result)
    {
        long selectIdxA = 0;
        long selectIdxB = 0;
        if(IsInSelect(charaA.id, charaB.id, out selectIdxA, out selectIdxB))
        {
            result = selectIdxA.CompareTo(selectIdxB);
            return true;
        }
        return false;
    }
    private int CompareAttribute(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB)
    {
        int ret = 0;
        if(CompareInDeck(charaA, charaB, ref ret)) {
            return ret;
        }
        if(CompareIsSelect(charaA, charaB, ref ret)) {
            return ret;
        }

        // デフォルトソートしとく
        return DefaultSort(charaA, charaB);
    }
    private int CompareTake(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB)
    {
        int ret = 0;
        if(CompareInDeck(charaA, charaB, ref ret)) {
            return ret;
        }
        if(CompareIsSelect(charaA, charaB, ref ret)) {
            return ret;
        }

        // Subtracting from a large constant turns the ascending compare into descending, so higher
        // ids, which may mean newer units, come first; equal ids fall back to chara_num.
        const long INVALID = 9223372036854L;
        long compA = INVALID - charaA.id;
        long compB = INVALID - charaB.id;
        ret = compA.CompareTo(compB);
        if(ret == 0)
        {
            // chara_numで比較
            compA = charaA.chara_num;
            compB = charaB.chara_num;
            ret = compA.CompareTo(compB);
        }
        return ret;
    }
    private int CompareHp(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB)
    {
        int ret = 0;
        if(CompareInDeck(charaA, charaB, ref ret)) {
            return ret;
        }
        if(CompareIsSelect(charaA, charaB, ref ret)) {
            return ret;
        }

        // Base life plus extra HP, cast to int, sorted highest first; ties go to DefaultSort.
        const long INVALID = 9223372036854L;
        long compA = INVALID - (int)(charaA.param.GetLife() + charaA.realExtHp);
        long compB = INVALID - (int)(charaB.param.GetLife() + charaB.realExtHp);
        ret = compA.CompareTo(compB);
        if(ret == 0)
        {
            return DefaultSort(charaA, charaB);
        }
        return ret;
    }
    private int CompareAttack(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB)
    {
        int ret = 0;
        if(CompareInDeck(charaA, charaB, ref ret)) {
            return ret;
        }
        if(CompareIsSelect(charaA, charaB, ref ret)) {
            return ret;
        }

        const long INVALID = 9223372036854L;
        long compA = INVALID - (int)(charaA.param.GetAtk() + charaA.realExtAtk);
        long compB = INVALID - (int)(charaB.param.GetAtk() + charaB.realExtAtk);
        ret = compA.CompareTo(compB);
        if(ret == 0)
        {
            return DefaultSort(charaA, charaB);
        }
        return ret;
    }
    private int CompareSpeed(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB)
    {
        int ret = 0;
        if(CompareInDeck(charaA, charaB, ref ret)) {
            return ret;
        }
        if(CompareIsSelect(charaA, charaB, ref ret)) {
            return ret;
        }

        const long INVALID = 9223372036854L;
        long compA = INVALID - (int)(charaA.param.GetMoveSpeed() + charaA.realExtSpd);
        long compB = INVALID - (int)(charaB.param.GetMoveSpeed() + charaB.realExtSpd);
        ret = compA.CompareTo(compB);
        if(ret == 0)
        {
            return DefaultSort(charaA, charaB);
        }
        return ret;
    }
    private int CompareLevel(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB)
    {
        int ret = 0;
        if(CompareInDeck(charaA, charaB, ref ret)) {
            return ret;
        }
        if(CompareIsSelect(charaA, charaB, ref ret)) {
            return ret;
        }

        const long INVALID = 9223372036854L;
        long compA = INVALID - charaA.level;
        long compB = INVALID - charaB.level;
        ret = compA.CompareTo(compB);
        if(ret == 0)
        {
            return DefaultSort(charaA, charaB);
        }
        return ret;
    }
    private int CompareLuck(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB)
    {
        int ret = 0;
        if(CompareInDeck(charaA, charaB, ref ret)) {
            return ret;
        }
        if(CompareIsSelect(charaA, charaB, ref ret)) {
            return ret;
        }

        // 多い順
        const long INVALID = 9223372036854L;
        long compA = INVALID - charaA.totalLuck;
        long compB = INVALID - charaB.totalLuck;

        ret = compA.CompareTo(compB);
        if(ret == 0)
        {
            return DefaultSort(charaA, charaB);
        }
        return ret;
    }
    private int CompareNumber(appNetworkElement.DataChara charaA, appNetworkElement.DataChara charaB)
    {
        int ret = 0;
        if(CompareInDeck(charaA, charaB, ref ret)) {
            return ret;
        }
        if(CompareIsSelect(charaA, charaB, ref ret)) {
            return ret;
        }

        // Units without a collection entry get int.MaxValue and sort last; equal numbers are
        // ordered by char_id.
        appCollectionParam.Data collectionA = appCollectionParam.GetData((int)charaA.char_id);
        appCollectionParam.Data collectionB = appCollectionParam.GetData((int)charaB.char_id);

        int numberA = collectionA != null ? collectionA.GetNo() : int.MaxValue;
        int numberB = collectionB != null ? collectionB.GetNo() : int.MaxValue;

        ret = numberA.CompareTo(numberB);
        if(ret == 0)
        {
            return charaA.char_id.CompareTo(charaB.char_id);
        }
        return ret;
    }

    public void SetSortType(SORT type)
    {
        m_SortType = type;
    }

    /// <summary>
    /// Looks up both ids in m_Selects, mapping "not found" to a large value so unselected ones sort
    /// after selected ones; returns true if at least one is selected.
    /// </summary>
    private bool IsInSelect(long idA, long idB, out long idxA, out long idxB)
    {
        const long INVALID = 9223372036854L;
        idxA = m_Selects.FindIndex(o => (o == idA));
        idxB = m_Selects.FindIndex(o => (o == idB));

        if(idxA == -1)
        {
            idxA = INVALID;
        }
        if(idxB == -1)
        {
            idxB = INVALID;
        }

        if(idxA != INVALID || idxB != INVALID)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Orders by attribute, then chara_num, then higher id first; both units need param data.
    /// </summary>
    private int DefaultSort(appNetworkElement.DataChara dataA, appNetworkElement.DataChara dataB)
    {
        long attrA = (int)dataA.param.GetAttrType();
        long attrB = (int)dataB.param.GetAttrType();

        int ret = attrA.CompareTo(attrB);
        if(ret != 0)
        {
            return ret;
        }

        long idA= dataA.chara_num;
        long idB = dataB.chara_num;

        ret = idA.CompareTo(idB);
        if(ret == 0)
        {
            return dataB.id.CompareTo(dataA.id);
        }
        return ret;
    }

    /// <summary>
    /// Must be called before deck building opens; records the deck and slot being edited and the
    /// unit in that slot, or 0 if empty.
    /// </summary>
    public void SetDeckData(appPlayerPrefs.UserDeckParam deck, int setUnitIndex, int setDeckIndex, bool isRecord, string questId)
    {
        if(deck == null)
        {
            return;
        }
        m_Deck.deckParam = deck;
        m_Deck.deckIndex = setDeckIndex;
        m_Deck.selectedIndex = setUnitIndex;
        m_Deck.isRecord = isRecord;
        m_Deck.questId = questId;
        appPlayerPrefs.UserDeckParam.MemberParam param = deck.GetParam(setUnitIndex);
        m_Deck.selected = param != null ? param.id : 0;
    }
    /// <summary>
    /// Maps the window type to the tap event bound to each list button; list and collection screens
    /// open the status view on tap too.
    /// </summary>
    private NGUIButtonHoldExtention BindEventToButtonInList(UIButton btn, WindowType type)
    {
        switch(type)
        {
        case WindowType.ORGANIZE:
            return m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.SELECT_ORGANIZE);

        case WindowType.COMPOSITE:
            return m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.SELECT_COMPOSITE);

        case WindowType.SELECT_EVOLVE:
            return m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.SELECT_EVOLVE);

        case WindowType.SELECT_MATERIAL:
            return m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.SELECT_MATERIAL);

        case WindowType.SALE:
            return m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.SELECT_SALE);

        case WindowType.FRIEND_RENTAL:
            return m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.SELECT_RENTAL);

        case WindowType.LIST:
            return m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.SHOW_STATUS);

        case WindowType.COLLECTION:
            return m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.SHOW_STATUS);

        default:
            return null;
        }
    }
    
    /// <summary>
    /// Applies the display type to every live icon, every pooled icon and the rental panel icon.
    /// </summary>
    private void SetIconsType(appUICharaDataIcon.DispType type)
    {
        SetIconsType(GetAllActiveIcons(), type);
        SetIconsType(m_DisableIcons.ToArray(), type);
        SetIconType(m_UI.FriendRental.Icon, type);
    }
    private void SetIconsType(Icon[] icons, appUICharaDataIcon.DispType type)
    {
        if(icons == null || icons.Length <= 0)
        {
            return;
        }

        for(int i=0 ; i<icons.Length ; ++i)
        {
            appUICharaDataIcon dataIcon = icons[i].dataIcon;
            if(dataIcon != null)
            {
                SetIconType(dataIcon, type);
            }
        }
    }
    private void SetIconsType(appUICharaDataIcon[] icons, appUICharaDataIcon.DispType type)
    {
        if(icons == null || icons.Length <= 0)
        {
            return;
        }

        for(int i=0 ; i<icons.Length ; ++i)
        {
            icons[i].ChangeDispType(type);
        }
    }
    /// <summary>
    /// Icons that are not valid are skipped so ChangeDispType never runs on them.
    /// </summary>
    private void SetIconType(appUICharaDataIcon icon, appUICharaDataIcon.DispType type)
    {
        if(!icon.isValid)
        {
            return;
        }

        icon.ChangeDispType(type);
    }

    /// <summary>
    /// Only stores the type; SetupButton and Refresh assign m_IconType themselves, so this value
    /// lasts until one of them runs.
    /// </summary>
    public void SetIconType(appUICharaDataIcon.DispType type)
    {
        m_IconType = type;
    }
    
    /// <summary>
    /// Rebuilds the filtered and sorted category cache from current data, rebuilds the job boxes,
    /// returns all tabs, picks the icon display from the sort, then releases icons, all of them or
    /// only stale ones, and lays out again if isUpdate.
    /// </summary>
    private void Refresh(bool isUpdate, bool isDisableAll)
    {
        if(m_UI != null)
        {
            appNetworkElement.DataChara[] datas = GetCharaDatas(m_Type, IsCollectionFromParam());
            DataCategory[] categories = GetCategoryDatas(datas, m_SortType);

            switch(m_Type) {
            case WindowType.SELECT_EVOLVE:
                AddFilter(FILTER.ABLE_EVOLVE);
                break;
            }

            categories = Filter(categories, m_Filter, m_Type == WindowType.COLLECTION);
            Sort(ref categories, m_SortType);

            m_CategoryDataCach = categories;

            m_EnableJobs = m_UI.Filter.Job.Initialize(datas, m_JobFilter, m_Type == WindowType.COLLECTION);

            if(m_ActiveTabs != null) {
                while(m_ActiveTabs.Count > 0) {
                    UICategoryTab tab = m_ActiveTabs[0];
                    tab.Connect(m_DisableRoot);

                    m_ActiveTabs.RemoveAt(0);
                    m_DisableTabs.Add(tab);
                }
            }

            // Stat sorts show that stat on icons; other sorts show level, or rarity in the
            // collection.
            switch(m_SortType) {
            case SORT.LEVEL:
                m_IconType = appUICharaDataIcon.DispType.LEVEL;
                break;
            case SORT.LUCK:
                m_IconType = appUICharaDataIcon.DispType.LUCK;
                break;
            case SORT.HP:
                m_IconType = appUICharaDataIcon.DispType.HP;
                break;
            case SORT.ATTACK:
                m_IconType = appUICharaDataIcon.DispType.ATTACK;
                break;
            case SORT.SPEED:
                m_IconType = appUICharaDataIcon.DispType.SPEED;
                break;
            case SORT.NUMBER:
                m_IconType = appUICharaDataIcon.DispType.NUMBER;
                break;
             default:
                m_IconType = (m_Type == WindowType.COLLECTION) ? appUICharaDataIcon.DispType.RARITY :
                                                                 appUICharaDataIcon.DispType.LEVEL;
                break;
            }

            SetIconsType(m_IconType);
            m_UI.SetTitleLabel(m_Type, m_SortType);
            SetPossess(m_Type, GetCharas(m_CategoryDataCach));
            m_UI.SetSortType(m_SortType);

            if(isDisableAll) {
                // すべてのアイコンを非表示にする
                DisableAllIcons();
            }
            else {
                // フィルターによって消えたアイコンを処分する
                DisableLostIcon();
            }

            if(isUpdate) {
                ListUpdate(ref m_CategoryDataCach);

                // リストからはみ出しているかどうかの処理。
                bool isCalced = m_UI.ScrollView.RestrictWithinBounds(true, false, true);
                if(isCalced) {  // 更新あり
                    m_ScrollLoop.Update();
                    ListUpdate(ref m_CategoryDataCach);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns every live icon and tab to the pools and forgets every visible record, so the next
    /// ListUpdate places all icons afresh.
    /// </summary>
    private void DisableAllIcons()
    {
        Icon[] icons = GetAllActiveIcons();

        // カテゴリアイコンリスト
        for(int i = 0; icons != null && i < icons.Length; ++i) {
            Icon icon = icons[i];
            if(icon == null) {
                continue;
            }
            icon.SetActive(false);
            icon.Reset();
            m_DisableIcons.Add(icon);
        }

        m_ActiveIcons.Clear();

        if(m_ActiveTabs != null) {
            while(m_ActiveTabs.Count > 0) {
                UICategoryTab tab = m_ActiveTabs[0];
                if(tab == null) {
                    continue;
                }

                tab.Connect(m_DisableRoot);
                m_DisableTabs.Add(tab);
                m_ActiveTabs.RemoveAt(0);
            }
        }

        m_VisibleUnitList.Clear();
        
    }

    /// <summary>
    /// Outside the collection, returns live icons whose unit no longer exists or whose param id
    /// changed, as after a sale or evolution.
    /// </summary>
    private void DisableLostIcon()
    {
        if(m_Type == WindowType.COLLECTION) {
            return;
        }

        Icon[] icons = GetAllActiveIcons();
        if(icons == null || icons.Length <= 0) {
            return;
        }

        List<appNetworkElement.DataChara> copyList = new List<appNetworkElement.DataChara>();
        copyList.AddRange(appPlayerPrefs.charaDatas);
        // Sorted by id so GetCharaDataBinarySearch can find each icon's unit.
        copyList.Sort((appNetworkElement.DataChara a, appNetworkElement.DataChara b) => { return a.id.CompareTo(b.id); });

        for(int i=0 ; i<icons.Length ; ++i)
        {
            Icon icon = icons[i];
            bool flag = false;
            appNetworkElement.DataChara btnData = GetCharaDataBinarySearch(copyList, icon.dataId, 0, copyList.Count);
            if(!appNetworkUtil.IsValidServerId(btnData.id))
            {
                flag = true;
            }
            else
            {
                flag = (icon.paramId.ToString() != btnData.param.GetId());
            }

            if(flag)
            {
                RemoveActiveIcon(icon);
                m_DisableIcons.Add(icon);
                RemoveVisibled(icon.dataId, icon.category);

                icons[i].SetActive(false);
                icons[i].Reset();
            }
        }
    }

    /// <summary>
    /// The collection shows owned entries against listed entries; other screens show unit count
    /// against the player's slot limit.
    /// </summary>
    private void SetPossess(WindowType type, appNetworkElement.DataChara[] charas)
    {
        int now = 0;
        int max = 0;

        switch(type)
        {
        case WindowType.COLLECTION: GetEnableStatusCountForCollection(charas, out now, out max);    break;

        default:
            now = charas != null ? charas.Length : 0;
            max = appPlayerPrefs.playerData.max_char_slot;
            break;
        }

        m_UI.Possess.SetValue(now, max);
    }

    /// <summary>
    /// Previews the base unit after using the selected materials: experience gained, resulting
    /// level and extra stats rounded up, cost and clamped luck; nothing happens if the base unit
    /// can't be found.
    /// </summary>
    private void SetCompositeParams()
    {
        appNetworkElement.DataChara chara;
        long selected = appHomeParams.Instance.Selected;
        if(!appPlayerPrefs.TryGetCharaData(selected, out chara))
        {
            return;
        }

        appCommonParam.AttrType attr = appCommonParam.AttrType.NONE;
        appCharaParam.Data charParam = chara.param.root as appCharaParam.Data;
        if(charParam != null)
        {
            attr = charParam.GetAttrType();
        }

        appNetworkElement.DataChara[] materials = GetSelectCharaDatas();
        long empirical = appUIUtil.GetCompExp(attr, GetCharaParams(materials));
        float extHp = 0;
        float extAtk = 0;
        float extSpd = 0;
        appUIUtil.GetCompExtParams(chara, materials, out extHp, out extAtk, out extSpd);

        int extendHp = Mathf.CeilToInt(chara.realExtHp + extHp);
        int extendAtk = Mathf.CeilToInt(chara.realExtAtk + extAtk);
        int extendSpd = Mathf.CeilToInt(chara.realExtSpd + extSpd);

        m_UI.CompositeSelect.SetEmpirical((int)empirical);
        m_UI.CompositeSelect.SetLevel(appUIUtil.GetCompLevel(chara, empirical), charParam, extendHp, extendAtk, extendSpd);
        m_UI.CompositeSelect.SetCost(appUIUtil.GetCompCost(chara, materials));
        m_UI.CompositeSelect.SetLuck((chara.param.root as appCharaParam.Data), appUIUtil.GetCompLuckClamp(chara, materials));

    }

    private appCharaParam.Data[] GetCharaParams(appNetworkElement.DataChara[] charas)
    {
        if(charas == null || charas.Length <= 0)
        {
            return null;
        }

        List<appCharaParam.Data> list = new List<appCharaParam.Data>();
        for(int i=0 ; i<charas.Length ; ++i)
        {
            appCharaParam.Data param = appCharaParam.GetData((int)charas[i].char_id);
            if(param != null)
            {
                list.Add(param);
            }
        }

        return list.ToArray();
    }
    
    private appNetworkElement.DataChara[] GetSelectCharaDatas()
    {
        if(m_Selects == null || m_Selects.Count <= 0)
        {
            return null;
        }

        List<appNetworkElement.DataChara> list = new List<appNetworkElement.DataChara>();
        for(int i=0 ; i<m_Selects.Count ; ++i)
        {
            appNetworkElement.DataChara chara;
            if(appPlayerPrefs.TryGetCharaData(m_Selects[i], out chara))
            {
                list.Add(chara);
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// With 10 units, selling 7 leaves 3 and is refused; selling 6 leaves 4 and is allowed.
    /// </summary>
    private bool IsSaleFailed(int haveNum, int sellNum)
    {
        const int MIN_POSSESS = 4;
        return ((haveNum - sellNum) < MIN_POSSESS);
    }

    /// <summary>
    /// For a horizontal grid the width is a full row of cells and the height the given length; a
    /// vertical grid swaps them.
    /// </summary>
    private Vector2 GetBackWidgetSize(UIGrid grid, float length)
    {
        if(grid == null) {
            return Vector2.zero;
        }

        Vector2 widgetCell = new Vector2(grid.cellWidth, grid.cellHeight);
        int widgetPerLine = grid.maxPerLine;
        Vector2 widgetSize = Vector2.one;
        switch(grid.arrangement) {
        case UIGrid.Arrangement.Horizontal:
            widgetSize.x = widgetCell.x * widgetPerLine;
            widgetSize.y = length;
            break;
        case UIGrid.Arrangement.Vertical:
            widgetSize.x = length;
            widgetSize.y = widgetCell.y * widgetPerLine;
            break;
        }
        return widgetSize;
    }

    /// <summary> Gridの表示が左上始まりの右下下に進むことを想定した Icon:(0, 0)座標指定 </summary>
    private Vector3 GetPosInGrid(int index, UIGrid grid, int offset)
    {
        if(grid == null) {
            return Vector3.zero;
        }

        // Cell sizes are rounded up to whole pixels. Example: horizontal, 5 per line, 120 pixel
        // cells, index 7, offset 300 gives column 2, row 1 and position (240, -420, 0).
        int cellWidth = Mathf.CeilToInt(grid.cellWidth);
        int cellHeight = Mathf.CeilToInt(grid.cellHeight);
        int posX = 0;
        int posY = 0;
        Vector3 offsetPos = Vector3.zero;

        switch(grid.arrangement) {
        case UIGrid.Arrangement.Horizontal:     // Row:横列
            {
                int modNum = grid.maxPerLine;
                posX = index % modNum;
                posY = Mathf.FloorToInt((float)index / (float)modNum);
                offsetPos.y = -offset;      // Gridの座標をズラす
            }
            break;

        case UIGrid.Arrangement.Vertical:       // Column:縦列
            {
                int modNum = grid.maxPerLine;
                posY = index % modNum;
                posX = Mathf.FloorToInt((float)index / (float)modNum);
                offsetPos.x = offset;       // Gridの座標をズラす
            }
            break;
        }

        Vector3 localPos = Vector3.zero;
        localPos.x = posX * cellWidth;
        localPos.y = posY * -cellHeight;

        return localPos + offsetPos;
    }

    /// <summary>
    /// Renumbers every live selected icon to its 1-based place in m_Selects after a deselection has
    /// shifted the order.
    /// </summary>
    private void SelectedIconsIncrement()
    {
        if(m_Selects == null || m_ActiveIcons == null) {
            return;
        }

        for(int i = 0; i < m_Selects.Count; i++) {
            long id = m_Selects[i];
            Icon[] icons = GetIconsInActive(id);
            for(int j = 0; icons != null && j < icons.Length; j++) {
                Icon icon = icons[j];
                appUICharaDataIcon dataIcon = icon != null ? icon.dataIcon : null;
                appUICharaIcon charaIcon = dataIcon != null ? dataIcon.charaIcon : null;
                appUICharaIcon.SelectIndex index = charaIcon != null ? charaIcon.Index : null;
                if(index != null) {
                    index.SetIndex(i + 1);
                }
            }
        }
    }

    /// <summary>
    /// Plays the open or close tween only when emptiness changes and keeps the "None" object's
    /// active state in step.
    /// </summary>
    private void DispNone(bool isNone)
    {
        if(isNone)
        {
            if(m_PrevNoneFlag != isNone)
            {
                if(m_TweenNoneOpen != null)
                {
                    m_TweenNoneOpen.PlayForward();
                    m_PrevNoneFlag = isNone;
                }

                if(m_UI != null)
                {
                    m_UI.UpdateScrollBar();
                }
            }

            if(m_Empty != null && !m_Empty.activeSelf)
            {
                m_Empty.SetActive(true);
            }
        }
        else
        {
            if(m_PrevNoneFlag != isNone && m_TweenNoneClose != null)
            {
                m_TweenNoneOpen.ResetToBeginning();
                m_TweenNoneOpen.enabled = false;
                m_TweenNoneClose.PlayForward();
                m_PrevNoneFlag = isNone;
            }
            if(m_Empty != null && m_Empty.activeSelf)
            {
                m_Empty.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Puts each unit into a category for each open ability it has, so a unit with two open
    /// abilities appears twice; units without any go into the NONE ability category.
    /// </summary>
    private DataCategory[] GetAbilityDataCategory(appNetworkElement.DataChara[] charas)
    {
        if(charas == null || charas.Length <= 0)
        {
            return null;
        }

        List<DataCategory> list = new List<DataCategory>();
        for(int i=0 ; i<charas.Length ; ++i)
        {
            appNetworkElement.DataChara chara = charas[i];
            if(!appNetworkUtil.IsValidServerId(chara.id) && chara.id != INVALID_ID)
            {
                continue;
            }

            appCharaParam.Data charaParam = chara.param != null ? chara.param.root as appCharaParam.Data : null;
            if(charaParam == null) {
                continue;
            }

            appAbility.Type[] abilities = charaParam.GetAbilities();
            bool flag = true;
            if(abilities != null && abilities.Length > 0)
            {
                bool isInner = (System.Array.FindIndex(abilities, (appAbility.Type o) => { return appAbility.IsOpenAbility(o); }) >= 0);
                flag = !isInner;
            }
            if(flag)
            {
                string ability = appMessageParam.GetString(
                    appMessageParam.Category.ABILITY,
                    appAbility.Type.NONE.ToString(),
                    "base",
                    "name"
                );
                AddDataCategory(ref list, ability, (int)appAbility.Type.NONE, chara, Category.ABILITY);
            }
            else
            {
                for(int j=0 ; j<abilities.Length ; ++j)
                {
                    appAbility.Type ability = abilities[j];
                    if(appAbility.IsOpenAbility(ability))
                    {
                        string name = appMessageParam.GetString(
                            appMessageParam.Category.ABILITY,
                            ability.ToString(),
                            "base",
                            "name"
                        );
                        AddDataCategory(ref list, name, (int)ability, chara, Category.ABILITY);
                    }
                }
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// Puts each unit under every fixed leader skill and every luck-drawn skill it holds at its
    /// total luck; units with neither go under NONE.
    /// </summary>
    private DataCategory[] GetLeaderSkillDataCategory(appNetworkElement.DataChara[] charas)
    {
        if(charas == null || charas.Length <= 0)
        {
            return null;
        }

        List<DataCategory> list = new List<DataCategory>();
        
        for(int i = 0; i < charas.Length; ++i) {

            appNetworkElement.DataChara chara = charas[i];
            if(!appNetworkUtil.IsValidServerId(chara.id) && chara.id != INVALID_ID) {
                continue;
            }

            appCharaParam.Data charaParam = chara.param != null ? chara.param.root as appCharaParam.Data : null;
            if(charaParam == null) {
                continue;
            }
            appAbility.Type[] abilities = charaParam.GetAbilities();
            appAbility.LuckAbility[] luckSkills = charaParam.GetAcquisitionLuckAbilities(chara.totalLuck);

            bool isAbilities = true;
            bool isLuckAbilities = true;

            // 固定リーダースキルのストック
            if(abilities != null && abilities.Length > 0) {
                bool isInner = (System.Array.FindIndex(abilities, (appAbility.Type o) => { return appAbility.IsLeaderAbility(o); }) >= 0);
                isAbilities = !isInner;
            }

            // 固定リーダースキルを格納
            if(!isAbilities) {
                for(int j = 0; j < abilities.Length; ++j) {
                    appAbility.Type ability = abilities[j];
                    if(appAbility.IsLeaderAbility(ability)) {
                        string name = appMessageParam.GetString(
                            appMessageParam.Category.ABILITY,
                            ability.ToString(),
                            "base",
                            "name"
                        );
                        AddDataCategory(ref list, name, (int)ability, chara, Category.LEADER_SKILL, (int)ability);
                    }
                }
            }

            // 抽選リーダースキルを格納
            for(int j = 0; luckSkills != null && j < luckSkills.Length; ++j) {
                appAbility.LuckAbility ability = luckSkills[j];
                if(ability == null) {
                    continue;
                }

                appAbilityParam.Data param = ability.GetData();
                string name = ability.GetName(chara.totalLuck);

                long dispPriority = 0;
                // Random bonus skills get a priority packing drop type, attribute and value: type
                // 2, attribute 1, value 35 gives 210035.
                if((int)ability.dropType != (int)DropSmithAbilityType.NONE) {        // ランダムボーナスの場合は、タイプと上昇値補正を合わせた適当な値にする
                    dispPriority = ((int)ability.dropType * 100000L) + ((int)ability.dropAttr * 10000L) + ability.dropValue;
                }
                else if(param != null && !param.IsInterpType()) {                   // 計算タイプに変換できてる場合は、総運で算出する
                    dispPriority = (long)param.GetValue(chara.totalLuck);
                }

                // Type 5, drop type 2 and attribute 3 give category 523.
                int categoryId = ((int)ability.type * 100) + ((int)ability.dropType * 10) + (int)ability.dropAttr;
                AddDataCategory(ref list, name, categoryId, dispPriority, chara, Category.LEADER_SKILL, (int)ability.type);
                isLuckAbilities = false;
            }

            if(isAbilities && isLuckAbilities) {
                string ability = appMessageParam.GetString(
                    appMessageParam.Category.ABILITY,
                    appAbility.Type.NONE.ToString(),
                    "base",
                    "name"
                );
                AddDataCategory(ref list, ability, (int)appAbility.Type.NONE, chara, Category.LEADER_SKILL);
            }
        }


        return list.ToArray();
    }

    /// <summary>
    /// Groups units by rarity, named with a star and the number and keyed by the rarity.
    /// </summary>
    private DataCategory[] GetRarityDataCategoty(appNetworkElement.DataChara[] charas)
    {
        if(charas == null || charas.Length <= 0)
        {
            return null;
        }

        List<DataCategory> list = new List<DataCategory>();

        for(int i=0 ; i<charas.Length ; ++i)
        {
            appNetworkElement.DataChara chara = charas[i];
            if(!appNetworkUtil.IsValidServerId(chara.id) && chara.id != INVALID_ID)
            {
                continue;
            }

            appCharaParam.Data charaParam = chara.param != null ? chara.param.root as appCharaParam.Data : null;
            if(charaParam == null) {
                continue;
            }

            int rarity = charaParam.GetRarity();
            string name = "★" + rarity.ToString();

            AddDataCategory(ref list, name, rarity, chara, Category.RARITY);
        }

        return list.ToArray();
    }

    private DataCategory[] GetSpeciesDataCategory(appNetworkElement.DataChara[] charas)
    {
        if(charas == null || charas.Length <= 0)
        {
            return null;
        }

        List<DataCategory> list = new List<DataCategory>();
        for(int i=0 ; i<charas.Length ; ++i)
        {
            appNetworkElement.DataChara chara = charas[i];
            if(!appNetworkUtil.IsValidServerId(chara.id) && chara.id != INVALID_ID)
            {
                continue;
            }

            appCharaParam.Data charaParam = chara.param != null ? chara.param.root as appCharaParam.Data : null;
            if(charaParam == null) {
                continue;
            }

            appCommonParam.SpeciesType species = charaParam.GetSpeciesType();
            string name = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Species", species.ToString());
            AddDataCategory(ref list, name, (int)species, chara, Category.SPECIES);
        }
        return list.ToArray();
    }

    private void AddDataCategory(ref List<DataCategory> list, string name, int key, appNetworkElement.DataChara chara, Category category)
    {
        AddDataCategory(ref list, name, key, 0, chara, category, 0);
    }
    private void AddDataCategory(ref List<DataCategory> list, string name, int key, long dispPriority, appNetworkElement.DataChara chara, Category category)
    {
        AddDataCategory(ref list, name, key, dispPriority, chara, category, 0);
    }

    private void AddDataCategory(ref List<DataCategory> list, string name, int key, appNetworkElement.DataChara chara, Category category, int intValue)
    {
        AddDataCategory(ref list, name, key, 0, chara, category, intValue);
    }
    /// <summary>
    /// Groups by the hash of the name, so units with the same category name share one DataCategory;
    /// the first unit fixes its key, priority and intValue.
    /// </summary>
    private void AddDataCategory(ref List<DataCategory> list, string name, int key, long dispPriority, appNetworkElement.DataChara chara, Category category, int intValue)
    {
        if(list == null)
        {
            return;
        }

        int nameHash = name.GetHashCode();
        DataCategory category2 = list.Find(o => (o.nameHash == nameHash));
        if(category2 != null)
        {
            category2.charaDatas.Add(chara);
        }
        else
        {
            category2 = new DataCategory();
            category2.name = name;
            category2.nameHash = nameHash;
            category2.categoryId = category;
            category2.categoryValue = key;
            category2.dispPriority = dispPriority;
            category2.intValue = intValue;
            category2.charaDatas.Add(chara);
            list.Add(category2);
        }
    }

    /// <summary>
    /// Adds a live icon to its category's group, creating the group in category order, and keeps
    /// the group sorted by key so binary searches work.
    /// </summary>
    private void AddActiveIconWithSort(Icon icon)
    {
        if(icon == null)
        {
            return;
        }

        if(m_ActiveIcons == null)
        {
            return;
        }

        IconCategory category = m_ActiveIcons.Find(o => (o.category == icon.category));
        if(category == null)
        {
            category = new IconCategory();

            if(category != null) {
                category.category = icon.category;
                m_ActiveIcons.Add(category);
                m_ActiveIcons.Sort((IconCategory a, IconCategory b) => { return a.category.CompareTo(b.category); });
            }
        }

        if(category == null) {
            return;
        }

        System.Comparison<Icon> comp = (Icon a, Icon b) => 
        {
            long idA = a.dataId == INVALID_ID ? a.paramId : a.dataId;
            long idB = b.dataId == INVALID_ID ? b.paramId : b.dataId;
            return idA.CompareTo(idB);
        };

        category.Add(icon, comp);
    }
    /// <summary>
    /// Removes the icon from the group of its current category; if Icon.category was already reset,
    /// no group matches and nothing is removed.
    /// </summary>
    private void RemoveActiveIcon(Icon icon)
    {
        if(icon == null)
        {
            return;
        }

        if(m_ActiveIcons == null)
        {
            return;
        }

        IconCategory category = m_ActiveIcons.Find(o => (o.category == icon.category));
        if(category == null)
        {
            return;
        }

        category.Remove(icon);
    }
    private Icon[] GetAllActiveIcons()
    {
        if(m_ActiveIcons == null) {
            return null;
        }

        List<Icon> list = new List<Icon>();

        for(int i = 0; i < m_ActiveIcons.Count; ++i) {
            IconCategory category = m_ActiveIcons[i];
            if(category == null) {
                continue;
            }

            list.AddRange(category.icons);
        }
        return list.ToArray();
    }
    /// <summary>
    /// Finds the live icons of one unit id across all groups, at most one per group, since ability
    /// and leader skill sorts can show a unit in several categories.
    /// </summary>
    private Icon[] GetIconsInActive(long id)
    {
        if(m_ActiveIcons == null || m_ActiveIcons.Count <= 0)
        {
            return null;
        }
        List<Icon> icons = new List<Icon>();

        for(int i=0 ; i<m_ActiveIcons.Count ; ++i)
        {
            List<Icon> iconList = m_ActiveIcons[i].icons;
            if(iconList == null)
            {
                continue;
            }

            Icon icon = GetIconBinarySearch(iconList, id, 0, iconList.Count);
            if(icon != null)
            {
                icons.Add(icon);
            }
        }

        return icons.ToArray();
    }
    private Icon GetIconInActive(appNetworkElement.DataChara chara, int category)
    {
        if(m_ActiveIcons == null || m_ActiveIcons.Count <= 0) {
            return null;
        }

        IconCategory iconCategory = m_ActiveIcons.Find(o => (o.category == category));
        if(iconCategory == null) {
            return null;
        }

        long dataId = chara.id == INVALID_ID ? chara.char_id : chara.id;

        return GetIconBinarySearch(iconCategory.icons, dataId, 0, iconCategory.icons.Count);
    }
    /// <summary>
    /// Only live icons are searched, so a tap on a pooled icon finds nothing and the handlers
    /// return early.
    /// </summary>
    private Icon GetIconFromIconId(int iconId)
    {
        Icon[] icons = GetAllActiveIcons();
        if(icons == null || icons.Length <= 0)
        {
            return null;
        }

        return System.Array.Find(icons, o => (o.iconId == iconId));
    }
    /// <summary>
    /// Recursive binary search on the icon key over inclusive bounds; callers pass Count as the
    /// upper bound, which the range check allows for. Keys 3, 8, 15 with key 15: middle 8 is lower,
    /// then middle 15 matches.
    /// </summary>
    private Icon GetIconBinarySearch(List<Icon> list, long key, int minIdx, int maxIdx)
    {
        if(minIdx > maxIdx)
        {
            return null;
        }

        int pIdx = (minIdx + ((maxIdx - minIdx) / 2));
        if(pIdx < 0 || pIdx >= list.Count)
        {
            return null;
        }

        Icon parent = list[pIdx];
        if(parent == null)
        {
            return null;
        }

        long pKey = (parent.dataId == INVALID_ID) ? parent.paramId : parent.dataId;
        if(pKey > key)
        {
            return GetIconBinarySearch(list, key, minIdx, pIdx - 1);
        }
        else if(pKey < key)
        {
            return GetIconBinarySearch(list, key, pIdx + 1, maxIdx);
        }
        else
        {
            return parent;
        }
    }
    //ソート済みとする
    private appNetworkElement.DataChara GetCharaDataBinarySearch(List<appNetworkElement.DataChara> list, long key, int minIdx, int maxIdx)
    {
        if(minIdx > maxIdx)
        {
            return default(appNetworkElement.DataChara);
        }

        int pIdx = (minIdx + ((maxIdx - minIdx) / 2));
        if(pIdx < 0 || pIdx >= list.Count)
        {
            return default(appNetworkElement.DataChara);
        }

        appNetworkElement.DataChara parent = list[pIdx];
        if(!appNetworkUtil.IsValidServerId(parent.id))
        {
            return default(appNetworkElement.DataChara);
        }
        long pKey = parent.id;
        if(pKey > key)
        {
            return GetCharaDataBinarySearch(list, key, minIdx, pIdx - 1);
        }
        else if(pKey < key)
        {
            return GetCharaDataBinarySearch(list, key, pIdx + 1, maxIdx);
        }
        else
        {
            return parent;
        }
    }

    /// <summary>
    /// The collection lists dummy characters built from every collection entry or only from
    /// registered ones; deck building and plain lists use every saved unit, and other screens leave
    /// out entries marked nodata.
    /// </summary>
    private appNetworkElement.DataChara[] GetCharaDatas(WindowType type, bool isCollectionFromParam)
    {
        appNetworkElement.DataChara[] ret = null;
        if(m_Type == WindowType.COLLECTION) {
            List<appNetworkElement.DataChara> ret_list = new List<appNetworkElement.DataChara>();

            if(isCollectionFromParam) {
                appCollectionParam.Data[] collectList = appCollectionParam.GetDatas();
                if(collectList == null || collectList.Length <= 0) {
                    return null;
                }

                
                for(int i = 0; i < collectList.Length; i++) {
                    appCollectionParam.Data collect = collectList[i];
                    if(collect == null) {
                        continue;
                    }

                    appCharaParam.Data param = collect.GetCharaData();
                    if(param == null) {
                        continue;
                    }

                    ret_list.Add(CreateDataChara(param));
                }
            }
            else {
                Dictionary<long, appNetworkElement.DataCharaCollection> collectDic = appPlayerPrefs.collectionDataDict;
                if(collectDic == null) {
                    return null;
                }

                // Dictionaryは順序性は保証されていないので、Listを作っておいて後でソートする。
                foreach(KeyValuePair<long, appNetworkElement.DataCharaCollection> pair in collectDic) {

                    appNetworkElement.DataCharaCollection element = pair.Value;
                    if(!appNetworkUtil.IsValidServerId(element.char_id)) {
                        continue;
                    }

                    appCollectionParam.Data collectParam = appCollectionParam.GetData(element.char_id);
                    if(collectParam == null) {
                        continue;
                    }

                    appCharaParam.Data charaParam = appCharaParam.GetData(element.char_id);
                    if(charaParam == null) {
                        continue;
                    }
                    
                    ret_list.Add(CreateDataChara(charaParam));
                }
            }

            return ret_list.ToArray();
        }

        ret = appPlayerPrefs.charaDatas;

        switch(m_Type)
        {
        case WindowType.ORGANIZE:
        case WindowType.LIST:
            return ret;

        default:
            return ret = System.Array.FindAll(ret, o => !o.nodata);
        }
    }

    /// <summary>
    /// Builds a dummy at maximum level with maximum extra stats and luck 1, keyed by INVALID_ID.
    /// </summary>
    private appNetworkElement.DataChara CreateDataChara(appCharaParam.Data paramData)
    {
        appNetworkElement.DataChara ret;

        ret = new appNetworkElement.DataChara();
        
        if(paramData == null) {
            return ret;
        }

        ret.id = INVALID_ID;
        ret.char_id = (int)paramData.GetIdToInt();
        ret.level = paramData.GetLvMax();
        ret.param = paramData.GetParam((int)ret.level);

        ret.extend_hp = Mathf.FloorToInt(paramData.GetExtLifeMax());
        ret.extend_attack = Mathf.FloorToInt(paramData.GetExtAtkMax());
        ret.extend_speed = Mathf.FloorToInt(paramData.GetExtSpdMax());

        ret.luck = 1;
        ret.bonus_luck = 0;
        ret.extend_luck = 0;

        long number = 0;

        appCollectionParam.Data collect = appCollectionParam.GetData((int)ret.char_id);
        if(collect != null) {
            number = collect.GetNo() * 100000;
        }

        // Collection number 12 and char_id 100345 give 1200000 + 345 = 1200345, so chara_num sorts
        // by collection number first.
        ret.chara_num = number + ret.char_id % 100000;

        return ret;
    }

    /// <summary>
    /// Category sorts group by their key; every other sort puts all units into one unnamed
    /// category.
    /// </summary>
    private DataCategory[] GetCategoryDatas(appNetworkElement.DataChara[] charas, SORT sortType)
    {
        switch(sortType)
        {
        case SORT.RARITY:       return GetRarityDataCategoty(charas);
        case SORT.SPECIES:      return GetSpeciesDataCategory(charas);
        case SORT.ABILITY:      return GetAbilityDataCategory(charas);
        case SORT.LEADER_SKILL: return GetLeaderSkillDataCategory(charas);
        default:                return ConvertCategoryFromArray(charas);
        }
    }
    private DataCategory[] ConvertCategoryFromArray(appNetworkElement.DataChara[] charas)
    {
        if(charas == null || charas.Length <= 0) {
            return null;
        }

        DataCategory datas = new DataCategory();
        if(datas == null) {
            return null;
        }

        List<appNetworkElement.DataChara> list = new List<appNetworkElement.DataChara>();
        if(list != null) {
            list.Clear();
            list.AddRange(charas);
            datas.charaDatas = list;
        }

        datas.name = string.Empty;
        datas.nameHash = 0;
        datas.categoryId = Category.NONE;
        datas.categoryValue = 0;

        return new DataCategory[] { datas };
    }

    /// <summary>
    /// Flattens categories into unique units, so a unit shown under several abilities is counted
    /// once.
    /// </summary>
    private appNetworkElement.DataChara[] GetCharas(DataCategory[] categories)
    {
        if(categories == null || categories.Length <= 0) {
            return null;
        }
        List<appNetworkElement.DataChara> list = new List<appNetworkElement.DataChara>();

        list.Clear();
        for(int i = 0; i < categories.Length; ++i) {
            List<appNetworkElement.DataChara> chara = categories[i].charaDatas;
            if(chara == null || chara.Count <= 0) {
                continue;
            }
            for(int j = 0; j < chara.Count; ++j) {
                appNetworkElement.DataChara element = chara[j];
                if(!list.Contains(element)) {
                    list.Add(element);
                }
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// The collection uses every collection entry only while sorted by number with no filter
    /// narrowing; otherwise only registered entries are listed.
    /// </summary>
    private bool IsCollectionFromParam()
    {
        if(m_Type != WindowType.COLLECTION) {
            return false;
        }
        
        // ソート・フィルター処理をしていない場合は、パラメータから取得する。
        if(m_SortType != SORT.NUMBER) {
            return false;
        }
        if(IsAttributeFilterEnable() || IsWeaponFilterEnable() || IsJobFilterEnable()) {
            return false;
        }

        return true;
    }

    private bool IsAttributeFilterEnable()
    {
        if(m_AttributeFilter == null) {
            return false;
        }

        // Counts as narrowing when fewer than 5 attributes are allowed.
        return (m_AttributeFilter.Count < 5);
    }
    private bool IsWeaponFilterEnable()
    {
        if(m_WeaponFilter == null) {
            return false;
        }

        appCommonParam.WeaponType[] types = new appCommonParam.WeaponType[]{
            appCommonParam.WeaponType.SWORD, 
            appCommonParam.WeaponType.SPEAR, 
            appCommonParam.WeaponType.MAGIC, 
            appCommonParam.WeaponType.BOW, 
        };

        // Counts as narrowing when fewer weapons are allowed than the four listed in the array.
        return (m_WeaponFilter.Count < types.Length);
    }
    private bool IsJobFilterEnable()
    {
        if(m_JobFilter == null) {
            return false;
        }

        if(m_EnableJobs == null || m_EnableJobs.Count <= 0) {
            return false;
        }

        return (m_JobFilter.Count < m_EnableJobs.Count);
    }

    /// <summary>
    /// max is the number of listed entries and now the number whose saved collection state is
    /// OWNER.
    /// </summary>
    private bool GetEnableStatusCountForCollection(appNetworkElement.DataChara[] charas, out int now, out int max)
    {
        now = 0;
        max = 0;

        if(charas == null || charas.Length <= 0) {
            return false;
        }

        max = charas.Length;
        // Get Register count

        Dictionary<long, appNetworkElement.DataCharaCollection> dict = appPlayerPrefs.collectionDataDict;
        if(dict == null) {
            return false;
        }

        for(int i = 0; i < charas.Length; ++i) {
            long id = charas[i].char_id;
            if(!dict.ContainsKey(id)) {
                continue;
            }
            if(dict[id].state == appNetworkElement.DataCharaCollection.Status.OWNER) {
                ++now;
            }
        }

        return true;
    }

    private bool IsDispCategoryTab(SORT type)
    {
        switch(type) {
        case SORT.RARITY:
        case SORT.SPECIES:
        case SORT.ABILITY:
        case SORT.LEADER_SKILL:
            return true;
        }
        return false;
    }
    /// <summary>
    /// Records that an icon for this id is live in this category; the record's group is created on
    /// first use.
    /// </summary>
    private bool AddVisibled(long id, int category)
    {
        appHomeUnitListView.IconVisible iv = m_VisibleUnitList.Find((appHomeUnitListView.IconVisible o) => { return o.category == category; });

        if(iv == null) {
            // 新規追加
            iv = new IconVisible();
            if(iv == null) {
                return false;
            }
            iv.category = category;
            iv.idList.Add(id);
            m_VisibleUnitList.Add(iv);
            return true;
        }

        iv.idList.Add(id);
        return true;        // 追加済み
    }
    private bool RemoveVisibled(long id, int category)
    {
        appHomeUnitListView.IconVisible iv = m_VisibleUnitList.Find((appHomeUnitListView.IconVisible o) => { return o.category == category; });

        if(iv == null) {
            return false;
        }

        iv.idList.Remove(id);
        return true;        // 削除済み
    }

    private bool IsVisibledIcon(long id, int category)
    {
        for(int i = 0; i < m_VisibleUnitList.Count; ++i) {
            if(m_VisibleUnitList[i].category == category) {

                return (m_VisibleUnitList[i].idList.FindIndex((long o) => { return (o == id); }) >= 0);
            }
        }

        return false;
    }

    /// <summary>
    /// Loads all three filter pages' check boxes from the current lists.
    /// </summary>
    private void RefreshFilters()
    {
        RefreshAttributeFilter();
        RefreshWeaponFilter();
        RefreshJobFilters();
    }

    /// <summary>
    /// Sets each attribute box from m_AttributeFilter and unchecks ALL when any attribute other
    /// than index 0 is left out.
    /// </summary>
    private void RefreshAttributeFilter()
    {
        bool AND = true;

        UIAttributeFilter window = m_UI.Filter.Attribute;
        if(window == null) {
            return;
        }
        for(int i = 0; i < (int)appCommonParam.AttrType.NUM; ++i) {
            // cloneで済んでるはず
            bool flag = false;
            foreach(appCommonParam.AttrType type in m_AttributeFilter) {
                if(i == (int)type) {
                    flag = true;
                    break;
                }
            }
            window.Check(i, flag);

            if(!flag && i != 0) //属性が全て選択してあるなら何も表示されないので、全属性のデフォルトは除外
            {
                AND = false;
            }
        }

        if(!AND)
        {
            FilterItem all = window.All;
            if(all != null) {
                if(AND) {
                    all.Check();
                }
                else {
                    all.UnCheck();
                }
            }
        }
    }
    
    /// <summary>
    /// As with attributes, but indices 0, 2, 4 and 7 never cause ALL to be unchecked.
    /// </summary>
    private void RefreshWeaponFilter()
    {
        bool AND = true;

        UIWeaponFilter window = m_UI.Filter.Weapon;
        for(int i = 0; i < (int)appCommonParam.WeaponType.NUM; ++i) {
            // cloneで済んでるはず
            bool flag = false;
            foreach(appCommonParam.WeaponType type in m_WeaponFilter) {
                if(i == (int)type) {
                    flag = true;
                    break;
                }
            }
            window.Check(i, flag);

            bool afk = true;
            afk &= flag == false;       // チェックされていない
            afk &= i != 0;              // SWORD 剣
            afk &= i != 2;              // MAGIC 杖
            afk &= i != 4;              // TRAP  罠
            afk &= i != 7;              // HEAL  回復
            if(afk) {
                AND = false;
            }
        }

        if(!AND)
        {
            FilterItem all = window.All;
            if(AND) {
                all.Check();
            }
            else {
                all.UnCheck();
            }
        }
    }

    private void RefreshJobFilters()
    {
        UIJobFilter window = m_UI.Filter.Job;
        for(int i = 0; i < (int)appCommonParam.JobType.NUM; ++i) {
            // cloneで済んでるはず
            bool flag = false;
            foreach(appCommonParam.JobType type in m_JobFilter) {
                if(i == (int)type) {
                    flag = true;
                    break;
                }
            }
            window.Check(i, flag);
        }
    }

    //==============================================.
    public enum Category {
        NONE = 0,
        ATTRIBUTE,
        RARITY,
        SPECIES,
        ABILITY,
        LEADER_SKILL,
        MAX,
    }

    /// <summary>
    /// Bit flags combined in m_Filter; each condition has its own bit so any subset can be active.
    /// </summary>
    public enum FILTER {
        NONE = 0,
        ABLE_EVOLVE = 0x0001,
        RARITY      = 0x0002,
        ATTRIBUTE   = 0x0004,
        WEAPON      = 0x0008,
        JOB         = 0x0010,
        MAX         = 0xffff,
    }

    /// <summary>
    /// The order matters: sort buttons are found by these names and pass their index as "type".
    /// </summary>
    public enum SORT {
        ATTRIBUTE = 0,
        HP,
        ATTACK,
        SPEED,
        LUCK,
        TAKE,
        LEVEL,
        NUMBER,
        RARITY,
        SPECIES,
        ABILITY,
        LEADER_SKILL,
        MAX,
    }

    /// <summary>
    /// Also indexes WINDOW_KEYS, so values and that array must stay in step.
    /// </summary>
    public enum WindowType
    {
        ORGANIZE = 0,
        COMPOSITE,
        SELECT_EVOLVE,
        SELECT_MATERIAL,
        SALE,
        FRIEND_RENTAL,
        LIST,
        COLLECTION,
        MAX
    }
    //==============================================.
    private enum TouchEvent {
        RETURN = 0,

        SELECT_ORGANIZE,        // 編成側の選択
        SELECT_COMPOSITE,       // 合成側の選択
        SELECT_EVOLVE,          // 進化側の選択
        SELECT_MATERIAL,
        RESET_MATERIAL,
        DECISION_MATERIAL,
        SELECT_SALE,
        RESET_SALE,
        DECISION_SALE,
        SELECT_RENTAL,
        DECISION_RENTAL,

        SHOW_STATUS,        // 以下共通のイベント
        SORT_OPEN,
        SORT_SELECT,
        SORT_CLOSE,
        FILTER_OPEN,
        FILTER_ATTRIBUTE_ALL,
        FILTER_ATTRIBUTE,
        FILTER_WEAPON_ALL,
        FILTER_WEAPON,
        FILTER_JOB_ALL,
        FILTER_JOB_ALL_CLAER,
        FILTER_JOB,
        FILTER_DECISION,
        FILTER_CLOSE,

        MAX,
    }

    /// <summary>
    /// The deck being edited and the slot and unit chosen in it.
    /// </summary>
    private struct Deck {
        public long                          selected;
        public int                           selectedIndex;
        public appPlayerPrefs.UserDeckParam  deckParam;
        public int                           deckIndex;
        public bool                          isRecord;
        public string questId;
    }

    /// <summary>
    /// One pooled icon; iconId ties it to its button, and category records which group it is live
    /// in.
    /// </summary>
    private class Icon {
        public appUICharaDataIcon dataIcon;
        public int                category;
        public int                iconId = -1;

        /// <summary>
        /// Falls back to 0 without a dataIcon, a value no stored id matches.
        /// </summary>
        public long dataId
        {
            get
            {
                return (dataIcon != null) ? dataIcon.dataId : 0;
            }
        }
        public int paramId
        {
            get
            {
                return (dataIcon != null) ? dataIcon.paramId : 0;
            }
        }
        public bool isIconSetuped
        {
            get
            {
                return (dataIcon != null) ? dataIcon.isIconSetuped : true;
            }
        }
        /// <summary>
        /// Points the icon at a real unit or a dummy, changing it only when the id differs, then
        /// applies the display type and group.
        /// </summary>
        public void Setup(appNetworkElement.DataChara chara, int categoryValue, appUICharaDataIcon.DispType type)
        {
            if(dataIcon == null)
            {
                return;
            }

            if(chara.id != INVALID_ID)
            {
                if(dataIcon.dataId != chara.id)
                {
                    dataIcon.SetCharaDataId(chara.id);
                }
            }
            else
            {
                if(dataIcon.paramId != (int)chara.char_id)
                {
                    dataIcon.SetCharaDataId(INVALID_ID);
                    dataIcon.SetCharaDataDummy(chara, true);
                }
            }

            dataIcon.ChangeDispType(type);
            this.category = categoryValue;
        }
        public void SetStatus(appNetworkElement.DataCharaCollection.Status status)
        {
            appUICharaIcon chara = dataIcon != null ? dataIcon.charaIcon : null;
            if(chara == null) {
                return;
            }

            switch(status) {
            case appNetworkElement.DataCharaCollection.Status.NONE:     // 統合型ではないので、基本的にここは呼ばれない。
                chara.SetEmpty();
                break;
            case appNetworkElement.DataCharaCollection.Status.HELPER:   // HELPERキャラの表示に。
                chara.SetColor(Color.gray);
                break;
            case appNetworkElement.DataCharaCollection.Status.OWNER:    // OWNERキャラの表示に
                chara.SetColor(Color.white);
                break;
            }
        }
        public void SetPos(Vector3 pos)
        {
            GameObject obj = dataIcon != null ? dataIcon.rootObject : null;
            if(obj != null)
            {
                obj.transform.localPosition = pos;
            }
        }
        public bool SetActive(bool isActive)
        {
            if(dataIcon == null) {
                return false;
            }

            dataIcon.SetActive(isActive);
            return true;
        }
        public bool Connect(GameObject parent)
        {
            if(parent == null || dataIcon == null)
            {
                return false;
            }

            Transform parentTran = parent.transform;
            Transform localTran = dataIcon.rootObject != null ? dataIcon.rootObject.transform : null;

            if(parentTran == null || localTran == null)
            {
                return false;
            }

            localTran.parent = parentTran;
            localTran.localPosition = Vector3.zero;
            localTran.localScale = Vector3.one;
            localTran.localRotation = Quaternion.identity;
            return true;
        }

        /// <summary>
        /// Clears marks, the selection number and tint, empties the icon and zeroes category before
        /// it goes back to the pool.
        /// </summary>
        public void Reset()
        {
            if(dataIcon != null) {
                dataIcon.SetUsingDisp(false);
                dataIcon.SetLockDisp(false);
                dataIcon.SetSelectDisp(false);

                appUICharaIcon charaIcon = dataIcon.charaIcon;
                if(charaIcon != null) {
                    charaIcon.Index.Disactivate();
                    charaIcon.FreeColor(Color.white);
                }

                dataIcon.SetEmpty();
            }

            this.category = 0;
        }
    }

    /// <summary>
    /// One group of units with its display name, sort key and the tab while visible.
    /// </summary>
    private class DataCategory {
        public int                nameHash;
        public Category           categoryId;
        public string             name        = string.Empty;
        /// <summary>
        /// Sort key and Icon.category for its icons; -1 until AddDataCategory sets it.
        /// </summary>
        public int                categoryValue = -1;

        public UICategoryTab      categoryTab;
        public int                intValue;
        public long               dispPriority;

        public List<appNetworkElement.DataChara> charaDatas = new List<appNetworkElement.DataChara>();
    }

    /// <summary>
    /// Live icons of one category, kept free of duplicates and sorted by the comparison given on
    /// add.
    /// </summary>
    private class IconCategory {
        public int          category = -1;
        public List<Icon>   icons    = new List<Icon>();

        public void Update() {
            for(int i = 0; icons != null && i < icons.Count; ++i) {
                appUICharaDataIcon dispIcon = icons[i].dataIcon;
                if(dispIcon != null) {
                    dispIcon.Update();
                }
            }
        }

        public bool Add(Icon icon, System.Comparison<Icon> comp)
        {
            if(icons == null) {
                return false;
            }

            if(icons.Contains(icon)) {
                return false;
            }

            icons.Add(icon);

            if(comp != null)
            {
                icons.Sort(comp);
            }

            return true;
        }

        public bool Remove(Icon icon)
        {
            if(icons == null) {
                return false;
            }

            if(!icons.Contains(icon)) {
                return false;
            }

            icons.Remove(icon);
            return true;
        }

        public void Sort(System.Comparison<Icon> comparison)
        {
            if(icons != null) {
                icons.Sort(comparison);
            }
        }

        public void Release() {
            for(int i = 0; icons != null && i < icons.Count; ++i) {
                appUICharaDataIcon dataIcon = icons[i] != null ? icons[i].dataIcon : null;
                if(dataIcon != null) {
                    dataIcon.Release();
                }
            }

            icons.Clear();
        }

        /// <summary>
        /// Returns true when any icon with a dataIcon is not yet set up.
        /// </summary>
        public bool IsIconsSetuped()
        {
            System.Predicate<Icon> findFunc = delegate(Icon o) {
                if(o.dataIcon == null)
                {
                    return false;
                }

                return !o.dataIcon.isIconSetuped;
            };

            return icons.Find(findFunc) != null;
        }
    }

    private class IconVisible {
        public int          category;
        public List<long>   idList = new List<long>();
    }

    /// <summary>
    /// Settings kept in the static m_RegistDatas from one list view to the next.
    /// </summary>
    private class RegistData {
        public appHomeUnitListView.SORT         sortType;
        public appUICharaDataIcon.DispType      iconType;
        public appCommonParam.AttrType[]  attributeFilter;
        public appCommonParam.WeaponType[] weaponFilter;
        public appCommonParam.JobType[] jobFilter;
        public bool isFirstAwake = true;
        /// <summary>
        /// Defaults to ATTRIBUTE, WEAPON and JOB bits, 0x1C, so those filters are on from the
        /// start.
        /// </summary>
        public int filter = (int)(appHomeUnitListView.FILTER.ATTRIBUTE | appHomeUnitListView.FILTER.WEAPON | appHomeUnitListView.FILTER.JOB);
        public bool isRegistJobFilterAll = true;

        public Vector3 scrollPos = Vector3.zero;
        public Vector2 panelOffset = Vector2.zero;
    }

    private class UICategoryTab {
        public GameObject root; // CategoryTab
        public UILabel label;

        /// <summary>
        /// Reparents the tab and resets its local transform, so a later SetPos sets the final
        /// place.
        /// </summary>
        public void Connect(GameObject parent) {
            Transform trans = root != null ? root.transform : null;
            Transform targetTrans = parent != null ? parent.transform : null;
            if(trans != null && targetTrans != null) {
                trans.parent = targetTrans;
                trans.localPosition = Vector3.zero;
                trans.localScale = Vector3.one;
                trans.localRotation = Quaternion.identity;
            }
        }

        public void SetPos(Vector3 pos) {
            if(root != null) {
                root.transform.localPosition = pos;
            }
        }
    }

    /// <summary>
    /// Finds the title, sort label, scroll view and each panel under the root by object name.
    /// </summary>
    private class UIUnitList {
        private const int DUMMY_WIDGET_HEIGHT_MIN = 450;
        private const int ICON_DUMMY_WIDGET_HEIGHT = 256;

        private UILabel m_Title;
        private appUICommonClass.Possess m_Possess;
        private UICompositeSelectWindow m_CompositeSelect;
        private UISaleWindow m_Sale;
        private UIFriendUnitWindow m_FriendRental;
        private UISortWindow m_Sort;
        private UIFilterWindow m_Filter;
        private UIScrollView m_Scroll;
        private UILabel           m_SortType;

        public UIUnitList(GameObject root, WindowType type) {
            m_Title             = GameObjectUtil.FindChildComponentAll<UILabel>(root, "TitleLabel");
            m_Possess           = new appUICommonClass.Possess(root);

            m_CompositeSelect   = new UICompositeSelectWindow(GameObjectUtil.FindChildAll(root, "UnitComposeSelect"));
            m_Sale              = new UISaleWindow(GameObjectUtil.FindChildAll(root, "UnitSaleSelect"));

            m_FriendRental      = new UIFriendUnitWindow(GameObjectUtil.FindChildAll(root, "UnitFriendRental"));

            m_Sort              = new UISortWindow(GameObjectUtil.FindChildAll(root, "SortWindow"), type);
            m_Filter            = new UIFilterWindow(GameObjectUtil.FindChildAll(root, "FilterWindow"));
            m_Scroll            = GameObjectUtil.FindChildComponentAll<UIScrollView>(root, "Scroll View");

            GameObject sortType = GameObjectUtil.FindChildAll(root, "SortType");
            if(sortType != null)
            {
                m_SortType = GameObjectUtil.FindChildComponentAll<UILabel>(sortType, "Label");
            }
        }

        public appUICommonClass.Possess Possess
        {
            get { return m_Possess; }
        }
        public UICompositeSelectWindow CompositeSelect
        {
            get { return m_CompositeSelect; }
        }
        public UISaleWindow Sale
        {
            get { return m_Sale; }
        }
        public UIFriendUnitWindow FriendRental
        {
            get
            {
                return m_FriendRental;
            }
        }
        public UISortWindow Sort
        {
            get { return m_Sort; }
        }
        public UIFilterWindow Filter
        {
            get { return m_Filter; }
        }
        public UIScrollView ScrollView
        {
            get { return m_Scroll; }
        }

        public void Update() {
            if(m_FriendRental != null) {
                m_FriendRental.Update();
            }
        }

        public void Release() {
            if(m_FriendRental != null) {
                m_FriendRental.Release();
                m_FriendRental = null;
            }
        }

        /// <summary>
        /// The collection title adds the sort name in brackets; line breaks are removed from every
        /// title.
        /// </summary>
        public void SetTitleLabel(appHomeUnitListView.WindowType window, appHomeUnitListView.SORT sort) {
            if(m_Title == null)
            {
                return;
            }

            appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(
                appMessageParam.Category.UI,
                "Unit",
                "List"
            );
            if(messageSet != null)
            {
                string titleName = string.Empty;

                switch(window)
                {
                case appHomeUnitListView.WindowType.ORGANIZE:           titleName = messageSet.GetString("title_organize");         break;
                case appHomeUnitListView.WindowType.COMPOSITE:          titleName = messageSet.GetString("title_composite");        break;
                case appHomeUnitListView.WindowType.SELECT_EVOLVE:      titleName = messageSet.GetString("title_evolve");           break;
                case appHomeUnitListView.WindowType.SELECT_MATERIAL:    titleName = messageSet.GetString("title_materialSelect");   break;
                case appHomeUnitListView.WindowType.SALE:               titleName = messageSet.GetString("title_sale");             break;
                case appHomeUnitListView.WindowType.FRIEND_RENTAL:      titleName = messageSet.GetString("title_friendRental");     break;
                case appHomeUnitListView.WindowType.LIST:               titleName = messageSet.GetString("title_list");             break;
                case appHomeUnitListView.WindowType.COLLECTION:
                    {
                        titleName = messageSet.GetString("title_collection");
                        string sortStr = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Sort", sort.ToString());
                        titleName += "(" + sortStr + ")";
                    }
                    break;
                }

                titleName = titleName.Replace("\n", string.Empty);
                m_Title.text = titleName;
            }
        }

        public void ScrollPositionReset()
        {
            if(m_Scroll != null)
            {
                m_Scroll.ResetPosition();
            }
        }
        /// <summary>
        /// Calls Press(true) on the scroll view so its scroll bars are recalculated.
        /// </summary>
        public void UpdateScrollBar()
        {
            if(m_Scroll != null)
            {
                m_Scroll.Press(true);
            }
        }

        /// <summary>
        /// Restores both the scroll view position and the panel clip offset; both must match for
        /// the view to show the saved place.
        /// </summary>
        public bool SetScrollPos(Vector3 pos, Vector2 offset) {
            if(m_Scroll == null) {
                return false;
            }

            m_Scroll.transform.localPosition = pos;
            m_Scroll.panel.clipOffset = offset;
            return true;
        }

        public bool GetScrollPos(ref Vector3 pos, ref Vector2 offset) {
            if(m_Scroll == null) {
                return false;
            }

            pos = m_Scroll.transform.localPosition;
            offset = m_Scroll.panel.clipOffset;
            return true;
        }

        public void SetSortType(appHomeUnitListView.SORT type)
        {
            if(m_SortType != null) {
                m_SortType.text = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Sort", type.ToString());
            }
        }
    }

    private class UIIconList
    {
        private GameObject m_Root;
        private List<appUICharaDataIcon> m_List = new List<appUICharaDataIcon>();

        public UIIconList(GameObject root)
        {
            m_Root = root;
        }

        public GameObject Root
        {
            get
            {
                return m_Root;
            }
        }

        public List<appUICharaDataIcon> Icons
        {
            get
            {
                return m_List;
            }
        }

        public void Update()
        {
            if(m_List != null && m_List.Count > 0)
            {
                m_List.ForEach(delegate(appUICharaDataIcon o) { o.Update(); });
            }
        }

        /// <summary>
        /// True when every icon is set up; an empty or null list counts as set up.
        /// </summary>
        public bool IsIconSetuped()
        {
            if(m_List != null && m_List.Count > 0)
            {
                for(int i=0 ; i<m_List.Count ; ++i)
                {
                    if(m_List[i] != null && !m_List[i].isIconSetuped)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void Release()
        {
            if(m_List != null && m_List.Count > 0)
            {
                m_List.ForEach(delegate(appUICharaDataIcon o) { o.Release(); });
                m_List.Clear();
            }
        }
        public void SetActive(bool isActive)
        {
            if(m_Root != null)
            {
                m_Root.SetActive(isActive);
            }
        }

        public void SetIconList(List<appUICharaDataIcon> list)
        {
            m_List = list;
        }
    }

    /// <summary>
    /// Shows the strengthening preview: experience, level or max marks, cost and luck.
    /// </summary>
    private class UICompositeSelectWindow
    {
        private const int TWEEN_LEVEL_MAX = 3;

        private appUICommonClass.CommonLabel m_Empirical;
        private appUICommonClass.CommonLabel m_Level;
        private GameObject        m_LvMax;
        private GameObject        m_LvMaxWithTas;
        private appUICommonClass.CommonLabel m_Cost;
        private appUILuckIcon     m_LuckIcon;
        private UIButton          m_BtnReset;

        public UICompositeSelectWindow(GameObject root) {
            if(root != null) {
                GameObject parent;
                parent = GameObjectUtil.FindChildAll(root, "EXPTotalNumberLabel");
                if(parent != null) {
                    m_Empirical = new appUICommonClass.CommonLabel();
                    m_Empirical.Initialize(parent);
                }

                parent = GameObjectUtil.FindChildAll(root, "LevelNumberLabel");
                if(parent != null) {
                    m_Level = new appUICommonClass.CommonLabel();
                    m_Level.Initialize(parent);
                }

                m_LvMax = GameObjectUtil.FindChildAll(root, "Max");
                m_LvMaxWithTas = GameObjectUtil.FindChildAll(root, "MaxRainbow");

                parent = GameObjectUtil.FindChildAll(root, "CostTotalNumberLabel");
                if(parent != null) {
                    m_Cost = new appUICommonClass.CommonLabel();
                    m_Cost.Initialize(parent);
                }

                parent = GameObjectUtil.FindChildAll(root, "Luck");
                if(parent != null) {
                    m_LuckIcon = new appUILuckIcon(parent, true);
                    if(m_LuckIcon != null) {
                        m_LuckIcon.SetLuckObjects("LuckLabel", "LuckMax", "BonusLuck", "ExtLuck", "ExtLuckMax");
                    }
                }

                m_BtnReset = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_UnitComposeSelectReset");    

                // Starts every tween in group 3 below the root, inactive ones included, when the
                // panel is built.
                UITweener[] tweens = root.GetComponentsInChildren<UITweener>(true);
                for(int i = 0; tweens != null && i < tweens.Length; ++i) {
                    UITweener tween = tweens[i];
                    if(tween != null && tween.tweenGroup == TWEEN_LEVEL_MAX) {
                        tween.PlayForward();
                    }
                }
            }
        }

        public appUICommonClass.CommonLabel empirical {
            get { return m_Empirical; }
        }
        public appUICommonClass.CommonLabel level {
            get { return m_Level; }
        }
        public appUICommonClass.CommonLabel cost {
            get { return m_Cost; }
        }

        public void SetEmpirical(int value) {
            if(m_Empirical != null) {
                m_Empirical.SetValue(value);
            }
        }

        /// <summary>
        /// Without param data only the number is shown. At maximum level the "Max" mark replaces
        /// the number, becoming the rainbow mark when all three extra stats reach their limits
        /// (maximum divided by 1000, floored and above zero).
        /// </summary>
        public void SetLevel(int value, appCharaParam.Data data, int extHp, int extAtk, int extSpd) {
            // 表示状態を共通化。
            const bool isActive = true;

            if(data == null) {
                if(m_Level != null) {
                    m_Level.SetValue(value);
                    m_Level.Root.SetActive(isActive);
                }
                if(m_LvMax != null) {
                    m_LvMax.SetActive(false);
                }
                if(m_LvMaxWithTas != null) {
                    m_LvMaxWithTas.SetActive(false);
                }
                return;
            }

            // 表示タグの判定。
            bool isLvMax = value >= data.GetLvMax();
            bool isLvMaxRainbow = true;
            int parExtHp = Mathf.FloorToInt(data.GetExtLifeMax() * 0.001f);
            int parExtAtk = Mathf.FloorToInt(data.GetExtAtkMax() * 0.001f);
            int parExtSpd = Mathf.FloorToInt(data.GetExtSpdMax() * 0.001f);

            isLvMaxRainbow &= extHp >= parExtHp && parExtHp > 0;
            isLvMaxRainbow &= extAtk >= parExtAtk && parExtAtk > 0;
            isLvMaxRainbow &= extSpd >= parExtSpd && parExtSpd > 0;

            if(m_Level != null) {
                m_Level.SetValue(value);
                m_Level.Root.SetActive(!isLvMax);
            }
            if(m_LvMax != null) {
                m_LvMax.SetActive(isLvMax && !isLvMaxRainbow);
            }
            if(m_LvMaxWithTas != null) {
                m_LvMaxWithTas.SetActive(isLvMax && isLvMaxRainbow == isActive);
            }
        }

        public void SetCost(int value) {
            if(m_Cost != null) {
                m_Cost.SetValue(value, true);
            }
        }

        public void SetLuck(int luck, int bonus, int ext)
        {
            if(m_LuckIcon != null)
            {
                m_LuckIcon.SetLuckValue(luck, bonus, ext);
            }
        }
        /// <summary>
        /// Splits total luck into normal, bonus and extra parts. With a limit of 10 and bonus 5,
        /// total 18 gives 10, 5, 3 and total 7 gives 7, 0, 0.
        /// </summary>
        public void SetLuck(appCharaParam.Data data, int totalLuck)
        {
            if(data == null)
            {
                return;
            }

            appRarityParam.Rarity rarity = appRarityParam.GetRarityParam(data.GetRarity());
            if(rarity != null)
            {
                int luckMax = rarity.GetLuckMax();
                int luck = (totalLuck >= luckMax) ? luckMax : totalLuck;
                int bonus = (luck >= luckMax) ? rarity.GetBonusLuck() : 0;
                int extLuck = totalLuck - luck - bonus;

                SetLuck(luck, bonus, extLuck);
            }
        }

        public void SetButtonResetEnable(bool isEnable)
        {
            if(m_BtnReset != null)
            {
                m_BtnReset.isEnabled = isEnable;
            }
        }
    }

    /// <summary>
    /// Keeps a running sale price and unit count shown as "count/10".
    /// </summary>
    private class UISaleWindow
    {
        private const int POSSESS_MAX = 10;
        private UILabel m_Value;
        private UILabel m_Possess;
        private long    m_CurrentValue;
        private int     m_PossessCount;
        private UIButton m_BtnReset;

        public UISaleWindow(GameObject root)
        {
            m_Value = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PriceTotalNumberLabel");
            m_Possess = GameObjectUtil.FindChildComponentAll<UILabel>(root, "SelectNumberLabel");
            m_BtnReset = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_UnitSaleSelectReset");
            SetValue(0, 0);
        }

        /// <summary>
        /// Adding 300 then 500 shows 800 and 2/10; subtracting 300 then leaves 500 and 1/10.
        /// </summary>
        public void Add(long value)
        {
            SetValue(m_CurrentValue + value, m_PossessCount + 1);
        }

        public void Sub(long value)
        {
            SetValue(m_CurrentValue - value, m_PossessCount - 1);
        }
        
        public void SetValue(long value, int possess)
        {
            if(m_Value != null)
            {
                m_Value.text = appUIUtil.GetCommaValueString(value);
            }

            if(m_Possess != null)
            {
                m_Possess.text = possess.ToString() + "/" + POSSESS_MAX.ToString();
            }

            m_CurrentValue = value;
            m_PossessCount = possess;
        }

        public void Clear()
        {
            SetValue(0, 0);
        }

        public void SetButtonResetEnable(bool isEnable)
        {
            if(m_BtnReset != null)
            {
                m_BtnReset.isEnabled = isEnable;
            }
        }
    }

    /// <summary>
    /// Icon for the rental unit; it has no empty-state object.
    /// </summary>
    private class UIFriendUnitWindow
    {
        private appUICharaDataIcon m_Icon;

        public UIFriendUnitWindow(GameObject root)
        {
            m_Icon = new appUICharaDataIcon(GameObjectUtil.FindChildAll(root, "CurrnetCharaButton"), appUICharaDataIcon.IconType.LIST);
            if(m_Icon != null)
            {
                appUICharaIcon charaIcon = m_Icon.charaIcon;
                if(charaIcon != null)
                {
                    charaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty);
                }

                m_Icon.SetLuckObjects("Luck", "LuckLabel", "LuckMax", "ExtLuck", "ExtLuckMax");
                m_Icon.SetLevelLabel("LvLabel");
                m_Icon.SetLvMaxObject("Max");
                m_Icon.SetLvMaxWithTas("MaxRainbow");
                m_Icon.SetHPLabel("HPLabel");
                m_Icon.SetAttackLabel("AttackLabel");
                m_Icon.SetSpeedLabel("SpeedLabel");
            }
        }

        public appUICharaDataIcon Icon
        {
            get { return m_Icon; }
        }

        public void Update()
        {
            if(m_Icon != null)
            {
                m_Icon.Update();
            }
        }

        public bool IsIconSetuped()
        {
            if(m_Icon != null)
            {
                return m_Icon.isIconSetuped;
            }
            return true;
        }
        public void Release()
        {
            if(m_Icon != null)
            {
                m_Icon.Release();
            }
        }
    }

    /// <summary>
    /// Sort window with open, close and per-button highlight tweens.
    /// </summary>
    private class UISortWindow
    {
        private const int TWEEN_SORT_OPEN   = 20;
        private const int TWEEN_SORT_CLOSE  = 21;
        private const int TWEEN_SELECT      = 40;

        private GameObject      m_Root;
        private appUiOpenCloseController m_OpenClose;
        private SortButton[]    m_Buttons;

        private class SortButton
        {
            public GameObject obj;
            public UITweener[] tweens;
        }


        /// <summary>
        /// Luck, take and level sort buttons are hidden in the collection.
        /// </summary>
        public UISortWindow(GameObject root, WindowType type)
        {
            m_Root = root;
            if(root != null)
            {
                root.SetActive(true);

                m_OpenClose = new appUiOpenCloseController();
                m_OpenClose.Initialize(root);
                m_Buttons = new SortButton[(int)SORT.MAX];
                for(int i=0 ; i<(int)SORT.MAX ; ++i)
                {
                    SortButton sortBtn = new SortButton();
                    if(sortBtn != null)
                    {
                        GameObject obj = GameObjectUtil.FindChildAll(root, "Btn_" + ((SORT)i).ToString());
                        if(obj != null)
                        {
                            sortBtn.obj = obj;
                            sortBtn.tweens = obj.GetComponentsInChildren<UITweener>(true);

                            switch((SORT)i)
                            {
                            case SORT.LUCK:
                            case SORT.TAKE:
                            case SORT.LEVEL:
                                obj.SetActive(type != WindowType.COLLECTION);
                                break;
                            }
                        }
                    }
                    m_Buttons[i] = sortBtn;
                }

                root.SetActive(false);
            }
        }

        public bool IsOpened
        {
            get
            {
                if(m_OpenClose == null)
                {
                    return true;
                }
                return m_OpenClose.IsOpened;
            }
        }
        public bool IsClosed
        {
            get
            {
                if(m_OpenClose == null)
                {
                    return true;
                }
                return m_OpenClose.IsClosed;
            }
        }

        /// <summary>
        /// Plays the highlight tween of the current sort's button and rewinds, samples at zero and
        /// disables the others.
        /// </summary>
        public void Activate(SORT type)
        {
            if(m_Root != null)
            {
                m_Root.SetActive(true);
                m_OpenClose.Open(TWEEN_SORT_OPEN);
            }

            for(int i = 0; m_Buttons != null && i < m_Buttons.Length; i++) {
                SortButton btn = m_Buttons[i];
                if(btn == null) {
                    continue;
                }

                if(btn.tweens == null) {
                    continue;
                }

                UITweener[] tweens = System.Array.FindAll(btn.tweens, delegate(UITweener o) {
                    return o.tweenGroup == TWEEN_SELECT;
                });

                if(tweens != null) {

                    foreach(UITweener tween in tweens) {
                        if((int)type == i) {
                            tween.ResetToBeginning();
                            tween.PlayForward();
                        }
                        else {
                            tween.ResetToBeginning();
                            tween.Sample(0, false);
                            tween.enabled = false;
                        }
                    }
                }
            }
        }
        public void Deactivate()
        {
            if(m_Root != null && m_OpenClose != null && m_OpenClose.IsOpen) {
                    m_OpenClose.Close(TWEEN_SORT_CLOSE);
            }
        }
    }

    /// <summary>
    /// Filter window holding the attribute, weapon and job pages.
    /// </summary>
    private class UIFilterWindow
    {
        private const int TWEEN_FILTER_OPEN = 30;
        private const int TWEEN_FILTER_CLOSE = 31;

        private UnityEngine.GameObject m_Root;
        private appUiOpenCloseController m_OpenClose;

        private UIAttributeFilter m_Attribute;
        private UIWeaponFilter m_Weapon;
        private UIJobFilter m_Job;

        public UIFilterWindow(GameObject root)
        {
            m_Root = root;
            if(root != null)
            {
                root.SetActive(true);

                m_OpenClose = new appUiOpenCloseController();
                m_OpenClose.Initialize(root);

                m_Attribute = new UIAttributeFilter(GameObjectUtil.FindChildAll(root, "Attribute"));
                m_Weapon = new UIWeaponFilter(GameObjectUtil.FindChildAll(root, "Weapon"));
                m_Job = new UIJobFilter(GameObjectUtil.FindChildAll(root, "Job"));

                root.SetActive(false);
            }
        }
        
        public bool IsOpened
        {
            get
            {
                if(m_OpenClose == null)
                {
                    return true;
                }
                return m_OpenClose.IsOpened;
            }
        }
        public bool IsClosed
        {
            get
            {
                if(m_OpenClose == null)
                {
                    return true;
                }
                return m_OpenClose.IsClosed;
            }
        }

        public UIAttributeFilter Attribute
        {
            get { return m_Attribute; }
        }

        public UIWeaponFilter Weapon
        {
            get { return m_Weapon; }
        }

        public UIJobFilter Job
        {
            get { return m_Job; }
        }

        public FilterItem[] Attributes
        {
            get { return m_Attribute != null ? m_Attribute.Items : null; }
        }

        public FilterItem[] Weapons
        {
            get { return m_Weapon != null ? m_Weapon.Items : null; }
        }

        public FilterItem[] Jobs
        {
            get { return m_Job != null ? m_Job.Items : null; }
        }

        public FilterItem AttributeAll
        {
            get { return m_Attribute != null ? m_Attribute.All : null; }
        }

        public FilterItem WeaponAll
        {
            get { return m_Weapon != null ? m_Weapon.All : null; }
        }

        /// <summary>
        /// Activates the root if it is off, then calls Open with group 30 when showing or 31 when
        /// hiding.
        /// </summary>
        public void SetActive(bool isActive)
        {
            if(m_Root != null)
            {
                if(!m_Root.activeSelf)
                {
                    m_Root.SetActive(isActive);
                }
                int type = isActive ? TWEEN_FILTER_OPEN : TWEEN_FILTER_CLOSE;
                m_OpenClose.Open(type);
            }
        }

        public void Open()
        {
            if(m_OpenClose != null)
            {
                m_OpenClose.Open(TWEEN_FILTER_OPEN);
            }
        }
        /// <summary>
        /// Shows only the attribute page before opening; the weapon and job variants below do the
        /// same for their pages.
        /// </summary>
        public void OpenAttribute()
        {
            if(m_Attribute != null)
            {
                m_Attribute.SetActive(true);
            }

            if(m_Weapon != null)
            {
                m_Weapon.SetActive(false);
            }

            if(m_Job != null)
            {
                m_Job.SetActive(false);
            }

            SetActive(true);
        }
        public void OpenWeapon()
        {
            if(m_Attribute != null)
            {
                m_Attribute.SetActive(false);
            }

            if(m_Weapon != null)
            {
                m_Weapon.SetActive(true);
            }

            if(m_Job != null)
            {
                m_Job.SetActive(false);
            }

            SetActive(true);
        }
        public void OpenJob()
        {
            if(m_Attribute != null)
            {
                m_Attribute.SetActive(false);
            }

            if(m_Weapon != null)
            {
                m_Weapon.SetActive(false);
            }

            if(m_Job != null)
            {
                m_Job.SetActive(true);
            }

            SetActive(true);
        }
        public void Close()
        {
            if(m_OpenClose != null)
            {
                m_OpenClose.Close(TWEEN_FILTER_CLOSE);
            }
        }
    }

    /// <summary>
    /// A check box whose checked state is the active state of its "Check" child; a missing child
    /// reads as unchecked.
    /// </summary>
    private class FilterItem
    {
        private GameObject m_Root;
        private GameObject m_Check;
        private int m_Type;

        public FilterItem(GameObject root, int type)
        {
            m_Root = root;
            m_Check = GameObjectUtil.FindChildAll(root, "Check");
            m_Type = type;
        }

        public GameObject Root
        {
            get { return m_Root; }
        }
        public bool IsActive
        {
            get
            {
                if(m_Root == null)
                {
                    return false;
                }

                return m_Root.activeSelf;
            }
        }
        public bool IsCheck
        {
            get
            {
                if(m_Check == null)
                {
                    return false;
                }

                return m_Check.activeSelf;
            }
        }

        public int Type
        {
            get { return m_Type; }
        }

        public void Check()
        {
            if(m_Check != null)
            {
                m_Check.SetActive(true);
            }
        }
        public void UnCheck()
        {
            if(m_Check != null)
            {
                m_Check.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Base for the filter pages: an ALL item plus one item per enum value.
    /// </summary>
    private class UIFilterItems
    {
        protected GameObject m_Root;
        protected FilterItem m_All;
        protected FilterItem[] m_Items = new FilterItem[0];

        public UIFilterItems(GameObject root)
        {
            m_Root = root;
        }

        public FilterItem All
        {
            get { return m_All; }
        }

        public FilterItem[] Items
        {
            get { return m_Items; }
        }

        public void SetActive(bool isActive)
        {
            if(m_Root != null)
            {
                m_Root.SetActive(isActive);
            }
        }
        /// <summary>
        /// Toggles the item with this type and returns its new state; an unknown type returns
        /// false.
        /// </summary>
        public bool Check(int type)
        {
            if(m_Items == null)
            {
                return false;
            }

            FilterItem item = System.Array.Find(m_Items, delegate(FilterItem o) { return o.Type == type; });
            if(item != null)
            {
                return SetCheckFilterItem(item, !item.IsCheck);
            }
            return false;
        }
        public bool Check(int type, bool isCheck)
        {
            if(m_Items == null)
            {
                return false;
            }

            FilterItem item = System.Array.Find(m_Items, delegate(FilterItem o) { return o.Type == type; });
            if(item != null)
            {
                return SetCheckFilterItem(item, isCheck);
            }
            return false;
        }
        private bool SetCheckFilterItem(FilterItem item, bool isCheck)
        {
            if(item == null)
            {
                return false;
            }
            if(isCheck)
            {
                item.Check();
            }
            else
            {
                item.UnCheck();
            }
            return isCheck;
        }
        /// <summary>
        /// True only if every item is checked; the ALL item is not among Items.
        /// </summary>
        public bool IsCheckAll()
        {
            if(m_Items == null)
            {
                return false;
            }

            bool ret = true;
            foreach(FilterItem item in m_Items)
            {
                ret &= item.IsCheck;
            }
            return ret;
        }
    }
    private class UIAttributeFilter : UIFilterItems
    {
        public UIAttributeFilter(GameObject root)
            : base(root)
        {
            List<FilterItem> items = new List<FilterItem>();

            if(root != null)
            {
                const string searchName = "CheckBox_Attribute_";

                // ALL takes the type NUM so it matches no real attribute.
                m_All = new FilterItem(GameObjectUtil.FindChildAll(root, searchName + "ALL"), (int)appCommonParam.AttrType.NUM);
                for(int i=0 ; i<(int)appCommonParam.AttrType.NUM ; ++i)
                {
                    GameObject attrObj = GameObjectUtil.FindChildAll(root, searchName + ((appCommonParam.AttrType)i).ToString());
                    if(attrObj != null)
                    {
                        FilterItem item = new FilterItem(attrObj, i);
                        if(item != null)
                        {
                            items.Add(item);
                        }
                    }
                }

                m_Items = items.ToArray();
            }
        }
    }

    private class UIWeaponFilter : UIFilterItems
    {
        public UIWeaponFilter(GameObject root)
            : base(root)
        {
            List<FilterItem> items = new List<FilterItem>();

            if(root != null)
            {
                const string searchName = "CheckBox_Weapon_";

                m_All = new FilterItem(GameObjectUtil.FindChildAll(root, searchName + "ALL"), (int)appCommonParam.WeaponType.NUM);
                for(int i=0 ; i<(int)appCommonParam.WeaponType.NUM ; ++i)
                {
                    GameObject attrObj = GameObjectUtil.FindChildAll(root, searchName + ((appCommonParam.WeaponType)i).ToString());
                    if(attrObj != null)
                    {
                        FilterItem item = new FilterItem(attrObj, i);
                        if(item != null)
                        {
                            items.Add(item);
                        }
                    }
                }

                m_Items = items.ToArray();
            }
        }
    }
    private class UIJobFilter : UIFilterItems
    {
        public UIJobFilter(GameObject root)
            : base(root)
        {

        }

        /// <summary>
        /// Builds job boxes each time it is called: finds the jobs among the characters (in the
        /// collection only registered ones), shows boxes only for those, checks the ones in
        /// enableList, orders them by job, re-lays the grid and returns the jobs found.
        /// </summary>
        public List<appCommonParam.JobType> Initialize(appNetworkElement.DataChara[] charas, List<appCommonParam.JobType> enableList, bool isCollection)
        {
            if(m_Root == null)
            {
                return null;
            }

            List<appCommonParam.JobType> enableJobs = new List<appCommonParam.JobType>();
            for(int i=0 ; charas!=null && i<charas.Length ; ++i)
            {
                appNetworkElement.DataChara chara = charas[i];
                if(chara.param == null)
                {
                    continue;
                }

                appCharaParam.Data param = chara.param.root as appCharaParam.Data;
                if(param == null)
                {
                    continue;
                }

                if(isCollection) {
                    long id = param.GetIdToLong();
                    Dictionary<long, appNetworkElement.DataCharaCollection> dic = appPlayerPrefs.collectionDataDict;

                    if(dic == null) {
                        continue;
                    }

                    if(!dic.ContainsKey(id)) {
                        continue;
                    }

                    if(dic[id].state == appNetworkElement.DataCharaCollection.Status.NONE) {
                        continue;
                    }
                }

                appCommonParam.JobType job = param.GetJobType();
                if(!enableJobs.Contains(job)) {
                    enableJobs.Add(job);
                }

            }

            List<FilterItem> itemList = new List<FilterItem>();
            if(m_Root != null)
            {
                const string searchName = "CheckBox_Job_";
                for(int i = 0; i < (int)appCommonParam.JobType.NUM; ++i) {
                    GameObject root = GameObjectUtil.FindChildAll(m_Root, searchName + ((appCommonParam.JobType)i).ToString());
                    if(root != null) {
                        if(enableJobs.Contains((appCommonParam.JobType)i)) {
                            root.SetActive(true);
                            FilterItem item = new FilterItem(root, i);
                            if(item != null) {
                                if(enableList != null && enableList.Contains((appCommonParam.JobType)i)) {
                                    item.Check();
                                }
                                else {
                                    item.UnCheck();
                                }
                                itemList.Add(item);
                            }
                        }
                        else {
                            root.SetActive(false);
                        }
                    }
                }

                // Job Sort
                itemList.Sort((FilterItem a, FilterItem b) => { return a.Type.CompareTo(b.Type); });
                for(int i = 0; i < itemList.Count; ++i) {
                    Transform trans = itemList[i].Root != null ? itemList[i].Root.transform : null;
                    if(trans == null) {
                        continue;
                    }
                    trans.SetSiblingIndex(i);
                }

                base.m_Items = itemList.ToArray();
            }

            // Reposition
            UIGrid[] grids = m_Root.GetComponentsInChildren<UIGrid>();
            for(int i=0 ; grids != null && i<grids.Length ; ++i)
            {
                grids[i].Reposition();
            }

            return enableJobs;
        }
    }

}

/*
 * Shows the gacha screen: a column of tabs, one per playable lineup, beside a curtain-covered
 * detail pane holding a banner carousel and per-currency play buttons, and runs a single draw. The
 * view steps through states: load the prefab, time check (optional clock adjust, restart to title
 * on a new day), atlas load (filter lineups, load their atlases, build or refresh tabs and bind
 * buttons), open, curtain open, then main. A tab change runs curtain close then curtain open. A
 * play goes touch, confirm window, OnPlayPre, StateMain_Main's AdjustTime and Play phases,
 * OnPlay's request, OnPlaySuccess, the blackOut state, and finally the result view. The nested
 * UIMainLineup owns the carousel and buttons of the shown lineup, and UITab wraps each tab's
 * tween.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class appGachaTopView : sysViewBase
{
    /// <summary>
    /// Indices into the touchEvent table; MAX sizes that table in SetupTouchEventGacha, and each
    /// entry is bound to one handler there.
    /// </summary>
    enum TouchEvent
    {
        PLAY,
        DETAIL,
        CLOSE,
        CHANGE_TAB,
        ARROW,
        MAX,
    }

    /// <summary>
    /// Play sub-flow driven from StateMain_Main. Only OnPlayPre moves it out of WaitPushPlay or
    /// PostPlay, and each StateMain_Begin sets it back to WaitPushPlay.
    /// </summary>
    enum Phase
    {
        WaitPushPlay,
        WaitConnect,
        AdjustTime,
        CheckPlay,
        Play,
        PostPlay,
    }

    /// <summary>
    /// Values stored in state.proc while closing; StateClose_Begin's immediate path writes 1
    /// directly, which is VIEW_CLOSE.
    /// </summary>
    enum ClosePhase
    {
        CURTAIN_CLOSE,
        VIEW_CLOSE,
        END
    }

    /// <summary>
    /// Number of play buttons (Btn01, Btn02) looked up under each button group; product_index bound
    /// to them therefore ranges over 0 and 1.
    /// </summary>
    const int PRODUCTS_MAX = 2;
    /// <summary>
    /// Tween group ids on m_CurtainOpenClose; StateLoad_End resets the open group so the curtain
    /// starts from its initial pose.
    /// </summary>
    const int TWEEN_CURTAIN_OPEN = 15;
    const int TWEEN_CURTAIN_CLOSE = 16;
    /// <summary>
    /// Tween group on each LineupButtons root that loops while the shown play count is zero.
    /// </summary>
    const int TWEEN_CANNOT_PLAY = 30;

    appUIButtonContainer m_BtnContainerGacha = null;
    appUiOpenCloseController m_OpenClose = null;

    UIMainLineup m_MainLineup = null;
    UIScrollView m_Scroll = null;

    /// <summary>
    /// Open/close controller for the "GachaDetail" node, the curtain that hides the detail pane
    /// during tab switches; it stays null if that node is missing.
    /// </summary>
    appUiOpenCloseController m_CurtainOpenClose = null;

    /// <summary>
    /// While true, StateOpen_Begin detours to timeCheck. The timeCheck state clears it once loading
    /// is done, and StateClose_End sets it again so every reopen re-checks time and reloads
    /// lineups.
    /// </summary>
    bool m_IsTimeCheck = true;
    /// <summary>
    /// Whether the player held enough of the consumed item when the confirm window was built;
    /// OnPlay reads it without recomputing.
    /// </summary>
    bool m_IsPungle = false;
    /// <summary>
    /// Set when a play error carries status code 2000; PushGachaResultView then calls
    /// SetMaintenance on the result view.
    /// </summary>
    bool m_IsReceivedMaintenance = false;

    Phase m_GachaPlayPhase = Phase.WaitPushPlay;

    /// <summary>
    /// Tabs in display order; a tab's index matches the tab_index bound to its button and the index
    /// into m_Lineups at build time.
    /// </summary>
    List<UITab> m_TabList = new List<UITab>();
    /// <summary>
    /// Atlas names loaded by the last atlasLoad; unloaded on the next atlasLoad and on Release.
    /// </summary>
    List<string> m_LoadedAtlasList = new List<string>();
    int m_CurrentOpenTabIndex = 0;
    /// <summary>
    /// Tab to show on the next curtain open; -1 at start and clamped to 0 in StateAtlasLoad_End, so
    /// the first tab opens first.
    /// </summary>
    int m_NextOpenTabIndex = -1;
    /// <summary>
    /// Count of tabs bound to a lineup; it is the upper bound for both tab indexes.
    /// </summary>
    int m_ActiveTabCnt = 0;
    /// <summary>
    /// Set by StateBlack_Begin so the close that follows a draw snaps every tween to its end
    /// instead of animating.
    /// </summary>
    bool m_IsImmediateClose = false;

    /// <summary>
    /// Lineups left after CheckGachaLineup; tabs are built from these in order.
    /// </summary>
    appNetworkElement.DataGachaLineup[] m_Lineups = new appNetworkElement.DataGachaLineup[0];
    /// <summary>
    /// Lineup and product captured in OnTouchPlay, so OnPlay uses the choice made at confirm time
    /// even if the carousel changes.
    /// </summary>
    appNetworkElement.DataGachaLineup m_PlayLineup = new appNetworkElement.DataGachaLineup();
    appNetworkElement.DataGachaProduct m_PlayProduct = new appNetworkElement.DataGachaProduct();

    /// <summary>
    /// Result presentation type picked from the consumed item in OnTouchPlay and passed to the
    /// result view.
    /// </summary>
    appHomeGachaDirectionView.GachaType m_Type = appHomeGachaDirectionView.GachaType.FRIEND_POINT;

    //**************************************************
    // static
    //**************************************************

    static void SetSpriteFromAtlases(ref UISprite sprite, appUIAtlasContainer.TexInfo[] texInfos, string spriteName)
    {
        // Finds the first atlas in texInfos that contains spriteName and assigns both to the
        // sprite. On an empty name, empty list or no match it logs an error and leaves the sprite
        // as it was.
        if (string.IsNullOrEmpty(spriteName))
        {
            appDebugMenu.LogError("スプライト名が空 @ appgachatopView");
            return;
        }

        if (texInfos == null || texInfos.Length == 0)
        {
            appDebugMenu.LogError("texInfosが空 @ appgachatopView");
            return;
        }

        UIAtlas atlasSelected = null;
        // Search order decides ties: if atlases A and B both hold the sprite and A comes first, A
        // is used.
        for (int i = 0, max = texInfos.Length; i < max; ++i)
        {
            if (texInfos[i] != null)
            {
                UIAtlas obj = texInfos[i].atlas;
                if (obj != null)
                {
                    if (obj.GetSprite(spriteName) != null)
                    {
                        atlasSelected = texInfos[i].atlas;
                        break;
                    }
                }
            }
        }

        if (atlasSelected == null)
        {
            appDebugMenu.LogError("該当するアトラスがない @ appgachatopView >>  " + spriteName);
            return;
        }

        // The atlas is set before the sprite name so the name resolves against the new atlas.
        sprite.atlas = atlasSelected;
        sprite.spriteName = spriteName;

        // When the sprite also carries a UIButton, the button is handed the new name through
        // NGUIUtil.ChangeSprite.
        UIButton button = sprite.GetComponent<UIButton>();
        if (button != null)
        {
            NGUIUtil.ChangeSprite(button, spriteName);
        }
    }

    //**************************************************
    // public
    //**************************************************

    public appGachaTopView(string id) : base(id)
    {

    }

    /// <summary>
    /// Adds this view's five states next to the base ones (load, open, main, close, idle) that the
    /// overrides below implement; touch handlers are bound first.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        SetupTouchEventGacha();

        m_State.AddState("timeCheck",   StateTimeCheck_Begin, StateTimeCheck_Main, StateTimeCheck_End);
        m_State.AddState("atlasLoad",   StateAtlasLoad_Begin, StateAtlasLoad_Main, StateAtlasLoad_End);
        m_State.AddState("curtainOpen", StateCurtainOpen_Begin, StateCurtainOpen_Main, null);
        m_State.AddState("curtainClose",StateCurtainClose_Begin, StateCurtainClose_Main, null);
        m_State.AddState("blackOut",    StateBlack_Begin, StateBlack_Main, null);
    }

    public override void Release()
    {
        // Base release runs first; then the button container is released and every loaded atlas is
        // unloaded before the list is emptied.
        base.Release();

        if (m_OpenClose != null)
        {
            m_OpenClose = null;
        }

        ReleaseGacha();

        if (m_LoadedAtlasList != null)
        {
            foreach (var item in m_LoadedAtlasList)
            {
                appUIAtlasContainer.instance.Unload(item);
            }
        }
        m_LoadedAtlasList.Clear();
    }

    /// <summary>
    /// Releases and drops the button container; safe to repeat because the field is nulled.
    /// </summary>
    public void ReleaseGacha()
    {
        if (m_BtnContainerGacha != null)
        {
            m_BtnContainerGacha.Release();
            m_BtnContainerGacha = null;
        }
    }

    //**************************************************
    // ガチャ関係
    //**************************************************

    void SetupTouchEventGacha()
    {
        // The table is sized to MAX before the handlers are set; every handler returns false.
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.PLAY, OnTouchPlay);
        touchEvent.SetProcess(0, TouchEvent.DETAIL, OnTouchDetail);
        touchEvent.SetProcess(0, TouchEvent.CLOSE, OnClose);
        touchEvent.SetProcess(0, TouchEvent.CHANGE_TAB, OnChangeTab);
        touchEvent.SetProcess(0, TouchEvent.ARROW, OnArrow);
    }

    /// <summary>
    /// Binds each tab button, play button, detail, arrow and close control to a TouchEvent and
    /// attaches the values its handler reads. It relies on CreateClone having already renamed the
    /// tab buttons to Btn_TabNN.
    /// </summary>
    void SetupButtonGacha(appNetworkElement.DataGachaLineup[] lineups)
    {
        for (int i = 0; (lineups != null) && (i < lineups.Length); ++i)
        {
            // Tab buttons are numbered from 01, so lineup 0 maps to "Btn_Tab01".
            GameObject obj_tabButton = GameObjectUtil.FindChildAll(m_BtnContainerGacha.RootObject, "Btn_Tab" + (i + 1).ToString("00"), true);

            if (obj_tabButton == null)
            {
                continue;
            }

            // A lineup without products leaves its tab button unbound, so tapping it does nothing.
            appNetworkElement.DataGachaProduct[] products = lineups[i].gacha_products;
            if (products == null)
            {
                continue;
            }

            UIButton button = obj_tabButton.GetComponent<UIButton>();
            if (button != null)
            {
                UIButtonViewMessage ret = m_BtnContainerGacha.BindButtonToEvent(button, TouchEvent.CHANGE_TAB);
                if (ret != null)
                {
                    // tab_index is what OnChangeTab stores as the next tab to open.
                    ret.values.SetField("tab_index", i);
                }
            }
        }
        

        GameObject obj_gachaMainBody = GameObjectUtil.FindChildAll(m_BtnContainerGacha.RootObject, "GachaMain", true);
        if (obj_gachaMainBody != null)
        {
            UIButtonViewMessage ret = null;
            // バナーボタン
            UIButton btn_banner = GameObjectUtil.FindChildComponentAll<UIButton>(obj_gachaMainBody, "Banner", true);
            if (btn_banner != null)
            {
                m_BtnContainerGacha.BindButtonToEvent(btn_banner, TouchEvent.DETAIL);
            }

            // Group names come from the enum: Gacha_MONEY, Gacha_FRIEND_POINT, Gacha_TICKET and
            // Gacha_FREE. Each group's Btn01 and Btn02 get product_index 0 and 1.
            for (int i = 0; i < (int)UIMainLineup.ButtonType.MAX; ++i)
            {
                GameObject obj_buttonRoot = GameObjectUtil.FindChildAll(obj_gachaMainBody, "Gacha_"+((UIMainLineup.ButtonType)i).ToString(), true);
                
                if (obj_buttonRoot == null)
                {
                    continue;
                }

                for (int j = 0; j < PRODUCTS_MAX; ++j)
                {
                    UIButton button = GameObjectUtil.FindChildComponentAll<UIButton>(obj_buttonRoot, "Btn" + (j + 1).ToString("00"), true);
                    if (button != null)
                    {
                        ret = m_BtnContainerGacha.BindButtonToEvent(button, TouchEvent.PLAY);
                        if ( ret != null )
                        {
                            // product_index is a position in the shown lineup's gacha_products;
                            // OnTouchPlay turns it back into a product.
                            ret.values.SetField("product_index", j);
                        }
                    }
                }
            }

            UIButton btn_detail = GameObjectUtil.FindChildComponentAll<UIButton>(obj_gachaMainBody, "Btn_Detail", true);
            if (btn_detail != null)
            {
                m_BtnContainerGacha.BindButtonToEvent(btn_detail, TouchEvent.DETAIL);
            }

            // The arrows pass -1 or +1 through "scroll" to UIMainLineup.BannerScroll.
            ret = m_BtnContainerGacha.BindButtonToEvent("Btn_ArrowLeft" , TouchEvent.ARROW);
            if ( ret != null )
            {
                ret.values.SetField("scroll", -1);
            }

            ret = m_BtnContainerGacha.BindButtonToEvent("Btn_ArrowRight" , TouchEvent.ARROW);
            if ( ret != null )
            {
                ret.values.SetField("scroll", 1);
            }
        }

        m_BtnContainerGacha.BindButtonToEvent("Close", TouchEvent.CLOSE);
    }

    /// <summary>
    /// Reuses existing tabs for a new lineup list. Extra lineups get clones of the first tab,
    /// surplus tabs are hidden, and m_ActiveTabCnt counts the tabs in use. For example, 3 tabs and
    /// 2 lineups hide tab 2 and give a count of 2; 2 tabs and 4 lineups clone two more and give 4.
    /// </summary>
    void RefreshUI(appNetworkElement.DataGachaLineup[] lineups)
    {
        m_ActiveTabCnt = 0;
        int i = 0;

        // With no lineups every tab is hidden and the count stays 0.
        if (lineups == null || lineups.Length <= 0)
        {
            for (i = 0; (m_TabList != null) && (i < m_TabList.Count); ++i)
            {
                m_TabList[i].SetActive(false);
            }
            return;
        }

        GameObject originalObj = null;
        // With no tabs yet, the "LimitedGachaTab" node is the template; otherwise the first tab's
        // root is cloned.
        if (m_TabList.Count <= 0)
        {
            originalObj = GameObjectUtil.FindChildAll(m_BtnContainerGacha.RootObject, "LimitedGachaTab", true);
        }
        else
        {
            originalObj = m_TabList[0].rootObj;
        }

        if (originalObj == null)
        {
            return;
        }

        // Runs to the larger of the tab count and the lineup count, so one pass covers reuse,
        // cloning and hiding.
        for (i = 0; i < m_TabList.Count || i < lineups.Length; ++i)
        {
            if (i >= m_TabList.Count)
            {
                GameObject tabObj = GameObject.Instantiate(originalObj);
                if (tabObj != null)
                {
                    // The name uses the count before Add, so a clone made when two tabs exist
                    // becomes "LimitedGachaTab03".
                    appUIUtil.GameObjectInitialize(tabObj, originalObj.transform.parent, "LimitedGachaTab" + (m_TabList.Count + 1).ToString("00"));

                    UITab tab = new UITab(tabObj);
                    if (tab != null)
                    {
                        tab.SetActive(true);
                        tab.Setup(lineups[i]);

                        m_TabList.Add(tab);
                    }
                }

                m_ActiveTabCnt += 1;
            }
            else if (i >= lineups.Length)
            {
                m_TabList[i].SetActive(false);
            }
            else
            {
                m_TabList[i].SetActive(true);
                m_TabList[i].Setup(lineups[i]);

                m_ActiveTabCnt += 1;
            }
        }

        // Every grid, inactive ones included, is repositioned so hidden and new tabs lay out
        // again.
        UIGrid[] grids = m_BtnContainerGacha.RootObject.GetComponentsInChildren<UIGrid>(true);
        if (grids != null)
        {
            foreach (var item in grids)
            {
                item.Reposition();
            }
        }
    }

    //**************************************************
    // Touch Events
    //**************************************************

    bool OnClose(sysEventController.Message msg)
    {
        // Pops this view and turns the home characters back on; StateOpen_End hid them.
        viewController.Pop();

        appSoundManager.instance.PlaySE("btnNext", 1.0f);
        appHomeCharaManager.instance.SetDisp(true);
        return false;
    }

    /// <summary>
    /// Builds the confirm window for the tapped product. A full unit box shows the box-over window
    /// instead. On confirm, OnPlayPre only arms the play phase; the request is sent later from
    /// StateMain_Main.
    /// </summary>
    bool OnTouchPlay(sysEventController.Message msg)
    {
        appSoundManager.instance.PlaySE("btnNext", 1.0f);

        if (CheckBoxOver())
        {
            return false;
        }

        int product_index = 0;
        sysValue value = null;
        if (!msg.valueList.TryGetField("product_index", out value))
        {
            return false;
        }

        product_index = value.v_int;

        if (m_MainLineup == null)
        {
            return false;
        }

        appNetworkElement.DataGachaLineup lineup = m_MainLineup.data;
        appNetworkElement.DataGachaProduct[] products = lineup.gacha_products;
        // An index past the product array yields an empty product, which the server id check below
        // rejects; for example, index 1 on a one-product lineup.
        appNetworkElement.DataGachaProduct product = ((products != null) && (product_index < products.Length)) ? products[product_index] : new appNetworkElement.DataGachaProduct();

        if (!appNetworkUtil.IsValidServerId(product.id))
        {
            return false;
        }

        m_PlayLineup = lineup;
        m_PlayProduct = product;

        appCommonWindowView win = new appCommonWindowView("gachaConfirm", appCommonWindowView.WindowType.SINGLE, true);
        if (win != null)
        {
            appNetworkElement.DataItem item = product.consume_item;

            // Affordability and presentation type are fixed here; OnPlay relies on m_IsPungle as
            // computed at this point.
            m_IsPungle = CheckPungle(item);

            m_Type = GetDirectionType(item);

            win.SetTitle(product.title);

            string message = product.message;
            if (!string.IsNullOrEmpty(message))
            {
                // Literal backslash-n sequences in the server text become real line breaks.
                message = message.Replace("\\n", "\n");
            }

            appMessageParam.MessageArray messageArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Gacha");
            if (messageArray != null)
            {
                appCommonParam.ItemType type = (appCommonParam.ItemType)item.item_type;
                int id = item.item_id;

                // ゲーム内通貨コンテンツ消費型(item_type == 0) の時はメッセージをださない
                if (type != appCommonParam.ItemType.NONE)
                {
                    // Fills the "Have" template's <item>, <num>, <need> and <suffix> placeholders.
                    // If either message set is missing, the template is appended with its
                    // placeholders unfilled.
                    string text = messageArray.GetString("Have", "message");

                    appMessageParam.MessageSet ml = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Common", "Item");
                    appMessageParam.MessageSet sfx = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Common", "Suffix");

                    if (ml != null && sfx != null)
                    {
                        //アイテム特定
                        text = text.Replace("<item>", ml.GetString(type.ToString()));

                        long value_get = GetHaveValue(type, id);
                        text = text.Replace("<num>", value_get.ToString());
                        text = text.Replace("<need>", product.consume_item.cnt.ToString());
                        text = text.Replace("<suffix>", sfx.GetString(type.ToString()));
                    }

                    // The holdings line is appended directly after the product message.
                    message += text;
                }
            }

            win.SetMessage(message);

            string label = appMessageParam.GetString(appMessageParam.Category.UI, "Gacha", "Top", "play");

            win.SetButtonLabel(label, 0);
            win.SetOnSingle(this.OnPlayPre);
            viewController.Push(win.GetId(), win);
        }

        return false;
    }

    /// <summary>
    /// Opens the detail view for the lineup currently shown in the detail pane. It does nothing
    /// until UIMainLineup.Setup has stored a lineup with a valid server id.
    /// </summary>
    bool OnTouchDetail(sysEventController.Message msg)
    {
        if (m_MainLineup == null)
        {
            return false;
        }
        appNetworkElement.DataGachaLineup lineup = m_MainLineup.data;

        if (!appNetworkUtil.IsValidServerId(lineup.id))
        {
            return false;
        }

        appHomeGachaDetailView win = new appHomeGachaDetailView("gachaDetail");
        if (win != null)
        {
            win.SetLineupData(lineup);
            viewController.Push(win.GetId(), win);

            appSoundManager.instance.PlaySE("btnNext", 1.0f);
        }

        return false;
    }

    /// <summary>
    /// Selecting the tab already shown only plays the sound. Any other tab is stored as the next
    /// one and the curtain closes; StateCurtainClose_Main then moves to curtainOpen, which shows
    /// it.
    /// </summary>
    bool OnChangeTab(sysEventController.Message msg)
    {
        sysValue value;
        if (!msg.valueList.TryGetField("tab_index", out value))
        {
            return false;
        }

        appSoundManager.instance.PlaySE("btnNext", 1.0f);

        if (m_CurrentOpenTabIndex == value.v_int)
        {
            return false;
        }

        m_NextOpenTabIndex = value.v_int;
        m_State.RequestState("curtainClose");
        return false;
    }
    
    bool OnArrow(sysEventController.Message msg)
    {
        // Arrows work only in the "main" state, so presses during curtain or open transitions are
        // ignored.
        if (m_State.GetCurrentStateName() != "main")
        {
            return false;
        }

        if (m_MainLineup == null)
        {
            return false;
        }

        sysValue value;
        if (!msg.valueList.TryGetField("scroll", out value))
        {
            return false;
        }

        m_MainLineup.BannerScroll(value.v_int);

        return false;
    }

    //**************************************************
    // Gacha Play
    //**************************************************
    private void OnPlayPre()
    {
        // Accepted only when no play is in progress, so a repeated confirm during AdjustTime,
        // WaitConnect or Play is dropped.
        if (m_GachaPlayPhase == Phase.WaitPushPlay || m_GachaPlayPhase == Phase.PostPlay)
        {
            m_GachaPlayPhase = Phase.AdjustTime;
        }
    }

    /// <summary>
    /// Runs once from the Play phase. It rejects the draw outside the lineup's window (start_at
    /// inclusive, end_at exclusive), shows a shortage window when m_IsPungle is false, and
    /// otherwise sends one draw request with input blocked.
    /// </summary>
    private void OnPlay()
    {
        /// ▼引けるかの確認
        long currentTime = appNetworkElement.GetCurrentTime();

        if (currentTime < m_PlayLineup.start_at || currentTime >= m_PlayLineup.end_at)
        {
            appCommonWindowView win_time_out = new appCommonWindowView("cannotPlay", appCommonWindowView.WindowType.SINGLE, false);
            if (win_time_out != null)
            {
                // Fallback title, message and label used when the TimeOut message set is missing;
                // the OK label is always taken from the local messages.
                string title_time_out = "開催終了";
                string message_time_out = "既にガチャの開催期間が終了しています。";
                string label_time_out = "OK";

                appMessageParam.MessageSet ms_time_out = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Gacha", "TimeOut");

                if (ms_time_out != null)
                {
                    title_time_out = ms_time_out.GetString("title");
                    message_time_out = ms_time_out.GetString("message");
                }
                label_time_out = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");

                win_time_out.SetTitle(title_time_out);
                win_time_out.SetMessage(message_time_out);

                win_time_out.SetButtonLabel(label_time_out, 0);
                // Reloads by popping this view and pushing a fresh instance under the same id,
                // which refilters the lineups.
                win_time_out.SetOnSingle(
                    () =>
                    {
                        // リロード
                        viewController.Pop();
                        viewController.Push(GetId(), new appGachaTopView(GetId()));
                        return;
                    }
                );

                viewController.Push(win_time_out.GetId(), win_time_out);
            }

            return;
        }

        /// ▼引けるかの確認
        if (!m_IsPungle)
        {
            // Shortage window with the same placeholders as the confirm text. For MONEY the button
            // leads to EnqueueShopInputQueue; other types get an OK button and no callback.
            appCommonWindowView win = new appCommonWindowView("cannotPlay", appCommonWindowView.WindowType.SINGLE, true);
            if (win != null)
            {
                appNetworkElement.DataItem item = m_PlayProduct.consume_item;
                int id = item.item_id;
                appCommonParam.ItemType type = (appCommonParam.ItemType)item.item_type;

                appMessageParam.MessageSet ms = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Gacha", "CannotPlay");
                appMessageParam.MessageSet ml = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Common", "Item");
                appMessageParam.MessageSet sfx = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Common", "Suffix");

                if (ms != null && ml != null && sfx != null)
                {
                    string label = ms.GetString("title");
                    label = label.Replace("<item>", ml.GetString(type.ToString()));

                    win.SetTitle(label);

                    label = ms.GetString("message");
                    label = label.Replace("<item>", ml.GetString(type.ToString()));
                    label = label.Replace("<num>", GetHaveValue(type, id).ToString());
                    label = label.Replace("<need>", item.cnt.ToString());
                    label = label.Replace("<suffix>", sfx.GetString(type.ToString()));

                    win.SetMessage(label);
                }

                string button_label = string.Empty;
                if (type == appCommonParam.ItemType.MONEY)
                {
                    button_label = appMessageParam.GetString(appMessageParam.Category.UI, "Gacha", "Top", "buy");

                    win.SetButtonLabel(button_label, 0);
                    win.SetOnSingle(EnqueueShopInputQueue);
                }
                else
                {
                    button_label = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
                    win.SetButtonLabel(button_label, 0);
                }

                viewController.Push(win.GetId(), win);
            }

            return;
        }

        //ガチャ抽選要求
        appNetElm_GachaPlay recruit_request = new appNetElm_GachaPlay(
                new appNetElm_GachaPlay.Request() {
                    gacha_product_id = m_PlayProduct.id,
                    count = 1,
                }
            );
        recruit_request.OnSuccess = OnPlaySuccess;
        recruit_request.OnErrBegin = OnPlayErrorBegin;
        recruit_request.OnError = OnPlayError;
        // The draw request always asks for count 1 of the captured product; the callbacks above
        // decide what follows.
        appNetwork.instance.RequestAdd(recruit_request, true);

        /// ▼リセマラガチャの回数更新
        appPlayerPrefs.AddGachaCount();
        // The menu blink flag is set from whether the stored count reads 0 after the increment.
        appCommonMenuView.SetGachaBlink(appPlayerPrefs.GetGachaCount() == 0);

        //通信ロード
        if (!NGUILoading.HasInstance())
        {
            NGUILoading.Create("connecting", true);
        }

        OnInputDisable();
    }

    /// <summary>
    /// Writes the server's user, results and characters into appPlayerPrefs, auto-locks new
    /// characters at or above the rarity threshold, saves, and requests blackOut. It also serves
    /// the status-2000 error path.
    /// </summary>
    private void OnPlaySuccess(appNetworkElement elm)
    {
        var response = elm.GetResponse<appNetElm_GachaPlay.Response>();
        if (response != null)
        {
            appPlayerPrefs.playerData = response.user;
            appPlayerPrefs.gachaGets = new appPlayerPrefs.GachaResult(response.get_user_char_ids, response.get_user_items, response.bonus_rewards);
            appPlayerPrefs.SetCharaData(response.user_charas);

            // オートロック
            long[] charaIds = response.get_user_char_ids;
            if (charaIds != null)
            {
                if (appPlayerPrefs.isAutoLock)
                {
                    int auto_lock = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "autolock");
                    foreach (var charaId in charaIds)
                    {
                        appNetworkElement.DataChara dataChara;
                        // Characters not found locally, or not flagged new, are skipped, so
                        // existing duplicates are never locked here.
                        if (appPlayerPrefs.TryGetCharaData(charaId, out dataChara) == false) { continue; }

                        if (!appPlayerPrefs.IsCharaFlagNew(dataChara.id)) { continue; }

                        var charaData = dataChara.param.root as appCharaParam.Data;
                        // Locks when rarity is at least the "autolock" constant; for example, with
                        // a threshold of 4 a rarity-5 character is locked and a rarity-3 one is
                        // not.
                        if (charaData != null && charaData.GetRarity() >= auto_lock)
                        {
                            appPlayerPrefs.AddLockUnit(dataChara.id);
                        }
                    }
                }
            }

            appPlayerPrefs.SavePlayer();
        }

        // StateBlack_Begin goes back to main instead of blacking out if a loading overlay still
        // exists when it runs.
        m_State.RequestState("blackOut");

        // 通信ロード有無チェック
        if (NGUILoading.HasInstance())
        {
            NGUILoading.Destroy();
        }

        OnInputEnable();
    }

    private void OnPlayErrorBegin()
    {
        if (NGUILoading.HasInstance())
        {
            NGUILoading.Destroy();
        }
    }

    //メンテナンスの場合も結果を表示する
    private void OnPlayError(appNetworkElement elm)
    {
        // Status 2000 sets m_IsReceivedMaintenance and takes the success path, so results are
        // still applied and shown. Any other error, or a null element, only re-enables input.
        if (elm != null)
        {
            if (elm.StatusCode == 2000)
            {
                m_IsReceivedMaintenance = true;
                this.OnPlaySuccess(elm);
            }
            else
            {
                OnInputEnable();
            }
        }
        else
        {
            OnInputEnable();
        }
    }

    private void PushGachaResultView()
    {
        // The result view gets the presentation type chosen at confirm and, when flagged, the
        // maintenance state.
        appHomeGachaDirectionView win = new appHomeGachaDirectionView("gachaDirection", m_Type, false);
        if (m_IsReceivedMaintenance)
        {
            win.SetMaintenance();
        }
        viewController.ClosePush("gachaDirection", win);
    }

    /// <summary>
    /// Turns on the home background and hands over to the age verification view before the shop.
    /// </summary>
    private void EnqueueShopInputQueue()
    {
        appHomeMainView main_home = viewController.GetView<appHomeMainView>();
        if (main_home != null)
        {
            main_home. SetBackgroundActive(true);
        }
        viewController.ClosePush("ageVeification", new appShopAgeVeificationView("ageVeification", false));
    }

    void SetupUIGacha()
    {
        // Main lineup UI built on "GachaDetail". The scroll view stays disabled until
        // StateOpen_End so it cannot be dragged during the open animation.
        m_MainLineup = new UIMainLineup(GameObjectUtil.FindChildAll(m_BtnContainerGacha.RootObject, "GachaDetail", true));

        m_Scroll = GameObjectUtil.FindChildComponentAll<UIScrollView>(m_BtnContainerGacha.RootObject, "ScrollView", true);
        if (m_Scroll != null)
        {
            m_Scroll.enabled = false;
        }
    }

    void LoadResourceGacha()
    {
        // ガチャ関係
        m_Requests.Add("cmnGacha", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Home/CommonMenu/Panel_CommonGacha.prefab", null));
    }

    void CreateButtonContainerGacha()
    {
        // Created once; later loads reuse the same container.
        if (m_BtnContainerGacha == null)
        {
            m_BtnContainerGacha = appUIUtil.SetupButtonContainer(m_Requests.Get("cmnGacha"), GetId());
        }
    }

    /// <summary>
    /// Builds the first set of tabs by duplicating "TabBanner" once per lineup and pairs clone i
    /// with lineup i. Each clone and its button get 01-based names, so 3 lineups give TabBanner01
    /// to 03 and Btn_Tab01 to 03.
    /// </summary>
    void CreateClone(appNetworkElement.DataGachaLineup[] gachas)
    {
        if (gachas == null)
        {
            return;
        }

        // The tab list is rebuilt from scratch here; RefreshUI covers later reloads.
        m_TabList.Clear();

        GameObject baseObj = GameObjectUtil.FindChildAll(m_BtnContainerGacha.RootObject, "TabBanner", true);
        if (baseObj != null)
        {
            GameObject[] objs = appUIUtil.DuplicateObject(baseObj, gachas.Length);

            if (objs != null && objs.Length > 0)
            {
                for (int i = 0; i < objs.Length; ++i)
                {
                    GameObject obj = objs[i];
                    appNetworkElement.DataGachaLineup lineup = gachas[i];

                    obj.name = "TabBanner" + (i + 1).ToString("00");
                    // Each clone is offset one unit further down; the grids are repositioned at
                    // the end.
                    obj.transform.localPosition = Vector3.down * i;

                    UITab tab = new UITab(obj);
                    if (tab != null)
                    {
                        tab.Setup(lineup);

                        m_TabList.Add(tab);
                    }

                    UIButton button = obj.GetComponentInChildren<UIButton>();
                    if (button != null)
                    {
                        button.name = "Btn_Tab" + (i + 1).ToString("00");
                    }
                }
            }
        }

        UIGrid[] grids = m_BtnContainerGacha.RootObject.GetComponentsInChildren<UIGrid>(true);
        foreach (var item in grids)
        {
            item.Reposition();
        }
    }

    //**************************************************
    // State
    //**************************************************

    protected override void StateChange(sysStateMachine state)
    {
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Registers the prefab load; StateLoad_Main polls it.
        LoadResourceGacha();
    }

    protected override void StateLoad_Main(sysStateMachine state)
    {
        if (m_Requests.IsLoaded())
        {
            // Once the prefab is loaded, the flow moves to timeCheck; StateLoad_End builds the UI
            // objects first.
            state.RequestState("timeCheck");
        }
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        // Builds the button container and both open/close controllers on the loaded prefab.
        // Resetting the curtain open group and the view's group 0 makes both animations start from
        // their initial pose.
        CreateButtonContainerGacha();

        m_OpenClose = new appUiOpenCloseController();
        m_OpenClose.Initialize(m_BtnContainerGacha.RootObject);

        GameObject obj_gachaRoot = GameObjectUtil.FindChildAll(m_BtnContainerGacha.RootObject, "GachaDetail", true);

        if (obj_gachaRoot != null)
        {
            m_CurtainOpenClose = new appUiOpenCloseController();
            m_CurtainOpenClose.Initialize(obj_gachaRoot);

            NGUITweenList.Group group = m_CurtainOpenClose.TweenList.GetGroup(TWEEN_CURTAIN_OPEN);
            if (group != null)
            {
                group.Reset();
            }
        }

        NGUITweenList.Group group_open = m_OpenClose.TweenList.GetGroup(0);
        if (group_open != null)
        {
            group_open.Reset();
        }
    }
    
    void StateTimeCheck_Begin(sysStateMachine state)
    {
        bool ret = false;

        // 再ログイン時等
        if (appNetworkUtil.CheckOnlyAbsoluteTimeAndClientTime() || appPlayerPrefs.IsPassNewDay())
        {
            if (appNetworkUtil.CheckAbsoluteTimeAndClientTime())
            {
                appNetElm_AdjustTime req = new appNetElm_AdjustTime();
                req.OnCnctEnd = () =>
                {
                    // The callback runs after the request ends, so proc reaches 10 only then.
                    state.proc = 10;
                };
                appNetwork.instance.RequestAdd(req);

                ret = true;

                // 通信中
                state.proc = 0;
            }
        }

        if (!ret)
        {
            state.proc = 10;
        }
    }

    void StateTimeCheck_Main(sysStateMachine state)
    {
        switch (state.proc)
        {
            // handshake終了を待つ
            case 0:
                // Idles while the adjust-time request is in flight.
                break;

            case 10:
                // A new day restarts from the title scene; proc 100 matches no case, so this state
                // stops acting.
                if (appPlayerPrefs.IsPassNewDay())
                {
                    // 再スタート
                    sysSceneManager.instance.current.PushScene("title", true);

                    state.proc = 100;
                    return;
                }

                state.proc = 20;
                break;

            // handshake成功 or 通信なし
            case 20:
                // Waits for pending loads before atlasLoad and clears m_IsTimeCheck so
                // StateOpen_Begin stops detouring.
                if (m_Requests.IsLoaded())
                {
                    state.RequestState("atlasLoad");
                    m_IsTimeCheck = false;
                }
                break;
        }
    }
    
    void StateTimeCheck_End(sysStateMachine state)
    {
    }

    void StateAtlasLoad_Begin(sysStateMachine state)
    {
        // Filters the saved lineups, unloads the atlases of the previous load, then loads the
        // names listed in the lineups' assets once each. For example, [a, b] and [b, c] load a, b
        // and c. With nothing left to show, the view pops itself.
        m_Lineups = CheckGachaLineup(appPlayerPrefs.gachaLineupDatas);

        foreach (var item in m_LoadedAtlasList)
        {
            appUIAtlasContainer.instance.Unload(item);
        }

        if (m_Lineups == null || m_Lineups.Length <= 0)
        {
            viewController.Pop();
        }
        else
        {
            List<string> assetList = new List<string>();

            for (var i = 0; i < m_Lineups.Length; ++i)
            {
                var atlasNameList = m_Lineups[i].assets;
                // Each remaining lineup's assets array is read without a null check.
                for (int j=0, jMax=atlasNameList.Length; j<jMax; ++j)
                {
                    var atlasName = atlasNameList[j];
                    if (!assetList.Contains(atlasName))
                        assetList.Add(atlasName);
                }
            }

            foreach (var item in assetList)
            {
                appUIAtlasContainer.instance.AtlasLoad(item, true);
            }

            m_LoadedAtlasList = assetList;
        }
    }

    void StateAtlasLoad_Main(sysStateMachine state)
    {
        // Waits until the atlas container finishes all loads, then goes idle so the base flow can
        // open the view.
        if (!appUIAtlasContainer.instance.IsBusy())
        {
            state.RequestState("idle");
        }
    }

    void StateAtlasLoad_End(sysStateMachine state)
    {
        // The first pass clones tabs, binds buttons and builds the main lineup; later passes only
        // refresh the tabs.
        if (m_TabList.Count <= 0)
        {
            CreateClone(m_Lineups);
            SetupButtonGacha(m_Lineups);
            SetupUIGacha();

            m_ActiveTabCnt = m_TabList.Count;
        }
        else
        {
            RefreshUI(m_Lineups);
        }

        // Clamps both indexes into the live tabs; with 3 tabs a next index of -1 becomes 0 and a
        // current index of 5 becomes 2.
        m_CurrentOpenTabIndex = Mathf.Clamp(m_CurrentOpenTabIndex, 0, m_ActiveTabCnt - 1);
        m_NextOpenTabIndex = Mathf.Clamp(m_NextOpenTabIndex, 0, m_ActiveTabCnt - 1);

        // Turns on the home view's background behind this screen.
        sysViewLayer layer = viewController.GetLayer("homeMain");
        if (layer != null)
        {
            appHomeMainView main_home = layer.GetView<appHomeMainView>();
            if (main_home != null)
            {
                main_home.SetBackgroundActive(true);
            }
        }
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // A pending time check runs first; StateClose_End sets the flag for each reopen.
        if (m_IsTimeCheck)
        {
            state.RequestState("timeCheck");
            return;
        }

        // If the view controller already reports open, the open animation is skipped and the
        // curtain opens right away.
        if (m_OpenClose.IsOpen)
        {
            state.RequestState("curtainOpen");
        }
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        switch (state.proc)
        {
            case 0:
                // The open tween starts after at least one frame in this state; proc 10 then waits
                // for it to finish before the curtain opens.
                if (state.frameCount > 0)
                {
                    m_OpenClose.Open();
                    state.proc = 10;
                }
                break;

            case 10:
                if (m_OpenClose.IsOpened)
                {
                    state.RequestState("curtainOpen");

                    state.proc = 100;
                }
                break;
        }
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        // The scroll view is enabled only now, and the home characters are hidden until OnClose
        // shows them again.
        base.StateOpen_End(state);

        if (m_Scroll != null)
        {
            m_Scroll.enabled = true;
        }

        appHomeCharaManager.instance.SetDisp(false);
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
        // The close after a draw, flagged by StateBlack_Begin, samples the curtain, tab and view
        // close tweens at their end. Jumping to proc 1 (VIEW_CLOSE) then only waits for the view
        // to report closed. The flag is cleared so later closes animate.
        if (m_IsImmediateClose)
        {
            m_CurtainOpenClose.Close(TWEEN_CURTAIN_CLOSE);
            var curtainGroup = m_CurtainOpenClose.TweenList.GetGroup(TWEEN_CURTAIN_CLOSE);
            if (curtainGroup != null)
            {
                curtainGroup.Sample(1f);
            }
            TabCloseAll(true);

            if (m_MainLineup != null)
            {
                m_MainLineup.ViewCloseStandby();
            }

            m_OpenClose.Close(appUiOpenCloseController.CLOSE_TWEEN_GROUP_ID);
            var group = m_OpenClose.TweenList.GetGroup((int)appUiOpenCloseController.CLOSE_TWEEN_GROUP_ID);
            if (group != null)
            {
                group.Sample(1f);
            }

            state.proc = 1;

            m_IsImmediateClose = false;
            return;
        }

        // A normal close plays the curtain and tab close tweens first if the curtain is not
        // already closed, then StateClose_Main closes the view.
        if (!m_CurtainOpenClose.IsClosed)
        {
            m_CurtainOpenClose.Close(TWEEN_CURTAIN_CLOSE);
            TabCloseAll();
        }

        state.proc = (int)ClosePhase.CURTAIN_CLOSE;
    }

    protected override void StateClose_Main(sysStateMachine state)
    {
        switch((ClosePhase)state.proc)
        {
            case ClosePhase.CURTAIN_CLOSE:
                // The view close starts only after the curtain has fully closed, with banners
                // hidden through ViewCloseStandby.
                if (m_CurtainOpenClose.IsClosed)
                {
                    if (m_MainLineup != null)
                    {
                        m_MainLineup.ViewCloseStandby();
                    }

                    m_OpenClose.Close();
                    state.proc = (int)ClosePhase.VIEW_CLOSE;
                }
                break;

            case ClosePhase.VIEW_CLOSE:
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
        // Marks the close finished for the base class and re-arms the time check for the next
        // open.
        m_CloseEnd = true;
        m_IsTimeCheck = true;
    }
    

    protected override void StateMain_Begin(sysStateMachine state)
    {
        base.StateMain_Begin(state);

        m_GachaPlayPhase = Phase.WaitPushPlay;
    }
    
    protected override void StateMain_Main(sysStateMachine state)
    {
        switch (m_GachaPlayPhase)
        {
            case Phase.WaitPushPlay:
                // 呼ばれるまで待つ
                break;

            case Phase.WaitConnect:
                // 通信から返ってくるのを待つ
                break;

            case Phase.AdjustTime:
                // Before each draw, the clock is adjusted through the server when both time checks
                // call for it. Input stays disabled in WaitConnect until the callback moves to
                // Play; otherwise Play follows directly.
                if (appNetworkUtil.CheckOnlyAbsoluteTimeAndClientTime() || appPlayerPrefs.IsPassNewDay())
                {
                    if (appNetworkUtil.CheckAbsoluteTimeAndClientTime())
                    {
                        appNetElm_AdjustTime req = new appNetElm_AdjustTime();
                        req.OnCnctEnd = () =>
                        {
                            m_GachaPlayPhase = Phase.Play;
                            OnInputEnable();
                        };
                        appNetwork.instance.RequestAdd(req);
                        m_GachaPlayPhase = Phase.WaitConnect;
                        OnInputDisable();
                    }
                    else
                    {
                        m_GachaPlayPhase = Phase.Play;
                    }
                }
                else
                {
                    m_GachaPlayPhase = Phase.Play;
                }
                break;

            case Phase.Play:
                // A new day sends the game back to the title scene and parks in WaitConnect, which
                // nothing here leaves.
                if (appPlayerPrefs.IsPassNewDay())
                {
                    // 再スタート
                    sysSceneManager.instance.current.PushScene("title", true);

                    m_GachaPlayPhase = Phase.WaitConnect;
                    return;
                }
                // OnPlay runs once; PostPlay follows whether or not a request was sent, so
                // OnPlayPre can arm the next draw.
                this.OnPlay();
                
                m_GachaPlayPhase = Phase.PostPlay;
                break;

            case Phase.PostPlay:
                // ガチャ引いた後ぐらい
                break;
        }
    }

    protected override void StateMain_End(sysStateMachine state)
    {
        base.StateMain_End(state);
    }
    
    /// <summary>
    /// Opens the curtain on the tab stored in m_NextOpenTabIndex after loading its lineup into the
    /// detail pane. Goes straight to main when the curtain is already open or no tab is usable.
    /// </summary>
    void StateCurtainOpen_Begin(sysStateMachine state)
    {
        if (m_CurtainOpenClose.IsOpened)
        {
            state.RequestState("main");
            return;
        }

        // This check uses the previous current index; the new one is clamped from the next index
        // below.
        if (m_TabList == null || m_CurrentOpenTabIndex >= m_ActiveTabCnt)
        {
            state.RequestState("main");
            return;
        }

        // For example, with 2 active tabs a stored next index of 4 opens tab 1.
        m_CurrentOpenTabIndex = Mathf.Clamp(m_NextOpenTabIndex, 0, m_ActiveTabCnt - 1);

        if (m_MainLineup != null)
        {
            m_MainLineup.ViewOpenStandby();
            m_MainLineup.Setup(m_TabList[m_CurrentOpenTabIndex].lineup);
        }

        TabOpen(m_CurrentOpenTabIndex);

        m_CurtainOpenClose.Open(TWEEN_CURTAIN_OPEN);

        appSoundManager.instance.PlaySE("sCurtain", 1.0f);
    }

    void StateCurtainOpen_Main(sysStateMachine state)
    {
        if (m_CurtainOpenClose.IsOpened)
        {
            state.RequestState("main");
        }
    }

    void StateCurtainClose_Begin(sysStateMachine state)
    {
        // If the curtain is already closed, it skips straight to reopening on the new tab.
        if (m_CurtainOpenClose.IsClosed)
        {
            state.RequestState("curtainOpen");
            return;
        }

        m_CurtainOpenClose.Close(TWEEN_CURTAIN_CLOSE);
        TabCloseAll();

        appSoundManager.instance.PlaySE("sCurtain", 1.0f);
    }

    void StateCurtainClose_Main(sysStateMachine state)
    {
        // Waits for the curtain to close, holds it closed a little over 0.1 seconds (state.time
        // restarts at 0), then opens on the new tab; proc 100 matches no case.
        switch (state.proc)
        {
            case 0:
                if (m_CurtainOpenClose.IsClosed)
                {
                    state.time = 0;

                    state.proc = 10;
                }
                break;

            case 10:
                if (state.time > 0.1f)
                {
                    state.proc = 20;
                }
                break;

            case 20:
                state.RequestState("curtainOpen");

                state.proc = 100;
                break;
        }
    }

    void StateBlack_Begin(sysStateMachine state)
    {
        // With a loading overlay already present no black overlay is made and the view goes back
        // to main. Otherwise a black overlay is created and the next close is flagged to snap.
        if (NGUILoading.HasInstance())
        {
            state.RequestState("main");
            return;
        }

        NGUILoading.Create("loading_black", true);
        m_IsImmediateClose = true;
    }

    void StateBlack_Main(sysStateMachine state)
    {
        // A missing current overlay returns to main; once it reports opened the result view is
        // pushed, and menu badges are refreshed on each call.
        NGUIWindowBase loading = NGUILoading.instance.current;

        if (loading == null)
        {
            state.RequestState("main");
            return;
        }

        if (loading.IsOpened())
        {
            PushGachaResultView();
        }

        appCommonMenuView menuView = viewController.GetView<appCommonMenuView>();
        if (menuView != null)
        {
            menuView.BadgeRefresh();
        }
    }

    /// <summary>
    /// ガチャ時のボックスオーバー確認
    /// </summary>
    /// <returns>確認ウィンドウ出したらtrue</returns>
    private bool CheckBoxOver()
    {
        // When the box is over its limit, a three-button window (extend, composite, sell) is
        // pushed. It returns true even if the message set is missing and the buttons stay unwired,
        // so the play is stopped either way.
        if (!appUIUtil.IsBoxOver())
        {
            return false;
        }

        appCommonWindowView win = new appCommonWindowView("boxOver", appCommonWindowView.WindowType.TRIPLE);
        if (win != null)
        {
            appMessageParam.MessageSet ml = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Common", "BoxLimit");
            if (ml != null)
            {
                win.SetTitle(ml.GetString("title"));
                win.SetMessage(ml.GetString("message"));

                win.SetButtonLabel(ml.GetString("extend"), 0);
                win.SetButtonLabel(ml.GetString("composite"), 1);
                win.SetButtonLabel(ml.GetString("sell"), 2);

                win.SetOnTripleLeft(OnExtend);
                win.SetOnTripleCenter(OnComposite);
                win.SetOnTripleRight(OnSell);
            }
            viewController.Push(win.GetId(), win);
        }

        return true;
    }

    /// <summary>
    /// 拡張するページに遷移する
    /// </summary>
    private void OnExtend()
    {
        // Each box-over option first rolls back to the "homeMain" layer, then pushes its own
        // screen.
        viewController.Rollback("homeMain");

        viewController.Push("shopTop", new appShopTopView("shopTop"));
    }

    /// <summary>
    /// 合成ページに遷移する
    /// </summary>
    private void OnComposite()
    {
        // Pushes the unit top, then the composite list through ClosePush, and turns the home
        // background on.
        viewController.Rollback("homeMain");

        viewController.Push("unitTop", new appUnitTopView("unitTop"));

        appHomeUnitListView win = new appHomeUnitListView("selectComposite", appHomeUnitListView.WindowType.COMPOSITE);
        if (win != null)
        {
            viewController.ClosePush(win.GetId(), win);
        }

        sysViewLayer layer = viewController.GetLayer("homeMain");
        if (layer != null)
        {
            appHomeMainView main_home = layer.GetView<appHomeMainView>();
            if (main_home != null)
            {
                main_home.SetBackgroundActive(true);
            }
        }
    }

    /// <summary>
    /// 売却ページに遷移する
    /// </summary>
    private void OnSell()
    {
        // Same route as OnComposite, but the list opens in SALE mode under the "unitSale" id.
        viewController.Rollback("homeMain");

        viewController.Push("unitTop", new appUnitTopView("unitTop"));

        appHomeUnitListView win = new appHomeUnitListView("unitSale", appHomeUnitListView.WindowType.SALE);
        if (win != null)
        {
            viewController.ClosePush(win.GetId(), win);
        }

        sysViewLayer layer = viewController.GetLayer("homeMain");
        if (layer != null)
        {
            appHomeMainView main_home = layer.GetView<appHomeMainView>();
            if (main_home != null)
            {
                main_home.SetBackgroundActive(true);
            }
        }
    }

    /// <summary>
    /// 十分な消費アイテムを持っているか
    /// </summary>
    private bool CheckPungle(appNetworkElement.DataItem item)
    {
        // True when the held amount covers the cost; 300 held against a cost of 250 passes. The
        // NONE type counts as 0 held, so it passes only when cnt is 0 or less.
        long value = GetHaveValue((appCommonParam.ItemType)item.item_type ,item.item_id);
        return (value >= item.cnt);
    }

    //演出の種類を決める
    private appHomeGachaDirectionView.GachaType GetDirectionType(appNetworkElement.DataItem item)
    {
        // MONEY maps to ORB and GACHA_TICKET to TICKET; every other type, NONE included, gets
        // FRIEND_POINT.
        switch ((appCommonParam.ItemType)(item.item_type))
        {
        case appCommonParam.ItemType.MONEY:
            return appHomeGachaDirectionView.GachaType.ORB;

        case appCommonParam.ItemType.GACHA_TICKET:
            return appHomeGachaDirectionView.GachaType.TICKET;
            
        default:
            return appHomeGachaDirectionView.GachaType.FRIEND_POINT;
        }
    }

    /// <summary>
    /// アイテム毎のローカル所持数を取得する
    /// </summary>
    private static long GetHaveValue(appCommonParam.ItemType type, int id)
    {
        // Held amounts come from the locally saved player data, not from the server.
        switch(type)
        {
            case appCommonParam.ItemType.NONE:
                return 0;

            case appCommonParam.ItemType.MONEY:
                return appPlayerPrefs.playerData.totalMoney;

            case appCommonParam.ItemType.FRIEND_POINT:
                return appPlayerPrefs.playerData.friend_point;

            case appCommonParam.ItemType.COIN:
                return appPlayerPrefs.playerData.coin;

            case appCommonParam.ItemType.GACHA_TICKET:
            {
                appNetworkElement.DataItem item = new appNetworkElement.DataItem();
                // Tickets are looked up by item id; the out argument is overwritten by
                // TryGetItemData, so a missing id returns whatever count that call writes.
                appPlayerPrefs.TryGetItemData(id, out item);
                return item.cnt;
            }

            default:
                return 0;
        }
    }

    appNetworkElement.DataGachaLineup[] CheckGachaLineup(appNetworkElement.DataGachaLineup[] lineups)
    {
        // Null or empty input returns null; an input whose lineups all fail the filters returns an
        // empty array. StateAtlasLoad_Begin treats both as nothing to show.
        if (lineups == null || lineups.Length <= 0)
        {
            return null;
        }

        List<appNetworkElement.DataGachaLineup> returns = new List<appNetworkElement.DataGachaLineup>();
        long currentTime = appNetworkElement.GetCurrentTime();

        for (int i = 0; i < lineups.Length; ++i)
        {
            // ガチャ回数で制限されているものの場合、購入可能枠が0になったらバナーの表示をしない。
            // play_limit == 0 で無制限
            if (lineups[i].play_limit != 0)
            {
                // For limited lineups, a used-up limit drops the lineup. Otherwise only products
                // whose quantity fits the remaining plays are kept: with a limit of 10 and 8
                // plays, 2 remain, so a quantity-1 product stays and a quantity-10 product is
                // removed.
                int count = appPlayerPrefs.GetGachaPlayCount(lineups[i].id);
                if (count >= lineups[i].play_limit)
                {
                    continue;
                }
                else
                {
                    int remainCnt = lineups[i].play_limit - count;
                    Predicate<appNetworkElement.DataGachaProduct> predicate = (appNetworkElement.DataGachaProduct o) => (remainCnt >= o.quantity);
                    // The filtered array is written back onto the element, so the passed lineups
                    // keep the reduced product list.
                    lineups[i].gacha_products = Array.FindAll(lineups[i].gacha_products, predicate);
                }
            }

            // プロダクトがなかったらそもそも表示しない
            if (lineups[i].gacha_products == null || lineups[i].gacha_products.Length <= 0)
            {
                continue;
            }

            // Lineups outside their window are hidden, but a lineup whose end_at equals the
            // current time still passes here.
            if (currentTime < lineups[i].start_at)
            {
                continue;
            }

            if (currentTime > lineups[i].end_at)
            {
                continue;
            }

            returns.Add(lineups[i]);
        }
        return returns.ToArray();
    }

    void TabOpen(int index)
    {
        // Opens only the chosen tab's tween; the others were closed by TabCloseAll when the
        // curtain closed.
        for(int i = 0; i < m_TabList.Count; ++i)
        {
            if (index == i)
            {
                m_TabList[i].Open();
            }
        }
    }

    void TabCloseAll(bool isImmediate)
    {
        // Closes every tab, animated or snapped to its closed pose; the overload without arguments
        // animates.
        for (int i = 0; i < m_TabList.Count; ++i)
        {
            m_TabList[i].Close(isImmediate);
        }
    }

    void TabCloseAll()
    {
        TabCloseAll(false);
    }

    //**************************************************
    // UIMainLineup
    //**************************************************

    class UIMainLineup
    {
        /// <summary>
        /// Same count as the outer PRODUCTS_MAX; LineupButtons uses this one.
        /// </summary>
        const int PRODUCTS_MAX = 2;

        /// <summary>
        /// One carousel page: its banner sprite and its page-indicator point. SetActive moves the
        /// banner between the UIWrapContent root and a "DeactiveRoot" holder, so the wrap lays out
        /// only active banners.
        /// </summary>
        class Lineup
        {
            public UISprite      banner;
            public GameObject    pointRoot;
            public GameObject    pointOn;
            public GameObject    pointOff;

            public GameObject    activeRoot;
            public GameObject    deactiveRoot;

            public Lineup(GameObject in_activeRoot, GameObject in_deactiveRoot)
            {
                activeRoot   = in_activeRoot;
                deactiveRoot = in_deactiveRoot;
            }
            
            public GameObject bannerObj
            {
                get
                {
                    return (banner != null) ? banner.gameObject : null;
                }
            }

            public void SetActive(bool isActive)
            {
                if (banner != null)
                {
                    // A missing target root leaves the banner where it is; the point is still
                    // shown or hidden.
                    if (isActive && (activeRoot != null))
                    {
                        banner.transform.parent = activeRoot.transform;
                    }
                    else if (!isActive && (deactiveRoot != null))
                    {
                        banner.transform.parent = deactiveRoot.transform;
                    }
                }

                if (pointRoot != null)
                {
                    pointRoot.SetActive(isActive);
                }
            }

            /// <summary>
            /// Toggles banner rendering only; the view open and close standby calls use it to hide
            /// banners while the view animates.
            /// </summary>
            public void SetEnable(bool isEnable)
            {
                if (banner != null)
                {
                    banner.enabled = isEnable;
                }
            }

            /// <summary>
            /// The centered page shows its "On" point and hides "Off"; UnSelect does the reverse.
            /// </summary>
            public void Select()
            {
                if (pointOn != null)
                {
                    pointOn.SetActive(true);
                }

                if (pointOff != null)
                {
                    pointOff.SetActive(false);
                }
            }

            public void UnSelect()
            {
                if (pointOn != null)
                {
                    pointOn.SetActive(false);
                }

                if (pointOff != null)
                {
                    pointOff.SetActive(true);
                }
            }

            public void SetBannerPos(Vector3 pos)
            {
                if (banner != null)
                {
                    banner.transform.localPosition = pos;
                }
            }
        }

        /// <summary>
        /// Names match the child groups "Gacha_&lt;name&gt;", and values index
        /// UIMainLineup.m_Buttons.
        /// </summary>
        public enum ButtonType
        {
            MONEY = 0,
            FRIEND_POINT,
            TICKET,
            FREE,
            MAX,
        }

        /// <summary>
        /// One group of play buttons plus a play-count label. It is shown only when the lineup's
        /// first product consumes the item type this group stands for.
        /// </summary>
        class LineupButtons
        {
            struct ButtonSet
            {
                public GameObject root;
                public UIButton   button;
                public UILabel    label;
            }

            GameObject m_Root = null;
            UILabel m_PlayCnt = null;
            ButtonSet[] m_Buttons;
            UIGrid m_Grid = null;

            ButtonType m_Type;

            NGUITweenList           m_TweenList = null;

            public LineupButtons(GameObject root, ButtonType type)
            {
                m_Type = type;

                // A missing root leaves the group inactive; Setup then returns before touching the
                // button array or tween list, which stay unset.
                if (root == null)
                {
                    return;
                }

                m_Root = root;

                m_PlayCnt = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PlayCount",true);
                m_Grid    = GameObjectUtil.FindChildComponentAll<UIGrid>(root, "Buttons", true);

                int playBtnNum = PRODUCTS_MAX;

                List<ButtonSet> listSet = new List<ButtonSet>();

                for (int i = 0; i < playBtnNum; ++i)
                {
                    ButtonSet set = new ButtonSet();

                    // Only buttons actually found are kept, so m_Buttons may hold fewer than
                    // PRODUCTS_MAX entries.
                    GameObject btn = GameObjectUtil.FindChildAll(root, "Btn"+(i+1).ToString("00"), true);
                    if (btn != null)
                    {
                        set.root   = btn;
                        set.button = btn.GetComponent<UIButton>();
                        set.label  = GameObjectUtil.FindChildComponentAll<UILabel>(btn, "Label", true);

                        listSet.Add(set);
                    }
                }

                m_Buttons = listSet.ToArray();

                m_TweenList = new NGUITweenList();
                m_TweenList.Initialize(root);
            }

            public bool isActive
            {
                get {return ((m_Root != null) ? m_Root.activeSelf : false);}
            }
            public void SetActive(bool isActive)
            {
                if (m_Root != null)
                {
                    m_Root.SetActive(isActive);
                }
            }

            /// <summary>
            /// Sets visibility, play count and buttons for one lineup's products. The first
            /// product's consumed item decides the currency for the whole group.
            /// </summary>
            public void Setup(appNetworkElement.DataGachaProduct[] products)
            {
                if (products == null)
                {
                    return;
                }

                if (products.Length <= 0)
                {
                    return;
                }

                long haveCnt = 0;
                appNetworkElement.DataItem lineupItem = products[0].consume_item;
                appCommonParam.ItemType type = (appCommonParam.ItemType)lineupItem.item_type;
                int id               = lineupItem.item_id;

                SetActive(GetActive(m_Type, type));
                haveCnt = GetHaveValue(type, id);

                if (!isActive) { return; }

                if (m_PlayCnt != null)
                {
                    long playCnt = 0;
                    string playCntSuffix = string.Empty;
                    // Tickets show the number held. Other types show how many draws the cheapest
                    // product allows: 550 friend points against costs 200 and 2000 gives 550 / 200
                    // = 2. A cheapest cost of 0 or less shows 0.
                    switch (type)
                    {
                    case appCommonParam.ItemType.GACHA_TICKET:
                        playCnt = haveCnt;
                        playCntSuffix = appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Suffix", appCommonParam.ItemType.GACHA_TICKET.ToString());
                        break;
                    default:
                        int productMinCostNum = int.MaxValue;
                        for (int i = 0; i < products.Length; ++i)
                        {
                            productMinCostNum = Mathf.Min(productMinCostNum, products[i].consume_item.cnt);
                        }
                        playCnt = (productMinCostNum > 0) ? haveCnt / productMinCostNum : 0;
                        playCntSuffix = appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Suffix", "times");
                        break;
                    }
                    m_PlayCnt.text = playCnt.ToString() + playCntSuffix;

                    NGUITweenList.Group group = m_TweenList.GetGroup(TWEEN_CANNOT_PLAY);
                    if (group != null)
                    {
                        // At zero plays the cannot-play tween loops; otherwise it is reset and
                        // stopped at its start pose.
                        if (playCnt > 0)
                        {
                            group.Reset();
                            group.Stop();
                        }
                        else
                        {
                            group.Play(true);
                        }
                    }
                }

                for (int i = 0; i < m_Buttons.Length; ++i)
                {
                    // Buttons beyond the product count are hidden; button i always shows product
                    // i.
                    if (i >= products.Length)
                    {
                        m_Buttons[i].root.SetActive(false);
                        continue;
                    }

                    m_Buttons[i].root.SetActive(true);

                    appUIUtil.SetLabelText(m_Buttons[i].label, products[i].title);

                    if (m_Buttons[i].button != null)
                    {
                        appNetworkElement.DataItem target_item = products[i].consume_item;

                        // ガチャ券の場合は所持数が足りるときだけ押せるようにする
                        if (target_item.item_type == (int)appCommonParam.ItemType.GACHA_TICKET)
                        {
                            long target_have = GetHaveValue((appCommonParam.ItemType)target_item.item_type, target_item.item_id);
                            bool isExsit = (target_item.cnt <= target_have);

                            m_Buttons[i].button.isEnabled = isExsit;
                            m_Buttons[i].label.color = isExsit ? Color.white : Color.gray;
                        }
                        else
                        {
                            m_Buttons[i].button.isEnabled = true;
                        }
                    }
                }

                if (m_Grid != null)
                {
                    m_Grid.Reposition();
                }
            }

            /// <summary>
            /// Maps the group's type to the item type whose products it shows; FREE is for products
            /// that consume NONE.
            /// </summary>
            bool GetActive(ButtonType type, appCommonParam.ItemType item)
            {
                switch(type)
                {
                    case ButtonType.MONEY:
                        return (item == appCommonParam.ItemType.MONEY);

                    case ButtonType.FRIEND_POINT:
                        return (item == appCommonParam.ItemType.FRIEND_POINT);

                    case ButtonType.TICKET:
                        return (item == appCommonParam.ItemType.GACHA_TICKET);

                    case ButtonType.FREE:
                        return (item == appCommonParam.ItemType.NONE);

                    default:
                        return false;
                }
            }
        }

        GameObject m_Root = null;
        UILabel    m_Header = null;
        UILabel    m_Footer = null;
        appUIBadge m_Badge = null;

        UIScrollViewExt m_ScrollView = null;
        UICenterOnChild m_CenterOnChild = null;
        UIWrapContent   m_Wrap = null;
        UIGrid m_PointsGrid = null;
        /// <summary>
        /// One button group per ButtonType, indexed by enum value.
        /// </summary>
        LineupButtons[] m_Buttons = new LineupButtons [(int)ButtonType.MAX];

        /// <summary>
        /// The index and object of the banner currently centered. BannerScroll steps from the
        /// object; OnCenter updates both.
        /// </summary>
        int m_CurrentIndex = 0;
        GameObject m_CurrentObject = null;

        /// <summary>
        /// Banners in use, in display order, and spare banners parked by Setup to be reused before
        /// new clones are made.
        /// </summary>
        List<Lineup> m_BannerList   = new List<Lineup>();
        List<Lineup> m_DisableList  = new List<Lineup>();

        appNetworkElement.DataGachaLineup m_Data = new appNetworkElement.DataGachaLineup();

        //**************************************************
        // methods
        //**************************************************

        public UIMainLineup(GameObject root)
        {
            // Collects the header, footer, badge and button groups under the root and hooks
            // UICenterOnChild's onCenter to OnCenter. The template "Banner" and "Point" become
            // Banner01 and Point01, forming the first carousel page.
            m_Root = root;

            m_Header = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Header", true);
            m_Footer = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Footer", true);
            m_Badge  = new appUIBadge(GameObjectUtil.FindChildAll(root, "BatchBanner", true));

            for (int i = 0; i < (int)ButtonType.MAX; ++i)
            {
                m_Buttons[i] = new LineupButtons(GameObjectUtil.FindChildAll(root, "Gacha_" + ((ButtonType)i).ToString(), true), (ButtonType)i);
            }

            GameObject mainObj   = GameObjectUtil.FindChildAll(root, "GachaMain", true);
            GameObject pointsObj = GameObjectUtil.FindChildAll(root, "Points", true);

            if (mainObj != null)
            {
                m_ScrollView = GameObjectUtil.FindChildComponentAll<UIScrollViewExt>(mainObj, "ScrollView", true);

                GameObject gridObj = GameObjectUtil.FindChildAll(mainObj, "Grid", true);
                if (gridObj != null)
                {
                    m_Wrap = gridObj.GetComponent<UIWrapContent>();
                    m_CenterOnChild = gridObj.GetComponent<UICenterOnChild>();
                    if (m_CenterOnChild != null)
                    {
                        m_CenterOnChild.onCenter = OnCenter;
                    }
                }

                UISprite banner = GameObjectUtil.FindChildComponentAll<UISprite>(mainObj, "Banner");
                if (banner != null)
                {
                    banner.name = "Banner01";

                    GameObject pointObj = (pointsObj != null) ? GameObjectUtil.FindChildAll(pointsObj, "Point", true) : null;
                    if (pointObj != null)
                    {
                        pointObj.name = "Point01";
                    }

                    GameObject activeRoot   = (m_Wrap != null) ? m_Wrap.gameObject : null;
                    GameObject deactiveRoot = GameObjectUtil.FindChildAll(mainObj, "DeactiveRoot", true);

                    Lineup lineup = new Lineup(activeRoot, deactiveRoot);
                    if (lineup != null)
                    {
                        lineup.banner    = banner;
                        lineup.pointRoot = pointObj;
                        lineup.pointOn   = (pointObj != null) ? GameObjectUtil.FindChildAll(pointObj, "On", true) : null;
                        lineup.pointOff  = (pointObj != null) ? GameObjectUtil.FindChildAll(pointObj, "Off", true) : null;

                        m_BannerList.Add(lineup);
                    }

                    m_CurrentObject = banner.gameObject;
                    m_CurrentIndex  = 0;
                }
            }

            if (pointsObj != null)
            {
                m_PointsGrid = GameObjectUtil.FindChildComponentAll<UIGrid>(pointsObj, "Grid", true);
            }
        }

        public appNetworkElement.DataGachaLineup data
        {
            get {return m_Data;}
        }
        /// <summary>
        /// Reset runs first, and the data is stored before the id check, so an invalid lineup
        /// leaves a blank pane and returns false. Otherwise it fills the text, button groups,
        /// friend-point badge and banners, then centers a random banner.
        /// </summary>
        public bool Setup(appNetworkElement.DataGachaLineup data)
        {
            Reset();

            m_Data = data;

            if (!appNetworkUtil.IsValidServerId(data.id))
            {
                return false;
            }

            if (m_Header != null)
            {
                m_Header.text = data.header;
            }
            if (m_Footer != null)
            {
                m_Footer.text = data.footer;
            }

            // 1枚提供はproductsの中に一つしかないので、singleProductに入れる
            var products = data.gacha_products;
            var singleProduct = new appNetworkElement.DataGachaProduct();
            for (int i = 0; (products != null) && (i < products.Length); ++i)
            {
                var product = products[i];

                if (!appNetworkUtil.IsValidServerId(products[i].id))
                {
                    continue;
                }

                // The single-draw product is the last valid one with quantity 1.
                if (product.quantity == 1)
                {
                    singleProduct = product;
                }
            }

            //ボタン
            for (int i = 0; i < m_Buttons.Length; ++i)
            {
                if (m_Buttons[i] != null)
                {
                    m_Buttons[i].Setup(products);
                }
            }

            //現在のポイント情報
            bool isActive = false;
            int pointNum = 0;

            if (appNetworkUtil.IsValidServerId(singleProduct.id))
            {
                appNetworkElement.DataItem item = singleProduct.consume_item;

                appCommonParam.ItemType type = (appCommonParam.ItemType)item.item_type;

                switch(type)
                {
                case appCommonParam.ItemType.FRIEND_POINT:
                    // The badge shows the number of single friend-point draws, capped at 99: 1250
                    // points at 200 each shows 6, and 25000 shows 99. Other currencies hide the
                    // badge.
                    pointNum = (item.cnt > 0) ? appPlayerPrefs.playerData.friend_point / item.cnt : 0;
                    isActive = pointNum > 0;
                    pointNum = Mathf.Clamp(pointNum, 0, 99);
                    break;

                default:
                    isActive = false;
                    break;
                }
            }

            if (m_Badge != null)
            {
                if (isActive)
                {
                    m_Badge.Activate();
                    m_Badge.SetNum(pointNum);
                }
                else
                {
                    m_Badge.Deactivate();
                }
            }

            //バナーの差し替え
            if ((m_BannerList != null) && (m_BannerList.Count > 0))
            {
                // Banner images change only when the lineup's atlases resolve; otherwise the
                // banners keep the empty names Reset gave them.
                appUIAtlasContainer.TexInfo[] texInfos = appUIAtlasContainer.instance.GetTexInfos(data.assets);
                if (texInfos != null)
                {
                    if (texInfos.Length > 0)
                    {
                        int i = 0;

                        string[] banners = data.banners;

                        for (i = 0; (banners != null) && (i < banners.Length); ++i)
                        {
                            UISprite target = null;

                            // Banner i reuses list entry i, then a parked entry, then a new clone
                            // of the first banner and first point named from the list count (the
                            // fourth becomes Banner04 and Point04).
                            if (i < m_BannerList.Count)
                            {
                                m_BannerList[i].SetActive(true);

                                target = m_BannerList[i].banner;
                            }
                            else
                            {
                                Lineup lineup = null;

                                if ((m_DisableList != null) && (m_DisableList.Count > 0))
                                {
                                    lineup = m_DisableList[0];
                                    lineup.SetActive(true);

                                    target = lineup.banner;

                                    m_DisableList.RemoveAt(0);
                                }
                                else
                                {
                                    lineup = new Lineup(m_BannerList[0].activeRoot, m_BannerList[0].deactiveRoot);

                                    UISprite sprite = m_BannerList[0].banner;
                                    if (sprite != null)
                                    {
                                        GameObject bannerObj = GameObject.Instantiate(sprite.gameObject);
                                        if (bannerObj != null)
                                        {
                                            appUIUtil.GameObjectInitialize(bannerObj, sprite.transform.parent, "Banner" + (m_BannerList.Count + 1).ToString("00"));
                                            target = bannerObj.GetComponent<UISprite>();

                                            lineup.banner = target;
                                        }
                                    }

                                    GameObject pointRoot = m_BannerList[0].pointRoot;
                                    if (pointRoot != null)
                                    {
                                        GameObject pointObj = GameObject.Instantiate(pointRoot);
                                        if (pointObj != null)
                                        {
                                            appUIUtil.GameObjectInitialize(pointObj, pointRoot.transform.parent, "Point" + (m_BannerList.Count + 1).ToString("00"));
                                            lineup.pointRoot = pointObj;
                                            lineup.pointOn = GameObjectUtil.FindChildAll(pointObj, "On", true);
                                            lineup.pointOff = GameObjectUtil.FindChildAll(pointObj, "Off", true);

                                            if (m_PointsGrid != null)
                                            {
                                                m_PointsGrid.Reposition();
                                            }
                                        }
                                    }
                                }

                                m_BannerList.Add(lineup);
                            }

                            if (target != null)
                            {
                                SetSpriteFromAtlases(ref target, texInfos, banners[i]);
                            }
                        }

                        // Entries beyond the banner count move to the parked list; 3 entries for 2
                        // banners park the entry at index 2.
                        while (i < m_BannerList.Count)
                        {
                            if (m_BannerList[i] != null)
                            {
                                m_BannerList[i].SetActive(false);
                                m_DisableList.Add(m_BannerList[i]);
                                m_BannerList.RemoveAt(i);
                            }
                        }
                    }
                }

                // Sibling order under each parent is set to list order for both banners and
                // points.
                for (int i = 0; i < m_BannerList.Count; ++i)
                {
                    m_BannerList[i].bannerObj.transform.SetSiblingIndex(i);
                    m_BannerList[i].pointRoot.transform.SetSiblingIndex(i);
                }
            }

            //Positions
            if (m_Wrap != null)
            {
                // Banners sit one item width apart along x; with itemSize 600 they are at 0, 600
                // and 1200.
                for (int i = 0; (m_BannerList != null) && (i < m_BannerList.Count); ++i)
                {
                    m_BannerList[i].SetBannerPos(Vector3.right * m_Wrap.itemSize * i);
                }
            }

            if (m_PointsGrid != null)
            {
                m_PointsGrid.Reposition();
            }

            // ScrollView中央合わせ
            if (m_ScrollView != null)
            {
                // The scroll resets, the wrap re-sorts, then the view moves left by randomStart
                // item widths; with itemSize 600 and randomStart 2 it moves 1200, centering the
                // third banner, which OnCenter marks selected.
                m_ScrollView.ResetPositionForce();

                if (m_Wrap != null)
                {
                    m_Wrap.SortBasedOnScrollMovement();
                    m_Wrap.WrapContent();

                    int randomStart = UnityEngine.Random.Range(0, m_BannerList.Count);
                    m_ScrollView.MoveRelative(m_Wrap.itemSize *  Vector3.left * randomStart);

                    m_CurrentIndex = randomStart;
                    this.OnCenter(m_BannerList[randomStart].banner.gameObject);
                }
            }

            return true;
        }

        /// <summary>
        /// Clears texts, the badge and banner sprite names, puts banners back at their grid
        /// positions with the first point selected, returns the scroll panel to the origin and
        /// replaces the data with an empty lineup.
        /// </summary>
        public void Reset()
        {
            if (m_Header != null)
            {
                m_Header.text = string.Empty;
            }

            if (m_Footer != null)
            {
                m_Footer.text = string.Empty;
            }

            if (m_Badge != null)
            {
                m_Badge.Deactivate();
            }

            if (m_BannerList != null)
            {
                for (int i = 0; i < m_BannerList.Count; ++i)
                {
                    UISprite target = m_BannerList[i].banner;
                    if (target != null)
                    {
                        if (m_Wrap != null)
                        {
                            Vector3 pos = Vector3.right * m_Wrap.itemSize * i;
                            target.transform.localPosition = pos;
                        }

                        target.spriteName = string.Empty;
                    }

                    if (i == 0)
                    {
                        m_BannerList[i].Select();
                    }
                    else
                    {
                        m_BannerList[i].UnSelect();
                    }
                }
            }

            if (m_ScrollView != null)
            {
                m_ScrollView.transform.localPosition = Vector3.zero;
                m_ScrollView.panel.clipOffset = Vector2.zero;
            }
            m_CurrentObject = ((m_BannerList != null) && (m_BannerList.Count > 0)) ? m_BannerList[0].bannerObj : null;
            m_CurrentIndex  = 0;

            m_Data = new appNetworkElement.DataGachaLineup();
        }

        public void SetActive(bool isActive)
        {
            // Calls SetActive only when the state actually changes.
            if ((m_Root != null) && (m_Root.activeSelf != isActive))
            {
                m_Root.SetActive(isActive);
            }
        }

        public void ViewOpenStandby()
        {
            for (int i = 0; i < m_BannerList.Count; ++i)
            {
                m_BannerList[i].SetEnable(true);
            }
        }

        public void ViewCloseStandby()
        {
            for (int i = 0; i < m_BannerList.Count; ++i)
            {
                m_BannerList[i].SetEnable(false);
            }
        }

        /// <summary>
        /// Centers the neighbouring banner in the given direction, wrapping at both ends: with 3
        /// banners, +1 from index 2 goes to 0. Returns false without a centering component or with
        /// one banner or fewer.
        /// </summary>
        public bool BannerScroll(int direction)
        {
            if (m_CenterOnChild == null)
            {
                return false;
            }

            if (m_BannerList == null || m_BannerList.Count <= 1)
            {
                return false;
            }

            GameObject centered = m_CurrentObject;
            if (centered != null)
            {
                // An unknown centered object gives FindIndex -1, which the clamp turns into 0.
                int beforIndex = Mathf.Clamp(m_BannerList.FindIndex(o => (o.bannerObj == centered)), 0, m_BannerList.Count -1);

                int index = beforIndex + direction;
                if (index < 0)
                {
                    index = m_BannerList.Count -1;
                }
                else if (index >= m_BannerList.Count)
                {
                    index = 0;
                }

                GameObject to = (m_BannerList[index] != null) ? m_BannerList[index].bannerObj : null;
                if (to != null)
                {
                    GameObject from = (m_BannerList[beforIndex] != null) ? m_BannerList[beforIndex].bannerObj : null;
                    if (from != null)
                    {
                        var toTf = to.transform;
                        var fromTf = from.transform;
                        // On a wrap the target lies on the far side, so it is moved next to the
                        // current banner on the side of travel. Going right from x 1200 to a
                        // banner at x 0 moves that banner to 1800, so the scroll keeps its
                        // direction.
                        if (direction < 0)
                        {
                            if (fromTf.localPosition.x < toTf.localPosition.x)
                            {
                                toTf.localPosition = fromTf.localPosition + Vector3.left * m_Wrap.itemSize;
                            }
                        }
                        else if (direction > 0)
                        {
                            if (fromTf.localPosition.x > toTf.localPosition.x)
                            {
                                toTf.localPosition = fromTf.localPosition + Vector3.right * m_Wrap.itemSize;
                            }
                        }
                    }

                    m_CenterOnChild.CenterOn(to.transform);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called by UICenterOnChild and by Setup; maps the object to its list index and remembers
        /// it for BannerScroll.
        /// </summary>
        void OnCenter(GameObject center)
        {
            if ((m_BannerList == null) || (m_BannerList.Count <= 0))
            {
                return;
            }

            OnCenter(m_BannerList.FindIndex(o => (o.bannerObj == center)));
            m_CurrentObject = center;
        }

        public void OnCenter(int index)
        {
            // Selects only the matching page; an index of -1 unselects them all.
            for (int i = 0; i < m_BannerList.Count; ++i)
            {
                if (i == index)
                {
                    m_BannerList[i].Select();
                }
                else
                {
                    m_BannerList[i].UnSelect();
                }
            }

            // The sound plays only when the centered index actually changes, so re-centering the
            // same banner is silent.
            if (m_CurrentIndex != index)
            {
                appSoundManager.instance.PlaySE("btnNext", 1.0f);
                m_CurrentIndex = index;
            }
        }
    }

    class UITab
    {
        /// <summary>
        /// Tween group ids on each tab's own open/close controller.
        /// </summary>
        const int TWEEN_OPEN  = 20;
        const int TWEEN_CLOSE = 21;

        GameObject m_RootObj = null;
        UISprite          m_Banner = null;

        appUiOpenCloseController m_OpenClose;

        appNetworkElement.DataGachaLineup m_Lineup = new appNetworkElement.DataGachaLineup();

        public UITab(GameObject rootObj)
        {
            m_RootObj = rootObj;

            if (rootObj != null)
            {
                // The tab image is the first UISprite found under the root.
                m_Banner = rootObj.GetComponentInChildren<UISprite>();
            }

            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(rootObj, true);
        }

        public appNetworkElement.DataGachaLineup lineup
        {
            get { return m_Lineup; }
        }

        public GameObject rootObj
        {
            get { return m_RootObj; }
        }

        public bool isActive
        {
            get { return ((m_RootObj != null) ? m_RootObj.activeSelf : false); }
        }

        /// <summary>
        /// Stores the lineup and shows one tab image picked at random from its atlases. Without
        /// tab_banners it falls back to the main banners and logs an error.
        /// </summary>
        public void Setup(appNetworkElement.DataGachaLineup lineup)
        {
            m_Lineup = lineup;

            if (m_Banner != null)
            {
                appUIAtlasContainer.TexInfo[] texInfos = appUIAtlasContainer.instance.GetTexInfos(lineup.assets);
                
                // タブ用の画像が指定されていない場合、バナーの画像を使用する
                string[] tabBanners = lineup.tab_banners;
                if ((tabBanners == null) || (tabBanners.Length == 0))
                {
                    tabBanners = lineup.banners;
                    appDebugMenu.LogError("ガチャのタブ画像が設定されていません >> " + lineup.id);
                }

                if (tabBanners != null)
                {
                    if (tabBanners.Length > 0)
                    {
                        // The pick is a roll modulo the name count; with 3 names a roll of 742
                        // picks index 1.
                        int randIndex = UnityEngine.Random.Range(0, 1000) % tabBanners.Length;
                        string spriteName = tabBanners[randIndex];
                        SetSpriteFromAtlases(ref m_Banner, texInfos, spriteName);
                    }
                }
            }
        }

        public void SetActive(bool isActive)
        {
            if (m_RootObj != null)
            {
                m_RootObj.SetActive(isActive);
            }
        }

        public void Open()
        {
            // Opens only from the closed state, so a tab already opening or open is left alone.
            if (m_OpenClose.IsClosed)
            {
                m_OpenClose.Open(TWEEN_OPEN);
            }
        }

        public void Close(bool isImmediate)
        {
            // The immediate close samples the close tween at its end; otherwise the tween plays
            // only if the tab is fully open.
            if (isImmediate)
            {
                m_OpenClose.Close(TWEEN_CLOSE);
                var group = m_OpenClose.TweenList.GetGroup(TWEEN_CLOSE);
                if (group != null)
                {
                    group.Sample(1f);
                }
            }
            else if (m_OpenClose.IsOpened)
            {
                m_OpenClose.Close(TWEEN_CLOSE);
            }
        }
    }
}

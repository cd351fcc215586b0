/*
 * Shared home menu view: it loads the home-top panel prefab, binds its navigation buttons to touch
 * events, and moves between the top-level layers (home, unit, gacha, shop, friend, other) through
 * the view controller, highlighting the matching toggle. Loading runs through the state callbacks:
 * StateLoad_Begin requests the prefab, StateLoad_End builds the button container, open/close
 * controller, bindings and UI references, then hides the root until StateOpen_Begin shows it.
 * Update keeps refreshing the player level, name, stamina, currencies, experience, device clock
 * and battery. BadgeRefresh recomputes the unit, gacha and friend badges. The constructor
 * publishes a static instance that Release clears and that SetGachaBlink reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each control is found by child name under the loaded prefab root, and most lookups are
/// null-checked, so a missing child only leaves its display unchanged.
/// </summary>
public class appCommonMenuView : sysViewBase
{
    // 仮ボタンイベント.
    private enum TouchEvent
    {
        /// <summary>
        /// Enum values double as touch event indices; SetupTouchEvent registers one handler per
        /// value.
        /// </summary>
        HOME,
        UNIT,
        GACHA,
        SHOP,
        FRIEND,
        OTHER,
        /// <summary>
        /// Bound to the "btn_Plus" button in SetupButton.
        /// </summary>
        BUY_ORB,        // 設計の差分でこっちに.
        /// <summary>
        /// Bound to the "btn_Stamina" button in SetupButton.
        /// </summary>
        CHANGE_STAMINA, // 設計の差分でこっちに.

        /// <summary>
        /// Count of events, passed to touchEvent.Initialize, so it must stay last.
        /// </summary>
        MAX
    }

    //------------------------------------------------------------

    private appUIButtonContainer m_BtnContainer = null;
    /// <summary>
    /// Drives the panel's open and close tweens; the open/close states poll it, and SetGachaBlink
    /// uses it, so it must exist before SetupUI runs.
    /// </summary>
    private appUiOpenCloseController m_OpenClose = null;

    private UILabel m_LabelPlayerLv = null;
    private UILabel m_LabelPlayerName = null;

    private UILabel m_LabelStaminaLeftTime = null;
    private UILabel m_LabelStaminaAmt = null;
    private UISprite m_GaugeStamina = null;
    /// <summary>
    /// Chooses the stamina countdown format: true shows the time until full as hh:mm:ss, false
    /// shows mm:ss until the next point. OnTouchChangeStamina flips it.
    /// </summary>
    private bool m_IsStaminaToFull = false;
    /// <summary>
    /// Starts at -1, which no real hour matches, so the first clock update always writes the
    /// labels.
    /// </summary>
    private int m_CurrentHour = -1;
    private int m_CurrentMinute = -1;
    /// <summary>
    /// Current visibility of the clock's colon; flipped on each clock update to make it blink.
    /// </summary>
    private bool m_IsDispSparate = true;

    private UILabel m_LabelDia = null;
    private UILabel m_LabelCoin = null;
    private UILabel m_Title = null;
    private UILabel m_ExpQuantity = null;
    private UISprite m_ExpGauge = null;

    private appToggleGroupController m_TglGrp = null;
	private appUIBadge m_UnitBadge = null;
    private appUIBadge m_GachaBadge = null;
    private appUIBadge m_FriendBadge = null;

    private appToggle m_HomeButtonToggle = null;
    private appToggle m_UnitButtonToggle = null;
    private appToggle m_GachaButtonToggle = null;
    private appToggle m_ShopButtonToggle = null;
    private appToggle m_FriendButtonToggle = null;
    private appToggle m_OtherButtonToggle = null;

    private UILabel m_HourLabel;
    private UILabel m_MinuteLabel;
    private UILabel m_SeparateLabel;

    /// <summary>
    /// Seconds accumulated since the clock labels were last written; reset to zero on each write.
    /// </summary>
    private float m_TimeChangeElapsed = 0.0f;
    /// <summary>
    /// Time of the last parameter refresh. While it is zero or more than a second behind SinceTime,
    /// Update calls UpdateParam.
    /// </summary>
    private float m_CheckTime = 0.0f;
    private UISprite m_Battery;
    /// <summary>
    /// Time of the last battery read; zero makes the first refresh read it at once.
    /// </summary>
    private float m_BatteryCheckTime = 0.0f;
    private readonly Color BATTERY_HIGH = new Color(118.0f / 255.0f, 255.0f / 255.0f, 118.0f / 255.0f, 1.0f);
    private readonly Color BATTERY_LOW = new Color(255.0f / 255.0f, 0.0f / 255.0f, 118.0f / 255.0f, 1.0f);
    /// <summary>
    /// A battery percentage at or below this gets the BATTERY_LOW colour.
    /// </summary>
    private const int BATTERY_LOW_LV = 20;

    private GameObject m_HomeMainBg = null;
    private GameObject m_HomeDirectionBg = null;

    private GameObject m_GachaBlinkObj = null;

    private const int TWEEN_OPEN = 3;
    private const int TWEEN_CLOSE = 4;

    /// <summary>
    /// Coin counts above this are shown as this value followed by "+".
    /// </summary>
    private const long COIN_DISP_MAX = 9999999999;

    /// <summary>
    /// Each construction overwrites the static instance, so the most recently built menu is the one
    /// static members use.
    /// </summary>
    public appCommonMenuView(string id) : base(id)
    {
        instance = this;
        // Input starts enabled; the inputOuter setter can suspend it.
        m_InputOuter = true;
    }

    public static appCommonMenuView instance = null;

    private const float CHANGE_TIME_SEPARATE_INTERVAL = 0.5f;
    /// <summary>
    /// When false, UpdateEvent discards queued touches instead of dispatching them.
    /// </summary>
    private bool m_InputOuter = true;
    public bool inputOuter { set { m_InputOuter = value; } }

    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);
        SetupTouchEvent();
    }

    public override void Release()
    {
        base.Release();
        if (m_BtnContainer != null) { m_BtnContainer.Release(); m_BtnContainer = null; }

        instance = null;
    }

    public override void UpdateEvent()
    {
        // touch event.
        if (m_TouchEvent != null)
        {
            // Queued touches are cleared, not kept, while the current layer refuses input or outer
            // input is off, so taps made during that time are never replayed later.
            if (viewController.GetCurrentLayer().isInput == false || !m_InputOuter)
            {
                m_TouchEvent.Clear();
            }
            else
            {
                m_TouchEvent.Update();
            }
        }
    }

    public override void Update()
    {
        base.Update();
        float t = sysTimerManager.SinceTime;

        // With m_CheckTime at zero the condition holds on every frame, and UpdateParam itself
        // throttles the battery read to once a minute.
        if (m_CheckTime <= 0 || m_CheckTime + 1.0f < t)
        {
            UpdateParam();
        }
    }

    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

    /// <summary>
    /// Returns null when there is no current scene or the scene has no "homeMain" layer.
    /// </summary>
    public static appCommonMenuView GetCommonMenuView()
    {
        sysScene scene = sysSceneManager.instance.current;
        if (scene != null)
        {
            sysViewLayer homeMain = scene.viewController.GetLayer("homeMain");
            if (homeMain != null)
            {
                return homeMain.GetView<appCommonMenuView>();
            }
        }
        return null;
    }

    // ボタンイベントのセットアップ.
    private void SetupTouchEvent()
    {
        // Sizes the handler table from MAX, so every enum value below it has a slot.
        touchEvent.Initialize((int)TouchEvent.MAX);

        touchEvent.SetProcess(0, TouchEvent.HOME, OnTouchHome);
        touchEvent.SetProcess(0, TouchEvent.UNIT, OnTouchUnit);
        touchEvent.SetProcess(0, TouchEvent.GACHA, OnTouchGacha);
        touchEvent.SetProcess(0, TouchEvent.SHOP, OnTouchShop);
        touchEvent.SetProcess(0, TouchEvent.FRIEND, OnTouchFriend);
        touchEvent.SetProcess(0, TouchEvent.OTHER, OnTouchOther);
        touchEvent.SetProcess(0, TouchEvent.BUY_ORB, OnTouchBuyOrb);
        touchEvent.SetProcess(0, TouchEvent.CHANGE_STAMINA, OnTouchChangeStamina);
    }

    // ホームボタンタッチ.
    private bool OnTouchHome(sysEventController.Message msg)
    {
        // Touches are ignored while the on-screen keyboard is visible. The same guard appears in
        // each navigation handler.
        if (TouchScreenKeyboard.visible)
        {
            return false;
        }
        ChangeToHome();

        return false;
    }

    /// <summary>
    /// Does nothing to the layers when "homeMain" is already current, but still asks the home
    /// character manager to redisplay.
    /// </summary>
    public void ChangeToHome()
    {
        if (viewController.GetCurrentLayer().GetId() != "homeMain")
        {
            // Once a new day has passed, the game returns to the title scene instead of rolling
            // back, and neither the toggle nor the sound effect runs.
            if (appPlayerPrefs.IsPassNewDay())
            {
                if (sysSceneManager.instance.current != null)
                {
                    sysSceneManager.instance.current.PushScene("title", true);
                }
            } else
            {
                viewController.Rollback("homeMain");
                SwitchToggle(m_HomeButtonToggle);
                appSoundManager.instance.PlaySE("btnNext", 1.0f);
            }
        }

        // ランダムカスタム背景の表示切替.
        appHomeCharaManager.instance.SetDisp(true); // 再表示を促す.
    }

    /// <summary>
    /// Only moves the toggle highlight to Home; layers stay as they are.
    /// </summary>
    public void ChangeToHomeForce()
    {
        SwitchToggle(m_HomeButtonToggle);
    }

    // ユニットボタンタッチ.
    private bool OnTouchUnit(sysEventController.Message msg)
    {
        if (TouchScreenKeyboard.visible)
        {
            return false;
        }
        ChangeToUnit();

        return false;
    }

    /// <summary>
    /// If "unitTop" is already open, the layer stack rolls back to it only when a sub-screen covers
    /// the unit top view; when that view is already current, nothing happens. Otherwise the stack
    /// rolls back to "homeMain" and a fresh unit top view is pushed.
    /// </summary>
    public void ChangeToUnit()
    {
        var layer = viewController.GetLayer("unitTop");
        if (layer != null)
        {
            // すでに開かれているので一番上まで戻る.
            var subView = viewController.GetCurrentView<appUnitTopView>();
            if (subView == null)
            {
                viewController.Rollback("unitTop");
                appSoundManager.instance.PlaySE("btnNext", 1.0f);
            }
        }
        else
        {
            // Rolling back to home first means the new layer replaces any other open tab instead
            // of stacking above it.
            viewController.Rollback("homeMain");
            viewController.ClosePush("unitTop", new appUnitTopView("unitTop"));
            SwitchToggle(m_UnitButtonToggle);
            appSoundManager.instance.PlaySE("btnNext", 1.0f);
        }

		// Runs on both paths, including when nothing else changed.
		appHomeParams.Instance.IsQuest = false;
    }

    // ガチャボタンタッチ.
    private bool OnTouchGacha(sysEventController.Message msg)
    {
        if (TouchScreenKeyboard.visible)
        {
            return false;
        }
        ChangetoGacha();

        return false;
    }

    /// <summary>
    /// Same pattern as ChangeToUnit for "gachaTop", but without the quest flag reset.
    /// </summary>
    public void ChangetoGacha()
    {
        var layer = viewController.GetLayer("gachaTop");
        if (layer != null)
        {
            // すでに開かれているので一番上まで戻る.
            var subView = viewController.GetCurrentView<appGachaTopView>();
            if (subView == null)
            {
                viewController.Rollback("gachaTop");
                appSoundManager.instance.PlaySE("btnNext", 1.0f);
            }
        }
        else
        {
            viewController.Rollback("homeMain");
            viewController.ClosePush("gachaTop", new appGachaTopView("gachaTop"));
            appSoundManager.instance.PlaySE("btnNext", 1.0f);
            SwitchToggle(m_GachaButtonToggle);
        }
    }

    // ショップボタンタッチ.
    private bool OnTouchShop(sysEventController.Message msg)
    {
        if (TouchScreenKeyboard.visible)
        {
            return false;
        }
        ChangeToShop();

        return false;
    }

    /// <summary>
    /// Same pattern as ChangeToUnit for "shopTop".
    /// </summary>
    public void ChangeToShop()
    {
        var layer = viewController.GetLayer("shopTop");
        if (layer != null)
        {
            // すでに開かれているので一番上まで戻る.
            var subView = viewController.GetCurrentView<appShopTopView>();
            if (subView == null)
            {
                viewController.Rollback("shopTop");
                appSoundManager.instance.PlaySE("btnNext", 1.0f);
            }
        }
        else
        {
            viewController.Rollback("homeMain");
            viewController.ClosePush("shopTop", new appShopTopView("shopTop"));
            appSoundManager.instance.PlaySE("btnNext", 1.0f);
            SwitchToggle(m_ShopButtonToggle);
        }
    }

    // フレンドボタンタッチ.
    private bool OnTouchFriend(sysEventController.Message msg)
    {
        if (TouchScreenKeyboard.visible)
        {
            return false;
        }
        ChangeToFriend();

        return false;
    }

    /// <summary>
    /// Same pattern as ChangeToUnit for "friendTop".
    /// </summary>
    public void ChangeToFriend()
    {
        var layer = viewController.GetLayer("friendTop");
        if (layer != null)
        {
            // すでに開かれているので一番上まで戻る.
            var subView = viewController.GetCurrentView<appFriendTopView>();
            if (subView == null)
            {
                viewController.Rollback("friendTop");
                appSoundManager.instance.PlaySE("btnNext", 1.0f);
            }
        }
        else
        {
            viewController.Rollback("homeMain");
            viewController.ClosePush("friendTop", new appFriendTopView("friendTop"));
            appSoundManager.instance.PlaySE("btnNext", 1.0f);
            SwitchToggle(m_FriendButtonToggle);
        }
    }

    // その他ボタンタッチ.
    private bool OnTouchOther(sysEventController.Message msg)
    {
        if (TouchScreenKeyboard.visible)
        {
            return false;
        }
        ChangeToOther();

        return false;
    }

    /// <summary>
    /// Same pattern as ChangeToUnit for "otherTop".
    /// </summary>
    public void ChangeToOther()
    {
        var layer = viewController.GetLayer("otherTop");
        if (layer != null)
        {
            // すでに開かれているので一番上まで戻る.
            var subView = viewController.GetCurrentView<appOtherTopView>();
            if (subView == null)
            {
                viewController.Rollback("otherTop");
                appSoundManager.instance.PlaySE("btnNext", 1.0f);
            }
        }
        else
        {
            viewController.Rollback("homeMain");
            viewController.ClosePush("otherTop", new appOtherTopView("otherTop"));
            appSoundManager.instance.PlaySE("btnNext", 1.0f);
            SwitchToggle(m_OtherButtonToggle);
        }
    }

    // オーブ購入ボタンのイベント.
    private bool OnTouchBuyOrb(sysEventController.Message msg)
    {
        if (TouchScreenKeyboard.visible)
        {
            return false;
        }
        // When a shop is open, only the screens above the shop top are dropped. Otherwise the menu
        // goes home and the home background is turned on. In both cases the age verification view
        // is then pushed on top.
        sysViewLayer layer = viewController.GetLayer("shopTop");
        if(layer != null)
        {
            // さらにショップを開いていた場合はそのショップだけやめる.
            viewController.Rollback("shopTop");
        }
        else
        {
            ChangeToHome();

            layer = viewController.GetLayer("homeMain");
            if (layer != null)
            {
                appHomeMainView main = layer.GetView<appHomeMainView>();
                if (main != null)
                {
                    main.SetBackgroundActive(true);
                }
            }
        }

        viewController.ClosePush("ageVeification", new appShopAgeVeificationView("ageVeification", false));
        appSoundManager.instance.PlaySE("btnNext", 1.0f);

        return false;
    }

    /// <summary>
    /// When stamina, including extended stamina, is already at or above the maximum, the tap is
    /// ignored, since the countdown label then reads "MAX" in either mode.
    /// </summary>
    bool OnTouchChangeStamina(sysEventController.Message msg)
    {
        int currentStamina = appPlayerPrefs.GetStamina() + appPlayerPrefs.playerData.extend_stamina;
        int maxStamima = appPlayerPrefs.GetStaminaMax();

        if (currentStamina >= maxStamima)
        {
            return false;
        }

        m_IsStaminaToFull = !m_IsStaminaToFull;
        appSoundManager.instance.PlaySE("btnNext", 1.0f);

        return false;
    }

    /// <summary>
    /// Switches the group only when the toggle exists and is not already active, so a button
    /// missing from the prefab or a repeated tap is harmless.
    /// </summary>
    private void SwitchToggle(appToggle toggle)
    {
        if (m_TglGrp != null && toggle != null && !toggle.IsActivate)
        {
            m_TglGrp.Switch(toggle);
        }
    }

    // Viewが有効になった際に呼ばれるイベント.
    public override void OnActiveEnable()
    {
        base.OnActiveEnable();

        // Badges are recomputed each time the view becomes active, so changes made on other
        // screens show up on return.
        BadgeRefresh();
    }

    /// <summary>
    /// Each bound button's appToggle is kept for SwitchToggle. The orb-purchase and stamina buttons
    /// are bound without keeping a toggle.
    /// </summary>
    void SetupButton()
    {
        // ボタンのセットアップ.
        if (m_BtnContainer != null)
        {
            UIButtonViewMessage msg = null;

            // TouchEventからイベントを起動するタイプ.
            msg = m_BtnContainer.BindButtonToEvent("btn_Home", TouchEvent.HOME);
            if (msg != null)
            {
                m_HomeButtonToggle = msg.GetComponent<appToggle>();
            }
            msg = m_BtnContainer.BindButtonToEvent("btn_unit", TouchEvent.UNIT);
            if (msg != null)
            {
                m_UnitButtonToggle = msg.GetComponent<appToggle>();
            }
            msg = m_BtnContainer.BindButtonToEvent("btn_gacha", TouchEvent.GACHA);
            if (msg != null)
            {
                m_GachaButtonToggle = msg.GetComponent<appToggle>();
            }
            msg = m_BtnContainer.BindButtonToEvent("btn_shop", TouchEvent.SHOP);
            if (msg != null)
            {
                m_ShopButtonToggle = msg.GetComponent<appToggle>();
            }
            msg = m_BtnContainer.BindButtonToEvent("btn_friend", TouchEvent.FRIEND);
            if (msg != null)
            {
                m_FriendButtonToggle = msg.GetComponent<appToggle>();
            }
            msg = m_BtnContainer.BindButtonToEvent("btn_other", TouchEvent.OTHER);
            if (msg != null)
            {
                m_OtherButtonToggle = msg.GetComponent<appToggle>();
            }
            m_BtnContainer.BindButtonToEvent("btn_Plus", TouchEvent.BUY_ORB);
            m_BtnContainer.BindButtonToEvent("btn_Stamina", TouchEvent.CHANGE_STAMINA);
        }
    }

    /// <summary>
    /// Dereferences m_BtnContainer without a check, so it must run after StateLoad_End has created
    /// the container.
    /// </summary>
    void SetupUI()
    {
        GameObject playerNameObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "PlayerName");
        if (playerNameObj != null)
        {
            m_LabelPlayerLv = GameObjectUtil.FindChildComponentAll<UILabel>(playerNameObj, "Level");
            m_LabelPlayerName = GameObjectUtil.FindChildComponentAll<UILabel>(playerNameObj, "PlayerName");
        }

        GameObject stamina = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "btn_Stamina");
        if (stamina != null)
        {
            m_LabelStaminaLeftTime = GameObjectUtil.FindChildComponentAll<UILabel>(stamina, "StaminaTimeLabel");
            m_LabelStaminaAmt = GameObjectUtil.FindChildComponentAll<UILabel>(stamina, "StaminaLabel");
            m_GaugeStamina = GameObjectUtil.FindChildComponentAll<UISprite>(stamina, "gause");
        }

        GameObject jewel = m_BtnContainer.RootObject;
        if (jewel != null)
        {
            m_LabelDia = GameObjectUtil.FindChildComponentAll<UILabel>(jewel, "JewelLabel");
            m_LabelCoin = GameObjectUtil.FindChildComponentAll<UILabel>(jewel, "CoinLabel");

            m_Title = GameObjectUtil.FindChildComponentAll<UILabel>(jewel, "PlayerTitle", true);
            if (m_Title != null)
            {
                // The player title label is looked up only to be hidden.
                m_Title.gameObject.SetActive(false);
            }
            m_ExpQuantity = GameObjectUtil.FindChildComponentAll<UILabel>(jewel, "exp_quantity", true);
            m_ExpGauge = GameObjectUtil.FindChildComponentAll<UISprite>(jewel, "LevelGause", true);
        }

        GameObject toggles = GameObjectUtil.FindChildAll(jewel, "Toggles");
        m_TglGrp = new appToggleGroupController();
        // Creating the group with new means it is never null here; the check has no effect.
        if (m_TglGrp != null)
        {
            m_TglGrp.Initialize(toggles);
            m_TglGrp.SetCloseFlag(true);
        }

        m_UnitBadge = new appUIBadge(GameObjectUtil.FindChildAll(jewel, "BadgeUnit", true));
        m_GachaBadge = new appUIBadge(GameObjectUtil.FindChildAll(jewel, "BadgeGacha", true));
        m_FriendBadge = new appUIBadge(GameObjectUtil.FindChildAll(jewel, "BadgeFriend", true));
        // Gives badges a state as soon as they exist, before the view is first activated.
        BadgeRefresh();

        GameObject terminaltInfo = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "TerminalInfo", true);
        if (terminaltInfo != null)
        {
            m_HourLabel = GameObjectUtil.FindChildComponentAll<UILabel>(terminaltInfo, "HourLabel", true);
            m_MinuteLabel = GameObjectUtil.FindChildComponentAll<UILabel>(terminaltInfo, "MinuteLabel", true);
            m_SeparateLabel = GameObjectUtil.FindChildComponentAll<UILabel>(terminaltInfo, "SeparateLabel", true);
            m_Battery = GameObjectUtil.FindChildComponentAll<UISprite>(terminaltInfo, "BatteryGauge", true);
            if (m_Battery != null)
            {
                // A horizontally filled sprite lets UpdateParam show the battery percentage
                // through fillAmount.
                m_Battery.type = UIBasicSprite.Type.Filled;
                m_Battery.fillDirection = UIBasicSprite.FillDirection.Horizontal;
            }
        }

        // Scene-wide search by name; if "home_BG" is absent, both background references stay null
        // and the background methods do nothing.
        GameObject bg = GameObject.Find("home_BG");
        if (bg != null)
        {
            m_HomeMainBg = GameObjectUtil.FindChildAll(bg, "bg_home_main", true);
            m_HomeDirectionBg = GameObjectUtil.FindChildAll(bg, "bg_staging_main", true);
        }

        SetHomeMainBg();

        m_GachaBlinkObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Tutorial_Blink");
        // The gacha button blinks while the player has no recorded gacha pulls.
        SetGachaBlink(appPlayerPrefs.GetGachaCount() == 0);
    }

    /// <summary>
    /// 他クラスの影響で初回起動時にBlink状態になってない場合があるので、
    /// 外部から呼び出せるようにしている。
    /// </summary>
    public static void SetGachaBlink(bool isActive)
    {
        // Reads the static instance, so it needs a constructed, unreleased view; when it runs from
        // SetupUI, m_OpenClose must already exist.
        if (instance.m_GachaBlinkObj != null)
        {
            if (isActive)
            {
                instance.m_GachaBlinkObj.SetActive(true);
                instance.m_OpenClose.Open(10);
            }
            else
            {
                instance.m_GachaBlinkObj.SetActive(false);
            }
        }
    }

    public void InitializeParam()
    {
        UpdateParam();
    }

    /// <summary>
    /// Refreshes every displayed value from appPlayerPrefs and the device. Each display is written
    /// only when its label or sprite was found.
    /// </summary>
    public void UpdateParam()
    {
        // プレイヤーレベル、名前.
        int rank = appPlayerPrefs.playerData.rank;
        string name = appPlayerPrefs.playerData.name;
        if (m_LabelPlayerLv != null)
        {
            NGUIUtil.SetNumToText(m_LabelPlayerLv, rank);
        }
        if (m_LabelPlayerName != null)
        {
            m_LabelPlayerName.text = name;
        }

        // スタミナ.
        int stamina = appPlayerPrefs.GetStamina() + appPlayerPrefs.playerData.extend_stamina;
        int staminaMax = appPlayerPrefs.GetStaminaMax();
        long staminaTime = appPlayerPrefs.GetStaminaRecoverTimeSec();
        if (m_LabelStaminaAmt != null)
        {
            m_LabelStaminaAmt.text = stamina + " / " + staminaMax;

            m_LabelStaminaAmt.color = stamina > staminaMax ? Color.yellow : Color.white;
        }
        if (m_GaugeStamina != null)
        {
            m_GaugeStamina.fillAmount = (float)stamina / (float)staminaMax;
        }
        if (m_LabelStaminaLeftTime != null)
        {
            // A recovery time of zero or less means nothing is left to recover and the label reads
            // "MAX".
            if (staminaTime <= 0)
            {
                m_LabelStaminaLeftTime.text = "MAX";
            }
            else
            {
                string staminaTimeStr = string.Empty;

                if (m_IsStaminaToFull)
                {
                    // Full-recovery format, for example 3725 seconds gives 1 hour, 2 minutes and 5
                    // seconds, shown as "01:02:05".
                    int timeHour = (int)(staminaTime / 60 / 60);
                    int timeMin = (int)((staminaTime / 60) % 60);
                    int timeSec = (int)(staminaTime % 60);
                    staminaTimeStr = timeHour.ToString("00") + ":"
                            + timeMin.ToString("00") + ":"
                            + timeSec.ToString("00");
                }
                else
                {
                    // Per-point format: the recovery time is reduced modulo the "stmn" constant,
                    // falling back to 180 when that is not positive. For example, 500 modulo 180
                    // gives 140, shown as "02:20".
                    int recoverTimeMin = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "stmn");
                    if (recoverTimeMin <= 0)
                    {
                        recoverTimeMin = 180; //default
                    }
                    int time = (int)(staminaTime % recoverTimeMin);
                    int timeMin = time / 60;
                    int timeSec = time % 60;
                    staminaTimeStr = timeMin.ToString("00") + ":"
                            + timeSec.ToString("00");
                }
                m_LabelStaminaLeftTime.text = staminaTimeStr;
            }
        }

         // ダイヤ.
        int m_OrbAmount = appPlayerPrefs.playerData.totalMoney;

        long coin = appPlayerPrefs.playerData.coin;
        if (m_LabelDia != null)
        {
            NGUIUtil.SetNumToText(m_LabelDia, m_OrbAmount);
        }
        if (m_LabelCoin != null)
        {
            // For example, 12345678901 coins exceeds the cap, so the cap is formatted and a "+" is
            // appended; any amount at or under the cap is shown as is.
            long label_num = COIN_DISP_MAX;
            bool count_max = ((coin > COIN_DISP_MAX) ? true : false);
            if (count_max == false) { label_num = coin; }

            string label_coin = appUIUtil.GetCommaValueString(label_num);
            if (count_max) { label_coin = label_coin + "+"; }
            m_LabelCoin.text = label_coin;
        }
        if(m_ExpQuantity != null)        
        {
            // Both the current and the next rank entry are needed. When either is missing, as when
            // there is no next rank entry, the label shows "0" and the gauge is full.
            appPlayerParam.Rank param = appPlayerParam.GetRank(appPlayerPrefs.playerData.rank);
            appPlayerParam.Rank nextParam = appPlayerParam.GetRank(appPlayerPrefs.playerData.rank + 1);

            if (param != null && nextParam != null)
            {
                // NextExp.
                long nextExp = nextParam.GetExp() - appPlayerPrefs.playerData.experience;
                m_ExpQuantity.text = appUIUtil.GetCommaValueString(  nextExp );

                // ExpGauge.
                nextExp = nextParam.GetExp() - param.GetExp();
                long rankExp = appPlayerPrefs.playerData.experience - param.GetExp();
                if (m_ExpGauge != null)
                {
                    m_ExpGauge.fillAmount = (float)rankExp / (float)nextExp;
                }
            }
            else
            {
                m_ExpQuantity.text = "0";
                if (m_ExpGauge != null)
                {
                    m_ExpGauge.fillAmount = 1.0f;
                }
            }
        }

        // Unity object truthiness: all three labels must exist and not be destroyed.
        if (m_HourLabel && m_MinuteLabel && m_SeparateLabel)
        {
            m_TimeChangeElapsed += sysTimerManager.DeltaTime;
        
            System.DateTime currentDateTime = sysDeviceInfo.GetCurrentDateTime();
            int nowHour = currentDateTime.Hour;
            int nowMinute = currentDateTime.Minute;

            // Updates on a minute change or every half second, so the separator alternates every
            // 0.5 s and the colon blinks once per second. Hours are unpadded; minutes are padded
            // to two digits.
            if (m_CurrentHour != nowHour || m_CurrentMinute != nowMinute || m_TimeChangeElapsed >= CHANGE_TIME_SEPARATE_INTERVAL)
            {
                m_IsDispSparate = !m_IsDispSparate;
                m_SeparateLabel.text = m_IsDispSparate ? ":" : " ";

                m_HourLabel.text = nowHour.ToString();
                m_MinuteLabel.text = nowMinute.ToString("00");

                m_CurrentHour = nowHour;
                m_CurrentMinute = nowMinute;
                m_TimeChangeElapsed = 0.0f;
            }
        }

        // Unity object truthiness; skipped if the gauge was not found or was destroyed.
        if (m_Battery)
        {
            float timer = sysTimerManager.SinceTime;
            // The battery is read at most once every 60 seconds of SinceTime.
            if (m_BatteryCheckTime <= 0 || m_BatteryCheckTime + 60.0f < timer)
            {
                int lv = sysDeviceInfo.GetBattery();
                // The level is treated as a percentage, so 75 gives a fill of 0.75.
                m_Battery.fillAmount = lv * 0.01f;

                Color col = BATTERY_HIGH;
                if (lv <= BATTERY_LOW_LV)
                {
                    col = BATTERY_LOW;
                }
                m_Battery.color = col;
                m_BatteryCheckTime = timer;
            }
        }
    }



    //------------------------------------------------------------

    public void CloseToggle()
    {
        if (m_TglGrp != null)
            m_TglGrp.Close();
    }


    /// <summary>
    /// Each badge is recomputed from cached player data and toggled independently; a badge that was
    /// not found in the prefab is skipped.
    /// </summary>
    public void BadgeRefresh()
    {
        // ユニットのお気に入り強化ポイント.
        if (m_UnitBadge != null)
        {
            bool isActive = false;
            var gameEventDatas = appPlayerPrefs.gameEventDatas;
            if (gameEventDatas != null)
            {
                // Searches for a running event of type GreatSuccessUp with a positive value whose
                // start and end times enclose the current server time.
                var eventData = Array.Find(gameEventDatas,
                    o =>
                    {
                        if (o.type_id != appNetworkElement.DataGameEvent.EventType.GreatSuccessUp) return false;
                        if (o.value <= 0) return false;
                        var currentTime = appNetworkElement.GetCurrentTime();
                        if (currentTime < o.start_at) return false;
                        if (currentTime > o.end_at) return false;
                        return true;
                    }
                );
                // The badge follows IsValidServerId on the found event's type id.
                isActive = appNetworkUtil.IsValidServerId((long)eventData.type_id);
            }
            if (isActive)
            {
                m_UnitBadge.Activate();
            }
            else
            {
                m_UnitBadge.Deactivate();
            }
        }

        // ガチャのポイント.
        if (m_GachaBadge != null)
        {
            bool isActive = false;
            appNetworkElement.DataGachaLineup[] gachLineUp = appPlayerPrefs.gachaLineupDatas;
            if (gachLineUp != null)
            {
                long currentTime = appNetworkElement.GetCurrentTime();

                List<appNetworkElement.DataGachaProduct> gp = new List<appNetworkElement.DataGachaProduct>();

                // Collects products only from lineups whose window contains the current time:
                // start inclusive, end exclusive.
                foreach (var lineUp in gachLineUp)
                {
                    if (lineUp.start_at <= currentTime && currentTime < lineUp.end_at)
                    {
                        if (lineUp.gacha_products != null)
                        {
                            foreach (var product in lineUp.gacha_products)
                            {
                                if (product.consume_item.item_type == 10)
                                {
                                    gp.Add(product);
                                }
                            }
                        }
                    }
                }

                if (gp != null && gp.Count > 0)
                {
                    // Sorted ascending by cost, so gp[0] is the cheapest product.
                    gp.Sort((a, b) => (a.consume_item.cnt - b.consume_item.cnt));

                    appNetworkElement.DataGachaProduct product = gp[0];
                    int num = product.consume_item.cnt;

                    int favoritePoint = appPlayerPrefs.playerData.friend_point;
                    // Number of pulls the player's friend points cover, capped at 99. For example,
                    // 350 points with a cheapest cost of 100 gives 3, shown on the badge.
                    int gachaAlert = (favoritePoint > 0) ? ((int)favoritePoint / num) : 0;
                    gachaAlert = Mathf.Clamp(gachaAlert, 0, 99);
                    if (gachaAlert > 0)
                    {
                        isActive = true;
                        m_GachaBadge.Activate();
                        m_GachaBadge.SetNum(gachaAlert);
                    }
                }
            }
            // Covers every path that did not activate the badge: no lineups, no matching products,
            // or too few points.
            if (!isActive)
            {
                m_GachaBadge.Deactivate();
            }
        }


        // フレンドマーク.
        if (m_FriendBadge != null)
        {
            bool isActive = false;

            var receivedFriendInfos = appPlayerPrefs.receivedFriendDatas;
            // Any pending received friend request lights the badge on its own; the friend list is
            // only scanned when there is none.
            isActive |= (receivedFriendInfos != null && receivedFriendInfos.Length > 0);

            if (!isActive)
            {
                var friends = appPlayerPrefs.GetFriends();
                if (friends != null)
                {
                    foreach (var friend in friends)
                    {
                        // Any single friend flagged as new is enough to light the badge.
                        isActive |= appPlayerPrefs.IsFriendFlagNew(friend.friend_user.id);
                    }
                }
            }

            if (isActive)
            {
                m_FriendBadge.Activate();
            }
            else
            {
                m_FriendBadge.Deactivate();
            }
        }
    }

    public void OpenUI()
    {
        // Open and close use fixed tween ids; the state callbacks call Open and Close without an
        // id.
        if (m_OpenClose != null)
            m_OpenClose.Open(TWEEN_OPEN);
    }
    public void CloseUI()
    {
        if (m_OpenClose != null)
            m_OpenClose.Close(TWEEN_CLOSE);
    }

    /// <summary>
    /// The main and staging backgrounds are shown one at a time by these methods; DisableAllBg
    /// hides both.
    /// </summary>
    public void SetHomeMainBg()
    {
        if (m_HomeMainBg != null) { m_HomeMainBg.SetActive(true); }
        if (m_HomeDirectionBg != null) { m_HomeDirectionBg.SetActive(false); }
    }

    public void SetHomeDirectionBg()
    {
        if (m_HomeMainBg != null) { m_HomeMainBg.SetActive(false); }
        if (m_HomeDirectionBg != null) { m_HomeDirectionBg.SetActive(true); }
    }

    public void DisableAllBg()
    {
        if (m_HomeMainBg != null) { m_HomeMainBg.SetActive(false); }
        if (m_HomeDirectionBg != null) { m_HomeDirectionBg.SetActive(false); }
    }

    //------------------------------------------------------------
    /*!
	  include private functions
	*/
    //------------------------------------------------------------

    // State callback.
    protected override void StateChange(sysStateMachine state)
    {

    }
    // State.Load.Begin.
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The request is stored under "cmnInfo" and read back under that key in StateLoad_End.
        m_Requests.Add("cmnInfo", appAsset.loader.BlockLoadBuiltin(true, "Prefabs/UI/Home/Panel_Home_Top.prefab"));
    }
    // State.Load.Main.
    protected override void StateLoad_Main(sysStateMachine state)
    {
        base.StateLoad_Main(state);

    }
    // State.Load.End.
    protected override void StateLoad_End(sysStateMachine state)
    {
        base.StateLoad_End(state);

        // The container wraps the loaded prefab instance, and all later lookups search under its
        // RootObject.
        m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get("cmnInfo"), GetId());

        // Created before SetupUI because SetupUI calls SetGachaBlink, which opens through this
        // controller.
        m_OpenClose = new appUiOpenCloseController();
        m_OpenClose.Initialize(m_BtnContainer.RootObject);



        // Order matters: buttons and their toggles are bound first, SetupUI then gathers labels
        // and toggles, and InitializeParam fills the labels once.
        SetupButton();
        SetupUI();
        InitializeParam();

        // The panel stays hidden until StateOpen_Begin shows it and starts the open tween.
        m_BtnContainer.RootObject.SetActive(false);
    }

    // State.Open.Begin.
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        m_BtnContainer.RootObject.SetActive(true);
        m_OpenClose.Open();
    }
    // State.Open.Main.
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Polled each frame; the state moves to "main" only once the open tween reports
        // completion.
        if (m_OpenClose.IsOpened)
        {
            state.RequestState("main");
        }
    }
    // State.Open.End.
    protected override void StateOpen_End(sysStateMachine state)
    {
        base.StateOpen_End(state);
    }


    // State.Close.Begin.
    protected override void StateClose_Begin(sysStateMachine state)
    {
        m_OpenClose.Close();
    }
    // State.Close.Main.
    protected override void StateClose_Main(sysStateMachine state)
    {
        // Polled each frame until the close tween finishes, then the state returns to "idle".
        if (m_OpenClose.IsClosed)
        {
            state.RequestState("idle");
        }
    }
    // State.Close.End.
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;
    }

    // State.Main.Begin.
    protected override void StateMain_Begin(sysStateMachine state)
    {
        base.StateMain_Begin(state);
    }
    // State.Main.Main.
    protected override void StateMain_Main(sysStateMachine state)
    {
        // A pending request to open the unit top runs once the home view is absent or in its open
        // state, and the flag is cleared so it runs only once; otherwise it is retried on later
        // frames.
        if (appPlayerPrefs.isOpenUnitTopAtHome)
        {
            // 開けない条件が発生したら開かない.
            appHomeMainView homeMainView = viewController.GetView<appHomeMainView>();
            if (homeMainView == null || homeMainView.isOpenState)
            {
                // Goes through the touch handler, so the on-screen keyboard guard still applies.
                this.OnTouchUnit(null);
                appPlayerPrefs.isOpenUnitTopAtHome = false;
            }
        }
    }    // State.Main.End.


    protected override void StateMain_End(sysStateMachine state)
    {
        base.StateMain_End(state);
    }

}

/*
 * Runs the shop screen. The player can buy orbs, recover stamina, extend the box, buy tickets,
 * follow a banner or close the screen. Loading is a numbered state machine: an optional server
 * time sync, a day-change check, a wait for the atlas, then loading the panel prefab. After that
 * it builds the button container, the open/close controller and the banner root. Opening waits for
 * banners, shows the panel and plays the open animation, and the main state keeps the banners
 * animating. Stamina and box purchases go through a confirmation window whose left button sends a
 * money-use request, with input disabled until the success or error callback turns it back on.
 */
using System;
using UnityEngine;

/// <summary>
/// ショップ.
/// </summary>
public class appShopTopView : sysViewBase
{
    /// <summary>
    /// スタミナ回復パック ID
    /// </summary>
    private const long STAMINA_RECOVER_SHOP_ITEM_ID = 95000100L;

    /// <summary>
    /// ボックス拡張パック ID
    /// </summary>
    private const long BOX_EXTEND_SHOP_ITEM_ID = 95000201L;
    //------------------------------------------------------------------------------
    /// <summary>
    /// イベント定義
    /// </summary>
    //------------------------------------------------------------------------------
    public enum TouchEvent
    {
        /// <summary>
        /// The values are touch event indices, and touchEvent is sized with MAX, so MAX must stay
        /// last and equal the number of handled events: BUY_ORB through CLOSE are indices 0 to 5,
        /// and MAX is 6.
        /// </summary>
        BUY_ORB = 0,
        RECOVER_STM,
        EXTEND_BOX,
        BUY_TICKET,
        BANNER,
        CLOSE,
        MAX
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// メンバ変数宣言
    /// 領域を分けてください
    /// </summary>
    //------------------------------------------------------------------------------
    appUIButtonContainer m_BtnContainerShop = null;                     ///< ボタンコンテナ. ショップ用
    /// <summary>
    /// Created and bound to the panel root in StateLoad_End, and used without null checks by
    /// StateOpen_Main case 20 and the close states, so those states rely on loading having
    /// finished.
    /// </summary>
    appUiOpenCloseController    m_OpenClose     = null;                 ///< 開閉コントローラ
    /// <summary>
    /// Created in Initialize before any state runs and released in Release; every other use is
    /// null-guarded.
    /// </summary>
    appBannerController m_BannerCtrl = null;                      ///< バナーコントローラ

    //------------------------------------------------------------------------------
    /// <summary>
    /// メソッド宣言
    /// 領域を分けてください
    /// </summary>
    //------------------------------------------------------------------------------
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="id">ビュー名</param>
    public appShopTopView(string id) : base(id)
    {

    }

    /// <summary>
    /// Only the banner controller and the touch handler table are prepared here, because the panel
    /// prefab is not loaded yet; buttons are bound to these handlers later, in StateLoad_End.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // バナーコントローラを初期化.
        m_BannerCtrl = new appBannerController();
        m_BannerCtrl.Initialize(20);
        m_BannerCtrl.enableSpriteSnap = true;
        
        // イベント設定.
        SetupTouchEventShop();
    }

    /// <summary>
    /// Runs the base release first, then tears down what this view owns: the open/close reference
    /// is only dropped, the banner controller and button container are released, and the shop atlas
    /// loaded in StateLoad_Begin is unloaded.
    /// </summary>
    public override void Release()
    {
        base.Release();

        if (m_OpenClose != null) {
            m_OpenClose = null;
        }

        if (m_BannerCtrl != null)
        {
            m_BannerCtrl.Release();
            m_BannerCtrl = null;
        }
        
        // ショップ.
        ReleaseShop();

        // アトラスを解放.
        appUIAtlasContainer.instance.Unload("atlas_shop");
    }

    /// <summary>
    /// ショップ削除
    /// </summary>
    public void ReleaseShop()
    {
        // ボタンコンテナ削除.
        if (m_BtnContainerShop != null)
        {
            // Releasing before nulling means a second call to ReleaseShop finds null and does
            // nothing, so Release can call it even after it has already run.
            m_BtnContainerShop.Release();
            m_BtnContainerShop = null;
        }
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// タッチイベント設定. ショップ
    /// </summary>
    //------------------------------------------------------------------------------
    private void SetupTouchEventShop()
    {
        // 登録数設定
        touchEvent.Initialize((int)TouchEvent.MAX);

        // 購入ボタン
        touchEvent.SetProcess(
            (int)sysEventController.EventType.TOUCH,
            TouchEvent.BUY_ORB,
            OnBuyOrb
        );

        // スタミナ回復ボタン
        touchEvent.SetProcess(
            (int)sysEventController.EventType.TOUCH,
            TouchEvent.RECOVER_STM,
            OnRecoverStm
        );
        
        // ボックス拡張ボタン
        touchEvent.SetProcess(
            (int)sysEventController.EventType.TOUCH,
            TouchEvent.EXTEND_BOX,
            OnExtendBox
        );

        // チケット購入ボタン
        touchEvent.SetProcess(
            (int)sysEventController.EventType.TOUCH,
            TouchEvent.BUY_TICKET,
            OnBuyTicket
        );

        // バナータッチ.
        touchEvent.SetProcess(
            (int)sysEventController.EventType.TOUCH,
            TouchEvent.BANNER,
            OnTouchBanner
        );

        // 閉じるボタン
        touchEvent.SetProcess(
            (int)sysEventController.EventType.TOUCH,
            TouchEvent.CLOSE,
            OnClose
        );
    }

    /// <summary>
    /// オーブ購入ボタンタッチ
    /// </summary>
    /// <param name="msg">イベントコントローラからのメッセージ</param>
    /// <returns>入力を排他しない場合はfalse, 排他する場合はtrue</returns>
    private bool OnBuyOrb(sysEventController.Message msg)
    {
        // メンテナンスが近い場合は押下出来ないようにアラートを出す.
        if (appPlayerPrefs.IsNearMaintenanceTime())
        {
            // Near maintenance the player gets an alert window instead of the age verification
            // step, so the purchase flow cannot start.
            appCommonWindowView window = new appCommonWindowView(
                "nearMainte",
                appCommonWindowView.WindowType.SINGLE,
                false
            );
            if (window != null)
            {
                // The text comes from the local ERROR messages. If the set is missing, the window
                // is still pushed, just with no title, message or button label.
                var set = appLocalMessageParam.GetMessageSet(
                                appLocalMessageParam.Category.ERROR,
                                "System",
                                "cant_go_shop"
                            );
                if (set != null)
                {
                    window.SetTitle(set.GetString("title"));
                    window.SetMessage(set.GetString("desc"));
                    window.SetButtonLabel(
                        appLocalMessageParam.GetString(
                            appLocalMessageParam.Category.COMMON,
                            "System",
                            "base",
                            "ok"
                        ),
                        (int)appCommonWindowView.ButtonIndex.SINGLE
                    );
                }
                // Pushed whether or not the message set was found; only a null window skips the
                // push.
                viewController.Push(window.GetId(), window);
            }
        }
        else
        {
            // 年齢確認.
            viewController.ClosePush("ageVeification", new appShopAgeVeificationView("ageVeification", false));
        }

        // The sound plays in both branches, after either the alert or the age verification view
        // has been pushed.
        appSoundManager.instance.PlaySE("btnNext");

        // Every touch handler here returns false, so a touch never claims input exclusively.
        return false;
    }

    /// <summary>
    /// スタミナ回復ボタンタッチ
    /// </summary>
    /// <param name="msg">イベントコントローラからのメッセージ</param>
    /// <returns>入力を排他しない場合はfalse, 排他する場合はtrue</returns>
    private bool OnRecoverStm(sysEventController.Message msg)
    {
        // A two-button confirmation; the actual recovery is deferred to OnRecoverStamina, which
        // runs only if the player picks the left button.
        appCommonWindowView window = new appCommonWindowView(
            "recoverConfirm",
            appCommonWindowView.WindowType.DOUBLE,
            false
        );
        if (window != null)
        {
            var set = appMessageParam.GetMessageSet(
                            appMessageParam.Category.UI,
                            "Shop",
                            "RecoverStamina"
                        );
            if (set != null)
            {
                window.SetTitle(set.GetString("title"));
                window.SetMessage(set.GetString("message"));
                var localSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
                if (localSet != null)
                {
                    // Left is labelled yes and right is labelled no; only the left button gets a
                    // callback, so choosing no just closes the window.
                    window.SetButtonLabel(localSet.GetString("yes"), (int)appCommonWindowView.ButtonIndex.LEFT);
                    window.SetButtonLabel(localSet.GetString("no") , (int)appCommonWindowView.ButtonIndex.RIGHT);
                }
                window.SetOnDoubleLeft(OnRecoverStamina);
                // Unlike OnBuyOrb, the window is pushed only when the message set exists; without
                // it nothing appears, but the sound below still plays.
                viewController.Push(window.GetId(), window);
            }
        }
        
        appSoundManager.instance.PlaySE("btnNext");
        
        return false;
    }

    /// <summary>
    /// ボックス拡張ボタンタッチ
    /// </summary>
    /// <param name="msg">イベントコントローラからのメッセージ</param>
    /// <returns>入力を排他しない場合はfalse, 排他する場合はtrue</returns>
    private bool OnExtendBox(sysEventController.Message msg)
    {
        appCommonWindowView window = null;

        // The current slot count is compared with the max_box constant. For example, 200 slots
        // with max_box 200 gives num >= max, so the player gets the cannot-extend window.
        int num = appPlayerPrefs.playerData.max_char_slot;
        int max = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "max_box");
        
        if (num >= max)
        {
            window = new appCommonWindowView(
                "cannotExtend",
                appCommonWindowView.WindowType.SINGLE,
                false
            );

            if (window != null)
            {
                var set = appMessageParam.GetMessageSet(
                                appMessageParam.Category.UI,
                                "Shop",
                                "ExtendBox"
                            );
                if (set != null)
                {
                    window.SetTitle(set.GetString("cannotTitle"));
                    string msg2 = set.GetString("cannotMsg");
                    // The <n> placeholder in the cannot-extend text receives the current slot
                    // count, for example 200.
                    msg2 = msg2.Replace("<n>", num.ToString());
                    window.SetMessage(msg2);
                }
                window.SetButtonLabel(
                    appLocalMessageParam.GetString(
                        appLocalMessageParam.Category.COMMON,
                        "System",
                        "base",
                        "ok"
                    ),
                    (int)appCommonWindowView.ButtonIndex.SINGLE
                );
                viewController.Push(window.GetId(), window);

                appSoundManager.instance.PlaySE("btnNext");
            }
            // The early return keeps a full box from reaching the confirmation window or the
            // purchase request.
            return false;
        }

        window = new appCommonWindowView(
            "extendConfirm",
            appCommonWindowView.WindowType.DOUBLE,
            false
        );
        if (window != null)
        {
            var set = appMessageParam.GetMessageSet(
                            appMessageParam.Category.UI,
                            "Shop",
                            "ExtendBox"
                        );
            if (set != null)
            {
                window.SetTitle(set.GetString("title"));

                // Example: before 100 and add_box 5 give after 105. The message then shows +5, the
                // cap from max_box, 100 and 105 through the four placeholders.
                int add     = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "add_box");
                var    playerData = appPlayerPrefs.playerData;
                // Same value as num above, read again from the player data.
                int before  = playerData.max_char_slot;
                int after   = before + add;

                string msg2 = set.GetString("message");
                msg2 = msg2.Replace("<add>",    add.ToString());
                msg2 = msg2.Replace("<max>",    max.ToString());
                msg2 = msg2.Replace("<before>", before.ToString());
                msg2 = msg2.Replace("<after>",  after.ToString());
                
                window.SetMessage(msg2);

                var localSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
                if (localSet != null) {
                    window.SetButtonLabel(localSet.GetString("yes"), (int)appCommonWindowView.ButtonIndex.LEFT);
                    window.SetButtonLabel(localSet.GetString("no") , (int)appCommonWindowView.ButtonIndex.RIGHT);
                }
                // The callback takes no arguments, so this binds the parameterless OnExtendBox
                // overload, which sends the purchase request, not this touch handler.
                window.SetOnDoubleLeft(OnExtendBox);
                viewController.Push(window.GetId(), window);
                
                // The sound plays only when the confirmation was actually built and pushed; a
                // missing message set gives neither window nor sound.
                appSoundManager.instance.PlaySE("btnNext");
            }
        }
        return false;
    }
    
    /// <summary>
    /// チケット購入ボタンタッチ
    /// </summary>
    /// <param name="msg">イベントコントローラからのメッセージ</param>
    /// <returns>入力を排他しない場合はfalse, 排他する場合はtrue</returns>
    private bool OnBuyTicket(sysEventController.Message msg)
    {
        // Ticket selection is opened with ClosePush under the id buyTicket, the same call the orb
        // path uses for age verification.
        viewController.ClosePush("buyTicket", new appHomeShopTicketSelectView("buyTicket"));
        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

    /// <summary>
    /// 閉じるボタンタッチ
    /// </summary>
    /// <param name="msg">イベントコントローラからのメッセージ</param>
    /// <returns>入力を排他しない場合はfalse, 排他する場合はtrue</returns>
    private bool OnClose(sysEventController.Message msg)
    {
        // Pops this view and shows the home characters again, which StateOpen_End hid when the
        // shop opened.
        viewController.Pop();
        appSoundManager.instance.PlaySE("btnBack");
        appHomeCharaManager.instance.SetDisp(true);
        return false;
    }

    /// <summary>
    /// スタミナ回復
    /// </summary>
    void OnRecoverStamina()
    {
        // Fetched once and reused for the OK label of whichever alert is shown below.
        var commonSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
        
        var playerData = appPlayerPrefs.playerData;
        // The local named stamina holds totalMoney. A balance of zero or less shows the noneOrb
        // alert and stops before any request is sent.
        int     stamina = playerData.totalMoney;

        if (stamina <= 0) {
            var window = new appCommonWindowView(
                "noneOrb",
                appCommonWindowView.WindowType.SINGLE,
                false
            );
            if (window != null)
            {
                var set = appMessageParam.GetMessageSet(
                                appMessageParam.Category.UI,
                                "Common",
                                "Message"
                            );
                if (set != null)
                {
                    window.SetTitle(set.GetString("noneOrbTitle"));
                    window.SetMessage(set.GetString("noneOrb"));
                }
                if (commonSet != null) {
                    window.SetButtonLabel(commonSet.GetString("ok"), (int)appCommonWindowView.ButtonIndex.SINGLE);
                }
                viewController.Push(window.GetId(), window);
                return;
            }
        }

        var staminaData = appPlayerPrefs.GetStamina();
        var maxData = appPlayerPrefs.GetStaminaMax();
        // Equal counts as full: for example, a stamina of 50 with a max of 50 shows the
        // already-max alert instead of spending orbs.
        if (staminaData >= maxData) {
            var window = new appCommonWindowView(
                "staminaMax",
                appCommonWindowView.WindowType.SINGLE,
                false
            );
            if (window != null)
            {
                var set = appMessageParam.GetMessageSet(
                                appMessageParam.Category.UI,
                                "Shop",
                                "RecoverStamina"
                            );
                if (set != null)
                {
                    window.SetTitle(set.GetString("alreadyMaxTitle"));
                    window.SetMessage(set.GetString("alreadyMax"));
                }
                if (commonSet != null) {
                    window.SetButtonLabel(commonSet.GetString("ok"), (int)appCommonWindowView.ButtonIndex.SINGLE);
                }
                viewController.Push(window.GetId(), window);
                return;
            }
        }

        // Without shop item data there is no id to request, so the method returns without any
        // window or request.
        var shopItemDatas = appPlayerPrefs.shopItemDatas;
        if (shopItemDatas == null) {
            return;
        }
        
        // ショップ情報を取得
        var item = Array.Find(shopItemDatas, i => (i.id == STAMINA_RECOVER_SHOP_ITEM_ID));
        
        // いない場合は抜け.
        if (item.id == 0) {
          // Array.Find gives the element type's default when no entry has the stamina item id, and
          // that case is recognised here by an id of 0.
          return;
        }

        // スタミナ回復のリクエスト.
        appNetElm_MoneyUse elm = new appNetElm_MoneyUse(new appNetElm_MoneyUse.Request() {
          shop_item_id = item.id,
        });
        // Success and error callbacks are attached before the request is queued, so a response
        // always finds its handlers.
        if (elm != null) {
            elm.OnSuccess  = OnRecoverSuccess;
            elm.OnErrBegin = OnRecoverErrorBegin;
            elm.OnError    = OnRecoverError;
        }
        appNetwork.instance.RequestAdd(elm, true);

        // ローディング開始.
        if (!NGUILoading.HasInstance()) {
            // Only one loading overlay exists at a time; if another flow already shows one, it is
            // reused.
            NGUILoading.Create("connecting", true);
        }
        // Input stays disabled until OnRecoverSuccess or OnRecoverError enables it again.
        OnInputDisable();
    }

    // スタミナ回復リクエスト結果.
    void OnRecoverSuccess(appNetworkElement elm)
    {
        // ユーザーデータ更新.
        var res = elm.GetResponse<appNetElm_MoneyUse.Response>();
        // The server's user data replaces and persists the local player data. If the response is
        // null the old data stays, but the success window is still shown.
        if (res != null) {
          // ユーザーデータを格納.
          appPlayerPrefs.playerData = res.user;
          appPlayerPrefs.SavePlayer();
        }

        // ウィンドウを表示.
        var window = new appCommonWindowView(
            "recoverSuccess",
            appCommonWindowView.WindowType.SINGLE,
            false
        );
        if (window != null)
        {
            var set = appMessageParam.GetMessageSet(
                            appMessageParam.Category.UI,
                            "Shop",
                            "RecoverStamina"
                        );
            if (set != null)
            {
                window.SetTitle(set.GetString("successTitle"));
                window.SetMessage(set.GetString("success"));
            }
            // 「OK」ボタン
            var localSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
            if (localSet != null) {
                window.SetButtonLabel(localSet.GetString("ok") , (int)appCommonWindowView.ButtonIndex.SINGLE);
            }
            viewController.Push(window.GetId(), window);
        }

        // ロード削除.
        if (NGUILoading.HasInstance()) {
            // Removes the connecting overlay created in OnRecoverStamina once the result window is
            // up.
            NGUILoading.Destroy();
        }
        // Pairs with the OnInputDisable call made when the request was sent.
        OnInputEnable();
    }

    // スタミナ回復エラー開始.
    void OnRecoverErrorBegin()
    {
        // Only the overlay is removed at the start of an error; input stays disabled until
        // OnRecoverError runs.
        if (NGUILoading.HasInstance()) {
            NGUILoading.Destroy();
        }
    }

    // スタミナ回復エラー受け取り.
    void OnRecoverError(appNetworkElement elm)
    {
        // Re-enables the input disabled in OnRecoverStamina, so the view does not stay locked
        // after a failed request.
        OnInputEnable();
    }

    /// <summary>
    /// ボックス拡張
    /// </summary>
    void OnExtendBox()
    {
        // Only the orb balance is checked here; the slot cap was already checked by the touch
        // handler before the confirmation window appeared.
        var playerData = appPlayerPrefs.playerData;
        int     stamina = playerData.totalMoney;

        if (stamina <= 0) {
            var window = new appCommonWindowView(
                "noneOrb",
                appCommonWindowView.WindowType.SINGLE,
                false
            );
            if (window != null)
            {
                var set = appMessageParam.GetMessageSet(
                                appMessageParam.Category.UI,
                                "Common",
                                "Message"
                            );
                if (set != null)
                {
                    window.SetTitle(set.GetString("noneOrbTitle"));
                    window.SetMessage(set.GetString("noneOrb"));
                }
                var localSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
                if (localSet != null) {
                    window.SetButtonLabel(localSet.GetString("ok"), (int)appCommonWindowView.ButtonIndex.SINGLE);
                }
                viewController.Push(window.GetId(), window);
                return;
            }
        }

        // Same lookup-and-request pattern as stamina recovery, but with the box extension item id
        // and the extend callbacks.
        var shopItemDatas = appPlayerPrefs.shopItemDatas;
        if (shopItemDatas == null) {
            return;
        }
        
        // ショップ情報を取得
        var item = Array.Find(shopItemDatas, i => (i.id == BOX_EXTEND_SHOP_ITEM_ID));
        
        // いない場合は抜け.
        if (item.id == 0) {
          // No shop entry carries the box extension id, so nothing is requested and input stays
          // enabled.
          return;
        }

        // ボックス拡張のリクエスト.
        appNetElm_MoneyUse elm = new appNetElm_MoneyUse(new appNetElm_MoneyUse.Request() {
          shop_item_id = item.id,
        });
        if (elm != null) {
            elm.OnSuccess  = OnExtendSuccess;
            elm.OnErrBegin = OnExtendErrorBegin;
            elm.OnError    = OnExtendError;
        }
        // Queued with the same arguments as the stamina request; the success and error callbacks
        // above decide what happens next.
        appNetwork.instance.RequestAdd(elm, true);

        // ローディング開始.
        if (!NGUILoading.HasInstance()) {
            NGUILoading.Create("connecting", true);
        }
        // Disabled until OnExtendSuccess or OnExtendError runs.
        OnInputDisable();
    }

    // ボックス拡張リクエスト結果.
    void OnExtendSuccess(appNetworkElement elm)
    {
        // ユーザーデータ更新.
        var res = elm.GetResponse<appNetElm_MoneyUse.Response>();
        if (res != null) {
          // ユーザーデータを格納.
          appPlayerPrefs.playerData = res.user;
          appPlayerPrefs.SavePlayer();
        }

        // ウィンドウを表示.
        var window = new appCommonWindowView(
            "extendSuccess",
            appCommonWindowView.WindowType.SINGLE,
            false
        );
        if (window != null)
        {
            var set = appMessageParam.GetMessageSet(
                            appMessageParam.Category.UI,
                            "Shop",
                            "ExtendBox"
                        );
            if (set != null)
            {
                window.SetTitle(set.GetString("successTitle"));

                // Read after playerData was replaced by the response, so the message shows the new
                // slot count, for example 105. If the response was null it shows the old count.
                int num = appPlayerPrefs.playerData.max_char_slot;
                string msg = set.GetString("success");
                msg = msg.Replace("<n>", num.ToString());
                window.SetMessage(msg);
            }
            // 「OK」ボタン
            var localSet = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
            if (localSet != null) {
                window.SetButtonLabel(localSet.GetString("ok") , (int)appCommonWindowView.ButtonIndex.SINGLE);
            }
            viewController.Push(window.GetId(), window);
        }

        // ロード削除.
        if (NGUILoading.HasInstance()) {
            // The connecting overlay from OnExtendBox is removed only after the success window has
            // been pushed.
            NGUILoading.Destroy();
        }
        OnInputEnable();
    }

    // ボックス拡張エラー開始.
    void OnExtendErrorBegin()
    {
        // Only clears the overlay; the input lock is lifted in OnExtendError.
        if (NGUILoading.HasInstance()) {
            NGUILoading.Destroy();
        }
    }

    // ボックス拡張エラー受け取り.
    void OnExtendError(appNetworkElement elm)
    {
        // Restores input after a failed box extension request.
        OnInputEnable();
    }

    /// <summary>
    /// バナータッチ.
    /// </summary>
    private bool OnTouchBanner(sysEventController.Message msg)
    {
        // When the current banner points to orb buying, OnBuyOrb is reused, including its
        // maintenance check and sound. Any other banner is handled by the banner controller
        // itself.
        if (m_BannerCtrl != null)
        {
            if (m_BannerCtrl.GetCurrentParamMoveDest() == appBannerController.MoveDest.buyOrb)
            {
                OnBuyOrb(msg);
            }
            else
            {
                m_BannerCtrl.IsPushed();
            }
        }
        return false;
    }
    /// <summary>
    /// ボタン生成. ショップ用
    /// </summary>
    private void SetupButtonShop()
    {
        // The names must match child objects of the loaded panel. Each one is mapped to an index
        // registered in SetupTouchEventShop, so this must run after CreateButtonContainerShop.
        m_BtnContainerShop.BindButtonToEvent("Close"        , TouchEvent.CLOSE);
        m_BtnContainerShop.BindButtonToEvent("btn_buyOrb"   , TouchEvent.BUY_ORB);
        m_BtnContainerShop.BindButtonToEvent("btn_recoverStm"   , TouchEvent.RECOVER_STM);
        m_BtnContainerShop.BindButtonToEvent("btn_extendBox"   , TouchEvent.EXTEND_BOX);
        m_BtnContainerShop.BindButtonToEvent("btn_buyTicket"   , TouchEvent.BUY_TICKET);

        // バナー.
        m_BtnContainerShop.BindCollider2DToEvent("BannerPanel"    , TouchEvent.BANNER, string.Empty);
    }

    /// <summary>
    /// UI設定. ショップ
    /// </summary>
    private void SetupUIShop()
    {
        // Searches the whole panel hierarchy for a Banner object; if none exists, the banner
        // controller simply has no root.
        if (m_BtnContainerShop != null) {

            GameObject RootObj = GameObjectUtil.FindChildAll(m_BtnContainerShop.RootObject, "Banner");
            if (RootObj != null && m_BannerCtrl != null)
            {
                // バナーコントローラに設定.
                m_BannerCtrl.SetRootObject(RootObj);
            }
        }
    }

    /// <summary>
    /// リソースのロード
    /// </summary>
    private void LoadResourceShop()
    {
        // 共通メニュー画面.
        m_Requests.Add(
            "cmnShop",
            appAsset.loader.LoadBuiltin(
                true,
                "Prefabs/UI/Home/CommonMenu/Panel_CommonShop.prefab"
            )
        );
    }

    /// <summary>
    /// ボタンコンテナのインスタンス生成
    /// </summary>
    /// <param name="rootObj">ルートオブジェクト</param>
    private void CreateButtonContainerShop(GameObject rootObj)
    {
        // 共通メニュー画面.
        m_BtnContainerShop = appUIUtil.SetupButtonContainer(m_Requests.Get("cmnShop"), GetId());
    }

    //==============================================================================
    /// <summary>
    /// ステートマシン処理
    /// </summary>
    //==============================================================================
    /// <summary>
    /// 変更
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateChange(sysStateMachine state)
    {

    }

    /// <summary>
    /// ロード前処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateLoad_Begin(sysStateMachine state)
    {
        // Starts loading the shop atlas; StateLoad_Main case 20 waits for the atlas container to
        // finish before loading the panel prefab.
        appUIAtlasContainer.instance.AtlasLoad("atlas_shop", true);

        // ローディング.
        if (!NGUILoading.HasInstance()) {
            NGUILoading.Create("loading", false);
        }
    }

    /// <summary>
    /// ロード処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateLoad_Main(sysStateMachine state)
    {
        // The steps go 0, then 5 (waiting for time sync), then 10, 20 and 50. Step 100 is used
        // after a day change and matches no case, so loading stops there.
        switch (state.proc) {
        case 0:
            // The server time is adjusted when the time check reports true or a new day has
            // passed; otherwise the sync is skipped and step 10 follows directly.
            if (appNetworkUtil.CheckAbsoluteTimeAndClientTime() || appPlayerPrefs.IsPassNewDay()) {
                appNetElm_AdjustTime elm = new appNetElm_AdjustTime();
                // Step 5 does nothing, so the machine idles there until this end-of-connection
                // callback moves it to 10.
                elm.OnCnctEnd = () =>
                {
                    // 終了後.
                    state.proc = 10;
                };
                appNetwork.instance.RequestAdd(elm);
                state.proc = 5;
            } else {
                state.proc = 10;
            }
            break;

        // 時刻取得待機.
        case 5:
            break;

        // 通信完了.
        case 10:
            // If a new day has passed even after syncing, the title scene is pushed and this
            // view's loading stops at step 100.
            if (appPlayerPrefs.IsPassNewDay()) {
                // 新しい日をまたいでいたら、タイトル画面に戻す.
                sysSceneManager.instance.current.PushScene("title");
                state.proc = 100;
                return;
            }
            state.proc = 20;
            break;

        case 20:
            // Prepare待機.
            if (appUIAtlasContainer.instance.IsBusy()) {
                // Stays at step 20 until the atlas started in StateLoad_Begin is no longer busy.
                break;
            }

            // リソースのロード ※デフォルト.
            LoadResourceShop();

            // The panel request was just registered under cmnShop. From step 50 on, the base class
            // drives the rest of the load every frame.
            state.proc = 50;
            break;

        case 50:
            base.StateLoad_Main(state);
            break;
        }
    }

    /// <summary>
    /// ロード後処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateLoad_End(sysStateMachine state)
    {
        // The button container must exist first, because the open/close controller, the button
        // binding and the banner lookup below all read its root object.
        base.StateLoad_End(state);

        // ボタンコンポーネントの生成 ※デフォルト
        CreateButtonContainerShop(null);

        // 開閉コントローラ生成
        m_OpenClose = new appUiOpenCloseController();

        // 開閉ルートオブジェクトを登録
        m_OpenClose.Initialize(m_BtnContainerShop.RootObject);

        // ボタン生成
        SetupButtonShop();

        // UI設定. ショップ
        SetupUIShop();

        // ホーム画面.
        sysViewLayer home = viewController.GetLayer("homeMain");
        if (home != null) {
            appHomeMainView home2 = home.GetView<appHomeMainView>();
            if (home2 != null) {
                // Makes the home view's background visible behind the shop panel when the home
                // layer and view are present.
                home2.SetBackgroundActive(true);
            }
        }

        // 最初は非アクティブ.
        m_BtnContainerShop.RootObject.SetActive(false);

        // ローディング削除.
        if (NGUILoading.HasInstance()) {
            // Removes the loading overlay created in StateLoad_Begin; the panel itself stays
            // hidden until StateOpen_Main.
            NGUILoading.Destroy();
        }
    }

    /// <summary>
    /// 開く前処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateOpen_Begin(sysStateMachine state)
    {
        // アトラスの情報を削除する.
        if (m_BannerCtrl != null)
		{
			// Clears the previous banner atlas data, selects the shop banners, allows more than
			// one banner and starts loading them behind a loading icon.
			m_BannerCtrl.UnloadAtlas();
			m_BannerCtrl.SetParam(appNetworkElement.DataBanner.DispId.Shop);
			m_BannerCtrl.SetSingleBanner(false);

			// 要求.
			m_BannerCtrl.RequestLoad();

			appUIUtil.StartLoadingIcon();
        }
    }

    /// <summary>
    /// 開く状態
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateOpen_Main(sysStateMachine state)
    {
        // Step 0 waits for banner loading. Step 10 shows the panel, starts the open animation and
        // the banner animation. Step 20 updates the banners each frame until the panel is open,
        // then requests main.
        switch (state.proc)
        {
            case 0:
                if (m_BannerCtrl != null)
				{
                    if (!m_BannerCtrl.IsLoadEnd())
                    {
                        // 中身をロードしていないタイルが存在している.
                        break;
                    }

                    // The icon was started only when a banner controller exists, so it is closed
                    // only under the same condition.
                    appUIUtil.CloseLoadingIcon();
                }

                // ステートを進める.
                state.proc = 10;
                break;
            case 10:
                // UI更新※モックでは開いてから表示　※　ボタンを先に有効化することで反応しない
                if (m_BtnContainerShop != null)
                {
                    // The root was deactivated at the end of loading and becomes visible here,
                    // just before the open animation starts.
                    m_BtnContainerShop.RootObject.SetActive(true);
                }

                // 開く開始
                if (m_OpenClose != null)
                {
                    m_OpenClose.Open();
                }

                if (m_BannerCtrl != null)
                {
                    // セットアップ.
                    m_BannerCtrl.Setup();

                    // ロード完了しているので演出を始める.
                    m_BannerCtrl.SetUpdateSprite(true);
                }

                // ステートを進める.
                state.proc = 20;
                break;
            case 20:
                if(m_BannerCtrl != null)
                {
					m_BannerCtrl.Update();
				}

                // Once the open animation reports finished, the state moves to main, the banner
                // sprite updates driven by this step stop, and step 100 idles until the switch
                // happens.
                if (m_OpenClose.IsOpened)
                {
                    // 開くが終了された時に通り、待機に遷移する。
                    state.RequestState("main");
                    if(m_BannerCtrl != null)
		            {
						// バナー演出更新終了.
					    m_BannerCtrl.SetUpdateSprite(false);
					}
                    state.proc = 100;
                }
                break;
        }
    }

    /// <summary>
    /// 開く後処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateOpen_End(sysStateMachine state)
    {
        // If the home screen queued an input for this view, its touch event is replayed now. For
        // example, a queued EXTEND_BOX runs OnExtendBox as soon as the shop is open. Only the
        // front entry is checked, and it is dequeued only when it matches.
        base.StateOpen_End(state);

        // ホームの項目を開いたときにキューが入っていたら実施する.
        var input = appHomeParams.Instance.GetTopQueue();
        if (input != null && input.viewName == GetId())
        {
            touchEvent.Send(input.touchEvent);
            appHomeParams.Instance.DequeueInput();
        }

        // Hides the home characters while the shop is open; OnClose shows them again.
        appHomeCharaManager.instance.SetDisp(false);
    }

    /// <summary>
    /// 閉じる開始前処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateClose_Begin(sysStateMachine state)
    {
        // Starts the close animation; StateClose_Main polls until it finishes.
        m_OpenClose.Close();
    }

    /// <summary>
    /// 閉じる状態
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateClose_Main(sysStateMachine state)
    {
        // Polled each frame; the view moves to idle only after the close animation has finished.
        if (m_OpenClose.IsClosed)
        {
            state.RequestState("idle");
        }
    }

    /// <summary>
    /// 閉じる終了時処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateClose_End(sysStateMachine state)
    {
        // Marks closing as finished through a flag the base class declares.
        m_CloseEnd = true;
    }

    /// <summary>
    /// メイン開始前処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateMain_Begin(sysStateMachine state)
    {
        base.StateMain_Begin(state);
    }

    /// <summary>
    /// メイン状態
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateMain_Main(sysStateMachine state)
    {
        // Runs the base main processing, then keeps the banners animating for as long as the view
        // stays in main.
        base.StateMain_Main(state);
        
        if(m_BannerCtrl != null)
        {
			// バナー演出更新.
			m_BannerCtrl.Update();
		}
    }

    /// <summary>
    /// メイン終了前処理
    /// </summary>
    /// <param name="state">ステート情報</param>
    override protected void StateMain_End(sysStateMachine state)
    {
        base.StateMain_End(state);
    }
}

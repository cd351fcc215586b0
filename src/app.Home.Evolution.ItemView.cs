/*
 * Shows a panel of evolvable items with their held counts, and lets the player trade a required
 * count of one item for the item it evolves into. After the prefab loads, ObjectSetup pairs each
 * evolution entry with the child button named "btn_" plus its thumbnail. Refresh then fills in
 * names, counts and evolve-animation flags, and ButtonSetup binds the taps. A tap goes to OnItem,
 * which opens a confirmation window and stores the pending request in m_ExchangeData; confirming
 * calls OnItemEvolve, which sends the exchange. The callbacks remove the loading indicator and
 * re-enable input; success also saves the returned player data, shows the result and refreshes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// アイテム進化表示UIクラス
/// </summary>
public class appHomeEvolutionItemView : sysViewBase
{
    /// <summary>
    /// The prefab is loaded as a builtin asset in StateLoad_Begin and stored in m_Requests under
    /// this view's id.
    /// </summary>
    private readonly string PREFAB_NAME = "Prefabs/UI/Unit/Panel_UnitEvolutionItem.prefab";

    // 進化対象アイテムリスト
    private UIItem[] m_Items;
    /// <summary>
    /// Created in StateLoad_End from the loaded prefab. ObjectSetup, ButtonSetup and the open state
    /// all read its RootObject, so they depend on loading having finished.
    /// </summary>
    private appUIButtonContainer m_BtnContainer;
    /// <summary>
    /// Drives the panel's open and close tweens; its IsOpened and IsClosed flags decide when the
    /// open and close states move on.
    /// </summary>
    private appUiOpenCloseController m_OpenClose;
    /// <summary>
    /// Holds the item id and count chosen in OnItem. OnItemEvolve reads it to build the request and
    /// OnExchangeSuccess reads it again; on success it is replaced with a new empty instance.
    /// </summary>
    private appNetworkElement.DataSendBuildupItem m_ExchangeData = new appNetworkElement.DataSendBuildupItem();
    /// <summary>
    /// Filled in OnExchangeSuccess with the evolved item id and a count of 1, then shown as the
    /// icon in the result window.
    /// </summary>
    private appNetworkElement.DataSendBuildupItem m_ResultData = new appNetworkElement.DataSendBuildupItem();

    public appHomeEvolutionItemView(string id)
        : base(id)
    {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // Sizes the touch-event table from TouchEvent.MAX, which is 2 because RETURN and ITEM come
        // before it; any new event value must be placed above MAX to fit.
        touchEvent.Initialize((int)TouchEvent.MAX);

        // 外部参照のプロセス設定
        touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
        // Both handlers are registered in slot 0; ButtonSetup later maps the prefab buttons to
        // these event values.
        touchEvent.SetProcess(0, TouchEvent.ITEM, OnItem);
    }

    /// <summary>
    /// Builds m_Items from the evolution data and needs m_BtnContainer to exist, because it
    /// searches the prefab hierarchy. It ends by refreshing the labels and binding the buttons.
    /// </summary>
    private void ObjectSetup()
    {
        List<UIItem> items = new List<UIItem>();

        var datas = appItemParam.GetEvolutionDatas();

        // A null data array leaves m_Items empty instead of throwing here.
        for (int i = 0; datas!=null && i<datas.Length; i++)
        {
            var d = datas[i];
            if(d==null)
            {
                continue;
            }

            // The button name comes from the thumbnail, e.g. a thumbnail value "abc" looks up a
            // child "btn_abc". Entries without a matching button are skipped and get no row.
            GameObject btn = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "btn_" + d.GetUiThumbnail());
            if(btn == null)
            {
                continue;
            }

            UIItem item = new UIItem();

            // The labels and the animation object may be absent from the prefab; Refresh
            // null-checks each one before using it.
            item.id = d.GetIdToInt();
            item.name = GameObjectUtil.FindChildComponentAll<UILabel>(btn, "MaterialLabel");
            item.cnt = GameObjectUtil.FindChildComponentAll<UILabel>(btn, "NumberLabel");
            item.evolAnim = GameObjectUtil.FindChildAll(btn, "EvolveAnimation");
            items.Add(item);
        }

        m_Items = items.ToArray();

        Refresh();
        ButtonSetup();
    }

    /// <summary>
    /// UIにイベント登録
    /// </summary>
    private void ButtonSetup()
    {
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN, "btnBack");

        // アイテムを取得
        appItemParam.EvolutionData[] datas = appItemParam.GetEvolutionDatas();

        // Binds every evolution entry again, including those ObjectSetup skipped. The id stored on
        // the returned message is what OnItem reads back.
        for (int i=0; i<datas.Length; i++ )
        {
            var msg = m_BtnContainer.BindButtonToEvent("btn_" + datas[i].GetUiThumbnail(), TouchEvent.ITEM);
            if(msg!=null)
            {
                // OnItem looks this value up under the same "id" key, so both names must match.
                msg.values.SetField("id", datas[i].GetIdToInt());
            }
        }
    }

    /// <summary>
    /// 解放
    /// </summary>
    public override void Release()
    {
        base.Release();

        // The null check lets Release run even when loading never built a container; clearing the
        // field makes a second Release skip it.
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }
    }

    /// <summary>
    /// ロード開始
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_NAME));
    }

    /// <summary>
    /// ロード終了
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
        // Everything below depends on the loaded prefab; without a stored request no container,
        // open/close controller or rows are built.
        var info = m_Requests.Get(GetId());
        if (info != null)
        {
            m_BtnContainer = appUIUtil.SetupButtonContainer(info, GetId());

            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(m_BtnContainer.RootObject);

            ObjectSetup();

            // The panel is fully set up and then hidden until StateOpen_Begin activates it.
            m_BtnContainer.RootObject.SetActive(false);
        }
    }

    /// <summary>
    /// 開く開始
    /// </summary>
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // The root is activated before Open so that the open tweens have something visible to
        // animate.
        m_BtnContainer.RootObject.SetActive(true);

        m_OpenClose.Open();

        // Also plays tween group 3 of the open/close tween list; if the prefab lacks that group,
        // this step is skipped.
        NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(3);
        if (group != null) group.Play();
    }

    /// <summary>
    /// 開く時の更新
    /// </summary>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Polled each update; the panel moves to "main" only after the open tween reports it is
        // finished.
        if (m_OpenClose.IsOpened)
        {
            state.RequestState("main");
        }
    }

    /// <summary>
    /// 開く終了
    /// </summary>
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;
    }

    /// <summary>
    /// 閉じる開始
    /// </summary>
    protected override void StateClose_Begin(sysStateMachine state)
    {
        m_OpenClose.Close();
    }

    /// <summary>
    /// 閉じる時の更新
    /// </summary>
    protected override void StateClose_Main(sysStateMachine state)
    {
        // Waits for the close tween before returning to "idle".
        if (m_OpenClose.IsClosed)
        {
            state.RequestState("idle");
        }
    }

    /// <summary>
    /// 閉じる終了
    /// </summary>
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;
    }

    /// <summary>
    /// アイテム選択
    /// </summary>
    private bool OnItem(sysEventController.Message msg)
    {
        sysValue idValue;
        // Taps that carry no "id" field fall through to the final return; every path in this
        // handler returns false.
        if(msg.valueList.TryGetField("id",out idValue))
        {
            // アイテム進化データを探す
            var id = idValue.v_int;
            var evolutionData = appItemParam.GetEvolutionData(id);
            if(evolutionData==null)
            {
                return false;
            }

            // アイテムのデータを取得する
            appNetworkElement.DataItem data;
            // Nothing opens without a held record whose count reaches GetRequireCnt. For example,
            // a requirement of 5 with 4 held returns early.
            if(!appPlayerPrefs.TryGetItemData((int)id,out data))
            {
                return false;
            }
            
            // 持っているアイテムが足りない
            if(data.cnt < evolutionData.GetRequireCnt())
            {
                // ウィンドウで足りない事は表示済み
                return false;
            }

            // 変更する先のアイテムの名称等を表示
            var nextEvolutionData = appItemParam.GetEvolutionData(evolutionData.GetExchangeId());
            // The evolved target must also exist as evolution data, because its name fills
            // "<name02>".
            if(nextEvolutionData == null)
            {
                return false;
            }
            
            appCommonWindowView window = null;
            window = new appCommonWindowView("itemEvolve", appCommonWindowView.WindowType.ICON, false);

            if (window != null)
            {
                var messageSet_ = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Unit", "ItemEvolve");
                if (messageSet_ != null)
                {
                    window.SetTitle(messageSet_.GetString("title"));

                    string message = messageSet_.GetString("message");

                    // Placeholders in the template are filled from the data; for example, a
                    // required count of 5 turns "<num>" into "5".
                    message = message.Replace("<name01>", evolutionData.GetName());
                    message = message.Replace("<name02>", nextEvolutionData.GetName());
                    message = message.Replace("<num>", evolutionData.GetRequireCnt().ToString());

                    window.SetMessage(message);
                }

                {
                    // The same item and count go both to the window's icon list and to
                    // m_ExchangeData, which OnItemEvolve reads after confirmation.
                    appNetworkElement.DataSendBuildupItem sendDataItem = new appNetworkElement.DataSendBuildupItem();
                    sendDataItem.item_id = (int)id;
                    sendDataItem.cnt = evolutionData.GetRequireCnt();
                    window.SetItemParams(new appNetworkElement.DataSendBuildupItem[] { sendDataItem });
                    m_ExchangeData=sendDataItem;
                }

                var commonMessage = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
                if(commonMessage!=null)
                {
                    // Button 0 is labelled "yes" and button 1 "no"; the confirm action is attached
                    // separately through SetOnDoubleLeft.
                    window.SetButtonLabel(commonMessage.GetString( "yes"), 0);
                    window.SetButtonLabel(commonMessage.GetString( "no"), 1);
                }

                // OnItemEvolve is reached only through this window callback.
                window.SetOnDoubleLeft(OnItemEvolve);

                viewController.Push(window.GetId(), window);

                appSoundManager.instance.PlaySE("btnNext", 1.0f);
            }
        }
        return false;
    }

    private void OnItemEvolve()
    {
        // Only the item id is sent; the count stored in m_ExchangeData is not part of the request.
        appNetElm_ItemExchange elm = new appNetElm_ItemExchange(new appNetElm_ItemExchange.Request
        {
            evolution_item_id = m_ExchangeData.item_id,
        });

        if (elm != null)
        {
            elm.OnSuccess = OnExchangeSuccess;
            elm.OnErrBegin = OnExchangeErrorBegin;
            elm.OnError = OnExchangeError;
        }

        // After queuing, a loading indicator is created only if none exists yet. Input stays
        // disabled until the success or error callback runs.
        appNetwork.instance.RequestAdd(elm);
        
        if (NGUILoading.HasInstance() == false)
        {
            NGUILoading.Create("connecting", true);
        }

        OnInputDisable();
    }

    /// <summary>
    /// 交換成功
    /// </summary>
    /// <param name="elm"></param>
    private void OnExchangeSuccess(appNetworkElement elm)
    {
        // When a response arrives, its user replaces the local player data and is saved before
        // Refresh reads the counts.
        appNetElm_ItemExchange.Response response = elm.GetResponse<appNetElm_ItemExchange.Response>();
        if (response!=null)
        { 
            // プレイヤーデータ保存
            appPlayerPrefs.playerData = response.user;
            appPlayerPrefs.SavePlayer();
        }
        
        appCommonWindowView window = new appCommonWindowView( "itemExchange",appCommonWindowView.WindowType.ICON,false);
        if (window != null)
        {
            var messageSet_ = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Unit", "ItemEvolve");
            if (messageSet_ != null)
            {
                window.SetTitle(messageSet_.GetString("resultTitle"));
                // The name shown is the exchange target's: the source is looked up by
                // m_ExchangeData.item_id, then its exchange id is resolved to the target.
                var argData = appItemParam.GetEvolutionData(m_ExchangeData.item_id);
                if (argData != null)
                {
                    int id = argData.GetExchangeId();
                    argData = appItemParam.GetEvolutionData(id);
                    string message = messageSet_.GetString("resultMsg");
                    if ( argData != null)
                    {
                        message = message.Replace("<name>", argData.GetName());

                        m_ResultData.item_id = id;
                        m_ResultData.cnt = 1;
                    }
                    window.SetMessage(message);
                }
            }
            string ok = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
            window.SetButtonLabel(ok, 0);
                
            window.SetItemParams(new appNetworkElement.DataSendBuildupItem[] { m_ResultData }, true);
            viewController.Push(window.GetId(), window);
        }

        // Refresh runs after the save, so counts and evolve animations reflect the new totals.
        Refresh();
     
        // 交換キャッシュ削除
        m_ExchangeData = new appNetworkElement.DataSendBuildupItem();
        
        if (NGUILoading.HasInstance() == true)
        {
            NGUILoading.Destroy();
        }

        OnInputEnable();
    }

    /// <summary>
    /// 交換エラー
    /// </summary>
    private void OnExchangeErrorBegin()
    {
        // OnErrBegin only removes the loader; input is re-enabled afterwards in OnExchangeError.
        if (NGUILoading.HasInstance() == true)
        {
            NGUILoading.Destroy();
        }
    }

    /// <summary>
    /// 交換エラー
    /// </summary>
    /// <param name="elm"></param>
    private void OnExchangeError(appNetworkElement elm)
    {
        OnInputEnable();
    }

    /// <summary>
    /// Re-reads each row's evolution data and held record, then updates its name, count and evolve
    /// animation. It can be called repeatedly and skips null rows.
    /// </summary>
    private void Refresh()
    {
        for(int i=0; m_Items!=null && i<m_Items.Length; i++)
        {
            var item = m_Items[i];
            if(item==null)
            {
                continue;
            }

            // 進化データを取得
            var evolutionData = appItemParam.GetEvolutionData(item.id);

            // アイテムのデータを取得する
            appNetworkElement.DataItem data;
            // The return value is ignored; whether the item is held is judged below by whether the
            // record's item_id is a valid server id.
            appPlayerPrefs.TryGetItemData(item.id, out data);
            
            if (item.name!=null && evolutionData!=null)
            {
                item.name.text = evolutionData.GetName();
            }
            
            if (item.cnt != null)
            {
                if (appNetworkUtil.IsValidServerId(data.item_id))
                {
                    item.cnt.text = data.cnt.ToString();
                }
                else
                {
                    // If the held record's item_id is not a valid server id, the count shows "0".
                    item.cnt.text = "0";
                }
            }
                
            // The animation is driven only when the item is held and evolves into a valid id. For
            // example, a cost of 5 with 7 held turns it on, and 3 held turns it off; in other
            // cases it keeps its current state.
            if (item.evolAnim!=null && evolutionData!=null && appNetworkUtil.IsValidServerId(data.item_id))
            {
                long exchangeId = evolutionData.GetExchangeId();
                int cost = evolutionData.GetRequireCnt();
                if (appNetworkUtil.IsValidServerId(exchangeId))
                {
                    item.evolAnim.SetActive(cost <= data.cnt);
                }
            }
        }
    }

    /// <summary>
    /// One row of the panel: the evolution data id plus its name label, count label and evolve
    /// animation object.
    /// </summary>
    private class UIItem
    {
        /// <summary>
        /// 認識ID
        /// </summary>
        public int id;

        /// <summary>
        /// 名前
        /// </summary>
        public UILabel name;

        /// <summary>
        /// 個数
        /// </summary>
        public UILabel cnt;
        
        public GameObject evolAnim;
    }

    /// <summary>
    /// Touch event ids used as process indices; MAX only gives the count.
    /// </summary>
    private enum TouchEvent
    {
        RETURN,         // 戻る
        ITEM,           // アイテム
        MAX
    }
}

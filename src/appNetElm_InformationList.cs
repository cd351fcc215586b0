/*
 * Fetches the home information lists with a GET to "/information/list" and decodes eight arrays:
 * messages, gacha lineups, shop items, banners, stage and game events, beginner bonuses and
 * telops. The constructor fixes the platform_id query from the Request. OnParseResponse runs the
 * base check, decodes ResultSuccess, and appends the Response to m_Responses.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// お知らせ一覧関連の通信
/// </summary>
public class appNetElm_InformationList : appNetworkElement
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_InformationList(Request req) : base(ConnectType.GET)
    {
        // The Request is serialised here, so platform_id must be set before the element is
        // constructed.
        SetParamDefault(req.ToJson());
    }



// API -----------------------------------------

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/information/list"; } }

    /// <summary>
    /// 通信結果：レスポンス処理
    /// </summary>
    /// <returns>
    /// false 必要なデータが存在しない
    /// </returns>
    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }

        Response wkResponse = ResponseParse<Response>(ResultSuccess);

        if (wkResponse == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(wkResponse);

        return true;
    }



// 通信パラメータ --------------------------------

    /// <summary>
    /// リクエスト
    /// </summary
    public class Request
    {
        /// <summary>
        /// platform_id is always sent, as 0 when the caller leaves it unset.
        /// </summary>
        public int platform_id = 0;
        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            sysJson json = new sysJson();
            json.AddField("platform_id",platform_id);

            return json;
        }
    }

    /// <summary>
    /// レスポンス
    /// </summary
    public class Response : appNetworkElement.IResponse
    {
        public appNetworkElement.DataEventMessage[] event_messages;
        public appNetworkElement.DataGachaLineup[] gacha_lineups;
        public appNetworkElement.DataShopItem[] shop_items;
        public appNetworkElement.DataBanner[] banners;
        public appNetworkElement.DataStageEvent[] stage_events;
        public appNetworkElement.DataGameEvent[] game_events;
        public appNetworkElement.DataBillingProductBeginnerBonus[] beginnerBonus;
        public appNetworkElement.DataTelop[] home_telops;

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            event_messages = null;
            gacha_lineups = null;
            shop_items = null;
            banners = null;
            stage_events = null;
            game_events = null;
            beginnerBonus = null;
            home_telops = null;
        }

        /// <summary>
        /// デコード
        /// </summary>
        public void Decode(System.Collections.IDictionary json)
        {
            // Unlike most Decode methods in these elements, a null dictionary returns silently
            // instead of throwing. The arrays are then left as they were.
            if (json == null)
            {
                return;
            }

            // Each key is read independently through GetSafeList and ParseArrayData, so one absent
            // key does not stop the others from being decoded.
            event_messages = appNetworkElement.ParseArrayData<appNetworkElement.DataEventMessage>(MiniJSONUtil.GetSafeList(json, "event_messages"));
            gacha_lineups  = appNetworkElement.ParseArrayData<appNetworkElement.DataGachaLineup >(MiniJSONUtil.GetSafeList(json, "gacha_lineups"));
            shop_items     = appNetworkElement.ParseArrayData<appNetworkElement.DataShopItem    >(MiniJSONUtil.GetSafeList(json, "shop_items"));
            banners        = appNetworkElement.ParseArrayData<appNetworkElement.DataBanner      >(MiniJSONUtil.GetSafeList(json, "banners"));
            stage_events   = appNetworkElement.ParseArrayData<appNetworkElement.DataStageEvent   >(MiniJSONUtil.GetSafeList(json, "stage_events"));
            game_events    = appNetworkElement.ParseArrayData<appNetworkElement.DataGameEvent    >(MiniJSONUtil.GetSafeList(json, "game_events"));
            // The JSON key "billing_product_beginner_bonuses" lands in the beginnerBonus field.
            beginnerBonus  = appNetworkElement.ParseArrayData<appNetworkElement.DataBillingProductBeginnerBonus>(MiniJSONUtil.GetSafeList(json, "billing_product_beginner_bonuses"));
            home_telops    = appNetworkElement.ParseArrayData<appNetworkElement.DataTelop       >(MiniJSONUtil.GetSafeList(json, "home_telops"));
        }
    }
}

/*
 * Posts a gacha product id and draw count to "/gacha/play" and decodes the resulting user data,
 * characters, obtained ids and items. OnParseResponse departs from the usual pattern in one case:
 * when the base check fails with status 2000, it still parses and stores the Response. It then
 * always returns false. In that case, if nothing was obtained, it rewrites the common status to
 * 10008 so callers see the limit error. Any other base failure returns false without parsing.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ガチャ引く
/// </summary>
public class appNetElm_GachaPlay : appNetworkElement
{
    /// <summary>
    /// サーバーから返るガチャ回数制限ステータス
    /// </summary>
    const int STATUS_GACHA_OVER_LIMIT = 2000;

    /// <summary>
    /// 排出なしの場合に設定するガチャ回数制限エラー
    /// </summary>
    const int ERROR_GACHA_OVER_LIMIT = 10008;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_GachaPlay(Request req) : base(ConnectType.POST)
    {
        // Sets the maintenance count mode to PassClient and the default WWW error status to
        // DefaultWWWErrorTitle, before the parameters are fixed from the Request.
        SetMaintenanceCountProc(MaintenanceCountProc.PassClient);
        m_DefaultWWWErrorStatus = appNetwork.ResultStatus.DefaultWWWErrorTitle;
        SetParamDefault(req.ToJson());
    }



// API -----------------------------------------

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/gacha/play"; } }

    /// <summary>
    /// 通信結果：レスポンス処理
    /// </summary>
    /// <returns>
    /// false 必要なデータが存在しない
    /// </returns>
    public override bool OnParseResponse()
    {
        // Records whether the base failure was the draw-limit status, so parsing can continue and
        // the status can be adjusted later.
        bool overLimitFlg = false;

        // サーバーエラーチェック
        // ガチャ回数制限エラーの場合はエラーが出ても、共通の処理を通さない用に修正
        if (!base.OnParseResponse())
        {
            // Only status 2000 gets past a failed base check; any other failing status, such as
            // 500, returns false at once.
            if (StatusCode == STATUS_GACHA_OVER_LIMIT)
            {
                overLimitFlg = true;
            }
            else
            {
                return false;
            }
        }

        // This runs both on success and in the over-limit case; a null result still ends in
        // UNKNOWN_RESPONSE and false.
        Response wkResponse = ResponseParse<Response>(ResultSuccess);

        if (wkResponse == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(wkResponse);

        // In the over-limit case the Response has already been stored, but the method still
        // returns false.
        if (overLimitFlg)
        {
            // 排出があった場合はステータスを書き換えない
            if (wkResponse.get_user_char_ids == null
                || wkResponse.get_user_char_ids.Length == 0)
            {
                // Status 2000 with get_user_char_ids [5, 7] keeps status 2000. Status 2000 with
                // null or empty ids sets both StatusCode and the common result to 10008. If there
                // is no ResponseCommon, nothing is rewritten.
                appNetworkElement.ResponseCommon wkResCom = this.GetResponse<appNetworkElement.ResponseCommon>();

                if (wkResCom != null)
                {
                    StatusCode = wkResCom.result = ERROR_GACHA_OVER_LIMIT;
                }
            }

            return false;
        }

        return true;
    }



// 通信パラメータ --------------------------------

    /// <summary>
    /// リクエスト
    /// </summary
    public class Request
    {
        /// <summary>
        /// ガチャ商品id
        /// </summary>
        public long gacha_product_id;
        /// <summary>
        /// 回す回数
        /// </summary>
        public long count;

        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            sysJson json = new sysJson();
            // Both values are sent as longs exactly as the caller set them.
            json.AddField("gacha_product_id", gacha_product_id);
            json.AddField("count", count);

            return json;
        }
    }

    /// <summary>
    /// レスポンス
    /// </summary
    public class Response : appNetworkElement.IResponse
    {
        public appNetworkElement.DataUser user;
        public appNetworkElement.DataChara[] user_charas;

        /// <summary>
        /// ガチャの実行結果として追加/更新されたUserCharaのIDの配列
        /// </summary>
        public long[] get_user_char_ids;
        public appNetworkElement.DataItem[] get_user_items;
        public appNetworkElement.DataItem[] bonus_rewards;

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// デコード
        /// </summary>
        public void Decode(System.Collections.IDictionary json)
        {
            if (json == null)
            {
                throw new sysJsonException(this.GetType() + " Decode() >>  json is None");
            }

            user.Parse(MiniJSONUtil.GetSafeDictionary(json, "user"));
            // The "user_chars" key is stored in the user_charas field.
            user_charas = appNetworkElement.ParseArrayData <appNetworkElement.DataChara>(MiniJSONUtil.GetSafeList(json, "user_chars"));

            System.Collections.IList wkIdList = MiniJSONUtil.GetSafeList(json, "get_user_char_ids");

            // For a missing or empty list, get_user_char_ids is not assigned here, and Reset does
            // not clear it. The over-limit branch treats that null or empty state as nothing
            // obtained.
            if (wkIdList != null && wkIdList.Count > 0)
            {
                get_user_char_ids = new long[wkIdList.Count];
                for (int i = 0, max = wkIdList.Count; i < max; i++)
                {
                    // Each element is unboxed as a long, so the list entries must already be boxed
                    // long values.
                    get_user_char_ids[i] = (long)wkIdList[i];
                }
            }

            get_user_items = appNetworkElement.ParseArrayData<appNetworkElement.DataItem>(MiniJSONUtil.GetSafeList(json, "get_user_items"));
            bonus_rewards = appNetworkElement.ParseArrayData<appNetworkElement.DataItem>(MiniJSONUtil.GetSafeList(json, "bonus_rewards"));
        }
    }

// -----------------------------------------------
}

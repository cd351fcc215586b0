/*
 * Posts a uuid and a name to "/user/signup" and decodes the returned user object. The constructor
 * clears m_ApplyNotify and serialises the Request. OnParseResponse runs the base check, parses
 * ResultSuccess, and appends the Response to m_Responses, or sets UNKNOWN_RESPONSE when parsing
 * gives null.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ユーザサインアップ
/// </summary>
public class appNetElm_UserSignup : appNetworkElement
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_UserSignup(Request req) : base(ConnectType.POST)
    {
        // m_ApplyNotify is cleared before the parameters are set, as in the version and master
        // version elements.
        m_ApplyNotify = false;
        SetParamDefault(req.ToJson());
    }



// API -----------------------------------------

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/user/signup"; } }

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
        public string uuid;
        public string name;

        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            sysJson json = new sysJson();
            // Both fields are always added, in this order, with the values the caller supplied.
            json.AddField("uuid", uuid);
            json.AddField("name", name);
            return json;
        }
    }

    /// <summary>
    /// レスポンス
    /// </summary
    public class Response : appNetworkElement.IResponse
    {
        public appNetworkElement.DataUser user;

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

            // A null dictionary has already thrown above, so this line always has a dictionary to
            // read "user" from.
            user.Parse(MiniJSONUtil.GetSafeDictionary(json, "user"));
        }
    }
    // -----------------------------------------------

}

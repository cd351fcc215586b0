/*
 * Posts a session code to "/beldarix/token" and reads back a single token string. The caller fills
 * a Request, and the constructor serialises it straight away through ToJson, so later edits to the
 * Request have no effect. After the reply, OnParseResponse decodes ResultSuccess into a Response
 * and appends it to m_Responses.
 */
using System.Collections;

/// <summary>
/// xflagトークン取得
/// </summary>
public class appNetElm_BeldarixToken : appNetworkElement
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_BeldarixToken(Request req) : base(ConnectType.POST)
    {
        // Sets the default WWW error status for this element to DefaultWWWErrorOk, before the
        // parameters are fixed.
        m_DefaultWWWErrorStatus = appNetwork.ResultStatus.DefaultWWWErrorOk;
        SetParamDefault(req.ToJson());
    }

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/beldarix/token"; } }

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

        // If parsing yields null, the error becomes UNKNOWN_RESPONSE and no Response is stored.
        Response wkResponse = ResponseParse<Response>(ResultSuccess);

        if (wkResponse == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(wkResponse);

        return true;
    }

    /// <summary>
    /// リクエスト
    /// </summary
    public class Request
    {
        const string AUD = "https://api-account.example/connect";
        public string session_code;     /// セッションコード

        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            sysJson json = new sysJson();
            // aud is the same constant on every request; only session_code varies, and it is
            // copied as the caller set it.
            json.AddField("aud", AUD);
            json.AddField("session_code", session_code);

            return json;
        }
    }

    /// <summary>
    /// レスポンス
    /// </summary
    public class Response : appNetworkElement.IResponse
    {
        public string token;    /// トークン

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// デコード
        /// </summary>
        public void Decode(IDictionary json)
        {
            if (json == null)
            {
                throw new sysJsonException(this.GetType() + " Decode() >>  json is None");
            }

            // Reset leaves token as it is, so this assignment is the only place the field is given
            // a value.
            token = MiniJSONUtil.GetSafeString(json, "token");
        }
    }
}

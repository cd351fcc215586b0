/*
 * Performs the same "/version" GET as appNetElm_Version but keeps only status and redirect_host.
 * The constructor fixes the query from the bundle version and the friend code before the element
 * is sent. On reply, OnParseResponse checks the base result, decodes ResultSuccess, and appends
 * the Response to m_Responses for the caller to read back.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// メンテナンスチェック通信(バージョンコピペ)
/// </summary>
public class appNetElm_CheckMaintenance : appNetworkElement
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_CheckMaintenance() : base(ConnectType.GET)
    {
        // いい加減な作り。ほぼバージョン通信のコピペ

        m_ApplyNotify = false;
        // Ignore-error is switched on and m_ApplyNotify is cleared before the parameters are set.
        m_IsIgnoreError = true;

        // Parameters are captured at construction time, so a friend code stored after this point
        // is not sent.
        Request wkRequest = new Request();

        SetParamDefault(wkRequest.ToJson());
    }



// API -----------------------------------------

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/version"; } }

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

        // A failed parse sets ResultError to UNKNOWN_RESPONSE and returns false, leaving
        // m_Responses unchanged.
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
        public string api_version;          // アプリバージョン
        public long friend_code;            // フレンドコード


        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            api_version = sysUtilPlugin.GetBundleVersion("1.0.0");
            friend_code = appPlayerPrefs.GetFriendCode();

            sysJson json = new sysJson();

            json.AddField("api_version", api_version);

            // The friend_code field is added only for positive codes; with a code of -1 or 0, just
            // api_version goes out.
            if (friend_code > 0L)
            {
                json.AddField("friend_code", friend_code);
            }

            return json;
        }
    }

    /// <summary>
    /// レスポンス
    /// </summary
    public class Response : appNetworkElement.IResponse
    {
        public appNetElm_Version.Response.StatusCode status;
        public string redirect_host;

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            status = appNetElm_Version.Response.StatusCode.Normal;
            redirect_host = string.Empty;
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

            // Status is cast straight from the integer, so out-of-range values pass through
            // unchecked.
            status = (appNetElm_Version.Response.StatusCode)MiniJSONUtil.GetSafeInt(json, "status");
            redirect_host = MiniJSONUtil.GetSafeString(json, "redirect_host");
        }
    }
}

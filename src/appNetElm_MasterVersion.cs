/*
 * Requests master file version data with a GET to "/master/version", sending the OS as an integer.
 * The Response keeps the whole successful payload as a sysJson in result, instead of decoding
 * named fields. That wrapping happens in OnParseResponse after the base check and the parse
 * succeed.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// マスターファイルバージョン通信
/// </summary>
public class appNetElm_MasterVersion : appNetworkElement
{
    /// <summary>
    /// オペレーティング・システム定義
    /// </summary>
    public enum OS
    {
        /// <summary>
        /// The values are 0 to 3 in declaration order, so Union is 0 and Windows is 3.
        /// </summary>
        Union = 0,
        Android,
        Ios,
        Windows,
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_MasterVersion(Request req) : base(ConnectType.GET)
    {
        SetMaintenanceCountProc(MaintenanceCountProc.Update);
        m_ApplyNotify = false;
        SetParamDefault(req.ToJson());
    }

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/master/version"; } }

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

        // Decode reads no fields, so this line is what fills the Response: it wraps the full
        // ResultSuccess in a sysJson.
        wkResponse.result = new sysJson(ResultSuccess);

        m_Responses.Add(wkResponse);

        return true;
    }

    /// <summary>
    /// リクエスト
    /// </summary
    public class Request
    {
        public OS os = OS.Windows;
        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            sysJson json = new sysJson(sysJson.Type.OBJECT);
            // The enum is sent as its integer, so the default OS.Windows goes out as 3.
            json.AddField("os", (int)os);

            return json;
        }
    }

    /// <summary>
    /// レスポンス
    /// </summary
    public class Response : appNetworkElement.IResponse
    {
        public sysJson result;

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
            // The null check is the only work here; the payload is captured in OnParseResponse
            // instead.
            if (json == null)
            {
                return;
            }
        }
    }
}

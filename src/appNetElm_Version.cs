/*
 * Sends the launch version check as a GET to "/version", carrying the bundle version and, when
 * positive, the stored friend code. The reply gives a status, a redirect host and a migration
 * state. OnParseResponse runs the base check, decodes ResultSuccess, and appends the Response to
 * m_Responses. The StatusCode enum declared here is also used by the other "/version" elements.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// バージョン通達
/// </summary>
public class appNetElm_Version : appNetworkElement
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_Version(Request req) : base(ConnectType.GET)
    {
        m_ApplyNotify = false;
        SetParamDefault(req.ToJson());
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
        // A false base result is passed straight back, before any decoding.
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
        public string api_version;          // アプリバージョン
        public long friend_code;            // フレンドコード


        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            // ToJson fills api_version and friend_code itself, so values a caller assigns to these
            // fields are overwritten.
            api_version = sysUtilPlugin.GetBundleVersion("1.0.0");
            friend_code = appPlayerPrefs.GetFriendCode();

            sysJson json = new sysJson();

            json.AddField("api_version", api_version);

            // Only positive codes are sent; with no stored code (0), the query holds api_version
            // alone.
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
        /// <summary>
        /// バージョン通達ステータス
        /// </summary>
        public StatusCode status;

        /// <summary>
        /// リダイレクトホスト
        /// </summary>
        public string redirect_host;

        /// 引継ぎステータス
        public appPlayerPrefs.MigrateState migration_status;


        /// <summary>
        /// バージョン通達ステータス
        /// </summary>
        public enum StatusCode
        {
            /// <summary>
            /// The implicit values are 0, 1 and 2, matching the integers the server sends in
            /// "status".
            /// </summary>
            Normal,                 ///<<< 何もしないで良い
            Update,                 ///<<< アップデートを促す
            Submit                  ///<<< 起動を拒否する
        }

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            // These defaults match a reply whose status is 0 and whose migration state is Valid.
            status = StatusCode.Normal;
            redirect_host = string.Empty;
            migration_status = appPlayerPrefs.MigrateState.Valid;
        }

        /// <summary>
        /// デコード
        /// </summary>
        public void Decode(System.Collections.IDictionary json)
        {
            if(json == null)
            {
                throw new sysJsonException(this.GetType() + " Decode() >>  json is None");
            }

            // The integer is cast directly, so a server value of 1 becomes Update, and values
            // above 2 are kept unchecked.
            status = (StatusCode)MiniJSONUtil.GetSafeInt(json, "status");
            redirect_host = MiniJSONUtil.GetSafeString(json, "redirect_host");
            // The migration state is cast from its integer in the same way, without a range check.
            migration_status = (appPlayerPrefs.MigrateState)MiniJSONUtil.GetSafeInt(json, "migration_status");
        }
	}
}

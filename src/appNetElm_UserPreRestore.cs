/*
 * Posts old and new uuids, an account hash and a friend code to "/user/pre_restore". The Request
 * is serialised in the constructor. With no OnParseResponse override or Response class here, reply
 * handling comes entirely from the base class.
 */
using UnityEngine;

/// <summary>
/// ユーザデータ事前引き継ぎ
/// </summary>
public class appNetElm_UserPreRestore : appNetworkElement
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_UserPreRestore(Request req) : base(ConnectType.POST)
    {
        // The Request's fields must be set before construction, since they are read here.
        SetParamDefault(req.ToJson());
    }



// API -----------------------------------------

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/user/pre_restore"; } }



// 通信パラメータ --------------------------------

    /// <summary>
    /// リクエスト
    /// </summary
    public class Request
    {
        public string old_uuid;
        public string new_uuid;
        public string account_hash;
        public long friend_code;

        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            sysJson json = new sysJson();
            json.AddField("old_uuid", old_uuid);
            json.AddField("new_uuid", new_uuid);
            json.AddField("account_hash", account_hash);
            // Unlike the "/version" requests, friend_code is sent even when it is zero.
            json.AddField("friend_code", friend_code);
            return json;
        }
    }

// -----------------------------------------------
}

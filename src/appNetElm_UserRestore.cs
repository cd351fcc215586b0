/*
 * Posts an old and a new uuid to "/user/restore". The constructor sets the maintenance count mode
 * to Update and fixes the parameters from the Request. Reply handling is left entirely to the base
 * class, since there is no override here.
 */
using UnityEngine;

/// <summary>
/// ユーザ引き継ぎ
/// </summary>
public class appNetElm_UserRestore : appNetworkElement
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_UserRestore(Request req) : base(ConnectType.POST)
    {
        // Sets the Update maintenance count mode before the parameters are set.
        SetMaintenanceCountProc(MaintenanceCountProc.Update);
        SetParamDefault(req.ToJson());
    }



// API -----------------------------------------

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/user/restore"; } }



// 通信パラメータ --------------------------------

    /// <summary>
    /// リクエスト
    /// </summary
    public class Request
    {
        public string old_uuid;
        public string new_uuid;

        /// <summary>
        /// sysJson変換
        /// </summary>
        public sysJson ToJson()
        {
            sysJson json = new sysJson();
            json.AddField("old_uuid", old_uuid);
            json.AddField("new_uuid", new_uuid);
            return json;
        }
    }

// -----------------------------------------------
}

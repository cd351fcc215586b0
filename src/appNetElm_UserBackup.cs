/*
 * Posts an account hash to /user/backup with maintenance count handling set to Ignore.
 * OnParseResponse is not overridden, so the base parsing alone decides the result.
 */
using UnityEngine;

/// <summary>
/// /user/backup のレスポンスパーサ
/// バックアップ
/// </summary>
public class appNetElm_UserBackup : appNetworkElement
{
	public class Request
	{
		public string account_hash;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "account_hash", account_hash );

            return json;
        }
    }

	protected override string ApiName	{ get { return "/user/backup"; } }


    public appNetElm_UserBackup( Request req )
        : base( ConnectType.POST )
    {
        SetMaintenanceCountProc( MaintenanceCountProc.Ignore );	// メンテナンスカウント試行を無視します
        SetParamDefault( req.ToJson() );
    }

}

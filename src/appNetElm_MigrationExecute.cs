/*
 * Posts a uuid and a token to /migration/execute with m_ApplyNotify turned off. No response body
 * is decoded, so success depends only on the base parse.
 */
using UnityEngine;

/// <summary>
/// /migration/execute のレスポンスパーサ
/// データ引き継ぎ：実行
/// </summary>
public class appNetElm_MigrationExecute : appNetworkElement
{
	public class Request
	{
		public string uuid;
		public string token;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "uuid", uuid );
            json.AddField( "token", token );

            return json;
        }
    }

	protected override string ApiName	{ get { return "/migration/execute"; } }


    public appNetElm_MigrationExecute( Request req )
        : base( ConnectType.POST )
    {
		m_ApplyNotify = false;
        SetParamDefault( req.ToJson() );
    }

    /// <summary>
    /// Returns the base parse result unchanged and adds nothing to m_Responses.
    /// </summary>
    public override bool OnParseResponse()
    {
        if ( !base.OnParseResponse() )
        {
            return false;
        }
		
		return true;
    }
}

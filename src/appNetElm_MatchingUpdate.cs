/*
 * Posts the nearby-user count to /matching/update and keeps no response data. Before the
 * serialized Request reaches SetParamDefault, the constructor sets HTTP errors to
 * DefaultWWWErrorOk, turns on m_IsIgnoreError and m_IsAdjustTime, and turns off m_ApplyNotify.
 */
using UnityEngine;

/// <summary>
/// /matching/update のレスポンスパーサ
/// 自身のマッチング情報更新
/// </summary>
public class appNetElm_MatchingUpdate : appNetworkElement
{
	public class Request
	{
		public int near_user_count;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "near_user_count", near_user_count );

            return json;
        }
    }


	protected override string ApiName	{ get { return "/matching/update"; } }


    public appNetElm_MatchingUpdate( Request req )
        : base( ConnectType.POST )
    {
        m_DefaultWWWErrorStatus = ResultStatus.DefaultWWWErrorOk;
        m_IsIgnoreError = true;
        m_ApplyNotify = false;
        m_IsAdjustTime = true;
        SetParamDefault( req.ToJson() );
    }

    /// <summary>
    /// Passes the base result through unchanged; no Response object is decoded or added to
    /// m_Responses.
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

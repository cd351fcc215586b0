/*
 * Sends a parameterless POST to /quest/rollback with time adjustment off and decodes the user
 * object from the reply. After the base parse succeeds, the Response is appended to m_Responses. A
 * null decode sets ResultError to UNKNOWN_RESPONSE and returns false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /quest/rollback のレスポンスパーサ
/// クエスト開始前の状態に戻す
/// </summary>
public class appNetElm_QuestRollback : appNetworkElement
{
	public class Response : IResponse
	{
		public DataUser user;

		public Response () {}
		
		public void Reset () {}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
            user.Parse( MiniJSONUtil.GetSafeDictionary( json, "user" ) );
		}
	}

	protected override string ApiName	{ get { return "/quest/rollback"; } }


    public appNetElm_QuestRollback() :
        base( ConnectType.POST )
    {
        m_IsAdjustTime = false;
        // Called with no arguments because this endpoint has no Request type.
        SetParamDefault();
    }

    public override bool OnParseResponse()
    {
        if ( !base.OnParseResponse() )
        {
            return false;
        }
		
		Response res	= ResponseParse<Response>( ResultSuccess );
		if ( res == null )
		{
			ResultError = UNKNOWN_RESPONSE;
			return false;
		}
		m_Responses.Add( res );
		
		return true;
    }
}

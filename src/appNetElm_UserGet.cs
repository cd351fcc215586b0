/*
 * Fetches the user with a parameterless GET to /user/get, with m_ApplyNotify off, and decodes the
 * user object into a Response. OnParseResponse appends that Response to m_Responses when the base
 * parse succeeds. It sets ResultError to UNKNOWN_RESPONSE when decoding gives null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /user/get のレスポンスパーサ
/// ユーザー情報取得通信
/// </summary>
public class appNetElm_UserGet : appNetworkElement
{
	public class Response : IResponse
	{
        public DataUser		user;

		public Response () {}
		
		public void Reset () {}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
            user.Parse(MiniJSONUtil.GetSafeDictionary(json,"user"));
		}
	}

	protected override string ApiName	{ get { return "/user/get"; } }


    /// <summary>
    /// This is the only element in these files that uses ConnectType.GET.
    /// </summary>
    public appNetElm_UserGet() :
        base( ConnectType.GET )
    {
        m_ApplyNotify = false;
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

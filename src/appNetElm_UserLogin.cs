/*
 * Posts a uuid and a push-notification token to /user/login and decodes the user, session id, next
 * day-change time and local data clear count. m_ApplyNotify is turned off for this request. The
 * Response is added to m_Responses after the base parse succeeds, and a null decode sets
 * ResultError to UNKNOWN_RESPONSE.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /user/login のレスポンスパーサ
/// ログイン
/// </summary>
public class appNetElm_UserLogin : appNetworkElement
{
	public class Request
	{
        public string	uuid;
		public string	device_token;	// プッシュ通知用


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "uuid", uuid );
            json.AddField( "device_token", device_token );

            return json;
        }
    }

	public class Response : IResponse
	{
		public DataUser user;
		public string	session_id;	// 以降、通信を行うたびにレスポンスで更新する。
		public long		next_day_at;// 次の日付変更時間
		public int		local_data_clear_cnt;// 端末側が保持してるローカルストレージクリアしてください回数

		public Response () {}
		
		public void Reset () {}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
			// user comes from the nested user dictionary; session_id, next_day_at and
			// local_data_clear_cnt come from top-level keys of the same reply.
			user.Parse( MiniJSONUtil.GetSafeDictionary( json, "user" ) );
			session_id = MiniJSONUtil.GetSafeString( json, "session_id" );
			next_day_at	= MiniJSONUtil.GetSafeLong( json, "next_day_at" );
			local_data_clear_cnt	= MiniJSONUtil.GetSafeInt( json, "local_data_clear_cnt" );
		}
	}

	protected override string ApiName	{ get { return "/user/login"; } }


    public appNetElm_UserLogin( Request req )
        : base( ConnectType.POST )
    {
        m_ApplyNotify = false;
        SetParamDefault( req.ToJson() );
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

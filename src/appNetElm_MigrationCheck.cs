/*
 * Posts a token to /migration/check and decodes the reply into a Response holding a status and an
 * interval. OnParseResponse first lets the base parse run and returns false if it fails. It then
 * decodes through ResponseParse and appends the Response to m_Responses. A null decode sets
 * ResultError to UNKNOWN_RESPONSE and returns false. m_ApplyNotify is turned off for this request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /migration/check のレスポンスパーサ
/// データ引き継ぎ：結果確認
/// </summary>
public class appNetElm_MigrationCheck : appNetworkElement
{
	public class Request
	{
		public string token;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "token", token );

            return json;
        }
    }

	public class Response : IResponse
	{
		public enum Status
		{
			Processing		= 0,	// 処理中
			Success			= 1,	// 成功
			Failure			= 2,	// 失敗
			Critical		= 3,	// 致命的失敗
		}

		public Status	status;
		public int		interval;


		public Response () {}
		
		public void Reset ()
		{
			status = Status.Processing;
			interval = 0;
		}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
			// The integer is cast to Status as is: 0 to 3 map to the named members, and any other
			// value is kept as an unnamed Status.
			status		= (Status)MiniJSONUtil.GetSafeInt( json, "status" );
			interval	= MiniJSONUtil.GetSafeInt( json, "interval" );
		}
	}

	protected override string ApiName	{ get { return "/migration/check"; } }


    public appNetElm_MigrationCheck( Request req )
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

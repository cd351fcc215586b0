/*
 * Posts a shop_item_id to /money/use and decodes the updated user data from the reply. HTTP errors
 * are mapped to DefaultWWWErrorOk. OnParseResponse returns false if the base parse fails, and sets
 * UNKNOWN_RESPONSE and returns false when the decode yields null. Otherwise it appends the
 * Response to m_Responses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /money/use のレスポンスパーサ
/// クリスタル使用
/// </summary>
public class appNetElm_MoneyUse : appNetworkElement
{
	public class Request
	{
		public long shop_item_id;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "shop_item_id", shop_item_id );

            return json;
        }
    }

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
			// Only the nested user dictionary is read; any other keys in the reply are ignored.
			user.Parse( MiniJSONUtil.GetSafeDictionary( json, "user" ) );
		}
	}

	protected override string ApiName	{ get { return "/money/use"; } }


    public appNetElm_MoneyUse( Request req )
        : base( ConnectType.POST )
    {
        m_DefaultWWWErrorStatus = ResultStatus.DefaultWWWErrorOk;	// HTTPエラーの時の挙動指定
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

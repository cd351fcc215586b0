/*
 * Posts a purchase confirmation id and the player's age bracket to /money/check and decodes the
 * reply into a Response. Its state field reuses MoneyCheckState declared in
 * appNetElm_MoneyPurchase, so both endpoints report through the same enum values. Once the base
 * parse succeeds, OnParseResponse decodes through ResponseParse and appends the Response to
 * m_Responses. If decoding gives null, it sets UNKNOWN_RESPONSE and returns false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /money/check のレスポンスパーサ
///課金：結果確認
/// </summary>
public class appNetElm_MoneyCheck : appNetworkElement
{
	public class Request
	{
		public long						confirmation_id;	// 購入確認ID
		public appPlayerPrefs.MoneyLimitAge	age;			// プレイヤーの年代


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "confirmation_id", confirmation_id );
            // age is sent as its integer enum value, not as a name.
            json.AddField( "age", (int)age );

            return json;
        }
    }

	public class Response : IResponse
	{
		public appNetElm_MoneyPurchase.Response.MoneyCheckState state;// 課金チェックの状態
		public int					interval;
		public appNetworkElement.DataUser user;
		public long 				product_id;	// 商品ID


		public Response () {}
		
		public void Reset () {}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
			// The integer state is cast to MoneyCheckState as is; for example 2 reads as COMPLETE
			// and 5 as DUPLICATE_RECEIPT.
			state		= (appNetElm_MoneyPurchase.Response.MoneyCheckState)MiniJSONUtil.GetSafeInt( json, "state" );
			interval	= MiniJSONUtil.GetSafeInt( json, "interval" );
			user.Parse( MiniJSONUtil.GetDictionary( json, "user" ) );
			product_id	= MiniJSONUtil.GetSafeLong( json, "product_id" );
		}
	}

	protected override string ApiName	{ get { return "/money/check"; } }


    public appNetElm_MoneyCheck( Request req )
        : base( ConnectType.POST )
    {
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

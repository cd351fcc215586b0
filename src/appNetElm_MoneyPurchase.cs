/*
 * Submits an in-app purchase receipt to /money/purchase and decodes the check state, the interval
 * before the next check and a confirmation id. ToJson Base64-encodes the receipt and sends
 * platform_id and age as integers alongside the signature. MoneyCheckState is declared here but
 * also used by appNetElm_MoneyCheck's Response, so its numeric values must match what both
 * endpoints return. After a successful base parse, the decoded Response is appended to
 * m_Responses. A null decode sets ResultError to UNKNOWN_RESPONSE and returns false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /money/purchase のレスポンスパーサ
/// 課金
/// </summary>
public class appNetElm_MoneyPurchase : appNetworkElement
{
	public class Request
	{
		public string	receipt;	// レシートデータ
		public appPlayerPrefs.PlatformId	platform_id;// 決済プラットフォームのID
		public string	signature;	// サーバー側で利用するための署名
		public appPlayerPrefs.MoneyLimitAge	age;// プレイヤーの年代


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
			// The receipt's UTF-8 bytes are Base64-encoded, so "ab" is sent as "YWI=";
			// Encoding.GetBytes throws ArgumentNullException when receipt is null.
			string base64 = System.Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes (receipt));
            json.AddField( "receipt", base64 );
            json.AddField( "platform_id", (int)platform_id );
            json.AddField( "signature", signature );
            json.AddField( "age", (int)age );

            return json;
        }
    }

	public class Response : IResponse
	{
		public enum MoneyCheckState
		{
			START			= 0,	// 初期状態
			CHECKING		= 1,	// 決済機関と通信中
			COMPLETE		= 2,	// 課金チェック完了
			FATAL_ERROR		= 3,	// 致命的失敗 状態をリセットして再課金する
			INTERNAL_ERROR	= 4,	// 内部的失敗 再度課金チェックからやり直す
			DUPLICATE_RECEIPT = 5,	// 重複したレシート 再度課金チェックからやり直す
		}

		public MoneyCheckState		state;	// 課金チェックの状態
		public int					interval;// 課金チェックの次の間隔 ミリ秒
		public long					confirmation_id;// 購入確認ID


		public Response () {}
		
		public void Reset () {}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
			state	= (MoneyCheckState)MiniJSONUtil.GetSafeInt( json, "state" );
			interval	= MiniJSONUtil.GetSafeInt( json, "interval" );
			confirmation_id	= MiniJSONUtil.GetSafeLong( json, "confirmation_id" );
		}
	}

	protected override string ApiName	{ get { return "/money/purchase"; } }


    public appNetElm_MoneyPurchase( Request req )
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

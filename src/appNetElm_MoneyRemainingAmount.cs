/*
 * Asks /money/remaining_amount whether spending is limited for the given age bracket and how much
 * remains, decoding both into a Response. HTTP errors are mapped to DefaultWWWErrorOk in the
 * constructor. The Response is appended to m_Responses after the base parse succeeds, and a null
 * decode sets UNKNOWN_RESPONSE.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /money/remaining_amount のレスポンスパーサ
/// 課金上限取得
/// </summary>
public class appNetElm_MoneyRemainingAmount : appNetworkElement
{
	public class Request
	{
		public appPlayerPrefs.MoneyLimitAge	age;// プレイヤーの年代


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "age", (int)age );

            return json;
        }
    }

	public class Response : IResponse
	{
		public bool 				limited;			// 課金に制限があるかどうか // アプリ内課金の決済回数に回数制限があるかどうか(年齢指定による制限)
		public int					remaining;			// 残りの課金可能額 // 0:もう課金不可 1:以上:残額:円

		public Response () {}
		
		/// <summary>
		/// Reset starts from the restrictive side: limited is true and remaining is -1, a value no
		/// decode produces from the documented range.
		/// </summary>
		public void Reset ()
		{
			limited		= true;
			remaining	= -1;
		}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
			limited		= MiniJSONUtil.GetSafeBool( json, "limited" );
			// remaining is read only when limited is true; when it is false the field keeps its
			// previous value, for example -1 after Reset.
			if ( limited )
			{
				remaining	= MiniJSONUtil.GetSafeInt( json, "remaining" );
			}
		}
	}

	protected override string ApiName	{ get { return "/money/remaining_amount"; } }


    public appNetElm_MoneyRemainingAmount( Request req )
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

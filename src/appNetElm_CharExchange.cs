/*
 * Trades characters through a POST to "/char/exchange". It sends an exchange id and, optionally,
 * the user character ids to give up. The updated user and characters are decoded into a Response.
 * OnParseResponse runs the base parse, then records the Response in m_Responses, or sets
 * UNKNOWN_RESPONSE and returns false when parsing yields nothing.
 */
using System;
using System.Collections;

/// <summary>
/// キャラ交換ネットワーク処理.
/// </summary>
public class appNetElm_CharExchange : appNetworkElement
{
	/// <summary>
	/// Request.
	/// </summary>
	public class Request
	{
		/** リクエストパラメータ */
		public int		char_exchange_id;						// 交換ID
		public Int64[]	material_user_char_ids	= null;			// 犠牲になるキャラのユーザーキャラIDの配列

		/// <summary>
		/// JSONに変換.
		/// </summary>
		public sysJson ToJson()
		{
			sysJson json = new sysJson();
			
			json.AddField("char_exchange_id", char_exchange_id);

			// The material array is added only when it holds at least one id. A null or empty
			// array leaves the key out of the body entirely, unlike the combine request.
			if( material_user_char_ids != null && material_user_char_ids.Length > 0 )
			{
				sysJson sendIdsJson = new sysJson(sysJson.Type.ARRAY);
				foreach( Int64 id in material_user_char_ids )
				{
					sendIdsJson.Add(id);
				}
				json.AddField("material_user_char_ids", sendIdsJson);
			}

			return json;
		}
	}


	/// <summary>
	/// Response.
	/// </summary>
	public class Response : appNetworkElement.IResponse
	{
		//============================================
		//保持データ
		//============================================
		public DataUser			user;			//!< 更新したユーザー情報
		public DataChara[]		user_chars;		//!< 更新したキャラクター情報

		//============================================
		//制御
		//============================================
		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
		{
			user_chars = null;
		}

		/// <summary>
		/// Decode.
		/// </summary>
		public void Decode( System.Collections.IDictionary json )
		{
			if(json == null)
			{
				// A null body throws a sysJsonException.
				throw new sysJsonException( GetType() + " Decode() >> " + " json is None" );
			}

			user.Parse( MiniJSONUtil.GetSafeDictionary( json, "user" ) );

			user_chars = ParseArrayData<DataChara>(MiniJSONUtil.GetSafeList(json, "user_chars"));
		}
	}

	//================================================
	// 関数
	//================================================

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appNetElm_CharExchange( Request req ) : base(ConnectType.POST)
	{
		//============================================
		//デフォルト設定
		//============================================
		SetParamDefault( req.ToJson() );
	}

	/// <summary>
	/// API名の取得.
	/// </summary>
	protected override string ApiName
	{
		get { return "/char/exchange"; }
	}

	/// <summary>
	/// レスポンスの解析.
	/// </summary>
	public override bool OnParseResponse()
	{
		//============================================
		//基底クラスの通知
		//============================================
		if( !base.OnParseResponse() )
		{
			return false;
		}

		// A null result fails the element with UNKNOWN_RESPONSE, and nothing is appended.
		Response res =  ResponseParse<Response>( ResultSuccess );
		if(res == null)
		{
			ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		//============================================
		//レスポンスデータの記録
		//============================================
		m_Responses.Add(res);

		return true;
	}
}

/*
 * Sells characters with a POST to "/char/sell". It sends an array of user character ids, and the
 * reply's updated user and remaining characters are decoded into a Response. OnParseResponse runs
 * the base parse, then appends the Response to m_Responses, or sets UNKNOWN_RESPONSE and returns
 * false.
 */
using System;
using System.Collections;

/// <summary>
/// キャラ売却ネットワーク処理.
/// </summary>
public class appNetElm_CharSell : appNetworkElement
{
	/// <summary>
	/// Request.
	/// </summary>
	public class Request
	{
		public Int64[] user_char_ids;			//!< 売却するキャラID

		/// <summary>
		/// JSONに変換.
		/// </summary>
		public sysJson ToJson()
		{
			sysJson json = new sysJson();
			
			sysJson sendIdsJson = new sysJson(sysJson.Type.ARRAY);
			// Each id in user_char_ids is appended in order. The field has no null check, unlike
			// the exchange and mutate requests, so it must be set before ToJson runs.
			foreach( Int64 id in user_char_ids )
			{
				sendIdsJson.Add(id);
			}
			json.AddField("user_char_ids", sendIdsJson);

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
		public DataUser user;					//!< ユーザー情報
		public DataChara[] user_chars;				//!< ユーザーキャラクター情報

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

			// The user data is parsed first, then the character list.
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
	public appNetElm_CharSell( Request req ) : base(ConnectType.POST)
	{
		//============================================
		//デフォルト設定
		//============================================
		// Result.WWW.Error時に自動的に成功扱いにする.
		m_DefaultWWWErrorStatus = ResultStatus.DefaultWWWErrorOk;

		SetParamDefault( req.ToJson() );
	}

	/// <summary>
	/// API名の取得.
	/// </summary>
	protected override string ApiName
	{
		get { return "/char/sell"; }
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

		// ResultSuccess is decoded only after the base class accepts the reply.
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

/*
 * Requests a character evolution with a POST to "/char/evolve". It sends the user character id,
 * the next character id and a pattern id. The updated user and character list come back in a
 * Response, which OnParseResponse appends to m_Responses after the base parse. When the decode
 * yields nothing, it sets UNKNOWN_RESPONSE and returns false.
 */
using System;
using System.Collections;

/// <summary>
/// キャラ進化ネットワーク処理.
/// </summary>
public class appNetElm_CharEvolve : appNetworkElement
{
	/// <summary>
	/// Request.
	/// </summary>
	public class Request
	{
		public Int64 user_char_id;
		public int next_char_id;
		public int pattern_id;

		/// <summary>
		/// JSONに変換.
		/// </summary>
		public sysJson ToJson()
		{
			sysJson json = new sysJson();
			
			json.AddField("user_char_id", user_char_id);
			// next_char_id is widened to Int64 before it is added. pattern_id is passed as an int.
			json.AddField("next_char_id", (Int64)next_char_id);
			json.AddField("pattern_id", pattern_id);
	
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
		public DataUser			user;					//!< 更新したユーザー情報
		public DataChara[]		user_chars;				//!< 更新したキャラ情報

		//============================================
		//制御
		//============================================
		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
		{
			// Reset clears only the character array. The user field is left as it is.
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

			// The user dictionary is decoded first, then the "user_chars" list.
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
	public appNetElm_CharEvolve(Request req)  : base(ConnectType.POST)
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
		get { return "/char/evolve"; }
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

		// ResultSuccess is parsed only after the base class accepts the reply.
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

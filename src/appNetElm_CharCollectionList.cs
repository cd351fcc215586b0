/*
 * Fetches the user's character collection with a POST to "/char_collection/list" that sends no
 * fields. The reply is decoded into an array of collection entries. OnParseResponse runs the base
 * parse, then decodes ResultSuccess and appends the result to m_Responses, or sets
 * UNKNOWN_RESPONSE and returns false.
 */
using System.Collections;

/// <summary>
/// キャラコレクションリスト取得ネットワーク処理.
/// </summary>
public class appNetElm_CharCollectionList : appNetworkElement
{
	/// <summary>
	/// Response.
	/// </summary>
	public class Response : appNetworkElement.IResponse
	{
		//============================================
		//保持データ
		//============================================
		public DataCharaCollection[] user_char_collections;					//!< ユーザーのキャラクター情報コレクション

		//============================================
		//制御
		//============================================
		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
		{
			user_char_collections = null;
		}

		/// <summary>
		/// Decode.
		/// </summary>
		public void Decode( System.Collections.IDictionary json )
		{
			if(json == null)
			{
				// Unlike the achievement responses, a null body throws a sysJsonException. Decode
				// never returns quietly here.
				throw new sysJsonException( GetType() + " Decode() >> " + " json is None" );
			}

			// The array comes from the "user_char_collections" list through ParseArrayData.
			user_char_collections = ParseArrayData<DataCharaCollection>( MiniJSONUtil.GetSafeList(json, "user_char_collections"));
		}
	}

	//================================================
	// 関数
	//================================================

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appNetElm_CharCollectionList() : base(ConnectType.POST)
	{
		//============================================
		//デフォルト設定
		//============================================
		SetParamDefault();
	}

	/// <summary>
	/// API名の取得.
	/// </summary>
	protected override string ApiName
	{
		get { return "/char_collection/list"; }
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

		Response res =  ResponseParse<Response>( ResultSuccess );
		if(res == null)
		{
			// If parsing yields nothing, the element fails and nothing is recorded.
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

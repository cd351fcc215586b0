/*
 * Fetches every user character with a GET to "/char/list" that sends no fields. The reply is
 * decoded into a DataChara array. OnParseResponse defers to the base parse first, then records the
 * Response in m_Responses, or sets UNKNOWN_RESPONSE and returns false.
 */
using System.Collections;

/// <summary>
/// キャラリスト取得ネットワーク処理.
/// </summary>
public class appNetElm_CharList : appNetworkElement
{
	/// <summary>
	/// Response.
	/// </summary>
	public class Response : appNetworkElement.IResponse
	{
		//============================================
		//保持データ
		//============================================
		public DataChara[] user_chars;		//!< ユーザーキャラクター情報

		//============================================
		//制御
		//============================================
		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
		{
			// Clearing the array keeps a reused Response from holding characters from an earlier
			// reply.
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

			// The array comes from the "user_chars" list through ParseArrayData.
			user_chars = ParseArrayData<DataChara>(MiniJSONUtil.GetSafeList(json, "user_chars"));
		}
	}

	//================================================
	// 関数
	//================================================

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appNetElm_CharList()  : base(ConnectType.GET)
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
		get { return "/char/list"; }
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

		// If the parse yields nothing, the element fails and m_Responses is left unchanged.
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

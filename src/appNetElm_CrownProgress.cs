/*
 * Fetches the user's crown achievements with a POST to "/crown/progress" that sends no fields. The
 * reply is decoded into an array of crown achievement records. OnParseResponse runs the base
 * parse, then decodes ResultSuccess and appends the Response to m_Responses. It sets
 * UNKNOWN_RESPONSE and returns false when the decode yields nothing.
 */
using System.Collections;

/// <summary>
/// 王冠マス達成情報処理.
/// </summary>
public class appNetElm_CrownProgress : appNetworkElement
{
	/// <summary>
	/// Response.
	/// </summary>
	public class Response : appNetworkElement.IResponse
	{
		//============================================
		//保持データ
		//============================================
		public DataCrownAchievement[] user_crown_achievements;		//!< ユーザーが達成した王冠データ

		//============================================
		//制御
		//============================================
		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
		{
			// Nulling the array keeps a reused Response from holding records from an earlier
			// reply.
			user_crown_achievements = null;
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

			// The array comes from the "user_crown_achievements" list through ParseArrayData.
			user_crown_achievements = ParseArrayData<DataCrownAchievement>(MiniJSONUtil.GetSafeList(json, "user_crown_achievements"));
		}
	}

	//================================================
	// 関数
	//================================================

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appNetElm_CrownProgress() : base(ConnectType.POST)
	{
		// SetParamDefault is called without a body, and the default WWW error status is left as it
		// is.
		SetParamDefault();
	}

	/// <summary>
	/// API名の取得.
	/// </summary>
	protected override string ApiName
	{
		get { return "/crown/progress"; }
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
			// If nothing is parsed, the element fails and nothing is recorded.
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

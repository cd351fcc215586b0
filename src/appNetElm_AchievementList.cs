/*
 * Fetches the user's achievements and mission progress with a parameterless GET to
 * "/achievement/list". The reply is decoded into two arrays and appended to m_Responses. The flow
 * matches the other network elements: the base parse first, then ResponseParse on ResultSuccess,
 * with UNKNOWN_RESPONSE set when no Response is produced.
 */
using System.Collections;

/// <summary>
/// 実績リスト取得ネットワーク処理.
/// </summary>
public class appNetElm_AchievementList : appNetworkElement
{
	/// <summary>
	/// Response.
	/// </summary>
	public class Response : appNetworkElement.IResponse
	{
		//============================================
		//保持データ
		//============================================
		public DataAchievement[] user_achievements;								//!< ユーザ実績情報
		public DataAchievementProgress[] mission_progress;						//!< ミッション進捗情報

		//============================================
		//制御
		//============================================
		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
		{
			// Both arrays are nulled, so a reused Response holds no lists from an earlier reply.
			user_achievements = null;
			mission_progress = null;
		}

		/// <summary>
		/// Decode.
		/// </summary>
		public void Decode( System.Collections.IDictionary json )
		{
			if(json == null)
			{
				return;
			}
			// The two lists are read independently through GetSafeList and ParseArrayData, each
			// under its own key, "user_achievements" and "mission_progress".
			user_achievements = ParseArrayData<DataAchievement>( MiniJSONUtil.GetSafeList(json, "user_achievements"));
			mission_progress = ParseArrayData<DataAchievementProgress>(MiniJSONUtil.GetSafeList(json, "mission_progress"));
		}
	}

	//================================================
	// 関数
	//================================================

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appNetElm_AchievementList()  : base(ConnectType.GET)
	{
		//============================================
		//デフォルト設定
		//============================================
		// Result.WWW.Error時に自動的に成功扱いにする.
		m_DefaultWWWErrorStatus = ResultStatus.DefaultWWWErrorOk;

		// SetParamDefault gets no argument, since this request sends no fields of its own.
		SetParamDefault();
	}

	/// <summary>
	/// API名の取得.
	/// </summary>
	protected override string ApiName
	{
		get { return "/achievement/list"; }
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
		// If nothing is parsed, the error code is set and false is returned, so no entry is added
		// to m_Responses.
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

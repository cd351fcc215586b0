/*
 * Sends a POST to "/achievement/achieve" carrying one achievement id, and records the decoded
 * reply. The constructor serialises the Request through ToJson into the default parameters. After
 * the base parse succeeds, OnParseResponse decodes ResultSuccess into a Response. It appends the
 * Response to m_Responses, or sets UNKNOWN_RESPONSE and returns false when no Response comes back.
 */
using System;
using System.Collections;

/// <summary>
/// 実績達成ネットワーク処理.
/// </summary>
public class appNetElm_AchievementAchieve : appNetworkElement
{
	/// <summary>
	/// Request.
	/// </summary>
	public class Request
	{
		public Int64 achievement_id;		//!< 実績ID

		/// <summary>
		/// JSONに変換.
		/// </summary>
		public sysJson ToJson()
		{
			sysJson json = new sysJson();
			
			// The body holds a single field, "achievement_id", taken as a 64-bit value.
			json.AddField("achievement_id", achievement_id);
	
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
		public DataAchievement user_achievement;							//!< ユーザ実績情報

		//============================================
		//制御
		//============================================
		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
		{
			
		}

		/// <summary>
		/// Decode.
		/// </summary>
		public void Decode( System.Collections.IDictionary json )
		{
			// A null body returns quietly, leaving the fields as they were, where the character
			// requests throw instead.
			if(json == null)
			{
				return;
			}

			// The user_achievement object is parsed only when the reply has a non-empty
			// dictionary. An absent or empty one leaves the field untouched.
			IDictionary dataAchievement = MiniJSONUtil.GetSafeDictionary(json, "user_achievement");
			if (dataAchievement != null && dataAchievement.Count > 0) {
				user_achievement.Parse (dataAchievement);	
			}
				
			
		}
	}

	//================================================
	// 関数
	//================================================

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appNetElm_AchievementAchieve(Request req) : base(ConnectType.POST)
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
		get { return "/achievement/achieve"; }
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

		// A null Response is treated as a failure. The base parse alone is not enough for
		// OnParseResponse to return true.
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

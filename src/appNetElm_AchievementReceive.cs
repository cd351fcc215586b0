/*
 * Claims an achievement reward with a POST to "/achievement/receive". The request carries the id
 * of the user's achievement record. The reply's updated achievement list and user data are decoded
 * into a Response. OnParseResponse decodes ResultSuccess only after the base class accepts the
 * reply, then appends the Response to m_Responses. If the decode yields nothing, it sets
 * UNKNOWN_RESPONSE and returns false.
 */
using System;
using System.Collections;

/// <summary>
/// 実績報酬受取ネットワーク処理.
/// </summary>
public class appNetElm_AchievementReceive : appNetworkElement
{
	/// <summary>
	/// Request.
	/// </summary>
	public class Request
	{
		public Int64 user_achievement_id;		//!< ユーザー実績情報のID

		/// <summary>
		/// JSONに変換.
		/// </summary>
		public sysJson ToJson()
		{
			sysJson json = new sysJson();
			
			// The key is "user_achievement_id", the user's record id, not the achievement master
			// id sent by the achieve request.
			json.AddField("user_achievement_id", user_achievement_id);
	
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
		public DataAchievement[] user_achievements;							//!< ユーザ実績情報
		public DataUser user;												//!< ユーザ情報

		//============================================
		//制御
		//============================================
		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
		{
			// Only the achievement array is cleared here. The user field is not reset.
			user_achievements = null;
		}

		/// <summary>
		/// Decode.
		/// </summary>
		public void Decode( System.Collections.IDictionary json )
		{
			// A null body returns quietly, where the character requests throw instead.
			if(json == null)
			{
				return;
			}

			user_achievements = ParseArrayData<DataAchievement>(MiniJSONUtil.GetSafeList(json, "user_achievements"));

			// User data is parsed from the "user" dictionary after the achievement list.
			user.Parse (MiniJSONUtil.GetSafeDictionary (json, "user"));
		}
	}

	//================================================
	// 関数
	//================================================
	
	/// <summary>
	/// コンストラクタ.
	/// </summary>
		public appNetElm_AchievementReceive( Request req ) : base(ConnectType.POST)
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
		get { return "/achievement/receive"; }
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

		// A null parse result marks the element as failed with UNKNOWN_RESPONSE.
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

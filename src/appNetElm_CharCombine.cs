/*
 * Sends a limit-break request to "/char/combine" as a POST. It names the target character, the
 * characters used as material and the build-up items. The reply carries the updated user, the
 * changed characters and a great-success flag. ToJson feeds the constructor's default parameters,
 * and OnParseResponse appends the decoded Response to m_Responses once the base parse succeeds.
 */
using System;
using System.Collections;

/// <summary>
/// キャラ限界突破ネットワーク処理.
/// </summary>
public class appNetElm_CharCombine : appNetworkElement
{
	/// <summary>
	/// Request.
	/// </summary>
	public class Request
	{
		/** リクエストパラメータ */
		public Int64	user_char_id;							// 限界突破対象のユーザーキャラID
		public Int64[]	material_user_char_ids;					// 素材とするユーザーキャラIDの配列
		public DataSendBuildupItem[] buildup_items = null;		// 限界突破に必要なアイテムID、個数の配列

		/// <summary>
		/// JSONに変換.
		/// </summary>
		public sysJson ToJson()
		{
			sysJson json = new sysJson();
			
			json.AddField("user_char_id", user_char_id);

			// Both arrays are always sent, even when null or empty. For example, no materials
			// produces "material_user_char_ids": [].
			sysJson sendIdsJson = new sysJson(sysJson.Type.ARRAY);
			if( material_user_char_ids != null && material_user_char_ids.Length > 0 )
			{
				foreach( Int64 id in material_user_char_ids )
				{
					sendIdsJson.Add(id);
				}
			}
			json.AddField("material_user_char_ids", sendIdsJson);

			sysJson buildupItemJson = new sysJson(sysJson.Type.ARRAY);
			if( buildup_items != null && buildup_items.Length > 0 )
			{
				foreach( DataSendBuildupItem item in buildup_items )
				{
					// Each item adds the output of its own Encode to the array, in array order.
					buildupItemJson.Add( item.Encode() );
				}
			}
			json.AddField("buildup_items", buildupItemJson);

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
		public Int32			great_success;	//!< 大成功したかどうか（1:大成功 / 0:通常）

		/** 大成功者表示かどうか (getter) */
		public bool isGreatSuccess
		{
			get
			{
				// Only the value 1 counts as a great success. 0, or any other number, reads as
				// false.
				return ( great_success == 1 );
			}
		}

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
				// A null body throws a sysJsonException rather than leaving the fields unset.
				throw new sysJsonException( GetType() + " Decode() >> " + " json is None" );
			}

			user.Parse( MiniJSONUtil.GetSafeDictionary( json, "user" ) );

			user_chars = ParseArrayData<DataChara>(MiniJSONUtil.GetSafeList(json, "user_chars"));

			// great_success is read with GetSafeInt after the user and character parts have been
			// decoded.
			great_success = MiniJSONUtil.GetSafeInt( json, "great_success" );
		}
	}

	//================================================
	// 関数
	//================================================

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appNetElm_CharCombine( Request req ) : base(ConnectType.POST)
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
		get { return "/char/combine"; }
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
			// If parsing yields nothing, the element reports UNKNOWN_RESPONSE.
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

/*
 * Reports the end of a quest to /quest/finish and decodes the resulting rewards and records.
 * Request.ToJson writes the outcome, counts, drops, clear time, other players' ids and
 * contribution values, adding parties only when there are any. It passes the finished JSON to
 * sysSecurityLog.SetFinishParam before returning it. The constructor maps HTTP errors to
 * DefaultWWWErrorRetryGiveup and sets maintenance count handling to Pass. OnParseResponse still
 * decodes and stores the body when the status code is 10008, but returns false in that case.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /quest/finish のレスポンスパーサ
/// クエスト終了
/// </summary>
public class appNetElm_QuestFinish : appNetworkElement
{
	public class Request
	{
		/// <summary>
		/// The values start at 10 and are sent as integers, so CLEAR goes out as 10 and RETIRE as
		/// 12.
		/// </summary>
		public enum FinishStatus
		{
			CLEAR		= 10,	// クリア
			GAMEOVER	= 11,	// 失敗
			RETIRE		= 12,	// リタイア
		}

		public long user_quest_id;
		public FinishStatus status;
		public int continue_cnt;
		public int crystal_cnt;
		public DataSendGetItem[] drop_items;
		public float clear_time;
		public DataSendFinishUser[] finish_users;
		public int contribute_rank;
		public DataSendParty[] parties;
		public int contribute_point;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "user_quest_id", user_quest_id );
            json.AddField( "status", (int)status );
            json.AddField( "continue_cnt", continue_cnt );
            json.AddField( "crystal_cnt", crystal_cnt );
            // drop_items is always written, as an empty array when the field is null or empty, so
            // the key is always present.
            sysJson node = new sysJson( sysJson.Type.ARRAY );
            if ( drop_items != null && drop_items.Length > 0 )
            {
            	for ( int j = 0, jmax = drop_items.Length; j < jmax; ++ j )
            	{
                	// Each drop item is serialized with EncodeOld, whereas parties below use
                	// Encode.
                	node.Add( drop_items[ j ].EncodeOld() );
            	}
            }
            json.AddField( "drop_items", node );// ドロップしたアイテム
            json.AddField( "clear_time", clear_time );
            node = new sysJson( sysJson.Type.ARRAY );
            if ( finish_users != null && finish_users.Length > 0 )
            {
            	for ( int j = 0, jmax = finish_users.Length; j < jmax; ++ j )
            	{
                	// Only each finishing user's user_id goes into the array, not the whole
                	// object, so two users give a two-number array.
                	node.Add( finish_users[ j ].user_id );	// このクエストに参加した他プレイヤーのユーザID
            	}
            }
            json.AddField( "finish_users", node );
            json.AddField( "contribute_rank", contribute_rank );// 協力クエスト 貢献度順位
            json.AddField( "contribute_point", contribute_point );// 協力クエスト 貢献度スコア
            // parties is left out entirely when null or empty, unlike drop_items and finish_users,
            // which are sent as empty arrays.
            if ( parties != null && parties.Length > 0 )
            {
	            node = new sysJson( sysJson.Type.ARRAY );
            	if ( parties != null && parties.Length > 0 )
            	{
	            	foreach ( DataSendParty sdata in parties )
	            	{
		                node.Add( sdata.Encode() );
	                }
                }
                json.AddField( "parties", node );
            }
			// Called after every field is added, so SetFinishParam receives the same complete
			// object that ToJson returns.
			sysMonoSingleton<sysSecurityLog>.instance.SetFinishParam( json );
            return json;
        }
    }

	public class Response : IResponse
	{
		public DataUser	user;
		public DataChara[] user_chars;
		public int experience;
		public DataQuest user_quest_group;
		public DataShineResultObject shine_result;
		public DataKizunaPoint[] kizuna_points;
		public DataAdhoc adhoc_bonus_result;
		public DataGotBonus got_bonuses;
		public float best_clear_time;		// 自己ベストクリアタイム
		public float clear_time;			// クリアタイム
		public appCommonParam.SpeedClearRank speed_clear_rank;	// 倍速クリア報酬ランク


		public Response () {}
		
		/// <summary>
		/// Only user_chars, experience and kizuna_points are cleared; every other field is left
		/// unchanged.
		/// </summary>
		public void Reset ()
		{
			user_chars		= null;
			experience		= 0;
			kizuna_points	= null;
		}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
            user.Parse(MiniJSONUtil.GetSafeDictionary(json,"user"));
			user_chars = ParseArrayData<DataChara>( MiniJSONUtil.GetSafeList( json, "user_chars" ) );// ユーザが所有するキャラクタ情報情報
			experience = MiniJSONUtil.GetSafeInt( json, "experience" );	// 経験値量
            user_quest_group.Parse(MiniJSONUtil.GetSafeDictionary(json,"user_quest_group"));	// クエスト情報
			// shine_result and adhoc_bonus_result are parsed only when their dictionaries are
			// present and non-empty, so an absent or empty value leaves them as they were.
			IDictionary node = MiniJSONUtil.GetSafeDictionary( json, "shine_result" );
            if ( node != null && node.Count > 0 )
            {
            	shine_result.Parse( node );
            }
			kizuna_points = ParseArrayData<DataKizunaPoint>( MiniJSONUtil.GetSafeList( json, "kizuna_points" ) );
			node = MiniJSONUtil.GetSafeDictionary( json, "adhoc_bonus_result" );			// 不定ボーナスの内容-adhoc_bonusが出現したときのみ入る
            if ( node != null && node.Count > 0 )
            {
				adhoc_bonus_result.Parse( node );
            }
			got_bonuses.Parse( MiniJSONUtil.GetSafeDictionary( json, "got_bonuses" ) );	// 付与されたボーナスアイテム
			best_clear_time		= MiniJSONUtil.GetSafeFloat( json, "best_clear_time" );
	        clear_time			= MiniJSONUtil.GetSafeFloat( json, "clear_time" );
	        speed_clear_rank	= (appCommonParam.SpeedClearRank)MiniJSONUtil.GetSafeInt( json, "speed_clear_rank" );
		}
	}

	protected override string ApiName	{ get { return "/quest/finish"; } }


    public appNetElm_QuestFinish( Request req )
        : base( ConnectType.POST )
    {
        m_IsAdjustTime = false;
        m_DefaultWWWErrorStatus = ResultStatus.DefaultWWWErrorRetryGiveup;
        SetMaintenanceCountProc( MaintenanceCountProc.Pass );	// メンテナンスカウント試行をパスします
        SetParamDefault( req.ToJson() );
    }

    public override bool OnParseResponse()
    {
		bool err = false;// QUEST_NOTFOUNDの場合もレスポンスは解析する
        if ( !base.OnParseResponse() )
        {
        	// 10008 is the only base failure that continues into decoding; any other failure
        	// returns false at once.
        	if ( StatusCode == 10008 )
        	{// ERR_QUEST_NOTFOUND
				err = true;
        	}
        	else
        	{
	            return false;
	        }
        }
		
		Response res	= ResponseParse<Response>( ResultSuccess );
		if ( res == null )
		{
			ResultError = UNKNOWN_RESPONSE;
			return false;
		}
		m_Responses.Add( res );
		
		// In the 10008 case the Response is already in m_Responses, yet false is returned, so a
		// false result can still come with a decoded Response.
		if ( err )
		{
			return false;
		}
		
		return true;
    }

}

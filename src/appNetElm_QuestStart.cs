/*
 * Starts a quest by posting quest ids, weather type, host flag, optional parties and the auto-play
 * flag to /quest/start. The reply is decoded into user, map, weather, drops, crystal counts and
 * items, luck bonuses, the free continue flag and s_val. As with /quest/prepare, the constructor
 * turns time adjustment off, ignores the maintenance count and maps HTTP errors to
 * DefaultWWWErrorRetryHome. The decoded Response is appended to m_Responses once the base parse
 * succeeds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /quest/start のレスポンスパーサ
/// クエスト開始
/// </summary>
public class appNetElm_QuestStart : appNetworkElement
{
	public class Request
	{
		public long user_quest_id;
		public long host_user_quest_id;
		public uint quest_id;
		public int weather_type;
		public bool is_host;
		public DataSendParty[] parties;
		public bool auto_play;

		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "user_quest_id", user_quest_id );
            json.AddField( "host_user_quest_id", host_user_quest_id );
            // The uint quest_id is widened to long, so values above int.MaxValue keep a positive
            // sign.
            json.AddField( "quest_id", (long)quest_id );
            json.AddField( "weather_type", weather_type );
            json.AddField( "is_host", is_host );
            // parties is added only when non-empty; a null or zero-length array leaves the key
            // out, while every other field is always written.
            if ( parties != null && parties.Length > 0 )
            {
	            sysJson node = new sysJson( sysJson.Type.ARRAY );
            	if ( parties != null && parties.Length > 0 )
            	{
	            	foreach ( DataSendParty sdata in parties )
	            	{
        	        	node.Add( sdata.Encode() );
                	}
                }
                json.AddField( "parties", node );
            }
            json.AddField( "auto_play", auto_play );
            return json;
        }
    }

	public class Response : IResponse
	{
		public DataUser user;
		public long user_quest_id;
		public int map_id;
		public DataWeather weather;
		public DataDrop[] drops;
		public int crystal_cnt;
		public int crystal_piece_cnt;
		public DataItem[] crystal_items;
		public DataLuckBonus[] luck_crystal_items;// ビロンド族のキャラが持つ、「クリスタル収得確率アップ」のJP実装の分
		public bool free_continue;	// 不定ボーナス、無料コンティニュー使用未使用
		public int s_val;

		public Response () {}
		
		/// <summary>
		/// Most fields are cleared, but user, weather and luck_crystal_items are left untouched.
		/// </summary>
		public void Reset ()
		{
			user_quest_id		= 0;
			map_id				= 0;
			drops				= null;
			crystal_cnt			= 0;
			crystal_piece_cnt	= 0;
			crystal_items		= null;
			s_val = 0;
			free_continue = false;
		}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
	        user.Parse(MiniJSONUtil.GetSafeDictionary(json,"user"));
			user_quest_id		= MiniJSONUtil.GetSafeLong( json, "user_quest_id" );
			// map_id is read with GetSafeLong and then cast to int, so only its low 32 bits are
			// kept.
			map_id				= (int)MiniJSONUtil.GetSafeLong( json, "map_id" );
			weather.Parse(MiniJSONUtil.GetSafeDictionary(json,"weather"));
			drops				= ParseArrayData<DataDrop>( MiniJSONUtil.GetSafeList( json, "drops" ) ); 
			crystal_cnt			= MiniJSONUtil.GetSafeInt( json, "crystal_cnt" );
			crystal_piece_cnt	= MiniJSONUtil.GetSafeInt( json, "crystal_piece_cnt" );
			crystal_items		= ParseArrayData<DataItem>( MiniJSONUtil.GetSafeList( json, "crystal_items" ) );
			luck_crystal_items	= ParseArrayData<DataLuckBonus>( MiniJSONUtil.GetSafeList( json, "luck_crystal_items" ) );
			free_continue = MiniJSONUtil.GetSafeBool( json, "free_continue" );
            s_val = MiniJSONUtil.GetSafeInt(json, "s_val");
		}
	}

	protected override string ApiName	{ get { return "/quest/start"; } }


    public appNetElm_QuestStart( Request req )
        : base( ConnectType.POST )
    {
        m_IsAdjustTime = false;
        SetMaintenanceCountProc( MaintenanceCountProc.Ignore );	// メンテナンスカウント試行を無視します
        m_DefaultWWWErrorStatus = ResultStatus.DefaultWWWErrorRetryHome;
        SetParamDefault( req.ToJson() );
    }

    public override bool OnParseResponse()
    {
        if ( !base.OnParseResponse() )
        {
            return false;
        }
		
		Response res	= ResponseParse<Response>( ResultSuccess );
		if ( res == null )
		{
			ResultError = UNKNOWN_RESPONSE;
			return false;
		}
		m_Responses.Add( res );
		
		return true;
    }
}

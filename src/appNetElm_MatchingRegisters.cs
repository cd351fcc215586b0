/*
 * Posts the player's position, host name, room id, passcode, quest id and two character ids to
 * /matching/register. The constructor turns on m_IsAdjustTime and serializes the Request once
 * through ToJson for SetParamDefault, so changing the Request afterwards does not change what is
 * sent. No response parsing is overridden.
 */
using UnityEngine;

/// <summary>
/// /matching/register のレスポンスパーサ
/// 自身のマッチング情報登録要求
/// </summary>
public class appNetElm_MatchingRegisters : appNetworkElement
{
	public class Request
	{
		public float latitude;
		public float longitude;
		public string hostname;
		public string room_id;
		public string passcode;
		public int quest_id;
		public long user_char_id;
		public long team_luck_user_char_id;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "latitude", latitude );
            json.AddField( "longitude", longitude );
            json.AddField( "hostname", hostname );
            json.AddField( "room_id", room_id );
            json.AddField( "passcode", passcode );
            // quest_id is an int and is cast to long here, the same type as the two character ids.
            json.AddField( "quest_id", (long)quest_id );
            json.AddField( "user_char_id", user_char_id );
            json.AddField( "team_luck_user_char_id", team_luck_user_char_id );

            return json;
        }
    }


	protected override string ApiName	{ get { return "/matching/register"; } }


    public appNetElm_MatchingRegisters( Request req )
        : base( ConnectType.POST )
    {
        m_IsAdjustTime = true;
        SetParamDefault( req.ToJson() );
    }
}

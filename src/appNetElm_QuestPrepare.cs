/*
 * Posts a quest id to /quest/prepare and decodes the user quest id from the reply. The Response is
 * appended to m_Responses when the base parse succeeds. The constructor turns time adjustment off,
 * ignores the maintenance count and maps HTTP errors to DefaultWWWErrorRetryHome.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /quest/prepare のレスポンスパーサ
/// クエスト 準備
/// </summary>
public class appNetElm_QuestPrepare : appNetworkElement
{
	public class Request
	{
		public uint quest_id;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            // quest_id is a uint widened to long, which holds every uint value: 4294967295 stays
            // 4294967295 instead of turning negative as an int cast would.
            json.AddField( "quest_id", (long)quest_id );
            return json;
        }
    }

	public class Response : IResponse
	{
		public long	user_quest_id;

		public Response () {}
		
		public void Reset ()
		{
            user_quest_id = 0;
		}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
			user_quest_id = MiniJSONUtil.GetSafeLong( json, "user_quest_id" );
		}
	}

	protected override string ApiName	{ get { return "/quest/prepare"; } }


    public appNetElm_QuestPrepare( Request req )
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

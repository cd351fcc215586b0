/*
 * Posts a continue for a quest to /quest/continue and decodes the updated user and the server's
 * continue count. The request carries the user quest id, the continue count and whether a free
 * continue is used. Before setting the parameters, the constructor turns time adjustment off, sets
 * maintenance count handling to Ignore and maps HTTP errors to DefaultWWWErrorRetryTitle. The
 * decoded Response is appended to m_Responses once the base parse succeeds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /quest/continue のレスポンスパーサ
/// クエスト：コンティニュー
/// </summary>
public class appNetElm_QuestContinue : appNetworkElement
{
	public class Request
	{
		public long user_quest_id;
		public int continue_cnt;
		public bool use_free_continue;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "user_quest_id", user_quest_id );
            json.AddField( "continue_cnt", continue_cnt );
            json.AddField( "use_free_continue", use_free_continue );

            return json;
        }
    }

	public class Response : IResponse
	{
		public DataUser	user;
		public int continue_cnt;


		public Response () {}
		
		public void Reset () {}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
            user.Parse(MiniJSONUtil.GetSafeDictionary(json,"user"));
			// continue_cnt is taken from the reply, not copied from the Request, so it holds the
			// count the server returned.
			continue_cnt = MiniJSONUtil.GetSafeInt( json, "continue_cnt" ); 
		}
	}

	protected override string ApiName	{ get { return "/quest/continue"; } }


    public appNetElm_QuestContinue( Request req )
        : base( ConnectType.POST )
    {
        m_IsAdjustTime = false;
        SetMaintenanceCountProc( MaintenanceCountProc.Ignore );
        m_DefaultWWWErrorStatus = ResultStatus.DefaultWWWErrorRetryTitle;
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

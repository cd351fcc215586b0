/*
 * Posts a user quest id to /quest/resume and decodes the reply into a DataResume. The decoded
 * Response goes into m_Responses after the base parse succeeds, and a null decode sets
 * UNKNOWN_RESPONSE. No connection flags are changed from the base defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /quest/resume のレスポンスパーサ
/// 中断クエスト再開
/// </summary>
public class appNetElm_QuestResume : appNetworkElement
{
	public class Request
	{
		public long user_quest_id;


		public Request ()
        {
        }

        public sysJson ToJson ()
        {
            sysJson json = new sysJson();
            json.AddField( "user_quest_id", user_quest_id );

            return json;
        }
    }

	public class Response : IResponse
	{
		public DataResume resume;

		public Response () {}
		
		public void Reset () {}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
			// The whole reply dictionary is handed to resume.Parse rather than a nested key, so
			// DataResume reads its fields from the top level.
			resume.Parse(json);
		}
	}

	protected override string ApiName	{ get { return "/quest/resume"; } }


    public appNetElm_QuestResume( Request req )
        : base( ConnectType.POST )
    {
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

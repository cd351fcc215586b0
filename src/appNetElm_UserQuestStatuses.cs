/*
 * Requests the player's quest group list with a parameterless POST to /user/quest_statuses and
 * decodes it into an array of DataQuest. The Response is appended to m_Responses after the base
 * parse succeeds. If decoding yields null, ResultError is set to UNKNOWN_RESPONSE.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// /user/quest_statuses のレスポンスパーサ
/// クエスト情報一覧取得
/// </summary>
public class appNetElm_UserQuestStatuses : appNetworkElement
{
	public class Response : IResponse
	{
		public DataQuest[] user_quest_groups;

		public Response () {}
		
		public void Reset ()
		{
			user_quest_groups = null;
		}

		public void Decode ( IDictionary json )
		{
			if ( json == null )
			{
				throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			}
            user_quest_groups = ParseArrayData<DataQuest>( MiniJSONUtil.GetSafeList( json, "user_quest_groups" ) );
		}
	}

	protected override string ApiName	{ get { return "/user/quest_statuses"; } }


    public appNetElm_UserQuestStatuses() :
        base( ConnectType.POST )
    {
        SetParamDefault();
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

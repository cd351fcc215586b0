/*
 * Sends a parameterless POST to /matching/sustain, with m_IsIgnoreError explicitly set to false.
 */
using UnityEngine;

public class appNetElm_MatchingSustain : appNetworkElement
{
	protected override string ApiName	{ get { return "/matching/sustain"; } }


    public appNetElm_MatchingSustain () :
        base( ConnectType.POST )
    {
        m_IsIgnoreError = false;
        SetParamDefault();
    }
}

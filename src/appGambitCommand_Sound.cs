/// <summary>
/// Plays the sound named by m_Name. SE plays through the global sound manager. VOICE plays through
/// the element's owner, or through the global manager when there is no owner. The name is saved
/// under "name", copied between instances and shown as the command's value.
/// </summary>
public class appGambitCommand_Sound : appGambitCommand
{
	private string	m_Name		= string.Empty;

	public appGambitCommand_Sound() : base()
	{
	}

	public override bool hasValue
	{
		get { return true; }
	}

	public override string ToValueString()
	{
		return m_Name;
	}

	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );

		appGambitCommand_Sound	c = cmd as appGambitCommand_Sound;
		if( c != null )
		{
			m_Name	= c.m_Name;
		}
	}

	public override void Execute( appObjectElement element )
	{
		// Only the SE and VOICE rows create this class; any other type reaching here plays
		// nothing.
		switch( m_Type )
		{
			case appGambitCommand.Type.SE:
				appSoundManager.instance.PlaySE( m_Name );
				break;

			case appGambitCommand.Type.VOICE:
				appObject	owner = element.GetOwner();
				if( owner != null )
				{
					owner.PlayVOICE( m_Name );
				}
				else
				{
					appSoundManager.instance.PlayVOICE( m_Name );
				}
				break;
		}
	}

	/**
	 *	ガンビットセーブ用
	 *	セーブデータをJSON化する
	 */
	public override sysJson Encode()
	{
		sysJson	json = base.Encode();
		json.AddField( "name", m_Name );
		return	json;
	}

	/**
	 *	ガンビットセーブ用
	 *	JSONからロード
	 */
	public override void Decode( System.Collections.IDictionary json )
	{
		if( json == null || json.Count == 0 ) return;

		m_Name	= MiniJSONUtil.GetSafeString( json, "name" );
	}
};

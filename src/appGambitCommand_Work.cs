/**
 *	ワーク
 */
public class appGambitCommand_Work : appGambitCommand
{
	/// <summary>
	/// The work slot, taken from the table row's ivalue in Initialize, so WORK3 gives 2. Encode
	/// does not save it; only Initialize and Copy set it.
	/// </summary>
	private int		m_Index;
	/// <summary>
	/// The value written to the slot, saved and loaded under "value".
	/// </summary>
	private int		m_Value;

	public appGambitCommand_Work() : base()
	{
	}

	public override bool hasValue
	{
		get { return true; }
	}

	public override string ToValueString()
	{
		return m_Value.ToString();
	}

	/**
	 *	初期化
	 */
	public override void Initialize( appGambit gambit, appGambitCommand.Type type, TableInfo info )
	{
		base.Initialize( gambit, type, info );
		m_Index	= info.ivalue;
	}

	/**
	 *	複製
	 */
	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );

		appGambitCommand_Work	c = cmd as appGambitCommand_Work;
		if( c != null )
		{
			m_Index	= c.m_Index;
			m_Value	= c.m_Value;
		}
	}

	public override void Execute( appObjectElement element )
	{
		// Writes into the owning gambit, not the element. With m_Index 2 and m_Value 5 this calls
		// SetWork(2, 5), and running it again writes the same pair.
		m_Owner.SetWork( m_Index, m_Value );
	}

	/**
	 *	ガンビットセーブ用
	 *	セーブデータをJSON化する
	 */
	public override sysJson Encode()
	{
		sysJson	json = base.Encode();
		json.AddField( "value", m_Value );
		return	json;
	}

	/**
	 *	ガンビットセーブ用
	 *	JSONからロード
	 */
	public override void Decode( System.Collections.IDictionary json )
	{
		if( json == null || json.Count == 0 ) return;

		m_Value	= MiniJSONUtil.GetSafeInt( json, "value" );
	}
}

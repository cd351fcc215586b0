/// <summary>
/// Makes a hidden owner appear, in the style held in m_AppearType. When the owner is already
/// displayed, Execute does nothing. Otherwise it sets invincibility to 1.0, shows the owner,
/// enables damage hits and creates the generate effect. The JUMP style also forces a jump action on
/// a character that is not a boss. The style is saved under "appear", copied between instances and
/// shown as the command's value.
/// </summary>
public class appGambitCommand_Appear : appGambitCommand
{
	/**
	 *	出現コマンドタイプ
	 */
	private enum AppearType
	{
		/**
		 *	デフォルト
		 *	Invin=1.0
		 *	Disp=true
		 *	Dissolve.Ganerate()
		 */
		DEFAULT	= 0,

		/**
		 *	ジャンプ
		 *	Invin=1.0
		 *	Disp=true
		 *	Dissolve.Ganerate()
		 *	appCharaAction_Jump() 実行
		 */
		JUMP,
	};

	/// <summary>
	/// DEFAULT (0) until Copy or Decode sets it.
	/// </summary>
	private AppearType	m_AppearType;

	public appGambitCommand_Appear() : base()
	{
	}

	public override bool hasValue
	{
		get { return true; }
	}

	public override string ToValueString()
	{
		return m_AppearType.ToString();
	}

	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );

		appGambitCommand_Appear	c = cmd as appGambitCommand_Appear;
		if( c != null )
		{
			m_AppearType	= c.m_AppearType;
		}
	}

	public override void Execute( appObjectElement element )
	{
		appObject	owner = element.GetOwner();

		if( owner != null )
		{
			//	すでに表示されている
			if( owner.GetDisp() == true ) return;

			switch( m_AppearType )
			{
				case AppearType.DEFAULT:
					owner.SetInvin(  1.0f );
					owner.SetDisp( true );
					owner.SetDamageHitEnable( true );
					owner.CreateEffect_Ganerate();
					break;

				case AppearType.JUMP:
					owner.SetInvin(  1.0f );
					owner.SetDisp( true );
					owner.SetDamageHitEnable( true );
					owner.CreateEffect_Ganerate();

					appChara	chara = owner as appChara;
					if( chara != null && chara.isBoss == false )
					{
						// The jump action is added only when missing, so later appearances reuse
						// the existing one before forcing it.
						if( chara.GetAction( appCharaAction.Type.JUMP ) == null )
						{
							chara.AddAction( new appCharaAction_Jump( chara ) );
						}
						chara.RequestActionForce( appCharaAction.Type.JUMP );
					}
					break;
			}
		}
	}

	/**
	 *	ガンビットセーブ用
	 *	セーブデータをJSON化する
	 */
	public override sysJson Encode()
	{
		sysJson	json = base.Encode();
		json.AddField( "appear", (int)m_AppearType );
		return	json;
	}

	/**
	 *	ガンビットセーブ用
	 *	JSONからロード
	 */
	public override void Decode( System.Collections.IDictionary json )
	{
		if( json == null || json.Count == 0 ) return;

		// Reads back the integer Encode wrote and casts it to the style, so 1 becomes JUMP.
		m_AppearType	= (AppearType)MiniJSONUtil.GetSafeInt( json, "appear" );
	}
};

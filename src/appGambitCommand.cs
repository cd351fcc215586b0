/*
 * Defines the base gambit command and the factory that builds its subclasses. Each Type value is
 * an index into COMMAND_CLASS, whose row names the subclass to create and an integer parameter.
 * The CreateCommand overloads find a row from a type name, a Type value or an existing command.
 * They create that subclass by reflection, call Initialize, and fall back to an
 * appGambitCommand_None of type NONE when no row resolves. Subclasses override Execute, Copy,
 * Encode and Decode to act on an element and to save any extra value.
 */
using System;
using UnityEngine;

public class appGambitCommand
{
	/**
	 *	基本コマンド一覧
	 */
	public static TableInfo[]	COMMAND_CLASS	=	new TableInfo[]
	{
		new TableInfo( "無し",					typeof( appGambitCommand_None ),			0 ),
		new TableInfo( "次のエリアへ",			typeof( appGambitCommand_NextArea ),		0 ),
		new TableInfo( "ステージクリア",		typeof( appGambitCommand_StageClear ),		0 ),
		new TableInfo( "死亡",					typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "攻撃１",				typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "攻撃２",				typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "攻撃３",				typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "移動せずに攻撃１",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "近づく",				typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "右へ移動",				typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "左へ移動",				typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "逃げる",				typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "ダッシュで逃げる",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "エリアから逃げる",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "停止",					typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "左右移動",				typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "範囲内左右移動",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "地上モード",			typeof( appGambitCommand_MoveMode ),		0 ),
		new TableInfo( "飛行モード",			typeof( appGambitCommand_MoveMode ),		0 ),
		new TableInfo( "アクション１",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション３",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション４",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション５",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション６",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション７",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション８",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション９",			typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１０",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１１",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１２",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１３",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１４",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１５",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１６",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１７",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１８",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション１９",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２０",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２１",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２２",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２３",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２４",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２５",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２６",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２７",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２８",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション２９",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "アクション３０",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "出現",					typeof( appGambitCommand_Appear ),			0 ),
		new TableInfo( "非表示",				typeof( appGambitCommand_Disp ),			0 ),
		new TableInfo( "表示",					typeof( appGambitCommand_Disp ),			0 ),
		new TableInfo( "モデル変更(デフォルト)",	typeof( appGambitCommand_ChangeModel ),		0 ),
		new TableInfo( "モデル変更(Ａ)",		typeof( appGambitCommand_ChangeModel ),		0 ),
		new TableInfo( "モデル変更(Ｂ)",		typeof( appGambitCommand_ChangeModel ),		0 ),
		new TableInfo( "ステータス１ ON",		typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "ステータス１ OFF",		typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "ステータス２ ON",		typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "ステータス２ OFF",		typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "ステータス３ ON",		typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "ステータス３ OFF",		typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "ステータス４ ON",		typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "ステータス４ OFF",		typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "バックステップ",		typeof( appGambitCommand_Action ),			0 ),
		new TableInfo( "★ガンビットの先頭に戻る", typeof( appGambitCommand_ChangeState ),	0 ),
		new TableInfo( "★ここで待つ",			typeof( appGambitCommand_ChangeState ),		0 ),
		new TableInfo( "弱点を１に変更",		typeof( appGambitCommand_ChangeWeakPoint ),	0 ),
		new TableInfo( "弱点を２に変更",		typeof( appGambitCommand_ChangeWeakPoint ),	0 ),
		new TableInfo( "弱点を３に変更",		typeof( appGambitCommand_ChangeWeakPoint ),	0 ),
		new TableInfo( "弱点を４に変更",		typeof( appGambitCommand_ChangeWeakPoint ),	0 ),
		new TableInfo( "ピヨリ値を０にする",	typeof( appGambitCommand_Dizzy ),			0 ),
		new TableInfo( "ピヨリ値に最大値の半分加算",	typeof( appGambitCommand_Dizzy ),			0 ),
		new TableInfo( "ピヨリ値を最大値にする",		typeof( appGambitCommand_Dizzy ),			0 ),
		new TableInfo( "SE再生",				typeof( appGambitCommand_Sound ),			0 ),
		new TableInfo( "VOICE再生",				typeof( appGambitCommand_Sound ),			0 ),
		new TableInfo( "WORK１",				typeof( appGambitCommand_Work ),			0 ),
		new TableInfo( "WORK２",				typeof( appGambitCommand_Work ),			1 ),
		new TableInfo( "WORK３",				typeof( appGambitCommand_Work ),			2 ),
		new TableInfo( "WORK４",				typeof( appGambitCommand_Work ),			3 ),
        new TableInfo("弱点を無くす", typeof(appGambitCommand_ChangeWeakPoint), 0),
		new TableInfo("ダメージヒット有効", typeof(appGambitCommand_ChangeOption), 0),
		new TableInfo("ダメージヒット無効", typeof(appGambitCommand_ChangeOption), 0),
	};

	/// <summary>
	/// One row of the command table, holding three things. The name is returned by ToString, the
	/// type is the subclass CreateCommand instantiates, and the integer is passed to Initialize.
	/// Only the WORK２ to WORK４ rows set a nonzero ivalue (1 to 3); appGambitCommand_Work reads it
	/// as its work slot, so WORK１ gets slot 0.
	/// </summary>
	public struct TableInfo
	{
		public string		name;
		public System.Type	type;
		public int			ivalue;

		public TableInfo( string _name, System.Type _type, int _ivalue )
		{
			name	= _name;
			type	= _type;
			ivalue	= _ivalue;
		}
	}

	/// <summary>
	/// The order must match COMMAND_CLASS row for row, because (int)Type is the row index in
	/// ToString and in every CreateCommand overload. Both hold 82 entries, NONE at 0 through
	/// DAMAGEHIT_OFF at 81. Adding a value without a row at the same position moves every later
	/// command onto the wrong class and name.
	/// </summary>
	public enum Type
	{
		NONE = 0,
		NEXTAREA,
		STAGECLEAR,
		DEAD,
		ATTACK_1,
		ATTACK_2,
		ATTACK_3,
		STOPATTACK_1,
		APPROACH,
		MOVE_RIGHT,
		MOVE_LEFT,
		ESCAPE,
		ESCAPE_DASH,
		LOSTESCAPE,
		NUT_STOP,
		NUT_MOVE_LR,
		NUT_MOVE_RANGE_LR,
		MOVE_GROUND,
		MOVE_AIR,
		ACTION_1,
		ACTION_2,
		ACTION_3,
		ACTION_4,
		ACTION_5,
		ACTION_6,
		ACTION_7,
		ACTION_8,
		ACTION_9,
		ACTION_10,
		ACTION_11,
		ACTION_12,
		ACTION_13,
		ACTION_14,
		ACTION_15,
		ACTION_16,
		ACTION_17,
		ACTION_18,
		ACTION_19,
		ACTION_20,
		ACTION_21,
		ACTION_22,
		ACTION_23,
		ACTION_24,
		ACTION_25,
		ACTION_26,
		ACTION_27,
		ACTION_28,
		ACTION_29,
		ACTION_30,
		APPEAR,
		DISPOFF,
		DISPON,
		MODEL_DEFAULT,
		MODEL_A,
		MODEL_B,
		STATE_1_ON,
		STATE_1_OFF,
		STATE_2_ON,
		STATE_2_OFF,
		STATE_3_ON,
		STATE_3_OFF,
		STATE_4_ON,
		STATE_4_OFF,
		BACKSTEP,
		CO_CONTINUE,
		CO_WAIT_HERE,
		WEAKPOINT1,
		WEAKPOINT2,
		WEAKPOINT3,
		WEAKPOINT4,
		DIZZY_0,
		DIZZY_HALF,
		DIZZY_FULL,
		SE,
		VOICE,
		WORK1,
		WORK2,
		WORK3,
		WORK4,
		NO_WEAKPOINT,
		DAMAGEHIT_ON,
		DAMAGEHIT_OFF,
	};

	/// <summary>
	/// Set by Initialize and Copy. It selects the table row, and in subclasses shared by several
	/// rows it decides which variant Execute performs.
	/// </summary>
	protected appGambitCommand.Type	m_Type;
	/// <summary>
	/// The gambit this command belongs to; appGambitCommand_Work writes its value into it.
	/// </summary>
	protected appGambit				m_Owner;

	/// <summary>
	/// True in the subclasses that carry a value besides their type: appear style, sound name and
	/// work value. ToValueString then renders that value.
	/// </summary>
	virtual public bool hasValue
	{
		get { return false; }
	}

	public appGambitCommand.Type GetGambitType
	{
		get { return m_Type; }
	}

	/// <summary>
	/// Looks up the display name by type; a command built by a fallback path has type NONE and
	/// shows row 0's name.
	/// </summary>
	public override string ToString()
	{
		return COMMAND_CLASS[(int)m_Type].name;
	}

	virtual public string ToValueString()
	{
		return string.Empty;
	}

	/// <summary>
	/// Builds a command from an enum name, such as the one Encode writes under "type". For example
	/// "WORK3" parses to Type.WORK3, index 77, whose row names appGambitCommand_Work with ivalue 2.
	/// Each of these yields an appGambitCommand_None: a null or empty name, a name Enum.Parse
	/// rejects, a number past the table, or a row whose class is not an appGambitCommand.
	/// </summary>
	public static appGambitCommand CreateCommand( appGambit gambit, string cmdTypeName )
	{
		if( string.IsNullOrEmpty( cmdTypeName ) == false )
		{
			try
			{
				// Enum.Parse is case-sensitive here and also accepts numeric strings, so "12"
				// yields value 12; the bounds check below rejects values at or past the table
				// length.
				appGambitCommand.Type	type = (appGambitCommand.Type)Enum.Parse( typeof( appGambitCommand.Type ), cmdTypeName );
				if( (int)type < COMMAND_CLASS.Length )
				{
					TableInfo	info = COMMAND_CLASS[(int)type];
					if( info.type != null )
					{
						// The as-cast gives null instead of throwing when the row's class does not
						// derive from appGambitCommand, which sends control to the fallback.
						appGambitCommand	cmd = Activator.CreateInstance( info.type ) as appGambitCommand;
						if( cmd != null )
						{
							cmd.Initialize( gambit, type, info );
							return	cmd;
						}
					}
				}
			}
			catch( Exception e )
			{
				// Parse failures and any other exception inside the try are only logged; execution
				// then continues to the NONE fallback below.
				appDebugMenu.LogError( e.ToString() );
			}
		}

		// Every path through this overload returns a command, never null. The fallback is a new
		// appGambitCommand_None of type NONE with a default row: null name and class, ivalue 0.
		appGambitCommand	cmd2 = new appGambitCommand_None();
		cmd2.Initialize( gambit, appGambitCommand.Type.NONE, default(TableInfo) );

		return	cmd2;
	}

	/**
	 *	指定のIDのコマンドを生成
	 */
	public static appGambitCommand CreateCommand( appGambit gambit, appGambitCommand.Type cmdType )
	{
		// Same lookup as the string overload but with no parsing and no exception handling; values
		// at or past the table length fall back to NONE.
		if( (int)cmdType < COMMAND_CLASS.Length )
		{
			TableInfo	info = COMMAND_CLASS[(int)cmdType];
			if( info.type != null )
			{
				appGambitCommand	cmd = Activator.CreateInstance( info.type ) as appGambitCommand;
				if( cmd != null )
				{
					cmd.Initialize( gambit, cmdType, info );
					return	cmd;
				}
			}
		}

		appGambitCommand	cmd2 = new appGambitCommand_None();
		cmd2.Initialize( gambit, appGambitCommand.Type.NONE, default(TableInfo) );

		return	cmd2;
	}

	/**
	 *	コマンドの複製を生成
	 */
	public static appGambitCommand CreateCommand( appGambit gambit, appGambitCommand srcCmd )
	{
		// A null source yields the NONE fallback rather than a copy.
		if( srcCmd != null )
		{
			// The copy's class comes from the table row of the source's type, not from the source
			// object's own class.
			TableInfo	info = COMMAND_CLASS[(int)srcCmd.GetCommandType()];
			if( info.type != null )
			{
				appGambitCommand	cmd = Activator.CreateInstance( info.type ) as appGambitCommand;
				if( cmd != null )
				{
					// Initialize runs before Copy so that table-derived fields are set first. Copy
					// then overwrites them with the source's values, and the owner is set back to
					// the gambit argument afterwards.
					cmd.Initialize( gambit, srcCmd.GetCommandType(), info );
					cmd.Copy( srcCmd );
					cmd.m_Owner	= gambit;
					return	cmd;
				}
			}
		}

		appGambitCommand	cmd2 = new appGambitCommand_None();
		cmd2.Initialize( gambit, appGambitCommand.Type.NONE, default(TableInfo) );

		return	cmd2;
	}

	/**
	 *	初期化
	 */
	virtual public void Initialize( appGambit gambit, appGambitCommand.Type type, TableInfo info )
	{
		// The base version ignores info; appGambitCommand_Work overrides Initialize to take its
		// work slot from info.ivalue.
		m_Owner		= gambit;
		m_Type		= type;
	}

	/**
	 *	複製
	 */
	virtual public void Copy( appGambitCommand cmd )
	{
		// Subclasses call this first, then copy their own fields only when the source is the same
		// subclass.
		m_Owner	= cmd.m_Owner;
		m_Type	= cmd.m_Type;
	}
	
	/**
	 *	解放
	 */
	virtual public void Release()
	{
	}

	/**
	 *	実行
	 */
	virtual public void Execute( appObjectElement element )
	{
	}

	/**
	 *	コマンドタイプを取得
	 */
	public appGambitCommand.Type GetCommandType()
	{
		return	m_Type;
	}

	/**
	 *	ガンビットセーブ用
	 *	セーブデータをJSON化する
	 */
	 virtual public sysJson Encode()
	{
		// The base record holds only the enum name under "type"; subclasses with values call this
		// and add their own keys to the returned object.
		sysJson	json = new sysJson( sysJson.Type.OBJECT );
		json.AddField( "type", m_Type.ToString() );

		return	json;
	}

	/**
	 *	ガンビットセーブ用
	 *	JSONからロード
	 */
	virtual public void Decode( System.Collections.IDictionary json )
	{
		// The base has nothing to load and never reads "type". The overriding subclasses do not
		// call it and read only their own keys.
		if( json == null || json.Count == 0 ) return;
	}
};

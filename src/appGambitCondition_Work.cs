/*
 * Describes a gambit condition that compares one of four owner work slots with m_iValue. Types
 * WORK1 to WORK4 select slots 0 to 3 of m_Owner.GetWork, and the condition holds only on exact
 * equality. Any other type makes enabled false and makes ToString return an error text. The value
 * is set by SetValue or SetValueInt, copied by Copy, reset to 0 by Initialize and stored under
 * "iv".
 */
using System.Collections;

// 行動分岐条件 ワークの値と値によって成立が変化するもの
[System.Serializable]
public class appGambitCondition_Work : appGambitCondition
{
	protected int				m_iValue			= 0 ;

	/*
	 * コンストラクタ
	 */
	public appGambitCondition_Work() : base() {}

	/*
	 * 公開メソッド
	 */

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			// With type WORK3 and m_iValue 2, the condition holds only while GetWork(2) returns 2.
			if ( m_Type == appGambitCondition.Type.WORK1 )
			{
				return ( m_Owner.GetWork( 0 ) == m_iValue ) ;
			}
			else if ( m_Type == appGambitCondition.Type.WORK2 )
			{
				return ( m_Owner.GetWork( 1 ) == m_iValue ) ;
			}
			else if ( m_Type == appGambitCondition.Type.WORK3 )
			{
				return ( m_Owner.GetWork( 2 ) == m_iValue ) ;
			}
			else if ( m_Type == appGambitCondition.Type.WORK4 )
			{
				return ( m_Owner.GetWork( 3 ) == m_iValue ) ;
			}

			return false ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		if ( m_Type == appGambitCondition.Type.WORK1 )
		{
			return "ワーク１の値が" + m_iValue + "なら" ;
		}
		if ( m_Type == appGambitCondition.Type.WORK2 )
		{
			return "ワーク２の値が" + m_iValue + "なら" ;
		}
		if ( m_Type == appGambitCondition.Type.WORK3 )
		{
			return "ワーク３の値が" + m_iValue + "なら" ;
		}
		if ( m_Type == appGambitCondition.Type.WORK4 )
		{
			return "ワーク４の値が" + m_iValue + "なら" ;
		}

		// Reached only for types outside WORK1 to WORK4, which enabled also treats as false.
		return "エラー！！！" ;
	}

	// 初期化
	public override void Initialize( appGambit gambit , appGambitCondition.Type type , appGambitCondition.TableInfo info )
	{
		base.Initialize( gambit , type , info ) ;

		m_iValue			= 0 ;
	}
	public override void Copy( appGambitCondition src )
	{
		base.Copy( src ) ;

		appGambitCondition_Work src2 = src as appGambitCondition_Work ;
		if ( src2 != null )
		{
			m_iValue		= src2.m_iValue ;
		}
	}
	public override void Release()
	{
		base.Release() ;
	}
	// 更新
	public override void UpdateValue()
	{
		
	}

	// 値指定
	public void SetValue( int value )
	{
		m_iValue = value ;
	}

	// int値で値指定
	public override void SetValueInt( int value )
	{
		m_iValue = value ;
	}


	// エンコード
	public override sysJson Encode()
	{
		sysJson encode = base.Encode() ;

		if ( encode == null )
		{
			// 基本データを継承していない場合は作る
			encode = new sysJson( sysJson.Type.OBJECT ) ;
		}

		encode.AddField( "iv" , m_iValue ) ;

		return encode ;
	}

	// デコード
	public override void Decode( IDictionary json )
	{
		if ( json == null || json.Count == 0 )
		{
			// Null or empty input returns before base.Decode and keeps the current value.
			return ;
		}

		base.Decode( json ) ;

		// A missing "iv" decodes to 1, not the 0 that Initialize sets.
		m_iValue = MiniJSONUtil.GetSafeInt( json , "iv" , 1 ) ;
	}
}

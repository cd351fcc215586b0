/*
 * Describes a random-chance gambit condition. Each read of enabled rolls an integer from 0 to 99
 * with UnityEngine.Random.Range, whose upper bound is exclusive, and succeeds when the roll is
 * below m_iValue. A value of 30 therefore passes on rolls 0 to 29. The value is set through
 * SetValueInt, copied by Copy and stored under "iv", and Update always returns true.
 */
using System.Collections;

// 行動分岐条件 指定した確率によって成立が変化するもの
[System.Serializable]
public class appGambitCondition_Probability : appGambitCondition
{
	private int				m_iValue			= 0 ;

	/*
	 * コンストラクタ
	 */
	public appGambitCondition_Probability() : base() {}

	/*
	 * 公開メソッド
	 */

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			// A value of 0 or less never passes, and 100 or more always passes. Because each read
			// rolls anew, two reads in a row can disagree.
			int dice = UnityEngine.Random.Range( 0 , 100 ) ;

			if ( dice < m_iValue )
			{
				return true ;
			}

			return false ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		return  m_iValue + "％の確率で";
	}

	// 初期化
	public override void Initialize( appGambit gambit , appGambitCondition.Type type , appGambitCondition.TableInfo info )
	{
		base.Initialize( gambit , type , info ) ;
	}
	public override void Release()
	{
		base.Release() ;
	}
	public override void Copy( appGambitCondition src )
	{
		base.Copy( src ) ;

		appGambitCondition_Probability src2 = src as appGambitCondition_Probability ;
		if ( src2 != null )
		{
			m_iValue		= src2.m_iValue ;
		}
	}
	// 更新
	public override bool Update( appObjectElement element )
	{
		return true ;
	}

	/*
	 * ギャンブルでの値設定
	 */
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
			return ;
		}

		base.Decode( json ) ;

		// A missing "iv" decodes to 0, which never passes.
		m_iValue = MiniJSONUtil.GetSafeInt( json , "iv" , 0 ) ;
	}
}

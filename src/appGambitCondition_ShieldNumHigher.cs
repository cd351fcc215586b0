/*
 * Describes a gambit condition that counts living shield characters among the enemies in this
 * element's area, and passes when that count reaches m_iValue. enabled gets the area from
 * m_Element and keeps elements whose isEnemy is set. Among those it counts the appCharaElement
 * instances whose data class name is "Shield" and that are not dead. The threshold is set by
 * SetValue or SetValueInt, copied by Copy, reset to 0 by Initialize and stored under "iv".
 */
using System.Collections;

// 行動分岐条件 エリア内にいるシールドの数が指定以上か否か
[System.Serializable]
public class appGambitCondition_ShieldNumHigher : appGambitCondition
{
	// 指定値
	protected int				m_iValue			= 0 ;

	/*
	 * コンストラクタ
	 */
	public appGambitCondition_ShieldNumHigher() : base() {}
	
	/*
	 * 公開プロパティ
	 */

	// 有効な条件かどうか
	public override bool enabled
	{
		get
		{
			// With no area the count stays 0, so the condition still passes when m_iValue is 0 or
			// less.
			int count = 0 ;

			appStageSetting.AreaInfo area = m_Element.GetAreaInfo() ;
			if ( area != null )
			{
				appObjectElement[] charas = area.elements.FindAll( p=>p.isEnemy ).ToArray() ;
				if ( charas != null )
				{
					for ( int i = 0 ; i < charas.Length ; i ++ )
					{
						// Enemy elements that are not appCharaElement are skipped and not counted.
						appCharaElement chara = charas[i] as appCharaElement ;
						if ( chara != null )
						{
							if ( chara.data.GetClassName() == "Shield" && chara.isDead == false )
							{
								count ++ ;
							}
						}
					}
				}
			}

			// Equality passes: with m_iValue 2, two living shields are enough.
			if ( count >= m_iValue )
			{
				return true ;
			}

			return false ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		return "エリア内のシールドキャラが " + m_iValue.ToString() + " 体以上";
	}

	// 初期化
	public override void Initialize( appGambit gambit , appGambitCondition.Type type , appGambitCondition.TableInfo info )
	{
		base.Initialize( gambit , type , info ) ;

		m_iValue = 0 ;
	}
	// コピー
	public override void Copy( appGambitCondition src )
	{
		base.Copy( src ) ;

		appGambitCondition_ShieldNumHigher src2 = src as appGambitCondition_ShieldNumHigher ;
		if ( src2 != null )
		{
			m_iValue		= src2.m_iValue ;
		}
	}
	public override void Release()
	{
		base.Release() ;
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
			return ;
		}

		base.Decode( json ) ;

		// A missing "iv" decodes to 1, not the 0 that Initialize sets. Null or empty input skips
		// decoding.
		m_iValue = MiniJSONUtil.GetSafeInt( json , "iv" , 1 ) ;
	}
}

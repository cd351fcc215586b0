// プレイヤーとの高さの差を判定する条件
[System.Serializable]
public class appGambitCondition_PlayerPosHigher : appGambitCondition_ObjectFloat
{
	// コンストラクタ
	public appGambitCondition_PlayerPosHigher() : base() {}

	// 公開プロパティ
	public override bool enabled
	{
		// The target is the nearest object on the reverse side that is alive and has damage hit
		// enabled. If none is found, the condition is false.
		get
		{
			// プレイヤーを手動で探す
			appObject player = appObjectUtil.GetObjectNear( m_Element.GetObjectLayer().GetCharaList( m_Element.GetReverseSide() ) , m_Element.GetPos() ,
				( appObject p ) => p.IsAlive() && p.IsDamageHitEnable() ) ;

			if ( player != null )
			{
				// This is a signed difference, positive when this element's y is larger. With
				// m_fValue 2, being 5 higher passes, while being 5 lower gives -5 and fails.
				float y = m_Element.GetPos().y - player.GetPos().y ;

				// 判定
				if ( y >= m_fValue )
				{
					return true ;
				}
			}

			return false ;
		}
	}

	// テキスト情報取得
	public override string ToString()
	{
		return "プレイヤーとの高さの差が " + m_fValue + "m 以上";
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
}

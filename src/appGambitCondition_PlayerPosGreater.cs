// プレイヤーの位置を判定する条件
[System.Serializable]
public class appGambitCondition_PlayerPosGreater : appGambitCondition_Float
{
	// コンストラクタ
	public appGambitCondition_PlayerPosGreater() : base() {}

	// 公開プロパティ
	public override bool enabled
	{
		// The target is the object nearest this element in the reverse side's character list,
		// counting only objects that are alive and have damage hit enabled. With none found, the
		// condition is false.
		get
		{
			// プレイヤーを手動で探す
			appObject player = appObjectUtil.GetObjectNear( m_Element.GetObjectLayer().GetCharaList( m_Element.GetReverseSide() ) , m_Element.GetPos() ,
				( appObject p ) => p.IsAlive() && p.IsDamageHitEnable() ) ;
			if ( player != null )
			{
				// Only the horizontal gap counts, and its sign is dropped: a difference of -4 with
				// m_fValue 3 gives 4 >= 3, so the condition is true.
				float x = m_Element.GetPos().x - player.GetPos().x ;

				// 判定
				if ( UnityEngine.Mathf.Abs( x ) >= m_fValue )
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
		return "プレイヤーとの距離が " + m_fValue + "m 以上";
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

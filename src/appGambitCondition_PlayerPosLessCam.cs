// プレイヤーの位置を判定する条件
[System.Serializable]
public class appGambitCondition_PlayerPosLessCam : appGambitCondition_Float
{
	// コンストラクタ
	public appGambitCondition_PlayerPosLessCam() : base() {}

	// 公開プロパティ
	public override bool enabled
	{
		// The target is the nearest alive, hittable object on the reverse side. If none is found,
		// the condition is false.
		get
		{
			// プレイヤーを手動で探す
			appObject player = appObjectUtil.GetObjectNear( m_Element.GetObjectLayer().GetCharaList( m_Element.GetReverseSide() ) , m_Element.GetPos() ,
				( appObject p ) => p.IsAlive() && p.IsDamageHitEnable() ) ;

			if ( player != null )
			{
				// プレイヤーの位置
				float x = m_Element.GetPos().x - player.GetPos().x ;

				// The camera's z, taken as an absolute value, widens the allowed gap. With camera
				// z -20 and m_fValue 1, the limit is (20+10)/15 + 1 = 3, so a horizontal gap under
				// 3 passes.
				float camera = UnityEngine.Mathf.Abs(appCameraOperator.instance.GetPos().z) ;

				// 判定
				if ( UnityEngine.Mathf.Abs( x ) < (camera+10f)/15f + m_fValue )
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
		return "プレイヤーとの距離がカメラ範囲 " + m_fValue + "m 未満";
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

/*
 * Condition damage for flying bosses. After the dizzy start animation the boss is allowed to fall
 * and plays a fall animation until it touches the floor, then a landing animation, and then loops
 * like the ground version. At the end, harpy bosses fly back to the height recorded when the dizzy
 * began, while other bosses request NUT.
 */
using UnityEngine;

public class appBossAction_ConditionDamageForAir : appBossAction_ConditionDamage
{
	/// <summary>
	/// The owner's height when the dizzy began, used as the target for SetFly in END.
	/// </summary>
	private float m_FallHeight;



	public appBossAction_ConditionDamageForAir(appChara owner) : base(owner) {
	}


	//拡張用：Begin.
	protected override void _Dizzy_Begin()
	{
		base._Dizzy_Begin();

		//スタン開始直後の高さを記憶.
		m_FallHeight = m_Owner.GetPos().y;
	}


	//拡張用：更新処理.
	protected override void _Dizzy_Update()
	{
		switch (m_Phase)
		{
			/// ピヨ開始アニメーション終了待ち.
		case (int)ProcessPhase.START:
			if (m_Owner.IsAnimEnd())
			{
				//落下可能状態にする.
				boss.SetFall(true);

				//スタン落下アニメーションの再生.
				m_Owner.PlayAnim(ANIM_FALL);
				m_Phase = (int)ProcessPhase.FALL;

				if (boss != null)
				{
					appCondition.Param dizzy_param = boss.condition.GetParam(appCondition.Type.DIZZY);
					if (dizzy_param != null && 0.0f < dizzy_param.time)
					{
						boss.ResetDizzy(type);
					}
				}
			}
			break;
			///　落下中.
		case (int)ProcessPhase.FALL:
			//指定高さまで到達したら、ピヨり着地アニメーションに移行する.
			if (boss.GetFloorHitResult().isHit == true)
			{
				// LAND is entered on floor contact, not at a set height.
				m_Owner.PlayAnim(ANIM_LAND);
				m_Phase = (int)ProcessPhase.LAND;
			}
			break;
			///　着地後.
		case (int)ProcessPhase.LAND:
			if (m_Owner.IsAnimEnd())
			{
				appSoundManager.instance.PlaySE(DIZZY_SE_NAME);

				m_Owner.PlayAnim(appCharaAnim.DIZZY_LOOP);
				m_Phase = (int)ProcessPhase.LOOP;
			}
			break;
			/// ループ中.
		case (int)ProcessPhase.LOOP:
			if (!m_Owner.condition.HasType(m_ConditionType))
			{
				m_Owner.PlayAnim(appCharaAnim.DIZZY_END);
				m_Phase = (int)ProcessPhase.END;
			}
            else
            {
                // The dizzy sound is only kept going during LOOP here, while the timer still
                // counts down every frame.
                UpdateDizzySE();
            }
			break;
			/// 終了演出中.
		case (int)ProcessPhase.END:
			if (m_Owner.IsAnimEnd())
			{
				// Harpy bosses do not request NUT here; they are sent back up through SetFly.
				appCharaBossHarpy _bossHarpy = m_Owner as appCharaBossHarpy;
				if (_bossHarpy)
				{
					//元の高さまで飛ばす.
					_bossHarpy.SetFly(m_FallHeight);
				}
				else
				{
					appCharaBossHarpySubsp _bossHarpySubsp = m_Owner as appCharaBossHarpySubsp;
					if (_bossHarpySubsp)
					{
						//元の高さまで飛ばす.
						_bossHarpySubsp.SetFly(m_FallHeight);
					}
					else
					{
						m_Owner.RequestAction(appBossAction.Type.NUT);
					}
				}
			}
			break;
		}

		//タイマー処理.
		UpdateDizzyTimer();
	}

}

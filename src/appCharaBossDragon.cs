/*
 * Dragon boss built on the action-group boss. It adds melee, fire and breath attacks under its own
 * type numbers. Animation effect events start and stop a shake or remove a live breath projectile,
 * depending on the current action type.
 */
using UnityEngine;

/// <summary>
/// ボスキャラクタ:ドラゴン
/// </summary>
[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaBossDragon")]
public class appCharaBossDragon : appCharaBossActGrp
{
	// ================================================================ //

	// メンバ変数.
	public enum Type
	{
		/// <summary>
		/// The members after SCRATCH run from 4 through 12 in order, and BREATH_CHARGE jumps to 44.
		/// These values are the keys in the action table.
		/// </summary>
		SCRATCH = 3,
		FIRE,
		WING,
		BREATH,
		JAB,
		FIRE_H_BOTTOM,
		FIRE_H_MIDDLE,
		FIRE_H_UP,
		FIRE_UPPER,
		BREATH_SYNC,
		BREATH_CHARGE = 44
	};

	/// <summary>
	/// アニメイベント Atkカウントダウン表示
	/// </summary>
	protected override string countdownAnmName
	{
		// CalcAttackInterval reads the attack event time from this clip.
		get { return "attack"; }
	}

	/// <summary>
	/// アクション表作成.
	/// </summary>
	protected override void SetupAction()
	{
		// Base actions are registered first, and the dragon's entries are added after them.
		base.SetupAction();

		if( m_Action != null )
		{
			m_Action.Add((int)appBossAction.Type.RUN, new appBossAction_Run( this ) );
			m_Action.Add( (int)Type.SCRATCH, new appBossAction_Attack( this ) );
			m_Action.Add( (int)Type.FIRE, new appBossAction_Attack( this ) );
			m_Action.Add( (int)Type.WING, new appBossAction_Attack( this ) );
			m_Action.Add( (int)Type.BREATH, new appBossAction_Attack( this ) );
			m_Action.Add( (int)Type.BREATH_SYNC, new appBossAction_Attack( this ) );
			// Of the dragon's attacks, only BREATH_CHARGE uses the charge attack class. All the
			// others share appBossAction_Attack.
			m_Action.Add( (int)Type.BREATH_CHARGE, new appBossAction_ChargeAttack( this ) );
			m_Action.Add( (int)Type.JAB, new appBossAction_Attack( this ) );
			m_Action.Add( (int)Type.FIRE_H_BOTTOM, new appBossAction_Attack( this ) );
			m_Action.Add( (int)Type.FIRE_H_MIDDLE, new appBossAction_Attack( this ) );
			m_Action.Add( (int)Type.FIRE_H_UP, new appBossAction_Attack( this ) );
			m_Action.Add( (int)Type.FIRE_UPPER, new appBossAction_Attack( this ) );

			// Anger is registered under the literal key 52.
			m_Action.Add(52, new appBossAction_Anger( this ) );	// アンガー

			m_Action.Add((int)appBossAction.Type.STATUS, new appBossAction_Status(this));	// ステータス変更
			m_Action.Add((int)appBossAction.Type.CHANGE_MODE, new appBossAction_ChangeMode(this));		// ステータス変更（死亡追加引数版）
			m_Action.Add((int)appBossAction.Type.MOVE_ATTACK01 , new appBossAction_MoveAttack( this ) );	// 移動しながら攻撃
			m_Action.Add((int)appBossAction.Type.BACKSTEP, new appBossAction_BackStep(this));		// バックステップ
		}
	}

	/// <summary>
	/// ブレス消滅
	/// </summary>
	private void EraseBreath()
	{
		// 発射中の弾が残っている場合は中止
		if( projectile != null && !projectile.IsDead() )
		{
			// Stops a projectile that is still alive. A projectile that is already dead or missing
			// is left alone.
			projectile.ForceDead();
		}
	}

	/// <summary>
	/// イベントエフェクト発生.
	/// </summary>
	public override void OnAnimationEvent_Effect( sysAnimationEvent.Action action )
	{
		base.OnAnimationEvent_Effect(action);

		// "effectS" starts and "effectE" ends the effect. For types 2 and 5 the pair drives the
		// shake. For types 6 and 12, which match BREATH and BREATH_SYNC, only the end event acts,
		// by erasing the breath.
		string str = action.valueList.GetFieldString("var1");
		if (str == "effectS") {
			switch (m_Action.current.type) {
			case 2:
			case 5:
				// 炎事前演出（揺れ）開始
				StartShake(action);
				break;
			case 6:
			case 12:
				break;
			default:
				break;
			}
		} else if (str == "effectE") {
			switch (m_Action.current.type) {
			case 2:
			case 5:
				EndShake();
				break;
			case 6:
			case 12:
				EraseBreath();
				break;
			default:
				break;
			}
		}
	}
}//appCharaBoss.

//End of file.

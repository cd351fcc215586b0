/*
 * Overrides the dizzy handling of condition damage so that a boss that may be on a wall or ceiling
 * drops back to ground mode before its dizzy loop. On begin, a boss already on the floor clears a
 * full dizzy gauge, returns to the default battle mode and jumps to phase 2. The update runs a
 * phase counter: 0 waits for the current animation, shifts the body off the surface and starts the
 * fall; 1 waits for the floor and lands; 2 starts the dizzy loop; 3 waits for the condition to
 * clear; 4 requests NUT. The dizzy timer advances on every update in every phase.
 */
using UnityEngine;

public class appBossAction_ConditionDamageForNineTails : appBossAction_ConditionDamage
{
	private const string MODE_NAME_WALL = "wall_";				// 壁専用アクション付加.
	private const string START_ANIM_ON_WALL = "airdamage_fall_start";	// 始動アニメーションタグ.

	public appBossAction_ConditionDamageForNineTails( appChara owner ) :
		base( owner )
	{
	}

	/* めまい開始はちょっとだけここから下を書き換えたい*/
	protected override void _Dizzy_Begin()
	{
		//めまい開始では基本的には始動アニメーションタグが無いです.
		base._Dizzy_Begin();
		// The wall start animation plays only in phase 0 and only when the battle mode string
		// equals the wall prefix exactly. Modes that merely contain "wall" do not match this
		// check.
		if ( m_Phase == 0 && boss.CurrentBattleMode == MODE_NAME_WALL && boss.HasAnim(START_ANIM_ON_WALL)) {
			// 始動アニメーションが用意されているのでそれを流します.
			m_Owner.PlayAnim( START_ANIM_ON_WALL, 1.0f );
		}

		//ボスが床に接していたら
		if ( boss.IsFloorHitResult() ) {
			// A dizzy gauge at its maximum is reset for this condition's type.
			if ( boss != null && boss.bossElem.IsDizzyMax() ) {
				boss.ResetDizzy( this.type );
			}

			//壁走り中っぽいBattleModeを無視して地面を走るモードに移行
			boss.ChangeBattleMode( string.Empty, boss.BattleModeDispFlipHH, 0.0f, true );

			//巻き戻って血がでるー
			m_Phase = 2;
		} else {
			//空中だったら始動アニメーションへスキップ
			if ( boss.GetFall() ) {
				// In the air, the fall flag is cleared and the phase stays at 0, so the update
				// waits for the playing animation to end.
				boss.SetFall( false );
			}
		}
	}

	/*	怯みオーバーライド*/
	protected override void _Dizzy_Update()
	{
		switch ( m_Phase ) {
			//ループに入る前に、のけぞりが戻ってくるまで飛ぶ
		case 0:
			// Phase 0 waits for the current animation to finish, then starts the fall animation
			// and moves to phase 1.
			if ( m_Owner.IsAnimEnd() ) {
				m_Owner.PlayAnim(ANIM_FALL, 1.0f );
				m_Phase = 1;
				//とりまここに回転させるコードをブッ込んでみた
				if ( boss.BattleModeAngleOffset == 0.0f ) {
					// With no angle offset, the display flip is inverted and the offset stays at
					// zero.
					boss.SetBattleModeParam( !boss.BattleModeDispFlipHH, 0.0f );
				}

				// The angle offset and the mode names pick the surface, checked from the largest
				// threshold down. With an offset of 250 and a wall mode, the boss is treated as on
				// the left wall. With 250 and no wall mode, it is the ceiling, as is any offset
				// from 135. An offset of 90, or a wall mode at 0, means the right wall.
				if ( boss.BattleModeAngleOffset >= 225.0f && ( boss.GetAnim().Contains("blowout") || boss.CurrentBattleMode.Contains( "wall" ) || boss.CurrentBattleMode.Contains( "Wall" ) ) ) {

					//左壁
					Vector3 pos = m_Owner.GetPos();
					// Left wall: the position moves one body radius along +x and one body height
					// down.
					pos.x += m_Owner.GetBodyRadius();
					pos.y -= m_Owner.GetBodyHeight();
					m_Owner.SetPos( pos );

				} else if ( boss.BattleModeAngleOffset >= 135.0f || boss.CurrentBattleMode.Contains( "ceiling" ) || boss.CurrentBattleMode.Contains( "Ceiling" ) ) {

					//天井
					Vector3 pos = m_Owner.GetPos();
					// Ceiling: the position moves only one body height down.
					pos.y -= m_Owner.GetBodyHeight();
					m_Owner.SetPos( pos );

				} else if ( boss.BattleModeAngleOffset >= 45.0f || boss.GetAnim().Contains("blowout") || boss.CurrentBattleMode.Contains( "wall" ) || boss.CurrentBattleMode.Contains( "Wall" ) ) {

					//右壁
					Vector3 pos = m_Owner.GetPos();
					// Right wall: the position moves one body radius along -x and one body height
					// down.
					pos.x -= m_Owner.GetBodyRadius();
					pos.y -= m_Owner.GetBodyHeight();
					m_Owner.SetPos( pos );
				}

				//壁走り中っぽいBattleModeを無視して地面を走るモードに移行
				boss.ChangeBattleMode( string.Empty, boss.BattleModeDispFlipHH, 0.0f, true );

				//ダメージを受けたらとりあえずめまいは1回開始したことにして解除する
				if ( boss != null && boss.bossElem.IsDizzyMax() ) {
					boss.ResetDizzy( this.type );
				}
			}
			break;

			//一旦起き上がって衝撃を与えモードに移行.倒れて地面？にポスンと振動、待機してからのめまいループに入る（ここではまだめまいでない
		case 1:
			//着地したら姿勢変更
			if ( boss.GetFloorHitResult().isHit ) {
				// On floor contact, the display flip is inverted again and the landing animation
				// plays.
				boss.SetBattleModeParam( !boss.BattleModeDispFlipHH, 0.0f );
				m_Owner.PlayAnim( ANIM_LAND, 1.0f );
				m_Phase = 2;
			}
			break;

		case 2:
			//接地姿勢が取れたら安定姿勢に移行
			if ( m_Owner.IsAnimEnd() ) {
				// Once the landing animation ends, the dizzy sound plays once and the dizzy loop
				// starts.
				appSoundManager.instance.PlaySE( DIZZY_SE_NAME );
				m_Owner.PlayAnim( appCharaAnim.DIZZY_LOOP, 1.0f );
				m_Phase = 3;
			}
			break;
			
			//怯みからきりかえる
		case 3:
			//めまい解除を受けたら解除モーションへ
			if ( m_Owner.condition.HasType( m_ConditionType ) == false ) {
				// When the owner's conditions no longer hold this dizzy type, the end animation
				// plays. Until then, the dizzy sound is refreshed on every update.
				m_Owner.PlayAnim( appCharaAnim.DIZZY_END, 1.0f );
				m_Phase = 4;
			} else {
				UpdateDizzySE();
			}
			break;
			
		case 4:
			//めまい解除終了、NUTアクションへ
			if ( m_Owner.IsAnimEnd() ) {
				// NUT is requested on every update after the end animation finishes, because the
				// phase is not advanced here.
				m_Owner.RequestAction( appBossAction.Type.NUT );
			}
			break;
		}
		
		// The timer runs in every phase, including the fall and landing before the loop.
		UpdateDizzyTimer();
	}
}

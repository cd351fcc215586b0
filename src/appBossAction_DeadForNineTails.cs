/*
 * Runs the nine-tails boss death as a phase machine advanced once per frame by Update. OnBegin
 * first decides whether the boss must fall to the floor before dying. Update then moves through
 * these phases: camera wait, an optional fall and landing, a dizzy knock-back, then the entry or
 * death animation, and finally END. On the escape path the boss drops its items at the camera
 * step. It then wipes out every living element in the current area, and it can dash off screen
 * before its element is destroyed at END.
 */
using System;
using UnityEngine;

public class appBossAction_DeadForNineTails : appBossAction_Dead
{
	/// <summary>
	/// Set to true in OnBegin when the boss is not standing on the floor. It sends WAIT_CAMERA_ACT
	/// into the fall phases and swaps the death animation for "dead_air".
	/// </summary>
	private bool m_IsNeedFall;


	public appBossAction_DeadForNineTails (appChara owner) : base (owner)
	{

	}


	/// <summary>
	/// Before END is reached, buffs are removed on every frame, ahead of the phase switch, so no
	/// status effect survives the whole sequence.
	/// </summary>
	public override void Update ()
	{
		// アクション補助関数更新.
		UpdateActionHelp ();
		// 各状態の処理前に更新.
		UpdateAdditionalProcess ();
		
		// 復帰後を除く
		if(m_Phase != PROC_ID.END)
		{
			// 状態異常解除
			boss.OnDeadRemoveBuff();
		}

		switch( m_Phase )
		{
			case PROC_ID.START_CAMERA_ACT:
				// This phase only hands over to WAIT_CAMERA_ACT. That phase does its work on the
				// first frame it sees and leaves on that same frame.
				m_Phase = PROC_ID.WAIT_CAMERA_ACT;
			break;
			
			case PROC_ID.WAIT_CAMERA_ACT:
				// カメラアクト終了時に呼ばれる

				boss.PlayAnim( "dizzy_start" );
				
				// キャラが回避使用済みなら脱出する
				if( m_IsEscape ) {
					// ドロップ
					DropProc();
				}
					
				// Falling takes priority over escaping. An escaping boss that must fall still
				// lands first, and LAND_END then routes it to BACKWARD_START.
				if( m_IsNeedFall ) {
					m_Phase = PROC_ID.FALL_START;
				}
				else if(m_IsEscape)
				{
					// ノックバック終了へ.
					m_Phase = PROC_ID.BACKWARD_START;
				}
				else{
					m_Phase = PROC_ID.START_ENTRY_ANM;
				}
				break;
			
			case PROC_ID.FALL_START:
				// 落下します
				if( boss.IsAnimEnd() ) {
					// An offset of zero flips the display side through SetBattleModeParam before
					// the offset ranges below are tested.
					if( boss.BattleModeAngleOffset == 0) {
						boss.SetBattleModeParam(!boss.BattleModeDispFlipHH, 0f);
					}
					// The branches nudge the boss off the surface it clung to, by body size. At
					// 225 or more with a blowout animation or a wall mode, it moves right by the
					// radius and down by the height. At 135 or more, or in a ceiling mode, it
					// moves down only. At 45 or more, or with blowout or wall, it moves left and
					// down. For example, an offset of 180 takes the second branch and only
					// subtracts the body height from y.
					if( boss.BattleModeAngleOffset >= 225f
					&&( boss.GetAnim().Contains("blowout") || boss.CurrentBattleMode.Contains("wall") || boss.CurrentBattleMode.Contains("Wall"))) {
						var vec = m_Owner.GetPos();
						vec.x += m_Owner.GetBodyRadius();
						vec.y -= m_Owner.GetBodyHeight();
						m_Owner.SetPos(vec);
					}
					else if( boss.BattleModeAngleOffset >= 135f
					|| boss.CurrentBattleMode.Contains("ceiling") || boss.CurrentBattleMode.Contains("Ceiling")) {
						var vec = m_Owner.GetPos();
						vec.y -= m_Owner.GetBodyHeight();
						m_Owner.SetPos(vec);
					}
					else if( boss.BattleModeAngleOffset >= 45f
					|| boss.GetAnim().Contains("blowout") || boss.CurrentBattleMode.Contains("wall") || boss.CurrentBattleMode.Contains("Wall")) {
						var vec = m_Owner.GetPos();
						vec.x -= m_Owner.GetBodyRadius();
						vec.y -= m_Owner.GetBodyHeight();
						m_Owner.SetPos(vec);
					}

					// Clearing the battle mode and setting FlagStatic to false lets the boss drop.
					// FALL_END then polls the floor hit each frame.
					boss.ChangeBattleMode(string.Empty, boss.BattleModeDispFlipHH, 0f, true);
					boss.FlagStatic = false;
					m_Phase = PROC_ID.FALL_END;
					boss.PlayAnim( "dizzy_fall" );
				}
				break;
			
			case PROC_ID.FALL_END:
				// The boss stays in FALL_END until a floor hit is reported, so landing waits for
				// real contact.
				if( boss.IsFloorHitResult() ) {
					m_Phase = PROC_ID.LAND_START;
				}
				break;
			
			case PROC_ID.LAND_START:
				// Takes one frame: it flips the display side back, starts "dizzy_land" and moves
				// on.
				boss.SetBattleModeParam(!boss.BattleModeDispFlipHH);
				m_Phase = PROC_ID.LAND_END;
				boss.PlayAnim( "dizzy_land" );
				break;
			
			case PROC_ID.LAND_END:
				// An escaping boss goes to BACKWARD_START, which waits for the landing animation
				// and then plays "dizzy_end". Otherwise BACKWARD_END waits on "dizzy_land"
				// directly.
				if(m_IsEscape)
				{
					// ノックバック終了へ.
					m_Phase = PROC_ID.BACKWARD_START;
				}
				else{
					// ノックバック終了へ.
					m_Phase = PROC_ID.BACKWARD_END;
				}
				break;
			
			case PROC_ID.BACKWARD_START:
				// Waits for the current dizzy animation to finish before starting "dizzy_end".
				if( boss.IsAnimEnd() ) {
					m_Phase = PROC_ID.BACKWARD_END;
					boss.PlayAnim( "dizzy_end" );
				}
			break;
			
			case PROC_ID.BACKWARD_END:
				if( boss.IsAnimEnd() ) {
					m_Phase = PROC_ID.START_ENTRY_ANM;
					// Note:TimeLine制御なので待ちはいらない
				}
			break;
			
			case PROC_ID.START_ENTRY_ANM:
				// 台から降りる.
				boss.SetHitCheckFloor( false );

				// Floor checking is turned off and the boss is pinned static, so the final
				// animation plays where it stands.
				boss.FlagStatic = true;

				if(m_IsEscape)
				{
					//元に戻らないように別途指定する.
					boss.ChangeBattleMode( string.Empty, false, 0f, false );

					// 逃げる.destroyフェードへ.
					m_IsStartEscape = true;
					// On escape, the callback forces the life of each alive element in the current
					// area to zero and sets the option that disables its drops.
					appTeamManager.localTeam.stageSetting.GetCurrentArea().CallElement(
						(o) =>
						{
							if(o.isAlive)
							{
								o.SetLife(0.0f, true);
								o.SetOption(appObjectElement.OPTION_DROPDISABLE);
							}
						}
					);
				}
				else
				{
					//直前の状態に戻す.
					boss.ChangeBattleMode( string.Empty, boss.BattleModeDispFlipHH, 0f, false );
				}

				// ネガホロは非表示になっているはずなので、ここで表示する
				// メッセージウィンドウ表示中か、カメラアクト終了直後を狙う。
				// カメラアクトでキャラクター化したときは、当然ネガホロからキャラクターに切り替わるので、ここで出すとおかしくなる
				// ネガホロからキャラクターに切り替わる間ははったりで隠している？ようなので
				if( !(m_Owner is appCharaBossCastle) )
				{
					// Every owner except a castle boss is made visible again here. The option
					// check below then picks the phase that follows.
					m_Owner.SetDisp( true );
					m_Phase = PROC_ID.WAIT_ENTRY_ANM;
				}
				
				// An escape-option owner either dashes out (WAIT_MOVE_OUT) or plays "escape". Any
				// other owner plays its death animation, which becomes "dead_air" after a fall.
				if( m_Owner.elementBase.IsOption(appObjectElement.OPTION_ESCAPE) ) {
					// 復帰時立ち絵はノックバック動作後なので、登場アニメがある場合はありません
					if( m_IsMoveOut ) {
						m_Owner.PlayAnim( "dash", 1f, true );
						m_Phase = PROC_ID.WAIT_MOVE_OUT;
					}
					else {
						m_Owner.PlayAnim( "escape" );
						m_Phase = PROC_ID.WAIT_ENTRY_ANM;
					}
				}
				else {
					// 登場アニメ番号の取得（デフォルトは死亡アニメ）
					string animNo = GetDeadAnimName();
					
					if( m_IsNeedFall ) {
						animNo =  "dead_air";
					}
					
					// 登場アニメ
					m_Owner.PlayAnim( animNo );
					m_Phase = PROC_ID.WAIT_ENTRY_ANM;
				}
				break;
			
			case PROC_ID.WAIT_ENTRY_ANM:
				// While waiting, DropProc is called on each frame unless the boss is escaping,
				// since the escape path already dropped at the camera step.
				if( !m_IsEscape) {
					// ドロップ
					DropProc();
				}
				
				// 登場アニメ再生
				bool isEnd = false;
				// A castle owner finishes at once because it has no animation. Any other owner
				// waits for its animation to end.
				if( m_Owner is appCharaBossCastle ) {
					// 結界はアニメーションがない
					isEnd = true;
				}
				else if( m_Owner.IsAnimEnd() ) {
					isEnd = true;
				}
				
				if( isEnd ) {
					ChangePhaseEnd();
				}
				break;
			
			case PROC_ID.WAIT_MOVE_OUT:
				if( !m_IsEscape) {
					// ドロップ
					DropProc();
				}
				
				// 登場アニメ再生
				bool isEnd2 = false;
				if( m_Owner is appCharaBossCastle ) {
					// 結界は画面外に出さない
					isEnd2 = true;
				}
				else {
					// On each frame the owner is turned and moved right at the BOSS_ESCAPE_SPEED
					// value. For example, with posX 100, bodyR 10 and right bound 110, 100 + 10 >=
					// 110 ends the move. Without a stage setting no bound is checked.
					m_Owner.SetDispDircRight();
					m_Owner.SetMoveDircRight();
					m_Owner.SetFowardSpeed( appCommon.instance.valueList.GetFieldFloat("BOSS_ESCAPE_SPEED") );
					appStageSetting stgSetting = m_Owner.element.GetStageSetting ();
					if( stgSetting != null ) {
						float posX = m_Owner.GetBaseObjectLayerPos().x;
						float bodyR = m_Owner.GetBodyRadius();
						float leftPosX = stgSetting.GetMostLeftPos();
						float rightPosX = stgSetting.GetRightPos();
						if( posX - bodyR <= leftPosX || posX + bodyR >= rightPosX ) {
							isEnd2 = true;
						}
					}
				}
				if( isEnd2 ) {
					ChangePhaseEnd();
				}
				break;
			
			case PROC_ID.END:
				// At END only an escape-option owner has its element destroyed. Any other owner
				// stays in END.
				if( m_Owner.elementBase.IsOption( appObjectElement.OPTION_ESCAPE ) ) {
					m_Owner.element.Destroy();
				}
				break;
		}
	}
	


	/// <summary>
	/// Floor hit checking is enabled first, then its result is read. A boss not in fall mode always
	/// needs a fall. A boss in fall mode needs one only when no floor hit is reported, and its fall
	/// flag is then cleared. The boss is pinned static until FALL_START releases it, and
	/// base.OnBegin runs last.
	/// </summary>
	public override void OnBegin()
	{
		boss.SetHitCheckFloor(true);

		if(boss.GetFall())
		{
			if( !boss.IsFloorHitResult() ) {
				m_IsNeedFall = true;
				boss.SetFall(false);
			}
		}
		else{
	        m_IsNeedFall = true;
	    }

		if( m_IsNeedFall )
		{
			boss.FlagStatic = true;
		}

		base.OnBegin();
	}
}

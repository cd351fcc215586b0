/*
 * Boss whose weak point sits on separate bit bosses in the same area. Once the boss is initialised
 * and unpaused, a timer runs down; then every other boss element of the current area that is a bit
 * is linked back to this boss, and a random bit becomes the weak point. After that, the weak point
 * moves to another living bit every five seconds or when its bit dies. If no living bit is left,
 * the boss itself takes the weak point. Dizziness strips the bits' weak points and gauges, the
 * boss's death sends DEAD to every living bit, and only one bit attacks at a time.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[AddComponentMenu ("Scripts/Objects/Chara/Boss/appCharaBossGolem")]
public class appCharaBossGolem : appCharaBossActGrp
{
	const int WEAK_POINT_ON = 0;	// 弱点on

	const float CHANGE_WEAKPOINT_TIME = 5.0f;

	/// <summary>
	/// Null until InitializeWeakPoint runs. Update treats null as "bits not collected yet".
	/// </summary>
	appCharaBossBit[] bits = null;
	/// <summary>
	/// Index of the weak-point bit. A value equal to the bit count means no bit holds it.
	/// </summary>
	int currentWeakPointId = 0;
	/// <summary>
	/// Seconds until the next weak-point move. Before the bits are collected, it instead delays
	/// their collection by five seconds.
	/// </summary>
	float changeWeakPointTimer = CHANGE_WEAKPOINT_TIME;

	/**
	 *	破棄
	 */
	public override void Release ()
	{
		UnityEngine.Debug.Log("ゴーレム破棄");

		if ( bits != null ) {
			for ( int i = 0, l = bits.Length ; i < l ; i++ ) {
				if ( bits[i] != null ) {
					bits[i].element.Destroy();
					bits[i] = null;
				}
			}
		}

		base.Release();
	}


	/**
	 *	アクションを設定
	 */
	protected override void SetupAction()
	{
		base.SetupAction();

		if ( m_Action != null ) {
			m_Action.Add( (int)appBossAction.Type.ATTACK01, new appBossAction_Attack_Harpy( this ) );
			m_Action.Add( (int)appBossAction.Type.CHARGE_ATTACK01, new appBossAction_ChargeAttack( this ) );
			m_Action.Add( (int)appBossAction.Type.ANGER, new appBossAction_Anger( this ) );
			m_Action.Add( (int)appBossAction.Type.MOVE_AIR_SPLINE, new appBossAction_MoveAirSpline( this ) );
			m_Action.Add( (int)appBossAction.Type.STATUS, new appBossAction_Status( this ) );
			m_Action.Add( (int)appBossAction.Type.CONDITION_DAMAGE, new appBossActionGolem_ConditionDamage( this ) );
		}
		
		NoWeakPoint();
	}


	public void InitializeWeakPoint()
	{
		List<appCharaBossBit> temp = new List<appCharaBossBit>();

		appStageSetting setting = appTeamManager.localTeam.stageSetting;
		if ( setting != null ) {
			appStageSetting.AreaInfo area = setting.GetCurrentArea();
			if ( area != null ) {
				List<appObjectElement> elements = area.bossElements;
				for ( int i = 0, l = elements.Count ; i < l ; i++ ) {
					// The boss's own element is skipped, so only other elements can become bits.
					if ( elements[i] == elementBase ) {
						continue;
					}
					appCharaBossBit bit = elements[i].GetOwner() as appCharaBossBit;
					if ( bit != null ) {
						bit.golem = this;
						temp.Add( bit );
					}
				}
			}
		}

		// An empty array is stored when no bit is found, so collection is not retried.
		bits = temp.ToArray();

		if ( bits.Length > 0 ) {
			int num = bits.Length;

			//最初の弱点をビットからランダムで決定
			int id = UnityEngine.Random.Range( 0, num );
			currentWeakPointId = id;
			bits[id].ChangeWeakPoint( WEAK_POINT_ON );
			// The first weak point lasts twice the normal time, ten seconds.
			changeWeakPointTimer = CHANGE_WEAKPOINT_TIME*2;
		}
	}


	/**
	 *	弱点をリセット
	 */
	public void ResetWeakPoint()
	{
		if ( bits != null ) {
			foreach ( appCharaBossBit bit in bits ) {
				bit.NoWeakPoint();
			}

			// Setting the id to the count marks no current bit, so RandomizeWeakPoint clears
			// nothing before it chooses.
			currentWeakPointId = bits.Length;

			//ビットの生存確認して、ランダムに弱点状態にさせる
			RandomizeWeakPoint();
		}

		// NoWeakPoint is also called on the boss itself.
		NoWeakPoint();
	}


	/**
	 *	弱点ビットのランダム選択・設定
	 */
	bool RandomizeWeakPoint()
	{
		int num = bits.Length;
		int id = UnityEngine.Random.Range( 0, num );
		bool change = true;

		// The scan starts at a random index and walks the bits as a ring, skipping the current bit
		// and dead ones. With 4 bits, a start of 2 and a current bit of 2, it tries 3, 0, 1 and
		// stops on wrapping back to 2. It returns false after moving the weak point and restarting
		// the timer, and true when the loop finds no bit.
		for ( int i = id; ; ) {
			if ( i != currentWeakPointId && bits[i].IsDead() == false ) {
				if ( currentWeakPointId < num ) {
					bits[currentWeakPointId].NoWeakPoint();
				}

				bits[i].ChangeWeakPoint( WEAK_POINT_ON );
				changeWeakPointTimer = CHANGE_WEAKPOINT_TIME;
				currentWeakPointId = i;
				change = false;
				break;
			}

			i = ( i + 1 ) % num;
			if ( i == id ) {
				break;
			}
		}

		return change;
	}

	protected override void Update ()
	{
		base.Update();

		if ( bits != null ) {
				//ビットの状態を確認して管理する
			int num = bits.Length;

				//ゴーレムが死んでたらビットも全滅
			if ( IsDead() ) {
				foreach ( appCharaBossBit bit in bits ) {
					// Every living bit is sent DEAD on each update while the boss is dead.
					if ( bit != null && bit.action != null && bit.IsDead() == false ) {
						bit.action.Request( (int)appBossAction.Type.DEAD );
					}
				}

			} else {
				if ( isInitialized == false || isPaused == true ) {
					return;
				}

				if ( m_Condition.HasType( appCondition.Type.DIZZY ) ) {
						//めまいになったら弱点を無くす
					foreach ( appCharaBossBit bit in bits ) {
						if ( bit != null && bit.action != null ) {
							bit.NoWeakPoint();
								//ビットにかぶったUIを非表示に！
							bit.ReleaseUiLifeGauge();
						}
					}

				} else {
						//めまいでなければ攻撃に合わせて弱点ビットの状態を変化させる
					if ( currentWeakPointId < num ) {
						// A dead weak-point bit forces an immediate move instead of waiting for
						// the timer.
						if ( bits[currentWeakPointId].IsDead() == true ) {
							if ( RandomizeWeakPoint() ) {
								ChangeWeakPoint( WEAK_POINT_ON );
								currentWeakPointId = num;
								// The out-of-range id and the negative timer stop all later moves,
								// leaving the weak point on the boss.
								changeWeakPointTimer = -1.0f;
							}
						} else {
							if ( changeWeakPointTimer > 0.0f ) {
								changeWeakPointTimer -= sysTimerManager.DeltaTime;
								if ( changeWeakPointTimer <= 0.0f ) {
									RandomizeWeakPoint();
								}
							}
						}
					}

						//誰かが攻撃してる場合はその弱点以外のアクションをNUTに
					int attackId = -1;
					bool attack = false;
					// attack records that one bit has already requested an attack this update, and
					// any later requester is sent NUT. attackId ends as the last bit already in an
					// attack action, and every other bit is then sent NUT.
					for ( int i = 0 ; i < num ; i++ ) {
						appCharaBossBit gel = bits[i];
						if ( gel != null ) {
							if ( gel.IsAction( appCharaAction.Type.ATTACK ) == true ||
								 gel.IsAction( appCharaAction.Type.CHARGEATTACK ) == true ) {
								attackId = i;
							}

							if ( gel.IsActionRequest( appCharaAction.Type.ATTACK ) == true ||
								 gel.IsActionRequest( appCharaAction.Type.CHARGEATTACK ) == true ) {
								if ( attack == false ) {
									attack = true;

								} else {
									gel.RequestAction( appCharaAction.Type.NUT );
								}
							}
						}
					}

					if ( attackId != -1 ) {
						for ( int i = 0 ; i < num ; i++ ) {
							if ( i != attackId && bits[i] != null ) {
								bits[i].RequestAction( appCharaAction.Type.NUT );
							}
						}
					}
				}
			}

		} else {
				//ビットの初期化は監視し続ける
			if ( isInitialized == false || isPaused == true ) {
				return;
			}

			// Bit collection is retried here only while bits is null.
			changeWeakPointTimer -= sysTimerManager.DeltaTime;
			if ( changeWeakPointTimer <= 0.0f ) {
				InitializeWeakPoint();
			}
		}
	}
}

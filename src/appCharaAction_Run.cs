/*
 * Running action: each frame it checks for stop conditions, tries dash and normal attacks, and
 * otherwise moves the character. Allies change speed to keep pace with their group slot. Update
 * sets the order: IsCancelCheck, UpdateAttack, UpdateAttackAuto for allies, the catch-up factor,
 * PlayAnim, UpdateSpeed, facing, foot smoke and the m_MoveTime timer. m_MoveTime gates the dash
 * chance and is reset whenever an attack branch takes the frame. m_AttackReset is cleared each
 * frame and set while the attack wait time is under m_TimeLimit, and while set it holds the
 * character in idle pose instead of attacking.
 */
using System;
using UnityEngine;

/// <summary>
/// アクション：走り.
/// </summary>
public class appCharaAction_Run : appCharaAction {
	//=========================================================================
	// クラス定義.
	//=========================================================================

	//=========================================================================
	// 定数定義.
	//=========================================================================

	//=========================================================================
	// メンバ変数.
	//=========================================================================
	protected string m_AnimId = appCharaAnim.RUN;
	/// <summary>
	/// Base distance for the ally catch-up range. Initialize replaces it with a common game
	/// parameter.
	/// </summary>
	protected float m_Range = 1.5f;
	
	/// <summary>
	/// Set once the dash chance effect has been shown in this run. It keeps the effect from
	/// appearing again until OnBegin clears it.
	/// </summary>
	protected bool m_Effect = false;
	protected float m_MoveTime = 0;
	protected bool m_Smoke = false;
	
	/// <summary>
	/// Attack wait threshold, drawn at random once in Initialize.
	/// </summary>
	protected float m_TimeLimit = 0f;
	
	protected bool m_AttackReset = false;
	
	//=========================================================================
	// コンストラクタ/デストラクタ.
	//=========================================================================
	public appCharaAction_Run( appChara owner ) : base( "run", Type.RUN, owner ) {}
	public appCharaAction_Run( string name, Type actType, appChara owner ) : base( name, actType, owner ) {}

	//=========================================================================
	// 派生メソッド.
	//=========================================================================
	///----------------------------------------------------------
	/// <summary>
	///	初期化<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool Initialize( sysActionController controller ){
		if ( ! base.Initialize( controller ) ){ return false; }
		if ( m_Owner.GetRangeType() == appCommonParam.RangeType.LONG ){
			// Long-range types draw a value from 0.8 to 1.2, and others from 0.35 to 0.65. A
			// larger limit keeps m_AttackReset true for longer and so holds the character back
			// from attacking.
			m_TimeLimit = m_Owner.Random.Range( 0.8f, 1.2f );
		} else {
			m_TimeLimit = m_Owner.Random.Range( 0.35f, 0.65f );
		}
		m_Range = appCommonParam.GetConstFloat( appCommonParam.Category.GAME, appCommonParam.LRANGE_CHECK_DIST );
		
		return( true );
	}

	///----------------------------------------------------------
	/// <summary>
	///	破棄<br />
	/// </summary>
	///----------------------------------------------------------
	public override void Release(){
		base.Release();
	}

	///----------------------------------------------------------
	/// <summary>
	///	操作情報の更新<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool UpdateOperation(){
		appObject.OperationType operationType = m_Owner.element.GetOperationType();
		// The checks run in order and return on the first accepted request. A refused request
		// falls through to the next check.
		if ( operationType == appObject.OperationType.STOP ){
			// 通常：戻った場合は待機.
			if ( m_Owner.RequestAction( appCharaAction.Type.NUT ) ){ return( true ); }
		}
		if ( operationType == appObject.OperationType.GUARD ){
			// 守り.
			if ( m_Owner.RequestAction( appCharaAction.Type.GUARD ) ){ return( true ); }
		}
		if ( appObjectUtil.IsBackStep( operationType ) ){
			if( m_Owner.RequestAction( appCharaAction.Type.BACKSTEP ) ){ return true; }
		}
		if ( operationType == appObject.OperationType.JUMP ){
			if ( m_Owner.RequestAction( appCharaAction.Type.JUMP ) ){ return( true ); }
		}
		return( false );
	}

	///----------------------------------------------------------
	/// <summary>
	///	フレーム更新<br />
	/// </summary>
	///----------------------------------------------------------
	public override void Update(){
		base.Update();
		
		// 操作情報の反映.
		appObject.OperationType operationType = m_Owner.element.GetOperationType();
		
		// キャンセルチェック.
		if ( IsCancelCheck() ){
			// A cancel has already requested NUT. The timer is cleared so the dash count of any
			// later run starts from zero.
			m_MoveTime = 0f;
			return;
		}
		
		int posIndex = GetPosIndex();
		// Cleared every frame before UpdateAttack decides the wait window again.
		m_AttackReset = false;
		// When an attack branch takes the frame, the movement, animation and facing updates below
		// are skipped and the dash timer restarts.
		if ( UpdateAttack( operationType, posIndex ) ){
			m_MoveTime = 0f;
			return;
		}
		
		float speed = 1f;
		
		bool is_ally = m_Owner.isAlly;
		if( is_ally ){
			if ( UpdateAttackAuto( operationType, posIndex ) ){
				m_MoveTime = 0f;
				return;
			}
		}
		if ( is_ally ){
			// The catch-up range is twice m_Range, but at least 1.0. dt is positive when the slot
			// lies to the right of the owner.
			float range = m_Range * 2f;
			if ( range < 1.0f ){
				range = 1.0f;
			}
			float leaderPosX = m_Owner.GetPlayer().GetGroupPosX( m_Owner.element );
			float dt = leaderPosX - m_Owner.GetPos().x;	// 先頭キャラ座標差分.
			if ( operationType == appObject.OperationType.MOVE_RIGHT ||
					operationType == appObject.OperationType.DASH_RIGHT ||
					operationType == appObject.OperationType.ATTACK_1 ){
				// Example with range 3: dt 4 gives speed 1 + (4 - 3) = 2. dt -1 gives 1 - 0.2 =
				// 0.8. dt -3 would give 0.4, which is raised to 0.5. The slowdown is skipped when
				// m_Type is 3.
				if ( dt > range ){
					// 右方向で自分が遅い場合はスピード加速.
					float spedUp = 1.0f + ( Mathf.Abs(dt) - range ) * 1.0f;
					speed *= spedUp;
				} else if ( dt < 0f && m_Type != 3 )
				{
					float spedDown = 1.0f - Mathf.Abs(dt) * 0.2f;
					if ( spedDown < 0.5f ){
						spedDown = 0.5f;
					}
					speed *= spedDown;
				}
			} else {
				// This mirrors the rightward case for other operations. The owner speeds up when
				// more than range to the right of its slot, and otherwise slows to between 0.5 and
				// 1.0 when it is right of the slot... when the slot lies to its right, using the
				// same formula.
				if ( dt < -range ){
					// 左方向で自分が速い場合はスピード加速.
					float spedUp = 1.0f + ( Mathf.Abs(dt) - range ) * 1.0f;
					speed *= spedUp;
				} else if ( dt > 0f && m_Type != 3 )
				{
					float spedDown = 1.0f - Mathf.Abs(dt) * 0.2f;
					if ( spedDown < 0.5f ){
						spedDown = 0.5f;
					} else if ( spedDown > 1.0f )
					{
						spedDown = 1.0f;
					}
					speed *= spedDown;
				}
			}
		}
		
		PlayAnim();
		
		// 速度更新.
		UpdateSpeed( speed );
		
		// 方向変更.
		if ( operationType == appObject.OperationType.MOVE_RIGHT || operationType == appObject.OperationType.DASH_RIGHT ){
			// MOVE_RIGHT and DASH_RIGHT face right, while STOP and DASH_LEFT face left. Other
			// operations keep the current facing.
			m_Owner.SetDispDircRight();
		} else if ( operationType == appObject.OperationType.STOP || operationType == appObject.OperationType.DASH_LEFT ){
			m_Owner.SetDispDircLeft();
		}
		// The movement direction is copied from the facing just set.
		m_Owner.SetMoveDirc( m_Owner.GetDispDirc() );
		
		// Foot smoke is created once per animation loop. The flag blocks repeats and is cleared
		// when the loop ends.
		if ( m_Owner.isGroundMode && m_Owner.GetAnim() == m_AnimId ){
			if ( !m_Smoke ){
				m_Smoke = true;
				m_Owner.CreateEffect_FootSmoke();
			}
			if ( m_Owner.IsAnimLoopEnd() ){
				m_Smoke = false;
			}
		}
		
		float timeSpeed = sysTimerManager.DeltaTime;
		// In rain the timer advances at 30 percent unless the group leader has the anti-rain
		// ability. Reaching RUN2DASH_TIME then takes about 3.3 times as long.
		if ( m_Owner.condition.HasType( appCondition.Type.WEATHER_RAIN ) )
		{
			appTeamPlayer player = m_Owner.GetPlayer();
			if ( player != null )
			{
				appCharaElement leaderChara = player.GetLeaderElement();
				if ( leaderChara != null && false == leaderChara.dataBase.HasAbility( appAbility.Type.ANTI_WEATHER_RAIN ) )
				{
					timeSpeed *= 0.3f;
				}
			}
		}
		m_MoveTime += timeSpeed;
	}


	/// 攻撃更新
	protected virtual bool UpdateAttack(appObject.OperationType operationType, int posIndex) {
		// m_AttackReset marks the wait window: it is true while the owner's attack wait time is
		// below m_TimeLimit. The wait time is advanced only inside that window.
		if ( m_Owner.GetAttackWaitTime() < m_TimeLimit )
		{
			m_AttackReset = true;
		}
		
		if ( m_AttackReset )
		{
			m_Owner.UpdateAttackWaitTime();
		}

		// ダッシュ攻撃チャンス.
		if ( !m_Effect && m_Owner.HasDashAttack() && 
					m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) == null
					){
			// ダッシュ攻撃可能.
			if( posIndex == 0 && m_MoveTime > appCommonParam.RUN2DASH_TIME ){
				// ダッシュ攻撃可能にしとく.
				m_Owner.SetDashAttack( true );
				// エフェクト.
				appTeamPlayer player = m_Owner.GetPlayer();
				// The dash flag is set even without a player, but the chance effect on every group
				// object needs one. Once the effect is shown, m_Effect blocks this whole block for
				// the rest of the run.
				if ( player != null ){
					m_Effect = true;
					player.CallObject( delegate( appObject obj ){
							// チャンス演出程度のエフェクト.
							obj.CreateEffect_Chance( "Eff_action_chance", null, obj.GetDispDirc() );
					} );
				}
			}
		}
		
		// On attack input, allies first try a dash attack and then apply the holding rules for
		// their range type. Non-allies request an attack directly.
		if ( appObjectUtil.IsAttack( operationType ) ){
			// 攻撃アクション要求.
			if( m_Owner.isAlly ) {
				// The group front (index 0) dashes after running longer than RUN2DASH_TIME. Other
				// members dash only while the group's top object is already dashing.
				if ( m_Owner.HasDashAttack() ){
					if( posIndex == 0 ){
						// ダッシュアタック.
						if( m_MoveTime > appCommonParam.RUN2DASH_TIME && m_Owner.RequestAction( appCharaAction.Type.DASH ) ){
							return true;
						}
					} else {
						// ダッシュアタック.
						appObject topObject = m_Owner.GetPlayer().GetGroupTopObject();
						if( topObject != null && topObject.IsAction( appCharaAction.Type.DASH ) && m_Owner.RequestAction( appCharaAction.Type.DASH ) ){
							return true;
						}
					}				
				}
				
				// Long-range followers outside the wait window attack only when they are ahead of
				// their slot (dt below 0). The long-range front holds in idle pose during the
				// window and attacks otherwise.
				if ( m_Owner.GetRangeType() == appCommonParam.RangeType.LONG )
				{
					// 遠距離タイプは剣出してないときは出して止まる.
					if ( posIndex > 0 )
					{
						if ( !m_AttackReset )
						{
							float toLeaderDist = 0.0f;
							float leaderPosX = m_Owner.GetPlayer().GetGroupPosX( m_Owner.element );
							float dt = leaderPosX - m_Owner.GetPos().x;//先頭キャラ座標差分.
							if ( dt < toLeaderDist && m_Owner.RequestAttackAction() ){ return true; }
						}
					}
					else
					{
						if ( m_AttackReset )
						{
							if ( m_Owner.GetAnim() != appCharaAnim.NUT ){
								m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
							}
							// Returning true consumes the frame without moving. The owner stands
							// in place, and Update resets m_MoveTime.
							return( true );
						}
						else
						{
							if ( m_Owner.RequestAttackAction() ){ return true; }
						}
					}
				}
				else
				{
					// For other range types during the wait window, the front holds, and so does a
					// follower more than 0.1 ahead of its slot. All other cases fall through to
					// the attack request.
					if ( m_AttackReset )
					{
						if ( posIndex > 0 )
						{
							float leaderPosX = m_Owner.GetPlayer().GetGroupPosX( m_Owner.element );
							float dt = leaderPosX - m_Owner.GetPos().x;//先頭キャラ座標差分.
							if ( dt < ( -0.1f ) )
							{
								if ( m_Owner.GetAnim() != appCharaAnim.NUT ){
									m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
								}
								return( true );
							}
						}
						else
						{
							if ( m_Owner.GetAnim() != appCharaAnim.NUT ){
								m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
							}
							return( true );
						}
					}
					
					if ( m_Owner.RequestAttackAction() ){ return true; }
				}
			}else {
				if ( m_Owner.RequestAttackAction() ){ return true; }
			} 
		}
		
		return false;
	}

	/// 自動攻撃部分
	protected virtual bool UpdateAttackAuto(appObject.OperationType operationType, int posIndex) {

		// 自動攻撃中の場合は、強制攻撃.
		if ( m_Owner.IsAutoAttack() )
		{
			// Auto attack forces ATTACK_1 as the operation before requesting an attack, and falls
			// back to NUT. If neither request is accepted, false lets the run continue. Allies
			// inside the wait window hold in idle pose instead.
			if ( m_Owner.isAlly )
			{
				// 自枠なら待機アクションに遷移するかどうか.
				if ( m_AttackReset ){
					if ( m_Owner.GetAnim() != appCharaAnim.NUT ){
						m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
					}	
					return( true );
				}
				
				m_Owner.element.SetOperationType( appObject.OperationType.ATTACK_1 );
				if ( m_Owner.RequestAttackAction()){ return( true ); }
				if ( m_Owner.RequestAction( appCharaAction.Type.NUT ) ){ return( true ); }
			}
			else
			{
				m_Owner.element.SetOperationType( appObject.OperationType.ATTACK_1 );
				if ( m_Owner.RequestAttackAction()){ return( true ); }
				if ( m_Owner.RequestAction( appCharaAction.Type.NUT ) ){ return( true ); }
			}
		}
		return false;

	}

	/// <summary>
	/// アニメーションの設定
	/// </summary>
	public virtual void PlayAnim(){ 
		// On the ground, m_AnimId loops if the owner has it and RUN loops otherwise. In the air,
		// JUMP_AIR plays without the loop flag.
		if ( m_Owner.isGroundMode ){
			if ( m_Owner.HasAnim( m_AnimId ) )
			{
				if ( m_Owner.GetAnim() != m_AnimId ){
					m_Owner.PlayAnim( m_AnimId, 1.0f, true );	// ループ.
				}
			}
			else
			{
				if ( m_Owner.GetAnim() != appCharaAnim.RUN ){
					m_Owner.PlayAnim( appCharaAnim.RUN, 1.0f, true );	// ループ.
				}
			}
		} else {
			if ( m_Owner.GetAnim() != appCharaAnim.JUMP_AIR ){
				m_Owner.PlayAnim( appCharaAnim.JUMP_AIR, 1.0f );
			}
		}
	}
	
	/// <summary>
	/// 速度の設定
	/// </summary>
	public virtual void UpdateSpeed(float speed=1f){ 
		// Example: move speed 2 and factor 1.5 give 2 × 1.5 × 1.9 = 5.7. The animation speed
		// follows this value only on the ground.
		float spd = m_Owner.GetMoveSpeed() * speed * 1.9f;
		if ( m_Owner.isGroundMode ){
			// アニメーション再生速度を移動速度から設定. ※アニメーション再生速度を変えないと意味無いので変える.
			m_Owner.SetAnimSpeedFromMoveSpeed( spd );
		}
		// 前進速度.
		m_Owner.SetFowardSpeed( spd );
	}

	///----------------------------------------------------------
	/// <summary>
	///	アクションに遷移できるかどうかをチェック.<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool IsActionChangeTo( appCharaAction.Type actionType ){
		if ( ! base.IsActionChangeTo( actionType ) ){ return( false ); }
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクションから遷移できるかどうかをチェック.<br />
	/// </summary>
	///----------------------------------------------------------
	public override bool IsActionChangeFrom( appCharaAction.Type actionType ){
		if ( ! base.IsActionChangeFrom( actionType ) ){ return( false ); }

		// On the ground, starting a run needs a floor that does not carry STOP_MOVE.
		if ( m_Owner.isGroundMode ){
			// 足場がないのは不正.
			if ( ! m_Owner.IsFloorHitResult() ){ return( false ); }
			// 強制停止.
			if ( m_Owner.GetFloorHitResult().line.IsAttr( sysHitObject.GeoLine.Attr.STOP_MOVE ) ){ return( false ); }
		}
		
		// The wall probe is 1.25 body radii, signed by direction: positive for MOVE_RIGHT and
		// DASH_RIGHT, negative for STOP and DASH_LEFT. For other operations it is the unscaled
		// radius, probing positive.
		float bodySize = m_Owner.GetBodyRadius();
		appObject.OperationType opType = m_Owner.element.GetOperationType();
		if ( opType == appObject.OperationType.MOVE_RIGHT || opType == appObject.OperationType.DASH_RIGHT ){
			bodySize *= 1.25f;
		} else if ( opType == appObject.OperationType.STOP || opType == appObject.OperationType.DASH_LEFT ){
			bodySize *= -1.25f;
		}
		//壁キャンセル判定を広めにしてみる
		if ( m_Owner.CheckHitWall( bodySize ) != null ){ return( false ); }

		// 進める限界値を超えてたら止まる.
		if ( ! IsMoveForward( -0.5f ) ){ return( false ); }
				
		// Entry uses IsMoveForward(-0.5), while IsCancelCheck uses 0.25. With the top at x 10, a
		// long-range follower may start running only at x 9.5 or less, and it is stopped only
		// beyond 10.25.
		return( true );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	キャンセルチェック<br />
	/// </summary>
	///----------------------------------------------------------
	protected virtual bool IsCancelCheck(){
		// 壁ヒット.
		if ( m_Owner.IsWallHitResult() ){
			// Each stop condition requests NUT and reports a cancel only if that request is
			// accepted. A refused request lets the run go on.
			if ( m_Owner.RequestAction( appCharaAction.Type.NUT ) ){ return( true ); }
		}
		// 足場の有無.
		if ( m_Owner.isGroundMode ){
			if ( ! m_Owner.IsFloorHitResult() ){
				if ( m_Owner.RequestAction( appCharaAction.Type.NUT ) ){ return( true ); }
			}
		}
		
		// 進める限界値を超えてたら止まる.
		if ( ! IsMoveForward( 0.25f ) ){
			if ( m_Owner.RequestAction( appCharaAction.Type.NUT ) ){ return( true ); }
		}
		
		return( false );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	これ以上進めるかどうか.<br />
	/// </summary>
	///----------------------------------------------------------
	protected virtual bool IsMoveForward( float range ){
		// 先頭キャラだったら何もしない.
		if ( m_Owner.isAlly ){
			// 先頭キャラのX座標+αの位置まで進む.
			int posIndex = GetPosIndex();
			// Only long-range ally followers are limited. A zero top position counts as no top and
			// allows moving, and the top position includes dead members.
			if ( posIndex > 0 && m_Owner.GetRangeType() == appCommonParam.RangeType.LONG ){
				Vector3 topPos = m_Owner.GetPlayer().GetGroupTopPos( true );	// 死んでる対象も含む.
				if ( topPos != Vector3.zero ){
					if ( m_Owner.GetPos().x > ( topPos.x + range ) ){
						return( false );
					}
				}
			}
		}
		return( true );
	}
	

	///----------------------------------------------------------
	/// <summary>
	///	ダッシュアタックを可能にしたかどうか.<br />
	/// </summary>
	///----------------------------------------------------------
	public virtual bool IsDashAttack(){
		// This is the same time test as the dash chance in UpdateAttack, without the group index
		// or condition checks.
		if ( m_Owner.HasDashAttack() && m_MoveTime > appCommonParam.RUN2DASH_TIME ){
			return( true );
		}
		return( false );
	}
	
	///----------------------------------------------------------
	/// <summary>
	///	アクション開始時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnBegin(){
		// Each entry resets the run state: no chance effect yet, the timer and smoke cleared, and
		// the dash flag off until UpdateAttack sets it again.
		base.OnBegin();
		// エフェクト出してない状態.
		m_Effect = false;
		// 走ってる時間.
		m_MoveTime = 0;
		// 砂埃.
		m_Smoke = false;	
		// ループ再生.アニメ.
		PlayAnim();
		// ダッシュ攻撃の初期化.
		m_Owner.SetDashAttack( false );
		// 入力時間のクリア.
		m_Owner.ResetOperationHoldTime();
	}

	///----------------------------------------------------------
	/// <summary>
	///	アクション終了時に呼ばれます.<br />
	/// </summary>
	///----------------------------------------------------------
	public override void OnEnd(){
		base.OnEnd();
	}

}

/*
 * Drives an enemy character. Gambit commands arrive through OnGambitEvent, which picks an Ai mode
 * (and sometimes an attack id) with SetAi. Each UpdateAi call then runs the matching _Ai method,
 * which either sets a per-frame operation type on m_Element or requests an action such as the
 * charge attack. The wandering modes keep a small state machine in m_AiProc plus the timer and
 * target fields, and SetAi restarts it at 0 whenever the mode changes. Other overrides hide
 * enemies behind a boss fight, clamp movement to the area when wall hits are off, and count kills
 * and free UI on death.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Objects/Chara/appCharaEnemy")]
public class appCharaEnemy : appChara
{
	//==============================
	// メンバ

	protected Ai			m_Ai		= Ai.NONE;
	/// <summary>
	/// Step of the wandering state machines (0, 10, 100, 200); SetAi sets it back to 0 when the
	/// mode changes.
	/// </summary>
	protected int			m_AiProc	= 0;

	/// <summary>
	/// Start position remembered by the range wander at step 0; its random targets are chosen
	/// around it.
	/// </summary>
	protected Vector3		m_AiPos;
	/// <summary>
	/// Seconds spent idling at step 100, compared with m_AiTimeNext to decide when to start
	/// walking.
	/// </summary>
	protected float			m_AiTime;
	protected float			m_AiTimeNext;
	/// <summary>
	/// Goal of the current wander leg; only its x is used.
	/// </summary>
	protected Vector3		m_AiTargetPos;
	/// <summary>
	/// Direction of the current leg, fixed when the leg starts, so arrival can be detected by the
	/// remaining distance changing sign.
	/// </summary>
	protected bool			m_AiTargetRight;

	//==============================
	// プロパティ
	public enum Ai
	{
		NONE,					// 中立
		ATTACK,					// 通常攻撃
		STOPATTACK,				// 通常攻撃に向きを合わせてから
		CHARGEATTACK,			// 溜め攻撃
		APPROACH,				// 近くのキャラへ
		MOVE_RIGHT,				// 右へ移動
		MOVE_LEFT,				// 左へ移動
		ESCAPE,					// 逃げる
		ESCAPE_DASH,			// 逃げる(ダッシュ)
		LOSTESCAPE,				// 逃げる(ロスト限定)
		NUT_STOP,				// 待機
		NUT_MOVE_LR,			// 壁・プレイヤーが来るまで左右に移動
		NUT_MOVE_RANGE_LR,		// 開始位置を基点に左右に移動
		BACKSTEP,				// バックステップ
	}

	//--------------------
	// ボス戦中に奥のレイヤーにいるか
	private bool isInBossStageBackGround
	{
		// True only while the team's stage setting has a current boss element and this object is
		// off the default layer.
		get
		{
			bool inBackGround = false;
			if( appTeamManager.localTeam.stageSetting.GetBossElementCurrent() != null )
			{
				inBackGround = !IsDefaultLayer();
			}
			return inBackGround;
		}
	}

	//==============================
	// 関数

	// 名前
	public override string ToString(){ return "enemy_"+GetId(); }

	//--------------------
	// MonoBehaviourの処理
	
	// 初期化
	protected override void Awake()
	{
		base.Awake();
	}

	//--------------------
	// 解放
	public override void Release()
	{
		base.Release();
	}

	//--------------------
	// 更新
	protected override void Update()
	{
		if( false == isInitialized || isPaused ){ return; }
		base.Update();
		
		// Alive non-boss enemies on a back layer are hidden while a boss element is current and
		// shown otherwise; bosses and default-layer enemies are left alone.
		if( !IsDefaultLayer() && m_Element.isAlive && !isBoss )
		{
			//カメラの奥にいるやつを非表示か表示
			SetDisp( !isInBossStageBackGround );	
		}
	}

	//--------------------
	// 表示に使用しているTransformを更新
	protected override void LateUpdateTransform()
	{
		// 親読みこみ
		base.LateUpdateTransform();
	}
	
	//--------------------
	// 攻撃力
	public override float GetAtk(){ return base.GetAtk(); }
	
	//--------------------
	// ギミック攻撃力
	public override float GetAtkGimmick(){ return base.GetAtkGimmick(); }

	//--------------------
	// 体力設定
	public override void SetLife( float life, bool force )
	{
		base.SetLife( life, force );
	}	

	//--------------------
	// 壁の判定
	public override sysHitObject CheckHitWall( ref Vector3 intersection, Vector3 pos, float vctX, float radius )
	{
		// With wall hits disabled, every branch returns null, so no wall object is reported; the
		// move is instead limited to the area's start and end x, shifted by this layer's offset.
		if( m_ElementBase.IsOption(appObjectElement.OPTION_WALLHIT_DISABLE) )
		{
			appStageSetting.AreaInfo	info = m_ElementBase.GetAreaInfo();
			if( info != null ){
				float	ofsX = GetObjectLayerOffset().x;
				float	left  = info.GetStartPoint().x + ofsX;
				float	right = info.GetEndPoint().x + ofsX;
				// Example: start x 0, offset 0, radius 0.5, pos.x 0.3 and vctX -0.2 give 0.1 - 0.5
				// = -0.4 < 0, so x is pinned to 0.5. Only x is written in this branch; y and z
				// keep what the caller passed in.
				if( left > pos.x+vctX-radius ){
					intersection.x = left + radius;
					return null;
				} else
				if( right < pos.x+vctX+radius ){
					intersection.x = right - radius;
					return null;
				}
			}
			// Inside the area, or with no area info, the full step is applied without any wall
			// check.
			intersection.x = pos.x + vctX;
			intersection.y = pos.y;
			intersection.z = pos.z;
			return null;
		}

		return base.CheckHitWall( ref intersection, pos, vctX, radius );
	}

	//--------------------
	// アクション生成
	protected override void SetupAction()
	{
		base.SetupAction();
		
		if( m_Action != null )
		{
			// Registers the charge attack action that _AiChargeAttack requests, plus a back-step
			// action.
			m_Action.Add(new appCharaAction_ChargeAttack( this ));
			m_Action.Add(new appCharaAction_BackStep( this ));//バックステップ
		}
	}

	//--------------------
	// 操作用：実行可能判定
	public override bool IsOperationUpdate(){ return true; }

	//--------------------
	// 死亡
	protected override void OnDead()
	{
		// Base death handling runs first; the kill is then counted by the security log singleton,
		// and the life gauge and attack count UI are released.
		base.OnDead();
		
		// 倒した数をカウントする
		sysMonoSingleton<sysSecurityLog>.instance.AddEnemyKillNum(this);
		
		// UI
		ReleaseUiLifeGauge();
		ReleaseUiAttackCount();
	}
	
	//--------------------
	// ダメージ通知
	public override void OnDamageLifeDown( appObject.DamageMessageRegister msgReg, float damage )
	{
		base.OnDamageLifeDown( msgReg, damage );
	}

	//--------------------
	// ステート終了時セットアップ
	protected override void StateSetup_End( sysStateMachine state )
	{
		// After base setup the element fires its OBJECT_APPEAR gambit condition; the spawn effect
		// and SelectOn run only for visible non-boss enemies without OPTION_DISABLE_CREATE_EFF.
		base.StateSetup_End( state );

		// ギミック発動
		m_ElementBase.OnGambitEvent( appGambitCondition.Type.OBJECT_APPEAR );

		// 生成エフェクト再生
		if( GetDisp() &&
			!isBoss &&
			!element.IsOption(appObjectElement.OPTION_DISABLE_CREATE_EFF) )
		{
			CreateEffect_Ganerate();

			// 自分より小さいオブジェクトを前にする
			SelectOn( true );
		}
	}

	//==============================
	// AI

	//--------------------
	// Ai設定
	public void SetAi( Ai ai )
	{
		// Setting the mode that is already active is ignored, so a running wander keeps its step;
		// a different mode restarts the step at 0.
		if( m_Ai != ai )
		{
			m_Ai	= ai;
			m_AiProc= 0;
		}
	}

	//--------------------
	// Gambit通知
	public override void OnGambitEvent( appGambitCommand.Type gambitType )
	{
		// Base handling runs first, then the command picks the AI mode; commands not listed here
		// leave the mode unchanged.
		base.OnGambitEvent( gambitType );
		
		switch( gambitType )
		{
		case appGambitCommand.Type.ATTACK_1:		// 通常攻撃
			// ATTACK_1 becomes a charge attack with id defcharge when the character has that
			// attack parameter; otherwise it is a plain attack with whatever attack id is already
			// set.
			if( null != GetAttackParam( "defcharge" ) )
			{
				m_Element.SetAttackId( "defcharge" );
				SetAi( Ai.CHARGEATTACK );
			}
			else
			{
				SetAi( Ai.ATTACK );
			}
			break;
		case appGambitCommand.Type.ATTACK_2:		// 通常攻撃2
			SetAi( Ai.ATTACK );
			break;
		case appGambitCommand.Type.ATTACK_3:		// 通常攻撃3
			SetAi( Ai.ATTACK );
			break;
		case appGambitCommand.Type.STOPATTACK_1:	// 通常攻撃	止まって向き変え込み
			SetAi( Ai.STOPATTACK );
			break;
		case appGambitCommand.Type.APPROACH:		// 近づく
			SetAi( Ai.APPROACH );
			break;
		case appGambitCommand.Type.MOVE_RIGHT:		// 右へ移動
			SetAi( Ai.MOVE_RIGHT );
			break;
		case appGambitCommand.Type.BACKSTEP:		// バックステップ
			SetAi( Ai.BACKSTEP );
		break;
		case appGambitCommand.Type.MOVE_LEFT:		// 左へ移動
			SetAi( Ai.MOVE_LEFT );
			break;
		case appGambitCommand.Type.ESCAPE:			// 逃げる
			SetAi( Ai.ESCAPE );
			break;
		case appGambitCommand.Type.ESCAPE_DASH:		// 逃げる(ダッシュ)
			SetAi( Ai.ESCAPE_DASH );
			break;
		case appGambitCommand.Type.LOSTESCAPE:		// 逃げる(ロスト限定)
			SetAi( Ai.LOSTESCAPE );
			break;
		case appGambitCommand.Type.NUT_STOP:		// 待機
			SetAi( Ai.NUT_STOP );
			break;
		case appGambitCommand.Type.NUT_MOVE_LR:		// 壁・プレイヤーが来るまで左右に移動
			SetAi( Ai.NUT_MOVE_LR );
			break;
		case appGambitCommand.Type.NUT_MOVE_RANGE_LR:// 開始位置を基点に左右に移動
			SetAi( Ai.NUT_MOVE_RANGE_LR );
			break;
		// ACTION_1 to ACTION_5 set attack ids action01 to action05 and attack; ACTION_6 sets the
		// charge id and charge-attacks.
		case appGambitCommand.Type.ACTION_1:
			m_Element.SetAttackId( "action01" );
			SetAi( Ai.ATTACK );
			break;
		case appGambitCommand.Type.ACTION_2:
			m_Element.SetAttackId( "action02" );
			SetAi( Ai.ATTACK );
			break;
		case appGambitCommand.Type.ACTION_3:
			m_Element.SetAttackId( "action03" );
			SetAi( Ai.ATTACK );
			break;
		case appGambitCommand.Type.ACTION_4:
			m_Element.SetAttackId( "action04" );
			SetAi( Ai.ATTACK );
			break;
		case appGambitCommand.Type.ACTION_5:
			m_Element.SetAttackId( "action05" );
			SetAi( Ai.ATTACK );
			break;
		case appGambitCommand.Type.ACTION_6:
			m_Element.SetAttackId( "charge" );
			SetAi( Ai.CHARGEATTACK );
			break;
		};
	}

	//--------------------
	// Ai
	protected override void UpdateAi()
	{
		// m_Ai is written directly here, so m_AiProc is not reset; any later SetAi with another
		// mode differs from NONE and resets it.
		if( false == m_Element.IsActive() || !isEnableDisp || m_Element.IsOption(appObjectElement.OPTION_SLEEP) )
		{
			m_Ai = Ai.NONE;
			m_Element.SetOperationType( OperationType.STOP );
			return;
		}
		
		// NONE has no case, so the operation type set earlier stays as it is.
		switch( m_Ai )
		{
		case Ai.ATTACK:
			_AiAttack();
			break;
		case Ai.STOPATTACK:
			_AiStopAttack();
			break;
		case Ai.CHARGEATTACK:
			_AiChargeAttack();
			break;
		case Ai.APPROACH:
			_AiApproach();
			break;
		case Ai.MOVE_RIGHT:
			_AiMoveRight();
			break;
		case Ai.BACKSTEP:
			_AiBackStep();
			break;
		case Ai.MOVE_LEFT:
			_AiMoveLeft();
			break;
		case Ai.ESCAPE:
			_AiEscape();
			break;
		// ESCAPE_DASH shares _AiEscape, which reads m_Ai to choose dashing over walking.
		case Ai.ESCAPE_DASH:
			_AiEscape();
			break;
		case Ai.LOSTESCAPE:
			_AiLostEscape();
			break;
		case Ai.NUT_STOP:
			_AiNutStop();
			break;
		case Ai.NUT_MOVE_LR:
			_AiNutMoveLR();
			break;
		case Ai.NUT_MOVE_RANGE_LR:
			// A span of 4 puts wander targets within 2 units either side of the start position.
			_AiNutMoveRangeLR(4.0f);
			break;
		};
	}

	//--------------------
	// 通常攻撃
	protected virtual void _AiAttack()
	{
		// Only sets the attack operation on every update; facing is not changed.
		m_Element.SetOperationType( OperationType.ATTACK_1 );
	}

	//--------------------
	// 止まって通常攻撃
	protected virtual void _AiStopAttack()
	{
		// 攻撃対象がこちらに向いているかチェックする
		if( IsAttackTarget() ){
			// When a target is in attack range but the hit check for the current facing returns
			// nothing, the enemy turns around before attacking.
			if( null == m_AttackHit.GetResult( GetPos(), IsDispDircRight() ) ){
				ReverseDispDirc();
			}
		}
		else
		{
			// 最も近い生存済みキャラ
			appObject targetObject = appObjectUtil.GetObjectNear( GetObjectLayer().GetCharaList( GetReverseSide() ), GetPos(), (p) => { return p.IsAlive() && p.IsDamageHitEnable(); } );
			// Otherwise it faces the nearest alive, hittable character of the opposite side by x;
			// equal x keeps the facing. The attack operation is set either way, even with no
			// target.
			if( targetObject != null ){
				// 目標へ向く
				float	distX = targetObject.GetPos().x - GetPos().x;
				if( distX < 0.0f ){
					SetDispDircLeft();
				} else
				if( distX > 0.0f ){
					SetDispDircRight();
				}
			}
		}
		
		m_Element.SetOperationType( OperationType.ATTACK_1 );
	}

	//--------------------
	// 溜め攻撃
	protected virtual void _AiChargeAttack()
	{
		// In NORMAL move type it charges only when a target is in attack range or within 1.5 units
		// in x, and otherwise walks toward the nearest target. Other move types turn and charge
		// without closing in.
		if( m_Element.GetMoveType() == appObjectElement.MoveType.NORMAL )
		{
			// 攻撃対象がこちらに向いているかチェックする
			if( IsAttackTarget() ){
				if( null == m_AttackHit.GetResult( GetPos(), IsDispDircRight() ) ){
					ReverseDispDirc();
				}
				
				// 中攻撃へ移行
				RequestAction( appCharaAction.Type.CHARGEATTACK );
				return;
			}
			else
			{
				// 最も近い生存済みキャラ
				appObject targetObject = appObjectUtil.GetObjectNear( GetObjectLayer().GetCharaList( GetReverseSide() ), GetPos(), (p) => { return p.IsAlive() && p.IsDamageHitEnable(); } );
				// With no target nothing is set, so the previous operation stays.
				if( targetObject != null )
				{
					// 目標へ向く
					float	distX = targetObject.GetPos().x - GetPos().x;
					// Example: self at x 10 and target at x 11 give distX 1 < 1.5, so it faces
					// right and charges; a target at x 13 gives distX 3 and it walks right. A
					// distX of exactly 0 faces left.
					if( Mathf.Abs( distX ) < 1.5f ){
						if( distX > 0.0f ){
							// 右を向く
							SetDispDircRight();
						}
						else {
							// 左を向く
							SetDispDircLeft();
						}
						
						// 中攻撃へ移行
						RequestAction( appCharaAction.Type.CHARGEATTACK );
					}
					else
					if( distX > 0.0f )
					{
						m_Element.SetOperationType( OperationType.MOVE_RIGHT );
					}
					else
					if( distX < 0.0f )
					{
						m_Element.SetOperationType( OperationType.MOVE_LEFT );
					}
				}
			}
		}
		else
		{
			// 攻撃対象がこちらに向いているかチェックする
			if( IsAttackTarget() ){
				if( null == m_AttackHit.GetResult( GetPos(), IsDispDircRight() ) ){
					ReverseDispDirc();
				}
			}
			else
			{
				// 最も近い生存済みキャラ
				appObject targetObject = appObjectUtil.GetObjectNear( GetObjectLayer().GetCharaList( GetReverseSide() ), GetPos(), (p) => { return p.IsAlive() && p.IsDamageHitEnable(); } );
				if( targetObject != null ){
					// 目標へ向く
					float	distX = targetObject.GetPos().x - GetPos().x;
					if( distX < 0.0f ){
						SetDispDircLeft();
					} else
					if( distX > 0.0f ){
						SetDispDircRight();
					}
				}
			}
			// 中攻撃へ移行
			RequestAction( appCharaAction.Type.CHARGEATTACK );
		}
	}

	//--------------------
	// 近づく
	protected virtual void _AiApproach()
	{
		// 最も近い生存済みキャラ
		appObject	targetObject = appObjectUtil.GetObjectNear( GetObjectLayer().GetCharaList(GetReverseSide()), GetPos(), (p) => { return p.IsAlive() && p.IsDamageHitEnable(); } );
		// Walks toward the nearest alive, hittable opposing character; with no target, or at equal
		// x, no operation is set.
		if( targetObject != null ){
			// 目標へ向かって移動
			float	distX = targetObject.GetPos().x - GetPos().x;
			if( distX > 0.0f ){
				m_Element.SetOperationType( OperationType.MOVE_RIGHT );
			} else
			if( distX < 0.0f ){
				m_Element.SetOperationType( OperationType.MOVE_LEFT );
			}
		}
	}

	//--------------------
	// 右へ移動
	protected virtual void _AiMoveRight()
	{
		m_Element.SetOperationType( OperationType.MOVE_RIGHT );
	}
	//--------------------
	//バックステップ
	protected virtual void _AiBackStep()
	{
		m_Element.SetOperationType( OperationType.BACKSTEP );
	}
	//--------------------
	// 左へ移動
	protected virtual void _AiMoveLeft()
	{
		m_Element.SetOperationType( OperationType.MOVE_LEFT );
	}

	//--------------------
	// 逃げる
	protected virtual void _AiEscape()
	{
		// ロスト対象のキャラ
		appObjectElement	targetObject = GetTeam().GetPlayerLeader().GetObjectMostRight();
		// The reference is the player leader's rightmost object; the enemy moves to the side away
		// from it, dashing only in ESCAPE_DASH mode. At equal x, or with no object, nothing is
		// set.
		if( targetObject != null ){
			// ロスト対象から離れる
			float	distX = targetObject.GetPos().x - GetPos().x;
			if( distX < 0.0f ){
				if( m_Ai == Ai.ESCAPE_DASH ){
					m_Element.SetOperationType( OperationType.DASH_RIGHT );
				} else {
					m_Element.SetOperationType( OperationType.MOVE_RIGHT );
				}
			} else
			if( distX > 0.0f ){
				if( m_Ai == Ai.ESCAPE_DASH ){
					m_Element.SetOperationType( OperationType.DASH_LEFT );
				} else {
					m_Element.SetOperationType( OperationType.MOVE_LEFT );
				}
			}
		}
	}

	protected virtual void _AiLostEscape()
	{
		// ロスト対象のキャラ
		appObjectElement	targetObject = GetTeam().GetPlayerLeader().GetObjectMostRight();
		// Moves to the side away from the leader's rightmost object, like plain escape, and
		// destroys its own element once a wall hit is reported.
		if( targetObject != null ){
			// ロスト対象をめがけて走ってくる
			float	distX = targetObject.GetPos().x - GetPos().x;
			if( distX < 0.0f ){
				m_Element.SetOperationType( OperationType.MOVE_RIGHT );
			} else
			if( distX > 0.0f ){
				m_Element.SetOperationType( OperationType.MOVE_LEFT );
			}

			if( IsWallHitResult() )
			{
				m_Element.Destroy();
			}
		}
	}

	//--------------------
	// 待機
	protected virtual void _AiNutStop()
	{
		// In NORMAL move type with a target, it faces the target (equal x faces left) and stops;
		// with no target nothing is set. Other move types just stop.
		if( m_Element.GetMoveType() == appObjectElement.MoveType.NORMAL )
		{
			// 最も近い生存済みキャラ
			appObject	targetObject = appObjectUtil.GetObjectNear( GetObjectLayer().GetCharaList( GetReverseSide() ), GetPos(), (p) => { return p.IsAlive() && p.IsDamageHitEnable(); } );
			if( targetObject != null ){
				// 目標へ向く
				float	distX = targetObject.GetPos().x - GetPos().x;
				if( distX > 0.0f ){
					SetDispDircRight();
				} else {
					SetDispDircLeft();
				}
				m_Element.SetOperationType( OperationType.STOP );
			}
		}
		else
		{
			// 動かない
			m_Element.SetOperationType( OperationType.STOP );
		}
	}

	//--------------------
	// 壁・プレイヤーが来るまで左右に動く
	protected virtual void _AiNutMoveLR()
	{
		if( m_Element.GetMoveType() == appObjectElement.MoveType.NORMAL )
		{
			// Off the floor, or without a floor line, it stops and keeps its step, so wandering
			// resumes where it left off.
			if( !IsFloorHitResult() ){
				m_Element.SetOperationType( OperationType.STOP );
				return;
			}
			sysHitObject.GeoLine	floor = GetFloorHitResultLine();
			if( floor == null ){
				m_Element.SetOperationType( OperationType.STOP );
				return;
			}

			switch( m_AiProc )
			{
			// Step 0 only advances to 10; steps 10, 100 and 200 then loop as pick target, idle,
			// walk.
			case 0:
				// 無し
				m_AiProc = 10;
				break;
			case 10:
				// 初期化
				m_AiTime	= 0.0f;
				// Idle time for this leg, between 2 and 6 seconds.
				m_AiTimeNext= UnityEngine.Random.Range( 2.0f, 6.0f );

				// 目標地点決定
				Vector3		vct = floor.end - floor.start;
				// Picks a target on the current floor line, 0.25 in from each end: a floor from x
				// 2 to x 10 gives vct.x 8 and a target between 2.25 and 9.75.
				m_AiTargetPos	= floor.start + new Vector3( UnityEngine.Random.Range( 0.25f, vct.x-0.25f ), 0.0f, 0.0f );
				m_AiProc		= 100;
				break;
			case 100:
				// 止まる
				m_Element.SetOperationType( OperationType.STOP );

				// 現在待機中のみ
				if( GetActionType() == (int)appCharaAction.Type.NUT )
				{
					// 一定時間たったら次の行動開始
					m_AiTime += sysTimerManager.DeltaTime;
					// The timer above advances only while the NUT action is current; once it
					// passes the chosen idle time, the walk direction is fixed from the side the
					// target lies on.
					if( m_AiTime > m_AiTimeNext )
					{
						// 移動開始
						m_AiTargetRight = m_AiTargetPos.x > GetPos().x ? true : false;
						m_AiProc = 200;
					}
				}
				break;
			case 200:
				// 移動中
				float	distX = m_AiTargetPos.x - GetPos().x;
				// STOP is written first and is overridden only while still walking, so a finished
				// leg stops on the same update.
				m_Element.SetOperationType( OperationType.STOP );

				// A wall hit ends the leg early and a new target is picked.
				if( IsWallHitResult() )
				{
					// 次の案件へ行く
					m_AiProc = 10;
				}
				else
				if( m_AiTargetRight )
				{
					// Arrival is detected by the remaining distance changing sign: walking right
					// toward x 5, reaching x 5.1 gives distX -0.1 and ends the leg. A distX of
					// exactly 0 keeps walking for one more update.
					if( distX < 0.0f )
					{
						// 移動完了した
						m_AiProc = 10;
					} else {

						// 移動完了してないので継続
						m_Element.SetOperationType( OperationType.MOVE_RIGHT );
					}
				}
				else
				{
					if( distX > 0.0f )
					{
						// 移動完了した
						m_AiProc = 10;
					}
					else
					{
						// 移動完了してないので継続
						m_Element.SetOperationType( OperationType.MOVE_LEFT );
					}

				}
				break;
			};
		}
		else
		{
			// 停止
			m_Element.SetOperationType( OperationType.STOP );
		}
	}

	//--------------------
	// 開始位置を基点に左右に動く
	protected virtual void _AiNutMoveRangeLR( float range )
	{
		// Same cycle as _AiNutMoveLR, but targets are taken around the start position instead of
		// along the floor line.
		if( m_Element.GetMoveType() == appObjectElement.MoveType.NORMAL )
		{
			// Only ground-mode enemies need a floor hit; air enemies wander without one.
			if( isGroundMode && !IsFloorHitResult() ){
				m_Element.SetOperationType( OperationType.STOP );
				return;
			}

			switch( m_AiProc )
			{
			// The start position is captured once per mode entry, because SetAi resets m_AiProc to
			// 0.
			case 0:
				// 開始位置記憶
				m_AiPos = GetPos();

				// 無し
				m_AiProc = 10;
				break;
			case 10:
				// 初期化
				m_AiTime	= 0.0f;
				// A new idle time of 2 to 6 seconds and a target up to range/2 either side of the
				// start: range 4 from x 10 gives a target between 8 and 12.
				m_AiTimeNext= UnityEngine.Random.Range( 2.0f, 6.0f );

				// 目標地点決定
				m_AiTargetPos = m_AiPos + new Vector3( UnityEngine.Random.Range( -range * 0.5f, range * 0.5f ), 0.0f, 0.0f );
				m_AiProc = 100;
				break;
			case 100:
				// 止まる
				m_Element.SetOperationType( OperationType.STOP );

				// 現在待機中のみ
				if( GetActionType() == (int)appCharaAction.Type.NUT )
				{
					// 一定時間たったら次の行動開始
					m_AiTime += sysTimerManager.DeltaTime;
					// The idle timer runs only while the NUT action is current.
					if( m_AiTime > m_AiTimeNext )
					{
						// 移動開始
						m_AiTargetRight = m_AiTargetPos.x > GetPos().x ? true : false;
						m_AiProc = 200;
					}
				}
				break;
			case 200:
				// 移動中
				float	distX = m_AiTargetPos.x - GetPos().x;
				m_Element.SetOperationType( OperationType.STOP );

				// As in the floor wander, a wall hit or passing the target x starts a new leg.
				if( IsWallHitResult() )
				{
					// 次の案件へ行く
					m_AiProc = 10;
				}
				else
				if( m_AiTargetRight )
				{
					if( distX < 0.0f )
					{
						// 移動完了した
						m_AiProc = 10;
					} else {

						// 移動完了してないので継続
						m_Element.SetOperationType( OperationType.MOVE_RIGHT );
					}
				}
				else
				{
					if( distX > 0.0f )
					{
						// 移動完了した
						m_AiProc = 10;
					}
					else
					{
						// 移動完了してないので継続
						m_Element.SetOperationType( OperationType.MOVE_LEFT );
					}

				}
				break;
			};
		}
		else
		{
			// 停止
			m_Element.SetOperationType( OperationType.STOP );
		}
	}
}

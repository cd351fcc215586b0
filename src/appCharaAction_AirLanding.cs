/*
 * Air-mode attack action. OnBegin resolves the attack id and hit data without playing a motion.
 * Long-range characters with a valid projectile attack from where they are; all others pick a
 * point beside the targeted enemy, or ahead of themselves, and fly toward it. Update drives the
 * phases BEGIN (approach), ATTACK (start clip), ATTACK_LOOP (timed), ATTACK_END, BACK (return to
 * the air position) and WAIT (interval), then requests NUT. Allied input can cancel into guard,
 * backstep, jump or run on any frame. OnBeginAttack derives the loop duration from the common
 * attack time and the clip lengths.
 */
using UnityEngine;

public class appCharaAction_AirLanding : appCharaAction
{
	protected enum Phase
	{
		BEGIN = 0,
		ATTACK,
		ATTACK_LOOP,
		ATTACK_END,
		BACK,
		WAIT,
	}

	/// <summary>
	/// Current step of the Update phase machine; OnBegin and OnBeginAttack both set it.
	/// </summary>
	protected Phase				m_Phase		 = Phase.BEGIN;
	protected appObject.AttackInfo	m_AttackInfo = null;
	/// <summary>
	/// Air position to return to in the BACK phase.
	/// </summary>
	protected Vector3				m_Pos		 = Vector3.zero;
	/// <summary>
	/// Approach point for the BEGIN phase, set once in OnBegin.
	/// </summary>
	protected Vector3				m_TargetPos	 = Vector3.zero;
	protected string	m_AttackId	 = appObject.ATTACKID;
	protected float		m_AttackSpeed= 1f;
	protected float		m_AttackTime = 0f;
	/// <summary>
	/// Seconds to hold the loop animation, computed in OnBeginAttack and clamped to at least zero.
	/// </summary>
	protected float		m_AttackLoop = 0f;
	/// <summary>
	/// Seconds to hover in WAIT before returning to NUT; taken from the attack parameter's
	/// interval.
	/// </summary>
	protected float		m_AttackInterval = 0f;

	public appCharaAction_AirLanding(appChara owner)
	:base("airland", Type.AIR_LANDING, owner)
	{
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appCharaAction_AirLanding(string name, Type actType, appChara owner)
	:base(name, actType, owner)
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override bool Initialize(sysActionController controller)
	{
		if(base.Initialize(controller) == false)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// 後始末
	/// </summary>
	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		base.Update();

		if(m_Owner.isGroundMode)
		{
			// Landing on ground ends the air attack immediately.
			m_Owner.RequestAction(Type.NUT);
			return;
		}

		// キャンセルチェック
		if(IsCancelCheck())
		{
			return;
		}

		// ベクトル
		Vector3 moveVct = Vector3.zero;

		switch(m_Phase)
		{
		// 接近
		case Phase.BEGIN:
			{
				Vector3 pos = m_Owner.GetPos();
				Vector3 vec = m_TargetPos - pos;
				Vector3 newPos = Vector3.zero;

				// Eases toward the target by 5% of the X gap and 8% of the Y gap per frame. For
				// example, an X gap of 2.0 moves 0.1 this frame.
				newPos.x = pos.x + vec.x * 0.05f;
				newPos.y = pos.y + vec.y * 0.08f;

				// 攻撃開始位置まで来た
				if(vec.magnitude < 0.1f)
				{
					// Arrival within 0.1 starts the attack. If the start animation is missing, the
					// character skips straight to flying back.
					if(!OnBeginAttack("attack"))
					{
						m_Owner.PlayAnim(appCharaAnim.JUMP_AIR, 1);
						m_Phase = Phase.BACK;
					}
				}
				moveVct = newPos - pos;

				// 強制で攻撃開始
				if(GetTimer() > 2f)
				{
					if(!OnBeginAttack("attack"))
					{
						m_Owner.PlayAnim(appCharaAnim.JUMP_AIR, 1);
						m_Phase = Phase.BACK;
					}
				}
				break;
			}
		// 攻撃中
		case Phase.ATTACK:
			{
				if(m_Owner.IsAnimEnd())
				{
					m_AttackTime = 0f;

					// The loop clip is named by appending "_loop" to the attack's animation name;
					// the start and end clips use "_start" and "_end".
					m_Owner.PlayAnim(m_AttackInfo.attackParam.param.anmName + "_loop", 1);
					m_Phase = Phase.ATTACK_LOOP;
				}
			}
			break;
		case Phase.ATTACK_LOOP:
			{
				m_AttackTime += sysTimerManager.DeltaTime;
				if(m_AttackTime >= m_AttackLoop)
				{
					m_Owner.PlayAnim(m_AttackInfo.attackParam.param.anmName + "_end", 1);
					m_Phase = Phase.ATTACK_END;
				}
			}
			break;

		// 攻撃後
		case Phase.ATTACK_END:
			{
				if(m_Owner.IsAnimEnd())
				{
					m_AttackTime = 0f;

					m_Owner.SetAttackActivate("airattack");
					m_Owner.PlayAnim(appCharaAnim.JUMP_AIR, 1);
					m_Phase = Phase.BACK;
				}
			}
			break;

		// 戻る
		case Phase.BACK:
			{
				Vector3 pos = m_Owner.GetPos();
				Vector3 vec = m_Pos - pos;
				// Returns at 5% of the remaining distance per frame; WAIT starts once within 0.1.
				Vector3 newPos = pos + vec * 0.05f;

				if( vec.magnitude < 0.1f )
				{
					m_AttackTime = 0f;
					m_Phase = Phase.WAIT;
				}

				moveVct = newPos - pos;
				break;
			}
		// 待機
		case Phase.WAIT:
			{
				m_AttackTime += sysTimerManager.DeltaTime;
				if(m_AttackTime >= m_AttackInterval)
				{
					m_Owner.RequestAction(Type.NUT);
					return;
				}
			}
			break;
		}

		// 移動
		if(m_Phase != Phase.WAIT)
		{
			moveVct.z = 0f;
			m_Owner.SetMoveVct(moveVct);
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// アクション制限
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 変化アクションかをチェック
	/// </summary>
	/// <param name="actionType">アクションタイプ</param>
	/// <returns>変化アクションか</returns>
	public override bool IsActionChangeTo(Type actionType)
	{
		if(!base.IsActionChangeTo(actionType))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// 変化可能アクションかをチェック
	/// </summary>
	/// <param name="actionType">アクションタイプ</param>
	/// <returns>変化可能アクションかを返す</returns>
	public override bool IsActionChangeFrom(Type actionType)
	{
		if(!base.IsActionChangeFrom(actionType))
		{
			return false;
		}

		// 地上では禁止
		if(m_Owner.isGroundMode)
		{
			return false;
		}

		// 空中じゃないなら禁止
		if(!m_Owner.isAirFlying || !m_Owner.isAirWait)
		{
			return false;
		}

		if(actionType == Type.DEAD || actionType == Type.START)
		{
			return false;
		}

		return true;
	}

	///////////////////////////////////////////////////////////////////////////
	// 挙動関連
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// キャンセルチェック
	/// </summary>
	protected virtual bool IsCancelCheck()
	{
		appObject.OperationType opType = m_Owner.element.GetOperationType();

		// Enemies never cancel this action on input.
		if(m_Owner.isEnemy)
		{
			return false;
		}

		// ガード
		if(opType == appObject.OperationType.GUARD)
		{
			if(m_Owner.RequestAction(Type.GUARD))
			{
				return true;
			}
		}
		// バックステップ
		else if((appObjectUtil.IsBackStep(opType)))
		{
			if(m_Owner.RequestAction(Type.BACKSTEP))
			{
				return true;
			}
		}
		// ジャンプ
		else if(opType == appObject.OperationType.JUMP)
		{
			if(m_Owner.RequestAction(Type.JUMP))
			{
				return true;
			}
		}

		// 前進
		if(m_Owner.isAlly)
		{
			// Forward or stop input (or a dash, below) switches allies to RUN if they are
			// long-range or have no attack target. Short-range allies with a target keep
			// attacking.
			if(opType == appObject.OperationType.STOP || opType == appObject.OperationType.MOVE_RIGHT)
			{
				if(m_Owner.GetRangeType() == appCommonParam.RangeType.LONG)
				{
					if(m_Owner.RequestAction(Type.RUN))
					{
						return true;
					}
				}
				else if(!m_Owner.IsAttackTarget())
				{
					if(m_Owner.RequestAction(Type.RUN))
					{
						return true;
					}
				}
			}
			else if(opType == appObject.OperationType.DASH_LEFT || 
			   		opType == appObject.OperationType.DASH_RIGHT)
			{
				if(m_Owner.GetRangeType() == appCommonParam.RangeType.LONG)
				{
					if(m_Owner.RequestAction(Type.RUN))
					{
						return true;
					}
				}
				else if(!m_Owner.IsAttackTarget())
				{
					if(m_Owner.RequestAction(Type.RUN))
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// 攻撃アニメ再生（派生用）
	/// </summary>
	protected override bool PlayAttackAnm(appObject.AttackParam attackParam, bool combo)
	{
		// The combo flag is ignored; this always plays the "_start" clip and logs an error when it
		// is missing.
		string animName = attackParam.param.anmName;

		animName += "_start";

		// モーションを処理
		if(!m_Owner.HasAnim(animName))
		{
			appDebugMenu.LogError("攻撃モーションが存在しません > " + m_Owner.GetId() + ": anm=" + animName );
			return false;
		}

		m_Owner.ClearAttackCombo();
		m_Owner.PlayAnim(animName, attackParam.param.speed);

		return true;
	}

	/// <summary>
	/// アクション開始時処理
	/// </summary>
	public override void OnBegin()
	{
		base.OnBegin();

		m_AttackId = GetAttackId();

		// 攻撃情報を取得
		m_AttackInfo = SetAttackInfo(appObject.DamageType.NORMAL, m_AttackId, false);

		if(m_AttackInfo == null)
		{
			// 中断
			m_Owner.RequestAction(Type.NUT);
			return;
		}

		// Long-range attackers with a valid projectile skip the approach and attack from the spot,
		// returning to the air position afterwards.
		if(m_Owner.GetRangeType() == appCommonParam.RangeType.LONG && m_AttackInfo.attackParam.param.damageProjectile.isValid)
		{
			// その場で攻撃
			m_Phase = Phase.ATTACK;
			if(!OnBeginAttack("airattack"))
			{
				// 中断
				m_Owner.RequestAction(Type.NUT);
				return;
			}
			m_Pos = m_Owner.GetAirPos();
		}
		else
		{
			// 接近して攻撃
			m_Phase = Phase.BEGIN;

			// 開始時位置
			Vector3 pos = m_Owner.GetPos();

			// 戻る位置
			m_Pos = m_Owner.GetAirPos();

			// 狙う敵取得
			appObject target = null;

			if(m_Owner.attackHit != null)
			{
				sysHitController.Result targetResult = m_Owner.attackHit.GetResultAi(pos, m_Owner.IsDispDircRight());
				if(targetResult != null && appObjectUtil.IsAlive(targetResult))
				{
					target = appObjectUtil.GetObject(targetResult);
				}
			}
			// 狙う敵がいる場合は敵と重なるように
			if(target != null)
			{
				Vector3 range = m_Owner.attackHit.GetSize("attack");
				range.y = 0;
				range.z = 0;
				// Stop distance factor: 0.6 plus an owner-random offset from -0.1 to 0.05. For
				// example, with an attack width of 2, factor 0.6 and target radius 0.3, the
				// character stands 1.5 to the near side of the target.
				float rangeR = 0.6f + m_Owner.Random.Range(-0.1f, 0.05f);

				Vector3 tgtPos = target.GetPos();
				if(pos.x < tgtPos.x)
				{
					m_TargetPos = tgtPos - new Vector3(range.x * rangeR + target.GetBodyRadius(), 0, 0);
				}
				else
				{
					m_TargetPos = tgtPos + new Vector3(range.x * rangeR + target.GetBodyRadius(), 0, 0);
				}
				// Raised by half the owner's body height so the hit box lines up with the target.
				m_TargetPos.y += m_Owner.GetBodyHeight() * 0.5f;
			}
			// いない場合は結構前まで詰める
			else
			{
				if(m_Owner.attackHit != null)
				{
					// With no living target, aims at the attack-range point in the facing
					// direction. That point is dropped onto a floor up to 1 unit below and then
					// lifted 0.5.
					m_TargetPos = m_Owner.attackHit.GetRange(pos, m_Owner.IsDispDircRight());
				}
				m_Owner.CheckHitFloorDown(ref m_TargetPos, m_TargetPos, -1f, m_Owner.GetBodyRadius());
				m_TargetPos.y += 0.5f;
			}
		}
	}

	/// <summary>
	/// 攻撃開始
	/// </summary>
	private bool OnBeginAttack(string hitName)
	{
		m_Phase = Phase.ATTACK;
		m_AttackSpeed = 1f;

		// 攻撃アニメ
		if(!PlayAttackAnm(m_AttackInfo.attackParam, false))
		{
			// 中断
			return false;
		}

		// 攻撃スピード
		float spd = m_Owner.GetAtkSpeed();
		// 共通の攻撃時間を取得
		float defTime = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, appCommonParam.ATTACK_SPEED);
		// モーションから時間を取得
		AnimationState state = m_Owner.animation.GetStateFromName(m_AttackInfo.attackParam.param.anmName + "_start");
		float timeStart = (state != null) ? state.clip.length : 0;
		state = m_Owner.animation.GetStateFromName(m_AttackInfo.attackParam.param.anmName + "_end");
		float timeEnd = (state != null) ? state.clip.length : 0;
		// 時間からループ時間を求める
		if(spd > 0)
		{
			// Loop time fills the rest of the common attack time after the start and end clips.
			// For example, common time 3 at speed 1.5 gives 2 seconds; minus a 0.5 start and 0.4
			// end leaves 1.1 seconds. A speed of zero or less gives 0.
			m_AttackLoop = defTime / spd - timeStart - timeEnd;
		}
		else
		{
			m_AttackLoop = 0f;
		}
		if(m_AttackLoop < 0)
		{
			m_AttackLoop = 0;
		}
		// 間隔時間を取得
		m_AttackInterval = m_AttackInfo.attackParam.param.interval;

		// 味方なら前を見る
		if(m_Owner.isAlly)
		{
			// Allies always face right while attacking.
			m_Owner.SetDispDircRight();
		}

		// 攻撃判定の有効化
		m_Owner.SetAttackActivate(hitName);

		// ギャンビット：攻撃音声
		m_Owner.element.OnGambitEvent(appGambitCondition.Type.OBJECT_ATTACK);

		m_AttackTime = 0f;
		return true;
	}

	/// <summary>
	/// アクション終了時処理
	/// </summary>
	public override void OnEnd()
	{
		base.OnEnd();

		m_Owner.SetAttackActivate("airattack");
	}
}

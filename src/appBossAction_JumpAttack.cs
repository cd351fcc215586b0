/*
 * Runs a boss jump attack as a phase machine. OnBegin records the start position, loads loop times
 * and jump parameters, sets a countdown and plays a start clip. Update may then hold a charging
 * loop, launch the jump with speeds from Calc, fall, play a fire clip on landing and an end clip
 * before returning to neutral. Optional clips named from m_AnmName with suffixes such as _start,
 * _start_loop, _jump, _jump_loop, _fire and _end play only when the owner has them. After the
 * start clip ends, the boss fall flag is switched on if it was off, then restored on landing or in
 * OnEnd.
 */
using UnityEngine;

/*---------------------------------------------------------*/
/*                     BossAction Jump Attack                       */
/*---------------------------------------------------------*/

/**
 *  appBossAction_JumpAttack
 */
public class appBossAction_JumpAttack : appBossAction
{
	/*---------------------------------------------------------*/
	/* ** define                                               */

	enum Phase
	{	
        START,
        START_LOOP,
        READY,
		UP,		// 上昇
        ATTACK01,
        FALL,	// 下降
        ATTACK02,
        END,
	}
	
	/*---------------------------------------------------------*/
	/* ** local param                                    */

    Phase m_Phase = Phase.READY;	// フェーズ
	float m_FowardSpeed = 0.0f;		// 移動速度
	float m_UpperSpeed = 0.0f;		// 上昇速度

    /// <summary>
    /// Seconds spent in START_LOOP before jumping, read from the loop parameters.
    /// </summary>
    protected float m_StartLoopTime = 0; //開始ループを継続する時間
    /// <summary>
    /// Read from the loop parameters and added into the countdown set in OnBegin.
    /// </summary>
    protected float m_ReadyLoopTime = 0; // 停止時間
    protected float m_FireLoopTime = 0; // 停止時間

	/// <summary>
	/// Time accumulated in the current timed phase; ChangePhase resets it.
	/// </summary>
	float m_PhaseElapse = 0; // チャージフェーズ時に蓄積する時間
	/// <summary>
	/// Limit for m_PhaseElapse, set by ChangePhase for START_LOOP.
	/// </summary>
	float m_PhaseMaxTime = 0; // チャージする最大時間

    appBossActionWorkInfoParam.JumpParamElement m_JumpParamElement = null; //ジャンプ情報(AIパラメタから取得)

    float m_SpeedRate = 1f;		// スピードレート

    /// <summary>
    /// Position when the action began; the base for both the destination and the progress rate.
    /// </summary>
    Vector3 m_MoveStartPos = Vector3.zero;
    /// <summary>
    /// Target set by Calc at m_MoveStartPos.x minus the jump distance; y and z match the start.
    /// </summary>
    Vector3 m_MoveDstPos = Vector3.zero;
    /// <summary>
    /// True only when this action switched the boss fall flag on, and only then does it switch the
    /// flag off again.
    /// </summary>
    bool m_ChangeFall;


	/*---------------------------------------------------------*/
	/* ** Function                                       */

	public appBossAction_JumpAttack(appChara owner)
	: base("jumpAtk", appBossAction.Type.JUMP_ATTACK01, owner)
	{
	}

    /// <summary>
    /// Returns the fraction of horizontal distance covered from start toward destination, capped at
    /// 1. For example, a start x of 10, a destination of 4 and a current x of 7 give 3 / 6 = 0.5.
    /// </summary>
    public float GetMoveDistanceRate()
    {
        float rate = 0f;
        Vector3 pos = m_Owner.GetPos();
        float moved = Mathf.Abs(pos.x - m_MoveStartPos.x);
        float total = Mathf.Abs(m_MoveDstPos.x - m_MoveStartPos.x);
        rate = moved / total;
        if (1f < rate)
        {
            rate = 1f;
        }
        return rate;
    }
	
	// Initialize
	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize( controller ) == true )
		{
			return( false );
		}
		
		return( true );
	}
	
	// Release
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

        switch (m_Phase)
        {
            case Phase.START:
                if(m_Owner.IsAnimEnd() == true)
                {
                    // The fall flag is turned on only if it was off, and the change is remembered
                    // so it can be restored.
                    if (!boss.GetFall())
                    {
                        m_ChangeFall = true;
                        boss.SetFall(true);
                    }
                    // With a start loop clip the boss charges in START_LOOP; otherwise speeds are
                    // computed and the jump launches now, using _jump_loop or the base clip.
                    string anm = m_AnmName + "_start_loop";
                    if (m_Owner.HasAnim(anm))
                    {
                        m_Owner.PlayAnim(anm);
                        ChangePhase(Phase.START_LOOP);
                    }
                    else
                    {
                        Calc();
                        anm = m_AnmName + "_jump_loop";
                        if (m_Owner.HasAnim(anm))
                        {
                            m_Owner.PlayAnim(anm);
                        }
                        else
                        {
                            m_Owner.PlayAnim(m_AnmName);
                        }
                        m_Owner.SetUpperSpeed(m_UpperSpeed);

                        ChangePhase(Phase.UP);
                    }
                }
                break;
            case Phase.START_LOOP:
                // The charge time accumulates with the boss's GetExperienceDeltaTime.
                m_PhaseElapse += boss.GetExperienceDeltaTime();
                if (m_PhaseElapse >= m_PhaseMaxTime)
                {
                    // After the charge, an optional _jump clip plays in READY before takeoff;
                    // without it the jump starts at once.
                    string jumpAnm = m_AnmName + "_jump";
                    if (m_Owner.HasAnim(jumpAnm))
                    {
                        m_Owner.PlayAnim(jumpAnm);
                        m_Phase = Phase.READY;
                    }
                    else
                    {
                        StartJump();
                    }
                }
                break;
            case Phase.READY:
                if (m_Owner.IsAnimEnd() == true)
                {
                    StartJump();
                }
                break;

            case Phase.UP: // 上昇
                SetFowardSpeed();
                if (m_Owner.GetUpperSpeed() <= 0f) // 上昇終了
                {
                    // JUMP_DOWN is skipped when the base clip is already playing, so that clip
                    // continues through the fall.
                    if (m_Owner.animation.GetAnim() != m_AnmName)
                    {
                        m_Owner.PlayAnim(appCharaAnim.JUMP_DOWN);
                    }
                    m_Phase = Phase.FALL;
                }

                break;
            case Phase.ATTACK01:
                {
                    // ATTACK01 passes straight into FALL on its next update.
                    m_Phase = Phase.FALL;
                    break;
                }

            case Phase.FALL: // 下降
                SetFowardSpeed();
                if (m_Owner.IsFloorHitResult()) // 着地 
                {
                    // Landing plays the _fire clip, or the base clip if that is not already
                    // playing.
                    m_Phase = Phase.ATTACK02;
                    string fireAnm = m_AnmName + "_fire";
                    if (m_Owner.HasAnim(fireAnm))
                    {
                        m_Owner.PlayAnim(fireAnm);
                    }
                    else if (m_Owner.animation.GetAnim() != m_AnmName)
                    {
                        m_Owner.PlayAnim(m_AnmName);
                    }
                }

                break;
            case Phase.ATTACK02:
                {
                    if (m_Owner.IsAnimEnd())
                    {
                        // The fall flag is restored here, before the end clip plays; OnEnd covers
                        // an action that is interrupted earlier.
                        if (m_ChangeFall)
                        {
                            m_ChangeFall = false;
                            boss.SetFall(false);
                        }

                        m_Phase = Phase.END;
                        // The _end clip is optional; END then requests neutral once IsAnimEnd
                        // reports true.
                        string endAnm = m_AnmName + "_end";
                        if (m_Owner.HasAnim(endAnm))
                        {
                            m_Owner.PlayAnim(endAnm);
                        }
                    }
                    break;
                }

            case Phase.END: //　終了
                {
                    if (m_Owner.IsAnimEnd())
                    {
                        boss.RequestActionNeutral();
                    }
                    break;
                }
		}
	}

    private void StartJump()
    {
        // 速度の計算を行う
        Calc();

        string anm = m_AnmName + "_jump_loop";
        if (m_Owner.HasAnim(anm))
        {
            m_Owner.PlayAnim(anm);
        }
        m_Owner.SetUpperSpeed(m_UpperSpeed);

        m_Phase = Phase.UP;
    }

    private void SetFowardSpeed()
    {
        if (m_Owner.isAlly)
        {
            m_Owner.SetMoveDircRight();
        }
        else
        {
            m_Owner.SetMoveDircLeft();
        }
        m_Owner.SetFowardSpeed(m_FowardSpeed);
    }

	/// <summary>
	/// actionへの遷移条件？
	/// </summary>
    public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		if( !base.IsActionChangeTo(actionType) )
		{
			return( false );
		}
		
		return( true );
	}

	/// <summary>
	/// actionからの遷移条件？
	/// </summary>
    public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		if( !base.IsActionChangeFrom(actionType) )
		{
			return( false );
		}
        if (!boss.isAnger && m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null)
        {
            //怒るまでは罰してるとき次のアクションに行かない
            return false;
        }

        return( true );
	}

    /// <summary>
    /// Switches phase and restarts the elapsed timer; only START_LOOP gets a time limit.
    /// </summary>
    void ChangePhase(Phase phase)
    {
        m_Phase = phase;
        m_PhaseElapse = 0f;
        switch(phase)
        {
            case Phase.START_LOOP:
                m_PhaseMaxTime = m_StartLoopTime;
                break;
        }
    }

	/// <summary>
	/// OnBeginが呼ばれる少し前に呼ばれる
	/// </summary>
	public override void OnBegin()
    {
        // 基底
        base.OnBegin();

        // The start position is captured before Calc runs, so the destination is measured from
        // here.
        m_MoveStartPos = m_Owner.GetPos();
        m_MoveDstPos = Vector3.zero;
        m_FowardSpeed = 3f;
        m_SpeedRate = 1f;
        m_ChangeFall = false;

		//オブジェクト作成時に既に情報が入っているので無くても動くが一応
		appBossActionWorkInfo limitAction = GetWork() as appBossActionWorkInfo;
		if (limitAction != null)
		{
			appBossActionWorkInfoParam.JumpAttackParam jumpAttackParam = limitAction.actParam as appBossActionWorkInfoParam.JumpAttackParam;
			if (jumpAttackParam != null)
			{
				if (jumpAttackParam.loopParam != null)
				{
					m_StartLoopTime = jumpAttackParam.loopParam.startLoopTime;
					m_ReadyLoopTime = jumpAttackParam.loopParam.readyLoopTime;
					m_FireLoopTime = jumpAttackParam.loopParam.fireLoopTime;
                    // The countdown covers the current animation state's length plus the start and
                    // ready loop times. It is shown in red, with float.MaxValue as its second
                    // value.
                    boss.OverwriteCountdown(m_Owner.animation.GetState().length + m_StartLoopTime + m_ReadyLoopTime, float.MaxValue, new Color(1f,0f,0f));
				}

				m_JumpParamElement = jumpAttackParam.jumpParam;
				Calc();
			}
		}

		// The _start clip is preferred and JUMP_READY is the fallback; both lead to START.
		string anmStart = m_AnmName + "_start";
        if (m_Owner.HasAnim(anmStart))
        {
			m_Owner.PlayAnim(anmStart);
			m_Phase = Phase.START;
        }
        else if (m_Owner.HasAnim(appCharaAnim.JUMP_READY))
        {
            m_Owner.PlayAnim(appCharaAnim.JUMP_READY);
            m_Phase = Phase.START;
        }
        else
		{
            // Without a start clip the jump begins at once, and Calc runs a second time.
            StartJump();
		}
	}

    // スピード情報
    void Calc()
    {
        if (m_JumpParamElement == null) return;

        // Same speed-rate and gravity scaling as the plain jump, reapplied after ResetGravity on
        // each call.
        m_SpeedRate = m_JumpParamElement.speedRate;

        if (m_Owner.condition.HasType(appCondition.Type.WITHER) && !m_Owner.condition.HasType(appCondition.Type.BERSERK))
        {
            m_SpeedRate *= 0.5f;
        }

        m_Owner.ResetGravity();
        m_Owner.SetGravity(m_Owner.GetGravity() * m_SpeedRate);
        Vector2 initVel = m_JumpParamElement.GetJumpInitVel(Mathf.Abs(m_Owner.GetGravity()), m_Owner);
        m_FowardSpeed = initVel.x;
        m_UpperSpeed = initVel.y;

        // The destination is always left of the start by the jump distance, which is halved under
        // WITHER without BERSERK. For example, a start x of 10 and a distance of 6 give 4, or 7
        // when withered.
        m_MoveDstPos = m_MoveStartPos;
        float distance = m_JumpParamElement.distance;
        if (m_Owner.condition.HasType(appCondition.Type.WITHER) && !m_Owner.condition.HasType(appCondition.Type.BERSERK))
        {
            distance *= 0.5f;
        }
        m_MoveDstPos.x -= distance;
    }
	
	/// <summary>
	/// アクションが終了する時に呼ばれる
	/// </summary>
	public override void OnEnd()
	{
		base.OnEnd();

        // Turns the fall flag back off if the action ends before ATTACK02 did so.
        if (m_ChangeFall)
        {
            m_ChangeFall = false;
            boss.SetFall(false);
        }

        // Undoes the gravity scaling applied by Calc.
        m_Owner.ResetGravity();
	}

    public override void SendAction()
    {
        // Broadcasts this action to the other receivers with the layer position and whether the
        // boss faces right.
        appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS,
                                    m_Owner.elementBase, (int)actionType,
                                    m_Owner.GetBaseObjectLayerPos(),
                                    m_Owner.GetDispDirc().x > 0 ? true : false);
    }
}

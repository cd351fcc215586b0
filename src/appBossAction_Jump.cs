/*
 * Runs a boss jump as a phase machine. OnBegin loads jump parameters from the action work data,
 * computes speeds with Calc and plays an optional wind-up clip. Update then launches the jump,
 * applies horizontal speed on each frame through the rise and fall, and returns the boss to
 * neutral after landing. Calc scales the owner's gravity, and OnEnd resets it.
 */
using UnityEngine;

/*---------------------------------------------------------*/
/*                     BossAction Jump                       */
/*---------------------------------------------------------*/

/**
 *  appBossAction_Jump
 */
public class appBossAction_Jump : appBossAction
{
	/*---------------------------------------------------------*/
	/* ** define                                               */
	
    enum Phase
    {
        READY,
        UP,
        FALL,
        END,
    } 

	/*---------------------------------------------------------*/
	/* ** local param                                    */
	
    Phase m_Phase;			 // フェーズ
    /// <summary>
    /// Horizontal speed from Calc; it stays at 3 when no jump parameters exist.
    /// </summary>
    float m_FowardSpeed;     // 移動速度
    /// <summary>
    /// Initial upward speed from Calc, applied when the jump starts.
    /// </summary>
    float m_UpperSpeed;      // 上昇速度
    appBossActionWorkInfoParam.JumpParamElement m_JumpParamElement = null; //ジャンプ情報(AIパラメタから取得)

	/// <summary>
	/// Gravity multiplier taken from the parameters, halved by WITHER unless BERSERK is also
	/// present.
	/// </summary>
	float m_SpeedRate = 1f;		// スピードレート


	/*---------------------------------------------------------*/
	/* ** Function                                       */

	public appBossAction_Jump(appChara owner)
        : base("jump", appBossAction.Type.JUMP, owner)
	{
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

    // Update
	public override void Update()
    {
        base.Update();

        switch (m_Phase)
        {
            case Phase.READY:
                // READY waits for the wind-up clip to finish before leaving the ground.
                if(m_Owner.IsAnimEnd() == true)
                {
                    StartJump();
                }
                break;

		case Phase.UP: // 上昇
			SetFowardSpeed();
            // The rise ends when the owner's upward speed is no longer positive.
            if(m_Owner.GetUpperSpeed() <= 0f) // 上昇終了
            {
                m_Owner.PlayAnim(appCharaAnim.JUMP_DOWN);
                m_Phase = Phase.FALL;
            }

            break;

		case Phase.FALL: // 下降
            SetFowardSpeed();
            // Landing is detected from the floor-hit result, not from speed.
            if(m_Owner.IsFloorHitResult()) // 着地 
            {
                m_Phase = Phase.END;
            }

			break;

        case Phase.END: //　終了
        {
            // Neutral is requested on every frame the action remains in END.
            boss.RequestActionNeutral();
            break;
        }
        }
	}

    private void StartJump()
    {
        // 速度の計算を行う
        Calc();
        // The loop clip is optional; without it the current clip keeps playing during the rise.
        if (m_Owner.HasAnim(m_AnmName + "_loop"))
        {
            m_Owner.PlayAnim(m_AnmName + "_loop");
        }
        m_Owner.SetUpperSpeed(m_UpperSpeed);

        m_Phase = Phase.UP;
    }

    private void SetFowardSpeed()
    {
        // Allies move right and other bosses move left, and this is reapplied on each frame of the
        // jump.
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
	/// actionへの遷移条件
	/// </summary>
    public override bool IsActionChangeTo(appBossAction.Type actionType)
    {
        if (!base.IsActionChangeTo(actionType))
        {
            return false;
        }

        return true;
    }

	/// <summary>
	/// actionからの遷移条件
	/// </summary>
    public override bool IsActionChangeFrom(appBossAction.Type actionType)
    {
        if (!base.IsActionChangeFrom(actionType))
        {
            return false;
        }

        return true;
    }

	/// <summary>
	/// OnBeginが呼ばれる少し前に呼ばれる
	/// </summary>
	public override void OnBegin()
    {
        // 基底
        base.OnBegin();

        // Defaults that apply when the work data has no jump parameters.
        m_FowardSpeed = 3f;
        m_SpeedRate = 1f;

        //オブジェクト作成時に既に情報が入っているので無くても動くが一応
        appBossActionWorkInfo limitAction = GetWork() as appBossActionWorkInfo;
        if (limitAction != null)
        {
            appBossActionWorkInfoParam.JumpParam jumpParam = limitAction.actParam as appBossActionWorkInfoParam.JumpParam;
            if (jumpParam != null)
            {
                m_JumpParamElement = jumpParam.jumpParam;
                Calc();
            }
        }

        // Without the base clip the jump starts at once, so Calc runs a second time.
        if (m_Owner.HasAnim(m_AnmName))
        {
            m_Owner.PlayAnim(m_AnmName);
            m_Phase = Phase.READY;
        }
        else
        {
            StartJump();
        }

        m_Owner.CreateEffect_Dash("eff_dashA", null, Vector3.down);
    }

    // スピード情報
    void Calc()
    {
        // Without parameters, speeds and gravity are left as they were.
        if (m_JumpParamElement == null) return;

        m_SpeedRate = m_JumpParamElement.speedRate;

        if (m_Owner.condition.HasType(appCondition.Type.WITHER) && !m_Owner.condition.HasType(appCondition.Type.BERSERK))
        {
            m_SpeedRate *= 0.5f;
        }

        // Gravity is reset and then scaled by the rate each time Calc runs, so repeated calls
        // do not stack. For example, a rate of 0.5 leaves half of the gravity.
        m_Owner.ResetGravity();
        m_Owner.SetGravity(m_Owner.GetGravity() * m_SpeedRate);
        // The initial velocity is computed from the magnitude of the scaled gravity; x becomes the
        // forward speed and y the upward speed.
        Vector2 initVel = m_JumpParamElement.GetJumpInitVel(Mathf.Abs(m_Owner.GetGravity()), m_Owner);
        m_FowardSpeed = initVel.x;
        m_UpperSpeed = initVel.y;
    }

    /// <summary>
    /// アクションが終了する時に呼ばれる
    /// </summary>
    public override void OnEnd()
    {
        base.OnEnd();
        // Gravity is reset after the base end, so the scaling from Calc does not outlive the jump.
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

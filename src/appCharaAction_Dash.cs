/// <summary>
/// Drives a dash as a faster run with a built-in attack. OnBegin activates the dash attack set and
/// chooses the animation, UpdateSpeed doubles the run speed, and Update decides when the dash
/// stops. An ally at group position 0 stops after the dash time limit, once a target has been ahead
/// for more than half a second, or after 0.1s in rain unless the leader element has the anti-rain
/// ability. Every other owner, non-allies included, stops once the group's top object is no longer
/// dashing. On stopping, the owner asks for RUN if it is moving right or standing, and otherwise
/// for NUT.
/// </summary>
public class appCharaAction_Dash : appCharaAction_Run
{
    protected appObject.AttackInfo   m_AttackInfo;
    /// <summary>
    /// Seconds a target has been found in the facing direction. It is reset in OnBegin and compared
    /// with 0.5 in Update.
    /// </summary>
    protected float                  m_AttackTime;
    
    public appCharaAction_Dash(appChara owner) : base("dash", Type.DASH, owner)
    {
        m_AnimId = appCharaAnim.DASH;
    }
    
    public override bool Initialize(sysActionController controller)
    {
        if ( !base.Initialize(controller) )
        {
            return false;
        }
        return true;
    }

    public override void Release()
    {
        base.Release();
    }
    
    /// <summary>
    /// Guard, backstep and jump are each tested on their own, and the first request that is
    /// accepted returns true.
    /// </summary>
    public override bool UpdateOperation()
    {
        appObject.OperationType operationType = m_Owner.element.GetOperationType();

        // ガード
        if( operationType == appObject.OperationType.GUARD )
        {
            if( m_Owner.RequestAction( Type.GUARD ) )
            {
                return true;
            }
        }
        // バックステップ
        if( appObjectUtil.IsBackStep(operationType) )
        {
            if( m_Owner.RequestAction( Type.BACKSTEP ) )
            {
                return true;
            }
        }
        // ジャンプ
        if( operationType == appObject.OperationType.JUMP )
        {
            if( m_Owner.RequestAction( Type.JUMP ) )
            {
                return true;
            }
        }
        return false;
    }

    public override void Update()
    {
        base.Update();

        bool cancel = false;
        
        int index = -1;
        if( m_Owner.isAlly==true )
        {
            // Non-allies keep index -1, so they take the follower branch below.
            index = m_Owner.GetPlayer().GetGroupPosIndex(m_Owner.element);
        }

        // 先頭キャラ
        if( index == 0 )
        {
            // The rain check only starts after more than 0.1s of dashing.
            if( GetTimer() > 0.1f )
            {
                if(m_Owner.condition.HasType(appCondition.Type.WEATHER_RAIN))
                {
                    appTeamPlayer player = m_Owner.GetPlayer();
                    if( player != null )
                    {
                        appCharaElement element = player.GetLeaderElement();
                        if( element != null )
                        {
                            if(!element.dataBase.HasAbility(appAbility.Type.ANTI_WEATHER_RAIN))
                            {
                                cancel = true;
                            }
                        }                        
                    }                    
                }
            }

            // Example: with a target ahead on every frame at DeltaTime 0.2, m_AttackTime reaches
            // 0.6 on the third frame and the dash stops.
            if( GetTimer() > appCommonParam.DASH_TIME || m_AttackTime>0.5f)
            {
                cancel = true;
            }
        }
        // 2番目以降
        else
        {
            appObject obj = m_Owner.GetPlayer().GetGroupTopObject();
            if( obj != null && !obj.IsAction(Type.DASH) )
            {
                cancel = true;                
            }
        }
        
        if(cancel)
        {
            appObject.OperationType operationType = m_Owner.element.GetOperationType();
            
            // まっすぐ移動
            if( operationType==appObject.OperationType.MOVE_RIGHT || operationType==appObject.OperationType.STOP )
            {
                // If RUN is refused, the owner falls back to NUT, so a stopped dash always asks
                // for one of the two.
                if( m_Owner.RequestAction( Type.RUN ) )
                {

                }
                else
                {
                    m_Owner.RequestAction( Type.NUT );
                }
            }
            else
            {
                m_Owner.RequestAction( Type.NUT );
            }
        }
    }

    protected override bool UpdateAttack(appObject.OperationType operationType, int posIndex)
    {
        // Manual attack input never acts during a dash.
        return false;
    }
    
    protected override bool UpdateAttackAuto(appObject.OperationType operationType, int posIndex)
    {
        // 攻撃対象確認
        if( m_Owner.IsAttackTarget(m_Owner.IsDispDircRight()) == true )
        {
            // Only time spent with a target in the facing direction counts; frames without one add
            // nothing.
            m_AttackTime += sysTimerManager.DeltaTime;
            return true;
        }

        return false;
    }

    public override void UpdateSpeed(float speed)
    {
        // Example: a move speed of 4 with speed 1 gives a forward speed of 8.
        float fwd  = m_Owner.GetMoveSpeed() * speed * 2.0f;
        m_Owner.SetFowardSpeed(fwd);
    }

    //--------------------------------------------------------------------------
    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        if( base.IsActionChangeTo(actionType)==false )
        {
            return false;
        }
        return true;
    }

    public override bool IsActionChangeFrom(appCharaAction.Type actionType)
    {
        if( base.IsActionChangeFrom(actionType)==false )
        {
            return false;
        }

        // Entry is refused in air mode, under a PUNISHMENT condition, or when the owner has no
        // "dash" attack param.
        if (m_Owner.isAirMode)
        {
            return false;
        }

        // ペナルティーがついている
        if( m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null )
        {
            return false;
        }

        // パラメータがなければならない
        if( IsAttackParam( "dash" )==false )
        {
            return false;
        }
        
        return true;
    }

    protected override bool IsCancelCheck()
    {
        if( m_Owner.IsWallHitResult() == true )
        {
            return true;
        }

        // Checks for a target with the flag set to true, whereas UpdateAttackAuto passes the
        // facing direction.
        if( m_Owner.IsAttackTarget(true) == true )
        {
            return true;
        }

        // Also cancels when IsMoveForward reports false for 0.25.
        if( IsMoveForward(0.25f) == false )
        {
            return true;
        }
        
        return false;
    }

    //--------------------------------------------------------------------------
    public override void OnBegin()
    {
        // The dash attack set is activated and the animation chosen before base.OnBegin runs.
        m_Owner.SetAttackActivate( "dash_attack" );
        m_AttackInfo = SetAttackInfo(appObject.DamageType.DASH, "dash");
        if(m_AttackInfo != null)
        {
            m_AnimId = m_AttackInfo.attackParam.param.anmName;
            
            // ダッシュ攻撃力アップ
            appAbility.ParamList abilityDash = m_Owner.ability.GetParam(appAbility.Type.LUCK_DASHATTACK);
            if(abilityDash != null)
            {
                // The ability value is a percentage added to the rate: a rate of 1.0 with a value
                // of 20 becomes 1.2.
                m_AttackInfo.damageRate = m_AttackInfo.damageRate + abilityDash.value*0.01f;
            }
        }
        else
        {
            // Without dash attack info, the DASH animation is used if the owner has it, otherwise
            // RUN.
            if( m_Owner.HasAnim(appCharaAnim.DASH) == true )
            {
                m_AnimId = appCharaAnim.DASH;
            }
            else
            {
                m_AnimId = appCharaAnim.RUN;
            }
        }

        base.OnBegin();

        m_AttackTime = 0;
        
        m_Owner.CreateEffect_Dash("eff_dashA", null, UnityEngine.Vector3.left);

        m_Owner.SetDashAttack(false);
    }
    
    public override void OnEnd()
    {
        base.OnEnd();
        // Replaces the "dash_attack" set activated in OnBegin with the default one.
        m_Owner.SetDefaultAttackActivate();
    }

}

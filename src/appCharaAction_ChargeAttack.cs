/// <summary>
/// Runs a charged attack in three phases: BEGIN plays the wind-up animation, LOOP holds the charge
/// pose, and END picks an attack from the highest charge time seen, plays it once, then hands each
/// later frame to the inherited attack update. LOOP ends when an ally gets ATTACK_1, or for
/// non-allies when the "charge" param's chargeTime has passed. OnBegin resets the phase, charge
/// rate and loop timer, so each entry starts fresh. Every Update first checks cancel inputs.
/// Non-enemies can use them to leave for guard, backstep or jump in any phase, and allies can also
/// leave for run.
/// </summary>
public class appCharaAction_ChargeAttack : appCharaAction_Attack
{
    //--------------------------------------------------------------------------
    protected appTeamPlayer          m_Player             = null;        // プレイヤー
    protected appAttackParam.ChargeInfo
                                     m_Charge             = null;        // charge情報
    /// <summary>
    /// Only moves forward, BEGIN to LOOP to END, inside Update; it goes back to BEGIN only in
    /// OnBegin.
    /// </summary>
    protected ChargePhase            m_ChargePhase        = ChargePhase.BEGIN;
    protected bool                   m_Attack             = false;
    /// <summary>
    /// The highest charge time read from the owner during this action; it never goes down and it
    /// picks the attack in SetAttackParam.
    /// </summary>
    protected float                  m_ChargeRate         = 0f;
    protected float                  m_LoopElapse         = 0f;
    /// <summary>
    /// Seconds a non-ally stays in LOOP. OnBegin replaces the 1.0 default with the "charge" param's
    /// chargeTime, or with 0 when that param is missing, which ends LOOP on its first frame.
    /// </summary>
    protected float                  m_LoopWait           = 1.0f;
    protected string                 m_BaseAttackId       = appObject.ATTACKID_CHARGE;

    //--------------------------------------------------------------------------
    protected enum ChargePhase
    {
        BEGIN, LOOP, END
    }
    
    //--------------------------------------------------------------------------
    public appCharaAction_ChargeAttack(appChara owner) : base("chargeAttack", Type.CHARGEATTACK, owner)
    {
    }

    public appCharaAction_ChargeAttack(string name, appCharaAction.Type actType, appChara owner) : base(name, actType, owner)
    {
    }
    
    //--------------------------------------------------------------------------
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
    /// The cancel check runs before anything else, so an accepted guard, backstep, jump or run
    /// request skips the rest of this frame's charge handling.
    /// </summary>
    public override void Update()
    {
        // チャージキャンセル
        if( IsChargeCancelCheck() )
        {
            return ;
        }

        // チャージ量
        appChara chara = m_Owner;
        if( chara != null )
        {
            float time = chara.GetChargeTime();
            // Keeps the largest reading rather than the latest: readings of 0.4, 0.6 and 0.3 leave
            // m_ChargeRate at 0.6.
            if( time > m_ChargeRate )
            {
                m_ChargeRate = time;
            }            
        }

        switch( m_ChargePhase )
        {
        // 手を付き出し
        case ChargePhase.BEGIN:
            {
                string anmId = "ch_start";
                // The first BEGIN frame clears the combo and starts the wind-up. Later frames see
                // the matching animation id and only wait for it to finish.
                if( m_Owner.GetAnim() != anmId )
                {
                    m_Owner.ClearAttackCombo();
                    m_Owner.PlayAnim(anmId, m_AttackSpeed);
                }
                else
                if( m_Owner.IsAnimEnd() )
                {
                    m_ChargePhase = ChargePhase.LOOP;
                }
            }
            break;
            
        // ループ
        case ChargePhase.LOOP:
            {
                appObject.OperationType operationType = m_Owner.element.GetOperationType();
                string anmId = "ch_start_loop";
                bool isEnd = false;
                // Example for non-allies: with chargeTime 1.5 and DeltaTime 0.5, m_LoopElapse
                // reaches 1.5 on the third LOOP frame and the phase moves to END.
                if( m_Owner.isAlly==true )
                {
                    if( operationType==appObject.OperationType.ATTACK_1 )
                    {
                        isEnd=true;
                    }
                }
                else
                {
                    m_LoopElapse += sysTimerManager.DeltaTime;
                    if( m_LoopElapse>=m_LoopWait )
                    {
                        isEnd=true;
                    }
                }
                
                if( isEnd==true )
                {
                    // Clearing m_Attack makes the first END frame choose and start the attack.
                    m_Attack = false;
                    m_ChargePhase = ChargePhase.END;
                }
                else
                {
                    if( m_Owner.GetAnim() != anmId )
                    {
                        m_Owner.PlayAnim(anmId, m_AttackSpeed);
                    }
                }
            }
            break;
            
        // 離した
        case ChargePhase.END:
            {
                // 攻撃
                if( m_Attack == false )
                {
                    // The attack is set up on one frame, and base.Update runs only from the next
                    // frame on, once m_Attack is true.
                    SetAttackParam();
                    m_Attack = true;
                }
                else
                {
                    // 通常攻撃
                    base.Update();
                }
            }
            break;
        }
    }

    protected void SetAttackParam()
    {        
        string id = string.Empty;
        if( m_Charge != null )
        {
            // An empty id from the charge info falls back to appObject.ATTACKID. Without charge
            // info, the inherited GetAttackId picks the id.
            id = m_Charge.GetAttackId(m_ChargeRate);
            if( string.IsNullOrEmpty(id) == true )
            {
                id = appObject.ATTACKID;
            }
        }
        else
        {
            id = GetAttackId();
        }

        m_AttackInfo = SetAttackInfo(appObject.DamageType.NORMAL, id, true);
        // With no attack info, the owner is sent back to NUT and no animation is played.
        if( m_AttackInfo==null )
        {
            m_Owner.RequestAction( Type.NUT );
            return ;
        }
        
        if( m_Owner.isAlly==true )
        {
            m_Owner.SetDispDircRight();
        }

        string anmId = m_AttackInfo.attackParam.param.anmName;
        // Playback speed is the param's speed times m_AttackSpeed, which OnBegin sets to 1.0.
        m_Owner.PlayAnim( anmId, m_AttackInfo.attackParam.param.speed*m_AttackSpeed);
    }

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

        // Refuses these five types. It then also requires the owner to be on the floor and, for
        // allies, to have charge info.
        if( actionType==Type.ANGER
        ||  actionType==Type.FALL
        ||  actionType==Type.BLOW
        ||  actionType==Type.DEAD
        ||  actionType==Type.START )
        {
            return false;
        }

        // 着地している
        if( m_Owner.IsFloorHitResult() == false )
        {
            return false;
        }

        if( m_Owner.isAlly==true )
        {
            appAttackParam.ChargeInfo charge = m_Owner.elementBase.GetChargeInfo();
            if( charge == null )
            {
                return false;
            }
        }

        return true;
    }
    
    protected virtual bool IsChargeCancelCheck()
    {
        // Enemies never cancel. For other owners, guard, backstep and jump are separate cases, and
        // only the one that matches is requested.
        appObject.OperationType operationType = m_Owner.element.GetOperationType();

        if( m_Owner.isEnemy )
        {
            return false;
        }
        
        // ガード
        if( operationType == appObject.OperationType.GUARD )
        {
            // A refused request does not cancel. Control falls through to the ally run checks and
            // then returns false.
            if( m_Owner.RequestAction( Type.GUARD ) )
            {
                return true;
            }
        }
        // バックステップ
        else
        if( appObjectUtil.IsBackStep(operationType) )
        {
            if( m_Owner.RequestAction( Type.BACKSTEP ) )
            {
                return true;
            }
        }
        // ジャンプ
        else
        if( operationType == appObject.OperationType.JUMP )
        {
            if( m_Owner.RequestAction( Type.JUMP ) )
            {
                return true;
            }
        }

        // Allies that stand still, move right or dash in either direction leave the charge for
        // RUN.
        if( m_Owner.isAlly==true )
        {
            // まっすぐ移動
            if( operationType==appObject.OperationType.STOP || operationType == appObject.OperationType.MOVE_RIGHT )
            {
                if( m_Owner.RequestAction( Type.RUN ) )
                {
                    return true;
                }
            }
            // ダッシュ
            else
            if( operationType==appObject.OperationType.DASH_LEFT || operationType == appObject.OperationType.DASH_RIGHT )
            {
                if( m_Owner.RequestAction( Type.RUN ) )
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    protected override string GetBaseAttackId()
    {
        // An owner with no param under m_BaseAttackId falls back to the "defcharge" id.
        if( m_Owner.GetAttackParam(m_BaseAttackId) == null )
        {
            return "defcharge";
        }
        return m_BaseAttackId;
    }

    protected override bool PlayAttackAnm(appObject.AttackParam attackParam, bool combo)
    {
        string anfName = attackParam.param.anmName;
        // Example: an anmName of "atk" makes this play "atk_start".
        anfName += "_start";
        
        // The mode is set to DIVIDE before the animation check, so it stays set even when the
        // method returns false.
        m_Mode = Mode.DIVIDE;
        if( m_Owner.HasAnim(anfName)==false )
        {
            appDebugMenu.LogError("攻撃モーションが存在しません > "+m_Owner.GetId()+": anm="+anfName);
            return false;
        }

        m_Owner.ClearAttackCombo();
        m_Owner.PlayAnim( anfName, attackParam.param.speed);
        
        return true;
    }
    
    //--------------------------------------------------------------------------
    public override void OnBegin()
    {
        base.OnBegin();

        // Charge info is fetched again on each begin, so SetAttackParam uses the owner's current
        // setting.
        m_Charge = m_Owner.elementBase.GetChargeInfo();

        m_AttackSpeed = 1.0f;
        
        m_ChargePhase = ChargePhase.BEGIN;
        m_ChargeRate  = 0f;

        m_LoopWait = 0f;
        m_LoopElapse = 0f;
        appObject.AttackParam param = m_Owner.GetAttackParam("charge");
        if( param != null )
        {
            m_LoopWait = param.param.chargeTime;
        }
    }
    
    public override void OnEnd()
    {
        base.OnEnd();
        // Resets the owner's operation time whenever the charge attack ends, whatever ended it.
        m_Owner.ResetOperationTime();
    }

    /// <summary>
    /// Sends the action type as an int, together with the owner's layer position and a flag that is
    /// true when the display direction's x is positive.
    /// </summary>
    public override void SendAction()
    {
        // 通知用コールバック
        appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType, m_Owner.GetBaseObjectLayerPos(), m_Owner.GetDispDirc().x>0f?true:false);
    }
}

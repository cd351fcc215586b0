/*
 * Plays a character's death through a small state machine built in Initialize. OnBegin picks the
 * wait, down or begin state. Begin launches the owner away from its killer, main flies and scales
 * it until it falls well below the recorded ground height, and end reports the death and destroys
 * enemies; every path settles in wait. Hidden or sleeping owners skip the show and go straight to
 * wait. The owner's offset and scale are saved in OnBegin and restored in OnEnd, and only REVIVE
 * may take over from this action.
 */
using UnityEngine;

public class appCharaAction_Dead : appCharaAction
{
    //--------------------------------------------------------------------------
    public enum Mode
    {
        NORMAL,
        CRASH,
        DOWN
    }

    //--------------------------------------------------------------------------
    private UnityEngine.Vector3      m_Dirc = UnityEngine.Vector3.zero;
    /// <summary>
    /// Offset and scale saved in OnBegin. The states change the live values, and OnEnd puts these
    /// back.
    /// </summary>
    private UnityEngine.Vector3      m_KeepOffset  = UnityEngine.Vector3.zero;
    private UnityEngine.Vector3      m_LocalScale  = UnityEngine.Vector3.one;

    /// <summary>
    /// States are registered in Initialize with begin, update and end callbacks, and Update ticks
    /// the current state every frame.
    /// </summary>
    private sysStateMachine    m_State = new sysStateMachine();

    private    appAttackController.Param m_BoundAttack = null;
    

    #region スローフェードアウト
    /// <summary>
    /// Set true in OnBegin. While true, the fly speeds are fixed, the forward speed does not decay,
    /// and gravity is set to -24.525 on every update.
    /// </summary>
    private bool m_Slow = false;
    private float m_ForwardSpeed;
    private float m_UpperSpeed;
    /// <summary>
    /// The y of the owner's ground down position, recorded in OnBegin; StateMain ends the flight
    /// relative to it.
    /// </summary>
    private float m_Height;
    private float m_Scale = 1f;
    #endregion

    //--------------------------------------------------------------------------
    public appCharaAction_Dead(appChara owner) : base("dead", Type.DEAD, owner)
    {
        m_Priority = 2;
    }
    
    //--------------------------------------------------------------------------
    public override bool Initialize(sysActionController controller)
    {
        if ( !base.Initialize(controller) )
        {
            return false;
        }

        m_State.AddState("idle",  null, StateIdle,  null);     
        m_State.AddState("clash", StateClash_Begin, StateClash, StateClash_End);     
        m_State.AddState("begin", null, StateBegin, null);     
        m_State.AddState("main",  null, StateMain,  null);     // 吹き飛び
        m_State.AddState("end",   null, StateEnd,   null);     // 吹き飛び終了
        m_State.AddState("down",  StateDown_Begin, StateDown, StateDown_End);
        m_State.AddState("wait",  null, StateWait,  null);     // ダウンしてまつだけ
        // Starts in idle, which does nothing until OnBegin resets to another state.
        m_State.Reset("idle");

        return true;
    }
    
    public override void Release()
    {
        base.Release();
    }

    public override void Update()
    {
        base.Update();

        m_State.Update();

        if (m_Slow)
        {
            //落下速度もスロー
            m_Owner.SetGravity(-24.525f);
        }
    }
    
    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        if( base.IsActionChangeTo(actionType)==false )
        {
            return false;
        }

        // Only REVIVE may replace a dying character.
        if( actionType != Type.REVIVE )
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

        return true;
    }

    public override void OnBegin()
    {
        base.OnBegin();

        m_Slow = true;
        m_Height = m_Owner.GetGroundDownPos().y;        
        m_Owner.SetActionPause(false);
        m_Owner.SetGambitPause(false);

        m_KeepOffset = m_Owner.GetOffset();
        m_LocalScale = m_Owner.GetScl();

        Vector3 offset = m_KeepOffset;
        // The z offset is moved back by 1 for the death and restored from m_KeepOffset in OnEnd.
        offset.z -= 1;
        m_Owner.SetOffset(offset);

        // 見えていない状態の死亡はすぐ終わる
        if( !m_Owner.isEnableDisp || !m_Owner.element.IsDisp() || m_Owner.element.IsOption(appObjectElement.OPTION_SLEEP) )
        {
            // A hidden, undisplayed or sleeping owner reports its death at once, enemies are
            // destroyed immediately, and the flight is skipped.
            m_Owner.UpdateGambitForce( appGambitCondition.Type.OBJECT_DEAD );
            if( m_Owner.isEnemy )
            {
                m_Owner.element.Destroy();
            }
            m_State.Reset("wait");
        }
        else
        {
            // Non-allies with a DEADDOWN animation play it and use the down state; all other
            // owners play DEAD at double speed and fly.
            if(m_Owner.isAlly==false
            && m_Owner.HasAnim(appCharaAnim.DEADDOWN) )
            {
                m_Owner.PlayAnim(appCharaAnim.DEADDOWN, 1.0f);
                m_State.Reset(  "down" );

            }            
            else 
            {
                m_Owner.PlayAnim( appCharaAnim.DEAD, 2.0f );
                m_State.Reset( "begin" );
            }
            // For visible owners the death is also reported here, before the death show has
            // finished.
            m_Owner.UpdateGambitForce( appGambitCondition.Type.OBJECT_DEAD );
        }

        m_Owner.SetAirFlying(false);
        m_Owner.ResetOperationTime();
        m_Owner.SetIgnoreGrv(false);
    }
    
    public override void OnEnd()
    {
        base.OnEnd();

        m_Owner.SetOffset(m_KeepOffset);
        m_Owner.SetScl(m_LocalScale);
    }

    //--------------------------------------------------------------------------
    // 待機
    protected virtual void StateIdle(sysStateMachine state)
    {
    }

    //--------------------------------------------------------------------------
    // 攻撃一撃で死んだ場合の振動演出開始
    protected virtual void StateClash_Begin(sysStateMachine state)
    {
        var time    = 0.2f;
        // The shake size scales with the body radius, so larger bodies shake farther.
        var magnify = m_Owner.GetBodyRadius() * 1f;

        // アニメーション停止
        if( m_Owner.animation != null )
        {
            // Animation is frozen during the shake, and StateClash_End sets the speed back to 1.
            m_Owner.animation.SetSpeed(0);
        }

        m_Owner.shaker.Reset();
        m_Owner.shaker.Shake(sysShaker.Type.RANDOM, Random.Range(-65535, 65535), time, new Vector3(magnify, magnify, 0), Vector3.zero, new Vector3(1, 1, 0), 0.995f);
        m_Owner.shaker.Shake(sysShaker.Type.SPRING, Random.Range(-65535, 65535), time, new Vector3(magnify, magnify, 0), Vector3.zero, new Vector3(1, 1, 0), 0.99f);
    }

    // 攻撃一撃で死んだ場合の振動演出
    protected virtual void StateClash(sysStateMachine state)
    {
        // 体を膨らませる
        var rate = state.time / (0.2f);
        // Example: with rate = time / 0.2, grow is 0.25 at time 0, 0 at 0.1 and -0.25 at 0.2, so
        // the body swells and then shrinks below its saved scale.
        var grow = UnityEngine.Mathf.Cos(rate * 180 * Mathf.Deg2Rad) * 0.25f;
        m_Owner.SetScl(m_LocalScale + new Vector3(grow, grow, grow));

        // 移動を止める
        m_Owner.SetMoveVct(Vector3.zero);

        // 振動が停止したら終わる
        if( !m_Owner.shaker.isShaking )
        {
            // The clash ends when the shaker stops, not after a fixed time, and the normal death
            // begins next.
            state.RequestState("begin");
        }
    }

    // 攻撃一撃で死んだ場合の振動演出終了
    protected virtual void StateClash_End(sysStateMachine state)
    {
        // アニメーション再開
        if( m_Owner.animation != null )
        {
            m_Owner.animation.SetSpeed(1);
        }

        m_Owner.SetScl(m_LocalScale);
    }

    //--------------------------------------------------------------------------
    // 通常の死亡開始
    protected virtual void StateBegin(sysStateMachine state)
    {
        // The killer decides the flight: an owner to the right of its killer flies right,
        // otherwise left.
        var sender = m_Owner.GetDeadSender();

        if( sender != null )
        {
            // とどめを刺した相手から見て反対方向
            m_Dirc = ( sender.GetPos().x < m_Owner.GetPos().x ) ? Vector3.right : Vector3.left;

            // アタック
            bool isBound = false;
            if( isBound && m_BoundAttack == null )
            {
                // 一定フレームだけ山なりの当たり判定を持つ
                var attack = new appAttackParam.Attack("bound");

                attack.damage.dmgSe   = appAttackParam.SeType.REFLECT;
                attack.damage.hitStop = 0;
                attack.damage.hitStopEn = 10;

                var hit    = new appAttackHit();
                var obj    = new sysHitObjectSphere2D();

                obj.Initialize(m_Owner.GetObjectLayer().hitController, "body", sender.elementBase );
                obj.SetOffset(m_Owner.GetBodyOffset());
                obj.SetRadius(m_Owner.GetBodyRadius());

                hit.Add(obj);
                hit.SetCategory(sender.elementBase.GetHitCategoryAttack());
                hit.ClearMask();
                hit.AddMask(sender.elementBase.GetHitMaskAttack());
                hit.SetHitEnableAll(false);

                m_BoundAttack = appAttackController.instance.Add(m_Owner, sender, hit, attack, 0.02f);
                m_BoundAttack.callback = ( appAttackController.Param param, sysHitController.Result result ) =>
                {
                    // アタックは諦め、クラッシュモードに変更
                    param.owner.RequestActionForce(Type.DEAD, Mode.CRASH);

                    return true;
                };
            }
        }
        else
        {
            // With no killer, the owner flies opposite to its current display direction.
            m_Dirc = m_Owner.GetDispDirc() * -1; 
        }

        // The owner is turned to face back against its flight direction.
        m_Owner.SetDispDirc(m_Dirc * -1);

        //飛ぶ力
        if (m_Slow)
        {
            // Example: random factors of 0.9 give a forward speed of 10.8 and an upper speed of
            // 19.8.
            m_ForwardSpeed = 12f * m_Owner.Random.Range(0.8f, 1.0f);
            m_UpperSpeed = 22f * m_Owner.Random.Range(0.8f, 1.0f);
            m_Owner.SetUpperSpeed(m_UpperSpeed);
        }
        else
        {
            m_ForwardSpeed = appCommon.instance.valueList.GetFieldFloat("DEAD_FORWARD") * m_Owner.Random.Range(0.8f, 1.0f);
            m_UpperSpeed = appCommon.instance.valueList.GetFieldFloat("DEAD_UPPER") * m_Owner.Random.Range(0.8f, 1.0f);
            
            m_Owner.SetUpperSpeed(m_UpperSpeed);
        }

        // Wall and floor collision are turned off so the body can leave the area and drop below
        // the ground.
        m_Owner.SetHitCheckWall(false);
        m_Owner.SetHitCheckFloor(false);

        // 線を出す
        sysEffect eff = appEffectFactory.Create( "eff_damageflying", m_Owner.transform, true, false );
        if( eff != null )
        {
            // The trail effect is turned 180 degrees about y when the owner flies left.
            if( m_Dirc.x < 0 )
            {
                eff.SetRot(new Vector3(0, 180, 0));
            }
        }

        // スロー
        m_Owner.SetSlow(0.3f, 0.0f,  0.1f, 0.01f );

        // The sound and voice play only on the default layer.
        if( m_Owner.IsDefaultLayer() )
        {
            appSoundManager.instance.PlaySE("cExAction");
            
            m_Owner.PlayVOICE(appObject.Sound.VOICE_DMG);
        }

        state.RequestState(     "main" );
    }
    
    // システムがないので荒業で吹き飛びを行う
    protected virtual void StateMain(sysStateMachine state)
    {
        // Example: with m_Height 0 and a body height of 2, the flight ends once y drops below -7.
        if (m_Owner.GetPos().y + m_Owner.GetBodyHeight() < m_Height - 5)
        {
            state.RequestState("end");
        }

        // Speed and direction are set every frame because this state moves the owner directly.
        m_Owner.SetFowardSpeed(m_ForwardSpeed);
        m_Owner.SetMoveDirc(m_Dirc);

        // 速度減退
        if (!m_Slow)
        {
            m_ForwardSpeed *= 0.94f;
        }

        //スケール変化
        m_Scale = Mathf.Min(0.5f, m_Scale + 2f * sysTimerManager.DeltaTime);
        // m_Scale starts at 1, so the Min above clamps it to 0.5 on the first frame, and the owner
        // is drawn at its saved scale plus 0.5 on each axis.
        m_Owner.SetScl(m_LocalScale + new Vector3(m_Scale, m_Scale, m_Scale));
    }

    protected virtual void StateEnd(sysStateMachine state)
    {
        // バウンドアタック中であれば終了させる
        if( m_BoundAttack != null )
        {
            // Ends any bound attack still registered with the attack controller before the death
            // is reported.
            m_BoundAttack.Exit();
            m_BoundAttack = null;
        }

        m_Owner.UpdateGambitForce( appGambitCondition.Type.OBJECT_DEAD );
        if( m_Owner.isEnemy )
        {
            // Only enemies are destroyed; allies stay in wait until another action such as REVIVE
            // takes over.
            m_Owner.element.Destroy();
        }
                
        state.Reset(    "wait" );        
    }

    //--------------------------------------------------------------------------
    // 死亡エリアダウンモーション
    protected virtual void StateDown_Begin(sysStateMachine state)
    {
        // Hit checks for attacking and for being hit are both turned off for the whole down
        // animation.
        m_Owner.SetAttackHitEnable(false);
        m_Owner.SetDamageHitEnable(false);
        
        if( m_Owner.IsDefaultLayer() )
        {
            m_Owner.PlayVOICE(appObject.Sound.VOICE_DMG);
        }
    }

    // 死亡エリアダウンモーション
    protected virtual void StateDown(sysStateMachine state)
    {
        if( m_Owner.IsAnimEnd() )
        {
            // After the down animation ends, the element's control is turned off and the state
            // moves to wait.
            m_Owner.element.SetCtrl(false);
            state.Reset(    "wait" );
        }
    }
    // 死亡エリアダウンモーション
    protected virtual void StateDown_End(sysStateMachine state)
    {

    }

    //--------------------------------------------------------------------------
    protected virtual void StateWait(sysStateMachine state)
    {
        // Applies a hit stop of 1 again on every frame spent waiting.
        m_Owner.SetHitStop(1 );
    }
}

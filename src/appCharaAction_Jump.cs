/// <summary>
/// キャラクターアクション：ジャンプ
/// </summary>
public class appCharaAction_Jump : appCharaAction
{
    /// <summary>
    /// 移動処理フェイズ
    /// </summary>
    private enum Phase
    {
        /// <summary>
        /// Waits for the JUMP_READY animation to end before any upward speed is given.
        /// </summary>
        READY,      // 準備
        /// <summary>
        /// Rising. Forward inertia is applied each frame here, and the action may hand over to
        /// JUMP_ATTACK or NUT.
        /// </summary>
        UP,         // 上昇中
        END,        // 終了
    }

    /// <summary>
    /// ジャンプ攻撃開始時間
    /// </summary>
    private const float JUMPATTACK_START = 0.15f;

    /// <summary>
    /// 移動処理フェイズ
    /// </summary>
    private Phase m_Phase;

    /// <summary>
    /// 一段目のジャンプかどうか
    /// </summary>
    private bool m_IsSingleJump = true;

    /// <summary>
    /// コンストラクタ
    ///　@[@ARG] owner 制御対象となるオブジェクト
    /// </summary>
    public appCharaAction_Jump(appChara owner) : base("jump", appCharaAction.Type.JUMP, owner)
    {

    }

    /// <summary>
    /// 上昇量計算
    /// </summary>
    private float GetJumpSpeed()
    {
        // Upward speed is 17.5 times the owner's jump height. For example, a height of 1.2 gives
        // 21. Non-allies launched from READY get 0.7 times that, 14.7.
        float _force = 17.5f;
        return _force * m_Owner.GetJumpHeight();
    }

    /// <summary>
    /// 初期化関数：作成直後に一度だけ処理される
    ///  @[@ARG] controller 自身を制御するコントローラー
    ///  @[$ret] 起動に成功したかどうか
    /// </summary>
    public override bool Initialize(sysActionController controller)
    {
        if (!base.Initialize(controller)) return false;

        return true;
    }

    /// <summary>
    /// 破棄関数：破棄する直前に一度だけ処理される
    /// </summary>
    public override void Release()
    {
        base.Release();
    }

    /// <summary>
    /// 操作処理の更新
    /// </summary>
    public override bool UpdateOperation()
    {
        // Hit stop is cleared on every operation update. Returning false means input never
        // switches the action from here.
        m_Owner.ClearHitStop();
        return false;
    }

    /// <summary>
    /// 更新
    /// </summary>
    public override void Update()
    {
        base.Update();

        switch (m_Phase)
        {
            // 準備
            case Phase.READY:
                // Launch happens only when the ready animation ends. Until then, READY holds the
                // character on the spot.
                if (m_Owner.IsAnimEnd())
                {
                    // 上昇アニメーションを再生
                    m_Owner.PlayAnim(appCharaAnim.JUMP_UP);

                    // 上昇速度を指定
                    if (m_Owner.isAlly)
                        m_Owner.SetUpperSpeed(GetJumpSpeed());
                    else
                        m_Owner.SetUpperSpeed(GetJumpSpeed() * 0.7f);

                    m_Phase = Phase.UP;
                    if (m_Owner.IsDefaultLayer())
                    {
                        // m_IsSingleJump, set in OnBegin from the jump count, picks the ground
                        // jump sound or the air jump sound. Both play only on the default layer.
                        if (m_IsSingleJump) appSoundManager.instance.PlaySE("charaJump");
                        else appSoundManager.instance.PlaySE("jumpAir");
                    }
                }
                break;
            // 上昇中
            case Phase.UP:
                // ジャンプ攻撃
                if (m_Owner.isAlly)
                {
                    float _timerBorder = JUMPATTACK_START;
                    // Allies request JUMP_ATTACK automatically once the action timer passes 0.15
                    // while rising. The request is repeated every frame until it is accepted.
                    if (GetTimer() > _timerBorder)
                    {
                        m_Owner.RequestAction(appCharaAction.Type.JUMP_ATTACK);
                    }
                }

                //前方ジャンプ慣性の設定
                if (m_Owner.IsForwardJump())
                {
                    m_Owner.SetMoveDirc(m_Owner.GetDispDirc());
                    m_Owner.SetFowardSpeed(m_Owner.GetForwardJumpPow());
                }
                // In air mode, the rise ends with NUT as soon as the upward speed reaches zero or
                // below, rather than moving on to a fall.
                if (m_Owner.isAirMode && m_Owner.GetUpperSpeed() <= 0.0f)
                {
                    m_Owner.RequestAction(appCharaAction.Type.NUT);
                }
                break;
            // 終了
            case Phase.END:
                break;
        }
    }

    /// <summary>
    /// 遷移判定：指定したオブジェクトへアクションを変更可能かどうかを判定する
    ///  @[@ARG] actionType 変更先アクション種別
    ///  @[$ret] 遷移可能かどうか
    /// </summary>
    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        if (!base.IsActionChangeTo(actionType)) return false;

        if (m_Owner is appCharaPlayer)
        {
            // For players, FALL and JUMP_ATTACK are refused during READY, so the launch in Update
            // cannot be skipped by an early fall or attack.
            if (actionType == appCharaAction.Type.FALL
                || actionType == appCharaAction.Type.JUMP_ATTACK)
            {
                //ジャンプ準備中なら遷移不可能
                if (m_Phase == Phase.READY) return false;

            }
        }

        return true;
    }

    /// <summary>
    /// 遷移判定：指定したオブジェクトからアクションを変更可能かどうかを判定する
    ///  @[@ARG] actionType 遷移元アクション種別
    ///  @[$ret] 遷移可能かどうか
    /// </summary>
    public override bool IsActionChangeFrom(appCharaAction.Type actionType)
    {
        if (!base.IsActionChangeFrom(actionType)) return false;

        if (m_Owner is appCharaPlayer)
        {
            appCharaPlayer _player = m_Owner as appCharaPlayer;
            // Players need their own jump permission, which can allow air jumps. Other characters
            // must be grounded to jump.
            if (_player != null && !_player.IsEnableJump()) return false;

        }
        else if (!m_Owner.IsFloorHitResult()) return false;

        if (actionType == appCharaAction.Type.DEAD
            || actionType == appCharaAction.Type.START)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 開始通知
    /// </summary>
    public override void OnBegin()
    {
        base.OnBegin();

        float _forwardPow = 0.0f;

        // 移動時ジャンプなら慣性の強さを取っておく
        if (m_Controller.prev != null)
        {
            appCharaAction.Type _type = (appCharaAction.Type)m_Controller.prev.type;
            if (_type == appCharaAction.Type.RUN)
            {
                // Forward inertia comes from the previous action. RUN gives 0.8 times the move
                // speed and DASH gives 1.5 times; with a move speed of 10 these are 8 and 15. A
                // jump chained from JUMP or JUMP_ATTACK keeps the stored power, and any other
                // previous action gives 0.
                _forwardPow = m_Owner.GetMoveSpeed() * 0.8f;
            }
            else if (_type == appCharaAction.Type.DASH)
            {
                _forwardPow = m_Owner.GetMoveSpeed() * 1.5f;
            }
            else if (_type == appCharaAction.Type.JUMP || _type == appCharaAction.Type.JUMP_ATTACK)
            {
                _forwardPow = m_Owner.GetForwardJumpPow();
            }
        }
        m_Owner.SetForwardJumpPow(_forwardPow);

        // 準備アニメーションがあれば次処理を継続して判定待ちする
        if (m_Owner.HasAnim(appCharaAnim.JUMP_READY))
        {
            // The ready animation plays at double speed, and READY waits for it to end before
            // launching.
            m_Owner.PlayAnim(appCharaAnim.JUMP_READY, 2.0f);
            m_Phase = Phase.READY;
        }
        else
        {
            // 上昇アニメーションが存在すれば再生
            if (m_Owner.HasAnim(appCharaAnim.JUMP_UP))
            {
                m_Owner.PlayAnim(appCharaAnim.JUMP_UP);
            }
            // With no ready animation, the launch is immediate at the full GetJumpSpeed. The 0.7
            // factor for non-allies applies only on the READY path.
            m_Owner.SetUpperSpeed(GetJumpSpeed());
            m_Phase = Phase.UP;
        }

        // SetDoubleJumpOn runs before the jump count is read. A count of exactly 1 marks this as
        // the first jump, and any other count marks an air jump.
        m_Owner.SetDoubleJumpOn();
        if (m_Owner.GetJumpCount() == 1)
        {
            m_IsSingleJump = true;
        }
        else
        {
            m_IsSingleJump = false;
        }

        // 地上ジャンプならエフェクトを表示
        if (m_Owner.IsFloorHitResult())
        {
            // The dust effect and the combo start effect appear only for jumps that begin on the
            // ground.
            m_Owner.CreateEffect_Dash("eff_dashA", null, UnityEngine.Vector3.down);
            if (m_Owner.HasJumpCombo())
            {
                m_Owner.CreateEffect("Eff_jump_start", m_Owner.GetPosDrawOffset());
            }
        }

        m_Owner.SetAirFlying(false);
        // The jump combo count is reset at each jump, and the operation is set back to ATTACK_1 so
        // the jump input is not read again.
        m_Owner.ResetJumpComboCount();
        m_Owner.SetOperationType(appObject.OperationType.ATTACK_1);
        m_Owner.ResetOperationTime();
    }

    /// <summary>
    /// 終了通知
    /// </summary>
    public override void OnEnd()
    {
        base.OnEnd();

        if (m_Owner.isAirMode)
        {
            // Ending a jump in air mode leaves the character flying. OnBegin cleared flying at the
            // start of the jump.
            m_Owner.SetAirFlying(true);
        }
    }

    /// <summary>
    /// 同期設定
    /// </summary>
    public override void SendAction()
    {
        // Sends the action type, layer position and facing to other receivers, in the same form as
        // the fall action.
        appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType, m_Owner.GetBaseObjectLayerPos(), m_Owner.GetDispDirc().x > 0 ? true : false);
    }
}

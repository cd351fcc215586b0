/// <summary>
/// キャラクターアクション：ジャンプ攻撃
/// </summary>
public class appCharaAction_JumpAttack : appCharaAction_Attack
{
    /// <summary>
    /// 攻撃開始したかどうか
    /// </summary>
    private bool m_OnAttack;

    /// <summary>
    /// コンストラクタ（ディフォルト使用）
    ///　@[@ARG] owner 制御対象となるオブジェクト
    /// </summary>
    public appCharaAction_JumpAttack(appChara owner)
    : base("jmpAttack", appCharaAction.Type.JUMP_ATTACK, owner)
    {
        // Both constructors set m_EnableJumpAtk so the shared attack base treats this as an
        // airborne attack.
        m_EnableJumpAtk = true;
    }

    /// <summary>
    /// コンストラクタ（詠唱用）
    ///　@[@ARG] name          アクション名
    ///　@[@ARG] actType       アクションタイプ
    ///　@[@ARG] owner         制御対象となるオブジェクト
    /// </summary>
    public appCharaAction_JumpAttack(string name, appCharaAction.Type actType, appChara owner)
    : base(name, actType, owner)
    {
        m_EnableJumpAtk = true;
    }

    /// <summary>
    /// 操作処理の更新
    /// </summary>
    public override bool UpdateOperation()
    {
        // Jump input cancels the attack into a new jump only when operation updates are allowed
        // and the JUMP request is accepted.
        if (!m_Owner.IsOperationUpdate()) return false;

        appObject.OperationType _type = m_Owner.element.GetOperationType();
        if (_type == appObject.OperationType.JUMP)
        {
            if (m_Owner.RequestAction(appCharaAction.Type.JUMP)) return true;
        }

        return false;
    }

    /// <summary>
    /// 更新
    /// </summary>
    public override void Update()
    {
        // Touching ground ends the attack by forcing FALL, whose OnBegin starts straight in
        // LANDING. IsActionChangeTo below refuses FALL, so only the forced request is used to
        // leave for it.
        if (m_Owner.IsFloorHitResult())
        {
            if (m_Owner.RequestActionForce(appCharaAction.Type.FALL)) return;
        }

        base.Update();

        // Once the upward speed is zero or less, gravity is ignored so the character hangs during
        // the attack. OnEnd turns gravity back on. After this, the combo check runs only after the
        // attack animation event has fired.
        if (m_Owner.GetUpperSpeed() <= 0)
        {
            m_Owner.SetIgnoreGrv(true);
        }

        //攻撃開始後ならジャンプコンボ判定
        if (m_OnAttack && CheckJumpCombo(false, m_Owner.IsOperationUpdate())) return;

        //前方ジャンプ慣性の設定
        if (m_Owner.IsForwardJump())
        {
            // Forward inertia from the jump keeps moving the character along its facing during the
            // attack, unless a combo started this frame.
            m_Owner.SetMoveDirc(m_Owner.GetDispDirc());
            m_Owner.SetFowardSpeed(m_Owner.GetForwardJumpPow());
        }
    }

    /// <summary>
    /// いずれかの開始号令更新
    /// </summary>
    public override bool Update_PhaseStartOneOf()
    {
        if (m_Owner.IsAnimEnd())
        {
            // When the one-shot attack animation ends, the attack time is reset, JUMP_DOWN plays
            // and the phase becomes WAIT.
            m_AttackTime = 0.0f;
            m_Owner.PlayAnim(appCharaAnim.JUMP_DOWN, 1.0f);
            m_Phase = Phase.WAIT;
        }

        return false;
    }

    /// <summary>
    /// ループの開始号令更新
    /// </summary>
    public override bool Update_PhaseStartLoop()
    {
        return true;
    }

    /// <summary>
    /// 余韻中更新
    /// </summary>
    public override bool Update_PhaseWait()
    {
        // WAIT holds while the action timer is below 0.5, then forces FALL to end the attack.
        if (GetTimer() < 0.5f)
        {
            return false;
        }

        if (m_Owner.RequestActionForce(appCharaAction.Type.FALL)) return true;

        return false;
    }

    /// <summary>
    /// ダメージタイプ取得
    /// </summary>
    protected override appObject.DamageType GetDamageType()
    {
        return appObject.DamageType.JUMP;
    }

    /// <summary>
    /// 遷移判定：指定したオブジェクトへアクションを変更可能かどうかを判定する
    ///  @[@ARG] actionType 変更先アクション種別
    ///  @[$ret] 遷移可能かどうか
    /// </summary>
    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        if (!base.IsActionChangeTo(actionType)) return false;

        // FALL is refused here, so leaving for a fall happens only through the forced requests in
        // Update and Update_PhaseWait.
        if (actionType == appCharaAction.Type.FALL) return false;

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
        // Rain blocks the jump attack unless the owner has the ANTI_WEATHER_RAIN ability. Wither
        // blocks it in every case.
        if (!m_Owner.ability.HasType(appAbility.Type.ANTI_WEATHER_RAIN)
            && m_Owner.condition.GetParam(appCondition.Type.WEATHER_RAIN) != null)
        {
            return false;
        }
        if (m_Owner.condition.GetParam(appCondition.Type.WITHER) != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 使用中の攻撃IDを取得
    /// </summary>
    protected override string GetBaseAttackId()
    {
        return appObject.ATTACKID_JUMP;
    }

    /// <summary>
    /// 攻撃を開始
    ///  @[@ARG] attackParam 攻撃パラメータ
    ///  @[@ARG] combo       コンボするかどうか
    ///  @[$ret] PlayAttackAnm成功したかどうか
    /// </summary>
    protected override bool PlayAttackAnm(appObject.AttackParam attackParam, bool combo)
    {
        string _anm = attackParam.param.anmName;
        if (!m_Owner.HasAnim(_anm))
        {
            appDebugMenu.LogError("攻撃モーションが存在しません > " + m_Owner.GetId() + ": anm=" + _anm);
            return false;
        }

        // The attack runs in ONEOF mode, so its start is handled by Update_PhaseStartOneOf above.
        // A missing animation logs an error and returns false before any state changes.
        m_Mode = Mode.ONEOF;

        m_Owner.ClearAttackCombo();
        m_Owner.PlayAnim(_anm, attackParam.param.speed);
        // The attack animation plays at its parameter speed, with the speed rate then set to 0.5.
        m_Owner.SetAnimSpeedRate(0.5f);

        return true;
    }

    /// <summary>
    /// アニメーションイベント割り込み
    ///　@[@ARG] action アクション
    /// </summary>
    public override void OnAnimation_Attack(sysAnimationEvent.Action action)
    {
        // The animation's attack event marks the point after which Update may chain a jump combo.
        m_OnAttack = true;
    }

    /// <summary>
    /// 開始通知
    /// </summary>
    public override void OnBegin()
    {
        base.OnBegin();

        if (m_AttackInfo != null)
        {
            appAbility.ParamList _ability = m_Owner.ability.GetParam(appAbility.Type.LUCK_JUMPATTACK);
            if (_ability != null)
            {
                // The LUCK_JUMPATTACK value is read as a percentage. For example, a value of 20
                // adds 0.2 to this attack's damage rate.
                m_AttackInfo.damageRate += (_ability.value * 0.01f);
            }
        }

        if (m_Owner.HasJumpCombo())
        {
            m_Owner.CreateEffect_Chance("Eff_action_chance", null, m_Owner.GetDispDirc());
        }

        // The combo check is closed again for the new attack, and the operation timer restarts.
        m_OnAttack = false;
        m_Owner.ResetOperationTime();
    }

    /// <summary>
    /// 終了通知
    /// </summary>
    public override void OnEnd()
    {
        base.OnEnd();

        //ジャストガード成功のシーケンスから落ちてきた場合があるため処理を追加
        m_Owner.SetIgnoreGrv(false);
        // Gravity is restored and reset here because the attack may have set it to be ignored,
        // including when the action was entered from a just-guard sequence.
        m_Owner.ResetGravity();
    }
}

/// <summary>
/// キャラクターアクション：ジャンプコンボ攻撃
/// </summary>
public class appCharaAction_JumpComboAttack : appCharaAction_Attack
{
    /// <summary>
    /// 攻撃開始したかどうか
    /// </summary>
    private bool m_OnAttack;

    /// <summary>
    /// コンストラクタ（ディフォルト使用）
    ///　@[@ARG] owner 制御対象となるオブジェクト
    /// </summary>
    public appCharaAction_JumpComboAttack(appChara owner)
    : base("jmpComboAttack", appCharaAction.Type.JUMP_COMBO_ATTACK, owner)
    {
        // Both constructors set m_FlagSame, which the inline comment describes as refusing the
        // same action, and mark the attack as airborne.
        m_FlagSame = true;// 同じ時は拒否する
        m_EnableJumpAtk = true;
    }

    /// <summary>
    /// コンストラクタ（詠唱用）
    ///　@[@ARG] name          アクション名
    ///　@[@ARG] actType       アクションタイプ
    ///　@[@ARG] owner         制御対象となるオブジェクト
    /// </summary>
    public appCharaAction_JumpComboAttack(string name, appCharaAction.Type actType, appChara owner)
    : base(name, actType, owner)
    {
        m_FlagSame = true;// 同じ時は拒否する
        m_EnableJumpAtk = true;
    }

    /// <summary>
    /// 操作処理の更新
    /// </summary>
    public override bool UpdateOperation()
    {
        // Unlike the jump attack, jump input here is read without checking IsOperationUpdate. The
        // method returns true only if the JUMP request is accepted.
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
        // Touching ground forces FALL in the same way as the jump attack, since IsActionChangeTo
        // below refuses FALL. After the attack event fires, CheckJumpCombo is called with both
        // flags true, so the next combo link may be tried even without an operation update.
        if (m_Owner.IsFloorHitResult())
        {
            if (m_Owner.RequestActionForce(appCharaAction.Type.FALL)) return;
        }

        base.Update();

        //攻撃開始後ならジャンプコンボ判定
        if (m_OnAttack && CheckJumpCombo(true, true)) return;
    }

    /// <summary>
    /// いずれかの開始号令更新
    /// </summary>
    public override bool Update_PhaseStartOneOf()
    {
        if (m_Owner.IsAnimEnd())
        {
            // When the one-shot animation ends, the attack time is reset, JUMP_DOWN plays and the
            // phase becomes WAIT.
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
        // WAIT lasts until the action timer reaches 0.5, then FALL is forced.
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
        return appObject.DamageType.JUMPCOMBO;
    }

    /// <summary>
    /// 遷移判定：指定したオブジェクトへアクションを変更可能かどうかを判定する
    ///  @[@ARG] actionType 変更先アクション種別
    ///  @[$ret] 遷移可能かどうか
    /// </summary>
    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        if (!base.IsActionChangeTo(actionType)) return false;

        // FALL is refused so the combo is left only through the forced requests in Update and
        // Update_PhaseWait.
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
        // 滞空モード中は遷移不可能
        if (m_Owner.isAirMode) return false;

        // base.IsActionChangeFrom is not called, so only these local checks decide the transition.
        // Air mode, these actions, ground contact, rain without the ANTI_WEATHER_RAIN ability, and
        // wither each block the combo.
        if (actionType == appCharaAction.Type.BLOW
            || actionType == appCharaAction.Type.DEAD
            || actionType == appCharaAction.Type.START)
        {
            return false;
        }

        // 接地中は遷移不可能
        if (m_Owner.IsFloorHitResult()) return false;

        // 雨状態
        if (!m_Owner.ability.HasType(appAbility.Type.ANTI_WEATHER_RAIN)
            && m_Owner.condition.GetParam(appCondition.Type.WEATHER_RAIN) != null)
        {
            return false;
        }

        // 威圧状態
        if (m_Owner.condition.GetParam(appCondition.Type.WITHER) != null)
        {
            return false;
        }

        // The attack ID is stored for later use. A non-empty ID with no attack parameters falls
        // back to "default_lv1". If that is also missing, the transition is refused. An empty ID
        // passes unchanged.
        m_AttackId = GetAttackId();
        if (!string.IsNullOrEmpty(m_AttackId) && !IsAttackParam(m_AttackId))
        {
            // デフォルトは無条件如何なる場合も再生
            m_AttackId = "default_lv1";
            if (!IsAttackParam(m_AttackId)) return false;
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

        // The combo runs in ONEOF mode. A missing animation logs an error and returns false before
        // any state changes.
        m_Mode = Mode.ONEOF;

        m_Owner.ClearAttackCombo();
        // The animation plays at its default speed, ignoring the parameter speed that the jump
        // attack uses, and the speed rate is then set to 0.5.
        m_Owner.PlayAnim(_anm);
        m_Owner.SetAnimSpeedRate(0.5f);

        return true;
    }

    /// <summary>
    /// アニメーションイベント割り込み
    ///　@[@ARG] action アクション
    /// </summary>
    public override void OnAnimation_Attack(sysAnimationEvent.Action action)
    {
        // The animation's attack event opens the combo check in Update for the next link.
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
                // The LUCK_JUMPATTACK ability adds value × 0.01 to the damage rate. For example, a
                // value of 15 adds 0.15.
                m_AttackInfo.damageRate += (_ability.value * 0.01f);
            }
        }

        m_OnAttack = false;
        m_Owner.ResetOperationTime();

        // Each combo link raises the owner's jump combo count, which Jump's OnBegin resets.
        // Gravity is ignored from the very start of the link.
        m_Owner.AddJumpComboCount();
        m_Owner.SetIgnoreGrv(true);
    }

    /// <summary>
    /// 終了通知
    /// </summary>
    public override void OnEnd()
    {
        base.OnEnd();

        //ジャストガード成功のシーケンスから落ちてきた場合があるため処理を追加
        m_Owner.SetIgnoreGrv(false);
        // Gravity is switched back on and reset when the combo ends, so the character can fall
        // again.
        m_Owner.ResetGravity();
    }
}

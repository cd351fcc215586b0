/// <summary>
/// キャラクターアクション：ガード
/// </summary>
public class appCharaAction_Guard : appCharaAction
{
    /// <summary>
    /// ジャストガードしたかどうか
    /// </summary>
    private bool m_JustGuard;
    /// <summary>
    /// ジャストガードした数
    /// </summary>
    private int m_JustGuardCount;
    /// <summary>
    /// 行動後のノックバック
    /// </summary>
    private appCharaAction_Nockback.Execute m_Nockback;

    /// <summary>
    /// コンストラクタ
    ///　@[@ARG] owner 制御対象となるオブジェクト
    /// </summary>
    public appCharaAction_Guard(appChara owner) : base("guard", appCharaAction.Type.GUARD, owner)
    {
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
    /// 更新
    /// </summary>
    public override void Update()
    {
        base.Update();

        appObject.OperationType _operation = m_Owner.element.GetOperationType();

        // A new guard press, while a just guard is pending, restarts the action timer and clears
        // the just-guard state and count. CheckJustGuard then measures its window from this press.
        if (m_JustGuard && m_Owner.IsOperationUpdate() && _operation == appObject.OperationType.GUARD)
        {
            ResetTimer();
            m_JustGuard = false;
            m_JustGuardCount = 0;
        }

        // 行動ノックバック中でなければ
        if (m_Nockback == null || !m_Nockback.IsExec())
        {
            // 操作されていれば通常状態へ
            if (appObjectUtil.IsAttack(_operation) || appObjectUtil.IsChargeAttack(_operation))
            {
                // Attack input leaves for ATTACK. If that request is refused, control falls
                // through to the knockback update below instead of returning.
                if (m_Owner.RequestAction(appCharaAction.Type.ATTACK)) return;
            }
            else if (appObjectUtil.IsBackStep(_operation))
            {
                // The backstep, jump and move branches each try their own action and fall back to
                // NUT. They return either way, so the knockback update below is skipped on that
                // frame.
                if (!m_Owner.RequestAction(appCharaAction.Type.BACKSTEP))
                {
                    m_Owner.RequestAction(appCharaAction.Type.NUT);
                }
                return;
            }
            else if (_operation == appObject.OperationType.JUMP)
            {
                if (!m_Owner.RequestAction(appCharaAction.Type.JUMP))
                {
                    m_Owner.RequestAction(appCharaAction.Type.NUT);
                }
                return;
            }
            else if (_operation == appObject.OperationType.MOVE_LEFT || _operation == appObject.OperationType.MOVE_RIGHT)
            {
                if (!m_Owner.RequestAction(appCharaAction.Type.RUN))
                {
                    m_Owner.RequestAction(appCharaAction.Type.NUT);
                }
                return;
            }
            else if (_operation == appObject.OperationType.STOP)
            {
                // 通常攻撃ON
                m_Owner.SetOperationType(appObject.OperationType.ATTACK_1);
                // STOP sets ATTACK_1 first, so RequestAttackAction starts the normal attack. If no
                // attack starts, the owner returns to NUT.
                if (!m_Owner.RequestAttackAction())
                {
                    m_Owner.RequestAction(appCharaAction.Type.NUT);
                }
                return;
            }
            else if (_operation != appObject.OperationType.GUARD)
            {
                // Any operation other than GUARD ends the guard, so holding GUARD is what keeps
                // this action alive. While a knockback is running, none of these inputs are read.
                m_Owner.RequestAction(appCharaAction.Type.NUT);
                return;
            }
        }

        // 行動ノックバック中
        if (m_Nockback != null)
        {
            // Execute.Update returns false once the knockback speed has decayed below 0.1. The
            // object is then dropped, so inputs are read again on the next frame.
            if (!m_Nockback.Update()) m_Nockback = null;
        }
    }

    /// <summary>
    /// 行動ノックバック
    /// </summary>
    /// <param name="mode">モード(サイズ)</param>
    public void Nockback(appCharaAction_Nockback.Execute.Mode mode)
    {
        //アビリティ付与によるノックバック無効
        if (m_Owner.isAlly && m_Owner.ability.HasType(appAbility.Type.ACTION_GUARD_NOKCBACK))
        {
            // Allies with the ACTION_GUARD_NOKCBACK ability ignore guard knockback entirely, and
            // any knockback already running is kept.
            return;
        }

        // A new Execute replaces any knockback already in progress. Begin reads the owner's damage
        // message sender to choose the push direction, so SetOwner and SetMode must come first.
        m_Nockback = new appCharaAction_Nockback.Execute();
        m_Nockback.SetOwner(m_Owner);
        m_Nockback.SetMode(mode);
        m_Nockback.Begin();
    }

    /// <summary>
    /// ジャストガードチェック
    /// </summary>
    public bool CheckJustGuard()
    {
        //2回目のジャストガードは無効
        if (m_JustGuardCount < 1)
        {
            // Inside the window, the check returns true if the action timer is below
            // JUSTGUARD_TIME. Once m_JustGuard is set, it keeps returning true until OnBegin or a
            // new guard press clears it. When AddJustGuard has raised the count to 1 or more, the
            // check always returns false.
            if (GetTimer() < appCommonParam.JUSTGUARD_TIME)
            {
                m_JustGuard = true;
            }
            return m_JustGuard;
        }
        else return false;
    }
    /// <summary>
    /// ジャストガードカウント追加
    /// </summary>
    public void AddJustGuard()
    {
        // Raises the count read by CheckJustGuard and GetJustGuard. A count of 1 or more closes
        // the just-guard window until the count is reset.
        m_JustGuardCount++;
    }
    /// <summary>
    /// ジャストガードカウント取得
    /// </summary>
    public int GetJustGuard()
    {
        return m_JustGuardCount;
    }

    /// <summary>
    /// 遷移判定：指定したオブジェクトへアクションを変更可能かどうかを判定する
    ///  @[@ARG] actionType 変更先アクション種別
    ///  @[$ret] 遷移可能かどうか
    /// </summary>
    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
        if (!base.IsActionChangeTo(actionType)) return false;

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

        // 滞空モード中はガードできない
        if (m_Owner.isAirMode) return false;

        // Guard cannot replace these actions. After that, the owner must also be grounded and not
        // in air mode.
        if (actionType == appCharaAction.Type.DAMAGE
            || actionType == appCharaAction.Type.NOCKBACK
            || actionType == appCharaAction.Type.BLOW
            || actionType == appCharaAction.Type.DEAD
            || actionType == appCharaAction.Type.START)
        {
            return false;
        }

        // 接地していないと移行不可能
        if (!m_Owner.IsFloorHitResult()) return false;

        return true;
    }

    /// <summary>
    /// 開始通知
    /// </summary>
    public override void OnBegin()
    {
        base.OnBegin();

        // Each guard starts with a fresh just-guard window, because the count and flag are cleared
        // here and the base OnBegin runs first.
        m_JustGuardCount = 0;
        m_JustGuard = false;

        m_Owner.PlayAnim(appCharaAnim.DEFENCE, 1.0f);

        appSoundManager.instance.PlaySE("guard");

        //円形ガードエフェクト
        if (!m_Owner.HasEffect(appObject.Effect.GUARD))
        {
            // The circular guard effect is created only when the owner has none, so repeated guard
            // starts do not stack copies of it.
            m_Owner.CreateEffect_Guard("eff_guard", null, m_Owner.GetDispDirc());
        }

        //ガード強化エフェクト
        if (m_Owner.HasGuardBuff())
        {
            m_Owner.CreateEffect_Chance("Eff_action_chance", null, m_Owner.GetDispDirc());
        }

        m_Owner.ResetOperationTime();
    }

    /// <summary>
    /// 終了通知
    /// </summary>
    public override void OnEnd()
    {
        base.OnEnd();

        // The knockback is dropped and both the guard and just-guard effects are removed, so
        // nothing from this guard carries into the next action.
        m_Nockback = null;

        //円形ガードエフェクト 破棄
        m_Owner.RemovetEffect(appObject.Effect.GUARD);
        m_Owner.RemovetEffect(appObject.Effect.JUSTGUARD);
    }
}

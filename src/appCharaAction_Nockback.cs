/// <summary>
/// キャラクターアクション：ノックバック
/// </summary>
public class appCharaAction_Nockback : appCharaAction
{
    /// <summary>
    /// ノックバック実行
    /// </summary>
    public class Execute
    {
        /// <summary>
        /// モード
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// NONE makes IsExec return false. End sets it so the guard action can tell that its
            /// knockback has finished.
            /// </summary>
            NONE = -1,  // なし
            SMALL,
            MIDDLE,
            LARGE,
            SSMALL,
        }

        //SSMALLの時だけ外部から調整可能な値を使用
        public static float s_SSMALLForSpd = 10.0f;
        public static float s_SSMALLBrkRate = 0.6f;
        /// <summary>
        /// 制御対象となるオブジェクト
        /// </summary>
        private appChara m_Owner;
        /// <summary>
        /// モード
        /// </summary>
        private Mode m_Mode;

        public Execute()
        {

        }

        /// <summary>
        /// 制御対象となるオブジェクトを設定
        ///　@[@ARG] owner 制御対象となるオブジェクト
        /// </summary>
        public void SetOwner(appChara owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// モード設定
        ///　@[@ARG] mode モード
        /// </summary>
        public void SetMode(Mode mode)
        {
            m_Mode = mode;
        }

        /// <summary>
        /// モード取得
        ///　@[$ret] 設定されているモード
        /// </summary>
        public Mode GetMode()
        {
            return m_Mode;
        }

        /// <summary>
        /// 方向設定
        ///　@[@ARG] dirc 移動方向
        /// </summary>
        public void SetDirc(UnityEngine.Vector3 dirc)
        {
            // The direction is overwritten by Begin, so setting it only matters for calls made
            // after Begin.
            m_Dirc = dirc;
        }

        /// <summary>
        /// 方向取得
        ///　@[$ret] 移動方向
        /// </summary>
        public UnityEngine.Vector3 GetDirc()
        {
            return m_Dirc;
        }

        /// <summary>
        /// 移動方向
        /// </summary>
        private UnityEngine.Vector3 m_Dirc = UnityEngine.Vector3.zero;
        /// <summary>
        /// 速度
        /// </summary>
        private float m_ForwardSpeed = 10.0f;
        /// <summary>
        /// 移動量減衰
        /// </summary>
        private float m_Break = 0.95f;

        /// <summary>
        /// 開始通知
        /// </summary>
        public void Begin()
        {
            // Begin reads the owner's damage message, so SetOwner must be called before it.
            appObject.DamageMessageRegister _register = m_Owner.GetDamageMessageRegister();

            if (_register.sender != null)
            {
                // The push goes away from the damage sender. A sender on the left pushes the owner
                // right, and any other position pushes left.
                m_Dirc = (_register.sender.GetPos().x < m_Owner.GetPos().x) ? UnityEngine.Vector3.right : UnityEngine.Vector3.left;
            }
            else
            {
                // With no sender, the push goes opposite to the owner's facing.
                m_Dirc = m_Owner.GetDispDirc() * -1.0f;
            }


            // Each mode sets a start speed and a brake per frame. SMALL gives 20 and 6, MIDDLE 40
            // and 8, LARGE 60 and 6, and SSMALL uses the defaults 10 and 6. Any other mode, such
            // as NONE, keeps the values already stored.
            if (m_Mode == Mode.SMALL)
            {
                m_ForwardSpeed = 20.0f;
                m_Break = m_ForwardSpeed * 0.3f;
            }
            else if (m_Mode == Mode.MIDDLE)
            {
                m_ForwardSpeed = 40.0f;
                m_Break = m_ForwardSpeed * 0.2f;
            }
            else if (m_Mode == Mode.LARGE)
            {
                m_ForwardSpeed = 60.0f;
                m_Break = m_ForwardSpeed * 0.1f;
            }
            else if (m_Mode == Mode.SSMALL)
            {
                m_ForwardSpeed = s_SSMALLForSpd;
                m_Break = m_ForwardSpeed * s_SSMALLBrkRate;
            }
        }

        /// <summary>
        /// 終了通知
        /// </summary>
        public void End()
        {
            // The mode goes back to NONE and the speed to zero, so IsExec returns false
            // afterwards.
            m_Mode = Mode.NONE;
            m_ForwardSpeed = 0.0f;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public bool Update()
        {
            // During hit stop, only the direction is kept. The speed neither applies nor decays,
            // and the knockback stays active.
            if (m_Owner.IsHitStop())
            {
                m_Owner.SetMoveDirc(m_Dirc);
                return true;
            }
            m_Owner.SetFowardSpeed(m_ForwardSpeed);
            m_Owner.SetMoveDirc(m_Dirc);
            // The speed is applied before it decays. For SMALL, if FrameRate × DeltaTime ×
            // timerRate is 1, the applied speeds are 20, 14, 8 and 2. The next value, -4, is below
            // 0.1, so End runs and false is returned after four updates.
            m_ForwardSpeed -= m_Break * sysTimerManager.FrameRate * sysTimerManager.DeltaTime * m_Owner.timerRate;
            if (m_ForwardSpeed < 0.1f)
            {
                End();
                return false;
            }
            return true;
        }


        /// <summary>
        /// ノックバック中か
        /// </summary>
        public bool IsExec()
        {
            return m_Mode == Mode.NONE ? false : true;
        }
    }

    /// <summary>
    /// 行動ノックバック
    /// </summary>
    protected appCharaAction_Nockback.Execute m_Nockback = new appCharaAction_Nockback.Execute();

    /// <summary>
    /// コンストラクタ
    ///　@[@ARG] owner 制御対象となるオブジェクト
    /// </summary>
    public appCharaAction_Nockback(appChara owner) : base("nockback", appCharaAction.Type.NOCKBACK, owner)
    {
        // Priority is set to 1 and SetSame is enabled. The single Execute is bound to the owner
        // here and reused by every knockback.
        m_Priority = 1;

        m_Nockback.SetOwner(owner);

        SetSame(true);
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

        // When the knockback decays, the owner is sent back to NUT. The return follows either way.
        if (!m_Nockback.Update())
        {
            // 通常状態へ遷移
            m_Owner.RequestAction(appCharaAction.Type.NUT);
            return;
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

        // FALL is refused, so a knockback in the air is not cut short by a fall.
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

        // ガード中ならノックバック属性だけガード行動に落とす
        if (actionType == appCharaAction.Type.GUARD)
        {
            // A knockback aimed at a guarding owner does not replace the guard. It is passed to
            // the guard's own knockback, with the mode taken from the work string as an integer,
            // and this transition is refused.
            appCharaAction_Guard _guard = m_Owner.GetAction() as appCharaAction_Guard;
            if (_guard != null) _guard.Nockback((Execute.Mode)GetWorkStringToInt());
            return false;
        }

        if (actionType == appCharaAction.Type.ANGER
            || actionType == appCharaAction.Type.BLOW
            || actionType == appCharaAction.Type.DEAD
            || actionType == appCharaAction.Type.START)
        {
            return false;
        }

        // Owners without a DAMAGE animation never enter knockback.
        if (!m_Owner.HasAnim(appCharaAnim.DAMAGE)) return false;

        return true;
    }

    /// <summary>
    /// 開始通知
    /// </summary>
    public override void OnBegin()
    {
        base.OnBegin();

        m_Owner.PlayAnim(appCharaAnim.DAMAGE, 1.0f);
        // The mode comes from the work string cast to the enum. For example, 1 gives MIDDLE and 3
        // gives SSMALL.
        m_Nockback.SetMode((Execute.Mode)GetWorkStringToInt());
        m_Nockback.Begin();
        m_Owner.ClearAttackInfo();
        m_Owner.SetOperationType(appObject.OperationType.ATTACK_1);
        m_Owner.ResetOperationTime();
    }

    /// <summary>
    /// 終了通知
    /// </summary>
    public override void OnEnd()
    {
        base.OnEnd();
        // Ending the action also clears the knockback's mode and speed.
        m_Nockback.End();
    }

    /// <summary>
    /// 同期設定
    /// </summary>
    public override void SendAction()
    {
        int[] _int = new int[3];
        // The hit stop is sent as hundredths, truncated; 0.125 becomes 12. The mode is sent as its
        // integer value. The direction is sent as 1 when it points to positive x and as 0
        // otherwise.
        _int[0] = (int)(m_Owner.GetHitStop() * 100.0f);
        _int[1] = (int)m_Nockback.GetMode();
        _int[2] = m_Nockback.GetDirc().x > 0 ? 1 : 0;
        appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType, m_Owner.GetBaseObjectLayerPos(), m_Owner.GetDispDirc().x > 0 ? true : false, _int);
    }
}

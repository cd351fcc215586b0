/// <summary>
/// キャラクターアクション：落下
/// </summary>
public class appCharaAction_Fall : appCharaAction
{
    /// <summary>
    /// 移動処理フェイズ
    /// </summary>
    private enum Phase
    {
        FALLING,   // 落下中
        LANDING,   // 着地時の挙動
        END,       // 終了
    }

    /// <summary>
    /// 移動処理フェイズ
    /// </summary>
    private Phase m_Phase;

    /// <summary>
    /// コンストラクタ
    ///　@[@ARG] owner 制御対象となるオブジェクト
    /// </summary>
    public appCharaAction_Fall(appChara owner) : base("fall", appCharaAction.Type.FALL, owner)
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
    /// 操作処理の更新
    /// </summary>
    public override bool UpdateOperation()
    {
        // Jump input is only read when the owner allows operation updates. The method returns true
        // only when the JUMP request is accepted; otherwise the fall keeps running.
        if (!m_Owner.IsOperationUpdate()) return false;

        appCharaPlayer _player = m_Owner as appCharaPlayer;
        if (_player != null)
        {
            // A jump starts only if the player's own jump permission holds and the current
            // operation is JUMP. Characters that are not appCharaPlayer never leave the fall from
            // here.
            bool _enableJump = _player != null ? _player.IsEnableJump() : false;
            if (_enableJump && m_Owner.element.GetOperationType() == appObject.OperationType.JUMP && _player != null)
            {
                if (m_Owner.RequestAction(appCharaAction.Type.JUMP)) return true;
            }
        }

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
            // 落下処理
            case Phase.FALLING:
                //前方ジャンプ慣性の設定
                if (m_Owner.IsForwardJump())
                {
                    // Forward inertia is applied again on every falling frame. This keeps the
                    // horizontal speed that Jump's OnBegin stored with SetForwardJumpPow, moving
                    // along the facing direction.
                    m_Owner.SetMoveDirc(m_Owner.GetDispDirc());
                    m_Owner.SetFowardSpeed(m_Owner.GetForwardJumpPow());
                }

                // 接地判定
                if (m_Owner.IsFloorHitResult())
                {
                    //ポーズ中は着地音を鳴らさない
                    if (!m_Owner.IsActionPause() && m_Owner.IsDefaultLayer())
                    {
                        // The landing sound plays only when the action is not paused and the owner
                        // is on the default layer. The effect and animation below play either way.
                        appSoundManager.instance.PlaySE("charaLanding");
                    }

                    // 接地エフェクトの生成
                    m_Owner.CreateEffect("Eff_jump_land", m_Owner.GetPosDrawOffset());
                    // JUMP_READY is reused as the landing pose. The LANDING phase below waits for
                    // it to finish, or to be replaced, before returning to NUT.
                    m_Owner.PlayAnim(appCharaAnim.JUMP_READY);
                    m_Phase = Phase.LANDING;
                }
                // ジャンプ攻撃から落下になった場合
                else if (GetPrevType() == (int)appCharaAction.Type.JUMP_ATTACK)
                {
                    //上昇速度がまだ残ってる間はジャンプ遷移に戻す
                    //上昇速度がゼロ以下ならスルー。空中高止まり防止
                    float _upperSpeed = m_Owner.GetUpperSpeed();
                    // A fall that follows a jump attack can still chain a combo while the upward
                    // speed is above -8. For example, -3 passes and -10 does not. The early return
                    // skips the break when CheckJumpCombo has started the next action.
                    if (_upperSpeed > -8f && CheckJumpCombo(false, m_Owner.IsOperationUpdate()))
                    {
                        return;
                    }
                }
                break;
            // 接地時処理
            case Phase.LANDING:
                // アニメーション終了判定
                if (m_Owner.GetAnim() != appCharaAnim.JUMP_READY
                    || m_Owner.IsAnimEnd())
                {
                    // END is set before NUT is requested so later Update calls do nothing more,
                    // even if the request was refused.
                    m_Phase = Phase.END;
                    m_Owner.PlayAnim(appCharaAnim.NUT, 1.0f, true);
                    // 通常状態へ遷移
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

        // 着地中ならジャンプ移行処理はしない
        if (actionType == appCharaAction.Type.JUMP)
        {
            // Jumping is refused while landing. Otherwise the ground contact that started LANDING
            // could be turned straight into a new jump before the landing animation ends.
            if (m_Phase == Phase.LANDING) return false;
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

        // A fall cannot replace any of these actions. A character in one of them stays in it
        // rather than being switched to falling.
        if (actionType == appCharaAction.Type.ANGER
            || actionType == appCharaAction.Type.BACKSTEP
            || actionType == appCharaAction.Type.BLOW
            || actionType == appCharaAction.Type.NOCKBACK
            || actionType == appCharaAction.Type.DEAD
            || actionType == appCharaAction.Type.START
            || actionType == appCharaAction.Type.CONDITION_DAMAGE)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 更新処理：ポーズ処置を無視して処理するかどうか
    ///  @[$ret] ポーズを無視するかどうか
    /// </summary>
    public override bool IsUpdatePause()
    {
        // Returning false means, by the summary's meaning, that this action does not ignore the
        // pause state.
        return false;
    }

    /// <summary>
    /// 開始通知
    /// </summary>
    public override void OnBegin()
    {
        base.OnBegin();

        // 現在接地していない場合は落下状態から始める
        if (!m_Owner.IsFloorHitResult())
        {
            // The starting phase depends on ground contact. A character that is already grounded
            // skips FALLING and goes straight to LANDING with the JUMP_READY animation.
            m_Owner.PlayAnim(appCharaAnim.JUMP_DOWN, 1.0f);
            m_Phase = Phase.FALLING;
        }
        else
        {
            m_Owner.PlayAnim(appCharaAnim.JUMP_READY, 1.0f);
            m_Phase = Phase.LANDING;
        }
        // Gravity is switched back on because the jump attack actions set SetIgnoreGrv(true) while
        // hanging in the air.
        m_Owner.SetIgnoreGrv(false);
        // The operation is set back to ATTACK_1 and its timer is reset, so an input read before
        // the fall began is not acted on during it.
        m_Owner.SetOperationType(appObject.OperationType.ATTACK_1);
        m_Owner.ResetOperationTime();
    }

    /// <summary>
    /// 終了通知
    /// </summary>
    public override void OnEnd()
    {
        base.OnEnd();
    }

    /// <summary>
    /// 同期設定
    /// </summary>
    public override void SendAction()
    {
        // Sends the action type, layer position and facing to the other receivers. The facing is
        // true when the display direction points to positive x.
        appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType, m_Owner.GetBaseObjectLayerPos(), m_Owner.GetDispDirc().x > 0 ? true : false);
    }
}

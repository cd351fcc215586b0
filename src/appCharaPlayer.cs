/*
 * Runs a player-side party character in battle. Each update, touch-downs let an allied character
 * shake off FREEZE; each late update, movement is sent to other receivers at a limited rate and a
 * parameter scan runs every few seconds. Attack output is scaled while a GUARD_ACTION condition is
 * present, and incoming damage is cut while the GUARD action runs, with just-guards feeding the
 * team's guard buff. UpdateAi calls AutoAi only when IsAutoBattle holds. AutoAi turns the team
 * operation and nearby enemies into one operation type set on the element, and global auto mode
 * always yields ADVANCE.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Objects/Chara/appCharaPlayer")]
public class appCharaPlayer : appChara
{
    #region TypeDefinition

    /// <summary>
    /// Stored per character by SetAutoBattle, but GetAutoBattle and IsAutoBattle ignore it while
    /// the global auto mode is on, so the stored value only matters when that mode is off.
    /// </summary>
    public enum AutoMode
    {
        MANUAL = 0,//手動操作
        ADVANCE,//左に進む
        AI,//通常AI
    }

    #endregion

    /// <summary>
    /// -1 is the "not moving to the next area" sentinel that IsMoveNextArea tests against.
    /// </summary>
    private int m_MoveNextArea = -1;
    private appCharaPlayer.AutoMode m_AutoBattle;
    /// <summary>
    /// Position at the last ObjectMove broadcast; LateUpdateImpl measures movement against this,
    /// not against the previous frame, so slow drift adds up until it passes 0.1.
    /// </summary>
    private Vector3 m_PosPrev = Vector3.zero;
    /// <summary>
    /// realtimeSinceStartup of the last broadcast, or of the last late update with no meaningful
    /// movement; it rate-limits small moves.
    /// </summary>
    private float m_SendTime = 0;
    /// <summary>
    /// Next realtime at which CheatScan runs; starting at 0 makes the first scan happen on the
    /// first late update.
    /// </summary>
    private float m_CheatScanTime = 0;

    public override string ToString()
    {
        return "player_" + GetId();
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Release()
    {
        base.Release();
    }

    protected override void Update()
    {
        if (isInitialized == false ||
            isPaused == true)
        {
            return;
        }

        base.Update();

        // A null list means no FREEZE condition. Only allied characters react, and only on a
        // touch-down, so freeze here is broken by tapping, not by elapsed time.
        List<appCondition.Param> param_list = m_Condition.GetParamList(appCondition.Type.FREEZE);
        if (element.isAlly == true &&
            param_list != null &&
            sysInputManager.IsTouchDown() == true)
        {
            // A fixed step per tap: an entry with time 3 is removed on the third tap, and the
            // first two taps only shake the character.
            float progress = 1;
            int count = param_list.Count;
            // Expired entries are collected first and removed after the loop, so the list being
            // iterated is not changed mid-loop.
            List<appCondition.Param> remove_list = new List<appCondition.Param>();
            for (int param_index = 0; param_index < count; ++param_index)
            {
                param_list[param_index].time -= progress;
                if (param_list[param_index].time <= 0)
                {
                    remove_list.Add(param_list[param_index]);
                }
                else
                {
                    // Restarts a short random horizontal shake as feedback for a tap that did not
                    // yet clear the freeze.
                    shaker.Reset();
                    shaker.ShakeX(sysShaker.Type.RANDOM, UnityEngine.Random.Range(-65535, 65535), 0.1f, new Vector3(0.1f, 0, 0), 0);
                }
            }

            count = remove_list.Count;
            for (int remove_index = 0; remove_index < count; ++remove_index)
            {
                m_Condition.Remove(remove_list[remove_index]);
            }
        }
    }

    protected override void LateUpdateForceDead()
    {
        Vector3 pos = m_ElementBase.GetPos();
        if (pos.y < -100.0f)
        {
            pos.y = -100.0f;
        }
    }

    protected override void LateUpdateImpl()
    {
        // Only live characters not controlled as COM broadcast movement; the cheat scan below runs
        // for every character regardless.
        if (IsAlive() != false &&
            IsCom() == false)
        {
            Vector3 vec = (m_PosPrev - m_Element.GetPos());
            float dist = vec.magnitude;
            if (dist > 0.1f)
            {
                // Moves over 1 unit are sent at once; smaller ones wait 0.25 s since the last
                // send. E.g. drifting 0.5 units sends at most four times a second, while a 2-unit
                // warp goes out on the same frame.
                float wait = (dist > 1) ? (0) : (0.25f);
                if (Time.realtimeSinceStartup >= m_SendTime + wait ||
                    wait == 0)
                {
                    m_SendTime = Time.realtimeSinceStartup;

                    m_PosPrev = m_Element.GetPos();
                    appBattleEvent.instance.ObjectMove(appBattleEvent.ReceiverGroup.OTHERS, m_ElementBase, GetBaseObjectLayerPos());
                }
            }
            else
            {
                // While standing still the send time keeps moving forward, so the first small move
                // after a stop waits the full 0.25 s.
                m_SendTime = Time.realtimeSinceStartup;
            }
        }

        if (Time.realtimeSinceStartup >= m_CheatScanTime)
        {
            // The next scan is scheduled a random 3 to 5 seconds ahead.
            m_CheatScanTime = Time.realtimeSinceStartup + UnityEngine.Random.Range(3.0f, 5.0f);
            m_Element.param.CheatScan();
        }
    }
    /// <summary>
    /// Maps the character's depth index in its team (0 to 3) to the PLAYER_1 to PLAYER_4 render
    /// depths; any other index, or no team, leaves m_DrawDepth unchanged.
    /// </summary>
    public override void SetupDrawDepth()
    {
        appTeamPlayer player = GetPlayer();
        if (player != null)
        {
            int pos_index = player.GetDepthIndex(m_Element);
            if (pos_index == 0)
            {
                m_DrawDepth = appCommonParam.GetDepth(appCommonParam.RenderDepth.PLAYER_1);
            }
            else if (pos_index == 1)
            {
                m_DrawDepth = appCommonParam.GetDepth(appCommonParam.RenderDepth.PLAYER_2);
            }
            else if (pos_index == 2)
            {
                m_DrawDepth = appCommonParam.GetDepth(appCommonParam.RenderDepth.PLAYER_3);
            }
            else if (pos_index == 3)
            {
                m_DrawDepth = appCommonParam.GetDepth(appCommonParam.RenderDepth.PLAYER_4);
            }
        }
    }

    /// <summary>
    /// While GUARD_ACTION is present, multiplies the base attack by the guard level's power (value
    /// 1 to 3; any other value keeps 1.0) plus one percent per point of LUCK_GUARDBUFF. E.g. if the
    /// level power were 1.2 and the buff 10, the factor would be 1.3.
    /// </summary>
    public override float GetAtk()
    {
        float result = base.GetAtk();

        if (m_Condition.GetParam(appCondition.Type.GUARD_ACTION) != null)
        {
            float guard_pow = 1.0f;

            if (m_Condition.GetParam(appCondition.Type.GUARD_ACTION).value == 1)
            {
                guard_pow = (float)appCommonParam.GUARD_LV1_POW;
            }
            else if (m_Condition.GetParam(appCondition.Type.GUARD_ACTION).value == 2)
            {
                guard_pow = (float)appCommonParam.GUARD_LV2_POW;
            }
            else if (m_Condition.GetParam(appCondition.Type.GUARD_ACTION).value == 3)
            {
                guard_pow = (float)appCommonParam.GUARD_LV3_POW;
            }

            appAbility.ParamList luck_guardbuff = m_Ability.GetParam(appAbility.Type.LUCK_GUARDBUFF);
            if (luck_guardbuff != null)
            {
                // The buff is added to the factor rather than multiplied, so it raises every guard
                // level by the same amount.
                guard_pow += luck_guardbuff.value * 0.01f;
            }

            result *= guard_pow;
        }

        return result;
    }

    /// <summary>
    /// Same guard scaling as GetAtk, applied to the gimmick attack value.
    /// </summary>
    public override float GetAtkGimmick()
    {
        float result = base.GetAtkGimmick();

        if (m_Condition.GetParam(appCondition.Type.GUARD_ACTION) != null)
        {
            float guard_pow = 1.0f;

            if (m_Condition.GetParam(appCondition.Type.GUARD_ACTION).value == 1)
            {
                guard_pow = (float)appCommonParam.GUARD_LV1_POW;
            }
            else if (m_Condition.GetParam(appCondition.Type.GUARD_ACTION).value == 2)
            {
                guard_pow = (float)appCommonParam.GUARD_LV2_POW;
            }
            else if (m_Condition.GetParam(appCondition.Type.GUARD_ACTION).value == 3)
            {
                guard_pow = (float)appCommonParam.GUARD_LV3_POW;
            }

            appAbility.ParamList luck_guardbuff = m_Ability.GetParam(appAbility.Type.LUCK_GUARDBUFF);
            if (luck_guardbuff != null)
            {
                guard_pow += luck_guardbuff.value * 0.01f;
            }

            result *= guard_pow;
        }

        return result;
    }


    // 攻撃当たり判定を作成.
    protected override void SetupAttackHit()
    {
        sysHitObjectAABB hit = new sysHitObjectAABB();
        if (hit != null)
        {
            // Width is the body diameter and height the body height; the x offset is radius plus
            // half the width. E.g. radius 0.5 gives width 1 and x offset 1.0, with y offset at
            // half the height.
            float width = GetBodyRadius() * 2.0f;
            float height = GetBodyHeight();

            Vector3 offset = new Vector3(GetBodyRadius() + (width * 0.5f), height * 0.5f, 0);
            Vector3 size = new Vector3(width, height, 0);

            hit.Initialize(GetObjectLayer().hitController, "dash_attack", m_ElementBase);
            hit.SetOffset(offset);
            hit.SetSize(size);
            hit.SetColor(Color.red);

            // Kept in m_HitBox and also in m_AttackHit, whose results AutoAi reads to decide
            // whether an enemy is in the line of attack.
            m_HitBox.AddDynaHit(hit);
            m_AttackHit.Add(hit);
        }
    }

    /// <summary>
    /// Adds the player-only actions on top of the base set; nothing is added when m_Action is null.
    /// </summary>
    protected override void SetupAction()
    {
        base.SetupAction();

        if (m_Action != null)
        {
            m_Action.Add(new appCharaAction_RunReset(this));

            m_Action.Add(new appCharaAction_Dash(this));
            m_Action.Add(new appCharaAction_JumpComboAttack(this));
            m_Action.Add(new appCharaAction_BackStep(this));
            m_Action.Add(new appCharaAction_ChargeAttack(this));
            m_Action.Add(new appCharaAction_Counter(this));
            m_Action.Add(new appCharaAction_Anger(this));
            m_Action.Add(new appCharaAction_Guard(this));
            m_Action.Add(new appCharaAction_Start(this));
            m_Action.Add(new appCharaAction_Jump(this));
            m_Action.Add(new appCharaAction_JumpAttack(this));

            m_Action.Add(new appCharaAction_PosReset(this));
        }
    }

    /// <summary>
    /// Every player damage record gets its UI created before the record is returned to the caller.
    /// </summary>
    protected override appObject.DamageRecord CreateDamageRecord(appObject.DamageType type, appProjectile proj, float time)
    {
        appObject.DamageRecord record = base.CreateDamageRecord(type, proj, time);

        // UIを生成.
        CreateUiDamageRecord(record);

        return record;
    }

    #region PlayerAction

    public void SetAutoBattle(appCharaPlayer.AutoMode mode)
    {
        m_AutoBattle = mode;
    }

    /// <summary>
    /// Global auto mode reports ADVANCE no matter what was stored with SetAutoBattle.
    /// </summary>
    public appCharaPlayer.AutoMode GetAutoBattle()
    {
        if (appCommon.instance.IsAutoMode() == true)
        {
            return appCharaPlayer.AutoMode.ADVANCE;
        }

        return m_AutoBattle;
    }

    /// <summary>
    /// False when the character has no team member entry.
    /// </summary>
    public bool IsLeader()
    {
        appTeamPlayer.Member member = GetMember();
        if (member != null)
        {
            return member.IsLeader();
        }
        return false;
    }

    /// <summary>
    /// Reads the owning team's COM flag; LateUpdateImpl uses it to skip movement broadcasts.
    /// </summary>
    public bool IsCom()
    {
        return GetPlayer().isCom;
    }

    /// <summary>
    /// True when global auto mode is on or the stored mode is ADVANCE or AI.
    /// </summary>
    public bool IsAutoBattle()
    {
        if (appCommon.instance.IsAutoMode() == true)
        {
            return true;
        }

        return m_AutoBattle != appCharaPlayer.AutoMode.MANUAL;
    }

    public bool IsMoveNextArea()
    {
        return m_MoveNextArea != -1;
    }

    /// <summary>
    /// Only LONG range characters get extra gating. Behind the front, they need the group top
    /// object stopped and to stand over 0.1 ahead of their group slot. At the front, they need a
    /// near hit result. Every case also needs no running gambit coroutine and a target in the
    /// facing direction.
    /// </summary>
    public override bool IsAutoAttack()
    {
        appTeamPlayer player = GetPlayer();
        if (player != null)
        {
            int pos_index = player.GetGroupPosIndex(m_Element);

            bool hit_check = true;

            // 遠隔キャラが先頭に来るまでは、自動発動しない。
            if (GetRangeType() == appCommonParam.RangeType.LONG)
            {
                hit_check = false;

                if (pos_index > 0)
                {
                    appObject searchObject = player.GetGroupTopObject(); // スムーズに移動出来るかの判定
                    if ((searchObject.GetForwardSpeed() < 0.01f) && (searchObject.GetForwardSpeedReq() < 0.01f))
                    {// 先頭の対象が移動中でない場合 自動攻撃可能
                        float window = -0.1f; // 微妙にオブジェクトが重なっても強制攻撃をできるようにする。
                        float group_pos_x = player.GetGroupPosX(m_Element);
                        // dist below -0.1 means this character is over 0.1 ahead of its slot x;
                        // e.g. slot 4.0 with the character at 4.2 gives -0.2, which allows the
                        // attack.
                        float dist = group_pos_x - GetPos().x;
                        if (dist < window)
                        {
                            hit_check = true;
                        }
                    }
                }
                else
                {
                    // 一番前なら、近くにオブジェクトがいる場合は、条件を満たす
                    sysHitController.Result attack_hit = attackHit.GetResultNear(GetPos());
                    if (attack_hit != null)
                    {
                        Vector3 obj_pos = appObjectUtil.GetObject(attack_hit).GetPos();
                        float dist = Vector2.Distance(GetPos(), obj_pos);
                        // Either the target is within a fifth of the attack rect's width, or it is
                        // level with or behind this character on x.
                        if (dist <= attackHit.GetRect().width * 0.2f ||
                            obj_pos.x <= GetPos().x)
                        {
                            hit_check = true;
                        }
                    }
                }
            }

            // IsAttackTargetで自分の進行方向に敵がいるかチェックしています。
            if (hit_check == true &&
                isGambitCoroutine == false &&
                IsAttackTarget(IsDispDircRight()) == true)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Callback

    /// <summary>
    /// Only non-CONDITION damage taken during the GUARD action is scaled. The factor is the game
    /// guard rate, times the just-guard cut when a guard buff is held, times the guard ability
    /// factor.
    /// </summary>
    protected override float OnDamageValue(appObject.DamageMessage msg)
    {
        float result = base.OnDamageValue(msg);

        if (msg.type != DamageType.CONDITION)
        {
            float scale = 1.0f;

            if (IsAction(appCharaAction.Type.GUARD) == true)
            {
                scale = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, appCommonParam.GUARD_DAMAGE_RATE);

                appTeamPlayer player = GetPlayer();
                if (player != null)
                {
                    bool just_guard = false;

                    appCharaAction_Guard guard = GetAction(appCharaAction.Type.GUARD) as appCharaAction_Guard;
                    if (guard != null &&
                        guard.CheckJustGuard() == true)
                    {
                        just_guard = true;

                        // ジャストガードを成功したならフレームをリセット
                        guard.AddJustGuard();
                    }

                    if (HasGuardBuff() == true)
                    {
                        if (just_guard == true)
                        {
                            // A just guard raises the team buff, and the returned level picks the
                            // cut; any level other than 2 or 3 uses the level 1 cut.
                            int guard_lv = player.RequestJustGuardBuff();

                            float dmgCut = 1.0f;
                            if (guard_lv == 3)
                            {
                                dmgCut -= (float)appCommonParam.GUARD_LV3_DMGCUT;
                            }
                            else if (guard_lv == 2)
                            {
                                dmgCut -= (float)appCommonParam.GUARD_LV2_DMGCUT;
                            }
                            else
                            {
                                dmgCut -= (float)appCommonParam.GUARD_LV1_DMGCUT;
                            }

                            // Keeps the multiplier from going negative: a cut of 1.2 would give 1
                            // - 1.2 = -0.2, which becomes 0, so the hit deals no damage.
                            if (dmgCut < 0.0f)
                            {
                                dmgCut = 0.0f;
                            }
                            scale *= dmgCut;
                        }
                        else
                        {
                            // A plain guard with the buff still requests the team guard buff, but
                            // gets no extra damage cut.
                            player.RequestGuardBuff();
                        }
                    }
                }

                // Applied on every guarded hit, even with no team or no guard buff.
                scale *= appAbility.CalcActionGuard(m_Ability, msg.current);   // ぼうぎょあっぷ補正(ガード)
            }

            result *= scale;
        }

        return result;
    }

    public override void OnDamageLifeDown(appObject.DamageMessageRegister msgReg, float damage)
    {
        // Runs before the battle-clear check, so FREEZE is updated even after the battle is
        // cleared; only the base life loss is skipped then.
        m_Condition.UpdateDamage(appCondition.Type.FREEZE, 1.0f);

        if (appCommon.instance.IsBattleClear() == true)
        {
            return;
        }

        base.OnDamageLifeDown(msgReg, damage);
    }

    protected override void OnDamageReactionPost(appObject.DamageMessageRegister msgReg)
    {
        base.OnDamageReactionPost(msgReg);

        if (GetActionType() == (int)appCharaAction.Type.ANGER)
        {
            // スキル演出中ならヒットストップを大きく
            float stop = GetHitStop();
            // Doubling hit stop during ANGER makes hits taken in the skill effect stand out.
            SetHitStop(stop * 2);
        }

        // Blinks this member's UI button, when it has one, on every damage reaction.
        appUIIngameCharaIcon ui_icon = m_Element.GetMember().GetButton();
        if (ui_icon != null)
        {
            ui_icon.RequestDamageBlink();
        }
    }

    protected override void StateSetup_End(sysStateMachine state)
    {
        base.StateSetup_End(state);

        // 生成されたら非表示にする
        SetDisp(false);
    }

    protected override void UpdateAi()
    {
        // 通常のAI（自動攻撃は別途条件あり）
        if (IsAutoBattle() == true)
        {
            AutoAi();
        }
    }

    /// <summary>
    /// Intentionally empty: taking damage does not change the player's automatic decisions.
    /// </summary>
    protected override void UpdateAi_OnDamage(appObject.DamageMessageRegister msgReg)
    {
    }

    #endregion

    #region Virtual Method

    /// <summary>
    /// Empty hooks for subclasses; UpdateAi here does not call ManualAi.
    /// </summary>
    protected virtual void ManualAi() {}
    protected virtual void ManualAi_OnDamage(appObject.DamageMessageRegister msgReg) {}

    /// <summary>
    /// Sets one operation type on m_Element per call. Most branches return right after setting it,
    /// so the first matching rule wins; with no team or no operation, it sets STOP.
    /// </summary>
    protected virtual void AutoAi()
    {
        appTeamPlayer player = GetPlayer();
        if (player == null ||
            player.operation == null)
        {
            // 操作オブジェクトが未登録では制御できませんので、停止.
            m_Element.SetOperationType(appObject.OperationType.STOP);
            return;
        }

        appTeamPlayer.Operation player_operation = player.operation;
        appObject.OperationType operation = player_operation.GetOperationType();
        // Gates the quick responses below to calls where IsOperationUpdate reports a new team
        // operation.
        bool trigger = player_operation.IsOperationUpdate();

        // 割り込みが来たら、素早く返せるアクションを発動
        // 移動速度が落ちなくなったのでチェックをなしに
        if (trigger == true)
        {
            // バックステップ
            if (operation == appObject.OperationType.BACKSTEP)
            {
                m_Element.SetOperationType(appObject.OperationType.BACKSTEP);
                return;
            }
            // ガード
            else if (operation == appObject.OperationType.GUARD)
            {
                m_Element.SetOperationType(appObject.OperationType.GUARD);
                return;
            }
            // はねる
            else if (operation == appObject.OperationType.JUMP)
            {
                m_Element.SetOperationType(appObject.OperationType.JUMP);
                return;
            }
        }

        // Backstep, guard and jump requests have already been passed through above. MANUAL has no
        // case here and sets nothing.
        switch (GetAutoBattle())
        {
            // かんたんな操作
            case AutoMode.ADVANCE:
                {
                    // Keeps walking right, passing a team ATTACK_1 through only during a dash
                    // attack or during a jump combo.
                    sysActionBase action = GetAction();
                    if (action != null)
                    {
                        // ダッシュ中なら攻撃
                        if (action.GetType() == (int)appCharaAction.Type.RUN &&
                            trigger == true)
                        {
                            // A RUN-typed action that is not an appCharaAction_Run casts to null
                            // and falls through to MOVE_RIGHT.
                            appCharaAction_Run run = action as appCharaAction_Run;
                            if (run != null &&
                                run.IsDashAttack() == true &&
                                operation == appObject.OperationType.ATTACK_1)
                            {
                                m_Element.SetOperationType(appObject.OperationType.ATTACK_1);
                                return;
                            }
                        }

                        // ジャンプ中のコンボ攻撃は終わらせる
                        if (action.GetType() == (int)appCharaAction.Type.JUMP_COMBO_ATTACK &&
                            trigger == true &&
                            operation == appObject.OperationType.ATTACK_1)
                        {
                            m_Element.SetOperationType(appObject.OperationType.ATTACK_1);
                            return;
                        }
                    }
                    m_Element.SetOperationType(appObject.OperationType.MOVE_RIGHT);
                }
                break;
            case AutoMode.AI:
                {
                    // 遠隔なら自分のキャラクターが当たっていて、かつ敵がいたら射線が通っていても攻撃.
                    appObject.OperationType operation_ai = player.operation.GetOperationType();

                    // STOP is the default result: the rules below overwrite it, and with no target
                    // found the character stands still.
                    m_Element.SetOperationType(appObject.OperationType.STOP);

                    Vector3 self_pos = GetPos();
                    float self_radius = GetBodyRadius();

                    // ダッシュ中なら攻撃
                    sysActionBase action = GetAction();
                    if (action != null &&
                        action.GetType() == (int)appCharaAction.Type.RUN &&
                        trigger == true)
                    {
                        appCharaAction_Run run = action as appCharaAction_Run;
                        if (run != null &&
                            run.IsDashAttack() == true &&
                            operation == appObject.OperationType.ATTACK_1)
                        {
                            m_Element.SetOperationType(appObject.OperationType.ATTACK_1);
                            return;
                        }
                    }

                    // First rule: any living hit in the attack box that reaches up to this
                    // character's feet and lies fully in front of it (beyond the body radius in
                    // the facing direction) triggers ATTACK_1.
                    if (m_AttackHit.GetResultNum() > 0)
                    {
                        // 射線判定に敵が引っかかっていれば、
                        // アタック
                        sysHitController.Result[] results = m_AttackHit.GetResults();

                        bool attack = false;
                        bool is_right = IsDispDircRight();
                        for (int result_index = 0; result_index < m_AttackHit.GetResultNum(); ++result_index)
                        {
                            if (results[result_index] != null)
                            {
                                sysHitObject result_hit = results[result_index].obj;
                                if (result_hit != null)
                                {
                                    appObject result_object = appObjectUtil.GetOwner(result_hit);
                                    if (result_object != null)
                                    {
                                        appObjectElement result_elem = result_object.elementBase;
                                        if (result_elem != null &&
                                            result_elem.isAlive == true)
                                        {
                                            // Skips targets whose top is below this character's
                                            // feet; e.g. a target at y 0 with height 1.5 is
                                            // ignored once this character stands above y 1.5.
                                            if (self_pos.y <= result_object.GetPos().y + result_object.GetBodyHeight())
                                            {
                                                if (is_right == true && self_pos.x + self_radius <= result_elem.GetPos().x)
                                                {
                                                    attack = true;
                                                }
                                                else if (is_right == false && self_pos.x - self_radius >= result_elem.GetPos().x)
                                                {
                                                    attack = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (attack == true)
                        {
                            // OnOperationUpdate is called before ATTACK_1 here, and before the
                            // close-range attack and the high jump below, but not before moves,
                            // backsteps or the mid-height jump.
                            OnOperationUpdate();
                            m_Element.SetOperationType(appObject.OperationType.ATTACK_1);
                            return;
                        }
                    }

                    // 攻撃の射線に入ってなくても、至近距離に敵がいたらアタック

                    // 対象となるキャラ取得.
                    appObject target_obj = appObjectUtil.GetObjectNear(
                            GetObjectLayer().GetObjectList(GetReverseSide()),
                            GetPos(),
                            (p) => ( p.IsAlive() == true && p.IsDamageHitEnable() == true && p.elementBase.IsOption(appObjectElement.OPTION_DAMAGEHIT_DISABLE) == false));

                    if (target_obj != null)
                    {
                        Vector3 target_pos = target_obj.GetPos();
                        float target_offset_x = target_pos.x - self_pos.x;

                        // 壁当たり判定
                        // 敵が高く浮いていなければ攻撃
                        // Idleチェックは入れない。

                        // 近すぎば、攻撃位置はとらないようにする
                        if (CheckHitWall(GetBodyRadius()) != null ||
                            Mathf.Abs(target_offset_x) < 1.0f)
                        {
                            Vector3 actual_ground_pos = GetGroundPos();

                            // 足場なかったら先に動く
                            if (target_obj.GetPos().y + target_obj.GetBodyHeight() < actual_ground_pos.y - 0.1f)
                            {
                                m_Element.SetOperationType(appObject.OperationType.MOVE_RIGHT);
                                return;
                            }
                            // 近かったら、遠ざかる
                            else if (target_offset_x < self_radius)
                            {
                                m_Element.SetOperationType(appObject.OperationType.BACKSTEP);
                            }
                            else if (target_obj.GetPos().y > actual_ground_pos.y + 4.0f)
                            {
                                int action_type = (int)GetActionType();
                                if (action_type == (int)appCharaAction.Type.JUMP ||
                                    action_type == (int)appCharaAction.Type.JUMP_COMBO_ATTACK ||
                                    action_type == (int)appCharaAction.Type.GUARD)
                                {
                                    if (GetUpperSpeed() > 0.1f)
                                    {
                                        return;
                                    }
                                }

                                OnOperationUpdate();
                                m_Element.SetOperationType(appObject.OperationType.JUMP);
                                // はねる
                                return;
                            }
                            else if (target_obj.GetPos().y > actual_ground_pos.y + 1.5f && IsFloorHitResult() == true)
                            {
                                m_Element.SetOperationType(appObject.OperationType.JUMP);
                                return;
                            }

                            // Also reached after the backstep branch above, which has no return;
                            // that case falls into the else and sets BACKSTEP again. An offset
                            // exactly equal to the radius backsteps too.
                            if (target_offset_x > self_radius)
                            {
                                OnOperationUpdate();
                                m_Element.SetOperationType(appObject.OperationType.ATTACK_1);
                            }
                            else
                            {
                                m_Element.SetOperationType(appObject.OperationType.BACKSTEP);
                            }
                        }
                        else
                        {
                            // Far branch: the offset is at least 1 here, so the character either
                            // approaches to the right or backsteps from a target behind it.
                            Vector3 actual_ground_pos = GetGroundPos();
                            if (target_obj.GetPos().y + target_obj.GetBodyHeight() < actual_ground_pos.y - 0.1f)
                            {
                                m_Element.SetOperationType(appObject.OperationType.MOVE_RIGHT);
                                return;
                            }

                            if (target_offset_x > 0)
                            {
                                m_Element.SetOperationType(appObject.OperationType.MOVE_RIGHT);
                            }
                            else if (target_offset_x < 0)
                            {
                                m_Element.SetOperationType(appObject.OperationType.BACKSTEP);
                            }
                        }
                    }
                }
                break;
        }
    }

    protected virtual void AutoAi_OnDamage(appObject.DamageMessageRegister msgReg) {}

    #endregion
}

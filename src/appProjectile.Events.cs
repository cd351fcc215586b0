/*
 * Runs a projectile's data-defined reactions: conditions set for the current action are tested,
 * and each one that holds runs a numbered process from the projectile's parameter data.
 * SetupEvents builds m_EventDelegate from the action's event table, adding only the handlers whose
 * slot is not -1. Events refreshes collision, advances the shared timer m_EventElapse, then runs
 * that chain followed by the generator checks. Every handler passes its process index to
 * EventProcess, which can kill the projectile, start generators, switch m_NowAction, reset the
 * timer, and play effects, sounds, camera shake or create objects. The chain reflects the action
 * that was current when SetupEvents last ran, so a later switch of m_NowAction is picked up only
 * once SetupEvents runs again.
 */
using UnityEngine;

public partial class appProjectile : sysMonoBehaviour
{
    #region EVENT

    /// <summary>
    /// Rebuilds the handler chain for the current action. A slot value of -1 means the condition is
    /// unused; any other value is the process index the handler later passes to EventProcess.
    /// Handlers run in the order they are added here: character conditions, then world, timer, and
    /// other conditions.
    /// </summary>
    protected virtual void SetupEvents()
    {
        // Clearing first drops handlers left from a previous action; without it a repeated call
        // would add the same handler again, and it would then run twice per call of Events.
        m_EventDelegate = null;

        // Reads the event table of the action at m_NowAction, which must be a valid index into
        // m_OrgParam.action.
        appProjectileParam.Data.ActionParamData.EventParam eventParam = m_OrgParam.action[m_NowAction].data.eventParam;

        #region EVENT CHARA
        // Character conditions test hit flags or the owner's current action type.
        appProjectileParam.Data.ActionParamData.EventParamChara eventCharaParam = eventParam.eventChara;
        if (eventCharaParam.onHit != -1) {
            m_EventDelegate += EventChara_Hit;
        }
        if (eventCharaParam.success != -1) {
            m_EventDelegate += EventChara_Success;
        }

        if (eventCharaParam.ownerDamage != -1) {
            m_EventDelegate += EventChara_OwnerDamage;
        }

        if (eventCharaParam.failure != -1) {
            m_EventDelegate += EventChara_Failure;
        }
        if (eventCharaParam.justGuard != -1) {
            m_EventDelegate += EventChara_JustGuard;
        }

        if (eventCharaParam.attacked != -1)
        {
            m_EventDelegate += EventChara_Attacked;
        }

        if (eventCharaParam.ownerDead != -1) {
            m_EventDelegate += EventChara_OwnerDead;
        }

        if (eventCharaParam.attackEnd != -1) {
            m_EventDelegate += EventChara_AttackEnd;
        }

        if (eventCharaParam.actNutral != -1) {
            m_EventDelegate += EventChara_ActNutral;
        }
        if (eventCharaParam.actRun != -1) {
            m_EventDelegate += EventChara_ActRun;
        }
        if (eventCharaParam.actDash != -1) {
            m_EventDelegate += EventChara_ActDash;
        }
        if (eventCharaParam.actRunReset != -1) {
            m_EventDelegate += EventChara_ActRunReset;
        }
        if (eventCharaParam.actBackStep != -1) {
            m_EventDelegate += EventChara_ActBackStep;
        }
        if (eventCharaParam.actAttack != -1) {
            m_EventDelegate += EventChara_ActAttack;
        }
        if (eventCharaParam.actChargeAttack != -1) {
            m_EventDelegate += EventChara_ActChargeAttack;
        }
        if (eventCharaParam.actCritical != -1) {
            m_EventDelegate += EventChara_ActCritical;
        }
        if (eventCharaParam.actCounter != -1) {
            m_EventDelegate += EventChara_ActCounter;
        }
        if (eventCharaParam.actDamage != -1) {
            m_EventDelegate += EventChara_ActDamage;
        }
        if (eventCharaParam.actNockBack != -1) {
            m_EventDelegate += EventChara_ActNockBack;
        }
        if (eventCharaParam.actBlow != -1) {
            m_EventDelegate += EventChara_ActBlow;
        }
        if (eventCharaParam.actConditionDamage != -1) {
            m_EventDelegate += EventChara_ActConditionDamage;
        }
        if (eventCharaParam.actDead != -1) {
            m_EventDelegate += EventChara_ActDead;
        }
        if (eventCharaParam.actAnger != -1) {
            m_EventDelegate += EventChara_ActAnger;
        }
        if (eventCharaParam.actDramaStart != -1) {
            m_EventDelegate += EventChara_ActDramaStart;
        }
        if (eventCharaParam.actGuard != -1) {
            m_EventDelegate += EventChara_ActGuard;
        }
        if (eventCharaParam.actJump != -1) {
            m_EventDelegate += EventChara_ActJump;
        }
        if (eventCharaParam.actFall != -1) {
            m_EventDelegate += EventChara_ActFall;
        }
        if (eventCharaParam.actUniqueAttack != -1) {
            m_EventDelegate += EventChara_ActUniqueAttack;
        }
        if (eventCharaParam.actJumpAttack != -1) {
            m_EventDelegate += EventChara_ActJumpAttack;
        }
        if (eventCharaParam.actRevive != -1) {
            m_EventDelegate += EventChara_ActRevive;
        }
        if (eventCharaParam.actWin != -1) {
            m_EventDelegate += EventChara_ActWin;
        }
        if (eventCharaParam.actAirSwap != -1) {
            m_EventDelegate += EventChara_ActAirSwap;
        }
        if (eventCharaParam.actAirLanding != -1) {
            m_EventDelegate += EventChara_ActAirLanding;
        }
        if (eventCharaParam.actJumpComboAttack != -1)
        {
            m_EventDelegate += EventChara_ActJumpComboAttack;
        }

        // Unlike the flag-based slots above, this process can run several times in one call, once
        // per object the owner's attack hit.
        if (eventCharaParam.attackTarget != -1)
        {
            m_EventDelegate += EventChara_AttackTarget;
        }

        #endregion EVENT CHARA

        #region WORLD
        // World conditions test contact with walls and floor.
        appProjectileParam.Data.ActionParamData.EventParamWorld eventWorldParam = eventParam.eventWorld;
        if (eventWorldParam.hitWall != -1) {
            m_EventDelegate += EventWorld_HitWall;
        }
        if (eventWorldParam.hitPlayerWall != -1) {
            m_EventDelegate += EventWorld_HitPlayerWall;
        }
        if (eventWorldParam.hitFloor != -1) {
            m_EventDelegate += EventWorld_HitFloor;
        }
        if (eventWorldParam.hitRoof != -1) {
            m_EventDelegate += EventWorld_HitRoof;
        }
        #endregion WORLD

        #region EVENT TIMER
        // There are eight fixed timer slots, so eventTimer.timer needs at least eight entries. The
        // process each entry names supplies its own threshold in its timer field.
        appProjectileParam.Data.ActionParamData.EventParamTimer eventTimerParam = eventParam.eventTimer;
        if (eventTimerParam.timer[0] != -1){
            m_EventDelegate += EventTimer_00;
        }
        if (eventTimerParam.timer[1] != -1){
            m_EventDelegate += EventTimer_01;
        }
        if (eventTimerParam.timer[2] != -1){
            m_EventDelegate += EventTimer_02;
        }
        if (eventTimerParam.timer[3] != -1){
            m_EventDelegate += EventTimer_03;
        }
        if (eventTimerParam.timer[4] != -1){
            m_EventDelegate += EventTimer_04;
        }
        if (eventTimerParam.timer[5] != -1){
            m_EventDelegate += EventTimer_05;
        }
        if (eventTimerParam.timer[6] != -1){
            m_EventDelegate += EventTimer_06;
        }
        if (eventTimerParam.timer[7] != -1){
            m_EventDelegate += EventTimer_07;
        }
        #endregion EVENT TIMER

        #region OTHER
        // These conditions cover distance travelled, screen range, animation and movement end,
        // outer requests, touch input and bounce flags.
        appProjectileParam.Data.ActionParamData.EventParamOther eventOtherParam = eventParam.eventOther;
        if (eventOtherParam.hp0 != -1) {
            m_EventDelegate += EventOther_HP0;
        }
        if (eventOtherParam.dist3D != -1) {
            m_EventDelegate += EventOther_Dist3D;
        }
        if (eventOtherParam.dist2D != -1) {
            m_EventDelegate += EventOther_Dist2D;
        }
        if (eventOtherParam.distHorizonal != -1) {
            m_EventDelegate += EventOther_DistHorizonal;
        }
        if (eventOtherParam.distVertical != -1) {
            m_EventDelegate += EventOther_DistVertical;
        }
        if (eventOtherParam.ownerRangeOut != -1) {
            m_EventDelegate += EventOther_OwnerRangeOut;
        }
        if (eventOtherParam.animationEnd != -1) {
            m_EventDelegate += EventOther_AnimationEnd;
        }
        if (eventOtherParam.moveEnd != -1)
        {
            m_EventDelegate += EventOther_MoveEnd;
        }
        if (eventOtherParam.requestOuter != -1) {
            m_EventDelegate += EventOther_RequestOuter;
        }
        if (eventOtherParam.touch != -1) {
            m_EventDelegate += EventOther_Touch;
        }
        if (eventOtherParam.bound != -1)
        {
            m_EventDelegate += EventOther_Bound;
        }
        #endregion OTHER
    }

    /// <summary>
    /// Per-call event step. Collision and hit-count updates run first, ahead of every condition
    /// handler, and the timer advances before any timer handler compares against it.
    /// </summary>
    protected virtual void Events()
    {
        UpdateCollision();
        UpdateHitCountElapse();

        // The timer advances by scaled time. With m_DeltaTime 0.016 and m_FinalTimeScale 0.5 it
        // grows by 0.008 per call, so a 1.0 timer threshold takes twice as many calls as at scale
        // 1.
        m_EventElapse += (m_DeltaTime * m_FinalTimeScale);

        // The table is fetched once. If a handler switches action partway through, later handlers
        // in this call still receive this table. The running delegate call also keeps its original
        // handler list even if m_EventDelegate is replaced meanwhile.
        appProjectileParam.Data.ActionParamData.EventParam eventParam = m_OrgParam.action[m_NowAction].data.eventParam;

        if (m_EventDelegate != null) {
            m_EventDelegate(eventParam);
        }
        // Generator end checks run after all other handlers, and only when the table exists and
        // its generator block passes the enable check.
        if (eventParam != null && eventParam.eventGenerator.IsEnable()) {
            EventGenerator(eventParam.eventGenerator);
        }
    }

    /// <summary>
    /// Runs the process at the given index. Its type-specific state change comes first, then
    /// optional resource-effect clearing, effects, up to three sounds, camera shake and object
    /// creation. The index must be valid for m_OrgParam.process; a null entry makes the whole call
    /// do nothing.
    /// </summary>
    protected virtual void EventProcess(int process)
    {
        appProjectileParam.Data.ProcessParam proc = m_OrgParam.process[process];
        if (proc == null) return;

        // 種類別処理
        switch (proc.type) {
            // Ends the current action, kills the projectile and zeroes the timer. The break then
            // leads to the effect, sound, shake and object steps below, which still run.
            case appProjectileParam.Data.ProcessParam.ProcessType.Dead:
                OnEndAction();
                ForceDead();
                ResetTimer();
                break;
            // Starts generator targetGenIdx and updates hit activation. When typeParam is not -1,
            // it is also the action to switch to.
            case appProjectileParam.Data.ProcessParam.ProcessType.GeneratorAction: {
                    bool eraseOther = false;
                    // Only the EraseOther create type asks StartGenerate to clear other
                    // generators; every other create type leaves them.
                    if (proc.genCreateType == appProjectileParam.Data.ProcessParam.GeneretorCreateType.EraseOther) {
                        eraseOther = true;
                    }
                    StartGenerate(proc.targetGenIdx, eraseOther, true);

                    _UpdateHitActivate(proc);
                    // This return leaves the whole method. With no follow-up action, the effect,
                    // sound, shake and object steps below are skipped and m_EventElapse is not
                    // reset.
                    if (proc.typeParam == -1) return;

                    // The order matters. The old action ends before m_NowAction changes, and
                    // OnStartAction reads the new action's isOverrideStartVel. Unlike
                    // ChangeAction, this path leaves the timer running.
                    OnEndAction();
                    m_NowAction = (int)proc.typeParam;
                    OnStartAction(m_OrgParam.action[m_NowAction].data.basicParam.isOverrideStartVel);
                    UpdateCollisionSize();

                    break;
                }
            // Switches to action typeParam, which must be a valid action index here because no -1
            // check is made. The timer then restarts, so the new action's timer slots count from
            // zero.
            case appProjectileParam.Data.ProcessParam.ProcessType.ChangeAction:
                _UpdateHitActivate(proc);

                OnEndAction();
                m_NowAction = (int)proc.typeParam;
                OnStartAction(m_OrgParam.action[m_NowAction].data.basicParam.isOverrideStartVel);
                UpdateCollisionSize();

                ResetTimer();

                break;
            // Nothing beyond a timer restart happens here.
            case appProjectileParam.Data.ProcessParam.ProcessType.AttackLoopDisabled:
                ResetTimer();
                break;
            case appProjectileParam.Data.ProcessParam.ProcessType.EventOnly_TimeReset:
                ResetTimer();
                break;
            // Leaving m_EventElapse running means a timer condition that has reached its threshold
            // stays true. Its process then runs again on each later call of Events until something
            // resets the timer.
            case appProjectileParam.Data.ProcessParam.ProcessType.EventOnly_TimeContinue:
                // なにもしない
                break;

            // Any other process type also restarts the timer.
            default:
                ResetTimer();
                break;
        }

        // Releases each held resource effect and nulls its slot, so a later clear does not release
        // the same object again.
        if (proc.isClearResourceEffect && m_ResourceEffect != null) {
            for (int idx = 0, count = m_ResourceEffect.Length; idx < count; idx++) {
                if (m_ResourceEffect[idx] != null) {
                    m_ResourceEffect[idx].Release(true);
                    m_ResourceEffect[idx] = null;
                }
            }
        }
        // エフェクト
        if (proc.effect != null) {
            // Only entries that pass their enable check are added.
            for (int idx = 0; idx < proc.effect.Length; idx++) {
                if (proc.effect[idx] != null && proc.effect[idx].IsEnable()) {
                    AddEffect(proc.effect[idx]);
                }
            }
        }

        // サウンド
        for (int idx = 0; idx < 3; idx++) {
            // Exactly three sound slots are read, so proc.sound needs at least three entries. A
            // slot whose resolved id is null or empty is skipped.
            appProjectileParam.Data.SoundParam sd = proc.sound[idx];

            // The sound id is chosen from the main attribute type and the index the generator gave
            // this projectile.
            string seid = sd.GetSoundId(m_MainAttrType, GetGeneratedIndex());
            if (string.IsNullOrEmpty(seid)) {
                continue;
            }

            // ジェネレータの何番目から来たかによってSEパラメータ変更
            float volrate = appProjectileManager.volumeRate;
            // Pitch rises with the generated index: with sd.pitch 0.1 and index 2, pitch is 1 +
            // 0.1 × 2 = 1.2, while index 0 keeps pitch 1.
            float pitch = 1f + (sd.pitch * GetGeneratedIndex());
            // Volume is the slot volume scaled by the manager's rate: 0.8 × 0.5 plays at 0.4.
            appSoundManager.instance.PlaySE(
                seid, // SE名
                sd.volume * volrate, // ボリューム
                pitch
            );

        }

        // カメラシェイク
        if (IsDefaultLayer() && proc.shake != null && proc.shake.IsEnable()) {
            // Shake runs only when the projectile is on the default layer and the shake entry
            // passes its enable check.
            proc.shake.CameraShake();
        }

        // 対象を調べて実行する
        if (proc.procEvent != null && proc.procEvent.isValid) {
            // Object creation needs a procEvent that is present, valid, of type CreateObject and
            // with a create type other than None. Chara and Gimmick are the two kinds created,
            // each with the given id and level.
            appProjectileParam.Data.EventParam evParam = proc.procEvent;

            // オブジェクト生成イベント
            if (evParam.type == appProjectileParam.Data.EventParam.EventType.CreateObject && evParam.createObjType != appProjectileParam.Data.EventParam.CreateObjectType.None)
            {
                if (evParam.createObjType == appProjectileParam.Data.EventParam.CreateObjectType.Chara) {
                    CreateChara(evParam.createObjId, evParam.createObjLv);
                } else if (evParam.createObjType == appProjectileParam.Data.EventParam.CreateObjectType.Gimmick) {
                    CreateGimmick(evParam.createObjId, evParam.createObjLv);
                }
            }
        }
    }

    /// <summary>
    /// プロセスに応じて、実行するアタック判定を復帰、切り替えする
    /// </summary>
    void _UpdateHitActivate(appProjectileParam.Data.ProcessParam proc)
    {
        if (m_AttackHit == null) {
            return;
        }

        // Applies per-slot enable and disable flags to each attack hit, skipping null slots.
        // atkEnable and atkDisable are indexed by the hit's slot, so both must be at least as long
        // as m_AttackHit.
        int hitCount = m_AttackHit.Length;
        for (int idx = 0; idx < hitCount; idx++) {
            appAttackHit hit = m_AttackHit[idx];
            if (hit == null) {
                continue;
            }

            if (proc.hitActivate.atkEnable[idx]) {
                // An enabled hit is also reactivated with the "attack" key, so a hit that was
                // switched off earlier starts checking again.
                hit.SetEnable(true);
                hit.Activate("attack");
            }
            // Disable is checked after enable, so a slot flagged in both ends up disabled.
            if (proc.hitActivate.atkDisable[idx]) {
                hit.SetEnable(false);
                hit.Disactivate();
            }
        }
    }

    /// <summary>
    /// タッチイベント発生判定
    /// ※1アクションパラメータあたり、1タッチまでしか確認しない（仕様）
    /// </summary>
    protected virtual bool IsTouch(float distance)
    {
        // Projects the projectile's world position to screen space, then returns true at the first
        // active touch that is closer than distance and whose time value is below 2. Without a
        // camera it returns false.
        Vector3 pos = GetPos();
        sysCameraBase camera = appCameraOperator.instance.GetCamera();
        if (camera == null) {
            return false;
        }

        Vector3 scPos = camera.WorldPointToScreenPoint(pos);
        sysInputManager.TouchInfo[] touchInfos = sysInputManager.touchInfo;
        for (int idx = 0; idx < sysInputManager.touchCount; idx++) {
            // scPos converts to Vector2 here, so its depth is dropped and only screen x and y
            // count; distance is therefore in screen units.
            if (Vector2.Distance(touchInfos[idx].pos, scPos) < distance && touchInfos[idx].time < 2f) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For generator data slots 0 to 4, runs the configured process when the controller with that
    /// dataIdx reports isEnd. Find returns only the first controller with that dataIdx. The checks
    /// repeat on every call, so a process runs on each call while its condition holds unless it
    /// changes that state.
    /// </summary>
    protected virtual void EventGenerator(appProjectileParam.Data.ActionParamData.EventParamGenerator eventGenerator)
    {
        // 00
        if (eventGenerator.generate00End != -1 && m_GeneCtrls.Count > 0) {
            // No controller with this dataIdx, as when none was started or it has been removed,
            // means no process runs for this slot.
            GeneratorController gc = m_GeneCtrls.Find((GeneratorController o) => { return (o.dataIdx == 0); });
            if (gc != null && gc.isEnd) {
                EventProcess(eventGenerator.generate00End);
            }
        }
        // 01
        if (eventGenerator.generate01End != -1 && m_GeneCtrls.Count > 0) {
            GeneratorController gc = m_GeneCtrls.Find((GeneratorController o) => { return (o.dataIdx == 1); });
            if (gc != null && gc.isEnd) {
                EventProcess(eventGenerator.generate01End);
            }
        }
        // 02
        if (eventGenerator.generate02End != -1 && m_GeneCtrls.Count > 0) {
            GeneratorController gc = m_GeneCtrls.Find((GeneratorController o) => { return (o.dataIdx == 2); });
            if (gc != null && gc.isEnd) {
                EventProcess(eventGenerator.generate02End);
            }
        }
        // 03
        if (eventGenerator.generate03End != -1 && m_GeneCtrls.Count > 0) {
            GeneratorController gc = m_GeneCtrls.Find((GeneratorController o) => { return (o.dataIdx == 3); });
            if (gc != null && gc.isEnd) {
                EventProcess(eventGenerator.generate03End);
            }
        }
        // 04
        if (eventGenerator.generate04End != -1 && m_GeneCtrls.Count > 0) {
            GeneratorController gc = m_GeneCtrls.Find((GeneratorController o) => { return (o.dataIdx == 4); });
            if (gc != null && gc.isEnd) {
                EventProcess(eventGenerator.generate04End);
            }
        }

        // Runs when the controller list is empty, which also holds if no generator was ever
        // started.
        if (eventGenerator.generateAllEnd != -1 && m_GeneCtrls.Count == 0)
        {
            EventProcess(eventGenerator.generateAllEnd);
        }
    }

    protected bool IsRangeOut()
    {
        // Uses the main Unity camera's viewport, where the visible area spans 0 to 1 on x and y.
        // For example a viewport x of 1.05 or y of -0.2 counts as out of range; depth is not
        // tested.
        Vector3 goViePos = Camera.main.WorldToViewportPoint(GetPos());
        if (goViePos.x < 0f || 1f < goViePos.x) {
            return true;
        }
        if (goViePos.y < 0f || 1f < goViePos.y) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// オーナーが指定のアクションかどうか
    /// </summary>
    protected virtual bool IsOwnerAction(appCharaAction.Type action)
    {
        // A missing owner element or owner gives false. Negative checks such as AttackEnd
        // therefore treat a missing owner as not being in the action.
        if (m_OwnerElem == null) {
            return false;
        }

        appObject owner = m_OwnerElem.GetOwner();
        // owner is tested through its implicit bool conversion before its action type is compared
        // with the enum value cast to int.
        if (owner && owner.GetActionType() == (int)action)
        {
            return true;
        }

        return false;
    }

    #region EVENT CHARA

    protected virtual void EventChara_Hit(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // m_IsHitAttack is not cleared here, so the process runs on every call of Events while the
        // flag stays set.
        if (m_IsHitAttack) {
            EventProcess(eventParam.eventChara.onHit);
        }
    }

    protected virtual void EventChara_Success(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (m_IsHitSuccess) {
            EventProcess(eventParam.eventChara.success);
        }
    }

    protected virtual void EventChara_OwnerDamage(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Runs on each call while the owner's action type is DAMAGE; without an owner element or
        // owner nothing happens.
        if (m_OwnerElem != null)
        {
            appObject owner = m_OwnerElem.GetOwner();
            if (owner != null && owner.GetActionType() == (int)appCharaAction.Type.DAMAGE) {
                EventProcess(eventParam.eventChara.ownerDamage);
            }
        }
    }

    protected virtual void EventChara_Failure(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // One-shot: the flag is cleared after the process runs, so one failure triggers it once.
        // Because the clear comes after EventProcess, a flag set again during that call is cleared
        // too.
        if (m_OnAttackFailure)
        {
            EventProcess(eventParam.eventChara.failure);
            m_OnAttackFailure = false;
        }
    }
    
    protected virtual void EventChara_JustGuard(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
    }
    protected virtual void EventChara_Attacked(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
    }
    protected virtual void EventChara_OwnerDead(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // When ThroughOwnerCheck is set, this condition never fires.
        if (ThroughOwnerCheck)
        {
            return;
        }

        // Fires when the owner element is missing or reports isDead, so losing the owner element
        // counts the same as the owner dying.
        if (m_OwnerElem != null && !m_OwnerElem.isDead) {
            return;
        }
        
        EventProcess(eventParam.eventChara.ownerDead);
    }
    protected virtual void EventChara_AttackEnd(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Fires whenever the owner is not in ATTACK, including when there is no owner, so it also
        // runs on calls before any attack has started.
        if (IsOwnerAction(appCharaAction.Type.ATTACK) == false) {
            EventProcess(eventParam.eventChara.attackEnd);
        }
    }

    protected virtual void EventChara_ActNutral(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // This handler and the following owner-action handlers through ActJumpComboAttack share
        // one pattern: while the owner's current action is the given type, the matching process
        // runs on every call of Events.
        if (IsOwnerAction(appCharaAction.Type.NUT)) {
            EventProcess(eventParam.eventChara.actNutral);
        }
    }
    protected virtual void EventChara_ActRun(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.RUN)) {
            EventProcess(eventParam.eventChara.actRun);
        }
    }
    protected virtual void EventChara_ActDash(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.DASH)) {
            EventProcess(eventParam.eventChara.actDash);
        }
    }
    protected virtual void EventChara_ActRunReset(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.RUNRESET)) {
            EventProcess(eventParam.eventChara.actRunReset);
        }
    }
    protected virtual void EventChara_ActBackStep(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.BACKSTEP)) {
            EventProcess(eventParam.eventChara.actBackStep);
        }
    }
    protected virtual void EventChara_ActAttack(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.ATTACK)) {
            EventProcess(eventParam.eventChara.actAttack);
        }
    }
    protected virtual void EventChara_ActChargeAttack(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.CHARGEATTACK)) {
            EventProcess(eventParam.eventChara.actChargeAttack);
        }
    }
    protected virtual void EventChara_ActCritical(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.CRITICAL)) {
            EventProcess(eventParam.eventChara.actCritical);
        }
    }
    protected virtual void EventChara_ActCounter(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.COUNTER)) {
            EventProcess(eventParam.eventChara.actCounter);
        }
    }
    protected virtual void EventChara_ActDamage(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.DAMAGE)) {
            EventProcess(eventParam.eventChara.actDamage);
        }
    }
    protected virtual void EventChara_ActNockBack(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.NOCKBACK)) {
            EventProcess(eventParam.eventChara.actNockBack);
        }
    }
    protected virtual void EventChara_ActBlow(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.BLOW)) {
            EventProcess(eventParam.eventChara.actBlow);
        }
    }
    protected virtual void EventChara_ActConditionDamage(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.CONDITION_DAMAGE)) {
            EventProcess(eventParam.eventChara.actConditionDamage);
        }
    }
    protected virtual void EventChara_ActDead(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.DEAD)) {
            EventProcess(eventParam.eventChara.actDead);
        }
    }
    protected virtual void EventChara_ActAnger(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.ANGER)) {
            EventProcess(eventParam.eventChara.actAnger);
        }
    }
    protected virtual void EventChara_ActDramaStart(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // The drama-start condition maps to action type START.
        if (IsOwnerAction(appCharaAction.Type.START)) {
            EventProcess(eventParam.eventChara.actDramaStart);
        }
    }
    protected virtual void EventChara_ActGuard(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.GUARD)) {
            EventProcess(eventParam.eventChara.actGuard);
        }
    }
    protected virtual void EventChara_ActJump(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.JUMP)) {
            EventProcess(eventParam.eventChara.actJump);
        }
    }
    protected virtual void EventChara_ActFall(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.FALL)) {
            EventProcess(eventParam.eventChara.actFall);
        }
    }
    protected virtual void EventChara_ActUniqueAttack(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.UNIQUE_ATTACK)) {
            EventProcess(eventParam.eventChara.actUniqueAttack);
        }
    }
    protected virtual void EventChara_ActJumpAttack(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.JUMP_ATTACK)) {
            EventProcess(eventParam.eventChara.actJumpAttack);
        }
    }
    protected virtual void EventChara_ActRevive(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.REVIVE)) {
            EventProcess(eventParam.eventChara.actRevive);
        }
    }
    protected virtual void EventChara_ActWin(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.WIN)) {
            EventProcess(eventParam.eventChara.actWin);
        }
    }
    protected virtual void EventChara_ActAirSwap(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.AIR_SWAP)) {
            EventProcess(eventParam.eventChara.actAirSwap);
        }
    }
    protected virtual void EventChara_ActAirLanding(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.AIR_LANDING)) {
            EventProcess(eventParam.eventChara.actAirLanding);
        }
    }
    protected virtual void EventChara_ActJumpComboAttack(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        if (IsOwnerAction(appCharaAction.Type.JUMP_COMBO_ATTACK)) {
            EventProcess(eventParam.eventChara.actJumpComboAttack);
        }
    }

    protected virtual void EventChara_AttackTarget(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Nothing runs when the owner element is missing, as in the other owner handlers.
        if (m_OwnerElem == null) {
            return;
        }
        appObject owner = m_OwnerElem.GetOwner();
        if (owner)
        {
            // Walks the owner's current hit results. owner.attackHit must not be null here. Each
            // result that resolves to an object runs the process once, so an attack touching three
            // objects runs it three times in one call.
            appAttackHit hit = owner.attackHit;
            int resultCount = hit.GetResultNum();
            for (int idx = 0; idx < resultCount; idx++) {
                sysHitController.Result hitResult = hit.GetResult(idx);
                appObject hitObj = appObjectUtil.GetObject(hitResult);
                if (hitObj) {
                    EventProcess(eventParam.eventChara.attackTarget);
                }
            }
        }
    }

    #endregion EVENT CHARA

    #region WORLD

    protected virtual void EventWorld_HitWall(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Runs on each call while IsHitWall reports contact.
        if (IsHitWall()) {
            EventProcess(eventParam.eventWorld.hitWall);
        }
    }
    protected virtual void EventWorld_HitPlayerWall(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
    }
    protected virtual void EventWorld_HitFloor(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Runs on each call while IsHitFloor reports contact.
        if (IsHitFloor()) {
            EventProcess(eventParam.eventWorld.hitFloor);
        }
    }
    protected virtual void EventWorld_HitRoof(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
    }

    #endregion WORLD

    #region EVENT TIMER

    /// <summary>
    /// All eight timer slots share m_EventElapse, so a reset made for one process restarts every
    /// timer of the action.
    /// </summary>
    protected void ResetTimer() { m_EventElapse = 0f; }

    protected void EventTimer_00(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // The threshold comes from the process entry, not the event table. With process[ev].timer
        // 0.5, the process runs on the first call where elapse reaches 0.5; if that process resets
        // the timer, the next run needs another 0.5. The other seven timer handlers differ only in
        // the slot they read.
        int ev = eventParam.eventTimer.timer[0];
        if (m_EventElapse >= m_OrgParam.process[ev].timer) {
            EventProcess(ev);
        }
    }
    protected void EventTimer_01(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        int ev = eventParam.eventTimer.timer[1];
        if (m_EventElapse >= m_OrgParam.process[ev].timer) {
            EventProcess(ev);
        }
    }
    protected void EventTimer_02(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        int ev = eventParam.eventTimer.timer[2];
        if (m_EventElapse >= m_OrgParam.process[ev].timer) {
            EventProcess(ev);
        }
    }
    protected void EventTimer_03(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        int ev = eventParam.eventTimer.timer[3];
        if (m_EventElapse >= m_OrgParam.process[ev].timer) {
            EventProcess(ev);
        }
    }
    protected void EventTimer_04(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        int ev = eventParam.eventTimer.timer[4];
        if (m_EventElapse >= m_OrgParam.process[ev].timer) {
            EventProcess(ev);
        }
    }
    protected void EventTimer_05(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        int ev = eventParam.eventTimer.timer[5];
        if (m_EventElapse >= m_OrgParam.process[ev].timer) {
            EventProcess(ev);
        }
    }
    protected void EventTimer_06(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        int ev = eventParam.eventTimer.timer[6];
        if (m_EventElapse >= m_OrgParam.process[ev].timer) {
            EventProcess(ev);
        }
    }
    protected void EventTimer_07(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        int ev = eventParam.eventTimer.timer[7];
        if (m_EventElapse >= m_OrgParam.process[ev].timer) {
            EventProcess(ev);
        }
    }

    #endregion EVENT TIMER

    protected void EventOther_HP0(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
    }
    protected void EventOther_Dist3D(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Measured from m_StartPosOnAction. With start (0,0,0) and current (3,4,10), the 3D
        // distance is about 11.18, so a dist of 10 triggers.
        if (Vector3.Distance(m_StartPosOnAction, GetPos()) >= m_OrgParam.process[eventParam.eventOther.dist3D].dist) {
            EventProcess(eventParam.eventOther.dist3D);
        }
    }
    protected void EventOther_Dist2D(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // The Vector3 positions convert to Vector2 here, dropping z. The same two points give 5,
        // so a dist of 10 does not trigger.
        if (Vector2.Distance(m_StartPosOnAction, GetPos()) >= m_OrgParam.process[eventParam.eventOther.dist2D].dist) {
            EventProcess(eventParam.eventOther.dist2D);
        }
    }
    protected void EventOther_DistHorizonal(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Only x counts, as an absolute value: start x 2 and current x -3 give 5.
        if (Mathf.Abs(m_StartPosOnAction.x - GetPos().x) >= m_OrgParam.process[eventParam.eventOther.distHorizonal].dist) {
            EventProcess(eventParam.eventOther.distHorizonal);
        }
    }
    protected void EventOther_DistVertical(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Only y counts, as an absolute value, so rising or falling by the same amount triggers
        // alike.
        if (Mathf.Abs(m_StartPosOnAction.y - GetPos().y) >= m_OrgParam.process[eventParam.eventOther.distVertical].dist) {
            EventProcess(eventParam.eventOther.distVertical);
        }
    }
    protected void EventOther_OwnerRangeOut(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // IsRangeOut tests the projectile's own position against the main camera's viewport.
        if (IsRangeOut()) {
            EventProcess(eventParam.eventOther.ownerRangeOut);
        }
    }
    protected void EventOther_AnimationEnd(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Animation slot idx pairs with m_ResourceModel[idx], so m_ResourceModel needs an entry
        // for each enabled slot. Each enabled animation that has ended runs the process once, so
        // two ended animations run it twice in one call.
        int animationCount = m_OrgParam.action[m_NowAction].data.animation.Length;
        for (int idx = 0; idx < animationCount; idx++) {
            if (m_OrgParam.action[m_NowAction].data.animation[idx].IsEnable()) {
                ModelInfo minfo = m_ResourceModel[idx];
                if (minfo != null && minfo.m_Anm != null && minfo.m_Anm.IsEnd()) {
                    EventProcess(eventParam.eventOther.animationEnd);
                }
            }
        }
    }
    protected void EventOther_MoveEnd(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // Three tests apply. The offset must be longer than 0.1 (squared 0.01). Its change since
        // the previous value must be small: with m_DeltaTime 0.016 the squared limit is about
        // 0.00016, about 0.0126 units. It must also have moved away from the last recorded stop.
        // Recording m_MoveStopPosOffset keeps the process from rerunning while the offset rests at
        // one place.
        if (PosOffset.sqrMagnitude > 0.01f) {
            if ((PosOffset - m_PosOffsetPrev).sqrMagnitude <= 0.010000001f * m_DeltaTime) {
                if ((PosOffset - m_MoveStopPosOffset).sqrMagnitude >= 0.010000001f * m_DeltaTime) {
                    m_MoveStopPosOffset = PosOffset;
                    EventProcess(eventParam.eventOther.moveEnd);
                }
            }
        }
    }
    protected void EventOther_RequestOuter(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // One-shot like Failure and Bound: the flag is cleared after the process, so one outer
        // request is handled once.
        if (m_RequestOuter) {
            EventProcess(eventParam.eventOther.requestOuter);
            m_RequestOuter = false;
        }
    }
    protected void EventOther_Touch(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // The process's dist field is reused as the touch radius in screen units.
        if (IsTouch(m_OrgParam.process[eventParam.eventOther.touch].dist)) {
            EventProcess(eventParam.eventOther.touch);
        }
    }
    protected void EventOther_Bound(appProjectileParam.Data.ActionParamData.EventParam eventParam)
    {
        // One-shot: each bounce flag set elsewhere runs the process once and is then cleared.
        if (m_OnBound) {
            EventProcess(eventParam.eventOther.bound);
            m_OnBound = false;
        }
    }

    #endregion EVENT

    #region ジェネレータ

    /// <summary>
    /// Read-only access to m_GeneratorUpdate for other code.
    /// </summary>
    public bool IsGeneratorUpdate {
        get { return m_GeneratorUpdate; }
    }

    #endregion ジェネレータ
}

/*
 * Defines the base class for boss actions. It holds an action enum and a factory that maps each
 * value to a concrete action class. It also runs two optional features loaded from the action's
 * work info: a timed help popup and a list of conditional follow-up behaviours
 * (AdditionalProcess). OnBegin copies the animation, attack and collider names from the work info,
 * then adds that work info's entries and resets them. OnUpdate updates the popup and then each
 * entry, unless the owner pauses actions, and OnEnd gives every entry either cleanup or a last
 * check. Completion is tracked per ProcessType in one flag array, which both stops further checks
 * of that type and decides which end-of-action path each entry takes.
 */
using System.Collections.Generic;

//==============================
// appBossAction
//==============================
public class appBossAction : sysActionBase
{
    /// <summary>
    /// The values start at 0 and rise by one, so _MAX is NUM's value, 70 with the current order.
    /// </summary>
    public const int _MAX = (int)Type.NUM;
    /// <summary>
    /// Each START/END pair names the first and last member of a consecutive run, for example
    /// ATTACK01..ATTACK20 is 3..22, so adding a member inside or before a run shifts these numbers.
    /// </summary>
    public const int _ATTACK_START = (int)Type.ATTACK01;
    public const int _ATTACK_END = (int)Type.ATTACK20;
    public const int _MOVE_ATTACK_START = (int)Type.MOVE_ATTACK01;
    public const int _MOVE_ATTACK_END = (int)Type.MOVE_ATTACK10;
    public const int _JUMP_ATTACK_START = (int)Type.JUMP_ATTACK01;
    public const int _JUMP_ATTACK_END = (int)Type.JUMP_ATTACK05;
    public const int _CHARGE_ATTACK_START = (int)Type.CHARGE_ATTACK01;
    public const int _CHARGE_ATTACK_END = (int)Type.CHARGE_ATTACK05;

    /// <summary>
    /// Values are implicit and consecutive from NONE = 0. SendAction sends the integer form, so
    /// inserting a member renumbers every later one.
    /// </summary>
    public enum Type
    {
        NONE = 0,
        NUT,
        START,
        ATTACK01,
        ATTACK02,
        ATTACK03,
        ATTACK04,
        ATTACK05,
        ATTACK06,
        ATTACK07,
        ATTACK08,
        ATTACK09,
        ATTACK10,
        ATTACK11,
        ATTACK12,
        ATTACK13,
        ATTACK14,
        ATTACK15,
        ATTACK16,
        ATTACK17,
        ATTACK18,
        ATTACK19,
        ATTACK20,
        MOVE_ATTACK01,
        MOVE_ATTACK02,
        MOVE_ATTACK03,
        MOVE_ATTACK04,
        MOVE_ATTACK05,
        MOVE_ATTACK06,
        MOVE_ATTACK07,
        MOVE_ATTACK08,
        MOVE_ATTACK09,
        MOVE_ATTACK10,
        DAMAGE,
        CONDITION_DAMAGE,
        DEAD,
        RUN,
        BACKSTEP,
        JUMP,
        JUMP_ATTACK01,
        JUMP_ATTACK02,
        JUMP_ATTACK03,
        JUMP_ATTACK04,
        JUMP_ATTACK05,
        CHARGE_ATTACK01,
        CHARGE_ATTACK02,
        CHARGE_ATTACK03,
        CHARGE_ATTACK04,
        CHARGE_ATTACK05,
        CALL_UNDEAD,
        SUMMON,
        SERIAL_NUT,
        ANGER,
        MOTION,
        MOVE_AIR,
        STATUS,
        MOVE_AIR_SPLINE,
        RECOVER,
        ZAKO_SUMMON,
        CHANGE_MODE,
        BUFF,
        BERSERK_START,
        MOVE_AIR_TO_TARGET,
        SERIAL,
        SERIAL_FOR_BERSERK,
        DAMAGE_REACTION,
        DAMAGE_BB,
        BERSERK_END,
        DIZZY_OFF,
        BLACKOUT,
        NUM,
    }

    public Type actionType
    {
        // Reads the base class's integer type back as a Type; the constructor passes the enum to
        // the base as an int.
        get { return (Type)type; }     // タイプ.
    }

	// 便利にしてみた
	public string attackColliderName
	{
		// Set from the work info in OnBegin. It stays empty until an action begins with work info,
		// and keeps its last value when a later begin has none.
		get { return m_AtkColliderName; }     // 攻撃コライダー名.
	}

    // 所有者
    protected appChara m_Owner;       // 所有者.

    // アクションヘルプ情報
    private appBossActionWorkInfoParam.ActionHelp m_ActionHelp;
    // アクションヘルプ表示済み
    private bool m_ActionHelpCalledOpen;
    // アクションヘルプ非表示済み
    private bool m_ActionHelpCalledClose;
    // ゲームメイン画面
    protected appGameMainView m_GameMainView;

    // アニメーション名
    protected string m_AnmName = string.Empty;
    // 攻撃コライダー名
    protected string m_AtkColliderName = string.Empty;
    // ワーク情報
    protected appBossActionWorkInfo m_WorkInfo = new appBossActionWorkInfo();

    // 便利にしてみた
    protected appCharaBoss boss
    {
        // This is a direct cast, so a non-null owner that is not an appCharaBoss throws
        // InvalidCastException. UpdateAdditionalProcess, OnUpdate, OnEnd and SendAction all go
        // through it.
        get { return (appCharaBoss)m_Owner; }     // ボス.
    }

    // 便利にしてみた2
    protected appCharaBossActGrp bossActGrp
    {
        // This direct cast throws for an owner that is a boss but not an action group, so check
        // isBossActGrp first.
        get { return (appCharaBossActGrp)m_Owner; }     // ボスアクショングループ.
    }

    // 使用箇所個別で判断
    protected bool isBossActGrp
    {
        // The `is` test also yields false for a null owner.
        get { return (m_Owner is appCharaBossActGrp); }     // ボスアクショングループか?.
    }

    // 追加行動処理クラス
    public class AdditionalProcess
    {
        /// <summary>
        /// 条件タイプ
        /// </summary>
        public enum ConditionType
        {
            NONE = -1,          // 条件無し
            TIME = 0,           // 取得時間
            HIT = 1,            // ヒットした量 (与えたダメージ量)
            DAMAGE = 2,         // ダメージを受けた量 (被ダメージ量)
            /// <summary>
            /// Checked against ReceiveWeakDamageSumCurrentAction instead of
            /// ReceiveDamageSumCurrentAction.
            /// </summary>
            DAMAGE_WEAK = 3,    // ダメージを受けた量 (被ダメージ量)
            /// <summary>
            /// Passes while SendDamageSumCurrentAction is 0 or less. It is the only condition that
            /// can still fire after its Timing phase has passed.
            /// </summary>
            MISS = 4,           // ミスした場合
            HIT_GUARD = 5,      // ガードを取らせたダメージ量
            HIT_JUSTGUARD = 6,  // ジャストガードを取らせたダメージ量
            /// <summary>
            /// No branch of CheckCondition handles MAX, so an entry with it never passes.
            /// </summary>
            MAX      = 7,       // タイプ最大数
        }

        /// <summary>
        /// 追加行動アクションの実行タイプ
        /// </summary>
        public enum ProcessType
        {
            /// <summary>
            /// -1 cannot index m_DoneAddProcessTypes, so both loops over the entries skip NONE
            /// before indexing.
            /// </summary>
            NONE = -1,                        // 指定なし
            /// <summary>
            /// Values from 0 to MAX-1 (14) each own one slot in m_DoneAddProcessTypes.
            /// </summary>
            CALL_ACTION = 0,                  // アクション開始
            DIZZY,                            // 強制気絶
            CANCEL,                            // アクションキャンセル
            CHANGE_MODE,                      // モード切替(落下あり)
            CHANGE_MODE_DISABLE_FALL,          // モード切替
            DISABLE_DAMAGEHIT,                // 呼び出しアクション中のみ、ダメージアクションを無効にする
            DIZZY_NO_TIME,                    // 強制気絶 0秒
            WEAKPOINT_CHANGE,                  // 弱点箇所の切り替え 指定のナンバーを入れる 全消しはそのまま -1で入れればいい
            WEAKPOINT_ALL_ACTIVE,              // 全弱点箇所の有効化
            /// <summary>
            /// Reverses disabled damage hits when the option is set: it restores weak point 0 and
            /// recalculates the damage hit shapes.
            /// </summary>
            ENABLE_DAMAGEHIT,
            /// <summary>
            /// Spawns the effect named in ProcessWorkStr under the child named in ProcessWorkStr2,
            /// offset by ProcessWorkVector3. ProcessWorkBool marks it as looping so that
            /// OnActionEnd stops it.
            /// </summary>
            CREATE_EFFECT,
            CHANGE_STATUS_1,                  // 追加ステータス1
            CHANGE_STATUS_2,                  // 追加ステータス2
            CHANGE_STATUS_3,                  // 追加ステータス3
            CHANGE_STATUS_4,                  // 追加ステータス4
            /// <summary>
            /// Sizes the completion flag array to 15 slots; DoProcess treats MAX as an undefined
            /// type.
            /// </summary>
            MAX,                              // タイプ最大数
        }

        // 条件達成処理完了
        private bool m_IsDone;

        // 行動中の場合フェーズ情報。行動していなければ MAX.
        private appBossAction_Attack.Phase m_CurrentPhase = appBossAction_Attack.Phase.MAX;
        // フェーズ経過時間
        private float m_PhaseElapse;
        // 前回終了したフェーズ情報。
        private appBossAction_Attack.Phase m_PrePhase;
        // ローカルワーク用
        private float m_LocalWorkFloat;
        // ローカルワーク用エフェクト情報 ※使用後null禁止
        private sysEffect m_LocalWorkEffect;
        // ローカルワーク用
        private bool m_LocalWorkBool;

        // 開始待ち値
        public float WaitWorkFloat;
        // 終了待ち値 (負数なら制限なし)
        public float WaitLimitWorkFloat = -1f;
        // 待ち値を移動レートで判定するか
        public bool IsWaitMoveRate;
        // 名前
        public string FreeName = "追加行動(自由に変更可能です)";
        // 行動タイミング
        public appBossAction_Attack.Phase Timing;
        // 条件タイプ
        public ConditionType Condition = ConditionType.NONE;
        // 条件値
        public float ConditionValue;
        // 実行タイプ
        public ProcessType Process = ProcessType.NONE;
        // 実行用文字列
        public string ProcessWorkStr;
        // 実行用文字列2
        public string ProcessWorkStr2;
        // 実行用値
        public float ProcessWorkValue;
        // 実行用フラグ
        public bool ProcessWorkBool;
        // 実行用ベクトル
        public UnityEngine.Vector3 ProcessWorkVector3 = UnityEngine.Vector3.zero;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AdditionalProcess()
        {
            // Field initializers run first, then SetField writes the same defaults into the
            // configuration. Runtime state keeps its initializers (m_CurrentPhase MAX, m_PrePhase
            // the enum default) until Reset.
            SetField(
                0.0f,
                -1.0f,
                false,
                "追加行動(自由に変更可能です)",
                appBossAction_Attack.Phase.MAX,
                appBossAction.AdditionalProcess.ConditionType.NONE,
                0.0f,
                appBossAction.AdditionalProcess.ProcessType.NONE,
                null,
                null,
                0.0f,
                false,
                UnityEngine.Vector3.zero
            );
        }
        /// <summary>
        /// Sets all thirteen configuration fields in one call. Runtime state is left to Reset,
        /// which OnBegin calls before an entry is first updated.
        /// </summary>
        public AdditionalProcess(
            float waitWork,
            float waitLimitWork,
            bool isWaitMoveRate,
            string name,
            appBossAction_Attack.Phase timing,
            ConditionType condition,
            float conditionValue,
            ProcessType process,
            string procStr,
            string procStr2,
            float procValue,
            bool procBool,
            UnityEngine.Vector3 procVec3)
        {
            SetField(
                waitWork,
                waitLimitWork,
                isWaitMoveRate,
                name,
                timing,
                condition,
                conditionValue,
                process,
                procStr,
                procStr2,
                procValue,
                procBool,
                procVec3
            );

        }
        /// <summary>
        /// Copy constructor: takes only the configuration of process, none of its runtime state. A
        /// null argument throws NullReferenceException inside Copy.
        /// </summary>
        public AdditionalProcess(appBossAction.AdditionalProcess process)
        {
            Copy(process);
        }

        /// <summary>
        /// True once DoProcess has run since the last Reset, even when the chosen process found
        /// nothing to act on.
        /// </summary>
        public bool IsDone { get { return m_IsDone; } }

        /// <summary>
        /// Overwrites configuration only. Completion, phase tracking, the damage baseline and any
        /// spawned effect stay as they were.
        /// </summary>
        public void Copy(appBossAction.AdditionalProcess process)
        {
            SetField(
                process.WaitWorkFloat,
                process.WaitLimitWorkFloat,
                process.IsWaitMoveRate,
                process.FreeName,
                process.Timing,
                process.Condition,
                process.ConditionValue,
                process.Process,
                process.ProcessWorkStr,
                process.ProcessWorkStr2,
                process.ProcessWorkValue,
                process.ProcessWorkBool,
                process.ProcessWorkVector3
            );

        }

        /// <summary>
        /// Plain assignment with no validation; ranges are applied later, for example a negative
        /// waitLimitWork means no upper bound in CheckCondition.
        /// </summary>
        public void SetField(
            float waitWork,
            float waitLimitWork,
            bool isWaitMoveRate,
            string name,
            appBossAction_Attack.Phase timing,
            appBossAction.AdditionalProcess.ConditionType condition,
            float conditionValue,
            appBossAction.AdditionalProcess.ProcessType process,
            string procStr,
            string procStr2,
            float procValue,
            bool procBool,
            UnityEngine.Vector3 procVec3)
        {
            WaitWorkFloat = waitWork;
            WaitLimitWorkFloat = waitLimitWork;
            IsWaitMoveRate = isWaitMoveRate;
            FreeName = name;
            Timing = timing;
            Condition = condition;
            ConditionValue = conditionValue;
            Process = process;
            ProcessWorkStr = procStr;
            ProcessWorkStr2 = procStr2;
            ProcessWorkValue = procValue;
            ProcessWorkBool = procBool;
            ProcessWorkVector3 = procVec3;
        }

        /// <summary>
        /// リセット(行動開始時)
        /// </summary>
        public void Reset()
        {
            // OnBegin calls this for every entry. m_PrePhase starts at Start, so an entry timed
            // for Start sees no phase change on its first check and keeps the zero baseline set
            // below.
            m_IsDone = false;
            m_CurrentPhase = appBossAction_Attack.Phase.MAX;
            m_PhaseElapse = 0.0f;
            m_PrePhase = appBossAction_Attack.Phase.Start;

            m_LocalWorkFloat = 0.0f;
            // Only the reference is dropped here; stopping a looping effect is done in
            // OnActionEnd.
            m_LocalWorkEffect = null;
            m_LocalWorkBool = false;
        }

        /// <summary>
        /// アップデート条件確認と行動が可能なら実行する
        /// </summary>
        /// <param name="owner">所有者</param>
        /// <param name="action">実行ボススキル本体</param>
        public bool Update(appCharaBoss owner, appBossAction action)
        {
            // A null owner or action returns false, so the caller records nothing for this entry
            // this frame.
            if (owner == null || action == null)
            {
                return false;
            }

            // These are the defaults for actions that are not appBossAction_Attack: no phase
            // (MAX), with the whole action's timer as elapsed time. CheckCondition replaces both
            // for attack actions.
            m_CurrentPhase = appBossAction_Attack.Phase.MAX;
            m_PhaseElapse = action.GetTimer();

            // Once the entry is done, no check runs; m_CurrentPhase stays MAX and is copied into
            // m_PrePhase.
            if (!m_IsDone)
            {
                // DebugLog's body is empty, so this string is built and then discarded.
                DebugLog("未行動の為チェック[" + FreeName + "]"
                    + "\nm_PhaseElapse = " + m_PhaseElapse
                    + "m_PrePhase = " + m_PrePhase
                    + "m_LocalWorkFloat = " + m_LocalWorkFloat
                    + "m_LocalWorkBool = " + m_LocalWorkBool
                    + "WaitWorkFloat = " + WaitWorkFloat
                    + "WaitLimitWorkFloat = " + WaitLimitWorkFloat
                    + "IsWaitMoveRate = " + IsWaitMoveRate
                    + "Timing = " + Timing
                    + "Condition = " + Condition
                    + "ConditionValue = " + ConditionValue
                    + "Process = " + Process
                    + "ProcessWorkStr = " + ProcessWorkStr
                    + "ProcessWorkStr2 = " + ProcessWorkStr2
                    + "ProcessWorkValue = " + ProcessWorkValue
                    + "ProcessWorkBool = " + ProcessWorkBool
                    + "ProcessWorkVector3 = " + ProcessWorkVector3
                );

                // DoProcess sets m_IsDone, which is returned below and makes
                // UpdateAdditionalProcess mark this ProcessType as done.
                if (CheckCondition(owner, action))
                {
                    DebugLog("行動可能なので、実行します。");
                    DoProcess(owner);
                }
            }
            // Stored after the check so that the next frame's CheckCondition can tell a phase has
            // just begun and take a new damage baseline.
            m_PrePhase = m_CurrentPhase;
            return m_IsDone;
        }

        /// <summary>
        /// 行動が可能かチェック
        /// </summary>
        /// <param name="owner">所有者</param>
        /// <param name="action">実行ボススキル本体</param>
        /// <returns> [true]:行動可能 [false]:行動不可</returns>
        protected bool CheckCondition(appCharaBoss owner, appBossAction action)
        {
            // Repeats Update's guard for direct calls.
            if (m_IsDone)
            {
                return false;
            }

            // アクション情報取得
            appBossAction_Attack baa = action as appBossAction_Attack;
            // `as` gives null for other action types, which leaves Update's defaults of phase MAX
            // and the whole-action timer.
            if (baa != null)
            {
                // フェーズ情報の取得
                m_CurrentPhase = baa.phase;
                // OnlyOne is treated as FireLoop, so an entry timed for FireLoop also fires in an
                // action that reports OnlyOne.
                if (m_CurrentPhase == appBossAction_Attack.Phase.OnlyOne)
                {
                    m_CurrentPhase = appBossAction_Attack.Phase.FireLoop;
                }
                // フェーズ経過時間情報の取得
                m_PhaseElapse = baa.phaseElapse;
            }

            DebugLog("現在のフェーズは " + m_CurrentPhase + "です。(フェーズ経過時間:" + m_PhaseElapse + ")");

            // 終了フェーズなら行動不可
            if (Timing == appBossAction_Attack.Phase.End)
            {
                // Entries timed for End never fire during updates; OnEnd reaches them through
                // CheckOnEndProcess instead.
                return false;
            }

            // フェーズ情報がある場合のみ
            if (m_CurrentPhase != appBossAction_Attack.Phase.MAX)
            {
                // 現状のフェーズは完了しているため、条件を満たした時点で実行
                if ((m_CurrentPhase == appBossAction_Attack.Phase.End) ||
                // 行動タイミングを指定している且つタイミング指定と異なる
                    ((Timing != appBossAction_Attack.Phase.MAX) && (Timing != m_CurrentPhase)))
                {
                    // 直前のフェーズのチェック
                    if (Condition == ConditionType.MISS)
                    {
                        // 現状のフェーズは完了しているため、ダメージを受けていなかった時点で実行できるようにする
                        if (((int)Timing < (int)m_CurrentPhase) || (m_CurrentPhase == appBossAction_Attack.Phase.End))
                        {
                            // Reached only for MISS, when the phase is End or has a larger Phase
                            // value than Timing. If nothing has dealt damage during the action,
                            // the miss process runs late instead of never.
                            DebugLog("ミスチェック : owner.SendDamageSumCurrentAction(" + owner.SendDamageSumCurrentAction + ") <= 0.0f");
                            if (owner.SendDamageSumCurrentAction <= 0.0f)
                            {
                                DebugLog("ミスした為、行動可能です。");
                                return true;
                            }
                        }
                    }

                    // Every other case here is blocked: any condition outside its Timing phase,
                    // and any condition in the End phase. With no phase info (MAX) this whole
                    // block is skipped.
                    return false;
                }
            }

            // 状態の切り替わりを検知したとき一度だけ、開始時点の値を記録
            if ((Timing != appBossAction_Attack.Phase.MAX) && (m_PrePhase != m_CurrentPhase))
            {
                // Runs on the first check in a new phase, because m_PrePhase holds the phase seen
                // on the previous frame. Example: with Timing FireLoop, HIT and ConditionValue 50,
                // entering FireLoop with 40 sent stores 40, and the entry fires once the sum
                // exceeds 90.
                switch (Condition)
                {
                    // Each case reads the running total that the matching branch of
                    // CheckCondition(owner) subtracts it from. With Timing MAX this block never
                    // runs and the baseline stays 0 from Reset, so the whole action's total
                    // counts.
                    case ConditionType.HIT:
                        {
                            m_LocalWorkFloat = owner.SendDamageSumCurrentAction;
                            break;
                        }
                    case ConditionType.HIT_GUARD:
                        {
                            m_LocalWorkFloat = owner.SendGuardDamageSumCurrentAction;
                            break;
                        }
                    case ConditionType.HIT_JUSTGUARD:
                        {
                            m_LocalWorkFloat = owner.SendJustGuardDamageSumCurrentAction;
                            break;
                        }
                    case ConditionType.DAMAGE:
                        {
                            m_LocalWorkFloat = owner.ReceiveDamageSumCurrentAction;
                            break;
                        }
                    case ConditionType.DAMAGE_WEAK:
                        {
                            m_LocalWorkFloat = owner.ReceiveWeakDamageSumCurrentAction;
                            break;
                        }
                }

                DebugLog("ダメージチェック開始時点の値保持 : m_LocalWorkFloat(" + m_LocalWorkFloat + ")");
            }

            // 移動レートを使用しているか
            float mdr = 0.0f;
            // For appBossAction_MoveAttack or appBossAction_JumpAttack, the move rate replaces
            // elapsed time in both the start and limit tests. The flag is rewritten in place, so
            // for any other action it ends false and later checks of this entry use the timer.
            if (IsWaitMoveRate)
            {
                IsWaitMoveRate = false;
                appBossAction_MoveAttack moveAtk = action as appBossAction_MoveAttack;
                if (moveAtk != null)
                {
                    IsWaitMoveRate = true;
                    mdr = moveAtk.GetMoveDistanceRate();
                    DebugLog("移動攻撃移動レート : moveDistRate(" + mdr + ")");
                }

                appBossAction_JumpAttack jumpAtk = action as appBossAction_JumpAttack;
                if (jumpAtk != null)
                {
                    IsWaitMoveRate = true;
                    mdr = jumpAtk.GetMoveDistanceRate();
                    DebugLog("ジャンプ攻撃移動レート : moveDistRate(" + mdr + ")");
                }
            }

            // 時間判定チェック
            if (!IsWaitMoveRate)
            {
                // isWaitMoveRate == false 時はすべて m_PhaseElapse と比較する.
                if (m_PhaseElapse < WaitWorkFloat)
                {
                    DebugLog("時間チェック(" + m_PhaseElapse + ") : 開始時間(" + WaitWorkFloat + ")に達していません。");
                    // Example: WaitWorkFloat 0.5 with WaitLimitWorkFloat 1.5 passes for elapsed
                    // times from 0.5 to 1.5 inclusive. 0.3 fails here and 2.0 fails the limit test
                    // below, while a limit of -1 leaves no upper bound.
                    return false;
                }

                //waitLimitWorkFloat が負数もしくは、最大時間を超えていない。
                if ((WaitLimitWorkFloat >= 0.0f) && (m_PhaseElapse > WaitLimitWorkFloat))
                {
                    DebugLog("時間チェック(" + m_PhaseElapse + ") : 終了時間(" + WaitLimitWorkFloat + ")を超えています。");
                    return false;
                }
            }
            else
            {
                // isWaitMoveRate == true 時は、すべて 移動レート と比較する.
                if (mdr < WaitWorkFloat)
                {
                    DebugLog("移動比率チェック(" + mdr + ") : 開始位置(" + WaitWorkFloat + ")に達していません。");
                    // This is the same window applied to the move rate. With 0.2 and 0.8 the
                    // process may run only while GetMoveDistanceRate returns a value between 0.2
                    // and 0.8.
                    return false;
                }

                //waitLimitWorkFloat が負数もしくは、最大移動レートを超えていない。
                if ((WaitLimitWorkFloat >= 0.0f) && (mdr > WaitLimitWorkFloat))
                {
                    DebugLog("移動比率チェック(" + mdr + ") : 終了位置(" + WaitLimitWorkFloat + ")を超えています。");
                    return false;
                }
            }

            // 他チェック
            return CheckCondition(owner);
        }

        /// <summary>
        /// 各条件に沿った行動が可能かチェック
        /// </summary>
        /// <param name="owner">所有者</param>
        /// <returns> [true]:行動可能 [false]:行動不可</returns>
        protected bool CheckCondition(appCharaBoss owner)
        {
            // タイプに沿った処理分岐
            switch (Condition)
            {
                // NONE passes as soon as the phase and wait window allow it, or at once in
                // CheckOnEndProcess for an entry timed for End.
                case ConditionType.NONE:
                    {
                        DebugLog("条件が無い為、行動可能です。");
                        return true;
                    }
                // Compares the elapsed time even when the window used the move rate. With the
                // timer it acts as a second start threshold: ConditionValue 1.0 with WaitWorkFloat
                // 0.5 first fires at 1.0.
                case ConditionType.TIME:
                    {
                        // 一定時間経過
                        if (ConditionValue <= m_PhaseElapse)
                        {
                            DebugLog("目標時間経過した為、行動可能です。");
                            return true;
                        }

                        break;
                    }
                case ConditionType.HIT:
                    {
                        // 与えたダメージ量
                        float dmgHit = owner.SendDamageSumCurrentAction - m_LocalWorkFloat;
                        // The test is strictly greater: with a baseline of 40 and ConditionValue
                        // 50, a sum of 90 does not fire but 90.5 does. ConditionValue 0 fires on
                        // any damage above the baseline.
                        if (dmgHit > ConditionValue)
                        {
                            DebugLog("目標ダメージ(通常)量を与えた為、行動可能です。");
                            return true;
                        }
                        break;
                    }
                case ConditionType.HIT_GUARD:
                    {
                        // 与えたダメージ量
                        float dmgHit = owner.SendGuardDamageSumCurrentAction - m_LocalWorkFloat;
                        // Applies the same strict test to the guard damage total, whose baseline
                        // was read from the same property.
                        if (dmgHit > ConditionValue)
                        {
                            DebugLog("目標ダメージ(ガード)量を与えた為、行動可能です。");
                            return true;
                        }
                        break;
                    }
                case ConditionType.HIT_JUSTGUARD:
                    {
                        // 与えたダメージ量
                        float dmgHit = owner.SendJustGuardDamageSumCurrentAction - m_LocalWorkFloat;
                        // Applies the same strict test to the just-guard damage total.
                        if (dmgHit > ConditionValue)
                        {
                            DebugLog("目標ダメージ(ジャストガード)量を与えた為、行動可能です。");
                            return true;
                        }
                        break;
                    }
                case ConditionType.DAMAGE:
                    {
                        // 被ダメージ量
                        float dmgDam = owner.ReceiveDamageSumCurrentAction - m_LocalWorkFloat;
                        // Measures damage received by the owner since the baseline, not damage
                        // dealt.
                        if (dmgDam > ConditionValue)
                        {
                            DebugLog("指定被ダメージ(通常)量を受けた為、行動可能です。");
                            return true;
                        }
                        break;
                    }
                case ConditionType.DAMAGE_WEAK:
                    {
                        // 被ダメージ量
                        float dmgDam = owner.ReceiveWeakDamageSumCurrentAction - m_LocalWorkFloat;
                        // Counts only weak-point damage received since the baseline.
                        if (dmgDam > ConditionValue)
                        {
                            DebugLog("指定被ダメージ(弱点)量を受けた為、行動可能です。");
                            return true;
                        }
                        break;
                    }
                case ConditionType.MISS:
                    {
                        // ダメージを与えていなければ、ミスしている
                        if (owner.SendDamageSumCurrentAction <= 0.0f)
                        {
                            DebugLog("ミスした為、行動可能です。");
                            return true;
                        }
                        break;
                    }
            }

            // MAX and any undeclared value never pass.
            return false;
        }

        /// <summary>
        /// 次の追加行動を実行する
        /// </summary>
        /// <param name="owner">所有者</param>
        protected void DoProcess(appCharaBoss owner)
        {
            // Each entry performs its process at most once between Resets.
            if (m_IsDone)
            {
                return;
            }

            // タイプに沿った処理分岐
            switch (Process)
            {
                // An owner that is not an appCharaBossActGrp, or that has no group controller,
                // gets nothing, but the entry is still marked done at the end.
                case ProcessType.CALL_ACTION:           // アクション開始
                    {
                        appCharaBossActGrp gboss = owner as appCharaBossActGrp;
                        if (gboss != null)
                        {
                            // 行動制御オブジェクト
                            sysActionGroupController control = gboss.actionGroupControl;
                            if (control != null)
                            {
                                gboss.actionGroupControl.RequestActionByName(ProcessWorkStr);
                                DebugLog("行動実行[" + Process + "] : アクション呼び出し( " + ProcessWorkStr + " )");
                            }
                        }
                        break;
                    }
                case ProcessType.DIZZY:                 // 強制ピヨリ
                    {
                        // Fills the dizzy value through the boss element, and is skipped when
                        // bossElem is null.
                        appBossElement elem = owner.bossElem;
                        if (elem != null)
                        {
                            DebugLog("行動実行[" + Process + "] : 強制ピヨリ");
                            elem.SetDizzyValueFull();
                        }
                        break;
                    }
                case ProcessType.DIZZY_NO_TIME:         // 強制ピヨリ 0秒
                    {
                        appBossElement elem = owner.bossElem;
                        if (elem != null)
                        {
                            DebugLog("行動実行[" + Process + "] : 強制 0秒 ピヨリ");
                            // Adds the DIZZY condition directly through owner.condition with the
                            // arguments as given; the bossElem check only gates the call.
                            owner.condition.Add(owner.GetIndex(),
                                                appCondition.AddMode.ADD,
                                                appCondition.Type.DIZZY,
                                                0.0f,
                                                1.0f
                            );
                        }
                        break;
                    }
                case ProcessType.CANCEL:                 // アクションキャンセル
                    {
                        appCharaBossActGrp gboss = owner as appCharaBossActGrp;
                        if (gboss != null)
                        {
                            gboss.ResetActionGroup();       // アクショングループの行動をリセットしておかないと止まらない
                        }

                        owner.RequestActionNeutral();       // 強制棒立ち

                        DebugLog("行動実行[" + Process + "] : アクションキャンセル(アクショングループのリセット)");
                        break;
                    }
                case ProcessType.CHANGE_MODE:           // モード切替(落下あり)
                    {
                        // The work string, flag and value are passed straight through. The two
                        // mode cases differ only in the last argument: true here, false in
                        // CHANGE_MODE_DISABLE_FALL.
                        owner.ChangeBattleMode(ProcessWorkStr, ProcessWorkBool, ProcessWorkValue, true);
                        DebugLog("行動実行[" + Process
                            + "] : モード切替( " + ProcessWorkStr + ", " + ProcessWorkBool + ", " + ProcessWorkValue + ", true )"
                            + "\nowner.ChangeBattleMode( string nextMode, bool isFlipHH, float angleOffset, bool isFall )"
                        );
                        break;
                    }
                case ProcessType.CHANGE_MODE_DISABLE_FALL:     // モード切替
                    {
                        owner.ChangeBattleMode(ProcessWorkStr, ProcessWorkBool, ProcessWorkValue, false);
                        DebugLog("行動実行[" + Process
                            + "] : モード切替( " + ProcessWorkStr + ", " + ProcessWorkBool + ", " + ProcessWorkValue + ", true )"
                            + "\nowner.ChangeBattleMode( string nextMode, bool isFlipHH, float angleOffset, bool isFall )"
                        );
                        break;
                    }
                case ProcessType.DISABLE_DAMAGEHIT:
                    {
                        // In the End phase, which CheckOnEndProcess sets, nothing is disabled and
                        // m_LocalWorkBool stays false, yet the entry is still marked done.
                        if (m_CurrentPhase == appBossAction_Attack.Phase.End)
                        {
                            break;// ダメージ無効を戻さない
                        }
                        // m_LocalWorkBool is set only when this entry itself disables hits and
                        // removes the weak points. OnActionEnd therefore re-enables hits only for
                        // the entry that disabled them.
                        if (!owner.element.IsOption(appObjectElement.OPTION_DAMAGEHIT_DISABLE))
                        {
                            owner.element.SetOption(appObjectElement.OPTION_DAMAGEHIT_DISABLE);
                            owner.NoWeakPoint();
                            m_LocalWorkBool = true;
                            DebugLog("行動実行[" + Process + "] : ヒット無効");
                        }
                        break;
                    }
                case ProcessType.ENABLE_DAMAGEHIT:
                    {
                        // Does nothing when hits are already enabled. Otherwise it restores weak
                        // point 0, calls ChangeWeak, and recalculates every damage hit object at
                        // the owner's current position and draw scale.
                        if (owner.element.IsOption(appObjectElement.OPTION_DAMAGEHIT_DISABLE))
                        {
                            owner.element.ResetOption(appObjectElement.OPTION_DAMAGEHIT_DISABLE);
                            owner.ChangeWeakPoint(0);
                            owner.ChangeWeak();
                            UnityEngine.Vector3 pos = owner.GetPos();
                            UnityEngine.Vector3 scl = owner.GetDrawScl();
                            sysHitObject[] hits = owner.damageHit.hits;
                            // The array length is read once into i, and j counts up to it.
                            for (int i = hits.Length, j = 0; j < i; j++)
                            {
                                owner.damageHit.hits[j].Calc(pos, scl, true);
                            }
                            DebugLog("行動実行[" + Process + "] : ヒット有効");
                        }
                        break;
                    }
                case ProcessType.WEAKPOINT_CHANGE:      // 弱点箇所切替
                {
                        if (ProcessWorkBool)
                        {
                            // The float is truncated toward zero, so 2.7 selects weak point 2,
                            // while -1.5 becomes -1 and removes all weak points instead.
                            int workInt = (int)ProcessWorkValue;
                            if (workInt == -1)
                            {
                                owner.NoWeakPoint();
                                // Recorded so that OnActionEnd restores weak point 0; changes to a
                                // numbered point are not undone.
                                m_LocalWorkBool = true;
                            }
                            else
                            {
                                owner.ChangeWeakPoint(workInt);
                            }
                        }
                        else
                        {
                            // With ProcessWorkBool false, ProcessWorkValue is ignored.
                            owner.ChangeWeak();
                        }
                        DebugLog("行動実行[" + Process + "] : 弱点切り替え");
                        break;
                    }
                case ProcessType.WEAKPOINT_ALL_ACTIVE:      // 全弱点箇所有効化
                    {
                        owner.ActiveAllWeakPoint();
                        DebugLog("行動実行[" + Process + "] : 全弱点有効");
                        break;
                    }
                case ProcessType.CREATE_EFFECT:        // エフェクト生成
                    {
                        // 別のエフェクトがあったら殺しておく
                        if (m_LocalWorkEffect != null)
                        {
                            // An effect with a different name is stopped if still alive and then
                            // forgotten, so a new one is created below.
                            if (m_LocalWorkEffect.name != ProcessWorkStr)
                            {
                                if (!m_LocalWorkEffect.IsDead())
                                {
                                    m_LocalWorkEffect.Stop();
                                }
                                m_LocalWorkEffect = null;
                            }
                        }
                        //エフェクトを生成する
                        if (m_LocalWorkEffect == null)
                        {
                            // These are direct casts, so the owner must be a Unity Component; its
                            // own transform is the default parent.
                            UnityEngine.Transform targetTrans = ((UnityEngine.Component)owner).gameObject.transform;
                            // アタッチポイントが指定があったら指定のオブジェクトに設置
                            if (!string.IsNullOrEmpty(ProcessWorkStr2))
                            {
                                // アタッチポイントが見つからなければ所有者に設置
                                UnityEngine.GameObject test = GameObjectUtil.FindChildAll(((UnityEngine.Component)owner).gameObject, ProcessWorkStr2);
                                // When the child named in ProcessWorkStr2 is not found, the effect
                                // is parented to the owner's transform.
                                if (test != null)
                                {
                                    targetTrans = test.transform;
                                }
                            }

                            m_LocalWorkEffect = appEffectFactory.Create(ProcessWorkStr, targetTrans, true, false);
                            // Only direct children of the created effect get ProcessWorkVector3 as
                            // their local position. The effect's own transform and deeper
                            // descendants keep theirs.
                            for (int i = ((UnityEngine.Component)m_LocalWorkEffect).transform.childCount, j = 0; j < i; j++)
                            {
                                UnityEngine.Transform m_ChildEffect = ((UnityEngine.Component)m_LocalWorkEffect).transform.GetChild(j);
                                if (m_ChildEffect != null)
                                {
                                    // エフェクトがattackPointに出るときの座標修正。
                                    ((UnityEngine.Component)m_ChildEffect).transform.localPosition = ProcessWorkVector3;
                                }
                            }
                        }
                        else
                        {
                            // Reached when an effect of the same name is still referenced: the
                            // reference is dropped without stopping it, and no new effect is made.
                            m_LocalWorkEffect = null;
                        }
                        DebugLog("行動実行[" + Process + "] : エフェクト生成 name=\"" + ProcessWorkStr + "\",attach=\"" + ProcessWorkStr2 + "\",loop=" + ProcessWorkBool + ",offset=" + ProcessWorkVector3);

                        break;
                    }
                // Each CHANGE_STATUS case sets its OPTION_STATE flag when ProcessWorkBool is true
                // and clears it otherwise. OnActionEnd undoes none of them.
                case ProcessType.CHANGE_STATUS_1:
                    {
                        if (ProcessWorkBool)
                        {
                            owner.element.SetOption(appObjectElement.OPTION_STATE_1);
                            DebugLog("行動実行[" + Process + "] : ステータス1ON");
                        }
                        else
                        {
                            owner.element.ResetOption(appObjectElement.OPTION_STATE_1);
                            DebugLog("行動実行[" + Process + "] : ステータス1OFF");
                        }
                        break;
                    }
                case ProcessType.CHANGE_STATUS_2:
                    {
                        if (ProcessWorkBool)
                        {
                            owner.element.SetOption(appObjectElement.OPTION_STATE_2);
                            DebugLog("行動実行[" + Process + "] : ステータス2ON");
                        }
                        else
                        {
                            owner.element.ResetOption(appObjectElement.OPTION_STATE_2);
                            DebugLog("行動実行[" + Process + "] : ステータス2OFF");
                        }
                        break;
                    }
                case ProcessType.CHANGE_STATUS_3:
                    {
                        if (ProcessWorkBool)
                        {
                            owner.element.SetOption(appObjectElement.OPTION_STATE_3);
                            DebugLog("行動実行[" + Process + "] : ステータス3ON");
                        }
                        else
                        {
                            owner.element.ResetOption(appObjectElement.OPTION_STATE_3);
                            DebugLog("行動実行[" + Process + "] : ステータス3OFF");
                        }
                        break;
                    }
                case ProcessType.CHANGE_STATUS_4:
                    {
                        if (ProcessWorkBool)
                        {
                            owner.element.SetOption(appObjectElement.OPTION_STATE_4);
                            DebugLog("行動実行[" + Process + "] : ステータス3ON");
                        }
                        else
                        {
                            owner.element.ResetOption(appObjectElement.OPTION_STATE_4);
                            DebugLog("行動実行[" + Process + "] : ステータス3OFF");
                        }
                        break;
                    }
                default:
                    {
                        // Also reached for MAX. The entry is still marked done, so an undefined
                        // type is not retried during the action.
                        DebugLogWarning("appBossAction_Attack 行動内容が未設定か不正の為行動できません。(定義されていない行動)");
                        break;
                    }
            }
            // Set whatever the case did, including branches that found nothing to act on, so the
            // caller records this ProcessType as done.
            m_IsDone = true;
            DebugLog("行動完了！！！");
        }

        /// <summary>
        /// OnEnd calls this for each entry whose ProcessType was not marked done. It acts only for
        /// Timing End and tests the condition alone, without the phase or wait window.
        /// </summary>
        public void CheckOnEndProcess(appCharaBoss owner)
        {
            // 終了フェーズですよと
            m_CurrentPhase = appBossAction_Attack.Phase.End;
            // Baselines are not taken here, because CheckCondition returns before capturing them
            // when Timing is End. They stay 0 from Reset, so HIT and DAMAGE conditions compare the
            // action's whole totals.
            m_PhaseElapse = 0.0f;

            // The condition is checked without the time window, with the phase forced to End and
            // elapsed time set to 0. With Timing End, a TIME condition then fires only for a
            // ConditionValue of 0 or less.
            if ((Timing == appBossAction_Attack.Phase.End)
            && CheckCondition(owner))
            {
                // This runs after the owner's OnActionEnd, and OnEnd does not call OnActionEnd for
                // this entry afterwards, so anything changed here, such as removed weak points,
                // stays in place.
                DoProcess(owner);
            }
        }

        /// <summary>
        /// OnEnd calls this on every entry whose ProcessType is marked done, including entries
        /// skipped because another entry of that type fired. For those, m_LocalWorkBool is false
        /// and the effect is null, so nothing happens.
        /// </summary>
        public void OnActionEnd(appCharaBoss owner)
        {
            switch (Process)
            {
                case ProcessType.DISABLE_DAMAGEHIT:
                    {
                        // Hits are re-enabled only if this entry disabled them and they are still
                        // disabled, for example not already restored by an ENABLE_DAMAGEHIT entry.
                        if (m_LocalWorkBool && owner.element.IsOption(appObjectElement.OPTION_DAMAGEHIT_DISABLE))
                        {
                            owner.element.ResetOption(appObjectElement.OPTION_DAMAGEHIT_DISABLE);
                            owner.ChangeWeakPoint(0);
                            owner.ChangeWeak();
                            UnityEngine.Vector3 pos = owner.GetPos();
                            UnityEngine.Vector3 scl = owner.GetDrawScl();
                            sysHitObject[] hits = owner.damageHit.hits;
                            for (int i = hits.Length, j = 0; j < i; j++)
                            {
                                owner.damageHit.hits[j].Calc(pos, scl, true);
                            }
                            DebugLog("追加行動後処理[" + Process + "] : ヒット無効を戻す");
                        }
                        break;
                    }
                case ProcessType.WEAKPOINT_CHANGE:
                    {
                        if (m_LocalWorkBool)
                        {
                            // Undoes only the -1 case that removed all weak points; any other weak
                            // point change stays after the action.
                            owner.ChangeWeakPoint(0);
                            owner.ChangeWeak();
                        }
                        break;
                    }
                case ProcessType.CREATE_EFFECT:        // エフェクト生成
                    {
                        if (ProcessWorkBool)    // ループ状態のエフェクトだった場合だけ消す、ループ状態じゃない場合は勝手に消えているので殺しちゃだめ
                        {
                            if (m_LocalWorkEffect != null)
                            {
                                if (!m_LocalWorkEffect.IsDead())
                                {
                                    m_LocalWorkEffect.Stop();
                                }
                                m_LocalWorkEffect = null;
                            }
                        }
                        break;
                    }
                default:
                    {
                        // 現状だと特に行動毎に終了処理が必要ないので省略
                        break;
                    }
            }
        }

        /// <summary>
        /// ログを出力
        /// </summary>
        /// <param name="text">ログに出力するテキスト</param>
        private void DebugLog(string text)
        {
        }

        /// <summary>
        /// ログを出力
        /// </summary>
        /// <param name="text">ログに出力するテキスト</param>
        private void DebugLogWarning(string text)
        {
        }
    }

    // 追加行動リスト
    private List<AdditionalProcess> m_ListAdditionalProcess = new List<AdditionalProcess>();
    // 追加行動達成チェック用
    private bool[] m_DoneAddProcessTypes = new bool[(int)AdditionalProcess.ProcessType.MAX];

    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public appBossAction(string name, Type type, appChara owner)
        : base((int)type, name)
    {
        // Stored as appChara; the boss and bossActGrp properties cast it when needed.
        m_Owner = owner;
    }

    /// <summary>
    /// Any integer that matches no case, such as a negative value or one at or above NUM, returns
    /// null.
    /// </summary>
    public static appBossAction GetDefaultActionTable(int type, appCharaBoss owner)
    {
        return GetDefaultActionTable((Type)type, owner);
    }

    /// <summary>
    /// Only the owner is passed to each new action, so all twenty ATTACK values build the same
    /// class, as do each of the MOVE_ATTACK, JUMP_ATTACK and CHARGE_ATTACK runs. NONE, DAMAGE and
    /// NUM return null, and so do BERSERK_END, DIZZY_OFF and BLACKOUT, which have no case.
    /// </summary>
    public static appBossAction GetDefaultActionTable(Type type, appCharaBoss owner)
    {
        switch (type)
        {
            case Type.NONE: return null;
            case Type.NUT: return new appBossAction_Nut(owner);
            case Type.START: return new appBossAction_Start(owner);
            case Type.ATTACK01: { return new appBossAction_Attack(owner); }
            case Type.ATTACK02: { return new appBossAction_Attack(owner); }
            case Type.ATTACK03: { return new appBossAction_Attack(owner); }
            case Type.ATTACK04: { return new appBossAction_Attack(owner); }
            case Type.ATTACK05: { return new appBossAction_Attack(owner); }
            case Type.ATTACK06: { return new appBossAction_Attack(owner); }
            case Type.ATTACK07: { return new appBossAction_Attack(owner); }
            case Type.ATTACK08: { return new appBossAction_Attack(owner); }
            case Type.ATTACK09: { return new appBossAction_Attack(owner); }
            case Type.ATTACK10: { return new appBossAction_Attack(owner); }
            case Type.ATTACK11: { return new appBossAction_Attack(owner); }
            case Type.ATTACK12: { return new appBossAction_Attack(owner); }
            case Type.ATTACK13: { return new appBossAction_Attack(owner); }
            case Type.ATTACK14: { return new appBossAction_Attack(owner); }
            case Type.ATTACK15: { return new appBossAction_Attack(owner); }
            case Type.ATTACK16: { return new appBossAction_Attack(owner); }
            case Type.ATTACK17: { return new appBossAction_Attack(owner); }
            case Type.ATTACK18: { return new appBossAction_Attack(owner); }
            case Type.ATTACK19: { return new appBossAction_Attack(owner); }
            case Type.ATTACK20: { return new appBossAction_Attack(owner); }
            case Type.MOVE_ATTACK01: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK02: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK03: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK04: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK05: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK06: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK07: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK08: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK09: { return new appBossAction_MoveAttack(owner); }
            case Type.MOVE_ATTACK10: { return new appBossAction_MoveAttack(owner); }
			case Type.DAMAGE: return null;
            case Type.DAMAGE_REACTION: return new appBossAction_DamageReaction(owner);
            case Type.DAMAGE_BB: return new appBossAction_DamageBB(owner);

            case Type.CONDITION_DAMAGE: return new appBossAction_ConditionDamage(owner);
            case Type.DEAD: return new appBossAction_Dead(owner);
            case Type.RUN: return new appBossAction_Run(owner);
            case Type.BACKSTEP: return new appBossAction_BackStep(owner);
            case Type.JUMP: return new appBossAction_Jump(owner);
            case Type.JUMP_ATTACK01: { return new appBossAction_JumpAttack(owner); }
            case Type.JUMP_ATTACK02: { return new appBossAction_JumpAttack(owner); }
            case Type.JUMP_ATTACK03: { return new appBossAction_JumpAttack(owner); }
            case Type.JUMP_ATTACK04: { return new appBossAction_JumpAttack(owner); }
            case Type.JUMP_ATTACK05: { return new appBossAction_JumpAttack(owner); }
            case Type.CHARGE_ATTACK01: { return new appBossAction_ChargeAttack(owner); }
            case Type.CHARGE_ATTACK02: { return new appBossAction_ChargeAttack(owner); }
            case Type.CHARGE_ATTACK03: { return new appBossAction_ChargeAttack(owner); }
            case Type.CHARGE_ATTACK04: { return new appBossAction_ChargeAttack(owner); }
            case Type.CHARGE_ATTACK05: { return new appBossAction_ChargeAttack(owner); }
            case Type.CALL_UNDEAD: return new appBossAction_CallUndead(owner);
            case Type.SUMMON: return new appBossAction_Summon(owner);
            case Type.SERIAL_NUT: return new appBossAction_SerialNut(owner);
            case Type.ANGER: return new appBossAction_Anger(owner);
            case Type.MOTION: return new appBossAction_Motion(owner);
            case Type.MOVE_AIR: return new appBossAction_MoveAir(owner);
            case Type.STATUS: return new appBossAction_Status(owner);
            case Type.MOVE_AIR_SPLINE: return new appBossAction_MoveAirSpline(owner);
            case Type.RECOVER: return new appBossAction_Recover(owner);
            case Type.ZAKO_SUMMON: return new appBossAction_ZakoSummon(owner);
            case Type.CHANGE_MODE: return new appBossAction_ChangeMode(owner);
            case Type.BUFF: return new appBossAction_Buff(owner);
            case Type.BERSERK_START: return new appBossAction_BerserkStart(owner);
            case Type.MOVE_AIR_TO_TARGET: return new appBossAction_MoveAirToTarget(owner);
            case Type.SERIAL: return new appBossAction_Serial(owner);
            case Type.SERIAL_FOR_BERSERK: return new appBossAction_SerialForBerserk(owner);

            case Type.NUM: return null;
        }
        return null;
    }

    public override bool Initialize(sysActionController controller)
    {
        // 親の処理
        if (!base.Initialize(controller))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Values at or above MAX are ignored.
    /// </summary>
    protected void SetDoneAddProcessType(AdditionalProcess.ProcessType type, bool flag)
    {
        if ((int)type < (int)AdditionalProcess.ProcessType.MAX)
        {
            m_DoneAddProcessTypes[(int)type] = flag;
        }
    }

    /// <summary>
    /// Passing true makes UpdateAdditionalProcess skip every entry for the rest of the action, and
    /// makes OnEnd give all of them cleanup instead of the end check.
    /// </summary>
    protected void SetDoneAddProcessTypes(bool flag)
    {
        for (int i = 0; i < (int)AdditionalProcess.ProcessType.MAX; i++)
        {
            m_DoneAddProcessTypes[i] = flag;
        }
    }

    /// <summary>
    /// Same as SetDoneAddProcessTypes(false); OnBegin uses it so that completion never carries over
    /// between runs.
    /// </summary>
    protected void ResetDoneAddProcessTypes()
    {
        for (int i = 0; i < (int)AdditionalProcess.ProcessType.MAX; i++)
        {
            m_DoneAddProcessTypes[i] = false;
        }
    }

    public override void Release()
    {
        // 親の処理
        base.Release();
    }

    // Operation
    public virtual void UpdateActionHelp()
    {
        // アクションヘルプが無効なら何もしない
        if (m_ActionHelp == null || !m_ActionHelp.IsEnable)
        {
            return;
        }

        // The view is looked up in OnBegin only when help is enabled; if no view was found, the
        // help is skipped.
        if (m_GameMainView == null)
        {
            return;
        }

        if (!m_ActionHelpCalledOpen)
        {
            // 表示タイミングに達したら表示
            if (m_Timer >= m_ActionHelp.OpenTiming)
            {
                // Opens once, on the first frame the action timer reaches OpenTiming, passing
                // OpenTimeMin to the popup. The close branch runs only on later frames, once the
                // timer exceeds OpenTimeMin and has reached CloseTiming, both measured on the
                // action timer: OpenTiming 1, OpenTimeMin 2 and CloseTiming 1.5 open at 1.0 and
                // close on the first frame after 2.0.
                m_GameMainView.OpenPlayablePopup(m_ActionHelp.GetMessage(), m_ActionHelp.OpenTimeMin);
                m_ActionHelpCalledOpen = true;
            }
        }
        else if (!m_ActionHelpCalledClose && (m_Timer > m_ActionHelp.OpenTimeMin) && (m_Timer >= m_ActionHelp.CloseTiming))
        {
            // 最低表示時間を超え、非表示タイミングに達したら閉じる
            m_GameMainView.ClosePlayablePopup();
            m_ActionHelpCalledClose = true;
        }
    }

    public virtual void UpdateAdditionalProcess()
    {
        // 追加行動処理を確認して、条件が達成されたら実行
        for (int i = 0, num = m_ListAdditionalProcess.Count; i < num; i++)
        {
            AdditionalProcess.ProcessType type = m_ListAdditionalProcess[i].Process;
            // Completion is tracked per ProcessType, not per entry, so once one entry of a type
            // fires, every later entry of the same type is skipped for the rest of the action. An
            // entry left at NONE (-1), the default of an unset one, does nothing and is skipped.
            if (type == AdditionalProcess.ProcessType.NONE || m_DoneAddProcessTypes[(int)type])
            {
                continue;
            }

            // The boss property casts the owner, so this path needs an appCharaBoss. A true result
            // is the entry's m_IsDone after its process has run.
            if (m_ListAdditionalProcess[i].Update(boss, this))
            {
                m_DoneAddProcessTypes[(int)type] = true;
            }
        }
    }

    /// <summary>
    /// OnUpdate calls this only when the owner is not pausing actions. An override must call the
    /// base to keep the help popup and additional processes running.
    /// </summary>
    public virtual void Update()
    {
        UpdateActionHelp();
        UpdateAdditionalProcess();
    }

    public virtual bool IsActionChangeTo(Type actionType)
    {
        // The int override forwards to this Type overload, which calls the base class's int
        // version directly. A subclass can therefore override only the Type overload and still
        // catch calls made with an int.
        return base.IsActionChangeTo((int)actionType);
    }

    // サブクラスでも Type で引数を扱いたいので違う型のものもオーバーロードしてみる.
    public override bool IsActionChangeTo(int actionType)
    {
        // Calls the virtual Type overload, so subclass overrides of it apply.
        return this.IsActionChangeTo((appBossAction.Type)actionType);
    }

    public virtual bool IsActionChangeFrom(Type actionType)
    {
        // Follows the same dispatch chain as IsActionChangeTo.
        return base.IsActionChangeFrom((int)actionType);
    }

    // サブクラスでも Type で引数を扱いたいので違う型のものもオーバーロードしてみる.
    public override bool IsActionChangeFrom(int actionType)
    {
        return this.IsActionChangeFrom((appBossAction.Type)actionType);
    }

    /// <summary>
    /// Chara からアップデートが止められているか.
    /// </summary>
    public virtual bool IsUpdatePause()
    {
        if (m_Owner.IsActionPause())
        {
            return true;
        }

        return false;
    }

    // Virtual functions
    public override void OnChanged()
    {
        // 親の処理
        base.OnChanged();

        // Only a local owner that is not pausing actions sends the change for sync; remote copies
        // and paused owners send nothing.
        if (!m_Owner.IsActionPause() && m_Owner.isLocalObject)
        {
            this.SendAction();
        }
    }

    public override void OnBegin()
    {
        // 親の処理
        base.OnBegin();

        // リスト情報のクリア
        m_ListAdditionalProcess.Clear();
        // Both are cleared before new entries are loaded, so neither the list nor the completion
        // flags carry over from an earlier run.
        ResetDoneAddProcessTypes();

        // アクションヘルプ情報のクリア
        m_ActionHelp = null;
        m_ActionHelpCalledOpen = false;
        m_ActionHelpCalledClose = false;

        // Without work info, no entries are loaded and the attack id is not set. The stored
        // animation name from an earlier begin is played again below.
        appBossActionWorkInfo work = GetWork() as appBossActionWorkInfo;
        if (work != null)
        {
            m_AnmName = work.anmName;
            m_Owner.elementBase.SetAttackId(work.atkParamName);
            m_AtkColliderName = work.atkColliderName;
            m_WorkInfo.Copy(work);

            if (work.actParam != null)
            {
                // AddRange adds the same AdditionalProcess objects that the work info holds.
                // Reset, runtime state and the in-place IsWaitMoveRate change all act on those
                // shared objects.
                m_ListAdditionalProcess.AddRange(work.actParam.additionalProcessParam.ListAdditionalProcess);

                // アクションヘルプの表示先画面を取得
                m_ActionHelp = work.actParam.actionHelp;
                // The lookup runs only while no view is cached, so a view found in an earlier
                // begin is reused. The multi view is the fallback when no main view is found.
                if (m_ActionHelp != null && m_ActionHelp.IsEnable && m_GameMainView == null)
                {
                    m_GameMainView = sysSceneManager.instance.current.viewController.GetCurrentLayer().GetView<appGameMainView>();
                    if (m_GameMainView == null)
                    {
                        m_GameMainView = sysSceneManager.instance.current.viewController.GetCurrentLayer().GetView<appGameMultiView>();
                    }
                }
            }

            int processNum = m_ListAdditionalProcess.Count;
            if (processNum > 0)
            {
                // Reset runs after AddRange, so each entry starts not done, with phase MAX,
                // previous phase Start and a zero baseline.
                for (int i = 0; i < processNum; i++)
                {
                    m_ListAdditionalProcess[i].Reset();
                }
            }
        }

        if (m_Owner != null)
        {
            m_Owner.OnActionBegin(type);
        }

        if (!string.IsNullOrEmpty(m_AnmName))
        {
            m_Owner.PlayAnim(m_AnmName, 1.0f);
        }
    }

    public override void OnUpdate()
    {
        // 親の処理
        base.OnUpdate();

        // ポーズ処理
        if (IsUpdatePause())
        {
            // While paused, every action except NUT asks the boss to return to neutral on each
            // update. The help popup and additional processes are not updated while paused.
            if (actionType != Type.NUT)
            {
                boss.RequestActionNeutral();
            }

            return;
        }

        Update();
    }

    public override void OnEnd()
    {
        if (m_Owner != null)
        {
            m_Owner.OnActionEnd(type);
        }

        // 最低表示時間の無いアクションヘルプは閉じる
        if (m_GameMainView != null && m_ActionHelp != null && m_ActionHelp.OpenTimeMin <= 0.0f && m_ActionHelpCalledOpen && !m_ActionHelpCalledClose)
        {
            // Only a popup that was opened, is not yet closed and has no positive minimum time is
            // closed here; others are left open.
            m_GameMainView.ClosePlayablePopup();
            m_ActionHelpCalledClose = true;
        }

        // 追加行動処理終了フェーズで達成出来たかチェックする
        for (int i = 0, num = m_ListAdditionalProcess.Count; i < num; i++)
        {
            AdditionalProcess.ProcessType type = m_ListAdditionalProcess[i].Process;
            // An entry left at NONE does nothing.
            if (type == AdditionalProcess.ProcessType.NONE)
            {
                continue;
            }
            // A done ProcessType gets cleanup on every entry of that type. Otherwise each entry
            // gets a last chance through CheckOnEndProcess, which acts only for Timing End.
            if (m_DoneAddProcessTypes[(int)type])
            {
                // 追加行動終了処理
                m_ListAdditionalProcess[i].OnActionEnd(boss);
            } else {
                // 追加行動終了処理チェック
                m_ListAdditionalProcess[i].CheckOnEndProcess(boss);
            }
        }

        // 親の処理
        base.OnEnd();
    }

    public virtual void SendAction()
    {
        // Sends the integer action value together with the boss; OnChanged calls this only for a
        // local owner that is not pausing actions.
        appCharaBoss.ConnectSyncAction(boss, (int)this.actionType);  
    }
}

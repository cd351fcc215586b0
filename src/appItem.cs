/*
 * Runs one collectible item in the quest scene. It spawns the item's model, can toss it along an
 * arc that bounces on the floor, steps it through a chain of effect entries on a timer, and grants
 * the current entry's reward when a touch or hit reaches it. Initialize loads the item data,
 * places the object, registers the in, main and delete states, and moves a 2D hit sphere clear of
 * other items. Update then ticks the state machine, the toss motion and the effect scale each
 * frame until m_IsEnd is set. A touch or hit sets m_IsHit; the main or delete state then calls
 * Actuate, which passes the entry's effect data to the static ActuateItem and requests delete.
 */
#region Header
using UnityEngine;
using System.Linq;
using m = appItemParam;

using snd = appSoundManager;

using prm = appGameParam;
#endregion Header

/// <summary>
/// アイテム
/// </summary>
[AddComponentMenu("Scripts/Item/appItem")]
public class appItem : sysMonoBehaviour
{
    /// <summary>
    /// Holds two model instances, main (the current look) and sub (the outgoing one), with their
    /// transforms and animation wrappers. A model without an Animation component gets a null
    /// wrapper, and the Start, Update and IsEnd helpers treat null as nothing to play and already
    /// finished.
    /// </summary>
    protected class ObjectContainer
    {
        public GameObject m_MainObject = null;
        public Transform m_MainTrans = null;
        public sysAnimation m_MainAnim = null;

        public GameObject m_SubObject = null;
        public Transform m_SubTrans = null;
        public sysAnimation m_SubAnim = null;

        public ObjectContainer()
        {
        }

        /// <summary>
        /// With isIgnoreSub, the prefab object itself becomes main and no sub is made. Otherwise
        /// main is a fresh clone, and sub is a second clone when isDuplicateSub is set or the
        /// prefab itself when it is not. appItem passes (true, false), so it gets two clones, both
        /// parented to trans.
        /// </summary>
        public virtual void SetAttachObj(GameObject prefab, Transform trans, bool isDuplicateSub, bool isIgnoreSub)
        {
            Animation anim = null;

            this.m_MainObject = !isIgnoreSub ? GameObject.Instantiate(prefab) as GameObject : prefab;
            this.m_MainObject.name = "main";
            this.m_MainTrans = this.m_MainObject.transform;
            this.m_MainTrans.parent = trans;
            anim = this.m_MainObject.GetComponent<Animation>();
            if (anim != null) {
                this.m_MainAnim = new sysAnimation(anim);
            }

            if (!isIgnoreSub) {
                this.m_SubObject = isDuplicateSub ? GameObject.Instantiate(prefab) as GameObject : prefab;
                this.m_SubObject.name = "sub";
                this.m_SubTrans = this.m_SubObject.transform;
                this.m_SubTrans.parent = trans;
                anim = this.m_SubObject.GetComponent<Animation>();
                if (anim != null) {
                    this.m_SubAnim = new sysAnimation(anim);
                }
            }
        }

        /// <summary>
        /// Only drops the references; the GameObjects are not destroyed here.
        /// </summary>
        public virtual void Release()
        {
            this.m_MainObject = null;
            this.m_MainTrans = null;
            this.m_MainAnim = null;

            this.m_SubObject = null;
            this.m_SubTrans = null;
            this.m_SubAnim = null;
        }

        /// <summary>
        /// Swaps main and sub, animations included, then plays "ItemOut" on the new sub so the
        /// previous look animates out. Nothing happens while main is null. If sub was null
        /// beforehand, main becomes null and m_MainTrans keeps pointing at the transform now held
        /// as sub.
        /// </summary>
        public void Switch()
        {
            if (this.m_MainObject != null) {
                GameObject obj = this.m_MainObject;
                sysAnimation anim = this.m_MainAnim;
                this.m_MainObject = this.m_SubObject;
                this.m_MainAnim = this.m_SubAnim;
                this.m_SubObject = obj;
                this.m_SubAnim = anim;

                if (this.m_MainObject != null)
                {
                    this.m_MainTrans = this.m_MainObject.transform;
                }

                // The new sub is the old main, which was checked non-null above, so this transform
                // read always has an object.
                this.m_SubTrans = this.m_SubObject.transform;
                if (this.m_SubAnim != null) {
                    this.m_SubAnim.SetAnim("ItemOut");
                    this.m_SubAnim.Play();
                }
            }
        }

        public void StartMainAnim(string anmName)
        {
            if (this.m_MainAnim != null) {
                this.m_MainAnim.SetAnim(anmName);
                this.m_MainAnim.Play();
            }
        }

        public void StartSubAnim(string anmName)
        {
            if (this.m_SubAnim != null) {
                this.m_SubAnim.SetAnim(anmName);
                this.m_SubAnim.Play();
            }
        }

        public void UpdateMainAnim()
        {
            if (this.m_MainAnim != null) {
                this.m_MainAnim.Update();
            }
        }
        public void UpdateSubAnim()
        {
            if (this.m_SubAnim != null) {
                this.m_SubAnim.Update();
            }
        }

        /// <summary>
        /// A missing animation counts as finished, so StateIn_Main moves on at once for a model
        /// without one.
        /// </summary>
        public bool IsEndMainAnim()
        {
            if (this.m_MainAnim != null) {
                return this.m_MainAnim.IsEnd();
            }
            return true;
        }

        public bool IsEndSubAnim()
        {
            if (this.m_SubAnim != null) {
                return this.m_SubAnim.IsEnd();
            }
            return true;
        }

        /// <summary>
        /// True when there is no sub animation, or when the sub's current clip is "ItemOut" and has
        /// ended. StateMain_Main uses this to hide the outgoing copy's effect.
        /// </summary>
        public bool IsEndSubAnim(string anmName)
        {
            bool isEnd = true;
            if (this.m_SubAnim != null) {
                return (this.m_SubAnim.GetAnim() == "ItemOut" && this.m_SubAnim.IsEnd() == isEnd);
            }
            return true;
        }

        /// <summary>
        /// Empty here; DoubleEffect overrides it to release its effects.
        /// </summary>
        public virtual void Reset()
        {
        }

        public virtual void DisableDrawSub(){}

    }

    /// <summary>
    /// Adds one particle effect per model copy. Switch moves the playing effect from main to sub
    /// along with the models, and each effect's scale follows its copy's transform every frame.
    /// </summary>
    private class DoubleEffect : ObjectContainer
    {
        public sysEffect m_MainEffect = null;
        public sysEffect m_SubEffect = null;

        public DoubleEffect()
        {

        }

        /// <summary>
        /// Releases both effects before the base clears the model references.
        /// </summary>
        public override void Release()
        {
            if (this.m_MainEffect != null)
            {
                this.m_MainEffect.Release();
                this.m_MainEffect = null;
            }

            if (this.m_SubEffect != null)
            {
                this.m_SubEffect.Release();
                this.m_SubEffect = null;
            }

            base.Release();
        }

        /// <summary>
        /// Stops both effects with Stop(true) and forgets them without calling Release;
        /// StateDelete_Begin uses this when the item starts leaving.
        /// </summary>
        public void StopEffect()
        {
            if (this.m_MainEffect != null)
            {
                this.m_MainEffect.Stop(true);
                this.m_MainEffect = null;
            }

            if (this.m_SubEffect != null)
            {
                this.m_SubEffect.Stop(true);
                this.m_SubEffect = null;
            }
        }

        /// <summary>
        /// Copies each copy's local scale to its effect, so the effects grow and shrink with the
        /// animated model. A sub effect that reports itself invalid is dropped first, so a finished
        /// effect is not touched again.
        /// </summary>
        public void UpdateEffectScale()
        {
            if (this.m_MainEffect != null && this.m_MainTrans != null)
            {
                this.m_MainEffect.SetScl(this.m_MainTrans.localScale);
            }

            if (this.m_SubEffect != null)
            {
                if (!this.m_SubEffect.isValid)
                {
                    this.m_SubEffect = null;
                }

                if (this.m_SubEffect != null && this.m_SubTrans != null)
                {
                    this.m_SubEffect.SetScl(this.m_SubTrans.localScale);
                }
            }
        }

        /// <summary>
        /// Order matters here. The models swap first, so m_MainTrans already names the incoming
        /// copy when the new effect attaches to it. The old main effect is stopped and kept as sub
        /// so it can finish while the out animation plays.
        /// </summary>
        public void Switch(string effName)
        {
            Switch();

            if (this.m_MainEffect != null)
            {
                this.m_MainEffect.Stop();
                this.m_SubEffect = this.m_MainEffect;
                this.m_MainEffect = null;
            }

            this.m_MainEffect = appEffectFactory.Create(effName, this.m_MainTrans, true, false);
        }

        /// <summary>
        /// Unlike Release, this leaves the model references in place.
        /// </summary>
        public override void Reset()
        {
            if (this.m_MainEffect != null)
            {
                this.m_MainEffect.Release();
                this.m_MainEffect = null;
            }

            if (this.m_SubEffect != null)
            {
                this.m_SubEffect.Release();
                this.m_SubEffect = null;
            }
        }

        /// <summary>
        /// Hides only the outgoing effect; the sub model is left as it is.
        /// </summary>
        public override void DisableDrawSub()
        {
            if (this.m_SubEffect != null)
            {
                this.m_SubEffect.DrawDisable();
            }
        }

    }


    private const float APPEAR_DROP_TIME = 1.0f; // 出現時の落下移動時間
    /// <summary>
    /// Peak height of the toss in world units; Initialize derives the launch speed from it.
    /// </summary>
    private const float APPEAR_DROP_HEIGHT = 3.0f;
    /// <summary>
    /// Downward acceleration, used only by the toss motion.
    /// </summary>
    private const float ITEM_GRAVITY = 29.400002f;

    /// <summary>
    /// Index into m_Data's effect entries. It only grows, by one per change in StateMain_Main, and
    /// currentEffectInfo reads through it.
    /// </summary>
    private int m_ActiveEffectIdx = 0;  // 現在アクティブなQuestEffectData index.
    protected m.QuestData m_Data = null;
    protected sysEffect m_UiEffect = null;

    protected float m_AppearMoveElapse = 0.0f;  // 出現時の移動の計測.
    protected bool m_AppearMoving = false;  // 出現時の移動中か.

    protected float m_AppearLimitHeight = 0.0f; // 出現時のワールド空間におけるアイテムの床の高さ.

    /// <summary>
    /// Multiplied into the velocity on each bounce. The x of 0 stops sideways motion at the first
    /// landing, and the y of -0.3 turns a downward speed into an upward one at 30 percent, so -10
    /// becomes 3.
    /// </summary>
    private readonly Vector2 APPEAR_BOUND_RATE = new Vector2(0.0f, -0.3f); // 出現時の跳ねる際のYの逆向きの勢いのレート.

    protected int m_BoundNumNow = 0;    // 出現時の跳ねた回数の計測.
    protected bool m_IsFloorCheckedAppear = false;
    private Transform m_CacheTrans = null;

    /// <summary>
    /// Base position before any oscillation. finalPos adds m_MoveOffset to it, and the hit and
    /// touch checks read it directly.
    /// </summary>
    protected Vector3 m_Pos = Vector3.zero;  // 本来位置.
    public bool isEnableHit { get { return m_IsEnableHit; } }

    protected Vector3 m_MoveOffset = Vector3.zero;    // 移動オフセット.
    protected Vector3 m_AppearDestPos = Vector3.zero; // 出現時の行き先.
    protected Vector3 m_AppearMoveVel = Vector3.zero; // 出現時の移動速度.
    protected float m_AppearMoveTime = appItem.APPEAR_DROP_TIME;    // 出現時の移動時間.
    /// <summary>
    /// Bounces allowed before the toss ends; UpdateAppearMove compares m_BoundNumNow with it.
    /// </summary>
    protected int  m_BoundNumMax = 1;   // 出現時に跳ねる回数.
    public bool isEnd { get { return m_IsEnd; } }
    protected bool m_IsEnd = false;
    /// <summary>
    /// Guards Actuate so the reward is granted at most once, even though both the main and delete
    /// states call it while m_IsHit is set.
    /// </summary>
    private bool m_IsActuated = false;
    protected sysStateMachine m_State = new sysStateMachine();
    protected int m_MainStateId = -1;
    protected int m_DeleteStateId = -1;
    protected Transform trans { get { return m_CacheTrans; } }
    protected Vector3 finalPos { get { return m_Pos + m_MoveOffset; } }
    /// <summary>
    /// Set by SetupItemType when an entry has a change target. While it is set, StateMain_Main
    /// moves to the next entry once m_Elapse reaches m_ChangeTime.
    /// </summary>
    protected bool m_IsEnableChange = false;
    protected float m_Elapse = 0.0f;
    protected float m_ChangeTime = 0.0f;
    protected bool isStateMain { get { return m_MainStateId == this.m_State.GetCurrentState(); } }
    protected bool isStateDelete { get { return m_DeleteStateId == this.m_State.GetCurrentState(); } }
    protected m.QuestMoveType m_MoveType = m.QuestMoveType.Stay;
    private float m_MoveElapse = 0.0f;

    protected ObjectContainer m_ObjectContainer = null;

    protected bool m_IsHit = false;
    private appObject m_HitObject = null;
    private bool  m_IsEnableHit = false;
    protected sysHitBehaviourSphere2D m_HitSphere = null;
    /// <summary>
    /// Read only in _CheckHit; CheckTouch and the hit sphere use the controller's itemHitRadius
    /// instead.
    /// </summary>
    private float m_Radius = 0.5f;
    protected Vector3 m_HitOffset = Vector3.zero;
    protected Vector3 m_Intersection = Vector3.zero;

    /// <summary>
    /// Counts the SetupItemType calls that got past the null and empty checks.
    /// </summary>
    protected int m_ChangeCount = 0;

    /// <summary>
    /// The effect entry at m_ActiveEffectIdx, or null before data is loaded. SetupItemType and
    /// Actuate treat a null entry as the end of the chain.
    /// </summary>
    protected m.QuestData.EffectInfo currentEffectInfo
    {
        get
        {
            if (m_Data != null)
            {
                return m_Data[m_ActiveEffectIdx];
            }

            return null;
        }
    }

    protected virtual void Awake()
    {
        m_CacheTrans = this.transform;
    }

    /// <summary>
    /// A null prefab only logs a warning and leaves m_ObjectContainer null, which every later user
    /// checks for.
    /// </summary>
    protected virtual void SetAttachObj(GameObject prefab)
    {
        if (prefab == null)
        {
            appDebugMenu.LogWarning("Item EffectAttach >> prefab がnullです");
            return;
        }

        m_ObjectContainer = new DoubleEffect();
        m_ObjectContainer.SetAttachObj(prefab, trans, true, false);
    }

    public override void Initialize()
    {
    }

    /// <summary>
    /// Call order matters. The model is attached first so SetupItemType can switch effects on it,
    /// and the states are registered before the first RequestState. SetupHit runs last because it
    /// needs m_HitOffset from SetupItemType and may move m_Pos. An unknown itemType sets m_IsEnd so
    /// Update does nothing, but SetupHit still runs.
    /// </summary>
    public virtual void Initialize(GameObject prefab, string itemType, Vector3 pos, Vector3 dstOffset)
    {
        base.Initialize();

        this.SetAttachObj(prefab);

        // 回収フィールドの相対座標に変換
        Vector3 viewportPos = Camera.main.WorldToViewportPoint(pos);
        // Keeps the spawn inside the middle band of the screen height. A viewport y of 0.1 becomes
        // 0.3 and 0.9 becomes 0.7, mapped back to world space at the same depth; x is left alone.
        if (viewportPos.y < 0.3f)
        {
            viewportPos.y = 0.3f;
            pos = Camera.main.ViewportToWorldPoint(viewportPos);
        }
        else if (viewportPos.y > 0.7f)
        {
            viewportPos.y = 0.7f;
            pos = Camera.main.ViewportToWorldPoint(viewportPos);
        }

        trans.position = m_Pos = pos;

        //--------
        
        this.m_Data = m.GetQuestData(itemType);
        if (this.m_Data != null)
        {
            this.m_ActiveEffectIdx = 0;
            this.m_Elapse = 0.0f;

            this.SetupItemType(this.currentEffectInfo);
            this.m_MoveType = this.m_Data.GetMoveType();

            this.m_MoveOffset = Vector3.zero;
            // A non-zero x offset starts the toss. The x speed covers the offset in
            // APPEAR_DROP_TIME, so an offset of 2 over 1 second gives 2 units per second. The y
            // speed sqrt(2·g·h) peaks exactly APPEAR_DROP_HEIGHT above the start whatever g is. A
            // zero x offset skips the toss even if y or z are set.
            if (dstOffset.x != 0.0f)
            {
                this.m_AppearDestPos = m_Pos + dstOffset;
                this.m_AppearMoveTime = APPEAR_DROP_TIME;
                this.m_AppearMoveVel.x = dstOffset.x / this.m_AppearMoveTime;
                this.m_AppearMoveVel.y = Mathf.Sqrt(2.0f * ITEM_GRAVITY * APPEAR_DROP_HEIGHT);   // 高さは固定.

                this.m_AppearMoving = true;

                // First floor probe at the destination; if it finds nothing, UpdateAppearMove
                // keeps probing each frame.
                CalcAppearLimitHeight();
            }

            // Only the main and delete ids are kept, for isStateMain and isStateDelete; "in" is
            // reached by name alone.
            this.m_State.AddState("in",    new sysStateMachine.StateMethod(StateIn_Begin), new sysStateMachine.StateMethod(StateIn_Main), new sysStateMachine.StateMethod(StateIn_End));
            this.m_MainStateId   = this.m_State.AddState("main",  new sysStateMachine.StateMethod(StateMain_Begin), new sysStateMachine.StateMethod(StateMain_Main), new sysStateMachine.StateMethod(StateMain_End));
            this.m_DeleteStateId = this.m_State.AddState("delete",new sysStateMachine.StateMethod(StateDelete_Begin), new sysStateMachine.StateMethod(StateDelete_Main), new sysStateMachine.StateMethod(StateDelete_End));

            // A tossed item skips "in" and its intro animation, going straight to main while it
            // flies.
            if (this.m_AppearMoving)
            {
                if (this.m_ObjectContainer != null && this.m_ObjectContainer.m_MainAnim != null)
				{
                    this.m_ObjectContainer.m_MainAnim.Stop();
				}
                this.m_State.RequestState("main");
            }
            else
            {
                this.m_State.RequestState("in");
            }

            // Hits start disabled, so EnableHit must be called before CheckHit registers anything.
            // CheckTouch does not depend on this flag.
            DisableHit();
        }
        else
        {
            this.m_IsEnd = true;
        }

        SetupHit();
    }

    public override void Reset()
    {
        base.Reset();

        if (this.m_ObjectContainer != null)
        {
            this.m_ObjectContainer.Reset();
        }
    }
    
    /// <summary>
    /// m_HitSphere is released but the field itself is not cleared.
    /// </summary>
    public override void Release()
    {
        if (this.m_HitSphere != null)
        {
            this.m_HitSphere.Release();
        }

        if (this.m_ObjectContainer != null)
        {
            this.m_ObjectContainer.Release();
            this.m_ObjectContainer = null;
        }

        base.Release();
    }
    
    /// <summary>
    /// Each frame runs state logic first, which may change m_MoveOffset, then the toss updates
    /// m_Pos. Only after both is finalPos written, so the object shows this frame's values. Nothing
    /// runs before Initialize, while paused, or after m_IsEnd.
    /// </summary>
    private void Update()
    {
        if (!isInitialized)
        {
            return;
        }

        if (isPaused)
        {
            return;
        }

        if (isEnd)
        {
            return;
        }

        m_State.Update();

        if (m_AppearMoving)
        {
            UpdateAppearMove();
        }

        trans.position = finalPos;
        trans.localPosition = finalPos;

        DoubleEffect dblEffect = this.m_ObjectContainer as DoubleEffect;
        if (dblEffect != null)
        {
            dblEffect.UpdateEffectScale();
        }
    }

    /// <summary>
    /// Horizontal motion is linear and vertical motion falls under gravity. The velocity is copied
    /// before gravity is applied, so the position step uses the start-of-frame speed.
    /// </summary>
    private void UpdateAppearMove()
    {
        if (!this.m_IsFloorCheckedAppear)
        {
            CalcAppearLimitHeight(); // 移動中に床ができたり、床の上を移動する可能性があるので、ここでもう1回判定をとる。
        }

        // 横方向は直線で移動、縦方向は重力で落下の２ベクトルの合成の移動.
        float delta = sysTimerManager.DeltaTime;
        Vector3 vel = this.m_AppearMoveVel;
        this.m_AppearMoveVel.y -= appItem.ITEM_GRAVITY * delta;
        this.m_Pos += vel * delta;

        // Landing is tested only while falling, so the rising part of the arc can pass below the
        // floor height without stopping.
        if ((this.m_AppearMoveVel.y < 0.0f) && this.m_Pos.y <= this.m_AppearLimitHeight)
        {
            bool isFinMove = false;
            // Bounce example: landing at a y speed of -8 gives 2.4 upward and sets x to 0. The
            // next landing at about -2.4 gives 0.72, and so on until a speed under 0.1 ends the
            // motion. Once m_BoundNumNow reaches m_BoundNumMax, the item stops on its first
            // landing.
            if (this.m_BoundNumNow < this.m_BoundNumMax)
            {
                this.m_Pos.y = this.m_AppearLimitHeight;
                this.m_AppearMoveVel.x *= APPEAR_BOUND_RATE.x;
                if (Mathf.Abs(this.m_AppearMoveVel.x) < 0.1f)
                {
                    this.m_AppearMoveVel.x = 0.0f;
                }
                this.m_AppearMoveVel.y *= APPEAR_BOUND_RATE.y;
                if (Mathf.Abs(this.m_AppearMoveVel.y) < 0.1f)
                {
                    this.m_AppearMoveVel.y = 0.0f;
                    isFinMove = true;
                }
            }
            else
            {
                isFinMove = true;
            }

            if (isFinMove)
            {
                this.m_Pos.y = this.m_AppearLimitHeight;
                this.m_AppearMoving = false;
            }
        }
    }

    /// <summary>
    /// Probes straight down through m_AppearDestPos. With no floor, the limit falls back to world y
    /// 0 and the checked flag stays false.
    /// </summary>
    private void CalcAppearLimitHeight()
    {

        Vector3 intersection = Vector3.zero;
        this.m_AppearLimitHeight = 0.0f;
        if (this.CheckFloor(ref intersection, this.m_AppearDestPos, this.m_AppearDestPos))
        {
            this.m_AppearLimitHeight = intersection.y;
            this.m_IsFloorCheckedAppear = true;
        }
    }

    /// <summary>
    /// Applies one effect entry; a null entry or an empty changeDst ends the item through the
    /// delete state. Otherwise change is enabled. When the target's effect data exists, the effect
    /// switches and the hit offset and next change time are taken from it; if the lookup fails,
    /// m_ChangeTime keeps its previous value.
    /// </summary>
    protected virtual void SetupItemType(m.QuestData.EffectInfo effectInfo)
    {
        if (effectInfo == null)
        {
            RequestEnd();
            return;
        }

        string effectId = effectInfo.changeDst;

        if (string.IsNullOrEmpty(effectId))
        {
            RequestEnd();
            return;
        }

        this.m_IsEnableChange = true;

        //----------------

        m.QuestEffectData effectData = m.GetQuestEffectData(effectId);

        if (effectData != null)
        {
            DoubleEffect dblEffect = this.m_ObjectContainer as DoubleEffect;
            if (dblEffect != null)
            {
                dblEffect.Switch(effectData.GetEffectName());
            }

            this.m_HitOffset = effectData.GetOffset();

            this.m_ChangeTime = effectInfo.changeTime;
        }

        this.m_ChangeCount++;
    }

    /// <summary>
    /// Stops further changes; the current entry stays active.
    /// </summary>
    public void CancelChange()
    {
        this.m_IsEnableChange = false;
    }

    /// <summary>
    /// Moves only the base position; the transform follows on the next Update.
    /// </summary>
    public void SetPos(Vector3 pos)
    {
        this.m_Pos = pos;
    }

    /// <summary>
    /// Skips the request while already deleting, so the delete state is not begun again.
    /// </summary>
    protected void RequestEnd()
    {
        if (!this.isStateDelete)
        {
            this.m_State.RequestState("delete");
        }
    }

    /// <summary>
    /// Grants the reward described by data to target at pos. The recover and anger-recovery types
    /// show a flash, play a sound and return at once, skipping the condition step and level-up
    /// bonus below. Every other type reaches the condition update and, when a weapon level rose,
    /// the bonus drop.
    /// </summary>
    public static void ActuateItem(appItemParam.QuestEffectData data, appObject target, Vector3 pos)
    {
        if (data == null)
        {
            return;
        }

        if (target == null)
        {
            return;
        }

        // キャッシュに保存
        sysMonoSingleton<sysSecurityLog>.instance.AddItem(data);

        bool isDrawFlash = false;
        bool isLvUp = false;

        switch (data.GetEffectType())
        {
            case m.QuestEffectType.RECOVER:
                appUIPowerUpFlashController.AddLifeGainFlash(pos, data.GetIdToInt());
                appSoundManager.instance.PlaySE("powerUpItem");
                return;

            case m.QuestEffectType.ANGER_REC:
                appUIPowerUpFlashController.AddStrikeSaberFlash(pos, data.GetIdToInt());
                appSoundManager.instance.PlaySE("powerUpItem");
                return;

            case m.QuestEffectType.ZENNY:
                // The amount is truncated to int, so 49.9 adds 49 to both the registered and the
                // displayed coin totals.
                appCommon.instance.battleInfo.AddCoinReg((int)data.GetFloatAmt());
                appCommon.instance.battleInfo.AddCoinDisp((int)data.GetFloatAmt());
                break;

            case m.QuestEffectType.TREASURE: //-- 使わなくなったが一応残しておく
                Debug.LogError("未使用！！！！！使わないように！！！！！");
                break;

            case m.QuestEffectType.BUFFER:
                break;

            // 武器レベルアップ(剣)
            case m.QuestEffectType.WEAPON_LV_SWORD:
                {
                    appTeamPlayer player = appTeamManager.localPlayer;
                    if (player != null && player.operation != null)
                    {
                        appCommonParam.WeaponType weaponType = appCommonParam.WeaponType.SWORD;
                        // The flash decision is made before the level is added, so a weapon
                        // already at WEAPON_LV_MAX shows no flash. isLvUp comes from AddWeaponLv
                        // and drives the bonus below; the same pattern repeats for each weapon
                        // type.
                        isDrawFlash = player.operation.GetWeaponLv(weaponType) < appTeamPlayer.Operation.WEAPON_LV_MAX;
                        isLvUp = player.operation.AddWeaponLv(weaponType, (int)data.GetFloatAmt());
                        if (isDrawFlash)
                        {
                            appUIPowerUpFlashController.AddWeaponFlash(pos, weaponType,
                                player.operation.GetWeaponLv(weaponType) - 1);     // Lv.7アップすると8になるが、Flash上は7なので、1を引いている.
                        }
                    }
                }
                break;

            // 武器レベルアップ(斧)
            case m.QuestEffectType.WEAPON_LV_AX:
                {
                    appTeamPlayer player = appTeamManager.localPlayer;
                    if (player != null && player.operation != null)
                    {
                        appCommonParam.WeaponType weaponType = appCommonParam.WeaponType.AX;
                        isDrawFlash = player.operation.GetWeaponLv(weaponType) < appTeamPlayer.Operation.WEAPON_LV_MAX;
                        isLvUp = player.operation.AddWeaponLv(weaponType, (int)data.GetFloatAmt());
                        if (isDrawFlash)
                        {
                            appUIPowerUpFlashController.AddWeaponFlash(pos, weaponType,
                                player.operation.GetWeaponLv(weaponType) - 1);
                        }
                    }
                }
                break;

            // 武器レベルアップ(槍)
            case m.QuestEffectType.WEAPON_LV_SPEAR:
                {
                    appTeamPlayer player = appTeamManager.localPlayer;
                    if (player != null && player.operation != null)
                    {
                        appCommonParam.WeaponType weaponType = appCommonParam.WeaponType.SPEAR;
                        isDrawFlash = player.operation.GetWeaponLv(weaponType) < appTeamPlayer.Operation.WEAPON_LV_MAX;
                        isLvUp = player.operation.AddWeaponLv(weaponType, (int)data.GetFloatAmt());
                        if (isDrawFlash)
                        {
                            appUIPowerUpFlashController.AddWeaponFlash(pos, weaponType,
                                player.operation.GetWeaponLv(weaponType) - 1);
                        }
                    }
                }
                break;

            // 武器レベルアップ(投擲)
            case m.QuestEffectType.WEAPON_LV_THROW:
                {
                    appTeamPlayer player = appTeamManager.localPlayer;
                    if (player != null && player.operation != null)
                    {
                        appCommonParam.WeaponType weaponType = appCommonParam.WeaponType.THROW;
                        isDrawFlash = player.operation.GetWeaponLv(weaponType) < appTeamPlayer.Operation.WEAPON_LV_MAX;
                        isLvUp = player.operation.AddWeaponLv(weaponType, (int)data.GetFloatAmt());
                        if (isDrawFlash)
                        {
                            appUIPowerUpFlashController.AddWeaponFlash(pos, weaponType,
                                player.operation.GetWeaponLv(weaponType) - 1);
                        }
                    }
                }
                break;

            // 武器レベルアップ(魔法)
            case m.QuestEffectType.WEAPON_LV_MAGIC:
                {
                    appTeamPlayer player = appTeamManager.localPlayer;
                    if (player != null && player.operation != null)
                    {
                        appCommonParam.WeaponType weaponType = appCommonParam.WeaponType.MAGIC;
                        isDrawFlash = player.operation.GetWeaponLv(weaponType) < appTeamPlayer.Operation.WEAPON_LV_MAX;
                        isLvUp = player.operation.AddWeaponLv(weaponType, (int)data.GetFloatAmt());
                        if (isDrawFlash)
                        {
                            appUIPowerUpFlashController.AddWeaponFlash(pos, weaponType,
                                player.operation.GetWeaponLv(weaponType) - 1);
                        }
                    }
                }
                break;

            // 武器レベルアップ(弓)
            case m.QuestEffectType.WEAPON_LV_BOW:
                {
                    appTeamPlayer player = appTeamManager.localPlayer;
                    if (player != null && player.operation != null)
                    {
                        appCommonParam.WeaponType weaponType = appCommonParam.WeaponType.BOW;
                        isDrawFlash = player.operation.GetWeaponLv(weaponType) < appTeamPlayer.Operation.WEAPON_LV_MAX;
                        isLvUp = player.operation.AddWeaponLv(weaponType, (int)data.GetFloatAmt());
                        if (isDrawFlash)
                        {
                            appUIPowerUpFlashController.AddWeaponFlash(pos, weaponType,
                                player.operation.GetWeaponLv(weaponType) - 1);
                        }
                    }
                }
                break;

            // 武器レベルアップ(大砲)
            case m.QuestEffectType.WEAPON_LV_CANNON:
                {
                    appTeamPlayer player = appTeamManager.localPlayer;
                    if (player != null && player.operation != null)
                    {
                        appCommonParam.WeaponType weaponType = appCommonParam.WeaponType.CANNON;
                        isDrawFlash = player.operation.GetWeaponLv(weaponType) < appTeamPlayer.Operation.WEAPON_LV_MAX;
                        isLvUp = player.operation.AddWeaponLv(weaponType, (int)data.GetFloatAmt());
                        if (isDrawFlash)
                        {
                            appUIPowerUpFlashController.AddWeaponFlash(pos, weaponType,
                                player.operation.GetWeaponLv(weaponType) - 1);
                        }
                    }
                }
                break;
        } // end switch

        // The condition is evaluated against the target's element, and its result is applied
        // immediately.
        if (data.GetCondition() != null)
        {
            appConditionProcessor.Result processor = data.GetCondition().Update(target.elementBase);
            if (processor != null)
            {
                processor.UpdateImmidiate();
            }
        }

        if (isLvUp)
        {
            // Lv up effect
            appEffectFactory.Create("Eff_attackup_bonus", pos);

            int coinNum = 0;
            int shardNum = 0;
            // Random.Range with ints excludes the upper bound, so rand runs 0 to 99. Values 0 to
            // 19 give a 20 percent chance of 3 crystal shards; the other 80 percent give 200
            // coins.
            int rand = Random.Range(0, 100);
            if (rand < 20)
            {
                shardNum = 3;
                appNetworkElement.DataItem drop = default(appNetworkElement.DataItem);
                drop.item_id = 0;
                drop.item_type = (int)appNetworkElement.DataForQuest.DropType.CRYSTALSHARD;
                drop.cnt = shardNum;
                prm.BattleInfo battleInfo = appCommon.instance.battleInfo;
                if (battleInfo != null)
                {
                    battleInfo.AddDropItemData(drop);
                    battleInfo.AddCrystalShardReg(shardNum);
                }
            }
            else
            {
                coinNum = 200;
                appNetworkElement.DataItem drop = default(appNetworkElement.DataItem);
                drop.item_id = 0;
                drop.item_type = (int)appNetworkElement.DataForQuest.DropType.ZENNY;
                drop.cnt = coinNum;
                prm.BattleInfo battleInfo = appCommon.instance.battleInfo;
                if (battleInfo != null)
                {
                    battleInfo.AddDropItemData(drop);
                    battleInfo.AddCoinReg(coinNum);
                }
            }

            // The factory gets whichever of coinNum or shardNum was set, the other being 0, and
            // collects itself automatically.
            appDropItemFactory factory = appDropItemManager.instance.CreateFactory(coinNum, shardNum);
            if (factory != null)
            {
                factory.Initialize(pos);
                factory.setAutoCollect = true;
            }
        }
    }


    /// <summary>
    /// OPERATE
    /// </summary>
    public virtual void Actuate()
    {
        if (m_IsActuated)
        {
            return;
        }
        m_IsActuated = true;

        // Grants the current entry's reward. When the chain has run past its last entry in the
        // delete state, the entry before it is used, so an item touched while disappearing still
        // pays out. Either way the item is then sent to delete.
        if (this.currentEffectInfo != null)
        {
            appItemParam.QuestEffectData data = appItemParam.GetQuestEffectData(this.currentEffectInfo.changeDst);
            ActuateItem(data, this.m_HitObject, this.m_Pos);
            CreateGetEffect(data);
        }
        else
        {
            if (this.isStateDelete && m_ActiveEffectIdx > 0)
            {
                m.QuestData.EffectInfo prevEffectInfo = this.m_Data[m_ActiveEffectIdx - 1];
                if (prevEffectInfo != null)
                {
                    appItemParam.QuestEffectData data = appItemParam.GetQuestEffectData(prevEffectInfo.changeDst);
                    ActuateItem(data, this.m_HitObject, this.m_Pos);
                    CreateGetEffect(data);
                }
            }
        }

        RequestEnd();
    }

    /// <summary>
    /// A name containing "UI_" is spawned through the UI factory from the 3D position and kept in
    /// m_UiEffect for StopUiEffect. Any other name becomes a plain world effect at finalPos.
    /// </summary>
    public void CreateGetEffect(m.QuestEffectData effectData)
    {
        if (effectData == null)
        {
            return;
        }

        string effName = effectData.GetGainEffect();
        if (!string.IsNullOrEmpty(effName))
        {
            if (effName.Contains("UI_"))    // UIエフェクト.
            {
                m_UiEffect = appUiEffectFactory.CreateFrom3D(effName, finalPos);
            }
            else
            {
                appEffectFactory.Create(effName, finalPos);
            }
        }
    }

    //------------------------------------------------------------------
    // ヒット
    //------------------------------------------------------------------

    private void SetupHit()
    {
        // ヒット情報生成.
        sysHitObjectSphere2D hitObj = new sysHitObjectSphere2D();
        // Builds the 2D hit sphere on the item category with an item mask, the controller's radius
        // and the entry's hit offset, then pushes the item away from other items.
        hitObj.SetName("body");
        hitObj.SetCategory(sysHitObject.Category.ITEM);
        hitObj.AddMask(sysHitObject.Category.ITEM);

        // ステージごとの情報を指定する
        hitObj.SetRadius(appItemController.instance.itemHitRadius);
        hitObj.SetOffset(this.m_HitOffset);

        // ヒットコンテナ生成.
        this.m_HitSphere = base.gameObject.AddComponent<sysHitBehaviourSphere2D>();
        this.m_HitSphere.AddHit(hitObj);
        this.m_HitSphere.Initialize(appItemController.instance.hitController);
        this.m_HitSphere.EnableHit();
        this.m_HitSphere.Calc(base.transform.position, base.transform.rotation, false);

        // 絨毯を敷いたような状態になったら終わり.
        int num = 0;
        // Repeats while each pass still finds an overlap, up to hitCheckMax passes, so a crowded
        // field stops searching instead of looping forever.
        int hitCheckMax = appItemController.instance.hitCheckNumMax;

        // アイテム配置の範囲から、アイテム同士が重ならない範囲にする
        Vector3 originPos = base.transform.position;
        bool isHit = false;
        do
        {
            isHit = false;
            sysHitController.Result[] res = new sysHitController.Result[1];
            int hitNum = appItemController.instance.hitController.HitChecks(this.m_HitSphere.hit as sysHitObjectSphere2D, ref res);
            if (hitNum > 0)
            {
                // Among the overlaps, it picks the resolved position whose other object lies
                // closest to the original spawn, compared by squared distance.
                float dist = float.MaxValue;
                int minIdx = -1;
                // 中心から近い補正先を採用する
                for (int i = 0; i < hitNum; ++i)
                {
                    Vector3 dpos = res[i].obj.GetPos() - originPos;
                    if (dist > dpos.sqrMagnitude)
                    {
                        dist = dpos.sqrMagnitude;
                        minIdx = i;
                    }
                }

                if (minIdx != -1)
                {
                    this.m_Pos = res[minIdx].result.pos;

                    // あたり判定矩形範囲内に補正する
                    Rect area = appItemController.instance.GetHitRangeRect();
                    // A resolved position outside the allowed rect is replaced by a random point
                    // inside it. The sphere is then recomputed there, and another pass checks for
                    // overlap.
                    if (!area.Contains(this.m_Pos))
                    {
                        this.m_Pos.x = Random.Range(area.xMin, area.xMax);
                        this.m_Pos.y = Random.Range(area.yMin, area.yMax);
                    }

                    this.m_HitSphere.Calc(this.m_Pos, true);
                    isHit = true;
                }
            }

            ++num;
        } while (isHit && num < hitCheckMax);
        // Only the transform is written here; Update writes finalPos on the next frame.
        this.transform.position = this.m_Pos;
    }
    
    public void EnableHit()
    {
        m_IsEnableHit = true;
    }

    public void DisableHit()
    {
        m_IsEnableHit = false;
    }

    /// <summary>
    /// Registers at most one hit. Once m_IsHit is set, later targets are ignored, and
    /// StateMain_Main calls Actuate with the stored object.
    /// </summary>
    public void CheckHit(appObject target)
    {
        if (!isEnableHit)
        {
            return;
        }

        if (m_IsHit)
        {
            return;
        }

        if (_CheckHit(target))
        {
            m_IsHit = true;
            m_HitObject = target;
        }
    }

    /// <summary>
    /// 特定運点とのヒットチェック.
    /// </summary>
    protected virtual bool _CheckHit(appObject target)
    {
        if (target == null)
        {
            return false;
        }

        Vector3 touchPos = target.GetPos();

        // Uses the same offset position the item draws at, plus the entry's hit offset. The target
        // counts as a sphere of radius 1 against m_Radius, and the contact point is kept in
        // m_Intersection.
        Vector3 myPos = m_Pos + m_HitOffset + m_MoveOffset;

        return sysMath.SphereHit(out m_Intersection, ref touchPos, 1.0f, ref myPos, m_Radius);
    }

    /// <summary>
    /// 座標と床の判定.
    /// </summary>
    /// <param name="intersection">オブジェクトと地面の交点.</param>
    /// <param name="orgPos">2点間の判定の始点.</param>
    /// <param name="orgPosNext">2点間の判定の終点.</param>
    /// <returns>交差判定があったか.</returns>
    public bool CheckFloor(ref Vector3 intersection, Vector3 orgPos, Vector3 orgPosNext)
    {
        // 座標補正無しチェック.
        Vector3 pos = orgPos;
        Vector3 posNext = orgPosNext;

        // 戻り値用のプレイヤーの交点と床の座標の貫通の深さの初期化.
        intersection = orgPosNext;

        // The floor query goes through the default layer's hit controller.
        appObjectLayer layer = null;
        if (layer == null)
        {
            layer = appObjectLayer.defaultLayer;
        }

        if (layer != null && layer.hitController != null)
        {
            sysHitObject[] items = new sysHitObject[2];
            const float RAY_DISTANCE = 100.0f; // きめうち値.
            // Extends the segment 100 units above the start and 100 below the end, so a floor is
            // found even when the points lie inside or under it.
            pos.y += RAY_DISTANCE;
            posNext.y -= RAY_DISTANCE;
            int hitCount = layer.hitController.GeoHitCheckFloors(sysHitObject.Category.PROJECTILE, sysHitObject.Category.STAGE, pos, posNext, ref items);

            // Of the floors hit, the one with the lowest intersection y is taken. With no hit,
            // intersection keeps orgPosNext and false is returned.
            if (hitCount > 0)
            {
                // 最も近い交差を与える床obj番号とその Y を探す.
                float nearest = float.MaxValue;
                int nearest_obj = 0;
                for (int i = 0; i < hitCount; i++)
                {
                    sysHitObject.Result result = items[i].result;
                    if (nearest > result.intersection.y)
                    {
                        nearest = result.intersection.y;
                        nearest_obj = i;
                    }
                }

                // プレイヤーの交点と床の座標の貫通の深さを戻り値用の変数に格納.
                intersection = items[nearest_obj].result.intersection;

                return true;
            }
        }

        return false;
    }

    //================================================================================
    // スマホイベント
    //================================================================================

    public bool CheckTouch(Vector2 touchPos)
    {
        // No touch registers while the game-over, clear or continue state is up, nor after a hit
        // or the end.
        appGameMainView gameMainView = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMainView;
        if (gameMainView != null)
        {
            if (appGameMainView.IsGameOver() ||
                gameMainView.IsGameClear() ||
                gameMainView.IsGameContinue())
            {
                return false;
            }
        }
        if (this.m_IsHit)
        {
            return false;
        }

        if (this.m_IsEnd)
        {
            return false;
        }

        // Only main and delete accept touches, so an item still playing its intro ignores them.
        // Squared XY distances are compared: with a radius of 0.5, a touch 0.4 away (0.16 ≤ 0.25)
        // counts and one 0.6 away does not. The local leader becomes the hit object that Actuate
        // passes on.
        if (this.isStateMain || this.isStateDelete)
        {
            Vector2 pos = m_Pos;
            float dist = (pos - touchPos).sqrMagnitude;
            float radius = appItemController.instance.itemHitRadius;
            if (dist <= radius * radius)
            {
                m_IsHit = true;
                m_HitObject = appTeamManager.localPlayer.GetLeaderMember().GetObject();

                // The item's sound plays only when the leader's object is on the default layer.
                if (m_HitObject != null && m_HitObject.IsDefaultLayer())
                {
                    string seId = m_Data.GetSeId();
                    if (!string.IsNullOrEmpty(seId))
                    {
                        appSoundManager.instance.PlaySE(m_Data.GetSeId());
                    }
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stops and hides the UI gain effect and refreshes its display at once; the reference is kept.
    /// </summary>
    public void StopUiEffect()
    {
        if (m_UiEffect != null)
        {
            m_UiEffect.Stop();
            m_UiEffect.DrawDisable();
            m_UiEffect.UpdateDisp();
        }
    }

    //================================================================================
    // ステート処理
    //================================================================================

    protected virtual void StateIn_Begin(sysStateMachine state)
    {
        if (m_ObjectContainer != null)
        {
            m_ObjectContainer.StartMainAnim("ItemIn");
        }
    }

    /// <summary>
    /// Waits for the intro animation, then requests main. With no container or no animation, it
    /// moves on in the first frame.
    /// </summary>
    protected virtual void StateIn_Main(sysStateMachine state)
    {
        if (m_ObjectContainer != null)
        {
            m_ObjectContainer.UpdateMainAnim();
            if (!m_ObjectContainer.IsEndMainAnim())
            {
                return;
            }
        }

        m_State.RequestState("main");
    }

    protected virtual void StateIn_End(sysStateMachine state)
    {
    }

    protected virtual void StateMain_Begin(sysStateMachine state)
    {
    }

    protected virtual void SubDrawDisable()
    {
        if (this.m_ObjectContainer != null)
        {
            this.m_ObjectContainer.DisableDrawSub();
        }
    }

    /// <summary>
    /// In main, a pending hit actuates and skips the rest of the frame. Otherwise the animations
    /// tick and the outgoing effect is hidden once its out animation ends. Then the change timer
    /// advances and the oscillation offset is recomputed.
    /// </summary>
    protected virtual void StateMain_Main(sysStateMachine state)
    {
        if (m_IsHit)
        {
            Actuate();
            return;
        }

        if (m_ObjectContainer != null)
        {
            m_ObjectContainer.UpdateMainAnim();
            m_ObjectContainer.UpdateSubAnim();
            if (m_ObjectContainer.IsEndSubAnim("ItemOut"))
            {
                SubDrawDisable();
            }
        }

        float delta = sysTimerManager.DeltaTime;

        // アイテム変化.
        if (m_IsEnableChange)
        {
            // m_Elapse is not reset on a change, so each entry's changeTime is compared with the
            // time since Initialize. Times of 2 and 5 switch at 2 s and 5 s.
            m_Elapse += delta;
            if (m_Elapse >= m_ChangeTime)
            {
                m_ActiveEffectIdx++;
                // If the new entry is null or has no change target, SetupItemType requests delete.
                SetupItemType(currentEffectInfo);
            }
        }

        // アイテム移動.
        if (m.IsMove(m_MoveType))
        {
            m_MoveElapse += delta;

            float moveTime = m_Data.GetMoveTime();
            // Wraps the elapsed time into one period by subtraction, keeping the overshoot so the
            // motion stays smooth.
            if (m_MoveElapse >= moveTime)
            {
                m_MoveElapse -= moveTime;
            }

            // One sine cycle per moveTime with an amplitude of half GetMoveDist, so the total
            // swing equals the distance. With moveTime 2 and 0.5 s elapsed, the parameter is 0.25,
            // the angle 90 degrees and the offset dist/2. Other move types leave the offset at
            // zero.
            float moveParameter = m_MoveElapse / moveTime;
            float angle = 360.0f * moveParameter;
            float offset = Mathf.Sin(angle * Mathf.Deg2Rad) * m_Data.GetMoveDist() * 0.5f;

            m_MoveOffset = Vector3.zero;
            switch (m_MoveType)
            {
                case m.QuestMoveType.HorizontalMove: m_MoveOffset.x = offset; break;
                case m.QuestMoveType.VerticalMove: m_MoveOffset.y = offset; break;
            }
        }
    }

    protected void StateMain_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// Stops both effects as the item starts leaving.
    /// </summary>
    protected virtual void StateDelete_Begin(sysStateMachine state)
    {
        DoubleEffect dblEffect = this.m_ObjectContainer as DoubleEffect;
        if (dblEffect != null)
        {
            dblEffect.StopEffect();
        }
    }

    /// <summary>
    /// Actuates if the hit arrived after the switch to delete, then marks the item ended, so Update
    /// stops after this single delete frame.
    /// </summary>
    protected virtual void StateDelete_Main(sysStateMachine state)
    {
        if (m_IsHit)
        {
            Actuate();
        }
        
        m_IsEnd = true;
    }

    protected void StateDelete_End(sysStateMachine state)
    {
    }

}

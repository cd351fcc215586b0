/*
 * Extends the start action with an effect spawned on the owner and a delay before the start
 * animation. OnBegin runs the base entrance, spawns the named effect and, for a positive delay,
 * pauses the animation. Update plays the roar or appear animation once m_Timer reaches
 * TimeStartAnim. After that it ends like the base: once the animation finishes, displayed bosses
 * get hits enabled and NUT is requested.
 */
using UnityEngine;

//----------------------------------------------------------------
/*!
	@brief	登場行動
*/
public class appBossAction_StartInEffect : appBossAction_Start
{
    protected readonly string EffectName;   // 開始演出に利用するエフェクトの名前
    protected readonly float TimeStartAnim; // 開始演出アニメを有効にするまでの時間

    protected bool m_CreatedEffect;
    protected bool m_PlayedAnim;

    public appBossAction_StartInEffect( appChara owner, string effectName, float startTime )
    : base( owner )
    {
        this.EffectName     = effectName;
        this.TimeStartAnim  = startTime;
    }

    //! 初期化
    public override bool Initialize(
        sysActionController controller
    )
    {
        if( !base.Initialize( controller ) ) {
            return( false );
        }

        return( true );
    }

    //! 解放
    public override void Release()
    {
        base.Release();
    }   

    /// <summary>
    /// base.Update is not called, because its shown body would run the animation-end check
    /// regardless of the delay.
    /// </summary>
    public override void Update()
    {
        this.UpdateActionHelp();

        this.UpdateAdditionalProcess();

        // 開始演出アニメをまだ再生していない場合
        if( !this.m_PlayedAnim ) {
            if( this.m_Timer >= TimeStartAnim ) {
                string startActionAnim = appCharaAnim.ROAR;     // 咆哮
                
                if( this.m_Owner is appCharaBossActGrp ) {
                    startActionAnim = "appear";     // NOTE: 専用アニメーション
                }
                this.m_Owner.PlayAnim( startActionAnim );

                this.m_PlayedAnim = true;
            }
            // While waiting, the end check is skipped, so the action cannot leave for NUT before
            // the start animation has been played.
            return;
        }

        bool isAnimEnd = false;
        
        if( this.m_Owner.IsAnimEnd() ) {
            isAnimEnd = true;
        }
        else if ( m_Owner.animation.GetAnim() == string.Empty ) {
             isAnimEnd = true;
        }
        
        if( isAnimEnd ) {
            appCharaBoss boss = this.m_Owner as appCharaBoss;
            if( boss != null && boss.isEnableDisp ) {
                this.m_Owner.SetDamageHitEnable( true );
                this.m_Owner.SetAttackHitEnable( true );
            }
    
            this.m_Owner.RequestAction( appCharaAction.Type.NUT );
        }
    }

    
    public override void OnBegin()
    {
        base.OnBegin();

        this.m_CreatedEffect = false;
        this.m_PlayedAnim = false;

        // 演出エフェクト生成
        if( !string.IsNullOrEmpty( this.EffectName ) ) {
            appEffectFactory.Create( this.EffectName, this.m_Owner.gameObject.transform, true, false );
        }
        this.m_CreatedEffect = true;

        // 開始演出アニメ再生待機時間が存在する場合はそれを適用しておく
        if( 0.0f < this.TimeStartAnim ) {
            this.m_Owner.PauseAnim( true );
        }
        else {
            this.m_PlayedAnim = true;
        }
    }
};

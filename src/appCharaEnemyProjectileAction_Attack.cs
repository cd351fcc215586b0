/*
 * Runs a projectile enemy's attack in three phases. OnBegin sets the attack info, plays the roar
 * animation, raises the attack gambit event and starts in WAIT_READY. After the roar, the enemy
 * waits for its projectile to stop and then plays the attack animation. Without a projectile it
 * goes straight to END. After the attack animation, END counts time up to the attack interval and
 * then requests idle. Animation events launch the projectile and apply hit stop. SendAction sends
 * the position and the facing as a bool to other clients.
 */
using UnityEngine;

public class appCharaEnemyProjectileAction_Attack : appCharaAction
{
	protected enum Phase
	{
		WAIT_READY = 0,
		ATTACK,
		END,
	}
	
	/// <summary>
	/// The attack parameters are looked up with this id, both for the attack info and for the END
	/// interval.
	/// </summary>
	protected string m_AttackId = appObject.ATTACKID;
	
	// 攻撃終了之での猶予時間
	protected float m_AtkEndElapse;
	
	// 内部フェーズ
	protected Phase m_Phase;
	
	// Constructor/Destructor
	public appCharaEnemyProjectileAction_Attack( appChara owner ) : base( "attack", appCharaAction.Type.ATTACK, owner )
	{
	}
	public appCharaEnemyProjectileAction_Attack( string name, appCharaAction.Type type, appChara owner ) : base( name, type, owner )
	{
	}
	
	// Member Functions
	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize( controller ) ) {
			return false;
		}
		return true;
	}
	public override void Release()
	{
		base.Release();
	}
	
	public override void Update()
	{
		base.Update();

		// Fetched on every frame, but only the END phase reads it.
		appObject.AttackParam attackParam = m_Owner.GetAttackParam( m_AttackId );
		
		switch( m_Phase ) {
			case Phase.WAIT_READY:
			{
				// Each check waits for the roar animation to finish. With a projectile that is
				// still moving, the phase stays in WAIT_READY and checks again on the next frame.
				if (m_Owner.IsAnimEnd ()) {
					// 攻撃可能になるまで待ち
					if (IsAttackReady ()) {
						// アニメーション再生
						string anim = appCharaAnim.ATTACK;
						m_Owner.PlayAnim (anim);
						
						// 内部フェーズ更新
						m_Phase = Phase.ATTACK;
					
						// 内部タイマー初期化
						m_Timer = 0f;
					} else {
						// 攻撃不可能な場合は即終了
						if (m_Owner.projectile == null) {
							// Without a projectile the attack is skipped, but the END interval
							// still applies.
							m_AtkEndElapse = 0f;
							m_Phase = Phase.END;
							m_Owner.PlayAnim (appCharaAnim.NUT);
						}
					}
				}
			}
				break;
			
			case Phase.ATTACK: 
			{
				// The attack animation must finish before the cooldown starts.
				if( m_Owner.IsAnimEnd() ){
					m_AtkEndElapse = 0f;
					m_Phase = Phase.END;
					m_Owner.PlayAnim( appCharaAnim.NUT );
				}
			}
			break;
		
		case Phase.END:
				{
					// For example, an interval of 0.5 with a DeltaTime of about 0.016 keeps the
					// enemy in END for roughly 32 frames before idle is requested.
					m_AtkEndElapse += sysTimerManager.DeltaTime;
					if (attackParam.param.interval <= m_AtkEndElapse) {
						m_Owner.RequestAction (appCharaAction.Type.NUT);
				}
			}
			break;
		}
	}
	
	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeTo( actionType ) ) {
			return false;
		}
		
		return true;
	}
	
	public override bool IsActionChangeFrom( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeFrom( actionType ) ) {
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Ready only when a projectile exists and reports that it has stopped.
	/// </summary>
	protected bool IsAttackReady()
	{
		if (m_Owner.projectile != null) {
			return m_Owner.projectile.isCurrentStop;
		}

		return false;
	}
	
	public override void OnBegin()
	{
		base.OnBegin();
		
		// 攻撃情報設定
		m_Owner.ClearAttackInfo();
		m_Owner.SetAttackInfo( appObject.DamageType.NORMAL, m_Owner.GetAttackParam( m_AttackId ), m_Owner.attackHit );

		// 突進受付アニメ再生
		string anim = appCharaAnim.ROAR;
		m_Owner.PlayAnim( anim );
		
		// 攻撃アクション開始イベント
		m_Owner.element.OnGambitEvent( appGambitCondition.Type.OBJECT_ATTACK );
		
		m_Phase = Phase.WAIT_READY;
	}
	
	public override void OnEnd()
	{
		base.OnEnd();
	}

	//
	// アニメーション毎の処理
	public override void OnAnimation(sysAnimationEvent.Action action)
	{
		if (m_Owner.projectile != null){
			m_Owner.projectile.RequestOuter();

			//ステータスで設定されている入力硬直フレームからヒットストップを掛ける
			string atk_frame = action.valueList.GetFieldString("var1");
			// The "var1" field is read as text and parsed into a hit stop amount. A negative value
			// is clamped to zero.
			float hit_stop = float.Parse(atk_frame);
			if(hit_stop <= 0.0f){
				hit_stop = 0.0f;
			}
			
			m_Owner.SetHitStop(hit_stop);
		}
	}

	//
	// アクションを他クライアントへ送信する
	public override void SendAction () {
		//forcedRightを送信すると相手の向きによって間違った方に行ってしまうため修正
		appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType, m_Owner.GetBaseObjectLayerPos(), (m_Owner.GetDispDirc().x > 0)? true : false );
	}
}

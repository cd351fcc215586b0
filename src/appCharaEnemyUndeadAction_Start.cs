/*
 * Wake-up action for Undead enemies. On begin it fires OBJECT_APPEAR, plays the corpse animation
 * and turns off damage hits, then waits in RequestWait until the owner's wake flag is set. It then
 * revives the owner, plays the roar and requests NUT when the roar ends. On end it clears the wake
 * flag and turns damage hits back on.
 */
using UnityEngine;

//======================================================================
// Undeadの起動アクション
//======================================================================
public class appCharaEnemyUndeadAction_Start : appCharaAction
{
	enum Phase
	{
		RequestWait,	// 起動待ち
		Animation,		// アニメーション中
		End,			// 終了
	}

	//==============================
	// メンバ

	private Phase			m_Phase;
	private appCharaEnemyUndead m_OwnerUndead;

	//==============================
	// プロパティ

	//==============================
	// 関数

	//--------------------
	// コンストラクタ
	public appCharaEnemyUndeadAction_Start( appChara owner ) : base( "roar", appCharaAction.Type.START, owner ){}
	
	//--------------------
	// 初期化
	public override bool Initialize( sysActionController controller )
	{
		if( false == base.Initialize( controller ) ){ return false; }
		
		return true;
	}

	//--------------------
	// 解放
	public override void Release()
	{
		base.Release();
	}

	//--------------------
	// 更新
	public override void Update()
	{
		base.Update();
		
		switch( m_Phase )
		{
		case Phase.RequestWait:	// 起動待ち
			// An owner that is not an appCharaEnemyUndead leaves m_OwnerUndead null and skips the
			// wait, waking at once.
			if( null != m_OwnerUndead && m_OwnerUndead.isRequestWakeup == false )
			{
				return;
			}
			m_Owner.SetRevive();
			m_Owner.PlayAnim( "roar" );
			m_Phase = Phase.Animation;
			break;
		case Phase.Animation:	// アニメーション中
			if( m_Owner.IsAnimEnd() )
			{
				m_Owner.RequestAction( appCharaAction.Type.NUT );
				// The End phase does nothing further, so NUT is requested only once.
				m_Phase = Phase.End;
			}
			break;
		case Phase.End:	// 終了
			break;
		}
	}

	//--------------------
	// 条件
	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{	
		// Falling cannot interrupt the corpse or roar phases.
		if( actionType == appCharaAction.Type.FALL ){
			return false;
		}
		return base.IsActionChangeTo( actionType );
	}

	//--------------------
	// 条件
	public override bool IsActionChangeFrom( appCharaAction.Type actionType )
	{
		return base.IsActionChangeFrom( actionType );
	}
	
	public override bool IsUpdatePause()
	{
		return false;
	}
	
	//--------------------
	// 開始
	public override void OnBegin()
	{
		base.OnBegin();
		m_Owner.element.OnGambitEvent( appGambitCondition.Type.OBJECT_APPEAR );

		// Cached on each begin; it is null when the owner is another chara type.
		m_OwnerUndead = m_Owner as appCharaEnemyUndead;

		m_Phase = Phase.RequestWait;
		m_Owner.PlayAnim( "corpse" );
		
		// 攻撃を受けないようにする
		m_Owner.SetDamageHitEnable( false );
	}
	
	//--------------------
	// 終了
	public override void OnEnd()
	{
		base.OnEnd();

		// リクエスト解除
		if( null != m_OwnerUndead )
		{
			// Clearing the flag here means the next START, after another death, waits for a new
			// request.
			m_OwnerUndead.ResetRequestWakeup();
		}
		m_Owner.SetDamageHitEnable( true );
	}
}

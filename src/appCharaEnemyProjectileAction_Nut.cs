/*
 * Idle action for projectile enemies. On begin it starts the idle animation unless that animation
 * is already playing. On each frame, unless actions are paused, it asks the owner for an attack
 * action whenever the operation type is not STOP.
 */
using System;
using UnityEngine;

/*
	モンスター待機
*/
public class appCharaEnemyProjectileAction_Nut : appCharaAction
{
	// Constructor/Destructor
	public appCharaEnemyProjectileAction_Nut( appChara owner ) : base( "nut", appCharaAction.Type.NUT, owner )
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

		// While actions are paused the enemy only idles, and no attack is requested.
		if( m_Owner.IsActionPause() ) {
			// 自ギミック以外のとき、行動を抑制する
			return;
		}

		// 操作タイプが停止でなければ、攻撃行動リクエスト
		if( m_Owner.element.GetOperationType() != appObject.OperationType.STOP ) {
			// RequestAttackAction decides whether an attack starts. On false, the enemy stays idle
			// and tries again next frame.
			if( m_Owner.RequestAttackAction() ) {
				return;
			}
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

	public override void OnBegin()
	{
		base.OnBegin();
		
		// 待機モーションを再生
		if( m_Owner.GetAnim() != appCharaAnim.NUT ) {
			// Checking the current animation first avoids restarting an idle loop that is already
			// playing.
			m_Owner.PlayAnim( appCharaAnim.NUT, 1f );
		}
	}
	
	public override void OnEnd()
	{
		base.OnEnd();
	}
}

/*
 * Necromancer death action. Unless the boss escapes, it tints the boss to white over the length of
 * its dead animation. On phase end it drops items, then either destroys the element or, when
 * escaping, ends the action and raises the object-dead gambit condition.
 */
using UnityEngine;

public class appNecroBossAction_Dead : appBossAction_Dead
{
	//----------------------------------------------------------------
	// public

	private float deadAnimationTime = 0;
	private float deadTimer = 0;
	Color color = new Color();

	/** constructor */
	public appNecroBossAction_Dead( appChara owner ) :
		base( owner )
	{
	}


	/**
	 *	更新.
	 */
	override public void Update()
	{
		base.Update();

			// 逃げるなら消滅しない.
		if ( m_IsEscape == false ) {
			// 死ぬときに発色をアニメーションで徐々に白く染まるようにしました.
			float tShState = deadTimer / deadAnimationTime;
			// The ratio uses the timer from before this frame's increment and is capped at 1. With
			// a 2-second animation, 1 second elapsed gives a grey level of 0.5.
			deadTimer += sysTimerManager.DeltaTime;
			if ( 1.0f < tShState ) {
				tShState = 1.0f;
			}
			color.r = color.g = color.b = tShState;
			m_Owner.SetShaderColor( "_damage_color", color );
		}
	}


	/**
	 * フェーズ変更・終了
	 */
	protected override void ChangePhaseEnd()
	{
			// すべてのアクションはドロップ対象.
		DropProc( true );

			// 逃げるなら消滅しない.
		if ( m_IsEscape == true ) {
			m_Phase = PROC_ID.END;
			m_Owner.UpdateGambitForce( appGambitCondition.Type.OBJECT_DEAD );
		} else {
			m_Owner.element.Destroy();
		}

		// 暫定的に焦点キャンセル.
		if ( boss != null ) {
			// Camera focus is popped whether the boss escapes or is destroyed.
			boss.CameraPopFocus();
		}
	}


	/**
	 * 開始.
	 */
	public override void OnBegin()
	{
		base.OnBegin();
		if ( m_IsEscape == false ) {
			// 前もってアニメーションを見てフェードの長さを確認.
			sysAnimation tAnim = m_Owner.animation;
			tAnim.SetWrapMode( WrapMode.Default ); // Unity が持っていた IDLE アニメを Loop から Default --> Clamp に変わったので、挙動がおかしくなるのでここで戻す.
			float animLen = tAnim.GetAnimLength( GetDeadAnimName() );
			// A non-positive length becomes one second, so the ratio never divides by zero.
			if ( animLen <= 0 ) {
				animLen = 1;
			}
			deadAnimationTime = animLen;
		}
	}
}

/*
 * Death action for a gimmick. OnBegin records the ground height below it and turns off floor
 * geometry hits. A hidden or sleeping gimmick is destroyed at once. Otherwise the gimmick plays
 * its dead animation, or swaps in a dead model, or shakes and drops floor hit checks. It then
 * raises OBJECT_DEAD and spawns the "dead" effects. Update destroys the element when the animation
 * ends. Without an animation, it destroys the element once the body sinks well below the recorded
 * ground.
 */
using UnityEngine;

/**
 * 倒された.
 */
public class appGimmickAction_Dead : appGimmickAction 
{
	/// <summary>
	/// Ground y taken from GetGroundDownPos in OnBegin, used by Update as the sink limit.
	/// </summary>
	private float m_Height;

	private bool m_Animate = false;

	/**
	 * コンストラクタ.
	 */
	public appGimmickAction_Dead( appGimmick owner )
	: base( "dead", Type.DEAD, owner )
	{
	}
	
	/**
	 * 初期化処理.
	 */
	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize( controller ) ){
			return false;
		}
		
		return true;
	}

	/**
	 * 終了処理.
	 */
	public override void Release()
	{
		base.Release();
	}
	
	/**
	 * 更新処理.
	 */
	public override void Update()
	{
		base.Update();

		// Sink example: ground at 10 and body height 2 give destruction once pos.y + 2 < 5, that
		// is, pos.y below 3.
		if( m_Animate ) {
			// アニメ再生.
			if(m_Owner.IsAnimEnd()) {
				m_Owner.element.Destroy();
			}
		} else if( m_Owner.GetPos().y + m_Owner.GetBodyHeight() < m_Height-5.0f) {		// レールの仕様変更に伴い、めり込みが起こる恐れがあるので対応。
			// Pos.y + bodyの位置が地面より5.0以上下になったらdestroy.
			m_Owner.element.Destroy();
		}
	}
	
	/**
	 * 指定の行動に変更できるかどうか.
	 */
	public override bool IsActionChangeTo(Type actionType)
	{
		// Refusing NUT keeps a dead gimmick from going back to waiting, including the NUT request
		// the base OnUpdate makes during a pause.
		if( actionType == Type.NUT ){
			return false;
		}
		return base.IsActionChangeTo(actionType);
	}

	public override bool IsActionChangeFrom(Type actionType)
	{
		return base.IsActionChangeFrom(actionType);
	}

	/**
	 * 行動開始.
	 */
	public override void OnBegin()
	{
		base.OnBegin();

		m_Height = m_Owner.GetGroundDownPos().y;

		m_Owner.SetGeoHitEnable(false, "geo_floor");

		// This early path still raises OBJECT_DEAD, but returns before any sound, animation or
		// effect.
		if( !m_Owner.isEnableDisp || !m_Owner.element.IsDisp() || m_Owner.element.IsOption(appObjectElement.OPTION_SLEEP)){
			// 画面外はすぐに消す.
			m_Owner.UpdateGambitForce(appGambitCondition.Type.OBJECT_DEAD);
			m_Owner.element.Destroy();
			return;
		}
		
		bool effect = true;

		if( m_Owner.IsDefaultLayer() ){
			// サウンド.
			appSoundManager.instance.PlaySE( "gimmickDead" );
		}

		if( m_Owner.HasAnim(appGimmickAnim.DEAD) ) {
			// アニメする.
			m_Animate = true;
			m_Owner.PlayAnim(appGimmickAnim.DEAD, 1.0f);
		} else {
			m_Animate = false;
			if( m_Owner.HasDeadModel( 0 )){

				// モデル変更する.
				m_Owner.ChangeDeadModel( 0 );

			} else {
				if(effect){
					m_Owner.shaker.Reset();
					m_Owner.shaker.ShakeX(sysShaker.Type.RANDOM, UnityEngine.Random.Range(-65535, 65535), 0.0f, new Vector3(0.2f, 0.0f, 0.0f), 1.0f);
				}

				// ここで物理とか当たりすべて切る.
				m_Owner.SetHitCheckFloor(false);
			}
		}

		m_Owner.UpdateGambitForce(appGambitCondition.Type.OBJECT_DEAD);

		if (m_Owner.element.IsOption(appObjectElement.OPTION_CHECKPOINT)) {
				appEffectFactory.Create("eff_towerclear", m_Owner.GetPosDrawOffset());	
			
		}

		appObjectData.EffectBase deadEffect = m_Owner.element.data.GetEffect("dead");
		if(deadEffect != null){
			string[] effectNames = deadEffect.GetEffectNames();
			if(effectNames != null){
				for(int i=0;i<effectNames.Length;i++){
					sysEffect eff = appEffectFactory.Create(effectNames[i], m_Owner.GetBodyCenter(0.2f) + m_Owner.GetDrawOffset());
					if (eff != null && eff.IsLoopFlag()) {
						// Looping dead effects get a per-frame check that stops them after more
						// than 1.0 of effect time, or once the owner is gone or has left the DEAD
						// action.
						eff.SetEventUpdate((sysEffect loopEffect) => {
							if (loopEffect.GetTime() > 1.0f) {
								loopEffect.Stop();
								return;
							}
							if (m_Owner == null) {
								loopEffect.Stop();
								return;
							}
							if(m_Owner.GetActionType() != (int)Type.DEAD){
								loopEffect.Stop();
								return;
							}
						});
					}
				}
			}
		}
	}
	
	/**
	 * 行動終了.
	 */
	public override void OnEnd()
	{
		base.OnEnd();
	}
}

/*
 * Waiting action that launches a treasure box when it appears. OnBegin plays the wait animation,
 * faces right, sets upward speed from the box and turns off damage hits. Update turns them back on
 * at once for gravity-ignoring owners. Otherwise it waits for m_Timer above 0.2 with floor
 * contact, pushing the box forward until then. Auto-open boxes instead count down delayOpenTime
 * and then force death.
 */
using UnityEngine;

/**
 * 待機.
 */
public class appGimmickTreasureBoxAction_Nut : appGimmickAction 
{
	/**
	 * コンストラクタ.
	 */
	public appGimmickTreasureBoxAction_Nut( appGimmick owner )
	: base( "nut", Type.NUT, owner )
	{
	}

	/**
	 * 更新処理.
	 */
	public override void Update()
	{
		base.Update();

		// 接地が終わったらダメージ当たり判定をオンにする.
		if(m_Owner.IsDamageHitEnable() == false)
		{
			if( m_Owner.IsIgnoreGrv() ){
				m_Owner.SetDamageHitEnable(true);
			} else {
				appGimmickTreasureBox box = m_Owner as appGimmickTreasureBox;
				if(box != null){
					// Until landing is confirmed, the forward speed is applied again every frame.
					if(m_Timer > 0.2f && m_Owner.IsFloorHitResult()){

						bool isAutoOpen = box.IsAutoOpen();

						if(isAutoOpen){
							box.delayOpenTime -= sysTimerManager.DeltaTime;
							// Once delayOpenTime drops below zero the box is forced dead; damage
							// hits stay off.
							if(box.delayOpenTime < 0.0f){
								box.SetForceDead(true);
							} 
						} else {
							m_Owner.SetDamageHitEnable(true);
						}
					} else {
						m_Owner.SetFowardSpeed(box.GetForwardPower());
					}
				}
			}
		}
	}
	
	/**
	 * 行動開始.
	 */
	public override void OnBegin()
	{
		base.OnBegin();
		
		m_Owner.PlayAnim(appGimmickAnim.NUT, 1.0f );

		appGimmickTreasureBox box = m_Owner as appGimmickTreasureBox;

		m_Owner.SetMoveDircRight();

		if(box != null){
			m_Owner.SetUpperSpeed(box.GetUpperPower());
		} else {
			m_Owner.SetUpperSpeed(0);
		}

		m_Owner.SetDamageHitEnable(false);		//出現直後の出現先へのめり込みによるダメージ判定発生を防止
	}
	
	/**
	 * 行動終了.
	 */
	public override void OnEnd()
	{
		base.OnEnd();
	}
}

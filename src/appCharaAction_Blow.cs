/*
 * Knock-back state. OnBegin launches the character upward in the direction taken from a damage
 * message, or away from where it faces, and plays the looping blow animation. Update keeps it
 * drifting until it lands, then plays the landing animation, drops items and returns to neutral
 * when that ends. The character is invincible throughout, and OnEnd restores flying and gravity.
 */
using UnityEngine;

/// <summary>
/// 吹き飛び状態.
/// </summary>
public class appCharaAction_Blow : appCharaAction
{
	/// <summary>
	/// Upward speed given in OnBegin, also sent in SendAction.
	/// </summary>
	private	const float	UPPER_POW = 10;

	protected	Vector3				m_Dirc = Vector3.zero;

	/// <summary>
	/// Priority 1 is set here, which the other actions in this document leave at the default.
	/// </summary>
	public appCharaAction_Blow(appChara owner) : base("blow", appCharaAction.Type.BLOW, owner) { m_Priority = 1; }

    public override bool Initialize(sysActionController controller)
    {
    	if(!base.Initialize(controller)){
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

		if(m_Owner.GetAnim() == appCharaAnim.BLOW_LOOP){
			// Landing is detected only once the upward speed request has fallen to zero and a
			// floor is hit, so the launch frame does not count as landing.
			if(m_Owner.GetUpperSpeedReq() == 0.0f){
				if(m_Owner.IsFloorHitResult()){
		    		m_Owner.PlayAnim(appCharaAnim.BLOW, 1.0f);
					m_Owner.CreateDropItem(appCommonParam.DropType.BLOW);

					if(m_Owner.IsDefaultLayer()){
						appSoundManager.instance.PlaySE("dmgDown");
					}
				}
			}
	    	// Sideways drift continues for each frame of the loop, including the landing frame.
	    	m_Owner.SetFowardSpeed(2);
			m_Owner.SetMoveDirc(m_Dirc);
		}
		else{
			if(m_Owner.IsAnimEnd()){
	    		m_Owner.RequestAction(appCharaAction.Type.NUT);
	    		return;
			}
		}
		
		// この状態は問答無用で無敵.
		m_Owner.SetInvin(1);

		// ダメージに応じた落下速度を戻す.
		m_Owner.SetGravity(-24.525f);
	}

    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
    	if(!base.IsActionChangeTo(actionType)){
    		return false;
		}

		// 落下更新しない.
		if(actionType == appCharaAction.Type.FALL){
			return false;
		}

    	return true;
    }
    
	public override bool IsActionChangeFrom(appCharaAction.Type actionType)
	{
		if(!base.IsActionChangeFrom(actionType)){
			return false;
		}
		
		if(actionType == appCharaAction.Type.ANGER
		|| actionType == appCharaAction.Type.GUARD
		|| actionType == appCharaAction.Type.DEAD
		|| actionType == appCharaAction.Type.START
		){
			return false;
		}

		// Characters without the blow loop clip cannot enter this state.
		if(!m_Owner.HasAnim(appCharaAnim.BLOW_LOOP)){
			return false;
		}

		return true;
	}

    public override void OnBegin()
    {
    	base.OnBegin();

    	// 吹き飛び開始時メッセージがあれば、その方向で吹き飛ばす.
    	appObject.DamageMessageRegister messageRegister = m_Owner.GetDamageMessageRegister();
    	// A valid damage message supplies the blow direction; otherwise the owner is pushed
    	// opposite to the way it faces.
    	if(messageRegister.isValid){
			m_Dirc = messageRegister.vct;
		}
		else{
			m_Dirc = m_Owner.GetDispDirc() * -1.0f;
		}

    	float pow = UPPER_POW;

		// 上への移動量を設定.
		m_Owner.SetUpperSpeed(pow);
		
		m_Owner.PlayAnim(appCharaAnim.BLOW_LOOP, 1.0f);
		
		m_Owner.SetAirFlying(false);
		m_Owner.SetIgnoreGrv(false);
		
		m_Owner.SetOperationType(appObject.OperationType.ATTACK_1);
		m_Owner.ResetOperationTime();
    }

	public override void OnEnd()
	{
    	base.OnEnd();
		if(m_Owner.isAirMode){
			m_Owner.SetAirFlying(true);
		}
		m_Owner.ResetGravity();
    }

	public override void SendAction()
	{
		float pow = UPPER_POW;

		int[] opts = new int[5];
		// Values are scaled by 100 and truncated to ints. Example: a direction x of -0.707 becomes
		// -70, and the upward power 10 becomes 1000.
		opts[0] = (int)(m_Owner.GetHitStop() * 100.0f);
		opts[1] = (int)(m_Dirc.x * 100.0f);
		opts[2] = (int)(m_Dirc.y * 100.0f);
		opts[3] = (int)(m_Dirc.z * 100.0f);
		opts[4] = (int)(pow * 100.0f);
		appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType, m_Owner.GetBaseObjectLayerPos(), m_Dirc.x > 0 ? true : false, opts);
	}
}

/*
 * Backward-dodge state. Animation-timed events move m_Phase from NONE through MOVE_BEGIN and
 * MOVE_MAIN to MOVE_END, pushing the character away from the direction it faces, with rain and
 * wither able to change the speed each frame. Invincibility covers the opening moments, or the
 * whole dodge with the matching ability. When the dodge ends, a follower whose leader was also
 * dodging resets its position; otherwise the character returns to neutral or keeps running on a
 * move input.
 */
using UnityEngine;

///<summary>
/// 後方回避状態.
///</summary>
public class appCharaAction_BackStep : appCharaAction
{
	/// <summary>
	/// Passed to CheckEvent as the frame length, with EVENT_START and EVENT_END as the frames that
	/// begin and end the movement.
	/// </summary>
	const float	EVENT_FPS = 1.0f / 60;
	const int	EVENT_START = 8;
	const int	EVENT_END = 20;

	/// <summary>
	/// フェーズ.
	/// </summary>
	protected enum Phase
	{
		NONE,		// 無し.
		MOVE_BEGIN,	// 移動 開始.
		MOVE_MAIN,	// 移動 メイン.
		MOVE_END,	// 移動 終了.
	};
	protected	Phase	m_Phase;
	
	protected	appObject.AttackParam	m_AttackParam;
	
	/// <summary>
	/// Set when a follower sees the leader backstepping; when the animation ends, the follower then
	/// resets its position instead of going neutral.
	/// </summary>
	protected 	bool		m_TopBackstep;		// 先頭でのバックステップ時か.

	public appCharaAction_BackStep(appChara owner) : base("backstep", appCharaAction.Type.BACKSTEP, owner) { }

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

    public override bool UpdateOperation()
    {
		m_Owner.ClearHitStop();
		// 先頭以外なら先頭がバックステップ中かチェック.
		if(GetPosIndex() > 0){
			appObject topObj = m_Owner.GetPlayer().GetGroupTopObject();
			if(topObj != null){
				if(topObj.IsAction(appCharaAction.Type.BACKSTEP)){
					m_TopBackstep = true;
				}
			}
		}
		return false;
    }
    
    public override void Update()
    {
    	base.Update();

		UpdateEvent();

		if(m_Owner.IsAnimEnd()){
			// Checked before the neutral request, so a follower of a dodging leader always goes to
			// POSRESET.
			if(m_TopBackstep && GetPosIndex() > 0){
				m_Owner.RequestAction(appCharaAction.Type.POSRESET);
				return;
			}
	    	if(m_Owner.RequestAction(appCharaAction.Type.NUT)){
	    		return;
			}
		}

		bool isInvinFrame = false;
		bool isInvinAbility = false;
		if(m_Owner.isAlly){
			// Every ally gets the doubled backstep speed below; only allies can have the ability
			// that keeps them invincible.
			isInvinFrame = true;
			isInvinAbility = m_Owner.ability.HasType(appAbility.Type.ACTION_BACKSTEP_INVIN);
		}

		// Without the ability, invincibility lasts only while GetTimer() is below 0.1.
		if(GetTimer() < 0.1f || isInvinAbility){
			m_Owner.SetInvin(1);
		}

	    switch(m_Phase){
	    case Phase.MOVE_BEGIN:
	    	{
				m_Owner.ResetMove();
				float	speed = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_SPEED");
				float	upper = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_UPPER");
				float	breakSpeed = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_BREAK");
				if(m_Owner.isAlly){
					if(isInvinFrame){
						speed *= 2;
					}
					// Allies face right during the dodge, so moving left takes them backwards;
					// enemies face left and move right.
					m_Owner.SetMoveDircLeft();
				}
				else{
					m_Owner.SetMoveDircRight();
				}
				m_Owner.SetFowardSpeed(speed, breakSpeed);
				m_Owner.SetUpperSpeed(upper);

				if(m_Owner.IsDefaultLayer()){
					appSoundManager.instance.PlaySE("charaBStep");
				}

				// MOVE_BEGIN lasts a single frame, setting up the upward and forward motion before
				// MOVE_MAIN takes over.
				m_Phase = Phase.MOVE_MAIN;
	    	}
	    	break;
	    case Phase.MOVE_MAIN:
   			{
				float speed = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_SPEED");
				float breakSpeed = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_BREAK");

				// Rain slows the dodge unless the owner has the anti-rain ability, in which case
				// NONE is passed and the speed is presumably left as is.
				appCondition.Type cond = appCondition.Type.WEATHER_RAIN;
				if(m_Owner.ability.HasType(appAbility.Type.ANTI_WEATHER_RAIN)){
					cond = appCondition.Type.NONE;
				}
				speed = m_Owner.condition.CalcValue(cond, speed);
				speed = m_Owner.condition.CalcValue(appCondition.Type.WITHER, speed);
				
				if(m_Owner.isAlly){
					if(isInvinFrame){
						speed *= 2;
					}
					m_Owner.SetMoveDircLeft();
				}
				else{
					m_Owner.SetMoveDircRight();
				}
				m_Owner.SetFowardSpeed(speed, breakSpeed);
			}
	    	break;
	    case Phase.MOVE_END:
	    	{
		    	appObject.OperationType	type = m_Owner.element.GetOperationType();
		    	if(type == appObject.OperationType.MOVE_LEFT
		    	|| type == appObject.OperationType.MOVE_RIGHT
		    	){
			    	// A move input after the dodge sends followers back to their slot, while the
			    	// leader carries on running.
			    	if(GetPosIndex() > 0){
		    			m_Owner.RequestAction(appCharaAction.Type.POSRESET);
		    			return;
					}
					else{
			    		if(m_Owner.RequestAction(appCharaAction.Type.RUN)){
			    			return;
						}
					}
				}
			}
			break;
		}
    }

	private void UpdateEvent()
	{
    	if(CheckEvent(EVENT_FPS, EVENT_START)){
    		m_Phase = Phase.MOVE_BEGIN;
		}
    	if(CheckEvent(EVENT_FPS, EVENT_END)){
    		m_Phase = Phase.MOVE_END;
		}
	}

    public override bool IsActionChangeTo(appCharaAction.Type actionType)
    {
    	if(!base.IsActionChangeTo(actionType)){
    		return false;
		}
    	return true;
    }
    
	public override bool IsActionChangeFrom(appCharaAction.Type actionType)
	{
		if(!base.IsActionChangeFrom(actionType)){
			return false;
		}

		// On the ground, the dodge needs a floor line without the STOP_MOVE attribute.
		if(m_Owner.isGroundMode){
			if(!m_Owner.IsFloorHitResult()){
				return false;
			}
			if(m_Owner.GetFloorHitResult().line.IsAttr(sysHitObject.GeoLine.Attr.STOP_MOVE)){
				return false;
			}
		}

		return true;
	}

	public override void OnAnimation(sysAnimationEvent.Action action)
	{
	}

    public override void OnBegin()
    {
    	base.OnBegin();

		// 位置情報修正.
		if(m_Owner.isAlly){
			m_Owner.SetDispDircRight();
		}
		else{
			m_Owner.SetDispDircLeft();
		}

    	m_Owner.ClearAttackInfo();
    	// m_AttackParam is cleared just before the check, so the BACK animation always plays.
    	m_AttackParam = null;//バックステップではあたり判定はもう生成しない
    	if(m_AttackParam == null){
			m_Owner.PlayAnim(appCharaAnim.BACK, 1.0f);
		}

		// ダッシュエフェクト
		m_Owner.CreateEffect_Dash("eff_dashA", null, Vector3.right);

		m_Owner.ResetOperationTime();
		
		m_TopBackstep = false;
    	m_Phase = Phase.NONE;
    }
    
	public override void OnEnd()
	{
    	base.OnEnd();
    	m_Phase = Phase.NONE;
	}

	public override void SendAction()
	{
		appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType, m_Owner.GetBaseObjectLayerPos(), m_Owner.GetDispDirc().x > 0 ? true : false);
	}
}

/*
 * Base attack state that later actions such as anger build on. OnBegin builds the attack info and,
 * for split animations, works out how long the loop clip must run. Update then steps m_Phase
 * through START, LOOP and END (or only START for a single clip) into WAIT, and after a short
 * interval returns the owner to neutral. UpdateOperation turns player input into guard, backstep,
 * jump, dash or run requests, with extra rules for ally groups and long-range characters.
 * IsActionChangeFrom resolves the attack id that OnBegin then uses.
 */
using UnityEngine;

///<summary>
/// 通常攻撃状態.
///</summary>
public class appCharaAction_Attack : appCharaAction
{
	protected	appObject.AttackInfo		m_AttackInfo;

	/// <summary>
	/// モード.
	/// </summary>
	protected enum Mode
	{
		ONEOF,	// 1からN.
		DIVIDE,	// 開始アニメ、ループ、終了アニメが個別にある.
	};
	/// <summary>
	/// ONEOF plays one clip and goes straight to WAIT. DIVIDE plays "_start", "_loop" and "_end"
	/// clips in turn.
	/// </summary>
	protected	Mode	m_Mode = Mode.DIVIDE;

	/// <summary>
	/// フェーズ.
	/// </summary>
	protected enum Phase
	{
		START,	// 開始.
		LOOP,	// ループ.
		END,	// 終了.
		WAIT,	// 次攻撃待ち.
	};
	/// <summary>
	/// Always set to START in OnBegin; WAIT is the only phase in which the neutral request can be
	/// issued.
	/// </summary>
	protected 	Phase	m_Phase;

    protected	string	m_AttackId = appObject.ATTACKID;
    protected	bool	m_EnableJumpAtk;
    protected	bool	m_EnableCombo;
    protected	bool	m_AttackSpeedUp;

	protected	float	m_AttackSpeed = 1.0f;
	protected	float	m_AttackTime;
	/// <summary>
	/// Seconds the "_loop" clip keeps playing in DIVIDE mode before "_end" starts; computed in
	/// OnBegin and clamped at zero.
	/// </summary>
	protected	float	m_AttackLoop;
	/// <summary>
	/// Seconds spent in WAIT before NUT is requested; OnBegin sets it to 0.2.
	/// </summary>
	protected	float	m_AttackInterval;
	protected	float	m_Range = 1.5f;

	public appCharaAction_Attack(appChara owner) : base("attack", appCharaAction.Type.ATTACK, owner)
	{
		// Only the plain attack constructor sets these; subclasses using the other constructor
		// keep both flags false.
		m_FlagSame = true;
		m_EnableCombo = true;
	}

	public appCharaAction_Attack(string name, appCharaAction.Type actType, appChara owner) : base(name, actType, owner) { }

	public bool	isOneOf { get {return m_Mode == Mode.ONEOF;} }
	public bool	isDivide { get {return m_Mode == Mode.DIVIDE;} }

    public override bool Initialize(sysActionController controller)
    {
    	if(!base.Initialize(controller)){
			return false;
		}
		
		m_Range = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, appCommonParam.LRANGE_CHECK_DIST);

        return true;
    }
    
	public override void Release()
	{
		base.Release();
	}

    public override bool UpdateOperation()
    {
		// A character without an element goes to neutral when that request is accepted; enemies
		// never react to operations.
		if (m_Owner.element == null && m_Owner.RequestAction(appCharaAction.Type.NUT))
		{
			return true;
		}
		else if (m_Owner.isEnemy)
		{
			return false;
		}

    	// Guard, backstep and jump take priority; if their request is refused, the ally handling
    	// below still runs.
    	appObject.OperationType type = m_Owner.element.GetOperationType();

    	if(type == appObject.OperationType.GUARD){
    		if(m_Owner.RequestAction(appCharaAction.Type.GUARD)){
    			return true;
			}
		}
		else if(appObjectUtil.IsBackStep(type)){
    		if(m_Owner.RequestAction(appCharaAction.Type.BACKSTEP)){
    			return true;
			}
		}
		else if(type == appObject.OperationType.JUMP){
    		if(m_Owner.RequestAction(appCharaAction.Type.JUMP)){
    			return true;
			}
		}

		if(m_Owner.isAlly){
	    	// アタックチャンスならダッシュアタック発動.
	    	appTeamPlayer player = m_Owner.GetPlayer();
	    	if(player != null){
				// Index 0 is the group leader; other values are followers.
				int		index = player.GetGroupPosIndex(m_Owner.element);
				if(index == 0){
			    	if(m_Owner.IsDashAttack()){
			    		if(appObjectUtil.IsAttack(type)){
				    		// The dash attack is only tried during the first second of the attack;
				    		// after that the flag is cleared, so it cannot fire later.
				    		if(GetTimer() < 1.0f){
					    		if(m_Owner.RequestAction(appCharaAction.Type.DASH)){
					    			return true;
								}
							}
							else{
					    		m_Owner.SetDashAttack(false);
							}
						}
					}
				}
				else{
			    	// Followers copy the leader: while the leader is dashing, they request DASH
			    	// too.
			    	appObject tmp = player.GetGroupTopObject();
			    	if(tmp != null && tmp.IsAction(appCharaAction.Type.DASH)){
		    			if(m_Owner.RequestAction(appCharaAction.Type.DASH)){
		    				return true;
		    			}
			    	}
				}

	    		// リーチが長い場合: 攻撃が届くまで移動し続ける.
	    		if(m_Owner.GetRangeType() == appCommonParam.RangeType.LONG && index > 0){
		    		// Long-range followers on a move input compare their group slot x with their
		    		// own x.
		    		if(type == appObject.OperationType.MOVE_LEFT || type == appObject.OperationType.MOVE_RIGHT || type == appObject.OperationType.DASH_LEFT || type == appObject.OperationType.DASH_RIGHT){
			    		const float a_range = 0.5f;
						float tposx = player.GetGroupPosX(m_Owner.element);
						float	dist = tposx - m_Owner.GetPos().x;
						// Example: slot x 3.2 and own x 3.0 give dist 0.2, below 0.5, so the
						// follower runs only if no target is in reach; a dist of 0.5 or more
						// always runs.
						if(dist < a_range){
							// 攻撃が届くまで走る.
				    		if(!m_Owner.IsAttackTarget()){
					    		if(m_Owner.RequestAction(appCharaAction.Type.RUN)){
					    			return true;
								}
							}
						}
						else{
				    		if(m_Owner.RequestAction(appCharaAction.Type.RUN)){
				    			return true;
							}
						}
					}
					// リーチが長いのではじかれないので、普通に移動できるようにする.
					else if(m_Type != (int)appCharaAction.Type.ATTACK){
			    		const float a_range = 0.75f;
						float tposx = player.GetGroupPosX(m_Owner.element);
						float	dist = tposx - m_Owner.GetPos().x;
			    		if(dist > a_range){
				    		if(m_Owner.RequestAction(appCharaAction.Type.RUN)){
				    			return true;
							}
						}
					}
				}
				else{
		    		// 待機以外の移動操作の場合、攻撃対象がいなければ移動.
		    		if(type == appObject.OperationType.MOVE_LEFT || type == appObject.OperationType.MOVE_RIGHT || type == appObject.OperationType.DASH_LEFT || type == appObject.OperationType.DASH_RIGHT){
						bool nextMove = true;
						// リーチが長い場合: 攻撃対象が一定距離内にいるかチェック.
			    		if(m_Owner.GetRangeType() == appCommonParam.RangeType.LONG && index == 0){
			    			sysHitController.Result res = m_Owner.attackHit.GetResultNear(m_Owner.GetPos());
			    			if(res != null){
			    				appObject targetObj = appObjectUtil.GetObject(res);
			    				Vector3	tpos = targetObj.GetPos();
								float dist = Vector2.Distance(m_Owner.GetPos(), tpos);
								// Example: an attack rect 5 wide gives a 1.0 stop distance; a
								// target at x no greater than the owner's also stops the move.
								if(dist <= m_Owner.attackHit.GetRect().width * 0.2f){
									nextMove = false;
								}
								else if(tpos.x <= m_Owner.GetPos().x){
									nextMove = false;
								}
							}
						}
			    		// リーチが短い場合: 攻撃対象がいるかチェック.
						else{
				    		// Short-range characters stop only for a target in the direction they
				    		// face.
				    		if(m_Owner.IsAttackTarget(m_Owner.IsDispDircRight()) == true){
				    			nextMove = false;
							}
						}
		    			if(nextMove){
				    		if(m_Owner.RequestAction(appCharaAction.Type.RUN)){
				    			return true;
							}
						}
					}
				}
			}
		}

		return false;
    }
    
    public override void Update()
    {
    	base.Update();

		// ジャンプ中なら何もしない.
		if(m_Owner.isAirMode){
			// An attack cannot continue in the air, so neutral is requested and nothing else runs
			// this frame.
			m_Owner.RequestAction(appCharaAction.Type.NUT);
			return;
		}

		if(m_AttackInfo == null){
			return;
		}

		// Both START handlers always return false, so the WAIT switch below still runs in the same
		// frame.
		if(isOneOf){
	    	switch(m_Phase){
	    	case Phase.START:
	    		if(Update_PhaseStartOneOf()){
	    			return;
				}
	    		break;
	    	}
		}
		else{
	    	switch(m_Phase){
	    	case Phase.START:
	    		if(Update_PhaseStartLoop()){
	    			return;
				}
				break;
	    	case Phase.LOOP:
				m_AttackTime += sysTimerManager.DeltaTime;
				// The loop ends once the accumulated time reaches m_AttackLoop; a loop of zero
				// ends on the first LOOP frame.
				if(m_AttackTime >= m_AttackLoop){
					m_Owner.PlayAnim(m_AttackInfo.attackParam.param.anmName + "_end", 1.0f);
					m_Phase = Phase.END;
				}
		    	break;
	    	case Phase.END:
		    	if(m_Owner.IsAnimEnd()){
    				// Resetting here makes m_AttackInterval count from the moment WAIT begins.
    				m_AttackTime = 0.0f;
		    		m_Owner.PlayAnim(appCharaAnim.NUT, 1.0f);
					m_Phase = Phase.WAIT;
		    	}
		    	break;
	    	}
		}

    	// Shared by both modes; in DIVIDE mode WAIT is reached only after END.
    	switch(m_Phase){
    	case Phase.WAIT:
    		if(Update_PhaseWait()){
    			return;
			}
    		break;
    	}
    }

    public virtual bool Update_PhaseStartOneOf()
    {
    	if(m_Owner.IsAnimEnd()){
			m_AttackTime = 0.0f;
			m_Owner.PlayAnim(appCharaAnim.NUT, 1.0f);
			m_Phase = Phase.WAIT;
    	}
    	return false;
    }
    
    public virtual bool Update_PhaseStartLoop()
    {
    	if(m_Owner.IsAnimEnd()){
			m_AttackTime = 0.0f;
    		m_Owner.PlayAnim(m_AttackInfo.attackParam.param.anmName + "_loop", 1.0f);
    		m_Phase = Phase.LOOP;
    	}
    	return false;
    }

    public virtual bool Update_PhaseWait()
    {
		// Example: at 60 fps, a 0.2 s interval lasts about 12 frames before NUT is requested; if
		// the request is refused, it is retried each frame.
		m_AttackTime += sysTimerManager.DeltaTime;
		if(m_AttackTime >= m_AttackInterval){
			if(m_Owner.RequestAction(appCharaAction.Type.NUT)){
				return true;
	    	}
		}
		return false;
    }
    
	protected virtual appObject.DamageType GetDamageType()
	{
		return appObject.DamageType.NORMAL;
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

		if(m_Owner.isAirMode){
			return false;
		}

		if(actionType == appCharaAction.Type.FALL
		|| actionType == appCharaAction.Type.BLOW
		|| actionType == appCharaAction.Type.DEAD
		|| actionType == appCharaAction.Type.START
		){
			return false;
		}
		
		// On the ground, the attack needs a floor hit unless jump attacks are enabled.
		if(m_Owner.isGroundMode && !m_EnableJumpAtk && !m_Owner.IsFloorHitResult()){
			return false;
		}
		
    	if(m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null){
    		return false;
    	}

		// The id stored here is what OnBegin passes to SetAttackInfo.
		m_AttackId = GetAttackId();
    	// A null or empty id is accepted as is. An unknown id falls back to "default_lv1", and the
    	// change is refused only if that is missing too.
    	if(!string.IsNullOrEmpty(m_AttackId) && !IsAttackParam(m_AttackId)){
			m_AttackId = "default_lv1";
			if(!IsAttackParam(m_AttackId)){
	    		return false;
	    	}
    	}
		
		return true;
	}

	protected override bool PlayAttackAnm(appObject.AttackParam attackParam, bool combo)
	{
		bool		flag = false;

		// A combo first tries the animation named by the work string; if it is empty or missing,
		// it falls through to the "_start" clip.
		if(combo){
			string anmWork = GetWorkString();
			if(!string.IsNullOrEmpty(anmWork)){
				if(m_Owner.HasAnim(anmWork)){
					flag = true;
					m_Owner.PlayAnim(anmWork, 1.0f);
				}
			}
		}

		if(!flag){
			string anm = attackParam.param.anmName;
			anm += "_start";
			m_Mode = Mode.DIVIDE;
			if(!m_Owner.HasAnim(anm)){
				appDebugMenu.LogError("攻撃モーションが存在しません > " + m_Owner.GetId() + ": anm=" + anm);
				return false;
			}
			m_Owner.ClearAttackCombo();
			// Unlike the anger override, the "_start" clip is played at speed 2.0 and always
			// selects DIVIDE mode.
			m_Owner.PlayAnim(anm, 2.0f);
		}

		return true;
	}

	public override void OnAnimation(sysAnimationEvent.Action action)
	{
	}

	public virtual void OnNullAttackParam()
	{
		// 攻撃なしの場合はニュートラルに持っていく.
		m_Owner.RequestAction(appCharaAction.Type.NUT);
	}

    public override void OnBegin()
    {
    	base.OnBegin();
    	
    	m_Phase = Phase.START;
		m_Owner.ResetAttackWaitTime();
		m_AttackSpeed = 1.0f;

		// 攻撃ダメージ情報設定.
		m_AttackInfo = SetAttackInfo(GetDamageType(), m_AttackId);
		// Without attack info the action goes neutral and the rest of the setup is skipped; Update
		// then does nothing because m_AttackInfo is null.
		if(m_AttackInfo == null){
			OnNullAttackParam();
			return;
		}
		if(isDivide){
			float speed = m_Owner.GetAtkSpeed() * m_AttackInfo.attackParam.param.speed;
			float duration = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, appCommonParam.ATTACK_SPEED);
			AnimationState	tmpState;
			float tmpStart;
			float tmpEnd;
			tmpState = m_Owner.animation.GetStateFromName(m_AttackInfo.attackParam.param.anmName + "_start");
			tmpStart = (tmpState != null) ? tmpState.clip.length : 0.0f;
			tmpState = m_Owner.animation.GetStateFromName(m_AttackInfo.attackParam.param.anmName + "_end");
			tmpEnd = (tmpState != null) ? tmpState.clip.length : 0.0f;
			if(speed > 0.0f){
				// The loop fills whatever remains of the target duration after the start and end
				// clips. Example: duration 2.0, speed 1.0, start clip 0.5 s and end clip 0.3 s
				// give a loop of 1.2 s; a speed of 2.0 gives 1.0 - 0.8 = 0.2 s.
				m_AttackLoop = duration / speed - tmpStart - tmpEnd;
			}
			else{
				m_AttackLoop = 0.0f;
			}
			if(m_AttackLoop < 0.0f){
				m_AttackLoop = 0.0f;
			}
		}
		m_AttackInterval = 0.2f;

		// 位置情報修正.
		if(m_Owner.isAlly){
			m_Owner.SetDispDircRight();
		}
		
		m_Owner.element.OnGambitEvent(appGambitCondition.Type.OBJECT_ATTACK);
		
		m_AttackTime = 0.0f;
		m_Owner.ResetOperationUpdate();
    }

	public override void OnEnd()
	{
    	base.OnEnd();
    }

	public override void SendAction()
	{
		// Sends the owner's weapon level for its weapon type, or 1 when it has no player
		// operation.
		int[] opts = new int[1];
		opts[0] = 1;
		appTeamPlayer.Operation operation = m_Owner.GetPlayerOperation();
		if(operation != null){
			opts[0] = operation.GetWeaponLv(m_Owner.GetWeaponType());
		}
		appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType, m_Owner.GetBaseObjectLayerPos(), m_Owner.GetDispDirc().x > 0 ? true : false, opts);
	}
}

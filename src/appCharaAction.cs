/*
 * Base class for every character action state. Each action is bound to one appChara owner and,
 * when that owner is an appCharaMultiPlayer, also to a typed reference to it. The
 * controller-facing hooks (OnUpdateOperation, OnUpdate, OnBegin, OnChanged, OnEnd) check pause
 * state and forward to the owner or to the virtual UpdateOperation/Update that subclasses
 * override. While the owner is paused, OnUpdate requests NUT. Shared helpers resolve attack ids,
 * including level-suffixed and special-param variants, and set attack info and play attack
 * motions. They also steer multiplayer copies toward a synced point and compute reset positions.
 * OnChanged broadcasts the new action type to other players.
 */
using UnityEngine;

public class appCharaAction : sysActionBase
{
	/// <summary>
	/// Each member is cast to int for the base action id and for the value SendAction transmits, so
	/// reordering or inserting members changes those ids.
	/// </summary>
	public enum Type
	{
		NONE,
		NUT,
		RUN,
		DASH,
		RUNRESET,
		BACKSTEP,
		ATTACK,
		CHARGEATTACK,
		CRITICAL,
		COUNTER,
		DAMAGE,
		NOCKBACK,
		BLOW,
		CONDITION_DAMAGE,
		DEAD,
		ANGER,
		START,
		GUARD,
		JUMP,
		FALL,
		UNIQUE_ATTACK,
		JUMP_ATTACK,
		REVIVE,
		WIN,
		AIR_SWAP,
		AIR_LANDING,
		JUMP_COMBO_ATTACK,
		POSRESET,
		MOVE_AIR,
		DIZZY_ON,
		DIZZY_OFF,

		MAX
	}

	protected appChara m_Owner;
	/// <summary>
	/// Null unless the owner is an appCharaMultiPlayer; MultiPlayer_UpdateMove returns false
	/// immediately in that case.
	/// </summary>
	protected appCharaMultiPlayer m_OwnerMulti;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appCharaAction(string name, Type type, appChara owner)
	:base((int)type, name)
	{
		m_Owner = owner;
		// The 'as' cast yields null instead of throwing when the owner is a plain appChara.
		m_OwnerMulti = owner as appCharaMultiPlayer;
	}

	public Type actionType
	{
		get{ return (Type)type; }
	}

	public appChara owner
	{
		get{ return m_Owner; }
	}
	public appCharaMultiPlayer ownerMulti
	{
		get{ return m_OwnerMulti; }
	}

	///////////////////////////////////////////////////////////////////////////
	// 根幹関連
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 初期化
	/// </summary>
	public override bool Initialize(sysActionController controller)
	{
		if(base.Initialize(controller) == false)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// 後始末
	/// </summary>
	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// 更新：操作
	/// </summary>
	public virtual bool UpdateOperation()
	{
		// Returning true tells OnUpdateOperation that input was consumed, which also clears the
		// owner's hit stop.
		return false;
	}
	/// <summary>
	/// 更新
	/// </summary>
	public virtual void Update()
	{
	}

	/// <summary>
	/// マルチの移動
	/// </summary>
	protected virtual bool MultiPlayer_UpdateMove(string animId)
	{
		// Only the X gap to the multiplayer move point is used; Y and Z differences are ignored.
		if(m_OwnerMulti == null)
		{
			return false;
		}

		// 対象への方向
		Vector3 vecTargetPos = m_OwnerMulti.GetMovePoint();
		Vector3 vecPos		 = m_OwnerMulti.GetPos();
		float speedRatio	 = 1f;

		float targetDiff = 0f;

		{
			float tgtX = vecTargetPos.x;
			targetDiff = (tgtX - vecPos.x);
		}

		// A gap over 0.2 runs toward the point with a speed boost, a gap between 0.05 and 0.2
		// nudges directly, and anything smaller returns false as arrived.
		if(Mathf.Abs(targetDiff) > 0.2f)
		{
			// 独自アニメ
			if(!string.IsNullOrEmpty(animId) && m_OwnerMulti.GetAnim() != animId)
			{
				m_OwnerMulti.PlayAnim(animId, 1, true);
			}

			// 左右
			if(targetDiff > 0)
			{
				m_OwnerMulti.SetMoveDircRight();
			}
			else
			{
				m_OwnerMulti.SetMoveDircLeft();
			}
			// 追いつくために速度補正
			float ratio = 1f + (Mathf.Abs(targetDiff) - 0.2f) * 0.8f;
			speedRatio *= ratio;
			
			// 移動
			float moveSpeed = m_Owner.GetMoveSpeed() * speedRatio;

			// Dash animation keeps its own playback speed; other animations are scaled to the
			// boosted movement.
			if(animId != appCharaAnim.DASH)
			{
				m_OwnerMulti.SetAnimSpeedFromMoveSpeed(moveSpeed * 0.8f);
			}
			
			m_OwnerMulti.SetFowardSpeed(moveSpeed);
			return true;
		}
		else if(Mathf.Abs(targetDiff) > 0.05f)
		{
			// 独自アニメ
			if(m_OwnerMulti.GetAnim() != animId)
			{
				m_OwnerMulti.PlayAnim(animId, 1, true );
			}
			
			// Moves a tenth of the remaining gap per call. For example, a gap of 0.1 moves 0.01,
			// so the copy eases in without overshooting.
			Vector3 vecMove = new Vector3(targetDiff * 0.1f,0,0);
			m_OwnerMulti.SetMoveVct(vecMove);
			return true;
		}

		return false;
	}

	/// <summary>
	/// 基本攻撃IDの取得
	/// </summary>
	protected virtual string GetBaseAttackId()
	{
		return m_Owner.GetAttackId();
	}

	/// <summary>
	/// 攻撃IDの取得
	/// </summary>
	protected virtual string GetAttackId()
	{
		// With no base attack id this returns null at once, before any level lookup.
		string attackId = GetBaseAttackId();

		if(attackId == null)
		{
			return null;
		}

		appTeamPlayer.Operation playerOperation = m_Owner.GetPlayerOperation();

		if(playerOperation != null)
		{
			// The weapon level comes from the team player's operation. Without one, the plain base
			// id is returned.
			int lv = playerOperation.GetWeaponLv(m_Owner.GetWeaponType());
			if(m_Owner.condition.HasType(appCondition.Type.WEAPON_LV_MAX))
			{
				lv = appTeamPlayer.Operation.WEAPON_LV_SPECIAL;
			}

			// For example, base id "atk" at level 2 becomes "atk_lv2". It is used only if such a
			// parameter exists; otherwise the base id is kept.
			string attackIdLvUp = attackId + "_lv" + lv;

			if(IsAttackParam(attackIdLvUp))
			{
				return attackIdLvUp;
			}
		}

		return attackId;
	}

	/// <summary>
	/// 攻撃パラメータの存在チェック
	/// </summary>
	public bool IsAttackParam(string attackId)
	{
		if(string.IsNullOrEmpty(attackId))
		{
			return false;
		}

		// Applies the same special-param remapping as SetAttackInfo, so the existence check
		// matches what SetAttackInfo will later load.
		appSpecialParam specialParam = m_Owner.GetSpecialParam();
		if(specialParam != null)
		{
			appSpecialParam.Attack specialAttack = specialParam.GetAttack(attackId);
			if(specialAttack != null)
			{
				attackId = specialAttack.attackId;
			}
		}

		if(m_Owner.GetAttackParam(attackId) == null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 攻撃アニメ再生（派生用）
	/// </summary>
	protected virtual bool PlayAttackAnm(appObject.AttackParam attackParam, bool combo)
	{
		// コンボ
		bool bCombo = false;
		// In combo mode the animation name comes from the base class work string. The attack's own
		// motion is used only if that string is empty or has no matching animation.
		if(combo)
		{
			string animName = GetWorkString();
			if(!string.IsNullOrEmpty(animName))
			{
				if(m_Owner.HasAnim(animName))
				{
					bCombo = true;
					m_Owner.PlayAnim(animName, attackParam.param.speed);
				}
			}

		}

		if(!bCombo)
		{
			// モーションを処理
			if(!m_Owner.HasAnim(attackParam.param.anmName))
			{
				return false;
			}

			// The combo state is cleared only when falling back to the attack's own motion, not
			// when a combo animation played.
			m_Owner.ClearAttackCombo();
			m_Owner.PlayAnim(attackParam.param.anmName, attackParam.param.speed);
		}

		return true;
	}

	/// <summary>
	/// 攻撃情報をセット
	/// </summary>
	/// <param name="attackId">攻撃ID</param>
	public virtual appObject.AttackInfo SetAttackInfo(appObject.DamageType damageType, string attackId, bool motionChange)
	{
		appObject.AttackInfo attackInfo = null;
		appObject.AttackParam attackParam = null;

		// 攻撃情報クリア
		m_Owner.ClearAttackInfo();

		if(string.IsNullOrEmpty(attackId))
		{
			return null;
		}

		appSpecialParam specialParams = m_Owner.GetSpecialParam();
		appSpecialParam.Attack specialAttack = null;
		if(specialParams != null)
		{
			specialAttack = specialParams.GetAttack(attackId);
			if(specialAttack != null)
			{
				// A special-param entry replaces the id, so the attack parameter is looked up
				// under the remapped id.
				attackId = specialAttack.attackId;
			}
		}

		// 攻撃パラメータ取得
		attackParam = m_Owner.GetAttackParam(attackId);
		if(attackParam == null)
		{
			return null;
		}

		// 攻撃情報を取得
		if(specialParams != null)
		{
			// The special overload is used whenever the owner has special params. specialAttack
			// may still be null here if the id had no entry.
			attackInfo = m_Owner.SetAttackInfo(damageType, specialAttack, attackParam, m_Owner.attackHit);
		}
		else
		{
			attackInfo = m_Owner.SetAttackInfo(damageType, attackParam, m_Owner.attackHit);
		}

		// Callers pass false to set hit data without changing the motion; air landing does this
		// and plays its own start animation later.
		if(motionChange)
		{
			// 攻撃モーション
			if(PlayAttackAnm(attackParam, false) == false)
			{
				return null;
			}
		}

		return attackInfo;
	}

	/// <summary>
	/// 攻撃情報を取得（モーション変更あり）
	/// </summary>
	/// <param name="attackId">攻撃ID</param>
	public virtual appObject.AttackInfo SetAttackInfo(appObject.DamageType damageType, string attackId)
	{
		return SetAttackInfo(damageType, attackId, true);
	}

	/// <summary>
	/// ジャンプアタックチェック
	/// </summary>
	public virtual bool CheckJumpCombo(bool force, bool input)
	{
		// 味方のみ
		if(m_Owner.isEnemy)
		{
			return false;
		}

		if(m_Owner.HasJumpCombo())
		{
			if(m_Owner.IsJumpComboLimit())
			{
				if(m_Owner.GetUpperSpeed() <= 0f)
				{
					if(force)
					{
						if(m_Owner.RequestAction(appCharaAction.Type.JUMP_COMBO_ATTACK))
						{
							return true;
						}
					}
					else if(input)
					{
						appObject.OperationType opType = m_Owner.element.GetOperationType();
						if(appObjectUtil.IsAttack(opType))
						{
							if(m_Owner.RequestAction(appCharaAction.Type.JUMP_COMBO_ATTACK))
							{
								return true;
							}
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// 位置インデックス取得
	/// </summary>
	public virtual int GetPosIndex()
	{
		appTeamPlayer player = m_Owner.GetPlayer();
		if(player != null)
		{
			return player.GetGroupPosIndex(m_Owner.element);
		}
		// -1 means the owner has no team player and therefore no group slot.
		return -1;
	}

	/// <summary>
	/// リセット位置の取得
	/// </summary>
	public virtual Vector3 GetResetPos()
	{
		appTeamPlayer player = m_Owner.GetPlayer();
		if(player != null)
		{
			// Starts from the group slot position and snaps it onto a floor found up to 100 units
			// below.
			Vector3 pos = player.GetGroupPos(m_Owner.element);
			Vector3 cpos = pos;
			if(m_Owner.CheckHitFloor(ref cpos, pos, -100, m_Owner.GetBodyRadius()) != null)
			{
				pos.y = cpos.y;
			}
			
			Vector3 vecPos = m_Owner.GetPos();
			// Casts horizontally from the current position toward the slot. If a wall is hit, the
			// wall contact point replaces the slot and is snapped to the floor again, so the reset
			// never goes through a wall.
			if(m_Owner.CheckHitWall(ref cpos, vecPos, pos.x - vecPos.x, m_Owner.GetBodyRadius()) != null)
			{
				pos = cpos;
				if(m_Owner.CheckHitFloor(ref cpos, pos, -100, m_Owner.GetBodyRadius()) != null)
				{
					pos.y = cpos.y;
				}
			}
			return pos;
		}
		return m_Owner.GetPos();
	}

	/// <summary>
	/// 変化アクションかをチェック
	/// </summary>
	/// <param name="actionType">アクションタイプ</param>
	/// <returns>変化アクションか</returns>
	public virtual bool IsActionChangeTo(Type actionType)
	{
		if(m_Owner == null)
		{
			return false;
		}

		// Calls the base class's int version directly, so it does not loop back into the int
		// override below.
		return base.IsActionChangeTo((int)actionType);
	}

	/// <summary>
	/// 変化アクションかをチェック
	/// </summary>
	/// <param name="actionType">アクションタイプ</param>
	/// <returns>変化アクションか</returns>
	public override bool IsActionChangeTo(int actionType)
	{
		if(m_Owner == null)
		{
			return false;
		}

		// Routes int callers to the Type overload, so subclasses only need to override the Type
		// version to affect both.
		return IsActionChangeTo((Type)actionType);
	}

	/// <summary>
	/// 変化可能アクションかをチェック
	/// </summary>
	/// <param name="actionType">アクションタイプ</param>
	/// <returns>変化可能アクションかを返す</returns>
	public virtual bool IsActionChangeFrom(Type actionType)
	{
		if(m_Owner == null)
		{
			return false;
		}

		// Calls the base class's int version directly, so it does not loop back into the int
		// override below.
		return base.IsActionChangeFrom((int)actionType);
	}

	/// <summary>
	/// 変化可能アクションかをチェック
	/// </summary>
	/// <param name="actionType">アクションタイプ</param>
	/// <returns>変化可能アクションかを返す</returns>
	public override bool IsActionChangeFrom(int actionType)
	{
		if(m_Owner == null)
		{
			return false;
		}

		return IsActionChangeFrom((Type)actionType);
	}

	/// <summary>
	/// 更新OK？
	/// </summary>
	/// <returns>更新OKか</returns>
	public virtual bool IsUpdatePause()
	{
		// ポーズ
		if(m_Owner != null)
		{
			if(m_Owner.IsActionPause())
			{
				return true;
			}
		}

		return false;
	}

	///////////////////////////////////////////////////////////////////////////
	// アクション管理系
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// アクション開始時処理
	/// </summary>
	public override void OnBegin()
	{
		base.OnBegin();

		if(m_Owner != null)
		{
			// Passes the int action id so the owner can react to this action starting.
			m_Owner.OnActionBegin(type);
		}
	}

	/// <summary>
	/// アクション切り替わり時処理
	/// </summary>
	public override void OnChanged()
	{
		base.OnChanged();
		
		if(m_Owner != null)
		{
			// Hit stop is cleared on every action change, even while paused.
			m_Owner.ClearHitStop();

			if(!m_Owner.IsActionPause())
			{
				// 各プレイヤー + 味方 + ローカル + 子分は送らない
				if(m_Owner.isAlly && m_Owner.isLocalObject && !m_Owner.isKobun)
				{
					SendAction();
				}
			}
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override bool OnUpdateOperation()
	{
		// 親の処理
		if(base.OnUpdateOperation())
		{
			// If the base class handles the operation, the subclass's UpdateOperation is skipped
			// for this frame.
			return true;
		}

		if(m_Owner == null || IsUpdatePause())
		{
			return false;
		}

		// 自身の更新
		if(UpdateOperation())
		{
			m_Owner.ClearHitStop();

			return true;
		}

		return false;
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void OnUpdate()
	{
		base.OnUpdate();

		if(m_Owner == null || IsUpdatePause())
		{
			// While paused, the action is forced back to NUT; the check stops NUT from
			// re-requesting itself.
			if(actionType != Type.NUT)
			{
				m_Owner.RequestAction(Type.NUT);
			}
			return;
		}

		// 更新
		Update();
	}

	/// <summary>
	/// アクション終了時処理
	/// </summary>
	public override void OnEnd()
	{
		if(m_Owner != null)
		{
			m_Owner.OnActionEnd(type);
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// マルチプレイ
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 送信
	/// </summary>
	public virtual void SendAction()
	{
		// Sends the int action type to the OTHERS receiver group, which is how the remote copies
		// learn of the change.
		appBattleEvent.instance.ObjectAction(appBattleEvent.ReceiverGroup.OTHERS, m_Owner.elementBase, (int)actionType);
	}
}

/*
 * Runs a boss attack whose fire-loop phase moves the boss toward a destination, using the phase
 * machine of appBossAction_Attack. OnBegin reads the move and loop parameters and works out a
 * destination and direction from a relative distance, an area-absolute point or the nearest
 * player. It also sets the operation type that steers later movement and facing. Update moves the
 * boss during FireLoop until it passes the destination, hits a wall or floor, or runs out of time,
 * and can cut the attack short once enough net damage is taken. OnEnd restores the facing and the
 * wall-hit settings captured at the start.
 */
using UnityEngine;

public class appBossAction_MoveAttack : appBossAction_Attack
{
	private bool m_IsEnableMoveY;

	private bool m_IsDistToAbsPos;

	private bool m_IsTargetPlayer;

	private bool m_StopCheckWallFloor;

	/// <summary>
	/// Signed y travel; its sign picks whether Update ends on y at or above, or at or below, the
	/// destination, and zero disables the y check.
	/// </summary>
	private float m_DstMoveDistY;

	private bool m_DirLockLeft;

	private Vector3 m_MoveStartPos = Vector3.zero;

	private Vector3 m_MoveDstPos = Vector3.zero;

	/// <summary>
	/// Signed x travel where a positive value moves left, because the relative destination is start
	/// x minus this; zero disables the x arrival check.
	/// </summary>
	private float m_DstMoveDist = 1f;

	private float m_MoveSpdRate = 1f;

	private Vector3 m_OffsetTargetPlayer = Vector3.zero;

	/// <summary>
	/// Phase time after which the move stops; it is checked only in stop-on-wall-or-floor mode.
	/// </summary>
	private float m_MoveTimeLimit = 10f;

	protected bool m_IgnoreWallHit;

	protected bool m_OnlyWallHit;

	private bool m_DamageCanceled;

	/// <summary>
	/// Net damage that cancels the attack; zero or less disables cancelling.
	/// </summary>
	private float m_CancelDamageAmount;

	private float m_ChargeStartHitpoint;

	/// <summary>
	/// Healing received since OnBegin, added back so that recovery does not hide damage taken.
	/// </summary>
	private float m_CurrentRecoverSum;

	/// <summary>
	/// The wall check, the wall-hit-disable option, and the battle-mode flip and angle as they were
	/// at OnBegin; OnEnd restores the wall settings and IsReverseDispDirc reads the flip and angle.
	/// </summary>
	private bool m_DefaultWallHit;

	private bool m_DefaultIsOptionWallHitDisable;

	private bool m_DefaultModeFlip;

	private float m_DefaultModeAngle;

	/// <summary>
	/// Normalized move direction, used for velocity and facing only when y movement is on.
	/// </summary>
	private Vector3 m_MoveDir = Vector3.left;

	private string m_CancelDamageAnimation = string.Empty;

	public appBossAction_MoveAttack(appChara owner) : base(owner)
	{
	}

	/// <summary>
	/// Fraction of the move done, measured with Manhattan distances: start (0,0), destination
	/// (-10,5) and position (-5,2.5) give 7.5/15 = 0.5. The result is not clamped.
	/// </summary>
	public float GetMoveDistanceRate()
	{
		float result = 0f;
		Vector3 pos = this.m_Owner.GetPos();
		float num = Mathf.Abs(pos.x - this.m_MoveStartPos.x) + Mathf.Abs(pos.y - this.m_MoveStartPos.y);
		float num2 = Mathf.Abs(this.m_MoveDstPos.x - this.m_MoveStartPos.x) + Mathf.Abs(this.m_MoveDstPos.y - this.m_MoveStartPos.y);
		result = num / num2;
		return result;
	}

	public override bool Initialize(sysActionController controller)
	{
		return base.Initialize(controller);
	}

	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// Damage is measured against the hit points at OnBegin with healing added back: a start of
	/// 1000, 50 healed and life now 850 give 1000-(850-50) = 200. At the threshold, the cancel
	/// animation plays, End is entered if available and the projectile is removed. On later frames
	/// the method only waits for the animation to end before going neutral.
	/// </summary>
	private void CheckCancelChargeAttack()
	{
		if (this.m_DamageCanceled)
		{
			if (this.boss.IsAnimEnd())
			{
				this.boss.RequestActionNeutral();
			}
		}
		else if (0f < this.m_CancelDamageAmount)
		{
			float num = this.m_ChargeStartHitpoint - (this.boss.element.GetLife() - this.m_CurrentRecoverSum);
			if (this.m_CancelDamageAmount <= num)
			{
				this.boss.PlayAnim(this.m_CancelDamageAnimation, 1f);
				if (base.IsEnablePhase(appBossAction_Attack.Phase.End) && base.HaveAnim(appBossAction_Attack.Phase.End))
				{
					base.ChangePhase(appBossAction_Attack.Phase.End);
				}
				if (this.boss.projectile != null)
				{
					this.boss.projectile.ForceDead();
				}
				this.m_DamageCanceled = true;
			}
		}
	}

	/// <summary>
	/// Healing reported here is added back in the damage check, so net damage stays correct.
	/// </summary>
	public void AddCurrentRecoverSum(float recoverValue)
	{
		this.m_CurrentRecoverSum += recoverValue;
	}

	public override void Update()
	{
		base.Update();
		// Once cancelled, the fire-loop movement below is skipped.
		this.CheckCancelChargeAttack();
		appObject.OperationType operationType = this.m_Owner.element.GetOperationType();
		if (!this.m_DamageCanceled && base.phase == appBossAction_Attack.Phase.FireLoop)
		{
			// A wall hit ends the fire loop in every mode: it goes to End when that phase is
			// enabled and animated, otherwise straight to neutral.
			if (this.m_Owner.IsWallHitResult())
			{
				if (base.IsEnablePhase(appBossAction_Attack.Phase.End) && base.HaveAnim(appBossAction_Attack.Phase.End))
				{
					base.ChangePhase(appBossAction_Attack.Phase.End);
					this.PlayAnim(base.phase);
				}
				else
				{
					this.boss.RequestActionNeutral();
					return;
				}
			}
			if (!this.m_OnlyWallHit)
			{
				bool flag = false;
				// Stop-on-wall-or-floor mode ignores the destination and stops on a floor hit or
				// when the phase time reaches the limit.
				if (this.m_StopCheckWallFloor)
				{
					if (this.m_Owner.IsFloorHitResult())
					{
						if (base.IsEnablePhase(appBossAction_Attack.Phase.End) && base.HaveAnim(appBossAction_Attack.Phase.End))
						{
							base.ChangePhase(appBossAction_Attack.Phase.End);
							this.PlayAnim(base.phase);
						}
						else
						{
							this.boss.RequestActionNeutral();
							return;
						}
					}
					if (this.m_PhaseElapse >= this.m_MoveTimeLimit)
					{
						flag = true;
					}
				}
				else
				{
					// Arrival on x depends on direction: moving left ends at or left of the
					// destination x, and any other operation type ends at or right of it.
					if (this.m_DstMoveDist != 0f)
					{
						if (operationType == appObject.OperationType.MOVE_LEFT)
						{
							if (this.m_Owner.GetPos().x <= this.m_MoveDstPos.x)
							{
								flag = true;
							}
						}
						else if (this.m_Owner.GetPos().x >= this.m_MoveDstPos.x)
						{
							flag = true;
						}
					}
					if (this.m_IsEnableMoveY)
					{
						if (this.m_DstMoveDistY > 0f)
						{
							if (this.m_Owner.GetPos().y >= this.m_MoveDstPos.y)
							{
								flag = true;
							}
						}
						else if (this.m_DstMoveDistY < 0f)
						{
							if (this.m_Owner.GetPos().y <= this.m_MoveDstPos.y)
							{
								flag = true;
							}
						}
					}
				}
				if (flag)
				{
					// When UpdatePhase reports true and there is no End animation, the boss goes
					// neutral; either way, no movement is applied this frame.
					if (base.UpdatePhase())
					{
						if (!base.HaveAnim(appBossAction_Attack.Phase.End))
						{
							this.boss.RequestActionNeutral();
						}
					}
					return;
				}
			}
			// Speed is reapplied every FireLoop frame.
			this.UpdateSpeed(this.m_MoveSpdRate);
			Vector3 dirc = Vector3.left;
			if (operationType == appObject.OperationType.MOVE_RIGHT || operationType == appObject.OperationType.DASH_RIGHT)
			{
				dirc = Vector3.right;
			}
			else if (operationType == appObject.OperationType.MOVE_LEFT || operationType == appObject.OperationType.DASH_LEFT)
			{
				dirc = Vector3.left;
			}
			this.m_Owner.SetMoveDirc(dirc);
			if (!this.m_DirLockLeft)
			{
				if (this.m_IsEnableMoveY)
				{
					// With y movement the boss faces along the move direction, negated when the
					// battle mode is flipped, and any battle-mode angle is reset to 0.
					Vector3 vector = this.m_MoveDir;
					if (this.boss.BattleModeDispFlipHH)
					{
						vector.x *= -1f;
						vector.y *= -1f;
					}
					if (this.boss.BattleModeAngleOffset != 0f)
					{
						this.boss.SetBattleModeParam(0f);
					}
					this.m_Owner.SetDispDirc(vector);
				}
				else
				{
					// The left/right facing is mirrored when the starting battle mode needs it.
					if (this.IsReverseDispDirc())
					{
						dirc.x *= -1f;
					}
					this.m_Owner.SetDispDirc(dirc);
				}
			}
		}
		else if (base.phase == appBossAction_Attack.Phase.Ready || base.phase == appBossAction_Attack.Phase.ReadyLoop || base.phase == appBossAction_Attack.Phase.Fire)
		{
			// During the Ready, ReadyLoop and Fire phases the nearest player is re-targeted each
			// frame, so the destination follows the player until the fire loop starts.
			if (this.m_IsTargetPlayer)
			{
				this.UpdateTargetPosPlayer();
			}
		}
		else if (base.phase != appBossAction_Attack.Phase.Finish && base.phase != appBossAction_Attack.Phase.FinishLoop)
		{
			// In every other phase except the two finish phases, facing follows the operation type
			// unless locked left, and movement follows facing.
			if (!this.m_DirLockLeft)
			{
				if (operationType == appObject.OperationType.MOVE_RIGHT || operationType == appObject.OperationType.DASH_RIGHT)
				{
					if (this.IsReverseDispDirc())
					{
						this.m_Owner.SetDispDircLeft();
					}
					else
					{
						this.m_Owner.SetDispDircRight();
					}
				}
				else if (operationType == appObject.OperationType.MOVE_LEFT || operationType == appObject.OperationType.DASH_LEFT)
				{
					if (this.IsReverseDispDirc())
					{
						this.m_Owner.SetDispDircRight();
					}
					else
					{
						this.m_Owner.SetDispDircLeft();
					}
				}
			}
			this.m_Owner.SetMoveDirc(this.m_Owner.GetDispDirc());
		}
	}

	/// <summary>
	/// True when the battle mode at OnBegin was unflipped at 180 or 90 degrees, or flipped at 0;
	/// callers then swap left and right facing.
	/// </summary>
	private bool IsReverseDispDirc()
	{
		return (!this.m_DefaultModeFlip && this.m_DefaultModeAngle == 180f) || (!this.m_DefaultModeFlip && this.m_DefaultModeAngle == 90f) || (this.m_DefaultModeFlip && this.m_DefaultModeAngle == 0f);
	}

	/// <summary>
	/// Without y movement, forward speed is move speed times the rate (4 and 1.5 give 6), and the
	/// animation speed follows the unscaled speed. With y movement, a vector along m_MoveDir is set
	/// instead, scaled by the boss's experience delta time.
	/// </summary>
	public virtual void UpdateSpeed(float speed)
	{
		float num = this.m_Owner.GetMoveSpeed() * speed;
		if (!this.m_IsEnableMoveY)
		{
			this.m_Owner.SetAnimSpeedFromMoveSpeed(this.m_Owner.GetMoveSpeed());
			this.m_Owner.SetFowardSpeed(num);
		}
		else
		{
			Vector3 vector = this.m_MoveDir * num;
			vector *= this.boss.GetExperienceDeltaTime();
			this.m_Owner.SetMoveVct(vector);
		}
	}

	public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		return base.IsActionChangeTo(actionType);
	}

	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		return base.IsActionChangeFrom(actionType);
	}

	public override void OnBegin()
	{
		base.OnBegin();
		this.m_MoveStartPos = this.m_Owner.GetPos();
		this.m_MoveDstPos = Vector3.zero;
		this.m_DstMoveDist = 1f;
		this.m_MoveSpdRate = 1f;
		this.m_IsEnableMoveY = false;
		this.m_IsDistToAbsPos = false;
		this.m_IsTargetPlayer = false;
		this.m_OffsetTargetPlayer = Vector3.zero;
		this.m_StopCheckWallFloor = false;
		this.m_MoveTimeLimit = 10f;
		this.m_DstMoveDistY = 0f;
		this.m_MoveDir = Vector3.left;
		this.m_IgnoreWallHit = false;
		this.m_OnlyWallHit = false;
		this.m_DamageCanceled = false;
		this.m_CancelDamageAmount = 0f;
		// Hit points at the start are the base for the net-damage check.
		this.m_ChargeStartHitpoint = this.boss.element.GetLife();
		this.m_CurrentRecoverSum = 0f;
		this.m_CancelDamageAnimation = string.Empty;
		this.m_DirLockLeft = false;
		this.m_DefaultWallHit = this.m_Owner.HitCheckWall;
		this.m_DefaultIsOptionWallHitDisable = this.m_Owner.element.IsOption(appObjectElement.OPTION_WALLHIT_DISABLE);
		this.m_DefaultModeFlip = this.boss.BattleModeDispFlipHH;
		this.m_DefaultModeAngle = this.boss.BattleModeAngleOffset;
		appBossActionWorkInfo appBossActionWorkInfo = base.GetWork() as appBossActionWorkInfo;
		if (appBossActionWorkInfo != null)
		{
			appBossActionWorkInfoParam.MoveAttackParam moveAttackParam = appBossActionWorkInfo.actParam as appBossActionWorkInfoParam.MoveAttackParam;
			if (moveAttackParam != null)
			{
				int teamNum = 1;
				if (appTeamManager.instance != null && appTeamManager.instance.GetTeamNum() > 1)
				{
					teamNum = appTeamManager.instance.GetTeamNum();
				}
				if (moveAttackParam.loopParam != null)
				{
					this.m_StartLoopTime = moveAttackParam.loopParam.startLoopTime;
					this.m_ReadyLoopTime = moveAttackParam.loopParam.readyLoopTime;
					this.m_FinishLoopTime = moveAttackParam.loopParam.finishLoopTime;
					float cancelRate = 1f;
					// Two or three teams select a cancel rate for that team count; any other count
					// uses 1.
					switch (teamNum)
					{
					case 2:
						cancelRate = moveAttackParam.cancelDamageRateTwo;
						break;
					case 3:
						cancelRate = moveAttackParam.cancelDamageRateThree;
						break;
					}
					float cancelAmount = moveAttackParam.cancelDamageAmount;
					// The amount may be a fraction of max life: 0.1 of 5000 is 500, and a two-team
					// rate of 1.5 then makes the threshold 750.
					if (moveAttackParam.cancelDamageValueIsRate)
					{
						float lifeMax = this.boss.elementBase.GetLifeMax();
						cancelAmount = lifeMax * cancelAmount;
					}
					this.m_CancelDamageAmount = cancelAmount * cancelRate;
					if (0f < this.m_CancelDamageAmount)
					{
						this.m_CancelDamageAnimation = moveAttackParam.cancelDamageAnimation;
					}
					// The countdown covers the current animation plus the start and ready loops;
					// fire-loop time is set to float.MaxValue so the checks in Update, not time,
					// end the fire loop.
					this.boss.OverwriteCountdown(this.m_Owner.animation.GetState().length + this.m_StartLoopTime + this.m_ReadyLoopTime, float.MaxValue, new Color(1f, 0f, 0f));
					this.m_FireLoopTime = float.MaxValue;
				}
				if (moveAttackParam.moveParam != null)
				{
					this.m_DstMoveDist = moveAttackParam.moveParam.distanceX;
					this.m_MoveSpdRate = moveAttackParam.moveParam.speed;
					this.m_DirLockLeft = moveAttackParam.moveParam.dircLeft;
					if (this.m_DirLockLeft)
					{
						this.m_Owner.SetDispDircLeft();
					}
					this.m_IsEnableMoveY = moveAttackParam.moveParam.isEnableMoveY;
					// Y movement needs gravity to be ignored; otherwise a warning is logged and y
					// movement is turned off.
					if (this.m_IsEnableMoveY && !this.boss.GetIgnoreGrv())
					{
						Debug.LogWarning("appBossAction_MoveAttack : Y移動を設定されているが、重力無視で無いので正常に動作しません。");
						this.m_IsEnableMoveY = false;
					}
					if (this.m_IsEnableMoveY)
					{
						this.m_IsDistToAbsPos = moveAttackParam.moveParam.isDistToAbsPos;
						this.m_IsTargetPlayer = moveAttackParam.moveParam.isTargetPlayer;
						this.m_DstMoveDistY = moveAttackParam.moveParam.distanceY;
						// x is negated because a positive distance means moving left: distances 3
						// and 4 give the direction (-0.6, 0.8).
						this.m_MoveDir.x = -this.m_DstMoveDist;
						this.m_MoveDir.y = this.m_DstMoveDistY;
						this.m_MoveDir.Normalize();
						if (this.m_IsTargetPlayer)
						{
							this.m_OffsetTargetPlayer = moveAttackParam.moveParam.offsetTargetPlayer;
							this.m_StopCheckWallFloor = moveAttackParam.moveParam.stopCheckWallFloor;
							this.m_MoveTimeLimit = moveAttackParam.moveParam.moveTimeLimit;
						}
					}
				}
				this.m_Owner.element.SetOperationType(appObject.OperationType.MOVE_LEFT);
				// A negative x distance means moving right.
				if (this.m_DstMoveDist < 0f)
				{
					this.m_Owner.element.SetOperationType(appObject.OperationType.MOVE_RIGHT);
				}
				this.m_IgnoreWallHit = moveAttackParam.ignoreWallHit;
				// Ignoring walls turns the wall check off unless stop-on-wall-or-floor mode needs
				// it; only-wall-hit mode forces the check on and clears the disable option.
				if (this.m_IgnoreWallHit && !this.m_StopCheckWallFloor)
				{
					this.m_Owner.SetHitCheckWall(false);
				}
				this.m_OnlyWallHit = moveAttackParam.onlyWallHit;
				if (this.m_OnlyWallHit)
				{
					this.m_Owner.SetHitCheckWall(true);
					this.m_Owner.element.ResetOption(appObjectElement.OPTION_WALLHIT_DISABLE);
				}
			}
		}
		// Relative destination: x minus the x distance, then y plus the y distance when y movement
		// is on.
		this.m_MoveDstPos = this.m_MoveStartPos;
		this.m_MoveDstPos.x -= this.m_DstMoveDist;
		if (this.m_IsEnableMoveY)
		{
			this.m_MoveDstPos.y += this.m_DstMoveDistY;
			if (this.m_IsDistToAbsPos || this.m_IsTargetPlayer)
			{
				appStageSetting stageSetting = appTeamManager.localTeam.stageSetting;
				if (stageSetting != null)
				{
					appStageSetting.AreaInfo currentArea = stageSetting.GetCurrentArea();
					if (currentArea != null)
					{
						if (this.m_IsDistToAbsPos)
						{
							// Absolute mode measures both distances from the area offset plus
							// start, adding x rather than subtracting it, and recomputes the
							// direction from the start position.
							this.m_MoveDstPos = currentArea.offset + currentArea.start;
							this.m_MoveDstPos.x += this.m_DstMoveDist;
							this.m_MoveDstPos.y += this.m_DstMoveDistY;
							this.m_MoveDir = this.m_MoveDstPos - this.m_MoveStartPos;
							this.m_MoveDir.Normalize();
						}
						else if (this.m_IsTargetPlayer)
						{
							this.UpdateTargetPosPlayer();
						}
						// The operation type is reset from the final direction; a zero x counts as
						// right.
						this.m_Owner.element.SetOperationType(appObject.OperationType.MOVE_LEFT);
						if (this.m_MoveDir.x >= 0f)
						{
							this.m_Owner.element.SetOperationType(appObject.OperationType.MOVE_RIGHT);
						}
					}
				}
			}
		}
	}

	public override void OnEnd()
	{
		base.OnEnd();
		// Facing and operation type are always reset to left; the wall check returns to its
		// OnBegin value, and the disable option is set again if it was on then.
		this.m_Owner.element.SetOperationType(appObject.OperationType.MOVE_LEFT);
		this.m_Owner.SetDispDircLeft();
		this.m_Owner.SetHitCheckWall(this.m_DefaultWallHit);
		if (this.m_DefaultIsOptionWallHitDisable)
		{
			this.m_Owner.element.SetOption(appObjectElement.OPTION_WALLHIT_DISABLE);
		}
	}

	/// <summary>
	/// Targets the ground position of the local team member nearest the start position, adds the
	/// offset and keeps the start z. The signed distances are then target minus start, so a target
	/// to the left gives a negative x distance, unlike the configured convention.
	/// </summary>
	protected void UpdateTargetPosPlayer()
	{
		if (this.m_IsTargetPlayer)
		{
			float num = float.MaxValue;
			int memberCount = appTeamManager.localPlayer.GetMemberCount();
			for (int i = 0; i < memberCount; i++)
			{
				appTeamPlayer.Member member = appTeamManager.localPlayer.GetMember(i);
				if (member != null)
				{
					appObject @object = member.GetObject();
					if (@object != null)
					{
						Vector3 groundDownPos = @object.GetGroundDownPos();
						float num2 = Vector3.Distance(this.m_MoveStartPos, groundDownPos);
						if (num2 < num)
						{
							num = num2;
							this.m_MoveDstPos = groundDownPos;
						}
					}
				}
			}
			this.m_MoveDstPos += this.m_OffsetTargetPlayer;
			this.m_MoveDstPos.z = this.m_MoveStartPos.z;
			this.m_MoveDir = this.m_MoveDstPos - this.m_MoveStartPos;
			this.m_DstMoveDist = this.m_MoveDir.x;
			this.m_DstMoveDistY = this.m_MoveDir.y;
			this.m_MoveDir.Normalize();
			this.m_Owner.element.SetOperationType(appObject.OperationType.MOVE_LEFT);
			if (this.m_MoveDir.x >= 0f)
			{
				this.m_Owner.element.SetOperationType(appObject.OperationType.MOVE_RIGHT);
			}
		}
	}
}

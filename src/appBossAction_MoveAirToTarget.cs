/*
 * Moves a boss through the air from its current position to a target point that is resolved once,
 * in three animation steps: start, loop and end. OnBegin records the starting position, flip,
 * angle and fall state. It then reads the move parameters from the action's work info and turns
 * them into a final world position. Update moves the boss only while the step is LOOP, which
 * begins once the start animation finishes. The boss's progress along the start-to-target path
 * drives a gradual battle-mode rotation and a one-time flip. OnEnd restores the starting state if
 * the move is cut off before the end step.
 */
using System.Collections.Generic;
using UnityEngine;

public class appBossAction_MoveAirToTarget : appBossAction
{
	/// <summary>
	/// Chooses how Update advances the boss on each LOOP frame.
	/// </summary>
	public enum MoveType
	{
		CONSTANT_VELOCITY_STRAIGHT,
		LINEAR_INTERPOLATION,
		SPLINE,
		MAX
	}

	/// <summary>
	/// Chooses which kind of area element OnBegin searches for the target; NONE means TargetPos is
	/// an offset from the area origin instead.
	/// </summary>
	public enum SpecialTargetType
	{
		NONE = -1,
		GIMMICK,
		ENEMY,
		PLAYER,
		MAX
	}

	/// <summary>
	/// The order matches the suffix array in PlayStepAnimation, which indexes it by the enum value.
	/// </summary>
	protected enum STEP
	{
		START,
		LOOP,
		END
	}

	/// <summary>
	/// The resolved target plus its offset, with z forced to the start z; the boss is snapped here
	/// when the move ends.
	/// </summary>
	protected Vector3 m_TargetFinalPos = Vector3.zero;

	protected Vector3 m_StartPos = Vector3.zero;

	protected bool m_StartFlip;

	protected bool m_StartIsFall;

	/// <summary>
	/// Sampled at the top of each Update, before base.Update and before this frame's movement.
	/// </summary>
	protected Vector3 m_PrePos = Vector3.zero;

	protected float m_MoveTimer;

	protected float m_MoveTimeMax;

	protected appBossAction_MoveAirToTarget.MoveType m_MoveType;

	protected Vector3 m_TargetPos = Vector3.zero;

	/// <summary>
	/// Its meaning depends on MoveType: for constant velocity it is the fraction of the whole path
	/// covered per frame, and for interpolation the Lerp fraction of the remaining distance; the
	/// spline path does not read it.
	/// </summary>
	protected float m_SpeedRate = 1f;

	protected appBossAction_MoveAirToTarget.SpecialTargetType m_SpecialTarget = appBossAction_MoveAirToTarget.SpecialTargetType.NONE;

	protected string m_TargetObjectRefID = string.Empty;

	protected Vector3 m_TargetOffset = Vector3.zero;

	/// <summary>
	/// Derivatives of the y offset with respect to normalized spline time, at t=0 and t=1.
	/// </summary>
	protected float m_MoveStartSlope;

	protected float m_MoveEndSlope;

	protected float m_RotateZ;

	/// <summary>
	/// Path fraction at which rotation toward m_RotateZ begins; from there the angle changes
	/// linearly up to fraction 1.
	/// </summary>
	protected float m_RotateStartTiming;

	protected bool m_IsFlip;

	protected float m_FlipStartTiming;

	/// <summary>
	/// Battle-mode angle when the action began; m_NeedRotateZ is the signed difference from here to
	/// m_RotateZ.
	/// </summary>
	protected float m_StartRotateZ;

	protected float m_NeedRotateZ;

	protected appBossAction_MoveAirToTarget.STEP m_Step;

	public appBossAction_MoveAirToTarget(appCharaBoss owner) : base("moveair", appBossAction.Type.MOVE_AIR, owner)
	{
	}

	public appBossAction_MoveAirToTarget(string name, appBossAction.Type actType, appCharaBoss owner) : base(name, actType, owner)
	{
	}

	public override void Update()
	{
		this.m_PrePos = this.m_Owner.GetPos();
		base.Update();
		if (this.m_Step == appBossAction_MoveAirToTarget.STEP.LOOP)
		{
			// The timer advances only in LOOP, so spline time starts when the loop step starts.
			this.m_MoveTimer += this.boss.GetExperienceDeltaTime();
			bool isEnd = false;
			Vector3 path = this.m_TargetFinalPos - this.m_StartPos;
			switch (this.m_MoveType)
			{
			case appBossAction_MoveAirToTarget.MoveType.CONSTANT_VELOCITY_STRAIGHT:
			{
				Vector3 pos = this.boss.GetPos();
				// Each frame adds a fixed fraction of the whole path: path (10,0) with rate 0.25
				// gives a step of (2.5,0), so the move takes about four frames.
				Vector3 vector = path * this.m_SpeedRate;
				Vector3 remaining = this.m_TargetFinalPos - (pos + vector);
				// The summed products stay positive only while the remaining offset after this step
				// still points along the full path; an axis with no travel adds zero.
				float num = path.x * remaining.x;
				float num2 = path.y * remaining.y;
				// Example: path (10,0), step (2.5,0) and boss at x=8 leave a remaining x of
				// 10-10.5=-0.5, a product of -5. The step is not applied, and the end step snaps
				// the boss to the target.
				if (num + num2 > 0f)
				{
					this.m_Owner.SetMoveVct(vector);
				}
				else
				{
					this.m_Owner.ResetMoveVct();
					isEnd = true;
				}
				break;
			}
			case appBossAction_MoveAirToTarget.MoveType.LINEAR_INTERPOLATION:
			{
				// Each frame covers the fraction m_SpeedRate of the remaining distance, so speed
				// falls off near the target: with rate 0.1 and 10 units left, the boss ends the
				// frame 9 units away. The move ends within 0.5 units.
				Vector3 pos2 = Vector3.Lerp(this.boss.GetPos(), this.m_TargetFinalPos, this.m_SpeedRate);
				this.m_Owner.SetPos(pos2);
				Vector3 pos3 = this.boss.GetPos();
				float num3 = Vector3.Distance(this.m_TargetFinalPos, pos3);
				if (num3 <= 0.5f)
				{
					isEnd = true;
				}
				break;
			}
			case appBossAction_MoveAirToTarget.MoveType.SPLINE:
				// t runs from 0 to 1 over m_MoveTimeMax of experience time; on the first frame the
				// timer passes it, the move ends and the end step snaps the boss to the target.
				if (this.m_MoveTimer <= this.m_MoveTimeMax)
				{
					float t = this.m_MoveTimer / this.m_MoveTimeMax;
					if (1f < t)
					{
						t = 1f;
					}
					float dx = this.m_TargetFinalPos.x - this.m_StartPos.x;
					float dy = this.m_TargetFinalPos.y - this.m_StartPos.y;
					// x eases in and out with zero slope at both ends, y uses the configured end
					// slopes, and z stays at the start z.
					this.m_Owner.SetPos(this.m_StartPos + new Vector3(this.CalculateFunctionCurve0_1(t, dx), this.CalculateFunctionCurve0_1(t, this.m_MoveStartSlope, this.m_MoveEndSlope, dy), 0f));
				}
				else
				{
					isEnd = true;
				}
				break;
			}
			Vector3 offset = this.m_Owner.GetPos() - this.m_StartPos;
			// Progress is the current offset projected onto the start-to-target path, as a fraction
			// of its length; a curved path can give fractions slightly outside 0..1.
			float progress = Vector3.Dot(offset, path) / path.sqrMagnitude;
			// Example: a timing of 0.5 and progress of 0.75 give a rate of 0.5, so the angle is
			// halfway from the start angle to m_RotateZ.
			if (progress >= this.m_RotateStartTiming)
			{
				float rotateRate = (progress - this.m_RotateStartTiming) / (1f - this.m_RotateStartTiming);
				float batchangle = this.m_StartRotateZ + this.m_NeedRotateZ * rotateRate;
				this.boss.SetBattleModeParam(batchangle);
			}
			// The flip is applied once progress reaches its timing, and only if the current flip
			// differs.
			if (progress >= this.m_FlipStartTiming && this.boss.BattleModeDispFlipHH != this.m_IsFlip)
			{
				this.boss.SetBattleModeParam(this.m_IsFlip);
			}
			if (isEnd)
			{
				// The final flip and angle are set exactly on arrival, however far the gradual
				// rotation got.
				this.boss.SetBattleModeParam(this.m_IsFlip, this.m_RotateZ);
				this.m_Owner.SetPos(this.m_TargetFinalPos);
				this.PlayStepAnimation(appBossAction_MoveAirToTarget.STEP.END);
			}
		}
		// START hands over to LOOP only when its animation ends, so movement waits for it; when
		// END finishes, a neutral action is requested.
		if (this.m_Owner.IsAnimEnd())
		{
			switch (this.m_Step)
			{
			case appBossAction_MoveAirToTarget.STEP.START:
				this.PlayStepAnimation(appBossAction_MoveAirToTarget.STEP.LOOP);
				break;
			case appBossAction_MoveAirToTarget.STEP.END:
				this.boss.RequestActionNeutral();
				break;
			}
		}
	}

	/// <summary>
	/// Cubic Hermite curve from 0 at t=0 to v1 at t=1, with slope v0r at the start and v1l at the
	/// end; the last term is the two-argument curve. With both slopes 0, t=0.5 and v1=10 give 5.
	/// </summary>
	private float CalculateFunctionCurve0_1(float t, float v0r, float v1l, float v1)
	{
		float num = t - 1f;
		return (t * v1l + num * v0r) * num * t + t * t * (num + num - 1f) * -v1;
	}

	/// <summary>
	/// Smoothstep scaled by v1, which equals v1*(3t²-2t³) and has zero slope at both ends; t=0.5
	/// gives v1/2.
	/// </summary>
	private float CalculateFunctionCurve0_1(float t, float v1)
	{
		float num = t - 1f;
		return t * t * (num + num - 1f) * -v1;
	}

	protected void PlayStepAnimation(appBossAction_MoveAirToTarget.STEP req_step)
	{
		// The step is recorded even when the owner has no matching animation.
		this.m_Step = req_step;
		string[] array = new string[]
		{
			"_start",
			"_loop",
			"_end"
		};
		// The animation name is the action's base name plus the step suffix.
		string text = this.m_AnmName + array[(int)this.m_Step];
		if (this.m_Owner.HasAnim(text))
		{
			this.m_Owner.PlayAnim(text, 1f);
		}
	}

	public override void OnBegin()
	{
		// Every field is reset first, so any value the parameters do not supply falls back to
		// these defaults.
		base.OnBegin();
		this.m_TargetFinalPos = Vector3.zero;
		this.m_TargetPos = Vector3.zero;
		this.m_SpeedRate = 1f;
		this.m_MoveTimer = 0f;
		this.m_MoveTimeMax = 0f;
		this.m_MoveType = appBossAction_MoveAirToTarget.MoveType.CONSTANT_VELOCITY_STRAIGHT;
		this.m_SpecialTarget = appBossAction_MoveAirToTarget.SpecialTargetType.NONE;
		this.m_TargetObjectRefID = string.Empty;
		this.m_TargetOffset = Vector3.zero;
		this.m_MoveStartSlope = 0f;
		this.m_MoveEndSlope = 0f;
		this.m_RotateZ = 0f;
		this.m_RotateStartTiming = 0f;
		this.m_IsFlip = false;
		this.m_FlipStartTiming = 0f;
		// The start angle, position, flip and fall state are kept so OnEnd can restore them.
		this.m_StartRotateZ = this.boss.BattleModeAngleOffset;
		this.m_NeedRotateZ = 0f;
		this.m_StartPos = this.boss.GetPos();
		this.m_StartFlip = this.boss.BattleModeDispFlipHH;
		this.m_StartIsFall = this.boss.GetFall();
		appBossActionWorkInfo appBossActionWorkInfo = base.GetWork() as appBossActionWorkInfo;
		if (appBossActionWorkInfo != null)
		{
			appBossActionWorkInfoParam.MoveAirToTargetParam moveAirToTargetParam = appBossActionWorkInfo.actParam as appBossActionWorkInfoParam.MoveAirToTargetParam;
			if (moveAirToTargetParam != null)
			{
				this.m_TargetPos = moveAirToTargetParam.TargetPos;
				this.m_SpeedRate = moveAirToTargetParam.SpeedRate;
				this.m_MoveTimeMax = moveAirToTargetParam.MoveTimeMax;
				this.m_MoveType = moveAirToTargetParam.MoveType;
				this.m_SpecialTarget = moveAirToTargetParam.SpecialTarget;
				this.m_TargetObjectRefID = moveAirToTargetParam.TargetObjectRefID;
				this.m_TargetOffset = moveAirToTargetParam.TargetOffset;
				this.m_MoveStartSlope = moveAirToTargetParam.MoveStartSlope;
				this.m_MoveEndSlope = moveAirToTargetParam.MoveEndSlope;
				this.m_RotateZ = moveAirToTargetParam.RotateZ;
				this.m_RotateStartTiming = moveAirToTargetParam.RotateStartTiming;
				this.m_IsFlip = moveAirToTargetParam.IsFlip;
				this.m_FlipStartTiming = moveAirToTargetParam.FlipStartTiming;
				// Example: a start angle of 0 and a target of 90 give 90 to rotate through.
				this.m_NeedRotateZ = this.m_RotateZ - this.m_StartRotateZ;
				appStageSetting stageSetting = appTeamManager.localTeam.stageSetting;
				if (stageSetting != null)
				{
					appStageSetting.AreaInfo currentArea = stageSetting.GetCurrentArea();
					if (currentArea != null)
					{
						if (this.m_SpecialTarget != appBossAction_MoveAirToTarget.SpecialTargetType.NONE)
						{
							List<appObjectElement> list = null;
							switch (this.m_SpecialTarget)
							{
							case appBossAction_MoveAirToTarget.SpecialTargetType.GIMMICK:
								list = currentArea.elements.FindAll((appObjectElement p) => p.isGimmick);
								break;
							case appBossAction_MoveAirToTarget.SpecialTargetType.ENEMY:
								list = currentArea.elements.FindAll((appObjectElement p) => p.isEnemy);
								break;
							case appBossAction_MoveAirToTarget.SpecialTargetType.PLAYER:
								list = currentArea.elements.FindAll((appObjectElement p) => p.isAlly);
								break;
							}
							if (list != null)
							{
								int count = list.Count;
								// For PLAYER, the ally element nearest the start position wins; on
								// a tie the earlier element in the list is kept.
								if (this.m_SpecialTarget == appBossAction_MoveAirToTarget.SpecialTargetType.PLAYER)
								{
									float num = float.MaxValue;
									for (int i = 0; i < count; i++)
									{
										appObjectElement appObjectElement = list[i];
										if (appObjectElement != null)
										{
											Vector3 pos = appObjectElement.GetPos();
											float num2 = Vector3.Distance(this.m_StartPos, pos);
											if (num2 < num)
											{
												num = num2;
												this.m_TargetPos = pos;
											}
										}
									}
								}
								else
								{
									// For GIMMICK and ENEMY, the first element with a matching
									// RefId and an owner supplies the owner's position; with no
									// match, TargetPos keeps the parameter value.
									for (int j = 0; j < count; j++)
									{
										appObjectElement appObjectElement2 = list[j];
										if (appObjectElement2 != null)
										{
											if (appObjectElement2.RefId == this.m_TargetObjectRefID)
											{
												appObject owner = appObjectElement2.GetOwner();
												if (owner != null)
												{
													this.m_TargetPos = owner.GetPos();
													break;
												}
											}
										}
									}
								}
							}
						}
						else
						{
							// Without a special target, the configured TargetPos is relative to
							// the current area's offset plus start.
							Vector3 a = currentArea.offset + currentArea.start;
							this.m_TargetPos = a + this.m_TargetPos;
						}
						this.m_TargetFinalPos = this.m_TargetPos + this.m_TargetOffset;
						// Forcing z to the start z keeps the path in the x-y plane.
						this.m_TargetFinalPos.z = this.m_StartPos.z;
						this.m_TargetPos.z = this.m_StartPos.z;
					}
				}
				// Fall is cleared only when move parameters were found.
				this.boss.SetFall(false);
			}
		}
		this.PlayStepAnimation(appBossAction_MoveAirToTarget.STEP.START);
	}

	public override void OnEnd()
	{
		// If cut short before END, the starting flip, angle and fall are restored. If END was
		// reached with life at or below zero, the final flip and angle are kept with fall off.
		// Both cases mark the same three follow-up process types done; reaching END while alive
		// leaves them alone.
		if (this.m_Step != appBossAction_MoveAirToTarget.STEP.END)
		{
			this.boss.SetBattleModeParam(this.m_StartFlip, this.m_StartRotateZ, this.m_StartIsFall);
			base.SetDoneAddProcessType(appBossAction.AdditionalProcess.ProcessType.CALL_ACTION, true);
			base.SetDoneAddProcessType(appBossAction.AdditionalProcess.ProcessType.CHANGE_MODE, true);
			base.SetDoneAddProcessType(appBossAction.AdditionalProcess.ProcessType.CHANGE_MODE_DISABLE_FALL, true);
		}
		else if (this.m_Owner.elementBase.GetLife() <= 0f)
		{
			this.boss.SetBattleModeParam(this.m_IsFlip, this.m_RotateZ, false);
			base.SetDoneAddProcessType(appBossAction.AdditionalProcess.ProcessType.CALL_ACTION, true);
			base.SetDoneAddProcessType(appBossAction.AdditionalProcess.ProcessType.CHANGE_MODE, true);
			base.SetDoneAddProcessType(appBossAction.AdditionalProcess.ProcessType.CHANGE_MODE_DISABLE_FALL, true);
		}
		base.OnEnd();
	}
}

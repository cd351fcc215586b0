/*
 * Moves a boss along a cubic curve from its position to a target over a fixed time, in start, loop
 * and end steps. OnBegin takes the path parameters either from a pending forced move or from the
 * action work data. Update evaluates the curve on each loop frame, then snaps to the target and
 * plays the end clip when time runs out. The end clip's finish returns the boss to neutral.
 */
using UnityEngine;
using System;

public class appBossAction_MoveAirSpline : appBossAction
{
	/*---------------------------------------------------------*/
	/* ** define                                               */
	
	enum STEP
	{
		START = 0,
		LOOP,
		END,
	}
	
	/*---------------------------------------------------------*/
	/* ** local param                                          */
	
	float m_MoveTimer = 0f;
	/// <summary>
	/// Duration of the loop, taken from the parameter's speed field.
	/// </summary>
	float m_MoveTimerMax = 0f;
	Vector3 m_MoveOrgPos = Vector3.zero;
	Vector3 m_MoveDstPos = Vector3.zero;
	/// <summary>
	/// Offsets from start to target, used as the end values of the curves.
	/// </summary>
	float m_MoveDiffX = 0f;
	float m_MoveDiffY = 0f;
	/// <summary>
	/// Slope values from the path data; they shape the vertical curve only.
	/// </summary>
	float m_MoveStartSlope = 0f;
	float m_MoveEndSlope = 0f;
	STEP step;
	
	/*---------------------------------------------------------*/
	/* ** function                                             */
	
	public appBossAction_MoveAirSpline(appCharaBoss owner)
		: base("moveairspline", appBossAction.Type.MOVE_AIR_SPLINE, owner)
	{
	}
	
	public appBossAction_MoveAirSpline(string name, appBossAction.Type actType, appCharaBoss owner)
		: base(name, actType, owner)
	{
	}

	// from 0 to 1
	float CalculateFunctionCurve0_1(float t, float v0r, float v1l, float v1)
	{
		// A cubic that is 0 at t 0 and v1 at t 1; v0r and v1l add terms that vanish at both ends
		// and bend the path in between.
		return ((t * v1l + (t - 1) * v0r) * (t - 1) * t + t * t * (t - 1 + t - 2) * (-v1));
	}

	float CalculateFunctionCurve0_1(float t, float v1)
	{
		// Reduces to v1 * (3t^2 - 2t^3); at t 0.5 it gives half of v1, so the horizontal motion
		// eases in and out.
		return (((t - 1) * 0 + (t - 1) * 0) * (t - 1) * t + t * t * (t - 1 + t - 2) * (-v1));
	}
	
	// Update
	public override void Update()
	{
		base.Update();

		if (step == STEP.LOOP) {

			m_MoveTimer += boss.GetExperienceDeltaTime();
			if (m_MoveTimer <= m_MoveTimerMax) {

				// Normalized progress; for example, 0.3 seconds into a 0.6 second move gives 0.5.
				float time = m_MoveTimer / m_MoveTimerMax;
				if (1f < time) {
					time = 1;
				}

				m_Owner.SetPos(m_MoveOrgPos + new Vector3(CalculateFunctionCurve0_1(time, m_MoveDiffX), CalculateFunctionCurve0_1(time, m_MoveStartSlope, m_MoveEndSlope, m_MoveDiffY)));

			} else {
				// Once past the duration, the boss is placed exactly on the target before the end
				// step.
				m_Owner.SetPos(m_MoveDstPos);

				PlayStepAnimation(STEP.END);
			}
		}

		if (m_Owner.IsAnimEnd()) {
			
			switch (step) {
			case STEP.START: {
					PlayStepAnimation(STEP.LOOP);
					break;
				}
				
			case STEP.END: {
					boss.RequestActionNeutral();
					boss.ForcetHitUpdate();
					break;
				}
			}
		}
	}
	
	private void PlayStepAnimation(STEP req_step)
	{
		step = req_step;
		
		string[] ANIM_NAME = {
			"_start",
			"_loop",
			"_end"
		};
		
		string anim_name = m_AnmName + ANIM_NAME[(int)step];
		if(m_Owner.HasAnim(anim_name))
		{
			m_Owner.PlayAnim(anim_name, 1.0f);
		}
	}
	
	// OnBeginが呼ばれる少し前に呼ばれる
	public override void OnBegin()
	{
		// 基底
		base.OnBegin();

		appBossActionWorkInfoParam.MoveAirSplineParam moveParam = null;

		// A forced move takes priority; clearing its flag consumes it, and the clip name switches
		// to run.
		if (boss.ForceMoveFlag) {
			boss.ForceMoveFlag = false;

			moveParam = boss.ForceMove;

			m_AnmName = "run";

		} else {
			//オブジェクト作成時に既に情報が入っているので無くても動くが一応
			appBossActionWorkInfo limitAction = GetWork() as appBossActionWorkInfo;
			if (limitAction != null) {
				moveParam = limitAction.actParam as appBossActionWorkInfoParam.MoveAirSplineParam;
			}
		}

		if (moveParam != null && moveParam.moveParam != null) {
			
			Vector3 pos = m_Owner.GetPos();

			m_MoveTimer = 0;
			m_MoveOrgPos = pos;
            m_MoveDstPos = moveParam.GetMoveDstPos(pos, bossActGrp.appearPos);
			
			m_MoveTimerMax = moveParam.moveParam.speed;
			
			m_MoveDiffX = m_MoveDstPos.x - pos.x;
			m_MoveDiffY = m_MoveDstPos.y - pos.y;
			
			m_MoveStartSlope = moveParam.moveParam.startSlope;
			m_MoveEndSlope = moveParam.moveParam.endSlope;
		}

		PlayStepAnimation(STEP.START);
	}
}

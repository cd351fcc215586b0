/*
 * Moves a boss through the air toward a target in start, loop and end steps. OnBegin gets the
 * target and velocity from the move parameters and derives a time limit. Update moves the boss
 * during the loop until it touches the floor while descending or the time runs out. The end clip's
 * finish returns the boss to neutral.
 */
using UnityEngine;

public class appBossAction_MoveAir : appBossAction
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
	/// Per-frame velocity, filled in by GetMoveDstPos through a ref argument.
	/// </summary>
	Vector3 m_MoveVector = Vector3.zero;
    Vector2 m_MoveDstPos = Vector2.zero;
	STEP step;

	/*---------------------------------------------------------*/
	/* ** function                                             */

	public appBossAction_MoveAir(appCharaBoss owner)
		: base("moveair", Type.MOVE_AIR, owner)
	{
	}

	public appBossAction_MoveAir(string name, appBossAction.Type actType, appCharaBoss owner)
		: base(name, actType, owner)
	{
	}

	// Update
	public override void Update()
	{
		base.Update();

		if (step == STEP.LOOP) {

            bool isHit = boss.GetFloorHitResult().isHit;
			float delta = sysTimerManager.DeltaFall;

			if (!isHit) {
                // Moves by the velocity scaled by DeltaFall; while touching the floor the boss is
                // lifted 0.2 instead.
                m_Owner.SetPos(m_Owner.GetPos() + m_MoveVector * delta);
			} else {
          m_Owner.SetPosY(m_Owner.GetPos().y + 0.2f);
			}

            m_MoveTimer -= boss.GetExperienceDeltaTime();

            // The loop ends on floor contact while descending, or when the timer runs out.
            if ((isHit && m_MoveVector.y < 0) || m_MoveTimer <= 0f) {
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

        // Suffixes are indexed by step, so their order must match START, LOOP and END. A missing
        // clip still changes the step but plays no new animation.
        string[] ANIMATION_NAME = {
            "_start",
            "_loop",
            "_end"
        };

        string anim_name = m_AnmName + ANIMATION_NAME[(int)step];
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

		//オブジェクト作成時に既に情報が入っているので無くても動くが一応
		appBossActionWorkInfo limitAction = GetWork() as appBossActionWorkInfo;
		if (limitAction != null) {
			appBossActionWorkInfoParam.MoveAirParam moveParam = limitAction.actParam as appBossActionWorkInfoParam.MoveAirParam;
			if (moveParam != null && moveParam.moveParam != null) {
                Vector3 pos = m_Owner.GetPos();
                m_MoveDstPos = moveParam.GetMoveDstPos(pos, bossActGrp.appearPos, ref m_MoveVector);
				float speed = m_MoveVector.magnitude;
                // The time limit is the distance times 0.033333334, divided by the speed; for
                // example, a distance of 6 and a speed of 2 give 0.1. A zero speed gives 0, which
                // ends the loop on its first frame.
                m_MoveTimer = 0 < speed ? ( m_MoveDstPos - (Vector2)pos).magnitude * 0.033333334f / speed : 0f;
			}
		}

		PlayStepAnimation(STEP.START);
	}
}

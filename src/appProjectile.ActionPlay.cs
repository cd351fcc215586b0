/*
 * Advances a projectile one step under its current action: each movement handler reads that
 * action's parameters and updates the position offset PosOffset and the shared motion state
 * (m_Velocity, m_Gravity, m_Move, m_Direction), with m_ActionTimeScale as the step size. Most
 * handlers share one core. It applies speed, brake and gravity, then may bend m_Move toward
 * m_HomingTarget while the target lives and sits inside a view cone. A handler then adds its own
 * extra, such as random jitter, a wave offset in PosOffset2, a screen-edge bounce or a floor snap.
 * Sound playback, hit-count limits, the homing cone width and animation switching read the current
 * action through m_OrgParam.action[m_NowAction]. Static Hermite and Bézier evaluators return 2D
 * curve points with z set to zero.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

public partial class appProjectile : sysMonoBehaviour
{
	//==================================================================================================
	//
	// 直線移動 PlayActionStraight
	//
	//==================================================================================================
	protected virtual void PlayActionStraight(appProjectileParam.Data.ActionParam action)
	{
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		// Speed grows by additionalSpeed each step. When brakeRate is above 0.01, speed is
		// multiplied by (1 - brakeRate) * m_ActionTimeScale, so brakeRate 0.1 at scale 1 keeps 90%
		// of the speed.
		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		// m_Gravity carries over between steps and falls by GRAVITY * gravityRate each step, so
		// the vertical part of m_Move builds up over time; a gravityRate of 0 leaves it at
		// whatever it already held.
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		// Homing runs only when the action has enabled homing and a target is still assigned; once
		// m_HomingTarget is cleared below, every later step takes the plain branch.
		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			// A target or owner that is gone or dead ends homing for good, and this step falls
			// back to travel along m_Direction plus gravity.
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				// disVec is the offset from this projectile to the target's position shifted by
				// homingOffset.
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					// Each axis moves part of the way from m_Move toward disVec, with
					// homingHorizonal * m_HomingRateX as the fraction: m_Move.x 2, disVec.x 10 and
					// fraction 0.25 give 2 + 8 * 0.25 = 4. z keeps m_Move's value.
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					// The steered vector is normalized and rescaled to m_Velocity, so homing turns
					// the heading without changing speed; gravity is not added on this path.
					// Vector3.Lerp clamps its factor at 1, so at a scale of 0.5 or more the new
					// heading replaces m_Move outright. m_Direction is not updated, so a later
					// loss of target resumes the pre-homing heading.
					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					// A target outside the view cone clears m_HomingTarget, so homing does not
					// resume even if the target swings back into view.
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		// m_Move holds velocity per unit of action time; only the position change is scaled by
		// m_ActionTimeScale.
		PosOffset += m_Move * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// 上昇→落下移動 PlayActionUpDown
	//
	//==================================================================================================
	protected virtual void PlayActionUpDown(appProjectileParam.Data.ActionParam action)
	{
	}

	//==================================================================================================
	//
	// 床移動 PlayActionFloorMove
	//
	//==================================================================================================
	protected virtual void PlayActionFloorMove(appProjectileParam.Data.ActionParam action)
	{
		// Ground movement uses the same speed and brake rule as the straight handler but adds no
		// gravity.
		m_Velocity += action.data.basicParam.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - action.data.basicParam.brakeRate) * m_ActionTimeScale;
		m_Move = m_Direction * m_Velocity;
		PosOffset += m_Move * m_ActionTimeScale;
		Vector3 pos = GetPos();
		// CheckFloor can adjust pos through its ref parameter; whatever it leaves there is written
		// back by SetPosOffset, even when no floor was found and the drawn resources are released.
		if(CheckFloor(ref pos, pos, pos) == null)
		{
			// 床判定無しはそのまま消えてもらって良い
			ReleaseResourceDrawDisable();	// アクティベート状態はactiveにします
		}
		SetPosOffset(pos);
	}

	//==================================================================================================
	//
	// 放物線移動 PlayActionParabola
	//
	//==================================================================================================
	protected virtual void PlayActionParabola(appProjectileParam.Data.ActionParam action)
	{
		// Position moves before gravity is applied, so the first step uses the launch m_Move
		// unchanged. Here m_Gravity is a fixed per-step drop subtracted from m_Move.y rather than
		// an accumulated value as in the straight handler.
		PosOffset += m_Move * m_ActionTimeScale;
		m_Move.y -= m_Gravity * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// 放物線移動(落下開始Yエッジ付き) PlayActionParabola2
	//
	//==================================================================================================
	protected virtual void PlayActionParabola2(appProjectileParam.Data.ActionParam action)
	{
		// Same integration as PlayActionParabola: move first, then drop m_Move.y by m_Gravity
		// scaled by the step.
		PosOffset += m_Move * m_ActionTimeScale;
		m_Move.y -= m_Gravity * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// 画面上部スクロール移動 PlayActionTopScreenMove
	//
	//==================================================================================================
	protected virtual void PlayActionTopScreenMove(appProjectileParam.Data.ActionParam action)
	{
		// Travels along m_Direction with the shared speed and brake rule and no gravity.
		m_Velocity += action.data.basicParam.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - action.data.basicParam.brakeRate) * m_ActionTimeScale;
		m_Move = m_Direction * m_Velocity;
		PosOffset += m_Move * m_ActionTimeScale;

		// 無視フラグが立っていないなら追従
		if(appProjectileManager.instance.IsIgnoreFollow() == false)
		{
			// カメラ位置に追従する
			Vector3 pos = GetPos();
			// Every step pins y to the main camera's height plus the manager's tmpOffsetPosY, so
			// the projectile keeps a fixed screen height while x advances. If there is no main
			// camera, pos is written back unchanged.
			Camera cam = Camera.main;
			if(cam != null)
			{
				pos.y = cam.transform.position.y + appProjectileManager.instance.tmpOffsetPosY;
			}
			SetPosOffset(pos);
		}
	}

	//==================================================================================================
	//
	// 自動検索移動 PlayActionAutoSearch
	//
	//==================================================================================================
	protected virtual void PlayActionAutoSearch(appProjectileParam.Data.ActionParam action)
	{
		// The owner position is refreshed before m_AutoSearchParam.Update so the search works from
		// where the owner is this step; with no owner, the last stored position is reused.
		if(m_OwnerElem != null)
		{
			m_AutoSearchParam.OwnerPos = m_OwnerElem.GetPos();
		}
		m_AutoSearchParam.Update(m_ActionTimeScale);

		// Target and move are read only after Update has advanced the search by the step.
		m_Target = m_AutoSearchParam.GetTarget();
		Vector3 newMove = m_AutoSearchParam.GetMove();

		// m_Move choice: LookTarget aims it at the target with the full, unnormalized offset;
		// otherwise a nonzero search move is used and also becomes m_Direction; a zero search move
		// falls back to aiming at the target.
		if(m_AutoSearchParam.LookTarget)
		{
			m_Move = m_Target - GetPos();
		}
		else
		if(Vector3.Magnitude(newMove) > 0.0f)
		{
			m_Move = newMove;
			m_Direction = m_Move;
			m_Direction.Normalize();
		}
		else
		{
			m_Move = m_Target - GetPos();
		}
		// The position advances by the search move, not by m_Move, whichever branch ran; z is
		// dropped and no m_ActionTimeScale factor is applied here.
		newMove.z = 0.0f;
		PosOffset += newMove;

		// EventProcess(0) on fire and EventProcess(1) on end are checked separately, so both can
		// run in the same step, fire first.
		if(m_AutoSearchParam.IsOnFire())
		{
			EventProcess(0);
		}

		if(m_AutoSearchParam.IsEnd())
		{
			EventProcess(1);
		}
	}

	//==================================================================================================
	//
	// Hermiteスプライン移動 PlayActionHermite
	//
	//==================================================================================================
	protected virtual void PlayActionHermite(appProjectileParam.Data.ActionParam action)
	{
		// While the curve runs, m_Move is the curve's per-step displacement and m_Direction
		// follows it. After IsEnd, Update stops and the last m_Move keeps being added, so the
		// projectile carries on in a straight line at its final step.
		if(m_HermiteParam.IsEnd() == false)
		{
			m_HermiteParam.Update(m_ActionTimeScale);

			m_Move = m_HermiteParam.GetMove();
			m_Direction = m_Move;
			m_Direction.Normalize();
		}
		// m_Move is added unscaled because the curve already advanced by m_ActionTimeScale in
		// Update.
		PosOffset += m_Move;
	}

	//==================================================================================================
	//
	// ベジエ移動 PlayActionBezier
	//
	//==================================================================================================
	protected virtual void PlayActionBezier(appProjectileParam.Data.ActionParam action)
	{
		// Same scheme as the Hermite handler: follow the curve's per-step displacement until
		// IsEnd, then keep repeating the last step.
		if(m_BezierParam.IsEnd() == false)
		{
			m_BezierParam.Update(m_ActionTimeScale);

			m_Move = m_BezierParam.GetMove();
			m_Direction = m_Move;
			m_Direction.Normalize();
		}
		PosOffset += m_Move;
	}

	//==================================================================================================
	//
	// 最適距離移動 PlayActionGeometric
	//
	//==================================================================================================
	protected virtual void PlayActionGeometric(appProjectileParam.Data.ActionParam action)
	{
		// Movement here is the same speed, gravity and homing update as PlayActionStraight.
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		PosOffset += m_Move * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// 広域バウンド移動 PlayActionScreenBound
	//
	//==================================================================================================
	protected virtual void PlayActionScreenBound(appProjectileParam.Data.ActionParam action)
	{
		// oldPos is taken before any movement so the floor test below can cover the path from last
		// step's position to the new one.
		Vector3 oldPos = GetPos();
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		// The shared motion is applied first; the bounce checks then correct the position that
		// results.
		PosOffset += m_Move * m_ActionTimeScale;

		Vector3 curPos = GetPos();
		Vector3 tmpOffset = PosOffset;
		var cam = appCameraOperator.instance.GetCamera();
		if (cam != null)
		{
			// Edges are taken at the projectile's own z, so the visible rectangle matches its
			// depth. leftTopPos gives the minimum x and maximum y, rightBottomPos the maximum x
			// and minimum y.
			Vector3 leftTopPos = cam.GetLeftTopWorldPoint(curPos.z);
			Vector3 rightBottomPos = cam.GetRightBottomWorldPoint(curPos.z);
			// Crossing an edge flips that component of m_Direction and pulls the offset back by
			// the overshoot: left edge at -10 and x at -12 subtract -2, returning x to -10. m_Move
			// is not flipped in this step; the reversal shows when m_Move is rebuilt from
			// m_Direction next step.
			if (curPos[0] < leftTopPos[0])
			{
				m_Direction.x *= -1;
				tmpOffset.x -= curPos[0] - leftTopPos[0];
				// m_OnBound is only ever set to true in this handler, so it records that a bounce
				// happened at some point.
				m_OnBound = true;
			}
			else if (curPos[0] > rightBottomPos[0])
			{
				m_Direction.x *= -1;
				tmpOffset.x -= curPos[0] - rightBottomPos[0];

				m_OnBound = true;
			}

			// The vertical bounce flips only m_Direction.y; m_Gravity keeps building up in the
			// same way.
			if (curPos[1] > leftTopPos[1])
			{
				m_Direction.y *= -1;
				tmpOffset.y -= curPos[1] - leftTopPos[1];

				m_OnBound = true;
			}
			else if (curPos[1] < rightBottomPos[1])
			{
				m_Direction.y *= -1;
				tmpOffset.y -= curPos[1] - rightBottomPos[1];

				m_OnBound = true;
			}
			PosOffset = tmpOffset;
		}

		Vector3 pos = GetPos();
		// On a floor hit, vertical travel reverses and pos.x is reset to the current x, so only
		// the vertical change from the floor test is kept; pos is written back either way.
		if(CheckFloorNotOffset(ref pos, oldPos, pos) != null)
		{
			m_Direction.y *= -1;
			pos.x = GetPos().x;
			m_OnBound = true;
		}
		SetPosOffset(pos);
	}

	//==================================================================================================
	//
	// ワープ PlayActionWarp
	//
	//==================================================================================================
	protected virtual void PlayActionWarp(appProjectileParam.Data.ActionParam action)
	{
		// Uses the shared speed, gravity and homing motion, then adds a random displacement in
		// PosOffset2.
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		// ワープ固有の処理
		PosOffset2 = new Vector3(
			UnityEngine.Random.Range(action.val01, action.val02),
			UnityEngine.Random.Range(action.val03, action.val04),
			UnityEngine.Random.Range(action.val05, action.val06));
		// Each axis of PosOffset2 is drawn from [val01,val02], [val03,val04] and [val05,val06].
		// Random.Range(0,100) on ints returns 0 to 99, so the val08 scaling happens with val07
		// percent chance: 100 means always, 0 never. PosOffset2 is replaced each step, not summed,
		// so the jitter does not drift.
		if(UnityEngine.Random.Range(0,100) < (int)action.val07)
		{
			PosOffset2 *= action.val08;
		}

		// The base path in PosOffset is unaffected by the jitter.
		PosOffset += m_Move * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// ワープ2 PlayActionWarp2
	//
	//==================================================================================================
	protected virtual void PlayActionWarp2(appProjectileParam.Data.ActionParam action)
	{
		// Same base motion as the warp handler, but the random vector is folded into the velocity
		// instead of a separate offset.
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		// ワープ固有の処理
		Vector3 warpTmpMove = new Vector3(
			UnityEngine.Random.Range(action.val01, action.val02),
			UnityEngine.Random.Range(action.val03, action.val04),
			UnityEngine.Random.Range(action.val05, action.val06));
		// The jitter is added to m_Move, so it is scaled by m_ActionTimeScale and builds up in
		// PosOffset, moving the projectile's real path. m_Move keeps it until the next rebuild.
		if(UnityEngine.Random.Range(0,100) < (int)action.val07)
		{
			warpTmpMove *= action.val08;
		}
		m_Move += warpTmpMove;

		PosOffset += m_Move * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// サインカーブ PlayActionSinCurve
	//
	//==================================================================================================
	protected virtual void PlayActionSinCurve(appProjectileParam.Data.ActionParam action)
	{
		// Shared speed, gravity and homing motion, plus a sine-wave offset written to PosOffset2.
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		// 操作固有の処理
		float time1 = ((float)m_ActionTime / action.val01) * 3.14159265f * 2.0f;
		float val = Mathf.Sin(time1 + action.val05 * m_GeneratedIndex);
		// One sine value drives all three axes with amplitudes val02, val03 and val04. With val01
		// 60 and m_ActionTime 15, index 0 is a quarter period, sin = 1, and the offset is (val02,
		// val03, val04). The offset replaces the previous one rather than adding to it.
		PosOffset2 = new Vector3(
			val * action.val02,
			val * action.val03,
			val * action.val04);
		PosOffset += m_Move * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// コサインカーブ PlayActionCosCurve
	//
	//==================================================================================================
	protected virtual void PlayActionCosCurve(appProjectileParam.Data.ActionParam action)
	{
		// Same as the sine handler with cosine, so at phase zero the offset starts at full
		// amplitude instead of zero.
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		// 操作固有の処理
		float time2 = ((float)m_ActionTime / action.val01) * 3.14159265f * 2.0f;
		// Period val01, per-index shift val05, amplitudes val02 to val04, as in the sine handler.
		float val = Mathf.Cos(time2 + action.val05 * m_GeneratedIndex);
		PosOffset2 = new Vector3(
			val * action.val02,
			val * action.val03,
			val * action.val04);
		PosOffset += m_Move * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// sincosカーブ PlayActionSinCosCurve
	//
	//==================================================================================================
	protected virtual void PlayActionSinCosCurve(appProjectileParam.Data.ActionParam action)
	{
		// Shared base motion plus a per-axis wave in PosOffset2 with a common period val01.
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		// 操作固有の処理
		float time3 = ((float)m_ActionTime / action.val01) * 3.14159265f * 2.0f;
		// x follows cosine with shift val06, y sine with shift val05, and z tangent with shift
		// val07, each multiplied by m_GeneratedIndex. Amplitudes are val02, val03 and val04. Near
		// odd quarter periods the tangent grows without limit, so z can swing far.
		float valSin = Mathf.Sin(time3 + action.val05 * m_GeneratedIndex);
		float valCos = Mathf.Cos(time3 + action.val06 * m_GeneratedIndex);
		float valTan = Mathf.Tan(time3 + action.val07 * m_GeneratedIndex);
		PosOffset2 = new Vector3(
			valCos * action.val02,
			valSin * action.val03,
			valTan * action.val04);
		PosOffset += m_Move * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// ランダムターゲット PlayActionRandomTarget
	//
	//==================================================================================================
	protected virtual void PlayActionRandomTarget(appProjectileParam.Data.ActionParam action)
	{
		// Shared base motion, with the heading re-aimed at a new random point after a random wait.
		var param = action.data.basicParam;
		var homingParam = action.data.homingParam;

		m_Velocity += param.additionalSpeed * m_ActionTimeScale;
		if(action.data.basicParam.brakeRate > 0.01f)
			m_Velocity *= (1.0f - param.brakeRate) * m_ActionTimeScale;
		m_Gravity -= GRAVITY * param.gravityRate * m_ActionTimeScale;

		if(homingParam != null && homingParam.IsEnable() && m_HomingTarget != null)
		{
			if(!m_HomingTarget || m_HomingTarget.isDead || !m_OwnerElem || m_OwnerElem.isDead)
			{
				m_HomingTarget = null;
				m_Move = m_Direction * m_Velocity;
				m_Move.y += m_Gravity;
			}
			else
			{
				Vector3 newMove = m_Move;
				Vector3 disVec	= m_HomingTarget.GetPos() + homingParam.homingOffset - GetPos();
				if(CheckHomingView( m_Move, disVec ))
				{
					newMove.x = m_Move.x + (disVec.x - m_Move.x) * (homingParam.homingHorizonal * m_HomingRateX);
					newMove.y = m_Move.y + (disVec.y - m_Move.y) * (homingParam.homingVertical * m_HomingRateY);

					float lerpRateDt = m_ActionTimeScale * 2.0f;
					m_Move = Vector3.Lerp(m_Move, newMove.normalized * m_Velocity, lerpRateDt);
				}
				else
				{
					m_HomingTarget = null;
					m_Move = m_Direction * m_Velocity;
					m_Move.y += m_Gravity;
				}
			}
		}
		else
		{
			m_Move = m_Direction * m_Velocity;
			m_Move.y += m_Gravity;
		}
		// 操作固有の処理
		float retarget = UnityEngine.Random.Range(action.val01, action.val02);
		if(m_ActionTime > retarget)
		{
			m_ActionTime -= retarget;
			// The new target is the point one m_Move ahead plus a random offset per axis from
			// val03 to val08. m_Direction is re-aimed at it and m_Move is rebuilt without gravity
			// for this step.
			m_Target = GetPos() + m_Move;
			m_Target += new Vector3(UnityEngine.Random.Range(action.val03, action.val04), UnityEngine.Random.Range(action.val05, action.val06), UnityEngine.Random.Range(action.val07, action.val08));
			m_Direction = (m_Target - GetPos()).normalized;
			m_Move = m_Direction * m_Velocity;
		}
		PosOffset += m_Move * m_ActionTimeScale;
	}

	//==================================================================================================
	//
	// タッチ追従 PlayTouchTracking
	//
	//==================================================================================================
	protected virtual void PlayActionTouchTracking(appProjectileParam.Data.ActionParam action)
	{
		// m_TouchData is created lazily and only while at least one touch is down. A failed
		// Initialize discards it so creation is retried on a later step.
		if(m_TouchData == null)
		{
			// 未生成なら、初期化可能かどうか判定して、初期化する
			// 指が一つ以上触れていたら、追従オブジェクトの生成を許可する
			if(sysInputManager.touchCount == 0)
			{
				return;
			}
			m_TouchData = new TouchData();
			if(m_TouchData.Initialize(this.GetPos(), action.val01) == false)
			{
				m_TouchData = null;
			}
		}
		else
		{
			// 生成済みなら、コアの更新処理を回す
			if(m_TouchData.Update() == false)
			{
				// When Update reports false the tracker is dropped and a new one starts on a later
				// touch. While it runs, PosOffset is set straight to its Move, replacing the
				// offset rather than adding to it.
				m_TouchData = null;
			}
			else
			{
				PosOffset = m_TouchData.Move;
			}
		}
	}

	//==================================================================================================
	//
	// オーナーにしがみつく PlayActionOwnerClinging
	//
	//==================================================================================================
	protected virtual void PlayActionOwnerClinging(appProjectileParam.Data.ActionParam action)
	{
		// オーナーがいれば接近
		if(m_OwnerElem != null)
		{
			// The goal is the owner's position plus (val01, val02, val03), re-read each step so
			// the projectile follows a moving owner. With no owner, nothing moves.
			var dest = new Vector3(action.val01, action.val02, action.val03);
			var targetPos = m_OwnerElem.GetPos() + dest;

			var dir = targetPos - GetPos();
			float velocity = action.data.basicParam.startVelocity * m_ActionTimeScale;
			// Step length is startVelocity times the step scale. At distance 5 with step 2 it
			// moves 2 toward the goal; at distance 1.5 it snaps.
			if(dir.magnitude > velocity)
			{
				// 移動中
				dir.Normalize();
				m_Move = dir;	// 移動方向の更新
				dir *= velocity;
				PosOffset += dir;
			}
			else
			{
				// 移動完了
				m_Move = Vector3.right;
				// PosOffset is measured from m_StartPos, so snapping sets it to goal minus start.
				// m_Move becomes Vector3.right while resting.
				PosOffset = targetPos - m_StartPos;
				dir = Vector3.zero;
			}
		}
	}

	//==================================================================================================
	//
	// 敵への接近移動 PlayActionApproachEnemy
	//
	//==================================================================================================
	protected virtual void PlayActionApproachEnemy(appProjectileParam.Data.ActionParam action)
	{
		// ターゲットへ接近
		Vector3 targetPos = m_Target;
		// Same approach scheme as the owner-clinging handler, aimed at the fixed m_Target instead
		// of a moving owner.
		Vector3 dir = targetPos - GetPos();
		float velocity = action.data.basicParam.startVelocity * m_ActionTimeScale;
		if(dir.magnitude > velocity)
		{
			// 移動中
			dir.Normalize();
			m_Move = dir;	// 移動方向の更新
			dir *= velocity;
			PosOffset += dir;
		}
		else
		{
			// 移動完了
			m_Move = Vector3.right;
			// On arrival the offset is set so the position equals m_Target exactly; m_Move becomes
			// Vector3.right.
			PosOffset = targetPos - m_StartPos;
			dir = Vector3.zero;
		}
	}

	//==================================================================================================
	//
	// SPLINE
	//
	//==================================================================================================

	protected virtual void PlayActionSpline(appProjectileParam.Data.ActionParam action)
	{
		var posSample = new Vector3();
		// The curve parameter is m_ActionTime / val01: 0 at the start of the action and 1 once
		// val01 has elapsed.
		m_SplineCulculator.CalcPositionSpline(out posSample, (float)m_ActionTime / (float)action.val01);
		// m_Move must be taken before PosOffset is overwritten, so it holds the step just made.
		// The position is set absolutely from the curve, not added to.
		m_Move = posSample - PosOffset;
		PosOffset = posSample;
	}

	//==================================================================================================
	//
	// SE
	//
	//==================================================================================================
	protected virtual void UpdateSE()
	{
		// Reads the sound settings of the current action via m_NowAction, not of a passed action.
		appProjectileParam.Data.SoundParam action = m_OrgParam.action[m_NowAction].data.sound;
		if(action == null)	return;		// SEなし
		// A looping sound starts once per action; a one-shot sound plays until m_sePlayCount
		// reaches repeatCount. ResetSE zeroes the count so the next action can play again.
		if(action.loop && m_sePlayCount > 0)	return;	// ループなら一度再生済みなら終了
		if(m_sePlayCount >= action.repeatCount)	return;	// 一度に再生する回数を超えている時も終了

		// The sound ID depends on the attribute type and the generated index, so projectiles in
		// one burst can pick different sounds.
		string sndID = action.GetSoundId(m_MainAttrType, GetGeneratedIndex());
		if(String.IsNullOrEmpty(sndID))
		{
			return;
		}

		// デルタタイムはコンスタントに
		m_seElapse += m_ActionTimeScale;
		if(action.CheckSEPlay(m_seElapse, m_sePlayCount))
		{
			// Only default-layer projectiles make sound, but the count and timer below still
			// advance for others, so their schedule stays the same.
			if(IsDefaultLayer())
			{
				// ループ再生なら保存しておく
				if(action.loop)
				{
					// For a loop the channel and ID are stored so ResetSE can stop it; volume is
					// scaled by the global appProjectileManager.volumeRate.
					m_seVolume = action.volume;
					m_seChannel = appSoundManager.instance.PlaySE(sndID, m_seVolume * appProjectileManager.volumeRate, action.loop);
					m_seSoundId = sndID;
				}
				// ワンショット再生なら単に再生する
				else
				{
					// One-shot pitch rises with the generated index: pitch 0.05 at index 3 gives
					// 1.15.
					appSoundManager.instance.PlaySE(sndID, action.volume * appProjectileManager.volumeRate, 1.0f + action.pitch * (float)GetGeneratedIndex());
				}
			}
			m_sePlayCount++;
			m_seElapse = 0.0f;
		}
	}

	//==================================================================================================
	//
	// SE停止
	//
	//==================================================================================================
	protected virtual void ResetSE()
	{
		// Counters are cleared before stopping, so a later UpdateSE can play again even if no loop
		// was running.
		m_seElapse = 0.0f;
		m_sePlayCount = 0;
		// Only a stored loop channel is stopped; one-shot sounds are left to finish.
		if(m_seChannel != sysSoundManager.INVALID_CHANNEL)
		{
			appSoundManager.instance.StopChannelSE(m_seChannel);
			m_seChannel = sysSoundManager.INVALID_CHANNEL;
			m_seSoundId = string.Empty;
		}
	}

	//==================================================================================================
	//
	// 攻撃ヒットカウント処理
	//
	//==================================================================================================
	
	//---------------------------------------------------------------------
	// セットアップ
	//---------------------------------------------------------------------
	private void SetupHitCount()
	{
		// Reads hit limits from the current action. A value of -1 keeps the previous setting, so
		// limits can carry over across actions.
		var kdata = m_OrgParam.action[m_NowAction].data.attack;

		// オブジェ毎の最大ヒット数は、-1を指定しない限り、上書きする
		// ヒット回数の計算は、ヒット数を書き換えたタイミングから始める。
		// 連続攻撃する方も対応。
		if(kdata.hitCntPerObj != -1)
		{
			// Setting a new per-target limit clears the per-target table, so counting starts fresh
			// from this action.
			m_HitCntPerObjectNum = kdata.hitCntPerObj;
			m_HitCntTbl.Clear();
		}
		// オブジェ全体の最大ヒット数
		if(kdata.hitCntTotal != -1)
		{
			// A new total limit likewise resets the total counter.
			m_HitCntTotalNum = kdata.hitCntTotal;
			m_HitCntTotal.Clear();
		}
		// ヒット間隔も-1を指定しない限り、上書きする。
		if(kdata.hitInterval != -1.0f)
		{
			// hitInterval is compared with exactly -1.0; any other value, including other
			// negatives, replaces the interval.
			m_HitInterval = kdata.hitInterval;
		}
	}
	
	//---------------------------------------------------------------------
	// 更新
	//---------------------------------------------------------------------
	private void UpdateHitCountElapse()
	{
		// Hit timers advance by m_DeltaTime rather than the action time scale, for the total
		// counter and every per-target entry.
		float dt = m_DeltaTime;
		m_HitCntTotal.UpdateElapse(dt);
		for (int i = 0, max = m_HitCntTbl.Count; i < max; i++)
		{
			m_HitCntTbl[i].UpdateElapse(dt);
		}
	}

	//---------------------------------------------------------------------
	// ヒットカウントリクエスト
	//---------------------------------------------------------------------
	private void AddHitCount(appObject target)
	{
		// A successful hit is flagged and counted toward the total even when the target is null;
		// per-target counting needs a target.
		m_IsHitSuccess = true;
		
		m_HitCntTotal.AddHitCount();

		if (target != null)
		{
			int instanceID = target.GetInstanceID();

			// Linear search by Unity instance ID; a target's first hit creates its entry, which
			// starts at one hit.
			for (int i = 0; i < m_HitCntTbl.Count; i++)
			{
				if (m_HitCntTbl[i].key == instanceID)
				{
					m_HitCntTbl[i].AddHitCount();
					return;
				}
			}

			HitCountInfo hitCountInfo = new HitCountInfo();
			if (hitCountInfo != null)
			{
				hitCountInfo.key = instanceID;

				m_HitCntTbl.Add(hitCountInfo);
			}
		}
	}
	
	//---------------------------------------------------------------------
	// 攻撃が当たるかどうかリクエスト
	// 戻り値(true:当たる false:当たらない) 
	//---------------------------------------------------------------------
	private bool CheckHitCount(appObject target)
	{
		// While the total limit is finite only the total is checked and per-target limits are
		// ignored; they apply only when the total is unlimited.
		if (isHitTotalInfinity == false)
		{
			// ヒットトータルチェック
			return m_HitCntTotal.Check(m_HitCntTotalNum, m_HitInterval);
		}
		else if (target != null && isHitPerObjectInfinity == false)
		{
			// ヒットパーオブジェクトチェック

			int instanceID = (target != null) ? target.GetInstanceID() : -1;
			// A target with no entry yet has never been hit and falls through to true; a null
			// target also passes.
			for (int i = 0, max = m_HitCntTbl.Count; i < max; i++)
			{
				if (m_HitCntTbl[i].key == instanceID)
				{
					return m_HitCntTbl[i].Check(m_HitCntPerObjectNum, m_HitInterval);
				}
			}
		}

		return true;
	}
	
	//---------------------------------------------------------------------
	// ホーミングの方向判定を行う
	//---------------------------------------------------------------------
	private bool CheckHomingView(Vector3 ownMove, Vector3 destVec)
	{
		// The cone width comes from the current action via m_NowAction, so it must match the
		// action given to the handler.
		float angleRange = m_OrgParam.action[m_NowAction].data.homingParam.homingViewRange;
		// A width near zero or at least 360 degrees means no limit. With 90, the threshold is cos
		// 45° ≈ 0.707, so a target 30° off passes and one 60° off fails. A zero m_Move normalizes
		// to zero and gives a dot of 0, which passes only for widths of 180 or more.
		if(angleRange < Mathf.Epsilon || angleRange >= 360.0f - Mathf.Epsilon)
		{
			return true;
		}
		float angleCos = Vector3.Dot(ownMove.normalized, destVec.normalized);
		// Compares the cosine of the angle between current motion and the target offset with the
		// cosine of half the view range, so homingViewRange is the full width of the view cone.
		return angleCos >= Mathf.Cos(angleRange * 0.5f * Mathf.Deg2Rad);
	}
	//---------------------------------------------------------------------
	// アニメーションの再生
	//---------------------------------------------------------------------
	private void PlayAnimation(appProjectileParam.Data.ActionParam action)
	{
		// The loop bound comes from the current action while the body indexes the passed action
		// and m_ResourceModel with the same j. Animation slot j therefore drives model j, and the
		// arrays are expected to line up.
		for( int j = 0; j < m_OrgParam.action[m_NowAction].data.animation.Length; j++ )
		{
			if( action.data.animation[ j ].IsEnable() )
			{
				appProjectile.ModelInfo modelinfo = m_ResourceModel[ j ];
				if( modelinfo != null && modelinfo.m_Anm != null )
				{
					// Only enabled slots with a loaded model and animator switch animation; other
					// models keep what they were playing.
					modelinfo.m_Anm.SetAnim( action.data.animation[ j ].resource );
				}
			}
		}
	}

	//==================================================================================================
	//
	// Hermite補間計算
	// 制御点とそれぞれ２点から形成される２本の制御ベクトルが決まればその間を補完する事ができます。
	//
	//==================================================================================================
	public static Vector3 calcHermite(Vector3 posS, Vector2 normalS, Vector3 posE, Vector2 normalE, float t)
	{
		// Cubic Hermite on x and y only: h00 weights the start point, h10 the start tangent
		// normalS, h01 the end tangent normalE and h11 the end point. At t 0 the result is posS
		// and at t 1 it is posE; at t 0.5 the weights are 0.5, 0.125, -0.125 and 0.5.
		float t2 = t * t;
		float t3 = t2 * t;

		float h00 = 2 * t3 - 3 * t2 + 1;
		float h10 = t3 - 2 * t2 + t;
		float h01 = t3 - t2;
		float h11 = -2 * t3 + 3 * t2;
		float xx = h00 * posS.x + h10 * normalS.x + h01 * normalE.x + h11 * posE.x;
		float yy = h00 * posS.y + h10 * normalS.y + h01 * normalE.y + h11 * posE.y;

		// z is always 0; tangents are 2D and posS.z and posE.z are ignored.
		return new Vector3(xx, yy, 0);
	}

	//==================================================================================================
	//
	// ベジエ補間計算.
	//
	//==================================================================================================
	public static Vector3 calcBezier(Vector3 posS, Vector2 p1, Vector3 p2, Vector2 posE, float t)
	{
		// Cubic Bézier with Bernstein weights (1-t)³, 3t(1-t)², 3t²(1-t) and t³ for posS, p1, p2
		// and posE. At t 0.5 the weights are 0.125, 0.375, 0.375 and 0.125, and they always sum to
		// 1.
		float t2 = 1.0f - t;
		float tt3 = t2 * t2 * t2;
		float tt2t1 = 3 * t * t2 * t2;
		float t2tt = 3 * t * t * t2;
		float ttt = t * t * t;

		float xx = ((posS.x * tt3) + (p1.x * tt2t1)) + ((p2.x * t2tt) + (posE.x * ttt));
		float yy = ((posS.y * tt3) + (p1.y * tt2t1)) + ((p2.y * t2tt) + (posE.y * ttt));

		// Only x and y are blended; z is always 0.
		return new Vector3(xx, yy, 0);
	}

	//==================================================================================================
	//
	//	ターゲット
	//
	//==================================================================================================
	public appObjectElement AttackTarget
	{
		get { return m_AttackTarget; }
		set { m_AttackTarget = value; }
	}

	//==================================================================================================
	//
	//	オブジェに依存するか
	//
	//==================================================================================================
	public bool AttackTargetSync
	{
		get { return m_AttackTargetSync; }
		set { m_AttackTargetSync = value; }
	}

}

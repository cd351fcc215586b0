/*
 * Builds and runs the per-action movement of a projectile. OnStartAction reads the current entry
 * of m_OrgParam.action at m_NowAction and resets the action timer. It randomizes m_Target, derives
 * m_Direction and the time scales, then dispatches on the action type to a SetupProjAction method
 * that seeds m_Move and stores a PlayActionFunc handler in m_PlayAction. Action() then calls that
 * handler on each update, and OnEndAction stops any looping sound before the next action starts.
 * Alongside this sit buff and condition setup, spawning of characters and gimmicks at the
 * projectile's position, and helpers that pick a hit position on boss targets.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public partial class appProjectile : sysMonoBehaviour
{
	/// <summary>
	/// Base is the source transform plus m_SyncOffset while a source is attached, otherwise the
	/// fixed launch point m_StartPos; m_PosOffsetPrev is added in both cases.
	/// </summary>
	private Vector3 GetPosPrev()
	{
		Vector3 posPrev = Vector3.zero;
		if(m_SrcTrans != null) 
		{
			posPrev = m_SrcTrans.position + m_SyncOffset;
		}
		else
		{
			posPrev = m_StartPos;
		}
		return posPrev + m_PosOffsetPrev;
	}

	// 外部から呼ばれる更新でアップデートするようにするフラグを立てる
	public void SetUpdateOuter() { m_IsUpdateFromOuter = true; }

	/// <summary>
	/// Signature of the per-update handlers: each Setup method stores one in m_PlayAction, and
	/// Action() invokes it with the current action entry.
	/// </summary>
	protected delegate void PlayActionFunc(appProjectileParam.Data.ActionParam action);

	/// <summary>
	/// Spawns a character at the projectile's position, only on the default layer. A level of -1
	/// means "inherit the owner's level"; without an owner the side stays ALLY and -1 is passed
	/// through unchanged.
	/// </summary>
	private void CreateChara(long charaId, int lv)
	{
		if(!IsDefaultLayer()) return;

		appObject.Side side = appObject.Side.ALLY;
		if(m_OwnerElem != null) 
		{
			side = m_OwnerElem.GetSide();
			if(lv == -1) 
			{
				lv = m_OwnerElem.GetLevel();
			}
		}
		appCharaElement elm = appCharaManager.instance.CreateElement("box", appObjectLayer.defaultLayer, side, lv, charaId.ToString(), GetPos());
		if(elm != null)
		{
			// The element is set up and given control before the character is built from it, and
			// is then linked back to that character as its owner.
			elm.Setup(null);
			elm.SetCtrl(true);
			appChara chara = appObjectLayer.defaultLayer.CreateChara(elm);
			elm.SetOwner(chara);
			chara.SetActionPause(false);	// ポーズ中でも動けるように
		}
	}

	/// <summary>
	/// Spawns a gimmick into the owner's stage area; with no owner or no area info nothing is
	/// created. A level of -1 inherits the owner's level.
	/// </summary>
	private void CreateGimmick(long gimmckId, int lv)
	{
		if(!IsDefaultLayer()) return;

		appStageSetting.AreaInfo area = null;
		if(m_OwnerElem != null) 
		{
			area = m_OwnerElem.GetAreaInfo();
			if(lv == -1) 
			{
				lv = m_OwnerElem.GetLevel();
			}
		}
		if(area == null)
		{
			return;
		}
		appGimmickElement gmk = area.CreateElementGimmick("dynamic_element", lv, gimmckId.ToString(), GetPos(), null);
		if(gmk != null)
		{
			// Marked dynamic before Instantiate so the created object is built with that flag
			// already set.
			gmk.SetDynamic(true);
			appObject obj = gmk.Instantiate(true);
			if(obj != null)
			{
				obj.SetActionPause(false);
			}
		}
	}
	/// <summary>
	/// Clears static state kept by AutoSearchParam, which is shared by all projectiles rather than
	/// held per instance.
	/// </summary>
	public static void ResetStatic()
	{
		AutoSearchParam.ResetStatic();
	}

	/// <summary>
	/// Consumes recorded hits oldest first: each call removes and returns the front entry, and
	/// returns null once the list is empty.
	/// </summary>
	public appObjectElement GetHitRecordElement()
	{
		if(m_HitElementsList.Count == 0)
		{
			return null;
		}
		appObjectElement target = m_HitElementsList[0];
		m_HitElementsList.Remove(target);
		return target;
	}

	/// <summary>
	/// For a boss target with damage hit objects, returns the first weak hit object's position, or
	/// else a randomly chosen hit object's position. For anything else, or when no owner object
	/// exists, it returns the element's own position.
	/// </summary>
	public static Vector3 GetElementTruePos(appObjectElement elm)
	{
		appObject hitTarget = elm.GetOwner();
		if(hitTarget)
		{
			appCharaBoss boss = hitTarget as appCharaBoss;
			if(boss)
			{
				appDamageHit damageHit = boss.damageHit;
				if(damageHit != null)
				{
					sysHitObject[] hits = damageHit.hits;
					for(int i=0; i<hits.Length; i++)
					{
						if(boss.IsWeak(hits[i]))
						{
							return hits[i].GetPos();
						}
					}
					if(hits.Length > 0)
					{
						return hits[UnityEngine.Random.Range(0, hits.Length-1)].GetPos();
					}
				}
			}
		}
		return elm.GetPos();
	}

	/// <summary>
	/// Same selection as GetElementTruePos, except the fallback is always the first hit object, so
	/// repeated calls for the same target give the same position.
	/// </summary>
	public static Vector3 GetElementTruePosNoRandom(appObjectElement elm)
	{
		appObject hitTarget = elm.GetOwner();
		if(hitTarget)
		{
			appCharaBoss boss = hitTarget as appCharaBoss;
			if(boss)
			{
				appDamageHit damageHit = boss.damageHit;
				if(damageHit != null)
				{
					sysHitObject[] hits = damageHit.hits;
					for(int i=0; i<hits.Length; i++)
					{
						if(boss.IsWeak(hits[i]))
						{
							return hits[i].GetPos();
						}
					}
					if(hits.Length > 0)
					{
						return hits[0].GetPos();
					}
				}
			}
		}
		return elm.GetPos();
	}

	/** action取得 */
	public int NowAction
	{
		get { return m_NowAction; }
	}

	/** アクション中の時間 */
	public float ActionTime
	{
		get { return m_ActionTime; }
	}

	/// <summary>
	/// Stores the index and, if auto-search was already set up, forwards it there.
	/// IsGenerateIdFromWeaponLevel is cleared because an explicit index now exists, which overrides
	/// the flag SetupProjActionAutoSearch sets for negative indices. m_DirectionHalf is only ever
	/// set true here, never cleared.
	/// </summary>
	public void SetGeneratedIndex(int index)
	{
		m_GeneratedIndex = index;
		if(m_AutoSearchParam != null)
		{
			if(m_AutoSearchParam.IsDirectionHalf())
			{
				m_DirectionHalf = true;
			}
			m_AutoSearchParam.SetIndex(index);
			IsGenerateIdFromWeaponLevel = false;
		}
	}

	public int GetGeneratedIndex()
	{
		return m_GeneratedIndex;
	}

	//-------------------------------------------------------------------------
	//プロジェクタイルアクションの設定
	//-------------------------------------------------------------------------

	/// アクション_停止
	virtual protected void SetupProjActionStop(appProjectileParam.Data.ActionParam action)
	{
		// m_Move is the unit direction, not scaled by velocity; the stop handler never applies it.
		m_Move = m_Direction;
		m_PlayAction = this.PlayActionStop;

	}
	/// アクション_直線飛翔
	virtual protected void SetupProjActionStraight(appProjectileParam.Data.ActionParam action)
	{

		// Constant velocity along the direction fixed in OnStartAction.
		m_Move = m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionStraight;
	}
	/// アクション_上下飛翔
	virtual protected void SetupProjActionUpDown(appProjectileParam.Data.ActionParam action)
	{
		m_Move = m_Direction * m_Velocity;

		m_PlayAction = this.PlayActionUpDown;
	}
	/// アクション_壁床移動
	virtual protected void SetupProjActionFloorMove(appProjectileParam.Data.ActionParam action)
	{
		// The current position is passed as all three CheckFloor arguments, so it is snapped
		// against the floor at one point before it becomes the new offset.
		Vector3 tempPos = this.GetPos();
		CheckFloor(ref tempPos, tempPos, tempPos);
		SetPosOffset(tempPos);

		m_PlayAction = this.PlayActionFloorMove;
	}
	/// アクション_放物線飛翔
	virtual protected void SetupProjActionParabola(appProjectileParam.Data.ActionParam action)
	{
		// dist.x is forced to a magnitude of at least 0.1 so that timeShot is never zero. An exact
		// 0 becomes +0.1.
		Vector3 dist = m_Target - this.GetPos();
		if(Mathf.Abs(dist.x) < 0.1f)
		{
			dist.x = dist.x < 0 ? -0.1f : 0.1f;
		}

		// Horizontal speed is fixed at m_Velocity, so flight time is set by horizontal distance:
		// dx = 10 with velocity 5 gives timeShot = 2.
		float timeShot = Mathf.Abs(dist.x) / m_Velocity;

		m_Move.x = dist.x < 0 ? -m_Velocity : m_Velocity;
		// Solves dy = vy*t - g*t*t/2 for vy. With dy = 0, t = 2 and gravity G, vy = (0 +
		// 0.5*G*4)/2 = G.
		m_Move.y = (dist.y + (PARABOLA_GRAVITY*0.5f)*timeShot*timeShot) / timeShot;
		m_Move.z = dist.z / timeShot;
		// Applied after the exact solve, so the launch vertical speed ends up 2.8% below the value
		// that would land exactly on the target height.
		m_Move.y *= 0.972f;

		m_Gravity = PARABOLA_GRAVITY;
		m_PlayAction = this.PlayActionParabola;
	}

	/// アクション_放物線飛翔その２
	virtual protected void SetupProjActionParabola2(appProjectileParam.Data.ActionParam action)
	{
		// Arc with a chosen peak height from val01. The horizontal speed is fitted to the total
		// rise-plus-fall time, and only x and y of m_Move are written, so z keeps its previous
		// value.
		Vector3 dist = m_Target - this.GetPos();
		if(Mathf.Abs(dist.x) < 0.1f)
		{
			dist.x = dist.x < 0 ? -0.1f : 0.1f;
		}

		float peakHeight = action.val01;
		// The peak must sit at least 0.2 above the target offset. For example, val01 = 3 with dy =
		// 1 keeps 3, but dy = 2.9 gives 0.1 < 0.2 and the peak becomes 3.4.
		if(peakHeight - dist.y < 0.2f)
		{
			peakHeight = dist.y+0.5f;
		}

		// With c1 = 1, c2 is also 1 and gravity_c equals PARABOLA_GRAVITY.
		float c1 = 1f;	//巡航高度の係数
		float c2 = 1f / c1;
		float gravity_c = PARABOLA_GRAVITY * c2;

		//巡航時に必要な上昇速度
		//「mathmatica UnitStep[y]*Solve[{t==(v/g), v^2 + 2*g*y - 2*g*h==0, ((1000/3600))*((v^2)/(2*g))<=h}, {v, g, h}, Reals]」
		m_Move.y = Mathf.Sqrt( 19.6f * 3f *peakHeight ) * c1;

		//上昇時間
		float timeSkyUp = Mathf.Abs( m_Move.y/(gravity_c) );

		//頂点から目標高度への降下距離
		float altitude = peakHeight + this.GetPos().y - m_Target.y;	//終点の落下深さ
		// Negative when the target lies above the peak. The fallback uses the absolute start
		// height instead, which keeps the Sqrt argument below from going negative in that case.
		if(altitude < 0)
		{
			altitude = Mathf.Abs(this.GetPos().y) + peakHeight - m_Target.y;
		}


		//下降にかかる時間
		//「mathmatica UnitStep[h]*Solve[{t==(v/g), h==v*t - (1/2)g*t^2 }, {t,v,g}, Reals]」
		float timeDown = Mathf.Sqrt(2.0f * altitude / gravity_c);

		// Total time of the rise plus the fall; horizontal speed is dx divided by it, so the x
		// travel ends when the fall does.
		float flightTime = timeSkyUp + timeDown;

		// The sign of dist.x carries straight into the horizontal speed.
		m_Move.x = dist.x / flightTime;

		m_Gravity = gravity_c;
		m_PlayAction = this.PlayActionParabola2;
	}

	/// アクション_放物線飛翔その３
	virtual protected void SetupProjActionParabola3(appProjectileParam.Data.ActionParam action)
	{
		// Fixed launch vertical speed. The fall is measured from the peak down to y = 0 rather
		// than to the target height, so the target only sets the x and z speeds.
		Vector3 dist = m_Target - this.GetPos();
		if(Mathf.Abs(dist.x) < 0.1f)
		{
			dist.x = dist.x < 0 ? -0.1f : 0.1f;
		}

		m_Move.y = 9.8f*3f*0.5f;

		float timeSkyUp = m_Move.y/(PARABOLA_GRAVITY);
		// Rise height from v*v/(2g), added to the start height to get the full fall distance.
		float altitudeA = ((m_Move.y*m_Move.y)/2) / PARABOLA_GRAVITY;
		float altitudeB = this.GetPos().y + altitudeA;			//始点の落下深さ
		// A start below y = 0 can make the sum negative; the absolute start height is then used so
		// the Sqrt stays defined.
		if(altitudeB < 0)
		{
			altitudeB = Mathf.Abs(this.GetPos().y) + altitudeA;
		}
		
		float timeDown = Mathf.Sqrt(2.0f * altitudeB / PARABOLA_GRAVITY);
		float flightTime = timeSkyUp + timeDown;

		m_Move.z = dist.z / flightTime;
		// Magnitude first, then the sign is restored from dist.x, giving the same result as dist.x
		// / flightTime.
		m_Move.x = Mathf.Abs(dist.x / flightTime);
		if(dist.x < 0)
		{
			m_Move.x *= -1;
		}

		m_Gravity = PARABOLA_GRAVITY;
		// Reuses the Parabola2 handler, since both arcs are driven by m_Move and m_Gravity.
		m_PlayAction = this.PlayActionParabola2;
	}
	/// アクション_画面上移動
	virtual protected void SetupProjActionTopScreenMove(appProjectileParam.Data.ActionParam action)
	{
		// Moves the projectile to the main camera's height plus the manager's offset; without a
		// main camera the current height is kept.
		Vector3 tempPos = this.GetPos();

		Camera camera = Camera.main;
		if(camera != null)
		{
			tempPos.y = camera.transform.position.y + appProjectileManager.instance.tmpOffsetPosY;
		}
		SetPosOffset(tempPos);

		m_PlayAction = this.PlayActionTopScreenMove;
	}
	/// アクション_自動検索
	virtual protected void SetupProjActionAutoSearch(appProjectileParam.Data.ActionParam action)
	{
		// Creates a fresh AutoSearchParam for this action using this layer's team, the owner, the
		// start position, the velocity and val01 truncated to int (2.7 becomes 2).
		m_Move = this.m_Direction * m_Velocity;

		// 生成した番号で初期化
		m_AutoSearchParam = new AutoSearchParam();
		m_AutoSearchParam.Initialize(appTeamManager.instance.GetTeam(m_ObjectLayer), m_OwnerElem, this.GetPos(), m_Velocity, (int)action.val01);
		m_AutoSearchParam.SetIndex(m_GeneratedIndex);
		// A non-negative index comes from SetGeneratedIndex. A negative one means no index was
		// assigned yet, so the id is taken from the weapon level until SetGeneratedIndex later
		// supplies one.
		if(m_GeneratedIndex >= 0)
		{
			if(m_AutoSearchParam.IsDirectionHalf())
			{
				m_DirectionHalf = true;
			}
		}
		else
		{
			IsGenerateIdFromWeaponLevel = true;
		}

		//誘導開始時間等の設定
		m_AutoSearchParam.SetValue(action);
		// Records the owner's position at setup time only; later owner movement is not picked up
		// here.
		if(m_OwnerElem != null)
		{
			m_AutoSearchParam.OwnerPos = m_OwnerElem.GetPos();
		}

		m_PlayAction = this.PlayActionAutoSearch;
	}

	/// アクション_エルミート
	virtual protected void SetupProjActionHermite(appProjectileParam.Data.ActionParam action)
	{
		// m_HermiteParam is rebuilt from the start position, the velocity, the target and val01 to
		// val06, and the Hermite handler reads it on each update.
		m_Move = this.m_Direction * m_Velocity;
	
		m_HermiteParam = new HermiteParam();
		m_HermiteParam.Initialize(this.GetPos(), m_Velocity, m_Target, action.val01, action.val02, action.val03, action.val04, action.val05, action.val06);

		m_PlayAction = this.PlayActionHermite;
	}

	virtual protected void SetupProjActionBezier(appProjectileParam.Data.ActionParam action)
	{
		// Same pattern as the Hermite setup, with eight parameters val01 to val08 passed to
		// BezierParam.
		m_Move = this.m_Direction * m_Velocity;

		m_BezierParam = new BezierParam();
		m_BezierParam.Initialize(this.GetPos(), m_Velocity, m_Target, action.val01, action.val02, action.val03, action.val04, action.val05, action.val06, action.val07, action.val08);

		m_PlayAction = this.PlayActionBezier;
	}

	/// アクション_幾何学
	virtual protected void SetupProjActionGeometric(appProjectileParam.Data.ActionParam action)
	{

		// Geometric and the setups after it up to OwnerClinging only seed m_Move with direction
		// times velocity and choose a handler; all shaping is left to the handler.
		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionGeometric;
	}
	/// アクション_画面跳ね返り
	virtual protected void SetupProjActionScreenBound(appProjectileParam.Data.ActionParam action)
	{

		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionScreenBound;
	}

	virtual protected void SetupProjActionWarp(appProjectileParam.Data.ActionParam action)
	{

		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionWarp;
	}

	virtual protected void SetupProjActionWarp2(appProjectileParam.Data.ActionParam action)
	{

		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionWarp2;
	}

	virtual protected void SetupProjActionSinCurve(appProjectileParam.Data.ActionParam action)
	{

		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionSinCurve;
	}

	virtual protected void SetupProjActionCosCurve(appProjectileParam.Data.ActionParam action)
	{

		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionCosCurve;
	}

	virtual protected void SetupProjActionSinCosCurve(appProjectileParam.Data.ActionParam action)
	{

		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionSinCosCurve;
	}

	virtual protected void SetupProjActionRandomTarget(appProjectileParam.Data.ActionParam action)
	{

		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionRandomTarget;
	}

	virtual protected void SetupProjActionTouchTracking(appProjectileParam.Data.ActionParam action)
	{
		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionTouchTracking;
	}

	virtual protected void SetupProjActionOwnerClinging(appProjectileParam.Data.ActionParam action)
	{
		m_Move = this.m_Direction * m_Velocity;
		m_PlayAction = this.PlayActionOwnerClinging;
	}

	virtual protected void SetupProjActionApproachEnemy(appProjectileParam.Data.ActionParam action)
	{
		// m_Move is computed from the direction set before any retarget below, so a found enemy
		// changes only m_Target.
		m_Move = this.m_Direction * m_Velocity;
		// 発射元の攻撃ヒット結果にターゲットがあるなら、その位置をターゲットにする
		if(m_OwnerElem != null)
		{
			appObject owner = m_OwnerElem.GetOwner();
			if(owner)
			{
				appAttackHit attackHit = owner.attackHit;
				int num = attackHit.GetResultNum();
				// Scans the owner's attack results in order and takes the first one that resolves
				// to an object; if none does, m_Target stays as OnStartAction left it.
				for(int i=0; i<num; i++)
				{
					sysHitController.Result result = attackHit.GetResult(i);
					appObject obj = appObjectUtil.GetObject(result);
					if(obj)
					{
						m_Target = obj.GetPos();
						break;
					}
				}
			}
		}
		m_PlayAction = this.PlayActionApproachEnemy;
	}

	virtual protected void SetupProjActionSplineRNS(appProjectileParam.Data.ActionParam action)
	{
		// Each non-empty genericParam name holds nodes separated by ':' and coordinates separated
		// by ','; for example "0,0,0:1,2,0:3,2,0" gives three nodes.
		m_Move = this.m_Direction * m_Velocity;

		// 複数パラメータから必要なパスを確保する
		appProjectileParam.Data.ActionParamData.GenericParam[] paths = action.data.genericParam;

		// A new calculator is built for every non-empty entry, replacing the previous one, so only
		// the last non-empty entry's path is kept. With no non-empty entry the old calculator is
		// left in place while the handler is still set.
		foreach(appProjectileParam.Data.ActionParamData.GenericParam path in paths)
		{
			if(string.IsNullOrEmpty(path.name) == false)
			{
				char[] cut = {':'};
				string[] tokens = path.name.Split(cut);
				// パスの数だけ登録
				m_SplineCulculator = new SplineCalculator();
				foreach(string nodePath in tokens)
				{
					// パラメータ分割し位置取得
					var nodepos = nodePath.Split(new char[] {','});
					// A node with fewer than three comma parts throws on the index, and a
					// non-numeric part throws from float.Parse.
					var nodeTurn = new Vector3(float.Parse(nodepos[0]), float.Parse(nodepos[1]), float.Parse(nodepos[2]));

					m_SplineCulculator.AddNodeRNS(nodeTurn);
				}
				//速度を指定
				m_SplineCulculator.CalcVelocityRNS();
			}
		}			
		m_PlayAction = this.PlayActionSpline;
	}


	virtual protected void SetupProjActionSplineSNS(appProjectileParam.Data.ActionParam action)
	{
		// Same parsing as the RNS setup, but nodes go through the SNS variants and velocity is
		// computed with an argument of 4.
		m_Move = this.m_Direction * m_Velocity;

		// 複数パラメータから必要なパスを確保する
		appProjectileParam.Data.ActionParamData.GenericParam[] paths = action.data.genericParam;

		foreach(appProjectileParam.Data.ActionParamData.GenericParam path in paths)
		{
			if(string.IsNullOrEmpty(path.name) == false)
			{
				char[] cut = {':'};
				string[] tokens = path.name.Split(cut);
				// パスの数だけ登録
				m_SplineCulculator = new SplineCalculator();
				foreach(string nodePath in tokens)
				{
					// パラメータ分割し位置取得
					var nodepos = nodePath.Split(new char[] {','});
					var nodeTurn = new Vector3(float.Parse(nodepos[0]), float.Parse(nodepos[1]), float.Parse(nodepos[2]));

					m_SplineCulculator.AddNodeSNS(nodeTurn);
				}
				//速度を指定
				m_SplineCulculator.CalcVelocitySNS(4);
			}
		}			
		m_PlayAction = this.PlayActionSpline;
	}

	virtual protected void SetupProjActionSplineTNS(appProjectileParam.Data.ActionParam action)
	{
		// Same parsing as the RNS setup, with each TNS node added together with val02.
		m_Move = this.m_Direction * m_Velocity;

		// 複数パラメータから必要なパスを確保する
		appProjectileParam.Data.ActionParamData.GenericParam[] paths = action.data.genericParam;

		foreach(appProjectileParam.Data.ActionParamData.GenericParam path in paths)
		{
			if(string.IsNullOrEmpty(path.name) == false)
			{
				char[] cut = {':'};
				string[] tokens = path.name.Split(cut);
				// パスの数だけ登録
				m_SplineCulculator = new SplineCalculator();
				foreach(string nodePath in tokens)
				{
					// パラメータ分割し位置取得
					var nodepos = nodePath.Split(new char[] {','});
					var nodeTurn = new Vector3(float.Parse(nodepos[0]), float.Parse(nodepos[1]), float.Parse(nodepos[2]));

					m_SplineCulculator.AddNodeTNS(nodeTurn, action.val02);
				}
				//速度を指定
				m_SplineCulculator.CalcVelocityTNS();
			}
		}			
		m_PlayAction = this.PlayActionSpline;
	}

	/// <summary>
	/// Rebuilds the self condition list from scratch for each action start, so conditions from the
	/// previous action do not carry over.
	/// </summary>
	virtual protected void SetupProjActionCondition(appProjectileParam.Data.ActionParam action)
	{
		m_ConditionProcessorSelf.Clear();

		// attr_condition is indexed by the attribute enum value minus one, so NONE and MAX are
		// excluded before indexing.
		if(m_MainAttrType != appCommonParam.AttrType.NONE && m_MainAttrType != appCommonParam.AttrType.MAX)
		{
			appProjectileParam.Data.ActionParamData.ConditionParam param = action.data.attack.attr_condition[(int)(m_MainAttrType-1)];
			if(param.IsEnable() == true)
			{
				appConditionProcessor.ParamInfo paramInfo = new appConditionProcessor.ParamInfo();
				this.SetConditionParam(ref paramInfo, param);
				m_ConditionProcessorSelf.Add((int)param.randomCategory, param.randomRate, paramInfo);
			}
		}

		appProjectileParam.Data.ActionParamData.ConditionParam[] conditions = action.data.attack.condition;
		// The general conditions are added after the attribute one, in array order, and disabled
		// entries are skipped.
		for(int i=0; i<conditions.Length; i++)
		{
			if(conditions[i].IsEnable() == false) continue;

			appConditionProcessor.ParamInfo paramInfo = new appConditionProcessor.ParamInfo();
			this.SetConditionParam(ref paramInfo, conditions[i]);
			m_ConditionProcessorSelf.Add((int)conditions[i].randomCategory, conditions[i].randomRate, paramInfo);
		}

		// 即時発動のバフを飛び道具の発射元に掛ける
		if(m_OwnerElemForCondition != null)
		{
			// Only effects with immediate timing are applied here, and they go to the condition
			// owner rather than to a hit target.
			appConditionProcessor.Result result = m_ConditionProcessorSelf.UpdateImmidiate(m_OwnerElemForCondition);
			if(result != null)
			{
				result.UpdateImmidiate();
			}
		}
	}

	/// <summary>
	/// Translates one parameter-table entry into processor settings. For addMode, timing and
	/// target, a value with no case leaves that field of paramInfo unchanged; an unmapped condition
	/// only logs a warning and leaves the type unchanged.
	/// </summary>
	private void SetConditionParam(ref appConditionProcessor.ParamInfo paramInfo, appProjectileParam.Data.ActionParamData.ConditionParam param)
	{
		//抽選方法
		switch(param.addMode)
		{
		case appProjectileParam.Data.ActionParamData.ConditionParam.ADD_MODE.MULTIPLE: 	paramInfo.mode	= appCondition.AddMode.MULTIPLE; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.ADD_MODE.MULTIPLEx2: paramInfo.mode	= appCondition.AddMode.MULTIPLEx2; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.ADD_MODE.ADD: 		paramInfo.mode	= appCondition.AddMode.ADD; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.ADD_MODE.RATE: 		paramInfo.mode	= appCondition.AddMode.RATE; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.ADD_MODE.VALUE_ATK: paramInfo.mode	= appCondition.AddMode.VALUE_ATK; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.ADD_MODE.VALUE_LIFE: paramInfo.mode	= appCondition.AddMode.VALUE_LIFE; break;
		}

		//バフタイプ
		switch(param.condition)
		{
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.LIFE:			paramInfo.type	= appCondition.Type.LIFE; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.ATK:			paramInfo.type	= appCondition.Type.ATK;  break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.ATKSPEED:		paramInfo.type	= appCondition.Type.ATKSPEED; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.DEF:			paramInfo.type	= appCondition.Type.DEF;  break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.HEAL:			paramInfo.type	= appCondition.Type.HEAL;  break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.MOVE:			paramInfo.type	= appCondition.Type.MOVE;  break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.CRT:			paramInfo.type	= appCondition.Type.CRT;  break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.JUMP:			paramInfo.type	= appCondition.Type.JUMP;  break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.ANM:			paramInfo.type	= appCondition.Type.ANM; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.GUARD_ACTION:	paramInfo.type	= appCondition.Type.GUARD_ACTION; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.WEAPON_LV_MAX:	paramInfo.type	= appCondition.Type.WEAPON_LV_MAX; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.ABILITY:		paramInfo.type	= appCondition.Type.ABILITY;  break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.RAVEN:			paramInfo.type	= appCondition.Type.RAVEN; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.BERSERK:		paramInfo.type	= appCondition.Type.BERSERK; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.WEAK_ALL:		paramInfo.type	= appCondition.Type.WEAK_ALL; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.DAMAGE_CUT:	paramInfo.type	= appCondition.Type.DAMAGE_CUT; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.IGNORE_DEF:	paramInfo.type	= appCondition.Type.IGNORE_DEF; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.RECOVER_LIFE:	paramInfo.type	= appCondition.Type.RECOVER_LIFE; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.RECOVER_COND:	paramInfo.type	= appCondition.Type.RECOVER_COND; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.RECOVER_ANGER:paramInfo.type	= appCondition.Type.RECOVER_ANGER; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.DAMAGE_RATE:	paramInfo.type	= appCondition.Type.DAMAGE_RATE; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.POISON:		paramInfo.type	= appCondition.Type.POISON; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.SHOCK:		paramInfo.type	= appCondition.Type.SHOCK; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.FREEZE:		paramInfo.type	= appCondition.Type.FREEZE; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.DIZZY:		paramInfo.type	= appCondition.Type.DIZZY; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.BURN:			paramInfo.type	= appCondition.Type.BURN; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.WITHER:		paramInfo.type	= appCondition.Type.WITHER; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.PUNISHMENT:	paramInfo.type	= appCondition.Type.PUNISHMENT;	break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.CONDITION_ID.WEATHER_RAIN:	paramInfo.type	= appCondition.Type.WEATHER_RAIN; break;
		default:																				appDebugMenu.LogWarning("バフタイプがマップできません。 param.condition = " + param.condition.ToString());
			break;
		}

		//時間
		paramInfo.time 	= param.time;

		//ダメージ発動間隔
		paramInfo.interval = param.interval;

		//パラメータ
		paramInfo.value = param.rate;

		//効果の発動タイミング
		switch(param.timing)
		{
		case appProjectileParam.Data.ActionParamData.ConditionParam.TIMING.IMMIDIATE:	paramInfo.timing	= appConditionProcessor.Timing.IMMIDIATE; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.TIMING.DAMAGE: 		paramInfo.timing	= appConditionProcessor.Timing.DAMAGE; break;
		}

		//条件
		switch(param.target)
		{
		case appProjectileParam.Data.ActionParamData.ConditionParam.TARGET.SELF: 	paramInfo.target	= appConditionProcessor.Target.SELF; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.TARGET.ENEMY: 	paramInfo.target	= appConditionProcessor.Target.ENEMY; break;
		case appProjectileParam.Data.ActionParamData.ConditionParam.TARGET.TEAM: 	paramInfo.target	= appConditionProcessor.Target.TEAM; break;
		}
	}

	//-------------------------------------------------------------------------
	virtual protected void OnStartAction(bool isOverrideVel)
	{			
		// A null entry returns before anything is reset, so the time, counters and handler from
		// the previous action stay in effect.
		appProjectileParam.Data.ActionParam action = m_OrgParam.action[m_NowAction];
		
		if(action == null)
		{
			return;
		}

		m_ActionTime = 0.0f;
		// Counts action starts; the Straight check below uses it to tell the first start from
		// later ones.
		m_ChangeActionNum++;

		if(isOverrideVel)
		{
			m_Velocity = action.data.basicParam.startVelocity;
		}

		// The offset is added to the existing target, so it accumulates over action starts.
		// Offsets from (-1,0,0) to (1,0,0) move x by up to plus or minus 1 on every start, and
		// equal min and max give a fixed shift.
		m_Target += new Vector3(
			UnityEngine.Random.Range(action.data.basicParam.targetOffsetMin.x,	action.data.basicParam.targetOffsetMax.x),
			UnityEngine.Random.Range(action.data.basicParam.targetOffsetMin.y,	action.data.basicParam.targetOffsetMax.y),
			UnityEngine.Random.Range(action.data.basicParam.targetOffsetMin.z,	action.data.basicParam.targetOffsetMax.z));

		
		
		//現在位置からターゲットへのベクトルに変更
		if(action.data.basicParam.isCalcDircCurrentPos)
		{
			m_Direction = (m_Target - this.GetPos()).normalized;
		}
		else
		{
			//発射位置からターゲットへのベクトルを保存
			m_Direction = (m_Target - m_StartPos).normalized;
		}
		//方向を強制的に移動ベクトルにする
		if((action.data.basicParam.isOverrideDirection == true) || 
			((action.type == appProjectileParam.Data.ActionType.Straight) && (1 < m_ChangeActionNum)))
		{
			// m_Move still holds the previous action's movement here, since the setup dispatch
			// below runs later. A Straight action after the first start therefore keeps flying the
			// way it was already moving.
			m_Direction = m_Move.normalized;
		}

		//タイムスケールを設定
		m_TimeScaleFromParam = action.data.basicParam.timeScale;
		m_SlowScaleFromParam = action.data.basicParam.slowScale;

		//時間スケール計算
		m_FinalTimeScale = m_TimeScaleFromParam * m_TimeScale;
		m_FinalSlowScale = m_SlowScaleFromParam * m_SlowScale;
		

		// A type with no case leaves m_Move and m_PlayAction from the previous action in place.
		switch(action.type)
		{
		case appProjectileParam.Data.ActionType.Stop:			SetupProjActionStop(action);			break;
		case appProjectileParam.Data.ActionType.Straight:		SetupProjActionStraight(action);		break;
		case appProjectileParam.Data.ActionType.UpDown:			SetupProjActionUpDown(action);			break;
		case appProjectileParam.Data.ActionType.FloorMove:		SetupProjActionFloorMove(action);		break;
		case appProjectileParam.Data.ActionType.Parabola:		SetupProjActionParabola(action);		break;
		case appProjectileParam.Data.ActionType.Parabola2:		SetupProjActionParabola2(action);		break;
		case appProjectileParam.Data.ActionType.Parabola3:		SetupProjActionParabola3(action);		break;
		case appProjectileParam.Data.ActionType.TopScreenMove:	SetupProjActionTopScreenMove(action);	break;
		case appProjectileParam.Data.ActionType.AutoSearch:		SetupProjActionAutoSearch(action);		break;
		case appProjectileParam.Data.ActionType.Hermite:		SetupProjActionHermite(action);			break;
		case appProjectileParam.Data.ActionType.Bezier:			SetupProjActionBezier(action);			break;
		case appProjectileParam.Data.ActionType.Geometric:		SetupProjActionGeometric(action);		break;
		case appProjectileParam.Data.ActionType.ScreenBound:	SetupProjActionScreenBound(action);		break;
		case appProjectileParam.Data.ActionType.Warp:			SetupProjActionWarp(action);			break;
		case appProjectileParam.Data.ActionType.Warp2:			SetupProjActionWarp2(action);			break;
		case appProjectileParam.Data.ActionType.SinCurve:		SetupProjActionSinCurve(action);		break;
		case appProjectileParam.Data.ActionType.CosCurve:		SetupProjActionCosCurve(action);		break;
		case appProjectileParam.Data.ActionType.SinCosCurve:	SetupProjActionSinCosCurve(action);		break;
		case appProjectileParam.Data.ActionType.RandomTarget:	SetupProjActionRandomTarget(action);	break;
		case appProjectileParam.Data.ActionType.TouchTracking:	SetupProjActionTouchTracking(action);	break;
		case appProjectileParam.Data.ActionType.OwnerClinging:	SetupProjActionOwnerClinging(action);	break;
		case appProjectileParam.Data.ActionType.ApproachEnemy:	SetupProjActionApproachEnemy(action);	break;
		case appProjectileParam.Data.ActionType.SplineRNS:	SetupProjActionSplineRNS(action);	break;
		case appProjectileParam.Data.ActionType.SplineSNS:	SetupProjActionSplineSNS(action);	break;
		case appProjectileParam.Data.ActionType.SplineTNS:	SetupProjActionSplineTNS(action);	break;
		}

		//バフ・状態異常
		this.SetupProjActionCondition(action);
		ResetSE();
		SetupHitCount();
		PlayAnimation(action);
		SetupEvents();

		InitializeTween(action.data.tween);

		//吹き出し
		if(action.data.basicParam.uiType != appProjectile.UITypes.NONE)
		{
			// A new speech bubble is positioned once at the launch point plus uiOffset and does
			// not follow the projectile afterward.
			m_ProjectileUI = appUIProjectile.Create();
			// 発射位置基準でPOPさせる(常時追いかけると滑らかにならない)
			m_ProjectileUI.SetPos(this.GetPos() + action.data.basicParam.uiOffset);
		}
		else if(m_ProjectileUI)
		{
			// An action with no UI releases any bubble left from a previous action.
			m_ProjectileUI.ImmediateRelease();
			m_ProjectileUI = null;
		}
	}

	//-------------------------------------------------------------------------
	virtual protected void OnEndAction()
	{			
		appProjectileParam.Data.ActionParam action = m_OrgParam.action[m_NowAction];

		if(action == null)
		{
			return;
		}

		// Only looping sounds are stopped here; the channel and id are reset afterward so the same
		// sound is not stopped a second time.
		if(action.data.sound.loop && m_seChannel != sysSoundManager.INVALID_CHANNEL && !string.IsNullOrEmpty(m_seSoundId))
		{
			appSoundManager.instance.StopChannelSE(m_seChannel, m_seSoundId);
			m_seChannel = sysSoundManager.INVALID_CHANNEL;
			m_seSoundId = string.Empty;
		}
	}

	//-------------------------------------------------------------------------
	virtual protected void Action()
	{
		if(m_OrgParam == null) return;
		
		if(this.IsDead()) return;

		// Advances by m_ActionTimeScale on each call instead of by real elapsed time.
		m_ActionTime += m_ActionTimeScale;

		if(m_PlayAction != null)
		{
			// Runs the handler chosen by the last OnStartAction against the current action entry.
			m_PlayAction(m_OrgParam.action[m_NowAction]);
		}

		// Called even when no handler is set.
		UpdateSE();
	}

	/// <summary>
	/// Empty handler: a stopped projectile changes nothing in its movement while this action lasts.
	/// </summary>
	virtual protected void PlayActionStop(appProjectileParam.Data.ActionParam action)
	{

	}
}

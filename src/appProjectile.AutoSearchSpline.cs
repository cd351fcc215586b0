/*
 * Gives appProjectile several nested helpers: a self-steering search state machine, a touch
 * follower, a node-based spline evaluator, hit-reporting damage and recovery messages, and a
 * model-info constructor. Update dispatches on m_State each frame. SEARCH picks a goal point and
 * randomizes a Hermite curve through SetHermite, MOVE travels that curve with calcHermite, FIRE
 * holds still for 0.2 s and then searches again or ends, ALL_GREEN circles the owner while
 * searching, and ESCAPE flies off once the stage area changes. SplineCalculator needs its nodes
 * added first, then one CalcVelocity* pass, before CalcPositionSpline can sample the path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class appProjectile : sysMonoBehaviour {
	#region AutoSearchParam classes

	/// <summary>
	/// 自動検索パラメータクラス.
	/// </summary>
	private partial class AutoSearchParam {
		/// <summary>
		/// 更新.
		/// </summary>
		/// <param name="dt">DT.</param>
		public void Update(float dt)
		{
			//ゴールに到着したらエスケープ.
			if (m_AreaInfo != m_Team.stageSetting.GetCurrentArea()
				&& m_State != STATE.ESCAPE)
			{
				// Leaving the area where this search started forces a retreat, and the ESCAPE
				// check stops the escape curve from being rebuilt on every later frame.
				SetState(STATE.ESCAPE);
			}

			//ステート時間加算.
			m_StateCount += dt;

			//ステートの実行.
			switch (m_State)
			{
				case STATE.SEARCH:
				{
					// A non-negative m_Index means this projectile takes a fixed slot on an arc
					// around the nearest element; a negative index means it picks targets from the
					// owner's attack-hit results.
					if (m_Index >= 0) {
						State_Search2(dt);
					} else {
						State_Search (dt);
					}
					break;
				}
				case STATE.MOVE:
				{
					State_Move(dt);
					break;
				}
				case STATE.FIRE:
				{
					State_Fire(dt);
					break;
				}
				case STATE.ALL_GREEN:
				{
					State_AllGreen(dt);
					break;
				}
				case STATE.ESCAPE:
				{
					State_Escape(dt);
					break;
				}
			}
		}

		/// <summary>
		/// エレメントを近さから検索.
		/// </summary>
		/// <returns></returns>
		private appObjectElement SearchElement_Nearest() {


			// Only elements whose owner is alive, can take damage hits and is not flagged with
			// OPTION_DAMAGEHIT_DISABLE are candidates.
			System.Func<appObjectElement, bool> judgeFunction =
				((appObjectElement elm) => {
					appObject owner = elm.GetOwner ();
					if(owner != null && owner.IsAlive() &&
						owner.IsDamageHitEnable() && !elm.IsOption(appObjectElement.OPTION_DAMAGEHIT_DISABLE)) {
						return true;
					}
					return false;
				});

			List<appObjectElement> trgElements = m_AreaInfo.FindElements (judgeFunction);
			// This is only a sentinel, because the first candidate always seeds minDistance.
			// Distances are measured from m_PosStart, not from the current m_Pos.
			float minDistance = 1e+10f;
			appObjectElement minObj = null;
			foreach (appObjectElement e in trgElements) {
				if (minObj == null) {
					minDistance = Vector3.Distance (m_PosStart, GetElementTruePos (e));
					minObj = e;
				} else {
					float distance = Vector3.Distance (m_PosStart, GetElementTruePos (e));
					if (distance < minDistance) {
						minDistance = distance;
						minObj = e;
					}
				}
			}

			// Null when no element passes the filter, and callers fall back to a default point.
			return minObj;
		}

		/// <summary>
		/// ステートの切り替え.
		/// </summary>
		/// <param name="state"></param>
		private void SetState(STATE state)
		{
			//ステートの初期化.
			m_State = state;
			// Every state timer restarts here, so FIRE's 0.2 s hold is counted from entry into
			// FIRE.
			m_StateCount = 0;

			switch (state)
			{
				case STATE.SEARCH:
				{
					break;
				}
				case STATE.MOVE:
				{
					//開始座標を決定.
					m_PosStart = m_Pos;

					//音再生.
					if((m_LastPlayTime + 0.5f) <= sysTimerManager.SinceTime){
						// The move sound is throttled to once per 0.5 s: with the last play at 3.2
						// s, a call at 3.6 s stays silent and one at 3.7 s plays.
						appSoundManager.instance.PlaySE ("cFunnelMove", 1.0f * appProjectileManager.volumeRate, false);
						m_LastPlayTime	= sysTimerManager.SinceTime;
					}
					break;
				}
				case STATE.FIRE:
				{
					m_OnFire = true;
					break;
				}
				case STATE.ALL_GREEN:
				{
					// At speed 1.2, TraceTime reaches 1 after about 0.83 s, and State_AllGreen
					// then starts its slower loop. The random offset keeps the projectile within 1
					// unit sideways and 1 to 2 units above the owner.
					TraceSpeed = 1.2f;
					TraceTime = 0;
					m_PosStart = m_Pos;
					SetHermite (8f);
					OwnerOffset = new Vector3 (Random.Range (-1f, 1f), Random.Range (1f, 2f), 0);
					break;
				}
				case STATE.ESCAPE:
				{
					m_PosStart = m_Pos;
					// The escape point lies between 30 units behind and 5 ahead in x and between
					// 10 and HermiteScale in y. The two-argument Vector3 sets z to 0.
					m_PosTarget = new Vector3(Random.Range(m_Pos.x - 30f, m_Pos.x + 5f), Random.Range(10f, HermiteScale));

					//音再生.
					if((m_LastPlayTime + 0.5f) <= sysTimerManager.SinceTime){
						appSoundManager.instance.PlaySE ("cFunnelMove", 1.0f * appProjectileManager.volumeRate, false);
						m_LastPlayTime	= sysTimerManager.SinceTime;
					}

					// The default tangent length is 15, wider than the 8 used while idling around
					// the owner.
					SetHermite();
					break;
				}
			}
		}

		//--------------------------------------------------------------

		/// <summary>
		/// ベジェ曲線の法線設定.
		/// </summary>
		private void SetHermite(float scale = 15f)
		{
			// Restarts curve progress. m_PosStart and m_PosTarget must already be set, because the
			// duration below is derived from them.
			m_Learp = 0;

			//移動方向のランダム生成.
			m_NormalS = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
			// Each end tangent has a random direction and the length given by scale, so repeated
			// flights between the same points take different arcs.
			m_NormalS.Normalize();
			m_NormalS *= scale;
			m_NormalE = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
			m_NormalE.Normalize();
			m_NormalE *= scale;

			//補間時間を決定.
			m_LearpTime = Vector3.Distance(m_PosStart, m_PosTarget) / m_Speed;
			// Duration is distance over speed, with a floor of one second: 12 units at speed 20
			// gives 0.6 s, which is raised to 1.0 s.
			if(m_LearpTime < 1.0f){
				m_LearpTime = 1.0f;
			}
		}

		//---------------------------------------

		/// <summary>
		/// ターゲットの座標を実際の値に補正する
		/// </summary>
		/// <param name="elm">Elm.</param>
		private Vector3 GetElementTruePos(appObjectElement elm)
		{
			//敵キャラだったら「弱点」を参照する。
			appObject elmOwner = elm.GetOwner();
			// For a boss, a weak-point hit volume is the aim point. Otherwise one of its hit
			// volumes is chosen at random, and for anything else the element's own position is
			// used.
			if(elmOwner){
				appCharaBoss bossElmOwner = elmOwner as appCharaBoss;
				if(bossElmOwner){
					appDamageHit damageHit = bossElmOwner.damageHit;
					if (damageHit != null)
					{
						//弱点座標を返す
						sysHitObject[] hits = damageHit.hits;
						foreach (sysHitObject hit in hits)
						{
							if (bossElmOwner.IsWeak(hit))
							{
								return hit.GetPos();
							}
						}

						if(hits.Length > 0){
							// Reached only when the boss has hit volumes but none is currently
							// weak.
							return hits[Random.Range(0, (hits.Length - 1))].GetPos();
						}
					}
				}
			}

			return elm.GetPos();
		}

		//----------------------------

		private void State_Search2(float dt) {
			// Targets are re-read on each call, so the arc is centered on whichever valid element
			// is nearest at that moment.
			appObjectElement element = SearchElement_Nearest ();
			Vector3 centerPos;
			if (element == null) {
				// With no valid element, the arc is centered 8 units to the right of the start
				// point.
				centerPos = m_PosStart + new Vector3 (8, 0, 0);
			} else {
				centerPos = GetElementTruePos(element);
			}

			//角度を求める.
			if (m_Value04 <= 0f) {
				m_Value04 = 1f;
			}
			// The arc starts at m_Value03·π and spreads m_Value04·π across the m_SearchCount
			// slots. For example, 0.5 and 1 with 5 slots put index 2 at 0.5π + (π/4)·2 = π,
			// directly left of the center.
			float theta = Mathf.PI * m_Value03 + Mathf.PI * m_Value04 / (m_SearchCount-1) * m_Index;
			// Even indices sit at radius 5 and odd indices at 5 + m_Value02, which staggers
			// neighbouring projectiles.
			m_PosTarget = new Vector3 (centerPos.x + Mathf.Cos (theta) * (5 + (m_Index&1) * m_Value02), centerPos.y + Mathf.Sin (theta) * (5 + (m_Index&1) * m_Value02), centerPos.z);
			m_PosTarget.z = m_PosStart.z;
			m_Target = centerPos;
			// Clearing the element stops MOVE and FIRE from re-aiming at a live position, so
			// m_Target stays the arc center.
			m_TargetElement = null;
			SetHermite (15);
			// SetHermite runs before SetState(MOVE), so the duration is computed from the previous
			// m_PosStart before MOVE replaces it with m_Pos.
			SetState (STATE.MOVE);
			// Zero remaining searches means the FIRE state that follows sets m_End instead of
			// searching again.
			m_SearchCount = 0;
			LookTarget = true;
		}

		/// <summary>
		/// Candidates are the element bases of objects recorded in the attack-hit results of
		/// m_Owner's owner. Without an owner the list is empty.
		/// </summary>
		private List<appObjectElement> GetElements()
		{
			List<appObjectElement> ret = new List<appObjectElement> ();
			if (m_Owner != null) {
				appObject owner = m_Owner.GetOwner ();
				if (owner) {
					appAttackHit attackHit = owner.attackHit;
					int num = attackHit.GetResultNum();
					for(int ii = 0 ; ii < num ; ++ii) {
						sysHitController.Result result = attackHit.GetResult(ii);
						appObject resultObj = appObjectUtil.GetObject(result);
						if (resultObj) {
							ret.Add (resultObj.elementBase);
						}
					}
				}
			}
			return ret;
		}

		//----------------------------

		/// <summary>
		/// エレメント探索状態.
		/// </summary>
		/// <param name="dt">経過時刻.</param>
		private void State_Search(float dt)
		{
			LookTarget = true;

			//ターゲット候補を作る.
			List<appObjectElement> elementList = GetElements ();

			// With no candidates the projectile switches to idling around its owner. The state
			// check matters because State_AllGreen itself calls this method every frame.
			if (elementList.Count <= 0) {
				//ターゲットがいなくなったので　突撃開始
				if (m_State != STATE.ALL_GREEN) {
					SetState (STATE.ALL_GREEN);
				}
				return;
			}

			//ターゲットの選択確率の選択器を作る.
			sysProbSelector<int> targetSelector = new sysProbSelector<int>((int p1, int p2) =>
				{
					// Selection keys are compared by plain integer equality.
					return (p1 == p2) ? true : false;
				});

			targetSelector.Initialize ();

			//ターゲットの数に応じて確率を設定.
			if (elementList.Count > 1) {
				// The two-point approach is offered only when at least two candidates exist. It is
				// weighted by HermiteScale against fixed weights of 50 and 35 for the two
				// single-target modes.
				targetSelector.Add (0, HermiteScale);
			}
			targetSelector.Add (1, 50);
			targetSelector.Add (2, 35);

			//誘導方式を決める.2点誘導、1点誘導、反射跳弾誘導のいずれか.
			int targetType = targetSelector.Select ();

			switch (targetType) {
				case 0:
				{
					//2点誘導.
					//ターゲットを選定.
					if (elementList.Count >= 2) {
						//エレメントが複数いる.
						appObjectElement elm1 = elementList [Random.Range (0, elementList.Count - 1)];
						// Removing the first pick keeps the second pick from being the same
						// element.
						elementList.Remove(elm1);
						appObjectElement elm2 = elementList [Random.Range (0, elementList.Count - 1)];
						elementList.Remove(elm2);

						//エレメントの座標を実際の座標の値に補正する
						var pos1 = GetElementTruePos(elm1);
						var pos2 = GetElementTruePos(elm2);
						
						//右側に誘導する.
						if (pos1.x < pos2.x) {
							// The target is the element with the smaller x. The goal point is
							// pushed 3 units beyond it, away from the other element, then jittered
							// by up to 1 unit left and 2 units up.
							Vector3 normal = new Vector3(pos1.x - pos2.x, pos1.y - pos2.y);
							normal.Normalize();
							
							m_PosTarget = pos1 + normal * 3 + new Vector3(Random.Range(-1f, 0f), Random.Range(0f, 2f));
							m_Target = pos1;
							m_TargetElement = elm1;
						} else {
							//左側に誘導する.
							Vector3 normal = new Vector3(pos2.x - pos1.x, pos2.y - pos1.y);
							normal.Normalize();
							
							m_PosTarget = pos2 + normal * 3 + new Vector3(Random.Range(-1f, 0f), Random.Range(0f, 2f));
							m_Target = pos2;
							m_TargetElement = elm2;
						}

					} else {
						//エレメントが単数しかいない.
						appObjectElement elm = elementList[Random.Range(0, (elementList.Count - 1))];
						elementList.Remove(elm);

						var pos = GetElementTruePos(elm);
						
							// With a single target, the goal point lands up to 4 units to its left
							// and 1 to 4 units above it.
							m_PosTarget = pos + new Vector3(Random.Range(-4f, 0), Random.Range(1f, 4f));
						m_Target = pos;
						m_TargetElement = elm;
					}
					break;
				} 
				case 1:
				{
					//1点誘導（ズレあり）.
					appObjectElement elm = elementList[Random.Range(0, (elementList.Count - 1))];
					elementList.Remove(elm);
					
					var pos = GetElementTruePos(elm);

					m_PosTarget = pos + new Vector3(Random.Range(-4f, 0), Random.Range(1f, 4f));
					m_Target = pos;
					m_TargetElement = elm;
					break;
				}
				case 2:
				{
					//1点誘導(派生).
					appObjectElement elm = elementList[Random.Range(0, (elementList.Count - 1))];
					elementList.Remove(elm);

					var pos = GetElementTruePos(elm);

					// Same as mode 1, but the vertical spread is 0 to 6, so the goal can sit level
					// with the target.
					m_PosTarget = pos + new Vector3(Random.Range(-4f, 0), Random.Range(0f, 6f));
					m_Target = pos;
					m_TargetElement = elm;
					break;
				}
			}

			// Flights stay in the start depth plane, since the target positions can carry another
			// z.
			m_PosTarget.z = m_PosStart.z;
			SetHermite(HermiteScale);
			// Up to half a second of extra duration desynchronises projectiles that launch
			// together.
			m_LearpTime += Random.Range (0f, 0.5f);

			//ステートを進行に設定.
			SetState(STATE.MOVE);
			// The count is set to 999 and then decremented, leaving 998 more FIRE-to-SEARCH
			// rounds, so in practice the loop ends through ESCAPE or running out of candidates.
			m_SearchCount = 999;

			//他にターゲットがいないか検索するのために、残り回数を減らす.
			m_SearchCount --;
		}

		/// <summary>
		/// 移動状態.
		/// </summary>
		/// <param name="dt"></param>
		private void State_Move(float dt)
		{
			//補間カーブの上を専攻.
			m_Learp += dt;

			//座標を移動座標に設定する.
			if (m_Learp >= m_LearpTime)
			{
				//ターゲットに座標を合わせて固定する.
				m_Learp = m_LearpTime;
				// On arrival the aim point is refreshed from the live element, because the target
				// may have moved during the flight.
				if(m_TargetElement != null){
					//エレメントの座標を実際の座標の値に補正する
					m_Target = GetElementTruePos(m_TargetElement);
				}

				//ファイア状態に突入.
				SetState(STATE.FIRE);
			}

			// Progress is m_Learp / m_LearpTime, clamped above to exactly 1 on the arrival frame.
			// m_Move records the per-frame displacement.
			Vector3 newPos = calcHermite(m_PosStart, m_NormalS, m_PosTarget, m_NormalE, m_Learp / m_LearpTime);
			m_Move = newPos - m_Pos;
			m_Pos = newPos;
		}

		/// <summary>
		/// エスケープ時.
		/// </summary>
		/// <param name="dt"></param>
		private void State_Escape(float dt)
		{
			//補間カーブの上を専攻.
			m_Learp += dt;

			//エスケープ終了.
			if (m_Learp >= m_LearpTime)
			{
				// m_End is raised, but this frame still evaluates the curve and moves.
				m_End = true;
			}
			
			Vector3 newPos = calcHermite(m_PosStart, m_NormalS, m_PosTarget, m_NormalE, m_Learp / m_LearpTime);
			m_Move = newPos - m_Pos;
			m_Pos = newPos;
		}

		/// <summary>
		/// ターゲットの上を走行するステート.
		/// </summary>
		/// <param name="dt"></param>
		private void State_Fire(float dt)
		{
			// The projectile holds its position during FIRE, with zero displacement reported.
			m_Move = Vector3.zero;

			if(m_TargetElement != null){
				//エレメントの座標を実際の座標の値に補正する
				m_Target = GetElementTruePos(m_TargetElement);
			}


			//規定時間停止したら、次のターゲットを探しに行く.
			if (m_StateCount > 0.2f)
			{
				if(m_SearchCount > 0)
				{
					SetState(STATE.SEARCH);
					// The new flight starts from where the projectile stopped, because
					// SetState(SEARCH) leaves m_PosStart untouched.
					m_PosStart = m_Pos;
				} else {
					m_End = true;
				}
			}
		}

		//------------------------------------------------------------

		public Vector3 OwnerPos { get; set; }
		public Vector3 OwnerOffset { get; set; }
		public Vector3 OwnerOffset2 { get; set; }
		public float TraceSpeed { get; set; }
		public float TraceTime { get; set; }
		public float SinTime { get; set; }
		private void State_AllGreen(float dt) {

			// TraceTime is the curve parameter in this state, not m_Learp.
			TraceTime += dt * TraceSpeed;
			if (TraceTime > 1) {
				//ひとまず戻るために状態更新して１を超えたら０持ってくる
				m_PosStart = m_Pos;
				TraceTime = 0;

				//1秒もらって、更新したのを戻す
				SetHermite(8f);

				//補間時間を決定.
				m_LearpTime += Random.Range (0f, 0.5f);

				// Later loops run at 0.4, which is 2.5 s per curve, slower than the first 0.83 s
				// approach.
				TraceSpeed = 0.4f;
			}

			SinTime += Mathf.PI * dt * 0.3f;
			// This adds a 0.5-unit circular wobble turning at 0.3π rad/s, one full turn about
			// every 6.7 s.
			OwnerOffset2 = new Vector3 (Mathf.Cos(SinTime) * 0.5f, Mathf.Sin(SinTime)*0.5f, 0);

			m_Target = OwnerPos + new Vector3 (8f, 0);

			//補間カーブの上を専攻.
			var offset = OwnerOffset + OwnerOffset2;
			// The curve ends at the owner's position plus both offsets, so it follows the owner as
			// the owner moves.
			Vector3 newPos = calcHermite(m_PosStart, m_NormalS, (OwnerPos + offset), m_NormalE, TraceTime);
			m_Move = newPos - m_Pos;
			m_Pos = newPos;
			
			//さがす
			State_Search (dt);
		}

		//------------------------------------------------------------

		/// <summary>
		/// ステート.
		/// </summary>
		private enum STATE
		{
			/// <summary>
			/// ターゲット検索中.
			/// </summary>
			SEARCH,

			/// <summary>
			/// ターゲットの方向へ移動する.
			/// </summary>
			MOVE,

			/// <summary>
			/// 攻撃中.
			/// </summary>
			FIRE,

			/// <summary>
			/// 一定時間ターゲットが見つからなかったら、ランダムな方向へ移動開始する.
			/// </summary>
			ALL_GREEN,

			/// <summary>
			/// 帰還する.
			/// </summary>
			ESCAPE
		}
	}

	#endregion

	//-----------------------------------------------------------------

	private class TouchData {
		/// <summary>
		/// -1 marks an unbound touch, and IsInitialize checks against it.
		/// </summary>
		private int m_TouchId = -1;
		private Vector3 m_ProjectilePos;
		private Vector3 m_Pos;
		private Vector3 m_Move;
		public Vector3 Pos {get{return m_Pos;}}
		public Vector3 Move {get{return m_Move;}}
		public TouchData(){
		}
		public bool IsInitialize() {
			return (m_TouchId != -1);
		}
		/// <summary>
		/// Binds to the first active touch whose screen position is within distance of the
		/// projectile's screen position. It returns false when there is no camera or no touch is
		/// close enough.
		/// </summary>
		public bool Initialize( Vector3 pos, float distance ) {
			m_ProjectilePos = pos;
			sysCameraBase plCamera = appCameraOperator.instance.GetCamera();
			if( plCamera == null ) {
				return false;
			}
			Vector3 screenPos = plCamera.WorldPointToScreenPoint( pos );
			sysInputManager.TouchInfo[] touchInfo = sysInputManager.touchInfo;
			for( int ii = 0 ; ii < sysInputManager.touchCount ; ++ii ) {
				if( Vector2.Distance(touchInfo[ii].pos, screenPos) < distance ) {
					m_TouchId = touchInfo[ii].uniqid;
					return true;
				}
			}
			return false;
		}
		public bool Update() {
			// Returns false once the bound touch is no longer reported.
			sysInputManager.TouchInfo touchInfo = sysInputManager.GetTouchInfoFromUniqid(m_TouchId);
			if( touchInfo == null ) {
				return false;
			}
			sysCameraBase plCamera = appCameraOperator.instance.GetCamera();
			if( plCamera == null ) {
				return false;
			}
			// The touch is projected back into the world at the camera's distance, using -z of the
			// camera position.
			m_Pos = plCamera.ScreenToWorldPoint( touchInfo.pos.x, touchInfo.pos.y, -plCamera.GetPos().z );
			// Move is measured from the projectile position stored by Initialize, not from the
			// current position.
			m_Move = m_Pos - m_ProjectilePos;
			return true;
		}
	}

	//-----------------------------------------------------------------

	//スプライン計算クラス
	public class SplineCalculator {
		/// <summary>
		/// Records which Add call was used last. The velocity pass is chosen by calling the
		/// matching CalcVelocity* method.
		/// </summary>
		public enum CalcType {
			RNS,
			SNS,
			TNS,
		};

		//補間用クラス
		public class SplineNode {
			public Vector3 m_pos = Vector3.zero;
			public Vector3 m_vel = Vector3.zero;
			/// <summary>
			/// Length of the segment ending at this node, or its duration for TNS nodes. It is 0
			/// for the first node.
			/// </summary>
			public float m_dist;
		}

		protected List<SplineNode> m_nodeRoot = new List<SplineNode>();
		/// <summary>
		/// Sum of the segment values. CalcPositionSpline scales normalized time by it when
		/// m_time2dist is set.
		/// </summary>
		protected float m_maxDist;
		protected bool m_time2dist;
		protected CalcType m_calcType;

		//------------------

		void OnRNS() {
			m_calcType = CalcType.RNS;
		}
		void OnSNS() {
			m_calcType = CalcType.SNS;
		}
		void OnTNS() {
			m_calcType = CalcType.TNS;
		}

		public void Update() {
			switch(m_calcType) {
			case CalcType.RNS:{break;}
			case CalcType.SNS:{break;}
			case CalcType.TNS:{break;}
			}
		}


		//RNS　SNS　計算用（速度(途中)）.
		protected void CalcVelocityStart(out Vector3 result, int index) {
			SplineNode nodeCenter = m_nodeRoot[index];
			SplineNode nodeOut = m_nodeRoot[index+1];
			// The start tangent is half of (3 × chord / segment length − next node's tangent).
			// Both this and the next node are required, with a non-zero segment length.
			Vector3 vel = (nodeOut.m_pos-nodeCenter.m_pos) * 3 * (1/nodeOut.m_dist);

			result = (vel - nodeOut.m_vel) * 0.5f;
		}
		//RNS SNS計算用（速度(最後)）
		protected void CalcVelocity(out Vector3 result, int index) {
			SplineNode nodeCenter = m_nodeRoot[index];
			SplineNode nodeIn = m_nodeRoot[index-1];
			Vector3 vel = (nodeCenter.m_pos-nodeIn.m_pos) * 3 * (1/nodeCenter.m_dist);

			result = (vel - nodeIn.m_vel) * 0.5f;
			// The end tangent used is half of 3 × chord / segment length to the previous node.
			result = vel*0.5f;
		}
		//位置計算用.
		protected void CalcPositionBase(out Vector3 pos, Vector3 start_pos, Vector3 start_vel, Vector3 end_pos, Vector3 end_vel, float time) {
			pos = Vector3.zero;
			
			//行列↑
			Matrix4x4 mPxb = new Matrix4x4();
			// The geometry rows are start point, end point, start tangent and end tangent. The
			// constant fourth column is never read back.
			mPxb[0, 0] = start_pos.x; mPxb[0, 1] = start_pos.y; mPxb[0, 2] = start_pos.z; mPxb[0, 3] = 1;
			mPxb[1, 0] = end_pos.x; mPxb[1, 1] = end_pos.y; mPxb[1, 2] = end_pos.z; mPxb[1, 3] = 1;
			mPxb[2, 0] = start_vel.x; mPxb[2, 1] = start_vel.y; mPxb[2, 2] = start_vel.z; mPxb[2, 3] = 1;
			mPxb[3, 0] = end_vel.x; mPxb[3, 1] = end_vel.y; mPxb[3, 2] = end_vel.z; mPxb[3, 3] = 1;

			//エルミットの行列
			Matrix4x4 mH = new Matrix4x4();
			// This is the cubic Hermite basis. Trace: t = 0 selects the last row (1,0,0,0) and
			// yields start_pos, and t = 1 sums the rows to (0,1,0,0) and yields end_pos.
			mH.SetRow(0, new Vector4(2, -2, 1, 1));
			mH.SetRow(1, new Vector4(-3, 3, -2, -1));
			mH.SetRow(2, new Vector4(0, 0, 1, 0));
			mH.SetRow(3, new Vector4(1, 0, 0, 0));

			//行列↑×エルミット
			Matrix4x4 mMxb = new Matrix4x4();
			for(int ii=0; ii<4; ii++) {
				for(int jj=0; jj<4; jj++) {
					mMxb[jj, ii] = mH[jj, 0]*mPxb[0, ii] + mH[jj, 1]*mPxb[1, ii] + mH[jj, 2]*mPxb[2, ii] + mH[jj, 3]*mPxb[3, ii];
				}
			}
			
			//補間ベクトル
			float[] vTime = new float[] {time*time*time, time*time, time, 1};

			//ベクトル抽出
			for(int ii=0; ii<3; ii++) {
				// The result is [t³, t², t, 1] × H × geometry, evaluated per axis for x, y and z.
				pos[ii] = vTime[0]*mMxb[0, ii] + vTime[1]*mMxb[1, ii] + vTime[2]*mMxb[2, ii] + vTime[3]*mMxb[3, ii];
			}
		}




		//-----------外部クラス用-----------------------.
		//ノード数を返す.
		public int GetNodeNum() {
			return m_nodeRoot.Count;
		}
		//RNS ノードを追加.
		public void AddNodeRNS(Vector3 pos) {
			SplineNode node = new SplineNode();
			node.m_pos = pos*1;
			if(m_nodeRoot.Count == 0) {
				node.m_dist = 0;
			}
			else {
				SplineNode node_prev = m_nodeRoot[m_nodeRoot.Count-1];
				// The segment length comes from the previous node. Adding (0,0,0) and then (3,4,0)
				// gives a node distance of 5 and m_maxDist 5.
				node.m_dist = Vector3.Distance(node.m_pos, node_prev.m_pos);
			}
			m_maxDist += node.m_dist;
			m_nodeRoot.Add(node);
			OnRNS();
		}
		//SNS ノードを追加.
		public void AddNodeSNS(Vector3 pos) {
			AddNodeRNS(pos);
			OnSNS();
		}
		//Time Normal Spline 時間スプライン ノードを追加.
		public void AddNodeTNS(Vector3 pos, float time) {
			SplineNode node = new SplineNode();
			node.m_pos = pos*1;
			if(m_nodeRoot.Count == 0) {
				node.m_dist = 0;
			}
			else {
				// For time splines the segment value is the given duration, not a distance.
				node.m_dist = time;
			}
			m_maxDist += time;
			m_nodeRoot.Add(node);
			OnTNS();
		}


		//nodeを変更. RNS.
		public void SetNodeRNS(int no, Vector3 pos) {
			//初期化されていなければ、no数だけノードを追加する.
			Vector3 zero = new Vector3(0, 0, 0);
			// Missing nodes up to index no are created at the origin before the update.
			while(m_nodeRoot.Count <= no) {
				AddNodeRNS(zero);
			}

			SplineNode node = m_nodeRoot[no];
			node.m_pos = pos*1;
			//始端以外は前ノードとの長さを計算する.
			if(no == 0) {
				node.m_dist = 0;
			}
			else {
				SplineNode node_prev = m_nodeRoot[no-1];
				Vector3 work = (node.m_pos-node_prev.m_pos);
				float dist = work.magnitude;
				// The total is adjusted by the change. If an old length of 5 becomes 3, m_maxDist
				// falls by 2.
				m_maxDist -= node.m_dist-dist;
				node.m_dist = dist;
			}
			//終端以外は終端ノードとの長さを計算する.
			if(m_nodeRoot.Count > no+1) {
				SplineNode node_next = m_nodeRoot[no+1];
				Vector3 work = (node_next.m_pos - node.m_pos);
				float dist = work.magnitude;
				m_maxDist -= node_next.m_dist-dist;
				node_next.m_dist = dist;
			}
		}
		//nodeを変更. SNS.
		public void SetNodeSNS(int no, Vector3 pos) {
			SetNodeRNS(no, pos);
		}

		//Nodeを変更.
		public void SetNodeTNS(int no, Vector3 pos, float time) {
			Vector3 zero = new Vector3(0, 0, 0);
			while(m_nodeRoot.Count <= no) {
				AddNodeTNS(zero, 0);
			}

			SplineNode node = m_nodeRoot[no];
			node.m_pos = pos*1;
			//始端以外は前ノードとの長さを計算する.
			if(no == 0) {
				node.m_dist = 0;
			}
			else {
				// Only the incoming duration changes, and the next node's duration is not affected
				// by moving this one.
				m_maxDist -= node.m_dist-time;
				node.m_dist = time;
			}
		}


		//ノードを削除.
		public void DelNode(int index=-1) {
			if(index < 0) {
				// A negative index clears every node and resets the total.
				m_nodeRoot.Clear();
				m_maxDist = 0;
			}
			else {
				m_nodeRoot.RemoveAt(index);
			}
		}



		//Region Normal Spline計算.
		public bool CalcVelocityRNS() {
			// Fewer than three nodes leaves the tangents untouched and reports failure.
			if(m_nodeRoot.Count < 3) {
				return false;
			}

			//全てのノードの前後に絶対前進するベクトルを作る.
			CalcVelocityStart(out( m_nodeRoot[0].m_vel ), 0);
			{
				Vector3 to, from;
				for(int ii=1; ii<m_nodeRoot.Count-1; ii++) {
					SplineNode nodeIn	=m_nodeRoot[ii-1];
					SplineNode nodeCenter	=m_nodeRoot[ii];
					SplineNode nodeOut	=m_nodeRoot[ii+1];

					to = (nodeOut.m_pos-nodeCenter.m_pos); to.Normalize();
					from = (nodeIn.m_pos-nodeCenter.m_pos); from.Normalize();
					// Interior tangents are unit vectors along the difference of the two unit
					// directions. With the previous node at (-1,0), the center at the origin and
					// the next at (0,1), (0,1) − (-1,0) normalizes to (0.707, 0.707).
					nodeCenter.m_vel = (to - from); nodeCenter.m_vel.Normalize();
				}
			}
			CalcVelocity(out( m_nodeRoot[m_nodeRoot.Count-1].m_vel ), m_nodeRoot.Count-1);

			// Region splines are sampled by normalized time mapped onto total length.
			m_time2dist = true;
			return true;
		}

		//Smooth Region Normal Spline計算.
		public bool CalcVelocitySNS(int num=4) {
			if(m_nodeRoot.Count < 3) {
				return false;
			}

			//RNSで速度を初期化.
			if(CalcVelocityRNS() == false) {
				return false;
			}

			//何度も計算する（質が高くなると考えてよい）.
			for(; 0<num; num--) {
				//先頭を算出.
				Vector3 inv;
				CalcVelocityStart(out( inv ), 0);
				for(int ii=1; ii<m_nodeRoot.Count-1; ii++) {
					SplineNode nodeCenter = m_nodeRoot[ii];
					SplineNode nodeIn	= m_nodeRoot[ii-1];

					Vector3 velocity;
					CalcVelocity(out( velocity ), ii);
					velocity *= nodeCenter.m_dist;
					Vector3 invelocity;
					CalcVelocityStart(out( invelocity ), ii);
					velocity *= nodeIn.m_dist;
					Vector3 outvelocity = (velocity + invelocity);
					if(0.0f < nodeIn.m_dist+nodeCenter.m_dist) {
						outvelocity *= (1 / (nodeIn.m_dist+nodeCenter.m_dist));
					}
					nodeIn.m_vel = inv*1;
					inv = outvelocity*1;
				}
				SplineNode n = m_nodeRoot[m_nodeRoot.Count-1];
				SplineNode n2 = m_nodeRoot[m_nodeRoot.Count-2];
				CalcVelocity(out( n.m_vel ), m_nodeRoot.Count-1);
				// The last interior node receives the value still held in inv when the pass ends.
				n2.m_vel = inv*1;
			}

			m_time2dist = true;
			return true;
		}

		//Time Normal Spline計算.
		public bool CalcVelocityTNS() {
			if(m_nodeRoot.Count < 3) {
				return false;
			}

			//0番は終端までの速度ベクトルにする.
			SplineNode n = m_nodeRoot[0];
			CalcVelocityStart(out( n.m_vel ), 0);
			SplineNode node;
			for(int ii=1; ii<m_nodeRoot.Count-1; ii++) {
				node = m_nodeRoot[ii];
				SplineNode nodeIn	=m_nodeRoot[ii-1];
				SplineNode nodeOut	=m_nodeRoot[ii+1];

				//普通の計城法.
				CalcVelocity(out( node.m_vel ), ii);

				//↓Speed計算.
				//入り側のノード.
				Vector3 workV;
				workV = node.m_pos-nodeIn.m_pos;
				float inS = 0;
				if(node.m_dist > 0) {
					inS = workV.magnitude/node.m_dist;
				}
				//出口側のノード.
				workV = nodeOut.m_pos-node.m_pos;
				float outS = 0;
				if(nodeOut.m_dist > 0) {
					outS = workV.magnitude/nodeOut.m_dist;
				}
				//スピードが0ならば0.
				if(inS == 0 && outS == 0) {
					node.m_vel = node.m_vel = new Vector3(0, 0, 0);
				}
				else {
					//スピードが違う.
					node.m_vel *= (4*inS*outS) / ((inS + outS)*(inS + outS));
				}
				//↑1:1:1:4.
			}
			CalcVelocity(out( m_nodeRoot[m_nodeRoot.Count-1].m_vel ), m_nodeRoot.Count-1);

			// Time splines are sampled in the same time units as the node durations, without
			// scaling by total length.
			m_time2dist = false;
			return true;
		}

		//時間位置計算.
		public bool CalcPositionSpline(out Vector3 pos, float time) {
			//3個以上ないとスプラインは使えない.
			if(m_nodeRoot.Count < 3) {
				pos = Vector3.zero;
				return false;
			}
			//距離で時間を補正するかフラグ.
			if(m_time2dist) {
				// A normalized time is turned into distance: 0.5 over a total of 8 becomes 4.
				time *= m_maxDist;
			}

			//セグメント番号.
			int index = 0;
			//開始.
			SplineNode nodeIn = m_nodeRoot[0];
			SplineNode nodeOut = null;
			while(index < m_nodeRoot.Count - 1) {
				index++;
				nodeOut = m_nodeRoot[index];
				// The loop walks segments, subtracting each length, until the remainder fits. With
				// lengths 0, 5 and 3 and time 4, the first real segment matches with rate 0.8.
				if(time <= nodeOut.m_dist) {
					//セグメントの中.
					float rate = 0;
					if(nodeOut.m_dist > 0) {
						rate = time / nodeOut.m_dist;
					}
					// Tangents are scaled by segment length so that rate in [0,1] spans the whole
					// segment.
					Vector3 vel = nodeIn.m_vel * nodeOut.m_dist;
					Vector3 velOut = nodeOut.m_vel * nodeOut.m_dist;
					CalcPositionBase(out( pos ), nodeIn.m_pos, vel, nodeOut.m_pos, velOut, rate);
					return true;
				}
				//セグメント以前.
				time -= nodeOut.m_dist;
				nodeIn = nodeOut;
			}
			//終わり.
			pos = (m_nodeRoot[m_nodeRoot.Count-1].m_pos)*1;
			return true;
		}
	};

	/// <summary>
	/// ダメージを相手に与えるための弾用メッセージ.
	/// </summary>
	public class DamageMessage : appObject.DamageMessage {
		//発動者(appProjectile).
		private appProjectile projSender = null;
		//このダメージを与えるオブジェクト.
		private appObject owner = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DamageMessage(appProjectile self, appObject owner, appObject _sender, appAttackParam.Damage _dmg, Vector3 _pos, Vector3 _vct, appObject.DamageType _damageType)
			: base(owner ,_sender, _dmg, _pos, _vct, _damageType)
		{
			this.owner = owner;
			this.projSender = self;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DamageMessage(appProjectile self, appObject owner, appObject _sender, float _pow, appAttackParam.Damage _dmg, Vector3 _pos, Vector3 _vct, appObject.DamageType _damageType)
			: base(owner, _sender, _pow, _dmg, _pos, _vct, _damageType)
		{
			this.owner = owner;
			this.projSender = self;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DamageMessage(appProjectile self, appObject owner, float _pow, appAttackParam.Damage _dmg, Vector3 _pos, Vector3 _vct, appObject.DamageType _damageType)
			: base(owner, _pow, _dmg, _pos, _vct, _damageType)
		{
			this.owner = owner;
			this.projSender = self;
		}

		/// <summary>
		/// 外部から見えるイベント(ダメージを与えた)
		/// </summary>
		public override void DamageEvent(appObject target)
		{
			base.DamageEvent(target);
			// Each hit delivered through this message is credited to the launching projectile on
			// behalf of owner.
			this.projSender.AddHitCount(this.owner);
		}

		/// <summary>
		/// ダメージを発動した外部から見えるイベント.ダメージを与えた/与えないに関わらず処理が行われる
		/// </summary>
		public override void RemoveEvent()
		{
			base.RemoveEvent();
		}
	}

	/// <summary>
	/// 回復を相手に与えるための弾用メッセージ.
	/// </summary>
	public class RecoverMessage : appObject.RecoverMessage
	{
		//発動者(appProjectile).
		private appProjectile projSender = null;
		//この回復を与えるオブジェクト.
		private appObject owner = null;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RecoverMessage(appProjectile self, appObject.RecoverType _type, appObject owner, appObject _sender, float _rate, float _interval, float _time)
			: base(_type, owner , _sender, _rate, _interval, _time)
		{
			this.owner = owner;
			this.projSender = self;
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RecoverMessage(appProjectile self, appObject.RecoverType _type, appObject owner, appObject _sender, float _rate)
			: base(_type, owner, _sender, _rate)
		{
			this.owner = owner;
			this.projSender = self;
		}
		
		/// <summary>
		/// 外部から見えるイベント(回復を与えた)
		/// </summary>
		public override void RecoverEvent()
		{
			base.RecoverEvent();
			// A delivered recovery is counted toward the projectile's hits, the same way damage
			// hits are counted.
			this.projSender.AddHitCount(this.owner);
		}
		
		/// <summary>
		/// 回復を与えた外部から見えるイベント.回復を与えた/与えないに関わらず処理が行われる
		/// </summary>
		public override void RemoveEvent()
		{
			base.RemoveEvent();
		}
	};

	//---------------------------------------------------------------

	/// <summary>
	/// モデル表示情報.
	/// </summary>
	public partial class ModelInfo
	{
		/// <summary>
		/// 表示用モデルのゲームオブジェクト.
		/// </summary>
		public GameObject m_Gobj;
		
		/// <summary>
		/// 表示用モデルのアニメーション制御クラス.
		/// </summary>
		public sysAnimation m_Anm;
		
		/// <summary>
		/// 表示用モデルのキーID.
		/// </summary>
		public int m_Id = -1;
		
		/// <summary>
		/// キャッシュのキー.
		/// </summary>
		private string m_CacheKey = string.Empty;

		/// <summary>
		/// 回転をかける場合のTransform参照.
		/// </summary>
		public Transform m_RotTarget;
		
		/// <summary>
		/// 回転方向.
		/// </summary>
		public float m_RotSpd;
		
		/// <summary>
		/// 角度(vs 距離).
		/// </summary>
		private float m_NowAngle;
		
		/// <summary>
		/// サイズ.
		/// </summary>
		public Vector3 m_Scale;
		
		/// <summary>
		/// サイズのズームレート.
		/// </summary>
		public Vector3 m_ScaleEnd;
		
		/// <summary>
		/// サイズのズームレート.
		/// </summary>
		public Vector3 m_ScaleRate;

		/// <summary>
		/// 回転する為のスピード(本来時計・反時計の回転).
		/// </summary>
		private float m_BaseSpd;

		/// <summary>
		/// 変形にかかる時間.
		/// </summary>
		public float m_ScaleTime;

		/// <summary>
		/// 現在のタイマー.
		/// </summary>
		public float m_Time;
		/// <summary>
		/// 変形進行用Transform.
		/// </summary>
		private Transform m_Transform;
		
		//---------------------

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ModelInfo(GameObject gobj, Transform parent, bool isSetupAnm, GameObject ownerModel = null)
		{

			// The id is reset before _SetupImpl runs with the given object, parent and animation
			// flag.
			m_Id = -1;

			_SetupImpl(gobj, parent, isSetupAnm);
		}
	};
}

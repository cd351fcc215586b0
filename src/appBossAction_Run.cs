/*
 * Moves a boss horizontally toward a target x position. It stops on a wall hit, on reaching or
 * passing the nearest living hittable opponent in view, on reaching the destination, or when any
 * extra end condition from the work data holds. OnBegin reads the move parameters, sets the
 * direction through the owner's operation type, and builds the extra-condition list, caching the
 * nearest player and the area edges those conditions need. Update reads the operation type every
 * frame to steer, set facing and speed, and spawn foot smoke. OnEnd restores left movement and
 * wall collision.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//--------------------------------------------------------------------------------------------------------------

public class appBossAction_Run : appBossAction
{
	/// <summary>
	/// MORE values hold at a distance of CheckValue or more, WITHIN values at CheckValue or less.
	/// All distances are on x only. NONE and NUM are skipped in Update.
	/// </summary>
	public enum ExCheckMoveEnd
	{
		NONE =  -1,
		DISTANCE_PLAYER_MORE = 0,	// プレイヤーとの距離
		DISTANCE_PLAYER_WITHIN = 1,
		DISTANCE_AREA_LEFT_MORE = 2,			// 左端の相対位置、距離
		DISTANCE_AREA_LEFT_WITHIN = 3,			// 左端の相対位置、距離
		DISTANCE_AREA_RIGHT_MORE = 4,			// 右端から相対位置、距離
		DISTANCE_AREA_RIGHT_WITHIN = 5,			// 右端から相対位置、距離
		TIME = 6,							// timer計測して計測
		NUM,
	}

	/// <summary>
	/// 移動を強制終了する条件
	/// </summary>
	public class ExCheckInfo
	{

		public ExCheckMoveEnd CheckType = ExCheckMoveEnd.NONE;
		public float CheckValue = 0;    // プレイヤーから離れたか、時間

		// 初期化
		public ExCheckInfo()
		{
		}

		/// <summary>
		/// Each entry is copied, so the list does not share objects with the work data.
		/// </summary>
		public ExCheckInfo(ExCheckInfo info)
		{
			CheckType = info.CheckType;
			CheckValue = info.CheckValue;
		}

		// エクスポート
		public sysJson Export()
		{
			var json = new sysJson(sysJson.Type.OBJECT);

			// フラグ郡
			json.AddField("CheckType", (int)CheckType);
			json.AddField("CheckValue", CheckValue);

			return json;
		}

		// インポート
		public bool Import(IDictionary json)
		{
			if (json == null)
			{
				return false;
			}

			// フラグ郡
			CheckType = (ExCheckMoveEnd)MiniJSONUtil.GetSafeInt(json, "CheckType", -1);
			CheckValue = MiniJSONUtil.GetSafeFloat(json, "CheckValue", 0);

			return true;
		}
		public bool Import(sysJson json)
		{
			if (json == null)
			{
				return false;
			}

			// フラグ郡
			CheckType = (ExCheckMoveEnd)json.GetFieldInt("CheckType", -1);
			CheckValue = json.GetFieldFloat("CheckValue", 0.0f);

			return true;
		}

	}

	/// <summary>
	/// アニメーションのID(idle↔run
	/// </summary>
	protected string m_AnimId = appCharaAnim.RUN;
	/// <summary>
	/// Set from the owner's position in OnBegin only when move parameters exist; otherwise it stays
	/// zero.
	/// </summary>
	protected Vector3 m_StartPos = Vector3.zero;  // 移動開始ポジション
	private Vector2 m_MoveDstPos = Vector2.zero;   // 移動終了ポジション
	private float m_MoveSpdRate = 1.0f;     // スピードレート
	protected bool m_Smoke = false;     // 煙発生フラグ
	protected bool m_IsLockDispDirc = false; // 方向固定
	protected bool m_IgnoreWallHit = false;	// 壁を行き来するか

	/// <summary>
	/// Cleared and rebuilt on each OnBegin.
	/// </summary>
	List<ExCheckInfo> m_ExCheckInfoList = new List<ExCheckInfo>();	// チェックリスト

	/// <summary>
	/// プレイヤーとの距離用で取得するキャラ
	/// </summary>
	appObject m_NearPlayerObject = null;

	/// <summary>
	/// エリアの座標情報
	/// </summary>
	Vector3 m_AreaLeftPosition = Vector3.zero;
	/// <summary>
	/// A zero vector means the area edges have not been fetched yet.
	/// </summary>
	Vector3 m_AreaRightPosition = Vector3.zero;

	public appBossAction_Run(appCharaBoss owner)
		: base("run", Type.RUN, owner)
	{
	}

	public appBossAction_Run(string name, Type actType, appCharaBoss owner)
		: base(name, actType, owner)
	{
	}
	public override bool Initialize(sysActionController controller)
	{
		if (!base.Initialize(controller))
		{
			return false;
		}

		return true;
	}

	public override void Release()
	{
		base.Release();
	}

	public override void Update()
	{
		base.Update();

		// オペレーションを見る
		appObject.OperationType nOpeType = m_Owner.element.GetOperationType();


		// 止まるかどうか
		bool bStopFlg = false;

		//ぶつかったかどうか 壁とか
		if(m_Owner.IsWallHitResult())
		{
			// Wall hits end the run before any other check.
			boss.animation.Stop();
			// ストップアクションへ
			boss.RequestActionNeutral();
			return;
		}

		// プレイヤー検知
		appCharaElement   ownerElement = m_Owner.element;
		float dist = float.MaxValue;
		appObject   near = appObjectUtil.GetObjectNear( ownerElement.GetObjectLayer().GetCharaList( ownerElement.GetReverseSide() ), ownerElement.GetPos(), p=>( p.IsAlive() && p.IsDamageHitEnable() ) );
		if ( near != null )
		{
			// Positive when the owner is right of the target. Example: owner x 10, target x 7
			// gives 3. Moving left with a target in view stops at once, because the target has
			// been reached or passed.
			dist = ownerElement.GetPos().x - near.GetPos().x;

			// 追跡中、も追加
			if (Mathf.Abs(dist) <= m_Owner.GetView())	// ビュー内か
			{
				// 移動(左向き)
				if (nOpeType == appObject.OperationType.MOVE_LEFT)
				{
					// ターゲットより右側だったら
					bStopFlg = (dist >= 0);
				}
				// 移動(右向き)
				else if (nOpeType == appObject.OperationType.MOVE_RIGHT)
				{
					// ターゲットより左側だったら
					bStopFlg = (dist <= 0);
				}
			}
		}

		// 到達チェック
		if (!bStopFlg)
		{
			// 移動(左向き)
			if (nOpeType == appObject.OperationType.MOVE_LEFT)
			{
				// 目的地にぶつかったかどうか
				if (m_Owner.GetPos().x <= m_MoveDstPos.x)
				{
					// Moving left stops at x less than or equal to the destination; moving right
					// stops at x greater than or equal to it.
					bStopFlg = true;
				}
			}
			// 移動(右向き)
			else if (nOpeType == appObject.OperationType.MOVE_RIGHT)
			{
				// 目的地にぶつかったかどうか
				if (m_Owner.GetPos().x >= m_MoveDstPos.x)
				{
					bStopFlg = true;
				}
			}

			// 強制終了チェック
			if (!bStopFlg)
			{
				// The first condition that holds stops the run; the rest are not checked.
				for (int i = 0, num = m_ExCheckInfoList.Count; i < num; ++i)
				{
					// なんのチェックなし
					if (m_ExCheckInfoList[i].CheckType == ExCheckMoveEnd.NONE || m_ExCheckInfoList[i].CheckType == ExCheckMoveEnd.NUM)	continue;

					if (ExCheck(m_ExCheckInfoList[i]) == true)
					{
						bStopFlg = true;
						break;
					}
				}
			}
		}

		// 止まる
		if (bStopFlg)
		{
			boss.animation.Stop();

			// ストップアクションへ
			boss.RequestActionNeutral();

			return;
		}
		//スピードを都度更新できるように

		UpdateSpeed(m_MoveSpdRate);


		// 移動方向
		Vector3 move_dirc = new Vector3(-1.0f, 0.0f, 0.0f);

		// 移動(右向き)
		if (nOpeType == appObject.OperationType.MOVE_RIGHT || nOpeType == appObject.OperationType.DASH_RIGHT)
		{
			// The direction defaults to left. Only right movement or right dash flips it.
			move_dirc.x = 1.0f;
			// Facing stays unchanged when locked, but the move direction still changes.
			if (!m_IsLockDispDirc)
			{
				m_Owner.SetDispDircRight();
			}
		}
		// 移動(左向き)
		else if (nOpeType == appObject.OperationType.MOVE_LEFT || nOpeType == appObject.OperationType.DASH_LEFT)
		{
			if (!m_IsLockDispDirc)
			{
				m_Owner.SetDispDircLeft();
			}
		}

		// 移動方向セット
		m_Owner.SetMoveDirc(move_dirc);

		// 走りのアニメーション再生中なら
		if (m_Owner.GetAnim() == m_AnimId)
		{
			// 煙発生
			if (!m_Smoke)
			{
				// Smoke spawns once per animation loop.
				m_Smoke = true;
				m_Owner.CreateEffect_FootSmoke();
			}

			// 1ループ終わるたびに煙を再発生
			if(m_Owner.IsAnimLoopEnd())
			{
				// Clearing the flag at each loop end lets the next frame spawn smoke again.
				m_Smoke = false;
			}

		}

	}

	// 条件チェック
	bool ExCheck(ExCheckInfo info)
	{

		if (info == null) return false;

		switch (info.CheckType)
		{
			// プレイヤーとの距離～以上
			case ExCheckMoveEnd.DISTANCE_PLAYER_MORE :
				{
					// These use the player cached in OnBegin, not the target found in Update.
					// Without one, these checks never hold.
					if (m_NearPlayerObject != null)
					{
						Vector3 my = m_Owner.GetPos();
						Vector3 target = m_NearPlayerObject.GetPos();

						if (Mathf.Abs(target.x - my.x) >= info.CheckValue)
						{
							return true;
						}
					}
				}
				break;

			// プレイヤーとの距離～以下
			case ExCheckMoveEnd.DISTANCE_PLAYER_WITHIN :

				if (m_NearPlayerObject != null)
				{
					Vector3 my = m_Owner.GetPos();
					Vector3 target = m_NearPlayerObject.GetPos();

					if (Mathf.Abs(target.x - my.x) <= info.CheckValue)
					{
						return true;
					}
				}
				break;

			// エリア左端から～以上
			case ExCheckMoveEnd.DISTANCE_AREA_LEFT_MORE:

				// The area edges are read once in OnBegin. If no area was found, they stay at the
				// origin.
				Vector3 my_left = m_Owner.GetPos();
				if (Mathf.Abs(m_AreaLeftPosition.x - my_left.x) >= info.CheckValue)
				{
					return true;
				}
				break;

			// エリア左端から～以下
			case ExCheckMoveEnd.DISTANCE_AREA_LEFT_WITHIN:

				Vector3 my_left_within = m_Owner.GetPos();
				if (Mathf.Abs(m_AreaLeftPosition.x - my_left_within.x) <= info.CheckValue)
				{
					return true;
				}
				break;

			// エリア右端から～以上
			case ExCheckMoveEnd.DISTANCE_AREA_RIGHT_MORE:

				Vector3 my_right = m_Owner.GetPos();
				if (Mathf.Abs(m_AreaRightPosition.x - my_right.x) >= info.CheckValue)
				{
					return true;
				}
				break;

			// エリア右端から～以下
			case ExCheckMoveEnd.DISTANCE_AREA_RIGHT_WITHIN:

				Vector3 my_right_within = m_Owner.GetPos();
				if (Mathf.Abs(m_AreaRightPosition.x - my_right_within.x) <= info.CheckValue)
				{
					return true;
				}
				break;

			// 時間比較
			case ExCheckMoveEnd.TIME:

				// m_Timer comes from the base action.
				if (m_Timer >= info.CheckValue)
				{
					return true;
				}
				break;

		}

		return false;
	}



	/// <summary>
	/// Example: move speed 4 times rate 1.5 sets both forward speed and animation speed from 6.
	/// </summary>
	public virtual void UpdateSpeed(float speed)
	{
		//スピードを都度更新できるように
		var moveSpeed = m_Owner.GetMoveSpeed() * speed;
		// アニメーションをスピードにあわせて変更
		m_Owner.SetAnimSpeedFromMoveSpeed(moveSpeed);

		// 前進
		m_Owner.SetFowardSpeed(moveSpeed);

	}

	// このActionへの変更可否
	public override bool IsActionChangeTo(Type actionType)
	{
		if (!base.IsActionChangeTo(actionType))
		{
			return false;
		}

		return true;
	}

	// このActionからの変更可否
	public override bool IsActionChangeFrom(Type actionType)
	{
		if (!base.IsActionChangeFrom(actionType))
		{
			return false;
		}

		// 地面についていないなら
		if (!m_Owner.IsFloorHitResult())
		{
			// Reports false while the owner is airborne or standing on a STOP_MOVE floor line.
			return false;
		}
		// 移動停止属性の床に乗っているとき
		if (m_Owner.GetFloorHitResult().line.IsAttr(sysHitObject.GeoLine.Attr.STOP_MOVE))
		{
			return false;
		}

		return true;
	}

	public override void OnBegin()
	{
		// 各種初期化
		m_Smoke = false;
		// Speed rate, destination, animation id, facing lock and wall flag are not reset here.
		// Without move parameters they keep their previous values.
		m_StartPos = Vector3.zero;
		m_ExCheckInfoList.Clear();
		m_NearPlayerObject = null;
		m_AreaLeftPosition = Vector3.zero;
		m_AreaRightPosition = Vector3.zero;


		#region extract work param
		// ボスアクションの共通ワークデータ取り出し
		var sdWork = GetWork() as appBossActionWorkInfo;

		if (sdWork != null)
		{
			// 移動のパラメータ部かを調べる用
			var workData = sdWork.actParam as appBossActionWorkInfoParam.MoveParam;
			if (workData != null && workData.moveParam != null)
			{
				m_MoveSpdRate = workData.moveParam.speed;

				// 初期座標
				m_StartPos = m_Owner.GetPos();

				// 移動目標位置
				m_MoveDstPos = workData.GetMoveDstPos(m_StartPos, bossActGrp.appearPos);

				// デフォのオペレーション
				m_Owner.element.SetOperationType(appObject.OperationType.MOVE_LEFT);

				// 右に動く
				if (m_MoveDstPos.x > m_StartPos.x)
				{
					// Right is chosen only when the destination is strictly right of the start. An
					// equal x stays left, and Update stops on the first check (x <= destination).
					m_Owner.element.SetOperationType(appObject.OperationType.MOVE_RIGHT);
				}

				// 方向固定するか
				m_IsLockDispDirc = workData.dispDircLock;

				// 壁を行き来するか
				m_IgnoreWallHit = workData.ignoreWallHit;

				// 壁を行き来するならば
				if (m_IgnoreWallHit == true)
				{
					// 壁と行き来できるように設定
					m_Owner.SetHitCheckWall(false);
				}

				// アニメーションのID
				if (sdWork.anmName.Contains("run"))
				{
					// Names without "run" keep the previous animation id.
					m_AnimId = sdWork.anmName;
				}

				// ラン終了条件リスト
				int num = workData.exCheckInfoList.Count;
				if (num > 0)
				{
					for (int i = 0; i < num; ++i)
					{
						// 条件ごとの初期化
						var info = new ExCheckInfo( workData.exCheckInfoList[i] );
						switch (info.CheckType)
						{
							// プレイヤーとの距離～以上
							case ExCheckMoveEnd.DISTANCE_PLAYER_MORE:
							case ExCheckMoveEnd.DISTANCE_PLAYER_WITHIN:

								// The nearest player is found once, over the local player's
								// members, by 3D distance from the start to their ground-down
								// position.
								if (m_NearPlayerObject == null)
								{
									var myTeam = appTeamManager.localPlayer;
									var memNum = myTeam.GetMemberCount();
									var distMin = float.MaxValue;
									for (int u = 0; u < memNum; ++u)
									{
										var mem = myTeam.GetMember(u);

										if (mem != null)
										{
											var obj = mem.GetObject();

											if (obj != null)
											{
												var pos = obj.GetGroundDownPos();
												var dist = Vector3.Distance(m_StartPos, pos);

												if (dist < distMin)
												{
													distMin = dist;
													m_NearPlayerObject = obj;
												}
											}

										}
									}
								}

								break;

							case ExCheckMoveEnd.DISTANCE_AREA_LEFT_MORE:
							case ExCheckMoveEnd.DISTANCE_AREA_LEFT_WITHIN:
							case ExCheckMoveEnd.DISTANCE_AREA_RIGHT_MORE:
							case ExCheckMoveEnd.DISTANCE_AREA_RIGHT_WITHIN:

								// 更新されたエリアを取ってきて
								if(m_AreaLeftPosition == Vector3.zero || m_AreaRightPosition == Vector3.zero )
								{
									appStageSetting stageSetting = appTeamManager.localTeam.stageSetting;

									if (stageSetting != null)
									{
										appStageSetting.AreaInfo areaInfo = stageSetting.GetCurrentArea();

										if (areaInfo != null)
										{
											m_AreaLeftPosition = areaInfo.offset + areaInfo.start;
											m_AreaRightPosition = areaInfo.offset + areaInfo.end;
										}
									}
								}
							
								break;
						}

						m_ExCheckInfoList.Add(info);
					}
				}

			}
		}
		#endregion

		// The base begins only after the parameters are loaded.
		base.OnBegin();
	}

	public override void OnEnd()
	{
		base.OnEnd();

		// Ending while moving right resets the operation to MOVE_LEFT and faces left.
		if (m_Owner.element.GetOperationType() == appObject.OperationType.MOVE_RIGHT)
		{
			m_Owner.element.SetOperationType(appObject.OperationType.MOVE_LEFT);
			m_Owner.SetDispDircLeft();
		}

		// 壁を行き来するのを復活させる
		if (m_IgnoreWallHit == true)
		{
			// Wall checks are restored only when OnBegin turned them off.
			m_Owner.SetHitCheckWall(true);
		}

	}

}

/*
 * Boss character whose behaviour is driven by a sysActionGroupController rather than by the boss's
 * own action choice. SetupAction fills the action table and creates the controller, and
 * StateSetup_End later adds default classes for any action types the groups use but the table
 * lacks. Each frame, Update runs the base update, the danger-BGM switch, the timed follow-up shots
 * started by AttackProjectile, and a reset of the main group if the local player has died.
 * Animation attack events pick a melee collider or projectile placement. Gambit events and anger,
 * berserk and dizzy AI all feed requests into the controller.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ボスキャラクタ:アクショングループ
/// ※テレス系に対応したアクショングループ呼び出し仕様
/// </summary>
[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaBoss")]
public class appCharaBossActGrp : appCharaBoss
{
	// ================================================================ //

	// メンバ変数.

	// アクショングループ管理.
	private sysActionGroupController		m_ActGrpCtrl	= null;

	// 登場時演出
	Vector3 m_AppearPos = Vector3.zero;

	// アクショングループ管理参照.
	public sysActionGroupController actionGroupControl
	{
		get { return m_ActGrpCtrl; }
	}

	/// <summary>
	/// 死亡アクションが終了済みかどうか
	/// </summary>
	public override bool isDeadEnd
	{
		get
		{
			// True only when the current action is DEAD and is an appBossAction_Dead that reports
			// its sequence finished. Any other class registered under DEAD gives false.
			if (this.action.current.type != (int)appBossAction.Type.DEAD) return false;
			appBossAction_Dead dead = (this.action.current as appBossAction_Dead);

			return (dead != null) ? dead.isProcEnd : false;
		}
	}

	// 登場位置参照.
	public Vector3 appearPos
	{
		get { return m_AppearPos; }
	}

	// BGM
	private AudioClip m_NormalBGMClip;
	// 危険状態のBGM再生中かどうか
	private bool isPlayingInDanger = false;

	// ================================================================ //

	// メソッド.

	// Awake.
	protected override void Awake()
	{
		base.Awake();
	}

	// 解放.
	public override void Release()
	{
		// The controller is released and cleared before the base release, so a repeated Release
		// skips it.
		if( m_ActGrpCtrl != null )
		{
			m_ActGrpCtrl.Release();
			m_ActGrpCtrl = null;
		}
		base.Release();
	}

	// ----------------------------------------------------------------
	// スペシャル攻撃
	// ----------------------------------------------------------------
	private int m_specialAttackMax;
	/// <summary>
	/// State for the timed follow-up shots. AttackProjectile sets all four values, and
	/// UpdateSpecialAttack counts m_currentSpecialAttack up to m_specialAttackMax.
	/// </summary>
	private int m_currentSpecialAttack;
	private float m_specialAttackInterval;
	private float m_specialAttackTimer;
	
	/// <summary>
	/// 毎フレームのスペシャル攻撃更新
	/// </summary>
	private void UpdateSpecialAttack()
	{
		// Fires one shot whenever the timer has reached the interval, then resets the timer to 0,
		// so time past the interval is dropped. Example: genNum 3 and genTime 1.5 give an interval
		// of 0.5 with the counter starting at 1. Shots 1 and 2 follow about 0.5s apart, and the
		// counter stops at 3.
		if( m_currentSpecialAttack < m_specialAttackMax ) {
			if( m_specialAttackTimer < m_specialAttackInterval ) m_specialAttackTimer += sysTimerManager.DeltaTime;
			else {
				appBossActionWorkInfo workinfo = (m_Action.current.GetWork() as appBossActionWorkInfo);
				if( workinfo != null ) {
					appObject.AttackInfo atk_info = this.SetAttackInfo( m_currentSpecialAttack, appObject.DamageType.NORMAL, this.GetAttackParam(workinfo.atkParamName), m_AttackHit );
					this.Attack( atk_info );
				}
				// The counter advances even when there is no work info, so a missing work info
				// ends the series instead of stalling it.
				m_currentSpecialAttack++;
				m_specialAttackTimer = 0f;
			}
		}
	}

	private void CheckActionReset()
	{
		// 主人公が死亡しているのにメインのアクショングループが再生され続けている場合リセットする

		if( (m_ActGrpCtrl != null) && ( m_ActGrpCtrl.MainActGrp != null ) && (m_ActGrpCtrl.MainActGrp.isActive) ) {
			// Resets the main group only while it is active and the local player's life is 0 or
			// less.
			if( appTeamManager.localPlayer.GetLife() <= 0.0f ) {
				m_ActGrpCtrl.MainActGrp.Reset();
			}
		}
	}

	/// <summary>
	/// 更新.
	/// </summary>
	protected override void Update()
	{
		// Nothing runs before initialization or while paused. The BGM switch is skipped for
		// elements marked OPTION_NOT_BOSS.
		if (isInitialized == false || this.isPaused == true)
		{
			return;
		}

		base.Update();

		// 危険状態の場合かどうか
		if (!m_ElementBase.IsOption(appObjectElement.OPTION_NOT_BOSS))
		{
			ChangeBGMInDanger();
		}
		UpdateSpecialAttack();

		CheckActionReset();
	}

	/// <summary>
	/// 引数作成
	/// </summary>
	public override void InitializeParam()
	{
		base.InitializeParam();
	}

	/// <summary>
	/// パラメータ初期化
	/// </summary>
	public override void SetupParam()
	{
		base.SetupParam();
	} // SetupParam().

	/// <summary>
	/// コンポーネント初期化
	/// </summary>
	public override void SetupComponent()
	{
		// Walks the object's setting entries. Entries whose "bhkey" is "Component" create one
		// sysComponent per item in "obj". Each is keyed by the asset's object name (falling back
		// to GetId) plus the boss AI text. All other entries go to sysJsonBehaviour.AddComponent.
		appObjectData dataBase = this.m_ElementBase.dataBase;
		if (dataBase != null)
		{
			string id = this.GetId();
			appObjectData.AssetBase assetbase = this.m_Element.data.GetAsset();
			if (assetbase != null)
			{
				id = assetbase.GetObjectName();
			}

			for (int i = 0, icnt = dataBase.GetSettingNum(); i < icnt; ++i)
			{
				IDictionary dict = (IDictionary)dataBase.GetSettingData(i);
				if (MiniJSONUtil.GetSafeString(dict, "bhkey") == "Component")
				{
					// コンポーネントの登録だったらそちらに渡す
					appBossElement bossElem = this.element as appBossElement;

					string text = string.Empty;
					if (bossElem != null && !string.IsNullOrEmpty(bossElem.bossAiText))
					{
						text = bossElem.bossAiText;
					}

					// Component entries need a load request. Without one, only an error is logged
					// and that entry's components are not created.
					if (this.m_LoadRequest != null)
					{
						IList objList2 = MiniJSONUtil.GetSafeList(dict, "obj");
						if (objList2 != null && objList2.Count > 0)
						{
							for (int j = 0; j < objList2.Count; ++j)
							{
								sysComponent component = new sysComponent();
								component.Import((IDictionary)objList2[j]);
								component.Setup(this.m_Model, this.m_LoadRequest, id + text);
							}
						}
					}
					else
					{
						appDebugMenu.LogError("旧仕様でのコンポーネントロード");
					}
				}
				else
				{
					sysJsonBehaviour.AddComponent(this.m_Model, dict);
				}
			}
		}
	}

	/// <summary>
	/// 登場行動 強制開始要求.
	/// </summary>
	public override void RequestStartActionForce()
	{
		this.RequestActionForce( appBossAction.Type.START );
	}

	/// <summary>
	/// 死亡行動要求.
	/// </summary>
	public override void RequestDeadAction()
	{
		this.RequestAction( appBossAction.Type.DEAD );
	}

	/// <summary>
	/// アクション表作成.
	/// </summary>
	protected override void SetupAction()
	{
		// The first eight actions are added without a key, and the action classes taken from the
		// Gashadokuro set are keyed by their type. The controller is created only after the table
		// is filled, then bound to a child sysActionGroupBehaviour if one exists. m_hasSyncAction
		// is read from it last.
		if( m_Action != null )
		{
			m_Action.Add( new appBossAction_Nut( this ) );				// 何もしない状態.
			m_Action.Add( new appBossAction_Start( this ) );			// 開始行動.
			m_Action.Add( new appBossAction_DamageReaction( this ) );	// ダメージ時リアクション.
			m_Action.Add( new appBossAction_DamageBB( this ) );			// ダメージ時吹っ飛びリアクション.
			m_Action.Add( new appBossAction_ConditionDamage( this ) );	// 状態攻撃ダメージ反応.
			m_Action.Add( new appBossAction_Dead( this ) );				// 死亡モーション.
			m_Action.Add( new appBossAction_SerialNut( this ) );		// コンボ中の攻撃までの何もない時間.
			m_Action.Add( new appBossAction_Motion( this ) );			// 汎用モーション.

			// GashadokuroからClassを引っ張ってきた時
			m_Action.Add((int)appBossAction.Type.BUFF, new appBossAction_Buff(this));
			m_Action.Add((int)appBossAction.Type.BERSERK_START, new appBossAction_BerserkStart(this));
			m_Action.Add((int)appBossAction.Type.SERIAL, new appBossAction_Serial(this));
			m_Action.Add((int)appBossAction.Type.SERIAL_FOR_BERSERK, new appBossAction_SerialForBerserk(this));
			m_Action.Add((int)appBossAction.Type.STATUS, new appBossAction_Status(this));
		}

		// アクション行動コントローラ.
		m_ActGrpCtrl = new sysActionGroupController( this );

		// アクションコントローラを設定する.
		sysActionGroupBehaviour actBehaviour = GetComponentInChildren<sysActionGroupBehaviour>();
		if( actBehaviour != null )
		{
			actBehaviour.Initiailze( m_ActGrpCtrl );
		}

		// 同期攻撃.
		m_hasSyncAction = m_ActGrpCtrl.HaveSyncAction();
	} // SetupAction().

	/// <summary>
	/// アクション表作成後処理（アクショングループで判明したアクションを作成する）
	/// </summary>
	protected virtual void SetupActionPostprocess()
	{
		// Runs from StateSetup_End, after the groups are known. Each action type they reference
		// that has no entry gets the default class from GetDefaultActionTable, and a warning is
		// logged. Null entries are skipped.
		if( (m_Action != null) && (m_ActGrpCtrl != null) && (m_ActGrpCtrl.actInfos != null) ) {
			for( int i = 0, max = m_ActGrpCtrl.actInfos.Length ; i < max; i++ ) {
				if( m_ActGrpCtrl.actInfos[i] != null ) {
					int act_type = m_ActGrpCtrl.actInfos[i].actionType;
					if (!m_Action.HasAction(act_type)) {
						appDebugMenu.LogWarning("未対応アクション[" + (appBossAction.Type)act_type + "]が存在するのでデフォルトクラスが自動追加されます。");
						m_Action.Add( act_type, appBossAction.GetDefaultActionTable( m_ActGrpCtrl.actInfos[i].actionType , this ) );
					}
				}
			}
		}
	} // SetupActionPostprocess ().

	/// <summary>
	/// 現在行動を中断.
	/// ※ボス達はアクショングループのアクションを中断出来ないので、空にしておく
	/// </summary>
	protected override void InterruptAction() {}

	/// <summary>
	/// 同期攻撃行動かチェック
	/// </summary>
	public override bool IsSyncAction( object actionType )
	{
		// 固定の同期要求アクションはここで.
		if( (int)actionType == (int)appBossAction.Type.DEAD )
			return true;
		// DEAD, BLACKOUT and BERSERK_START always count as sync actions, whatever the controller
		// says.
		if( (int)actionType == (int)appBossAction.Type.BLACKOUT )
			return true;
		if( (int)actionType == (int)appBossAction.Type.BERSERK_START )
			return true;
		// Any other type is a sync action only if the controller reports it. Without a controller
		// the answer is false.
		if( m_ActGrpCtrl != null )
			return m_ActGrpCtrl.IsSyncAction( (int)actionType );
		return false;
	} // IsSyncAction().

	/// <summary>
	/// アクショングループ強制終了要求.
	/// </summary>
	public virtual void ResetActionGroup()
	{
		// Does nothing when no controller exists yet.
		if( m_ActGrpCtrl != null )
		{
			// アクショングループ強制終了要求.
			m_ActGrpCtrl.ActionForceEnd();
		}
	}

	/// <summary>
	/// 登場位置設定
	/// </summary>
	public virtual void SetRegisterAppearPos()
	{
		// 初期位置記録
		m_AppearPos = GetPos();
	}

	/// <summary>
	/// アニメイベント攻撃
	/// </summary>
	/// <param name="action"> アクション </param>
	public override void OnAnimationEvent_Attack( sysAnimationEvent.Action action )
	{
		// A current action with an attack collider name gets a melee hit on that collider.
		// Otherwise the projectile placement runs. The base handler is called in both cases and
		// also when there is no current boss action.
		appBossAction bossaction = (m_Action.current as appBossAction);
		if( bossaction != null ) {
			if( string.IsNullOrEmpty(bossaction.attackColliderName) == false) {
				AttackNear( action , bossaction.attackColliderName );
			} else {
				AttackProjectile( action );
			}
		}
		base.OnAnimationEvent_Attack( action );
	}

	/// <summary>
	/// 通常攻撃
	/// </summary>
	/// <param name="action"> アクション </param>
	/// <param name="hitName"> コリジョン名称 </param>
	protected void AttackNear( sysAnimationEvent.Action action , string hitName )
	{
		// Does nothing without work info. An empty hitName skips the collider activation and
		// update, but attack info is still set with m_AttackHit.
		appBossActionWorkInfo workinfo = (m_Action.current.GetWork() as appBossActionWorkInfo);
		if( workinfo != null )
		{
			this.ClearAttackInfo();
			if( string.IsNullOrEmpty(hitName) == false )
			{
				this.m_AttackHit.Activate( hitName );
				this.m_AttackHit.Calc( this.GetPosOffset(), this.m_Transform.localScale, this.m_HitUpdateForce );
				this.m_AttackHit.Update();
			}
			this.SetAttackInfo( appObject.DamageType.NORMAL, this.GetAttackParam(workinfo.atkParamName), m_AttackHit );
		}
	}

	/// <summary>
	/// 通常攻撃
	/// </summary>
	/// <param name="action"> アクション </param>
	protected void AttackDefault( sysAnimationEvent.Action action )
	{
		// Passing an empty name means no collider is activated.
		AttackNear( action , String.Empty );
	}

	/// <summary>
	/// 射出攻撃
	/// </summary>
	/// <param name="action"> アクション </param>
	protected void AttackProjectile( sysAnimationEvent.Action action )
	{
		// Clearing m_specialAttackMax first keeps UpdateSpecialAttack idle unless a special attack
		// is found below.
		int attack_num = 1;
		m_specialAttackMax = 0;
		appSpecialParam special_param = this.GetSpecialParam();
		if( special_param != null )
		{
			sysActionGroupController.ActionGroupParam ag_param = appGambitCondition.GetInterruptActGrp( this );
			if( ( ag_param != null ) && ( ag_param.isActive ) )
			{
				sysActionGroup ag = ag_param.currentActGrp;
				if( ( ag != null ) && ( ag.actInfo != null ) )
				{
					// CurrentActIdx-1 is the entry that is now running in the interrupt group. Its
					// actionId indexes actInfos to find the special-attack key.
					sysActionGroup.ActionInfo.ActionIdInfo aii = ag.actInfo.GetActionIdInfo(ag.actInfo.CurrentActIdx-1);
					if( aii != null )
					{
						appSpecialParam.Attack spattack = special_param.GetAttack( m_ActGrpCtrl.actInfos[aii.actionId].actionId );
						if( spattack != null ) {
							// The interval splits genTime evenly over genNum. For example, genNum
							// 4 over 2.0s gives 0.5s between shots.
							this.m_specialAttackMax = attack_num = spattack.genNum;
							this.m_currentSpecialAttack = 1;
							this.m_specialAttackInterval = spattack.genTime / attack_num;
							this.m_specialAttackTimer = 0f;
						}
					}
				}
			}
		}
		appBossActionWorkInfo workinfo = (m_Action.current.GetWork() as appBossActionWorkInfo);
		if( workinfo != null )
		{
			// 向き
			float mul = 1f;
			// mul mirrors the X offsets when the boss faces left.
			if( this.IsDispDircLeft() ) mul = -1f;

			this.ClearAttackInfo();

			appBossActionWorkInfoParam.AttackParam atk_param = (workinfo.actParam as appBossActionWorkInfoParam.AttackParam);
			if( (atk_param != null) && (atk_param.attackPosParam != null) ) {
				atk_param.attackPosParam.Setup();
				// atkNum from the position parameters replaces any count taken from the special
				// attack.
				attack_num = atk_param.attackPosParam.atkNum;

				if( attack_num > 0 ) {
					for( int i = 0 ; i < attack_num ; i++ ) {	// 弾数分
						Vector2 param_pos = Vector2.zero;
						// When GetAttackPos returns true, the shot aims at the nearest living,
						// hittable character on the opposite side, and no shot is set if there is
						// none. Otherwise the offset is applied from the boss's own position. For
						// example, param_pos (2, 1) while facing left aims at x-2, y+1.
						if( atk_param.attackPosParam.GetAttackPos( i , ref param_pos ) ) {
							appObject obj_near = appObjectUtil.GetObjectNear( GetObjectLayer().GetCharaList( GetReverseSide() ), GetPos(), p => (p.IsAlive() && p.IsDamageHitEnable()) );
							if( obj_near != null ) {
								this.SetAttackInfo(
									appObject.DamageType.NORMAL,
									this.GetAttackParam( workinfo.atkParamName ),
									null,
									obj_near.GetPos()
								);
							}
						} else {
							Vector3 pos = this.GetPos();
							pos.x += mul * param_pos.x;
							pos.y += param_pos.y;
							this.SetAttackInfo(
								i,
								appObject.DamageType.NORMAL,
								this.GetAttackParam( workinfo.atkParamName ),
								null,
								pos
							);
						}
					}
				} else {
					// An atkNum of 0 or less falls back to a single default attack.
					AttackDefault( action );
				}
			} else {
				//hitcolの流用
				if (1 < attack_num) {
					// Without position parameters, attack_num can exceed 1 only through a special
					// attack. In that case the hit collider is reused for the attack info.
					this.SetAttackInfo(
						appObject.DamageType.NORMAL,
						this.GetAttackParam( workinfo.atkParamName ),
						this.m_AttackHit
					);
				} else {
					AttackDefault( action );
				}
			}
		}
	}

	/// <summary>
	/// 危機度のBGMに変更（最終エリアかつHIPが一定未満の場合）
	/// </summary>
	private void ChangeBGMInDanger()
	{
		// 死亡後は対象外
 		if (element != null && element.isDead)
		{
			return;
		}

		// 最終エリアのみ対象
		if (appTeamManager.localTeam.stageSetting.isLastArea)
		{
			// Applies only in the last area. Danger is a life ratio strictly between 0 and the
			// BOSS_BGM_CHANGE_RATE constant. For example, with a rate of 0.3, life 250 of 1000
			// gives 0.25 and counts as danger, while life 0 gives ratio 0 and takes the restore
			// branch.
			float justRatio = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, appCommonParam.BOSS_BGM_CHANGE_RATE);
			float currRatio = this.GetLife() / this.GetLifeMax();
			if (0f < currRatio && currRatio < justRatio)
			{
				// 一旦BGM状態を取得
				AudioSource currentBGM = appSoundManager.instance.GetSourceBGM;
				if (currentBGM)
				{
					AudioClip currentClip = currentBGM.clip;
					//BGMを再生中
					if (m_NormalBGMClip == null) {
						// Only the first clip seen is kept, so later danger tracks never overwrite
						// the normal BGM that will be restored.
						m_NormalBGMClip = currentClip;
					}

					if (isPlayingInDanger == false)
					{
						// The flag is set even when the layer check below fails, so the switch is
						// attempted only once per danger period.
						isPlayingInDanger = true;
						// プレイヤー自身がデフォルトの白だったら再生する
						if (this.IsDefaultLayer())
						{
							//音楽データベースからアタック用曲を割り出すぞ
							string danger_bgm_key = "bossLast01";
							// The key defaults to "bossLast01" and is replaced by the quest's
							// boss-last BGM when that is non-empty.
							appStageParam.QuestData quest_data = appCommon.instance.battleInfo.questData;
							if (quest_data != null)
							{
								string lastBgmValue = quest_data.GetBossLastBgm();
								if (!string.IsNullOrEmpty(lastBgmValue))
								{
									danger_bgm_key = lastBgmValue;
								}
							}

							appSoundManager.instance.PlayBGM(danger_bgm_key);
						}
					}
				}
			} else
			{ //BGMが再生中の場合元に戻す
				// Restores the remembered clip only after a danger switch was made, and only for
				// the default layer.
				if (isPlayingInDanger && m_NormalBGMClip != null)
				{
					isPlayingInDanger = false;
					// プレイヤー自身がデフォルトの白だったら再生する
					if (this.IsDefaultLayer())
					{
						appSoundManager.instance.PlayBGM(m_NormalBGMClip, 1.0f);
					}
					
				}
			}
		}

	}

	// カウントダウン用アニメの攻撃イベントまでの時間を算出
	protected override float CalcAttackInterval()
	{
		// One frame lasts 1/frameRate seconds, and GetAttackEventFrame turns the event frame into
		// time. The result is 0 when the countdown animation has no state.
		float interval = 0f;
		string anm_name = this.countdownAnmName;
		AnimationState animState = this.animation.GetStateFromName(anm_name);
		if( animState != null )
		{
			interval += GetAttackEventFrame( 1.0f / animState.clip.frameRate, anm_name );
		}
		return interval;
	}

	// ステート.
	// 準備.
	protected override void StateSetup_Begin( sysStateMachine state )
	{
		// 基底処理.
		base.StateSetup_Begin( state );
	}
	// 終了.
	protected override void StateSetup_End( sysStateMachine state )
	{
		// 基底処理.
		base.StateSetup_End( state );

		// アクション表作成後処理（アクショングループで判明したアクションを作成する）.
		this.SetupActionPostprocess();
	}

	/// <summary>
	/// ゲームイベント通知.
	/// </summary>
	/// <param name="gambitType"> 自分が受け取るギミックの指示種別 </param>
	public override void OnGambitEvent( appGambitCommand.Type gambitType )
	{
		//アンガーしてると死のうとしたり行動しようとしたりはしませんのよ
		if (isAnger)
		{
			// While angry, gambit events have no effect at all, including DEAD.
			return;
		}

		if (!this.m_ElementBase.IsActive())
		{
			this.m_ElementBase.SetActive( true );
		}
		if (gambitType == appGambitCommand.Type.DEAD)
		{
			// DEAD only sets life to 0 and requests no interrupt group, because it maps to index
			// -1 below.
			this.SetLife(0.0f, true);
		}

		// 割り込みさせるグループ番号を算出.
		int iEventIdx = -1;
		// ACTION_n maps to interrupt group n-1, so ACTION_1 gives 0 and ACTION_30 gives 29. Every
		// other type stays at -1 and requests nothing.
		switch( gambitType )
		{
		case appGambitCommand.Type.ACTION_1:  iEventIdx = 0;  break;
		case appGambitCommand.Type.ACTION_2:  iEventIdx = 1;  break;
		case appGambitCommand.Type.ACTION_3:  iEventIdx = 2;  break;
		case appGambitCommand.Type.ACTION_4:  iEventIdx = 3;  break;
		case appGambitCommand.Type.ACTION_5:  iEventIdx = 4;  break;
		case appGambitCommand.Type.ACTION_6:  iEventIdx = 5;  break;
		case appGambitCommand.Type.ACTION_7:  iEventIdx = 6;  break;
		case appGambitCommand.Type.ACTION_8:  iEventIdx = 7;  break;
		case appGambitCommand.Type.ACTION_9:  iEventIdx = 8;  break;
		case appGambitCommand.Type.ACTION_10:  iEventIdx = 9;  break;
		case appGambitCommand.Type.ACTION_11:  iEventIdx = 10;  break;
		case appGambitCommand.Type.ACTION_12:  iEventIdx = 11;  break;
		case appGambitCommand.Type.ACTION_13:  iEventIdx = 12;  break;
		case appGambitCommand.Type.ACTION_14:  iEventIdx = 13;  break;
		case appGambitCommand.Type.ACTION_15:  iEventIdx = 14;  break;
		case appGambitCommand.Type.ACTION_16:  iEventIdx = 15;  break;
		case appGambitCommand.Type.ACTION_17:  iEventIdx = 16;  break;
		case appGambitCommand.Type.ACTION_18:  iEventIdx = 17;  break;
		case appGambitCommand.Type.ACTION_19:  iEventIdx = 18;  break;
		case appGambitCommand.Type.ACTION_20:  iEventIdx = 19;  break;
		case appGambitCommand.Type.ACTION_21:  iEventIdx = 20;  break;
		case appGambitCommand.Type.ACTION_22:  iEventIdx = 21;  break;
		case appGambitCommand.Type.ACTION_23:  iEventIdx = 22;  break;
		case appGambitCommand.Type.ACTION_24:  iEventIdx = 23;  break;
		case appGambitCommand.Type.ACTION_25:  iEventIdx = 24;  break;
		case appGambitCommand.Type.ACTION_26:  iEventIdx = 25;  break;
		case appGambitCommand.Type.ACTION_27:  iEventIdx = 26;  break;
		case appGambitCommand.Type.ACTION_28:  iEventIdx = 27;  break;
		case appGambitCommand.Type.ACTION_29:  iEventIdx = 28;  break;
		case appGambitCommand.Type.ACTION_30:  iEventIdx = 29;  break;
		}

		// アクション割り込み要求.
		if( ( iEventIdx >= 0 ) && (m_ActGrpCtrl != null) ) {
			m_ActGrpCtrl.RequestInterruptGroup( iEventIdx );
		}
	}

	/// <summary>
	/// AI更新
	/// </summary>
	protected override void UpdateAi()
	{
		// AI機能OFFならスキップ
		if( !m_Element.IsActive() || isAnger) return;

		// Inactive or angry bosses skip the whole base AI update.
		base.UpdateAi();
	}

	/// <summary>
	/// 通常時の更新
	/// </summary>
	protected override void UpdateAiDefault()
	{
		// アクショングループ管理.
		if( m_ActGrpCtrl != null )
		{
			// アクショングループ管理更新.
			m_ActGrpCtrl.Update( sysTimerManager.DeltaTime );
		}
	}
	/// <summary>
	/// アンガー時の更新
	/// </summary>
	protected override void UpdateAiAnger()
	{
		// Two-phase loop. PRE_NUT_WAIT waits until no PUNISHMENT condition is present and the
		// action is NUT. ACT then ends the current group, asks for the forced anger sync, and
		// returns to waiting.
		switch (m_AngAtkPhase)
		{
			case AngerAtkPhase.PRE_NUT_WAIT:
				// 条件が付加されている場合、待機状態に戻す
				if (condition.HasType(appCondition.Type.PUNISHMENT)){
					break;
				}
				if (this.GetActionType() == (int)appBossAction.Type.NUT){
					this.m_AngAtkPhase = AngerAtkPhase.ACT;
				}
				break;

			case AngerAtkPhase.ACT:
				if (m_ActGrpCtrl != null)
				{
					ResetActionGroup();
					m_ActGrpCtrl.RequestForceSyncAnger();
				}
				// 次の攻撃ターンに移行する.
				m_AngAtkPhase = AngerAtkPhase.PRE_NUT_WAIT;
				break;
		}
	}

	/// <summary>
	/// 指定されたアクショングループ名に対して再生要求を送る
	/// </summary>
	public void RequestActionByName(string str)
	{
		// Relies on SetupAction having created the controller beforehand.
		m_ActGrpCtrl.RequestActionByName( str );
	}

	/// <summary>
	/// 気絶状態中の共通処理
	/// </summary>
	protected override void UpdateAiDizzy()
	{
		if (!m_Condition.HasType(appCondition.Type.DIZZY))
		{
			// The HasType guard adds DIZZY and resets the action group only once per dizzy period.
			// The duration scales with dizzyLoopCount; for example, a count of 2 gives about 4.33.
			m_Condition.Add(this.GetIndex(), appCondition.AddMode.ADD, appCondition.Type.DIZZY, 4.0f / 1.846154f * this.bossElem.dizzyLoopCount, 1.0f);
			this.ResetActionGroup();
		}
	}


	/// <summary>
	/// アンガー発生条件
	/// </summary>
	protected override bool IsAngerOn()
	{
		// Anger needs the option enabled, a current action other than ANGER, and a full anger
		// gauge.
		if (!bossElem.isEnableAnger){
			return false;
		}

		// アンガー中以外はOK
		if( this.GetActionType() == (int)appBossAction.Type.ANGER ){
			return false;
		}

		if (bossElem.IsAngerMax()){
			return true;
		}
		return false;
	}


	/// <summary>
	/// 暗黒時の更新
	/// </summary>
	protected override void UpdateAiBerserk()
	{
		// 通常状態で状態攻撃が掛かっていない場合.
		if( (GetActionType() == (int)appBossAction.Type.NUT) && (m_Condition.GetParam( appCondition.Type.PUNISHMENT ) == null) ) {
			// The forced berserk sync is requested only while idle in NUT and not under
			// PUNISHMENT.
			m_ActGrpCtrl.RequestForceSyncBerserk();
		}
	}

	/// <summary>
	/// 暗黒発生条件
	/// </summary>
	protected override bool IsBerserkOn()
	{
		// Also requires the action groups to define a berserk start, besides the enable flag, the
		// anger exclusion and a full berserk gauge.
		if( ! bossElem.isEnableBerserk ){
			return false;
		}

		// アクショングループの実装をしていない場合はスキップ
		if (!m_ActGrpCtrl.HasBerserkStart){
			return false;
		}

		// アンガー中以外はOK
		if (this.GetActionType() == (int)appBossAction.Type.ANGER){
			return false;
		}

		if( bossElem.IsBerserkMax() ){
			return true;
		}
		return false;
	}

}//appCharaBoss.

//End of file.

/*
 * Runs a boss character on top of the enemy base. Each frame, Update first finishes a staged boss
 * setup, then drives the anger timer, the anger, berserk and dizzy gauges held by the boss
 * element, condition effects such as shake and tint, the list of fired projectiles and an optional
 * invisible wall. UpdateAi picks one state per frame in the order dizzy, anger, berserk, default.
 * Sync actions are broadcast as battle events and forwarded to the matching boss object on every
 * other team's object layer. Damage dealt and taken accumulates in running totals that
 * OnActionBegin snapshots, so per-action differences can be read. A battle mode string prefixes
 * animation names, while a display flip and an angle offset adjust the drawn transform.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaBoss")]
//========================================
//! @brief	ボスキャラ.
//========================================
public class appCharaBoss : appCharaEnemy
{
	/// <summary>
	/// Pulse periods in seconds for the anger gauge glow in UpdateAngerBar: 1.0 at the start of the
	/// effect, shrinking linearly toward 0.7 as the gauge fills, and 0.3 once the gauge counts as
	/// full.
	/// </summary>
	protected const float ANGER_GAUGE_EFFECT_TIME_MAX = 1.0f;
	protected const float ANGER_GAUGE_EFFECT_TIME_MIN = 0.7f;
	protected const float ANGER_GAUGE_EFFECT_TIME_ON_ACTION = 0.3f;
	/// <summary>
	/// Gauge fraction (anger / angerMax) at which the glow starts; it also serves as the divisor
	/// that maps the upper half of the gauge onto 0..1.
	/// </summary>
	protected const float ANGER_GAUGE_EFFECT_START_PERCENTAGE = 0.5f;
	/// <summary>
	/// Lowest glow alpha after the remap in UpdateAngerBar, applied once the glow is already
	/// visible.
	/// </summary>
	protected const float ANGER_GAUGE_EFFECT_ALPHA_MIN = 0.25f;

	public const string BATTLE_MODE_DEFAULT = "";

	/// <summary>
	/// Fallback prefab name that StateLoad_Begin loads under "prefabs/boss/" when the element's own
	/// asset file is not found in the downloader.
	/// </summary>
	public override string NODATA_FILE
	{
		get
		{
			return "bos_drg000_01";
		}
	}

	public override string NODATA_OBJECT
	{
		get
		{
			return "bos_drg000_01";
		}
	}

	/// <summary>
	/// Conditions that OnDeadRemoveBuff strips from the boss when it dies, before OnDead decides
	/// whether the rest carry over or are cleared.
	/// </summary>
	protected readonly appCondition.Type[] ON_DEAD_REMOVE_CONDITIONS =
	{
		appCondition.Type.BURN,
		appCondition.Type.FREEZE,
		appCondition.Type.WITHER,
		appCondition.Type.PUNISHMENT,
		appCondition.Type.POISON,
	};

	//! @brief	怒りステップのタイムアウト値(秒).
	public float AngerTimer { get; set; }
	//! @brief	強制的に移動.
	public bool ForceMoveFlag { get; set; }
	//! @brief	強制移動のセットアップ.
	private appBossActionWorkInfoParam.MoveAirSplineParam forceMove;

	/// <summary>
	/// Spline movement settings for forced air movement; SetFly creates them if missing and fills
	/// speed and vertical distance before requesting MOVE_AIR_SPLINE.
	/// </summary>
	public appBossActionWorkInfoParam.MoveAirSplineParam ForceMove
	{
		get
		{
			return this.forceMove;
		}
		set
		{
			this.forceMove = value;
		}
	}

	// 「通常ボスだよ」フラグ
	private bool m_normalBoss;

	/// <summary>
	/// Set once in the FIRST init step from the sixth digit (counting from the right) of the
	/// numeric id.
	/// </summary>
	public bool isNormalBoss { get { return m_normalBoss; } }

	// 雑魚のキャラアトリビュートを継承して攻撃に同期するモードだよフラグ
	protected bool m_hasSyncAction;

	/// <summary>
	/// Filled in the SECOND init step from the action group; InitializeAngerBar shows the anger bar
	/// only when it is true.
	/// </summary>
	public bool hasSyncAction
	{
		get
		{
			return this.m_hasSyncAction;
		}
	}

	//!	怒りステップ.
	public enum ANGER_STEP
	{
		/// <summary>
		/// The anger state counts as active for any step other than START, so setting WAIT, MAIN or
		/// END makes isAnger true.
		/// </summary>
		START = 0,
		WAIT,
		MAIN,
		END,
	}

	/// <summary>
	/// ボスの怒り攻撃順フェーズ
	/// </summary>
	protected enum AngerAtkPhase
	{
		/// <summary>
		/// Cycle used by UpdateAiAnger: wait for the NUT action, request the sync attack, then wait
		/// for NUT again before repeating.
		/// </summary>
		PRE_NUT_WAIT = 0,
		ACT,
		ACT_WAIT,
	}

	//! @brief	登場済みフラグ.
	private bool m_IsAppeared;

	//! @brief	怒りステップ.
	private ANGER_STEP m_AngerStep = ANGER_STEP.START;
	public bool isAnger { get { return m_AngerStep != ANGER_STEP.START; } }

	public ANGER_STEP AngerStep
	{ 
		get
		{
			return this.m_AngerStep;
		}
		set
		{
			this.m_AngerStep = value;
		}
	}

	//! @brief	表示できるかどうかチェック.
	public override bool isEnableDisp
	{
		get
		{
			// Requires the default layer, so copies of this boss that live on other teams' object
			// layers are not drawn.
			return base.isEnableDisp && IsDefaultLayer();//カメラの可視範囲がdefault時にのみ描画
		}
	}

	//! @brief	充電開始の際に再生するアニメーションの名称.
	protected virtual string countdownAnmName
	{
		get
		{
			// Subclasses can override this to name a different charge animation.
			return "attack";
		}
	}

	public override string ToString()
	{
		// Produces "boss_" followed by the element id, e.g. id 42 gives "boss_42".
		return "boss_" + this.GetId();
	}

	//========================================
	//! @brief	ボスの死亡後のイベントシーン完了フラグ.
	//========================================
	public virtual bool isDeadEnd
	{
		get
		{
			// True only while the current action is DEAD and is an appBossAction_Dead that reports
			// its processing as finished.
			if(this.action.current.type != (int)appCharaBossAction.Type.DEAD)
			{
				return false;
			}

			var ba = this.action.current as appBossAction_Dead;
			if(ba != null)
			{
				return ba.isProcEnd;
			}

			return false;
		}
	}
	//========================================
	//! @brief	ボスの死亡逃走のイベントシーン完了フラグ.
	//========================================
	public virtual bool isEscape
	{
		get
		{
			// Same test as isDeadEnd, but it returns false when there is no action controller or
			// no current action, and it reads the escape flag of the dead action instead.
			if(this.action == null || this.action.current == null)
			{
				return false;
			}

			if(this.action.current.type != (int)appCharaBossAction.Type.DEAD)
			{
				return false;
			}

			var ba = this.action.current as appBossAction_Dead;
			if(ba != null)
			{
				return ba.isProcEscape;
			}

			return false;
		}
	}

	//!	死んだか or 逃げたか or 倒されたか.
	public static bool isEscapeOrDead()
	{
		// Looks only at the boss element of the local team's current area, finds its owner and
		// reports true when that boss is in its dead action; false when any link in the chain is
		// missing.
		var area = appTeamManager.localTeam.stageSetting.GetCurrentArea();
		bool rtn = false;
		if(area != null)
		{
			appCharaElement cElm = area.GetBossElement();
			if(cElm != null)
			{
				appCharaBoss boss = cElm.GetOwner() as appCharaBoss;
				if((boss != null) && boss.action != null && boss.action.current != null)
				{
					if(boss.action.current.type == (int)appCharaBossAction.Type.DEAD)
					{
						rtn = true;
					}
					else if(boss.action.current as appBossAction_Dead != null)
					{
						rtn = true;
					}
				}
			}
		}

		return rtn;
	}

	public appBossElement bossElem
	{
		get
		{
			// Null when the element is not an appBossElement; many callers below check for this
			// before using it.
			return this.element as appBossElement;
		}
	}

	/// <summary>
	/// Filled by AttackProjectile, pruned of dead entries in Update, emptied by ProjectileForceDead
	/// and Release, and read by the projectile animation event.
	/// </summary>
	private List<appProjectile> m_ProjectileList = new List<appProjectile>();

	/// <summary>
	/// Current battle mode prefix for animation names; empty means the default mode, and
	/// ChangeBattleMode turns null into empty.
	/// </summary>
	string m_BattleMode = string.Empty;

	/// <summary>
	/// 撃ち落とせないモード
	/// </summary>
	public bool FlagStatic
	{
		get
		{
			return this.m_FlagStatic;
		}
		set
		{
			this.m_FlagStatic = value;
		}
	}

	/// <summary>
	/// ボスの怒り攻撃フェーズ
	/// </summary>
	protected AngerAtkPhase m_AngAtkPhase;

	/// <summary>
	/// 射出中の弾丸のリストを返す
	/// </summary>
	public List<appProjectile> projectileList
	{
		get
		{
			return m_ProjectileList;
		}
	}

	public float SendDamageSum
	{
		get
		{
			return m_SendDamageSum;
		}
	}

	/// <summary>
	/// Damage sent since the last OnActionBegin: with 120 sent at action start and 150 now, it
	/// returns 30. The other "CurrentAction" properties below work the same way.
	/// </summary>
	public float SendDamageSumCurrentAction
	{
		get
		{
			return m_SendDamageSum - m_SendDamageSumOnActionBegin;
		}
	}

	/// <summary>
	/// Running totals only ever grow; the "OnActionBegin" copies are overwritten by OnActionBegin
	/// and are what the per-action properties subtract.
	/// </summary>
	float m_SendDamageSum;
	float m_SendDamageSumOnActionBegin;

	public float SendGuardDamageSum
	{
		get
		{
			return m_SendGuardDamageSum;
		}
	}

	public float SendGuardDamageSumCurrentAction
	{
		get
		{
			return m_SendGuardDamageSum - m_SendGuardDamageSumOnActionBegin;
		}
	}

	float m_SendGuardDamageSum;
	float m_SendGuardDamageSumOnActionBegin;

	public float SendJustGuardDamageSum
	{
		get
		{
			return m_SendJustGuardDamageSum;
		}
	}

	public float SendJustGuardDamageSumCurrentAction
	{
		get
		{
			return m_SendJustGuardDamageSum - m_SendJustGuardDamageSumOnActionBegin;
		}
	}

	float m_SendJustGuardDamageSum;
	float m_SendJustGuardDamageSumOnActionBegin;

	public float ReceiveDamageSum
	{
		get
		{
			return m_ReceiveDamageSum;
		}
	}

	public float ReceiveDamageSumCurrentAction
	{
		get
		{
			return m_ReceiveDamageSum - m_ReceiveDamageSumOnActionBegin;
		}
	}

	float m_ReceiveDamageSum;
	float m_ReceiveDamageSumOnActionBegin;

	/// <summary>
	/// Part of the received damage that hit a weak point; OnDamageLifeDown adds to both this and
	/// the plain total.
	/// </summary>
	float m_ReceiveWeakDamageSum;
	float m_ReceiveWeakDamageSumOnActionBegin;

	public float ReceiveWeakDamageSum
	{
		get
		{
			return m_ReceiveWeakDamageSum;
		}
	}

	public float ReceiveWeakDamageSumCurrentAction
	{
		get
		{
			return m_ReceiveWeakDamageSum - m_ReceiveWeakDamageSumOnActionBegin;
		}
	}

	/// <summary>
	/// Geometry object and its single wall line, built by CreateBossWall and cleared together by
	/// ReleaseBossWall; a null wall turns off the wall work in Update.
	/// </summary>
	sysHitObjectGeoLine m_GeoObject;
	sysHitObject.GeoLine m_BossWall;

	//! @brief	凍結時の色変更フラグ.
	private bool m_ColorChanged;
	//! @brief	被ダメージシェイクの待ち時間.
	private float m_DamageShakeWaitTime;
	//! @brief	怒りゲージエフェクトの経過時間.
	private float m_AngerEffectProcTime;

	private appCameraOperator m_CameraOperator;
	/// <summary>
	/// Looked up lazily from the operator singleton on first access and cached.
	/// </summary>
	private appCameraOperator CameraOperator
	{
		get
		{
			if(m_CameraOperator == null)
			{
				m_CameraOperator = appCameraOperator.instance;
			}
			return m_CameraOperator;
		}
	}

	private appGameMainView m_GameMainView;
	/// <summary>
	/// Looked up by the view name "gameMain" on demand; while the lookup yields null it is retried
	/// on every access.
	/// </summary>
	public appGameMainView GameMainView
	{
		get
		{
			if(m_GameMainView == null)
			{
				m_GameMainView = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMainView;
			}
			return m_GameMainView;
		}
	}

	//========================================
	//! @brief	一時停止時の処理.
	//========================================
	protected override void OnPaused()
	{
		base.OnPaused();
		// Stops the boss idle sound so it does not keep looping while the game is paused.
		appSoundManager.instance.StopSE("bossPiyoPiyo_B");//ボスのアイドルSE停止
	}

	protected override void Awake()
	{
		base.Awake();
	}
	//========================================
	//! @brief	リリース処理.
	//========================================
	public override void Release()
	{
		// Drops the references without killing the projectiles (unlike ProjectileForceDead),
		// clears conditions and removes the wall before the base release runs.
		if(m_ProjectileList.Count > 0)
		{
			m_ProjectileList.Clear();
		}
		m_Condition.Clear();
		ReleaseBossWall();
		base.Release();
	}
	/// <summary>
	/// Steps of the per-frame boss setup that Update keeps calling until END. FIRST handles BGM,
	/// the escape option and the normal-boss flag; SECOND reads the sync flag; THIRD is left only
	/// by InitializeAngerBar.
	/// </summary>
	private enum INIT_STEP
	{
		FIRST,
		SECOND,
		THIRD,
		END,
	}
	private INIT_STEP m_initStep = INIT_STEP.FIRST;
	private void InitializeBoss()
	{
		switch(m_initStep)
		{
		case INIT_STEP.FIRST:
			//ボス用以外のBGMが鳴っている時はフェードアウト
			if(this.IsDefaultLayer())
			{
				// Only the boss on the default layer touches the BGM; a playing clip whose name
				// lacks "boss" fades out over 2.5 seconds.
				AudioSource source = appSoundManager.instance.GetSourceBGM;
				if(source && source.clip && !string.IsNullOrEmpty(source.clip.name))
				{
					if(!source.clip.name.Contains("boss"))
						appSoundManager.instance.FadeoutBGM(2.5f);
				}
			}

			#region battleIntro_view にて await 対応 表示後ボスNUT状態まで移動
			//逃走ボスですよと指定
			if("normal/stage0001/map0001-01-01" == appTeamManager.localTeam.stageSetting.GetMapName())
			{
				// On this one map the boss element gets the escape option, which makes OnDead keep
				// berserk data for the next area instead of clearing conditions.
				this.bossElem.SetOption(appObjectElement.OPTION_ESCAPE);
			}
			#endregion

			// Integer math takes one digit of the numeric id: id 2412345 / 100000 = 24, then 24 %
			// 10 = 4, so this boss is flagged normal. int.Parse throws if the id is not numeric.
			this.m_normalBoss = int.Parse(this.GetId())/100000%10 == 4;// 数値的にボス(キャラ種類IDのひと桁目を参照しているので，リスト追加は数値を直接入れてもだめだよ)(ドラゴン固定のころはボスIDのひと桁目が3であることを条件にしていたけどね)

			this.m_initStep = INIT_STEP.SECOND;
			break;
		case INIT_STEP.SECOND:

			// Only action-group bosses have a sync flag to read; for them the step repeats every
			// frame until the group's control and action infos exist.
			appCharaBossActGrp tmp = this as appCharaBossActGrp;

			if(tmp != null)
			{
				if(tmp.actionGroupControl != null && tmp.actionGroupControl.actInfos != null)
				{
					m_hasSyncAction = tmp.actionGroupControl.HaveSyncAction();

					this.m_initStep = INIT_STEP.THIRD;
				}
			}
			else
			{
				// Other bosses skip THIRD, which also means InitializeAngerBar never builds an
				// anger bar for them.
				this.m_initStep = INIT_STEP.END;
			}
			break;
		case INIT_STEP.THIRD:
			break;
		}
	}

	//========================================
	//! @brief	シーン遷移直前の状態か.
	//========================================
	public static bool isOutOfGame()
	{
		// クラッシュするGOTOがあるので
		// ダメコン対応.
		var view = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMainView;
		// True when the game is over with no revives left, when the stage is cleared, or when the
		// continue prompt is up with no revives left; false when the main view cannot be found.
		if ( view != null ) {
			if (appGameMainView.IsGameOver() && appTeamManager.instance.GetReviveNum() <= 0) {
				return true;
			}
			//成功、失敗判定の前にこちらは見るように
			if (view.IsGameClear()) {
				return true;
			}
			if (view.IsGameContinue() && appTeamManager.instance.GetReviveNum() <= 0) {
				return true;
			}					
		}
		return false ;
	}

	//========================================
	//! @brief	更新.
	//========================================
	protected override void Update()
	{
		// Nothing, not even the staged setup, runs before initialization or while paused.
		if(this.isInitialized == false ||
		   this.isPaused == true)
		{
			return;
		}

		if(m_initStep != INIT_STEP.END)
			this.InitializeBoss();


		// Position before base.Update moves the boss; compared afterward to decide whether players
		// must re-check collision against the moved wall.
		Vector3 befpos = GetPos();

		base.Update();

		if(this.IsAppeared())
		{
			// Counts the anger timeout down each frame; when it reaches zero the anger flag is
			// reset once, and since the timer then stays at or below zero the reset is not
			// repeated.
			if(0.0f < this.AngerTimer)
			{
				this.AngerTimer -= sysTimerManager.DeltaTime;
				if(this.AngerTimer <= 0.0f)
				{
					this.bossElem.ResetAngerFlagOnly();
				}
			}

			if(bossElem != null)//NEW ELEMENT
			{
				// Bosses with the not-boss option skip all gauge work and the anger bar.
				if(m_ElementBase.IsOption(appObjectElement.OPTION_NOT_BOSS) == false)
				{
					// Once the game has ended, the anger value is zeroed and, unless the stage was
					// cleared, berserk is removed so it does not stay active.
					if(isOutOfGame() == true)
					{//ゲームはもうおしまい
						bossElem.ResetAngerValueOnly();
						//多分リザルト画面にいきつつ
						if (GameMainView != null)
						{
							if(GameMainView.IsGameClear()==false)
							{
								//ゲームオーバーです、暴走が状態が残ってしまうので
								BerserkReset();
							}
						}
					}
					else
					{
						{
							// Gauge values advance only while the game is still running.
							bossElem.UpdateAngerValue();
							bossElem.UpdateBerserkValue();
							bossElem.UpdateDizzyValue();
						}
					}
					// Both sprites exist only after InitializeAngerBar found them in the gauge UI.
					if(this.m_AngerBarSprite != null && this.m_AngerBarEffectSprite != null)
						this.UpdateAngerBar();//きおくひょーじ
				}
			}

			// While shocked the boss gets hit stop every frame; the shaker lock makes the random X
			// shake start once instead of restarting each frame, and the shaker is reset as soon
			// as shock ends.
			if(this.condition.HasType(appCondition.Type.SHOCK) == true)
			{
				this.SetHitStop(2);
				if(!this.m_Shaker.IsLock())
				{
					this.m_Shaker.Reset() ;
					this.m_Shaker.SetLock( true ) ;
					this.m_Shaker.ShakeX( sysShaker.Type.RANDOM, Random.Range( -65535, 65535 ), 0.0f, new Vector3( 0.1f, 0.0f, 0.0f ), 1.0f ) ;					
				}
			}
			else if( this.m_Shaker.IsLock() )
			{ 
				this.m_Shaker.Reset();
			}
             
			// While frozen the shader tint is set every frame; m_ColorChanged makes the neutral
			// colour come back exactly once after the freeze ends.
			if(this.condition.HasType(appCondition.Type.FREEZE) == true)
			{
				this.SetHitStop(2);
				this.SetShaderColor("_condition_color", sysHelper.Color(54, 205, 255));
				m_ColorChanged = true;
			}
			else if(m_ColorChanged)
			{
				m_ColorChanged = false;
				this.SetShaderColor("_condition_color", sysHelper.Color(128, 128, 128));
			}
		}
		if(m_IsDispCountdown)
		{
			UpdateAttackCount();
		}

		// Cooldown for OnDamageShake, clamped so it never goes below zero.
		m_DamageShakeWaitTime -= sysTimerManager.DeltaTime;
		if( m_DamageShakeWaitTime < 0f )
		{
			m_DamageShakeWaitTime = 0f;
		}
		if(m_ProjectileList.Count > 0)
		{
			// Removes projectiles that report themselves dead, so the list holds only live shots
			// for the projectile event and ProjectileForceDead.
			m_ProjectileList.RemoveAll(o => {return o.IsDead();});
		}

		// The wall is given in boss-relative coordinates, so it is recalculated from the current
		// position each frame.
		if(this.m_BossWall != null)
			this.m_BossWall.Calc(this.GetPos());

		//!	座標が無くなったら、ヒットレシーブせよ
		Vector3 curpos = GetPos();
		// After a horizontal move the wall may overlap players, so every local team member is told
		// to update its hits at once.
		if(this.m_BossWall != null && befpos.x != curpos.x)
		{
			int cnt = appTeamManager.localPlayer.GetMemberCount();
			for(int i = 0; i < cnt; ++i)
			{
				appTeamPlayer.Member member = appTeamManager.localPlayer.GetMember(i);
				if(member != null)
				{
					appChara ch = member.GetObject() as appChara;
					if(ch != null)
						ch.ForcetHitUpdate();
				}
			}
		}
	}

	//========================================
	//! @brief	溜め時間計算.
	//========================================
	protected override float CalcAttackInterval()
	{
		// Sums the "ch_start" clip length if that clip exists, the interval of the "charge" attack
		// parameter, and the time of the attack event inside "ch_attack_start". Example: 1.2 s
		// clip + 0.5 s interval + 0.4 s event time gives 2.1 s.
		float timer = 0f;

		//countdownAnmNameを使用しているが、変更の可能性あり?
		//現在からAttackまでの時間算出
		string anim_name = this.countdownAnmName;
		{
			string[] tmps = {"ch_start"};
			for(int i = 0, max = tmps.Length; i < max; i++)
			{
				if(this.HasAnim(tmps[i]) == true)
				{
					AnimationState anim = this.animation.GetStateFromName(tmps[i]);
					if(anim != null)
					{
						timer += anim.length;
					}
				}
			}

		anim_name = "ch_attack_start";
			appObject.AttackParam array = this.GetAttackParam("charge");
			if(array != null)
			{
				timer += array.param.interval;
			}
		}

		AnimationState state = this.animation.GetStateFromName(anim_name);
		if(state != null)
		{
			// Passes seconds per frame, e.g. a 30 fps clip gives 1/30 ≈ 0.033, which the event
			// converts into the attack time.
			timer += this.GetAttackEventFrame(1.0f / state.clip.frameRate, anim_name);
		}

		return timer;
	}

	//========================================
	//! @brief	AnimationEventから攻撃判定発生時のフレームを取得.
	//========================================
	protected float GetAttackEventFrame(float fps, string anmName)
	{
		// Searches the animation's actions, then actions_begin, then actions_end, moving on only
		// while the result is still 0; within one list the last ATTACK entry wins. It returns 0
		// when there is no event component, no entry for the name, or no ATTACK action.
		float rtn = 0;
		sysAnimationEventBehaviour objAnmEvent = this.gameObject.GetComponentInChildren<sysAnimationEventBehaviour>();
		if(objAnmEvent != null && objAnmEvent.animationEvent != null)
		{
			sysAnimationEvent.Param param = objAnmEvent.animationEvent.GetParam(anmName);
			if(param != null)
			{
				foreach(var act in param.actions)
				{
					if(act.type == sysAnimationEvent.ActionType.ATTACK)
					{
						rtn = act.GetTime(fps);
					}
				}
				if(rtn == 0)
				{
					foreach(var act in param.actions_begin)
					{
						if(act.type == sysAnimationEvent.ActionType.ATTACK)
						{
							rtn = act.GetTime(fps);
						}
					}
				}
				if(rtn == 0)
				{
					foreach(var act in param.actions_end)
					{
						if(act.type == sysAnimationEvent.ActionType.ATTACK)
						{
							rtn = act.GetTime(fps);
						}
					}
				}
			}
		}
		return rtn;
	}
	//========================================
	//! @brief	表示ローカルトランスフォームの最終更新.
	//========================================
	protected override void LateUpdateTransform()
	{
		base.LateUpdateTransform();

		//角度を計算する
		Quaternion rot = m_Transform.localRotation;
		var eulers = rot.eulerAngles;
		Vector3 scale = m_Transform.localScale;
		var dirc = m_ElementBase.GetDispDirc();
		// Tilts the model toward the display direction: dirc (1, 1) gives atan(1) = 45 degrees.
		// Mathf.Atan stays strictly inside ±90 for finite ratios, so the branch below fires only
		// when x is zero and the ratio is infinite; it then recomputes with x negated.
		eulers.z = Mathf.Atan(dirc.y / dirc.x ) * 180f / Mathf.PI;
		if(eulers.z >= 90f || eulers.z <= -90f)
		{
			eulers.z = Mathf.Atan(dirc.y / -dirc.x ) * 180f / Mathf.PI;
		}

		//!	通常のボスは三叉槍持ちの関係上、ここに回転を勝手に入れるとバグるので。
		eulers.z += this.m_BattleModeAngleOffset;

		// Negating the local X scale mirrors the model horizontally while the flag is set.
		if (this.m_BattleModeDispFlipHH)
		{
			scale.x *= -1;
		}

		rot.eulerAngles = eulers;
		m_Transform.localRotation = rot;
		
		m_Transform.localScale = scale;
	}

	/////////////////////////////////////////////////////////////////////////////////
	//
	// ボスの射出済み弾をまとめて強制消去する
	//

	//========================================
	//! @brief	ボスの射出済み弾を強制撤去.
	//========================================
	public void ProjectileForceDead()
	{
		// Kills every live tracked projectile at once, then empties the list so the dead ones are
		// not processed again.
		if(this.m_ProjectileList.Count > 0)
		{
			int cnt = this.m_ProjectileList.Count;
			for(int i = 0; i < cnt; ++i)
			{
				if(this.m_ProjectileList[i] != null)
				{
					this.m_ProjectileList[i].ForceDead();
				}
			}
			this.m_ProjectileList.Clear();
		}
	}

	//========================================
	//! @brief	パラメータ初期化.
	//========================================
	public override void InitializeParam()
	{
		base.InitializeParam();
	}

	//========================================
	//! @brief	パラメータセットアップ.
	//========================================
	public override void SetupParam()
	{
		base.SetupParam();
	}

	//========================================
	//! @brief	アニメーション速度取得.
	//========================================
	public override float GetAnmSpeed(float defaultValue)
	{
		// The ANM condition always applies; WITHER slows animation only while the boss is alive,
		// so a dying boss plays its death at the ANM speed.
		float rtn = defaultValue;
		rtn = this.m_Condition.CalcValue(appCondition.Type.ANM, rtn);
		if(this.IsDead() == false)
		{
			rtn = this.m_Condition.CalcValue(appCondition.Type.WITHER, rtn);
		}
		return rtn;
	}

	//========================================
	//! @brief	ライフ設定.
	//========================================
	public override void SetLife(float life, bool force)
	{
		base.SetLife(life, force);
	}

	//========================================
	//! @brief	当たり判定セットアップ.
	//========================================
	protected override void SetupHit()
	{
		// Bosses flagged IgnoreGimmickFloor get an extra geometry receiver that collides only with
		// the STAGE category, using the element's body hit category.
		base.SetupHit();
		appObjectLayer layer = this.GetObjectLayer();
		appBossElement be = this.bossElem;
		if(be != null && be.IgnoreGimmickFloor)
		{//地形に引っかかるので…この機能がいるボスは…
			this.m_HitGeoReceiver = new sysHitGeoReceiver();
			if(this.m_HitGeoReceiver != null)
			{
				this.m_HitGeoReceiver.Initialize(layer.hitController);
				this.m_HitGeoReceiver.SetCategory(this.m_ElementBase.GetHitCategoryBody());
				this.m_HitGeoReceiver.AddMask(sysHitObject.Category.STAGE);
			}
		}
	}

	//!	フラグを受けて、グラビティを停めるぜ
	public void SetFall(bool flg)
	{
		// Passing true re-enables gravity; GetFall reports the inverse of the ignore-gravity flag.
		SetIgnoreGrv(!flg);
	}
	public bool GetFall()
	{
		return !GetIgnoreGrv();
	}
	//!	地面とは決別します
	//sss級ボス、まあ初代魔法使いとかも使ってるね？
	public void SetFly(float org_y)
	{
		// Turns gravity off, makes sure ForceMove settings exist, and sets a climb to org_y: org_y
		// 5 with the boss at y 2 gives distanceY 3. It then requests air spline movement, plays
		// "run_start" and grants one second of invincibility.
		this.SetFall(false);

		appBossActionWorkInfoParam.MoveAirSplineParam setting = this.ForceMove;

		if(setting == null)
		{
			this.ForceMove = setting = new appBossActionWorkInfoParam.MoveAirSplineParam();
		}

		if(setting != null)
		{
			setting.moveParam.speed = 1.0f;
			setting.moveParam.distanceY = org_y - this.GetPos().y;
		}

		this.ForceMoveFlag = true;
		this.ForcetHitUpdate();
		this.RequestAction((int)appBossAction.Type.MOVE_AIR_SPLINE);
		this.PlayAnim("run_start", 1.0f);//プレイだけやるか
		this.SetInvin(1.0f);//飛ぶ瞬間ダメージ防止
	}

	//========================================
	//! @brief	アニメーション再生.
	//========================================
	public override void PlayAnim(string key)
	{
		// Every PlayAnim overload routes the key through GetPlayAnimKey, so battle-mode variants
		// are picked up automatically.
		string anmName = this.GetPlayAnimKey(key);
		base.PlayAnim(anmName);
	}
	//========================================
	//! @brief	アニメーション再生.
	//========================================
	public override void PlayAnim(string key, float speed)
	{
		string anmName = this.GetPlayAnimKey(key);
		base.PlayAnim(anmName, speed);
	}
	//========================================
	//! @brief	アニメーション再生.
	//========================================
	public override void PlayAnim(string key, float speed, bool loop)
	{
		string anmName = this.GetPlayAnimKey(key);
		base.PlayAnim(anmName, speed, loop);
	}

	/// <summary>
	/// バトルモードを考慮してアニメーション名を取得して返す
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	public string GetPlayAnimKey(string key)
	{
		// In a non-default battle mode the mode string is prefixed: mode "modeA" with key "run"
		// plays "modeArun" if that clip exists, otherwise plain "run".
		string anmName = key;
		if(this.m_Animation != null && this.IsDefaultBattleMode == false)
		{
			anmName = this.CurrentBattleMode + key;

			if(!this.m_Animation.HasAnim(anmName))
			{
				anmName = key;
			}
		}
		return anmName;
	}

	/// <summary>
	/// Cross-fades straight to the given key without the battle-mode prefix; nothing happens when
	/// there is no animation component.
	/// </summary>
	public virtual void PlayAnimFade(string key, float fadeTime)
	{
		if(this.animation != null)
		{
			this.animation.SetFadeTime(fadeTime);
			this.animation.SetAnimFade(key);
		}
	}

	public virtual void PlayAnimFade( string key, float fadeTime, float speed )
	{
		if(this.animation != null)
		{
			this.animation.SetFadeTime(fadeTime);
			this.animation.SetAnimFade(key);
			this.animation.SetSpeed(speed);
		}
	}

	public virtual void RequestStartActionForce()
	{
		this.RequestActionForce((int)appCharaAction.Type.START);
	}

	public virtual void RequestDeadAction()
	{
		this.RequestAction((int)appCharaAction.Type.DEAD);
	}

	//========================================
	//! @brief	初期化.
	//========================================
	protected override bool InitializeAction(int actionNum)
	{
		// Ignores actionNum and sizes the controller for every boss action type up to
		// appBossAction.Type.NUM.
		m_Action = new sysActionController();
		m_Action.Initialize((int)appBossAction.Type.NUM);
		return true;
	}

	//========================================
	//! @brief	セットアップ.
	//========================================
	protected override void SetupAction()
	{
		// Registers the boss versions of START, DEAD, ATTACK and CONDITION_DAMAGE after the base
		// setup has run.
		base.SetupAction();
		if(this.m_Action != null)
		{
			this.m_Action.Add((int)appCharaAction.Type.START, new appBossAction_Start(this));
			this.m_Action.Add((int)appCharaAction.Type.DEAD, new appBossAction_Dead(this));
			this.m_Action.Add((int)appCharaAction.Type.ATTACK, new appZakoBossAction_Attack(this));//ZakoBossActionだけどね
			this.m_Action.Add((int)appCharaAction.Type.CONDITION_DAMAGE, new appZakoBossAction_ConditionDamage(this));
		}
	}

	//========================================
	//! @brief	動作割り込み.
	//========================================
	protected override void InterruptAction()
	{
	}

	/// <summary>
	/// 指定したアクションが他のボスNPCと同期するかどうか
	/// サブクラスでオーバーライドするのは例外的措置です
	/// </summary>
	/// <param name="actionType">ENUMのアクション名を適用すること</param>
	/// <returns></returns>
	public virtual bool IsSyncAction(object actionType)
	{
		// The argument is unboxed to int, so callers must pass a boxed int; any other boxed type
		// throws InvalidCastException. DEAD, ANGER and both berserk actions always sync; ATTACK
		// syncs only while the attack id is SYNC_ATTACKID_ZAKO.
		if ((int)actionType == (int)appCharaAction.Type.DEAD)
		{
			return true;
		}
		if ((int)actionType == (int)appCharaAction.Type.ATTACK && this.element.GetAttackId() == SYNC_ATTACKID_ZAKO)
		{
			return true;
		}
		//怒り
		if ((int)actionType == (int)appBossAction.Type.ANGER)
		{
			return true;
		}
		//暴走
		if ((int)actionType == (int)appBossAction.Type.BERSERK_START || (int)actionType == (int)appBossAction.Type.BERSERK_END)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// 攻撃を同期しているボスのアクションリクエストでコールバックされます
	/// </summary>
	/// <param name="actionType">Action type.</param>
	public virtual bool RequestSyncAction(int actionType)
	{
		// Called on a remote copy of the boss to replay an action requested elsewhere; it always
		// reports success.
		this.RequestAction(actionType);
		return true;
	}

	/// <summary>
	/// 同期中も Anger値を同期させる必要があるため，ボスNPCによってはNullPobjectありかもだけど，
	/// それを許すと親タスクが実装したくなくなるので，ただのボスであっても，在席していることを
	/// 示すために実装すること
	/// </summary>
	/// <returns>Anger状態に成功したら，trueを戻してね(基本はtrue固定でいいよ)</returns>
	public virtual bool RequestSyncAnger()
	{
		// Activates the anger value through the boss element; bossElem must exist here.
		bossElem.SetAngerValueActivate();
		return true;
	}

	public virtual bool RequestSyncDizzy()
	{
		// Skips activation while the boss already has the DIZZY condition, so a repeated sync does
		// not restart it.
		if (!m_Condition.HasType(appCondition.Type.DIZZY))
		{
			bossElem.SetDizzyValueActivate();
		}
		return true;
	}

	/// <summary>
	/// ボススタート
	/// </summary>
	/// <returns></returns>
	public virtual bool RequestSyncBerserk()
	{
		bossElem.SetSyncBerserkValueActivate(true);
		return true;
	}

	/// <summary>
	/// 定型的なAIの繰り返しから，NUTモーションに戻したいときはこれを使うといいよ
	/// </summary>
	public void RequestActionNeutral()
	{
		// Returns to the anger loop while angry, otherwise to the plain NUT action.
		if (this.isAnger)
		{
			this.RequestAction((int)appBossAction.Type.ANGER);
		}
		else
		{
			this.RequestAction((int)appBossAction.Type.NUT);
		}
	}
	#region Static 操作

	/// <summary>
	/// 怒り状態をあわせるためのボスを指定して，連動再生させる
	/// </summary>
	public static void ConnectSyncAction(appCharaBoss boss, int actionType)
	{
		// Broadcasts a synced action to other players, then forwards it to the same boss on every
		// other team layer. The guards stop echoes: anger and berserk return if already requested,
		// and other actions with the sync-requested flag set clear it and return, so the forwarded
		// copy is not sent out again.
		if (boss as appCharaBoss == null || boss.bossElem == null)
		{
			return;
		}

		if (boss.IsSyncAction(actionType))
		{
			switch (actionType)
			{
				case (int)appBossAction.Type.ANGER:
					if (boss.bossElem.isAngerRequested)
					{
						return;
					}
					appBattleEvent.instance.BossAnger(appBattleEvent.ReceiverGroup.OTHERS, boss.elementBase);
					break;
				case (int)appBossAction.Type.BERSERK_START:
					if (boss.bossElem.isSyncBerserkRequested)
					{
						return;
					}
					appBattleEvent.instance.BossBerserkStart(appBattleEvent.ReceiverGroup.OTHERS, boss.elementBase);
					break;

				default:
					if (boss.bossElem.IsSyncActionRequested())
					{
						boss.bossElem.SetSyncActionRequested(false);
						return;
					}
					appBattleEvent.instance.BossAction(appBattleEvent.ReceiverGroup.OTHERS, boss.elementBase, actionType);
					break;
			}


			appObjectLayer layer = null;
			appObject.Side side = appObject.Side.NONE;
			appObject.Type type = appObject.Type.NONE;
			int num = 0;
			// Splits the boss index into layer, side, type and number so the same slot can be
			// rebuilt for another team's layer.
			appObjectUtil.GetIndex(boss.bossElem.GetIndex(), out layer, out side, out type, out num);

			appTeamManager.instance.CallTeam(
				delegate(appTeam o)
				{
					if (o.GetObjectLayer().index != boss.GetObjectLayer().index)
					{
						// Builds the index of the same boss slot on team o's layer and looks for a
						// live object there.
						int id = appObjectUtil.ConvIndex(o.GetObjectLayer().index, side, type, num);
						appObject obj = appObjectUtil.FindMultiAlive(id);
						if (obj != null)
						{
							appTeam m = obj.GetTeam();
							// Teams without data or still loading are skipped so requests do not
							// reach half-built objects.
							if (m == null || m.IsLoad())
							{
								return;
							}

							var ope = obj as appCharaBoss;
							if(ope != null)
							{
								//ここでmultiのやつらが取られると終わり
								// カチャカチャしているモーションの切り抜き
								switch (actionType)
								{
									case (int)appBossAction.Type.ANGER:
										ope.RequestSyncAnger();
										break;

									case (int)appBossAction.Type.BERSERK_START:
										ope.RequestSyncBerserk();
										break;

									default:
										ope.RequestSyncAction(actionType);
										break;
								}
							}
						}
					}
				}
			);
		}
	}

	public static void ConnectSyncDizzy(appCharaBoss boss, int actionType)
	{
		if (boss as appCharaBoss == null || boss.bossElem == null)
		{
			return;
		}
		// An already requested dizzy is not broadcast again; otherwise the event is sent, a dizzy
		// checkpoint is recorded for the local team, and the same boss on every other layer
		// activates dizzy.
		if (boss.bossElem.isDizzyRequested)
		{
			return;
		}
		if (boss.IsSyncAction(actionType))
		{
			appBattleEvent.instance.BossDizzy(appBattleEvent.ReceiverGroup.OTHERS, boss.elementBase);
			appTeamManager.localTeam.AddCheckPointBossDizzy(boss.bossElem.GetIndex());

			appObjectLayer layer = null;
			appObject.Side side = appObject.Side.NONE;
			appObject.Type type = appObject.Type.NONE;
			int num = 0;
			appObjectUtil.GetIndex(boss.bossElem.GetIndex(), out layer, out side, out type, out num);

			//正しい担当ボスのデータを紐付けするとこう
			appTeamManager.instance.CallTeam(
				delegate (appTeam o)
				{
					if (o.GetObjectLayer().index != boss.GetObjectLayer().index)
					{
						int id = appObjectUtil.ConvIndex(o.GetObjectLayer().index, side, type, num);
						appObject obj = appObjectUtil.FindMultiAlive(id);
						if (obj != null)
						{
							appTeam m = obj.GetTeam();
							if (m == null || m.IsLoad())
							{
								return;
							}

							var ope = obj as appCharaBoss;
							if (ope != null)
							{
								ope.RequestSyncDizzy();
							}
						}
					}
				}
			);
		}
	}
	//! @brief 担当シーンの鯖に通知して、ボスを起動する
	public static void ConnectSyncStart(appCharaBoss boss, int actionType)
	{
		if (boss as appCharaBoss == null || boss.bossElem == null)
		{
			return;
		}

		// Sends the boss start event for this boss's element.
		appBattleEvent.instance.BossStart(boss.elementBase);

		appObjectLayer layer = null;
		appObject.Side side = appObject.Side.NONE;
		appObject.Type type = appObject.Type.NONE;
		int num = 0;
		//即ってのは、担当の鯖にのみメッセージを放つ描くので
		appObjectUtil.GetIndex(boss.bossElem.GetIndex(), out layer, out side, out type, out num);

		appTeamManager.instance.CallTeam(
			delegate (appTeam o)
			{
			}
		);
	}
	#endregion

	//! @brief 登場登場！
	public void SetAppearedFlagOn()
	{
		// Until this is called, Update skips the anger timer, gauge updates and condition effects.
		this.m_IsAppeared = true;
	}

	//! @brief 登場してる？
	public bool IsAppeared()
	{
		return this.m_IsAppeared;
	}

	public bool IsCom()
	{
		return false;
	}

	/// <summary>
	/// 死亡アクションが終わったかどうか
	/// </summary>
	/// サブクラスのマニュアルコールでオーバーライドを検討してください
	/// sync コール (同期先)
	public bool IsEndDeadAct()
	{
		//現状は強いボスモドキやダイヤメン以外は依存を減らすためにサブクラスのインプリケートをオーバーライドしない方針。
		//死亡アクションが同期先のboss依存ならメソッドをオーバーライドします
		//sync call. begin.

		if (this.m_Action != null)
		{
			// True only once the current action is DEAD, the playing clip is "dead" and that clip
			// has ended.
			if (this.m_Action.current.type == (int)appBossAction.Type.DEAD)
			{
				if (this.m_Animation.GetAnim() == "dead")
				{
					if (this.IsAnimEnd() == true)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// マルチのスコア演算の対象にするか
	/// ボスの種類によっては対象外とするボスも現れるのでオーバーライドすること
	/// </summary>
	/// <returns>演算するなら真</returns>
	public virtual bool IsCalcMultiScore()
	{
		return true;
	}

	//========================================
	//! @brief	アニメーションイベント : 攻撃.
	//========================================
	public override void OnAnimationEvent_Attack(sysAnimationEvent.Action action)
	{
		base.OnAnimationEvent_Attack(action);
	}

	protected void StartShake( sysAnimationEvent.Action action )
	{
		if( !this.IsDefaultLayer() ) { return; }

		// Shake settings come from the animation event with defaults when absent; the camera is
		// shaken only for the boss on the default layer, with one random and one spring shake on
		// X.
		float	randomPow     = action.valueList.GetFieldFloat( "randomPow", 0.9f ) ;
		float	springPow     = action.valueList.GetFieldFloat( "springPow", 0.9f ) ;
		float	randomHold    = action.valueList.GetFieldFloat( "randomHold", 0.9f ) ;
		float	springHold    = action.valueList.GetFieldFloat( "springHold", 0.7f ) ;
		
		CameraOperator.RequestShakeX( sysShaker.Type.RANDOM, Random.Range( -65535, 65535 ), 100.0f, new Vector3( randomPow, 0.0f, 0.0f ), randomHold ) ;
		CameraOperator.RequestShakeX( sysShaker.Type.SPRING, Random.Range( -65535, 65535 ), 100.0f, new Vector3( springPow, 0.0f, 0.0f ), springHold ) ;
	}

	protected void EndShake()
	{
		CameraOperator.ResetShake() ;
	}

	public override void OnAnimationEvent_Other( sysAnimationEvent.Action action )
	{
		// The projectile event is handled here and never reaches the base. With every target at
		// its default of -1, all tracked projectiles are told to move out; otherwise only those
		// whose identifier equals one of the four targets, e.g. target1 = 2 moves only projectile
		// 2.
		if(action.valueList == null)
		{
			appDebugMenu.LogWarning("アニメーションイベントの変数リストが存在しません");
			return;
		}
		//ZOMBIE-257
		appObject.AnimtationEvent_OtherType type = (appObject.AnimtationEvent_OtherType)action.valueList.GetFieldInt("type");
		if(type == appObject.AnimtationEvent_OtherType.REQUEST_PROJECTILE_EVENT)
		{
			if(m_ProjectileList.Count > 0)
			{
				long target1 = action.valueList.GetFieldInt("target1", -1);
				long target2 = action.valueList.GetFieldInt("target2", -1);
				long target3 = action.valueList.GetFieldInt("target3", -1);
				long target4 = action.valueList.GetFieldInt("target4", -1);

				bool isAllVomit = (target1 == -1 && target2 == -1 && target3 == -1 && target4 == -1);

				int cnt = m_ProjectileList.Count;
				for(int i = 0; i < cnt; ++i)
				{
					appProjectile pj = m_ProjectileList[i];
					if(pj != null)
					{
						if(!isAllVomit)
						{
							long pjNum = pj.OwnIdentifier();
							if(target1 != pjNum && target2 != pjNum && target3 != pjNum && target4 != pjNum)
							{
								continue;
							}
						}
						pj.RequestOuter();
					}
				}
			}
			return;
		}

		base.OnAnimationEvent_Other(action);
	}

	//========================================
	//! @brief	死亡時の処理.
	//========================================
	protected override void OnDead()
	{
		// Removes the listed conditions, then either prepares berserk carryover (escape option) or
		// clears all conditions. Damage hits and the wall go away, a boss that cannot be displayed
		// fires its object-dead gambit and destroys its element at once, and the countdown UI is
		// removed before the dead action is requested.
		sysMonoSingleton<sysSecurityLog>.instance.AddEnemyKillNum(this);//セキュリティ
		OnDeadRemoveBuff();

		{
			if(this.elementBase.IsOption(appObjectElement.OPTION_ESCAPE))//ロマハくん、ほかのステージ
			{
				this.ReadyCarryoverBuff();
			}
			else
			{
				this.m_Condition.Clear();
			}
		}


		this.SetDamageHitEnable(false);

		this.ReleaseBossWall();
		
		if(this.isEnableDisp == false)
		{
			this.UpdateGambitForce(appGambitCondition.Type.OBJECT_DEAD);
			this.m_ElementBase.Destroy();
		}

		ReleaseUiAttackCount();
		this.m_CountDownEnabled = false;
		this.RequestDeadAction();
	}
	//!	ボスが死んだら消すバフ一覧
	public void OnDeadRemoveBuff()
	{
		// Removes each listed condition type that is present; absent types are skipped.
		int cnt = ON_DEAD_REMOVE_CONDITIONS.Length;
		for (int i = 0; i < cnt; i++)
		{
			if (this.m_Condition.HasType(ON_DEAD_REMOVE_CONDITIONS[i]))
			{
				this.m_Condition.Remove(ON_DEAD_REMOVE_CONDITIONS[i]);
			}
		}
	}
	///<summary>
	///!	被ダメージを暴走パラメータに加算
	///</summary>
	protected virtual void AddBerserk(float damage, bool isWeak)
	{
		// Does nothing when the element is not a boss element.
		if(bossElem!=null)
		{
			bossElem.AddBerserkValueOnDamage(damage,isWeak);
		}
	}

	/// <summary>
	/// 被ダメージをめまいパラメータに加算
	/// </summary>
	/// <param name="damage"></param>
	/// <remarks>弱点ヒット時は2倍</remarks>
	protected virtual void AddDizzy(float damage, bool isWeak)
	{
		if (bossElem != null)
		{
			// Weak-point hits count double toward dizzy: 50 damage becomes 100. The weak flag is
			// also passed on to the element.
			var dmg = damage;
			if (isWeak)
			{
				dmg = (damage * 2);
			}
			bossElem.AddDizzyValue(dmg,isWeak);
		}
	}

	//========================================
	//! @brief	ライフの減少時.
	//! @remarks
	//! メッセージエントリでオーバーライドしない
	//========================================
	public override void OnDamageLifeDown(appObject.DamageMessageRegister msgReg, float damage)
	{
		// Order matters: weak conditions, dizzy and berserk are updated before the base handles
		// the life loss, and the totals are added last.
		condition.UpdateDamage(appCondition.Type.WEAK_ALL, 1.0f);
		this.AddDizzy(damage, msgReg.isWeak);
		this.AddBerserk(damage, msgReg.isWeak);

		base.OnDamageLifeDown(msgReg, damage);
		// Multi-life bosses add damage to the local player's area score only when positive, on the
		// default layer, and when IsCalcMultiScore allows it.
		if(this.m_ElementBase.IsOption(appObjectElement.OPTION_MULTILIFE) == true && this.IsCalcMultiScore() == true && damage > 0.0f && this.IsDefaultLayer() == true)
		{
			appTeamPlayer localPlayer = appTeamManager.localPlayer;
			if(localPlayer != null)
			{
				localPlayer.AddScoreInCurrentArea(damage);
			}
		}
		// Every hit adds to the total; weak-point hits also add to the weak total, so the weak
		// total is part of the total.
		this.m_ReceiveDamageSum += damage;
		if (msgReg.isWeak)
		{
			this.m_ReceiveWeakDamageSum += damage;
		}
	}

	//========================================
	//! @brief	被ダメージメッセージ受信後処理.
	//========================================
	protected override void OnDamageReactionPost(appObject.DamageMessageRegister msgReg)
	{
		base.OnDamageReactionPost(msgReg);
		// Clears hit stop after each damage reaction so the boss resumes moving at once.
		this.ClearHitStop();
	}

	//========================================
	//! @brief	ダメージ時のSE再生.
	//========================================
	protected override void OnDamageReactionSe(appObject.DamageMessage msg, bool isGuard, float damage)
	{
		bool isDead = false;
		string seName = string.Empty;
		
		// A hit counts as fatal only when damage exceeds the remaining life: life 30 with damage
		// 40 qualifies, life 40 with damage 40 does not.
		if(this.GetLife() < damage)
		{
			isDead = true;
		}

		// Guarded hits use the guard sound. Otherwise NONE gives no sound, REFLECT uses its own
		// sound, and other hits use the weak-point sound when weak; if not weak, gimmick bosses
		// use the gimmick sound and other bosses the attack's own sound.
		if(isGuard)
		{
			seName = appAttackParam.GetSeName(appAttackParam.SeType.HIT_GUARD);
		}
		else
		{
			if(msg.current.dmg.dmgSe != appAttackParam.SeType.NONE)
			{
				if(msg.current.dmg.dmgSe != appAttackParam.SeType.REFLECT)
				{
					if(this.isGimmick)
					{
						if(msg.isWeak)
						{
							seName = appAttackParam.GetSeName(appAttackParam.SeType.HIT_WEAK_POINT);
						}
						else
						{
							seName = appAttackParam.GetSeName(appAttackParam.SeType.HIT_GIMMICK);
						}
					}
					else
					{
						{
							if(msg.isWeak)
							{
								seName = appAttackParam.GetSeName(appAttackParam.SeType.HIT_WEAK_POINT);
							}
							else
							{
								seName = appAttackParam.GetSeName(msg.current.dmg.dmgSe);
							}
						}
					}
				}
				else
				{
					seName = appAttackParam.GetSeName(msg.current.dmg.dmgSe);
				}
			}
		}

		if(!string.IsNullOrEmpty(seName))
		{
			if(isDead)
			{//インパクト入れまーす！
				// A fatal hit plays the same sound with the extra argument 3.0f instead of the
				// default call.
				appSoundManager.instance.PlaySE(seName, 3.0f);
			}
			else
			{
				appSoundManager.instance.PlaySE(seName);
			}
		}
	}

	//========================================
	//! @brief	シェイク実行.
	//! @details
	//! エフェクトやカメラを揺らす
	//!-------------------------------------------
	//! @param	[_in]
	//!		msgReg		被ダメージメッセージレジスト
	//========================================
	protected override void OnDamageShake(appObject.DamageMessageRegister msgReg)
	{
		//ボスは独自シェイク処理に変更
		if(this.m_DamageShakeWaitTime > 0f)
		{
			return;
		}
		// Further damage shakes are ignored until Update has counted this interval down to zero.
		this.m_DamageShakeWaitTime = (float)appCommonParam.DAMAGE_SHAKE_INTERVAL;

		this.m_Shaker.Reset();
		this.m_Shaker.Shake(sysShaker.Type.RANDOM, Random.Range(-65535,65535), 0.1f, new Vector3(0.2f, 0.01f, 0.0f), Vector3.zero, new Vector3(1.0f, 1.0f, 0.0f), 0.95f);
		// The spring shake's X direction is taken from the negated X of the hit vector.
		this.m_Shaker.Shake(sysShaker.Type.SPRING, Random.Range(-65535,65535), 0.1f, new Vector3(0.5f, 0.0f, 0.0f), Vector3.zero, new Vector3(-msgReg.vct.x, 1.0f, 0.0f), 0.8f);
	}

	/// <summary>
	/// SetupAttackCount
	/// </summary>
	public override void OnActionBegin(int actionType)
	{
		// With no boss element, the snapshots below are not taken either, so per-action totals
		// keep counting from the last successful begin.
		if (bossElem == null)
		{
			return;
		}

		if (!IsDead())
		{
			//何といっても溜めと攻撃はセットされた瞬間だからな?
			SetupAttackCount(element.GetAttackId());
		}
		// Snapshots every running total so the "CurrentAction" properties measure only what
		// happens during this action.
		m_SendDamageSumOnActionBegin = m_SendDamageSum;

		m_SendGuardDamageSumOnActionBegin = m_SendGuardDamageSum;
		m_SendJustGuardDamageSumOnActionBegin = m_SendJustGuardDamageSum;

		m_ReceiveDamageSumOnActionBegin = m_ReceiveDamageSum;
		m_ReceiveWeakDamageSumOnActionBegin = m_ReceiveWeakDamageSum;
	}

	public void ResetDizzy(int actionType)
	{
		// Acts only for DIZZY_OFF when IsSyncAction reports it synced; the current action's work
		// value is read as a condition type and the dizzy gauge is reset when it is DIZZY.
		if (IsSyncAction(actionType) && actionType == (int)appBossAction.Type.DIZZY_OFF)
		{
			//めまいダメージ
			appCondition.Type t = (appCondition.Type)(int)m_Action.current.GetWork();
			if (t == appCondition.Type.DIZZY)
			{
				//めまいをOFFにしましたので
				bossElem.ResetDizzyValue();
			}
		}
	}
	
	//========================================
	//! @brief	動作終了時処理.
	//========================================
	public override void OnActionEnd(int actionType)
	{
		// The countdown UI is hidden after every action, even when the boss element is missing.
		this.m_IsDispCountdown = false;
		DispUiAttackCount(false, 0.0f);

		if (bossElem == null)
		{
			return;
		}

		// After a synced action, non-group bosses set the attack id back to "default", so the next
		// ATTACK is no longer treated as the sync attack.
		if (IsSyncAction(actionType))
		{
			if (this as appCharaBossActGrp == null)//同期先が行う
			{
				//その他ボスNPCに対する攻撃(?)は、同期アクションではなくなったので
				//ここにきて通常攻撃に引き戻したいためにこの処理を入れました
				/// 怒り同期攻撃はappMediumZakoにIDが設定されている
				bossElem.SetAttackId("default");
			}
		}
	}

	//========================================
	//! @brief	状態異常の効果算出時.
	//========================================
	protected override void OnConditionCalc(appCondition.Type type, ref appCondition.CalcParam calc)
	{
		// After the base calculation, RAVEN scales ATK, MOVE and ANM from its work keys "atkpow",
		// "movspd" and "anmspd", and BERSERK scales ATK, DAMAGE_RATE and ANM from "atkpow",
		// "dmgrate" and "anmspd". When both are present RAVEN applies first; a missing key reads
		// as 0, and modes outside the four handled ones change nothing.
		base.OnConditionCalc(type, ref calc);

		if(this.m_Condition.HasType(appCondition.Type.RAVEN) == true)
		{
			switch(type)
			{
			case appCondition.Type.ATK:
				{
					var cnd = this.m_Condition.GetParam(appCondition.Type.RAVEN);
					if(cnd != null && cnd.work != null)
					{
						if(cnd.mode == appCondition.AddMode.MULTIPLE)
						{
							calc.Multiple(MiniJSONUtil.GetSafeFloat(cnd.work, "atkpow", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.MULTIPLEx2)
						{
							calc.MultipleX2(MiniJSONUtil.GetSafeFloat(cnd.work, "atkpow", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.ADD)
						{
							calc.Add(MiniJSONUtil.GetSafeFloat(cnd.work, "atkpow", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.RATE)
						{
							calc.Rate(MiniJSONUtil.GetSafeFloat(cnd.work, "atkpow", 0.0f));
						}
					}
				}
				break;
			case appCondition.Type.MOVE:
				{
					var cnd = this.m_Condition.GetParam(appCondition.Type.RAVEN);
					if(cnd != null && cnd.work != null)
					{
						if(cnd.mode == appCondition.AddMode.MULTIPLE)
						{
							calc.Multiple(MiniJSONUtil.GetSafeFloat(cnd.work, "movspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.MULTIPLEx2)
						{
							calc.MultipleX2(MiniJSONUtil.GetSafeFloat(cnd.work, "movspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.ADD)
						{
							calc.Add(MiniJSONUtil.GetSafeFloat(cnd.work, "movspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.RATE)
						{
							calc.Rate(MiniJSONUtil.GetSafeFloat(cnd.work, "movspd", 0.0f));
						}
					}
				}
				break;
			case appCondition.Type.ANM:
				{
					var cnd = this.m_Condition.GetParam(appCondition.Type.RAVEN);
					if(cnd != null && cnd.work != null)
					{
						if(cnd.mode == appCondition.AddMode.MULTIPLE)
						{
							calc.Multiple(MiniJSONUtil.GetSafeFloat(cnd.work, "anmspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.MULTIPLEx2)
						{
							calc.MultipleX2(MiniJSONUtil.GetSafeFloat(cnd.work, "anmspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.ADD)
						{
							calc.Add(MiniJSONUtil.GetSafeFloat(cnd.work, "anmspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.RATE)
						{
							calc.Rate(MiniJSONUtil.GetSafeFloat(cnd.work, "anmspd", 0.0f));
						}
					}
				}
				break;
			}
		}
		if(this.m_Condition.HasType(appCondition.Type.BERSERK) == true)
		{
			switch(type)
			{
			case appCondition.Type.ATK:
				{
					var cnd = this.m_Condition.GetParam(appCondition.Type.BERSERK);
					if(cnd != null && cnd.work != null)
					{
						if(cnd.mode == appCondition.AddMode.MULTIPLE)
						{
							calc.Multiple(MiniJSONUtil.GetSafeFloat(cnd.work, "atkpow", 0.0f));
						}
						else if (cnd.mode == appCondition.AddMode.MULTIPLEx2)
						{
							calc.MultipleX2(MiniJSONUtil.GetSafeFloat(cnd.work, "atkpow", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.ADD)
						{
							calc.Add(MiniJSONUtil.GetSafeFloat(cnd.work, "atkpow", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.RATE)
						{
							calc.Rate(MiniJSONUtil.GetSafeFloat(cnd.work, "atkpow", 0.0f));
						}
					}
				}
				break;
			case appCondition.Type.DAMAGE_RATE:
				{
					var cnd = this.m_Condition.GetParam(appCondition.Type.BERSERK);
					if(cnd != null && cnd.work != null)
					{
						if(cnd.mode == appCondition.AddMode.MULTIPLE)
						{
							calc.Multiple(MiniJSONUtil.GetSafeFloat(cnd.work, "dmgrate", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.MULTIPLEx2)
						{
							calc.MultipleX2(MiniJSONUtil.GetSafeFloat(cnd.work, "dmgrate", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.ADD)
						{
							calc.Add(MiniJSONUtil.GetSafeFloat(cnd.work, "dmgrate", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.RATE)
						{
							calc.Rate(MiniJSONUtil.GetSafeFloat(cnd.work, "dmgrate", 0.0f));
						}
					}
				}
				break;
			case appCondition.Type.ANM:
				{
					var cnd = this.m_Condition.GetParam(appCondition.Type.BERSERK);
					if(cnd != null && cnd.work != null)
					{
						if(cnd.mode == appCondition.AddMode.MULTIPLE)
						{
							calc.Multiple(MiniJSONUtil.GetSafeFloat(cnd.work, "anmspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.MULTIPLEx2)
						{
							calc.MultipleX2(MiniJSONUtil.GetSafeFloat(cnd.work, "anmspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.ADD)
						{
							calc.Add(MiniJSONUtil.GetSafeFloat(cnd.work, "anmspd", 0.0f));
						}
						else if(cnd.mode == appCondition.AddMode.RATE)
						{
							calc.Rate(MiniJSONUtil.GetSafeFloat(cnd.work, "anmspd", 0.0f));
						}
					}
				}
				break;
			}
		}
	}

	public void BerserkReset()
	{
		// Only when berserk is active, it is removed and the element's berserk gauge values are
		// reset to zero.
		if (this.m_Condition.HasType(appCondition.Type.BERSERK) == true)
		{
			this.m_Condition.Remove(appCondition.Type.BERSERK);
			//ゲージは0に戻す
			bossElem.ResetBerserkValues();
		}
	}



	//!	ボスゲージ引き継ぎは、開始時バフとして付与されます。
	public virtual void ApplyCarryoverBuff()
	{
		// Reads the carryover entry saved under this element id and adds its condition back only
		// when it is BERSERK.
		var item = this.bossElem;
		if(item == null)
		{
			return;
		}
		var carryover = appCommon.instance.battleInfo.GetBuffCarryover(item.GetId());
		if (carryover != null)
		{
			var c = carryover.info;

			if (c.type == appCondition.Type.BERSERK)
			{
				this.m_Condition.Add(item, c);
			}
		}
	}
	//!	バトル前にやっておきたいこと
	public virtual void ReadyCarryoverBuff()
	{
		//ボスのエレメント
		var elem = this.bossElem;
		if(elem == null)
		{
			return;
		}

		// Clears the shared carryover list first, so only this boss's berserk state from this
		// death is kept.
		appCommon.instance.battleInfo.buffCarryover.Clear();

		if(this.m_Condition.HasType(appCondition.Type.BERSERK) == true)
		{
			var cond = m_Condition.GetParam(appCondition.Type.BERSERK);
			appCommon.instance.battleInfo.AddBuffCarryover(elem.GetId(), cond);
		}

		appStageSetting s = appTeamManager.localTeam.stageSetting;
		int cid = s.GetCurrentAreaIndex();
		// Looks at the next area (current index + 1); boss elements there with the same id keep
		// the larger of their berserk value and this one.
		appStageSetting.AreaInfo iAreaInfo = s.GetAreaInfo(cid + 1);
		if (iAreaInfo != null)
		{
			List<appObjectElement> lstObjElm = iAreaInfo.bossElements;
			if (lstObjElm != null)
			{
				int nBossNum = lstObjElm.Count;
				if (nBossNum > 0)
				{
					for (int i = 0; i < nBossNum; i++)
					{
						appBossElement bossItem = lstObjElm[i] as appBossElement;
						if (bossItem == null)
						{
							continue;
						}

						if (bossItem.GetId() == elem.GetId())
						{
							bossItem.SetBerserkValueIfBigger(elem.berserkValue);
						}
					}
				}
			}
		}
	}

	public override appObjectData.DropBase.Box[] CreateDropItem( appCommonParam.DropType dropType )
	{
		appObjectData.DropBase.Box[] draws = base.CreateDropItem( dropType );

		// Only death drops start the drop bonus, using this element's attribute type.
		if( dropType == appCommonParam.DropType.DEAD ){
			appTeamManager.localPlayer.StartDropBonus( m_Element.GetAttrType(), draws );
		}
		return draws ;
	}

	public override bool CreateUiLifeGauge()
	{
		// Bosses without the not-boss option use the dedicated boss gauge, so no ordinary life
		// gauge is created or shown for them.
		if (this.m_ElementBase.IsOption(appObjectElement.OPTION_NOT_BOSS))
		{
			return base.CreateUiLifeGauge();
		}
		return false;
	}

	public override void DispUiLifeGauge(float damage)
	{
		//ボスはカスかもしれないので
		if (this.m_ElementBase.IsOption(appObjectElement.OPTION_NOT_BOSS))
		{
			base.DispUiLifeGauge(damage);
		}
	}

	//!	現在のバトルモード
	public string CurrentBattleMode { get { return m_BattleMode; } }
	//! バトルモードではないとき
	public bool IsDefaultBattleMode { get { return this.m_BattleMode == string.Empty; } }
	public bool BattleModeDispFlipHH{ get { return this.m_BattleModeDispFlipHH; } }
	public float BattleModeAngleOffset { get { return this.m_BattleModeAngleOffset; } }

	//========================================
	//! @brief	ロードステート時の初期化.
	//========================================
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The downloader is checked with a lower-cased file name; if it is missing, the boss is
		// marked as having no data and the fallback prefab loads, otherwise the asset loads under
		// its original name. Without an asset no load is requested.
		appObjectData.AssetBase asset = this.m_Element.data.GetAsset();
		if(asset != null)
		{
			string name = asset.GetFileName();
			sysDownloadFile download = appAsset.downloader.GetDownloadFile(name.ToLower());
			if(download == null)
			{
				appDebugMenu.LogError("Can't file load > " + asset.GetFileName());
				this.m_NoData = true;
				this.m_LoadRequest = appAsset.loader.Load(true, "prefabs/boss/" + this.NODATA_FILE);
			}
			else
			{
				this.m_LoadRequest = appAsset.loader.Load(true, "prefabs/boss/" + asset.GetFileName());
			}
		}
	}

	protected override void StateSetup_Begin(sysStateMachine state)
	{
		base.StateSetup_Begin(state);
		// The wall is built after the base setup, when the object layer and hit controller are
		// available.
		this.CreateBossWall();
	}

	/// <summary>
	/// Builds the wall only when the element enables it and the boss is on the default layer: a
	/// vertical line from y -50 to 50 at the element's X offset from the boss, which stops player
	/// bodies.
	/// </summary>
	protected virtual void CreateBossWall()
	{
		appBossElement be = this.bossElem;
		if(be == null)
		{
			return;
		}

		if(be.IsEnableBossWall == false)
		{
			return;
		}

		if(IsDefaultLayer())
		{
			m_GeoObject = new sysHitObjectGeoLine();
			m_GeoObject.Initialize(GetObjectLayer().hitController, "boss_wall");
			m_GeoObject.SetCategory(sysHitObject.Category.STAGE);
			m_GeoObject.AddMask(sysHitObject.Category.PLAYER_BODY);
			m_GeoObject.SetEnable(true);

			float x = -4.0f;

			x = be.BossWallOffsetX;

			m_BossWall   = m_GeoObject.AddWall(new Vector2(x, -50.0f), (Vector3)new Vector2(x, 50.0f));
		}
	}

	public virtual void ReleaseBossWall()
	{
		// Disables and releases the geometry and clears both references, so a second call does
		// nothing.
		if(m_GeoObject != null)
		{
			m_GeoObject.SetEnable(false);
			m_GeoObject.Release();
			m_GeoObject = null;
			m_BossWall = null;
		}
	}

	public void RepositionBossWall()
	{
		if(this.m_BossWall != null)
		{
			// Uses -4 as the X offset when there is no boss element, then recalculates the wall at
			// the current position.
			float x = -4.0f;

			appBossElement be = this.bossElem;
			if(be != null)
			{
				x = be.BossWallOffsetX;
			}

			this.m_BossWall.local_start = new Vector3(x, -50.0f, 0.0f);
			this.m_BossWall.local_end = new Vector3(x, 50.0f, 0.0f);
			this.m_BossWall.Calc(this.GetPos());
		}
	}

	//========================================
	//! @brief	ステートセットアップ終了時.
	//========================================
	protected override void StateSetup_End(sysStateMachine state)
	{
		// Damage and attack hits start disabled and wall checks on. Bosses that cannot be
		// displayed or carry the default-hidden or summon options stay hidden; others appear with
		// the generate effect and become selectable. Not-boss bosses request START here.
		base.StateSetup_End(state);
		this.SetDamageHitEnable(false);
		this.SetAttackHitEnable(false);
		this.SetHitCheckWall(true);

		//選択状態になる可能性が有るのでとりあえず選択不可に.
		//------
		if(this.isEnableDisp == false || this.m_ElementBase.IsOption(appObjectElement.OPTION_DEFAULTDISPOFF) ||
			this.m_ElementBase.IsOption(appObjectElement.OPTION_REF_SUMMON_CHARA))
		{
			this.SetDisp(false);
		}
		else
		{
			this.SetDisp(true);
			this.CreateEffect_Ganerate();

			this.SelectOn(true);
		}

		//!	ヴォーパルバニーみたいなノーマルボス達です。
		if(this.m_Element.IsOption(appObjectElement.OPTION_NOT_BOSS))
		{
			this.RequestAction((int)appBossAction.Type.START);
		}
	}
	public void InitializeAngerBar()
	{
		// Works only in the THIRD init step and only once the game view and its enemy gauge exist;
		// it then leaves the step at END, which stops the per-frame setup in Update.
		if (this.m_initStep == INIT_STEP.THIRD)
		{
			appGameScene scene = sysSceneManager.instance.current as appGameScene;
			if(scene != null)
			{
				if(this.GameMainView!=null && this.GameMainView.EnemyGauge != null)
				{
					if(m_hasSyncAction)
						this.InitializeAngerBar(this.GameMainView.EnemyGauge);
					else
				    	this.SetBodyHeight(this.GetBodyHeight()*base.transform.localScale.y*0.9f);
					if(this.GameMainView.ProgressGauge)
					{
						this.GameMainView.ProgressGauge.gameObject.SetActive(false);
					}
					this.m_initStep = INIT_STEP.END;
				}
			}
		}		
	}

	//========================================
	//! @brief	アンガーバー初期化 - appUIBossGauge版.
	//========================================
	public void InitializeAngerBar(appUIBossGauge eg)
	{
		// Binds the bar once: later calls return early. The fill starts at 0, the glow starts
		// fully transparent, and the lock sprite is kept for UpdateAngerBar.
		if(this.m_AngerBarRoot != null)
		{
			return;
		}

		Transform gb = eg.transform.FindChild("gauge_enemy_special");
		if(gb != null)
		{
			this.m_AngerBarRoot = gb.gameObject;
			if(this.m_AngerBarRoot)
			{
				Transform tf = this.m_AngerBarRoot.transform.FindChild("gauge_bar");
				if(tf != null)
				{
					this.m_AngerBarSprite = tf.GetComponent<UISprite>();
					this.SetAngerBarScale(0f);
				}
				tf = this.m_AngerBarRoot.transform.FindChild("gauge_bar_effect");
				if(tf != null)
				{
					this.m_AngerBarEffectSprite = tf.GetComponent<UISprite>();
					if(this.m_AngerBarEffectSprite != null)
					{
						this.m_AngerBarEffectSprite.alpha = 0f;
					}
				}
				tf = this.m_AngerBarRoot.transform.FindChild("gauge_lock");
				if(tf != null)
				{
					this.m_AngerLockSprite = tf.GetComponent<UISprite>();
				}
				this.m_AngerBarRoot.SetActive(true);
			}
		}
	}

	void SetAngerBarScale(float val)
	{
		if(this.m_AngerBarSprite != null)
		{
			this.m_AngerBarSprite.fillAmount = val;
		}
	}

	void SetActivateAngerLock(bool isActive)
	{
		// Toggles the lock object only when its active state actually changes.
		if(this.m_AngerLockSprite != null && this.m_AngerLockSprite.gameObject.activeSelf != isActive)
		{
			this.m_AngerLockSprite.gameObject.SetActive(isActive);
		}
	}

	void UpdateAngerBar()
	{
		if(this.bossElem == null)
		{
			return;
		}
		if (this.condition.GetParam(appCondition.Type.PUNISHMENT) != null)
		{
			this.SetActivateAngerLock(true);
		}
		else
		{
			this.SetActivateAngerLock(false);
		}
		// Fill fraction of the anger value, forced to 1 while angry or in the anger action and to
		// 0 once dead.
		float per = this.bossElem.GetAnger() / this.bossElem.angerMax;

		if(this.isAnger || this.action.current is appBossAction_Anger)
		{
			per = 1.0f;
		}

		if(this.IsDead())
		{
			per = 0.0f;
		}

		if(this.m_AngerBarEffectSprite != null)
		{
			// Example at per 0.75: the progress is (0.75 − 0.5) / 0.5 = 0.5, the period is 0.3 ×
			// 0.5 + 0.7 = 0.85 s, and alpha = sin(π × phase) × 0.5, where phase is elapsed time
			// modulo 0.85 divided by 0.85. At per 1 the progress is 1 and the period is 0.3 s.
			if(per >= ANGER_GAUGE_EFFECT_START_PERCENTAGE)
			{
				this.m_AngerEffectProcTime += sysTimerManager.DeltaTime;

				float addingProcessPercentage = (per - ANGER_GAUGE_EFFECT_START_PERCENTAGE) / ANGER_GAUGE_EFFECT_START_PERCENTAGE;

				float effectTimeMax = ANGER_GAUGE_EFFECT_TIME_MAX;
				float effectTimeMin = ANGER_GAUGE_EFFECT_TIME_MIN;

				if(per >= 1.0f)
				{
					effectTimeMax = ANGER_GAUGE_EFFECT_TIME_ON_ACTION;
				}
				else
				{
					effectTimeMax = (1.0f - effectTimeMin) * (1.0f - addingProcessPercentage) + effectTimeMin;
				}

				var effecTimeRate = this.m_AngerEffectProcTime % effectTimeMax;
				
				var	timer = (effecTimeRate / effectTimeMax);
				var rad   = timer * Mathf.PI;
				var alpha = Mathf.Sin(rad);

				var resultAlpha = alpha * addingProcessPercentage;

				// Uses last frame's alpha: once the glow has passed 0.225, the value is remapped
				// to 0.75 × a + 0.25, so it no longer fades fully out between pulses.
				if(this.m_AngerBarEffectSprite.alpha >= 0.225f)
				{
					resultAlpha = (1.0f - ANGER_GAUGE_EFFECT_ALPHA_MIN) * resultAlpha + ANGER_GAUGE_EFFECT_ALPHA_MIN;
				}

				this.m_AngerBarEffectSprite.alpha = resultAlpha;
			}
			else
			{
				// Below half the gauge the pulse timer restarts and the glow is hidden.
				this.m_AngerEffectProcTime = 0f;
				this.m_AngerBarEffectSprite.alpha = 0f;
			}
		}
		this.SetAngerBarScale(per);
	}
	//!	怒りゲージ.
	private GameObject m_AngerBarRoot;
	private UISprite m_AngerBarSprite;
	private UISprite m_AngerBarEffectSprite;
	private UISprite m_AngerLockSprite;

	protected override void AttackProjectile(appObject.AttackInfo attakInfo, appSpecialParam.Attack special, appObject.AttackParam atkParam, GameObject attach, Vector3 pos, Vector3 target, sysHitController.Result hitResult)
	{
		base.AttackProjectile(attakInfo, special, atkParam, attach, pos, target, hitResult);
		// Records the projectile that the base attack just created, so the boss can later redirect
		// or kill it.
		if(this.projectile != null)
		{
			m_ProjectileList.Add(this.projectile);
		}
	}

	#region REGION : カメラサポート
	/// <summary>
	/// Boss cameras are disabled during a cut-in camera, and whenever the boss has no element,
	/// stage setting or team, or belongs to a non-local team.
	/// </summary>
	protected bool IsDisableCamera()
	{
		if (CameraOperator.GetCamera<appStageCameraCutin>() != null)
		{
			return true;
		}

		if (this.bossElem == null)
		{
			return true;//カメラの設定がない safe
		}

		appStageSetting stage = this.bossElem.GetStageSetting();
		if (stage == null)
		{
			return true;//カメラの設定がない safe
		}

		appTeam team = stage.GetTeam();
		if(team == null)
		{
			return true;//カメラの設定がない safe
		}

		if(team.isLocal == false)
		{
			return true;//カメラの設定がない safe
		}
		return false;
	}

	public enum BossCameraType
	{
		FOCUS = 0,
		DIZZY,
		ANGER,
		BERSERK,

		NUM,
	}

	/// <summary>
	/// Builds the camera for the requested state from the element's parameters; missing or disabled
	/// parameters push nothing. Any boss camera already active is popped first so only one is
	/// stacked, and lens shift is locked before the push.
	/// </summary>
	public void CameraPush(BossCameraType type)
	{
		if(this.IsDisableCamera() == true)
		{
			return;//カメラの設定がないぜ
		}

		sysCameraBase cam = null;

		appBossElement.StageCameraBossParam param = null ;

		switch( type )
		{
			case BossCameraType.FOCUS :
				param = this.bossElem.CameraParamFocus;
				if(param == null || param.IsDisable)
				{
					return;
				}
				cam = new appStageCameraBossFocus("focus", this, param);
				break;
			case BossCameraType.DIZZY :
				param = this.bossElem.CameraParamDizzy;
				if(param == null || param.IsDisable)
				{
					return;
				}
				cam = new appStageCameraBossDizzy("dizzy", this, param);
				break;
			case BossCameraType.ANGER :
				param = this.bossElem.CameraParamAnger;
				if(param == null || param.IsDisable)
				{
					return;
				}
				cam = new appStageCameraBossAnger("anger", this, param);
				break;
			case BossCameraType.BERSERK :
				param = this.bossElem.CameraParamBerserk;
				if(param == null || param.IsDisable)
				{
					return;
				}
				cam = new appStageCameraBossBerserk("berserk", this, param);
				break;
			default :
				return;//冒険しない
		}

		//誰か、フォーカス中なのか遺憾
		if( CameraOperator.GetCamera<appStageCameraBossFocus >() != null ||
		    CameraOperator.GetCamera<appStageCameraBossDizzy >() != null ||
		    CameraOperator.GetCamera<appStageCameraBossAnger >() != null ||
		    CameraOperator.GetCamera<appStageCameraBossBerserk >() != null)
		{
			CameraOperator.PopCamera(false);
		}
		CameraOperator.LockLensShift();
		CameraOperator.PushCamera( false, cam ) ;
	}

	/// <summary>
	/// Pops and unlocks lens shift only when a camera of the requested kind is currently
	/// registered.
	/// </summary>
	public void CameraPop(BossCameraType type)
	{
		sysCameraBase cam = null;
		switch(type)
		{
			case BossCameraType.FOCUS:
				cam = CameraOperator.GetCamera<appStageCameraBossFocus>();
				break;
			case BossCameraType.DIZZY:
				cam = CameraOperator.GetCamera<appStageCameraBossDizzy>();
				break;
			case BossCameraType.ANGER :
				cam = CameraOperator.GetCamera<appStageCameraBossAnger>();
				break;
			case BossCameraType.BERSERK :
				cam = CameraOperator.GetCamera<appStageCameraBossBerserk>();
				break;
			default :
				return;//冒険しない
		}
		if(cam != null)
		{
			CameraOperator.PopCamera( true ) ;
			CameraOperator.UnlockLensShift();
		}
	}

    //ボスフォーカルのスクリプトから適用
	public virtual void CameraPushFocus()
	{
		// The push/pop pairs for focus, dizzy, anger and berserk below are virtual entry points
		// that subclasses can override.
		this.CameraPush(BossCameraType.FOCUS);
	}
	public virtual void CameraPopFocus()
	{
		this.CameraPop(BossCameraType.FOCUS);
	}

	//めまいのスクリプト
	public virtual void CameraPushDizzy()
	{
		this.CameraPush(BossCameraType.DIZZY);
	}
	public virtual void CameraPopDizzy()
	{
		this.CameraPop(BossCameraType.DIZZY);
	}

	//怒り状態のスクリプト
	public virtual void CameraPushAnger()
	{
		//怒りステージここから.
		this.CameraPush(BossCameraType.ANGER);
	}
	public virtual void CameraPopAnger()
	{
		//怒りステージ終わり.
		this.CameraPop(BossCameraType.ANGER);
	}

	//暴走状態のスクリプト
	public virtual void CameraPushBerserk()
	{
		this.CameraPush(BossCameraType.BERSERK);
	}
	public virtual void CameraPopBerserk()
	{
		this.CameraPop(BossCameraType.BERSERK);
	}
	#endregion

	/// <summary>
	/// バトルモードを変更する
	/// </summary>
	/// <param name="nextMode"></param>
	public void ChangeBattleMode(string nextMode)
	{
		// Switches mode with no flip and no angle offset while keeping the current gravity state.
		this.ChangeBattleMode(nextMode, false, 0f, GetFall());

	}
	public void ChangeBattleMode(string nextMode, bool isFlipHH, float angleOffset, bool isFall)
	{
		// Null becomes empty, so IsDefaultBattleMode and GetPlayAnimKey see the default mode.
		if(string.IsNullOrEmpty(nextMode))
		{
			nextMode = string.Empty;
		}
		this.m_BattleMode = nextMode;
		this.m_BattleModeDispFlipHH = isFlipHH;
		this.m_BattleModeAngleOffset = angleOffset;

		SetFall(isFall);
	}

	/// <summary>
	/// These overloads change only the display flip, angle offset or gravity, leaving the mode
	/// string as it is.
	/// </summary>
	public void SetBattleModeParam(bool isFlipHH)
	{
		this.m_BattleModeDispFlipHH = isFlipHH;
	}
	public void SetBattleModeParam(float angleOffset)
	{
		this.m_BattleModeAngleOffset = angleOffset;
	}
	public void SetBattleModeParam(bool isFlipHH, float angleOffset)
	{
		this.m_BattleModeDispFlipHH = isFlipHH;
		this.m_BattleModeAngleOffset = angleOffset;
	}
	public void SetBattleModeParam(bool isFlipHH, float angleOffset, bool isFall)
	{
		this.m_BattleModeDispFlipHH = isFlipHH;
		this.m_BattleModeAngleOffset = angleOffset;
		SetFall(isFall);
	}

	//!	ロマ子だけ
	private bool m_BattleModeDispFlipHH = false;
	private float m_BattleModeAngleOffset = 0f;

	/// プレイヤーに与えたダメージを加算
	/// <param name="damageValue">与えたダメージ</param>
	public void AddSendDamageSum(float damageValue)
	{
		// Adds to the running sent-damage total read through SendDamageSum and
		// SendDamageSumCurrentAction.
		this.m_SendDamageSum += damageValue;
	}

	/// プレイヤーに与えたガードダメージを加算
	/// <param name="damageValue">与えたガードダメージ</param>
	public void AddSendGuardDamageSum(float damageValue)
	{
		this.m_SendGuardDamageSum += damageValue;
	}

	/// プレイヤーに与えたジャストガードダメージを加算
	/// <param name="damageValue">与えたジャストガードダメージ</param>
	public void AddSendJustGuardDamageSum(float damageValue)
	{
		this.m_SendJustGuardDamageSum += damageValue;
	}

	//!	そんざいだけ
	bool m_IsConditionDamaged = false;
	//!	ゲッター
	public bool IsConditionDamaged
	{
		get
		{
			return m_IsConditionDamaged;
		}
		set
		{
			m_IsConditionDamaged = value;
		}
	}

	/// <summary>
	/// Attack id shared by the anger loop, IsSyncAction and IsAngerOn: anger needs an attack
	/// parameter under this id, and ATTACK is synced while this id is set.
	/// </summary>
	private readonly string SYNC_ATTACKID_ZAKO = "attackSync";

	public override void OnGambitEvent(appGambitCommand.Type gambitType)
	{
		// Gambit events are ignored while a synced action runs, so they cannot interrupt it.
		if(m_Action != null && m_Action.current != null && IsSyncAction(m_Action.current.type))
		{
			return;
		}

		base.OnGambitEvent(gambitType);
	}

	/// <summary>
	/// ボスの AI
	/// そのうち、派生クラスへ移動する
	/// とりあえず同盟クラスからここに来てね
	/// </summary>
	protected override void UpdateAi()
	{
		// Inactive, hidden or sleeping bosses run no AI. Otherwise dizzy beats anger and anger
		// beats berserk; the default AI runs only while the boss neither has the DIZZY condition
		// nor is in a dizzy on/off action.
		if (this.m_Element.IsActive() == false || this.isEnableDisp == false || this.m_Element.IsOption(appObjectElement.OPTION_SLEEP) == true) {
			return ;
		}

		// デフォルト以外
		if (IsDizzyOn())
		{
			UpdateAiDizzy();
		}
		else if (IsAngerOn())
		{
			UpdateAiAnger();
		}
		else if (IsBerserkOn())
		{
			UpdateAiBerserk();
		}
		else if (!this.condition.HasType(appCondition.Type.DIZZY) && 
		         this.action.current.type != (int)appCharaAction.Type.DIZZY_ON &&
		         this.action.current.type != (int)appCharaAction.Type.DIZZY_OFF)
		{
			// 通常のAIを実行するときここにくる
			UpdateAiDefault();
		}
	}
	
	/// <summary>
	/// ボスのデフォルトActionが空いていれば、appEmGambitを進める
	/// 基本的に基点クラスですべて進めるか、またはこちらの命令次第です
	/// </summary>
	protected virtual void UpdateAiDefault()
	{
		// Also skips the base AI while a synced action is current.
		if (IsSyncAction(m_Action.current.type))
		{
			return;
		}
		base.UpdateAi();
	}
	
	/// <summary>
	/// ボスの Anger状態の動作を定義
	/// 基本的に親タスクのappCharaBossがよばれます
	/// </summary>
	protected virtual void UpdateAiAnger()
	{
		// The base AI runs first, then one phase step: in NUT the phase moves to ACT, ACT sets the
		// sync attack id and requests ATTACK, and a return to NUT starts the cycle again.
		base.UpdateAi();

		//怒りの一定間隔で配置されたアクションのエントリーポイント
		switch (m_AngAtkPhase)
		{
			case AngerAtkPhase.PRE_NUT_WAIT:
				if (this.GetActionType() == (int)appBossAction.Type.NUT)
				{
					//NUTモーション中は待機，NUT行動になった時点でフェーズを始める
					m_AngAtkPhase = AngerAtkPhase.ACT;
				}
				break;
			case AngerAtkPhase.ACT:
				m_Element.SetAttackId(SYNC_ATTACKID_ZAKO);
				this.RequestAction((int)appCharaAction.Type.ATTACK);
				m_AngAtkPhase = AngerAtkPhase.ACT_WAIT;
				break;
			case AngerAtkPhase.ACT_WAIT:
				if (this.GetActionType() == (int)appBossAction.Type.NUT)
				{
					//NUTモーション中は待機，NUT行動になった時点でフェーズを始める
					m_AngAtkPhase = AngerAtkPhase.PRE_NUT_WAIT;
				}
				break;
		}

	}

	/// <summary>
	/// ボスの めまい 状態の動作を定義する
	/// </summary>
	protected virtual void UpdateAiDizzy()
	{
		if (!m_Condition.HasType(appCondition.Type.DIZZY))
		{
			// Adds DIZZY only once; the fourth argument scales with dizzyLoopCount, e.g. 3 loops
			// gives 2.1666667 × 3 = 6.5.
			m_Condition.Add(GetIndex(), appCondition.AddMode.ADD, appCondition.Type.DIZZY, 2.1666667f * bossElem.dizzyLoopCount, 1f);
		}
	}
	/// <summary>
	/// ボスの AI 「暴走」を定義
	/// </summary>
	protected virtual void UpdateAiBerserk()
	{
		bool start = false;
		// Berserk starts only from the NUT action and only while PUNISHMENT is absent.
		if (this.GetActionType() == (int)appBossAction.Type.NUT)
		{
			bool isPunishment = (m_Condition.GetParam(appCondition.Type.PUNISHMENT) != null);
			if (isPunishment == false)
			{
				start = true;
			}
		}
		if (start)
		{
			RequestAction((int)appBossAction.Type.BERSERK_START);
		}
	}

	/// <summary>
	/// ボスの Anger 状態に入るかチェック
	/// </summary>
	/// <returns>Anger状態ならば真</returns>
	protected virtual bool IsAngerOn()
	{
		// Anger requires anger to be enabled, an attack parameter under SYNC_ATTACKID_ZAKO, and a
		// full anger gauge.
		if (!bossElem.isEnableAnger)
		{
			return false;	//		怒らないボス
		}
		//攻撃の指定を変更した場合は，GetAttackParamの文字列も変更のこと
		//怒りゲージが満タン，かつ通常攻撃アタックが存在するという意味
		if (GetAttackParam(SYNC_ATTACKID_ZAKO) != null)
		{
			return bossElem.IsAngerMax();
		}
		return false;
	}

	/// <summary>
	/// ボスの めまい 状態に入るかチェック
	/// </summary>
	/// <returns>めまい 状態ならば真</returns>
	protected virtual bool IsDizzyOn()
	{
		// Unlike anger and berserk, dizzy has no enable flag here; a full dizzy gauge is enough.
		return bossElem.IsDizzyMax();
	}

	/// <summary>
	/// ボスの 暴走 状態に入るかチェック
	/// </summary>
	/// <returns>暴走 状態ならば真</returns>
	protected virtual bool IsBerserkOn()
	{
		if (!bossElem.isEnableBerserk)
		{
			return false;//暴走しないボスです
		}
		return bossElem.IsBerserkMax();
	}

	protected override void _AiEscape()
	{
		// Escaping bosses always head right, dashing when the AI is ESCAPE_DASH and walking
		// otherwise.
		if( this.m_Ai == appCharaEnemy.Ai.ESCAPE_DASH ){
			this.m_Element.SetOperationType( appObject.OperationType.DASH_RIGHT ) ;
		}
		else {
			this.m_Element.SetOperationType( appObject.OperationType.MOVE_RIGHT ) ;
		}
	}
}

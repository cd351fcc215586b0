/*
 * Implements three boss actions driven once per frame by an action controller: an anger sequence,
 * a phased attack and a back step. The attack action steps through named animation phases (start,
 * ready, fire, finish, end and their loops), skipping phases that are disabled or have no
 * animation, and holding loop phases until a timer runs out. When no phase is left it requests
 * SERIAL_NUT or the neutral action. The anger action reuses the attack set-up in OnBegin but
 * replaces Update with a step machine kept in boss.AngerStep: it runs queued previous actions
 * filtered by battle mode, then a main action, then requests NUT. The back step action plays a
 * start animation, then launches the boss rightward with computed speeds until it reaches a target
 * x, hits a wall or lands, and ends with a closing animation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using UnityEngine;

/**
 * ボスの怒りアクション.
 */
public class appBossAction_Anger : appBossAction_Attack
{
	/// <summary>
	/// Goes through the (name, owner) attack constructor, so this action registers with type
	/// ATTACK01 under the name "anger".
	/// </summary>
	public appBossAction_Anger(appChara owner) : base("anger", owner)
	{}

	/**
	 * 初期化.
	 */
	public override bool Initialize(sysActionController controller)
	{
		if (!base.Initialize(controller))
		{
			return false;
		}
		return true;
	}
	
	/**
	 * 解放.
	 */
	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// Name of the action requested after the previous-action list is used up; when null or empty
	/// nothing is requested, but the step still moves to END.
	/// </summary>
	private string mainAction;
	/// <summary>
	/// Index of the next previousActions entry to examine; it is reset to 0 only when OnBegin finds
	/// anger parameters.
	/// </summary>
	private int calledPreActIndex;

	/// <summary>
	/// OnBegin replaces this with a copy of the table's list, so entries can be stepped through
	/// without touching the table data.
	/// </summary>
	private List<appBossAction_Serial.PreviousActionInfo> previousActions = new List<appBossAction_Serial.PreviousActionInfo>();

	/// <summary>
	/// Requests the main action, posts the anger message to the game view and pushes the anger
	/// camera. In every case it then sets AngerStep to END, so the next Update pops the camera and
	/// requests NUT.
	/// </summary>
	private void ExecuteMainAction()
	{
		if(!String.IsNullOrEmpty(mainAction))
		{
			this.bossActGrp.RequestActionByName(mainAction);
			
			// When the main game view is absent, the multi view is looked up instead. Its result
			// goes into the same variable, so that view type must be usable as an appGameMainView.
			appGameMainView gameMainView = sysSceneManager.instance.current.viewController.GetCurrentLayer().GetView<appGameMainView>();
			if(gameMainView == null)
			{
				// 挑戦モード用
				gameMainView = sysSceneManager.instance.current.viewController.GetCurrentLayer().GetView<appGameMultiView>();
			}
			
			if(gameMainView != null)
			{
				string msg = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "BossAction", "anger");
				gameMainView.CreatePlayLogBoss(2.0f, msg);
			}

			if(this.boss != null)
			{
				this.boss.CameraPushAnger();
			}
		}
		this.boss.AngerStep = appCharaBoss.ANGER_STEP.END;
	}
	
	/**
	 * 更新.
	 */
	public override void Update()
	{
		// base.Update is not called, so the attack phase timing and its automatic end request
		// never run here; the AngerStep switch below decides when the action finishes.
		this.UpdateActionHelp();
		this.UpdateAdditionalProcess();

		// 怒り中の攻撃は怒りゲージを減らさない.
		this.boss.bossElem.ResetAngerValueOnly();

		// AngerStep lives on the boss rather than in this action. END resets it to START, and that
		// is the state the next anger sequence starts from.
		switch(this.boss.AngerStep)
		{
			case appCharaBoss.ANGER_STEP.START:
			{
				bool isExistAction = true;
				// Skips entries whose mode condition fails and stops on the first usable one.
				// Running off the end, or meeting an entry with an empty name, ends the list, and
				// later entries are never reached. Example: entries A (mode check, target X) and B
				// (no check) with the boss in mode Y: A is skipped, the index becomes 1 and B is
				// chosen.
				while(true)
				{
					if(this.calledPreActIndex >= this.previousActions.Count)
					{
						isExistAction = false;
						break;
					}

					if(String.IsNullOrEmpty(this.previousActions[calledPreActIndex].ActionName))
					{
						isExistAction = false;
						break;
					}

					if(this.previousActions[calledPreActIndex].IsCheckMode == false)
					{
						// モードチェックがないのでブレイク
						break;
					}
					
					// IsResultNot inverts the test: when false the entry runs only if the battle
					// mode equals TargetMode, and when true only if it differs.
					if(this.previousActions[calledPreActIndex].IsResultNot == false)
					{
						// 条件通りのモードならブレイク
						if(this.boss.CurrentBattleMode == this.previousActions[calledPreActIndex].TargetMode)
						{
							break;
						}
					}
					else
					{
						// 条件外のモードならブレイク
						if(this.boss.CurrentBattleMode != this.previousActions[calledPreActIndex].TargetMode)
						{
							break;
						}
					}

					// 条件を満たしてないのでスキップして次のアクションへ
					++this.calledPreActIndex;
				}
				
				// The index moves past the requested entry. If that was the last one, the step
				// becomes MAIN rather than WAIT. With two entries: the first START requests entry
				// 0 and goes to WAIT; the next START requests entry 1, the index reaches 2 ==
				// Count, and the step becomes MAIN.
				if(isExistAction == true)
				{
					this.bossActGrp.RequestActionByName(this.previousActions[this.calledPreActIndex].ActionName);

					++this.calledPreActIndex;

					this.boss.AngerStep = appCharaBoss.ANGER_STEP.WAIT;

					if(this.calledPreActIndex >= this.previousActions.Count)
					{
						this.boss.AngerStep = appCharaBoss.ANGER_STEP.MAIN;
					}
				}
				else
				{
					ExecuteMainAction();
				}
			}
			break;
			case appCharaBoss.ANGER_STEP.WAIT:
			{
				// Waits until this anger action is again the group's current action, then looks
				// for the next queued entry.
				if (this.bossActGrp.action.current == this)
				{
					this.boss.AngerStep = appCharaBoss.ANGER_STEP.START;
				}
			}
			break;

			case appCharaBoss.ANGER_STEP.MAIN:
			{
				// The main action also waits until this action is current again, so it never
				// overlaps the last queued action.
				if (this.bossActGrp.action.current == this)
				{
					ExecuteMainAction();
				}
			}
			break;
			case appCharaBoss.ANGER_STEP.END:
			{
				// Pops the camera state pushed in ExecuteMainAction before handing over to NUT.
				if(this.boss != null)
				{
					this.boss.CameraPopAnger();
				}
				
				this.m_Owner.RequestAction(appBossAction.Type.NUT);
				
				this.boss.AngerStep = appCharaBoss.ANGER_STEP.START;
				break;
			}
		}
	}
	
	/**
	 * このアクションに切り替え可能か?
	 * actionTypeの専用で処理を記述すること.
	 */
	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		// Refuses the change when the boss is not angry and a PUNISHMENT condition parameter
		// exists.
		if (!base.IsActionChangeFrom(actionType))
		{
			return false;
		}

		// 怒っている最中でなく、パニッシュ中だったら変更不可能.
		if (!this.boss.isAnger && (this.m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null))
		{
			return false;
		}
		return true;
	}
	
	/**
	 * アクション開始.
	 */
	public override void OnBegin()
	{
		// BerserkReset runs before the attack set-up in base.OnBegin, which chooses the first
		// phase, plays its animation and sets the countdown.
		this.boss.BerserkReset();
		base.OnBegin();

		appBossActionWorkInfo actionTableWork = this.GetWork() as appBossActionWorkInfo;
		if(actionTableWork != null)
		{
			appBossActionWorkInfoParam.AngerParam angerParam = actionTableWork.actParam as appBossActionWorkInfoParam.AngerParam;
			
			if(angerParam != null && angerParam.angerParam != null)
			{
				{
					// When the work or its anger parameters are missing, the list, the index and
					// mainAction keep what the previous begin left.
					this.previousActions.Clear();
					this.previousActions = new List<appBossAction_Serial.PreviousActionInfo>(angerParam.angerParam.previousActions);
					this.calledPreActIndex = 0;
					this.mainAction = angerParam.angerParam.mainAction;
				}
			}
		}

		// Set on every begin, whether or not anger parameters were found.
		this.boss.AngerTimer = 15.0f;
	}

	/**
	 * アクション終了.
	 */
	public override void OnEnd()
	{
		base.OnEnd();
	}
}

/**
 * ボスの攻撃アクション.
 */
public class appBossAction_Attack : appBossAction
{
	// アクションアニメ識別子
	public enum Phase
	{
		/// <summary>
		/// The integer values index ANIM_SURFIX and NORMALBOSS_ANIM_SURFIX, which both have ten
		/// entries for Start through OnlyOne. The order must therefore match those arrays, and
		/// OnBegin also relies on it when it subtracts one from dstPhase.
		/// </summary>
		Start = 0,     // 攻撃開始
		StartLoop,     // 攻撃中

		Ready,         // 射撃発射準備
		ReadyLoop,     // 射撃発射準備中

		Fire,          // 射撃発射
		FireLoop,      // 攻撃中

		End,           // 攻撃終了
		Finish,        // 攻撃終了
		FinishLoop,    // 攻撃終了中

		OnlyOne,       // 単発

		MAX
	};

	// 遷移
	private Dictionary<Phase, OnChangePhase> m_ChangePhaseCallbackDictionary = new Dictionary<Phase, OnChangePhase>();
	/// <summary>
	/// Callbacks are stored per phase and invoked from ChangePhase after the new phase and its
	/// timer are set, before that phase's animation is played.
	/// </summary>
	public delegate void OnChangePhase();

	// 飛ばすアニメフェーズ
	private List<Phase> m_DisablePhaseList = new List<Phase>();

	// アニメーサフィックス
	private readonly string[] ANIM_SURFIX =
	{
		"_start",
		"_start_loop",
		"_ready",
		"_ready_loop",
		"_fire",
		"_fire_loop",
		"_end",
		"_finish",
		"_finish_loop",
		string.Empty,
	};

	// [中ボス用キャラ] アニメーサフィックス
	private readonly string[] NORMALBOSS_ANIM_SURFIX =
	{
		"",
		"_loop",
		"",
		"",
		"_attack_start",
		"_attack_loop",
		"_attack_end",
		"_attack_finish",
		"_attack_finish_loop",
		string.Empty,
	};

	/**
     * コンストラクタ.
     */
	public appBossAction_Attack(appChara owner) : base("attack", appBossAction.Type.ATTACK01, owner) { }
	/// <summary>
	/// Defaults the type to ATTACK01.
	/// </summary>
	public appBossAction_Attack(string name, appChara owner) : base(name, appBossAction.Type.ATTACK01, owner) { }
	public appBossAction_Attack(string name, appBossAction.Type type, appChara owner) : base(name, type, owner) { }
	
	// フェーズ
	private Phase m_Phase;
	public Phase phase{ get { return this.m_Phase; } }

	// 次の攻撃アクションにする際の補間アニメに切り替わる判定を持つか?
	private bool m_NxtLerp;
	/// <summary>
	/// Exposes m_NxtLerp, which OnBegin reads from work.isNxtLerp.
	/// </summary>
	protected bool nxtSerial { get { return this.m_NxtLerp; } }

	// 連続攻撃か?
	private bool m_IsSerial;

	/// <summary>
	/// Adds the boss's GetExperienceDeltaTime each Update, and returns to 0 in ChangePhase and
	/// OnEnd.
	/// </summary>
	protected float m_PhaseElapse = 0.0f;
	public float phaseElapse { get { return this.m_PhaseElapse; } }

	/// <summary>
	/// Copied from the matching loop time whenever a loop phase is entered. A loop phase cannot end
	/// before the elapsed time reaches it.
	/// </summary>
	protected float m_PhaseMaxTime;
	protected float m_StartLoopTime;
	protected float m_ReadyLoopTime;
	protected float m_FireLoopTime;
	protected float m_FinishLoopTime;

	/// <summary>
	/// Adds only new keys; a duplicate logs an error and the existing callback stays.
	/// </summary>
	public void AddCallbackChangePhase(Phase key, OnChangePhase callback)
	{
		if (this.m_ChangePhaseCallbackDictionary.ContainsKey(key))
		{
			appDebugMenu.LogError("攻撃アクションでのフェーズ変更コールバックの設定時に、既にあるキーに設定を行おうとしています。\n今回の設定は破棄され、既にあるコールバックが残ります。\nコールバックの変更は SetCallbackChangePhase を呼んでください。");
			return;
		}

		this.m_ChangePhaseCallbackDictionary.Add(key, callback);
	}
	
	/// <summary>
	/// Replaces only existing keys; an unknown key logs an error and nothing is added.
	/// </summary>
	public void SetCallbackChangePhase(Phase key, OnChangePhase callback)
	{
		if (!this.m_ChangePhaseCallbackDictionary.ContainsKey(key))
		{
			appDebugMenu.LogError("攻撃アクションでのフェーズ変更コールバックの設定時に、存在しないキーのコールバック変更を行おうとしています。\nSetCallbackChangePhase はコールバック変更のみに使用してください。");
			return;
		}

		this.m_ChangePhaseCallbackDictionary[key] = callback;
	}
	
	/// <summary>
	/// Removing a key that is not present does nothing.
	/// </summary>
	public void RemoveCallbackChangePhase(Phase key)
	{
		if (!this.m_ChangePhaseCallbackDictionary.ContainsKey(key))
		{
			return;
		}

		this.m_ChangePhaseCallbackDictionary.Remove(key);
	}

	/**
	 * 初期化.
	 */
	public override bool Initialize(sysActionController controller)
	{
		if(!base.Initialize(controller))
		{
			return false;
		}

		this.ResetDoneAddProcessTypes();

		return true;
	}
	
	/**
	 * 解放.
	 */
	public override void Release()
	{
		base.Release ();
	}

	/**
	 * 更新.
	 */
	public override void Update()
	{
		// Once the current phase's animation counts as finished, UpdatePhase either starts the
		// next phase (returns false) or reports that nothing is left (returns true). In the second
		// case the action hands off to SERIAL_NUT, carrying m_NxtLerp, or to neutral.
		base.Update();

		this.m_PhaseElapse += this.boss.GetExperienceDeltaTime();

		if(this.IsAnimEnd() && this.UpdatePhase())
		{
			if(this.m_IsSerial)
			{
				this.m_Owner.RequestAction(appBossAction.Type.SERIAL_NUT, new ToNutInfo(this.m_NxtLerp));
			}
			else
			{
				this.boss.RequestActionNeutral();
			}
			return;
		}
	}


	/// <summary>
	/// Loop phases need both the owner's animation end and the phase timer. Example: FireLoop with
	/// m_PhaseMaxTime 3.0 and 2.5 elapsed returns false even if the animation has ended.
	/// </summary>
	protected virtual bool IsAnimEnd()
	{
		if (appBossActionUtil.IsLoopPhase(this.m_Phase))
		{
			return this.m_Owner.IsAnimEnd() && (this.m_PhaseElapse >= this.m_PhaseMaxTime);
		}

		return this.m_Owner.IsAnimEnd();
	}

	/// <summary>
	/// The disable list comes from the action parameters loaded in OnBegin.
	/// </summary>
	protected bool IsEnablePhase(Phase phase)
	{
		if (this.m_DisablePhaseList.Contains(phase))
		{
			return false;
		}

		return true;
	}
	
	/**
	 * フェーズ更新.
	 */
	protected virtual bool UpdatePhase()
	{
		// Each case tries the following phases in a fixed order, and the first one that is enabled
		// and has an animation wins. End is tried after Finish and FinishLoop, and End has no case
		// of its own, so it falls to default and finishes the action. ReadyLoop is reachable only
		// through Ready.
		switch (this.m_Phase)
		{
			case Phase.Start:
				if (IsEnablePhase(Phase.StartLoop) && this.HaveAnim(Phase.StartLoop))
				{
					this.ChangePhase(Phase.StartLoop);
				}
				else if (IsEnablePhase(Phase.Ready) && this.HaveAnim(Phase.Ready))
				{
					this.ChangePhase(Phase.Ready);
				}
				else if (IsEnablePhase(Phase.Fire) && this.HaveAnim(Phase.Fire))
				{
					this.ChangePhase(Phase.Fire);
				}
				else if (IsEnablePhase(Phase.FireLoop) && this.HaveAnim(Phase.FireLoop))
				{
					this.ChangePhase(Phase.FireLoop);
				}
				else if (IsEnablePhase(Phase.Finish) && this.HaveAnim(Phase.Finish))
				{
					this.ChangePhase(Phase.Finish);
				}
				else if (IsEnablePhase(Phase.FinishLoop) && this.HaveAnim(Phase.FinishLoop))
				{
					this.ChangePhase(Phase.FinishLoop);
				}
				else if (IsEnablePhase(Phase.End) && this.HaveAnim(Phase.End))
				{
					this.ChangePhase(Phase.End);
				}
				else
				{
					return true;
				}
				break;

			case Phase.Ready:
				if (IsEnablePhase(Phase.ReadyLoop) && this.HaveAnim(Phase.ReadyLoop))
				{
					this.ChangePhase(Phase.ReadyLoop);
				}
				else if (IsEnablePhase(Phase.Fire) && this.HaveAnim(Phase.Fire))
				{
					this.ChangePhase(Phase.Fire);
				}
				else if (IsEnablePhase(Phase.FireLoop) && this.HaveAnim(Phase.FireLoop))
				{
					this.ChangePhase(Phase.FireLoop);
				}
				else if (IsEnablePhase(Phase.Finish) && this.HaveAnim(Phase.Finish))
				{
					this.ChangePhase(Phase.Finish);
				}
				else if (IsEnablePhase(Phase.FinishLoop) && this.HaveAnim(Phase.FinishLoop))
				{
					this.ChangePhase(Phase.FinishLoop);
				}
				else if (IsEnablePhase(Phase.End) && this.HaveAnim(Phase.End))
				{
					this.ChangePhase(Phase.End);
				}
				else
				{
					return true;
				}
				break;

			case Phase.Fire:
				// With the next-lerp flag set, the action ends right after Fire, skipping its
				// loop, finish and end phases.
				if (this.m_NxtLerp)
				{
					return true;
				}

				if (IsEnablePhase(Phase.FireLoop) && this.HaveAnim(Phase.FireLoop))
				{
					this.ChangePhase(Phase.FireLoop);
				}
				else if (IsEnablePhase(Phase.Finish) && this.HaveAnim(Phase.Finish))
				{
					this.ChangePhase(Phase.Finish);
				}
				else if (IsEnablePhase(Phase.FinishLoop) && this.HaveAnim(Phase.FinishLoop))
				{
					this.ChangePhase(Phase.FinishLoop);
				}
				else if (IsEnablePhase(Phase.End) && this.HaveAnim(Phase.End))
				{
					this.ChangePhase(Phase.End);
				}
				else
				{
					return true;
				}
				break;

			case Phase.Finish:
				if(IsEnablePhase(Phase.FinishLoop) && this.HaveAnim(Phase.FinishLoop))
				{
					this.ChangePhase(Phase.FinishLoop);
				}
				else if (IsEnablePhase(Phase.End) && this.HaveAnim(Phase.End))
				{
					this.ChangePhase(Phase.End);
				}
				else
				{
					return true;
				}
				break;

			case Phase.StartLoop:
				if (IsEnablePhase(Phase.Ready) && this.HaveAnim(Phase.Ready))
				{
					this.ChangePhase(Phase.Ready);
				}
				else if (IsEnablePhase(Phase.Fire) && this.HaveAnim(Phase.Fire))
				{
					this.ChangePhase(Phase.Fire);
				}
				else if (IsEnablePhase(Phase.FireLoop) && this.HaveAnim(Phase.FireLoop))
				{
					this.ChangePhase(Phase.FireLoop);
				}
				else if (IsEnablePhase(Phase.Finish) && this.HaveAnim(Phase.Finish))
				{
					this.ChangePhase(Phase.Finish);
				}
				else if (IsEnablePhase(Phase.FinishLoop) && this.HaveAnim(Phase.FinishLoop))
				{
					this.ChangePhase(Phase.FinishLoop);
				}
				else if (IsEnablePhase(Phase.End) && this.HaveAnim(Phase.End))
				{
					this.ChangePhase(Phase.End);
				}
				else
				{
					return true;
				}
				break;

			case Phase.ReadyLoop:
				if (IsEnablePhase(Phase.Fire) && this.HaveAnim(Phase.Fire))
				{
					this.ChangePhase(Phase.Fire);
				}
				else if (IsEnablePhase(Phase.FireLoop) && this.HaveAnim(Phase.FireLoop))
				{
					this.ChangePhase(Phase.FireLoop);
				}
				else if (IsEnablePhase(Phase.Finish) && this.HaveAnim(Phase.Finish))
				{
					this.ChangePhase(Phase.Finish);
				}
				else if (IsEnablePhase(Phase.FinishLoop) && this.HaveAnim(Phase.FinishLoop))
				{
					this.ChangePhase(Phase.FinishLoop);
				}
				else if (IsEnablePhase(Phase.End) && this.HaveAnim(Phase.End))
				{
					this.ChangePhase(Phase.End);
				}
				else
				{
					return true;
				}
				break;

			case Phase.FireLoop:
				if(IsEnablePhase(Phase.Finish) && this.HaveAnim(Phase.Finish))
				{
					this.ChangePhase(Phase.Finish);
				}
				else if (IsEnablePhase(Phase.FinishLoop) && this.HaveAnim(Phase.FinishLoop))
				{
					this.ChangePhase(Phase.FinishLoop);
				}
				else if (IsEnablePhase(Phase.End) && this.HaveAnim(Phase.End))
				{
					this.ChangePhase(Phase.End);
				}
				else
				{
					return true;
				}
				break;

			case Phase.FinishLoop:
				if (IsEnablePhase(Phase.End) && this.HaveAnim(Phase.End))
				{
					this.ChangePhase(Phase.End);
				}
				else
				{
					return true;
				}
				break;

			case Phase.OnlyOne:
			default:
				return true;
        }

        // Only reached after a ChangePhase, so the new phase's animation starts the same frame.
        this.PlayAnim(this.m_Phase);

        return false;
	}


	/**
	 * このアクションに切り替え可能か?
	 * actionTypeの専用で処理を記述すること.
	 */
	public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		if (!base.IsActionChangeTo(actionType))
		{
			return false;
		}
		return true;
	}

	/**
	 * このアクションに切り替え可能か?
	 * actionTypeの専用で処理を記述すること.
	 */
	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		if (!base.IsActionChangeFrom(actionType))
		{
			return false;
		}

		// 怒っている最中でなく、パニッシュ中だったら変更不可能.
		if (!boss.isAnger && this.m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null)
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Builds m_AnmName plus the phase suffix. For Fire, it falls back to the bare name when the
	/// suffixed one is missing. For a normal boss with a non-empty alternative suffix, it then
	/// tries that. Example with a base name "atk" for Fire: "atk_fire", then "atk", then
	/// "atk_attack_start". str holds the last name tried even when the result is false; MAX yields
	/// an empty name and false.
	/// </summary>
	protected bool SetAnimNameInThisPhase(out string str, Phase phase_org)
	{
		bool isHaveAnim = false;

		if (phase_org != Phase.MAX)
		{
			int phase = (int)phase_org;
			str = this.m_AnmName + ANIM_SURFIX[phase];

			// Fireが無い場合はサフィックス無しの名前を使う
			if (phase_org == Phase.Fire && !this.m_Owner.HasAnim(str))
			{
				str = this.m_AnmName;
			}

			isHaveAnim = this.m_Owner.HasAnim(str);

			// [中ボス用キャラ] Anim設定
			if (!isHaveAnim && boss.isNormalBoss && !string.IsNullOrEmpty(NORMALBOSS_ANIM_SURFIX[phase]))
			{
				str = this.m_AnmName + NORMALBOSS_ANIM_SURFIX[phase];
				isHaveAnim = this.m_Owner.HasAnim(str);
			}
		}
		else
		{
			str = string.Empty;
		}

		return isHaveAnim;
	}

	protected bool HaveAnim(Phase phase)
	{
		string str;
		return SetAnimNameInThisPhase(out str, phase);
	}

	/// <summary>
	/// Does nothing when no animation name resolves, so the previous animation keeps playing.
	/// </summary>
	protected void PlayAnim(Phase phase)
	{
		string str;
		if (this.SetAnimNameInThisPhase(out str, phase))
		{
			this.m_Owner.PlayAnim(str, 1.0f);
		}
	}

	/// <summary>
	/// Non-loop phases leave m_PhaseMaxTime unchanged; IsAnimEnd ignores it for them.
	/// </summary>
	protected void ChangePhase(Phase phase)
	{
		this.m_Phase = phase;

		this.m_PhaseElapse = 0.0f;

		if (appBossActionUtil.IsLoopPhase(phase))
		{
			switch (phase)
			{
				case Phase.StartLoop:
					this.m_PhaseMaxTime = this.m_StartLoopTime;
					break;

				case Phase.ReadyLoop:
					this.m_PhaseMaxTime = this.m_ReadyLoopTime;
					break;

				case Phase.FireLoop:
					this.m_PhaseMaxTime = this.m_FireLoopTime;
					break;

				case Phase.FinishLoop:
					this.m_PhaseMaxTime = this.m_FinishLoopTime;
					break;
			}
		}


		// フェーズ切り替えごとにコールバックを実行
		if(this.m_ChangePhaseCallbackDictionary.Count > 0)
		{
			if(this.m_ChangePhaseCallbackDictionary.ContainsKey(this.m_Phase))
			{
				OnChangePhase callback = this.m_ChangePhaseCallbackDictionary[this.m_Phase];
				if(callback != null)
				{
					callback();
				}
			}
		}
	}

	/**
	 * アクション開始.
	 */
	public override void OnBegin()
	{
		base.OnBegin();

		bool isOwnLerp = false;
		bool isNxtLerp = false;
		bool isSerial = false;
		string lerpAnmName = string.Empty;
		// Used when no work info exists.
		Phase dstPhase = Phase.Fire;

		appBossActionWorkInfo work = this.GetWork() as appBossActionWorkInfo;
		if (work != null)
		{
			isOwnLerp = work.isOwnLerp;
			isNxtLerp = work.isNxtLerp;
			isSerial = work.isSerial;
			lerpAnmName = work.lerpAnmName;
			dstPhase = work.dstPhase;

			// NOTE : 破棄リストにより骨組み攻撃アクションの切り替わり追加させない機能を実装
			if (work.actParam != null && work.actParam.attackDisablePhaseElement != null)
			{
				// The disable list is replaced only when the work carries one; otherwise the
				// previous begin's list stays in effect.
				this.m_DisablePhaseList.Clear();
				this.m_DisablePhaseList.AddRange(work.actParam.attackDisablePhaseElement.DisablePhaseList);
			}
		}

		this.m_NxtLerp = isNxtLerp;
		this.m_IsSerial = isSerial;

		// 中立の動作から派生するとき.
		if (isOwnLerp)
		{
			// Without a lerp animation, the action jumps straight to dstPhase and plays it. With
			// one, the lerp animation plays while the phase is set one step before dstPhase,
			// clamped to Start..FireLoop, and that phase's own animation is not played. Example:
			// dstPhase Fire (4) gives ReadyLoop (3); when the lerp clip and the ReadyLoop timer
			// finish, UpdatePhase tries Fire first. dstPhase End (6) clamps to FireLoop.
			if (string.IsNullOrEmpty(lerpAnmName))
			{
				// 補完アニメーション指定無し.
				this.ChangePhase(dstPhase);
				this.PlayAnim(this.m_Phase);
			}
			else
			{
				// 補完アニメーション指定あり.
				this.m_Owner.PlayAnim(lerpAnmName, 1.0f);
				// 遷移
				this.ChangePhase((Phase)Mathf.Clamp((int)(dstPhase - 1), (int)Phase.Start, (int)Phase.FireLoop));
			}
		}
		else
		{
			// 開始のみ.
			if(IsEnablePhase(Phase.Start) && this.HaveAnim(Phase.Start))
			{
				this.ChangePhase(Phase.Start);
			}
			else if(IsEnablePhase(Phase.Ready) && this.HaveAnim(Phase.Ready))
			{
				this.ChangePhase(Phase.Ready);
			}
			else if (IsEnablePhase(Phase.Fire) && this.HaveAnim(Phase.Fire))
			{
				this.ChangePhase(Phase.Fire);
			}
			else if(IsEnablePhase(Phase.Finish) && this.HaveAnim(Phase.Finish))
			{
				this.ChangePhase(Phase.Finish);
			}
			else
			{
				this.ChangePhase(Phase.OnlyOne);
			}

			this.PlayAnim(this.m_Phase);
		}

		// Reads the length of the owner's animation state current after the plays above.
		this.boss.OverwriteCountdown(this.m_Owner.animation.GetState().length,
										float.MaxValue,
										new Color(1, 0, 0));
	}

	/**
	 * アクション終了.
	 */
	public override void OnEnd()
	{
		// OnEnd puts the phase at End and clears the timer, so a stale loop phase is not carried
		// into the next begin.
		this.m_Phase = Phase.End;

		this.m_PhaseElapse = 0.0f;

		base.OnEnd();
	}

	/**
	 * 終了に必要な情報群.
	 */
	public class ToNutInfo
	{
		/// <summary>
		/// Filled from m_NxtLerp in Update, not from m_IsSerial.
		/// </summary>
		public bool isSerial;	// 派生の再生を連続させるか?

		public ToNutInfo(bool serial)
		{
			this.isSerial = serial;
		}
	}
}

/// <summary>
/// IsLoopPhase is an extension method, so phase.IsLoopPhase() also works; exactly the four *Loop
/// members return true.
/// </summary>
public static class appBossActionUtil
{
	public static bool IsLoopPhase(this appBossAction_Attack.Phase phase)
	{
		if (phase == appBossAction_Attack.Phase.StartLoop
			|| phase == appBossAction_Attack.Phase.ReadyLoop
			|| phase == appBossAction_Attack.Phase.FireLoop
			|| phase == appBossAction_Attack.Phase.FinishLoop)
		{
			return true;
		}

		return false;
	}
}

/**
 * 下がる.
 */
public class appBossAction_BackStep : appBossAction
{
	/// <summary>
	/// MOVE_BEGIN waits for the start clip, MOVE_MAIN moves until arrival, MOVE_END waits for the
	/// end clip and then requests neutral, and NONE does nothing.
	/// </summary>
	private enum Phase
	{
		NONE,			// 無し.
		MOVE_BEGIN,		// 歩行開始.
		MOVE_MAIN,		// 歩行.
		MOVE_END,		// 歩行終了.
	}


	/**
	 * コンストラクタ.
	 */
	public appBossAction_BackStep(appCharaBoss owner) : base("backstep", appBossAction.Type.BACKSTEP, owner) { }

	private Phase m_Phase;

	// 地上へ帰るだけの移動か
	private bool m_IsMoveToAppear;
	
	// 目的地
	private Vector2 m_MoveDstPos = Vector2.zero;
	
	/// <summary>
	/// Loaded from the value list entry "BACKSTEP_BREAK" and passed as the second argument of
	/// SetFowardSpeed every moving frame.
	/// </summary>
	private float BACKSTEP_BREAK;     // ブレーキ

	/// <summary>
	/// Taken from the jump initial velocity when jump parameters exist, otherwise from value-list
	/// speeds. When neither applies, they keep their current values.
	/// </summary>
	private float m_BackSpeed;      // 後退する速さ.
	private float m_UpperSpeed;     // ジャンプ中に上昇する速さ.

	// エディタも込みのアクションの設定値.
	private appBossActionWorkInfoParam.BackStepParam m_ActionParam;

	/**
	 * 初期化.
	 */
	public override bool Initialize(sysActionController controller)
	{
		if (!base.Initialize(controller))
		{
			return false;
		}
		return true;
	}

	/**
	 * 解放.
	 */
	public override void Release()
	{
		base.Release();
	}

	/**
	 * 更新.
	 */
	public override void Update()
	{
		base.Update();

		switch (this.m_Phase)
		{
			// ResetMove each frame keeps the boss still while back_start plays. Calc then
			// recomputes from the position at launch time, and only after that are direction,
			// speeds and the BACK clip applied.
			case Phase.MOVE_BEGIN:
				{
					// 移動リセット.
					this.m_Owner.ResetMove();
					
					// モーション終わっていたら.
					if (this.m_Owner.IsAnimEnd())
					{
						// 計算.
						this.Calc();

						// 右向きでセット.
						this.m_Owner.SetMoveDircRight();
						
						// ブレーキの速度で設定.
						this.m_Owner.SetFowardSpeed(this.m_BackSpeed, BACKSTEP_BREAK);

						// The upward speed is applied once at launch; MOVE_MAIN only reapplies the
						// forward speed.
						this.m_Owner.SetUpperSpeed(m_UpperSpeed);

						this.m_Owner.PlayAnim(appCharaAnim.BACK, 1.0f);

						this.m_Phase = Phase.MOVE_MAIN;
					}
					break;
				}

			case Phase.MOVE_MAIN:
				{
					// Direction and forward speed are reapplied every frame while moving.
					this.m_Owner.SetMoveDircRight();
					
					// ブレーキの速度で設定.
					this.m_Owner.SetFowardSpeed(this.m_BackSpeed, this.BACKSTEP_BREAK);

					bool check = false;
					if (m_IsMoveToAppear)
					{
						// The movement is rightward, so arrival is x reaching the target. Example:
						// target x 10.0, position 9.6 keeps moving; at 10.2 the end clip starts. A
						// wall hit also counts as arrival.
						check = m_Owner.GetPos().x >= m_MoveDstPos.x;

						if (m_Owner.IsWallHitResult())
						{
							check = true;
						}
					}
					else
					{
						// Without an appear-position target, the move ends on landing.
						check = m_Owner.IsFloorHitResult();
					}

					if (check)
					{
						this.m_Phase = Phase.MOVE_END;
						this.m_Owner.PlayAnim("back_end", 1.0f);
					}
				}
				break;
			
			case Phase.MOVE_END:
				{
					// モーション終わっていたら.
					if (this.m_Owner.IsAnimEnd())
					{
						// 中立に戻る.
						this.boss.RequestActionNeutral();
						// NONE stops the neutral request from repeating on later frames.
						this.m_Phase = Phase.NONE;
					}
				}
				break;
		}
	}
	
	/**
	 * このアクションに切り替え可能か?
	 * actionTypeの専用で処理を記述すること.
	 */
	public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		if (!base.IsActionChangeTo(actionType))
		{
			return false;
		}
		return true;
	}

	/**
	 * このアクションに切り替え可能か?
	 * actionTypeの専用で処理を記述すること.
	 */
	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		if (!base.IsActionChangeFrom(actionType))
		{
			return false;
		}

		// 床がなかったら不可能.
		if (!this.m_Owner.IsFloorHitResult())
		{
			return false;
		}

		// 移動停止床なら.
		if (this.m_Owner.GetFloorHitResult().line.IsAttr(sysHitObject.GeoLine.Attr.STOP_MOVE))
		{
			return false;
		}

		return true;
	}

	/**
	 * アクション開始.
	 */
	public override void OnBegin()
	{
		base.OnBegin();

		// 基本的には目的地へ向くアクションだが、
		// 外周りへ戻るためのアクションなので、固定方向を向く.

		if (this.m_Owner.isAlly)
		{
			this.m_Owner.SetDispDircRight();
		}
		else
		{
			this.m_Owner.SetDispDircLeft();
		}

		bool isBegin = true;

		appBossActionWorkInfo actionTableWork = this.GetWork() as appBossActionWorkInfo;
		if (actionTableWork != null)
		{
			// The destination uses the current and appear positions. Jump speeds use gravity's
			// magnitude and the x offset to the appear position (appear.x minus own x).
			appBossActionWorkInfoParam.BackStepParam backStepParam = actionTableWork.actParam as appBossActionWorkInfoParam.BackStepParam;
			if (backStepParam != null)
			{
				// 値設定.
				this.m_ActionParam = backStepParam;

				Vector3 appearPos = this.bossActGrp.appearPos;

				// 目的地を計算.
				this.m_IsMoveToAppear = (backStepParam.targetType == appBossActionWorkInfoParam.TargetType.APPEAR_POS);
				this.m_MoveDstPos = backStepParam.GetDestPos(this.m_Owner.GetPos(), appearPos, this.m_Owner);

				float offsetX = appearPos.x - this.m_Owner.GetPos().x;
				// 速度を計算.
				if (backStepParam.jumpParam != null)
				{
					Vector2 body = backStepParam.GetJumpInitVel(Mathf.Abs(appObject.GRAVITY), offsetX, this.m_Owner);

					// 後退する速さ
					this.m_BackSpeed = body.x;

					// ジャンプ中に上昇する速さ
					this.m_UpperSpeed = body.y;
					
					this.BACKSTEP_BREAK = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_BREAK");
				}

				// When the boss is already within 1.0 of the appear x, it goes straight back to
				// neutral with no clip or effect. Example: appear x 5.0, own x 4.4, offset 0.6.
				if (this.m_IsMoveToAppear)
				{
					// 目的地近かったら抜ける
					if (Mathf.Abs(offsetX) < 1.0f)
					{
						this.boss.RequestActionNeutral();
						this.m_Phase = Phase.NONE;
						isBegin = false;
					}
				}
			}
			else
			{
				// 値設定.
				this.m_BackSpeed = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_SPEED") * 4.0f;
				// Without BackStepParam, the back speed is BACKSTEP_SPEED times 4 and the upper
				// speed BACKSTEP_UPPER times 2. The target flag and destination are not changed in
				// this branch.
				this.m_UpperSpeed = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_UPPER") * 2.0f;

				this.BACKSTEP_BREAK = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_BREAK");
			}
		}

		if (isBegin)
		{
			// 開始..
			this.m_Phase = Phase.MOVE_BEGIN;
			// MOVE_BEGIN waits for this clip to end before launching.
			this.m_Owner.PlayAnim("back_start");

			// VFX : ダッシュ
			this.m_Owner.CreateEffect_Dash("eff_dashA", null, Vector3.right);
		}
	}

	// 計算.
	private void Calc()
	{
		// Repeats OnBegin's destination and speed computation from the current position; without
		// parameters it keeps the existing values.
		if (this.m_ActionParam == null)
		{
			return;
		}

		// 出現位置を取得
		Vector3 appearPos = this.bossActGrp.appearPos;

		// 目的地を計算.
		this.m_IsMoveToAppear = (this.m_ActionParam.targetType == appBossActionWorkInfoParam.TargetType.APPEAR_POS);
		this.m_MoveDstPos = this.m_ActionParam.GetDestPos(this.m_Owner.GetPos(), appearPos, this.m_Owner);
		
		float offsetX = appearPos.x - m_Owner.GetPos().x;
		// 速度を計算.
		if (this.m_ActionParam.jumpParam != null)
		{
			Vector2 body = this.m_ActionParam.GetJumpInitVel(Mathf.Abs(appObject.GRAVITY), offsetX, this.m_Owner);

			// x : 後退する速さ
			this.m_BackSpeed = body.x;
			
			// ジャンプ中に上昇する速さ
			this.m_UpperSpeed = body.y;
			
			this.BACKSTEP_BREAK = appCommon.instance.valueList.GetFieldFloat("BACKSTEP_BREAK");
		}
	}
	
	/**
	 * 他端末へアクションを送信.
	 */
	public override void SendAction()
	{
		// Sends the action type, layer position and facing (true when the display direction's x is
		// positive) to the OTHERS receiver group.
		appBattleEvent.instance.ObjectActionPosDirc(appBattleEvent.ReceiverGroup.OTHERS, this.m_Owner.elementBase, (int)this.actionType, this.m_Owner.GetBaseObjectLayerPos(), this.m_Owner.GetDispDirc().x > 0.0f ? true : false);
	}

}

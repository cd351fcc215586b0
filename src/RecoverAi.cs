/*
 * Runs a boss healing action as a chain of animation phases (start, ready, fire, each with an
 * optional loop, then end). During loop phases the owner heals once per elapsed second, and the
 * new life is sent to the other players. The action cancels if enough damage piles up since it
 * began. OnBegin reads the work parameters, picks the first phase and scales heal and cancel
 * amounts by team size. Update then checks for a cancel, heals, and advances the phase when the
 * animation and loop time are done. When the chain finishes it requests a serial action or
 * neutral.
 */
using UnityEngine;

public class appBossAction_Recover : appBossAction
{
	/// <summary>
	/// Carried with the SERIAL_NUT request when the chain ends; Update fills it from m_NxtLerp.
	/// </summary>
	public class ToNutInfo
	{
		public bool isSerial;

		public ToNutInfo(bool serial)
		{
			isSerial = serial;
		}
	}

	/// <summary>
	/// フェーズ
	/// </summary>
	public enum Phase : int
	{
		Start = 0,      // チャージ1
		StartLoop,      // チャージ1ループ
		Ready,          // チャージ2
		ReadyLoop,      // チャージ2ループ
		Fire,           // リカバー
		FireLoop,       // リカバーループ
		End,            // リカバー最後、攻撃+ニュートラルに行くか、終了か
		OnlyOne,        // 単体アニメーションのみ
		MAX,
	}

	/// <summary>
	/// Both tables are indexed by the Phase value and hold eight entries, Start through OnlyOne, so
	/// MAX must be filtered out before indexing. An empty entry in the normal-boss table means that
	/// phase has no fallback name.
	/// </summary>
	readonly string[] ANIM_SURFIX = { "_start", "_start_loop", "_ready", "_ready_loop", "_fire", "_fire_loop", "_end", "" };
	readonly string[] NORMALBOSS_ANIM_SURFIX = { "", "_loop", "", "", "_attack_start", "_attack_loop", "_attack_end", "" };

	/// <summary>
	/// 現在フェーズ
	/// </summary>
	Phase m_Phase;
	/// <summary>
	/// 行列繋げる発動？
	/// </summary>
	bool m_NxtLerp;
	/// <summary>
	/// 連続して行くか？
	/// </summary>
	bool m_IsSerial;

	// 現在どこまで時間経過してるか
	protected float m_PhaseElapse = 0;
	// 最大どこまで時間経過するか
	protected float m_PhaseMaxTime = 0.0f;
	// ループフェーズそれぞれの最大時間タイマー
	protected float m_StartLoopTime = 0.0f;
	protected float m_ReadyLoopTime = 0.0f;
	protected float m_FireLoopTime = 0.0f;

	// キャンセル状態か
	bool m_damageCanceled = false;
	// 何ダメージたまったらキャンセルすんねんな
	float m_cancelDamageAmount = 0;
	// キャンセル時のアニメーション
	string m_cancelDamageAnimation = "";

	// 開始時のHP
	float chargeStartHitpoint = 0;
	// 現在回復したHP
	float currentRecoverSum = 0;

	// 回復カウント（ループ中1秒ごとに1回回復
	int m_RecoverCount = 0;

	// 回復額
	float m_RecoverAmount = 0;

	public appBossAction_Recover(appChara owner )
		: base( "recover", Type.RECOVER, owner )
	{
	}

	public appBossAction_Recover(string name, appChara owner)
		: base(name, Type.RECOVER, owner)
	{
	}

	protected Phase phase { get { return m_Phase; } }

	protected bool nxtSerial { get { return m_NxtLerp; } }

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

	/// <summary>
	/// 割り込み処理 ダメージたまったらキャンセル
	/// </summary>
	private void CheckCancel()
	{
		//すでにキャンセル中になったら
		if(m_damageCanceled)
		{
			// アニメーションの最後までなったら通常行動に戻す
			if(boss.IsAnimEnd())
			{
				// Once cancelled, healing stops and the action waits for the cancel animation to
				// finish before returning to neutral.
				boss.RequestActionNeutral();
			}
		}
		else
		{
			// A threshold of zero or less turns cancelling off. Damage taken is the start life
			// minus (current life minus healed total), so healing cannot hide damage. Example:
			// start 1000, now 900, healed 200, damage 300; a threshold of 250 cancels.
			if(0 < m_cancelDamageAmount)
			{
				// チャージ開始してから自分の回復量を引く
				float cancelDamageTmp = chargeStartHitpoint - (boss.element.GetLife() - currentRecoverSum);

				// アタックのダメージ幅に達したらキャンセルにするか
				if (m_cancelDamageAmount <= cancelDamageTmp)
				{
					// キャンセルアニメーション
					boss.PlayAnim(m_cancelDamageAnimation, 1.0f);

					// キャンセルフラグオン
					m_damageCanceled = true;
				}
			}
		}
	}

	/// <summary>
	/// The healed total is subtracted in CheckCancel, so every heal must pass through here.
	/// </summary>
	public void AddCurrentRecoverSum(float recoverValue)
	{
		// 累計回復値
		currentRecoverSum += recoverValue;
	}

	public override void Update()
	{
		// This runs before healing, so a heal is already skipped in the frame a cancel triggers.
		CheckCancel();

		base.Update();

		// ループフェーズの時間カウント
		m_PhaseElapse += boss.GetExperienceDeltaTime();

		// ダメージ割り込みかかってなかったら回復する
		if (!m_damageCanceled)
		{
			// ループフェーズか？
			if (m_Phase.IsLoopPhase())
			{
				// 回復はループフェーズごとに1回ずつ回復
				if (m_PhaseElapse >= m_RecoverCount + 1)
				{
					// 回復
					float HP = m_Owner.GetLife();
					// Heals fire when elapsed time reaches count + 1 seconds. Example: elapsed 2.3
					// with count 1 passes (2.3 >= 2), and the count becomes 2, so the next heal
					// waits until 3.0. ChangePhase resets both values on every phase entry.
					float maxHP = m_Owner.GetLifeMax();
					float RecoverLife = m_RecoverAmount;
					// Example: life 950, max 1000, amount 100 gives a heal of 50.
					if (HP + RecoverLife > maxHP)	// 回復した結果HP超えたら
					{
						RecoverLife = maxHP - HP;		// その分の回復成分を殺す
					}

					// 回復値の累計に加算
					AddCurrentRecoverSum(RecoverLife);



					// 通信
					appObjectElement bossElement = appTeamManager.localTeam.stageSetting.GetBossElementCurrent();
					// Other players get the absolute life after this heal, not the heal amount.
					if( bossElement != null ){
						// 他の全員にも通知する。
						appBattleEvent.instance.ObjectMultiLife(	
							appBattleEvent.ReceiverGroup.OTHERS,
							appTeamManager.localPlayer.GetId(),
							bossElement,	// ターゲット
							HP + RecoverLife	// ブロードキャストに合わせるため、１人目の回復量でターゲットの体力を確定させる
						);
					}

					// 回復アナウンス
					m_Owner.SendRecover(appObject.RecoverType.LIFE_FIX, null, RecoverLife);

					// カウント確保
					m_RecoverCount++;

					// HP最大値に達したら終了(上の表示が終了する
					if (HP + RecoverLife >= maxHP)
					{
						// Forcing elapsed time to the maximum ends the loop wait, so the phase
						// advances as soon as the loop animation ends.
						m_PhaseElapse = m_PhaseMaxTime;
					}
				}
			}
		}

		//						                               ループはタメ時間経過になったか
		if (	IsAnimEnd()
			&& UpdatePhase()
		)
		{
			// This is reached only when UpdatePhase reports the chain finished.
			if (m_IsSerial)
			{
				m_Owner.RequestAction(appBossAction.Type.SERIAL_NUT, new ToNutInfo(m_NxtLerp));
			}
			else
			{
				boss.RequestActionNeutral();
			}
		}
	}

	/// <summary>
	/// Loop phases end only when the animation has ended and the loop time set in ChangePhase has
	/// passed. Other phases go by the animation alone.
	/// </summary>
	protected virtual bool IsAnimEnd()
	{
		if (m_Phase.IsLoopPhase())
		{
			return (m_Owner.IsAnimEnd() && m_PhaseElapse >= m_PhaseMaxTime);
		}
		else
		{
			return m_Owner.IsAnimEnd();
		}
	}

	/// <summary>
	/// アニメーションの終了に伴ってフェイズの更新
	/// </summary>
	/// <returns>true:終了 false:継続</returns>
	protected virtual bool UpdatePhase()
	{
		// Each phase moves to the first later phase that has an animation, in the order Start,
		// StartLoop, Ready, ReadyLoop, Fire, FireLoop, End. If none exists the chain finishes.
		// End, OnlyOne and anything else always finish.
		var isFinish = false;

		var nextPhase = Phase.End;
		switch (phase)
		{
			case Phase.Start:
				{
					//@param Start->ChargePresetLoop
					if (HaveAnim(Phase.StartLoop))
					{
						nextPhase = Phase.StartLoop;
					}
					else if (HaveAnim(Phase.Ready))
					{
						nextPhase = Phase.Ready;
					}
					else if (HaveAnim(Phase.Fire))
					{
						nextPhase = Phase.Fire;
					}
					else if (HaveAnim(Phase.FireLoop))
					{
						nextPhase = Phase.FireLoop;
					}
					else if (HaveAnim(Phase.End))
                    {
                        nextPhase = Phase.End;
                    }
                    else
					{
						isFinish = true;
					}
				}
				break;

			case Phase.Ready:
				{
					//@param Ready->Charge
					if (HaveAnim(Phase.ReadyLoop))
					{
						nextPhase = Phase.ReadyLoop;
					}
					else if (HaveAnim(Phase.Fire))
					{
						nextPhase = Phase.Fire;
					}
					else if (HaveAnim(Phase.FireLoop))
					{
						nextPhase = Phase.FireLoop;
					}
					else if (HaveAnim(Phase.End))
					{
						nextPhase = Phase.End;
					}
					else
					{
						isFinish = true;
					}
				}
				break;

			case Phase.Fire:
				{
					// Nothing below resets isFinish, so with nxtSerial the chain always ends after
					// Fire, whatever the checks pick.
					if (nxtSerial)
					{
						//@param Fireで連結するか
						isFinish = true;
					}

					if (HaveAnim(Phase.FireLoop))
					{
						nextPhase = Phase.FireLoop;
					}
					else if (HaveAnim(Phase.End))
					{
						nextPhase = Phase.End;
					}
					else
					{
						isFinish = true;
					}
				}
				break;

			case Phase.StartLoop:
				{
                    // 次フェーズ決定
                    if (HaveAnim(Phase.Ready))
					{
						nextPhase = Phase.Ready;
					}
					else if (HaveAnim(Phase.Fire))
					{
						nextPhase = Phase.Fire;
					}
					else if (HaveAnim(Phase.FireLoop))
					{
						nextPhase = Phase.FireLoop;
					}
					else if (HaveAnim(Phase.End))
					{
						nextPhase = Phase.End;
					}
					else
					{
						isFinish = true;
					}
				}
				break;

			case Phase.ReadyLoop:
				{
					if (HaveAnim(Phase.Fire))
					{
						nextPhase = Phase.Fire;
					}
					else if (HaveAnim(Phase.FireLoop))
					{
						nextPhase = Phase.FireLoop;
					}
					else if (HaveAnim(Phase.End))
					{
						nextPhase = Phase.End;
					}
					else
					{
						isFinish = true;
					}
				}
				break;

			case Phase.FireLoop:
				{
					if (HaveAnim(Phase.End))
					{
						nextPhase = Phase.End;
					}
					else
					{
						isFinish = true;
					}
				}
				break;
			case Phase.End:
			case Phase.OnlyOne:
			default:
				{
					isFinish = true;
				}
				break;
		}

		if (!isFinish)
		{
			// The phase changes before the animation plays. If the animation is missing, PlayAnim
			// does nothing but the phase still moves.
			ChangePhase(nextPhase);
			PlayAnim(phase);
		}

		return isFinish;
	}

	public override bool IsActionChangeTo(Type actionType)
	{
		if (!base.IsActionChangeTo(actionType))
		{
			return false;
		}

		return true;
	}

	public override bool IsActionChangeFrom(Type actionType)
	{
		if (!base.IsActionChangeFrom(actionType))
		{
			return false;
		}

		return true;
	}

	// フェーズ用関数
	// アニメーション
	protected bool SetAnimNameInThisPhase(out string str, Phase phase_org)
	{
		var result = false;
		// MAX has no table entry, so it yields an empty name and false.
		if (phase_org != Phase.MAX)
		{
			var i = (int)phase_org;
			str = m_AnmName + ANIM_SURFIX[i];
			//Fire用処理を追加
			if(phase_org == Phase.Fire)
			{
				// Fire alone falls back to the bare base name when the suffixed name is missing.
				if(!m_Owner.HasAnim(str))
				{
					str = m_AnmName;
				}
			}

			result = m_Owner.HasAnim(str);

			// For a normal boss, a missing name is retried with the alternate suffix, unless that
			// suffix is empty.
			if (!result && boss.isNormalBoss && !string.IsNullOrEmpty(NORMALBOSS_ANIM_SURFIX[i]))
			{
				str = m_AnmName + NORMALBOSS_ANIM_SURFIX[i];
				result = m_Owner.HasAnim(str);
			}
		}
		else
		{
			str = "";
		}

		return result;
	}

	protected bool HaveAnim(Phase phase)
	{
		string tmp;
		return SetAnimNameInThisPhase(out tmp, phase);
	}

	protected void PlayAnim(Phase phase)
	{
		var str = "";
		if (SetAnimNameInThisPhase(out str, phase))
		{
			m_Owner.PlayAnim(str, 1.0f);
		}
	}

	/// <summary>
	/// The heal counter restarts in every phase. m_PhaseMaxTime changes only for loop phases, and
	/// IsAnimEnd ignores it elsewhere.
	/// </summary>
	protected void ChangePhase(Phase phase)
	{
		m_Phase = phase;
		m_PhaseElapse = 0.0f;
		m_RecoverCount = 0;

		// ループフェイズ判断
		if (phase.IsLoopPhase())
		{
			switch(phase)
            {
				case Phase.StartLoop:
					{
						// HP秒ごとに回復
						m_PhaseMaxTime = m_StartLoopTime;
					}
					break;
				case Phase.ReadyLoop:
					{
						// HP秒ごとに回復
						m_PhaseMaxTime = m_ReadyLoopTime;
					}
					break;
				case Phase.FireLoop:
					{
						// HP秒ごとに回復
						m_PhaseMaxTime = m_FireLoopTime;
					}
					break;
			}
		}
	}

	public override void OnBegin()
	{
		base.OnBegin();

		#region extract work param
		var isOwnLerp = false;
		var isNxtLerp = false;
		var isSerial = false;
		string lerpAnm = string.Empty;
		// Without work data, Fire is the target phase.
		Phase dstPhase = Phase.Fire;

		var sdWork = GetWork() as appBossActionWorkInfo;
		if (sdWork != null)
		{
			isOwnLerp = sdWork.isOwnLerp;
			isNxtLerp = sdWork.isNxtLerp;
			isSerial = sdWork.isSerial;
			lerpAnm = sdWork.lerpAnmName;
			dstPhase = (Phase)sdWork.dstPhase;
		}
		#endregion

		m_NxtLerp = isNxtLerp;
		m_IsSerial = isSerial;
		// With a lerp animation, the phase is set one step before the target, clamped to
		// Start..FireLoop. When the lerp animation ends, UpdatePhase moves forward. Example:
		// target Fire (4) sets ReadyLoop (3), which then goes to Fire if that animation exists.
		if (isOwnLerp)
		{
			if (string.IsNullOrEmpty(lerpAnm))
			{
				ChangePhase( dstPhase );
				PlayAnim(m_Phase);
			}
			else
			{
				m_Owner.PlayAnim(lerpAnm, 1.0f);
				ChangePhase( (Phase)Mathf.Clamp((int)dstPhase - 1, (int)Phase.Start, (int)Phase.FireLoop));
			}
		}
		else
		{
			// The start is the first of Start, Ready, Fire that has an animation. OnlyOne uses the
			// empty suffix, so it plays the bare base name.
			if (HaveAnim(Phase.Start))
			{
				ChangePhase(Phase.Start);
			}
			else if (HaveAnim(Phase.Ready))
			{
				ChangePhase(Phase.Ready);
			}
			else if (HaveAnim(Phase.Fire))
			{
				ChangePhase(Phase.Fire);
			}
			else
			{
				ChangePhase(Phase.OnlyOne);
			}

			PlayAnim(m_Phase);
		}

		boss.OverwriteCountdown(m_Owner.animation.GetState().length, float.MaxValue, Color.red);

		#region Recoverのインポート
		// キャンセル状態が強制解除
		m_damageCanceled = false;
		// 回復値の累計初期化
		currentRecoverSum = 0;
		//@param どのタイミングのHPを基準にキャンセルするか
		// 開始時のHPを保存
		chargeStartHitpoint = boss.element.GetLife();

		// ワークデータからパラメータ取り出し
		if (sdWork != null)
		{
			//@param パラメータを取っていないかを調べる用
			var workData = sdWork.actParam as appBossActionWorkInfoParam.RecoverParam;
			if (workData != null)
			{
				{
					// 人数で計算させる
					var NumberOfPlayers = 1;
					// Team counts of one or less count as one player.
					if (appTeamManager.instance != null && appTeamManager.instance.GetTeamNum() > 1)
					{
						NumberOfPlayers = appTeamManager.instance.GetTeamNum();
					}

					if (workData.loopParam != null)
					{
						//@param 各フェーズごとの時間設定
						// フェーズ初期化
						m_StartLoopTime = workData.loopParam.startLoopTime;
						m_ReadyLoopTime = workData.loopParam.readyLoopTime;
						m_FireLoopTime = workData.loopParam.fireLoopTime;

						// キャンセル量(人数分
						var cancelDamageRate = 1.0f;
						// Only two or three players change the rate; any other count keeps 1.0.
						switch (NumberOfPlayers)
						{
							case 2:
								cancelDamageRate = workData.cancelDamageRateTwo;
								break;
							case 3:
								cancelDamageRate = workData.cancelDamageRateThree;
								break;
						}
						// キャンセル量(パラメータ
						var cancelDamage = workData.cancelDamageAmount;
						// When marked as a rate, the value is a fraction of max life. Example: max
						// 10000 and 0.2 give 2000; a two-player rate of 1.5 makes 3000.
						if (workData.cancelDamageValueIsRate)
						{
							var maxhp = boss.elementBase.GetLifeMax();
							cancelDamage = ((maxhp) * cancelDamage);
						}
						// 人数分加算
						m_cancelDamageAmount = cancelDamage * cancelDamageRate;

						// キャンセルモーション
						if (0 < m_cancelDamageAmount)
						{
							// A threshold of zero or less leaves the previous cancel animation
							// name in place.
							m_cancelDamageAnimation = workData.cancelDamageAnimation;
						}
					}

					// 回復量(人数で計算させる
					var recoverAmountRate = 1.0f;
					switch (NumberOfPlayers)
					{
						case 2:
							recoverAmountRate = workData.recoverRateTwo;
							break;
						case 3:
							recoverAmountRate = workData.recoverRateThree;
							break;
					}
					// 回復量（パラメータ
					var recoverAmount = workData.recoverAmount;
					if (workData.recoverValueIsRate)
					{
						//@param 回復量が割合かどうか
						var maxhp = boss.elementBase.GetLifeMax();
						recoverAmount = ((maxhp) * recoverAmount);
					}
					// 人数分加算
					m_RecoverAmount = recoverAmount * recoverAmountRate;

					// 回復カウント初期化
					m_RecoverCount = 0;
				}
			}
		}
		#endregion
	}

	public override void OnEnd()
	{
		base.OnEnd();
	}
}


public static class appBossActionRecoverUtil
{
	/// <summary>
	/// Only the three loop phases qualify.
	/// </summary>
	public static bool IsLoopPhase(this appBossAction_Recover.Phase phase)
	{
		return (	phase == appBossAction_Recover.Phase.FireLoop
				||	phase == appBossAction_Recover.Phase.ReadyLoop
				||	phase == appBossAction_Recover.Phase.StartLoop
		);
	}
}

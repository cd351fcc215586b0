/*
 * Charge attack for a boss. OnBegin reads the loop times, a cancel-damage threshold and the charge
 * effect settings from the action's work info, and records the boss's life. Each Update first
 * spawns the charge effect and its sound at set intervals while the action is in the configured
 * phase. It then checks whether enough damage was taken to cancel the charge, and finally runs the
 * base attack update. Once the charge is cancelled, the cancel animation plays and the boss
 * returns to neutral when it ends. OnEnd stops any effect still playing.
 */
using UnityEngine;


// チャージ攻撃管理.
public class appBossAction_ChargeAttack : appBossAction_Attack
{
	/// <summary>
	/// Time since the last effect spawn, compared with m_EffInterval.
	/// </summary>
	private float	m_EffElapse					= 0.0f;
	private float	m_EffInterval				= 1.0f;
	/// <summary>
	/// Number of effects spawned so far; it is also the index into SE_SURFIX.
	/// </summary>
	private int		m_EffCount					= 0;
	private int		m_EffCountMax				= 1;
	private string	m_EffPrefix					= string.Empty;

	private Transform m_EffAttachDst			= null;
	private bool m_EffSyncPos					= false;
	private bool m_EffSyncRot					= false;

	private Vector3	m_EffOffset					= Vector3.zero;

	/// <summary>
	/// The only phase in which effects are spawned. In any other phase the current effect is
	/// stopped.
	/// </summary>
	private Phase m_EffLoopPhase					= Phase.StartLoop;
	private readonly string[] EFF_SURFIX		= {"S", "M", "L"};

	/// <summary>
	/// Set once the cancel animation has started. From then on the cancel check only waits for that
	/// animation to end.
	/// </summary>
	private bool m_damageCanceled				= false;
	private float m_cancelDamageAmount			= 0f;
	private string m_cancelDamageAnimation		= string.Empty;
	/// <summary>
	/// Life at OnBegin, used as the baseline for measuring the damage taken during the charge.
	/// </summary>
	private float chargeStartHitpoint			= 0f;
	/// <summary>
	/// Healing received since OnBegin, added through AddCurrentRecoverSum so that heals do not hide
	/// damage.
	/// </summary>
	private float currentRecoverSum				= 0f;

	private sysEffect m_ChargeEffect				= null;
	private string m_SEPrefix						= string.Empty;
	private readonly string[] SE_SURFIX			= {"1", "2", "3"};



	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appBossAction_ChargeAttack(appChara owner)
		: base("chargeAtk", owner)
	{
	}

	// 派生クラスでActionを分けたい場合はnameとtypeを違うものを入れて使う.
	public appBossAction_ChargeAttack(string name, appBossAction.Type type, appChara owner)
		: base(name, type, owner)
	{
	}



	//----------------------------------------------------------------
	// 初期化.
	//----------------------------------------------------------------
	public override bool Initialize(sysActionController controller)
	{
		if(base.Initialize(controller) == false) {
			return false;
		}

		return true;
	}

	//----------------------------------------------------------------
	// 破棄.
	//----------------------------------------------------------------
	public override void Release()
	{
		base.Release();
	}



	//----------------------------------------------------------------
	// チャージキャンセルチェック.
	//----------------------------------------------------------------
	private void CheckCancelChargeAttack()
	{
		if( m_damageCanceled)
		{
			if( boss.IsAnimEnd())
			{
				boss.RequestActionNeutral();
			}
		}
		else if( 0 < m_cancelDamageAmount)
		{
			// Example: start life 1000, current life 850 and 50 healed give damaged = 1000 - (850
			// - 50) = 200, so any threshold of 200 or less cancels. A threshold of zero or less
			// disables the check.
			float damaged = chargeStartHitpoint - (boss.element.GetLife() - currentRecoverSum);
			if( m_cancelDamageAmount <= damaged)
			{
				boss.PlayAnim( m_cancelDamageAnimation, 1.0f);
				m_damageCanceled = true;
			}
		}
	}

	//----------------------------------------------------------------
	// 現在の累積回復量を追加.
	//----------------------------------------------------------------
	public void AddCurrentRecoverSum( float recoverValue )
	{
		// Reports healing received during the charge; OnBegin resets the sum to zero.
		currentRecoverSum += recoverValue;
	}


	// 更新.
	public override void Update()
	{
		UpdateChargeEffect();

		CheckCancelChargeAttack();

		base.Update();
	}

	private void StopChargeEffect()
	{
		if(m_ChargeEffect != null) {
			m_ChargeEffect.Stop();
			m_ChargeEffect = null;
		}
	}

	private void UpdateChargeEffect()
	{
		if( m_EffLoopPhase != this.phase) {
			StopChargeEffect();
			return;
		}

		// After m_EffCountMax spawns no new effect is made. The last one keeps playing until the
		// phase changes or the action ends.
		if(m_EffCount >= m_EffCountMax) {
			return;
		}

		m_EffElapse += sysTimerManager.DeltaTime;
		if(m_EffElapse >= m_EffInterval) {
			StopChargeEffect();

			string prefix = this.m_EffPrefix;

			if( m_EffAttachDst != null)
			{
				// With an attach target the effect follows it according to the sync flags;
				// otherwise it is spawned at the owner's draw-offset position.
				m_ChargeEffect = appEffectFactory.Create(prefix, m_EffAttachDst, m_EffSyncPos, m_EffSyncRot );
			}
			else
			{
				m_ChargeEffect = appEffectFactory.Create( prefix, m_Owner.GetPosDrawOffset());
			}

			if(m_ChargeEffect != null) {
				m_ChargeEffect.SetOffset(m_EffOffset);
			}

			m_EffElapse = 0.0f;

			// SE.
			if(m_Owner.IsDefaultLayer() && !string.IsNullOrEmpty(this.m_SEPrefix)) {
				// The sound suffix is picked by spawn count. OnBegin sets m_EffCountMax to the
				// length of EFF_SURFIX, three, which matches SE_SURFIX, so the count stays a valid
				// index.
				appSoundManager.instance.PlaySE(this.m_SEPrefix + SE_SURFIX[m_EffCount]);
			}

			m_EffCount++;
		}
	}

	// Actionが切り替わり可能かどうか.
	public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		if(base.IsActionChangeTo(actionType) == false) {
			return false;
		}

		return true;
	}

	// Actionが切り替わり可能かどうか.
	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		if(base.IsActionChangeFrom(actionType) == false) {
			return false;
		}

		return true;
	}

	// 開始.
	public override void OnBegin()
	{
		 base.OnBegin();

		 m_damageCanceled = false;
		 currentRecoverSum = 0f;

		// Recorded before the parameters are read, so the damage measurement starts at the
		// beginning of the charge.
		chargeStartHitpoint = boss.element.GetLife();

		appBossActionWorkInfo actWork = this.GetWork() as appBossActionWorkInfo;
		if(actWork != null) {
			appBossActionWorkInfoParam.ChargeAttackParam chargeAttackParam = actWork.actParam as appBossActionWorkInfoParam.ChargeAttackParam;
			if(chargeAttackParam != null) {
				// The team count stays 1 unless the team manager exists and reports more than one
				// team.
				int teamNum = 1;
				if(appTeamManager.instance != null &&
					appTeamManager.instance.GetTeamNum() > 1) {
					teamNum = appTeamManager.instance.GetTeamNum();
				}

				if(chargeAttackParam.loopParam != null) {
					m_StartLoopTime = chargeAttackParam.loopParam.startLoopTime;
					m_ReadyLoopTime = chargeAttackParam.loopParam.readyLoopTime;
					m_FireLoopTime = chargeAttackParam.loopParam.fireLoopTime;
					m_FinishLoopTime = chargeAttackParam.loopParam.finishLoopTime;

					float multiplierCancelDamageRate = 1f; // パーティ人数による乗算キャンセルダメ値レート.

					// Example: with three teams, a rate of 0.1 and max life 20000, the threshold
					// is 0.1 x 20000 = 2000, multiplied by cancelDamageRateThree. Team counts
					// other than 2 or 3 use a factor of 1.
					switch (teamNum)
					{
						case 2:
							multiplierCancelDamageRate = chargeAttackParam.cancelDamageRateTwo;
							break;
						case 3:
							multiplierCancelDamageRate = chargeAttackParam.cancelDamageRateThree;
							break;
						default:
							multiplierCancelDamageRate = 1f;
							break;
					}

					float calculatedCancelDamageAmount = chargeAttackParam.cancelDamageAmount;
					if( chargeAttackParam.cancelDamageValueIsRate)
					{
						float maxHP = boss.elementBase.GetLifeMax();
						calculatedCancelDamageAmount = maxHP * calculatedCancelDamageAmount;
					}

					m_cancelDamageAmount = calculatedCancelDamageAmount * multiplierCancelDamageRate;

					// The cancel animation name is only taken when a threshold exists; otherwise
					// the earlier name stays.
					if( 0 < m_cancelDamageAmount)
					{
						m_cancelDamageAnimation = chargeAttackParam.cancelDamageAnimation;
					}

					// The red countdown covers the current animation length plus the start and
					// ready loop times.
					boss.OverwriteCountdown(m_Owner.animation.GetState().length + m_StartLoopTime + m_ReadyLoopTime, float.MaxValue, Color.red);
				}

				if(chargeAttackParam.chargeParam != null) {
					m_EffLoopPhase   = chargeAttackParam.chargeParam.effPhase;
					m_EffPrefix   = chargeAttackParam.chargeParam.effPrefix;
					m_EffInterval = chargeAttackParam.chargeParam.interval;
					// Elapse starts at the interval, so the first effect spawns on the first
					// update in the effect phase.
					m_EffElapse   = m_EffInterval;

					GameObject goAttachDst = GameObjectUtil.FindChildAll( m_Owner, chargeAttackParam.chargeParam.attachDst );
					if(goAttachDst != null)
					{
						m_EffAttachDst = goAttachDst.transform;
					}
					else
					{
						// If the named child is not found, the effect attaches to the owner
						// itself.
						m_EffAttachDst = m_Owner.transform; // ターゲット不明瞭の場合持ち主にアタッチしちゃう.
					}

					m_EffSyncPos = chargeAttackParam.chargeParam.syncPos;
					m_EffSyncRot = chargeAttackParam.chargeParam.syncRot;

					m_EffOffset   = chargeAttackParam.chargeParam.offset;

					m_EffCountMax = EFF_SURFIX.Length;
					m_EffCount    = 0;

					m_SEPrefix       = chargeAttackParam.chargeParam.sePrefix;
				}
			}
		}
	}

	// 終了.
	public override void OnEnd()
	{
		base.OnEnd();
		// Stops any charge effect still playing after the base end has run.
		StopChargeEffect();
	}
}

// EOF

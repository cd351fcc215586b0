/*
 * Handles a boss disabled by a condition such as dizzy, as a phase machine. START waits for the
 * dizzy start animation, LOOP lasts while the owner still has the condition, and END waits for the
 * dizzy end animation before requesting NUT. OnBegin takes the condition type from the action's
 * work value. A looping dizzy sound is replayed through a countdown timer and stopped in OnEnd,
 * and subclasses change the phase flow through the virtual _Dizzy_ methods.
 */
using UnityEngine;

// 状態異常などから行動不能になった際の処理.
public class appBossAction_ConditionDamage : appBossAction
{
	public const string DIZZY_SE_NAME = "bossPiyoPiyo_B";
	private const float DIZZY_SE_TIME = 0.5f; // DIZZY_START -> DIZZY_LOOP は一瞬なのにLOOPのSEを始めるため作成.


	public enum ProcessPhase
	{
		NULL = -1,
		START = 0, // DIZZY_START.
		FALL = 1, // 墜落可能(必ずしも入るとは限らない).
		LAND = 2, // 着地可能(必ずしも入るとは限らない).
		LOOP = 3, // DIZZY_LOOP.
		END = 4, // DIZZY_END.
		MAX,
	};



	/// <summary>
	/// The condition that keeps the boss in LOOP, read from GetWork in OnBegin.
	/// </summary>
	protected appCondition.Type m_ConditionType;
	/// <summary>
	/// The current ProcessPhase, stored as an int so subclasses can use phases this class never
	/// steps through.
	/// </summary>
	protected int m_Phase;

	//拡張用プロパティ.
	private float m_DizzySE_Timer;



	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appBossAction_ConditionDamage(appChara owner)
		: base("condition_damage", appBossAction.Type.CONDITION_DAMAGE, owner)
	{
	}


	public static readonly string ANIM_FALL = "dizzy_fall";
	public static readonly string ANIM_LAND = "dizzy_land";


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



	// 更新.
	public override void Update()
	{
		base.Update();

		_Dizzy_Update();
	}



	//拡張用：Begin.
	protected virtual void _Dizzy_Begin()
	{
		//スタンの振り回し用SE.
		m_DizzySE_Timer = DIZZY_SE_TIME;

		//スタン開始アニメーションの再生.
		if (m_Owner.HasAnim(appCharaAnim.DIZZY_START) == true)
		{
			// Bosses without a dizzy start animation go straight to LOOP and play the damage
			// animation instead.
			m_Owner.PlayAnim(appCharaAnim.DIZZY_START);
			m_Phase = (int)ProcessPhase.START;
		}
		else //ピヨり開始モーションがなかったら、振り回しモーションに移行.
		{
			m_Owner.PlayAnim(appCharaAnim.DAMAGE);
			m_Phase = (int)ProcessPhase.LOOP;
		}
	}

	//拡張用：状態異常損タイマー処理.
	protected void UpdateDizzyTimer()
	{
		//ピヨり振り回しの更新処理は、処理の流れで更新されない場合がある為、ここで共通タイマーを更新します.
		m_DizzySE_Timer -= sysTimerManager.DeltaTime;
	}

	/// <summary>
	/// The sound restarts only after the timer has run out and the previous play has finished; the
	/// timer is then set back to 0.5 s.
	/// </summary>
	protected void UpdateDizzySE()
	{
		//ピヨり振り回しのSEの更新を行う.
		if (m_DizzySE_Timer <= 0.0f)
		{
			if ( appSoundManager.instance.IsPlaySE(DIZZY_SE_NAME) == false )
			{ 
				appSoundManager.instance.PlaySE(DIZZY_SE_NAME); 
				m_DizzySE_Timer = DIZZY_SE_TIME;
			}
		}
	}


	//拡張用：更新処理.
	protected virtual void _Dizzy_Update()
	{
		switch (m_Phase) {
		// 開始アニメーション終了待ち.
		case (int)ProcessPhase.START:
			if (m_Owner.IsAnimEnd()) {
				// The dizzy sound starts together with the loop animation, and UpdateDizzySE keeps
				// it going afterwards.
				appSoundManager.instance.PlaySE(DIZZY_SE_NAME);

				m_Owner.PlayAnim (appCharaAnim.DIZZY_LOOP);
				m_Phase = (int)ProcessPhase.LOOP;

				if (boss != null ){
					appCondition.Param dizzy_param = boss.condition.GetParam( appCondition.Type.DIZZY );
					if (dizzy_param != null && 0.0f < dizzy_param.time){
						// The dizzy condition is only reset while it still has time left.
						boss.ResetDizzy(type);
					}
				}
			}
			break;
		// ループ中.
		case (int)ProcessPhase.LOOP:
			// LOOP ends when the condition is gone from the owner, not after a fixed time.
			if(!m_Owner.condition.HasType(m_ConditionType)) {
				m_Owner.PlayAnim(appCharaAnim.DIZZY_END);
				m_Phase = (int)ProcessPhase.END;
			}
			break;
		// 終了演出中.
		case (int)ProcessPhase.END:
			if(m_Owner.IsAnimEnd()) {
				m_Owner.RequestAction(appBossAction.Type.NUT);
			}
			break;
		}

		//タイマー処理.
		UpdateDizzyTimer();

		//ピヨり振り回しSEの更新処理.
		UpdateDizzySE();
	}


	//拡張用：終了処理.
	protected virtual void _Dizzy_End()
	{
		//スタン中のSEを停止.
		m_DizzySE_Timer = 0.0f;
		// Stops the dizzy sound whenever the action ends, in whatever phase it is in.
		appSoundManager.instance.StopSE(DIZZY_SE_NAME);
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

		// Death and start actions cannot be replaced by condition damage.
		if(actionType == appBossAction.Type.DEAD || actionType == appBossAction.Type.START) {
			return false;
		}

		// Without a work value there is no condition type for OnBegin to read, so the change is
		// refused.
		if(GetWork() == null) {
			return false;
		}

		return true;
	}

	public override bool IsUpdatePause()
	{
		//ここにfalseが帰って来た場合、
		//ヘルスによる死亡演出チェックが掛からない.
		//　つまり、ディジー状態だと体力が0になって死亡するのが遅れる.
		return false;
	}

	// 開始.
	public override void OnBegin()
	{
		base.OnBegin();

		// The work value is cast directly to appCondition.Type.
		m_ConditionType = (appCondition.Type)this.GetWork();
		m_Phase = (int)ProcessPhase.START;

		m_Owner.ReleaseUiAttackCount();

		// Marks the boss as condition-damaged before the dizzy flow starts.
		boss.IsConditionDamaged = true;
		_Dizzy_Begin();
	}

	// 終了.
	public override void OnEnd()
	{
		base.OnEnd();

		_Dizzy_End();
	}

	// アクションを送る.
	public override void SendAction()
	{
		//ディジー継続は、アクション自体を送信しないようにする
		if (m_ConditionType == appCondition.Type.DIZZY) {
			// For dizzy, nothing is sent once the dizzy condition is gone from the boss; other
			// condition types are always sent.
			appCondition.Param param = boss.condition.GetParam( appCondition.Type.DIZZY );
			if( param == null ) {
				return;
			}
		}

		appCharaBoss.ConnectSyncDizzy( boss, (int)actionType );
	}

}

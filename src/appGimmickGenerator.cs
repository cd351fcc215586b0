/*
 * Gimmick that spawns objects on a timer while gambit commands keep it switched on. ATTACK_1 to
 * ATTACK_3 switch generation on; ESCAPE and the three NUT commands switch it off. The ACTION
 * commands leave it unchanged. UpdateAi adds frame time and calls InstantiateGen whenever the
 * timer reaches the element's generator interval.
 */
using UnityEngine;

/// <summary>
/// ジェネレーター.
/// </summary>
[AddComponentMenu("Scripts/Objects/Gimmick/appGimmickGenerator")]
public class appGimmickGenerator : appGimmick
{
	protected bool m_ActionStart = false;
	protected float m_Timer = 0;
	
	#region 初期化と終了

	public appGimmickGenerator()
		: base()
	{
	}

	protected override void Awake()
	{
		base.Awake();
	}
	
	public override void Release()
	{
		base.Release();
	}
	
	/**
	 * アクション準備.
	 */
	protected override void SetupAction()
	{
		base.SetupAction();
	}

	#endregion


	//ギャンビットイベント関数
	public override void OnGambitEvent(appGambitCommand.Type gambitType)
	{
		base.OnGambitEvent(gambitType);

		switch(gambitType)
		{
		case appGambitCommand.Type.ATTACK_1:
			m_ActionStart = true;
			break;
		case appGambitCommand.Type.ATTACK_2:
			m_ActionStart = true;
			break;
		case appGambitCommand.Type.ATTACK_3:
			m_ActionStart = true;
			break;
		case appGambitCommand.Type.ESCAPE:
			m_ActionStart = false;
			break;
		case appGambitCommand.Type.NUT_STOP:
			m_ActionStart = false;
			break;
		case appGambitCommand.Type.NUT_MOVE_LR:
			m_ActionStart = false;
			break;
		case appGambitCommand.Type.NUT_MOVE_RANGE_LR:
			m_ActionStart = false;
			break;
		case appGambitCommand.Type.ACTION_1:
			break;
		case appGambitCommand.Type.ACTION_2:
			break;
		case appGambitCommand.Type.ACTION_3:
			break;
		case appGambitCommand.Type.ACTION_4:
			break;
		case appGambitCommand.Type.ACTION_5:
			break;
		case appGambitCommand.Type.ACTION_6:
			break;
		}
	}

	#region 更新と描画

	
	/**
	 * 実際のAI判定処理.
	 */
	protected override void UpdateAi()
	{
		// Inactivity, hiding or sleep also clears the start flag, so a new attack command is
		// needed before spawning resumes.
		if(m_Element.IsActive() == false || isEnableDisp == false || m_Element.IsOption(appObjectElement.OPTION_SLEEP)){
			// 非アクティブの時は生成しない.
			m_ActionStart = false;
			return;
		}

		if( m_ActionStart == false )
		{
			// The timer restarts at zero while off, so each switch-on waits a full interval before
			// the first spawn.
			m_Timer = 0.0f;
			return;
		}
		else
		{
			m_Timer += sysTimerManager.DeltaTime;

			if(m_Timer >= m_Element.generator.interval)
			{
				// The timer is only reset on a successful spawn, so a failed InstantiateGen is
				// retried on the next frame.
				if(m_Element.InstantiateGen() != null)
				{
					m_Timer = 0.0f;
				}
			}
		}
	}

	#endregion
}

/*
 * Switches a boss to another battle mode. OnBegin reads the target mode, flip flag, angle offset
 * and fall flag from the action's work info. Update returns to neutral once the animation ends,
 * and OnEnd applies the mode change with those values.
 */
using UnityEngine;


// モード変更管理.
public class appBossAction_ChangeMode : appBossAction
{
	// 次に変更するモード.
	private string	m_NextMode				= string.Empty;
	// HHボスの描画反転したままモード変更するかどうか.もし反転の必要があるボスならメンバ追加する
	private bool m_IsDispFlipHH = false;
	// angleOffset.
	private float m_AngleOffset = 0f;
	// モード変更後に落下に移行するか.
	private bool m_OnModeIsFall = false;



	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appBossAction_ChangeMode(appCharaBoss owner)
		: base("changeMode", appBossAction.Type.CHANGE_MODE, owner)
	{
	}



	// 更新.
	public override void Update()
	{
		base.Update();

		if(m_Owner.IsAnimEnd()) {
			// 中立状態にして復帰.
			boss.RequestActionNeutral();
		}
		return;
	}

	// 開始.
	public override void OnBegin()
	{
		base.OnBegin();

		// Cleared first so that a missing parameter does not reuse the values from an earlier run
		// of this action.
		this.m_NextMode = string.Empty;
		this.m_IsDispFlipHH = false;
		this.m_AngleOffset = 0f;
		this.m_OnModeIsFall = false;

		appBossActionWorkInfo actWork = this.GetWork() as appBossActionWorkInfo;
		if(actWork != null) {
			appBossActionWorkInfoParam.ChangeModeParam changeModeParam = actWork.actParam as appBossActionWorkInfoParam.ChangeModeParam;
			if(changeModeParam != null) {
				this.m_NextMode = changeModeParam.nextMode;
				this.m_IsDispFlipHH = changeModeParam.isDispFlipHH;
				this.m_AngleOffset = changeModeParam.angleOffset;
				this.m_OnModeIsFall = changeModeParam.isFall;
			}
		}
	}

	// 終了.
	public override void OnEnd()
	{
		// A boss with no life left keeps its current mode. The change is made before base.OnEnd
		// runs.
		if(m_Owner.GetLife() > 0.0f) {
			boss.ChangeBattleMode( this.m_NextMode, this.m_IsDispFlipHH, this.m_AngleOffset, this.m_OnModeIsFall );
		}

		base.OnEnd();
	}
}

// EOF

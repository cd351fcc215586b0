/*
 * Runs a boss's berserk entry. OnBegin copies the condition parameters from the action's work
 * info, posts a berserk play log if the boss is not yet berserk, applies the BERSERK entries at
 * once and switches the camera to berserk mode. Update applies the remaining entries once the
 * animation ends, or at once when no animation name is set, and then requests neutral. OnEnd
 * restores the boss's berserk values and pops the camera. The action cannot be left while a
 * PUNISHMENT condition is active.
 */
using System.Collections.Generic;
using UnityEngine;

// 怒り突入.
public class appBossAction_BerserkStart : appBossAction
{
	/// <summary>
	/// Conditions to give the boss. OnBegin fills this list and removes the BERSERK entries from
	/// it, and Update applies what is left.
	/// </summary>
	private List<appCondition.ParamInfo>	m_ConditionParamInfoList	= new List<appCondition.ParamInfo>();



	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appBossAction_BerserkStart(appCharaBoss owner)
		: base("berserkStart", appBossAction.Type.BERSERK_START, owner)
	{
	}

	// 派生クラスでActionを分けたい場合はnameとtypeを違うものを入れて使う.
	public appBossAction_BerserkStart(string name, appBossAction.Type actType, appCharaBoss owner)
		: base(name, actType, owner)
	{
	}



	// 更新.
	public override void Update()
	{
		base.Update();

		// With no animation name there is nothing to wait for, so the conditions are applied on
		// the first update.
		if(m_Owner.IsAnimEnd() || string.IsNullOrEmpty(m_AnmName)) {
			for(int i = 0; i < m_ConditionParamInfoList.Count; i++) {
				boss.condition.Add(boss.element, m_ConditionParamInfoList[i]);
			}

			boss.RequestActionNeutral();
		}
		return;
	}

	// Actionが切り替わり可能かどうか.
	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		// The base rules are checked first, and this override only adds the PUNISHMENT block on
		// top of them.
		if(base.IsActionChangeFrom(actionType) == false) {
			return false;
		}

		// パニッシュ発動中は怒りタイマーストップ.
		if(m_Owner.condition.GetParam(appCondition.Type.PUNISHMENT) != null) {
			return false;
		}

		return true;
	}

	// 開始.
	public override void OnBegin()
	{
		base.OnBegin();

		appBossActionWorkInfo actWork = this.GetWork() as appBossActionWorkInfo;
		if(actWork != null) {
			appBossActionWorkInfoParam.BerserkStartParam berserkStartParam = actWork.actParam as appBossActionWorkInfoParam.BerserkStartParam;
			if(berserkStartParam != null) {
				// The list is only replaced when the new one has entries, so a missing or empty
				// list keeps the earlier contents.
				if(berserkStartParam.conditionParamList != null && berserkStartParam.conditionParamList.Count > 0) {
					m_ConditionParamInfoList.Clear();
					m_ConditionParamInfoList.AddRange(berserkStartParam.conditionParamList);
				}
			}
		}

		// 怒りのプレイログ.
		if(boss.condition.GetParam(appCondition.Type.BERSERK) == null) {
			// The single-player view is tried first and then the multiplayer one; if neither
			// exists, no log is posted.
			appGameMainView view = sysSceneManager.instance.current.viewController.GetCurrentLayer().GetView<appGameMainView>();
			if(view == null) {
				view = sysSceneManager.instance.current.viewController.GetCurrentLayer().GetView<appGameMultiView>();
			}
			if(view != null) {
				string boss_action = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "BossAction", "berserk");

				// ボスパートのみ"倍"の指定をしない.
				view.CreatePlayLogBoss(2.0f, boss_action);
			}
		}

		// ボスの怒りパラメータを置き換えていれる.
		for(int i = 0; i < m_ConditionParamInfoList.Count; i++) {
			// BERSERK entries replace the boss's berserk parameters right away and are removed so
			// that Update does not add them a second time.
			if(m_ConditionParamInfoList[i].type == appCondition.Type.BERSERK) {
				boss.condition.Add(boss.element, m_ConditionParamInfoList[i]);
				m_ConditionParamInfoList.RemoveAt(i);
				i--;
				if(i < 0) {
					i = 0;
				}
			}
		}

		// カメラを過労モードに.
		if(boss != null) {
			boss.CameraPushBerserk();
		}

		boss.bossElem.IsBerserkActionRequested = true;
	}

	// 終了.
	public override void OnEnd()
	{
		base.OnEnd();

		// 怒り突入終了時にボスのパラメータを戻す
		appBossElement bossElem = boss.element as appBossElement;
		// The values are only reset when the element is an appBossElement; any other element is
		// left as it is.
		if(bossElem != null) bossElem.ResetBerserkValues();

		// カメラを復帰.
		if(boss != null) {
			boss.CameraPopBerserk();
		}
	}



}

// EOF

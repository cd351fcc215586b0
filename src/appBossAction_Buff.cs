/*
 * Boss buff action. OnBegin copies the condition parameters from the action's work info, and once
 * the animation has ended, Update adds each of them to the boss and requests the neutral action.
 */
using System.Collections.Generic;
using UnityEngine;

// バフ.
public class appBossAction_Buff : appBossAction
{
	/// <summary>
	/// Conditions applied at the end of the animation. OnBegin replaces them only with a non-empty
	/// list; otherwise the earlier contents stay.
	/// </summary>
	private List<appCondition.ParamInfo>	m_ConditionParamInfoList	= new List<appCondition.ParamInfo>();



	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appBossAction_Buff(appCharaBoss owner)
		: base("buff", appBossAction.Type.BUFF, owner)
	{
	}

	// 派生クラスでActionを分けたい場合はnameとtypeを違うものを入れて使う.
	public appBossAction_Buff(string name, appBossAction.Type actType, appCharaBoss owner)
		: base(name, actType, owner)
	{
	}



	// 更新.
	public override void Update()
	{
		base.Update();

		// Unlike berserk start, there is no fallback for a missing animation name, so the buff
		// always waits for the animation to end.
		if(m_Owner.IsAnimEnd()) {
			for(int i = 0; i < m_ConditionParamInfoList.Count; i++) {
				boss.condition.Add(boss.element, m_ConditionParamInfoList[i]);
			}

			boss.RequestActionNeutral();
		}
		return;
	}

	// 開始.
	public override void OnBegin()
	{
		base.OnBegin();

		appBossActionWorkInfo actWork = this.GetWork() as appBossActionWorkInfo;
		if(actWork != null) {
			appBossActionWorkInfoParam.BuffParam buffParam = actWork.actParam as appBossActionWorkInfoParam.BuffParam;
			if(buffParam != null) {
				if(buffParam.conditionParamList != null && buffParam.conditionParamList.Count > 0) {
					m_ConditionParamInfoList.Clear();
					m_ConditionParamInfoList.AddRange(buffParam.conditionParamList);
				}
			}
		}
	}
}

// EOF

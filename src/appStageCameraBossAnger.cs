/*
 * Boss anger camera that behaves exactly like appStageCameraBossFocus, except that when its focus
 * time ends it calls CameraPopAnger on the target if the target is an appCharaBoss.
 */
using UnityEngine;

/// <summary>
/// カメラ演出のボス怒り状態
/// </summary>
public class appStageCameraBossAnger : appStageCameraBossFocus
{
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appStageCameraBossAnger( string name, appObject target, appBossElement.StageCameraBossParam param ) : base( name, target, param )
	{
	}

	/// <summary>
	/// 自身を解除
	/// </summary>
	protected override void SelfPop()
	{
		appCharaBoss boss	= m_Target as appCharaBoss;
		if( boss != null )
		{
			boss.CameraPopAnger();
		}
	}
};

using UnityEngine;

/// <summary>
/// ボスキャラクタ:黒い要塞
/// </summary>
[AddComponentMenu("Scripts/Objects/Chara/Boss/appCharaBossCastle")]
public class appCharaBossCastle : appCharaBossActGrp
{
	// ================================================================ //

	// メソッド.
	
	/// <summary>
	/// アクション表作成.
	/// </summary>
	protected override void SetupAction()
	{
		base.SetupAction();
	}
	
	/// <summary>
	/// イベントコリジョン発生開始通知（攻撃）.
	/// </summary>
	public override void OnAnimationEvent_Attack( sysAnimationEvent.Action action )
	{
		// This boss always hits with the "attack" collider, then the base class also resolves the
		// current action's attack.
		AttackNear( action , "attack" );
		base.OnAnimationEvent_Attack( action );
	}

	/// <summary>
	/// エフェクト発生要求通知.
	/// </summary>
	/// <param name="action"> エフェクト発生情報 </param>
	public override void OnAnimationEvent_Effect( sysAnimationEvent.Action action )
	{
		base.OnAnimationEvent_Effect(action);
	}

	/// <summary>
	/// サウンド再生要求通知.
	/// </summary>
	/// <param name="action"> サウンド再生情報 </param>
	public override void OnAnimationEvent_Se( sysAnimationEvent.Action action )
	{
		base.OnAnimationEvent_Se( action );
	}

	// 気絶値は加算しない
	protected override void AddDizzy(float damage, bool isWeak)
	{
	}
}//appCharaBoss.

//End of file.

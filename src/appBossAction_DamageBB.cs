/*
 * Boss flinch action. It plays the hit_damage animation, requests NUT when that ends, and resets
 * the boss's action group when the action ends. It can start only when the boss has that
 * animation, is neither dizzy nor angry, and is not in anger, death, start or another flinch.
 * Until the animation ends, it can only be left for condition damage or death.
 */
using UnityEngine;

// のけぞり.
public class appBossAction_DamageBB : appBossAction
{


	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appBossAction_DamageBB(appChara owner)
		: base("damage_bb", appBossAction.Type.DAMAGE_BB, owner)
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


	// 更新.
	public override void Update()
	{
		base.Update();

		// Returns to NUT as soon as the flinch animation finishes.
		if(m_Owner.IsAnimEnd()) {
			m_Owner.RequestAction(appBossAction.Type.NUT);
			return;
		}
	}

	// Actionが切り替わり可能かどうか.
	public override bool IsActionChangeTo(appBossAction.Type actionType)
	{
		if(base.IsActionChangeTo(actionType) == false) {
			return false;
		}

		//条件: アニメーションの切り替え時に死亡が含まれていない.
		//条件: アニメーションの終了時ではない.
		//条件: コンディションダメージ(ピヨり)ではない.
		//=======================================================.
		//時点でアニメーションの切り替えを不許可にします.
		if( actionType != appBossAction.Type.CONDITION_DAMAGE &&
			actionType != appBossAction.Type.DEAD &&
			!m_Owner.IsAnimEnd() ) {
			// Example: a request for an attack mid-flinch is refused, while CONDITION_DAMAGE and
			// DEAD are allowed at any time.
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

		// A flinch cannot interrupt these actions, and that includes another flinch of either
		// kind.
		if(actionType == appBossAction.Type.ANGER ||
		   actionType == appBossAction.Type.DEAD ||
		   actionType == appBossAction.Type.START ||
		   actionType == appBossAction.Type.DAMAGE_REACTION ||
		   actionType == appBossAction.Type.DAMAGE_BB) {
			return false;
		}

		// ピヨり中はのけぞらない.
		if(m_Owner.condition.HasType(appCondition.Type.DIZZY)) {
			return false;
		}

		// 怒り中はのけぞらない
		if ( this.boss.isAnger ) {
			return false;
		}

		// Bosses without a hit_damage animation never flinch.
		if(!m_Owner.HasAnim("hit_damage")) {
			return false;
		}

		return true;
	}

	// 開始.
	public override void OnBegin()
	{
		// Set before base.OnBegin so the name is in place when the base start runs.
		m_AnmName = "hit_damage";
		base.OnBegin();
	}

	// 終了.
	public override void OnEnd()
	{
		base.OnEnd();

		// Resets the action group after the base end has run.
		bossActGrp.ResetActionGroup();
	}

}

// EOF

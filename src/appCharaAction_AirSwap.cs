/*
 * Toggles the owner between ground and air movement, then hands off at once. Going up sets air
 * mode, loops the air-jump animation and requests NUT; going down sets ground mode and requests
 * FALL. Entry is refused from DEAD or START and for owners without the JUMP_AIR animation. The
 * operation hold time is reset either way.
 */
using UnityEngine;

public class appCharaAction_AirSwap : appCharaAction
{
	public appCharaAction_AirSwap(appChara owner)
	: base("airswap", Type.AIR_SWAP, owner)
	{
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appCharaAction_AirSwap(string name, Type actType, appChara owner)
	:base(name, actType, owner)
	{
	}

	///////////////////////////////////////////////////////////////////////////
	// 根幹関連
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 初期化
	/// </summary>
	public override bool Initialize(sysActionController controller)
	{
		if(base.Initialize(controller) == false)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// 後始末
	/// </summary>
	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	///////////////////////////////////////////////////////////////////////////
	// アクション制限
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 変化アクションかをチェック
	/// </summary>
	/// <param name="actionType">アクションタイプ</param>
	/// <returns>変化アクションか</returns>
	public override bool IsActionChangeTo(Type actionType)
	{
		if(!base.IsActionChangeTo(actionType))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// 変化可能アクションかをチェック
	/// </summary>
	/// <param name="actionType">アクションタイプ</param>
	/// <returns>変化可能アクションかを返す</returns>
	public override bool IsActionChangeFrom(Type actionType)
	{
		if(!base.IsActionChangeFrom(actionType))
		{
			return false;
		}

		if(actionType == Type.DEAD || actionType == Type.START)
		{
			return false;
		}
		// The swap to air plays JUMP_AIR, so owners without that clip can never enter this action.
		if(!m_Owner.HasAnim(appCharaAnim.JUMP_AIR))
		{
			return false;
		}

		return true;
	}

	///////////////////////////////////////////////////////////////////////////
	// 挙動関連
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// アクション開始時処理
	/// </summary>
	public override void OnBegin()
	{
		base.OnBegin();

		if(m_Owner.isGroundMode)
		{
			// 空中に切り替える
			m_Owner.SetMoveModeAir();
			m_Owner.PlayAnim(appCharaAnim.JUMP_AIR, 1, true);

			m_Owner.RequestAction(Type.NUT);
		}
		else
		{
			// 地上に切り替える
			m_Owner.SetMoveModeGround();
			m_Owner.RequestAction(Type.FALL);
		}

		// Runs after the follow-up request in both branches, so held input does not carry over
		// into the next action.
		m_Owner.ResetOperationHoldTime();
	}

	/// <summary>
	/// アクション終了時処理
	/// </summary>
	public override void OnEnd()
	{
		base.OnEnd();
	}
}

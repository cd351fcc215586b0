/*
 * Waiting action for a gimmick: OnBegin plays the wait animation, and Update has no work of its
 * own. The base OnUpdate requests this action whenever the owner's actions are paused.
 */
using UnityEngine;

/**
 * 待機.
 */
public class appGimmickAction_Nut : appGimmickAction 
{
	/**
	 * コンストラクタ.
	 */
	public appGimmickAction_Nut( appGimmick owner )
	: base( "nut", Type.NUT, owner )
	{
	}
	
	/**
	 * 初期化処理.
	 */
	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize( controller ) ){
			return false;
		}
		
		return true;
	}

	/**
	 * 終了処理.
	 */
	public override void Release()
	{
		base.Release();
	}
	
	/**
	 * 更新処理.
	 */
	public override void Update()
	{
		base.Update();

		if( m_Owner.IsActionPause() ){
			return;
		}
	}
	
	/**
	 * 指定の行動に変更できるかどうか.
	 */
	public override bool IsActionChangeTo(Type actionType)
	{
		return base.IsActionChangeTo(actionType);
	}

	public override bool IsActionChangeFrom(Type actionType)
	{
		return base.IsActionChangeFrom(actionType);
	}

	/**
	 * 行動開始.
	 */
	public override void OnBegin()
	{
		base.OnBegin();

		m_Owner.PlayAnim(appGimmickAnim.NUT, 1.0f );
	}
	
	/**
	 * 行動終了.
	 */
	public override void OnEnd()
	{
		base.OnEnd();
	}
}

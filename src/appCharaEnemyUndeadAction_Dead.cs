/*
 * Death action for Undead enemies. It plays the collapse animation, forces the OBJECT_DEAD gambit
 * and resets the gambit conditions, then requests START once the animation ends. On leaving, it
 * clears OPTION_STATE_1 and refills life, so the START action begins at full health.
 */
using UnityEngine;

//======================================================================
// Undeadの死亡アクション
//======================================================================
public class appCharaEnemyUndeadAction_Dead : appCharaAction
{
	//==============================
	// メンバ

	//==============================
	// プロパティ

	//==============================
	// 関数

	//--------------------
	// コンストラクタ
	public appCharaEnemyUndeadAction_Dead( appChara owner ) : base( "dead", appCharaAction.Type.DEAD, owner ){}
	
	//--------------------
	// 初期化
	public override bool Initialize( sysActionController controller )
	{
		if( false == base.Initialize( controller ) ){ return false; }
		
		return true;
	}

	//--------------------
	// 解放
	public override void Release()
	{
		base.Release();
	}

	//--------------------
	// 更新
	public override void Update()
	{
		base.Update();
		
		// Checked on each update; START is requested once the collapse animation has ended.
		if(  m_Owner.IsAnimEnd() )
		{
			m_Owner.RequestAction( appCharaAction.Type.START );
		}
	}

	//--------------------
	// 条件
	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{
		return base.IsActionChangeTo( actionType );
	}

	//--------------------
	// 条件
	public override bool IsActionChangeFrom( appCharaAction.Type actionType )
	{
		return base.IsActionChangeFrom( actionType );
	}
	
	public override bool IsUpdatePause()
	{
		return false;
	}
	
	//--------------------
	// 開始
	public override void OnBegin()
	{
		base.OnBegin();
		m_Owner.PlayAnim("collapse");
		
		m_Owner.UpdateGambitForce( appGambitCondition.Type.OBJECT_DEAD );
		m_Owner.element.gambit.ConditionReset();
	}
	
	//--------------------
	// 終了
	public override void OnEnd()
	{
		base.OnEnd();

		m_Owner.element.ResetOption( appObjectElement.OPTION_STATE_1 );

		m_Owner.SetLife( m_Owner.GetLifeMax(), true );

	}
}

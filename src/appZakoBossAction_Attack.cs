/*
 * Normal attack for minion bosses, built on the character attack action; the single-argument
 * constructor registers it as "syncAttack" of type ATTACK with combo enabled. Beyond the base
 * rules, it refuses a change out of the attack while the owner carries a PUNISHMENT condition and
 * is not angered. Its OnChanged sends the action type through appCharaBoss.ConnectSyncAction, and
 * the remaining overrides just call the base.
 */
using System;

//----------------------------------------------------------------
/*!
	@brief	雑魚ボス専用通常攻撃
*/
public class appZakoBossAction_Attack : appCharaAction_Attack
{
	public appZakoBossAction_Attack( appChara owner )
	: base( "syncAttack", appCharaAction.Type.ATTACK, owner )
	{
        this.m_EnableCombo = true;   // コンボ攻撃有効
	}

	/// <summary>
	/// Leaves m_EnableCombo at whatever the base sets, unlike the single-argument constructor.
	/// </summary>
	public appZakoBossAction_Attack( string name, appCharaAction.Type actType, appChara owner )
	: base( name, actType, owner )
	{
	
	}

	//! 初期化
	public override bool Initialize(
		sysActionController controller
	)
	{
		if( !base.Initialize( controller ) ) {
			return( false );
		}

		return( true );
	}

	//! 解放
	public override void Release()
	{
		base.Release();
	}	

	public override void Update()
	{
		base.Update();
	}
	
	/*!
		------------------------------------------------
		MSG_PROC_GAME
		------------------------------------------------
		@brief	姿勢変更(指定したタイプへは)できる？
		@param	[in]	actionType	変更先の姿勢タイプ
		　　　　[out]	none
		        [in,out]none
		@retval	false		変更できない
		@retval	true		変更できる
	*/
	public override bool IsActionChangeTo(
		appCharaAction.Type actionType
	)
	{
		if( !base.IsActionChangeTo( actionType ) ) {
			return( false );
		}
		
		return( true );
	}
	
	public override bool IsActionChangeFrom(
		appCharaAction.Type actionType
	)
	{
		if( !base.IsActionChangeFrom( actionType ) ) {
			return( false );
		}
		
		// ペナルティ時は攻撃中にパルス処理に入ることができない
		appCharaBoss charaBoss = (appCharaBoss)this.m_Owner;
		if( !charaBoss.isAnger ) {
			if( this.m_Owner.condition.GetParam( appCondition.Type.PUNISHMENT ) != null ) {
				return( false );	// 攻撃中でなければハードキャンセルかかる
			}
		}

		return( true );
	}
	
	
	protected override bool PlayAttackAnm( appObject.AttackParam attackParam,  bool combo )
	{
        return( base.PlayAttackAnm( attackParam, combo ) );
	}
	
	public override void OnAnimation(sysAnimationEvent.Action action)
	{
		base.OnAnimation( action );
	}
	
	public override void OnNullAttackParam()
	{
		base.OnNullAttackParam();
	}
	
	public override void OnBegin()
	{
		base.OnBegin();
	}
	
	/// <summary>
	/// Replaces the base OnChanged entirely: the sync send is its only effect.
	/// </summary>
	public override void OnChanged()
	{
		this.SendAction();
	}
	
	public override void OnEnd()
	{
		base.OnEnd();
	}
	
	public override void SendAction()
	{
		// Passes the owner as appCharaBoss, or null for any other owner, with the action type cast
		// to int.
		appCharaBoss.ConnectSyncAction( this.m_Owner as appCharaBoss, (int)this.actionType );
	}
};					

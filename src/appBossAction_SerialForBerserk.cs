//----------------------------------------------------------------
/*!
	@brief	暴走条件を満たしているときに再生するアクションのためのアクションクラス
*/
public class appBossAction_SerialForBerserk : appBossAction_Serial
{

	public appBossAction_SerialForBerserk( appChara owner )
	: base( "serialForBerserk", appBossAction.Type.SERIAL_FOR_BERSERK, owner )
	{
	
	}	

	/// <summary>
	/// Adds one refusal to the base rule: no entry while the owner has a PUNISHMENT condition.
	/// </summary>
	public override bool IsActionChangeFrom(appBossAction.Type actionType)
	{
		if( !base.IsActionChangeFrom(actionType) ) {
			return( false );
		}
		
		// NOTE: ペナ状態の場合はアクションに入らない
		if( this.m_Owner.condition.GetParam( appCondition.Type.PUNISHMENT ) != null ) {
			return( false );
		}
		
		return( true );
	}
	
	public override void OnBegin()
	{
		base.OnBegin();
		
		// Set after base.OnBegin, so the base check still reloads the parameters on this entry;
		// later OnBegin calls keep them.
		this.boss.bossElem.IsBerserkActionRequested = true;
	}


};

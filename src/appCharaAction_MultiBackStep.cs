/// <summary>
/// Back step replayed for another player's character: plays the back animation while moving to the received point.
/// </summary>
public class appCharaAction_MultiBackStep : appCharaAction
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/

	public appCharaAction_MultiBackStep( appCharaMultiPlayer owner ) : base( "backstep", appCharaAction.Type.BACKSTEP, owner )
	{
	}

	/*================================================================================
		Interface methods
	==================================================================================*/

	public override void Update()
	{
		base.Update();
		MultiPlayer_UpdateMove( appCharaAnim.BACK );
		// The action ends with its animation and the character goes back to idle.
		if( m_Owner.IsAnimEnd() ){
			m_Owner.RequestAction( appCharaAction.Type.NUT );
		}
	}

	public override void OnBegin()
	{
		base.OnBegin();
		if( m_Owner.HasAnim( appCharaAnim.BACK ) ){
			m_Owner.PlayAnim( appCharaAnim.BACK, 1.0f );
		}
		m_Owner.ResetOperationTime();
	}

	public override void OnEnd()
	{
		base.OnEnd();

	}
}

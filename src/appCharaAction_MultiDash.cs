/// <summary>
/// Dash replayed for another player's character: runs toward the received move point with the dash animation until it is reached.
/// </summary>
public class appCharaAction_MultiDash : appCharaAction
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/

	public appCharaAction_MultiDash( appCharaMultiPlayer owner ) : base( "dash", appCharaAction.Type.DASH, owner )
	{
	}

	/*================================================================================
		Interface methods
	==================================================================================*/

	public override void Update()
	{
		base.Update();
		// Returns to idle once the move point is reached.
		if( !MultiPlayer_UpdateMove( appCharaAnim.DASH ) ){
			m_Owner.RequestAction( appCharaAction.Type.NUT );
		}
	}

	public override void OnBegin()
	{
		base.OnBegin();
		if( m_Owner.HasAnim( appCharaAnim.DASH ) ){
			m_Owner.PlayAnim( appCharaAnim.DASH, 1.0f );
		}
	}

	public override void OnEnd()
	{
		base.OnEnd();

	}
}

/// <summary>
/// Blow-away replayed for another player's character: plays the blow animation, then loops it until the character lands.
/// </summary>
public class appCharaAction_MultiBlow : appCharaAction
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/

	public appCharaAction_MultiBlow( appCharaMultiPlayer owner ) : base( "blow", appCharaAction.Type.BLOW, owner )
	{
	}

	/*================================================================================
		Interface methods
	==================================================================================*/

	public override void Update()
	{
		base.Update();
		// After the blow animation, the loop plays until the floor is touched.
		if( m_Owner.GetAnim() == appCharaAnim.BLOW && m_Owner.IsAnimEnd() && m_Owner.HasAnim( appCharaAnim.BLOW_LOOP ) ){
			m_Owner.PlayAnim( appCharaAnim.BLOW_LOOP, 1.0f, true );
		}
		if( m_Owner.IsFloorHitResult() && GetTimer() > 0.2f ){
			m_Owner.RequestAction( appCharaAction.Type.NUT );
		}
	}

	public override void OnBegin()
	{
		base.OnBegin();
		if( m_Owner.HasAnim( appCharaAnim.BLOW ) ){
			m_Owner.PlayAnim( appCharaAnim.BLOW, 1.0f );
		}
		m_Owner.SetOperationType( appObject.OperationType.STOP );
		m_Owner.ResetOperationTime();
	}

	public override void OnEnd()
	{
		base.OnEnd();

	}
}

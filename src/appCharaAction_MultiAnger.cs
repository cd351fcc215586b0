/// <summary>
/// Rage (special) attack replayed for another player's character: plays the special start animation and ends with it; the attack itself is sent by the owner's client.
/// </summary>
public class appCharaAction_MultiAnger : appCharaAction
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/

	public appCharaAction_MultiAnger( appCharaMultiPlayer owner ) : base( "anger", appCharaAction.Type.ANGER, owner )
	{
	}

	/*================================================================================
		Interface methods
	==================================================================================*/

	public override void Update()
	{
		base.Update();
		// The action ends with its animation and the character goes back to idle.
		if( m_Owner.IsAnimEnd() ){
			m_Owner.RequestAction( appCharaAction.Type.NUT );
		}
	}

	public override void OnBegin()
	{
		base.OnBegin();
		string anm = m_Owner.HasAnim( appCharaAnim.SP1_BEGIN ) ? appCharaAnim.SP1_BEGIN : appCharaAnim.ATTACK;
		if( m_Owner.HasAnim( anm ) ){
			m_Owner.PlayAnim( anm, 1.0f );
		}
		m_Owner.ResetOperationTime();
	}

	public override void OnEnd()
	{
		base.OnEnd();

	}
}

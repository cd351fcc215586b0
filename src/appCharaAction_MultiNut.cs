/// <summary>
/// NUT action for a character driven by received events, also registered for the run, run-reset and
/// damage types. Each Update lets MultiPlayer_UpdateMove follow received movement with the RUN
/// animation. When that returns false, NUT is started unless it is already playing, as OnBegin also
/// does.
/// </summary>
public class appCharaAction_MultiNut : appCharaAction
{
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/
	
	public appCharaAction_MultiNut( appChara owner ) : base( "nut", appCharaAction.Type.NUT, owner )
	{
		m_OwnerMulti = owner as appCharaMultiPlayer;
		return;
	}
	
	/*================================================================================
		Interface methods
	==================================================================================*/

	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize(controller) ){
			return false;
		}

		return true;
	}

	public override void Release()
	{
		base.Release();
	}
	
	public override void Update()
	{
		base.Update();
		
		if( !MultiPlayer_UpdateMove( appCharaAnim.RUN ) ){
			// Checking the current animation first keeps an already playing NUT from being
			// restarted every frame.
			if( m_Owner.GetAnim() != appCharaAnim.NUT ){
				m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
			}
		}
	}
	
	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{
		return base.IsActionChangeTo( actionType );
	}
	
	public override bool IsActionChangeFrom( appCharaAction.Type actionType )
	{
		return base.IsActionChangeFrom( actionType );
	}

	public override void OnBegin()
	{
		base.OnBegin();
		if( m_Owner.GetAnim() != appCharaAnim.NUT ){
			m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
		}
	}

	public override void OnEnd()
	{
		base.OnEnd();
	}
}

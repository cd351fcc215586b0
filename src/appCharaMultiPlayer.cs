/*
 * Player character steered by received events instead of local AI. AI updates, local hit stop and
 * local life loss are empty, and the action set is built from multiplayer actions that move toward
 * a move point and aim at an attack point. Update flags a non-COM character whose team player is
 * missing or disconnected and then forces its death; on death such a character releases its UI.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Objects/Chara/appCharaMultiPlayer")]
public class appCharaMultiPlayer : appCharaPlayer
{
	/*================================================================================
		list
	==================================================================================*/
	
	private appStageSetting m_StageSetting;
	/// <summary>
	/// Not cleared anywhere in this class, so every later Update keeps forcing death.
	/// </summary>
	private bool m_Disconnect;
	/// <summary>
	/// Switched by SetMultiReceive; while false, IsMultiReceive answers false.
	/// </summary>
	private bool m_Receive = true;

	/// <summary>
	/// The setters add the object layer offset, while ResetMovePoint copies the element position
	/// without adding it.
	/// </summary>
	private Vector3 m_MovePoint = Vector3.zero;
	private Vector3 m_AttackPoint = Vector3.zero;
	
	/*================================================================================
		Constructor/Destructor
	==================================================================================*/

	public override string ToString()
	{
		return "multi_player_" + GetId();
	}

	/*================================================================================
		Interface method
	==================================================================================*/
	
	protected override void Awake()
	{
		base.Awake();
	}

	// initialize object before load.
	public override bool Initialize( appObjectElement element )
	{
		if( !base.Initialize( element ) ){
			return false;
		}
		
		// If this stays null, IsMultiReceive never answers true.
		m_StageSetting = m_Element.GetStageSetting();
		
		ResetMovePoint();
		
		return true;
	}
	
	public override void Release()
	{
		base.Release();
	}

	protected override void Update()
	{
		if( !isInitialized || isPaused ){
			return;
		}

		if( !IsCom() ){
			appTeamPlayer player = GetPlayer();
			if( player == null || !player.IsConnected() ){
				m_Disconnect = true;
			}
		}
		if( m_Disconnect ){
			m_FlagForceDead = true;
		}
		
		base.Update();
	}

	public override void UpdateDamage()
	{
		if( IsActionPause() ){
			return;
		}
		base.UpdateDamage();
	}

	protected override void LateUpdateImpl()
	{
	}
	
	public void ResetMovePoint()
	{
		ForcetHitUpdate();
		m_MovePoint = m_Element.GetPos();
		m_AttackPoint = m_Element.GetPos();
	}

	public void SetMovePoint( Vector3 pos, bool immidiate )
	{
		// The offset is added before the comparison, so both the stored point and the check use
		// offset coordinates; with immidiate set, the element is moved to the offset point as
		// well.
		pos += GetObjectLayer().offset;
		
		if( immidiate ){
			m_Element.SetPos( pos );
		}
		
		// ForcetHitUpdate runs only when the target changes, so receiving the same position again
		// does nothing extra.
		if( m_MovePoint != pos ){
			ForcetHitUpdate();
		}
		m_MovePoint = pos;
	}
	
	public void SetMovePoint( Vector3 pos )
	{
		pos += GetObjectLayer().offset;
		
		if( m_MovePoint != pos ){
			ForcetHitUpdate();
		}
		m_MovePoint = pos;
	}

	public Vector3 GetMovePoint()
	{
		return m_MovePoint;
	}

	public void SetAttackPoint( Vector3 pos )
	{
		pos += GetObjectLayer().offset;
		
		m_AttackPoint = pos;
	}

	public Vector3 GetAttackPoint()
	{
		return m_AttackPoint;
	}
	
	/*================================================================================
		Protect/Private methods
	==================================================================================*/
	
	protected override void SetupHit()
	{
		base.SetupHit();
		
		SetBodyHitEnable( false );
	}

	protected override void SetupAction()
	{
		if( m_Action != null ){
			m_Action.Add( new appCharaAction_MultiNut( this ) );
			m_Action.Add( new appCharaAction_MultiDash( this ) );
			m_Action.Add( new appCharaAction_MultiNockback( this ) );
			m_Action.Add( new appCharaAction_MultiBlow( this ) );
			m_Action.Add( new appCharaAction_MultiAttack( this ) );
			// Critical hits use a separate MultiAttack instance registered under the CRITICAL
			// type.
			m_Action.Add( appCharaAction.Type.CRITICAL, new appCharaAction_MultiAttack( this ) );
			m_Action.Add( new appCharaAction_MultiAnger( this ) );
			m_Action.Add( new appCharaAction_MultiGuard( this ) );
			m_Action.Add( new appCharaAction_MultiJump( this ) );
			m_Action.Add( new appCharaAction_MultiJumpAttack( this ) );
			m_Action.Add( new appCharaAction_MultiJumpComboAttack( this ) );
			m_Action.Add( new appCharaAction_MultiBackStep( this ) );
			m_Action.Add( new appCharaAction_MultiFall( this ) );
			m_Action.Add( new appCharaAction_MultiPosReset( this ) );
			m_Action.Add( new appCharaAction_Start( this ) );
			m_Action.Add( new appCharaAction_Dead( this ) );
			m_Action.Add( new appCharaAction_Revive( this ) );
			m_Action.Add( new appCharaAction_Win( this ) );
			
			// RUN, RUNRESET and DAMAGE each map to their own MultiNut instance, so those requests
			// follow received movement like NUT.
			m_Action.Add( appCharaAction.Type.RUN, new appCharaAction_MultiNut( this ) );
			m_Action.Add( appCharaAction.Type.RUNRESET, new appCharaAction_MultiNut( this ) );
			m_Action.Add( appCharaAction.Type.DAMAGE, new appCharaAction_MultiNut( this ) );
		}
	}

	public virtual void SetMultiHitStop( float time )
	{
		// Zero or negative times are ignored, leaving any hit stop already set untouched.
		if( time > 0.0f ){
			m_HitStopEnable = true;
			m_HitStopTime = time;
		}
	}
	
	/// <summary>
	/// Local hit stop requests are dropped; hit stop is set through SetMultiHitStop instead.
	/// </summary>
	public override void SetHitStop( float time )
	{
	}

	public override void SetHitStop( int frame )
	{
	}

	public void SetMultiReceive( bool sw )
	{
		m_Receive = sw;
	}

	public override bool IsMultiReceive()
	{
		if( m_Receive == false ){
			return false;
		}
		if( m_StageSetting == null ){
			return false;
		}
		// Events are refused while the current area index is behind the ready index, for example
		// area 1 with ready index 2.
		if( m_StageSetting.GetCurrentAreaIndex() < m_StageSetting.GetCurrentReadyIndex() ){
			return false;
		}
		return base.IsMultiReceive();
	}

	protected override void UpdateAi()
	{
	}

	protected override void UpdateAi_OnDamage( appObject.DamageMessageRegister msgReg )
	{
	}
	
	public void SendRecoverImmidiate( appObject sender, float recover )
	{
		// The sender is not passed on; the recover reaction receives null as its source.
		OnRecoverReaction( null, recover );
	}

	public override void OnDamageLifeDown( appObject.DamageMessageRegister msgReg, float damage )
	{
	}
	

	protected override void OnDamageReactionPost( appObject.DamageMessageRegister msgReg )
	{
		base.OnDamageReactionPost( msgReg );
	}

	protected override void OnDead()
	{
		base.OnDead();
		
		// Only a disconnected character also releases its UI on death.
		if( m_Disconnect ){
			ReleaseUi();
		}
	}

	public override void OnRevive()
	{
		base.OnRevive();
	}

	protected override void StateSetup_End( sysStateMachine state )
	{
		base.StateSetup_End( state );
		
		SetDisp( false );
	}
}

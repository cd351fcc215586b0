/// <summary>
/// Ground attack replayed for another player's character. The damage is decided on the owner's
/// client; here only the motion is played: a single animation (ONEOF) or the split
/// start / end animations (DIVIDE), then back to idle.
/// </summary>
public class appCharaAction_MultiAttack : appCharaAction
{
	/// <summary>
	/// PlayAttackAnm picks the mode: DIVIDE when the model has "&lt;anmName&gt;_start", ONEOF
	/// otherwise. Update reads the mode to decide whether an "_end" animation follows.
	/// </summary>
	protected enum Mode
	{
		ONEOF,
		DIVIDE,
	}

	/// <summary>
	/// START covers the attack or its _start animation, END covers the _end animation, and WAIT
	/// covers idle time until m_AttackInterval has passed.
	/// </summary>
	protected enum Phase
	{
		START,
		END,
		WAIT,
	}

	/// <summary>
	/// OnBegin sets this from SetAttackInfo. When it is null the character is sent to idle, and
	/// Update then never looks for an "_end" animation.
	/// </summary>
	protected appObject.AttackInfo m_AttackInfo;
	protected Mode m_Mode = Mode.ONEOF;
	protected Phase m_Phase = Phase.START;
	/// <summary>
	/// IsActionChangeFrom fills this, or OnBegin does when it is null or empty. OnEnd puts the
	/// default back.
	/// </summary>
	protected string m_AttackId = appObject.ATTACKID;
	protected bool m_EnableJumpAtk = false;
	protected float m_AttackTime = 0.0f;
	/// <summary>
	/// Seconds spent in WAIT before idle is requested. At 60 fps (DeltaTime about 0.0167) that is
	/// about 12 frames.
	/// </summary>
	protected float m_AttackInterval = 0.2f;

	/*================================================================================
		Constructor/Destructor
	==================================================================================*/

	public appCharaAction_MultiAttack( appCharaMultiPlayer owner ) : base( "attack", appCharaAction.Type.ATTACK, owner )
	{
	}

	/// <summary>
	/// Lets a subclass give its own name and action type, and an owner of any appChara kind.
	/// </summary>
	public appCharaAction_MultiAttack( string name, appCharaAction.Type actType, appChara owner ) : base( name, actType, owner )
	{
	}

	/*================================================================================
		Interface methods
	==================================================================================*/

	public override void Update()
	{
		base.Update();

		switch( m_Phase ){
		case Phase.START:
			if( m_Owner.IsAnimEnd() ){
				// The split attack closes with its "_end" animation when there is one.
				string endAnm = ( m_AttackInfo != null ) ? m_AttackInfo.attackParam.param.anmName + "_end" : null;
				if( m_Mode == Mode.DIVIDE && endAnm != null && m_Owner.HasAnim( endAnm ) ){
					m_Owner.PlayAnim( endAnm, 1.0f );
					m_Phase = Phase.END;
				}
				else{
					m_AttackTime = 0.0f;
					m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
					m_Phase = Phase.WAIT;
				}
			}
			break;
		case Phase.END:
			if( m_Owner.IsAnimEnd() ){
				m_AttackTime = 0.0f;
				m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
				m_Phase = Phase.WAIT;
			}
			break;
		case Phase.WAIT:
			// Time counts only in WAIT. Idle is requested once the sum reaches m_AttackInterval.
			m_AttackTime += sysTimerManager.DeltaTime;
			if( m_AttackTime >= m_AttackInterval ){
				m_Owner.RequestAction( appCharaAction.Type.NUT );
			}
			break;
		}
	}

	/// <summary>
	/// Subclasses override this to pass a different damage type to SetAttackInfo in OnBegin.
	/// </summary>
	protected virtual appObject.DamageType GetDamageType()
	{
		return appObject.DamageType.NORMAL;
	}

	public override bool IsActionChangeTo( appCharaAction.Type actionType )
	{
		return base.IsActionChangeTo( actionType );
	}

	public override bool IsActionChangeFrom( appCharaAction.Type actionType )
	{
		if( !base.IsActionChangeFrom( actionType ) ){
			return false;
		}
		// The id is refreshed when the change is accepted, so OnBegin uses it instead of computing
		// it again.
		m_AttackId = GetAttackId();
		return true;
	}

	protected override string GetBaseAttackId()
	{
		return base.GetBaseAttackId();
	}

	protected override bool PlayAttackAnm( appObject.AttackParam attackParam, bool combo )
	{
		string anm = attackParam.param.anmName;
		// A split ("_start") animation is used when the model has one.
		if( m_Owner.HasAnim( anm + "_start" ) ){
			m_Mode = Mode.DIVIDE;
			m_Owner.ClearAttackCombo();
			// The _start animation always plays at speed 2.0. attackParam.param.speed is used only
			// in the ONEOF path.
			m_Owner.PlayAnim( anm + "_start", 2.0f );
			return true;
		}
		if( !m_Owner.HasAnim( anm ) ){
			// The log line carries the owner id and the missing animation name. Returning false
			// tells the caller nothing was played.
			appDebugMenu.LogError( "攻撃モーションが存在しません > " + m_Owner.GetId() + ": anm=" + anm );
			return false;
		}
		m_Mode = Mode.ONEOF;
		m_Owner.ClearAttackCombo();
		m_Owner.PlayAnim( anm, attackParam.param.speed );
		return true;
	}

	public override void OnBegin()
	{
		base.OnBegin();

		// Phase and timer are reset on every begin, so each run starts in START with zero time.
		m_Phase = Phase.START;
		m_AttackTime = 0.0f;
		if( string.IsNullOrEmpty( m_AttackId ) ){
			m_AttackId = GetAttackId();
		}
		m_AttackInfo = SetAttackInfo( GetDamageType(), m_AttackId );
		if( m_AttackInfo == null ){
			m_Owner.RequestAction( appCharaAction.Type.NUT );
		}
	}

	public override void OnEnd()
	{
		base.OnEnd();
		// Restores the default id. The next accepted IsActionChangeFrom replaces it.
		m_AttackId = appObject.ATTACKID;
	}

	public override void OnAction( object obj )
	{
		base.OnAction( obj );
	}
}

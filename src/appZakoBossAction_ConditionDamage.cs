//----------------------------------------------------------------
/*!
	@brief	雑魚ボス専用：状態効果アクション
 */
public class appZakoBossAction_ConditionDamage : appCharaAction_ConditionDamage
{
	public appZakoBossAction_ConditionDamage(
		appChara owner
	)
	: base( owner ) {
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
	
	//! 更新
	public override void Update()
	{
		base.Update();
	}

	protected override void _Dizzy_Update()
	{
		// At phase 0, once the animation has ended, the boss's dizzy state for this type is reset
		// before the base dizzy update runs; owners that are not appCharaBoss skip the reset.
		if( (m_Phase == 0) && m_Owner.IsAnimEnd() ) {
			appCharaBoss charaBoss = this.m_Owner as appCharaBoss;
			if( charaBoss != null ) {
				charaBoss.ResetDizzy( this.type );
			}
		}
		base._Dizzy_Update();
	}
	
	/// <summary>
	/// Replaces the base OnChanged with a dizzy sync send of this action's type.
	/// </summary>
	public override void OnChanged()
	{
		this.SendAction();
	}
	
	public override void SendAction()
	{
		appCharaBoss.ConnectSyncDizzy( this.m_Owner as appCharaBoss, (int)this.actionType );
	}
};

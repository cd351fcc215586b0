/*
 * Defines an enemy type that fires a projectile. Most of its overrides only forward to the base.
 * The added behaviour is to skip updates before initialisation and while paused, and to register
 * the projectile attack action on top of the base table.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Objects/Enemy/appCharaEnemyProjectile")]
public class appCharaEnemyProjectile : appCharaEnemy
{
	// Member Functions
	protected override void Awake()
	{
		base.Awake();
	}

	public override void Release()
	{
		base.Release();
	}
	
	// 更新
	protected override void Update()
	{
		// Returning early keeps the base update from running before initialisation or while
		// paused.
		if( !m_IsInitialized || m_IsPaused ) {
			return;
		}
		
		base.Update();
	}
		
	public override float GetAtk()
	{
		return base.GetAtk();
	}

	public override float GetAtkGimmick()
	{
		return base.GetAtkGimmick();
	}
	
	public override void SetLife(float life, bool force)
	{
		base.SetLife(life, force);
	}

	// アクションを再設定する
	protected override void SetupAction()
	{
		base.SetupAction();
		if( m_Action != null ) {
			// Adds the attack action that waits for the projectile to stop before attacking.
			m_Action.Add( new appCharaEnemyProjectileAction_Attack( this ) );
		}
	}
			
	// 死亡処理
	protected override void OnDead()
	{
		base.OnDead();
	}

	public override void OnDamageLifeDown( appObject.DamageMessageRegister msgReg, float damage )
	{
		base.OnDamageLifeDown( msgReg, damage );	
	}
}

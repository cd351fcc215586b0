/*
 * Base behaviour for stage gimmicks built on appObject. Initialize binds the typed gimmick element
 * and sizes the action table. Loading requests the bundle under prefabs/gimmick/, setup
 * instantiates the model from it, SetupAction registers the waiting, dead and, for launchers,
 * firing actions, and setup end starts the waiting action. Attack gambit commands make a launcher
 * fire, death moves to DEAD, and launcher projectiles are created aimed at the ally side.
 */
using UnityEngine;

/// <summary>
/// ギミック共通処理
///   ステージに置かれる仕掛け（ジェネレータ、ランチャー、宝箱など）の基底
/// </summary>
[AddComponentMenu("Scripts/Objects/Gimmick/appGimmick")]
public class appGimmick : appObject
{
	/// <summary>
	/// ギミック種別
	/// </summary>
	public enum GimmickType
	{
		DEFAULT = 0,
		GENERATOR = 1,
		LAUNCHER = 2,
		TREASUREBOX = 3,
	}

	/// <summary>
	/// The element passed to Initialize, cast to the gimmick type. SetupAction, OnGambitEvent and
	/// CreateProjectile read it without a null check, so the element must be an appGimmickElement.
	/// </summary>
	protected appGimmickElement m_Element = null;

	public appGimmickElement element { get { return m_Element; } }

	/// <summary>
	/// 初期化
	/// </summary>
	public override bool Initialize( appObjectElement element )
	{
		m_Element = element as appGimmickElement;
		bool ret = base.Initialize( element );
		// ギミックは地形判定あり（死亡で床判定を切る: appGimmickAction_Dead）
		SetHitCheckGeo( true );
		// 行動は SetupAction で登録する（宝箱は自前の待機と倒された）
		InitializeAction( (int)appGimmickAction.Type.MAX );
		return ret;
	}

	/// <summary>
	/// ロード開始：ギミックのバンドル（prefabs/gimmick/ファイル名）を読む
	/// </summary>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		base.StateLoad_Begin( state );
		appObjectData.AssetBase asset = ( m_ElementBase != null && m_ElementBase.dataBase != null ) ? m_ElementBase.dataBase.GetAsset() : null;
		// Without a data asset or file name no request is made here, and m_LoadRequest stays as
		// the base left it.
		if( asset != null && !string.IsNullOrEmpty( asset.GetFileName() ) )
		{
			m_LoadRequest = appAsset.loader.Load( true, "prefabs/gimmick/" + asset.GetFileName() );
		}
	}

	/// <summary>
	/// セットアップ終了：待機(NUT)の行動を持つギミックはそこから始める（宝箱は待機で着地してから開く）
	/// </summary>
	protected override void StateSetup_End( sysStateMachine state )
	{
		base.StateSetup_End( state );
		if( m_Action != null ) { m_Action.Request( (int)appGimmickAction.Type.NUT ); }
	}

	/// <summary>
	/// ヒット準備：被ダメージ判定を有効にする（宝箱・チュートリアルは派生側で切る）
	/// </summary>
	protected override void SetupHit()
	{
		base.SetupHit();
		SetDamageHitEnable( true );
	}

	/// <summary>
	/// 行動準備：待機と倒された、発射台は弾を撃つ行動（導火線 cannon_eff01 を持つモデルは大砲）
	/// </summary>
	protected override void SetupAction()
	{
		if( m_Action == null ) { return; }
		m_Action.Add( new appGimmickAction_Nut( this ) );
		m_Action.Add( new appGimmickAction_Dead( this ) );
		if( m_Element.isLauncher )
		{
			// The cannon variant is chosen when a cannon_eff01 child exists anywhere under the
			// gimmick.
			if( gameObject.FindChildAll( "cannon_eff01" ) != null ) { m_Action.Add( new appGimmickAction_ProjectileCannon( this ) ); }
			else { m_Action.Add( new appGimmickAction_Projectile( this ) ); }
		}
	}

	/// <summary>
	/// gambit：攻撃で発射台は弾のある限り撃つ行動へ
	/// </summary>
	public override void OnGambitEvent( appGambitCommand.Type gambitType )
	{
		base.OnGambitEvent( gambitType );
		switch( gambitType )
		{
		case appGambitCommand.Type.ATTACK_1:
		case appGambitCommand.Type.ATTACK_2:
		case appGambitCommand.Type.ATTACK_3:
			// Only launchers that can still fire act. Other gimmicks and other command types get
			// only the base handling.
			if( m_Element.isLauncher && m_Element.isEnableFire ) { RequestAction( appGimmickAction.Type.ACTION ); }
			break;
		}
	}

	/// <summary>
	/// 発射台の弾はパーティ（味方側）を狙う。爆弾の弾は要素の攻撃判定のまま敵に当たる
	/// </summary>
	protected override appProjectile CreateProjectile( appSpecialParam.Attack special, AttackParam atkParam, GameObject attach, Vector3 pos, Vector3 target, sysHitController.Result hitResult )
	{
		// Non-launchers and bombs keep the base projectile. Other launchers use the ally-targeted
		// creation, which takes the damage projectile id from the attack parameters and ignores
		// special, attach and hitResult.
		if( !m_Element.isLauncher || this is appGimmickBomb ) { return base.CreateProjectile( special, atkParam, attach, pos, target, hitResult ); }
		return appProjectileManager.instance.CreateProjectileTargetAlly( GetObjectLayer(), m_ElementBase, pos, target, atkParam.param.damageProjectile.id );
	}

	/// <summary>
	/// 死亡：倒された(DEAD)の行動を持つギミックはそこへ移る（宝箱は開いて中身を出す）
	/// </summary>
	protected override void OnDead()
	{
		base.OnDead();
		if( !RequestAction( appGimmickAction.Type.DEAD ) )
		{
			// When the normal request is refused, the forced request is used so the gimmick still
			// moves to DEAD.
			RequestActionForce( appGimmickAction.Type.DEAD );
		}
	}

	/// <summary>
	/// セットアップ開始：読んだバンドルからモデルを生成して子にする
	/// </summary>
	protected override void StateSetup_Begin( sysStateMachine state )
	{
		base.StateSetup_Begin( state );
		// Returns when nothing was loaded or a model already exists, so a repeated setup does not
		// add a second model.
		if( m_LoadRequest == null || m_Model != null ) { return; }
		appObjectData.AssetBase asset = m_ElementBase.dataBase.GetAsset();
		// Prefers the asset's object name and falls back to its file name, which is the name used
		// for the bundle path.
		string name = !string.IsNullOrEmpty( asset.GetObjectName() ) ? asset.GetObjectName() : asset.GetFileName();
		GameObject prefab = LoadRequest( name );
		if( prefab == null ) { return; }
		m_Model = Instantiate( prefab ) as GameObject;
		// Parented at zero local offset so the model sits at the gimmick's origin before
		// SetupModel runs.
		m_Model.transform.parent = transform;
		m_Model.transform.localPosition = Vector3.zero;
		SetupModel();
	}
}

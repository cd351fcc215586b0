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
		// 行動は派生クラスが SetupAction で登録する（宝箱: 待機と倒された）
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
	/// 死亡：倒された(DEAD)の行動を持つギミックはそこへ移る（宝箱は開いて中身を出す）
	/// </summary>
	protected override void OnDead()
	{
		base.OnDead();
		if( !RequestAction( appGimmickAction.Type.DEAD ) )
		{
			RequestActionForce( appGimmickAction.Type.DEAD );
		}
	}

	/// <summary>
	/// セットアップ開始：読んだバンドルからモデルを生成して子にする
	/// </summary>
	protected override void StateSetup_Begin( sysStateMachine state )
	{
		base.StateSetup_Begin( state );
		if( m_LoadRequest == null || m_Model != null ) { return; }
		appObjectData.AssetBase asset = m_ElementBase.dataBase.GetAsset();
		string name = !string.IsNullOrEmpty( asset.GetObjectName() ) ? asset.GetObjectName() : asset.GetFileName();
		GameObject prefab = LoadRequest( name );
		if( prefab == null ) { return; }
		m_Model = Instantiate( prefab ) as GameObject;
		m_Model.transform.parent = transform;
		m_Model.transform.localPosition = Vector3.zero;
		SetupModel();
	}
}

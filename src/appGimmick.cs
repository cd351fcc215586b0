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
		return base.Initialize( element );
	}
}

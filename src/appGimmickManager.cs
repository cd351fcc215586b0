/*
 * Scene component that creates gimmick elements from parameter ids. The latest awakened instance
 * is exposed statically, and an isValid flag is set by Initialize and cleared by Release.
 */
using UnityEngine;

/// <summary>
/// ギミック管理
///   パラメータIDからギミック要素を作ります（ギミックは敵側）
/// </summary>
[AddComponentMenu("Scripts/Objects/Gimmick/appGimmickManager")]
public class appGimmickManager : sysMonoBehaviour
{
	private static appGimmickManager m_Instance = null;
	public static appGimmickManager instance { get { return m_Instance; } }

	private bool m_Valid = false;
	public bool isValid { get { return m_Valid; } }

	void Awake()
	{
		// The latest Awake wins. Release does not clear this reference.
		m_Instance = this;
	}

	public new bool Initialize()
	{
		base.Initialize();
		m_Valid = true;
		return true;
	}

	public override void Release()
	{
		m_Valid = false;
		base.Release();
	}

	/// <summary>
	/// ギミック要素生成
	/// </summary>
	public appGimmickElement CreateElement(string guid, appObjectLayer layer, int lv, string id, Vector3 pos)
	{
		appGimmickParam.Data data = appGimmickParam.GetData(id);
		if (data == null)
		{
			// An unknown id logs an error and returns null, so callers must handle null.
			appDebugMenu.LogError("ギミックパラメータが存在しません > " + id);
			return null;
		}
		appGimmickElement element = new appGimmickElement(data);
		// Each gimmick is initialized on the enemy side before its position is set.
		element.Initialize(guid, layer, appObject.Side.ENEMY, lv, id);
		element.SetPos(pos);
		return element;
	}
}

/*
 * Keeps a fixed set of static layers. Each layer holds characters and gimmicks grouped by side, a
 * list of stages, a scene root object, a hit controller and a position offset. Create builds every
 * layer from scratch, calling Destroy first so any existing ones are torn down. Objects created
 * through a layer are parented under its root and recorded in its lists, so Release, Destroy(obj)
 * and the pause methods can reach them later. Stages are created and destroyed through the stage
 * manager, and each stage is placed at its layer's offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// オブジェクトレイヤー
///   チームごとに1つ。キャラ・ギミック・ステージを保持し、当たり判定コントローラーと
///   座標オフセットを持ちます。レイヤー0がローカル（デフォルト）レイヤーです
/// </summary>
public class appObjectLayer
{
	/// <summary>
	/// レイヤー数（チーム数の上限）
	/// </summary>
	public static int LAYER_MAX = 4;

	/// <summary>
	/// レイヤー間の距離（互いのステージが重ならないように離す）
	/// </summary>
	public static Vector3 LAYER_INTERVAL = new Vector3(0.0f, 1000.0f, 0.0f);

	/// <summary>
	/// Shared by all static members and filled only by Create, so GetLayer, defaultLayer and
	/// CallAll find nothing before Create or after Destroy.
	/// </summary>
	private static List<appObjectLayer> m_Layers = new List<appObjectLayer>();

	public static appObjectLayer defaultLayer { get { return m_Layers.Count > 0 ? m_Layers[0] : null; } }

	public int index;
	public Vector3 offset = Vector3.zero;
	public sysHitController hitController;

	private GameObject m_Root;
	private int m_ElementNumber = 0;
	private Dictionary<appObject.Side, List<appObject>> m_Charas = new Dictionary<appObject.Side, List<appObject>>();
	private Dictionary<appObject.Side, List<appObject>> m_Gimmicks = new Dictionary<appObject.Side, List<appObject>>();
	private List<appObject> m_Stages = new List<appObject>();

	public GameObject root { get { return m_Root; } }

	/// <summary>
	/// 全レイヤー生成
	/// </summary>
	public static void Create()
	{
		// Tearing down first lets Create be called again without leaving old roots, controllers or
		// objects behind.
		Destroy();
		for (int i = 0; i < LAYER_MAX; i++)
		{
			appObjectLayer layer = new appObjectLayer();
			layer.index = i;
			// Layers are spaced along y: with LAYER_INTERVAL (0,1000,0), layer 2 gets (0,2000,0),
			// which CreateStage hands to the stage manager.
			layer.offset = LAYER_INTERVAL * i;
			layer.m_Root = new GameObject("ObjectLayer" + i);
			// Layer 0 borrows the default controller when there is one; Release checks for it so
			// the shared controller is never removed.
			layer.hitController = (i == 0 && sysHitController.defaultController != null) ? sysHitController.defaultController : sysHitController.AddController();
			m_Layers.Add(layer);
		}
	}

	/// <summary>
	/// 全レイヤー破棄
	/// </summary>
	public static void Destroy()
	{
		for (int i = 0; i < m_Layers.Count; i++)
		{
			m_Layers[i].Release();
		}
		m_Layers.Clear();
	}

	public static appObjectLayer GetLayer(int index)
	{
		if (index < 0 || index >= m_Layers.Count) { return null; }
		return m_Layers[index];
	}

	public static int GetLayerNum()
	{
		return m_Layers.Count;
	}

	public static void CallAll(Action<appObjectLayer> func)
	{
		for (int i = 0; i < m_Layers.Count; i++)
		{
			if (m_Layers[i] != null) { func(m_Layers[i]); }
		}
	}

	private void Release()
	{
		foreach (List<appObject> list in m_Charas.Values) { ReleaseList(list); }
		foreach (List<appObject> list in m_Gimmicks.Values) { ReleaseList(list); }
		ReleaseList(m_Stages);
		m_Charas.Clear();
		m_Gimmicks.Clear();
		// Only controllers that are not the default one are removed, because layer 0 may have
		// borrowed the default in Create.
		if (hitController != null && hitController != sysHitController.defaultController)
		{
			sysHitController.RemoveController(hitController);
		}
		hitController = null;
		if (m_Root != null)
		{
			UnityEngine.Object.Destroy(m_Root);
			m_Root = null;
		}
	}

	private static void ReleaseList(List<appObject> list)
	{
		// Copying and clearing first makes the loop run over a fixed snapshot, even if the list
		// changes while objects are released.
		appObject[] array = list.ToArray();
		list.Clear();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i].Release();
				UnityEngine.Object.Destroy(array[i].gameObject);
			}
		}
	}

	/// <summary>
	/// 要素の通し番号（index の下位16bit）
	/// </summary>
	public int NewElementNumber()
	{
		// Post-increment: the first call on a layer returns 0, the next 1, and so on. The counter
		// is per layer and starts at 0 for each layer Create makes.
		return m_ElementNumber++;
	}

	/// <summary>
	/// 奥行き（レイヤーのオフセット）
	/// </summary>
	public Vector3 GetDepth()
	{
		return offset;
	}

	/// <summary>
	/// A side with no entry gets a new empty list stored for it, so callers get a live list they
	/// can add to, and the same list on later calls.
	/// </summary>
	private List<appObject> GetList(Dictionary<appObject.Side, List<appObject>> table, appObject.Side side)
	{
		List<appObject> list;
		if (!table.TryGetValue(side, out list))
		{
			list = new List<appObject>();
			table.Add(side, list);
		}
		return list;
	}

	public List<appObject> GetCharaList(appObject.Side side)
	{
		return GetList(m_Charas, side);
	}

	public List<appObject> GetGimmickList(appObject.Side side)
	{
		return GetList(m_Gimmicks, side);
	}

	/// <summary>
	/// キャラとギミックをまとめて返す
	/// </summary>
	public List<appObject> GetObjectList(appObject.Side side)
	{
		// The result is a new list, characters first and then gimmicks, so changing it does not
		// touch the layer's own lists.
		List<appObject> list = new List<appObject>(GetCharaList(side));
		list.AddRange(GetGimmickList(side));
		return list;
	}

	public appChara CreateChara(appCharaElement element)
	{
		// After Release the root is null and null is passed as the parent. A result that is not an
		// appChara becomes null and is not recorded.
		appChara chara = appObjectUtil.Create(m_Root != null ? m_Root.transform : null, element) as appChara;
		if (chara != null)
		{
			GetCharaList(element.GetSide()).Add(chara);
		}
		return chara;
	}

	public appGimmick CreateGimmick(appGimmickElement element)
	{
		appGimmick gimmick = appObjectUtil.Create(m_Root != null ? m_Root.transform : null, element) as appGimmick;
		if (gimmick != null)
		{
			GetGimmickList(element.GetSide()).Add(gimmick);
		}
		return gimmick;
	}

	public appStage CreateStage(int playerId, string id)
	{
		appStage stage = appStageManager.instance.Create(playerId, id, offset);
		if (stage != null)
		{
			stage.SetObjectLayer(this);
			m_Stages.Add(stage);
		}
		return stage;
	}

	public void DestroyStage(appStage stage)
	{
		if (stage == null) { return; }
		// The stage leaves this layer's list before the manager destroys it.
		m_Stages.Remove(stage);
		appStageManager.instance.Destroy(stage);
	}

	/// <summary>
	/// オブジェクト破棄（フレーム終わりに消える）
	/// </summary>
	public void Destroy(appObject obj)
	{
		if (obj == null) { return; }
		// Every side list is searched because the object's side is not looked up. List.Remove does
		// nothing when the item is absent, and stages are not searched here.
		foreach (List<appObject> list in m_Charas.Values) { list.Remove(obj); }
		foreach (List<appObject> list in m_Gimmicks.Values) { list.Remove(obj); }
		obj.Release();
		UnityEngine.Object.Destroy(obj.gameObject);
	}

	/// <summary>
	/// 行動停止（判定を満たすキャラのみ）
	/// </summary>
	public void SetActionPause(bool sw, Func<appObject, bool> comparison)
	{
		foreach (List<appObject> list in m_Charas.Values)
		{
			SetActionPause(list, sw, comparison);
		}
	}

	/// <summary>
	/// ギミックの行動停止
	/// </summary>
	public void SetGimmickActionPause(bool sw, Func<appObject, bool> comparison)
	{
		foreach (List<appObject> list in m_Gimmicks.Values)
		{
			SetActionPause(list, sw, comparison);
		}
	}

	private static void SetActionPause(List<appObject> list, bool sw, Func<appObject, bool> comparison)
	{
		appObject[] array = list.ToArray();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] == null) { continue; }
			// A null comparison pauses or resumes every non-null object in the list.
			if (comparison == null || comparison(array[i]))
			{
				array[i].SetActionPause(sw);
			}
		}
	}
}

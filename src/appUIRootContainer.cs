/*
 * Keeps a scene-wide registry of UI anchors and pooled UI prefabs. CacheLoad loads a fixed table
 * of prefabs one by one into a key-to-asset map. GetCacheAlloc then hands out a pooled instance
 * for a key or instantiates a new one from that asset. Instances carrying appUI3D are tracked in a
 * per-key used list. Each Update deactivates destroyed or release-flagged instances and moves them
 * to the empty list. Awake publishes the static instance, so Anchor3D and Anchor2D depend on it
 * having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// ゲーム内で使うUIのキャッシュクラス
[AddComponentMenu("Scripts/Ui/appUIRootContainer")]
public class appUIRootContainer : MonoBehaviour
{
	private static appUIRootContainer _instance = null;
	public static appUIRootContainer instance { get { return _instance; } }

	private Transform m_Anchor3D = null;
	public static Transform Anchor3D { get { return _instance.m_Anchor3D; } }
	private Transform m_Anchor2D = null;
	public static Transform Anchor2D { get { return _instance.m_Anchor2D; } }

	void Awake()
	{
		_instance = this;

		// 検出
		Transform thisTransform = this.transform;

		{
			// 3D
			GameObject work = GameObjectUtil.FindChildAll(thisTransform, "Anchor3D");
			if (work != null)
				m_Anchor3D = work.transform;
			else
				Debug.LogWarning("Anchor3D がない");
		}

		{
			// 2D
			GameObject work = GameObjectUtil.FindChildAll(thisTransform, "Anchor2D");
			if (work != null)
				m_Anchor2D = work.transform;
			else
				Debug.LogWarning("Anchor2D がない");
		}
	}

	void Update()
	{
		// キャッシュの死んでるのを回収
		UpdateCache();
	}

// キャッシュ処理

	private void UpdateCache()
	{
		// キャッシュリストを更新
		foreach (var pair in m_Caches)
		{
			CacheInfo info = pair.Value;

			if (info != null)
			{
				for (int i = 0; i < info.used.Count; i++)
				{
					appUI3D ui = info.used[i];

					// Destroyed entries are moved too, as nulls; Alloc discards them when it
					// reaches them.
					if (ui == null || ui.isRelease)
					{
						if (ui != null)
						{
							ui.gameObject.SetActive(false);
						}
						info.used.RemoveAt(i);
						info.empty.Add(ui);
						// Steps back so the element shifted into slot i by RemoveAt is not
						// skipped.
						i--;
					}

				}
			}
		}

	}


	// キャッシュデータ
	class CacheInfo
	{
		public string name = string.Empty;
		public List<appUI3D> empty = new List<appUI3D>();
		public List<appUI3D> used = new List<appUI3D>();

		public CacheInfo(string _name)
		{
			name = _name;
		}

		public void Initialize()
		{
			for (int i = 0; i < empty.Count; i++)
			{
				empty[i].gameObject.SetActive(false);
			}	
		}

		public void AddUsed(appUI3D ui)
		{
			if (ui == null) return;

			ui.gameObject.SetActive(true);
			// Initialize runs on every hand-out, which also clears any earlier auto-release
			// setting on appUI3D.
			ui.Initialize();
			used.Add(ui);
		}

		/// <summary>
		/// Takes the first usable entry from the empty list and drops null or destroyed entries on
		/// the way. It returns null when none remain, and the caller then creates a new instance.
		/// </summary>
		public appUI3D Alloc()
		{
			// 空きから探す
			appUI3D ret = null;
			if (empty.Count > 0)
			{
				// あるときは使う
				ret = empty[0];
				empty.RemoveAt(0);

				// null データが複数ある場合もありえるので
				while (ret == null || ret.gameObject == null)
				{
					if (empty.Count == 0)
						return null;

					ret = empty[0];
					empty.RemoveAt(0);
				}

				ret.gameObject.SetActive(true);
				ret.Initialize();
				used.Add(ret);
				return ret;
			}

			return ret;
		}
	}


//------------------------- 

	// uiをキャッシュから取得
	public System.Collections.IEnumerator CacheLoad()
	{
		string[,] cache_tbl = new string[,]
		{
			{ appUITouchPos.key, appUITouchPos.loadPath },
			{ appUIDamageCount.key, appUIDamageCount.loadPath },
			{ appUIFadeText.key, appUIFadeText.loadPath},
			{ appUICountText.key, appUICountText.loadPath },
			{ appUIGauge.key, appUIGauge.loadPath },
			{ appUICharaStatus.key, appUICharaStatus.loadPath },
			{ appUISpecialDamageCount.key, appUISpecialDamageCount.loadPath },
			{ appUIProjectile.key, appUIProjectile.loadPath },
			{ appUIBBPart.key, appUIBBPart.loadPath },
			{ appUIPlayerCount.key, appUIPlayerCount.loadPath },
		};

		ResourceRequest req = null;

		int max = cache_tbl.GetLength(0);
		for (int i = 0; i < max; i++)
		{
			string key = cache_tbl[i,0];
			string path = cache_tbl[i,1];

			req = Resources.LoadAsync(path);

			if (req == null)
			{
				appDebugMenu.LogError("ui cache error > " + cache_tbl[i, 1]);
				continue;
			}

			// Waits one frame at a time, so the loads run one after another rather than together.
			while (!req.isDone)
			{
				yield return null;
			}

			// A failed load leaves asset null, but the key is still stored, and GetCache then
			// returns null for it.
			this.m_LoadCaches.Add(key, req.asset);
		}

		yield break;
	}

	private Dictionary<string, UnityEngine.Object> m_LoadCaches = new Dictionary<string, UnityEngine.Object>();
	private Dictionary<string, CacheInfo> m_Caches = new Dictionary<string, CacheInfo>();

	// prefabを取得 キャッシュしやし
	public GameObject GetCache(string key)
	{
		// Returns null for an unknown key or for an asset that is not a GameObject.
		if (m_LoadCaches.ContainsKey(key))
		{
			return m_LoadCaches[key] as GameObject;
		}

		return null;
	}
	
	public GameObject GetCacheAlloc(string key)
	{
		// キャッシュテーブルがまだあるか
		CacheInfo cache = null;
	
		// Creates the per-key pool on first request, so later Update passes can track its
		// instances.
		if (m_Caches.ContainsKey(key))
		{
			cache = m_Caches[key];
		}
		else
		{
			cache = new CacheInfo(key);
			m_Caches.Add(key, cache);
		}
		
		// キャッシュデータがあるかどうかをチェック
		if (cache != null)
		{
			// あるときは、取りだしてみる
			appUI3D ret = cache.Alloc();
			if (ret != null)
			{
				// 見つかったのでここで返す
				return ret.gameObject;
			}
		}

		// ないときは作らないといけない
		return CreateNew(key);
	}

	/// <summary>
	/// Clones the loaded asset. Only clones that carry appUI3D go into the used list; others are
	/// returned untracked and never pooled. If the key has no loaded asset it returns null.
	/// </summary>
	public GameObject CreateNew(string key)
	{
		// キャッシュテーブルがまだあるか
		CacheInfo cache = null;

		if (m_Caches.ContainsKey(key))
		{
			cache = m_Caches[key];
		}
		else
		{
			cache = new CacheInfo(key);
			m_Caches.Add(key, cache);
		}

		// キャッシュをもとに新規に作る
		GameObject template = GetCache(key);
		if (template != null)
		{
			GameObject work = GameObject.Instantiate(template) as GameObject;
			if (work != null)
			{
				// キャッシュにあるなら使用中リストに追加する
				appUI3D ui = work.GetComponent<appUI3D>();
				if (ui != null)
				{
					// cacheにもひもづける
					cache.AddUsed(ui);
				}

				return work;
			}
		}

		return null;
	}


	// 作ったUIをキャッシュリストに登録する
	public bool Reuse(string key, appUI3D instance)
	{
		// Returns false for keys never passed to GetCacheAlloc or CreateNew, since only those
		// create the pool.
		if (!m_Caches.ContainsKey(key)) return false;

		CacheInfo cache = m_Caches[key];
		cache.AddUsed(instance);

		return true;
	}

	public List<appUI3D> GetUsedListFromCach(string key)
	{
		if (!m_Caches.ContainsKey(key)) return null;
		
		CacheInfo cache = m_Caches[key];

		// Returns the pool's live list rather than a copy, so removing entries from it stops their
		// tracking.
		return cache.used;
	}


}

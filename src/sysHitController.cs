/*
 * Keeps every live controller in a static list, with at most one default made by Create, and each
 * controller holds the hit objects registered to it. PreparationAll runs Preparation on each
 * controller, which bumps the frame counter and clears the stored result of every registered
 * object, so results read after the checks belong to the current frame. The shape queries walk the
 * object list, skip terrain lines and disabled objects, filter by category bits and fill a caller
 * array or a new list. The terrain queries gather enabled sysHitObjectGeoLine objects into a
 * reused scratch list and ask each one for floor crossings, wall stops or touches.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of hit objects that can touch each other (one per object layer, plus a default one and
/// extra ones such as the items'). PreparationAll, called at the start of each frame, clears the
/// results of the last frame; the checks then test the current shapes on request and fill the
/// caller's arrays.
/// </summary>
public class sysHitController
{
	/// <summary>
	/// 判定結果：当たった判定とその結果
	/// </summary>
	public class Result
	{
		/// <summary>
		/// The object that was touched; result is a copy of the data for that pair, since
		/// sysHitObject.Result is a struct.
		/// </summary>
		public sysHitObject obj;
		public sysHitObject.Result result;

		public Result()
		{
		}

		public Result(sysHitObject o, sysHitObject.Result r)
		{
			obj = o;
			result = r;
		}
	}

	/// <summary>
	/// Also held in s_Controllers; Create fills it only while it is null, and Destroy or
	/// RemoveController set it back to null.
	/// </summary>
	private static sysHitController s_Default = null;
	/// <summary>
	/// Every controller made by Create or AddController, in creation order; PreparationAll walks
	/// this list.
	/// </summary>
	private static List<sysHitController> s_Controllers = new List<sysHitController>();

	private List<sysHitObject> m_Objects = new List<sysHitObject>();
	/// <summary>
	/// CollectGeo clears and refills this list and returns it to the caller, so its contents hold
	/// only until the next terrain query on this controller.
	/// </summary>
	private List<sysHitObject> m_GeoTmp = new List<sysHitObject>();
	/// <summary>
	/// Floor hits gathered and sorted by GeoHitCheckFloorsImpl before they are copied to the
	/// caller's array.
	/// </summary>
	private List<sysHitObject> m_Work = new List<sysHitObject>();
	/// <summary>
	/// Counts Preparation calls from 0, so the first prepared frame reads 1.
	/// </summary>
	private int m_Frame = 0;

	public static sysHitController defaultController { get { return s_Default; } }

	public List<sysHitObject> objects { get { return m_Objects; } }
	public int frame { get { return m_Frame; } }

	///////////////////////////////////////////////////////////////////////////
	// 生成・破棄
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// デフォルトコントローラーの生成
	/// </summary>
	public static void Create()
	{
		// Repeated calls keep the existing default instead of adding a second controller.
		if(s_Default == null)
		{
			s_Default = new sysHitController();
			s_Controllers.Add(s_Default);
		}
	}

	/// <summary>
	/// 全コントローラーの破棄
	/// </summary>
	public static void Destroy()
	{
		for(int i = 0; i < s_Controllers.Count; i++)
		{
			// Each controller's object list is emptied before the controllers are dropped, so a
			// reference kept elsewhere sees no objects.
			s_Controllers[i].m_Objects.Clear();
		}
		s_Controllers.Clear();
		s_Default = null;
	}

	public static sysHitController AddController()
	{
		sysHitController c = new sysHitController();
		s_Controllers.Add(c);
		return c;
	}

	public static void RemoveController(sysHitController c)
	{
		if(c == null)
		{
			return;
		}
		s_Controllers.Remove(c);
		c.m_Objects.Clear();
		// Removing the default also clears defaultController, so a later Create builds a new one.
		if(s_Default == c)
		{
			s_Default = null;
		}
	}

	/// <summary>
	/// フレーム開始：前フレームの結果をクリア
	/// </summary>
	public static void PreparationAll()
	{
		for(int i = 0; i < s_Controllers.Count; i++)
		{
			s_Controllers[i].Preparation();
		}
	}

	public void Preparation()
	{
		m_Frame++;
		for(int i = 0; i < m_Objects.Count; i++)
		{
			// Clearing each result here means a result read after this frame's queries was written
			// during this frame.
			m_Objects[i].result.Clear();
		}
	}

	public void Register(sysHitObject obj)
	{
		// Null and objects already in the list are ignored, so a second Register of the same
		// object adds nothing.
		if(obj != null && !m_Objects.Contains(obj))
		{
			m_Objects.Add(obj);
		}
	}

	public void Unregister(sysHitObject obj)
	{
		m_Objects.Remove(obj);
	}

	///////////////////////////////////////////////////////////////////////////
	// 形状同士
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// obj のマスクにあるカテゴリの有効な判定と重なりを調べる(自身は除く)
	/// </summary>
	public int HitChecks(sysHitObject obj, ref Result[] results)
	{
		if(obj == null)
		{
			return 0;
		}
		if(results == null)
		{
			// A null array gets room for four hits; a longer array raises the limit, and the loop
			// stops as soon as it is full.
			results = new Result[4];
		}
		int count = 0;
		sysHitObject.Result res = default(sysHitObject.Result);
		for(int i = 0; i < m_Objects.Count && count < results.Length; i++)
		{
			sysHitObject target = m_Objects[i];
			// Terrain lines are left to the Geo queries, and obj is never tested against itself.
			if(target == obj || target is sysHitObjectGeoLine || !target.IsHitEnable())
			{
				continue;
			}
			// Only obj's mask is consulted; the target's own mask plays no part.
			if(!obj.IsMask(target.category))
			{
				continue;
			}
			if(obj.Overlap(target, ref res))
			{
				results[count++] = new Result(target, res);
			}
		}
		// Slots after the last hit are set to null so entries from an earlier call can't be read
		// as hits.
		for(int i = count; i < results.Length; i++)
		{
			results[i] = null;
		}
		if(count > 0)
		{
			// obj keeps the data of the first hit in registration order, not of the nearest one.
			obj.result = results[0].result;
		}
		return count;
	}

	public int HitChecks(sysHitObjectSphere2D obj, ref Result[] results)
	{
		// The cast makes the call bind to the general overload instead of calling this one again.
		return HitChecks((sysHitObject)obj, ref results);
	}

	/// <summary>
	/// obj と重なっている判定を全て返す
	/// </summary>
	public List<Result> HitChecks(sysHitObject obj)
	{
		// No cap on the number of hits; null obj or no overlap gives an empty list.
		List<Result> list = new List<Result>();
		if(obj == null)
		{
			return list;
		}
		sysHitObject.Result res = default(sysHitObject.Result);
		for(int i = 0; i < m_Objects.Count; i++)
		{
			sysHitObject target = m_Objects[i];
			if(target == obj || target is sysHitObjectGeoLine || !target.IsHitEnable())
			{
				continue;
			}
			if(!obj.IsMask(target.category))
			{
				continue;
			}
			if(obj.Overlap(target, ref res))
			{
				list.Add(new Result(target, res));
			}
		}
		return list;
	}

	/// <summary>
	/// 指定カテゴリの判定とレイ(タッチ)の判定
	/// </summary>
	public int HitChecks(sysHitObject.Category[] categories, Ray ray, ref Result[] results)
	{
		if(results == null)
		{
			results = new Result[4];
		}
		// Example: PLAYER_BODY (2) and ENEMY_BODY (5) give 4 | 32 = 36. A null or empty array
		// leaves 0, so no target matches and the count is 0.
		int mask = 0;
		if(categories != null)
		{
			for(int i = 0; i < categories.Length; i++) { mask |= 1 << (int)categories[i]; }
		}
		int count = 0;
		sysHitObject.Result res = default(sysHitObject.Result);
		for(int i = 0; i < m_Objects.Count && count < results.Length; i++)
		{
			sysHitObject target = m_Objects[i];
			// No self is skipped here; every enabled shape whose category bit is set is tried
			// against the ray.
			if(target is sysHitObjectGeoLine || !target.IsHitEnable())
			{
				continue;
			}
			if((mask & (1 << (int)target.category)) == 0)
			{
				continue;
			}
			if(target.RayTest(ray, ref res))
			{
				results[count++] = new Result(target, res);
			}
		}
		for(int i = count; i < results.Length; i++)
		{
			results[i] = null;
		}
		return count;
	}

	///////////////////////////////////////////////////////////////////////////
	// 地形
	///////////////////////////////////////////////////////////////////////////
	// 判定対象の地形を集める
	private List<sysHitObject> CollectGeo(int selfMask, bool checkSelf, sysHitObject.Category self, int targetMask)
	{
		m_GeoTmp.Clear();
		for(int i = 0; i < m_Objects.Count; i++)
		{
			// Keeps enabled terrain whose category bit is in targetMask and, when checkSelf is
			// set, whose own mask holds self, so each terrain decides which bodies it stops.
			sysHitObjectGeoLine geo = m_Objects[i] as sysHitObjectGeoLine;
			if(geo == null || !geo.IsHitEnable())
			{
				continue;
			}
			if((targetMask & (1 << (int)geo.category)) == 0)
			{
				continue;
			}
			if(checkSelf && !geo.IsMask(self))
			{
				continue;
			}
			m_GeoTmp.Add(geo);
		}
		return m_GeoTmp;
	}

	private static int ToMask(sysHitObject.Category cat)
	{
		return 1 << (int)cat;
	}

	private static int ToMask(IList<sysHitObject.Category> cats)
	{
		int mask = 0;
		if(cats != null)
		{
			// A null list gives 0, which matches no terrain.
			for(int i = 0; i < cats.Count; i++) { mask |= 1 << (int)cats[i]; }
		}
		return mask;
	}

	/// <summary>
	/// from→to で横切る床(target のカテゴリ)を from に近い順に返す
	/// </summary>
	public int GeoHitCheckFloors(sysHitObject.Category target, Vector3 from, Vector3 to, ref sysHitObject[] hits)
	{
		// This form skips the self test, so every enabled terrain of that category counts whatever
		// its mask.
		return GeoHitCheckFloorsImpl(CollectGeo(0, false, target, ToMask(target)), from, to, ref hits);
	}

	public int GeoHitCheckFloors(sysHitObject.Category self, sysHitObject.Category target, Vector3 from, Vector3 to, ref sysHitObject[] hits)
	{
		return GeoHitCheckFloorsImpl(CollectGeo(0, true, self, ToMask(target)), from, to, ref hits);
	}

	public int GeoHitCheckFloors(sysHitObject.Category self, IList<sysHitObject.Category> targets, Vector3 from, Vector3 to, ref sysHitObject[] hits)
	{
		return GeoHitCheckFloorsImpl(CollectGeo(0, true, self, ToMask(targets)), from, to, ref hits);
	}

	public int GeoHitCheckFloors(sysHitObject.Category self, int targetMask, Vector3 from, Vector3 to, ref sysHitObject[] hits)
	{
		return GeoHitCheckFloorsImpl(CollectGeo(0, true, self, targetMask), from, to, ref hits);
	}

	private int GeoHitCheckFloorsImpl(List<sysHitObject> geos, Vector3 from, Vector3 to, ref sysHitObject[] hits)
	{
		m_Work.Clear();
		for(int i = 0; i < geos.Count; i++)
		{
			sysHitObjectGeoLine geo = (sysHitObjectGeoLine)geos[i];
			if(geo.GeoHitCheckFloor(from, to))
			{
				m_Work.Add(geo);
			}
		}
		// Sorting reads each geo's result.intersection, set just above by GeoHitCheckFloor to its
		// nearest crossing, so no other query may run on those objects in between.
		m_Work.Sort((a, b) => (a.result.intersection - from).sqrMagnitude.CompareTo((b.result.intersection - from).sqrMagnitude));
		if(hits == null || hits.Length < m_Work.Count)
		{
			// The array is replaced only when too small, with at least two slots; entries after
			// the returned count are left as they were.
			hits = new sysHitObject[Mathf.Max(2, m_Work.Count)];
		}
		for(int i = 0; i < m_Work.Count; i++)
		{
			hits[i] = m_Work[i];
		}
		return m_Work.Count;
	}

	/// <summary>
	/// 位置が半径内で壁に触れているか
	/// </summary>
	public sysHitObject GeoHitCheckWall(sysHitObject.Category self, sysHitObject.Category target, Vector3 pos, float radius)
	{
		List<sysHitObject> geos = CollectGeo(0, true, self, ToMask(target));
		for(int i = 0; i < geos.Count; i++)
		{
			sysHitObjectGeoLine geo = (sysHitObjectGeoLine)geos[i];
			// Returns the first terrain that touches, in list order, not the nearest one.
			if(geo.GeoHitCheckTouch(pos, radius, true))
			{
				return geo;
			}
		}
		return null;
	}

	/// <summary>
	/// 横移動を壁で止める(止まった位置を intersection へ)
	/// </summary>
	public sysHitObject GeoCheckWall(sysHitObject.Category self, int targetMask, ref Vector3 intersection, Vector3 from, Vector3 to, float radius)
	{
		List<sysHitObject> geos = CollectGeo(0, true, self, targetMask);
		sysHitObject hit = null;
		// Each terrain tests the move up to the point left by the earlier ones, so cur is
		// shortened by every wall crossed and hit is the last terrain that shortened it; with no
		// wall intersection becomes to.
		Vector3 cur = to;
		for(int i = 0; i < geos.Count; i++)
		{
			sysHitObjectGeoLine geo = (sysHitObjectGeoLine)geos[i];
			Vector3 stop = cur;
			if(geo.GeoHitCheckWall(from, cur, radius, ref stop))
			{
				cur = stop;
				hit = geo;
			}
		}
		intersection = cur;
		return hit;
	}

	/// <summary>
	/// from→to で横切る一番近い床
	/// </summary>
	public sysHitObject GeoCheckFloor(sysHitObject.Category self, int targetMask, ref Vector3 intersection, Vector3 from, Vector3 to)
	{
		List<sysHitObject> geos = CollectGeo(0, true, self, targetMask);
		sysHitObject hit = null;
		// Squared distances from from keep the same order as real distances.
		float best = float.MaxValue;
		for(int i = 0; i < geos.Count; i++)
		{
			sysHitObjectGeoLine geo = (sysHitObjectGeoLine)geos[i];
			if(geo.GeoHitCheckFloor(from, to))
			{
				float d = (geo.result.intersection - from).sqrMagnitude;
				if(d < best)
				{
					best = d;
					hit = geo;
				}
			}
		}
		// With no floor crossed, intersection keeps the value the caller passed in.
		if(hit != null)
		{
			intersection = hit.result.intersection;
		}
		return hit;
	}
}

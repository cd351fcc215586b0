/*
 * Groups the sysHitObject shapes of one attack and applies each setting to all of them through the
 * private Call helper, which skips null slots. Update clears the last results, asks each enabled
 * hit's controller for its hits and keeps one result per target object, so Calc with the current
 * position goes first. The lookups then pick a result by index, by target or by nearest distance,
 * with an option to look only on the facing side. While SetEnable(false) holds, Update collects
 * nothing; Activate enables the set again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 *	@class	appAttackHit
 *	@brief	攻撃判定のまとまり
 *	        名前付きの判定を持ち、Activate で有効にした判定の当たり結果を Update で集めます
 */
public class appAttackHit
{
	/// <summary>
	/// Null until the first Add, which every method checks for; each Add makes it one slot longer.
	/// </summary>
	private sysHitObject[] m_Hits;
	private List<sysHitController.Result> m_Results = new List<sysHitController.Result>();
	/// <summary>
	/// Gates Update only; each hit also carries its own flags, set through SetEnable, EnableHit and
	/// DisableHit.
	/// </summary>
	private bool m_Enable = true;

	public appAttackHit() {}

	/// <summary>
	/// Gives out the internal array itself, which is null before any Add and after Release.
	/// </summary>
	public sysHitObject[] hits
	{
		get
		{
			return this.m_Hits;
		}
	}

	public void Initialize()
	{
		this.m_Results.Clear();
		this.m_Enable = true;
	}

	public void Release()
	{
		this.m_Results.Clear();
		this.m_Hits = null;
	}

	#region 登録
	public void Add(sysHitObject hit)
	{
		if (hit == null)
		{
			return;
		}
		// Each Add copies the array into one a slot longer, so adding n hits one by one copies
		// about n²/2 references.
		if (this.m_Hits == null)
		{
			this.m_Hits = new sysHitObject[] { hit };
		}
		else
		{
			Array.Resize(ref this.m_Hits, this.m_Hits.Length + 1);
			this.m_Hits[this.m_Hits.Length - 1] = hit;
		}
	}
	public void Add(sysHitObjectAABB hit) { this.Add((sysHitObject)hit); }
	public void Add(sysHitObjectOBB hit) { this.Add((sysHitObject)hit); }
	public void Add(sysHitObjectSphere2D hit) { this.Add((sysHitObject)hit); }
	public void Add(sysHitObjectAABB[] hits)
	{
		if (hits == null)
		{
			return;
		}
		for (int i = 0; i < hits.Length; i++)
		{
			this.Add((sysHitObject)hits[i]);
		}
	}
	#endregion

	#region 設定
	public void SetCategory(sysHitObject.Category category)
	{
		this.Call(delegate(sysHitObject hit) { hit.SetCategory(category); });
	}
	public void ClearMask()
	{
		this.Call(delegate(sysHitObject hit) { hit.ClearMask(); });
	}
	public void AddMask(sysHitObject.Category[] mask)
	{
		this.Call(delegate(sysHitObject hit) { hit.AddMask(mask); });
	}
	public void AddMask(sysHitObject.Category mask)
	{
		this.Call(delegate(sysHitObject hit) { hit.AddMask(mask); });
	}

	/// <summary>
	/// 判定全体の有効・無効（無効の間は結果を集めない）
	/// </summary>
	public void SetEnable(bool sw)
	{
		this.m_Enable = sw;
		this.Call(delegate(sysHitObject hit) { hit.SetEnable(sw); });
		// Disabling also drops the last results, so GetResultNum returns 0 until the set is
		// enabled and updated again.
		if (!sw)
		{
			this.m_Results.Clear();
		}
	}

	/// <summary>
	/// 個々の判定を全て有効・無効にする
	/// </summary>
	public void SetHitEnableAll(bool sw)
	{
		this.Call(delegate(sysHitObject hit)
		{
			if (sw) { hit.EnableHit(); } else { hit.DisableHit(); }
		});
	}

	/// <summary>
	/// 指定名の判定だけを有効にする
	/// </summary>
	public void Activate(string name)
	{
		// A null or empty name becomes hash 0, which is then passed to each hit's Equal check like
		// any other hash.
		int hash = string.IsNullOrEmpty(name) ? 0 : name.GetHashCode();
		this.m_Enable = true;
		this.Call(delegate(sysHitObject hit)
		{
			hit.SetEnable(true);
			if (hit.Equal(hash)) { hit.EnableHit(); } else { hit.DisableHit(); }
		});
	}

	/// <summary>
	/// 全判定を止める
	/// </summary>
	public void Disactivate()
	{
		this.SetHitEnableAll(false);
		this.m_Results.Clear();
	}

	public void SetOffset(Vector3 offset)
	{
		this.Call(delegate(sysHitObject hit) { hit.SetOffset(offset); });
	}
	public void SetSize(Vector3 size)
	{
		this.Call(delegate(sysHitObject hit) { hit.SetSize(size); });
	}
	public void SetRadius(float radius)
	{
		this.Call(delegate(sysHitObject hit) { hit.SetRadius(radius); });
	}
	public void SetRot(float x, float y, float z)
	{
		this.Call(delegate(sysHitObject hit) { hit.SetRot(x, y, z); });
	}
	#endregion

	#region 更新
	/// <summary>
	/// 位置を反映する
	/// </summary>
	public void Calc(Vector3 pos)
	{
		this.Call(delegate(sysHitObject hit) { hit.Update(pos); });
	}

	/// <summary>
	/// 位置とスケール（x が負なら左向き）を反映する
	/// </summary>
	public void Calc(Vector3 pos, Vector3 scale, bool force)
	{
		// A negative x scale, for example (-1, 1, 1), flips every hit with SetReverse before the
		// position is applied.
		bool reverse = scale.x < 0.0f;
		this.Call(delegate(sysHitObject hit)
		{
			hit.SetReverse(reverse);
			hit.Update(pos);
		});
	}

	/// <summary>
	/// 有効な判定の当たり結果を集める
	/// </summary>
	public void Update()
	{
		this.m_Results.Clear();
		if (!this.m_Enable || this.m_Hits == null)
		{
			return;
		}
		for (int i = 0; i < this.m_Hits.Length; i++)
		{
			sysHitObject hit = this.m_Hits[i];
			if (hit == null || hit.controller == null || !hit.IsHitEnable())
			{
				continue;
			}
			List<sysHitController.Result> list = hit.controller.HitChecks(hit);
			for (int j = 0; j < list.Count; j++)
			{
				// The same target touched by two boxes is reported once.
				if (this.m_Results.Find(r => r.obj == list[j].obj) == null)
				{
					this.m_Results.Add(list[j]);
				}
			}
		}
	}
	#endregion

	#region 結果
	public int GetResultNum()
	{
		return this.m_Results.Count;
	}

	public sysHitController.Result[] GetResults()
	{
		return this.m_Results.ToArray();
	}

	public sysHitController.Result GetResult(int index)
	{
		if (index < 0 || index >= this.m_Results.Count)
		{
			return null;
		}
		return this.m_Results[index];
	}

	public sysHitController.Result GetResult(sysHitObject target)
	{
		if (target == null)
		{
			return null;
		}
		return this.m_Results.Find(r => r.obj == target);
	}

	/// <summary>
	/// 向いている側で一番近い結果（なければ null）
	/// </summary>
	public sysHitController.Result GetResult(Vector3 pos, bool dircRight)
	{
		return this.FindNear(pos, dircRight, true);
	}

	/// <summary>
	/// AI 用：生きている相手のうち向いている側で一番近い結果
	/// </summary>
	public sysHitController.Result GetResultAi(Vector3 pos, bool dircRight)
	{
		// Example with pos.x = 0, facing right: targets at x = -1, 3 and 5 give the one at 3.
		// Unlike FindNear, this measures along x only, has no 0.01 margin and skips targets that
		// are not alive.
		sysHitController.Result best = null;
		float bestDist = float.MaxValue;
		for (int i = 0; i < this.m_Results.Count; i++)
		{
			sysHitController.Result r = this.m_Results[i];
			if (r == null || r.obj == null || !r.IsAlive())
			{
				continue;
			}
			float dx = r.obj.GetPos().x - pos.x;
			if ((dircRight && dx < 0.0f) || (!dircRight && dx > 0.0f))
			{
				continue;
			}
			float dist = Mathf.Abs(dx);
			if (dist < bestDist)
			{
				bestDist = dist;
				best = r;
			}
		}
		return best;
	}

	/// <summary>
	/// 一番近い結果
	/// </summary>
	public sysHitController.Result GetResultNear(Vector3 pos)
	{
		return this.FindNear(pos, true, false);
	}

	private sysHitController.Result FindNear(Vector3 pos, bool dircRight, bool checkDirc)
	{
		sysHitController.Result best = null;
		float bestDist = float.MaxValue;
		for (int i = 0; i < this.m_Results.Count; i++)
		{
			sysHitController.Result r = this.m_Results[i];
			if (r == null || r.obj == null)
			{
				continue;
			}
			float dx = r.obj.GetPos().x - pos.x;
			// Targets up to 0.01 on the wrong side still count, so one almost level with pos is
			// kept: facing right, dx = -0.005 passes and dx = -0.02 is skipped.
			if (checkDirc && ((dircRight && dx < -0.01f) || (!dircRight && dx > 0.01f)))
			{
				continue;
			}
			// Squared distance over all three axes, which is enough to order the results.
			float dist = (r.obj.GetPos() - pos).sqrMagnitude;
			if (dist < bestDist)
			{
				bestDist = dist;
				best = r;
			}
		}
		return best;
	}
	#endregion

	#region 範囲
	/// <summary>
	/// 指定名の判定の大きさ
	/// </summary>
	public Vector3 GetSize(string name)
	{
		// A name that matches no hit gives null, for which GetHitSize returns Vector3.zero.
		sysHitObject hit = this.FindHit(name);
		return GetHitSize(hit);
	}

	/// <summary>
	/// 攻撃範囲の先端の位置（向いている側）
	/// </summary>
	public Vector3 GetRange(Vector3 pos, bool dircRight)
	{
		sysHitObject hit = this.GetActiveHit();
		if (hit == null)
		{
			return pos;
		}
		Vector3 size = GetHitSize(hit);
		Vector3 offset = hit.GetOffset();
		// The reach is the offset's distance from the owner plus half the width: offset.x = 1 and
		// size.x = 2 give a point 2 ahead of pos, on the side dircRight picks.
		float x = Mathf.Abs(offset.x) + size.x * 0.5f;
		return new Vector3(pos.x + (dircRight ? x : -x), pos.y + offset.y, pos.z);
	}

	/// <summary>
	/// 有効な判定の矩形（位置はワールド）
	/// </summary>
	public Rect GetRect()
	{
		sysHitObject hit = this.GetActiveHit();
		if (hit == null)
		{
			return new Rect(0.0f, 0.0f, 0.0f, 0.0f);
		}
		Vector3 size = GetHitSize(hit);
		Vector3 center = hit.GetPos();
		// The rect is centred on the hit's world position: centre (4, 2) and size (2, 1) give x 3,
		// y 1.5, width 2, height 1.
		return new Rect(center.x - size.x * 0.5f, center.y - size.y * 0.5f, size.x, size.y);
	}

	private static Vector3 GetHitSize(sysHitObject hit)
	{
		sysHitObjectAABB aabb = hit as sysHitObjectAABB;
		if (aabb != null) { return aabb.size; }
		sysHitObjectOBB obb = hit as sysHitObjectOBB;
		if (obb != null) { return obb.size; }
		sysHitObjectSphere2D sphere = hit as sysHitObjectSphere2D;
		// A circle's size is its diameter on all three axes; shapes of any other type give zero.
		if (sphere != null) { float d = sphere.radius * 2.0f; return new Vector3(d, d, d); }
		return Vector3.zero;
	}

	private sysHitObject FindHit(string name)
	{
		if (this.m_Hits == null || string.IsNullOrEmpty(name))
		{
			return null;
		}
		int hash = name.GetHashCode();
		for (int i = 0; i < this.m_Hits.Length; i++)
		{
			if (this.m_Hits[i] != null && this.m_Hits[i].Equal(hash))
			{
				return this.m_Hits[i];
			}
		}
		return null;
	}

	private sysHitObject GetActiveHit()
	{
		if (this.m_Hits == null)
		{
			return null;
		}
		for (int i = 0; i < this.m_Hits.Length; i++)
		{
			if (this.m_Hits[i] != null && this.m_Hits[i].IsHitEnable())
			{
				return this.m_Hits[i];
			}
		}
		// With no hit enabled, the first slot is used, so range and rect still describe the first
		// shape; a null first slot gives the same result as having no hits.
		return this.m_Hits.Length > 0 ? this.m_Hits[0] : null;
	}
	#endregion

	/// <summary>
	/// Shared by all the setters; it reads the array at the time of the call, so hits added after a
	/// setting do not get that setting.
	/// </summary>
	private void Call(Action<sysHitObject> func)
	{
		if (this.m_Hits == null)
		{
			return;
		}
		for (int i = 0; i < this.m_Hits.Length; i++)
		{
			if (this.m_Hits[i] != null)
			{
				func(this.m_Hits[i]);
			}
		}
	}
}

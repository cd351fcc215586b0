/*
 * Holds the set of hit objects used for damage checks and applies enable state, category, masks
 * and transforms to each of them. Two flags decide the effective state: m_Enabled is the requested
 * on/off, and m_Ignore forces everything off while set. SetEnable and SetIgnore keep the hits in
 * step with both flags. Hits are looked up by a name hash, and Remove or Release disables them and
 * drops the array.
 */
using UnityEngine;
using System;

//----------------------------------------------------------------------------------------------------------------------
/**
 *	@class	appDamageHit
 *	@brief	ダメージ判定オブジェクト
 */
//----------------------------------------------------------------------------------------------------------------------
public class appDamageHit
{
	/// <summary>
	/// While true, SetEnable pushes false to every hit and EnableHit does nothing, whatever
	/// m_Enabled says.
	/// </summary>
	private	bool				m_Ignore;
	/// <summary>
	/// Requested state, kept even while ignored so that clearing the ignore flag restores it.
	/// </summary>
	private bool				m_Enabled;
	private	sysHitObject[]		m_Hits;
	
	// コンストラクタ
	public	appDamageHit(){}
	
	public sysHitObject[] hits
	{
		get
		{
			return this.m_Hits;
		}
	}
	
	// 初期化
	public void Initialize()
	{
		this.m_Enabled = false;
	}
	
	// 解放
	public	void Release()
	{
		this.Remove();
	}
	
	// 更新
	public void Update()
	{
		
	}
	
	// 計算
	public void Calc(Vector3 pos, Quaternion quat, bool force)
	{
		// With force set, isStatic is cleared only for the Update call and then restored, so
		// static hits move once without losing their static flag. Without force, static hits are
		// left where they are.
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				sysHitObject hit = this.m_Hits[i];
				if(force)
				{
					// 強制的に更新を促す
					bool isOldStatic = hit.isStatic;
					hit.isStatic = false;
					hit.Update(pos, quat);
					hit.isStatic = isOldStatic;
				}
				else if(!hit.isStatic)
				{
					// ステイックじゃない場合は動的に更新する
					hit.Update(pos, quat);
				}
			}
		}
	}

	// 計算
	public virtual void Calc(Transform transform, bool force)
	{
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				sysHitObject hit = this.m_Hits[i];
				if(force)
				{
					// 強制的に更新を促す
					bool isOldStatic = hit.isStatic;
					hit.isStatic = false;
					hit.Update(transform.position, transform.rotation);
					hit.isStatic = isOldStatic;
				}
				else if(!hit.isStatic)
				{
					// ステイックじゃない場合は動的に更新する
					hit.Update(transform.position, transform.rotation);
				}
			}
		}
	}
	
	// 全ヒットオブジェクトを(全部入れ替え用)登録
	public void Add(sysHitObject[] hits)
	{
		if(this.m_Hits == null)
		{
			// The first call keeps the caller's array itself. Later calls grow it with
			// Array.Resize and copy the new hits onto the end.
			this.m_Hits = hits;
		}
		else
		{
			int count = this.m_Hits.Length;
			
			Array.Resize(ref this.m_Hits, count + hits.Length);
			
			for(int i = 0;i < hits.Length;i++)
			{
				this.m_Hits[count++] = hits[i];
			}
		}
	}
	
	// ヒットオブジェクトの単体登録
	public void Add(sysHitObject hit)
	{
		if(this.m_Hits == null)
		{
			this.m_Hits = new sysHitObject[1]{hit};
		}
		else
		{
			int count = this.m_Hits.Length;
			
			Array.Resize(ref this.m_Hits, count + 1);
			this.m_Hits[count++] = hit;
		}
	}
	
	// 登録解除(オブジェクトのみ解除状態とする)
	public	void Remove()
	{
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				// Each hit is disabled before the array is dropped, so hits still referenced
				// elsewhere stop taking part.
				this.m_Hits[i].SetEnable(false);
			}
			this.m_Hits = null;
		}
	}
	
	// 攻撃判定が有効になっているヒットオブジェクトを返す
	public	sysHitObject	GetEnableHit()
	{
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				if(this.m_Hits[i].IsHitEnable())
				{
					return this.m_Hits[i];
				}
			}
		}
		return null;
	}
	
	public	sysHitObject[] GetHits()
	{
		return this.m_Hits;
	}
	
	// 名前からヒットオブジェクトを取得
	public	sysHitObject	GetHit(int nameHash)
	{
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				if(this.m_Hits[i].GetNameHash() == nameHash)
				{
					return this.m_Hits[i];
				}
			}
		}
		return null;
	}
	
	// 名前からヒットオブジェクトを取得
	public	sysHitObject	GetHit(string name)
	{
		// Matches only if the hit's stored name hash was computed with the same string
		// GetHashCode.
		return this.GetHit(name.GetHashCode());
	}
	
	// 判定を全て無視する状態にするかどうか
	public	void	SetIgnore(bool sw)
	{
		this.m_Ignore = sw;
		// Reapplies the last requested state so the hits reflect the new ignore value at once.
		this.SetEnable(this.m_Enabled);
	}
	
	// 全体の判定ON/OFF
	public void SetEnable(bool sw)
	{
		// 判定を一時的にキャンセル
		this.m_Enabled = sw;
		
		if(this.m_Ignore)
		{
			sw = false;
		}
		
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				this.m_Hits[i].SetEnable(sw);
			}
		}
	}
	
	// ヒットオブジェクトを有効化	// 名前で指定
	public void EnableHit(string name)
	{
		// Turning a single hit on is refused while the whole set is off or ignored; DisableHit
		// below has no such guard. Every hit whose name hash matches is switched, not only the
		// first.
		if(!this.m_Enabled || this.m_Ignore)
		{
			return;
		}
		
		if(this.m_Hits != null)
		{
			int nameHash = name.GetHashCode();
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				if(this.m_Hits[i].Equal(nameHash))
				{
					this.m_Hits[i].EnableHit();
				}
			}
		}
	}

	// ヒットオブジェクトを有効化解除
	public void DisableHit(string name)
	{
		if(this.m_Hits != null)
		{
			int nameHash = name.GetHashCode();
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				if(this.m_Hits[i].Equal(nameHash))
				{
					this.m_Hits[i].DisableHit();
				}
			}
		}
	}
	
	// 自信のカテゴリを設定
	public void SetCategory(sysHitObject.Category category)
	{
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				this.m_Hits[i].SetCategory(category);
			}
		}
	}
	
	// 判定可能なマスクをクリア
	public void ClearMask()
	{
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				this.m_Hits[i].ClearMask();
			}
		}
	}

	// 判定可能なマスクを追加
	public void AddMask(sysHitObject.Category category)
	{
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				this.m_Hits[i].AddMask(category);
			}
		}
	}
	
	// 判定可能なマスクを追加
	public	void	AddMask(sysHitObject.Category[] categorys)
	{
		if(this.m_Hits != null)
		{
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				this.m_Hits[i].AddMask(categorys);
			}
		}
	}
	
	// 有効か？
	public	bool	IsEnable()
	{
		// 判定を一時的にキャンセル
		if(this.m_Hits != null && this.m_Enabled && !this.m_Ignore)
		{
			// True needs the array, the requested state, no ignore, and at least one hit reporting
			// IsHitEnable. GetEnableHit checks only the last of these.
			for(int i = 0;i < this.m_Hits.Length;i++)
			{
				if(this.m_Hits[i].IsHitEnable())
				{
					return	true;
				}
			}
		}
		return	false;
	}
}

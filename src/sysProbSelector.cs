using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weighted picker over a private working copy of a probability table; Reset rebuilds the copy from
/// the table given at construction, so edits through Add, SetProb and the like never touch that
/// table.
/// </summary>
public class sysProbSelector<T>
{
	public class Prob
	{
		public T id;
		public float prob;
		public Prob(T _id, float _prob)
		{
			id = _id;
			prob = _prob;
		}
	}

	/// <summary>
	/// 比較デリゲート
	/// </summary>
	/// <param name="a">確率テーブルに保存されているID</param>
	/// <param name="b">検索したいID</param>
	/// <returns>true:検索結果にマッチ, false:検索結果にマッチしなかった</returns>
	public delegate bool Compare(T a, T b);

	
	private sysRandom m_Random = null;
	private List<Prob> m_ProbTblOrg = null;
	/// <summary>
	/// Null until Initialize runs; Select, Add, Remove and the other edit methods dereference it,
	/// so calling them before Initialize throws.
	/// </summary>
	private List<Prob> m_ProbTbl = null;
	/// <summary>
	/// With no compare delegate every lookup misses, so Add never adds and GetParam, SetProb and
	/// GetProb all find nothing.
	/// </summary>
	private Compare m_CompareFunc = null;
	

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="compareFunc">比較デリゲート</param>
	public sysProbSelector(Compare compareFunc)
	{
		m_ProbTblOrg = null;
		m_ProbTbl = null;
		
		m_CompareFunc = compareFunc;
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="tbl">確率リスト</param>
	/// <param name="compareFunc">比較デリゲート</param>
	public sysProbSelector(List<Prob> tbl, Compare compareFunc)
	{
		m_ProbTblOrg = tbl;
		m_ProbTbl = null;
		
		m_CompareFunc = compareFunc;
	}

	/// <summary>
	/// インデクサ
	/// </summary>
	/// <param name="index">インデックス</param>
	/// <returns>確率リストの該当インデックス</returns>
	public T this[int index]
	{
		get{ return m_ProbTbl[index].id; }
	}

	/// <summary>
	/// テーブルに登録されている項目数
	/// </summary>
	public int count
	{
		get{ return m_ProbTbl != null ? m_ProbTbl.Count : 0; }
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize()
	{
		m_ProbTbl = new List<Prob>();
		
		Reset();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="tbl">確率リスト</param>
	public void Initialize(List<Prob> tbl)
	{
		m_ProbTbl = new List<Prob>();
		
		Reset(tbl);
	}

	/// <summary>
	/// 解放
	/// </summary>
	public void Release()
	{
		m_ProbTblOrg = null;
		m_ProbTbl = null;
	}

	/// <summary>
	/// リセット
	/// </summary>
	public void Reset()
	{
		Reset(m_ProbTblOrg);
	}

	/// <summary>
	/// リセット
	/// </summary>
	/// <param name="tbl">確率リスト</param>
	private void Reset(List<Prob> tbl)
	{
		// Each entry is copied into a new Prob, so later prob edits stay out of the source table.
		m_ProbTbl.Clear();
		if( tbl == null ) return;
		
		for( int i = 0, ie = tbl.Count; i < ie; ++i )
		{
			m_ProbTbl.Add(new Prob(tbl[i].id, tbl[i].prob));
		}
	}

	/// <summary>
	/// 現在使われている配列を返す
	/// </summary>
	/// <returns></returns>
	public Prob[] ToArray()
	{
		return m_ProbTbl != null ? m_ProbTbl.ToArray() : null;
	}

	/// <summary>
	/// 指定IDと同じIDの確率情報を返す
	/// </summary>
	/// <param name="id">ID</param>
	/// <returns>確率情報</returns>
	public Prob GetParam(T id)
	{
		int index = _Search(id);
		if( index >= 0 )
		{
			return m_ProbTbl[index];
		}
		
		return null;
	}

	/// <summary>
	/// 乱数をセット
	/// </summary>
	/// <param name="random">乱数</param>
	public void SetRandom(sysRandom random)
	{
		m_Random = random;
	}

	/// <summary>
	/// 乱数をセット
	/// </summary>
	/// <param name="seed">シード値</param>
	public void SetRandom(int seed)
	{
		m_Random = new sysRandom();
		m_Random.SetSeed(seed);
	}

	/// <summary>
	/// 確率値の割合化
	/// </summary>
	public void ConvertRatio()
	{
		float sum = 0.0f;
		// Scales weights to fractions of their sum, e.g. 2, 6, 2 become 0.2, 0.6, 0.2.
		for( int i = 0; i < m_ProbTbl.Count; ++i )
		{
			sum += m_ProbTbl[i].prob;
		}
		
		// A zero or negative total cannot be divided, so every weight is set to 0 instead.
		if( sum <= 0.0f )
		{
			for( int i = 0; i < m_ProbTbl.Count; ++i )
			{
				m_ProbTbl[i].prob = 0.0f;
			}
			return;
		}
		
		for( int i = 0; i < m_ProbTbl.Count; ++i )
		{
			m_ProbTbl[i].prob = m_ProbTbl[i].prob / sum;
		}
	}

	/// <summary>
	/// IDを抽選する
	/// </summary>
	/// <returns>抽選されたID</returns>
	public T Select()
	{
		if( m_ProbTbl.Count == 0 ) return default(T);
		// A single entry is returned even when its weight is 0, unlike the zero-sum case below.
		if( m_ProbTbl.Count == 1 ) return m_ProbTbl[0].id;
		
		float sum = 0.0f;
		for( int i = 0; i < m_ProbTbl.Count; ++i )
		{
			sum += m_ProbTbl[i].prob;
		}
		// No positive total means nothing can be drawn, and default(T) is returned, the same as
		// for an empty table.
		if( sum <= 0.0f ) return default(T);
		
		// The draw is in [0, sum], and weights are subtracted in table order until the draw
		// reaches 0. With 1, 3 and a draw of 2.5, the first entry leaves 1.5 and the second leaves
		// -1.5, so the second is picked.
		float value = Mathf.Abs(m_Random != null ? m_Random.Range(0.0f, sum) : UnityEngine.Random.Range(0.0f, sum));
		for( int i = 0; i < m_ProbTbl.Count; ++i )
		{
			value -= m_ProbTbl[i].prob;
			// The <= test makes a draw of exactly 0 pick the first entry, even when that entry has
			// zero weight.
			if( value <= 0.0f ) return m_ProbTbl[i].id;
		}
		
		// Only reached if rounding leaves a positive remainder after every weight is subtracted,
		// or if a negative weight set through SetProb shrinks the sum.
		return default(T);
	}

	/// <summary>
	/// 確率情報を追加する
	/// </summary>
	/// <param name="id">ID</param>
	/// <param name="prob">確率</param>
	public void Add(T id, float prob)
	{
		// A duplicate ID is ignored, and the weight it came with is dropped.
		int index = _Search(id);
		if( index == -1 )
		{
			m_ProbTbl.Add(new Prob(id, prob));
		}
	}

	/// <summary>
	/// 確率情報を削除する
	/// </summary>
	/// <param name="id">ID</param>
	public void Remove(T id)
	{
		int index = _Search(id);
		if( index != -1 )
		{
			m_ProbTbl.RemoveAt(index);
		}
	}

	/// <summary>
	/// 確率値をセットする
	/// </summary>
	/// <param name="id">ID</param>
	/// <param name="prob">IDに対する確率</param>
	public void SetProb(T id, float prob)
	{
		int index = _Search(id);
		if( index >= 0 )
		{
			// Unlike AddProb and MulProb, this stores the value as given, negative values
			// included.
			m_ProbTbl[index].prob = prob;
		}
	}

	/// <summary>
	/// 確率値を返す
	/// </summary>
	/// <param name="id">ID</param>
	/// <returns>IDに対する確率</returns>
	public float GetProb(T id)
	{
		int index = _Search(id);
		if( index >= 0 )
		{
			return m_ProbTbl[index].prob;
		}
		
		return 0.0f;
	}

	/// <summary>
	/// 確率値を加算する　減算は負の値を指定で行う
	/// </summary>
	/// <param name="id">ID</param>
	/// <param name="prob">確率値（減算は負の値）</param>
	public void AddProb(T id, float prob)
	{
		int index = _Search(id);
		if( index >= 0 )
		{
			m_ProbTbl[index].prob += prob;
			// A weight is clamped at 0, so it never goes negative after a subtraction.
			if( m_ProbTbl[index].prob < 0.0f ) m_ProbTbl[index].prob = 0;
		}
	}

	/// <summary>
	/// 確率値に乗算する
	/// </summary>
	/// <param name="id">ID</param>
	/// <param name="rate">倍率</param>
	public void MulProb(T id, float rate)
	{
		int index = _Search(id);
		if( index >= 0 )
		{
			m_ProbTbl[index].prob *= rate;
			// A negative rate would flip the sign, so the result is clamped to 0.
			if( m_ProbTbl[index].prob < 0.0f ) m_ProbTbl[index].prob = 0;
		}
	}
	

	//==============================================================================
	// private method
	//==============================================================================

	/// <summary>
	/// 表を線形探索して情報をとりだす
	/// </summary>
	/// <param name="id">検索したいID</param>
	/// <returns>見つかった要素番号</returns>
	private int _Search(T id)
	{
		if( m_CompareFunc == null ) return -1;
		
		for( int i = 0; i < m_ProbTbl.Count; ++i )
		{
			if( m_CompareFunc(m_ProbTbl[i].id, id) ) return i;
		}
		return -1;
	}
}

/*
 * Holds a list of terrain segments in local space and keeps their world ends in step with the
 * object's pose: every UpdateShape ends in OnCalc, which recomputes each segment and, when
 * carrying is on, the move since the last pose. The controller's terrain queries call the three
 * checks here; each clears this object's result and refills it with the chosen segment, crossing
 * point and adjusted position. An optional local x range limits which segments the checks see.
 * Import rebuilds the segments, category and mask from a parsed JSON dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Terrain made of line segments (floors, walls, ceilings), placed by a position. Floors are
/// crossed from their front side only, walls block a body coming from their front side. When it
/// moves between frames (moving floors), the objects standing on it are carried along.
/// </summary>
[Serializable]
public class sysHitObjectGeoLine : sysHitObject
{
	/// <summary>
	/// Local segment ends are serialized; world ends are rebuilt by Refresh.
	/// </summary>
	public List<GeoLine> lines = new List<GeoLine>();

	[NonSerialized] private bool m_MoveHit = false;
	/// <summary>
	/// Distance the terrain moved at the last pose change, kept only while m_MoveHit is set.
	/// </summary>
	[NonSerialized] private Vector3 m_Move = Vector3.zero;
	[NonSerialized] private bool m_HasRange = false;
	[NonSerialized] private float m_RangeMinX = 0f;
	[NonSerialized] private float m_RangeMaxX = 0f;

	public sysHitObjectGeoLine()
	{
	}

	/// <summary>
	/// 初期化(名前つき)
	/// </summary>
	public void Initialize(sysHitController controller, string name)
	{
		Initialize(controller, name, null);
	}

	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// 線分を追加(ローカル座標)
	/// </summary>
	public GeoLine AddWall(Vector3 start, Vector3 end)
	{
		GeoLine line = new GeoLine();
		line.local_start = start;
		line.local_end = end;
		lines.Add(line);
		// The new segment gets world ends from the current pose at once.
		line.Calc(m_Pos, m_Rot, m_Scl, m_Reverse);
		return line;
	}

	/// <summary>
	/// 今の位置で線分を計算し直す
	/// </summary>
	public void Refresh()
	{
		for(int i = 0; i < lines.Count; i++)
		{
			lines[i].Calc(m_Pos, m_Rot, m_Scl, m_Reverse);
		}
	}

	protected override void OnCalc()
	{
		// Example: moving from (0,0) to (0.2,0) gives a move of (0.2,0) that isMove and GetMove
		// report.
		m_Move = m_MoveHit ? (m_Pos - m_PosPrev) : Vector3.zero;
		Refresh();
	}

	/// <summary>
	/// 乗っている物を運ぶか
	/// </summary>
	public void SetMoveHit(bool sw)
	{
		m_MoveHit = sw;
		if(!sw)
		{
			// Switching carrying off also drops any pending move.
			m_Move = Vector3.zero;
		}
	}

	public void ClearMove()
	{
		m_Move = Vector3.zero;
		// Drops the stored move so isMove reads false until the next pose change.
		m_PosPrev = m_Pos;
	}

	public override bool isMove { get { return m_MoveHit && m_Move != Vector3.zero; } }

	public override Vector3 GetMove()
	{
		return m_Move;
	}

	/// <summary>
	/// 参照するX範囲(ローカル)
	/// </summary>
	public void SetRangeX(float minx, float maxx)
	{
		// A range is active only when maxx > minx; equal or swapped bounds let every segment
		// through.
		m_HasRange = maxx > minx;
		m_RangeMinX = minx;
		m_RangeMaxX = maxx;
	}

	public bool IsInRange(GeoLine line)
	{
		if(!m_HasRange)
		{
			return true;
		}
		float a = Mathf.Min(line.local_start.x, line.local_end.x);
		float b = Mathf.Max(line.local_start.x, line.local_end.x);
		// Overlap of local x spans: range 0..10 and a segment from x 8 to 12 give 12 >= 0 and 8 <=
		// 10, so it is in range.
		return b >= m_RangeMinX && a <= m_RangeMaxX;
	}

	public Vector3 CalcLocalMin()
	{
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		for(int i = 0; i < lines.Count; i++)
		{
			min = Vector3.Min(min, Vector3.Min(lines[i].local_start, lines[i].local_end));
		}
		// No segments gives zero rather than the float.MaxValue seed; CalcLocalMax does the same.
		return (lines.Count > 0) ? min : Vector3.zero;
	}

	public Vector3 CalcLocalMax()
	{
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for(int i = 0; i < lines.Count; i++)
		{
			max = Vector3.Max(max, Vector3.Max(lines[i].local_start, lines[i].local_end));
		}
		return (lines.Count > 0) ? max : Vector3.zero;
	}

	///////////////////////////////////////////////////////////////////////////
	// 判定
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// from→to で床を表側から横切ったか(一番 from に近い床を result に入れる)
	/// </summary>
	public bool GeoHitCheckFloor(Vector3 from, Vector3 to)
	{
		result.Clear();
		float best = float.MaxValue;
		for(int i = 0; i < lines.Count; i++)
		{
			GeoLine line = lines[i];
			// Only upward segments within the x range are crossed.
			if(!line.isFloor || !IsInRange(line))
			{
				continue;
			}
			float t;
			Vector3 p;
			// t is the fraction of from→to, so the smallest t is the floor reached first.
			if(CrossFront(line, from, to, out t, out p) && t < best)
			{
				best = t;
				SetResult(line, p, p);
			}
		}
		return result.isHit;
	}

	/// <summary>
	/// 壁(と天井)に from→to の移動が阻まれるか：半径分手前で止めた位置を返す
	/// </summary>
	public bool GeoHitCheckWall(Vector3 from, Vector3 to, float radius, ref Vector3 stop)
	{
		result.Clear();
		float bestMove = float.MaxValue;
		Vector3 move = to - from;
		for(int i = 0; i < lines.Count; i++)
		{
			GeoLine line = lines[i];
			// Every non-floor segment, ceilings as well as walls, can stop the move.
			if(line.isFloor || !IsInRange(line))
			{
				continue;
			}
			float d0 = line.Distance(from);
			float d1 = line.Distance(to);
			// Skips a segment when from is behind it by more than 0.001, when the move runs
			// parallel or away from it (dm >= 0), or when to already ends at least radius in
			// front.
			float dm = move.x * line.norm.x + move.y * line.norm.y;
			// 裏側、または離れる方向
			if(d0 < -0.001f || dm >= 0f || d1 >= radius)
			{
				continue;
			}
			// 線分の範囲内か(止まる位置で)
			Vector3 stopPos = to + line.norm * (radius - d1);
			// stopPos pushes to out along the normal until it is radius away; example: wall at x 0
			// facing +x, from (2,0.5) to (0.5,0.5), radius 1: stop (1,0.5), contact (0,0.5), which
			// must lie on the segment within radius.
			if(!InSpan(line, stopPos - line.norm * radius, radius))
			{
				continue;
			}
			// Among stopping segments the one leaving the shortest move from from wins.
			float moved = (stopPos - from).sqrMagnitude;
			if(moved < bestMove)
			{
				bestMove = moved;
				stop = stopPos;
				SetResult(line, stopPos - line.norm * radius, stopPos);
			}
		}
		return result.isHit;
	}

	/// <summary>
	/// 位置が半径内で線分に触れているか
	/// </summary>
	public bool GeoHitCheckTouch(Vector3 pos, float radius, bool wallOnly)
	{
		result.Clear();
		for(int i = 0; i < lines.Count; i++)
		{
			GeoLine line = lines[i];
			// wallOnly leaves floors and ceilings out.
			if((wallOnly && !line.isWall) || !IsInRange(line))
			{
				continue;
			}
			Vector3 c = ClosestPoint(line, pos);
			float dx = c.x - pos.x;
			float dy = c.y - pos.y;
			if(dx * dx + dy * dy <= radius * radius)
			{
				// Returns at the first segment in reach, not the closest.
				SetResult(line, c, pos);
				return true;
			}
		}
		return false;
	}

	private void SetResult(GeoLine line, Vector3 intersection, Vector3 pos)
	{
		result.isHit = true;
		result.line = line;
		result.intersection = intersection;
		result.pos = pos;
		result.owner = this;
	}

	// 線分 from→to が表側から line を横切るか
	private static bool CrossFront(GeoLine line, Vector3 from, Vector3 to, out float t, out Vector3 p)
	{
		t = 0f;
		p = to;
		float d0 = line.Distance(from);
		float d1 = line.Distance(to);
		// The segment must start on or in front (d0 >= 0) and end on or behind (d1 <= 0); equal
		// distances mean no crossing.
		if(d0 < 0f || d1 > 0f || d0 == d1)
		{
			return false;
		}
		// Example: d0 0.3 and d1 -0.1 give t 0.3 / 0.4 = 0.75.
		t = d0 / (d0 - d1);
		p = from + (to - from) * t;
		p.z = from.z + (to.z - from.z) * t;
		// A tiny margin keeps crossings right at a segment end.
		return InSpan(line, p, 0.0001f);
	}

	// 直線上の点が線分の範囲内か
	private static bool InSpan(GeoLine line, Vector3 p, float margin)
	{
		Vector2 d = new Vector2(line.end.x - line.start.x, line.end.y - line.start.y);
		float len2 = d.sqrMagnitude;
		if(len2 <= 0f)
		{
			return false;
		}
		float len = Mathf.Sqrt(len2);
		// s is the distance along the segment from start; the point counts if it lies within
		// margin of either end.
		float s = ((p.x - line.start.x) * d.x + (p.y - line.start.y) * d.y) / len;
		return s >= -margin && s <= len + margin;
	}

	private static Vector3 ClosestPoint(GeoLine line, Vector3 p)
	{
		Vector3 d = line.end - line.start;
		float len2 = d.x * d.x + d.y * d.y;
		if(len2 <= 0f)
		{
			return line.start;
		}
		// Projection clamped to the segment, so the answer is the nearest end when p lies beyond
		// it.
		float s = Mathf.Clamp01(((p.x - line.start.x) * d.x + (p.y - line.start.y) * d.y) / len2);
		Vector3 c = line.start + d * s;
		c.z = p.z;
		return c;
	}

	///////////////////////////////////////////////////////////////////////////
	// 読み込み
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// JSON から読み込み
	/// { "name":"", "static":true, "category":"STAGE", "mask":["PLAYER_BODY",...],
	///   "lines":[ { "start":[x,y(,z)], "end":[x,y(,z)], "attr":0 }, ... ] }
	/// 線分は始点→終点の左側が表(床なら左から右へ)。カテゴリとマスクは省略時ステージ。
	/// </summary>
	public void Import(IDictionary json)
	{
		// Old segments are always dropped; a null json leaves none.
		lines.Clear();
		if(json == null)
		{
			return;
		}
		if(json.Contains("name") && json["name"] is string)
		{
			SetName((string)json["name"]);
		}
		// A missing static key counts as true.
		isStatic = !json.Contains("static") || Convert.ToBoolean(json["static"]);

		m_Category = Category.STAGE;
		if(json.Contains("category") && json["category"] != null)
		{
			m_Category = ParseCategory(json["category"], Category.STAGE);
		}
		ClearMask();
		// A missing or non-list mask gets the four default body categories; an empty list gives
		// mask 0.
		IList masks = json.Contains("mask") ? json["mask"] as IList : null;
		if(masks != null)
		{
			for(int i = 0; i < masks.Count; i++)
			{
				AddMask(ParseCategory(masks[i], Category.STAGE));
			}
		}
		else
		{
			AddMask(new Category[]{ Category.PLAYER_BODY, Category.ENEMY_BODY, Category.GIMMICK_BODY, Category.PROJECTILE });
		}

		IList src = json.Contains("lines") ? json["lines"] as IList : null;
		if(src != null)
		{
			for(int i = 0; i < src.Count; i++)
			{
				IDictionary l = src[i] as IDictionary;
				if(l == null)
				{
					continue;
				}
				GeoLine line = new GeoLine();
				line.local_start = ParseVector(l.Contains("start") ? l["start"] : null);
				line.local_end = ParseVector(l.Contains("end") ? l["end"] : null);
				// A missing or null attr gives 0.
				line.attr = (l.Contains("attr") && l["attr"] != null) ? Convert.ToInt32(l["attr"]) : 0;
				lines.Add(line);
			}
		}
		// World ends are built from the current pose.
		Refresh();
	}

	private static Category ParseCategory(object v, Category def)
	{
		if(v is string)
		{
			// Names are matched ignoring case; an unknown name gives def.
			try { return (Category)Enum.Parse(typeof(Category), (string)v, true); }
			catch(ArgumentException) { return def; }
		}
		if(v != null)
		{
			// Non-string values are read as the numeric category value.
			return (Category)Convert.ToInt32(v);
		}
		return def;
	}

	private static Vector3 ParseVector(object v)
	{
		IList l = v as IList;
		if(l == null)
		{
			return Vector3.zero;
		}
		// Missing components default to 0, so [x,y] gives z 0.
		float x = l.Count > 0 ? Convert.ToSingle(l[0]) : 0f;
		float y = l.Count > 1 ? Convert.ToSingle(l[1]) : 0f;
		float z = l.Count > 2 ? Convert.ToSingle(l[2]) : 0f;
		return new Vector3(x, y, z);
	}
}

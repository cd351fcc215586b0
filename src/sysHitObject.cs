/*
 * Holds one 2D hit shape: category and mask bits, a pose built from a base position, rotation,
 * scale, offset and a mirror flag, and a Result struct that the controller and terrain queries
 * write into. Every pose setter goes through UpdateShape, which derives the world center m_Pos,
 * keeps the previous one in m_PosPrev and then calls OnCalc for subclasses. Subclasses report a
 * Shape with its half size, angle or radius; Overlap picks circle-circle, box-box or box-circle
 * math from those, and RayTest meets a ray with the shape's depth plane. Initialize and Release
 * register and unregister with a controller, which IsHitEnable also requires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One hit shape of the battle. It belongs to a sysHitController, has a category and a mask of
/// the categories it tests against, a world pose (position, rotation, scale, mirrored or not)
/// and a result. The shapes are tested in the XY plane (the battle is side-on).
/// </summary>
[Serializable]
public class sysHitObject
{
	/// <summary>
	/// 判定の種類
	/// </summary>
	public enum Category
	{
		/// <summary>
		/// Each value is a bit position in the int masks (1 &lt;&lt; value), so the categories
		/// before MAX must stay below 32.
		/// </summary>
		STAGE = 0,
		GIMMICK,
		PLAYER_BODY,
		PLAYER_ATTACK,
		PLAYER_DAMAGE,
		ENEMY_BODY,
		ENEMY_ATTACK,
		ENEMY_DAMAGE,
		GIMMICK_BODY,
		GIMMICK_ATTACK,
		GIMMICK_DAMAGE,
		PROJECTILE,
		ITEM,
		BOSS_DAMAGE_WALL,
		BOSSPLAYER_BODY_WALL,
		MAX
	}

	/// <summary>
	/// 地形の線分
	/// </summary>
	[Serializable]
	public class GeoLine
	{
		[Flags]
		public enum Attr
		{
			NONE		= 0,
			/// <summary>
			/// Bits of the attr field, tested with IsAttr.
			/// </summary>
			STOP_MOVE	= 1 << 0,	// 移動を止める床
		}

		/// <summary>
		/// Local ends are serialized; start, end and norm are rebuilt from them by Calc and are not
		/// saved.
		/// </summary>
		public Vector3 local_start = Vector3.zero;
		public Vector3 local_end = Vector3.zero;
		public int attr = 0;

		[NonSerialized] public Vector3 start = Vector3.zero;
		[NonSerialized] public Vector3 end = Vector3.zero;
		// 表側の法線(始点→終点の左側)
		[NonSerialized] public Vector3 norm = Vector3.up;

		public GeoLine()
		{
		}

		public GeoLine(Vector3 s, Vector3 e)
		{
			local_start = s;
			local_end = e;
			// With a zero position the world ends equal the local ones and the normal is ready at
			// once.
			Calc(Vector3.zero);
		}

		public bool IsAttr(Attr a)
		{
			return (attr & (int)a) != 0;
		}

		public void Calc(Vector3 pos)
		{
			start = pos + local_start;
			end = pos + local_end;
			CalcNorm();
		}

		public void Calc(Vector3 pos, Quaternion rot)
		{
			start = pos + rot * local_start;
			end = pos + rot * local_end;
			CalcNorm();
		}

		public void Calc(Vector3 pos, Quaternion rot, Vector3 scl, bool reverse)
		{
			// Scale is applied per axis before the mirror and the rotation.
			Vector3 s = new Vector3(local_start.x * scl.x, local_start.y * scl.y, local_start.z * scl.z);
			Vector3 e = new Vector3(local_end.x * scl.x, local_end.y * scl.y, local_end.z * scl.z);
			if(reverse)
			{
				// 左右反転すると向きも反転するので始点終点を入れ替える
				Vector3 t = s;
				// Example: local (0,0)→(2,0) becomes (-2,0)→(0,0), still running left to right, so
				// a floor keeps an upward normal after the flip.
				s = new Vector3(-e.x, e.y, e.z);
				e = new Vector3(-t.x, t.y, t.z);
			}
			start = pos + rot * s;
			end = pos + rot * e;
			CalcNorm();
		}

		private void CalcNorm()
		{
			Vector3 d = end - start;
			// Turning the direction 90° counter-clockwise in XY puts the normal on the left of
			// start→end: a line from (0,0) to (1,0) gets (0,1), a floor.
			Vector3 n = new Vector3(-d.y, d.x, 0f);
			float len = Mathf.Sqrt(n.x * n.x + n.y * n.y);
			// A zero-length line falls back to up and so reads as a floor.
			norm = (len > 0f) ? n / len : Vector3.up;
		}

		// 床か(上向き)
		public bool isFloor { get { return norm.y > 0.5f; } }
		// 天井か(下向き)
		public bool isCeil { get { return norm.y < -0.5f; } }
		// 壁か
		public bool isWall { get { return !isFloor && !isCeil; } }

		// 表側からの距離
		public float Distance(Vector3 p)
		{
			// Signed XY distance along the normal: positive on the front side, negative behind, z
			// ignored.
			return (p.x - start.x) * norm.x + (p.y - start.y) * norm.y;
		}
	}

	/// <summary>
	/// 判定結果
	/// </summary>
	public struct Result
	{
		/// <summary>
		/// Set only by a successful check; every check calls Clear first, so a miss leaves all
		/// fields empty.
		/// </summary>
		public bool isHit;
		// 交点
		public Vector3 intersection;
		// 補正後の位置(押し出し先)
		public Vector3 pos;
		// 当たった線分(地形)
		public GeoLine line;
		// 当たった判定
		public sysHitObject owner;

		public void Clear()
		{
			isHit = false;
			intersection = Vector3.zero;
			pos = Vector3.zero;
			line = null;
			owner = null;
		}
	}

	// 判定名(ビヘイビアの設定)
	public string name = string.Empty;
	// 基準からのオフセット
	public Vector3 offset = Vector3.zero;
	// 付加情報
	public string userData = string.Empty;
	// 位置を更新しない
	public bool isStatic = false;

	/// <summary>
	/// Written by HitChecks, Overlap callers and terrain queries; Preparation clears it each frame.
	/// </summary>
	[NonSerialized] public Result result;

	[NonSerialized] protected sysHitController m_Controller = null;
	[NonSerialized] protected appObjectElement m_Element = null;
	[NonSerialized] protected object m_UserObject = null;
	[NonSerialized] protected Category m_Category = Category.STAGE;
	/// <summary>
	/// One bit per Category that this object tests against, built by AddMask.
	/// </summary>
	[NonSerialized] protected int m_Mask = 0;
	[NonSerialized] protected bool m_Enable = true;
	[NonSerialized] protected bool m_HitEnable = true;
	[NonSerialized] protected bool m_Sleep = false;
	[NonSerialized] protected bool m_Reverse = false;
	/// <summary>
	/// False until the first UpdateShape; it makes the first m_PosPrev the base position and lets
	/// Calc skip static shapes afterwards.
	/// </summary>
	[NonSerialized] protected bool m_Calculated = false;
	/// <summary>
	/// Position given by the owner; m_Pos is this plus the scaled, mirrored and rotated offset.
	/// </summary>
	[NonSerialized] protected Vector3 m_BasePos = Vector3.zero;
	[NonSerialized] protected Quaternion m_Rot = Quaternion.identity;
	[NonSerialized] protected Vector3 m_Scl = Vector3.one;
	[NonSerialized] protected Vector3 m_Pos = Vector3.zero;
	[NonSerialized] protected Vector3 m_PosPrev = Vector3.zero;
	[NonSerialized] protected Color m_Color = Color.white;

	public sysHitObject()
	{
	}

	public sysHitController controller { get { return m_Controller; } }
	public Category category { get { return m_Category; } }
	public appObjectElement element { get { return m_Element; } }

	///////////////////////////////////////////////////////////////////////////
	// 根幹
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 初期化：コントローラーに登録する
	/// </summary>
	public virtual void Initialize(sysHitController controller, appObjectElement element)
	{
		m_Element = element;
		result.Clear();
		// Moving to another controller unregisters from the old one first; passing the same
		// controller leaves registration as it is.
		if(m_Controller != controller)
		{
			if(m_Controller != null)
			{
				m_Controller.Unregister(this);
			}
			m_Controller = controller;
			if(m_Controller != null)
			{
				m_Controller.Register(this);
			}
		}
	}

	public virtual void Initialize(sysHitController controller, string name, appObjectElement element)
	{
		SetName(name);
		Initialize(controller, element);
	}

	/// <summary>
	/// 解放：コントローラーから外す
	/// </summary>
	public virtual void Release()
	{
		if(m_Controller != null)
		{
			m_Controller.Unregister(this);
			m_Controller = null;
		}
		m_Element = null;
		m_UserObject = null;
		result.Clear();
	}

	///////////////////////////////////////////////////////////////////////////
	// 名前・情報
	///////////////////////////////////////////////////////////////////////////
	public void SetName(string n)
	{
		// A null name is stored as empty, so GetNameHash always hashes a string.
		name = n ?? string.Empty;
	}

	public string GetName()
	{
		return name;
	}

	public int GetNameHash()
	{
		return (name ?? string.Empty).GetHashCode();
	}

	public bool Equal(int nameHash)
	{
		// Compares hashes of the names, so two different names with the same hash also compare
		// equal.
		return GetNameHash() == nameHash;
	}

	public string GetUserData()
	{
		return userData;
	}

	public void SetUserObject(object obj)
	{
		m_UserObject = obj;
	}

	public T GetUserObject<T>() where T : class
	{
		return m_UserObject as T;
	}

	public void SetElement(appObjectElement element)
	{
		m_Element = element;
	}

	public T GetElement<T>() where T : class
	{
		return m_Element as T;
	}

	public void SetColor(Color color)
	{
		m_Color = color;
	}

	///////////////////////////////////////////////////////////////////////////
	// カテゴリ・マスク
	///////////////////////////////////////////////////////////////////////////
	public void SetCategory(Category cat)
	{
		m_Category = cat;
	}

	public void ClearMask()
	{
		m_Mask = 0;
	}

	public void AddMask(Category cat)
	{
		// Example: ENEMY_BODY (5) sets bit 32.
		m_Mask |= (1 << (int)cat);
	}

	public void AddMask(Category[] cats)
	{
		if(cats == null) { return; }
		for(int i = 0; i < cats.Length; i++) { AddMask(cats[i]); }
	}

	public void AddMask(List<Category> cats)
	{
		if(cats == null) { return; }
		for(int i = 0; i < cats.Count; i++) { AddMask(cats[i]); }
	}

	public bool IsMask(Category cat)
	{
		return (m_Mask & (1 << (int)cat)) != 0;
	}

	public int mask { get { return m_Mask; } }

	///////////////////////////////////////////////////////////////////////////
	// 有効・無効
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 全体の有効切り替え
	/// </summary>
	public void SetEnable(bool sw)
	{
		m_Enable = sw;
	}

	public bool IsEnable()
	{
		return m_Enable;
	}

	/// <summary>
	/// 判定の有効化(個別)
	/// </summary>
	public void EnableHit()
	{
		m_HitEnable = true;
	}

	public void DisableHit()
	{
		m_HitEnable = false;
	}

	/// <summary>
	/// 一時的に判定から外す
	/// </summary>
	public void SetSleep(bool sw)
	{
		m_Sleep = sw;
	}

	public bool IsHitEnable()
	{
		// All four must hold; Release clears the controller, so a released object drops out of
		// every check.
		return m_Enable && m_HitEnable && !m_Sleep && m_Controller != null;
	}

	///////////////////////////////////////////////////////////////////////////
	// 形状の設定(形状ごとに意味のあるものだけ派生で使う)
	///////////////////////////////////////////////////////////////////////////
	public virtual void SetSize(Vector3 size)
	{
	}

	public virtual void SetRadius(float radius)
	{
	}

	public virtual void SetRot(Vector3 rot)
	{
	}

	public void SetRot(float x, float y, float z)
	{
		SetRot(new Vector3(x, y, z));
	}

	///////////////////////////////////////////////////////////////////////////
	// 位置
	///////////////////////////////////////////////////////////////////////////
	public void SetOffset(Vector3 ofs)
	{
		offset = ofs;
		// Offset changes take effect at once, without waiting for the next Update.
		UpdateShape();
	}

	public Vector3 GetOffset()
	{
		return offset;
	}

	public void SetReverse(bool sw)
	{
		m_Reverse = sw;
		UpdateShape();
	}

	/// <summary>
	/// 中心位置(ワールド)
	/// </summary>
	public Vector3 GetPos()
	{
		return m_Pos;
	}

	public void Update(Vector3 pos)
	{
		// Keeps the current rotation.
		Update(pos, m_Rot);
	}

	public void Update(Vector3 pos, Quaternion rot)
	{
		m_BasePos = pos;
		m_Rot = rot;
		UpdateShape();
	}

	/// <summary>
	/// 位置と拡縮の計算(静的な判定は一度だけ、force で再計算)
	/// </summary>
	public void Calc(Vector3 pos, Vector3 scl, bool force)
	{
		// A static shape is placed by its first call and ignores later ones unless force is set.
		if(isStatic && m_Calculated && !force)
		{
			return;
		}
		m_BasePos = pos;
		m_Scl = scl;
		UpdateShape();
	}

	public void Calc(Vector3 pos, Quaternion rot, Vector3 scl, bool force)
	{
		if(isStatic && m_Calculated && !force)
		{
			return;
		}
		m_BasePos = pos;
		m_Rot = rot;
		m_Scl = scl;
		UpdateShape();
	}

	// ワールド形状の更新
	protected void UpdateShape()
	{
		// On the first calculation there is no earlier center, so the base position stands in for
		// it.
		m_PosPrev = m_Calculated ? m_Pos : m_BasePos;
		// Example: offset (1,2,0), scale (2,1,1), reversed, no rotation: ofs becomes (-2,2,0) and
		// is added to the base.
		Vector3 ofs = new Vector3(offset.x * m_Scl.x, offset.y * m_Scl.y, offset.z * m_Scl.z);
		if(m_Reverse)
		{
			ofs.x = -ofs.x;
		}
		m_Pos = m_BasePos + m_Rot * ofs;
		m_Calculated = true;
		// Runs after m_Pos and m_PosPrev are set, so subclasses see the new and old centers.
		OnCalc();
	}

	/// <summary>
	/// 派生：形状を計算
	/// </summary>
	protected virtual void OnCalc()
	{
	}

	/// <summary>
	/// 移動しているか(乗っている物を運ぶ)
	/// </summary>
	public virtual bool isMove { get { return false; } }

	/// <summary>
	/// 毎フレーム位置が更新されるか
	/// </summary>
	public virtual bool isUpdate { get { return !isStatic; } }

	/// <summary>
	/// このフレームの移動量
	/// </summary>
	public virtual Vector3 GetMove()
	{
		return Vector3.zero;
	}

	///////////////////////////////////////////////////////////////////////////
	// 形状判定
	///////////////////////////////////////////////////////////////////////////
	// 2D形状の種類
	protected enum Shape
	{
		NONE,
		BOX,
		CIRCLE,
	}

	protected virtual Shape GetShape()
	{
		return Shape.NONE;
	}

	// 箱の半分のサイズ(XY)
	protected virtual Vector2 GetHalfSize()
	{
		return Vector2.zero;
	}

	// 箱の回転(Z, ラジアン)
	protected virtual float GetAngle()
	{
		return 0f;
	}

	// 円の半径
	protected virtual float GetRadius()
	{
		return 0f;
	}

	/// <summary>
	/// 形状同士の重なり判定(XY平面)
	/// </summary>
	public bool Overlap(sysHitObject other, ref Result res)
	{
		res.Clear();
		Shape a = GetShape();
		Shape b = other.GetShape();
		// The base class and any subclass without a shape never overlap.
		if(a == Shape.NONE || b == Shape.NONE)
		{
			return false;
		}

		bool hit = false;
		if(a == Shape.CIRCLE && b == Shape.CIRCLE)
		{
			hit = CircleCircle(this, other, ref res);
		}
		else if(a == Shape.BOX && b == Shape.BOX)
		{
			hit = BoxBox(this, other, ref res);
		}
		else if(a == Shape.BOX)
		{
			// Mixed pairs always pass the box first; the last argument tells BoxCircle whether the
			// circle is this object, whose push-out goes into res.pos.
			hit = BoxCircle(this, other, ref res, false);
		}
		else
		{
			hit = BoxCircle(other, this, ref res, true);
		}

		if(hit)
		{
			res.isHit = true;
			// owner is the object that was touched, not this one.
			res.owner = other;
		}
		return hit;
	}

	private static bool CircleCircle(sysHitObject a, sysHitObject b, ref Result res)
	{
		// Only X and Y count; z is carried from a.
		Vector2 d = new Vector2(b.m_Pos.x - a.m_Pos.x, b.m_Pos.y - a.m_Pos.y);
		float ra = a.GetRadius();
		float rb = b.GetRadius();
		float len = d.magnitude;
		if(len > ra + rb)
		{
			return false;
		}
		// Coincident centers have no direction, so +x is used.
		Vector2 dir = (len > 0f) ? d / len : Vector2.right;
		// 交点は重なりの中央
		float mid = (len + ra - rb) * 0.5f;
		res.intersection = new Vector3(a.m_Pos.x + dir.x * mid, a.m_Pos.y + dir.y * mid, a.m_Pos.z);
		// 押し出し先：相手から離れる方向に接するまで
		res.pos = new Vector3(b.m_Pos.x - dir.x * (ra + rb), b.m_Pos.y - dir.y * (ra + rb), a.m_Pos.z);
		return true;
	}

	// 点を箱のローカル(回転を戻した)座標へ
	private static Vector2 ToBoxLocal(sysHitObject box, Vector3 p)
	{
		float ang = box.GetAngle();
		float x = p.x - box.m_Pos.x;
		float y = p.y - box.m_Pos.y;
		if(ang == 0f)
		{
			return new Vector2(x, y);
		}
		// Rotating by -ang undoes the box's own rotation, so the box becomes axis aligned around
		// the origin.
		float c = Mathf.Cos(-ang);
		float s = Mathf.Sin(-ang);
		return new Vector2(x * c - y * s, x * s + y * c);
	}

	private static Vector3 FromBoxLocal(sysHitObject box, Vector2 p, float z)
	{
		float ang = box.GetAngle();
		if(ang == 0f)
		{
			return new Vector3(box.m_Pos.x + p.x, box.m_Pos.y + p.y, z);
		}
		float c = Mathf.Cos(ang);
		float s = Mathf.Sin(ang);
		return new Vector3(box.m_Pos.x + p.x * c - p.y * s, box.m_Pos.y + p.x * s + p.y * c, z);
	}

	private static bool BoxCircle(sysHitObject box, sysHitObject circle, ref Result res, bool circleIsSelf)
	{
		Vector2 half = box.GetHalfSize();
		Vector2 lp = ToBoxLocal(box, circle.m_Pos);
		// Clamping to the half size gives the box point nearest to the circle center.
		Vector2 closest = new Vector2(Mathf.Clamp(lp.x, -half.x, half.x), Mathf.Clamp(lp.y, -half.y, half.y));
		Vector2 d = lp - closest;
		float r = circle.GetRadius();
		if(d.sqrMagnitude > r * r)
		{
			return false;
		}
		res.intersection = FromBoxLocal(box, closest, circle.m_Pos.z);
		// 押し出し先(円を箱の外へ)
		Vector2 push;
		if(d.sqrMagnitude > 0f)
		{
			// Example: box half (1,1) at the origin, circle at (1.5,0) radius 1: closest (1,0), d
			// (0.5,0), intersection (1,0), push (2,0).
			push = closest + d.normalized * r;
		}
		else
		{
			// 中心が箱の中：近い辺へ
			float dx = half.x - Mathf.Abs(lp.x);
			float dy = half.y - Mathf.Abs(lp.y);
			push = lp;
			// Pushes out through the nearer side; with lp (0.8,0.1) and half (1,1), dx 0.2 < dy
			// 0.9, so push.x becomes 1 + r; a center at 0 on that axis goes to the positive side.
			if(dx < dy) { push.x = Mathf.Sign(lp.x == 0f ? 1f : lp.x) * (half.x + r); }
			else        { push.y = Mathf.Sign(lp.y == 0f ? 1f : lp.y) * (half.y + r); }
		}
		// When the box is this object its position stays as it is.
		res.pos = circleIsSelf ? FromBoxLocal(box, push, circle.m_Pos.z) : box.m_Pos;
		return true;
	}

	private static bool BoxBox(sysHitObject a, sysHitObject b, ref Result res)
	{
		Vector2 ha = a.GetHalfSize();
		Vector2 hb = b.GetHalfSize();
		float angA = a.GetAngle();
		float angB = b.GetAngle();

		if(angA == 0f && angB == 0f)
		{
			// Without rotation the overlap rectangle is direct: a at (0,0) and b at (1.5,0), both
			// half (1,1), give x 0.5..1, y -1..1 and intersection (0.75,0).
			float minX = Mathf.Max(a.m_Pos.x - ha.x, b.m_Pos.x - hb.x);
			float maxX = Mathf.Min(a.m_Pos.x + ha.x, b.m_Pos.x + hb.x);
			float minY = Mathf.Max(a.m_Pos.y - ha.y, b.m_Pos.y - hb.y);
			float maxY = Mathf.Min(a.m_Pos.y + ha.y, b.m_Pos.y + hb.y);
			if(minX > maxX || minY > maxY)
			{
				return false;
			}
			res.intersection = new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, a.m_Pos.z);
			// Box pairs compute no push-out; pos is a's own center.
			res.pos = a.m_Pos;
			return true;
		}

		// 分離軸判定(4軸)
		Vector2[] axes = new Vector2[]
		{
			new Vector2(Mathf.Cos(angA), Mathf.Sin(angA)),
			new Vector2(-Mathf.Sin(angA), Mathf.Cos(angA)),
			new Vector2(Mathf.Cos(angB), Mathf.Sin(angB)),
			new Vector2(-Mathf.Sin(angB), Mathf.Cos(angB)),
		};
		// Separating axis test on the two edge directions of each box: any axis where the centers'
		// gap exceeds the summed projected half sizes proves a miss.
		Vector2 d = new Vector2(b.m_Pos.x - a.m_Pos.x, b.m_Pos.y - a.m_Pos.y);
		for(int i = 0; i < axes.Length; i++)
		{
			Vector2 ax = axes[i];
			// Projected half size of a box on ax from its own unit axes.
			float ra = ha.x * Mathf.Abs(Vector2.Dot(axes[0], ax)) + ha.y * Mathf.Abs(Vector2.Dot(axes[1], ax));
			float rb = hb.x * Mathf.Abs(Vector2.Dot(axes[2], ax)) + hb.y * Mathf.Abs(Vector2.Dot(axes[3], ax));
			if(Mathf.Abs(Vector2.Dot(d, ax)) > ra + rb)
			{
				return false;
			}
		}
		// 交点は相手の中心を自分の箱に収めた点
		Vector2 lp = ToBoxLocal(a, b.m_Pos);
		// b's center clamped into a's box, then taken back to world space.
		Vector2 c = new Vector2(Mathf.Clamp(lp.x, -ha.x, ha.x), Mathf.Clamp(lp.y, -ha.y, ha.y));
		res.intersection = FromBoxLocal(a, c, a.m_Pos.z);
		res.pos = a.m_Pos;
		return true;
	}

	/// <summary>
	/// レイとの判定(判定の奥行の平面で交差させて XY で調べる)
	/// </summary>
	public bool RayTest(Ray ray, ref Result res)
	{
		res.Clear();
		Shape shape = GetShape();
		if(shape == Shape.NONE)
		{
			return false;
		}
		Vector3 o = ray.origin;
		Vector3 d = ray.direction;
		Vector3 p;
		if(Mathf.Abs(d.z) > 1e-6f)
		{
			// Meets the ray with the plane z = m_Pos.z; example: origin z -10 and direction
			// (0,0,1) with the shape at z 0 give t 10.
			float t = (m_Pos.z - o.z) / d.z;
			// The plane is behind the ray origin.
			if(t < 0f)
			{
				return false;
			}
			p = o + d * t;
		}
		else
		{
			// A ray parallel to the plane is tested at its origin's XY.
			p = new Vector3(o.x, o.y, m_Pos.z);
		}

		bool hit;
		if(shape == Shape.CIRCLE)
		{
			float r = GetRadius();
			float dx = p.x - m_Pos.x;
			float dy = p.y - m_Pos.y;
			// Edge points count as hits for both circles and boxes.
			hit = dx * dx + dy * dy <= r * r;
		}
		else
		{
			Vector2 lp = ToBoxLocal(this, p);
			Vector2 h = GetHalfSize();
			hit = Mathf.Abs(lp.x) <= h.x && Mathf.Abs(lp.y) <= h.y;
		}
		if(hit)
		{
			res.isHit = true;
			res.intersection = p;
			res.pos = p;
			// Unlike Overlap, owner is this object, since there is no other shape.
			res.owner = this;
		}
		return hit;
	}
}

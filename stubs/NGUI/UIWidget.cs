// Stands in for the NGUI UI kit: UIWidget, a rectangle with colour, depth, size and pivot (nothing is drawn).
using System;
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;

	// The panel this widget belongs to (found in the parents).
	[NonSerialized] public UIPanel panel;

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				mColor = value;
				mChanged = true;
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value)
			{
				mColor.a = value;
				mChanged = true;
			}
		}
	}

	public override float finalAlpha
	{
		get
		{
			if (panel == null) CreatePanel();
			float a = mColor.a;
			// Widgets of a plain (non-panel) parent rect multiply its alpha, as the kit does.
			UIRect p = parent;
			if (p != null && !(p is UIPanel)) return a * p.finalAlpha;
			return panel != null ? a * panel.finalAlpha : a;
		}
	}

	/// <summary>
	/// Only the active state and alpha count here; NGUI's widget also checks whether its panel
	/// shows it.
	/// </summary>
	public bool isVisible { get { return gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				mChanged = true;
			}
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			// The widget stays where it is on screen: the transform moves by the pivot's shift.
			Vector3 before = worldCorners[0];
			mPivot = value;
			mChanged = true;
			Vector3 after = worldCorners[0];
			Transform t = transform;
			Vector3 pos = t.position;
			float z = t.localPosition.z;
			pos.x += before.x - after.x;
			pos.y += before.y - after.y;
			t.position = pos;
			pos = t.localPosition;
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			pos.z = z;
			t.localPosition = pos;
		}
	}

	// Changes the pivot without moving the transform.
	public Pivot rawPivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; mChanged = true; } }
	}

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	public int width
	{
		get { return mWidth; }
		set
		{
			int w = Mathf.Max(value, minWidth);
			if (mWidth == w) return;
			if (keepAspectRatio == AspectRatioSource.BasedOnWidth)
				SetDimensions(w, Mathf.RoundToInt(w / aspectRatio));
			else
				SetDimensions(w, mHeight);
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			int h = Mathf.Max(value, minHeight);
			if (mHeight == h) return;
			if (keepAspectRatio == AspectRatioSource.BasedOnHeight)
				SetDimensions(Mathf.RoundToInt(h * aspectRatio), h);
			else
				SetDimensions(mWidth, h);
		}
	}

	public void SetDimensions(int w, int h)
	{
		if (mWidth == w && mHeight == h) return;
		mWidth = Mathf.Max(w, minWidth);
		mHeight = Mathf.Max(h, minHeight);
		if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.Max(Mathf.RoundToInt(mWidth / aspectRatio), minHeight);
		else if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(Mathf.RoundToInt(mHeight * aspectRatio), minWidth);
		else if (mHeight > 0) aspectRatio = (float)mWidth / mHeight;
		mChanged = true;
		OnDimensionsChanged();
	}

	protected virtual void OnDimensionsChanged() { }

	public virtual Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	// Corners in local space: bottom-left, top-left, top-right, bottom-right.
	public virtual Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	public virtual Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			Transform t = transform;
			for (int i = 0; i < 4; ++i) c[i] = t.TransformPoint(c[i]);
			return c;
		}
	}

	// x0, y0, x1, y1 of the local rectangle.
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector3[] c = localCorners;
			return new Vector4(c[0].x, c[0].y, c[2].x, c[2].y);
		}
	}

	/// <summary>
	/// The getter always gives null here, while NGUI's reads the main texture of the widget's
	/// material; the setter throws in both.
	/// </summary>
	public virtual Texture mainTexture
	{
		get { return null; }
		set { throw new NotImplementedException(GetType().Name + " has no main texture to set"); }
	}

	/// <summary>
	/// Setting a material is ignored here, while NGUI's base widget throws NotImplementedException;
	/// the getter gives null in both.
	/// </summary>
	public virtual Material material
	{
		get { return null; }
		set { }
	}

	public bool hasChanged { get { return mChanged; } }

	public virtual void MarkAsChanged()
	{
		mChanged = true;
	}

	// Sets the size to the content's natural size.
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		transform.localPosition = pos;
		Vector3 s = transform.localScale;
		transform.localScale = new Vector3(s.x < 0f ? -1f : 1f, s.y < 0f ? -1f : 1f, 1f);
	}

	// Finds the panel in the parents and registers with it.
	public UIPanel CreatePanel()
	{
		UIPanel p = NGUITools.FindInParents<UIPanel>(transform);
		if (p != panel)
		{
			if (panel != null) panel.RemoveWidget(this);
			panel = p;
			if (panel != null) panel.AddWidget(this);
		}
		return panel;
	}

	protected virtual void Awake() { }

	protected override void OnEnable()
	{
		CreatePanel();
		mChanged = true;
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		if (panel != null) panel.RemoveWidget(this);
		panel = null;
		base.OnDisable();
	}

	protected virtual void OnDestroy()
	{
		if (panel != null) panel.RemoveWidget(this);
		panel = null;
	}

	// Moves and resizes the widget so its sides follow the anchor targets (in the parent's space).
	protected override void OnAnchor()
	{
		Transform t = transform;
		Transform parentT = t.parent;
		Vector3 pos = t.localPosition;
		Vector2 po = pivotOffset;
		Vector3 scale = t.localScale;
		float sx = scale.x != 0f ? scale.x : 1f;
		float sy = scale.y != 0f ? scale.y : 1f;

		float lt = pos.x - po.x * mWidth * sx;
		float rt = lt + mWidth * sx;
		float bt = pos.y - po.y * mHeight * sy;
		float tt = bt + mHeight * sy;

		if (leftAnchor.target != null)
		{
			Vector3[] s = GetSides(leftAnchor.target, parentT);
			lt = Mathf.Lerp(s[0].x, s[2].x, leftAnchor.relative) + leftAnchor.absolute;
		}
		if (rightAnchor.target != null)
		{
			Vector3[] s = GetSides(rightAnchor.target, parentT);
			rt = Mathf.Lerp(s[0].x, s[2].x, rightAnchor.relative) + rightAnchor.absolute;
		}
		if (bottomAnchor.target != null)
		{
			Vector3[] s = GetSides(bottomAnchor.target, parentT);
			bt = Mathf.Lerp(s[3].y, s[1].y, bottomAnchor.relative) + bottomAnchor.absolute;
		}
		if (topAnchor.target != null)
		{
			Vector3[] s = GetSides(topAnchor.target, parentT);
			tt = Mathf.Lerp(s[3].y, s[1].y, topAnchor.relative) + topAnchor.absolute;
		}

		int w = Mathf.Max(Mathf.FloorToInt((rt - lt) / sx + 0.5f), minWidth);
		int h = Mathf.Max(Mathf.FloorToInt((tt - bt) / sy + 0.5f), minHeight);
		Vector3 np = new Vector3(Mathf.Lerp(lt, rt, po.x), Mathf.Lerp(bt, tt, po.y), pos.z);
		if (np != pos) t.localPosition = np;
		if (w != mWidth || h != mHeight)
		{
			mWidth = w;
			mHeight = h;
			mChanged = true;
			OnDimensionsChanged();
		}
	}
}

// Stands in for the NGUI UI kit: UIPanel, a group of widgets with alpha, depth and a clip region (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	public enum RenderQueue
	{
		Automatic,
		StartAt,
		Explicit,
	}

	// Every enabled panel.
	public static List<UIPanel> list = new List<UIPanel>();

	[SerializeField] float mAlpha = 1f;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;
	[SerializeField] int mDepth = 0;
	[SerializeField] int mSortingOrder = 0;

	public RenderQueue renderQueue = RenderQueue.Automatic;

	// Widgets registered with this panel.
	[NonSerialized] public List<UIWidget> widgets = new List<UIWidget>();

	public OnClippingMoved onClipMove;

	public override float alpha
	{
		get { return mAlpha; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mAlpha != v)
			{
				mAlpha = v;
				mChanged = true;
			}
		}
	}

	public override float finalAlpha
	{
		get
		{
			UIPanel p = parentPanel;
			return p != null ? mAlpha * p.finalAlpha : mAlpha;
		}
	}

	// The panel above this one in the hierarchy.
	public UIPanel parentPanel
	{
		get
		{
			Transform p = transform.parent;
			return p != null ? NGUITools.FindInParents<UIPanel>(p) : null;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				list.Sort(CompareFunc);
			}
		}
	}

	public int sortingOrder
	{
		get { return mSortingOrder; }
		set { mSortingOrder = value; }
	}

	public static int CompareFunc(UIPanel a, UIPanel b)
	{
		if (a == b) return 0;
		if (a == null) return 1;
		if (b == null) return -1;
		return a.mDepth.CompareTo(b.mDepth);
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set
		{
			if (mClipping != value)
			{
				mClipping = value;
				mChanged = true;
			}
		}
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset.x != value.x || mClipOffset.y != value.y)
			{
				mClipOffset = value;
				mChanged = true;
				if (onClipMove != null) onClipMove(this);
			}
		}
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	// x, y: centre; z, w: size of the clip region before the offset.
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set
		{
			if (mClipRange.x != value.x || mClipRange.y != value.y || mClipRange.z != value.z || mClipRange.w != value.w)
			{
				mClipRange = value;
				mChanged = true;
				if (onClipMove != null) onClipMove(this);
			}
		}
	}

	// The clip region with the offset applied; without clipping, the screen around the panel.
	public Vector4 finalClipRegion
	{
		get
		{
			Vector2 size = GetViewSize();
			if (mClipping != UIDrawCall.Clipping.None)
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y);
			return new Vector4(mClipOffset.x, mClipOffset.y, size.x, size.y);
		}
	}

	public Vector2 GetViewSize()
	{
		if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
		return NGUITools.ScreenSizeInUI(transform);
	}

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	// Corners of the visible area in local space: bottom-left, top-left, top-right, bottom-right.
	public Vector3[] localCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f, y0 = cr.y - cr.w * 0.5f;
			float x1 = x0 + cr.z, y1 = y0 + cr.w;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; ++i) c[i] = transform.TransformPoint(c[i]);
			return c;
		}
	}

	// Whether the widget's rectangle overlaps the visible area.
	public bool IsVisible(UIWidget w)
	{
		if (w == null || !w.gameObject.activeInHierarchy) return false;
		// Only this panel's clipping is tested here. NGUI also walks up the parent panels and
		// tests each one that clips, so a widget cut off by an outer clipping panel still counts
		// as visible in this stub.
		if (mClipping == UIDrawCall.Clipping.None || mClipping == UIDrawCall.Clipping.ConstrainButDontClip) return true;
		Vector3[] corners = w.worldCorners;
		return IsVisible(corners[0], corners[1], corners[2], corners[3]);
	}

	public bool IsVisible(Vector3 worldPos)
	{
		if (mClipping == UIDrawCall.Clipping.None || mClipping == UIDrawCall.Clipping.ConstrainButDontClip) return true;
		return IsVisible(worldPos, worldPos, worldPos, worldPos);
	}

	public bool IsVisible(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
	{
		Transform t = transform;
		a = t.InverseTransformPoint(a);
		b = t.InverseTransformPoint(b);
		c = t.InverseTransformPoint(c);
		d = t.InverseTransformPoint(d);
		Vector4 cr = finalClipRegion;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		float minX = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x));
		float maxX = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x));
		float minY = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y));
		float maxY = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
		if (maxX < cr.x - hx || minX > cr.x + hx) return false;
		if (maxY < cr.y - hy || minY > cr.y + hy) return false;
		return true;
	}

	// Offset that brings the rectangle (min, max, in the panel's space) inside the visible area.
	public virtual Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		Vector2 minArea = new Vector2(cr.x - hx, cr.y - hy);
		Vector2 maxArea = new Vector2(cr.x + hx, cr.y + hy);
		if (mClipping == UIDrawCall.Clipping.SoftClip)
		{
			minArea.x += mClipSoftness.x;
			minArea.y += mClipSoftness.y;
			maxArea.x -= mClipSoftness.x;
			maxArea.y -= mClipSoftness.y;
		}
		return NGUIMath.ConstrainRect(min, max, minArea, maxArea);
	}

	internal void AddWidget(UIWidget w)
	{
		if (w != null && !widgets.Contains(w)) widgets.Add(w);
	}

	internal void RemoveWidget(UIWidget w)
	{
		widgets.Remove(w);
	}

	// Nothing is drawn: these only mark the panel as changed.
	public void Refresh() { mChanged = true; }

	protected override void OnEnable()
	{
		if (!list.Contains(this))
		{
			list.Add(this);
			list.Sort(CompareFunc);
		}
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		list.Remove(this);
		base.OnDisable();
	}
}

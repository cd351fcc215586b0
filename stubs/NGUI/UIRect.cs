// Stands in for the NGUI UI kit: UIRect, the base of widgets and panels (alpha, anchors, cached transform).
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
		OnStart,
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	[NonSerialized] protected bool mChanged = true;
	[NonSerialized] protected bool mStarted = false;

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	// Alpha of this rect alone.
	public abstract float alpha { get; set; }

	// Alpha as shown: this rect's alpha times its panel's.
	public abstract float finalAlpha { get; }

	public bool isAnchoredHorizontally { get { return leftAnchor.target != null || rightAnchor.target != null; } }
	public bool isAnchoredVertically { get { return bottomAnchor.target != null || topAnchor.target != null; } }
	public bool isAnchored { get { return isAnchoredHorizontally || isAnchoredVertically; } }

	// The UIRect of the parent object, if any.
	public UIRect parent
	{
		get
		{
			Transform p = transform.parent;
			return p != null ? NGUITools.FindInParents<UIRect>(p) : null;
		}
	}

	public virtual void Invalidate(bool includeChildren)
	{
		mChanged = true;
		if (includeChildren)
		{
			UIRect[] rects = GetComponentsInChildren<UIRect>(true);
			for (int i = 0; i < rects.Length; ++i) rects[i].mChanged = true;
		}
	}

	public void ResetAnchors() { }

	public void ResetAndUpdateAnchors()
	{
		ResetAnchors();
		UpdateAnchors();
	}

	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	// Applies the anchors (widgets move and resize to follow their targets).
	protected virtual void OnAnchor() { }

	protected virtual void OnEnable()
	{
		if (mStarted && updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors();
	}

	protected virtual void OnDisable() { }

	protected virtual void Start()
	{
		mStarted = true;
		UpdateAnchors();
	}

	protected virtual void Update()
	{
		if (updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchors();
	}

	// Edges of a transform used as an anchor target, in the given space: a rect's corners or a point.
	internal static Vector3[] GetSides(Transform target, Transform relativeTo)
	{
		UIRect rect = target.GetComponent<UIRect>();
		Vector3[] corners = null;
		if (rect is UIWidget) corners = ((UIWidget)rect).worldCorners;
		else if (rect is UIPanel) corners = ((UIPanel)rect).worldCorners;

		Vector3[] sides = new Vector3[4];
		if (corners == null)
		{
			Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
			for (int i = 0; i < 4; ++i) sides[i] = p;
			return sides;
		}
		// left, top, right, bottom centres
		Vector3 bl = corners[0], tl = corners[1], tr = corners[2], br = corners[3];
		sides[0] = Vector3.Lerp(bl, tl, 0.5f);
		sides[1] = Vector3.Lerp(tl, tr, 0.5f);
		sides[2] = Vector3.Lerp(tr, br, 0.5f);
		sides[3] = Vector3.Lerp(br, bl, 0.5f);
		if (relativeTo != null)
			for (int i = 0; i < 4; ++i) sides[i] = relativeTo.InverseTransformPoint(sides[i]);
		return sides;
	}
}

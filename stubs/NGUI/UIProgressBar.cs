// Stands in for the NGUI UI kit: UIProgressBar, a 0..1 value shown by a foreground widget and a thumb, with an
// onChange list.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	public delegate void OnDragFinished();

	// The bar whose onChange list is running.
	public static UIProgressBar current;

	public OnDragFinished onDragFinished;
	public Transform thumb;
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected UIWidget mBG;
	[SerializeField] protected UIWidget mFG;
	[SerializeField] protected float mValue = 1f;
	[SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;

	public UIWidget foregroundWidget
	{
		get { return mFG; }
		set { if (mFG != value) { mFG = value; ForceUpdate(); } }
	}

	public UIWidget backgroundWidget
	{
		get { return mBG; }
		set { if (mBG != value) { mBG = value; ForceUpdate(); } }
	}

	public FillDirection fillDirection
	{
		get { return mFill; }
		set { if (mFill != value) { mFill = value; ForceUpdate(); } }
	}

	protected bool isHorizontal { get { return mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft; } }
	protected bool isInverted { get { return mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom; } }

	// 0..1, snapped to the steps when numberOfSteps > 1; a change runs onChange (while active).
	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			float before = this.value;
			mValue = val;
			if (before != this.value)
			{
				ForceUpdate();
				if (current == null && enabled && gameObject.activeInHierarchy && EventDelegate.IsValid(onChange))
				{
					current = this;
					EventDelegate.Execute(onChange);
					current = null;
				}
			}
		}
	}

	public float alpha
	{
		get
		{
			if (mFG != null) return mFG.alpha;
			if (mBG != null) return mBG.alpha;
			return 1f;
		}
		set
		{
			if (mFG != null) mFG.alpha = value;
			if (mBG != null) mBG.alpha = value;
			if (thumb != null)
			{
				UIWidget w = thumb.GetComponent<UIWidget>();
				if (w != null) w.alpha = value;
			}
		}
	}

	protected virtual void Start() { ForceUpdate(); }

	// Shows the value: filled sprites get the fill amount, the thumb moves along the bar.
	public virtual void ForceUpdate()
	{
		float v = value;
		UIBasicSprite sprite = mFG as UIBasicSprite;
		// Only a Filled foreground sprite shows the value in this stub. NGUI also shows it on any
		// other foreground widget by shrinking that widget's draw region, which this stub leaves
		// unchanged.
		if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
		{
			sprite.fillDirection = isHorizontal ? UIBasicSprite.FillDirection.Horizontal : UIBasicSprite.FillDirection.Vertical;
			sprite.invert = isInverted;
			sprite.fillAmount = v;
		}
		if (thumb != null) SetThumbPosition(v);
	}

	protected void SetThumbPosition(float v)
	{
		UIWidget w = mBG != null ? mBG : mFG;
		if (w == null || thumb == null) return;
		Vector3[] c = w.worldCorners;
		Vector3 from, to;
		if (isHorizontal)
		{
			from = Vector3.Lerp(c[0], c[1], 0.5f);
			to = Vector3.Lerp(c[2], c[3], 0.5f);
		}
		else
		{
			from = Vector3.Lerp(c[0], c[3], 0.5f);
			to = Vector3.Lerp(c[1], c[2], 0.5f);
		}
		float f = isInverted ? 1f - v : v;
		Vector3 world = Vector3.Lerp(from, to, f);
		Transform p = thumb.parent;
		Vector3 local = p != null ? p.InverseTransformPoint(world) : world;
		local.z = thumb.localPosition.z;
		thumb.localPosition = local;
	}
}

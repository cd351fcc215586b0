// Stands in for the NGUI UI kit: UISlider, a progress bar whose value the pointer drags.
using UnityEngine;

public class UISlider : UIProgressBar
{
	// Dragging moves the value by the pointer's movement over the bar's length.
	protected virtual void OnDrag(Vector2 delta)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		UIWidget w = mBG != null ? mBG : mFG;
		if (w == null) return;
		UIRoot root = NGUITools.FindInParents<UIRoot>(w.transform);
		float adj = root != null ? root.GetPixelSizeAdjustment(Screen.height) : 1f;
		float length = isHorizontal ? w.width : w.height;
		if (length <= 0f) return;
		float d = (isHorizontal ? delta.x : delta.y) * adj / length;
		if (isInverted) d = -d;
		value = mValue + d;
	}

	protected virtual void OnPress(bool pressed)
	{
		if (!pressed && onDragFinished != null && enabled)
		{
			current = this;
			onDragFinished();
			current = null;
		}
	}
}

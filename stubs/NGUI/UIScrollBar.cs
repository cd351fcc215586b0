// Stands in for the NGUI UI kit: UIScrollBar, a slider whose bar size shows the visible part of a scroll view.
using UnityEngine;

public class UIScrollBar : UISlider
{
	[SerializeField] protected float mSize = 1f;

	// Visible part of the content, 0..1.
	public float barSize
	{
		get { return mSize; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mSize != val)
			{
				mSize = val;
				ForceUpdate();
			}
		}
	}
}

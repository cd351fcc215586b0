// Stands in for the NGUI UI kit: UIDragScrollView, passing the presses and drags its object gets on to a scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	[System.NonSerialized] UIScrollView mScroll;
	[System.NonSerialized] bool mAutoFind = false;
	[System.NonSerialized] bool mStarted = false;

	protected virtual void OnEnable()
	{
		if (mStarted && (mAutoFind || mScroll == null)) FindScrollView();
	}

	protected virtual void Start()
	{
		mStarted = true;
		FindScrollView();
	}

	// Without a scroll view set, the one in the parents is used.
	void FindScrollView()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(transform);
		if (scrollView == null || (mAutoFind && sv != scrollView))
		{
			scrollView = sv;
			mAutoFind = true;
		}
		else if (scrollView == sv)
		{
			mAutoFind = true;
		}
		mScroll = scrollView;
	}

	protected virtual void OnPress(bool pressed)
	{
		if (mAutoFind && mScroll != scrollView)
		{
			mScroll = scrollView;
			mAutoFind = false;
		}
		if (scrollView == null && !mStarted) FindScrollView();
		if (scrollView != null && enabled && gameObject.activeInHierarchy)
		{
			scrollView.Press(pressed);
			if (!pressed && mAutoFind)
			{
				scrollView = NGUITools.FindInParents<UIScrollView>(transform);
				mScroll = scrollView;
			}
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Drag();
	}

	protected virtual void OnScroll(float delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Scroll(delta);
	}
}

/*
 * Extends the NGUI scroll view so that pivotOffset acts as padding inside the panel's clip area.
 * The padded clip regions take the place of the panel's own region in the tests for whether
 * content can move, in scrollbar sizing, in drag-amount positioning and in restricting content to
 * its bounds. MoveRelative raises onDrag after any non-zero move, including the jump that
 * RestrictWithinBounds makes. ResetPositionForce clears the cached bounds and moves the view to
 * the content pivot.
 */
using UnityEngine;

/// <summary>
/// Attaching this script to a panel will make it into a nice scroll view.
/// The same effect can be accomplished by setting the UIPanel's Clipping property to Soft Clip or Hard Clip.
/// </summary>

[RequireComponent(typeof(UIPanel))]
[AddComponentMenu("NGUI/Interaction/Scroll View")]
[ExecuteInEditMode]
public class UIScrollViewExt : UIScrollView
{
	/// <summary>
	/// Raised by MoveRelative only. SetDragAmount writes the transform directly and does not raise
	/// it.
	/// </summary>
	public UIScrollView.OnDragNotification onDrag;
	
	#region data add

	/// <summary>
	/// Panel clip region shrunk by pivotOffset (x=left, y=top, z=right, w=bottom padding), with its
	/// centre moved away from the wider side. Example: x=10, z=30 gives width minus 40 and centre x
	/// minus 10.
	/// </summary>
	private Vector4 finalClipRegion
	{
		get
		{
			Vector4 cr = mPanel.finalClipRegion;
			cr.z	-= (pivotOffset.x + pivotOffset.z);		// width
			cr.w	-= (pivotOffset.y + pivotOffset.w);		// height
			
			float cx = (pivotOffset.x * 0.5f) - (pivotOffset.z * 0.5f);
			float cy = (-pivotOffset.y * 0.5f) + (pivotOffset.w * 0.5f);

			cr.x	+= cx;
			cr.y	+= cy;

			return cr;
		}
	}
	
	/// <summary>
	/// Same padding applied to the panel's base clip region. SetDragAmount subtracts this from the
	/// padded final region, so the centre shift cancels out of the clip offset.
	/// </summary>
	private Vector4 baseClipRegion
	{
		get
		{
			Vector4 cr = mPanel.baseClipRegion;
			cr.z	-= (pivotOffset.x + pivotOffset.z);		// width
			cr.w	-= (pivotOffset.y + pivotOffset.w);		// height
			
			float cx = (pivotOffset.x * 0.5f) - (pivotOffset.z * 0.5f);
			float cy = (-pivotOffset.y * 0.5f) + (pivotOffset.w * 0.5f);

			cr.x	+= cx;
			cr.y	+= cy;
			
			return cr;
		}
	}

	/// <summary>
	/// Padding in panel units: x left, y top, z right, w bottom.
	/// </summary>
	public Vector4 pivotOffset = Vector2.zero;
	
	#endregion
	
	#region data override
	
	/// <summary>
	/// Whether the contents of the scroll view can move horizontally.
	/// </summary>
	
	public override bool shouldMoveHorizontally
	{ 
		get
		{
			float size = bounds.size.x;
			if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) size += mPanel.clipSoftness.x * 2f;
			
			// Example: width 400 with left 10 and right 30 leaves 360. Content 370 wide rounds to
			// a 10-unit overflow and can move.
			float panelSize = mPanel.width - (pivotOffset.x + pivotOffset.z);
			return Mathf.RoundToInt(size - panelSize) > 0;
		}
	}
	
	/// <summary>
	/// Whether the contents of the scroll view can move vertically.
	/// </summary>
	
	public override bool shouldMoveVertically
	{
		get
		{
			float size = bounds.size.y;
			if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) size += mPanel.clipSoftness.y * 2f;

			float panelSize = mPanel.height - (pivotOffset.y + pivotOffset.w);
			return Mathf.RoundToInt(size - panelSize) > 0;
		}
	}
	
	/// <summary>
	/// Whether the contents of the scroll view can currently move or not.
	/// </summary>
	
	protected override bool shouldMove
	{
		get
		{
			// With disableDragIfFits off, dragging is always allowed, whatever the content size.
			if (!disableDragIfFits)
			{
				return true;
			}
			
			if(mPanel == null)
			{
				mPanel = GetComponent<UIPanel>();
			}

			Vector4 clip = finalClipRegion;
			Bounds b = bounds;
			
			// A zero-size clip uses the full screen size as the half extent, so content must go
			// past that to count as movable.
			float hx = (clip.z == 0f) ? Screen.width  : clip.z * 0.5f;
			float hy = (clip.w == 0f) ? Screen.height : clip.w * 0.5f;
			
			if (canMoveHorizontally)
			{
				if (b.min.x < clip.x - hx) return true;
				if (b.max.x > clip.x + hx) return true;
			}
			
			if (canMoveVertically)
			{
				if (b.min.y < clip.y - hy) return true;
				if (b.max.y > clip.y + hy) return true;
			}
			
			return false;
		}
	}

	#endregion
	
	#region func	

	/// <summary>
	/// Update the scroll bars, given the current bounds.
	/// </summary>

	public override void UpdateScrollbars (bool recalculateBounds)
	{
		if (mPanel == null) return;

		if (horizontalScrollBar != null || verticalScrollBar != null)
		{
			if (recalculateBounds)
			{
				mCalculatedBounds = false;
				// Clearing the flag first makes the next bounds read recalculate, so mShouldMove
				// is based on fresh bounds.
				mShouldMove = shouldMove;
			}
			
			Bounds b = bounds;
			Vector2 bmin = b.min;
			Vector2 bmax = b.max;

			#region For UIScrollBar

			if (horizontalScrollBar != null && bmax.x > bmin.x)
			{
				Vector4 clip = finalClipRegion;
				
				int intViewSize =  Mathf.RoundToInt(clip.z);
				// Odd sizes drop by one so the half size is whole. Example: 361 becomes 360 and
				// gives a half size of 180.
				if ((intViewSize & 1) != 0) intViewSize -= 1;
				float halfViewSize = intViewSize * 0.5f;
				halfViewSize = Mathf.Round(halfViewSize);
				if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) halfViewSize -= mPanel.clipSoftness.x;

				float contentSize  = bmax.x - bmin.x;
				float viewableSize = halfViewSize * 2f;

				float min = bmin.x;
				float max = bmax.x;

				float viewMin = clip.x - halfViewSize;
				float viewMax = clip.x + halfViewSize;

				// min becomes how far the content reaches past the view's lower edge and max how
				// far past its upper edge. Both are positive when the content overflows on that
				// side.
				min = viewMin - min;
				max -= viewMax;

				UpdateScrollbars(horizontalScrollBar, min, max, contentSize, viewableSize, false);
			}
			
			if (verticalScrollBar != null && bmax.y > bmin.y)
			{
				Vector4 clip = finalClipRegion;
				
				int intViewSize =  Mathf.RoundToInt(clip.w);
				if ((intViewSize & 1) != 0) intViewSize -= 1;
				float halfViewSize = intViewSize * 0.5f;
				halfViewSize = Mathf.Round(halfViewSize);
				if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) halfViewSize -= mPanel.clipSoftness.y;
				
				float contentSize  = bmax.y - bmin.y;
				float viewableSize = halfViewSize * 2f;
				
				float min = bmin.y;
				float max = bmax.y;
				
				float viewMin = clip.y - halfViewSize;
				float viewMax = clip.y + halfViewSize;
				
				min = viewMin - min;
				max -= viewMax;
				
				UpdateScrollbars(verticalScrollBar, min, max, contentSize, viewableSize, true);
			}

			#endregion
		}
		else if (recalculateBounds)
		{
			mCalculatedBounds = false;
		}
	}
	
	public override void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (mPanel == null) mPanel = GetComponent<UIPanel>();
		DisableSpring();

		// bounds の aspect が良くない感じ。その為以下の処理で問題がでる
		// 正しく bounds が取れたら今までどおりの処理に戻す
		Bounds b = bounds;
		// Bounds with no width or height return before anything moves, so the transform and clip
		// offset stay as they were.
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		
		Vector4 clip = finalClipRegion;

		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left		= b.min.x + hx;
		float right		= b.max.x - hx;
		float bottom	= b.min.y + hy;
		float top		= b.max.y - hy;

		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left	-= mPanel.clipSoftness.x;
			right	+= mPanel.clipSoftness.x;
			bottom	-= mPanel.clipSoftness.y;
			top		+= mPanel.clipSoftness.y;
		}

		// x of 0 puts the view at the left end of the content and 1 at the right end. y runs from
		// top to bottom, so 0 shows the top.
		float ox = Mathf.Lerp(left,   right, x);
		float oy = Mathf.Lerp(top, bottom,   y);

		if (!updateScrollbars)
		{
			// Moves the transform opposite to the clip-centre shift applied below.
			Vector3 localPos = mTrans.localPosition;
			if (canMoveHorizontally) localPos.x += clip.x - ox;
			if (canMoveVertically) localPos.y += clip.y - oy;
			mTrans.localPosition = localPos;
		}

		// Update the clipping offset
		if (canMoveHorizontally) clip.x = ox;
		if (canMoveVertically) clip.y = oy;
		
		Vector4 bcr = baseClipRegion;
		// Both regions carry the same padding shift, so the offset is the change of the padded
		// centre from the base centre.
		mPanel.clipOffset = new Vector2((clip.x - bcr.x ) , (clip.y - bcr.y));

		if (updateScrollbars) UpdateScrollbars(mDragID == -10);
	}

	public override bool RestrictWithinBounds (bool instant, bool horizontal, bool vertical)
	{
		Bounds bb = bounds;

		Vector3 min = bb.min;
		Vector3 max = bb.max;

		// Growing the bounds by the padding makes the panel constraint keep content inside the
		// padded area and not inside the raw clip.
		min.x -= pivotOffset.x;				// left
		min.y -= pivotOffset.w;				// bottom
		max.x += pivotOffset.z;				// right
		max.y += pivotOffset.y;				// top

		bb.SetMinMax(min, max);

		Vector3 constraint = mPanel.CalculateConstrainOffset(bb.min, bb.max);

		if (!horizontal) constraint.x = 0f;
		if (!vertical) constraint.y = 0f;

		// 0.1 on the squared length means corrections shorter than about 0.32 units are ignored.
		if (constraint.sqrMagnitude > 0.1f)
		{
			if (!instant && dragEffect == UIScrollView.DragEffect.MomentumAndSpring)
			{
				// Spring back into place
				Vector3 pos = mTrans.localPosition + constraint;
				// The spring target is rounded to whole units.
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
				SpringPanel.Begin(mPanel.gameObject, pos, 13f).strength = 8f;
			}
			else
			{
				// Jump back into place
				MoveRelative(constraint);
				// Momentum is cleared only on the axes that were actually corrected.
				if (Mathf.Abs(constraint.x) > 0.01f) mMomentum.x = 0f;
				if (Mathf.Abs(constraint.y) > 0.01f) mMomentum.y = 0f;
				if (Mathf.Abs(constraint.z) > 0.01f) mMomentum.z = 0f;
				mScroll = 0f;
			}
			return true;
		}
		return false;
	}
	
	public override void MoveRelative (Vector3 relative)
	{
		// The base move runs first, so onDrag listeners see the new position.
		base.MoveRelative(relative);

		if( onDrag != null
		&&	relative.sqrMagnitude > 0)
		{
			onDrag();
		}
	}
	
	#endregion

	#region func public

	public void ResetPositionForce()
	{
		mCalculatedBounds = false;
		// This local shadows the padding field. It is the content pivot's normalized offset;
		// TopLeft gives (0, 1), which is drag amount (0, 0), the top-left.
		Vector2 pivotOffset = NGUIMath.GetPivotOffset(contentPivot);

		// The first call moves the transform and sets the clip offset. The second sets the clip
		// offset again and then refreshes the scrollbars.
		SetDragAmount(pivotOffset.x, 1f - pivotOffset.y, false);
		SetDragAmount(pivotOffset.x, 1f - pivotOffset.y, true);

	}
	
	#endregion
}

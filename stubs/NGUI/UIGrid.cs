// Stands in for the NGUI UI kit: UIGrid, laying its children out in cells (arrangement, maxPerLine, sorting, pivot).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
		CellSnap,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly = false;
	public bool hideInactive = false;
	public bool keepWithinPanel = false;
	public OnReposition onReposition;
	public System.Comparison<Transform> onCustomSort;

	[System.NonSerialized] protected bool mReposition = false;
	[System.NonSerialized] protected UIPanel mPanel;
	[System.NonSerialized] protected bool mInitDone = false;

	// Asks for a reposition at the next update.
	public bool repositionNow
	{
		set
		{
			if (value)
			{
				mReposition = true;
				enabled = true;
			}
		}
	}

	// The children to lay out, sorted.
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || (t != null && t.gameObject.activeSelf)) list.Add(t);
		}

		if (sorting != Sorting.None)
		{
			if (sorting == Sorting.Alphabetic) SortStable(list, SortByName);
			else if (sorting == Sorting.Horizontal) SortStable(list, SortHorizontal);
			else if (sorting == Sorting.Vertical) SortStable(list, SortVertical);
			else if (onCustomSort != null) SortStable(list, onCustomSort);
			else Sort(list);
		}
		return list;
	}

	/// <summary>
	/// NGUI sorts with List.Sort, which is not stable, so children with equal keys can come out in
	/// any order there.
	/// </summary>
	static void SortStable(List<Transform> list, System.Comparison<Transform> cmp)
	{
		List<Transform> copy = new List<Transform>(list);
		list.Clear();
		// insertion keeps equal items in child order
		for (int i = 0; i < copy.Count; ++i)
		{
			int j = list.Count;
			while (j > 0 && cmp(list[j - 1], copy[i]) > 0) --j;
			list.Insert(j, copy[i]);
		}
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index < list.Count ? list[index] : null;
	}

	public int GetIndex(Transform trans) { return GetChildList().IndexOf(trans); }

	public void AddChild(Transform trans) { AddChild(trans, true); }

	public void AddChild(Transform trans, bool sort)
	{
		if (trans == null) return;
		trans.parent = transform;
		ResetPosition(GetChildList());
	}

	public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }
	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	protected virtual void Sort(List<Transform> list) { }

	protected virtual void Init()
	{
		mInitDone = true;
		mPanel = NGUITools.FindInParents<UIPanel>(transform);
	}

	protected virtual void Start()
	{
		if (!mInitDone) Init();
		bool smooth = animateSmoothly;
		animateSmoothly = false;
		Reposition();
		animateSmoothly = smooth;
		enabled = false;
	}

	protected virtual void Update()
	{
		Reposition();
		enabled = false;
	}

	// Places every child in its cell now; onReposition runs afterwards.
	public virtual void Reposition()
	{
		if (!mInitDone) Init();
		mReposition = false;
		List<Transform> list = GetChildList();
		ResetPosition(list);
		if (keepWithinPanel) ConstrainWithinPanel();
		if (onReposition != null) onReposition();
	}

	/// <summary>
	/// NGUI constrains the grid's own transform to the panel bounds even without a scroll view.
	/// Here nothing moves unless the panel has a UIScrollView, which is then restricted instead.
	/// </summary>
	public void ConstrainWithinPanel()
	{
		if (mPanel == null) return;
		UIScrollView sv = mPanel.GetComponent<UIScrollView>();
		if (sv != null) sv.RestrictWithinBounds(true);
	}

	protected virtual void ResetPosition(List<Transform> list)
	{
		mReposition = false;
		int x = 0, y = 0, maxX = 0, maxY = 0;
		Vector3[] targets = new Vector3[list.Count];

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			Vector3 pos = t.localPosition;
			float depth = pos.z;

			if (arrangement == Arrangement.CellSnap)
			{
				if (cellWidth > 0f) pos.x = Mathf.Round(pos.x / cellWidth) * cellWidth;
				if (cellHeight > 0f) pos.y = Mathf.Round(pos.y / cellHeight) * cellHeight;
			}
			else if (arrangement == Arrangement.Horizontal)
			{
				pos = new Vector3(cellWidth * x, -cellHeight * y, depth);
			}
			else
			{
				pos = new Vector3(cellWidth * y, -cellHeight * x, depth);
			}
			targets[i] = pos;

			if (x > maxX) maxX = x;
			if (y > maxY) maxY = y;
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		// Shift everything so the block sits on the pivot instead of the top-left corner.
		if (pivot != UIWidget.Pivot.TopLeft && arrangement != Arrangement.CellSnap)
		{
			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			float fx, fy;
			if (arrangement == Arrangement.Horizontal)
			{
				fx = Mathf.Lerp(0f, maxX * cellWidth, po.x);
				fy = Mathf.Lerp(-maxY * cellHeight, 0f, po.y);
			}
			else
			{
				fx = Mathf.Lerp(0f, maxY * cellWidth, po.x);
				fy = Mathf.Lerp(-maxX * cellHeight, 0f, po.y);
			}
			for (int i = 0; i < targets.Length; ++i)
			{
				targets[i].x -= fx;
				targets[i].y -= fy;
			}
		}

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			if (animateSmoothly)
			{
				SpringPosition sp = SpringPosition.Begin(t.gameObject, targets[i], 15f);
				sp.updateScrollView = true;
				sp.ignoreTimeScale = true;
			}
			else
			{
				SpringPosition sp = t.GetComponent<SpringPosition>();
				if (sp != null) sp.enabled = false;
				t.localPosition = targets[i];
			}
		}
	}
}

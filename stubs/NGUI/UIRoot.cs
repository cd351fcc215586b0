// Stands in for the NGUI UI kit: UIRoot, the top of a UI tree with its virtual screen height.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	// Every enabled root.
	public static List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.Constrained;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	// Height of the UI in virtual pixels.
	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.Flexible)
			{
				int h = Screen.height;
				if (h < minimumHeight) return minimumHeight;
				if (h > maximumHeight) return maximumHeight;
				return h;
			}
			return manualHeight;
		}
	}

	public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

	// Virtual pixels per screen pixel for a screen of the given height.
	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		if (scalingStyle == Scaling.Flexible)
		{
			if (height < minimumHeight) return (float)minimumHeight / height;
			if (height > maximumHeight) return (float)maximumHeight / height;
			return 1f;
		}
		return (float)manualHeight / height;
	}

	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = go != null ? NGUITools.FindInParents<UIRoot>(go.transform) : null;
		return root != null ? root.pixelSizeAdjustment : 1f;
	}

	protected virtual void Awake() { }

	protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

	protected virtual void OnDisable() { list.Remove(this); }

	protected virtual void Start() { UpdateScale(); }

	protected virtual void Update() { UpdateScale(); }

	// The root is scaled so that its virtual height spans 2 world units, as the kit does.
	public void UpdateScale()
	{
		int h = activeHeight;
		if (h <= 0) return;
		float size = 2f / h;
		Vector3 ls = transform.localScale;
		if (Mathf.Abs(ls.x - size) > 1e-6f || Mathf.Abs(ls.y - size) > 1e-6f || Mathf.Abs(ls.z - size) > 1e-6f)
			transform.localScale = new Vector3(size, size, size);
	}
}

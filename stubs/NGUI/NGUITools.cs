// Stands in for the NGUI UI kit: internal helpers shared by the replacement's classes.
using UnityEngine;

internal static class NGUITools
{
	// First component T on the object or one of its parents.
	public static T FindInParents<T>(Transform t) where T : Component
	{
		while (t != null)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
			t = t.parent;
		}
		return null;
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	// Size of the screen in virtual (UIRoot) pixels.
	public static Vector2 ScreenSizeInUI(Transform t)
	{
		float w = Screen.width, h = Screen.height;
		UIRoot root = FindInParents<UIRoot>(t);
		if (root == null && UIRoot.list.Count > 0) root = UIRoot.list[0];
		if (root != null && h > 0f)
		{
			float adj = root.GetPixelSizeAdjustment(Screen.height);
			w *= adj;
			h *= adj;
		}
		return new Vector2(w, h);
	}

	// Sends a message the way the kit does: to every component of the object, no receiver needed.
	public static void Notify(GameObject go, string funcName, object arg)
	{
		if (!GetActive(go)) return;
		if (arg == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, arg, SendMessageOptions.DontRequireReceiver);
	}

	// Whether the object can receive pointer events: colliders, if any, must be enabled; without one, a
	// button on it must be enabled (a disabled button takes no click, as its collider would be off).
	public static bool IsTouchable(GameObject go)
	{
		if (!GetActive(go)) return false;
		Collider2D[] cols = go.GetComponents<Collider2D>();
		if (cols == null || cols.Length == 0)
		{
			UIButton button = go.GetComponent<UIButton>();
			return button == null || button.isEnabled;
		}
		for (int i = 0; i < cols.Length; ++i) if (cols[i].enabled) return true;
		return false;
	}
}

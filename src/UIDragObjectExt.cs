using UnityEngine;
using System;

/// <summary>
/// Move the object by dragging it with the mouse or touch.
/// </summary>

[AddComponentMenu("NGUI/Interaction/DragObjectExt")]
[ExecuteInEditMode]
public class UIDragObjectExt : UIDragObject
{
	private System.Action m_OnPress = null;		// 押下時
	private System.Action m_OnRelease = null;	// リリース時
	private System.Action m_OnDrag = null;		// ドラッグ

	private bool m_IsMove = false;				// ドラッグで移動したか


	public bool isMove { get { return m_IsMove; } }

	/// <summary>
	/// Start the dragging operation.
	/// </summary>

	protected override void OnPress (bool pressed)
	{
		base.OnPress (pressed);

		if (pressed)
		{
			if(m_OnPress != null)
			{
				m_OnPress();
			}
		}
		else
		{
			if(m_OnRelease != null)
			{
				m_OnRelease();
			}

			// Cleared only after the release callback, so the callback can still read whether this
			// press moved.
			m_IsMove = false;
		}
	}

	/// <summary>
	/// Perform the dragging operation.
	/// </summary>

	protected override void OnDrag (Vector2 delta)
	{
		base.OnDrag (delta);

		// Counts as a move only when one drag step exceeds about 7.07 pixels (squared length 50).
		// The flag is overwritten each step, so a slow final step clears it.
		m_IsMove = delta.sqrMagnitude>50f;

		if(m_OnDrag != null)
		{
			m_OnDrag();
		}
	}

	/// <summary>
	/// コールバック設定
	/// </summary>
	public void SetOnPress(System.Action method)
	{
		m_OnPress = method;

	}
	public void SetOnRelease(System.Action method)
	{
		m_OnRelease = method;
	}

	public void SetOnDrag(System.Action method)
	{
		m_OnDrag = method;
	}
}

/*
 * Stretches a background sprite to the widest or tallest of a set of widgets by anchoring its
 * edges to that widget's transform. It runs once in Start, then on each OnEnable or on each Update
 * depending on m_UpdateAnchors. m_UpdateMode picks whether width, height or both are handled.
 */
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////
[AddComponentMenu("Scripts/Ui/NGUIWindowSizeAdjust")]
public class NGUIWindowSizeAdjust : MonoBehaviour
{
	public enum AnchorUpdate{ OnEnable, OnUpdate }	// ターゲットの変更を毎Updateで行うかどうか
	public enum Mode { ADJUST_X, ADJUST_Y, ADJUST_XY }	// このclassで行う設定

	public UISprite m_BgSprite;
	public UIWidget[] m_AnchorTargetsW;
	public UIWidget[] m_AnchorTargetsH;
	public Mode m_UpdateMode;
	public AnchorUpdate m_UpdateAnchors = AnchorUpdate.OnUpdate;

	///////////////////////////////////////////////////////////////////////////////
	void Awake()
	{
	}

	void Start()
	{
		AdjustWindowSize ();
	}

	void OnEnable()
	{
		if( m_UpdateAnchors == AnchorUpdate.OnEnable )
			AdjustWindowSize ();
	}

	void Update()
	{
		if( m_UpdateAnchors == AnchorUpdate.OnUpdate )
			AdjustWindowSize ();
	}

	///////////////////////////////////////////////////////////////////////////////
	// 背景ウインドウのサイズを変動させる
	public void AdjustWindowSize()
	{
		if (m_BgSprite == null)
		{
			return;
		}
		int cnt = 0;

		// 幅の変更
		if (m_UpdateMode != Mode.ADJUST_Y)
		{
			if (m_AnchorTargetsW != null && m_AnchorTargetsW.Length > 0)
			{
				// Starts from the first element; an empty starting slot is replaced by the first
				// widget found.
				UIWidget max = m_AnchorTargetsW[0];
				for (int i = 0, imax = m_AnchorTargetsW.Length; i < imax; ++i)
				{
					UIWidget wd = m_AnchorTargetsW[i];
					if (wd != null)
					{
						// Keeps the widget with the greatest localSize.x; with widths 100, 240 and
						// 180 the second one ends as max, and a tie keeps the earlier one.
						if (max == null || max.localSize.x < wd.localSize.x)
						{
							max = wd;
						}
					}
				}
				// Both horizontal edges target the same widget, so the sprite spans that widget's
				// width.
				m_BgSprite.leftAnchor.target = max.cachedTransform;
				m_BgSprite.rightAnchor.target = max.cachedTransform;
				cnt++;
			}
		}

		// 高さの変更
		if (m_UpdateMode != Mode.ADJUST_X)
		{
			if (m_AnchorTargetsH != null && m_AnchorTargetsH.Length > 0)
			{
				UIWidget max = m_AnchorTargetsH[0];
				for (int i = 0, imax = m_AnchorTargetsH.Length; i < imax; ++i)
				{
					UIWidget wd = m_AnchorTargetsH[i];
					if (wd != null)
					{
						if (max == null || max.localSize.y < wd.localSize.y)
						{
							max = wd;
						}
					}
				}
				m_BgSprite.topAnchor.target = max.cachedTransform;
				m_BgSprite.bottomAnchor.target = max.cachedTransform;
				cnt++;
			}
		}

		// 変更があった？
		if (cnt > 0)
		{
			// Anchors are reapplied only when at least one axis was retargeted; in ADJUST_X mode
			// with an empty width array, nothing is reset.
			m_BgSprite.ResetAndUpdateAnchors();
		}
	}
}

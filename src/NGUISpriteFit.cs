/*
 * Resizes and recenters a background sprite, and a 2D box collider if one is set, to the bounds of
 * a target widget's hierarchy. The fit runs in Start and then either on each enable or every
 * frame, as m_UpdateAnchors selects. m_UpdateMode limits it to the x axis, the y axis or both.
 */
using UnityEngine;

/// <summary>
/// NGUIスプライトフィットスクリプト
/// </summary>
[AddComponentMenu("Scripts/Ui/NGUISpriteFit")]
public class NGUISpriteFit : MonoBehaviour
{
	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
	}
	
	public enum Mode
	{
		ADJUST_X,
		ADJUST_Y,
		ADJUST_XY,
	}
	
	public UISprite						m_BgSprite;					//!< バー背景スプライト
	public BoxCollider2D				m_Collder;					//!< 当たり判定
	public UIWidget						m_TargetWidget;


	public Mode m_UpdateMode;
	public AnchorUpdate m_UpdateAnchors = AnchorUpdate.OnUpdate;

	void Awake ()
	{
	}

	/// <summary>
	/// 開始
	/// </summary>
	void Start ()
	{
		AdjustSpriteSize();
	}

	void OnEnable ()
	{
		if (m_UpdateAnchors == AnchorUpdate.OnEnable)
		{
			AdjustSpriteSize();
		}
	}

	void Update()
	{
		if (m_UpdateAnchors == AnchorUpdate.OnUpdate)
		{
			AdjustSpriteSize();
		}
	}


	public void AdjustSpriteSize()
	{

		if (m_BgSprite == null)
		{
			return;
		}

		if (m_TargetWidget == null)
		{
			return;
		}

		// Bounds are relative to the target's transform, and sizes are truncated to whole units,
		// e.g. a width of 120.7 becomes 120. The collider offset follows the sprite's new local
		// position.
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(m_TargetWidget.transform);
		if (m_UpdateMode !=  Mode.ADJUST_Y)
		{
			// x サイズを更新
			Vector3 pos = m_BgSprite.transform.localPosition;
			pos.x = bounds.center.x;
			
			m_BgSprite.transform.localPosition = pos;
			m_BgSprite.width = (int)bounds.size.x;
			// BoxColliderも変更
			if (m_Collder != null)
			{
				m_Collder.offset = pos;
				Vector2 size = m_Collder.size;
				size.x = (int)bounds.size.x;
				m_Collder.size = size;
			}
		}

		
		if (m_UpdateMode !=  Mode.ADJUST_X)
		{
			// y サイズを更新
			Vector3 pos = m_BgSprite.transform.localPosition;
			pos.y = bounds.center.y;
			
			m_BgSprite.transform.localPosition = pos;
			m_BgSprite.height = (int)bounds.size.y;
			// BoxColliderも変更
			if (m_Collder != null)
			{
				m_Collder.offset = pos;
				Vector2 size = m_Collder.size;
				size.y = (int)bounds.size.y;
				m_Collder.size = size;
			}
		}
	}
}

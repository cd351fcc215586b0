/*
 * Sprite that becomes a clickable link once SetURLCollider is called. That call stores the URL and
 * adds a 2D box collider the size of the sprite, centred on it whatever the pivot is. It can also
 * add drag scrolling. A click with a non-empty URL opens it through Application.OpenURL.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appUIEventMessageSprite")]
public class appUIEventMessageSprite : UISprite
{
	BoxCollider2D	m_BoxCol;
	
	private string m_StrValue1 = string.Empty;

	public void SetURLCollider(string url)
	{
		SetURLCollider(url, false);
	}

	public void SetURLCollider(string url, bool isScroll)
	{
		m_StrValue1 = url;

		// A new collider is added on each call, sized from the sprite's current local size.
		m_BoxCol = gameObject.AddComponent<BoxCollider2D>();
		m_BoxCol.size = localSize;

		// The offset moves the collider centre from the pivot to the middle of the sprite.
		// Example: a 200x50 sprite with a TopLeft pivot gets an offset of (100, -25).
		Vector2 v = Vector2.zero;
		if(pivot == Pivot.Left
		|| pivot == Pivot.TopLeft
		|| pivot == Pivot.BottomLeft)
		{
			v.x = m_BoxCol.size.x * 0.5f;
		}

		if(pivot == Pivot.Right
		|| pivot == Pivot.TopRight
		|| pivot == Pivot.BottomRight)
		{
			v.x = m_BoxCol.size.x * -0.5f;
		}

		if(pivot == Pivot.Top
		|| pivot == Pivot.TopLeft
		|| pivot == Pivot.TopRight)
		{
			v.y = m_BoxCol.size.y * -0.5f;
		}

		if(pivot == Pivot.Bottom
		|| pivot == Pivot.BottomLeft
		|| pivot == Pivot.BottomRight)
		{
			v.y = m_BoxCol.size.y * 0.5f;
		}
		
		m_BoxCol.offset = v;

		if(isScroll)
		{
			// UIDragScrollView passes drags on the sprite to the enclosing scroll view.
			gameObject.AddComponent<UIDragScrollView>();
		}
	}

	private void OnClick()
	{
		// A null or empty URL makes the click do nothing.
		if(!string.IsNullOrEmpty(m_StrValue1))
		{
			Application.OpenURL(m_StrValue1);
		}
	}
}

using UnityEngine;

/// <summary>
/// タグ付き文字列と点滅, URLリンクを扱うラベル
/// </summary>
[AddComponentMenu("NGUI/UI/Label Ext")]
public class UILabelExt : UILabel
{
	private const float BLINK_INTERVAL = 0.5f;	// 点滅の切り替え間隔

	private bool m_Blink = false;		// 点滅中
	private float m_BlinkTime = 0f;		// 点滅経過
	private float m_BaseAlpha = 1f;		// 点滅前のアルファ
	private string m_Url = string.Empty;	// リンク先

	/// <summary>
	/// リンク先
	/// </summary>
	public string url { get { return m_Url; } }

	/// <summary>
	/// 点滅中か
	/// </summary>
	public bool isBlink { get { return m_Blink; } }

	/// <summary>
	/// タグ付き文字列の設定
	/// </summary>
	public void SetTagText(string text)
	{
		UILabelExtUtil.SetTagText(this, text);
	}

	/// <summary>
	/// 点滅開始
	/// </summary>
	public void SetBlink()
	{
		if (!m_Blink)
		{
			m_BaseAlpha = alpha;
		}
		m_Blink = true;
		m_BlinkTime = 0f;
	}

	/// <summary>
	/// URLのリンクを付ける (クリックで開く)
	/// </summary>
	public void SetURLCollider(string linkUrl, string linkText, bool isScroll)
	{
		m_Url = linkUrl ?? string.Empty;

		BoxCollider2D col = gameObject.GetComponent<BoxCollider2D>();
		if (col == null)
		{
			col = gameObject.AddComponent<BoxCollider2D>();
		}
		col.size = new Vector2(width, height);

		if (isScroll && gameObject.GetComponent<UIDragScrollView>() == null)
		{
			// The link still lets drags scroll the parent view.
			gameObject.AddComponent<UIDragScrollView>();
		}
	}

	void OnClick()
	{
		if (!string.IsNullOrEmpty(m_Url))
		{
			Application.OpenURL(m_Url);
		}
	}

	void LateUpdate()
	{
		if (!m_Blink) return;
		m_BlinkTime += Time.deltaTime;
		int phase = (int)(m_BlinkTime / BLINK_INTERVAL);
		alpha = ((phase & 1) == 0) ? m_BaseAlpha : 0f;
	}
}

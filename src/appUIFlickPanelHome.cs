using UnityEngine;

/// <summary>
/// ホームのキャラ切り替え用フリック受付 (コライダに付けて NGUI の押下/ドラッグを受ける)
/// A horizontal drag of at least FLICK_DISTANCE pixels in one press sets IsChanged and the side.
/// </summary>
[AddComponentMenu("Scripts/Ui/appUIFlickPanelHome")]
public class appUIFlickPanelHome : MonoBehaviour
{
	private const float FLICK_DISTANCE = 40f;	// フリックと見なす距離

	private Vector2 m_Drag = Vector2.zero;	// 押下中のドラッグ量
	private bool m_Pressed = false;

	public bool IsChanged { get; private set; }		// フリックがあった
	public bool IsLeftOn { get; private set; }		// 左へのフリック
	public bool IsRightOn { get; private set; }		// 右へのフリック

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize()
	{
		Clear();
	}

	/// <summary>
	/// 判定結果のクリア
	/// </summary>
	public void Clear()
	{
		IsChanged = false;
		IsLeftOn = false;
		IsRightOn = false;
		m_Drag = Vector2.zero;
	}

	void OnPress(bool isDown)
	{
		m_Pressed = isDown;
		m_Drag = Vector2.zero;
	}

	void OnDrag(Vector2 delta)
	{
		if (!m_Pressed || IsChanged) return;
		m_Drag += delta;
		if (Mathf.Abs(m_Drag.x) < FLICK_DISTANCE || Mathf.Abs(m_Drag.x) < Mathf.Abs(m_Drag.y)) return;

		IsChanged = true;
		IsLeftOn = m_Drag.x < 0f;
		IsRightOn = m_Drag.x > 0f;
	}
}

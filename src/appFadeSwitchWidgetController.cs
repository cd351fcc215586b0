/*
 * Alternates two named child UIWidgets of a root by cross-fading their alpha. The constructor
 * looks up both widgets, Setup or Reset shows only the main one, and StartSwitch makes both
 * visible with the sub one transparent. The caller must then feed elapsed time to Update every
 * frame. Update waits one interval, fades toward whichever widget is hidden, and repeats.
 */
using UnityEngine;

/// <summary>
/// 二つのウィジェットをフェードで交互に切り替える.
/// </summary>
public class appFadeSwitchWidgetController
{
	public appFadeSwitchWidgetController( GameObject root, string mainWidget, string subWidget )
	{
		// With no root or main name, both widgets stay null, so Update and the fades do nothing.
		if ( root == null ) {
			return;
		}

		if ( string.IsNullOrEmpty(mainWidget) ) {
			return;
		}

		m_MainWidget = GameObjectUtil.FindChildComponentAll<UIWidget>(root, mainWidget, true);
		m_SubWidget = GameObjectUtil.FindChildComponentAll<UIWidget>(root, subWidget, true);
	}

	/// <summary>
	/// 破棄.
	/// </summary>
	public void Release()
	{
		m_MainWidget = null;
		m_SubWidget = null;
	}

	/// <summary>
	/// 起動.
	/// root直下への設定ができるようにInspectacle起動の
	/// MonoBehaviourのAwake等が完了したらセットアップ処理を呼ぶようにする.
	/// </summary>
	public void Setup()
	{
		Reset();
	}

	/// <summary>
	/// 状態のリセット.
	/// </summary>
	public void Reset()
	{
		// Reset leaves m_Phase as is; StartSwitch sets it again.
		m_Elapse = 0.0f;
		m_IsStart = false;

		if ( m_MainWidget != null ) {
			m_MainWidget.gameObject.SetActive(true);
			m_MainWidget.alpha = 1.0f;
		}

		if ( m_SubWidget != null ) {
			m_SubWidget.gameObject.SetActive(false);
			m_SubWidget.alpha = 1.0f;
		}
	}

	/// <summary>
	/// 開始.
	/// </summary>
	public void StartSwitch()
	{
		m_Elapse = 0.0f;
		m_Phase = Phase.Interval;
		m_IsStart = true;

		if ( m_MainWidget != null ) {
			m_MainWidget.gameObject.SetActive(true);
			m_MainWidget.alpha = 1.0f;
		}

		if ( m_SubWidget != null ) {
			m_SubWidget.gameObject.SetActive(true);
			m_SubWidget.alpha = 0.0f;
		}
	}

	/// <summary>
	/// 開始.
	/// </summary>
	public void StartSwitch( float interval, float fadeTime )
	{
		m_Interval = interval;
		m_FadeTime = fadeTime;
		StartSwitch();
	}

	/// <summary>
	/// 状態の更新.
	/// </summary>
	public void Update( float elapse )
	{
		if ( m_IsStart == false ) {
			return;
		}

		if ( m_MainWidget == null ) {
			return;
		}

		m_Elapse += elapse;
		if ( m_Phase == Phase.Interval ) {
			if ( m_Elapse >= m_Interval ) {
				// フェードイン先を決定.
				if ( m_MainWidget.alpha == 0.0f ) {
					m_Phase = Phase.FadeInMain;
				} else {
					m_Phase = Phase.FadeInSub;
				}
				m_Elapse = 0.0f;
			}
		} else {
			// The fade is applied before the end check, so the final frame writes the clamped
			// endpoint.
			_UpdateFade();
			if ( m_Elapse >= m_FadeTime ) {
				m_Phase = Phase.Interval;
				m_Elapse = 0.0f;
			}
		}
	}

	/// <summary>
	/// フェードの更新.
	/// </summary>
	private	void _UpdateFade()
	{
		if ( m_MainWidget == null ) {
			return;
		}

		// With m_FadeTime 0.3 and m_Elapse 0.15 in FadeInSub, alpha becomes 0.5 and both widgets
		// sit at 0.5. At 0.3 or more the main widget is 0 and the sub widget is 1.
		float alpha = Mathf.Clamp01(m_Elapse / m_FadeTime);

		if ( m_Phase == Phase.FadeInSub ) {
			alpha = 1.0f - alpha;
		}

		if ( m_MainWidget != null ) {
			m_MainWidget.alpha = alpha;
		}

		if ( m_SubWidget != null ) {
			m_SubWidget.alpha = 1.0f - alpha;
		}
	}

	/// <summary>
	/// 経過時間.
	/// </summary>
	private float m_Elapse;
	/// <summary>
	/// 開始したかどうか.
	/// </summary>
	private	bool m_IsStart;

	private	UIWidget m_MainWidget;
	private	UIWidget m_SubWidget;
	/// <summary>
	/// 切り替えフェーズ.
	/// </summary>
	private enum Phase
	{
		/// <summary>
		/// ウェイト中.
		/// </summary>
		Interval,
		/// <summary>
		/// メインをフェードイン中.
		/// </summary>
		FadeInMain,
		/// <summary>
		/// サブをフェードイン中.
		/// </summary>
		FadeInSub,
	}
	private Phase m_Phase;
	/// <summary>
	/// フェードにかける時間.
	/// </summary>
	private	float m_FadeTime = 0.3f;
	/// <summary>
	/// The wait between fades, in the same units as the time passed to Update.
	/// </summary>
	private	float m_Interval = 1.0f;
}

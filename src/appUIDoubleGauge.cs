using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 2重ゲージ (前面バーと, 減少/回復を遅れて見せる中間バー)
/// The shown value moves toward the set value: at once, or over LerpTime seconds (TIME) or by
/// LerpRate of the gap each frame (RATE) when interpolation is on. The bars are the named UISprite
/// children, filled by rate; labels show the value.
/// </summary>
[AddComponentMenu("Scripts/Ui/appUIDoubleGauge")]
public class appUIDoubleGauge : MonoBehaviour
{
	/// <summary>
	/// 補間の種類
	/// </summary>
	public enum LERP_TYPE
	{
		TIME = 0,	// LerpTime 秒で到達
		RATE,		// 毎フレーム差分の LerpRate だけ進む
	}

	/// <summary>
	/// ラベルの表示形式
	/// </summary>
	public enum LABEL_TYPE
	{
		NOW_MAX = 0,		// 現在値/最大値
		NOW_ONLY,			// 現在値
		NOW_ONLY_INVERSE,	// 最大値までの残り
	}

	private class LabelInfo
	{
		public UILabel label;
		public LABEL_TYPE type;
	}

	private const float DEFAULT_LERP_RATE = 0.1f;

	private float m_Min = 0f;			// 最小値
	private float m_Max = 1f;			// 最大値
	private float m_Value = 0f;			// 設定値
	private float m_Disp = 0f;			// 表示値
	private float m_From = 0f;			// 補間開始値
	private float m_Elapsed = 0f;		// 補間経過時間
	private float m_WaitTime = 0f;		// 補間開始までの待ち時間
	private float m_Wait = 0f;			// 残り待ち時間
	private bool m_Lerping = false;		// 補間中
	private bool m_LerpEnabled = false;	// SetValue で補間する
	private LERP_TYPE m_LerpType = LERP_TYPE.TIME;

	private UISprite m_Front = null;			// 前面バー
	private UISprite m_MiddleDamage = null;		// 減少時の中間バー
	private UISprite m_MiddleRecover = null;	// 回復時の中間バー
	private List<LabelInfo> m_Labels = new List<LabelInfo>();

	/// <summary>
	/// 補間時間 (TIME)
	/// </summary>
	public float LerpTime = 0.5f;

	/// <summary>
	/// 補間率 (RATE)
	/// </summary>
	public float LerpRate = DEFAULT_LERP_RATE;

	/// <summary>
	/// 補間中か
	/// </summary>
	public bool IsLerping { get { return m_Lerping; } }

	/// <summary>
	/// 最大値
	/// </summary>
	public float MaxValue { get { return m_Max; } }

	/// <summary>
	/// 最小値
	/// </summary>
	public float MinValue { get { return m_Min; } }

	/// <summary>
	/// 設定値
	/// </summary>
	public float Value { get { return m_Value; } }

	//------------------------------------------
	// 構成
	//------------------------------------------

	/// <summary>
	/// 2D の UI として付け直す
	/// </summary>
	public void Attach2D()
	{
		NGUIUtil.ChangeParentNGUI(transform, transform.parent);
	}

	public void SetFrontSprite(string name)
	{
		m_Front = FindSprite(name);
		Refresh();
	}

	public void SetMiddleDamageSprite(string name)
	{
		m_MiddleDamage = FindSprite(name);
		Refresh();
	}

	public void SetMiddleRecoverSprite(string name)
	{
		m_MiddleRecover = FindSprite(name);
		Refresh();
	}

	public void AddFrontAndMiddleDamageSprite(string front, string damage)
	{
		SetFrontSprite(front);
		SetMiddleDamageSprite(damage);
	}

	public void AddAllSprite(string front, string damage, string recover)
	{
		SetFrontSprite(front);
		SetMiddleDamageSprite(damage);
		SetMiddleRecoverSprite(recover);
	}

	public void SetFrontSpriteColor(Color color)
	{
		if (m_Front != null) m_Front.color = color;
	}

	public void AddLabel(string name)
	{
		AddLabel(name, LABEL_TYPE.NOW_MAX);
	}

	public void AddLabel(string name, LABEL_TYPE type)
	{
		UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, name, true);
		SetLabel(label, type);
	}

	public void SetLabel(UILabel label, LABEL_TYPE type)
	{
		if (label == null) return;
		LabelInfo info = new LabelInfo();
		info.label = label;
		info.type = type;
		m_Labels.Add(info);
		Refresh();
	}

	public void SetLerpType(LERP_TYPE type)
	{
		m_LerpType = type;
		m_LerpEnabled = true;
	}

	/// <summary>
	/// 値が変わってから補間を始めるまでの待ち時間 (補間を有効にする)
	/// </summary>
	public void WaitLerpTime(float time)
	{
		m_WaitTime = time;
		m_LerpEnabled = true;
	}

	//------------------------------------------
	// 値
	//------------------------------------------

	public void InitValue(float value, float min, float max)
	{
		m_Min = min;
		m_Max = max;
		m_Value = Clamp(value);
		m_Disp = m_Value;
		m_Lerping = false;
		Refresh();
	}

	public void SetMaxMinValue(float min, float max)
	{
		m_Min = min;
		m_Max = max;
		m_Value = Clamp(m_Value);
		m_Disp = Clamp(m_Disp);
		Refresh();
	}

	public void SetValue(float value)
	{
		SetValue(value, m_LerpEnabled);
	}

	public void SetValue(float value, bool lerp)
	{
		value = Clamp(value);
		if (!lerp)
		{
			m_Value = value;
			m_Disp = value;
			m_Lerping = false;
			Refresh();
			return;
		}
		// The same target keeps the running interpolation.
		if (value == m_Value && (m_Lerping || m_Disp == m_Value)) return;
		m_Value = value;
		Begin(false);
	}

	public void SetValueForce(float value)
	{
		SetValue(value, false);
	}

	/// <summary>
	/// 現在の表示値から設定値へ補間開始 (補間率は初期値に戻る)
	/// </summary>
	public void StartLerp()
	{
		Begin(true);
	}

	/// <summary>
	/// 補間を終えて設定値を表示
	/// </summary>
	public void End()
	{
		m_Disp = m_Value;
		m_Lerping = false;
		Refresh();
	}

	/// <summary>
	/// 表示開始
	/// </summary>
	public void Open()
	{
		gameObject.SetActive(true);
		Refresh();
	}

	/// <summary>
	/// 解放
	/// </summary>
	public void Release()
	{
		m_Lerping = false;
		m_Labels.Clear();
		m_Front = null;
		m_MiddleDamage = null;
		m_MiddleRecover = null;
	}

	//------------------------------------------
	// 内部
	//------------------------------------------

	private void Begin(bool resetRate)
	{
		if (resetRate) LerpRate = DEFAULT_LERP_RATE;
		m_From = m_Disp;
		m_Elapsed = 0f;
		m_Wait = m_WaitTime;
		m_Lerping = (m_Disp != m_Value);
		Refresh();
	}

	private float Clamp(float value)
	{
		if (m_Max < m_Min) return value;
		return Mathf.Clamp(value, m_Min, m_Max);
	}

	private float Rate(float value)
	{
		if (m_Max <= m_Min) return 0f;
		return Mathf.Clamp01((value - m_Min) / (m_Max - m_Min));
	}

	private UISprite FindSprite(string name)
	{
		return GameObjectUtil.FindChildComponentAll<UISprite>(gameObject, name, true);
	}

	void Update()
	{
		if (!m_Lerping) return;

		if (m_Wait > 0f)
		{
			m_Wait -= Time.deltaTime;
			return;
		}

		if (m_LerpType == LERP_TYPE.TIME)
		{
			m_Elapsed += Time.deltaTime;
			float t = (LerpTime > 0f) ? Mathf.Clamp01(m_Elapsed / LerpTime) : 1f;
			m_Disp = Mathf.Lerp(m_From, m_Value, t);
			if (t >= 1f) m_Disp = m_Value;
		}
		else
		{
			m_Disp += (m_Value - m_Disp) * Mathf.Clamp01(LerpRate);
			// Close enough: one thousandth of the range.
			if (Mathf.Abs(m_Value - m_Disp) <= Mathf.Abs(m_Max - m_Min) * 0.001f) m_Disp = m_Value;
		}

		if (m_Disp == m_Value) m_Lerping = false;
		Refresh();
	}

	private void Refresh()
	{
		bool decrease = m_Disp > m_Value;
		if (m_Front != null)
		{
			m_Front.fillAmount = decrease ? Rate(m_Value) : Rate(m_Disp);
		}
		if (m_MiddleDamage != null)
		{
			m_MiddleDamage.fillAmount = decrease ? Rate(m_Disp) : 0f;
		}
		if (m_MiddleRecover != null)
		{
			m_MiddleRecover.fillAmount = decrease ? 0f : Rate(m_Value);
		}
		for (int i = 0; i < m_Labels.Count; i++)
		{
			LabelInfo info = m_Labels[i];
			if (info.label == null) continue;
			switch (info.type)
			{
			case LABEL_TYPE.NOW_ONLY:
				info.label.text = ((long)m_Disp).ToString();
				break;
			case LABEL_TYPE.NOW_ONLY_INVERSE:
				info.label.text = ((long)(m_Max - m_Disp)).ToString();
				break;
			default:
				info.label.text = ((long)m_Disp).ToString() + "/" + ((long)m_Max).ToString();
				break;
			}
		}
	}
}

using UnityEngine;

/// <summary>
/// ホーム画面などに立たせるキャラクター
/// The model is an empty "model" child (no 3D model is drawn here); an animation ends after
/// ANIM_TIME seconds. It is valid one frame after creation.
/// </summary>
[AddComponentMenu("Scripts/Home/appHomeChara")]
public class appHomeChara : MonoBehaviour
{
	private const float ANIM_TIME = 1.0f;		// 1回のアニメーションの長さ
	private const float BODY_RADIUS = 0.5f;		// 体の半径 (データに無い時)
	private const float MOVE_SPEED = 8.0f;		// SetPos の移動速度

	private string m_CharaId = string.Empty;	// キャラID
	private int m_Level = 1;					// レベル
	private GameObject m_Model = null;			// モデル
	private bool m_Valid = false;				// 準備完了
	private int m_WaitFrame = 1;				// 準備完了までのフレーム
	private string m_Anim = string.Empty;		// 再生中のアニメーション
	private float m_AnimTime = 0f;				// アニメーション経過時間
	private bool m_Moving = false;				// 移動中
	private Vector3 m_TargetPos = Vector3.zero;	// 移動先

	/// <summary>
	/// 準備完了
	/// </summary>
	public bool isValid { get { return m_Valid; } }

	/// <summary>
	/// キャラID
	/// </summary>
	public string charaId { get { return m_CharaId; } }

	/// <summary>
	/// 作成直後の設定
	/// </summary>
	public void Setup(int level, string charaId)
	{
		m_Level = level;
		m_CharaId = charaId ?? string.Empty;
		if (m_Model == null)
		{
			m_Model = new GameObject("model");
			m_Model.transform.parent = transform;
			m_Model.transform.localPosition = Vector3.zero;
		}
		m_Valid = false;
		m_WaitFrame = 1;
	}

	/// <summary>
	/// 解放
	/// </summary>
	public void Release()
	{
		m_Valid = false;
		m_Anim = string.Empty;
		m_Moving = false;
	}

	/// <summary>
	/// 表示切り替え
	/// </summary>
	public void SetDisp(bool disp)
	{
		if (m_Model != null) m_Model.SetActive(disp);
	}

	/// <summary>
	/// 表示中か
	/// </summary>
	public bool IsDisp()
	{
		return m_Model != null && m_Model.activeSelf;
	}

	/// <summary>
	/// アニメーション再生
	/// </summary>
	public void PlayAnim(string anim)
	{
		m_Anim = anim ?? string.Empty;
		m_AnimTime = 0f;
	}

	/// <summary>
	/// アニメーションが終わったか
	/// </summary>
	public bool IsAnimEnd()
	{
		return m_AnimTime >= ANIM_TIME;
	}

	/// <summary>
	/// 体の半径
	/// </summary>
	public float GetBodyRadius()
	{
		return BODY_RADIUS * transform.localScale.y;
	}

	/// <summary>
	/// 位置 (移動して向かう)
	/// </summary>
	public void SetPos(Vector3 pos)
	{
		m_TargetPos = pos;
		m_Moving = true;
	}

	/// <summary>
	/// 位置 (すぐに)
	/// </summary>
	public void SetPosImmediate(Vector3 pos)
	{
		m_TargetPos = pos;
		m_Moving = false;
		transform.localPosition = pos;
	}

	/// <summary>
	/// 拡縮
	/// </summary>
	public void SetScl(Vector3 scl)
	{
		transform.localScale = scl;
	}

	void Update()
	{
		if (!m_Valid)
		{
			if (m_WaitFrame > 0)
			{
				m_WaitFrame--;
			}
			else
			{
				m_Valid = true;
			}
		}

		if (m_AnimTime < ANIM_TIME)
		{
			m_AnimTime += Time.deltaTime;
		}

		if (m_Moving)
		{
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, m_TargetPos, MOVE_SPEED * Time.deltaTime);
			if (transform.localPosition == m_TargetPos) m_Moving = false;
		}
	}
}

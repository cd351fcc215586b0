/*
 * Pools UISlider components added to this object. Each slider moves one target as its thumb across
 * the background of the object's own UISlider, and sliders are handed out by id. AddObject fills
 * the pool, Activate and Deactivate move sliders between the pool and the id table, and SetValue
 * maps a value from the set range into 0 to 1.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スライダーの複数
/// </summary>
[AddComponentMenu("Scripts/Ui/appUIMultiSlider")]
public class appUIMultiSlider : sysMonoBehaviour
{
    // スライダー縦管理用の元
    private UIWidget m_Widget = null;

    // 未使用リスト
    private List<UISlider> m_Unuseds = new List<UISlider>();

    // 使用中リスト [ID,Slider]
    private Dictionary<int, UISlider> m_Sliders = new Dictionary<int, UISlider>();

    /// <summary>
    /// The default range is -1 to 1, so SetValue with 0 gives (0 + 1) / 2 = 0.5.
    /// </summary>
    private float m_WidthMin = -1.0f;
    private float m_WidthMax = 1.0f;

    /// <summary>
    /// アクティブか？
    /// </summary>
    public bool IsActive { get { return gameObject.activeSelf; } }

    /// <summary>
    /// 初期化
    /// </summary>
    void Awake()
    {
        // UIWidget を抜いておく
        UISlider widget = this.GetComponent<UISlider>();
        if (widget != null)
        {
            m_Widget = widget.backgroundWidget;
        }
    }

    /// <summary>
    /// GameObjectの追加
    /// </summary>
    public bool AddObject(GameObject target)
    {
        if (target == null)
        {
            return false;
        }

        // Each call adds another UISlider to this same object, all sharing the background taken in
        // Awake.
        UISlider slider = gameObject.AddComponent<UISlider>();
        if (slider == null)
        {
            return false;
        }

        slider.value = 0.0f;
        slider.backgroundWidget = m_Widget;
        slider.thumb = target.transform;
        // ターゲットはデフォルトでOFFにしておく
        target.SetActive(false);
        m_Unuseds.Add(slider);
        return true;
    }

    /// <summary>
    /// 有効化
    /// </summary>
    public bool Activate(int id)
    {
        // Takes the oldest slider in the pool and shows its target; Dictionary.Add throws if the
        // id is already active.
        if (m_Unuseds.Count <= 0)
        {
            return false;
        }

        m_Unuseds[0].thumb.gameObject.SetActive(true);
        m_Sliders.Add(id, m_Unuseds[0]);
        m_Unuseds.RemoveAt(0);
        return true;
    }

    /// <summary>
    /// 無効化
    /// </summary>
    public bool Deactivate(int id)
    {
        if (!m_Sliders.ContainsKey(id))
        {
            return false;
        }

        UISlider slider = m_Sliders[id];
        // The target is hidden, and the slider goes to the end of the pool for reuse.
        slider.thumb.gameObject.SetActive(false);

        m_Sliders.Remove(id);
        m_Unuseds.Add(slider);
        return true;
    }

    /// <summary>
    /// 最小と最大の幅の設定
    /// </summary>
    public void SetValueMinMax(float min, float max)
    {
        m_WidthMin = min;
        m_WidthMax = max;
    }

    /// <summary>
    /// 値の設定
    /// </summary>
    public void SetValue(int id, float value)
    {
        // Unknown ids are ignored, and equal min and max values skip the division by zero.
        if (m_Sliders.ContainsKey(id) && m_WidthMin != m_WidthMax)
        {
            value = value - m_WidthMin;
            m_Sliders[id].value = value / (m_WidthMax - m_WidthMin);
        }
    }

    /// <summary>
    /// 有効化
    /// </summary>
    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }
}

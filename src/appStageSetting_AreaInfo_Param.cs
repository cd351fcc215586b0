/*
 * Base for the per-area fog, ambient and light parameters. It holds the shared color, timing and
 * blink fields and a BaseColor property over m_Color. Save and Load are empty hooks that each
 * subclass overrides with its own key names under a caller-given prefix.
 */
using UnityEngine;

[System.Serializable]
public class appStageSetting_AreaInfo_Param {
    public Color m_Color;

    /// 設定値
    public float StartTime;
    public float AnimateTime;
    public bool Blink;
    public float BlinkInterval;
    public Color BlinkColor;

    /// 基本色
    public Color BaseColor
    {
        get { return m_Color; }
        set { m_Color = value; }
    }
    /// シリアライズ
    public virtual void Save(sysJson json, string prefix) { }
    /// デシリアライズ
    public virtual void Load(System.Collections.IDictionary json, string prefix) { }

    /// <summary>
    /// Copies only these shared fields. Subclass data such as fog distances, or light intensity and
    /// rotation, stays as it was on the target.
    /// </summary>
    public void Copy(appStageSetting_AreaInfo_Param source) {
        BaseColor = source.BaseColor;

        StartTime = source.StartTime;
        AnimateTime = source.AnimateTime;
        Blink = source.Blink;
        BlinkInterval = source.BlinkInterval;
        BlinkColor = source.BlinkColor;
    }
}

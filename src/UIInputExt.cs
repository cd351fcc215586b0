using UnityEngine;

/// <summary>
/// 入力欄 (NGUI の UIInput をそのまま使う拡張; value, onChange, onSubmit, characterLimit, UpdateLabel)
/// </summary>
[AddComponentMenu("NGUI/UI/Input Field Ext")]
public class UIInputExt : UIInput
{
}

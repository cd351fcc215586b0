using UnityEngine;

/// <summary>
/// 高さの違う行を上から詰めて並べるグリッド
/// Active children are stacked downward by the height of their widget plus padding.
/// </summary>
[AddComponentMenu("NGUI/Interaction/Grid Arrange")]
public class UIGridArrange : MonoBehaviour
{
	public float padding = 0f;		// 行間
	public bool hideInactive = true;	// 非アクティブは詰める

	void Start()
	{
		Reposition();
	}

	/// <summary>
	/// 並べ直し
	/// </summary>
	public void Reposition()
	{
		float y = 0f;
		Transform trans = transform;
		for (int i = 0; i < trans.childCount; i++)
		{
			Transform child = trans.GetChild(i);
			if (hideInactive && !child.gameObject.activeSelf) continue;

			Vector3 pos = child.localPosition;
			pos.y = y;
			child.localPosition = pos;

			UIWidget widget = child.GetComponent<UIWidget>();
			if (widget == null)
			{
				widget = child.GetComponentInChildren<UIWidget>();
			}
			float height = (widget != null) ? widget.height : 0f;
			y -= height + padding;
		}
	}
}

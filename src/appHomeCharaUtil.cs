/*
 * Builds one home character under an optional parent. A null or empty id gives null and makes no
 * object; otherwise a new GameObject at the parent's origin, with identity rotation and unit
 * scale, gets an appHomeChara that Setup then receives the level and id.
 */
using UnityEngine;

/// <summary>
/// ホームキャラの作成補助
/// </summary>
public static class appHomeCharaUtil
{
	/// <summary>
	/// 親の下にキャラを作る
	/// </summary>
	public static appHomeChara Create(Transform parent, int level, string charaId)
	{
		if (string.IsNullOrEmpty(charaId)) return null;

		GameObject obj = new GameObject("chara_" + charaId);
		if (parent != null)
		{
			obj.transform.parent = parent;
		}
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localScale = Vector3.one;

		appHomeChara chara = obj.AddComponent<appHomeChara>();
		chara.Setup(level, charaId);
		return chara;
	}
}

/*
 * Shows a numeric label in 3D-anchored UI space and hands out instances from the root container's
 * cache by key. Awake reparents the object and finds "DefLabel" under "Default". It records that
 * label's colour, makes the label the colour-change target, and opens at once. Update reapplies
 * the stored position every frame. Release restores the recorded colour so a reused instance
 * starts out the same.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appUICountText")]
public class appUICountText : appUI3D
{
	private GameObject m_DefaultObj;

	private UILabel m_DefLabel;

	private Vector3 m_Pos = Vector3.zero;

	private Color m_OriginalColor;

	public static string key
	{
		get
		{
			return "UIAtkCount";
		}
	}

	public static string loadPath
	{
		get
		{
			return "Prefabs/UI/GamePlay/" + appUICountText.key;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		NGUIUtil.ChangeParentNGUI(base.trans, appUIRootContainer.Anchor3D);
		this.m_DefaultObj = GameObjectUtil.FindChildAll(base.gameObject, "Default", true);
		if (this.m_DefaultObj != null)
		{
			this.m_DefLabel = GameObjectUtil.FindChildComponentAll<UILabel>(this.m_DefaultObj, "DefLabel");
			this.m_OriginalColor = this.m_DefLabel.color;
			this.ChangeColorWidget = this.m_DefLabel;
		}
		this.Open();
	}

	public override void Release()
	{
		base.Release();
		this.m_DefLabel.color = this.m_OriginalColor;
	}

	private void Update()
	{
		this.SetPos3D(this.m_Pos);
	}

	public void SetPos(Vector3 pos)
	{
		this.m_Pos = pos;
		this.SetPos3D(pos);
	}

	public void SetValue(float value)
	{
		if (this.m_DefLabel != null)
		{
			// The float is truncated toward zero, so 3.9 shows 3 and -1.5 shows -1.
			NGUIUtil.SetNumToText(this.m_DefLabel, (int)value);
		}
	}

	public override void Open()
	{
		base.OpenCloseCtrl.Open();
	}

	public static appUICountText Create()
	{
		// Logs an error and returns null when the cache yields no object.
		GameObject cacheAlloc = appUIRootContainer.instance.GetCacheAlloc(appUICountText.key);
		if (cacheAlloc == null)
		{
			Debug.LogError("ゲームオブジェクトインスタンス化エラー > " + appUICountText.loadPath);
			return null;
		}
		return cacheAlloc.GetComponent<appUICountText>();
	}
}

/*
 * Places a sprite widget in the 3D UI and keeps it at a stored world position. Create takes an
 * instance from appUIRootContainer.GetCacheAlloc under key and opens it. Callers then pass a
 * position through SetPos, and Update applies that position again every frame unless the
 * open/close tween is paused.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appUIBBPart")]
public class appUIBBPart : appUI3D
{
	public bool IsActive { get { return gameObject.activeSelf; } }

	protected override void Awake()
	{
		base.Awake();
		// Moving the widget under Anchor3D on wake puts every instance in that container before it
		// is first positioned.
		NGUIUtil.ChangeParentNGUI(trans, appUIRootContainer.Anchor3D);
	}

	Vector3 m_Pos = Vector3.zero;

	void Update()
	{
		if (OpenCloseCtrl.TweenPause(isPaused)) return;

        SetPos3D(m_Pos);
	}

	public void SetPos(Vector3 pos)
	{
        m_Pos = pos;
		SetPos3D(pos);
	}

	public void SetSprite(string spriteName)
	{
		UISprite sprite = GetComponentInChildren<UISprite>();
		if (sprite != null)
		{
			sprite.spriteName = spriteName;
		}
	}

	public override void Open()
	{
        OpenCloseCtrl.OpenedEvent = OnOpened;
        OpenCloseCtrl.Open();
	}

	void OnOpened()
    {

    }

	public static string key { get { return "UIBBPart"; } }

	public static string loadPath{ get { return "Prefabs/UI/GamePlay/" + key; } }

	//instance

	public static appUIBBPart Create()
	{
		GameObject obj = appUIRootContainer.instance.GetCacheAlloc(key);
		if (obj == null)
		{
			Debug.LogError("ゲームオブジェクトインスタンス化エラー > " + loadPath);
			return null;
		}

		appUIBBPart ui = obj.GetComponent<appUIBBPart>();
		if (ui != null)
		{
			ui.Open();
		}

		return ui;
	}
}

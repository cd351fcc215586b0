/*
 * Shows a projectile marker on the UI. It takes the marker from appUIRootContainer's cache under
 * the key "UIProjectile", moves it under the 3D anchor, opens it, and sets its position again
 * every frame.
 */
using UnityEngine;

/// <summary>
/// 発射物.
/// </summary>
[AddComponentMenu("Scripts/Ui/appUIProjectile")]
public class appUIProjectile : appUI3D
{
	/// <summary>
	/// 有効中
	/// </summary>
	public bool IsActive
	{
		get
		{
			return gameObject.activeSelf;
		}
	}
	
	/// <summary>
	/// キー.
	/// </summary>
	public static string key
	{
		get
		{
			return "UIProjectile";
		}
	}
	/// <summary>
	/// リソースのパス.
	/// </summary>
	public static string loadPath
	{
		get
		{
			return "Prefabs/UI/GamePlay/" + key;
		}
	}

	UnityEngine.Vector3 m_Pos = UnityEngine.Vector3.zero;

	protected override void Awake()
	{
		base.Awake();
		NGUIUtil.ChangeParentNGUI(trans, appUIRootContainer.Anchor3D);
	}

	void Update()
	{
		// Applies the stored m_Pos again every frame the tween is not paused, so the marker
		// follows the last value given to SetPos.
		if (OpenCloseCtrl.TweenPause(isPaused))
		{
			return;
		}
		this.SetPos3D(m_Pos);
	}

	public void SetPos(UnityEngine.Vector3 pos)
	{
		m_Pos = pos;

		this.SetPos3D(pos);
	}

	public override void Open()
	{
		OpenCloseCtrl.OpenedEvent = OnOpened;
		OpenCloseCtrl.Open();
	}

	private void OnOpened()
	{
	}

	/// <summary>
	/// 作成.
	/// </summary>
	public static appUIProjectile Create()
	{
		// Takes a pooled object from the cache. On failure it logs loadPath and returns null. An
		// object without this component is returned as null and is not opened.
		var dropItem = appUIRootContainer.instance.GetCacheAlloc(key);
		if (dropItem == null)
		{
			Debug.LogError("ゲームオブジェクトインスタンス化エラー > " + loadPath);
			return null;
		}

		appUIProjectile component = dropItem.GetComponent<appUIProjectile>();
		if (component != null)
		{
			component.Open();
		}
		return component;
	}
}

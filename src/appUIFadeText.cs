using UnityEngine;

/// <summary>
/// フェードして消える文字 (Prefabs/UI/GamePlay/UIFadeText; only its cache entry is used)
/// </summary>
[AddComponentMenu("Scripts/Ui/appUIFadeText")]
public class appUIFadeText : appUI3D
{
	public static string key
	{
		get
		{
			return "UIFadeText";
		}
	}

	public static string loadPath
	{
		get
		{
			return "Prefabs/UI/GamePlay/" + appUIFadeText.key;
		}
	}
}

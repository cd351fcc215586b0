using UnityEngine;

/// <summary>
/// Viewer 用のシーン
/// </summary>
[AddComponentMenu("Scripts/Scene/appViewerScene")]
public class appViewerScene : appScene
{

}

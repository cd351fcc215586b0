using UnityEngine;

/// <summary>
/// UI Viewer 用のシーン
/// </summary>
[AddComponentMenu("Scripts/Scene/appUIViewerScene")]
public class appUIViewerScene : appScene
{

}

/*
 * Holds a release flag that starts false and is set true by SetReleaseFlag; appUI3D reads it to
 * decide when to recycle.
 */
using UnityEngine;

//!@brief UIの自動解放フラグ
[AddComponentMenu("Scripts/Ui/appAutoReleaseUI")]
public class appAutoReleaseUI
{
	private bool m_IsReleaseOk;
	public bool IsReleaseOk { get { return m_IsReleaseOk; } }

	//------------------------------------------
	// 初期化
	//------------------------------------------
	private void Awake()
	{
		m_IsReleaseOk = false;
	}

	public void SetReleaseFlag()
	{
		m_IsReleaseOk = true;
	}
}

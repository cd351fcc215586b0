/*
 * Keeps a fixed position and lens shift, copied from the camera operator on Initialize and from
 * the previous camera when enabled; GetPos and SetPos just read and write that stored position.
 */
using UnityEngine;

/// <summary>
/// Result camera: holds the view where it was when the battle ended.
/// </summary>
public class appStageCameraResult : sysCameraBase
{
	private Vector3 m_Pos = Vector3.zero;

	public appStageCameraResult(string name) : base(name)
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		if(appCameraOperator.instance != null)
		{
			m_Pos = appCameraOperator.instance.GetPos();
			m_LensShift = appCameraOperator.instance.GetLensShift();
		}
	}

	public override void OnEnabled(sysCameraBase prevCamera)
	{
		// With no previous camera, the values from Initialize or an earlier SetPos stay.
		if(prevCamera != null)
		{
			m_Pos = prevCamera.GetPos();
			m_LensShift = prevCamera.GetLensShift();
		}
	}

	public override Vector3 GetPos()
	{
		return m_Pos;
	}

	public override void SetPos(Vector3 pos)
	{
		m_Pos = pos;
	}
}

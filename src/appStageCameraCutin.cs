/*
 * A camera that eases toward a fixed offset from one character. Each Update recomputes the target
 * from the character's position and moves the current position by 20 percent of the remaining gap.
 * It starts from the camera operator's position, or from the previous camera's position and lens
 * shift when it is enabled after another camera.
 */
using UnityEngine;

/// <summary>
/// Cut-in camera: moves close to a character (anger cut-in) and stays there until popped.
/// </summary>
public class appStageCameraCutin : sysCameraBase
{
	// キャラからの位置
	private static readonly Vector3 OFFSET = new Vector3(0f, 1.0f, -6.0f);
	// 追いつく割合
	private const float INTERP = 0.2f;

	private appChara m_Chara = null;
	private Vector3 m_Target = Vector3.zero;
	private Vector3 m_Current = Vector3.zero;

	public appStageCameraCutin(string name, appChara chara) : base(name)
	{
		m_Chara = chara;
	}

	public override void Initialize()
	{
		base.Initialize();
		m_Current = (appCameraOperator.instance != null) ? appCameraOperator.instance.GetPos() : Vector3.zero;
		UpdateTarget();
	}

	public override void OnEnabled(sysCameraBase prevCamera)
	{
		if(prevCamera != null)
		{
			m_Current = prevCamera.GetPos();
			m_LensShift = prevCamera.GetLensShift();
		}
	}

	private void UpdateTarget()
	{
		if(m_Chara != null)
		{
			Vector3 pos = m_Chara.GetPos();
			m_Target = new Vector3(pos.x + OFFSET.x, pos.y + OFFSET.y, pos.z + OFFSET.z);
		}
		else
		{
			// Without a character the target is the current position, so the camera stays still.
			m_Target = m_Current;
		}
	}

	public override void Update()
	{
		UpdateTarget();
		// Example: 10 units away, 8 remain after one frame and 6.4 after two; IsMove turns false
		// once the gap drops below 0.01 units, which is 0.0001 squared.
		m_Current = m_Current + (m_Target - m_Current) * INTERP;
	}

	public override bool IsMove()
	{
		return (m_Target - m_Current).sqrMagnitude > 0.0001f;
	}

	public override Vector3 GetPos()
	{
		return m_Current;
	}

	public override void SetPos(Vector3 pos)
	{
		m_Current = pos;
	}
}

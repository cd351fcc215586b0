/*
 * A reference-counted owner of a Camera on the same GameObject. IncRef enables the camera and
 * returns it, DecRef disables it when the count reaches zero, and Release logs an error if it is
 * still referenced. Awake adds a Camera when none exists.
 */
using UnityEngine;

/// <summary>
/// sysLayoutキャンバス用のカメラです
/// </summary>
[AddComponentMenu("Scripts/System/Layout/sysLayoutCamera")]
public class sysLayoutCamera : sysMonoBehaviour
{
	Camera m_Camera;
	public Camera camera{ get{return m_Camera;}}
	
	int m_RefCount = 0;
	

	protected virtual void Awake()
	{
		// Awake must run before IncRef or DecRef, which use m_Camera.
		m_Camera = (Camera)gameObject.GetComponent(typeof(Camera));
		if(m_Camera == null )
		{
			m_Camera = gameObject.AddComponent<Camera>();
		}
	}
	
	public override void Initialize()
	{
		base.Initialize();
	}
	
	public override void Release()
	{
		if( m_RefCount > 0 )
		{
			sysDebugMenu.LogError( "参照されているカメラを削除しようとしている" );
		}
		base.Release();
	}

	public Camera IncRef()
	{
		m_RefCount++;
		m_Camera.enabled = true;
		return m_Camera;
	}
	
	public bool DecRef()
	{
		m_RefCount--;
		// Returns true when this call brings the count to zero and disables the camera.
		if( m_RefCount == 0 )
		{
			m_Camera.enabled = false;
			return true;
		}
		return false;
	}
}

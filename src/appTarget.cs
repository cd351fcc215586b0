/// <summary>
/// 狙っている相手（ターゲット）の保持
/// </summary>
public class appTarget
{
	/// <summary>
	/// Only a reference is held here; Clear and Initialize both drop it, and GetObject returns
	/// whatever was last Set.
	/// </summary>
	private appObject m_Object = null;

	public void Initialize()
	{
		m_Object = null;
	}

	public void Clear()
	{
		m_Object = null;
	}

	public void Set( appObject obj )
	{
		m_Object = obj;
	}

	/// <summary>
	/// ターゲット（消えていれば null）
	/// </summary>
	public appObject GetObject()
	{
		if( m_Object == null ) { return null; }
		return m_Object;
	}
}

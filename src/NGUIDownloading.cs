/*
 * Keeps a single window list loaded from the Resources prefab Singleton/NGUIDownloading and placed
 * under the SINGLETON_DIR object. Each Create first asks any existing instance to close and to
 * destroy itself once its current window has closed, then instantiates a new prefab. m_Instance is
 * assigned in Initialize, not in Create, and Destroy removes the instance at once without waiting
 * for a close.
 */
using UnityEngine;

/// <summary>
/// NGUIFontを使ったリストウィンドウを表示するクラス
/// </summary>
[AddComponentMenu("Scripts/System/NGUI/NGUIDownloading")]
public class NGUIDownloading : NGUIWindowList
{
	public	static NGUIDownloading m_Instance = null;

	/// <summary>
	/// インスタンスが存在するか
	/// </summary>
	/// <returns></returns>
	static public bool HasInstance()
	{
		return m_Instance != null;
	}

	/// <summary>
	/// instance取得
	/// </summary>
	static public NGUIDownloading instance
	{
		get { return m_Instance; }
	}
	
	/// <summary>
	/// 生成
	/// </summary>
	static public void Create()
	{
		// The old instance is not reused: it is told to close and destroy itself, and a new one is
		// loaded next to it.
		DisactivateDestroy();
		
		Object objectRes = Resources.Load ("Singleton/NGUIDownloading");
		if (objectRes != null)
		{
			GameObject prefab = Instantiate(objectRes) as GameObject;
			
			if (prefab != null)
			{
				// 親をTAGつきオブジェクトにする
				GameObject root = GameObject.FindGameObjectWithTag( "SINGLETON_DIR" );
				if ( root != null )
				{
					prefab.transform.parent = root.transform;
				}
			}
		}
	}

	public	static NGUIWindowBase Create( string activateName , bool back )
	{
		Create();
		
		if( m_Instance != null )
		{
			// Depends on the new prefab's Initialize having set m_Instance during Instantiate.
			return m_Instance.Activate( activateName, back );
		}

		return null;
	}

	/// <summary>
	/// インスタンスを削除する
	/// </summary>
	static public void Destroy()
	{
		if ( m_Instance != null )
		{
			// マネージャを解放
			m_Instance.Release();

			// インスタンスを破棄する
			Destroy( m_Instance.gameObject );
			m_Instance = null;
		}
	}


	/// <summary>
	/// インスタンスを削除する
	/// </summary>
	static public void DisactivateDestroy()
	{
		if ( m_Instance != null )
		{
			// The instance goes in as the event's obj and is cast back inside the handler. With
			// the base AddEvent, an ON_CLOSED handler already on that window is kept, and this one
			// is not added.
			if ( m_Instance.current != null )
			{
				// 閉じたら消すように
				m_Instance.current.AddEvent( NGUIWindowBase.EVENT_CLOSED , (NGUIWindowBase.EventDesc desc ) =>
				                            {
					NGUIDownloading loading = (NGUIDownloading)desc.obj;

					if ( loading != null )
					{
						loading.Release();
						Destroy( loading.gameObject );
					}
				} ,
				                            m_Instance );
			}

			// 閉じていくように
			m_Instance.Disactivate();
		}
	}

	/// <summary>
	///  現在のウィンドウを取得
	/// </summary>
	/// <returns></returns>
	public static NGUIWindowBase GetCurrentWindow()
	{
		if ( m_Instance != null )
		{
			return m_Instance.current;
		}

		return null;
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		m_Instance = this;

		DontDestroyOnLoad( this );
	}

	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
	}
	
	/// <summary>
	/// Frame更新
	/// </summary>
	protected override void Update()
	{
		base.Update();
	}
	
}

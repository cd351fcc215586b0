/*
 * Keeps a single loading window list, loaded from Singleton/NGUILoading and placed under the
 * SINGLETON_DIR object. Unlike the downloading variant, Create reuses an existing instance by
 * closing and disabling it instead of loading a new prefab. It also skips loading when an object
 * tagged UILOADINGROOT is already in the scene. DisactivateDestroy waits until the current window
 * reports it has closed before destroying the instance.
 */
using UnityEngine;

/// <summary>
/// NGUIFontを使ったリストウィンドウを表示するクラス
/// </summary>
[AddComponentMenu("Scripts/System/NGUI/NGUILoading")]
public class NGUILoading : NGUIWindowList
{
	public	static NGUILoading m_Instance = null;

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
	static public NGUILoading instance
	{
		get { return m_Instance; }
	}
	
	/// <summary>
	/// 生成
	/// </summary>
	static public void Create()
	{
		if ( m_Instance == null )
		{
			// 既に存在していれば生成しない
			GameObject obj = GameObject.FindWithTag("UILOADINGROOT");
			
			// An object tagged UILOADINGROOT counts as an existing loading screen even while
			// m_Instance is unset, so no second prefab is loaded.
			if ( obj == null )
			{
				Object objectRes = Resources.Load ("Singleton/NGUILoading");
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
		}
		else
		{
			// The existing instance is reset by closing and disabling it; the overload below then
			// activates the requested window on it.
			m_Instance.Disactivate();
			m_Instance.Disable();
		}
	}

	/// <summary>
	/// back defaults to true here, whereas the downloading variant makes the caller pass it.
	/// </summary>
	public	static NGUIWindowBase Create( string activateName , bool back = true )
	{
		Create();
		
		if( m_Instance != null )
		{
			return m_Instance.Activate( activateName , back );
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
			if ( m_Instance.current != null )
			{
				// 閉じたら消すように
				m_Instance.current.AddEvent( NGUIWindowBase.EVENT_CLOSED , (NGUIWindowBase.EventDesc desc ) =>
				                            {
					NGUILoading loading = (NGUILoading)desc.obj;

					if ( loading != null )
					{
						loading.Release();
						Destroy( loading.gameObject );
					}
				},
				                            m_Instance );
			}

			// 閉じていくように
			m_Instance.Disactivate();
		}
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

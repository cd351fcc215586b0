/*
 * A base window that runs open and close transitions through tween groups and reports when they
 * finish through keyed callbacks. Open and Close start the OPEN or CLOSE group and set the state
 * flags. While a transition is running, Update polls those groups each frame. When it ends, Update
 * fires ON_OPENED after starting the LOOP group, or fires ON_CLOSED and hides the object when
 * m_OperationActive is set. Button callbacks such as OnYes send their event only once the window
 * is fully open.
 */
using UnityEngine;
using System.Collections.Generic;

				  
/// <summary>
/// NGUIのウィンドウベースクラス
/// </summary>
[AddComponentMenu("Scripts/System/NGUI/NGUIWindowBase")]
public class NGUIWindowBase : MonoBehaviour
{
	/// <summary>
	/// Passed by value to its own method, so a handler sees the key and the context object that
	/// were given to AddEvent.
	/// </summary>
	public struct EventDesc
	{
		public string key;
		public object obj;
		public EventMethod method;

		public EventDesc( string _key , EventMethod _method , object _obj )
		{
			key = _key;
			obj = _obj;
			method = _method;
		}

		public void Call()
		{
			if ( method != null )
			{
				method( this );
			}
		}
	}

	public delegate void EventMethod( EventDesc desc );

	public static string EVENT_OPENED		= "ON_OPENED";
	public static string EVENT_CLOSED		= "ON_CLOSED";
	public static string EVENT_RETRY		= "ON_RETRY";
	public static string EVENT_BACK			= "ON_BACK";
	public static string EVENT_YES			= "ON_YES";
	public static string EVENT_NO			= "ON_NO";
	public static string EVENT_ENTER		= "ON_ENTER";

	/// <summary>
	/// Groups 0, 1 and 2 are driven by Open, Close and the opened state; ids from TWEEN_GRP_USER
	/// upward are left to callers.
	/// </summary>
	public static int TWEEN_GRP_OPEN		= 0;
	public static int TWEEN_GRP_CLOSE		= 1;
	public static int TWEEN_GRP_LOOP		= 2;

	public static int TWEEN_GRP_USER		= 10;

	/// <summary>
	/// m_FlagActive marks a transition that is still running, and m_FlagOpen and m_FlagClose give
	/// its direction. After Open, Close or either immediate variant, exactly one of the two is set.
	/// </summary>
	protected bool m_FlagActive = false;
	protected bool m_FlagOpen	= false;
	protected bool m_FlagClose	= true;

	[SerializeField]
	GameObject m_TweenRoot;		// このオブジェクト配下のTweenを操作する

	protected Dictionary<string, EventDesc> m_Events = new Dictionary<string, EventDesc>();

	protected NGUITweenList	m_TweenList = new NGUITweenList();
	
	[SerializeField]
	bool			m_OperationActive = true;

	[SerializeField]
	sysValueList	m_ValueList = new sysValueList();


	public bool isOperationActive
	{
		get { return m_OperationActive; }
	}

	public NGUITweenList	tweenList
	{
		get { return m_TweenList; }
	}

	public sysValueList	valueList
	{
		get { return m_ValueList; }
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected virtual void Awake()
	{
		Initialize();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public virtual void Initialize()
	{
		m_Events.Clear();

		m_ValueList.Clear();

		// Tweens are gathered from m_TweenRoot, or from this object if it is unset, including
		// inactive children. Initialize also clears m_Events, so handlers added before it are
		// dropped.
		m_TweenList.Initialize( m_TweenRoot != null ? m_TweenRoot : gameObject , true );

		// 非アクティブ化
		if ( m_OperationActive )
		{
			gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// 解放 
	/// </summary>
	public virtual void Release()
	{
		m_Events.Clear();

		m_ValueList.Clear();
	}

	/// <summary>
	/// Frame更新
	/// </summary>
	public virtual void Update()
	{
		// Polling happens only during a transition, and Unity calls Update only while the object
		// is active.
		if (!m_FlagActive)
			return;

		if( m_FlagOpen == true )
		{
			// With no OPEN group this is true on the first poll, so ON_OPENED follows Open on the
			// next Update.
			if ( IsTweenOpened() == true )
			{
				// アイドル演出(なかったら何もしない)
				Loop();

				SendEvent( EVENT_OPENED );

				// アクティブ状態フラグ -->
				m_FlagActive = false;
				// <--アクティブ状態フラグ
			}
		}
		else if ( m_FlagClose == true )
		{
			if ( IsTweenClosed() == true )
			{
				SendEvent( EVENT_CLOSED );

				// アクティブ状態フラグ -->
				m_FlagActive = false;

				// 非アクティブ化
				if ( m_OperationActive )
				{
					// Hiding happens after the ON_CLOSED handlers, so they run while the object is
					// still active.
					gameObject.SetActive( false );
				}
				// <--アクティブ状態フラグ
			}
		}
	}

	/// <summary>
	/// 子オブジェクトのアクティブ制御
	/// </summary>
	public void SetChildActive( string objectName , bool is_visible )
	{
		GameObject obj = GameObjectUtil.FindChildAll( gameObject , objectName );
		
		if ( obj != null )
		{
			obj.SetActive( is_visible );
		}
	}

	/// <summary>
	/// 開いているように
	/// </summary>
	public void Open()
	{
		// アクティブ状態
		m_FlagActive = true;

		// 開いている状態のみ
		m_FlagOpen = true;

		// 閉じている状態を解除
		m_FlagClose = false;

		// オブジェクトを表示するように -->
		if ( m_OperationActive )
		{
			gameObject.SetActive( true );
		}
		// <-- オブジェクトを表示するように

		if ( gameObject.activeSelf )
		{
			// Tweens start only when the object is active on its own; with m_OperationActive false
			// and the object hidden, the flags change but no open tween plays.
			NGUITweenList.Group group = m_TweenList.GetGroup( TWEEN_GRP_OPEN );

			if ( group != null )
			{
				group.Play( true , true );
			}
		}
	}

	/// <summary>
	/// 即座に開いているように
	/// </summary>
	public void OpenImmidiate()
	{
		// 非アクティブ状態
		m_FlagActive = false;

		// 開いている状態のみ
		m_FlagOpen = true;

		// 閉じている状態を解除
		m_FlagClose = false;
	}

	/// <summary>
	/// 閉じているように
	/// </summary>
	public void Close()
	{
		// 閉じる
		NGUITweenList.Group group = m_TweenList.GetGroup( TWEEN_GRP_CLOSE );
		
		// Close does not reactivate the object, so the end of the close transition is detected
		// only while the window is still active.
		if ( group != null )
		{
			group.Play( true );
		}			

		// アクティブ状態
		m_FlagActive = true;

		// 開いている状態を解除
		m_FlagOpen = false;

		// 閉じている状態のみ
		m_FlagClose = true;
	}

	/// <summary>
	/// 即座に閉じているように
	/// </summary>
	public void CloseImmidiate()
	{
		// 非アクティブ状態
		m_FlagActive = false;

		// 開いている状態を解除
		m_FlagOpen = false;

		// 閉じている状態のみ
		m_FlagClose = true;
	}

	public void Loop()
	{
		// 演出
		NGUITweenList.Group group = m_TweenList.GetGroup( TWEEN_GRP_LOOP );
		
		// Started when the open transition ends, just before ON_OPENED is sent.
		if ( group != null )
		{
			group.Play( true );
		}
	}

	/// <summary>
	/// 開いているかどうか
	/// </summary>
	public bool IsOpen()
	{
		return m_FlagOpen;
	}

	/// <summary>
	/// 閉じているかどうか
	/// </summary>
	public bool IsClose()
	{
		return m_FlagClose;
	}

	/// <summary>
	/// 完全に開いている状態
	/// </summary>
	public bool IsOpened()
	{
		// True only after the open transition has finished or after OpenImmidiate; the On* button
		// handlers depend on this.
		if ( m_FlagOpen == true && m_FlagActive == false )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// 開いているTweenがすべて無効になったか
	/// </summary>
	bool IsTweenOpened()
	{
		if( m_FlagOpen == true )
		{
			// Openのグループを見て、無効化されていたらTrue返す
			NGUITweenList.Group group = m_TweenList.GetGroup( TWEEN_GRP_OPEN );

			if ( group != null )
			{
				return group.IsDisable();
			}

			// Openのグループが設定されていなかったらTrue返す
			return true;
		}

		return false;
	}

	/// <summary>
	/// 完全に閉じている状態
	/// </summary>
	public bool IsClosed()
	{
		if ( m_FlagClose == true && m_FlagActive == false )
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// 閉じているTweenがすべて無効になったか
	/// </summary>
	bool IsTweenClosed()
	{
		if ( m_FlagClose == true )
		{
			// Closeのグループを見て、無効化されていたらTrue返す
			NGUITweenList.Group group = m_TweenList.GetGroup( TWEEN_GRP_CLOSE );

			if ( group != null )
			{
				return group.IsDisable();
			}
			
			// Closeのグループが設定されていなかったらTrue返す
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// グループオブジェクトの無効化
	/// </summary>
	public void DisableGroupObject()
	{
		m_ValueList.DisableGroupObject();
	}

	/// <summary>
	/// 指定したグループ以外の無効化
	/// </summary>
	public void EnableGroupObject( int group )
	{
		m_ValueList.EnableGroupObject( group );
	}

	/// <summary>
	/// 指定グループのValueListを最上位から取得する
	/// </summary>
	public sysValueList GetGroupValueListAll( int group )
	{
		return m_ValueList.GetGroupValueListAll( group );
	}

	public virtual void AddEvent( string key , EventMethod method , object obj )
	{
		// One handler per key: a second AddEvent with the same key is ignored and does not replace
		// the first.
		if ( !m_Events.ContainsKey( key ) )
		{
			m_Events.Add( key , new EventDesc( key , method , obj ) );
		}
	}

	public virtual void AddEvent( string key , EventMethod method )
	{
		AddEvent( key , method , null );
	}

	public virtual void SendEvent( string key )
	{
		EventDesc desc = new EventDesc();

		// Unknown keys are ignored, and EventDesc.Call ignores a null method.
		if ( m_Events.TryGetValue( key , out desc ) )
		{
			desc.Call();
		}
	}

	/// <summary>
	/// 開いた時に呼び出す
	/// </summary>
	public virtual void OnOpen()
	{
		// アクティブ状態でなければオブジェクトを表示にする
		if ( m_OperationActive && gameObject.activeSelf == false )
		{
			// The OPEN group starts before activation, including tweens on inactive objects; the
			// state flags are left as they are.
			NGUITweenList.Group group = m_TweenList.GetGroup( TWEEN_GRP_OPEN );
			
			if ( group != null )
			{
				group.Play( true , true );
			}

			gameObject.SetActive( true );
		}
	}

	/// <summary>
	/// 閉じた時に呼び出す
	/// </summary>
	public virtual void OnClose()
	{
	}

	/// <summary>
	/// ENTERを押した時に呼び出す
	/// </summary>
	public virtual void OnEnter()
	{
		if ( IsOpened() )
		{
			SendEvent( EVENT_ENTER );
		}
	}

	/// <summary>
	/// Yesを押した時に呼び出す
	/// </summary>
	public virtual void OnYes()
	{
		if ( IsOpened() )
		{
			SendEvent( EVENT_YES );
		}
	}

	/// <summary>
	/// Noを押した時に呼び出す
	/// </summary>
	public virtual void OnNo()
	{
		if ( IsOpened() )
		{
			SendEvent( EVENT_NO );
		}
	}

	/// <summary>
	/// リトライを押した時に呼び出す
	/// </summary>
	public virtual void OnRetry()
	{
		if ( IsOpened() )
		{
			SendEvent( EVENT_RETRY );
		}
	}

	/// <summary>
	/// 戻るを押した時に呼び出す
	/// </summary>
	public virtual void OnBack()
	{
		if ( IsOpened() )
		{
			SendEvent( EVENT_BACK );
		}
	}
}

/*
 * Runs API requests one at a time: RequestAdd queues sysNetworkElement objects, a hidden
 * persistent Driver calls Update every frame, and Update starts the Connect coroutine for the
 * first queued element that is not cancelled. Connect sends with WWW, hands the text to the
 * element for parsing, and on failure shows an error window chosen from the server status or from
 * the element's defaultWWWErrorStatus, looping only when the user picks retry. When an element
 * ends, m_Current is cleared so a later frame can start the next one, and the element's
 * NextRequest goes to the front of the queue. An error that leads back to the title or home
 * cancels every waiting request before the scene is pushed. The host is read from environment
 * settings once, when the class is first used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// API通信の管理。RequestAdd された通信要素を順番に WWW で送信し、レスポンスを解析させ、
/// エラー時は要素の指定(ResultStatus)に従ってエラーウィンドウを出し、再送・タイトルへ等を行う。
/// 通信先は設定 GAME_SERVER_URL (無ければ http://127.0.0.1:GAME_SERVER_PORT、既定ポート 8080)。
/// </summary>
public class appNetwork : appNetworkDefine
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 毎フレームの更新とコルーチンを担う常駐オブジェクト
	/// </summary>
	public class Driver : MonoBehaviour
	{
		/// <summary>
		/// Driver keeps no state; it passes itself in so Update can start coroutines on a
		/// MonoBehaviour, which this plain class cannot do.
		/// </summary>
		void Update()
		{
			if( s_Instance != null ) s_Instance.Update( this );
		}
	}

	//------------------------------------------------------------------------------------------------------------
	// 通信のタイムアウト(秒、進行が無い時間)
	private const float TIMEOUT_SEC = 30.0f;

	// 既定のポート
	private const int DEFAULT_PORT = 8080;

	/// <summary>開発用(既定)のAPIホスト。ダウンロードキャッシュの識別にも使う</summary>
	public static readonly string SERVER_URL_API_DEV = ReadHostSetting();

	/// <summary>現在のAPIホスト(スキーム付き、末尾の / なし)</summary>
	public static string HostApi = SERVER_URL_API_DEV;

	/// <summary>
	/// Single shared instance, made on first access to instance; Driver reads it directly and does
	/// nothing while it is null.
	/// </summary>
	private static appNetwork s_Instance = null;

	private List<sysNetworkElement>	m_Requests = new List<sysNetworkElement>();
	private sysNetworkElement		m_Current = null;
	private Driver					m_Driver = null;
	/// <summary>
	/// Empty means no session; SetSessionId maps null to empty so haveSID and the X-Session header
	/// agree.
	/// </summary>
	private string					m_SessionId = string.Empty;
	private bool					m_IsSlept = false;

	//============================================================================================================
	/// <summary>
	/// インスタンス(無ければ生成する)
	/// </summary>
	public static appNetwork instance
	{
		get
		{
			if( s_Instance == null )
			{
				s_Instance = new appNetwork();
			}
			return s_Instance;
		}
	}

	/// <summary>セッションID</summary>
	public string SID { get { return m_SessionId; } }

	/// <summary>セッションIDを持っているか</summary>
	public bool haveSID { get { return !string.IsNullOrEmpty( m_SessionId ); } }

	/// <summary>アプリが中断(スリープ)中か</summary>
	public bool isSlept { get { return m_IsSlept; } set { m_IsSlept = value; } }

	/// <summary>通信中か(送信待ちを含む)</summary>
	public bool IsConnecting { get { return m_Current != null || m_Requests.Count > 0; } }

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// APIホストの設定を読む
	/// </summary>
	private static string ReadHostSetting()
	{
		string url = Environment.GetEnvironmentVariable( "GAME_SERVER_URL" );
		if( string.IsNullOrEmpty( url ) )
		{
			int port = DEFAULT_PORT;
			string portText = Environment.GetEnvironmentVariable( "GAME_SERVER_PORT" );
			if( !string.IsNullOrEmpty( portText ) ) int.TryParse( portText, out port );
			url = "http://127.0.0.1:" + port;
		}
		return url.TrimEnd( '/' );
	}

	/// <summary>
	/// APIホストを変更する (リダイレクト)
	/// </summary>
	public static void ChangeHostApi( string host )
	{
		// An empty host is ignored and the current HostApi stays; SERVER_URL_API_DEV keeps its
		// first value since it is readonly.
		if( string.IsNullOrEmpty( host ) ) return;
		HostApi = host.TrimEnd( '/' );
		appDebugMenu.Log( "appNetwork > change host " + HostApi );
	}

	/// <summary>
	/// セッションIDを設定する
	/// </summary>
	public void SetSessionId( string sessionId )
	{
		m_SessionId = (sessionId != null) ? sessionId : string.Empty;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 通信要求を追加する
	/// </summary>
	public void RequestAdd( sysNetworkElement elm )
	{
		RequestAdd( elm, false );
	}

	/// <summary>
	/// 通信要求を追加する。priority なら待ち行列の先頭に入れる
	/// </summary>
	public void RequestAdd( sysNetworkElement elm, bool priority )
	{
		// A null element is ignored. The driver is created on the first request, so no frame
		// updates run before something is queued.
		if( elm == null ) return;
		CreateDriver();
		// Priority puts the element ahead of every waiting one, but it cannot preempt the element
		// already in m_Current.
		if( priority ) m_Requests.Insert( 0, elm );
		else m_Requests.Add( elm );
	}

	private void CreateDriver()
	{
		if( m_Driver != null ) return;
		GameObject obj = new GameObject( "appNetwork" );
		// DontDestroyOnLoad keeps the driver, and any Connect coroutine running on it, alive
		// across scene changes such as the push to the title below.
		GameObject.DontDestroyOnLoad( obj );
		m_Driver = obj.AddComponent<Driver>();
	}

	private void Update( Driver driver )
	{
		// Only one element is in flight at a time; Connect clears m_Current when it ends, and the
		// next element starts on a later frame.
		if( m_Current != null ) return;
		while( m_Requests.Count > 0 )
		{
			sysNetworkElement elm = m_Requests[0];
			m_Requests.RemoveAt( 0 );
			// Null and cancelled elements are dropped here without any callback; the loop
			// continues in the same frame until it starts a real element or empties the queue.
			if( elm == null || elm.IsCancel ) continue;

			m_Current = elm;
			driver.StartCoroutine( Connect( elm ) );
			break;
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 1要素の送信から完了まで
	/// </summary>
	private IEnumerator Connect( sysNetworkElement elm )
	{
		// success stays false on every path except a parsed response; backScene is set only by
		// errors that lead to the title or home.
		bool success = false;
		string backScene = null;

		// The body runs once per attempt; only the retry choice continues the loop, every other
		// outcome breaks out of it.
		while( true )
		{
			elm.SetConnecting();
			appDebugMenu.Log( "appNetwork > " + (elm.postBytes != null ? "POST " : "GET ") + elm.url );

			// 送信
			string wwwError = null;
			string wwwText = null;
			WWW www = null;
			// If constructing WWW throws, its message becomes the error and the transport-error
			// path below runs without any wait.
			try {
				Dictionary<string, string> headers = (elm.headers != null) ? elm.headers : new Dictionary<string, string>();
				www = new WWW( elm.url, elm.postBytes, headers );
			}
			catch( Exception e ) {
				wwwError = e.Message;
			}

			if( www != null )
			{
				// time counts seconds since progress last rose, not since the send. Example:
				// progress sticks at 0.4 for 30 seconds and the error becomes "timeout", however
				// long the transfer ran before that.
				float time = 0.0f;
				float progress = 0.0f;
				while( www.error == null && !www.isDone )
				{
					time += Time.deltaTime;
					// 進行が止まっている時間でタイムアウトにする
					if( www.progress > progress ) { progress = www.progress; time = 0.0f; }
					if( time >= TIMEOUT_SEC ) { wwwError = "timeout"; break; }
					yield return null;
				}
				// A timeout keeps its own message; otherwise WWW's error is taken, and text is
				// read only when there is no error.
				if( wwwError == null ) wwwError = www.error;
				if( wwwError == null ) wwwText = www.text;
				www.Dispose();
			}

			if( wwwError == null )
			{
				// 受信成功: 解析
				elm.SetResultSuccess( wwwText );
				bool parsed = false;
				try {
					// OnParseResponse returning false, or throwing, is treated as a server error;
					// a thrown exception's message becomes ResultError.
					parsed = elm.OnParseResponse();
				}
				catch( Exception e ) {
					appDebugMenu.LogError( "appNetwork > parse exception " + elm.GetApiName() + "\n" + e );
					elm.ResultError = e.Message;
				}
				if( parsed ) { success = true; break; }

				appDebugMenu.LogWarning( "appNetwork > error " + elm.GetApiName() + " status=" + elm.StatusCode + " " + elm.ResultError );
				// isIgnoreError ends the element as failed with no window, on this path and on the
				// transport path.
				if( elm.isIgnoreError ) break;

				// サーバエラー
				elm.OnErrorBegin();
				appNetworkElement appElm = elm as appNetworkElement;
				// With a caller-supplied window function this loop does not wait: the element
				// completes as failed at once, and that window decides what follows.
				if( appElm != null && appElm.onCreateErrorWindowFunc != null )
				{
					// 呼び出し側のウィンドウを使う(以降の処理はそのウィンドウが行う)
					appElm.onCreateErrorWindowFunc();
					break;
				}

				int status = elm.StatusCode;
				// Statuses 10001 to 10007 send the player to the title after OK, and 10007
				// (MAINTENANCE) also uses the "maintenance_ok" text. Example: status 10009 shows
				// "network_ok" titled "ERROR(10009)" and stays in the current scene.
				bool toTitle = (status >= 10001 && status <= 10007);
				string key = (status == (int)ResultStatus.MAINTENANCE) ? "maintenance_ok" : "network_ok";
				bool closed = false;
				NGUIWindowBase win = appSystemWindow.CreateErrorOk( key, elm.ResultError, () => { closed = true; } );
				if( win != null )
				{
					win.valueList.SetField( "Title", "ERROR(" + status + ")" );
				}
				while( win != null && !closed ) yield return null;
				if( toTitle ) backScene = "title";
				break;
			}

			// 通信(WWW)エラー
			elm.StatusCode = -1;
			elm.ResultError = wwwError;
			appDebugMenu.LogWarning( "appNetwork > www error " + elm.url + "\n" + wwwError );
			if( elm.isIgnoreError ) break;

			elm.OnErrorBegin();

			ResultStatus mode = elm.defaultWWWErrorStatus;
			int choice = 0;		// 0:待ち 1:再送 2:戻る
			NGUIWindowBase window = null;
			// OK-only modes let the user only go back; the others offer retry or back, and each
			// callback sets choice, which the wait below polls.
			if( mode == ResultStatus.DefaultWWWErrorOk || mode == ResultStatus.DefaultWWWErrorTitle )
			{
				window = appSystemWindow.CreateErrorOk( "network_ok", wwwError, () => { choice = 2; } );
			}
			else
			{
				window = appSystemWindow.CreateErrorRetry( "network_retry", wwwError, () => { choice = 1; }, () => { choice = 2; } );
			}
			// ウィンドウが出せない時は再送せずに戻る
			if( window == null && choice == 0 ) choice = 2;
			while( choice == 0 ) yield return null;

			// OnRetry lets the element reset before the same request is sent again on the next
			// pass of the loop.
			if( choice == 1 )
			{
				// 同じ内容で再送
				elm.OnRetry();
				continue;
			}

			// DefaultWWWErrorOk and DefaultWWWErrorRetryGiveup have no case here, so they end as
			// failures in the current scene.
			switch( mode )
			{
			case ResultStatus.DefaultWWWErrorTitle:
			case ResultStatus.DefaultWWWErrorRetryTitle:	backScene = "title"; break;
			case ResultStatus.DefaultWWWErrorRetryHome:		backScene = "home"; break;
			}
			break;
		}

		// 完了
		elm.SetResult( success );
		// m_Current is cleared before the callbacks, so a request added from OnComplete is queued
		// normally and starts on a later Update.
		m_Current = null;

		// 続けて送る要素は次に送る
		if( elm.NextRequest != null )
		{
			// NextRequest is queued before the callbacks run, so it precedes anything they add
			// normally; a priority add from a callback still goes ahead of it.
			m_Requests.Insert( 0, elm.NextRequest );
		}

		elm.OnConnectEnd();
		elm.OnComplete();

		// When backScene is set but there is no current scene, the waiting requests stay queued
		// and no scene is pushed.
		if( backScene != null && sysSceneManager.instance != null && sysSceneManager.instance.current != null )
		{
			// 戻る時は送信待ちの要素をキャンセルして完了させる
			sysNetworkElement[] pending = m_Requests.ToArray();
			// Every waiting element, including a NextRequest queued just above, is cancelled and
			// still receives OnConnectEnd and OnComplete, so callers waiting on them are released
			// before the scene changes.
			m_Requests.Clear();
			for( int i = 0; i < pending.Length; i ++ )
			{
				if( pending[i] == null ) continue;
				pending[i].Cancel();
				pending[i].OnConnectEnd();
				pending[i].OnComplete();
			}
			sysSceneManager.instance.current.PushScene( backScene, true );
		}
	}
}
//============================================================================================================
//end.

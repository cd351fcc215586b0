/*
 * Holds one network request and its outcome. Subclasses fill the protected URL, POST bytes and
 * headers, which are exposed through read-only getters. SetConnecting moves the private state to
 * CONNECTING and clears the previous text, error and status code. SetResultSuccess stores the
 * body, and SetResult settles SUCCESS or ERROR. Cancel sets CANCEL from any state, and a later
 * SetConnecting or SetResult replaces it. IsBusy covers both the unsent and the in-flight states,
 * and NextRequest can point to another element to send afterwards.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 通信要素の基底。送信先(m_URL)・送信データ(m_PostBytes)・ヘッダー(m_Headers)を持ち、
/// appNetwork が送信して結果(ResultSuccess / ResultError / StatusCode)を設定し、フックを呼ぶ。
/// </summary>
public class sysNetworkElement : appNetworkDefine
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// クエスト中に記録するデータの定義
	/// </summary>
	public class DataForQuest
	{
		/// <summary>
		/// ドロップ種類 (サーバの item_type)
		/// </summary>
		public enum DropType : int
		{
			/// <summary>
			/// The explicit values follow the server's item_type numbers, so they must not be
			/// renumbered.
			/// </summary>
			ZENNY			= 2,		// コイン
			CRYSTALSHARD	= 8,		// クリスタルシャード
		}
	}

	/// <summary>
	/// 通信状態
	/// </summary>
	private enum ConnectState
	{
		NONE,			// 未送信
		CONNECTING,		// 通信中
		SUCCESS,		// 成功
		ERROR,			// 失敗
		CANCEL,			// キャンセル
	}

	//------------------------------------------------------------------------------------------------------------
	// 送信先
	protected string						m_URL = string.Empty;
	// 送信データ(POST)。null なら GET
	protected byte[]						m_PostBytes = null;
	// 送信ヘッダー
	protected Dictionary<string, string>	m_Headers = null;
	// エラー時にウィンドウを出さない
	protected bool							m_IsIgnoreError = false;
	// 通信(WWW)エラー時の挙動
	protected ResultStatus					m_DefaultWWWErrorStatus = ResultStatus.DefaultWWWErrorRetryTitle;

	/// <summary>
	/// Starts at NONE, which IsBusy counts as busy, so a new element reads as pending before it is
	/// sent.
	/// </summary>
	private ConnectState	m_State = ConnectState.NONE;
	private string			m_ResultSuccess = string.Empty;
	private string			m_ResultError = string.Empty;
	private int				m_StatusCode = 0;
	private sysNetworkElement m_NextRequest = null;

	//============================================================================================================
	/// <summary>受信したテキスト</summary>
	public string ResultSuccess { get { return m_ResultSuccess; } }

	/// <summary>エラー内容</summary>
	public string ResultError { get { return m_ResultError; } set { m_ResultError = value; } }

	/// <summary>ステータスコード(サーバの result、通信エラー時は HTTP のステータス、無ければ -1)</summary>
	public int StatusCode { get { return m_StatusCode; } set { m_StatusCode = value; } }

	/// <summary>この要素の完了後に続けて送る要素</summary>
	public sysNetworkElement NextRequest { get { return m_NextRequest; } set { m_NextRequest = value; } }

	/// <summary>エラーを無視するか</summary>
	public bool isIgnoreError { get { return m_IsIgnoreError; } }

	public bool IsCancel { get { return m_State == ConnectState.CANCEL; } }
	public bool IsError { get { return m_State == ConnectState.ERROR; } }
	public bool IsSuccess { get { return m_State == ConnectState.SUCCESS; } }

	/// <summary>送信待ちか通信中</summary>
	public bool IsBusy { get { return m_State == ConnectState.NONE || m_State == ConnectState.CONNECTING; } }

	//------------------------------------------------------------------------------------------------------------
	// appNetwork から使う: 送信内容
	public string url { get { return m_URL; } }
	public byte[] postBytes { get { return m_PostBytes; } }
	public Dictionary<string, string> headers { get { return m_Headers; } }
	public ResultStatus defaultWWWErrorStatus { get { return m_DefaultWWWErrorStatus; } }

	/// <summary>通信開始</summary>
	public void SetConnecting()
	{
		// Clears the previous attempt's results so a retry starts blank. The error and status
		// setters stay public, so they can be filled in again after this.
		m_State = ConnectState.CONNECTING;
		m_ResultSuccess = string.Empty;
		m_ResultError = string.Empty;
		m_StatusCode = 0;
	}

	/// <summary>受信テキストを設定</summary>
	public void SetResultSuccess( string text )
	{
		// A null body is stored as empty, so ResultSuccess never returns null.
		m_ResultSuccess = (text != null) ? text : string.Empty;
	}

	/// <summary>結果を確定する</summary>
	public void SetResult( bool success )
	{
		// Only the state changes here; the received text and status code are left as they were.
		m_State = success ? ConnectState.SUCCESS : ConnectState.ERROR;
	}

	/// <summary>キャンセル(送信前なら送らない)</summary>
	public void Cancel()
	{
		// Overwrites any state, including SUCCESS or ERROR, and IsBusy becomes false.
		m_State = ConnectState.CANCEL;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>API名</summary>
	public virtual string GetApiName()
	{
		return string.Empty;
	}

	/// <summary>受信成功したレスポンスの解析。成功なら true</summary>
	public virtual bool OnParseResponse()
	{
		// The base accepts any response. Subclasses can inspect ResultSuccess and return false to
		// report a failed parse.
		return true;
	}

	/// <summary>再送の前処理</summary>
	public virtual void OnRetry()
	{
	}

	/// <summary>完了時(成功・失敗・キャンセルのどれか)</summary>
	public virtual void OnComplete()
	{
	}

	/// <summary>通信終了時</summary>
	public virtual void OnConnectEnd()
	{
	}

	/// <summary>エラー処理の開始時</summary>
	public virtual void OnErrorBegin()
	{
	}

	/// <summary>コールバックの初期化</summary>
	public virtual void ResetCallback()
	{
	}
}
//============================================================================================================
//end.

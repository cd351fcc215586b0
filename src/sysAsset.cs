/*
 * A Unity singleton that owns one sysAssetDownloader and one sysAssetLoader. Setup creates them
 * lazily, from Initialize or from any getter, and Update advances the downloader before the
 * loader. Every request derives from IRequestInfo, which carries its state, phase, error,
 * progress, callback and the cancel and retry flags. NextStateError records the state to resume
 * when a retry is asked for. RequestBuffer groups loader requests by key so they can be awaited
 * and unloaded together. Static helpers build storage paths and hashed file names, and the virtual
 * hooks return defaults for a subclass to replace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// アセット管理の基底。ローダー(sysAssetLoader)とダウンローダー(sysAssetDownloader)を持ち、毎フレーム進める。
/// ダウンロードしたファイルは Application.persistentDataPath/storage/ の下に、名前のハッシュで保存する。
/// 派生クラス(appAsset)が鍵・パスワード・進行表示などのフックを実装する。
/// </summary>
public class sysAsset : sysMonoSingleton<sysAsset>
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 読込・ダウンロードの完了通知
	/// </summary>
	public delegate void Callback( IRequestInfo req, sysError error );

	/// <summary>
	/// 処理の段階
	/// </summary>
	public enum Phase
	{
		/// <summary>
		/// NextStateError and NextStateRetry set BEGIN, so the state entered starts from its first
		/// phase.
		/// </summary>
		BEGIN,
		MAIN,
		END,
		EXIT,
	}

	/// <summary>
	/// リクエストの状態
	/// </summary>
	public enum State
	{
		NONE,
		DOWNLOAD,		// ダウンロード中
		DOWNLOADED,		// ダウンロード完了
		LOAD_CHECK,		// 読込済みか確認
		LOAD,			// 読込中
		LOADED,			// 読込完了
		COMPLETE,		// 完了(コールバック済み)
		ERROR,			// エラー(再試行かキャンセル待ち)
		CANCEL,			// キャンセル
	}

	/// <summary>
	/// リクエストの種類
	/// </summary>
	public enum Type
	{
		NONE,
		DOWNLOADLIST,
		DOWNLOAD,
		LOAD,
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 読込・ダウンロードのリクエスト (ローダー・ダウンローダーの RequestInfo の基底)
	/// </summary>
	public abstract class IRequestInfo
	{
		public Type			type = Type.NONE;
		public State		state = State.NONE;
		public Phase		phase = Phase.BEGIN;
		public sysError		error = sysError.None;
		/// <summary>
		/// Reset to 0 by NextStateRetry.
		/// </summary>
		public float		progress = 0.0f;
		public Callback		callback = null;

		/// <summary>
		/// The state to return to on retry; it starts as NONE.
		/// </summary>
		private State		m_RetryState = State.NONE;
		private bool		m_IsCancel = false;
		private bool		m_IsRetry = false;
		private bool		m_IsUnload = false;

		public IRequestInfo()
		{
		}

		/// <summary>名前</summary>
		public abstract string name { get; set; }

		/// <summary>完了(キャンセルを含む)していない</summary>
		public bool isBusy { get { return state != State.COMPLETE && state != State.CANCEL; } }

		public bool isCancel { get { return m_IsCancel; } }
		public bool isRetry { get { return m_IsRetry; } }
		public bool isUnload { get { return m_IsUnload; } }
		/// <summary>
		/// A null error counts as no error.
		/// </summary>
		public bool isError { get { return error != null && error.isError; } }

		/// <summary>キャンセル要求</summary>
		public void Cancel()
		{
			// Only sets a flag; the state does not change here.
			m_IsCancel = true;
		}

		/// <summary>再試行要求 (エラー状態の時)</summary>
		public void Retry()
		{
			m_IsRetry = true;
		}

		/// <summary>エラー状態へ(再試行で今の状態からやり直す)</summary>
		public void NextStateError()
		{
			// Saved only when not already in ERROR. A second error keeps the first state, so LOAD,
			// then ERROR, then another error, still retries from LOAD.
			if( state != State.ERROR ) m_RetryState = state;
			state = State.ERROR;
			phase = Phase.BEGIN;
			m_IsRetry = false;
		}

		/// <summary>エラー前の状態へ戻ってやり直す</summary>
		public void NextStateRetry()
		{
			state = m_RetryState;
			phase = Phase.BEGIN;
			error = sysError.None;
			progress = 0.0f;
			m_IsRetry = false;
		}

		/// <summary>読み込んだものを解放する</summary>
		public virtual void Unload( bool unloadAllLoadedsObjects )
		{
			// The base only marks the request as unloaded; overrides do the freeing.
			m_IsUnload = true;
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 名前を付けた読込リクエストのまとめ
	/// </summary>
	public class RequestBuffer
	{
		private class Entry
		{
			public sysAssetLoader.RequestInfo	req;
			/// <summary>
			/// When false, Unload drops the entry without unloading its request.
			/// </summary>
			public bool							unload;
		}

		private Dictionary<string, Entry> m_Entries = new Dictionary<string, Entry>();

		public RequestBuffer()
		{
		}

		/// <summary>件数</summary>
		public int Count { get { return m_Entries.Count; } }

		/// <summary>追加 (同じ名前は置き換える)。Unload で解放する</summary>
		public void Add( string key, sysAssetLoader.RequestInfo req )
		{
			Add( key, req, true );
		}

		/// <summary>追加。unload が false なら Unload で解放しない</summary>
		public void Add( string key, sysAssetLoader.RequestInfo req, bool unload )
		{
			// A null key is ignored. A null request is stored and counts as neither busy nor
			// unloadable.
			if( key == null ) return;
			Entry entry = new Entry();
			entry.req = req;
			entry.unload = unload;
			// The same key replaces the earlier entry without unloading its request.
			m_Entries[key] = entry;
		}

		/// <summary>取得</summary>
		public sysAssetLoader.RequestInfo Get( string key )
		{
			Entry entry = null;
			if( key != null && m_Entries.TryGetValue( key, out entry ) ) return entry.req;
			return null;
		}

		/// <summary>読込済みの情報</summary>
		public sysAssetLoader.LoadedInfo GetLoadedInfo( string key )
		{
			sysAssetLoader.RequestInfo req = Get( key );
			return (req != null) ? req.info : null;
		}

		/// <summary>読込中のものがあるか</summary>
		public bool IsBusy()
		{
			foreach( Entry entry in m_Entries.Values )
			{
				// Requests in ERROR are still busy, so IsLoaded stays false until they are retried
				// or cancelled.
				if( entry.req != null && entry.req.isBusy ) return true;
			}
			return false;
		}

		/// <summary>すべて読み終わったか</summary>
		public bool IsLoaded()
		{
			return !IsBusy();
		}

		/// <summary>解放せずに外す</summary>
		public void Remove( string key )
		{
			if( key != null ) m_Entries.Remove( key );
		}

		/// <summary>解放せずに全て外す</summary>
		public void Clear()
		{
			m_Entries.Clear();
		}

		/// <summary>全て解放して外す</summary>
		public void Unload()
		{
			foreach( Entry entry in m_Entries.Values )
			{
				if( entry.req == null || !entry.unload ) continue;
				// A request still in progress is cancelled before being unloaded.
				if( entry.req.isBusy ) entry.req.Cancel();
				entry.req.Unload( true );
			}
			// Cleared after the loop, since the dictionary cannot change while it is being
			// enumerated.
			m_Entries.Clear();
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>ダウンロード・読込のタイムアウト(秒、進行が無い時間)</summary>
	public static float		_TIMEOUT_COUNT = 30.0f;

	/// <summary>ダウンロードキャッシュの保存キー</summary>
	public static string	_DOWNLOAD_KEY = "sys_download_cache";

	/// <summary>ダウンロードキャッシュの形式の版</summary>
	public static string	_DOWNLOAD_VER = "1";

	// 保存先のフォルダ (persistentDataPath の下)
	private const string	STORAGE_DIRECTORY = "storage";

	// システムロック
	private static bool		s_SystemLock = false;

	/// <summary>
	/// Both stay null until Setup; Setup checks only m_Loader, because both are created together.
	/// </summary>
	protected sysAssetDownloader	m_Downloader = null;
	protected sysAssetLoader		m_Loader = null;

	//============================================================================================================
	/// <summary>システムロック中(読込・ダウンロードを止めている)か</summary>
	public static bool IsSystemLock()
	{
		return s_SystemLock;
	}

	/// <summary>プラットフォーム名 (%PLATFORM% の置き換え)。prefix を前に付ける</summary>
	public static string GetPlatformString( string prefix )
	{
		// Returns the prefix plus "android", whatever the platform: "_" gives "_android".
		return prefix + "android";
	}

	/// <summary>保存先のフルパス</summary>
	public static string GetLocalStoragePath( string path )
	{
		return Path.Combine( Application.persistentDataPath, STORAGE_DIRECTORY, path );
	}

	/// <summary>StreamingAssets のフルパス</summary>
	public static string GetStreamingAssetPath( string path )
	{
		return Path.Combine( Application.streamingAssetsPath, path );
	}

	/// <summary>
	/// ファイル名を保存用のハッシュ名 "xx/xxxxxxxx..." (小文字名の MD5) にする
	/// </summary>
	public static string ConvertPathToHashPath( string path )
	{
		// Lowercased first, so names that differ only in case map to the same file.
		string name = (path != null) ? path.ToLower() : string.Empty;
		byte[] hash = MD5.HashData( Encoding.UTF8.GetBytes( name ) );
		StringBuilder sb = new StringBuilder();
		for( int i = 0; i < hash.Length; i ++ ) sb.Append( hash[i].ToString( "x2" ) );
		string hex = sb.ToString();
		// Takes the 32 hex digits of the MD5, and uses the first two as a folder: "ab12..."
		// becomes "ab/ab12...", spreading files over 256 folders.
		return hex.Substring( 0, 2 ) + "/" + hex;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>初期化: ローダーとダウンローダーを作る</summary>
	public override void Initialize()
	{
		base.Initialize();
		Setup();
	}

	// ローダーとダウンローダーの作成 (一度だけ)
	private void Setup()
	{
		// Runs once; the downloader is set up first because the loader is given it.
		if( m_Loader != null ) return;
		m_Downloader = new sysAssetDownloader();
		m_Loader = new sysAssetLoader();
		m_Downloader.Initialize( this );
		m_Loader.Initialize( this, m_Downloader );
	}

	/// <summary>ダウンローダー</summary>
	public sysAssetDownloader GetDownloader()
	{
		// The getters call Setup, so they work even before Initialize.
		Setup();
		return m_Downloader;
	}

	/// <summary>ローダー</summary>
	public sysAssetLoader GetLoader()
	{
		Setup();
		return m_Loader;
	}

	/// <summary>読込かダウンロード中か</summary>
	public bool IsBusy()
	{
		Setup();
		return m_Loader.IsBusy() || m_Downloader.IsBusy();
	}

	/// <summary>ダウンロード中か</summary>
	public bool IsDownloading()
	{
		Setup();
		return m_Downloader.IsBusy();
	}

	/// <summary>毎フレーム: ダウンロードと読込を進める</summary>
	protected override void Update()
	{
		base.Update();
		// Does nothing until Setup has run; each frame the downloader moves first, then the
		// loader.
		if( m_Loader == null ) return;
		m_Downloader.Update();
		m_Loader.Update();
	}

	//------------------------------------------------------------------------------------------------------------
	// 派生クラスで実装するフック

	/// <summary>ビルドモード</summary>
	public virtual string GetBuildMode() { return "production"; }

	/// <summary>OS別の収納ディレクトリ</summary>
	public virtual string GetPlatformDirectory( int os ) { return string.Empty; }

	/// <summary>ダウンロードキャッシュの識別(ホスト)</summary>
	public virtual string GetDownloadCacheVersion() { return string.Empty; }

	/// <summary>zipのパスワード(無ければ null)</summary>
	public virtual string GetZipPass() { return null; }

	/// <summary>保存データの暗号化キー(無ければ null)</summary>
	public virtual sysCipher.SharedKey GetSharedKey() { return null; }

	/// <summary>ダウンロードしたバイナリの置き換え。null なら置き換えない</summary>
	public virtual byte[] BinaryDecodeInterrupt( string name, byte[] byteArray ) { return null; }

	/// <summary>ダウンロードリスト処理中の表示。false なら待つ</summary>
	public virtual bool OnDownloadingList( Phase phase ) { return true; }

	/// <summary>ダウンロード処理中の表示。false なら待つ</summary>
	public virtual bool OnDownloading( Phase phase ) { return true; }

	/// <summary>読込処理中の表示。false なら待つ</summary>
	public virtual bool OnLoading( Phase phase ) { return true; }

	/// <summary>
	/// Hooks named after the Phase values; by default they do nothing.
	/// </summary>
	public virtual void OnDownloadList_Begin( IRequestInfo req ) { }
	public virtual void OnDownloadList_Main( IRequestInfo req ) { }
	public virtual void OnDownloadList_End( IRequestInfo req ) { }

	public virtual void OnDownload_Request( IRequestInfo req ) { }
	public virtual void OnDownload_Begin( IRequestInfo req ) { }
	public virtual void OnDownload_Main( IRequestInfo req ) { }
	public virtual void OnDownload_End( IRequestInfo req ) { }

	public virtual void OnLoad_Begin( IRequestInfo req ) { }
	public virtual void OnLoad_Main( IRequestInfo req ) { }
	public virtual void OnLoad_End( IRequestInfo req ) { }

	/// <summary>エラー開始 (ログを出す)</summary>
	public virtual void OnError_Begin( IRequestInfo req )
	{
		// Logs the request name and its error through appDebugMenu.
		if( req != null ) appDebugMenu.LogError( "sysAsset error > " + req.name + " " + req.error );
	}
	public virtual void OnError_Main( IRequestInfo req ) { }
	public virtual void OnError_End( IRequestInfo req ) { }
}
//============================================================================================================
//end.

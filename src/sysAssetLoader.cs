/*
 * Loads game assets from downloaded storage files, pack files, streaming assets and Resources, and
 * drives each request through a per-frame state machine: LOAD_CHECK, then LOAD, then LOADED, then
 * COMPLETE, with ERROR and CANCEL branches. Results live in reference-counted LoadedInfo records
 * keyed by file name. When a record's count reaches zero with caching on, it moves to a
 * timestamped cache, and later requests can revive it from there without reading the file again.
 * File reading and decoding run as coroutines on the owning sysAsset, and zip, gzip and binary
 * decoding go to sysThreadManager jobs when that manager exists. Initialize must run before Update
 * or any Load call, because loading uses both the asset owner and the downloader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


public class sysAssetLoader
{
	/// <summary>
	/// Chooses which coroutine UpdateLoad_Load starts for a request. STORAGE and STORAGE_PACK also
	/// need a download cache entry from the downloader before they can be read.
	/// </summary>
	public enum LoadSrc
	{
		DEBUG_FILE = 0,
		STORAGE,
		STREAMING_ASSET,
		STORAGE_PACK,
		BUILTIN,
		BUILTIN_FILE,
	}


	/// <summary>
	/// Entry in m_LoadedCache for a LoadedInfo whose reference count has dropped to zero but whose
	/// data is still held. ClearLoadedCache uses the timestamp, taken when the entry is added, to
	/// drop the oldest entries first.
	/// </summary>
	public class LoadedCache
	{
		public LoadedInfo	info;
		public long			timestamp;
	}

	/// <summary>
	/// One loaded file or pack member, shared by every request that names it. isValid is true only
	/// while refCount is positive, so the getters here and on RequestInfo return nothing once the
	/// record is removed or released.
	/// </summary>
	public class LoadedInfo
	{
		/// <summary>
		/// Records with this set are left alone by OnSceneChange, and AddLoadedCache never puts
		/// them into the loaded cache.
		/// </summary>
		public bool					dontDestroy;
		public int					refCount;
		public UnityEngine.Object	unityObject;
		public byte[]				byteArray;
		public AssetBundle			assetBundle;
		/// <summary>
		/// Set from the latest request that uses the record. In safe mode, Unload moves the record
		/// into m_LoadedCache instead of releasing it when this is true.
		/// </summary>
		public bool					cache;
		/// <summary>
		/// Comes from the download cache entry's size when the record is created, and is zero for
		/// sources without one. GetLoadedInfoSize and GetLoadedCacheSize add these values up.
		/// </summary>
		public long					size;
		public LoadSrc				loadSrc = LoadSrc.STORAGE;
		public string				path = string.Empty;
		public string				name = string.Empty;

		public bool isValid
		{
			get { return refCount > 0; }
		}

		public void RefInc()
		{
			refCount ++;
		}

		/// <summary>
		/// Returns true only on the step from 1 to 0. A decrement that goes from 0 to -1 returns
		/// false.
		/// </summary>
		public bool RefDec()
		{
			refCount --;
			return refCount == 0 ? true : false;
		}

		public void Release()
		{
			Release(true);
		}

		/// <summary>
		/// Clears the count, size and data references, then unloads the bundle. The flag is passed
		/// to AssetBundle.Unload: true also destroys objects already loaded from the bundle, and
		/// false leaves them alive.
		/// </summary>
		public void Release( bool unloadAllLoadedObjectcs )
		{
			refCount = 0;
			size = 0;
			byteArray = null;
			unityObject = null;

			if( assetBundle != null )
			{
				assetBundle.Unload(unloadAllLoadedObjectcs);
				assetBundle = null;
			}
		}
	}

	/// <summary>
	/// Handle given to callers and carried through the state machine; state, phase, callback, error
	/// and the cancel and retry flags come from the sysAsset.IRequestInfo base. For a single file,
	/// info is the shared record. For a pack, info_packs holds one record per member and info ends
	/// up pointing at the last member handled.
	/// </summary>
	public class RequestInfo : sysAsset.IRequestInfo
	{
		private sysAssetLoader m_Loader;

		public sysAssetDownloader.DownloadCache	download;
		/// <summary>
		/// reqfiles keeps the member names as requested. loadfiles is a working copy, and each name
		/// is removed from it once that member is found loaded or has been read from the pack.
		/// </summary>
		public string[]							reqfiles;
		public List<string>						loadfiles;
		public LoadedInfo						info;
		public List<LoadedInfo>					info_packs;
		public bool								cache;
		public bool								background;

		private LoadSrc m_LoadSrc = LoadSrc.STORAGE;
		private string m_Path = string.Empty;
		private string m_Name = string.Empty;

		public RequestInfo( sysAssetLoader loader )
		{
			m_Loader = loader;
		}

		public sysAssetLoader loader
		{
			get { return m_Loader; }
		}

		public LoadSrc loadSrc
		{
			get { return m_LoadSrc; }
			set { m_LoadSrc = value; }
		}

		public string path
		{
			get { return m_Path; }
			set { m_Path = value; }
		}

		public override string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public UnityEngine.Object unityObject
		{
			get { return info != null ? info.unityObject : null; }
		}

		public AssetBundle assetBundle
		{
			get { return info != null ? info.assetBundle : null; }
		}

		/// <summary>
		/// Returns the raw bytes when the record holds them, otherwise the bytes of a TextAsset.
		/// Any other object type, or no record at all, gives null.
		/// </summary>
		public byte[] byteArray
		{
			get
			{
				if( info != null )
				{
					if( info.byteArray != null ) return info.byteArray;
					if( info.unityObject != null )
					{
						TextAsset textAsset = info.unityObject as TextAsset;
						if( textAsset != null ) return textAsset.bytes;
					}
				}
				return null;
			}
		}

		public long GetFileTag()
		{
			return m_Loader.GetFileTag(info);
		}

		public string GetText()
		{
			return m_Loader.GetText(info);
		}

		public string GetPackText( string objectName )
		{
			if( info_packs != null )
			{
				string packName = name + "@" + objectName;
				for( int i = 0; i < info_packs.Count; i ++ )
				{
					if( info_packs[i].name == packName ) return m_Loader.GetText(info_packs[i]);
				}
			}
			return string.Empty;
		}

		public T GetObject<T>() where T : UnityEngine.Object
		{
			return m_Loader.GetObject<T>(info);
		}

		public T LoadObject<T>( string objectName ) where T : UnityEngine.Object
		{
			return m_Loader.LoadObject<T>(info, objectName);
		}

		public T[] LoadObjects<T>() where T : UnityEngine.Object
		{
			return m_Loader.LoadObjects<T>(info);
		}

		/// <summary>
		/// For a pack, each member record gets one non-forced Unload and info is not unloaded
		/// separately, because it points at one of those members. Clearing info afterwards stops
		/// this handle from exposing data it no longer holds a reference to.
		/// </summary>
		public override void Unload( bool unloadAllLoadedsObjects = true )
		{
			base.Unload(unloadAllLoadedsObjects);

			if( info_packs != null )
			{
				for( int i = 0; i < info_packs.Count; i ++ )
				{
					m_Loader.Unload(info_packs[i], unloadAllLoadedsObjects);
				}
				info_packs = null;
			}
			else
			if( info != null )
			{
				m_Loader.Unload(info, unloadAllLoadedsObjects);
			}
			info = null;
		}
	}

	/// <summary>
	/// Groups object loads taken from the loaded record of one RequestInfo. The caller starts them
	/// with LoadAsync or LoadAsyncAll, polls Load until it returns false, then reads the results
	/// through Get.
	/// </summary>
	public class ObjectRequestInfo
	{
		public class Value
		{
			public Type					type;
			public bool					load;
			public string				path;
			public string				name;
			public AssetBundleRequest	assetBundle;
			public ResourceRequest		resource;
			public UnityEngine.Object	result;

			/// <summary>
			/// Returns true while the value is still pending. The pending request handles are
			/// cleared only after a non-null result arrives, and that result is also stored in the
			/// loader's object cache. load becomes false once neither request handle remains.
			/// </summary>
			public bool Load( sysAssetLoader loader )
			{
				if( load )
				{
					if( assetBundle != null && assetBundle.isDone ) result = assetBundle.asset;
					if( resource != null && resource.isDone ) result = resource.asset;
					if( result != null )
					{
						assetBundle = null;
						resource = null;
						loader.AddObjectCache(path, result, type);
					}
					if( assetBundle == null && resource == null ) load = false;
				}
				return load;
			}
		}


		public RequestInfo			req;
		public List<Value>			values;

		public ObjectRequestInfo( RequestInfo _req )
		{
			req = _req;
		}

		/// <summary>
		/// Polls every value on each call, so a slow value does not stop the others from being
		/// collected. Returns true while any of them is still pending.
		/// </summary>
		public bool Load()
		{
			bool ret = false;
			if( values != null )
			{
				for( int i = 0; i < values.Count; i ++ )
				{
					Value value = values[i];
					if( value != null ) ret |= value.Load(req.loader);
				}
			}
			return ret;
		}

		public void Add( Value v )
		{
			if( values == null ) values = new List<Value>();
			values.Add(v);
		}

		/// <summary>
		/// Compares both the name as given and its lower-case form with the stored name. For
		/// example, Get("Icon.png") matches a value stored as "Icon.png" or as "icon.png".
		/// </summary>
		public UnityEngine.Object Get( string name )
		{
			if( values != null )
			{
				string loweredName = name.ToLower();
				for( int i = 0; i < values.Count; i ++ )
				{
					Value result = values[i];
					if( result != null )
					{
						if( result.name == name || result.name == loweredName )
						{
							return result.result;
						}
					}
				}
			}
			return null;
		}

		public T Get<T>( string name ) where T : UnityEngine.Object
		{
			if( string.IsNullOrEmpty(name) == false )
			{
				UnityEngine.Object obj = Get(name);
				if( obj != null ) return obj as T;
			}
			return default(T);
		}

		/// <summary>
		/// Selects values by the extension GetExtension gives for T. For an unmapped type that
		/// extension is empty, which matches only names without an extension. Entries can be null
		/// while a value is still pending or when its result is not a T.
		/// </summary>
		public T[] Get<T>() where T : UnityEngine.Object
		{
			Type type = typeof(T);
			string extension = GetExtension(type);
			List<T> results = new List<T>();
			if( values != null )
			{
				for( int i = 0; i < values.Count; i ++ )
				{
					Value result = values[i];
					if( result != null && Path.GetExtension(result.name) == extension )
					{
						results.Add(result.result as T);
					}
				}
			}
			return results.ToArray();
		}

		public void LoadAsync<T>( string objectName ) where T : UnityEngine.Object
		{
			if( req != null ) req.loader.LoadObjectAsync<T>(this, objectName);
		}
		
		public void LoadAsyncAll<T>() where T : UnityEngine.Object
		{
			if( req != null ) req.loader.LoadObjectAsync<T>(this);
		}
	}

	/// <summary>
	/// Carries the inputs and the output between a decode coroutine and its worker job. out_bytes
	/// stays null until the job writes it.
	/// </summary>
	public class ThreadObject
	{
		public string					pass;
		public sysCipher.SharedKey		security;
		public byte[]					in_bytes;
		public byte[]					out_bytes;

		public ThreadObject( string _pass, sysCipher.SharedKey _security, byte[] _src )
		{
			pass = _pass;
			security = _security;
			in_bytes = _src;
			out_bytes = null;
		}
	}



	private class _Const {

		/// <summary>
		/// 52428800 bytes is 50 × 1048576. OnSceneChange trims the loaded cache once the cached
		/// sizes add up to more than this.
		/// </summary>
		public const long LOADEDCACHE_SIZE_MAX = 52428800; // 50MB

	}


	private sysAsset			m_Asset;
	private sysAssetDownloader	m_Downloader;
	/// <summary>
	/// When true, unloaded records flagged for caching are kept in m_LoadedCache and lookups revive
	/// them. When false, caching is off and UpdateLoad_Load forces a garbage collection at the
	/// start and end of each load.
	/// </summary>
	private bool				m_SafeDisable = true;

	/// <summary>
	/// Seconds accumulated while the foreground queue has work. Zero means no loading session has
	/// started, and _UpdateLoadImpl uses this to send the BEGIN, END and EXIT hooks.
	/// </summary>
	private float				m_LoadTime;
	/// <summary>
	/// Set after loads and cache changes. The next Update samples managed memory once and then
	/// clears the flag.
	/// </summary>
	private bool				m_MemCheck;
	/// <summary>
	/// m_MemSize and m_MemSizePeek hold bytes and are reported in megabytes. m_MemSizeMax is
	/// already in megabytes.
	/// </summary>
	private int					m_MemSize;
	private int					m_MemSizePeek;
	private int					m_MemSizeMax;

	private List<RequestInfo>	m_LoadRequests = new List<RequestInfo>();
	private List<RequestInfo>	m_BgLoadRequests = new List<RequestInfo>();

	/// <summary>
	/// m_LoadedInfos is keyed by file name, or "name@member" for pack members. m_LoadedCache is
	/// keyed by the record's name. m_ObjectCache is keyed by "&lt;type&gt;-&lt;path&gt;".
	/// </summary>
	private Dictionary<string, LoadedInfo>		m_LoadedInfos = new Dictionary<string, LoadedInfo>();
	private Dictionary<string, LoadedCache>		m_LoadedCache = new Dictionary<string, LoadedCache>();
	private Dictionary<string, UnityEngine.Object>	m_ObjectCache = new Dictionary<string, UnityEngine.Object>();





	public sysAssetLoader()
	{
	}



	/// <summary>メモリチェック</summary>
	public bool memCheck
	{
		get { return m_MemCheck; }
		set { m_MemCheck = value; }
	}

	/// <summary>現在のメモリ量</summary>
	public int memSize
	{
		// Converts bytes to megabytes, truncating. For example, 157286400 / 1048576 gives 150.
		get { return (int)(m_MemSize / 1048576.0f); }
	}

	/// <summary>メモリのピーク</summary>
	public int memSizePeek
	{
		get { return (int)(m_MemSizePeek / 1048576.0f); }
	}

	/// <summary>メモリのリミット</summary>
	public int memSizeMax
	{
		get { return m_MemSizeMax; }
	}

	/// <summary>拡張子</summary>
	static readonly private Type TYPE_GAMEOBJECT = typeof(GameObject);
	static readonly private Type TYPE_TEXTURE2D = typeof(Texture2D);
	static readonly private Type TYPE_TEXTASSET = typeof(TextAsset);
	static readonly private Type TYPE_AUDIOCLIP = typeof(AudioClip);
	static readonly private Type TYPE_MATERIAL = typeof(Material);
	/// <summary>
	/// Gives the extension used to filter asset bundle names and object request values by type. Any
	/// type not listed here gives an empty string.
	/// </summary>
	public static string GetExtension( Type type )
	{
		if(			type == TYPE_GAMEOBJECT ) return ".prefab";
		else if(	type == TYPE_TEXTURE2D) return ".png";
		else if(	type == TYPE_TEXTASSET) return ".txt";
		else if(	type == TYPE_AUDIOCLIP) return ".ogg";
		else if(	type == TYPE_MATERIAL) return ".mat";
		return string.Empty;
	}

	/// <summary>シーン遷移</summary>
	public bool OnSceneChange()
	{
		// While any request is queued, this only flags them for cancellation and returns false
		// without unloading anything. The update loop then drains the queues, and a later call can
		// succeed.
		if( Cancel() == true ) return false;

		// Records are collected first because Unload removes them from m_LoadedInfos, and removing
		// entries from a dictionary during foreach would throw.
		List<LoadedInfo> unloads = new List<LoadedInfo>();
		foreach( var v in m_LoadedInfos )
		{
			LoadedInfo info = v.Value;
			if( info.dontDestroy == false )
			{ // 破棄
				unloads.Add(info);
			}
		}

		for( int i = 0; i < unloads.Count; i ++ )
		{
			LoadedInfo info = unloads[i];
			// Forced, so the record is removed whatever its reference count. Passing false keeps
			// objects already created from bundles alive across the scene change, and records
			// flagged for caching still go to the loaded cache in safe mode.
			Unload(info, false, true);
		}
		ClearObjectCache();
		// Example: if the cached records add up to 60 MB, which is over the 50 MB limit, the older
		// half of the cache is released.
		if( GetLoadedCacheSize() > _Const.LOADEDCACHE_SIZE_MAX ) ClearLoadedCache();
		return true;
	}

	/// <summary>ローダー初期化</summary>
	public void Initialize( sysAsset asset, sysAssetDownloader downloader )
	{
		m_Asset = asset;
		m_Downloader = downloader;
		// SystemInfo.systemMemorySize is in megabytes, so a device with 4096 MB gets a limit of
		// 819.
		m_MemSizeMax = SystemInfo.systemMemorySize / 5; // システムメモリの少し余裕をもたせて設定しておく
	}

	/// <summary>ローダー リセット</summary>
	public void Reset()
	{

	}

	/// <summary>ローダー リリース</summary>
	public void Release()
	{

	}


	/// <summary>アップデート</summary>
	public bool Update()
	{
		if( m_MemCheck )
		{
			m_MemCheck = false;
			// Passing false reads the current figure without forcing a collection first.
			m_MemSize = (int)System.GC.GetTotalMemory(false);
			m_MemSizePeek = m_MemSize > m_MemSizePeek ? m_MemSize : m_MemSizePeek;
		}

		if( UpdateLoad() ) return true;
		return false;
	}

	private bool UpdateLoad()
	{
		// The foreground queue runs only when the background queue is empty or its head has not
		// left LOAD_CHECK. Once a background load is past its check, it runs alone until it
		// finishes, and foreground requests wait.
		bool busybg = true;
		if( m_BgLoadRequests.Count > 0 && m_BgLoadRequests[0].state != sysAsset.State.LOAD_CHECK ) busybg = false;

		if( busybg && _UpdateLoadImpl(m_LoadRequests) ) return true;
		// The background queue advances only when the foreground step returned false, that is,
		// when it was skipped or had no work. So at most one of the two queues advances in a
		// frame.
		if( _UpdateBgLoadImpl(m_BgLoadRequests) ) return true;
		return false;
	}

	/// <summary>
	/// Returns true when the request can complete without reading anything, or when req is null. It
	/// returns false while the downloader still reports a download for this name. For a pack, each
	/// member already present gets a reference, is added to info_packs and is removed from
	/// loadfiles; the result is true only once loadfiles is empty.
	/// </summary>
	private bool _FileCheck( RequestInfo req )
	{
		if( req == null ) return true;

		if( req.loadSrc == LoadSrc.STORAGE || req.loadSrc == LoadSrc.STORAGE_PACK )
		{
			if( m_Downloader.DownloadNessesary(req.name, null) != null ) return false;
		}

		if( req.loadSrc == LoadSrc.STORAGE_PACK )
		{
			for( int i = 0; i < req.loadfiles.Count; i ++ )
			{
				req.info = GetLoadedInfo(req.name + "@" + req.loadfiles[i]);
				if( m_SafeDisable && req.info != null )
				{ // キャッシュ回収
					LoadedCache cache = GetLoadedCache(req.path + "@" + req.loadfiles[i]);
					if( cache != null )
					{
						sysDebugMenu.Log("Find Cache > " + cache.info.name);
						req.info = cache.info;
						AddLoadedInfo(cache.info);
						RemoveLoadedCache(cache);
					}
				}

				if( req.info != null )
				{
					sysDebugMenu.Log("Loaded > " + req.info.name);
					req.info.cache = req.cache;
					req.info.RefInc();
					// Stepping i back after RemoveAt keeps the index on the name that moved into
					// the removed slot.
					req.loadfiles.RemoveAt(i);
					i --;

					if( req.info_packs == null ) req.info_packs = new List<LoadedInfo>();
					req.info_packs.Add(req.info);
				}

				if( req.loadfiles.Count == 0 ) return true; // すべて読込済み
			}
		}
		else
		{
			// A record is found here by file name. Otherwise, in safe mode, a cached record is
			// moved back into m_LoadedInfos with its count at zero, and RefInc then makes the
			// count 1 for this request.
			req.info = GetLoadedInfo(req.name);
			if( m_SafeDisable && req.info == null )
			{ // キャッシュ回収
				LoadedCache cache = GetLoadedCache(req.name);
				if( cache != null )
				{
					sysDebugMenu.Log("Find Cache > " + cache.info.name);
					req.info = cache.info;
					AddLoadedInfo(cache.info);
					RemoveLoadedCache(cache);
				}
			}

			if( req.info != null )
			{ // 読込済み
				sysDebugMenu.Log("Loaded > " + req.info.name);
				req.info.cache = req.cache;
				req.info.RefInc();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs after a foreground load completes. Other queued requests still in LOAD_CHECK whose data
	/// is now present are completed in the same frame, so a second request for the same file never
	/// reads it again. Null entries are dropped.
	/// </summary>
	private void _FileCheckAll( List<RequestInfo> list )
	{
		for( int i = 0; i < list.Count; i ++ )
		{
			RequestInfo req = list[i];
			if( req == null )
			{
				list.RemoveAt(i);
				i --;
				continue;
			}

			if( req.state == sysAsset.State.LOAD_CHECK && _FileCheck(req) == true  )
			{ // 読込済み
				req.state = sysAsset.State.COMPLETE;
				if( req.callback != null ) req.callback(req, sysError.None);
				m_MemCheck = true;
				list.RemoveAt(i);
				i --;
			}
		}
	}

	/// <summary>
	/// Advances only the head of the list on each call. The do-loop repeats within the call while a
	/// handler asks for a retry, so a request whose END phase returns true is handled as LOADED in
	/// the same frame. Returns false only when the list is empty, which lets the background queue
	/// run.
	/// </summary>
	private bool _UpdateLoadImpl( List<RequestInfo> list )
	{
		if( list.Count == 0 )
		{
			// EXIT is sent once after a session, when the list is found empty with time still
			// counted. Resetting the time then marks the next request as starting a new session.
			if( m_LoadTime > 0.0f )
			{
				OnLoading(sysAsset.Phase.EXIT);
				m_LoadTime = 0.0f;

			}
			return false;
		}

		if( m_LoadTime == 0.0f )
		{
			// If the BEGIN hook refuses, m_LoadTime stays zero, so BEGIN is asked again next frame
			// and no request advances meanwhile.
			if( OnLoading(sysAsset.Phase.BEGIN) == false ) return true;
		}
		m_LoadTime += Time.deltaTime;

		// 先頭データを見て処理する
		RequestInfo req = list[0];
		if( req == null )
		{
			list.RemoveAt(0);
			return true;
		}

		bool isnext = false;
		bool retry = false;
		do {
			retry = false;
			switch( req.state )
			{
			case sysAsset.State.CANCEL: // キャンセル処理
				// A cancelled request that holds a reference gives it back before it leaves the
				// queue, if its isUnload flag is set.
				if( req.isUnload ) Unload(req.info, true);
				list.Remove(req);
				break;

			case sysAsset.State.LOAD_CHECK: // データ読み込みするかチェックする
				// A request cancelled before its check is only switched to CANCEL here. The CANCEL
				// branch removes it on the next frame.
				if( req.isCancel )
				{ // キャンセルされた
					retry = true;
					req.state = sysAsset.State.CANCEL;
					return true;
				}

				if( req.loadSrc == LoadSrc.STORAGE || req.loadSrc == LoadSrc.STORAGE_PACK )
				{
					// While the file is still being downloaded, the request stays in LOAD_CHECK
					// and is checked again next frame.
					if( m_Downloader.DownloadNessesary(req.name, null) != null ) break;

					req.download = m_Downloader.GetDownloadCache(req.name);
					// No download cache entry means the file cannot be read. The request goes to
					// error handling through NextStateError, with code FILENOTFOUND and the name
					// as the detail text.
					if( req.download == null ) { req.NextStateError(); req.error = sysError.Code.RESOURCES_FILENOTFOUND; req.error.subText = req.name; break; }
				}

				// For a pack, only the members not already present are left to read. Example: if 2
				// of 3 members are loaded or revived from the cache, loadfiles keeps 1 name and
				// the state becomes LOAD; if all 3 are present, the state becomes LOADED.
				sysAsset.State nextState = sysAsset.State.LOAD;
				if( req.loadSrc == LoadSrc.STORAGE_PACK )
				{
					for( int i = 0; i < req.loadfiles.Count; i ++ )
					{
						req.info = GetLoadedInfo(req.name + "@" + req.loadfiles[i]);
						if( req.info != null )
						{
							sysDebugMenu.Log("Loaded > " + req.info.name);
						}
						else
						if( m_SafeDisable )
						{ // キャッシュ回収
							LoadedCache cache = GetLoadedCache(req.path + "@" + req.loadfiles[i]);
							if( cache != null )
							{
								sysDebugMenu.Log("Find Cache > " + cache.info.name);
								req.info = cache.info;
								AddLoadedInfo(cache.info);
								RemoveLoadedCache(cache);
							}
						}

						if( req.info != null )
						{
							req.info.cache = req.cache;
							req.info.RefInc();
							req.loadfiles.RemoveAt(i);
							i --;

							if( req.info_packs == null ) req.info_packs = new List<LoadedInfo>();
							req.info_packs.Add(req.info);
						}

						if( req.loadfiles.Count == 0 ) nextState = sysAsset.State.LOADED;
					}
				}
				else
				{
					req.info = GetLoadedInfo(req.name);
					if( req.info != null )
					{ // 読込済み
						sysDebugMenu.Log("Loaded > " + req.info.name);
					}
					else
					if( m_SafeDisable )
					{ // キャッシュ回収
						LoadedCache cache = GetLoadedCache(req.name);
						if( cache != null )
						{
							sysDebugMenu.Log("Find Cache > " + cache.info.name);
							req.info = cache.info;
							AddLoadedInfo(cache.info);
							RemoveLoadedCache(cache);
						}
					}

					// A record already present gets a reference for this request and skips
					// reading, going straight to LOADED.
					if( req.info != null )
					{ // 読込済み
						req.info.cache = req.cache;
						req.info.RefInc();
						nextState = sysAsset.State.LOADED;
					}
				}
				req.state = nextState;
				break;

			case sysAsset.State.LOAD: // 読み込み中
				retry = UpdateLoad_Load(req);
				break;

			// COMPLETE is set before the callback runs, so the callback sees a finished request.
			// isnext then makes the other queued requests recheck whether their data is now
			// present.
			case sysAsset.State.LOADED: // 読み込み完了
				req.state = sysAsset.State.COMPLETE;
				if( req.callback != null ) req.callback(req, sysError.None);
				list.Remove(req);
				m_MemCheck = true;
				isnext = true;
				break;

			case sysAsset.State.ERROR: // エラー処理
				retry = Update_Error(req);
				break;
			}
		} while( retry == true );

		// If the MAIN hook refuses, the cache recheck and the END hook are skipped this frame. The
		// head request has already been processed.
		if( OnLoading(sysAsset.Phase.MAIN) == false ) return true;

		if( isnext )
		{ // キャッシュファイルチェック
			_FileCheckAll(list);
		}

		// END is sent in the frame the queue empties. EXIT follows on the next call, through the
		// empty-list branch at the top.
		if( list.Count == 0 && m_LoadTime > 0.0f )
		{
			OnLoading(sysAsset.Phase.END);
		}
		return true;
	}

	/// <summary>
	/// Background requests call no load hooks and fire their callback only on completion. An error
	/// just drops them, and data that is already present cancels them instead of adding a
	/// reference. A missing download entry also cancels them.
	/// </summary>
	private bool _UpdateBgLoadImpl( List<RequestInfo> list )
	{
		if( list.Count == 0 ) return false;

		// 先頭データを見て処理する
		RequestInfo req = list[0];
		if( req == null )
		{
			list.RemoveAt(0);
			return true;
		}

		bool retry = false;
		do {
			retry = false;
			switch( req.state )
			{
			case sysAsset.State.CANCEL: // キャンセル処理
				list.Remove(req);
				break;

			case sysAsset.State.LOAD_CHECK: // データ読み込みするかチェックする

				if( req.loadSrc == LoadSrc.STORAGE || req.loadSrc == LoadSrc.STORAGE_PACK )
				{
					req.download = m_Downloader.GetDownloadCache(req.name);
					if( req.download == null ) { req.Cancel(); req.state = sysAsset.State.CANCEL; break; }
				}

				sysAsset.State nextState = sysAsset.State.LOAD;
				if( req.loadSrc == LoadSrc.STORAGE_PACK )
				{
					for( int i = 0; i < req.loadfiles.Count; i ++ )
					{
						req.info = GetLoadedInfo(req.name + "@" + req.loadfiles[i]);
						if( req.info == null )
						{ // キャッシュ回収
							LoadedCache cache = GetLoadedCache(req.path + "@" + req.loadfiles[i]);
							if( cache != null )
							{
								req.info = cache.info;
							}
						}

						if( req.info != null )
						{
							req.loadfiles.RemoveAt(i);
							i --;
						}

						// Once every pack member is present, the request is flagged as cancelled.
						// It still moves to LOAD, where the BEGIN phase turns a cancelled request
						// into CANCEL.
						if( req.loadfiles.Count == 0 ) req.Cancel();
					}
				}
				else
				{
					req.info = GetLoadedInfo(req.name);
					// A record present in either the loaded set or the loaded cache makes a
					// background load pointless, so the request is only flagged as cancelled.
					if( req.info != null || GetLoadedCache(req.name) != null )
					{ // 読込済み
						req.Cancel();
					}
				}
				req.state = nextState;
				break;

			case sysAsset.State.LOAD: // 読み込み中
				retry = UpdateLoad_Load(req);
				break;

			case sysAsset.State.LOADED: // 読み込み完了
				req.state = sysAsset.State.COMPLETE;
				if( req.callback != null ) req.callback(req, sysError.None);
				list.Remove(req);

				// AddLoadedInfo created the record with a count of 1 for this request, and this
				// non-forced unload takes it back to 0. Background loads pass cache true, so in
				// safe mode the record moves into the loaded cache for a later request to revive;
				// otherwise it is released.
				req.Unload(true);
				break;

			case sysAsset.State.ERROR: // エラー処理
				list.Remove(req);
				break;
			}
		} while( retry == true );
		return true;
	}


	/// <summary>アップデート during LOAD</summary>
	protected virtual bool UpdateLoad_Load( RequestInfo req )
	{
		switch( req.phase )
		{
		case sysAsset.Phase.BEGIN:
			if( m_SafeDisable == false ) System.GC.Collect();
			if( req.isCancel )
			{ // キャンセルされた
				req.state = sysAsset.State.CANCEL;
			}
			else
			{
				if( req.background == false ) OnLoad_Begin(req);
				req.phase = sysAsset.Phase.MAIN;

				switch( req.loadSrc )
				{
				case LoadSrc.STREAMING_ASSET: m_Asset.StartCoroutine(LoadStreamAsset_Task(req)); break;
				case LoadSrc.STORAGE:
					// A download entry with format 1 is read as a bundle through the WWW cache.
					// Any other format is read as raw bytes and decoded by extension.
					if( req.download.format == 1 ) m_Asset.StartCoroutine(LoadWWW_Task(req));
					else m_Asset.StartCoroutine(Load_Task(req));
					break;
				case LoadSrc.STORAGE_PACK:m_Asset.StartCoroutine(LoadPack_Task(req)); break;
				case LoadSrc.BUILTIN: m_Asset.StartCoroutine(LoadBuiltin_Task(req)); break;
				case LoadSrc.BUILTIN_FILE: m_Asset.StartCoroutine(LoadBuiltin_Task(req)); break;
				case LoadSrc.DEBUG_FILE: m_Asset.StartCoroutine(LoadFile_Task(req)); break;
				}
			}
			break;

		case sysAsset.Phase.MAIN:
			// Background errors cancel the request without any hooks. Foreground errors move it to
			// the ERROR state and call the end-of-load hook.
			if( req.background )
			{
				if( req.error.isError )
				{ // エラー発生
					req.Cancel();
					req.state = sysAsset.State.CANCEL;
				}
			}
			else
			{
				if( req.error.isError )
				{ // エラー発生
					req.NextStateError();
					OnLoad_End(req);
				}
				else
				{
					OnLoad_Main(req);
				}
			}
			break;

		case sysAsset.Phase.END:
			req.state = sysAsset.State.LOADED;
			if( req.background == false ) OnLoad_End(req);

			// A request cancelled while it was loading still ends as CANCEL after the END hook.
			// Its record is then given back in the CANCEL branch only if isUnload is set.
			if( req.isCancel ) req.state = sysAsset.State.CANCEL;
			if( m_SafeDisable == false ) System.GC.Collect();
			return true;
		}

		return false;
	}



	/// <summary>読み込み:StorageTask：WWW</summary>
	private IEnumerator LoadWWW_Task( RequestInfo req )
	{
		string path = sysAsset.GetLocalStoragePath(req.download.path);
		long version = (req.download != null) ? req.download.version : 0;
		if( File.Exists(path) == false ) { req.error = sysError.Code.RESOURCES_FILENOTFOUND; req.error.subText = "read error \n " + path; yield break; }

		sysDebugMenu.Log("www load > name=" + req.name + ", path=" + path + ", version=" + version);

		float time = 0.0f;

		// The file URL prefix makes WWW read the local file.
		path = "file:///" + path;

		using( WWW www = WWW.LoadFromCacheOrDownload(path, (int)version) )
		{
			while( www.error == null && www.isDone == false )
			{
				time += Time.deltaTime;
				if( time >= sysAsset._TIMEOUT_COUNT ) { req.error = sysError.Code.RESOURCES_TIMEOUT; req.error.subText = "www load timeout \n " + path; yield break; } // タイムアウト
				yield return null;
			}
			if( www.error != null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD; req.error.subText = "www load error \n " + path + "\n" + www.error; yield break; }
			if( www.isDone )
			{
				AssetBundle assetBundle = www.assetBundle;
				if( assetBundle == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD; req.error.subText = "www not assetbundle error \n " + path; yield break; }

				req.info = AddLoadedInfo(req, path, assetBundle);
				req.phase = sysAsset.Phase.END;
			}
		}
	}

	/// <summary>読み込み:StorageTask</summary>
	private IEnumerator Load_Task( RequestInfo req )
	{
		string path = sysAsset.GetLocalStoragePath(req.download.path);
		long version = (req.download != null) ? req.download.version : 0;
		if( File.Exists(path) == false ) { req.error = sysError.Code.RESOURCES_FILENOTFOUND; req.error.subText = "read error \n " + path; yield break; }

		string ext = Path.GetExtension(req.path);
		byte[] byteArray = null;

		sysDebugMenu.Log("storage load > name=" + req.name + ", path=" + path + ", version=" + version);

		// Reads 512 × 1024 = 524288 bytes per frame, so a 2097152-byte file takes 4 frames.
		yield return m_Asset.StartCoroutine(ReadAsync(path, 512*1024, (data) => { byteArray = data; }));
		if( byteArray == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD; req.error.subText = "read async error \n " + path; byteArray = null; yield break; }
		if( byteArray == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD_BYTENULL; req.error.subText = "null byte error \n " + path; yield break; }

		if( ext == ".txt" )
		{ // テキストファイル
			int tag = sysFileUtil.GetFileTag(byteArray);
			if( tag == sysFileUtil.ZIP_TAG )
			{
				yield return m_Asset.StartCoroutine(DecodeZip(req.name, byteArray, (data) => { byteArray = data; }));
				if( byteArray == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD_ZIPDECODE; req.error.subText = "null data error \n " + path; yield break; }
			}
			else
			if( (tag & 0xffff0000) == sysFileUtil.GZIP_TAG )
			{
				yield return m_Asset.StartCoroutine(DecodeGZip(req.name, byteArray, (data) => { byteArray = data; }));
				if( byteArray == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD_ZIPDECODE; req.error.subText = "null data error \n " + path; yield break; }
			}

			req.info = AddLoadedInfo(req, path, byteArray);
			req.phase = sysAsset.Phase.END;
		}
		else
		if( ext == ".png" )
		{ // テクスチャ
			// The 1×1 size is only a starting size; LoadImage resizes the texture to the decoded
			// image.
			Texture2D texture = new Texture2D(1,1);
			texture.LoadImage(byteArray);

			req.info = AddLoadedInfo(req, path, texture);
			req.phase = sysAsset.Phase.END;
		}
		else
		if( string.IsNullOrEmpty(ext) == true )
		{ // バイナリ
			int tag = sysFileUtil.GetFileTag(byteArray);
			if( tag == sysFileUtil.UBIN_TAG )
			{
				Type result_type = null;
				object result = null;
				yield return m_Asset.StartCoroutine(DecodeBinary(req.name, byteArray, (t, v) => { result_type = t; result = v; }));
				if( result == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD_BYNARYDECODE; req.error.subText = "null data error \n " + path; byteArray = null; yield break; }

				// DecodeBinary reports the type of its result, and only a bundle, a byte array or
				// a texture is stored. Any other type fails the request.
				if( result_type == typeof(AssetBundle) ) req.info = AddLoadedInfo(req, path, result as AssetBundle);
				else if( result_type == typeof(byte[]) ) req.info = AddLoadedInfo(req, path, result as byte[]);
				else if( result_type == typeof(Texture2D) ) req.info = AddLoadedInfo(req, path, result as Texture2D);
				else { req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNNKOWNTYPE; req.error.subText = "unnkown data error \n " + path; byteArray = null; yield break; }
			}
			else
			{ // その他
				req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNNKOWNTAG; req.error.subText = "not binary error \n " + path; byteArray = null; yield break;
			}
			req.phase = sysAsset.Phase.END;
		}
		else
		{ // 解凍できない拡張子
			req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNSUPORTEXT; req.error.subText = "unknown extension decode\n " + path;
		}
	}


	/// <summary>読み込み:PackLoad</summary>
	private IEnumerator LoadPack_Task( RequestInfo req )
	{
		string path = sysAsset.GetLocalStoragePath(req.download.path);
		long version = (req.download != null) ? req.download.version : 0;
		if( File.Exists(path) == false ) { req.error = sysError.Code.RESOURCES_FILENOTFOUND; req.error.subText = "read error \n " + path; yield break; }

		byte[] byteArray = null;

		sysDebugMenu.Log("pack load > name=" + req.name + ", path=" + path + ", version=" + version);

		// pack解析
		FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
		yield return m_Asset.StartCoroutine(ReadAsync(fs, 0, 512*1024, sysFileUtil.PACKING_HEADERSIZE, (data) => { byteArray = data; }));
		if( byteArray == null ) { fs.Close(); req.error = sysError.Code.RESOURCES_INVALIDLOAD_PACKHEADER; req.error.subText = "read async error \n " + path; yield break; }

		int tag = sysFileUtil.GetFileTag(byteArray);
		if( tag == sysFileUtil.PACKING_TAG )
		{
			// pack header
			sysFileUtil.PackHeader header = sysFileUtil.GetPackHeader(byteArray, true);
			byteArray = null;

			// pack info
			yield return m_Asset.StartCoroutine(ReadAsync(fs, sysFileUtil.PACKING_HEADERSIZE, 512*1024, sysFileUtil.PACKING_INFOSIZE*header.num, (data) => { byteArray = data; }));
			if( byteArray == null ) { fs.Close(); req.error = sysError.Code.RESOURCES_INVALIDLOAD; req.error.subText = "read async error \n " + path; yield break; }

			header.list = sysFileUtil.GetPackInfoHeader(header, byteArray);

			// 要求ファイル読込
			while( req.loadfiles.Count > 0 )
			{
				string packName = req.loadfiles[0];

				sysDebugMenu.Log("pack load object > " + packName);

				// A member that became loaded in the meantime, for example through another
				// request, gets a reference instead of being read again.
				LoadedInfo info = GetLoadedInfo(req.name + "@" + packName);
				if( info != null )
				{ // 読込済み
					req.info = info;
					req.info.RefInc();
					req.loadfiles.RemoveAt(0);

					if( req.info_packs == null ) req.info_packs = new List<LoadedInfo>();
					req.info_packs.Add(req.info);
				}
				else
				{ // 読込

					sysFileUtil.PackInfo pack = header.GetInfo(packName);
					// A requested member missing from the pack index fails the whole request, and
					// members already read stay recorded.
					if( pack == null ) { fs.Close(); req.error = sysError.Code.RESOURCES_INVALIDLOAD_PACKINFO; req.error.subText = "pack info not found error \n " + path + " > " + packName; yield break; }

					yield return m_Asset.StartCoroutine(ReadAsync(fs, pack.offset, 512*1024, pack.length, (data) => { byteArray = data; }));
					if( byteArray == null ) { fs.Close(); req.error = sysError.Code.RESOURCES_INVALIDLOAD_PACKBODY; req.error.subText = "pack read async error \n " + path + " > " + packName; yield break; }

					tag = sysFileUtil.GetFileTag(byteArray);

					if( tag == sysFileUtil.UBIN_TAG )
					{ // uulバイナリデータ
						Type result_type = null;
						object result = null;
						yield return m_Asset.StartCoroutine(DecodeBinary(req.name, byteArray, (t, v) => { result_type = t; result = v; }));
						if( result == null ) { fs.Close(); req.error = sysError.Code.RESOURCES_INVALIDLOAD_BYNARYDECODE; req.error.subText = "null data error \n " + path; byteArray = null; yield break; }

						if( result_type == typeof(AssetBundle) ) req.info = AddLoadedInfo(req, path, req.name + "@" + packName, result as AssetBundle);
						else if( result_type == typeof(byte[]) ) req.info = AddLoadedInfo(req, path, req.name + "@" + packName, result as byte[]);
						else if( result_type == typeof(Texture2D) ) req.info = AddLoadedInfo(req, path, req.name + "@" + packName, result as Texture2D);
						else { fs.Close(); req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNNKOWNTYPE; req.error.subText = "unnkown data error \n " + path; byteArray = null; yield break; }

						if( req.info_packs == null ) req.info_packs = new List<LoadedInfo>();
						req.info_packs.Add(req.info);
					}
					else
					{ // その他
						fs.Close(); req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNNKOWNTAG; req.error.subText = "not binary error \n " + path; byteArray = null; yield break;
					}

					req.loadfiles.RemoveAt(0);
				}
			}
		}
		else
		{ // 独自形式以外は未対応
			fs.Close(); req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNSUPORTEXT; req.error.subText = "not pack error \n " + path; byteArray = null; yield break;
		}
		fs.Close();
		req.phase = sysAsset.Phase.END;
	}

	/// <summary>読み込み:StreamingAssetTask</summary>
	private IEnumerator LoadStreamAsset_Task( RequestInfo req )
	{
		float time = 0.0f;

		string path = sysAsset.GetStreamingAssetPath(req.path);
		long version = (req.download != null) ? req.download.version : 0;
		if( File.Exists(path) == false ) { req.error = sysError.Code.RESOURCES_FILENOTFOUND; req.error.subText = "read error \n " + path; yield break; }

		string ext = Path.GetExtension(req.path);
		byte[] byteArray = null;

		sysDebugMenu.Log("streaming load > name=" + req.name + ", path=" + path + ", version=" + version);

		// wwwからロード
		WWW www = new WWW(path);
		while( www.error == null && www.isDone == false )
		{
			time += Time.deltaTime;
			if( time >= sysAsset._TIMEOUT_COUNT ) { req.error = sysError.Code.RESOURCES_TIMEOUT; req.error.subText = path; www.Dispose(); yield break; } // タイムアウト
			req.progress = www.progress;
			yield return null;
		}

		if( www.error != null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD; req.error.subText = "read www error \n " + path + "\n" + www.error; www.Dispose(); yield break; }
		if( www.isDone )
		{
			byteArray = www.bytes;
		}
		www.Dispose();
		if( byteArray == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD_BYTENULL; req.error.subText = "null byte error \n " + path; yield break; }

		if( ext == ".txt" )
		{ // テキストファイル
			req.info = AddLoadedInfo(req, path, byteArray);
			req.phase = sysAsset.Phase.END;
		}
		else
		if( ext == ".png" )
		{ // テクスチャ
			Texture2D texture = new Texture2D(1,1);
			texture.LoadImage(byteArray);

			req.info = AddLoadedInfo(req, path, texture);
			req.phase = sysAsset.Phase.END;
		}
		else
		if( string.IsNullOrEmpty(ext) == true )
		{ // バイナリ
			int tag = sysFileUtil.GetFileTag(byteArray);
			if( tag == sysFileUtil.UBIN_TAG )
			{
				Type result_type = null;
				object result = null;
				yield return m_Asset.StartCoroutine(DecodeBinary(req.name, byteArray, (t, v) => { result_type = t; result = v; }));
				if( result == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD_BYNARYDECODE; req.error.subText = "null data error \n " + path; byteArray = null; yield break; }

				if( result_type == typeof(AssetBundle) ) req.info = AddLoadedInfo(req, path, result as AssetBundle);
				else if( result_type == typeof(byte[]) ) req.info = AddLoadedInfo(req, path, result as byte[]);
				else if( result_type == typeof(Texture2D) ) req.info = AddLoadedInfo(req, path, result as Texture2D);
				else { req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNNKOWNTYPE; req.error.subText = "unnkown data error \n " + path; byteArray = null; yield break; }
			}
			else
			{ // その他
				req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNNKOWNTAG; req.error.subText = "not binary error \n " + path; byteArray = null; yield break;
			}
			req.phase = sysAsset.Phase.END;
		}
		else
		{ // 解凍できない拡張子
			req.error = sysError.Code.RESOURCES_INVALIDLOAD_UNSUPORTEXT; req.error.subText = "unknown extension decode\n " + path;
		}
	}

	/// <summary>読み込み:BuiltinTask</summary>
	private IEnumerator LoadBuiltin_Task( RequestInfo req )
	{
		float time = 0.0f;

		string path = (req.loadSrc == LoadSrc.BUILTIN_FILE) ? "Files/" + req.path : "FilesBuiltin/" + req.path;

		string ext = Path.GetExtension(req.path);
		string resPath = string.IsNullOrEmpty(ext) ? path : path.Replace(ext, string.Empty);

		Type loadType;
		if(			ext == ".txt" ) loadType = typeof(TextAsset);
		else if(	ext == ".png" ) loadType = typeof(Texture2D);
		else if(	ext == ".mat" ) loadType = typeof(Material);
		else if(	ext == ".ogg" || ext == ".mp3" ) loadType = typeof(AudioClip);
		else if(	ext == ".prefab" ) loadType = typeof(GameObject);
		else
		{ // 解凍できない拡張子
			req.info = AddLoadedInfo(req, path);
			req.phase = sysAsset.Phase.END;
			yield break;
		}

		UnityEngine.Object unityObject = null;

		sysDebugMenu.Log("builtin load txt > name=" + req.name + ", path=" + path);

		// The timeout adds up frame time against _TIMEOUT_COUNT while the Resources request is
		// still running.
		ResourceRequest res = Resources.LoadAsync(resPath, loadType);
		while( res.isDone == false )
		{
			time += Time.deltaTime;
			if( time >= sysAsset._TIMEOUT_COUNT ) { req.error = sysError.Code.RESOURCES_TIMEOUT; req.error.subText = path; res = null; yield break; } // タイムアウト
			req.progress = res.progress;
			yield return null;
		}
		if( res.asset == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD; req.error.subText = "resouces load error \n" + path; res = null; yield break; }
		unityObject = res.asset;
		if( unityObject == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD_BYTENULL; req.error.subText = "null byte error \n " + path; yield break; }

		req.info = AddLoadedInfo(req, path, unityObject);
		req.phase = sysAsset.Phase.END;
	}

	/// <summary>読み込み:BuiltinTask</summary>
	private bool LoadBuiltin_Block( RequestInfo req )
	{
		string path = (req.loadSrc == LoadSrc.BUILTIN_FILE) ? "Files/" + req.path : "FilesBuiltin/" + req.path;

		string ext = Path.GetExtension(req.path);
		string resPath = string.IsNullOrEmpty(ext) ? path : path.Replace(ext, string.Empty);

		Type loadType;
		if(			ext == ".txt" ) loadType = typeof(TextAsset);
		else if(	ext == ".png" ) loadType = typeof(Texture2D);
		else if(	ext == ".mat" ) loadType = typeof(Material);
		else if(	ext == ".ogg" || ext == ".mp3" ) loadType = typeof(AudioClip);
		else if(	ext == ".prefab" ) loadType = typeof(GameObject);
		else
		{ // 解凍できない拡張子
			req.info = AddLoadedInfo(req, path);
			req.phase = sysAsset.Phase.END;
			return true;
		}

		UnityEngine.Object unityObject = null;

		sysDebugMenu.Log("builtin block load txt > name=" + req.name + ", path=" + path);

		unityObject = Resources.Load(resPath, loadType);
		if( unityObject == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD; req.error.subText = "resouces load error \n" + path; return false; }
		if( unityObject == null ) { req.error = sysError.Code.RESOURCES_INVALIDLOAD_BYTENULL; req.error.subText = "null byte error \n " + path; return false; }

		req.info = AddLoadedInfo(req, path, unityObject);
		req.phase = sysAsset.Phase.END;
		return true;
	}

	/// <summary>読み込み:DebugBuiltinTask</summary>
	private IEnumerator LoadFile_Task( RequestInfo req )
	{
		// DEBUG_FILE sources always fail here, with an INVALIDLOAD error that names the path.
		req.error = sysError.Code.RESOURCES_INVALIDLOAD; req.error.subText = "editor only error \n " + req.path; yield break;
	}



	/// <summary>読込開始</summary>
	public RequestInfo Load( bool background, bool cache, LoadSrc src, string name, sysAsset.Callback callback )
	{
		RequestInfo req = new RequestInfo(this);

		name = name.Replace("%PLATFORM%", sysAsset.GetPlatformString(string.Empty));

		req.loadSrc = src;
		req.type = sysAsset.Type.LOAD;
		req.state = sysAsset.State.LOAD_CHECK;
		req.path = name;
		req.name = Path.GetFileName(name);
		req.callback += callback;
		req.cache = cache;
		req.background = background;

		if( background == false )
		{
			if( _FileCheck(req) == true  )
			{ // 読込済み
				req.state = sysAsset.State.COMPLETE;
				if( req.callback != null ) req.callback(req, sysError.None);
				m_MemCheck = true;
			}
			else
			{ // メイン読み込み
				m_LoadRequests.Add (req);
			}
		}
		else
		{
			if( req.loadSrc != LoadSrc.STORAGE_PACK )
			{
				req.info = GetLoadedInfo(req.name);
				// A non-pack background request whose record is loaded or cached is not queued at
				// all.
				if( req.info != null || GetLoadedCache(req.name) != null ) return null;
			}
			m_BgLoadRequests.Add(req);
			return null;
		}
		return req;
	}

	/// <summary>読込開始</summary>
	public RequestInfo Load( bool cache, string name, sysAsset.Callback callback = null )
	{
		// Lower-cases the name for storage loads. LoadAssetBundle passes the name unchanged.
		return Load(false, cache, LoadSrc.STORAGE, name.ToLower(), callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo Load( string name, sysAsset.Callback callback = null )
	{
		return Load(false, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadAssetBundle( bool cache, string name, sysAsset.Callback callback = null )
	{
		return Load(false, cache, LoadSrc.STORAGE, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadAssetBundle( string name, sysAsset.Callback callback = null )
	{
		return LoadAssetBundle(false, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadStreamingAsset( bool cache, string name, sysAsset.Callback callback = null )
	{
		return Load(false, cache, LoadSrc.STREAMING_ASSET, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadStreamingAsset( string name, sysAsset.Callback callback = null )
	{
		return LoadStreamingAsset(false, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadBuiltin( bool cache, string name, sysAsset.Callback callback = null )
	{
		return Load(false, cache, LoadSrc.BUILTIN, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadBuiltin( string name, sysAsset.Callback callback = null )
	{
		return LoadBuiltin(false, name, callback);
	}

	/// <summary>読込開始:読込リクエスト</summary>
	public RequestInfo BlockLoadBuiltin( bool cache, string name, sysAsset.Callback callback = null )
	{
		RequestInfo req = new RequestInfo(this);

		name = name.Replace("%PLATFORM%", sysAsset.GetPlatformString(string.Empty));

		req.loadSrc = LoadSrc.BUILTIN;
		req.type = sysAsset.Type.LOAD;
		req.state = sysAsset.State.LOAD_CHECK;
		req.path = name;
		req.name = Path.GetFileName(name);
		req.callback += callback;
		req.cache = cache;
		req.background = false;

		if( _FileCheck(req) == false )
		{ // メイン読み込み
			if( LoadBuiltin_Block(req) == false ) sysDebugMenu.LogError("BlockLoadBuiltin > load error " + req.name );
		}

		if( req.info != null )
		{ // 読込済み
			req.state = sysAsset.State.COMPLETE;
			if( req.callback != null ) req.callback(req, sysError.None);
			m_MemCheck = true;
		}

		return req;
	}

	/// <summary>読込開始</summary>
	public RequestInfo BlockLoadBuiltin( string name, sysAsset.Callback callback = null )
	{
		return BlockLoadBuiltin(false, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadBuiltinFile( bool cache, string name, sysAsset.Callback callback = null )
	{
		return Load(false, cache, LoadSrc.BUILTIN_FILE, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadBuiltinFile( string name, sysAsset.Callback callback = null )
	{
		return LoadBuiltinFile(false, name, callback);
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadPack( bool background, bool cache, string name, string[] packNames, sysAsset.Callback callback )
	{
		RequestInfo req = new RequestInfo(this);

		name = name.Replace("%PLATFORM%", sysAsset.GetPlatformString(string.Empty));
		// The caller's packNames array is changed in place: each entry loses its directory part
		// and keeps only the file name.
		for( int i = 0; i < packNames.Length; i ++ ) { packNames[i] = Path.GetFileName(packNames[i]); }

		req.loadSrc = LoadSrc.STORAGE_PACK;
		req.type = sysAsset.Type.LOAD;
		req.state = sysAsset.State.LOAD_CHECK;
		req.path = name;
		req.name = Path.GetFileName(name);
		req.reqfiles = packNames;
		req.loadfiles = new List<string>(packNames);
		req.callback += callback;
		req.cache = cache;
		req.background = background;

		if( background == false )
		{
			if( _FileCheck(req) == true  )
			{ // 読込済み
				req.state = sysAsset.State.COMPLETE;
				if( req.callback != null ) req.callback(req, sysError.None);
				m_MemCheck = true;
			}
			else
			{ // メイン読み込み
				m_LoadRequests.Add (req);
			}
		}
		else
		{
			// Background pack requests are queued without a check here, because their LOAD_CHECK
			// step drops members already present.
			m_BgLoadRequests.Add(req);
			return null;
		}
		return req;
	}

	/// <summary>読込開始</summary>
	public RequestInfo LoadPack( string name, string packName, sysAsset.Callback callback = null )
	{
		return LoadPack(false, false, name, new string[]{packName}, callback);
	}



	/// <summary>バックグラウンド読込</summary>
	public void BgLoad( string name )
	{
		// Background loads pass cache true, so when safe mode is on the record ends in the loaded
		// cache once the load finishes.
		Load(true, true, LoadSrc.STORAGE, name.ToLower(), null);
	}

	/// <summary>バックグラウンド読込</summary>
	public void BgLoadAssetBundle( string name )
	{
		Load(true, true, LoadSrc.STORAGE, name, null);
	}

	/// <summary>バックグラウンド読込</summary>
	public void BgLoadBuiltin( string name )
	{
		Load(true, true, LoadSrc.BUILTIN, name, null);
	}

	/// <summary>バックグラウンド読込</summary>
	public void BgLoadPack( string name, string[] packNames )
	{
		LoadPack(true, true, name, packNames, null);
	}



	/// <summary>アップデート during ERROR</summary>
	protected virtual bool Update_Error( RequestInfo req )
	{
		switch( req.phase )
		{
		case sysAsset.Phase.BEGIN:
			if( req.isCancel )
			{ // キャンセルされた
				req.state = sysAsset.State.CANCEL;
			}
			else
			{
				OnError_Begin(req);
				req.error.Print();
				req.phase = sysAsset.Phase.MAIN;
			}
			break;

		case sysAsset.Phase.MAIN:
			if( req.isCancel || req.isRetry )
			{
				req.phase = sysAsset.Phase.END;
			}
			else
			{
				OnError_Main(req);
			}
			break;

		case sysAsset.Phase.END:
			OnError_End(req);

			if( req.isCancel ) req.state = sysAsset.State.CANCEL;
			if( req.isRetry ) req.NextStateRetry();
			break;
		}
		return false;
	}


	public void SetSafeDisable( bool sw )
	{
		// Turning safe mode off also drops the object cache and releases every cached record,
		// since nothing would revive them.
		m_SafeDisable = sw;
		if( sw == false )
		{
			ClearObjectCache();
			ClearLoadedCacheAll();
		}
	}

	/// <summary>ローダーを止める</summary>
	public bool Cancel()
	{
		for( int i = 0; i < m_LoadRequests.Count; i ++ ) { m_LoadRequests[i].Cancel(); }
		for( int i = 0; i < m_BgLoadRequests.Count; i ++ ) { m_BgLoadRequests[i].Cancel(); }
		// Every queued request is flagged as cancelled. The return value tells whether any were
		// queued, and they leave the queues only as the update loop processes them.
		return (m_LoadRequests.Count > 0 || m_BgLoadRequests.Count > 0) ? true : false;
	}

	/// <summary>読込リクエスト取得</summary>
	public RequestInfo[] GetRequestList()
	{
		return m_LoadRequests.ToArray();
	}



	public LoadedInfo[] GetLoadedList()
	{
		List<LoadedInfo> infos = new List<LoadedInfo>();
		foreach( var v in m_LoadedInfos )
		{
			infos.Add(v.Value);
		}
		return infos.ToArray();
	}



	/// <summary>アンロードする</summary>
	public void Unload( LoadedInfo info, bool unloadAllLoadedsObjects, bool force, bool cache )
	{
		if( info == null ) return;
		// Without force, each call gives back one reference. When the count reaches zero, or when
		// force is set, the record leaves m_LoadedInfos and either moves to m_LoadedCache with its
		// data kept (safe mode with the cache flag) or is released.
		if( force || info.RefDec() )
		{
			if( m_SafeDisable )
			{ // キャッシュに保存
				if( info.cache ) AddLoadedCache(info);
				else info.Release(unloadAllLoadedsObjects);
			}
			else
			{ // キャッシュ無効
				info.Release(unloadAllLoadedsObjects);
			}
			// RemoveLoadedInfo also sets the count to zero, so a cached record reads as invalid
			// until a lookup revives it and adds a reference.
			RemoveLoadedInfo(info);
		}
	}

	/// <summary>アンロードする</summary>
	public void Unload( LoadedInfo info, bool unloadAllLoadedsObjects, bool force )
	{
		Unload(info, unloadAllLoadedsObjects, force, true);
	}

	/// <summary>アンロードする</summary>
	public void Unload( LoadedInfo info, bool unloadAllLoadedsObjects )
	{
		Unload(info, unloadAllLoadedsObjects, false, true);
	}



	/// <summary>読込サイズ取得</summary>
	public long GetLoadedInfoSize()
	{
		if( m_LoadedInfos == null ) return 0;
		long ret = 0;
		foreach( var v in m_LoadedInfos )
		{
			ret += v.Value.size;
		}
		return ret;
	}

	/// <summary>ロードインフォ取得</summary>
	public LoadedInfo GetLoadedInfo( string path )
	{
		if( m_LoadedInfos == null ) return null;

		// The directory part is removed, so "a/b/x.png" and "x.png" look up the same record.
		string name = Path.GetFileName(path);
		LoadedInfo info = null;
		if( m_LoadedInfos.TryGetValue(name, out info) ) return info;
		return null;
	}

	/// <summary>ロードインフォ取得</summary>
	public LoadedInfo GetLoadedInfo( string path, string packName )
	{
		if( m_LoadedInfos == null ) return null;

		string name = Path.GetFileName(path);
		LoadedInfo info = null;
		if( m_LoadedInfos.TryGetValue(name + "@" + Path.GetFileName(packName), out info) ) return info;
		return null;
	}

	/// <summary>読込インフォ追加</summary>
	private LoadedInfo AddLoadedInfo( LoadedInfo info )
	{
		if( m_LoadedInfos == null ) m_LoadedInfos = new Dictionary<string, LoadedInfo>();
		if( GetLoadedInfo(info.name) == null )
		{
			info.refCount = 0;
			m_LoadedInfos.Add(info.name, info);
		}
		return info;
	}

	/// <summary>読込インフォ追加</summary>
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path, string name, byte[] byteArray, UnityEngine.Object unityObject, AssetBundle assetBundle )
	{
		if( m_LoadedInfos == null ) m_LoadedInfos = new Dictionary<string, LoadedInfo>();
		LoadedInfo info = GetLoadedInfo(name);
		if( info == null )
		{
			info = new LoadedInfo();
			info.loadSrc = req.loadSrc;
			info.path = path;
			info.name = name;
			info.refCount = 1;
			info.unityObject = unityObject;
			info.byteArray = byteArray;
			info.assetBundle = assetBundle;
			info.cache = req.cache;
			info.size = req.download != null ? req.download.size : 0;
			m_LoadedInfos.Add(name, info);
		}
		return info;
	}
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path, byte[] byteArray )
	{
		return AddLoadedInfo(req, path, req.name, byteArray, null, null);
	}
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path, UnityEngine.Object unityObject )
	{
		return AddLoadedInfo(req, path, req.name, null, unityObject, null);
	}
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path, AssetBundle assetBundle )
	{
		return AddLoadedInfo(req, path, req.name, null, null, assetBundle);
	}
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path )
	{
		return AddLoadedInfo(req, path, req.name, null, null, null);
	}
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path, string name, byte[] byteArray )
	{
		return AddLoadedInfo(req, path, name, byteArray, null, null);
	}
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path, string name, UnityEngine.Object unityObject )
	{
		return AddLoadedInfo(req, path, name, null, unityObject, null);
	}
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path, string name, AssetBundle assetBundle )
	{
		return AddLoadedInfo(req, path, name, null, null, assetBundle);
	}
	private LoadedInfo AddLoadedInfo( RequestInfo req, string path, string name )
	{
		return AddLoadedInfo(req, path, name, null, null, null);
	}

	/// <summary>読込インフォ削除</summary>
	private void RemoveLoadedInfo( LoadedInfo info )
	{
		if( info == null ) return;
		info.refCount = 0;
		m_LoadedInfos.Remove(info.name);
	}



	/// <summary>ファイルのタグを取得</summary>
	public long GetFileTag( LoadedInfo info )
	{
		// Reads the first eight bytes as an Int64 in the machine's byte order. BitConverter throws
		// if fewer than eight bytes are present.
		if( info == null || !info.isValid ) return 0;

		if( info.unityObject != null )
		{
			TextAsset textAsset = info.unityObject as TextAsset;
			if( textAsset != null ) return BitConverter.ToInt64(textAsset.bytes, 0);
		}
		if( info.byteArray != null ) return BitConverter.ToInt64(info.byteArray, 0);
		return 0;
	}

	/// <summary>テキストを取得</summary>
	public string GetText( LoadedInfo info )
	{
		// Text from a TextAsset comes first. Otherwise the raw bytes are decoded as UTF-8, and
		// anything else gives null.
		if( info == null || !info.isValid ) return null;

		if( info.unityObject != null )
		{
			TextAsset textAsset = info.unityObject as TextAsset;
			if( textAsset != null ) return textAsset.text;
		}
		if( info.byteArray != null )
		{
			string text = string.Empty;
			StreamReader reader = new StreamReader( new MemoryStream(info.byteArray), System.Text.Encoding.UTF8);
			text = reader.ReadToEnd();
			reader.Close();
			return text;
		}
		return null;
	}

	/// <summary>UnityObjectを取得する</summary>
	public T GetObject<T>( LoadedInfo info ) where T : UnityEngine.Object
	{
		if( info == null || !info.isValid ) return default(T);
		return info.unityObject as T;
	}

	/// <summary>Objectを読み込む</summary>
	public T LoadObject<T>( LoadedInfo info, string objectName ) where T : UnityEngine.Object
	{
		if( info == null || !info.isValid ) return default(T);

		string path = info.path + "/" + objectName;
		Type type = typeof(T);

		UnityEngine.Object obj = GetObjectCache(path, type);
		if( obj == null )
		{
			if( info.unityObject != null ) obj = info.unityObject as T;
			if( info.assetBundle != null ) obj = info.assetBundle.LoadAsset<T>(objectName);
			if( obj == null )
			{
				if( info.loadSrc == LoadSrc.BUILTIN || info.loadSrc == LoadSrc.BUILTIN_FILE )
				{
					// 拡張子が付いて来るならつける
					string ext = Path.GetExtension(path);
					string resPath = string.IsNullOrEmpty(ext) ? path : path.Replace(ext, string.Empty);

					obj = Resources.Load(resPath, type);
				}
			}

			if( obj == null ) return default(T);
			AddObjectCache(path, obj, type);
		}

		return obj as T;
	}

	/// <summary>Objectを読み込む</summary>
	public T[] LoadObjects<T>( LoadedInfo info ) where T : UnityEngine.Object
	{
		if( info == null || !info.isValid ) return null;

		string path = info.path;
		Type type = typeof(T);
		string extension = GetExtension(type);
		List<T> loadObjects = new List<T>();

		if( info.unityObject != null && info.unityObject is T )
		{
			loadObjects.Add(info.unityObject as T);
		}

		if( info.assetBundle != null )
		{
			string[] objpaths = info.assetBundle.GetAllAssetNames();
			for( int i = 0, count = objpaths.Length; i < count; ++i )
			{
				if( Path.GetExtension(objpaths[i]) == extension )
				{
					T obj = info.assetBundle.LoadAsset<T>(objpaths[i]);
					if( obj != null ) loadObjects.Add(obj);
				}
			}
		}

		for( int i = 0; i < loadObjects.Count; i ++ )
		{
			if( loadObjects[i] != null )
			{
				AddObjectCache(path + "/" + loadObjects[i].name + extension, loadObjects[i], type);
			}
		}
		return loadObjects.ToArray();
	}

	/// <summary>Objectを非同期読み込みする</summary>
	public void LoadObjectAsync<T>( ObjectRequestInfo objreq, string objectName ) where T : UnityEngine.Object
	{
		if( objreq == null || objreq.req == null || objreq.req.info == null || !objreq.req.info.isValid ) return;
		LoadedInfo info = objreq.req.info;

		ObjectRequestInfo.Value obj = new ObjectRequestInfo.Value();
		obj.type = typeof(T);
		obj.path = info.path + "/" + objectName;
		obj.name = objectName;

		obj.result = GetObjectCache(obj.path, obj.type);
		if( obj.result != null )
		{
			obj.load = false;
		}
		else
		{
			obj.load = true;
			if( info.unityObject != null ) obj.result = info.unityObject as T;
			if( obj.result == null )
			{
				if( info.assetBundle != null )
				{
					obj.assetBundle = info.assetBundle.LoadAssetAsync<T>(objectName);
				}
				else
				if( info.loadSrc == LoadSrc.BUILTIN || info.loadSrc == LoadSrc.BUILTIN_FILE )
				{
					// 拡張子が付いて来るならつける
					string ext = Path.GetExtension(obj.path);
					string resPath = string.IsNullOrEmpty(ext) ? obj.path : obj.path.Replace(ext, string.Empty);

					obj.resource = Resources.LoadAsync(resPath, obj.type);
				}
			}
		}
		objreq.Add(obj);
	}

	/// <summary>Objectを非同期読み込みする</summary>
	public void LoadObjectAsync<T>( ObjectRequestInfo objreq ) where T : UnityEngine.Object
	{
		if( objreq == null || objreq.req == null || objreq.req.info == null || !objreq.req.info.isValid ) return;
		LoadedInfo info = objreq.req.info;

		Type type = typeof(T);
		string extension = GetExtension(type);

		if( info.unityObject != null )
		{
			LoadObjectAsync<T>(objreq, info.unityObject.name);
			return;
		}
		if( info.assetBundle != null )
		{
			string[] objpaths = info.assetBundle.GetAllAssetNames();
			for( int i = 0, count = objpaths.Length; i < count; ++i )
			{
				if( Path.GetExtension(objpaths[i]) == extension )
				{
					LoadObjectAsync<T>(objreq, Path.GetFileName(objpaths[i]));
				}
			}
			return;
		}
	}

	/// <summary>ビジー状態確認</summary>
	public bool IsBusy()
	{
		if( sysAsset.IsSystemLock() == true ) return true;
		// Only the foreground queue counts as busy; background loads are not counted.
		return (m_LoadRequests.Count > 0) ? true : false;
	}



	/// <summary>キャッシュされたファイルリストを取得</summary>
	public LoadedCache[] GetLoadedCacheList()
	{
		return m_LoadedCache.Values.ToArray();
	}

	/// <summary>キャッシュ全てを消去する</summary>
	public void ClearLoadedCacheAll()
	{
		foreach( var v in m_LoadedCache )
		{
			v.Value.info.Release();
		}
		m_LoadedCache.Clear();
		System.GC.Collect();

		m_MemCheck = true;
		m_MemSize = m_MemSizePeek = 0;
	}

	/// <summary>キャッシュを半分消去する</summary>
	public void ClearLoadedCache()
	{
		List<LoadedCache> loadedCache = new List<LoadedCache>(m_LoadedCache.Values);
		loadedCache.Sort((p1, p2) =>
		{
			return p1.timestamp.CompareTo(p2.timestamp);
		});

		for( int i = 0; i < loadedCache.Count / 2; i ++ )
		{
			loadedCache[i].info.Release();
			RemoveLoadedCache(loadedCache[i]);
		}
		System.GC.Collect();

		m_MemCheck = true;
		m_MemSize = m_MemSizePeek = 0;
	}

	/// <summary>特定のキャッシュを消去する</summary>
	public void ClearLoadedCache( string name )
	{
		LoadedCache cache = GetLoadedCache(name);
		if( cache != null )
		{
			cache.info.Release();
			RemoveLoadedCache(cache);
			m_MemCheck = true;
			m_MemSize = m_MemSizePeek = 0;
		}
	}

	/// <summary>キャッシュ数取得</summary>
	public int GetLoadedCacheNum()
	{
		if( m_LoadedCache == null ) return 0;
		return m_LoadedCache.Count;
	}

	/// <summary>キャッシュサイズ取得</summary>
	public long GetLoadedCacheSize()
	{
		if( m_LoadedCache == null ) return 0;
		long ret = 0;
		foreach( var v in m_LoadedCache )
		{
			ret += v.Value.info.size;
		}
		return ret;
	}

	/// <summary>キャッシュ取得</summary>
	public LoadedCache GetLoadedCache( string name )
	{
		if( m_LoadedCache == null ) return null;

		LoadedCache cache = null;
		if( m_LoadedCache.TryGetValue(name, out cache) ) return cache;
		return null;
	}

	/// <summary>キャッシュ追加</summary>
	protected void AddLoadedCache( LoadedInfo info )
	{
		// Records marked dontDestroy are never cached. An existing entry with the same name is
		// kept as it is, along with its original timestamp.
		if( info.dontDestroy ) return;
		LoadedCache cache = GetLoadedCache(info.name);
		if( cache == null )
		{
			cache = new LoadedCache();
			cache.info = info;
			cache.timestamp = sysTimerManager.GetNowUnixMilliSec();
			m_LoadedCache.Add(info.name, cache);
		}
		m_MemCheck = true;
	}

	/// <summary>キャッシュ削除</summary>
	public void RemoveLoadedCache( LoadedCache cache )
	{
		if( cache == null ) return;
		m_LoadedCache.Remove(cache.info.name);
	}

	/// <summary>キャッシュ削除</summary>
	public void RemoveLoadedCache( string name )
	{
		LoadedCache cache = GetLoadedCache(name);
		if( cache != null ) m_LoadedCache.Remove(name);
	}



	/// <summary>オブジェクトキャッシュクリア</summary>
	public void ClearObjectCache()
	{
		m_ObjectCache.Clear();
	}

	/// <summary>オブジェクトキャッシュ取得</summary>
	protected UnityEngine.Object GetObjectCache( string path, Type objType )
	{
		UnityEngine.Object v = null;
		string key = objType.ToString() + "-" + path;
		m_ObjectCache.TryGetValue(key, out v);
		if( v == null )
		{
			m_ObjectCache.Remove(key);
		}
		return v;
	}

	/// <summary>オブジェクトキャッシュ追加</summary>
	protected void AddObjectCache( string path, UnityEngine.Object obj, Type objType )
	{
		string key = objType.ToString() + "-" + path;
		if( m_ObjectCache.ContainsKey(key) )
		{
			m_ObjectCache[key] = obj;
		}
		else
		{
			m_ObjectCache.Add(key, obj);
		}
	}



	/// <summary>同期ファイルリード</summary>
	private IEnumerator ReadAsync( string path, int bufferSize, Action<byte[]> ret )
	{
		FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);

		int fileSize = (int)fs.Length;
		byte[] buf = new byte[fileSize];
		int read = 0;
		int remain = fileSize;
		int bufpos = 0;

		if( bufferSize < 0 ) bufferSize = Mathf.Max(fileSize / 8, 512*1024);
		int length = bufferSize;

		while( remain > 0 )
		{
			read = fs.Read(buf, bufpos, Mathf.Min(length, remain));
			bufpos += read;
			remain -= read;
			yield return null;
		}

		fs.Close();
		ret(buf);
		
		yield break;
	}

	/// <summary>同期ファイルリード</summary>
	private IEnumerator ReadAsync( FileStream fs, int bufferSize, Action<byte[]> ret )
	{
		int fileSize = (int)fs.Length;
		byte[] buf = new byte[fileSize];
		int read = 0;
		int remain = fileSize;
		int bufpos = 0;

		if( bufferSize < 0 ) bufferSize = Mathf.Max(fileSize / 8, 512*1024);
		int length = bufferSize;

		while( remain > 0 )
		{
			read = fs.Read(buf, bufpos, Mathf.Min(length, remain));
			bufpos += read;
			remain -= read;
			yield return null;
		}
		
		ret(buf);
		
		yield break;
	}

	/// <summary>同期ファイルリード</summary>
	private IEnumerator ReadAsync( FileStream fs, long seekPos, int bufSize, int fixSize, Action<byte[]> ret )
	{
		// A range that runs past the end of the file returns without calling ret, so the caller's
		// variable stays null, which callers treat as a read error. Example: seekPos 100 with
		// fixSize 50 on a 120-byte file.
		if( seekPos + fixSize > fs.Length ) yield break;

		byte[] buf = new byte[fixSize];
		int read = 0;
		int remain = fixSize;
		int bufpos = 0;
		fs.Seek(seekPos, SeekOrigin.Begin);

		while( remain > 0 )
		{
			read = fs.Read(buf, bufpos, Mathf.Min(bufSize, remain));
			bufpos += read;
			remain -= read;
			yield return null;
		}
		
		ret(buf);

		yield break;
	}



	/// <summary>zip展開</summary>
	public IEnumerator DecodeZip( string name, byte[] byteArray, Action<byte[]> ret )
	{
		if( sysThreadManager.HasInstance() )
		{
			ThreadObject work = new ThreadObject(m_Asset.GetZipPass(), null, byteArray);
			sysThreadManager.Job t = sysThreadManager.instance.AddJob("zip[" + name + "]", Thread_ZipDecode, work);
			while( t.isEnd == false ) yield return null;
			byteArray = work.out_bytes;
		}
		else
		{
			sysFileUtil.ZipHeader zipHeader = sysFileUtil.GetZipHeader(byteArray);
			byteArray = sysZip.Decompress((zipHeader.isPass) ? m_Asset.GetZipPass() : null, byteArray);
		}
		ret(byteArray);
	}

	/// <summary>gzip展開</summary>
	public IEnumerator DecodeGZip( string name, byte[] byteArray, Action<byte[]> ret )
	{
		// Same thread-or-inline split as DecodeZip, without a password.
		if( sysThreadManager.HasInstance() )
		{
			ThreadObject work = new ThreadObject(null, null, byteArray);
			sysThreadManager.Job t = sysThreadManager.instance.AddJob("gzip[" + name + "]", Thread_GZipDecode, work);
			while( t.isEnd == false ) yield return null;
			byteArray = work.out_bytes;
		}
		else
		{
			byteArray = sysZip.Decompress(byteArray);
		}
		ret(byteArray);
	}

	/// <summary>uul展開</summary>
	private IEnumerator DecodeBinary( string name, byte[] byteArray, Action<Type, object> ret )
	{
		float time = 0.0f;

		if( sysThreadManager.HasInstance() )
		{
			ThreadObject work = new ThreadObject(m_Asset.GetZipPass(), m_Asset.GetSharedKey(), byteArray);
			sysThreadManager.Job t = sysThreadManager.instance.AddJob("binary[" + name + "]", Thread_BinaryDecode, work);
			while( t.isEnd == false ) yield return null;
			byteArray = work.out_bytes;
		}
		else
		{
			sysFileUtil.FileHeader fileHeader = sysFileUtil.GetFileHeader(byteArray);
			byteArray = sysFileUtil.BinaryDecode(fileHeader, m_Asset.GetZipPass(), m_Asset.GetSharedKey(), byteArray);
			if( byteArray == null ) yield break;
		}

		if( byteArray == null ) yield break;
		// Waits one frame between decoding and building the asset.
		yield return null;

		long tag = BitConverter.ToInt64(byteArray, 0);
		if( tag == sysFileUtil.UNITYWEB || tag == sysFileUtil.UNITYRAW || tag == sysFileUtil.UNITYFS )
		{ // AssetBundle
			AssetBundleCreateRequest assetCreator = null;
			try {
				assetCreator = AssetBundle.LoadFromMemoryAsync(byteArray);
			}
			catch( System.Exception e )
			{
				sysDebugMenu.LogError("CreateFromMemory failed " + e);
				yield break;
			}

			if( assetCreator != null )
			{ // AssetBundle
				while( assetCreator.isDone == false ) {
					time += Time.deltaTime;
					if( time >= sysAsset._TIMEOUT_COUNT ) { yield break; } // タイムアウト
					yield return null;
				}
				ret(typeof(AssetBundle), assetCreator.assetBundle);
			}
			yield break;
		}

		if(		byteArray[0] == 0x89
			&&	byteArray[1] == 0x50
			&&	byteArray[2] == 0x4e
			&&	byteArray[3] == 0x47
			) {
			// Texture
			Texture2D texture = new Texture2D(1, 1, TextureFormat.ASTC_RGB_6x6, false, true);
			texture.LoadImage(byteArray);
			texture.Compress(false);
			texture.Apply(true, true);

			ret(typeof(Texture2D), texture);
			yield break;
		}

		// それ以外のバイナリ
		ret(typeof(byte[]), byteArray);
	}



	/// <summary>zip展開(スレッド)</summary>
	private void Thread_ZipDecode( sysThreadManager.Job job )
	{
		// Runs on a worker thread and touches only the fields of the work object, which the
		// waiting coroutine reads after the job ends.
		ThreadObject work = job.work as ThreadObject;
		if( work == null ) return;

		sysFileUtil.ZipHeader zipHeader = sysFileUtil.GetZipHeader(work.in_bytes);
		work.out_bytes = sysZip.Decompress((zipHeader.isPass) ? work.pass : null, work.in_bytes);
	}

	/// <summary>gzip展開(スレッド)</summary>
	private void Thread_GZipDecode( sysThreadManager.Job job )
	{
		ThreadObject work = job.work as ThreadObject;
		if( work == null ) return;

		work.out_bytes = sysZip.Decompress(work.in_bytes);
	}

	/// <summary>データ展開(スレッド)</summary>
	private void Thread_BinaryDecode( sysThreadManager.Job job )
	{
		ThreadObject work = job.work as ThreadObject;
		if( work == null ) return;

		sysFileUtil.FileHeader fileHeader = sysFileUtil.GetFileHeader(work.in_bytes);
		work.out_bytes = sysFileUtil.BinaryDecode(fileHeader, work.pass, work.security, work.in_bytes);
	}



	/// <summary>ローダー処理</summary>
	protected virtual bool OnLoading( sysAsset.Phase phase )
	{
		// Without an owner, the hook returns true so the queue can still advance.
		if( m_Asset != null ) return m_Asset.OnLoading(phase);
		return true;
	}

	/// <summary>ファイル読込開始処理</summary>
	protected virtual void OnLoad_Begin( RequestInfo req )
	{
		if( m_Asset != null ) m_Asset.OnLoad_Begin(req);
	}

	/// <summary>ファイル呼出中処理</summary>
	protected virtual void OnLoad_Main( RequestInfo req )
	{
		if( m_Asset != null ) m_Asset.OnLoad_Main(req);
	}

	/// <summary>ファイル読込終了処理</summary>
	protected virtual void OnLoad_End( RequestInfo req )
	{
		if( m_Asset != null ) m_Asset.OnLoad_End(req);
	}

	/// <summary>エラー開始処理</summary>
	protected virtual void OnError_Begin( RequestInfo req )
	{
		if( m_Asset != null ) m_Asset.OnError_Begin(req);
	}

	/// <summary>エラー中処理</summary>
	protected virtual void OnError_Main( RequestInfo req )
	{
		if( m_Asset != null ) m_Asset.OnError_Main(req);
	}

	/// <summary>エラー終了処理</summary>
	protected virtual void OnError_End( RequestInfo req )
	{
		if( m_Asset != null ) m_Asset.OnError_End(req);
	}
}

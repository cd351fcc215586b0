/*
 * Keeps game data files in local storage in step with a version list from the server, and is
 * driven once per frame by Update. A download-list request fetches that list through a
 * master-version API call or a plain URL. A decode task then walks the master, stage and resource
 * entries, checks each one against the stored download cache with IsReDownload, and either queues
 * the file at once or marks it for later. File requests are handled from the head of a queue by a
 * phase state machine, while the shared sysTask runs the transfer, decode and write coroutines.
 * Each written file is recorded in a name-keyed cache that is saved encrypted in player prefs and
 * reloaded by Initialize.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using MiniJSON;


public class sysAssetDownloader {

	/// <summary>
	/// One stage or resource entry from the download list; redownload is set while the cache says
	/// the local copy is stale, and os is -2 for stages.
	/// </summary>
	public class DownloadFile {
		public bool		unitybase = false;
		public bool		redownload = false;
		public string	name = string.Empty;
		public int		os = 0;
		public long		version = 0;
		public string	url = string.Empty;
		public long		size = 0;
		public bool		api = false;
	}

	/// <summary>
	/// Record of a file already written to storage: path is the hashed storage-relative path, and
	/// timestamp is its last-write time in Unix milliseconds, compared again by IsReDownload.
	/// </summary>
	public class DownloadCache {
		public long		timestamp;
		public int		format;
		public string	path = string.Empty;
		public string	name = string.Empty;
		public long		version;
		public string	url = string.Empty;
		public long		size;
		public bool		api;
		public string	md5 = string.Empty;
	}

	/// <summary>
	/// Serves both the download-list request and single file requests; state, phase, error,
	/// progress and callback are inherited from the base request type.
	/// </summary>
	public class RequestInfo : sysAsset.IRequestInfo {
		public int			os;
		public long			version;
		public long			size;
		public bool			api;
		public bool			remake;
		public sysJson		json;
		public string		text;

		/// <summary>
		/// Names of resources to fetch during list decoding; null means every stale resource is
		/// fetched at once.
		/// </summary>
		public Dictionary<string, bool>	immidiateFiles;

		private string m_Name = string.Empty;
		override public string	name {
			get { return this.m_Name; }
			set { this.m_Name = value; }
		}

		public string ext = string.Empty;
		public string url = string.Empty;

		public RequestInfo()
			: base() {
			this.immidiateFiles = null;
		}

		/// <summary>
		/// With a filter of {"a"}, "a" gives true and "b" gives false; with no filter every name
		/// gives true.
		/// </summary>
		public bool IsImmidiateFile(string name) {
			if (this.immidiateFiles == null || this.immidiateFiles.ContainsKey(name)) return true;
			return false;
		}
	}

	/// <summary>
	/// Carries the inputs and the output of Thread_BinaryEncode between the coroutine and the
	/// worker job; out_bytes stays null until the job sets it.
	/// </summary>
	public class ThreadObject {
		public string					name;
		public string					pass;
		public sysCipher.SharedKey		security;
		public byte[]					in_bytes;
		public byte[]					out_bytes;

		public ThreadObject(string _name, string _pass, sysCipher.SharedKey _security, byte[] _src) {
			this.name = _name;
			this.pass = _pass;
			this.security = _security;
			this.in_bytes = _src;
			this.out_bytes = null;
		}
	}



	/// <summary>
	/// Length of the time-driven share of the progress bar; see the formula in Download_Task.
	/// </summary>
	private const float							PROGRESS_TIME_SEC = 2.0f;

	private sysAsset							m_Asset = null;

	/// <summary>
	/// Null until loaded or until the first entry is added, so every reader below checks for null.
	/// </summary>
	private Dictionary<string, DownloadCache>	m_DownloadCache = null;
	/// <summary>
	/// Cleared at the start of each list decode and rebuilt from the stage and resource entries;
	/// master entries are never added.
	/// </summary>
	Dictionary<string, DownloadFile>			m_DownloadFiles = new Dictionary<string, DownloadFile>();

	List<RequestInfo>							m_DownloadListRequests = new List<RequestInfo>();
	/// <summary>
	/// Seconds the list queue has been non-empty; zero means idle, which lets the BEGIN and END
	/// hooks fire once per batch.
	/// </summary>
	float										m_DownloadListTime = 0.0f;

	List<RequestInfo>							m_DownloadRequests = new List<RequestInfo>();
	float										m_DownloadTime = 0.0f;

	sysTask										m_Task = new sysTask();
	/// <summary>
	/// Cache entry count at the last save; a non-forced save is skipped while the count is
	/// unchanged.
	/// </summary>
	int											m_DownloadCacheCount = 0;

	/// <summary>
	/// Real time of the last periodic cache save, used to space saves at least 60 seconds apart.
	/// </summary>
	float										m_DownloadCacheTime = 0.0f;

	/// <summary>
	/// Count and sum of per-file bytes-per-second samples, averaged by GetDownloadSizeFromSec and
	/// reset at the start and end of each batch.
	/// </summary>
	int											m_DownloadSizeNum = 0;
	long										m_DownloadSize = 0;

	public sysAssetDownloader() {
		
	}

	public string GetBuildMode() { return this.m_Asset.GetBuildMode(); }

	public string GetPlatformDirectory(int os) {
		return this.m_Asset.GetPlatformDirectory(os);
	}

	public string GetDownloadCacheVersion() { return this.m_Asset.GetDownloadCacheVersion(); }

	/// <summary>
	/// Returns true only when nothing was busy or queued after the cancel flags were set.
	/// </summary>
	public bool OnSceneChange() {
		// ダウンロード中にシーンが変更されたら、ダウンロードキャンセル
		if (this.Cancel()) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Must run before any download, because Download_Task calls m_Asset without a null check.
	/// </summary>
	public void Initialize(sysAsset asset) {
		this.m_Asset = asset;

		this.m_Task.Initialize();
		this.LoadDownloadCache();
	}

	/// <summary>
	/// Clears only the list queue; file requests, the file table and the cache remain.
	/// </summary>
	public void Reset() {
		this.m_Task.Reset();

		this.m_DownloadListRequests.Clear();
	}

	public void Release() {
	}

	/// <summary>
	/// The file queue advances only on frames where the list queue is empty, because
	/// UpdateDownloadList returns true whenever it holds a request.
	/// </summary>
	public bool Update() {
		if (this.m_Task.Update()) {
		}
		if (this.UpdateDownloadList()) {
			return true;
		}
		if (this.UpdateDownload()) {
			return true;
		}

		return false;
	}


	/// <summary>
	/// Only the head request is advanced each frame; if the owner's MAIN hook returns false, the
	/// frame ends without touching the queue.
	/// </summary>
	bool UpdateDownloadList() {
		if (this.m_DownloadListRequests.Count == 0) {
			if (this.m_DownloadListTime > 0.0f) {
				this.OnDownloadingList(sysAsset.Phase.END);
				this.m_DownloadListTime = 0.0f;
			}
			return false;
		}
		// Fires BEGIN once, since the timer is nonzero from the next line on until the queue
		// empties.
		if (this.m_DownloadListTime == 0.0f) {
			this.OnDownloadingList(sysAsset.Phase.BEGIN);
		}
		this.m_DownloadListTime += Time.deltaTime;

		if (!this.OnDownloadingList(sysAsset.Phase.MAIN)) {
			return true;
		}

		RequestInfo req = this.m_DownloadListRequests[0];
		if (req == null) {
			this.m_DownloadListRequests.RemoveAt(0);
			return true;
		}

		bool remake = false;
		// Repeats only when a handler returns true, as the END phase does, so a finished request
		// reaches DOWNLOADED and its callback in the same frame; Update_Error always returns
		// false.
		do {
			remake = false;

			switch (req.state) {
				case sysAsset.State.CANCEL:			this.m_DownloadListRequests.Remove(req); break;
				case sysAsset.State.DOWNLOAD:		remake = this.UpdateDownloadList_Download(req); break;
				case sysAsset.State.DOWNLOADED:		req.state = sysAsset.State.COMPLETE; if (req.callback != null) req.callback(req, sysError.None); this.m_DownloadListRequests.Remove(req); break;
				case sysAsset.State.ERROR:			remake = this.Update_Error(req); break;
			}
		} while (remake);

		return true;
	}
	/// <summary>
	/// BEGIN queues the fetch task before the decode task because decoding reads the req.json
	/// written by the fetch. MAIN waits for the runner and moves to the error state as soon as
	/// either task records an error. END returns true so the caller loop handles DOWNLOADED at
	/// once.
	/// </summary>
	virtual protected bool UpdateDownloadList_Download(RequestInfo req) {
		switch (req.phase) {
			case sysAsset.Phase.BEGIN:
				if (req.isCancel) {
					req.state = sysAsset.State.CANCEL;
				} else {
					this.OnDownloadList_Begin(req);

					this.m_Task.Add(this.DownloadList_Task(req));
					this.m_Task.Add(this.DownloadListDecode_Task(req));

					req.phase = sysAsset.Phase.MAIN;
				}
				break;
			case sysAsset.Phase.MAIN:
				if (req.error.isError) {
					req.NextStateError();
					this.OnDownloadList_End(req);
					break;
				}

				this.OnDownloadList_Main(req);

				// Waits on the whole shared runner, not only on this request's two tasks.
				if (!this.m_Task.isBusy) {
					req.phase = sysAsset.Phase.END;
				}
				break;
			case sysAsset.Phase.END:
				req.state = sysAsset.State.DOWNLOADED;
				this.OnDownloadList_End(req);
				if (req.isCancel) {
					req.state = sysAsset.State.CANCEL;
				}
				return true;
		}
		return false;
	}


	/// <summary>
	/// With an empty url the master-version API is used; otherwise the list is fetched with WWW and
	/// stored in req.json as parsed text.
	/// </summary>
	IEnumerator DownloadList_Task(RequestInfo req) {
		if (string.IsNullOrEmpty(req.url)) {
			appNetElm_MasterVersion	api = new appNetElm_MasterVersion(new appNetElm_MasterVersion.Request { os = appNetElm_MasterVersion.OS.Android });
			appNetwork.instance.RequestAdd(api);

			// This branch has no timeout and yields until the API call reports success.
			while (!api.IsSuccess) {
				yield return null;
			}

			appNetElm_MasterVersion.Response res = api.GetResponse<appNetElm_MasterVersion.Response>();
			if (res == null) {
				req.error = sysError.Code.RESOURCES_INVALIDDOWNLOADLIST;
				req.error.subText = "api master version not response";
			} else {
				req.progress = 1.0f;
				req.json = res.result;
			}
		} else {
			string url = req.url;
			float time = 0.0f;
			float prog = req.progress;
			WWW www = new WWW(url);
			// The timer resets whenever progress rises, so _TIMEOUT_COUNT limits time without
			// progress rather than total time; a transfer that advances every few seconds never
			// times out.
			while (www.error == null && !www.isDone) {
				time += Time.deltaTime;
				if (time >= sysAsset._TIMEOUT_COUNT) {
					req.error = sysError.Code.RESOURCES_TIMEOUT;
					req.error.subText = url;
					www.Dispose();
					yield break;
				}
				prog = req.progress;
				req.progress = www.progress;
				if (prog < req.progress) time = 0.0f;
				yield return null;
			}
			if (www.error != null) {
				req.error = sysError.Code.RESOURCES_INVALIDDOWNLOADLIST;
				req.error.subText = url + "\n" + www.error;
				www.Dispose();
				yield break;
			}
			if (www.isDone) {
				req.progress = 1.0f;
				req.json = new sysJson(www.text);
			}
			www.Dispose();
		}
	}

	/// <summary>
	/// Each of the three sections sits in a do/while(false) so that break leaves only that section;
	/// a missing section records an error, but later sections still run. Loops yield once more than
	/// 1/60 s of real time has passed since the last yield, which spreads long lists over frames.
	/// </summary>
	IEnumerator DownloadListDecode_Task(RequestInfo req) {
		this.m_DownloadFiles.Clear();

		if (req.json != null) {
			//マスターダウンロード情報リスト
			do {
				sysJson json = req.json.GetField("master_versions");
				if (json.isNull) {
					req.error = sysError.Code.RESOURCES_INVALIDDOWNLOADLIST;
					req.error.subText = req.url + "\ndownload list faild";
					break;
				}
				sysJson[] list = json.ToArray();
				if (list == null) break;
				//処理落ち対策
				float elapsedTime = Time.realtimeSinceStartup;
				for (int i = 0 ; i < list.Length ; ++i) {
					if (Time.realtimeSinceStartup > elapsedTime + (1.0f / 60.0f)) {
						yield return null;
						elapsedTime = Time.realtimeSinceStartup;
					}
					sysJson obj = list[i];
					if (obj == null || obj.isNull) continue;
					string	name = obj.GetFieldString("name");
					long	version = obj.GetFieldLong("version");
					string	url = obj.GetFieldString("url");
					long	size = obj.GetFieldLong("size");
					// An empty url means the file is fetched through the API; the path built below
					// is relative, because Download_Task prefixes HostApi.
					bool	api = string.IsNullOrEmpty(url);

					if (string.IsNullOrEmpty(name)) continue;

					if (api) {
						UnityEngine.Debug.LogWarning("Api > " + name);
						// For example, name "item.json" gives "/download/masters/item".
						url = "/download/masters/" + Path.GetFileNameWithoutExtension(name);
					}
					// Masters are not kept in m_DownloadFiles, so a stale master is queued
					// immediately with ext ".txt" and os -1.
					if (this.IsReDownload(name, version, url, size, api)) {
						this.DownLoad(name, ".txt", -1, version, url, size, api, null);
					}
				}
			} while (false);

			//ステージデータダウンロード
			do {
				sysJson json = req.json.GetField("stage_versions");
				if (json.isNull) {
					req.error = sysError.Code.RESOURCES_INVALIDDOWNLOADLIST;
					req.error.subText = req.url + "\ndownload list faild";
					break;
				}
				sysJson[] list = json.ToArray();
				if (list == null) break;
				//処理落ち対策
				float elapsedTime = Time.realtimeSinceStartup;
				for (int i = 0 ; i < list.Length ; ++i) {
					if (Time.realtimeSinceStartup > elapsedTime + (1.0f / 60.0f)) {
						yield return null;
						elapsedTime = Time.realtimeSinceStartup;
					}
					sysJson	obj = list[i];
					if (obj == null || obj.isNull) continue;

					long	stage_id = obj.GetFieldLong("stage_id");
					long	version = obj.GetFieldLong("version");
					string	url = obj.GetFieldString("url");
					long	size = obj.GetFieldLong("size");
					bool	api = string.IsNullOrEmpty(url);

					if (stage_id <= 0) continue;

					// For example, stage_id 42 gives "stage_42"; os -2 marks a stage so
					// DownLoad(DownloadFile) can restore the ".txt" extension.
					string name = "stage_" + stage_id;
					if (api) url = "/download/stages/" + stage_id;
					// Replaces any earlier entry with the same name and starts with redownload
					// false.
					DownloadFile dlfile = this.AddDownloadFile(name, -2, version, url, size, api);

					if (this.IsReDownload(name, version, url, size, api)) {
						if (stage_id == 61000100L) {
							this.DownLoad(name, ".txt", -2, version, url, size, api, null);		// チュートリアルのステージだけ通信中にDLしておく
						} else {
							dlfile.redownload = true;
						}
					}
				}
			} while (false);

			//リソースデータダウンロード
			do {
				sysJson json = req.json.GetField("resource_versions");
				if (json.isNull) {
					req.error = sysError.Code.RESOURCES_INVALIDDOWNLOADLIST;
					req.error.subText = req.url + "\ndownload list faild";
					break;
				}
				sysJson[] list = json.ToArray();
				if (list == null) break;
				//処理落ち対策
				float elapsedTime = Time.realtimeSinceStartup;
				for (int res_i = 0 ; res_i < list.Length ; ++res_i) {
					if (Time.realtimeSinceStartup > elapsedTime + (1.0f / 60.0f)) {
						yield return null;
						elapsedTime = Time.realtimeSinceStartup;
					}
					sysJson	obj = list[res_i];
					if (obj == null || obj.isNull) continue;

					string	res_name = obj.GetFieldString("name");
					int		res_os = obj.GetFieldInt("os");
					long	res_version = obj.GetFieldLong("version");
					string	res_url = obj.GetFieldString("url");
					long	res_size = obj.GetFieldLong("size");
					bool	res_api = string.IsNullOrEmpty(res_url);

					if (string.IsNullOrEmpty(res_name)) continue;

					// The API path joins the platform directory for res_os with the resource name.
					if (res_api) res_url = "/download/resources/" + this.GetPlatformDirectory(res_os) + res_name;
					DownloadFile dlfile = this.AddDownloadFile(res_name, res_os, res_version, res_url, res_size, res_api);

					// A stale resource is always marked, but it is queued now only if the
					// immediate filter allows it; its empty ext means Download_Task writes the
					// bytes unchanged.
					if (this.IsReDownload(res_name, res_version, res_url, res_size, res_api)) {
						dlfile.redownload = true;
						if (req.IsImmidiateFile(res_name)) {
							this.DownLoad(res_name, string.Empty, res_os, res_version, res_url, res_size, res_api, null);
						}
					}
				}
			} while (false);
		}
	}

	/// <summary>
	/// Checks run in order and the first that fails asks for a download: no record, file missing,
	/// stored path not equal to the hash path of the name without extension, size changed, cached
	/// version older (a newer cached version is kept), API flag or url changed, and last-write time
	/// not equal to the recorded one. Any exception also returns true.
	/// </summary>
	bool IsReDownload(string name, long version, string url, long size, bool api) {
		try {
			DownloadCache cache = this.GetDownloadCache(name);
			if (cache == null) {
				sysDebugMenu.Log("re download ( download cache not found ) > " + name);
				return true;
			}

			string localPath = sysAsset.GetLocalStoragePath(cache.path);
			if (!System.IO.File.Exists(localPath)) {
				sysDebugMenu.Log("re download ( file not found ) > " + name + "(" + localPath + ")");
				return true;
			}

			// Hashes the name without its extension, as Download_Task does when it chooses the
			// output file.
			string storagePath = sysAsset.ConvertPathToHashPath(Path.GetFileNameWithoutExtension(name));
			if (cache.path != storagePath) {
				sysDebugMenu.Log("re download ( change path [" + cache.version + "->" + version + "] ) > " + name + "(" + localPath + ")");
				return true;
			}

			if (cache.size != size) {
				sysDebugMenu.Log("re download ( change size [" + cache.version + "->" + version + "] ) > " + name + "(" + localPath + ")");
				return true;
			}

			if (cache.version < version) {
				sysDebugMenu.Log("re download ( update version [" + cache.version + "->" + version + "] ) > " + name + "(" + localPath + ")");
				return true;
			}

			if (cache.api != api || cache.url != url) {
				sysDebugMenu.Log("re download ( change url ) > " + name + "(" + localPath + ")");
				return true;
			}

			// Converted the same way as in Download_Task after writing, so an untouched file
			// matches exactly.
			long timeStamp = sysTimerManager.GetUnixMilliSec(System.IO.File.GetLastWriteTime(localPath));
			if (cache.timestamp != timeStamp) {
				sysDebugMenu.Log("re download ( local file illegal update ) > " + name + "(" + localPath + ")");
				return true;
			}
		} catch (Exception e) {
			sysDebugMenu.LogError("re download ( failed ) > " + e.ToString());
			return true;
		}

		return false;
	}

	/// <summary>
	/// A null url makes DownloadList_Task use the master-version API; duplicate names in
	/// immidiateFiles make Dictionary.Add throw.
	/// </summary>
	public RequestInfo DownloadList(string[] immidiateFiles, string url, sysAsset.Callback callback) {
		RequestInfo req = new RequestInfo();
		req.type = sysAsset.Type.DOWNLOADLIST;
		req.state = sysAsset.State.DOWNLOAD;

		req.name = "download_list";
		req.version = 1;
		req.url = url;
		req.callback += callback;
		req.immidiateFiles = null;
		if (immidiateFiles != null) {
			req.immidiateFiles = new Dictionary<string, bool>();
			for (int i = 0 ; i < immidiateFiles.Length ; ++i) {
				req.immidiateFiles.Add(immidiateFiles[i], true);
			}
		}

		this.m_DownloadListRequests.Add(req);
		return req;
	}
	public RequestInfo DownloadList(string[] immidiateFiles, sysAsset.Callback callback) {
		return this.DownloadList(immidiateFiles, null, callback);
	}
	public RequestInfo DownloadList(sysAsset.Callback callback) {
		return this.DownloadList(null, null, callback);
	}

	/// <summary>
	/// Once the queue empties after a batch, EXIT fires, the speed samples are cleared and the
	/// cache is saved with force.
	/// </summary>
	bool UpdateDownload() {
		if (this.m_DownloadRequests.Count == 0) {
			if (this.m_DownloadTime > 0.0f) {
				this.OnDownloading(sysAsset.Phase.EXIT);
				this.m_DownloadTime = 0.0f;
				this.m_DownloadSizeNum = 0;
				this.m_DownloadSize = 0;
				this.SaveDownloadCache(true);
			}
			return false;
		}
		if (this.m_DownloadTime == 0.0f) {
			this.m_DownloadSizeNum = 0;
			this.m_DownloadSize = 0;
			this.m_DownloadCacheTime = 0.0f;
			this.m_DownloadCacheCount = 0;
			// If the owner refuses BEGIN, m_DownloadTime stays zero, so BEGIN is asked again next
			// frame and nothing else moves.
			if (!this.OnDownloading(sysAsset.Phase.BEGIN)) return true;
		}
		this.m_DownloadTime += Time.deltaTime;

		RequestInfo req = this.m_DownloadRequests[0];
		if (req == null) {
			this.m_DownloadRequests.RemoveAt(0);
			return true;
		}

		bool remake = false;
		do {
			remake = false;

			switch (req.state) {
				// After removing a cancelled request, the loop goes straight on to the next head
				// request in the same frame.
				case sysAsset.State.CANCEL:
					this.m_DownloadRequests.Remove(req);
					if (this.m_DownloadRequests.Count > 0) {
						req = this.m_DownloadRequests[0];
						if (req != null) remake = true;
					}
					break;
				case sysAsset.State.DOWNLOAD:		remake = this.UpdateDownload_Download(req); break;
				case sysAsset.State.DOWNLOADED:		req.state = sysAsset.State.COMPLETE; if (req.callback != null) req.callback(req, sysError.None); this.m_DownloadRequests.Remove(req); break;
				case sysAsset.State.ERROR:			remake = this.Update_Error(req); break;
			}
		} while (remake);

		// A false MAIN hook ends the frame before the END notice below.
		if (!this.OnDownloading(sysAsset.Phase.MAIN)) {
			return true;
		}

		// END fires in the frame that removes the last request, while the speed samples still
		// exist; EXIT follows on the next frame.
		if (this.m_DownloadRequests.Count == 0 && this.m_DownloadTime > 0.0f) {
			this.OnDownloading(sysAsset.Phase.END);
		}
		return true;
	}
	/// <summary>
	/// BEGIN resets progress and queues Download_Task. MAIN on error stamps the save time, tries a
	/// non-forced save and moves to the error state. END marks the request downloaded and saves the
	/// cache at most once per 60 seconds of real time.
	/// </summary>
	virtual protected bool UpdateDownload_Download(RequestInfo req) {
		switch (req.phase) {
			case sysAsset.Phase.BEGIN:
				req.progress = 0.0f;

				if (req.isCancel) {
					req.state = sysAsset.State.CANCEL;
					return true;
				}

				this.OnDownload_Begin(req);

				this.m_Task.Add(this.Download_Task(req));
				req.phase = sysAsset.Phase.MAIN;
				break;
			case sysAsset.Phase.MAIN:
				if (req.error.isError) {
					this.m_DownloadCacheTime = Time.realtimeSinceStartup;
					this.SaveDownloadCache(false);
					req.NextStateError();
					this.OnDownload_End(req);
					break;
				}

				this.OnDownload_Main(req);

				if (!this.m_Task.isBusy) {
					req.phase = sysAsset.Phase.END;
				}
				break;
			case sysAsset.Phase.END:
				req.state = sysAsset.State.DOWNLOADED;

				float outTime = Time.realtimeSinceStartup;
				// m_DownloadCacheTime is zero at batch start, so once the app has run over 60
				// seconds the first finished file tries a save; a save that writes nothing leaves
				// the time unchanged, so the next file tries again.
				if (outTime - this.m_DownloadCacheTime > 60.0f) {
					if (this.SaveDownloadCache(false)) {
						this.m_DownloadCacheTime = outTime;
					}
				}
				this.OnDownload_End(req);
				if (req.isCancel) {
					req.state = sysAsset.State.CANCEL;
				}
				return true;
		}
		return false;
	}

	/// <summary>
	/// Builds the request, downloads with a stall timeout, decodes and re-encodes files that have
	/// an ext, writes the bytes to the hashed storage path, records them in the cache, clears the
	/// file's redownload flag and adds a speed sample.
	/// </summary>
	IEnumerator Download_Task(RequestInfo req) {
		string		name = Path.GetFileNameWithoutExtension(req.name);
		string		url = req.url;
		float		totaltime = 0.0f;
		float		time = 0.0f;
		WWW			www = null;

		sysAssetLoader loader = this.m_Asset.GetLoader();
		if (loader != null) {
			loader.ClearLoadedCache(req.name);
		}

		float downloadStartTime = Time.realtimeSinceStartup;
		float downloadEndTime = downloadStartTime;

		if (req.api) {
			if (!string.IsNullOrEmpty(url)) {
				url = appNetwork.HostApi + url;
			} else {
				// An API request with no url falls back to the master path for this name.
				url = appNetwork.HostApi + "/download/masters/" + name;
			}
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/json;";
			headers["X-Session"] = appNetwork.instance.SID.ToString();

			sysDebugMenu.Log("url > " + url);
			www = new WWW(url, null, headers);
		} else {
			sysDebugMenu.Log("url > " + url);
			www = new WWW(url);
		}
		float prog = req.progress;
		while (www.error == null && !www.isDone) {
			// Adds a random fraction of the frame time, so the time-driven share creeps up
			// unevenly.
			totaltime += UnityEngine.Random.Range(0.0f, Time.deltaTime);
			time += Time.deltaTime;
			if (time >= sysAsset._TIMEOUT_COUNT) {
				req.error = sysError.Code.RESOURCES_TIMEOUT;
				req.error.subText = url;
				www.Dispose();
				yield break;
			}
			prog = req.progress;
			// 70% comes from WWW progress and 30% from totaltime capped at PROGRESS_TIME_SEC; for
			// example, 0.5 with 1.0 s gives 0.35 + 0.15 = 0.5. Progress only ever rises.
			float update_progress = www.progress * 0.7f + Mathf.Clamp(totaltime, 0.0f, PROGRESS_TIME_SEC) / PROGRESS_TIME_SEC * 0.3f;
			if (update_progress > req.progress) req.progress = update_progress;
			if (prog < req.progress) time = 0.0f;
			yield return null;
		}
		downloadEndTime = Time.realtimeSinceStartup;

		yield return null;
		if (www.error != null) {
			req.error = sysError.Code.RESOURCES_INVALIDDOWNLOAD;
			req.error.subText = url + "\n" + www.error;
			www.Dispose();
			yield break;
		}
		if (www.isDone) {
			byte[] byteArray = www.bytes;
			// Only requests with an ext (masters and stages) are decompressed, passed to
			// BinaryDecodeInterrupt and re-encoded; resources with an empty ext are stored as
			// received.
			if (!string.IsNullOrEmpty(req.ext)) {
				// When a thread manager exists, the same steps run in Thread_BinaryEncode on a
				// worker while this coroutine moves progress through the 0.7 to 1.0 range.
				if (sysThreadManager.HasInstance()) {
					ThreadObject thread_work = new ThreadObject(req.name, this.m_Asset.GetZipPass(), this.m_Asset.GetSharedKey(), byteArray);
					sysThreadManager.Job job = sysMonoSingleton<sysThreadManager>.instance.AddJob(
						"binary_encode[" + req.name + "]",
						Thread_BinaryEncode,
						thread_work
					);
					while (!job.isEnd) {
						totaltime += UnityEngine.Random.Range(0.0f, Time.deltaTime);
						float update_progress = 0.7f + Mathf.Clamp(totaltime, 0.0f, PROGRESS_TIME_SEC) / PROGRESS_TIME_SEC * 0.3f;
						if (update_progress > req.progress) req.progress = update_progress;
						yield return null;
					}
					byteArray = thread_work.out_bytes;
				} else {
					//ダウンロードしたデータがzipなら解凍する
					int tag = sysFileUtil.GetFileTag(byteArray);
					if (tag == sysFileUtil.ZIP_TAG) {
						sysFileUtil.ZipHeader zipHeader = sysFileUtil.GetZipHeader(byteArray);
						byteArray = sysZip.Decompress((zipHeader.isPass) ? this.m_Asset.GetZipPass() : null, byteArray);
					} else if ((tag & 0xFFFF0000) == sysFileUtil.GZIP_TAG) {
						byteArray = sysZip.Decompress(byteArray);
					}

					if (this.m_Asset != null) {
						byte[] decodeByte = m_Asset.BinaryDecodeInterrupt(req.name, byteArray);
						if (decodeByte != null) {
							byteArray = decodeByte;
						}
					}

					//ストレージに保存するデータの暗号化オプション
					if (byteArray != null) {
						sysFileUtil.Options	options = sysFileUtil.Options.ZIP_COMPRESS;
						byteArray = sysFileUtil.BinaryEncode(this.m_Asset.GetZipPass(), this.m_Asset.GetSharedKey(), byteArray, options);
					}
				}
			}

			//ストレージに保存
			string outputFile = sysAsset.ConvertPathToHashPath(name);
			string outputPath = sysAsset.GetLocalStoragePath(outputFile);
			sysDebugMenu.Log("output -> " + req.name + " > " + outputPath);
			string directory = Path.GetDirectoryName(outputPath);
			if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
			// A failed write records the error and stops before the cache is updated, so the file
			// still counts as stale.
			try {
				File.WriteAllBytes(outputPath, byteArray);
			} catch (Exception e) {
				req.error = sysError.Code.RESOURCES_WRITE_EXCEPTION;
				req.error.subText = e.ToString();
				www.Dispose();
				yield break;
			}
			yield return null;

			//ダウンロードキャッシュ情報に追加
			sysFileUtil.FileFormat format = sysFileUtil.GetFormat(byteArray);
			string md5 = sysHelper.CalcMd5(byteArray);
			// Read back from the file just written, so that IsReDownload can later spot outside
			// changes.
			long timestamp = sysTimerManager.GetUnixMilliSec(System.IO.File.GetLastWriteTime(outputPath));
			this.AddDownloadCache(req, format, timestamp, md5, outputFile);
			DownloadFile dlfile = this.GetDownloadFile(req.name);
			if (dlfile != null) {
				dlfile.redownload = false;
			}
			yield return null;
			req.progress = 1.0f;
		}

		www.Dispose();

		//ダウンロード速度を計算
		if(req.size > 0 && downloadEndTime > downloadStartTime)
		{
			float downloadTime = downloadEndTime - downloadStartTime;
			long sizeFromSec = (long)(req.size / downloadTime);

			m_DownloadSizeNum++;
			m_DownloadSize += sizeFromSec;
		}
	}

	/// <summary>
	/// A pending request with the same name that is not cancelled is returned instead of a new one.
	/// The callback passed in is then attached to that pending request.
	/// </summary>
	public RequestInfo DownLoad(string name, string ext, int os, long version, string url, long size, bool api, sysAsset.Callback callback) {
		for (int i = 0 ; i < this.m_DownloadRequests.Count ; ++i) {
			RequestInfo	dlreq = this.m_DownloadRequests[i];
			if (dlreq.isCancel) continue;
			if (dlreq.name != name) continue;
			dlreq.callback += callback;
			return dlreq;
		}

		RequestInfo req = new RequestInfo();
		req.type = sysAsset.Type.DOWNLOAD;
		req.state = sysAsset.State.DOWNLOAD;

		req.name = name;
		req.ext = ext;
		req.os = os;
		req.version = version;
		req.url = url;
		req.size = size;
		req.api = api;
		req.callback += callback;
		// A new request goes to the tail and runs after every earlier one; the owner is told only
		// after it is queued.
		this.m_DownloadRequests.Add(req);

		this.OnDownload_Request(req);
		return req;
	}

	/// <summary>
	/// Deduplicates by name like the overload above; an os of -2 restores ".txt", so stages are
	/// re-encoded while other files are stored as received.
	/// </summary>
	public RequestInfo DownLoad(DownloadFile dlfile, sysAsset.Callback callback) {
		for (int i = 0 ; i < this.m_DownloadRequests.Count ; ++i) {
			RequestInfo	dlreq = this.m_DownloadRequests[i];
			if (dlreq.isCancel) continue;
			if (dlreq.name != dlfile.name) continue;
			dlreq.callback += callback;
			return dlreq;
		}

		RequestInfo req = new RequestInfo();
		req.type = sysAsset.Type.DOWNLOAD;
		req.state = sysAsset.State.DOWNLOAD;

		req.name = dlfile.name;
		req.ext = (dlfile.os == -2) ? ".txt" : string.Empty;
		req.os = dlfile.os;
		req.version = dlfile.version;
		req.url = dlfile.url;
		req.size = dlfile.size;
		req.api = dlfile.api;
		req.callback += callback;
		this.m_DownloadRequests.Add(req);

		this.OnDownload_Request(req);
		return req;
	}

	/// <summary>
	/// Returns null when the name is unknown or its local copy is current.
	/// </summary>
	public RequestInfo DownloadNessesary(string name, sysAsset.Callback callback = null) {
		DownloadFile dlfile = this.GetDownloadFile(name);
		if (dlfile != null && dlfile.redownload) {
			return this.DownLoad(dlfile, callback);
		}
		return null;
	}

	/// <summary>
	/// BEGIN prints the error and notifies the owner; MAIN calls OnError_Main every frame until the
	/// request is cancelled or flagged for retry; END applies that choice. Returns false
	/// throughout, so each phase takes at least one frame.
	/// </summary>
	virtual protected bool Update_Error(RequestInfo req) {
		switch (req.phase) {
			case sysAsset.Phase.BEGIN:
				if (req.isCancel) req.state = sysAsset.State.CANCEL;
				else {
					this.OnError_Begin(req);
					req.error.Print();
					req.phase = sysAsset.Phase.MAIN;
				}
				break;
			case sysAsset.Phase.MAIN:
				if (req.isCancel || req.isRetry) {
					req.phase = sysAsset.Phase.END;
				} else {
					this.OnError_Main(req);
					break;
				}
				break;
			case sysAsset.Phase.END:
				this.OnError_End(req);
				if (req.isCancel) req.state = sysAsset.State.CANCEL;
				if (req.isRetry) req.NextStateRetry();
				break;
		}
		return false;
	}


	/// <summary>
	/// Only sets cancel flags; requests leave the queues when their state machines reach CANCEL,
	/// and true is returned while anything remains.
	/// </summary>
	public bool Cancel() {
		for (int i = 0 ; i < this.m_DownloadListRequests.Count ; ++i) {
			this.m_DownloadListRequests[i].Cancel();
		}
		for (int i = 0 ; i < this.m_DownloadRequests.Count ; ++i) {
			this.m_DownloadRequests[i].Cancel();
		}
		return (this.m_Task.isBusy || this.m_DownloadListRequests.Count > 0 || this.m_DownloadRequests.Count > 0);
	}

	public RequestInfo[] GetRequestList() {
		return this.m_DownloadRequests.ToArray();
	}

	public int GetDownloadListCount() {
		return this.m_DownloadListRequests.Count;
	}

	public int GetDownloadCount() {
		return this.m_DownloadRequests.Count;
	}

	/// <summary>
	/// Includes requests that are flagged cancelled but not yet removed.
	/// </summary>
	public long GetDownloadSize() {
		long downloadSize = 0;
		for (int i = 0 ; i < this.m_DownloadRequests.Count ; ++i) {
			RequestInfo req = this.m_DownloadRequests[i];
			downloadSize += req.size;
		}
		return downloadSize;
	}

	public float GetDownloadListTime() {
		return this.m_DownloadListTime;
	}

	public float GetDownloadTime() {
		return this.m_DownloadTime;
	}

	/// <summary>
	/// Integer division, so the fraction is dropped; samples of 500,000 and 300,000 give 400,000.
	/// With no samples it returns 0.
	/// </summary>
	public float GetDownloadSizeFromSec()
	{
		if(m_DownloadSizeNum == 0) {
			return 0;
		}

		return m_DownloadSize / m_DownloadSizeNum;
	}

	public int GetDownloadFileCount() {
		return this.m_DownloadFiles.Count;
	}

	/// <summary>
	/// Looks up the lowercased name, while AddDownloadFile stores names as given.
	/// </summary>
	public DownloadFile GetDownloadFile(string name) {
		DownloadFile dlfile = null;
		if (this.m_DownloadFiles.TryGetValue(name.ToLower(), out dlfile)) {
			return dlfile;
		}
		return null;
	}

	public DownloadFile[] GetDownloadFiles() {
		return this.m_DownloadFiles.Values.ToArray();
	}

	public DownloadFile[] GetReDownloadFiles() {
		List<DownloadFile> result = new List<DownloadFile>();
		foreach (KeyValuePair<string, DownloadFile> pair in this.m_DownloadFiles) {
			if (pair.Value.redownload) result.Add(pair.Value);
		}
		return result.ToArray();
	}

	DownloadFile AddDownloadFile(string name, int os, long version, string url, long size, bool api) {
		if (this.m_DownloadFiles.ContainsKey(name)) {
			this.m_DownloadFiles.Remove(name);
		}

		DownloadFile dlfile = new DownloadFile();
		dlfile.redownload = false;
		dlfile.name = name;
		dlfile.os = os;
		dlfile.version = version;
		dlfile.url = url;
		dlfile.size = size;
		dlfile.api = api;

		this.m_DownloadFiles.Add(name, dlfile);
		return dlfile;
	}

	/// <summary>
	/// Total listed size of every file flagged for redownload.
	/// </summary>
	public long GetReDownloadSize() {
		long size = 0;
		foreach (KeyValuePair<string, DownloadFile> pair in this.m_DownloadFiles) {
			if (pair.Value.redownload) size += pair.Value.size;
		}
		return size;
	}

	public bool HasReDownloadFile() {
		foreach (KeyValuePair<string, DownloadFile> pair in this.m_DownloadFiles) {
			if (pair.Value.redownload) return true;
		}
		return false;
	}

	public DownloadCache[] GetCacheList() {
		if (this.m_DownloadCache == null) return null;
		return this.m_DownloadCache.Values.ToArray();
	}

	public DownloadCache GetDownloadCache(string name) {
		if (this.m_DownloadCache == null) return null;
		if (this.m_DownloadCache.ContainsKey(name)) return this.m_DownloadCache[name];
		return null;
	}

	/// <summary>
	/// Linear scan returning the first record whose stored path ends in this file name.
	/// </summary>
	public DownloadCache GetDownloadCacheFromFileName(string name) {
		if (this.m_DownloadCache == null) return null;
		foreach (KeyValuePair<string, DownloadCache> pair in this.m_DownloadCache) {
			if (Path.GetFileName(pair.Value.path) == name) return pair.Value;
		}

		return null;
	}

	/// <summary>
	/// Both branches write the same fields; an existing record is updated in place, which leaves
	/// the entry count unchanged.
	/// </summary>
	public void AddDownloadCache(RequestInfo req, sysFileUtil.FileFormat format, long timestamp, string md5, string output) {
		if (this.m_DownloadCache == null) this.m_DownloadCache = new Dictionary<string, DownloadCache>();

		DownloadCache cache = this.GetDownloadCache(req.name);
		if (cache == null) {
			cache = new DownloadCache();
			cache.timestamp = timestamp;
			cache.format = (int)format;
			cache.path = output;
			cache.name = req.name;
			cache.version = req.version;
			cache.url = req.url;
			cache.size = req.size;
			cache.api = req.api;
			cache.md5 = md5;
			this.m_DownloadCache[req.name] = cache;
		} else {
			cache.timestamp = timestamp;
			cache.format = (int)format;
			cache.path = output;
			cache.name = req.name;
			cache.version = req.version;
			cache.url = req.url;
			cache.size = req.size;
			cache.api = req.api;
			cache.md5 = md5;
		}
	}
	/// <summary>
	/// Drops every record and clears Unity's cache; the forced save then stores an object with no
	/// entries.
	/// </summary>
	public void RemoveDownloadCache() {
		if (this.m_DownloadCache != null) this.m_DownloadCache = null;
		if (Caching.ready) Caching.CleanCache();
		this.SaveDownloadCache(true);
	}
	/// <summary>
	/// Removes only the record, not the file; IsReDownload then treats the name as missing and
	/// downloads it again.
	/// </summary>
	public void RemoveDownloadCache(RequestInfo req, bool cacheClear) {
		if (this.m_DownloadCache == null) return;

		if (this.m_DownloadCache.ContainsKey(req.name)) this.m_DownloadCache.Remove(req.name);
		if (cacheClear && Caching.ready) Caching.CleanCache();
		this.SaveDownloadCache(true);
	}
	public void RemoveDownloadCache(string name, bool cacheClear = false) {
		if (this.m_DownloadCache == null) return;

		if (this.m_DownloadCache.ContainsKey(name)) this.m_DownloadCache.Remove(name);
		if (cacheClear && Caching.ready) Caching.CleanCache();
		this.SaveDownloadCache(true);
	}

	/// <summary>
	/// A non-forced save writes nothing if the cache is null or its count matches the last save, so
	/// updating an existing record in place is saved only by a forced save or a later count change.
	/// Returns true when data was written.
	/// </summary>
	public bool SaveDownloadCache(bool force) {
		if (!force) {
			if (this.m_DownloadCache == null) return false;
			if (this.m_DownloadCacheCount == this.m_DownloadCache.Count) return false;
		}

		IDictionary jsonDic = new Dictionary<string, object>();
		IList jsonArray = new List<object>();

		if (this.m_DownloadCache != null) {
			foreach (KeyValuePair<string, DownloadCache> pair in this.m_DownloadCache) {
				IDictionary element = new Dictionary<string, object>();
				element.Add("timestamp",	pair.Value.timestamp);
				element.Add("format",		pair.Value.format);
				element.Add("path",			pair.Value.path);
				element.Add("name",			pair.Value.name);
				element.Add("version",		pair.Value.version);
				element.Add("url",			pair.Value.url);
				element.Add("size",			pair.Value.size);
				element.Add("api",			pair.Value.api);
				element.Add("md5",			pair.Value.md5);
				jsonArray.Add(element);
			}

			jsonDic.Add("ver", sysAsset._DOWNLOAD_VER);
			jsonDic.Add("host", this.GetDownloadCacheVersion());
			jsonDic.Add("array", jsonArray);

			this.m_DownloadCacheCount = this.m_DownloadCache.Count;
		}

		sysSecurityPlayerPrefs.SetEncrypt(sysAsset._DOWNLOAD_KEY, MiniJSONUtil.Print(jsonDic, false));

		sysSecurityPlayerPrefs.Save();
		return true;
	}

	/// <summary>
	/// Reads the encrypted JSON and discards it if "host" is present and differs from
	/// appNetwork.SERVER_URL_API_DEV, or if "ver" differs. Records are keyed by name, so a later
	/// duplicate overwrites an earlier one.
	/// </summary>
	void LoadDownloadCache() {
		string data = sysSecurityPlayerPrefs.GetEncrypt(sysAsset._DOWNLOAD_KEY, string.Empty);
		if (!string.IsNullOrEmpty(data)) {
			this.m_DownloadCache = new Dictionary<string, DownloadCache>();

			if (!string.IsNullOrEmpty(data)) {
				IDictionary jsonDic = (IDictionary)Json.Deserialize(data);
				if (jsonDic.Contains("host") && MiniJSONUtil.GetSafeString(jsonDic, "host") != appNetwork.SERVER_URL_API_DEV) {
					this.m_DownloadCache.Clear();
					return;
				}
				if (MiniJSONUtil.GetSafeString(jsonDic, "ver") != sysAsset._DOWNLOAD_VER) {
					this.m_DownloadCache.Clear();
					return;
				}
				IList jsonArray = MiniJSONUtil.GetList(jsonDic, "array");
				if (jsonArray != null && jsonArray.Count > 0) {
					for (int i = 0 ; i < jsonArray.Count ; ++i) {
						IDictionary element = MiniJSONUtil.GetDictionary(jsonArray, i);
						if (element != null) {
							DownloadCache cache = new DownloadCache();
							cache.timestamp	= MiniJSONUtil.GetSafeLong(element, "timestamp");
							cache.format	= MiniJSONUtil.GetSafeInt(element, "format");
							cache.path		= MiniJSONUtil.GetSafeString(element, "path");
							cache.name		= MiniJSONUtil.GetSafeString(element, "name");
							cache.version	= MiniJSONUtil.GetSafeLong(element, "version");
							cache.url		= MiniJSONUtil.GetSafeString(element, "url");
							cache.size		= MiniJSONUtil.GetSafeLong(element, "size");
							cache.api		= MiniJSONUtil.GetSafeBool(element, "api");
							cache.md5		= MiniJSONUtil.GetSafeString(element, "md5");
							this.m_DownloadCache[cache.name] = cache;
						}
					}
				}
			}
		}

		// With nothing usable loaded, the stored key is deleted and Unity's cache is cleared.
		if (this.m_DownloadCache == null || this.m_DownloadCache.Count == 0) {
			sysSecurityPlayerPrefs.DeleteKey(sysAsset._DOWNLOAD_KEY);
			sysSecurityPlayerPrefs.Save();
			Caching.CleanCache();
		}
	}


	public bool IsNeedToDownload(string name) {
		DownloadFile dlfile = this.GetDownloadFile(name);
		if (dlfile != null) {
			if (dlfile.redownload) return true;
		}
		return false;
	}

	/// <summary>
	/// Also reports busy while the asset system is locked.
	/// </summary>
	public bool IsBusy() {
		if (sysAsset.IsSystemLock()) return true;

		return (this.m_Task.isBusy || this.m_DownloadListRequests.Count > 0 || this.m_DownloadRequests.Count > 0);
	}


	/// <summary>
	/// Runs on a worker thread and uses only the work object and m_Asset; it repeats the
	/// main-thread branch of Download_Task so that both paths store the same bytes.
	/// </summary>
	void Thread_BinaryEncode(sysThreadManager.Job job) {
		ThreadObject work = job.work as ThreadObject;
		if (work == null) return;

		byte[] byteArray = work.in_bytes;
		//ダウンロードしたデータがzipなら解凍する
		int tag = sysFileUtil.GetFileTag(byteArray);
		if (tag == sysFileUtil.ZIP_TAG) {
			sysFileUtil.ZipHeader zipHeader = sysFileUtil.GetZipHeader(byteArray);
			byteArray = sysZip.Decompress((zipHeader.isPass) ? work.pass : null, byteArray);
		} else if ((tag & 0xFFFF0000) == sysFileUtil.GZIP_TAG) {
			byteArray = sysZip.Decompress(byteArray);
		}

		//アセットの復号コールバック(作成したアセットバンドルに合わせて実装する)
		if (this.m_Asset != null) {
			byte[] decodeByte = m_Asset.BinaryDecodeInterrupt(work.name, byteArray);
			if (decodeByte != null) {
				byteArray = decodeByte;
			}
		}

		//ストレージに保存するデータの暗号化オプション
		if (byteArray != null) {
			sysFileUtil.Options	options = sysFileUtil.Options.ZIP_COMPRESS;
			work.out_bytes = sysFileUtil.BinaryEncode(work.pass, work.security, byteArray, options);
		}
	}

	/// <summary>
	/// Forwards to the owner; with no owner this gate returns true so the queue keeps moving.
	/// </summary>
	virtual protected bool OnDownloadingList(sysAsset.Phase phase) {
		if (this.m_Asset != null) {
			return this.m_Asset.OnDownloadingList(phase);
		}
		return true;
	}
	virtual protected void OnDownloadList_Begin(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnDownloadList_Begin(req);
		}
	}
	virtual protected void OnDownloadList_Main(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnDownloadList_Main(req);
		}
	}
	virtual protected void OnDownloadList_End(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnDownloadList_End(req);
		}
	}

	/// <summary>
	/// Same gate for the file queue; false from the owner holds the queue in place.
	/// </summary>
	virtual protected bool OnDownloading(sysAsset.Phase phase) {
		if (this.m_Asset != null) {
			return this.m_Asset.OnDownloading(phase);
		}
		return true;
	}
	virtual protected void OnDownload_Request(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnDownload_Request(req);
		}
	}
	virtual protected void OnDownload_Begin(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnDownload_Begin(req);
		}
	}
	virtual protected void OnDownload_Main(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnDownload_Main(req);
		}
	}
	virtual protected void OnDownload_End(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnDownload_End(req);
		}
	}
	virtual protected void OnError_Begin(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnError_Begin(req);
		}
	}
	virtual protected void OnError_Main(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnError_Main(req);
		}
	}
	virtual protected void OnError_End(RequestInfo req) {
		if (this.m_Asset != null) {
			this.m_Asset.OnError_End(req);
		}
	}
}

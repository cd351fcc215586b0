/*
 * Application-side asset manager on top of sysAsset, exposed as a lazily found or created
 * singleton. It supplies the build mode, platform folders, zip password and binary key, and starts
 * full, listed or retry downloads. Progress is built from the downloader callbacks:
 * OnDownload_Request counts files into m_DownloadMax, OnDownload_Begin clears cached tables for
 * that file, OnDownload_Main and OnDownload_End advance m_DownloadSub and m_DownloadNum, and
 * OnDownloading drives the progress window through BEGIN, MAIN, END and EXIT. Some downloaded
 * binaries are re-encoded in BinaryDecodeInterrupt. Errors open a retry or back-to-title dialog,
 * and a failed load also deletes its cached and stored file.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using ObjExtends;

[AddComponentMenu("Scripts/Application/File/appAsset")]
public class appAsset : sysAsset
{
	/// <summary>
	/// Built on the first GetZipPass call from the native zip key and reused after that.
	/// </summary>
	private sysCipher m_ZipCipher = null;
	private sysCipher.SharedKey m_SharedKey = null;
	/// <summary>
	/// Set to false when BEGIN creates a progress window and to true once that window's opened
	/// event fires; OnDownloading returns it for later phases.
	/// </summary>
	private bool m_DownloadStart = false;
	/// <summary>
	/// Progress of the file in flight, taken from req.progress; it only rises within a file and is
	/// reset when a file begins or completes.
	/// </summary>
	private float m_DownloadSub = 0f;
	/// <summary>
	/// Number of files that finished without error in the current batch.
	/// </summary>
	private float m_DownloadNum = 0f;
	/// <summary>
	/// Number of files requested in the batch; incremented per request and zeroed only at EXIT.
	/// </summary>
	private int m_DownloadMax = 0;
	/// <summary>
	/// Percentage shown in the window, eased toward the real rate by UpdateDownloadValue.
	/// </summary>
	private float m_DownloadRate = 0f;
	/// <summary>
	/// When true, BEGIN opens the "simple" window instead of "default"; it becomes true after any
	/// scene load.
	/// </summary>
	private bool m_SimpleDownload = false;

	//--------------------------------------------------------------------------------
	//	インスタンス.
	//--------------------------------------------------------------------------------
	private static appAsset m_Instance = null;

	/// <summary>
	/// Returns the cached component, else one found in the scene, else one on a newly created
	/// object; if that object lacks the component it logs, quits and returns null.
	/// </summary>
	public static appAsset instance
	{
		get
		{
			if(m_Instance == null)
			{
				// Find main class.
				m_Instance = GameObject.FindObjectOfType(typeof(appAsset)) as appAsset;

				// main not found.
				if(m_Instance == null)
				{
					GameObject obj = sysMonoSingletonUtil.CreateObject(typeof(appAsset));
					if(obj != null)
					{
						// Get function by script
						m_Instance = obj.GetComponent<appAsset>();
						if(m_Instance == null)
						{
							Debug.LogError("Non component > " + "Singleton/" + "appAsset");
							Application.Quit();
							return m_Instance;
						}
					}
				}
			}
			return m_Instance;
		}
	}

	/// <summary>
	/// These read m_Instance directly, so instance must already have been resolved or they throw on
	/// null.
	/// </summary>
	public static sysAssetDownloader downloader { get { return m_Instance.GetDownloader(); } }
	public static sysAssetLoader loader { get { return m_Instance.GetLoader(); } }

	/// <summary>
	/// Does not trigger the lazy search or creation done by instance.
	/// </summary>
	public static bool HasInstance()
	{
		return m_Instance != null;
	}

	public override void OnSceneLoaded(int level)
	{
		base.OnSceneLoaded(level);
		// ゲーム開始じゃ無いし次回はシンプルな進行状況にしとく.
		m_SimpleDownload = true;
	}

	public override void Initialize()
	{
		// Repeat calls are ignored once the base class reports initialization.
		if(isInitialized) return;

		base.Initialize();

		// Caps Unity's asset bundle cache, in bytes.
		Caching.maximumAvailableDiskSpace = 209715200L;
		// The loader's safe behaviour is disabled whenever the player's safe mode is off.
		loader.SetSafeDisable(!appPlayerPrefs.GetSafeMode());
	}

	protected override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// ビルドモード取得.
	/// </summary>
	/// <returns></returns>
	public override string GetBuildMode()
	{
		// Checks run in order and the first substring found wins; a host containing none of them
		// counts as production.
		if(appNetwork.HostApi.IndexOf("api.unstable") != -1) return "unstable";
		if(appNetwork.HostApi.IndexOf("api.debug") != -1) return "debug";
		if(appNetwork.HostApi.IndexOf("api.am") != -1) return "am";
		if(appNetwork.HostApi.IndexOf("api.hotfix") != -1) return "hotfix";
		if(appNetwork.HostApi.IndexOf("api.external") != -1) return "external";
		if(appNetwork.HostApi.IndexOf("api.staging") != -1) return "staging";
		return "production";
	}

	/// <summary>
	/// プラットフォーム収納ディレクトリ取得.
	/// </summary>
	/// <returns></returns>
	public override string GetPlatformDirectory(int os)
	{
		// Codes 0 to 3 map to folders; any other code gives an empty string.
		if(os == 0) return "common/";
		if(os == 1) return "android/";
		if(os == 2) return "ios/";
		if(os == 3) return "windows/";
		return string.Empty;
	}

	//ZIPファイルから取得するバージョン指定用ダウンロード URLドメイン取得.
	public override string GetDownloadCacheVersion()
	{
		return appNetwork.SERVER_URL_API_DEV;
	}

	public override string GetZipPass()
	{
		// Zipパスワードの解読.
		if(m_ZipCipher == null)
		{
			// The cipher is built once; decryption still runs on every call.
			m_ZipCipher = new sysCipher(sysCipher.CreateSharedKey(appNativeUtil.GetZipKey()));
		}

		return m_ZipCipher.DecryptRijndael(appNativeUtil.GetZipPass());
	}

    /// <summary>
    /// バイナリ暗号化キー取得.
    /// </summary>
    /// <returns></returns>
    public override sysCipher.SharedKey GetSharedKey()
    {
		// バイナリ暗号化キーの生成.
		if(m_SharedKey == null)
		{
			// Created on first request and returned unchanged afterwards.
			m_SharedKey = sysCipher.CreateSharedKey(appNativeUtil.GetAssetKey());
		}
		return m_SharedKey;
    }

	public void SetSimpleDownload(bool value) { m_SimpleDownload = value; }

	//-----------------------------------------------.
	//アセットダウンロード開始.
	//-----------------------------------------------.
	// 全ダウンロード
	public void StartDownloadAll()
	{
		if(m_Downloader != null)
		{
			// Passes no name list, unlike StartDownload.
			m_Downloader.DownloadList(null);
		}
	}

	// リスト限定ダウンロード
	public void StartDownload()
	{
		if(m_Downloader != null)
		{
			// Fixed set of bundles for the limited download.
			string[] list = new string[]{
				"pack_messages", "pack_tips", "pack_settings", "pack_bosssettings", "pack_projectile",
				"se_all", "voice_all", "shader", "atlas_information", "atlas_infoimage"
			};
			m_Downloader.DownloadList(list, null);
		}
	}

	// リストエラー再ダウンロード
	public void StartReDownload()
	{
		if(m_Downloader != null)
		{
			// Each file the downloader reports for retry is requested again; a null list means
			// nothing is retried.
			sysAssetDownloader.DownloadFile[] list = m_Downloader.GetReDownloadFiles();
			if(list != null)
			{
				for(int i = 0;i < list.Length;i++)
				{
					m_Downloader.DownLoad(list[i], null);
				}
			}
		}
	}

	//-----------------------------------------------.
	//デコードに割り込んでダウンロードしたバイナリを直接書き換える.
	//-----------------------------------------------.
	public override byte[] BinaryDecodeInterrupt(string name, byte[] byteArray)
	{
		// Names matching no branch return null.
		byte[] binary = null;

		// Names starting with "stage_" are read as UTF-8 text and turned into dictionary binary.
		if(name.IndexOf("stage_") == 0)
		{
			MemoryStream ms = new MemoryStream(byteArray);

			StreamReader sr = new StreamReader(ms, Encoding.UTF8);
			string strText = sr.ReadToEnd();
			sr.Close();

			binary = ArrayUtil.DictionaryBynaryEncode(strText);
		}
		else if(name == "exp_tbl")
		{
			// Each table is re-encoded from the downloaded bytes, then its in-memory cache is
			// cleared.
			binary = appExpParam.BinaryEncode(byteArray);
			appExpParam.Clear();
		}
		else if(name == "abilities")
		{
			binary = appAbilityParam.BinaryEncode(byteArray);
			appAbilityParam.Clear();
		}
		else if(name == "charas")
		{
			binary = appCharaParam.BinaryEncodeParam(byteArray);
			appCharaParam.Clear();
		}
		else if(name == "bosses")
		{
			binary = appBossParam.BinaryEncodeParam(byteArray);
			appBossParam.Clear();
		}
		else if(name == "gimmicks")
		{
			binary = appGimmickParam.BinaryEncodeParam(byteArray);
			appGimmickParam.Clear();
		}
		else if(name == "stages")
		{
			binary = appStageParam.BinaryEncode(byteArray);
			appStageParam.Clear();
		}
		return binary;
	}

	//-----------------------------------------------.
	//ダウンロードリスト開始.
	//-----------------------------------------------.
	public override void OnDownloadList_Begin(IRequestInfo req)
	{
		sysDebugMenu.Log("OnDownloadList_Begin > " + req.name);
		// Any earlier loading window is removed before the file check window opens.
		NGUILoading.DisactivateDestroy();
		NGUILoading.Create("filechk", true);
		if(NGUILoading.instance.background != null){
			NGUILoading.instance.background.valueList.SetField("msg", "ファイルチェック中");
		}
	}
	public override void OnDownloadList_Main(IRequestInfo req) { }
	/// <summary>
	/// When at least one file was downloaded, the common bundle is released, and in safe mode a
	/// garbage collection is forced.
	/// </summary>
	public override void OnDownloadList_End(IRequestInfo req)
	{
		sysDebugMenu.Log("OnDownloadList_End > " + req.name);
		if(NGUILoading.HasInstance())
		{
			NGUILoading.DisactivateDestroy();
		}
		// なんか保持しか無いとgcでは消えないっぽい.
		if(m_Downloader.GetDownloadCount() > 0)
		{
			appCommon.instance.ClearCommonBundle();
			if(appPlayerPrefs.GetSafeMode())
			{
				GC.Collect();
			}
		}
	}

	/// <summary>
	/// ダウンロード値更新.
	/// </summary>
	private void UpdateDownloadValue(bool leap)
	{
		NGUIWindowBase win = NGUIDownloading.GetCurrentWindow();
		if(win != null)
		{
			// Files done plus the current file's fraction over the total: 3 done, 0.5 through the
			// fourth, 10 in total gives 0.35. With m_DownloadMax at zero, float division gives NaN
			// or infinity.
			float rate = (m_DownloadNum + m_DownloadSub)/m_DownloadMax;
			// ゲージ.
			GameObject gauge = win.valueList.GetFieldGameObject("gauge");
			if(gauge != null)
			{
				UISprite g = gauge.GetComponent<UISprite>();
				if(g != null){ g.fillAmount = rate; }
			}
			gauge = win.valueList.GetFieldGameObject("gauge_sub");
			if(gauge != null)
			{
				UISprite g = gauge.GetComponent<UISprite>();
				// The sub gauge shows only the current file's fraction.
				if(g != null){ g.fillAmount = m_DownloadSub; }
			}

			rate *= 100f;
			float dif = (float)(rate - m_DownloadRate);
			
			// Without leap, or within 0.1 points, the shown rate snaps to the real one. A gap over
			// 10 jumps, over 5 closes 10%, otherwise 2.5%: shown 40 and real 47 gives 40.7, and
			// real 42 gives 40.05. A negative gap also closes by 2.5%.
			if(!leap || Mathf.Abs(dif) < 0.1f)
			{
				m_DownloadRate = rate;
			}
			else if(dif > 10f)
			{
				m_DownloadRate += dif;
			}
			else if(dif > 5f)
			{
				m_DownloadRate += dif*0.1f;
			}
			else
			{
				m_DownloadRate += dif*0.025f;
			}

			// 進行率.
			win.valueList.SetField("rate", m_DownloadRate.ToString("0.00") + "%");
		}
	}

	//-----------------------------------------------.
	//ファイルダウンロード開始.
	//-----------------------------------------------.
	/// <summary>
	/// ダウンロード進行表示中.
	/// </summary>
	public override bool OnDownloading(sysAsset.Phase phase)
	{
		// BEGIN always returns true; the other phases return whether the window has opened.
		switch(phase)
		{
		case Phase.BEGIN:
			{
				sysDebugMenu.LogWarning("OnDownloading start > " + m_DownloadMax);
				if(m_SimpleDownload) NGUIDownloading.Create("simple", true);
				else NGUIDownloading.Create("default", true);
				if(NGUIDownloading.GetCurrentWindow() != null)
				{
					// Cleared before the opened handler is added, so it is true only once this
					// window has opened.
					m_DownloadStart = false;
					NGUIDownloading.GetCurrentWindow().AddEvent(NGUIWindowBase.EVENT_OPENED,
						delegate(NGUIWindowBase.EventDesc desc)
						{
							m_DownloadStart = true;
						}
					);
				}
				OpenTipsForDownloading();
				// m_DownloadMax is not reset here because the requests already counted it.
				m_DownloadNum = 0f;
				m_DownloadSub = 0f;
				m_DownloadRate = 0f;
				UpdateDownloadValue(true);
			}	return true;
		case Phase.MAIN:
			{
				UpdateDownloadValue(true);
			}	break;
		case Phase.END:
			{
				// Forces the totals to complete and updates without easing so the shown value
				// snaps.
				m_DownloadNum = m_DownloadMax;
				m_DownloadRate = 100;
				UpdateDownloadValue(false);
				sysDebugMenu.LogWarning("OnDownloading end");
			}	break;
		case Phase.EXIT:
			{
				// Closes the window and tips and zeroes every counter, including the total, so the
				// next batch counts afresh.
				NGUIDownloading.DisactivateDestroy();
				appTipsManager.CloseDeactivate();
				m_DownloadNum = 0f;
				m_DownloadSub = 0f;
				m_DownloadMax = 0;
				m_DownloadRate = 0f;
				sysDebugMenu.LogWarning("OnDownloading exit");
			}	break;
		}
		return m_DownloadStart;
	}

	//ファイルのダウンロードリクエスト発生.
	public override void OnDownload_Request(IRequestInfo req)
	{
		sysDebugMenu.LogWarning("OnDownload_Request > " + req.name);
		m_DownloadMax++;
	}

	//ファイルのダウンロード開始.
	public override void OnDownload_Begin(IRequestInfo req)
	{
		sysDebugMenu.Log("OnDownload_Begin > " + req.name);
		
		// ダウンロード前にデータ初期化しておく.
		// 音.
		if(req.name == "se_all")
		{
			// Before a file downloads, the cache it replaces is cleared; several names share one
			// table, pack_settings clears three, and unlisted names clear nothing.
			appSoundManager.instance.ClearSeBundle();
		}
		// ボイス.
		else if(req.name == "voice_all")
		{
			appSoundManager.instance.ClearVoiceBundle();
		}
		// メッセージ.
		else if(req.name == "pack_messages")
		{
			appMessageParam.Clear();
		}
		// キャラステータス.
		else if(req.name == "charas")
		{
			appCharaParam.Clear();
		}
		// ギミック.
		else if(req.name == "gimmicks")
		{
			appGimmickParam.Clear();
		}
		// 設定.  
		else if(req.name == "pack_settings")
		{
			appCharaParam.Clear();
			appGimmickParam.Clear();
			appWeatherParam.Clear();
		}
		// ボス設定.
		else if(req.name == "bosses" || req.name == "pack_bosssettings")
		{
			appBossParam.Clear();
		}
		// 飛び道具設定.
		else if(req.name == "pack_projectile")
		{
			appProjectileParam.Clear();
		}
		// ステージ.
		else if (req.name == "stages") {
			appStageParam.Clear();
		}
		// プレイヤーランク.
		else if (req.name == "player_rank") {
			appPlayerParam.Clear();
		}
		// レアリティ定数.
		else if(req.name == "rarity_tbl") {
			appRarityParam.Clear();
		}
		// 課金商品.
		else if(req.name == "billing_products") {
			appProductParam.Clear();
		}
		// ボムエフェクト.
		else if(req.name == "bomb_effects") {
			appBombEffectParam.Clear();
		}
		// アイテム設定.
		else if(req.name == "quest_item_effects"
		   || req.name == "quest_items"
		   || req.name == "buildup_items"
		   || req.name == "evolution_items"
		   || req.name == "ticket_items") {
			appItemParam.Clear();
		}
		// スコア設定.
		else if (req.name == "scores") {
			appScoreParam.Clear();
		}
		// 実績設定.
		else if (req.name == "achievements") {
			appAchievementParam.Clear();
		}
		// コレクション設定.
		else if (req.name == "collections") {
			appCollectionParam.Clear();
		}
		// 王冠設定.
		else if (req.name == "crowns") {
			appCrownParam.Clear();
		}
		// Each file starts its sub progress from zero.
		m_DownloadSub = 0f;
	}
	
	//ファイルのダウンロード中.
	public override void OnDownload_Main(IRequestInfo req)
	{
		// Only larger values are kept, so the sub gauge never moves back within a file.
		if(m_DownloadSub < req.progress) { m_DownloadSub = req.progress; }
	}
	
	//ファイルのダウンロード終了.
	public override void OnDownload_End(IRequestInfo req)
	{
		sysDebugMenu.Log("OnDownload_End > " + req.name);
		// A failed file neither counts as done nor resets its sub progress.
		if(!req.isError) 
		{
			m_DownloadNum++;
			m_DownloadSub = 0f;
		}
	}

	//ダウンロード時の共通エラー.
	public override void OnError_Begin(IRequestInfo _req)
	{
		base.OnError_Begin(_req);
		appTipsManager.CloseDeactivate();
		// A busy downloader means a download failed; otherwise a load failed.
		if(downloader.IsBusy() == true)
		{
			m_DownloadSub = 0f;
			// Only whole files count: 4 of 10 done gives 40, shown without easing.
			m_DownloadRate = (float)m_DownloadNum/(float)m_DownloadMax * 100;
			UpdateDownloadValue(false);
			// Retry reissues the same request and reopens tips; the other choice pushes the title
			// scene.
			NGUIWindowBase win = appSystemWindow.CreateErrorRetry("download_retry", _req.error.subText,
				// リトライ.
				delegate()
				{
					_req.Retry();
					OpenTipsForDownloading();
				},
				// タイトルシーンに戻る.
				delegate()
				{
					sysSceneManager.instance.current.PushScene("title", true);
				});
			if(win != null)
			{
				sysAssetDownloader.RequestInfo req = _req as sysAssetDownloader.RequestInfo;
				if(req != null)
				{
					// For downloader requests the title adds the error code and the file name of
					// the hashed path.
					string name = sysAsset.ConvertPathToHashPath(req.name);
					win.valueList.SetField("Title",	req.error.codeText  + "(" + (int)req.error.code + "-" + Path.GetFileNameWithoutExtension(name) +")");
				}
				else
				{
					win.valueList.SetField("Title", _req.error.codeText  + "(" + (int)_req.error.code +")");
				}
			}
		}
		else
		{
			// ロードリクエスト.
			sysAssetLoader.RequestInfo req = _req as sysAssetLoader.RequestInfo;
			// ロードリクエストでダウンロードしたのにロードに失敗した場合.
			if(m_Downloader != null && req != null && req.download != null)
			{
				// ダウンロードキャッシュを消して強制的にダウンロードからやり直し.
				m_Downloader.RemoveDownloadCache(req.download.name, true);
				// ROMのファイルも破壊する.
				string destination = sysAsset.GetLocalStoragePath(req.download.path);
				// Removing both the cached download and the stored file forces the next attempt to
				// download again.
				if(File.Exists(destination))
				{
					File.Delete(destination);
				}
			}
			// A load failure offers only a return to the title scene.
			NGUIWindowBase win = appSystemWindow.CreateErrorOk("load_ok", string.Empty,
				// タイトルシーンに戻る.
				delegate()
				{
					sysSceneManager.instance.current.PushScene("title", true);
				});
			if(win != null)
			{
				if(req != null && req.download != null)
				{
					win.valueList.SetField("Title",	req.error.codeText  + "(" + (int)req.error.code + "-" + Path.GetFileNameWithoutExtension(req.download.path) +")");
				}
				else
				{
					win.valueList.SetField("Title", _req.error.codeText  + "(" + (int)_req.error.code +")");
				}
			}
		}
	}
	public override void OnError_Main(IRequestInfo req) { }
	public override void OnError_End(IRequestInfo req) { }
	
	//-----------------------------------------------.
	//Private Method.
	//-----------------------------------------------.
	/// <summary>
	/// ダウンロード時のTips.
	/// </summary>
	protected void OpenTipsForDownloading()
	{
		NGUIWindowBase win = NGUIDownloading.GetCurrentWindow();
		if(win == null) return;
		// Tips are shown only with a downloading window open that has no "simple" field.
		if(win.valueList.HasField("simple")) return;

		appTipsManager.ActivateRequestParam arg = new appTipsManager.ActivateRequestParam();
		arg.ActiveButtonNext = true;
		arg.ActiveButtonPrev = true;
		// The first download shows tips for that case in order; later downloads pick them at
		// random.
		if(appPlayerPrefs.IsFirstDownload())
			appTipsManager.CreateAndActive(appTipsParam.DispType.FIRST_DOWNLOAD, appTipsManager.TipsWindowType.MEDIUM_WINDOW, arg, true);
		else
		{
			arg.IsRandom = true;
			appTipsManager.CreateAndActive(appTipsParam.DispType.ADD_DOWNLOAD, appTipsManager.TipsWindowType.MEDIUM_WINDOW, arg, true);
		}
	}
}

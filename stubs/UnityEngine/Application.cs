// Stand-in for UnityEngine.Application: paths, platform data, OpenURL (logged), Quit and scene loading by name.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public enum SystemLanguage
	{
		English = 10,
		Japanese = 22,
		Unknown = 42,
	}

	public sealed class Application
	{
		static string s_PersistentDataPath;
		static string s_TemporaryCachePath;

		/// <summary>From UNITY_PERSISTENT_DATA_PATH; default: "PersistentData" beside the build. Created when first asked.</summary>
		public static string persistentDataPath
		{
			get
			{
				if( s_PersistentDataPath == null )
				{
					string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
					if( string.IsNullOrEmpty(p) ) p = Path.Combine(AppContext.BaseDirectory, "PersistentData");
					s_PersistentDataPath = Path.GetFullPath(p).TrimEnd('/', '\\');
					Directory.CreateDirectory(s_PersistentDataPath);
				}
				return s_PersistentDataPath;
			}
		}

		/// <summary>From UNITY_TEMPORARY_CACHE_PATH; default: "TemporaryCache" beside the build.</summary>
		public static string temporaryCachePath
		{
			get
			{
				if( s_TemporaryCachePath == null )
				{
					string p = Environment.GetEnvironmentVariable("UNITY_TEMPORARY_CACHE_PATH");
					if( string.IsNullOrEmpty(p) ) p = Path.Combine(AppContext.BaseDirectory, "TemporaryCache");
					s_TemporaryCachePath = Path.GetFullPath(p).TrimEnd('/', '\\');
					Directory.CreateDirectory(s_TemporaryCachePath);
				}
				return s_TemporaryCachePath;
			}
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		/// <summary>
		/// A fixed, writable field that stays Android whatever machine runs the code, unlike Unity,
		/// where platform is read-only and reports the running platform.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
		/// <summary>
		/// A fixed, writable value here, unlike Unity, where version is read-only and comes from
		/// the player settings.
		/// </summary>
		public static string version = "1.0.0";
		public static string bundleIdentifier = "jp.standin.game";
		public static string identifier { get { return bundleIdentifier; } }

		/// <summary>
		/// Always true in this stub, unlike Unity, where it is false in the editor outside play
		/// mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; }

		/// <summary>Nothing is opened: the address is logged.</summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		/// <summary>Sends OnApplicationQuit; the runner sees EngineHost.quitRequested.</summary>
		public static void Quit()
		{
			if( EngineHost.quitRequested ) return;
			EngineHost.quitRequested = true;
			EngineHost.SendApplicationQuit();
		}

		// ---- scenes ----

		public static string loadedLevelName { get { return EngineHost.s_LoadedLevelName; } }
		public static int loadedLevel { get { return EngineHost.s_LoadedLevel; } }
		public static int levelCount { get { return EngineHost.SceneCount; } }
		public static bool isLoadingLevel { get { return EngineHost.isLoadingLevel; } }

		public static void LoadLevel(string name) { EngineHost.RequestScene(name, false); }
		public static void LoadLevel(int index) { EngineHost.RequestScene(EngineHost.SceneName(index), false); }
	}
}

// Stand-in for UnityEngine.Caching: the download cache of WWW.LoadFromCacheOrDownload, a folder under temporaryCachePath.
using System.IO;

namespace UnityEngine
{
	public sealed class Caching
	{
		internal static string CacheFolder { get { return Path.Combine(Application.temporaryCachePath, "WWWCache"); } }

		/// <summary>
		/// Always true here; Unity's can read false.
		/// </summary>
		public static bool ready { get { return true; } }
		public static bool enabled { get; set; }
		public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;

		public static long spaceOccupied
		{
			get
			{
				if( !Directory.Exists(CacheFolder) ) return 0;
				long n = 0;
				foreach( string f in Directory.GetFiles(CacheFolder) ) n += new FileInfo(f).Length;
				return n;
			}
		}

		public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }

		public static bool CleanCache()
		{
			if( Directory.Exists(CacheFolder) ) Directory.Delete(CacheFolder, true);
			return true;
		}
	}
}

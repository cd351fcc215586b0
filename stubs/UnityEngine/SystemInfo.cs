// Stand-in for UnityEngine.SystemInfo: fixed device facts; the device id comes from UNITY_DEVICE_ID (default: a fixed id).
using System;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
				return string.IsNullOrEmpty(id) ? "standin-device-0000000000000001" : id;
			}
		}

		public static string deviceModel { get { return "StandIn Device"; } }
		public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
		public static int systemMemorySize { get { return 4096; } }
	}
}

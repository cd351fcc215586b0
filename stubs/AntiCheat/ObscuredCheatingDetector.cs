// Stand-in for the anti-cheat kit's detector: calls back when a masked value no longer matches its check.
using System;

namespace CodeStage.AntiCheat.Detectors
{
	public static class ObscuredCheatingDetector
	{
		static Action s_Callback;

		public static bool IsRunning { get { return s_Callback != null; } }

		public static void StartDetection(Action callback)
		{
			s_Callback = callback;
		}

		public static void StopDetection()
		{
			s_Callback = null;
		}

		// Called by the masked types when a value read back differs from its check copy.
		internal static void OnCheatingDetected()
		{
			Action callback = s_Callback;
			if (callback != null)
			{
				callback();
			}
		}
	}
}

// Stand-in for UnityEngine.Screen: a screen size the runner sets (default 1280x720), orientation flags kept.
namespace UnityEngine
{
	public sealed class Screen
	{
		internal static int s_Width = 1280;
		internal static int s_Height = 720;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static float dpi { get { return 320f; } }
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen) { s_Width = width; s_Height = height; }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}

// Stand-in for UnityEngine.Screen: a screen size the runner sets (default 1280x720), orientation flags kept.
namespace UnityEngine
{
	public sealed class Screen
	{
		internal static int s_Width = 1280;
		internal static int s_Height = 720;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static ScreenOrientation orientation { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}
}

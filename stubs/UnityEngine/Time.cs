// Stand-in for UnityEngine.Time: simulated time, advanced by a fixed step per frame by the player loop.
namespace UnityEngine
{
	public sealed class Time
	{
		internal static float s_Time;
		internal static float s_DeltaTime;
		internal static float s_UnscaledTime;
		internal static float s_UnscaledDeltaTime;
		internal static float s_Realtime;
		internal static float s_LevelLoadTime;
		internal static int s_FrameCount;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;
		static float s_MaximumDeltaTime = 0.3333333f;

		internal static void Advance(float step)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = step;
			s_UnscaledTime += step;
			// Advances by the simulated step, unlike Unity's wall-clock realtimeSinceStartup.
			s_Realtime += step;
			// Not capped by maximumDeltaTime, unlike Unity's deltaTime.
			s_DeltaTime = step * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return s_Realtime; } }
		public static int frameCount { get { return s_FrameCount; } }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value; }
		}

		public static float maximumDeltaTime
		{
			get { return s_MaximumDeltaTime; }
			set { s_MaximumDeltaTime = value; }
		}
	}
}

using UnityEngine;

/// <summary>
/// The full-screen flash of the battle: a colour that fades in, holds and fades out. Nothing is
/// drawn here; the current colour and alpha can be read.
/// </summary>
public class sysFlash
{
	private static string s_Name = string.Empty;
	private static Color s_Color = Color.clear;
	private static float s_In = 0f;
	private static float s_Hold = 0f;
	private static float s_Out = 0f;
	private static float s_Timer = 0f;
	private static bool s_Active = false;
	private static float s_Alpha = 0f;

	public static bool isActive { get { return s_Active; } }
	public static string name { get { return s_Name; } }
	public static float alpha { get { return s_Alpha; } }
	public static Color color { get { Color c = s_Color; c.a *= s_Alpha; return c; } }

	public static void Initialize()
	{
		s_Active = false;
		s_Alpha = 0f;
		s_Timer = 0f;
		s_Name = string.Empty;
	}

	/// <summary>
	/// フラッシュ要求
	/// </summary>
	/// <param name="fadeIn">入りの時間</param>
	/// <param name="hold">維持する時間</param>
	/// <param name="fadeOut">抜けの時間</param>
	public static void RequestFlash(string name, Color color, float fadeIn, float hold, float fadeOut)
	{
		s_Name = name;
		s_Color = color;
		s_In = Mathf.Max(0f, fadeIn);
		s_Hold = Mathf.Max(0f, hold);
		s_Out = Mathf.Max(0f, fadeOut);
		s_Timer = 0f;
		s_Active = true;
		s_Alpha = (s_In > 0f) ? 0f : 1f;
	}

	public static void Update()
	{
		if(!s_Active)
		{
			return;
		}
		s_Timer += sysTimerManager.DeltaTime;
		float t = s_Timer;
		if(t < s_In)
		{
			s_Alpha = t / s_In;
		}
		else if(t < s_In + s_Hold)
		{
			s_Alpha = 1f;
		}
		else if(t < s_In + s_Hold + s_Out)
		{
			s_Alpha = 1f - (t - s_In - s_Hold) / s_Out;
		}
		else
		{
			s_Alpha = 0f;
			s_Active = false;
		}
	}
}

using UnityEngine;

/// <summary>
/// Collects the damage the player's side takes during a frame: Update turns it into IsDamage
/// (some damage this frame) and IsMaxmumDamage (the largest hit so far in this battle), and
/// keeps the flash time running.
/// </summary>
public class appDamageFlashController
{
	private static bool s_Enable = false;
	private static float s_Pending = 0f;
	private static float s_Max = 0f;
	private static float s_FlashTime = 0f;
	private static bool s_IsDamage = false;
	private static bool s_IsMax = false;

	public static bool IsDamage { get { return s_IsDamage; } }
	public static bool IsMaxmumDamage { get { return s_IsMax; } }

	public static void Enable()
	{
		s_Enable = true;
		s_Pending = 0f;
		s_Max = 0f;
		s_FlashTime = 0f;
		s_IsDamage = false;
		s_IsMax = false;
	}

	public static void Disable()
	{
		s_Enable = false;
		s_Pending = 0f;
		s_FlashTime = 0f;
		s_IsDamage = false;
		s_IsMax = false;
	}

	/// <summary>
	/// ダメージ追加
	/// </summary>
	public static void Add(float damage, float flashTime)
	{
		if(!s_Enable || damage <= 0f)
		{
			return;
		}
		s_Pending += damage;
		s_FlashTime = Mathf.Max(s_FlashTime, flashTime);
	}

	public static void Update()
	{
		s_IsDamage = false;
		s_IsMax = false;
		if(!s_Enable)
		{
			return;
		}
		if(s_FlashTime > 0f)
		{
			s_FlashTime -= sysTimerManager.DeltaTime;
		}
		if(s_Pending > 0f)
		{
			s_IsDamage = true;
			s_IsMax = (s_Max > 0f && s_Pending >= s_Max);
			if(s_Pending > s_Max)
			{
				s_Max = s_Pending;
			}
			s_Pending = 0f;
		}
	}
}

/*
 * Flies power-up icons across the game UI from a source position to registered target objects,
 * then plays a burst effect and reports the arrival through a callback. Setup code calls
 * Initialize with a hidden template object and AddParams once per Type, storing targets, callback
 * and motion settings in a per-type slot. Each Add…Flash call then takes one pooled UIFlash per
 * target, reusing idle ones or cloning the template. Each flash runs its own state machine: idle,
 * delay, appear, move, flash, out, then idle again. The static Update must be called every frame
 * to advance all flashes, and SetPause hides or shows their effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class appUIPowerUpFlashController
{
	/// <summary>
	/// Each value except MAX is cast to int and used as an index into m_Params and SPEED_PARAMS,
	/// which hold five entries, so MAX cast the same way would be out of range.
	/// </summary>
	public enum Type
	{
		WEAPON,
		WEAPON_LUCK_ABILITY,
		STRIKE_SABER,
		STRIKE_SABER_LUCK_ABILTY,
		LIFE_GAIN,
		MAX
	}

	/// <summary>
	/// One pooled flying icon. Its fields are filled by RequestMove and the setters, and its
	/// sysStateMachine moves it through delay, appear, move, flash and out until it returns to idle
	/// and can be reused.
	/// </summary>
	private class UIFlash
	{
		/// <summary>
		/// When a pause ends and the burst effect has run at least this many seconds, SetPause
		/// stops the effect instead of showing it again.
		/// </summary>
		private const float ACTUATED_THRESHIOLD = 0.3f;

		private GameObject m_Root;

		private sysStateMachine m_State;

		private sysEffect m_MainEffect;

		private sysEffect m_ActuateEffect;

		private appUIPowerUpFlashController.Type m_Type;

		private Vector3 m_Pos = Vector3.zero;

		private Vector3 m_PosStart = Vector3.zero;

		private Vector3 m_PosEnd = Vector3.zero;

		private Vector3 m_StartVector = Vector3.zero;

		private Vector3 m_EndVector = Vector3.zero;

		/// <summary>
		/// Duration in seconds of the move state, used as the divisor that turns state time into
		/// interpolation progress. SetSpeed overwrites it with the per-type value.
		/// </summary>
		private float m_TimeMax = 3f;

		private GameObject m_Target;

		private string m_SEKey = string.Empty;

		/// <summary>
		/// When true, the end point is read again from the target every move frame, so the icon
		/// follows a target that moves. When false, it uses the position captured in RequestMove.
		/// </summary>
		private bool m_IsSync;

		private float m_ElapsedTime;

		private float m_ActuateElapsed;

		private int m_Value01;

		private int m_Value02;

		private float m_Delay;

		/// <summary>
		/// Cleared by RequestMove and set again when the idle state begins. GetUnuseFlash picks
		/// only flashes where this is true.
		/// </summary>
		private bool m_IsIdle = true;

		private bool m_IsPause;

		private Action<int, int> m_OnFlashed;

		public bool isIdle
		{
			get
			{
				return this.m_IsIdle;
			}
		}

		/// <summary>
		/// Registers every state with its begin and main handlers and starts in idle. The move and
		/// out states have no begin handler.
		/// </summary>
		public UIFlash(GameObject root)
		{
			this.m_Root = root;
			this.m_State = new sysStateMachine();
			this.m_State.AddState("idle", new sysStateMachine.StateMethod(this.StateIdle_Begin), null, null);
			this.m_State.AddState("delay", new sysStateMachine.StateMethod(this.StateDelay_Begin), new sysStateMachine.StateMethod(this.StateDelay_Main), null);
			this.m_State.AddState("appear", new sysStateMachine.StateMethod(this.StateAppear_Begin), new sysStateMachine.StateMethod(this.StateAppear_Main), null);
			this.m_State.AddState("move", null, new sysStateMachine.StateMethod(this.StateMove_Main), null);
			this.m_State.AddState("flash", new sysStateMachine.StateMethod(this.StateFlash_Begin), new sysStateMachine.StateMethod(this.StateFlash_Main), null);
			this.m_State.AddState("out", null, new sysStateMachine.StateMethod(this.StateOut_Main), null);
			this.m_State.Reset("idle");
		}

		/// <summary>
		/// While paused the state machine is not updated, so no state advances and no callback
		/// fires.
		/// </summary>
		public void Update()
		{
			if (!this.m_IsPause)
			{
				this.m_State.Update();
			}
		}

		public void Destroy()
		{
			if (this.m_Root != null)
			{
				UnityEngine.Object.DestroyImmediate(this.m_Root);
			}
		}

		/// <summary>
		/// Runs when the out state finishes, so a reused flash does not keep the sound key, values
		/// or delay of its previous trip. Types whose Add method never calls SetDelay therefore
		/// start with a delay of 0.
		/// </summary>
		public void Reset()
		{
			this.m_SEKey = string.Empty;
			this.m_Value01 = 0;
			this.m_Value02 = 0;
			this.m_Delay = 0f;
		}

		public void SetValue(int value01, int value02)
		{
			this.m_Value01 = value01;
			this.m_Value02 = value02;
		}

		/// <summary>
		/// Starts a trip. The end point comes from the target's position relative to
		/// "Panel_GameMain(Clone)", and the icon is placed at start right away.
		/// </summary>
		public void RequestMove(appUIPowerUpFlashController.Type type, Vector3 start, GameObject target, bool isSync)
		{
			this.m_Type = type;
			this.m_ElapsedTime = 0f;
			this.m_PosStart = start;
			this.m_PosEnd = appUIUtil.GetLocalPositionFromTarget(target.transform, "Panel_GameMain(Clone)");
			this.m_Target = target;
			this.m_IsSync = isSync;
			this.SetPos(start);
			this.m_State.RequestState("delay");
			// Marked busy now rather than waiting for a state change, so later iterations of the
			// loop in Add cannot receive the same flash again.
			this.m_IsIdle = false;
		}

		public void SetSpeed(appUIPowerUpFlashController.MoveParams param)
		{
			this.m_StartVector = param.startVector;
			this.m_EndVector = param.endVector;
			this.m_TimeMax = param.timeMax;
		}

		private void SetPos(Vector3 pos)
		{
			if (this.m_Root != null)
			{
				this.m_Root.transform.localPosition = pos;
			}
			this.m_Pos = pos;
		}

		public void SetOnFlashed(Action<int, int> method)
		{
			this.m_OnFlashed = method;
		}

		public void SetDelay(float delay)
		{
			this.m_Delay = delay;
		}

		public void SetSEKey(string seKey)
		{
			this.m_SEKey = seKey;
		}

		/// <summary>
		/// Hides or shows both effects to match the pause flag. A burst that is already past
		/// ACTUATED_THRESHIOLD is stopped and set to null when the pause ends, so the out state
		/// sees null and goes back to idle.
		/// </summary>
		public void SetPause(bool isPause)
		{
			if (this.m_MainEffect != null)
			{
				if (!isPause)
				{
					this.m_MainEffect.DrawEnable();
				}
				else
				{
					this.m_MainEffect.DrawDisable();
				}
				this.m_MainEffect.UpdateDisp();
			}
			if (this.m_ActuateEffect != null)
			{
				if (!isPause)
				{
					if (this.m_ActuateElapsed >= ACTUATED_THRESHIOLD)
					{
						this.m_ActuateEffect.Stop();
						this.m_ActuateEffect = null;
					}
					else
					{
						this.m_ActuateEffect.DrawEnable();
					}
				}
				else
				{
					this.m_ActuateEffect.DrawDisable();
				}
				if (this.m_ActuateEffect != null)
				{
					this.m_ActuateEffect.UpdateDisp();
				}
			}
			this.m_IsPause = isPause;
		}

		/// <summary>
		/// Gives the key used to look up EFFECT_TABLE. Strike saber and life gain use the id in
		/// m_Value01, so AddStrikeSaberFlash with id 43000202 gives key "43000202" and the appear
		/// effect "eff_SSball_M". A key that is not in the table gives an empty effect name.
		/// </summary>
		private string GetEffectKey()
		{
			switch (this.m_Type)
			{
			case appUIPowerUpFlashController.Type.WEAPON:
				return "weapon";
			case appUIPowerUpFlashController.Type.WEAPON_LUCK_ABILITY:
				return "weapon";
			case appUIPowerUpFlashController.Type.STRIKE_SABER:
				return this.m_Value01.ToString();
			case appUIPowerUpFlashController.Type.STRIKE_SABER_LUCK_ABILTY:
				return "ss_gain";
			case appUIPowerUpFlashController.Type.LIFE_GAIN:
				return this.m_Value01.ToString();
			default:
				return string.Empty;
			}
		}

		private void StateIdle_Begin(sysStateMachine state)
		{
			if (this.m_Root != null)
			{
				this.m_Root.SetActive(false);
			}
			this.m_IsIdle = true;
		}

		/// <summary>
		/// With a delay of zero or less, the flash skips straight to appear. Otherwise
		/// StateDelay_Main waits until the state time passes m_Delay.
		/// </summary>
		private void StateDelay_Begin(sysStateMachine state)
		{
			if (this.m_Delay <= 0f)
			{
				state.RequestState("appear");
			}
		}

		private void StateDelay_Main(sysStateMachine state)
		{
			if (state.time > this.m_Delay)
			{
				state.RequestState("appear");
			}
		}

		/// <summary>
		/// Shows the icon and attaches the appear effect under its root. The effect name depends on
		/// m_Value01, so SetValue has to run before this state starts. A sound plays only when a
		/// key was set.
		/// </summary>
		private void StateAppear_Begin(sysStateMachine state)
		{
			if (this.m_Root != null)
			{
				this.m_Root.SetActive(true);
				string apperEffectName = appUIPowerUpFlashController.GetApperEffectName(this.GetEffectKey());
				this.m_MainEffect = appUiEffectFactory.Create(apperEffectName, this.m_Root.transform, true, false);
				if (!string.IsNullOrEmpty(this.m_SEKey))
				{
					appSoundManager.instance.PlaySE(this.m_SEKey, 1f);
				}
			}
		}

		private void StateAppear_Main(sysStateMachine state)
		{
			state.RequestState("move");
		}

		/// <summary>
		/// Progress is state time divided by m_TimeMax. With the default speeds of 0.6 s, a state
		/// time of 0.3 gives progress 0.5. Start, start vector, end and end vector go to
		/// appUIUtil.LinerInterPolationFromHermitian.
		/// </summary>
		private void StateMove_Main(sysStateMachine state)
		{
			float time = (state.time > 0f) ? (state.time / this.m_TimeMax) : 0f;
			Vector3 b = (!this.m_IsSync) ? this.m_PosEnd : appUIUtil.GetLocalPositionFromTarget(this.m_Target.transform, "Panel_GameMain(Clone)");
			this.m_Pos = appUIUtil.LinerInterPolationFromHermitian(this.m_PosStart, this.m_StartVector, b, this.m_EndVector, time);
			// Once progress reaches 1, the position snaps exactly to the end point and the flash
			// state is requested.
			if (time >= 1f)
			{
				state.RequestState("flash");
				this.m_Pos = b;
			}
			this.SetPos(this.m_Pos);
			this.m_ElapsedTime += sysTimerManager.DeltaTime;
		}

		/// <summary>
		/// Swaps the travelling effect for the burst effect, created at the final position rather
		/// than under the root, and resets the burst timer read by SetPause.
		/// </summary>
		private void StateFlash_Begin(sysStateMachine state)
		{
			if (this.m_MainEffect != null)
			{
				this.m_MainEffect.Stop();
			}
			if (this.m_Root != null)
			{
				string actuateEffectName = appUIPowerUpFlashController.GetActuateEffectName(this.GetEffectKey());
				this.m_ActuateEffect = appUiEffectFactory.Create(actuateEffectName, this.m_Pos);
				this.m_ActuateElapsed = 0f;
			}
		}

		/// <summary>
		/// Calls the callback once, on arrival, with the two values from SetValue, then moves on to
		/// out at once.
		/// </summary>
		private void StateFlash_Main(sysStateMachine state)
		{
			if (this.m_OnFlashed != null)
			{
				this.m_OnFlashed(this.m_Value01, this.m_Value02);
			}
			state.RequestState("out");
		}

		/// <summary>
		/// Waits for the burst effect to end, or for it to be set to null by SetPause, before
		/// resetting and returning to idle.
		/// </summary>
		private void StateOut_Main(sysStateMachine state)
		{
			this.m_ActuateElapsed += sysTimerManager.DeltaTime;
			if (this.m_ActuateEffect == null || this.m_ActuateEffect.IsDead())
			{
				this.Reset();
				state.RequestState("idle");
			}
		}
	}

	/// <summary>
	/// Settings registered per Type by AddParams. fromPos is read only by the luck-ability Add
	/// methods; the others pass a converted position of their own.
	/// </summary>
	private class FlashParams
	{
		public Vector3 fromPos = Vector3.zero;

		public GameObject[] targets = new GameObject[0];

		public Action<int, int> onFlashed;

		public appUIPowerUpFlashController.MoveParams speeds;

		public bool isSync;
	}

	/// <summary>
	/// Direction vectors and duration for the move state, assigned to a flash by SetSpeed.
	/// </summary>
	private class MoveParams
	{
		public Vector3 startVector = Vector3.left;

		public Vector3 endVector = Vector3.up;

		public float timeMax;

		public MoveParams(Vector3 in_startVector, Vector3 in_endVector, float in_time)
		{
			this.startVector = in_startVector;
			this.endVector = in_endVector;
			this.timeMax = in_time;
		}
	}

	private class EffectData
	{
		public string key = string.Empty;

		public string appear = string.Empty;

		public string actuate = string.Empty;

		public EffectData(string in_key, string in_appear, string in_actuate)
		{
			this.key = in_key;
			this.appear = in_appear;
			this.actuate = in_actuate;
		}
	}

	/// <summary>
	/// Inactive template that GetUnuseFlash clones. It is set by Initialize and set to null by
	/// Clear.
	/// </summary>
	private static GameObject m_Origin = null;

	private static List<appUIPowerUpFlashController.UIFlash> m_List = new List<appUIPowerUpFlashController.UIFlash>();

	/// <summary>
	/// One slot per Type. An empty slot makes the matching Add…Flash method return false.
	/// </summary>
	private static appUIPowerUpFlashController.FlashParams[] m_Params = new appUIPowerUpFlashController.FlashParams[5];

	/// <summary>
	/// Indexed by Type: the weapon entry uses different vectors from the other four. Every entry
	/// takes 0.6 s.
	/// </summary>
	private static readonly appUIPowerUpFlashController.MoveParams[] SPEED_PARAMS = new appUIPowerUpFlashController.MoveParams[]
	{
		new appUIPowerUpFlashController.MoveParams(Vector3.left * 1000f, Vector3.down * 300f, 0.6f),
		new appUIPowerUpFlashController.MoveParams(Vector3.up * 1000f, Vector3.left * 1000f, 0.6f),
		new appUIPowerUpFlashController.MoveParams(Vector3.up * 1000f, Vector3.down * 1000f, 0.6f),
		new appUIPowerUpFlashController.MoveParams(Vector3.up * 1000f, Vector3.down * 1000f, 0.6f),
		new appUIPowerUpFlashController.MoveParams(Vector3.up * 1000f, Vector3.down * 1000f, 0.6f)
	};

	/// <summary>
	/// Maps effect keys from GetEffectKey to the names of the appear and burst effects. A lookup
	/// returns the first entry with a matching key.
	/// </summary>
	private static readonly appUIPowerUpFlashController.EffectData[] EFFECT_TABLE = new appUIPowerUpFlashController.EffectData[]
	{
		new appUIPowerUpFlashController.EffectData("weapon", "UI_icon_powerup_light", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000201", "eff_SSball_S", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000202", "eff_SSball_M", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000203", "eff_SSball_L", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000204", "eff_SSball_S", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000205", "eff_SSball_M", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000206", "eff_SSball_L", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("ss_gain", "eff_SSball_S", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000101", "eff_heartball_S", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000102", "eff_heartball_M", "UI_icon_powerup_flash"),
		new appUIPowerUpFlashController.EffectData("43000103", "eff_heartball_L", "UI_icon_powerup_flash")
	};

	/// <summary>
	/// Clear runs first, so earlier clones are destroyed before the new template is stored. The
	/// template is then hidden so only its clones show.
	/// </summary>
	public static void Initialize(GameObject origin)
	{
		appUIPowerUpFlashController.Clear();
		appUIPowerUpFlashController.m_Origin = origin;
		origin.SetActive(false);
	}

	/// <summary>
	/// Stores the settings for one type, replacing any earlier ones, and picks its speeds from
	/// SPEED_PARAMS by the same index. The callback is called on arrival, not when the effect ends.
	/// </summary>
	public static void AddParams(appUIPowerUpFlashController.Type type, Vector3 fromPos, GameObject[] targets, Action<int, int> onFinished, bool isSync)
	{
		appUIPowerUpFlashController.FlashParams flashParams = new appUIPowerUpFlashController.FlashParams();
		flashParams.fromPos = fromPos;
		flashParams.targets = targets;
		flashParams.onFlashed = onFinished;
		flashParams.isSync = isSync;
		flashParams.speeds = appUIPowerUpFlashController.SPEED_PARAMS[(int)type];
		appUIPowerUpFlashController.m_Params[(int)type] = flashParams;
	}

	public static void AddParams(appUIPowerUpFlashController.Type type, GameObject fromPos, GameObject target, Action<int, int> onFinished, bool isSync)
	{
		GameObject[] targets = new GameObject[]
		{
			target
		};
		appUIPowerUpFlashController.AddParams(type, fromPos, targets, onFinished, isSync);
	}

	public static void AddParams(appUIPowerUpFlashController.Type type, GameObject target, Action<int, int> onFinished, bool isSync)
	{
		GameObject[] targets = new GameObject[]
		{
			target
		};
		appUIPowerUpFlashController.AddParams(type, targets, onFinished, isSync);
	}

	public static void AddParams(appUIPowerUpFlashController.Type type, GameObject[] targets, Action<int, int> onFinished, bool isSync)
	{
		appUIPowerUpFlashController.AddParams(type, Vector3.zero, targets, onFinished, isSync);
	}

	/// <summary>
	/// With a null source object nothing is registered, and the slot keeps whatever it held before.
	/// </summary>
	public static void AddParams(appUIPowerUpFlashController.Type type, GameObject fromPos, GameObject[] targets, Action<int, int> onFinished, bool isSync)
	{
		if (fromPos == null)
		{
			return;
		}
		appUIPowerUpFlashController.AddParams(type, appUIUtil.GetLocalPositionFromTarget(fromPos.transform, "Panel_GameMain(Clone)"), targets, onFinished, isSync);
	}

	/// <summary>
	/// Destroys every pooled clone and forgets the template. The per-type entries in m_Params are
	/// left as they are.
	/// </summary>
	public static void Clear()
	{
		while (appUIPowerUpFlashController.m_List.Count > 0)
		{
			appUIPowerUpFlashController.m_List[0].Destroy();
			appUIPowerUpFlashController.m_List.RemoveAt(0);
		}
		appUIPowerUpFlashController.m_List.Clear();
		appUIPowerUpFlashController.m_Origin = null;
	}

	/// <summary>
	/// Advances every pooled flash, idle ones included. Idle ones stay in idle because no idle
	/// handler requests another state.
	/// </summary>
	public static void Update()
	{
		foreach (appUIPowerUpFlashController.UIFlash current in appUIPowerUpFlashController.m_List)
		{
			current.Update();
		}
	}

	/// <summary>
	/// Turns the world position into an NGUI position, then gives every flash the weapon type and
	/// level as its two callback values. It returns true whenever params are registered, even if
	/// Add returned null.
	/// </summary>
	public static bool AddWeaponFlash(Vector3 fromPos, appCommonParam.WeaponType weapon, int lv)
	{
		fromPos = NGUIUtil.Get3DPosToNGUI(fromPos);
		appUIPowerUpFlashController.FlashParams flashParams = appUIPowerUpFlashController.m_Params[0];
		if (flashParams == null)
		{
			return false;
		}
		appUIPowerUpFlashController.UIFlash[] array = appUIPowerUpFlashController.Add(appUIPowerUpFlashController.Type.WEAPON, fromPos, flashParams);
		for (int i = 0; array != null && i < array.Length; i++)
		{
			array[i].SetValue((int)weapon, lv);
		}
		return true;
	}

	/// <summary>
	/// Starts from the stored fromPos rather than a position passed in, and applies the same delay
	/// to every flash.
	/// </summary>
	public static bool AddWeaponLuckAbilityFlash(appCommonParam.WeaponType weapon, int lv, float delay)
	{
		appUIPowerUpFlashController.FlashParams flashParams = appUIPowerUpFlashController.m_Params[1];
		if (flashParams == null)
		{
			return false;
		}
		Vector3 fromPos = flashParams.fromPos;
		appUIPowerUpFlashController.UIFlash[] array = appUIPowerUpFlashController.Add(appUIPowerUpFlashController.Type.WEAPON_LUCK_ABILITY, fromPos, flashParams);
		for (int i = 0; array != null && i < array.Length; i++)
		{
			array[i].SetValue((int)weapon, lv);
			array[i].SetDelay(delay);
			// Only the first flash of the batch gets the sound key, so one call plays one sound
			// however many targets there are.
			if (i == 0)
			{
				array[i].SetSEKey("powerUpItem");
			}
		}
		return true;
	}

	public static bool AddStrikeSaberFlash(Vector3 fromPos, int id)
	{
		fromPos = NGUIUtil.Get3DPosToNGUI(fromPos);
		appUIPowerUpFlashController.FlashParams flashParams = appUIPowerUpFlashController.m_Params[2];
		if (flashParams == null)
		{
			return false;
		}
		appUIPowerUpFlashController.UIFlash[] array = appUIPowerUpFlashController.Add(appUIPowerUpFlashController.Type.STRIKE_SABER, fromPos, flashParams);
		for (int i = 0; array != null && i < array.Length; i++)
		{
			// The second value is the index of the target, so the callback can tell the flashes of
			// one batch apart.
			array[i].SetValue(id, i);
		}
		return true;
	}

	public static bool AddStrikeSaberLuckAbilityFlash(int value, float delay)
	{
		appUIPowerUpFlashController.FlashParams flashParams = appUIPowerUpFlashController.m_Params[3];
		if (flashParams == null)
		{
			return false;
		}
		Vector3 fromPos = flashParams.fromPos;
		appUIPowerUpFlashController.UIFlash[] array = appUIPowerUpFlashController.Add(appUIPowerUpFlashController.Type.STRIKE_SABER_LUCK_ABILTY, fromPos, flashParams);
		for (int i = 0; array != null && i < array.Length; i++)
		{
			array[i].SetValue(value, i);
			array[i].SetDelay(delay);
			if (i == 0)
			{
				array[i].SetSEKey("powerUpItem");
			}
		}
		return true;
	}

	public static bool AddLifeGainFlash(Vector3 fromPos, int id)
	{
		fromPos = NGUIUtil.Get3DPosToNGUI(fromPos);
		appUIPowerUpFlashController.FlashParams flashParams = appUIPowerUpFlashController.m_Params[4];
		if (flashParams == null)
		{
			return false;
		}
		appUIPowerUpFlashController.UIFlash[] array = appUIPowerUpFlashController.Add(appUIPowerUpFlashController.Type.LIFE_GAIN, fromPos, flashParams);
		for (int i = 0; array != null && i < array.Length; i++)
		{
			array[i].SetValue(id, i);
		}
		return true;
	}

	/// <summary>
	/// Starts one flash per target with the shared callback and speeds. It returns null when
	/// targets is null or when no flash can be obtained.
	/// </summary>
	private static appUIPowerUpFlashController.UIFlash[] Add(appUIPowerUpFlashController.Type type, Vector3 fromPos, appUIPowerUpFlashController.FlashParams param)
	{
		GameObject[] targets = param.targets;
		if (targets == null)
		{
			return null;
		}
		appUIPowerUpFlashController.UIFlash[] array = new appUIPowerUpFlashController.UIFlash[targets.Length];
		for (int i = 0; i < targets.Length; i++)
		{
			appUIPowerUpFlashController.UIFlash unuseFlash = appUIPowerUpFlashController.GetUnuseFlash();
			// Flashes already started in earlier iterations keep running, even though the array is
			// dropped.
			if (unuseFlash == null)
			{
				return null;
			}
			unuseFlash.RequestMove(type, fromPos, targets[i], param.isSync);
			unuseFlash.SetOnFlashed(param.onFlashed);
			unuseFlash.SetSpeed(param.speeds);
			array[i] = unuseFlash;
		}
		return array;
	}

	/// <summary>
	/// Reuses the first idle flash. Otherwise it clones the template under the same parent with a
	/// reset local transform and adds it to the pool. It depends on Initialize having stored a
	/// template.
	/// </summary>
	private static appUIPowerUpFlashController.UIFlash GetUnuseFlash()
	{
		appUIPowerUpFlashController.UIFlash uIFlash = appUIPowerUpFlashController.m_List.Find((appUIPowerUpFlashController.UIFlash o) => o.isIdle == true);
		if (uIFlash != null)
		{
			return uIFlash;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(appUIPowerUpFlashController.m_Origin);
		if (gameObject == null)
		{
			return null;
		}
		gameObject.SetActive(true);
		// The name uses the pool size before the add, plus one, as two digits: with two pooled
		// flashes the new one is named "Flash03".
		gameObject.name = "Flash" + (appUIPowerUpFlashController.m_List.Count + 1).ToString("00");
		gameObject.transform.parent = appUIPowerUpFlashController.m_Origin.transform.parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.identity;
		gameObject.transform.localScale = Vector3.one;
		uIFlash = new appUIPowerUpFlashController.UIFlash(gameObject);
		appUIPowerUpFlashController.m_List.Add(uIFlash);
		return uIFlash;
	}

	/// <summary>
	/// Returns the appear effect name for the key, or an empty string when the table has no entry
	/// for it.
	/// </summary>
	private static string GetApperEffectName(string key)
	{
		appUIPowerUpFlashController.EffectData effectData = Array.Find<appUIPowerUpFlashController.EffectData>(appUIPowerUpFlashController.EFFECT_TABLE, (appUIPowerUpFlashController.EffectData o) => o.key == key);
		return (effectData != null) ? effectData.appear : string.Empty;
	}

	private static string GetActuateEffectName(string key)
	{
		appUIPowerUpFlashController.EffectData effectData = Array.Find<appUIPowerUpFlashController.EffectData>(appUIPowerUpFlashController.EFFECT_TABLE, (appUIPowerUpFlashController.EffectData o) => o.key == key);
		return (effectData != null) ? effectData.actuate : string.Empty;
	}

	/// <summary>
	/// Applies the pause flag to every pooled flash, idle or busy.
	/// </summary>
	public static void SetPause(bool isPause)
	{
		for (int i = 0; i < appUIPowerUpFlashController.m_List.Count; i++)
		{
			appUIPowerUpFlashController.m_List[i].SetPause(isPause);
		}
	}
}

/*
 * Runs a timed "cheer" interaction over a set of fairy panels, plus an optional telop panel and an
 * optional charge-info panel found under a root object. StartCheer gives each fairy a weighted
 * random parameter set and slides every panel in. Once every fairy sits in its loop state, a touch
 * that begins that frame moves the phase to Touched and credits the summed points to the local
 * team's energy bomb charge. Update then fires one fairy's cheer at each interval, and EndCheer
 * slides the panels out. Each panel runs a small idle→in→loop→out→idle state machine driven by
 * tween groups, and a single static instance is set by the constructor, Create and Remove.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// NOTE: 応援機能
public class appUICheerController
{
	int m_MaxShakePerWave = 999;
	/// <summary>
	/// The starting value is overwritten in InitSegmentParameter before any fairy is built, so
	/// every fairy receives the value set there as its maximum cheer count.
	/// </summary>
	int m_MaxShakePerStage = 999;
	/// <summary>
	/// Seconds between successive fairy cheers while in the Touched phase.
	/// </summary>
	float m_IntervalInCheer = 0.1f;

	private float[]		 weights		= new float[CHEER_TYPE_NUM];
	private ParamInfo[]  paramInfos		= new ParamInfo[CHEER_TYPE_NUM];

	/// <summary>
	/// Type indices 0 to 2 index both weights and paramInfos; index 2 is the rainbow type, whose
	/// weight StartCheer adjusts.
	/// </summary>
	private const int CHEER_TYPE_NUM	= 3;
	private const int CHEER_TYPE_RAINBOW= 2;

	// NOTE: 保持情報
	private UICheerFairy[]		m_Fairys;
	private UICheer				m_Telop;
	private UICheer				m_Info;
	private Phase				m_Phase;
	private sysProbSelector<int> m_Selector;

	/// <summary>
	/// m_CheeredIndex is the next fairy to cheer in the Touched phase, and m_ChargeSum is the total
	/// of the points drawn for the current cheer.
	/// </summary>
	private int					m_CheeredIndex;
	private float				m_ElapseInCheer;
	private int					m_ChargeSum;

	//--------------------------------------------------
	// methods

	public appUICheerController(GameObject root)
	{
		// This must run before the fairy loop below, because each fairy takes m_MaxShakePerStage
		// as its cheer limit.
		InitSegmentParameter();

		List<UICheerFairy> l = new List<UICheerFairy>();
		int i = 1;
		// Fairies are looked up by consecutive names Fairy01, Fairy02 and so on; the search stops
		// at the first missing number, so a gap ends the list. A fairy's index is its name number
		// minus one.
		GameObject childObj = GameObjectUtil.FindChildAll(root, "Fairy" + i.ToString("00"), true);
		while(childObj != null)
		{
			UICheerFairy fairy = new UICheerFairy(childObj, i - 1, m_MaxShakePerStage);
			l.Add(fairy);

			childObj = GameObjectUtil.FindChildAll(root, "Fairy" + (++i).ToString("00"), true);
		}
		m_Fairys = l.ToArray();

		// ShakeDevice
		childObj = GameObjectUtil.FindChildAll(root, "ShakeDevice");
		if (childObj != null)
		{
			m_Telop = new UICheer(childObj);
			m_Telop.Deactivate();
		}

		// BBInfo
		childObj = GameObjectUtil.FindChildAll(root, "BBInfo");
		if (childObj != null)
		{
			// The BBInfo panel uses the UIBBInfo subclass but is held in the base-typed field, so
			// the controller drives it like any other panel.
			m_Info = new UIBBInfo(childObj);
			m_Info.Deactivate();
		}

		// The constructor sets the singleton itself, so any direct construction replaces the
		// current instance.
		m_Instance = this;
	}

	// NOTE: -------------------------------------------------------------
	private void InitSegmentParameter()
	{
		// 一人あたりの揺すり回数
		m_MaxShakePerStage		= 1;
		int areaNum				= appTeamManager.localTeam.stageSetting.GetAreaNum();
		if (areaNum > 0)
		{
			// This is a ceiling division. For example, a stage value of 1 with 3 areas gives 1/3 =
			// 0, and remainder 1 raises it to 1. When areaNum is zero or negative, the field keeps
			// its initial 999.
			m_MaxShakePerWave	= m_MaxShakePerStage / areaNum;
			if ((m_MaxShakePerStage % areaNum) > 0)
			{
				m_MaxShakePerWave	+= 1;
			}
		}

		// ウェイト
		weights[0]		= appCommonParam.GetConstInt(appCommonParam.Category.GAME, "cheer_weight_pt1");
		weights[1]		= appCommonParam.GetConstInt(appCommonParam.Category.GAME, "cheer_weight_pt2");
		weights[2]		= appCommonParam.GetConstInt(appCommonParam.Category.GAME, "cheer_weight_pt3");

		// パラメータ
		int ch1			= appCommonParam.GetConstInt(appCommonParam.Category.GAME, "cheer_pt1");
		int ch2			= appCommonParam.GetConstInt(appCommonParam.Category.GAME, "cheer_pt2");
		int ch3			= appCommonParam.GetConstInt(appCommonParam.Category.GAME, "cheer_pt3");

		// The ParamInfo order must match the weight order, since the selected index picks from
		// both arrays.
		paramInfos[0]	= new ParamInfo(ch1, "eff_genkiball", "UI_fairy_touch", "getItem", "fairy_2", "fairyball_n");
		paramInfos[1]	= new ParamInfo(ch2, "eff_genkiball_M", "UI_fairy_touch", "getItem", "fairy_2", "fairyball_n");
		paramInfos[2]	= new ParamInfo(ch3, "eff_genkiball_L", "UI_fairy_rainbow_touch", "getItem", "fairyr_2", "fairyball_r");

		//---------------
		m_Selector		= new sysProbSelector<int>((a, b) => { return a == b; } );
		m_Selector.Initialize();
		for(int i = 0; i < CHEER_TYPE_NUM; ++i)
		{
			m_Selector.Add(i, weights[i]);
		}
	}

	public void Release()
	{
		if(m_Fairys != null && m_Fairys.Length > 0)
		{
			for(int i = 0; i < m_Fairys.Length; i++)
			{
				m_Fairys[i].Release();
				m_Fairys[i] = null;
			}
			m_Fairys = null;
		}

		if(m_Telop != null)
		{
			m_Telop.Release();
			m_Telop = null;
		}

		if(m_Info != null)
		{
			m_Info.Release();
			m_Info = null;
		}

		if(m_Selector != null)
		{
			m_Selector.Release();
			m_Selector = null;
		}

		m_Instance = null;
	}

	// NOTE: -------------------------------------------------------------
	public void Update()
	{
		// Panels are updated every frame whatever the phase, so in and out tweens keep running
		// during End and None.
		_UpdateCheerElements();

		switch (m_Phase)
		{
		case Phase.Start:
			// A touch only counts once every fairy has finished its in tween and reached the loop
			// state.
			if (IsEnableTouchCheer() && _CheckTouch())
			{
				OnTouch();
			}
			break;

		case Phase.Touched:
			// After the last fairy has fired, the phase stays Touched until EndCheer is called.
			if (m_CheeredIndex < m_Fairys.Length)
			{
				m_ElapseInCheer	+= sysTimerManager.DeltaTime;
				if (m_ElapseInCheer >= m_IntervalInCheer)
				{
					RequestCheer(m_CheeredIndex);
					++m_CheeredIndex;
					m_ElapseInCheer = 0.0f;
				}
			}
			break;
		}
	}

	public void StartCheer()
	{
		// This guard keeps a repeated StartCheer from redrawing types or resetting the charge
		// mid-cheer.
		if (m_Phase == Phase.Start)
		{
			return;
		}

		m_Phase					= Phase.Start;
		m_ChargeSum				= 0;

		// Restores the rainbow weight, which a previous StartCheer may have set to zero.
		m_Selector.SetProb(CHEER_TYPE_RAINBOW, weights[CHEER_TYPE_RAINBOW]);


		if(m_Fairys != null)
		{
			for (int i = 0, max = m_Fairys.Length; i < max; ++i)
			{
				UICheerFairy fairy		= m_Fairys[i];
				if (fairy != null)
				{
					// Without a selector, every fairy falls back to type 0.
					int selected		= 0;
					if(m_Selector != null)
						selected		= m_Selector.Select();

					ParamInfo inf		= paramInfos[selected];
					if (inf != null)
					{
						fairy.SetParam(inf);
						fairy.ResetCount();
						fairy.Insert();
						m_ChargeSum		+= inf.point;
					}

					// Once a rainbow fairy is drawn, the rainbow weight is set to zero for the
					// remaining fairies in this loop.
					if(selected == CHEER_TYPE_RAINBOW)
					{
						m_Selector.SetProb(CHEER_TYPE_RAINBOW, 0.0f);
					}
				}
			}
		}

		if (m_Telop != null)
		{
			m_Telop.Insert();
		}

		if (m_Info != null)
		{
			m_Info.Insert();
		}
	}

	public void EndCheer()
	{
		if (m_Phase == Phase.End)
		{
			return;
		}

		// The phase is read before it is overwritten. After a touch, each fairy still in its loop
		// state gets a forced final cheer that also sends it out. Otherwise the fairies just slide
		// out.
		bool cheered		= m_Phase == Phase.Touched;
		m_Phase				= Phase.End;

		if(m_Fairys != null)
		{
			for(int i = 0, max = m_Fairys.Length; i < max; ++i)
			{
				if(m_Fairys[i] != null)
				{
					if(cheered)
						m_Fairys[i].OnCheer(true);
					else
						m_Fairys[i].Out();
				}
			}
		}

		if(m_Telop != null)
		{
			m_Telop.Out();
		}

		if(m_Info != null)
		{
			m_Info.Out();
		}
	}

	// NOTE: -------------------------------------------------------------
	private bool _CheckTouch()
	{
		// A touch that began this frame is enough; touches that are already held do not count.
		if (sysInputManager.touchCount == 0)
		{
			return false;
		}

		sysInputManager.TouchInfo[]	info	= sysInputManager.touchInfo;
		if (info == null || info.Length == 0)
		{
			return false;
		}

		for (int i = 0, max = info.Length; i < max; ++i)
		{
			if (info[i].isBegin)
			{
				return true;
			}
		}
		return false;
	}

	private void _UpdateCheerElements()
	{
		if (m_Fairys != null && m_Fairys.Length > 0)
		{
			for (int i = 0, max = m_Fairys.Length; i < max; i++)
			{
				if(m_Fairys[i] != null)
				{
					m_Fairys[i].Update();
				}
			}
		}

		if(m_Telop != null)
		{
			m_Telop.Update();
		}

		if(m_Info != null)
		{
			m_Info.Update();
		}
	}

	private void OnTouch()
	{
		if (m_Phase != Phase.Start)
		{
			return;
		}

		m_Phase = Phase.Touched;
		// The whole drawn charge is credited once, at the moment of touch, before any fairy's
		// individual cheer plays.
		appTeamManager.localTeam.AddEnergyBombChargeSum(m_ChargeSum);

		m_CheeredIndex		 = 0;
		// The elapsed time is primed above the interval so the first fairy fires on the very next
		// Update. For example, with an interval of 0.1 it starts at 1.1.
		m_ElapseInCheer		 = m_IntervalInCheer + 1.0f;
	}

	public bool IsEnableTouchCheer()
	{
		if(m_Fairys == null || m_Fairys.Length == 0)
			return false;

		for(int i = 0, max = m_Fairys.Length; i < max; ++i)
		{
			// Null entries are skipped, but any other fairy that is not in the loop state blocks
			// touch input.
			if(m_Fairys[i] != null && !m_Fairys[i].isLoopState)
			{
				return false;
			}
		}
		return true;
	}

	private void RequestCheer(int idx)
	{
		if(m_Fairys == null || idx >= m_Fairys.Length)
			return;

		UICheerFairy fairy = m_Fairys[idx];
		if(fairy == null)
			return;

		fairy.OnCheer(false);
	}

	public void AllDisable()
	{
		if(m_Fairys != null)
		{
			for(int i = 0, max = m_Fairys.Length; i < max; ++i)
			{
				if(m_Fairys[i] != null)
				{
					m_Fairys[i].Deactivate();
				}
			}
		}

		if(m_Telop != null)
		{
			m_Telop.Deactivate();
		}

		if(m_Info != null)
		{
			m_Info.Deactivate();
		}
	}

	// NOTE: -------------------------------------------------------------
	public static bool IsStarted()
	{
		return instance != null && instance.m_Phase == Phase.Start;
	}

	// NOTE: -------------------------------------------------------------
	#region Instance

	private static		 appUICheerController m_Instance = null;
	public static		 appUICheerController instance
	{
		get { return m_Instance; }
	}

	//---------------
	public static void Create(GameObject root)
	{
		// If an instance already exists, Create does nothing and ignores root.
		if (instance == null)
		{
			m_Instance	= new appUICheerController(root);
		}
	}

	//---------------
	public static void Remove()
	{
		if (m_Instance != null)
		{
			m_Instance.Release();
			m_Instance	= null;
		}
	}

	#endregion

	//--------------------------------------------------
	// definitions

	//---------------
	private enum Phase
	{
		/// <summary>
		/// None is the default, so the first StartCheer goes ahead, and EndCheer from None still
		/// runs its out logic.
		/// </summary>
		None,

		Start,
		Touched,
		End,
	}

	public class ParamInfo
	{
		private int		m_Point;
		private string	m_Effect;
		private string	m_EraseEffect;
		private string	m_SeKey;
		private string	m_Sprite;
		private string	m_BallSprite;

		//---------------
		public ParamInfo(int pt, string eff, string eraseEff, string seKey, string sprite, string ballSprites)
		{
			m_Point			= pt;
			m_Effect		= eff;
			m_EraseEffect	= eraseEff;
			m_SeKey			= seKey;
			m_Sprite		= sprite;
			m_BallSprite	= ballSprites;
		}

		//---------------
		public int point
		{
			get { return m_Point; }
		}

		public string effectName
		{
			get { return m_Effect; }
		}

		public string eraseEffName
		{
			get { return m_EraseEffect; }
		}

		public string seKey
		{
			get { return m_SeKey; }
		}

		public string sprite
		{
			get { return m_Sprite; }
		}

		public string ballSprite
		{
			get { return m_BallSprite; }
		}
	}

	//---------------
	private class UICheer
	{
		/// <summary>
		/// These ids select tween groups inside NGUITweenList for the in, loop and out animations.
		/// </summary>
		protected const int TWEEN_IN	 = 0x14;
		protected const int TWEEN_LOOP	 = 0x15;
		protected const int TWEEN_OUT	 = 0x16;

		//---------------
		protected GameObject				m_Root;
		/// <summary>
		/// This flag is false until Insert or Out is first called, so the state machine does not
		/// run before then.
		/// </summary>
		private		bool					m_IsActivate;

		protected NGUITweenList				m_Tweens;
		protected sysStateMachine			m_State;

		protected int						m_InStateId		= -1;
		protected int						m_LoopStateId	= -1;
		protected int						m_OutStateId	= -1;
		protected int						m_IdleStateId	= -1;

		//---------------
		public UICheer(GameObject root)
		{
			m_Root			= root;

			m_Tweens = new NGUITweenList();
			m_Tweens.Initialize(root, true);

			m_State			= new sysStateMachine();
			// The idle state has no callbacks. The machine starts in idle with the root hidden.
			m_IdleStateId	= m_State.AddState("idle", null, null, null);
			m_InStateId		= m_State.AddState("in", StateIn_Begin, StateIn_Main, null);
			m_LoopStateId	= m_State.AddState("loop", StateLoop_Begin, StateLoop_Main, null);
			m_OutStateId	= m_State.AddState("out", StateOut_Begin, StateOut_Main, null);
			m_State.Reset("idle");

			Deactivate();
		}

		public bool IsActive
		{
			get { return (m_Root != null) ? m_Root.activeSelf : false; }
		}

		public bool isLoopState
		{
			get { return m_State.GetCurrentState() == m_LoopStateId; }
		}

		//---------------
		public virtual void Release()
		{
			m_Root				= null;

			if (m_Tweens != null)
			{
				m_Tweens.Release();
				m_Tweens		= null;
			}
		}

		//---------------
		public virtual void Update()
		{
			if (!m_IsActivate)
			{
				return;
			}

			m_State.Update(true);
		}

		//---------------
		private void StateIn_Begin(sysStateMachine state)
		{
			// NOTE: tween用にポジション補正
			if (m_Root != null)
			{
				// The position is reset so the in tween starts from the local origin.
				m_Root.transform.localPosition = Vector3.zero;
			}

			Activate();
			PlayTween(TWEEN_IN);
		}

		private void StateIn_Main(sysStateMachine state)
		{
			// IsPlayingTween returns false for a missing or empty group, so a panel without an in
			// tween goes straight to loop.
			if (!IsPlayingTween(TWEEN_IN))
			{
				state.RequestState("loop");
			}
		}

		private void StateLoop_Begin(sysStateMachine state)
		{
			PlayTween(TWEEN_LOOP);
		}

		private void StateLoop_Main(sysStateMachine state)
		{
			// none
		}

		protected virtual void StateOut_Begin(sysStateMachine state)
		{
			PlayTween(TWEEN_OUT);
		}

		protected virtual void StateOut_Main(sysStateMachine state)
		{
			// When the out tween ends, the root is hidden and the state returns to idle, so a
			// later Insert can start again.
			if (!IsPlayingTween(TWEEN_OUT))
			{
				Deactivate();
				state.RequestState("idle");
			}
		}

		//---------------
		public void Insert()
		{
			int state		= m_State.GetCurrentState();
			// Insert is ignored while the panel is in the in or loop state, so it does not restart
			// an animation already showing.
			if (state == m_InStateId || state == m_LoopStateId)
			{
				return;
			}

			m_IsActivate	= true;
			m_State.RequestState("in");
		}

		public void Out()
		{
			int state		= m_State.GetCurrentState();
			if (state == m_OutStateId || state == m_IdleStateId)
			{
				// 0510　ロード中に呼ばれた時のために指定
				return;
			}

			// Setting this flag keeps Update advancing the state machine. The explicit Update
			// below applies the out state's begin step right away, and later Update calls run its main step.
			m_IsActivate	= true;
			m_State.RequestState("out");
			m_State.Update();
		}

		public void Activate()
		{
			if (m_Root != null)
			{
				m_Root.SetActive(true);
			}
		}

		public void Deactivate()
		{
			if (m_Root != null)
			{
				m_Root.SetActive(false);
			}
		}

		protected void PlayTween(int twGrp)
		{
			if (m_Tweens != null)
			{
				NGUITweenList.Group grp	= m_Tweens.GetGroup(twGrp);
				if (grp != null)
				{
					grp.Play(true);
				}
			}
		}

		protected bool IsPlayingTween(int twGrp)
		{
			if (m_Tweens != null)
			{
				NGUITweenList.Group grp	= m_Tweens.GetGroup(twGrp);
				// An empty group counts as not playing, the same as a missing one.
				if (grp != null && grp.tweens.Length > 0)
				{
					return grp.IsEnable();
				}
			}
			return false;
		}
	}

	//---------------
	private class UIBBInfo : UICheer
	{
		//---------------
		private UILabel			m_LabelLv;
		private UILabel			m_LabelCount;
		private UITweener		m_ScaleTwn;
		private UITweener		m_ColorTwn;
		private int				m_NowLevel;

		private appEnergyBombController					m_EBCtrl;
		private int				m_NowChargeCnt;
		private int				m_DstChargeCnt;
		private float			m_ChargeAddElapse;

		/// <summary>
		/// Indexed directly by level, so the table covers levels 0 to 5.
		/// </summary>
		private UnityEngine.Color[]			LABEL_COLOR_TBL	 = new Color[] { Color.white, Color.yellow, Color.green, Color.cyan, Color.white, Color.white };

		/// <summary>
		/// The displayed count climbs toward its target in steps of m_AddCount; this interval times
		/// an extra step in the block below.
		/// </summary>
		private float			m_ChargeAddInterval	 = 0.07f;
		private int				m_AddCount			 = 2;
		private string			m_LvTemplate		 = "Lv.";

		public UIBBInfo(GameObject root) : base(root)
		{
			m_LabelLv	= GameObjectUtil.FindChildComponentAll<UILabel>(root, "labelLv", true);
			m_LabelCount= GameObjectUtil.FindChildComponentAll<UILabel>(root, "labelCount", true);

			if (m_LabelLv != null)
			{
				m_ColorTwn	= m_LabelLv.GetComponent<TweenColor>();
				if (m_ColorTwn != null)
				{
					m_ColorTwn.enabled = false;
				}

				m_ScaleTwn	= m_LabelLv.GetComponent<TweenScale>();
				if (m_ScaleTwn != null)
				{
					m_ScaleTwn.enabled = false;
				}
			}

			m_LvTemplate		 = "Lv.";
		}

		//---------------
		public override void Release()
		{
			m_LabelLv			= null;
			m_LabelCount		= null;
			base.Release();
		}

		//---------------
		public override void Update()
		{
			base.Update();

			// The energy bomb controller is fetched lazily, retrying each frame until the local
			// team supplies it.
			if (m_EBCtrl == null && appTeamManager.localTeam != null)
			{
				m_EBCtrl		= appTeamManager.localTeam.energyBombCtrl;
			}
			if(m_NowChargeCnt < m_DstChargeCnt)
			{
				m_ChargeAddElapse	+= sysTimerManager.DeltaTime;
				if(m_ChargeAddElapse >= m_ChargeAddInterval)
				{
					m_NowChargeCnt	+= m_AddCount;
					if(m_NowChargeCnt >= m_DstChargeCnt)
					{
						m_NowChargeCnt	= m_DstChargeCnt;
					}

					m_ChargeAddElapse	= 0.0f;
				}
			}

			if (m_EBCtrl != null)
			{
				int		level		 = 0;
				int		nowCurve	 = 0;
				int		maxCurve	 = 1;
				bool	isMaxLv		 = m_EBCtrl.GetBBInfo(ref level, ref nowCurve, ref maxCurve);
				// The target is nowCurve capped at maxCurve. Each frame the counter rises by
				// m_AddCount, with a timed extra step above, and snaps down at once if the target
				// falls. For example, 10 toward 15 shows 12, then 14, then 15 after clamping.
				m_DstChargeCnt		 = Mathf.Min(nowCurve, maxCurve);

				if(m_NowChargeCnt < m_DstChargeCnt)
				{
					m_NowChargeCnt		+= m_AddCount;
					if(m_NowChargeCnt >= m_DstChargeCnt)
					{
						m_NowChargeCnt	= m_DstChargeCnt;
					}
				}
				else if(m_NowChargeCnt > m_DstChargeCnt)
				{
					m_NowChargeCnt	= m_DstChargeCnt;
				}

				// Lv.
				if (isMaxLv)
				{
					if (m_LabelLv != null)
					{
						m_LabelLv.text	  = m_LvTemplate + "MAX";

						// The color tween is started only when it is not already enabled, so it
						// isn't restarted every frame at max. It is disabled again below once the
						// level is no longer max.
						if (m_ColorTwn != null && !m_ColorTwn.enabled)
						{
							m_ColorTwn.ResetToBeginning();
							m_ColorTwn.PlayForward();
						}
					}

					if(m_LabelCount != null)
						m_LabelCount.enabled = false;
				}
				else
				{
					if (m_LabelLv != null)
					{
						m_LabelLv.text	  = m_LvTemplate + level.ToString();
						m_LabelLv.color	  = LABEL_COLOR_TBL[level];
						if (m_ColorTwn != null && m_ColorTwn.enabled)
						{
							m_ColorTwn.enabled = false;
						}
					}

					if(m_LabelCount != null)
					{
						m_LabelCount.text	 = m_NowChargeCnt + "/" + maxCurve;
						m_LabelCount.enabled = true;
					}
				}

				// A scale pulse plays whenever the level rises compared with the previous frame.
				if (m_NowLevel < level)
				{
					m_ScaleTwn.ResetToBeginning();
					m_ScaleTwn.PlayForward();
				}

				m_NowLevel		  = level;
			}
		}
	}

	//---------------
	private class UICheerFairy : UICheer
	{
		private int			m_Index				= -1;
		private UISprite	m_MainSprite;

		private int 		m_MaxCheerCount		= 1;
		private int			m_NowCheerCount;
		/// <summary>
		/// Minimum seconds between two cheers of the same fairy.
		/// </summary>
		private float		m_Interval			= 0.3f;

		private ParamInfo	m_Param;
		private float		m_Elapse;
		/// <summary>
		/// Set when a cheer sends the fairy out, so its out tween is skipped.
		/// </summary>
		private bool		m_IsTouchOut;

		//---------------
		public UICheerFairy(GameObject root, int index, int cheerMaxCnt) : base(root)
		{
			m_MainSprite		 = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Fairy", true);
			m_Index				 = index;
			m_MaxCheerCount		 = cheerMaxCnt;
			
			Deactivate();
		}

		//---------------
		public int Index
		{
			get { return m_Index; }
		}

		//---------------
		public override void Release()
		{
			m_MainSprite		= null;
			base.Release();
		}

		//---------------
		public override void Update()
		{
			base.Update();

			// Time keeps accumulating even while the panel is hidden; ResetCount primes it again
			// for each new cheer.
			m_Elapse			 += sysTimerManager.DeltaTime;
		}

		//---------------
		public void SetParam(ParamInfo param)
		{
			m_Param				 = param;
			if (m_Param != null && m_MainSprite != null && !string.IsNullOrEmpty(m_Param.sprite))
			{
				// SetParam
				m_MainSprite.spriteName		 = m_Param.sprite;
				NGUIUtil.Snap(m_MainSprite);

				// FairyかFairyRかで名前変更
				UISpriteAnimation anim = m_MainSprite.GetComponent<UISpriteAnimation>();
				if(anim != null)
				{
					// Sprite names containing "fairyr_" switch the frame animation to the rainbow
					// frames.
					if(m_Param.sprite.Contains("fairyr_"))
					{
						anim.namePrefix = "fairyr_";
					}
					else
					{
						anim.namePrefix = "fairy_";
					}
				}
			}
			m_IsTouchOut		 = false;
		}

		//---------------
		public void OnCheer(bool isForceOut)
		{
			if (!isLoopState)
			{
				return;
			}

			if (!IsActive)
			{
				return;
			}

			// Cheers are refused once the fairy has reached its limit, or while its cooldown is
			// still running.
			if (isCheerCountOver)
			{
				return;
			}

			if (m_Elapse < m_Interval)
			{
				return;
			}

			Vector3 nguiPos		 = GetPosInNGUI();
			Vector3 pos3D		 = NGUIUtil.GetNGUITo3DPos(nguiPos);
			if (m_Param != null)
			{
				// The energy bomb segment is placed at the 3D point converted from the fairy's
				// NGUI position, and the erase effect is placed at the NGUI position itself.
				appTeamManager.localTeam.AddEnergyBombSegment(m_Param, pos3D);
				appUiEffectFactory.Create(m_Param.eraseEffName, nguiPos);
				appSoundManager.instance.PlaySE(m_Param.seKey);
			}

			++m_NowCheerCount;

			// The fairy leaves either after its last allowed cheer or when forced by EndCheer.
			if (isCheerCountOver || isForceOut)
			{
				m_IsTouchOut	 = true;
				Out();
			}

			m_Elapse			 = 0.0f;
		}

		public bool isCheerCountOver
		{
			get { return m_NowCheerCount >= m_MaxCheerCount; }
		}

		public void ResetCount()
		{
			m_NowCheerCount		 = 0;
			// Priming the elapsed time past the interval lets the first cheer happen without
			// waiting.
			m_Elapse			 = m_Interval + 1.0f;
		}

		//---------------
		protected override void StateOut_Begin(sysStateMachine state)
		{
			// On a touch-out no out tween is started here, and the base StateOut_Main moves on
			// once the out group is not playing.
			if (!m_IsTouchOut)
			{
				PlayTween(TWEEN_OUT);
			}
		}

		public Vector3 GetPosInNGUI()
		{
			if (m_MainSprite != null)
			{
				UIPanel			panel	 = m_MainSprite.panel;

				// canvas上のオブジェクト座標を算出する
				Vector3			retPos	 = Vector3.zero;
				// Walks up from the sprite to its panel. At each level the running position is
				// scaled by that transform's local scale and its local position is added with z
				// set to zero. For example, a sprite at (10,0) under a parent with scale 2 at
				// (5,0) gives 10×2+5 = 25. The panel's own transform is included before the loop
				// stops.
				for (Transform parent = m_MainSprite.transform; parent != null; parent = parent.parent)
				{
					Vector3		pos	 = parent.localPosition;
					pos.z			 = 0.0f;
					Vector3		scl	 = parent.localScale;

					retPos		 = Vector3.Scale(retPos, scl);
					retPos		 += pos;

					if (parent == panel.transform)
						break;
				}
				return retPos;
			}
			return Vector3.zero;
		}
	}
}

/*
 * Drives the repeat-play setup screen for a quest. A settings window lets the player pick a repeat
 * count, orbs to spend, a wait time and three on/off options, and a confirm window shows the
 * current team and those choices before the quest starts. The outer view loads a prefab, wraps its
 * hierarchy in nested helper classes for the settings, counters, confirm window and help popup,
 * binds buttons to touch events, and moves between windows through named states. Choices are read
 * from appPlayerPrefs.roundPlayParams when the settings window is built, and written back through
 * GetRoundPlayParams on close, deck edit or quest start. Most touch handlers first check the
 * current state name, so each button works only while its window is idle in its main state.
 */
using System;
using UnityEngine;

using VIEW = appHomeQuestLapSettingView;

public class appHomeQuestLapSettingView : appUIWindowViewBase
{
	//=====================================================.
	// 定数.
	//=====================================================.
	// タッチイベント.
	private enum TouchEvent
	{
		/// <summary>
		/// Each value is a slot in the touch handler table registered in Initialize, and MAX is
		/// used as the table size, so new events must go before MAX.
		/// </summary>
		CANCEL = 0,
		CHALLENGE_VALUE_CHANGE,
		ORB_CHARGE_VALUE_CHANGE,
		HELP_CHALLENGE,
		HELP_ORB_CHARGE,
		HELP_WAIT_TIME,
		HELP_CONTINUE,
		HELP_STAMINA_RECOVER,
		HELP_RESULT_SKIP,
		SHOP,
		CHECK,
		SHOW_STATUS,
		DECK_ORGANIZE,
		LAP_SETTING,
		QUEST_START,
		MAX
	};
	//---------------------------------------------------
	//	ウィンドウ種別.
	//---------------------------------------------------.
	public enum WindowType
	{
		/// <summary>
		/// These values index WINDOW_KEYS, so the order here must match the order of the keys
		/// there.
		/// </summary>
		SETTING = 0,
		CONFIRM,

		MAX
	};

	//=====================================================
	// 定数(PRIVATE).
	//=====================================================

	private readonly string RESOURCE_PATH = "Prefabs/UI/Quest/Panel_QuestLapSetting.prefab";

	/// <summary>
	/// Names passed to Window.Activate and Window.GetWindow, indexed by WindowType: 0 for the
	/// settings window, 1 for the confirm window.
	/// </summary>
	private string[] WINDOW_KEYS = new string[]{
		"Setting",
		"Confirm"
	};

	/// <summary>
	/// The lower bound of the challenge counter, applied when the counter is built and again by
	/// Refresh.
	/// </summary>
	private const int CHALLENGE_MIN = 1;

	//=====================================================.
	// メンバ変数.
	//=====================================================.
	WindowType m_WindowType;
	/// <summary>
	/// Built lazily by SetupObjects on the first activation and reused afterwards; the state
	/// callbacks that use it run only after activation.
	/// </summary>
	UILapSettingView m_UI;
	/// <summary>
	/// Set by the help touch handlers and read by StateHelpOpen_Begin to choose which help panel to
	/// open.
	/// </summary>
	UIHelp.Type m_OpenHelpType;
	//=====================================================.
	// クラス定義(PRIVATE).
	//=====================================================.
	// UI操作クラス.
	class UILapSettingView
	{
		UISettingWindow m_SettingWindow;
		UIConfirmWindow m_ConfirmWindow;
		UIHelp m_Help;

		/// <summary>
		/// With a null root all three parts stay null, and every caller of the properties below
		/// checks for null before use.
		/// </summary>
		public UILapSettingView( GameObject root )
		{
			if( root != null )
			{
				m_SettingWindow = new UISettingWindow( GameObjectUtil.FindChildAll( root, "LapSettingWindow", true ) );
				m_ConfirmWindow = new UIConfirmWindow( GameObjectUtil.FindChildAll( root, "LapConfirmWindow", true ) );
				m_Help = new UIHelp( root );
			}
		}

		public UISettingWindow settingWindow
		{
			get{ return m_SettingWindow; }
		}
		public UIConfirmWindow confirmWindow
		{
			get{ return m_ConfirmWindow; }
		}
		public UIHelp help
		{
			get{ return m_Help; }
		}

		/// <summary>
		/// Only the confirm window is forwarded, because its character icons are the only parts
		/// here with per-frame update and release calls.
		/// </summary>
		public void Update()
		{
			if( m_ConfirmWindow != null )
			{
				m_ConfirmWindow.Update();
			}
		}
		public void Release()
		{
			if( m_ConfirmWindow != null )
			{
				m_ConfirmWindow.Release();
			}
		}

		/// <summary>
		/// The same quest title is written into both windows, so it already shows when the view
		/// switches from settings to confirm.
		/// </summary>
		public void SetQuestName( string questName )
		{
			if( m_SettingWindow != null )
			{
				m_SettingWindow.SetupQuestName( questName );
			}
			if( m_ConfirmWindow != null )
			{
				m_ConfirmWindow.SetupQuestName( questName );
			}
		}
	}
	/// <summary>
	/// Owns the editable controls of the settings window: two counters, one toggle per wait time
	/// and three option toggles. It converts them to and from a RoundPlayParams value.
	/// </summary>
	class UISettingWindow
	{
		GameObject m_Root;

		UICounter m_ChallengeCounter;
		UICounter m_OrbChargeCounter;
		/// <summary>
		/// Each entry names its toggle object (15 looks for "15secObj") and is the value stored as
		/// the wait time. The array order matches the toggle array index for index.
		/// </summary>
		public readonly int[] WAIT_TIMES = new int[]{ 5, 15, 30, 60 };
		UIToggle[] m_WaitTimeToggles;
		UIToggle m_UseChargedOrbOnContinue;
		UIToggle m_WaitStanimaRecover;
		UIToggle m_ResultSkip;

		/// <summary>
		/// Every lookup is null-guarded, so any missing child leaves that control null; Initialize
		/// and GetRoundPlayParams then skip it or use a default.
		/// </summary>
		public UISettingWindow( GameObject root )
		{
			m_Root = root;
			if( root != null )
			{
				// 「挑戦回数」.
				m_ChallengeCounter = new UICounter(
					GameObjectUtil.FindChildAll( root, "ChallengeCount", true ),
					defaultValue: 1,
					minValue: CHALLENGE_MIN
					);

				// 「使用BRAVEORB」.
				m_OrbChargeCounter = new UICounter(
					GameObjectUtil.FindChildAll( root, "OrbChargeCount", true ),
					defaultValue: 0
					);

				// 「挑戦待ち時間」.
				m_WaitTimeToggles = new UIToggle[WAIT_TIMES.Length];
				// The toggle array always has WAIT_TIMES.Length slots, even when "SelectTimeObj"
				// or one of the time objects is missing; those slots stay null.
				var nameRoot = GameObjectUtil.FindChildAll( root, "SelectTimeObj", true );
				if( nameRoot != null )
				{
					for( var i = 0; i < WAIT_TIMES.Length; ++i )
					{
						// The lookup is by the number turned into text, so a value of 60 needs a
						// child named exactly "60secObj" under SelectTimeObj.
						var timeRoot = GameObjectUtil.FindChildAll( nameRoot, WAIT_TIMES[i].ToString() + "secObj", true );
						if( timeRoot != null )
						{
							m_WaitTimeToggles[i] = GameObjectUtil.FindChildComponentAll<UIToggle>( timeRoot, "CheckBox", true );
						}
					}
				}
				// オーブが溜まったら次を開始するか.
				nameRoot = GameObjectUtil.FindChildAll( root, "UseOrb", true );
				if( nameRoot != null )
				{
					m_UseChargedOrbOnContinue = GameObjectUtil.FindChildComponentAll<UIToggle>( nameRoot, "CheckBox", true );
				}

				// スタミナが回復したら次を開始するか.
				nameRoot = GameObjectUtil.FindChildAll( root, "StaminaHeal", true );
				if( nameRoot != null )
				{
					m_WaitStanimaRecover = GameObjectUtil.FindChildComponentAll<UIToggle>( nameRoot, "CheckBox", true );
				}

				// リザルト表示をスキップする.
				nameRoot = GameObjectUtil.FindChildAll( root, "QuestResultSkip", true );
				if( nameRoot != null )
				{
					m_ResultSkip = GameObjectUtil.FindChildComponentAll<UIToggle>( nameRoot, "CheckBox", true );
				}
			}

			// Runs after all lookups, so saved values land on whichever controls were found.
			Initialize();
		}

		public UICounter challengeCounter
		{
			get{ return m_ChallengeCounter; }
		}
		public UICounter orbChargeCounter
		{
			get{ return m_OrbChargeCounter; }
		}
		public UIToggle useChargedOrbOnContinute
		{
			get{ return m_UseChargedOrbOnContinue; }
		}
		public UIToggle waitStanimaRecover
		{
			get{ return m_WaitStanimaRecover; }
		}
		public UIToggle resultSkip
		{
			get{ return m_ResultSkip; }
		}

		/// <summary>
		/// Copies the saved round-play settings into the controls. The counters are set without
		/// clamping here; Refresh later applies real limits through SetMinMax.
		/// </summary>
		void Initialize()
		{
			appPlayerPrefs.RoundPlayParams param = appPlayerPrefs.roundPlayParams;
			if( param != null )
			{
				if( m_ChallengeCounter != null )
				{
					// For example, a saved repeatNum of 8 shows 8 for now. If the player's
					// auto_play_count is 5, the later SetMinMax call clamps it to 5.
					m_ChallengeCounter.SetValue( param.repeatNum );
				}
				if( m_OrbChargeCounter != null )
				{
					m_OrbChargeCounter.SetValue( param.orbNum );
				}
				if( m_UseChargedOrbOnContinue != null )
				{
					m_UseChargedOrbOnContinue.value = param.continueUseOrb;
				}
				// The null check sits in the loop condition, so a missing toggle array simply
				// skips the loop.
				for( int i = 0; m_WaitTimeToggles != null && i < m_WaitTimeToggles.Length; ++i )
				{
					if( m_WaitTimeToggles[i] != null )
					{
						// At most one toggle is checked: the one whose wait time equals the saved
						// value. A saved value not in WAIT_TIMES leaves all toggles unchecked.
						m_WaitTimeToggles[i].value = ( WAIT_TIMES[i] == param.continueWaitTime );
					}
				}
				if( m_WaitStanimaRecover != null )
				{
					m_WaitStanimaRecover.value = param.staminaAutoRecover;
				}
				if( m_ResultSkip != null )
				{
					m_ResultSkip.value = param.resultSkip;
				}
			}
		}

		/// <summary>
		/// Fills the read-only labels: remaining challenges, orbs owned and the charge limit. It
		/// returns early when the window root was not found.
		/// </summary>
		public void Setup(
			int challengeMax,
			int haveOrb,
			int chargeMax
			)
		{
			if( m_Root == null )
			{
				return;
			}

			UILabel label = null;
			string work = string.Empty;
			// If the message set is missing, the templates become empty strings, and the labels
			// are cleared rather than left at their prefab text.
			appMessageParam.MessageSet set = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Quest", "LapSetting" );

			// 残り最大挑戦回数.
			label = GameObjectUtil.FindChildComponentAll<UILabel>( m_Root, "RemainingLabel", true );
			if( label != null )
			{
				work = ( set != null ) ? set.GetString( "remainingLabel" ) : string.Empty;
				// The "<n>" placeholder in the template is replaced with the number; challengeMax
				// = 12 turns "…<n>…" into "…12…".
				work = work.Replace( "<n>", challengeMax.ToString() );
				label.text = work;
			}
			// 「使用できるオーブ」数.
			label = GameObjectUtil.FindChildComponentAll<UILabel>( m_Root, "OrbHaveCount", true );
			if( label != null )
			{
				label.text = haveOrb.ToString();
			}
			// 充填値.
			label = GameObjectUtil.FindChildComponentAll<UILabel>( m_Root, "MaxChargeLabel", true );
			if( label != null )
			{
				// Same placeholder substitution as above, using the message key spelled
				// "maxChergeValueLabel", which must match the message data as written.
				work = ( set != null ) ? set.GetString( "maxChergeValueLabel" ) : string.Empty;
				work = work.Replace( "<n>", chargeMax.ToString() );
				label.text = work;
			}
		}

		public void SetupQuestName( string questName )
		{
			var label = ( m_Root != null ) ? GameObjectUtil.FindChildComponentAll<UILabel>( m_Root, "Title", true ) : null;
			if( label != null )
			{
				label.text = questName;
			}
		}

		/// <summary>
		/// Wires one callback to the change event of every wait-time toggle and option toggle; the
		/// counters are not included.
		/// </summary>
		public void SetToggleEvent( System.Action action )
		{
			// A single EventDelegate wraps the action and is added to each toggle, so every toggle
			// runs the same callback.
			var eventDela = new EventDelegate(()=> {
				action.Invoke();
			});

			for( int i = 0; m_WaitTimeToggles != null && i < m_WaitTimeToggles.Length; ++i )
			{
				m_WaitTimeToggles[i].onChange.Add( eventDela );
			}
			if( m_UseChargedOrbOnContinue != null )
			{
				m_UseChargedOrbOnContinue.onChange.Add( eventDela );
			}
			if( m_WaitStanimaRecover != null )
			{
				m_WaitStanimaRecover.onChange.Add( eventDela );
			}
			if( m_ResultSkip != null )
			{
				m_ResultSkip.onChange.Add( eventDela );
			}
		}

		/// <summary>
		/// Builds a new RoundPlayParams from the current control states. It does not write to
		/// appPlayerPrefs; callers decide whether to save the result.
		/// </summary>
		public appPlayerPrefs.RoundPlayParams GetRoundPlayParams()
		{
			appPlayerPrefs.RoundPlayParams param = new appPlayerPrefs.RoundPlayParams( null );

			// Defaults for missing controls: 1 repeat, 0 orbs, stamina auto-recover on,
			// continue-with-orb off, result skip off.
			param.repeatNum = ( m_ChallengeCounter != null ) ? m_ChallengeCounter.value : 1;
			param.orbNum = ( m_OrbChargeCounter != null ) ? m_OrbChargeCounter.value : 0;
			param.staminaAutoRecover = ( m_WaitStanimaRecover != null ) ? m_WaitStanimaRecover.value : true;
			param.continueUseOrb = ( m_UseChargedOrbOnContinue != null ) ? m_UseChargedOrbOnContinue.value : false;
			param.resultSkip = ( m_ResultSkip != null ) ? m_ResultSkip.value : false;
			// チェックが入っているボタンを探す.
			int valueIndex = Array.FindIndex(
				m_WaitTimeToggles,
				o => ( o != null ) ? o.value : false
				);
			// FindIndex returns -1 when no toggle is checked, and the clamp turns that into 0. So
			// with nothing checked the wait time becomes WAIT_TIMES[0] = 5; with the third toggle
			// checked it is 30.
			valueIndex = Mathf.Clamp( valueIndex, 0, WAIT_TIMES.Length - 1 );
			// 待ち時間を決定.
			param.resultDispTime = WAIT_TIMES[valueIndex];
			// Both wait fields always get the same value. The confirm window shows resultDispTime,
			// and quest start passes both on.
			param.continueWaitTime = WAIT_TIMES[valueIndex];

			return param;
		}
	}

	// 「カウンター」ライブラリ
	class UICounter
	{
		UILabel m_Number;
		int m_Value;
		int m_MinValue;
		/// <summary>
		/// These initial values are always replaced by the constructor.
		/// </summary>
		int m_MaxValue = 10;
		string m_StrFormat = "0";

		/// <summary>
		/// The label is the child "UseValue" and is drawn right away with the format. With the
		/// default "00", a value of 5 shows as "05".
		/// </summary>
		public UICounter( GameObject root, int defaultValue = 0, string strFormat = "00", int minValue = 0, int maxValue = 99 )
		{
			m_Number = ( root != null ) ? GameObjectUtil.FindChildComponentAll<UILabel>( root, "UseValue", true ) : null;
			m_Value = defaultValue;
			m_StrFormat = strFormat;
			m_MinValue = minValue;
			m_MaxValue = maxValue;
			if( m_Number != null ) m_Number.text = m_Value.ToString( m_StrFormat );
		}

		public int value
		{
			get{ return m_Value; }
		}

		/// <summary>
		/// Changes the bounds and re-clamps the current value. With min 0 and max 4, a value of 7
		/// becomes 4 and the label is redrawn.
		/// </summary>
		public void SetMinMax( int min, int max )
		{
			m_MinValue = min;
			m_MaxValue = max;
			SetValue( Mathf.Clamp( m_Value, min, max ) );
		}

		/// <summary>
		/// Adds the value.
		/// </summary>
		/// <param name="value">Value.</param>
		public void AddValue( int value )
		{
			// Positive steps go to Plus and negative steps to Reduce with their magnitude, so -1
			// becomes Reduce(1); 0 counts as a plus step.
			if( value >= 0 )
			{
				Plus( value );
			}
			else
			{
				Reduce( Mathf.Abs( value ) );
			}
		}

		/// <summary>
		/// Stores the value with no range check; only Plus, Reduce and SetMinMax clamp.
		/// </summary>
		public void SetValue( int value )
		{
			m_Value = value;
			CalcLabel();
		}

		/// <summary>
		/// Wraps around at the top. With bounds 1..3: from 2, Plus(1) gives 3; from 3, Plus(1)
		/// gives 1; from 2, Plus(5) is clamped to 3.
		/// </summary>
		public void Plus( int value )
		{
			// 最大なら最小へ.
			if( m_Value >= m_MaxValue ) m_Value = m_MinValue;
			else m_Value = Mathf.Clamp( m_Value + value, m_MinValue, m_MaxValue );
			SetValue( m_Value );
		}
		/// <summary>
		/// Wraps around at the bottom. With bounds 1..3: from 1, Reduce(1) gives 3; from 3,
		/// Reduce(5) is clamped to 1.
		/// </summary>
		public void Reduce( int value )
		{
			// 最小なら最大へ.
			if( m_Value <= m_MinValue ) m_Value = m_MaxValue;
			else m_Value = Mathf.Clamp( m_Value - value, m_MinValue, m_MaxValue );
			SetValue( m_Value );
		}

		void CalcLabel()
		{
			if( m_Number != null ) m_Number.text = m_Value.ToString( m_StrFormat );
		}
	}

	// 「確認画面」ライブラリ
	class UIConfirmWindow
	{
		/// <summary>
		/// Sizes of the fixed slot arrays: four character icons, two brave ball labels and four
		/// leader ability labels.
		/// </summary>
		const int ICON_MAX = 4;
		const int BRAVE_BALL_MAX = 2;
		const int LEADER_ABILITY_MAX = 4;

		/// <summary>
		/// Stays null when the constructor gets a null root, and SetupQuestName then does nothing.
		/// </summary>
		GameObject m_Root;

		class UIChara
		{
			public appUICharaDataIcon charDataIcon;
			public GameObject leader;
		}
		// 「キャラアイコン」.
		UIChara[] m_Charas = new UIChara[ICON_MAX];
		// 「チームラック」.
		appUILuckIcon m_LuckIcon;
		// 「チームライフ」.
		UILabel m_SumLife;
		// 「チームスピード」.
		UILabel m_AvgSpeed;
		// 「ブレイブボール」.
		UILabel[] m_BraveBalls = new UILabel[BRAVE_BALL_MAX];
		// 「リーダーボーナス」.
		UILabel[] m_LeaderAbilities = new UILabel[LEADER_ABILITY_MAX];

		UILabel m_ChallengeCount;
		UILabel m_OrbChargeCount;
		UILabel m_WaitTimeCount;
		UILabel m_StaminaWaitRecover;
		UILabel m_Continue;
		UILabel m_ResultSkip;

		/// <summary>
		/// Looks up every display element once. Later calls to Setup only write values into what
		/// was found here.
		/// </summary>
		public UIConfirmWindow( GameObject root )
		{
			if( root == null ) return ;

			m_Root = root;

			for( int i = 0; i < ICON_MAX; ++i )
			{
				// Icon roots are named "Root01" to "Root04"; a missing root leaves that slot null,
				// and CharaSetup skips it.
				var iconRoot = GameObjectUtil.FindChildAll( root, "Root" + ( i + 1 ).ToString( "00" ), true );
				if( iconRoot != null )
				{
					var chara = new UIChara();
					chara.charDataIcon = new appUICharaDataIcon(iconRoot,appUICharaDataIcon.IconType.LIST);
					var icon = chara.charDataIcon.charaIcon;
					if(icon != null)
					{
						// Passes the child names the icon uses for each part; the last part gets
						// an empty name.
						icon.SetIconObjects(
							"Chara",
							"BG",
							"Attribute",
							"Weapon",
							"LightBG",
							"Frame",
							"RainbowBG",
							string.Empty
						);
					}
					chara.charDataIcon.SetLevelLabel( "LvLabel" );
					chara.charDataIcon.SetLvMaxObject( "Max" );
					chara.charDataIcon.SetLvMaxWithTas("MaxRainbow");
					// The "Current" child marks the leader and is shown or hidden by CharaSetup.
					chara.leader = GameObjectUtil.FindChildAll( iconRoot, "Current", true );

					m_Charas[i] = chara;
				}
			}

			// The luck icon is built even when "TeamLuckObj" is not found, and its part names are
			// set right away.
			m_LuckIcon = new appUILuckIcon( GameObjectUtil.FindChildAll( root, "TeamLuckObj", true ) , false );
			m_LuckIcon.SetLuckObjects( "LuckLabel", "LuckMax", string.Empty, "ExtLuck", "ExtLuckMax" );

			for( int i = 0; i < BRAVE_BALL_MAX; ++i )
			{
				// Labels are named "SelectBraveBall1" and "SelectBraveBall2", so the names start
				// at 1, not at 0.
				m_BraveBalls[i] = GameObjectUtil.FindChildComponentAll<UILabel>( root, "SelectBraveBall" + ( i + 1 ).ToString(), true );
			}

			for( int i = 0; i < LEADER_ABILITY_MAX; ++i )
			{
				m_LeaderAbilities[i] = GameObjectUtil.FindChildComponentAll<UILabel>( root, "SelectLeaderAction" + ( i + 1 ).ToString(), true );
			}

			m_SumLife = GameObjectUtil.FindChildComponentAll<UILabel>( root, "TeamLife", true );
			m_AvgSpeed = GameObjectUtil.FindChildComponentAll<UILabel>( root, "TeamSpeed", true );

			// The setting summary labels all sit under "LapConfirmObject"; if it is missing, all
			// six stay null and Setup skips them.
			var lastRoot = GameObjectUtil.FindChildAll( root, "LapConfirmObject", true );
			if( lastRoot != null )
			{
				//「挑戦回数」.
				m_ChallengeCount = GetLabelInRoot( GameObjectUtil.FindChildAll( lastRoot, "ChallengeCount", true ) , "UseValue" );
				//「使用BRAVEORB」.
				m_OrbChargeCount = GetLabelInRoot( GameObjectUtil.FindChildAll( lastRoot, "OrbChargeCount", true ) , "UseValue" );
				// 挑戦待ち時間.
				m_WaitTimeCount = GetLabelInRoot( GameObjectUtil.FindChildAll( lastRoot, "IntervalTime", true ) , "UseValue" );
				//はい、いいえ
				m_StaminaWaitRecover = GetLabelInRoot( GameObjectUtil.FindChildAll( lastRoot, "StaminaHeal", true ) , "Message" );
				m_Continue = GetLabelInRoot( GameObjectUtil.FindChildAll( lastRoot, "ContinueFlg", true ) , "Message" );
				m_ResultSkip = GetLabelInRoot( GameObjectUtil.FindChildAll( lastRoot, "QuestResultSkip", true ) , "Message" );
			}
		}

		/// <summary>
		/// Null-safe helper for the two-step lookup used above; it returns null when the parent was
		/// not found.
		/// </summary>
		UILabel GetLabelInRoot( GameObject root, string name ){
			if (root != null) {
				return GameObjectUtil.FindChildComponentAll<UILabel> (root, name, true);
			}
			return null;
		}

		// 表示するパラメータを設定する.
		public void Setup(
			appTeamPlayer.Desc teamDesc,
			appPlayerPrefs.RoundPlayParams param
		)
		{
			// Stays 0 unless a valid member is flagged as leader; with several leaders, the last
			// one wins.
			long leaderId = 0;
			if( m_Charas != null && teamDesc != null )
			{
				// Member i goes into icon slot i, the root named "Root" plus i + 1. Invalid
				// members are skipped, so their slot keeps whatever it showed before.
				int max = teamDesc.GetValidMemberCount();
				for( int i = 0; i < max; ++i )
				{
					appTeamPlayer.Desc.Param desc = teamDesc.GetParam( i );
					if( desc == null || !desc.isValid ) continue;
					CharaSetup( m_Charas[i], desc );
					if( desc.leader )
					{
						leaderId = desc.dataId;
					}
				}
			}

 			// リーダーキャラのキャラ情報を取得(所持キャラ).
			appNetworkElement.DataChara dataChara;
			// The brave ball and leader ability labels are changed only when the leader's owned
			// character data and its param root are found.
			if( appPlayerPrefs.TryGetCharaData( leaderId, out dataChara ) )
			{
				appCharaParam.Data paramChara = ( dataChara.param != null ) ? dataChara.param.root as appCharaParam.Data : null;
				if( paramChara != null ){
					// ブレイブボール.
					string[] braveBalls = appUIUtil.GetBraveBallNames(paramChara);
					// Labels past the number of names are hidden. With one brave ball name, label
					// 0 gets the text and is shown, and label 1 is hidden.
					for( int i = 0; i < BRAVE_BALL_MAX; ++i )
					{
						if( i < braveBalls.Length ){
							appUIUtil.SetLabelText( m_BraveBalls[i], braveBalls[i] );
						}
						if (m_BraveBalls [i] != null) {
							m_BraveBalls [i].gameObject.SetActive ( i < braveBalls.Length );
						}
					}

					// リーダーボーナス.
					string[] leaderAbilities = appUIUtil.GetLeaderAbilityNames(paramChara, dataChara.totalLuck);
					// Same rule as the brave balls. The names also depend on the leader's total
					// luck, passed to GetLeaderAbilityNames.
					for( int i = 0; i < LEADER_ABILITY_MAX; ++i )
					{
						if( i < leaderAbilities.Length ){
							appUIUtil.SetLabelText( m_LeaderAbilities[i], leaderAbilities[i] );
						}
						if (m_LeaderAbilities [i] != null) {
							m_LeaderAbilities [i].gameObject.SetActive (i < leaderAbilities.Length);
						}
					}
				}
			}

			// TeamInfo.
			if( teamDesc != null )
			{
				appNetworkElement.DataTeamLuck luck = new appNetworkElement.DataTeamLuck();
				float sumLife = 0;
				float avgSpeed = 0;

				// Team life, speed and luck are all worked out from the team description by
				// GetTeamInfos.
				appUIUtil.GetTeamInfos( teamDesc, out sumLife, out avgSpeed, out luck );

				// The "0" format rounds to a whole number, so an average speed of 102.6 shows as
				// 103.
				appUIUtil.SetLabelText( m_SumLife, sumLife.ToString( "0" ) );
				appUIUtil.SetLabelText( m_AvgSpeed, avgSpeed.ToString( "0" ) );

				if( m_LuckIcon != null )
				{
					m_LuckIcon.SetLuckValue( luck.luck, luck.bonus_luck, luck.extend_luck );
				}
			}

			// 設定値の表示.
			appMessageParam.MessageSet set = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Quest", "LapConfirm" );

			// 挑戦回数.
			if( m_ChallengeCount != null )
			{
				// The values below come from the param passed in, which StateConfirmOpen_Begin
				// builds from the current settings controls, not from saved prefs.
				m_ChallengeCount.text = param.repeatNum.ToString();
			}
			// オーブ
			if( m_OrbChargeCount != null )
			{
				m_OrbChargeCount.text = param.orbNum.ToString();
			}
			// 挑戦待ち時間
			if( m_WaitTimeCount != null )
			{
				// Shows resultDispTime, which GetRoundPlayParams always sets to the same value as
				// continueWaitTime.
				m_WaitTimeCount.text = param.resultDispTime.ToString();
			}
			// スタミナが回復したら次のクエストを開始するか
			if( m_StaminaWaitRecover != null )
			{
				// The flag picks one of two message keys, and a missing message set clears the
				// label. The same pattern is used for the next two options.
				string message = param.staminaAutoRecover ? "autoHeal" : "notAutoHeal";
				m_StaminaWaitRecover.text = ( set != null ) ? set.GetString( message ) : string.Empty;
			}
			// オーブが充填されたら次のクエストを開始するか
			if( m_Continue != null )
			{
				string message = param.continueUseOrb ? "titleUseOrb" : "titleNotContinue";
				m_Continue.text = ( set != null ) ? set.GetString( message ) : string.Empty;
			}
			// リザルトをスキップするか
			if( m_ResultSkip != null )
			{
				string message = param.resultSkip ? "resultSkip" : "resultNotSkip";
				m_ResultSkip.text = ( set != null ) ? set.GetString( message ) : string.Empty;
			}
		}

		// キャラ設定.
		bool CharaSetup(
			UIChara chara,
			appTeamPlayer.Desc.Param param
		)
		{
			// Returns false only for an empty slot. A friend member is shown by its buddy id, and
			// an owned member by its data id.
			if( chara == null ) return false;
			var charDataIcon = chara.charDataIcon;
			if (charDataIcon != null) {
				if (param.isFriend) {
					charDataIcon.SetBuddyParamId (param.friend);
				} else {
					charDataIcon.SetCharaDataId (param.dataId);
				}
				charDataIcon.SetLevel (param.lv);
			}
			var root = chara.leader;
			if (root != null) {
				// The leader marker is shown or hidden on every call, so it stays in step when the
				// leader changes between visits.
				root.SetActive (param.leader);
			}
			return true;
		}

		/// <summary>
		/// The confirm title sits under "QuestTitleObj", unlike the settings window, which looks up
		/// "Title" anywhere under its root.
		/// </summary>
		public void SetupQuestName( string questName )
		{
			var root = ( m_Root != null ) ? GameObjectUtil.FindChildAll( m_Root, "QuestTitleObj", true ) : null;
			if( root != null )
			{
				var label = GameObjectUtil.FindChildComponentAll<UILabel>( root, "Title", true );
				if( label != null )
				{
					label.text = questName;
				}
			}
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void Update()
		{
			// アイコンを更新.
			for( int i = 0; m_Charas != null && i < m_Charas.Length; ++i )
			{
				// Empty slots and slots without an icon are skipped.
				var icon = m_Charas[i] != null ? m_Charas[i].charDataIcon : null;
				if( icon != null )
				{
					icon.Update();
				}
			}
		}

		public void Release()
		{
			// アイコン破棄.
			for( int i = 0; m_Charas != null && i < m_Charas.Length; ++i )
			{
				// Releases only the character icons; the labels are left to the window hierarchy.
				var icon = m_Charas[i] != null ? m_Charas[i].charDataIcon : null;
				if( icon != null )
				{
					icon.Release();
				}
			}
		}
	}

	/// <summary>
	/// Wraps the help popup's open/close controller and remembers which help type is open, so the
	/// matching close tween can be played.
	/// </summary>
	class UIHelp
	{
		appUiOpenCloseController m_OpenClose;

		public enum Type
		{
			CHALLENGE = 0,
			ORB_CHARGE,
			CONTINUE,
			WAIT_TIME,
			STAMINA,
			RESULT_SKIP,
		};

		/// <summary>
		/// Open and close tween ids for each help type, handed to appUiOpenCloseController.Open and
		/// Close.
		/// </summary>
		const int TWEEN_CHALLENGE_OPEN = 100;
		const int TWEEN_CHALLENGE_CLOSE = 101;

		const int TWEEN_ORB_CHARGE_OPEN = 110;
		const int TWEEN_ORB_CHARGE_CLOSE = 111;

		const int TWEEN_CONTINUE_OPEN = 120;
		const int TWEEN_CONTINUE_CLOSE = 121;

		const int TWEEN_WAIT_TIME_OPEN = 130;
		const int TWEEN_WAIT_TIME_CLOSE = 131;

		const int TWEEN_STAMINA_OPEN = 140;
		const int TWEEN_STAMINA_CLOSE = 141;

		const int TWEEN_RESULT_SKIP_OPEN = 150;
		const int TWEEN_RESULT_SKIP_CLOSE = 151;

		/// <summary>
		/// Set by Open and read by Close, so Close always plays the close tween for the last type
		/// passed to Open.
		/// </summary>
		Type m_CurrentType;

		public UIHelp( GameObject root )
		{
			m_OpenClose = new appUiOpenCloseController();
			// The controller is set up on the whole view root, not on a help child.
			m_OpenClose.Initialize( root, true );
		}

		public bool isOpened
		{
			get{ return m_OpenClose.IsOpened; }
		}
		public bool isClosed
		{
			get{ return m_OpenClose.IsClosed; }
		}

		/// <summary>
		/// The open tween starts only from a fully closed state, but the type is stored either way.
		/// </summary>
		public void Open( Type type )
		{
			// 閉じていたら開く.
			if( m_OpenClose.IsClosed )
			{
				m_OpenClose.Open( GetOpenTween( type ) );
			}
			// 現在のタイプを保持.
			m_CurrentType = type;
		}

		public void Close()
		{
			// 開いていたら閉じるリクエスト.
			if(m_OpenClose.IsOpened )
			{
				// Nothing happens unless the popup is fully open, so a close during an opening
				// tween is ignored.
				m_OpenClose.Close( GetCloseTween( m_CurrentType ) );
			}
		}

		/// <summary>
		/// Maps a help type to its open tween id; a type with no case gives 0.
		/// </summary>
		int GetOpenTween( Type type )
		{
			switch( type )
			{
			case Type.CHALLENGE:	return TWEEN_CHALLENGE_OPEN;
			case Type.ORB_CHARGE:	return TWEEN_ORB_CHARGE_OPEN;
			case Type.CONTINUE:		return TWEEN_CONTINUE_OPEN;
			case Type.WAIT_TIME:	return TWEEN_WAIT_TIME_OPEN;
			case Type.STAMINA:		return TWEEN_STAMINA_OPEN;
			case Type.RESULT_SKIP:	return TWEEN_RESULT_SKIP_OPEN;
			}
			return 0;
		}
		int GetCloseTween( Type type )
		{
			switch( type )
			{
			case Type.CHALLENGE:	return TWEEN_CHALLENGE_CLOSE;
			case Type.ORB_CHARGE:	return TWEEN_ORB_CHARGE_CLOSE;
			case Type.CONTINUE:		return TWEEN_CONTINUE_CLOSE;
			case Type.WAIT_TIME:	return TWEEN_WAIT_TIME_CLOSE;
			case Type.STAMINA:		return TWEEN_STAMINA_CLOSE;
			case Type.RESULT_SKIP:	return TWEEN_RESULT_SKIP_CLOSE;
			}
			// A type with no case gives 1 for the close tween.
			return 1;
		}

	}

	//=====================================================.
	// Functions.
	//=====================================================.
	// 構築.
	public appHomeQuestLapSettingView( string id )
		:base( id )
	{
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		// The base initialization runs first, so touchEvent and m_State exist before the handlers
		// and states are registered below.
		base.Initialize( controller );

		//----------------------------------------------.
		// タッチイベント.
		//----------------------------------------------.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		// All handlers are registered in group 0 and keyed by TouchEvent; the buttons are tied to
		// these events later in BindEvents.
		touchEvent.SetProcess( 0, TouchEvent.CANCEL,					OnTouchClose );
		touchEvent.SetProcess( 0, TouchEvent.CHALLENGE_VALUE_CHANGE,	OnChallengeValueChange );
		touchEvent.SetProcess( 0, TouchEvent.ORB_CHARGE_VALUE_CHANGE,	OnOrbChargeValueChange );
		touchEvent.SetProcess( 0, TouchEvent.HELP_CHALLENGE,			OnHelpChallenge );
		touchEvent.SetProcess( 0, TouchEvent.HELP_ORB_CHARGE,			OnHelpOrbCharge );
		touchEvent.SetProcess( 0, TouchEvent.HELP_WAIT_TIME,			OnHelpWaitTime );
		touchEvent.SetProcess( 0, TouchEvent.HELP_CONTINUE,			OnHelpContinue );
		touchEvent.SetProcess( 0, TouchEvent.HELP_STAMINA_RECOVER,	OnHelpStaminaRecover );
		touchEvent.SetProcess( 0, TouchEvent.HELP_RESULT_SKIP,		OnHelpResultSkip );
		touchEvent.SetProcess( 0, TouchEvent.SHOP,					OnShop );
		touchEvent.SetProcess( 0, TouchEvent.CHECK,					OnCheck );
		touchEvent.SetProcess( 0, TouchEvent.SHOW_STATUS,				OnShowStatus );
		touchEvent.SetProcess( 0, TouchEvent.DECK_ORGANIZE,			OnDeckOrganize );
		touchEvent.SetProcess( 0, TouchEvent.LAP_SETTING,				OnLapSetting );
		touchEvent.SetProcess( 0, TouchEvent.QUEST_START,				OnQuestStart );

		// Each state takes Begin and Main callbacks, with an optional End. The flows are
		// settingMain → settingClose → confirmOpen → confirmMain → confirmClose → settingOpen →
		// settingMain, and settingMain → helpOpen → helpMain → helpClose → settingMain.
		m_State.AddState( "settingOpen",	StateSettingOpen_Begin,	StateSettingOpen_Main );
		// No main callback: the state waits for touch handlers, and its Begin and End only turn
		// input on and off.
		m_State.AddState( "settingMain",	StateSettingMain_Begin,	null,					StateSettingMain_End );
		m_State.AddState( "settingClose",StateSettinClose_Begin,	StateSettingClose_Main );

		m_State.AddState( "confirmOpen",	StateConfirmOpen_Begin,	StateConfirmOpen_Main );
		m_State.AddState( "confirmMain",	StateConfirmMain_Begin,	null,					StateConfirmMain_End );
		m_State.AddState( "confirmClose",StateConfirmClose_Begin,	StateConfirmClose_Main );

		m_State.AddState( "helpOpen",		StateHelpOpen_Begin,		StateHelpOpen_Main );
		// No begin callback: this state only polls for a touch in its main callback.
		m_State.AddState( "helpMain",		null,						StateHelpMain_Main );
		m_State.AddState( "helpClose",	StateHelpClose_Begin,		StateHelpClose_Main );
	}

	/// <summary>
	/// ウィンドウの有効化.
	/// </summary>
	protected override NGUIWindowBase ActivateWindow()
	{
		// The UI wrappers and button bindings are set up before the window is activated, so both
		// exist by the time it opens.
		SetupObjects();
		BindEvents();
		// m_WindowType defaults to SETTING, so activation opens the settings window unless that
		// field is changed.
		return Window.Activate( WINDOW_KEYS[(int)m_WindowType] );
	}

	/// <summary>
	/// 開放.
	/// </summary>
	public override void Release()
	{
		// Releases the confirm window's icons before the base release.
		if( m_UI != null )
		{
			m_UI.Release();
		}
		base.Release();
	}

	/// <summary>
	/// ウィンドウ内のオブジェクト設定.
	/// </summary>
	void SetupObjects()
	{
		if( m_UI == null )
		{
			// Created once from the button container's root; later activations reuse it, so the
			// saved settings are read into the controls only on the first one.
			m_UI = new UILapSettingView( m_BtnContainer.RootObject );
		}

		// クエスト名.
		int questId = appCommon.instance.valueList.GetFieldInt( "quest" );
		appStageParam.QuestData questData = appStageParam.GetQuestData( questId.ToString() );
		if( questData != null )
		{
			m_UI.SetQuestName( questData.GetName() );
		}

		// Runs on every activation, so the limits and labels reflect the current player data each
		// time the view opens.
		Refresh();

		return ;
	}

	/// <summary>
	/// Runs the base update before the per-frame icon updates.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if( m_UI != null )
		{
			m_UI.Update();
		}
	}
	/// <summary>
	/// ボタンイベントの設定.
	/// </summary>
	void BindEvents()
	{
		// キャンセルボタン、確認ボタン.
		UIButton button = null;
		// Buttons are found by name under the view root. Any missing button is skipped without
		// error, and its event simply never fires.
		GameObject root = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "LapSettingWindow", true );
		if( root != null )
		{
			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonCancel", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.CANCEL );
			}

			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonShop", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.SHOP );
			}

			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonConfirm", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.CHECK );
			}
		}

		// 挑戦回数の増減とヘルプ.
		root = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "ChallengeCount", true );
		if( root != null )
		{
			// Both arrow buttons share one event; the +1 or -1 stored on each button tells the
			// handler which way to step.
			BindEvent_SetValueInt( root, "Btn_PlaceUp", TouchEvent.CHALLENGE_VALUE_CHANGE, +1 );
			BindEvent_SetValueInt( root, "Btn_PlaceDown", TouchEvent.CHALLENGE_VALUE_CHANGE, -1 );

			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonHelp", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.HELP_CHALLENGE );
			}
		}

		// オーブの増減とヘルプ.
		root = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "OrbChargeCount", true );
		if( root != null )
		{
			BindEvent_SetValueInt( root, "Btn_PlaceUp", TouchEvent.ORB_CHARGE_VALUE_CHANGE, +1 );
			BindEvent_SetValueInt( root, "Btn_PlaceDown", TouchEvent.ORB_CHARGE_VALUE_CHANGE, -1 );

			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonHelp", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.HELP_ORB_CHARGE );
			}
		}

		// 「オーブが溜まったら次のスタートを行う」ボタン.
		root = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "ContinueFlg", true );
		if( root != null )
		{
			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonHelp", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.HELP_CONTINUE );
			}
		}

		// 「挑戦待ち」.
		root = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "IntervalTime", true );
		if( root != null )
		{
			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonHelp", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.HELP_WAIT_TIME );
			}
		}

		// 「スタミナ回復待ち」.
		root = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "StaminaHeal", true );
		if( root != null )
		{
			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonHelp", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.HELP_STAMINA_RECOVER );
			}
		}

		// 「リザルトをスキップする」
		root = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "QuestResultSkip", true );
		if( root != null )
		{
			button = GameObjectUtil.FindChildComponentAll<UIButton>( root, "ButtonHelp", true );
			if( button != null )
			{
				m_BtnContainer.BindButtonToEvent( button, TouchEvent.HELP_RESULT_SKIP );
			}
		}

		// バトルチームのロングタップ.
		for( int i = 0; i < 4; ++i )
		{
			// Long-pressing a team slot "btn_deck1" to "btn_deck4" fires SHOW_STATUS; the slot
			// index 0 to 3 is attached so the handler can find the member.
			NGUIButtonHoldExtention holder = m_BtnContainer.BindHoldButtonToEvent( "btn_deck" + ( i + 1 ).ToString(), TouchEvent.SHOW_STATUS );
			if( holder != null )
			{
				holder.SetHoldEvent( GetId(), TouchEvent.SHOW_STATUS );
				// Read back as "index" in OnShowStatus.
				holder.values.SetField( "index", i );
			}
		}

		// デッキ編成.
		m_BtnContainer.BindButtonToEvent( "ButtonDeckOrganize", TouchEvent.DECK_ORGANIZE );
		// 設定ボタン.
		m_BtnContainer.BindButtonToEvent( "ButtonLapSetting", TouchEvent.LAP_SETTING );
		// クエスト開始ボタン.
		m_BtnContainer.BindButtonToEvent( "ButtonQuestStart", TouchEvent.QUEST_START );
		return ;
	}

	/// <summary>
	/// SetValueタイプのボタン関連付け.
	/// </summary>
	bool BindEvent_SetValueInt( GameObject root, string name, TouchEvent touch, int value )
	{
		// Binds a button and stores an int under "value" on its bound view; that value comes back
		// in the event message. Returns true only when both the button and the bound view were
		// found.
		if( root == null )
		{
			return false;
		}
		UIButton button = GameObjectUtil.FindChildComponentAll<UIButton>( root, name, true );
		if( button != null )
		{
			var view = m_BtnContainer.BindButtonToEvent( button, touch );
			if( view != null )
			{
				view.values.SetField( "value", value );
				return true;
			}
		}
		return false;
	}
	//=====================================================.
	// イベント通知用.
	//=====================================================.

	/// <summary>
	/// タッチイベント 「戻る」.
	/// </summary>
	protected override bool OnTouchClose( sysEventController.Message msg )
	{
		// 上位へ戻る.
		OnTouchReturn( null );
		// 設定情報の保存.
		appHomeQuestLapSettingView.UISettingWindow settingWindow = ( m_UI != null ) ? m_UI.settingWindow : null;
		// The settings are saved after OnTouchReturn is requested, reading the controls as they
		// are at that moment.
		if( settingWindow != null )
		{
			appPlayerPrefs.roundPlayParams = settingWindow.GetRoundPlayParams();
			appPlayerPrefs.SaveOption();
		}
		appSoundManager.instance.PlaySE("btnBack");
		return false;
	}

	/// <summary>
	/// タッチイベント 値の増減.
	/// </summary>
	bool OnChallengeValueChange( sysEventController.Message msg )
	{
		// Counter steps are ignored outside settingMain, for example while help is open or during
		// window transitions.
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		// The step stored by BindEvent_SetValueInt: +1 from Btn_PlaceUp or -1 from Btn_PlaceDown.
		int work = msg.valueList.GetFieldInt( "value" );
		var settingWindow = ( m_UI != null ) ? m_UI.settingWindow : null;
		var counter = ( settingWindow != null ) ? settingWindow.challengeCounter : null;
		if( counter != null ) counter.AddValue( work );
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	/// <summary>
	/// タッチイベント 値の増減.
	/// </summary>
	bool OnOrbChargeValueChange( sysEventController.Message msg )
	{
		// Same as the challenge handler, but it steps the orb counter, whose upper bound Refresh
		// sets.
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		int work = msg.valueList.GetFieldInt( "value" );
		var settingWindow = ( m_UI != null ) ? m_UI.settingWindow : null;
		var counter = ( settingWindow != null ) ? settingWindow.orbChargeCounter : null;
		if( counter != null ) counter.AddValue( work );
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「挑戦回数」ヘルプ.
	/// </summary>
	bool OnHelpChallenge( sysEventController.Message msg )
	{
		// The help handlers all follow one pattern: in settingMain only, they request helpOpen and
		// record the help type for StateHelpOpen_Begin.
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		m_State.RequestState( "helpOpen" );
		m_OpenHelpType = UIHelp.Type.CHALLENGE;
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「使用オーブ数」ヘルプ.
	/// </summary>
	bool OnHelpOrbCharge( sysEventController.Message msg )
	{
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		m_State.RequestState( "helpOpen" );
		m_OpenHelpType = UIHelp.Type.ORB_CHARGE;
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「挑戦待ち」ヘルプ.
	/// </summary>
	bool OnHelpWaitTime( sysEventController.Message msg )
	{
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		m_State.RequestState( "helpOpen" );
		m_OpenHelpType = UIHelp.Type.WAIT_TIME;
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「次の挑戦を行う」ヘルプ.
	/// </summary>
	bool OnHelpContinue( sysEventController.Message msg )
	{
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		m_State.RequestState( "helpOpen" );
		m_OpenHelpType = UIHelp.Type.CONTINUE;
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「スタミナ」ヘルプ.
	/// </summary>
	bool OnHelpStaminaRecover( sysEventController.Message msg )
	{
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		m_State.RequestState( "helpOpen" );
		m_OpenHelpType = UIHelp.Type.STAMINA;
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「リザルトスキップ」ヘルプ.
	/// </summary>
	bool OnHelpResultSkip( sysEventController.Message msg )
	{
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		m_State.RequestState( "helpOpen" );
		m_OpenHelpType = UIHelp.Type.RESULT_SKIP;
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント ショップへ.
	/// </summary>
	bool OnShop( sysEventController.Message msg )
	{
		// Replaces this view with the shop's age verification view through ClosePush.
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		// ショップへ.
		viewController.ClosePush( "ageVeification", new appShopAgeVeificationView( "ageVeification", false ) );
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「確認」.
	/// </summary>
	bool OnCheck( sysEventController.Message msg )
	{
		// The settings window closes first; its close state then opens the confirm window.
		if( m_State.GetCurrentStateName() != "settingMain" ) return false;
		// 確認画面へ.
		m_State.RequestState( "settingClose" );
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}
	/// <summary>
	/// パーティメンバーステータス表示.
	/// </summary>
	bool OnShowStatus( sysEventController.Message msg )
	{

		// This handler has no state check. It finds the long-pressed member and pushes a status
		// view: friends use their friend id in BUDDY mode, and owned characters their data id in
		// DATA mode.
		int index = msg.valueList.GetFieldInt( "index" );
		appTeamPlayer.Desc teamDesc = appCommon.instance.playerDesc;
			if( teamDesc == null ) return false;

		appTeamPlayer.Desc.Param desc = teamDesc.GetParam( index );
		if( desc == null || !desc.isValid ) return false;

		long id = desc.isFriend ? desc.friend : desc.dataId;
		appHomeUnitStatusView.ViewMode unitViewMode = (desc.isFriend)? appHomeUnitStatusView.ViewMode.BUDDY : appHomeUnitStatusView.ViewMode.DATA;

		viewController.Push( "unitStatus", new appHomeUnitStatusView( "unitStatus", id, unitViewMode ) );

		appSoundManager.instance.PlaySE( "btnNext" );

		return false;
	}

	/// <summary>
	/// タッチイベント 「デッキ編成へ」.
	/// </summary>
	bool OnDeckOrganize( sysEventController.Message msg )
	{
		// The settings are saved here, and OnTouchClose saves them again before returning.
		if( m_State.GetCurrentStateName() != "confirmMain" ) return false;
		appPlayerPrefs.roundPlayParams = m_UI.settingWindow.GetRoundPlayParams();
		appPlayerPrefs.SaveOption();
		OnTouchClose( null );
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「設定へ」.
	/// </summary>
	bool OnLapSetting( sysEventController.Message msg )
	{
		if( m_State.GetCurrentStateName() != "confirmMain" ) return false;
		m_State.RequestState( "confirmClose" );
		appSoundManager.instance.PlaySE( "btnNext" );
		return false;
	}

	/// <summary>
	/// タッチイベント 「クエスト開始」.
	/// </summary>
	bool OnQuestStart( sysEventController.Message msg )
	{
		// Works only from the confirm window. The current controls are saved, then copied into the
		// common round-play state before the game scene is pushed.
		if( m_State.GetCurrentStateName() != "confirmMain" ) return false;
		appPlayerPrefs.RoundPlayParams roundPlayParams = m_UI.settingWindow.GetRoundPlayParams();
		// パラメータを保存する.
		appPlayerPrefs.roundPlayParams = roundPlayParams;
		appPlayerPrefs.SaveOption();

		// ゲームに関する情報をセットアップ.
		appGameParam.RoundPlay param = appCommon.instance.roundPlay;
		// The common round-play state is cleared first, so no value from an earlier run survives;
		// each setting is then set from the fresh params.
		param.Clear();
		param.SetRepeatNum( roundPlayParams.repeatNum );
		param.SetOrbNum( roundPlayParams.orbNum );
		param.SetResultDispTime( roundPlayParams.resultDispTime );
		param.SetContinueWaitTime( roundPlayParams.continueWaitTime );
		param.SetContinueUseOrb( roundPlayParams.continueUseOrb );
		param.SetStaminaAutoRecover( roundPlayParams.staminaAutoRecover );
		param.SetResultSkip( roundPlayParams.resultSkip );
		param.Play();

		// isPlay is set on the stored params after the first save and then saved again, so the
		// stored settings are marked as in play.
		appPlayerPrefs.roundPlayParams.isPlay = true;
		appPlayerPrefs.SaveOption();

		// 画面遷移.
		sysSceneManager.instance.current.PushScene( "game" );
		// The loading window is created after the scene push and after the sound, in this order.
		appSoundManager.instance.PlaySE( "btnNext" );

		// セットアップ.（クエスト名、マップ名）
		string stageName = string.Empty;
		string questName = string.Empty;

		// Both lookups use appHomeParams.Instance.QuestId, not the "quest" value used for the
		// window title in SetupObjects.
		appStageParam.Data stageParam = appStageParam.GetDataFromQuestId( appHomeParams.Instance.QuestId );
		if( stageParam != null )
		{
			// The stage name fills the loading screen's "questName" label and the quest name its
			// "mapName" label.
			stageName = stageParam.GetName();
		}
		appStageParam.QuestData questParam = appStageParam.GetQuestData( appHomeParams.Instance.QuestId );
		if( questParam != null )
		{
			questName = questParam.GetName();
		}

		// If the "quest_start" loading window cannot be created, or lacks a label, that text is
		// skipped.
		NGUIWindowBase windowBase = NGUILoading.Create( "quest_start", true );
		if( windowBase != null )
		{
			UILabel label = null;
			label = windowBase.valueList.GetFieldUILabel( "questName" );
			if( label != null )
			{
				label.text = stageName;
			}
			label = windowBase.valueList.GetFieldUILabel( "mapName" );
			if( label != null )
			{
				label.text = questName;
			}
		}

		return false;
	}

	/// <summary>
	/// 設定変更中の処理.
	/// </summary>
	void OnToggleEvent()
	{
		// Plays a sound on toggle changes made in settingMain; changes at other times, such as
		// while Initialize sets the toggles, stay silent.
		if( m_State.GetCurrentStateName() != "settingMain" ) return ;
		appSoundManager.instance.PlaySE( "btnNext" );
	}

	/// <summary>
	/// 外部ロード開始.
	/// </summary>
	/// <param name="state">State.</param>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// リクエストをアセットローダへ.
		m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, RESOURCE_PATH, null ) );
	}
	/// <summary>
	/// 外部ロード終了.
	/// </summary>
	/// <param name="state">State.</param>
	protected override void StateLoad_End( sysStateMachine state )
	{
		//----------------------------------------------
		// リクエストのロード完了時の設定.
		//----------------------------------------------
		// リクエスト情報の取得.
		sysAssetLoader.RequestInfo info = m_Requests.Get( GetId() );
		// The request was stored under this view's id in StateLoad_Begin; if none is found, no
		// window object is bound.
		if( info != null )
		{
			// ロードされたアセットとウィンドウをバインドしておく.
			SetupLoadedWindowObject( info );
		}
	}

	/// <summary>
	/// 描画開始.
	/// </summary>
	/// <param name="state">State.</param>
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		//----------------------------------------------.
		// ウィンドウの有効化.
		//----------------------------------------------.
		ActivateWindow();
	}
	/// <summary>
	/// 描画待機.
	/// </summary>
	/// <param name="state">State.</param>
	protected override void StateOpen_Main( sysStateMachine state )
	{
		//----------------------------------------------.
		// いつもの.
		//----------------------------------------------.
		NGUIWindowBase window = Window.current;
		// Moves on when the window is open or there is none; StateMain_Begin then redirects to
		// settingMain.
		if( window == null || window.IsOpened() )
		{
			state.RequestState( "main" );
		}
	}

	/// <summary>
	/// 終了処理.
	/// </summary>
	protected override void StateClose_Begin( sysStateMachine state )
	{
		//----------------------------------------------.
		// ウィンドウの無効化.
		//----------------------------------------------.
		Window.Disactivate();
	}
	/// <summary>
	/// 終了処理.
	/// </summary>
	protected override void StateClose_Main( sysStateMachine state )
	{
		//----------------------------------------------.
		// いつもの.
		//----------------------------------------------.
		if( Window.IsClosed() )
		{
			// Goes idle only once the window reports it is closed.
			state.RequestState( "idle" );
		}
	}

	/// <summary>
	/// メイン処理に遷移した際の初期化.
	/// </summary>
	/// <param name="state">State.</param>
	protected override void StateMain_Begin( sysStateMachine state )
	{
		//----------------------------------------------.
		// 更新モードへ遷移.
		//----------------------------------------------.
		state.RequestState( "settingMain" );
	}

	//------------------------------------------------------.
	void StateSettingOpen_Begin( sysStateMachine state )
	{
		// Reactivates the settings window directly by key, as the confirm window closes.
		Window.Activate( WINDOW_KEYS[(int)WindowType.SETTING] );
	}

	void StateSettingOpen_Main( sysStateMachine state )
	{
		NGUIWindowBase window = Window.current;
		if( window == null || window.IsOpened() )
		{
			// Once the settings window is open, or absent, control returns to settingMain, where
			// input is turned on again.
			state.RequestState( "settingMain" );
		}
	}

	//------------------------------------------------------.
	void StateSettingMain_Begin( sysStateMachine state )
	{
		// Input is turned on only while the settings or confirm window is idle in its main state,
		// and turned off when that state ends.
		OnInputEnable();
	}

	void StateSettingMain_End( sysStateMachine state )
	{
		OnInputDisable();
	}

	//------------------------------------------------------.

	void StateSettinClose_Begin( sysStateMachine state )
	{
		// The settings window is deactivated first; the main callback waits for it to close before
		// opening the confirm window.
		Window.Disactivate();
	}
	void StateSettingClose_Main( sysStateMachine state )
	{
		// Polls the settings window by key; when it is closed or missing, confirmOpen is
		// requested.
		NGUIWindowBase window = Window.GetWindow( WINDOW_KEYS[(int)WindowType.SETTING] );
		if( window == null || window.IsClosed() )
		{
			state.RequestState( "confirmOpen" );
		}
	}

	//------------------------------------------------------.
	void StateConfirmOpen_Begin( sysStateMachine state )
	{
		// The confirm window is filled on each entry, from the team in appCommon and the current
		// controls, so edits show here even before they are saved.
		Window.Activate( WINDOW_KEYS[(int)WindowType.CONFIRM] );
		var settingWindow = m_UI != null ? m_UI.settingWindow : null;
		var confirmWindow = m_UI != null ? m_UI.confirmWindow : null;
		if( settingWindow != null && confirmWindow != null )
		{
			confirmWindow.Setup(
				appCommon.instance.playerDesc,
				settingWindow.GetRoundPlayParams()
			);
		}
	}

	void StateConfirmOpen_Main( sysStateMachine state )
	{
		NGUIWindowBase window = Window.current;
		if( window == null || window.IsOpened() )
		{
			// Input turns on in confirmMain only after the confirm window is open.
			state.RequestState( "confirmMain" );
		}
	}

	//------------------------------------------------------.
	void StateConfirmMain_Begin( sysStateMachine state )
	{
		// Turning input on and off here keeps the confirm buttons from firing during transitions.
		OnInputEnable();
	}

	void StateConfirmMain_End( sysStateMachine state )
	{
		OnInputDisable();
	}

	//------------------------------------------------------.
	void StateConfirmClose_Begin( sysStateMachine state )
	{
		Window.Disactivate();
	}

	void StateConfirmClose_Main( sysStateMachine state )
	{
		// Waits for the confirm window to close, then reopens the settings window by requesting
		// settingOpen.
		NGUIWindowBase window = Window.GetWindow( WINDOW_KEYS[(int)WindowType.CONFIRM] );
		if( window == null || window.IsClosed() )
		{
			state.RequestState( "settingOpen" );
		}
	}

	//------------------------------------------------------.
	void StateHelpOpen_Begin( sysStateMachine state )
	{
		// Opens the help panel for the type recorded by the help touch handler.
		var helper = m_UI.help;
		if( helper != null )
		{
			helper.Open( m_OpenHelpType );
		}
	}

	void StateHelpOpen_Main( sysStateMachine state )
	{
		var helper = m_UI.help;
		// Waits for the open tween to finish, or skips the wait when there is no help object.
		if( helper == null || helper.isOpened )
		{
			state.RequestState( "helpMain" );
		}
	}

	void StateHelpMain_Main( sysStateMachine state )
	{
		// Any touch, anywhere on screen, starts closing the help popup.
		if( sysInputManager.IsTouchDown() )
		{
			state.RequestState( "helpClose" );
		}
	}

	void StateHelpClose_Begin( sysStateMachine state )
	{
		var helper = m_UI.help;
		if( helper != null )
		{
			// Close plays the tween matching the type passed to Open.
			helper.Close();
		}
	}

	void StateHelpClose_Main( sysStateMachine state )
	{
		var helper = m_UI.help;
		if( helper == null || helper.isClosed )
		{
			// Returns to settingMain, whose begin callback turns input back on.
			state.RequestState( "settingMain" );
		}
	}

	void Refresh()
	{
		// Sets limits and labels from current player data: the challenge max is auto_play_count,
		// and the orb max is the smaller of the orb charge limit and the orbs owned.
		var settingWindow = m_UI.settingWindow;
		if( settingWindow != null )
		{
			settingWindow.SetToggleEvent( OnToggleEvent );

			var playerData = appPlayerPrefs.playerData;
			// The charge limit is read from the SYSTEM constant "charge_orb_max" and used both for
			// the label and for the orb counter limit.
			int chargeMax = appCommonParam.GetConstInt( appCommonParam.Category.SYSTEM, "charge_orb_max" );
			settingWindow.Setup(
				playerData.auto_play_count,
				playerData.totalMoney,
				chargeMax
			);
			var counter = settingWindow.challengeCounter;
			if( counter != null )
			{
				// Any saved repeat count above the remaining challenges is clamped here. With
				// auto_play_count = 3, a restored count of 7 becomes 3.
				counter.SetMinMax( CHALLENGE_MIN, appPlayerPrefs.playerData.auto_play_count );
			}
			counter = settingWindow.orbChargeCounter;
			if( counter != null )
			{
				// The orb counter's upper bound is the smaller of the charge limit and the orbs
				// owned. With chargeMax = 10 and totalMoney = 4 the range is 0..4, and a restored
				// value of 6 becomes 4.
				int minValue = Mathf.Min( chargeMax, playerData.totalMoney ); 
				counter.SetMinMax( 0, minValue );
			}
		}
	}
}

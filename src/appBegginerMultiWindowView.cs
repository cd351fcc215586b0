/*
 * Shows the beginner multiplayer party window for either the host or a guest, using the common
 * window view with the BEGINNERMULTI type. When the icons are set up, it marks the leader among
 * four character slots and fills a team luck display from appBeginnerMultiCharaData. Opening is
 * staged over several StateOpen_Main calls through m_OpenPhase. A host first turns on the home
 * main background and waits for it to open, then turns off the quest top background and waits for
 * it to close, and only then runs the base open step. A guest runs that base step on the first
 * call.
 */
using Happy;

public class appBegginerMultiWindowView : appCommonWindowView
{
        public enum Side
        {
                Host,
                Guest
        }

        enum OpenPhase
        {
                WaitHomeMainBg,
                WaitQuestBg,
                Main,
                MainWait,
        }

        private Side m_Side;
        /// <summary>
        /// Starts at MainWait, so StateOpen_Main does nothing until StateOpen_Begin picks a
        /// starting phase.
        /// </summary>
        private OpenPhase	m_OpenPhase = OpenPhase.MainWait;
        private appUILuckIcon m_TeamLuckIcon;

        /// <summary>
        /// Derives the value group from the side: Host gives 1 and Guest gives 2.
        /// </summary>
        public appBegginerMultiWindowView(string id, Side side)
          :this(id, side,  side == Side.Host ? 1: 2)
        {
        }

        public appBegginerMultiWindowView(string id, Side side, int valueGroupId)
          :base(id, appCommonWindowView.WindowType.BEGINNERMULTI, valueGroupId, false)
        {
                m_Side = side;
        }
        public override void Release()
        {
                base.Release();
        }
        public override void Update()
        {
                base.Update();
        }

        protected override void InitializeIcon(CharaParams[] charParams, appNetworkElement.DataItem[] itemParams, bool isButtonSingle)
        {
                base.InitializeIcon(charParams, itemParams, isButtonSingle);

                // The four character icons and the team luck object are all searched for under the
                // window stored at WINDOW_KEYS[5].
                NGUIWindowBase window = Window.GetWindow(WINDOW_KEYS[5]);
                int leaderIndex = appBeginnerMultiCharaData.GetLeaderIndex();
                // Slots are named CharaIcon01 to CharaIcon04, so i = 0 looks up CharaIcon01. A
                // missing slot or a slot without a Leader child is skipped. If the leader index is
                // outside 0 to 3, no slot shows the marker.
                for (int i = 0; i < 4; i++)
                {
			var charIcon = GameObjectUtil.FindChildAll(window.gameObject, "CharaIcon" + (i + 1).ToString("00"), true);
			var leader = charIcon != null ? GameObjectUtil.FindChildAll(charIcon, "Leader", true) : null;
			if (leader != null)
			{
				leader.SetActive(i == leaderIndex);
			}
                }

                var teamLuckObj = GameObjectUtil.FindChildAll(window.gameObject, "TeamLuck", true);
                if (teamLuckObj != null)
                {
                        // With no character data, the team luck display is hidden instead of
                        // showing values.
                        if (charParams == null || charParams.Length <= 0)
                        {
                                teamLuckObj.SetActive(false);
                        }
                        else
                        {
                                m_TeamLuckIcon = new appUILuckIcon(teamLuckObj, false);
                                m_TeamLuckIcon.Activate();
                                // Names the child labels the icon writes into, then fills them
                                // with the team's base, bonus and extended luck.
                                m_TeamLuckIcon.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "NumberLabel", "ExtLuckMax");
                                appNetworkElement.DataTeamLuck teamLuck = appBeginnerMultiCharaData.GetTeamLuck();
                                m_TeamLuckIcon.SetLuckValue(teamLuck.luck, teamLuck.bonus_luck, teamLuck.extend_luck);
                        }
                }
        }

        protected override void StateLoad_Begin(sysStateMachine state)
        {
                base.StateLoad_Begin(state);
        }
        protected override void StateLoad_Main(sysStateMachine state)
        {
                base.StateLoad_Main(state);
        }
        protected override void StateLoad_End(sysStateMachine state)
        {
                base.StateLoad_End(state);
        }
        protected override void StateOpen_Begin(sysStateMachine state)
        {
		// A guest skips the background hand-off, so the next StateOpen_Main call runs the base
		// open step at once.
		if (m_Side == Side.Guest)
		{
			m_OpenPhase = OpenPhase.Main;
			return;
		}
                // A host turns the home main background on now, and StateOpen_Main then waits for
                // it to finish opening.
                m_OpenPhase = OpenPhase.WaitHomeMainBg;

                sysViewLayer mainLayer = viewController.GetLayer("homeMain");
                if (mainLayer != null)
                {
                        appHomeMainView view = mainLayer.GetView<appHomeMainView>();
                        if (view != null)
                        {
                                view.SetBackgroundActive(true);
                        }
                }
        }
        protected override void StateOpen_Main(sysStateMachine state)
        {
                // Each call advances at most one phase. The base StateOpen_Begin runs from here,
                // not from StateOpen_Begin, so it starts only after the background hand-off has
                // finished.
                switch (m_OpenPhase)
                {
                        case OpenPhase.WaitHomeMainBg:
                                {
                                        appHomeMainView view = viewController.GetView("homeMain") as appHomeMainView;
                                        // A missing home main view counts as already opened, so
                                        // this phase cannot wait forever on it. The quest top
                                        // background is then told to hide.
                                        if(view == null || view.isBackOpened)
                                        {
                                                appHomeQuestTopView questViw = viewController.GetView("questTop") as appHomeQuestTopView;
                                                if(questViw != null)
                                                {
                                                        questViw.SetBackgroundActive(false);
                                                }

                                                m_OpenPhase = OpenPhase.WaitQuestBg;
                                        }
                                }
                                break;
                        case OpenPhase.WaitQuestBg:
                                {
                                        appHomeQuestTopView questViw = viewController.GetView("questTop") as appHomeQuestTopView;
                                        // In the same way, a missing quest top view counts as
                                        // already closed.
                                        if (questViw == null || questViw.isBackClosed )
                                        {
                                                m_OpenPhase = OpenPhase.Main;
                                        }
                                }
                                break;
                        case OpenPhase.Main:
                                base.StateOpen_Begin(state);
                                // MainWait does nothing, so the base open step runs once per
                                // StateOpen_Begin.
                                m_OpenPhase = OpenPhase.MainWait;
                                break;
                        case OpenPhase.MainWait:
                                break;
                }

        }
}

/*
 * Checks in the main state whether the day has changed, then either returns to the title scene or
 * just removes itself. While this view exists, the pause process is set to the checkDay entry,
 * which is pushed in Initialize and popped in Release. StateMain_Main steps through state.proc.
 * Step 0 decides whether to sync time with the server, step 5 waits for that request, step 10
 * sends TITLE or OK, and step 100 does nothing more. TITLE pushes the title scene and OK pops this
 * view.
 */
using Happy;

public class appCheckNextDayView : sysViewBase
{
        private enum TouchEvent
        {
                OK = 0,
                TITLE,
                MAX,
        }
        public appCheckNextDayView(string id):base(id)
        {
        }
        public override void Initialize(sysViewController controller)
        {
                base.Initialize(controller);

                // Paired with the Pop in Release, which also sets m_PauseProc back to the default.
                m_PauseProc = sysPauseProc.Push("checkDay");

                SetupTouchEvent();
        }
        public override void Release()
        {
                base.Release();

                sysPauseProc.Pop("checkDay");
                m_PauseProc = sysPauseProc.Default;
        }
        public override void UpdateEvent()
        {
                base.UpdateEvent();
        }
        public override void Update()
        {
                base.Update();
        }
        public override void UpdateBackground()
        {
                base.UpdateBackground();
        }
        private void SetupTouchEvent()
        {
                // MAX sizes the table for the two events, OK and TITLE.
                touchEvent.Initialize((int)TouchEvent.MAX);

                touchEvent.SetProcess((int)sysEventController.EventType.DEFAULT, TouchEvent.OK, OnTouchOK);
                touchEvent.SetProcess((int)sysEventController.EventType.DEFAULT, TouchEvent.TITLE, OnTouchTitle);
        }
        private bool OnTouchOK(sysEventController.Message msg)
        {
                viewController.Pop();
                return false;
        }
        private bool OnTouchTitle(sysEventController.Message msg)
        {
                // Pushes the title scene on the current scene; this handler does not pop the view.
                sysSceneManager.instance.current.PushScene("title", true);
                return false;
        }
        private void SetupButton()
        {
        }

        private void SetupUI()
        {
        }

        protected override void StateChange(sysStateMachine state)
        {
        }

        // ロード.
        protected override void StateLoad_Begin(sysStateMachine state)
        {
        }
        protected override void StateLoad_Main(sysStateMachine state)
        {
                base.StateLoad_Main(state);
        }
        protected override void StateLoad_End(sysStateMachine state)
        {
                base.StateLoad_End(state);

                SetupButton();

                SetupUI();
        }

        // 開く.
        protected override void StateOpen_Begin(sysStateMachine state)
        {
        }
        protected override void StateOpen_Main(sysStateMachine state)
        {
                state.RequestState("main");
        }
        protected override void StateOpen_End(sysStateMachine state)
        {
                base.StateOpen_End(state);
        }

        // 閉じる.
        protected override void StateClose_Begin(sysStateMachine state)
        {
        }
        protected override void StateClose_Main(sysStateMachine state)
        {
                state.RequestState("idle");
        }
        protected override void StateClose_End(sysStateMachine state)
        {
                // Set only after the close state has asked for idle.
                m_CloseEnd = true;
        }

        // メイン.
        protected override void StateMain_Begin(sysStateMachine state)
        {
                base.StateMain_Begin(state);
        }
        protected override void StateMain_Main(sysStateMachine state)
        {
                switch (state.proc)
                {
                        case 0:
                                // A time sync is considered only if the first time check or the
                                // new-day check is true. The adjust-time request is sent only when
                                // the second time check also passes; in every other case the flow
                                // goes straight to step 10.
                                if (appNetworkUtil.CheckOnlyAbsoluteTimeAndClientTime() ||
                                    appPlayerPrefs.IsPassNewDay())
                                {
                                        if (appNetworkUtil.CheckAbsoluteTimeAndClientTime())
                                        {
                                                appNetElm_AdjustTime adjustTime = new appNetElm_AdjustTime();

                                                // The completion callback hides the connecting icon
                                                // and moves from step 5 to step 10.
                                                adjustTime.OnCnctEnd =
                                                        () =>
                                                        {
                                                                appUIUtil.CloseConnectingIcon();
                                                                state.proc = 10;
                                                        };

                                                // Step 5 is set before the request is queued, so
                                                // this step never overwrites the callback's move to
                                                // 10.
                                                state.proc = 5;

                                                appUIUtil.StartConnectingIcon();

                                                appNetwork.instance.RequestAdd(adjustTime);
                                        }
                                        else
                                        {
                                                state.proc = 10;
                                        }
                                }
                                else
                                {
                                        state.proc = 10;
                                }
                                break;
                        // Stays here while the adjust-time request is in flight.
                        case 5:
                                break;
                        case 10:
                                // The new-day check is read again here, after any time sync, to
                                // choose between returning to the title and just closing.
                                if (appPlayerPrefs.IsPassNewDay())
                                {
                                        touchEvent.Send(TouchEvent.TITLE);
                                }
                                else
                                {
                                        touchEvent.Send(TouchEvent.OK);
                                }
                                // Step 100 does nothing, so the event is sent only once.
                                state.proc = 100;
                                break;
                        case 100:
                                break;
                }
        }
        protected override void StateMain_End(sysStateMachine state)
        {
                base.StateMain_End(state);
        }
}

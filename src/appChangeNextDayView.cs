/*
 * Shows a system dialog with an OK button, filled from the error101 system error message set, and
 * removes this view once the dialog has closed. The dialog is built at the end of loading.
 * Confirming it starts the dialog's close. When that close finishes, the OK touch event is sent,
 * which pops this view, and the system window is destroyed. Opening moves straight to the main
 * state and closing moves straight to idle.
 */
using Happy;

public class appChangeNextDayView : sysViewBase
{
        private enum TouchEvent
        {
                OK = 0,
                MAX,
        }
        public appChangeNextDayView(string id):base(id)
        {
        }
        public override void Initialize(sysViewController controller)
        {
                base.Initialize(controller);

                SetupTouchEvent();
        }
        public override void Release()
        {
                base.Release();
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
                // The event table is sized by MAX, so OK is the only touch event registered here.
                touchEvent.Initialize((int)TouchEvent.MAX);

                touchEvent.SetProcess((int)sysEventController.EventType.DEFAULT, TouchEvent.OK, OnTouchOK);
        }
        private bool OnTouchOK(sysEventController.Message msg)
        {
                // Pops this view off the controller. The only Send of OK comes from the dialog's
                // closed event.
                viewController.Pop();
                return false;
        }
        private void SetupButton()
        {
        }

        private void SetupUI()
        {
                var window = appSystemWindow.Create(appSystemWindow.TYPE.HAVE_OK);
                if (window != null)
                {
			// Title and text come from the message set. If the set is not found, the title is left
			// empty and a literal fallback text is shown.
			var message = appLocalMessageParam.GetMessageSet(
				appLocalMessageParam.Category.ERROR, "System", "error101");
			if (message != null)
			{
				window.valueList.SetField("Title", message.GetString("title"));
				window.valueList.SetField("Msg",   message.GetString("desc"));
			}
			else
			{
				window.valueList.SetField("Title", string.Empty);
				window.valueList.SetField("Msg",   "日付が変わりました");
			}

                        // Hides the window's Close child, so the enter button is left to dismiss
                        // the dialog.
                        window.SetChildActive("Close", false);

                        window.AddEvent(NGUIWindowBase.EVENT_ENTER, delegate(NGUIWindowBase.EventDesc desc)
                                {
                                        // Enter only starts the window's close; the view is popped
                                        // later, when the closed event fires.
                                        appSystemWindow.instance.Disactivate();
                                });

                        window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc)
                                {
                                        // Sends OK before destroying the window; OnTouchOK then
                                        // pops this view.
                                        if (touchEvent != null)
                                        {
                                                touchEvent.Send(TouchEvent.OK);
                                        }
                                        appSystemWindow.Destroy();
                                });
                }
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

                // The dialog is built only after the base load end step has run.
                SetupUI();
        }

        // 開く.
        protected override void StateOpen_Begin(sysStateMachine state)
        {
        }
        protected override void StateOpen_Main(sysStateMachine state)
        {
                // Opening does no work of its own and moves straight to main on the first call.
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
                // Closing also moves straight to idle, and StateClose_End then sets m_CloseEnd.
                state.RequestState("idle");
        }
        protected override void StateClose_End(sysStateMachine state)
        {
                m_CloseEnd = true;
        }

        // メイン.
        protected override void StateMain_Begin(sysStateMachine state)
        {
                base.StateMain_Begin(state);
        }
        protected override void StateMain_Main(sysStateMachine state)
        {
        }
        protected override void StateMain_End(sysStateMachine state)
        {
                base.StateMain_End(state);
        }
}

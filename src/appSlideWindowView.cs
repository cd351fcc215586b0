/*
 * Runs a slide-in message window that has one action button and a close button, built from a
 * prefab loaded through the asset loader. SetMessageSet must be called before the load step
 * reaches setup, because that is the only place where the title, message and button text are
 * filled in. The action button closes the window and, once closing completes, runs the action set
 * with SetOnSingle. The close button marks the close as a cancel, so that action is skipped.
 */
using System;
using UnityEngine;

public class appSlideWindowView : appUIWindowViewBase
{
	/// <summary>
	/// Indexed by (int)WindowType, so SINGLE (0) selects the "Slide" key used for activation and
	/// for every window lookup in this class.
	/// </summary>
	private readonly string[] WINDOW_KEYS = {"Slide"};
	
	public enum WindowType
	{
		SINGLE,
		MAX,
	}
	
	private enum TouchEvent
	{
		RETURN,
		SINGLE,
		MAX,
	}
	
	private enum MessageCategory
	{
		None = 0,
		Official,
		Refund,
		QAndA,
		MAX = QAndA,
		Start = Official,
	}
	
	/// <summary>
	/// Keeps a label's text apart from the label itself. Text set before the prefab is loaded is
	/// held and written once SetLabel attaches a label. Null or empty text is never written, so the
	/// label keeps its existing text.
	/// </summary>
	private class LabelExt
	{
		public UILabel label;
		private string text = string.Empty;

		public LabelExt()
		{
			// NOP
		}

		public LabelExt(UILabel in_label)
		{
			SetLabel(in_label);
		}
		
		public void SetLabel(UILabel in_label)
		{
			label = in_label;
			if(label != null && !string.IsNullOrEmpty(text))
			{
				label.text = text;
			}
		}
		
		public void SetText(string in_text)
		{
			text = in_text;
			if(label != null && !string.IsNullOrEmpty(text))
			{
				label.text = in_text;
			}
		}
	}
	
	private static readonly string RESOURCE_PATH = "Prefabs/UI/Home/Panel_SlideWindow.prefab";
	
	private WindowType m_Type = WindowType.MAX;
	/// <summary>
	/// MAX means no action button press has been handled yet; OnSingle uses this to accept only the
	/// first press.
	/// </summary>
	private TouchEvent m_EventIndex = TouchEvent.MAX;

	private LabelExt m_Title = new LabelExt();
	private LabelExt m_Message = new LabelExt();
	private appMessageParam.MessageSet m_MsgSet;

	private LabelExt[] m_Buttons;
	
	/// <summary>
	/// Set by the first close press; it blocks repeated close handling and makes StateClose_End
	/// skip the m_OnSingle callback.
	/// </summary>
	bool m_IsCancel;

	Action m_OnSingle;
	
	public appSlideWindowView(string id, WindowType type) : base(id)
	{
		m_Type = type;
	}

	protected override NGUIWindowBase ActivateWindow()
	{
		return Window.Activate(WINDOW_KEYS[(int)m_Type]);
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		touchEvent.Initialize((int)TouchEvent.MAX);

		touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.RETURN, new sysEventController.EventProcess(OnTouchClose));
		touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.SINGLE, new sysEventController.EventProcess(OnSingle));
	}

	public override void Release()
	{
		base.Release();
	}

	public override void Update()
	{
		base.Update();
	}
	
	/// <summary>
	/// MessageSetup must run before LabelsButtonSetup. Its SetButtonLabel call stores the button
	/// text in a new m_Buttons[0] before any label exists. LabelsButtonSetup then attaches the
	/// "SingleButton" label to that same entry, which writes the stored text.
	/// </summary>
	private void CompornentsSetup()
	{
		NGUIWindowBase window = null;

		if(m_Type == WindowType.SINGLE)
		{
			window = Window.GetWindow(WINDOW_KEYS[0]);
			if(window != null)
			{
				MessageSetup();

				string[] lebelKeys = {"SingleButton"};
				LabelsButtonSetup(window, lebelKeys);
			}
		}
	}
	
	/// <summary>
	/// Existing entries are reused, so text stored earlier survives and only the label is swapped
	/// in. Keys past the array length are skipped: a one-entry array with two keys binds only the
	/// first key.
	/// </summary>
	private void LabelsButtonSetup(NGUIWindowBase window, string[] keys)
	{
		if(m_Buttons == null)
		{
			m_Buttons = new LabelExt[keys.Length];
		}

		for(int i = 0 ; i < keys.Length ; i++)
		{
			if(m_Buttons.Length <= i)
			{
				continue;
			}

			LabelExt com = m_Buttons[i];

			UILabel label = window.valueList.GetFieldUILabel (keys[i]);
			if(com == null)
			{
				com = new LabelExt(label);
			}
			else
			{
				com.SetLabel(label);
			}

			m_Buttons[i] = com;
		}
	}
	
	private void ButtonSetup()
	{
		m_BtnContainer.BindButtonToEvent("SingleButton", TouchEvent.SINGLE);
		m_BtnContainer.BindButtonToEvent("CloseButton", TouchEvent.RETURN);
	}

	/// <summary>
	/// The first call plays the back sound, marks the close as a cancel and closes through the
	/// base; later calls return false and do nothing.
	/// </summary>
	protected override bool OnTouchClose(sysEventController.Message msg)
	{
		if(m_IsCancel)
		{
			return false;
		}

		appSoundManager.instance.PlaySE("btnBack");
		m_IsCancel = true;
		
		return base.OnTouchClose(msg);
	}

	/// <summary>
	/// Only the first press is handled, because m_EventIndex leaves MAX here and is never reset in
	/// this class. Closing then runs with m_IsCancel still false, so StateClose_End calls
	/// m_OnSingle.
	/// </summary>
	private bool OnSingle(sysEventController.Message msg)
	{
		if(m_EventIndex != TouchEvent.MAX)
		{
			return false;
		}

		appSoundManager.instance.PlaySE("btnNext");
		m_EventIndex = TouchEvent.SINGLE;

		OnTouchReturn(null);
		return false;
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// NOP
	}

	/// <summary>
	/// Steps through proc: 0 waits until the atlas container is idle before queuing the prefab, 10
	/// waits for the load and builds the window, and 20 hands over to the idle state.
	/// </summary>
	protected override void StateLoad_Main(sysStateMachine state)
	{
	  switch(state.proc)
	  {
	  case 0:
		  if(!appUIAtlasContainer.instance.IsBusy())
		  {
			  m_Requests.Add("commonWindow", appAsset.loader.LoadBuiltin(true, RESOURCE_PATH, null));
			  
			  state.proc = 10;
		  }
		  break;
	  
	  case 10:
		  if(m_Requests.IsLoaded())
		  {
			  sysAssetLoader.RequestInfo req = m_Requests.Get("commonWindow");
			  if(req != null)
			  {
				  SetupLoadedWindowObject(req);
			  }
			  CompornentsSetup();
			  ButtonSetup();
			  
			  state.proc = 20;
		  }
		  break;
		
	  case 20:
		  state.RequestState("idle");
		  // 100 matches no case, so any later calls in this state do nothing.
		  state.proc = 100;
		  break;
	  }
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		// NOP
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		base.StateOpen_Begin(state);

		// Runs after the base has activated the window, so the scroll view is back at its start on
		// every open.
		SetScroll();
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		base.StateClose_End(state);

		// キャンセルの場合は遷移しない
		if(m_IsCancel)
		{
			return;
		}
		
		if(m_OnSingle != null)
		{
			m_OnSingle();
		}
	}
	
	public void SetMessageSet(appMessageParam.MessageSet msgSet)
	{
		m_MsgSet = msgSet;
	}

	private void SetTitle(string title)
	{
		if(m_Title != null)
		{
			m_Title.SetText(title);
		}
	}
	
	/// <summary>
	/// Fills the title, message and button text from the "title", "msg" and "btn_mig" entries. It
	/// returns without changes if no message set was given or the window is missing.
	/// </summary>
	private void MessageSetup()
	{
		if(m_MsgSet == null)
		{
			return;
		}

		NGUIWindowBase window = Window.GetWindow(WINDOW_KEYS[0]);
		if (window == null)
		{
			return;
		}
		m_Title.SetLabel(window.valueList.GetFieldUILabel("Title"));
		SetTitle(m_MsgSet.GetString("title"));
		
		m_Message.SetLabel(window.valueList.GetFieldUILabel("msg1"));
		m_Message.SetText(m_MsgSet.GetString("msg"));
		
		//リポジションのかかるオブジェクトの座標更新
		GameObject grid = window.valueList.GetFieldGameObject("grid");
		
		if (grid != null)
		{
			UIGridArrange arrange = grid.GetComponent<UIGridArrange>();
			
			if (arrange != null)
			{
				// Repositions after the texts are written so the grid lays out its children using
				// the new label sizes.
				arrange.Reposition();
			}
		}

		SetButtonLabel(m_MsgSet.GetString("btn_mig"), 0);
	}
	
	private void SetScroll()
	{
		NGUIWindowBase window = Window.GetWindow(WINDOW_KEYS[0]);
		if (window == null)
		{
			return;
		}

		//スクロールビューの座標初期化
		GameObject scroll = window.valueList.GetFieldGameObject("scroll");
		if(scroll != null)
		{
			UIScrollViewExt sex = scroll.gameObject.GetComponent<UIScrollViewExt>();
			if(sex != null)
			{
				sex.ResetPositionForce();
			}
		}
	}
	
	/// <summary>
	/// When m_Buttons is still null, this creates a one-entry array with no label, ignores index,
	/// and leaves the text waiting for LabelsButtonSetup. After that, index must be inside
	/// m_Buttons, and a null entry is ignored.
	/// </summary>
	public void SetButtonLabel(string msg, int index)
	{
		if(m_Buttons == null)
		{
			m_Buttons = new LabelExt[1];
			m_Buttons[0] = new LabelExt();
			m_Buttons[0].SetText(msg);

			return;
		}

		LabelExt com = m_Buttons[index];
		if(com != null)
		{
			com.SetText(msg);
		}
	}
	
	public void SetOnSingle(Action action)
	{
		m_OnSingle = action;
	}
}

/*
 * Runs a menu panel of miscellaneous options. Each button raises a touch event whose handler
 * pushes or close-pushes another view, pushes the title scene, or pops this view. Loading builds
 * the button container, binds the fixed buttons, relabels the invite button and turns on the home
 * main view's background. On each open the invite button is shown and bound only for a beginner
 * with no friends; otherwise it is hidden. The home characters are hidden once the panel has
 * opened, and the close handler shows them again when popping.
 */
using UnityEngine;

public class appOtherTopView : sysViewBase
{
	/// <summary>
	/// MAX sizes the event table and must stay after every handled value; NONE comes after it and
	/// has no slot.
	/// </summary>
	public enum TouchEvent
	{
		INFORMATION,
		GAME_INFO,
		OFFICIAL,
		SUPORT,
		TITLE,
		OPTION,
		OTHER,
		BACKUP,
		INVITE,
		CLOSE,
		MAX,
		NONE
	}

	private appUIButtonContainer m_BtnContainer;

	private appUiOpenCloseController m_OpenClose;

	public appOtherTopView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		this.SetupTouchEvent();
	}

	/// <summary>
	/// The base view is released before the container here. The null reset makes a repeated call
	/// skip the container.
	/// </summary>
	public override void Release()
	{
		base.Release();
		if (this.m_BtnContainer != null)
		{
			this.m_BtnContainer.Release();
			this.m_BtnContainer = null;
		}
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
		base.touchEvent.Initialize((int)TouchEvent.MAX);
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.INFORMATION, new sysEventController.EventProcess(this.OnInformation));
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.GAME_INFO, new sysEventController.EventProcess(this.OnGameInfo));
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.OFFICIAL, new sysEventController.EventProcess(this.OnOfficial));
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.SUPORT, new sysEventController.EventProcess(this.OnSuport));
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.TITLE, new sysEventController.EventProcess(this.OnTitle));
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.OPTION, new sysEventController.EventProcess(this.OnOption));
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.OTHER, new sysEventController.EventProcess(this.OnOther));
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.BACKUP, new sysEventController.EventProcess(this.OnBackup));
		// CLOSE and INVITE get handlers here, but the invite button is bound only when
		// StateOpen_Begin decides to show it.
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.CLOSE, new sysEventController.EventProcess(this.OnTouchClose));
		base.touchEvent.SetProcess(0, appOtherTopView.TouchEvent.INVITE, new sysEventController.EventProcess(this.OnInvite));
	}

	private bool OnInformation(sysEventController.Message msg)
	{
		// The info view receives the id of the controller's current layer at the time of the tap.
		base.viewController.Push("info", new appInfomationView("info", base.viewController.GetCurrentLayer().GetId()));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnGameInfo(sysEventController.Message msg)
	{
		base.viewController.Push("homeTips", new appHomeOtherTipsView("homeTips"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	/// <summary>
	/// This path plays no sound, unlike the other navigation handlers.
	/// </summary>
	private bool OnOfficial(sysEventController.Message msg)
	{
		base.viewController.ClosePush("official", new appHomeOfficialSitesView("official"));
		return false;
	}

	private bool OnSuport(sysEventController.Message msg)
	{
		base.viewController.ClosePush("otherSuport", new appHomeOtherSuportView("otherSuport"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnTitle(sysEventController.Message msg)
	{
		// Leaves the view stack untouched and pushes the title scene onto the current scene.
		sysSceneManager.instance.current.PushScene("title");
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnOption(sysEventController.Message msg)
	{
		base.viewController.ClosePush("option", new appHomeOtherOptionView("option"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnOther(sysEventController.Message msg)
	{
		base.viewController.ClosePush("otherInOther", new appHomeOtherInOtherView("otherInOther"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnBackup(sysEventController.Message msg)
	{
		base.viewController.ClosePush("backup", new appHomeOtherBackupView("backup"));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnInvite(sysEventController.Message msg)
	{
		base.viewController.ClosePush("invite", new appHomeOtherInviteView("invite", appHomeOtherInviteView.DispType.OnMenu));
		appSoundManager.instance.PlaySE("btnNext", 1f);
		return false;
	}

	private bool OnTouchClose(sysEventController.Message msg)
	{
		// Pops this view and restores the home characters that StateOpen_End hid.
		base.viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack", 1f);
		appHomeCharaManager.instance.SetDisp(true);
		return false;
	}

	private void SetupButton()
	{
		// Bound with no sound because the handlers play their own, apart from OnOfficial, which
		// plays none.
		this.m_BtnContainer.BindButtonToEvent("btn_info", appOtherTopView.TouchEvent.INFORMATION, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("btn_gameInfo", appOtherTopView.TouchEvent.GAME_INFO, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("btn_official", appOtherTopView.TouchEvent.OFFICIAL, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("btn_support", appOtherTopView.TouchEvent.SUPORT, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("btn_toTitle", appOtherTopView.TouchEvent.TITLE, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("btn_option", appOtherTopView.TouchEvent.OPTION, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("btn_other", appOtherTopView.TouchEvent.OTHER, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("btn_backup", appOtherTopView.TouchEvent.BACKUP, null, 0f);
		this.m_BtnContainer.BindButtonToEvent("Close", appOtherTopView.TouchEvent.CLOSE, null, 0f);
	}

	private void SetupUI()
	{
		// If btn_invite or its label is missing, nothing changes. When the label exists, the font
		// size is always set to 26. Its text is replaced only when the message lookup returns a
		// non-empty string, so otherwise the prefab's text stays.
		GameObject gameObject = GameObjectUtil.FindChildAll(this.m_BtnContainer.RootObject, "btn_invite", true);
		if (gameObject != null)
		{
			UILabel uILabel = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, "btn_label", true);
			if (uILabel != null)
			{
				string key = "invite_android";
				uILabel.fontSize = 26;
				string @string = appMessageParam.GetString(appMessageParam.Category.UI, "Other", "Top", key);
				if (!string.IsNullOrEmpty(@string))
				{
					uILabel.text = @string;
				}
			}
		}
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		base.m_Requests.Add("otherTop", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Other/Panel_OtherTop.prefab", null), false);
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		base.StateLoad_Main(state);
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);
		// The request key otherTop must match the one used in StateLoad_Begin.
		this.m_BtnContainer = appUIUtil.SetupButtonContainer(base.m_Requests.Get("otherTop"), base.GetId());
		this.m_OpenClose = new appUiOpenCloseController();
		this.m_OpenClose.Initialize(this.m_BtnContainer.RootObject);
		this.SetupButton();
		this.SetupUI();
		// Turns on the home main view's background only if a homeMain layer holding that view
		// exists; a missing layer or view is skipped.
		sysViewLayer layer = base.viewController.GetLayer("homeMain");
		if (layer != null)
		{
			appHomeMainView view = layer.GetView<appHomeMainView>();
			if (view != null)
			{
				view.SetBackgroundActive(true);
			}
		}
		this.m_BtnContainer.RootObject.SetActive(false);
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		this.m_BtnContainer.RootObject.SetActive(true);
		this.m_OpenClose.Open();
		// Checked on every open, so the button follows the current friend count and beginner flag.
		// Binding happens here rather than in SetupButton, so the invite event can fire only after
		// an open that met the condition.
		if (appPlayerPrefs.GetFriendCount() == 0 && appPlayerPrefs.playerData.is_beginner)
		{
			UIButtonViewMessage uIButtonViewMessage = this.m_BtnContainer.BindButtonToEvent("btn_invite", appOtherTopView.TouchEvent.INVITE, null, 0f);
			if (uIButtonViewMessage != null)
			{
				uIButtonViewMessage.gameObject.SetActive(true);
			}
		}
		else
		{
			GameObject gameObject = GameObjectUtil.FindChildAll(this.m_BtnContainer.RootObject, "btn_invite", true);
			if (gameObject != null)
			{
				gameObject.SetActive(false);
			}
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		if (this.m_OpenClose.IsOpened)
		{
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		base.StateOpen_End(state);
		// Hides the home characters once the panel has fully opened; OnTouchClose shows them
		// again.
		appHomeCharaManager.instance.SetDisp(false);
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		this.m_OpenClose.Close();
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		if (this.m_OpenClose.IsClosed)
		{
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		this.m_CloseEnd = true;
		this.m_BtnContainer.RootObject.SetActive(false);
	}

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

	/// <summary>
	/// Splits an elapsed span in seconds into hours and minutes, and always returns true. Anything
	/// under 60 seconds reports 1 minute, never 0. For 150 seconds, 150 / 60 = 2 gives 0 h 2 m. For
	/// 7500 seconds, 125 minutes gives 2 h 5 m. Leftover seconds are dropped by integer division.
	/// </summary>
	private bool ConvUnixElapsedTime(long elapsedTime, out int hours, out int minutes)
	{
		hours = 0;
		minutes = 0;
		if (elapsedTime < 60L)
		{
			hours = 0;
			minutes = 1;
			return true;
		}
		elapsedTime /= 60L;
		if (elapsedTime < 60L)
		{
			hours = 0;
			minutes = (int)elapsedTime;
			return true;
		}
		hours = (int)(elapsedTime / 60L);
		minutes = (int)elapsedTime % 60;
		return true;
	}
}

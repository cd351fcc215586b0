/*
 * Lets the player type a numeric friend code, checks it locally and asks the server for the
 * matching user. After the panel prefab loads, the view shows the player's own code, binds Return
 * and Search, and starts with the input field's collider disabled. The collider follows the view's
 * input state through the OnInputEnable and OnInputDisable overrides, so the field can be tapped
 * only while input is enabled. On entering main, beginners get a window that closes the view
 * instead. A successful search stores the result in appHomeParams and swaps in
 * appHomeFriendSearchResultView, which reads it back.
 */
using System.Text;

using UnityEngine;

public class appHomeFriendSearchView : sysViewBase
{
	private appUIButtonContainer m_BtnContainer;
	private appUiOpenCloseController m_OpenClose;
	private UIInput m_InputId;
	/// <summary>
	/// The collider on the input object. Turning it off makes the text field untappable, and its
	/// state is kept in step with view input.
	/// </summary>
	private BoxCollider2D m_Collider;

	private readonly string RESOURCE_PATH = "Prefabs/UI/Friend/Panel_FriendSearch.prefab";

	public appHomeFriendSearchView(string id) : base(id) { }

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)State.MAIN, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess((int)State.MAIN, TouchEvent.SEARCH, OnSearch);
	}

	private void Setup()
	{
		ObjectsSetup();
		BindEvent();
	}

	private void ObjectsSetup()
	{
		GameObject inputObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Input", true);
		if (inputObj != null)
		{
			m_InputId = inputObj.GetComponent<UIInput>();
			m_Collider = inputObj.GetComponent<BoxCollider2D>();
			if (m_Collider != null)
			{
				// Starts disabled; the OnInputEnable override turns it on.
				m_Collider.enabled = false;
			}
		}

		GameObject yourIdObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Id", true);
		if (yourIdObj != null)
		{
			UILabel yourIdLabel = GameObjectUtil.FindChildComponentAll<UILabel>(yourIdObj, "Value", true);
			if (yourIdLabel != null)
			{
				// The custom format pads to nine digits with group separators from the current
				// culture, for example 12345 becomes 000,012,345 in en-US.
				yourIdLabel.text = appPlayerPrefs.playerData.friend_code.ToString("000,000,000");
			}
		}
	}

	private void BindEvent()
	{
		m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN, "btnBack");
		m_BtnContainer.BindButtonToEvent("Btn_Search", TouchEvent.SEARCH);
	}

	public override void Release()
	{
		if (m_BtnContainer != null)
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		base.Release();
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, RESOURCE_PATH));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysAssetLoader.RequestInfo info = m_Requests.Get(GetId());
		if (info != null)
		{
			m_BtnContainer = appUIUtil.SetupButtonContainer(info, GetId());

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize(m_BtnContainer.RootObject);

			Setup();

			m_BtnContainer.RootObject.SetActive(false);
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		m_BtnContainer.RootObject.SetActive(true);
		m_OpenClose.Open();

		// Input stays off while the open animation plays.
		OnInputDisable();
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		if (m_OpenClose.IsOpened)
		{
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		m_OpenClose.Close();

		// Disabling the collider at close start stops the field from opening the keyboard during
		// the close animation.
		if (m_Collider != null)
		{
			m_Collider.enabled = false;
		}
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		if (m_OpenClose.IsClosed)
		{
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
		m_BtnContainer.RootObject.SetActive(false);
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		// When a beginner enters main, a single window is pushed whose OK closes this view with
		// the back sound. The early return skips base.StateMain_Begin, but only if both the
		// message set and the window exist.
		if (appPlayerPrefs.playerData.is_beginner)
		{
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Friend", "Search");
			if (messageSet != null)
			{
				appCommonWindowView window = new appCommonWindowView("begnner", appCommonWindowView.WindowType.SINGLE, false);
				if (window != null)
				{
					window.SetTitle(messageSet.GetString("beginnerTitle"));
					window.SetMessage(messageSet.GetString("beginnerMsg"));

					string str = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
					window.SetButtonLabel(str, 0);
					window.SetOnSingle(() =>
						{
							OnTouchReturn(null);

							appSoundManager.instance.PlaySE("btnBack");
						});

					viewController.Push(window.GetId(), window);

					return;
				}
			}
		}

		base.StateMain_Begin(state);

	}

	protected override void StateMain_End(sysStateMachine state)
	{
		base.StateMain_End(state);
	}

	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		// Return is ignored while the on-screen keyboard is visible, so the keyboard is dismissed
		// before the view closes.
		if (TouchScreenKeyboard.visible)
		{
			return false;
		}

		return base.OnTouchReturn(msg);
	}

	/// <summary>
	/// Checks run in order: keyboard visible, missing input, then input is disabled, then empty
	/// text, unparsable or negative text, and finally the player's own code. Each rejection pushes
	/// a window whose OK enables input again. Returns false on every path.
	/// </summary>
	private bool OnSearch(sysEventController.Message msg)
	{
		if (TouchScreenKeyboard.visible)
		{
			return false;
		}

		if (m_InputId == null)
		{
			return false;
		}

		OnInputDisable();

		bool isEmpty = false;
		string text = m_InputId.value;
		appCommonWindowView window = null;

		isEmpty = string.IsNullOrEmpty(text);
		if (isEmpty)
		{
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Friend", "Search");
			if (messageSet != null)
			{
				window = new appCommonWindowView("searchResult", appCommonWindowView.WindowType.SINGLE, false);
				if (window != null)
				{
					window.SetTitle(messageSet.GetString("inputEmptyTitle"));
					window.SetMessage(messageSet.GetString("inputEmptyMsg"));

					string str = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
					window.SetButtonLabel(str, 0);
					window.SetOnSingle(OnInputEnable);
					viewController.Push(window.GetId(), window);

					appSoundManager.instance.PlaySE("btnNext");
				}
			}
			return false;
		}

		long searchId = 0;
		bool isInvalid = false;

		// long.TryParse with default styles allows a sign and surrounding spaces. "abc" fails the
		// parse, "-5" parses but fails the non-negative check, and "123" passes both.
		isInvalid |= !long.TryParse(text, out searchId);
		isInvalid |= !(searchId >= 0);
		if (isInvalid)
		{
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Friend", "Search");
			if (messageSet != null)
			{
				window = new appCommonWindowView("searchResult", appCommonWindowView.WindowType.SINGLE, false);
				if (window != null)
				{
					window.SetTitle(messageSet.GetString("invalidTitle"));
					window.SetMessage(messageSet.GetString("invalidMsg"));

					string str = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
					window.SetButtonLabel(str, 0);
					window.SetOnSingle(OnInputEnable);
					viewController.Push(window.GetId(), window);

					appSoundManager.instance.PlaySE("btnNext");
				}
			}

			return false;
		}

		// Searching for one's own code is refused before any request is sent.
		if (searchId == appPlayerPrefs.playerData.friend_code)
		{
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Friend", "Search");
			if (messageSet != null)
			{
				window = new appCommonWindowView("searchResult", appCommonWindowView.WindowType.SINGLE, false);
				if (window != null)
				{
					window.SetTitle(messageSet.GetString("ownTitle"));
					window.SetMessage(messageSet.GetString("ownMsg"));

					string str = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
					window.SetButtonLabel(str, 0);
					window.SetOnSingle(OnInputEnable);
					viewController.Push(window.GetId(), window);

					appSoundManager.instance.PlaySE("btnNext");
				}
			}

			return false;
		}

		appNetElm_FriendFind.Request req = new appNetElm_FriendFind.Request();
		if (req != null)
		{
			req.friend_code = searchId;
		}

		appNetElm_FriendFind elm = new appNetElm_FriendFind(req);
		if (elm != null)
		{
			elm.OnSuccess = OnSearchSuccess;
			elm.OnErrBegin = OnSearchErrorBegin;
			elm.OnError = OnSearchError;
		}

		// Input stays disabled until OnSearchSuccess or OnSearchError runs.
		appNetwork.instance.RequestAdd(elm);

		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("connecting");
		}

		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}

	private void OnSearchSuccess(appNetworkElement elm)
	{
		appNetElm_FriendFind.Response response = elm.GetResponse<appNetElm_FriendFind.Response>();
		if (response != null)
		{
			// The found user is stored for the result view, which takes only the first entry. If
			// the response is null, only the overlay and input are restored.
			appHomeParams.Instance.SetFoundFriend(response.friend_user);
			viewController.ClosePush("searchResult", new appHomeFriendSearchResultView("searchResult"));
		}

		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}

		OnInputEnable();
	}

	private void OnSearchErrorBegin()
	{
		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
	}

	/// <summary>
	/// The overlay has already been removed by OnSearchErrorBegin, so only input needs restoring.
	/// </summary>
	private void OnSearchError(appNetworkElement elm)
	{
		OnInputEnable();
	}

	/// <summary>
	/// These overrides keep the input collider in step with the base view's input state.
	/// </summary>
	public override void OnInputEnable()
	{
		base.OnInputEnable();

		if (m_Collider != null)
		{
			m_Collider.enabled = true;
		}
	}

	public override void OnInputDisable()
	{
		base.OnInputDisable();

		if (m_Collider != null)
		{
			m_Collider.enabled = false;
		}
	}

	private enum TouchEvent
	{
		RETURN,
		SEARCH,
		MAX
	}
}

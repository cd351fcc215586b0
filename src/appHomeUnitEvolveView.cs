/*
 * Shows the evolution options for one owned character and sends the chosen evolve or mutate
 * request to the server. The view runs in a stack-based view controller and moves through load,
 * open, optional tutorial, main and close states. Loading builds UIUnitEvolve, which creates one
 * page and one tab for each normal-evolve or mutate recipe of the character. BindEvent then wires
 * buttons by the "Page_NN", "MaterialCharaButton_NN" and "Btn_Tab_NN" names that this construction
 * assigns, so it must run after it. The current page index in m_UI is shared state: the confirm
 * window, the request and the success handlers all read it. On success the stored player data is
 * replaced and a direction view or a status view takes this view's place.
 */
using UnityEngine;

public class appHomeUnitEvolveView : sysViewBase
{
	/// <summary>
	/// charId is the owned character's id. It selects the base icon and the character data for the
	/// pages, and it is sent as user_char_id in both the evolve and the mutate request.
	/// </summary>
	public appHomeUnitEvolveView(string viewId, long charId) : base(viewId)
	{
		this.m_SelectedId = charId;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// The table is sized by TouchEvent.MAX so that each enum value below MAX gets its own
		// handler slot.
		base.touchEvent.Initialize((int)TouchEvent.MAX);
		base.touchEvent.SetProcess(0, TouchEvent.RETURN, new sysEventController.EventProcess(this.OnTouchReturn));
		base.touchEvent.SetProcess(0, TouchEvent.CHANGE_TAB, new sysEventController.EventProcess(this.OnChangeTab));
		base.touchEvent.SetProcess(0, TouchEvent.SHOW_STATUS, new sysEventController.EventProcess(this.OnShowStatus));
		base.touchEvent.SetProcess(0, TouchEvent.EVOLVE, new sysEventController.EventProcess(this.OnEvolve));
		// Adds a "tutorial" state next to the base states. StateOpen_Main enters it instead of
		// "main" when IsTutorial returns true.
		base.m_State.AddState("tutorial", new sysStateMachine.StateMethod(this.StateTutorial_Begin), new sysStateMachine.StateMethod(this.StateTutorial_Main), new sysStateMachine.StateMethod(this.StateTutorial_End));
	}

	/// <summary>
	/// Buttons are found by name. Each loop counts up from 01 using two-digit, one-based suffixes
	/// and stops at the first missing name, so a gap in numbering ends the binding. Only objects
	/// renamed by UIUnitEvolve and UICharaMaterial are found.
	/// </summary>
	private void BindEvent(GameObject root)
	{
		this.m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN, "btnBack", 1f);
		UIButton searchButton = this.m_BtnContainer.GetSearchButton("BaseCharaButton");
		if (searchButton != null)
		{
			NGUIButtonHoldExtention baseHold = this.m_BtnContainer.BindHoldButtonToEvent(searchButton, TouchEvent.SHOW_STATUS);
			if (baseHold != null)
			{
				// Press-and-hold on the base icon sends SHOW_STATUS to this view's id, with an
				// "isBase" flag that OnShowStatus reads.
				baseHold.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS);
				baseHold.values.SetField("isBase", true);
			}
		}
		// Pages are searched from Page_01 upward. With three recipes this finds Page_01 to Page_03
		// and stops when Page_04 is missing.
		int page = 1;
		GameObject gameObject = GameObjectUtil.FindChildAll(root, "Page_" + page.ToString("00"), true);
		while (gameObject != null)
		{
			searchButton = GameObjectUtil.FindChildComponentAll<UIButton>(gameObject, "EvolvedCharaButton", true);
			if (searchButton != null)
			{
				NGUIButtonHoldExtention evolvedHold = this.m_BtnContainer.BindHoldButtonToEvent(searchButton, TouchEvent.SHOW_STATUS);
				if (evolvedHold != null)
				{
					evolvedHold.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS);
					evolvedHold.values.SetField("isEvolved", true);
					// The stored index is zero-based, matching m_Pages, so Page_02 stores 1 for
					// GetEvolvedId.
					evolvedHold.values.SetField("index", page - 1);
				}
			}
			int index = 1;
			searchButton = GameObjectUtil.FindChildComponentAll<UIButton>(gameObject, "MaterialCharaButton_" + index.ToString("00"), true);
			while (searchButton != null)
			{
				NGUIButtonHoldExtention materialHold = this.m_BtnContainer.BindHoldButtonToEvent(searchButton, TouchEvent.SHOW_STATUS);
				if (materialHold != null)
				{
					materialHold.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS);
					materialHold.values.SetField("isMaterial", true);
					// The index is stored as a "page,material" string, both zero-based. For
					// example, the second material icon on the first page stores "0,1", which
					// OnShowStatus splits on the comma.
					materialHold.values.SetField("index", (page - 1) + "," + (index - 1));
				}
				// The pre-increment moves to the next suffix before searching, so _01 is followed
				// by _02.
				searchButton = GameObjectUtil.FindChildComponentAll<UIButton>(gameObject, "MaterialCharaButton_" + (++index).ToString("00"), true);
			}
			gameObject = GameObjectUtil.FindChildAll(root, "Page_" + (++page).ToString("00"), true);
		}
		// Tabs are searched under the root, not under a page. When there is only one recipe,
		// UIUnitEvolve hides the unrenamed "Btn_Tab" template, so no "Btn_Tab_01" exists and this
		// loop binds nothing.
		page = 1;
		searchButton = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_Tab_" + page.ToString("00"));
		while (searchButton != null)
		{
			UIButtonViewMessage uIButtonViewMessage = this.m_BtnContainer.BindButtonToEvent(searchButton, TouchEvent.CHANGE_TAB, "btnNext", 1f);
			if (uIButtonViewMessage != null)
			{
				// The zero-based tab index is stored for OnChangeTab, which passes it straight to
				// PageChange.
				uIButtonViewMessage.values.SetField("index", page - 1);
			}
			searchButton = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_Tab_" + (++page).ToString("00"));
		}
		// Whether this button is clickable is decided later by PageChange, not here.
		this.m_BtnContainer.BindButtonToEvent("Btn_Evolve", TouchEvent.EVOLVE);
	}

	/// <summary>
	/// Forwards the per-frame update to the UI so its icons can finish loading. StateLoad_Main
	/// polls that progress through IsIconsSetuped.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (this.m_UI != null)
		{
			this.m_UI.Update();
		}
	}

	/// <summary>
	/// Releases the button container, clears the shared home selection, then releases the UI tree,
	/// and calls the base release last. Each field is nulled so that Update and later calls skip
	/// it.
	/// </summary>
	public override void Release()
	{
		if (this.m_BtnContainer != null)
		{
			this.m_BtnContainer.Release();
			this.m_BtnContainer = null;
		}
		appHomeParams.Instance.ResetSelected();
		if (this.m_UI != null)
		{
			this.m_UI.Release();
			this.m_UI = null;
		}
		base.Release();
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The "unitEvolve" key registered here is the same key StateLoad_Main uses to fetch the
		// loaded prefab.
		this.m_Requests.Add("unitEvolve", appAsset.loader.LoadBuiltin(true, this.RESOURCE_PATH, null));
	}

	/// <summary>
	/// state.proc is a step counter. Step 0 waits for the prefab and builds everything, step 10
	/// waits until all icons report set up, and 100 parks the machine after "idle" is requested so
	/// that neither case runs again.
	/// </summary>
	protected override void StateLoad_Main(sysStateMachine state)
	{
		switch (state.proc)
		{
		case 0:
			if (this.m_Requests.IsLoaded())
			{
				sysAssetLoader.RequestInfo requestInfo = this.m_Requests.Get("unitEvolve");
				if (requestInfo != null)
				{
					this.m_BtnContainer = appUIUtil.SetupButtonContainer(requestInfo, "unitEvolve");
					this.m_OpenClose = new appUiOpenCloseController();
					this.m_OpenClose.Initialize(this.m_BtnContainer.RootObject);
					// The UI must exist before BindEvent, because BindEvent searches for the page,
					// tab and material names that this constructor assigns.
					this.m_UI = new UIUnitEvolve(this.m_BtnContainer.RootObject, this.m_SelectedId);
					this.BindEvent(this.m_BtnContainer.RootObject);
					// Selecting page 0 sets m_CurrentIndex, the evolve label, the tab look, the
					// alert text and the enabled state of the evolve button before the view is
					// shown.
					this.m_UI.PageChange(0);
					// The panel stays hidden until StateOpen_Begin activates it.
					this.m_BtnContainer.RootObject.SetActive(false);
					// 0xA is 10, the icon-wait step handled below.
					state.proc = 0xA;
				}
			}
			break;
		case 10:
			// Waits for the base icon and every page's material icons. Until then the view stays
			// in the load state.
			if (this.m_UI.IsIconsSetuped())
			{
				state.RequestState("idle");
				// 0x64 is 100, which matches no case, so this method does nothing while the state
				// change is pending.
				state.proc = 0x64;
			}
			break;
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// The root must be active before the open animation starts, or the controller would
		// animate hidden objects.
		this.m_BtnContainer.RootObject.SetActive(true);
		this.m_OpenClose.Open();
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		if (this.m_OpenClose.IsOpened)
		{
			// The tutorial window appears instead of the main state only on the first visit below
			// the rank limit checked in IsTutorial.
			string name = (!this.IsTutorial()) ? "main" : "tutorial";
			state.RequestState(name);
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		this.m_OpenEnd = true;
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
		// The panel is hidden again only after the close animation has finished.
		this.m_BtnContainer.RootObject.SetActive(false);
	}

	/// <summary>
	/// Pushes a single-button window. If the "SupportWindow/Evolve" message set is missing, the
	/// title and message stay empty but the window is still shown.
	/// </summary>
	private void StateTutorial_Begin(sysStateMachine state)
	{
		appCommonWindowView appCommonWindowView = new appCommonWindowView("evolveTutorial", appCommonWindowView.WindowType.SINGLE, false);
		if (appCommonWindowView != null)
		{
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "SupportWindow", "Evolve");
			string title = (messageSet == null) ? string.Empty : messageSet.GetString("title");
			string message = (messageSet == null) ? string.Empty : messageSet.GetString("message");
			string okText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
			appCommonWindowView.SetTitle(title);
			appCommonWindowView.SetMessage(message);
			appCommonWindowView.SetButtonLabel(okText, 0);
			base.viewController.Push(appCommonWindowView.GetId(), appCommonWindowView);
		}
	}

	/// <summary>
	/// Polls each frame. Once no appCommonWindowView remains in the controller, meaning the
	/// tutorial window was closed, the view moves on to "main", and StateTutorial_End stores the
	/// flag.
	/// </summary>
	private void StateTutorial_Main(sysStateMachine state)
	{
		appCommonWindowView view = base.viewController.GetView<appCommonWindowView>();
		if (view == null)
		{
			state.RequestState("main");
		}
	}

	private void StateTutorial_End(sysStateMachine state)
	{
		// The flag is saved at once so that IsTutorial returns false on later visits.
		appPlayerPrefs.SetTutorialFlag("evolveTutorial", true);
		appPlayerPrefs.SaveTutorial();
	}

	/// <summary>
	/// Switches to the page whose zero-based index the tab stored. A missing index field leaves the
	/// page unchanged.
	/// </summary>
	private bool OnChangeTab(sysEventController.Message msg)
	{
		sysValue sysValue;
		if (msg.valueList.TryGetField("index", out sysValue))
		{
			int v_int = sysValue.v_int;
			this.m_UI.PageChange(v_int);
		}
		return false;
	}

	/// <summary>
	/// Pressing and holding an icon opens its status view. The base icon opens it by owned data
	/// (DATA), and the target form and material icons open it by their parameter id (PARAM). If no
	/// flag or index matches, id stays 0.
	/// </summary>
	private bool OnShowStatus(sysEventController.Message msg)
	{
		long id = 0L;
		bool isBase = msg.valueList.GetFieldBool("isBase");
		if (isBase)
		{
			id = this.m_UI.GetBaseId();
		}
		bool isEvolved = msg.valueList.GetFieldBool("isEvolved");
		sysValue sysValue;
		// The target-form icon opens the status view in PARAM mode using the evolved form's
		// parameter id, and returns before the material branch.
		if (isEvolved && msg.valueList.TryGetField("index", out sysValue))
		{
			int evolvedId = this.m_UI.GetEvolvedId(sysValue.v_int);
			base.viewController.ClosePush("unitStatus", new appHomeUnitStatusView("unitStatus", evolvedId, appHomeUnitStatusView.ViewMode.PARAM));
			return false;
		}
		bool isMaterial = msg.valueList.GetFieldBool("isMaterial");
		sysValue sysValue2;
		if (isMaterial && msg.valueList.TryGetField("index", out sysValue2))
		{
			// The "page,material" string written by BindEvent is split on the comma. Only exactly
			// two parts that both parse as integers reach GetCharMaterialId, and any other string
			// falls through to the DATA view below.
			string[] array = sysValue2.v_string.Split(new char[]
			{
				','
			});
			if (array.Length == 2)
			{
				int num;
				int num2;
				bool flag = true;
				flag &= (int.TryParse(array[0], out num) == true);
				flag &= (int.TryParse(array[1], out num2) == true);
				if (flag)
				{
					id = this.m_UI.GetCharMaterialId(num, num2);
					base.viewController.ClosePush("unitStatus", new appHomeUnitStatusView("unitStatus", (int)id, appHomeUnitStatusView.ViewMode.PARAM));
					return false;
				}
			}
		}
		// Reached for the base icon, where id is the owned character id from GetBaseId, and for
		// any unmatched message.
		base.viewController.ClosePush("unitStatus", new appHomeUnitStatusView("unitStatus", id, appHomeUnitStatusView.ViewMode.DATA));
		return false;
	}

	/// <summary>
	/// Builds a yes/no confirmation window for the current page and pushes it. The title and
	/// message keys come from the lower-cased evolve type, for example "title_normal" or
	/// "message_mutate". The window lists the item costs and, for each character material, an owned
	/// character that meets its luck requirement.
	/// </summary>
	private bool OnEvolve(sysEventController.Message msg)
	{
		int currentIndex = this.m_UI.GetCurrentIndex();
		appHomeUnitEvolveView.EvolveType evolveType = this.m_UI.GetEvolveType(currentIndex);
		appCommonWindowView.WindowType windowType = global::appCommonWindowView.WindowType.ICON;
		appCommonWindowView appCommonWindowView = new appCommonWindowView("warning", windowType, false);
		if (appCommonWindowView != null)
		{
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Unit", "EvolveWarning");
			if (messageSet != null)
			{
				appCommonWindowView.SetTitle(messageSet.GetString("title_" + evolveType.ToString().ToLower()));
				appCommonWindowView.SetMessage(messageSet.GetString("message_" + evolveType.ToString().ToLower()));
			}
			appMessageParam.MessageSet messageSet2 = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
			if (messageSet2 != null)
			{
				appCommonWindowView.SetButtonLabel(messageSet2.GetString("yes"), 0);
				appCommonWindowView.SetButtonLabel(messageSet2.GetString("no"), 1);
			}
			appHomeUnitEvolveView.UIMaterial.EvolveMaterials itemMaterialParams = this.m_UI.GetItemMaterialParams(currentIndex);
			// Item materials are taken from the page's item material UI, and each entry becomes an
			// id and count pair for display.
			appHomeUnitEvolveView.UIMaterial.MaterialParam[] material = itemMaterialParams.GetMaterial(appHomeUnitEvolveView.MaterialType.ITEM);
			appNetworkElement.DataSendBuildupItem[] array = new appNetworkElement.DataSendBuildupItem[material.Length];
			for (int i = 0; i < array.Length; i++)
			{
				appHomeUnitEvolveView.UIMaterial.MaterialParam materialParam = material[i];
				array[i] = new appNetworkElement.DataSendBuildupItem((int)materialParam.id, materialParam.num);
			}
			appHomeUnitEvolveView.UIMaterial.MaterialParam[] material2 = itemMaterialParams.GetMaterial(appHomeUnitEvolveView.MaterialType.CHAR);
			appCommonWindowView.CharaParams[] array2 = new appCommonWindowView.CharaParams[material2.Length];
			for (int j = 0; j < array2.Length; j++)
			{
				appHomeUnitEvolveView.UIMaterial.MaterialParam material3 = material2[j];
				appNetworkElement.DataChara[] charaDatas = appPlayerPrefs.charaDatas;
				// Array.Find takes the first owned character whose char_id matches the material
				// and whose total luck (base plus bonus plus extend) reaches the required num. For
				// example, required luck 10 accepts 6+2+2 but not 6+2+1.
				appNetworkElement.DataChara dataChara = System.Array.Find<appNetworkElement.DataChara>(charaDatas, (appNetworkElement.DataChara o) => o.char_id == material3.id && o.luck + o.bonus_luck + o.extend_luck >= material3.num);
				// Only characters with a valid server id are shown. Other slots keep their default
				// value in the array.
				if (appNetworkUtil.IsValidServerId(dataChara.id))
				{
					array2[j] = new appCommonWindowView.CharaParams(dataChara.id, (int)dataChara.level, dataChara.luck, dataChara.bonus_luck, dataChara.extend_luck);
				}
			}
			appCommonWindowView.SetItemParams(array);
			appCommonWindowView.SetCharaParams(array2);
			appCommonWindowView.SetCharaIconType(appUICharaDataIcon.DispType.LUCK);
			// The left action of the window starts the request. Normal recipes call the
			// parameterless OnEvolve, and mutate recipes call OnMutate.
			System.Action onDoubleLeft = (evolveType != appHomeUnitEvolveView.EvolveType.NORMAL) ? new System.Action(this.OnMutate) : new System.Action(this.OnEvolve);
			appCommonWindowView.SetOnDoubleLeft(onDoubleLeft);
			base.viewController.Push("warning", appCommonWindowView);
			appSoundManager.instance.PlaySE("btnNext", 1f);
		}
		return false;
	}

	/// <summary>
	/// Sends the evolve request for the current page. The selected owned character, the page's
	/// evolved parameter id and its pattern id make up the request. Input stays disabled and a
	/// loading overlay is shown until OnEvolveSuccess or OnError re-enables input.
	/// </summary>
	private void OnEvolve()
	{
		long userCharId = this.m_SelectedId;
		int currentIndex = this.m_UI.GetCurrentIndex();
		int evolvedId = this.m_UI.GetEvolvedId(currentIndex);
		int patternId = this.m_UI.GetPatternId(currentIndex);
		appNetElm_CharEvolve appNetElm_CharEvolve = new appNetElm_CharEvolve(new appNetElm_CharEvolve.Request
		{
			user_char_id = userCharId,
			next_char_id = evolvedId,
			pattern_id = patternId
		});
		if (appNetElm_CharEvolve != null)
		{
			appNetElm_CharEvolve.OnSuccess = new System.Action<appNetworkElement>(this.OnEvolveSuccess);
			appNetElm_CharEvolve.OnErrBegin = new System.Action(this.OnErrorBegin);
			appNetElm_CharEvolve.OnError = new System.Action<appNetworkElement>(this.OnError);
		}
		appNetwork.instance.RequestAdd(appNetElm_CharEvolve);
		// Creates the overlay only if none exists, so a second request does not stack another.
		// OnErrorBegin or the success handler destroys it.
		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("connecting", true);
		}
		this.OnInputDisable();
	}

	/// <summary>
	/// Sends the mutate request. Each character material of the current page must resolve to an
	/// owned character whose total luck reaches the required num, and those owned ids go out as
	/// material_user_char_ids.
	/// </summary>
	private void OnMutate()
	{
		long userCharId = this.m_SelectedId;
		int currentIndex = this.m_UI.GetCurrentIndex();
		int evolvedId = this.m_UI.GetEvolvedId(currentIndex);
		int patternId = this.m_UI.GetPatternId(currentIndex);
		appHomeUnitEvolveView.UIMaterial.EvolveMaterials charMaterialParams = this.m_UI.GetCharMaterialParams(currentIndex);
		appHomeUnitEvolveView.UIMaterial.MaterialParam[] material = charMaterialParams.GetMaterial(appHomeUnitEvolveView.MaterialType.CHAR);
		long[] array = new long[material.Length];
		for (int i = 0; i < material.Length; i++)
		{
			appNetworkElement.DataChara dataChara;
			if (appPlayerPrefs.TrySearchCharaData(material[i].id, out dataChara, (appNetworkElement.DataChara o) => o.luck + o.bonus_luck + o.extend_luck >= material[i].num))
			{
				array[i] = dataChara.id;
			}
			else
			{
				// If any material has no matching owned character, the method returns before
				// sending anything, creating the overlay or disabling input. For example, with two
				// materials where only the first is found, no request is made.
				return;
			}
		}
		appNetElm_CharMutate appNetElm_CharMutate = new appNetElm_CharMutate(new appNetElm_CharMutate.Request
		{
			user_char_id = userCharId,
			next_char_id = evolvedId,
			pattern_id = patternId,
			material_user_char_ids = array
		});
		if (appNetElm_CharMutate != null)
		{
			appNetElm_CharMutate.OnSuccess = new System.Action<appNetworkElement>(this.OnMutateSuccess);
			appNetElm_CharMutate.OnErrBegin = new System.Action(this.OnErrorBegin);
			appNetElm_CharMutate.OnError = new System.Action<appNetworkElement>(this.OnError);
		}
		appNetwork.instance.RequestAdd(appNetElm_CharMutate);
		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("connecting", true);
		}
		this.OnInputDisable();
	}

	/// <summary>
	/// Stores the returned player and character data and saves it. It then adds the evolved form to
	/// the collection and either skips the animation or pushes the evolution direction view.
	/// Afterwards it removes the overlay and re-enables input.
	/// </summary>
	private void OnEvolveSuccess(appNetworkElement elm)
	{
		appNetElm_CharEvolve.Response response = elm.GetResponse<appNetElm_CharEvolve.Response>();
		if (response != null)
		{
			appPlayerPrefs.playerData = response.user;
			appPlayerPrefs.SetCharaData(response.user_chars);
			appPlayerPrefs.SavePlayer();
			if (this.m_UI != null)
			{
				int currentIndex = this.m_UI.GetCurrentIndex();
				int evolvedId = this.m_UI.GetEvolvedId(currentIndex);
				appPlayerPrefs.AddGetDataToCollection(evolvedId);
			}
		}
		if (appPlayerPrefs.isCutDirection)
		{
			// When the direction is cut, this view is popped and the base character's status view
			// replaces the top view in DATA mode.
			long baseId = this.m_UI.GetBaseId();
			base.viewController.Pop();
			base.viewController.ClosePush("unitStatus", new appHomeUnitStatusView("unitStatus", baseId, appHomeUnitStatusView.ViewMode.DATA));
		}
		else
		{
			int baseParamId = this.m_UI.GetBaseParamId();
			int currentIndex = this.m_UI.GetCurrentIndex();
			int evolvedId = this.m_UI.GetEvolvedId(currentIndex);
			// The luck value sent to the direction view defaults to 1. It is replaced by the
			// selected character's totalLuck as found in the data just saved.
			int rarity = 1;
			appNetworkElement.DataChara dataChara;
			if (appPlayerPrefs.TryGetCharaData(this.m_SelectedId, out dataChara))
			{
				rarity = dataChara.totalLuck;
			}
			appHomeEvolveDirectionView evolveDirView = new appHomeEvolveDirectionView("evolveDir", baseParamId, evolvedId, rarity, appHomeEvolveDirectionView.Type.EVOLUTION);
			if (evolveDirView != null)
			{
				int currentIndex2 = this.m_UI.GetCurrentIndex();
				long[] charMaterialsId = this.m_UI.GetCharMaterialsId(currentIndex2);
				long[] itemMaterialsId = this.m_UI.GetItemMaterialsId(currentIndex2);
				// Materials are laid out with characters first and then items. For example, 2
				// character ids and 3 item ids give 5 entries: indices 0 and 1 are CHARA, and
				// indices 2 to 4 are ITEM read from itemMaterialsId[i - 2].
				appHomeEvolveDirectionView.MaterialParam[] array = new appHomeEvolveDirectionView.MaterialParam[charMaterialsId.Length + itemMaterialsId.Length];
				for (int i = 0; i < array.Length; i++)
				{
					appHomeEvolveDirectionView.MaterialParam materialParam = new appHomeEvolveDirectionView.MaterialParam();
					if (i < charMaterialsId.Length)
					{
						materialParam.id = (int)charMaterialsId[i];
						materialParam.type = appHomeEvolveDirectionView.MaterialParam.Type.CHARA;
					}
					else if (i < charMaterialsId.Length + itemMaterialsId.Length)
					{
						materialParam.id = (int)itemMaterialsId[i - charMaterialsId.Length];
						materialParam.type = appHomeEvolveDirectionView.MaterialParam.Type.ITEM;
					}
					array[i] = materialParam;
				}
				evolveDirView.SetMaterials(array);
				// When the direction finishes, OnCloseDirection replaces this view with the status
				// view.
				evolveDirView.SetOnEnd(new System.Action(this.OnCloseDirection));
				base.viewController.ClosePush(evolveDirView.GetId(), evolveDirView);
			}
		}
		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
		this.OnInputEnable();
	}

	/// <summary>
	/// Works like OnEvolveSuccess but uses the MUTATE direction type and adds nothing to the
	/// collection. When the direction is cut it calls OnCloseDirection directly. Nothing besides
	/// overlay removal and input re-enabling runs when the response is null.
	/// </summary>
	private void OnMutateSuccess(appNetworkElement elm)
	{
		appNetElm_CharMutate.Response response = elm.GetResponse<appNetElm_CharMutate.Response>();
		if (response != null)
		{
			appPlayerPrefs.playerData = response.user;
			appPlayerPrefs.SetCharaData(response.user_chars);
			appPlayerPrefs.SavePlayer();
			if (appPlayerPrefs.isCutDirection)
			{
				this.OnCloseDirection();
			}
			else
			{
				int baseParamId = this.m_UI.GetBaseParamId();
				int currentIndex = this.m_UI.GetCurrentIndex();
				int evolvedId = this.m_UI.GetEvolvedId(currentIndex);
				int rarity = 1;
				appNetworkElement.DataChara dataChara;
				if (appPlayerPrefs.TryGetCharaData(this.m_SelectedId, out dataChara))
				{
					rarity = dataChara.totalLuck;
				}
				appHomeEvolveDirectionView evolveDirView = new appHomeEvolveDirectionView("evolveDir", baseParamId, evolvedId, rarity, appHomeEvolveDirectionView.Type.MUTATE);
				if (evolveDirView != null)
				{
					int currentIndex2 = this.m_UI.GetCurrentIndex();
					long[] charMaterialsId = this.m_UI.GetCharMaterialsId(currentIndex2);
					long[] itemMaterialsId = this.m_UI.GetItemMaterialsId(currentIndex2);
					appHomeEvolveDirectionView.MaterialParam[] array = new appHomeEvolveDirectionView.MaterialParam[charMaterialsId.Length + itemMaterialsId.Length];
					for (int i = 0; i < array.Length; i++)
					{
						appHomeEvolveDirectionView.MaterialParam materialParam = new appHomeEvolveDirectionView.MaterialParam();
						if (i < charMaterialsId.Length)
						{
							materialParam.id = (int)charMaterialsId[i];
							materialParam.type = appHomeEvolveDirectionView.MaterialParam.Type.CHARA;
						}
						else if (i < charMaterialsId.Length + itemMaterialsId.Length)
						{
							materialParam.id = (int)itemMaterialsId[i - charMaterialsId.Length];
							materialParam.type = appHomeEvolveDirectionView.MaterialParam.Type.ITEM;
						}
						array[i] = materialParam;
					}
					evolveDirView.SetMaterials(array);
					evolveDirView.SetOnEnd(new System.Action(this.OnCloseDirection));
					base.viewController.ClosePush(evolveDirView.GetId(), evolveDirView);
				}
			}
		}
		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
		this.OnInputEnable();
	}

	/// <summary>
	/// Runs at the start of error handling and only removes the loading overlay. Input is
	/// re-enabled separately in OnError.
	/// </summary>
	private void OnErrorBegin()
	{
		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
	}

	private void OnError(appNetworkElement elm)
	{
		this.OnInputEnable();
	}

	/// <summary>
	/// Reloads the home screen's deck if the base character belongs to the current deck. Then it
	/// pops this view and pushes the base character's status view in DATA mode.
	/// </summary>
	private void OnCloseDirection()
	{
		long baseId = (this.m_UI == null) ? 0L : this.m_UI.GetBaseId();
		bool flag = false;
		if (appPlayerPrefs.CurrentDeck != null && appPlayerPrefs.CurrentDeck.list != null)
		{
			foreach (appPlayerPrefs.UserDeckParam.MemberParam memberParam in appPlayerPrefs.CurrentDeck.list)
			{
				if (memberParam != null)
				{
					// Deck slots without a valid server id are skipped, so empty slots never match
					// the base id.
					if (appNetworkUtil.IsValidServerId(memberParam.id))
					{
						if (this.m_UI.GetBaseId() == memberParam.id)
						{
							flag = true;
							break;
						}
					}
				}
			}
		}
		if (flag)
		{
			appHomeMainView homeMainView = appHomeMainView.GetHomeMainView();
			if (homeMainView != null)
			{
				homeMainView.RefreshCurrentDeckCharaLoad(appPlayerPrefs.CurrentDeck);
			}
		}
		base.viewController.Pop();
		base.viewController.Push("unitStatus", new appHomeUnitStatusView("unitStatus", baseId, appHomeUnitStatusView.ViewMode.DATA));
	}

	/// <summary>
	/// The tutorial is shown only when the flag is unset and the player's rank is 10 or lower. At
	/// rank 11 or higher the flag is set and the tutorial is skipped, while rank 10 still shows it.
	/// </summary>
	private bool IsTutorial()
	{
		if (appPlayerPrefs.IsTutorialFlag("evolveTutorial"))
		{
			return false;
		}
		if (appPlayerPrefs.playerData.rank > 10)
		{
			appPlayerPrefs.SetTutorialFlag("evolveTutorial", true);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Builds the leader-skill lines for a character form. Leader abilities come first and all use
	/// the enable colour. Luck abilities follow, coloured by whether luck reaches their
	/// requirement. When data is null or nothing qualifies, a single line with the NONE ability's
	/// name is returned.
	/// </summary>
	private static appHomeUnitEvolveView.TextColor[] GetLeaderAbilityTextColors(appCharaParam.Data data, int luck)
	{
		appHomeUnitEvolveView.TextColor textColor = default(appHomeUnitEvolveView.TextColor);
		textColor.text = appMessageParam.GetString(appMessageParam.Category.ABILITY, appAbility.Type.NONE.ToString(), "base", "name");
		textColor.color = appHomeUnitEvolveView.ENABLE_ABILITY_TEXT_COLOR;
		appHomeUnitEvolveView.TextColor[] array = new appHomeUnitEvolveView.TextColor[]
		{
			textColor
		};
		if (data == null)
		{
			return array;
		}
		var list = new System.Collections.Generic.List<appHomeUnitEvolveView.TextColor>();
		appAbility.Type[] abilities = data.GetAbilities();
		for (int i = 0; i < ((abilities == null) ? 0 : abilities.Length); i++)
		{
			// Only leader abilities are listed here, and any ability without parameter data is
			// skipped.
			if (!appAbility.IsLeaderAbility(abilities[i]))
			{
				continue;
			}
			appAbilityParam.Data data2 = appAbilityParam.GetData(abilities[i]);
			if (data2 != null)
			{
				appHomeUnitEvolveView.TextColor item = default(appHomeUnitEvolveView.TextColor);
				item.text = data2.GetName();
				item.color = appHomeUnitEvolveView.ENABLE_ABILITY_TEXT_COLOR;
				list.Add(item);
			}
		}
		appAbility.LuckAbility[] luckAbilities = data.GetLuckAbilities();
		var list2 = new System.Collections.Generic.List<appAbility.LuckAbility>();
		for (int j = 0; j < ((luckAbilities == null) ? 0 : luckAbilities.Length); j++)
		{
			appAbility.LuckAbility luckAbility = luckAbilities[j];
			if (luckAbility == null)
			{
				continue;
			}
			appAbilityParam.Data data3 = luckAbility.GetData();
			if (data3 == null)
			{
				continue;
			}
			// Luck abilities whose dropType is not ABILITY are de-duplicated by dropType and
			// dropAttr, so only the first of each pair is listed. ABILITY-type entries are always
			// listed.
			if (luckAbility.dropType != appAbility.DropType.ABILITY)
			{
				int num = list2.FindIndex((appAbility.LuckAbility o) => luckAbility.dropType == o.dropType && luckAbility.dropAttr == o.dropAttr);
				if (num >= 0)
				{
					continue;
				}
			}
			appHomeUnitEvolveView.TextColor item2 = default(appHomeUnitEvolveView.TextColor);
			item2.text = luckAbility.GetName(luck);
			// For example, with luck 50 an ability needing 40 is shown in the enable colour, and
			// one needing 60 is shown in gray.
			item2.color = ((luckAbility.luck <= luck) ? appHomeUnitEvolveView.ENABLE_ABILITY_TEXT_COLOR : appHomeUnitEvolveView.DISABLE_ABILITY_TEXT_COLOR);
			list.Add(item2);
			if (luckAbility.dropType != appAbility.DropType.ABILITY)
			{
				list2.Add(luckAbility);
			}
		}
		if (list.Count <= 0)
		{
			return array;
		}
		return list.ToArray();
	}

	/// <summary>
	/// Builtin prefab loaded in StateLoad_Begin. Its root becomes m_BtnContainer.RootObject.
	/// </summary>
	private readonly string RESOURCE_PATH = "Prefabs/UI/Unit/Panel_UnitEvolve.prefab";

	private readonly string TUTORIAL_KEY = "evolveTutorial";

	/// <summary>
	/// Colour for luck abilities whose luck requirement is met, and for all leader-ability lines.
	/// </summary>
	private static readonly Color ENABLE_ABILITY_TEXT_COLOR = new Color(1f, 0.8235294f, 0f, 1f);

	private static readonly Color DISABLE_ABILITY_TEXT_COLOR = Color.gray;

	/// <summary>
	/// Owns the loaded prefab root that every other UI object is built under. It is released and
	/// nulled in Release.
	/// </summary>
	private appUIButtonContainer m_BtnContainer;

	private appUiOpenCloseController m_OpenClose;

	/// <summary>
	/// Built in StateLoad_Main. The current page index inside it is read by every touch and network
	/// handler.
	/// </summary>
	private appHomeUnitEvolveView.UIUnitEvolve m_UI;

	private long m_SelectedId;

	/// <summary>
	/// Values are slot indices in the touch event table, and MAX is the table size.
	/// </summary>
	private enum TouchEvent
	{
		RETURN,
		CHANGE_TAB,
		SHOW_STATUS,
		EVOLVE,
		MAX
	}

	/// <summary>
	/// Builds and manages the whole evolve screen: the base icon, one UIPage and one UITab per
	/// recipe, the evolve label and the alert label. Recipes are listed as all normal evolves first
	/// and then all mutates, and page n and tab n both use recipe n, so a page index is also a
	/// recipe index.
	/// </summary>
	private class UIUnitEvolve
	{
		public UIUnitEvolve(GameObject root, long id)
		{
			this.m_Root = root;
			appNetworkElement.DataChara dataChara;
			// The return value is ignored. When no data is found, the out value given to the pages
			// is whatever TryGetCharaData leaves in it.
			appPlayerPrefs.TryGetCharaData(id, out dataChara);
			GameObject gameObject = null;
			gameObject = GameObjectUtil.FindChildAll(root, "BaseCharaButton", true);
			if (gameObject != null)
			{
				appUICharaDataIcon appUICharaDataIcon = new appUICharaDataIcon(gameObject, appUICharaDataIcon.IconType.LIST);
				appUICharaIcon charaIcon = appUICharaDataIcon.charaIcon;
				if (charaIcon != null)
				{
					charaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty);
				}
				appUICharaDataIcon.SetLevelLabel("LvLabel");
				appUICharaDataIcon.SetLvMaxObject("Max");
				appUICharaDataIcon.SetLvMaxWithTas("MaxRainbow");
				appUICharaDataIcon.SetCharaDataId(id);
				appUICharaDataIcon.ChangeDispType(appUICharaDataIcon.DispType.LEVEL);
				this.m_Base = appUICharaDataIcon;
			}
			// Recipes come from the base icon's parameter data. Without a "BaseCharaButton" object
			// there is no data, so no pages or tabs are built.
			appCharaParam.Data data = (this.m_Base == null) ? null : this.m_Base.charaIcon.paramData;
			appCharaParam.Data.EvolveParam[] array = (data == null) ? null : data.GetEvolves();
			appCharaParam.Data.MutateParam[] array2 = (data == null) ? null : data.GetMutates();
			var list = new System.Collections.Generic.List<appHomeUnitEvolveView.UIMaterial.EvolveMaterials>();
			for (int i = 0; i < ((array == null) ? 0 : array.Length); i++)
			{
				int charaId = array[i].GetCharaId();
				int coin = array[i].GetCoin();
				int patternId = array[i].GetPatternId();
				appCharaParam.Data.EvolveParam.Material[] materials = array[i].GetMaterials();
				appHomeUnitEvolveView.UIMaterial.MaterialParam[] array3 = new appHomeUnitEvolveView.UIMaterial.MaterialParam[materials.Length];
				for (int j = 0; j < materials.Length; j++)
				{
					appCharaParam.Data.EvolveParam.Material material = materials[j];
					if (material != null)
					{
						// Normal evolve recipes have item materials only. A null material entry
						// leaves its slot null.
						array3[j] = new appHomeUnitEvolveView.UIMaterial.MaterialParam(appHomeUnitEvolveView.MaterialType.ITEM, (long)material.ItemId, material.Count);
					}
				}
				// Passing null for the character materials makes EvolveMaterials store an empty
				// array instead.
				var item = new appHomeUnitEvolveView.UIMaterial.EvolveMaterials(appHomeUnitEvolveView.EvolveType.NORMAL, null, array3, coin, charaId, patternId);
				list.Add(item);
			}
			for (int k = 0; k < ((array2 == null) ? 0 : array2.Length); k++)
			{
				int mutateCharaId = array2[k].GetCharaId();
				int mutateCoin = array2[k].GetCoin();
				int mutatePatternId = array2[k].GetPatternId();
				appCharaParam.Data.MutateParam.CharMaterial[] charMaterials = array2[k].GetCharMaterials();
				appCharaParam.Data.MutateParam.ItemMaterial[] itemMaterials = array2[k].GetItemMaterials();
				appHomeUnitEvolveView.UIMaterial.MaterialParam[] charMaterialParams = new appHomeUnitEvolveView.UIMaterial.MaterialParam[charMaterials.Length];
				appHomeUnitEvolveView.UIMaterial.MaterialParam[] itemMaterialParams = new appHomeUnitEvolveView.UIMaterial.MaterialParam[itemMaterials.Length];
				for (int l = 0; l < charMaterials.Length; l++)
				{
					appCharaParam.Data.MutateParam.CharMaterial charMaterial = charMaterials[l];
					if (charMaterial != null)
					{
						// For character materials, num holds the required luck rather than a
						// count.
						charMaterialParams[l] = new appHomeUnitEvolveView.UIMaterial.MaterialParam(appHomeUnitEvolveView.MaterialType.CHAR, (long)charMaterial.CharaId, charMaterial.Luck);
					}
				}
				for (int m = 0; m < itemMaterials.Length; m++)
				{
					appCharaParam.Data.MutateParam.ItemMaterial itemMaterial = itemMaterials[m];
					if (itemMaterial != null)
					{
						itemMaterialParams[m] = new appHomeUnitEvolveView.UIMaterial.MaterialParam(appHomeUnitEvolveView.MaterialType.ITEM, (long)itemMaterial.ItemId, itemMaterial.Count);
					}
				}
				var item2 = new appHomeUnitEvolveView.UIMaterial.EvolveMaterials(appHomeUnitEvolveView.EvolveType.MUTATE, charMaterialParams, itemMaterialParams, mutateCoin, mutateCharaId, mutatePatternId);
				list.Add(item2);
			}
			if (list.Count > 0)
			{
				GameObject template = GameObjectUtil.FindChildAll(root, "Page", true);
				if (template != null)
				{
					// The "Page" template is duplicated once per recipe and renamed Page_01,
					// Page_02 and so on, which are the names BindEvent searches for.
					GameObject[] pages = appUIUtil.DuplicateObject(template, list.Count);
					this.m_Pages = new appHomeUnitEvolveView.UIPage[pages.Length];
					for (int n = 0; n < pages.Length; n++)
					{
						pages[n].name = "Page_" + (n + 1).ToString("00");
						this.m_Pages[n] = new appHomeUnitEvolveView.UIPage(pages[n], dataChara, list[n]);
					}
				}
				template = GameObjectUtil.FindChildAll(root, "Btn_Tab", true);
				if (template != null)
				{
					// With one recipe or none there is nothing to switch between, so the tab
					// template is hidden and m_Tabs stays null.
					if (list.Count <= 1)
					{
						template.SetActive(false);
					}
					else
					{
						GameObject[] tabs = appUIUtil.DuplicateObject(template, list.Count);
						this.m_Tabs = new appHomeUnitEvolveView.UITab[tabs.Length];
						for (int num = 0; num < tabs.Length; num++)
						{
							tabs[num].name = "Btn_Tab_" + (num + 1).ToString("00");
							// Each tab is offset along x by its index. The grid repositioning
							// below then lays the tabs out.
							tabs[num].transform.localPosition = Vector3.right * (float)num;
							this.m_Tabs[num] = new appHomeUnitEvolveView.UITab(tabs[num], num == 0, list[num].Type);
						}
					}
				}
			}
			this.m_EvolveLabel = GameObjectUtil.FindChildComponentAll<UILabel>(root, "EvolveLabel", true);
			this.m_AlertMessage = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Alert", true);
			// Inactive grids are included (true) because pages other than the first may be
			// inactive. The duplicated children have to be laid out in them too.
			UIGrid[] componentsInChildren = root.GetComponentsInChildren<UIGrid>(true);
			foreach (UIGrid uigrid in componentsInChildren)
			{
				uigrid.Reposition();
			}
		}

		public void Update()
		{
			if (this.m_Base != null)
			{
				this.m_Base.Update();
			}
			if (this.m_Pages != null && this.m_Pages.Length > 0)
			{
				foreach (appHomeUnitEvolveView.UIPage uipage in this.m_Pages)
				{
					uipage.Update();
				}
			}
		}

		public void Release()
		{
			if (this.m_Base != null)
			{
				this.m_Base.Release();
				this.m_Base = null;
			}
			if (this.m_Pages != null && this.m_Pages.Length > 0)
			{
				foreach (appHomeUnitEvolveView.UIPage uipage in this.m_Pages)
				{
					uipage.Release();
				}
				this.m_Pages = null;
			}
		}

		/// <summary>
		/// Shows one page and updates the evolve button. An index outside the page range, or a
		/// missing page list, changes nothing, including m_CurrentIndex.
		/// </summary>
		public void PageChange(int index)
		{
			bool flag = true;
			if (this.m_Pages == null)
			{
				return;
			}
			if (index >= 0 && index < this.m_Pages.Length)
			{
				for (int i = 0; i < this.m_Pages.Length; i++)
				{
					if (i == index)
					{
						this.m_Pages[i].Activate();
						if (this.m_EvolveLabel != null)
						{
							// The label key comes from the lower-cased type, either
							// "evolve_normal" or "evolve_mutate".
							string str = "evolve_" + this.m_Pages[i].GetEvolveType().ToString().ToLower();
							this.m_EvolveLabel.text = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Evolve", str);
						}
					}
					else
					{
						this.m_Pages[i].Disactivate();
					}
				}
				for (int j = 0; this.m_Tabs != null && j < this.m_Tabs.Length; j++)
				{
					this.m_Tabs[j].SetActive(j == index);
				}
				// Evolving needs the base character at max level. Otherwise the button is disabled
				// with the LEVEL alert, and the coin and material checks are skipped.
				bool isEnabled = this.m_Base.isLevelMax;
				if (!isEnabled)
				{
					this.SetAlertMessage(appHomeUnitEvolveView.AlertMsgType.LEVEL);
				}
				if (isEnabled)
				{
					appHomeUnitEvolveView.UIMaterial[] array = new appHomeUnitEvolveView.UIMaterial[]
					{
						this.m_Pages[index].GetCharMaterials(),
						this.m_Pages[index].GetItemMaterials()
					};
					foreach (appHomeUnitEvolveView.UIMaterial uimaterial in array)
					{
						if (!isEnabled)
						{
							break;
						}
						appHomeUnitEvolveView.UIMaterial.EvolveMaterials evolveMaterials = (uimaterial == null) ? null : uimaterial.GetMaterials();
						if (evolveMaterials != null)
						{
							// Coin must cover the recipe's Cost. For example, a cost of 3000 with
							// 2500 coin disables the button with the COIN alert.
							isEnabled &= (appPlayerPrefs.playerData.coin >= evolveMaterials.Cost);
							if (isEnabled)
							{
								appHomeUnitEvolveView.UIMaterial.MaterialParam[] allMaterial = evolveMaterials.GetAllMaterial();
								foreach (appHomeUnitEvolveView.UIMaterial.MaterialParam mat in allMaterial)
								{
									switch (mat.type)
									{
									case appHomeUnitEvolveView.MaterialType.CHAR:
										// A character material is met when some owned character
										// has that param id and a total luck of at least num. An
										// item material is met only when an item record exists and
										// its count reaches num. For example, needing 3 while
										// owning 2 disables the button with the MATERIAL alert.
										isEnabled &= (appPlayerPrefs.SearchCharaData(mat.id, (appNetworkElement.DataChara o) => o.luck + o.bonus_luck + o.extend_luck >= mat.num) == flag);
										break;
									case appHomeUnitEvolveView.MaterialType.ITEM:
									{
										appNetworkElement.DataItem dataItem;
										if (appPlayerPrefs.TryGetItemData(mat.id, out dataItem))
										{
											isEnabled &= (dataItem.cnt >= mat.num);
										}
										else
										{
											isEnabled = false;
										}
										break;
									}
									}
								}
								if (!isEnabled)
								{
									this.SetAlertMessage(appHomeUnitEvolveView.AlertMsgType.MATERIAL);
								}
							}
							else
							{
								this.SetAlertMessage(appHomeUnitEvolveView.AlertMsgType.COIN);
							}
						}
					}
				}
				// Clears the alert only when the button is found and enabled. Otherwise the last
				// alert set above stays visible.
				UIButton uibutton = GameObjectUtil.FindChildComponentAll<UIButton>(this.m_Root, "Btn_Evolve", true);
				if (uibutton != null)
				{
					uibutton.isEnabled = isEnabled;
					if (isEnabled)
					{
						this.SetAlertMessage(appHomeUnitEvolveView.AlertMsgType.NONE);
					}
				}
				// Stored only after a valid index is fully processed. The confirm and success
				// handlers read it through GetCurrentIndex.
				this.m_CurrentIndex = index;
			}
		}

		/// <summary>
		/// The message key is the enum name, for example "COIN". NONE clears the label instead of
		/// looking up a message.
		/// </summary>
		private void SetAlertMessage(appHomeUnitEvolveView.AlertMsgType type)
		{
			if (this.m_AlertMessage != null)
			{
				if (type == appHomeUnitEvolveView.AlertMsgType.NONE)
				{
					this.m_AlertMessage.text = string.Empty;
				}
				else
				{
					this.m_AlertMessage.text = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "EvolveAlert", type.ToString());
				}
			}
		}

		/// <summary>
		/// Owned-character id of the base icon, or 0 when there is no base icon.
		/// </summary>
		public long GetBaseId()
		{
			return (this.m_Base != null) ? this.m_Base.dataId : 0L;
		}

		public int GetBaseParamId()
		{
			return (this.m_Base != null) ? this.m_Base.paramId : 0;
		}

		/// <summary>
		/// Parameter id of the target form on the given page, or 0 for an index outside the page
		/// range.
		/// </summary>
		public int GetEvolvedId(int index)
		{
			if (index >= 0 && index < this.m_Pages.Length)
			{
				return this.m_Pages[index].GetEvolvedId();
			}
			return 0;
		}

		public long GetCharMaterialId(int pageIndex, int matIndex)
		{
			if (pageIndex >= 0 && pageIndex < this.m_Pages.Length)
			{
				return this.m_Pages[pageIndex].GetCharMaterialId(matIndex);
			}
			return 0L;
		}

		public long GetItemMaterialId(int pageIndex, int matIndex)
		{
			if (pageIndex >= 0 && pageIndex < this.m_Pages.Length)
			{
				return this.m_Pages[pageIndex].GetItemMaterialId(matIndex);
			}
			return 0L;
		}

		/// <summary>
		/// Returns the character-material parameter ids of one page, in recipe order. Any missing
		/// page, UI or recipe gives an empty array, so callers can read Length without a null
		/// check.
		/// </summary>
		public long[] GetCharMaterialsId(int index)
		{
			long[] array = new long[0];
			if (index >= 0 && index < this.m_Pages.Length)
			{
				appHomeUnitEvolveView.UIMaterial charMaterials = this.m_Pages[index].GetCharMaterials();
				if (charMaterials == null)
				{
					return array;
				}
				appHomeUnitEvolveView.UIMaterial.EvolveMaterials materials = charMaterials.GetMaterials();
				if (materials == null)
				{
					return array;
				}
				appHomeUnitEvolveView.UIMaterial.MaterialParam[] material = materials.GetMaterial(appHomeUnitEvolveView.MaterialType.CHAR);
				array = new long[material.Length];
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = material[i].id;
				}
				return array;
			}
			return array;
		}

		/// <summary>
		/// Same as GetCharMaterialsId but for item materials, returning item ids in recipe order.
		/// </summary>
		public long[] GetItemMaterialsId(int index)
		{
			long[] array = new long[0];
			if (index >= 0 && index < this.m_Pages.Length)
			{
				appHomeUnitEvolveView.UIMaterial itemMaterials = this.m_Pages[index].GetItemMaterials();
				if (itemMaterials == null)
				{
					return array;
				}
				appHomeUnitEvolveView.UIMaterial.EvolveMaterials materials = itemMaterials.GetMaterials();
				if (materials == null)
				{
					return array;
				}
				appHomeUnitEvolveView.UIMaterial.MaterialParam[] material = materials.GetMaterial(appHomeUnitEvolveView.MaterialType.ITEM);
				array = new long[material.Length];
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = material[i].id;
				}
				return array;
			}
			return array;
		}

		public int GetCurrentIndex()
		{
			return this.m_CurrentIndex;
		}

		/// <summary>
		/// An index outside the page range reports NORMAL, which would make the confirm window use
		/// the evolve path.
		/// </summary>
		public appHomeUnitEvolveView.EvolveType GetEvolveType(int index)
		{
			if (index >= 0 && index < this.m_Pages.Length)
			{
				return this.m_Pages[index].GetEvolveType();
			}
			return appHomeUnitEvolveView.EvolveType.NORMAL;
		}

		public appHomeUnitEvolveView.UIMaterial.EvolveMaterials GetCharMaterialParams(int index)
		{
			if (index >= 0 && index < this.m_Pages.Length)
			{
				appHomeUnitEvolveView.UIMaterial charMaterials = this.m_Pages[index].GetCharMaterials();
				if (charMaterials != null)
				{
					return charMaterials.GetMaterials();
				}
			}
			return null;
		}

		public appHomeUnitEvolveView.UIMaterial.EvolveMaterials GetItemMaterialParams(int index)
		{
			if (index >= 0 && index < this.m_Pages.Length)
			{
				appHomeUnitEvolveView.UIMaterial itemMaterials = this.m_Pages[index].GetItemMaterials();
				if (itemMaterials != null)
				{
					return itemMaterials.GetMaterials();
				}
			}
			return null;
		}

		/// <summary>
		/// Returns -1 when the index is outside the page range, matching UIPage.GetPatternId's
		/// fallback.
		/// </summary>
		public int GetPatternId(int index)
		{
			if (index >= 0 && index < this.m_Pages.Length)
			{
				return this.m_Pages[index].GetPatternId();
			}
			return -1;
		}

		/// <summary>
		/// True only when the base icon and every page's material icons report set up.
		/// StateLoad_Main waits on this before going idle.
		/// </summary>
		public bool IsIconsSetuped()
		{
			if (!this.m_Base.isIconSetuped)
			{
				return false;
			}
			for (int i = 0; i < this.m_Pages.Length; i++)
			{
				if (!this.m_Pages[i].IsIconsSetuped())
				{
					return false;
				}
			}
			return true;
		}

		private GameObject m_Root;

		private appUICharaDataIcon m_Base;

		private appHomeUnitEvolveView.UIPage[] m_Pages;

		private int m_CurrentIndex;

		private appHomeUnitEvolveView.UITab[] m_Tabs;

		private UILabel m_EvolveLabel;

		private UILabel m_AlertMessage;
	}

	/// <summary>
	/// One page per recipe. The character and item material UIs are both built on the same
	/// "Materials" object with the same recipe, and the target form is shown under "Evolved".
	/// </summary>
	private class UIPage
	{
		public UIPage(GameObject root, appNetworkElement.DataChara chara, appHomeUnitEvolveView.UIMaterial.EvolveMaterials matrs)
		{
			GameObject gameObject = null;
			this.m_Root = root;
			gameObject = GameObjectUtil.FindChildAll(root, "Materials", true);
			if (gameObject != null)
			{
				this.m_CharMaterial = new appHomeUnitEvolveView.UICharaMaterial(gameObject, matrs);
				this.m_ItemMaterial = new appHomeUnitEvolveView.UIItemMaterial(gameObject, matrs);
			}
			gameObject = GameObjectUtil.FindChildAll(root, "Evolved", true);
			if (gameObject != null)
			{
				this.m_Evolved = new appHomeUnitEvolveView.UIEvolvedInfo(gameObject, chara, matrs.Evolved);
			}
			GameObject gameObject2 = GameObjectUtil.FindChildAll(root, "Items", true);
			if (gameObject2 != null)
			{
				// A sibling index equal to childCount moves "Items" to the end of its parent's
				// children.
				gameObject2.transform.SetSiblingIndex(gameObject2.transform.parent.childCount);
			}
			this.m_Type = matrs.Type;
		}

		public void Update()
		{
			if (this.m_Evolved != null)
			{
				this.m_Evolved.Update();
			}
			if (this.m_CharMaterial != null)
			{
				this.m_CharMaterial.Update();
			}
		}

		public void Release()
		{
			if (this.m_Evolved != null)
			{
				this.m_Evolved.Release();
				this.m_Evolved = null;
			}
		}

		public void Activate()
		{
			if (this.m_Root != null)
			{
				this.m_Root.SetActive(true);
			}
		}

		public void Disactivate()
		{
			if (this.m_Root != null)
			{
				this.m_Root.SetActive(false);
			}
		}

		public int GetEvolvedId()
		{
			return this.m_Evolved.GetId();
		}

		public long GetCharMaterialId(int index)
		{
			return this.m_CharMaterial.GetId(index);
		}

		public long GetItemMaterialId(int index)
		{
			return this.m_ItemMaterial.GetId(index);
		}

		public appHomeUnitEvolveView.UIMaterial GetCharMaterials()
		{
			return this.m_CharMaterial;
		}

		public appHomeUnitEvolveView.UIMaterial GetItemMaterials()
		{
			return this.m_ItemMaterial;
		}

		public appHomeUnitEvolveView.EvolveType GetEvolveType()
		{
			return this.m_Type;
		}

		/// <summary>
		/// Reads the pattern id from the character material UI, or from the item material UI when
		/// that is missing. Returns -1 when neither has a recipe.
		/// </summary>
		public int GetPatternId()
		{
			appHomeUnitEvolveView.UIMaterial uimaterial = (this.m_CharMaterial == null) ? this.m_ItemMaterial : this.m_CharMaterial;
			if (uimaterial != null)
			{
				appHomeUnitEvolveView.UIMaterial.EvolveMaterials materials = uimaterial.GetMaterials();
				if (materials != null)
				{
					return materials.PatternId;
				}
			}
			return -1;
		}

		/// <summary>
		/// flag is true, so this is true only when both material UIs report set up. Item UIs always
		/// report true.
		/// </summary>
		public bool IsIconsSetuped()
		{
			bool flag = true;
			return this.m_CharMaterial.IsIconSetuped() && this.m_ItemMaterial.IsIconSetuped() == flag;
		}

		private GameObject m_Root;

		private appHomeUnitEvolveView.UIMaterial m_CharMaterial;

		private appHomeUnitEvolveView.UIMaterial m_ItemMaterial;

		private appHomeUnitEvolveView.UIEvolvedInfo m_Evolved;

		private appHomeUnitEvolveView.EvolveType m_Type;
	}

	/// <summary>
	/// A tab button with Active and Deactive children. Its label reads the "normal" or "god"
	/// message for the recipe type.
	/// </summary>
	private class UITab
	{
		public UITab(GameObject root, bool isActive, appHomeUnitEvolveView.EvolveType type)
		{
			this.m_Active = GameObjectUtil.FindChildAll(root, "Active", true);
			this.m_Deactive = GameObjectUtil.FindChildAll(root, "Deactive", true);
			this.m_Label = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Label", true);
			this.SetActive(isActive);
			if (this.m_Label != null)
			{
				switch (type)
				{
				case appHomeUnitEvolveView.EvolveType.NORMAL:
					this.m_Label.text = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Evolve", "normal");
					break;
				case appHomeUnitEvolveView.EvolveType.MUTATE:
					this.m_Label.text = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Evolve", "god");
					break;
				}
			}
		}

		/// <summary>
		/// Shows the Active child when selected and the Deactive child otherwise, so exactly one of
		/// them is visible.
		/// </summary>
		public void SetActive(bool isActive)
		{
			bool flag = true;
			if (this.m_Active != null)
			{
				this.m_Active.SetActive(isActive == flag);
			}
			if (this.m_Deactive != null)
			{
				this.m_Deactive.SetActive(!isActive);
			}
		}

		private GameObject m_Active;

		private GameObject m_Deactive;

		private UILabel m_Label;
	}

	/// <summary>
	/// Enum names double as message keys in SetAlertMessage.
	/// </summary>
	private enum AlertMsgType
	{
		NONE,
		LEVEL,
		MATERIAL,
		COIN
	}

	/// <summary>
	/// Lower-cased names build message keys such as "evolve_mutate" and "title_normal".
	/// </summary>
	public enum EvolveType
	{
		NORMAL,
		MUTATE
	}

	/// <summary>
	/// MAX is the unset default in MaterialParam. GetMaterial returns an empty array for it.
	/// </summary>
	private enum MaterialType
	{
		CHAR,
		ITEM,
		MAX
	}

	/// <summary>
	/// One leader-skill line: its text and the colour it is drawn in.
	/// </summary>
	private struct TextColor
	{
		public string text;

		public Color color;
	}

	/// <summary>
	/// Base for a page's material display. It holds the recipe and shows its coin cost in
	/// "CostValue", and subclasses build the icons. Both subclasses keep the full recipe, not only
	/// their own kind of material.
	/// </summary>
	private abstract class UIMaterial
	{
		public UIMaterial(GameObject root, appHomeUnitEvolveView.UIMaterial.EvolveMaterials param)
		{
			this.m_Root = root;
			this.m_Materials = param;
			this.m_Cost = GameObjectUtil.FindChildComponentAll<UILabel>(root, "CostValue", true);
			this.SetCost(param.Cost);
		}

		public virtual void Update()
		{
		}

		public void SetCost(int value)
		{
			if (this.m_Cost != null)
			{
				this.m_Cost.text = value.ToString();
			}
		}

		public appHomeUnitEvolveView.UIMaterial.EvolveMaterials GetMaterials()
		{
			return this.m_Materials;
		}

		/// <summary>
		/// Indexes the combined list from GetAllMaterial, characters first. For example, with 2
		/// character materials and 1 item, index 2 returns the item's id and index 3 returns 0.
		/// </summary>
		public long GetId(int index)
		{
			if (this.m_Materials != null)
			{
				appHomeUnitEvolveView.UIMaterial.MaterialParam[] allMaterial = this.m_Materials.GetAllMaterial();
				if (index >= 0 && index < allMaterial.Length)
				{
					return allMaterial[index].id;
				}
			}
			return 0L;
		}

		/// <summary>
		/// The base reports false. Each subclass overrides this with its own check.
		/// </summary>
		public virtual bool IsIconSetuped()
		{
			return false;
		}

		protected GameObject m_Root;

		protected appHomeUnitEvolveView.UIMaterial.EvolveMaterials m_Materials;

		protected UILabel m_Cost;

		/// <summary>
		/// One material entry. id is an item id or a character parameter id, and num is a count for
		/// items or required total luck for characters.
		/// </summary>
		public class MaterialParam
		{
			public MaterialParam(appHomeUnitEvolveView.MaterialType in_type, long in_id, int in_num)
			{
				this.type = in_type;
				this.id = in_id;
				this.num = in_num;
			}

			public long id;

			public int num;

			public appHomeUnitEvolveView.MaterialType type = appHomeUnitEvolveView.MaterialType.MAX;
		}

		/// <summary>
		/// A whole recipe: type, character and item materials, coin cost, target form id and
		/// pattern id. Null material arrays become empty ones, so GetMaterial and GetAllMaterial
		/// never hand out null arrays.
		/// </summary>
		public class EvolveMaterials
		{
			public EvolveMaterials(appHomeUnitEvolveView.EvolveType type, appHomeUnitEvolveView.UIMaterial.MaterialParam[] charMats, appHomeUnitEvolveView.UIMaterial.MaterialParam[] itemMats, int cost, int evolved, int patternId)
			{
				this.m_Type = type;
				this.m_CharMats = ((charMats == null) ? new appHomeUnitEvolveView.UIMaterial.MaterialParam[0] : charMats);
				this.m_ItemMats = ((itemMats == null) ? new appHomeUnitEvolveView.UIMaterial.MaterialParam[0] : itemMats);
				this.m_Cost = cost;
				this.m_Evolved = evolved;
				this.m_PatternId = patternId;
			}

			public appHomeUnitEvolveView.EvolveType Type
			{
				get
				{
					return this.m_Type;
				}
			}

			public appHomeUnitEvolveView.UIMaterial.MaterialParam[] CharMats
			{
				get
				{
					return this.m_CharMats;
				}
			}

			public appHomeUnitEvolveView.UIMaterial.MaterialParam[] ItemMats
			{
				get
				{
					return this.m_ItemMats;
				}
			}

			public int Cost
			{
				get
				{
					return this.m_Cost;
				}
			}

			public int Evolved
			{
				get
				{
					return this.m_Evolved;
				}
			}

			public int PatternId
			{
				get
				{
					return this.m_PatternId;
				}
			}

			public appHomeUnitEvolveView.UIMaterial.MaterialParam[] GetMaterial(appHomeUnitEvolveView.MaterialType type)
			{
				switch (type)
				{
				case appHomeUnitEvolveView.MaterialType.CHAR:
					return this.m_CharMats;
				case appHomeUnitEvolveView.MaterialType.ITEM:
					return this.m_ItemMats;
				default:
					return new appHomeUnitEvolveView.UIMaterial.MaterialParam[0];
				}
			}

			/// <summary>
			/// Builds a new array on each call, with character materials before item materials.
			/// GetId indexes into this order.
			/// </summary>
			public appHomeUnitEvolveView.UIMaterial.MaterialParam[] GetAllMaterial()
			{
				var list = new System.Collections.Generic.List<appHomeUnitEvolveView.UIMaterial.MaterialParam>();
				list.AddRange(this.m_CharMats);
				list.AddRange(this.m_ItemMats);
				return list.ToArray();
			}

			private appHomeUnitEvolveView.EvolveType m_Type;

			private appHomeUnitEvolveView.UIMaterial.MaterialParam[] m_CharMats = new appHomeUnitEvolveView.UIMaterial.MaterialParam[0];

			private appHomeUnitEvolveView.UIMaterial.MaterialParam[] m_ItemMats = new appHomeUnitEvolveView.UIMaterial.MaterialParam[0];

			private int m_Cost;

			private int m_Evolved;

			private int m_PatternId;
		}
	}

	/// <summary>
	/// Shows one row per item material, duplicated from the "Item" template, renamed Item_NN and
	/// stacked downward by index. Each row shows the required, owned and remaining or missing
	/// counts.
	/// </summary>
	private class UIItemMaterial : appHomeUnitEvolveView.UIMaterial
	{
		private const int ANIMATION_GROUP_STANDBY = 20;

		private const int ANIMATION_GROUP_MISSING = 21;

		private appHomeUnitEvolveView.UIItemMaterial.ItemMaterial[] m_Items;

		public UIItemMaterial(GameObject root, appHomeUnitEvolveView.UIMaterial.EvolveMaterials param) : base(root, param)
		{
			GameObject gameObject = GameObjectUtil.FindChildAll(root, "Item", true);
			if (gameObject != null)
			{
				appHomeUnitEvolveView.UIMaterial.MaterialParam[] material = param.GetMaterial(appHomeUnitEvolveView.MaterialType.ITEM);
				if (material != null)
				{
					GameObject[] array = appUIUtil.DuplicateObject(gameObject, material.Length);
					if (array != null && array.Length > 0)
					{
						this.m_Items = new appHomeUnitEvolveView.UIItemMaterial.ItemMaterial[array.Length];
					}
					for (int i = 0; i < ((array == null) ? 0 : array.Length); i++)
					{
						appUIUtil.GameObjectInitialize(array[i], gameObject.transform.parent, "Item_" + (i + 1).ToString("00"), Vector3.down * (float)i);
						this.m_Items[i] = this.Setup(array[i], material[i]);
					}
				}
			}
		}

		/// <summary>
		/// Owned count is 0 when no item record exists. The row is marked missing when owned is
		/// below required. For example, needing 3 and owning 5 plays the standby tweens and shows 5
		/// then "after" with 2. Needing 3 and owning 1 plays the missing tweens and shows "missing"
		/// with abs(1-3) = 2.
		/// </summary>
		private appHomeUnitEvolveView.UIItemMaterial.ItemMaterial Setup(GameObject root, appHomeUnitEvolveView.UIMaterial.MaterialParam material)
		{
			appNetworkElement.DataItem dataItem;
			int num = (!appPlayerPrefs.TryGetItemData(material.id, out dataItem)) ? 0 : dataItem.cnt;
			bool flag = true;
			if (material.num <= num)
			{
				flag = false;
			}
			var list = new System.Collections.Generic.List<UITweener>();
			UITweener[] componentsInChildren = root.GetComponentsInChildren<UITweener>(true);
			foreach (UITweener uitweener in componentsInChildren)
			{
				// Every tween is reset before the chosen group plays, so tweens from the other
				// group stay at their start.
				uitweener.ResetToBeginning();
				if ((!flag && uitweener.tweenGroup == ANIMATION_GROUP_STANDBY) || (flag && uitweener.tweenGroup == ANIMATION_GROUP_MISSING))
				{
					list.Add(uitweener);
				}
			}
			foreach (UITweener uitweener2 in list)
			{
				uitweener2.PlayForward();
			}
			UILabel needLabel = GameObjectUtil.FindChildComponentAll<UILabel>(root, "NeedLabel", true);
			if (needLabel != null)
			{
				string text = string.Empty;
				int num2 = material.num;
				appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Unit", "Evolve");
				if (messageSet != null)
				{
					text = messageSet.GetString("evolve_mat_need");
				}
				if (!string.IsNullOrEmpty(text))
				{
					// "<n>" in the message template is replaced with the required count.
					text = text.Replace("<n>", num2.ToString());
				}
				needLabel.text = text;
			}
			UILabel beforeLabel = GameObjectUtil.FindChildComponentAll<UILabel>(root, "BeforeLabel", true);
			if (beforeLabel != null)
			{
				beforeLabel.text = num.ToString();
			}
			UILabel afterLabel = GameObjectUtil.FindChildComponentAll<UILabel>(root, "AfterLabel", true);
			if (afterLabel != null)
			{
				string text2 = string.Empty;
				int num3 = num - material.num;
				appMessageParam.MessageSet messageSet2 = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Unit", "Evolve");
				if (messageSet2 != null)
				{
					if (flag)
					{
						num3 = Mathf.Abs(num3);
						text2 = messageSet2.GetString("evolve_mat_missing");
					}
					else
					{
						text2 = messageSet2.GetString("evolve_mat_after");
					}
				}
				if (!string.IsNullOrEmpty(text2))
				{
					text2 = text2.Replace("<n>", num3.ToString());
				}
				afterLabel.text = text2;
			}
			appHomeUnitEvolveView.UIItemMaterial.ItemMaterial itemMaterial = new appHomeUnitEvolveView.UIItemMaterial.ItemMaterial(root, beforeLabel, afterLabel);
			if (itemMaterial != null)
			{
				itemMaterial.SetId((int)material.id);
			}
			return itemMaterial;
		}

		/// <summary>
		/// Item rows report themselves set up at once, so only the character icons delay the load
		/// state.
		/// </summary>
		public override bool IsIconSetuped()
		{
			return true;
		}

		/// <summary>
		/// One item row: its icon, which shows the sprite and name for the item id, and the before
		/// and after count labels.
		/// </summary>
		private class ItemMaterial
		{
			public ItemMaterial(GameObject in_icon, UILabel in_before, UILabel in_after)
			{
				this.icon = new appUIItemIcon(in_icon, appUIItemIcon.Type.SIZE_CONST);
				this.icon.SetMainSprite("Sprite");
				this.icon.SetNameLabel("NameLabel");
				this.before = in_before;
				this.after = in_after;
			}

			public void SetId(int id)
			{
				if (this.icon != null)
				{
					this.icon.SetId(id);
				}
			}

			public appUIItemIcon icon;

			public UILabel before;

			public UILabel after;
		}
	}

	/// <summary>
	/// Shows character materials as luck-display icons duplicated from "MaterialCharaButton". Each
	/// copy is renamed MaterialCharaButton_NN and offset along x, and those are the names BindEvent
	/// binds for the status hold.
	/// </summary>
	private class UICharaMaterial : appHomeUnitEvolveView.UIMaterial
	{
		private appUICharaDataIcon[] m_Charas;

		public UICharaMaterial(GameObject root, appHomeUnitEvolveView.UIMaterial.EvolveMaterials param) : base(root, param)
		{
			GameObject gameObject = GameObjectUtil.FindChildAll(root, "MaterialCharaButton", true);
			if (gameObject != null)
			{
				appHomeUnitEvolveView.UIMaterial.MaterialParam[] material = param.GetMaterial(appHomeUnitEvolveView.MaterialType.CHAR);
				if (material != null)
				{
					GameObject[] array = appUIUtil.DuplicateObject(gameObject, material.Length);
					if (array != null && array.Length > 0)
					{
						this.m_Charas = new appUICharaDataIcon[array.Length];
					}
					for (int i = 0; i < ((array == null) ? 0 : array.Length); i++)
					{
						array[i].name = "MaterialCharaButton_" + (i + 1).ToString("00");
						array[i].transform.localPosition = Vector3.right * (float)i;
						appUICharaDataIcon appUICharaDataIcon = new appUICharaDataIcon(array[i], appUICharaDataIcon.IconType.LIST);
						appUICharaIcon charaIcon = appUICharaDataIcon.charaIcon;
						if (charaIcon != null)
						{
							charaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "Flash", "Frame", "RainbowBG", string.Empty);
						}
						appUICharaDataIcon.SetCharaParamId((int)material[i].id, true);
						// The icon shows the required luck (num) with zero bonus and extend luck,
						// since it represents a requirement rather than an owned character.
						appUICharaDataIcon.SetLuck(material[i].num, 0, 0);
						appUICharaDataIcon.ChangeDispType(appUICharaDataIcon.DispType.LUCK);
						this.m_Charas[i] = appUICharaDataIcon;
					}
				}
			}
		}

		public override void Update()
		{
			if (this.m_Charas != null && this.m_Charas.Length > 0)
			{
				foreach (appUICharaDataIcon appUICharaDataIcon in this.m_Charas)
				{
					appUICharaDataIcon.Update();
				}
			}
		}

		/// <summary>
		/// True when there are no icons. An icon that is not yet set up still counts as done when
		/// its chara icon has empty data.
		/// </summary>
		public override bool IsIconSetuped()
		{
			if (this.m_Charas == null)
			{
				return true;
			}
			for (int i = 0; i < this.m_Charas.Length; i++)
			{
				if (!this.m_Charas[i].isIconSetuped && !this.m_Charas[i].charaIcon.IsDataEmpty)
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Shows the target form: its icon, its stats at level 1 using the base character's luck
	/// values, and its ability, leader-skill, special attack, name and weapon labels.
	/// </summary>
	private class UIEvolvedInfo
	{
		public UIEvolvedInfo(GameObject root, appNetworkElement.DataChara chara, int id)
		{
			appCharaParam.Data data = appCharaParam.GetData(id);
			GameObject gameObject = null;
			gameObject = GameObjectUtil.FindChildAll(root, "EvolvedCharaButton", true);
			if (gameObject != null)
			{
				appUICharaListIcon appUICharaListIcon = new appUICharaListIcon(gameObject);
				if (appUICharaListIcon != null)
				{
					appUICharaListIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "Flash", "Frame", "RainbowBG", string.Empty);
					appUICharaListIcon.SetCharaParamId(appCharaParam.GetData(id), true);
					this.m_Icon = appUICharaListIcon;
				}
			}
			gameObject = GameObjectUtil.FindChildAll(root, "Unit_Status", true);
			if (gameObject != null)
			{
				this.m_CharaInfo = new appUiHomeCharaInfo(root);
				if (this.m_CharaInfo != null)
				{
					this.m_CharaInfo.Setup(id, 1, chara.luck, chara.bonus_luck, chara.extend_luck);
					// Extra stats are clamped to the target form's maxima. For example, realExtHp
					// 120 with a max of 100 shows 100. When the form's data is missing the upper
					// bound is the value itself, so only negatives change.
					float extHp = Mathf.Clamp((float)chara.realExtHp, 0f, (data == null) ? ((float)chara.realExtHp) : ((float)data.GetExtLifeMax()));
					float extAtk = Mathf.Clamp((float)chara.realExtAtk, 0f, (data == null) ? ((float)chara.realExtAtk) : ((float)data.GetExtAtkMax()));
					float extSpd = Mathf.Clamp((float)chara.realExtSpd, 0f, (data == null) ? ((float)chara.realExtSpd) : ((float)data.GetExtSpdMax()));
					this.m_CharaInfo.SetupExt(data, 1, extHp, extAtk, extSpd);
				}
			}
			this.SetupLabels(root, data, chara.totalLuck);
		}

		/// <summary>
		/// Does nothing when the target form has no data. Up to ABILITY_MAX ability labels and
		/// LEADER_ABILITY_MAX leader lines are filled, and unused labels are hidden.
		/// </summary>
		private void SetupLabels(GameObject root, appCharaParam.Data data, int luck)
		{
			if (data == null)
			{
				return;
			}
			UILabel uilabel = null;
			GameObject gameObject = GameObjectUtil.FindChildAll(root, "AblityName", true);
			if (gameObject != null)
			{
				string[] abilityNames = appUIUtil.GetAbilityNames(data);
				for (int i = 0; i < ABILITY_MAX; i++)
				{
					uilabel = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, "Ability" + (i + 1).ToString("00"), true);
					if (i < abilityNames.Length)
					{
						appUIUtil.SetLabelText(uilabel, abilityNames[i]);
					}
					else if (uilabel != null)
					{
						uilabel.gameObject.SetActive(false);
					}
				}
			}
			GameObject gameObject2 = GameObjectUtil.FindChildAll(root, "LeaderSkillDesc", true);
			if (gameObject2 != null)
			{
				appHomeUnitEvolveView.TextColor[] leaderAbilityTextColors = appHomeUnitEvolveView.GetLeaderAbilityTextColors(data, luck);
				for (int j = 0; j < LEADER_ABILITY_MAX; j++)
				{
					uilabel = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject2, "ActionDescLabel" + (j + 1).ToString("00"), true);
					if (j < leaderAbilityTextColors.Length)
					{
						appUIUtil.SetLabelText(uilabel, leaderAbilityTextColors[j].text, leaderAbilityTextColors[j].color);
					}
					else if (uilabel != null)
					{
						uilabel.gameObject.SetActive(false);
					}
				}
			}
			uilabel = GameObjectUtil.FindChildComponentAll<UILabel>(root, "AngerAttackName", true);
			if (uilabel != null)
			{
				uilabel.text = appMessageParam.GetString(appMessageParam.Category.CHARA, data.GetId(), "anger", "name");
			}
			uilabel = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Name", true);
			if (uilabel != null)
			{
				uilabel.text = data.GetName();
			}
			UISprite uisprite = GameObjectUtil.FindChildComponentAll<UISprite>(root, "CharacterJobSpr", true);
			if (uisprite != null)
			{
				uisprite.spriteName = appUIUtil.GetWeaponIconNameWithoutAttribute(data.GetWeaponType());
			}
		}

		public void Update()
		{
			if (this.m_Icon != null)
			{
				this.m_Icon.Update();
			}
		}

		public void Release()
		{
			if (this.m_Icon != null)
			{
				this.m_Icon.Release();
				this.m_Icon = null;
			}
		}

		/// <summary>
		/// Parameter id of the target form's icon, or 0 without an icon. The evolve and mutate
		/// requests send it as next_char_id.
		/// </summary>
		public int GetId()
		{
			return (this.m_Icon != null) ? this.m_Icon.paramId : 0;
		}

		private const int ABILITY_MAX = 2;

		private const int LEADER_ABILITY_MAX = 4;

		private appUICharaIcon m_Icon;

		private appUiHomeCharaInfo m_CharaInfo;
	}
}

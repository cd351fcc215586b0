/*
 * Shows a paged tutorial popup in which each page has an atlas sprite, a title and a body text.
 * Pages are either passed to the constructor or, for the gimmick constructor, built in
 * StateLoad_End from the gimmick's "sprites" work list and its message array. Initialize and
 * StateLoad_End set pause state that Release clears; for gimmick views, Release also records the
 * tutorial flag. A page turn runs through the states changestart, change and changeend, playing a
 * tween group before and after the index swap. Next and Prev are accepted only in "main", so turns
 * cannot overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class appGameTutorialView : sysViewBase
{
	/// <summary>
	/// One page of the tutorial. The title stays null unless SetTitle is called, and
	/// UpdateInternalUI treats a null or empty title as "keep the title already shown".
	/// </summary>
	public class TutorialUISet
	{
		protected UIAtlas m_Atlas;
		protected string m_SpriteName;

		protected string m_MessageTitle;
		protected string m_MessageText;

		/// <summary>
		/// The text is looked up by textId under Panel_Game/Tutorial. StateLoad_End passes an empty
		/// id and then overwrites the text with SetText when a message array exists.
		/// </summary>
		public TutorialUISet(UIAtlas atlas, string spriteName, string textId)
		{
			SetAtlas(atlas);
			SetSpriteName(spriteName);
			SetTextId(textId);
		}
		public UIAtlas Atlas { get { return m_Atlas; } }
		public string SpriteName { get { return m_SpriteName; } }
		public string Title { get { return m_MessageTitle; } }
		public string Text { get { return m_MessageText; } }

		public void SetAtlas(UIAtlas atlas)
		{
			m_Atlas = atlas;
		}
		public void SetSpriteName(string spriteName)
		{
			m_SpriteName = spriteName;
		}
		public void SetTitle(string title)
		{
			m_MessageTitle = title;
		}
		public void SetText(string text)
		{
			m_MessageText = text;
		}
		public void SetTextId(string textId)
		{
			string text = appMessageParam.GetString(
				appMessageParam.Category.UI,
				"Panel_Game",
				"Tutorial",
				textId);

			m_MessageText = text;
		}
	}

	/// <summary>
	/// The values index the touch event table; MAX sizes that table in Initialize.
	/// </summary>
	private enum TouchEvent
	{
		CLOSE = 0,
		NEXT,
		PREV,

		MAX
	}

	/// <summary>
	/// Tween groups played by m_OpenClose, the first before the page contents are swapped and the
	/// second after.
	/// </summary>
	private const int TWEEN_GROUP_PAGE_CHANGE_START = 10;
	private const int TWEEN_GROUP_PAGE_CHANGE_END = 11;

	private sysAssetLoader.RequestInfo		m_LoadRequest	= null;
	
	private List<TutorialUISet> m_TutorialUISetList = new List<TutorialUISet>();

	private appUIButtonContainer	m_BtnContainer = null;

	private appUiOpenCloseController m_OpenClose = null;
	private GameObject	m_UiObject	= null;

	private appGimmickParam.Data m_GimmickData = null;

	private int		m_CurrentIndex = 0;
	/// <summary>
	/// The target page set by OnTouchNext or OnTouchPrev; it is copied into m_CurrentIndex only in
	/// StateChange_Begin.
	/// </summary>
	private int		m_NextIndex = 0;
	/// <summary>
	/// The view-level title; it persists across pages whose own Title is empty.
	/// </summary>
	private string	m_MessageTitle = null;

	private UISprite m_SpriteTutorial = null;
	private UILabel m_LabelTitle = null;
	private UILabel m_LabelText = null;

	private UIButton m_ButtonClose = null;
	private UIButton m_ButtonNext = null;
	private UIButton m_ButtonPrev = null;

	//どちらが最後かの判定に使用
	private bool m_IsCheckLast = false;

	/// <summary>
	/// The page list starts empty here and is filled in StateLoad_End from the gimmick's data.
	/// </summary>
	public appGameTutorialView(string id, GameObject obj, long gimmigkId)
		: base(id)
	{
		SetFields(obj, gimmigkId);
	}
	/// <summary>
	/// The single-set overloads wrap the set in a one-element array so that every path goes through
	/// the same SetFields.
	/// </summary>
	public appGameTutorialView(string id, GameObject obj, TutorialUISet uiSet)
		: base(id)
	{
		TutorialUISet[] array = new TutorialUISet[] { uiSet };

		SetFields(obj, array, null);
	}
	public appGameTutorialView(string id, GameObject obj, TutorialUISet uiSet, string title)
		: base(id)
	{
		TutorialUISet[] array = new TutorialUISet[] { uiSet };

		SetFields(obj, array, title);
	}
	public appGameTutorialView(string id, GameObject obj, TutorialUISet[] uiSetArray)
		: base(id)
	{
		SetFields(obj, uiSetArray, null);
	}
	public appGameTutorialView(string id, GameObject obj, TutorialUISet[] uiSetArray, string title)
		: base(id)
	{
		SetFields(obj, uiSetArray, title);
	}

	//ページ中央のテキスト変更
	public void SetTitle(string title)
	{
		m_MessageTitle = title;

		// Before SetupUI has found the label, only the field is stored; UpdateInternalUI applies
		// it later. A null or empty title hides the label's parent.
		if (m_LabelTitle != null)
		{
			bool activeFlag = true;
			if (string.IsNullOrEmpty(m_MessageTitle))
			{
				activeFlag = false;
				m_MessageTitle = string.Empty;
			}

			m_LabelTitle.text = m_MessageTitle;

			//親オブジェクトが存在していてかつ、親オブジェクトの状態が異なる場合は親のActiveを切り替える
			if ((m_LabelTitle.transform.parent != null) && (m_LabelTitle.transform.parent.gameObject.activeSelf != activeFlag))
			{
				m_LabelTitle.transform.parent.gameObject.SetActive(activeFlag);
			}
		}
	}

	private void SetFields(GameObject obj, long gimmickId)
	{
		m_UiObject = obj;
		// The result may be null, which Release checks for before saving the flag.
		m_GimmickData = appGimmickParam.GetData(gimmickId);
	}

	private void SetFields(GameObject obj, TutorialUISet[] uiSetArray, string title)
	{
		m_UiObject = obj;
		// Pages are appended, so the list order follows the array order; a null array throws from
		// AddRange.
		m_TutorialUISetList.AddRange(uiSetArray);
		m_MessageTitle = title;

		if (string.IsNullOrEmpty(m_MessageTitle))
		{
			m_MessageTitle = string.Empty;
		}
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		this.touchEvent.Initialize((int)TouchEvent.MAX);

		this.touchEvent.SetProcess((int)sysEventController.Event.TOUCH_PROC, TouchEvent.CLOSE, OnTouchReturn);
		this.touchEvent.SetProcess((int)sysEventController.Event.TOUCH_PROC, TouchEvent.NEXT, OnTouchNext);
		this.touchEvent.SetProcess((int)sysEventController.Event.TOUCH_PROC, TouchEvent.PREV, OnTouchPrev);

		// These states are reached only through OnTouchNext or OnTouchPrev, which request
		// "changestart".
		m_State.AddState("changestart", StateChangeStart_Begin, StateChangeStart_Main, StateChangeStart_End);
		m_State.AddState("change", StateChange_Begin, StateChange_Main, StateChange_End);
		m_State.AddState("changeend", StateChangeEnd_Begin, StateChangeEnd_Main, StateChangeEnd_End);

		// Release clears this flag, so the two calls must stay paired.
		appCommon.instance.battleInfo.isTimePause = true;
	}

	public override void Release()
	{
		appCommon.instance.battleInfo.isTimePause = false;

		// The flag is saved when the view is released, however it was closed.
		if(m_GimmickData != null)
		{
			appPlayerPrefs.SetTutorialFlag(m_GimmickData.GetId(), true);
			appPlayerPrefs.SaveTutorial();
			m_GimmickData = null;
		}

		if (m_LoadRequest != null)
		{
			m_LoadRequest.Unload();
			m_LoadRequest = null;
		}

		base.Release();

		if (m_BtnContainer != null)
		{
			m_BtnContainer.ReleaseOnlyRef();
			m_BtnContainer = null;
		}

		if (m_OpenClose != null)
		{
			m_OpenClose = null;
		}

		// Undoes the Push and PauseAll made in StateLoad_End.
		sysPauseProc.Pop("tutorial");
		m_PauseProc = sysPauseProc.Default;
		sysPauseProc.PauseAll(false);
	}

	private void SetupButton()
	{
		// This relies on StateLoad_End having created the container first.
		if(m_BtnContainer == null) { return; }

		string name = "ButtonClose";
		m_BtnContainer.BindButtonToEvent(name, TouchEvent.CLOSE);
		m_ButtonClose = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, name, true);
		
		name = "ButtonNext";
		m_BtnContainer.BindButtonToEvent(name, TouchEvent.NEXT);
		m_ButtonNext = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, name, true);

		name = "ButtonPrev";
		m_BtnContainer.BindButtonToEvent(name, TouchEvent.PREV);
		m_ButtonPrev = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, name, true);
	}

	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		appSoundManager.instance.PlaySE("btnBack");
		viewController.Pop();

		return false;
	}

	protected bool OnTouchNext(sysEventController.Message msg)
	{
		//アニメーション中は入力を無視する
		if(m_State.GetCurrentStateName() == "main")
		{
			// For example, at index 2 of 3 pages the target is 3, which is not below 3, so nothing
			// happens and no sound plays.
			m_NextIndex = m_CurrentIndex + 1;
			if(m_NextIndex < m_TutorialUISetList.Count)
			{
				appSoundManager.instance.PlaySE("btnNext");
				m_State.RequestState("changestart");
			}
		}

		return false;
	}

	protected bool OnTouchPrev(sysEventController.Message msg)
	{
		//アニメーション中は入力を無視する
		if(m_State.GetCurrentStateName() == "main")
		{
			// On the first page the target is -1, so the request is dropped.
			m_NextIndex = m_CurrentIndex - 1;
			if(m_NextIndex >= 0)
			{
				appSoundManager.instance.PlaySE("btnNext");
				m_State.RequestState("changestart");
			}
		}

		return false;
	}

	private void SetupUI()
	{
		string name = null;

		if (m_UiObject != null)
		{
			//Sprite一括取得
			name = "SpriteTutorial";
			m_SpriteTutorial = GameObjectUtil.FindChildComponentAll<UISprite>(m_UiObject, name, true);

			name = "LabelTitle";
			m_LabelTitle = GameObjectUtil.FindChildComponentAll<UILabel>(m_UiObject, name, true);
			name = "LabelText";
			m_LabelText = GameObjectUtil.FindChildComponentAll<UILabel>(m_UiObject, name, true);

			// Shows page m_CurrentIndex, which is 0 at load unless it was changed earlier.
			UpdateInternalUI();
		}
	}

	private void UpdateInternalUI()
	{
		// An out-of-range index falls back to 0; with an empty list, the Count checks below then
		// blank the widgets.
		if(m_CurrentIndex < 0 || m_CurrentIndex >= m_TutorialUISetList.Count)
		{
			m_CurrentIndex = 0;
		}

		//Sprite更新
		if (m_SpriteTutorial != null)
		{
			if(m_TutorialUISetList.Count > 0)
			{
				m_SpriteTutorial.atlas = m_TutorialUISetList[m_CurrentIndex].Atlas;
				m_SpriteTutorial.spriteName = m_TutorialUISetList[m_CurrentIndex].SpriteName;
			}
			else
			{
				m_SpriteTutorial.atlas = null;
				m_SpriteTutorial.spriteName = null;
			}
		}
		//Title更新
		if (m_LabelTitle != null)
		{
			//m_TutorialUISetList[m_CurrentIndex].Titleが無効な場合は再設定する必要は無い
			if(m_TutorialUISetList.Count > 0 && string.IsNullOrEmpty(m_TutorialUISetList[m_CurrentIndex].Title) == false)
			{
				// The page title is written into m_MessageTitle, so it carries over. If page 0 has
				// the title "A" and page 1 has none, page 1 still shows "A".
				m_MessageTitle = m_TutorialUISetList[m_CurrentIndex].Title;
			}

			SetTitle(m_MessageTitle);
		}
		//本文更新
		if (m_LabelText != null)
		{
			if(m_TutorialUISetList.Count > 0 )
			{
				m_LabelText.text = m_TutorialUISetList[m_CurrentIndex].Text;
			}
			else
			{
				m_LabelText.text = string.Empty;
			}
		}
	}
	
	private void RefreshButtons()
	{
		// m_IsCheckLast is never reset, so once the last page has been shown, Close stays visible
		// after going back with Prev. With 3 pages, reaching index 2 sets it, and at index 1 both
		// Close and Next are shown.
		if(m_CurrentIndex >= (m_TutorialUISetList.Count - 1) || m_TutorialUISetList.Count <= 0)
		{
			m_IsCheckLast = true;
		}

		bool activeFlag = m_IsCheckLast;
		if(m_ButtonClose != null && m_ButtonClose.gameObject.activeSelf != activeFlag)
		{
			m_ButtonClose.gameObject.SetActive(activeFlag);
		}

		// With an empty list, 0 < -1 is false, so Next is hidden and, by the check above, Close is
		// shown.
		activeFlag = (m_CurrentIndex < (m_TutorialUISetList.Count - 1));
		if(m_ButtonNext != null && m_ButtonNext.gameObject.activeSelf != activeFlag)
		{
			m_ButtonNext.gameObject.SetActive(activeFlag);
		}

		activeFlag = (m_CurrentIndex > 0);
		if(m_ButtonPrev != null && m_ButtonPrev.gameObject.activeSelf != activeFlag)
		{
			m_ButtonPrev.gameObject.SetActive(activeFlag);
		}
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// Only gimmick views load assets; other views have no request, so StateLoad_Main passes
		// straight through.
		if (m_GimmickData != null)
		{
			//Sprite読み込みのためにUIAtlasを取得する。プレハブ名は同じギミック名に「gm_」をつけて「atlas_」に置き換えた物
			//例：gm_chango_01→atlas_chango_01
			appObjectData.AssetBase asset = m_GimmickData.GetAsset();
			if(asset != null)
			{
				m_LoadRequest = appAsset.loader.Load(true, "prefabs/gimmick/" + asset.GetFileName());
			}
		}
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		if (m_LoadRequest != null)
		{
			// The load state advances only after the asynchronous request finishes.
			if (!m_LoadRequest.isBusy)
			{
				base.StateLoad_Main(state);
			}
		}
		else
		{
			base.StateLoad_Main(state);
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);

		// A request exists only when m_GimmickData was non-null in StateLoad_Begin, so GetAsset
		// below is reached with valid data.
		if (m_LoadRequest != null)
		{
			UIAtlas atlas = null;
			appObjectData.AssetBase asset = m_GimmickData.GetAsset();
			if(asset != null)
			{
				//Atlasのプレハブ名は「gm_」を「atlas_」に置き換えて構築する
				string atlasName = asset.GetObjectName().Replace("gm_", "atlas_");
				GameObject prefab = m_LoadRequest.LoadObject<GameObject>(atlasName + ".prefab");
				if (prefab != null)
				{
					atlas = prefab.GetComponent<UIAtlas>();
				}
			}

			if(atlas != null)
			{
				//Sprite名取得
				IList array = m_GimmickData.GetWorkList("sprites");
				// If the atlas or the sprite list is missing, no pages are added and the popup
				// opens with a blank sprite and text.
				if (array != null && array.Count > 0)
				{
					//MessageParamの取得
					appMessageParam.MessageArray messageParam = m_GimmickData.GetMessageArray();

					int arrayNum = array.Count;
					if (arrayNum > 0)
					{
						//UISetの作成
						TutorialUISet[] tutorialArray = new TutorialUISet[arrayNum];
						for (int i = 0; i < arrayNum; i++)
						{
							// Each sprite name becomes one page, in list order.
							tutorialArray[i] = new TutorialUISet(atlas, MiniJSONUtil.GetString(array, i), string.Empty);

							//MessageParamの設定
							if(messageParam != null)
							{
								//React時のplayerPrefKeyがtitle1,2・・・で保存されている前提
								tutorialArray[i].SetTitle(messageParam.GetString("base", "title" + (i + 1)));
								// The keys are one-based: i = 0 reads "title1" and "text1", and i
								// = 1 reads "title2" and "text2".
								tutorialArray[i].SetText (messageParam.GetString("base", "text" + (i + 1)));
							}
						}

						//配列に格納
						m_TutorialUISetList.AddRange(tutorialArray);
					}
				}
			}
		}

		// The pause is pushed here and popped in Release.
		sysPauseProc.PauseAll(true);
		m_PauseProc = sysPauseProc.Push("tutorial");

		// m_UiObject must be non-null here, as every constructor sets it from the caller's object.
		m_UiObject.SetActive(true);

		m_BtnContainer = new appUIButtonContainer();
		m_BtnContainer.Initialize(GetId(), m_UiObject);

		m_OpenClose = new appUiOpenCloseController();
		m_OpenClose.Initialize(m_BtnContainer.RootObject);

		SetupButton();

		// Setup UI.
		SetupUI();
		RefreshButtons();

		// The root is kept hidden until StateOpen_Begin activates it and starts the open tween.
		m_BtnContainer.RootObject.SetActive(false);
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		m_BtnContainer.RootObject.SetActive(true);

		m_OpenClose.Open();
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		if (m_OpenClose.IsOpened)
		{
			// Input is accepted only once the open tween reports that it is finished.
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		base.StateOpen_End(state);
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		m_OpenClose.Close();
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		if (m_OpenClose.IsClosed)
		{
			// StateClose_End then sets m_CloseEnd and hides the UI object.
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
		m_UiObject.SetActive(false);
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

	protected void StateChangeStart_Begin(sysStateMachine state)
	{
		// The change state starts only after this group's tween reports that it is opened.
		m_OpenClose.Open(TWEEN_GROUP_PAGE_CHANGE_START);
	}

	protected void StateChangeStart_Main(sysStateMachine state)
	{
		if(m_OpenClose.IsOpened)
		{
			state.RequestState("change");
		}
	}
	
	protected void StateChangeStart_End(sysStateMachine state)
	{
	}

	protected void StateChange_Begin(sysStateMachine state)
	{
		// The index is swapped between the two tweens, so the new contents appear only after the
		// first group has played.
		m_CurrentIndex = m_NextIndex;

		UpdateInternalUI();
		RefreshButtons();
	}

	protected void StateChange_Main(sysStateMachine state)
	{
		// The change state lasts a single step and moves on to the second tween at once.
		state.RequestState("changeend");
	}

	protected void StateChange_End(sysStateMachine state)
	{

	}


	protected void StateChangeEnd_Begin(sysStateMachine state)
	{
		m_OpenClose.Open(TWEEN_GROUP_PAGE_CHANGE_END);
	}

	protected void StateChangeEnd_Main(sysStateMachine state)
	{
		if(m_OpenClose.IsOpened)
		{
			// Returning to "main" re-enables Next and Prev.
			state.RequestState("main");
		}
	}

	protected void StateChangeEnd_End(sysStateMachine state)
	{
	}
}

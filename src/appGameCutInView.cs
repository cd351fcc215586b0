/*
 * Shows a character cut-in over the game. Loading requests the character's asset and waits each
 * frame until the 2D portrait is taken from it. Load end pauses the game, pushes a "cutin" pause
 * entry and builds the buttons, open/close controller, name label and texture. Opening plays a
 * sound and the autoplay tweens, then moves to "main". Main pops the view after CUTIN_TIME
 * seconds. Closing removes the pause and returns to "idle".
 */
using UnityEngine;


public class appGameCutInView : sysViewBase
{
	/// <summary>
	/// Seconds the view stays in the main state before StateMain_Main pops it.
	/// </summary>
	private const float CUTIN_TIME = 0.3f;
	
	/// <summary>
	/// Group id in the open/close tween list that StateOpen_Begin plays.
	/// </summary>
	private const int TWEEN_AUTOPLAY = 10;

	private appUIButtonContainer m_BtnContainer;
	private appUiOpenCloseController m_OpenClose;
	private GameObject m_UiObject;

	private int m_CharId;
	private appCharaParam.Data m_CharaParamData;

	private UITexture m_UITextureChara2D;
	private Texture2D m_ResourceTexture2D;

	private string m_AssetName = string.Empty;
	private sysAssetLoader.RequestInfo m_LoadRequest = null;
	/// <summary>
	/// StateLoad_Main does not hand on to the base load step until this is true.
	/// </summary>
	private bool m_IsLoadedTexture = false;

	public appGameCutInView(string id, int charId, GameObject obj) : base(id)
	{
		m_CharId = charId;
		m_UiObject = obj;

		m_CharaParamData = appCharaParam.GetData(m_CharId);
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
	}

	public override void Release()
	{
		base.Release();

		if(m_BtnContainer != null)
		{
			m_BtnContainer.ReleaseOnlyRef();
			m_BtnContainer = null;
		}

		if(m_OpenClose != null)
		{
			m_OpenClose = null;
		}

		if(m_UITextureChara2D != null)
		{
			m_UITextureChara2D.mainTexture = null;
		}

		// Unloads the asset request only after the texture reference above is cleared.
		if(m_LoadRequest != null)
		{
			m_LoadRequest.Unload();
			m_LoadRequest = null;
		}

	}

	public override void UpdateEvent()
	{
		
	}

	public override void Update()
	{

		base.Update();
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	
	public void ForceEnd()
	{
		this.Close();
	}


	private void SetupButton()
	{
		if(m_BtnContainer == null)
		{
			return;
		}
	}

	private void SetupUI()
	{
		if(m_UiObject != null)
		{
			{
				// キャラ名.
				UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(m_UiObject, "SSName", true);
				if(label != null)
				{
					label.text = appMessageParam.GetString(
						appMessageParam.Category.CHARA, 
						m_CharId.ToString(),
						"anger",
						"name"
					);

				}
			}


			m_UITextureChara2D = GameObjectUtil.FindChildComponentAll<UITexture>(m_UiObject, "CharaTexture", true);
			// The texture is applied only if loading produced one. The widget takes the texture's
			// pixel size, so a 512x1024 image gives a 512x1024 widget.
			if(m_UITextureChara2D != null && m_ResourceTexture2D != null)
			{
				m_UITextureChara2D.mainTexture = m_ResourceTexture2D;
				m_UITextureChara2D.width = m_ResourceTexture2D.width;
				m_UITextureChara2D.height = m_ResourceTexture2D.height;

			}
		}

	}

	public void InitializeParam()
	{
	}

	protected override void StateChange(sysStateMachine state)
	{
		
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		if(m_CharaParamData != null)
		{
			// Unloads any earlier request before starting a new one, so a repeated load keeps only
			// one request.
			if(m_LoadRequest != null)
			{
				m_LoadRequest.Unload();
				m_LoadRequest = null;
			}

			appObjectData.AssetBase asset = m_CharaParamData.GetAsset();
			if(asset == null)
			{
				// With no asset there is nothing to wait for, so the flag is set at once to let
				// loading finish without a portrait.
				m_IsLoadedTexture = true;
				return;
			}
			m_AssetName = asset.GetFileName();

			// アセットロード.
			m_LoadRequest = appAsset.loader.Load(false, string.Format("prefabs/chara/{0}", m_AssetName), null);
			m_IsLoadedTexture = false;
		}
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		// 立ち絵ロード.
		this.UpdateLoad2D();

		// Returns early until UpdateLoad2D sets the flag, which keeps the view in the load state.
		if(m_IsLoadedTexture == false)
		{
			return;
		}
		
		base.StateLoad_Main(state);
	}

	private void UpdateLoad2D()
	{
		if(m_CharaParamData == null || m_LoadRequest == null)
		{
			return;
		}

		if(m_IsLoadedTexture == false)
		{
			// The asset is read only once the request stops being busy, so this is polled every
			// frame.
			if(m_LoadRequest.isBusy)
			{
				return;
			}

			appObjectData.AssetBase asset = m_CharaParamData.GetAsset();
			if(asset != null)
			{
				m_ResourceTexture2D = m_LoadRequest.LoadObject<Texture2D>(asset.Get2DInGameName() + ".png");
			}

			// Set even when no texture was obtained, so loading cannot stall here.
			m_IsLoadedTexture = true;
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);

		{
			// ポーズ開始.
			sysPauseProc.PauseAll(true);

			// カットイン.
			m_PauseProc = sysPauseProc.Push("cutin");


			// The pause is set up before the UI is built. SetupUI relies on the texture loaded
			// during the load state.
			m_UiObject.SetActive(true);
			
			m_BtnContainer = new appUIButtonContainer();
			m_BtnContainer.Initialize(this.GetId(), m_UiObject);
			
			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize(m_BtnContainer.RootObject);
			
			this.SetupButton();
			this.SetupUI();
			this.InitializeParam();

			// Kept hidden until StateOpen_Begin shows it just before the open animation.
			m_BtnContainer.RootObject.SetActive(false);
		}

	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		appSoundManager.instance.PlaySE("cCutin");

		m_BtnContainer.RootObject.SetActive(true);

		// カットイン開始アニメ.
		m_OpenClose.Open();
		
		// アニメーション.
		NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_AUTOPLAY);
		if(group != null)
		{
			group.Play(true);
		}
	}
	
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// アニメ終了を待つ.
		if(m_OpenClose.IsOpened)
		{
			// Advances only once the open animation reports it has finished.
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		base.StateOpen_End(state);

		if(m_UITextureChara2D != null)
		{
		}
	}


	protected override void StateClose_Begin(sysStateMachine state)
	{
		m_OpenClose.Close();
		
		// The pause is undone only if this view pushed it. Resetting to Default stops a second
		// close from popping it twice.
		if(m_PauseProc.id == "cutin")
		{
			// カットイン解除.
			sysPauseProc.Pop("cutin");
			m_PauseProc = sysPauseProc.Default;
		
			// ポーズ解除.
			sysPauseProc.PauseAll(false);
		}
	}
	
	protected override void StateClose_Main(sysStateMachine state)
	{
		if(m_OpenClose.IsClosed)
		{
			// 待機状態へ.
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);

	}
	
	protected override void StateMain_Main(sysStateMachine state)
	{
		// For example, once 0.3 s have passed in main, the view asks its controller to pop it.
		if(state.time >= CUTIN_TIME)
		{
			viewController.Pop();
		}
	}

	protected override void StateMain_End(sysStateMachine state)
	{
		base.StateMain_End(state);

	}






}

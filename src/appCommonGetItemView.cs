/*
 * Shows a panel announcing an obtained item. It loads a built-in prefab, fills an item icon, a
 * count and a caption from the constructor's data, then plays the open tween, an in-animation
 * tween group and a get-item tween group with a flash effect and a sound effect. Every stage polls
 * the open/close controller before requesting the next state, so the order is load, idle, open,
 * main, inAnim, getAnim. In getAnim, a touch after 1.5 seconds pops the view, and if autoClose was
 * passed the view also pops itself after 3 seconds. Release stops the effect and releases the
 * button container.
 */
using System;

public class appCommonGetItemView : sysViewBase {

	/// <summary>
	/// Seconds of getAnim (measured by state.time) after which the view pops itself, only when
	/// m_AutoClose is set.
	/// </summary>
	protected const float AUTO_CLOSE_INTERVAL   = 3.0f;
	/// <summary>
	/// A touch in getAnim pops the view only once state.time reaches this value, so touches in the
	/// first 1.5 seconds are ignored.
	/// </summary>
	protected const float SKIP_ENABLE_INTERVAL  = 1.5f;

	/// <summary>
	/// Tween group ids passed to m_OpenClose.Open: 100 in the inAnim state, 110 in the getAnim
	/// state.
	/// </summary>
	protected const int TWEEN_GROUP_IN_ANIM = 100;
    protected const int TWEEN_GROUP_GET_ITEM = 110;

	// -----------------------------------------------
	// member
	private appUIButtonContainer    m_BtnContainer;         //!< ボタンコンテナ
	private appUiOpenCloseController m_OpenClose;

	private appUIItemIcon m_ItemIcon;
    private string m_Text;
    private UILabel m_LabelText;
    private UnityEngine.GameObject m_ObjectEffect;
	private sysEffect   m_EffectGetItem;			// エフェクト

    /// <summary>
    /// Its cnt is shown on the icon, and its item_type and item_id choose the sound effect in
    /// StateGetAnim_Begin.
    /// </summary>
    private appNetworkElement.DataItem m_Item = default(appNetworkElement.DataItem);
    private bool m_AutoClose = false;
    /// <summary>
    /// Passed with the count to SetNum; the three-argument constructor leaves it true and leaves
    /// auto close off.
    /// </summary>
    private bool m_IsDispCnt = true;

    private readonly string PREFAB_NAME = "Prefabs/UI/Common/Panel_GetItem.prefab";

	public appCommonGetItemView(string id, appNetworkElement.DataItem item, string text) : base(id) {
        m_Item = item;
        m_Text = text;
    }
    public appCommonGetItemView(string id, appNetworkElement.DataItem item, string text, bool autoClose, bool isDispCnt) : base(id) {
        m_Item = item;
        m_Text = text;
        m_AutoClose = autoClose;
        m_IsDispCnt = isDispCnt;
    }
	public override void Initialize(sysViewController controller) {
		base.Initialize(controller);

		// ステートの設定
		m_State.AddState("inAnim",  new sysStateMachine.StateMethod(StateInAnim_Begin),  new sysStateMachine.StateMethod(StateInAnim_Main),  new sysStateMachine.StateMethod(StateInAnim_End));
		m_State.AddState("getAnim", new sysStateMachine.StateMethod(StateGetAnim_Begin), new sysStateMachine.StateMethod(StateGetAnim_Main), new sysStateMachine.StateMethod(StateGetAnim_End));
}

    /// <summary>
    /// Runs once at the end of loading and does nothing if the container or its root is missing;
    /// the icon, caption and effect anchor are found by the child names "Item", "LabelText" and
    /// "Effect".
    /// </summary>
    private void Setup()
    {
        if (m_BtnContainer != null && m_BtnContainer.RootObject != null)
        {
            // アイテムアイコンを作る
            m_ItemIcon = new appUIItemIcon(GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Item", true), appUIItemIcon.Type.SIZE_CONST);

            // 該当アイテムの画像を適用
            if (m_ItemIcon != null)
            {
                m_ItemIcon.SetMainSprite("SpriteItem");
                m_ItemIcon.SetNumLabel("Num");

                m_ItemIcon.SetNumPrefix("x ");

                m_ItemIcon.SetItemData(m_Item);
                m_ItemIcon.SetNum(m_Item.cnt, m_IsDispCnt);
            }

            m_LabelText = GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "LabelText");
            if (m_LabelText != null)
            {
                m_LabelText.text = m_Text;
            }

            // May stay null, in which case StateGetAnim_Begin spawns no effect.
            m_ObjectEffect = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Effect", true);
        }
    }

	public override void Release() {
        // ボタンコンテナの解放
		if (m_BtnContainer != null) {
			m_BtnContainer.Release();
		}

		// エフェクト解放
		ReleaseEffect();

		base.Release();
	}

	/// <summary>
	/// Clears the reference after stopping, so a second call sees null and does nothing.
	/// </summary>
	protected void ReleaseEffect() {
		if(m_EffectGetItem != null) {
			m_EffectGetItem.Stop();
			m_EffectGetItem = null;
		}
	}

	protected override void StateLoad_Begin(sysStateMachine state) {
		// Registered under the key "gachaDir", which StateLoad_End uses to fetch the loaded
		// prefab.
		m_Requests.Add("gachaDir", appAsset.loader.LoadBuiltin(true, PREFAB_NAME, null));
	}
	
	protected override void StateLoad_Main(sysStateMachine state) {
		if (m_Requests.IsLoaded()) {
			state.RequestState("idle");
		}
	}
	
	protected override void StateLoad_End(sysStateMachine state) {
		sysAssetLoader.RequestInfo req = m_Requests.Get("gachaDir");

		// If the request is missing, the container and controller stay null; Setup still runs and
		// makes its own null check.
		if(req != null) {
			m_BtnContainer = appUIUtil.SetupButtonContainer(req, GetId());

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize(m_BtnContainer.RootObject);
		}

        Setup();
	}
	
	protected override void StateOpen_Begin(sysStateMachine state) {
		m_BtnContainer.RootObject.SetActive(true);

		m_OpenClose.Open();
	}
	
	protected override void StateOpen_Main(sysStateMachine state) {
		if (m_OpenClose.IsOpened) {
			state.RequestState("main");
		}
	}
	
	protected override void StateOpen_End(sysStateMachine state) {
		m_OpenEnd = true;
	}
	
	protected override void StateMain_Begin(sysStateMachine state) {
		// Main does nothing of its own and goes straight on to the slower in-animation.
		state.RequestState("inAnim");
	}
	
	protected override void StateClose_Begin(sysStateMachine state) {
		m_OpenClose.Close();
	}
	
	protected override void StateClose_Main(sysStateMachine state) {
		if (m_OpenClose.IsClosed) {
			state.RequestState("idle");
		}
	}
	
	protected override void StateClose_End(sysStateMachine state) {
		// The root is hidden only after the close tween has finished.
		m_BtnContainer.RootObject.SetActive(false);

		m_CloseEnd = true;
	}

	protected void StateInAnim_Begin(sysStateMachine state) {
		// 時間のかかるオープンの実行
		m_OpenClose.Open(TWEEN_GROUP_IN_ANIM);
	}
	
	protected void StateInAnim_Main(sysStateMachine state) {
		if (m_OpenClose.IsOpened) {
			// Only once the in-animation group reports opened does the get-item stage start.
			state.RequestState("getAnim");
		}
	}
	
	protected void StateInAnim_End(sysStateMachine state) {

	}

	protected void StateGetAnim_Begin(sysStateMachine state) {
		// アニメーション
		m_OpenClose.Open(TWEEN_GROUP_GET_ITEM);

		// 所持エフエクト
		if(m_ObjectEffect != null) {
			// あったら一回消す
			if(m_EffectGetItem != null) {
				ReleaseEffect();
			}
			m_EffectGetItem = appUiEffectFactory.Create("UI_icon_powerup_flash", m_ObjectEffect.transform, 0f);
		}

		// SEの再生
		string seName = "genkiSet";
        appItemParam.EvolutionData evolutionData;
		switch (m_Item.item_type) {
		case (int)appCommonParam.ItemType.EVOLUTION:
            evolutionData = appItemParam.GetEvolutionData(m_Item.item_id);
			if (evolutionData != null && evolutionData.GetRarity() >= 5) {
				seName = "sKishingyoku";
			}
			break;
		default:
            break;
        }
		appSoundManager.instance.PlaySE(seName, 1.0f);
	}

	protected void StateGetAnim_Main(sysStateMachine state) {
		// The touch check comes first: with autoClose on, a touch at 2 seconds pops the view with
		// the "btnNext" sound, while with no touch the view pops silently at 3 seconds.
		if (sysInputManager.IsTouch() && state.time >= SKIP_ENABLE_INTERVAL) {
			appSoundManager.instance.PlaySE("btnNext", 1.0f);
			viewController.Pop();
			return;
		}

		// Without autoClose the view stays in getAnim until it is touched.
		if (m_AutoClose) {
			if (state.time >= AUTO_CLOSE_INTERVAL) {
				viewController.Pop();
				return;
			}
		}
	}

	protected void StateGetAnim_End(sysStateMachine state) {

	}
}

/*
 * Shows one event message in detail on top of the message list. The constructor keeps the message.
 * Loading builds a panel from its prefab, binds the background close button and attaches an
 * appEventMessageController filled from that message. It also collects a set of named sprites and
 * labels. Opening waits briefly, lays out the grid and scroll view, moves the panel back to its
 * saved position and plays the open tween group. The collected widgets are marked changed every
 * frame while the panel opens and for the first five seconds of the main state.
 */
using UnityEngine;

using System.Collections.Generic;

//----------------------------------------------------------
// 通知＞通知詳細
// appInfomationMsgView
//----------------------------------------------------------
public class appInfomationMsgView : sysViewBase {
	// ----------------------------------------------
	// Defines

    const float UPDATE_WIDGET_TIME = 5f;

	// ボタンID(シーン固有で0からの通し番号)
	enum TouchEvent {
		/// <summary>
		/// These values index the touchEvent table sized by MAX. SetupButton binds only
		/// SELECT_MSG_CLOSE to a button.
		/// </summary>
		OK,
		SELECT_MSG_CLOSE,
		MAX
	}

	//!< 開閉アニメグループ
	private enum TweenGroup {
		MESSAGE_OPEN = 3,
		MESSAGE_CLOSE = 4,
	}

	// ----------------------------------------------
	// Member

    appUIButtonContainer    m_BtnContainer;     // UIパレットデータ

	// UI
	appUiOpenCloseController m_OpenClose;       //!< 画面開閉演出

    /// <summary>
    /// Set to the "SelectMsg" child in SetupUI. It stays null if that child is missing, and every
    /// use checks for null.
    /// </summary>
    GameObject              m_SelectMsgObj;
    appEventMessageController m_SelectMsgCtrl;

    /// <summary>
    /// Given to the constructor and handed unchanged to the message controller in SetupUI.
    /// </summary>
    appNetworkElement.DataEventMessage m_EventMsg;  //!< 渡されるイベントメッセージ引数

    UIGrid m_GridRoot;
    UIScrollView m_ScrollView;
    /// <summary>
    /// Filled by SetupUI from the two name arrays below and refreshed in StateOpen_Main and
    /// StateMain_Main. Release empties it.
    /// </summary>
    List<UIWidget> m_NeedUpdateWidgets = new List<UIWidget>();

    /// <summary>
    /// Names searched under SelectMsg. A name that isn't found is skipped, so the list ends up with
    /// between zero and six widgets.
    /// </summary>
    readonly string[] UPDATE_TARGET_SPRITES = new string[]
    {
        "ctgBgFrame",
        "ctgBg",
        "sprBg",
        "capBg",
    };

    readonly string[] UPDATE_TARGET_LABELS = new string[]
    {
        "ctgLabel",
        "dayLabel",
    };

    /// <summary>
    /// Position of the panel root before StateLoad_End moves it 3000 units along x. StateOpen_Main
    /// puts it back.
    /// </summary>
    Vector3 m_PrePos = Vector3.zero;

	// ----------------------------------------------
	// Methods
	public appInfomationMsgView(string id, appNetworkElement.DataEventMessage msgData)
    : base(id)
    {
        m_EventMsg = msgData;
    }

	//! 初期化
	public override void Initialize(sysViewController controller) {
		base.Initialize(controller);

		SetupTouchEvent();
	}

	//! 破棄
	public override void Release() {
		base.Release();
        // m_BtnContainer is only set in StateLoad_End, so it is still null if the view is released
        // before loading ends.
        if( m_BtnContainer != null ) {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        if( m_NeedUpdateWidgets.Count > 0 ) {
            m_NeedUpdateWidgets.Clear();
        }
	}
	
	//! タッチイベント登録
	void SetupTouchEvent() {
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)ProcessStep.MAIN, TouchEvent.OK, OnTouchOk);
		touchEvent.SetProcess((int)ProcessStep.MAIN, TouchEvent.SELECT_MSG_CLOSE, OnTouchSelectClose);
	}

	// ----------------------------------------------
	// UIコールバック
	
	//! OKタッチ
	protected bool OnTouchOk(sysEventController.Message msg) {
		// Pops this view first, then hides the SelectMsg object.
		viewController.Pop();

        if( m_SelectMsgObj != null ) {
            m_SelectMsgObj.SetActive(false);
        }

		return false;
	}

	//! 詳細背景クローズボタン
	protected bool OnTouchSelectClose(sysEventController.Message msg) {
		viewController.Pop();

		// Unlike OnTouchOk, this handler also plays the back sound.
		appSoundManager.instance.PlaySE("btnBack");

		return false;
	}

	// ----------------------------------------------
	// private

	//! UI系セットアップ
	void SetupUI() {
        // Every later step of SetupUI hangs on this lookup. Without "SelectMsg", the controller,
        // grid, scroll view and widget list all stay empty.
        m_SelectMsgObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "SelectMsg");
        if( m_SelectMsgObj != null) {
            m_SelectMsgCtrl = m_SelectMsgObj.AddComponent<appEventMessageController>();
            if( m_SelectMsgCtrl != null ) {

                // Sets messageLabelName, where the list rows set summaryLabelName instead.
                m_SelectMsgCtrl.categoryLabelName = "ctgLabel";
                m_SelectMsgCtrl.dayLabelName = "dayLabel";
                m_SelectMsgCtrl.messageLabelName = "labelText";
                m_SelectMsgCtrl.newObjectName = "newObject";
                
                m_SelectMsgCtrl.SetParam(m_EventMsg, false, true);
            }

            m_GridRoot = m_SelectMsgObj.GetComponentInChildren<UIGrid>();
            if(m_GridRoot != null ) {
                // The scroll view is searched upward from the grid, so it is only found when a
                // grid exists under SelectMsg.
                m_ScrollView = m_GridRoot.GetComponentInParent<UIScrollView>();
            }

            UIWidget findWidget = null;
            // Sprites and labels are searched in separate passes by component type. A name only
            // matches a widget of its own list's type.
            for( int i=0;  i<UPDATE_TARGET_SPRITES.Length; i++ ) {
                findWidget = GameObjectUtil.FindChildComponentAll<UISprite>(m_SelectMsgObj, UPDATE_TARGET_SPRITES[i]);
                if( findWidget != null ) {
                    m_NeedUpdateWidgets.Add(findWidget);
                }
            }

            for( int i=0;  i<UPDATE_TARGET_LABELS.Length; i++ ) {
                findWidget = GameObjectUtil.FindChildComponentAll<UILabel>(m_SelectMsgObj, UPDATE_TARGET_LABELS[i]);
                if( findWidget != null ) {
                    m_NeedUpdateWidgets.Add(findWidget);
                }
            }
        }
	}
	
	//! ボタンイベント系セットアップ
	void SetupButton() {
		if (m_BtnContainer == null) {
			return;
		}

        // Only "behindBack" is bound here. No button is bound to OK.
        m_BtnContainer.BindButtonToEvent("behindBack", TouchEvent.SELECT_MSG_CLOSE);
	}

	//! ロード ビュー画像
	protected override void StateLoad_Begin(sysStateMachine state) {
		// Stored under the key "infoMsg", which StateLoad_End reads back.
		m_Requests.Add("infoMsg", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Title/Panel_InformationMsg.prefab", null));
	}
	
	//! ロード ビュー画像 ロード完了
	protected override void StateLoad_Main(sysStateMachine state) {
		base.StateLoad_Main(state);
	}
	
	//! ロード ビュー画像 後処理
	protected override void StateLoad_End(sysStateMachine state) {

        // SetupUI needs the container root, so the container and open/close controller are created
        // before SetupButton and SetupUI run.
        m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get("infoMsg"),GetId());

		m_OpenClose = new appUiOpenCloseController();
		m_OpenClose.Initialize(m_BtnContainer.RootObject);

		SetupButton();
		SetupUI();
        // Saves the laid-out position, then moves the root 3000 units along x. Step MAIN+10 of
        // StateOpen_Main puts it back.
        m_PrePos = m_BtnContainer.RootObject.transform.localPosition;
        Vector3 tempPos = m_PrePos;
        tempPos.x += 3000f;
        m_BtnContainer.RootObject.transform.localPosition = tempPos;
	}

	//! オープン開始 コネクト
	protected override void StateOpen_Begin(sysStateMachine state) {
	}
	
	//! オープン メイン
	protected override void StateOpen_Main(sysStateMachine state) {
        // MAIN+0 waits more than 0.1 seconds, then lays out the grid and resets the scroll.
        // MAIN+10 restores the position and resets the open tweens. MAIN+20 starts opening.
        // MAIN+30 refreshes the widgets each frame until the panel is opened, then requests "main"
        // and moves to MAIN+40. No case matches MAIN+40, so nothing else runs.
        switch(state.proc) {
        case (int)ProcessStep.MAIN + 0:
            if( state.time > 0.1f) {
                if( m_GridRoot != null ) {
                    m_GridRoot.Reposition();
                }
                if( m_ScrollView != null ) {
                    m_ScrollView.ResetPosition();
                }

                state.proc = (int)ProcessStep.MAIN + 10;
            }
            break;

        case (int)ProcessStep.MAIN + 10:
            m_BtnContainer.RootObject.transform.localPosition = m_PrePos;
            NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(appUiOpenCloseController.OPEN_TWEEN_GROUP_ID);
            if( group != null ) {
                group.Reset();
            }

            state.proc = (int)ProcessStep.MAIN + 20;
            break;

        case (int)ProcessStep.MAIN + 20:
		    m_OpenClose.Open();
            state.proc = (int)ProcessStep.MAIN + 30;
            break;

        case (int)ProcessStep.MAIN + 30:
            // 開始したらデータアップデートしないと正しく表示されない
            for( int i=0; i<m_NeedUpdateWidgets.Count; i++ ) {
                m_NeedUpdateWidgets[i].MarkAsChanged();
            }

		    if( m_OpenClose.IsOpened ) {
			    state.RequestState("main");
                state.proc = (int)ProcessStep.MAIN + 40;
            }
            break;
		}
	}

	//! オープン 後処理
	protected override void StateOpen_End(sysStateMachine state) {
		base.StateOpen_End(state);
	}

	//! クローズ 開始
	protected override void StateClose_Begin(sysStateMachine state) {
		m_OpenClose.Close();
	}
	
	//! クローズ メイン
	protected override void StateClose_Main(sysStateMachine state) {
		if( m_OpenClose.IsClosed ) {
			state.RequestState("idle");
		}
	}

	//! クローズ 後処理
	protected override void StateClose_End(sysStateMachine state) {
		// Marks the close as done and deactivates the panel root.
		m_CloseEnd = true;
		m_BtnContainer.RootObject.SetActive(false);
	}
	
	//! メイン画面 更新
	protected override void StateMain_Main(sysStateMachine state) {
        // 更新時間以下なら更新する
        if( state.time < UPDATE_WIDGET_TIME) {
            // At state.time 4.9 the widgets are still refreshed. From 5.0 on, the loop is skipped.
            for( int i=0; i<m_NeedUpdateWidgets.Count; i++ ) {
                m_NeedUpdateWidgets[i].MarkAsChanged();
            }
        }

		base.StateMain_Main(state);
	}
}

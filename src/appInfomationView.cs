/*
 * Lists the valid messages in appPlayerPrefs.eventMsgDatas and opens a detail view when a row is
 * tapped. Loading requests two fixed atlases plus any extra atlases named by banner tags in the
 * messages. It waits until the atlas container is not busy, then loads the panel prefab.
 * StateLoad_End builds one row per valid message from a template and sizes each row's background
 * and collider to its content. A tap fades the scroll bar, stops scrolling and springs the row
 * toward the panel origin. It then goes through the "detailOpenWait" and "detail" states, which
 * push appInfomationMsgView and return to "main" once that view is gone.
 */
using UnityEngine;
using System.Collections.Generic;

//----------------------------------------------------------
// 通知
// appInfomationView
//----------------------------------------------------------
public class appInfomationView : sysViewBase {

    /// <summary>
    /// tweenGroup ids looked for on the tapped row's tweeners. Group 10 plays when the detail opens
    /// and group 11 plays when it ends.
    /// </summary>
    const int TWEEN_ARROW_REVERSE = 10;
    const int TWEEN_ARROW_RETURN = 11;

    /// <summary>
    /// Compared against a squared distance, so the spring counts as arrived within 7.5 units (7.5 ×
    /// 7.5 = 56.25). OPEN_WAIT_TIME_MAX caps the wait at 0.5 seconds either way.
    /// </summary>
    const float OPEN_WAIT_SPRING_THRESOLD = 56.25f;
    const float OPEN_WAIT_TIME_MAX = 0.5f;

	// ボタンID(シーン固有で0からの通し番号)
	enum TouchEvent {
		/// <summary>
		/// Every row is bound to SELECT_MSG. The handler tells rows apart by the "info" argument.
		/// </summary>
		OK,
        SELECT_MSG,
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
    /// View given to viewController.Rollback on OK. When it is empty, OK only plays sounds.
    /// </summary>
    string m_RollBackView = string.Empty;       //!< ロールバックビュー

    GameObject m_ScrollBarRoot = null;          //!< スクロールバーオブジェクト

    /// <summary>
    /// Every UITweener under the tapped row, including inactive ones. StateDetail_End uses it and
    /// then clears it.
    /// </summary>
    UITweener[] m_CachInfoTweens = null;        //!< キャッシュしたインフォトゥイーン

    /// <summary>
    /// Spring started by the last tap. StateDetailOpenWait_Main reads it to decide when to open the
    /// detail.
    /// </summary>
    SpringPanel m_SpringPanel = null;

    /// <summary>
    /// Set on the first tap so that further taps are ignored. OnActiveEnable clears it.
    /// </summary>
    bool m_IsInputed = false;

    /// <summary>
    /// Message of the tapped row, passed to the detail view. StateDetail_End replaces it with a new
    /// empty instance.
    /// </summary>
    appNetworkElement.DataEventMessage m_CachEventMsg = new appNetworkElement.DataEventMessage();   //!< キャッシュしたイベントメッセージ

    UIGrid m_GridRoot;
    UIScrollView m_ScrollView;
    /// <summary>
    /// Extra atlas names found by SearchAdditiveLoad, with no duplicates. They are loaded in
    /// StateLoad_Begin and unloaded in Release.
    /// </summary>
    List<string> m_AdditiveLoad = new List<string>();

    /// <summary>
    /// One controller per displayed row, in display order. It stays an empty array when no row is
    /// built.
    /// </summary>
    appEventMessageController[] m_MessageCtrls = new appEventMessageController[0];

    /// <summary>
    /// Panel position before StateLoad_End moves it 3000 units along x. StateOpen_Main restores it.
    /// </summary>
    private Vector3 m_PrePos = Vector3.zero;
	// ----------------------------------------------
	// Methods
	public appInfomationView(string id, string rollback)
    : base(id)
    {
        m_RollBackView = rollback;
    }

	//! 初期化
	public override void Initialize(sysViewController controller) {
		base.Initialize(controller);

		SetupTouchEvent();

        // "detailOpenWait" has only a main handler. "detail" has begin, main and end handlers.
        m_State.AddState(ProcessStep.MAIN, "detailOpenWait", null, StateDetailOpenWait_Main);
        m_State.AddState(ProcessStep.MAIN, "detail", StateDetail_Begin, StateDetail_Main, StateDetail_End);
	}

	//! 破棄
	public override void Release() {
		base.Release();
        m_MessageCtrls = null;

        if( m_BtnContainer != null ) {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        // お知らせで使用した
        if( m_AdditiveLoad.Count > 0 ) {
            for(int i=0; i<m_AdditiveLoad.Count; i++) {
                string atlasName = m_AdditiveLoad[i];
                if( !string.IsNullOrEmpty(atlasName) ) {
                    appUIAtlasContainer.instance.Unload(atlasName);
                }
            }
            m_AdditiveLoad.Clear();
        }

        appUIAtlasContainer.instance.Unload("atlas_infoimage");
        appUIAtlasContainer.instance.Unload("atlas_information");
	}

    //! イベント
    public override void UpdateEvent() {
        // When the controller's current layer has isInput false, pending touches are cleared
        // instead of processed. Taps made then are dropped, not delayed.
        if (m_TouchEvent != null) {
            if (viewController.GetCurrentLayer().isInput == false) {
                m_TouchEvent.Clear();
            }
            else {
                m_TouchEvent.Update();
            }
        }
    }

	//! タッチイベント登録
	void SetupTouchEvent() {
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)ProcessStep.MAIN, TouchEvent.OK, OnTouchOk);
		touchEvent.SetProcess((int)ProcessStep.MAIN, TouchEvent.SELECT_MSG, OnTouchSelect);
	}

	// ----------------------------------------------
	// UIコールバック
	
	//! OKタッチ
	protected bool OnTouchOk(sysEventController.Message msg) {
		// The rollback depends on m_RollBackView, but the sound and any title BGM fade run in both
		// cases.
		if ( !string.IsNullOrEmpty(m_RollBackView) ) {
			viewController.Rollback(m_RollBackView);
		}

		appSoundManager.instance.PlaySE("btnNext");
		// Fades the BGM over one second, and only while the "title" BGM is playing.
		if( appSoundManager.instance.IsPlayBGM("title") ) {
			appSoundManager.instance.FadeoutBGM(1f);
		}

		return false;
	}

	//! メッセージ選択
	protected bool OnTouchSelect(sysEventController.Message msg) {

        if( m_IsInputed ) {
            appDebugMenu.LogWarning("double touch");
            return false;
        }

        m_IsInputed = true;

        // "info" is the row object set in SetupUI. "center" is set only for rows that have a
        // "center" child.
        GameObject msgObj = msg.GetFieldGameObject("info");
        appEventMessageController ctrl = msgObj.GetComponent<appEventMessageController>();
        if( ctrl != null ) {
            if( m_ScrollBarRoot != null ) {
                // Begin fades to 0 over 0.2 seconds. Setting from and to makes the fade always
                // start from full alpha.
                TweenAlpha tweenA = TweenAlpha.Begin(m_ScrollBarRoot, 0.2f, 0f);
                if( tweenA != null ) {
                    tweenA.from = 1f;
                    tweenA.to = 0f;
                }
            }

            if( m_ScrollView != null ) {
                // Scrolling stays off while the spring runs and the detail is shown.
                // StateDetail_End turns it back on.
                m_ScrollView.enabled = false;
            }

            GameObject centerObj = msg.GetFieldGameObject("center");
            if( centerObj != null ) {
                if( m_ScrollView != null && m_ScrollView.panel != null) {
                    Transform panelCache = m_ScrollView.panel.cachedTransform;
                    // Gives the panel offset that puts the row's "center" child at the panel
                    // origin. It negates that point's position in the panel's local space. An axis
                    // the scroll view can't move along keeps the panel's current value.
                    Vector3 conPos = - panelCache.InverseTransformPoint(centerObj.transform.position);
                    if( !m_ScrollView.canMoveHorizontally )
                    {
                        conPos.x = panelCache.localPosition.x;
                    }

                    if( !m_ScrollView.canMoveVertically)
                    {
                        conPos.y = panelCache.localPosition.y;
                    }

                    m_SpringPanel = SpringPanel.Begin(m_ScrollView.panel.cachedGameObject, conPos, 10f);
                }
            }
            
            m_CachInfoTweens = msgObj.GetComponentsInChildren<UITweener>(true);

            // The detail state is requested only after the tweens and message are cached, because
            // StateDetail_Begin uses both.
            m_CachEventMsg = ctrl.msgParam;
            m_State.RequestState("detailOpenWait");
            appSoundManager.instance.PlaySE("btnNext");
        }

		return false;
	}

	// ----------------------------------------------
	// private

	//! UI系セットアップ
	void SetupUI() {

        // The template row that is cloned. If it is missing, no list, NoMsg or grid setup happens.
        GameObject templateObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "InfoItem01", true);
        if( templateObj != null ) {
            // お知らせなし
            if( appPlayerPrefs.eventMsgDatas == null || appPlayerPrefs.eventMsgDatas.Length == 0 ) {
                GameObject noMsgObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "NoMsg");
                if( noMsgObj != null ) {
                    templateObj.SetActive(false);
                    noMsgObj.SetActive(true);
                }
                return;
            }

            // 表示するリストを作る
            int viewNum = 0;
            List<appNetworkElement.DataEventMessage> displayList = new List<appNetworkElement.DataEventMessage>();
            // Only messages with isValid are listed, so viewNum always equals displayList.Count.
            for( int i=0;  i<appPlayerPrefs.eventMsgDatas.Length;  i++ ) {
                appNetworkElement.DataEventMessage eventMsg = appPlayerPrefs.eventMsgDatas[i];
                if( eventMsg.isValid ) {
                    viewNum ++;
                    displayList.Add(eventMsg);
                }
            }

            GameObject noMsg = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "NoMsg");
            if( noMsg != null ) {
                // NoMsg is shown exactly when no message is valid.
                noMsg.SetActive( viewNum <= 0);
            }

            // 表示リストが無いので隠す
            if( viewNum == 0 ) {
                templateObj.SetActive(false);
                return;
            }

            // スクロールバー取得
            m_ScrollBarRoot = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "ScrollBar");

            m_MessageCtrls = new appEventMessageController[viewNum];

            // The copies are indexed like displayList, one per valid message.
            GameObject[] addInfoObjects = appUIUtil.DuplicateObject(templateObj, viewNum);
            for( int i=0; i<viewNum; i++ ) {
                appNetworkElement.DataEventMessage eventMsg = displayList[i];
                GameObject infoObj = addInfoObjects[i];

                // Names the rows by 1-based index, so i=0 gives "InfoItem01" and i=11 gives
                // "InfoItem12". Vector3.down * i gives y = -i before the grid Reposition below
                // lays the rows out.
                appUIUtil.GameObjectInitialize(infoObj, "InfoItem" + (i+1).ToString("00"), Vector3.down * i );

                appEventMessageController ctrl = infoObj.AddComponent<appEventMessageController>();
                if( ctrl != null ) {
                    ctrl.categoryLabelName = "ctgLabel";
                    ctrl.dayLabelName = "dayLabel";
                    ctrl.summaryLabelName = "labelText";
                    ctrl.newObjectName = "newObject";

                    ctrl.SetParam(eventMsg, true, true);

                    // The row's first UIButton gets the event. The "info" and "center" arguments
                    // are read back in OnTouchSelect.
                    UIButton activeWidget = infoObj.GetComponentInChildren<UIButton>();
                    UIButtonViewMessage viewButton = m_BtnContainer.BindButtonToEvent(activeWidget, TouchEvent.SELECT_MSG);
                    if( viewButton != null ) {
                        viewButton.SetArg("info", ctrl.gameObject);

                        GameObject rootArea = GameObjectUtil.FindChildAll(ctrl.gameObject, "center");
                        if( rootArea != null ) {
                            viewButton.SetArg("center", rootArea);
                        }
                    }

                    // The background is made 20 units taller than the row's content bounds, so
                    // content 84 tall gives a height of 104. The collider takes the content's
                    // center and height but keeps its own width.
                    UISprite spriteBase = GameObjectUtil.FindChildComponentAll<UISprite>(infoObj, "sprBg", true);
                    if( spriteBase != null ) {
                        Bounds relativeBounds = NGUIMath.CalculateRelativeWidgetBounds( infoObj.transform );
                        spriteBase.height = (int)relativeBounds.size.y +  20;

                        BoxCollider2D boxColl = activeWidget.GetComponent<BoxCollider2D>();
                        if( boxColl != null ) {
                            boxColl.offset = relativeBounds.center;
                            boxColl.size = new Vector2(boxColl.size.x, relativeBounds.size.y);
                        }
                    }
                }
                // The array slot is filled in both cases, so it can hold null when AddComponent
                // gives none.
                m_MessageCtrls[i] = ctrl;
            }

            // The grid is found above the template. The scroll view is then searched upward from
            // the grid as UIScrollViewExt.
            m_GridRoot = templateObj.GetComponentInParent<UIGrid>();
            if(m_GridRoot != null ) {
                m_GridRoot.Reposition();
                m_ScrollView = m_GridRoot.GetComponentInParent<UIScrollViewExt>();
                if( m_ScrollView != null ) {
                    m_ScrollView.ResetPosition();
                }
            }
        }
	}
	
	//! ボタンイベント系セットアップ
	void SetupButton() {
		if (m_BtnContainer == null) {
			return;
		}

		m_BtnContainer.BindButtonToEvent("btn_ok1", TouchEvent.OK);
	}

    /// <summary>
    /// Runs when this view becomes active again. It allows taps again and fades the scroll bar from
    /// 0 to 1 over 0.2 seconds, undoing the fade from OnTouchSelect.
    /// </summary>
    public override void OnActiveEnable()
    {
        base.OnActiveEnable();
        m_IsInputed = false;

        if( m_ScrollBarRoot != null ) {
            TweenAlpha tweenA = TweenAlpha.Begin(m_ScrollBarRoot, 0.2f, 0f);
            if( tweenA != null ) {
                tweenA.from = 0f;
                tweenA.to = 1f;
            }
        }
    }

	//! ロード ビュー画像
	protected override void StateLoad_Begin(sysStateMachine state) {
		appUIAtlasContainer.instance.AtlasLoad("atlas_information", true);
		appUIAtlasContainer.instance.AtlasLoad("atlas_infoimage", true);

        // テンプレートで使われているアトラスを追加でロードteス
        SearchAdditiveLoad();
        // The extra atlases come from SearchAdditiveLoad, just called, and are loaded with the
        // same flag as the fixed ones.
        if( m_AdditiveLoad.Count > 0 ) {
            for(int i=0; i<m_AdditiveLoad.Count; i++ ) {
                string atlasName = m_AdditiveLoad[i];
                if( !string.IsNullOrEmpty(atlasName) ) {
                    appUIAtlasContainer.instance.AtlasLoad(m_AdditiveLoad[i], true);
                }
            }
        }
	}

    /// <summary>
    /// Scans the summary and then the message of each valid entry for segments that start with the
    /// BANNER_EX tag and end at FORMAT_END_CHAR. Each segment without its end character is passed
    /// to ParseCode, and the parser's atlas name is recorded. With head H and end E, the text "a
    /// H1E b H2E" yields the codes "H1" and then "H2", after which the remainder " " contains no
    /// head and the loop stops.
    /// </summary>
    void SearchAdditiveLoad() {
        // Cleared first, so loading the view again does not stack names.
        m_AdditiveLoad.Clear();

        if( appPlayerPrefs.eventMsgDatas == null || appPlayerPrefs.eventMsgDatas.Length == 0 ) {
            return;
        }

        // 先方見つける
        string headStr = appUiEventMessageParse.GetTagString(appUiEventMessageParse.FORMAT_CODE.BANNER_EX);
        appUiEventMessageParse.FORMAT_CODE foundFormCode = appUiEventMessageParse.FORMAT_CODE.NONE;
        
        for( int i=0,imax=appPlayerPrefs.eventMsgDatas.Length;  i<imax;  i++ ) {

            // イベント有効以外は無視
            if( appPlayerPrefs.eventMsgDatas[i].isValid == false )
            {
                continue;
            }

            // 概要
            {
                string formCode = string.Empty;
                string processStr = appPlayerPrefs.eventMsgDatas[i].summary;

                while( string.IsNullOrEmpty(processStr) == false ) {
                    int headFound = processStr.IndexOf(headStr);
                    
                    // 概要にフォーマットがみつかった
                    if( headFound != -1 ) {
                    
                        // 先方から後ろのみ
                        processStr = processStr.Substring(headFound);
                        int tailFound = processStr.IndexOf(appUiEventMessageParse.FORMAT_END_CHAR);


                        if( tailFound != -1 ) {

                            formCode = processStr.Substring(0,tailFound);
                            // Skips the end character; when a head has no end, the rest of the text
                            // is dropped and the loop ends.
                            processStr =  processStr.Substring(tailFound + 1);

                            appUiEventMessageParse.ParseCode(formCode, out foundFormCode);

                            // Read right after each ParseCode call, so each code's atlas is taken
                            // before the next code is parsed.
                            string atlasName = appUiEventMessageParse.getAtlasName;
                            if( !string.IsNullOrEmpty(atlasName) )
                            {
                                // Duplicates are skipped, so each atlas is loaded and unloaded
                                // once.
                                if( m_AdditiveLoad.Contains(atlasName) == false ) 
                                {
                                    m_AdditiveLoad.Add(atlasName);
                                }
                            }
                        }
                        else {
                            appDebugMenu.LogWarning("終端タグがない");
                            processStr = string.Empty;
                        }
                    }
                    else {
                        processStr = string.Empty;
                    }
                }
            }

            // メッセージ
            {
                string formCode = string.Empty;
                // The same scan as for the summary, applied to the message body.
                string processStr = appPlayerPrefs.eventMsgDatas[i].message;

                while( string.IsNullOrEmpty(processStr) == false ) {
                    int headFound = processStr.IndexOf(headStr);

                    // メッセージにフォーマットがみつかった
                    if( headFound != -1 ) {

                        // 先方から後ろのみ
                        processStr = processStr.Substring(headFound);
                        int tailFound = processStr.IndexOf(appUiEventMessageParse.FORMAT_END_CHAR);


                        if( tailFound != -1 ) {

                            formCode = processStr.Substring(0,tailFound);
                            processStr =  processStr.Substring(tailFound + 1);

                            appUiEventMessageParse.ParseCode(formCode, out foundFormCode);

                            string atlasName = appUiEventMessageParse.getAtlasName;
                            if( !string.IsNullOrEmpty(atlasName) )
                            {
                                if( m_AdditiveLoad.Contains(atlasName) == false ) 
                                {
                                    m_AdditiveLoad.Add(atlasName);
                                }
                            }
                        }
                        else {
                            appDebugMenu.LogWarning("終端タグがない");
                            processStr = string.Empty;
                        }
                    }
                    else {
                        processStr = string.Empty;
                    }
                }
            }
        }
    }
	
	//! ロード ビュー画像 ロード完了
	protected override void StateLoad_Main(sysStateMachine state) {

        // MAIN+0 requests the prefab only after the atlas container is no longer busy, so the
        // atlas loads started in StateLoad_Begin come first. MAIN+10 leaves completion to the base
        // class.
        switch( state.proc ) {
        case (int)ProcessStep.MAIN + 0:
            if( !appUIAtlasContainer.instance.IsBusy() ) {	// 無理矢理同期を取る
                m_Requests.Add("info", appAsset.loader.LoadBuiltin(true, "Prefabs/UI/Title/Panel_Information.prefab", null));
                state.proc = (int)ProcessStep.MAIN + 10;
            }
            break;

        case (int)ProcessStep.MAIN + 10:
            base.StateLoad_Main(state);
            break;
        }
	}
	
	//! ロード ビュー画像 後処理
	protected override void StateLoad_End(sysStateMachine state) {

        m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get("info"), GetId());

		m_OpenClose = new appUiOpenCloseController();
		m_OpenClose.Initialize(m_BtnContainer.RootObject);
        // Keeps the panel invisible while rows are built and laid out. StateOpen_Main sets alpha
        // back to 1.
        UIPanel panel = m_BtnContainer.RootObject.GetComponent<UIPanel>();
        if( panel != null ) {
            panel.alpha = 0f;
        }

		SetupButton();
		SetupUI();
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
        // Same steps as the detail view, but this one waits 0.2 seconds and also updates the
        // scroll bars and restores the panel alpha.
        switch(state.proc) {
        case (int)ProcessStep.MAIN + 0:
            if( state.time > 0.2f) {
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
            if(m_ScrollView != null ) {
                m_ScrollView.UpdateScrollbars();
            }

            UIPanel panel = m_BtnContainer.RootObject.GetComponent<UIPanel>();
            if( panel != null ) {
                panel.alpha = 1f;
            }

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
		m_CloseEnd = true;
		m_BtnContainer.RootObject.SetActive(false);
	}
	
	//! メイン画面 更新
	protected override void StateMain_Main(sysStateMachine state) {
		base.StateMain_Main(state);
	}

    //! 詳細表示オープン待ち メイン
    void StateDetailOpenWait_Main(sysStateMachine state) {
        // Any one of three conditions opens the detail: the spring is disabled, it is inside the
        // threshold, or 0.5 seconds have passed. A spring stopped 8 units away (64 ≥ 56.25) still
        // moves on when the timeout hits at 0.5 seconds.
        bool isTransition = false;
        if( m_SpringPanel != null ) {
            isTransition |= !m_SpringPanel.enabled;

            Vector3 remain = m_SpringPanel.target - m_SpringPanel.transform.localPosition;
            isTransition |= ( remain.sqrMagnitude < OPEN_WAIT_SPRING_THRESOLD );
        }

        // とりあえずタイムアウト
        isTransition |= ( state.time >= OPEN_WAIT_TIME_MAX );

        if( isTransition )
        {
            state.RequestState("detail");
        }
    }

    void StateDetail_Begin(sysStateMachine state)
    {
        // 詳細矢印のトゥイーン開始
        for( int i=0; m_CachInfoTweens != null && i<m_CachInfoTweens.Length; i++ ) {
            UITweener tweener = m_CachInfoTweens[i];
            if( tweener != null ) {
                if( tweener.tweenGroup == TWEEN_ARROW_REVERSE ) {
                    tweener.ResetToBeginning();
                    tweener.Sample(0, false);
                    tweener.PlayForward();
                }
            }
        }

        // Pushes the detail view with the cached message. StateDetail_Main watches for this view
        // to disappear.
        viewController.Push("info", new appInfomationMsgView("infoMsg", m_CachEventMsg));
    }

    void StateDetail_Main(sysStateMachine state)
    {
        // ビュー待ち合わせ
        appInfomationMsgView msgView = viewController.GetView<appInfomationMsgView>();
        if( msgView == null ) {
            state.RequestState("main");
        }
    }

    void StateDetail_End(sysStateMachine state)
    {
        // スクロールビュー戻す
        if( m_ScrollView != null ) {
            m_ScrollView.enabled = true;
            // Turns scrolling back on and pulls the content back within bounds after the spring
            // moved it.
            m_ScrollView.RestrictWithinBounds(false, false, true);
        }

        // 詳細矢印のトゥイーン開始
        for( int i=0; m_CachInfoTweens != null && i<m_CachInfoTweens.Length; i++ ) {
            UITweener tweener = m_CachInfoTweens[i];
            if( tweener != null ) {
                if( tweener.tweenGroup == TWEEN_ARROW_RETURN ) {
                    tweener.ResetToBeginning();
                    tweener.Sample(0, false);
                    tweener.PlayForward();
                }
            }
        }

        // Drops the tapped row's data so that the next tap caches fresh values.
        m_CachEventMsg = new appNetworkElement.DataEventMessage();
        m_CachInfoTweens = null;
    }
}

/*
 * Shows the result of a gacha draw by loading a result panel prefab, cloning one slot per drawn
 * entry, and revealing each slot in turn as a crystal that breaks open into a character or item
 * icon. A state machine drives the flow: load, open, main, then itemOpen, which loops through
 * itemGradeUp and itemOpenWait until no slot is left in the CRYSTAL phase, then wait, where input
 * is enabled. A draw of exactly one character skips the panel and pushes a new-unit view instead.
 * Leaving first shows any bonus items, then either a maintenance window or a network notify check
 * before the view pops. The nested UIGachaResult and UIItem classes wrap the cloned slots with
 * their crystal, icon and phase.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ガチャ結果
/// </summary>
public class appHomeGachaResultView : sysViewBase
{
	/// <summary>
	/// Built-in prefab loaded in StateLoad_Main proc 0 under the request key "gachaResult".
	/// </summary>
	private const string PREFAB_NAME = "Prefabs/UI/Gacha/Panel_GachaResult.prefab";

	/// <summary>
	/// Proc values for the bonus state; StateBonus_Main moves to ITEM_BALLOON_OPEN_ANIM once the
	/// bonus window is gone, and it only handles case 0, so the state idles there.
	/// </summary>
	private const int ITEM_BALLOON_OPEN_ANIM  = 100;
	private const int ITEM_BALLOON_CLOSE_ANIM = 110;

	/// <summary>
	/// Seconds, measured by state.time, that itemOpenWait lingers before returning to itemOpen;
	/// grade-up slots wait 1.0 instead of 0.5.
	/// </summary>
	private const float ITEM_OPEN_INTERVAL       = 0.5f;
	private const float ITEM_OPEN_INTERVAL_GRADEUP = 1.0f;
	/// <summary>
	/// In itemGradeUp the crystal switches to GRADE_UP after 0.5 s, and the state ends after 2.0 s;
	/// both are counted from the state's start.
	/// </summary>
	private const float ITEM_GRADE_UP_CHANGE_PHASE_OFFSET = 0.5f;
	private const float TIME_GRADE_UP_INTERVAL   = 2.0f;

	private appUIButtonContainer m_BtnContainer;
	private appUiOpenCloseController m_OpenClose;

	private UIGachaResult m_UI;

	//=========================================
	// プロパティ
	//=========================================
	private UIItem m_CurrentItem;
	/// <summary>
	/// Set when a character slot has pushed a new-unit view; OnActiveDisable then marks
	/// m_CurrentItem opened and clears both.
	/// </summary>
	private bool m_IsGetNewUnit;
	/// <summary>
	/// Index of the slot whose description balloon is open, or -1 when none is open;
	/// StateBalloon_End closes that balloon and resets this to -1.
	/// </summary>
	private int m_CurrentOpenIndex = -1;
	/// <summary>
	/// Reference to the draw result taken at construction; Release sets appPlayerPrefs.gachaGets to
	/// null, but this field keeps its reference.
	/// </summary>
	private appPlayerPrefs.GachaResult m_Gets;
	/// <summary>
	/// Becomes true once the bonus window has closed, so the next OnTouchReturn skips the bonus
	/// state and goes on to leave.
	/// </summary>
	private bool m_IsBonusDisp;
	/// <summary>
	/// Set by SetMaintenance; makes OnTouchReturn show the maintenance window instead of sending
	/// the notify request.
	/// </summary>
	private bool m_IsReceivedMaintenance;
	//=========================================
	// メソッド
	//=========================================
	public appHomeGachaResultView( string id ) : base( id ) {
		m_Gets = appPlayerPrefs.gachaGets;
	}
	/// <summary>
	/// Registers the custom states, each with begin, main and end callbacks (null means none), and
	/// binds all touch handlers in group 0.
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// ステートの追加
		m_State.AddState( "itemOpen", null, StateItemOpen_Main, null );
		m_State.AddState( "itemGradeUp", StateItemGradeUp_Begin, StateItemGradeUp_Main, null );
		m_State.AddState( "itemOpenWait", StateItemOpenWait_Begin, StateItemOpenWait_Main, null );
		m_State.AddState( "wait", StateWait_Begin, StateWait_Main, StateWait_End );
		m_State.AddState( "balloon", StateBalloon_Begin, StateBalloon_Main, StateBalloon_End );
		m_State.AddState( "bonus", StateBonus_Begin, StateBonus_Main, StateBonus_End );
		m_State.AddState( "singleDirectionWait", StateSingleDirectionWait_Begin, StateSingleDirectionWait_Main, null );

		//=========================================
		// タッチイベントの登録
		//=========================================
		touchEvent.Initialize((int)TouchEvent.MAX);

		// These enum values are the event ids that ButtonSetup binds buttons and hold handlers to.
		touchEvent.SetProcess( 0, TouchEvent.RETURN        , OnTouchReturn );
		touchEvent.SetProcess( 0, TouchEvent.SHOW_STATUS   , OnShowStatus );
		touchEvent.SetProcess( 0, TouchEvent.ITEM_DESC_OPEN, OnItemDescOpen );
		touchEvent.SetProcess( 0, TouchEvent.ITEM_DESC_CLOSE, OnItemDescClose );
	}

	public override void Update()
	{
		base.Update();
		if( m_UI != null ) {
			m_UI.Update();
		}
	}

	//=========================================
	// UI系
	//=========================================	
	private void AtlasLoad( appPlayerPrefs.GachaResult.Data[] datas ) {
		if( datas == null ) {
			return;
		}
		// 新規キャラがいればフォント差し替え
		bool bSetFont = false;
		// 複数ならば新規が一人でもいるかどうか
		if( datas.Length > 1 ) {
			for( int i = 0; datas != null && i < datas.Length; ++i ) {
				appPlayerPrefs.GachaResult.Data data = datas[ i ];
				if( data == null ) {continue;}
				if( !data.IsChar ){continue;}

				appNetworkElement.DataChara dataChara;
				// Entries with no stored character data are skipped rather than counted as new.
				if( !appPlayerPrefs.TryGetCharaData( data.charDataId, out dataChara ) ) {continue;}
				if( appPlayerPrefs.IsFirstGet( dataChara.char_id ) ) {
					bSetFont = true;
					break;
				}
			}
		}
		// 単体ガチャならば常に差し替え
		else if( datas.Length == 1 ) {
			bSetFont = true;
		}

		if( bSetFont ) {
			string country = "_ja";
			appUIAtlasContainer.instance.AtlasLoad( "atlas_word" + country, true );
		}
	}

	/// <summary>
	/// A null result leaves the view at once through OnTouchReturn. Otherwise the "Item" template
	/// is cloned once per entry, under the same parent, and every UIGrid under the root is then
	/// repositioned to lay the clones out.
	/// </summary>
	private void CreateClone( appPlayerPrefs.GachaResult.Data[] datas )
	{
		if( datas == null ) {
			OnTouchReturn( null );
			appDebugMenu.Log( "ガチャ結果がNullです" );
			return;
		}

		// アイテムの複製
		GameObject item = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Item" );
		if( item != null ) {
			GameObject[] dup = appUIUtil.DuplicateObject( item, datas.Length );
			for( int i = 0; dup != null && i < dup.Length; ++i ) {
				// The "00" format gives two digits, so i=0 becomes Item01 and i=9 becomes Item10,
				// which is the naming UIGachaResult scans for.
				dup[ i ].name = "Item" + (i + 1).ToString( "00" );
				dup[ i ].transform.parent   = item.transform.parent;
				dup[ i ].transform.localPosition = Vector3.right * (float)i;
				dup[ i ].transform.localScale = Vector3.one;
				dup[ i ].transform.localRotation = Quaternion.identity;
			}
		}

		// リポジション
		UIGrid[] gridList = m_BtnContainer.RootObject.GetComponentsInChildren<UIGrid>();
		foreach( UIGrid grid in gridList ) {
			grid.Reposition();
		}
	}

	/// <summary>
	/// Wraps the cloned slots and feeds datas[i] to items[i], so slot order must match data order
	/// as CreateClone produced it.
	/// </summary>
	private void Setup( appPlayerPrefs.GachaResult.Data[] datas )
	{
		m_UI = new UIGachaResult( m_BtnContainer.RootObject );

		if( datas != null ) {
			UIItem[] items = m_UI.Items;
			for( int i = 0; items != null && i < items.Length; ++i )
			{
				items[ i ].Setup( datas[ i ] );
			}
		}
	}

	// ボタン紐付け
	private void ButtonSetup()
	{
		m_BtnContainer.BindButtonToEvent( "Btn_Return", TouchEvent.RETURN );

		if( m_UI != null ) {
			UIItem[] items = m_UI.Items;
			for( int i = 0; items != null && i < items.Length; ++i )
			{
				if( items[ i ].IsChara ) {
					UIButton btn = GameObjectUtil.FindChildComponentAll<UIButton>( items[ i ].Trans, "CharaButton" );
					if( btn != null ) {
						NGUIButtonHoldExtention function = m_BtnContainer.BindHoldButtonToEvent( btn, TouchEvent.SHOW_STATUS );
						if( function != null ) {
							function.SetHoldEvent( GetId(), TouchEvent.SHOW_STATUS );
							function.values.AddField( "index", i );
						}
					}
				}
				else {
					UIButton itemBtn = GameObjectUtil.FindChildComponentAll<UIButton>( items[ i ].Trans, "ItemIcon" );
					if( itemBtn != null ) {
						NGUIButtonHoldExtention btnHoldEx = m_BtnContainer.GetHoldButton( itemBtn );
						if( btnHoldEx != null ) {
							btnHoldEx.SetHoldEvent( GetId(), TouchEvent.ITEM_DESC_OPEN );
							btnHoldEx.SetHoldEndEvent( GetId(), TouchEvent.ITEM_DESC_CLOSE );
							btnHoldEx.m_HoldCheckTime = 0f;
							btnHoldEx.SetSESettingDefault( "btnNext", 1.0f );
							btnHoldEx.SetSESettingHoldStart( "btnNext", 1.0f );
							btnHoldEx.values.AddField( "index", i );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Unloads both atlases this view loads, releases the panel and items, and clears
	/// appPlayerPrefs.gachaGets.
	/// </summary>
	public override void Release()
	{
		string country = "_ja";
		appUIAtlasContainer.instance.Unload("atlas_word" + country);
		if( m_BtnContainer != null )
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		if( m_UI != null )
		{
			m_UI.Release();
			m_UI = null;
		}
		appPlayerPrefs.gachaGets = null;
		base.Release();
		appUIAtlasContainer.instance.Unload( "atlas_charactericondivision" );
	}

	public void SetMaintenance()
	{
		m_IsReceivedMaintenance = true;
	}

	////=========================================
	//// ステートマシン
	////=========================================
	// ロード
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// With no result the view returns immediately, and the icon atlas load is skipped.
		if( m_Gets == null )
		{
			OnTouchReturn( null );
			appDebugMenu.LogError( "ガチャ結果がNullです" );
			return;
		}

		appUIAtlasContainer.instance.AtlasLoad( "atlas_charactericondivision", true );
	}

	/// <summary>
	/// Proc 0 waits for the atlas container to go idle before requesting the prefab. Proc 10 waits
	/// for the request to finish. Proc 20 builds the hidden panel and its items. Proc 30 keeps
	/// updating icons until every one reports ready, then runs the base load step.
	/// </summary>
	protected override void StateLoad_Main( sysStateMachine state )
	{
		switch( state.proc )
		{
		case 0:
			if( !appUIAtlasContainer.instance.IsBusy() ){
				m_Requests.Add( "gachaResult", appAsset.loader.LoadBuiltin( true, PREFAB_NAME ) );
				state.proc = 10;
			}
			break;

		case 10:
			if( m_Requests.IsBusy() ) {
				break;
			}
			state.proc = 20;
			break;

		case 20:
			sysAssetLoader.RequestInfo request = m_Requests.Get( "gachaResult" );
			if( request != null ) {
				m_BtnContainer = appUIUtil.SetupButtonContainer( request, "gachaResult" );
				m_OpenClose = new appUiOpenCloseController();
				m_OpenClose.Initialize( m_BtnContainer.RootObject );
			}

			// Order matters here: the clones must exist before Setup scans for Item01 and the
			// rest, and Setup must create m_UI before ButtonSetup binds its items.
			if( m_Gets != null ) {
				appPlayerPrefs.GachaResult.Data[] datas = m_Gets.getDatas;
				AtlasLoad( datas );
				CreateClone( datas );
				Setup( datas );
				ButtonSetup();
			}
			if( m_BtnContainer != null ) {
				m_BtnContainer.RootObject.SetActive( false );
			}
			state.proc = 30;
			break;

		case 30:
			// With no m_UI, as for a missing result, the base load step runs immediately.
			if( m_UI == null ) {
				base.StateLoad_Main( state );
			}
			else {
				m_UI.Update();
				if( m_UI.IsIconSetuped() ) {
					base.StateLoad_Main( state );
				}
				break;
			}
			break;
		}
	}

	protected override void StateLoad_End( sysStateMachine state )
	{
	}

	// 開く
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		OnInputDisable();

		UIItem[] items = m_UI.Items;
		if( items != null && items.Length == 1 &&
			items[ 0 ].IsChara )
		{
			state.RequestState( "singleDirectionWait" );
		}
		else {
			state.proc = (int)OpenPhase.OPEN;
		}
	}

	protected override void StateOpen_Main( sysStateMachine state )
	{
		switch( (OpenPhase)state.proc )
		{
		// 開く
		case OpenPhase.OPEN:
			m_BtnContainer.RootObject.SetActive( true );
			m_OpenClose.Open();
			// While a loading screen is up, the open tween is sampled at its end, so the panel is
			// already fully open beneath it.
			if( NGUILoading.HasInstance() ) {
				NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup( appUiOpenCloseController.OPEN_TWEEN_GROUP_ID );
				if( group != null ) {
					group.Sample( 1.0f );
				}
			}
			state.proc = (int)OpenPhase.OPEN_WAIT;
			break;

		// 開く終了を待つ
		case OpenPhase.OPEN_WAIT:
			if( m_OpenClose.IsOpened ) {
				if( NGUILoading.HasInstance() ) {
					NGUILoading.DisactivateDestroy();
				}
				state.proc = (int)OpenPhase.FADE_IN;
			}
			break;

		// Waits for any loading window to finish closing before main is entered.
		case OpenPhase.FADE_IN:
			NGUIWindowBase loadingWindow = NGUILoading.HasInstance() ? NGUILoading.instance.current : null;
			if( loadingWindow == null || loadingWindow.IsClosed() ) {
				state.RequestState("main" );
				state.proc = (int)OpenPhase.END;
			}
			break;
		}
	}

	protected override void StateOpen_End( sysStateMachine state )
	{
		// Sets the inherited flag that marks opening as finished.
		m_OpenEnd = true;
	}

	// 閉じる
	protected override void StateClose_Begin( sysStateMachine state )
	{
		m_OpenClose.Close();
		OnInputDisable();
	}

	protected override void StateClose_Main( sysStateMachine state )
	{
		// Once the close tween finishes the view goes idle; StateClose_End then hides the panel
		// and shows the home characters again.
		if( m_OpenClose.IsClosed ) {
			m_State.RequestState( "idle" );
		}
	}

	protected override void StateClose_End( sysStateMachine state )
	{
		if( appHomeCharaManager.HasInstance ) {
			appHomeCharaManager.instance.SetDisp( true );
		}

		m_BtnContainer.RootObject.SetActive( false );
		m_CloseEnd = true;
	}

	// メイン
	protected override void StateMain_Begin( sysStateMachine state )
	{
		OnInputDisable();
	}

	protected override void StateMain_Main( sysStateMachine state )
	{
		// Each entry into main passes straight to itemOpen.
		state.RequestState( "itemOpen");
	}

	protected override void StateMain_End( sysStateMachine state )
	{
	}

	// アイテム開ける
	private void StateItemOpen_Main( sysStateMachine state )
	{
		// Reset here so that OnActiveDisable acts only for a new-unit view pushed from this slot.
		m_IsGetNewUnit = false;
		UIItem[] items = m_UI != null ? m_UI.Items : null;
		// 配列がないなら終わり
		if( items == null || items.Length <= 0 ) {
			state.RequestState( "wait" );
			return;
		}

		// まだ開けられていないアイテムの検索
		m_CurrentItem = System.Array.Find( items, ( UIItem o ) => o.GetPhase() == UIItem.Phase.CRYSTAL );
		// 全部開けてたら終わりの合図を出す
		if( m_CurrentItem == null ) {
			state.RequestState( "wait" );
			return;
		}

		// グレードアップかどうか
		string requestState = m_CurrentItem.IsGradeUp ? "itemGradeUp" : "itemOpenWait";
		state.RequestState( requestState );
	}

	// 開けるときの演出
	private void StateItemGradeUp_Begin( sysStateMachine state )
	{
		// The flash and sound play at the start of the state, and the proc begins at
		// CHANGE_CRYSTAL_PHASE.
		if( m_CurrentItem != null ) {
			appUiEffectFactory.Create( "UI_compound_flash", m_CurrentItem.Trans );
			appSoundManager.instance.PlaySE("strgthSuccess"); 
		}
		state.proc = (int)GRADE_UP_PHASE.CHANGE_CRYSTAL_PHASE;
	}

	private void StateItemGradeUp_Main( sysStateMachine state )
	{
		switch( (GRADE_UP_PHASE)state.proc ) {
		// クリスタルの色変更処理を中間で行う
		case GRADE_UP_PHASE.CHANGE_CRYSTAL_PHASE:
			if( state.time > ITEM_GRADE_UP_CHANGE_PHASE_OFFSET ) {
				if( m_CurrentItem != null ) {
					// Entering GRADE_UP lifts the cap of 4 in SetupCrystal, so the crystal now
					// shows its full rarity. Example: rarity 5 shows as 4 while in CRYSTAL and as
					// 5 here.
					m_CurrentItem.SetPhase( UIItem.Phase.GRADE_UP );
				}
				state.proc = (int)GRADE_UP_PHASE.END_WAIT;
			}
			break;

		// 終了を待つ
		case GRADE_UP_PHASE.END_WAIT:
			if( state.time > TIME_GRADE_UP_INTERVAL ) {
				state.RequestState( "itemOpenWait");
			}
			break;
		}
	}

	// 開ける処理
	private void StateItemOpenWait_Begin( sysStateMachine state  )
	{
		if( m_CurrentItem == null ) {
			return;
		}

		// キャラかつ初回かどうか
		bool isFirst = m_CurrentItem.IsChara &&
					   appPlayerPrefs.IsFirstGet( m_CurrentItem.Id );

		// 初回ならば図鑑モードで情報表示
		if( isFirst ) {
		 	appNewUnitView view = new appNewUnitView( "newUnit", m_CurrentItem.CharaDataId, appNewUnitView.ViewType.GACHA );
			if( view != null ) {
				m_IsGetNewUnit = true;
				viewController.ClosePush( view.GetId(), view );

				appSoundManager.instance.PlaySE( "btnNext", 1.0f );
				return;
			}
		}

		m_CurrentItem.SetPhase( UIItem.Phase.OPENED );
		appUiEffectFactory.Create( "UI_Crystal_crush", m_CurrentItem.Trans );
		appSoundManager.instance.PlaySE("crystalOpen"); 
	}

	private void StateItemOpenWait_Main( sysStateMachine state )
	{
		// Grade-up slots wait 1.0 s and others 0.5 s before the next closed slot is searched.
		float wait = m_CurrentItem.IsGradeUp ? ITEM_OPEN_INTERVAL_GRADEUP : ITEM_OPEN_INTERVAL;
		if( state.time > wait ) {
			state.RequestState( "itemOpen" );
		}
	}

	// 結果を出した状態
	protected void StateWait_Begin( sysStateMachine state )
	{
		// wait is the resting state once every slot is open; the touch handlers respond only while
		// wait or balloon is current.
		OnInputEnable();
	}

	protected void StateWait_Main( sysStateMachine state )
	{
	}

	protected void StateWait_End( sysStateMachine state )
	{
	}

	// 吹き出しのアニメーション
	protected void StateBalloon_Begin( sysStateMachine state )
	{
	}

	protected void StateBalloon_Main( sysStateMachine state )
	{
	}

	/// <summary>
	/// Closing the balloon on exit covers both the release of the hold and any other change of
	/// state.
	/// </summary>
	protected void StateBalloon_End( sysStateMachine state )
	{
		if( m_CurrentOpenIndex != -1 && m_UI.Items != null && m_CurrentOpenIndex < m_UI.Items.Length ) {
			m_UI.Items[ m_CurrentOpenIndex ].ItemAnimClose();
			m_CurrentOpenIndex = -1;
		}
	}

	// ガチャのボーナスアイテム受け取り
	protected void StateBonus_Begin( sysStateMachine state )
	{
		appCommonWindowView window = new appCommonWindowView( "gachaBonus", appCommonWindowView.WindowType.ICON, false );
		if( window != null ) {
			appNetworkElement.DataItem[] items = m_Gets.getBonus;
			string title = "プレゼント";
			string message = "上記のアイテムをプレゼント！";
			string ok = "OK";
			appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Gacha", "Bonus" );
			if( messageSet != null ) {
				title	= messageSet.GetString( "title" );
				message = messageSet.GetString( "message" );
			}

			window.SetTitle( title );
			window.SetMessage( message );
			window.SetButtonLabel( ok, 0 );
			window.SetItemParams( items, true );
			viewController.Push( window.GetId(), window );
		}
	}

	protected void StateBonus_Main( sysStateMachine state )
	{
		// Polls until the "gachaBonus" window is gone from the controller, then sets m_IsBonusDisp
		// and calls OnTouchReturn again, which now skips the bonus and leaves.
		switch( state.proc ) {
		// 待機
		case 0:
			sysViewBase view = viewController.GetView( "gachaBonus" );
			if( view == null ) {
				m_IsBonusDisp = true;
				OnTouchReturn( null );
				state.proc = ITEM_BALLOON_OPEN_ANIM;
			}
			break;
		}
	}

	protected void StateBonus_End( sysStateMachine state )
	{
	}

	// 単体演出
	private void StateSingleDirectionWait_Begin( sysStateMachine state )
	{
		UIItem[] items = m_UI.Items;
		if( items != null && items.Length == 1 &&
				items[ 0 ].IsChara)
		{
			appNewUnitView view = new appNewUnitView( "newUnit", items[ 0 ].CharaDataId, appNewUnitView.ViewType.GACHA );
			if( view != null ) {
				viewController.Push( view.GetId(), view );
				m_CurrentItem = items[ 0 ];
				m_IsGetNewUnit = true;
			}
		}
	}

	private void StateSingleDirectionWait_Main( sysStateMachine state )
	{
		// Once the new-unit view is gone, this view pops itself and flags its close as finished;
		// the panel, the bonus and the notify request are all skipped.
		appNewUnitView view = viewController.GetView<appNewUnitView>();
		if( view == null ) {
			state.RequestState( "idle" );
			viewController.Pop();
			m_CloseEnd = true;
		}
	}

	////=========================================
	//// タッチイベント
	////=========================================
	// 戻る
	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		if( !m_IsBonusDisp ) {
			appNetworkElement.DataItem[] bonuses = m_Gets != null ? m_Gets.getBonus : null;
			if( bonuses != null && bonuses.Length > 0 )	{
				m_State.RequestState( "bonus" );
				return false;
			}
		}

		if( m_IsReceivedMaintenance ) {
			OpenSystemWindowOnMaintenance();
		} else {
			appNetElm_CheckNotify request = new appNetElm_CheckNotify();

			// 通信成功
			request.OnSuccess = delegate( appNetworkElement elm ) {
				if( elm != null )
				{
					appNetElm_CheckNotify.Response repons = elm.GetResponse<appNetElm_CheckNotify.Response>();
					if( repons != null )
					{
						// The status is compared against the version response's Update code.
						if(repons.status == appNetElm_Version.Response.StatusCode.Update) {
							OpenSystemWindowOnVersionup();
						}
						else {
							viewController.Pop();
						}
					}
				}

				// On success the overlay is removed and input re-enabled whatever the status was.
				if( NGUILoading.HasInstance() ) {
					NGUILoading.Destroy();
				}
				OnInputEnable();
			};

			// Removes the overlay when error handling begins; OnError then pops the view and
			// re-enables input.
			request.OnErrBegin = delegate {
				if( NGUILoading.HasInstance() ) {
					NGUILoading.Destroy();
				}
			};

			// 通信失敗
			request.OnError = delegate( appNetworkElement elm ) {
				viewController.Pop();
				OnInputEnable();
			};

			if( !NGUILoading.HasInstance() ) {
				NGUILoading.Create( "connecting", true );
			}
			OnInputDisable();
			appNetwork.instance.RequestAdd( request );
		}
		return false;
	}	

	// 個別ステ
	private bool OnShowStatus( sysEventController.Message msg )
	{
		if( m_State.GetCurrentStateName() != "wait" ) {
			return false;
		}
		int index = msg.valueList.GetFieldInt("index");
		appPlayerPrefs.GachaResult.Data data = m_Gets.getDatas[ index ];
		if( data != null && data.IsChar ) {
			viewController.Push("unitStatus", new appHomeUnitStatusView("unitStatus", data.charDataId, appHomeUnitStatusView.ViewMode.DATA));
		}
		return false;
	}

	// アイテム説明表示
	private bool OnItemDescOpen( sysEventController.Message msg )
	{
		if( m_State.GetCurrentStateName() != "wait" ) {
			return false;
		}

		int index = msg.valueList.GetFieldInt( "index" );

		if( m_UI.Items != null && index < m_UI.Items.Length ) {
			m_UI.Items[ index ].ItemAnimOpen();
			m_CurrentOpenIndex = index;
			m_State.RequestState( "balloon" );
		}

		return false;
	}

	// アイテム説明終了
	private bool OnItemDescClose( sysEventController.Message msg )
	{
		// Releasing the hold returns the view to wait, and leaving balloon runs StateBalloon_End,
		// which closes the balloon.
		if( m_State.GetCurrentStateName() != "balloon"  ) {
			return false;
		}

		m_State.RequestState( "wait" );
		return false;
	}

	////=========================================
	//// シーンから呼ばれるやつ
	////=========================================
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();

		if( m_IsGetNewUnit ) {
			if( m_CurrentItem != null ) {
				m_CurrentItem.SetPhase( UIItem.Phase.OPENED );
			}

			m_State.time	 = 0.0f;
			m_IsGetNewUnit = false;
			m_CurrentItem  = null;
		}
	}

	/// <summary>
	/// The Close button is hidden, and both the closed event and the enter event push the title
	/// scene. Without the local message set, an empty title and a fallback message are used.
	/// </summary>
	private void OpenSystemWindowOnMaintenance()
	{
		NGUIWindowBase window = appSystemWindow.Create( appSystemWindow.TYPE.HAVE_OK );
		if( window != null ) {
			// ローカルデータのパラメータを取得
			string ok = "OK";
			if( appLocalMessageParam.isValid ) {
				ok = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "System", "base", "ok" );
			}
			// メッセージを取得
			string title = string.Empty;
			string message = "新しいデータの更新があります";
			appMessageParam.MessageSet messageSet = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.ERROR, "System", "exist_new_data");
			if( messageSet != null ) {
				title		= messageSet.GetString( "title" );
				message = messageSet.GetString( "desc" );
			}

			appSystemWindow.SetTitleText( title );
			appSystemWindow.SetMessageText( message );
			window.valueList.SetField( "ok", ok );
			window.AddEvent( NGUIWindowBase.EVENT_CLOSED, delegate( NGUIWindowBase.EventDesc desc ) {
				sysSceneManager.instance.current.PushScene("title");
				appSystemWindow.Destroy();
			});
			// ボタンを押せない時は裏でタイトルへ
			window.SetChildActive( "Close", false );
			window.AddEvent( NGUIWindowBase.EVENT_ENTER, delegate( NGUIWindowBase.EventDesc desc ) {
				sysSceneManager.instance.current.PushScene("title");
				appSystemWindow.instance.Disactivate();
			});
		}
	}

	/// <summary>
	/// Follows the same flow as the maintenance window, with the version-up message set and its own
	/// fallback title and text.
	/// </summary>
	private void OpenSystemWindowOnVersionup()
	{
		NGUIWindowBase window = appSystemWindow.Create( appSystemWindow.TYPE.HAVE_OK );
		if( window != null ) {
			// ローカルデータのパラメータを取得
			string ok = "OK";
			if( appLocalMessageParam.isValid ) {
				ok = appLocalMessageParam.GetString( appLocalMessageParam.Category.COMMON, "System", "base", "ok" );
			}
			// メッセージを取得
			string title = "バージョンアップ";
			string message = "新しいバージョンが公開されました。\nタイトルに戻ります";
			appMessageParam.MessageSet messageSet = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.ERROR, "System", "exist_new_app");
			if( messageSet != null ) {
				title		= messageSet.GetString( "title" );
				message = messageSet.GetString( "desc" );
			}

			appSystemWindow.SetTitleText( title );
			appSystemWindow.SetMessageText( message );
			window.valueList.SetField( "ok", ok );
			window.AddEvent( NGUIWindowBase.EVENT_CLOSED, delegate( NGUIWindowBase.EventDesc desc ) {
				sysSceneManager.instance.current.PushScene("title");
				appSystemWindow.Destroy();
			});
			// ボタンを押せない時は裏でタイトルへ
			window.SetChildActive( "Close", false );
			window.AddEvent( NGUIWindowBase.EVENT_ENTER, delegate( NGUIWindowBase.EventDesc desc ) {
				sysSceneManager.instance.current.PushScene("title");
				appSystemWindow.instance.Disactivate();
			});	
		}
	}

	////=========================================
	////=========================================
	private enum TouchEvent
	{
		RETURN,
		SHOW_STATUS,
		ITEM_DESC_OPEN,
		ITEM_DESC_CLOSE,
		MAX
	}

	private enum OpenPhase
	{
		OPEN,
		OPEN_WAIT,
		FADE_IN,
		END
	}

	private enum GRADE_UP_PHASE
	{
		// クリスタルの状態をグレードアップしたものに変更するフェーズ
		CHANGE_CRYSTAL_PHASE,
		// 終了を待つだけのフェーズ
		END_WAIT
	}

	// 一つの抽選結果をまとめたクラス
	private class UIGachaResult
	{
		UIItem[] m_Items = new UIItem[0];
		// コンストラクタ
		public UIGachaResult( GameObject root ) {
			List<UIItem> items = new List<UIItem>();

			int index = 1;
			GameObject obj = GameObjectUtil.FindChildAll( root, "Item" + index.ToString( "00" ) );
			while( obj != null ) {
				items.Add( new UIItem( obj ) );
				obj = GameObjectUtil.FindChildAll( root, "Item" + (++index).ToString( "00" ) );
			}

			m_Items = items.ToArray();
		}

		public UIItem[] Items {
			get{ return m_Items; }
		}

		/// <summary>
		/// Release nulls the array; Update and IsIconSetuped then treat it as empty, and
		/// IsIconSetuped returns true when there are no items.
		/// </summary>
		public void Release() {
			if( m_Items != null )
			{
				for( int i = 0; i < m_Items.Length; ++i ) {
					m_Items[ i ].Release();
				}
				m_Items = null;
			}
		}

		public void Update() {
			for( int i = 0; m_Items != null && i < m_Items.Length; ++i ) {
				m_Items[ i ].Update();
			}
		}

		public bool IsIconSetuped() {
			for( int i = 0; m_Items != null && i < m_Items.Length; ++i ) {
				if( !m_Items[ i ].IsIconSetuped() ) {
					return false;
				}
			}
			return true;
		}
	}

	// 一つの抽選結果に相当するクラス
	private class UIItem
	{
		private GameObject m_Root;
		private GameObject m_Crystal;
		private UISprite   m_CrystalSprite;
		/// <summary>
		/// Stays at 1 until a character or item rarity is found; SetPhase reapplies it to the
		/// crystal on every call.
		/// </summary>
		private int 	   m_Rarity	= 1;

		private appUICharaDataIcon m_DataIcon;
		private appUIItemIcon m_ItemIcon;
		private UILabel    m_LabelItemDesc;
		private Phase 	   m_Phase;

		/// <summary>
		/// Starts as a character slot; SetItemId switches it to an item slot.
		/// </summary>
		private bool	   m_IsChara = true;
		private bool	   m_IsGradeUp = false;

		/// <summary>
		/// Every slot builds a character data icon on CharaButton, item slots included; m_ItemIcon
		/// is created later, in SetItemId.
		/// </summary>
		public UIItem( GameObject root ) {
			m_Root    	  = root;
			m_Crystal 	  = GameObjectUtil.FindChildAll( root, "Crystal" );
			m_CrystalSprite = m_Crystal != null ? GameObjectUtil.FindChildComponentAll<UISprite>( m_Crystal, "Sprite" ) : null;
			m_DataIcon = new appUICharaDataIcon( GameObjectUtil.FindChildAll( root, "CharaButton" ), appUICharaDataIcon.IconType.LIST );
			if( m_DataIcon != null ) {
				appUICharaIcon charaIcon = m_DataIcon.charaIcon;
				if( charaIcon != null ) {
					charaIcon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
				}

				m_DataIcon.SetLevelLabel( "LvLabel" );
				m_DataIcon.SetLvMaxObject( "Max" );
				m_DataIcon.SetLvMaxWithTas( "MaxRainbow" );
			}
		}

		public Transform Trans {
			get{ return m_Root != null ? m_Root.transform : null; }
		}

		/// <summary>
		/// Prefers the character icon's paramId; the item icon's id is used only when m_DataIcon is
		/// null.
		/// </summary>
		public int Id {
			get{ 
				if( m_DataIcon != null ) {
					return m_DataIcon.paramId;
				}
				else if( m_ItemIcon != null ) {
					return m_ItemIcon.GetId();
				}

				return 0;
			}
		}

		public bool IsChara {
			get { return m_IsChara; }
		}

		public bool IsGradeUp {
			get { return m_IsGradeUp; }
		}

		public long CharaDataId {
			get { return m_DataIcon != null ? m_DataIcon.dataId : 0;}
		}
		///=========================================
		/// 処理系
		///=========================================
		public void Release() {
			if( m_DataIcon != null ) {
				m_DataIcon.Release();
				m_DataIcon = null;
			}
		}

		public void Update() {
			if( m_DataIcon != null ) {
				m_DataIcon.Update();
			}
		}

		/// <summary>
		/// A slot without the matching icon reports ready, so it does not hold up loading.
		/// </summary>
		public bool IsIconSetuped() {
			if( IsChara) {
				if( m_DataIcon != null ) {
					return m_DataIcon.isIconSetuped;
				}
			}
			else {
				if( m_ItemIcon != null ) {
					return m_ItemIcon.isValid;
				}
			}

			return true;
		}

		/// <summary>
		/// Every slot starts as a closed crystal, even with null data. The grade-up flag comes from
		/// the data; character entries set the icon and the level from stored character data, and
		/// other entries set the item icon and its description.
		/// </summary>
		public void Setup( appPlayerPrefs.GachaResult.Data data ) {
			SetPhase( Phase.CRYSTAL );
			if( data == null ) {
				return;
			}

			m_IsGradeUp = data.gradeUp == appPlayerPrefs.GachaResult.GradeUp.RESULT;
			if( data.IsChar ) {
				SetId( data.charDataId );
				appNetworkElement.DataChara dataChara;
				if( appPlayerPrefs.TryGetCharaData( data.charDataId, out dataChara ) ) {
					SetLevel( (int)dataChara.level );
				}
			}
			else {
				SetItemId( data.item.item_id );
				SetItemDesc( appMessageParam.GetString( appMessageParam.Category.ITEM, data.item.item_id.ToString(), "base", "desc" ) );
			}
		}

		/// キャラID設定
		public void SetId( long id ) {
			if( m_DataIcon != null ) {
				m_DataIcon.SetCharaDataId( id );

				// クリスタルのレアリティ設定
				if( m_Crystal	!= null && m_DataIcon.paramData != null ) {
					m_Rarity = m_DataIcon.paramData.GetRarity();
					SetupCrystal( m_Rarity );
				}
			}
			m_IsChara = true;
		}

		// アイテムのID設定
		public void SetItemId( int id ) {
			GameObject icon = GameObjectUtil.FindChildAll( m_Root, "ItemIcon" );
			if( m_ItemIcon == null ) {
				m_ItemIcon = new appUIItemIcon( icon );
			}

			if( m_ItemIcon != null ) {
				m_ItemIcon.SetMainSprite( "SpriteItemIcon" );
				m_ItemIcon.SetId( id );
			}

			appItemParam.BuildupData data = appItemParam.GetBuildupData( id );
			if( data  != null ) {
				m_Rarity = data.GetRarity();
				SetupCrystal( m_Rarity );
			}

			m_IsChara = false;
		}

		/// <summary>
		/// The rarity is clamped to 1..4 only for a grade-up slot still in CRYSTAL. Example: rarity
		/// 5 uses the sprite for 4, and rarity 0 uses the sprite for 1.
		/// </summary>
		public void SetupCrystal( int rarity ) {
			if( m_CrystalSprite != null )
			{
				// グレードアップで且つ初期ならば最大4で止める
				if( m_IsGradeUp && m_Phase == Phase.CRYSTAL ) {
					rarity = Mathf.Clamp( rarity, 1, 4 );
				}
				m_CrystalSprite.spriteName = appUIUtil.GetCrystalSpriteName( rarity );
			}
		}

		// 所持キャラのレベル値設定
		public void SetLevel( int value ) {
			if( m_DataIcon != null ) {
				m_DataIcon.SetLevel( value );
				m_DataIcon.ChangeDispType( appUICharaDataIcon.DispType.LEVEL );
			}
}

		// アイテム説明設定
		public void SetItemDesc( string text ) {
			if( m_LabelItemDesc != null ) {
				m_LabelItemDesc.text = text;
			}
		}
		///=========================================
		/// 取り扱い系
		///=========================================
		public void SetPhase( Phase phase ) {
			m_Phase = phase;
			SetupCrystal( m_Rarity );

			if( m_Crystal != null ) {
				m_Crystal.SetActive( m_Phase == Phase.CRYSTAL || m_Phase == Phase.GRADE_UP );
			}

			if( IsChara ) {
				if( m_DataIcon != null ) {
					if( m_Phase == Phase.OPENED ) {
						m_DataIcon.Activate();
					}
					else {
						m_DataIcon.Deactivate();
					}
				}
			}
			else {
				if( m_ItemIcon != null ) {
					if( m_Phase == Phase.OPENED ) {
						m_ItemIcon.Activate();
					}
					else {
						m_ItemIcon.Deactivate();
					}
				}
			}
		}

		public Phase GetPhase() {
			return m_Phase;
		}

		/// <summary>
		/// Only item slots have a balloon; character slots have no m_ItemIcon, so nothing happens
		/// for them.
		/// </summary>
		public void ItemAnimOpen() {
			if( m_ItemIcon != null ) {
				m_ItemIcon.OpenBalloon();
			}
		}

		public void ItemAnimClose() {
			if( m_ItemIcon != null ) {
				m_ItemIcon.CloseBalloon();
			}
		}
		///=========================================
		/// 列挙
		///=========================================
		public enum Phase {
			CRYSTAL,
			GRADE_UP,
			OPENED
		};

	}
}

/*
 * Presents an obtained character after a gacha draw or on a result screen, then records it as
 * obtained. Control runs Load, then a custom charaLoad state that spawns the model off screen and
 * picks the rarity label. Open waits step by step for the open animation and any loading screen,
 * MAIN plays the model's roar, and endWait waits for a touch or timeout before a possible
 * tutorial. Load hides the common menu, the home background and home characters. StateClose_End
 * restores the menu, and the background only if it was on before. m_CharaData, filled by either
 * constructor, feeds Setup, model creation and the save at close.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class appNewUnitView : sysViewBase
{
//==============================================================================
// 変数(readonly)
//==============================================================================
	private const int TWEEN_DIRECTION_OPEN = 3;

	private readonly string PREFAB_PATH_GACHA = "Prefabs/UI/Gacha/Panel_GachaNewUnit.prefab";
	private readonly string PREFAB_PATH_RESULT = "Prefabs/UI/Result/Panel_ResultNewUnit.prefab";

//==============================================================================
// 変数
//==============================================================================
	private appUIButtonContainer m_BtnContainer;
	private appUiOpenCloseController m_OpenClose;
	/// <summary>
	/// Selects which prefab StateLoad_Begin loads.
	/// </summary>
	private ViewType m_Type;
	private appHomeChara m_Chara;
	private appCharaParam.Data m_ParamData;
	/// <summary>
	/// Character id returned by the tutorial check in endWait; it is passed to StartTutorial and
	/// then flagged as seen.
	/// </summary>
	private long m_TutorialId;
	private GameObject m_RarityRoot;
	private GameObject m_Rare;
	private GameObject m_SuperRare;
	private GameObject m_UltraRare;
	/// <summary>
	/// Found under the scene object dummyForNewUnit rather than under the UI root, so Release only
	/// hides it.
	/// </summary>
	private GameObject m_Shadow;
	private appUiHomeCharaInfo m_CharaInfo;
	/// <summary>
	/// Runs at the start of StateClose_Begin, before the close animation.
	/// </summary>
	private Action m_CloseCallback;
	private bool m_IsHomeBackOpened;

	private appNetworkElement.DataChara m_CharaData = new appNetworkElement.DataChara();

//==============================================================================
// 関数
//==============================================================================
	/** 
	 * @brief	コンストラクタ.
	 */
	public appNewUnitView( string viewId, int charaParamId, ViewType type ) : 
		base( viewId )
	{
		m_Type = type;

		appNetworkElement.DataChara charData = new appNetworkElement.DataChara();
		// Builds a level-1, luck-1 record for the given parameter id; stats come from the
		// parameter table at level 1, and only when that id is found.
		charData.char_id = charaParamId;
		charData.level = 1;
		charData.luck = 1;

		m_ParamData = appCharaParam.GetData( charaParamId );
		if( m_ParamData != null )
			charData.param = m_ParamData.GetParam( charData.level );
		
		m_CharaData = charData;
	}
	/** 
	 * @brief	コンストラクタ.
	 */
	public appNewUnitView( string viewId, long charDataId, ViewType type ) : 
		base( viewId )
	{
		m_Type = type;
				
		// Precondition: a stored record for charDataId exists, since the next line reads its
		// char_id.
		appPlayerPrefs.TryGetCharaData( charDataId, out m_CharaData );

		m_ParamData = appCharaParam.GetData( m_CharaData.char_id );
	}

	/** 
	 * @brief	初期化.
	 */
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );
		// タッチイベント定義の初期化
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( (int)State.MAIN, TouchEvent.RETURN, OnTouchReturn );
		// ステートマシンに処理を追加
		m_State.AddState( "charaLoad", StateCharaLoad_Begin, StateCharaLoad_Main, StateCharaLoad_End );
		// endWait has only a Main step; tutorial has no End step.
		m_State.AddState( "endWait", null, StateEndWait_Main, null );
		m_State.AddState( "tutorial", StateTutorial_Begin, StateTutorial_Main, null );
	}

	/** 
	 * @brief	セットアップ.
	 */
	private void Setup()
	{
		// FindChildAll searches the hierarchy under the root by name; a missing label stays null,
		// and later code null-checks each one.
		var rarityRootObj = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Result" );
		var rareObj = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "RareLabel" );
		var superRareObj = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "SuperRareLabel" );
		var ultraRareObj = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "UltraRareLabel" );

		m_RarityRoot = rarityRootObj;
		m_Rare = rareObj;
		m_SuperRare = superRareObj;
		m_UltraRare = ultraRareObj;

		//----------------------------------

		// バトルキャラクタ情報画面
		{
			var obj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Unit_Status");

			// ウィジェット制御クラスを作成
			if(obj != null)
			{
				// Filled from m_CharaData; Update forwards to it every frame.
				m_CharaInfo = new appUiHomeCharaInfo(obj);
				m_CharaInfo.Setup(m_CharaData);
			}
		}
	}

	/** 
	 * @brief	リソースの解放.
	 */
	public override void Release()
	{
		if( m_BtnContainer != null ) {
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		if( m_Chara != null )
		{
			m_Chara.Release();
			// The model's GameObject is destroyed at once after its own Release.
			GameObject.DestroyImmediate( m_Chara.gameObject );
			m_Chara = null;
		}
		if(m_Shadow != null)
		{
			m_Shadow.SetActive(false);
		}

		if(m_CharaInfo!=null)
		{
			m_CharaInfo.Release();
			m_CharaInfo=null;
		}

		base.Release();
	}

	/** 
	 * @brief	更新.
	 */
	public override void Update()
	{
		base.Update();
		
		if(m_CharaInfo!=null)
		{
			m_CharaInfo.Update();
		}
	}

	/** 
	 * @brief	ロードステートの開始.
	 */
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// 操作パネルを閉じる
		appCommonMenuView common = appCommonMenuView.GetCommonMenuView();
		if( common != null )
		{
			// StateClose_End calls OpenUI to undo this.
			common.CloseUI();
		}

		// メインビュー
		var view = appHomeMainView.GetHomeMainView();
		if( null != view )
		{
			// Captured before hiding, so that closing turns the background back on only if it was
			// visible here.
			m_IsHomeBackOpened = view.isBackOpened;
			view.SetBackgroundActive(false);
		}

		// キャラ表示を非表示に
		if( appHomeCharaManager.HasInstance )
			appHomeCharaManager.instance.SetDisp( false );

		//----------------------------------
		// リソースロード(プレハブ)
		{
			string path = string.Empty;
			// For any other ViewType the path stays empty.
			switch( m_Type )
			{
				case ViewType.GACHA:	path = PREFAB_PATH_GACHA;	break;
				case ViewType.RESULT:	path = PREFAB_PATH_RESULT;	break;
			}

			m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, path, null ) );
		}
	}

	/** 
	 * @brief	ロードステートの実行.
	 */
	protected override void StateLoad_Main( sysStateMachine state )
	{
		// ロード完了したら次へ
		if( m_Requests.IsLoaded() ) state.RequestState( "charaLoad" );
	}

	/** 
	 * @brief	ロードステートの終了.
	 */
	protected override void StateLoad_End( sysStateMachine state )
	{
		var info = m_Requests.Get( GetId() );

		if( info != null )
		{
			// ボタンコンテナ作成
			m_BtnContainer = appUIUtil.SetupButtonContainer( 
				info, 
				GetId()
			);
			
			// 開閉管理作成
			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );

			//==========================================================================
			// UIセットアップ
			{
				Setup();

				{
					// Both open tween groups are reset so that each first play starts from the
					// initial pose; group 3 is played separately in StateMain_Begin.
					NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup( appUiOpenCloseController.OPEN_TWEEN_GROUP_ID );
					if (group != null)
					{
						group.Reset();
					}

					group = m_OpenClose.TweenList.GetGroup(TWEEN_DIRECTION_OPEN);
					if (group != null)
					{
						group.Reset();
					}
				}
			}
		}
	}

	//==============================================================================
	// CharaLoad
	//==============================================================================

	/** 
	 * @brief	キャラロードステートの開始.
	 */
	private void StateCharaLoad_Begin( sysStateMachine state )
	{
		// 神視点に合わせて位置を調整
		GameObject go2 = GameObject.Find("dummyForNewUnit");
		// If the anchor object is missing or the model cannot be created, the view pops itself
		// instead of continuing.
		if( go2 == null ) {
			viewController.Pop();
			return;
		}

		// CharaLoad.
		m_Chara = appHomeCharaUtil.Create( go2.transform, 1, m_CharaData.char_id.ToString() );
		if( m_Chara == null ) {
			viewController.Pop();
			return;
		}

		// キャラの座標は画面外に設定しておく
		m_Chara.SetPos( Vector3.down * 1000.0f );

		//==========================================================================
		// Status反映
		appCharaParam.Data charData = appCharaParam.GetData( m_CharaData.char_id );

		if( charData != null )
		{
			int rarity = charData.GetRarity();
			// Labels by rarity: 5 or more shows UltraRareLabel, 4 shows SuperRareLabel, 3 shows
			// RareLabel, and below 3 shows none. For example, rarity 4 fails the first test and
			// passes the second, so only SuperRareLabel is active.
			if( rarity >= 5 )
			{
				if( m_Rare != null ) m_Rare.SetActive(false);
				if( m_SuperRare != null ) m_SuperRare.SetActive(false);
				if( m_UltraRare != null ) m_UltraRare.SetActive(true);
			}
			else if( rarity >= 4 )
			{
				if( m_Rare != null ) m_Rare.SetActive(false);
				if( m_SuperRare != null ) m_SuperRare.SetActive(true);
				if( m_UltraRare != null ) m_UltraRare.SetActive(false);
			}
			else if( rarity >= 3 )
			{
				if( m_Rare != null ) m_Rare.SetActive(true);
				if( m_SuperRare != null ) m_SuperRare.SetActive(false);
				if( m_UltraRare != null ) m_UltraRare.SetActive(false);
			}
			else
			{
				if( m_Rare != null ) m_Rare.SetActive(false);
				if( m_SuperRare != null ) m_SuperRare.SetActive(false);
				if( m_UltraRare != null ) m_UltraRare.SetActive(false);
			}

			// The rarity root stays hidden until StateMain_Begin shows it together with the
			// character.
			if( m_RarityRoot != null ) m_RarityRoot.SetActive(false);
		}

		m_Shadow = GameObjectUtil.FindChildAll( go2, "Shadow" );
		if(m_Shadow != null)
		{
			m_Shadow.SetActive(false);
		}
	}

	/** 
	 * @brief	キャラロードステートの実行.
	 */
	private void StateCharaLoad_Main( sysStateMachine state )
	{
		// Waits each frame until the model is valid, keeps it hidden, then requests IDLE.
		if( m_Chara != null && m_Chara.isValid )
		{
			m_Chara.SetDisp( false );
			state.RequestState( State.IDLE );
		}
	}

	/** 
	 * @brief	キャラロードステートの終了.
	 */
	private void StateCharaLoad_End( sysStateMachine state )
	{
	}

	/** 
	 * @brief	開くステートの開始.
	 */
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// 開く
		m_OpenClose.Open();

		// Homeなら立ち位置調整
		appHomeScene scene = sysSceneManager.instance.current as appHomeScene;
		if( scene != null )
			scene.SettingCamera();

		// Starts the OpenPhase sequence; the OPEN step calls Open again on the first Main frame.
		state.proc = (int)OpenPhase.OPEN;
	}

	/** 
	 * @brief	開くステートの実行.
	 */
	protected override void StateOpen_Main( sysStateMachine state )
	{
		switch( (OpenPhase)state.proc )
		{
			//----------------------------------
			// 開く
			case OpenPhase.OPEN:
			m_OpenClose.Open();
			state.proc = (int)OpenPhase.OPEN_WAIT;
			break;

			//----------------------------------
			// 開閉待ち
			case OpenPhase.OPEN_WAIT:
			if( m_OpenClose.IsOpened )
				state.proc = (int)OpenPhase.CHECK_BLACK;
			break;

			//----------------------------------
			// パネルチェック
			case OpenPhase.CHECK_BLACK:
			// If a loading screen exists, it is told to close and the view waits for it; otherwise
			// the view skips straight to NEXT.
			if( !NGUILoading.HasInstance() )
				state.proc = (int)OpenPhase.NEXT;
			else
			{
				NGUILoading.DisactivateDestroy();
				state.proc = (int)OpenPhase.FADE_WAIT;
			}
			break;

			//----------------------------------
			// ローディング待ち
			case OpenPhase.FADE_WAIT:
			{
				NGUIWindowBase window = NGUILoading.instance.current;
				// Proceeds when there is no current window or the current one reports opened.
				if( window == null || window.IsOpened() )
					state.proc = (int)OpenPhase.NEXT;
			}
			break;

			//----------------------------------
			// 次へ
			case OpenPhase.NEXT:
			state.RequestState( State.MAIN );
			// END matches no case, so MAIN is requested only once.
			state.proc = (int)OpenPhase.END;
			break;
		}
	}

	enum OpenPhase
	{
		OPEN,
		OPEN_WAIT,
		CHECK_BLACK,
		FADE_WAIT,
		NEXT,
		END,
	}

	/** 
	 * @brief	開くステートの終了.
	 */
	protected override void StateOpen_End( sysStateMachine state )
	{
		m_OpenEnd = true;
	}

	/** 
	 * @brief	閉じるステートの開始.
	 */
	protected override void StateClose_Begin( sysStateMachine state )
	{
		// 閉じた時のコールバックが登録されている場合
		if( m_CloseCallback != null ) {
			// コールバック呼び出し
			m_CloseCallback();
		}

		// 開閉管理を閉じる
		m_OpenClose.Close();
	}
	
	/** 
	 * @brief	閉じるステートの実行.
	 */
	protected override void StateClose_Main( sysStateMachine state )
	{
		// Moves on to IDLE only after the close animation has finished.
		if( m_OpenClose.IsClosed ) m_State.RequestState( State.IDLE );
	}

	/** 
	 * @brief	閉じるステートの終了.
	 */
	protected override void StateClose_End( sysStateMachine state )
	{
		// 操作パネルを表示
		appCommonMenuView common = appCommonMenuView.GetCommonMenuView();
		if( common != null )
		{
			common.OpenUI();
		}

		// 背景表示を戻す
		if(m_IsHomeBackOpened)
		{
			appHomeMainView view = appHomeMainView.GetHomeMainView();
			if( null != view ) view.SetBackgroundActive(true);
		}
		
		// キャラ非表示
		if( m_Chara != null )
		{
			m_Chara.SetDisp( false );
		}

		// Set before the save call below, which records char_id as first obtained.
		m_CloseEnd = true;

		//==========================================================================
		// セーブデータ更新
		appPlayerPrefs.AddFirstGetAndSave( m_CharaData.char_id );
	}
	
	/** 
	 * @brief	メインステートの開始.
	 */
	protected override void StateMain_Begin( sysStateMachine state )
	{
		// 表示
		if( m_RarityRoot != null ) m_RarityRoot.SetActive(true);

		// 開く
		m_OpenClose.Open( TWEEN_DIRECTION_OPEN );

		//----------------------------------
		// CharaDisplay
		if( m_Chara != null )
		{
			// キャラをカメラ前座標へ戻して表示しておく
			m_Chara.gameObject.transform.localPosition = Vector3.zero;
			// In charaLoad the model was parked 1000 units below and hidden; here it returns to
			// the origin, is shown and plays ROAR, whose end MAIN waits for.
			m_Chara.SetDisp( true );
			m_Chara.SetPos( Vector3.zero );
			m_Chara.PlayAnim( appCharaAnim.ROAR );
		}

		if(m_Shadow != null)
		{
			m_Shadow.SetActive(true);
		}

		// The appear effect uses the model's position after it has been moved back to the origin.
		appEffectFactory.Create("UI_Gatha_charaappear", m_Chara.transform.position);
		appSoundManager.instance.PlaySE("strgthGauge");
	}
	
	/** 
	 * @brief	メインステートの実行.
	 */
	protected override void StateMain_Main( sysStateMachine state )
	{
		// 出現演出アニメ終了したら
		if( m_Chara != null && m_Chara.IsAnimEnd() )
		{
			// Leaves MAIN as soon as the roar animation ends.
			state.RequestState( "endWait" );
		}
	}
	
	/** 
	 * @brief	メインステートの終了.
	 */
	protected override void StateMain_End( sysStateMachine state )
	{
	}

	/** 
	* @brief	終了待ちステートの実行
	*/
	private void StateEndWait_Main(sysStateMachine state)
	{
		// 次のラウンドが存在するか
		appGameParam.RoundPlay roundPlay = appCommon.instance.roundPlay;
		// During round play the view closes itself once more than 2.0 seconds have passed in
		// endWait; otherwise it waits for a touch.
		if( roundPlay != null && roundPlay.IsPlay() && state.time > 2.0f )
		{
			viewController.Pop();
		}
		// 画面タッチされたら終了させる
		else if( sysInputManager.IsTouchDown() )
		{
			// チュートリアル発生判定
			long characterId = 0;
			// A tutorial plays only when this check passes and the flag for the returned id is
			// still unset; a true result with the flag already set just pops.
			bool result = appUIUtil.IsLeaderActionTutorial( m_ParamData, m_CharaData.totalLuck, out characterId );

			// フラグが無ければ発生
			if( result == true && appPlayerPrefs.IsTutorialFlag( characterId.ToString() ) == false )
			{
				// チュートリアルを再生
				m_TutorialId = characterId;
				state.RequestState( "tutorial" );
			}
			else
			{
				viewController.Pop();
			}
		}
	}

	/** 
	* @brief	チュートリアル中ステート実行の開始.
	*/
	private void StateTutorial_Begin( sysStateMachine state )
	{
		// ホームにチュートリアルフレームが追加されているか
		appHomeMainView homeMainView = viewController.GetView<appHomeMainView>();
		// The home view is tried first, and the game HUD only if the home view is absent or its
		// IsEndTutorial is false; if neither qualifies, nothing starts.
		if( homeMainView != null && homeMainView.IsEndTutorial() == true )
		{
			// チュートリアルを再生
			homeMainView.StartTutorial( m_TutorialId );
		}
		// ゲームHUDにチュートリアルフレームが追加されているか
		else
		{
			appGameMainView gameView = viewController.GetView<appGameMainView>();
			if( gameView != null && gameView.IsEndTutorial() == true )
			{
				// チュートリアルを再生
				gameView.StartTutorial( m_TutorialId );
			}
		}
	}

	/** 
	* @brief	チュートリアル中ステートの実行.
	*/
	private void StateTutorial_Main( sysStateMachine state )
	{
		switch( state.proc )
		{
			// チュートリアル終了待ち
			case 0:
			{
				// Polled while proc is 0. Once no tutorial view is found, the view pops and the
				// flag is saved so the tutorial is not offered again. proc then becomes 100, which
				// no case handles, so this runs once.
				appGameTutorialView view = viewController.GetView<appGameTutorialView>();
				if( view == null )
				{
					viewController.Pop();
					// 再度発生しないようにする
					appPlayerPrefs.SetTutorialFlag( m_TutorialId.ToString(), true );
					appPlayerPrefs.SaveTutorial();
					state.proc = 100;
				}
			}
			break;
		}
	}

	public void SetCloseCallback( Action method )
	{
		// Replaces any earlier callback; StateClose_Begin calls it before closing.
		m_CloseCallback = method;
	}

	//==============================================================================
	// 内部クラス
	//==============================================================================
	private enum TouchEvent
	{
		RETURN = 0,
		MAX,
	}

	/// <summary>
	/// Chooses the prefab that StateLoad_Begin loads; values other than these two give an empty
	/// path.
	/// </summary>
	public enum ViewType
	{
		GACHA = 0,
		RESULT,
	}
}

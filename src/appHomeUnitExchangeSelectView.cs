/*
 * Builds the unit exchange selection screen from a loaded prefab: it clones a template "Group"
 * object once per entry of appHomeParams.ExchangeParams and a template "Exchange" row once per
 * reward in that group, renaming the clones Group01, Exchange01 and so on. The nested wrappers
 * UIExchangeSelect, UIGroup and UIChara then find those clones by name, fill in captions, icons,
 * counts and messages, and forward Update and Release down the tree. During the Load state the
 * view builds everything, then polls until every icon reports it is set up before going idle. Each
 * exchange button carries a zero-based "group-chara" index that OnExchange parses to pick a
 * pattern id and push the exchange top view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * ユニット交換選択画面ビュー.
 */
public class appHomeUnitExchangeSelectView : sysViewBase
{
	//=========================================================================
	// 列挙型、クラス
	//=========================================================================
	// ユーザーインターフェース制御.
	private class UIExchangeSelect
	{
		//**************************************************
		// 公開プロパティ
		//**************************************************
		public UIGroup[] Groups{ get{ return m_Groups; } }


		//**************************************************
		// 公開メソッド
		//**************************************************
		// コンストラクタ
		public UIExchangeSelect( GameObject root )
		{
			List<UIGroup> groups = new List<UIGroup>();
			// The name is zero-padded to two digits, so index 1 searches "Group01" and index 12
			// searches "Group12".
			GameObject child = GameObjectUtil.FindChildAll( root, "Group"+(1).ToString("00"), true );
			// Groups are found by consecutive numbers and the search stops at the first missing
			// name. For example, with Group01 to Group03 present and no Group04, three groups are
			// found, and any group after a gap is ignored.
			for( int i=1; child!=null; ++i, child=GameObjectUtil.FindChildAll( root, "Group"+(i).ToString("00"), true ) )
			{
				groups.Add( new UIGroup(child) );
			}
			m_Groups = groups.ToArray();
		}

		// 更新
		public void Update()
		{
			// Each group forwards this to its rows, and each row forwards it to its icon, so one
			// call here updates every icon on the screen.
			if( m_Groups!=null && m_Groups.Length>0 ) foreach( UIGroup g in m_Groups ) g.Update();
		}

		// 解放
		public void Release()
		{
			if( m_Groups!=null && m_Groups.Length>0 )
			{
				foreach( UIGroup g in m_Groups ) g.Release();
				m_Groups = null;
			}
		}

		// アイコンのセットアップが完了しているか取得.
		public bool IsIconsSetuped()
		{
			// Returns true only when every group reports all of its icons ready. With zero groups
			// the loop does not run and the result is true.
			for( int i=0; i<m_Groups.Length; ++i )
			{
				if( !m_Groups[i].IsIconsSetuped() ) return( false );
			}
			return( true );
		}


		//**************************************************
		// 非公開変数
		//**************************************************
		private UIGroup[] m_Groups = new UIGroup[0];
	}

	// ユーザーインターフェース制御.
	private class UIGroup
	{
		//**************************************************
		// 公開プロパティ
		//**************************************************
		public UIChara[] Charas{ get{ return m_Charas; } }


		//**************************************************
		// 公開メソッド
		//**************************************************
		// コンストラクタ
		public UIGroup( GameObject root )
		{
			{
				// 見出し.
				GameObject capObj = GameObjectUtil.FindChildAll( root, "Caption", true );
				// The caption is optional. Without it m_Caption stays null and SetCaption does
				// nothing.
				if( capObj!=null ){
					m_Caption = GameObjectUtil.FindChildComponentAll<UILabel>( capObj, "Label", true );
				}
			}

			// キャラ.
			List<UIChara> charas = new List<UIChara>();
			// Rows use the same numbering scheme as groups: Exchange01, Exchange02 and so on,
			// stopping at the first missing number.
			GameObject child = GameObjectUtil.FindChildAll( root, "Exchange"+(1).ToString("00"), true );
			for( int i=1; child!=null; ++i, child=GameObjectUtil.FindChildAll( root, "Exchange"+(i).ToString("00"), true ) )
			{
				charas.Add( new UIChara(child) );
			}
			m_Charas = charas.ToArray();
		}

		// 更新
		public void Update()
		{
			if( m_Charas!=null && m_Charas.Length>0 ) foreach( UIChara c in m_Charas ) c.Update();
		}

		// 解放
		public void Release()
		{
			if( m_Charas!=null && m_Charas.Length>0 )
			{
				foreach( UIChara c in m_Charas ) c.Release();
				m_Charas = null;
			}
		}

		// 見出しテキスト設定.
		public void SetCaption( int value )
		{
			if( m_Caption!=null )
			{
				// The text comes from a message table and has a "<n>" placeholder. With value 30,
				// every "<n>" in the template becomes "30".
				string toString = appMessageParam.GetString( appMessageParam.Category.UI, "Unit", "Exchange", "need" );
				m_Caption.text = toString.Replace( "<n>", value.ToString() );
			}
		}

		// アイコンのセットアップが完了しているか取得.
		public bool IsIconsSetuped()
		{
			for( int i=0; i<m_Charas.Length; ++i )
			{
				if( !m_Charas[i].IsIconSetuped() ) return( false );
			}
			return( true );
		}


		//**************************************************
		// 非公開変数
		//**************************************************
		private UILabel m_Caption = null;
		private UIChara[] m_Charas = new UIChara[0];
	}

	// ユーザーインターフェース制御.
	private class UIChara
	{
		//**************************************************
		// 公開メソッド
		//**************************************************
		// コンストラクタ.
		public UIChara( GameObject root )
		{
			// The icon is built on the row's "Chara" child in LIST mode. Name, Information and Num
			// labels are optional, and their setters check for null.
			m_DataIcon = new appUICharaDataIcon( GameObjectUtil.FindChildAll( root, "Chara", true ), appUICharaDataIcon.IconType.LIST );
			m_Name = GameObjectUtil.FindChildComponentAll<UILabel>( root, "Name", true );
			m_Info = GameObjectUtil.FindChildComponentAll<UILabel>( root, "Information", true );
			m_Num  = GameObjectUtil.FindChildComponentAll<UILabel>( root, "Num", true );

			appUICharaIcon icon = m_DataIcon.charaIcon;
			// Gives the icon the child object names it should drive. The last slot is passed as an
			// empty string.
			if( icon!=null ) icon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
		}

		// 更新.
		public void Update()
		{
			if( m_DataIcon!=null ) m_DataIcon.Update();
		}

		// 解放.
		public void Release()
		{
			if( m_DataIcon!=null )
			{
				m_DataIcon.Release();
				m_DataIcon = null;
			}
		}

		// ID設定.
		public void SetId( int id )
		{
			if( m_DataIcon!=null )
			{
				m_DataIcon.SetCharaParamId( id, true );
			}
		}

		// 名前設定.
		public void SetName( string name )
		{
			if( m_Name!=null )
			{
				m_Name.text = name;
			}
		}

		// 紹介文設定.
		public void SetInfo( string info )
		{
			if( m_Info!=null )
			{
				m_Info.text = info;
			}
		}

		// 数設定.
		public void SetNum( int value )
		{
			if( m_Num!=null )
			{
				m_Num.text = value.ToString();
			}
		}


		// アイコンのセットアップが完了しているか取得.
		public bool IsIconSetuped()
		{
			return( m_DataIcon.isIconSetuped );
		}


		//**************************************************
		// 非公開変数
		//**************************************************
		private appUICharaDataIcon m_DataIcon = null;
		private UILabel m_Name = null;
		private UILabel m_Info = null;
		private UILabel m_Num = null;
	}





	//=========================================================================
	// 列挙型、クラス
	//=========================================================================
	/**
	 * タッチイベント.
	 */
	private enum TouchEvent : int
	{
		/// <summary>
		/// The values serve as indexes into the touch event table. MAX is not an event; Initialize
		/// uses it as the table size.
		/// </summary>
		RETURN = 0,		// 戻る.
		EXCHANGE,		// 交換.
		SHOW_STATUS,	// ステータスを見る.
		MAX
	}


	//=========================================================================
	// メンバ変数
	//=========================================================================
	// 定数.
	private readonly string RESOURCE_PATH = "Prefabs/UI/Unit/Panel_UnitExchangeSelect.prefab";	// ユニット交換選択画面のプレハブパス.

	// 変数.
	private appUIButtonContainer m_BtnContainer;			// ボタン制御.
	private appUiOpenCloseController m_OpenClose;			// 画面の開閉制御.
	private UIExchangeSelect m_UI;


	//=========================================================================
	// メンバ関数
	//=========================================================================
	/**
	 * コンストラクタ.
	 */
	public appHomeUnitExchangeSelectView( string id ) : base( id )
	{
	}

	/**
	 * 初期化.
	 */
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// タッチイベント.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		// Connects each event value to its handler. BindEvent later attaches buttons to these same
		// values.
		touchEvent.SetProcess( 0, TouchEvent.RETURN, OnTouchReturn );
		touchEvent.SetProcess( 0, TouchEvent.EXCHANGE, OnExchange );
		touchEvent.SetProcess( 0, TouchEvent.SHOW_STATUS, OnShowStatus );
	}

	// セットアップ
	private void Setup()
	{
		// The order matters. CreateClone makes and names the Group and Exchange clones, BindEvent
		// finds them by those names to attach buttons, and UIExchangeSelect finds them by the same
		// names to wrap them.
		CreateClone();

		BindEvent();

		m_UI = new UIExchangeSelect( m_BtnContainer.RootObject );

		UIGroup[] groups = m_UI.Groups;
			for( int i=0; i<groups.Length; ++i )
			{
				// UI group i is paired with ExchangeParams[i], because CreateClone made one Group
				// clone per entry in the same order. Row j is likewise paired with Param[j].
				appHomeParams.ExchangeGroup exchangeGroup = appHomeParams.ExchangeParams[i];
				UIGroup group = groups[i];
				// The group's NeedLuckSum is shown through the caption's "<n>" placeholder.
				group.SetCaption( exchangeGroup.NeedLuckSum );

				UIChara[] charas = group.Charas;
				for( int j=0; j<charas.Length; ++j )
				{
					appHomeParams.ExchangeGroup.Params param = exchangeGroup.Param[j];
					UIChara chara = charas[j];
					chara.SetId( param.RewardId );
					chara.SetNum( param.RewardNum );
					chara.SetInfo( param.Message );
				}
			}
	}

	/**
	 * 解放.
	 */
	public override void Release()
	{
		// The wrappers release their icons before the button container drops its reference to the
		// root object.
		base.Release();

		if( m_UI!=null )
		{
			m_UI.Release();
			m_UI = null;
		}

		// ボタン制御.
		if( m_BtnContainer!=null )
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}
	}

	/******************************
	 * クローンを作成
	 ******************************/
	private void CreateClone()
	{
		// Looks up the template by the bare name "Group". If it is missing, nothing is cloned and
		// the name search in UIExchangeSelect finds no groups.
		GameObject group = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Group", true );
		if( group == null ){
			return;
		}

		appHomeParams.ExchangeGroup[] exchangeGroups = appHomeParams.ExchangeParams;
		GameObject[] groups = appUIUtil.DuplicateObject( group, exchangeGroups.Length );
		for( int i=0; i<groups.Length; ++i )
		{
			GameObject ggg = groups[i];
			// The rename to Group01, Group02 and so on is what lets BindEvent and UIExchangeSelect
			// find these clones.
			ggg.name = "Group" + (i + 1).ToString("00");
			// These are temporary offsets by index. The UIGrid repositioning at the end of this
			// method sets the final layout.
			ggg.transform.localPosition = Vector3.right * (float)i;
			ggg.transform.localScale = Vector3.one;
			ggg.transform.localRotation = Quaternion.identity;

			GameObject ex = GameObjectUtil.FindChildAll( ggg, "Exchange", true );
			if( ex == null ){
				continue;
			}

			// Each group gets as many rows as its Param array has entries, taken from that group's
			// own template "Exchange" child.
			GameObject[] exchanges = appUIUtil.DuplicateObject( ex, exchangeGroups[i].Param.Length );
			for( int j=0; j<exchanges.Length; ++j )
			{
				GameObject e = exchanges[j];
				e.name = "Exchange" + (j + 1).ToString("00");
				e.transform.localPosition = Vector3.down * (float)j;
				e.transform.localScale = Vector3.one;
				e.transform.localRotation = Quaternion.identity;
			}
		}

		// 座標等リポジション.
		UIGrid[] grids = m_BtnContainer.RootObject.GetComponentsInChildren<UIGrid>( true );
		// Search includes inactive children, so grids under hidden objects are laid out too.
		foreach( UIGrid grid in grids ) grid.Reposition();
	}

	/**
	 * イベントバインド
	 */
	private void BindEvent()
	{
		// The return button raises TouchEvent.RETURN, which is handled by OnTouchReturn.
		m_BtnContainer.BindButtonToEvent( "Btn_Return", TouchEvent.RETURN, "btnBack", 1.0f );

		// 交換ボタン.
		for( int i=1; GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Group"+(i).ToString("00"), true ) != null; ++i )
		{
			// Uses the same naming walk as UIExchangeSelect, so button bindings line up with the
			// groups and rows it wraps.
			GameObject ggg = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Group"+(i).ToString("00"), true );
			for( int j=1; GameObjectUtil.FindChildAll( ggg, "Exchange"+(j).ToString("00"), true ) != null; ++j )
			{
				// 項目ボタン.
				UIButton button = GameObjectUtil.FindChildAll( ggg, "Exchange"+(j).ToString("00"), true ).GetComponent<UIButton>();
				if( button != null )
				{
					// Tapping the row itself also raises EXCHANGE.
					UIButtonViewMessage message = m_BtnContainer.BindButtonToEvent( button, TouchEvent.EXCHANGE, "btnNext", 1.0f );
					if( message != null )
					{
						// The index is zero-based, so Group02 / Exchange03 stores "1-2", which
						// matches the ExchangeParams and Param indexes that OnExchange looks up.
						message.values.SetField( "index", (i-1).ToString()+"-"+(j-1).ToString() );
					}
				}

				// 交換ボタン.
				button = GameObjectUtil.FindChildComponentAll<UIButton>( GameObjectUtil.FindChildAll( ggg, "Exchange"+(j).ToString("00"), true ) , "Btn_Exchange", true );
				// The row's Btn_Exchange child is bound with the same index, so it and the row
				// lead to the same entry.
				if( button != null )
				{
					UIButtonViewMessage message = m_BtnContainer.BindButtonToEvent( button, TouchEvent.EXCHANGE, "btnNext", 1.0f );
					if( message != null )
					{
						message.values.SetField( "index", (i-1).ToString()+"-"+(j-1).ToString() );
					}
				}
			}
		}
	}

	// 更新.
	public override void Update()
	{
		base.Update();

		if( m_UI != null ) m_UI.Update();
	}

	/**
	 * 状態[Load]開始.
	 */
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// The prefab request is stored under this view's id, and StateLoad_Main reads it back
		// under the same key.
		m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, RESOURCE_PATH, null ) );
	}

	/**
	 * 状態[Load]実行中.
	 */
	protected override void StateLoad_Main( sysStateMachine state )
	{
		// proc runs as a small sequence. Step 0 waits for the asset and builds the UI. Step 10
		// waits for the icons. Step 100 matches no case, so nothing more runs here after idle is
		// requested.
		switch( state.proc )
		{
		case 0:
			if( m_Requests.IsLoaded() == true ) {
				sysAssetLoader.RequestInfo info = m_Requests.Get( GetId() );
				if( info != null ){
					// ボタンコンテナ設定.
					m_BtnContainer = appUIUtil.SetupButtonContainer( info, GetId() );

					// 開閉制御.
					m_OpenClose = new appUiOpenCloseController();
					// Needs the root from SetupButtonContainer, so m_BtnContainer must be assigned
					// first. Setup also depends on m_BtnContainer.
					m_OpenClose.Initialize( m_BtnContainer.RootObject );

					Setup();

					// 非アクティブにしておく.
					m_BtnContainer.RootObject.SetActive( false );
				}
				// Moves to the icon wait even when no request info came back.
				state.proc = 10;
			}
			break;
		case 10:
			m_UI.Update();
			// Icons can finish setting up over later frames, so this keeps updating them until all
			// are ready before the view goes idle.
			if( m_UI.IsIconsSetuped() == true ){
				state.RequestState( "idle" );
				state.proc = 100;
			}
			break;
		}
	}

	/**
	 * 状態[Load]終了.
	 */
	protected override void StateLoad_End( sysStateMachine state )
	{
	}


	/**
	 * 状態[Open]開始.
	 */
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// アクティブにする.
		m_BtnContainer.RootObject.SetActive( true );
		// Begins the open transition; StateOpen_Main polls IsOpened each frame and moves to "main"
		// once it is done.
		m_OpenClose.Open();
	}

	/**
	 * 状態[Open]待機.
	 */
	protected override void StateOpen_Main( sysStateMachine state )
	{
		if( m_OpenClose.IsOpened == true ){
			state.RequestState( "main" );
		}
	}

	/**
	 * 状態[Open]終了.
	 */
	protected override void StateOpen_End( sysStateMachine state )
	{
		// Marks the open transition as finished. The flag is declared outside this class.
		m_OpenEnd = true;
	}


	/**
	 * 状態[Close]開始.
	 */
	protected override void StateClose_Begin( sysStateMachine state )
	{
		// StateClose_Main polls IsClosed; the root is hidden only in StateClose_End, after the
		// close transition is done.
		m_OpenClose.Close();
	}

	/**
	 * 状態[Close]待機.
	 */
	protected override void StateClose_Main( sysStateMachine state )
	{
		if( m_OpenClose.IsClosed == true ){
			state.RequestState( "idle" );
		}
	}

	/**
	 * 状態[Close]終了.
	 */
	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;

		// 非アクティブにする.
		m_BtnContainer.RootObject.SetActive( false );
	}
	
	// 交換へ.
	private bool OnExchange( sysEventController.Message msg )
	{
		sysValue index;
		if( !msg.valueList.TryGetField( "index", out index ) )
		{
			return false;
		}

		string id = index.v_string;
		// For example "1-2" splits into "1" and "2", which become group 1 and chara 2.
		string[] parts = id.Split( '-' );

		int group = int.Parse( parts[0] );
		int chara = int.Parse( parts[1] );

		// Stops if the group index is outside the current ExchangeParams. The next check does the
		// same for the chara index within that group's Param array.
		if( group < 0 || group >= appHomeParams.ExchangeParams.Length )
		{
			return false;
		}

		appHomeParams.ExchangeGroup exchangeGroup = appHomeParams.ExchangeParams[group];

		if( exchangeGroup == null || chara < 0 || chara >= exchangeGroup.Param.Length )
		{
			return false;
		}

		appHomeParams.ExchangeGroup.Params param = exchangeGroup.Param[chara];

		// パターンIDを渡して交換画面へ.
		appHomeUnitExchangeTopView topView = new appHomeUnitExchangeTopView("exchangeTop");
		topView.SetPatternId( param.PatternId );
		// The new top view is handed to the view controller under its own id "exchangeTop", with
		// the pattern id already set.
		viewController.ClosePush( topView.GetId(), topView );

		// Every path through this handler returns false, whether or not the exchange view was
		// pushed.
		return false;
	}

	/**
	 * ステータスを見る.
	 */
	private bool OnShowStatus( sysEventController.Message msg )
	{
		return false;
	}
}

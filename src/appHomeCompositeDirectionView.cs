/*
 * Plays the home-screen presentation after units are combined. It loads a panel prefab, spawns the
 * resulting character from saved data, and then branches by DirectionType into one of three chains
 * registered with the state machine in Initialize: the material-gather sequence, the luck-max
 * sequence or the luck-ultimate sequence. The composite chain can hand over to a luck chain
 * through compositeClose. Each chain ends on a touch, which calls the m_OnEnd callback and
 * returns, or first starts a leader-action tutorial. SetMaterials and SetOnEnd must be called
 * before loading finishes, because CompornentSetup reads m_Materials while the prefab is being set
 * up.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// View whose whole flow is driven by sysViewBase states. The first constructor is for composite
/// runs with result flags, and the second runs a luck sequence on its own.
/// </summary>
public class appHomeCompositeDirectionView : sysViewBase
{
	//===========================================================================
	// Const
	//===========================================================================
	public enum DirectionType
	{
		/// <summary>
		/// COMPOSITE plays the material gather first. LUCK_MAX and LUCK_ULTIMATE start directly in
		/// their own open states, and SetupObject hides the material icons for them.
		/// </summary>
		COMPOSITE,
		LUCK_MAX,
		LUCK_ULTIMATE,
	}

	/// <summary>
	/// Tween group numbers looked up in each panel's NGUITweenList. TWEEN_GATHER is the group each
	/// material node plays toward the character.
	/// </summary>
	private const int TWEEN_GATHER					= 10;
	private const int TWEEN_RESULT_OPEN				= 20;
	private const int TWEEN_RESULT_CLOSE			= 47;
	private const int TWEEN_LUCK_MAX_DIRECTION_OPEN	= 45;
	private const int TWEEN_LUCK_MAX_DIRECTION_CLOSE= 1;
	private const int TWEEN_LUCK_MAX_TUTORIAL_OPEN	= 46;
	private const int TWEEN_LUCK_MAX_TUTORIAL_CLOSE	= 1;
	private const int TWEEN_LUCK_ULTIMATE_DIRECTION_OPEN	= 40;
	private const int TWEEN_LUCK_ULTIMATE_DIRECTION_WORD	= 41;
	private const int TWEEN_LUCK_ULTIMATE_DIRECTION_CLOSE	= 1;

	/// <summary>
	/// Loaded in StateLoad_Begin. MODEL_PIVOT names the field in the chara manager's value list
	/// that the model is parented under.
	/// </summary>
	private readonly string PREFAB_PATH = "Prefabs/UI/Unit/Panel_CompositeDirection.prefab";
	private readonly string MODEL_PIVOT = "COMPOSITE_ROOT";

	//===========================================================================
	// Class
	//===========================================================================
	private class UIItem
	{
		private GameObject m_Root = null;
		private appUICharaDataIcon m_CharIcon = null;
		private appUIItemIcon m_ItemIcon = null;
		/// <summary>
		/// m_IsStart is set by Start(). m_IsEnd is set only after the started gather group has
		/// become disabled, which means it finished.
		/// </summary>
		private bool m_IsStart = false;
		private bool m_IsEnd = false;
		private NGUITweenList m_Tweens = null;
		private NGUITweenList.Group m_CachGroup = null;

		/// <summary>
		/// Wraps one NodeNN object. Both a character icon and an item icon are built, and
		/// SetCharaId or SetItemId later hides whichever one is not used.
		/// </summary>
		public UIItem(GameObject root)
		{
			m_Root = root;
			m_CharIcon = new appUICharaDataIcon( GameObjectUtil.FindChildAll( root, "Chara", true ), appUICharaDataIcon.IconType.LIST );
			if(m_CharIcon != null)
			{
				appUICharaIcon chara = m_CharIcon.charaIcon;
				if(chara != null)
				{
					chara.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG");
				}
			}

			m_ItemIcon = new appUIItemIcon( GameObjectUtil.FindChildAll( root, "Item", true ) );
			if(m_ItemIcon != null)
			{
				m_ItemIcon.SetMainSprite( "Sprite" );
			}

			m_Tweens = new NGUITweenList();
			m_Tweens.Initialize(root, true);
			if( m_Tweens != null )
			{
				// The gather group is cached so that Update can poll it and SetTweenFinishDelegate
				// can hook into it.
				m_CachGroup = m_Tweens.GetGroup( appHomeCompositeDirectionView.TWEEN_GATHER );
			}
		}

		public bool IsActive
		{
			// A missing root counts as inactive, so StateCompositeMain_Main ignores such an item.
			get{ return (m_Root != null) ? m_Root.activeSelf : false; }
		}

		public bool IsStart
		{
			get{ return m_IsStart; }
		}

		public bool IsEnd
		{
			get{ return m_IsEnd; }
		}

		public void SetTweenFinishDelegate( EventDelegate eventDelegate )
		{
			if( m_Tweens != null && m_CachGroup != null && eventDelegate != null )
			{
				// The callback goes on the group's first tween only, so it fires once per item
				// when that tween finishes.
				m_CachGroup.tweens[0].AddOnFinished( eventDelegate );
			}
		}

		public void Update()
		{
			if(m_CharIcon != null)
			{
				m_CharIcon.Update();
			}

			// Polled every frame: once the item has been started and its gather group is disabled,
			// the root is hidden and IsEnd turns true.
			if(m_IsStart == true && m_CachGroup != null && m_CachGroup.IsDisable() == true)
			{
				OnTweenEnd();
			}
		}

		public void Deactivate()
		{
			if(m_Root != null)
			{
				m_Root.SetActive( false );
			}
		}

		/// <summary>
		/// Shows the character icon and hides the item icon. SetItemId does the reverse.
		/// </summary>
		public void SetCharaId( int id )
		{
			if(m_CharIcon != null)
			{
				m_CharIcon.SetCharaParamId( id );
			}
			if(m_ItemIcon != null)
			{
				m_ItemIcon.Deactivate();
			}
		}

		public void SetItemId( int id )
		{
			if(m_ItemIcon != null)
			{
				m_ItemIcon.SetId( id );
			}
			if(m_CharIcon != null)
			{
				m_CharIcon.Deactivate();
			}
		}

		/// <summary>
		/// Only after this call can Update report the end, because m_IsStart gates the check.
		/// </summary>
		public void Start()
		{
			if( m_CachGroup != null )
			{
				m_CachGroup.Play( true );
			}

			m_IsStart = true;
		}

		private void OnTweenEnd()
		{
			Deactivate();

			m_IsEnd = true;
		}
	}

	/// <summary>
	/// One entry per material slot. Entry j fills node j+1, so index 0 goes to Node01.
	/// </summary>
	public class MaterialParam
	{
		public enum Type
		{
			CHARA,
			ITEM,
		}

		public int		id;
		public Type		type;

		public MaterialParam()
		{
		}
	}

	//===========================================================================
	// Field
	//===========================================================================
	// ボタン
	private appUIButtonContainer				m_BtnContainer = null;
	// オープン・クローズ
	private appUiOpenCloseController			m_OpenClose = null;

	// データID
	private long								m_DataId = 0L;
	// チャラデータ
	private appNetworkElement.DataChara			m_CharaData = new appNetworkElement.DataChara();
	// グレートサクセスかどうか
	private bool								m_IsGreatSuccess = false;
	// ラック最大で合成されたかどうか
	private bool								m_IsBeLuckMax = false;
	// ラック至高で合成されたかどうか
	private bool								m_IsBeLuckUltimate = false;
	// 合成演出かそれ以外かの切り分け
	private DirectionType						m_Type = DirectionType.COMPOSITE;
	// リーダーアクションチュートリアルID
	private long								m_LeaderActionTutorialId = 0L;
	// 汎用オープンクローズ(リザルト)
	private appUiOpenCloseController			m_ResultOpenClose = null;
	// 汎用オープンクローズ(ラック最大)
	private appUiOpenCloseController			m_LuckMaxOpenClose = null;
	// 汎用オープンクローズ(ラック最大チュートリアル)
	private appUiOpenCloseController			m_LuckMaxTutorialOpenClose = null;
	// 汎用オープンクローズ(ラック至高)
	private appUiOpenCloseController			m_LuckUltimateOpenClose = null;

	// 紙吹雪エフェクト
	private sysEffect							m_PaperStorm = null;
	// 花弁エフェクト
	private sysEffect							m_FlowerDrift = null;

	// エフェクト生成フラグ
	private bool								m_IsCreatedEffect = false;
	// 再生フラグ
	private bool								m_IsPlayedSE = false;

	// キャラクタ
	private appHomeChara						m_Chara = null;
	// 影
	private GameObject							m_Shadow = null;
	// キャラクタのスケール情報
	private Vector3								m_CharaScale = Vector3.one;
	// キャラクタのスケールレート
	private float								m_ScaleRate = 1.0f;
	/// <summary>
	/// True eases the scale back toward 1. False shrinks it toward 0.9 until it reaches 0.93, then
	/// flips back to true.
	/// </summary>
	private bool								m_ScaleUp = true;

	// 合成されるインゲームガチャキャラの情報
	private UIItem[]							m_Items = new UIItem[]{};
	// 素材となるキャラ・アイテムの情報
	private MaterialParam[]						m_Materials = new MaterialParam[]{};

	// 終わり引数
	private System.Action						m_OnEnd = null;

	//===========================================================================
	// Method
	//===========================================================================
	public appHomeCompositeDirectionView(string id, long dataId, bool isGreatSuccess, bool isBeLuckMax, bool isBeLuckUltimate) : base(id)
	{
		// Both luck flags may be true here. StateCompositeWait_Main then routes through
		// compositeClose, and luck-ultimate is preferred over luck-max.
		m_DataId = dataId;
		m_IsGreatSuccess = isGreatSuccess;
		m_IsBeLuckMax = isBeLuckMax;
		m_IsBeLuckUltimate = isBeLuckUltimate;
		m_Type = DirectionType.COMPOSITE;
	}

	public appHomeCompositeDirectionView(string id, long dataId, DirectionType type) : base(id)
	{
		m_DataId = dataId;
		m_IsGreatSuccess = false;
		// The flags follow from the type, so passing COMPOSITE here gives a plain result with
		// neither luck branch.
		m_IsBeLuckMax = (type == DirectionType.LUCK_MAX);
		m_IsBeLuckUltimate = (type == DirectionType.LUCK_ULTIMATE);
		m_Type = type;
	}

	//---------------------------------------------------------------------------
	/*!
	@brief		初期化
	@param[in]	
	@return		なし
	*/
	//---------------------------------------------------------------------------
	public override void Initialize(sysViewController controller)
	{
		// 親のController設定も
		base.Initialize(controller);

		// Each entry is a name plus begin, main and optional end handlers, and a null begin means
		// only main runs. Chains: compositeOpen→compositeMain→compositeWait(→compositeClose→luck
		// branch), luckMaxOpen→luckMaxAmong→luckMaxMain→luckMaxWait(→luckMaxTutorial*),
		// luckUltimateOpen→luckUltimateWord→luckUltimateWait, any of which may end in
		// leaderActionTutorial.
		m_State.AddState("charaLoad",				StateCharaLoad_Begin,				StateCharaLoad_Main);
		m_State.AddState("compositeOpen",			StateCompositeOpen_Begin,			StateCompositeOpen_Main,			StateCompositeOpen_End);
		m_State.AddState("compositeMain",			StateCompositeMain_Begin,			StateCompositeMain_Main);
		m_State.AddState("compositeClose",			StateCompositeClose_Begin,			StateCompositeClose_Main);
		m_State.AddState("compositeWait",			StateCompositeWait_Begin,			StateCompositeWait_Main);
		m_State.AddState("luckMaxOpen",				StateLuckMaxOpen_Begin,				StateLuckMaxOpen_Main,				StateLuckMaxOpen_End);
		m_State.AddState("luckMaxAmong",			null,								StateLuckMaxAmong_Main);
		m_State.AddState("luckMaxMain",				StateLuckMaxMain_Begin,				StateLuckMaxMain_Main);
		m_State.AddState("luckMaxWait",				null,								StateLuckMaxWait_Main);
		m_State.AddState("luckMaxTutorialOpen",		StateLuckMaxTutorialOpen_Begin,		StateLuckMaxTutorialOpen_Main);
		m_State.AddState("luckMaxTutorialMain",		null,								StateLuckMaxTutorialMain_Main);
		m_State.AddState("luckMaxTutorialWait",		StateLuckMaxTutorialWait_Begin,		StateLuckMaxTutorialWait_Main);
		m_State.AddState("leaderActionTutorial",	StateLeaderActionTutorial_Begin,	StateLeaderActionTutorial_Main);
		m_State.AddState("luckUltimateOpen",		StateLuckUltimateOpen_Begin,		StateLuckUltimateOpen_Main);
		m_State.AddState("luckUltimateWord",		StateLuckUltimateWord_Begin,		StateLuckUltimateWord_Main,			StateLuckUltimateWord_End);
		m_State.AddState("luckUltimateWait",		null,								StateLuckUltimateWait_Main);

		// Release unloads the atlas under a name built the same way, so the two must stay
		// identical.
		string suffix = "_ja";
		appUIAtlasContainer.instance.AtlasLoad( "atlas_word" + suffix, true );
	}

	/*
	 *	UIのボタンを設定する
	 */
	private void SetupButton()
	{
		// Needs m_BtnContainer, so it can run only after StateLoad_End has built the container.
		CompornentSetup( m_BtnContainer.RootObject );

		BindEvents();
	}

	private void CompornentSetup( GameObject root )
	{
		List<UIItem> itemList = new List<UIItem>();

		// Scans Node01, Node02 and so on, and stops at the first missing number. With Node01 and
		// Node03 present but no Node02, only one item is found.
		int i = 1;
		GameObject obj = GameObjectUtil.FindChildAll( root, "Node" + i.ToString("00"), true );
		while(obj != null)
		{
			itemList.Add( new UIItem(obj) );
			obj = GameObjectUtil.FindChildAll( root, "Node" + (++i).ToString("00"), true );
		}
		m_Items = itemList.ToArray();

		// Item j gets material j. Nodes beyond the material count are hidden, and materials beyond
		// the node count are ignored. m_Materials must be non-null here; it starts as an empty
		// array.
		for(int j=0;m_Items != null && j<m_Items.Length;j++)
		{
			if(j < m_Materials.Length)
			{
				switch( m_Materials[j].type )
				{
				case MaterialParam.Type.CHARA:
					m_Items[j].SetCharaId( m_Materials[j].id );
					break;

				case MaterialParam.Type.ITEM:
					m_Items[j].SetItemId( m_Materials[j].id );
					break;
				}
			}
			else
			{
				m_Items[j].Deactivate();
			}
		}

		obj = GameObjectUtil.FindChildAll( root, "Str", true );
		if(obj != null)
		{
			TweenRotation[] tweenRoitations = obj.GetComponentsInChildren<TweenRotation>( true );
			if( tweenRoitations != null )
			{
				foreach( TweenRotation tween in tweenRoitations )
				{
					// Every rotation tween under Str, including inactive ones, plays the same
					// letter sound when it finishes.
					tween.SetOnFinished( ()=>	{ appSoundManager.instance.PlaySE( "sUnkyokuMoji", 1.0f ); } );
				}
			}
		}

		GameObject strObj = GameObjectUtil.FindChildAll( root, "strObj", true );
		if(strObj != null)
		{
			// The five named letter objects each get the same sound on their scale tween's finish.
			// Names that are not found are skipped.
			string[] names = new string[]{"un", "kyuu", "kyoku", "tatu", "sei"};
			for(int j=0;j<names.Length;j++)
			{
				TweenScale tweenScale = GameObjectUtil.FindChildComponentAll<TweenScale>( strObj, "str_"+names[j], true );
				if(tweenScale != null)
				{
					tweenScale.SetOnFinished( delegate {
						appSoundManager.instance.PlaySE( "sUnkyokuMoji", 1.0f );
					});
				}
			}
		}
	}

	private void BindEvents()
	{
	}

	private void SetupObject()
	{
		bool flag = true;

		GameObject result = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Result", true );
		if(result != null)
		{
			GameObject success = GameObjectUtil.FindChildAll( result, "Success", true );
			if(success != null)
			{
				// Exactly one of Success or GreatSuccess is shown. The comparison with flag is the
				// same as m_IsGreatSuccess itself.
				success.SetActive( !m_IsGreatSuccess );
			}
			success = GameObjectUtil.FindChildAll( result, "GreatSuccess", true );
			if(success != null)
			{
				success.SetActive( m_IsGreatSuccess == flag );
			}
		}

		// リザルト
		m_ResultOpenClose = new appUiOpenCloseController();
		// Each panel's controller is built here, and its open group is reset so it sits at its
		// start pose until a state calls Open with that group.
		m_ResultOpenClose.Initialize( GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Result", true ), flag );
		NGUITweenList.Group group = m_ResultOpenClose.TweenList.GetGroup( TWEEN_RESULT_OPEN );
		if(group != null)
		{
			group.Reset();
		}

		// ラック最大
		m_LuckMaxOpenClose = new appUiOpenCloseController();
		m_LuckMaxOpenClose.Initialize( GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "LuckExtremity", true ), flag );
		group = m_LuckMaxOpenClose.TweenList.GetGroup( TWEEN_LUCK_MAX_DIRECTION_OPEN );
		if(group != null)
		{
			group.Reset();
		}

		// ラック最大チュートリアル
		m_LuckMaxTutorialOpenClose = new appUiOpenCloseController();
		m_LuckMaxTutorialOpenClose.Initialize( GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "LuckTutorial", true ), flag );
		group = m_LuckMaxTutorialOpenClose.TweenList.GetGroup( TWEEN_LUCK_MAX_TUTORIAL_OPEN );
		if(group != null)
		{
			group.Reset();
		}

		// ラック至高
		m_LuckUltimateOpenClose = new appUiOpenCloseController();
		m_LuckUltimateOpenClose.Initialize( GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "LuckUltimate", true ), flag );
		group = m_LuckUltimateOpenClose.TweenList.GetGroup( TWEEN_LUCK_ULTIMATE_DIRECTION_OPEN );
		if(group != null)
		{
			group.Reset();
		}
		// The luck-ultimate panel has a second group, the word tween, which is reset here and
		// played later by StateLuckUltimateWord_Begin.
		group = m_LuckUltimateOpenClose.TweenList.GetGroup( TWEEN_LUCK_ULTIMATE_DIRECTION_WORD );
		if(group != null)
		{
			group.Reset();
		}

		// Luck-only runs have no materials to gather, so the icon area is hidden.
		if(m_Type == DirectionType.LUCK_MAX || m_Type == DirectionType.LUCK_ULTIMATE)
		{
			// アイコンを非表示
			GameObject icons = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Icons", true );
			if(icons != null)
			{
				icons.SetActive( false );
			}
		}

		// Panels for luck results that did not happen are hidden. Their controllers are still
		// initialized above.
		if(!m_IsBeLuckMax)
		{
			GameObject obj = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "LuckExtremity", true );
			if(obj != null)
			{
				obj.SetActive( false );
			}
		}

		if(!m_IsBeLuckUltimate)
		{
			GameObject obj = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "LuckUltimate", true );
			if(obj != null)
			{
				obj.SetActive( false );
			}
		}

		// 影
		GameObject bgRoot = GameObject.Find( "bg_staging_main" );
		if(bgRoot != null)
		{
			// The shadow lives in a scene object found by name. It stays hidden until a branch
			// shows the character, and Release hides it again.
			m_Shadow = GameObjectUtil.FindChild( bgRoot, "Shadow" );
			if(m_Shadow != null)
			{
				m_Shadow.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Item polling and the scale pulse run only for COMPOSITE, so luck runs keep the model at its
	/// current scale.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if( m_Type == DirectionType.COMPOSITE )
		{
			for(int i=0;m_Items != null && i<m_Items.Length;i++)
			{
				m_Items[i].Update();
			}

			UpdateCharaScale();
		}
	}

	/// <summary>
	/// Example: rate 1, then CharaSmallScale is called. Frame 1 gives Lerp(1,0.9,0.5)=0.95, which
	/// is above 0.93. Frame 2 gives 0.925, which is at most 0.93, so m_ScaleUp flips. The next
	/// frames give 0.9475, then 0.963 and so on toward 1. Vector3.Lerp from zero to one makes a
	/// uniform scale equal to the rate.
	/// </summary>
	private void UpdateCharaScale()
	{
		if(m_ScaleUp == true)
		{
			m_ScaleRate = Mathf.Lerp( m_ScaleRate, 1.0f, 0.3f );
		}
		else
		{
			m_ScaleRate = Mathf.Lerp( m_ScaleRate, 0.9f, 0.5f );
		}
		m_CharaScale = Vector3.Lerp( Vector3.zero, Vector3.one, m_ScaleRate );

		if(m_ScaleUp == false && m_CharaScale.x <= 0.93f)
		{
			m_ScaleUp = true;
		}

		if(m_Chara != null)
		{
			m_Chara.SetScl( m_CharaScale );
		}
	}

	private void CharaSmallScale()
	{
		m_ScaleUp = false;
	}

	/// <summary>
	/// Order matters here: the container is released, the model is released and destroyed, the
	/// shadow is hidden, the home characters that StateLoad_Begin hid are shown again, and the
	/// atlas from Initialize is unloaded before the base release.
	/// </summary>
	public override void Release()
	{
		// ボタンの解放
		if ( null != m_BtnContainer )
		{
			// 破棄
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		if(m_Chara != null)
		{
			m_Chara.Release();
			GameObject.DestroyImmediate( m_Chara.gameObject );
			m_Chara = null;
		}

		if(m_Shadow != null)
		{
			m_Shadow.SetActive( false );
		}

		if( appHomeCharaManager.HasInstance )
		{
			appHomeCharaManager.instance.SetDisp( true );
		}

		// アトラスの解放
		string suffix = "_ja";
		appUIAtlasContainer.instance.Unload( "atlas_word" + suffix );

		base.Release();
	}

	/*************************************
	 *	ステート群
	 *************************************/
	// 読み込み
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// The request is keyed by the view id, and StateLoad_End reads it back with the same key.
		m_Requests.Add( GetId(),appAsset.loader.LoadBuiltin( true, PREFAB_PATH ) );

		// The home background, the common menu and the home characters are hidden for the
		// presentation. StateClose_Begin and Release restore them.
		appHomeMainView homeMainView = appHomeMainView.GetHomeMainView();
		if(homeMainView != null)
		{
			homeMainView.SetBackgroundActive( false );
		}

		appCommonMenuView menuView = appCommonMenuView.GetCommonMenuView();
		if(menuView != null)
		{
			menuView.CloseUI();
			menuView.SetHomeDirectionBg();
		}

		if( appHomeCharaManager.HasInstance )
		{
			appHomeCharaManager.instance.SetDisp( false );
		}
	}
	protected override void StateLoad_Main( sysStateMachine state )
	{
		// The character load starts only after the prefab is in, so the UI exists before the model
		// is placed.
		if( m_Requests.IsLoaded() )
		{
			state.RequestState( "charaLoad" );
		}
	}
	protected override void StateLoad_End( sysStateMachine state )
	{
		sysAssetLoader.RequestInfo info = m_Requests.Get( GetId() );
		if( null != info )
		{
			m_BtnContainer = appUIUtil.SetupButtonContainer( info, GetId() );

			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );
			// Group 0 of the main panel is rewound, sampled at its start and disabled, so the
			// panel stays in its closed pose until StateCompositeOpen_Begin opens it.
			NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup( 0 );
			if( group != null && group.tweens != null )
			{
				foreach(UITweener tween in group.tweens)
				{
					tween.ResetToBeginning();
					tween.Sample( 0.0f, false );
					tween.enabled = false;
				}
			}
		}

		// SetupButton must run before SetupObject because the material nodes are built there. Both
		// read the container created above.
		SetupButton();
		SetupObject();
	}

	// チャラロード
	private void StateCharaLoad_Begin( sysStateMachine state )
	{
		appNetworkElement.DataChara charaData;
		// If no saved data exists for m_DataId, the view pops itself and no further state is
		// requested.
		if(appPlayerPrefs.TryGetCharaData( m_DataId, out charaData ) != true)
		{
			// キャラデータがない場合も戻る
			viewController.Pop();
			return;
		}
		m_CharaData = charaData;

		GameObject heel = appHomeCharaManager.instance.valueList.GetFieldGameObject( MODEL_PIVOT );

		// The level is passed as an int and the character id as a string. A null result also pops
		// the view.
		m_Chara = appHomeCharaManager.instance.Create( (int)m_CharaData.level, m_CharaData.char_id.ToString(), this );
		if(m_Chara == null)
		{
			viewController.Pop();
			return;
		}
		// The model is parented under the pivot, hidden and parked 1000 units below until a branch
		// aligns its feet and shows it.
		m_Chara.gameObject.transform.parent = heel.transform;
		m_Chara.SetDisp( false );
		m_Chara.SetPosImmediate( Vector3.down * 1000.0f );
	}
	private void StateCharaLoad_Main( sysStateMachine state )
	{
		// Waits until the model reports it is valid before handing back to the base idle state.
		if(m_Chara != null && m_Chara.isValid == true)
		{
			state.RequestState( "idle" );
		}
	}

	// 開く
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// The branch is picked by m_Type. A value outside the three cases would request an empty
		// state name.
		string request = string.Empty;
		switch( m_Type )
		{
		case DirectionType.COMPOSITE:
			request = "compositeOpen";
			break;

		case DirectionType.LUCK_MAX:
			request = "luckMaxOpen";
			break;

		case DirectionType.LUCK_ULTIMATE:
			request = "luckUltimateOpen";
			break;
		}
		state.RequestState( request );
	}
	protected override void StateOpen_Main( sysStateMachine state )
	{
	}
	protected override void StateOpen_End( sysStateMachine state )
	{
	}
	// 表示中
	protected override void StateMain_Begin( sysStateMachine state )
	{
	}
	protected override void StateMain_Main( sysStateMachine state )
	{
	}
	protected override void StateMain_End( sysStateMachine state )
	{
	}

	// 閉じる
	protected override void StateClose_Begin( sysStateMachine state )
	{
		// Undoes what StateLoad_Begin changed, and stops any effects the luck branches created.
		m_OpenClose.Close();

		appHomeMainView homeMainView = appHomeMainView.GetHomeMainView();
		if(homeMainView != null)
		{
			homeMainView.SetBackgroundActive( true );
		}

		appCommonMenuView menuView = appCommonMenuView.GetCommonMenuView();
		if(menuView != null)
		{
			menuView.OpenUI();
		}

		if( m_PaperStorm != null )
		{
			m_PaperStorm.Stop();
		}

		if( m_FlowerDrift != null )
		{
			m_FlowerDrift.Stop();
		}
	}
	protected override void StateClose_Main( sysStateMachine state )
	{
		// Leaves only after the panel has closed and either there is no home view or its back
		// layer has opened.
		if( m_OpenClose.IsClosed )
		{
			appHomeMainView view = appHomeMainView.GetHomeMainView();
			if( view == null || view.isBackOpened )
			{
				state.RequestState( "idle" );
			}
		}
	}
	protected override void StateClose_End( sysStateMachine state )
	{
		appCommonMenuView menuView = appCommonMenuView.GetCommonMenuView();
		if(menuView != null)
		{
			menuView.SetHomeMainBg();
		}

		// The background switch and m_CloseEnd happen as this state is left.
		m_CloseEnd = true;
	}

	// 合成演出
	private void StateCompositeOpen_Begin( sysStateMachine state )
	{
		m_OpenClose.Open();
	}
	private void StateCompositeOpen_Main( sysStateMachine state )
	{
		if( m_OpenClose.IsOpened )
		{
			state.RequestState( "compositeMain" );
		}
	}
	private void StateCompositeOpen_End( sysStateMachine state )
	{
		// Marks the open as finished when leaving compositeOpen.
		m_OpenEnd = true;
	}

	private void StateCompositeMain_Begin( sysStateMachine state )
	{
		if(m_Items == null)
		{
			viewController.Pop();
			return;
		}
		if(m_Chara != null)
		{
			// 足元を合わせる
			float r = m_Chara.GetBodyRadius();
			m_Chara.SetPosImmediate( Vector3.down * r );
			m_Chara.SetDisp( true );
			m_Chara.PlayAnim( appCharaAnim.NUT );
		}
		if(m_Shadow != null)
		{
			m_Shadow.SetActive( true );
		}

		for(int i=0;m_Items != null && i<m_Items.Length;i++)
		{
			m_Items[i].Start();
			// Each item's finish spawns a light at the character, triggers one scale dip through
			// CharaSmallScale and plays the merge sound, so three items give three pulses.
			m_Items[i].SetTweenFinishDelegate( new EventDelegate( ()=>{
				appUiEffectFactory.Create( "UI_compound_light", m_Chara.transform.position );

				CharaSmallScale();

				appSoundManager.instance.PlaySE( "strgthTogether" );
			} ) );
		}

		// Played once when the gather starts, before any item finishes.
		appSoundManager.instance.PlaySE( "strgthMaterial" );
	}

	private void StateCompositeMain_Main( sysStateMachine state )
	{
		bool flag = true;
		bool endFlag = true;
		for(int i=0;m_Items != null && i<m_Items.Length;i++)
		{
			// Finished items hide their roots, so they drop out of this check. Once no active item
			// is left unfinished, endFlag stays true. With zero active items, for example when
			// every node was hidden for lack of materials, the state moves on at once.
			if( m_Items[i].IsActive == flag )
			{
				endFlag &= ( m_Items[i].IsEnd == flag );
			}
		}

		if( endFlag == flag )
		{
			state.RequestState( "compositeWait" );
		}
	}

	// 合成演出 - (ラックマックス or ラックアルティメットの時に見せるかもしれない)
	private void StateCompositeClose_Begin( sysStateMachine state )
	{
		// Closing the result panel with TWEEN_RESULT_CLOSE makes room for the luck panel that
		// follows.
		m_ResultOpenClose.Close( TWEEN_RESULT_CLOSE );
	}

	private void StateCompositeClose_Main( sysStateMachine state )
	{
		if( m_ResultOpenClose.IsClosed == true )
		{
			string request = string.Empty;

			// Luck-ultimate wins when both flags are set. This state is entered only when at least
			// one flag is set, from StateCompositeWait_Main.
			if( m_IsBeLuckUltimate == true )
			{
				request = "luckUltimateOpen";
			}
			else if( m_IsBeLuckMax == true )
			{
				request = "luckMaxOpen";
			}

			state.RequestState( request );
		}
	}

	// 合成演出 - 合成結果 - 表示
	private void StateCompositeWait_Begin( sysStateMachine state )
	{
		if(m_Chara != null)
		{
			// The roar and the opening of the result panel start together.
			m_Chara.PlayAnim( appCharaAnim.ROAR );
		}

		if(m_ResultOpenClose != null)
		{
			m_ResultOpenClose.Open( TWEEN_RESULT_OPEN );
		}
	}
	private void StateCompositeWait_Main( sysStateMachine state )
	{
		// Touches are ignored until the roar animation ends.
		if(m_Chara != null && m_Chara.IsAnimEnd() == false)
		{
			return;
		}

		if(sysInputManager.IsTouch() == true)
		{
			// Luck branches take priority. Otherwise the tutorial check stores the id in
			// m_LeaderActionTutorialId for StateLeaderActionTutorial_Begin, and if no tutorial is
			// due the view returns.
			if(m_IsBeLuckMax == true || m_IsBeLuckUltimate == true)
			{
				state.RequestState( "compositeClose" );
			}
			else if( IsDispLeaderActionTutorial( out m_LeaderActionTutorialId ) == true )
			{
				state.RequestState( "leaderActionTutorial" );
			}
			else
			{
				OnTouchReturn( null );
			}
		}
	}
	/*
	*	合成演出 - ラック最大結果表示
	*/
	// ラック最大 - ラック最大結果表示
	private void StateLuckMaxOpen_Begin( sysStateMachine state )
	{
		if(m_Chara != null)
		{
			// 足元を合わせる
			float r = m_Chara.GetBodyRadius();
			// Same feet alignment and reveal as in the composite branch, since a luck-only run
			// skips compositeMain.
			m_Chara.SetPosImmediate( Vector3.down * r );
			m_Chara.SetDisp( true );
			m_Chara.PlayAnim( appCharaAnim.NUT );
		}
		if(m_Shadow != null)
		{
			m_Shadow.SetActive( true );
		}

		m_LuckMaxOpenClose.Open( TWEEN_LUCK_MAX_DIRECTION_OPEN );

		appSoundManager.instance.PlaySE( "sUnkyoku", 1.0f );

		// Reset so the one-time light in the main handler can fire in this run.
		m_IsCreatedEffect = false;
	}

	private void StateLuckMaxOpen_Main( sysStateMachine state )
	{
		if( m_LuckMaxOpenClose.IsOpened )
		{
			state.RequestState( "luckMaxAmong" );
		}

		if( m_IsCreatedEffect == false )
		{
			// A one-time light at the character once 0.9 seconds have passed in this state. The
			// flag stops it from spawning again on later frames.
			if( state.GetTime() > 0.9f )
			{
				appUiEffectFactory.Create( "UI_compound_light", m_Chara.transform.position );

				m_IsCreatedEffect = true;
			}
		}
	}

	private void StateLuckMaxOpen_End( sysStateMachine state )
	{
		m_OpenEnd = true;

		m_IsCreatedEffect = false;
	}

	private void StateLuckMaxAmong_Main( sysStateMachine state )
	{
		// Holds 1.8 seconds after the panel opens before the roar.
		if(state.GetTime() > 1.8f)
		{
			state.RequestState( "luckMaxMain" );
		}
	}

	private void StateLuckMaxMain_Begin( sysStateMachine state )
	{
		if(m_Chara != null)
		{
			m_Chara.PlayAnim( appCharaAnim.ROAR );
		}

		// The confetti effect is placed 10 units back and turned 180 degrees about Y. It is kept
		// so that StateClose_Begin can stop it.
		sysEffect effect = appUiEffectFactory.Create( "UI_paperstorm", Vector3.back * 10.0f );
		if(effect != null)
		{
			effect.SetRot( Vector3.up * 180.0f );
		}
		m_PaperStorm = effect;

		appSoundManager.instance.PlaySE( "sUnkyokuJingle" );
	}
	private void StateLuckMaxMain_Main( sysStateMachine state )
	{
		// Waits one second after the roar before touches are accepted.
		if(state.GetTime() > 1.0f)
		{
			state.RequestState( "luckMaxWait" );
		}
	}

	private void StateLuckMaxWait_Main( sysStateMachine state )
	{
		if(sysInputManager.IsTouch() == true)
		{
			// The luck-max tutorial is shown only while its saved flag is false.
			// StateLuckMaxTutorialWait_Begin sets and saves that flag.
			if( appPlayerPrefs.isLuckMaxDisplayed == false )
			{
				state.RequestState( "luckMaxTutorialOpen" );
			}
			else if( IsDispLeaderActionTutorial( out m_LeaderActionTutorialId ) == true )
			{
				state.RequestState( "leaderActionTutorial" );
			}
			else
			{
				OnTouchReturn( null );
			}
		}
	}

	/*
	*	合成演出 - ラック最大チュートリアル表示
	*/
	private void StateLuckMaxTutorialOpen_Begin( sysStateMachine state )
	{
		m_LuckMaxTutorialOpenClose.Open( TWEEN_LUCK_MAX_TUTORIAL_OPEN );

		appSoundManager.instance.PlaySE( "btnNext" );
	}

	private void StateLuckMaxTutorialOpen_Main( sysStateMachine state )
	{
		if( m_LuckMaxTutorialOpenClose.IsOpened )
		{
			state.RequestState( "luckMaxTutorialMain" );
		}
	}

	private void StateLuckMaxTutorialMain_Main( sysStateMachine state )
	{
		// Waits one second after the tutorial panel has opened before accepting touches.
		if(state.time > 1.0f)
		{
			state.RequestState( "luckMaxTutorialWait" );
		}
	}

	private void StateLuckMaxTutorialWait_Begin( sysStateMachine state )
	{
		// ラック最大Tutorialが表示された
		appPlayerPrefs.isLuckMaxDisplayed = true;
		// Saved when the wait starts, so the tutorial is marked seen even if the view closes
		// without a touch.
		appPlayerPrefs.SaveOption();
	}

	private void StateLuckMaxTutorialWait_Main( sysStateMachine state )
	{
		if(sysInputManager.IsTouch() == true)
		{
			if( IsDispLeaderActionTutorial( out m_LeaderActionTutorialId ) == true )
			{
				state.RequestState( "leaderActionTutorial" );
			}
			else
			{
				OnTouchReturn( null );
			}
		}
	}

	// リーダーアクションチュートリアル
	private void StateLeaderActionTutorial_Begin( sysStateMachine state )
	{
		// The tutorial is started on the home main view using the id stored by
		// IsDispLeaderActionTutorial.
		appHomeMainView view = viewController.GetView<appHomeMainView>();

		if(view != null)
		{
			view.StartTutorial( m_LeaderActionTutorialId );
		}
	}
	private void StateLeaderActionTutorial_Main( sysStateMachine state )
	{
		switch(state.proc)
		{
		case 0:
			// Proc 0 polls until the tutorial view is gone. It then pops this view, runs the end
			// callback, saves the tutorial id as seen and moves to proc 100, where the default
			// case does nothing. This path skips OnTouchReturn, so no back sound plays.
			appGameTutorialView view = viewController.GetView<appGameTutorialView>();
			if(view == null)
			{
				viewController.Pop();
				if(m_OnEnd != null)
				{
					m_OnEnd();
				}
				appPlayerPrefs.SetTutorialFlag( m_LeaderActionTutorialId.ToString(), true );
				appPlayerPrefs.SaveTutorial();
				state.proc = 100;
			}
			break;

		default:
			break;
		}
	}

	/*
	 * ラック至高演出
	 */
	// ラック - ラック至高
	private void StateLuckUltimateOpen_Begin( sysStateMachine state )
	{
		// キャラ位置変更
		if(m_Chara != null)
		{
			// 足元を合わせる
			float r = m_Chara.GetBodyRadius();
			// Same feet alignment and reveal as the other branches.
			m_Chara.SetPosImmediate( Vector3.down * r );
			m_Chara.SetDisp( true );
			m_Chara.PlayAnim( appCharaAnim.NUT );
		}
		if(m_Shadow != null)
		{
			m_Shadow.SetActive( true );
		}

		// ラック至高表示
		m_LuckUltimateOpenClose.Open( TWEEN_LUCK_ULTIMATE_DIRECTION_OPEN );

		appSoundManager.instance.PlaySE( "sUnkyoku", 1.0f );

		// Reset so the one-time light sound in the main handler can play in this run.
		m_IsPlayedSE = false;
	}
	private void StateLuckUltimateOpen_Main( sysStateMachine state )
	{
		if( m_LuckUltimateOpenClose.IsOpened )
		{
			state.RequestState( "luckUltimateWord" );
		}

		if( m_IsPlayedSE == false )
		{
			// One light sound after 0.9 seconds. The word state plays a second one at 1.6 seconds.
			if( state.GetTime() > 0.9f )
			{
				appSoundManager.instance.PlaySE( "sUnUltiLight" );

				m_IsPlayedSE = true;
			}
		}
	}
	private void StateLuckUltimateOpen_End( sysStateMachine state )
	{
		m_IsPlayedSE = false;
	}
	// ラック - UNLIMITED表示
	private void StateLuckUltimateWord_Begin( sysStateMachine state )
	{
		// The word group was reset in SetupObject and plays only from here.
		NGUITweenList.Group openGroup = m_LuckUltimateOpenClose.TweenList.GetGroup( TWEEN_LUCK_ULTIMATE_DIRECTION_WORD );
		if(openGroup != null)
		{
			openGroup.Play( true );
		}

		sysEffect effect = appUiEffectFactory.Create( "UI_flowerdrift", Vector3.back * 10.0f );
		if(effect != null)
		{
			effect.SetRot( Vector3.up * 180.0f );
		}
		// Kept so that StateClose_Begin can stop the flower effect.
		m_FlowerDrift = effect;

		m_IsPlayedSE = false;
	}

	private void StateLuckUltimateWord_Main( sysStateMachine state )
	{
		NGUITweenList.Group openGroup = m_LuckUltimateOpenClose.TweenList.GetGroup( TWEEN_LUCK_ULTIMATE_DIRECTION_WORD );
		// A missing word group counts as finished, so the chain cannot stall here.
		if(openGroup == null || openGroup.IsDisable() == true)
		{
			state.RequestState( "luckUltimateWait" );
		}

		if( m_IsPlayedSE == false )
		{
			if( state.GetTime() > 1.6f )
			{
				appSoundManager.instance.PlaySE( "sUnUltiLight" );

				m_IsPlayedSE = true;
			}
		}
	}

	private void StateLuckUltimateWord_End( sysStateMachine state )
	{
		// The roar and the final sound play as the word state is left, right before the touch
		// wait.
		if(m_Chara != null)
		{
			m_Chara.PlayAnim( appCharaAnim.ROAR );
		}

		appSoundManager.instance.PlaySE( "sUnUlti" );
	}
	// ラック - UNLIMITED表示(タッチ待ち)
	private void StateLuckUltimateWait_Main( sysStateMachine state )
	{
		// Touches in the first second of the wait are ignored.
		if(state.time < 1.0f)
		{
			return;
		}

		if(sysInputManager.IsTouch() == true)
		{
			OnTouchReturn( null );
		}
	}

	//===========================================================================
	// イベント関連
	//===========================================================================
	/// <summary>
	/// 前の画面に戻ります
	/// </summary>
	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		// The callback runs before the base return, so listeners see the end before the view
		// starts closing.
		if(m_OnEnd != null)
		{
			m_OnEnd();
		}

		appSoundManager.instance.PlaySE( "btnBack" );

		return base.OnTouchReturn( msg );
	}

	//===========================================================================
	// Setter
	//===========================================================================
	public void SetMaterials( MaterialParam[] mats )
	{
		// Must be set before StateLoad_End, because CompornentSetup reads it there.
		m_Materials = mats;
	}

	public void SetOnEnd( System.Action method )
	{
		m_OnEnd = method;
	}

	//===========================================================================
	// Privateメソッド
	//===========================================================================
	// リーダーアクションTutorialを表示するか
	bool IsDispLeaderActionTutorial( out long tutorialId )
	{
		// A missing param gives null data, and appUIUtil.IsLeaderActionTutorial decides from that
		// data and the total luck whether a tutorial applies and which id it is.
		appCharaParam.Data data = m_CharaData.param != null ? m_CharaData.param.root as appCharaParam.Data : null;
		int totalLuck = m_CharaData.totalLuck;

		// リーダーアクションTutorialの対象か
		tutorialId = 0L;
		bool availability = appUIUtil.IsLeaderActionTutorial( data, totalLuck, out tutorialId );
		if( availability == false ) return false;

		// すでに見たか
		return ! appPlayerPrefs.IsTutorialFlag( tutorialId.ToString() );
	}
}

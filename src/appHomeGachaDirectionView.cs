/*
 * Drives the gacha draw presentation as a chain of named states: it loads the assets, shows the
 * curtain UI and waits for the player to drag it open. It then plays the orb-throw, ripple and
 * crystal-drop animations, with an optional close-and-reopen curtain step, and finally fades to
 * black and swaps this view for the gacha result view. CalcFixDirection runs in Initialize, before
 * any setup. It uses the draw results to set the m_FixDirFlg bits, and those bits then choose the
 * background, fairies, voice, operation text and whether the extra curtain step runs. Each
 * crystal's colour comes from the item's rarity and its gradeUp mark.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ガシャ演出.
/// </summary>
public class appHomeGachaDirectionView : sysViewBase
{
	#region Define
	/// <summary>
	/// 演出に出現するオーブの数.
	/// </summary>
	static private readonly int GATHER_ORBS_MAX = 5;

	/// <summary>
	/// カーテンを開けられる幕引きの閾値.
	/// </summary>
	static private readonly float CURTAIN_OPEN_THRETHOLD = 0.4f;

	/// <summary>
	/// 妖精の数.
	/// </summary>
	static private readonly int FAIRY_MAX = 4;
	
	/// <summary>
	/// 虹色演出中に出現する妖精の数.
	/// </summary>
	static private readonly int FAIRY_RAINBOW_NUM = 2;

	/// <summary>
	/// トゥイーン制御_カーテン開演出.
	/// </summary>
	static private readonly int TWEEN_CURTAIN_OPEN = 10;

	/// <summary>
	/// トゥイーン制御_カーテン閉演出.
	/// </summary>
	static private readonly int TWEEN_CURTAIN_CLOSE = 0;

	/// <summary>
	/// 世界演出発動率_単発.
	/// </summary>
	static private readonly int FIX_DIRECTION_RATE_SINGLE = 50;
	
	/// <summary>
	/// 世界演出発動率_10連.
	/// </summary>
	static private readonly int FIX_DIRECTION_RATE_TENS = 40;
	#endregion


	#region Enum
	/// <summary>
	/// ガシャ排出情報.
	/// </summary>
	public enum GachaType
	{
		/// <summary>
		/// The numeric value indexes GATHER_MODEL in SetupGatherOrbs, so ORB, TICKET and
		/// FRIEND_POINT pick the first, second and third model names.
		/// </summary>
		ORB = 0,
		TICKET,
		FRIEND_POINT,

		MAX
	}

	/// <summary>
	/// 世界演出種類.
	/// </summary>
	private enum Type
	{
		/// <summary>
		/// The numeric value indexes PIECE_EFFECT and selects the child named "S_Crystal" plus
		/// (value + 1), so NORMAL shows S_Crystal1 and RAINBOW shows S_Crystal3.
		/// </summary>
		NORMAL = 0,
		GOLD,
		RAINBOW,

		MAX
	}

	/// <summary>
	/// タッチイベント.
	/// </summary>
	private enum TouchEvent
	{
		/// <summary>
		/// MAX is 0, so Initialize registers no touch events for this view.
		/// </summary>
		MAX = 0,
	}

	/// <summary>
	/// 開演出段階.
	/// </summary>
	private enum OpenPhase
	{
		/// <summary>
		/// Stored in state.proc while the base "open" state runs, and advanced one step at a time
		/// by StateOpen_Main.
		/// </summary>
		CLOSE_HOME = 0,
		OPEN,
		CLOSE_HOME_BACK,

		END,
	}

	/// <summary>
	/// 閉演出段階.
	/// </summary>
	private enum ClosePhase
	{
		/// <summary>
		/// Stored in state.proc while the base "close" state runs, and advanced by StateClose_Main.
		/// </summary>
		OPEN_HOME = 0,
		CLOSE,

		END,
	}

	/// <summary>
	/// ガシャ世界演出調整用フラグ.
	/// </summary>
	private enum FixDirectionCondition : int
	{
		/// <summary>
		/// NONE acts as a wildcard in CheckFixDirectionConditionAccord: a table entry with NONE
		/// matches any draw, and a draw condition of NONE matches every entry.
		/// </summary>
		NONE,
		SINGLE,		// 単発
		TENS,		// 10連
	}

	/// <summary>
	/// ガシャ世界演出調整用フラグ.
	/// </summary>
	private enum FixDirection : int
	{
		NONE				= 0,
		/// <summary>
		/// Each value is a single bit so that several results can be OR-ed into m_FixDirFlg;
		/// membership is then tested with a mask such as (m_FixDirFlg &amp; FAIRY) == FAIRY.
		/// </summary>
		FAIRY				= 0x00000001,
		FOUNTAIN			= 0x00000002,
		VOICE				= 0x00000004,
		GRADEUP_CURTAIN 	= 0x00000008,
		OPERATION_FIXED		= 0x00000010, // 演出調整によるオペレーションテキスト固定
		GRADEUP_RESULT		= 0x00000020, // グレードアップ演出フラグ
		ALL					= 0x0000ffff,
	}
	#endregion

	#region Struct
	#region FixDirectionParam
	/// <summary>
	/// ガシャ世界演出調整用のパラメータ群.
	/// </summary>
	private struct FixDirectionParam
	{
		#region Public
		/// <summary>
		/// 演出調整タイプ.
		/// </summary>
		public FixDirection type;
		
		/// <summary>
		/// 重み.
		/// </summary>
		public int weight;
		
		/// <summary>
		/// 発生条件.
		/// </summary>
		public FixDirectionCondition condition;
		#endregion


		#region Method
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="in_type">種別</param>
		/// <param name="in_weight">重み</param>
		/// <param name="in_condition">発生条件</param>
		public FixDirectionParam( FixDirection in_type, int in_weight, FixDirectionCondition in_condition )
		{
			// Only this constructor fills the fields; a default-constructed FixDirectionParam has
			// type NONE, which GetFixDirectionType returns when its weighted loop picks nothing.
			this.type = in_type;
			this.weight = in_weight;
			this.condition = in_condition;
		}
		#endregion
	}
	#endregion

	#region EffectiveObject
	/// <summary>
	/// 描画物.
	/// </summary>
	private class EffectiveObject
	{
		#region Values
		/// <summary>
		/// m_Anim is only advanced when Update is called, and m_Effect is only set by CreateEffect;
		/// m_Value holds the Type chosen for a crystal so the matching PIECE_EFFECT can be created
		/// later.
		/// </summary>
		protected GameObject m_Root			= null;
		protected sysAnimation m_Anim		= null;
		protected sysEffect m_Effect		= null;
		protected int m_Value				= 0;
		#endregion

		#region Properties
		/// <summary>
		/// 描画物ルートオブジェクト.
		/// </summary>
		public GameObject Root
		{
			get { return m_Root; }
		}
		
		/// <summary>
		/// 位置.
		/// </summary>
		public Vector3 Position
		{
			// Returns the origin when there is no root, but the setter has no such guard.
			get { return (m_Root != null) ? m_Root.transform.position : Vector3.zero; }
			set { m_Root.transform.position = value; }
		}

		/// <summary>
		/// 値.
		/// </summary>
		public int Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}
		
		/// <summary>
		/// 生成済みエフェクトリスト.
		/// </summary>
		private static List< string > m_CreatedEffectList = new List< string >();
		#endregion
		
		#region Methods
		/// <summary>
		/// 更新.
		/// </summary>
		public void Update()
		{
			// The wrapped animation does not advance by itself and must be ticked each frame
			// through this method.
			if ( m_Anim != null )
			{
				m_Anim.Update();
			}
		}
		
		/// <summary>
		/// 有効/無効化.
		/// </summary>
		/// <param name="isActive">Has been set to <c>true</c> if active.</param>
		public void SetActive( bool isActive )
		{
			if ( m_Root != null )
			{
				m_Root.SetActive( isActive );
			}

			// Playing or stopping the effect is tied to visibility, so hiding a piece also stops
			// its particles.
			if ( m_Effect != null )
			{
				if ( isActive == true )
				{
					m_Effect.Play();
				}
				else
				{
					m_Effect.Stop();
				}
			}
		}
		
		/// <summary>
		/// エフェクト生成.
		/// </summary>
		/// <param name="effectName">エフェクト名</param>
		public void CreateEffect( string effectName )
		{
			// The check runs before Create, but the name is only recorded once Create returns an
			// effect, so a failed creation leaves the name unrecorded.
			bool isNew = CheckNewEffect( effectName );

			m_Effect = appEffectFactory.Create( effectName, m_Root.transform, true, false );
			
			if ( m_Effect == null )
			{
				return;
			}
			
			if ( isNew )
			{
				m_CreatedEffectList.Add( effectName );
			}
		}

		/// <summary>
		/// 新規に生成されたエフェクトかどうかを判定する.
		/// </summary>
		/// <returns><c>true</c>, if new effect was checked, <c>false</c> otherwise.</returns>
		/// <param name="effectName">エフェクト名</param>
		public bool CheckNewEffect( string effectName )
		{
			// A linear scan over the list, which is static and therefore shared by every
			// EffectiveObject. A name seen once by any instance counts as not new for all of them,
			// and the list holds each name at most once.
			for ( int i = 0; i < m_CreatedEffectList.Count; ++i )
			{
				if ( m_CreatedEffectList[  i ] == effectName )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// 解放.
		/// </summary>
		public void Release()
		{
			// The effect is hidden and stopped before the root it is parented under is destroyed.
			if ( m_Effect != null )
			{
				m_Effect.DrawDisable();
				m_Effect.Stop();
			}

			if ( m_Root != null )
			{
				GameObject.DestroyImmediate( m_Root );
			}
		}
		#endregion
		
		#region Constructor
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="root">ルートオブジェクト</param>
		public EffectiveObject( GameObject root )
		{
			m_Root = root;
			// Takes the first Animation found under the root, if any; m_Anim stays null when none
			// exists, and Update then does nothing.
			Animation anim = root.GetComponentInChildren< Animation >();
			if ( anim != null )
			{
				m_Anim = new sysAnimation( anim );
			}
		}
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="root">ルートオブジェクト</param>
		/// <param name="anim">アニメーション</param>
		public EffectiveObject( GameObject root, Animation anim )
		{
			m_Root = root;
			m_Anim = new sysAnimation( anim );
		}
		#endregion
	}
	#endregion

	#region SEParams
	/// <summary>
	/// SE情報.
	/// </summary>
	private class SEParams
	{
		#region Values
		public string key		= string.Empty;
		public float time		= 0.0f;
		public bool isPlayed	= false;
		#endregion

		#region Methods
		/// <summary>
		/// 再生するかどうか.
		/// </summary>
		/// <returns><c>true</c>, if play was ised, <c>false</c> otherwise.</returns>
		/// <param name="in_time">相対時間</param>
		public bool IsPlay( float in_time )
		{
			// True once the relative time has reached the scheduled time, until Play marks the
			// entry. For example, time 1.2 fires on the first frame with in_time >= 1.2 and never
			// again.
			return ( isPlayed == false && time <= in_time );
		}
		
		/// <summary>
		/// 再生.
		/// </summary>
		public void Play()
		{
			// Playing sets isPlayed, so each entry sounds at most once per view, because the
			// SEParams arrays are instance fields.
			appSoundManager.instance.PlaySE( key );
			isPlayed = true;
		}
		#endregion

		#region Constructor
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="in_key">SE名</param>
		/// <param name="in_time">相対再生時間</param>
		public SEParams( string in_key, float in_time )
		{
			key	= in_key;
			time = in_time;
		}
		#endregion
	}
	#endregion
	#endregion
	
	#region Values
	private readonly string PATH						= "prefabs/gacha";
	private readonly string GATHER_EFFECT				= "UI_genki_enter_orb";
	private readonly string PIECE_MODEL					= "crystalpiece";
	private readonly string UI_PREFAB					= "Panel_GachaDirection.prefab";
	private readonly string[] GATHER_MODEL				= { "item_orb_fbx", "item_ticket_fbx", "item_friendorb_fbx" };
	private readonly string[] PIECE_EFFECT				= { "UI_Gacha_crystallight_blue", "UI_Gacha_crystallight_gold", "UI_Gacha_crystallight" };
	private readonly string ORB_EFFECT					= "UI_Gacha_orblight";
	private readonly string VOICE_KEY					= "gacha_ss";
	/// <summary>
	/// Weights are 10 (the value of TWEEN_CURTAIN_OPEN) for five entries and 50 for GRADEUP_RESULT.
	/// The two TENS entries are only drawable when ten or more results come out.
	/// </summary>
	private readonly FixDirectionParam[] FIX_DIRECTION_TABLE	= new FixDirectionParam[]{
		new FixDirectionParam( FixDirection.FAIRY, TWEEN_CURTAIN_OPEN, FixDirectionCondition.NONE ),
		new FixDirectionParam( FixDirection.VOICE, TWEEN_CURTAIN_OPEN, FixDirectionCondition.NONE ),
		new FixDirectionParam( FixDirection.FOUNTAIN, TWEEN_CURTAIN_OPEN, FixDirectionCondition.NONE ),
		new FixDirectionParam( FixDirection.GRADEUP_CURTAIN, TWEEN_CURTAIN_OPEN, FixDirectionCondition.TENS ), // 10連の場合のみ有効
		new FixDirectionParam( FixDirection.OPERATION_FIXED, TWEEN_CURTAIN_OPEN, FixDirectionCondition.NONE ),
		new FixDirectionParam( FixDirection.GRADEUP_RESULT, 50, FixDirectionCondition.TENS ), // 10連の場合のみ有効
	};

	/// <summary>
	/// Chosen in the constructor and used only to pick the gather model.
	/// </summary>
	private GachaType m_Type					= GachaType.ORB;
	private appUIButtonContainer m_BtnContainer	= null;
	private appUiOpenCloseController m_OpenClose= null;
	private sysAnimation m_WaveAnim				= null;
	private GameObject m_GatherOrbs				= null;
	/// <summary>
	/// One slot per gathered orb; StateThrowOrbs_Begin fills the slots and StateThrowOrbs_End and
	/// Release stop them.
	/// </summary>
	private sysEffect[] m_GatherEffects			= new sysEffect[ GATHER_ORBS_MAX ];
	private sysAnimation m_GatherAnim			= null;
	private GameObject m_EnterObj				= null;
	private GameObject m_Dropper				= null;
	private sysAnimation m_DropAnim				= null;
	private GameObject m_Fairy					= null;
	private sysAnimation m_FairyAnim			= null;
	/// <summary>
	/// Starts empty so that loops over the pieces are safe even when the crystal assets fail to
	/// load; SetupCrystals replaces it with one entry per draw result.
	/// </summary>
	private EffectiveObject[] m_Pieces			= new EffectiveObject[ 0 ];
	/// <summary>
	/// Counts crystal-drop SEs already played; StateDropCrystals_Main compares it to the piece
	/// count to decide when dropping is done.
	/// </summary>
	private int m_CrystalPieceSeCnt				= 0;
	private EffectiveObject[] m_Fairies			= new EffectiveObject[ 0 ];
	private GameObject m_Background				= null;
	private UILabel m_Operation					= null;
	private appPlayerPrefs.GachaResult m_Gets	= null;
	private FixDirectionCondition m_GachaCondition	= FixDirectionCondition.NONE;	// ガシャ排出情報状態
	/// <summary>
	/// Union of the FixDirection bits drawn for all results in CalcFixDirection; read by setup and
	/// the state methods to enable each optional effect.
	/// </summary>
	private int m_FixDirFlg						= 0;							// 発生演出フラグ
	/// <summary>
	/// -1 means no drag SE has played yet; otherwise it holds the channel returned by PlaySE, so
	/// the next check can ask whether that sound is still playing.
	/// </summary>
	private int m_CurtainDragSEChannel			= -1;
	private appUIDragObjectGroup m_DragGroup	= null;	// ドラッググループ
	private GameObject[] m_Arrows				= new GameObject[ 2 ];
	private sysAssetLoader.LoadedInfo m_LoadedInfo	= null;
	private bool m_IsReceivedMaintenance		= false;
	/// <summary>
	/// BGMのマスターボリューム.
	/// </summary>
	private float m_BGMMasterVolume				= 1.0f;

	/// <summary>
	/// オーブ投入SE再生情報.
	/// </summary>
	private SEParams[] m_OrbsGatherSE			= new SEParams[]{
		new SEParams( "sGCOrbThrow", 0.0f ),
		new SEParams( "sGCOrbIn", 1.2f ),
		new SEParams( "sGCOrbIn", 1.3f ),
		new SEParams( "sGCOrbIn", 1.4f ),
		new SEParams( "sGCOrbIn", 1.5f ),
		new SEParams( "sGCOrbIn", 1.6f ),
	};

	/// <summary>
	/// クリスタル排出SE再生情報.
	/// </summary>
	private SEParams[] m_CrystalDropSE			= new SEParams[]{
		new SEParams( "sGCOrbOut", 0.55f ),		// 先に出る4つのクリスタル
		new SEParams( "sGCOrbOut", 0.99f ),
		new SEParams( "sGCOrbOut", 0.88f ),
		new SEParams( "sGCOrbOut", 0.77f ),
		new SEParams( "sGCOrbOut", 0.66f ),
		new SEParams( "sGCOrbOut", 0.44f ),		// 後に出る6つのクリスタル
		new SEParams( "sGCOrbOut", 0.33f ),
		new SEParams( "sGCOrbOut", 0.22f ),
		new SEParams( "sGCOrbOut", 0.11f ),
		new SEParams( "sGCOrbOut", 0.00f ),
	};
	#endregion
	

	#region Method
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	/// <param name="id">ID</param>
	/// <param name="type">ガシャタイプ</param>
	/// <param name="isDebug">デバッグ描画モードか</param>
	public appHomeGachaDirectionView( string id, GachaType type, bool isDebug )
	: base( id )
	{
		// Keeps the draw results for the whole presentation; CalcFixDirection, SetupCrystals and
		// StateCurtainOpenWait_Begin all read them through m_Gets.
		m_Type = type;
		m_Gets = appPlayerPrefs.gachaGets;
	}
	
	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="controller">コントローラ</param>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );
		
		// タッチイベント
		this.touchEvent.Initialize( (int)TouchEvent.MAX );
		
		// ステート
		m_State.AddState( (int)StateType.MAIN, "curtainOperation", StateCurtainOperation_Begin, StateCurtainOperation_Main, StateCurtainOperation_End );
		// The registered state names are the targets of RequestState calls; renaming one means
		// changing every string that requests it.
		m_State.AddState( (int)StateType.MAIN, "curtainOut", StateCurtainOut_Begin, StateCurtainOut_Main, null );
		m_State.AddState( (int)StateType.MAIN, "throwOrbs", StateThrowOrbs_Begin, StateThrowOrbs_Main, StateThrowOrbs_End );
		m_State.AddState( (int)StateType.MAIN, "threwOrbs", StateThrewOrbs_Begin, StateThrewOrbs_Main, null );
		m_State.AddState( (int)StateType.MAIN, "dropCrystals", StateDropCrystals_Begin, StateDropCrystals_Main, StateDropCrystals_End );
		m_State.AddState( (int)StateType.MAIN, "curtainCloseWait", null, StateCurtainCloseWait_Main, null );
		m_State.AddState( (int)StateType.MAIN, "curtainClose", StateCurtainClose_Begin, StateCurtainClose_Main, null );
		m_State.AddState( (int)StateType.MAIN, "curtainOpenWait", StateCurtainOpenWait_Begin, StateCurtainOpenWait_Main, null );
		m_State.AddState( (int)StateType.MAIN, "curtainOpen", StateCurtainOpen_Begin, StateCurtainOpen_Main, null );
		m_State.AddState( (int)StateType.MAIN, "endWait", StateEndWait_Begin, StateEndWait_Main, null );
		m_State.AddState( (int)StateType.MAIN, "fadeOut", StateFadeOut_Begin, StateFadeOut_Main, null );

		
		// 演出調整用フラグ算出
		CalcFixDirection( m_Gets );
	}
	
	/// <summary>
	/// セットアップ.
	/// </summary>
	private void Setup()
	{
		// Looks up the scene object named "gacha" that the 3D pieces are attached under; a null
		// root lets each setup method continue without a parent.
		GameObject root = GameObject.Find( "gacha" );
		
		// Without loaded 3D assets, the background, orbs, crystals and fairies are skipped, but
		// the UI lookups below still run.
		if ( m_LoadedInfo != null )
		{
			// 背景
			SetupBackground( root );

			// 排出物を集めるオーブ
			SetupGatherOrbs( root );

			// クリスタル
			SetupCrystals( root, m_Gets );

			// 妖精
			SetupFairies( root );
		}
		
		// ドラッグするカーテンのグループ
		m_DragGroup = GameObjectUtil.FindChildComponentAll< appUIDragObjectGroup >( m_BtnContainer.RootObject, "Curtain" );
		if ( m_DragGroup != null )
		{
			// Colliders stay disabled until StateOpen_End, so the curtain cannot be dragged while
			// the UI is still opening.
			m_DragGroup.SetCollidersEnable( false );
		}
		
		// オペレーションメッセージ
		m_Operation = GameObjectUtil.FindChildComponentAll< UILabel >( m_BtnContainer.RootObject, "OperationMessage" );
		if ( m_Operation != null )
		{
			// The OPERATION_FIXED bit switches the operation message to the "fixed" text key;
			// otherwise the "normal" key is used.
			string type = ( ( m_FixDirFlg & ( int)FixDirection.OPERATION_FIXED ) == ( int )FixDirection.OPERATION_FIXED ) ? "fixed" : "normal";
			string text	= appMessageParam.GetString( appMessageParam.Category.UI, "Gacha", "Direction", type );
			m_Operation.text = text;
			m_Operation.gameObject.SetActive( false );
		}
		
		// カーテン開閉方向の矢印を探す
		m_Arrows[ 0 ] = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "LeftArrowSprite" );
		m_Arrows[ 1 ] = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "RightArrowSprite" );
	}

	/// <summary>
	/// 背景をセットアップする.
	/// </summary>
	/// <param name="root">対象のルートオブジェクト</param>
	private void SetupBackground( GameObject root )
	{
		// The background is parented to the "bg" child when it exists.
		GameObject tgt = ( root != null ) ? GameObjectUtil.FindChildAll( root, "bg" ) : null;
		
		// 通常背景
		GameObject bg = appAsset.loader.LoadObject< GameObject >( m_LoadedInfo, "Background" );
		if ( bg == null )
		{
			return;
		}
		
		m_Background = GameObject.Instantiate( bg ) as GameObject;
		appUIUtil.GameObjectInitialize( m_Background, tgt, "Background" );
		
		// 虹演出か
		bool isRainbow = ( ( m_FixDirFlg & ( int)FixDirection.FOUNTAIN ) == ( int )FixDirection.FOUNTAIN );
		
		GameObject orbBg = GameObjectUtil.FindChildAll( m_Background, "gacha_bg" );
		GameObject rainbowBg = GameObjectUtil.FindChildAll( m_Background, "gacha_bg_rainbow" );
		if ( orbBg != null )
		{
			orbBg.SetActive( !isRainbow );
		}
		if ( rainbowBg != null )
		{
			rainbowBg.SetActive( isRainbow == true );
		}
		
		// 波紋
		GameObject tgtBg = ( isRainbow == true ) ? rainbowBg : orbBg;
		Animation anim = ( tgtBg != null ) ? tgtBg.GetComponent< Animation >() : null;
		
		if ( anim != null )
		{
			m_WaveAnim = new sysAnimation( anim );
		}
		
		// Kept hidden until StateOpen_End shows it.
		m_Background.SetActive( false );
	}
	
	/// <summary>
	/// オーブの集まり演出をセットアップする.
	/// </summary>
	/// <param name="root">対象のルートオブジェクト</param>
	private void SetupGatherOrbs( GameObject root )
	{
		GameObject tgt = ( root != null ) ? GameObjectUtil.FindChildAll( root, "gather" ) : null;
		// The model name depends on the gacha type, e.g. TICKET (1) loads "item_ticket_fbx".
		GameObject orbs = appAsset.loader.LoadObject< GameObject >( m_LoadedInfo, GATHER_MODEL[ ( int )m_Type ] );
		if ( orbs == null )
		{
			return;
		}

		m_GatherOrbs = GameObject.Instantiate( orbs ) as GameObject;
		appUIUtil.GameObjectInitialize( m_GatherOrbs, tgt, "GatherOrb" );
		Animation anim = m_GatherOrbs.GetComponent< Animation >();
		if ( anim != null )
		{
			m_GatherAnim = new sysAnimation( anim );
		}
		
		// 陰陽の演出物
		m_EnterObj = ( root != null ) ? GameObjectUtil.FindChildAll( root, "enter" ) : null;
		
		m_GatherOrbs.SetActive( false );
	}

	/// <summary>
	/// クリスタルをセットアップする.
	/// </summary>
	/// <param name="root">対象のルートオブジェクト</param>
	/// <param name="gets">ガシャ排出情報</param>
	private void SetupCrystals( GameObject root, appPlayerPrefs.GachaResult gets )
	{
		// クリスタル排出器
		GameObject tgt = ( root != null ) ? GameObjectUtil.FindChildAll( root, "drop" ) : null;
		GameObject dropper = appAsset.loader.LoadObject< GameObject >( m_LoadedInfo, "Dropper" );
		if ( dropper == null )
		{
			return;
		}
		m_Dropper = GameObject.Instantiate( dropper ) as GameObject;
		appUIUtil.GameObjectInitialize( m_Dropper, tgt, "Dropper" );
		Animation anim = m_Dropper.GetComponentInChildren<Animation>( true );
		if ( anim != null )
		{
			m_DropAnim = new sysAnimation( anim );
		}
		
		// 排出器をセットアップ
		appPlayerPrefs.GachaResult.Data[] datas = ( gets != null ) ? gets.getDatas : null;
		// Maps draw index to dropper slot in reverse: result 0 goes to "Slot10", result 1 to
		// "Slot09", and so on down to "Slot00". The first entry is 10, the value of
		// TWEEN_CURTAIN_OPEN.
		int[] slots = new int[] { TWEEN_CURTAIN_OPEN, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 };	// 開く順番を逆にしたSlot番号
		if ( datas != null )
		{
			GameObject crystal = appAsset.loader.LoadObject< GameObject >( m_LoadedInfo, PIECE_MODEL );
			if ( crystal != null )
			{
				m_Pieces = new EffectiveObject[ datas.Length ];
				for ( int i = 0; i < datas.Length; ++i )
				{
					// ToString("00") pads the slot number to two digits, giving names like
					// "Slot09".
					tgt = GameObjectUtil.FindChildAll( m_Dropper, "Slot" + slots[ i ].ToString( "00" ) );
					GameObject crystalObj = GameObject.Instantiate( crystal ) as GameObject;
					appUIUtil.GameObjectInitialize( crystalObj, tgt, "CrystalPiece" + ( i + 1 ).ToString( "00" ) );
					// The returned colour is stored in Value so StateDropCrystals_Begin can create
					// the matching PIECE_EFFECT; the piece is kept inactive until then.
					Type type = this.SetupCrystalObject( datas[ i ], crystalObj, false );
					
					EffectiveObject obj = new EffectiveObject( crystalObj );
					obj.SetActive( false );
					obj.Value = ( int )type;

					m_Pieces[ i ] = obj;
				}
			}
		}
	}
	
	/// <summary>
	/// 妖精をセットアップする.
	/// </summary>
	/// <param name="root">対象のルートオブジェクト</param>
	private void SetupFairies( GameObject root )
	{
		// Fairies are only built when some result drew the FAIRY bit; otherwise m_Fairies stays an
		// empty array.
		if ( ( m_FixDirFlg & ( int )FixDirection.FAIRY ) != ( int )FixDirection.FAIRY )
		{
			return;
		}
		
		GameObject tgt = ( root != null ) ? GameObjectUtil.FindChildAll( root, "fairy" ) : null;
		GameObject fairies = appAsset.loader.LoadObject< GameObject >( m_LoadedInfo, "Fairy" );
		if ( tgt == null || fairies == null )
		{
			return;
		}
		// The fairy prefab holds four bodies under one animation, so one sysAnimation drives all
		// of them while each body only gets its own light effect.
		m_Fairies = new EffectiveObject[ FAIRY_MAX ];

		// まとめたマテリアルアニメ制御特殊処理
		GameObject fairy = GameObject.Instantiate( fairies ) as GameObject;
		appUIUtil.GameObjectInitialize( fairy, tgt, "Fairy" );
		Animation anim = fairy.GetComponentInChildren< Animation >( true );
		if ( anim != null )
		{
			m_FairyAnim = new sysAnimation( anim );
		}
		string[] names = new string[]{
			"b_body", "b_body 1", "b_body 2", "b_body 3"
		};
		for ( int i = 0; i < FAIRY_MAX; ++i )
		{
			// The names follow the body children in the prefab; a missing body leaves its slot
			// null, which Release skips.
			GameObject tgtFairy = GameObjectUtil.FindChildAll( fairy, names[ i ] );
			if ( tgtFairy != null )
			{
				m_Fairies[ i ] = new EffectiveObject( tgtFairy, null );
				m_Fairies[ i ].CreateEffect( "UI_Gacha_fairylight" );
			}
		}
		
		m_Fairy = fairy;
	}
	
	/// <summary>
	/// イベントのバインド.
	/// </summary>
	private void BindEvents()
	{
	}
	
	/// <summary>
	/// 解放.
	/// </summary>
	public override void Release()
	{
		// Each created object is destroyed and its field nulled, so calling Release again skips
		// the ones already freed.
		if ( m_Background != null )
		{
			GameObject.DestroyImmediate( m_Background );
			m_Background = null;
		}
		
		if ( m_GatherOrbs != null )
		{
			GameObject.DestroyImmediate( m_GatherOrbs );
			m_GatherOrbs = null;
		}
		
		if ( m_GatherEffects != null )
		{
			// The gather effects are created under the orb model, which is destroyed above, so
			// they are only hidden and stopped here.
			foreach ( var effect in m_GatherEffects )
			{
				if ( effect == null )
				{
					continue;
				}
				effect.DrawDisable();
				effect.Stop();
			}
		}
		
		if ( m_Dropper != null )
		{
			GameObject.DestroyImmediate( m_Dropper );
			m_Dropper = null;
		}
		
		for ( int i = 0; m_Pieces != null && i < m_Pieces.Length; ++i )
		{
			if ( m_Pieces[ i ] != null )
			{
				m_Pieces[ i ].Release();
			}
		}
		
		if ( m_Fairy != null )
		{
			GameObject.DestroyImmediate( m_Fairy );
			m_Fairy = null;
		}
		
		for ( int i = 0; m_Fairies != null && i < m_Fairies.Length; ++i )
		{
			if ( m_Fairies[ i ] != null )
			{
				m_Fairies[ i ].Release();
			}
		}
		
		if ( m_BtnContainer != null )
		{
			m_BtnContainer.Release();
		}
		
		// BGMボリューム再設定
		appSoundManager.instance.SetMasterVolumeBGM( m_BGMMasterVolume );

		base.Release();
	}
	
	/// <summary>
	/// 更新.
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// メンテナンスチェック.
	/// </summary>
	public void SetMaintenance()
	{
		// Only sets a flag; StateFadeOut_Main passes it on to the result view it pushes.
		m_IsReceivedMaintenance = true;
	}
	
	#region States
	/// <summary>
	/// プリロード開始.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// Two requests are tracked: the 3D gacha assets under PATH and the built-in UI prefab.
		// StateLoad_Main waits for both.
		m_Requests.Add( "gacha", appAsset.loader.Load( true, PATH ) );
		m_Requests.Add( "gachaDir", appAsset.loader.LoadBuiltin( true, "Prefabs/UI/Gacha/" + UI_PREFAB ) );
		m_BGMMasterVolume = appSoundManager.instance.GetMasterVolumeBGM();
		// BGM is lowered to 75% for the presentation, e.g. a master volume of 0.8 becomes 0.6
		// until Release.
		appSoundManager.instance.SetMasterVolumeBGM( m_BGMMasterVolume * 0.75f );
	}
	
	/// <summary>
	/// プリロード中.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateLoad_Main( sysStateMachine state )
	{
		if ( m_Requests.IsLoaded() == true )
		{
			// "idle" is requested once everything is loaded; StateLoad_End then builds the view
			// from the loaded data.
			state.RequestState( "idle" );
		}
	}
	
	/// <summary>
	/// プリロード終了.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateLoad_End( sysStateMachine state )
	{
		m_LoadedInfo = m_Requests.GetLoadedInfo( "gacha" );
		sysAssetLoader.RequestInfo info = m_Requests.Get( "gachaDir" );
		if ( info != null )
		{
			// The button container and open/close controller are created only when the UI request
			// exists; Setup and the open and close states use m_BtnContainer and m_OpenClose
			// without null checks.
			m_BtnContainer = appUIUtil.SetupButtonContainer( info, GetId() );
			
			// アニメーションのセットアップ
			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );
			
			// 初期化時のトゥイーン情報をリセット
			NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup( appUiOpenCloseController.OPEN_TWEEN_GROUP_ID );
			if ( group != null )
			{
				// Resets the open tween group so the opening starts from its initial state.
				group.Reset();
			}
		}
		
		Setup();
		BindEvents();
	}

	/// <summary>
	/// 開始演出開始.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// ミニメモ閉じる
		appCommonMenuView commonMenu = appCommonMenuView.GetCommonMenuView();
		if ( commonMenu != null )
		{
			commonMenu.CloseUI();
		}
		
		// 演出の場合はカメラの位置を変更
		appHomeScene homeScene = sysSceneManager.instance.current as appHomeScene;
		
		if ( homeScene != null )
		{
			homeScene.SettingCamera();
		}
		
		// Starts the open sequence at its first phase; StateOpen_Main advances state.proc from
		// there.
		state.proc = (int)OpenPhase.CLOSE_HOME;
	}
	
	/// <summary>
	/// 開始演出中.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateOpen_Main( sysStateMachine state )
	{
		switch ( ( OpenPhase )state.proc )
		{
			case OpenPhase.CLOSE_HOME:
				appCommonMenuView menu = this.viewController.GetView< appCommonMenuView >();
				// Waits until the common menu has finished closing before showing this UI, so the
				// two do not animate at once.
				if ( menu != null && menu.isClosed == false )
				{
					return;
				}
				
				// 待ってたら開く
				m_BtnContainer.RootObject.SetActive( true );
				m_OpenClose.Open( appUiOpenCloseController.OPEN_TWEEN_GROUP_ID );
				
				// 瞬時に開いて、
				NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup( appUiOpenCloseController.OPEN_TWEEN_GROUP_ID );
				if ( group != null )
				{
					// Activeになるタイミングが遅いので、0から開始できていない
					group.Sample( 1.0f );
				}
				
				// After sampling at 1.0 the open tween is at its end, so the next phase only waits
				// for IsOpened.
				state.proc = (int)OpenPhase.OPEN;
				break;
			
			case OpenPhase.OPEN:
				if ( m_OpenClose.IsOpened == true )
				{
					// 背景の非表示化も同時に展開する
					appHomeMainView main = this.viewController.GetView< appHomeMainView >();
					if ( main != null )
					{
						// The home background is hidden only after this UI has fully opened, so
						// nothing blank shows in between.
						main.SetBackgroundActive( false );
					}
					
					state.proc = (int)OpenPhase.CLOSE_HOME_BACK;
				}
				break;
				
			case OpenPhase.CLOSE_HOME_BACK:
				appHomeMainView backMenu = this.viewController.GetView< appHomeMainView >();
				// Moves on when the home view is gone or its background has closed; phase END then
				// leaves the switch idle until the state changes.
				if ( backMenu == null || backMenu.isBackClosed == true )
				{
					state.RequestState( "main" );
					state.proc = (int)OpenPhase.END;
				}
				break;
		}
	}

	/// <summary>
	/// 開始演出終了.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateOpen_End( sysStateMachine state )
	{
		// Sets the base flag marking the end of the opening sequence.
		m_OpenEnd = true;
		
		// タイトル背景
		appCommonMenuView commonMenu = appCommonMenuView.GetCommonMenuView();
		if ( commonMenu != null )
		{
			commonMenu.DisableAllBg();
		}
		
		// 背景表示
		if ( m_Background != null )
		{
			m_Background.SetActive( true );
		}
		
		// カーテン操作可能に
		if ( m_DragGroup != null )
		{
			// From here the player can drag the curtain, which StateCurtainOperation_Main watches.
			m_DragGroup.SetCollidersEnable( true );
		}

		// ローディングが消えない時が有るので補正
		if ( NGUILoading.HasInstance() == true )
		{
			NGUILoading.Destroy();
		}
	}
	
	/// <summary>
	/// 終了演出開始.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateClose_Begin( sysStateMachine state )
	{
		// Closing reverses the opening: the home background and common menu are shown first, then
		// StateClose_Main closes this UI.
		appHomeMainView main = this.viewController.GetView< appHomeMainView >();
		if ( main != null )
		{
			main.SetBackgroundActive( true );
		}
		
		appCommonMenuView menu = this.viewController.GetView< appCommonMenuView >();
		if ( menu != null )
		{
			menu.OpenUI();
		}
		
		state.proc = (int)ClosePhase.OPEN_HOME;
	}
	
	/// <summary>
	/// 終了演出中.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateClose_Main( sysStateMachine state )
	{
		switch ( ( ClosePhase )state.proc )
		{
			case ClosePhase.OPEN_HOME:
				appHomeMainView menu = this.viewController.GetView< appHomeMainView >();
				// Waits for the home background to finish opening, or for the view to be absent,
				// before closing this UI.
				if ( menu == null || menu.isBackOpened == true )
				{
					m_OpenClose.Close();
					state.proc = (int)ClosePhase.CLOSE;
				}
				break;
			
			case ClosePhase.CLOSE:
				if ( m_OpenClose.IsClosed == true )
				{
					state.RequestState( "idle" );
				}
				break;
		}
	}

	/// <summary>
	/// 終了演出終了.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateClose_End( sysStateMachine state )
	{
		// Hides the whole UI root only after the close tween has finished.
		m_BtnContainer.RootObject.SetActive( false );
		m_CloseEnd = true;
		
		// タイトル背景
		appCommonMenuView commonMenu = appCommonMenuView.GetCommonMenuView();
		if ( commonMenu != null )
		{
			commonMenu.SetHomeMainBg();
		}
	}
	
	/// <summary>
	/// メイン.
	/// </summary>
	/// <param name="state">ステート</param>
	protected override void StateMain_Begin( sysStateMachine state )
	{
		// Hands control straight to the curtain states; everything after this runs through the
		// states registered in Initialize.
		state.RequestState( "curtainOperation" );
	}
	
	/// <summary>
	/// カーテンでジェスチャー.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainOperation_Begin( sysStateMachine state )
	{
		// 演出メッセージ表示
		if ( m_Operation != null )
		{
			m_Operation.gameObject.SetActive( true );
		}
	}
	
	/// <param name="state">ステート</param>
	private void StateCurtainOperation_Main( sysStateMachine state )
	{
		// The fairy animation is ticked in every state from here to the end of crystal dropping,
		// so it keeps running across state changes.
		if ( m_FairyAnim != null )
		{
			m_FairyAnim.Update();
		}
		
		// ドラッグSE
		if ( m_DragGroup != null && m_DragGroup.IsDragMoveInGroup() == true)
		{
			// Starts the drag SE again only when the previous one on the stored channel has
			// stopped, so continuous dragging does not stack copies.
			if ( appSoundManager.instance.IsPlayingSE( m_CurtainDragSEChannel, "sGCCurtain1" ) == false )
			{
				m_CurtainDragSEChannel = appSoundManager.instance.PlaySE( "sGCCurtain1" );
			}
		}
		
		// カーテンオープン判定
		bool isOpen = IsCurtainOpen( m_DragGroup );
		if ( isOpen == true )
		{
			// The arrow code below still runs on this frame, and StateCurtainOperation_End then
			// hides the arrows.
			state.RequestState( "curtainOut" );
		}

		// 矢印表示調整
		bool bActive = sysInputManager.IsTouch() || isOpen;
		for ( int i = 0; i < m_Arrows.Length; ++i )
		{
			if ( ( m_Arrows[ i ] != null ) && ( m_Arrows[ i ].activeSelf == bActive ) )
			{
				m_Arrows[ i ].SetActive( !bActive );
			}
		}
	}
	private void StateCurtainOperation_End( sysStateMachine state )
	{
		// 振り子を止める
		if ( m_DragGroup != null )
		{
			// Stops the curtain's spring panels and disables dragging, so the curtain cannot move
			// while the open tween plays.
			m_DragGroup.DisableSpringPanels();
			m_DragGroup.SetCollidersEnable( false );
		}

		// 演出メッセージ消す
		if ( m_Operation != null )
		{
			m_Operation.gameObject.SetActive( false );
		}

		// 矢印非表示
		for ( int i = 0; i < m_Arrows.Length; ++i )
		{
			if ( m_Arrows[ i ] != null )
			{
				m_Arrows[ i ].SetActive( false );
			}
		}
	}
	
	/// <summary>
	/// カーテンが開く演出開始.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainOut_Begin( sysStateMachine state )
	{
		// カーテンが開く演出
		NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup( TWEEN_CURTAIN_OPEN );
		if ( group != null )
		{
			// Plays the tween group with id 10 (TWEEN_CURTAIN_OPEN); StateCurtainOut_Main waits
			// for that group to stop.
			group.Play( true );
		}
		appSoundManager.instance.PlaySE( "sGCCurtain2" );

		// The voice and fairy flight play only when their bits were drawn in CalcFixDirection.
		if ( ( m_FixDirFlg & ( int )FixDirection.VOICE ) == ( int )FixDirection.VOICE )
		{
			appSoundManager.instance.PlayVOICE( VOICE_KEY );
		}
		
		// 妖精飛び回り開始
		if ( ( m_FixDirFlg & ( int )FixDirection.FAIRY ) == ( int )FixDirection.FAIRY )
		{
			if ( m_FairyAnim != null )
			{
				m_FairyAnim.SetAnim( "out" );
				m_FairyAnim.Play();
			}
			appSoundManager.instance.PlaySE( "sGCFairy" );
		}
	}

	/// <summary>
	/// カーテンが開く演出中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainOut_Main( sysStateMachine state )
	{
		if ( m_FairyAnim != null )
		{
			m_FairyAnim.Update();
		}
		
		// カーテンが開ききったか
		NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup( TWEEN_CURTAIN_OPEN );
		// A missing group counts as finished, so the sequence cannot wait forever on a tween that
		// does not exist.
		if ( group == null || group.IsEnable() == false )
		{
			state.RequestState( "throwOrbs" );
		}
	}

	/// <summary>
	/// オーブ投入開始.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateThrowOrbs_Begin( sysStateMachine state )
	{
		if ( m_GatherOrbs != null )
		{
			m_GatherOrbs.SetActive( true );
			
			// エフェクト
			for ( int i = 0; i < m_GatherEffects.Length; ++i )
			{
				// Each gather slot i gets its light effect on the child "item_orb_(i+1)"; a
				// missing child leaves that slot null.
				GameObject orb = GameObjectUtil.FindChildAll( m_GatherOrbs, "item_orb_" + ( i + 1 ) );
				if ( orb == null )
				{
					continue;
				}
				
				m_GatherEffects[ i ] = appEffectFactory.Create( ORB_EFFECT, orb.transform, true, true );
			}
		}
		
		if ( m_GatherAnim != null )
		{
			m_GatherAnim.Play();
		}
		
		// 1回完了してたら戻す
		if ( m_DragGroup != null )
		{
			// Resets the curtain drag amount to zero.
			m_DragGroup.SetDragRate( 0.0f );
		}
	}
	
	/// <summary>
	/// オーブ投入中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateThrowOrbs_Main( sysStateMachine state )
	{
		if ( m_GatherAnim != null )
		{
			m_GatherAnim.Update();
		}
		if ( m_FairyAnim != null )
		{
			m_FairyAnim.Update();
		}
		
		// SE再生タイミングを計測
		for ( int i = 0; i < m_OrbsGatherSE.Length; ++i )
		{
			// state.time is the time spent in this state, so the throw SE fires at once and the
			// five orb-in SEs at 1.2 to 1.6 seconds.
			if ( m_OrbsGatherSE[ i ].IsPlay( state.time ) == true )
			{
				m_OrbsGatherSE[ i ].Play();
				
				// オーブ投入時の陰陽エフェクト発生
				if ( m_OrbsGatherSE[ i ].key == "sGCOrbIn" && m_EnterObj != null )
				{
					// Moves the splash 3 units toward the camera along -z from the enter object.
					Vector3 pos = m_EnterObj.transform.position + Vector3.back * 3;	// 少しだけ手前に定義：ただし、エフェクトはUIカメラの描画範囲内で。
					appEffectFactory.Create( "UI_Gacha_splash", pos );
				}
			}
		}
		
		// アニメーション再生完了待ち
		if ( m_GatherAnim == null || m_GatherAnim.isValid == false || m_GatherAnim.IsEnd() == true )
		{
			// FindIndex returns -1 when no SE is left unplayed, so the state waits for both the
			// animation and the last orb-in SE at 1.6 seconds.
			int remain = System.Array.FindIndex( m_OrbsGatherSE, o => !o.isPlayed );

			if ( remain < 0 )
			{
				state.RequestState( "threwOrbs" );
			}
		}
	}
	
	/// <summary>
	/// オーブ投入終了.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateThrowOrbs_End( sysStateMachine state )
	{
		// Hides the orbs and stops their effects; the ripple and burst effect follow in the next
		// state.
		if ( m_GatherOrbs != null )
		{
			m_GatherOrbs.SetActive( false );
		}
		if ( m_GatherAnim != null )
		{
			m_GatherAnim.Stop();
		}
		
		// エフェクトを止める
		for ( int i = 0; i < m_GatherEffects.Length; ++i )
		{
			if ( m_GatherEffects[ i ] != null )
			{
				m_GatherEffects[ i ].Stop();
			}
		}
	}
	
	/// <summary>
	/// オーブ投入され始めた演出開始.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateThrewOrbs_Begin( sysStateMachine state )
	{
		if ( m_WaveAnim != null )
		{
			m_WaveAnim.Play();
		}
		
		// オーブ消えたときのエフェクト発生
		if ( m_GatherOrbs != null )
		{
			// The burst effect is created at the orbs' position just after they were hidden in
			// StateThrowOrbs_End.
			appEffectFactory.Create( GATHER_EFFECT, m_GatherOrbs.transform, false, false );
		}
		
		appSoundManager.instance.PlaySE( "sGCOrbLight" );
	}
	
	/// <summary>
	/// オーブ投入され始めた演出中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateThrewOrbs_Main( sysStateMachine state )
	{
		if ( m_WaveAnim != null )
		{
			m_WaveAnim.Update();
		}
		if ( m_FairyAnim != null )
		{
			m_FairyAnim.Update();
		}
		
		// 波紋が終わったか
		if ( state.time > 1.0f )
		{
			// クリスタル排出開始
			state.RequestState( "dropCrystals" );
		}
	}
	
	/// <summary>
	/// クリスタル排出開始.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateDropCrystals_Begin( sysStateMachine state )
	{
		// Each piece is shown and gets the effect matching the colour stored in Value, e.g. Value
		// 1 (GOLD) creates PIECE_EFFECT[1].
		for ( int i = 0; i < m_Pieces.Length; ++i )
		{
			m_Pieces[ i ].SetActive( true );
			m_Pieces[ i ].CreateEffect( PIECE_EFFECT[ m_Pieces[ i ].Value ] );	// 装飾によるエフェクトを生成
		}
		
		if ( m_DropAnim != null )
		{
			m_DropAnim.Play();
		}
	}
	
	/// <summary>
	/// クリスタル排出中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateDropCrystals_Main( sysStateMachine state )
	{
		if ( m_WaveAnim != null )
		{
			m_WaveAnim.Update();
		}
		if ( m_DropAnim != null )
		{
			m_DropAnim.Update();
		}
		if ( m_FairyAnim != null )
		{
			m_FairyAnim.Update();
		}

		// SE再生タイミングを計測
		int pieceNum = m_Pieces.Length;
		// The index i is both the result index and the SE index, limited to the piece count. With
		// one result only the 0.55 s entry plays; with ten, the entries cover 0.0 to 0.99 seconds.
		for ( int i = 0; i < m_CrystalDropSE.Length && i < pieceNum; ++i )
		{
			if ( m_CrystalDropSE[ i ].IsPlay( state.time ) == true )
			{
				m_CrystalDropSE[ i ].Play();
				m_CrystalPieceSeCnt++;
			}
		}

		// アニメーション再生完了待ち
		if ( m_DropAnim == null || m_DropAnim.isValid == false || m_DropAnim.IsEnd() == true )
		{
			// クリスタル排出完了待ち
			if ( m_CrystalPieceSeCnt >= pieceNum )
			{
				// Only a draw that rolled GRADEUP_CURTAIN goes through the close, recolour and
				// reopen curtain steps; all others go straight to the end wait.
				string nextState = ( ( m_FixDirFlg & ( int )FixDirection.GRADEUP_CURTAIN ) == ( int )FixDirection.GRADEUP_CURTAIN ) ? "curtainCloseWait" : "endWait";
				state.RequestState( nextState );
			}
		}
	}
	
	/// <summary>
	/// クリスタル排出終了.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateDropCrystals_End( sysStateMachine state )
	{
		if ( m_WaveAnim != null )
		{
			m_WaveAnim.Stop();
		}
		if ( m_DropAnim != null )
		{
			m_DropAnim.Stop();
		}
	}

	/// <summary>
	/// カーテン閉じ演出待機中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainCloseWait_Main( sysStateMachine state )
	{
		// A 0.5 second pause after the last crystal before the curtain closes.
		if ( state.time > 0.5f )
		{
			state.RequestState( "curtainClose" );
		}
	}
	
	/// <summary>
	/// カーテン閉じ演出開始.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainClose_Begin( sysStateMachine state )
	{
		// Closes the tween group with id 0 (TWEEN_CURTAIN_CLOSE); StateCurtainClose_Main waits on
		// IsClosed.
		m_OpenClose.Close( TWEEN_CURTAIN_CLOSE );
	}
	
	/// <summary>
	/// カーテン閉じ演出中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainClose_Main( sysStateMachine state )
	{
		if ( m_OpenClose.IsClosed == true )
		{
			state.RequestState( "curtainOpenWait" );
		}
	}
	
	/// <summary>
	/// カーテン開き演出待機中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainOpenWait_Begin( sysStateMachine state )
	{
		// 虹色に変える
		appPlayerPrefs.GachaResult.Data[] datas = ( m_Gets != null ) ? m_Gets.getDatas : null;
		// With the curtain closed, pieces marked CURTAIN are rebuilt with ignoreFixDir true, so
		// GetCrystalType now returns RAINBOW in place of the temporary GOLD. The particle effect
		// created earlier is left as it is.
		for ( int i = 0; datas != null && i < datas.Length && i < m_Pieces.Length; ++i )
		{
			if ( datas[ i ].gradeUp == appPlayerPrefs.GachaResult.GradeUp.CURTAIN )
			{
				// Result i and piece i share an index because SetupCrystals built the pieces in
				// result order.
				this.SetupCrystalObject( datas[ i ], m_Pieces[ i ].Root, true );
			}
		}
	}

	/// <summary>
	/// カーテン開き演出待機中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainOpenWait_Main( sysStateMachine state )
	{
		// 虹色の時は、一瞬待つ
		if ( state.time > 1.0f )
		{
			state.RequestState( "curtainOpen" );
		}
	}
	
	/// <summary>
	/// カーテン開き演出開始.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainOpen_Begin( sysStateMachine state )
	{
		// Reopens the tween group with id 10, the same group the player's curtain used, showing
		// the recoloured crystals.
		m_OpenClose.Open( TWEEN_CURTAIN_OPEN );
		appSoundManager.instance.PlaySE( "sGCConfirm" );
	}

	/// <summary>
	/// カーテン開き演出中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateCurtainOpen_Main( sysStateMachine state )
	{
		if ( m_OpenClose.IsOpened == true )
		{
			state.RequestState( "endWait" );
		}
	}
	
	/// <summary>
	/// ガシャ演出終了待機開始.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateEndWait_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// ガシャ演出終了待機中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateEndWait_Main( sysStateMachine state )
	{
		// Holds the final scene for 2 seconds before fading out.
		if ( state.time > 2.0f )
		{
			state.RequestState( "fadeOut" );
		}
	}

	/// <summary>
	/// フェードアウト演出開始.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateFadeOut_Begin( sysStateMachine state )
	{
		// Any leftover loading screen is destroyed first, so the black fade is the only one
		// showing.
		if ( NGUILoading.HasInstance() == true )
		{
			NGUILoading.Destroy();
		}
		
		NGUILoading.Create( "loading_black", true );
	}
	
	/// <summary>
	/// フェードアウト演出中.
	/// </summary>
	/// <param name="state">ステート</param>
	private void StateFadeOut_Main( sysStateMachine state )
	{
		NGUIWindowBase window = NGUILoading.instance.current;
		
		// 開きが完了してから
		if ( window == null || window.IsOpened() == true )
		{
			viewController.Pop();
			appHomeGachaResultView view = new appHomeGachaResultView( "gachaResult" );
			if( view != null )
			{
				// A maintenance notice received during the presentation is passed on so the result
				// view can act on it.
				if( m_IsReceivedMaintenance )
				{
					view.SetMaintenance();
				}
				viewController.Push( "gachaResult", view );
			}
		}
	}
	#endregion
	
	#region FixDirection
	/// <summary>
	/// 世界演出用情報を算出する.
	/// </summary>
	/// <param name="gets">ガシャ排出情報</param>
	private void CalcFixDirection( appPlayerPrefs.GachaResult gets )
	{
		// With no results, m_FixDirFlg stays 0 and m_GachaCondition stays NONE, so no optional
		// effects play.
		if ( gets == null )
		{
			return;
		}

		// 単発か複数回か
		appPlayerPrefs.GachaResult.Data[] datas = gets.getDatas;
		if ( datas != null )
		{
			// Ten or more results count as TENS (the threshold is the value 10 of
			// TWEEN_CURTAIN_OPEN), and anything fewer counts as SINGLE.
			m_GachaCondition = ( datas.Length >= TWEEN_CURTAIN_OPEN ) ? FixDirectionCondition.TENS : FixDirectionCondition.SINGLE;
		}
		
		// 条件を満たす演出調整パラメータを取得し、重みつき抽選用の重みを算出
		m_FixDirFlg = 0;
		int weightTotal = 0;
		// The total weight counts only the entries drawable under this condition. SINGLE keeps the
		// four NONE entries, giving 4 × 10 = 40; TENS keeps all six, giving 5 × 10 + 50 = 100.
		for ( int i = 0; i < FIX_DIRECTION_TABLE.Length; ++i )
		{
			if ( CheckFixDirectionConditionAccord( m_GachaCondition, FIX_DIRECTION_TABLE[ i ].condition ) == true )
			{
				weightTotal += FIX_DIRECTION_TABLE[ i ].weight;
			}
		}
	
		// Each result is rolled on its own and the bits are OR-ed together, so two qualifying
		// results can turn on two different effects.
		for ( int i = 0; datas != null && i < datas.Length; ++i )
		{
			// それぞれ演出調整できるか決める
			FixDirection type = GetFixDirectionType( datas[ i ], m_GachaCondition, weightTotal );
			
			m_FixDirFlg |= ( int )type;
			
			// 演出調整タイプ固有のセットアップ
			switch ( type )
			{
				// 虹カーテン
				case FixDirection.GRADEUP_CURTAIN:
					// Marks the result so GetCrystalType first shows it gold, and
					// StateCurtainOpenWait_Begin later turns it rainbow behind the closed curtain.
					datas[ i ].gradeUp = appPlayerPrefs.GachaResult.GradeUp.CURTAIN;
					break;
					
				// 虹結果
				case FixDirection.GRADEUP_RESULT:
					datas[ i ].gradeUp = appPlayerPrefs.GachaResult.GradeUp.RESULT;
					break;
			}
		}
	}
	
	/// <summary>
	/// 世界演出の発生条件が合致するかどうかを判定する.
	/// </summary>
	/// <returns><c>true</c>, if fix direction condition accord was checked, <c>false</c> otherwise.</returns>
	/// <param name="condA">条件</param>
	/// <param name="condB">条件</param>
	private bool CheckFixDirectionConditionAccord( FixDirectionCondition condA, FixDirectionCondition condB )
	{
		// Either side being NONE counts as a match; otherwise both conditions must be equal.
		if ( condA == FixDirectionCondition.NONE || condB == FixDirectionCondition.NONE )
		{
			return true;
		}
		return ( condA == condB );
	}
	
	/// <summary>
	/// 世界演出種類を取得する.
	/// </summary>
	/// <returns>世界演出種類</returns>
	/// <param name="data">ガシャデータ</param>
	/// <param name="condition">発生条件</param>
	/// <param name="weightTotal">重み合計</param>
	private FixDirection GetFixDirectionType( appPlayerPrefs.GachaResult.Data data, FixDirectionCondition condition, int weightTotal )
	{
		// Only character results can trigger an effect, and only when the character data is found
		// and its rarity is 5 or more.
		if ( data.IsChar == false )
		{
			return FixDirection.NONE;
		}
		
		appNetworkElement.DataChara dataChara = new appNetworkElement.DataChara();
		if ( appPlayerPrefs.TryGetCharaData( data.charDataId, out dataChara ) == false )
		{
			return FixDirection.NONE;
		}
		
		// 5以上のレアリティか
		int rarity = dataChara.param.GetRarity();
		if ( rarity < 5 )
		{
			return FixDirection.NONE;
		}
		
		// 条件を満たすかどうかを先に確認する
		int fixDirParamRate = ( condition == FixDirectionCondition.SINGLE ) ? FIX_DIRECTION_RATE_SINGLE : FIX_DIRECTION_RATE_TENS;
		// Random.Range with int arguments returns 0 to 99, so SINGLE succeeds on 0 to 49 (50%),
		// while TENS and NONE use 40 (0 to 39).
		bool isFixDir = Random.Range( 0, 100 ) < fixDirParamRate;
		if ( isFixDir == false )
		{
			return FixDirection.NONE;
		}
		
		// 重みつき抽選
		int randWeight = Random.Range( 0, weightTotal );
		int weight = 0;
		FixDirectionParam fixDirParam = new FixDirectionParam();
		for ( int i = 0; i < FIX_DIRECTION_TABLE.Length; ++i )
		{
			// 実行可能でないなら抽選対象としてカウントしない
			if ( CheckFixDirectionConditionAccord( condition, FIX_DIRECTION_TABLE[ i ].condition ) == false )
			{
				continue;
			}
			
			weight += FIX_DIRECTION_TABLE[ i ].weight;
			if ( randWeight <= weight )
			{
				fixDirParam = FIX_DIRECTION_TABLE[ i ];
				break;
			}
		}
		
		// Returns NONE from the default struct if no entry was reached.
		return fixDirParam.type;
	}
	#endregion

	/// <summary>
	/// クリスタルをセットアップする.
	/// </summary>
	/// <returns>クリスタルの色.</returns>
	/// <param name="data">ガシャ排出情報</param>
	/// <param name="root">対象ルートオブジェクト</param>
	/// <param name="ignoreFixDir">演出調整無視フラグ</param>
	private Type SetupCrystalObject( appPlayerPrefs.GachaResult.Data data, GameObject root, bool ignoreFixDir )
	{
		if ( data == null || root == null )
		{
			return Type.NORMAL;
		}
		
		// Only the child crystal for the chosen colour stays active; S_Crystal1 to S_Crystal3
		// match NORMAL, GOLD and RAINBOW in order.
		Type cIdx = GetCrystalType( data, ignoreFixDir );
		
		// 色が該当するクリスタルだけ表示する
		for ( int j = 0; j < ( int )Type.MAX; ++j )
		{
			GameObject tgt = GameObjectUtil.FindChildAll( root, "S_Crystal" + ( j + 1 ).ToString() );
			if ( tgt != null )
			{
				tgt.SetActive( j == ( int )cIdx );
			}
		}
		
		return cIdx;
	}
	
	/// <summary>
	/// クリスタルのタイプを取得する.
	/// </summary>
	/// <returns>クリスタルのタイプ</returns>
	/// <param name="data">ガシャ排出情報</param>
	/// <param name="ignoreFixDir">演出調整無視フラグ</param>
	private Type GetCrystalType( appPlayerPrefs.GachaResult.Data data, bool ignoreFixDir )
	{
		// Rarity comes from character data or from item buildup data. A result that is neither, or
		// whose data cannot be found, falls back to NORMAL.
		if ( data == null )
		{
			return Type.NORMAL;
		}
		
		// レアリティ
		int rarity = 0;
		if ( data.IsChar == true )
		{
			appNetworkElement.DataChara dataChara = new appNetworkElement.DataChara();
			if ( appPlayerPrefs.TryGetCharaData( data.charDataId, out dataChara ) == false )
			{
				return Type.NORMAL;
			}
			appCharaParam.Data param = appCharaParam.GetData( dataChara.char_id );
			if ( param == null )
			{
				return Type.NORMAL;
			}
			rarity = param.GetRarity();
		}
		else if ( data.IsItem == true )
		{
			appItemParam.BuildupData param = appItemParam.GetBuildupData( data.item.item_id );
			if ( param == null )
			{
				return Type.NORMAL;
			}
			rarity = param.GetRarity();
		}
		
		// 虹色を抽選
		Type ret = Type.NORMAL;
		// Rarity 3 or less is NORMAL, 4 is GOLD and 5 or more is RAINBOW. For example, a rarity 5
		// character marked GRADEUP_CURTAIN gives GOLD while ignoreFixDir is false and RAINBOW once
		// it is true.
		if ( rarity <= 3 )
		{
			// NOP: 通常
		}
		else if ( rarity <= 4 )
		{
			ret = Type.GOLD;
		}
		else
		{
			// グレードアップ演出対象なら一旦金色
			if ( data.gradeUp != appPlayerPrefs.GachaResult.GradeUp.NONE && ignoreFixDir == false )
			{
				ret = Type.GOLD;
			}
			else
			{
				ret = Type.RAINBOW;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// カーテンが開いたかどうかを判定する.
	/// </summary>
	/// <returns><c>true</c>, if curtain open was ised, <c>false</c> otherwise.</returns>
	/// <param name="dragGroup">ドラッググループ</param>
	private bool IsCurtainOpen( appUIDragObjectGroup dragGroup )
	{
		if ( dragGroup == null )
		{
			return false;
		}

		// The curtain counts as open only after release, with no drag in progress, and when the
		// group's drag rate is at least 0.4. A curtain let go at 0.3 does not open.
		return ( m_DragGroup.IsDraggingInGroup() == false && m_DragGroup.GetGroupDragRate( false ) >= CURTAIN_OPEN_THRETHOLD );
	}
	#endregion
}

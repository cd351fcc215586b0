/*
 * Holds the home screen's shared state behind one static instance, plus a static table of exchange
 * reward patterns. Create builds the holder object if none exists and records the main view, and
 * Awake registers the instance and attaches a home camera to the main camera. Screens read and
 * write the selected item, the material list, the quest and deck context, the composite items and
 * found friends through this instance, and Release destroys it. Touch input is recorded in a FIFO
 * queue of HomeInputQueue entries that callers enqueue, peek and dequeue. Each exchange pattern
 * reads its luck thresholds from the group that owns it.
 */
using System.Collections.Generic;
using UnityEngine;

public class appHomeParams : MonoBehaviour
{
	/// <summary>
	/// 交換突合のパターン設定
	/// </summary>
	public class ExchangeGroup
	{
		/// <summary>
		/// 突合クラスの基礎情報
		/// </summary>
		public class Params
		{
			/// <summary>
			/// Shared counter that every Params constructor post-increments, so ids are unique
			/// within the process and follow construction order; the two entries in ExchangeParams
			/// receive consecutive ids in the order they are written.
			/// </summary>
			private static int sId = 1;
			
			/// <summary>
			/// Back-reference set by SetParentGroup; until then it is null and both luck properties
			/// below return 0.
			/// </summary>
			private ExchangeGroup	m_Group;

			//突合に必要な幸運値
			public int NeedLuckSum	{ get { return (m_Group != null) ? m_Group.NeedLuckSum : 0; } }
			public int NeedLuckOne	{ get { return (m_Group != null) ? m_Group.NeedLuckOne : 0; } }

			//パターン番号
			private int m_ParamId;
			public int PatternId	{ get { return m_ParamId; } }

			//報酬アイテムのID
			private int m_RewardId;
			public int RewardId		{ get { return m_RewardId; } }

			//報酬アイテムの交換数
			private int m_RewardNum;
			public int RewardNum	{ get { return m_RewardNum; } }

			//対象アイテムの交換限界個数
			private int m_ExcLimit;
			public int ExcLimit		{ get { return m_ExcLimit; } }

			//交換対象のレアリティ
			private int m_NeedRarity;
			public int NeedRarity	{ get { return m_NeedRarity; } }

			//突合メッセージ
			private string m_Message = string.Empty;
			public string Message	{ get { return m_Message; } }

			//------------------------------------------

			public Params(int rewardId, int rewardNum, int excLimit, int needRarity, string message)
			{
				m_ParamId = sId++;
				m_RewardId = rewardId;
				m_RewardNum = rewardNum;
				m_ExcLimit = excLimit;
				m_NeedRarity = needRarity;
				m_Message = message;
			}

			public void SetParentGroup(ExchangeGroup grp)
			{
				m_Group = grp;
			}
		}

		//---------------------------------------------------------

		private int m_NeedLuckSum;
		public int NeedLuckSum	{ get { return m_NeedLuckSum; } }

		private int m_NeedLuckOne;
		public int NeedLuckOne	{ get { return m_NeedLuckOne; } }

		/// <summary>
		/// Starts as an empty array so Param is never null before construction; Param hands back
		/// this same array object, not a copy.
		/// </summary>
		private Params[] m_Params = new Params[0];
		public Params[] Param	{ get { return m_Params; } }

		//---------------------------------------------------------

		//コンストラクタ
		public ExchangeGroup(Params[] param, int needLuckSum, int needLuckOne)
		{
			// param must be non-null because the loop below dereferences it, and the array is kept
			// by reference.
			m_Params = param;
			m_NeedLuckSum = needLuckSum;
			m_NeedLuckOne = needLuckOne;
			foreach (var p in param)
			{
				// Attaching this group is what makes each pattern's NeedLuckSum and NeedLuckOne
				// non-zero.
				p.SetParentGroup(this);
			}
		}
	}

	/// <summary>
	/// 交換突合のGroup設定
	/// </summary>
	public static readonly ExchangeGroup[] ExchangeParams = new ExchangeGroup[]
	{
		//配列内の指定された数により最低保証ガチャ１回か最低保証ガチャ２回か通常ガチャの
		//突合が行われ要求幸運値をこえていれば交換対象のリストが作成されるか通常ガチャしか引けない
		new ExchangeGroup(
			//テスト用
			new ExchangeGroup.Params[]
			{
				new ExchangeGroup.Params(11900206, 5, 5, 1, "サンプル引き換え１"),
			}, 30, 1),
			
		//本番用（2013.11.28時点）
		new ExchangeGroup(
			new ExchangeGroup.Params[]
			{
				new ExchangeGroup.Params(11900206, 13, 2, 3, "サンプル引き換え２"),
			}, 90, 40),
	};

	/// <summary>
	/// Assigned both by Awake and by Create; Release clears it.
	/// </summary>
	private	static	appHomeParams	m_Instance = null;
	public	static	appHomeParams	Instance { get { return m_Instance; } }

	// ホーム本体へのインスタンス
	private	static	appHomeMainView	m_MainViewInstance = null;
	/// <summary>
	/// Create replaces this on every call, even when the instance already exists, and Release sets
	/// it to null.
	/// </summary>
	public	static	appHomeMainView	mainView { get { return m_MainViewInstance; } }

	// 選んでいる選択素材
	private	long	m_Selected			= 0;
	/// <summary>
	/// Zero means nothing is selected; ResetSelected writes 0.
	/// </summary>
	public	long	Selected { get { return m_Selected; } }

	// キャラクターとデッキに入れる候補強化素材のIDリスト
	private	List<long>	m_Materials		= new List<long>();
	/// <summary>
	/// Returns the live list, so changes callers make are seen by IsFree and SetSelected.
	/// </summary>
	public	List<long>	Materials { get { return m_Materials; } }

	// クエストで使用
	// 現状の使用理由
	//　HomeStateTop -> HomeStateItemEnhanceTop -> HomeStateItemEnhanceSelect
	//　HomeStateEnhanceTop -> HomeStateEnhanceSelect
	private	bool						m_IsQuest			= false;
	public	bool						IsQuest { get { return m_IsQuest; } set { m_IsQuest = value; } }

	private appCommonParam.StageCategory m_StageCategory = appCommonParam.StageCategory.NORMAL;
	public appCommonParam.StageCategory StageCategory { get { return m_StageCategory; } }

	private string m_QuestId = string.Empty;
	public string QuestId { get { return m_QuestId; } }
	
	// デッキ情報に表示する予定だったキャラクター
	private long m_SelectIdInDeck;
	public long SelectIdInDeck {
		get { return m_SelectIdInDeck; }
		set { m_SelectIdInDeck = value; }
	}

	// 遷移前に表示してもらう対象の選択索引
	// 1 ~ 5
	private int m_SelectIdxInDeck = 0;
	public int SelectIdxInDeck {
		get { return m_SelectIdxInDeck; }
		set { m_SelectIdxInDeck = value; }
	}

	private int m_DeckIndex = 0;
	public int DeckIndex {
		get { return m_DeckIndex; }
		set { m_DeckIndex = value; }
	}

	private bool m_IsDeckInHistory;
	public bool IsDeckInHistory
	{
		get { return m_IsDeckInHistory; }
		set { m_IsDeckInHistory = value; }
	}

	// 合成で指定する素材
	appNetworkElement.DataSendBuildupItem[] m_CompositeItems = new appNetworkElement.DataSendBuildupItem[0];

	// フレンド検索で新規に発見したフレンド
	appNetworkElement.DataUserSummary[]	m_FoundFriends		= null;

	// バディキャラクター
	appPlayerPrefs.BuddyInfo	m_BuddyData					= null;
	public appPlayerPrefs.BuddyInfo BuddyData
	{
		get { return m_BuddyData; }
		set	{ m_BuddyData = value; }
	}

	appHomeCamera	m_HomeCamera					= null;
	public appHomeCamera HomeCamera { get { return m_HomeCamera; } }

	//入力を受け付けるために次状態に切り替えたかチェックする（リトライボタンなどの戻る推奨バトン用）
	private Queue<HomeInputQueue>	m_InputQueue = new Queue<HomeInputQueue>();

	/// <summary>
	/// 初期化
	/// </summary>

	void Awake()
	{
		// Registering here means the component added in Create becomes the instance, and any later
		// Awake would replace it.
		m_Instance = this;
		name = "HomeParams";

		Camera camera = Camera.main;
		// Without a main camera HomeCamera stays null, so callers must check it.
		if ( camera != null )
		{
			m_HomeCamera = camera.gameObject.AddComponent<appHomeCamera>();
		}
	}

	/// <summary>
	/// 素材として選択されているかを調べる
	/// </summary>
	public bool IsFree( long id )
	{
		// An id is free only when it is neither the selected id nor in Materials. Because 0 marks
		// no selection, IsFree(0) returns false while nothing is selected.
		if ( m_Selected == id )
		{
			return false;
		}
	
		for ( int i = 0; i < m_Materials.Count; ++i )
		{
			if ( m_Materials[i] == id )
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 合成に使用するアイテムを取得する
	/// </summary>
	public appNetworkElement.DataSendBuildupItem[] GetCompositeItems()
	{
		return m_CompositeItems;
	}

	/// <summary>
	/// 発見したフレンドを取得する
	/// </summary>
	public appNetworkElement.DataUserSummary[] GetFoundFriends()
	{
		return m_FoundFriends;
	}

	/// <summary>
	/// 選択状態のキャラクターを設定する(通常リスト)
	/// </summary>
	public void SetSelected( long id )
	{
		m_Selected = id;

		// デッキリストに選択したキャラクターがいたら除く
		int index = m_Materials.FindIndex(o => o == id);
		if ( index >= 0 )
		{
			this.m_Materials.RemoveAt(index);
		}
	}

	/// <summary>
	/// 選択状態のキャラクターの設定を解除する
	/// </summary>
	public void ResetSelected()
	{
		// Clearing the selection does not put the id back into Materials.
		m_Selected = 0;
	}

	/// <summary>
	/// カテゴリー名を設定する
	/// </summary>
	public void SetStageCategory( appCommonParam.StageCategory category )
	{
		m_StageCategory = category;
	}

	/// <summary>
	/// クエストIDを設定する
	/// </summary>
	public void SetQuestId(string id)
	{
		m_QuestId = id;
	}

	/// <summary>
	/// 合成に使用するアイテムを設定する
	/// </summary>
	public void SetCompositeItems( appNetworkElement.DataSendBuildupItem[] items )
	{
		m_CompositeItems = items;
	}

	/// <summary>
	/// フレンドを設定する
	/// </summary>
	public void SetFoundFriend( appNetworkElement.DataUserSummary found )
	{
		// Replaces any earlier result with a one-element array.
		m_FoundFriends = new appNetworkElement.DataUserSummary[] { found };
	}

	/// <summary>
	/// フレンドを設定する
	/// </summary>
	public void SetFoundFriend( appNetworkElement.DataUserSummary[] founds )
	{
		m_FoundFriends = founds;
	}

	/// <summary>
	/// 生成
	/// </summary>
	public static void Create(appHomeMainView mainView)
	{
		// A new GameObject is created only when no instance exists; its Awake sets m_Instance
		// during AddComponent, and the assignment then stores the same component.
		if (m_Instance == null)
		{
			GameObject obj = new GameObject();
			if (obj != null)
			{
				m_Instance = obj.AddComponent<appHomeParams>();
			}
		}
		m_MainViewInstance = mainView;
	}

	/// <summary>
	/// 解放
	/// </summary>
	public static void Release()
	{
		if (m_Instance != null)
		{
			// DestroyImmediate removes the object at once, and clearing the field lets the next
			// Create build a fresh one.
			DestroyImmediate(m_Instance.gameObject);
			m_Instance = null;
		}
		m_MainViewInstance = null;
	}
	
	#region 入力受け付けるかチェックのキュー
	//指定の画面遷移は許可しないキューに入れた場合、正しい遷移が始まるまで入力を受け付けないように変更する。
	//遷移は一つずつ行わなければならないという考えをもとに設計してあります。（一つでも間違えると例外落ち）
	//元々あったViewControllerの入力ブロックと役割は同じだが、
	//ボタン連打で遷移した場合に例外落ちが始まる部分に関しても入力不可にしたほうがいい気がしたので

	public class HomeInputQueue
	{
		/// <summary>
		/// The payload fields strValue and lValue carry optional extra data for the touch; both
		/// default to empty and 0.
		/// </summary>
		public	string	viewName = string.Empty;//ボタンを押された遷移先のビューの名前（ボタンを押された場所のBladeだといいかも）
		public int touchEvent = 0;
		public string strValue = string.Empty;
		public long lValue = 0;
	}
	
	//ビューにタッチが入ったときに呼ぶと入力キューに入れられる
	public void EnqueueInput(string viewName, int touchEvent)
	{
		// Short form with an empty string and 0 as the extra values.
		EnqueueInput(viewName, touchEvent, string.Empty, 0);
	}
	
	public void EnqueueInput(string viewName, int touchEvent, string val1, long val2)
	{
		HomeInputQueue routine = new HomeInputQueue();
		
		routine.viewName = viewName;
		routine.touchEvent = touchEvent;
		routine.strValue = val1;
		routine.lValue = val2;
		
		// FIFO order, so DequeueInput returns touches in the order they arrived.
		this.m_InputQueue.Enqueue(routine);
	}

	public HomeInputQueue DequeueInput()
	{
		// Queue.Dequeue throws on an empty queue; this check turns that case into a null return.
		if(m_InputQueue.Count > 0)
		{
			return m_InputQueue.Dequeue();
		}
		return null;
	}

	public int GetInputQueueNum()
	{
		return m_InputQueue.Count;
	}

	//一番上のオブジェクトを調べる -> popしない
	public HomeInputQueue GetTopQueue()
	{
		if(m_InputQueue.Count > 0)
		{
			// Peek leaves the entry in place, so GetInputQueueNum does not change.
			return m_InputQueue.Peek();
		}

		return null;
	}

	#endregion
}

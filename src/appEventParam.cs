/*
 * Holds two kinds of static stage state: timed stage events decoded from server records into four
 * dictionaries by stage category, and a clear-progress graph of ClearInfo nodes built from stage
 * parameters and server clear records. Load passes event records through Decode, which files each
 * one under its stage's category. GetStamina and the per-category getters then read those lists
 * and apply only events whose start and end times bracket the current server time.
 * CreateStageClearGraph must run before the clear queries: it rebuilds every node, links the nodes
 * through each stage's opening conditions, applies clear data, and picks a head node from which
 * GetLatestQuestId walks forward. IsStageOpen, IsQuestClear and the clear-time getters all read
 * that shared graph and fall back to false, null or 999.99 for unknown stages.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Linq;
using System.Runtime.Serialization;//追加

//=============================================================================
/*!
 *  @brief イベント用パラメータ
 */
//=============================================================================
public static class appEventParam
{
	//---------------------------------------------
	/*! @brief 登録データリスト */
	//---------------------------------------------
	private static Dictionary<long, EventInfo> m_NormalDatas = new Dictionary<long, EventInfo>();
	/// <summary>
	/// Like the normal list, each of these maps a stage id to the EventInfo holding every event
	/// record Decode filed for that stage. The three cover the event, ticket and hard categories.
	/// </summary>
	private static Dictionary<long, EventInfo> m_EventDatas  = new Dictionary<long, EventInfo>();
	private static Dictionary<long, EventInfo> m_TicketDatas = new Dictionary<long, EventInfo>();
	private static Dictionary<long, EventInfo> m_HardDatas = new Dictionary<long, EventInfo>();
	//---------------------------------------------
	/*! @brief その日クリア情報 */
	//---------------------------------------------
	private static Dictionary<long, ClearInfo> m_ClearInfos = new Dictionary<long, ClearInfo>();
	/// <summary>
	/// Root of the clear graph: a normal-category node with no preconditions, chosen in
	/// CreateStageClearGraph and used as the starting point of the walk in GetLatestQuestId. It
	/// stays null until such a node is found.
	/// </summary>
	private static ClearInfo m_Head = null;

	/*!
	 * @brief 指定のステージクリア情報を取得する
	 */
	public static ClearInfo GetClearInfo(long stageId)
	{
		// Returns the node itself, so callers see later UpdateInfo calls on it; unknown ids give
		// null.
		if (m_ClearInfos.ContainsKey(stageId))
		{
			return m_ClearInfos[stageId];
		}
		return null;
	}

	/*!
	 * @brief ステージクリアの関係図作成
	 */
	public static void CreateStageClearGraph(appNetworkElement.DataQuest[] datas)
	{
		// The graph is rebuilt from scratch on each call. If either category below has no stage
		// data, the method returns with the table left empty, so every later open or clear query
		// answers false.
		m_ClearInfos.Clear();

		appStageParam.Data[] normals = appStageParam.GetDatas(appCommonParam.StageCategory.NORMAL);
		if ((normals == null) || (normals.Length == 0))
		{
			appDebugMenu.LogWarning("normal data none");
			return;
		}

		appStageParam.Data[] hards   = appStageParam.GetDatas(appCommonParam.StageCategory.HARD);
		if ((hards == null) || (hards.Length == 0))
		{
			appDebugMenu.LogWarning("hard data none");
			return;
		}

		// ID 作成
		foreach (var normal in normals)
		{
			// Every node must exist before any CreateLink call, because linking looks up each
			// precondition id in m_ClearInfos. Add throws if a stage id repeats across the two
			// category lists.
			long stageId = normal.GetIdToLong();
			m_ClearInfos.Add(stageId, new ClearInfo(appCommonParam.StageCategory.NORMAL, stageId));
		}
		foreach (var hard in hards)
		{
			long stageId = hard.GetIdToLong();
			m_ClearInfos.Add(stageId, new ClearInfo(appCommonParam.StageCategory.HARD, stageId));
		}

		//@memo インベント系は多くないのと、基本的に常に更新されるので、スルーする

		if (m_ClearInfos.Count > 0)
		{
			// リンク作成
			foreach (var info in m_ClearInfos)
			{
				// Linking runs once per node and fills both directions: each node records its
				// preconditions and appends itself to each precondition's successor list.
				info.Value.CreateLink();
			}

			// データ設定
			if ((datas != null) && (datas.Length > 0))
			{
				foreach (var data in datas)
				{
					// Server records for stages outside the normal and hard lists are added here
					// as nodes that never had CreateLink run, so they have no preconditions.
					SetStageClearData(data);
				}
			}

			// 頭取得
			foreach (var info in m_ClearInfos)
			{
				if (info.Value.category != appCommonParam.StageCategory.NORMAL)
				{
					continue;
				}

				// A node with no preconditions (opening condition 0, or none at all) is a root.
				// When several normal nodes qualify, the last one met in dictionary enumeration
				// becomes m_Head.
				if (info.Value.preCondCount == 0)
				{
					m_Head = info.Value;
				}
			}
		}
	}

	/*!
	 * @brief ステージのクリア情報を設定する
	 */
	public static void SetStageClearData(appNetworkElement.DataQuest data)
	{
		// Existing nodes are updated in place so their links survive. An unknown stage id is added
		// only when appStageParam knows the stage, taking its category from there; otherwise the
		// record is dropped.
		if (m_ClearInfos.ContainsKey(data.stage_id))
		{
			m_ClearInfos[data.stage_id].UpdateInfo(data);
		}
		else
		{
			appStageParam.Data stage = appStageParam.GetData(data.stage_id);
			if (stage != null)
			{
				m_ClearInfos.Add(data.stage_id, new ClearInfo(stage.GetCategory(), data.stage_id));
				m_ClearInfos[data.stage_id].UpdateInfo(data);
			}
		}
	}

	/*!
	 * @brief ステージが開放されているかを調べる
	 */
	public static bool IsStageOpen(long stageId)
	{
		if (m_ClearInfos.ContainsKey(stageId))
		{
			// Unknown stage ids count as closed.
			return m_ClearInfos[stageId].IsOpen();
		}
		return false;
	}

	/*!
	 * @brief ステージクリア情報を取得
	 */
	public static bool GetClearDatas(long stageId, out appNetworkElement.DataQuest clearData)
	{
		// clearData gets the default value when the id is unknown. The return value reports
		// whether the stage is open, not whether it is cleared, while clearData is filled for any
		// known stage.
		clearData = default(appNetworkElement.DataQuest);
		if (m_ClearInfos.ContainsKey(stageId))
		{
			var info = m_ClearInfos[stageId];
			clearData = info.clearData;
			return info.IsOpen();
		}
		return false;
	}

	/*!
	 * @brief ステージクリアタイム情報を取得
	 */
	public static ClearInfo.RecordTimes GetClearTimes(long stageId)
	{
		if (m_ClearInfos.ContainsKey(stageId))
		{
			return m_ClearInfos[stageId].recordTimes;
		}
		return null;
	}

	/*!
	 * @brief 指定のクエストの最速クリアタイムを取得
	 */
	public static float GetClearTime(long stageId, long questId, bool isMulti)
	{
		var times = GetClearTimes(stageId);
		if (times == null)
		{
			return ClearInfo.RecordTimes.CLEAR_TIME_DEFAULT;
		}

		// Falls back to CLEAR_TIME_DEFAULT both for an unknown stage and for a quest with no
		// recorded time, so 999.99 means no record either way.
		return (isMulti) ? times.GetClearTimeMulti(questId) : times.GetClearTimeSingle(questId);
	}

	/*!
	 * @brief 指定のクエストがクリア済みか 
	 */
	public static bool IsQuestClear(long questId)
	{
		// Looks up the owning stage by the quest id as a string, and the stage must be open. The
		// quest's position in the stage's quest array is the bit index checked in the clear data;
		// for example, a quest found at index 2 is clear when clearData.IsClear(2) holds.
		var stage = appStageParam.GetDataFromQuestId(questId.ToString());
		appNetworkElement.DataQuest clearData;
		if ((stage != null) && GetClearDatas(stage.GetIdToLong(), out clearData))
		{
			var quests = stage.GetQuests();
			if ((quests != null) && (quests.Length > 0))
			{
				for (int i = 0; i < quests.Length; ++i)
				{
					if ((quests[i] != null) && (quests[i].GetIdToLong() == questId))
					{
						if (clearData.IsClear((int)i))
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}




	/*!
	 * @brief 最もクリアが進んだクエストIdを取得
	 */
	public static long GetLatestQuestId()
	{
		if (m_ClearInfos.Count == 0)
		{
			// -1 signals an empty graph.
			return -1L;
		}

		// 頭は確実に存在する(クリアデータが無い場合は最初のステージ)
		if (m_Head == null)
		{
			// Without a head, the first key in dictionary enumeration order is returned instead.
			var array = m_ClearInfos.Keys.ToArray();
			if ((array != null) && (array.Length > 0))
			{
				return array[0];
			}
			return -1L;
		}

		ClearInfo now = m_Head;

		// m_Head が存在する = m_ClearInfos.Count > 0 のため、このループは基本通る
		for (;;)
		{
			// Walks forward along the first successor only, stopping at a stage with no successors
			// or at the first stage whose IsClearAll over all its quests is false. For example,
			// with A leading to B leading to C, where A and B are fully cleared and C is not, the
			// walk returns C's stage id.
			if (now.postConds.Count == 0)
			{
				break;
			}

			if (now.IsClearAll() == false)
			{
				break;
			}

			now = now.postConds[0];
		}

		return now.stageId;
	}

	/*!
	 * @brief 全てのクエストがクリア済みか 
	 */
	public static bool IsClearAllNormalQuest()
	{
		if ((m_ClearInfos.Count == 0) || (m_ClearInfos == null))
		{
			return false;
		}

		// Only normal-category nodes count, so hard stages and nodes added from other categories
		// never block a true result. An empty graph answers false.
		foreach (var key in m_ClearInfos)
		{
			if ((key.Value != null) && (key.Value.category == appCommonParam.StageCategory.NORMAL))
			{
				if (key.Value.IsClearAll() == false)
				{
					return false;
				}
			}
		}

		return true;
	}




	/*===========================================================================*/
	/*! 
	 * @biref 有効なパラメータを有しているか.
	 *
	 * @return  有効な場合は 'true' が返却される.
	 */
	//---------------------------------------------------------------------------
	public static bool isValid
	{
		// True as soon as any of the four category tables holds at least one stage.
		get { return m_NormalDatas.Count > 0 || m_EventDatas.Count > 0 || m_TicketDatas.Count > 0 || m_HardDatas.Count > 0; }
	}

	/*===========================================================================*/
	/*! 
	 * @biref ノーマルパラメータリストを取得.
	 *
	 * @return  ノーマルパラメータリスト が返却される.
	 */
	//---------------------------------------------------------------------------
	public static Dictionary<long, EventInfo> normalDatas
	{
		get { return m_NormalDatas; }
	}

	/*===========================================================================*/
	/*! 
	 * @biref イベントパラメータリストを取得.
	 *
	 * @return  イベントパラメータリスト が返却される.
	 */
	//---------------------------------------------------------------------------
	public static Dictionary<long, EventInfo> eventDatas
	{
		get { return m_EventDatas; }
	}

	/*===========================================================================*/
	/*! 
	 * @biref チケットパラメータリストを取得.
	 *
	 * @return  チケットパラメータリスト が返却される.
	 */
	//---------------------------------------------------------------------------
	public static Dictionary<long, EventInfo> ticketData
	{
		get { return m_TicketDatas; }
	}

	/*===========================================================================*/
	/*! 
	 * @biref Hardパラメータリストを取得.
	 *
	 * @return Hardパラメータリスト が返却される.
	 */
	//---------------------------------------------------------------------------
	public static Dictionary<long, EventInfo> hardData
	{
		get { return m_HardDatas; }
	}

	/*===========================================================================*/
	/*! 
	 * @biref 初期化.
	 */
	//---------------------------------------------------------------------------
	public static void Initialize()
	{
		// Only the event tables are cleared; the clear graph in m_ClearInfos is rebuilt separately
		// by CreateStageClearGraph.
		m_NormalDatas.Clear();
		m_EventDatas.Clear();
		m_TicketDatas.Clear();
		m_HardDatas.Clear();
	}

	/*===========================================================================*/
	/*! 
	 * @biref ロード.
	 *
	 * @param[in] eventDatas
	 */
	//---------------------------------------------------------------------------
	public static void Load( appNetworkElement.DataStageEvent[] eventDatas )
	{
		// Decode's result is discarded. With null or empty input, Decode returns before clearing,
		// so the previously loaded tables are kept.
		Decode( eventDatas );
	}

	/*===========================================================================*/
	/*! 
	 * @biref ノーマルパラメータ数を取得.
	 *
	 * @return  ノーマルパラメータ値が返却される.
	 */
	//---------------------------------------------------------------------------
	public static int GetNormalDataNum()
	{
		if( m_NormalDatas != null )
		{
			return m_NormalDatas.Count;
		}

		return 0;
	}

	/*===========================================================================*/
	/*! 
	 * @biref イベントパラメータ数を取得.
	 *
	 * @return  イベントパラメータ値が返却される.
	 */
	//---------------------------------------------------------------------------
	public static int GetEventDataNum()
	{
		if( m_EventDatas != null )
		{
			return m_EventDatas.Count;
		}

		return 0;
	}

	/*===========================================================================*/
	/*! 
	 * @biref チケットパラメータ数を取得.
	 *
	 * @return  チケットパラメータ値が返却される.
	 */
	//---------------------------------------------------------------------------
	public static int GetTicketDataNum()
	{
		if( m_TicketDatas != null )
		{
			return m_TicketDatas.Count;
		}

		return 0;
	}

	/*===========================================================================*/
	/*! 
	 * @biref Hardパラメータ数を取得.
	 *
	 * @return  Hardパラメータ値が返却される.
	 */
	//---------------------------------------------------------------------------
	public static int GetHardDataNum()
	{
		if( m_HardDatas != null )
		{
			return m_HardDatas.Count;
		}

		return 0;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のステージＩＤのパラメータを取得.
	 *
	 * @param[in] stageId パラメータ.
	 * 
	 * @return  当該ステージＩＤのパラメータを返却する.
	 */
	//---------------------------------------------------------------------------
	public static EventInfo GetNormalValue( int stageId )
	{
		EventInfo result = null;
		// The int id widens to the long dictionary key.
		if( m_NormalDatas.TryGetValue( stageId, out result ) == true )
		{
			return result;	
		}

		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のステージＩＤのパラメータを取得.
	 *
	 * @param[in] stageId パラメータ.
	 * 
	 * @return  当該ステージＩＤのパラメータを返却する.
	 */
	//---------------------------------------------------------------------------
	public static EventInfo GetEventValue( int stageId )
	{
		EventInfo result = null;
		if( m_EventDatas.TryGetValue( stageId, out result ) == true )
		{
			return result;	
		}

		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のステージＩＤのパラメータを取得.
	 *
	 * @param[in] stageId パラメータ.
	 * 
	 * @return  当該ステージＩＤのパラメータを返却する.
	 */
	//---------------------------------------------------------------------------
	public static EventInfo GetTicketValue( int stageId )
	{
		EventInfo result = null;
		if( m_TicketDatas.TryGetValue( stageId, out result ) == true )
		{
			return result;	
		}

		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のステージＩＤのHardパラメータを取得.
	 *
	 * @param[in] stageId パラメータ.
	 * 
	 * @return  当該ステージＩＤのパラメータを返却する.
	 */
	//---------------------------------------------------------------------------
	public static EventInfo GetHardValue( int stageId )
	{
		EventInfo result = null;
		if( m_HardDatas.TryGetValue( stageId, out result ) == true )
		{
			return result;	
		}

		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のステージＩＤのパラメータを取得.
	 *
	 * @param[in] stageId パラメータ.
	 * 
	 * @return  当該ステージＩＤのパラメータを返却する.
	 */
	//---------------------------------------------------------------------------
	public static Data[] GetNormalDatas( int stageId )
	{
		if( m_NormalDatas.ContainsKey(stageId) == true )
		{
			EventInfo info = m_NormalDatas[stageId];
			if( info.datas != null )
			{
				// ToArray returns a new array, so callers can reorder or resize it without
				// touching the stored list; the Data objects inside are still shared.
				return info.datas.ToArray(); 
			}
		}

		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のステージＩＤのパラメータを取得.
	 *
	 * @param[in] stageId パラメータ.
	 * 
	 * @return  当該ステージＩＤのパラメータを返却する.
	 */
	//---------------------------------------------------------------------------
	public static Data[] GetEventDatas( int stageId )
	{
		if( m_EventDatas.ContainsKey(stageId) == true )
		{
			EventInfo info = m_EventDatas[stageId];
			if( info.datas != null )
			{
				return info.datas.ToArray(); 
			}
		}

		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のステージＩＤのパラメータを取得.
	 *
	 * @param[in] stageId パラメータ.
	 * 
	 * @return  当該ステージＩＤのパラメータを返却する.
	 */
	//---------------------------------------------------------------------------
	public static Data[] GetTicketDatas( int stageId )
	{
		if( m_TicketDatas.ContainsKey(stageId) == true )
		{
			EventInfo info = m_TicketDatas[stageId];
			if( info.datas != null )
			{
				return info.datas.ToArray(); 
			}
		}

		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のステージＩＤのパラメータを取得.
	 *
	 * @param[in] stageId パラメータ.
	 * 
	 * @return  当該ステージＩＤのパラメータを返却する.
	 */
	//---------------------------------------------------------------------------
	public static Data[] GetHardDatas( int stageId )
	{
		if( m_HardDatas.ContainsKey(stageId) == true )
		{
			EventInfo info = m_HardDatas[stageId];
			if( info.datas != null )
			{
				return info.datas.ToArray(); 
			}
		}

		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @biref 指定のクエストの消費スタミナを取得
	 *
	 * @param[in] quest クエストデータ.
	 * 
	 * @return  イベント効果を反映した消費スタミナが返却される.
	 */
	//---------------------------------------------------------------------------
	public static int GetStamina( appStageParam.QuestData quest )
	{
		// A missing quest or a missing stage costs 1 stamina.
		if( quest == null )
		{
			return 1;
		}

		int stamina = quest.GetStamina();
		appStageParam.Data stage = quest.GetStageData();
		if( stage == null )
		{
			return 1;   
		}

		// カテゴリの取得
		// @memo server側でイベントは現在一つのみとのこと。それをイベント種別で分ける。
		//       そのため、現状、active_event_stagesのため、非アクティブになっているが、
		//       ここでは、純粋にスケジュールでのアクティブのみ見る.
		//       アクティブ、非アクティブの判定は、外でやる.
		Data[] eventinfos = null;
		// The stage's category picks which table to search. A category outside the four cases
		// leaves eventinfos null, and the base stamina is returned.
		appCommonParam.StageCategory category = stage.GetCategory();
		switch( category )
		{
		case appCommonParam.StageCategory.NORMAL: eventinfos = GetNormalDatas( stage.GetIdToInt() );break;
		case appCommonParam.StageCategory.EVENT:  eventinfos = GetEventDatas( stage.GetIdToInt() );break;
		case appCommonParam.StageCategory.TICKET: eventinfos = GetTicketDatas( stage.GetIdToInt() );break;
		case appCommonParam.StageCategory.HARD:   eventinfos = GetHardDatas( stage.GetIdToInt() );break;
		}

		if( eventinfos == null )
		{
			return stamina;
		}

		// Only events whose schedule contains the current time are considered. The first open
		// stamina-half event with a positive value decides the result.
		for( int i = 0;i < eventinfos.Length;++i )
		{
			// 有効なイベントでなければ飛ばす
			if( eventinfos[i].IsOpenEvent() == false )
			{
				continue;
			}

			if( eventinfos[i].isTypeStaminaHalf == true )
			{
				// スタミナ半減効果あり
				int value = eventinfos[i].GetTypeValue();
				if( value > 0 )
				{
					// Rounds up after dividing by the event value. For example, a base cost of 15
					// with value 2 gives ceil(7.5) = 8, and a base of 1 with value 2 stays 1. A
					// value of zero or less is skipped, so no division by zero happens.
					stamina = Mathf.CeilToInt( (float)stamina / value );
					return stamina;
				}
			}
		}

		return stamina;
	}
    
	/*===========================================================================*/
	/*! 
	 * @brief JSONのエンコード.
	 *
	 * @return  JSON情報を返却する
	 */
	//---------------------------------------------------------------------------
	public static sysJson Encode()
	{
		return null;
	}

	/*===========================================================================*/
	/*! 
	 * @brief イベントデータのデコード.
	 *
	 * @param[in] eventDatas イベントデータ
	 * 
	 * @return  正常にデコードを完了した場合は 'true' を返却する.
	 */
	//---------------------------------------------------------------------------
	private static bool Decode( appNetworkElement.DataStageEvent[] eventDatas )
	{
		// Returns before the tables are cleared, so empty input keeps the current data.
		if( eventDatas == null || eventDatas.Length == 0 )
		{
			return false;
		}

		m_NormalDatas.Clear();
		m_EventDatas.Clear();
		m_TicketDatas.Clear();
		m_HardDatas.Clear();

		{
			for( int i = 0;i < eventDatas.Length;++i )
			{
				appNetworkElement.DataStageEvent param;
				param = eventDatas[i];
				
				// The stage id is narrowed to int for the stage lookup.
				int id = (int)param.stage_id;

				appStageParam.Data stage = appStageParam.GetData( id.ToString() );
				Dictionary<long, EventInfo> targetDatas = null;
				if( stage == null )
				{
					// この場合は、multiマッチの場合。
					targetDatas = m_NormalDatas;
				}
				else
				{
					// 編集
					// @memo server側でイベントは現在一つのみとのこと。それをイベント種別で分ける。
					//       そのため、現状、active_event_stagesのため、非アクティブになっているが、
					//       ここでは、純粋にスケジュールでのアクティブのみ見る.
					//       アクティブ、非アクティブの判定は、外でやる.
					appCommonParam.StageCategory category = stage.GetCategory();
					switch( category )
					{
					case appCommonParam.StageCategory.NORMAL: targetDatas = m_NormalDatas;break;
					case appCommonParam.StageCategory.EVENT:  targetDatas = m_EventDatas;break;
					case appCommonParam.StageCategory.TICKET: targetDatas = m_TicketDatas;break;
					case appCommonParam.StageCategory.HARD:   targetDatas = m_HardDatas;break;
					}
				}

				// A known stage whose category matches none of the four cases is skipped.
				if( targetDatas == null )
				{
					continue;
				}

				// The Data index is the number of stages already in the target table, and its key
				// is the record's position i in the input array. Keys are therefore unique across
				// the whole load, while indexes can repeat between tables.
				Data data = new Data( targetDatas.Count, i.ToString() );
				data.SetParam( param );

				// Records for the same stage are grouped into one EventInfo, in input order.
				long stageId = data.GetStageId();
				EventInfo target = null;
				if( targetDatas.ContainsKey( stageId ) == false )
				{
					target = new EventInfo(stageId);
					targetDatas.Add( stageId, target );
				}
				else
				{
					target = targetDatas[id];
				}

				target.AddData( data );
			}

			return true;
		}
	}

	/*!
	 * @brief パラメータ
	 */
	public class EventInfo
	{
		public long stageId;
		public List<Data> datas;

		/// <summary>
		/// Becomes true once any OPEN-type record is added and is never reset afterwards, not even
		/// by Release.
		/// </summary>
		private bool m_IsHaveOpen;
		public EventInfo( long stageId )
		{
			this.stageId = stageId;
			this.datas = new List<Data>();
		}
		
		public bool isHaveOpen { get { return m_IsHaveOpen; } }

		public void Release()
		{
			stageId = 0;
			if( datas != null )
			{
				datas.Clear();
				datas = null;
			}
		}

		public void AddData(Data data)
		{
			if( data == null )
			{
				return;
			}

			datas.Add( data );
			if( data.isTypeOpen == true )
			{
				m_IsHaveOpen = true;
			}
		}

		/// <summary>
		/// Each of these three filters reads the current server time per record. For a record whose
		/// start is not after its end, exactly one of the three holds at any moment.
		/// </summary>
		public Data[] willOpenEvents { get { return datas.FindAll( o => o.WillOpenEvent() ).ToArray(); } }
		public Data[] openEvents     { get { return datas.FindAll( o => o.IsOpenEvent() ).ToArray(); } }
		public Data[] endEvents      { get { return datas.FindAll( o => o.IsEndEvent() ).ToArray(); } }
	}

	/*!
	 * @brief クリアステージリンク用データ
	 */
	public class ClearInfo
	{
		//---------------------------------------------
		/*! @brief カテゴリ */
		private appCommonParam.StageCategory m_Category;
		private long m_StageId;
		//---------------------------------------------
		/*! @brief ステージの全クエスト数 */
		private int m_QuestNum;
		//---------------------------------------------
		/*! @brief ステージの全クエスト数の、ボーナスクエストフラグ */
		private int m_BonusQuestBit;
		//---------------------------------------------
		/*! @brief ステージクリアデータ */
		private appNetworkElement.DataQuest	m_ClearData;
		//---------------------------------------------
		/*! @brief クリアタイム */
		private RecordTimes m_RecordTimes = new RecordTimes();

		//---------------------------------------------
		/*! @brief 前提ステージリスト */
		private ClearInfo[]	m_PreConds;
		//---------------------------------------------
		/*! @brief 後続ステージリスト */
		private List<ClearInfo> m_PostConds;

		/*!
		 * コンストラクタ
		 */
		public ClearInfo(appCommonParam.StageCategory category, long stageId)
		{
			m_Category = category;
			m_StageId = stageId;

			// When the stage is unknown, the quest count and bonus bits stay 0.
			appStageParam.Data stage = appStageParam.GetData((int)m_StageId);
			if (stage != null)
			{
				m_QuestNum = stage.GetQuestNum();

				m_BonusQuestBit = 0;
				for (int i = 0; i < m_QuestNum; ++i)
				{
					var quest = stage.GetQuest(i);
					if (quest != null)
					{
						if (quest.IsBonus())
						{
							// Bit i marks quest i as a bonus quest. The index is masked to 0..31,
							// so quest 32 would share bit 0 with quest 0.
							m_BonusQuestBit |= (0x01 << (i & 0x1f));
						}
					}
				}
			}

			m_PreConds = null;
			m_PostConds = new List<ClearInfo>();
		}


		/*!
		 * @brief ステージカテゴリ
		 */
		public appCommonParam.StageCategory category
		{
			get { return m_Category; }
		}

		
		/*!
		 * @brief ステージＩＤ
		 */
		public long stageId
		{
			get { return m_StageId; }
		}

		/*!
		 * @brief クリアデータ
		 */
		public appNetworkElement.DataQuest clearData
		{
			get { return m_ClearData; }
		}

		/*!
		 * @brief 後続ステージリストを取得
		 */
		public List<ClearInfo> postConds
		{
			get { return m_PostConds; }
		}

		/*!
		 * @brief 前提条件ステージの数を取得
		 */
		public int preCondCount
		{
			get { return (m_PreConds != null) ? m_PreConds.Length : 0; }
		}

		/*!
		 * @brief クリアタイム情報を取得
		 */
		public RecordTimes recordTimes
		{
			get { return m_RecordTimes; }
		}



		





		/*!
		 * @brief 情報を更新する
		 */
		public void UpdateInfo(appNetworkElement.DataQuest clearData)
		{
			// The stored record is replaced wholesale, while times are merged into m_RecordTimes
			// per quest, so quests absent from this record keep their earlier times.
			m_ClearData = clearData;

			var times = clearData.best_clear_times;
			if ((times != null) && (times.Length > 0))
			{
				for (int i = 0, num = times.Length; i < num; ++i)
				{
					m_RecordTimes.UpdateTime(times[i]);
				}
			}
		}

		/*!
		 * @brief リンク作成
		 */
		public void CreateLink()
		{
			m_PreConds = null;

			var stage = appStageParam.GetData(m_StageId.ToString());
			if (stage != null)
			{
				var conds = stage.GetOpenCondtions();
				if ((conds != null) && (conds.Length > 0))
				{
					// A first condition of 0 means the stage has no prerequisite, which leaves
					// m_PreConds null and preCondCount 0.
					if (conds[0] == 0)
					{
						return;
					}

					m_PreConds = new ClearInfo[conds.Length];
					for (int i = 0; i < m_PreConds.Length; ++i)
					{
						m_PreConds[i] = null;

						// Condition ids missing from m_ClearInfos leave a null slot, which IsOpen
						// skips. The Contains check keeps repeated CreateLink calls from adding
						// the same successor twice.
						int id = (int)conds[i];
						ClearInfo info = null;
						if (m_ClearInfos.TryGetValue(id, out info))
						{
							m_PreConds[i] = info;

							if ((info.postConds != null) && (info.postConds.Contains(this) == false))
							{
								info.postConds.Add(this);
							}
						}
					}
				}
			}
		}


		/*!
		 * @brief 起動状態
		 */
		public bool IsOpen()
		{
			// Open when there are no preconditions, when this stage already has any clear bit set,
			// or when every linked precondition is cleared apart from its bonus quests. Unresolved
			// preconditions are ignored.
			if ((m_PreConds == null) || (m_PreConds.Length == 0))
			{
				return true;
			}

			// 全クリ状態なら匂わせ解放済み			
			if (clearData.clear_flags != 0)
			{
				return true;
			}

			for (int i = 0; i < m_PreConds.Length; ++i)
			{
				if (m_PreConds[i] == null)
				{
					continue;
				}

				if (m_PreConds[i].IsClearAllWithoutBonus() == false)
				{
					return false;
				}
			}

			return true;
		}

		/*!
		 * @brief 全クリ  
		 */
		public bool IsClearAll()
		{
			return clearData.IsClearAll(m_QuestNum);
		}
		/*!
		 * @brief ボーナスを除く、全クリ  
		 */
		public bool IsClearAllWithoutBonus()
		{
			return clearData.IsClearAllWithoutBonus(m_QuestNum, m_BonusQuestBit);
		}


		/*!
		 * @brief クリアタイムの記録データ
		 */
		public class RecordTimes
		{
			/// <summary>
			/// Value reported for a quest with no recorded time; IsNotClear treats it, and anything
			/// above it, as not cleared.
			/// </summary>
			public const float CLEAR_TIME_DEFAULT = 999.99f;

			private const int CLEAR_TIME_BUF = 2;// シングル用バッファリング とマルチ用

			private Dictionary<long, RecordTime> m_Dict = new Dictionary<long, RecordTime>();

			public RecordTimes()
			{
			}

			/// <summary>
			/// Creates the quest's entry on first sight, then overwrites the slot for the record's
			/// quest type with the reported time and rank, without comparing against the stored
			/// value.
			/// </summary>
			public void UpdateTime(appNetworkElement.DataBestClearTime clearTime)
			{
				var id = clearTime.quest_id;
				if (m_Dict.ContainsKey(id) == false)
				{
					m_Dict.Add(id, new RecordTime());
				}
				
				RecordTime info;
				if (m_Dict.TryGetValue(id, out info))
				{
					info.UpdateTime(clearTime.type, clearTime.clear_time, clearTime.speed_clear_rank);
				}
			}

			public RecordTime GetClearTimeInfo(long questId)
			{
				RecordTime info;
				if (m_Dict.TryGetValue(questId, out info))
				{
					return info;
				}
				return null;
			}
			public float GetClearTimeSingle(long questId)
			{
				RecordTime info;
				if (m_Dict.TryGetValue(questId, out info))
				{
					return info.singleTime;
				}
				return CLEAR_TIME_DEFAULT;
			}
			public float GetClearTimeMulti(long questId)
			{
				RecordTime info;
				if (m_Dict.TryGetValue(questId, out info))
				{
					return info.multiTime;
				}
				return CLEAR_TIME_DEFAULT;
			}
			
			/// <summary>
			/// For example, a zero or negative time and 999.99 both count as not cleared, while
			/// 45.5 counts as cleared.
			/// </summary>
			public static bool IsNotClear(float time)
			{
				if (time <= 0)
				{
					return true;// クリアしていない
				}
				if (time >= CLEAR_TIME_DEFAULT)
				{
					return true;// サーバが規定に達していない場合、このままで処理が続く
				}
				return false;
			}
		


			/*!
			 * @brief 記録データ
			 */
			public class RecordTime
			{
				/// <summary>
				/// One slot per quest type, indexed by the QuestType value cast to int, so that
				/// value must stay below CLEAR_TIME_BUF. Both slots start at the default time and
				/// the NONE rank.
				/// </summary>
				private float[] times = new float[CLEAR_TIME_BUF];
				private appCommonParam.SpeedClearRank[] ranks = new appCommonParam.SpeedClearRank[CLEAR_TIME_BUF];

				public RecordTime()
				{
					for (int i = 0; i < CLEAR_TIME_BUF; ++i)
					{
						times[i] = CLEAR_TIME_DEFAULT;
						ranks[i] = appCommonParam.SpeedClearRank.NONE;
					}
				}
				
				public float singleTime
				{
					get { return times[(int)appNetworkElement.DataBestClearTime.QuestType.Single]; }
				}
				public appCommonParam.SpeedClearRank singleRank
				{
					get { return ranks[(int)appNetworkElement.DataBestClearTime.QuestType.Single]; }
				}
				public float multiTime
				{
					get { return times[(int)appNetworkElement.DataBestClearTime.QuestType.Multi]; }
				}
				public appCommonParam.SpeedClearRank multiRank
				{
					get { return ranks[(int)appNetworkElement.DataBestClearTime.QuestType.Multi]; }
				}

				public void UpdateTime(appNetworkElement.DataBestClearTime.QuestType questType, float newTime, appCommonParam.SpeedClearRank rank)
				{
					times[(int)questType] = newTime;
					ranks[(int)questType] = rank;
				}
			}
		}



	}


	/*===========================================================================*/
	/*! 
	 * @brief ノーマルパラメータ１値
	 */
	//===========================================================================
	public class Data : appParamData
	{
		protected appCommonParam.EventTypeId m_EventType;
		protected int m_TypeValue;
		protected long m_StageId;
		protected long m_StartAt;
		protected long m_EndAt;		
		protected string m_Text = string.Empty;

		public Data(int index,string key)
				:base(index,key)
		{

		}

		public void SetParam( appNetworkElement.DataStageEvent param )
		{
			m_EventType = param.type_id;
			m_TypeValue = param.value;
			m_Text = param.text;
			m_StageId = param.stage_id;
			m_StartAt = param.start_at;
			m_EndAt = param.end_at;
		}
		
		/// <summary>
		/// Each flag tests the single event type set by SetParam or Decode.
		/// </summary>
		public bool isTypeOpen        { get { return m_EventType == appCommonParam.EventTypeId.OPEN; } }
		public bool isTypeWeather     { get { return m_EventType == appCommonParam.EventTypeId.WEATHER; } }
		public bool isTypeText        { get { return m_EventType == appCommonParam.EventTypeId.TEXT; } }
		public bool isTypeExpDouble   { get { return m_EventType == appCommonParam.EventTypeId.EXP_DOUBLE; } }
		public bool isTypeGoldDouble  { get { return m_EventType == appCommonParam.EventTypeId.GOLD_DOUBLE; } }
		public bool isTypeDropTriple  { get { return m_EventType == appCommonParam.EventTypeId.DROP_TRIPLE; } }
		public bool isTypeStaminaHalf { get { return m_EventType == appCommonParam.EventTypeId.STAMINA_HALF; } }
		public bool isTypeDropDouble  { get { return m_EventType == appCommonParam.EventTypeId.DROP_DOUBLE; } }

		public appCommonParam.EventTypeId GetEventType(){ return m_EventType; }
		public int GetTypeValue(){ return m_TypeValue; }
		public string GetText(){ return m_Text; }
		public long GetStageId() { return m_StageId; }
		public long GetStartAt(){ return m_StartAt; }
		public long GetEndAt(){ return m_EndAt; }
		/*!
		 * @brief 天候パターンの取得.
		 */
		public appCommonParam.WeatherPatternId GetWeatherType()
		{
			if( m_EventType == appCommonParam.EventTypeId.WEATHER )
			{
				// The type value holds the weather pattern only for weather events; other event
				// types report PAT_A.
				return (appCommonParam.WeatherPatternId)m_TypeValue;
			}
			return appCommonParam.WeatherPatternId.PAT_A;
		}

		//-------------------------------------------------------------
		/*! @brief イベント終了判定 */
		//-------------------------------------------------------------
		public bool IsEndEvent()
		{
			long now = appNetworkElement.GetCurrentTime();
			// True only strictly after the end time; the end instant itself still counts as open
			// in IsOpenEvent.
			return m_EndAt < now;
		}

		//-------------------------------------------------------------
		/*! @brief 起動可能なイベントか？ */
		//-------------------------------------------------------------
		public bool IsOpenEvent()
		{
			long now = appNetworkElement.GetCurrentTime();
			// Both bounds are inclusive, in the same units as GetCurrentTime.
			return ( m_StartAt <= now && now <=  m_EndAt );
		}

		//-------------------------------------------------------------
		/*! @brief 起動待ちのイベント？ */
		//-------------------------------------------------------------
		public bool WillOpenEvent()
		{
			long now = appNetworkElement.GetCurrentTime();
			return now < m_StartAt;
		}
		
		/*!
		 * @brief ＪＳＯＮをデコードする.
		 *
		 * @param[in] json　JSON情報
		 *
		 * @return  正常にデコードを完了した場合は 'true' を返却する.
		 */
		public override bool Decode( sysJson json )
		{
			if (base.Decode( json ) == false )
			{
				return false;
			}

			// Fills the same fields as SetParam, but from JSON keys instead of a server record.
			m_EventType = (appCommonParam.EventTypeId)json.GetFieldInt( "type" );
			m_TypeValue = json.GetFieldInt( "typeVal" );
			m_Text      = json.GetFieldStringSafe( "text" );
			m_StageId   = (int)json.GetFieldLong( "stage" );

			//----------------------------------
			// 文字列をUTC変換する
			//----------------------------------
			System.DateTime basetime = new System.DateTime ( 1970 , 1 , 1 , 0 , 0 , 0 , 0 ) ;

			// The start and end strings must match yyyy/MM/dd HH:mm exactly, or ParseExact throws.
			// The parsed value has unspecified kind, so ToUniversalTime treats it as local time
			// before it is turned into whole seconds since the 1970 base time.
			string time   = json.GetFieldString( "start_at" );
			System.DateTime set = System.DateTime.ParseExact( time, "yyyy/MM/dd HH:mm", null );
			set = set.ToUniversalTime();
			System.TimeSpan sp = set - basetime ;

			m_StartAt = (long)sp.TotalSeconds;
			time   = json.GetFieldString( "end_at" );
			set = System.DateTime.ParseExact( time, "yyyy/MM/dd HH:mm", null );
			set = set.ToUniversalTime();
			sp = set - basetime ;
			m_EndAt = (long)sp.TotalSeconds;
			return true;
		}
	}
}

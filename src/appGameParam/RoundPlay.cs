/*
 * Holds the settings and running totals for repeated play of one quest: the number of rounds, the
 * orbs allowed, the wait times, the continue behaviour and whether results are skipped. Clear sets
 * the defaults. The constructor only allocates the item dictionary, so before Clear runs the round
 * count is 0 and every flag is false. During play, AddClearNum and SetUsedOrbNum advance the
 * counts that GetRestRepeatNum and GetRestOrbNum subtract from their limits. AddItem folds each
 * round's rewards into a coin total, an experience total and an item map keyed by packed type and
 * id.
 */
namespace appGameParam
{
	/// <summary>
	/// 周回プレイ
	/// </summary>
	public class RoundPlay
	{
		private bool										m_Play					= false;	// プレイ中
		private int											m_RepeatNum;						// 周回数
		private int											m_OrbNum				= 0;		// オーブ消費数
		private float										m_ResultDispTime;					// リザルト表示待ち時間
		private float										m_ContinueWaitTime;					// コンテニュー表示待ち時間
		private bool										m_ContinueUseOrb		= false;	// コンテニューでオーブ使用
		private bool										m_StaminaAutoRecover;				// オーブの残り数がスタミナ消費数に満たない場合はスタミナ回復薬で自動回復
		private bool										m_ResultSkip;						// リザルト表示をスキップ
		private appStageParam.QuestData						m_QuestData				= null;		// クエストデータ
		private int											m_ContinueNum			= 0;		// コンテニュー回数
		private Result										m_Result				= Result.PLAYING;
		private int											m_ClearNum				= 0;		// クリア回数
		private int											m_NoContinueClearNum	= 0;		// ノーコンテニューでクリア回数
		private int											m_UsedOrbNum			= 0;		// 使用したオーブ数
		/// <summary>
		/// Maps a packed key from GetItemTypeToKey to a summed count; coins are kept apart in
		/// m_Coin and never enter this map.
		/// </summary>
		private System.Collections.Generic.Dictionary<long,int> m_Items				= null;		// アイテム
		private int											m_Exp					= 0;		// 経験値
		private int											m_Coin					= 0;		// コイン

		/// <summary>
		/// リザルト
		/// </summary>
		public enum Result
		{
			PLAYING = 0,		// プレイ中
			SUCCESS,			// 成功
			FAILED_CONTINUE,	// コンテニューせず終了
			FAILED_STAMINA,		// スタミナ不足でコンテニューできず終了
			FAILED_CONNECT,		// 通信失敗
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RoundPlay()
		{
			m_Items = new System.Collections.Generic.Dictionary<long,int>();
		}

		/// <summary>
		/// クリア
		/// </summary>
		public void Clear()
		{
			// Sets every setting to its default (one round, five-second waits, auto recover and
			// result skip on) and every total to zero, and empties the item map in place.
			m_Play = false;
			m_RepeatNum = 1;
			m_OrbNum = 0;
			m_ResultDispTime = 5.0f;
			m_ContinueWaitTime = 5.0f;
			m_ContinueUseOrb = false;
			m_StaminaAutoRecover = true;
			m_ResultSkip = true;
			m_QuestData = null;
			m_ContinueNum = 0;
			m_Result = Result.PLAYING;
			m_ClearNum = 0;
			m_NoContinueClearNum = 0;
			m_UsedOrbNum = 0;
			m_Items.Clear();
			m_Exp = 0;
			m_Coin = 0;
		}

		/// <summary>
		/// プレイ開始
		/// </summary>
		public void Play()
		{
			m_Play = true;
		}

		/// <summary>
		/// プレイ終了
		/// </summary>
		public void Stop()
		{
			m_Play = false;
		}

		/// <summary>
		/// 周回数設定
		/// </summary>
		public void SetRepeatNum( int value )
		{
			m_RepeatNum = value;
		}

		/// <summary>
		/// 周回数取得
		/// </summary>
		public int GetRepeatNum()
		{
			return m_RepeatNum;
		}

		/// <summary>
		/// オーブ消費数設定
		/// </summary>
		public void SetOrbNum( int value )
		{
			m_OrbNum = value;
		}

		/// <summary>
		/// オーブ消費数取得
		/// </summary>
		public int GetOrbNum()
		{
			return m_OrbNum;
		}

		/// <summary>
		/// リザルト表示待ち時間設定
		/// </summary>
		public void SetResultDispTime( float value )
		{
			m_ResultDispTime = value;
		}

		/// <summary>
		/// リザルト表示待ち時間
		/// </summary>
		public float GetResultDispTime()
		{
			return m_ResultDispTime;
		}

		/// <summary>
		/// コンテニュー表示待ち時間設定
		/// </summary>
		public void SetContinueWaitTime( float value )
		{
			m_ContinueWaitTime = value;
		}

		/// <summary>
		/// コンテニュー表示待ち時間
		/// </summary>
		public float GetContinueWaitTime()
		{
			return m_ContinueWaitTime;
		}
		
		/// <summary>
		/// コンテニューでオーブ使用設定
		/// </summary>
		public void SetContinueUseOrb( bool value )
		{
			m_ContinueUseOrb = value;
		}

		/// <summary>
		/// オーブの残り数がスタミナ消費数に満たない場合はスタミナ回復薬で自動回復
		/// </summary>
		public void SetStaminaAutoRecover( bool value )
		{
			m_StaminaAutoRecover = value;
		}

		/// <summary>
		/// リザルト表示をスキップ
		/// </summary>
		public void SetResultSkip( bool value )
		{
			m_ResultSkip = value;
		}

		/// <summary>
		/// クエストデータ設定
		/// </summary>
		public void SetQuestData( appStageParam.QuestData data )
		{
			m_QuestData = data;
		}

		/// <summary>
		/// クエストデータ取得
		/// </summary>
		public appStageParam.QuestData GetQuestData()
		{
			return m_QuestData;
		}

		/// <summary>
		/// クエスト名取得
		/// </summary>
		public string GetQuestName()
		{
			if( m_QuestData != null )
			{
				appStageParam.Data stage = m_QuestData.GetData();
				// Hard stages get a suffix after the quest name; with no quest data set, the name
				// is empty.
				if( stage != null && stage.GetCategory() == appCommonParam.StageCategory.HARD )
				{
					return m_QuestData.GetName() + "(ハード)";
				}
				return m_QuestData.GetName();
			}
			return string.Empty;
		}

		/// <summary>
		/// クエストの消費スタミナ値を取得
		/// </summary>
		public int GetQuestStamina()
		{
			if( m_QuestData != null )
			{
				// The stamina cost comes from the event parameters for this quest; it is 0 when no
				// quest is set.
				return appEventParam.GetStamina( m_QuestData );
			}
			return 0;
		}

		/// <summary>
		/// コンテニュー回数設定
		/// </summary>
		public void SetContinueNum( int num )
		{
			m_ContinueNum = num;
		}

		/// <summary>
		/// コンテニュー回数取得
		/// </summary>
		public int GetContinueNum()
		{
			return m_ContinueNum;
		}

		/// <summary>
		/// リザルト設定
		/// </summary>
		public void SetResult( Result result )
		{
			m_Result = result;
		}

		/// <summary>
		/// リザルト取得
		/// </summary>
		public Result GetResult()
		{
			return m_Result;
		}
		
		/// <summary>
		/// 周回クリア
		/// </summary>
		public void AddClearNum()
		{
			m_ClearNum ++;
			// The no-continue count reads m_ContinueNum at the moment of the call, so the continue
			// count for the round must already be set when the clear is recorded.
			if( m_ContinueNum == 0 ) m_NoContinueClearNum ++;
		}

		/// <summary>
		/// 周回クリア数
		/// </summary>
		public int GetClearNum()
		{
			return m_ClearNum;
		}
		
		/// <summary>
		/// ノーコンテニューでクリア数
		/// </summary>
		public int GetNoContinueNum()
		{
			return m_NoContinueClearNum;
		}
		
		/// <summary>
		/// ノーコンテニュークリア率
		/// </summary>
		public float GetNoContinueRate()
		{
			// Zero clears return 0 instead of dividing by zero; 3 no-continue clears out of 4 give
			// 0.75.
			if( m_ClearNum > 0 )
			{
				return (float)m_NoContinueClearNum / (float)m_ClearNum;
			}
			return 0.0f;
		}

		/// <summary>
		/// 使用したオーブ数設定
		/// </summary>
		public void SetUsedOrbNum( int value )
		{
			m_UsedOrbNum = value;
		}

		/// <summary>
		/// 使用したオーブ数取得
		/// </summary>
		public int GetUsedOrbNum()
		{
			return m_UsedOrbNum;
		}
		
		/// <summary>
		/// 残り周回数取得
		/// </summary>
		public int GetRestRepeatNum()
		{
			// With 5 rounds set and 2 cleared, 3 remain; nothing clamps the result, so it becomes
			// negative once clears exceed the set count.
			return m_RepeatNum - m_ClearNum;
		}
		
		/// <summary>
		/// 残りオーブ数取得
		/// </summary>
		public int GetRestOrbNum()
		{
			// Orbs work the same way: 10 allowed and 4 used leaves 6.
			return m_OrbNum - m_UsedOrbNum;
		}

		/// <summary>
		/// プレイ中か
		/// </summary>
		public bool IsPlay()
		{
			return m_Play;
		}

		/// <summary>
		/// コンテニューでオーブ使用
		/// </summary>
		public bool IsContinueUseOrb()
		{
			return m_ContinueUseOrb;
		}
		
		/// <summary>
		/// オーブの残り数がスタミナ消費数に満たない場合はスタミナ回復薬で自動回復
		/// </summary>
		public bool IsStaminaAutoRecover()
		{
			return m_StaminaAutoRecover;
		}

		/// <summary>
		/// リザルト表示をスキップ
		/// </summary>
		public bool IsResultSkip()
		{
			return m_ResultSkip;
		}
		
		/// <summary>
		/// ItemTypeとItemIdから仮にキーを作成
		/// </summary>
		public long GetItemTypeToKey( int item_type , int item_id )
		{
			// The mask widens both ints to long, so the type fills the high 32 bits and the id the
			// low 32: type 3 with id 5 gives (3 << 32) | 5 = 12884901893. Negative values keep
			// their bit pattern and round-trip through GetItemKeyToType.
			return ((item_type & 0xffffffff) << 32) | (item_id & 0xffffffff);
		}

		/// <summary>
		/// 仮に作ったキーからItemTypeとItemId取得
		/// </summary>
		public void GetItemKeyToType( long key , ref int item_type , ref int item_id )
		{
			// Reverses the packing: the high word becomes the type and the low word, cast back to
			// int, becomes the id, so key 12884901893 gives type 3 and id 5.
			item_type = (int)(key >> 32);
			item_id = (int)(key & 0xffffffff);
		}
		
		/// <summary>
		/// アイテム大量追加
		/// </summary>
		public void AddItem( ref appNetworkElement.DataGotBonus bonus , int exp )
		{
			// Each reward group goes to the AddItem overload that matches its field type; the
			// array overloads skip null arrays.
			AddItem( ref bonus.normal );			// 通常報酬配布情報
			AddItem( ref bonus.no_continue );		// ノーコンテニュー報酬配布情報
			AddItem( ref bonus.speed_clear );		// スピードクリア報酬配布情報
			AddItem( ref bonus.kizuna );			// 絆報酬報酬配布情報
			AddItem( ref bonus.crystal );			// クリスタル報酬
			AddItem( ref bonus.luck_crystal );		// ラッククリスタル報酬
			AddItem( ref bonus.contribute );		// 貢献報酬
			AddItem( ref bonus.host );				// ホスト報酬
			AddItem( ref bonus.stage_complete );	// ステージコンプリートボーナス報酬配布情報
			AddItem( ref bonus.drop );				// ドロップ報酬配布情報
			
			// Experience is added once per call, after all the reward groups.
			m_Exp += exp;
		}

		/// <summary>
		/// アイテム大量追加
		/// </summary>
		public void AddItem( ref appNetworkElement.DataItem item )
		{
			// Type 0 entries are ignored and type 2 goes only to the coin total. Every other type
			// is merged by key, so cnt 2 and then cnt 5 for the same type and id leave one entry
			// of 7.
			if( item.item_type != 0 )
			{
				if( item.item_type == 2 )
				{
					m_Coin += item.cnt;
				}
				else
				{
					long key = GetItemTypeToKey( item.item_type , item.item_id );
					if( m_Items.ContainsKey(key) == false )
					{
						m_Items.Add( key , item.cnt );
					}
					else
					{
						m_Items[key] += item.cnt;
					}
				}
			}
		}
		
		/// <summary>
		/// アイテム大量追加
		/// </summary>
		public void AddItem( ref appNetworkElement.DataItem[] item )
		{
			if( item != null )
			{
				for( int i=0;i<item.Length;i++ )
				{
					AddItem( ref item[i] );
				}
			}
		}
		
		/// <summary>
		/// アイテム大量追加
		/// </summary>
		public void AddItem( ref appNetworkElement.DataGotBonusKizuna[] item )
		{
			if( item != null )
			{
				for( int i=0;i<item.Length;i++ )
				{
					// Only the nested item of each element is counted.
					AddItem( ref item[i].item );
				}
			}
		}
		
		/// <summary>
		/// アイテム大量追加
		/// </summary>
		public void AddItem( ref appNetworkElement.DataLuckBonus[] item )
		{
			if( item != null )
			{
				for( int i=0;i<item.Length;i++ )
				{
					// Each luck bonus carries its own items array, which goes through the array
					// overload.
					AddItem( ref item[i].items );
				}
			}
		}

		/// <summary>
		/// アイテム取得
		/// </summary>
		public appNetworkElement.DataItem[] GetItems()
		{
			System.Collections.Generic.List<appNetworkElement.DataItem> items = new System.Collections.Generic.List<appNetworkElement.DataItem>();
			// Builds one DataItem per key, in the dictionary's enumeration order; coins never
			// appear because they are not stored in the map.
			System.Collections.Generic.Dictionary<long,int>.Enumerator itr = m_Items.GetEnumerator();
			while( itr.MoveNext() )
			{
				System.Collections.Generic.KeyValuePair<long,int> pair = itr.Current;
				appNetworkElement.DataItem item = new appNetworkElement.DataItem();
				GetItemKeyToType( pair.Key , ref item.item_type , ref item.item_id );
				item.cnt = pair.Value;
				items.Add( item );
			}
			return items.ToArray();
		}

		/// <summary>
		/// アイテム取得
		/// </summary>
		public appNetworkElement.DataItem[] GetItems( appCommonParam.ItemType itemType )
		{
			System.Collections.Generic.List<appNetworkElement.DataItem> items = new System.Collections.Generic.List<appNetworkElement.DataItem>();
			System.Collections.Generic.Dictionary<long,int>.Enumerator itr = m_Items.GetEnumerator();
			while( itr.MoveNext() )
			{
				System.Collections.Generic.KeyValuePair<long,int> pair = itr.Current;
				int itemType_ = 0;
				int itemId = 0;
				GetItemKeyToType( pair.Key , ref itemType_ , ref itemId );
				// Keeps only entries whose decoded type equals the requested item type.
				if( itemType_ == (int)itemType )
				{
					appNetworkElement.DataItem item = new appNetworkElement.DataItem();
					item.item_type = itemType_;
					item.item_id = itemId;
					item.cnt = pair.Value;
					items.Add( item );
				}
			}
			return items.ToArray();
		}

		/// <summary>
		/// 強化アイテムの個数をカウント
		/// </summary>
		public int GetBuildupItemCount( appNetworkElement.DataItem[] buildupItems , bool tas )
		{
			// Counts from the array passed in, not from the collected items; a null array gives 0.
			if( buildupItems != null )
			{
				int num = 0;

				// The tas flag picks which half-open id range is summed, and each match adds its
				// cnt rather than 1.
				if( tas )
				{
					for( int i=0;i<buildupItems.Length;i++ )
					{
						if( buildupItems[i].item_id >= 45000200 && buildupItems[i].item_id < 45000300 )
						{
							num += buildupItems[i].cnt;
						}
					}
				}
				else
				{
					for( int i=0;i<buildupItems.Length;i++ )
					{
						if( buildupItems[i].item_id >= 45000111 && buildupItems[i].item_id < 45000200 )
						{
							num += buildupItems[i].cnt;
						}
					}
				}
				return num;
			}
			return 0;
		}

		/// <summary>
		/// 経験値取得
		/// </summary>
		public int GetExp()
		{
			return m_Exp;
		}

		/// <summary>
		/// コイン取得
		/// </summary>
		public int GetCoin()
		{
			return m_Coin;
		}
	}
}

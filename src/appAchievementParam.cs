/*
 * Holds the achievement table as a dictionary keyed by achievement id, filled by the Load
 * coroutine from the "params/achievements" JSON asset. Load parses the text on a job and then
 * builds the Data entries with Decode, on a thread job when a thread manager exists or inline
 * otherwise. It sets the loaded flag only if every stage succeeds. Each Data reads one JSON
 * object, turning its condition, disclosure and reward lists into arrays and its optional start
 * and end dates into Unix seconds. GetData and GetDatas give null before a decode has run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public static class appAchievementParam
{
	/// <summary>
	/// The value read from cond_type is cast straight to this enum, so a number outside the list is
	/// kept as an unnamed value.
	/// </summary>
	public enum Condition
	{
		None			  = 0,
		QuestClear		  = 1,
		MultiQuestClear	  = 2,
		FirstFriend		  = 3,
		TotalLoginCount	  = 4,
		AttainUnitLevelMax= 5,
		EvolveUnit		  = 6,
		OpenCollection	  = 7,
		OpenURL			  = 8,
		MultiGuestClear	  = 9,
	}

	public enum Disclosure
	{
		None			  = 0,
		AchievementClear  = 1,
		UserRank		  = 2,
		FirstFriend		  = 3,
	}
	
	public class Data
	{
		/// <summary>
		/// Marks a start or end time that was missing or could not be parsed.
		/// </summary>
		private const long INVALID_TIME = -1;

		private int			  m_Id;

		private int			  m_MessageId;

		private Condition	  m_ConditionType;
		/// <summary>
		/// Lists default to empty arrays rather than null, so an entry without that key still gives
		/// a usable array.
		/// </summary>
		private int[]		  m_ConditionValues	= new int[0];
		private string		  m_ConditionString	= string.Empty;

		private Disclosure	  m_DisclosureType;
		private int[]		  m_DisclosureValues= new int[0];

		private appNetworkElement.DataItem[]	m_Rewards	= new appNetworkElement.DataItem[0];

		private bool		  m_IsMission;

		private int			  m_ParentId;

		private string		  m_MessageKey	= string.Empty;

		private int			  m_DispPriority;

		private	bool		  m_Enabled;

		private long		  m_StartAt;
		private long		  m_EndAt;

		/// <summary>
		/// Stays true only if Decode returns early on an empty object; otherwise disp_progress
		/// overwrites it.
		/// </summary>
		private	bool		  m_IsDispProgress	= true;

		/// <summary>
		/// Decoding happens in the constructor; a null or empty object leaves every field at its
		/// default, with id 0.
		/// </summary>
		public Data( IDictionary json )
		{
			Decode( json );
		}


		public int		   id				{ get{ return this.m_Id; } }

		public int		   messageId		{ get{ return this.m_MessageId; } }

		public Condition   conditionType	{ get{ return this.m_ConditionType; } }
		public int[]	   conditionValues	{ get{ return this.m_ConditionValues; } }
		public string	   conditionString	{ get{ return this.m_ConditionString; } }

		public Disclosure  disclosureType	{ get{ return this.m_DisclosureType; } }
		public int[]	   disclosureValues	{ get{ return this.m_DisclosureValues; } }

		public appNetworkElement.DataItem[]	rewards			{ get{ return this.m_Rewards; } }

		public bool		   isMission		{ get{ return this.m_IsMission; } }

		public int		   parentId			{ get{ return this.m_ParentId; } }

		public string	   messageKey		{ get{ return this.m_MessageKey; } }

		public int		   dispPriority		{ get{ return this.m_DispPriority; } }


		public	bool	   enabled			{ get{ return this.m_Enabled; } }

		public long		   startAt			{ get{ return this.m_StartAt; } }
		public long		   endAt			{ get{ return this.m_EndAt; } }
		
		public bool		   isDispProgress	{ get{ return this.m_IsDispProgress; } }

		/// <summary>
		/// False when the date was absent or unparsable, in which case startAt holds -1.
		/// </summary>
		public bool		   isStartAtEnable	{ get{ return this.m_StartAt != INVALID_TIME; } }
		public bool		   isEndAtEnable	{ get{ return this.m_EndAt != INVALID_TIME; } }



		public void Decode( IDictionary json )
		{
			if( json == null || json.Count <= 0 ){ return; }

			this.m_Id				= MiniJSONUtil.GetSafeInt(json, "id" );
			this.m_MessageId		= MiniJSONUtil.GetSafeInt(json, "message_id" );

			this.m_ConditionType	= (Condition)MiniJSONUtil.GetSafeInt( json, "cond_type" );

			this.m_DisclosureType	= (Disclosure)MiniJSONUtil.GetSafeInt( json, "disc_type" );

			this.m_IsMission		= MiniJSONUtil.GetSafeBool( json, "is_mission" );

			this.m_ParentId			= MiniJSONUtil.GetSafeInt( json, "parent_id" );

			this.m_MessageKey		= MiniJSONUtil.GetSafeString( json, "message_key" );

			this.m_DispPriority		= MiniJSONUtil.GetSafeInt( json, "disp_priority" );



			IList list;

			// A list replaces its default only when the key is present.
			list = MiniJSONUtil.GetSafeList( json, "cond_values" );
			if( list != null )
			{
				int[] tmp = new int[list.Count];

				for( int i = 0; i < list.Count; i++ ){
					tmp[i] = MiniJSONUtil.GetSafeInt( list, i );
				}

				this.m_ConditionValues = tmp;
			}

			this.m_ConditionString = MiniJSONUtil.GetSafeString( json, "cond_str" );


			list = MiniJSONUtil.GetSafeList( json, "disc_values" );
			if( list != null )
			{
				int[] tmp = new int[list.Count];

				for( int i = 0; i < list.Count; i++ ){
					tmp[i] = MiniJSONUtil.GetSafeInt( list, i );
				}

				this.m_DisclosureValues = tmp;
			}


			list = MiniJSONUtil.GetSafeList( json, "rewards" );
			if( list != null )
			{
				appNetworkElement.DataItem[] tmp = new appNetworkElement.DataItem[list.Count];

				for( int i = 0; i < list.Count; i++ )
				{
					appNetworkElement.DataItem item = new appNetworkElement.DataItem();

					// Each reward element is cast to IDictionary, so an element that is not an
					// object throws here.
					item.Decode((IDictionary)list[i]);

					tmp[i] = item;
				}

				this.m_Rewards = tmp;
			}


			this.m_Enabled = MiniJSONUtil.GetSafeBool( json, "enabled" );


			System.DateTime tmpDate;
			
			string startAt = MiniJSONUtil.GetSafeString( json, "start_at" );
			// Reset before parsing so that an empty or unparsable string leaves INVALID_TIME;
			// TryParse here uses the current culture.
			this.m_StartAt = INVALID_TIME;

			if( !string.IsNullOrEmpty(startAt) && System.DateTime.TryParse(startAt,out tmpDate) )
			{
				this.m_StartAt = sysTimerManager.GetUnixSec( tmpDate );
			}

			string endAt = MiniJSONUtil.GetSafeString( json, "end_at" );
			this.m_EndAt = INVALID_TIME;

			if( !string.IsNullOrEmpty(endAt) && System.DateTime.TryParse(endAt,out tmpDate) )
			{
				this.m_EndAt = sysTimerManager.GetUnixSec( tmpDate );
			}

			this.m_IsDispProgress	= MiniJSONUtil.GetSafeBool( json, "disp_progress" );
		}

		/// <summary>
		/// A negative or out-of-range index gives 0; index 2 on a two-element list returns 0.
		/// </summary>
		public int GetConditionValueSafe( int idx )	// conditionValuesから安全mathodで値を取得する
		{
			if( this.m_ConditionValues == null || idx < 0 || idx >= this.m_ConditionValues.Length ){
				return 0;
			}

			return this.m_ConditionValues[ idx ];
		}
	}

	// メンバ変数 ------------------------
	static Dictionary<int,appAchievementParam.Data>			   m_Datas					 = null;

	/// <summary>
	/// Set only when Load gets through every stage.
	/// </summary>
	static bool m_Loaded	 = false;

	public static bool isLoaded { get{ return m_Loaded; } } 
	public static bool isValid { get{ return m_Datas != null; } } 



	public static void Clear()
	{
		m_Loaded = false;
		m_Datas	 = null;
	}

	public static void Initialize()
	{
		m_Loaded  = false;
		m_Datas	  = null;
	}

	
	/// <summary>
	/// An empty text or a decode error stops the coroutine in an endless wait, so m_Loaded stays
	/// false.
	/// </summary>
	public static IEnumerator Load()
	{
		sysAssetLoader.RequestInfo req = appAsset.loader.Load( "params/achievements" );
		while( req.isBusy ){ yield return null; }
		
		MiniJSONUtil.ThreadObject decodeData = new MiniJSONUtil.ThreadObject();
		decodeData.text = req.GetText();

		if( !string.IsNullOrEmpty(decodeData.text) )
		{
			// This job parses the text; Decode below reads the parsed list from decodeData.obj.
			sysThreadManager.Job job = MiniJSONUtil.DecodeThread( "achievements", decodeData );

			if(job != null){ while(!job.isEnd){ yield return null; } }
		}
		else
		{
			appDebugMenu.LogError("ファイルロードに失敗 > "+req.name );
			while(true){ yield return null; }
		}


		// 表を作る（スレッド）
		if( sysThreadManager.HasInstance() )
		{
			// Thread_Decode stores Decode's error string in job.error for the check after the
			// wait.
			sysThreadManager.Job job = sysThreadManager.instance.AddJob( "achievements decode", Thread_Decode, decodeData );

			if( job != null )
			{
				while( !job.isEnd ){ yield return null; }

				if( !string.IsNullOrEmpty(job.error) )
				{
					appDebugMenu.LogError("achievements param param error > " + job.error);
					while(true){ yield return null; }
				}
			}
		}
		else
		{
			string error = appAchievementParam.Decode( decodeData.obj as IList );

			if( !string.IsNullOrEmpty(error) )
			{
				appDebugMenu.LogError("achievements param error > " + error );
				while(true){ yield return null; }
			}
		}

		// Releases the raw JSON text once decoding is finished.
		decodeData.text = null;

		if( appPlayerPrefs.GetSafeMode() )
		{
			System.GC.Collect();
		}
		
		
		req.Unload();
		
		// ロード終了
		m_Loaded = true;

		appDebugMenu.Log("achievement param > loaded");
	}

	public static Dictionary<int,appAchievementParam.Data> GetDatas()
	{
		return m_Datas;
	}

	public static appAchievementParam.Data GetData( int id )
	{
		// An unknown id and an unloaded table both give null.
		if( m_Datas != null && m_Datas.ContainsKey(id) )
		{
			return m_Datas[id];
		}

		return null;
	}

	static void Thread_Decode( sysThreadManager.Job job )
	{
		MiniJSONUtil.ThreadObject decodeData =  job.work as MiniJSONUtil.ThreadObject;

		if( decodeData == null ){ return; }

		job.error = appAchievementParam.Decode( decodeData.obj as IList );

		if( !string.IsNullOrEmpty(job.error) ){ return; } 
	}

	/// <summary>
	/// Replaces the table with an empty dictionary first, so a failure partway leaves it empty but
	/// non-null. Any null or empty element fails the whole decode with "decode error!".
	/// </summary>
	public static string Decode( IList json )
	{
		if( json == null || json.Count == 0 ){
			return "decode error!";
		}

		m_Datas = new Dictionary<int,appAchievementParam.Data>();

		List<appAchievementParam.Data> tmpList = new List<appAchievementParam.Data>();


		for( int i = 0; i < json.Count; i++ )
		{
			IDictionary tmp_json = (IDictionary)json[i];

			if( tmp_json == null || tmp_json.Count == 0 ){
				return "decode error!";
			}

			tmpList.Add( new appAchievementParam.Data(tmp_json) );
		}

		if( tmpList.Count > 0 )
		{
			// Sorted by dispPriority, highest first, before insertion: priorities 10 and 5 compare
			// as 5 - 10 = -5, so 10 goes first.
			tmpList.Sort( (a,b) => b.dispPriority - a.dispPriority );

			// ToDictionary throws an ArgumentException when two entries share an id.
			m_Datas = tmpList.ToDictionary( o => o.id, o => o );
		}

		return null;
	}
}

/*
 * Holds the ability parameter table as a static array indexed by ability type number, filled once
 * by the Load coroutine from the "params/abilities" asset. Load picks a decoder from the file tag.
 * Array-binary data goes to ArrayUtil.DecodeThread with BinaryDecode as its callback. Any other
 * data is parsed as JSON text and then turned into Data entries by Decode, on a thread job when a
 * thread manager exists or inline otherwise. BinaryEncode builds the binary form from JSON bytes
 * by running the same Decode, so both formats fill the same slots. GetData, GetDatas and datas
 * read the table and give null before a decode has run.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;


// あびりてぃぱらめーた
public static class appAbilityParam
{
	/// <summary>
	/// Written into the header by BinaryEncode and passed to Reader.Begin by BinaryDecode; when
	/// Begin rejects the data, the unknown tag error is returned.
	/// </summary>
	const string VERSION = "1.0.0.0";
	
	// メンバ変数 ------------------------
	static appAbilityParam.Data[]	m_Datas		 = null;
	/// <summary>
	/// Set only at the end of a Load that got through every stage; a failed Load waits forever and
	/// never sets it.
	/// </summary>
	static bool						m_Loaded	 = false;

	public static bool isLoaded { get{ return m_Loaded; } } 
	/// <summary>
	/// True as soon as any decode has allocated the table, even one that then failed, so it can
	/// differ from isLoaded.
	/// </summary>
	public static bool isValid { get{ return m_Datas != null; } } 

	public static appAbilityParam.Data[] datas { get{ return m_Datas; } }

	
	/// <summary>
	/// Drops the table and the loaded flag; Initialize does the same, and after either one GetData
	/// returns null until a new decode runs.
	/// </summary>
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
	
	public static IEnumerator Load()
	{
		sysAssetLoader.RequestInfo param_req = appAsset.loader.Load( "params/abilities" );
		while(param_req.isBusy){ yield return null; }


		// The tag of the loaded file picks the format, so the same asset path can hold either
		// array binary or JSON text.
		if( param_req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN )
		{
			sysDebugMenu.LogGreen("ability decode > array binary");
		
			sysThreadManager.Job job = ArrayUtil.DecodeThread( "abilities", param_req.byteArray, appAbilityParam.BinaryDecode );
			if( job != null ){	while( !job.isEnd ){ yield return null; } }

			if( !string.IsNullOrEmpty(job.error) )
			{
				string error_text = "ability param error > " + job.error;

				// Only one system window is raised; its OK button pushes the title scene.
				if(!appSystemWindow.HasInstance()){
					appSystemWindow.CreateErrorOk( "load_ok", string.Empty, delegate(){
						sysSceneManager.instance.PushScene("title");
					});
				}

				appDebugMenu.LogError(error_text);
				
				// The cached download for this request is dropped, then the coroutine waits
				// forever, leaving m_Loaded false.
				appAsset.downloader.RemoveDownloadCache( param_req.name );
				while(true){ yield return null; } 
			}
		}
		else
		{
			sysDebugMenu.LogGreen("ability decode > json");
			
			MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
			decode.text = param_req.GetText();
		
			// An empty or missing text stops the load here, before any parsing job starts.
			if( !string.IsNullOrEmpty( decode.text ) )
			{
				// This job parses the text; the step below reads the parsed list from decode.obj
				// to build the Data entries.
				sysThreadManager.Job job = MiniJSONUtil.DecodeThread( "abilities", decode );
				if( job != null ){	while( !job.isEnd ){ yield return null; } }
			}
			else
			{
				appDebugMenu.LogError("ファイルロードに失敗 > "+param_req.name);
				while(true){ yield return null; }
			}


			// デコード（スレッド）
			if( sysThreadManager.HasInstance() )
			{
				// Thread_Decode runs Decode inside the job and stores its error string in
				// job.error, which is checked once the job ends.
				sysThreadManager.Job job = sysThreadManager.instance.AddJob( "abirity decode", Thread_Decode, decode );
		
				if( job != null )
				{
					while( !job.isEnd ){ yield return null; }
		
					if( !string.IsNullOrEmpty(job.error) )
					{
						appDebugMenu.LogError("abirity param param error > " + job.error);
						while(true){ yield return null; }
					}
				}
			}
			else
			{
				// Without a thread manager the same Decode runs inside this coroutine step, in one
				// frame.
				string error = appAbilityParam.Decode( decode.obj as IList );

				if( !string.IsNullOrEmpty(error) )
				{
					appDebugMenu.LogError("abirity param error > " + error );
					while(true){ yield return null; }
				}
			}
			
			// Releases the raw JSON text once decoding is finished.
			decode.text = null;
		}
		
		// In safe mode a full garbage collection is forced after decoding.
		if( appPlayerPrefs.GetSafeMode() )
		{
			System.GC.Collect();
		}

		param_req.Unload( true );
		
		// ロード終了
		m_Loaded = true;

		appDebugMenu.Log("ability param > loaded");
	}

	public static appAbilityParam.Data GetData( appAbility.Type type )
	{
		// Indexes the table directly by the enum's number and gives null when no table exists.
		return m_Datas != null ? m_Datas[(int)type] : null;
	}

	public static appAbilityParam.Data GetData( string abirityId )
	{
		// An id that maps to NONE gives null without touching the table.
		appAbility.Type type = appAbility.GetType( abirityId );

		if( type != appAbility.Type.NONE ){
			return GetData( type );
		}

		return null;
	}

	public static appAbilityParam.Data[] GetDatas()
	{
		return m_Datas;
	}

	/// <summary>
	/// Adds up GetSum of each present entry; empty slots add nothing, and an unloaded table gives
	/// 0.
	/// </summary>
	public static long GetSecurityKey()
	{
		long sum = 0L;

		if( m_Datas != null )
		{
			for( int i = 0; i < m_Datas.Length; i++ )
			{
				if( m_Datas[i] != null ){
					sum += m_Datas[i].GetSum();
				}
			}
		}

		return sum;
	}


	/// <summary>
	/// Runs inside a thread job; a work object that is not a ThreadObject returns without setting
	/// job.error.
	/// </summary>
	static void Thread_Decode( sysThreadManager.Job job )
	{
		MiniJSONUtil.ThreadObject decodeData =  job.work as MiniJSONUtil.ThreadObject;
		if( decodeData == null ){ return; }

		job.error = appAbilityParam.Decode( decodeData.obj as IList );

		if( !string.IsNullOrEmpty(job.error) ){ return; } 
	}

	/// <summary>
	/// Rebuilds the table from a parsed JSON array of objects. Each object's id picks its slot: id
	/// 12 fills m_Datas[12] with a Data keyed "12", and ids of 0 or below are skipped. The table is
	/// replaced before the loop, so a failing entry leaves the earlier entries in place, nulls its
	/// own slot and returns "decode error!". Null means success.
	/// </summary>
	public static string Decode( IList json )
	{
		if( json == null || json.Count == 0 ){
			return "decode error!";
		}


		m_Datas = new appAbilityParam.Data[ 400 ];

		for( int i = 0; i < json.Count; i++ )
		{
			IDictionary tmp_json = (IDictionary)json[i];

			int id = MiniJSONUtil.GetSafeInt( tmp_json, "id" );

			if( id > 0 )
			{
				appAbility.Type type = (appAbility.Type)id;

				// The slot number serves as both the index and the string key of the entry.
				Data tmpData = new Data( (int)type, id.ToString() );

				m_Datas[(int)type] = tmpData;
			
				if( !tmpData.Decode( tmp_json ) )
				{
					m_Datas[(int)type] = null;
					return "decode error!";
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Turns UTF-8 JSON bytes into the array-binary form, replacing the live table with the decoded
	/// one along the way. Returns null when decoding fails or yields no table.
	/// </summary>
	public static byte[] BinaryEncode( byte[] byteArray )
	{
		MemoryStream st    = new MemoryStream(byteArray);
		StreamReader sr    = new StreamReader(st, Encoding.UTF8);
		string 	   srcJson = sr.ReadToEnd();
		sr.Close();
		
		IList json = MiniJSONUtil.CreateList( srcJson );

				
		m_Datas = null;
		
		if( !string.IsNullOrEmpty( appAbilityParam.Decode( json ) ) ){
			return null;
		}
		
		if( m_Datas == null || m_Datas.Length == 0 ){
			return null;
		}

		
		ArrayUtil.Writer writer = new ArrayUtil.Writer();

		writer.Begin( VERSION, 128 );


		// Layout: an Int32 slot count, then for every slot a bool presence flag followed, when
		// true, by that entry's payload. Writing the empty slots too keeps slot numbers equal to
		// ids on read.
		writer.WriteInt32( m_Datas.Length );
		
		for( int i = 0; i < m_Datas.Length; i++ )
		{
			Data tmpData = m_Datas[i];

			if( tmpData != null ){
				writer.WriteBool( true );
				tmpData.BinaryEncode( writer );
			}
			else{
				writer.WriteBool( false );
			}
		}
	
		byteArray = writer.End();
	
		return byteArray;
	}


	/// <summary>
	/// Reads the layout written by BinaryEncode into a fresh 400-slot table and returns null on
	/// success or an error string. Exceptions while reading are caught into the error, reader.End
	/// runs in both cases, and entries read before an exception stay in the table.
	/// </summary>
	public static string BinaryDecode( byte[] byteArray )
	{
		if( byteArray == null ) return "decode error! > byte empty";

		ArrayUtil.Reader reader = new ArrayUtil.Reader();

		if( !reader.Begin( VERSION, byteArray ) ) return "decode error! > unknown tag";
				
		string error = null;
		
		try
		{
			int num  = reader.ReadInt32();
			
			m_Datas = new appAbilityParam.Data[ 400 ];

			
			for( int i = 0; i < num; i++ )
			{
				// Slot number i is used as index and key, matching the id-based slots of the JSON
				// path.
				Data tmpData = new Data( i, i.ToString() );
				
				bool bExists = reader.ReadBool();

				if( bExists )
				{
					tmpData.BinaryDecode( reader );
					m_Datas[i] = tmpData;
				}
			}
		}
		catch( System.Exception e )
		{
			error  = "decode error! > " + e.ToString();
		}
				
		reader.End();
		
		return error;
	}


	/// <summary>
	/// One ability's numbers: floats in m_Values for ordinary abilities, or integers in m_Excs for
	/// anti abilities. Both decoders and BinaryEncode use appAbility.IsAntiAbility to pick the
	/// list, so only one of the two is filled.
	/// </summary>
	public class Data : appParamData
	{
		// メンバ変数 ------------------------
		private appAbility.Type m_Type;
		private float[]			m_Values;			// 値リスト
		private int[]			m_Excs;				// 二択でどれが選ばれているか（リーダー系などに使用）
		


		// コンストラクタ
		public Data( int index, string key ) : base(index,key)
		{
		}

		
		
		public appAbility.Type GetType()
		{
			return this.m_Type;
		}



		public bool HasValues()
		{
			return this.m_Values != null;
		}

		/// <summary>
		/// GetValue1 and GetValue2 read the first and second values and give 0 when the list is
		/// missing or too short.
		/// </summary>
		public float GetValue1()
		{
			if( this.m_Values != null && this.m_Values.Length > 0 ){
				return this.m_Values[0];
			}

			return 0;
		}

		public float GetValue2()
		{
			if( this.m_Values != null && this.m_Values.Length > 1 ){
				return this.m_Values[1];
			}

			return 0;
		}



		public int[] GetExcs()
		{
			return this.m_Excs;
		}




		// 文字列化
		public override string ToString()
		{
			// Concatenates the type name and every number with no separators; values 1 and 2.5 are
			// appended as "12.5".
			string str = this.m_Type.ToString();

			if( this.m_Values != null ){
				for( int i = 0; i < this.m_Values.Length; i++ ){
					str += this.m_Values[i];
				}
			}

			if( this.m_Excs != null ){
				for( int i = 0; i < this.m_Excs.Length; i++ ){
					str += this.m_Excs[i];
				}
			}

			return str;
		}



		// 表示名を取得
		public override string GetName()
		{
			return appAbility.GetName( this.m_Type );
		}


		// 説明文を取得
		public override string GetDesc()
		{
			return appAbility.GetDesc( this.m_Type );
		}
		public string GetDesc( float value )
		{
			return appAbility.GetDesc( this.m_Type, value );
		}



		public string GetDescFromLuck( int luck )
		{
			return appAbility.GetDesc( this.m_Type, GetValue(luck) );
		}


		/// <summary>
		/// Seven or more values with values[1] equal to 0 mean step mode; a nonzero values[1], or
		/// fewer than seven values, counts as interpolation.
		/// </summary>
		public bool IsInterpType()
		{
			// lerp補間なのか、６の値が５で分割されている均等型なのか
			return (this.m_Values == null || this.m_Values.Length < 7) ? true : (this.m_Values[1] != 0);
		}

		/// <summary>
		/// Maps a luck level to a value, with values[2] through values[6] as anchors at luck 1,
		/// LUCK_MAX, LUCK_MAX+200, LUCK_MAX+500 and LUCKEXT_MAX. Luck 0 or fewer than seven values
		/// gives 0, and a level equal to an anchor returns that anchor.
		/// </summary>
		public float GetValue( int luck )
		{
			if( luck == 0 || this.m_Values == null || this.m_Values.Length < 7 ){
				return 0;
			}
		
			if( luck == 1 )									return this.m_Values[2];
			if( luck == appCommonParam.LUCK_MAX )			return this.m_Values[3];
			if( luck == appCommonParam.LUCK_MAX + 200 )		return this.m_Values[4];
			if( luck == appCommonParam.LUCK_MAX + 500 )		return this.m_Values[5];
			if( luck == appCommonParam.LUCKEXT_MAX )		return this.m_Values[6];

			// Step mode: a level between two anchors takes the lower anchor's value.
			if( this.m_Values[1] == 0 )
			{
				if( luck < appCommonParam.LUCK_MAX ) return this.m_Values[2];
				if( luck < appCommonParam.LUCK_MAX + 200 ) return this.m_Values[3];
				if( luck < appCommonParam.LUCK_MAX + 500 ) return this.m_Values[4];
				if( luck < appCommonParam.LUCKEXT_MAX ) return this.m_Values[5];
				return this.m_Values[6];
			}

			// Interpolation mode: linear between the surrounding anchors. With values[2]=10,
			// values[3]=20 and luck 100 in the first band, the result is 10 + 10 * 99/198 = 15.
			if( luck < appCommonParam.LUCK_MAX ) return this.m_Values[2] + ( this.m_Values[3] - this.m_Values[2]) * ((luck - (1)) / 198.0f);
			if( luck < appCommonParam.LUCK_MAX + 200 ) return this.m_Values[3] + ( this.m_Values[4] - this.m_Values[3]) * ((luck - (199)) / 200.0f);
			if( luck < appCommonParam.LUCK_MAX + 500 ) return this.m_Values[4] + ( this.m_Values[5] - this.m_Values[4]) * ((luck - (399)) / 300.0f);
			return this.m_Values[5] + (this.m_Values[6] - this.m_Values[5]) * ((luck - (699)) / 500.0f);
		}



		// デコード
		public override bool Decode( IDictionary json )
		{
			// Base fields decode first; if they fail, the entry is rejected and the table Decode
			// returns its error.
			if( !base.Decode(json) ){
				return false;
			}

			this.m_Type = appAbility.GetType( GetId() );


			IList tmpValues = MiniJSONUtil.GetList( json, "value" );
	
			if( tmpValues != null && tmpValues.Count > 0 )
			{
				// Anti abilities keep their numbers as integers in m_Excs; all others keep floats
				// in m_Values.
				if( appAbility.IsAntiAbility(this.m_Type) )
				{
					this.m_Excs = new int[tmpValues.Count];

					for( int i = 0; i < tmpValues.Count; i++ )
					{
						this.m_Excs[i] = MiniJSONUtil.GetSafeInt( tmpValues, (int)i );
					}
				}
				else
				{
					this.m_Values = new float[tmpValues.Count];

					for( int i = 0; i < tmpValues.Count; i++ )
					{
						this.m_Values[i] = MiniJSONUtil.GetSafeFloat( tmpValues, (int)i );
					}
				}
			}

			// Runs after the lists are filled, so CalcSum sees the decoded numbers.
			CalcSum();

			return true;
		}
				

		

		/// <summary>
		/// Writes an Int32 count and then each number as a single; a missing list writes count 0.
		/// The integers in m_Excs are also written as singles.
		/// </summary>
		public void BinaryEncode( ArrayUtil.Writer writer )
		{
			if( appAbility.IsAntiAbility( this.m_Type ) )
			{
				if( this.m_Excs != null )
				{
					writer.WriteInt32( this.m_Excs.Length );

					for( int i = 0; i < this.m_Excs.Length; i++ ){
						writer.WriteSingle( this.m_Excs[i] );
					}
				}
				else{
					writer.WriteInt32( 0 );
				}
			}
			else{
				if( this.m_Values != null )
				{
					writer.WriteInt32( this.m_Values.Length );

					for( int i = 0; i < this.m_Values.Length; i++ ){
						writer.WriteSingle( this.m_Values[i] );
					}
				}
				else{
					writer.WriteInt32( 0 );
				}
			}
		}
		
		/// <summary>
		/// Mirrors BinaryEncode. The type is resolved from GetId first because IsAntiAbility
		/// decides which list to read. A count of 0 leaves the list null, and the singles read for
		/// m_Excs are truncated back to int.
		/// </summary>
		public void BinaryDecode( ArrayUtil.Reader reader )
		{
			this.m_Type = appAbility.GetType( GetId() );

			if( appAbility.IsAntiAbility( this.m_Type ) )
			{
				int num = reader.ReadInt32();

				if( num > 0 )
				{
					this.m_Excs = new int[num];

					for( int i = 0; i < num; i++ ){
						m_Excs[i] = (int)reader.ReadSingle();
					}
				}
			}
			else
			{
				int num = reader.ReadInt32();
				
				if( num > 0 )
				{
					this.m_Values = new float[num];
					
					for( int i = 0; i < num; i++ ){
						m_Values[i] = reader.ReadSingle();
					}
				}
			}

			CalcSum();
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 天候パラメータクラス.
/// </summary>
public static class appWeatherParam
{
    public const string VERSION = "1.0.0.0";

    private static bool m_Loaded = false;

    private static Dictionary<int, Data> m_Datas = new Dictionary<int, Data>();

    //========================================================================================
    public static bool      isLoaded
    {
        get { return m_Loaded; }
    }

    //========================================================================================
    public static bool      isValid
    {
        get { return m_Datas.Count > 0; }
    }

    //========================================================================================
    public static Dictionary<int, Data>     datas
    {
        get { return m_Datas; }
    }

    //========================================================================================
    /// <summary>
    /// 解放.
    /// </summary>
    public static void      Clear()
    {
        m_Loaded = false;
        m_Datas.Clear();

#if UNITY_ANDROID
        if( appPlayerPrefs.GetSafeMode() )
        {
            // ガベージコレクター発動.
            System.GC.Collect();
        }
#endif
    }

    //========================================================================================
    /// <summary>
    /// 初期化.
    /// </summary>
    public static void      Initialize()
    {
        m_Loaded = false;
        m_Datas.Clear();

#if UNITY_ANDROID
        if( appPlayerPrefs.GetSafeMode() )
        {
            // ガベージコレクター発動.
            System.GC.Collect();
        }
#endif
    }

    //========================================================================================
    /// <summary>
    /// ロード.
    /// </summary>
    public static IEnumerator      Load()
    {
		sysAssetLoader.RequestInfo  setting_req = appAsset.loader.LoadPack( "pack_settings", "weather_settings.txt", null );
		while( setting_req.isBusy )
		{
			yield return null;
		}

		if( setting_req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN )
		{
			sysDebugMenu.LogGreen( "weather_settings decode > array binary" );

			// バイナリースレッド.
			sysThreadManager.Job    job = ArrayUtil.DecodeThread(
				"weather_settings",
				setting_req.byteArray,
				BinaryDecodeSetting ); // このメソッド内でObjはClear.
			if( job != null )
			{
				while( job.isEnd == false )
				{
					yield return null;
				}
			}

			if( string.IsNullOrEmpty( job.error ) == false )
			{
				string  error_text = "weather_settings param error > " + job.error;

				if( appSystemWindow.HasInstance() == false )
				{
					appSystemWindow.CreateErrorOk( "load_ok", string.Empty,
						()=> { sysSceneManager.instance.PushScene( "title" ); } );
				}

				// ロードが失敗しているので強制再更新.
				appDebugMenu.LogError( error_text );
				appAsset.downloader.RemoveDownloadCache( setting_req.name, false );
				while( true )
				{
					yield return null;
				}
			}
		}
		else
		{
			sysDebugMenu.LogGreen( "weather_settings decode > json" );

			// テキストバージョン.
			MiniJSONUtil.ThreadObject   decode = new MiniJSONUtil.ThreadObject();

			decode.text = setting_req.GetText();
			if( string.IsNullOrEmpty( decode.text ) == false )
			{
				sysThreadManager.Job    job = MiniJSONUtil.DecodeThread(
					"weather_settings",
					decode );
				if( job != null )
				{
					while( job.isEnd == false )
					{
						yield return null;
					}
				}
			}
			else
			{
				appDebugMenu.LogError( "ファイルロードに失敗 > " + setting_req.name );
				while( true )
				{
					yield return null;
				}
			}

			// スレッド.
			if( sysThreadManager.HasInstance() )
			{
                sysThreadManager.Job    job = sysThreadManager.instance.AddJob(
                    "weather_settings decode",
                    Thread_DecodeSetting,
                    decode );
				if( job != null )
				{
					while( job.isEnd == false )
					{
						yield return null;
					}

	                if( string.IsNullOrEmpty( job.error ) == false )
	                {
	                    appDebugMenu.LogError( "weather settings param error > " + job.error );
	                    while( true )
	                    {
	                        yield return null;
	                    }
	                }
				}
			}
			else
			{
				string      error = DecodeSetting( (IList)decode.obj );
	            if( string.IsNullOrEmpty( error ) == false )
	            {
	                appDebugMenu.LogError( "weather settings error > " + error );
	                while( true )
	                {
	                    yield return null;
	                }
	            }
			}

            decode.text = null;
		}

        #if UNITY_ANDROID
        if( appPlayerPrefs.GetSafeMode() )
        {
            // ガベージコレクター発動.
            System.GC.Collect();
        }
        #endif

		setting_req.Unload();

		m_Loaded = true;
    }

    private static sysJson GetWeatherJson(int type)
    {
        sysJson json = new sysJson();
        json.AddField("id", type);
        if (type == appCommonParam.WEATHER_THUNDER)
        {
            json.AddField("desc", "雷");
            json.AddField("type", 1);
            json.AddField("projectileId", 38100400L);
            json.AddField("launchType", 0);
            json.AddField("interval", 8);
            json.AddField("num", 1);
            json.AddField("leftRange", 1.5f);
            json.AddField("rightRange", 1.5f);
        }
        else if (type == appCommonParam.WEATHER_MIST)
        {
            json.AddField("desc", "霧");
            json.AddField("type", 2);
            json.AddField("projectileId", 32101003L);
            json.AddField("launchType", 0);
            json.AddField("interval", 10);
            json.AddField("num", 1);
            json.AddField("leftRange", 1.5f);
            json.AddField("rightRange", 1.5f);
        }
        else if (type == appCommonParam.WEATHER_RAIN)
        {
            json.AddField("desc", "雨");
            json.AddField("type", 3);
            json.AddField("projectileId", 38100300L);
            json.AddField("launchType", 0);
            json.AddField("interval", 13);
            json.AddField("num", 1);
            json.AddField("leftRange", 3.0f);
            json.AddField("rightRange", 3.0f);
        }
        else if (type == appCommonParam.WEATHER_STORM)
        {
            json.AddField("desc", "嵐");
            json.AddField("type", 6);
            json.AddField("projectileId", 32101003L);
            json.AddField("launchType", 0);
            json.AddField("interval", 10);
            json.AddField("num", 1);
            json.AddField("leftRange", 1.5f);
            json.AddField("rightRange", 1.5f);
        }

        return json;
    }

    /// <summary>
    /// データを取得.
    /// </summary>
    public static Data      GetData( int id )
    {
        if (id == appCommonParam.INVALID_WEATHER_ID)
        {
            return null;
        }

        Data        data;
        if( m_Datas.TryGetValue( id, out data ) == true )
        {
            return data;
        }

        return null;
    }

    //========================================================================================
    public static int       GetDataNum()
    {
        if( m_Datas != null )
        {
            return m_Datas.Count;
        }
        return 0;
    }

    //========================================================================================
    public static Data[]    GetDatas()
    {
        return m_Datas.Values.ToArray();
    }

    //========================================================================================
    /// <summary>
    /// セットアップスレッド.
    /// </summary>
    private static void     Thread_DecodeSetting( sysThreadManager.Job job )
    {
        MiniJSONUtil.ThreadObject   thread = job.work as MiniJSONUtil.ThreadObject;
        if( thread == null )
        {
            return;
        }

        job.error   = DecodeSetting( (IList)thread.obj );
        if( string.IsNullOrEmpty( job.error ) == false )
        {
            return;
        }
    }

    //========================================================================================
    /// <summary>
    /// jsonに書き出し.
    /// </summary>
    public static void      EncodeSetting( string path )
    {
        IList    json_list = new List<object>();
        foreach( KeyValuePair<int, Data> item in m_Datas )
        {
            json_list.Add( item.Value.Encode() );
        }

        sysFileUtil.Write( path, MiniJSONUtil.Print( json_list, true ) );
    }

    //========================================================================================
    /// <summary>
    /// json からデコード.
    /// </summary>
    public static string    DecodeSetting( IList    json )
    {
        if( json == null || json.Count == 0 )
        {
            return "decode setting error!";
        }

        for( int i = 0; i < json.Count; i++ )
        {
            IDictionary row_json = (IDictionary)json[i];
			if (row_json == null || row_json.Count == 0)
			{
				continue;
			}

			int val = MiniJSONUtil.GetSafeInt(row_json, "id");
            string id = val.ToString();
            Data data = GetData(val);
            if (data == null)
            {
                data = new Data(m_Datas.Count, id);
                m_Datas.Add(val, data);
            }

            if( data.Decode( row_json ) == false )
            {
                m_Datas.Remove(val);
                continue;
            }
        }

        return null;
    }

	/// <summary>
	/// WeatherParamをバイナリデータにして返す.
	/// </summary>
	public static byte[]	BinaryEncodeSetting( byte[] byteArray )
	{
		// スレッド読み込み用.
		System.IO.StreamReader	sr = new System.IO.StreamReader( new System.IO.MemoryStream( byteArray ), System.Text.Encoding.UTF8 );
		string	text = sr.ReadToEnd();
		sr.Close();
		IList     json_list = MiniJSONUtil.CreateList( text );

		// ここが重い.
		if( string.IsNullOrEmpty( DecodeSetting( json_list ) ) == false )
		{
			return null;
		}

		//---------------------.
		if( m_Datas.Count == 0 )
		{
			return null;
		}

		ArrayUtil.Writer	writer = new ArrayUtil.Writer();
		writer.Begin( appWeatherParam.VERSION, 1024 );

		writer.WriteInt32( m_Datas.Count );
		foreach( KeyValuePair<int, Data> item in m_Datas )
		{
			Data	cell = item.Value;

			writer.WriteInt32( cell.GetIdToInt() );
			cell.BinaryEncode( writer );
		}

		byteArray	= writer.End();

		return byteArray;
	}

	/// <summary>
	/// バイナリデータからWeatherParamにセットアップ.
	/// </summary>
	public static string	BinaryDecodeSetting( byte[] byteArray )
	{
		if( byteArray == null )
		{
			return "decode error! > byte empty";
		}

		ArrayUtil.Reader	reader = new ArrayUtil.Reader();
		if( reader.Begin( appWeatherParam.VERSION, byteArray) == false )
		{
			return "decode error! > unknown tag";
		}

		string	error = null;
		try
		{
			int	num = reader.ReadInt32();

			m_Datas.Clear();

			for( int i = 0; i < num; i++ )
			{
				int	val = reader.ReadInt32();
				string id = val.ToString();
				Data data = GetData(val);
				if (data == null)
				{
					data = new Data(m_Datas.Count, id);
					m_Datas.Add(val, data);
				}

				data.BinaryDecode( reader );
			}
		}
		catch( System.Exception e )
		{
			error = "decode error! > " + e.ToString();
		}

		reader.End();

		return error;
	}

    //========================================================================================
    /// <summary>
    /// 天候データ.
    /// </summary>
    //========================================================================================
    public class Data : appParamData
    {
        // 天候.
        protected appCommonParam.WeatherType m_Type;
        // 弾.
        protected long  m_ProjectileId;
        // 発射タイプ.
        protected appCommonParam.WeatherLaunchType m_LaunchType;
        // 間隔.
        protected int  m_Interval;
        // 数.
        protected int  m_Num;
        // 左に飛ぶ範囲.
        protected float m_LeftRange;
        // 右に飛ぶ範囲.
        protected float m_RightRange;

        //========================================================================================
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public Data( int index, string key ) : base( index, key )
        {
        }

        //========================================================================================
        /// <summary>
        /// 天候.
        /// </summary>
        public appCommonParam.WeatherType type
        {
            get { return m_Type; }
        }

        //========================================================================================
        /// <summary>
        /// 弾.
        /// </summary>
        public long projectileId
        {
            get { return m_ProjectileId; }
        }

        //========================================================================================
        /// <summary>
        /// 発射タイプ.
        /// </summary>
        public appCommonParam.WeatherLaunchType launchType
        {
            get { return m_LaunchType; }
        }

        //========================================================================================
        /// <summary>
        /// 発射間隔.
        /// </summary>
        public int interval
        {
            get { return m_Interval; }
        }

        //========================================================================================
        /// <summary>
        /// 数.
        /// </summary>
        public int num
        {
            get { return m_Num; }
        }

        //========================================================================================
        /// <summary>
        /// 左に飛ぶ範囲.
        /// </summary>
        public float leftRange
        {
            get { return m_LeftRange; }
        }

        //========================================================================================
        /// <summary>
        /// 右に飛ぶ範囲.
        /// </summary>
        public float rightRange
        {
            get { return m_RightRange; }
        }

        //========================================================================================
        /// <summary>
        /// コメント.
        /// </summary>
        public string comment
        {
            set; get;
        }

        //========================================================================================
        /// <summary>
        /// 名前.
        /// </summary>
        public override string GetName()
        {
            return string.Empty;
        }

        //========================================================================================
        /// <summary>
        /// 説明.
        /// </summary>
        public override string GetDesc()
        {
            return string.Empty;
        }

        //========================================================================================
        /// <summary>
        /// パラメータをjson形式で出力.
        /// </summary>
        public override IDictionary Encode()
        {
            IDictionary    param = MiniJSONUtil.CreateDictionary();

            param.Add( "id", GetId() );
            param.Add( "desc", comment );
            param.Add("type", (int)m_Type);
            param.Add("projectileId", m_ProjectileId);
            param.Add( "launchType", (int)m_LaunchType );
            param.Add( "interval", m_Interval );
            param.Add( "num", m_Num );
            param.Add( "leftRange", m_LeftRange );
            param.Add( "rightRange", m_RightRange );

            return param;
        }

        //========================================================================================
        /// <summary>
        /// json から読み取り.
        /// </summary>
        public override bool    Decode( IDictionary json )
        {
            if( base.Decode( json ) == false )
            {
                return false;
            }

            comment     = MiniJSONUtil.GetSafeString(json, "desc");
            m_Type = (appCommonParam.WeatherType)MiniJSONUtil.GetSafeInt(json, "type");
            m_ProjectileId = MiniJSONUtil.GetSafeLong(json, "projectileId");
            m_LaunchType = (appCommonParam.WeatherLaunchType)MiniJSONUtil.GetSafeInt(json, "launchType");
            m_Interval= MiniJSONUtil.GetSafeInt(json, "interval");
            m_Num = MiniJSONUtil.GetSafeInt(json, "num");
            m_LeftRange = MiniJSONUtil.GetSafeFloat(json, "leftRange");
            m_RightRange = MiniJSONUtil.GetSafeFloat(json, "rightRange");

            return true;
        }

		//======================================================================================
		/// <summary>
		/// バイナリー保存.
		/// </summary>
		public void		BinaryEncode( ArrayUtil.Writer writer )
		{
			writer.WriteString( comment );
            writer.WriteInt32( (int)m_Type );
            writer.WriteInt64( m_ProjectileId );
            writer.WriteInt32( (int)m_LaunchType );
            writer.WriteInt32( m_Interval );
            writer.WriteInt32( m_Num );
            writer.WriteSingle( m_LeftRange );
            writer.WriteSingle( m_RightRange );
		}

		//======================================================================================
		/// <summary>
		/// バイナリー読み込み.
		/// </summary>
		public void		BinaryDecode( ArrayUtil.Reader reader )
		{
            comment = reader.ReadString();
            m_Type = (appCommonParam.WeatherType)reader.ReadInt32();
            m_ProjectileId = reader.ReadInt64();
            m_LaunchType = (appCommonParam.WeatherLaunchType)reader.ReadInt32();
            m_Interval = reader.ReadInt32();
            m_Num = reader.ReadInt32();
            m_LeftRange = reader.ReadSingle();
            m_RightRange = reader.ReadSingle();
		}
    }
}

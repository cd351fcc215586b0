/*
 * Holds game parameter classes. appTipsParam is a static store of tip entries filled in two
 * independent phases: LoadBuiltin reads a built-in file and keeps the FIRST_DOWNLOAD and
 * ADD_DOWNLOAD entries, and Load reads a downloaded pack and keeps the MULTI_WAIT and GAMEOVER
 * entries. Each load waits for the asset, parses the JSON through MiniJSONUtil, then decodes the
 * list on a sysThreadManager worker when one exists or inline otherwise. appAttackCountParam maps
 * attack ids to display timing and offset info, with JSON and binary round trips. appDeckParam
 * keeps stage-keyed decks with sysJson encoding, and appUserParam is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// チップパラメータ.
/// </summary>
public static class appTipsParam
{
	/// <summary>
	/// ダウンロードのパラメータがロードされているか.
	/// </summary>
	private static bool m_DownloadLoaded; 

	/// <summary>
	/// ビルトインのパラメータがロードされているか.
	/// </summary>
	private static bool m_BuiltinLoaded = false;
	/// <summary>
	/// Each flag becomes true only at the end of a load coroutine that got through without an
	/// error, and is cleared again by the matching Initialize call.
	/// </summary>
	public static bool isBuiltinLoaded { get { return m_BuiltinLoaded; } }
	public static bool isDownloadLoaded { get { return m_DownloadLoaded; } }
	
	/// <summary>
	/// パラメータが有効か.
	/// </summary>
	public static bool isValid { get { return (isValidBuiltin && isValidDownload); } }
	/// <summary>
	/// Tests only that the arrays exist: a decode that yields no entries of these types still
	/// leaves empty arrays, so the group counts as valid.
	/// </summary>
	public static bool isValidBuiltin { get { return (m_FirstDownloadDatas != null && m_AddDownloadDatas != null); } }
	public static bool isValidDownload { get { return (m_MultiWaitDatas != null && m_GameoverDatas != null); } }


	/// <summary>
	/// 表示タイミング
	/// </summary>
	public enum DispType
	{
		/// <summary>
		/// Starts at 1. isBuiltin and the decoders rely on these values, so FIRST_DOWNLOAD and
		/// ADD_DOWNLOAD entries come from the built-in file and MULTI_WAIT and GAMEOVER entries
		/// come from the downloaded pack.
		/// </summary>
		FIRST_DOWNLOAD = 1,	// 強制マルチボタンダウンロード時.
		ADD_DOWNLOAD,		// チュートリアル後のダウンロード時.
		MULTI_WAIT,			// マルチ開始のダウンロード時.
		GAMEOVER,			// リザルト画面.
		
		/// <summary>
		/// NUM follows GAMEOVER, so its value is 5, one more than the last real timing.
		/// </summary>
		NUM,
	}


	/// <summary>
	/// データ.
	/// </summary>
	public class Data : appParamData
	{
		/// <summary>
		/// チップメッセージセットID.
		/// </summary>
		protected string					m_MessageId			= string.Empty;

		/// <summary>
		/// 表示タイミング.
		/// </summary>
		protected DispType					m_DispType			= DispType.MULTI_WAIT;

		/// <summary>
		/// バナー画像アトラス名.
		/// </summary>
		protected string					m_AtlasName			= string.Empty;

		/// <summary>
		/// バナー画像名.
		/// </summary>
		protected string					m_BannerName		= string.Empty;

		/// <summary>
		/// 表示が有効か.
		/// </summary>
		protected bool						m_Enable			= true;
		
		//================================================================================
		// functions.

		#region Accessor

		/// <summary>
		/// 表示が有効か.
		/// </summary>
		public bool isEnable { get { return m_Enable; } }

		/// <summary>
		/// ビルトインチップか.
		/// </summary>
		public bool isBuiltin { get { return (m_DispType == DispType.ADD_DOWNLOAD || m_DispType == DispType.FIRST_DOWNLOAD); } }

		/// <summary>
		/// ダウンロードチップか.
		/// </summary>
		public bool isDownload { get { return !isBuiltin; } }

		#endregion // Accessor
	
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public Data( int index, string key ) : base( index, key )
		{
		}

		#region Accessor
		/// <summary>
		/// 表示タイミングを取得.
		/// </summary>
		public DispType GetDispType()
		{
			return m_DispType;
		}

		/// <summary>
		/// バナー画像アトラス名を取得.
		/// </summary>
		public string GetAtlasName()
		{
			return m_AtlasName;
		}

		/// <summary>
		/// バナー画像名を取得.
		/// </summary>
		public string GetBannerName()
		{
			return m_BannerName;
		}

		/// <summary>
		/// メッセージセットを取得.
		/// </summary>
		public appMessageParam.MessageSet GetMessageSet( string setName )
		{
			// Built-in tips read text from local message params and downloaded tips from
			// downloaded message params, both from the "Tips" set in the UI category.
			if( isBuiltin )			return appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.UI , "Tips" , setName );
			else if( isDownload )	return appMessageParam.GetMessageSet( appMessageParam.Category.UI , "Tips" , setName );
			return null;
		}

		/// <summary>
		/// タイトルの取得.
		/// </summary>
		public string GetTitle()
		{
			// With no matching message set, the title falls back to the entry's id.
			appMessageParam.MessageSet set = GetMessageSet( m_MessageId );
			if( set != null ) { return set.GetString( "title" ); }
			return GetId();
		}

		/// <summary>
		/// メッセージの取得.
		/// </summary>
		public string GetMessage()
		{
			appMessageParam.MessageSet set = GetMessageSet( m_MessageId );
			if( set != null ) { return set.GetString( "message" ); }
			return string.Empty;
		}

		#endregion // Accessor

		#region Serialize

		/// <summary>
		/// デコード.
		/// </summary>
		public override bool Decode( IDictionary json )
		{
			// If the base decode fails, false is returned and every field keeps its previous
			// value.
			if( !base.Decode( json ) ) { return false; }

			this.m_MessageId	= MiniJSONUtil.GetSafeString	( json , "msg_id" );
			// The integer is cast without a range check. A value outside 1–4 is stored as is, and
			// the static decoders then place the entry in no array.
			this.m_DispType		= (DispType)MiniJSONUtil.GetSafeInt		( json , "type" );
			this.m_AtlasName	= MiniJSONUtil.GetSafeString	( json , "atlas" );
			this.m_BannerName	= MiniJSONUtil.GetSafeString	( json , "img" );
			this.m_Enable		= MiniJSONUtil.GetSafeBool		( json , "enabled" );

			return true;
		}
		#endregion // Serialize
	}

	/// <summary>
	/// 最初のダウンロード時のデータ.
	/// </summary>
	private static Data[] m_FirstDownloadDatas;

	/// <summary>
	/// 追加のダウンロード時のデータ.
	/// </summary>
	private static Data[] m_AddDownloadDatas;

	/// <summary>
	/// マルチ開始時のデータ.
	/// </summary>
	private static Data[] m_MultiWaitDatas;

	/// <summary>
	/// ゲームオーバー時のデータ.
	/// </summary>
	private static Data[] m_GameoverDatas;


	/// <summary>
	/// 最初のダウンロード時のデータ.
	/// </summary>
	public static Data[] firstDownload { get { return m_FirstDownloadDatas; } }

	/// <summary>
	/// 追加のダウンロード時のデータ
	/// </summary>
	public static Data[] addDownload { get { return m_AddDownloadDatas; } }
	
	/// <summary>
	/// マルチ開始時のデータ
	/// </summary>
	public static Data[] multiWait { get { return m_MultiWaitDatas; } }
	
	/// <summary>
	/// ゲームオーバー時のデータ
	/// </summary>
	public static Data[] gameover { get { return m_GameoverDatas; } }


	/// <summary>
	/// 初期化.
	/// </summary>
	public static void InitializeBuiltin()
	{
		// Clears only the built-in group; the downloaded arrays and their flag are untouched.
		m_BuiltinLoaded		= false;

		m_FirstDownloadDatas	= null;
		m_AddDownloadDatas		= null;
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public static void InitializeDownload()
	{
		m_DownloadLoaded	= false;
		
		m_MultiWaitDatas	= null;
		m_GameoverDatas		= null;
	}


	/// <summary>
	/// ビルトインロード.
	/// </summary>
	public static IEnumerator LoadBuiltin()
	{
		// Coroutine; polls the loader once per frame until the request finishes.
		sysAssetLoader.RequestInfo req = appAsset.loader.LoadBuiltin( "params/tips_builtin.txt" , null );
		while( req.isBusy ) { yield return null; }

		MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
		string text = req.GetText();
		// With no text, the error is logged and the coroutine yields forever, so a caller waiting
		// on it never continues.
		if( !string.IsNullOrEmpty( text ) ) {
			decode.text = text;
			// Parses the text into decode.obj, waiting frame by frame while the job runs.
			sysThreadManager.Job decodeJob = MiniJSONUtil.DecodeThread( "tips_builtin" , decode );
			if( decodeJob != null ) { while( !decodeJob.isEnd ) { yield return null; } }
		}
		else {
			appDebugMenu.LogError( "ファイルロードに失敗 > " + req.name );
			while( true ) { yield return null; }
		}

		// With a thread manager, DecodeBuiltIn runs on a worker through Thread_DecodeBuiltin and
		// reports failure through job.error. Otherwise it runs here on the calling thread.
		if( sysThreadManager.HasInstance() ) {
			sysThreadManager.Job DecodeJob = sysThreadManager.instance.AddJob( "tips decode" , Thread_DecodeBuiltin , decode );
			if( DecodeJob != null ) {
				while( !DecodeJob.isEnd ) { yield return null; }
				if( !string.IsNullOrEmpty( DecodeJob.error ) ) {
					appDebugMenu.LogError( "tips builtin param error > " + DecodeJob.error );
					while( true ) { yield return null; }
				}
			}
		}
		else {
			string error = DecodeBuiltIn( (IList)decode.obj );
			if( !string.IsNullOrEmpty( error ) ) {
				appDebugMenu.LogError( "tips builtin param error > " + error );
				while( true ) { yield return null; }
			}
		}
		// Drops the text reference once decoding is done. A collection is forced only in safe
		// mode, before the asset is unloaded.
		decode.text = null;

		if( appPlayerPrefs.GetSafeMode() ) { System.GC.Collect(); }
		req.Unload();

		m_BuiltinLoaded = true;
		appDebugMenu.Log( "builtin tips param > loaded" );
	}

	/// <summary>
	/// ロード.
	/// </summary>
	public static IEnumerator Load()
	{
		// Same sequence as LoadBuiltin, but it reads tips.txt from the "pack_tips" pack and fills
		// the MULTI_WAIT and GAMEOVER arrays.
		sysAssetLoader.RequestInfo req = appAsset.loader.LoadPack( "pack_tips" , "tips.txt" , null );
		while( req.isBusy ) { yield return null; }
		
		MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
		string text = req.GetText();
		if( !string.IsNullOrEmpty( text ) ) {
			decode.text = text;
			sysThreadManager.Job decodeJob = MiniJSONUtil.DecodeThread( "tips" , decode );
			if( decodeJob != null ) { while( !decodeJob.isEnd ) { yield return null; } }
		}
		else {
			appDebugMenu.LogError( "ファイルロードに失敗 > " + req.name );
			while( true ) { yield return null; }
		}

		if( sysThreadManager.HasInstance() ) {
			sysThreadManager.Job DecodeJob = sysThreadManager.instance.AddJob( "message decode" , Thread_Decode , decode );
			if( DecodeJob != null ) {
				while( !DecodeJob.isEnd ) { yield return null; }
				if( !string.IsNullOrEmpty( DecodeJob.error ) ) {
					appDebugMenu.LogError( "tips param error > " + DecodeJob.error );
					while( true ) { yield return null; }
				}
			}
		}
		else {
			string error = Decode( (IList)decode.obj );
			if( !string.IsNullOrEmpty( error ) ) {
				appDebugMenu.LogError( "tips param error > " + error );
				while( true ) { yield return null; }
			}
		}
		decode.text = null;

		if( appPlayerPrefs.GetSafeMode() ) { System.GC.Collect(); }
		req.Unload();

		m_DownloadLoaded = true;
		appDebugMenu.Log( "download tips param > loaded" );
	}

	/// <summary>
	/// データを見つける.
	/// </summary>
	public static Data GetData( string tipsId )
	{
		// Compares the string hash of tipsId with each entry's GetHashCode(), searching the first,
		// add, multi-wait and gameover arrays in that order, and returns the first match. A null
		// tipsId throws here.
		int id = tipsId.GetHashCode();

		for( int i = 0 ; m_FirstDownloadDatas != null && i < m_FirstDownloadDatas.Length ; i ++ ) {
			if( m_FirstDownloadDatas[i].GetHashCode() == id ) { return m_FirstDownloadDatas[i]; }
		}

		for( int i = 0 ; m_AddDownloadDatas != null && i < m_AddDownloadDatas.Length ; i ++ ) {
			if( m_AddDownloadDatas[i].GetHashCode() == id ) { return m_AddDownloadDatas[i]; }
		}

		for( int i = 0 ; m_MultiWaitDatas != null && i < m_MultiWaitDatas.Length ; i ++ ) {
			if( m_MultiWaitDatas[i].GetHashCode() == id ) { return m_MultiWaitDatas[i]; }
		}
		
		for( int i = 0 ; m_GameoverDatas != null && i < m_GameoverDatas.Length ; i ++ ) {
			if( m_GameoverDatas[i].GetHashCode() == id ) { return m_GameoverDatas[i]; }
		}
		return null;
	}

	/// <summary>
	/// ＪＳＯＮエンコード
	/// </summary>
	public static sysJson Encode()
	{
		// Always returns null.
		return null;
	}

	/// <summary>
	/// Worker entry point. If the job's work is not a ThreadObject, it returns without setting
	/// job.error, so the caller sees no error.
	/// </summary>
	private static void	Thread_DecodeBuiltin( sysThreadManager.Job job )
	{
		MiniJSONUtil.ThreadObject kObject = job.work as MiniJSONUtil.ThreadObject;
		if( kObject == null ) { return; }

		job.error = DecodeBuiltIn( (IList)kObject.obj );
		if( !string.IsNullOrEmpty( job.error ) ) { return; }
	}

	/// <summary>
	/// デコード
	/// </summary>
	public static string DecodeBuiltIn( IList json )
	{
		// A null or empty list returns an error and leaves both built-in arrays unchanged.
		if( json == null || json.Count == 0 ) { return "decode error!"; }

		List<Data> firstArray = new List<Data>();
		List<Data> addArray = new List<Data>();

		for( int i = 0 ; i < json.Count ; i ++ ) {
			// A null or empty element is skipped, but an element that is not a dictionary throws
			// on this cast.
			IDictionary dictionary = (IDictionary)json[i];
			if( dictionary == null || dictionary.Count == 0 ) { continue; }

			// The numeric id becomes the lookup key, for example id 1203 gives "1203".
			long id = MiniJSONUtil.GetSafeLong( dictionary , "id" );
			string key = id.ToString();
			// An existing entry with the same key, in any of the four arrays, is decoded again in
			// place, so references held elsewhere see the new values. A new entry takes its list
			// position i as its index.
			Data param = GetData( key );
			
			if( param == null ) {
				param = new Data( i , key );
			}
			param.Decode( dictionary );

			// Entries of other timings are decoded but not stored. For example, a type-3 entry in
			// the built-in file is dropped.
			if( param.GetDispType() == DispType.FIRST_DOWNLOAD ) {
				firstArray.Add( param );
			}
			else if( param.GetDispType() == DispType.ADD_DOWNLOAD ) {
				addArray.Add( param );
			}
		}

		// Both arrays are replaced wholesale, so entries missing from this file disappear from the
		// lookup.
		m_FirstDownloadDatas	= firstArray.ToArray();
		m_AddDownloadDatas		= addArray.ToArray();

		// Null means success to LoadBuiltin and Thread_DecodeBuiltin.
		return null;
	}

	/// <summary>
	/// Worker entry point for the downloaded list; same contract as Thread_DecodeBuiltin.
	/// </summary>
	private static void	Thread_Decode( sysThreadManager.Job job )
	{
		MiniJSONUtil.ThreadObject kObject = job.work as MiniJSONUtil.ThreadObject;
		if( kObject == null ) { return; }

		job.error = Decode( (IList)kObject.obj );
		if( !string.IsNullOrEmpty( job.error ) ) { return; }
	}

	/// <summary>
	/// デコード
	/// </summary>
	public static string Decode( IList json )
	{
		// A null or empty list returns an error and keeps the previous multi-wait and gameover
		// arrays.
		if( json == null || json.Count == 0 ) { return "decode error!"; }

		List<Data> multiWaitArray = new List<Data>();
		List<Data> gameoverArray = new List<Data>();

		for( int i = 0 ; i < json.Count ; i ++ ) {
			IDictionary dictionary = (IDictionary)json[i];
			if( dictionary == null || dictionary.Count == 0 ) { continue; }

			long id = MiniJSONUtil.GetSafeLong( dictionary , "id" );
			string key = id.ToString();
			// Like the built-in decode, this reuses any entry with the same id from any group,
			// including built-in entries.
			Data param = GetData( key );
			
			if( param == null ) {
				param = new Data( i , key );
			}
			param.Decode( dictionary );

			// Only MULTI_WAIT and GAMEOVER entries are kept; any other timing is discarded.
			if( param.GetDispType() == DispType.MULTI_WAIT ) {
				multiWaitArray.Add( param );
			}
			else if( param.GetDispType() == DispType.GAMEOVER ) {
				gameoverArray.Add( param );
			}
		}

		// Replaces both arrays; the built-in arrays are not touched.
		m_MultiWaitDatas	= multiWaitArray.ToArray();
		m_GameoverDatas	= gameoverArray.ToArray();

		return null;
	}
}

/// <summary>
/// テロップパラメータ
/// </summary>
public class appAttackCountParam
{
	/// <summary>
	/// テロップ情報.
	/// </summary>
	[Serializable]
	public class Info
	{
		/// <summary>
		/// Public serialized fields; the initializers match the defaults used by both constructors
		/// and by Decode.
		/// </summary>
		public string		attackId		= string.Empty;
		public float		dispTime		= 2.0f;
		public float		timeOffset		= 0.5f;
		public Vector2		posOffset		= Vector2.zero;
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public Info()
		{
			attackId		= string.Empty;
			dispTime		= 2.0f;
			timeOffset		= 0.5f;
			posOffset		= Vector2.zero;
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public Info( string key , IDictionary json )
		{
			// Defaults are set before decoding, so keys missing from json keep them.
			attackId		= string.Empty;
			dispTime		= 2.0f;
			timeOffset		= 0.5f;
			posOffset		= Vector2.zero;

			if( json != null ) { Decode( json ); }
		}
	
		/// <summary>
		/// ＪＳＯＮエンコード
		/// </summary>
		public IDictionary Encode()
		{
			// Writes the same keys that Decode reads, so Encode followed by Decode round-trips an
			// Info.
			IDictionary dictionary = MiniJSONUtil.CreateDictionary();
			dictionary.Add( "atk"		, attackId );
			dictionary.Add( "dtime"		, dispTime );
			dictionary.Add( "ofstime"	, timeOffset );
			dictionary.Add( "ofspos"	, MiniJSONUtil.Encode( posOffset ) );
			return dictionary;
		}

		/// <summary>
		/// ＪＳＯＮデコード
		/// </summary>
		public void Decode( IDictionary json )
		{
			// An empty dictionary leaves the current values. Otherwise each missing key falls back
			// to the same defaults: 2.0 for dtime and 0.5 for ofstime.
			if( json == null || json.Count == 0 ) { return; }
			
			this.attackId = MiniJSONUtil.GetSafeString( json , "atk" , string.Empty );
			this.dispTime = MiniJSONUtil.GetSafeFloat( json , "dtime" , 2.0f );
			this.timeOffset = MiniJSONUtil.GetSafeFloat( json , "ofstime" , 0.5f );
			this.posOffset = MiniJSONUtil.GetSafeVector2( json , "ofspos" , Vector2.zero );
		}

		/// <summary>
		/// Field order is string, single, single, Vector2, and BinaryDecode must read in exactly
		/// this order.
		/// </summary>
		public void BinaryEncode( ArrayUtil.Writer writer )
		{
			writer.WriteString( attackId );
			writer.WriteSingle( dispTime );
			writer.WriteSingle( timeOffset );
			writer.WriteVector2( posOffset );
		}

		public void BinaryDecode( ArrayUtil.Reader reader )
		{
			attackId = reader.ReadString();
			dispTime = reader.ReadSingle();
			timeOffset = reader.ReadSingle();
			posOffset = reader.ReadVector2();
		}
	}

	/// <summary>
	/// Stays null until Decode or BinaryDecode fills it.
	/// </summary>
	private Dictionary<string,Info> m_Infos;
	public Dictionary<string,Info> infos
	{
		get { return m_Infos; }
	}
	
	/// <summary>
	/// テロップ情報を取得
	/// </summary>
	public Info GetInfo( string key )
	{
		// Returns null both when nothing has been decoded and when the key is absent.
		if( m_Infos != null ) {
			Info info = null;
			if( m_Infos.TryGetValue( key , out info ) ) {
				return info;
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// 有効か.
	/// </summary>
	public bool	isValid { get { return (m_Infos != null && m_Infos.Count > 0); } }

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appAttackCountParam()
	{
	}

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appAttackCountParam( IList json )
	{
		// With null json, the instance stays without a map and isValid is false.
		if( json != null ) { Decode( json ); }
	}
	
	/// <summary>
	/// ＪＳＯＮエンコード
	/// </summary>
	public IList Encode()
	{
		IList jarray = MiniJSONUtil.CreateList();
		// Needs m_Infos to be filled: enumerating a null map throws.
		foreach( KeyValuePair<string,Info> pair in m_Infos ) { jarray.Add( pair.Value.Encode() ); }
		return jarray;
	}

	/// <summary>
	/// ＪＳＯＮデコード
	/// </summary>
	public bool Decode( IList json )
	{
		// A null or empty list returns false and keeps the existing map.
		if( json == null || json.Count == 0 ) { return false; }

		m_Infos = new Dictionary<string, Info>();
		for( int i = 0 ; i < json.Count ; i ++ ) {
			IDictionary dictionary = (IDictionary)json[i];
			// Entries are keyed by "atk". When the same key appears twice, the first entry wins
			// and later ones are ignored.
			string key = MiniJSONUtil.GetSafeString( dictionary , "atk" );

			if( !m_Infos.ContainsKey( key ) ) {
				Info mission = new Info( key , dictionary );
				m_Infos.Add( key , mission );
			}
		}

		return true;
	}

	/// <summary>
	/// Writes the entry count as a byte, then each key followed by its Info fields. A null map
	/// writes a single 0.
	/// </summary>
	public void BinaryEncode( ArrayUtil.Writer writer )
	{
		if( m_Infos != null ) {
			writer.WriteByte( m_Infos.Count );
			foreach( KeyValuePair<string,Info> pair in m_Infos ) {
				writer.WriteString( pair.Key );
				pair.Value.BinaryEncode( writer );
			}
		}
		else {
			writer.WriteByte( 0 );
		}
	}
	public void BinaryDecode( ArrayUtil.Reader reader )
	{
		// A count of 0 leaves m_Infos as it was instead of clearing it.
		int num = reader.ReadByte();
		if( num > 0 ) {
			m_Infos = new Dictionary<string,Info>();
			for( int i = 0 ; i < num ; i ++ ) {
				string key = reader.ReadString();
				Info info = new Info();
				info.BinaryDecode( reader );
				// A key repeated in the data throws here, because Dictionary.Add rejects
				// duplicates.
				m_Infos.Add( key , info );
			}
		}
	}
}

/// <summary>
/// デッキパラメータ.
/// </summary>
public class appDeckParam
{
	/// <summary>
	/// Created empty and never replaced; Clear and Decode empty it in place.
	/// </summary>
	private Dictionary<string, appPlayerPrefs.UserDeckParam> m_DeckInfos = new Dictionary<string, appPlayerPrefs.UserDeckParam>();

	/// <summary>
	/// デッキ情報
	/// </summary>
	public Dictionary<string, appPlayerPrefs.UserDeckParam> deckInfos { get { return m_DeckInfos; } }
	/// <summary>
	/// Returns the value of the first key in enumeration order. On an empty map, array[0] throws
	/// IndexOutOfRangeException.
	/// </summary>
	public appPlayerPrefs.UserDeckParam firstDesc
	{
		get
		{
			string[] array = new string[ m_DeckInfos.Keys.Count ];
			m_DeckInfos.Keys.CopyTo( array , 0 );
			return m_DeckInfos[ array[0] ];
		}
	}
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appDeckParam()
	{
	}

	/// <summary>
	/// ユーザデッキデータを元に初期化する.
	/// </summary>
	private void Initialize()
	{
	}

	public void Clear()
	{
		m_DeckInfos.Clear();
	}
	
	/// <summary>
	/// キーに対応するデッキを登録.
	/// </summary>
	public void ChangeDeck( string stageId , appPlayerPrefs.UserDeckParam deck )
	{
		// Inserts the deck or overwrites the existing one for that stage.
		if( m_DeckInfos.ContainsKey( stageId ) ) {
			m_DeckInfos[ stageId ] = deck;
		}
		else {
			m_DeckInfos.Add( stageId , deck );
		}
	}
	/// <summary>
	/// A null desc is ignored. Otherwise it is converted and stored through the overload above.
	/// </summary>
	public void ChangeDeck( string stageId , appTeamPlayer.Desc desc )
	{
		if( desc != null ) {
			ChangeDeck( stageId , new appPlayerPrefs.UserDeckParam( desc ) );
		}
	}
	/// <summary>
	/// キーに対応するデッキを取得.
	/// </summary>
	public appPlayerPrefs.UserDeckParam GetDeck( string stageId )
	{
		// A stage with no deck gets a new blank deck, filled with a blank at each index below its
		// count. That deck is returned but not stored.
		if( m_DeckInfos.ContainsKey( stageId ) ) {
			return m_DeckInfos[ stageId ];
		}
		appPlayerPrefs.UserDeckParam empty = new appPlayerPrefs.UserDeckParam();
		for( int i = 0 ; i < empty.count ; i ++ ) { empty.AddBlank( i ); }
		return empty;
	}

	/// <summary>
	/// デッキ情報の修正
	/// </summary>
	public void CheckRepairDeckData()
	{
		// Asks each stored deck to check and repair its own data.
		foreach( KeyValuePair<string, appPlayerPrefs.UserDeckParam> pair in m_DeckInfos ) {
			pair.Value.CheckAndRepairData();
		}
	}

	/// <summary>
	/// ＪＳＯＮエンコード
	/// </summary>
	public sysJson Encode()
	{
		// Produces the shape {"infos":[{"key":stageId,"deck":encodedDeck}, ...]}, which Decode
		// reads back.
		sysJson json = new sysJson( sysJson.Type.OBJECT );

		sysJson infos = new sysJson( sysJson.Type.ARRAY );
		foreach( KeyValuePair<string,appPlayerPrefs.UserDeckParam> pair in m_DeckInfos ) {
			sysJson info = new sysJson( sysJson.Type.OBJECT );
			info.AddField( "key" , pair.Key );
			info.AddField( "deck" , pair.Value.Encode() );

			infos.Add( info );
		}
		json.AddField( "infos" , infos );

		return json;
	}

	/// <summary>
	/// ＪＳＯＮデコード
	/// </summary>
	public void Decode( sysJson json )
	{
		// The map is cleared first, so invalid or empty input leaves no decks.
		m_DeckInfos.Clear();

		if( json != null && json.count > 0 && json.HasField( "infos" ) ) {
			sysJson infos = json.GetField( "infos" );
			if( infos != null && infos.count > 0 ) {
				sysJson[] array = infos.ToArray();
				for( int i = 0 , m = infos.count ; i < m ; i ++ ) {
					sysJson info = array[i];

					// Elements without a "key" field are skipped. A repeated key throws on Add.
					if( info != null && info.HasField( "key" ) ) {
						string key = info.GetFieldString( "key" );
						appPlayerPrefs.UserDeckParam val = new appPlayerPrefs.UserDeckParam( info.GetField( "deck" ) );
						
						m_DeckInfos.Add( key , val );
					}
				}
			}
		}
	}
}

/// <summary>
/// ユーザパラメータクラス.
/// </summary>
public class appUserParam
{
	/// <summary>
	/// Holds no state; the constructor does nothing.
	/// </summary>
	public appUserParam()
	{
	}
}

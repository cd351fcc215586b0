/*
 * Defines appNetworkElement, the base for every server request. Its constructor builds the URL
 * from BaseUrl plus the derived ApiName, and SetParamDefault turns a sysJson parameter set into a
 * GET query or a POST body, then loads headers from appNativeUtil. When a reply arrives,
 * OnParseResponse decodes the shared envelope into ResponseCommon and updates the static
 * server-time offset. It also applies the maintenance-counter rule and may chain follow-up
 * requests from the notify codes; derived classes then decode their own body. OnComplete routes a
 * finished element to OnCancel, OnError or OnSuccess, and the nested Data structs parse and encode
 * single JSON objects.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Besides per-request state, two static fields hold the last server time and the
/// device-minus-server offset. Every element shares them, and GetCurrentTime and every isValid
/// check depend on them.
/// </summary>
public class appNetworkElement : sysNetworkElement {

	/// <summary>
	/// Overwritten by every parsed reply, including replies from elements whose m_IsAdjustTime is
	/// false.
	/// </summary>
	protected static long s_ServerTime = 0;
	/// <summary>
	/// Device seconds minus server seconds: device 1000 and server 990 give 10. It stays 0 until an
	/// adjusting reply arrives, so GetCurrentTime falls back to plain device time.
	/// </summary>
	protected static long s_DifferenceServerTime = 0;

	//レスポンスされたデータを保持
	protected List<object> m_Responses = new List<object>();

	/// <summary>サーバ時間導出の有効/無効</summary>
	protected bool m_IsAdjustTime = true;

	/// <summary>Notify指示の有効/無効</summary>
	protected bool m_ApplyNotify = true;

	/// <summary>通信方式</summary>
	private ConnectType m_ConnectType;

	/// <summary>メンテナンスカウンタ更新処理フラグ</summary>
	protected MaintenanceCountProc m_MaintenanceCountProc = MaintenanceCountProc.Check;

	/// <summary>メンテナンスカウンタ超過フラグ</summary>
	private bool m_IsMaintenaceCountOver = false;

	/// <summary>
	/// Written into ResultError when a body or envelope cannot be decoded. Derived OnParseResponse
	/// overrides use the same text.
	/// </summary>
	public static readonly string UNKNOWN_RESPONSE = "ERROR: Unknown response";

	/// <summary>
	/// OnComplete fires exactly one of OnCancel, OnError or OnSuccess, checked in that order.
	/// </summary>
	public System.Action<appNetworkElement> OnCancel;		//キャンセルされた
	public System.Action<appNetworkElement> OnSuccess;	//成功
	public System.Action<appNetworkElement> OnError;	//失敗
	/// <summary>
	/// Fired from OnConnectEnd. ResetCallback does not clear this one, OnErrBegin or AtRetry.
	/// </summary>
	public System.Action OnCnctEnd;					//通信終了時のコールバック
	public System.Action OnErrBegin;						//エラー開始時のコールバック
	/// <summary>
	/// Invoked by OnRetry after the base retry step and before stored responses are discarded.
	/// </summary>
	public System.Action AtRetry;

	//エラー発生時に出すウィンドウの生成時の処理
	public System.Func<NGUIWindowBase> onCreateErrorWindowFunc;

	/// <summary>
	/// First tells the native layer the connect type, then builds m_URL. CreateURL calls the
	/// virtual ApiName, which dispatches to the derived override before the derived constructor
	/// body runs, so overrides must not depend on fields that constructor sets.
	/// </summary>
	public appNetworkElement( ConnectType type ) {
		appNativeUtil.SetNetworkConnectType( (int)type );
		m_ConnectType = type;
		CreateURL();
		// Resets the flag to true for every element; derived constructors may change it
		// afterwards.
		m_IsAdjustTime = true;
	}

	/// <summary>
	/// Raw server seconds from the most recent reply; not adjusted for time elapsed since then.
	/// </summary>
	public static long LatestServerTime { get { return s_ServerTime; } }
	public static DateTime LatestServerDate { get { return ConvServerTimeToDateTime(s_ServerTime); } }
	/// <summary>
	/// The same offset that GetCurrentTime subtracts from device time.
	/// </summary>
	public static long differenceServerTime { get { return s_DifferenceServerTime; } }

	/// <summary>
	/// Overridable host. Every endpoint shown here keeps appNetwork.HostApi.
	/// </summary>
	protected virtual string BaseUrl { get { return appNetwork.HostApi; } }
	protected virtual string ApiName { get { return string.Empty; } }

	/// <summary>
	/// m_ConnectType is set only in the constructor, so these stay fixed for the element's
	/// lifetime.
	/// </summary>
	protected bool isGET { get { return m_ConnectType == ConnectType.GET; } }
	protected bool isPOST { get { return m_ConnectType == ConnectType.POST; } }

	protected bool isApplyNotify { get { return m_ApplyNotify; } }

	/// <summary>
	/// Exposes the protected ApiName, which SetHeaders also passes to the native header builder.
	/// </summary>
	public override string GetApiName(){
		return this.ApiName;
	}

	/// <summary>
	/// 通信先URLの生成
	/// </summary>
	protected virtual void CreateURL() {
		// E.g. HostApi plus "/mail/list". For GET elements, SetParamDefault appends the query to
		// this later.
		m_URL = BaseUrl + ApiName;
	}

	/// <summary>
	/// パラメータなしで送信データを設定
	/// </summary>
	public void SetParamDefault() {
		// The cast picks the sysJson overload instead of an ambiguous null call.
		SetParamDefault( (sysJson)null );
	}

	/// <summary>
	/// 送信データを設定
	/// </summary>
	/// <param name="postJson">送信パラメータ</param>
	public void SetParamDefault( sysJson postJson ) {
		// Every GET starts its query with ts, made of the current tick immediately followed by the
		// user id with no separator. Trace: tick 123 and user id "45" give "?ts=12345" before any
		// caller pairs.
		if( isGET ) {
			string query = "?ts=" + sysTimerManager.GetNowTick().ToString() + appPlayerPrefs.GetUserId();
			if( postJson != null && postJson.count > 0 ) {
				// Pairs are appended in the dictionary's enumeration order, each as &key=value.
				foreach( KeyValuePair<string, sysJson> pair in postJson.dict ) {
					if( pair.Value.isString ) {
						// 文字列は前後の引用符を外す
						query = query + "&" + pair.Key + "=";
						// Encode wraps a string in double quotes, and Substring drops the first
						// and last character. So "\"1.2.3\"" becomes 1.2.3, and any other escaping
						// from Encode stays in the value.
						string value = pair.Value.Encode( 0, 100, false );
						value = value.Substring( 1, value.Length - 2 );
						query += value;
					}
					else {
						// Numbers and booleans are used exactly as Encode writes them, e.g. offset
						// 0 gives &offset=0.
						query = query + "&" + pair.Key + "=" + pair.Value.Encode( 0, 100, false );
					}
				}
			}
			// Appended to the existing URL, so a second SetParamDefault on the same GET element
			// would add a second query after the first.
			m_URL += query;
			// The native layer receives the same query string, including the leading question
			// mark.
			appNativeUtil.SetNetworkQueryParam( query );
		}
		else if( isPOST ) {
			// Copies every field into a fresh object, so a null postJson still yields an empty
			// JSON object as the body.
			sysJson body = new sysJson();
			if( postJson != null ) {
				foreach( KeyValuePair<string, sysJson> pair in postJson.dict ) {
					body.AddField( pair.Key, pair.Value );
				}
			}
			string bodyText = body.Encode( 0, 100, false );
			// m_PostBytes changes only when the encoded text is non-empty; otherwise it keeps its
			// earlier value.
			if( !string.IsNullOrEmpty( bodyText ) ) {
				m_PostBytes = System.Text.Encoding.UTF8.GetBytes( bodyText );
			}
			SetParamBytes( m_PostBytes );
			// The native layer gets the body as text, while m_PostBytes holds its UTF-8 bytes.
			appNativeUtil.SetNetworkPostData( bodyText );
		}
		// Headers are requested after the native side has received the connect type and the query
		// or body. FreeNetworkData runs only after the header text has been read.
		SetHeaders();
		appNativeUtil.FreeNetworkData();
	}

	public void SetParamBytes( byte[] postBytes ) {
	}

	/// <summary>
	/// 通信ヘッダーを設定
	/// </summary>
	public void SetHeaders() {
		// The first argument is passed as 0; the header text comes back as comma-separated
		// key:value pairs.
		string headerText = appNativeUtil.GetNetworkHeader( 0, ApiName );
		if( !string.IsNullOrEmpty( headerText ) ) {
			// A fresh dictionary replaces any earlier headers only when the text is non-empty.
			// Empty text leaves m_Headers as it was.
			m_Headers = new Dictionary<string, string>();
			// Trace: "A:1,B:2:3,C" keeps only A=1, because B splits into three parts and C into
			// one. A repeated key makes Dictionary.Add throw ArgumentException.
			string[] headers = headerText.Split( ',' );
			for( int i=0; i<headers.Length; i++ ) {
				string[] keyValue = headers[i].Split( ':' );
				if( keyValue.Length == 2 ) {
					m_Headers.Add( keyValue[0], keyValue[1] );
				}
			}
		}
	}

	/// <summary>
	/// 指定した型のレスポンスを取得
	/// </summary>
	public T GetResponse<T>() {
		// Returns the first stored object assignable to T, in the order added. Base parsing adds
		// ResponseCommon before the derived body.
		if( m_Responses.Count > 0 ) {
			foreach( object response in m_Responses ) {
				if( response is T ) {
					return (T)response;
				}
			}
		}
		// Nothing matches before a successful parse or after OnRetry clears the list. For a class
		// T this returns null, so callers null-check.
		return default(T);
	}

	/// <summary>
	/// サーバ時刻をDateTimeに変換
	/// </summary>
	public static DateTime ConvServerTimeToDateTime( long server_time ) {
		// Server times are Unix seconds, as the GetTimeFromUnixSec conversion shows.
		return sysTimerManager.GetTimeFromUnixSec( server_time );
	}

	//通信の結果 data内に格納されている
	protected interface IResponse
	{
		/// <summary>
		/// Implementations throw sysJsonException on null input. ResponseParse and
		/// ResponseParseCommon catch exactly that type and return null.
		/// </summary>
		void Decode( IDictionary json );
		void Reset();
	}
	//全通信結果共通データ
	public class ResponseCommon : IResponse
	{
		/// <summary>
		/// Raw integer code. OnParseResponse may overwrite it with 2000 or 10008 when the
		/// maintenance counter is exceeded.
		/// </summary>
		public int result;
		public long server_time;
		public int maintenance_count;
		public long next_maintenace_time;
		/// <summary>
		/// Null when the reply has no notifies list, or an empty one.
		/// </summary>
		public int[] notifies;
		public string message;

		/// <summary>
		/// Starts from the -1 sentinels, so a ResponseCommon that fails to decode still holds
		/// recognisable values.
		/// </summary>
		public ResponseCommon()
		{
			Reset();
		}

		/// <summary>
		/// Unchecked cast of result to appNetwork.ResultStatus.
		/// </summary>
		public appNetwork.ResultStatus resultStatus { get{ return (appNetwork.ResultStatus)result; } }

		public void Reset()
		{
			// -1 marks values not read yet. After a MAINTENANCE reply, maintenance_count and
			// next_maintenace_time keep -1 because Decode skips them.
			result = -1;
			server_time = -1;
			maintenance_count = -1;
			next_maintenace_time = -1;
			notifies = null;
			message = string.Empty;
		}

		public void Decode(IDictionary json)
		{
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " Decode() >>  json is None" );
			}
			
			// result is read first, because the MAINTENANCE check below depends on it.
			this.result				= MiniJSONUtil.GetSafeInt	(json, "result");
			// The server time comes from the "time" key, not "server_time".
			this.server_time		= MiniJSONUtil.GetSafeLong	(json, "time");
			// Maintenance replies skip the counter, the next-maintenance time and the notifies.
			// appPlayerPrefs.nextMaintenanceTime therefore keeps its previous value.
			if( this.resultStatus != appNetwork.ResultStatus.MAINTENANCE ) {
				this.maintenance_count	= MiniJSONUtil.GetSafeInt	(json, "maintenance_count");
				this.next_maintenace_time=MiniJSONUtil.GetSafeLong	(json, "next_maintenance_time");
				// Side effect of decoding: DataTelop.isValid reads this preference to decide when
				// a maintenance notice shows.
				appPlayerPrefs.nextMaintenanceTime = next_maintenace_time;

				// Uses GetList rather than GetSafeList; a null or empty result leaves notifies
				// null.
				IList notifyList		= MiniJSONUtil.GetList		(json, "notifies");
				if( notifyList != null && notifyList.Count > 0 ) {
					this.notifies		= new int[notifyList.Count];
					for( int i=0, iMax=notifyList.Count; i<iMax; i++ ) {
						// Each entry is read by index as an int, e.g. [1,3] gives notifies {1,3}.
						this.notifies[i] = MiniJSONUtil.GetSafeInt(notifyList,i);
					}
				}
			}
			// Read for every result, including maintenance.
			this.message			= MiniJSONUtil.GetSafeString(json, "message");
		}
	}
	//----------data共通パラメータ構造体----------
	public struct DataUser
	{
		public long id;
		public string name;
		public int rank;
		public long experience;
		public long coin;
		public int free_money;
		public int charge_money;
		public long leader_user_char_id;
		public long friend_code;
		public long stamina_recover_at;
		public int extend_stamina;
		public long login_at;
		public int logincount;
		public int logincontinue;
		public DataItem[] items;
		public int max_char_slot;
		public int friend_point;
		public int first_friend_count;
		public int max_first_friend_count;
		public bool is_beginner;
		public int multi_quest_count;
		public int adhoc_bonus_count;
		public int rest_adhoc_bonus_count;
		public int crown_cnt;
		public DataGachaPlayCount[] gacha_play_counts;
		public int auto_play_count;
		public int consumed_money;
		public int ultimate_complete_count;
		public int speed_s_count;
		public int multiplay_point;

		/// <summary>
		/// Trace: free 30 plus charge 20 gives 50.
		/// </summary>
		public int totalMoney { get { return this.free_money + this.charge_money; } }

		/// <summary>
		/// True once the count reaches or passes the maximum. With both at 0 it is already true.
		/// </summary>
		public bool isMaxFirstFriend { get { return this.first_friend_count >= this.max_first_friend_count; } }

		/// <summary>
		/// True only at exactly zero; a negative remaining count reads as not maxed.
		/// </summary>
		public bool isMaxAdhocBonus { get { return this.rest_adhoc_bonus_count == 0; } }

		// Jsonデータの解析
		public void Parse(IDictionary json)
		{
			// Unlike DataChara and DataUserSummary, an empty object is not skipped, so every field
			// below is assigned.
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			this.id = MiniJSONUtil.GetSafeLong(json, "id");
			this.name = MiniJSONUtil.GetSafeString(json, "name");
			this.rank = MiniJSONUtil.GetSafeInt(json, "rank");
			// Stored in a long field but read through GetSafeInt, so only the int range is read.
			this.experience = MiniJSONUtil.GetSafeInt(json, "experience");
			this.coin = MiniJSONUtil.GetSafeLong(json, "coin");
			this.free_money = MiniJSONUtil.GetSafeInt(json, "free_money");
			this.charge_money = MiniJSONUtil.GetSafeInt(json, "charge_money");
			this.leader_user_char_id = MiniJSONUtil.GetSafeLong(json, "leader_user_char_id");
			this.friend_code = MiniJSONUtil.GetSafeLong(json, "friend_code");
			this.stamina_recover_at = MiniJSONUtil.GetSafeLong(json, "stamina_recover_at");
			this.extend_stamina = MiniJSONUtil.GetSafeInt(json, "extend_stamina");
			this.login_at = MiniJSONUtil.GetSafeLong(json, "login_at");
			// The JSON keys differ from the field names: count_of_login and
			// count_of_continuous_login.
			this.logincount = MiniJSONUtil.GetSafeInt(json, "count_of_login");
			this.logincontinue = MiniJSONUtil.GetSafeInt(json, "count_of_continuous_login");
			// Null when the user has no items, following ParseArrayData.
			this.items = ParseArrayData<DataItem>(MiniJSONUtil.GetSafeList(json, "items"));
			this.max_char_slot = MiniJSONUtil.GetSafeInt(json, "max_char_slot");
			this.friend_point = MiniJSONUtil.GetSafeInt(json, "friend_point");
			this.first_friend_count = MiniJSONUtil.GetSafeInt(json, "first_friend_count");
			this.max_first_friend_count = MiniJSONUtil.GetSafeInt(json, "max_first_friend_count");
			this.is_beginner = MiniJSONUtil.GetSafeBool(json, "is_beginner");
			this.multi_quest_count = MiniJSONUtil.GetSafeInt(json, "multi_quest_count");
			this.adhoc_bonus_count = MiniJSONUtil.GetSafeInt(json, "adhoc_bonus_count");
			this.rest_adhoc_bonus_count = MiniJSONUtil.GetSafeInt(json, "rest_adhoc_bonus_count");
			this.crown_cnt = MiniJSONUtil.GetSafeInt(json, "crown_cnt");
			this.gacha_play_counts = ParseArrayData<DataGachaPlayCount>( MiniJSONUtil.GetSafeList(json, "gacha_play_counts") );
			this.auto_play_count = MiniJSONUtil.GetSafeInt(json, "auto_play_count");
			this.consumed_money = MiniJSONUtil.GetSafeInt(json, "consumed_money");
			this.ultimate_complete_count = MiniJSONUtil.GetSafeInt(json, "ultimate_complete_count");
			this.speed_s_count = MiniJSONUtil.GetSafeInt(json, "speed_s_count");
			this.multiplay_point = MiniJSONUtil.GetSafeInt(json, "multiplay_point");
		}
	}
	//キャラクター
	public struct DataChara : IDataResponse
	{
		public long id;
		public long user_id;
		public int char_id;
		/// <summary>
		/// level and the extend stats are ObscuredInt from the anti-cheat library. They are
		/// assigned and read through implicit int conversions.
		/// </summary>
		public ObscuredInt level;
		public long experience;
		public int luck;
		public int extend_luck;
		public int bonus_luck;
		public ObscuredInt extend_hp;
		public ObscuredInt extend_attack;
		public ObscuredInt extend_speed;

		/// <summary>
		/// The extend stats are scaled by one thousandth and truncated. Trace: extend_hp 12345
		/// gives 12.345, shown as 12.
		/// </summary>
		public int realExtHp { get { return (int)((int)this.extend_hp * 0.001f); } }		//UI表示用に変換
		public int realExtAtk { get { return (int)((int)this.extend_attack * 0.001f); } }	//UI表示用に変換
		public int realExtSpd { get { return (int)((int)this.extend_speed * 0.001f); } }	//UI表示用に変換
		// 合計値
		public int totalLuck { get { return this.luck + this.bonus_luck + this.extend_luck; } }
		public int luckWithOutEx { get { return this.luck + this.bonus_luck; } }

		// 編成したユニットのパラメータ
		public appCharaParam.Data.Param param;
		// おまけ
		public long chara_num;
		/// <summary>
		/// Set true at the start of Parse and cleared only when the character's asset file has been
		/// downloaded.
		/// </summary>
		public bool nodata;

		/// サーバからのデータが有効か？
		public bool isValid { get { return appNetworkUtil.IsValidServerId(id); } }

		// Jsonデータの解析
		public void Parse(IDictionary json)
		{
			// A null object throws; an empty one is handled just below.
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			// 空の時はデータがないので処理を飛ばす
			if( json.Count == 0 ) {
				return;
			}

			this.nodata = true;
			this.id = MiniJSONUtil.GetSafeLong(json, "id");
			this.user_id = MiniJSONUtil.GetSafeLong(json, "user_id");
			// char_id is read as a long and narrowed to int.
			this.char_id = (int)MiniJSONUtil.GetSafeLong(json, "char_id");
			this.level = MiniJSONUtil.GetSafeInt(json, "level");
			this.experience = MiniJSONUtil.GetSafeInt(json, "experience");
			this.luck = MiniJSONUtil.GetSafeInt(json, "luck");
			this.extend_luck = MiniJSONUtil.GetSafeInt(json, "extend_luck");
			this.bonus_luck = MiniJSONUtil.GetSafeInt(json, "bonus_luck");
			this.extend_hp = MiniJSONUtil.GetSafeInt(json, "extend_hp");
			this.extend_attack = MiniJSONUtil.GetSafeInt(json, "extend_attack");
			this.extend_speed = MiniJSONUtil.GetSafeInt(json, "extend_speed");

			// ギャラリー数字計算=================================
			long base_no = 0;
			// chara_num is a sort key built from the collection number and the last five digits of
			// char_id. Trace: GetNo 3 and char_id 12345678 give (92233720368547 - 3) * 100000 +
			// 45678. A higher collection number gives a smaller chara_num; without collection data
			// the result is just 45678.
			var collectionData = appCollectionParam.GetData( this.char_id );
			if( collectionData != null ) {
				long lastNo = 92233720368547L - collectionData.GetNo();
				base_no = lastNo * 100000;
			}
			this.chara_num = base_no + this.char_id % 100000;
			// ==============================================

			// アセット未ダウンロードの場合はローカルのものを使用する
			// パラメータは読み込まれていることが大前提
			if( ! appCharaParam.isValid ) {
				appDebugMenu.LogError("キャラパラメータが存在しない");
				return;
			}

			// nodata is cleared only when the character data exists and its asset file, looked up
			// by lower-cased name, is found in the downloader.
			var charaData = appCharaParam.GetData(this.char_id);
			if( charaData != null ) {
				var asset = charaData.GetAsset();
				// ダウンロードされているか？
				if( asset != null && appAsset.downloader.GetDownloadFile(asset.GetFileName().ToLower()) != null ) {
					this.nodata = false;
				}
			}

			// こいつにアセットがない場合はゴブリン置換処理入る
			if( this.nodata ) {
				appDebugMenu.LogError("changed char_id >> " + 11102101 + " from " + this.char_id);
				this.char_id = 11102101;
				// charaData is reassigned here, so param below comes from the substituted
				// character.
				charaData = appCharaParam.GetData( this.char_id );
				if( charaData == null ) {
					// ここに来たらまずいぞー
					appDebugMenu.LogError("火属性剣☆１のゴブリンが存在しない");
				}
			}

			// When both lookups return null, param keeps its previous value.
			if( charaData != null ) {
				// 時展開
				this.param = charaData.GetParam( this.level );
			}
		}

		/// <summary>
		/// Writes back the fields read by Parse; char_id is widened to long, as Parse reads it.
		/// </summary>
		public IDictionary Encode()
		{
			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add( "id", this.id );
			json.Add( "user_id", this.user_id );
			json.Add( "char_id", (long)this.char_id );
			json.Add( "level", this.level);
			json.Add( "experience", this.experience );
			json.Add( "luck", this.luck );
			json.Add( "extend_luck", this.extend_luck );
			json.Add( "bonus_luck", this.bonus_luck );
			json.Add( "extend_hp", this.extend_hp );
			json.Add( "extend_attack", this.extend_attack );
			json.Add( "extend_speed", this.extend_speed );

			return json;
		}
	}
	//Resume情報
	public struct DataResume
	{
		public uint quest_id;
		public uint map_id;
		public bool free_continue;			//true のとき前回フリーコンテニュー行うか

		public void Parse(IDictionary json)
		{
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			// Both ids are read as long and cast to uint.
			this.quest_id = (uint)MiniJSONUtil.GetSafeLong(json, "quest_id");
			this.map_id = (uint)MiniJSONUtil.GetSafeLong(json, "map_id");
			this.free_continue = MiniJSONUtil.GetSafeBool(json, "free_continue");
		}
	}
	//News情報
	public struct DataEventMessage : IDataResponse
	{
		//公開テキスト
		public string released_text;
		//サマリー
		public string summary;
		//メッセージ
		public string message;
		//カテゴリ
		public Category type_id;
		//優先度 大きいほど重要度高
		public int priority;
		//開始タイミング
		public long start_at;
		//終了タイミング
		public long end_at;
		//重要ニュース状態
		public bool important;
		//新着状態
		public bool recent;

		/// サーバからのデータが有効か？
		public bool isValid
		{
			get
			{
				// Inclusive at both ends, using the server-corrected clock. Trace: start 100, end
				// 200 and current time 200 count as valid; 201 does not.
				return start_at <= appNetworkElement.GetCurrentTime() && appNetworkElement.GetCurrentTime() <= end_at;
			}
		}

		public enum Category
		{
			Ivalid		= 0,
			Important	= 1,
			Event		= 2,
			Campaign	= 3,
			Update		= 4,
			Fault		= 5,
			Maintenance	= 6,
			Other		= 7,
			Max			= 8,
		}

		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			this.released_text = MiniJSONUtil.GetSafeString( json, "released_text" );
			this.summary = MiniJSONUtil.GetSafeString( json, "summary" );
			if (!string.IsNullOrEmpty(this.summary))
			{
				// Turns literal backslash-n pairs into real line breaks, e.g. "A\\nB" displays on
				// two lines. The null-or-empty check guards Replace against a null string.
				this.summary = this.summary.Replace( "\\n", "\n" );
			}
			this.message = MiniJSONUtil.GetSafeString( json, "message" );
			if (!string.IsNullOrEmpty(this.message))
			{
				this.message = this.message.Replace( "\\n", "\n" );
			}
			// Unchecked cast: an unknown type id is kept as a numeric Category value.
			this.type_id = (Category)MiniJSONUtil.GetSafeInt( json, "type_id" );
			this.priority = MiniJSONUtil.GetSafeInt( json, "priority" );
			this.start_at = MiniJSONUtil.GetSafeLong( json, "start_at" );
			this.end_at = MiniJSONUtil.GetSafeLong( json, "end_at" );
			this.important = MiniJSONUtil.GetSafeBool( json, "important" );
			this.recent = MiniJSONUtil.GetSafeBool( json, "recent" );
		}
	}
	//Maill
	public struct DataMail : IDataResponse {

		public long id;			//メールID
		public long user_id;		//受信者のユーザーID
		public long sender_id;		//送信者のユーザーID
		public string title;		//表題
		public string message;		//本文
		public Status status;		//メールの状態
		public bool has_reward;	//未受取の報酬があればtrue
		public long create_at;		//送信された時刻
		
		public enum Status
		{
			SENT =			0,
			RECEIVED =		1,
			DELETED =		2,
		}
		
		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.id = MiniJSONUtil.GetSafeLong( json, "id" );
			this.user_id = MiniJSONUtil.GetSafeLong( json, "user_id" );
			this.sender_id = MiniJSONUtil.GetSafeLong( json, "sender_id" );
			this.title = MiniJSONUtil.GetSafeString( json, "title" );
			if (!string.IsNullOrEmpty(this.title))
			{
				this.title = this.title.Replace( "\\n", "\n" );
			}
			this.message = MiniJSONUtil.GetSafeString( json, "message" );
			if (!string.IsNullOrEmpty(this.message))
			{
				this.message = this.message.Replace( "\\n", "\n" );
			}
			// Integer cast into Status with no range check.
			this.status = (Status) MiniJSONUtil.GetSafeInt( json, "status" );
			this.has_reward = MiniJSONUtil.GetSafeBool( json, "has_reward" );
			// The JSON key is "created_at", while the field is create_at.
			this.create_at = MiniJSONUtil.GetSafeLong( json, "created_at" );
		}
	}
	//フレンド情報
	public struct DataFriend : IDataResponse {

		public long user_id;							//ユーザーID
		public int buddy_point;							//絆ポイント
		public bool buddy_point_locked;					//初級フレンドならtrue
		public DataItem next_bonus;						//次の絆ポイントボーナスのアイテム
		public DataUserSummary friend_user;				//フレンドのサマリー

		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.user_id = MiniJSONUtil.GetSafeLong( json, "user_id" );
			this.buddy_point = MiniJSONUtil.GetSafeInt( json, "buddy_point" );
			this.buddy_point_locked = MiniJSONUtil.GetSafeBool( json, "buddy_point_locked" );
			// Both nested objects are required: if the lookup yields null, the nested Parse throws
			// and the enclosing response decode fails.
			this.next_bonus.Parse( MiniJSONUtil.GetSafeDictionary( json, "next_bonus" ) );
			this.friend_user.Parse( MiniJSONUtil.GetSafeDictionary( json, "friend_user" ) );
		}
		/// <summary>
		/// Builds a MiniJSON dictionary mirroring Parse, with the nested objects encoded by their
		/// own Encode methods.
		/// </summary>
		public IDictionary Encode_MiniJson() {

			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add( "user_id", this.user_id );
			json.Add( "buddy_point", this.buddy_point );
			json.Add( "buddy_point_locked", this.buddy_point_locked );
			json.Add( "next_bonus", this.next_bonus.Encode() );
			json.Add( "friend_user", this.friend_user.Encode() );
			
			return json;
		}
	}
	//ユーザ情報
	public struct DataUserSummary {
		public long id;									//ユーザーID
		public long friend_code;						//フレンドコード
		public string name;								//表示名
		public int rank;								//ランク
		public int experience;							//経験値
		public DataChara leader_user_char;				//リーダーのキャラ
		public long login_at;							//最終ログイン時刻
		public int crown_cnt;							//王冠数

		/// サーバからのデータが有効か？
		public bool isValid{ get { return appNetworkUtil.IsValidServerId(id); } }

		public void Parse(IDictionary json)
		{
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			// An empty object leaves every field at its previous value, so a default summary keeps
			// id 0.
			if( json.Count <= 0 ) {
				return;
			}
			
			this.id = MiniJSONUtil.GetSafeLong( json, "id" );
			this.friend_code = MiniJSONUtil.GetSafeLong( json, "friend_code" );
			this.name = MiniJSONUtil.GetSafeString( json, "name" );
			this.rank = MiniJSONUtil.GetSafeInt(json, "rank");
			this.experience = MiniJSONUtil.GetSafeInt(json, "experience");
			// DataChara.Parse also skips an empty object, so a summary without a leader keeps a
			// default leader_user_char.
			this.leader_user_char.Parse( MiniJSONUtil.GetSafeDictionary( json, "leader_user_char" ) );
			this.login_at = MiniJSONUtil.GetSafeLong( json, "login_at" );
			this.crown_cnt = MiniJSONUtil.GetSafeInt(json,"crown_cnt");
		}

		/// <summary>
		/// Mirrors Parse key for key, with the leader encoded through DataChara.Encode.
		/// </summary>
		public IDictionary Encode()
		{
			
			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add( "id", this.id );
			json.Add( "friend_code", this.friend_code );
			json.Add( "name", this.name );
			json.Add( "rank", this.rank );
			json.Add( "experience", this.experience );
			json.Add( "leader_user_char", this.leader_user_char.Encode() );
			json.Add( "login_at", this.login_at );
			json.Add( "crown_cnt", this.crown_cnt );
			
			return json;
		}
	}
	//キャラのコレクション保存情報
	public struct DataCharaCollection : IDataResponse {
	
		public long user_id;	//ユーザーID
		public long char_id;	//キャラマスターID
		public Status state;	//状態
		
		public enum Status
		{
			NONE =				0,
			OWNER =				1,
			HELPER =			2,
		}

		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.user_id = MiniJSONUtil.GetSafeLong( json, "user_id" );
			// Read as long and passed through int before being stored.
			this.char_id = (int)MiniJSONUtil.GetSafeLong( json, "char_id" );
			// Unchecked integer cast into Status.
			this.state = (Status) MiniJSONUtil.GetSafeInt( json, "state" );
		}
	}
	//応援するデータ
	public struct DataCheer {
		public long quest_id;			//クエストマスターID
		public long target_user_id;	//応援を受けるユーザーのID
		public string target_user_name;		//応援を受けるユーザーの名前
		public int target_user_first_char_id;	//応援を受けるユーザーの一番目キャラマスターID
		public long cheer_user_id;		//応援するユーザーのID
		public string cheer_user_name;		//応援するユーザーの名前
		public int cheer_user_first_char_id;	//応援するユーザーの一番目キャラマスターID

		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.quest_id = MiniJSONUtil.GetSafeLong( json, "quest_id" );
			this.target_user_id = MiniJSONUtil.GetSafeLong( json, "target_user_id" );
			this.target_user_name = MiniJSONUtil.GetSafeString( json, "target_user_name" );
			// Character ids are read as long and narrowed to int, as elsewhere in this file.
			this.target_user_first_char_id = (int)MiniJSONUtil.GetSafeLong( json, "target_user_first_char_id" );
			this.cheer_user_id = MiniJSONUtil.GetSafeLong( json, "cheer_user_id" );
			this.cheer_user_name = MiniJSONUtil.GetSafeString( json, "cheer_user_name" );
			this.cheer_user_first_char_id = (int)MiniJSONUtil.GetSafeLong( json, "cheer_user_first_char_id" );
		}
		
		/// <summary>
		/// Keeps only quest_id and target_user_id for sending.
		/// </summary>
		public DataSendCheer GetSendCheer(){
			return new DataSendCheer( this.quest_id, this.target_user_id );
		}
	}
	//応援するデータ
	public struct DataCheerFeed : IDataResponse {
		public string cheer_feed_msg;			// 応援フィードメッセージ

		// Jsonデータの解析
		public void Parse(IDictionary json) {
			// Only the null check runs; cheer_feed_msg is never assigned.
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			// 今はデータをもらう必要がない
		}
	}
	//報酬アイテム
	public struct DataItem : IDataResponse {
		
		public int item_id;				//アイテムID
		public int item_type;			//アイテム種類
		public int cnt;			//アイテム個数
		
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			// Read as long and narrowed to int. Decode below reads the same key with GetSafeInt
			// instead.
			this.item_id = (int)MiniJSONUtil.GetSafeLong( json, "item_id" );
			this.item_type = MiniJSONUtil.GetSafeInt( json, "item_type" );
			this.cnt = MiniJSONUtil.GetSafeInt( json, "cnt" );
		}

		//MiniJson用
		public IDictionary Encode() {
		
			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add( "item_id", (long)this.item_id );
			json.Add( "item_type", this.item_type );
			json.Add( "cnt", this.cnt );
			
			return json;
		}
		//LitJson用
		public sysJson EncodeOld(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("item_id",		(long)this.item_id);
			json.AddField("item_type",	this.item_type);
			json.AddField("cnt",		this.cnt);
			return json;
		}
		//MiniJson用
		public void Decode(IDictionary json) {
			// Unlike Parse, the Decode overloads return quietly on null and leave the fields
			// unchanged.
			if( json == null ) return;
			
			this.item_id	= MiniJSONUtil.GetSafeInt( json, "item_id" );
			this.item_type	= MiniJSONUtil.GetSafeInt( json, "item_type" );
			this.cnt	= MiniJSONUtil.GetSafeInt( json, "cnt" );
		}
		//LitJson用
		public void Decode(sysJson json) {
			if( json == null ) return;
			
			this.item_id	= (int)json.GetFieldLong("item_id");
			this.item_type	= json.GetFieldInt("item_type");
			this.cnt	= json.GetFieldInt("cnt");
		}
		
		//データを付け替えた
		public appObjectData.DropBase.Item ConvertClientData(){
			// Converts to the client drop item with weight fixed at 1 and the type cast to
			// appCommonParam.ItemType.
			return new appObjectData.DropBase.Item(){ id = this.item_id, type = (appCommonParam.ItemType)this.item_type, weight=1, cnt=this.cnt };
		}
		
		/// <summary>
		/// Produces "&lt;Type(id) X cnt&gt;", where Type is the ItemType name or number.
		/// </summary>
		public override string ToString(){ return "<" + (appCommonParam.ItemType)this.item_type + "(" + this.item_id + ") X " + this.cnt + ">"; }
	}
	//DropDataInfo
	public struct DataDrop : IDataResponse {
		
		public uint block_id;								//ブロックID
		public string guid;
		public DataDropBox[] boxes;
		
		/// <summary>
		/// Hash of guid, set by both Parse and Decode; exposed through guidHash for lookups.
		/// </summary>
		private int m_GuidHash;
		public int guidHash { get{return this.m_GuidHash; } }
		
		//アイテムドロップ
		public appObjectData.DropBase.Box[] GetDropBoxes()
		{
			// Returns null, not an empty array, when there are no boxes.
			if( this.boxes == null || this.boxes.Length == 0 ) return null;
			
			appObjectData.DropBase.Box[] ret = new appObjectData.DropBase.Box[this.boxes.Length];
			for( int i=0, iMax=this.boxes.Length; i<iMax; i++ ) {
				ret[i] = this.boxes[i].ConvertClientData();
			}
			return ret;
		}
		
		
		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException( this.GetType().ToString() + " json is null" );
			}
			
			this.block_id = (uint)MiniJSONUtil.GetSafeLong( json, "block_id" );
			this.guid = MiniJSONUtil.GetSafeString( json, "guid" );
			
			// Computed right after guid is read, so guidHash always matches the latest guid.
			this.m_GuidHash = this.guid.GetHashCode();
			
			this.boxes = ParseArrayData<DataDropBox>( MiniJSONUtil.GetSafeList(json, "boxes") );
		}
		
		/// <summary>
		/// The "boxes" key is written only when there is at least one box.
		/// </summary>
		public IDictionary Encode() {
			
			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add( "block_id", this.block_id );
			json.Add( "guid", this.guid );
			if( this.boxes != null && this.boxes.Length > 0 )
			{
				IList boxes = MiniJSONUtil.CreateList();
				for( int i=0, iMax=this.boxes.Length; i<iMax; i++ ) {
					boxes.Add( this.boxes[i].Encode() );
				}
				json.Add( "boxes", boxes );
			}
			
			return json;
		}
		/// <summary>
		/// sysJson twin of Encode with the same omission of empty boxes.
		/// </summary>
		public sysJson EncodeOld(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("block_id",	this.block_id);
			json.AddField("guid",	this.guid);
			if( this.boxes != null && this.boxes.Length > 0 ) {
				sysJson boxes = new sysJson(sysJson.Type.ARRAY);
				for( int i=0, iMax=this.boxes.Length; i<iMax; i++ ) {
					boxes.Add( this.boxes[i].EncodeOld() );
				}
				json.AddField("boxes",	boxes);
			}
			return json;
		}
		
		/// <summary>
		/// Differs from Parse: boxes go through DataDropBox.Decode, which also reads "appeared". An
		/// empty list gives a zero-length array instead of null.
		/// </summary>
		public void Decode(IDictionary json) {
			if( json == null ) return;
			
			this.block_id		= (uint)MiniJSONUtil.GetSafeLong( json, "block_id" );
			this.guid			= MiniJSONUtil.GetSafeString( json, "guid" );
			
			this.m_GuidHash		= this.guid.GetHashCode();
			
			IList boxes = MiniJSONUtil.GetSafeList( json, "boxes" );
			if( boxes != null ) {
				this.boxes = new DataDropBox[boxes.Count];
				for( int i=0; i<this.boxes.Length; i++ ) {
					this.boxes[i] = new DataDropBox();
					this.boxes[i].Decode( MiniJSONUtil.GetSafeDictionary( boxes, i ) );
				}
			}
		}
	}
	//ドロップデータ
	public struct DataDropBox : IDataResponse
	{
		public int type;
		public int area;
		public int rank;
		public bool appeared;
		public DataItem item;
		
		/// <summary>
		/// Parse does not read "appeared"; only Decode does.
		/// </summary>
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.type = MiniJSONUtil.GetSafeInt( json, "type" );
			this.area = MiniJSONUtil.GetSafeInt( json, "area" );
			this.rank = MiniJSONUtil.GetSafeInt( json, "rank" );
			
			// The item object is required: a null lookup makes DataItem.Parse throw.
			this.item.Parse( MiniJSONUtil.GetSafeDictionary( json, "item" ) );
		}

		/// <summary>
		/// Writes appeared even though Parse never sets it.
		/// </summary>
		public IDictionary Encode() {
			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add( "type", this.type );
			json.Add( "area", this.area );
			json.Add( "rank", this.rank );
			json.Add( "appeared", this.appeared );
			json.Add( "item", this.item.Encode() );

			return json;
		}
		public sysJson EncodeOld(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("type",	this.type);
			json.AddField("area",	this.area);
			json.AddField("rank",	this.rank);
			json.AddField("appeared",	this.appeared);
			json.AddField("item",	this.item.EncodeOld());
			return json;
		}
		/// <summary>
		/// Reads appeared in addition to the Parse fields, and still parses item with the throwing
		/// Parse.
		/// </summary>
		public void Decode(IDictionary json) {
			if( json == null ) return;
			
			this.type	= MiniJSONUtil.GetSafeInt( json, "type" );
			this.area	= MiniJSONUtil.GetSafeInt( json, "area" );
			this.rank	= MiniJSONUtil.GetSafeInt( json, "rank" );
			
			this.appeared	= MiniJSONUtil.GetSafeBool( json, "appeared" );
			this.item.Parse( MiniJSONUtil.GetSafeDictionary( json, "item" ) );
		}
		
		public appObjectData.DropBase.Box ConvertClientData(){
			appObjectData.DropBase.Box box = new appObjectData.DropBase.Box();
			// Type 0 maps to box type 1, and any other value is cast unchanged.
			box.type  = (appCommonParam.TreasureBoxType)((this.type == 0) ? 1 : this.type);
			box.area  = this.area;
			box.rank  = this.rank;
			box.prob  = 1000;//サーバ側で確率判定しているので、ここではこの値は見ない。
			appObjectData.DropBase.Item item= this.item.ConvertClientData();
			box.items = new appObjectData.DropBase.Item[]{ item };
			return box;
		}
	}
	//BONUSオブジェクト
	public struct DataGotBonus{
		/// <summary>
		/// Each bonus category comes from its own key; the single-item ones stay default when
		/// absent.
		/// </summary>
		public DataItem normal;
		public DataItem no_continue;
		public DataItem speed_clear;
		public DataGotBonusKizuna[] kizuna;
		public DataItem[] crystal;
		public DataLuckBonus[] luck_crystal;
		public DataItem[] contribute;
		public DataItem host;
		public DataItem[] stage_complete;
		public DataItem[] drop;
		
		public void Parse(IDictionary json)
		{
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			// Single-item bonuses are parsed only when present and non-empty. An absent key
			// therefore never reaches DataItem.Parse, which throws on null.
			IDictionary normalDict = MiniJSONUtil.GetSafeDictionary( json, "normal" );
			if( normalDict != null && normalDict.Count > 0 ) {
				this.normal.Parse( normalDict );
			}
			IDictionary no_continueDict = MiniJSONUtil.GetSafeDictionary( json, "no_continue" );
			if( no_continueDict != null && no_continueDict.Count > 0 ) {
				this.no_continue.Parse( no_continueDict );
			}
			IDictionary speed_clearDict = MiniJSONUtil.GetSafeDictionary( json, "speed_clear" );
			if( speed_clearDict != null && speed_clearDict.Count > 0 ) {
				this.speed_clear.Parse( speed_clearDict );
			}
			// List bonuses use ParseArrayData and are null when absent or empty.
			this.kizuna = ParseArrayData<DataGotBonusKizuna>( MiniJSONUtil.GetSafeList(json, "kizuna") );
			this.crystal = ParseArrayData<DataItem>( MiniJSONUtil.GetSafeList(json, "crystal") );
			this.luck_crystal = ParseArrayData<DataLuckBonus>( MiniJSONUtil.GetSafeList(json, "luck_crystal") );
			this.contribute = ParseArrayData<DataItem>( MiniJSONUtil.GetSafeList(json, "contribute") );
			IDictionary hostDict = MiniJSONUtil.GetSafeDictionary( json, "host" );
			if( hostDict != null && hostDict.Count > 0 ) {
				this.host.Parse( hostDict );
			}
			this.stage_complete = ParseArrayData<DataItem>( MiniJSONUtil.GetSafeList(json, "stage_complete") );
			this.drop = ParseArrayData<DataItem>( MiniJSONUtil.GetSafeList(json, "drop") );
		}
	}
	//クエストボーナスサブオブジェクト
	public struct DataLuckBonus : IDataResponse {
		public long user_id;
		public DataItem[] items;

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			this.user_id = MiniJSONUtil.GetSafeLong( json, "user_id" );
			this.items = ParseArrayData<DataItem>( MiniJSONUtil.GetSafeList(json, "items") );
		}
		
		//MiniJson用
		public IDictionary Encode() {
			
			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add( "user_id", this.user_id );
			
			// Unlike DataDrop.Encode, "items" is always written, as an empty list when there are
			// none.
			IList items = MiniJSONUtil.CreateList();
			if( this.items != null && this.items.Length > 0 ) {
				for( int i=0, iMax=this.items.Length; i<iMax; i++ ) {
					items.Add( this.items[i].Encode() );
				}
			}
			
			json.Add( "items", items );
			
			return json;
		}
		
		//LitJson用
		public sysJson EncodeOld(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			
			json.AddField("user_id", this.user_id);
			
			sysJson items = new sysJson(sysJson.Type.ARRAY);
			// Precondition: items must be non-null, because Length is read without a check.
			for( int i=0; i<this.items.Length; i++ ) {
				items.Add( this.items[i].EncodeOld() );
			}
			
			json.AddField( "items", items );
			
			return json;
		}
		//MiniJson用
		public void Decode(IDictionary json) {
			if( json == null ) return;
			
			// Read as long, narrowed through int and stored back into a long.
			this.user_id = (int)MiniJSONUtil.GetSafeLong( json, "user_id" );
			
			IList items = MiniJSONUtil.GetSafeList( json, "items" );
			// An empty or missing list leaves items at its previous value.
			if( items != null && items.Count > 0 ) {
				this.items = new DataItem[items.Count];
				for( int i=0; i<items.Count; i++ ) {
					DataItem item = new DataItem();
					item.Decode( (IDictionary)items[i] );
					this.items[i] = item;
				}
			}
		}
	}
	//BONUS絆サブオブジェクト
	public struct DataGotBonusKizuna : IDataResponse {
		public long friend_user_id;
		public DataItem item;
		
		public void Parse(IDictionary json){
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			// Both fields are required keys; the item object must be present for DataItem.Parse.
			this.friend_user_id = MiniJSONUtil.GetSafeLong( json, "friend_user_id" );
			this.item.Parse( MiniJSONUtil.GetSafeDictionary( json, "item" ) );
		}
	}
	//クエストのTimeRank情報
	public struct DataBestClearTime : IDataResponse {
		public long quest_id;	//クエストのID
		public QuestType type;	//クエストのタイプ
		public float clear_time;	//クリアタイム
		public appCommonParam.SpeedClearRank speed_clear_rank;
		
		public enum QuestType
		{
			Single		= 0,
			Multi		= 1,
			MAX			= 2,
		}
		
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.quest_id = MiniJSONUtil.GetSafeLong( json, "quest_id" );
			// Unchecked cast; Single is 0 and Multi is 1.
			this.type = (QuestType) MiniJSONUtil.GetSafeInt( json, "type" );
			// Clear time is read as a float.
			this.clear_time = MiniJSONUtil.GetSafeFloat( json, "clear_time" );
			this.speed_clear_rank = (appCommonParam.SpeedClearRank) MiniJSONUtil.GetSafeInt( json, "speed_clear_rank" );
		}
	}
	//chapterデータ
	public struct DataQuest : IDataResponse {
		public long stage_id;		//対象となるchapterのID
		public long clear_flags;	//ステージcompleteフラグ
		public DataBestClearTime[] best_clear_times;	//ベスト時間情報
		
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.stage_id = MiniJSONUtil.GetSafeLong( json, "stage_id" );
			// Read through GetSafeInt into the long field, so only the int range of flag bits is
			// read.
			this.clear_flags = MiniJSONUtil.GetSafeInt( json, "clear_flags" );
			
			this.best_clear_times = ParseArrayData<DataBestClearTime>( MiniJSONUtil.GetSafeList(json, "best_clear_times") );
		}
		
		public bool IsClear( int questIdx )
		{
			// Tests one bit. Trace: clear_flags 5 (binary 101) gives true for index 0 and 2 and
			// false for index 1. A negative index is false.
			return questIdx >= 0 ? (this.clear_flags & (1 << questIdx)) > 0 : false;
		}
		public bool IsClearAll( int questNum )
		{
			// Needs the lowest questNum bits all set. Trace: flags 7 with questNum 3 is true;
			// flags 5 fails at bit 1. questNum 0 or less returns false.
			if( questNum > 0 )
			{
				long clear = this.clear_flags;
				for( int i=0; i<questNum; i++ )
				{
					if( (clear & 1) == 0 ) return false;
					clear >>= 1;
				}
				return true;
			}
			return false;
		}
		
		/// bonusBitで立っているビットはクリア判定から除外する
		public bool IsClearAllWithoutBonus( int questNum, int bonusBit )
		{
			// Positions whose bonusBit is set are skipped, and the mask shifts along with the
			// flags. Trace: questNum 3, flags 3 (011) and bonusBit 4 (100) give true, because bit
			// 2 is excused.
			if( questNum > 0 )
			{
				long clear = this.clear_flags;
				for( int i=0; i<questNum; i++ )
				{
					if( (bonusBit & 1) == 0 && (clear & 1) == 0) return false;
					clear >>= 1;
					bonusBit >>= 1;
				}
				return true;
			}
			return false;
		}
	}
	//StatusSkill情報
	public struct DataShineResultObject {
		public int before_value;
		public int after_value;
		public bool hit_bonus;

		public void Parse(IDictionary json){
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			// Holds the values before and after, plus a bonus flag.
			this.before_value	= MiniJSONUtil.GetSafeInt( json, "before_value" );
			this.after_value	= MiniJSONUtil.GetSafeInt( json, "after_value" );
			this.hit_bonus		= MiniJSONUtil.GetSafeBool( json, "hit_bonus" );
		}
	}
	//絆ポイント情報
	public struct DataKizunaPoint : IDataResponse {
		public long friend_user_id;	//フレンドのユーザーID
		public int point;	//直後の絆ポイント

		public void Parse(IDictionary json){
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			// point is the friend's total after the change, per the field comment.
			this.friend_user_id	= MiniJSONUtil.GetSafeLong( json, "friend_user_id" );
			this.point			= MiniJSONUtil.GetSafeInt( json, "point" );
		}
	}
	//アドホックバトル情報
	public struct DataAdhoc {
		public int add_money_count;	//ボーナスの累積取得回数
		public long[] accept_user_ids;	//すれ違った知り合いユーザIDの集合
		public int total_adhoc_count;	//アドホックを完了した回数

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			// Read before the id list; the list stays null when missing or empty.
			this.add_money_count= MiniJSONUtil.GetSafeInt( json, "add_money_count" );
			IList accept_user_ids = MiniJSONUtil.GetSafeList( json, "accept_user_ids" );
			if( accept_user_ids != null && accept_user_ids.Count > 0 ) {
				this.accept_user_ids = new long[accept_user_ids.Count];
				for( int i=0, iMax=accept_user_ids.Count; i<iMax; i++ ) {
					// Each element is unboxed as long, which matches MiniJSON storing JSON
					// integers as long.
					this.accept_user_ids[i] = (long)accept_user_ids[i];
				}
			}
			this.total_adhoc_count		= MiniJSONUtil.GetSafeInt( json, "total_adhoc_count" );
		}
	}
	//天候情報
	public struct DataWeather {
		public int type;	//天候種別（0なし、1雨、2曇り、3霧）
		public long[] block_ids;	//適用ブロックID

		public void Parse(IDictionary json){
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			// 0 is the fallback when "type" is absent.
			this.type = MiniJSONUtil.GetSafeInt( json, "type", 0 );
			IList block_ids = MiniJSONUtil.GetSafeList( json, "block_ids" );
			if( block_ids != null && block_ids.Count > 0 ) {
				this.block_ids = new long[block_ids.Count];
				for( int i=0, iMax=block_ids.Count; i<iMax; i++ ) {
					// Unboxed as long, as in DataAdhoc; block_ids stays null when the list is
					// missing or empty.
					this.block_ids[i] = (long)block_ids[i];
				}
			}
		}
	}
	//通信先情報
	public struct DataHost {

		public string hostname;		//プレイヤーのホスト名
		public int tcp_port;		//TCPポート
		public int udp_port;		//UDPポート

		/// <summary>
		/// Builds a host directly without JSON, e.g. for a locally known endpoint.
		/// </summary>
		public DataHost(string _hostname, int _tcp_port, int _udp_port)
		{
			this.hostname = _hostname;
			this.tcp_port = _tcp_port;
			this.udp_port = _udp_port;
		}

		public void Parse(IDictionary json)
		{
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			// The third arguments are the fallback hostname and ports used when a key is missing
			// from the object.
			this.hostname		= MiniJSONUtil.GetSafeString( json, "hostname", "203.0.113.10" );
			this.tcp_port		= MiniJSONUtil.GetSafeInt( json, "tcp_port", 4530 );
			this.udp_port		= MiniJSONUtil.GetSafeInt( json, "udp_port", 5055 );
		}
	}
	//ガチャ商品
	public struct DataGachaProduct : IDataResponse {
		public enum ProductType
		{
			Normal		= 0,
			One_Legend	= 1,
		}

		public long id;		//ガチャ商品ID
		/// <summary>
		/// quantity is the gauge ceiling described in the field comment, read as an int.
		/// </summary>
		public int quantity;	//お相手が見つかるまでのガチャ回数ゲージ上限
		public DataItem consume_item;//ガチャを引くのに消費するアイテム
		public ProductType type_id;	//商品種別
		public string title;	//表題
		public string message;	//本文

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.id		= MiniJSONUtil.GetSafeLong( json, "id" );
			this.quantity		= MiniJSONUtil.GetSafeInt( json, "quantity" );
			// The consume item is assembled from three flat keys on the product, not from a nested
			// object.
			this.consume_item.item_id	= (int)MiniJSONUtil.GetSafeLong( json, "consume_item_id" );
			this.consume_item.item_type = MiniJSONUtil.GetSafeInt( json, "consume_item_type") ;
			this.consume_item.cnt = MiniJSONUtil.GetSafeInt( json, "consume_item_cnt" );
			this.type_id		= (ProductType)MiniJSONUtil.GetSafeInt( json, "type_id" );
			this.title		= MiniJSONUtil.GetSafeString( json, "title" );
			this.message	= MiniJSONUtil.GetSafeString( json, "message" );
		}

		/// <summary>
		/// Trace: id 7, title "X" and type Normal give "7 X( Normal ) : cost &lt;...&gt;", ending
		/// with DataItem.ToString.
		/// </summary>
		public override string ToString() {
			return id + " " + title + "( " + type_id + " ) : cost " + consume_item.ToString();
		}
	}
	//ガチャ商品ラインナップ
	public struct DataGachaLineup : IDataResponse {
		public long id;		//ガチャ商品ID
		public long start_at;	//開始時刻
		public long end_at;	//終了時刻
		public string name;	//ガチャ名称タイトル
		public string description;//ガチャ説明文
		public string header;	//ガチャ画面ヘッダー文言
		public string footer;	//ガチャ画面フッダー文言
		public int play_limit;	//プレイ可能回数
		/// <summary>
		/// Raw comma-separated text, kept private; callers use the split assets array.
		/// </summary>
		private string asset;	//ガチャ用アセット情報(カンマ区切り)
		public string[] banners;	//バナーのファイル名
		public string[] assets;	//ガチャ用アセット情報
		public string[] tab_banners;	//タブ用バナーのファイル名
		public DataGachaProduct[] gacha_products;

		/// サーバからのデータが有効か？
		public bool isValid
		{ 
			get
			{
				// Needs a valid server id and a server-corrected time inside [start_at, end_at],
				// both ends inclusive.
				return appNetworkUtil.IsValidServerId(id) ? (start_at <= appNetworkElement.GetCurrentTime() && appNetworkElement.GetCurrentTime() <= end_at ): false;
			}
		}

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.id		= MiniJSONUtil.GetSafeLong( json, "id" );
			this.start_at		= MiniJSONUtil.GetSafeLong( json, "start_at" );
			this.end_at		= MiniJSONUtil.GetSafeLong( json, "end_at" );
			this.name		= MiniJSONUtil.GetSafeString( json, "name" );
			this.description		= MiniJSONUtil.GetSafeString( json, "description" );
			this.header		= MiniJSONUtil.GetSafeString( json, "header" );
			this.footer		= MiniJSONUtil.GetSafeString( json, "footer" );
			// play_limit defaults to 0 when missing.
			this.play_limit		= MiniJSONUtil.GetSafeInt( json, "play_limit", 0 );
			
			//アセットをパースする
			this.asset		= MiniJSONUtil.GetSafeString( json, "asset" );
			// Trace: "a,b" gives {"a","b"}. Empty or missing text leaves assets unchanged.
			if( !string.IsNullOrEmpty( this.asset ) ) {
				this.assets = this.asset.Split( ',' );
			}
			
			//指定したバナーのファイル名取得(タブ用とそれ以外に振り分ける)
			IList bannerFilePaths = MiniJSONUtil.GetSafeList( json, "banners" );
			// Files whose path contains "_tab" go to tab_banners and all others to banners,
			// keeping their order. Trace: ["x.png","x_tab.png"] sends one file to each array.
			if( bannerFilePaths != null && bannerFilePaths.Count > 0 )
			{
				List<string> bannerList = new List<string>();
				List<string> tabBannerList = new List<string>();
				for( int i=0, iMax=bannerFilePaths.Count; i<iMax; i++ )
				{
					// Each entry is cast to string; a non-string element throws
					// InvalidCastException here.
					string filePath = (string)bannerFilePaths[i];
					if( filePath.Contains( "_tab" ) ) {
						tabBannerList.Add( filePath );
					}
					else {
						bannerList.Add( filePath );
					}
				}
				this.banners = bannerList.ToArray();
				this.tab_banners = tabBannerList.ToArray();
			}
			
			//パース
			this.gacha_products = ParseArrayData<DataGachaProduct>( MiniJSONUtil.GetSafeList(json, "gacha_products") );
		}
	}
	/// ガチャ挑戦回数
	public struct DataGachaPlayCount : IDataResponse {
		public long gacha_lineup_id;		// ガチャラインナップID
		public int count;					// 回数

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			// One play-count entry per lineup; DataUser collects them into gacha_play_counts.
			this.gacha_lineup_id = MiniJSONUtil.GetSafeLong( json, "gacha_lineup_id" );
			this.count = MiniJSONUtil.GetSafeInt( json, "count" );
		}
	}

	// ショップ商品
	public struct DataShopItem : IDataResponse {
		public long id;
		public string desc_id;
		public int cost;
		public bool enabled;
		public long start_at;
		public long end_at;

		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.id = MiniJSONUtil.GetSafeLong( json, "id" );
			this.desc_id = MiniJSONUtil.GetSafeString( json, "desc_id" );
			this.cost = MiniJSONUtil.GetSafeInt( json, "cost" );
			// enabled, start_at and end_at are only stored here; this struct has no isValid of its
			// own.
			this.enabled = MiniJSONUtil.GetSafeBool( json, "enabled" );
			this.start_at = MiniJSONUtil.GetSafeLong( json, "start_at" );
			this.end_at = MiniJSONUtil.GetSafeLong( json, "end_at" );
		}
	}
	//バナー情報
	public struct DataBanner : IDataResponse {
	
		public long id;					//ID
		public bool enabled;			//有効になっているか
		public long start_at;			//有効開始日時
		public long end_at;				//有効終了日時
		public DispId disp_id;			//バナー表示場所
		public DispCondition disp_cond;	//バナー表示条件
		public int base_priority;		//配置優先度(大きいほうが表示優先度が高い)
		public appBannerController.MoveDest move_dest;	//バナー移動先
		public string asset;			//バナーの背景アセットのパス
		public string banner;			//バナーパス
		public string[] gachaAsset;		//ガチャ画面背景アセットパス
		public string val1;				//移動先判定の補助パラメータ文字列（主にチェック処理で使用)
		public long val2;				//移動先判定の補助パラメータ（主にチェック処理で使用)
		
		/// サーバからのデータが有効か？
		public bool isValid
		{ 
			get
			{
				// All four conditions must hold: a valid id, enabled, and a server-corrected time
				// within [start_at, end_at].
				return appNetworkUtil.IsValidServerId(this.id) && enabled && start_at <= appNetworkElement.GetCurrentTime() && appNetworkElement.GetCurrentTime() <= end_at;
			}
		}
		
		// 表示条件
		public enum DispCondition
		{
			None								= 0,	// 条件なし
			EventQuest							= 1,	// イベントクエストが存在している
			FirstFriendBonusComplete			= 2,	// 初級の友達ボーナス完了
			FirstFriendBonusInComplete			= 3,	// 初級の友達ボーナス未完了
			FreeOrbCanGet						= 4,	// 無料オーブ受け取り可能
			FreeOrbCantGet						= 5,	// 無料オーブ受け取り不可
			GachaMoney							= 6,	// ガチャ（オーブで挑戦可能）表示中
			GachaFriend							= 7,	// ガチャ（募集で挑戦可能）表示中
			AdhocEnable							= 8,	// すれ違いが出来る
			AdhocDisable						= 9,	// すれ違いが出来ない
			QuestAllClear						= 10,	// クエストクリア済
			QuestRemain							= 11,	// クエスト未クリア
			FirstFriendMax						= 12,	// フレンド上限
			FirstFriend							= 13,	// フレンド上限以下
			Beginner							= 14,	// ビギナー
			BeginnerMulti			= 15,	// フレンドを呼ぼう
			
		}
		
		// 表示場所
		public enum DispId 
		{
			Home	= 0,
			Friend	= 1,
			Shop	= 2,
			Gacha	= 3,
			Quest	= 4,
		}
		
		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.id = MiniJSONUtil.GetSafeLong( json, "id" );
			this.enabled = MiniJSONUtil.GetSafeBool( json, "enabled" );
			this.start_at = MiniJSONUtil.GetSafeLong( json, "start_at" );
			this.end_at = MiniJSONUtil.GetSafeLong( json, "end_at" );
			this.disp_id = (DispId) MiniJSONUtil.GetSafeInt( json, "disp_id" );
			this.disp_cond = (DispCondition) MiniJSONUtil.GetSafeInt( json, "disp_cond" );
			this.base_priority = MiniJSONUtil.GetSafeInt( json, "priority" );
			// A missing, zero or negative priority becomes 1, so every banner ranks at least 1.
			if( this.base_priority <= 0 ) this.base_priority = 1;	//サーバから来なかった場合のデフォルト値
			this.move_dest = (appBannerController.MoveDest) MiniJSONUtil.GetSafeInt( json, "move_dest" );
			this.asset = MiniJSONUtil.GetSafeString( json, "asset" );
			this.banner = MiniJSONUtil.GetSafeString( json, "banner" );
			
			// ここで補助情報を取得する
			if( this.disp_cond == DispCondition.EventQuest )
			{
				 // For EventQuest banners the banner string is also parsed as a number into val2.
				 // TryParse writes 0 when the text is not numeric.
				 long.TryParse( this.banner, out this.val2 );
			}
			else if( this.disp_cond == DispCondition.BeginnerMulti )
			{
				// フレンドを呼ぼうクエストID
				this.val2 = 65000200;
			}
		}
	}
	//イベント情報
	public struct DataStageEvent : IDataResponse {
		public long stage_id;	//対象となるchapterのID
		public appCommonParam.EventTypeId type_id;
		public int value;	//値(XPならpt,ドロアイならばアイテムID
		public string text;	//条件に合致した際に表示する文言
		public long start_at;	//イベント開始時刻
		public long end_at;	//イベント終了時刻

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.stage_id = MiniJSONUtil.GetSafeLong( json, "stage_id" );
			this.type_id = (appCommonParam.EventTypeId) MiniJSONUtil.GetSafeInt( json, "type_id" );
			this.value = MiniJSONUtil.GetSafeInt( json, "value" );
			this.text = MiniJSONUtil.GetSafeString( json, "text" );
			this.start_at = MiniJSONUtil.GetSafeLong( json, "start_at" );
			this.end_at = MiniJSONUtil.GetSafeLong( json, "end_at" );
		}
	}
	//ゲームイベント情報
	public struct DataGameEvent : IDataResponse {
		public enum EventType
		{
			None				= 0,
			GreatSuccessUp		= 1,
		}
		
		public EventType type_id;
		public int value;	//効果
		public long start_at;	//イベント開始時刻
		public long end_at;	//イベント終了時刻

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.type_id = (EventType) MiniJSONUtil.GetSafeInt( json, "type_id" );
			this.value = MiniJSONUtil.GetSafeInt( json, "value" );
			this.start_at = MiniJSONUtil.GetSafeLong( json, "start_at" );
			this.end_at = MiniJSONUtil.GetSafeLong( json, "end_at" );
		}
	}
	//ビリングプロダクト、初回購入時ボーナス情報
	public struct DataBillingProductBeginnerBonus : IDataResponse {
		public string product_id;
		public appCommonParam.ItemType item_type;
		public long item_id;
		public int cnt;
		public string campaign_name;
		public string campaign_description;
		public bool enable;

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			this.product_id = MiniJSONUtil.GetSafeString( json, "product_id" );
			this.item_type = (appCommonParam.ItemType)MiniJSONUtil.GetSafeInt( json, "item_type" );
			this.item_id = MiniJSONUtil.GetSafeLong( json, "item_id" );
			this.cnt = MiniJSONUtil.GetSafeInt( json, "cnt" );
			this.campaign_name = MiniJSONUtil.GetSafeString( json, "campaign_name" );
			this.campaign_description = MiniJSONUtil.GetSafeString( json, "campaign_description" );
			// enable is set true by any successful Parse, so a parsed bonus always reports
			// enabled.
			this.enable = true;
		}

		/// <summary>
		/// Copies the bonus into the product parameter type, turning item_id into a string and the
		/// item type into an int.
		/// </summary>
		public appProductParam.InitDataBonusReward GetParamInfo(){
			return new appProductParam.InitDataBonusReward(){
				BillingProductId = this.product_id,
				ItemType = (int)this.item_type,
				ItemId =  this.item_id.ToString(),
				ItemCnt = this.cnt,
				CampaignName = this.campaign_name,
				CampaignDesc = this.campaign_description,
				Enable = this.enable,
			};
		}
	}
	// マッチング情報
	public struct DataMachingObject : IDataResponse {
		
		public int quest_id;				// クエストID
		public DataUserSummary host_user;	// リーダーのユーザー情報
		public DataChara user_char;			// リーダーのキャラ情報
		public string host_name;			// リーダーのホスト名
		public string room_id;				// アドホックのルームID
		public int guest_play_limit;		// ゲストが挑めるガチャ回数の上限
		public bool isFar;					// 0.5km以内ならfalse
		public DataTeamLuck team_luck; 	// リーダーの編成内有利属性情報

		
		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			
			// host_user must be present, since a null lookup makes DataUserSummary.Parse throw.
			this.host_user.Parse( MiniJSONUtil.GetSafeDictionary( json, "host_user" ) );
			IDictionary userCharDict = MiniJSONUtil.GetSafeDictionary( json, "user_char" );
			// user_char is optional; DataChara.Parse also skips an empty object.
			if( userCharDict != null ) {
				this.user_char.Parse( userCharDict );
			}
			// team_luck must be present, since DataTeamLuck.Parse throws on null.
			this.team_luck.Parse( MiniJSONUtil.GetSafeDictionary( json, "team_luck" ) );
			// The JSON key for host_name is "hostname".
			this.quest_id = (int)MiniJSONUtil.GetSafeLong( json, "quest_id" );
			this.host_name = MiniJSONUtil.GetSafeString( json, "hostname" );
			this.room_id = MiniJSONUtil.GetSafeString( json, "room_id" );
			this.guest_play_limit = MiniJSONUtil.GetSafeInt( json, "guest_play_limit" );
			this.isFar = false;	// 通信時以外は初期化しておかないと毎回サーバから取得することになってしまう。
		}
	}
	// アチーブメント情報
	public struct DataAchievement : IDataResponse {
		public long id;					// ユーザアチーブメントデータのID
		public long achievement_id;		// mst_achievementのID
		public State state;

		public enum State
		{
			Achieved = 0,	// 達成済み
			Received = 1,	// 受取済み
		}

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			this.id = MiniJSONUtil.GetSafeLong( json, "id" );
			this.achievement_id = MiniJSONUtil.GetSafeLong( json, "achievement_id" );
			// Unchecked cast; Achieved is 0 and Received is 1.
			this.state = (State)MiniJSONUtil.GetSafeInt( json, "state" );
		}
	}
	// 単一アチーブメント進捗情報
	public struct DataAchievementProgress : IDataResponse {
		public appAchievementParam.Condition type;
		public long quest_id;
		public int rarity;
		public int count;

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			// type picks which progress fields are read. The progress object is required and must
			// be non-empty, otherwise Parse throws.
			this.type = (appAchievementParam.Condition)MiniJSONUtil.GetSafeInt( json, "type" );
			IDictionary progress = MiniJSONUtil.GetSafeDictionary( json, "progress" );
			if( progress == null || progress.Count == 0 )
			{
				throw new sysJsonException(this.GetType().ToString() + " progress is none");
			}
			// count is read for every type and defaults to 0.
			this.count = MiniJSONUtil.GetSafeInt( progress, "count", 0 );
			// Types without a case leave quest_id and rarity at their previous values. QuestClear
			// and MultiGuestClear read quest_id; the unit level and evolve conditions read rarity.
			switch( this.type ) {
			case appAchievementParam.Condition.QuestClear:
			case appAchievementParam.Condition.MultiGuestClear:
				this.quest_id = MiniJSONUtil.GetSafeLong( progress, "quest_id" );
				break;
			case appAchievementParam.Condition.AttainUnitLevelMax:
				this.rarity = MiniJSONUtil.GetSafeInt( progress, "rarity" );
				break;
			case appAchievementParam.Condition.EvolveUnit:
				this.rarity = MiniJSONUtil.GetSafeInt( progress, "rarity" );
				break;
			case appAchievementParam.Condition.OpenCollection:
				break;
			}
		}
	}
	// 王冠ランク情報
	public struct DataCrownAbility : IDataResponse {
		public appCrownParam.AbilityType ability_type;
		public int ability_value;

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			// Unchecked integer cast into appCrownParam.AbilityType.
			this.ability_type = (appCrownParam.AbilityType)MiniJSONUtil.GetSafeInt( json, "ability_type" );
			this.ability_value = MiniJSONUtil.GetSafeInt( json, "ability_value" );
		}
	}
	// 王冠報酬情報
	public struct DataCrownReward : IDataResponse {
		public long crown_reward_id;

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			this.crown_reward_id = MiniJSONUtil.GetSafeLong( json, "crown_reward_id" );
		}
	}
	// 王冠実績式
	public struct DataCrownAchievement : IDataResponse {
		public long crown_achievement_id;
		public long past_value;
		public long current_value;

		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}
			this.crown_achievement_id = MiniJSONUtil.GetSafeLong( json, "crown_achievement_id" );
			// Both past and current values are read as long.
			this.past_value = MiniJSONUtil.GetSafeLong( json, "past_value" );
			this.current_value = MiniJSONUtil.GetSafeLong( json, "current_value" );
		}
	}
	// パーティの有利属性データ
	public struct DataTeamLuck {
		public int luck;
		public int bonus_luck;
		public int extend_luck;

		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			// These are the same three luck parts that DataChara totals in totalLuck.
			this.luck = MiniJSONUtil.GetSafeInt(json, "luck");
			this.bonus_luck = MiniJSONUtil.GetSafeInt(json, "bonus_luck");
			this.extend_luck = MiniJSONUtil.GetSafeInt(json, "extend_luck");
		}
	}
	// テロップ情報
	public struct DataTelop : IDataResponse {
		
		public TypeId type_id;
		public int priority;
		public string message;
		public long start_at;
		public long end_at;
		public string move_dest;
		public int dest_val;
		public DestType dest_type;
		
		public enum TypeId
		{
		    Normal,
		    Kame,
		    Maintenance,
		}
		
		public bool isValid
		{
			get
			{
				// Maintenance telops ignore start_at and end_at. They use the stored next
				// maintenance time instead.
				long currentAt = appNetworkElement.GetCurrentTime();
				if( this.type_id == TypeId.Maintenance )
				{
					// Visible only when maintenance is 1 to 7200 seconds away. Trace: next 10000
					// and now 3000 leave 7000, so it shows; now 2000 leaves 8000, so it does not;
					// now 10000 leaves 0, so it does not.
					long remaining = appPlayerPrefs.nextMaintenanceTime - currentAt;
					if( remaining <=0 ) return false;
					long BEFORE_SECOND = 2 * 60 * 60; // 2時間
					return remaining <= BEFORE_SECOND;
				}
				// Other telops use an inclusive window on the server-corrected clock.
				return this.start_at <= currentAt && currentAt <= this.end_at;
			}
		}
		
		public enum DestType
		{
			None		= 0,	//なし
			Home		= 1,	//ホーム
			Shop		= 2,	//ショップ
			Quest		= 3,	//クエスト一覧
			Event		= 4,	//イベントストーリーtop
			Mission		= 5,	//ミッション
			Friend		= 6,	//フレンド管理
			Gacha		= 7,	//ガチャ
			BuyOrb		= 8,	//オーブ購入
			FriendInvite= 9,	//フレンド招待画面
			FirstFriend = 10,	//初級フレンド管理
			LastestQuest= 11,	//最新クエスト
		}

		// Jsonデータの解析
		public void Parse(IDictionary json) {
			if( json == null ) {
				throw new sysJsonException(this.GetType().ToString() + " json is null");
			}

			this.type_id = (TypeId)MiniJSONUtil.GetSafeInt( json, "type_id" );
			this.priority = MiniJSONUtil.GetSafeInt( json, "priority");
			this.message = MiniJSONUtil.GetSafeString( json, "message" );
			this.start_at = MiniJSONUtil.GetSafeLong( json, "start_at" );
			this.end_at = MiniJSONUtil.GetSafeLong( json, "end_at" );
			this.move_dest = MiniJSONUtil.GetSafeString( json, "move_dest" );
			this.dest_val = MiniJSONUtil.GetSafeInt( json, "dest_val" );
			
			// move_destが数値なら分岐情報として解析する
			int move_dest = 0;
			// Trace: move_dest "6" sets dest_type Friend. Non-numeric text leaves dest_type
			// unchanged.
			if( int.TryParse( this.move_dest, out move_dest ))
			{
				this.dest_type = (DestType)move_dest;
			}
		}
	}
	
	//SendInfo-------------------------
	///送信用KV配列アイテムデータ
	public struct DataSendGetItem {
		public int item_id;
		public int item_type;
		public int cnt;
		
		/// <summary>
		/// Builds a send item directly from the three values.
		/// </summary>
		public DataSendGetItem(int _item_id,int _item_type,int _cnt){
			this.item_id	= _item_id;
			this.item_type	= _item_type;
			this.cnt		= _cnt;
		}
		/// <summary>
		/// Takes the item carried inside a drop box.
		/// </summary>
		public DataSendGetItem(DataDropBox dropBox){
			DataItem item	= dropBox.item;
			this.item_id	= item.item_id;
			this.item_type	= item.item_type;
			this.cnt		= item.cnt;
		}
		/// <summary>
		/// Converts a client drop item back to send form, narrowing id and type to int.
		/// </summary>
		public DataSendGetItem(appObjectData.DropBase.Item dropItem){
			this.item_id	= (int)dropItem.id;
			this.item_type	= (int)dropItem.type;
			this.cnt		= dropItem.cnt;
		}
		//MiniJson用
		public IDictionary Encode() {
			IDictionary json = MiniJSONUtil.CreateDictionary();
			json.Add( "item_id", (long)this.item_id );
			json.Add( "item_type", this.item_type );
			json.Add( "cnt", this.cnt );
			
			return json;
		}
		//LitJson用
		public sysJson EncodeOld(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("item_id",(long)this.item_id);
			json.AddField("item_type",this.item_type);
			json.AddField("cnt",this.cnt);
			return json;
		}
		/// <summary>
		/// Returns quietly on null, like DataItem.Decode, and leaves the fields unchanged.
		/// </summary>
		public void Decode(IDictionary json) {
			if( json == null ) return;
			
			this.item_id	= (int)MiniJSONUtil.GetSafeLong( json, "item_id" );
			this.item_type	= MiniJSONUtil.GetSafeInt( json, "item_type" );
			this.cnt = MiniJSONUtil.GetSafeInt( json, "cnt" );
		}
		//LitJson用
		public void Decode(sysJson json) {
			if( json == null ) return;
			
			this.item_id	= (int)json.GetFieldLong("item_id");
			this.item_type	= json.GetFieldInt("item_type");
			this.cnt		= json.GetFieldInt("cnt");
		}
	}
	
	///送信用Cheerデータ構造体
	public struct DataSendCheer {
		public long quest_id;			//クエストマスターID
		public long target_user_id;	//応援を受けるユーザーのID
		
		public DataSendCheer(long _quest_id, long _target_user_id){
			this.quest_id = _quest_id;
			this.target_user_id = _target_user_id;
		}
		
		//今回はサーバにキー名99%送らないので、sysJsonを使用
		public sysJson Encode(){
			// Writes only the two ids.
			sysJson json = new sysJson( sysJson.Type.OBJECT );
			json.AddField("quest_id",			this.quest_id);
			json.AddField("target_user_id",		this.target_user_id);
			return json;
		}
	}
	
	///送信用合成ユニット情報
	public struct DataSendBuildupItem {
		public int item_id;				//アイテムID
		public int cnt;			//アイテム個数
		
		public DataSendBuildupItem(int _item_id, int _cnt){
			this.item_id	= _item_id;
			this.cnt		= _cnt;
		}
		
		//今回はサーバにキー名99%送らないので、sysJsonを使用
		public sysJson Encode(){
			sysJson json = new sysJson( sysJson.Type.OBJECT );
			// item_id is widened to long, as in the other item encoders.
			json.AddField("item_id",		(long)this.item_id);
			json.AddField("cnt",		this.cnt);
			return json;
		}
	}
	//汎用データ構造体---------------------
	///送信用プレイヤーキャラ情報
	public struct DataSendPartyChara {
		public long user_id;
		public long user_char_id;		// フレンドかレイドのキャラのとき以外は空で送る
		public long char_id;			// 味方のキャラのmaster_id
		public int level;
		public long experience;
		public int luck;
		public int extend_luck;
		public int bonus_luck;

		public int extend_hp;
		public int extend_attack;
		public int extend_speed;
		
		/// <summary>
		/// Starts with every stat zero, so an unresolved character encodes as zeros.
		/// </summary>
		public DataSendPartyChara(long _user_id){
			this.user_id		= _user_id;
			this.user_char_id	= 0;
			this.char_id		= 0;
			this.level			= 0;
			this.luck			= 0;
			this.experience		= 0;
			this.extend_luck	= 0;
			this.bonus_luck		= 0;
			this.extend_hp		= 0;
			this.extend_attack	= 0;
			this.extend_speed	= 0;
		}

		/// <summary>
		/// Copies stats only when the character has a valid server id; otherwise the previous
		/// values stay.
		/// </summary>
		private void SetDataChara (DataChara charaData)
		{
			if( appNetworkUtil.IsValidServerId(charaData.id) )
			{
				this.char_id = charaData.char_id;
				this.level  = charaData.level;
				this.luck = charaData.luck;
				this.experience	= charaData.experience;
				this.extend_luck = charaData.extend_luck;
				this.bonus_luck = charaData.bonus_luck;
				this.extend_hp = charaData.extend_hp;
				this.extend_attack = charaData.extend_attack;
				this.extend_speed = charaData.extend_speed;
			}
		}
		
		/// <summary>
		/// Takes the caller's id first. A friend found in appPlayerPrefs replaces it with the
		/// friend's leader character id and copies that leader's stats.
		/// </summary>
		public void SetFriendData(long _user_char_id)
		{
			this.user_char_id	= _user_char_id;
			DataFriend data;
			if( appPlayerPrefs.TryGetFriendData( this.user_id, out data ) )
			{
				this.user_char_id	= data.friend_user.leader_user_char.id;
				SetDataChara( data.friend_user.leader_user_char );
			}
		}

		public void SetCharaData(long _user_char_id)
		{
			// Also overwrites user_id with the local player's id, replacing whatever the
			// constructor set.
			this.user_id		= appPlayerPrefs.playerData.id;
			this.user_char_id	= _user_char_id;
			
			DataChara chara;
			if( appPlayerPrefs.TryGetCharaData( this.user_char_id, out chara ) )
			{
				SetDataChara( chara );
			}
		}
		
		/// <summary>
		/// Writes the ids and stats, all as plain numbers.
		/// </summary>
		public sysJson Encode(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("user_id",		this.user_id);
			json.AddField("user_char_id",	this.user_char_id);
			json.AddField("char_id",		this.char_id);
			json.AddField("level",			this.level);
			json.AddField("luck",			this.luck);
			json.AddField("extend_luck",	this.extend_luck);
			json.AddField("bonus_luck",		this.bonus_luck);
			json.AddField("extend_hp",		this.extend_hp);
			json.AddField("extend_attack",	this.extend_attack);
			json.AddField("extend_speed",	this.extend_speed);

			return json;
		}
	}
	///送信用ユーザーキャラ情報
	public struct DataSendUserChara {
		public long user_id;
		public long id;	// ユーザーキャラID
		public long char_id;
		public int level;
		public int luck;
		public int extend_luck;
		public int bonus_luck;
		public int extend_hp;
		public int extend_attack;
		public int extend_speed;

		public DataSendUserChara(long _user_id){
			this.user_id		= _user_id;
			this.id	= 0;
			this.char_id		= 0;
			this.level			= 0;
			this.luck			= 0;
			this.extend_luck	= 0;
			this.bonus_luck		= 0;
			this.extend_hp		= 0;
			this.extend_attack	= 0;
			this.extend_speed	= 0;
		}
		
		/// <summary>
		/// Public variant of the copy used by the setters below; it also requires a valid server
		/// id.
		/// </summary>
		public void SetDataChara (DataChara charaData)
		{
			if( appNetworkUtil.IsValidServerId(charaData.id) )
			{
				this.char_id	= charaData.char_id;
				this.level  = charaData.level;
				this.luck			= charaData.luck;
				this.extend_luck 	= charaData.extend_luck;
				this.bonus_luck 	= charaData.bonus_luck;
				this.extend_hp 	= charaData.extend_hp;
				this.extend_attack 	= charaData.extend_attack;
				this.extend_speed 	= charaData.extend_speed;
			}
		}

		/// <summary>
		/// Looks up the player's own character by id; a miss keeps the zeroed stats.
		/// </summary>
		public void SetSelfUnit(long _id)
		{
			this.id	= _id;
			
			DataChara chara;
			if( appPlayerPrefs.TryGetCharaData( this.id, out chara ) )
			{
				SetDataChara( chara );
			}
		}
		
		/// <summary>
		/// char_id is reset to 0 first; TryParse leaves it 0 when param.id is not numeric.
		/// </summary>
		public void SetSelfUnit( appTeamPlayer.Desc.Param param )
		{
			this.char_id = 0;
			long.TryParse( param.id, out this.char_id );
			this.level = param.lv;
			this.luck = param._base_luck;
			this.bonus_luck = param._bonus_luck;
			this.extend_luck = param.extendLuck;
			this.extend_hp = param.extendHp;
			this.extend_attack = param.extendAtk;
			this.extend_speed = param.extendSpd;
		}
		
		/// <summary>
		/// Uses the buddy list rather than the friend list. A match replaces the id with the buddy
		/// leader's character id.
		/// </summary>
		public void SetSelfFriend(long _user_id, long _id)
		{
			this.user_id	= _user_id;
			this.id	= _id;
			
			DataFriend data;
			if( appPlayerPrefs.TryGetBuddyData( this.user_id , out data ) )
			{
				this.id	= data.friend_user.leader_user_char.id;
				SetDataChara( data.friend_user.leader_user_char );
			}
		}
		
		/// <summary>
		/// Sets only the ids; the stats keep whatever they held.
		/// </summary>
		public void SetOtherUnit(long _chara_id, long chara_param_id)
		{
			this.id	= _chara_id;
			this.char_id = chara_param_id;
		}
		
		public void SetOtherFriend(long _user_id, long _chara_id, long chara_param_id)
		{
			this.user_id	= _user_id;
			this.id	= _chara_id;
			this.char_id = chara_param_id;
		}
		
		
		public sysJson Encode(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("user_id",		this.user_id);
			json.AddField("id",	this.id);
			json.AddField("char_id",		this.char_id);
			json.AddField("level",			this.level);
			json.AddField("luck",			this.luck);
			json.AddField("extend_luck",	this.extend_luck);
			json.AddField("bonus_luck",		this.bonus_luck);
			json.AddField("extend_hp",		this.extend_hp);
			json.AddField("extend_attack",	this.extend_attack);
			json.AddField("extend_speed",	this.extend_speed);
			
			return json;

		}
	}
	
	///送信用プレイヤーパーティデータ
	public struct DataSendParty {
		public long user_id;
		public DataSendUserChara[] user_chars;
		
		public DataSendParty(long _user_id)
		{
			this.user_id	= _user_id;
			this.user_chars = null;
		}
		
		public sysJson Encode(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("user_id",	this.user_id);

			// "user_chars" is written only when at least one character exists.
			if( this.user_chars != null && this.user_chars.Length > 0 )
			{
				sysJson users = new sysJson( sysJson.Type.ARRAY );
				if( this.user_chars != null && this.user_chars.Length > 0 )
				{
					foreach( var item in this.user_chars )
					{
						users.Add(item.Encode());
					}
				}
				json.AddField( "user_chars", users );
			}

			return json;
		}
	}
	
	///プレイヤークエスト終了データ
	public struct DataSendFinishUser {
		public long user_id;
		public int contribute_rank;
		
		public DataSendFinishUser(long _user_id, int _contribute_rank){
			this.user_id		= _user_id;
			this.contribute_rank= _contribute_rank;
		}
		
		/// <summary>
		/// Two fields, written in the order declared.
		/// </summary>
		public sysJson Encode(){
			sysJson json = new sysJson(sysJson.Type.OBJECT);
			json.AddField("user_id",			this.user_id);
			json.AddField("contribute_rank",	this.contribute_rank);
			return json;
		}
	}
	//----------------------
	public interface IDataResponse
	{
		/// <summary>
		/// ParseArrayData requires this interface, together with a parameterless constructor, for
		/// every element type.
		/// </summary>
		void Parse( IDictionary json );
	}

	//データ設定とレスポンス送受信--------------------
	public void ApplyNotify(ResponseCommon status)
	{
		// Turns each notify code into a follow-up request chained through NextRequest. Trace:
		// notifies [1,3] make this element lead to a friend-list request, which leads to a user
		// request.
		if( status.notifies != null && status.notifies.Length > 0 )
		{
			// parent starts at this element and then moves to each newly chained child.
			appNetworkElement parent = this;
			appNetworkElement child = null;
			foreach( int cmd in status.notifies )
			{
				switch( cmd )
				{
				case (int)NotiryID.FriendList: // フレンドリスト
					child = new appNetElm_FriendList();
					// On success, the friend list goes to appPlayerPrefs.SetBuddyFriend and the
					// received requests are stored beside it.
					child.OnSuccess = delegate(appNetworkElement elm){
						if( elm != null )
						{
							var res = elm.GetResponse<appNetElm_FriendList.Response>();
							if( res != null )
							{
								appPlayerPrefs.SetBuddyFriend( res.friend_list, true );
								appPlayerPrefs.receivedFriendDatas = res.received_friend_request_list;
							}
						}
					};
					break;
				case (int)NotiryID.MailList: // メール一覧
					child = new appNetElm_MailList();
					// Replaces the stored mail list with the reply's mails, which may be null.
					child.OnSuccess = delegate(appNetworkElement elm){
						if( elm != null )
						{
							var res = elm.GetResponse<appNetElm_MailList.Response>();
							if( res != null )
							{
								appPlayerPrefs.mailDatas = res.user_mails;
							}
						}
					};
					break;
				case (int)NotiryID.UserGet: // プレイヤー情報
					child = new appNetElm_UserGet();
					// Replaces the stored player data with the reply's user.
					child.OnSuccess = delegate(appNetworkElement elm){
						if( elm != null )
						{
							var res = elm.GetResponse<appNetElm_UserGet.Response>();
							if( res != null )
							{
								appPlayerPrefs.playerData = res.user;
							}
						}
					};
					break;
				case (int)NotiryID.CharList: // キャラ一覧
					child = new appNetElm_CharList();
					// Replaces the stored character list.
					child.OnSuccess = delegate(appNetworkElement elm){
						if( elm != null )
						{
							var res = elm.GetResponse<appNetElm_CharList.Response>();
							if( res != null )
							{
								appPlayerPrefs.charaDatas = res.user_chars;
							}
						}
					};
					break;
				case (int)NotiryID.AchievementList: // アチーブメント
					child = new appNetElm_AchievementList();
					// Stores both the achievements and the mission progress.
					child.OnSuccess = delegate(appNetworkElement elm){
						if( elm != null )
						{
							var res = elm.GetResponse<appNetElm_AchievementList.Response>();
							if( res != null )
							{
								appPlayerPrefs.SetAchievementDatas( res.user_achievements );
								appPlayerPrefs.SetAchievementProgressData( res.mission_progress );
							}
						}
					};
					break;
				case (int)NotiryID.CrownProgress: // 王冠ランク
					child = new appNetElm_CrownProgress();
					// Only the crown achievements from this reply are stored.
					child.OnSuccess = delegate(appNetworkElement elm){
						if( elm != null )
						{
							var res = elm.GetResponse<appNetElm_CrownProgress.Response>();
							if( res != null )
							{
								appPlayerPrefs.crown_achievement = res.user_crown_achievements;
							}
						}
					};
					break;
				// An unknown code only logs a warning; continue skips the chaining step, so the
				// chain carries on from the same parent.
				default:
					// 定義されていないNotifyの受信
					appDebugMenu.LogWarning( "invalid Notify >> " + cmd );
					continue;
				}
				// Children ignore errors, so a failed follow-up uses the error-free parse path. A
				// repeated code produces a repeated request.
				if( parent != null && child != null )
				{
					child.m_IsIgnoreError = true;
					parent.NextRequest = child;
					parent = child;
					child = null;
				}
			}
		}
	}

	/// <summary>
	/// メンテナンスカウンタ更新処理を設定
	/// </summary>
	/// <param name="procId">プロシージャID</param>
	public void SetMaintenanceCountProc( MaintenanceCountProc procId )
	{
		// Used by the maintenance switch in both parse paths.
		this.m_MaintenanceCountProc = procId;
	}

	/// <summary>
	/// メンテナンスカウンタ更新処理を取得
	/// </summary>
	/// <returns>プロシージャID</returns>
	public MaintenanceCountProc GetMaintenanceCountProc()
	{
		return this.m_MaintenanceCountProc;
	}

	/// <summary>
	/// リトライ時の前処理
	/// </summary>
	public override void OnRetry() {

		// Responses from the failed attempt are dropped after AtRetry runs, so GetResponse sees
		// only the retry's results.
		base.OnRetry();
		if( AtRetry != null ) AtRetry();	
		m_Responses.Clear();
	}

	/// <summary>
	/// 受信成功したレスポンスの解析
	/// </summary>
	/// <returns>解析に成功したらtrueを返す</returns>
	public override bool OnParseResponse() {

		// Error-ignoring elements, including notify children, take the lighter path without try,
		// notifies or result-code handling.
		if( isIgnoreError ) {
			return OnParseResponseWithoutHandlingError();
		}

		bool parseSucceeded = false;
		string text = this.ResultSuccess;

		// Cleared before every parse, so the maintenance flag reflects only the latest reply.
		appPlayerPrefs.isMaintenance = false;

		try {
			// 共通レスポンス解析
			var responseCommon = ResponseParseCommon( text );
			if( responseCommon == null ) throw new sysJsonException(this.GetType().ToString() + " OnParseResponse() >>  status is null");
			// Stored first, so derived overrides always add their body after it.
			m_Responses.Add(responseCommon);

			// サーバ時間とクライアント時間の差分算出
			UpdateServerTime( responseCommon.server_time );

			//サーバから来る「メンテナンスが可能かどうか？」判定を更新
			//メンテナンスカウンターは 成功した通信でしか増えないようにします
			if( responseCommon.result == 10000 ) {
				//成功した通信で処理を分ける
				switch (m_MaintenanceCountProc) {
				//メンテナンスカウントをチェック
				case MaintenanceCountProc.Check:
				case MaintenanceCountProc.Pass:
				case MaintenanceCountProc.PassClient:
					// Check, Pass and PassClient all mark the counter as exceeded when
					// CheckNetworkCount returns true; they differ only in the result code chosen
					// further down.
					if( appNativeUtil.CheckNetworkCount( responseCommon.maintenance_count ) ) {
						m_IsMaintenaceCountOver = true;
					}
					break;
				//メンテナンスカウントを変更
				case MaintenanceCountProc.Ignore:
					//メンテナンスチェックを行わない
					break;
				case MaintenanceCountProc.Update:
					// Update writes the server's counter to the native side instead of checking
					// it.
					appNativeUtil.UpdateNetworkCount(responseCommon.maintenance_count);
					break;
				}
			}

			// Only 10000 counts as success. The listed error codes return false silently, apart
			// from 10007, which also sets the maintenance preference.
			switch (responseCommon.result) {
			case 10000: //正常終了
				parseSucceeded = true;
				break;
			case 10001: //メンテナンスカウンターが一致しなかった場合のエラーコード
			case 10002: //バージョンが一致しなかった場合のエラーコード
			case 10003: //アプリのバージョンが一致しなかった場合のエラーコード
			case 10004: //アセットのバージョンが一致しなかった場合のエラーコード
			case 10005: //マスタのバージョンが一致しなかった場合のエラーコード
			case 10006: //sessionないのアクセス存在しない場合
				break;
			case 10007: //メンテナンス中
				appPlayerPrefs.isMaintenance	 = true;
				break;
			case 20000: //無料アイテム払い過ぎ
			case 20001: //預かりボックスの容量超過
				break;
			//アイテム加算系全般通信失敗
			case 30000: //種類毎の最大値超過
			case 30001: //新規キャラ用の枠が不足
			case 30002: //編成キャラの存在エラー
			case 30003: //編成シークレットの存在エラー
			case 30004: //そのキャラはバディーに登録できません
			case 30005: //そのキャラは既にバディーに登録されています
			case 30006: //そのキャラは無効です
			case 30007: //そのキャラはお気に入りに登録されています
			case 30008: //そのキャラはリストの範囲外です
			case 30009: //素材ユニットがロックされています
				break;
			case 40000: //オーブの消費過ぎ
			case 40001: //アイテム不足or魔晶石不足or朱石
			case 40002: //魔晶石の消費過ぎ
			case 40003: //バディー登録枠の上限を超えている
			case 40004: //指定したキャラと進化素材にしたキャラの一致チェック
			case 40005: //キャラがマックスレベル出ない
				break;
			case 50000://チェック用ステータス
			case 50001://強制チェック用ステータス
				break;
			default:
				// Any unlisted code is logged and also returns false.
				UnityEngine.Debug.LogError(string.Format( "未知のステータスコード({0})", responseCommon.result ));
				break;
			}
			// マントナスカウンターの値を超えていたら
			if( m_IsMaintenaceCountOver && parseSucceeded ) {
				// 処理を続行させるかどうか
				if( m_MaintenanceCountProc == MaintenanceCountProc.PassClient ) {
					// Trace: a 10000 reply with an exceeded counter becomes 2000 under PassClient
					// and 10008 otherwise, and the parse fails.
					responseCommon.result = 2000;
				}
				else {
					responseCommon.result = 10008;
				}
				parseSucceeded = false;
			}

			// 通知コマンド
			if( isApplyNotify && responseCommon.result == 10000 ) {
				// Runs only when the result is still 10000, so a reply rewritten by the counter
				// check chains no notify requests.
				ApplyNotify(responseCommon);
			}

			// Set for every decoded reply, success included. ResponseCommon does not override
			// ToString, so ResultError reads like "appNetworkElement+ResponseCommon(10000)".
			StatusCode	= responseCommon.result;
			ResultError	= string.Format( "{0}({1})", responseCommon, StatusCode );
		}
		catch( sysJsonException e ) {
			// 何かエラーが出たらここに飛んでいる
			sysDebugMenu.LogError("レスポンス解析エラー\n" + e.Message);
			// Only sysJsonException is caught here; other exception types leave this method
			// uncaught.
			ResultError = UNKNOWN_RESPONSE;
			return false;
		}

		return parseSucceeded;
	}

	/// <summary>
	/// 受信成功したレスポンスの解析(例外エラーを無視する)
	/// </summary>
	/// <returns>解析に成功したらtrueを返す</returns>
	protected bool OnParseResponseWithoutHandlingError() {

		// Unlike OnParseResponse, this path does not touch the maintenance preference, apply
		// notifies or set ResultError. It sets StatusCode only when the counter overrides the
		// result.
		bool parseSucceeded = false;
		string text = this.ResultSuccess;

		// 共通レスポンス解析
		var responseCommon = ResponseParseCommon( text );
		// A failed envelope only logs and returns false; ResultError is left unchanged.
		if( responseCommon == null ) {
			sysDebugMenu.LogError("status is null");
			return false;
		}

		m_Responses.Add(responseCommon);
		
		// サーバ時間とクライアント時間の差分算出
		UpdateServerTime( responseCommon.server_time );
		
		//サーバから来る「メンテナンスが可能かどうか？」判定を更新
		//メンテナンスカウンターは 成功した通信でしか増えないようにします
		if( responseCommon.result == 10000 ) {
			//成功した通信で処理を分ける
			switch (m_MaintenanceCountProc) {
			//メンテナンスカウントをチェック
			case MaintenanceCountProc.Check:
			case MaintenanceCountProc.Pass:
			case MaintenanceCountProc.PassClient:
				if( appNativeUtil.CheckNetworkCount( responseCommon.maintenance_count ) ) {
					m_IsMaintenaceCountOver = true;
				}
				break;
			//メンテナンスカウントを変更
			case MaintenanceCountProc.Ignore:
				//メンテナンスチェックを行わない
				break;
			case MaintenanceCountProc.Update:
				appNativeUtil.UpdateNetworkCount(responseCommon.maintenance_count);
				break;
			}
		}
		
		// Any code other than 10000 fails without being logged.
		if (responseCommon.result == 10000) {
			parseSucceeded = true;
		}

		// マントナスカウンターの値を超えていたら
		if( m_IsMaintenaceCountOver && parseSucceeded ) {
			// 処理を続行させるかどうか
			if( m_MaintenanceCountProc == MaintenanceCountProc.PassClient ) {
				// Same 2000 or 10008 choice as the full path, written to StatusCode because the
				// envelope's result is left unchanged here.
				StatusCode = 2000;
			}
			else {
				StatusCode = 10008;
			}
			parseSucceeded = false;
		}
		
		return parseSucceeded;
	}

	/// <summary>
	/// 完了時のコールバック
	/// </summary>
	public override void OnComplete() {

		// Cancel takes precedence over error, and error over success.
		if( IsCancel ) {
			if( OnCancel != null ) OnCancel( this );
		}
		else if( IsError ) {
			if( OnError != null ) OnError( this );
		}
		else {
			if( OnSuccess != null ) OnSuccess( this );
		}
	}

	/// <summary>
	/// 通信終了時のコールバック
	/// </summary>
	public override void OnConnectEnd() {

		if( OnCnctEnd != null ) OnCnctEnd();
	}

	/// <summary>
	/// エラー開始時のコールバック
	/// </summary>
	public override void OnErrorBegin() {

		if( OnErrBegin != null ) OnErrBegin();
	}

	/// <summary>
	/// 全てのコールバックを初期化する
	/// </summary>
	public override void ResetCallback() {

		// Clears only the three result callbacks, after the base reset.
		base.ResetCallback();
		OnSuccess	= null;
		OnError		= null;
		OnCancel	= null;
	}

	/// <summary>
	/// サーバ時刻更新
	/// </summary>
	/// <param name="server_time">サーバ時刻</param>
	private void UpdateServerTime( long server_time ) {
		// Always recorded. The offset changes only for adjusting elements, and not while
		// appNetwork reports the app as slept.
		s_ServerTime			= server_time;
		if (m_IsAdjustTime) {
			if (appNetwork.instance.isSlept)
				return;

            ///サーバータイムと端末時刻の差分を取る
			s_DifferenceServerTime	= sysTimerManager.GetNowUnixSec() - s_ServerTime;
		}
	}

	/// <summary>
	/// サーバ時刻導出
	/// </summary>
	/// <returns>サーバ時間</returns>
	public static long GetCurrentTime() {
		// Trace: offset 10 and device time 1100 give 1090.
		return sysTimerManager.GetNowUnixSec() - s_DifferenceServerTime;
	}

	/// <summary>
	/// Response解析
	/// </summary>
	protected static T ResponseParse<T>( string text ) where T: class, IResponse, new() {

		// A reply that is not a JSON object becomes null through the as cast. Decode then throws
		// sysJsonException, and this method returns null.
		T response = new T();
		try {
			response.Decode( MiniJSON.Json.Deserialize( text ) as IDictionary );
		}catch( sysJsonException e ) {
			sysDebugMenu.LogError("レスポンス解析エラー");
			sysDebugMenu.LogError(e.Message);
			appDebugMenu.LogWarning(typeof(T).ToString());
			appDebugMenu.LogWarning(e.StackTrace);
			
			return null;
		}
		return response;
	}

	/// <summary>
	/// Response解析
	/// </summary>
	protected static ResponseCommon ResponseParseCommon( string text ) {

		// Same flow as ResponseParse, fixed to the common envelope type.
		ResponseCommon response = new ResponseCommon();
		try {
			response.Decode( MiniJSON.Json.Deserialize( text ) as IDictionary );
		}catch( sysJsonException e ) {
			sysDebugMenu.LogError("レスポンス解析エラー");
			sysDebugMenu.LogError(e.Message);
			appDebugMenu.LogWarning(typeof(ResponseCommon).ToString());
			appDebugMenu.LogWarning(e.StackTrace);
			
			return null;
		}
		return response;
	}

	/// <summary>
	/// データ配列解析
	/// </summary>
	public static T[] ParseArrayData<T>( IList json ) where T: IDataResponse, new()
	{
		// Returns null, not an empty array, for a null or empty list.
		if( json != null && json.Count > 0 ) {
			T[] ret = new T[json.Count];
			int idx = 0;
			for( int i=0, iMax=json.Count; i<iMax; i++ ) {
				T val = default(T);
				if( val != null ) {
					val = default(T);
				}
				else{
					val = new T();
				}
				// Each element is cast to IDictionary. A non-object element throws
				// InvalidCastException, which ResponseParse does not catch.
				val.Parse( (IDictionary)json[i] );
				// idx advances with i, so ret keeps the list's order and length.
				ret[idx] = val;
				idx++;
			}
			return ret;
		}
		return null;
	}

	/// <summary>
	/// 通信方式
	/// </summary>
	public enum ConnectType
	{
		/// <summary>
		/// The integer values are what the constructor passes to
		/// appNativeUtil.SetNetworkConnectType.
		/// </summary>
		GET		= 0,
		POST	= 1,
	}

	private enum NotiryID
	{
		/// <summary>
		/// Maps the integers in ResponseCommon.notifies to the follow-up requests built in
		/// ApplyNotify.
		/// </summary>
		FriendList			= 1,
		MailList			= 2,
		UserGet				= 3,
		CharList			= 4,
		AchievementList		= 5,
		CrownProgress		= 6,
	}

	/// <summary>
	/// メンテナンスカウンタ更新処理
	/// </summary>
	public enum MaintenanceCountProc{
		/// <summary>
		/// Ignore is 0, Check 1, Update 2, Pass 3 and PassClient 4. Field initializers default to
		/// Check.
		/// </summary>
		Ignore		,	///メンテナンスをチェックしない
		Check		,	///メンテナンスカウンターをチェック
		Update		,	///メンテナンスカウンターを更新
		Pass		,	///メンテナンスカウンターを無視しチェックのみ
		PassClient	,	///メンテナンスカウンターをクライアント側で処理を行なうためチェックのみ

		/// <summary>
		/// An alias with the same value as Check.
		/// </summary>
		Default = Check,///デフォルトはメンテナンスをチェック
	}

}

/*
 * Sends install, session and in-game events through the MATSDK binding from a single object that
 * survives scene loads. Awake marks the object persistent and decides whether tracking is
 * disabled. If tracking is enabled, Awake initialises the SDK and measures a session, and every
 * resume measures another. Every public entry point returns at once when m_IsDisabled is set.
 * Event data is built by GetEventData, GetEventDataForStageCleared or GetEventDataForPurchase, and
 * then passed to the protected CallEvent(MATEvent).
 */
using UnityEngine;
using MATSDK;

/// <summary>
/// MAT管理.
/// </summary>
public partial class appMAT : MonoBehaviour
{
	#region protected 定義

	//! MATの広告ID
	protected readonly string	AdvertiserID	= "YOUR_MAT_ADVERTISER_ID";

	//! MATのコンバージョンキー
	protected readonly string	ConversionKey	= "YOUR_MAT_CONVERSION_KEY";

	//! イベントを送信するステージのクエスト解放ID.
	protected readonly EventStageClearTarget[]	CheckStageList = new EventStageClearTarget[]
																			{
																				// 第一章　料金所 -> 大通り地下道 の前半部分
																				new EventStageClearTarget(5, 1),
																			};

	//! 送信可能なイベントの名前定義
	protected readonly string[] CallEventName = new string[]
																	{
																		"registration",				//!< ユーザが会員登録した際の行動。
																		"tutorial_complete",		//!< チュートリアル完了した際の行動。
																		"achievement_unlocked",		//!< 実績のコンプリート。
																		"login",					//!< ユーザがゲームにログインすることを可能にする機能。
																		"purchase",					//!< ユーザが購入した際の行動。
																		"install",					//!< ユーザが初めてインストールした際の行動。
																		"open",						//!< ユーザがアプリを起動した際の行動。
																		"update"					//!< ユーザがアップデートを行った際の行動。
																	};
	/*! イベント送信の種類. */
	public enum CallEventType
	{
		/// <summary>
		/// NULL and NUM are bounds, not real events, and CallEvent(CallEventType) drops both. The
		/// real members run 0–7 in the same order as the CallEventName entries.
		/// </summary>
		NULL	= -1,

		REGISTRATION	= 0,		//!< ユーザが会員登録した際の行動。
		TUTORIAL_COMPLETE,			//!< チュートリアル完了した際の行動。
		ACHIEVEMENT_UNLOCKED,		//!< 実績のコンプリート。
		LOGIN,						//!< ユーザがゲームにログインすることを可能にする機能。
		PURCHASE,					//!< ユーザが購入した際の行動。
		INSTALL,					//!< ユーザが初めてインストールした際の行動。
		OPEN,						//!< ユーザがアプリを起動した際の行動。
		UPDATE,						//!< ユーザがアップデートを行った際の行動。

		NUM
	}

	#endregion// protected 定義

	#region シングルトン定義

	//! インスタンス定義
	static private appMAT		m_Instance		= null;
	//! インスタンス取得
	static public appMAT		Instance
	{
		get{ return m_Instance; }
	}
	//! 生存チェック
	static public bool			HasInstance
	{
		get{ return (m_Instance!=null); }
	}

	#endregion// シングルトン定義

	#region protected クラス、構造体定義

	/*! イベント送信ステージ定義. */
	protected class EventStageClearTarget
	{
		public int	NumParent;		//!< クエスト大解放ID
		public int	NumChild;		//!< クエスト小解放ID

		//! コンストラクタ.
		public EventStageClearTarget( int parent, int child )
		{
			NumParent	= parent;
			NumChild	= child;
		}
	}

	#endregion// protected クラス、構造体定義

	#region Unity関数

	//========================================
	// 
	// Unity関数.
	// 
	//========================================

	/// @cond

	/// <summary>
	/// インスタンス生存時処理.
	/// </summary>
	void OnEnable()
	{
		// The old instance is switched off before m_Instance is overwritten. Its OnDisable still
		// sees itself as the instance and clears the reference, and then this object takes the
		// slot.
		if( m_Instance != null && m_Instance != this )
		{
			// 既存のインスタンスを無効化する
			m_Instance.gameObject.SetActive( false );
		}
		m_Instance = this;
	}

	/// <summary>
	/// インスタンス非生存時処理.
	/// </summary>
	void OnDisable()
	{
		if( m_Instance == this )
		{
			m_Instance = null;
		}
	}
	/// @endcond

	#endregion// Unity関数

	//! 無効状態
	private bool	m_IsDisabled	= false;

	//! 無効状態
	public bool		IsDisabled	{ get{ return m_IsDisabled; } }

	/// <summary>
	/// Awake.
	/// </summary>
	void Awake()
	{
		// 破棄されないようにマーキング.
		DontDestroyOnLoad( this.gameObject );

		// The instance is also set here, because Unity runs Awake before the first OnEnable.
		m_Instance = this;

		// 独立版のみを有効にする処理
		if(Application.bundleIdentifier != "com.beldarix.bksdash"){
			// 独立版以外は無効
			m_IsDisabled = true;
		}

		// A disabled instance never initialises the SDK. Every other method's IsDisabled check is
		// what keeps the binding from being called in that case.
		if (IsDisabled) {
			return;
		}

		MATBinding.Init(AdvertiserID, ConversionKey);

		MATBinding.MeasureSession();
	}

	/// <summary>
	/// OnApplicationPause.
	/// </summary>
	/// <param name="pauseStatus">Pause status.</param>
	void OnApplicationPause( bool pauseStatus )
	{
		if (IsDisabled) {
			return;
		}

		// Resume (pauseStatus false) counts as a new session. Going into pause sends nothing.
		if( !pauseStatus )
		{
			MATBinding.MeasureSession();
		}
	}

	#region 計測系関数

	//! イベント送信_データ有り.
	protected void CallEvent( MATSDK.MATEvent eventData )
	{
		if (IsDisabled) {
			return;
		}

		MATBinding.MeasureEvent(eventData);
	}

	/// <summary>
	/// イベント送信_データ無し.
	/// </summary>
	public void CallEvent( CallEventType type )
	{
		if (IsDisabled) {
			return;
		}

		// NullやNum・データ付きは対象外.
		if (type == CallEventType.NULL ||
			type == CallEventType.NUM ||
			type == CallEventType.ACHIEVEMENT_UNLOCKED ||
			type == CallEventType.PURCHASE) {
			// ACHIEVEMENT_UNLOCKED and PURCHASE are rejected here. A purchase goes through
			// CallEventForPurchase, which builds its event from product, confirmation and price
			// data.
			return;
		}
		
		// 送信データを取得.
		MATEvent eventData;
		// If the builder returns false, the call ends quietly and nothing is sent.
		if (!GetEventData( out eventData, type )) {
			return;
		}

		CallEvent( eventData );
	}

	/// <summary>
	/// イベント送信_ステージクリア.
	/// </summary>
	/// <param name="questData">クエストデータ.</param>
	public void CallEventForStageCleared( appStageParam.QuestData questData )
	{
		if (IsDisabled) {
			return;
		}

		// 送信データを取得.
		MATEvent eventData;
		if (!GetEventDataForStageCleared( out eventData, questData )) {
			return;
		}

		CallEvent( eventData );
	}

	/// <summary>
	/// MATイベント送信 商品購入完了時.
	/// </summary>
	/// <param name="productId">Product identifier.</param>
	/// <param name="confirmationId">Confirmation identifier.</param>
	/// <param name="price">Price.</param>
	public void CallEventForPurchase( string productId, long confirmationId, int price )
	{
		if (IsDisabled) {
			return;
		}

		// 送信データを取得.
		MATEvent eventData;
		if (!GetEventDataForPurchase( out eventData, productId, confirmationId, price )) {
			// 取得失敗.
			return;
		}

		CallEvent( eventData );
	}

	#endregion// 計測系関数

	#region プライベート系関数

	/// <summary>
	/// ステージクリアイベント送信の対象かチェック.
	/// </summary>
	/// <returns><c>true</c>, if target stage event was checked, <c>false</c> otherwise.</returns>
	/// <param name="questData">Quest data.</param>
	public bool CheckEventStageClear( appStageParam.QuestData questData )
	{
		if (IsDisabled) {
			return false;
		}

		// The stage code is read from the quest comment. A null quest or an empty comment is never
		// a target.
		if (questData == null || string.IsNullOrEmpty (questData.comment)) {
			return false;
		}

		// 半角スペースのところで切る
		int num = questData.comment.IndexOf (" ");

		// The comment must contain a space before the stage code can be cut out of it.
		if (num <= -1) {
			return false;
		}

		// A comment that starts with a space gives an empty code and returns false.
		string stageString = questData.comment.Substring (0, num);
		if (string.IsNullOrEmpty (stageString)) {
			return false;
		}
		string[] stageArray = stageString.Split ('-');	// "-"で分割。
														// ex) "0-0-0" -> "0", "0", "0"

		if (stageArray.Length >= 2) {
			// The first two dash-separated parts are compared as text with each entry's numbers.
			// For example, "12-3-1 name" gives "12" and "3", which match only an entry (12, 3). A
			// padded "05" never equals "5", and a code with no dash has one part and fails.
			for (int i = 0; i < CheckStageList.Length; i++) {
				if (	stageArray[0] == CheckStageList[i].NumParent.ToString() &&
						stageArray[1] == CheckStageList[i].NumChild.ToString())
				{
					return true;
				}
			}
		}
		return false;
	}

	#endregion// プライベート系関数
}

/*
 * Drives a rotating or single banner strip in the UI: SetRootObject locates the sprites, clip
 * panel and open/close controller under a root object. SetParam picks a banner table by screen,
 * filters it and sorts it by priority. RequestLoad starts atlas loads, and Setup (which waits on
 * IsLoadEnd) puts the current entry on screen. Each frame, Update cycles through the entries
 * behind the open/close tween unless single mode is set, and IsPushed routes a tap to the screen
 * named by the current entry's move_dest. Release drops the sprites and unloads the atlases that
 * RequestLoad recorded.
 */
using UnityEngine;
using System.Collections.Generic;

//バナーコントロール
[AddComponentMenu("Scripts/Ui/appBannerController")]
public class appBannerController
{
	//================================================================.
	// += Base =+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=+=,
	//================================================================'
	// Public
	//----------------------------------------------------------------.
	// 遷移先
	public enum MoveDest{
		/// <summary>
		/// IsPushed reads this value from the current entry's move_dest; GetCurrentParamMoveDest
		/// returns None when there is no table.
		/// </summary>
		None	 = 0
		, home							// ホーム.
		, shop								// ショップ.
		, quest							// クエスト.
		, eventQuest						// イベントクエスト.
		, mission							// ミッション.
		, friend							// フレンド.
		, gacha							// ガチャ.
		, buyOrb							// オーブ購入.
		, friendInvent					// フレンド招待.
		, firstFriend						// 初フレンド特典.
		, latestQuest						// 最新クエスト挑戦.
    }

	//----------------------------------------------------------------.
	// Private
	//----------------------------------------------------------------.
	// フェーズ
	enum Phase{
		/// <summary>
		/// Disp counts display time; Moving waits for the open/close tween to finish before
		/// switching to the next entry.
		/// </summary>
		Moving
		, Disp
	}
	
	//================================================================.
	// ---- Public Function ----
	//================================================================.
	float m_OneTipsTime = 5.0f;// 表示時間
	/// <summary>
	/// Group id passed to the open/close controller's Open and Reset calls in Update; Initialize
	/// sets it.
	/// </summary>
	public int openTweenGroup{ get{ return m_OpenTweenGroupId; } set{ m_OpenTweenGroupId = value; }}
	public bool isSingle{ get{ return m_IsSingle; }}
	/// <summary>
	/// Seconds spent in the Disp phase; reset to 0 whenever the banner switches.
	/// </summary>
	float m_Elapse;
	/// <summary>
	/// Stays -1 until Initialize or SetParam sets it to 0; UpdateBanner, IsPushed and the
	/// GetCurrent methods all index the table with it.
	/// </summary>
	int m_Idx = -1;
	appNetworkElement.DataBanner[] m_ParamTbl;// パラメータテーブル
	/// <summary>
	/// Length of the table after filtering; Update and the sub banner use it as the modulus when
	/// stepping to the next entry.
	/// </summary>
	int m_ParamNum;// パラメータ数
	/// <summary>
	/// Starts in Disp, so the first banner shows for the full display time before the first switch.
	/// </summary>
	Phase m_Phase = Phase.Disp;

	// ルートオブジェクト.
	GameObject m_RootObj;

	//----------------------------------------------------------------.
	// 参照先オブジェクトをセット
	public void SetRootObject( GameObject rootObj )
	{
		//RootObj取得
		if( rootObj == null ){ return; }
		// Stored before the lookups because SetAdventObject and Update both return early while the
		// root is null.
		m_RootObj = rootObj;

		// Sprite取得
		m_Bannar = GameObjectUtil.FindChildComponentAll<UISprite>( rootObj, "Sprite" );
		m_SubBanner = GameObjectUtil.FindChildComponentAll<UISprite>( rootObj, "SubSprite" );

		// クリップオブジェクトを取得
		m_ClipPanel = GameObjectUtil.FindChildComponentAll<UIPanel>( rootObj, "BannerPanel" );
		if (m_ClipPanel != null) {
			// Resized in _SetBannerSnap to match the banner; stays null when no clip panel is
			// found.
			m_TouchCollider = m_ClipPanel.GetComponent<BoxCollider2D>();
		}

		// 開閉コントローラーの取得
		m_OpenClose = new appUiOpenCloseController();
		// A fresh controller is built on each call; Update uses its IsOpening, Open and Reset.
		m_OpenClose.Initialize(m_RootObj);
	}

	//----------------------------------------------------------------.
	/// <summary>
	/// 今回だけ表示するアドベントクエストのオブジェクトを登録する
	/// </summary>
	public void SetAdventObject(string name) {
		if(string.IsNullOrEmpty(name)) { return; }
		// Needs SetRootObject to have run first, since the search is made under the root.
		if( m_RootObj == null ){ return; }

		// アドベントオブジェクトを取得
		m_AdventRootObj = GameObjectUtil.FindChildAll( m_RootObj, name );
	
		// The label is looked up only when the object exists; _SetEventDistance checks both for
		// null.
		if(m_AdventRootObj != null) {
			// 開催日時表示ラベル
			m_AdventPeriodLabel =  GameObjectUtil.FindChildComponentAll<UILabel>( m_AdventRootObj, "Period" );	
		}
	}

	//----------------------------------------------------------------.
	// ロード要求
	public void RequestLoad()
	{
		// SetParam must run first; otherwise the table is null and nothing is loaded.
		if( m_ParamTbl==null || m_ParamTbl.Length==0 ){
			appDebugMenu.LogWarning("BannerController >> m_ParamTbl invalid RequestLoad");
			return;
		}

		// ロード情報を記憶する
		m_LoadAtlasNames.Clear();

		// ロード要求
		int loopnum = 0;
		// Single mode also loads every entry, since SetSingleBanner and RandomUpdate may pick any
		// index.
		if( m_IsSingle == true ){ loopnum = m_ParamTbl.Length; }
		else{ loopnum = m_ParamTbl.Length; }
		for( int i=0; i<loopnum; i++ )
		{
			appNetworkElement.DataBanner dat = m_ParamTbl[i];
			// Gacha entries load every name in gachaAsset rather than asset. CheckInclueGachaParam
			// fills that array during SetParam, so SetParam must come before RequestLoad.
			if(dat.disp_cond == appNetworkElement.DataBanner.DispCondition.GachaMoney
			   || dat.disp_cond == appNetworkElement.DataBanner.DispCondition.GachaFriend) {
				if(dat.gachaAsset != null && dat.gachaAsset.Length > 0) {
					for(int j = 0; j < dat.gachaAsset.Length; ++j) {
						// ロード要求
						if(string.IsNullOrEmpty(dat.gachaAsset[j])) { continue; }
						// Each name recorded here is what IsLoadEnd waits on and what UnloadAtlas
						// releases later.
						m_LoadAtlasNames.Add( dat.gachaAsset[j] );
						appUIAtlasContainer.instance.AtlasLoad( dat.gachaAsset[j], true );
					}
				}
			}
			else {
				// ロード要求
				if(string.IsNullOrEmpty(dat.asset)) { continue; }
				m_LoadAtlasNames.Add( dat.asset );
				appUIAtlasContainer.instance.AtlasLoad( dat.asset, true );
			}
		}
	}
	
	//----------------------------------------------------------------.
	// 完了チェック
	public bool IsLoadEnd()
	{
		// テクスチャコンテナビジー中はロード未完(このクラスのみでロードしている場合だけの条件)
		if( m_LoadAtlasNames.Count > 0 )
		{
			// The busy flag covers the whole container, so loads started elsewhere also keep this
			// returning false.
			return !appUIAtlasContainer.instance.IsBusy();
		}
		
		// ロード管理要求していなければロード済み
		return true;
	}
	
	//----------------------------------------------------------------.
	// セットアップ
	public void Setup()
	{
		// Does nothing until the atlases are ready, so the caller keeps calling Setup until the
		// banner appears.
		if( !IsLoadEnd() ){ return; }
		UpdateBanner();
	}
	
	//----------------------------------------------------------------.
	// スプライト情報変更を通知するかのフラグのセット.
	public void SetUpdateSprite(bool sw)
	{
		// Read every frame in Update; while it is true, the main sprite is marked changed each
		// frame.
		m_UpdateSprite = sw;
	}
	
	//----------------------------------------------------------------.
	// 解放
	public void Release()
	{
		// オープンクローザーを削除
		m_OpenClose = null;
		// The root object is kept, so Update keeps running; the null check on m_Bannar skips the
		// per-frame notify.
		m_Bannar	= null;
		m_SubBanner	= null;

		// アトラスのアンロード
		UnloadAtlas();
	}
	
	//----------------------------------------------------------------.
	// アトラスのアンロード.
	public void UnloadAtlas()
	{
		// Unload is called once for each recorded entry; clearing the list makes a second call do
		// nothing.
		if( m_LoadAtlasNames.Count > 0 ){
			foreach( string name in m_LoadAtlasNames ){
				appUIAtlasContainer.instance.Unload( name );
			}
			m_LoadAtlasNames.Clear();
		}
	}
	
	//----------------------------------------------------------------.
	// 単発バナー.
	public void SetSingleBanner(bool isRandomSelect)
	{
		// Set before the table check, so even an empty table switches off rotation in Update and
		// the sub banner.
		m_IsSingle = true;
		
		// On an empty table m_Idx is left as it was. Otherwise, for example, 3 entries map
		// Range(0,10000) into 0..2 through % 3. Setup is not called here, so the caller applies
		// the pick.
		if( m_ParamTbl==null || m_ParamTbl.Length==0 )
		{
			appDebugMenu.LogWarning("BannerController >> m_ParamTbl invalid SetSingleBanner");
			return;
		}

		// 単発ではタイマースワップを行わない.
		
		// ランダムを使うかどうか
		if( isRandomSelect ){ m_Idx = UnityEngine.Random.Range(0,10000) % m_ParamTbl.Length; }
		else{ m_Idx = 0; }
	}
	
	//----------------------------------------------------------------.
	// 単発バナーのランダム入れ替え.
	public void RandomUpdate()
	{
		// Only meaningful in single mode; the rotating mode steps its index in Update instead.
		if( m_IsSingle == false ){ return; }

		// Skips while atlases are still loading, so no index change happens until Setup could
		// apply it.
		if( !IsLoadEnd() ){ return; }
		
		if( m_ParamTbl==null || m_ParamTbl.Length==0 )
		{
			appDebugMenu.LogWarning("BannerController >> m_ParamTbl invalid RandomUpdate");
			return;
		}

		int num = m_ParamTbl.Length;
		// Steps forward by 1 to num-1 (Random.Range with int bounds excludes the max), so a
		// different banner is always picked when there is more than one.
		// With num of 1 the index stays 0.
		m_Idx = ( m_Idx + UnityEngine.Random.Range(1,num) ) % num;
		// Setup runs UpdateBanner with the new index.
		Setup();
	}
	
	//----------------------------------------------------------------.
	// 更新
	public void Update()
	{
		// The root is null before SetRootObject runs, and again after UpdateBanner finds an empty
		// table and drops it.
		if( m_RootObj == null ){ return; }
		
		// 開閉オブジェクトが有効ならスプライト情報の変更を通知する.
		if( m_UpdateSprite && m_Bannar != null ){ 
			m_Bannar.MarkAsChanged();
		}

		// Single mode keeps one banner, so the timed rotation below is skipped.
		if( isSingle == true ){ return; }
		
		switch( m_Phase )
		{
		case Phase.Moving:
			
			// Stays in Moving across frames until the tween is no longer opening.
			if( m_OpenClose != null && m_OpenClose.IsOpening ){ break; }
			
			// The tween group is reset before the sprite swap. The index then steps modulo
			// m_ParamNum, for example 2 of 3 wraps to 0, and UpdateBanner applies it.
			m_OpenClose.Reset(openTweenGroup);
			
			// index進める
			m_Idx = ( m_Idx += 1 ) % m_ParamNum;
			// セットアップ
			UpdateBanner();
			
			m_Phase = Phase.Disp;
			m_Elapse = 0.0f;
			
			break;
			
		case Phase.Disp:
			
			// Frame time comes from sysTimerManager rather than Unity's Time.
			m_Elapse += sysTimerManager.DeltaTime;
			// With m_OneTipsTime at 5, a banner switches once about 5 s of frame deltas have added
			// up.
			if( m_Elapse >= m_OneTipsTime )
			{
				// Open is started on the tween group and the phase moves to Moving, so the next
				// frames wait for IsOpening to clear.
				m_Elapse = 0.0f;
				
				// 閉じる
				m_OpenClose.Open(m_OpenTweenGroupId);
				m_Phase = Phase.Moving;
			}
			
			break;
		}
	}
	
	// benner.
	UISprite m_Bannar;
	
	// subBenner.
	UISprite m_SubBanner;
	
	// 開くビュー.
	appUiOpenCloseController m_OpenClose;
	
	// 開くグループId.
	int m_OpenTweenGroupId;
	
	//今回だけ表示するのか
	bool m_IsSingle = false;
	
	//================================================================.
	// ---- Private Function ----
	//================================================================.
	
	// UIAtlasContainerをストリングの配列から検索して返す.
	appUIAtlasContainer.TexInfo GetTexInfoFromString(string asset, string spriteName) {
		// Returns the atlas info only when the atlas is loaded and actually holds the named
		// sprite; otherwise null.
		appUIAtlasContainer.TexInfo ret = appUIAtlasContainer.instance.GetTexInfo(asset);
		if(ret != null && ret.atlas != null && ret.atlas.GetSprite(spriteName) != null) {
			return ret;
		}
		return null;
	}
	
	/// <summary>
	/// Tries each asset name in order and returns the first atlas that holds the sprite; null for a
	/// null, empty or non-matching array.
	/// </summary>
	appUIAtlasContainer.TexInfo GetTexInfoFromArray(string[] assets, string spriteName) {
		if(assets == null || assets.Length == 0) {
			return null;
		}
		appUIAtlasContainer.TexInfo ret = null;
		for(int i = 0, length = assets.Length; i < length; ++i) {
			ret = GetTexInfoFromString(assets[i], spriteName);
			if(ret != null) {
				return ret;
			}
		}
		return null;
	}
	
	//----------------------------------------------------------------.
	// バナー変更
	void UpdateBanner()
	{
		int idx = m_Idx;
		
		// An empty table hides the root and nulls it, which stops Update and makes later
		// UpdateBanner calls change nothing on screen.
		if( m_ParamTbl==null || m_ParamTbl.Length==0 ){
			m_ParamNum = 0;
			if( m_RootObj != null ){	m_RootObj.SetActive( false ); }
			m_RootObj = null;
			return;
		}
			
		if( m_ParamTbl==null || m_ParamTbl.Length==0 )
		{
			appDebugMenu.LogWarning("BannerController >> m_ParamTbl invalid UpdateBanner");
			return;
		}
		
		// An out-of-range index, such as -1 before Initialize, leaves the display untouched.
		if( idx<0 || m_ParamTbl.Length<=idx ){ return; }
		
		if( m_Bannar != null )
		{
			bool isActive = false;
			appNetworkElement.DataBanner param = m_ParamTbl[idx];

			// ロードしているアトラスからTexInfoを取る
			appUIAtlasContainer.TexInfo texInfo = GetTexInfoFromString(param.asset, param.banner);
			// Gacha entries keep their sprites in the gachaAsset atlases, so those are searched
			// when asset does not hold the banner.
			if(texInfo == null) {
				//なかったらガチャの配列から探す
				texInfo = GetTexInfoFromArray(param.gachaAsset, param.banner);
			}
			if(texInfo != null) {
				if( texInfo.atlas.GetSprite( param.banner )!=null ){
					m_Bannar.atlas			= texInfo.atlas;
					// クリップ計算に変化がないとNGUIの更新はないので.
					// 介入してダミーの変更を差し込む.
					if( m_Bannar.spriteName==param.banner ){ m_Bannar.spriteName = "tmp"; }
					m_Bannar.spriteName		= param.banner;
					m_Bannar.MarkAsChanged();
					// Depth is set to 1 each time the sprite is applied.
					m_Bannar.depth			= 1;
					isActive				= true;
					
					// Snapping runs only when enableSpriteSnap was turned on.
					if( m_EnableSpriteSnap ){
						_SetBannerSnap();
					}
				}
				else{
					// Logged only when the atlas lacks the sprite; isActive stays false, so the
					// root is hidden below.
					appDebugMenu.LogError("アトラスにスプライトがない >> "+param.asset + " > "+param.banner );
				}
			}

			// 開催日時を更新
			_SetEventDistance(ref param);

			// 非アクティブにしておく
			if(m_RootObj != null) {
				// The root is shown only when a sprite was applied; a banner whose atlas is not
				// loaded leaves it hidden.
				m_RootObj.SetActive(isActive);
			}
		}
		
		//サブイメージ
		if( isSingle == false && m_SubBanner != null )
		{
			// ひとつ先の表示
			int subIdx = ( idx + 1 ) % m_ParamNum;
			// The sub banner previews the next entry: with 3 entries and idx 2, subIdx is (2+1)%3
			// = 0.
			appNetworkElement.DataBanner param = m_ParamTbl[subIdx];
			// The sub banner looks only at asset, not gachaAsset, and is left unchanged when that
			// atlas is not loaded.
			if(!string.IsNullOrEmpty(param.asset)) {
				appUIAtlasContainer.TexInfo texInfo = appUIAtlasContainer.instance.GetTexInfo(param.asset);
				if(texInfo != null) {
					m_SubBanner.atlas		= texInfo.atlas;
					if( m_SubBanner.spriteName==param.banner ){ m_SubBanner.spriteName = "tmp"; }
					m_SubBanner.spriteName	= param.banner;
					m_SubBanner.MarkAsChanged();
					
					if( m_EnableSpriteSnap ){
						NGUIUtil.Snap( m_SubBanner );
					}
				}
			}
		}
	}

	//----------------------------------------------------------------.
	// イベント開催日時を更新
	void _SetEventDistance(ref appNetworkElement.DataBanner param) {
		if(m_AdventRootObj != null) {
			bool isActive = false;
			// Only eventQuest entries turn the advent object on; every other entry hides it.
			if(param.move_dest == appBannerController.MoveDest.eventQuest) {
				// 日付と時間が同じか比較する
				System.DateTime startDate = appNetworkElement.ConvServerTimeToDateTime(param.start_at);
				System.DateTime endDate = appNetworkElement.ConvServerTimeToDateTime(param.end_at);
				bool isDateDiff = false;
				// Only the day-of-month field is compared: a start on the 3rd and an end on the
				// 4th gives the date-range text, and both on the 3rd gives the time-only text.
				if(startDate.Day != endDate.Day) {
					isDateDiff = true;
				}

				// 開催日時を更新
				if(m_AdventPeriodLabel != null) {
					string dateString = string.Empty;

					// Both branches build "label：start～end" and differ only in the message key and
					// the formatter used.
					if(isDateDiff) {
						// 日付が違う場合は日時の表示をする
						dateString = appMessageParam.GetString(appMessageParam.Category.UI, "Quest", "Advent", "period");
						dateString += "：";
						dateString += appUIUtil.ConvDateStringMonthTimeSla(param.start_at);		
						dateString += "～";
						dateString += appUIUtil.ConvDateStringMonthTimeSla(param.end_at);		
					}
					else {
						// 日付が同じ場合は時間のみ表示
						dateString = appMessageParam.GetString(appMessageParam.Category.UI, "Quest", "Advent", "time");
						dateString += "：";
						dateString += appUIUtil.ConvDateStringTime(param.start_at);		
						dateString += "～";
						dateString += appUIUtil.ConvDateStringTime(param.end_at);		
					}

					m_AdventPeriodLabel.text = dateString;	
				}
				// アドベントを表示
				isActive = true;
			}
			// Runs for every entry once the advent object exists, so it is switched off whenever a
			// non-event banner is shown.
			m_AdventRootObj.SetActive(isActive);
		}
	}

	//----------------------------------------------------------------.
	// スナップ設定
	void _SetBannerSnap() {
		// aspectRatio固定する既存指定をまず解除して寸法を縮める.
		m_Bannar.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		// With aspect freed, the snap can change width and height on their own.
		NGUIUtil.Snap( m_Bannar );
		if( m_ClipPanel != null ){
			// クリップ位置がピクセルにスナップされていない場合はここで解消する.
			// （初回にマイナス位置から出る事象がつらいので事前にしておく.
			Vector4 clip = m_ClipPanel.baseClipRegion;
			// The clip width is made to match the snapped banner width.
			clip.z = m_Bannar.width;
			// 縦は余白を減らしたり・・はしない・・.
			if( clip.w<m_Bannar.height ){
				// When the clip is shorter, for example clip.w 200 against a banner height of 240,
				// the height is cut to 200 and the aspect ratio is locked on height, so the width
				// follows.
				m_Bannar.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
				m_Bannar.height = (int)clip.w;
			}
			m_ClipPanel.baseClipRegion = clip;
			// These two lines leave clipOffset at its old value while assigning it through its
			// setter twice.
			m_ClipPanel.clipOffset += Vector2.one;
			m_ClipPanel.clipOffset -= Vector2.one;
		}
		// Keeps the tap area the same size as the snapped banner.
		if( m_TouchCollider != null ){
			// 必要ならタッチコライダーのサイズも更新.
			m_TouchCollider.size = new Vector2( m_Bannar.width,  m_Bannar.height );
		}
	}
	
	//----------------------------------------------------------------.
	// 現在表示中のパラメータの遷移先名を取得する.
	public MoveDest GetCurrentParamMoveDest()
	{
		// Indexes with m_Idx directly, so it relies on Initialize or SetParam having set a valid
		// index.
		if( m_ParamTbl!=null && m_ParamTbl.Length>0 )
		{
			return m_ParamTbl[m_Idx].move_dest;
		}
		return MoveDest.None;
	}
	// 現在表示中のパラメータを取得する.
	public appNetworkElement.DataBanner GetCurrentParam()
	{
		if( m_ParamTbl != null && m_ParamTbl.Length > 0 )
		{
			return m_ParamTbl[ m_Idx ];
		}

		// With no table, a newly constructed DataBanner is returned instead of null.
		return new appNetworkElement.DataBanner();
	}

	// スナップ有効か.
	bool m_EnableSpriteSnap;
	
	// スナップ有効取得.
	public bool enableSpriteSnap{
		get{ return m_EnableSpriteSnap; }
		set{ m_EnableSpriteSnap = value; }
	}
	
	// 初期化.
	public void Initialize(int tweenGroupId)
	{
		// Sets the index and tween group only; SetParam later resets the index to 0 again.
		m_Idx = 0;
		openTweenGroup = tweenGroupId;
	}
	
	// スプライトを切れ目なくピクセルスナップを有効にする.
	UIPanel m_ClipPanel;
	BoxCollider2D m_TouchCollider;

	//ロードしているアトラス名
	List<string> m_LoadAtlasNames = new List<string>();

	// アドベントクエスト.
	GameObject m_AdventRootObj;
	UILabel m_AdventPeriodLabel;

	// スプライト情報の変更を通知する.
	bool m_UpdateSprite = false;


	//================================================================.
	// Alignment.
	//================================================================.
	
	//----------------------------------------------------------------.
	// パラメータセット.
	public void SetParam(appNetworkElement.DataBanner.DispId dispId)
	{
		// Each screen takes its own table. Every case filters with DeleteInvalidParam, and Friend,
		// Shop and Quest also reorder it by the player's state.
		switch( dispId )
		{
		case appNetworkElement.DataBanner.DispId.Friend:
			m_ParamTbl	= appBannerParam.friendDatas;
			DeleteInvalidParam();
			AlignFriendParam();
			break;
		case appNetworkElement.DataBanner.DispId.Home:
			m_ParamTbl	= appBannerParam.homeDatas;
			DeleteInvalidParam();
			break;
		case appNetworkElement.DataBanner.DispId.Shop:
			m_ParamTbl	= appBannerParam.shopDatas;
			DeleteInvalidParam();
			AlignShopParam();
			break;
		case appNetworkElement.DataBanner.DispId.Gacha:
			m_ParamTbl	= appBannerParam.gachaDatas;
			DeleteInvalidParam();
			break;
		case appNetworkElement.DataBanner.DispId.Quest:
			// The quest table is built from the event data through SortQuestBanner instead of
			// being read directly.
			m_ParamTbl	= appBannerParam.SortQuestBanner(appEventParam.eventDatas);
			DeleteInvalidParam();
			AlignQuestParam();
			break;
		}
		
		// The index and count are reset for every call; a dispId with no case keeps the previously
		// set table.
		m_Idx = 0;
		m_ParamNum = 0;
		if( m_ParamTbl == null || m_ParamTbl.Length == 0 ){
			return;
		}
		else{
			m_ParamNum = m_ParamTbl.Length;
		}
	}
	
	//----------------------------------------------------------------.
	// 条件に合わないバナーパラメータの確認と削除（API処理稼働のため時限的）.
	void DeleteInvalidParam()
	{
		// Keeps only entries whose isValid is true, keeping their order.
		if( m_ParamTbl != null && m_ParamTbl.Length > 0 )
		{
			List<appNetworkElement.DataBanner> tempList = new List<appNetworkElement.DataBanner>();

			foreach( appNetworkElement.DataBanner param in m_ParamTbl ){

				// バナーパラメータの状態整合性
				if( param.isValid ){
					tempList.Add( param );
				}
			}
			
			// パラメータ更新
			if( tempList.Count > 0 ){
				m_ParamTbl = tempList.ToArray();
			}
			else{
				// When every entry is invalid the table becomes null, which UpdateBanner treats as
				// empty and hides the root.
				m_ParamTbl = null;
			}
		}
	}
	
	//----------------------------------------------------------------.
	// フレンド画面用の整列
	void AlignFriendParam()
	{
		if( m_ParamTbl==null || m_ParamTbl.Length<=1 ){ return; }
		
		// フレンド画面用条件でパラメータを整列する.
		List<appNetworkElement.DataBanner>	tempParam	= new List<appNetworkElement.DataBanner>();
		// Read once before the loop, so every entry is judged against the same value.
		bool isMaxFirstFriend = appPlayerPrefs.playerData.isMaxFirstFriend;	// 初フレンド特典受け取り済みか.
		int i;
		for( i=0; i<m_ParamTbl.Length; i++ )
		{
			appNetworkElement.DataBanner param = m_ParamTbl[i];

			// 全体の表示条件.
			if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.FirstFriendBonusComplete )
			{
				// 抑制条件.
				if( !isMaxFirstFriend ){
					// 未取得の場合は抑制する.
					param.base_priority = 0;
				}
			}
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.FirstFriendBonusInComplete )
			{
				// 抑制条件.
				if( isMaxFirstFriend ){
					// 取得済みの場合は抑制する.
					param.base_priority = 0;
				}
			}
			// ランクでバナー抑制.
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.Beginner )
			{
				// Beginner banners drop to priority 0 for players whose rank is above 8.
				if( appPlayerPrefs.playerData.rank > 8 ){
					// 8ランク以上のとき.
					param.base_priority = 0;
				}
			}
			
			// 残ったら加える.
			tempParam.Add( param );
		}
		
		// 優先順で降順.
		tempParam.Sort(delegate(appNetworkElement.DataBanner a, appNetworkElement.DataBanner b) {
			// Subtracting the priorities sorts them high to low. List.Sort is not stable, so the
			// order among equal priorities is not kept; AlignSamePriorityRandom then shuffles the
			// top.
			return b.base_priority - a.base_priority;
		});
		
		// パラメータテーブルを更新.
		m_ParamTbl = tempParam.ToArray();
		
		// 同着ランダムテーブルを整列.
		AlignSamePriorityRandom();
		
		// 足りない場合はガチャを補完.
		CheckInclueGachaParam();
	}
	
	//----------------------------------------------------------------.
	// ショップ画面用の整列.
	void AlignShopParam()
	{
		if( m_ParamTbl==null || m_ParamTbl.Length<=1 ){ return; }
		
		// ショップ画面用条件でパラメータを整列する.
		List<appNetworkElement.DataBanner>	tempParam	= new List<appNetworkElement.DataBanner>();
		// Read once before the loop; it decides whether the FreeOrbCanGet or the FreeOrbCantGet
		// banners are suppressed.
		bool isEarnShopFreeOrb = appPlayerPrefs.IsExistBegginerBonusData();	// オーブ受け取り可能か.
		int i;
		for( i=0; i<m_ParamTbl.Length; i++ )
		{
			appNetworkElement.DataBanner param = m_ParamTbl[i];
			
			// 全体の表示条件.
			if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.FreeOrbCanGet )
			{
				// 抑制条件.
				if( !isEarnShopFreeOrb ){
					// 未獲得の場合は抑制する.
					param.base_priority = 0;
				}
			}
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.FreeOrbCantGet )
			{
				// 抑制条件.
				if( isEarnShopFreeOrb ){
					// 獲得可能の場合は抑制する.
					param.base_priority = 0;
				}
			}
			// ランクでバナー抑制.
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.Beginner )
			{
				if( appPlayerPrefs.playerData.rank > 8 ){
					// 8ランク以上のとき.
					param.base_priority = 0;
				}
			}
			
			// 残ったら加える.
			tempParam.Add( param );
		}
		
		// 優先順で降順.
		tempParam.Sort(delegate(appNetworkElement.DataBanner a, appNetworkElement.DataBanner b) {
			return b.base_priority - a.base_priority;
		});
		
		// パラメータテーブルを更新.
		m_ParamTbl = tempParam.ToArray();

		// 同着ランダムテーブルを整列.
		AlignSamePriorityRandom();

		// Gacha entries get their asset list and banner name from the active gacha lineup.
		CheckInclueGachaParam();
	}
	
	//----------------------------------------------------------------.
	// クエスト画面用の整列.
	void AlignQuestParam()
	{
		if( m_ParamTbl==null || m_ParamTbl.Length<=1 ){ return; }
		
		// クエスト画面用条件でパラメータを整列する.
		List<appNetworkElement.DataBanner>	tempParam	= new List<appNetworkElement.DataBanner>();
		// Read once before the loop: the Adhoc pair and the QuestRemain/QuestAllClear pair are
		// each suppressed opposite ways by these two flags.
		bool isOpenAdhoc = appPlayerPrefs.playerData.isMaxAdhocBonus;	// アドホック特典受け取り済みか.
		bool isClearNormalQuest = appEventParam.IsClearAllNormalQuest();// メインクエストを全クリア済みか
		int i;
		for( i=0; i<m_ParamTbl.Length; i++ )
		{
			appNetworkElement.DataBanner param = m_ParamTbl[i];
			
			// 全体の表示条件.
			if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.EventQuest )
			{
			}
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.AdhocEnable )
			{
				// 抑制条件.
				if( isOpenAdhoc ){
					// 既に取得済みの場合は抑制する.
					param.base_priority = 0;
				}
			}
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.AdhocDisable )
			{
				// 抑制条件.
				if( !isOpenAdhoc ){
					// 未取得の場合は抑制する.
					param.base_priority = 0;
				}
			}
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.QuestRemain )
			{
				// 抑制条件.
				if( isClearNormalQuest ){
					// 全マップクリア済み→取得済みの場合は抑制する.
					param.base_priority = 0;
				}
			}
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.QuestAllClear )
			{
				// 抑制条件.
				if( !isClearNormalQuest ){
					// 全マップ未クリアの場合は抑制する.
					param.base_priority = 0;
				}
			}
			// ランクでバナー抑制.
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.Beginner )
			{
				// Beginner banners drop to priority 0 for players whose rank is above 8.
				if( appPlayerPrefs.playerData.rank > 8 ){
					// 8ランク以上のとき.
					param.base_priority = 0;
				}
			}
			else if( param.disp_cond == appNetworkElement.DataBanner.DispCondition.BeginnerMulti )
			{
				// マルチクエストバナー抑制.
				// ビギナー解除済みの場合は抑制する.
				// マルチアルバムイベント終了済みの場合は抑制する.
				if( appPlayerPrefs.playerData.rank > 8 || appPlayerPrefs.GetTicketNum( 65000200 ) <= 0) {
					// Suppressed when the rank is above 8 or when the ticket count checked above
					// is zero or less.
					param.base_priority = 0;
				}
			}

			// 残ったら加える.
			tempParam.Add( param );
		}

		// 優先順で降順.
		tempParam.Sort(delegate(appNetworkElement.DataBanner a, appNetworkElement.DataBanner b) {
			// Same high-to-low comparator as the other screens; suppressed entries with priority 0
			// end up at the back.
			return b.base_priority - a.base_priority;
		});
		
		// パラメータテーブルを更新.
		m_ParamTbl = tempParam.ToArray();

		// 同着ランダムテーブルを整列.
		AlignSamePriorityRandom();

		// 足りない場合はガチャを補完.
		CheckInclueGachaParam();
	}

	//----------------------------------------------------------------.
	// 同優先度のバナー順をランダム化する.
	void AlignSamePriorityRandom()
	{
		if( m_ParamTbl == null || m_ParamTbl.Length <= 1 ){
			return;
		}

		// 先頭から同優先度の数を数える.
		int firstprior = m_ParamTbl[0].base_priority;
		// A top priority of 0 means every entry was suppressed or has no priority, so the order is
		// left as it is.
		if( firstprior == 0 ){
			appDebugMenu.LogError("整理済バナーパラメータの先頭プライオリティが0 >> " + m_ParamTbl[0].id + " ( " + m_ParamTbl[0].banner + " )" );
			return;
		}
		int num = 1;
		// Counts every entry that shares the top priority; after the descending sort these form
		// one block at the front.
		for( int i = 1 ; i < m_ParamTbl.Length ; ++i ){
			int prior = m_ParamTbl[i].base_priority;
			if( prior == firstprior ){
				++num;
			}
		}
		if( num <= 1 ){
			// 同優先度が1つ以下ならランダム化しない.
			return;
		}

		// ランダム値で入替え.
		int selectidx = UnityEngine.Random.Range(0,1000) % num;
		// Only the front slot is randomized: with num 3, Range(0,1000)%3 picks 0..2, and a
		// non-zero pick swaps that entry into slot 0.
		if( selectidx != 0 ){
			appNetworkElement.DataBanner tmpparam = m_ParamTbl[0];
			m_ParamTbl[0] = m_ParamTbl[selectidx];
			m_ParamTbl[selectidx] = tmpparam;
		}
	}
	
	//----------------------------------------------------------------.
	// 足りない場合にガチャを含める.
	void CheckInclueGachaParam()
	{
		// Called from the Friend, Shop and Quest alignment only, so Home and Gacha entries keep
		// whatever gachaAsset they arrived with.
		if( m_ParamTbl == null || m_ParamTbl.Length == 0 ) return;
		for(int i = 0; i < m_ParamTbl.Length; ++i) {
			if( m_ParamTbl[i].disp_cond == appNetworkElement.DataBanner.DispCondition.GachaMoney )
			{
				// Only the first active lineup is used; its assets feed RequestLoad and its first
				// banner name replaces the entry's banner.
				appNetworkElement.DataGachaLineup[] lineup = appPlayerPrefs.GetActiveMoneyGachaLineup();
				if(lineup != null && lineup.Length > 0) {
					m_ParamTbl[i].gachaAsset = lineup[0].assets;
					if(lineup[0].banners != null && lineup[0].banners.Length > 0) {
						m_ParamTbl[i].banner = lineup[0].banners[0];
					}
				}
			}
			else if(m_ParamTbl[i].disp_cond == appNetworkElement.DataBanner.DispCondition.GachaFriend) {
				//フレンドガチャ
				appNetworkElement.DataGachaLineup[] lineup = appPlayerPrefs.GetActiveFriendGachaLineup();
				if(lineup != null && lineup.Length > 0) {
					m_ParamTbl[i].gachaAsset = lineup[0].assets;
					if(lineup[0].banners != null && lineup[0].banners.Length > 0) {
						m_ParamTbl[i].banner = lineup[0].banners[0];
					}
				}
			}
		}
	}



	//================================================================.
	// Tap check.
	//================================================================.

	//----------------------------------------------------------------.
	// タッチされているか.
	public void IsPushed()
	{
		// An index that is -1 or past the end makes a tap do nothing.
		if( m_Idx < 0 || m_ParamTbl.Length <= m_Idx ){
			return;
		}

		// 先のフェーズ送り/SEUで共通イベント使っている.

		switch( m_ParamTbl[m_Idx].move_dest )
		{
		case appBannerController.MoveDest.home:			// ホーム.
			if( appCommonMenuView.instance != null ){
				appCommonMenuView.instance.ChangeToHome();
			}
			break;
		case appBannerController.MoveDest.shop:			// ショップ.
			if( appCommonMenuView.instance != null ){
				appCommonMenuView.instance.ChangeToShop();
			}
			break;
		case appBannerController.MoveDest.quest:			// クエスト.
			if( appHomeParams.mainView != null ){
				appHomeParams.mainView.ChangeToQuest();
			}
			break;
		case appBannerController.MoveDest.mission:		// ミッション.
			// Mission entries respond to a tap with no action.
			break;
		case appBannerController.MoveDest.friend:		// フレンド.
			if( appCommonMenuView.instance != null ){
				appCommonMenuView.instance.ChangeToFriend();
			}
			break;
		case appBannerController.MoveDest.gacha:		// ガチャ.
			if( appCommonMenuView.instance != null ){
				appCommonMenuView.instance.ChangetoGacha();
			}
			break;
		case appBannerController.MoveDest.buyOrb:		// オーブ購入.

			// ショップ > オーブ.
			if( appCommonMenuView.instance != null ){
				appCommonMenuView.instance.ChangeToShop();
				// The input is queued after the screen change; the numbers passed are read by the
				// target screen.
				appHomeParams.Instance.EnqueueInput( "shopTop", 0 );
			}
			break;
		case appBannerController.MoveDest.friendInvent:	// フレンド招待.

			// フレンド > 招待.
			if( appCommonMenuView.instance != null ){
				appCommonMenuView.instance.ChangeToFriend();
				appHomeParams.Instance.EnqueueInput( "friendTop", 0 );
			}
			break;
		case appBannerController.MoveDest.firstFriend:	// 初フレンド特典.

			// フレンド > フレンド特典.
			if( appCommonMenuView.instance != null ){
				appCommonMenuView.instance.ChangeToFriend();
				appHomeParams.Instance.EnqueueInput( "friendTop", 5 );
			}
			break;
		case appBannerController.MoveDest.latestQuest:	// 最新クエストに行く.
			if( appHomeParams.mainView != null ){
				appHomeParams.mainView.ChangeToQuest();
				appHomeParams.Instance.EnqueueInput( "questTop", 1, string.Empty, appEventParam.GetLatestQuestId() );
			}
			break;
		case appBannerController.MoveDest.eventQuest:		// イベントクエストに行く.
			if(appHomeParams.mainView != null){
				// Event quests queue inputs carrying the entry's val1 and val2 for the quest top
				// and quest list before switching to the quest screen.
				appHomeParams.Instance.EnqueueInput("questTop", 2, m_ParamTbl[m_Idx].val1,  m_ParamTbl[m_Idx].val2);
				appHomeParams.Instance.EnqueueInput("questList", 1, m_ParamTbl[m_Idx].val1,  m_ParamTbl[m_Idx].val2);
				appHomeParams.mainView.ChangeToQuest();
			}
			break;
		}
	}
}

/*
 * Drops bonus items during battle from two meters kept in static fields: hate, which grows from
 * high damage, damage taken and low life, and excite, which grows each time OnAttack is set. Game
 * code reports events through the static setters. Update then refreshes the area, feeds the
 * meters, and when a meter reaches its area maximum picks a heart or power-up by weight and resets
 * that meter. Update does nothing until Initialize loads area info. Because the state is static, a
 * new instance clears the meters and area data shared by all of them.
 */
using UnityEngine;
using System;
using ObjExtends;
[AddComponentMenu("Scripts/Application/FlexibleDroper/appFlexibleDroper")]
public class appFlexibleDroper
{
	private appTeam m_Team;

	/// <summary>
	/// Shared by all instances; Hate and Excite read the current area's entry, so they throw while
	/// this is null.
	/// </summary>
	private static appStageSetting.AreaInfo[] m_AreaInfo;
	private static int m_AreaIndex = 0;
	public static appStageSetting.ParamIngameDropHate Hate {
		get { return m_AreaInfo[m_AreaIndex].ingameDropHate; }
	}
	public static appStageSetting.ParamIngameDropExcite Excite {
		get { return m_AreaInfo[m_AreaIndex].ingameDropExcite; }
	}

	//-----------------------------.
	/// ドロップ用状態フラグ.
	private bool m_LifeLow = false;
	private static int m_DropHate = 0;
	private static int m_ExcitePoint = 0;

	/// <summary>
	/// Starts at 0, so Setup runs only when the area index differs from the last one seen.
	/// </summary>
	private int m_PrevAreaIndex = 0;

	private static bool m_OnDamage = false;
	private static bool m_HighDamage = false;
	private static Vector3 m_OnAttackPos;

	public bool IsHateDrop 
	{
		// A drop is due once the meter reaches the area's maximum.
		get{ return m_DropHate >= Hate.HateMax; }
	}
	public bool IsExcite
	{
		get{ return m_ExcitePoint >= Excite.ExciteMax; }
	}

	public static bool OnDamage{get{return m_OnDamage;} set{ m_OnDamage = value; }}
	public static float Damage{
		set{
			// HighDamage is in ten-thousandths of max life: 2000 with max life 500 flags damage
			// above 100. The flag is only set here; CheckHate clears it.
			if(value > appTeamManager.localPlayer.GetLifeMax() * (Hate.HighDamage / 10000f))
				m_HighDamage = true;
		}
	}
	public static bool OnAttack {
		// The assigned value is ignored; each assignment adds a random integer from Min up to but
		// not including Max.
		set { m_ExcitePoint += UnityEngine.Random.Range(Excite.ExciteUpOnDamageMin, Excite.ExciteUpOnDamageMax); }
	}
	public static Vector3 OnAttackPos { set{ m_OnAttackPos = value; } }

	/// 低体力状態のヘイト加算はエリアにつき1回限り.
	private bool m_LifeLowFirst = true;

	//-----------------------------.

	public appFlexibleDroper(appTeam team)
	{
		// Clearing the static area info makes Update return early until Initialize runs.
		m_Team = team;
		m_AreaIndex = 0;
		m_AreaInfo = null;

		m_ExcitePoint = 0;
		m_DropHate = 0;
	}

	//-----------------------------.
	//戦闘開始.
	public void Initialize()
	{
		m_AreaIndex = 0;
		// Area parameters for this battle come from the team's stage setting.
		m_AreaInfo = m_Team.stageSetting.GetAreaInfos ();
	}

	//戦闘終了.
	public void Release()
	{
	}

	//-----------------------------.
	//更新.
	public void Update()
	{
		// エリア情報が存在しないなら処理しない.（ステージ設定上必要ない場合など）
		if (m_AreaInfo == null) {
			return;
		}

		if (m_Team == null) {
			return;
		}

		appStageSetting stageSetting = m_Team.stageSetting;
		if (stageSetting == null) {
			return;
		}

		if (appStageSetting.IsLocalAreaLoad()) {
			return;
		}

		// ボス撃破後は動作しない
		appCharaElement boss = stageSetting.GetBossElementCurrent();
		if (boss != null && boss.isDead) {
			return;
		}

		// 参照を最新に更新.
		m_AreaIndex = stageSetting.GetCurrentAreaIndex ();

		// Entering a new area resets the once-per-area low-life hate.
		if (m_PrevAreaIndex != m_AreaIndex) {
			//エリアを跨いだ初回の初期化.
			Setup();
			m_PrevAreaIndex = m_AreaIndex;
		}

		//ドロップ用状態の監視.
		CheckSituation();

		//ヘイト（敵対心）の加算.
		CheckHate();

		if( IsHateDrop )
		{
			// Weights come from the area's hate parameters; 0 is a heart and 1 to 3 are power-up
			// levels.
			sysProbSelector<int> selector = new sysProbSelector<int>( delegate ( int p1, int p2 ){ return p1==p2;} );
			selector.Initialize();
			selector.Add( 0, Hate.HeartDropWeight );  // ハート.
			selector.Add( 1, Hate.Pow1DropWeight   );  // パワーアップアイテムLv1.
			selector.Add( 2, Hate.Pow2DropWeight   );  // パワーアップアイテムLv2.
			selector.Add( 3, Hate.Pow3DropWeight   );  // パワーアップアイテムLv3.
			switch( selector.Select() )
			{
			case 0: CreateHeart( m_OnAttackPos ); break;
			case 1: CreatePowerUp( 1, m_OnAttackPos ); break;
			case 2: CreatePowerUp( 2, m_OnAttackPos ); break;
			case 3: CreatePowerUp( 3, m_OnAttackPos ); break;
			}
			// Both meters can trigger a drop in the same Update.
			m_DropHate = 0;

		}
		if( IsExcite )
		{
			sysProbSelector<int> selector = new sysProbSelector<int>( delegate ( int p1, int p2 ){ return p1==p2;} );
			selector.Initialize();
			selector.Add( 0, Excite.HeartDropWeight );  // ハート.
			selector.Add( 1, Excite.Pow1DropWeight   );  // パワーアップアイテムLv1.
			selector.Add( 2, Excite.Pow2DropWeight   );  // パワーアップアイテムLv2.
			selector.Add( 3, Excite.Pow3DropWeight   );  // パワーアップアイテムLv3.

			// ドロップ発生位置を先頭の味方キャラの位置に変更.
			Vector3 basePos = appTeamManager.localPlayer.GetObjectMostRight().GetPos();
			switch( selector.Select() )
			{
			case 0: CreateHeart( basePos ); break;
			case 1: CreatePowerUp( 1, basePos ); break;
			case 2: CreatePowerUp( 2, basePos ); break;
			case 3: CreatePowerUp( 3, basePos ); break;
			}
			m_ExcitePoint = 0;
		}
	}

	//-----------------------------.
	//エリアを跨いだ初回の初期化.
	public void Setup()
	{
		m_LifeLowFirst = true;
		m_LifeLow = false;
	}
	//-----------------------------.
	//ドロップ用状態の監視.
	public void CheckSituation()
	{
		float nowLife = appTeamManager.localPlayer.GetLife();
		// LifeLowRate is a percentage: 30 with max life 1000 marks life below 300 as low.
		float lowLife = Hate.LifeLowRate / 100.0f * appTeamManager.localPlayer.GetLifeMax();

		//LifeLowRateで指定した体力を下回ったら低体力状態.
		if( nowLife < lowLife )
		{
			m_LifeLow = true;
		}
	}

	//-----------------------------.
	//ヘイト（敵対心）の加算.
	public void CheckHate()
	{
		// Each source adds a random amount once and clears its flag; low life adds only once per
		// area because of m_LifeLowFirst.
		if( m_HighDamage )
		{
			m_DropHate += UnityEngine.Random.Range( Hate.HateUpDamageHighMin, Hate.HateUpDamageHighMax );
			m_HighDamage = false;
		}
		if( m_OnDamage )
		{
			m_DropHate += UnityEngine.Random.Range( Hate.HateUpOnDamageMin, Hate.HateUpOnDamageMax );
			m_OnDamage = false;
		}
		if( m_LifeLow && m_LifeLowFirst )
		{
			m_DropHate += UnityEngine.Random.Range( Hate.HateUpLifeLowMin, Hate.HateUpLifeLowMax );
			m_LifeLow = false;
			m_LifeLowFirst = false;
		}
	}
	//-----------------------------.
	//パワーアップアイテムのドロップ.
	//
	// [引数]
	//	level: 何処のレベルの攻撃力を上げるか 1,2,3.
	//	pos:   ドロップ位置.
	//.
	public void CreatePowerUp(int level, Vector3 pos)
	{
		if (m_Team == null) {
			return;
		}

		//アイテムを生成してないようしゃーっと抜ける.
		if (appItemController.instance == null) {
			return;
		}

		// Keys 1, 3, 5, 6 and 7 are row indexes into itemIDList, so rows 0, 2 and 4 are never
		// picked.
		sysProbSelector<int> selector = new sysProbSelector<int>( delegate ( int p1, int p2 ){ return p1==p2;} );
		selector.Initialize();
		selector.Add( 1, Hate.PowerupSword );	//剣.
		selector.Add( 3, Hate.PowerupLance  );	//槍.
		selector.Add( 5, Hate.PowerupMagic  );	//杖.
		selector.Add( 6, Hate.PowerupBow    );	//弓.
		selector.Add( 7, Hate.PowerupShot   );	//鉄砲.
		int selectedType = selector.Select();

		//種類と強さ毎のItemID.
		//※レベルには存在しないが空文字とolの値は揃える.
		string [,] itemIDList = new string[,]{
			{"",            "",            ""},
			{"43110101", "43110102", "43110103"},			// 剣.
			{ "",            "",            ""},
			{"43110301", "43110302", "43110303"},			// 槍.
			{ "",            "",            ""},
			{"43110501", "43110502", "43110503"},			// 杖.
			{"43110601", "43110602", "43110603"},			// 弓.
			{"43110701", "43110702", "43110703"}			// 鉄砲.
		};

		// Level 1 to 3 maps to columns 0 to 2; any other level throws an index error.
		string itemID = itemIDList[selectedType, level-1];

		if (itemID != "")
		{
			Vector3 targetPos = pos;

			// 決められた範囲の間でドロップさせる.
			// ランダムで決める.
			UnityEngine.Rect rangeRect = appItemController.instance.GetCreateRangeRect();
			// X and Y are replaced by random points within the item controller's range, so only Z
			// comes from pos.
			targetPos.x = UnityEngine.Random.Range( rangeRect.xMin, rangeRect.xMax );

			targetPos.y = UnityEngine.Random.Range( rangeRect.yMin, rangeRect.yMax );

			//アイテムを生成指示.
			appItemController.instance.CreateItem(itemID, targetPos, Vector3.zero);
		}
	}

	//-----------------------------.
	//ハートのドロップ.
	//
	// [引数]
	//	pos:   ドロップ位置.
	//.
	public void CreateHeart(Vector3 pos)
	{
		if (m_Team == null) {
			return;
		}
		
		//アイテムを生成してないようしゃーっと抜ける.
		if (appItemController.instance == null) {
			return;
		}

		// Fixed item ID, so the non-empty check below always passes.
		string itemID = "43100102";

		if (itemID != string.Empty)
		{
			Vector3 targetPos = pos;

			// 決められた範囲の間でドロップさせる.
			// ランダムで決める.
			UnityEngine.Rect rangeRect = appItemController.instance.GetCreateRangeRect();
			targetPos.x = UnityEngine.Random.Range( rangeRect.xMin, rangeRect.xMax );
			
			targetPos.y = UnityEngine.Random.Range( rangeRect.yMin, rangeRect.yMax );

			//アイテムを生成指示.
			appItemController.instance.CreateItem(itemID, targetPos, Vector3.zero);
		}
	}
}

/*
 * Builds and runs the gambit conditions: each Type member picks a concrete subclass from
 * CONDITION_CLASS, and CreateCondition instantiates it by reflection and calls Initialize, so
 * every condition knows its owning gambit, that gambit's element and its own Type. Subclasses
 * override enabled to evaluate the condition live, and they override the SetValue* methods that
 * match the value they store. Each subclass's Encode calls base first, so "type" always comes
 * before the subclass's own fields. The shared helpers let subclasses find other elements by guid
 * or index through the owner's element, measure horizontal distance to the current area's edges,
 * and locate the boss that a condition should watch.
 */
using System.Collections.Generic;

//! ギミックの条件情報
public class appGambitCondition
{
	//! 条件タイプ
	public enum Type
	{
		/// <summary>
		/// CreateCondition indexes CONDITION_CLASS by the member's integer value, so member order
		/// must match row order exactly (NONE is row 0, SEC is row 1, and so on). Inserting a
		/// member means inserting a row at the same position. Encode stores the member's name, so
		/// renaming a member changes the encoded text.
		/// </summary>
		NONE,
		SEC,
		SEC_REPEAT,
		OBJECT_DISPON,
		OBJECT_DISPOFF,
		OBJECT_ATTACK,
		OBJECT_DAMAGE,
		OBJECT_DEAD,
		OBJECT_APPEAR,
		OBJECT_APPEAR_ONEOF,
		OBJECT_LIFE_GREATER,
		OBJECT_LIFE_LESS,
		OBJECT_POS_GREATER,
		OBJECT_POS_LESS,
		OBJECT_POS_HIGHER,
		OBJECT_POS_LOWER,
		OBJECT_ATTACKRANGEIN,
		OBJECT_ATTACKRANGEOUT,
		OBJECT_GROUND,
		OBJECT_AIR,
		OBJECT_STATE_ON,
		OBJECT_STATE_OFF,
		GENERATOR_NUM_LESS,
		GENERATOR_NUM_GREATOR,
		GENERATOR_NUM_MAX,
		PLAYER_POS_GREATER,
		PLAYER_POS_LESS,
		PLAYER_POS_HIGHER,
		PLAYER_POS_LOWER,
		PLAYER_POS_LESS_CAM,
		PLAYER_POS_DIRC_LEFT,
		PLAYER_POS_DIRC_RIGHT,
		PLAYER_EDGE_LEFT_DIST,
		PLAYER_EDGE_RIGHT_DIST,
		PLAYER_EDGE_LEFT_DIST_LESS,
		PLAYER_EDGE_RIGHT_DIST_LESS,
		PLAYER_LIFE_GREATER,
		PLAYER_LIFE_LESS,
		LAUNCHER_LEFT_BULLET,
		EDGE_LEFT_DISTANCE,
		EDGE_RIGHT_DISTANCE,
		OBJECT_ACTION,
		OBJECT_ACTION_END,
		BOSS_BERSERK,
		BOSS_BERSERK_VALUE_MAX,
		PROBABILITY,
		SEC_WHILE,
		EDGE_LEFT_DISTANCE_LESSER,
		EDGE_RIGHT_DISTANCE_LESSER,
		IS_NEUTRAL_ACTION,
		IS_NOT_NEUTRAL_ACTION,
		OBJECT_POS_HIGHER_ABS,
		OBJECT_POS_LOWER_ABS,
		OBJECT_POS_HIGHER_GROUND,
		OBJECT_POS_LOWER_GROUND,
		OBJECT_ANIM,
		BOSS_BATTLE_MODE_CHECK,
		BOSS_BATTLE_MODE_DIFFER,
		SHIELD_NUM_HIGHER,
		SHIELD_NUM_LOWER,
		WORK1,
		WORK2,
		WORK3,
		WORK4,
	};
	
	//! 条件情報データ
	public struct TableInfo
	{
		/// <summary>
		/// The name field holds the editor label, type holds the class CreateCondition
		/// instantiates, and ivalue is passed as 0 in every row of the table.
		/// </summary>
		public TableInfo(string _name, System.Type _type, int _ivalue)
		{
			this.name = _name;
			this.type = _type;
			this.ivalue = _ivalue;
		}	
		
		public string name;
		public System.Type type;
		public int ivalue;
	}			

	/// <summary>
	/// There is one row per Type member, in the same order. Several members share one class, for
	/// example the two display types, the two move modes, the two battle-mode checks and the four
	/// WORK types. A shared class can tell its variant apart only through m_Type, as
	/// BossBattleModeCheck does for BOSS_BATTLE_MODE_DIFFER.
	/// </summary>
	public static TableInfo[] CONDITION_CLASS = new TableInfo[]
	{
		new TableInfo("無し",               typeof(appGambitCondition_None),               0),
		new TableInfo("N秒後",              typeof(appGambitCondition_Timer),              0),
		new TableInfo("N秒間隔",            typeof(appGambitCondition_TimerRepeat),        0),
		new TableInfo("Xが表示中",          typeof(appGambitCondition_ObjectDisp),         0),
		new TableInfo("Xが非表示中",        typeof(appGambitCondition_ObjectDisp),         0),
		new TableInfo("Xが攻撃",            typeof(appGambitCondition_ObjectAttack),       0),
		new TableInfo("Xがダメージ",        typeof(appGambitCondition_ObjectDamage),       0),
		new TableInfo("Xが死亡",            typeof(appGambitCondition_ObjectDead),         0),
		new TableInfo("Xが出現(継続)",      typeof(appGambitCondition_ObjectAppear),       0),
		new TableInfo("Xが出現(一度のみ)",  typeof(appGambitCondition_ObjectAppear),       0),
		new TableInfo("XのライフN以上",     typeof(appGambitCondition_ObjectLifeGreater),  0),
		new TableInfo("XのライフN未満",     typeof(appGambitCondition_ObjectLifeLess),     0),
		new TableInfo("Xとの距離N以上",     typeof(appGambitCondition_ObjectPosGreater),   0),
		new TableInfo("Xとの距離N未満",     typeof(appGambitCondition_ObjectPosLess),      0),
		new TableInfo("Xとの高さN以上",     typeof(appGambitCondition_ObjectPosHigher),    0),
		new TableInfo("Xとの高さN未満",     typeof(appGambitCondition_ObjectPosLower),     0),
		new TableInfo("Xの攻撃範囲に敵がいる",  typeof(appGambitCondition_ObjectAttackRangeIn),  0),
		new TableInfo("Xの攻撃範囲に敵がいない",typeof(appGambitCondition_ObjectAttackRangeOut), 0),
		new TableInfo("Xが地上モード",      typeof(appGambitCondition_ObjectMoveMode),     0),
		new TableInfo("Xが飛行モード",      typeof(appGambitCondition_ObjectMoveMode),     0),
		new TableInfo("XのステータスNがON",    typeof(appGambitCondition_ObjectState),        0),
		new TableInfo("XのステータスNがOFF",   typeof(appGambitCondition_ObjectState),        0),
		new TableInfo("Xジェネレータから出現する敵数N未満", typeof(appGambitCondition_GeneratorNumLess),   0),
		new TableInfo("Xジェネレータから出現する敵数N以上", typeof(appGambitCondition_GeneratorNumGreater), 0),
		new TableInfo("Xジェネレータから出現する敵数最大", typeof(appGambitCondition_GeneratorNumMax),  0),
		new TableInfo("プレイヤーとの距離N以上",  typeof(appGambitCondition_PlayerPosGreater),  0),
		new TableInfo("プレイヤーとの距離N未満",  typeof(appGambitCondition_PlayerPosLess),     0),
		new TableInfo("プレイヤーとの高さの差N以上",   typeof(appGambitCondition_PlayerPosHigher),   0),
		new TableInfo("プレイヤーとの高さの差N未満",   typeof(appGambitCondition_PlayerPosLower),    0),
		new TableInfo("プレイヤーとの距離カメラ範囲+N未満", typeof(appGambitCondition_PlayerPosLessCam),  0),
		new TableInfo("プレイヤーが自身の左側",   typeof(appGambitCondition_PlayerPosDirc),     0),
		new TableInfo("プレイヤーが自身の右側",   typeof(appGambitCondition_PlayerPosDirc),     0),
		new TableInfo("左端とプレイヤーの距離N以上",   typeof(appGambitCondition_PlayerEdgeLeftDistance),    0),
		new TableInfo("右端とプレイヤーの距離N以上",   typeof(appGambitCondition_PlayerEdgeRightDistance),   0),
		new TableInfo("左端とプレイヤーの距離N未満",   typeof(appGambitCondition_PlayerEdgeLeftDistanceLesser),    0),
		new TableInfo("右端とプレイヤーの距離N未満",   typeof(appGambitCondition_PlayerEdgeRightDistanceLesser),   0),
		new TableInfo("プレイヤーのライフN%以上",    typeof(appGambitCondition_PlayerLifeGreater),  0),
		new TableInfo("プレイヤーのライフN%未満",    typeof(appGambitCondition_PlayerLifeLess),     0),
		new TableInfo("Xの残弾がN",                typeof(appGambitCondition_GimmickLauncherLeftBullet), 0),
		new TableInfo("左端との距離N以上",            typeof(appGambitCondition_EdgeLeftDistance),    0),
		new TableInfo("右端との距離N以上",            typeof(appGambitCondition_EdgeRightDistance),   0),
		new TableInfo("XのアクションＮが始まったら",    typeof(appGambitCondition_ObjectActionBegin),   	0),
		new TableInfo("XのアクションＮが終ったら",      typeof(appGambitCondition_ObjectActionEnd),   	0),
		new TableInfo("ボスが狂暴化状態",      			typeof(appGambitCondition_BossBerserk),         0),
		new TableInfo("ボスの狂暴値がMAX",      		typeof(appGambitCondition_BossBerserkMax),      0),
		new TableInfo("N％の確率で",						typeof(appGambitCondition_Probability),			0),
		new TableInfo("N秒間ずっと",						typeof(appGambitCondition_TimerWhile),			0),
		new TableInfo("左端との距離N未満",					typeof(appGambitCondition_EdgeLeftDistanceLesser),	0),
		new TableInfo("右端との距離N未満",					typeof(appGambitCondition_EdgeRightDistanceLesser),	0),
		new TableInfo("ニュートラルなら",					typeof(appGambitCondition_ObjectNeutral),			0),
		new TableInfo("ニュートラルでないなら",				typeof(appGambitCondition_ObjectNotNeutral),		0),
		new TableInfo("Xの高さがN以上(絶対座標)",				typeof(appGambitCondition_ObjectPosHigherAbs),		0),
		new TableInfo("Xの高さがN未満(絶対座標)",				typeof(appGambitCondition_ObjectPosLowerAbs),		0),
		new TableInfo("Xの高さが地面からN以上",				typeof(appGambitCondition_ObjectPosHigherGround),	0),
		new TableInfo("Xの高さが地面からN未満",				typeof(appGambitCondition_ObjectPosLowerGround),	0),
		new TableInfo("XのアニメーションがNなら",				typeof(appGambitCondition_ObjectAnim),	0),
		new TableInfo("ボスのモードがNなら",				typeof(appGambitCondition_BossBattleModeCheck),	0),
		new TableInfo("ボスのモードがNではないなら",			typeof(appGambitCondition_BossBattleModeCheck),	0),
		new TableInfo("エリア内のシールドキャラがN体以上",			typeof(appGambitCondition_ShieldNumHigher),	0),
		new TableInfo("エリア内のシールドキャラがN体以下",			typeof(appGambitCondition_ShieldNumLower),	0),
		new TableInfo("ワーク１の値がNなら",			typeof(appGambitCondition_Work),	0),
		new TableInfo("ワーク２の値がNなら",			typeof(appGambitCondition_Work),	0),
		new TableInfo("ワーク３の値がNなら",			typeof(appGambitCondition_Work),	0),
		new TableInfo("ワーク４の値がNなら",			typeof(appGambitCondition_Work),	0),
	};

	/// <summary>
	/// This is the gambit passed to Initialize. GetElementIndex reads the element through it again,
	/// whereas m_Element is a copy cached at Initialize.
	/// </summary>
	protected appGambit				m_Owner;
	protected appObjectElement		m_Element;

	protected Type					m_Type;

	/// <summary>
	/// The base enabled getter returns this field. In the shown code it is only ever set back to
	/// false by BossBattleModeCheck.Reset, and the overriding enabled getters compute their result
	/// without reading it.
	/// </summary>
	protected bool					m_Enabled	= false;

	//! 有効性
	public virtual bool enabled { get { return m_Enabled; } }
	
	
	//! インスタンス生成
	public static appGambitCondition CreateCondition(appGambit gambit, Type condType)
	{
		// This assumes condType is a declared member. A cast integer outside 0 to 63 indexes past
		// the table and throws instead of falling back.
		TableInfo info = CONDITION_CLASS[(int)condType];
		if(info.type != null)
		{
			// Activator needs a public parameterless constructor. The "as" cast gives null if the
			// row's class is not an appGambitCondition subclass, and in that case execution drops
			// to the None fallback.
			appGambitCondition condition = System.Activator.CreateInstance(info.type) as appGambitCondition;
			if(condition != null)
			{
				// The requested type is passed through, not the class's own type, so a class
				// shared by several rows learns which variant it is.
				condition.Initialize(gambit, condType, info);
				return condition;
			}
		}
		
		// The fallback always returns a non-null condition: a None condition whose enabled is
		// always true, typed NONE and with an empty TableInfo.
		appGambitCondition_None cond = new appGambitCondition_None();
		cond.Initialize(gambit, Type.NONE, default(TableInfo));

		return cond;
	}

	// インタラプトアクショングループを取得
	public static sysActionGroupController.ActionGroupParam GetInterruptActGrp( appObject obj )
	{
		sysActionGroupController.ActionGroupParam actGrpParam = null;
		
		// The search covers obj and its children. If no behaviour or controller is found, the
		// method returns null, so callers must check the result before reading isActive.
		sysActionGroupBehaviour actGrpBehaviour = obj.GetComponentInChildren<sysActionGroupBehaviour>();
		if( actGrpBehaviour != null )
		{
			sysActionGroupController controller = actGrpBehaviour.Controller;
			if( controller != null )
			{
				actGrpParam = controller.InterruptActGrp;
			}
		}
		
		return actGrpParam;
	}

	//@{ 継承用関数
	//-----------------------------------------------------------
	//! 初期化
	public virtual void Initialize(appGambit gambit, Type type, TableInfo info)
	{
		// The gambit must be non-null because GetElement is called on it straight away. Subclasses
		// call this first and then set their own defaults.
		m_Owner = gambit;
		m_Element = gambit.GetElement();
		m_Type = type;
	}
	
	//! リセット
	public virtual void Reset()
	{

	}

	//! コピー
	public virtual void Copy(appGambitCondition src)
	{
		
	}
	
	//! 解放
	public virtual void Release()
	{
		
	}

	//! 条件確認
	public virtual bool Update(appObjectElement element)
	{
		// The base check always passes, and None overrides it with the same result.
		return true;
	}

	//! 数値を更新する
	public virtual void UpdateValue()
	{
	
	}
	
	//! 経過時間を取得する
	public virtual float TimeValue
	{
		// Conditions that don't track time report 0 elapsed.
		get { return 0; }
	}

	//-----------------------------------------------------------
	//@}

	//@{ 必要なインスタンス取得
	//-----------------------------------------------------------
	//! 条件タイプ取得
	public Type GetConditionType()
	{
		return m_Type;
	}
	
	//! オーナー取得
	public appGambit GetOwner()
	{
		return m_Owner;
	}
	
	//! アイテム取得
	public appObjectElement GetElement()
	{
		return m_Element;
	}
	
	//! アイテムのIndex取得
	public int GetElementIndex()
	{
		if(m_Owner != null)
		{
			// The index comes from the owner's current element, not from the cached m_Element.
			// Without an owner the method returns -1.
			return m_Owner.GetElement().GetIndex();
		}
		return -1;
	}		

	//! ボスインスタンスを取得する
	public appCharaBoss GetBoss()
	{
		// The element's own owner is used if it is a boss of a type other than Gashadokuro or Bit.
		// Otherwise the method scans the element's area. m_Element must be non-null because it is
		// dereferenced without a check.
		appCharaBoss boss = null;
		bool isNG = false;
		
		// 自分から取得
		boss = m_Element.GetOwner() as appCharaBoss;
		if( boss == null || boss is appCharaBossGashadokuro || boss is appCharaBossBit )
		{
			// 弾は除外する
			isNG = true;
		}
		
		// PCから取れなかったら近くのボスから取得
		if(isNG)
		{
			// This is the element's own area, whereas GetAreaInfo below uses the local team's
			// current area. If there is no area, no boss is found.
			appStageSetting.AreaInfo pcArea = m_Element.GetAreaInfo();
			if(pcArea == null)
				return null;
			
			// 弾以外を返す
			boss = null;
			int num = pcArea.bossElements.Count;
			// The loop does not stop at the first match, so the last qualifying entry wins. For
			// example, with the list [Bit, BossA, BossB] the result is BossB, and if no entry
			// qualifies the result is null.
			for(int i=0; i<num; ++i )
			{
				appCharaBoss candBoss = pcArea.bossElements[i].GetOwner() as appCharaBoss;

				if( candBoss == null || candBoss is appCharaBossGashadokuro || candBoss is appCharaBossBit )
				{
					// 弾や飾り舌は除外する
					continue;
				}
				boss = candBoss;
			}
		}

		return boss;
	}
	//-----------------------------------------------------------
	//@}
	 
	//@{ 値設定用関数
	//-----------------------------------------------------------
	//! 経過時間値設定
	public virtual void SetValueReset(float value)
	{
		
	}
	//! Index指定数値設定
	public virtual void SetValueIndex(int index)
	{

	}
	
	//! 数値設定
	public virtual void SetValueInt(int value)
	{
		
	}

	//! 実数値設定
	public virtual void SetValueFloat(float value)
	{
	
	}

	/// <summary>
	/// Like the other value setters, the base body does nothing. A setter the concrete class does
	/// not override is silently ignored, for example SetValueInt on appGambitCondition_Float, which
	/// overrides only SetValueFloat.
	/// </summary>
	public virtual void SetValueString(string value)
	{
		
	}

	//-----------------------------------------------------------
	//@}

	//@{ 汎用関数
	//-----------------------------------------------------------
	protected appStageSetting.AreaInfo GetAreaInfo()
	{
		// Edge distances are measured against the local team's current area, whatever area the
		// element is in.
		return appTeamManager.localTeam.stageSetting.GetCurrentArea();
	}
	 
	//! オブジェクトをGUID検索する
	public appObjectElement FindTeamElement(string guid)
	{
		// The lookup is delegated to this condition's element, and all four Find methods return
		// null when there is no element. The element's methods decide the search scope for team
		// versus area.
		appObjectElement element = GetElement();
		if(element != null)
		{
			return element.FindTeamElement(guid);
		}
		return null;
	}

	//! オブジェクトをIndex検索する
	public appObjectElement FindTeamElement(int index)
	{
		appObjectElement element = GetElement();
		if(element != null)
		{
			return element.FindTeamElement(index);
		}
		return null;
	}

	//! オブジェクトをGUID検索する
	public appObjectElement FindAreaElement(string guid)
	{
		appObjectElement element = GetElement();
		if(element != null)
		{
			return element.FindAreaElement(guid);
		}
		return null;
	}

	//! オブジェクトをIndex検索する
	public appObjectElement FindAreaElement(int index)
	{
		appObjectElement element = GetElement();
		if(element != null)
		{
			return element.FindAreaElement(index);
		}
		return null;
	}

	//! 左端から自身までの距離
	protected float GetEdgeLeftDinstance()
	{
		// These overloads without an argument measure this condition's own element, not any target
		// set on a subclass.
		return GetEdgeLeftDinstance(GetElement());
	}
	//! 左端から自身までの距離
	protected float GetEdgeLeftDinstance(appObjectElement element)
	{
		// The result is an absolute x difference, so the side is lost. For example, with x=3 and
		// left edge 10 the result is 7, the same as with x=17. The element and the current area
		// must both exist.
		return UnityEngine.Mathf.Abs(element.GetPos().x - GetAreaInfo().GetLeftPos());
	}
	//! 右端から自身までの距離
	protected float GetEdgeRightDinstance()
	{
		return GetEdgeRightDinstance(GetElement());
	}
	//! 右端から自身までの距離
	protected float GetEdgeRightDinstance(appObjectElement element)
	{
		// For example, with x=12 and right edge 20 the result is 8.
		return UnityEngine.Mathf.Abs(element.GetPos().x - GetAreaInfo().GetRightPos());
	}
	//-----------------------------------------------------------
	//@}

	//@{ JSON
	//-----------------------------------------------------------
	//! JSONにエンコードする
	public virtual sysJson Encode()
	{
		sysJson json = new sysJson(sysJson.Type.OBJECT);
		
		// The member name is written, for example "BOSS_BERSERK", not its integer value.
		json.AddField("type", m_Type.ToString());

		return json;
	}

	//! JSONからデコードする
	public virtual void Decode(System.Collections.IDictionary json)
	{
		// The "type" field that Encode writes is not read back here. m_Type comes only from
		// Initialize.
		if(json == null || json.Count == 0)	return;

	}
	//-----------------------------------------------------------
	//@}	
}

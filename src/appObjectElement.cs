/*
 * Holds the battle-side state of one object apart from the appObject built from it: identity,
 * side, level, parameters from appObjectData, life, option bits, position, facing and the AI. The
 * expected order is Initialize, which assigns the layer-unique index and guid, then optionally
 * SetData, then Setup once the element stands in an area, which fills in missing parameters, sets
 * life to its maximum the first time and snapshots the option bits. Instantiate, GetClassType,
 * anger and hit categories are meant for derived classes; the base versions return null, zero or
 * gimmick categories. Life reads and writes go through GetMultiLife, so an element with
 * OPTION_MULTILIFE uses a life held in battleInfo instead of m_Life. WorkEncode and WorkDecode
 * store placement settings, while OnSuspend and OnResume store runtime state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The data side of an object in battle: identity (index, guid), layer, side, level, life,
/// position, direction, options and AI. It outlives the appObject it instantiates, so a
/// character can be destroyed and created again from the same element.
/// </summary>
public class appObjectElement
{
	/// <summary>
	/// Option flags (bit mask). IsOption(mask) is true when any bit of the mask is set.
	/// </summary>
	public static int OPTION_HIDE               = 1 << 0;
	/// <summary>
	/// Each option has its own bit, so several combine with | in one int; bits 0 to 24 are in use.
	/// </summary>
	public static int OPTION_SLEEP              = 1 << 1;
	public static int OPTION_DROPDISABLE        = 1 << 2;
	public static int OPTION_DROPFIX            = 1 << 3;
	public static int OPTION_DAMAGEDISP_ENABLE  = 1 << 4;
	public static int OPTION_NOT_BOSS           = 1 << 5;
	public static int OPTION_CHECKPOINT         = 1 << 6;
	public static int OPTION_DAMAGEHIT_DISABLE  = 1 << 7;
	public static int OPTION_DEFAULTDISPOFF     = 1 << 8;
	public static int OPTION_ESCAPE             = 1 << 9;
	public static int OPTION_IGNOREGRV          = 1 << 10;
	public static int OPTION_REF_SUMMON_CHARA   = 1 << 11;
	public static int OPTION_STATE_1            = 1 << 12;
	public static int OPTION_STATE_2            = 1 << 13;
	public static int OPTION_STATE_3            = 1 << 14;
	public static int OPTION_STATE_4            = 1 << 15;
	/// <summary>
	/// The four state bits together are bits 12 to 15, value 61440 (4096 + 8192 + 16384 + 32768).
	/// GetOption(OPTION_STATE_MASK) returns them in place, not shifted down.
	/// </summary>
	public static int OPTION_STATE_MASK         = OPTION_STATE_1 | OPTION_STATE_2 | OPTION_STATE_3 | OPTION_STATE_4;
	public static int OPTION_WALLHIT_DISABLE    = 1 << 16;
	public static int OPTION_DISABLE_CREATE_EFF = 1 << 17;
	public static int OPTION_DEFAULTAIRMODE     = 1 << 18;
	public static int OPTION_BACK_DEPTH         = 1 << 19;
	public static int OPTION_LIFEGUAGE_DISPOFF  = 1 << 20;
	public static int OPTION_BB_HIGH_PRIORITY   = 1 << 21;
	public static int OPTION_WEAKAUTO_DISABLE   = 1 << 22;
	public static int OPTION_STAGECLEAR         = 1 << 23;
	public static int OPTION_MULTILIFE          = 1 << 24;
	/// <summary>
	/// -1 has every bit set, so SetOption(OPTION_ALL) sets every option and ResetOption(OPTION_ALL)
	/// clears them all.
	/// </summary>
	public static int OPTION_ALL                = -1;

	/// <summary>
	/// 移動モード
	/// </summary>
	public enum MoveMode
	{
		/// <summary>
		/// GROUND is the default; Setup switches to AIR when OPTION_DEFAULTAIRMODE is set.
		/// </summary>
		GROUND = 0,
		AIR = 1,
	}

	/// <summary>
	/// 移動タイプ
	/// </summary>
	public enum MoveType
	{
		/// <summary>
		/// SetMoveType(appObject.MoveType) converts by integer value, so these values have to stay
		/// equal to that enum's.
		/// </summary>
		NORMAL = 0,
		FIXATION = 1,
	}

	/// <summary>
	/// Built by appObjectUtil.ConvIndex in Initialize from layer, side, type and a per-layer
	/// number; INDEX_INVALID until then.
	/// </summary>
	protected int                 m_Index = appObject.INDEX_INVALID;
	protected string              m_Guid = string.Empty;
	/// <summary>
	/// Cached hash of m_Guid; FindTeamElement finds elements by a guid's hash through
	/// FindElementFromHash.
	/// </summary>
	protected int                 m_GuidHash;
	protected string              m_Id = string.Empty;
	/// <summary>
	/// Still NONE here; Initialize reads it when building the index, so it must hold its final
	/// value before Initialize runs.
	/// </summary>
	protected appObject.Type      m_Type = appObject.Type.NONE;
	protected appObject.Side      m_Side = appObject.Side.NONE;
	protected appObjectLayer      m_ObjectLayer;
	protected appStageSetting     m_StageSetting;
	protected appStageSetting.AreaInfo m_AreaInfo;
	protected int                 m_Level = 1;

	protected appObjectData       m_DataBase;
	protected appObjectData.ParamBase m_ParamBase;
	protected appObjectData.DropBase m_DropBase;

	protected appObject           m_Owner;
	protected appTeamPlayer       m_Player;
	protected appTeamPlayer.Member m_Member;
	protected appGambit           m_Gambit;
	/// <summary>
	/// AI description kept from the stage data until SetupGambit builds an appGambit from it.
	/// </summary>
	protected IDictionary         m_GambitRes;

	protected bool                m_Ctrl = false;
	protected bool                m_Disp = true;
	protected bool                m_Active = true;
	protected bool                m_Dynamic = false;
	protected bool                m_GenObject = false;
	protected int                 m_Option = 0;
	/// <summary>
	/// m_OptionStart is the option snapshot taken at the end of Setup; m_OptionFixed says it
	/// exists, and ResetDynamicOption does nothing until then.
	/// </summary>
	protected int                 m_OptionStart = 0;
	protected bool                m_OptionFixed = false;

	protected float               m_Life = 0.0f;
	/// <summary>
	/// Until this is set isDead stays false even though m_Life is 0, so a new element is not dead
	/// before Setup or SetLife.
	/// </summary>
	protected bool                m_LifeInitialized = false;
	/// <summary>
	/// Above 0 it replaces the parameter life as maximum (multi life still comes first), and
	/// WorkEncode stores it.
	/// </summary>
	protected float               m_OverwriteLife = 0.0f;
	protected float               m_DepthOffset = 0.0f;
	protected float               m_AirHeight = 0.0f;
	protected float               m_AirRange = 0.0f;
	protected string              m_AttackId = appObject.ATTACKID;

	protected Vector3             m_Pos = Vector3.zero;
	protected Vector3             m_Offset = Vector3.zero;
	protected Vector3             m_Scl = Vector3.one;
	/// <summary>
	/// Only the sign of x is used for facing; right by default.
	/// </summary>
	protected Vector3             m_DispDirc = Vector3.right;
	protected MoveMode            m_MoveMode = MoveMode.GROUND;
	protected MoveType            m_MoveType = MoveType.NORMAL;
	protected appObject.OperationType m_OperationType = appObject.OperationType.STOP;

	protected sysRandom           m_Random;

	/// <summary>
	/// ステージ参照用ID
	/// </summary>
	public string RefId = string.Empty;

	/// <summary>
	/// エディタ上で固定されたオブジェクト
	/// </summary>
	public bool isEditFreeze { get; set; }

	public sysRandom Random { get { return m_Random; } }
	public appGambit gambit { get { return m_Gambit; } }
	public appObjectData dataBase { get { return m_DataBase; } }
	public appObjectData.ParamBase paramBase { get { return m_ParamBase; } }
	public appObjectData.DropBase dropBase { get { return m_DropBase; } }
	public bool hasOwner { get { return m_Owner != null; } }
	public GameObject gameObject { get { return m_Owner != null ? m_Owner.gameObject : null; } }

	public bool isAlly { get { return m_Side == appObject.Side.ALLY; } }
	public bool isEnemy { get { return m_Side == appObject.Side.ENEMY; } }
	public bool isChara { get { return m_Type == appObject.Type.CHARA; } }
	public bool isGimmick { get { return m_Type == appObject.Type.GIMMICK; } }
	public bool isGroundMode { get { return m_MoveMode == MoveMode.GROUND; } }
	public bool isAirMode { get { return m_MoveMode == MoveMode.AIR; } }
	public bool isAlive { get { return !isDead; } }
	public bool isDead { get { return m_LifeInitialized && GetLife() <= 0.0f; } }
	public bool isGenObject { get { return m_GenObject; } }

	/// <summary>
	/// 初期化：レイヤー内で一意の index を割り当てる
	/// </summary>
	public virtual void Initialize(string localGuid, appObjectLayer objectLayer, appObject.Side side, int lv, string id)
	{
		m_ObjectLayer = objectLayer;
		m_Side = side;
		m_Level = lv;
		m_Id = id ?? string.Empty;
		// Without a layer the element gets layer 0 and number 0.
		int layerIndex = objectLayer != null ? objectLayer.index : 0;
		int num = objectLayer != null ? objectLayer.NewElementNumber() : 0;
		m_Index = appObjectUtil.ConvIndex(layerIndex, side, m_Type, num);
		// Without a given guid one is made from layer and number, e.g. layer 2, element 5 gives
		// "elem_2_5".
		m_Guid = string.IsNullOrEmpty(localGuid) ? ("elem_" + layerIndex + "_" + num) : localGuid;
		m_GuidHash = m_Guid.GetHashCode();
		m_Random = new sysRandom();
		// Data assigned before Initialize is applied again with the new level so m_ParamBase
		// matches it.
		if (m_DataBase != null)
		{
			SetData(m_DataBase, lv);
		}
	}

	/// <summary>
	/// エリアに配置した後のセットアップ
	/// </summary>
	public virtual void Setup(appStageSetting.AreaInfo areaInfo)
	{
		m_AreaInfo = areaInfo;
		if (areaInfo != null)
		{
			m_StageSetting = areaInfo.setting;
		}
		// ParamBase is taken from the data only when none is set yet, at GetTotalLevel.
		if (m_ParamBase == null && m_DataBase != null)
		{
			m_ParamBase = m_DataBase.GetParamBase(GetTotalLevel());
		}
		if (m_DropBase == null && m_ParamBase != null && m_ParamBase.GetDropBase() != null)
		{
			m_DropBase = new appObjectData.DropBase(null);
			m_DropBase.Decode(m_ParamBase.GetDropBase().Encode());
		}
		// Life is set to maximum only the first time; a later Setup, or a SetLife before this,
		// keeps the current life.
		if (!m_LifeInitialized)
		{
			m_Life = GetLifeMax();
			m_LifeInitialized = true;
		}
		if (IsOption(OPTION_DEFAULTAIRMODE))
		{
			m_MoveMode = MoveMode.AIR;
		}
		if (IsOption(OPTION_DEFAULTDISPOFF))
		{
			m_Disp = false;
		}
		// The snapshot includes the defaults above and any options set before Setup.
		m_OptionStart = m_Option;
		m_OptionFixed = true;
	}

	public virtual void Release()
	{
		if (m_Gambit != null)
		{
			m_Gambit.Release();
			m_Gambit = null;
		}
	}

	/// <summary>
	/// 破棄：オーナー（オブジェクト）を消す。要素はステージに残る（外すのは appStageSetting.DestroyElement）
	/// </summary>
	public virtual void Destroy()
	{
		if (m_Owner != null && m_ObjectLayer != null)
		{
			// Only the appObject is removed, through its layer; the element's own life, options
			// and position are left as they are.
			m_ObjectLayer.Destroy(m_Owner);
		}
		m_Owner = null;
	}

	/// <summary>
	/// オブジェクト生成（派生で実装）
	/// </summary>
	public virtual appObject Instantiate(bool ctrl)
	{
		return null;
	}

	public virtual Type GetClassType()
	{
		return null;
	}

	public virtual void SetData(appObjectData data_base, int lv)
	{
		m_Level = lv;
		m_DataBase = data_base;
		if (data_base != null)
		{
			// ParamBase is looked up at GetTotalLevel, which derived classes may override.
			m_ParamBase = data_base.GetParamBase(GetTotalLevel());
		}
	}

	#region 識別
	public int GetIndex() { return m_Index; }
	public bool IsEqual(int index) { return m_Index == index; }
	public string GetGuid() { return m_Guid; }
	public int GetGuidHash() { return m_GuidHash; }
	public string GetId() { return m_Id; }
	/// <summary>
	/// new hides object.GetType only for this class: a call through an appObjectElement reference
	/// returns appObject.Type, while one through an object reference still returns System.Type.
	/// </summary>
	public new appObject.Type GetType() { return m_Type; }
	public appObject.Side GetSide() { return m_Side; }
	public appObject.Side GetReverseSide()
	{
		// Any side other than ALLY or ENEMY maps to NONE.
		if (m_Side == appObject.Side.ALLY) { return appObject.Side.ENEMY; }
		if (m_Side == appObject.Side.ENEMY) { return appObject.Side.ALLY; }
		return appObject.Side.NONE;
	}

	public string GetName()
	{
		// Falls back to the id when there is no data or its name is empty.
		if (m_DataBase != null)
		{
			string name = m_DataBase.GetName();
			if (!string.IsNullOrEmpty(name)) { return name; }
		}
		return m_Id;
	}
	public string GetDesc()
	{
		return m_DataBase != null ? m_DataBase.GetDesc() : string.Empty;
	}
	#endregion

	#region 所属
	public appObject GetOwner() { return m_Owner; }
	public GameObject GetGameObject() { return gameObject; }
	public void SetOwner(appObject owner)
	{
		m_Owner = owner;
	}

	public appObjectLayer GetObjectLayer() { return m_ObjectLayer; }
	public Vector3 GetObjectLayerOffset() { return m_ObjectLayer != null ? m_ObjectLayer.offset : Vector3.zero; }
	/// <summary>
	/// Compared by reference with appObjectLayer.defaultLayer.
	/// </summary>
	public bool IsDefaultLayer() { return m_ObjectLayer == appObjectLayer.defaultLayer; }

	public appTeam GetTeam()
	{
		if (appTeamManager.instance == null) { return null; }
		return appTeamManager.instance.GetTeam(m_ObjectLayer);
	}
	public bool IsLocalTeam()
	{
		appTeam team = GetTeam();
		// With no team, an element on the default layer counts as local.
		return team != null ? team.isLocal : IsDefaultLayer();
	}
	public appTeamPlayer GetPlayer() { return m_Player; }
	public appTeamPlayer.Member GetMember() { return m_Member; }
	public void SetMember(appTeamPlayer.Member member)
	{
		m_Member = member;
		// The player is always taken from the member, so a null member clears both.
		m_Player = member != null ? member.GetPlayer() : null;
	}
	public appTeamPlayer.Operation GetPlayerOperation() { return m_Player != null ? m_Player.operation : null; }
	// A unit is local when its player is; an object without a player (an enemy, a gimmick) when it stands on this device's layer
	public bool IsLocalPlayer() { return m_Player != null ? m_Player.isLocal : IsDefaultLayer(); }

	public appStageSetting GetStageSetting()
	{
		// The area's setting, stored in Setup, wins; before Setup this falls back to the team's.
		if (m_StageSetting != null) { return m_StageSetting; }
		appTeam team = GetTeam();
		return team != null ? team.stageSetting : null;
	}
	public appStageSetting.AreaInfo GetAreaInfo() { return m_AreaInfo; }
	/// <summary>
	/// -1 before Setup assigns an area.
	/// </summary>
	public int GetAreaIndex() { return m_AreaInfo != null ? m_AreaInfo.index : -1; }
	public bool IsLastArea()
	{
		appStageSetting setting = GetStageSetting();
		// Without a setting or area the element counts as in the last area. Example: 3 areas,
		// index 2 gives 2 >= 2, true; index 1 gives false.
		if (setting == null || m_AreaInfo == null) { return true; }
		return m_AreaInfo.index >= setting.GetAreaNum() - 1;
	}

	public appObjectElement FindAreaElement(int index)
	{
		// The element's own area is searched first, then the whole team.
		if (m_AreaInfo != null)
		{
			appObjectElement element = m_AreaInfo.FindElement(index);
			if (element != null) { return element; }
		}
		return FindTeamElement(index);
	}
	public appObjectElement FindAreaElement(string guid)
	{
		if (string.IsNullOrEmpty(guid)) { return null; }
		if (m_AreaInfo != null)
		{
			appObjectElement element = m_AreaInfo.FindElement(guid);
			if (element != null) { return element; }
		}
		return FindTeamElement(guid);
	}
	public appObjectElement FindTeamElement(int index)
	{
		appTeam team = GetTeam();
		return team != null ? team.FindElement(index) : null;
	}
	public appObjectElement FindTeamElement(string guid)
	{
		if (string.IsNullOrEmpty(guid)) { return null; }
		appStageSetting setting = GetStageSetting();
		if (setting == null) { return null; }
		// Every area of the stage setting is searched in order, and the first element whose guid
		// hash matches is returned; only the hash is compared here.
		int hash = guid.GetHashCode();
		appStageSetting.AreaInfo[] areas = setting.GetAreaInfos();
		if (areas == null) { return null; }
		for (int i = 0; i < areas.Length; i++)
		{
			if (areas[i] == null) { continue; }
			appObjectElement element = areas[i].FindElementFromHash(hash);
			if (element != null) { return element; }
		}
		return null;
	}
	#endregion

	#region 制御・表示
	public void SetCtrl(bool sw) { m_Ctrl = sw; }
	public bool IsCtrl() { return m_Ctrl; }
	public void SetDisp(bool sw) { m_Disp = sw; }
	public bool IsDisp() { return m_Disp; }
	public void SetActive(bool sw) { m_Active = sw; }
	public bool IsActive() { return m_Active; }
	public void SetDynamic(bool sw) { m_Dynamic = sw; }
	public void SetGenObject(bool sw) { m_GenObject = sw; }
	#endregion

	#region オプション
	/// <summary>
	/// True when any bit of the mask is set: IsOption(OPTION_HIDE | OPTION_SLEEP) is true if either
	/// is set.
	/// </summary>
	public bool IsOption(int option) { return (m_Option & option) != 0; }
	public int GetOption(int mask) { return m_Option & mask; }
	public void SetOption(int option) { m_Option |= option; }
	public void ResetOption(int option) { m_Option &= ~option; }
	/// <summary>
	/// 実行中に変えたオプションをセットアップ時の状態に戻す
	/// </summary>
	public void ResetDynamicOption()
	{
		// Restores the Setup snapshot; before Setup nothing changes.
		if (m_OptionFixed) { m_Option = m_OptionStart; }
	}
	#endregion

	#region パラメータ
	public int GetLevel() { return m_Level; }
	public void SetLevel(int level)
	{
		m_Level = level;
		// A level change looks ParamBase up again so atk, def and life follow it; without data the
		// old ParamBase stays.
		if (m_DataBase != null) { m_ParamBase = m_DataBase.GetParamBase(GetTotalLevel()); }
	}
	public int GetLevelMax() { return m_DataBase != null ? m_DataBase.GetLvMax() : m_Level; }
	public virtual int GetTotalLevel() { return m_Level; }

	public appCommonParam.AttrType GetAttrType() { return m_DataBase != null ? m_DataBase.GetAttrType() : default(appCommonParam.AttrType); }
	public appCommonParam.RangeType GetRangeType()
	{
		appCommonParam.WeaponType weapon = GetWeaponType();
		return appCommonParam.GetRangeType(weapon);
	}
	public appCommonParam.SpeciesType GetSpeciesType() { return m_DataBase != null ? m_DataBase.GetSpeciesType() : default(appCommonParam.SpeciesType); }
	public appCommonParam.WeaponType GetWeaponType() { return m_DataBase != null ? m_DataBase.GetWeaponType() : default(appCommonParam.WeaponType); }
	public appSpecialParam GetSpecialParam() { return m_ParamBase != null ? m_ParamBase.GetSpecialParam() : null; }
	public appAttackParam.ChargeInfo GetChargeInfo() { return m_ParamBase != null ? m_ParamBase.GetChargeInfo() : null; }

	/// <summary>
	/// Without ParamBase the stats read 0, except attack speed, which reads 1.
	/// </summary>
	public float GetAtk() { return m_ParamBase != null ? m_ParamBase.GetAtk() : 0.0f; }
	public float GetAtkGimmick() { return m_ParamBase != null ? m_ParamBase.GetAtkGimmick() : 0.0f; }
	public float GetDef() { return m_ParamBase != null ? m_ParamBase.GetDef() : 0.0f; }
	public float GetHeal() { return m_ParamBase != null ? m_ParamBase.GetHeal() : 0.0f; }
	public float GetAtkSpeed() { return m_ParamBase != null ? m_ParamBase.GetAtkSpeed() : 1.0f; }
	public float GetMoveSpeed() { return m_ParamBase != null ? m_ParamBase.GetMoveSpeed() : 0.0f; }
	public float GetView() { return m_DataBase != null ? m_DataBase.GetView() : 0.0f; }

	public string GetAttackId() { return m_AttackId; }
	/// <summary>
	/// null becomes empty; WorkEncode then omits "atk", and WorkDecode restores appObject.ATTACKID.
	/// </summary>
	public void SetAttackId(string id) { m_AttackId = id ?? string.Empty; }

	public float GetOverwriteLife() { return m_OverwriteLife; }
	public void SetOverwriteLife(float life) { m_OverwriteLife = life; }
	public float GetDepthOffset() { return m_DepthOffset; }
	public void SetDepthOffset(float offset) { m_DepthOffset = offset; }
	public float GetAirHeight() { return m_AirHeight; }
	public void SetAirHeight(float height) { m_AirHeight = height; }
	public float GetAirRange() { return m_AirRange; }
	public void SetAirRange(float range) { m_AirRange = range; }
	/// <summary>
	/// 飛行移動の高さ（指定がなければ 0）
	/// </summary>
	public float GetMoveAirHeight() { return m_AirHeight; }

	/// <summary>
	/// 描画奥行き
	/// </summary>
	public virtual float GetDepth()
	{
		// Depth is GetDepth of the render depth, plus 1 with OPTION_BACK_DEPTH, plus
		// m_DepthOffset; e.g. base d with the option and offset 0.5 gives d + 1.5.
		float depth = 0.0f;
		if (m_DataBase != null)
		{
			depth = appCommonParam.GetDepth(m_DataBase.GetRenderDepth());
		}
		if (IsOption(OPTION_BACK_DEPTH))
		{
			depth += 1.0f;
		}
		return depth + m_DepthOffset;
	}
	#endregion

	#region ライフ・アンガー
	public virtual float GetLifeMax()
	{
		// Maximum life in order: the shared multi life, overwrite life above 0, the parameter
		// life, else 1.
		appGameParam.MultiLife.Param multiLife = GetMultiLife();
		if (multiLife != null) { return multiLife.lifeMax; }
		if (m_OverwriteLife > 0.0f) { return m_OverwriteLife; }
		return m_ParamBase != null ? m_ParamBase.GetLife() : 1.0f;
	}
	public virtual float GetLife() { appGameParam.MultiLife.Param multiLife = GetMultiLife(); return multiLife != null ? (float)multiLife.life : m_Life; }

	/// <summary>
	/// マルチライフのボスは、どのレイヤーの複製もエリアと guid で一つのライフ（battleInfo）を持つ
	/// </summary>
	private appGameParam.MultiLife.Param GetMultiLife()
	{
		// Looked up again on every life read and write; with OPTION_MULTILIFE it requires
		// appCommon.instance.battleInfo.
		return IsOption(OPTION_MULTILIFE) ? appCommon.instance.battleInfo.GetMultiLife(GetAreaIndex(), GetGuid()) : null;
	}

	/// <summary>
	/// ライフ設定。force でなければ死亡後は変えない
	/// </summary>
	public virtual void SetLife(int playerId, float life, bool force)
	{
		// Without force a dead element ignores new values; before life is initialized isDead is
		// false, so the first set always applies.
		if (!force && isDead) { return; }
		m_Life = life;
		m_LifeInitialized = true;
		appGameParam.MultiLife.Param multiLife = GetMultiLife();
		if (multiLife != null)
		{
			// The shared life is updated too, and Dead is called only once, on the first value at
			// or below 0, with the player id.
			multiLife.life = life;
			if (life <= 0.0f && !multiLife.dead) { multiLife.Dead(playerId, this); }
		}
	}
	/// <summary>
	/// Passes the sender's player id, or -1 when there is no sender or player.
	/// </summary>
	public void SetLife(appObjectElement senderElement, float life, bool force)
	{
		// 倒したプレイヤー（マルチライフの lastAttacker）はプレイヤーID
		SetLife(senderElement != null && senderElement.GetPlayer() != null ? senderElement.GetPlayer().GetId() : -1, life, force);
	}
	public void SetLife(float life, bool force)
	{
		SetLife(-1, life, force);
	}

	/// <summary>
	/// ダメージ反映。マルチ接続中は他のクライアントへも送る
	/// </summary>
	public void SendDamage(appObject.DamageMessageRegister msgReg, float damage)
	{
		appObjectElement sender = (msgReg != null && msgReg.sender != null) ? msgReg.sender.elementBase : null;
		// Life drops from its current value with no clamp at 0: life 30 and damage 50 give -20 and
		// isDead; later damage is then ignored.
		SetLife(sender, GetLife() - damage, false);
		// Every damage is logged, even damage ignored after death.
		sysMonoSingleton<sysSecurityLog>.instance.SetDamage(msgReg, damage);
		// Forwarded to other clients only when Photon is connected, a battle event exists and the
		// element is on the default layer; otherwise it applies only here.
		if (appPhotonManager.IsConnected() && appBattleEvent.instance != null && IsDefaultLayer())
		{
			appBattleEvent.instance.ObjectDamage(appBattleEvent.ReceiverGroup.OTHERS, this, sender, damage);
		}
	}

	/// <summary>
	/// ダメージ共有（マルチライフの時はライフをボス単位で持つ）
	/// </summary>
	public void SetupDamageShare()
	{
		// The same first-time life setup as Setup, for callers that need life before Setup runs.
		if (!m_LifeInitialized)
		{
			m_Life = GetLifeMax();
			m_LifeInitialized = true;
		}
	}

	/// <summary>
	/// The base has no anger: setting does nothing and both reads return 0.
	/// </summary>
	public virtual void SetAnger(float value) { }
	public virtual float GetAnger() { return 0.0f; }
	public virtual float GetAngerMax() { return 0.0f; }
	#endregion

	#region 位置
	public Vector3 GetPos() { return m_Pos; }
	public void SetPos(Vector3 pos) { m_Pos = pos; }
	/// <summary>
	/// The Vector2 overload keeps the current z.
	/// </summary>
	public void SetPos(Vector2 pos) { m_Pos.x = pos.x; m_Pos.y = pos.y; }
	public void SetPosX(float x) { m_Pos.x = x; }
	public void SetPosY(float y) { m_Pos.y = y; }
	/// <summary>
	/// レイヤーのオフセットを引いた位置
	/// </summary>
	public Vector3 GetBaseObjectLayerPos() { return m_Pos - GetObjectLayerOffset(); }
	public Vector3 GetBaseObjectLayerPos(Vector3 pos) { return pos - GetObjectLayerOffset(); }
	/// <summary>
	/// 描画オフセット込みの位置
	/// </summary>
	public Vector3 GetPosOffset() { return m_Pos + m_Offset; }
	public Vector3 GetOffset() { return m_Offset; }
	public void SetOffset(Vector3 offset) { m_Offset = offset; }
	public Vector3 GetScl() { return m_Scl; }
	public void SetScl(Vector3 scl) { m_Scl = scl; }
	public void SetScl(float x, float y, float z) { m_Scl = new Vector3(x, y, z); }

	public Vector3 GetDispDirc() { return m_DispDirc; }
	public void SetDispDirc(Vector3 dirc)
	{
		// An x of 0 leaves the facing unchanged.
		if (dirc.x > 0.0f) { SetDispDircRight(); }
		else if (dirc.x < 0.0f) { SetDispDircLeft(); }
	}
	public void SetDispDircRight() { m_DispDirc = Vector3.right; }
	public void SetDispDircLeft() { m_DispDirc = Vector3.left; }
	public void ReverseDispDirc() { m_DispDirc.x = -m_DispDirc.x; }
	public bool IsDispDircLeft() { return m_DispDirc.x < 0.0f; }
	/// <summary>
	/// An x of 0 counts as right.
	/// </summary>
	public bool IsDispDircRight() { return m_DispDirc.x >= 0.0f; }
	#endregion

	#region 移動
	public void SetMoveMode(MoveMode mode) { m_MoveMode = mode; }
	public MoveType GetMoveType() { return m_MoveType; }
	public void SetMoveType(MoveType type) { m_MoveType = type; }
	public void SetMoveType(appObject.MoveType type) { m_MoveType = (MoveType)(int)type; }
	public appObject.OperationType GetOperationType() { return m_OperationType; }
	public void SetOperationType(appObject.OperationType type) { m_OperationType = type; }
	#endregion

	#region 当たり判定カテゴリ（派生で実装）
	public virtual sysHitObject.Category GetHitCategoryAttack() { return sysHitObject.Category.GIMMICK_ATTACK; }
	/// <summary>
	/// A new empty array each call, so the base hits nothing.
	/// </summary>
	public virtual sysHitObject.Category[] GetHitMaskAttack() { return new sysHitObject.Category[0]; }
	public virtual sysHitObject.Category GetHitCategoryDamage() { return sysHitObject.Category.GIMMICK_DAMAGE; }
	public virtual sysHitObject.Category[] GetHitMaskDamage() { return new sysHitObject.Category[0]; }
	public virtual sysHitObject.Category GetHitCategoryBody() { return sysHitObject.Category.GIMMICK_BODY; }
	#endregion

	#region ドロップ
	public void CreateDropBase()
	{
		// Replaces any existing drop base with an empty one.
		m_DropBase = new appObjectData.DropBase(null);
	}
	public void CreateDropBase(IList json)
	{
		m_DropBase = new appObjectData.DropBase(json);
	}
	#endregion

	#region AI
	public void CreateGambit(IDictionary json)
	{
		// Each call makes a new gambit; a null json leaves it with nothing decoded.
		m_Gambit = new appGambit(this);
		if (json != null)
		{
			m_Gambit.Decode(json);
		}
	}
	/// <summary>
	/// ステージデータの AI 記述を保持（SetupGambit で生成する）
	/// </summary>
	public void SetGambitRes(IDictionary json)
	{
		// Null or empty is stored as null, so SetupGambit creates nothing.
		m_GambitRes = (json != null && json.Count > 0) ? json : null;
	}
	public void SetupGambit()
	{
		if (m_GambitRes != null)
		{
			CreateGambit(m_GambitRes);
		}
	}
	public void SetupGambitLink()
	{
		if (m_Gambit != null)
		{
			m_Gambit.SetupLink();
		}
	}
	public void SetGambitPause(bool sw)
	{
		if (m_Gambit != null) { m_Gambit.SetPause(sw); }
	}
	public List<appGambitCommand> UpdateGambit(bool force)
	{
		if (m_Gambit == null) { return null; }
		return m_Gambit.Update(force);
	}
	public List<appGambitCommand> UpdateGambit(bool force, appGambitCondition.Type conditionType)
	{
		if (m_Gambit == null) { return null; }
		return m_Gambit.Update(force, conditionType);
	}
	/// <summary>
	/// AI イベント通知（攻撃・死亡など）。この要素を条件に持つ AI が次のフレームまで参照できる
	/// </summary>
	public void OnGambitEvent(appGambitCondition.Type conditionType)
	{
		// Stores the current frame; a second event of the same type just overwrites it.
		m_GambitEvents[conditionType] = Time.frameCount;
	}
	public bool IsGambitEvent(appGambitCondition.Type conditionType)
	{
		int frame;
		if (!m_GambitEvents.TryGetValue(conditionType, out frame)) { return false; }
		// An event at frame 100 is seen at frames 100 and 101, not 102.
		return Time.frameCount - frame <= 1;
	}
	private Dictionary<appGambitCondition.Type, int> m_GambitEvents = new Dictionary<appGambitCondition.Type, int>();
	#endregion

	#region 保存
	public virtual sysJson WorkEncode()
	{
		sysJson json = new sysJson(sysJson.Type.OBJECT);
		// "opt" and "move" are always written; the other keys only when they differ from their
		// defaults.
		json.AddField("opt", m_Option);
		if (m_OverwriteLife > 0.0f) { json.AddField("life", m_OverwriteLife); }
		if (m_DepthOffset != 0.0f) { json.AddField("depth", m_DepthOffset); }
		json.AddField("move", (int)m_MoveType);
		if (!string.IsNullOrEmpty(m_AttackId)) { json.AddField("atk", m_AttackId); }
		if (m_AirHeight != 0.0f) { json.AddField("airH", m_AirHeight); }
		if (m_AirRange != 0.0f) { json.AddField("airR", m_AirRange); }
		// Only left is stored; right is implied by the key's absence.
		if (IsDispDircLeft()) { json.AddField("left", 1); }
		if (!string.IsNullOrEmpty(RefId)) { json.AddField("ref", RefId); }
		return json;
	}

	public virtual void WorkDecode(IDictionary json)
	{
		// A null or empty json leaves every value as it is.
		if (json == null || json.Count == 0) { return; }
		// A missing "opt" keeps the current options, but any other missing key resets its value to
		// the default, and "left" can only turn facing left, never right.
		m_Option = MiniJSONUtil.GetSafeInt(json, "opt", m_Option);
		m_OverwriteLife = MiniJSONUtil.GetSafeFloat(json, "life", 0.0f);
		m_DepthOffset = MiniJSONUtil.GetSafeFloat(json, "depth", 0.0f);
		m_MoveType = (MoveType)MiniJSONUtil.GetSafeInt(json, "move", 0);
		m_AttackId = MiniJSONUtil.GetSafeString(json, "atk", appObject.ATTACKID);
		m_AirHeight = MiniJSONUtil.GetSafeFloat(json, "airH", 0.0f);
		m_AirRange = MiniJSONUtil.GetSafeFloat(json, "airR", 0.0f);
		if (MiniJSONUtil.GetSafeInt(json, "left", 0) != 0) { SetDispDircLeft(); }
		RefId = MiniJSONUtil.GetSafeString(json, "ref", string.Empty);
	}

	/// <summary>
	/// 中断保存：状態（ライフ・オプション・表示）。"0" は要素の識別（guid）で、再開時はこのハッシュで要素を引き当てる。
	/// 位置は保存しない（再開したエリアは配置どおりに始まる）
	/// </summary>
	public IDictionary OnSuspend()
	{
		IDictionary json = MiniJSONUtil.CreateDictionary();
		// "0" holds the guid; life is m_Life, not the shared multi life.
		json.Add("0", m_Guid ?? string.Empty);
		json.Add("life", m_Life);
		json.Add("opt", m_Option);
		json.Add("disp", m_Disp);
		return json;
	}

	/// <summary>
	/// 再開：中断保存の状態（ライフ・オプション・表示）を戻す
	/// </summary>
	public void OnResume(IDictionary json)
	{
		if (json == null) { return; }
		// Missing keys keep the current values.
		m_Life = MiniJSONUtil.GetSafeFloat(json, "life", m_Life);
		m_Option = MiniJSONUtil.GetSafeInt(json, "opt", m_Option);
		m_Disp = MiniJSONUtil.GetSafeBool(json, "disp", m_Disp);
	}
	#endregion

	public static bool operator !(appObjectElement element)
	{
		// !element is true only for null; this operator is chosen only when the operand's static
		// type is appObjectElement.
		return element == null;
	}
}

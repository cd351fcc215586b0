/*
 * Describes a stage character (hero, kobun, boss or summon) for spawning. It binds the character's
 * data and its level-derived parameters, picks the runtime class to spawn, and creates the scene
 * object through the object layer. State held on the element includes the anger gauge, the revive
 * count and an optional list of move targets. WorkEncode/WorkDecode save and restore only the
 * enemy-side parts of that state. Hit categories and masks depend on side, so allied and enemy
 * characters hit each other but not their own side. Setup or SetData must run before any
 * param-based getter, because m_Param is assigned only there.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class appCharaElement : appObjectElement
{
	public enum MoveTargetType
	{
		AREA_RELATIVE,
		ABSOLUTE,
		OBJECT_ATTACH,
		NUM
	}

	/// <summary>
	/// One move target: a position whose meaning depends on Type, a MoveTime and a RefID, with a
	/// JSON round trip whose fallback values match the field initializers.
	/// </summary>
	public class MoveTargetInfo
	{
		public appCharaElement.MoveTargetType Type;

		public Vector3 Pos = Vector3.zero;

		public float MoveTime = 1f;

		public string RefID = string.Empty;

		public MoveTargetInfo()
		{
			this.Reset();
		}

		public void Reset()
		{
			this.Type = appCharaElement.MoveTargetType.AREA_RELATIVE;
			this.Pos = Vector3.zero;
			this.RefID = string.Empty;
		}

		public sysJson Encode()
		{
			sysJson sysJson = new sysJson(sysJson.Type.OBJECT);
			sysJson.AddField("Type", (int)this.Type);
			sysJson.AddField("Pos", this.Pos);
			sysJson.AddField("MoveTime", this.MoveTime);
			sysJson.AddField("RefID", this.RefID);
			return sysJson;
		}

		public void Decode(IDictionary json)
		{
			if (json != null && json.Count != 0)
			{
				// Missing keys fall back to AREA_RELATIVE, a zero position, a MoveTime of 1 and an
				// empty RefID. A null or empty dictionary leaves the current values untouched.
				this.Type = (appCharaElement.MoveTargetType)MiniJSONUtil.GetSafeInt(json, "Type", 0);
				this.Pos = MiniJSONUtil.GetSafeVector3(json, "Pos", Vector3.zero);
				this.MoveTime = MiniJSONUtil.GetSafeFloat(json, "MoveTime", 1f);
				this.RefID = MiniJSONUtil.GetSafeString(json, "RefID", string.Empty);
			}
		}
	}

	protected appCharaParam.Data m_Data;

	protected appCharaParam.Data.Param m_Param;

	protected appChara.CharaType m_CharaType;

	/// <summary>
	/// Anger gauge. AddAnger keeps it between 0 and the level's anger max; SetAnger caps it only
	/// from above.
	/// </summary>
	protected float m_AngerValue;

	protected int m_ReviveNum;

	/// <summary>
	/// Created in the constructor only for data whose class name is "Shield", or lazily by
	/// WorkDecode when saved targets are found. It is null otherwise, and WorkEncode skips it when
	/// null.
	/// </summary>
	public List<appCharaElement.MoveTargetInfo> MoveTargetList;

	public appCharaParam.Data data
	{
		get
		{
			return this.m_Data;
		}
	}

	public appCharaParam.Data.Param param
	{
		get
		{
			return this.m_Param;
		}
	}

	public virtual bool isHero
	{
		get
		{
			return this.m_CharaType == appChara.CharaType.HERO;
		}
	}

	public virtual bool isKobun
	{
		get
		{
			return this.m_CharaType == appChara.CharaType.KOBUN;
		}
	}

	public virtual bool isBoss
	{
		get
		{
			return this.m_CharaType == appChara.CharaType.BOSS;
		}
	}

	public virtual bool isSummon
	{
		get
		{
			return this.m_CharaType == appChara.CharaType.SUMMON;
		}
	}

	public int reviveNum
	{
		get
		{
			return this.m_ReviveNum;
		}
		set
		{
			this.m_ReviveNum = value;
		}
	}

	public appCharaElement(appCharaParam.Data data)
	{
		// Both the base-typed and the typed data fields are set, so base-class code and this class
		// read the same data.
		this.m_DataBase = (this.m_Data = data);
		this.m_Type = appObject.Type.CHARA;
		this.m_CharaType = data.GetCharaType();
		if (data.GetClassName() == "Shield")
		{
			this.MoveTargetList = new List<appCharaElement.MoveTargetInfo>();
		}
	}

	public override void Initialize(string localGuid, appObjectLayer objectLayer, appObject.Side side, int lv, string id)
	{
		base.Initialize(localGuid, objectLayer, side, lv, id);
		if (this.isEnemy)
		{
			this.SetDispDircLeft();
		}
	}

	public override void Setup(appStageSetting.AreaInfo areaInfo)
	{
		if (this.m_Data == null)
		{
			appDebugMenu.LogError("パラメータが存在しません > " + this.GetId());
		}
		else
		{
			// Parameters are looked up by GetTotalLevel, so enemies use their level plus the
			// quest's road bonus. With null data, m_Param keeps its previous value.
			this.m_ParamBase = (this.m_Param = this.m_Data.GetParam(this.GetTotalLevel()));
		}
		base.Setup(areaInfo);
		if (this.isBoss)
		{
			// Bosses get the damage display option set after base setup.
			this.SetOption(appObjectElement.OPTION_DAMAGEDISP_ENABLE);
		}
	}

	public override void Release()
	{
		base.Release();
	}

	public override appObject Instantiate(bool ctrl)
	{
		// A previous scene object is destroyed first, so a repeated Instantiate replaces the
		// character instead of adding a second one.
		if (this.m_Owner != null)
		{
			this.m_ObjectLayer.Destroy(this.m_Owner);
		}
		base.SetCtrl(ctrl);
		base.SetOwner(this.m_ObjectLayer.CreateChara(this));
		// Only an enemy hero without an existing gambit gets one, and only when its data names a
		// template other than NPC.
		if (this.isEnemy && this.isHero && this.m_Gambit == null)
		{
			appGambit.Template gambitTemplate = this.m_Data.GetGambitTemplate();
			if (gambitTemplate != appGambit.Template.NPC)
			{
				base.CreateGambit(null);
				this.m_Gambit.SetTemplate(gambitTemplate);
			}
		}
		return this.m_Owner;
	}

	public override sysJson WorkEncode()
	{
		sysJson sysJson = base.WorkEncode();
		if (this.isEnemy)
		{
			// Values below -1 are not written, so decoding such an element yields the default 0.
			if (this.m_ReviveNum >= -1)
			{
				sysJson.AddField("reviveNum", this.m_ReviveNum);
			}
			if (this.MoveTargetList != null)
			{
				int count = this.MoveTargetList.Count;
				for (int i = 0; i < count; i++)
				{
					// Targets are written under consecutive keys MoveTargetList0, MoveTargetList1,
					// and so on, because WorkDecode reads indices in order until one is missing.
					sysJson.AddField("MoveTargetList" + i, this.MoveTargetList[i].Encode());
				}
			}
		}
		return sysJson;
	}

	public override void WorkDecode(IDictionary json)
	{
		if (json == null || json.Count == 0)
		{
			return;
		}
		base.WorkDecode(json);
		if (this.isEnemy)
		{
			this.m_ReviveNum = MiniJSONUtil.GetSafeInt(json, "reviveNum", 0);
			int i = 0;
			// Reads MoveTargetList0, 1, 2 and so on, and stops at the first missing index, so any
			// target after a gap is not read. Decoded targets are appended to any list that
			// already exists, such as the one made for "Shield".
			while (true)
			{
				IDictionary dictionary = MiniJSONUtil.GetDictionary(json, "MoveTargetList" + i);
				if (dictionary == null || json.Count == 0)
				{
					break;
				}
				if (this.MoveTargetList == null)
				{
					this.MoveTargetList = new List<appCharaElement.MoveTargetInfo>();
				}
				appCharaElement.MoveTargetInfo moveTargetInfo = new appCharaElement.MoveTargetInfo();
				moveTargetInfo.Decode(dictionary);
				this.MoveTargetList.Add(moveTargetInfo);
				i++;
			}
		}
	}

	public override sysHitObject.Category GetHitCategoryAttack()
	{
		// Only allies use the player categories; every other side is treated as enemy.
		if (this.isAlly)
		{
			return sysHitObject.Category.PLAYER_ATTACK;
		}
		return sysHitObject.Category.ENEMY_ATTACK;
	}

	public override sysHitObject.Category[] GetHitMaskAttack()
	{
		if (this.isAlly)
		{
			return new sysHitObject.Category[]
			{
				sysHitObject.Category.ENEMY_DAMAGE,
				sysHitObject.Category.GIMMICK_DAMAGE
			};
		}
		return new sysHitObject.Category[]
		{
			sysHitObject.Category.PLAYER_DAMAGE
		};
	}

	public override sysHitObject.Category GetHitCategoryDamage()
	{
		if (this.isAlly)
		{
			return sysHitObject.Category.PLAYER_DAMAGE;
		}
		return sysHitObject.Category.ENEMY_DAMAGE;
	}

	public override sysHitObject.Category[] GetHitMaskDamage()
	{
		if (this.isAlly)
		{
			return new sysHitObject.Category[]
			{
				sysHitObject.Category.ENEMY_ATTACK
			};
		}
		return new sysHitObject.Category[]
		{
			sysHitObject.Category.PLAYER_ATTACK
		};
	}

	public override sysHitObject.Category GetHitCategoryBody()
	{
		if (this.isAlly)
		{
			return sysHitObject.Category.PLAYER_BODY;
		}
		return sysHitObject.Category.ENEMY_BODY;
	}

	public override int GetTotalLevel()
	{
		// Example: an enemy at level 10 in a quest with a road bonus of 3 gives 13. Allies, and
		// battles without quest data, use the raw level.
		if (this.isEnemy && appCommon.instance.battleInfo.questData != null)
		{
			return (int)this.m_Level + appCommon.instance.battleInfo.questData.GetRoadAddLv();
		}
		return (int)this.m_Level;
	}

	public override void SetData(appObjectData data_base, int lv)
	{
		// Data that is not character data is logged and ignored, leaving the element unchanged.
		// m_Level is set before GetTotalLevel, so the parameter lookup uses the new level.
		appCharaParam.Data data = data_base as appCharaParam.Data;
		if (data == null)
		{
			appDebugMenu.LogError("パラメータが存在しません > " + ((data_base == null) ? "unknown" : data_base.GetId()));
			return;
		}
		this.m_Level = lv;
		this.m_DataBase = (this.m_Data = data);
		this.m_ParamBase = (this.m_Param = this.m_Data.GetParam(this.GetTotalLevel()));
	}

	public override Type GetClassType()
	{
		// The data can map each default class to its own runtime type. Heroes resolve by side and
		// by whether the player is local; bosses and summons have their own classes. Every other
		// character type returns null.
		if (this.isHero)
		{
			if (this.isAlly)
			{
				if (this.m_Player.isLocal)
				{
					return this.m_Data.GetClassType(typeof(appCharaPlayer));
				}
				return this.m_Data.GetClassType(typeof(appCharaMultiPlayer));
			}
			else
			{
				return this.m_Data.GetClassType(typeof(appCharaEnemy));
			}
		}
		else
		{
			if (this.isBoss)
			{
				return this.m_Data.GetClassType(typeof(appCharaBoss));
			}
			if (this.isSummon)
			{
				return this.m_Data.GetClassType(typeof(appCharaSummon));
			}
			return null;
		}
	}

	public override void SetLife(int playerId, float life, bool force)
	{
		// Only heroes route life to an attached player; non-hero characters write the base value
		// even when a player is attached.
		if (this.m_Player != null)
		{
			if (this.isHero)
			{
				this.m_Player.SetLife(life);
			}
			else
			{
				base.SetLife(playerId, life, force);
			}
		}
		else
		{
			base.SetLife(playerId, life, force);
		}
	}

	public virtual void AddAnger(float val)
	{
		// The local allied hero's gauge does not change while it has the FREEZE condition.
		if (this.isHero && this.isAlly && this.m_Player.isLocal && this.m_Owner.condition.GetParam(appCondition.Type.FREEZE) != null)
		{
			return;
		}
		float angerValue = this.m_AngerValue;
		float angerMax = this.m_Param.GetAngerMax();
		// Example: a gauge of 80 with max 100 and val 30 gives 100; val -200 gives 0.
		this.m_AngerValue = Mathf.Clamp(this.m_AngerValue + val, 0f, angerMax);
		if (this.m_Owner != null)
		{
			if (!this.m_Owner.GetDisp())
			{
				return;
			}
			// The effect plays only on the call that raises the gauge to its max, and only while
			// the object is displayed. It is attached to the b_head child when that child exists.
			if (angerValue < this.m_AngerValue && this.m_AngerValue == angerMax)
			{
				GameObject gameObject = GameObjectUtil.FindChildAll(this.m_Owner.transform, "b_head");
				if (gameObject != null)
				{
					appEffectFactory.Create("eff_special_start", gameObject.transform, true, false);
				}
			}
		}
	}

	public override float GetLife()
	{
		// Whenever a player is attached, life is read from the player, whatever the character
		// type.
		if (this.m_Player != null)
		{
			return this.m_Player.GetLife();
		}
		return base.GetLife();
	}

	public override float GetLifeMax()
	{
		if (this.m_Player != null)
		{
			return this.m_Player.GetLifeMax();
		}
		return base.GetLifeMax();
	}

	public virtual float GetCriticalRate()
	{
		return this.m_Param.GetCritical();
	}

	public virtual float GetJumpAtkSec()
	{
		return this.m_Param.GetJumpAtkSec();
	}

	public override float GetAngerMax()
	{
		return this.m_Param.GetAngerMax();
	}

	public override void SetAnger(float value)
	{
		// Caps at the max but, unlike AddAnger, does not clamp below zero.
		if (value >= this.GetAngerMax())
		{
			value = this.GetAngerMax();
		}
		this.m_AngerValue = value;
	}

	public override float GetAnger()
	{
		return this.m_AngerValue;
	}

	public virtual float GetAngerRate()
	{
		// Example: a gauge of 25 with a max of 100 gives 0.25.
		return this.m_AngerValue / this.m_Param.GetAngerMax();
	}

	public virtual bool IsAngerMax()
	{
		return this.m_AngerValue >= this.m_Param.GetAngerMax();
	}

	public void ActuateAnger()
	{
		// Subtracting the full max through AddAnger empties the gauge via its clamp. It shares
		// AddAnger's early return while the local allied hero is frozen.
		this.AddAnger(-this.m_Param.GetAngerMax());
	}
}

/*
 * Describes a stage gimmick (default, generator, launcher or treasure box), binds its data and
 * level-derived parameters, and creates the scene object through the object layer. Generators
 * pre-build a pool of enemy character elements in CreateGeneratorElement, which Setup calls.
 * InstantiateGen releases pool entries one at a time, limited by a total count and by how many
 * spawns are alive at once. Spawns can copy settings from the area element named by m_GambitRef.
 * Launchers count shots fired against a bullet budget. The pool reflects decoded generator
 * settings only if WorkDecode runs before Setup, or if CreateGeneratorElement is called again
 * afterwards.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class appGimmickElement : appObjectElement
{
	/// <summary>
	/// Spawn settings. id and genLv choose the character and its level; sallyMax limits how many
	/// spawns are alive at once; totalMax sets the pool size; offset moves the spawn point from the
	/// gimmick. interval is only stored and saved here.
	/// </summary>
	public class GeneratorInfo
	{
		public string id = string.Empty;

		public float interval;

		public int genLv = 1;

		public int sallyMax = 1;

		public int totalMax = 1;

		public Vector2 offset = Vector2.zero;
	}

	protected appGimmickParam.Data m_Data;

	protected appGimmickParam.Data.Param m_Param;

	protected appGimmickParam.Data.Launcher m_Launcher;

	protected appGimmickElement.GeneratorInfo m_Generator;

	protected appGimmick.GimmickType m_GimmickType;

	protected sysJson m_GenRes;

	/// <summary>
	/// Index of the next pool entry InstantiateGen tries. It also moves past entries that are not
	/// alive.
	/// </summary>
	protected int m_GenNum;

	/// <summary>
	/// Pool built by CreateGeneratorElement. It holds up to totalMax entries, fewer when element
	/// creation returns null.
	/// </summary>
	protected List<appCharaElement> m_GenElement;

	/// <summary>
	/// Pool entries already handed out by InstantiateGen, in order. CreateGeneratorElement destroys
	/// these when it rebuilds the pool.
	/// </summary>
	protected List<appCharaElement> m_GenElemented;

	protected int m_FiredNum;

	protected string m_GambitRef = string.Empty;

	/// <summary>
	/// Launcher shot budget, where -1 means unlimited. WorkDecode sets -1 when the key is absent.
	/// </summary>
	protected int m_LeftBullet = 10;

	protected float m_WeakChangeInterval = 3f;

	public appGimmickParam.Data data
	{
		get
		{
			return this.m_Data;
		}
	}

	public appGimmickParam.Data.Param param
	{
		get
		{
			return this.m_Param;
		}
	}

	public appGimmickParam.Data.Launcher launcher
	{
		get
		{
			return this.m_Launcher;
		}
	}

	public appGimmickElement.GeneratorInfo generator
	{
		get
		{
			return this.m_Generator;
		}
	}

	public virtual bool isDefault
	{
		get
		{
			return this.m_GimmickType == appGimmick.GimmickType.DEFAULT;
		}
	}

	public virtual bool isGenerator
	{
		get
		{
			return this.m_GimmickType == appGimmick.GimmickType.GENERATOR;
		}
	}

	public virtual bool isLauncher
	{
		get
		{
			return this.m_GimmickType == appGimmick.GimmickType.LAUNCHER;
		}
	}

	public virtual bool isTreasureBox
	{
		get
		{
			return this.m_GimmickType == appGimmick.GimmickType.TREASUREBOX;
		}
	}

	public bool hasGenElement
	{
		get
		{
			return this.m_GenElement != null;
		}
	}

	public List<appCharaElement> genElement
	{
		get
		{
			return this.m_GenElement;
		}
	}

	public int leftBullet
	{
		get
		{
			return this.m_LeftBullet;
		}
		set
		{
			this.m_LeftBullet = value;
		}
	}

	public bool isEnableFire
	{
		get
		{
			// Example: a budget of 10 with 10 shots fired disables firing; a budget of -1 always
			// allows it.
			return this.m_LeftBullet == -1 || this.m_FiredNum < this.m_LeftBullet;
		}
	}

	public float WeakChangeInterval
	{
		get
		{
			return this.m_WeakChangeInterval;
		}
		set
		{
			this.m_WeakChangeInterval = value;
		}
	}

	private bool isGimmickBombToBoss
	{
		get
		{
			// True for a bomb gimmick whose timer has not killed it; such a bomb uses boss wall
			// hit categories. Unity's object-to-bool conversion treats a destroyed owner as false.
			appGimmickBomb appGimmickBomb = this.GetOwner() as appGimmickBomb;
			return appGimmickBomb && !appGimmickBomb.isTimerDead;
		}
	}

	public appGimmickElement(appGimmickParam.Data data)
	{
		this.m_DataBase = (this.m_Data = data);
		this.m_Type = appObject.Type.GIMMICK;
		this.m_GimmickType = data.GetGimmickType();
	}

	public override void Initialize(string localGuid, appObjectLayer objectLayer, appObject.Side side, int lv, string id)
	{
		base.Initialize(localGuid, objectLayer, side, lv, id);
	}

	public override void Setup(appStageSetting.AreaInfo areaInfo)
	{
		if (this.m_Data == null)
		{
			appDebugMenu.LogError("パラメータが存在しません > " + this.GetId());
		}
		else
		{
			this.m_ParamBase = (this.m_Param = this.m_Data.GetParam(this.GetTotalLevel()));
		}
		base.Setup(areaInfo);
		// A generator with no decoded settings gets the defaults: an empty id, level 1, and one
		// spawn in total, one at a time.
		if (this.isGenerator && this.m_Generator == null)
		{
			this.m_Generator = new appGimmickElement.GeneratorInfo();
		}
		if (this.isLauncher)
		{
			this.m_Launcher = this.m_Param.GetLauncher();
		}
		// Called for every gimmick type; it returns at once when there is no generator.
		this.CreateGeneratorElement();
	}

	public override void Release()
	{
		base.Release();
	}

	public override appObject Instantiate(bool ctrl)
	{
		if (this.m_Owner != null)
		{
			this.m_ObjectLayer.Destroy(this.m_Owner);
		}
		// For the local team, the first DEAD drop box decides the content. If a box exists but
		// yields no item, no chest is created and null is returned. Other teams create the chest
		// without drop params.
		if (this.isTreasureBox)
		{
			appObjectData.DropBase.Item dropItem = null;
			if (base.IsLocalTeam())
			{
				appObjectData.DropBase.Box[] dropBoxes = appGimmickUtil.GetDropBoxes(this, appCommonParam.DropType.DEAD);
				if (dropBoxes != null && dropBoxes.Length > 0)
				{
					dropItem = appGimmickUtil.GetDropItem(this, dropBoxes[0]);
					if (dropItem == null)
					{
						return null;
					}
				}
			}
			base.SetCtrl(ctrl);
			base.SetOwner(this.m_ObjectLayer.CreateGimmick(this));
			if (dropItem != null)
			{
				appGimmickTreasureBox appGimmickTreasureBox = this.m_Owner as appGimmickTreasureBox;
				if (appGimmickTreasureBox != null)
				{
					appGimmickTreasureBox.SetDropParam(dropItem, null);
				}
			}
		}
		else
		{
			base.SetCtrl(ctrl);
			base.SetOwner(this.m_ObjectLayer.CreateGimmick(this));
		}
		// Any enemy gimmick without a gambit gets one from its data's template, unless that
		// template is NPC.
		if (this.isEnemy && this.m_Gambit == null)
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

	public appObject InstantiateGen()
	{
		// Nothing spawns once totalMax pool entries have been consumed.
		if (this.m_GenNum >= this.m_Generator.totalMax)
		{
			return null;
		}
		// Counts alive entries among the first m_GenElemented.Count entries of the pool. Example:
		// with sallyMax 2 and two of them alive, the method returns null until one dies.
		int num = 0;
		for (int i = 0; i < this.m_GenElemented.Count; i++)
		{
			if (this.m_GenElement[i].isAlive)
			{
				num++;
			}
		}
		if (num >= this.m_Generator.sallyMax)
		{
			return null;
		}
		appObject appObject = null;
		// Walks forward from m_GenNum, skipping entries that are not alive, and spawns the first
		// alive one. Each visited entry is consumed, whether or not it spawns.
		while (this.m_GenNum < this.m_GenElement.Count)
		{
			appCharaElement appCharaElement = this.m_GenElement[this.m_GenNum++];
			if (appCharaElement != null && appCharaElement.isAlive)
			{
				Vector3 pos = this.GetPos();
				Vector2 offset = this.m_Generator.offset;
				// Spawn point is the gimmick's position plus offset, with a random horizontal
				// shift of up to one unit either way.
				pos.x += offset.x + UnityEngine.Random.Range(-1f, 1f);
				pos.y += offset.y;
				appCharaElement.SetPos(pos);
				// The spawn is created without control; control, gambit and action are switched on
				// only after the settings below are copied.
				appObject = appCharaElement.Instantiate(false);
				if (appObject != null)
				{
					// When the referenced element is found in the area, the spawn links its gambit
					// to that element. It also copies the element's life override, depth offset,
					// move type, attack id, air settings and the listed option bits.
					if (!string.IsNullOrEmpty(this.m_GambitRef))
					{
						appObjectElement appObjectElement = this.FindAreaElement(this.m_GambitRef);
						if (appObjectElement != null)
						{
							if (appCharaElement.gambit == null)
							{
								appCharaElement.CreateGambit(null);
							}
							appCharaElement.gambit.SetLinkGuid(appObjectElement);
							appCharaElement.gambit.SetLinkCopy(true);
							appCharaElement.SetOverwriteLife(appObjectElement.GetOverwriteLife());
							appCharaElement.SetDepthOffset(appObjectElement.GetDepthOffset());
							appCharaElement.SetMoveType(appObjectElement.GetMoveType());
							appCharaElement.SetAttackId(appObjectElement.GetAttackId());
							appCharaElement.SetAirHeight(appObjectElement.GetAirHeight());
							appCharaElement.SetAirRange(appObjectElement.GetAirRange());
							int option = appObjectElement.GetOption(appObjectElement.OPTION_DAMAGEDISP_ENABLE | appObjectElement.OPTION_NOT_BOSS | appObjectElement.OPTION_DEFAULTAIRMODE | appObjectElement.OPTION_BACK_DEPTH | appObjectElement.OPTION_LIFEGUAGE_DISPOFF | appObjectElement.OPTION_BB_HIGH_PRIORITY | appObjectElement.OPTION_WALLHIT_DISABLE);
							appCharaElement.SetOption(option);
						}
					}
					if (base.IsOption(appObjectElement.OPTION_BACK_DEPTH))
					{
						appCharaElement.SetOption(appObjectElement.OPTION_BACK_DEPTH);
					}
					appCharaElement.SetCtrl(true);
					appCharaElement.SetGambitPause(false);
					appObject.SetActionPause(false);
				}
				// Recorded even when Instantiate returned null, so the entry still counts in later
				// alive checks.
				this.m_GenElemented.Add(appCharaElement);
				break;
			}
		}
		return appObject;
	}

	public override sysJson WorkEncode()
	{
		sysJson sysJson = base.WorkEncode();
		if (!string.IsNullOrEmpty(this.m_GambitRef))
		{
			sysJson.AddField("gambit", this.m_GambitRef);
		}
		// Generator settings are saved under a nested "gen" object with short keys. Launchers save
		// only the bullet budget. The weak-change interval is written for every gimmick type.
		if (this.isGenerator)
		{
			sysJson sysJson2 = new sysJson(sysJson.Type.OBJECT);
			sysJson2.AddField("id", this.m_Generator.id);
			sysJson2.AddField("lv", this.m_Generator.genLv);
			sysJson2.AddField("itvl", this.m_Generator.interval);
			sysJson2.AddField("sally", this.m_Generator.sallyMax);
			sysJson2.AddField("total", this.m_Generator.totalMax);
			sysJson2.AddField("ofs", this.m_Generator.offset);
			sysJson.AddField("gen", sysJson2);
		}
		else if (this.isLauncher)
		{
			sysJson.AddField("leftBlt", this.leftBullet);
		}
		sysJson.AddField("weakChangeItvl", this.m_WeakChangeInterval);
		return sysJson;
	}

	public override void WorkDecode(IDictionary json)
	{
		if (json == null || json.Count == 0)
		{
			return;
		}
		base.WorkDecode(json);
		this.m_GambitRef = MiniJSONUtil.GetSafeString(json, "gambit");
		if (this.isGenerator)
		{
			IDictionary safeDictionary = MiniJSONUtil.GetSafeDictionary(json, "gen");
			if (safeDictionary != null)
			{
				// A "gen" object that is present replaces the whole generator. Missing keys become
				// 0 or null instead of the field defaults, so a total or sally of 0 yields a
				// generator that never spawns.
				this.m_Generator = new appGimmickElement.GeneratorInfo();
				this.m_Generator.id = MiniJSONUtil.GetSafeString(safeDictionary, "id", null);
				this.m_Generator.genLv = MiniJSONUtil.GetSafeInt(safeDictionary, "lv", 0);
				this.m_Generator.interval = MiniJSONUtil.GetSafeFloat(safeDictionary, "itvl", 0f);
				this.m_Generator.sallyMax = MiniJSONUtil.GetSafeInt(safeDictionary, "sally", 0);
				this.m_Generator.totalMax = MiniJSONUtil.GetSafeInt(safeDictionary, "total", 0);
				this.m_Generator.offset = MiniJSONUtil.GetSafeVector2(safeDictionary, "ofs", Vector2.zero);
			}
		}
		else if (this.isLauncher)
		{
			this.leftBullet = MiniJSONUtil.GetSafeInt(json, "leftBlt", -1);
		}
		// Falls back to the same 3 used as the field's initial value.
		this.m_WeakChangeInterval = MiniJSONUtil.GetSafeFloat(json, "weakChangeItvl", 3f);
	}

	public string GetGambitRef()
	{
		return this.m_GambitRef;
	}

	public void SetGambitRef(string guid)
	{
		this.m_GambitRef = guid;
	}

	public override sysHitObject.Category GetHitCategoryAttack()
	{
		// A live bomb attacks as a boss-player body wall instead of as a normal gimmick attack.
		if (!this.isGimmickBombToBoss)
		{
			return sysHitObject.Category.GIMMICK_ATTACK;
		}
		return sysHitObject.Category.BOSSPLAYER_BODY_WALL;
	}

	public override sysHitObject.Category[] GetHitMaskAttack()
	{
		return new sysHitObject.Category[]
		{
			(!this.isGimmickBombToBoss) ? sysHitObject.Category.ENEMY_DAMAGE : sysHitObject.Category.BOSS_DAMAGE_WALL
		};
	}

	public override sysHitObject.Category GetHitCategoryDamage()
	{
		return sysHitObject.Category.GIMMICK_DAMAGE;
	}

	public override sysHitObject.Category[] GetHitMaskDamage()
	{
		return new sysHitObject.Category[]
		{
			sysHitObject.Category.PLAYER_ATTACK
		};
	}

	public override sysHitObject.Category GetHitCategoryBody()
	{
		return sysHitObject.Category.GIMMICK_BODY;
	}

	public override int GetTotalLevel()
	{
		// Example: an enemy gimmick at level 5 with a road bonus of 2 uses level 7 parameters.
		if (this.isEnemy && appCommon.instance.battleInfo.questData != null)
		{
			return (int)this.m_Level + appCommon.instance.battleInfo.questData.GetRoadAddLv();
		}
		return (int)this.m_Level;
	}

	public override void SetData(appObjectData data_base, int lv)
	{
		appGimmickParam.Data data = data_base as appGimmickParam.Data;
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
		return this.m_Data.GetClassType(typeof(appGimmick));
	}

	public override float GetDepth()
	{
		float depth = base.GetDepth();
		if (this.isTreasureBox)
		{
			// Treasure boxes log their depth; the returned value is not changed.
			Debug.Log("depth=" + depth);
		}
		return depth;
	}

	public void CreateGeneratorElement()
	{
		if (this.m_Generator == null)
		{
			return;
		}
		// Rebuilding destroys the previously spawned elements and clears both lists before the new
		// pool is made.
		if (this.m_GenElemented != null)
		{
			for (int i = 0; i < this.m_GenElemented.Count; i++)
			{
				this.m_GenElemented[i].Destroy();
			}
			this.m_GenElemented.Clear();
			this.m_GenElement.Clear();
		}
		int genLv = this.m_Generator.genLv;
		string id = this.m_Generator.id;
		Vector3 pos = this.GetPos();
		this.m_GenElement = new List<appCharaElement>();
		this.m_GenElemented = new List<appCharaElement>();
		this.m_GenNum = 0;
		for (int j = 0; j < this.m_Generator.totalMax; j++)
		{
			// Each entry is an enemy created at the gimmick's current position with genLv and id.
			// Null results are skipped, so the pool can be shorter than totalMax.
			appCharaElement appCharaElement = appCharaManager.instance.CreateElement(null, this.m_ObjectLayer, appObject.Side.ENEMY, genLv, id, pos);
			if (appCharaElement != null)
			{
				appCharaElement.Setup(this.m_AreaInfo);
				appCharaElement.SetGenObject(true);
				appCharaElement.SetMoveType(appObject.MoveType.DEFAULT);
				this.m_GenElement.Add(appCharaElement);
			}
		}
	}

	public int GetGenNum()
	{
		return this.m_GenNum;
	}

	public void AddFireNum()
	{
		this.m_FiredNum++;
	}

	public int GetLeftBullet()
	{
		if (this.m_LeftBullet == -1)
		{
			return -1;
		}
		// Example: a budget of 10 with 12 shots fired gives 0; a budget of -1 returns -1, meaning
		// unlimited.
		int num = this.m_LeftBullet - this.m_FiredNum;
		if (num < 0)
		{
			num = 0;
		}
		return num;
	}
}

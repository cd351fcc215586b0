/*
 * Fills a character info panel under a root GameObject with name, job, level, rarity stars, luck,
 * a 2D portrait and three stat rows (HP, attack, speed). Each stat row has a base gauge, an
 * extended "plus" gauge, a max gauge and labels. The constructor caches widgets found by child
 * name. The Setup overloads resolve character data and write the base widgets, and SetupExt layers
 * the extended values on top. Extended values are combined with pending additions from SetExtAdd
 * and clamped to each stat's cap times 0.001. RegistExtBase and RegistExtAdd store snapshots that
 * the SetUpperDisp overloads read. Update must run every frame to advance the fade controllers and
 * finish the portrait load, and Release unloads the load request.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/Home/appUiHomeCharaInfo")]
public class appUiHomeCharaInfo
{
	//-------------------------------------------------------
	enum TAS_TYPE
	{
		/// <summary>
		/// Member names double as child object name prefixes, because _SetupTasObject calls
		/// ToString. HP looks up "HP", "HPGauges", "HPGaugePlus" and so on, so renaming a member
		/// breaks the lookup.
		/// </summary>
		HP,
		Attack,
		Speed
	}

	enum LoadPhase
	{
		/// <summary>
		/// Setup sets Start whenever a texture widget exists, and UpdateLoad2D moves to Loaded once
		/// the request stops being busy.
		/// </summary>
		None,
		Start,
		Loaded
	}

	//-------------------------------------------------------
	const int TWEEN_LEVEL_MAX = 3;
	/// <summary>
	/// Group ids looked up in m_TweenList: Setup plays TWEEN_LEVEL_MAX and TWEEN_TAS_OVER, and
	/// ChangeLevel plays or resets TWEEN_LEVEL_UP.
	/// </summary>
	public const int TWEEN_TAS_OVER = 100;
	public const int TWEEN_TAS_ADD = 110;
	public const int TWEEN_LEVEL_UP = 120;

	/// <summary>
	/// Every gauge is initialised with this maximum, and it is the upper bound of the random
	/// fallback stat values.
	/// </summary>
	const int GAUGE_VALUE_MAX = 40000;
    
	UISprite m_Attribute;
	UISprite m_Weapon;

	appUIDoubleGauge m_GaugeHp;
	appUIDoubleGauge m_GaugeAtk;
	appUIDoubleGauge m_GaugeSpd;
	appUIDoubleGauge m_GaugeHpMax;
	appUIDoubleGauge m_GaugeAtkMax;
	appUIDoubleGauge m_GaugeSpdMax;

	UILabel m_LabelName;
	UILabel m_LabelLv;
	UILabel m_LabelJob;

	GameObject m_LvMax;
	GameObject m_LvMaxWithTas;

	appUILuckIcon m_LuckIcon;
		
	UITexture m_2DTexture;
	/// <summary>
	/// Owned request for the portrait asset; it is unloaded and nulled before a new one starts in
	/// Setup, and again in Release.
	/// </summary>
	sysAssetLoader.RequestInfo m_LoadRequest = null;
	LoadPhase m_LoadPhase = LoadPhase.None;
	string m_AssetName = string.Empty;
	/// <summary>
	/// Last data passed to Setup or SetupExt; SetLevel, the extend label code, SetUpperDisp and
	/// UpdateLoad2D all read it.
	/// </summary>
	appCharaParam.Data m_Data = null;
	/// <summary>
	/// Luck values are cached so SetLevel can reapply them without the caller passing them again.
	/// </summary>
	int m_Luck = 0;
	int m_BonusLuck = 0;
	int m_ExtLuck = 0;

	/// <summary>
	/// Current extended values without pending additions. Setup compares them with the caps to
	/// choose the max badge, so Setup(DataChara) assigns them before calling Setup.
	/// </summary>
	float m_ExtHp = 0.0f;
	float m_ExtAtk = 0.0f;
	float m_ExtSpd = 0.0f;
	/// <summary>
	/// Pending additions set by SetExtAdd. They change nothing until _CalcFinalExtendValue adds
	/// them and clamps the result.
	/// </summary>
	float m_ExtAddHp = 0.0f;
	float m_ExtAddAtk = 0.0f;
	float m_ExtAddSpd = 0.0f;
	
	/// <summary>
	/// Fixed colour given to an extended label at its cap, in place of the colour tween.
	/// </summary>
	readonly Color MAX_TAS_COLOR = new Color(1f, 0.77254903f, 0f);

	//
	appUIDoubleGauge m_GaugeHpPlus;
	appUIDoubleGauge m_GaugeAtkPlus;
	appUIDoubleGauge m_GaugeSpdPlus;
	
	/// <summary>
	/// Per stat: Plus shows "+N", PlusMax shows what remains to the cap, and PlusUp shows the
	/// increase in parentheses.
	/// </summary>
	UILabel m_LabelHpPlus;
	UILabel m_LabelAtkPlus;
	UILabel m_LabelSpdPlus;
	UILabel m_LabelHpPlusMax;
	UILabel m_LabelAtkPlusMax;
	UILabel m_LabelSpdPlusMax;
	UILabel m_LabelHpPlusUp;
	UILabel m_LabelAtkPlusUp;
	UILabel m_LabelSpdPlusUp;

	/// <summary>
	/// Built only when a "&lt;stat&gt;PlusMax" child exists; _SwitchExtendAnimation starts its
	/// switch when the increase exceeds 1 and resets it otherwise.
	/// </summary>
	appFadeSwitchWidgetController m_HpFadeCtrl;
	appFadeSwitchWidgetController m_AtkFadeCtrl;
	appFadeSwitchWidgetController m_SpdFadeCtrl;

	/// <summary>
	/// Snapshot per stat: Base is from RegistExtBase; UpVal and Final are from RegistExtAdd and are
	/// clamped by _CalcFinalExtendValue. The SetUpperDisp overloads read them later.
	/// </summary>
	float m_RegBaseHpVal = 0.0f;
	float m_RegHpUpVal = 0.0f;
	float m_RegFinalHpVal = 0.0f;
	float m_RegBaseAtkVal = 0.0f;
	float m_RegAtkUpVal = 0.0f;
	float m_RegFinalAtkVal = 0.0f;
	float m_RegBaseSpdVal = 0.0f;
	float m_RegSpdUpVal = 0.0f;
	float m_RegFinalSpdVal = 0.0f;

	/// <summary>
	/// Children of the "Star" object in hierarchy order; Setup enables as many as the rarity.
	/// </summary>
	GameObject[] m_StarObjects;

	//
	GameObject m_RootObject;
	/// <summary>
	/// Created on the first Setup from the root object unless SetTweenList has supplied one.
	/// </summary>
	NGUITweenList m_TweenList = null;

	//-------------------------------------------------------
	public appUiHomeCharaInfo(GameObject root)
	{
		// Assigned first because _SetupTasObject searches under this root.
		m_RootObject = root;

		// Each stat passes its own fields by ref, so one helper fills seven fields per stat; the
		// fields stay null if the stat's root object is not found.
		_SetupTasObject(TAS_TYPE.HP, 
			ref m_GaugeHp,
			ref m_GaugeHpPlus,
			ref m_GaugeHpMax,
			ref m_LabelHpPlus,
			ref m_LabelHpPlusMax,
			ref m_LabelHpPlusUp,
			ref m_HpFadeCtrl);

		_SetupTasObject(TAS_TYPE.Attack, 
			ref m_GaugeAtk,
			ref m_GaugeAtkPlus,
			ref m_GaugeAtkMax,
			ref m_LabelAtkPlus,
			ref m_LabelAtkPlusMax,
			ref m_LabelAtkPlusUp,
			ref m_AtkFadeCtrl);

		_SetupTasObject(TAS_TYPE.Speed, 
			ref m_GaugeSpd, 
			ref m_GaugeSpdPlus,
			ref m_GaugeSpdMax,
			ref m_LabelSpdPlus,
			ref m_LabelSpdPlusMax,
			ref m_LabelSpdPlusUp,
			ref m_SpdFadeCtrl);

		m_Attribute = GameObjectUtil.FindChildComponentAll<UISprite>(m_RootObject, "attributeType", true);
		m_Weapon = GameObjectUtil.FindChildComponentAll<UISprite>(m_RootObject, "weaponType", true);
		m_LabelName = GameObjectUtil.FindChildComponentAll<UILabel>(m_RootObject, "CharaName", true);
		m_LabelLv = GameObjectUtil.FindChildComponentAll<UILabel>(m_RootObject, "LevelValue", true);
		m_LabelJob = GameObjectUtil.FindChildComponentAll<UILabel>(m_RootObject, "CharacterJobLabel", true);
		m_LvMax = GameObjectUtil.FindChildAll(m_RootObject, "LevelMax", true);
		m_LvMaxWithTas = GameObjectUtil.FindChildAll(m_RootObject, "MaxRainbow", true);
		
		//
		m_LuckIcon = new appUILuckIcon(GameObjectUtil.FindChildAll(m_RootObject, "Luck", true), true);
		// Names the child labels the luck icon drives, for base, bonus and extended luck and their
		// max markers.
		if(m_LuckIcon != null)
		{
			m_LuckIcon.SetLuckObjects("LuckLabel", "LuckMax", "BonusLuck", "ExtLuck", "ExtLuckMax");
		}

		//
		GameObject star = GameObjectUtil.FindChildAll(m_RootObject, "Star", true);
		// Without a "Star" child m_StarObjects stays null and Setup skips the stars.
		if(star != null)
		{
			Transform starRoot = star.transform;
			m_StarObjects = new GameObject[starRoot.childCount];
			for(int starIndex=0; starIndex<starRoot.childCount; starIndex++)
			{
				m_StarObjects[starIndex] = starRoot.GetChild(starIndex).gameObject;
			}
		}

		m_2DTexture = GameObjectUtil.FindChildComponentAll<UITexture>(m_RootObject, "Texture", true);
	}
	
	private void _SetupTasObject(TAS_TYPE tasType, 
		ref appUIDoubleGauge paramGauge, 
		ref appUIDoubleGauge plusGauge, 
		ref appUIDoubleGauge maxGauge,
		ref UILabel plusLabel,
		ref UILabel plusMaxLabel,
		ref UILabel plusUpLabel,
		ref appFadeSwitchWidgetController fadeCtrl)
	{
		// No matching child leaves every ref argument untouched, and callers null-check each
		// field.
		GameObject tasRoot = GameObjectUtil.FindChildAll(m_RootObject, tasType.ToString(), true);
		if(tasRoot != null)
		{
			GameObject gaugeRoot = GameObjectUtil.FindChildAll(tasRoot, tasType.ToString()+"Gauges", true);
			// Falls back to the stat root itself when there is no "<stat>Gauges" container.
			if(gaugeRoot == null) gaugeRoot = tasRoot;

			// Three gauge components go on the same object, each driving a different front sprite,
			// all starting at 0 out of GAUGE_VALUE_MAX. Only this base gauge gets a number label.
			paramGauge = gaugeRoot.AddComponent<appUIDoubleGauge>();
			paramGauge.SetFrontSprite(tasType.ToString()+"Gauge");
			paramGauge.AddLabel(tasType.ToString()+"Label", appUIDoubleGauge.LABEL_TYPE.NOW_ONLY);
			paramGauge.InitValue(0.0f, 0.0f, GAUGE_VALUE_MAX);
			paramGauge.Open();

			//ExtendValue
			plusGauge = gaugeRoot.AddComponent<appUIDoubleGauge>();
			plusGauge.SetFrontSprite(tasType.ToString()+"GaugePlus");
			plusGauge.InitValue(0.0f, 0.0f, GAUGE_VALUE_MAX);
			plusGauge.Open();
		
			//Max
			maxGauge = gaugeRoot.AddComponent<appUIDoubleGauge>();
			maxGauge.SetFrontSprite(tasType.ToString()+"GaugeMax");
			maxGauge.InitValue(0.0f, 0.0f, GAUGE_VALUE_MAX);
			maxGauge.Open();

			//
			plusLabel = GameObjectUtil.FindChildComponentAll<UILabel>(tasRoot, tasType.ToString()+"PlusLabel", true);
			plusMaxLabel = GameObjectUtil.FindChildComponentAll<UILabel>(tasRoot, tasType.ToString()+"PlusMaxLabel", true);
			plusUpLabel = GameObjectUtil.FindChildComponentAll<UILabel>(tasRoot, tasType.ToString()+"PlusUpLabel", true);

			// The fade controller exists only if the "<stat>PlusMax" object is present, which also
			// changes how SetExtendLabel shows the max label.
			GameObject fadeObject = GameObjectUtil.FindChildAll(tasRoot, tasType.ToString()+"PlusMax", true);
			if(fadeObject != null)
			{
				fadeCtrl = new appFadeSwitchWidgetController(fadeObject, tasType.ToString()+"PlusMaxLabel", tasType.ToString()+"PlusUp");
				fadeCtrl.Setup();
			}
		}
	}

	/////////////////////////////////////////////////
    public void Release()
    {
		// Each controller is released once and nulled, so calling Release again skips it.
		if(m_HpFadeCtrl != null)
		{
			m_HpFadeCtrl.Release();
			m_HpFadeCtrl = null;
		}

		if(m_AtkFadeCtrl != null)
		{
			m_AtkFadeCtrl.Release();
			m_AtkFadeCtrl = null;
		}

		if(m_SpdFadeCtrl != null)
		{
			m_SpdFadeCtrl.Release();
			m_SpdFadeCtrl = null;
		}


		// Drops the texture reference before unloading the request that loaded it.
		if(m_2DTexture != null)
		{
			m_2DTexture.mainTexture = null;
		}

		if(m_LoadRequest != null)
		{
			m_LoadRequest.Unload();
			m_LoadRequest = null;
		}
    }

	/////////////////////////////////////////////////		
	public void Setup(long charaDataId)
	{
		appNetworkElement.DataChara chara;
		// Hides the whole panel when no stored data matches the id.
		if(appPlayerPrefs.TryGetCharaData(charaDataId, out chara))
		{
			Setup(chara);
		}
		else 
		{
			SetActive(false);
		}
	}

	public void Setup(int charaId, int lv, int luck, int bonus, int ext)
	{
		// GetData's result may be null, and the main Setup then falls back to default texts.
		appCharaParam.Data data = appCharaParam.GetData(charaId);
		Setup(data, lv, luck, bonus, ext);
	}
	
	public void Setup(appNetworkElement.DataChara chara)
	{
		// Does nothing when the param root is not appCharaParam.Data. The extended values are
		// stored before Setup so the max badge uses them, and SetupExt runs after Setup so m_Data
		// is already set.
		appCharaParam.Data data = (chara.param != null) ? chara.param.root as appCharaParam.Data : null;
		if(data != null)
		{
			m_ExtHp = chara.realExtHp;
			m_ExtAtk = chara.realExtAtk;
			m_ExtSpd = chara.realExtSpd;

			Setup(
				data,
				(int)chara.level,
				chara.luck,
				chara.bonus_luck,
				chara.extend_luck);
			
			SetupExt(
				data, 
				(int)chara.level, 
				chara.realExtHp, 
				chara.realExtAtk, 
				chara.realExtSpd);
		}
	}

	public void Setup(
		appCharaParam.Data paramData, 
		int lv, 
		int luck, 
		int bonus, 
		int ext)
	{
		//デフォルト値
		//本来はNULLになることはない
		//が、万が一配置するようなことがあった場合に、見れるように最低限の表示ができるデフォルト値を入れておく
		bool isMaxAll = true;
		// If paramData is null, these defaults feed the name, job, stars and level limit. The
		// random stats reach the gauges only when paramData exists but GetParam(lv) returns null.
		string workerstr = "ファイター";
		string jobstr = "剣士";
		// The integer Random.Range excludes its upper bound, so the fallback rarity is 1 to 5 and
		// the stats are 1 to 39999.
		int worker_star = UnityEngine.Random.Range(1,6);
		float life = UnityEngine.Random.Range(1,GAUGE_VALUE_MAX);
		float atk = UnityEngine.Random.Range(1,GAUGE_VALUE_MAX);
		float spd = UnityEngine.Random.Range(1,GAUGE_VALUE_MAX);

		int lvmax = 100;
		bool existExtAddValue = false;

		// Cached before any early branch so SetLevel and SetupExt see this call's inputs.
		m_Data = paramData;
		m_Luck = luck;
		m_BonusLuck = bonus;
		m_ExtLuck = ext;

		if(paramData != null)
		{
			workerstr = paramData.GetName();
			worker_star = paramData.GetRarity();

			if(m_Attribute != null)
			{
				m_Attribute.spriteName = appUIUtil.GetAttributeIconName(paramData.GetAttrType());
			}

			if(m_Weapon != null)
			{
				m_Weapon.spriteName = appUIUtil.GetWeaponIconName(paramData.GetWeaponType());
			}

			// The job type name is the message key; a missing message keeps the default job text.
			appMessageParam.Message message = appMessageParam.GetMessage(appMessageParam.Category.UI, "Unit", "Job", paramData.GetJobType().ToString());
			if(message != null)
			{
				jobstr = message.GetString();
			}
			
			appCharaParam.Data.Param charaParam = paramData.GetParam(lv);
			if(charaParam != null)
			{
				life = charaParam.GetLife();
				atk = charaParam.GetAtk();
				spd = charaParam.GetMoveSpeed();
			}
			
			lvmax = paramData.GetLvMax();

			//ExtendValue
			float extHP   = charaParam != null ? Mathf.Floor(charaParam.GetExtLifeMax() * 0.001f) : 0.0f;
			float extAtk  = charaParam != null ? Mathf.Floor(charaParam.GetExtAtkMax() * 0.001f) : 0.0f;
			float extSpd  = charaParam != null ? Mathf.Floor(charaParam.GetExtSpdMax() * 0.001f) : 0.0f;
			
			existExtAddValue = true;
			existExtAddValue &= (m_ExtHp  >= extHP  && extHP  >= 1);
			existExtAddValue &= (m_ExtAtk >= extAtk && extAtk >= 1);
			existExtAddValue &= (m_ExtSpd >= extSpd && extSpd >= 1);

			//Param
			if(m_GaugeHp != null)
			{	
				m_GaugeHp.SetValue(life);
			}

			if(m_GaugeAtk != null)
			{
				m_GaugeAtk.SetValue(atk);
			}

			if(m_GaugeSpd != null)
			{
				m_GaugeSpd.SetValue(spd);
			}
			
			//Max
			appCharaParam.Data.Param charaParamMax = paramData.GetParam(paramData.GetLvMax());
			if(charaParamMax != null)
			{
				//HP
				if(m_GaugeHpMax != null)
				{
					float lifeMax = charaParamMax.GetLife();
					float extHpMax = charaParamMax.GetExtLifeMax() * 0.001f;
					m_GaugeHpMax.SetValue(lifeMax + extHpMax);
				}

				//Attack
				if(m_GaugeAtkMax != null)
				{
					float atkMax = charaParamMax.GetAtk();
					float extAtkMax = charaParamMax.GetExtAtkMax() * 0.001f;
					m_GaugeAtkMax.SetValue(atkMax + extAtkMax);
				}

				//Speed
				if(m_GaugeSpdMax != null)
				{
					float spdMax = charaParamMax.GetMoveSpeed();
					float extSpdMax = charaParamMax.GetExtSpdMax() * 0.001f;
					m_GaugeSpdMax.SetValue(spdMax + extSpdMax);
				}
			}
		}

		bool isMax = lv >= lvmax;

		/////////////////////////////////////////////////////
		if(m_LabelLv != null)
		{
			m_LabelLv.text = lv.ToString();
			// The numeric level is hidden at max, where LevelMax or MaxRainbow shows instead.
			m_LabelLv.gameObject.SetActive(!isMax);
		}

		/////////////////////////////////////////////////////
		if(m_LvMax != null)
		{
			m_LvMax.SetActive(isMax && !existExtAddValue);
		}

		if(m_LvMaxWithTas != null)
		{
			// isMaxAll is always true here, so this reduces to isMax && existExtAddValue, and the
			// two max badges never show together.
			m_LvMaxWithTas.SetActive(isMax && existExtAddValue == isMaxAll);
		}

		/////////////////////////////////////////////////////
		if(m_LabelName != null)
		{
			m_LabelName.text = workerstr;
		}
		
		if(m_LuckIcon != null)
		{
			m_LuckIcon.SetLuckValue(luck, bonus, ext);
		}

		if(m_LabelJob != null)
		{
			m_LabelJob.text = jobstr;
		}

		/////////////////////////////////////////////////////
		if(m_StarObjects != null)
		{
			for(int starIndex=0; starIndex<m_StarObjects.Length; starIndex++)
			{
				// Rarity 3 enables stars 0, 1 and 2 and disables the rest.
				m_StarObjects[starIndex].SetActive(starIndex < worker_star);
			}
		}

		/////////////////////////////////////////////////////
		if( m_TweenList == null )
		{
			m_TweenList = new NGUITweenList();
			m_TweenList.Initialize(m_RootObject,true);
		}

		if( m_TweenList != null )
		{
			NGUITweenList.Group _idleAnim = null;
		
			// Missing groups return null and are skipped.
			_idleAnim = m_TweenList.GetGroup( TWEEN_LEVEL_MAX );
			if( _idleAnim != null )
			{
				_idleAnim.Play( true, true );
			}
			
			_idleAnim = m_TweenList.GetGroup( TWEEN_TAS_OVER );
			if( _idleAnim != null )
			{
				_idleAnim.Play( true, true );
			}
		}

		/////////////////////////////////////////////////////
		if(m_2DTexture != null)
		{
			// Every Setup clears the portrait and unloads the previous request, so SetLevel also
			// reloads it. The phase becomes Start even without an asset, but UpdateLoad2D needs a
			// request, so the portrait then stays empty.
			m_2DTexture.mainTexture = null;

			if(m_LoadRequest != null)
			{
				m_LoadRequest.Unload();
				m_LoadRequest = null;
			}

			appObjectData.AssetBase asset = (paramData != null) ? paramData.GetAsset() : null;
			if(asset != null)
			{
				m_AssetName = asset.GetFileName();
				m_LoadRequest = appAsset.loader.Load(false, "prefabs/chara/" + m_AssetName);
			}

			m_LoadPhase = LoadPhase.Start;
		}
	}

	public void SetupExt(appCharaParam.Data data, int lv, float in_extHp, float in_extAtk, float in_extSpd)
	{
		if(m_Data != null)
		{
			// A different character replaces the cached data and logs an error instead of
			// stopping.
			if(data.GetIdToLong() != m_Data.GetIdToLong())
			{
				m_Data = data;
				appDebugMenu.LogError("appUiHomeCharaInfo change charaParam");
			}
		}
		else 
		{
			m_Data = data;
		}

		//ExtendValue
		float extHp = in_extHp;
		float extAtk = in_extAtk;
		float extSpd = in_extSpd;
		
		//add
		_CalcFinalExtendValue(out extHp, out extAtk, out extSpd, in_extHp, in_extAtk, in_extSpd);

		// Recomputes the same clamped values internally and needs m_Data set, which the branch
		// above guarantees.
		SetupExtendLabel(in_extHp, in_extAtk, in_extSpd);

		// Plus gauges show the stat at the given level plus the final extended value, for example
		// life 1200 plus 25 gives 1225.
		appCharaParam.Data.Param charaParam = data.GetParam(lv);
		if(charaParam != null)
		{
			//HP
			if(m_GaugeHpPlus != null)
			{
				//ExtendValue
				float lifeMax = charaParam.GetLife();
				m_GaugeHpPlus.SetValue(lifeMax + extHp);
			}

			//Attack
			if(m_GaugeAtkPlus != null)
			{
				//ExtendValue
				float atkMax = charaParam.GetAtk();
				m_GaugeAtkPlus.SetValue(atkMax + extAtk);
			}

			//Speed
			if(m_GaugeSpdPlus != null)
			{
				//ExtendValue
				float spdMax = charaParam.GetMoveSpeed();
				m_GaugeSpdPlus.SetValue(spdMax + extSpd);
			}
		}

		//
		if(m_Data != null)
		{
			float sum = 0.0f;
			// Remaining to the cap, floored at zero and written with no decimals into the
			// message's "<n>" placeholder: cap 30000 * 0.001 = 30 and final 25 give "5".
			string overStrHeader = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Params", "tas_missing");
			string overStr = "";

			if(m_LabelHpPlusMax != null)
			{
				sum = m_Data.GetExtLifeMax() * 0.001f;
				sum = Mathf.Max(sum - extHp, 0.0f);
				overStr = overStrHeader.Replace("<n>", sum.ToString("0"));
				m_LabelHpPlusMax.text = overStr;
			}

			if(m_LabelAtkPlusMax != null)
			{
				sum = m_Data.GetExtAtkMax() * 0.001f;
				sum = Mathf.Max(sum - extAtk, 0.0f);
				overStr = overStrHeader.Replace("<n>", sum.ToString("0"));
				m_LabelAtkPlusMax.text = overStr;
			}

			if(m_LabelSpdPlusMax != null)
			{
				sum = m_Data.GetExtSpdMax() * 0.001f;
				sum = Mathf.Max(sum - extSpd, 0.0f);
				overStr = overStrHeader.Replace("<n>", sum.ToString("0"));
				m_LabelSpdPlusMax.text = overStr;
			}
		}
	}

	/////////////////////////////////////////////////
	public void SetUpperDisp()
	{
		if(m_Data == null)
		{
			return;
		}

		// Uses the RegistExtAdd snapshot; the stat counts as final when the registered result
		// matches the cap within float tolerance.
		bool isFinalExt = Mathf.Approximately(m_RegFinalHpVal, m_Data.GetExtLifeMax() * 0.001f);
		SetExtendLabelUpperDisp(m_LabelHpPlus, m_LabelHpPlusUp, m_RegHpUpVal, m_HpFadeCtrl, isFinalExt);

		isFinalExt = Mathf.Approximately(m_RegFinalAtkVal, m_Data.GetExtAtkMax() * 0.001f);
		SetExtendLabelUpperDisp(m_LabelAtkPlus, m_LabelAtkPlusUp, m_RegAtkUpVal, m_AtkFadeCtrl, isFinalExt);

		isFinalExt = Mathf.Approximately(m_RegFinalSpdVal, m_Data.GetExtSpdMax() * 0.001f);
		SetExtendLabelUpperDisp(m_LabelSpdPlus, m_LabelSpdPlusUp, m_RegSpdUpVal, m_SpdFadeCtrl, isFinalExt);
	}

	public void SetUpperDisp(appNetworkElement.DataChara chara)
	{
		if(m_Data == null)
		{
			return;
		}

		// The increase is the live value minus the RegistExtBase value, clamped to 0 through the
		// cap. Base 10, live 14 and cap 30 give 4, which is over 1, so the label turns green and
		// the fade switches.
		float baseMax = m_Data.GetExtLifeMax() * 0.001f;
		float addVal = Mathf.Clamp(chara.realExtHp - m_RegBaseHpVal, 0.0f, baseMax);
		bool isFinalExt = Mathf.Approximately(chara.realExtHp, baseMax);
		SetExtendLabelUpperDisp(m_LabelHpPlus, m_LabelHpPlusUp, addVal, m_HpFadeCtrl, isFinalExt);

		baseMax = m_Data.GetExtAtkMax() * 0.001f;
		addVal = Mathf.Clamp(chara.realExtAtk - m_RegBaseAtkVal, 0.0f, baseMax);
		isFinalExt = Mathf.Approximately(chara.realExtAtk, baseMax);
		SetExtendLabelUpperDisp(m_LabelAtkPlus, m_LabelAtkPlusUp, addVal, m_AtkFadeCtrl, isFinalExt);

		baseMax = m_Data.GetExtSpdMax() * 0.001f;
		addVal = Mathf.Clamp(chara.realExtSpd - m_RegBaseSpdVal, 0.0f, baseMax);
		isFinalExt = Mathf.Approximately(chara.realExtSpd, baseMax);
		SetExtendLabelUpperDisp(m_LabelSpdPlus, m_LabelSpdPlusUp, addVal, m_SpdFadeCtrl, isFinalExt);
	}
	
	/////////////////////////////////////////////////
	public void Update()
	{
		// Must run every frame; it advances the fade controllers and completes the portrait load.
		float deltaTime = sysTimerManager.DeltaTime;

		if(m_HpFadeCtrl != null)
		{
			m_HpFadeCtrl.Update(deltaTime);
		}

		if(m_AtkFadeCtrl != null)
		{
			m_AtkFadeCtrl.Update(deltaTime);
		}
		
		if(m_SpdFadeCtrl != null)
		{
			m_SpdFadeCtrl.Update(deltaTime);
		}

		UpdateLoad2D();
	}

	private void UpdateLoad2D()
	{
		if(m_2DTexture == null)
		{
			return;
		}

		if(m_LoadRequest != null && m_LoadPhase == LoadPhase.Start)
		{
			// Waits while the loader is busy, checking again on the next Update.
			if (m_LoadRequest.isBusy)
			{
				return;
			}

			appObjectData.AssetBase asset = m_Data.GetAsset();
			if(asset != null)
			{
				// The file name comes from the asset's 2D name plus ".png", and the widget is
				// resized to the texture's pixel size.
				Texture2D tex2d = m_LoadRequest.LoadObject<Texture2D>(asset.Get2DOutGameName() + ".png");
				if(tex2d != null)
				{
					m_2DTexture.mainTexture = tex2d as Texture;
					m_2DTexture.width  = m_2DTexture.mainTexture.width;
					m_2DTexture.height = m_2DTexture.mainTexture.height;
				}
			}

			// Marked Loaded even when no texture was found, so a failed load is not retried until
			// the next Setup.
			m_LoadPhase = LoadPhase.Loaded;
		}
	}
	
	/////////////////////////////////////////////////
	public void SetTweenList( NGUITweenList twList )
	{
		// Calling this before the first Setup stops Setup from building its own list; a later call
		// replaces the list in use.
		m_TweenList = twList;
	}

	public void SetLevel( int lv )
	{
		if(m_Data == null)
		{
			return;
		}

		// Reapplies everything with the cached luck, which also restarts the portrait load.
		Setup(
			m_Data,
			lv,
			m_Luck,
			m_BonusLuck,
			m_ExtLuck);
	}

	public void ChangeLevel( int lv, bool isAnim )
	{
		SetLevel(lv);
		
		// Acts only if the level-up group exists and has tweens; without animation it is reset and
		// stopped.
		NGUITweenList.Group animGroup = m_TweenList.GetGroup(TWEEN_LEVEL_UP);
		if(animGroup != null && animGroup.tweens.Length>0)
		{
			if(isAnim)
			{
				animGroup.Play();
			}
			else 
			{
				animGroup.Reset();
				animGroup.Stop();
			}
		}
	}
	
	/////////////////////////////////////////////////
	public void SetExtAdd(float hp, float atk, float spd)
	{
		// Widgets are not refreshed here; the values apply on the next SetupExt, SetupExtendLabel
		// or RegistExtAdd.
		m_ExtAddHp = hp;
		m_ExtAddAtk = atk;
		m_ExtAddSpd = spd;
	}

	public void ClearExtAdd()
	{
		m_ExtAddHp = 0.0f;
		m_ExtAddAtk = 0.0f;
		m_ExtAddSpd = 0.0f;
	}

	public void SetActive(bool isActive)
	{
		// Toggles the whole panel root, which Setup(long) also uses to hide it.
		if(m_RootObject != null)
		{
			m_RootObject.SetActive(isActive);
		}
	}

	/////////////////////////////////////////////////
	void _CalcFinalExtendValue(out float extHp, out float extAtk, out float extSpd, float in_extHp, float in_extAtk, float in_extSpd)
	{
		extHp = in_extHp;
		extAtk = in_extAtk;
		extSpd = in_extSpd;

		// Side effect: these fields always hold the inputs without the pending addition.
		m_ExtHp = extHp;
		m_ExtAtk = extAtk;
		m_ExtSpd = extSpd;

		extHp += m_ExtAddHp;
		extAtk += m_ExtAddAtk;
		extSpd += m_ExtAddSpd;

		// Without data the sum is not clamped; with data a negative sum becomes 0 and anything
		// above the cap becomes the cap.
		if(m_Data != null)
		{
			extHp = Mathf.Clamp(extHp, 0.0f, m_Data.GetExtLifeMax() * 0.001f);
			extAtk = Mathf.Clamp(extAtk, 0.0f, m_Data.GetExtAtkMax() * 0.001f);
			extSpd = Mathf.Clamp(extSpd, 0.0f, m_Data.GetExtSpdMax() * 0.001f);
		}
	}
	
	public void RegistExtBase(float extHp, float extAtk, float extSpd)
	{
		// Read only by SetUpperDisp(DataChara) as the reference for the live increase.
		m_RegBaseHpVal = extHp;
		m_RegBaseAtkVal = extAtk;
		m_RegBaseSpdVal = extSpd;
	}

	public void RegistExtAdd(appCharaParam.Data data, float in_extHp, float in_extAtk, float in_extSpd)
	{
		float extHp = in_extHp;
		float extAtk = in_extAtk;
		float extSpd = in_extSpd;

		// Input 28, addition 5 and cap 30 give Final 30 and UpVal 2. A lowering result gives UpVal
		// 0.
		_CalcFinalExtendValue(out extHp, out extAtk, out extSpd, in_extHp, in_extAtk, in_extSpd);

		m_RegFinalHpVal  = extHp;
		m_RegHpUpVal  = extHp  - in_extHp;
		m_RegHpUpVal  = Mathf.Max(m_RegHpUpVal, 0.0f);

		m_RegFinalAtkVal = extAtk;
		m_RegAtkUpVal = extAtk - in_extAtk;
		m_RegAtkUpVal = Mathf.Max(m_RegAtkUpVal, 0.0f);

		m_RegFinalSpdVal = extSpd;
		m_RegSpdUpVal = extSpd - in_extSpd;
		m_RegSpdUpVal = Mathf.Max(m_RegSpdUpVal, 0.0f);
	}
	
	public void ResetRegistedExtAdd()
	{
		// Only the increases are zeroed; the Final and Base values are kept.
		m_RegHpUpVal  = 0;
		m_RegAtkUpVal = 0;
		m_RegSpdUpVal = 0;
	}
		
	public void SetupExtendLabel(float in_extHp, float in_extAtk, float in_extSpd)
	{
		//ExtendValue
		float extHp = in_extHp;
		float extAtk = in_extAtk;
		float extSpd = in_extSpd;
		
		// Dereferences m_Data, so it must not be called before a Setup or SetupExt has stored
		// data.
		_CalcFinalExtendValue(out extHp, out extAtk, out extSpd, in_extHp, in_extAtk, in_extSpd);

		bool isFinalExt = Mathf.Approximately(extHp, m_Data.GetExtLifeMax() * 0.001f);
		SetExtendLabel(m_LabelHpPlus, m_LabelHpPlusUp, m_LabelHpPlusMax, extHp, in_extHp, m_ExtAddHp, m_HpFadeCtrl, isFinalExt);

		isFinalExt = Mathf.Approximately(extAtk, m_Data.GetExtAtkMax() * 0.001f);
		SetExtendLabel(m_LabelAtkPlus, m_LabelAtkPlusUp, m_LabelAtkPlusMax, extAtk, in_extAtk, m_ExtAddAtk, m_AtkFadeCtrl, isFinalExt);

		isFinalExt = Mathf.Approximately(extSpd, m_Data.GetExtSpdMax() * 0.001f);
		SetExtendLabel(m_LabelSpdPlus, m_LabelSpdPlusUp, m_LabelSpdPlusMax, extSpd, in_extSpd, m_ExtAddSpd, m_SpdFadeCtrl, isFinalExt);
	}

	void SetExtendLabel(UILabel label, UILabel upperLabel, UILabel maxLabel, float realVal, float calcVal, float addVal, appFadeSwitchWidgetController fadeCtrl, bool isMax)
	{
		if(label == null)
		{
			return;
		}

		// "+N" with no decimals, hidden when the final value is 0.
		label.text = "+"+ realVal.ToString("0");
		label.gameObject.SetActive(realVal > 0.0f);

		if(maxLabel != null)
		{
			// At the cap the max label shows only when a fade controller exists to manage it.
			maxLabel.gameObject.SetActive(!isMax || fadeCtrl != null);
		}

		// Increase caused by the pending addition after clamping, compared below with the
		// requested addition.
		float regVal = realVal - calcVal;
		if(upperLabel != null)
		{
			if(regVal < 0.0f)
			{
				regVal = 0.0f;
			}
			
			if(regVal > 1.0f)
			{
				//+1以上あれば、MAXからスタート
				isMax = false;
			}
			
			//元が-でない限り、増加しているはずなので、floorが大きい方が減る
			bool isMinus = Mathf.FloorToInt(regVal) < Mathf.FloorToInt(addVal);
			if(isMinus)
			{
				upperLabel.text = "([ff0000]"+ regVal.ToString("0")+"[-])";
			}
			else 
			{
				upperLabel.text = regVal.ToString("(0)");
			}
		}

		//
		_SwitchExtendAnimation(label, regVal, fadeCtrl, isMax);
	}

	void SetExtendLabelUpperDisp(UILabel label, UILabel upperLabel, float regVal, appFadeSwitchWidgetController fadeCtrl, bool isMax)
	{
		if(label == null)
		{
			return;
		}

		if(upperLabel != null)
		{
			// Unlike SetExtendLabel this takes the increase directly and never shows red.
			upperLabel.text = (regVal).ToString("(0)");
		}

		if(regVal > 1.0f)
		{
			isMax = false;
		}
		
		_SwitchExtendAnimation(label, regVal, fadeCtrl, isMax);
	}

	void _SwitchExtendAnimation(UILabel label, float regVal, appFadeSwitchWidgetController fadeCtrl, bool isMax)
	{
		// Strictly over 1, so an increase of exactly 1 counts as not over.
		bool isOver = regVal > 1.0f;

		if(label != null)
		{
			// Includes inactive children so hidden tweeners are reconfigured too.
			var tweeners = label.gameObject.GetComponentsInChildren<UITweener>(true);
			for(int tweenIndex=0; tweeners != null && tweenIndex<tweeners.Length; tweenIndex++)
			{
				TweenColor tw = tweeners[tweenIndex] as TweenColor;
				if(tw != null)
				{
					// At the cap, colour tweens are disabled and skip PlayForward through
					// continue, while other tweeners still play. Below the cap the colour tween
					// targets green for an increase over 1 and red otherwise.
					if(isMax)
					{
						tw.enabled = false;
						label.color = MAX_TAS_COLOR;
						continue;
					}
					else 
					{
						tw.enabled = true;

						if(isOver)
						{
							tw.to = Color.green;
						}
						else 
						{
							tw.to = Color.red;
						}
					}
				}

				tweeners[tweenIndex].PlayForward();
			}
		}

		// The fade controller switches only for an increase over 1 and resets otherwise.
		if(fadeCtrl != null)
		{
			if(isOver)
			{
				fadeCtrl.StartSwitch();
			}
			else 
			{
				fadeCtrl.Reset();
			}
		}
	}
}

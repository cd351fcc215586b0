/*
 * Describes a boss action group: an optional lead action (preAct), a weighted list of ActionInfo
 * entries, and TransformInfo rules that name the group to move to next. Each ActionInfo steps
 * through an ordered list of ActionIdInfo entries by index, and the group remembers which
 * ActionInfo is active. The expected order is to fill the entries, call CreateProbSelect, then
 * call SelectAction for each pick and step through the returned entry with IncrementActIdx and
 * haveNextAction. CheckTranslate finds a transition, and ResetOnTranslate restarts the lead action
 * and the pick count. Every class round-trips through sysJson with Export and either Import
 * overload, which read the same keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class sysActionGroup
{
    /// <summary>
    /// Stored in json as its int value under "condId", so reordering the members changes what saved
    /// data means.
    /// </summary>
    public enum TranslateId
    {
        LIFE_REDUCE,
        ACTION_COUNT,
        NONE,
    };

    /// <summary>
    /// One transition rule. When the predicate given to CheckTranslate accepts it, the group
    /// reports translateDstId. translateMaxCount caps how often the rule can fire, and -1 means no
    /// cap.
    /// </summary>
    [System.Serializable]
    public class TransformInfo
    {
        public const int TRANS_DST_PRE_ACTGRP = -1;
        public TranslateId translateId;
        public int translateDstId;
        public int translateMaxCount;
        public int valueInt;
        public float valueFloat;
        public string valueString;

        /// <summary>
        /// Number of times this rule has fired. It is neither exported nor imported, so loaded
        /// rules start at zero, but Copy carries it over.
        /// </summary>
        private int translateCount;

        public TransformInfo()
        {
            translateId = TranslateId.NONE;
            translateDstId = 0;
            translateMaxCount = -1;

            valueInt = 0;
            valueFloat = 0.0f;
            valueString = string.Empty;

            translateCount = 0;
        }

        public void Copy(TransformInfo info)
        {
            if (info != null)
            {
                this.translateId = info.translateId;
                this.translateDstId = info.translateDstId;
                this.translateMaxCount = info.translateMaxCount;

                this.valueInt = info.valueInt;
                this.valueFloat = info.valueFloat;
                this.valueString = info.valueString;

                this.translateCount = info.translateCount;
            }
        }

        public void AddTranslateCount()
        {
            translateCount++;
        }

        /// <summary>
        /// Example: with translateMaxCount 2 the rule is enabled while translateCount is 0 or 1 and
        /// disabled after the second AddTranslateCount. A cap of 0 disables it from the start.
        /// </summary>
        public bool IsEnable()
        {
            if (translateMaxCount == -1)
                return true;

            return (translateCount < translateMaxCount);
        }

        public sysJson Export()
        {
            sysJson json = new sysJson(sysJson.Type.OBJECT);

            json.AddField("condId", (int)translateId);
            json.AddField("dstGrpId", translateDstId);
            json.AddField("maxCnt", translateMaxCount);

            json.AddField("vInt", valueInt);
            json.AddField("vFloat", valueFloat);
            json.AddField("vString", valueString);

            return json;
        }

        /// <summary>
        /// Missing keys take the reader defaults, except "maxCnt", which defaults to -1 so an
        /// absent cap means unlimited. translateCount is left untouched.
        /// </summary>
        public bool Import(IDictionary json)
        {
            if(json == null)
                return false;

            translateId = (TranslateId)MiniJSONUtil.GetSafeInt(json, "condId");
            translateDstId = MiniJSONUtil.GetSafeInt(json, "dstGrpId");
            translateMaxCount = MiniJSONUtil.GetSafeInt(json, "maxCnt", -1);
            valueInt = MiniJSONUtil.GetSafeInt(json, "vInt");
            valueFloat = MiniJSONUtil.GetSafeFloat(json, "vFloat");
            valueString = MiniJSONUtil.GetSafeString(json, "vString");

            return true;
        }

        public bool Import(sysJson json)
        {
            if (json == null)
                return false;

            translateId = (TranslateId)json.GetFieldInt("condId");
            translateDstId = json.GetFieldInt("dstGrpId");
            translateMaxCount = json.GetFieldInt("maxCnt", -1);

            valueInt = json.GetFieldInt("vInt");
            valueFloat = json.GetFieldFloat("vFloat");
            valueString = json.GetFieldString("vString");

            return true;
        }
    }

	/// <summary>
	/// Delegates with id 0, so the group gets actId 1 and the name "01_".
	/// </summary>
	public sysActionGroup() : this(0)
	{
	}

	public sysActionGroup(int id)
	{
		this.preAct = null;
		actionInfos = new List<ActionInfo>();
        transformInfos = new List<TransformInfo>();
		
		this.minDelayTime = 0.0f;
		this.maxDelayTime = 0.0f;

		// The stored id is one higher than the argument: sysActionGroup(0) yields actId 1 and
		// actGroupName "01_", and sysActionGroup(11) yields 12 and "12_". Ids above 98 produce
		// three digits.
		++id;
		this.actGroupName = id.ToString("00") + "_";
		this.actId = id;
	}

    /// <summary>
    /// One weighted choice of the group. prob is its weight for the selector, actionIdList is the
    /// ordered sequence of steps played once it is chosen, and count records how many times it was
    /// picked.
    /// </summary>
    [System.Serializable]
    public class ActionInfo
	{
        /// <summary>
        /// A single step: the action to run and the delay range before it, plus an animation name
        /// and a dstPhase that are saved and loaded only for serial steps.
        /// </summary>
        public class ActionIdInfo
        {
            public int actionId;
            public bool isSerial;
            public string lerpAnmName = string.Empty;
            public appBossAction_Attack.Phase dstPhase = appBossAction_Attack.Phase.Fire;

            public float minDelayTime;
            public float maxDelayTime;

            public ActionIdInfo() : this(0)
            {

            }

            public ActionIdInfo(int actId)
            {
                actionId = actId;

                isSerial = false;
                lerpAnmName = string.Empty;
                dstPhase = appBossAction_Attack.Phase.Fire;

                minDelayTime = 0.0f;
                maxDelayTime = 0.0f;
            }

            public void Copy(ActionIdInfo info)
            {
                if (info != null)
                {
                    this.actionId = info.actionId;

                    this.isSerial = info.isSerial;
                    this.lerpAnmName = info.lerpAnmName;
                    this.dstPhase = info.dstPhase;

                    this.minDelayTime = info.minDelayTime;
                    this.maxDelayTime = info.maxDelayTime;
                }
            }

            public sysJson Export()
            {
                sysJson json = new sysJson(sysJson.Type.OBJECT);
                json.AddField("actId", actionId);
                // The serial-only fields are written only when isSerial is true, matching Import,
                // which reads them only when "serial" is true.
                if (isSerial)
                {
                    json.AddField("serial", isSerial);
                    json.AddField("anmName", lerpAnmName);
                    json.AddField("dstPhase", (int)dstPhase);
                }
                json.AddField("minDelayTime", minDelayTime);
                json.AddField("maxDelayTime", maxDelayTime);
                return json;
            }

            public bool Import(IDictionary json)
            {
                if (json == null)
                    return false;

                actionId = MiniJSONUtil.GetSafeInt(json, "actId");
                isSerial = MiniJSONUtil.GetSafeBool(json, "serial", false);
                if (isSerial)
                {
                    lerpAnmName = MiniJSONUtil.GetSafeString(json, "anmName");
                    // When a serial entry lacks "dstPhase" it loads as End, while the
                    // constructor default is Fire.
                    dstPhase = (appBossAction_Attack.Phase)MiniJSONUtil.GetSafeInt(json, "dstPhase", (int)appBossAction_Attack.Phase.End);
                }
                minDelayTime = MiniJSONUtil.GetSafeFloat(json, "minDelayTime");
                maxDelayTime = MiniJSONUtil.GetSafeFloat(json, "maxDelayTime");
                return true;
            }

            public bool Import(sysJson json)
            {
                if (json == null)
                    return false;

                actionId = json.GetFieldInt("actId");
                isSerial = json.GetFieldBool("serial", false);
                if (isSerial)
                {
                    lerpAnmName = json.GetFieldString("anmName");
                    // Same End fallback as the dictionary overload when "dstPhase" is absent.
                    dstPhase = (appBossAction_Attack.Phase)json.GetFieldInt("dstPhase", (int)appBossAction_Attack.Phase.End);
                }
                minDelayTime = json.GetFieldFloat("minDelayTime");
                maxDelayTime = json.GetFieldFloat("maxDelayTime");
                return true;
            }

            /// <summary>
            /// Equal bounds return the value directly. Otherwise UnityEngine.Random.Range draws a
            /// float within the span, so bounds of 0.5 and 1.5 can give any value between them.
            /// </summary>
            public float CalcDelayTime()
            {
                if (minDelayTime == maxDelayTime)
                    return minDelayTime;

                return Random.Range(minDelayTime, maxDelayTime);
            }

        };

		/// <summary>
		/// Stays -1 until Export or Import assigns it. The selector built in CreateProbSelect
		/// compares entries by this id.
		/// </summary>
		private int uniqId;

        public List<ActionIdInfo> actionIdList;

		public float prob;

		/// <summary>
		/// Index of the current step in actionIdList. A value equal to Count means the sequence is
		/// finished.
		/// </summary>
		private int currentActIdx;
		private int count;

		public ActionInfo()
		{
			uniqId = -1;
            actionIdList = new List<ActionIdInfo>();
            // Starts with one placeholder step whose actionId is 0. The single-number form of
            // "actIds" in Import writes into this slot.
            actionIdList.Add(new ActionIdInfo(0));
		    prob = 0.0f;
		}

		/// <summary>
		/// Starts from an empty list rather than the placeholder, so the copy holds exactly the
		/// source's non-null steps. uniqId, currentActIdx and count are not copied.
		/// </summary>
		public ActionInfo(ActionInfo info)
		{
			uniqId = -1;
            actionIdList = new List<ActionIdInfo>();
		    prob = 0.0f;

            Copy(info);
		}

        public int CurrentActIdx { get { return currentActIdx; } }
        public bool haveNextAction
		{
			get
			{
                return (currentActIdx < actionIdList.Count);
			}
		}

		public int actionId
		{
			get
			{
				int id = -1;

                // Returns -1 once the index has run past the last step, for example after
                // ResetActionIdxMax.
                if (actionIdList != null && currentActIdx < actionIdList.Count)
                {
                    id = actionIdList[currentActIdx].actionId;
                }

				return id;
			}
		}

        public ActionIdInfo GetCurrentActionIdInfo()
        {
            return GetActionIdInfo(currentActIdx);
        }

        /// <summary>
        /// Returns null when the current step is the last one.
        /// </summary>
        public ActionIdInfo GetNextActionIdInfo()
        {
            return GetActionIdInfo(currentActIdx + 1);
        }

        public ActionIdInfo GetActionIdInfo(int idx)
        {
            if (0 <= idx && idx < actionIdList.Count)
            {
                return actionIdList[idx];
            }

            return null;
        }

		public void IncrementActIdx()
		{
			++currentActIdx;
		}

		public int uniqueId
		{
			get
			{
				return uniqId;
			}
		}

		public int actCount
		{
			get
			{
				return count;
			}
		}

		public void ResetActionIdx()
		{
			currentActIdx = 0;
		}

		/// <summary>
		/// Points at the last step. An empty list clamps the index to 0, where haveNextAction is
		/// false.
		/// </summary>
		public void ResetActionIdxLast()
		{
            currentActIdx = actionIdList.Count - 1;
			if (currentActIdx < 0)
				currentActIdx = 0;
		}

        /// <summary>
        /// Marks the sequence finished, so haveNextAction turns false and actionId returns -1.
        /// </summary>
        public void ResetActionIdxMax()
        {
            currentActIdx = actionIdList.Count;
        }

		public void AddCount()
		{
			++count;
		}

		public void ResetCount()
		{
			count = 0;
		}

		/// <summary>
		/// Replaces the step list with fresh copies, drops null entries, and copies prob. uniqId
		/// and both counters keep their current values.
		/// </summary>
		public void Copy(ActionInfo info)
		{
			if (info != null)
			{
                this.actionIdList.Clear();
                int num = info.actionIdList.Count;
                for (int i = 0; i < num; ++i)
                {
                    if (info.actionIdList[i] != null)
                    {
                        ActionIdInfo actInfo = new ActionIdInfo();
                        actInfo.Copy(info.actionIdList[i]);
                        this.actionIdList.Add(actInfo);
                    }
                }

				this.prob = info.prob;
			}
		}

		/// <summary>
		/// Export assigns the uniqId it writes, so after a save each entry's uniqueId matches the
		/// saved data.
		/// </summary>
		public sysJson Export(int id)
		{
			uniqId = id;
			sysJson json = new sysJson(sysJson.Type.OBJECT);

			json.AddField("uniq", uniqId);
            sysJson jsonActList = new sysJson(sysJson.Type.ARRAY);
            for (int i = 0; i < actionIdList.Count; ++i)
            {
                jsonActList.Add(actionIdList[i].Export());
            }
            json.AddField("actIds", jsonActList);
			json.AddField("prob", prob);

			return json;
		}

		public bool Import(IDictionary json)
		{
			// An empty dictionary is rejected like null, leaving the entry unchanged.
			if (json == null || json.Count == 0)
				return false;

            uniqId = MiniJSONUtil.GetSafeInt(json, "uniq");
            // Two layouts are accepted. A list of step objects replaces actionIdList. A single
            // number only sets the first step's actionId and keeps the rest. A missing key leaves
            // the steps untouched.
            if (json.Contains("actIds"))
            {
                IList jsonActList = MiniJSONUtil.GetSafeList(json, "actIds");
                if(jsonActList != null)
                {
                    actionIdList.Clear();
                    int num1 = jsonActList.Count;
                    for (int i = 0; i < num1; ++i)
                    {
                        ActionIdInfo actInfo = new ActionIdInfo();
                        actInfo.Import(jsonActList[i] as IDictionary);
                        actionIdList.Add(actInfo);
                    }
                }
                else
                {
                    actionIdList[0].actionId = MiniJSONUtil.GetSafeInt(json, "actIds");
                }
            }
			prob = MiniJSONUtil.GetSafeFloat(json, "prob");

			return true;
		}

        public bool Import(sysJson json)
        {
            if (json == null)
                return false;

            uniqId = json.GetFieldInt("uniq");
            if (json.HasField("actIds"))
            {
                // A non-array "actIds" falls back to the single-id layout described in the
                // dictionary overload.
                sysJson[] jsonArr = json.GetField("actIds").ToArray();
                if (jsonArr == null)
                {
                    actionIdList[0].actionId = json.GetFieldInt("actIds");
                }
                else
                {
                    actionIdList.Clear();
                    int num1 = jsonArr.Length;
                    for (int i = 0; i < num1; ++i)
                    {
                        ActionIdInfo actInfo = new ActionIdInfo();
                        actInfo.Import(jsonArr[i]);
                        actionIdList.Add(actInfo);
                    }
                }
            }
            prob = json.GetFieldFloat("prob");

            return true;
        }
	};

	/// <summary>
	/// Optional lead action that SelectAction plays before any weighted pick. Only Import or Copy
	/// sets it.
	/// </summary>
	private ActionInfo preAct;

	public List<ActionInfo> actionInfos;
    public List<TransformInfo> transformInfos;

	public float minDelayTime;
	public float maxDelayTime;

	public string actGroupName;
	public int actId;

	/// <summary>
	/// The ActionInfo returned by the latest SelectAction, or null until the first call.
	/// </summary>
	private ActionInfo nowActInfo;

	private sysProbSelector<ActionInfo> probSelector;

	/// <summary>
	/// Counts weighted picks only. Picking preAct does not add to it.
	/// </summary>
	private int actionCount;

	private static sysProbSelector<ActionInfo>.Compare abt = delegate(ActionInfo a, ActionInfo b) {
		return (a.uniqueId == b.uniqueId);
	};
	
	public bool haveNextAction
	{
		get
		{
			if (nowActInfo != null)
				return nowActInfo.haveNextAction;

			return false;
		}
	}

	/// <summary>
	/// Reference comparison that is true while the latest pick is preAct. It is also true while
	/// both are null.
	/// </summary>
	public bool IsPreAction
	{
		get
		{
			if (nowActInfo == preAct)
				return true;

			return false;
		}
	}

	public ActionInfo actInfo
	{
		get
		{
			return nowActInfo;
		}
	}

	public int actCount
	{
		get
		{
			return actionCount;
		}
	}

    #region ACTIVE_STATE(activeStateBit)
    /// <summary>
    /// Index into the four OPTION_STATE constants, or -1 for none. It is loaded from "stbit" and
    /// exported only when it is not -1.
    /// </summary>
    private int activeStateBitIdx = -1;
    public int activeStateBit
    {
        get
        {
            // The index must also be below the number of set bits in OPTION_STATE_MASK. A mask
            // with two set bits allows only indices 0 and 1, and anything else returns -1.
            if (0 <= activeStateBitIdx && activeStateBitIdx < stateBitCount)
            {
                switch (activeStateBitIdx)
                {
                    case 0:         return appObjectElement.OPTION_STATE_1;
                    case 1:         return appObjectElement.OPTION_STATE_2;
                    case 2:         return appObjectElement.OPTION_STATE_3;
                    case 3:         return appObjectElement.OPTION_STATE_4;
                }
            }

            return -1;
        }
    }
    /// <summary>
    /// Counts the set bits of OPTION_STATE_MASK with a parallel bit count. Pairs, then nibbles,
    /// then bytes are summed, and the low six bits hold the total, so a mask of binary 1111 gives
    /// 4.
    /// </summary>
    private int stateBitCount
    {
        get
        {
            int stateMask = appObjectElement.OPTION_STATE_MASK;
            {
                stateMask = stateMask - ((stateMask >> 1) & 0x55555555);
                stateMask = (stateMask & 0x33333333) + ((stateMask >> 2) & 0x33333333);
                stateMask = (stateMask + (stateMask >> 4)) & 0x0f0f0f0f;
                stateMask += (stateMask >> 8);
                stateMask += (stateMask >> 16);
                return (stateMask & 0x3f);
            }
        }        
    }
    #endregion

	/// <summary>
	/// アクショングループ情報のコピー
	/// </summary>
	/// <param name="actionGroup">コピーする情報</param>
	public void Copy(sysActionGroup actionGroup)
	{
		// Deep-copies preAct, the action entries, the transition rules and the delay range,
		// skipping null entries. The name, actId, state index and selector are not copied.
		if(actionGroup != null)
		{
			this.preAct = null;
			if (actionGroup.preAct != null)
			{
				this.preAct = new ActionInfo(actionGroup.preAct);
			}

			this.actionInfos.Clear();
			int num = actionGroup.actionInfos.Count;
			for(int i = 0; i < num; i++)
			{
				if(actionGroup.actionInfos[i] != null)
				{
					var info = new ActionInfo(actionGroup.actionInfos[i]);
					this.actionInfos.Add(info);
				}
			}

            this.transformInfos.Clear();
            num = actionGroup.transformInfos.Count;
			for(int i = 0; i < num; i++)
			{
				if(actionGroup.transformInfos[i] != null)
				{
                    var info = new TransformInfo();
                    info.Copy(actionGroup.transformInfos[i]);

                    this.transformInfos.Add(info);
				}
			}

			this.minDelayTime = actionGroup.minDelayTime;
			this.maxDelayTime = actionGroup.maxDelayTime;
		}
	}

	/// <summary>
	/// Must run after actionInfos is filled and before SelectAction needs a weighted pick. It
	/// builds the selector from the entries and prob weights as they are now, so entries added
	/// later are not seen until it is called again.
	/// </summary>
	public void CreateProbSelect()
	{
		var pbList = new List<sysProbSelector<ActionInfo>.Prob>();

		for(int i = 0, n = actionInfos.Count; i < n; i++)
		{
			var info = actionInfos[i];
			pbList.Add(new sysProbSelector<ActionInfo>.Prob(info, info.prob));
		}

		// Entries are matched by uniqueId, which Import or Export assigns.
		probSelector = new sysProbSelector<ActionInfo>(pbList, delegate(ActionInfo a, ActionInfo b) {
			return (a.uniqueId == b.uniqueId);
		});
		probSelector.Initialize();
	}

	public void ReleaseProbSelect()
	{
		if (probSelector != null)
		{
			probSelector.Release();
		}
	}

	public ActionInfo SelectAction()
	{
		// The first call after construction or ResetOnTranslate returns preAct, if there is one,
		// because its count is still 0. AddCount then makes that count 1, so later calls reset the
		// selector and draw a weighted entry.
		if (preAct != null && preAct.actCount == 0)
		{
			nowActInfo = preAct;
		}
		else
		{
			probSelector.Reset();
			var actInfo = probSelector.Select();
			// When the selector returns null the previous choice is kept, but actionCount still
			// goes up.
			if (actInfo != null)
				nowActInfo = actInfo;

			actionCount++;
		}
		nowActInfo.AddCount();
		// Whichever entry was chosen, its step index is rewound to 0 so the caller starts at the
		// first step.
		nowActInfo.ResetActionIdx();

		return nowActInfo;
	}

	/// <summary>
	/// Clears preAct's count so the next SelectAction plays it again, resets the selector and
	/// zeroes actionCount. Transition rule counts are not reset.
	/// </summary>
	public void ResetOnTranslate()
	{
		if (preAct != null)
		{
			preAct.ResetCount();
		}

		if (probSelector != null)
			probSelector.Reset();

		actionCount = 0;
	}

	/// <summary>
	/// 遅延時間の計算
	/// </summary>
	public float CalcDelayTime()
	{
		// Same rule as the step delay: equal bounds skip the random draw.
		if (this.minDelayTime == this.maxDelayTime)
			return minDelayTime;

		return UnityEngine.Random.Range(this.minDelayTime, this.maxDelayTime);
	}

    /// <summary>
    /// Rules are tried in list order, and the first enabled rule that func accepts wins. Its use
    /// count goes up and its translateDstId is returned. Disabled rules are never passed to func,
    /// and -1 means no rule fired.
    /// </summary>
    public int CheckTranslate(System.Func<TransformInfo, bool> func)
    {
        for (int i = 0, num = transformInfos.Count; i < num; ++i)
        {
            TransformInfo info = transformInfos[i];
            if (info.IsEnable() && func(info))
            {
                info.AddTranslateCount();
                return info.translateDstId;
            }
        }

        return -1;
    }

	/// <summary>
	/// id is the group's 1-based position supplied by the caller. preAct gets uniq id*100 and entry
	/// i gets id*100+i+1, so group 3 saves preAct as 300 and its second entry as 302.
	/// </summary>
	public sysJson Export(int id)
	{
		var json = new sysJson(sysJson.Type.OBJECT);

        json.AddField("key", actGroupName);
        if(activeStateBitIdx > -1)
        {
            json.AddField("stbit", activeStateBitIdx);    
        }
        json.AddField("minDelay", minDelayTime);
		json.AddField("maxDelay", maxDelayTime);

		if (preAct != null)
		{
			json.AddField("preAct", preAct.Export(id * 100));
		}

		if (actionInfos.Count > 0)
		{
			var jsonActs = new sysJson(sysJson.Type.ARRAY);
			for(int i = 0; i < actionInfos.Count; i++)
			{
				int ix = id * 100 + (i + 1);
				jsonActs.Add(actionInfos[i].Export(ix));
			}
			json.AddField("actInfos", jsonActs);
		}

        if (transformInfos.Count > 0)
		{
            var jsonTrans = new sysJson(sysJson.Type.ARRAY);
            for(int i = 0; i < transformInfos.Count; i++)
			{
                jsonTrans.Add(transformInfos[i].Export());
			}
            json.AddField("transInfos", jsonTrans);
		}

		return json;
	}

	/// <summary>
	/// Name, state index and delays are overwritten. preAct is replaced only when its key is
	/// present, and loaded entries and rules are appended to the existing lists, so importing into
	/// a non-empty group adds to it.
	/// </summary>
	public bool Import(IDictionary json)
	{
		if (json == null || json.Count == 0)
			return false;

        actGroupName = MiniJSONUtil.GetSafeString(json, "key");
        activeStateBitIdx = MiniJSONUtil.GetSafeInt(json, "stbit", -1);
        minDelayTime = MiniJSONUtil.GetSafeFloat(json, "minDelay");
		maxDelayTime = MiniJSONUtil.GetSafeFloat(json, "maxDelay");

		if (json.Contains("preAct"))
		{
            preAct = new ActionInfo();
			preAct.Import(MiniJSONUtil.GetSafeDictionary(json, "preAct"));
		}

		if (json.Contains("actInfos"))
		{
			IList actInfos = MiniJSONUtil.GetSafeList(json, "actInfos");
			if (actInfos != null && actInfos.Count > 0)
			{
				for(int i = 0; i < actInfos.Count; i++)
				{
                    var info = new ActionInfo();
                    info.Import(actInfos[i] as IDictionary);
					this.actionInfos.Add(info);
				}
			}
		}

        if (json.Contains("transInfos"))
        {
            IList transInfos = MiniJSONUtil.GetSafeList(json, "transInfos");
			if (transInfos != null && transInfos.Count > 0)
			{
                for (int i = 0; i < transInfos.Count; i++)
				{
                    var info = new TransformInfo();
                    info.Import(transInfos[i] as IDictionary);
                    this.transformInfos.Add(info);
				}
			}
        }

		return true;
	}

    /// <summary>
    /// Mirrors the dictionary overload key for key, including the -1 default for "stbit".
    /// </summary>
    public bool Import(sysJson json)
    {
        if (json == null)
            return false;

        actGroupName = json.GetFieldString("key");
        activeStateBitIdx = json.GetFieldInt("stbit", -1);
        minDelayTime = json.GetFieldFloat("minDelay");
        maxDelayTime = json.GetFieldFloat("maxDelay");

        if (json.HasField("preAct"))
        {
            preAct = new ActionInfo();
            preAct.Import(json.GetField("preAct"));
        }

        if (json.HasField("actInfos"))
        {
            sysJson[] jsonArr = json.GetField("actInfos").ToArray();
            if (jsonArr != null && jsonArr.Length > 0)
            {
                for (int i = 0; i < jsonArr.Length; ++i)
                {
                    var info = new ActionInfo();
                    info.Import(jsonArr[i]);
                    this.actionInfos.Add(info);
                }
            }
        }

        if (json.HasField("transInfos"))
        {
            sysJson[] jsonArr = json.GetField("transInfos").ToArray();
            if (jsonArr != null && jsonArr.Length > 0)
            {
                for (int i = 0; i < jsonArr.Length; ++i)
                {
                    var info = new TransformInfo();
                    info.Import(jsonArr[i]);
                    this.transformInfos.Add(info);
                }
            }
        }

        return true;
    }
}

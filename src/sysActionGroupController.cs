/*
 * Drives an owner's actions from tables of action groups: a main table and an optional interrupt
 * table, each wrapped in an ActionGroupParam that picks actions and requests them on the owner's
 * shared action controller. Update runs a phase cycle each call. A start delay ends by issuing an
 * action, then the cycle waits for the owner to return to a neutral action, then an optional end
 * delay runs. ActionEndProc then continues within the group, moves groups, or enters a requested
 * interrupt group. Initialize must run before Update. The RequestForce methods skip the cycle and
 * request actions straight from the shared actInfos array.
 */
using UnityEngine;
using System;

/// <summary>
/// アクションをグループ化して扱う
/// </summary>
public class sysActionGroupController
{
	/// <summary>
	/// Sentinel meaning no interrupt request is pending, or no previous group.
	/// </summary>
	public const int INVALID_GROUP_ID = -1;
	
	private ActionGroupParam m_MainActGrp = null;
	private ActionGroupParam m_InterruptActGrp = null;

	private sysActionGroupActInfo[] m_RefActInfos = null;
	/// <summary>
	/// Pending interrupt group set by RequestInterruptGroup; the last request before use wins
	/// (asking for 2 then 3 leaves 3). Reset to INVALID_GROUP_ID once Update or ActionEndProc
	/// consumes it.
	/// </summary>
	private int m_ReqActGrpId = INVALID_GROUP_ID;

	private appObject m_Owner = null;
	public appObject Owner { get { return m_Owner; } }
	public sysActionGroupActInfo[] actInfos { get { return m_RefActInfos; } }

	public ActionGroupParam MainActGrp { get { return m_MainActGrp; } }
	public ActionGroupParam InterruptActGrp { get { return m_InterruptActGrp; } }
	bool m_HasBerserkStart = false;
	public bool HasBerserkStart { get { return m_HasBerserkStart; } }
	bool m_HasSerialBerserk = false;
	Phase m_Phase = Phase.WAIT_ACTEND;

	public sysActionGroupController(appObject owner) { m_Owner = owner; }
	public void Initialize(sysActionGroup[] actionGroups, sysActionGroup[] interruptGroups
				, int startActionId, sysActionGroupActInfo[] actInfos)
	{
		// _ChangeAction indexes this array by ActionInfo.actionId, so the ids in the group tables
		// must be valid positions in it.
		m_RefActInfos = actInfos;

		m_MainActGrp = new ActionGroupParam(actionGroups, m_Owner, this, false);

		// Without interrupt groups m_InterruptActGrp stays null, and RequestInterruptGroup then
		// ignores every request.
		if (interruptGroups != null
				&& interruptGroups.Length > 0)
		{
			m_InterruptActGrp = new ActionGroupParam(interruptGroups, m_Owner, this, true);
		}

		// Starting in WAIT_ACTEND means the first group's action cycle begins once the owner
		// reports a neutral action.
		m_Phase = Phase.WAIT_ACTEND;

		// For the main table this also sets the owner's state bits; an out-of-range startActionId
		// is only logged.
		m_MainActGrp.ChangeActionGroup(startActionId);
		
		CheckHasBerserkStart();
	}
	/// <summary>
	/// Flags are cleared first so repeated calls reflect the current array; a serial berserk entry
	/// sets both flags, a plain one only HasBerserkStart.
	/// </summary>
	public void CheckHasBerserkStart()
	{
		m_HasBerserkStart = false;
		m_HasSerialBerserk = false;
		if (m_RefActInfos != null)
		{
			foreach (sysActionGroupActInfo actInfo in m_RefActInfos)
			{
				if (actInfo != null)
				{
					if (actInfo.actionType == (int)appCharaBossActionId.BERSERK_START_SERIAL)
					{
						m_HasBerserkStart = true;
						m_HasSerialBerserk = true;
					}

					if (actInfo.actionType == (int)appCharaBossActionId.BERSERK_START)
					{
						m_HasBerserkStart = true;
					}
				}
			}
		}
	}

	public void Release()
	{
		m_Owner = null;
	}

	/// <summary>
	/// An active interrupt group takes over from the main group, and both share m_Phase and the
	/// owner's action controller.
	/// </summary>
	public void Update(float elapseTime)
	{
		ActionGroupParam actGrpParam = m_MainActGrp;
		if (m_InterruptActGrp != null
				&& m_InterruptActGrp.isActive)
		{
			actGrpParam = m_InterruptActGrp;
		}

		if (actGrpParam != null)
		{
			switch (m_Phase)
			{
				case Phase.IN_DELAY:
					// Three ways out of the start delay. A pending interrupt can start only while
					// the main group drives and the owner is in plain, not serial, neutral;
					// m_InterruptActGrp is non-null because requests are stored only when it
					// exists. A dizzy condition freezes the main delay timer. Otherwise the timer
					// advances.
					if (actGrpParam == m_MainActGrp
							&& m_MainActGrp.isOwnerActNut
							&& !m_MainActGrp.isOwnerActSerialNut
							&& m_ReqActGrpId != INVALID_GROUP_ID)
					{// 割り込みアクショングループ起動
						m_InterruptActGrp.ChangeActionGroup(m_ReqActGrpId);
						m_ReqActGrpId = INVALID_GROUP_ID;
						m_InterruptActGrp.StartDelay();
						m_Phase = Phase.IN_DELAY;
					}
					else if(actGrpParam == m_MainActGrp
							&& null != Owner.condition.GetParam(appCondition.Type.DIZZY)) // めまい系コンディションがかかっている場合
					{
						// 何もしない
					}
					else if (actGrpParam.UpdateElapse(elapseTime))
					{// 発動ディレイ待ち終了
						// UpdateElapse has already requested the selected action at this point, so
						// the cycle now waits for it to finish.
						m_Phase = Phase.WAIT_ACTEND;
					}
					break;

				case Phase.WAIT_ACTEND:
					// The owner's current action returning to either neutral type is the signal
					// that the requested action has ended.
					if (actGrpParam.isOwnerActNut
							|| actGrpParam.isOwnerActSerialNut)
					{// アクション終了待ち
						// Taken from the last issued action id; zero means no END_DELAY phase.
						float endDelay = actGrpParam.GetEndDelayTime();
						if (0.0f < endDelay)
						{// 終了ディレイ開始
							actGrpParam.SetupEndDelay(endDelay);
							m_Phase = Phase.END_DELAY;	
						}
						else
						{
							ActionEndProc();	
						}
					}
					break;

				case Phase.END_DELAY:
					// Reuses the same elapse counters that StartDelay uses, reset by
					// SetupEndDelay.
					if (actGrpParam.UpdateEndDelay(elapseTime))
					{// 終了ディレイ待ち終了
						ActionEndProc();	
					}
					break;
			}
		}
	}

	/// <summary>
	/// 強制中断
	/// </summary>
	public void ActionForceEnd()
	{
		// 割り込みアクション中なら
		if (null != InterruptActGrp
		&& null != InterruptActGrp.currentActGrp
		&& null != InterruptActGrp.currentActGrp.actInfo)
		{
			// Resets the current action info's index, then NextAction deactivates the interrupt
			// group and applies its transition checks.
			InterruptActGrp.currentActGrp.actInfo.ResetActionIdxLast();
			m_InterruptActGrp.NextAction();
		}
	}
	/// <summary>
	/// アクション終了時の所定処理
	/// </summary>
	private void ActionEndProc()
	{
		// The main group is the default target, replaced by the interrupt group when a request is
		// pending or it is already active.
		ActionGroupParam actGrpParam = m_MainActGrp;
		bool isRequestDelay = false;

		// アクション終了後に割り込みアクショングループへ移れる
		// かつ 割り込みアクショングループの変更がリクエストされている
		if (m_MainActGrp.isEnableInterrupt
				&& m_ReqActGrpId != INVALID_GROUP_ID)
		{
			actGrpParam = m_InterruptActGrp;
			actGrpParam.ChangeActionGroup(m_ReqActGrpId);
			m_ReqActGrpId = INVALID_GROUP_ID;
			isRequestDelay = true;
		}
		else
		{
			if (m_InterruptActGrp != null
					&& m_InterruptActGrp.isActive)
			{
				actGrpParam = m_InterruptActGrp;
			}

			// True only when another action of the same group was requested; a false result means
			// a group change or end, so a new start delay follows.
			if (actGrpParam.ChangeNextAction())
			{// 同グループ内の次アクションに移行
				m_Phase = Phase.WAIT_ACTEND;
			}
			else
			{
				isRequestDelay = true;
			}
		}

		if (isRequestDelay)
		{
			// Restarts the delay on the chosen param; the next Update picks the driving param
			// again by isActive.
			actGrpParam.StartDelay();
			m_Phase = Phase.IN_DELAY;
		}
	}

	/// <summary>
	/// 割り込みアクショングループ変更をリクエスト
	/// </summary>
	public void RequestInterruptGroup(int id)
	{
		if (m_InterruptActGrp == null)
		{
			return;
		}

		// Requests made while dizzy are dropped, not queued.
		if (null != Owner.condition.GetParam(appCondition.Type.DIZZY)) // めまい系コンディションがかかっている場合
		{
			return;
		}

		// While an interrupt group runs, a call clears any pending request instead of storing id.
		if (m_InterruptActGrp.isActive)
		{// 割り込みグループ中は中止
			id = INVALID_GROUP_ID;
		}

		if (m_ReqActGrpId != id)
		{
			m_ReqActGrpId = id;
		}
	}

	// 行動設定群から同期アクションを強制発動
	public void RequestForceSync()
	{
		if (m_RefActInfos != null)
		{
			// Only the first sync entry is used. Its serial info is cleared and the owner changed
			// to weak before a direct request, which leaves phase and group untouched.
			foreach (sysActionGroupActInfo actInfo in m_RefActInfos)
			{
				if (actInfo != null
				    && actInfo.isSync)
				{
					appBossActionWorkInfo workInfo = actInfo.GetInfo();
					if (workInfo != null)
					{
						workInfo.ClearSerialInfo();
					}
					
					var chara = m_Owner as appCharaBoss;
					if (chara != null)
					{
						chara.ChangeWeak();
					}

					m_Owner.action.Request(actInfo.actionType, workInfo);
					break;
				}
			}
		}
	}

	// 行動設定群から同期Angerアクションを強制発動
	public void RequestForceSyncAnger()
	{
		if (m_RefActInfos != null)
		{
			// Same as RequestForceSync but limited to the first ANGER entry marked sync.
			foreach (sysActionGroupActInfo actInfo in m_RefActInfos)
			{
				if (actInfo != null
				    && actInfo.actionType == (int)appCharaBossActionId.ANGER
				    && actInfo.isSync)
				{
					appBossActionWorkInfo workInfo = actInfo.GetInfo();
					if (workInfo != null)
					{
						workInfo.ClearSerialInfo();
					}
					
					var chara = m_Owner as appCharaBoss;
					if (chara != null)
					{
						chara.ChangeWeak();
					}

					m_Owner.action.Request(actInfo.actionType, workInfo);
					break;
				}
			}
		}
	}

	// 行動設定群から同期Berserkアクションを強制発動
	public void RequestForceSyncBerserk()
	{
		// The serial variant is chosen when CheckHasBerserkStart found one; isSync is not checked
		// here.
		int actionType = (int)appCharaBossActionId.BERSERK_START;
		if (m_HasSerialBerserk)
		{
			actionType = (int)appCharaBossActionId.BERSERK_START_SERIAL;
		}

		if (m_RefActInfos != null)
		{
			foreach (sysActionGroupActInfo actInfo in m_RefActInfos)
			{
				if (actInfo != null
				    && actInfo.actionType == actionType)
				{
					appBossActionWorkInfo workInfo = actInfo.GetInfo();
					if (workInfo != null)
					{
						workInfo.ClearSerialInfo();
					}

					var chara = m_Owner as appCharaBoss;
					if (chara != null)
					{
						chara.ChangeWeak();
					}

					m_Owner.action.Request(actInfo.actionType, workInfo);
					break;
				}
			}
		}
	}

	// 指定名アクションを発動
	public void RequestActionByName(string str)
	{
		if (m_RefActInfos != null)
		{
			// No break, so every entry whose actionId matches str is requested, in array order.
			foreach (sysActionGroupActInfo actInfo in m_RefActInfos)
			{
				if (actInfo != null
				    && actInfo.actionId == str)
				{
					appBossActionWorkInfo workInfo = actInfo.GetInfo();
					if (workInfo != null)
					{
						workInfo.ClearSerialInfo();
					}

					var chara = m_Owner as appCharaBoss;
					if (chara != null)
					{
						chara.ChangeWeak();
					}
					
					m_Owner.action.Request(actInfo.actionType, workInfo);
				}
			}
		}
	}

	// 暗転カットインで再生される同期アクションか判定する
	public bool IsSyncAction(int actionType)
	{
		if (m_RefActInfos != null)
		{
			// The first entry with this type decides; false when none matches or the array is
			// null.
			foreach (sysActionGroupActInfo actInfo in m_RefActInfos)
			{
				if (actInfo != null
				    && actInfo.actionType == actionType)
				{
					return actInfo.isSync;
				}
			}
		}
		return false;
	}
	
	// アビスボス用：同期可能なアクションを持っているか判定する
	public bool HaveSyncAction()
	{
		// Returns false unless the owner's elementBase is an appBossElement with isEnableAnger
		// set.
		var chara = m_Owner.elementBase as appBossElement;
		// 仲間化すると内容も変化するため、仲間化不能な場合は対象外とする
		if (chara == null || chara.isEnableAnger == false)
		{
			return false;
		}
		
		if ( m_RefActInfos != null )
		{
			foreach (sysActionGroupActInfo actInfo in m_RefActInfos)
			{
				if (actInfo != null
				    && actInfo.actionType == (int)appCharaBossActionId.ANGER
				    && actInfo.isSync)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// State for one group table: the current and previous group ids, and the delay timer shared by
	/// the start and end delays.
	/// </summary>
	public class ActionGroupParam
	{
		/// <summary>
		/// Defaults to 0 until ChangeActionGroup succeeds; currentActGrp indexes the table with it
		/// unchecked.
		/// </summary>
		public int					m_NowActGroupId;	// 現在のグループのIDを保持しておくため
		public int					m_PreActGroupId = INVALID_GROUP_ID;	// 直前のグループのIDを保持
		public float				m_DelayElapse;		// 待ち時間計測用
		public float				m_DelayTime;		// 各アクションの間隔を設定
		private sysActionGroup[] 	m_RefActionGroupTbl = null;
		private sysActionController m_ActionCtrl = null;
		private sysActionGroupController m_ActionGroupCtrl = null;
		private bool m_IsActive = false;
		private appObject			m_Owner = null;
		private bool				m_IsInterrupt = false;
		
		public ActionGroupParam(sysActionGroup[] actGrpTbl, appObject owner
				, sysActionGroupController parent, bool isInterrupt)
		{
			m_RefActionGroupTbl = actGrpTbl;
			m_Owner = owner;
			m_ActionCtrl = owner.action;
			m_ActionGroupCtrl = parent;
			m_IsInterrupt = isInterrupt;

			// ProbabilitySelectを初期化
			if (m_RefActionGroupTbl != null
				&& m_RefActionGroupTbl.Length > 0)
			{
				// Every group gets its probability selector here; Release frees them all again.
				for (int i = 0, max = m_RefActionGroupTbl.Length;i < max; ++i)
				{
					m_RefActionGroupTbl[i].CreateProbSelect();
				}
			}
		}
		
		public bool isActive
		{
			get { return m_IsActive; }
		}
		public bool isEnableInterrupt
		{
			// Interrupts are allowed unless the owner is in serial neutral.
			get { return !isOwnerActSerialNut; }
		}
		public sysActionGroup currentActGrp
		{
			get { return m_RefActionGroupTbl[m_NowActGroupId]; }
		}

		public bool isOwnerActNut
		{
			get { return m_ActionCtrl.current.type == (int)appCharaBossActionId.NUTRAL; }
		}
		public bool isOwnerActSerialNut
		{
			get { return m_ActionCtrl.current.type == (int)appCharaBossActionId.NUTRAL_SERIAL; }
		}
		
		// アクション数取得
		public int actionCount
		{
			get{ return currentActGrp.actCount; }
		}
		
		public void Release()
		{
			// ProbabilitySelectを解放
			for (int i = 0, max = m_RefActionGroupTbl.Length;i < max; ++i)
			{
				m_RefActionGroupTbl[i].ReleaseProbSelect();
			}
			m_RefActionGroupTbl	= null;
			m_ActionCtrl		= null;
			m_ActionGroupCtrl	= null;
		}
		
		/// <summary>
		/// デフォルトの状態に戻す
		/// </summary>
		public void Reset()
		{
			m_IsActive = false;
			m_RefActionGroupTbl[m_NowActGroupId].ResetOnTranslate();
		}
		
		/// <summary>
		/// アクショングループ変更
		/// </summary>
		/// <param name="dstId"></param>
		public void ChangeActionGroup(int dstId)
		{
			// An invalid id is logged and ignored, leaving the current group and m_IsActive
			// unchanged.
			if (dstId < 0	|| dstId >= m_RefActionGroupTbl.Length)
			{
				appDebugMenu.LogError("boss_act:"+currentActGrp.actGroupName+" →　invalidId( "+dstId+" )");
				return;
			}

			m_PreActGroupId = m_NowActGroupId;
			m_NowActGroupId = dstId;

			if (0 <= m_NowActGroupId && m_NowActGroupId < m_RefActionGroupTbl.Length)
			{
				m_RefActionGroupTbl[m_NowActGroupId].ResetOnTranslate();
			}

			if (!m_IsInterrupt)
			{// メインのアクショングループ変更時はステートビットも変更
				SetupGambitStateBit();
			}

			var chara = m_Owner as appCharaBoss;
			if (chara != null)
			{
				// Each group change clears the boss's IsConditionDamaged flag.
				chara.IsConditionDamaged = false;
			}
			
			// Marks this param as driving; Update checks this for the interrupt param.
			m_IsActive = true;
		}
		
		/// <summary>
		/// ステートビットをセット
		/// </summary>
		public void SetupGambitStateBit()
		{
			if (m_Owner != null)
			{
				// All state-mask bits are cleared before the group's own bit is set; -1 means the
				// group sets none.
				m_Owner.elementBase.ResetOption(appObjectElement.OPTION_STATE_MASK);
				int stateBit = m_RefActionGroupTbl[m_NowActGroupId].activeStateBit;
				if (stateBit != -1)
				{
					m_Owner.elementBase.SetOption(stateBit);
				}
			}
		}
		
		public bool ChangeNextAction()
		{
			if (currentActGrp == null)
			{
				return false; // もし父なし子だったら遷移終了
			}

			// Order matters: a directly linked action wins over a probability draw, and only when
			// neither exists does the group try to transition.
			if (currentActGrp.haveNextAction)
			{// アクショングループ直下に別アクションが直結
				_ChangeAction(currentActGrp.actInfo);
				return true;
			}
			else if (currentActGrp.IsPreAction)
			{// 次行動は確率抽選
				_ChangeAction(currentActGrp.SelectAction());
				return true;
			}
			else
			{
				return NextAction();	// 次のグループへ遷移
			}
		}
		
		public bool NextAction()
		{
			if (currentActGrp == null)
			{
				return false;	// もし父なし子だったら遷移終了
			}
			
			// The group stays inactive unless a transition yields a valid id. The result is always
			// false, so ActionEndProc starts a delay.
			m_IsActive = false;
			
			int dstId = currentActGrp.CheckTranslate(CheckTranslate);
			
			if (dstId != INVALID_GROUP_ID)
			{
				ChangeActionGroup(dstId);
			}
			
			return false;
		}
		
		public bool UpdateElapse(float elapse)
		{
			// Example: m_DelayTime 1.5 and 0.5 per call returns true on the third call, after
			// making the boss weak and requesting the selected action.
			m_DelayElapse += elapse;
			if (m_DelayElapse >= m_DelayTime)
			{
				ChangeBossWeak(); //被弾が当たり始めるこのタイミングで敵を弱敵へ変更
				_ChangeAction(currentActGrp.SelectAction());
				return true;
			}

			return false;
		}

		public bool UpdateEndDelay(float elapse)
		{
			m_DelayElapse += elapse;
			if (m_DelayElapse >= m_DelayTime)
			{
				return true;
			}

			return false;
		}

		public void ChangeBossWeak()
		{
			appCharaBoss bossChara = m_Owner as appCharaBoss;
			if (bossChara != null)
			{
				bossChara.ChangeWeak();
			}
		}

		private void _ChangeAction(sysActionGroup.ActionInfo info)
		{
			// A null info requests nothing; an actionId outside actInfos is logged and skipped.
			if (info == null)
			{
				return;
			}

			if (m_ActionGroupCtrl != null)
			{
				if (m_ActionGroupCtrl.actInfos == null
						|| info.actionId < 0
						|| info.actionId >= m_ActionGroupCtrl.actInfos.Length)
				{
					appDebugMenu.LogError("アクション変更で問題が発生しました。アクショングループの設定内容をご確認ください。\n" +
					                      "Unityの実行しなおし、再起動等を行っても直らない、どうしても解決しない場合はプログラマーへご相談ください。\n" +
					                      "m_ActionGroupCtrl.actInfos.Length="+(m_ActionGroupCtrl.actInfos != null ? m_ActionGroupCtrl.actInfos.Length : 0)+", info.actionId="+info.actionId);
					return; //適切なアクションインフォが存在しない場合は処理を飛ばす
				}
				sysActionGroupActInfo actInfo = m_ActionGroupCtrl.actInfos[info.actionId];
				var workInfo = actInfo.GetInfo();
				if (workInfo != null)
				{
					workInfo.ClearSerialInfo();
					// Current and next id infos are read before the index advances and handed to
					// the work info; the index still advances when there is no work info.
					var curActIdInfo	= info.GetCurrentActionIdInfo();
					var nextActIdInfo	= info.GetNextActionIdInfo();
					info.IncrementActIdx();
					workInfo.SetSerialInfo(curActIdInfo, nextActIdInfo, info.haveNextAction);
				}
				else
				{
					info.IncrementActIdx();
				}

				m_ActionCtrl.Request(actInfo.actionType, workInfo);
			}
		}

		public void StartDelay()
		{
			m_DelayElapse = 0.0f;
			// While the owner runs a gambit coroutine the delay is zero, so the next Update ends
			// it at once.
			m_DelayTime = m_Owner.isGambitCoroutine ? 0.0f : currentActGrp.CalcDelayTime(); //ギャンビットコルーチン実行中は遅延時間0
		}
		public void SetupEndDelay(float delayTime)
		{
			m_DelayElapse = 0.0f;
			m_DelayTime = delayTime;
		}
		public float GetEndDelayTime()
		{
			float endDelayTime = 0.0f;
			sysActionGroup.ActionInfo actInfo = currentActGrp.actInfo;
			if (actInfo != null)
			{
				// CurrentActIdx has already been advanced by _ChangeAction, so minus one is the id
				// just issued; after two issued ids this reads index 1.
				sysActionGroup.ActionInfo.ActionIdInfo lastActIdInfo = actInfo.GetActionIdInfo(actInfo.CurrentActIdx - 1);
				if (lastActIdInfo != null)
				{
					endDelayTime = lastActIdInfo.CalcDelayTime();	
				}
			}
			return endDelayTime;
		}
		
		/// <summary>
		/// 遷移条件チェック
		/// </summary>
		private bool CheckTranslate( sysActionGroup.TransformInfo info )
		{
			// LIFE_REDUCE example: life max 1000 with valueFloat 0.5 passes at life 500 or below.
			// ACTION_COUNT passes when actCount reaches valueInt, and any other id fails.
			switch (info.translateId)
			{
				case sysActionGroup.TranslateId.LIFE_REDUCE:
					if (m_Owner != null)
					{
						return m_Owner.GetLife() <= m_Owner.GetLifeMax() * info.valueFloat;
					}
					return false;

				case sysActionGroup.TranslateId.ACTION_COUNT:
					return currentActGrp.actCount >= info.valueInt;
			}

			return false;
		}
	}

	private enum Phase
	{
		NONE,
		IN_DELAY,
		WAIT_ACTEND,
		END_DELAY,
	}
}

/*
 * Keeps a table of actions keyed by integer type and runs at most one of them at a time. Request
 * calls go through RequestImpl, which only stores a pending request. ChangeAction applies it,
 * either in Update or at once when nothing is running: it ends the current action, keeps it as
 * prev, and starts the next action with its work object. The pending request is the state these
 * methods share. A later request replaces it when its priority is equal or higher, and a forced
 * request uses int.MaxValue and skips IsChangeEnable. Update must be called each frame to apply
 * requests and drive OnUpdateOperation and OnUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the actions of an object by type and runs one at a time. Requests are kept until the
/// next Update; among the requests of one frame the one with the highest priority wins, and a
/// forced request wins over all and skips the change checks.
/// </summary>
public class sysActionController
{
	// 最優先(Force)のリクエスト優先度
	private const int PRIORITY_FORCE = int.MaxValue;

	/// <summary>
	/// Type-to-action map; Add keeps this and m_ActionList holding the same actions, and releases
	/// an older action registered under the same type.
	/// </summary>
	private Dictionary<int, sysActionBase> m_Actions = new Dictionary<int, sysActionBase>();
	/// <summary>
	/// Registration order; GetAction(string) searches it and Release walks it.
	/// </summary>
	private List<sysActionBase> m_ActionList = new List<sysActionBase>();

	private sysActionBase m_Current = null;
	/// <summary>
	/// Set only in ChangeAction, to the action that was ended to make room for the next one.
	/// </summary>
	private sysActionBase m_Prev = null;

	// リクエスト中
	private sysActionBase m_Request = null;
	/// <summary>
	/// Work object for the pending request; ChangeAction passes it to the action's SetWork.
	/// </summary>
	private object m_RequestWork = null;
	/// <summary>
	/// Priority of the pending request; a new request must be at least this high to replace it.
	/// </summary>
	private int m_RequestPriority = 0;
	private bool m_RequestForce = false;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public sysActionController()
	{
	}

	public sysActionBase current { get { return m_Current; } }
	public sysActionBase prev { get { return m_Prev; } }
	public sysActionBase request { get { return m_Request; } }

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(int num)
	{
		// Clears the tables without calling OnEnd or Release on the held actions, unlike Release.
		m_Actions.Clear();
		m_ActionList.Clear();
		m_Current = null;
		m_Prev = null;
		ClearRequest();
	}

	/// <summary>
	/// 解放
	/// </summary>
	public void Release()
	{
		if(m_Current != null)
		{
			// m_Current is cleared before OnEnd, so code run from OnEnd sees no current action.
			sysActionBase cur = m_Current;
			m_Current = null;
			cur.OnEnd();
		}
		for(int i = 0; i < m_ActionList.Count; i++)
		{
			m_ActionList[i].Release();
		}
		m_Actions.Clear();
		m_ActionList.Clear();
		m_Prev = null;
		ClearRequest();
	}

	/// <summary>
	/// アクションの登録(アクション自身のタイプで)
	/// </summary>
	public void Add(sysActionBase action)
	{
		if(action == null)
		{
			return;
		}
		Add(action.type, action);
	}

	/// <summary>
	/// アクションの登録(タイプを指定：アクションのタイプも付け替える)
	/// </summary>
	public void Add(object type, sysActionBase action)
	{
		if(action == null)
		{
			return;
		}
		// Convert.ToInt32 lets an enum member or any integral value serve as the key; an enum
		// member of value 3 is stored under key 3.
		int t = Convert.ToInt32(type);
		action.SetType(t);

		sysActionBase old;
		// Re-adding the same instance keeps it; a different instance under the same type is
		// removed from the list and released.
		if(m_Actions.TryGetValue(t, out old) && old != action)
		{
			m_ActionList.Remove(old);
			old.Release();
		}
		m_Actions[t] = action;
		if(!m_ActionList.Contains(action))
		{
			m_ActionList.Add(action);
		}
		// Runs on every Add, including when the same instance is added again.
		action.Initialize(this);
	}

	/// <summary>
	/// アクションを持っているか
	/// </summary>
	public bool HasAction(int type)
	{
		return m_Actions.ContainsKey(type);
	}

	/// <summary>
	/// 実行中、またはリクエスト中か
	/// </summary>
	public bool IsAction(int type)
	{
		// The pending request is checked first, so a type that has been asked for but not yet
		// applied already counts.
		if(m_Request != null && m_Request.type == type)
		{
			return true;
		}
		return (m_Current != null && m_Current.type == type);
	}

	/// <summary>
	/// 実行中アクションのタイプ(無い時は0)
	/// </summary>
	public int GetActionType()
	{
		if(m_Current != null)
		{
			return m_Current.type;
		}
		// A running action of type 0 also returns 0, so 0 cannot tell "none" from that type.
		return 0;
	}

	public sysActionBase GetAction()
	{
		return m_Current;
	}

	public sysActionBase GetAction(int type)
	{
		sysActionBase action;
		if(m_Actions.TryGetValue(type, out action))
		{
			return action;
		}
		return null;
	}

	/// <summary>
	/// 名前からアクション取得
	/// </summary>
	public sysActionBase GetAction(string name)
	{
		// Linear search in registration order; with duplicate names the first one registered wins.
		for(int i = 0; i < m_ActionList.Count; i++)
		{
			if(m_ActionList[i].name == name)
			{
				return m_ActionList[i];
			}
		}
		return null;
	}

	///////////////////////////////////////////////////////////////////////////
	// リクエスト
	///////////////////////////////////////////////////////////////////////////
	public bool Request(int type)
	{
		return Request(type, null);
	}

	public bool Request(int type, object work)
	{
		// An unregistered type gives a null action, which RequestImpl rejects with false.
		return RequestImpl(GetAction(type), work, false);
	}

	public bool Request(string name, object work)
	{
		return RequestImpl(GetAction(name), work, false);
	}

	public bool RequestForce(int type, object work)
	{
		return RequestImpl(GetAction(type), work, true);
	}

	public bool RequestForce(string name, object work)
	{
		return RequestImpl(GetAction(name), work, true);
	}

	private bool RequestImpl(sysActionBase action, object work, bool force)
	{
		if(action == null)
		{
			return false;
		}

		// With a pending request of priority 5, a new one of priority 3 is rejected and one of
		// priority 5 replaces it. A pending forced request can only be replaced by another forced
		// one.
		int priority = force ? PRIORITY_FORCE : action.priority;

		// 同フレームのリクエストより優先度が低い
		if(m_Request != null && priority < m_RequestPriority)
		{
			return false;
		}

		if(!force)
		{
			// Non-forced requests are checked against the running action here and again in
			// ChangeAction.
			if(!IsChangeEnable(action))
			{
				return false;
			}
		}

		m_Request = action;
		m_RequestWork = work;
		m_RequestPriority = priority;
		m_RequestForce = force;
		// 実行中のアクションが無ければ即開始（セットアップ直後の最初のAI更新から current がある）
		if(m_Current == null)
		{
			// With no running action the request is applied at once, so current is set before the
			// next Update.
			ChangeAction();
		}
		return true;
	}

	// 現在のアクションから変更可能か
	private bool IsChangeEnable(sysActionBase action)
	{
		if(m_Current == null)
		{
			return true;
		}
		// Requesting the running action again is allowed only when isSame; it then runs OnEnd and
		// OnBegin on the same instance.
		if(m_Current == action && !action.isSame)
		{
			return false;
		}
		// Both sides must agree: the running action must allow going to the new type, and the new
		// action must allow coming from the old one.
		if(!m_Current.IsActionChangeTo(action.type))
		{
			return false;
		}
		if(!action.IsActionChangeFrom(m_Current.type))
		{
			return false;
		}
		return true;
	}

	private void ClearRequest()
	{
		m_Request = null;
		m_RequestWork = null;
		m_RequestPriority = 0;
		m_RequestForce = false;
	}

	// リクエストを反映
	private bool ChangeAction()
	{
		if(m_Request == null)
		{
			return false;
		}

		sysActionBase next = m_Request;
		object work = m_RequestWork;
		bool force = m_RequestForce;
		// The request is cleared before any hook runs, so a request made in OnEnd or OnBegin
		// becomes the new pending request and is not wiped.
		ClearRequest();

		// 強制でない時は切り替え時点でもう一度チェック
		if(!force && m_Current != null && m_Current != next)
		{
			// The change rules may answer differently than at request time. A failed check drops
			// the request, since it is already cleared. A restart of the same action skips this
			// check.
			if(!m_Current.IsActionChangeTo(next.type) || !next.IsActionChangeFrom(m_Current.type))
			{
				return false;
			}
		}

		if(m_Current != null)
		{
			m_Current.OnEnd();
			m_Prev = m_Current;
		}

		// m_Current is set before OnBegin, so requests made inside OnBegin are checked against the
		// new action.
		m_Current = next;
		next.SetWork(work);
		next.ResetTimer();
		next.OnBegin();
		// OnBegin の中で別のアクションへ切り替わっていなければ
		if(m_Current == next)
		{
			next.OnChanged();
		}
		return true;
	}

	///////////////////////////////////////////////////////////////////////////
	// 更新
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 更新(ヒットストップ中は操作の更新だけ行う)
	/// </summary>
	public void Update(bool isHitStop)
	{
		// A request from the last frame, or from outside, takes effect before this frame's
		// updates.
		ChangeAction();

		if(m_Current == null)
		{
			return;
		}

		// When OnUpdateOperation returns true, any request it made is applied now, and hit stop is
		// lifted for this frame so OnUpdate still runs.
		if(m_Current.OnUpdateOperation())
		{
			ChangeAction();
			isHitStop = false;
		}

		// During hit stop only OnUpdateOperation runs.
		if(m_Current == null || isHitStop)
		{
			return;
		}

		m_Current.OnUpdate();
	}
}

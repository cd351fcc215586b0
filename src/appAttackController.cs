/*
 * Runs attack hit sets that stand apart from any action: Add stores a Param, and Update walks the
 * stored entries each frame once isInitialized is true. While an entry's delay is above zero,
 * Update only counts it down by sysTimerManager.DeltaTime. After that, Update moves the hits to
 * the owner's position, updates them, and passes each result that has an object to the callback. A
 * callback returning true, or a call to Exit, ends the entry and turns its hits off, and Update
 * then removes it. Release exits every entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 行動に付かない攻撃判定の管理
///   Add で登録した判定を毎フレーム持ち主に追従させ、当たったら callback を呼びます。
///   callback が true を返すか Exit を呼ぶと登録が消えます
/// </summary>
[AddComponentMenu("Scripts/Objects/Common/appAttackController")]
public class appAttackController : sysMonoBehaviour
{
	/// <summary>
	/// 登録された攻撃
	/// </summary>
	public class Param
	{
		public appChara owner;
		public appObject sender;
		public appAttackHit hit;
		public appAttackParam.Attack attack;
		public float delay;
		public Func<Param, sysHitController.Result, bool> callback;

		internal bool isExit = false;

		/// <summary>
		/// 登録を終える
		/// </summary>
		public void Exit()
		{
			isExit = true;
			if (hit != null)
			{
				hit.SetHitEnableAll(false);
			}
		}
	}

	private static appAttackController m_Instance = null;
	public static appAttackController instance { get { return m_Instance; } }

	private List<Param> m_Params = new List<Param>();

	void Awake()
	{
		m_Instance = this;
	}

	public new bool Initialize()
	{
		base.Initialize();
		m_Params.Clear();
		return true;
	}

	public override void Release()
	{
		for (int i = 0; i < m_Params.Count; i++)
		{
			m_Params[i].Exit();
		}
		m_Params.Clear();
		base.Release();
	}

	/// <summary>
	/// 登録（delay 秒後に判定が有効になる）
	/// </summary>
	public Param Add(appChara owner, appObject sender, appAttackHit hit, appAttackParam.Attack attack, float delay)
	{
		Param param = new Param();
		param.owner = owner;
		param.sender = sender;
		param.hit = hit;
		param.attack = attack;
		param.delay = delay;
		m_Params.Add(param);
		return param;
	}

	void Update()
	{
		if (!isInitialized) { return; }
		float delta = sysTimerManager.DeltaTime;
		// Loops over a copy so that entries can be removed from m_Params, or added by a callback,
		// during the loop.
		Param[] list = m_Params.ToArray();
		for (int i = 0; i < list.Length; i++)
		{
			Param param = list[i];
			if (param.isExit || param.owner == null || param.hit == null)
			{
				m_Params.Remove(param);
				continue;
			}
			if (param.delay > 0.0f)
			{
				param.delay -= delta;
				if (param.delay > 0.0f) { continue; }
				// The hits are switched on only when the delay runs out, and they are checked in
				// that same frame.
				param.hit.SetEnable(true);
				param.hit.SetHitEnableAll(true);
			}
			param.hit.Calc(param.owner.GetPos());
			param.hit.Update();
			for (int j = 0; j < param.hit.GetResultNum(); j++)
			{
				sysHitController.Result result = param.hit.GetResult(j);
				if (result == null || result.obj == null) { continue; }
				if (param.callback != null && param.callback(param, result))
				{
					param.Exit();
					break;
				}
			}
			if (param.isExit)
			{
				m_Params.Remove(param);
			}
		}
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ユニット交換 (/char/exchange; 交換パターンは appHomeParams.ExchangeParams)
/// EXCHANGE sends the material units given by the message value "materials" (ids separated by
/// ',') for the chosen pattern.
/// </summary>
public class appHomeUnitExchangeTopView : sysViewBase
{
	public enum TouchEvent
	{
		EXCHANGE,	// 交換する
		CLOSE,		// 閉じる
		MAX
	}

	private int m_PatternId = 0;		// 交換パターン
	private appNetElm_CharExchange m_Request = null;
	private bool m_Done = false;		// 交換済み

	public appHomeUnitExchangeTopView(string id) : base(id)
	{
	}

	public int patternId { get { return m_PatternId; } }
	public bool isDone { get { return m_Done; } }

	/// <summary>
	/// 交換パターンの設定
	/// </summary>
	public void SetPatternId(int patternId)
	{
		m_PatternId = patternId;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.EXCHANGE, OnExchange);
		touchEvent.SetProcess(0, TouchEvent.CLOSE, OnClose);
	}

	/// <summary>
	/// 交換の実行
	/// </summary>
	public void Exchange(long[] materials)
	{
		if (m_Request != null) return;
		appNetElm_CharExchange.Request req = new appNetElm_CharExchange.Request();
		req.char_exchange_id = m_PatternId;
		req.material_user_char_ids = materials ?? new long[0];
		m_Request = new appNetElm_CharExchange(req);
		m_Request.OnSuccess = (appNetworkElement elm) => { m_Done = true; m_Request = null; };
		m_Request.OnError = (appNetworkElement elm) => { m_Request = null; };
		appNetwork.instance.RequestAdd((sysNetworkElement)m_Request);
	}

	private bool OnExchange(sysEventController.Message msg)
	{
		List<long> ids = new List<long>();
		string text = msg.GetValueString("materials");
		if (!string.IsNullOrEmpty(text))
		{
			string[] parts = text.Split(',');
			for (int i = 0; i < parts.Length; i++)
			{
				long id;
				if (long.TryParse(parts[i].Trim(), out id)) ids.Add(id);
			}
		}
		Exchange(ids.ToArray());
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnClose(sysEventController.Message msg)
	{
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack");
		return false;
	}
}

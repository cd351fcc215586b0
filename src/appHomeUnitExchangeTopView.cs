/*
 * Lets the player trade owned units for the reward of one exchange pattern. SetPatternId has to be
 * called before loading finishes, because StateLoad_End picks the materials once and fills the
 * labels from that choice. The exchange button sends only when the chosen materials reach the
 * pattern's luck total. Exchange disables input until the reply; success stores the returned
 * player and units, marks the view done and pops it, while an error clears the pending request and
 * re-enables input.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ユニット交換 (/char/exchange; 交換パターンは appHomeParams.ExchangeParams)
/// The material units are the owned units that meet the pattern (rarity NeedRarity or more, luck
/// NeedLuckOne or more each; not the leader, locked or in the current deck), most luck first, until
/// their luck reaches NeedLuckSum. EXCHANGE sends them; the reply replaces the player and the units.
/// </summary>
public class appHomeUnitExchangeTopView : sysViewBase
{
	public enum TouchEvent
	{
		EXCHANGE,	// 交換する
		CLOSE,		// 閉じる
		MAX
	}

	private readonly string PREFAB_PATH = "Prefabs/UI/Unit/Panel_UnitExchangeTop.prefab";
	private appUIButtonContainer m_BtnContainer = null;
	private int m_PatternId = 0;		// 交換パターン
	private long[] m_Materials = new long[0];	// 素材にするユニット
	/// <summary>
	/// Luck of the chosen materials, compared with NeedLuckSum both while choosing and when the
	/// button is pressed.
	/// </summary>
	private int m_LuckSum = 0;			// 素材の幸運値の合計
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

	public override void Release()
	{
		if (m_BtnContainer != null)
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}
		base.Release();
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_PATH, null));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);
		m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get(GetId()), GetId());
		// With no container the materials are never chosen, so m_Materials stays empty and the
		// labels are not filled.
		if (m_BtnContainer == null) return;
		m_BtnContainer.BindButtonToEvent("Btn_Exchange", TouchEvent.EXCHANGE, "btnNext", 1.0f);
		m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.CLOSE, "btnBack", 1.0f);
		SelectMaterials();
	}

	/// <summary>
	/// パターンの取得
	/// </summary>
	private appHomeParams.ExchangeGroup.Params GetParam()
	{
		// Returns the first pattern, across all groups, whose PatternId matches, or null when none
		// does.
		foreach (appHomeParams.ExchangeGroup group in appHomeParams.ExchangeParams)
		{
			foreach (appHomeParams.ExchangeGroup.Params param in group.Param)
			{
				if (param.PatternId == m_PatternId) return param;
			}
		}
		return null;
	}

	/// <summary>
	/// 素材の選択と表示
	/// </summary>
	private void SelectMaterials()
	{
		appHomeParams.ExchangeGroup.Params param = GetParam();
		List<appNetworkElement.DataChara> list = new List<appNetworkElement.DataChara>();
		appPlayerPrefs.UserDeckParam deck = appPlayerPrefs.CurrentDeck;
		for (int i = 0; param != null && appPlayerPrefs.charaDatas != null && i < appPlayerPrefs.charaDatas.Length; i++)
		{
			appNetworkElement.DataChara data = appPlayerPrefs.charaDatas[i];
			appCharaParam.Data chara = appCharaParam.GetData(data.char_id);
			if (!data.isValid || chara == null) continue;
			if (appPlayerPrefs.IsFriendRentalUnit(data.id) || appPlayerPrefs.IsLockUnit(data.id)) continue;
			if (deck != null && deck.IsInDeck(data.id)) continue;
			if (chara.GetRarity() < param.NeedRarity || data.totalLuck < param.NeedLuckOne) continue;
			list.Add(data);
		}
		// Highest luck comes first, so the fewest units reach the total.
		list.Sort((a, b) => b.totalLuck.CompareTo(a.totalLuck));

		List<long> ids = new List<long>();
		m_LuckSum = 0;
		// Units are taken until the sum reaches the need. Example: a need of 10 with candidate
		// lucks 6, 5, 3 takes 6 (sum 6) and then 5 (sum 11), giving two materials and luck 11;
		// with candidates 4 and 3, both are taken and the sum of 7 stays short.
		for (int i = 0; param != null && i < list.Count && m_LuckSum < param.NeedLuckSum; i++)
		{
			ids.Add(list[i].id);
			m_LuckSum += list[i].totalLuck;
		}
		m_Materials = ids.ToArray();

		GameObject root = m_BtnContainer.RootObject;
		// With no pattern, the labels show 0 needed and an empty reward.
		SetLabel(root, "NeedLabel", param != null ? param.NeedLuckSum.ToString() : "0");
		SetLabel(root, "LuckLabel", m_LuckSum.ToString());
		SetLabel(root, "MaterialLabel", m_Materials.Length.ToString());
		SetLabel(root, "RewardLabel", param != null ? param.Message : string.Empty);
		appDebugMenu.Log("exchange > pattern " + m_PatternId + ": " + m_Materials.Length + " materials, luck " + m_LuckSum);
	}

	private static void SetLabel(GameObject root, string name, string text)
	{
		UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(root, name, true);
		if (label != null) label.text = text;
	}

	/// <summary>
	/// 交換の実行
	/// </summary>
	public void Exchange(long[] materials)
	{
		if (m_Request != null) return;
		appNetElm_CharExchange.Request req = new appNetElm_CharExchange.Request();
		req.char_exchange_id = m_PatternId;
		// A null array is sent as an empty one; this public entry does not check the luck total
		// itself.
		req.material_user_char_ids = materials ?? new long[0];
		m_Request = new appNetElm_CharExchange(req);
		m_Request.OnSuccess = OnExchangeSuccess;
		m_Request.OnError = (appNetworkElement elm) => { m_Request = null; OnInputEnable(); };
		appNetwork.instance.RequestAdd((sysNetworkElement)m_Request);
		// Input stays disabled until OnExchangeSuccess or the error handler turns it back on.
		OnInputDisable();
	}

	private void OnExchangeSuccess(appNetworkElement elm)
	{
		appNetElm_CharExchange.Response response = elm.GetResponse<appNetElm_CharExchange.Response>();
		if (response != null)
		{
			// The player and the unit list both come from the reply and are saved together; with
			// no parsed response they are left as they were, but the view still counts as done.
			appPlayerPrefs.playerData = response.user;
			appPlayerPrefs.SetCharaData(response.user_chars);
			appPlayerPrefs.SavePlayer();
		}
		m_Done = true;
		m_Request = null;
		OnInputEnable();
		appDebugMenu.Log("exchange > done, " + (response != null && response.user_chars != null ? response.user_chars.Length : 0) + " units");
		viewController.Pop();
	}

	private bool OnExchange(sysEventController.Message msg)
	{
		appHomeParams.ExchangeGroup.Params param = GetParam();
		// 幸運値が足りなければ送らない
		if (param == null || m_LuckSum < param.NeedLuckSum) return false;
		Exchange(m_Materials);
		return false;
	}

	private bool OnClose(sysEventController.Message msg)
	{
		// The sound for this button was given when it was bound in StateLoad_End.
		viewController.Pop();
		return false;
	}
}

/*
 * Home menu of the unit section. The load state requests the menu prefab, the load-end state binds
 * its named buttons to TouchEvent values, and Initialize registers one handler per value. Each
 * forward handler pushes a new view onto the view controller and plays the forward sound; close
 * pops this view, plays the back sound and shows the home characters again. Release frees the
 * button container before the base class.
 */
using UnityEngine;

/// <summary>
/// ユニットのトップ (合成, 進化, 売却, 交換, 助っ人, 一覧 へ進む)
/// </summary>
public class appUnitTopView : sysViewBase
{
	public enum TouchEvent
	{
		COMPOSITE,		// 合成
		EVOLVE,			// 進化
		SALE,			// 売却
		LIST,			// 一覧
		EXCHANGE,		// 交換
		FRIEND,			// 助っ人 (フレンド)
		COLLECTION,		// 図鑑
		EVOLUTION_ITEM,	// 進化アイテム
		CLOSE,			// 閉じる
		/// <summary>
		/// MAX is the count passed to touchEvent.Initialize, so any new event must go before it.
		/// </summary>
		MAX
	}

	private readonly string PREFAB_PATH = "Prefabs/UI/Home/CommonMenu/Panel_CommonUnit.prefab";
	private appUIButtonContainer m_BtnContainer = null;	// ユニットメニューのボタン

	public appUnitTopView(string id) : base(id)
	{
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
		// Stored under the key cmnUnit, which StateLoad_End reads back to build the buttons.
		m_Requests.Add("cmnUnit", appAsset.loader.LoadBuiltin(true, PREFAB_PATH, null));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);
		m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get("cmnUnit"), GetId());
		// When setup returns null, no button is bound, so no menu event of this view can fire.
		if (m_BtnContainer == null) return;
		m_BtnContainer.BindButtonToEvent("btn_UnitComposite", TouchEvent.COMPOSITE);
		m_BtnContainer.BindButtonToEvent("btn_UnitEvolve", TouchEvent.EVOLVE);
		m_BtnContainer.BindButtonToEvent("btn_UnitSale", TouchEvent.SALE);
		m_BtnContainer.BindButtonToEvent("btn_UnitList", TouchEvent.LIST);
		m_BtnContainer.BindButtonToEvent("btn_UnitExchange", TouchEvent.EXCHANGE);
		m_BtnContainer.BindButtonToEvent("btn_UnitFriend", TouchEvent.FRIEND);
		m_BtnContainer.BindButtonToEvent("btn_UnitCollection", TouchEvent.COLLECTION);
		m_BtnContainer.BindButtonToEvent("btn_UnitEvolutionItem", TouchEvent.EVOLUTION_ITEM);
		m_BtnContainer.BindButtonToEvent("btn_UnitClose", TouchEvent.CLOSE);
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// Sized to MAX so that each TouchEvent value has a slot for the SetProcess calls below.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.COMPOSITE, OnComposite);
		touchEvent.SetProcess(0, TouchEvent.EVOLVE, OnEvolve);
		touchEvent.SetProcess(0, TouchEvent.SALE, OnSale);
		touchEvent.SetProcess(0, TouchEvent.LIST, OnList);
		touchEvent.SetProcess(0, TouchEvent.EXCHANGE, OnExchange);
		touchEvent.SetProcess(0, TouchEvent.FRIEND, OnFriend);
		touchEvent.SetProcess(0, TouchEvent.COLLECTION, OnCollection);
		touchEvent.SetProcess(0, TouchEvent.EVOLUTION_ITEM, OnEvolutionItem);
		touchEvent.SetProcess(0, TouchEvent.CLOSE, OnClose);
	}

	private bool PushList(string viewId, appHomeUnitListView.WindowType type)
	{
		// The view id passed to Push is also the new view's own id.
		viewController.Push(viewId, new appHomeUnitListView(viewId, type));
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnComposite(sysEventController.Message msg)
	{
		return PushList("selectComposite", appHomeUnitListView.WindowType.COMPOSITE);
	}

	private bool OnEvolve(sysEventController.Message msg)
	{
		return PushList("selectEvolve", appHomeUnitListView.WindowType.SELECT_EVOLVE);
	}

	private bool OnSale(sysEventController.Message msg)
	{
		return PushList("unitSale", appHomeUnitListView.WindowType.SALE);
	}

	private bool OnList(sysEventController.Message msg)
	{
		return PushList("unitList", appHomeUnitListView.WindowType.LIST);
	}

	private bool OnExchange(sysEventController.Message msg)
	{
		viewController.Push("exchangeSelect", new appHomeUnitExchangeSelectView("exchangeSelect"));
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnFriend(sysEventController.Message msg)
	{
		// Friend rental builds the list view directly instead of calling PushList, with the same
		// id handling, sound and result.
		viewController.Push("friendRental", new appHomeUnitListView("friendRental", appHomeUnitListView.WindowType.FRIEND_RENTAL));
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnCollection(sysEventController.Message msg)
	{
		return PushList("collection", appHomeUnitListView.WindowType.COLLECTION);
	}

	private bool OnEvolutionItem(sysEventController.Message msg)
	{
		viewController.Push("evolutionItem", new appHomeEvolutionItemView("evolutionItem"));
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnClose(sysEventController.Message msg)
	{
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack");
		// Turns the home characters' display back on as this view is popped.
		appHomeCharaManager.instance.SetDisp(true);
		return false;
	}
}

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
		CLOSE,			// 閉じる
		MAX
	}

	public appUnitTopView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.COMPOSITE, OnComposite);
		touchEvent.SetProcess(0, TouchEvent.EVOLVE, OnEvolve);
		touchEvent.SetProcess(0, TouchEvent.SALE, OnSale);
		touchEvent.SetProcess(0, TouchEvent.LIST, OnList);
		touchEvent.SetProcess(0, TouchEvent.EXCHANGE, OnExchange);
		touchEvent.SetProcess(0, TouchEvent.FRIEND, OnFriend);
		touchEvent.SetProcess(0, TouchEvent.CLOSE, OnClose);
	}

	private bool PushList(string viewId, appHomeUnitListView.WindowType type)
	{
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
		viewController.Push("friendRental", new appHomeUnitListView("friendRental", appHomeUnitListView.WindowType.FRIEND_RENTAL));
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnClose(sysEventController.Message msg)
	{
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack");
		appHomeCharaManager.instance.SetDisp(true);
		return false;
	}
}

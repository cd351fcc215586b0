/*
 * Shows an age selection panel ahead of the shop and buys products from it. StateLoad_End binds
 * the three age buttons, Close, and up to three product buttons whose messages carry an index.
 * Choosing an age stores and saves it, then OpenStore asks the server for the remaining amount,
 * stores it and fills appPurchaseController's product list; StateMain_Begin does this at once when
 * an age is already saved. OnBuy checks the index against that list and the price against the
 * stored amount before calling Purchase, and keeps the answer in lastResult.
 */
using UnityEngine;

/// <summary>
/// 購入前の年齢確認 (課金上限年齢を選んでからストアの商品を出す)
/// AGE_* events store and save the age; the remaining amount for it is asked before the store opens.
/// BUY buys the product of the message value "index" through appPurchaseController, whose purchase
/// never completes (it answers unpaid); a product above the remaining amount is refused.
/// </summary>
public class appShopAgeVeificationView : sysViewBase
{
	public enum TouchEvent
	{
		AGE_LESS_16,		// 15歳以下
		AGE_16_19,			// 16歳から19歳
		AGE_OVER_20,		// 20歳以上
		BUY,				// 購入
		CLOSE,				// 閉じる
		MAX
	}

	private static readonly string RESOURCE_PATH = "Prefabs/UI/Shop/Panel_ShopAgeVerification.prefab";
	/// <summary>
	/// Only Btn_Product01 to Btn_Product03 are bound, so products past the third in the list cannot
	/// be bought from this panel.
	/// </summary>
	private const int PRODUCT_BUTTON_MAX = 3;	// 商品ボタンの数

	private appUIButtonContainer m_BtnContainer = null;
	/// <summary>
	/// When false, closing shows the home characters again.
	/// </summary>
	private bool m_ReturnShop;	// 閉じたらショップに戻る
	private appPurchaseController.PurchaseResult m_Result = appPurchaseController.PurchaseResult.NONE;

	public appShopAgeVeificationView(string id, bool returnShop) : base(id)
	{
		m_ReturnShop = returnShop;
	}

	/// <summary>
	/// 年齢が選ばれているか
	/// </summary>
	public bool isAgeSelected
	{
		get { return appPlayerPrefs.GetMoneyLimitAge() != appPlayerPrefs.MoneyLimitAge.NO_SELECT; }
	}

	/// <summary>
	/// 最後の購入結果
	/// </summary>
	public appPurchaseController.PurchaseResult lastResult { get { return m_Result; } }

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// The event table is sized by MAX, and every handler is registered in group 0.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.AGE_LESS_16, OnAgeLess16);
		touchEvent.SetProcess(0, TouchEvent.AGE_16_19, OnAge16To19);
		touchEvent.SetProcess(0, TouchEvent.AGE_OVER_20, OnAgeOver20);
		touchEvent.SetProcess(0, TouchEvent.BUY, OnBuy);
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
		m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, RESOURCE_PATH));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		// If the container cannot be set up, no button is bound and none of the handlers can fire.
		m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get(GetId()), GetId());
		if (m_BtnContainer == null) return;
		m_BtnContainer.BindButtonToEvent("Btn_AgeLess16", TouchEvent.AGE_LESS_16);
		m_BtnContainer.BindButtonToEvent("Btn_Age16To19", TouchEvent.AGE_16_19);
		m_BtnContainer.BindButtonToEvent("Btn_AgeOver20", TouchEvent.AGE_OVER_20);
		m_BtnContainer.BindButtonToEvent("Close", TouchEvent.CLOSE);
		// 商品ボタン Btn_ProductNN は "index" に商品の番号を持つ
		for (int i = 0; i < PRODUCT_BUTTON_MAX; i++)
		{
			// (i + 1).ToString("00") gives Btn_Product01 to 03, while index holds the zero-based i
			// that matches positions in the controller's product list. A button missing from the
			// prefab returns null and is skipped.
			UIButtonViewMessage ret = m_BtnContainer.BindButtonToEvent("Btn_Product" + (i + 1).ToString("00"), TouchEvent.BUY);
			if (ret != null) ret.values.SetField("index", i);
		}
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		base.StateMain_Begin(state);
		// With no saved age, the store waits until an age button is pressed.
		if (isAgeSelected) OpenStore();
	}

	/// <summary>
	/// 残課金可能額を /money/remaining_amount で聞いて保存してからストアの商品を出す (制限なしは上限なし)
	/// </summary>
	private void OpenStore()
	{
		appNetElm_MoneyRemainingAmount.Request req = new appNetElm_MoneyRemainingAmount.Request();
		req.age = appPlayerPrefs.GetMoneyLimitAge();
		appNetElm_MoneyRemainingAmount elm = new appNetElm_MoneyRemainingAmount(req);
		elm.OnSuccess = (appNetworkElement e) =>
		{
			appNetElm_MoneyRemainingAmount.Response resp = elm.GetResponse<appNetElm_MoneyRemainingAmount.Response>();
			if (resp == null) return;
			// An unlimited response is stored as int.MaxValue, so the amount acts as no limit in
			// OnBuy. A null response leaves the stored amount and the product list as they were.
			appPlayerPrefs.SetMoneyRemainAmount(resp.limited ? resp.remaining : int.MaxValue);
			// The controller is set up only inside this callback, so until a response arrives the
			// product list is empty or left from an earlier call, and OnBuy rejects every index.
			appPurchaseController.Instance.Initialize();
			appPurchaseController.Instance.RequestProductData();
			appDebugMenu.Log("store > " + appPurchaseController.Instance.products.Count + " products, remaining " + appPlayerPrefs.GetMoneyRemainAmount());
		};
		// The request is queued here, and the callback runs later when it succeeds.
		appNetwork.instance.RequestAdd((sysNetworkElement)elm);
	}

	private bool SelectAge(appPlayerPrefs.MoneyLimitAge age)
	{
		// The age is saved before the store opens, so isAgeSelected holds on the next visit and
		// StateMain_Begin opens the store without asking again.
		appPlayerPrefs.SetMoneyLimitAge(age);
		appPlayerPrefs.SavePlayer();
		appSoundManager.instance.PlaySE("btnNext");
		OpenStore();
		return false;
	}

	private bool OnAgeLess16(sysEventController.Message msg)
	{
		return SelectAge(appPlayerPrefs.MoneyLimitAge.LESS_16);
	}

	private bool OnAge16To19(sysEventController.Message msg)
	{
		return SelectAge(appPlayerPrefs.MoneyLimitAge.OVER_16_LESS_20);
	}

	private bool OnAgeOver20(sysEventController.Message msg)
	{
		return SelectAge(appPlayerPrefs.MoneyLimitAge.OVER_20);
	}

	private bool OnBuy(sysEventController.Message msg)
	{
		// Buying needs a saved age, even if products remain from an earlier store request.
		if (!isAgeSelected) return false;
		int index = msg.GetValueInt("index");
		var products = appPurchaseController.Instance.products;
		// An index outside the list, such as the third button when only two products are enabled,
		// is ignored without a sound.
		if (index < 0 || index >= products.Count) return false;
		appSoundManager.instance.PlaySE("btnNext");
		// Example: with 500 remaining, a product priced 600 opens the limit window and nothing is
		// bought. Nothing here lowers the stored amount after a purchase.
		if (products[index].Price > appPlayerPrefs.GetMoneyRemainAmount())
		{
			OpenLimitWindow();
			return false;
		}
		// The controller's answer is kept as lastResult; whatever it returns, the panel stays
		// open.
		m_Result = appPurchaseController.Instance.Purchase(products[index].ProductId);
		return false;
	}

	/// <summary>
	/// 残課金可能額を超える商品は買えない旨のウィンドウ
	/// </summary>
	private void OpenLimitWindow()
	{
		appCommonWindowView window = new appCommonWindowView("moneyLimit", appCommonWindowView.WindowType.SINGLE, false);
		appMessageParam.MessageSet set = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Shop", "MoneyLimit");
		if (set != null)
		{
			window.SetTitle(set.GetString("title"));
			// The "<n>" marker in the message becomes the remaining amount. When the message set
			// is missing, the window still gets its OK label and is pushed without a title or
			// message.
			window.SetMessage(set.GetString("message").Replace("<n>", appPlayerPrefs.GetMoneyRemainAmount().ToString()));
		}
		window.SetButtonLabel(appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok"), (int)appCommonWindowView.ButtonIndex.SINGLE);
		viewController.Push(window.GetId(), window);
		appDebugMenu.Log("purchase > over the remaining amount " + appPlayerPrefs.GetMoneyRemainAmount());
	}

	private bool OnClose(sysEventController.Message msg)
	{
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnBack");
		// Home characters are shown again only when this panel does not return to the shop and the
		// manager instance exists.
		if (!m_ReturnShop && appHomeCharaManager.HasInstance)
		{
			appHomeCharaManager.instance.SetDisp(true);
		}
		return false;
	}
}

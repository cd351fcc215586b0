// Stand-in for the store (in-app billing): not rebuilt. It lists the products of appProductParam; a purchase never completes and answers unpaid.
using System.Collections.Generic;

/// <summary>
/// 課金管理 (ストアの代わり: 商品一覧は appProductParam, 購入は未払いで終わる)
/// </summary>
public class appPurchaseController
{
	/// <summary>
	/// 購入の結果
	/// </summary>
	public enum PurchaseResult
	{
		NONE = 0,		// まだ無い
		UNPAID,			// 支払われなかった
		PAID,			// 支払われた
	}

	private static appPurchaseController m_Instance = null;

	private bool m_Initialized = false;		// 初期化済み
	private bool m_End = false;				// 処理終了
	private List<appProductParam.Data> m_Products = new List<appProductParam.Data>();	// ストアに並ぶ商品
	private PurchaseResult m_Result = PurchaseResult.NONE;		// 最後の購入結果
	private PurchaseResult m_Answer = PurchaseResult.UNPAID;	// 購入への答え

	public static appPurchaseController Instance
	{
		get
		{
			if (m_Instance == null) m_Instance = new appPurchaseController();
			return m_Instance;
		}
	}

	/// <summary>
	/// 初期化済み
	/// </summary>
	public bool IsInitialized { get { return m_Initialized; } }

	/// <summary>
	/// 処理中 (ストアとのやりとりはすぐ終わる)
	/// </summary>
	public bool IsBusy { get { return false; } }

	/// <summary>
	/// 処理(初期化と未完了購入の確認)が終わった
	/// </summary>
	public bool IsEnd { get { return m_End; } }

	/// <summary>
	/// ストアの商品
	/// </summary>
	public List<appProductParam.Data> products { get { return m_Products; } }

	/// <summary>
	/// 最後の購入結果
	/// </summary>
	public PurchaseResult lastResult { get { return m_Result; } }

	/// <summary>
	/// 初期化 (未完了の購入は無い)
	/// </summary>
	public void Initialize()
	{
		m_Initialized = true;
		m_End = true;
	}

	/// <summary>
	/// 商品情報の取得 (appProductParam の有効な商品)
	/// </summary>
	public void RequestProductData()
	{
		m_Products.Clear();
		if (appProductParam.isValid)
		{
			int num = appProductParam.GetDataNum();
			for (int i = 0; i < num; i++)
			{
				appProductParam.Data data = appProductParam.GetDataFromIndex(i);
				if (data != null && data.Enable) m_Products.Add(data);
			}
		}
		m_End = true;
	}

	/// <summary>
	/// 購入 (支払いは完了しない)
	/// </summary>
	public PurchaseResult Purchase(string productId)
	{
		m_Result = m_Answer;
		appDebugMenu.Log("purchase > " + productId + " : " + m_Result);
		return m_Result;
	}
}

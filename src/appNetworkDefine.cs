using System;

/// <summary>
/// 通信の共通定義。appNetwork と sysNetworkElement の共通の基底で、
/// ResultStatus は appNetwork.ResultStatus としても、通信要素の中から ResultStatus としても参照できる。
/// </summary>
public class appNetworkDefine
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 通信結果のステータス。サーバの result の値そのものと、通信(WWW)エラー時の挙動指定を持つ。
	/// </summary>
	public enum ResultStatus : int
	{
		// 通信(WWW)エラー時の挙動指定 (m_DefaultWWWErrorStatus に設定する)
		DefaultWWWErrorRetryTitle		= 1,		// 再試行 / タイトルへ (既定)
		DefaultWWWErrorOk				= 2,		// OKのみ表示して続行(エラーとして完了)
		DefaultWWWErrorTitle			= 3,		// OKでタイトルへ
		DefaultWWWErrorRetryHome		= 4,		// 再試行 / ホームへ
		DefaultWWWErrorRetryGiveup		= 5,		// 再試行 / 諦める(エラーとして完了)

		// サーバのステータス (result)
		MAINTENANCE						= 10007,	// メンテナンス中
		DIFFERENT_MAINTENANCE_COUNT		= 10008,	// メンテナンスカウンタ超過 / 終了済み
		INVALID_PARAMETER				= 10009,	// パラメータ不正
		USER_MIGRATING					= 10010,	// 引継ぎ中のユーザー
		QUEST_FREE_CONTINUE_MISMATCHIHED	= 10011,	// フリーコンティニューの不一致
		MONEY_INSUFFICIENT				= 40000,	// オーブ不足
		FRIEND_ALREADY_RECEIVED			= 60000,	// 相手からのフレンド申請を受信済み
	}

	/// <summary>
	/// アイテム種類 (サーバの item_type)
	/// </summary>
	public enum ITEM_TYPE : int
	{
		MATERIAL		= 6,		// 真化素材 (appCommonParam.ItemType.EVOLUTION と同じ値)
	}
}
//============================================================================================================
//end.

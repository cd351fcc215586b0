using UnityEngine;
using MATSDK;

/// <summary>
/// MAT管理 (送信データの作成).
/// </summary>
public partial class appMAT : MonoBehaviour
{
	#region 送信データ作成

	/// <summary>
	/// 送信データ取得_データ無し. CallEventName の同じ番号の名前でイベントを作る.
	/// </summary>
	/// <returns><c>true</c>, 送信するイベントがある.</returns>
	/// <param name="eventData">送信データ.</param>
	/// <param name="type">イベントの種類.</param>
	protected bool GetEventData( out MATEvent eventData, CallEventType type )
	{
		eventData = null;

		int index = (int)type;
		if (index < 0 || index >= CallEventName.Length) {
			return false;
		}

		eventData = new MATEvent( CallEventName[index] );
		return true;
	}

	/// <summary>
	/// 送信データ取得_ステージクリア. 対象ステージのクリアだけを実績のコンプリートとして送る.
	/// </summary>
	/// <returns><c>true</c>, 送信対象のステージ.</returns>
	/// <param name="eventData">送信データ.</param>
	/// <param name="questData">クエストデータ.</param>
	protected bool GetEventDataForStageCleared( out MATEvent eventData, appStageParam.QuestData questData )
	{
		eventData = null;

		if (!CheckEventStageClear( questData )) {
			return false;
		}

		return GetEventData( out eventData, CallEventType.ACHIEVEMENT_UNLOCKED );
	}

	/// <summary>
	/// 送信データ取得_商品購入完了.
	/// </summary>
	/// <returns><c>true</c>, 送信データがある.</returns>
	/// <param name="eventData">送信データ.</param>
	/// <param name="productId">Product identifier.</param>
	/// <param name="confirmationId">Confirmation identifier.</param>
	/// <param name="price">Price.</param>
	protected bool GetEventDataForPurchase( out MATEvent eventData, string productId, long confirmationId, int price )
	{
		// 商品・金額はイベントに持たせる項目が無いので名前だけで送る.
		return GetEventData( out eventData, CallEventType.PURCHASE );
	}

	#endregion// 送信データ作成
}

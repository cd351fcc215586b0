using System;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

/// <summary>
/// このゲームの Photon クライアント (LoadBalancingClient に受信の振り分けを足したもの)
/// </summary>
public class appPhoton : LoadBalancingClient
{
	/// <summary>
	/// 独自イベントの受信 (イベントコード, 送信者のアクター番号, 内容)
	/// </summary>
	public Action<byte, int, object> onCustomEvent = null;

	/// <summary>
	/// 操作が失敗した
	/// </summary>
	public bool isOperationFailed = false;

	public appPhoton() : base()
	{
	}

	public override void OnEvent(EventData photonEvent)
	{
		base.OnEvent(photonEvent);

		// Codes 200 and above are Photon's own events.
		if (photonEvent.Code >= 200) return;

		int sender = -1;
		object actor = photonEvent[ParameterCode.ActorNr];
		if (actor is int) sender = (int)actor;

		if (onCustomEvent != null)
		{
			onCustomEvent(photonEvent.Code, sender, photonEvent[ParameterCode.CustomEventContent]);
		}
	}

	public override void OnOperationResponse(OperationResponse operationResponse)
	{
		base.OnOperationResponse(operationResponse);

		if (operationResponse.ReturnCode != 0)
		{
			appDebugMenu.LogWarning("photon operation failed > " + operationResponse.OperationCode + " : " + operationResponse.ReturnCode);
			isOperationFailed = true;
		}
	}
}

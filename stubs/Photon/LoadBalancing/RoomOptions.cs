// Stands in for the Photon LoadBalancing client's RoomOptions, RaiseEventOptions, ReceiverGroup and TypedLobby.
namespace ExitGames.Client.Photon.LoadBalancing
{
	/// <summary>
	/// Settings of a room made with OpCreateRoom.
	/// </summary>
	public class RoomOptions
	{
		public byte MaxPlayers = 0;						// 0: no limit
		public bool IsVisible = true;					// listed in the lobby
		public bool IsOpen = true;						// others may join
		public Hashtable CustomRoomProperties = null;
		public string[] CustomRoomPropertiesForLobby = null;	// keys of CustomRoomProperties shown in the lobby's room list
	}

	/// <summary>
	/// Who receives a raised event.
	/// </summary>
	public enum ReceiverGroup : byte
	{
		Others = 0,			// everyone in the room but the sender
		All = 1,			// everyone, the sender too
		MasterClient = 2,	// the master client only
	}

	/// <summary>
	/// Options of OpRaiseEvent. TargetActors, when set, replaces Receivers.
	/// </summary>
	public class RaiseEventOptions
	{
		public ReceiverGroup Receivers = ReceiverGroup.Others;
		public int[] TargetActors = null;
	}

	/// <summary>
	/// A lobby. The stand-in server has a single lobby; the argument is accepted and not used.
	/// </summary>
	public class TypedLobby
	{
		public string Name = string.Empty;
	}
}

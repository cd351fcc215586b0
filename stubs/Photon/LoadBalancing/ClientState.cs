// Stands in for the Photon LoadBalancing client's ClientState.
namespace ExitGames.Client.Photon.LoadBalancing
{
	/// <summary>
	/// Where the client is: connecting, on the master, in the lobby, in a room, or disconnected.
	/// </summary>
	public enum ClientState
	{
		PeerCreated,			// made, not yet connected
		ConnectingToMaster,		// Connect called, waiting for the server
		ConnectedToMaster,		// connected, neither in the lobby nor in a room
		JoinedLobby,			// in the lobby: RoomInfoList is kept up to date
		Joining,				// OpCreateRoom/OpJoinRoom sent
		Joined,					// in CurrentRoom
		Leaving,				// OpLeaveRoom sent
		Disconnected,			// Disconnect called, the connection failed or the server went away
	}
}

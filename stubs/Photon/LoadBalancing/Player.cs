// Stands in for the Photon LoadBalancing client's Player.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	/// <summary>
	/// A player in a room (or the local player before it joins one).
	/// </summary>
	public class Player
	{
		private readonly LoadBalancingClient m_Client;

		/// <summary>
		/// Actor number in the room (-1 outside a room).
		/// </summary>
		public int ID { get; internal set; }

		/// <summary>
		/// Name shown to others. The local player's name goes with OpCreateRoom/OpJoinRoom.
		/// </summary>
		public string NickName { get; set; }

		public bool IsLocal { get; private set; }

		/// <summary>
		/// Custom properties. Never null; changing it in place changes only this copy until SetCustomProperties.
		/// </summary>
		public Hashtable CustomProperties { get; internal set; }

		internal Room RoomReference;

		internal Player(LoadBalancingClient client, string nickName, int id, bool isLocal)
		{
			m_Client = client;
			NickName = nickName ?? string.Empty;
			ID = id;
			IsLocal = isLocal;
			CustomProperties = new Hashtable();
		}

		/// <summary>
		/// The master client of the room this player is in.
		/// </summary>
		public bool IsMasterClient
		{
			get { return RoomReference != null && RoomReference.MasterClientId == ID; }
		}

		/// <summary>
		/// Merges the given values into CustomProperties (a null value removes its key) and, in a room,
		/// sends them to the others. The local player's values outside a room go with the next join.
		/// </summary>
		public void SetCustomProperties(Hashtable propertiesToSet)
		{
			if (propertiesToSet == null) return;
			LoadBalancingClient.MergeProperties(CustomProperties, propertiesToSet);
			if (RoomReference != null && m_Client != null && m_Client.CurrentRoom == RoomReference)
			{
				m_Client.SendProperties(ID, propertiesToSet, null, null);
			}
		}

		public override string ToString()
		{
			return "#" + ID + " '" + NickName + "'";
		}
	}
}

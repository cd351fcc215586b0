// Stands in for the Photon LoadBalancing client's RoomInfo and Room.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	/// <summary>
	/// A room as the lobby lists it: only the lobby properties of the room.
	/// </summary>
	public class RoomInfo
	{
		protected bool isOpen = true;
		protected bool isVisible = true;
		protected int playerCount = 0;

		public string Name { get; internal set; }
		public Hashtable CustomProperties { get; internal set; }
		public byte MaxPlayers { get; internal set; }
		public bool IsOpen { get { return isOpen; } }
		public bool IsVisible { get { return isVisible; } }
		public virtual int PlayerCount { get { return playerCount; } }

		internal RoomInfo(string name)
		{
			Name = name;
			CustomProperties = new Hashtable();
		}

		internal static RoomInfo FromWire(Hashtable data)
		{
			RoomInfo info = new RoomInfo((string)data[WireCode.P_ROOM_NAME]);
			info.CustomProperties = data[WireCode.P_ROOM_PROPS] as Hashtable ?? new Hashtable();
			info.isOpen = (bool)data[WireCode.P_IS_OPEN];
			info.isVisible = (bool)data[WireCode.P_IS_VISIBLE];
			info.MaxPlayers = (byte)data[WireCode.P_MAX_PLAYERS];
			info.playerCount = (int)data[WireCode.P_PLAYER_COUNT];
			return info;
		}

		public override string ToString()
		{
			return "Room '" + Name + "' " + PlayerCount + "/" + MaxPlayers + (isOpen ? " open" : " closed") + (isVisible ? " visible" : " hidden");
		}
	}

	/// <summary>
	/// The room the client is in: all its properties, its players and its master client.
	/// </summary>
	public class Room : RoomInfo
	{
		private readonly LoadBalancingClient m_Client;

		/// <summary>
		/// Players by actor number, the local player included.
		/// </summary>
		public Dictionary<int, Player> Players { get; private set; }

		/// <summary>
		/// Actor number of the master client (the creator, then the lowest actor number left).
		/// </summary>
		public int MasterClientId { get; internal set; }

		internal Room(LoadBalancingClient client, string name) : base(name)
		{
			m_Client = client;
			Players = new Dictionary<int, Player>();
		}

		public override int PlayerCount { get { return Players.Count; } }

		/// <summary>
		/// Others may join. Setting it tells the server (and so the lobby list).
		/// </summary>
		public new bool IsOpen
		{
			get { return isOpen; }
			set
			{
				if (isOpen == value) return;
				isOpen = value;
				if (m_Client != null && m_Client.CurrentRoom == this) m_Client.SendProperties(0, null, value, null);
			}
		}

		/// <summary>
		/// Listed in the lobby. Setting it tells the server.
		/// </summary>
		public new bool IsVisible
		{
			get { return isVisible; }
			set
			{
				if (isVisible == value) return;
				isVisible = value;
				if (m_Client != null && m_Client.CurrentRoom == this) m_Client.SendProperties(0, null, null, value);
			}
		}

		/// <summary>
		/// Merges the given values into CustomProperties (a null value removes its key) and sends them to the others.
		/// </summary>
		public void SetCustomProperties(Hashtable propertiesToSet)
		{
			if (propertiesToSet == null) return;
			LoadBalancingClient.MergeProperties(CustomProperties, propertiesToSet);
			if (m_Client != null && m_Client.CurrentRoom == this) m_Client.SendProperties(0, propertiesToSet, null, null);
		}

		internal void SetFlags(object open, object visible)
		{
			if (open is bool) isOpen = (bool)open;
			if (visible is bool) isVisible = (bool)visible;
		}
	}
}

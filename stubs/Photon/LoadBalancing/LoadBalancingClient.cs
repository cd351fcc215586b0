// Stands in for the Photon LoadBalancing client (LoadBalancingClient), talking to LoopbackServer over TCP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon.LoadBalancing
{
	/// <summary>
	/// Client of the Photon stand-in server.
	/// Threading: the connection is made and read on a background thread; what arrives is queued and
	/// handled only inside Service(), on the thread that calls it (the game thread). State, CurrentRoom,
	/// RoomInfoList, players and properties change only in Service() and in the Op* calls, and
	/// OnOperationResponse/OnEvent are called only from Service(). Op* calls send at once from the
	/// calling thread.
	/// </summary>
	public class LoadBalancingClient
	{
		public const int DEFAULT_PORT = 4530;

		public string AppId { get; set; }
		public string AppVersion { get; set; }

		/// <summary>
		/// "host:port" (port 4530 when left out).
		/// </summary>
		public string MasterServerAddress { get; set; }

		public ClientState State { get; protected set; }

		/// <summary>
		/// The room the client is in (null outside a room).
		/// </summary>
		public Room CurrentRoom { get; private set; }

		/// <summary>
		/// Rooms listed in the lobby, by name (kept up to date while in the lobby).
		/// </summary>
		public Dictionary<string, RoomInfo> RoomInfoList { get; private set; }

		/// <summary>
		/// This client's player; the same object in and out of rooms.
		/// </summary>
		public Player LocalPlayer { get; private set; }

		private class Incoming
		{
			public WireConnection connection;
			public WireMessage message;		// null: connected (open true) or closed (open false)
			public bool open;
		}

		private WireConnection m_Connection = null;
		private readonly ConcurrentQueue<Incoming> m_Incoming = new ConcurrentQueue<Incoming>();
		private ClientState m_StateBeforeJoin = ClientState.ConnectedToMaster;

		public LoadBalancingClient()
		{
			AppId = string.Empty;
			AppVersion = string.Empty;
			MasterServerAddress = string.Empty;
			State = ClientState.PeerCreated;
			RoomInfoList = new Dictionary<string, RoomInfo>();
			LocalPlayer = new Player(this, string.Empty, -1, true);
		}

		//--------------------------------------------------------------------------------
		//	connection
		//--------------------------------------------------------------------------------

		/// <summary>
		/// Starts connecting to MasterServerAddress. False when the address cannot be read or the
		/// client is already connected. ConnectedToMaster (or Disconnected) follows in Service().
		/// </summary>
		public bool Connect()
		{
			if (m_Connection != null || State == ClientState.ConnectingToMaster) return false;

			string host;
			int port;
			if (!ParseAddress(MasterServerAddress, out host, out port)) return false;

			State = ClientState.ConnectingToMaster;
			Thread thread = new Thread(() => ConnectAndRead(host, port));
			thread.IsBackground = true;
			thread.Name = "Photon client " + host + ":" + port;
			thread.Start();
			return true;
		}

		private static bool ParseAddress(string address, out string host, out int port)
		{
			host = address;
			port = DEFAULT_PORT;
			if (string.IsNullOrEmpty(address)) return false;
			int colon = address.LastIndexOf(':');
			if (colon >= 0)
			{
				host = address.Substring(0, colon);
				if (!int.TryParse(address.Substring(colon + 1), out port)) return false;
			}
			return !string.IsNullOrEmpty(host);
		}

		private void ConnectAndRead(string host, int port)
		{
			WireConnection connection = null;
			try
			{
				TcpClient tcp = new TcpClient();
				tcp.Connect(host, port);
				connection = new WireConnection(tcp);
			}
			catch (Exception)
			{
				m_Incoming.Enqueue(new Incoming { connection = null, open = false });
				return;
			}
			m_Incoming.Enqueue(new Incoming { connection = connection, open = true });
			connection.Run(
				message => m_Incoming.Enqueue(new Incoming { connection = connection, message = message }),
				() => m_Incoming.Enqueue(new Incoming { connection = connection, open = false }));
		}

		/// <summary>
		/// Closes the connection. State is Disconnected at once.
		/// </summary>
		public void Disconnect()
		{
			WireConnection connection = m_Connection;
			m_Connection = null;
			if (connection != null) connection.Close();
			SetDisconnected();
		}

		private void SetDisconnected()
		{
			State = ClientState.Disconnected;
			LeaveCurrentRoom();
			RoomInfoList = new Dictionary<string, RoomInfo>();
		}

		/// <summary>
		/// Handles everything received since the last call: state changes, responses, events.
		/// Call it every frame from the game thread.
		/// </summary>
		public void Service()
		{
			Incoming item;
			while (m_Incoming.TryDequeue(out item))
			{
				if (item.message == null)
				{
					if (item.open)
					{
						if (State == ClientState.ConnectingToMaster)
						{
							m_Connection = item.connection;
							State = ClientState.ConnectedToMaster;
						}
						else
						{
							// Disconnect was called while connecting.
							item.connection.Close();
						}
					}
					else if (item.connection == null ? State == ClientState.ConnectingToMaster : item.connection == m_Connection)
					{
						m_Connection = null;
						SetDisconnected();
					}
					continue;
				}
				if (item.connection != m_Connection) continue;

				WireMessage message = item.message;
				if (message.Kind == WireMessage.KIND_RESPONSE)
				{
					OperationResponse response = new OperationResponse();
					response.OperationCode = message.Code;
					response.ReturnCode = message.ReturnCode;
					response.DebugMessage = message.Get(WireCode.P_MESSAGE) as string;
					response.Parameters = message.ToDictionary();
					OnOperationResponse(response);
				}
				else if (message.Kind == WireMessage.KIND_EVENT)
				{
					EventData photonEvent = new EventData();
					photonEvent.Code = message.Code;
					photonEvent.Parameters = message.ToDictionary();
					OnEvent(photonEvent);
				}
			}
		}

		//--------------------------------------------------------------------------------
		//	operations
		//--------------------------------------------------------------------------------

		/// <summary>
		/// Enters the lobby: RoomInfoList is filled and kept up to date; JoinedLobby follows.
		/// </summary>
		public bool OpJoinLobby()
		{
			if (State != ClientState.ConnectedToMaster) return false;
			return Send(new WireMessage(WireMessage.KIND_REQUEST, WireCode.OP_JOIN_LOBBY));
		}

		/// <summary>
		/// Makes a room and joins it as its master client. Joined follows (or a failed response).
		/// </summary>
		public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
		{
			if (!CanJoin()) return false;
			if (roomOptions == null) roomOptions = new RoomOptions();

			WireMessage message = new WireMessage(WireMessage.KIND_REQUEST, WireCode.OP_CREATE_ROOM);
			message.Set(WireCode.P_ROOM_NAME, roomName ?? Guid.NewGuid().ToString());
			message.Set(WireCode.P_ROOM_PROPS, roomOptions.CustomRoomProperties ?? new Hashtable());
			message.Set(WireCode.P_LOBBY_KEYS, roomOptions.CustomRoomPropertiesForLobby ?? new string[0]);
			message.Set(WireCode.P_IS_OPEN, roomOptions.IsOpen);
			message.Set(WireCode.P_IS_VISIBLE, roomOptions.IsVisible);
			message.Set(WireCode.P_MAX_PLAYERS, roomOptions.MaxPlayers);
			return SendJoin(message);
		}

		/// <summary>
		/// Joins a room by name. Joined follows (or a failed response when it is missing, closed or full).
		/// </summary>
		public bool OpJoinRoom(string roomName)
		{
			if (!CanJoin() || string.IsNullOrEmpty(roomName)) return false;
			WireMessage message = new WireMessage(WireMessage.KIND_REQUEST, WireCode.OP_JOIN_ROOM);
			message.Set(WireCode.P_ROOM_NAME, roomName);
			return SendJoin(message);
		}

		private bool CanJoin()
		{
			return m_Connection != null && (State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby);
		}

		private bool SendJoin(WireMessage message)
		{
			message.Set(WireCode.P_NICK_NAME, LocalPlayer.NickName ?? string.Empty);
			message.Set(WireCode.P_PLAYER_PROPS, LocalPlayer.CustomProperties);
			if (!Send(message)) return false;
			m_StateBeforeJoin = State;
			State = ClientState.Joining;
			return true;
		}

		/// <summary>
		/// Leaves the room; ConnectedToMaster follows (the lobby must be joined again).
		/// </summary>
		public bool OpLeaveRoom()
		{
			if (State != ClientState.Joined) return false;
			if (!Send(new WireMessage(WireMessage.KIND_REQUEST, WireCode.OP_LEAVE))) return false;
			State = ClientState.Leaving;
			return true;
		}

		/// <summary>
		/// Sends an event to players of the room. sendReliable is accepted; everything is reliable over TCP.
		/// </summary>
		public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
		{
			if (State != ClientState.Joined) return false;
			if (raiseEventOptions == null) raiseEventOptions = new RaiseEventOptions();
			WireMessage message = new WireMessage(WireMessage.KIND_REQUEST, WireCode.OP_RAISE_EVENT);
			message.Set(WireCode.P_EVENT_CODE, eventCode);
			message.Set(WireCode.P_CONTENT, customEventContent);
			message.Set(WireCode.P_RECEIVERS, (byte)raiseEventOptions.Receivers);
			if (raiseEventOptions.TargetActors != null) message.Set(WireCode.P_TARGET_ACTORS, raiseEventOptions.TargetActors);
			return Send(message);
		}

		/// <summary>
		/// Sends property changes of the room (actor 0) or of a player. open/visible: room flags, or null.
		/// </summary>
		internal bool SendProperties(int actorNr, Hashtable properties, object open, object visible)
		{
			if (State != ClientState.Joined) return false;
			WireMessage message = new WireMessage(WireMessage.KIND_REQUEST, WireCode.OP_SET_PROPERTIES);
			message.Set(WireCode.P_TARGET_ACTOR, actorNr);
			if (properties != null) message.Set(WireCode.P_PLAYER_PROPS, properties);
			if (open != null) message.Set(WireCode.P_IS_OPEN, open);
			if (visible != null) message.Set(WireCode.P_IS_VISIBLE, visible);
			return Send(message);
		}

		private bool Send(WireMessage message)
		{
			WireConnection connection = m_Connection;
			if (connection == null) return false;
			return connection.Send(message);
		}

		//--------------------------------------------------------------------------------
		//	callbacks (called from Service)
		//--------------------------------------------------------------------------------

		/// <summary>
		/// A response to an operation. The base applies it (state, room, lobby list).
		/// </summary>
		public virtual void OnOperationResponse(OperationResponse operationResponse)
		{
			switch (operationResponse.OperationCode)
			{
			case WireCode.OP_JOIN_LOBBY:
				if (operationResponse.ReturnCode == WireCode.OK)
				{
					ApplyRoomList(operationResponse[WireCode.P_ROOM_LIST] as object[]);
					State = ClientState.JoinedLobby;
				}
				break;
			case WireCode.OP_CREATE_ROOM:
			case WireCode.OP_JOIN_ROOM:
				if (operationResponse.ReturnCode == WireCode.OK)
				{
					EnterRoom(operationResponse);
					State = ClientState.Joined;
				}
				else if (State == ClientState.Joining)
				{
					State = m_StateBeforeJoin;
				}
				break;
			case WireCode.OP_LEAVE:
				LeaveCurrentRoom();
				State = ClientState.ConnectedToMaster;
				break;
			}
		}

		/// <summary>
		/// An event. The base applies the server's own events (codes 200 and above: players joining
		/// and leaving, property changes, the lobby list); custom events carry the sender in
		/// ParameterCode.ActorNr and the content in ParameterCode.CustomEventContent.
		/// </summary>
		public virtual void OnEvent(EventData photonEvent)
		{
			Room room = CurrentRoom;
			switch (photonEvent.Code)
			{
			case WireCode.EV_ROOM_LIST:
				ApplyRoomList(photonEvent[WireCode.P_ROOM_LIST] as object[]);
				break;
			case WireCode.EV_JOIN:
				if (room != null)
				{
					Player player = PlayerFromWire(photonEvent[WireCode.P_PLAYERS] as Hashtable, room);
					room.Players[player.ID] = player;
				}
				break;
			case WireCode.EV_LEAVE:
				if (room != null)
				{
					int actorNr = (int)photonEvent[WireCode.P_ACTOR_NR];
					Player player;
					if (room.Players.TryGetValue(actorNr, out player))
					{
						room.Players.Remove(actorNr);
						player.RoomReference = null;
					}
					room.MasterClientId = (int)photonEvent[WireCode.P_MASTER_CLIENT];
				}
				break;
			case WireCode.EV_PROPERTIES_CHANGED:
				if (room != null)
				{
					int target = (int)photonEvent[WireCode.P_TARGET_ACTOR];
					Hashtable props = photonEvent[WireCode.P_PLAYER_PROPS] as Hashtable;
					if (target == 0)
					{
						if (props != null) MergeProperties(room.CustomProperties, props);
						room.SetFlags(photonEvent[WireCode.P_IS_OPEN], photonEvent[WireCode.P_IS_VISIBLE]);
					}
					else
					{
						Player player;
						if (props != null && room.Players.TryGetValue(target, out player)) MergeProperties(player.CustomProperties, props);
					}
				}
				break;
			}
		}

		//--------------------------------------------------------------------------------
		//	helpers
		//--------------------------------------------------------------------------------

		private void ApplyRoomList(object[] list)
		{
			Dictionary<string, RoomInfo> rooms = new Dictionary<string, RoomInfo>();
			if (list != null)
			{
				foreach (object entry in list)
				{
					RoomInfo info = RoomInfo.FromWire((Hashtable)entry);
					rooms[info.Name] = info;
				}
			}
			RoomInfoList = rooms;
		}

		private void EnterRoom(OperationResponse response)
		{
			Room room = new Room(this, (string)response[WireCode.P_ROOM_NAME]);
			room.CustomProperties = response[WireCode.P_ROOM_PROPS] as Hashtable ?? new Hashtable();
			room.MaxPlayers = (byte)response[WireCode.P_MAX_PLAYERS];
			room.SetFlags(response[WireCode.P_IS_OPEN], response[WireCode.P_IS_VISIBLE]);
			room.MasterClientId = (int)response[WireCode.P_MASTER_CLIENT];

			LocalPlayer.ID = (int)response[WireCode.P_ACTOR_NR];
			LocalPlayer.RoomReference = room;
			object[] players = response[WireCode.P_PLAYERS] as object[];
			if (players != null)
			{
				foreach (object entry in players)
				{
					Hashtable data = (Hashtable)entry;
					if ((int)data[WireCode.P_ACTOR_NR] == LocalPlayer.ID) continue;
					Player player = PlayerFromWire(data, room);
					room.Players[player.ID] = player;
				}
			}
			room.Players[LocalPlayer.ID] = LocalPlayer;
			CurrentRoom = room;
		}

		private Player PlayerFromWire(Hashtable data, Room room)
		{
			Player player = new Player(this, data[WireCode.P_NICK_NAME] as string, (int)data[WireCode.P_ACTOR_NR], false);
			player.CustomProperties = data[WireCode.P_PLAYER_PROPS] as Hashtable ?? new Hashtable();
			player.RoomReference = room;
			return player;
		}

		private void LeaveCurrentRoom()
		{
			if (CurrentRoom != null)
			{
				foreach (KeyValuePair<int, Player> pair in CurrentRoom.Players) pair.Value.RoomReference = null;
			}
			CurrentRoom = null;
			LocalPlayer.RoomReference = null;
			LocalPlayer.ID = -1;
		}

		/// <summary>
		/// Copies values into a table; a null value removes its key.
		/// </summary>
		internal static void MergeProperties(Hashtable target, Hashtable values)
		{
			if (target == null || values == null) return;
			List<KeyValuePair<object, object>> pairs = new List<KeyValuePair<object, object>>(values);
			foreach (KeyValuePair<object, object> pair in pairs)
			{
				if (pair.Value == null) target.Remove(pair.Key);
				else target[pair.Key] = pair.Value;
			}
		}
	}
}

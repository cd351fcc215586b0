// Stands in for a Photon server: a plain loopback TCP server that keeps rooms, players and their properties and relays events.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon.LoadBalancing
{
	/// <summary>
	/// Photon stand-in server on 127.0.0.1. One lobby; rooms by name; actor numbers from 1 in each room;
	/// the creator is master client, and when the master leaves the lowest actor number left takes over.
	/// Property changes go to the other players of the room; the lobby gets the full room list after
	/// every change. Start(port) listens (port 0: any free port, see Port); Stop() closes everything.
	/// </summary>
	public class LoopbackServer
	{
		private class Peer
		{
			public WireConnection connection;
			public string nickName = string.Empty;
			public int actorNr = -1;
			public Hashtable props = new Hashtable();
			public ServerRoom room;
			public bool inLobby;
		}

		private class ServerRoom
		{
			public string name;
			public Hashtable props = new Hashtable();
			public string[] lobbyKeys = new string[0];
			public bool isOpen = true;
			public bool isVisible = true;
			public byte maxPlayers;
			public int masterClientId = -1;
			public int nextActorNr = 1;
			public List<Peer> peers = new List<Peer>();
		}

		private readonly object m_Sync = new object();
		private readonly List<Peer> m_Peers = new List<Peer>();
		private readonly Dictionary<string, ServerRoom> m_Rooms = new Dictionary<string, ServerRoom>();
		private TcpListener m_Listener = null;

		/// <summary>
		/// The port listened on (after Start).
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// Written to for each connection, room and leave (null: silent).
		/// </summary>
		public Action<string> Log = null;

		public void Start(int port)
		{
			// Only TCP connections from this machine are taken here, while a Photon server also
			// accepts remote clients and UDP, which Photon clients use by default.
			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_Listener.Start();
			Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
			Thread thread = new Thread(AcceptLoop);
			thread.IsBackground = true;
			thread.Name = "Photon server accept";
			thread.Start();
		}

		public void Stop()
		{
			TcpListener listener = m_Listener;
			m_Listener = null;
			if (listener != null) listener.Stop();
			List<Peer> peers;
			lock (m_Sync) { peers = new List<Peer>(m_Peers); }
			foreach (Peer peer in peers) peer.connection.Close();
		}

		private void AcceptLoop()
		{
			TcpListener listener = m_Listener;
			while (listener != null && m_Listener == listener)
			{
				TcpClient tcp;
				try
				{
					tcp = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					break;
				}
				Peer peer = new Peer();
				peer.connection = new WireConnection(tcp);
				lock (m_Sync) { m_Peers.Add(peer); }
				Write("connect " + tcp.Client.RemoteEndPoint);
				Thread thread = new Thread(() => peer.connection.Run(message => Handle(peer, message), () => Closed(peer)));
				thread.IsBackground = true;
				thread.Name = "Photon server peer";
				thread.Start();
			}
		}

		private void Write(string text)
		{
			Action<string> log = Log;
			if (log != null) log("[photon] " + text);
		}

		//--------------------------------------------------------------------------------
		//	requests
		//--------------------------------------------------------------------------------

		private void Handle(Peer peer, WireMessage request)
		{
			if (request.Kind != WireMessage.KIND_REQUEST) return;
			lock (m_Sync)
			{
				switch (request.Code)
				{
				case WireCode.OP_JOIN_LOBBY: JoinLobby(peer); break;
				case WireCode.OP_CREATE_ROOM: CreateRoom(peer, request); break;
				case WireCode.OP_JOIN_ROOM: JoinRoom(peer, request); break;
				case WireCode.OP_LEAVE: Leave(peer, true); break;
				case WireCode.OP_SET_PROPERTIES: SetProperties(peer, request); break;
				case WireCode.OP_RAISE_EVENT: RaiseEvent(peer, request); break;
				default: Respond(peer, request.Code, WireCode.INVALID_OPERATION, "unknown operation"); break;
				}
			}
		}

		private void Closed(Peer peer)
		{
			lock (m_Sync)
			{
				Leave(peer, false);
				peer.inLobby = false;
				m_Peers.Remove(peer);
			}
			Write("disconnect");
		}

		private void JoinLobby(Peer peer)
		{
			// There is a single lobby here, so any lobby the client names is ignored, while a
			// Photon server keeps several named lobbies, each listing its own rooms.
			peer.inLobby = true;
			WireMessage response = new WireMessage(WireMessage.KIND_RESPONSE, WireCode.OP_JOIN_LOBBY);
			response.Set(WireCode.P_ROOM_LIST, RoomList());
			peer.connection.Send(response);
		}

		private void CreateRoom(Peer peer, WireMessage request)
		{
			// A Photon server makes up a room name when the create request carries none, but this
			// stub has no such case and takes the name as sent.
			string name = (string)request.Get(WireCode.P_ROOM_NAME);
			if (peer.room != null) { Respond(peer, request.Code, WireCode.INVALID_OPERATION, "already in a room"); return; }
			if (m_Rooms.ContainsKey(name)) { Respond(peer, request.Code, WireCode.GAME_ID_ALREADY_EXISTS, "room exists: " + name); return; }

			ServerRoom room = new ServerRoom();
			room.name = name;
			room.props = request.Get(WireCode.P_ROOM_PROPS) as Hashtable ?? new Hashtable();
			room.lobbyKeys = request.Get(WireCode.P_LOBBY_KEYS) as string[] ?? new string[0];
			room.isOpen = (bool)request.Get(WireCode.P_IS_OPEN);
			room.isVisible = (bool)request.Get(WireCode.P_IS_VISIBLE);
			room.maxPlayers = (byte)request.Get(WireCode.P_MAX_PLAYERS);
			m_Rooms[name] = room;
			Write("create room " + name);
			Enter(peer, room, request);
		}

		private void JoinRoom(Peer peer, WireMessage request)
		{
			string name = (string)request.Get(WireCode.P_ROOM_NAME);
			ServerRoom room;
			if (peer.room != null) { Respond(peer, request.Code, WireCode.INVALID_OPERATION, "already in a room"); return; }
			if (!m_Rooms.TryGetValue(name, out room)) { Respond(peer, request.Code, WireCode.GAME_DOES_NOT_EXIST, "no room " + name); return; }
			if (!room.isOpen) { Respond(peer, request.Code, WireCode.GAME_CLOSED, "room closed"); return; }
			if (room.maxPlayers > 0 && room.peers.Count >= room.maxPlayers) { Respond(peer, request.Code, WireCode.GAME_FULL, "room full"); return; }
			Enter(peer, room, request);
		}

		private void Enter(Peer peer, ServerRoom room, WireMessage request)
		{
			peer.nickName = request.Get(WireCode.P_NICK_NAME) as string ?? string.Empty;
			peer.props = request.Get(WireCode.P_PLAYER_PROPS) as Hashtable ?? new Hashtable();
			peer.actorNr = room.nextActorNr++;
			peer.room = room;
			peer.inLobby = false;
			if (room.peers.Count == 0) room.masterClientId = peer.actorNr;

			// The others hear of the newcomer before it hears of the room, so its first events find it known.
			WireMessage joined = new WireMessage(WireMessage.KIND_EVENT, WireCode.EV_JOIN);
			joined.Set(WireCode.P_PLAYERS, PlayerData(peer));
			Broadcast(room, joined, null);
			room.peers.Add(peer);

			WireMessage response = new WireMessage(WireMessage.KIND_RESPONSE, request.Code);
			response.Set(WireCode.P_ROOM_NAME, room.name);
			response.Set(WireCode.P_ROOM_PROPS, room.props);
			response.Set(WireCode.P_IS_OPEN, room.isOpen);
			response.Set(WireCode.P_IS_VISIBLE, room.isVisible);
			response.Set(WireCode.P_MAX_PLAYERS, room.maxPlayers);
			response.Set(WireCode.P_MASTER_CLIENT, room.masterClientId);
			response.Set(WireCode.P_ACTOR_NR, peer.actorNr);
			object[] players = new object[room.peers.Count];
			for (int i = 0; i < players.Length; i++) players[i] = PlayerData(room.peers[i]);
			response.Set(WireCode.P_PLAYERS, players);
			peer.connection.Send(response);

			Write("join room " + room.name + " actor " + peer.actorNr + " '" + peer.nickName + "' (" + room.peers.Count + " players)");
			PushRoomList();
		}

		private void Leave(Peer peer, bool respond)
		{
			ServerRoom room = peer.room;
			if (room != null)
			{
				room.peers.Remove(peer);
				peer.room = null;
				Write("leave room " + room.name + " actor " + peer.actorNr);
				if (room.peers.Count == 0)
				{
					m_Rooms.Remove(room.name);
					Write("close room " + room.name);
				}
				else
				{
					if (room.masterClientId == peer.actorNr)
					{
						int lowest = int.MaxValue;
						foreach (Peer other in room.peers) lowest = Math.Min(lowest, other.actorNr);
						room.masterClientId = lowest;
					}
					WireMessage left = new WireMessage(WireMessage.KIND_EVENT, WireCode.EV_LEAVE);
					left.Set(WireCode.P_ACTOR_NR, peer.actorNr);
					left.Set(WireCode.P_MASTER_CLIENT, room.masterClientId);
					Broadcast(room, left, null);
				}
				peer.actorNr = -1;
				PushRoomList();
			}
			if (respond) Respond(peer, WireCode.OP_LEAVE, WireCode.OK, null);
		}

		private void SetProperties(Peer peer, WireMessage request)
		{
			ServerRoom room = peer.room;
			if (room == null) return;
			int target = (int)request.Get(WireCode.P_TARGET_ACTOR);
			Hashtable props = request.Get(WireCode.P_PLAYER_PROPS) as Hashtable;
			if (target == 0)
			{
				if (props != null) LoadBalancingClient.MergeProperties(room.props, props);
				object open = request.Get(WireCode.P_IS_OPEN);
				object visible = request.Get(WireCode.P_IS_VISIBLE);
				if (open is bool) room.isOpen = (bool)open;
				if (visible is bool) room.isVisible = (bool)visible;
				PushRoomList();
			}
			else
			{
				Peer owner = room.peers.Find(p => p.actorNr == target);
				if (owner == null) return;
				if (props != null) LoadBalancingClient.MergeProperties(owner.props, props);
			}
			WireMessage changed = new WireMessage(WireMessage.KIND_EVENT, WireCode.EV_PROPERTIES_CHANGED);
			foreach (KeyValuePair<object, object> pair in request.Parameters) changed.Parameters[pair.Key] = pair.Value;
			Broadcast(room, changed, peer);
		}

		private void RaiseEvent(Peer peer, WireMessage request)
		{
			ServerRoom room = peer.room;
			if (room == null) return;
			WireMessage ev = new WireMessage(WireMessage.KIND_EVENT, (byte)request.Get(WireCode.P_EVENT_CODE));
			ev.Set(WireCode.P_ACTOR_NR, peer.actorNr);
			ev.Set(WireCode.P_CONTENT, request.Get(WireCode.P_CONTENT));
			byte[] frame = WireCodec.Encode(ev);

			// Only target actors and the three receiver groups are handled here, while a Photon
			// server also offers event caching and interest groups.
			int[] targets = request.Get(WireCode.P_TARGET_ACTORS) as int[];
			ReceiverGroup receivers = (ReceiverGroup)(byte)request.Get(WireCode.P_RECEIVERS);
			foreach (Peer other in room.peers)
			{
				bool send;
				if (targets != null) send = Array.IndexOf(targets, other.actorNr) >= 0;
				else if (receivers == ReceiverGroup.All) send = true;
				else if (receivers == ReceiverGroup.MasterClient) send = other.actorNr == room.masterClientId;
				else send = other != peer;
				if (send) other.connection.SendFrame(frame);
			}
		}

		//--------------------------------------------------------------------------------
		//	helpers
		//--------------------------------------------------------------------------------

		private void Respond(Peer peer, byte code, short returnCode, string text)
		{
			WireMessage response = new WireMessage(WireMessage.KIND_RESPONSE, code);
			response.ReturnCode = returnCode;
			if (text != null) response.Set(WireCode.P_MESSAGE, text);
			peer.connection.Send(response);
		}

		private static void Broadcast(ServerRoom room, WireMessage message, Peer except)
		{
			byte[] frame = WireCodec.Encode(message);
			foreach (Peer other in room.peers)
			{
				if (other != except) other.connection.SendFrame(frame);
			}
		}

		private static Hashtable PlayerData(Peer peer)
		{
			Hashtable data = new Hashtable();
			data[WireCode.P_ACTOR_NR] = peer.actorNr;
			data[WireCode.P_NICK_NAME] = peer.nickName;
			data[WireCode.P_PLAYER_PROPS] = peer.props;
			return data;
		}

		/// <summary>
		/// Visible rooms with their lobby properties.
		/// </summary>
		private object[] RoomList()
		{
			List<object> list = new List<object>();
			foreach (ServerRoom room in m_Rooms.Values)
			{
				if (!room.isVisible) continue;
				Hashtable lobbyProps = new Hashtable();
				foreach (string key in room.lobbyKeys)
				{
					if (key != null && room.props.ContainsKey(key)) lobbyProps[key] = room.props[key];
				}
				Hashtable data = new Hashtable();
				data[WireCode.P_ROOM_NAME] = room.name;
				data[WireCode.P_ROOM_PROPS] = lobbyProps;
				data[WireCode.P_IS_OPEN] = room.isOpen;
				data[WireCode.P_IS_VISIBLE] = room.isVisible;
				data[WireCode.P_MAX_PLAYERS] = room.maxPlayers;
				data[WireCode.P_PLAYER_COUNT] = room.peers.Count;
				list.Add(data);
			}
			return list.ToArray();
		}

		private void PushRoomList()
		{
			// The whole room list is sent again after each change, while a Photon server sends
			// lobby members only the rooms that changed, in a separate update event and at
			// intervals.
			WireMessage message = null;
			byte[] frame = null;
			foreach (Peer peer in m_Peers)
			{
				if (!peer.inLobby) continue;
				if (frame == null)
				{
					message = new WireMessage(WireMessage.KIND_EVENT, WireCode.EV_ROOM_LIST);
					message.Set(WireCode.P_ROOM_LIST, RoomList());
					frame = WireCodec.Encode(message);
				}
				peer.connection.SendFrame(frame);
			}
		}
	}
}

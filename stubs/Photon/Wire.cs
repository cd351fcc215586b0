// Stands in for the Photon network layer: a plain length-prefixed binary protocol over TCP on loopback, shared by the client and LoopbackServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// One message on the wire: [int32 length][byte kind][byte code][int16 returnCode][Hashtable parameters (byte keys)].
	/// </summary>
	internal class WireMessage
	{
		public const byte KIND_REQUEST = 0;
		public const byte KIND_RESPONSE = 1;
		public const byte KIND_EVENT = 2;

		public byte Kind;
		public byte Code;
		public short ReturnCode;
		public Hashtable Parameters = new Hashtable();

		public WireMessage(byte kind, byte code)
		{
			Kind = kind;
			Code = code;
		}

		public object Get(byte key)
		{
			return Parameters[key];
		}

		public void Set(byte key, object value)
		{
			Parameters[key] = value;
		}

		public Dictionary<byte, object> ToDictionary()
		{
			Dictionary<byte, object> result = new Dictionary<byte, object>();
			foreach (KeyValuePair<object, object> pair in Parameters)
			{
				if (pair.Key is byte) result[(byte)pair.Key] = pair.Value;
			}
			return result;
		}
	}

	/// <summary>
	/// Operation codes, event codes, parameter keys and return codes of the protocol.
	/// </summary>
	internal static class WireCode
	{
		// operations (client to server)
		public const byte OP_JOIN_LOBBY = 229;
		public const byte OP_CREATE_ROOM = 227;
		public const byte OP_JOIN_ROOM = 226;
		public const byte OP_LEAVE = 254;
		public const byte OP_RAISE_EVENT = 253;
		public const byte OP_SET_PROPERTIES = 252;

		// events (server to client); codes of 200 and above are the server's own
		public const byte EV_ROOM_LIST = 230;
		public const byte EV_PROPERTIES_CHANGED = 253;
		public const byte EV_LEAVE = 254;
		public const byte EV_JOIN = 255;

		// parameters
		public const byte P_ROOM_NAME = 1;
		public const byte P_ROOM_PROPS = 2;
		public const byte P_LOBBY_KEYS = 3;
		public const byte P_IS_OPEN = 4;
		public const byte P_IS_VISIBLE = 5;
		public const byte P_MAX_PLAYERS = 6;
		public const byte P_PLAYER_COUNT = 7;
		public const byte P_MASTER_CLIENT = 8;
		public const byte P_PLAYER_PROPS = 9;
		public const byte P_NICK_NAME = 10;
		public const byte P_PLAYERS = 11;
		public const byte P_ROOM_LIST = 12;
		public const byte P_TARGET_ACTOR = 13;
		public const byte P_EVENT_CODE = 14;
		public const byte P_RECEIVERS = 15;
		public const byte P_TARGET_ACTORS = 16;
		public const byte P_MESSAGE = 17;
		public const byte P_ACTOR_NR = ParameterCode.ActorNr;
		public const byte P_CONTENT = ParameterCode.CustomEventContent;

		// return codes
		public const short OK = 0;
		public const short INVALID_OPERATION = -2;
		public const short GAME_ID_ALREADY_EXISTS = 32766;
		public const short GAME_FULL = 32765;
		public const short GAME_CLOSED = 32764;
		public const short GAME_DOES_NOT_EXIST = 32758;
	}

	/// <summary>
	/// Writes and reads messages. Values keep their exact type (bool, byte, short, int, long, float,
	/// double, string, byte[], int[], string[], object[], Hashtable, null).
	/// </summary>
	internal static class WireCodec
	{
		private const byte T_NULL = 0, T_BOOL = 1, T_BYTE = 2, T_SHORT = 3, T_INT = 4, T_LONG = 5, T_FLOAT = 6,
			T_DOUBLE = 7, T_STRING = 8, T_BYTES = 9, T_INTS = 10, T_STRINGS = 11, T_OBJECTS = 12, T_HASHTABLE = 13;

		/// <summary>
		/// The whole frame, length prefix included.
		/// </summary>
		public static byte[] Encode(WireMessage message)
		{
			// This frame layout and value encoding are the stub's own, not Photon's Protocol16 or
			// Protocol18, so this code cannot talk to a real Photon client or server.
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(0);
			w.Write(message.Kind);
			w.Write(message.Code);
			w.Write(message.ReturnCode);
			WriteValue(w, message.Parameters);
			w.Flush();
			byte[] frame = ms.ToArray();
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), frame.Length - 4);
			return frame;
		}

		/// <summary>
		/// A message from its body (the frame without the length prefix).
		/// </summary>
		public static WireMessage Decode(byte[] body)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(body));
			byte kind = r.ReadByte();
			byte code = r.ReadByte();
			WireMessage message = new WireMessage(kind, code);
			message.ReturnCode = r.ReadInt16();
			message.Parameters = (Hashtable)ReadValue(r) ?? new Hashtable();
			return message;
		}

		public static void WriteValue(BinaryWriter w, object value)
		{
			switch (value)
			{
			case null: w.Write(T_NULL); break;
			case bool b: w.Write(T_BOOL); w.Write(b); break;
			case byte b: w.Write(T_BYTE); w.Write(b); break;
			case short s: w.Write(T_SHORT); w.Write(s); break;
			case int i: w.Write(T_INT); w.Write(i); break;
			case long l: w.Write(T_LONG); w.Write(l); break;
			case float f: w.Write(T_FLOAT); w.Write(f); break;
			case double d: w.Write(T_DOUBLE); w.Write(d); break;
			case string s: w.Write(T_STRING); w.Write(s); break;
			case byte[] bytes:
				w.Write(T_BYTES); w.Write(bytes.Length); w.Write(bytes);
				break;
			case int[] ints:
				w.Write(T_INTS); w.Write(ints.Length);
				foreach (int i in ints) w.Write(i);
				break;
			case string[] strings:
				w.Write(T_STRINGS); w.Write(strings.Length);
				foreach (string s in strings) WriteValue(w, s);
				break;
			case object[] objects:
				w.Write(T_OBJECTS); w.Write(objects.Length);
				foreach (object o in objects) WriteValue(w, o);
				break;
			case Hashtable table:
				w.Write(T_HASHTABLE); w.Write(table.Count);
				foreach (KeyValuePair<object, object> pair in table)
				{
					WriteValue(w, pair.Key);
					WriteValue(w, pair.Value);
				}
				break;
			default:
				// Photon can send more types, such as dictionaries and types a game registers with
				// PhotonPeer.RegisterType, but here any other type throws.
				throw new ArgumentException("Photon stand-in: a value of type " + value.GetType().FullName + " cannot be sent");
			}
		}

		public static object ReadValue(BinaryReader r)
		{
			byte type = r.ReadByte();
			switch (type)
			{
			case T_NULL: return null;
			case T_BOOL: return r.ReadBoolean();
			case T_BYTE: return r.ReadByte();
			case T_SHORT: return r.ReadInt16();
			case T_INT: return r.ReadInt32();
			case T_LONG: return r.ReadInt64();
			case T_FLOAT: return r.ReadSingle();
			case T_DOUBLE: return r.ReadDouble();
			case T_STRING: return r.ReadString();
			case T_BYTES: return r.ReadBytes(r.ReadInt32());
			case T_INTS:
				{
					int[] ints = new int[r.ReadInt32()];
					for (int i = 0; i < ints.Length; i++) ints[i] = r.ReadInt32();
					return ints;
				}
			case T_STRINGS:
				{
					string[] strings = new string[r.ReadInt32()];
					for (int i = 0; i < strings.Length; i++) strings[i] = (string)ReadValue(r);
					return strings;
				}
			case T_OBJECTS:
				{
					object[] objects = new object[r.ReadInt32()];
					for (int i = 0; i < objects.Length; i++) objects[i] = ReadValue(r);
					return objects;
				}
			case T_HASHTABLE:
				{
					int count = r.ReadInt32();
					Hashtable table = new Hashtable(count);
					for (int i = 0; i < count; i++)
					{
						object key = ReadValue(r);
						table[key] = ReadValue(r);
					}
					return table;
				}
			default:
				throw new InvalidDataException("Photon stand-in: unknown value type " + type);
			}
		}
	}

	/// <summary>
	/// One TCP connection. Send may be called from any thread; Run reads on the calling thread until the
	/// connection closes, handing each message to onMessage, then calls onClosed once.
	/// </summary>
	internal class WireConnection
	{
		private readonly TcpClient m_Tcp;
		private readonly NetworkStream m_Stream;
		private readonly object m_SendLock = new object();
		private int m_Closed = 0;

		public WireConnection(TcpClient tcp)
		{
			m_Tcp = tcp;
			m_Tcp.NoDelay = true;
			m_Stream = tcp.GetStream();
		}

		public bool IsClosed { get { return m_Closed != 0; } }

		public bool Send(WireMessage message)
		{
			return SendFrame(WireCodec.Encode(message));
		}

		public bool SendFrame(byte[] frame)
		{
			if (IsClosed) return false;
			lock (m_SendLock)
			{
				try
				{
					// The frame is written to the socket at once on the calling thread, while a
					// Photon peer queues outgoing operations until Service or SendOutgoingCommands
					// sends them.
					m_Stream.Write(frame, 0, frame.Length);
					return true;
				}
				catch (Exception)
				{
					Close();
					return false;
				}
			}
		}

		public void Run(Action<WireMessage> onMessage, Action onClosed)
		{
			byte[] header = new byte[4];
			try
			{
				while (!IsClosed)
				{
					if (!ReadExactly(header)) break;
					int length = BitConverter.ToInt32(header, 0);
					byte[] body = new byte[length];
					if (!ReadExactly(body)) break;
					// Messages are handled on this reading thread as they arrive, while a Photon
					// peer keeps incoming messages until DispatchIncomingCommands or Service runs
					// them on the calling thread.
					onMessage(WireCodec.Decode(body));
				}
			}
			catch (Exception)
			{
			}
			Close();
			onClosed();
		}

		private bool ReadExactly(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = m_Stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0) return false;
				read += n;
			}
			return true;
		}

		public void Close()
		{
			if (Interlocked.Exchange(ref m_Closed, 1) != 0) return;
			try { m_Stream.Close(); } catch (Exception) { }
			try { m_Tcp.Close(); } catch (Exception) { }
		}
	}
}

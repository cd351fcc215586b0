// Stands in for the Photon client's EventData, OperationResponse and ParameterCode.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// An event received from the server: its code and its parameters.
	/// </summary>
	public class EventData
	{
		public byte Code;
		public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

		/// <summary>
		/// A parameter, or null when absent.
		/// </summary>
		public object this[byte key]
		{
			get
			{
				object value;
				if (Parameters.TryGetValue(key, out value)) return value;
				return null;
			}
			set
			{
				Parameters[key] = value;
			}
		}
	}

	/// <summary>
	/// The server's answer to an operation. ReturnCode 0 means success.
	/// </summary>
	public class OperationResponse
	{
		public byte OperationCode;
		public short ReturnCode;
		public string DebugMessage;
		public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

		public object this[byte key]
		{
			get
			{
				object value;
				if (Parameters.TryGetValue(key, out value)) return value;
				return null;
			}
			set
			{
				Parameters[key] = value;
			}
		}
	}

	/// <summary>
	/// Parameter keys of events.
	/// </summary>
	public static class ParameterCode
	{
		public const byte ActorNr = 254;				// the sender's actor number (int)
		public const byte CustomEventContent = 245;		// the payload of a raised event
	}
}

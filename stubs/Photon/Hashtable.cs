// Stands in for the Photon client's ExitGames.Client.Photon.Hashtable (a key/value table sent over the network).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// Key/value table of custom properties and event payloads. Reading a missing key gives null.
	/// Keys keep their type: (byte)1 and 1 are different keys.
	/// </summary>
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() : base()
		{
		}

		public Hashtable(int capacity) : base(capacity)
		{
		}

		/// <summary>
		/// The value of a key, or null when the key is absent.
		/// </summary>
		public new object this[object key]
		{
			get
			{
				object value;
				if (key != null && TryGetValue(key, out value)) return value;
				return null;
			}
			set
			{
				base[key] = value;
			}
		}
	}
}

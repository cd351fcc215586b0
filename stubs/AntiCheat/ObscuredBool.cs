// Stand-in for the anti-cheat kit's masked bool: kept masked in memory with a key of its own.
using System;
using CodeStage.AntiCheat.Detectors;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		int m_Key;
		int m_Hidden;
		bool m_Check;

		/// <summary>
		/// This stub has no RandomizeCryptoKey, unlike the kit's type.
		/// </summary>
		ObscuredBool(bool value)
		{
			m_Key = ObscuredKey.Next();
			m_Hidden = (value ? 1 : 0) ^ m_Key;
			m_Check = value;
		}

		bool Value
		{
			get
			{
				bool value = (m_Hidden ^ m_Key) == 1;
				if (value != m_Check)
				{
					ObscuredCheatingDetector.OnCheatingDetected();
				}
				return value;
			}
		}

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.Value; }

		public bool Equals(ObscuredBool other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
	}
}

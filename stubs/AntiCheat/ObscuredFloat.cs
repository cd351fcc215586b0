// Stand-in for the anti-cheat kit's masked float: its bits kept XOR-masked in memory with a key of its own.
using System;
using CodeStage.AntiCheat.Detectors;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>
	{
		int m_Key;
		int m_Hidden;
		float m_Check;

		ObscuredFloat(float value)
		{
			m_Key = ObscuredKey.Next();
			m_Hidden = BitConverter.SingleToInt32Bits(value) ^ m_Key;
			m_Check = value;
		}

		float Value
		{
			get
			{
				float value = BitConverter.Int32BitsToSingle(m_Hidden ^ m_Key);
				if (BitConverter.SingleToInt32Bits(value) != BitConverter.SingleToInt32Bits(m_Check))
				{
					ObscuredCheatingDetector.OnCheatingDetected();
				}
				return value;
			}
		}

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.Value; }

		public bool Equals(ObscuredFloat other) { return Value.Equals(other.Value); }
		public int CompareTo(ObscuredFloat other) { return Value.CompareTo(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Unlike the kit's ObscuredFloat, which also has the format and provider overloads of
		/// float, ToString here takes no format or provider.
		/// </summary>
		public override string ToString() { return Value.ToString(); }
	}
}

// Stand-in for the anti-cheat kit's masked int: kept XOR-masked in memory with a key of its own.
using System;
using CodeStage.AntiCheat.Detectors;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>
	{
		int m_Key;
		int m_Hidden;
		int m_Check;

		ObscuredInt(int value)
		{
			m_Key = ObscuredKey.Next();
			m_Hidden = value ^ m_Key;
			m_Check = value;
		}

		int Value
		{
			get
			{
				int value = m_Hidden ^ m_Key;
				if (value != m_Check)
				{
					ObscuredCheatingDetector.OnCheatingDetected();
				}
				return value;
			}
		}

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.Value; }

		public static ObscuredInt operator ++(ObscuredInt a) { return new ObscuredInt(a.Value + 1); }
		public static ObscuredInt operator --(ObscuredInt a) { return new ObscuredInt(a.Value - 1); }

		public bool Equals(ObscuredInt other) { return Value == other.Value; }
		public int CompareTo(ObscuredInt other) { return Value.CompareTo(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Unlike the kit's ObscuredInt, which also has the format and provider overloads of int,
		/// ToString here takes no format or provider.
		/// </summary>
		public override string ToString() { return Value.ToString(); }
	}
}

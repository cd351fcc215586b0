// Stand-in for the anti-cheat kit's masked string: its characters kept XOR-masked with a key of its own.
using System;
using CodeStage.AntiCheat.Detectors;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public sealed class ObscuredString
	{
		readonly int m_Key;
		readonly char[] m_Hidden;
		readonly string m_Check;

		ObscuredString(string value)
		{
			m_Key = ObscuredKey.Next();
			m_Check = value;
			if (value != null)
			{
				m_Hidden = new char[value.Length];
				for (int i = 0; i < value.Length; i++)
				{
					m_Hidden[i] = (char)(value[i] ^ (m_Key >> (i % 16)));
				}
			}
		}

		string Value
		{
			get
			{
				if (m_Hidden == null)
				{
					return null;
				}
				char[] chars = new char[m_Hidden.Length];
				for (int i = 0; i < chars.Length; i++)
				{
					chars[i] = (char)(m_Hidden[i] ^ (m_Key >> (i % 16)));
				}
				string value = new string(chars);
				if (value != m_Check)
				{
					ObscuredCheatingDetector.OnCheatingDetected();
				}
				return value;
			}
		}

		public static implicit operator ObscuredString(string value) { return new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return value == null ? null : value.Value; }

		/// <summary>
		/// Unlike the kit's class, which overloads == and != to compare the strings, this stub has
		/// no == operator, so == on two instances compares references.
		/// </summary>
		public override bool Equals(object obj)
		{
			ObscuredString other = obj as ObscuredString;
			return other != null && Value == other.Value;
		}
		public override int GetHashCode() { string value = Value; return value == null ? 0 : value.GetHashCode(); }
		public override string ToString() { return Value; }
	}
}

// Stand-in for UnityEngine.PlayerPrefs: keys kept in the file PlayerPrefs.txt under Application.persistentDataPath, written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string error) : base(error) { }
	}

	public sealed class PlayerPrefs
	{
		// kind: 'i' int, 'f' float, 's' string
		static Dictionary<string, KeyValuePair<char, string>> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, KeyValuePair<char, string>> Values
		{
			get
			{
				if( s_Values != null ) return s_Values;
				s_Values = new Dictionary<string, KeyValuePair<char, string>>();
				if( File.Exists(FilePath) )
				{
					foreach( string line in File.ReadAllLines(FilePath, Encoding.UTF8) )
					{
						string[] parts = line.Split('\t');
						if( parts.Length != 3 || parts[0].Length != 1 ) continue;
						s_Values[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
					}
				}
				return s_Values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for( int i = 0; i < s.Length; i++ )
			{
				char c = s[i];
				if( c == '\\' && i + 1 < s.Length )
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else sb.Append(c);
			}
			return sb.ToString();
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach( var kv in Values ) sb.Append(kv.Value.Key).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
			File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
		}

		static void Set(string key, char kind, string value)
		{
			Values[key] = new KeyValuePair<char, string>(kind, value);
			Save();
		}

		static bool TryGet(string key, char kind, out string value)
		{
			KeyValuePair<char, string> kv;
			if( Values.TryGetValue(key, out kv) && kv.Key == kind ) { value = kv.Value; return true; }
			value = null;
			return false;
		}

		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, 's', value ?? string.Empty); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			string v;
			return TryGet(key, 'i', out v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			string v;
			return TryGet(key, 'f', out v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue)
		{
			string v;
			return TryGet(key, 's', out v) ? v : defaultValue;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if( Values.Remove(key) ) Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
	}
}

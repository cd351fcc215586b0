// Stand-in for MiniJSON: JSON text to Dictionary<string,object>, List<object>, long, double, bool, string and null, and back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null when the text is not JSON. A trailing comma is let pass (the game's own writers leave one).
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = ToObject(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l))
					{
						return l;
					}
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object value)
		{
			if (value == null)
			{
				sb.Append("null");
			}
			else if (value is string || value is char)
			{
				sb.Append(JsonSerializer.Serialize(value.ToString()));
			}
			else if (value is bool)
			{
				sb.Append((bool)value ? "true" : "false");
			}
			else if (value is IDictionary)
			{
				IDictionary dict = (IDictionary)value;
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in dict)
				{
					if (!first) sb.Append(',');
					first = false;
					sb.Append(JsonSerializer.Serialize(entry.Key.ToString()));
					sb.Append(':');
					Write(sb, entry.Value);
				}
				sb.Append('}');
			}
			else if (value is IEnumerable)
			{
				sb.Append('[');
				bool first = true;
				foreach (object item in (IEnumerable)value)
				{
					if (!first) sb.Append(',');
					first = false;
					Write(sb, item);
				}
				sb.Append(']');
			}
			else if (value is float || value is double || value is decimal)
			{
				sb.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is IConvertible && !(value is Enum) && Type.GetTypeCode(value.GetType()) >= TypeCode.SByte)
			{
				sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else
			{
				sb.Append(JsonSerializer.Serialize(value.ToString()));
			}
		}
	}
}

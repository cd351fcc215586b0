// Stands in for the game's server: small helpers to read and build JSON (System.Text.Json.Nodes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

static class J
{
	/// <summary>Value as text (numbers as written, strings raw); null when missing.</summary>
	public static string Raw(JsonNode v)
	{
		if( v == null ) return null;
		if( v is JsonValue jv && jv.GetValueKind() == JsonValueKind.String ) return jv.GetValue<string>();
		return v.ToJsonString();
	}

	public static long ToL(JsonNode v, long def = 0)
	{
		string s = Raw(v);
		if( s == null ) return def;
		if( long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ) return l;
		if( double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ) return (long)d;
		if( s == "true" ) return 1;
		return def;
	}

	public static double ToD(JsonNode v, double def = 0)
	{
		string s = Raw(v);
		if( s == null ) return def;
		if( double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ) return d;
		if( s == "true" ) return 1;
		return def;
	}

	public static long L(JsonNode o, string k, long def = 0) { return ToL(o?[k], def); }
	public static int I(JsonNode o, string k, int def = 0) { return (int)ToL(o?[k], def); }
	public static double D(JsonNode o, string k, double def = 0) { return ToD(o?[k], def); }
	public static string S(JsonNode o, string k, string def = "") { return Raw(o?[k]) ?? def; }
	public static bool B(JsonNode o, string k) { string s = Raw(o?[k]); return s == "true" || (s != null && s != "0" && s != "false" && ToD(o[k]) != 0); }

	/// <summary>The array under k (attached), or a new empty one that is not attached.</summary>
	public static JsonArray A(JsonNode o, string k)
	{
		if( o?[k] is JsonArray a ) return a;
		if( o?[k] is JsonValue v && v.GetValueKind() == JsonValueKind.String )
		{	// a GET value that holds JSON text
			try { if( JsonNode.Parse(v.GetValue<string>()) is JsonArray p ) return p; } catch( JsonException ) { }
		}
		return new JsonArray();
	}

	/// <summary>The array under k, created in place when missing.</summary>
	public static JsonArray Arr(JsonObject o, string k)
	{
		if( o[k] is JsonArray a ) return a;
		a = new JsonArray();
		o[k] = a;
		return a;
	}

	public static JsonObject Obj(JsonObject o, string k)
	{
		if( o[k] is JsonObject a ) return a;
		a = new JsonObject();
		o[k] = a;
		return a;
	}

	public static List<long> Longs(JsonNode o, string k)
	{
		List<long> list = new List<long>();
		foreach( JsonNode n in A(o, k) ) list.Add(ToL(n));
		return list;
	}

	public static JsonNode Copy(JsonNode n) { return n?.DeepClone(); }

	public static JsonArray CopyAll(IEnumerable<JsonNode> items)
	{
		JsonArray a = new JsonArray();
		foreach( JsonNode n in items ) a.Add(n?.DeepClone());
		return a;
	}

	public static JsonNode Parse(string text)
	{
		try { return JsonNode.Parse(text, null, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
		catch( JsonException ) { return null; }
	}

	/// <summary>Find the first object in a with a[k] == v.</summary>
	public static JsonObject Find(JsonArray a, string k, long v)
	{
		if( a == null ) return null;
		foreach( JsonNode n in a ) if( n is JsonObject o && L(o, k) == v ) return o;
		return null;
	}

	public static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
}

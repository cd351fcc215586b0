/*
 * Wraps MiniJSON so that untyped decoded JSON (lists and dictionaries of boxed values) can be read
 * and written with typed helpers. Text goes in through Decode, CreateList, CreateDictionary or
 * DecodeThread; DecodeThread either queues the parse as a sysThreadManager job or runs it at once,
 * and ThreadObject carries the text in and the result out. Extension getters on IList and
 * IDictionary then test each value's exact runtime type against the sysUtil.TYPE_* constants and
 * convert numbers, bools, vectors and colors. Vector2, Vector3 and Color encode to plain float
 * lists, which is the shape the vector and color getters read back. Print and the recursive Encode
 * overloads turn a tree back into JSON-like text, optionally tab-indented.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Get* accessors index the list or dictionary directly, so a bad index (or, for dictionaries,
/// whatever the indexer returns for a missing key) goes straight to the collection. GetSafe* first
/// check Count or Contains and otherwise fall back to a default, zero, empty string or white. Type
/// matching uses exact Type equality, so a value whose runtime type differs from the sysUtil
/// constant, even another IList or IDictionary implementation, counts as a mismatch.
/// </summary>
public static class MiniJSONUtil
{
	//-------------------------------------------------------------------------
	public static string Encode(object obj) { return Json.Serialize(obj); }
	public static object Decode(string text) { return Json.Deserialize(text); }

	//-------------------------------------------------------------------------
	public static sysThreadManager.Job DecodeThread(string name, ThreadObject work)
	{
		if (sysThreadManager.HasInstance())
		{
			// The job label wraps the caller's name as "mjson[...]" and passes the same
			// ThreadObject through as the job's work, which is how ThreadWork_Decode finds the
			// text.
			return sysThreadManager.instance.AddJob("mjson[" + name + "]", ThreadWork_Decode, work);
		}
		// No manager instance: decode synchronously so the caller still finds the result in
		// work.obj.
		work.obj = Json.Deserialize(work.text);
		return null;
	}

	//-------------------------------------------------------------------------
	static void ThreadWork_Decode(sysThreadManager.Job job)
	{
		// The job's work is an object reference; the 'as' cast turns anything that is not a
		// ThreadObject into null, and such a job then does nothing.
		ThreadObject threadObj = job.work as ThreadObject;

		if (threadObj != null)
		{
			threadObj.obj = Json.Deserialize(threadObj.text);
		}
	}

	//-------------------------------------------------------------------------
	public class ThreadObject
	{
		/// <summary>
		/// Decoded tree, or whatever Json.Deserialize returns for the text; still unset until the
		/// decode has run.
		/// </summary>
		public object obj;
		public string text;
	}

	//-------------------------------------------------------------------------
	public static IList Encode (this Vector2 vct)
	{
		// Components are boxed as float, so GetSafeFloat reads them back through its TYPE_FLOAT
		// branch when the list is read before any JSON round trip.
		IList sendList = new List<object>();
		
		sendList.Add(vct.x);
		sendList.Add(vct.y);
		return sendList;
	}
	
	//-------------------------------------------------------------------------
	public static IList Encode (this Vector3 vct)
	{
		// Three-element list [x, y, z], the shape GetVector3 and GetSafeVector3 read as a full
		// vector.
		IList sendList = new List<object>();
		
		sendList.Add(vct.x);
		sendList.Add(vct.y);
		sendList.Add(vct.z);
		return sendList;
	}

	//-------------------------------------------------------------------------
	public static IList Encode (this Color vct)
	{
		// Four-element list [r, g, b, a], matching the four-element case of GetColor and
		// GetSafeColor.
		IList sendList = new List<object>();
		
		sendList.Add(vct.r);
		sendList.Add(vct.g);
		sendList.Add(vct.b);
		sendList.Add(vct.a);
		return sendList;
	}

	//-------------------------------------------------------------------------
	// リストUtil
	//-------------------------------------------------------------------------
	public static IList CreateList()
	{
		// A List<object> to build a JSON array; Encode and Print can write it as text.
		return new List<object>();
	}
	
	//-------------------------------------------------------------------------
	public static IList CreateList(string text)
	{
		// The direct cast requires the decoded top-level value to implement IList (a null result
		// passes through as null); other values make the cast throw.
		return (IList)Json.Deserialize(text);
	}
	//-------------------------------------------------------------------------
	public static IList GetSafeList(this IList list, int index)
	{
		// Only the upper bound is checked; a negative index still reaches the indexer. The element
		// is assumed non-null because GetType is called on it directly.
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LIST)
				return (IList)val;	
		}
		return null;
	}	
	
	//-------------------------------------------------------------------------
	public static IDictionary GetDictionary(this IList list, int index)
	{
		// No bounds check here, unlike GetSafeDictionary; an out-of-range index is left to the
		// list's indexer.
		object val = list[index];
		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_DICTIONARY)
			return (IDictionary)val;	
		return null;
	}
	
	//-------------------------------------------------------------------------
	public static IDictionary GetSafeDictionary(this IList list, int index, IDictionary defaultValue)
	{
		// In range but not a dictionary returns defaultValue too, so the caller cannot tell a
		// short list from a wrong type.
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_DICTIONARY)
				return (IDictionary)val;	
		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static IDictionary GetSafeDictionary(this IList list, int index)
	{
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_DICTIONARY)
				return (IDictionary)val;	
		}
		return null;
	}

	//-------------------------------------------------------------------------
	public static string GetString(this IList list, int index)
	{
		// A value that is not a string, for example a number 5, yields string.Empty rather than
		// its text.
		object val = list[index];
		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_STRING)
			return (string)val;	
		return string.Empty;
	}
	
	//-------------------------------------------------------------------------
	public static string GetSafeString(this IList list, int index, string defaultValue)
	{
		// Both an index past the end and a non-string element fall back to defaultValue.
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_STRING)
				return (string)val;	
		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static string GetSafeString(this IList list, int index)
	{
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_STRING)
				return (string)val;	
		}
		return string.Empty;
	}

	//-------------------------------------------------------------------------
	public static int GetInt(this IList list, int index)
	{
		
		// Numeric conversion order: long, bool, double, int, float; any other type gives 0. Casts
		// truncate toward zero, so 2.9 becomes 2 and -2.9 becomes -2, and in the default unchecked
		// context a long too large for int keeps only its low 32 bits.
		object val = list[index];
		System.Type t = val.GetType();
		// A long is the first type tried among the numeric cases.
		if(t == sysUtil.TYPE_LONG)
			return (int)((long)val);
		// true counts as 1 and false as 0, so flags stored as JSON booleans can be read as ints.
		if(t == sysUtil.TYPE_BOOL)
			return ((bool)val) ? 1 : 0;

		if(t == sysUtil.TYPE_DOUBLE)
			return (int)((double)val);

		if(t == sysUtil.TYPE_INT)
			return (int)val;

		if(t == sysUtil.TYPE_FLOAT)
			return (int)((float)val);

		return 0;
	}
	
	//-------------------------------------------------------------------------
	public static int GetSafeInt(this IList list, int index, int defaultValue)
	{
		// Same conversions as GetInt; defaultValue is used only when the index is past the end or
		// the element has none of the five handled types.
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LONG)
				return (int)((long)val);
            else if(t == sysUtil.TYPE_BOOL)
                return ((bool)val) ? 1 : 0;
            else if(t == sysUtil.TYPE_DOUBLE)
				return (int)((double)val);
			else if(t == sysUtil.TYPE_INT)
				return (int)val;
			else if(t == sysUtil.TYPE_FLOAT)
				return (int)((float)val);
		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static int GetSafeInt(this IList list, int index)
	{
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LONG)
				return (int)((long)val);
            else if(t == sysUtil.TYPE_BOOL)
                return ((bool)val) ? 1 : 0;
            else if(t == sysUtil.TYPE_DOUBLE)
				return (int)((double)val);
			else if(t == sysUtil.TYPE_INT)
				return (int)val;
			else if(t == sysUtil.TYPE_FLOAT)
				return (int)((float)val);
		}
		return 0;
	}

	//-------------------------------------------------------------------------
	public static long GetLong(this IList list, int index)
	{
		// Mirrors GetInt but widens to long, so large whole numbers keep their value; doubles
		// still truncate, e.g. 7.99 gives 7.
		object val = list[index];
		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_LONG)
			return (long)val;

		if(t == sysUtil.TYPE_BOOL)
			return ((bool)val) ? 1 : 0;

		if(t == sysUtil.TYPE_DOUBLE)
			return (long)((double)val);

		if(t == sysUtil.TYPE_INT)
			return (long)((int)val);

		if(t == sysUtil.TYPE_FLOAT)
			return (long)((float)val);

		return 0;
	}
	
	//-------------------------------------------------------------------------
	public static long GetSafeLong(this IList list, int index, long defaultValue)
	{
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LONG)
				return (long)val;
            else if(t == sysUtil.TYPE_BOOL)
                return ((bool)val) ? 1 : 0;
            else if(t == sysUtil.TYPE_DOUBLE)
				return (long)((double)val);
			else if(t == sysUtil.TYPE_INT)
				return (long)((int)val);
			else if(t == sysUtil.TYPE_FLOAT)
				return (long)((float)val);

		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static long GetSafeLong(this IList list, int index)
	{
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LONG)
				return (long)val;
            else if(t == sysUtil.TYPE_BOOL)
                return ((bool)val) ? 1 : 0;
            else if(t == sysUtil.TYPE_DOUBLE)
				return (long)((double)val);
			else if(t == sysUtil.TYPE_INT)
				return (long)((int)val);
			else if(t == sysUtil.TYPE_FLOAT)
				return (long)((float)val);
		}
		return 0;
	}
	

	//-------------------------------------------------------------------------
	public static float GetFloat(this IList list, int index)
	{
		// Unlike the int and long getters there is no bool branch, so a true or false element
		// reads as 0.0f.
		object val = list[index];
		System.Type t = val.GetType();

		if(t == sysUtil.TYPE_DOUBLE)
			return (float)((double)val);

		// A long widens implicitly to float and can lose precision above 2^24; for example
		// 16777217 reads as 16777216.
		if(t == sysUtil.TYPE_LONG)
			return (long)val;

		if(t == sysUtil.TYPE_INT)
			return (int)val;

		if(t == sysUtil.TYPE_FLOAT)
			return (float)val;

		return 0.0f;
	}
	
	//-------------------------------------------------------------------------
	public static float GetSafeFloat(this IList list, int index, float defaultValue)
	{
		// Index past the end or an unhandled type, bool included, returns defaultValue.
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_DOUBLE)
				return (float)((double)val);
			else if(t == sysUtil.TYPE_LONG)
				return (long)val;
			else if(t == sysUtil.TYPE_INT)
				return (int)val;
			else if(t == sysUtil.TYPE_FLOAT)
				return (float)val;
		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static float GetSafeFloat(this IList list, int index)
	{
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_DOUBLE)
				return (float)((double)val);
			else if(t == sysUtil.TYPE_LONG)
				return (long)val;
			else if(t == sysUtil.TYPE_INT)
				return (int)val;
			else if(t == sysUtil.TYPE_FLOAT)
				return (float)val;
		}
		return 0;
	}
	
	//-------------------------------------------------------------------------
	public static Vector2 GetVector2(this IList list, int index)
	{
		// Both Count 3 and Count 2 read only x and y, so a stored Vector3 can be read as a
		// Vector2. Any other length, or a non-list value, leaves Vector2.zero. Components go
		// through GetSafeFloat, so a non-numeric entry becomes 0.
		object val = list[index];
		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_LIST) 	
		{
			Vector2 vct2 = Vector2.zero;
			IList vctList = (IList)val;
			if( vctList.Count == 3 ) {
				vct2.x = vctList.GetSafeFloat(0);
				vct2.y = vctList.GetSafeFloat(1);
			}
			else if( vctList.Count == 2 ) {
				vct2.x = vctList.GetSafeFloat(0);
				vct2.y = vctList.GetSafeFloat(1);
			}
			return vct2;
		}
		return Vector2.zero;
	}
	
	//-------------------------------------------------------------------------
	public static Vector2 GetSafeVector2(this IList list, int index, Vector2 defaultValue)
	{
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LIST) {
				// Starts from defaultValue, so a list with a length other than 2 or 3 returns the
				// default unchanged, while a 2- or 3-element list replaces both components.
				Vector2 vct2 = defaultValue;
				IList vctList = (IList)val;
				if( vctList.Count == 3 ) {
					vct2.x = vctList.GetSafeFloat(0);
					vct2.y = vctList.GetSafeFloat(1);
				}
				else if( vctList.Count == 2 ) {
					vct2.x = vctList.GetSafeFloat(0);
					vct2.y = vctList.GetSafeFloat(1);
				}
				return vct2;
			}
		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static Vector2 GetSafeVector2(this IList list, int index)
	{
		// Same as the defaulted overload with Vector2.zero as the default.
		if(index < list.Count)
		{
			object val = list[index];
			System.Type t = val.GetType();
			
			if(t == sysUtil.TYPE_LIST) {
				Vector2 vct2 = Vector2.zero;
				IList vctList = (IList)val;
				if( vctList.Count == 3 ) {
					vct2.x = vctList.GetSafeFloat(0);
					vct2.y = vctList.GetSafeFloat(1);
				}
				else if( vctList.Count == 2 ) {
					vct2.x = vctList.GetSafeFloat(0);
					vct2.y = vctList.GetSafeFloat(1);
				}
				return vct2;
			}
		}
		return Vector2.zero;
	}

	//-------------------------------------------------------------------------
	public static string Print(this IList list, bool autoIndent)
	{
		// Top-level call starts at depth 1, so direct children get one tab and the closing bracket
		// none. Encode always returns a builder, so the null branch is never taken here.
		var sb = list.Encode(autoIndent, 1);
		if(sb != null)
			return sb.ToString();
		return null;
	}
	
	//-------------------------------------------------------------------------
	public static System.Text.StringBuilder Encode(this IList list, bool autoIndent, int depth)
	{
		// Recursive writer shared with the dictionary Encode: every value is followed by a comma,
		// and the final comma is stripped only when autoIndent is set. Example with autoIndent
		// off: [1, "a", true] becomes [1,"a",true,]. Bools are written in lowercase because
		// bool.ToString gives "True"/"False"; strings are wrapped in double quotes; any other
		// value uses its ToString.
		var sb = new System.Text.StringBuilder();
		// True only with autoIndent and at least one nested list or dictionary; it switches the
		// list to one element per line.
		bool isListOrDic = false;
		
		sb.Append("[");
		
		// Pre-scan so the layout is chosen before any element is written: a flat list such as
		// [1,2] stays on one line even with autoIndent.
		if(autoIndent)
		{
			for(int i=0; i<list.Count; i++)
			{
				if(list[i] != null)
				{
					var t = list[i].GetType();
					if(t == sysUtil.TYPE_LIST || t == sysUtil.TYPE_DICTIONARY)
					{
						isListOrDic = true;
						break;
					}
				}
			}
		}
		
		for(int i=0; i<list.Count; i++)
		{
			var val = list[i];
			System.Type t = val.GetType();
			
			// In multi-line mode the opening bracket gets its own line, and every element is
			// indented by depth tabs.
			if(isListOrDic && i == 0)
				sb.Append("\n");
				
			if(isListOrDic)
				for(int k=0; k<depth; k++)
					sb.Append("\t");
					
			if(t == sysUtil.TYPE_LIST)
			{
				var childList = (IList)val;
				// Children are written one level deeper, so their own elements and closing
				// brackets line up under the parent.
				var result = Encode(childList, autoIndent, depth+1);
				
				if(result != null)
					sb.Append(result.ToString() + ",");
			}
			else if(t == sysUtil.TYPE_DICTIONARY)
			{
				var dict = (IDictionary)val;
				var result = Encode(dict, autoIndent, depth+1);

				if(result != null)
					sb.Append(result.ToString() + ",");
			}
			else if(t == sysUtil.TYPE_BOOL)
			{
				bool bVal = (bool)val;
				sb.Append( ( bVal? "true" : "false") + ",");
			}
			else if(t == sysUtil.TYPE_STRING)
				sb.Append("\"" + val.ToString() + "\",");
			else
				sb.Append(val.ToString() + ",");

			// In multi-line mode each element, comma included, ends with a newline.
			if(isListOrDic)
				sb.Append("\n");
		}
		
		// Trailing-comma cleanup. In multi-line mode the text ends ",\n", so the comma sits at
		// Length-2; for a flat list it is the last character. Trace for [1,[2]] at depth 1:
		// "[\n\t1,\n\t[2],\n" loses the comma at Length-2, then gets depth-1 = 0 tabs and "]",
		// giving "[\n\t1,\n\t[2]\n]".
		if(autoIndent)
		{
			if(isListOrDic)
			{
				if(list.Count > 0)
					sb.Remove(sb.Length-2, 1);
				
				// Indents the closing bracket to the parent's level, depth-1 tabs.
				for(int i=0; i<depth-1; i++)
					sb.Append("\t");
			}
			else if(list.Count > 0)
				sb.Remove(sb.Length-1, 1);
		}

		sb.Append("]");
		
		return sb;
	}
	
	//-------------------------------------------------------------------------
	// ディクショナリUtil
	//-------------------------------------------------------------------------
	public static IDictionary CreateDictionary()
	{
		// A string-keyed Dictionary<string, object>, which Set, Merge and the dictionary getters
		// work with.
		return new Dictionary<string, object>();
	}
	
	//-------------------------------------------------------------------------
	public static IDictionary CreateDictionary(string text)
	{
		// The cast requires the decoded top-level value to implement IDictionary or be null; a
		// JSON array or scalar makes it throw.
		return (IDictionary)Json.Deserialize(text);
	}
	
	//-------------------------------------------------------------------------
	public static void Merge(this IDictionary dict, IDictionary value)
	{
		// Uses Add, so per the IDictionary contract a key already present in dict raises
		// ArgumentException; use Set per key to overwrite instead.
		IDictionaryEnumerator itr = value.GetEnumerator();
		while (itr.MoveNext())
			dict.Add(itr.Key, itr.Value);
	}
	
	//-------------------------------------------------------------------------
	public static void Set(this IDictionary dict, string key, object value)
	{
		// Replaces the value of an existing key, otherwise adds it.
		if(dict.Contains(key))
			dict[key] = value;
		else
			dict.Add(key, value);
	}
	
	//-------------------------------------------------------------------------
	public static IList GetList(this IDictionary dict, string key)
	{
		// For Dictionary<string, object> and Hashtable, the non-generic indexer returns null for a
		// missing key, so this one check covers both a missing key and a stored null.
		object val = dict[key];
		if(val == null)
			return null;

		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_LIST)
			return (IList)val;

		return null;
	}
	
	//-------------------------------------------------------------------------
	public static IList GetSafeList(this IDictionary dict, string key, IList defaultValue)
	{
		// Three outcomes: key missing or value not a list gives defaultValue; key present with a
		// null value gives null, not the default; otherwise the list. Example: {"a":null} gives
		// null, {"a":5} gives defaultValue.
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return null;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LIST)
				return (IList)val;
		}
		
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static IList GetSafeList(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return null;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LIST)
				return (IList)val;
		}
		
		return null;
	}
	
	//-------------------------------------------------------------------------
	public static IDictionary GetDictionary(this IDictionary dict, string key)
	{
		// Same null handling as GetList: a missing key (for the common dictionary types) or a null
		// value gives null.
		object val = dict[key];
		if(val == null)
			return null;

		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_DICTIONARY)
			return (IDictionary)val;

		return null;
	}
	
	//-------------------------------------------------------------------------
	public static IDictionary GetSafeDictionary(this IDictionary dict, string key, IDictionary defaultValue)
	{
		// Like the list version, a present key holding null returns null even when a defaultValue
		// is supplied.
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return null;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_DICTIONARY)
				return (IDictionary)val;
		}
		
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static IDictionary GetSafeDictionary(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return null;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_DICTIONARY)
				return (IDictionary)val;
		}

		return null;
	}

	//-------------------------------------------------------------------------
	public static string GetString(this IDictionary dict, string key)
	{
		// Null and non-string values both give string.Empty, so a number 3 stored under key reads
		// as "".
		object val = dict[key];
		if(val == null)
			return string.Empty;

		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_STRING)
			return (string)val;

		return string.Empty;
	}
	
	//-------------------------------------------------------------------------
	public static string GetSafeString(this IDictionary dict, string key, string defaultValue)
	{
		// A present key holding null returns string.Empty, not defaultValue; only a missing key or
		// a non-string value uses the default.
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return string.Empty;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_STRING)
				return (string)val;
		}
		
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static string GetSafeString(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return string.Empty;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_STRING)
				return (string)val;
		}
		
		return string.Empty;
	}
	
	
	//-------------------------------------------------------------------------
	public static bool GetBool(this IDictionary dict, string key)
	{
		// Numbers count as true only when exactly 1: 1 and 1.0 are true, while 2, -1 and 0.5 are
		// false. Strings such as "true" fall through to false.
		object val = dict[key];
		if(val == null)
			return false;

		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_BOOL)
			return (bool)val;

		if(t == sysUtil.TYPE_LONG)
			return (long)val == 1 ? true : false;

		if(t == sysUtil.TYPE_DOUBLE)
			return (double)val == 1 ? true : false;

		if(t == sysUtil.TYPE_INT)
			return (int)val == 1 ? true : false;

		if(t == sysUtil.TYPE_FLOAT)
			return (float)val == 1 ? true : false;

		return false;
	}
	
	//-------------------------------------------------------------------------
	public static bool GetSafeBool(this IDictionary dict, string key, bool defaultValue)
	{
		// A present key with a null value gives false even when defaultValue is true; a missing
		// key or an unhandled type (a string, for instance) gives defaultValue.
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return false;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_BOOL)
				return (bool)val;
			else if(t == sysUtil.TYPE_LONG)
				return (long)val == 1 ? true : false;
			else if(t == sysUtil.TYPE_DOUBLE)
				return (double)val == 1 ? true : false;
			else if(t == sysUtil.TYPE_INT)
				return (int)val == 1 ? true : false;
			else if(t == sysUtil.TYPE_FLOAT)
				return (float)val == 1 ? true : false;
		}
		
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static bool GetSafeBool(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return false;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_BOOL)
				return (bool)val;
			else if(t == sysUtil.TYPE_LONG)
				return (long)val == 1 ? true : false;
			else if(t == sysUtil.TYPE_DOUBLE)
				return (double)val == 1 ? true : false;
			else if(t == sysUtil.TYPE_INT)
				return (int)val == 1 ? true : false;
			else if(t == sysUtil.TYPE_FLOAT)
				return (float)val == 1 ? true : false;
		}
		
		return false;
	}

	//-------------------------------------------------------------------------
	public static int GetInt(this IDictionary dict, string key)
	{
		// Same conversion order and truncation as the list GetInt; a null value or a missing key
		// read through the indexer gives 0.
		object val = dict[key];
		if(val == null)
			return 0;

		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_LONG)
			return (int)((long)val);
		
		if(t == sysUtil.TYPE_BOOL)
			return ((bool)val) ? 1 : 0;

		if(t == sysUtil.TYPE_DOUBLE)
			return (int)((double)val);

		if(t == sysUtil.TYPE_INT)
			return (int)val;

		if(t == sysUtil.TYPE_FLOAT)
			return (int)((float)val);

		return 0;
	}
	
	//-------------------------------------------------------------------------
	public static int GetSafeInt(this IDictionary dict, string key, int defaultValue)
	{
		// A present key holding null returns 0 rather than defaultValue.
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return 0;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LONG)
				return (int)((long)val);
			else if(t == sysUtil.TYPE_BOOL)
                return ((bool)val) ? 1 : 0;
			else if(t == sysUtil.TYPE_DOUBLE)
				return (int)((double)val);
			else if(t == sysUtil.TYPE_INT)
				return (int)val;
			else if(t == sysUtil.TYPE_FLOAT)
				return (int)((float)val);
		}
		
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static int GetSafeInt(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return 0;
			
			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LONG)
				return (int)((long)val);
            else if(t == sysUtil.TYPE_BOOL)
                return ((bool)val) ? 1 : 0;
			else if(t == sysUtil.TYPE_DOUBLE)
				return (int)((double)val);
			else if(t == sysUtil.TYPE_INT)
				return (int)val;
			else if(t == sysUtil.TYPE_FLOAT)
				return (int)((float)val);
		}
		
		return 0;
	}

	//-------------------------------------------------------------------------
	public static long GetLong(this IDictionary dict, string key)
	{
		// Widening counterpart of GetInt; doubles truncate toward zero, so -3.5 gives -3.
		object val = dict[key];
		if(val == null)
			return 0;

		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_LONG)
			return (long)val;

		if(t == sysUtil.TYPE_BOOL)
			return ((bool)val) ? 1 : 0;

		if(t == sysUtil.TYPE_DOUBLE)
			return (long)((double)val);

		if(t == sysUtil.TYPE_INT)
			return (long)((int)val);

		if(t == sysUtil.TYPE_FLOAT)
			return (long)((float)val);

		return 0;
	}
	
	//-------------------------------------------------------------------------
	public static long GetSafeLong(this IDictionary dict, string key, long defaultValue)
	{
		// As with the other defaulted getters, a stored null yields 0 and only an absent key or
		// unhandled type yields defaultValue.
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return 0;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LONG)
				return (long)val;
            else if(t == sysUtil.TYPE_BOOL)
                return ((bool)val) ? 1 : 0;
            else if(t == sysUtil.TYPE_DOUBLE)
				return (long)((double)val);
			else if(t == sysUtil.TYPE_INT)
				return (long)((int)val);
			else if(t == sysUtil.TYPE_FLOAT)
				return (long)((float)val);
		}
		
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static long GetSafeLong(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return 0;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_LONG)
				return (long)val;
            else if(t == sysUtil.TYPE_BOOL)
                return ((bool)val) ? 1 : 0;
            else if(t == sysUtil.TYPE_DOUBLE)
				return (long)((double)val);
			else if(t == sysUtil.TYPE_INT)
				return (long)((int)val);
			else if(t == sysUtil.TYPE_FLOAT)
				return (long)((float)val);
		}
		
		return 0;
	}

	//-------------------------------------------------------------------------
	public static float GetFloat(this IDictionary dict, string key)
	{
		// No bool branch: true or false reads as 0.0f here even though GetInt would turn true into
		// 1.
		object val = dict[key];
		if(val == null)
			return 0.0f;

		System.Type t = val.GetType();
		if(t == sysUtil.TYPE_DOUBLE)
			return (float)((double)val);

		if(t == sysUtil.TYPE_LONG)
			return (long)val;

		if(t == sysUtil.TYPE_INT)
			return (int)val;

		if(t == sysUtil.TYPE_FLOAT)
			return (float)val;

		return 0.0f;
	}

	//-------------------------------------------------------------------------
	public static float GetSafeFloat(this IDictionary dict, string key, float defaultValue)
	{
		// A present null gives 0; a bool, string or other unhandled type gives defaultValue.
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return 0;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_DOUBLE)
				return (float)((double)val);
			else if(t == sysUtil.TYPE_LONG)
				return (long)val;
			else if(t == sysUtil.TYPE_INT)
				return (int)val;
			else if(t == sysUtil.TYPE_FLOAT)
				return (float)val;
		}
		
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static float GetSafeFloat(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			object val = dict[key];
			if(val == null)
				return 0;

			System.Type t = val.GetType();
			if(t == sysUtil.TYPE_DOUBLE)
				return (float)((double)val);
			else if(t == sysUtil.TYPE_LONG)
				return (long)val;
			else if(t == sysUtil.TYPE_INT)
				return (int)val;
			else if(t == sysUtil.TYPE_FLOAT)
				return (float)val;
		}
		
		return 0;
	}
	
	//-------------------------------------------------------------------------
	public static Vector2 GetVector2(this IDictionary dict, string key)
	{
		// Lists of length 3 or 2 fill x and y; any other length or a non-list value stays
		// Vector2.zero. Example: [4, 5, 6] gives (4, 5).
		Vector2 vct2 = Vector2.zero;
		object obj = dict[key];
		if(obj == null)
			return Vector2.zero;

		System.Type t = obj.GetType();
		if(t == sysUtil.TYPE_LIST) {
			IList vctList = obj as IList;
			if( vctList != null ) {
				if( vctList.Count == 3 ) {
					vct2.x = GetSafeFloat(vctList, 0);
					vct2.y = GetSafeFloat(vctList, 1);
				}
				else if( vctList.Count == 2 ) {
					vct2.x = GetSafeFloat(vctList, 0);
					vct2.y = GetSafeFloat(vctList, 1);
				}
			}
		}
		return vct2;
	}
	
	//-------------------------------------------------------------------------
	public static Vector2 GetSafeVector2(this IDictionary dict, string key, Vector2 defaultValue)
	{
		if(dict.Contains(key))
		{
			// Seeded with defaultValue so a list of the wrong length or a non-list value keeps the
			// default; a null value instead returns Vector2.zero.
			Vector2 vct2 = defaultValue;
			object obj = dict[key];
			if(obj == null)
				return Vector2.zero;

			System.Type t = obj.GetType();
			if(t == sysUtil.TYPE_LIST) {
				IList vctList = obj as IList;
				if( vctList != null ) {
					if( vctList.Count == 3 ) {
						vct2.x = GetSafeFloat(vctList, 0);
						vct2.y = GetSafeFloat(vctList, 1);
					}
					else if( vctList.Count == 2 ) {
						vct2.x = GetSafeFloat(vctList, 0);
						vct2.y = GetSafeFloat(vctList, 1);
					}
				}
			}
			return vct2;
		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static Vector2 GetSafeVector2(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			Vector2 vct2 = Vector2.zero;
			object obj = dict[key];
			if(obj == null)
				return Vector2.zero;

			System.Type t = obj.GetType();
			if(t == sysUtil.TYPE_LIST) {
				IList vctList = obj as IList;
				if( vctList != null ) {
					if( vctList.Count == 3 ) {
						vct2.x = GetSafeFloat(vctList, 0);
						vct2.y = GetSafeFloat(vctList, 1);
					}
					else if( vctList.Count == 2 ) {
						vct2.x = GetSafeFloat(vctList, 0);
						vct2.y = GetSafeFloat(vctList, 1);
					}
				}
			}
			return vct2;
		}
		return Vector2.zero;
	}
	
	//-------------------------------------------------------------------------
	public static Vector3 GetVector3(this IDictionary dict, string key)
	{
		// A 3-element list fills x, y and z; a 2-element list fills x and y and leaves z at 0, so
		// [1, 2] reads as (1, 2, 0). Any other length gives Vector3.zero.
		Vector3 vct3 = Vector3.zero;
		object obj = dict[key];
		if(obj == null)
			return Vector3.zero;

		System.Type t = obj.GetType();
		if(t == sysUtil.TYPE_LIST) {
			IList vctList = obj as IList;
			if( vctList != null ) {
				if( vctList.Count == 3 ) {
					vct3.x = GetSafeFloat(vctList, 0);
					vct3.y = GetSafeFloat(vctList, 1);
					vct3.z = GetSafeFloat(vctList, 2);
				}
				else if( vctList.Count == 2 ) {
					vct3.x = GetSafeFloat(vctList, 0);
					vct3.y = GetSafeFloat(vctList, 1);
				}
			}
		}
		return vct3;
	}
	
	//-------------------------------------------------------------------------
	public static Vector3 GetSafeVector3(this IDictionary dict, string key, Vector3 defaultValue)
	{
		if(dict.Contains(key))
		{
			// Seeded with defaultValue, so with default (5, 5, 5) a list [1, 2] gives (1, 2, 5)
			// and a 4-element list gives (5, 5, 5); a null value returns Vector3.zero, not the
			// default.
			Vector3 vct3 = defaultValue;
			object obj = dict[key];
			if(obj == null)
				return Vector3.zero;

			System.Type t = obj.GetType();
			if(t == sysUtil.TYPE_LIST) {
				IList vctList = obj as IList;
				if( vctList != null ) {
					if( vctList.Count == 3 ) {
						vct3.x = GetSafeFloat(vctList, 0);
						vct3.y = GetSafeFloat(vctList, 1);
						vct3.z = GetSafeFloat(vctList, 2);
					}
					else if( vctList.Count == 2 ) {
						vct3.x = GetSafeFloat(vctList, 0);
						vct3.y = GetSafeFloat(vctList, 1);
					}
				}
			}
			return vct3;
		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static Vector3 GetSafeVector3(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			Vector3 vct3 = Vector3.zero;
			object obj = dict[key];
			if(obj == null)
				return Vector3.zero;

			System.Type t = obj.GetType();
			if(t == sysUtil.TYPE_LIST) {
				IList vctList = obj as IList;
				if( vctList != null ) {
					if( vctList.Count == 3 ) {
						vct3.x = GetSafeFloat(vctList, 0);
						vct3.y = GetSafeFloat(vctList, 1);
						vct3.z = GetSafeFloat(vctList, 2);
					}
					else if( vctList.Count == 2 ) {
						vct3.x = GetSafeFloat(vctList, 0);
						vct3.y = GetSafeFloat(vctList, 1);
					}
				}
			}
			return vct3;
		}
		return Vector3.zero;
	}
	
	//-------------------------------------------------------------------------
	public static Color GetColor(this IDictionary dict, string key)
	{
		// The fallback is white (1, 1, 1, 1) rather than zero, so a missing, null or malformed
		// value still leaves the color visible.
		Color color = Color.white;
		object obj = dict[key];
		if(obj == null)
			return Color.white;

		System.Type t = obj.GetType();
		if(t == sysUtil.TYPE_LIST) {
			IList colList = obj as IList;
			if( colList != null ) {
				if( colList.Count == 4 ) {
					color.r = GetSafeFloat(colList, 0);
					color.g = GetSafeFloat(colList, 1);
					color.b = GetSafeFloat(colList, 2);
					color.a = GetSafeFloat(colList, 3);
				}
				else if( colList.Count == 3 ) {
					color.r = GetSafeFloat(colList, 0);
					color.g = GetSafeFloat(colList, 1);
					color.b = GetSafeFloat(colList, 2);
					color.a = 1;
				}
			}
		}
		return color;
	}
	
	//-------------------------------------------------------------------------
	public static Color GetSafeColor(this IDictionary dict, string key, Color defaultValue)
	{
		if(dict.Contains(key))
		{
			// Seeded with defaultValue, so a list of another length keeps the default; the
			// 3-element case still forces alpha to 1 over the default's alpha. A null value
			// returns white rather than the default.
			Color color = defaultValue;
			object obj = dict[key];
			if(obj == null)
				return Color.white;

			System.Type t = obj.GetType();
			if(t == sysUtil.TYPE_LIST) {
				IList colList = obj as IList;
				if( colList != null ) {
					if( colList.Count == 4 ) {
						color.r = GetSafeFloat(colList, 0);
						color.g = GetSafeFloat(colList, 1);
						color.b = GetSafeFloat(colList, 2);
						color.a = GetSafeFloat(colList, 3);
					}
					else if( colList.Count == 3 ) {
						color.r = GetSafeFloat(colList, 0);
						color.g = GetSafeFloat(colList, 1);
						color.b = GetSafeFloat(colList, 2);
						color.a = 1;
					}
				}
			}
			return color;
		}
		return defaultValue;
	}
	
	//-------------------------------------------------------------------------
	public static Color GetSafeColor(this IDictionary dict, string key)
	{
		if(dict.Contains(key))
		{
			// Same reading as GetColor when the key exists; an absent key also gives white.
			Color color = Color.white;
			object obj = dict[key];
			if(obj == null)
				return Color.white;

			System.Type t = obj.GetType();
			if(t == sysUtil.TYPE_LIST) {
				IList colList = obj as IList;
				if( colList != null ) {
					if( colList.Count == 4 ) {
						color.r = GetSafeFloat(colList, 0);
						color.g = GetSafeFloat(colList, 1);
						color.b = GetSafeFloat(colList, 2);
						color.a = GetSafeFloat(colList, 3);
					}
					else if( colList.Count == 3 ) {
						color.r = GetSafeFloat(colList, 0);
						color.g = GetSafeFloat(colList, 1);
						color.b = GetSafeFloat(colList, 2);
						color.a = 1;
					}
				}
			}
			return color;
		}
		return Color.white;
	}
	
	//-------------------------------------------------------------------------
	// ディクショナリの配列から指定のキーで一致するデータらを返す
	public static IDictionary SearchDictionary(IList array, string key, string value)
	{
		// Linear scan that returns the first match, so with duplicate values only the earliest
		// dictionary is found. Every element must be a dictionary, since the direct cast throws
		// otherwise. A null array returns null.
		if(array != null)
		{
			for(int i=0; i<array.Count; i++)
			{
				IDictionary orgdat = (IDictionary)array[i];
				if( orgdat.Contains( key )) {
					object obj = orgdat[key];
					System.Type t = obj.GetType();
					if(t == sysUtil.TYPE_STRING) {
						string str = (string)obj;
						if( str == value )
							return orgdat;
					}
					else if(t == sysUtil.TYPE_INT) {
						// Integer values are compared as their decimal text, so a stored 42
						// matches "42" but not "042" or "42.0". Doubles and other types never
						// match.
						if( ((int)obj).ToString() == value )
							return orgdat;
					}
					else if(t == sysUtil.TYPE_LONG) {
						if( ((long)obj).ToString() == value )
							return orgdat;
					}
				}	
			}
		}
		
		return null;
	}

	//-------------------------------------------------------------------------
	// ディクショナリの配列から指定の整数キーで一致するデータらを返す
	public static IDictionary SearchDictionary(IList array, string key, long value)
	{
		// Numeric counterpart of the string search: int and long values are compared numerically,
		// with an int widened to long. A value stored as double (3.0) or as the string "3" never
		// matches 3.
		if(array != null)
		{
			for(int i=0; i<array.Count; i++)
			{
				IDictionary orgdat = (IDictionary)array[i];
				if( orgdat.Contains( key )) {
					object obj = orgdat[key];
					System.Type t = obj.GetType();
					if(t == sysUtil.TYPE_INT) {
						if( (int)obj == value )
							return orgdat;
					}
					else if(t == sysUtil.TYPE_LONG) {
						long str = (long)obj;
						if( str == value )
							return orgdat;
					}
				}	
			}
		}
		
		return null;
	}
	
	//-------------------------------------------------------------------------
	public static string Print(this IDictionary dict, bool autoIndent)
	{
		// Starts at depth 1, like the list Print; the builder is never null, so a string is always
		// returned.
		var sb = dict.Encode(autoIndent, 1);
		if(sb != null)
			return sb.ToString();
		return null;
	}
	
	//-------------------------------------------------------------------------
	public static System.Text.StringBuilder Encode(this IDictionary dict, bool autoIndent, int depth)
	{
		// Writes each entry as "key":value followed by a comma, recursing into nested lists and
		// dictionaries one depth deeper. Keys are written with their ToString between quotes. With
		// autoIndent off the last comma stays, so {"a":1} becomes {"a":1,}.
		var sb = new System.Text.StringBuilder();
		var itr = dict.GetEnumerator();
		
		sb.Append("{");
		// The newline after the brace is skipped for an empty dictionary, so {} stays on one line
		// and needs no comma cleanup.
		if(autoIndent && dict.Count > 0)
			sb.Append("\n");
		
		while(itr.MoveNext())
		{
			// With autoIndent every entry goes on its own line, indented depth tabs. Unlike lists
			// there is no pre-scan, so even flat dictionaries are multi-line.
			if(autoIndent)
				for(int i=0; i<depth; i++)
					sb.Append("\t");
			
			sb.Append("\"" + itr.Key + "\":");

			var val = itr.Value;
			if(val != null)
			{
				var t = val.GetType();
				
				if(t == sysUtil.TYPE_LIST)
				{
					var listVal = (IList)val;
					var result = listVal.Encode(autoIndent, depth+1);
					
					if(result != null)
						sb.Append(result.ToString() + ",");
				}
				else if(t == sysUtil.TYPE_DICTIONARY)
				{
					var dictVal = (IDictionary)val;
					var result = dictVal.Encode(autoIndent, depth+1);
					
					if(result != null)
						sb.Append(result.ToString() + ",");
				}
				else if(t == sysUtil.TYPE_BOOL)
				{
					bool bVal = (bool)val;
					sb.Append( ( bVal? "true" : "false") + ",");
				}
				else if(t == sysUtil.TYPE_STRING)
					sb.Append("\"" + val.ToString() + "\",");
				else
					sb.Append(val.ToString() + ",");
			}

			if(autoIndent)
				sb.Append("\n");
		}
		
		// Each entry ends ",\n", so the final comma is at Length-2. Trace for {"a":1} at depth 1:
		// "{\n\t\"a\":1,\n" becomes "{\n\t\"a\":1\n", then gets 0 tabs and "}".
		if(autoIndent)
		{
			if(dict.Count > 0)
				sb.Remove(sb.Length-2, 1);
				
			// The closing brace is indented depth-1 tabs, matching the line that holds the
			// parent's key.
			for(int i=0; i<depth-1; i++)
				sb.Append("\t");
		}
		
		sb.Append("}");

		return sb;
	}
}

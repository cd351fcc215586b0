/*
 * Holds gimmick definitions in one static table, keyed by the decimal string of each gimmick's
 * numeric id, and fills it from two assets: a settings file and a parameter file. Each asset is
 * either an array-binary blob or JSON text. Load decodes the settings first and the parameters
 * second, so both merge into the same Data entries. Each Data carries per-level Generator and
 * Launcher lists sorted by level; GetGenerator and GetLauncher interpolate or clamp between those
 * entries for any requested level. The Encode and BinaryEncode methods turn JSON into the binary
 * layout that the matching BinaryDecode methods read back field for field.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class appGimmickParam
{
	//==============================================================================
	// 定数/列挙
	//==============================================================================
	public const string VERSION = "1.0.0.0";

	//==============================================================================
	// 変数
	//==============================================================================
	static bool							m_Loaded	= false;
	/// <summary>
	/// Keyed by the id as decimal text (long.ToString), so the long and string overloads of GetData
	/// reach the same entry; Load, the Decode methods and the binary decoders all add to it.
	/// </summary>
	static Dictionary<string, Data>		m_Datas		= new Dictionary<string, Data>();

	//============================================================================
	// 状態取得
	//============================================================================
	public static bool isLoaded {  get { return m_Loaded; } }
	/// <summary>
	/// True once at least one gimmick has been decoded, independent of whether Load has finished.
	/// </summary>
	public static bool isValid  {  get { return m_Datas.Count > 0; } }

	public static Dictionary<string, Data> datas { get { return m_Datas; } }

	//============================================================================
	// 状態設定
	//============================================================================
	public static bool loaded { set { m_Loaded = value; } }

	/// <summary>
	/// One gimmick definition; adds a gimmick type plus level-indexed generator and launcher tables
	/// to the shared object-data base, which handles id, index, per-level Param and settings.
	/// </summary>
	public class Data : appObjectData
	{
		//==============================================================================
		// 变量参数
		//==============================================================================
		protected appGimmick.GimmickType		m_GimmickType;
		/// <summary>
		/// Sorted ascending by level after Decode (and in that order in the binary form), which the
		/// level searches in GetGenerator rely on; null when the source had no "gen" section.
		/// </summary>
		protected Generator[]					m_Generators;	// ギミック生成
		/// <summary>
		/// Same ordering rule as m_Generators, filled from the "launch" section; null when absent.
		/// </summary>
		protected Launcher[]					m_Launchers;	// ギミック射出
		
		//============================================================================
		// 生成/破棄
		//============================================================================
		public Data(int index, string key) : base(index, key)
		{
		}
		
		//============================================================================
		// 状態取得
		//============================================================================
		public									override int GetCategory()			{ return (int)m_GimmickType; }
		public									appGimmick.GimmickType GetGimmickType() { return m_GimmickType; }
		/// <summary>
		/// Looks up the gimmick's text under the GIMMICK message category by this gimmick's id;
		/// GetName and GetDesc read the "base" set from it.
		/// </summary>
		public									appMessageParam.MessageArray GetMessageArray() { return appMessageParam.GetMessageArray(appMessageParam.Category.GIMMICK, GetId()); }
		public									appMessageParam.MessageSet GetMessageSet(string setName) { return appMessageParam.GetMessageSet(appMessageParam.Category.GIMMICK, GetId(), setName); }
		/// <summary>
		/// Falls back to the id string both when no message array exists and when the "name" entry
		/// is null or empty, so callers always get something displayable.
		/// </summary>
		public									override string	GetName()
		{
			appMessageParam.MessageArray message_array = GetMessageArray();
			if (message_array != null)
			{
				string name = message_array.GetString("base", "name");
				return string.IsNullOrEmpty(name) ? GetId() : name;
			}
			return GetId();
		}
		/// <summary>
		/// Returns an empty string when no message array exists; otherwise whatever the "desc"
		/// lookup yields.
		/// </summary>
		public									override string	GetDesc()
		{
			appMessageParam.MessageArray message_array = GetMessageArray();
			if (message_array != null)
			{
				return message_array.GetString("base", "desc");
			}
			return string.Empty;
		}
		
		//============================================================================
		// データ生成関数
		//============================================================================
		protected								override ParamBase	CreateParam()
		{
			// Each CreateParam overload hands this Data to Param as its root, so the Param can
			// reach back to this object's generator and launcher tables.
			return new Param(this);
		}
		protected								override ParamBase	CreateParam(IDictionary json)
		{
			return new Param(this, json);
		}
		protected								override ParamBase	CreateParam(int lv, IDictionary json)
		{
			return new Param(this, lv, json);
		}
		protected								override ParamBase	CreateParam(int lv, ParamBase start, ParamBase end)
		{
			return new Param(this, lv, start, end);
		}
		
		//============================================================================
		// レベル設定
		//============================================================================
		public new								Param			GetParam(int lv)			{ return GetParamBase(lv) as Param;}

		//============================================================================
		// データ生成関数
		//============================================================================
		protected virtual						Generator		CreateGenerator(int lv, IDictionary json)
		{
			// Virtual so a subclass can substitute a derived Generator; Decode calls this for
			// every level key in the "gen" section.
			return new Generator(lv, json);
		}
		protected virtual						Generator		CreateGenerator(int lv, Generator start, Generator end)
		{
			// Builds an in-between entry; GetGenerator calls this only when the level lies
			// strictly between the two entries' levels.
			return new Generator(lv, start, end);
		}

		//============================================================================
		// レベル設定
		//============================================================================
		public									Generator		GetGenerator(int lv)
		{
			// Picks the generator for a level. Levels at or below 1 give the first entry and
			// levels above the last entry's level are clamped to it. Otherwise the scan finds the
			// highest entry whose level is at or below lv: an exact match is returned as is,
			// anything else is interpolated with the next entry. Example with levels 1, 5 and 10
			// and lv 7: the scan stops at the level-5 entry and interpolates toward level 10 with
			// t = 0.4.
			if (m_Generators == null)
			{
				return null;
			}
			// The array is sorted ascending, so the last element holds the highest level.
			int max_lv = m_Generators[m_Generators.Length - 1].GetLv();
			if (lv <= 1)
			{
				return m_Generators[0];
			}
			else if (lv > max_lv)
			{
				lv = max_lv;
			}
			// Scans downward so that the first hit is the closest level not above lv.
			int i = m_Generators.Length - 1;
			for (; i >= 0; i--)
			{
				if (lv >= m_Generators[i].GetLv())
				{
					break;
				}
			}
			// Reached when lv is above 1 but below the first entry's level, for example lv 2 with
			// entries at 3 and 5; the first entry is used.
			if (i < 0)
			{
				return m_Generators[0];
			}
			else if (m_Generators[i].GetLv() == lv)
			{
				return m_Generators[i];
			}
			// Here entry i's level is below lv, and entry i+1's level is above lv, because the
			// scan already passed it; so i+1 is in range and t stays between 0 and 1.
			Generator param = CreateGenerator(lv, m_Generators[i], m_Generators[i + 1]);
			return param;
		}

		//============================================================================
		// データ生成関数
		//============================================================================
		protected virtual						Launcher		CreateLauncher(int lv, IDictionary json)
		{
			return new Launcher(lv, json);
		}
		protected virtual						Launcher		CreateLauncher(int lv, Launcher start, Launcher end)
		{
			return new Launcher(lv, start, end);
		}
		
		//============================================================================
		// レベル設定
		//============================================================================
		public									Launcher		GetLauncher(int lv)
		{
			// Same lookup as GetGenerator, except that the clamp uses GetLvMax from the base
			// rather than the last launcher's level, and a single launcher answers every level.
			if (m_Launchers == null)
			{
				return null;
			}
			if (m_Launchers.Length == 1)
			{
				return m_Launchers[0];
			}
			if (lv <= 1)
			{
				return m_Launchers[0];
			}
			else if (lv > GetLvMax())
			{
				lv = GetLvMax();
			}
			int i = m_Launchers.Length - 1;
			for (; i >= 0; i--)
			{
				if (lv >= m_Launchers[i].GetLv())
				{
					break;
				}
			}
			if (i < 0)
			{
				return m_Launchers[0];
			}
			else if (m_Launchers[i].GetLv() == lv || i == m_Launchers.Length - 1)
			{
				return m_Launchers[i];
			}
			// The interpolated Launcher copies the lower entry's values unchanged, so in-between
			// levels behave like the nearest lower entry.
			Launcher param = CreateLauncher(lv, m_Launchers[i], m_Launchers[i + 1]);
			return param;
		}
		
		//==============================================================================
		// コード読み書き
		//==============================================================================
		public override					IDictionary		Encode()
		{
			// Extends the base JSON: the gimmick type goes into the base's "base" object, and each
			// generator or launcher is written under its level as a string key, giving for example
			// "gen": {"1": {...}, "5": {...}}.
			IDictionary json = base.Encode();

			IDictionary json_base = MiniJSONUtil.GetSafeDictionary(json, "base");
			if (json_base != null)
			{
				json_base.Add("gm_type",	(int)m_GimmickType);
			}
			if (m_Generators != null && m_Generators.Length > 0)
			{
				IDictionary json_gen = MiniJSONUtil.CreateDictionary();
				// Sorts the stored array in place by level before writing it, so the key order in
				// the output follows level.
				ArrayUtil.StableSort(m_Generators, Generator.Comparison);
				for (int i = 0; i < m_Generators.Length; i++)
				{
					json_gen.Add(m_Generators[i].GetLv().ToString(), m_Generators[i].Encode());
				}
				json.Add("gen", json_gen);
			}
			if (m_Launchers != null && m_Launchers.Length > 0)
			{
				IDictionary json_launch = MiniJSONUtil.CreateDictionary();
				ArrayUtil.StableSort(m_Launchers, Launcher.Comparison);
				for (int i = 0; i < m_Launchers.Length; i++)
				{
					json_launch.Add(m_Launchers[i].GetLv().ToString(), m_Launchers[i].Encode());
				}
				json.Add("launch", json_launch);
			}

			return json;
		}
		public override						bool			Decode(IDictionary json)
		{
			// Nothing is read from the gimmick sections if the base rejects the entry; DecodeParam
			// then removes the entry from the table.
			if (!base.Decode(json))
			{
				return false;
			}
		
			IDictionary json_base = null;
			json_base = MiniJSONUtil.GetSafeDictionary(json, "base");
			if (json_base != null && json_base.Count > 0)
			{
				// The type is only read when a non-empty "base" object exists; otherwise the
				// previous value stays.
				m_GimmickType		= (appGimmick.GimmickType)MiniJSONUtil.GetSafeInt(json_base, "gm_type");
			}
			json_base = MiniJSONUtil.GetSafeDictionary(json, "gen");
			if (json_base != null && json_base.Count > 0)
			{
				List<Generator> datas = new List<Generator>();
				// The level comes from the object key; a key that does not parse as an integer is
				// skipped, and its generator is dropped.
				foreach (string key in json_base.Keys)
				{
					int lv = 1;
					if (int.TryParse(key, out lv))
					{
						datas.Add(CreateGenerator(lv, MiniJSONUtil.GetSafeDictionary(json_base, key)));
					}
				}
				// Sorting here establishes the ascending-level order that GetGenerator's search
				// needs, whatever the key order was in the JSON.
				datas.Sort(Generator.Comparison);
				m_Generators = datas.ToArray();
			}
			json_base = MiniJSONUtil.GetSafeDictionary(json, "launch");
			if (json_base != null && json_base.Count > 0)
			{
				List<Launcher> datas = new List<Launcher>();
				foreach (string key in json_base.Keys)
				{
					int lv = 1;
					if (int.TryParse(key, out lv))
					{
						datas.Add(CreateLauncher(lv, MiniJSONUtil.GetSafeDictionary(json_base, key)));
					}
				}
				datas.Sort(Launcher.Comparison);
				m_Launchers = datas.ToArray();
			}
			return true;
		}

		//==============================================================================
		// コード読み書き
		//==============================================================================
		public override					void			BinaryEncode(ArrayUtil.Writer writer)
		{
			// The layout is: base fields, a type byte, then a generator count byte followed by the
			// generators, then a launcher count byte followed by the launchers. BinaryDecode reads
			// the same sequence, so the two must change together.
			base.BinaryEncode(writer);
			writer.WriteByte((int)m_GimmickType);
			if (m_Generators != null && m_Generators.Length > 0)
			{
				writer.WriteByte(m_Generators.Length);
				for (int i = 0; i < m_Generators.Length; i++)
				{
					m_Generators[i].BinaryEncode(writer);
				}
			}
			else
			{
				// A zero count stands for both a null and an empty array.
				writer.WriteByte(0);
			}
			if (m_Launchers != null && m_Launchers.Length > 0)
			{
				writer.WriteByte(m_Launchers.Length);
				for (int i = 0; i < m_Launchers.Length; i++)
				{
					m_Launchers[i].BinaryEncode(writer);
				}
			}
			else
			{
				writer.WriteByte(0);
			}
		}
		public override					void			BinaryDecode(ArrayUtil.Reader reader)
		{
			base.BinaryDecode(reader);
			m_GimmickType		= (appGimmick.GimmickType)reader.ReadByte();
			// A zero count leaves m_Generators as it was, because nothing is assigned in that
			// case.
			int n = reader.ReadByte();
			if (n > 0)
			{
				m_Generators = new Generator[n];
				for (int i = 0; i < n; i++)
				{
					// Uses the parameterless constructor and then reads every field, including the
					// level, from the stream.
					Generator param = new Generator();
					param.BinaryDecode(reader);
					m_Generators[i] = param;
				}
			}
			n = reader.ReadByte();
			if (n > 0)
			{
				m_Launchers = new Launcher[n];
				for (int i = 0; i < n; i++)
				{
					Launcher param = new Launcher();
					param.BinaryDecode(reader);
					m_Launchers[i] = param;
				}
			}
		}
		
		/// <summary>
		/// Per-level parameter object for a gimmick; it adds access to the generator and launcher
		/// that match its own level.
		/// </summary>
		public class Param : appObjectData.ParamBase
		{
			//==============================================================================
			// 变量参数
			//==============================================================================
			protected Data				m_Data;

			//============================================================================
			// 生成/破棄
			//============================================================================
			public Param(appObjectData root) : base(root)
			{
				// m_Data is null if the root is not a gimmick Data, and the getters below
				// dereference it.
				m_Data = root as Data;
			}
			public Param(appObjectData root, IDictionary json) : base(root, json)
			{
				m_Data = root as Data;
			}
			public Param(appObjectData root, int lv, IDictionary json) : base(root, lv, json)
			{
				m_Data = root as Data;
			}
			public Param(appObjectData root, int lv, ParamBase start, ParamBase end) : base(root, lv, start, end)
			{
				m_Data = root as Data;
			}

			//============================================================================
			// データ読み書き
			//============================================================================
			protected override				void			Decode(int lv, ParamBase start, ParamBase end, float t)
			{
				// The override only defers to the base; it keeps the hook available for
				// gimmick-specific level interpolation.
				base.Decode(lv, start, end, t);
			}

			//============================================================================
			// パラメータ取得関数
			//============================================================================
			public								appGimmick.GimmickType GetGimmickType()	{ return m_Data.GetGimmickType(); }
			/// <summary>
			/// Resolves through Data.GetGenerator with this Param's level, so the same clamping and
			/// interpolation apply.
			/// </summary>
			public								Generator		GetGenerator()				{ return m_Data.GetGenerator(m_Lv); }
			public								Launcher		GetLauncher()				{ return m_Data.GetLauncher(m_Lv); }
		}

		/// <summary>
		/// One spawn setting that applies from a given level upward. It has a level, an object type
		/// and id to spawn, the spawned object's level, a position offset, an interval, and two
		/// count limits.
		/// </summary>
		public class Generator : sysCheatChecker.CheckSum
		{
			protected								appObject.Type m_Type;
			protected								int				m_Lv = 1;
			protected								string			m_Id = string.Empty;
			protected								int				m_GenLv = 1;
			protected								Vector2			m_Offset = Vector2.zero;
			protected								float			m_Interval = 1.0f;
			protected								int				m_SallyMax = 1;
			protected								int				m_TotalMax = 1;
		
			//============================================================================
			// 生成/破棄
			//============================================================================
			public Generator() {}
			public Generator(int lv, IDictionary json)
			{
				Decode(lv, json);
			}
			public Generator(int lv, Generator start, Generator end)
			{
				// Interpolation factor from the two neighbours' levels; with start at 5, end at 10
				// and lv 7, t = 2 / 5 = 0.4. The two levels must differ, or the division is by
				// zero.
				float t = (float)(lv - start.m_Lv) / (float)(end.m_Lv - start.m_Lv);
				Decode(lv, start, end, t);
			}

			//============================================================================
			// コード読み書き
			//============================================================================
			public IDictionary						Encode()
			{
				// The level is not written here; Data.Encode stores it as the key of this object.
				IDictionary json = MiniJSONUtil.CreateDictionary();
				json.Add("type",			(int)m_Type);
				json.Add("id",				m_Id);
				json.Add("genlv",			m_GenLv);
				json.Add("offset",			MiniJSONUtil.Encode(m_Offset));
				json.Add("itvl",			m_Interval);
				json.Add("sally",			m_SallyMax);
				json.Add("total",			m_TotalMax);
				return json;
			}

			//============================================================================
			// データ読み書き
			//============================================================================
			private								void			Decode(int lv, IDictionary json)
			{
				// The level comes from the caller, because the JSON object itself carries none.
				m_Lv = lv;
				DecodeImpl(0, json);
			}
			private								void			Decode(int lv, Generator start, Generator end, float t)
			{
				m_Lv = lv;
				DecodeImpl(0, start, end, t);
			}

			protected virtual					void			DecodeImpl(int idx, IDictionary json)
			{
				m_Type	= (appObject.Type)MiniJSONUtil.GetSafeInt(json, "type");
				// The id is read as a number and stored as its decimal text.
				m_Id	= MiniJSONUtil.GetSafeLong(json, "id").ToString();
				m_GenLv	= MiniJSONUtil.GetSafeInt(json, "genlv", 1);
				m_Offset	= MiniJSONUtil.GetSafeVector2(json, "offset", Vector2.zero);
				m_Interval	= MiniJSONUtil.GetSafeFloat(json, "itvl", 1.0f);
				m_SallyMax	= MiniJSONUtil.GetSafeInt(json, "sally", 1);
				m_TotalMax	= MiniJSONUtil.GetSafeInt(json, "total", 1);
			}
			/// <summary>
			/// Type and id come from the lower entry. Numeric fields are blended linearly, and the
			/// integer ones are truncated toward zero: a spawn count going from 2 to 7 at t = 0.4
			/// gives 2 + 5 × 0.4 = 4.0, stored as 4, and at t = 0.5 it gives 4.5, stored as 4.
			/// </summary>
			protected virtual					void			DecodeImpl(int idx, Generator start, Generator end, float t)
			{
				m_Type = start.m_Type;
				m_Id = start.m_Id;
				m_GenLv = (int)((float)start.m_GenLv + (end.m_GenLv - start.m_GenLv) * t);
				m_Offset = start.m_Offset + (end.m_Offset - start.m_Offset) * t;
				m_Interval		= start.m_Interval + (end.m_Interval - start.m_Interval) * t;
				m_SallyMax = (int)((float)start.m_SallyMax + (end.m_SallyMax - start.m_SallyMax) * t);
				m_TotalMax = (int)((float)start.m_TotalMax + (end.m_TotalMax - start.m_TotalMax) * t);
			}

			//============================================================================
			// コード読み書き
			//============================================================================
			public void								BinaryEncode(ArrayUtil.Writer writer)
			{
				// The field order and widths written here must match BinaryDecode: Int16 level,
				// byte type, string id, Int32 spawned level, Vector2 offset, Single interval,
				// Int16 per-spawn limit, Int16 total limit.
				writer.WriteInt16(m_Lv);
				writer.WriteByte((int)m_Type);
				writer.WriteString(m_Id);
				writer.WriteInt32(m_GenLv);
				writer.WriteVector2(m_Offset);
				writer.WriteSingle(m_Interval);
				writer.WriteInt16(m_SallyMax);
				writer.WriteInt16(m_TotalMax);
			}
			public void								BinaryDecode(ArrayUtil.Reader reader)
			{
				m_Lv = reader.ReadInt16();
				m_Type = (appObject.Type)reader.ReadByte();
				m_Id = reader.ReadString();
				m_GenLv = reader.ReadInt32();
				m_Offset = reader.ReadVector2();
				m_Interval = reader.ReadSingle();
				m_SallyMax = reader.ReadInt16();
				m_TotalMax = reader.ReadInt16();
			}

			/// <summary>
			/// Orders by level only; the sorts that use this rely on levels being distinct for the
			/// search to find a single match.
			/// </summary>
			public static int						Comparison(Generator a, Generator b)
			{
				return a.m_Lv.CompareTo(b.m_Lv);
			}
			public override string					ToString()
			{
				string str = m_Lv.ToString();
				return str;
			}

			//============================================================================
			// パラメータ取得関数
			//============================================================================
			public virtual							int				GetLv()						{ return m_Lv; }
			public virtual							appObject.Type	GetObjectType()				{ return m_Type; }
			public virtual							string			GetId()						{ return m_Id; }
			public virtual							int				GetGenLv()					{ return m_GenLv; }
			public virtual							Vector2			GetOffset()					{ return m_Offset; }
			public virtual							float			GetInterval()				{ return m_Interval; }
			public virtual							int				GetSallyMax()				{ return m_SallyMax; }
			public virtual							int				GetTotalMax()				{ return m_TotalMax; }
		}

		/// <summary>
		/// Per-level firing settings: an attack id, a flag for ignoring direction, and a
		/// begin-effect name. These are text and a boolean, so they are not blended between levels.
		/// </summary>
		public class Launcher : sysCheatChecker.CheckSum
		{
			protected								bool			m_DirIgnore = false;
			protected								int				m_Lv = 1;
			protected								string			m_AtkId = string.Empty;
			protected								string			m_EffectBegin = string.Empty;

			//============================================================================
			// 生成/破棄
			//============================================================================
			public Launcher() {}
			public Launcher(int lv, IDictionary json)
			{
				Decode(lv, json);
			}
			public Launcher(int lv, Launcher start, Launcher end)
			{
				// The factor is computed as for Generator, but DecodeImpl does not use it.
				float t = (float)(lv - start.m_Lv) / (float)(end.m_Lv - start.m_Lv);
				Decode(lv, start, end, t);
			}

			//============================================================================
			// コード読み書き
			//============================================================================
			public IDictionary						Encode()
			{
				IDictionary json = MiniJSONUtil.CreateDictionary();
				// As with Generator, the level is carried by the enclosing JSON key, not stored in
				// this object.
				json.Add("atk",				m_AtkId);
				json.Add("dirIgnore",		m_DirIgnore);
				json.Add("effatk",			m_EffectBegin);
				return json;
			}

			//============================================================================
			// データ読み書き
			//============================================================================
			private								void			Decode(int lv, IDictionary json)
			{
				m_Lv = lv;
				DecodeImpl(0, json);
			}
			private								void			Decode(int lv, Launcher start, Launcher end, float t)
			{
				m_Lv = lv;
				DecodeImpl(0, start, end, t);
			}

			protected virtual					void			DecodeImpl(int idx, IDictionary json)
			{
				m_AtkId		= MiniJSONUtil.GetSafeString(json, "atk");
				m_DirIgnore = MiniJSONUtil.GetSafeBool(json, "dirIgnore");
				m_EffectBegin = MiniJSONUtil.GetSafeString(json, "effatk");
			}
			/// <summary>
			/// Copies the lower entry unchanged; t and end do not affect the result.
			/// </summary>
			protected virtual					void			DecodeImpl(int idx, Launcher start, Launcher end, float t)
			{
				m_AtkId		= start.m_AtkId;
				m_DirIgnore = start.m_DirIgnore;
				m_EffectBegin = start.m_EffectBegin;
			}

			//============================================================================
			// コード読み書き
			//============================================================================
			public void								BinaryEncode(ArrayUtil.Writer writer)
			{
				// The binary order (Int16 level, string, bool, string) must match BinaryDecode
				// below.
				writer.WriteInt16(m_Lv);
				writer.WriteString(m_AtkId);
				writer.WriteBool(m_DirIgnore);
				writer.WriteString(m_EffectBegin);
			}
			public void								BinaryDecode(ArrayUtil.Reader reader)
			{
				m_Lv			= reader.ReadInt16();
				m_AtkId			= reader.ReadString();
				m_DirIgnore		= reader.ReadBool();
				m_EffectBegin	= reader.ReadString();
			}

			public static int						Comparison(Launcher a, Launcher b)
			{
				return a.m_Lv.CompareTo(b.m_Lv);
			}
			public override string					ToString()
			{
				string str = m_Lv.ToString();
				return str;
			}

			//============================================================================
			// パラメータ取得関数
			//============================================================================
			public virtual							int				GetLv()						{ return m_Lv; }
			public virtual							string			GetAtkId()					{ return m_AtkId; }
			public virtual							bool			GetDirIgnore()				{ return m_DirIgnore; }
			public virtual							string			GetEffectBegin()			{ return m_EffectBegin; }
		}
	}

	//==============================================================================
	// 初期化
	//==============================================================================
	public static void Clear()
	{
		// Resets both the loaded flag and the table; Initialize performs the same two steps.
		m_Loaded = false;
		m_Datas.Clear();
	}
	public static void Initialize()
	{
		m_Loaded = false;
		m_Datas.Clear();
	}

	//==============================================================================
	// ロード
	//==============================================================================
	public static IEnumerator Load()
	{
		// Both requests start at once and the loop waits for both, so the two downloads overlap.
		sysAssetLoader.RequestInfo	param_req			= appAsset.loader.Load("params/gimmicks", null);
		sysAssetLoader.RequestInfo	setting_req			= appAsset.loader.LoadPack("pack_settings", "gimmick_settings.txt", null);

		while (param_req.isBusy || setting_req.isBusy)
		{
			yield return null;
		}

		// ギミック設定読み込み
		if (setting_req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN)
		{
			sysDebugMenu.LogGreen("gimmick_settings decode > array binary");
			// Decodes the binary settings on a worker job with BinaryDecodeSetting; the coroutine
			// polls until the job ends.
			sysThreadManager.Job job = ArrayUtil.DecodeThread("gimmick_settings", setting_req.byteArray, BinaryDecodeSetting);
			if (job != null)
			{
				while (!job.isEnd)
				{
					yield return null;
				}
			}
			// On a decode error, the code shows an OK dialog whose handler pushes the "title"
			// scene, unless a system window already exists. It then logs the error and drops the
			// cached download so the next attempt fetches it again. After that the coroutine
			// yields forever, so m_Loaded is never set.
			if (!string.IsNullOrEmpty(job.error))
			{
				string error_text = "gimmick_settings param error > " + job.error;
				if (!appSystemWindow.HasInstance())
				{
					appSystemWindow.CreateErrorOk("load_ok", string.Empty, () =>
					{
						sysSceneManager.instance.PushScene("title");
					});
				}
				appDebugMenu.LogError(error_text);
				appAsset.downloader.RemoveDownloadCache(setting_req.name, false);
				while (true)
				{
					yield return null;
				}
			}
		}
		else
		{
			sysDebugMenu.LogGreen("gimmick_settings decode > json");
			// The JSON path runs in two stages: the text is first parsed into decode.obj on a job,
			// then DecodeSetting walks that parsed list.
			MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
			decode.text = setting_req.GetText();
			if (!string.IsNullOrEmpty(decode.text))
			{
				sysThreadManager.Job job = MiniJSONUtil.DecodeThread("gimmick_settings", decode);
				if (job != null)
				{
					while (!job.isEnd)
					{
						yield return null;
					}
				}
			}
			else
			{
				// Empty text means the asset did not load; the coroutine stalls here forever,
				// without the dialog or the cache removal used by the binary path.
				appDebugMenu.LogError("ファイルロードに失敗 > " + setting_req.name);
				while (true)
				{
					yield return null;
				}
			}
			// When a thread manager exists, the table is filled on a worker job; otherwise
			// DecodeSetting runs directly on the coroutine's thread.
			if (sysThreadManager.HasInstance())
			{
				sysThreadManager.Job job = sysThreadManager.instance.AddJob("gimmick_settings decode", Thread_DecodeSetting, decode);
				if (job != null)
				{
					while (!job.isEnd)
					{
						yield return null;
					}
					if (!string.IsNullOrEmpty(job.error))
					{
						appDebugMenu.LogError("gimmick settings param error > " + job.error);
						while (true)
						{
							yield return null;
						}
					}
				}
			}
			else
			{
				string error = DecodeSetting((IList)decode.obj);
				if (!string.IsNullOrEmpty(error))
				{
					appDebugMenu.LogError("gimmick settings error > " + error);
					while (true)
					{
						yield return null;
					}
				}
			}
			// Releases the source text once decoding is finished; only the parsed objects were
			// needed.
			decode.text = null;
		}

		// ギミックパラメータ読み込み
		if (param_req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN)
		{
			sysDebugMenu.LogGreen("gimmicks decode > array binary");
			// The parameter asset goes through the same binary and JSON branches as the settings.
			// BinaryDecodeParam does not clear the table, so it adds to the entries created from
			// the settings.
			sysThreadManager.Job job = ArrayUtil.DecodeThread("gimmicks", param_req.byteArray, BinaryDecodeParam);
			if (job != null)
			{
				while (!job.isEnd)
				{
					yield return null;
				}
			}
			if (!string.IsNullOrEmpty(job.error))
			{
				string error_text = "gimmicks param error > " + job.error;
				if (!appSystemWindow.HasInstance())
				{
					appSystemWindow.CreateErrorOk("load_ok", string.Empty, () =>
					{
						sysSceneManager.instance.PushScene("title");
					});
				}
				appDebugMenu.LogError(error_text);
				appAsset.downloader.RemoveDownloadCache(param_req.name, false);
				while (true)
				{
					yield return null;
				}
			}
		}
		else
		{
			sysDebugMenu.LogGreen("gimmicks decode > json");
			MiniJSONUtil.ThreadObject decode = new MiniJSONUtil.ThreadObject();
			decode.text = param_req.GetText();
			if (!string.IsNullOrEmpty(decode.text))
			{
				sysThreadManager.Job job = MiniJSONUtil.DecodeThread("gimmicks", decode);
				if (job != null)
				{
					while (!job.isEnd)
					{
						yield return null;
					}
				}
			}
			else
			{
				appDebugMenu.LogError("ファイルロードに失敗 > " + param_req.name);
				while (true)
				{
					yield return null;
				}
			}
			if (sysThreadManager.HasInstance())
			{
				sysThreadManager.Job job = sysThreadManager.instance.AddJob("gimmicks decode", Thread_DecodeParam, decode);
				if (job != null)
				{
					while (!job.isEnd)
					{
						yield return null;
					}
					if (!string.IsNullOrEmpty(job.error))
					{
						appDebugMenu.LogError("gimmick params error > " + job.error);
						while (true)
						{
							yield return null;
						}
					}
				}
			}
			else
			{
				string error = DecodeParam((IList)decode.obj);
				if (!string.IsNullOrEmpty(error))
				{
					appDebugMenu.LogError("gimmick params error > " + error);
					while (true)
					{
						yield return null;
					}
				}
			}
			decode.text = null;
		}
		// Forces a collection only in safe mode, after the large decode buffers have been dropped.
		if (appPlayerPrefs.GetSafeMode())
		{
			System.GC.Collect();
		}

		// The asset requests are released only after both decodes have finished with their bytes
		// and text.
		param_req.Unload();
		setting_req.Unload();

		// Reached only when neither decode failed, because every failure branch above yields
		// forever.
		m_Loaded = true;
	}
	
	//==============================================================================
	// 取得する
	//==============================================================================
	public static int GetDataNum()
	{
		// The null check never fires, since m_Datas is assigned once at startup; the result is
		// simply the table size.
		return m_Datas != null ? m_Datas.Count : 0;
	}
	public static Data GetData(long gimmickId)
	{
		Data data = null;
		// Converts the numeric id to the same decimal-text form used as the table key.
		if (m_Datas.TryGetValue(gimmickId.ToString(), out data))
		{
			return data;
		}
		return null;
	}
	public static Data GetData(string gimmickId)
	{
		Data data = null;
		if (m_Datas.TryGetValue(gimmickId, out data))
		{
			return data;
		}
		return null;
	}
	public static Data[] GetDatas()
	{
		return m_Datas.Values.ToArray();
	}
	public static string[] GetIds()
	{
		// Enumerates the table's values, so the order matches GetNames and GetDatas for an
		// unchanged table.
		return m_Datas.Values.Select(p => p.GetId()).ToArray();
	}
	public static string[] GetNames()
	{
		return m_Datas.Values.Select(p => p.GetName()).ToArray();
	}
	/// <summary>
	/// Replaces each id that parses as a long with a category path such as "正規ギミック/壁以外/闇/2012345";
	/// ids that do not parse are left as they are.
	/// </summary>
	public static string[] GetIdsEx()
	{
		string[] ids = GetIds();
		for (int i = 0; i < ids.Length; i++)
		{
			long id = 0;
			if (long.TryParse(ids[i], out id))
			{
				ids[i] = GetPathFromId(id, null);
			}
		}
		return ids;
	}
	public static string[] GetNamesEx()
	{
		// GetIds and GetNames enumerate the same table in the same order, so names[i] belongs to
		// ids[i], and each path ends in the display name instead of the number.
		string[] ids = GetIds();
		string[] names = GetNames();
		for (int i = 0; i < ids.Length; i++)
		{
			long id = 0;
			if (long.TryParse(ids[i], out id))
			{
				ids[i] = GetPathFromId(id, names[i]);
			}
		}
		return ids;
	}

	/// <summary>
	/// Splits the decimal id into fields. The millions digit selects the second path segment, the
	/// units digit the third, and the four digits from the hundreds to the hundred-thousands place
	/// select the first. Example: 2012345 gives lv 2, elm 5, wall 4 and category (12345 − 40 − 5) /
	/// 100 = 123, producing "正規ギミック/壁以外/闇/2012345". For 1900013, category = (900013 − 10 − 3) / 100
	/// = 9000, which selects "デバッグ用".
	/// </summary>
	public static string GetPathFromId(long n, string name)
	{
		long lv = ((n % 10000000) / 1000000);	// LV
		long elm = (n % 10);	// 属性
		// The tens digit; it is computed only so it can be subtracted when deriving category.
		long wall = ((n % 100) - elm) / 10;
		long category = ((n % 1000000) - (wall * 10) - elm) / 100;
		string path = string.Empty;
		if (category >= 9000)
		{
			path += "デバッグ用";
		}
		else if(category >= 8000)
		{
			path += "その他";
		}
		else
		{
			path += "正規ギミック";
		}
		if (lv == 1)
		{
			path += "/壁系";
		}
		else if (lv == 2)
		{
			path += "/壁以外";
		}
		else
		{
			path += "/未分類";
		}
		if (elm == 1)
		{
			path += "/火";
		}
		else if (elm == 2)
		{
			path += "/水";
		}
		else if (elm == 3)
		{
			path += "/木";
		}
		else if (elm == 4)
		{
			path += "/光";
		}
		else if (elm == 5)
		{
			path += "/闇";
		}
		else
		{
			path += "/無";
		}
		// The last segment is the display name when one is given, otherwise the id itself;
		// GetIdFromPath recovers the id only in the second case.
		path += "/" + (string.IsNullOrEmpty(name) ? n.ToString() : name);
		return path;
	}

	/// <summary>
	/// Returns an empty string for text that is not a whole number, instead of building a path.
	/// </summary>
	public static string GetPathFromId(string str)
	{
		long n = 0;
		if (long.TryParse(str, out n))
		{
			return GetPathFromId(n, null);
		}
		return string.Empty;
	}

	/// <summary>
	/// Takes the last path segment without its extension: "a/b/2012345.txt" gives 2012345. It
	/// returns 0 when that segment is not numeric, for example when the path ends in a display
	/// name.
	/// </summary>
	public static long GetIdFromPath(string path)
	{
		string id_ext = Path.GetFileNameWithoutExtension(path);
		long id = 0;
		if (long.TryParse(id_ext, out id))
		{
			return id;
		}
		return 0;
	}

	//==============================================================================
	// ロード処理（スレッド）
	//==============================================================================
	static void Thread_DecodeSetting(sysThreadManager.Job job)
	{
		// Job entry point used by Load; the parse result in decode.obj must be a list of objects,
		// and any error string from DecodeSetting goes back to Load through job.error.
		MiniJSONUtil.ThreadObject decode = job.work as MiniJSONUtil.ThreadObject;
		if (decode == null)
		{
			return;
		}
		job.error = DecodeSetting((IList)decode.obj);
		if (!string.IsNullOrEmpty(job.error))
		{
			return;
		}
	}
	static void Thread_DecodeParam(sysThreadManager.Job job)
	{
		// Same role as Thread_DecodeSetting, for the parameter list.
		MiniJSONUtil.ThreadObject decode = job.work as MiniJSONUtil.ThreadObject;
		if (decode == null)
		{
			return;
		}
		job.error = DecodeParam((IList)decode.obj);
		if (!string.IsNullOrEmpty(job.error))
		{
			return;
		}
	}
	//==============================================================================
	// コード読み書き
	//==============================================================================
	public static void				EncodeParam(string path)
	{
		// Writes every table entry as one element of a JSON array, indented; DecodeParam reads
		// this shape back.
		IList json = new List<object>();
		foreach (KeyValuePair<string, Data> pair in m_Datas)
		{
			json.Add(pair.Value.Encode());
		}
		sysFileUtil.Write(path, MiniJSONUtil.Print(json, true));
	}
	/// <summary>
	/// Merges a JSON array into the table without clearing it. It fails only when the list is null
	/// or empty; empty elements are skipped, and an entry whose Decode returns false is removed,
	/// even if settings had created it earlier.
	/// </summary>
	public static string			DecodeParam(IList json)
	{
		if (json == null || json.Count == 0)
		{
			return "decode param error!";
		}

		for (int i = 0; i < json.Count; i++)
		{
			IDictionary json_param = (IDictionary)json[i];
			if (json_param == null || json_param.Count == 0)
			{
				continue;
			}
			long gimmick_id = MiniJSONUtil.GetSafeLong(json_param, "id");
			string key = gimmick_id.ToString();
			Data data = GetData(key);
			if (data == null)
			{
				// A new entry's index is the table size at the moment it is created.
				data = new Data(m_Datas.Count, key);
				m_Datas.Add(key, data);
			}
			if (!data.Decode(json_param))
			{
				m_Datas.Remove(key);
			}
		}
		return null;
	}
	//==========================================================================
	public static byte[]			BinaryEncodeParam(byte[] byteArray)
	{
		StreamReader sr = new StreamReader(new MemoryStream(byteArray), Encoding.UTF8);
		string text	= sr.ReadToEnd();
		sr.Close();

		IList json = MiniJSONUtil.CreateList(text);

		m_Datas.Clear();
		if (!string.IsNullOrEmpty(DecodeParam(json)))
		{
			return null;
		}
		if (m_Datas.Count == 0)
		{
			return null;
		}

		ArrayUtil.Writer writer = new ArrayUtil.Writer();
		writer.Begin(VERSION, 1024);
		// Layout after the versioned header: an Int32 entry count, then per entry an Int64 id, an
		// Int32 category, and the Data's own binary fields. BinaryDecodeParam reads these in the
		// same order.
		writer.WriteInt32(m_Datas.Count);
		foreach (KeyValuePair<string, Data> pair in m_Datas)
		{
			Data data = pair.Value;
			writer.WriteInt64(data.GetIdToLong());
			writer.WriteInt32(data.GetCategory());	// ギミック種別（ギミックタイプ）:ソート用
			data.BinaryEncode(writer);
		}
		byteArray = writer.End();
		return byteArray;
		
	}
	/// <summary>
	/// Returns null on success or an error string, never throwing: a null array, a header that does
	/// not match VERSION, or any exception while reading becomes a message.
	/// </summary>
	public static string			BinaryDecodeParam(byte[] byteArray)
	{
		if (byteArray == null)
		{
			return "decode error! > byte empty";
		}

		ArrayUtil.Reader reader = new ArrayUtil.Reader();
		if (!reader.Begin(VERSION, byteArray))
		{
			return "decode error! > unknown tag";
		}

		string error = null;
		try
		{
			int n = reader.ReadInt32();
			for (int i = 0; i < n; i++)
			{
				long id = reader.ReadInt64();
				// Consumes the Int32 category written after each id so that the stream stays
				// aligned for BinaryDecode.
				int lv	= reader.ReadInt32();
				string key = id.ToString();
				// Adds to an entry the settings already created instead of replacing it.
				Data data = GetData(id);
				if (data == null)
				{
					data = new Data(m_Datas.Count, key);
					m_Datas.Add(key, data);
				}
				data.BinaryDecode(reader);
			}
		}
		catch (Exception e)
		{
			error = "decode error! > " + e.ToString();
		}

		// Runs whether or not reading failed, because the exception is caught above.
		reader.End();

		return error;
	}
	
	//==========================================================================
	/// <summary>
	/// ギミックセッティング
	/// </summary>
	public static void				EncodeSetting(string path)
	{
		IList json = new List<object>();
		foreach (KeyValuePair<string, Data> pair in m_Datas)
		{
			json.Add(pair.Value.EncodeSetting());
		}
		sysFileUtil.Write(path, MiniJSONUtil.Print(json, true));
	}
	/// <summary>
	/// Same merge rules as DecodeParam, but fills each entry's settings part through DecodeSetting.
	/// </summary>
	public static string			DecodeSetting(IList json)
	{
		if (json == null || json.Count == 0)
		{
			return "decode setting error!";
		}

		for (int i = 0; i < json.Count; i++)
		{
			IDictionary json_param = (IDictionary)json[i];
			if (json_param == null || json_param.Count == 0)
			{
				continue;
			}
			long gimmick_id = MiniJSONUtil.GetSafeLong(json_param, "id");
			string key = gimmick_id.ToString();
			Data data = GetData(key);
			if (data == null)
			{
				data = new Data(m_Datas.Count, key);
				m_Datas.Add(key, data);
			}
			if (!data.DecodeSetting(json_param))
			{
				m_Datas.Remove(key);
			}
		}
		return null;
	}
	//==========================================================================
	public static byte[]			BinaryEncodeSetting(byte[] byteArray)
	{
		StreamReader sr = new StreamReader(new MemoryStream(byteArray), Encoding.UTF8);
		string text	= sr.ReadToEnd();
		sr.Close();

		IList json = MiniJSONUtil.CreateList(text);

		if (!string.IsNullOrEmpty(DecodeSetting(json)))
		{
			return null;
		}
		if (m_Datas.Count == 0)
		{
			return null;
		}

		ArrayUtil.Writer writer = new ArrayUtil.Writer();
		writer.Begin(VERSION, 1024);
		writer.WriteInt32(m_Datas.Count);
		foreach (KeyValuePair<string, Data> pair in m_Datas)
		{
			Data data = pair.Value;
			writer.WriteInt64(data.GetIdToLong());
			writer.WriteInt32(data.GetCategory());	// ギミック種別（ギミックタイプ）:ソート用
			data.BinaryEncodeSetting(writer);
		}
		byteArray = writer.End();
		return byteArray;
		
	}
	public static string			BinaryDecodeSetting(byte[] byteArray)
	{
		if (byteArray == null)
		{
			return "decode error! > byte empty";
		}

		ArrayUtil.Reader reader = new ArrayUtil.Reader();
		if (!reader.Begin(VERSION, byteArray))
		{
			return "decode error! > unknown tag";
		}

		string error = null;
		try
		{
			int n = reader.ReadInt32();
			// Clearing here, after the count is read, makes the settings blob the starting point
			// of the table; Load depends on this running before the parameters are merged in.
			m_Datas.Clear();
			for (int i = 0; i < n; i++)
			{
				long id = reader.ReadInt64();
				// Consumes the category field so that each entry's settings start at the right
				// offset.
				int lv	= reader.ReadInt32();
				string key = id.ToString();
				Data data = GetData(id);
				if (data == null)
				{
					data = new Data(m_Datas.Count, key);
					m_Datas.Add(key, data);
				}
				data.BinaryDecodeSetting(reader);
			}
		}
		catch (Exception e)
		{
			error = "decode error! > " + e.ToString();
		}

		reader.End();

		return error;
	}
}

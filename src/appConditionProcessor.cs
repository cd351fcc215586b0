/*
 * Keeps chance-based condition entries grouped by an integer category, rolls them against the
 * element's random source, and returns which condition parameters to apply now or on damage.
 * Entries arrive through Add from JSON rows: a row with a numeric "prob" starts a new entry, and a
 * row whose "prob" is a string appends to the latest entry of that category. Encode writes entries
 * back in that same shape. Update, UpdateImmidiate or UpdateDamage build a Result, and its own
 * UpdateImmidiate and UpdateDamage methods add each collected ParamInfo to the owner, the enemy or
 * the team. BinaryEncode and BinaryDecode store the same dictionary in a compact byte form.
 */
using System;

using System.Collections;
using System.Collections.Generic;

//--------------------------------------------------------------------------------------------------
/**
*    @class    appConditionProcessor
    @brief    文字列テーブルからの変換
*/
//--------------------------------------------------------------------------------------------------
public class appConditionProcessor
{
	/// <summary>
	/// Decides which list of Result a fired parameter lands in: IMMIDIATE entries go to
	/// listImmidiate, DAMAGE entries go to list.
	/// </summary>
	public enum Timing
	{
		IMMIDIATE,	//!< 即時

		DAMAGE,		//!< ダメージ時
	}

	/// <summary>
	/// Decides who receives the condition when a Result is applied; ENEMY is only acted on by the
	/// damage path.
	/// </summary>
	public enum Target
	{
		SELF,	//!< 自身

		ENEMY,	//!< 相手

		TEAM	//!< 味方

	}

	/// <summary>
	/// Adds timing and target to the base condition parameters. Every Encode and Decode pair
	/// handles them after the base fields, so both sides must keep the same order.
	/// </summary>
	public class ParamInfo : appCondition.ParamInfo
	{
		public appConditionProcessor.Timing	timing;		// 条件発生のタイミング
		
		public appConditionProcessor.Target target;		// 適応対象

		public override IDictionary Encode()
		{
			var result = base.Encode();
			if(result != null)
			{
				// Stored as plain ints so Decode can cast them straight back to the enums; if the
				// base returns null, nothing is added and null is passed on.
				result.Add("timing", (int)this.timing);
				result.Add("target", (int)this.target);
			}
			return result;
		}

		public ParamInfo() {}

		public ParamInfo(IDictionary json) : base(json)
		{

		}
		
		public ParamInfo(sysJson json) : base(json)
		{
			
		}

		public override void Decode(IDictionary json)
		{
			base.Decode(json);

			this.timing = (appConditionProcessor.Timing)MiniJSONUtil.GetSafeInt(json, "timing");

			this.target = (appConditionProcessor.Target)MiniJSONUtil.GetSafeInt(json, "target");
		}

		public override void Decode(sysJson json)
		{
			base.Decode(json);
			
			this.timing = (appConditionProcessor.Timing)json.GetFieldInt("timing");
			
			this.target = (appConditionProcessor.Target)json.GetFieldInt("target");
		}

		public override void BinaryEncode(ArrayUtil.Writer writer)
		{
			base.BinaryEncode(writer);
			// Each enum is written as one byte after the base fields, and BinaryDecode reads them
			// back in the same order.
			writer.WriteByte((int)this.timing);
			writer.WriteByte((int)this.target);
		}
		
		public override void BinaryDecode(ArrayUtil.Reader reader)
		{
			base.BinaryDecode(reader);
			this.timing = (appConditionProcessor.Timing)reader.ReadByte();
			this.target = (appConditionProcessor.Target)reader.ReadByte();
		}
	}
	
	public class Param
	{
		/// <summary>
		/// Held as a percentage because Add multiplies the source value by 100. A JSON prob of 0.3
		/// is stored as 30 and compared against a roll from 0 to 100.
		/// </summary>
		public float			prob;	//!< 発生確率(1.0f で100%)

		/// <summary>
		/// Conditions fired together when this entry wins its roll. The first element comes from
		/// the numeric-prob row and later ones come from following rows whose prob is a string.
		/// </summary>
		public ParamInfo[]		array;	//!< パラメータ群

		public Param() {}
	}
	
	/// <summary>
	/// Conditions chosen by one roll, split by timing. Either list stays null when nothing of that
	/// timing fired, and the two apply methods treat null as nothing to do.
	/// </summary>
	public class Result
	{
		public appObjectElement element;
		public ParamInfo[] list;			//!< ダメージ時
		public ParamInfo[] listImmidiate;	//!< 即時
		
		public Result() {}
		
		/// ダメージ時の処理
		public void UpdateDamage(appObject enemy)
		{
			// ダメージが発生していないため何もせず終了
			if(this.list == null) return;
			
			// Each entry is routed by target: SELF goes to the item's owner, ENEMY goes to the
			// given object only when it is a character, and TEAM goes to every player object of
			// the element's team. The element is passed as the condition's source in each case.
			for(int i = 0;i < this.list.Length;i++)
			{
				if(this.list[i].target == appConditionProcessor.Target.SELF)
				{
					appObject owner = this.element.GetOwner();
					if(owner != null)
					{
						// アイテム所持者に対して新条件を付与
						owner.condition.Add(this.element, this.list[i]);
					}
				}
				else if(this.list[i].target == appConditionProcessor.Target.ENEMY)
				{
					if(enemy.isChara)
					{
						// CHARA 系の時
						// 対象者に対して新条件を付与
						enemy.condition.Add(this.element, this.list[i]);
					}
				}
				else if(this.list[i].target == appConditionProcessor.Target.TEAM)
				{
					appTeam team = this.element.GetTeam();
					if(team != null)
					{
						// CHARAのみが登録されている
						team.CallPlayerObject((o) => {
							o.condition.Add(this.element, this.list[i]);
						});
					}
				}
			}
		}
		
		/// 即時発生の処理
		public void UpdateImmidiate()
		{
			// 発動者がいないため処理しない
			if(this.listImmidiate == null || !this.element.hasOwner) return;
			
			// Only SELF and TEAM are handled here, so entries targeting ENEMY are not applied on
			// this path. Unlike UpdateDamage, SELF passes appCondition.SENDER_ITEM as the source
			// instead of the element.
			for(int i = 0;i < this.listImmidiate.Length;i++)
			{
				if(this.listImmidiate[i].target == appConditionProcessor.Target.SELF)
				{
					// 自身
					appObject sender = this.element.GetOwner();
					
					// 特殊処理（遅延で効果を与えたい場合がある為）
					sender.condition.Add(appCondition.SENDER_ITEM, this.listImmidiate[i]);
				}
				else if(this.listImmidiate[i].target == appConditionProcessor.Target.TEAM)
				{
					// 所属チーム
					appTeam team = this.element.GetTeam();
					if(team != null)
					{
						// CHARAのみが登録されている
						team.CallPlayerObject((o) => {
							o.condition.Add(this.element, this.listImmidiate[i]);
						});
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Maps a category key to its entries in insertion order. Order matters because the roll
	/// methods stop at the first winning entry, and string-prob rows attach to the last entry.
	/// </summary>
	private Dictionary<int, List<Param>> m_Dict = new Dictionary<int, List<Param>>();
	
	// 初期化
	public appConditionProcessor()
	{
		
	}
	
	// 登録をクリア
	public void Clear()
	{
		// Drops every category. BinaryDecode needs this beforehand because it adds keys with
		// Dictionary.Add, which throws on a key already present.
		this.m_Dict.Clear();
	}
	
	// 確率で条件発動を決定
	public Result Update(appObjectElement element)
	{
		// 登録状態を探して発動
		if(this.m_Dict.Count == 0) return null;
		
		// Stays null until some entry fires, so callers get null both for an empty dictionary and
		// for a pass where every roll failed.
		Result result = null;
		
		foreach(KeyValuePair<int, List<Param>> pair in m_Dict)
		{
			List<Param> list = pair.Value;
			if(list != null)
			{
				// Each entry draws its own roll. With prob 30, a roll of 42.5 skips the entry and
				// the next one rolls, while a roll of 12 fires it.
				foreach(var p in list)
				{
					// 発生確率判定
					if(p.prob >= element.Random.Range(0.0f, 100.0f))
					{
						if(result == null)
						{
							result = new Result();
							result.element = element;
						}
						
						// 発生
						for(int i = 0;i < p.array.Length;i++)
						{
							// Both timings are collected here. Each array grows by one per match,
							// so its order follows p.array and the category order.
							if(p.array[i].timing == appConditionProcessor.Timing.DAMAGE)
							{
								if(result.list == null)
								{
									result.list = new ParamInfo[1];
								}
								else
								{
									Array.Resize(ref result.list, result.list.Length + 1);
								}
								
								result.list[result.list.Length - 1] = p.array[i];
							}
							else if(p.array[i].timing == appConditionProcessor.Timing.IMMIDIATE)
							{
								if(result.listImmidiate == null)
								{
									result.listImmidiate = new ParamInfo[1];
								}
								else
								{
									Array.Resize(ref result.listImmidiate, result.listImmidiate.Length + 1);
								}
								
								result.listImmidiate[result.listImmidiate.Length - 1] = p.array[i];
							}
						}

						// At most one entry per category fires per call: the first winner ends
						// that category's loop, and later categories still roll.
						break;
					}
				}
			}
		}
		
		return result;
	}
	
	// 確率で条件発動を決定（on_initで使うもの）
	public Result UpdateImmidiate(appObjectElement element)
	{
		// 登録状態を探して発動
		if(this.m_Dict.Count == 0) return null;
		
		// Uses the same roll and per-category break as Update but keeps only IMMIDIATE parameters.
		// An entry that fires with none still yields a non-null Result with null lists, and it
		// still stops its category.
		Result result = null;
		
		foreach(KeyValuePair<int, List<Param>> pair in m_Dict)
		{
			List<Param> list = pair.Value;
			if(list != null)
			{
				foreach(var p in list)
				{
					// 発生確率判定
					if(p.prob >= element.Random.Range(0.0f, 100.0f))
					{
						if(result == null)
						{
							result = new Result();
							result.element = element;
						}
						
						// 発生
						for(int i = 0;i < p.array.Length;i++)
						{
							if(p.array[i].timing == appConditionProcessor.Timing.IMMIDIATE)
							{
								if(result.listImmidiate == null)
								{
									result.listImmidiate = new ParamInfo[1];
								}
								else
								{
									Array.Resize(ref result.listImmidiate, result.listImmidiate.Length + 1);
								}
								
								result.listImmidiate[result.listImmidiate.Length - 1] = p.array[i];
							}
						}
						
						break;
					}
				}
			}
		}
		
		return result;
	}
	
	// 確率で条件発動を決定（ダメージ）
	public Result UpdateDamage(appObjectElement element)
	{
		// 登録状態を探して発動
		if(this.m_Dict.Count == 0) return null;
		
		// Mirrors UpdateImmidiate for DAMAGE parameters only, with the same first-winner rule per
		// category.
		Result result = null;
		
		foreach(KeyValuePair<int, List<Param>> pair in m_Dict)
		{
			List<Param> list = pair.Value;
			if(list != null)
			{
				foreach(var p in list)
				{
					// 発生確率判定
					if(p.prob >= element.Random.Range(0.0f, 100.0f))
					{
						if(result == null)
						{
							result = new Result();
							result.element = element;
						}
						
						// 発生
						for(int i = 0;i < p.array.Length;i++)
						{
							if(p.array[i].timing == appConditionProcessor.Timing.DAMAGE)
							{
								if(result.list == null)
								{
									result.list = new ParamInfo[1];
								}
								else
								{
									Array.Resize(ref result.list, result.list.Length + 1);
								}
								
								result.list[result.list.Length - 1] = p.array[i];
							}
						}
						
						break;
					}
				}
			}
		}
		
		return result;
	}
	
	public void Add(IDictionary json)
	{
		// JSON dictionaries go through Decode, which applies the same row rules as the sysJson
		// overload below.
		this.Decode(json);
	}
	
	public void Add(sysJson json)
	{
		var f = json.GetField("prob");
		// Rows without prob are ignored entirely, before any category list is created.
		if(f == null) return;

		List<Param> list = null;
		
		int cat = json.GetFieldInt("cat");
		// The category list is created before the string check, so a rejected continuation row
		// still leaves an empty list for its category.
		if(!m_Dict.TryGetValue(cat, out list))
		{
			list = new List<Param>();
			m_Dict.Add(cat, list);
		}
		
		// A string prob, which Encode writes as "+", marks a continuation row. Its parameters join
		// the last entry of this category and share that entry's roll; with no earlier entry, the
		// row is dropped.
		if(f.isString)
		{
			// 文字列の場合は全て ParamInfo で登録する
			
			// 追加できるわけじゃないときはABORT
			if(list.Count == 0)
			{
				return;
			}
			
			Param p = list[list.Count - 1];
			
			// 配列被りを避けるため性質上なくなることがないので 0 のチェックはしない
			
			Array.Resize(ref p.array, p.array.Length + 1);
			p.array[p.array.Length - 1] = new ParamInfo(json);
		}
		else
		{
			Param p = new Param();
			// For example, a row with prob 0.5 and cat 3 becomes a new entry in category 3 with a
			// stored prob of 50.
			p.prob = f.f * 100.0f;
			p.array = new ParamInfo[1];
			p.array[0] = new ParamInfo(json);
			
			list.Add(p);
		}
	}
	
	/// <summary>
	/// Adds one entry directly. prob uses the same 0-to-1 scale as JSON rows and is stored
	/// multiplied by 100.
	/// </summary>
	public void Add(int category, float prob, ParamInfo paramInfo)
	{
		List<Param> list = null;
		if(!m_Dict.TryGetValue(category, out list))
		{
			list = new List<Param>();
			m_Dict.Add(category, list);
		}
		
		Param p = new Param();
		p.prob = prob * 100.0f;
		p.array = new ParamInfo[1];
		p.array[0] = paramInfo;
		
		list.Add(p);
	}

	/// <summary>
	/// Produces one dictionary per ParamInfo, each tagged with name and cat. The first parameter of
	/// an entry carries prob divided back to the 0-to-1 scale, and the rest carry "+" so Decode
	/// re-attaches them to that entry. An entry stored as 25 with two parameters becomes rows with
	/// prob 0.25 and "+".
	/// </summary>
	public IList Encode(string name)
	{
		var result = (IList)MiniJSONUtil.CreateList();

		foreach(KeyValuePair<int, List<Param>> pair in m_Dict)
		{
			List<Param> list = pair.Value;
			for(int i = 0;i < list.Count;i++)
			{
				var p = list[i];

				// Param
				var paramInfo = p.array[0];
				IDictionary dict = MiniJSONUtil.CreateDictionary();
				dict.Add("name", name);
				dict.Add("cat", (int)pair.Key);
				dict.Add("prob", p.prob / 100.0f);
				var encodeParam = paramInfo.Encode();
				if(encodeParam != null) MiniJSONUtil.Merge(dict, encodeParam);

				result.Add(dict);

				// 次以降を配列化
				for(int idx = 1;idx < p.array.Length;idx++)
				{
					paramInfo = p.array[idx];
					IDictionary subDict = MiniJSONUtil.CreateDictionary();
					subDict.Add("name", name);
					subDict.Add("cat", (int)pair.Key);
					subDict.Add("prob", "+");
					var encodeSubParam = paramInfo.Encode();
					if(encodeSubParam != null) MiniJSONUtil.Merge(subDict, encodeSubParam);

					result.Add(subDict);
				}
			}
		}

		return result;
	}
	
	private void Decode(IDictionary json)
	{
		if(!json.Contains("prob")) return;

		List<Param> list = null;
		
		int cat = MiniJSONUtil.GetSafeInt(json, "cat");
		if(!m_Dict.TryGetValue(cat, out list))
		{
			list = new List<Param>();
			m_Dict.Add(cat, list);
		}
		
		var f = json["prob"];
		// Checked by runtime type because a continuation row carries a string here instead of a
		// number.
		if(f.GetType() == typeof(string))
		{
			// 文字列の場合は全て ParamInfo で登録する

			// 追加できるわけじゃないときはABORT
			if(list.Count == 0)
			{
				return;
			}
			
			Param p = list[list.Count - 1];

			// 配列被りを避けるため性質上なくなることがないので 0 のチェックはしない
			
			Array.Resize(ref p.array, p.array.Length + 1);
			p.array[p.array.Length - 1] = new ParamInfo(json);
		}
		else
		{
			Param p = new Param();
			p.prob = MiniJSONUtil.GetSafeFloat(json, "prob") * 100.0f;
			p.array = new ParamInfo[1];
			p.array[0] = new ParamInfo(json);
			
			list.Add(p);
		}
	}
	
	/// <summary>
	/// Layout: one byte for the category count, then for each category an Int16 key and a byte for
	/// the entry count. Each entry then has its stored percentage as a Single, a byte for the
	/// parameter count, and each ParamInfo's own bytes. Counts go through WriteByte, so the layout
	/// expects each one to fit in a byte.
	/// </summary>
	public void BinaryEncode(ArrayUtil.Writer writer)
	{
		if(this.m_Dict.Count > 0)
		{
			writer.WriteByte(this.m_Dict.Count);
			
			Dictionary<int, List<Param>>.Enumerator enumerator = this.m_Dict.GetEnumerator();
			while(enumerator.MoveNext())
			{
				// Key
				int key = enumerator.Current.Key;
				
				// Value
				List<Param> list = enumerator.Current.Value;
				
				writer.WriteInt16(key);
				writer.WriteByte(list.Count);
				for(int i = 0;i < list.Count;i++)
				{
					Param param = list[i];
					// Written as the stored percentage, unlike Encode which divides by 100, so
					// BinaryDecode reads it back without scaling.
					writer.WriteSingle(param.prob);

					writer.WriteByte(param.array.Length);
					for(int j = 0;j < param.array.Length;j++)
					{
						param.array[j].BinaryEncode(writer);
					}
				}
			}
		}
		else
		{
			// An empty processor still writes a zero count, so the reader consumes exactly one
			// byte.
			writer.WriteByte(0);
		}
	}
	
	/// <summary>
	/// Reads the layout written by BinaryEncode and adds to whatever the dictionary already holds.
	/// Call Clear first when reusing a processor, because a repeated key makes Dictionary.Add
	/// throw.
	/// </summary>
	public void BinaryDecode(ArrayUtil.Reader reader)
	{
		int listNum = reader.ReadByte();
		if(listNum > 0)
		{
			for(int i = 0;i < listNum;i++)
			{
				// Key 
				int key = reader.ReadInt16();
				
				// List
				int paramNum = reader.ReadByte();
				List<Param> paramList = new List<Param>();
				for(int n = 0;n < paramNum;n++)
				{
					Param param = new Param();
					param.prob = reader.ReadSingle();
					
					int numInfo = reader.ReadByte();
					param.array = new ParamInfo[numInfo];
					for(int j = 0;j < numInfo;j++)
					{
						// Built with the parameterless constructor, then filled with the base
						// fields and the two enum bytes from the stream.
						param.array[j] = new ParamInfo();
						param.array[j].BinaryDecode(reader);
					}

					paramList.Add(param);
				}
				
				this.m_Dict.Add(key, paramList);
			}
		}
	}
}

/*
 * Holds the stage master data in one static dictionary keyed by the stage id as a decimal string.
 * Each Data entry owns its stage fields and an array of QuestData that point back to it. Load
 * fetches "params/stages" and fills the dictionary either from the tagged array binary through
 * BinaryDecode or from JSON text through Decode, and only then sets the loaded flag. Each type has
 * a JSON pair (Encode/Decode) and a binary pair (BinaryEncode/BinaryDecode); the binary pair
 * carries no field names, so writer and reader must visit the same fields in the same order and
 * widths. The static BinaryEncode builds that binary by first decoding JSON bytes into the shared
 * dictionary, which the lookup methods then scan or index.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// ステージデータ
/// </summary>
public static class appStageParam
{
	/// <summary>
	/// Version tag handed to Writer.Begin when the binary is built and to Reader.Begin when it is
	/// read; when Reader.Begin rejects the data, the static BinaryDecode returns its "unknown tag"
	/// error before touching the dictionary.
	/// </summary>
	private const string VERSION = "1.0.0.0";

	/// <summary>
	/// Weighted item entry that quests use for their hladd items, no-continue items and drop items;
	/// in the binary form weight is Int32, itemType one byte and itemId Int64.
	/// </summary>
	public class Item
	{
		public int weight;
		public appCommonParam.ItemType itemType;
		public long itemId;
	}

	/// <summary>
	/// Stage reward. JSON and binary both carry itemId as a 64-bit value and cast it to uint on
	/// decode; the binary form keeps itemType in one byte and cnt as Int16, so cnt round-trips
	/// through binary only within -32768..32767.
	/// </summary>
	public class Reward
	{
		public appCommonParam.ItemType itemType;
		public uint itemId;
		public int cnt;
	}
	/// <summary>
	/// Per-stage weather entry; the binary form stores patternId as Int16, typeId as Int32 and
	/// reportId as one byte.
	/// </summary>
	public class Weather
	{
		public appCommonParam.WeatherPatternId patternId;
		public int typeId;
		public appCommonParam.WeatherReportId reportId;
	}

	/// <summary>
	/// One stage record. The constructor fixes only the category, index and key, and every other
	/// field keeps its default until Decode or BinaryDecode fills it. Array fields are assigned
	/// only when their source holds at least one element, so after decoding each is either null or
	/// non-empty.
	/// </summary>
	public class Data : appParamData
	{
		protected appCommonParam.StageCategory m_Category;
		protected appCommonParam.StageType m_Type;    // ステージ環境
		protected appCommonParam.AttrType[] m_Attrs;  // ステージ属性
		protected appStageParam.Reward[] m_Rewards;   // 報酬情報
		/// <summary>
		/// Only the first element is examined by IsHavePreClearStage, and the JSON form narrows
		/// each value to int.
		/// </summary>
		protected long[] m_OpenConditions;            // 解放条件
		protected long m_BannerId;
		protected int m_BannerPri;                    // バナー優先度
		protected appStageParam.Weather[] m_Weathers;
		protected long[] m_CharaIds;                  // キャラID
		protected long m_TicketId;                    // 使用チケットID
		protected long[] m_BossIds;                   // ボスID
		protected string m_BgmKey = string.Empty;																// BGMキー
		/// <summary>
		/// Built by Decode/BinaryDecode with this Data as parent and the array position as each
		/// quest's registration index.
		/// </summary>
		protected appStageParam.QuestData[] m_Quests; // クエストデータ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="category">カテゴリ</param>
		/// <param name="index">登録Index</param>
		public Data(appCommonParam.StageCategory category, int index, string key)
			: base(index, key)
		{
			this.m_Category = category;
		}

		public appCommonParam.StageType GetType()
		{
			return this.m_Type;
		}

		public appCommonParam.AttrType GetMainAttr()
		{
			// Decoding never leaves a zero-length array, so a non-null m_Attrs has an element 0;
			// NONE comes back when no attributes were given.
			return this.m_Attrs != null ? this.m_Attrs[0] : appCommonParam.AttrType.NONE;
		}
		public appCommonParam.AttrType[] GetAttrs()
		{
			return this.m_Attrs;
		}

		public appCommonParam.StageCategory GetCategory()
		{
			return this.m_Category;
		}

		public string GetBgmKey()
		{
			return this.m_BgmKey;
		}

		public long[] GetOpenCondtions()
		{
			return this.m_OpenConditions;
		}
		public long[] GetCharaIds()
		{
			return this.m_CharaIds;
		}
		public long GetBannerId()
		{
			return this.m_BannerId;
		}
		public int GetBannerPriority()
		{
			return this.m_BannerPri;
		}
		public long GetTicketId()
		{
			return this.m_TicketId;
		}
		public long[] GetBossIds()
		{
			return this.m_BossIds;
		}

		/// <summary>
		/// 補足(開発用)
		/// </summary>
		public string comment { get; set; }

		public appMessageParam.MessageArray GetMessageArray()
		{
			// Messages are looked up under the STAGE category by this stage's id string;
			// GetMessageSet adds a set name such as "base" or "quests".
			return appMessageParam.GetMessageArray(appMessageParam.Category.STAGE, GetId());
		}
		public appMessageParam.MessageSet GetMessageSet(string setName)
		{
			return appMessageParam.GetMessageSet(appMessageParam.Category.STAGE, GetId(), setName);
		}

		public override string GetName()
		{
			// Takes "name" from the stage's "base" message set; with no such set the raw id string
			// is shown instead, e.g. "1001".
			appMessageParam.MessageSet message = this.GetMessageSet("base");
			if (message != null)
			{
				return message.GetString("name");
			}

			return GetId();
		}
		public override string GetDesc()
		{
			// Uses the same "base" set as GetName, but with no set the description is empty rather
			// than the id.
			appMessageParam.MessageSet message = this.GetMessageSet("base");
			if (message != null)
			{
				return message.GetString("desc");
			}

			return string.Empty;
		}

		/// <summary>
		/// 報酬数を返す.
		/// </summary>
		public int GetRewardNum()
		{
			if (this.m_Rewards != null) { return this.m_Rewards.Length; }
			return 0;
		}
		/// <summary>
		/// 指定番目の報酬を返す.
		/// </summary>
		public appStageParam.Reward GetReward(int num)
		{
			// Only the upper bound is checked: num at or past the length gives null, while a
			// negative num reaches the array indexer and throws IndexOutOfRangeException.
			if (this.m_Rewards != null && num < this.m_Rewards.Length) { return this.m_Rewards[num]; }
			return null;
		}
		/// <summary>
		/// 報酬を返す.
		/// </summary>
		public appStageParam.Reward[] GetRewards()
		{
			return this.m_Rewards;
		}

		/// <summary>
		/// 天気の数を返す．
		/// </summary>
		public int GetWeatherNum()
		{
			if (this.m_Weathers != null) { return this.m_Weathers.Length; }
			return 0;
		}

		/// <summary>
		/// 指定番目の天気を返す．
		/// </summary>
		public appStageParam.Weather GetWeather(int num)
		{
			// Same bounds rule as GetReward.
			if (this.m_Weathers != null && num < this.m_Weathers.Length) { return this.m_Weathers[num]; }
			return null;
		}

		/// <summary>
		/// 指定パターンの天気を返す．
		/// </summary>
		public appStageParam.Weather GetWeather(appCommonParam.WeatherPatternId patId)
		{
			// Linear search in array order; the first Weather whose patternId equals patId wins,
			// and null comes back when none match or the stage has no weathers.
			if (this.m_Weathers != null)
			{
				foreach (appStageParam.Weather weather in this.m_Weathers)
				{
					if (weather.patternId == patId) { return weather; }
				}
			}
			return null;
		}
		/// <summary>
		/// 天気を返す．
		/// </summary>
		public appStageParam.Weather[] GetWeathers()
		{
			return this.m_Weathers;
		}

		/// <summary>
		/// クエスト数を返す.
		/// </summary>
		public int GetQuestNum()
		{
			if (this.m_Quests != null) { return this.m_Quests.Length; }
			return 0;
		}
		/// <summary>
		/// 指定番目のクエストを返す.
		/// </summary>
		public appStageParam.QuestData GetQuest(int num)
		{
			if (this.m_Quests != null && num < this.m_Quests.Length) { return this.m_Quests[num]; }
			return null;
		}
		/// <summary>
		/// クエストを返す.
		/// </summary>
		public appStageParam.QuestData[] GetQuests()
		{
			return this.m_Quests;
		}

		/// <summary>
		/// 表示クエストだけ返す.
		/// </summary>
		public appStageParam.QuestData[] GetDispQuests()
		{
			// Returns null when the stage has no quests, but an empty array when quests exist and
			// none are flagged for display; null entries are skipped.
			if (this.m_Quests != null)
			{
				List<appStageParam.QuestData> list = new List<appStageParam.QuestData>();

				for (int i = 0; i < this.m_Quests.Length; ++i)
				{
					if (this.m_Quests[i] == null) { continue; }

					if (this.m_Quests[i].IsDisp())
					{
						list.Add(this.m_Quests[i]);
					}
				}

				return list.ToArray();
			}
			return null;
		}

		/// <summary>
		/// 事前ステージがあるかどうか
		/// </summary>
		public bool IsHavePreClearStage()
		{
			// Decides from the first condition alone: [0] or [0, 12] gives false, [12] gives true,
			// and a null array gives false.
			if (this.m_OpenConditions != null && this.m_OpenConditions.Length > 0)
			{
				if (this.m_OpenConditions[0] == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public override IDictionary Encode()
		{
			// Builds the shape Decode reads: "id", "category" and "desc" at the top, stage fields
			// under "base", and "quests" as an array of QuestData.Encode results. Null arrays are
			// left out instead of written as empty lists, and Decode treats an absent list the
			// same way.
			IDictionary json = MiniJSONUtil.CreateDictionary();	// JsonObject
			IDictionary tmp = null;	// JsonObject
			IList list = null;	// JsonArray
			
			json.Add("id", this.GetIdToLong());
			json.Add("category", (int)this.GetCategory());
			// The static Decode reads "desc" back into comment only when it first creates the Data
			// entry.
			json.Add("desc", this.comment);

			tmp = MiniJSONUtil.CreateDictionary();
			tmp.Add("type", (int)this.m_Type);
			if (this.m_Attrs != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_Attrs.Length; ++i)
				{
					list.Add((int)this.m_Attrs[i]);
				}
				tmp.Add("attr", list);
			}
			tmp.Add("bgm", this.m_BgmKey);
			if (this.m_Rewards != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_Rewards.Length; ++i)
				{
					var reward = MiniJSONUtil.CreateDictionary();
					reward.Add("item_type", (int)this.m_Rewards[i].itemType);
					reward.Add("item_id", (long)this.m_Rewards[i].itemId);
					reward.Add("cnt", (int)this.m_Rewards[i].cnt);

					list.Add(reward);
				}

				tmp.Add("rewards", list);
			}
			if (this.m_OpenConditions != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_OpenConditions.Length; ++i)
				{
					// Each condition id is narrowed to int here and read back with GetInt, so only
					// ids within the Int32 range survive a JSON round trip.
					list.Add((int)this.m_OpenConditions[i]);
				}
				tmp.Add("openCond", list);
			}
			tmp.Add("banner_id", (long)this.m_BannerId);
			tmp.Add("banner_pri", (int)this.m_BannerPri);

			if (this.m_Weathers != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_Weathers.Length; ++i)
				{
					var weather = MiniJSONUtil.CreateDictionary();
					weather.Add("pattern", (int)this.m_Weathers[i].patternId);
					weather.Add("type", (int)this.m_Weathers[i].typeId);
					weather.Add("report", (int)this.m_Weathers[i].reportId);
					
					list.Add(weather);
				}

				tmp.Add("weathers", list);
			}
			if (this.m_CharaIds != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_CharaIds.Length; ++i)
				{
					list.Add((long)this.m_CharaIds[i]);
				}
				tmp.Add("charas", list);
			}
			// Written even when 0; Decode only reads it when the key exists.
			tmp.Add("ticket_id", this.m_TicketId);
			if (this.m_BossIds != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_BossIds.Length; ++i)
				{
					list.Add((long)this.m_BossIds[i]);
				}
				tmp.Add("boss_ids", list);
			}
			json.Add("base", tmp);
			
			if (this.m_Quests != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_Quests.Length; ++i)
				{
					// Every quest element must be non-null here; both decode paths construct each
					// element.
					list.Add(this.m_Quests[i].Encode());
				}
				json.Add("quests", list);
			}

			return json;
		}

		/// <summary>
		/// デコード
		/// </summary>
		public override bool Decode(IDictionary json)
		{
			// When "base" is missing or empty, all stage-level fields keep their current values
			// and only the quest list below is read.
			IDictionary tmp = MiniJSONUtil.GetSafeDictionary(json, "base");
			if (tmp != null && tmp.Count > 0)
			{
				this.m_Type = (appCommonParam.StageType)MiniJSONUtil.GetSafeInt(tmp, "type");

				IList list = MiniJSONUtil.GetList(tmp, "attr");	// JsonArray
				// Lists are applied only when non-empty, so an absent or empty "attr" leaves
				// m_Attrs as it was (null for a new Data). A second decode into the same Data
				// therefore overlays rather than resets, which happens when the static Decode
				// meets a repeated id.
				if (list != null && list.Count > 0)
				{
					this.m_Attrs = new appCommonParam.AttrType[list.Count];
					for (int i = 0; i < list.Count; ++i)
					{
						this.m_Attrs[i] = (appCommonParam.AttrType)MiniJSONUtil.GetInt(list, i);
					}
				}

				this.m_BgmKey = MiniJSONUtil.GetSafeString(tmp, "bgm");

				// 報酬
				IList rewards = MiniJSONUtil.GetSafeList(tmp, "rewards");	// JsonArray
				if (rewards != null && rewards.Count > 0)
				{
					this.m_Rewards = new appStageParam.Reward[rewards.Count];
					for (int i = 0; i < rewards.Count; ++i)
					{
						IDictionary reward = (IDictionary)rewards[i];	// JsonObject
						appStageParam.Reward rew = new appStageParam.Reward();
						rew.itemType = (appCommonParam.ItemType)MiniJSONUtil.GetSafeInt(reward, "item_type");
						rew.itemId = (uint)MiniJSONUtil.GetSafeLong(reward, "item_id");
						rew.cnt = MiniJSONUtil.GetSafeInt(reward, "cnt");

						this.m_Rewards[i] = rew;
					}
				}

				IList openCond = MiniJSONUtil.GetSafeList(tmp, "openCond");	// JsonArray
				if (openCond != null && openCond.Count > 0)
				{
					this.m_OpenConditions = new long[openCond.Count];
					for (int i = 0; i < openCond.Count; ++i)
					{
						// Read through GetInt and widened to long, matching the int narrowing in
						// Encode.
						this.m_OpenConditions[i] = (long)MiniJSONUtil.GetInt(openCond, i);
					}
				}

				// Banner id and priority are read whether or not their keys exist, so missing keys
				// take the reader's default.
				this.m_BannerId = MiniJSONUtil.GetSafeLong(tmp, "banner_id");

				this.m_BannerPri = MiniJSONUtil.GetSafeInt(tmp, "banner_pri");

				list = MiniJSONUtil.GetSafeList(tmp, "weathers");
				if (list != null && list.Count > 0)
				{
					this.m_Weathers = new appStageParam.Weather[list.Count];
					for (int i = 0; i < list.Count; ++i)
					{
						IDictionary weatherData = (IDictionary)list[i];
						
						appStageParam.Weather weather = new appStageParam.Weather();
						weather.patternId = (appCommonParam.WeatherPatternId)MiniJSONUtil.GetSafeInt(weatherData, "pattern");
						weather.typeId = MiniJSONUtil.GetSafeInt(weatherData, "type");
						weather.reportId = (appCommonParam.WeatherReportId)MiniJSONUtil.GetSafeInt(weatherData, "report");

						this.m_Weathers[i] = weather;
					}
				}

				list = MiniJSONUtil.GetSafeList(tmp, "charas");
				// A non-empty "charas" list wins; otherwise a lone "chara" value, when present,
				// becomes a one-element array, e.g. {"chara": 3001} gives m_CharaIds = [3001].
				// Encode only writes the list form "charas".
				if (list != null && list.Count > 0)
				{
					this.m_CharaIds = new long[list.Count];
					for (int i = 0; i < list.Count; ++i)
					{
						this.m_CharaIds[i] = (long)MiniJSONUtil.GetLong(list, i);
					}
				}
				else
				{
					if(tmp.Contains("chara"))
					{
						this.m_CharaIds = new long[1];
						this.m_CharaIds[0] = (long)MiniJSONUtil.GetSafeLong(tmp, "chara");
					}
				}

				
				// Only overwritten when the key exists, so a stage without "ticket_id" keeps its
				// earlier value, 0 for a new Data.
				if(tmp.Contains("ticket_id"))
				{
					this.m_TicketId = MiniJSONUtil.GetSafeLong(tmp, "ticket_id");
				}

				
				list = MiniJSONUtil.GetSafeList(tmp, "boss_ids");
				if (list != null && list.Count > 0)
				{
					this.m_BossIds = new long[list.Count];
					for (int i = 0; i < list.Count; ++i)
					{
						this.m_BossIds[i] = (long)MiniJSONUtil.GetLong(list, i);
					}
				}
			}

			// クエスト
			IList quests = MiniJSONUtil.GetSafeList(json, "quests");
			if (quests != null && quests.Count > 0)
			{
				this.m_Quests = new appStageParam.QuestData[quests.Count];
				for (int i = 0; i < quests.Count; ++i)
				{
					IDictionary quest = (IDictionary)quests[i];
					// The quest key is quest_id printed in decimal, e.g. 50012 becomes "50012",
					// which GetQuestData later compares against; position i becomes its
					// registration index.
					long qid_long = MiniJSONUtil.GetSafeLong(quest, "quest_id");
					string qid = qid_long.ToString();
					this.m_Quests[i] = new appStageParam.QuestData(this, i, qid);
					if (this.m_Quests[i] != null)
					{
						this.m_Quests[i].Decode(quest);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// バイナリエンコード
		/// </summary>
		public void BinaryEncode(ArrayUtil.Writer writer)
		{
			// Writes the stage body with no keys, in a fixed order that BinaryDecode reads back
			// field for field. Each array is preceded by its length through WriteByte, and a null
			// array writes a 0 count, so any change here needs the matching change in
			// BinaryDecode.
			writer.WriteString(this.comment);
			writer.WriteInt16((int)this.m_Type);
			if (this.m_Attrs != null)
			{
				// Attribute values are widened to Int32 per element while the count fits in one
				// byte.
				writer.WriteByte(this.m_Attrs.Length);
				for (int i = 0; i < this.m_Attrs.Length; ++i)
				{
					writer.WriteInt32((int)this.m_Attrs[i]);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			writer.WriteString(this.m_BgmKey);

			if (this.m_Rewards != null)
			{
				writer.WriteByte(this.m_Rewards.Length);
				for (int i = 0; i < this.m_Rewards.Length; ++i)
				{
					// itemType goes out as one byte, itemId as Int64 and cnt narrowed to Int16;
					// BinaryDecode reads those exact widths.
					writer.WriteByte((int)this.m_Rewards[i].itemType);
					writer.WriteInt64((long)this.m_Rewards[i].itemId);
					writer.WriteInt16((Int16)this.m_Rewards[i].cnt);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			if (this.m_OpenConditions != null)
			{
				writer.WriteByte(this.m_OpenConditions.Length);
				for (int i = 0; i < this.m_OpenConditions.Length; ++i)
				{
					writer.WriteInt64(this.m_OpenConditions[i]);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			writer.WriteInt64(this.m_BannerId);
			writer.WriteInt32(this.m_BannerPri);

			if (this.m_Weathers != null)
			{
				writer.WriteByte(this.m_Weathers.Length);
				for (int i = 0; i < this.m_Weathers.Length; ++i)
				{
					// patternId as Int16, typeId as Int32, reportId as one byte, in that order.
					writer.WriteInt16((Int16)this.m_Weathers[i].patternId);
					writer.WriteInt32((Int32)this.m_Weathers[i].typeId);
					writer.WriteByte((int)this.m_Weathers[i].reportId);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			if (this.m_CharaIds != null)
			{
				writer.WriteByte(this.m_CharaIds.Length);
				for (int i = 0; i < this.m_CharaIds.Length; ++i)
				{
					writer.WriteInt64((long)this.m_CharaIds[i]);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			writer.WriteInt64(this.m_TicketId);

			if (this.m_BossIds != null)
			{
				writer.WriteByte(this.m_BossIds.Length);
				for (int i = 0; i < this.m_BossIds.Length; ++i)
				{
					writer.WriteInt64((long)this.m_BossIds[i]);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			if (this.m_Quests != null)
			{
				// Quest bodies are written inline right after their count, each by
				// QuestData.BinaryEncode, so a stage's record ends only after its last quest.
				writer.WriteByte(this.m_Quests.Length);
				for (int i = 0; i < this.m_Quests.Length; ++i)
				{
					this.m_Quests[i].BinaryEncode(writer);
				}
			}
			else
			{
				writer.WriteByte(0);
			}
		}
		/// <summary>
		/// バイナリデコード
		/// </summary>
		public void BinaryDecode(ArrayUtil.Reader reader)
		{
			// Reads back what BinaryEncode wrote, in the same order and widths. A count byte of 0
			// leaves the matching array untouched, so for a new Data both null and empty arrays
			// come back as null.
			this.comment = reader.ReadString();
			this.m_Type = (appCommonParam.StageType)reader.ReadInt16();
			int len = reader.ReadByte();
			if (len > 0)
			{
				this.m_Attrs = new appCommonParam.AttrType[len];
				for (int i = 0; i < this.m_Attrs.Length; ++i)
				{
					this.m_Attrs[i] = (appCommonParam.AttrType)reader.ReadInt32();
				}
			}
			this.m_BgmKey = reader.ReadString();

			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_Rewards = new appStageParam.Reward[len];
				for (int i = 0; i < this.m_Rewards.Length; ++i)
				{
					appStageParam.Reward reward = new appStageParam.Reward();
					reward.itemType = (appCommonParam.ItemType)reader.ReadByte();
					// The Int64 is narrowed to uint to fit Reward.itemId.
					reward.itemId = (uint)reader.ReadInt64();
					reward.cnt = reader.ReadInt16();

					this.m_Rewards[i] = reward;
				}
			}

			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_OpenConditions = new long[len];
				for (int i = 0; i < this.m_OpenConditions.Length; ++i)
				{
					this.m_OpenConditions[i] = reader.ReadInt64();
				}
			}

			this.m_BannerId = reader.ReadInt64();
			this.m_BannerPri = reader.ReadInt32();

			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_Weathers = new appStageParam.Weather[len];
				for (int i = 0; i < len; ++i)
				{
					appStageParam.Weather weather = new appStageParam.Weather();
					weather.patternId = (appCommonParam.WeatherPatternId)reader.ReadInt16();
					weather.typeId = reader.ReadInt32();
					weather.reportId = (appCommonParam.WeatherReportId)reader.ReadByte();

					this.m_Weathers[i] = weather;
				}
			}

			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_CharaIds = new long[len];
				for (int i = 0; i < this.m_CharaIds.Length; ++i)
				{
					this.m_CharaIds[i] = reader.ReadInt64();
				}
			}

			this.m_TicketId = reader.ReadInt64();

			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_BossIds = new long[len];
				for (int i = 0; i < this.m_BossIds.Length; ++i)
				{
					this.m_BossIds[i] = reader.ReadInt64();
				}
			}

			len = reader.ReadByte();
			if (len > 0)
			{
				// クエスト
				this.m_Quests = new appStageParam.QuestData[len];
				for (int i = 0; i < this.m_Quests.Length; ++i)
				{
					// Created with an empty key; QuestData.BinaryDecode reads the quest id from
					// the stream and sets it through SetId.
					appStageParam.QuestData quest = new appStageParam.QuestData(this, i, string.Empty);
					quest.BinaryDecode(reader);
					this.m_Quests[i] = quest;
				}
			}
		}
	}

	/// <summary>
	/// Weighted map choice for a quest; GetMapId feeds mapid with its weight into a
	/// sysProbSelector. In binary, mapid travels as Int64 and is cast back to uint.
	/// </summary>
	public class MapId
	{
		public int weight;
		public uint mapid;
	}

	/// <summary>
	/// Per-quest weather weighting; the binary form stores patternId as Int16, weight as Int32 and
	/// damage as a single-precision float.
	/// </summary>
	public class WeatherWeight
	{
		/// <summary>
		/// 天気パターンID
		/// </summary>
		public appCommonParam.WeatherPatternId patternId;
		/// <summary>
		/// 重み
		/// </summary>
		public int weight;
		/// <summary>
		/// 天気倍率
		/// </summary>
		public float damage;
	}

	/// <summary>
	/// One quest. It keeps a reference to its owning stage Data, through which it reaches the
	/// message set and the stage id. Its fields are filled by Decode or BinaryDecode, and, as in
	/// Data, list fields are assigned only from non-empty input.
	/// </summary>
	public class QuestData : appParamData
	{
		private appStageParam.Data m_Data;                                                             // ステージデータ
		private bool m_Disp;                                                                           // 表示フラグ
		private appCommonParam.QuestDispCond m_DispCond;                                               // 出現条件：１人、みんな、全員
		private bool m_IsBonus;                                                                        // ボーナスステージかどうか
		private int m_Stamina;                                                                         // スタミナ
		protected appCommonParam.QuestDifficult m_Difficult;                                           // 難易度
		private int m_Kizuna;                                                                          // きずな
		private int m_Exp;                                                                             // 経験値
		private appStageParam.MapId[] m_MapIds;                                                           // フィールドID
		private appStageParam.WeatherWeight[] m_WeatherWeight;                                         // 天気変化
		/// <summary>
		/// Derived, not stored as such: JSON decoding sets it from the presence of "spdbase" or
		/// "spdbaseA", binary decoding sets it when the A time is above zero.
		/// </summary>
		private bool m_IsSpeedClear;                                                                   // 速攻クリアする基礎タイムがあるかフラグ
		private appStageParam.Item[] m_NoContinueItem;                                                 // ノーコンティニュー時のアイテム
		private int m_ShineCount;                                                                      // ひらめき
		private appStageParam.Item[] m_ShineItem;                                                      // ひらめき
		private appStageParam.Item[] m_DropItem;                                                    // アイテム報酬
		private float m_SpeedClearTimeA;
		private float m_SpeedClearTimeS;
		private int m_NoDeathDiff;                                                                     // ノーデス時の得点の差
		private string m_BossBgm;                                                                      // ボスバトルのBGM
		private string m_BossLastBgm;                                                                  // ボスバトルのBGM
		private int m_RoadAddLv;                                                                       // 道中による追加レベル
		private int m_BossAddLv;                                                                       // ボスによる追加レベル
		private int m_GuestPlayLimit;                                                                  // ゲストプレイ制限回数(0は無制限)
		protected appCommonParam.CollaboType m_CollaboType;                                            // コラボタイプ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data">ステージデータ</param>
		/// <param name="index">登録Index</param>
		public QuestData(appStageParam.Data data, int index, string key)
			: base(index, key)
		{
			// The parent reference may be null; GetStageId has a branch for that case.
			this.m_Data = data;
		}

		public appStageParam.Data GetData()
		{
			return this.m_Data;
		}
		public bool IsDisp()
		{
			return this.m_Disp;
		} // 表示フラグを返す

		public appCommonParam.QuestDispCond GetDispCond()
		{
			return this.m_DispCond;
		}
		public bool IsSingle()
		{
			// SINGLE_MULTI counts as both single and multi, so a quest with no condition shows in both
			// modes.
			return this.m_DispCond == appCommonParam.QuestDispCond.SINGLE_MULTI || this.m_DispCond == appCommonParam.QuestDispCond.SINGLE;
		}
		public bool IsMulti()
		{
			return this.m_DispCond == appCommonParam.QuestDispCond.SINGLE_MULTI || this.m_DispCond == appCommonParam.QuestDispCond.MULTI;
		}
		public bool IsBonus()
		{
			return this.m_IsBonus;
		}
		public int GetStamina()
		{
			return this.m_Stamina;
		}
		public appCommonParam.QuestDifficult GetQuestDifficult()
		{
			return this.m_Difficult;
		}
		/// <summary>
		/// True only when "nc_items" or its binary list had at least one entry, because decoding
		/// leaves the field null otherwise.
		/// </summary>
		public bool IsNoContinue()
		{
			return (this.m_NoContinueItem != null);
		} // ノーコンティニューがあるかどうか
		public bool IsSpeedClear()
		{
			return this.m_IsSpeedClear;
		}
		public int GetShineCount()
		{
			return this.m_ShineCount;
		}
		public bool IsShine()
		{
			// Needs both a positive count and a non-empty item list; count 2 with no hl_items
			// gives false.
			return this.m_ShineCount > 0 && this.m_ShineItem != null;
		}
        public float GetSpeedClearTimeA()
        {
            return this.m_SpeedClearTimeA;
        }
        public float GetSpeedClearTimeS()
        {
            return this.m_SpeedClearTimeS;
        }
        public int GetNoDeathBonus()
        {
			// Adds the quest's own offset to the shared GAME constant "nodeath": an offset of 50
			// with a constant of 200 gives 250, and a negative offset lowers it.
			// GetNoDeathBonusDif returns the offset alone.
			return this.m_NoDeathDiff + appCommonParam.GetConstInt(appCommonParam.Category.GAME, "nodeath");
        }
		public int GetNoDeathBonusDif()
		{
			return this.m_NoDeathDiff;
		}
		public string GetBossBgm()
        {
			return this.m_BossBgm;
        }
		public string GetBossLastBgm()
		{
			return this.m_BossLastBgm;
		}
        public int GetRoadAddLv()
        {
            return this.m_RoadAddLv;
        }
        public int GetBossAddLv()
        {
            return this.m_BossAddLv;
        }
		public int GetGuestPlayLimit()
		{
			return this.m_GuestPlayLimit;
		}
		public appCommonParam.CollaboType GetCollaboType()
		{
			return this.m_CollaboType;
		}

		/// <summary>
		/// 補足(開発用)
		/// </summary>
		public string comment { get; set; }

		public appMessageParam.MessageSet GetMessageSet()
		{
			// All quests of a stage share the parent's "quests" message set; GetName then picks
			// the entry keyed by this quest's id.
			return this.m_Data.GetMessageSet("quests");
		}

		public override string GetName()
		{
			var messageSet = GetMessageSet();
			if (messageSet != null)
			{
				// Falls back to the quest id string when the stage has no "quests" set.
				return messageSet.GetString(GetId());
			}

			return GetId();
		}

		public override string GetDesc()
		{
			return string.Empty;
		}

		/// <summary>
		/// ステージID.
		/// </summary>
		public uint GetStageId()
		{
			// The parent's numeric id narrowed to uint; without a parent the fixed value below is
			// returned.
			if (this.m_Data != null)
			{
				return (uint)this.m_Data.GetIdToLong();
			}

			return 69000000;
		}

		public appStageParam.Data GetStageData()
		{
			return this.m_Data;
		}

		public int GetWeatherWeightNum()
		{
			if (this.m_WeatherWeight != null) { return this.m_WeatherWeight.Length; }
			return 0;
		}

		public appStageParam.WeatherWeight[] GetWeatherWeights()
        {
			return this.m_WeatherWeight;
        }

		public appStageParam.WeatherWeight GetWeatherWeight(int num)
		{
			// As with the Data getters, only the upper bound is checked.
			if (this.m_WeatherWeight != null && num < this.m_WeatherWeight.Length) { return this.m_WeatherWeight[num]; }
			return null;
		}

		public appStageParam.WeatherWeight GetWeatherWeight(appCommonParam.WeatherPatternId patternId)
		{
			if (this.m_WeatherWeight != null)
			{
				// Returns the first weight entry in array order whose patternId matches, or null
				// if none does.
				for (int i = 0; i < this.m_WeatherWeight.Length; ++i)
				{
					if (this.m_WeatherWeight[i].patternId == patternId)
					{
						return this.m_WeatherWeight[i];
					}
				}
			}
			return null;
		}

		public appStageParam.MapId[] GetMapIds()
		{
			return this.m_MapIds;
		}

		public uint GetMapId()
		{
			if (this.m_MapIds != null)
			{
				// Builds a new selector on every call, gives it appCommon's shared Random, adds
				// each map id with its weight and returns Select's pick, so the result depends on
				// that shared generator and repeated calls can differ. Without maps the fixed
				// value below is returned.
				sysProbSelector<uint> ran = new sysProbSelector<uint>(null);

				ran.Initialize();
				ran.SetRandom(appCommon.instance.Random);

				for (int i = 0; i < this.m_MapIds.Length; ++i)
				{
					ran.Add(m_MapIds[i].mapid, m_MapIds[i].weight);
				}

				return ran.Select();
			}
			return 79000000;
		}

		/// <summary>
		/// 同じマップIDがあるか確認する
		/// </summary>
		public bool HasMap(long mapId)
		{
			if (this.m_MapIds != null)
			{
				for (int i = 0; i < this.m_MapIds.Length; ++i)
				{
					// Compared as long so an id parsed from a string in GetQuestDataFromMapId
					// matches the uint map ids.
					if ((long)this.m_MapIds[i].mapid == mapId)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// エンコード
		/// </summary>
		public override IDictionary Encode()
		{
			// Writes the flat key set Decode reads. The quest id is written as "quest_id", which
			// the stage-level Decode uses to build the key before this object exists.
			IDictionary json = MiniJSONUtil.CreateDictionary();	// JsonObject
			IDictionary tmp = null;	// JsonObject
			IList list = null;	// JsonArray
			json.Add("desc", this.comment);
			json.Add("quest_id", this.GetIdToLong());
			json.Add("disp", this.m_Disp);
			json.Add("cond", (int)this.m_DispCond);
			json.Add("guest_play_limit", (int)this.m_GuestPlayLimit);
			json.Add("bonus", this.m_IsBonus);
			json.Add("stmn", this.m_Stamina);
			json.Add("difficult", (int)this.m_Difficult);
			json.Add("kizuna", this.m_Kizuna);
			json.Add("exp", (int)this.m_Exp);
			// "spdbaseA" is written only when speed clear is on, while "spdbaseS" is always
			// written; Decode turns speed clear on from the presence of "spdbaseA", so the flag
			// survives a JSON round trip.
			if (this.m_IsSpeedClear) { json.Add("spdbaseA", this.m_SpeedClearTimeA); }
			json.Add("spdbaseS", this.m_SpeedClearTimeS);
			json.Add("nodeath", this.m_NoDeathDiff);

			json.Add("boss_bgm", this.m_BossBgm);
			json.Add("boss_last_bgm", this.m_BossLastBgm);
			json.Add("road_lv", this.m_RoadAddLv);
			json.Add("boss_lv", this.m_BossAddLv);
			
			json.Add("collabo_type", (int)this.m_CollaboType);
			
			if (this.m_WeatherWeight != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_WeatherWeight.Length; ++i)
				{
					tmp = MiniJSONUtil.CreateDictionary();
					tmp.Add("pattern", (int)this.m_WeatherWeight[i].patternId);
					tmp.Add("weight", this.m_WeatherWeight[i].weight);
					tmp.Add("damage", this.m_WeatherWeight[i].damage);
					list.Add(tmp);
				}
				json.Add("weather_weights", list);
			}
			if (this.m_MapIds != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_MapIds.Length; ++i)
				{
					tmp = MiniJSONUtil.CreateDictionary();
					tmp.Add("weight", this.m_MapIds[i].weight);
					tmp.Add("map_id", this.m_MapIds[i].mapid);
					list.Add(tmp);
				}
				json.Add("maps", list);
			}
			// "hladd" holds the count; "hl_items", "nc_items" and "items" are written only for
			// non-null lists, each entry with weight, item_type and item_id.
			json.Add("hladd", this.m_ShineCount);
			if (this.m_ShineItem != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_ShineItem.Length; ++i)
				{
					tmp = MiniJSONUtil.CreateDictionary();
					tmp.Add("weight", this.m_ShineItem[i].weight);
					tmp.Add("item_type", (int)this.m_ShineItem[i].itemType);
					tmp.Add("item_id", this.m_ShineItem[i].itemId);
					list.Add(tmp);
				}
				json.Add("hl_items", list);
			}
			if (this.m_NoContinueItem != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_NoContinueItem.Length; ++i)
				{
					tmp = MiniJSONUtil.CreateDictionary();
					tmp.Add("weight", this.m_NoContinueItem[i].weight);
					tmp.Add("item_type", (int)this.m_NoContinueItem[i].itemType);
					tmp.Add("item_id", this.m_NoContinueItem[i].itemId);
					list.Add(tmp);
				}
				json.Add("nc_items", list);
			}
			if (this.m_DropItem != null)
			{
				list = MiniJSONUtil.CreateList();
				for (int i = 0; i < this.m_DropItem.Length; ++i)
				{
					tmp = MiniJSONUtil.CreateDictionary();
					tmp.Add("weight", this.m_DropItem[i].weight);
					tmp.Add("item_type", (int)this.m_DropItem[i].itemType);
					tmp.Add("item_id", this.m_DropItem[i].itemId);
					list.Add(tmp);
				}
				json.Add("items", list);
			}

			return json;
		}

		/// <summary>
		/// デコード
		/// </summary>
		public override bool Decode(IDictionary json)
		{
			// Reads the quest from a flat JSON object; scalar keys are read even when absent, so
			// missing values take the reader's defaults. The quest id itself is not read here
			// because the caller already used it as the key.
			this.comment = MiniJSONUtil.GetSafeString(json, "desc");
			this.m_Disp = MiniJSONUtil.GetSafeBool(json, "disp");
			this.m_DispCond = (appCommonParam.QuestDispCond)MiniJSONUtil.GetSafeInt(json, "cond");
			this.m_GuestPlayLimit = MiniJSONUtil.GetSafeInt(json, "guest_play_limit");
			this.m_IsBonus = MiniJSONUtil.GetSafeBool(json, "bonus");
			this.m_Stamina = MiniJSONUtil.GetSafeInt(json, "stmn");
			this.m_Difficult = (appCommonParam.QuestDifficult)MiniJSONUtil.GetSafeInt(json, "difficult");
			this.m_Kizuna = MiniJSONUtil.GetSafeInt(json, "kizuna");
			this.m_Exp = MiniJSONUtil.GetSafeInt(json, "exp");

			// A lone "spdbase" key sets both A and S to the same time and turns speed clear on,
			// e.g. {"spdbase": 45} gives A = S = 45. Otherwise speed clear is on exactly when
			// "spdbaseA" exists, and A and S are read separately.
			if (json.Contains("spdbase")) { this.m_IsSpeedClear = true; this.m_SpeedClearTimeA = this.m_SpeedClearTimeS = MiniJSONUtil.GetSafeFloat(json, "spdbase"); }
            else
			{
                this.m_IsSpeedClear = json.Contains("spdbaseA");
				this.m_SpeedClearTimeA = MiniJSONUtil.GetSafeFloat(json, "spdbaseA");
                this.m_SpeedClearTimeS = MiniJSONUtil.GetSafeFloat(json, "spdbaseS");
            }
			this.m_NoDeathDiff = MiniJSONUtil.GetSafeInt(json, "nodeath");

			this.m_BossBgm = MiniJSONUtil.GetSafeString(json, "boss_bgm");
			this.m_BossLastBgm = MiniJSONUtil.GetSafeString(json, "boss_last_bgm");
			this.m_RoadAddLv = MiniJSONUtil.GetSafeInt(json, "road_lv");
			this.m_BossAddLv = MiniJSONUtil.GetSafeInt(json, "boss_lv");

			// A missing "collabo_type" falls back to NONE.
			this.m_CollaboType = (appCommonParam.CollaboType)MiniJSONUtil.GetSafeInt(json, "collabo_type", (int)appCommonParam.CollaboType.NONE);

			IList list = MiniJSONUtil.GetSafeList(json, "weather_weights");
			if (list != null && list.Count > 0)
			{
				// Entries keep list order, which GetWeatherWeight by pattern relies on when the
				// same pattern appears twice.
				this.m_WeatherWeight = new WeatherWeight[list.Count];
				for (int i = 0; i < list.Count; ++i)
				{
					IDictionary weather = (IDictionary)list[i];
					appStageParam.WeatherWeight rew = new appStageParam.WeatherWeight();
					rew.patternId = (appCommonParam.WeatherPatternId)MiniJSONUtil.GetSafeInt(weather, "pattern");
					rew.weight = MiniJSONUtil.GetSafeInt(weather, "weight");
					rew.damage = MiniJSONUtil.GetSafeFloat(weather, "damage");

					this.m_WeatherWeight[i] = rew;
				}
			}

			list = MiniJSONUtil.GetSafeList(json, "maps");
			if (list != null && list.Count > 0)
			{
				this.m_MapIds = new MapId[list.Count];
				for (int i = 0; i < list.Count; ++i)
				{
					IDictionary jsonDat = (IDictionary)list[i];
					this.m_MapIds[i] = new MapId();
					this.m_MapIds[i].weight = MiniJSONUtil.GetSafeInt(jsonDat, "weight");
					this.m_MapIds[i].mapid = (uint)MiniJSONUtil.GetSafeLong(jsonDat, "map_id");
				}
			}
			this.m_ShineCount = MiniJSONUtil.GetSafeInt(json, "hladd");
			list = MiniJSONUtil.GetSafeList(json, "hl_items");
			if (list != null && list.Count > 0)
			{
				this.m_ShineItem = new appStageParam.Item[list.Count];
				for (int i = 0; i < list.Count; ++i)
				{
					IDictionary items = (IDictionary)list[i];
					this.m_ShineItem[i] = new appStageParam.Item();
					this.m_ShineItem[i].weight = MiniJSONUtil.GetSafeInt(items, "weight");
					// item_type is read as long and cast to the enum; the binary form later stores
					// it in one byte.
					this.m_ShineItem[i].itemType = (appCommonParam.ItemType)MiniJSONUtil.GetSafeLong(items, "item_type");
					this.m_ShineItem[i].itemId = MiniJSONUtil.GetSafeLong(items, "item_id");
				}
			}
			list = MiniJSONUtil.GetSafeList(json, "nc_items");
			if (list != null && list.Count > 0)
			{
				this.m_NoContinueItem = new appStageParam.Item[list.Count];
				for (int i = 0; i < list.Count; ++i)
				{
					IDictionary dropData = (IDictionary)list[i];
					this.m_NoContinueItem[i] = new appStageParam.Item();
					this.m_NoContinueItem[i].weight = MiniJSONUtil.GetSafeInt(dropData, "weight");
					this.m_NoContinueItem[i].itemType = (appCommonParam.ItemType)MiniJSONUtil.GetSafeLong(dropData, "item_type");
					this.m_NoContinueItem[i].itemId = MiniJSONUtil.GetSafeLong(dropData, "item_id");
				}
			}

			list = MiniJSONUtil.GetSafeList(json, "items");
			if (list != null && list.Count > 0)
			{
				this.m_DropItem = new appStageParam.Item[list.Count];
				for (int i = 0; i < list.Count; ++i)
				{
					IDictionary dropData = (IDictionary)list[i];
					this.m_DropItem[i] = new appStageParam.Item();
					this.m_DropItem[i].weight = MiniJSONUtil.GetSafeInt(dropData, "weight");
					this.m_DropItem[i].itemType = (appCommonParam.ItemType)MiniJSONUtil.GetSafeLong(dropData, "item_type");
					this.m_DropItem[i].itemId = MiniJSONUtil.GetSafeLong(dropData, "item_id");
				}
			}
			return true;
		}

		/// <summary>
		/// バイナリエンコード
		/// </summary>
		public void BinaryEncode(ArrayUtil.Writer writer)
		{
			// Unlike the JSON form, the binary record includes the quest id, right after the
			// comment, and writes both speed times unconditionally without the flag. Stamina,
			// kizuna, exp and the no-death offset are narrowed to Int16; display condition,
			// difficulty and collabo type go out as one byte each.
			writer.WriteString(this.comment);
			writer.WriteInt64(this.GetIdToLong());
			writer.WriteBool(this.m_Disp);
			writer.WriteByte((int)this.m_DispCond);
			writer.WriteInt32(this.m_GuestPlayLimit);
			writer.WriteBool(this.m_IsBonus);
			writer.WriteInt16((int)this.m_Stamina);
			writer.WriteByte((int)this.m_Difficult);
			writer.WriteInt16((int)this.m_Kizuna);
			writer.WriteInt16((int)this.m_Exp);
			writer.WriteSingle(this.m_SpeedClearTimeA);
			writer.WriteSingle(this.m_SpeedClearTimeS);
			writer.WriteInt16(this.m_NoDeathDiff);

			writer.WriteString(this.m_BossBgm);
			writer.WriteString(this.m_BossLastBgm);
			writer.WriteInt32(this.m_RoadAddLv);
			writer.WriteInt32(this.m_BossAddLv);
			
			writer.WriteByte((int)this.m_CollaboType);

			// Lists follow the scalars in the order weather weights, maps, hladd count with its
			// items, no-continue items, drop items; each list starts with a count byte, 0 for
			// null.
			if (this.m_WeatherWeight != null)
			{
				writer.WriteByte(this.m_WeatherWeight.Length);
				for (int i = 0; i < this.m_WeatherWeight.Length; ++i)
				{
					writer.WriteInt16((Int16)this.m_WeatherWeight[i].patternId);
					writer.WriteInt32((Int32)this.m_WeatherWeight[i].weight);
					writer.WriteSingle(this.m_WeatherWeight[i].damage);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			if (this.m_MapIds != null)
			{
				writer.WriteByte(this.m_MapIds.Length);
				for (int i = 0; i < this.m_MapIds.Length; ++i)
				{
					writer.WriteInt32(this.m_MapIds[i].weight);
					// mapid (uint) is widened to Int64 for storage and narrowed back on read.
					writer.WriteInt64(this.m_MapIds[i].mapid);
				}
			}
			else
			{
				writer.WriteByte(0);
			}

			writer.WriteInt32((Int32)this.m_ShineCount);
			if (this.m_ShineItem != null)
			{
				writer.WriteByte(this.m_ShineItem.Length);
				for (int i = 0; i < this.m_ShineItem.Length; ++i)
				{
					writer.WriteInt32(this.m_ShineItem[i].weight);
					writer.WriteByte((int)this.m_ShineItem[i].itemType);
					writer.WriteInt64(this.m_ShineItem[i].itemId);
				}
			}
			else
			{
				writer.WriteByte(0);
			}
			if (this.m_NoContinueItem != null)
			{
				writer.WriteByte(this.m_NoContinueItem.Length);
				for (int i = 0; i < this.m_NoContinueItem.Length; ++i)
				{
					writer.WriteInt32(this.m_NoContinueItem[i].weight);
					writer.WriteByte((int)this.m_NoContinueItem[i].itemType);
					writer.WriteInt64(this.m_NoContinueItem[i].itemId);
				}
			}
			else
			{
				writer.WriteByte(0);
			}
			if (this.m_DropItem != null)
			{
				writer.WriteByte(this.m_DropItem.Length);
				for (int i = 0; i < this.m_DropItem.Length; ++i)
				{
					writer.WriteInt32(this.m_DropItem[i].weight);
					writer.WriteByte((int)this.m_DropItem[i].itemType);
					writer.WriteInt64(this.m_DropItem[i].itemId);
				}
			}
			else
			{
				writer.WriteByte(0);
			}
		}
		/// <summary>
		/// バイナリデコード
		/// </summary>
		public void BinaryDecode(ArrayUtil.Reader reader)
		{
			this.comment = reader.ReadString();
			// Restores the quest id that Data.BinaryDecode left empty when it constructed this
			// object.
			this.SetId(reader.ReadInt64());
			this.m_Disp = reader.ReadBool();
			this.m_DispCond = (appCommonParam.QuestDispCond)reader.ReadByte();
			this.m_GuestPlayLimit = reader.ReadInt32();
			this.m_IsBonus = reader.ReadBool();
			this.m_Stamina = reader.ReadInt16();
			this.m_Difficult = (appCommonParam.QuestDifficult)reader.ReadByte();
			this.m_Kizuna = reader.ReadInt16();
			this.m_Exp = reader.ReadInt16();
			this.m_SpeedClearTimeA = reader.ReadSingle();
			this.m_SpeedClearTimeS = reader.ReadSingle();
			// The binary record has no flag, so speed clear is re-derived from A: A = 30 gives
			// true, A = 0 gives false even when the JSON source had "spdbaseA": 0.
			this.m_IsSpeedClear = this.m_SpeedClearTimeA > 0;
			this.m_NoDeathDiff = reader.ReadInt16();

			this.m_BossBgm = reader.ReadString();
			this.m_BossLastBgm = reader.ReadString();
			this.m_RoadAddLv = reader.ReadInt32();
			this.m_BossAddLv = reader.ReadInt32();
			this.m_CollaboType = (appCommonParam.CollaboType)reader.ReadByte();

			int len = reader.ReadByte();
			if (len > 0)
			{
				this.m_WeatherWeight = new appStageParam.WeatherWeight[len];
				for (int i = 0; i < this.m_WeatherWeight.Length; ++i)
				{
					appStageParam.WeatherWeight rew = new appStageParam.WeatherWeight();
					rew.patternId = (appCommonParam.WeatherPatternId)reader.ReadInt16();
					rew.weight = reader.ReadInt32();
					rew.damage = reader.ReadSingle();

					this.m_WeatherWeight[i] = rew;
				}
			}

			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_MapIds = new appStageParam.MapId[len];
				for (int i = 0; i < this.m_MapIds.Length; ++i)
				{
					this.m_MapIds[i] = new MapId();
					this.m_MapIds[i].weight = reader.ReadInt32();
					this.m_MapIds[i].mapid = (uint)reader.ReadInt64();
				}
			}
			this.m_ShineCount = reader.ReadInt32();
			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_ShineItem = new appStageParam.Item[len];
				for (int i = 0; i < this.m_ShineItem.Length; ++i)
				{
					this.m_ShineItem[i] = new appStageParam.Item();
					this.m_ShineItem[i].weight = reader.ReadInt32();
					this.m_ShineItem[i].itemType = (appCommonParam.ItemType)reader.ReadByte();
					this.m_ShineItem[i].itemId = reader.ReadInt64();
				}
			}
			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_NoContinueItem = new appStageParam.Item[len];
				for (int i = 0; i < this.m_NoContinueItem.Length; ++i)
				{
					this.m_NoContinueItem[i] = new appStageParam.Item();
					this.m_NoContinueItem[i].weight = reader.ReadInt32();
					this.m_NoContinueItem[i].itemType = (appCommonParam.ItemType)reader.ReadByte();
					this.m_NoContinueItem[i].itemId = reader.ReadInt64();
				}
			}

			len = reader.ReadByte();
			if (len > 0)
			{
				this.m_DropItem = new appStageParam.Item[len];
				for (int i = 0; i < this.m_DropItem.Length; ++i)
				{
					this.m_DropItem[i] = new appStageParam.Item();
					this.m_DropItem[i].weight = reader.ReadInt32();
					this.m_DropItem[i].itemType = (appCommonParam.ItemType)reader.ReadByte();
					this.m_DropItem[i].itemId = reader.ReadInt64();
				}
			}
		}}

	// Param
	private static Func<appStageParam.Data, string> m_compIdReverse;
	private static Func<appStageParam.Data, string> m_compIdNormal;

	// local values
	private static bool m_Loaded = false;
	/// <summary>
	/// Shared by every static method here; Decode and BinaryDecode clear and refill it, and each
	/// Data's registration index is the entry count at the moment it was added.
	/// </summary>
	private static Dictionary<string, appStageParam.Data> m_Datas = new Dictionary<string, appStageParam.Data>();

	/// <summary>
	/// ロード済みフラグ
	/// </summary>
	public static bool isLoaded
	{
		// Set true only at the very end of Load; Clear and Initialize reset it.
		get { return m_Loaded; }
	}

	/// <summary>
	/// データの登録があるか
	/// </summary>
	public static bool isValid
	{
		// True as soon as any entry exists, even before Load has finished.
		get { return m_Datas.Count > 0; }
	}

	/// <summary>
	/// 登録ステージ情報を外部に公開する。
	/// </summary>
	public static Dictionary<string, appStageParam.Data> datas
	{
		// Returns the live dictionary rather than a copy, so changes made by callers affect every
		// lookup here.
		get { return m_Datas; }
	}

	/// <summary>
	/// クリア
	/// </summary>
	public static void Clear()
	{
		// Same reset as Initialize: the loaded flag goes false and the dictionary is emptied.
		m_Loaded = false;

		m_Datas.Clear();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public static void Initialize()
	{
		m_Loaded = false;

		m_Datas.Clear();
	}

	/// <summary>
	/// ロード
	/// </summary>
	public static IEnumerator Load()
	{
		// Coroutine that waits for the asset request, decodes, then marks the data loaded. Each
		// error path ends in an endless yield loop, so m_Loaded stays false and a caller waiting
		// on this coroutine never resumes.
		var param_req = appAsset.loader.Load("params/stages");
		while (param_req.isBusy) { yield return null; }

		// Array-binary data goes to ArrayUtil.DecodeThread with the static BinaryDecode as
		// callback; anything else is treated as JSON text.
		if (param_req.GetFileTag() == ArrayUtil.TAG_ARRAYBIN)
		{
			sysDebugMenu.LogGreen("stages decode > array binary");
			var decode_job = ArrayUtil.DecodeThread("stages", param_req.byteArray, BinaryDecode);
			if (decode_job != null) { while (!decode_job.isEnd) { yield return null; } }

			// On a binary decode error an OK dialog is opened only if no system window exists yet,
			// its button pushes the "title" scene, and RemoveDownloadCache is called with the
			// request name before the coroutine parks.
			if (!string.IsNullOrEmpty(decode_job.error))
			{
				string errorText = "stages param error > " + decode_job.error;
				if (!appSystemWindow.HasInstance())
				{
					appSystemWindow.CreateErrorOk("load_ok", string.Empty, ()=> sysSceneManager.instance.PushScene("title"));
				}
				appDebugMenu.LogError(errorText);
				appAsset.downloader.RemoveDownloadCache(param_req.name);
				// ここから先には行かせない
				while (true) { yield return null; }
			}
		}
		else
		{
			// The JSON text is first parsed on a worker into the ThreadObject; the resulting list
			// is then handed to Decode.
			var javaScriptObject = new MiniJSONUtil.ThreadObject();
			string json = param_req.GetText();
			if (!string.IsNullOrEmpty(json))
			{
				javaScriptObject.text = json;
				var decode_job = MiniJSONUtil.DecodeThread("stages", javaScriptObject);
				if (decode_job != null) { while (decode_job.isEnd == false) { yield return null; } }
			}
			else
			{
				appDebugMenu.LogError("ファイルロードに失敗 > " + param_req.name);
				while (true) { yield return null; }
			}

			// With a thread manager, Decode runs as a job through Thread_Decode; without one it
			// runs here on the calling thread. Either way a returned error string parks the
			// coroutine.
			if (sysThreadManager.HasInstance())
			{
				var decode_job = sysThreadManager.instance.AddJob("stages decode", Thread_Decode, javaScriptObject);
				if (decode_job != null) { while (!decode_job.isEnd) { yield return null; } if (!string.IsNullOrEmpty(decode_job.error)) { appDebugMenu.Log("stage param error > " + decode_job.error); while (true) { yield return null; } } }
			}
			else
			{
				string error = appStageParam.Decode((IList)javaScriptObject.obj);
				if (!string.IsNullOrEmpty(error)) { appDebugMenu.Log("stage param error > " + error); while (true) { yield return null; } }
			}
		}

		// Forces a garbage collection only when appPlayerPrefs.GetSafeMode() reports true.
		if (appPlayerPrefs.GetSafeMode())
		{
			System.GC.Collect();
		}

		// The request is released only after decoding has copied everything into m_Datas.
		param_req.Unload();

		m_Loaded = true;
	}

	/// <summary>
	/// MiniJSONUtil.Decodeスレッドからのデコード呼び出し
	/// </summary>
	static void Thread_Decode(sysThreadManager.Job job)
	{
		// Job body for Load: a work object that is not a ThreadObject ends the job with no error
		// set; otherwise Decode's error text, or null on success, is stored on the job for Load to
		// check.
		MiniJSONUtil.ThreadObject tobj = job.work as MiniJSONUtil.ThreadObject;
		if (tobj == null) { return; }

		job.error = appStageParam.Decode((IList)tobj.obj);
		if (!string.IsNullOrEmpty(job.error)) { return; }
	}

	// Encode
	public static void Encode(string path)
	{
		// Writes every stage as pretty-printed JSON in dictionary enumeration order, as a list
		// that Decode can read back.
		IList list = new List<object>();	// JsonArray
		var itr = m_Datas.GetEnumerator();
		while (itr.MoveNext())
		{
			list.Add(itr.Current.Value.Encode());
		}
		// json string
		sysFileUtil.Write(path, MiniJSONUtil.Print(list, true));
	}

	// Decode
	public static string Decode(IList json)
	{
		// Returns null on success or an error text. A null or empty list is rejected before the
		// dictionary is cleared, so the previous data survives that case.
		if (json == null || json.Count == 0) { return "decode param error!"; }

		// From here on the previous data is gone, even if later entries fail.
		m_Datas.Clear();

		for (int i = 0; i < json.Count; ++i)
		{
			IDictionary ob = (IDictionary)json[i];
			// Null or empty entries are skipped without raising an error.
			if (ob == null || ob.Count == 0) { continue; }

			long id_long = MiniJSONUtil.GetSafeLong(ob, "id");
			string id = id_long.ToString();
			int categoryIdx = MiniJSONUtil.GetSafeInt(ob, "category");
			// Finds an entry only when the same id appeared earlier in this input, since the
			// dictionary was just cleared; that entry keeps its first category and desc and is
			// decoded again over itself.
			appStageParam.Data prop = appStageParam.GetData(id);
			if (prop == null)
			{
				// The registration index is the number of entries so far, e.g. the third distinct
				// id gets index 2.
				prop = new appStageParam.Data((appCommonParam.StageCategory)categoryIdx, m_Datas.Count, id);
				prop.comment = MiniJSONUtil.GetSafeString(ob, "desc");
				m_Datas.Add(id, prop);
			}
			// A failed stage decode removes that id and moves on rather than failing the whole
			// load.
			if (prop.Decode(ob) == false)
			{
				appDebugMenu.LogWarning("ステージデータデコードに失敗 > " + id_long);
				m_Datas.Remove(id);
				continue;
			}
		}

		return null;
	}

	/// <summary>
	/// データ数を返す.
	/// </summary>
	public static int GetDataNum()
	{
		if (m_Datas != null) { return m_Datas.Count; }
		return 0;
	}

	/// <summary>
	/// Stage情報を返す.
	/// </summary>
	public static appStageParam.Data GetData(long stageId)
	{
		appStageParam.Data data = null;
		// The id is converted to its decimal string to match the keys, e.g. 1001 becomes "1001".
		if (m_Datas.TryGetValue(stageId.ToString(), out data))
		{
			return data;
		}

		return null;
	}

	/// <summary>
	/// Stage情報を返す.
	/// </summary>
	public static appStageParam.Data GetData(string stageId)
	{
		appStageParam.Data data = null;
		if (m_Datas.TryGetValue(stageId, out data))
		{
			return data;
		}

		return null;
	}
	/// <summary>
	/// Quest情報を返す.
	/// </summary>
	public static appStageParam.QuestData GetQuestData(string questId)
	{
		// Linear scan over every stage and its quests; the first quest whose id string matches, in
		// dictionary enumeration order, is returned, otherwise null.
		foreach (var pair in m_Datas)
		{
			var list = pair.Value.GetQuests();
			if (list == null) { continue; }
			foreach (var item in list)
			{
				if (item.GetId() == questId)
				{
					return item;
				}
			}
		}

		return null;
	}

	public static appStageParam.Data GetDataFromQuestId(string questId)
	{
		// Same scan as GetQuestData, but returns the owning stage instead of the quest.
		foreach (var pair in m_Datas)
		{
			var list = pair.Value.GetQuests();
			if (list == null) { continue; }
			foreach (var item in list)
			{
				if (item.GetId() == questId)
				{
					return pair.Value;
				}
			}
		}

		return null;
	}

	public static appStageParam.QuestData GetQuestDataFromMapId(string mapId)
	{
		long mapIdLong;
		// A map id that is not a valid long returns null before any search; otherwise the first
		// quest listing that map, via HasMap, is returned.
		if (!long.TryParse(mapId, out mapIdLong)) { return null; }

		foreach (var pair in m_Datas)
		{
			var list = pair.Value.GetQuests();
			if (list == null) { continue; }
			foreach (var item in list)
			{
				if (item.HasMap(mapIdLong))
				{
					return item;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Stage配列を返す.
	/// </summary>
	public static appStageParam.Data[] GetDatas()
	{
		// New array each call; order follows dictionary enumeration.
		return m_Datas.Values.ToArray();
	}

	/// <summary>
	/// Stage配列を返す.
	/// </summary>
	public static appStageParam.Data[] GetDatas(appCommonParam.StageCategory category)
	{
		// Filters on the category given at construction; a category with no stages gives an empty
		// array.
		return m_Datas.Values.Where(prop => prop.GetCategory() == category).ToArray();
	}

	/// <summary>
	/// Stage IDリストを返す.
	/// </summary>
	public static string[] GetIds()
	{
		return m_Datas.Values.Select(p => p.GetId()).ToArray();
	}

	/// <summary>
	/// Stage 名前リストを返す.
	/// </summary>
	public static string[] GetNames()
	{
		// Names come from GetName, so a stage without a "base" message set contributes its id.
		return m_Datas.Values.Select(p=> p.GetName()).ToArray();
	}

	/// <summary>
	/// バイナリエンコード
	/// </summary>
	public static byte[] BinaryEncode(byte[] byteArray)
	{
		// 現データをデコード
		StreamReader reader = new StreamReader(new MemoryStream(byteArray), System.Text.Encoding.UTF8);
		// Reads the input bytes as UTF-8 JSON and runs Decode on them, which replaces the shared
		// dictionary as a side effect; a decode error or an empty result returns null instead of a
		// byte array.
		string text = reader.ReadToEnd();
		reader.Close();
		IList json = MiniJSONUtil.CreateList(text);
		if (!string.IsNullOrEmpty(appStageParam.Decode(json))) { return null; }

		// バイナリに変換
		if (m_Datas == null || m_Datas.Count == 0) { return null; }

		ArrayUtil.Writer binary = new ArrayUtil.Writer();
		// Layout after the header: Int32 entry count, then for each stage its id as Int64, its
		// category as Int32 and the Data body; the static BinaryDecode reads exactly this.
		binary.Begin(VERSION, 128);
		{
			binary.WriteInt32(m_Datas.Count);
			foreach (var pair in m_Datas)
			{
				appStageParam.Data prop = pair.Value;
				binary.WriteInt64(prop.GetIdToLong());
				binary.WriteInt32((int)prop.GetCategory());
				prop.BinaryEncode(binary);
			}
		}
		byteArray = binary.End();

		return byteArray;
	}

	/// <summary>
	/// バイナリデコード
	/// </summary>
	public static string BinaryDecode(byte[] byteArray)
	{
		// Returns null on success or an error text. Null input and a rejected header both return
		// before the dictionary is changed.
		if (byteArray == null) { return "decode error! > byte empty"; }

		ArrayUtil.Reader binary = new ArrayUtil.Reader();
		if (!binary.Begin(appStageParam.VERSION, byteArray)) { return "decode error! > unknown tag"; }

		string error = null;
		try
		{
			int len = binary.ReadInt32();
			// Cleared only after the count was read, so an exception while reading the count keeps
			// the old data, while one later leaves the entries read so far in place.
			m_Datas.Clear();
			for (int i = 0; i < len; ++i)
			{
				long id = binary.ReadInt64();
				int categoryIdx = binary.ReadInt32();
				string key = id.ToString();
				// As in Decode, a hit here means the id repeats within this binary, and that Data
				// is read again over itself.
				appStageParam.Data prop = appStageParam.GetData(id);
				if (prop == null)
				{
					prop = new appStageParam.Data((appCommonParam.StageCategory)categoryIdx, m_Datas.Count, key);
					m_Datas.Add(key, prop);
				}
				prop.BinaryDecode(binary);
			}
		}
		catch (Exception e)
		{
			// Any exception thrown while reading becomes the returned message instead of
			// propagating to the caller.
			error = "decode error! > " + e.ToString();
		}
		// End runs whether or not an exception occurred.
		binary.End();

		return error;
	}
}

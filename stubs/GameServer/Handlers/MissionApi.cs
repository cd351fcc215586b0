// Stands in for the game's server: achievements (missions) and crowns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

static partial class Api
{
	static void RegisterMission(Server s)
	{
		s.Route("/achievement/list", c => { JsonArray progress = UpdateAchievements(c); return new JsonObject { ["user_achievements"] = J.Copy(c.User.Achievements), ["mission_progress"] = progress }; });
		s.Route("/achievement/achieve", AchievementAchieve);
		s.Route("/achievement/receive", AchievementReceive);
		s.Route("/crown/progress", c => { UpdateCrownProgress(c); return new JsonObject { ["user_crown_achievements"] = J.Copy(c.User.CrownAchievements) }; });
		s.Route("/crown/status", CrownStatus);
		s.Route("/crown/receive", CrownReceive);
	}

	/// <summary>Counts a clear of the quest in the user's state (quest_clears: quest id -> clears), for mission progress.</summary>
	public static void CountQuestClear(User u, long questId)
	{
		JsonObject clears = J.Obj(u.R, "quest_clears");
		clears[questId.ToString()] = J.L(clears, questId.ToString()) + 1;
	}

	/// <summary>DataAchievementProgress rows: QuestClear (1) for each quest cleared with its clears, and OpenCollection (7) with
	/// the collection entries opened. Logins and multi clears the game reads from the user; OpenURL and FirstFriend show none;
	/// unit level, evolution and guest-clear conditions, which the achievements master does not list, get no rows.</summary>
	static JsonArray MissionProgress(User u)
	{
		JsonArray rows = new JsonArray();
		foreach( KeyValuePair<string, JsonNode> q in u.R["quest_clears"] as JsonObject ?? new JsonObject() )
			rows.Add(new JsonObject { ["type"] = 1, ["progress"] = new JsonObject { ["quest_id"] = long.Parse(q.Key), ["count"] = J.ToL(q.Value) } });
		rows.Add(new JsonObject { ["type"] = 7, ["progress"] = new JsonObject { ["count"] = u.Collections.Count(n => J.I(n, "state") != 0) } });
		return rows;
	}

	/// <summary>Records as achieved (state 0), once, each mission whose count reaches its condition's: the user's logins (4), a quest's
	/// clears (1, cond_values quest id and clears) and the collection (7) from the mission_progress rows, which it returns.</summary>
	static JsonArray UpdateAchievements(Ctx c)
	{
		JsonArray rows = MissionProgress(c.User);
		foreach( JsonNode m in c.Data.Table("achievements") )
		{
			long id = J.L(m, "id"), type = J.L(m, "cond_type");
			List<long> v = J.Longs(m, "cond_values");
			if( !J.B(m, "is_mission") || v.Count == 0 || J.Find(c.User.Achievements, "achievement_id", id) != null ) continue;
			JsonNode row = rows.FirstOrDefault(r => J.L(r, "type") == type && (type != 1 || J.L(r["progress"], "quest_id") == v[0]));
			long count = type == 4 ? c.User.Get("count_of_login") : row != null ? J.L(row["progress"], "count") : -1;
			if( count >= v.ElementAtOrDefault(type == 1 ? 1 : 0) )
				c.User.Achievements.Add(new JsonObject { ["id"] = c.Store.NextId("achievement", 1), ["achievement_id"] = id, ["state"] = 0 });
		}
		return rows;
	}

	/// <summary>Records the achievement (state 0 achieved) once.</summary>
	static JsonObject AchievementAchieve(Ctx c)
	{
		long aid = c.L("achievement_id");
		if( J.Find(c.Data.Table("achievements"), "id", aid) == null ) return c.Fail(Server.INVALID_PARAMETER);
		JsonObject a = J.Find(c.User.Achievements, "achievement_id", aid);
		if( a == null )
		{
			a = new JsonObject { ["id"] = c.Store.NextId("achievement", 1), ["achievement_id"] = aid, ["state"] = 0 };
			c.User.Achievements.Add(a);
		}
		return new JsonObject { ["user_achievement"] = J.Copy(a) };
	}

	/// <summary>State 1 (received) and the master's rewards given.</summary>
	static JsonObject AchievementReceive(Ctx c)
	{
		JsonObject a = J.Find(c.User.Achievements, "id", c.L("user_achievement_id"));
		if( a == null ) return c.Fail(Server.INVALID_PARAMETER, WithUser(c));
		if( J.I(a, "state") == 0 )
		{
			a["state"] = 1;
			foreach( JsonNode it in J.A(J.Find(c.Data.Table("achievements"), "id", J.L(a, "achievement_id")), "rewards") )
				GiveItem(c, c.User, J.L(it, "item_type"), J.L(it, "item_id"), J.L(it, "cnt"));
		}
		JsonObject r = WithUser(c);
		r["user_achievements"] = J.Copy(c.User.Achievements);
		return r;
	}

	static JsonArray CrownList(Ctx c, string list) { return c.Data.Tables.TryGetValue("crowns", out JsonNode n) ? J.A(n, list) : new JsonArray(); }

	/// <summary>Crown progress: for each crown achievement current_value is the user's value for its condition_type
	/// (1 rank, 2 coin, 5 orbs used, 6 friends; others 0); past_value is the value at the last receive.</summary>
	static void UpdateCrownProgress(Ctx c)
	{
		foreach( JsonNode ca in CrownList(c, "crown_achievements") )
		{
			long id = J.L(ca, "id");
			JsonObject p = J.Find(c.User.CrownAchievements, "crown_achievement_id", id);
			if( p == null ) c.User.CrownAchievements.Add(p = new JsonObject { ["crown_achievement_id"] = id, ["past_value"] = 0 });
			long type = J.L(ca, "condition_type");
			p["current_value"] = type == 1 ? c.User.Get("rank") : type == 2 ? c.User.Get("coin") : type == 5 ? c.User.Get("consumed_money") : type == 6 ? c.User.Friends.Count : 0;
		}
	}

	/// <summary>Abilities from the received crown rewards: each received reward listing an ability raises its level by one; the value is level_values[level].</summary>
	static void UpdateCrownAbilities(Ctx c)
	{
		c.User.CrownAbilities.Clear();
		foreach( JsonNode ab in CrownList(c, "crown_abilities") )
		{
			long type = J.L(ab, "ability_type");
			int level = CrownList(c, "crown_rewards").Count(rw => J.Find(c.User.CrownRewards, "crown_reward_id", J.L(rw, "id")) != null && J.A(rw, "ability_types").Any(t => J.ToL(t) == type));
			JsonArray values = J.A(ab, "level_values");
			if( level > 0 && values.Count > 0 ) c.User.CrownAbilities.Add(new JsonObject { ["ability_type"] = type, ["ability_value"] = J.ToL(values[Math.Min(level, values.Count - 1)]) });
		}
	}

	static JsonObject CrownStatus(Ctx c)
	{
		UpdateCrownProgress(c);
		UpdateCrownAbilities(c);
		return new JsonObject
		{
			["user_crown_abilities"] = J.Copy(c.User.CrownAbilities),
			["user_crown_achievements"] = J.Copy(c.User.CrownAchievements),
			["user_crown_rewards"] = J.Copy(c.User.CrownRewards),
		};
	}

	/// <summary>Each crown achievement level reached since the last receive (past_value &lt; value &lt;= current_value) adds its
	/// crown_cnt to the user's crowns; then every crown reward whose require_crown_cnt is reached and not yet received is
	/// received; its items are given.</summary>
	static JsonObject CrownReceive(Ctx c)
	{
		UpdateCrownProgress(c);
		foreach( JsonNode ca in CrownList(c, "crown_achievements") )
		{
			JsonObject p = J.Find(c.User.CrownAchievements, "crown_achievement_id", J.L(ca, "id"));
			foreach( JsonNode v in J.A(ca, "condition_values") )
				if( J.L(v, "value") > J.L(p, "past_value") && J.L(v, "value") <= J.L(p, "current_value") ) c.User.Add("crown_cnt", J.L(v, "crown_cnt"));
			p["past_value"] = J.L(p, "current_value");
		}
		JsonArray got = new JsonArray();
		foreach( JsonNode rw in CrownList(c, "crown_rewards") )
		{
			long id = J.L(rw, "id");
			if( J.L(rw, "require_crown_cnt") > c.User.Get("crown_cnt") || J.Find(c.User.CrownRewards, "crown_reward_id", id) != null ) continue;
			c.User.CrownRewards.Add(new JsonObject { ["crown_reward_id"] = id });
			foreach( JsonNode it in J.A(rw, "items") )
			{
				GiveItem(c, c.User, J.L(it, "item_type"), J.L(it, "item_id"), J.L(it, "cnt"));
				got.Add(J.Copy(it));
			}
		}
		UpdateCrownAbilities(c);
		JsonObject r = WithChars(c);
		r["got_items"] = got;
		r["user_crown_rewards"] = J.Copy(c.User.CrownRewards);
		r["user_crown_achievements"] = J.Copy(c.User.CrownAchievements);
		r["user_crown_abilities"] = J.Copy(c.User.CrownAbilities);
		return r;
	}
}

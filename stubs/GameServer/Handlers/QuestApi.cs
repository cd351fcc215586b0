// Stands in for the game's server: quest prepare, start, continue, finish (repeat answers 10008 with the same body), resume and rollback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

static partial class Api
{
	static void RegisterQuest(Server s)
	{
		s.Route("/quest/prepare", QuestPrepare);
		s.Route("/quest/start", QuestStart);
		s.Route("/quest/continue", QuestContinue);
		s.Route("/quest/finish", QuestFinish);
		s.Route("/quest/resume", QuestResume);
		s.Route("/quest/rollback", c => WithUser(c));
	}

	static JsonObject Play(Ctx c) { return c.User.Plays[c.L("user_quest_id").ToString()] as JsonObject; }

	static JsonObject QuestPrepare(Ctx c)
	{
		long questId = c.L("quest_id");
		if( !c.Data.Quest(questId, out JsonObject stage, out _, out _) ) return c.Fail(Server.INVALID_PARAMETER);
		long id = c.Store.NextId("quest", 5000001);
		c.User.Plays[id.ToString()] = new JsonObject { ["quest_id"] = questId, ["stage_id"] = J.L(stage, "id"), ["map_id"] = 0, ["continue_cnt"] = 0, ["started"] = false };
		return new JsonObject { ["user_quest_id"] = id };
	}

	/// <summary>Stamina (quest stmn) is spent; the map is drawn from the quest's maps by weight; the weather sent is kept.</summary>
	static JsonObject QuestStart(Ctx c)
	{
		JsonObject play = Play(c);
		long questId = c.L("quest_id", J.L(play, "quest_id"));
		if( play == null || !c.Data.Quest(questId, out JsonObject stage, out JsonObject quest, out _) ) return c.Fail(Server.INVALID_PARAMETER);
		if( !J.B(play, "started") )
		{
			SpendStamina(c, J.L(quest, "stmn"));
			if( J.B(c.Args, "auto_play") ) c.User.Add("auto_play_count", 1);
		}
		JsonArray maps = J.A(quest, "maps");
		long total = maps.Sum(m => Math.Max(1, J.L(m, "weight", 1))), pick = (long)(c.S.Random.NextDouble() * total), mapId = 0;
		foreach( JsonNode m in maps )
		{
			mapId = J.L(m, "map_id");
			if( (pick -= Math.Max(1, J.L(m, "weight", 1))) < 0 ) break;
		}
		play["quest_id"] = questId;
		play["map_id"] = mapId;
		play["started"] = true;
		JsonObject r = WithUser(c);
		r["user_quest_id"] = c.L("user_quest_id");
		r["map_id"] = mapId;
		r["weather"] = new JsonObject { ["type"] = Math.Max(0, c.I("weather_type")), ["block_ids"] = new JsonArray() };
		r["drops"] = new JsonArray();
		r["crystal_cnt"] = 0;
		r["crystal_piece_cnt"] = 0;
		r["crystal_items"] = new JsonArray();
		r["luck_crystal_items"] = new JsonArray();
		r["free_continue"] = false;
		r["s_val"] = 1;
		return r;
	}

	/// <summary>stamina_recover_at is when stamina is full again: each point spent moves it stamina_sec later.</summary>
	static void SpendStamina(Ctx c, long stmn)
	{
		long at = Math.Max(c.Now, c.User.Get("stamina_recover_at"));
		c.User.Set("stamina_recover_at", at + stmn * c.Data.Rule("stamina_sec", 300));
	}

	/// <summary>A continue costs continue_money orbs (free_money first).</summary>
	static JsonObject QuestContinue(Ctx c)
	{
		JsonObject play = Play(c);
		if( play == null ) return c.Fail(Server.INVALID_PARAMETER);
		if( !J.B(c.Args, "use_free_continue") && !TakeItem(c.User, 1, 0, c.Data.Rule("continue_money", 50)) ) return c.Fail(Server.MONEY_INSUFFICIENT, WithUser(c));
		play["continue_cnt"] = J.L(play, "continue_cnt") + 1;
		JsonObject r = WithUser(c);
		r["continue_cnt"] = J.L(play, "continue_cnt");
		return r;
	}

	/// <summary>
	/// status 10 CLEAR sets the quest's bit in clear_flags and the best time; the quest's exp goes to the user and to the user's units
	/// in parties; drop_items are given. The answer is kept: a repeated finish answers 10008 with the same body.
	/// </summary>
	static JsonObject QuestFinish(Ctx c)
	{
		JsonObject play = Play(c);
		if( play == null ) return c.Fail(Server.DIFFERENT_MAINTENANCE_COUNT, FinishBody(c, null, 0, 0));
		if( play["finished"] is JsonObject done ) return c.Fail(Server.DIFFERENT_MAINTENANCE_COUNT, (JsonObject)J.Copy(done));

		long questId = J.L(play, "quest_id");
		c.Data.Quest(questId, out JsonObject stage, out JsonObject quest, out int index);
		long stageId = J.L(stage, "id");
		int status = c.I("status");
		double clearTime = c.Args["clear_time"] != null ? J.D(c.Args, "clear_time") : 0;
		long exp = 0;
		JsonArray stageComplete = new JsonArray(), drop = new JsonArray();
		JsonObject group = J.Find(c.User.QuestGroups, "stage_id", stageId);

		if( status == 10 )
		{
			if( group == null ) { group = new JsonObject { ["stage_id"] = stageId, ["clear_flags"] = 0, ["best_clear_times"] = new JsonArray() }; c.User.QuestGroups.Add(group); }
			long flags = J.L(group, "clear_flags"), all = (1L << J.A(stage, "quests").Count) - 1;
			long newFlags = flags | (1L << index);
			group["clear_flags"] = newFlags;
			if( flags != all && newFlags == all )
			{
				foreach( JsonNode it in J.A(stage?["base"], "rewards") )
				{
					GiveItem(c, c.User, J.L(it, "item_type"), J.L(it, "item_id"), J.L(it, "cnt"));
					stageComplete.Add(new JsonObject { ["item_id"] = J.L(it, "item_id"), ["item_type"] = J.L(it, "item_type"), ["cnt"] = J.L(it, "cnt") });
				}
			}
			JsonArray best = J.Arr(group, "best_clear_times");
			JsonObject b = best.OfType<JsonObject>().FirstOrDefault(o => J.L(o, "quest_id") == questId && J.I(o, "type") == 0);
			if( b == null ) { b = new JsonObject { ["quest_id"] = questId, ["type"] = 0, ["clear_time"] = clearTime, ["speed_clear_rank"] = -1 }; best.Add(b); }
			else if( clearTime > 0 && clearTime < J.D(b, "clear_time") ) b["clear_time"] = clearTime;

			exp = J.L(quest, "exp");
			c.User.Add("experience", exp);
			HashSet<long> mine = new HashSet<long>();
			foreach( JsonNode p in J.A(c.Args, "parties") )
				if( J.L(p, "user_id") == c.User.Id ) foreach( JsonNode ch in J.A(p, "user_chars") ) mine.Add(J.L(ch, "id"));
			if( mine.Count == 0 ) mine.Add(c.User.Get("leader_user_char_id"));
			foreach( long id in mine ) { JsonObject ch = c.User.Char(id); if( ch != null ) GiveExp(c, ch, exp); }
			foreach( JsonNode it in J.A(c.Args, "drop_items") )
			{
				GiveItem(c, c.User, J.L(it, "item_type"), J.L(it, "item_id"), J.L(it, "cnt"));
				drop.Add(J.Copy(it));
			}
			c.Notify(5);
		}
		JsonObject body = FinishBody(c, group ?? new JsonObject { ["stage_id"] = stageId, ["clear_flags"] = 0, ["best_clear_times"] = new JsonArray() }, exp, clearTime);
		JsonObject bonuses = (JsonObject)body["got_bonuses"];
		bonuses["stage_complete"] = stageComplete;
		bonuses["drop"] = drop;
		play["finished"] = J.Copy(body);
		return body;
	}

	static JsonObject FinishBody(Ctx c, JsonObject group, long exp, double clearTime)
	{
		JsonObject r = WithChars(c);
		double best = clearTime;
		foreach( JsonNode b in J.A(group, "best_clear_times") ) if( J.D(b, "clear_time") > 0 ) best = best > 0 ? Math.Min(best, J.D(b, "clear_time")) : J.D(b, "clear_time");
		r["experience"] = exp;
		r["user_quest_group"] = J.Copy(group) ?? new JsonObject { ["stage_id"] = 0, ["clear_flags"] = 0, ["best_clear_times"] = new JsonArray() };
		r["kizuna_points"] = new JsonArray();
		r["got_bonuses"] = new JsonObject { ["kizuna"] = new JsonArray(), ["crystal"] = new JsonArray(), ["luck_crystal"] = new JsonArray(), ["contribute"] = new JsonArray(), ["stage_complete"] = new JsonArray(), ["drop"] = new JsonArray() };
		r["clear_time"] = clearTime;
		r["best_clear_time"] = best;
		r["speed_clear_rank"] = -1;
		return r;
	}

	static JsonObject QuestResume(Ctx c)
	{
		JsonObject play = Play(c);
		if( play == null || play["finished"] != null || !J.B(play, "started") ) return c.Fail(Server.INVALID_PARAMETER);
		return new JsonObject { ["quest_id"] = J.L(play, "quest_id"), ["map_id"] = J.L(play, "map_id"), ["free_continue"] = false };
	}
}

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

	/// <summary>Any user's play by its user_quest_id (the host's play that a guest joins).</summary>
	static JsonObject PlayOf(Ctx c, long userQuestId)
	{
		return c.Store.Users.Select(u => u.Plays[userQuestId.ToString()] as JsonObject).FirstOrDefault(p => p != null);
	}

	static JsonObject QuestPrepare(Ctx c)
	{
		long questId = c.L("quest_id");
		if( !c.Data.Quest(questId, out JsonObject stage, out _, out _) ) return c.Fail(Server.INVALID_PARAMETER);
		long id = c.Store.NextId("quest", 5000001);
		c.User.Plays[id.ToString()] = new JsonObject { ["quest_id"] = questId, ["stage_id"] = J.L(stage, "id"), ["map_id"] = 0, ["continue_cnt"] = 0, ["started"] = false };
		return new JsonObject { ["user_quest_id"] = id };
	}

	/// <summary>
	/// The first start of a play spends the quest's stamina (refused with 40001 when the user has less), one of the stage's tickets
	/// (base.ticket_id, item_type 7; refused with 40001 when the user has none) and for an auto play one of the auto plays left
	/// (refused when none is left). The map (drawn from the quest's maps by weight) and the drops are drawn once per play; a guest
	/// (is_host false) takes those of the host's play (host_user_quest_id) and joins its members. The weather sent is kept;
	/// free_continue is kept with the play for /quest/continue.
	/// </summary>
	static JsonObject QuestStart(Ctx c)
	{
		JsonObject play = Play(c), room = play;
		if( !J.B(c.Args, "is_host") && c.L("host_user_quest_id") != 0 ) room = PlayOf(c, c.L("host_user_quest_id"));
		long questId = room != play ? J.L(room, "quest_id") : c.L("quest_id", J.L(play, "quest_id"));
		if( play == null || room == null || !c.Data.Quest(questId, out JsonObject stage, out JsonObject quest, out _) ) return c.Fail(Server.INVALID_PARAMETER);
		if( !J.B(play, "started") )
		{
			bool auto = J.B(c.Args, "auto_play");
			if( Stamina(c) < J.L(quest, "stmn") ) return c.Fail(Server.ITEM_INSUFFICIENT, WithUser(c));
			if( auto && c.User.Get("auto_play_count") <= 0 ) return c.Fail(Server.INVALID_PARAMETER, WithUser(c));
			long ticket = J.L(stage["base"], "ticket_id");
			if( !TakeItem(c.User, 7, ticket, ticket != 0 ? 1 : 0) ) return c.Fail(Server.ITEM_INSUFFICIENT, WithUser(c));
			SpendStamina(c, J.L(quest, "stmn"));
			if( auto ) c.User.Add("auto_play_count", -1);
		}
		if( room["drops"] == null )
		{
			JsonArray maps = J.A(quest, "maps");
			long total = maps.Sum(m => Math.Max(1, J.L(m, "weight", 1))), pick = (long)(c.S.Random.NextDouble() * total), mapId = 0;
			foreach( JsonNode m in maps )
			{
				mapId = J.L(m, "map_id");
				if( (pick -= Math.Max(1, J.L(m, "weight", 1))) < 0 ) break;
			}
			room["map_id"] = mapId;
			room["drops"] = Drops(c, stage, mapId);
		}
		JsonArray members = J.Arr(room, "members");
		if( !members.Any(n => J.ToL(n) == c.User.Id) ) members.Add(c.User.Id);
		if( room != play ) play["room"] = c.L("host_user_quest_id");
		play["quest_id"] = questId;
		play["map_id"] = J.L(room, "map_id");
		play["drops"] = J.Copy(room["drops"]);
		play["started"] = true;
		if( play["free_continue"] == null ) play["free_continue"] = false;
		JsonObject r = WithUser(c);
		r["user_quest_id"] = c.L("user_quest_id");
		r["map_id"] = J.L(play, "map_id");
		r["weather"] = new JsonObject { ["type"] = Math.Max(0, c.I("weather_type")), ["block_ids"] = new JsonArray() };
		r["drops"] = J.Copy(play["drops"]);
		r["crystal_cnt"] = 0;
		r["crystal_piece_cnt"] = 0;
		r["crystal_items"] = new JsonArray();
		r["luck_crystal_items"] = new JsonArray();
		r["free_continue"] = J.B(play, "free_continue");
		r["s_val"] = 1;
		return r;
	}

	/// <summary>
	/// The drops of the map's blocks, drawn from the stage file: each gimmick, enemy and boss with "boxes" gets the boxes that pass
	/// their prob (of 1000), each with one item picked by weight. block_id is the block id as the client reads it (a number, else 0).
	/// </summary>
	static JsonArray Drops(Ctx c, JsonObject stage, long mapId)
	{
		JsonArray drops = new JsonArray();
		if( !c.Data.Stages.TryGetValue(J.L(stage, "id"), out Data.ServedFile file) ) return drops;
		JsonNode res = J.Parse(System.Text.Encoding.UTF8.GetString(file.bytes));
		JsonNode map = J.A(res, "stage_maps").FirstOrDefault(m => J.L(m, "id") == mapId);
		foreach( JsonNode areaId in J.A(map, "area") )
		{
			JsonNode block = J.A(res, "stage_blocks").FirstOrDefault(b => J.S(b, "id") == J.Raw(areaId));
			long.TryParse(J.Raw(areaId), out long blockId);
			foreach( JsonNode e in new[] { "gimmick", "enemy", "boss" }.SelectMany(k => J.A(block, k)) )
			{
				JsonArray boxes = new JsonArray();
				foreach( JsonNode box in J.A(e, "boxes") )
				{
					JsonArray items = J.A(box, "items");
					if( items.Count == 0 || J.L(box, "prob") < c.S.Random.Next(1000) ) continue;
					long pick = (long)(c.S.Random.NextDouble() * items.Sum(it => J.L(it, "weight"))), n = 0;
					JsonNode item = items.FirstOrDefault(it => (n += J.L(it, "weight")) > pick) ?? items[items.Count - 1];
					boxes.Add(new JsonObject { ["type"] = J.L(box, "type"), ["area"] = J.L(box, "area"), ["rank"] = J.L(box, "rank"),
						["item"] = new JsonObject { ["item_id"] = J.L(item, "item_id"), ["item_type"] = J.L(item, "item_type"), ["cnt"] = J.L(item, "cnt") } });
				}
				if( boxes.Count > 0 ) drops.Add(new JsonObject { ["block_id"] = blockId, ["guid"] = J.S(e, "guid"), ["boxes"] = boxes });
			}
		}
		return drops;
	}

	/// <summary>Stamina now, as the game counts it: the rank's stmn plus the crown ability STAMINA_EXT (2), less one for each stamina_sec (or part) to stamina_recover_at.</summary>
	static long Stamina(Ctx c)
	{
		long max = J.L(c.Data.RankRow((int)c.User.Get("rank")), "stmn") + J.L(J.Find(c.User.CrownAbilities, "ability_type", 2), "ability_value");
		long left = c.User.Get("stamina_recover_at") - c.Now, sec = Math.Max(1, c.Data.Rule("stamina_sec", 300));
		return left <= 0 ? max : max - (left + sec - 1) / sec;
	}

	/// <summary>stamina_recover_at is when stamina is full again: each point spent moves it stamina_sec later.</summary>
	static void SpendStamina(Ctx c, long stmn)
	{
		long at = Math.Max(c.Now, c.User.Get("stamina_recover_at"));
		c.User.Set("stamina_recover_at", at + stmn * c.Data.Rule("stamina_sec", 300));
	}

	/// <summary>A continue costs continue_money orbs (free_money first); a free one only when /quest/start answered it for the play (then it is used up).</summary>
	static JsonObject QuestContinue(Ctx c)
	{
		JsonObject play = Play(c);
		if( play == null ) return c.Fail(Server.INVALID_PARAMETER);
		bool free = J.B(c.Args, "use_free_continue");
		if( free && !J.B(play, "free_continue") ) return c.Fail(Server.QUEST_FREE_CONTINUE_MISMATCHED, WithUser(c));
		if( !free && !TakeItem(c.User, 1, 0, c.Data.Rule("continue_money", 50)) ) return c.Fail(Server.MONEY_INSUFFICIENT, WithUser(c));
		if( free ) play["free_continue"] = false;
		play["continue_cnt"] = J.L(play, "continue_cnt") + 1;
		JsonObject r = WithUser(c);
		r["continue_cnt"] = J.L(play, "continue_cnt");
		return r;
	}

	/// <summary>
	/// status 10 CLEAR sets the quest's bit in clear_flags, the best time and speed-clear rank; the quest's exp goes to the user and
	/// to the user's units in parties; of drop_items only those the server drew for the play at /quest/start are given (matched by
	/// type, id and count; each box once); in a room of two or more players who finish (finish_users), the contribution bonus of the
	/// rank sent (rules.json contribute_bonuses [{rank, items}]). The answer is kept: a repeated finish answers 10008 with the same body.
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
		int rank = -1;
		JsonArray stageComplete = new JsonArray(), drop = new JsonArray(), contribute = new JsonArray();
		JsonObject group = J.Find(c.User.QuestGroups, "stage_id", stageId);

		if( status == 10 )
		{
			if( group == null ) { group = new JsonObject { ["stage_id"] = stageId, ["clear_flags"] = 0, ["best_clear_times"] = new JsonArray() }; c.User.QuestGroups.Add(group); }
			long flags = J.L(group, "clear_flags"), all = (1L << J.A(stage, "quests").Count) - 1;
			long newFlags = flags | (1L << index);
			group["clear_flags"] = newFlags;
			CountQuestClear(c.User, questId);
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
			rank = SpeedRank(quest, clearTime);
			if( b == null ) { b = new JsonObject { ["quest_id"] = questId, ["type"] = 0, ["clear_time"] = clearTime, ["speed_clear_rank"] = rank }; best.Add(b); }
			else if( clearTime > 0 && clearTime < J.D(b, "clear_time") ) b["clear_time"] = clearTime;
			b["speed_clear_rank"] = Math.Max(rank, J.I(b, "speed_clear_rank", -1));

			exp = J.L(quest, "exp");
			c.User.Add("experience", exp);
			HashSet<long> mine = new HashSet<long>();
			foreach( JsonNode p in J.A(c.Args, "parties") )
				if( J.L(p, "user_id") == c.User.Id ) foreach( JsonNode ch in J.A(p, "user_chars") ) mine.Add(J.L(ch, "id"));
			if( mine.Count == 0 ) mine.Add(c.User.Get("leader_user_char_id"));
			foreach( long id in mine ) { JsonObject ch = c.User.Char(id); if( ch != null ) GiveExp(c, ch, exp); }
			List<JsonNode> drawn = J.A(play, "drops").SelectMany(d => J.A(d, "boxes")).Select(box => box["item"]).ToList();
			foreach( JsonNode it in J.A(c.Args, "drop_items") )
			{
				JsonNode item = drawn.FirstOrDefault(d => J.L(d, "item_type") == J.L(it, "item_type") && J.L(d, "item_id") == J.L(it, "item_id") && J.L(d, "cnt") == J.L(it, "cnt"));
				if( item == null ) continue;
				drawn.Remove(item);
				GiveItem(c, c.User, J.L(item, "item_type"), J.L(item, "item_id"), J.L(item, "cnt"));
				drop.Add(J.Copy(item));
			}
			JsonObject room = play["room"] != null ? PlayOf(c, J.L(play, "room")) : play;
			HashSet<long> members = J.A(room, "members").Select(n => J.ToL(n)).ToHashSet();
			List<long> finished = c.Longs("finish_users").Distinct().Where(members.Contains).ToList();
			long contributeRank = c.L("contribute_rank");
			if( finished.Count > 1 && finished.Contains(c.User.Id) && contributeRank >= 1 && contributeRank <= finished.Count )
			{
				foreach( JsonNode it in J.A(J.Find(J.A(c.Data.Rules, "contribute_bonuses"), "rank", contributeRank), "items") )
				{
					GiveItem(c, c.User, J.L(it, "item_type"), J.L(it, "item_id"), J.L(it, "cnt"));
					contribute.Add(new JsonObject { ["item_id"] = J.L(it, "item_id"), ["item_type"] = J.L(it, "item_type"), ["cnt"] = J.L(it, "cnt") });
				}
			}
			c.Notify(5);
		}
		JsonObject body = FinishBody(c, group ?? new JsonObject { ["stage_id"] = stageId, ["clear_flags"] = 0, ["best_clear_times"] = new JsonArray() }, exp, clearTime);
		JsonObject bonuses = (JsonObject)body["got_bonuses"];
		bonuses["stage_complete"] = stageComplete;
		bonuses["drop"] = drop;
		bonuses["contribute"] = contribute;
		body["speed_clear_rank"] = rank;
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

	/// <summary>The speed-clear rank of a clear time by the quest's times as the game reads them (spdbase, else spdbaseS and spdbaseA): 2 S, 1 A, 0 B; -1 where it has none.</summary>
	static int SpeedRank(JsonObject quest, double clearTime)
	{
		bool one = quest.ContainsKey("spdbase");
		if( !one && !quest.ContainsKey("spdbaseA") ) return -1;
		if( clearTime > 0 && clearTime <= J.D(quest, one ? "spdbase" : "spdbaseS") ) return 2;
		return clearTime > 0 && clearTime <= J.D(quest, one ? "spdbase" : "spdbaseA") ? 1 : 0;
	}

	static JsonObject QuestResume(Ctx c)
	{
		JsonObject play = Play(c);
		if( play == null || play["finished"] != null || !J.B(play, "started") ) return c.Fail(Server.INVALID_PARAMETER);
		return new JsonObject { ["quest_id"] = J.L(play, "quest_id"), ["map_id"] = J.L(play, "map_id"), ["free_continue"] = J.B(play, "free_continue") };
	}
}

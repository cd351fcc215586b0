// Stands in for the game's server: version, signup and login, user data, master list and information; shared record builders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

static partial class Api
{
	public static void Register(Server s)
	{
		RegisterUser(s);
		RegisterUnit(s);
		RegisterQuest(s);
		RegisterShop(s);
		RegisterSocial(s);
		RegisterMission(s);
	}

	static void RegisterUser(Server s)
	{
		s.Route("/version", Version, false);
		s.Route("/user/signup", Signup, false);
		s.Route("/user/login", Login, false);
		s.Route("/master/version", c => { JsonObject r = new JsonObject(); c.Data.VersionLists(r); return r; }, false);
		s.Route("/information/list", Information, false);
		s.Route("/migration/check", MigrationCheck, false);
		s.Route("/migration/execute", MigrationExecute, false);
		s.Route("/user/pre_restore", c => new JsonObject(), false);
		s.Route("/user/restore", c => { c.Store.Move(c.Str("old_uuid"), c.Str("new_uuid")); return new JsonObject(); }, false);
		s.Route("/user/backup", c => new JsonObject());
		s.Route("/beldarix/token", c => new JsonObject { ["token"] = "" });
		s.Route("/user/get", c => WithUser(c));
		s.Route("/user/update", c => { c.User.Data["name"] = c.Str("name"); return WithUser(c); });
		s.Route("/user/set_leader_char", SetLeader);
		s.Route("/user/set_first_char", SetFirstChar);
		s.Route("/user/quest_statuses", c => new JsonObject { ["user_quest_groups"] = J.Copy(c.User.QuestGroups) });
		s.Route("/user_data/get", UserData);
		s.Route("/char/list", c => new JsonObject { ["user_chars"] = J.Copy(c.User.Chars) });
		s.Route("/char_collection/list", c => new JsonObject { ["user_char_collections"] = J.Copy(c.User.Collections) });
	}

	/// <summary>status 0 normal, 1 a newer app (setting), migration_status 2 valid.</summary>
	static JsonObject Version(Ctx c)
	{
		return new JsonObject { ["status"] = c.S.HasAppUpdate ? 1 : 0, ["redirect_host"] = "", ["migration_status"] = 2 };
	}

	static JsonObject Signup(Ctx c)
	{
		string uuid = c.Str("uuid");
		if( string.IsNullOrEmpty(uuid) ) return c.Fail(Server.INVALID_PARAMETER);
		User u = c.Store.ByUuid(uuid) ?? NewUser(c, uuid, c.Str("name"));
		c.User = u;
		return WithUser(c);
	}

	static User NewUser(Ctx c, string uuid, string name)
	{
		JsonObject def = c.Data.NewUser;
		long id = c.Store.NextId("user", 100001);
		JsonObject data = J.Copy(def["user"]) as JsonObject ?? new JsonObject();
		data["id"] = id;
		data["name"] = string.IsNullOrEmpty(name) ? "Player" : name;
		data["friend_code"] = 300000000L + id;
		data["stamina_recover_at"] = c.Now;
		data["login_at"] = c.Now;
		foreach( string k in new[] { "rank", "max_char_slot" } ) if( !data.ContainsKey(k) ) data[k] = k == "rank" ? 1 : 100;
		foreach( string k in new[] { "experience", "coin", "free_money", "charge_money", "extend_stamina", "count_of_login", "count_of_continuous_login",
			"friend_point", "first_friend_count", "max_first_friend_count", "multi_quest_count", "adhoc_bonus_count", "rest_adhoc_bonus_count", "crown_cnt",
			"auto_play_count", "consumed_money", "ultimate_complete_count", "speed_s_count", "multiplay_point", "leader_user_char_id" } )
			if( !data.ContainsKey(k) ) data[k] = 0;
		if( !data.ContainsKey("is_beginner") ) data["is_beginner"] = true;
		if( data["items"] is not JsonArray ) data["items"] = new JsonArray();
		if( data["gacha_play_counts"] is not JsonArray ) data["gacha_play_counts"] = new JsonArray();

		User u = c.Store.Create(uuid, new JsonObject { ["user"] = data });
		foreach( JsonNode ch in J.A(def, "chars") ) AddChar(c, u, J.L(ch, "char_id"), ch as JsonObject);
		if( u.Chars.Count > 0 ) data["leader_user_char_id"] = J.L(u.Chars[0], "id");
		foreach( JsonNode q in J.A(def, "quest_groups") ) u.QuestGroups.Add(J.Copy(q));
		foreach( JsonNode a in J.A(def, "crown_abilities") ) u.CrownAbilities.Add(J.Copy(a));
		foreach( JsonNode m in J.A(def, "mails") ) AddMail(c, u, m as JsonObject);
		Console.WriteLine("new user " + id + " (" + uuid + ")");
		return u;
	}

	static JsonObject Login(Ctx c)
	{
		User u = c.Store.ByUuid(c.Str("uuid"));
		if( u == null ) return c.Fail(Server.NO_SESSION);
		c.User = u;
		string sid = Guid.NewGuid().ToString("N");
		u.R["session_id"] = sid;
		long last = u.Get("login_at");
		if( last / 86400 != c.Now / 86400 || u.Get("count_of_login") == 0 )
		{
			u.Add("count_of_login", 1);
			u.Set("count_of_continuous_login", c.Now / 86400 - last / 86400 <= 1 ? u.Get("count_of_continuous_login") + 1 : 1);
		}
		u.Set("login_at", c.Now);
		long nextDay = c.S.NextDayIn > 0 ? c.Now + c.S.NextDayIn : (c.Now / 86400 + 1) * 86400;
		JsonObject r = WithUser(c);
		r["session_id"] = sid;
		r["next_day_at"] = nextDay;
		r["local_data_clear_cnt"] = c.Data.Rule("local_data_clear_cnt", 0);
		return r;
	}

	/// <summary>The old app's account of a token, listed in data/server/old_app.json; null for any other token.</summary>
	static JsonObject OldAppAccount(Ctx c, string token)
	{
		if( string.IsNullOrEmpty(token) ) return null;
		return J.A(c.Data.OldApp, "accounts").OfType<JsonObject>().FirstOrDefault(a => J.S(a, "token") == token);
	}

	/// <summary>Whether an account has migrated under the token.</summary>
	static bool Migrated(Ctx c, string token)
	{
		return !string.IsNullOrEmpty(token) && c.Store.Users.Any(u => J.S(u.R, "migration_token") == token);
	}

	/// <summary>A listed token's account migrates onto the user of uuid, once: its user fields, units and quest progress
	/// replace the new user's. Any other token, or one already migrated, changes nothing. The outcome is kept for the check.</summary>
	static JsonObject MigrationExecute(Ctx c)
	{
		string token = c.Str("token");
		JsonObject account = OldAppAccount(c, token);
		User u = c.Store.ByUuid(c.Str("uuid"));
		bool migrates = account != null && u != null && !Migrated(c, token);
		c.Store.Migrations[token] = migrates;
		if( !migrates ) return new JsonObject();
		foreach( KeyValuePair<string, JsonNode> p in J.Obj(account, "user") ) u.Data[p.Key] = J.Copy(p.Value);
		u.Chars.Clear();
		u.Collections.Clear();
		foreach( JsonNode ch in J.A(account, "chars") ) AddChar(c, u, J.L(ch, "char_id"), ch as JsonObject);
		u.Set("leader_user_char_id", u.Chars.Count > 0 ? J.L(u.Chars[0], "id") : 0);
		u.QuestGroups.Clear();
		foreach( JsonNode q in J.A(account, "quest_groups") ) u.QuestGroups.Add(J.Copy(q));
		u.R["migration_token"] = token;
		Console.WriteLine("migration " + token + " -> user " + u.Id + " (" + u.Uuid + ")");
		return new JsonObject();
	}

	/// <summary>status 1 Success when the token's latest execute migrated it, 2 Failure otherwise.</summary>
	static JsonObject MigrationCheck(Ctx c)
	{
		return new JsonObject { ["status"] = J.B(c.Store.Migrations, c.Str("token")) ? 1 : 2, ["interval"] = 3000 };
	}

	static JsonObject SetLeader(Ctx c)
	{
		long id = c.L("user_char_id");
		if( c.User.Char(id) == null ) return c.Fail(Server.INVALID_PARAMETER);
		c.User.Set("leader_user_char_id", id);
		return WithUser(c);
	}

	/// <summary>The tutorial is skipped: the first unit becomes the leader and the tutorial quest (appPlayerPrefs.tutorialQuestId) counts as cleared.</summary>
	static JsonObject SetFirstChar(Ctx c)
	{
		JsonObject r = SetLeader(c);
		if( c.Result != Server.OK || !c.Data.Quest(61000101, out JsonObject stage, out JsonObject quest, out int index) ) return r;
		long stageId = J.L(stage, "id");
		JsonObject group = J.Find(c.User.QuestGroups, "stage_id", stageId);
		if( group == null ) { group = new JsonObject { ["stage_id"] = stageId, ["clear_flags"] = 0, ["best_clear_times"] = new JsonArray() }; c.User.QuestGroups.Add(group); }
		group["clear_flags"] = J.L(group, "clear_flags") | (1L << index);
		return r;
	}

	static JsonObject UserData(Ctx c)
	{
		User u = c.User;
		UpdateCrownProgress(c);
		JsonArray progress = UpdateAchievements(c);
		return new JsonObject
		{
			["user_chars"] = J.Copy(u.Chars),
			["user_achievements"] = J.Copy(u.Achievements),
			["mission_progress"] = progress,
			["user_quest_groups"] = J.Copy(u.QuestGroups),
			["user_mails"] = J.Copy(u.Mails),
			["user_char_collections"] = J.Copy(u.Collections),
			["user_crown_abilities"] = J.Copy(u.CrownAbilities),
			["user_crown_achievements"] = J.Copy(u.CrownAchievements),
			["user_crown_rewards"] = J.Copy(u.CrownRewards),
			["received_friend_request_list"] = FriendList(c, u.FriendRequests),
			["friend_list"] = FriendList(c, u.Friends),
		};
	}

	/// <summary>data/server/information.json, the gacha lineups, and an OPEN stage event for each stage that has none.</summary>
	static JsonObject Information(Ctx c)
	{
		JsonObject info = c.Data.Information;
		JsonObject r = new JsonObject();
		foreach( string k in new[] { "event_messages", "shop_items", "banners", "stage_events", "game_events", "billing_product_beginner_bonuses", "home_telops" } )
			r[k] = J.Copy(J.A(info, k));
		JsonArray events = (JsonArray)r["stage_events"];
		foreach( JsonNode st in c.Data.Table("stages") )
		{
			long id = J.L(st, "id");
			if( events.Any(e => J.L(e, "stage_id") == id && J.I(e, "type_id") == 1) ) continue;
			events.Add(new JsonObject { ["stage_id"] = id, ["type_id"] = 1, ["value"] = 0, ["text"] = "", ["start_at"] = 0, ["end_at"] = 4102444800L });
		}
		JsonArray lineups = new JsonArray();
		foreach( JsonNode l in c.Data.Gacha )
		{
			JsonObject copy = (JsonObject)J.Copy(l);
			copy.Remove("pool");
			lineups.Add(copy);
		}
		r["gacha_lineups"] = lineups;
		return r;
	}

	//------------------------------------------------------------------------------------------------
	// Shared builders

	/// <summary>{user} plus the rank recomputed from experience.</summary>
	public static JsonObject WithUser(Ctx c, JsonObject r = null)
	{
		r ??= new JsonObject();
		JsonObject rank = c.Data.RankFor(c.User.Get("experience"));
		if( rank != null && J.I(rank, "rank") > c.User.Get("rank") ) c.User.Set("rank", J.I(rank, "rank"));
		r["user"] = J.Copy(c.User.Data);
		return r;
	}

	public static JsonObject AddChar(Ctx c, User u, long charId, JsonObject init = null)
	{
		JsonObject ch = new JsonObject
		{
			["id"] = c.Store.NextId("char", 1000001),
			["user_id"] = u.Id,
			["char_id"] = charId,
			["level"] = J.I(init, "level", 1),
			["experience"] = J.L(init, "experience"),
			["luck"] = J.I(init, "luck", 1),
			["extend_luck"] = 0, ["bonus_luck"] = 0,
			["extend_hp"] = 0, ["extend_attack"] = 0, ["extend_speed"] = 0,
		};
		u.Chars.Add(ch);
		JsonObject col = J.Find(u.Collections, "char_id", charId);
		if( col == null ) u.Collections.Add(new JsonObject { ["user_id"] = u.Id, ["char_id"] = charId, ["state"] = 1 });
		else col["state"] = 1;
		return ch;
	}

	public static void AddMail(Ctx c, User u, JsonObject m)
	{
		u.Mails.Add(new JsonObject
		{
			["id"] = c.Store.NextId("mail", 1),
			["user_id"] = u.Id,
			["sender_id"] = J.L(m, "sender_id"),
			["title"] = J.S(m, "title"),
			["message"] = J.S(m, "message"),
			["status"] = 0,
			["has_reward"] = J.A(m, "items").Count > 0,
			["created_at"] = c.Now,
			["items"] = J.Copy(J.A(m, "items")),
		});
	}

	/// <summary>DataUserSummary of a user (leader_user_char always an object).</summary>
	public static JsonObject Summary(User u)
	{
		return new JsonObject
		{
			["id"] = u.Id,
			["friend_code"] = u.Get("friend_code"),
			["name"] = J.S(u.Data, "name"),
			["rank"] = u.Get("rank"),
			["experience"] = u.Get("experience"),
			["leader_user_char"] = J.Copy(u.Char(u.Get("leader_user_char_id"))) ?? new JsonObject(),
			["login_at"] = u.Get("login_at"),
			["crown_cnt"] = u.Get("crown_cnt"),
		};
	}

	/// <summary>DataFriend list for user ids (friend_user always an object); next_bonus is rules.json friend_bonus, the item a friend's full bond gives.</summary>
	public static JsonArray FriendList(Ctx c, IEnumerable<JsonNode> ids)
	{
		JsonArray a = new JsonArray();
		foreach( JsonNode n in ids.ToList() )
		{
			User f = c.Store.ById(J.ToL(n));
			if( f == null ) continue;
			a.Add(new JsonObject
			{
				["user_id"] = f.Id,
				["buddy_point"] = 0,
				["buddy_point_locked"] = false,
				["next_bonus"] = J.Copy(c.Data.Rules["friend_bonus"]),
				["friend_user"] = Summary(f),
			});
		}
		return a;
	}

	/// <summary>Give an item (DataItem: item_type 1 orbs, 2 coin, 4 chara, 10 friend points, others kept in user.items).</summary>
	public static void GiveItem(Ctx c, User u, long type, long id, long cnt)
	{
		switch( type )
		{
		case 1: u.Add("free_money", cnt); break;
		case 2: u.Add("coin", cnt); break;
		case 4: for( long i = 0; i < cnt; i++ ) AddChar(c, u, id); break;
		case 10: u.Add("friend_point", cnt); break;
		default:
			JsonObject it = FindItem(u, type, id);
			if( it == null ) J.Arr(u.Data, "items").Add(new JsonObject { ["item_id"] = id, ["item_type"] = type, ["cnt"] = cnt });
			else it["cnt"] = J.L(it, "cnt") + cnt;
			break;
		}
	}

	/// <summary>The user's entry of an item kept in user.items (item_type and item_id), or null.</summary>
	public static JsonObject FindItem(User u, long type, long id)
	{
		return J.Arr(u.Data, "items").OfType<JsonObject>().FirstOrDefault(o => J.L(o, "item_type") == type && J.L(o, "item_id") == id);
	}

	/// <summary>Take an item; false (nothing taken) when the user has too few. Orbs go free_money first, then charge_money.</summary>
	public static bool TakeItem(User u, long type, long id, long cnt)
	{
		if( cnt <= 0 ) return true;
		switch( type )
		{
		case 1:
			long free = u.Get("free_money"), charge = u.Get("charge_money");
			if( free + charge < cnt ) return false;
			long fromFree = Math.Min(free, cnt);
			u.Set("free_money", free - fromFree);
			u.Set("charge_money", charge - (cnt - fromFree));
			u.Add("consumed_money", cnt);
			return true;
		case 2:
			if( u.Get("coin") < cnt ) return false;
			u.Add("coin", -cnt);
			return true;
		case 10:
			if( u.Get("friend_point") < cnt ) return false;
			u.Add("friend_point", -cnt);
			return true;
		default:
			JsonObject it = FindItem(u, type, id);
			if( it == null || J.L(it, "cnt") < cnt ) return false;
			it["cnt"] = J.L(it, "cnt") - cnt;
			return true;
		}
	}
}

// Stands in for the game's server: friends, invitations, mails, home feed and matching registrations (kept in memory).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

static partial class Api
{
	class Registration { public long userId, questId, userCharId, luckCharId; public string hostname, roomId, passcode; public double lat, lon; public long at; }
	static readonly Dictionary<long, Registration> s_Matching = new Dictionary<long, Registration>();

	static void RegisterSocial(Server s)
	{
		s.Route("/friend/list", FriendLists);
		s.Route("/friend/buddy_list", BuddyList);
		s.Route("/friend/apply", FriendApply);
		s.Route("/friend/accept", c => { long id = c.L("friend_id"); if( c.User.FriendRequests.Any(n => J.ToL(n) == id) ) MakeFriends(c, id); return FriendLists(c); });
		s.Route("/friend/establish", c => { MakeFriends(c, c.L("friend_id")); return FriendLists(c); });
		s.Route("/friend/unfriend", Unfriend);
		s.Route("/friend/refuse", c => { foreach( long id in c.Longs("friend_ids") ) RemoveId(c.User.FriendRequests, id); return FriendLists(c); });
		s.Route("/friend/find", FriendFind);
		s.Route("/home/feed", c => new JsonObject { ["cheer_feed_list"] = new JsonArray() });
		s.Route("/invitation/generate", c => new JsonObject
		{
			["invitation_url"] = "http://127.0.0.1:" + c.S.Settings.Port + "/invite/" + c.User.Get("friend_code"),
			["invitation_message"] = "Friend code " + c.User.Get("friend_code"),
		});
		s.Route("/invitation/join", InvitationJoin);
		s.Route("/mail/list", c => new JsonObject { ["user_mails"] = J.CopyAll(c.User.Mails.Skip(c.I("offset")).Take((int)c.Data.Rule("mail_page_size", 20))) });
		s.Route("/mail/set_statuses", MailSetStatuses);
		s.Route("/matching/hosts", MatchingHosts);
		s.Route("/matching/register", MatchingRegister);
		s.Route("/matching/sustain", c => { if( s_Matching.TryGetValue(c.User.Id, out Registration r) ) r.at = c.Now; return new JsonObject(); });
		s.Route("/matching/update", c => new JsonObject());
		s.Route("/matching/close", c => { s_Matching.Remove(c.User.Id); return new JsonObject(); });
		s.Route("/matching/list", MatchingList);
	}

	static void RemoveId(JsonArray a, long id)
	{
		foreach( JsonNode n in a.Where(n => J.ToL(n) == id).ToList() ) a.Remove(n);
	}

	static void MakeFriends(Ctx c, long otherId)
	{
		User o = c.Store.ById(otherId);
		if( o == null || o.Id == c.User.Id ) return;
		RemoveId(c.User.FriendRequests, otherId);
		RemoveId(o.FriendRequests, c.User.Id);
		if( !c.User.Friends.Any(n => J.ToL(n) == otherId) ) c.User.Friends.Add(otherId);
		if( !o.Friends.Any(n => J.ToL(n) == c.User.Id) ) o.Friends.Add(c.User.Id);
		c.User.Data["is_beginner"] = false;	// a friend ends the beginner (as the game does on its first friend)
		o.Data["is_beginner"] = false;
		c.Notify(1);
	}

	static JsonObject FriendLists(Ctx c)
	{
		return new JsonObject { ["received_friend_request_list"] = FriendList(c, c.User.FriendRequests), ["friend_list"] = FriendList(c, c.User.Friends) };
	}

	/// <summary>Helpers: the friends, and as buddies other users who are not friends (newest login first, up to 10).</summary>
	static JsonObject BuddyList(Ctx c)
	{
		HashSet<long> friends = c.User.Friends.Select(n => J.ToL(n)).ToHashSet();
		IEnumerable<JsonNode> others = c.Store.Users.Where(u => u.Id != c.User.Id && !friends.Contains(u.Id))
			.OrderByDescending(u => u.Get("login_at")).Take(10).Select(u => (JsonNode)u.Id);
		return new JsonObject { ["friend_list"] = FriendList(c, c.User.Friends), ["buddy_list"] = FriendList(c, others) };
	}

	static JsonObject FriendApply(Ctx c)
	{
		User o = c.Store.ById(c.L("target_user_id"));
		if( o == null || o.Id == c.User.Id ) return c.Fail(Server.INVALID_PARAMETER);
		if( c.User.FriendRequests.Any(n => J.ToL(n) == o.Id) ) return c.Fail(Server.FRIEND_ALREADY_RECEIVED);
		if( !o.FriendRequests.Any(n => J.ToL(n) == c.User.Id) && !o.Friends.Any(n => J.ToL(n) == c.User.Id) ) o.FriendRequests.Add(c.User.Id);
		return new JsonObject();
	}

	static JsonObject Unfriend(Ctx c)
	{
		long id = c.L("friend_id");
		RemoveId(c.User.Friends, id);
		User o = c.Store.ById(id);
		if( o != null ) RemoveId(o.Friends, c.User.Id);
		return FriendLists(c);
	}

	static JsonObject FriendFind(Ctx c)
	{
		User o = c.Store.ByFriendCode(c.L("friend_code"));
		if( o == null ) return c.Fail(Server.INVALID_PARAMETER, new JsonObject { ["friend_user"] = new JsonObject { ["leader_user_char"] = new JsonObject() } });
		return new JsonObject { ["friend_user"] = Summary(o) };
	}

	static JsonObject InvitationJoin(Ctx c)
	{
		User o = c.Store.ByFriendCode(c.L("friend_code"));
		if( o == null || o.Id == c.User.Id ) return c.Fail(Server.INVALID_PARAMETER, new JsonObject { ["invite_user"] = new JsonObject { ["leader_user_char"] = new JsonObject() } });
		return new JsonObject { ["invite_user"] = Summary(o) };
	}

	/// <summary>status 1 (received) gives an unread mail's items once and leaves a deleted mail deleted; status 2 (deleted) gives nothing.</summary>
	static JsonObject MailSetStatuses(Ctx c)
	{
		int status = c.I("status");
		foreach( long id in c.Longs("user_mail_ids") )
		{
			JsonObject m = J.Find(c.User.Mails, "id", id);
			if( m == null || (status == 1 && J.I(m, "status") == 2) ) continue;
			if( status == 1 && J.I(m, "status") == 0 )
			{
				foreach( JsonNode it in J.A(m, "items") ) GiveItem(c, c.User, J.L(it, "item_type"), J.L(it, "item_id"), J.L(it, "cnt"));
				m["has_reward"] = false;
			}
			m["status"] = status;
		}
		JsonObject r = WithUser(c);
		r["user_mails"] = J.Copy(c.User.Mails);
		return r;
	}

	/// <summary>The Photon stand-in's address from the setting (--photon HOST:PORT).</summary>
	static JsonObject MatchingHosts(Ctx c)
	{
		string[] p = c.S.Settings.Photon.Split(':');
		int port = p.Length > 1 && int.TryParse(p[1], out int n) ? n : 4530;
		return new JsonObject { ["host"] = new JsonObject { ["hostname"] = p[0], ["tcp_port"] = port, ["udp_port"] = port } };
	}

	static JsonObject MatchingRegister(Ctx c)
	{
		s_Matching[c.User.Id] = new Registration
		{
			userId = c.User.Id, questId = c.L("quest_id"), userCharId = c.L("user_char_id"), luckCharId = c.L("team_luck_user_char_id"),
			hostname = c.Str("hostname"), roomId = c.Str("room_id"), passcode = c.Str("passcode"),
			lat = J.D(c.Args, "latitude"), lon = J.D(c.Args, "longitude"), at = c.Now,
		};
		return new JsonObject();
	}

	/// <summary>
	/// Open registrations of other users (renewed within 5 minutes); with a passcode only those with the same passcode. Those
	/// within rules.json matching_near_m metres of the position sent are matching_hosts, the others far_matching_hosts.
	/// </summary>
	static JsonObject MatchingList(Ctx c)
	{
		string pass = c.Str("passcode");
		double lat = J.D(c.Args, "latitude"), lon = J.D(c.Args, "longitude");
		JsonArray near = new JsonArray(), far = new JsonArray();
		foreach( Registration r in s_Matching.Values.ToList() )
		{
			if( c.Now - r.at > 300 ) { s_Matching.Remove(r.userId); continue; }
			if( r.userId == c.User.Id || (!string.IsNullOrEmpty(pass) && r.passcode != pass) ) continue;
			User host = c.Store.ById(r.userId);
			if( host == null ) continue;
			JsonObject luck = host.Char(r.luckCharId);
			c.Data.Quest(r.questId, out _, out JsonObject quest, out _);
			(Distance(lat, lon, r.lat, r.lon) <= c.Data.Rule("matching_near_m", 500) ? near : far).Add(new JsonObject
			{
				["quest_id"] = r.questId,
				["host_user"] = Summary(host),
				["user_char"] = J.Copy(host.Char(r.userCharId)) ?? new JsonObject(),
				["team_luck"] = new JsonObject { ["luck"] = J.L(luck, "luck"), ["bonus_luck"] = J.L(luck, "bonus_luck"), ["extend_luck"] = J.L(luck, "extend_luck") },
				["hostname"] = r.hostname,
				["room_id"] = r.roomId,
				["guest_play_limit"] = J.L(quest, "guest_play_limit"),
			});
		}
		return new JsonObject { ["matching_hosts"] = near, ["far_matching_hosts"] = far };
	}

	/// <summary>Metres between two positions (degrees) on the earth's surface.</summary>
	static double Distance(double lat1, double lon1, double lat2, double lon2)
	{
		double r = Math.PI / 180, a = Math.Pow(Math.Sin((lat2 - lat1) * r / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin((lon2 - lon1) * r / 2), 2);
		return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
	}
}

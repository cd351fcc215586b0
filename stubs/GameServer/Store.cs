// Stands in for the game's server: users kept by uuid (units, quests, achievements, crowns, friends, mails) and file versions, saved to one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>One user: the record as saved. user = DataUser as sent; the lists are sent as they are.</summary>
class User
{
	public readonly JsonObject R;
	public User(JsonObject r) { R = r; }

	public string Uuid { get { return J.S(R, "uuid"); } }
	public long Id { get { return J.L(Data, "id"); } }
	public JsonObject Data { get { return J.Obj(R, "user"); } }
	public JsonArray Chars { get { return J.Arr(R, "user_chars"); } }
	public JsonArray QuestGroups { get { return J.Arr(R, "user_quest_groups"); } }
	public JsonArray Achievements { get { return J.Arr(R, "user_achievements"); } }
	public JsonArray CrownRewards { get { return J.Arr(R, "user_crown_rewards"); } }
	public JsonArray CrownAchievements { get { return J.Arr(R, "user_crown_achievements"); } }
	public JsonArray CrownAbilities { get { return J.Arr(R, "user_crown_abilities"); } }
	public JsonArray Collections { get { return J.Arr(R, "user_char_collections"); } }
	public JsonArray Mails { get { return J.Arr(R, "user_mails"); } }
	public JsonArray Friends { get { return J.Arr(R, "friends"); } }				// user ids
	public JsonArray FriendRequests { get { return J.Arr(R, "friend_requests"); } }	// user ids that applied to this user
	public JsonObject Plays { get { return J.Obj(R, "plays"); } }					// user_quest_id -> {quest_id, map_id, continue_cnt, finished}

	public JsonObject Char(long userCharId) { return J.Find(Chars, "id", userCharId); }

	public long Get(string key) { return J.L(Data, key); }
	public void Set(string key, long value) { Data[key] = value; }
	public void Add(string key, long value) { Data[key] = J.L(Data, key) + value; }
}

class Store
{
	readonly string m_Path;
	JsonObject m_Root = new JsonObject();
	public readonly object Lock = new object();

	public Store(string path)
	{
		m_Path = path;
		if( File.Exists(path) ) m_Root = J.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject();
	}

	public string StateDir { get { return Path.GetDirectoryName(Path.GetFullPath(m_Path)); } }

	public void Save()
	{
		Directory.CreateDirectory(StateDir);
		string tmp = m_Path + ".tmp";
		File.WriteAllText(tmp, m_Root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
		File.Move(tmp, m_Path, true);
	}

	/// <summary>Next number of a counter ("user", "char", "quest", "mail", ...).</summary>
	public long NextId(string counter, long first)
	{
		JsonObject next = J.Obj(m_Root, "next");
		long id = Math.Max(J.L(next, counter), first);
		next[counter] = id + 1;
		return id;
	}

	/// <summary>Version of a served file: 1 at first, raised each time its content changes.</summary>
	public long FileVersion(string key, byte[] bytes)
	{
		JsonObject files = J.Obj(m_Root, "files");
		string hash = Convert.ToHexString(SHA256.HashData(bytes));
		JsonObject f = files[key] as JsonObject;
		if( f == null ) { f = new JsonObject { ["hash"] = hash, ["version"] = 1 }; files[key] = f; }
		else if( J.S(f, "hash") != hash ) { f["hash"] = hash; f["version"] = J.L(f, "version") + 1; }
		return J.L(f, "version");
	}

	JsonObject UsersObj { get { return J.Obj(m_Root, "users"); } }

	/// <summary>Migration token -> whether its latest /migration/execute migrated it.</summary>
	public JsonObject Migrations { get { return J.Obj(m_Root, "migrations"); } }

	public IEnumerable<User> Users { get { return UsersObj.Select(p => new User(p.Value as JsonObject)); } }

	public User ByUuid(string uuid) { return uuid != null && UsersObj[uuid] is JsonObject o ? new User(o) : null; }
	public User ById(long id) { return Users.FirstOrDefault(u => u.Id == id); }
	public User BySession(string sid) { return string.IsNullOrEmpty(sid) ? null : Users.FirstOrDefault(u => J.S(u.R, "session_id") == sid); }
	public User ByFriendCode(long code) { return Users.FirstOrDefault(u => u.Get("friend_code") == code); }

	public User Create(string uuid, JsonObject record)
	{
		record["uuid"] = uuid;
		UsersObj[uuid] = record;
		return new User(record);
	}

	public void Remove(string uuid) { UsersObj.Remove(uuid); }
	public void Move(string from, string to)
	{
		if( UsersObj[from] is not JsonObject o ) return;
		UsersObj.Remove(from);
		o["uuid"] = to;
		UsersObj[to] = o;
	}
}

// Stands in for the game's server: the data folder (masters, stage maps, resources, server tables) and the files it serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

class Data
{
	public class ServedFile
	{
		public string name;		// master name, stage id or resource name
		public int os;			// resources: 0 common, 1 android, 2 ios, 3 windows
		public byte[] bytes;
		public long version;
	}

	static readonly string[] OsDirs = { "common", "android", "ios", "windows" };

	public readonly string Dir;
	public readonly Dictionary<string, ServedFile> Masters = new Dictionary<string, ServedFile>();
	public readonly Dictionary<long, ServedFile> Stages = new Dictionary<long, ServedFile>();
	public readonly Dictionary<string, ServedFile> Resources = new Dictionary<string, ServedFile>();	// key "<osdir>/<name>"
	public readonly Dictionary<string, JsonNode> Tables = new Dictionary<string, JsonNode>();
	public JsonObject NewUser = new JsonObject(), Information = new JsonObject(), Rules = new JsonObject(), OldApp = new JsonObject();
	public JsonArray Gacha = new JsonArray();

	readonly Dictionary<long, JsonObject> m_Charas = new Dictionary<long, JsonObject>();
	readonly Dictionary<long, (JsonObject stage, JsonObject quest, int index)> m_Quests = new Dictionary<long, (JsonObject, JsonObject, int)>();

	public Data(string dir) { Dir = dir; }

	/// <summary>Read every file of the data folder; versions come from the store (bumped when content changes).</summary>
	public void Load(Store store)
	{
		Masters.Clear(); Stages.Clear(); Resources.Clear(); Tables.Clear(); m_Charas.Clear(); m_Quests.Clear();

		string masters = Path.Combine(Dir, "masters");
		if( Directory.Exists(masters) )
		{
			foreach( string path in Directory.GetFiles(masters, "*.json").OrderBy(p => p, StringComparer.Ordinal) )
			{
				string name = Path.GetFileNameWithoutExtension(path);
				byte[] bytes = File.ReadAllBytes(path);
				Masters[name] = new ServedFile { name = name, bytes = bytes, version = store.FileVersion("masters/" + name, bytes) };
				JsonNode table = J.Parse(Encoding.UTF8.GetString(bytes));
				if( table == null ) Console.WriteLine("data: masters/" + name + ".json is not JSON");
				Tables[name] = table;
			}
		}

		string stages = Path.Combine(Dir, "stages");
		if( Directory.Exists(stages) )
		{
			foreach( string path in Directory.GetFiles(stages, "*.json") )
			{
				if( !long.TryParse(Path.GetFileNameWithoutExtension(path), out long id) ) continue;
				byte[] bytes = File.ReadAllBytes(path);
				Stages[id] = new ServedFile { name = id.ToString(), bytes = bytes, version = store.FileVersion("stages/" + id, bytes) };
			}
		}

		for( int os = 0; os < OsDirs.Length; os++ )
		{
			string dir = Path.Combine(Dir, "resources", OsDirs[os]);
			if( !Directory.Exists(dir) ) continue;
			foreach( string path in Directory.GetFileSystemEntries(dir).OrderBy(p => p, StringComparer.Ordinal) )
			{
				string name = Path.GetFileName(path).ToLowerInvariant();
				if( name.StartsWith(".") ) continue;
				byte[] bytes;
				if( Directory.Exists(path) ) bytes = name.StartsWith("pack_") ? BuildPack(path) : BuildZip(path);
				else if( name.EndsWith(".png") ) { bytes = Ubin(File.ReadAllBytes(path)); name = name.Substring(0, name.Length - 4); }	// a texture: PNG in a UBIN
				else bytes = File.ReadAllBytes(path);
				string key = OsDirs[os] + "/" + name;
				Resources[key] = new ServedFile { name = name, os = os, bytes = bytes, version = store.FileVersion("resources/" + key, bytes) };
			}
		}

		string server = Path.Combine(Dir, "server");
		NewUser = ReadObject(Path.Combine(server, "new_user.json"));
		Information = ReadObject(Path.Combine(server, "information.json"));
		Rules = ReadObject(Path.Combine(server, "rules.json"));
		OldApp = ReadObject(Path.Combine(server, "old_app.json"));
		Gacha = ReadObject(Path.Combine(server, "gacha.json"))["gacha_lineups"] as JsonArray ?? new JsonArray();

		foreach( string table in new[] { "charas", "bosses" } )
			foreach( JsonNode n in Table(table) ) if( n is JsonObject o ) m_Charas[J.L(o, "id")] = o;
		foreach( JsonNode n in Table("stages") )
		{
			if( n is not JsonObject stage ) continue;
			JsonArray quests = J.A(stage, "quests");
			for( int i = 0; i < quests.Count; i++ ) m_Quests[J.L(quests[i], "quest_id")] = (stage, quests[i] as JsonObject, i);
		}
		store.Save();
		Console.WriteLine("data: " + Masters.Count + " masters, " + Stages.Count + " stages, " + Resources.Count + " resources from " + Dir);
	}

	static JsonObject ReadObject(string path)
	{
		if( !File.Exists(path) ) return new JsonObject();
		return J.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject();
	}

	//------------------------------------------------------------------------------------------------
	/// <summary>The three lists of /master/version; an empty url means the client fetches /download/...</summary>
	public void VersionLists(JsonObject res)
	{
		JsonArray m = new JsonArray(), s = new JsonArray(), r = new JsonArray();
		foreach( ServedFile f in Masters.Values ) m.Add(new JsonObject { ["name"] = f.name, ["version"] = f.version, ["url"] = "", ["size"] = f.bytes.Length });
		foreach( KeyValuePair<long, ServedFile> f in Stages.OrderBy(p => p.Key) ) s.Add(new JsonObject { ["stage_id"] = f.Key, ["version"] = f.Value.version, ["url"] = "", ["size"] = f.Value.bytes.Length });
		foreach( ServedFile f in Resources.Values ) r.Add(new JsonObject { ["name"] = f.name, ["os"] = f.os, ["version"] = f.version, ["url"] = "", ["size"] = f.bytes.Length });
		res["master_versions"] = m;
		res["stage_versions"] = s;
		res["resource_versions"] = r;
	}

	/// <summary>/download/masters/name, /download/stages/id, /download/resources/osdir/name</summary>
	public byte[] Download(string path)
	{
		string[] p = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
		if( p.Length < 3 || p[0] != "download" ) return null;
		if( p[1] == "masters" ) return Masters.TryGetValue(Path.GetFileNameWithoutExtension(p[2]), out ServedFile m) ? m.bytes : null;
		if( p[1] == "stages" ) return long.TryParse(p[2], out long id) && Stages.TryGetValue(id, out ServedFile s) ? s.bytes : null;
		if( p[1] == "resources" && p.Length >= 4 ) return Resources.TryGetValue(p[2] + "/" + p[3].ToLowerInvariant(), out ServedFile r) ? r.bytes : null;
		return null;
	}

	//------------------------------------------------------------------------------------------------
	// PACK container as sysFileUtil reads it: "PACK", version 1, count, reserved; then per entry 80 bytes
	// (name 64 bytes UTF-8 zero filled, offset int64 from the file start, length int32, reserved); each body a UBIN.
	static byte[] BuildPack(string dir)
	{
		string[] files = Directory.GetFiles(dir).Where(f => !Path.GetFileName(f).StartsWith(".")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
		List<byte[]> bodies = files.Select(f => Ubin(File.ReadAllBytes(f))).ToList();
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.Write(Encoding.ASCII.GetBytes("PACK"));
		w.Write(1); w.Write(files.Length); w.Write(0);
		long offset = 16 + 80L * files.Length;
		for( int i = 0; i < files.Length; i++ )
		{
			byte[] name = new byte[64];
			byte[] text = Encoding.UTF8.GetBytes(Path.GetFileName(files[i]));
			Array.Copy(text, name, Math.Min(63, text.Length));
			w.Write(name); w.Write(offset); w.Write(bodies[i].Length); w.Write(0);
			offset += bodies[i].Length;
		}
		foreach( byte[] b in bodies ) w.Write(b);
		w.Flush();
		return ms.ToArray();
	}

	// UBIN with no compression and no cipher: "UBIN", version 1 (uint16), options 0 (uint16), original size, body size, body.
	static byte[] Ubin(byte[] body)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.Write(Encoding.ASCII.GetBytes("UBIN"));
		w.Write((ushort)1); w.Write((ushort)0); w.Write(body.Length); w.Write(body.Length);
		w.Write(body);
		w.Flush();
		return ms.ToArray();
	}

	// A folder served as a zip: the engine stand-in reads a zip as an asset bundle. Fixed times keep the bytes (and version) stable.
	static byte[] BuildZip(string dir)
	{
		MemoryStream ms = new MemoryStream();
		using( ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true) )
		{
			foreach( string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal) )
			{
				string rel = Path.GetRelativePath(dir, f).Replace('\\', '/');
				if( Path.GetFileName(rel).StartsWith(".") ) continue;
				ZipArchiveEntry e = zip.CreateEntry(rel, CompressionLevel.Optimal);
				e.LastWriteTime = new DateTimeOffset(1980, 1, 1, 0, 0, 0, TimeSpan.Zero);
				using( Stream s = e.Open() ) { byte[] b = File.ReadAllBytes(f); s.Write(b, 0, b.Length); }
			}
		}
		return ms.ToArray();
	}

	//------------------------------------------------------------------------------------------------
	public JsonArray Table(string name) { return Tables.TryGetValue(name, out JsonNode n) && n is JsonArray a ? a : new JsonArray(); }

	public JsonObject Chara(long id) { return m_Charas.TryGetValue(id, out JsonObject o) ? o : null; }

	public bool Quest(long questId, out JsonObject stage, out JsonObject quest, out int index)
	{
		bool ok = m_Quests.TryGetValue(questId, out var q);
		stage = q.stage; quest = q.quest; index = q.index;
		return ok;
	}

	public long Rule(string key, long def) { return J.L(Rules, key, def); }

	/// <summary>Rarity of a chara (base.rare).</summary>
	public int Rare(long charId) { return J.I(Chara(charId)?["base"], "rare", 1); }

	/// <summary>Level for a chara's total experience (exp_tbl: {rare, levels:[{level, exp}]}; exp is the total needed).</summary>
	public int LevelFor(long charId, long exp, out int maxLevel)
	{
		int rare = Rare(charId), level = 1;
		maxLevel = 1;
		JsonObject row = Table("exp_tbl").OfType<JsonObject>().FirstOrDefault(r => J.I(r, "rare") == rare) ?? Table("exp_tbl").FirstOrDefault() as JsonObject;
		foreach( JsonNode l in J.A(row, "levels") )
		{
			int lv = J.I(l, "level");
			maxLevel = Math.Max(maxLevel, lv);
			if( exp >= J.L(l, "exp") ) level = Math.Max(level, lv);
		}
		return level;
	}

	/// <summary>Player rank row for a total experience (player_rank: [{rank, exp, stmn, friend}]).</summary>
	public JsonObject RankFor(long exp)
	{
		JsonObject best = null;
		foreach( JsonNode n in Table("player_rank") )
			if( n is JsonObject o && exp >= J.L(o, "exp") && (best == null || J.I(o, "rank") > J.I(best, "rank")) ) best = o;
		return best;
	}

	public JsonObject RankRow(int rank)
	{
		return Table("player_rank").OfType<JsonObject>().FirstOrDefault(o => J.I(o, "rank") == rank);
	}
}

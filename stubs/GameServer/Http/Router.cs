// Stands in for the game's server: the HTTP side (HttpListener on 127.0.0.1), request parsing, the common envelope, downloads and control switches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

/// <summary>One API call: what was sent, who sent it, and the result code to answer.</summary>
class Ctx
{
	public Server S;
	public string Path;
	public JsonObject Args;
	public User User;
	public int Result = 10000;
	public JsonArray Notifies = new JsonArray();

	public Store Store { get { return S.Store; } }
	public Data Data { get { return S.Data; } }
	public long Now { get { return J.Now(); } }

	public long L(string k, long def = 0) { return J.L(Args, k, def); }
	public int I(string k, int def = 0) { return J.I(Args, k, def); }
	public string Str(string k) { return J.S(Args, k); }
	public List<long> Longs(string k) { return J.Longs(Args, k); }

	/// <summary>Answer a non-OK result with the given body.</summary>
	public JsonObject Fail(int code, JsonObject body = null) { Result = code; return body ?? new JsonObject(); }
	public void Notify(int id) { if( !Notifies.Contains((JsonNode)id) ) Notifies.Add(id); }
}

class Server
{
	public const int OK = 10000, NO_SESSION = 10006, MAINTENANCE = 10007, DIFFERENT_MAINTENANCE_COUNT = 10008, INVALID_PARAMETER = 10009,
		QUEST_FREE_CONTINUE_MISMATCHED = 10011, GACHA_OVER_LIMIT = 2000, MONEY_INSUFFICIENT = 40000, FRIEND_ALREADY_RECEIVED = 60000,
		ITEM_INSUFFICIENT = 40001;	// items or stamina short: the game has no code of its own for stamina

	public readonly Settings Settings;
	public readonly Store Store;
	public readonly Data Data;
	public readonly Random Random = new Random();
	public bool Maintenance, AppUpdate;
	public long NextDayIn;		// >0: next_day_at = login time + this many seconds (else next midnight UTC)

	readonly Dictionary<string, Func<Ctx, JsonObject>> m_Routes = new Dictionary<string, Func<Ctx, JsonObject>>();
	readonly HashSet<string> m_NoUser = new HashSet<string>();

	public Server(Settings settings)
	{
		Settings = settings;
		Store = new Store(settings.StateFile);
		Data = new Data(settings.DataDir);
		Data.Load(Store);
		Maintenance = settings.Maintenance;
		AppUpdate = settings.AppUpdate;
		NextDayIn = settings.NextDayIn;
		Api.Register(this);
	}

	/// <summary>Add an endpoint; needsUser false lets it run before login.</summary>
	public void Route(string path, Func<Ctx, JsonObject> handler, bool needsUser = true)
	{
		m_Routes[path] = handler;
		if( !needsUser ) m_NoUser.Add(path);
	}

	bool InMaintenance { get { return Maintenance || File.Exists(System.IO.Path.Combine(Store.StateDir, "maintenance")); } }
	public bool HasAppUpdate { get { return AppUpdate || File.Exists(System.IO.Path.Combine(Store.StateDir, "app_update")); } }

	public void Run()
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + Settings.Port + "/");
		listener.Start();
		Console.WriteLine("game server on http://127.0.0.1:" + Settings.Port + "/ (data " + Settings.DataDir + ", state " + Settings.StateFile + ", photon " + Settings.Photon + ")");
		while( listener.IsListening )
		{
			HttpListenerContext http = listener.GetContext();
			Task.Run(() => Handle(http));
		}
	}

	void Handle(HttpListenerContext http)
	{
		try
		{
			string path = http.Request.Url.AbsolutePath.TrimEnd('/');
			byte[] body;
			string type = "application/json; charset=utf-8";
			int status = 200;
			lock( Store.Lock )
			{
				if( path.StartsWith("/download/") )
				{
					body = Data.Download(path);
					type = "application/octet-stream";
					if( body == null ) { status = 404; body = Encoding.UTF8.GetBytes("not found"); }
					Console.WriteLine(http.Request.HttpMethod + " " + path + " -> " + status + " " + body.Length + " bytes");
				}
				else if( path.StartsWith("/_control/") ) body = Encoding.UTF8.GetBytes(Control(path, ReadArgs(http.Request)).ToJsonString());
				else body = Encoding.UTF8.GetBytes(Call(path, http.Request).ToJsonString());
			}
			http.Response.StatusCode = status;
			http.Response.ContentType = type;
			http.Response.ContentLength64 = body.Length;
			http.Response.OutputStream.Write(body, 0, body.Length);
			http.Response.Close();
		}
		catch( Exception e )
		{
			Console.WriteLine("error: " + e);
			try { http.Response.StatusCode = 500; http.Response.Close(); } catch( Exception ) { }
		}
	}

	/// <summary>GET: the query split on &amp; then the first =, values raw (nothing is URL-encoded); POST: a JSON object body.</summary>
	static JsonObject ReadArgs(HttpListenerRequest req)
	{
		JsonObject args = new JsonObject();
		string raw = req.RawUrl ?? "";
		int q = raw.IndexOf('?');
		if( q >= 0 )
		{
			foreach( string pair in raw.Substring(q + 1).Split('&') )
			{
				if( pair.Length == 0 ) continue;
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				if( key == "ts" ) continue;
				args[key] = eq < 0 ? "" : pair.Substring(eq + 1);
			}
		}
		if( req.HasEntityBody )
		{
			string text = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
			if( J.Parse(text) is JsonObject body ) foreach( KeyValuePair<string, JsonNode> p in body ) args[p.Key] = p.Value?.DeepClone();
		}
		return args;
	}

	JsonObject Call(string path, HttpListenerRequest req)
	{
		Ctx c = new Ctx { S = this, Path = path, Args = ReadArgs(req) };
		JsonObject res;
		if( InMaintenance )
		{
			c.Result = MAINTENANCE;
			res = new JsonObject();
		}
		else
		{
			c.User = Store.BySession(req.Headers["X-Session"]);
			if( !m_Routes.TryGetValue(path, out Func<Ctx, JsonObject> handler) ) res = c.Fail(INVALID_PARAMETER);
			else if( c.User == null && !m_NoUser.Contains(path) ) res = c.Fail(NO_SESSION);
			else
			{
				try { res = handler(c) ?? new JsonObject(); }
				catch( Exception e ) { Console.WriteLine("error in " + path + ": " + e); res = c.Fail(INVALID_PARAMETER); }
				if( req.HttpMethod == "POST" || c.Result == OK ) Store.Save();
			}
		}
		JsonObject env = new JsonObject
		{
			["result"] = c.Result,
			["time"] = J.Now(),
		};
		if( c.Result != MAINTENANCE )
		{
			env["maintenance_count"] = 0;
			env["next_maintenance_time"] = Settings.NextMaintenanceTime;
			env["notifies"] = c.Notifies;
		}
		foreach( KeyValuePair<string, JsonNode> p in res ) if( !env.ContainsKey(p.Key) ) env[p.Key] = p.Value?.DeepClone();
		Console.WriteLine(req.HttpMethod + " " + path + " " + c.Args.ToJsonString() + " -> " + c.Result + (c.User != null ? " (user " + c.User.Id + ")" : ""));
		return env;
	}

	/// <summary>
	/// Switches for tests: POST /_control/maintenance {on}, /_control/app_update {on}, /_control/next_day {seconds} (next logins
	/// get next_day_at = now + seconds; 0 = next midnight), /_control/reload (re-read data/), GET /_control/state.
	/// </summary>
	JsonObject Control(string path, JsonObject args)
	{
		bool on = J.B(args, "on");
		switch( path )
		{
		case "/_control/maintenance":
			Maintenance = on;
			if( !on ) File.Delete(System.IO.Path.Combine(Store.StateDir, "maintenance"));
			break;
		case "/_control/app_update":
			AppUpdate = on;
			if( !on ) File.Delete(System.IO.Path.Combine(Store.StateDir, "app_update"));
			break;
		case "/_control/next_day":
			NextDayIn = J.L(args, "seconds");
			break;
		case "/_control/reload":
			Data.Load(Store);
			break;
		}
		Console.WriteLine("control " + path + " " + args.ToJsonString());
		return new JsonObject { ["maintenance"] = InMaintenance, ["app_update"] = HasAppUpdate, ["next_day_in"] = NextDayIn };
	}
}

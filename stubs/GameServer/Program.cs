// Stands in for the game's server: settings and start. Run: dotnet run --project stubs/GameServer -- --port 8080
using System;
using System.IO;

class Settings
{
	public int Port = 8080;
	public string DataDir;
	public string StateFile;
	public string Photon = "127.0.0.1:4530";
	public bool Maintenance, AppUpdate;
	public long NextDayIn;
	public long NextMaintenanceTime;
}

public static class Program
{
	public static int Main(string[] args)
	{
		Settings s = new Settings();
		string env;
		if( int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int port) ) s.Port = port;
		if( !string.IsNullOrEmpty(env = Environment.GetEnvironmentVariable("GAME_DATA_DIR")) ) s.DataDir = env;
		if( !string.IsNullOrEmpty(env = Environment.GetEnvironmentVariable("GAME_STATE_FILE")) ) s.StateFile = env;
		if( !string.IsNullOrEmpty(env = Environment.GetEnvironmentVariable("PHOTON_ADDRESS")) ) s.Photon = env;
		for( int i = 0; i < args.Length; i++ )
		{
			string next = i + 1 < args.Length ? args[i + 1] : "";
			switch( args[i] )
			{
			case "--port": s.Port = int.Parse(next); i++; break;
			case "--data": s.DataDir = next; i++; break;
			case "--state": s.StateFile = next; i++; break;
			case "--photon": s.Photon = next; i++; break;
			case "--maintenance": s.Maintenance = true; break;
			case "--app-update": s.AppUpdate = true; break;
			case "--next-day-in": s.NextDayIn = long.Parse(next); i++; break;
			case "--next-maintenance": s.NextMaintenanceTime = long.Parse(next); i++; break;
			default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
			}
		}
		s.DataDir = Path.GetFullPath(s.DataDir ?? FindData());
		s.StateFile = Path.GetFullPath(s.StateFile ?? Path.Combine(s.DataDir, ".state", "state.json"));
		new Server(s).Run();
		return 0;
	}

	/// <summary>The repo's data/ folder: searched upward from the program and from the working folder.</summary>
	static string FindData()
	{
		foreach( string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() } )
		{
			for( DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent )
			{
				if( Directory.Exists(Path.Combine(d.FullName, "data", "masters")) ) return Path.Combine(d.FullName, "data");
			}
		}
		return "data";
	}
}

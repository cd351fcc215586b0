// Starts the game server stand-in and the runner as the program joins them: each its own process,
// on a free loopback port, with folders of their own under the test's temp folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Game.Tests
{
	public sealed class ServerProcess : IDisposable
	{
		readonly Process m_Process;
		readonly StringBuilder m_Log = new StringBuilder();

		public int Port { get; }
		public string Folder { get; }
		public string Url { get { return "http://127.0.0.1:" + Port; } }
		public string StateFile { get { return Path.Combine(Folder, "state.json"); } }
		public string Log { get { lock( m_Log ) return m_Log.ToString(); } }

		public ServerProcess(params string[] args)
		{
			Port = FreePort();
			Folder = Directory.CreateTempSubdirectory("game-test-").FullName;
			m_Process = Start("GameServer.dll", "--port " + Port + " --data \"" + DataFolder() + "\" --state \"" + StateFile + "\" " + string.Join(" ", args), null, m_Log);
			using( HttpClient http = new HttpClient() )
			{
				for( int i = 0; i < 300; i++ )
				{
					try
					{
						// No connection before the server says it listens: a connection that arrives while
						// HttpListener starts can make its start throw on this platform.
						if( Log.Contains("game server on ") && http.GetAsync(Url + "/version").Result.StatusCode == HttpStatusCode.OK ) return;
					}
					catch( AggregateException ) { }
					Thread.Sleep(100);
				}
			}
			throw new InvalidOperationException("the game server did not start:\n" + Log);
		}

		/// <summary>Posts to one of the server's control switches.</summary>
		public string Control(string name, string json)
		{
			using( HttpClient http = new HttpClient() )
			{
				return http.PostAsync(Url + "/_control/" + name, new StringContent(json)).Result.Content.ReadAsStringAsync().Result;
			}
		}

		/// <summary>Runs the runner with a script (lines) against this server; returns its whole output.</summary>
		public string RunGame(string persistFolder, string[] script, params string[] args)
		{
			return RunGameAsync(persistFolder, null, script, args).Result;
		}

		/// <summary>RunGame with extra environment variables, as a task (several runners can play at once).</summary>
		public System.Threading.Tasks.Task<string> RunGameAsync(string persistFolder, System.Collections.Generic.IDictionary<string, string> env, string[] script, params string[] args)
		{
			string scriptFile = Path.Combine(Folder, "script-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllLines(scriptFile, script);
			StringBuilder log = new StringBuilder();
			Process p = Start("Runner.dll", "--server " + Url + " --script \"" + scriptFile + "\" " + string.Join(" ", args), persistFolder ?? Path.Combine(Folder, "persist"), log, env);
			return System.Threading.Tasks.Task.Run(() =>
			{
				using( p )
				{
					if( !p.WaitForExit(180000) )
					{
						p.Kill(true);
						log.AppendLine("(runner killed after 180 s)");
					}
					p.WaitForExit();
					lock( log ) return log.ToString() + "\nexit " + (p.HasExited ? p.ExitCode : -1);
				}
			});
		}

		static Process Start(string dll, string args, string persist, StringBuilder log, System.Collections.Generic.IDictionary<string, string> env = null)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + args)
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				WorkingDirectory = AppContext.BaseDirectory,
			};
			if( persist != null ) info.Environment["UNITY_PERSISTENT_DATA_PATH"] = persist;
			// Unity's download cache (WWW.LoadFromCacheOrDownload, Caching) goes with the run's data, not beside the build.
			if( persist != null ) info.Environment["UNITY_TEMPORARY_CACHE_PATH"] = Path.Combine(persist, "TemporaryCache");
			if( env != null ) foreach( System.Collections.Generic.KeyValuePair<string, string> e in env ) info.Environment[e.Key] = e.Value;
			Process p = new Process { StartInfo = info };
			DataReceivedEventHandler add = (s, e) => { if( e.Data != null ) lock( log ) log.AppendLine(e.Data); };
			p.OutputDataReceived += add;
			p.ErrorDataReceived += add;
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		/// <summary>The repository's data/ folder, two levels above this source file.</summary>
		static string DataFolder([CallerFilePath] string here = "")
		{
			return Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "data"));
		}

		/// <summary>A copy of data/ (in a new temp folder) whose new players own eight units: a deck takes four.</summary>
		public static string DataWithUnits()
		{
			string data = DataFolder();
			string copy = Directory.CreateTempSubdirectory("game-data-").FullName;
			foreach( string f in Directory.GetFiles(data, "*", SearchOption.AllDirectories) )
			{
				string to = Path.Combine(copy, Path.GetRelativePath(data, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			string newUser = Path.Combine(copy, "server", "new_user.json");
			System.Text.Json.Nodes.JsonObject json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(newUser)).AsObject();
			System.Text.Json.Nodes.JsonArray chars = new System.Text.Json.Nodes.JsonArray();
			foreach( int id in new[] { 11102101, 11202101, 11302101, 11102101, 11202101, 11302101, 21102101, 11102101 } ) chars.Add(new System.Text.Json.Nodes.JsonObject { ["char_id"] = id });
			json["chars"] = chars;
			File.WriteAllText(newUser, json.ToJsonString());
			return copy;
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Dispose()
		{
			try { if( !m_Process.HasExited ) m_Process.Kill(true); } catch( InvalidOperationException ) { }
			m_Process.Dispose();
			try { Directory.Delete(Folder, true); } catch( IOException ) { } catch( UnauthorizedAccessException ) { }
		}
	}
}

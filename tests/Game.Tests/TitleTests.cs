// The boot, the title jobs and the viewer scene: each runs from the program's start with the
// runner and a script against the server stand-in, and checks what the game logged, what the server received and
// what both saved. The first start makes the user the later jobs log in with (same server and data folder).
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	public sealed class TitleFixture : IDisposable
	{
		public readonly ServerProcess Server = new ServerProcess();
		public string Persist { get { return Path.Combine(Server.Folder, "persist"); } }
		readonly Lazy<string> m_FirstStart;

		public TitleFixture()
		{
			m_FirstStart = new Lazy<string>(() => Server.RunGame(Persist, new[]
			{
				"waitscene title",
				"waitview constract",
				"click Panel_Constract(Clone)/Agree",
				"waitview titleMain",
				"click TapLabel",
				"waitview playerMake",
				"type Input Theodora_Vantablack",
				"submit Input",
				"waitview nameLimit",
				"click SingleButton/SingleButton",
				"wait 1",
				"click btn_Decide",
				"waitview tutorialskip",
				"wait 0.5",
				"click Btn_No",
				"waitview info",
			}, "--timeout", "60"));
		}

		/// <summary>The first start's run (once): the user the other jobs log in with.</summary>
		public string FirstStart { get { return m_FirstStart.Value; } }

		public void Dispose() { Server.Dispose(); }
	}

	public class TitleTests : IClassFixture<TitleFixture>
	{
		readonly TitleFixture m_F;
		ServerProcess Server { get { return m_F.Server; } }

		public TitleTests(TitleFixture f) { m_F = f; }

		// From the title screen of a known user, through the tutorial question and the news.
		static readonly string[] TitleToNews =
		{
			"click TapLabel",
			"waitview tutorialskip",
			"wait 0.5",
			"click Btn_No",
			"waitview info",
		};

		static void Seen(string log, params string[] parts)
		{
			foreach( string p in parts ) Assert.True(log.Contains(p), "not seen: " + p + "\n" + log);
		}

		static void Ended(string log) { Assert.True(log.Contains("\nexit 0"), log); }

		/// <summary>Runs the game; while it runs, posts a control switch once the server has logged a line with `when`.</summary>
		string RunWithSwitch(string[] script, string when, string control, string json, params string[] args)
		{
			int from = Server.Log.Length;
			using CancellationTokenSource stop = new CancellationTokenSource();
			Task watch = Task.Run(() =>
			{
				while( !stop.IsCancellationRequested && !Server.Log.Substring(from).Contains(when) ) Thread.Sleep(20);
				if( !stop.IsCancellationRequested ) Server.Control(control, json);
			});
			string log = Server.RunGame(m_F.Persist, script, args);
			stop.Cancel();
			watch.Wait();
			return log;
		}

		static int Count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

		/// <summary>The frames of the log lines that hold `part`.</summary>
		static int[] Frames(string log, string part)
		{
			return log.Split('\n').Where(l => l.Contains(part)).Select(l => Regex.Match(l, @"^\[(\d+) ")).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).ToArray();
		}

		[Fact]
		public void Boot_SplashPushesTitle()
		{
			string log = Server.RunGame(Path.Combine(Server.Folder, "boot"), new[] { "waitscene title", "waitview titleRoot" });
			Ended(log);
			Seen(log, "[Scene] appSplashScene idle", "[Scene] appTitleScene setup", "[View] titleRoot (appTitleRootView) main");
			// The splash waits 0.9 s (30 frames a second) in idle before it pushes "title".
			int idle = int.Parse(Regex.Match(log, @"\[(\d+) splash\] \[Scene\] appSplashScene idle").Groups[1].Value);
			int title = int.Parse(Regex.Match(log, @"\[(\d+) title\] \[Scene\] appTitleScene\r?\n").Groups[1].Value);
			Assert.True(title - idle >= 27, log);
		}

		[Fact]
		public void FirstStart()
		{
			string log = m_F.FirstStart;
			Ended(log);
			// A name above the limit (12) is cut to it on submit, and the limit window tells so.
			Seen(log, "[Script] click UI/UI Root/Anchor2D/Panel_Constract(Clone)/Agree", "[View] playerMake (appPlayerMakeView) main", "[View] nameLimit (appCommonWindowView) main",
				"POST " + Server.Url + "/user/signup", "POST " + Server.Url + "/user/login", "GET " + Server.Url + "/master/version",
				"[View] setupparam (appTitleSetupParamView) main", "[View] tutorialskip (appTitleTutorialSkipView) main", "[View] info (appInfomationView) main");
			Seen(Server.Log, "\"name\":\"Theodora_Van\"", "GET /download/masters/charas -> 200", "GET /download/stages/61000100 -> 200",
				"GET /download/resources/common/pack_messages -> 200", "GET /download/resources/common/pack_settings -> 200", "GET /information/list");
			// The device keeps the agreed contract and the uuid the server knows by the typed name.
			string prefs = File.ReadAllText(Path.Combine(m_F.Persist, "PlayerPrefs.txt"));
			Seen(prefs, "\"lastContract\":1", "sys_download_cache", "stage_61000100", "pack_tips");
			string uuid = Regex.Match(prefs, "\"uuid\":\"([^\"]+)\"").Groups[1].Value;
			using( JsonDocument state = JsonDocument.Parse(File.ReadAllText(Server.StateFile)) )
			{
				Assert.Equal("Theodora_Van", state.RootElement.GetProperty("users").GetProperty(uuid).GetProperty("user").GetProperty("name").GetString());
			}
		}

		[Fact]
		public void ReturningLogin()
		{
			Ended(m_F.FirstStart);
			int from = Server.Log.Length;
			string log = Server.RunGame(m_F.Persist, new[] { "waitscene title", "waitview titleMain" }.Concat(TitleToNews)
				.Concat(new[] { "click btn_ok1", "waitscene home" }).ToArray(), "--timeout", "60");
			Ended(log);
			Assert.DoesNotContain("[View] constract", log);
			Assert.DoesNotContain("/user/signup", log);
			Seen(log, "GET " + Server.Url + "/version", "POST " + Server.Url + "/user/login", "[View] setupparam (appTitleSetupParamView) main",
				"POST " + Server.Url + "/user_data/get", "GET " + Server.Url + "/information/list", "[Scene] appHomeScene idle", "[View] homeMain (appHomeMainView) main");
			// Nothing changed on the server, so the masters and the tutorial stage are not downloaded again.
			Assert.DoesNotContain("/download/masters/", Server.Log.Substring(from));
			Assert.DoesNotContain("/download/stages/61000100", Server.Log.Substring(from));
		}

		[Fact]
		public void CacheClear()
		{
			Ended(m_F.FirstStart);
			string cache = Path.Combine(m_F.Persist, "TemporaryCache", "WWWCache");
			Assert.NotEmpty(Directory.GetFiles(cache));
			DateTime start = DateTime.UtcNow;
			string log = Server.RunGame(m_F.Persist, new[]
			{
				"waitscene title",
				"waitview titleMain",
				"click Btn_cacheClear",
				"wait 0.5",
				"click Btn_Yes",
				"wait 0.5",
				"click Btn_Ok",
				"waitview titleMain",
			}.Concat(TitleToNews).ToArray(), "--timeout", "60");
			Ended(log);
			Seen(log, "[View] titleMain (appTitleMainView) cachClearConfirm", "[View] titleMain (appTitleMainView) cachClearing",
				"[View] titleMain (appTitleMainView) cachClearEnd", "GET " + Server.Url + "/master/version");
			// The asset bundles (shader, se_all, voice_all) are fetched into the cleared cache again.
			string[] files = Directory.GetFiles(cache);
			Assert.NotEmpty(files);
			Assert.All(files, f => Assert.True(File.GetLastWriteTimeUtc(f) >= start.AddSeconds(-1), f));
		}

		[Fact]
		public void BrokenStoredFileIsLoadedAgainFromTheNextTitle()
		{
			Ended(m_F.FirstStart);
			// The stored charas table overwritten with other bytes of the same size, its time kept: the cache still takes it.
			string file = Path.Combine(m_F.Persist, "storage", sysAsset.ConvertPathToHashPath("charas"));
			DateTime time = File.GetLastWriteTimeUtc(file);
			File.WriteAllBytes(file, Enumerable.Repeat((byte)'A', (int)new FileInfo(file).Length).ToArray());
			File.SetLastWriteTimeUtc(file, time);
			int from = Server.Log.Length;
			string log = Server.RunGame(m_F.Persist, new[] { "waitscene title", "waitview titleMain", "click TapLabel", "wait 3", "click Btn_Ok",
				"waitscene title", "waitview titleMain" }.Concat(TitleToNews).ToArray(), "--timeout", "60");
			Ended(log);
			// The load error's OK goes to the title, which downloads the broken file again and loads on. Errors come on the
			// runner's stderr, the rest on its stdout, so the order is told by the frames the lines start with.
			int error = Frames(log, "charas RESOURCES_INVALIDLOAD_UNNKOWNTAG(110)").Min();
			foreach( string after in new[] { "[Script] click appSystemWindow(Clone)/Ok/Btn_Ok", "[Scene] appTitleScene setup", "[View] setupparam (appTitleSetupParamView) main",
				"[View] info (appInfomationView) main" } )
				Assert.True(Frames(log, after).Any(f => f > error), "not seen after the error: " + after + "\n" + log);
			Assert.Equal(1, Count(Server.Log.Substring(from), "GET /download/masters/charas"));
		}

		[Fact]
		public void ViewerWithNothingDownloadedGoesToTheTitle()
		{
			string log = Server.RunGame(Path.Combine(Server.Folder, "viewer"), new[] { "wait 1", "click Btn_Ok", "waitscene title", "waitview constract" },
				"--scene", "viewer");
			Ended(log);
			Seen(log, "[Scene] appViewerScene", "pack_messages RESOURCES_FILENOTFOUND(101)", "[Script] click appSystemWindow(Clone)/Ok/Btn_Ok",
				"[View] constract (appTitleConstractView) main");
		}

		[Fact]
		public void UpdateAndMaintenance()
		{
			Ended(m_F.FirstStart);
			// A newer app: the update dialog, the store, the title again.
			Server.Control("app_update", "{\"on\":true}");
			string log;
			try
			{
				log = Server.RunGame(m_F.Persist, new[] { "waitscene title", "waitview titleMain", "click TapLabel", "wait 1", "click Btn_Ok", "wait 2", "waitview titleMain" });
			}
			finally { Server.Control("app_update", "{\"on\":false}"); }
			Ended(log);
			Seen(log, "[Script] click appSystemWindow(Clone)/Ok/Btn_Ok", "Application.OpenURL: ");
			Assert.Equal(2, Count(log, "[Scene] appTitleScene setup"));
			Assert.DoesNotContain("/user/login", log);

			// Maintenance (10007): the error dialog, the maintenance view; it polls /version and, once maintenance has
			// ended, goes back to the title.
			Server.Control("maintenance", "{\"on\":true}");
			int from = Server.Log.Length;
			try
			{
				log = RunWithSwitch(new[]
				{
					"waitscene title", "waitview titleMain", "click TapLabel", "wait 1", "click Btn_Ok",
					"waitview maintenance", "wait 1", "click Btn_Ok", "waitview titleMain",
				}, "-> 10007", "maintenance", "{\"on\":false}", "--realtime");
			}
			finally { Server.Control("maintenance", "{\"on\":false}"); }
			Ended(log);
			Seen(log, "status=10007", "[View] maintenance (appTitleMaintenanceView) main");
			string after = log.Substring(log.IndexOf("[View] maintenance (appTitleMaintenanceView) main", StringComparison.Ordinal));
			Seen(after, "GET " + Server.Url + "/version", "[View] titleRoot (appTitleRootView) main", "[View] titleMain (appTitleMainView) main");
			string served = Server.Log.Substring(from);
			Assert.Matches(@"GET /version .*-> 10007[\s\S]*GET /version .*-> 10000", served);
		}

		[Fact]
		public void DayChange()
		{
			Ended(m_F.FirstStart);
			// The first login's day ends 3 s later; later logins get the next midnight.
			Server.Control("next_day", "{\"seconds\":3}");
			int from = Server.Log.Length;
			string log;
			try
			{
				log = RunWithSwitch(new[] { "waitscene title", "waitview titleMain" }.Concat(TitleToNews).Concat(new[]
				{
					"wait 4",
					"click btn_ok1",
					"waitview nextDay",
					"wait 0.5",
					"click Btn_Ok",
					"waitview tutorialskip",
					"wait 0.5",
					"click Btn_No",
					"waitview info",
					"click btn_ok1",
					"waitscene home",
				}).ToArray(), "POST /user/login", "next_day", "{\"seconds\":0}", "--realtime", "--timeout", "60");
			}
			finally { Server.Control("next_day", "{\"seconds\":0}"); }
			Ended(log);
			string change = log.Substring(log.IndexOf("[View] nextDay (appChangeNextDayView) main", StringComparison.Ordinal));
			Assert.Equal(2, Count(log, "[Scene] appTitleScene setup"));
			Seen(change, "[Script] click appSystemWindow(Clone)/Ok/Btn_Ok", "POST " + Server.Url + "/user/login", "[Scene] appHomeScene");
			Assert.Equal(2, Count(Server.Log.Substring(from), "POST /user/login"));
		}

		[Fact]
		public void FailedDownloadIsFetchedAgainFromTheNextTitle()
		{
			// A master the server lists but cannot serve: '#' ends the download's path, which answers 404.
			string data = ServerProcess.DataWithUnits();
			File.Copy(Path.Combine(data, "masters", "scores.json"), Path.Combine(data, "masters", "bad#x.json"));
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				// The error's back goes to the title, which downloads the file again: the scene change cancelled the failed
				// download, not left it at the queue's head for the new title's downloads to wait behind.
				string log = server.RunGame(null, new[] { "waitview constract", "click Agree", "waitview titleMain", "click TapLabel",
					"waitview playerMake", "type Input Rowan", "click btn_Decide", "wait 3", "click Btn_Back", "waitview titleMain", "click TapLabel",
					"wait 3", "click Btn_Back" }, "--timeout", "60");
				Ended(log);
				Assert.Equal(2, Count(server.Log, "GET /download/masters/bad -> 404"));
			}
		}
	}
}

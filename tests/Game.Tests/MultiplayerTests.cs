// Multiplayer: two runners, host and guest, from the program's start against one game server
// stand-in and the Photon stand-in (its loopback server in this process); checks both logs and the server.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ExitGames.Client.Photon.LoadBalancing;
using Xunit;

namespace Game.Tests
{
	public class MultiplayerTests
	{
		// First start to home: terms, title, name entry, tutorial skipped, news, the invite and present windows.
		static string[] ToHome(string name)
		{
			return new[]
			{
				"waitview constract", "click Agree", "waitview titleMain", "click TapLabel",
				"waitview playerMake", "type Input " + name, "click btn_Decide",
				"waitview tutorialskip", "wait 1", "click Btn_Yes",
				"waitview info", "click btn_ok1",
				"waitscene home", "waitview invite", "click btn_MakeNo", "click btn_LaterOk",
				"waitview startPresent", "click BnSingleButton", "waitview homeMain", "wait 1",
			};
		}

		// Deck select, on the saved own deck (the host's Team02 after the quest's record deck, the guest's Team01): the
		// luck tutorial closed, then the deck's four slots filled with the first four units.
		static IEnumerable<string> Deck(string team)
		{
			yield return "waitview deckSelect";
			yield return "wait 1";
			yield return "click LuckTutorial_Btn";
			yield return "wait 1";
			for( int i = 1; i <= 4; i++ )
			{
				foreach( string l in new[] { "click " + team + "/Root0" + i + "/btn_deck" + i, "wait 1", "waitview unitList", "click Btn_Chara00" + i, "wait 1", "waitview deckSelect" } ) yield return l;
			}
		}

		// In the game: auto mode, played to the result; there a tap speeds up the
		// multiplayer score (each player's gauges: wave, boss damage, no-death, last attack), then its next button,
		// the score, the rewards and the friend request (the other player) lead home.
		static readonly string[] Play =
		{
			"waitview gameMain", "click AutoBtn",
			"waitview result", "touch 568 320", "wait 17", "click Btn_ResultMultiScoreNext", "wait 2", "click Btn_ScoreBg", "wait 1",
			"click Btn_RewardDetailNext", "wait 1", "click Btn_FriendRequestNext", "waitscene home",
		};

		// Host: the first normal quest, MULTI, deck, START; in the room, waits for the guest, then starts.
		static readonly string[] Host = ToHome("Host").Concat(new[]
		{
			"click btn_quest", "waitview questTutorial", "click SingleButton/SingleButton",
			"waitview questTop", "click Btn_Normal", "waitview questList", "wait 1",
			"click Btn_Stage01", "wait 2", "click Btn_Quest01", "waitview questMode", "click Btn_Multi",
		}).Concat(Deck("Team02")).Concat(new[]
		{
			"click Btn_Start", "wait 13", "click Panel_QuestMultiRoom(Clone)/Btn_Start",
			"waitview checkStart", "click DoubleButtonLeft",
		}).Concat(Play).ToArray();

		// Guest: the home MULTI button, deck, START; the lobby, refreshed once the host has registered, lists its room.
		static readonly string[] Guest = ToHome("Guest").Concat(new[] { "click btn_multi" }).Concat(Deck("Team01")).Concat(new[]
		{
			"click Btn_Start", "wait 3", "click Panel_QuestMultiLobby(Clone)/Btn_Retry", "wait 2",
			"click Panel_QuestMultiLobby(Clone)/Room01",
		}).Concat(Play).ToArray();

		/// <summary>Runs a test against a game server that points at a loopback Photon server, on data whose new players own
		/// eight units; both are stopped after it.</summary>
		static void WithPhoton(System.Action<ServerProcess> test)
		{
			LoopbackServer photon = new LoopbackServer();
			photon.Start(0);
			try
			{
				using( ServerProcess server = new ServerProcess("--photon", "127.0.0.1:" + photon.Port, "--data", "\"" + ServerProcess.DataWithUnits() + "\"") ) test(server);
			}
			finally
			{
				photon.Stop();
			}
		}

		static void Seen(string log, params string[] parts)
		{
			foreach( string p in parts ) Assert.True(log.Contains(p), "not seen: " + p + "\n" + log);
		}

		[Fact]
		public void HostLeavesItsRoomAndClosesTheMatching()
		{
			WithPhoton(server =>
			{
				// The host's room is listed (/matching/register), then the host leaves it with the room's return button.
				string[] script = Host.TakeWhile(l => l != "click Btn_Start").Concat(new[]
				{
					"click Btn_Start", "wait 4", "click Panel_QuestMultiRoom(Clone)/Btn_Return", "wait 3",
				}).ToArray();
				string log = server.RunGameAsync(null, new Dictionary<string, string> { ["GAME_LOCATION"] = "35.0,139.0" }, script, "--timeout", "60").Result;
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] multiQuest (appHomeQuestMultiView) mainRoom", "[View] multiQuest (appHomeQuestMultiView) close");
				Seen(server.Log, "POST /matching/register", "POST /matching/close");
			});
		}

		// The Photon server is not running when the host presses START: one error view (the room keeps retrying under
		// it), whose OK leaves Photon and goes back to the deck select.
		[Fact]
		public void NoPhotonServerShowsOneErrorWhoseOkGoesBack()
		{
			using( ServerProcess server = new ServerProcess("--photon", "127.0.0.1:1", "--data", "\"" + ServerProcess.DataWithUnits() + "\"") )
			{
				string[] script = Host.TakeWhile(l => l != "click Btn_Start").Concat(new[]
				{
					"click Btn_Start", "waitview disconnect", "wait 3", "click Btn_Ok", "wait 2", "waitview deckSelect",
				}).ToArray();
				string log = server.RunGameAsync(null, new Dictionary<string, string> { ["GAME_LOCATION"] = "35.0,139.0" }, script, "--timeout", "60").Result;
				Assert.True(log.Contains("\nexit 0"), log);
				Assert.Single(Regex.Matches(log, @"\[View\] disconnect \(appPhotonErrorView\) init"));
				Assert.Contains("[View] deckSelect (appHomeDeckSelectView) main", log.Substring(log.IndexOf("[Script] click appSystemWindow(Clone)/Ok/Btn_Ok")));
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		// The host's room is listed, then the host is gone (its run ends without leaving the matching): the guest who taps
		// the room sees one error view, whose OK takes it back to the lobby.
		[Fact]
		public void GuestTapsARoomWhoseHostHasLeft()
		{
			WithPhoton(server =>
			{
				Dictionary<string, string> env = new Dictionary<string, string> { ["GAME_LOCATION"] = "35.0,139.0" };
				string[] host = Host.TakeWhile(l => l != "click Btn_Start").Concat(new[] { "click Btn_Start", "wait 6" }).ToArray();
				Assert.Contains("[View] multiQuest (appHomeQuestMultiView) mainRoom", server.RunGameAsync(Path.Combine(server.Folder, "host"), env, host, "--timeout", "60").Result);
				string[] guest = Guest.TakeWhile(l => !l.EndsWith("/Room01")).Concat(new[]
				{
					"click Panel_QuestMultiLobby(Clone)/Room01", "waitview disconnect", "wait 3", "click Btn_Ok", "wait 3",
				}).ToArray();
				string log = server.RunGameAsync(Path.Combine(server.Folder, "guest"), env, guest, "--timeout", "60").Result;
				Assert.True(log.Contains("\nexit 0"), log);
				Assert.Single(Regex.Matches(log, @"\[View\] disconnect \(appPhotonErrorView\) init"));
				Assert.Contains("[View] multiQuest (appHomeQuestMultiView) mainLobby", log.Substring(log.IndexOf("[Script] click appSystemWindow(Clone)/Ok/Btn_Ok")));
			});
		}

		[Fact]
		public void HostAndGuestMeetInARoomAndPlayTheQuestToItsFinish()
		{
			WithPhoton(server =>
			{
				Dictionary<string, string> env = new Dictionary<string, string> { ["GAME_LOCATION"] = "35.0,139.0" };
				Task<string> host = server.RunGameAsync(Path.Combine(server.Folder, "host"), env, Host, "--realtime", "--timeout", "60");
				Task.Delay(5000).Wait();
				Task<string> guest = server.RunGameAsync(Path.Combine(server.Folder, "guest"), env, Guest, "--realtime", "--timeout", "60");
				string hostLog = host.Result, guestLog = guest.Result;

				Assert.EndsWith("exit 0", hostLog.TrimEnd());
				Assert.EndsWith("exit 0", guestLog.TrimEnd());
				Seen(hostLog, "/matching/hosts", "[View] multiQuest (appHomeQuestMultiView) mainRoom", "/matching/register",
					"[View] checkStart (appCommonWindowView) main", "[View] gameMain (appGameMultiView) init", "/quest/start");
				Seen(guestLog, "/matching/list", "[View] multiQuest (appHomeQuestMultiView) joinRoom",
					"[View] multiQuest (appHomeQuestMultiView) mainRoom", "[View] gameMain (appGameMultiView) init");
				// Both build the battle's random sequence from the room's seed.
				string seed = guestLog.Split('\n').Last(l => l.Contains("Random Seed > "));
				Assert.Contains(seed.Substring(seed.IndexOf("Random Seed > ")).Trim(), hostLog);
				// Once the host has started, the guest prepares, starts the host's quest (its /quest/start names the host's user_quest_id) and opens the game.
				Seen(guestLog, "/quest/prepare", "/quest/start", "[View] gameMain (appGameMultiView) open");
				string[] starts = server.Log.Split('\n').Where(l => l.Contains("POST /quest/start ")).ToArray();
				string hostStart = starts.Single(l => l.Contains("\"is_host\":true")), guestStart = starts.Single(l => l.Contains("\"is_host\":false"));
				string hostQuest = Regex.Match(hostStart, "\"user_quest_id\":(\\d+)").Groups[1].Value;
				Assert.Contains("\"host_user_quest_id\":" + hostQuest + ",", guestStart);
				// Each builds the other as a team player of its own team (from the room's "team" and the member's "troops"),
				// and receives the other's battle events (its characters' moves and hits, its enemies' deaths).
				Seen(hostLog, "team 1 member > 2 Guest", "photon > battle event from 2 > ObjectMove", "photon > battle event from 2 > ObjectDamage", "photon > battle event from 2 > ObjectDead");
				Seen(guestLog, "team 1 member > 1 Host", "photon > battle event from 1 > ObjectMove", "photon > battle event from 1 > ObjectDamage", "photon > battle event from 1 > ObjectDead");
				// Both clear and finish: each /quest/finish names both users and carries its contribution.
				Seen(hostLog, "[View] gameMain (appGameMultiView) gameclear", "/quest/finish", "[View] result (appGameResultWindowView) main");
				Seen(guestLog, "[View] gameMain (appGameMultiView) gameclear", "/quest/finish", "[View] result (appGameResultWindowView) main");
				string[] finishes = server.Log.Split('\n').Where(l => l.Contains("POST /quest/finish ")).ToArray();
				Assert.Equal(2, finishes.Length);
				string hostUser = Regex.Match(hostStart, "\\(user (\\d+)\\)").Groups[1].Value, guestUser = Regex.Match(guestStart, "\\(user (\\d+)\\)").Groups[1].Value;
				foreach( string f in finishes )
				{
					Assert.Contains("\"status\":10,", f);
					Assert.Contains("\"finish_users\":[" + hostUser + "," + guestUser + "]", f);
					Assert.Matches("\"contribute_rank\":[12],\"contribute_point\":[1-9]", f);
					// The server gave the contribution bonus of the rank sent (data/server/rules.json: 300 coins for 1, 200 for 2).
					string play = Regex.Match(f, "\"user_quest_id\":(\\d+)").Groups[1].Value;
					JsonNode contribute = JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject().Select(u => u.Value["plays"][play]).Single(p => p != null)["finished"]["got_bonuses"]["contribute"];
					Assert.Equal(400 - 100 * int.Parse(Regex.Match(f, "\"contribute_rank\":(\\d)").Groups[1].Value), (int)contribute[0]["cnt"]);
				}
				// Both go through the result's steps, the multiplayer score first, and back home.
				foreach( string log in new[] { hostLog, guestLog } )
				{
					Seen(log, "[View] result (appGameResultWindowView) multiScore", "[View] result (appGameResultWindowView) score",
						"[View] result (appGameResultWindowView) rewardDetail", "[View] result (appGameResultWindowView) friend");
					Assert.Contains("[Scene] appHomeScene setup", log.Substring(log.IndexOf("[View] result (appGameResultWindowView) end")));
				}
				Assert.DoesNotContain("[Exception]", hostLog + guestLog);
			});
		}

		// Two friends (befriended between their first start and the next) meet in a room: each result's friend window shows
		// the other as a friend with the next bond bonus the server gives (data/server/rules.json friend_bonus), and both
		// go through it home.
		[Fact]
		public void FriendsPlayTogetherAndBothResultsGoThroughTheFriendWindow()
		{
			WithPhoton(server =>
			{
				Dictionary<string, string> env = new Dictionary<string, string> { ["GAME_LOCATION"] = "35.0,139.0" };
				string hostDir = Path.Combine(server.Folder, "host"), guestDir = Path.Combine(server.Folder, "guest");
				Task.WaitAll(server.RunGameAsync(hostDir, env, ToHome("Host"), "--timeout", "60"), server.RunGameAsync(guestDir, env, ToHome("Guest"), "--timeout", "60"));
				JsonNode[] users = JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject().Select(u => u.Value).ToArray();
				JsonNode hostUser = users.Single(u => (string)u["user"]["name"] == "Host"), guestUser = users.Single(u => (string)u["user"]["name"] == "Guest");
				using( System.Net.Http.HttpClient http = new System.Net.Http.HttpClient() )
				{
					System.Net.Http.HttpRequestMessage req = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, server.Url + "/friend/establish")
						{ Content = new System.Net.Http.StringContent("{\"friend_id\":" + guestUser["user"]["id"] + "}") };
					req.Headers.Add("X-Session", (string)hostUser["session_id"]);
					Assert.Contains("\"next_bonus\":{\"item_type\":5,\"item_id\":50000101,\"cnt\":1}", http.Send(req).Content.ReadAsStringAsync().Result);
				}
				// The next start (the title, the news, home), then as the first time.
				string[] Again(string[] script, string name)
				{
					return new[] { "waitview titleMain", "click TapLabel", "waitview info", "click btn_ok1", "waitview homeMain", "wait 1" }.Concat(script.Skip(ToHome(name).Length)).ToArray();
				}
				Task<string> host = server.RunGameAsync(hostDir, env, Again(Host, "Host"), "--realtime", "--timeout", "60");
				Task.Delay(5000).Wait();
				Task<string> guest = server.RunGameAsync(guestDir, env, Again(Guest, "Guest"), "--realtime", "--timeout", "60");
				foreach( string log in new[] { host.Result, guest.Result } )
				{
					Assert.True(log.TrimEnd().EndsWith("exit 0"), log);
					Seen(log, "[View] result (appGameResultWindowView) multiScore", "[View] result (appGameResultWindowView) friend");
					Assert.Contains("[Scene] appHomeScene setup", log.Substring(log.IndexOf("[View] result (appGameResultWindowView) end")));
					Assert.DoesNotContain("[Exception]", log);
				}
			});
		}
	}
}

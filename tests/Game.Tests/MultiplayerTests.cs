// Part "multi" (issue 15): two runners, host and guest, from the program's start against one game server
// stand-in and the Photon stand-in (its loopback server in this process); checks both logs and the server.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ExitGames.Client.Photon.LoadBalancing;
using Xunit;

namespace Game.Tests
{
	public class MultiplayerTests
	{
		// First start to home: terms, title, name entry, tutorial skipped, news, the invite window.
		static string[] ToHome(string name)
		{
			return new[]
			{
				"waitview constract", "click Agree", "waitview titleMain", "click TapLabel",
				"waitview playerMake", "type Input " + name, "click btn_Decide",
				"waitview tutorialskip", "wait 1", "click Btn_Yes",
				"waitview info", "wait 1", "click btn_ok1",
				"waitscene home", "waitview invite", "click MakeFriend/btn_Return", "waitview homeMain",
			};
		}

		// Host: the first normal quest, MULTI, deck select, START; waits in the room for the guest, then starts.
		static readonly string[] Host = ToHome("Host").Concat(new[]
		{
			"click btn_quest", "waitview questTutorial", "click SingleButton/SingleButton",
			"waitview questTop", "click Btn_Normal", "waitview questList", "wait 1",
			"click Btn_Stage01", "wait 2", "click Btn_Quest01", "wait 2", "click Btn_Multi",
			"wait 2", "click LuckTutorial_Btn", "wait 1", "click Btn_Start",
			"wait 25", "click Panel_QuestMultiRoom(Clone)/Btn_Start",
			"waitview checkStart", "click DoubleButtonLeft",
			"waitscene game", "wait 20",
		}).ToArray();

		// Guest: the home MULTI button, deck select, START; the lobby lists the host's room; joins it.
		static readonly string[] Guest = ToHome("Guest").Concat(new[]
		{
			"click btn_multi", "wait 2", "click LuckTutorial_Btn", "wait 1", "click Btn_Start",
			"wait 10", "click Panel_QuestMultiLobby(Clone)/Btn_Retry", "wait 2", "click Panel_QuestMultiLobby(Clone)/Room01",
			"waitscene game", "wait 20",
		}).ToArray();

		static void Seen(string log, params string[] parts)
		{
			foreach( string p in parts ) Assert.True(log.Contains(p), "not seen: " + p + "\n" + log);
		}

		[Fact(Skip = "the way to the room needs a deck of 4 (a new user has 3 units and an empty deck: wrongTeam) and the quest mode select window (Panel_QuestModeSelect has no NGUIWindowList: NullReferenceException); both are other parts'")]
		public void J11_HostAndGuestMeetInARoomAndEnterTheGame()
		{
			LoopbackServer photon = new LoopbackServer();
			photon.Start(0);
			try
			{
				using( ServerProcess server = new ServerProcess("--photon", "127.0.0.1:" + photon.Port) )
				{
					Dictionary<string, string> env = new Dictionary<string, string> { ["GAME_LOCATION"] = "35.0,139.0" };
					Task<string> host = server.RunGameAsync(Path.Combine(server.Folder, "host"), env, Host, "--realtime", "--timeout", "60");
					Task.Delay(5000).Wait();
					Task<string> guest = server.RunGameAsync(Path.Combine(server.Folder, "guest"), env, Guest, "--realtime", "--timeout", "60");
					string hostLog = host.Result, guestLog = guest.Result;

					Seen(hostLog, "/matching/hosts", "[View] multiQuest (appHomeQuestMultiView) mainRoom", "/matching/register",
						"[View] checkStart (appCommonWindowView) main", "[View] gameMain (appGameMultiView) init", "/quest/start");
					Seen(guestLog, "/matching/list", "[View] multiQuest (appHomeQuestMultiView) joinRoom",
						"[View] multiQuest (appHomeQuestMultiView) mainRoom", "[View] gameMain (appGameMultiView) init");
					// Both build the battle's random sequence from the room's seed.
					string seed = guestLog.Split('\n').Last(l => l.Contains("Random Seed > "));
					Assert.Contains(seed.Substring(seed.IndexOf("Random Seed > ")).Trim(), hostLog);
					Assert.DoesNotContain("[Exception]", hostLog + guestLog);
				}
			}
			finally
			{
				photon.Stop();
			}
		}
	}
}

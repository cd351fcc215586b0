// Part "battle" (issue 14): a quest played from the program's start with the runner and a script against the
// server stand-in; checks what the game logged and what the server received.
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class BattleTests
	{
		const string HomeNotThrough = "the way from home to the game scene is not through yet: for a new user the deck select answers wrongTeam (the user's deck is empty)";

		// First start to home (terms, title, name entry, tutorial declined, news, the invite and start-gift
		// windows), then the normal quest 10000101 solo with the current deck, in auto mode.
		static readonly string[] ToQuest =
		{
			"waitview constract",
			"click Panel_Constract(Clone)/Agree",
			"waitview titleMain",
			"click TapLabel",
			"waitview playerMake",
			"type Input Tester",
			"click btn_Decide",
			"waitview tutorialskip",
			"wait 0.5",
			"click Btn_No",
			"waitview info",
			"click btn_ok1",
			"waitscene home",
			"waitview invite",
			"wait 0.5",
			"click btn_MakeNo",
			"wait 1",
			"click btn_LaterOk",
			"waitview startPresent",
			"wait 0.5",
			"click BnSingleButton",
			"wait 1",
			"click btn_quest",
			"waitview questTutorial",
			"wait 0.5",
			"click SingleButton",
			"waitview questTop",
			"click Btn_Normal",
			"wait 1",
			"click Btn_Stage01",
			"wait 1",
			"click Btn_Quest01",
			"wait 1",
			"click Btn_Solo",
			"wait 1",
			"click LuckTutorial_Btn",
			"wait 1",
			"click Btn_Start",
			"wait 1",
			"click Btn_OK",
			"waitscene game",
			"waitview gameMain",
			"click AutoBtn",
		};

		// The result steps: score, rewards, rank-up (taps skip its animations), friend request, then home.
		static readonly string[] ThroughResult =
		{
			"wait 2",
			"click Btn_ScoreBg",
			"wait 1",
			"click Btn_RewardDetailNext",
			"wait 1",
			"touch 568 320",
			"wait 0.5",
			"touch 568 320",
			"wait 0.5",
			"touch 568 320",
		};

		static void Seen(string log, params string[] parts)
		{
			foreach( string p in parts ) Assert.True(log.Contains(p), "not seen: " + p + "\n" + log);
		}

		static string[] Script(params string[][] parts)
		{
			return parts.SelectMany(p => p).ToArray();
		}

		[Fact(Skip = HomeNotThrough)]
		public void J8_BattleInAutoMode()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string log = server.RunGame(null, Script(ToQuest, new[] { "wait 45" }), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "POST " + server.Url + "/quest/prepare", "POST " + server.Url + "/quest/start",
					"[View] gameMain (appGameMainView) main", "[View] gameMain (appGameMainView) gameclear",
					"POST " + server.Url + "/quest/finish");
				// The enemy and the boss were beaten (both counted in the wave's kills) and the clear was reported.
				Seen(server.Log, "POST /quest/finish {", "\"status\":10", "\"kill_enemy_num\":2");
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		[Fact(Skip = HomeNotThrough)]
		public void J9_ResultBackHome()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string log = server.RunGame(null, Script(ToQuest, new[] { "wait 45" }, ThroughResult, new[] { "waitscene home", "wait 2" }), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] result (appGameResultWindowView) score", "[View] result (appGameResultWindowView) rewardDetail",
					"[View] result (appGameResultWindowView) end");
				// Back home after the result: the home scene is set up a second time.
				int results = log.IndexOf("[View] result (appGameResultWindowView) end");
				Assert.Contains("[Scene] appHomeScene setup", log.Substring(results));
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		[Fact(Skip = HomeNotThrough)]
		public void J5_ResumeSuspendedQuest()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// The app leaves for another app in the middle of the battle and is then ended.
				string persist = Path.Combine(server.Folder, "persist");
				string first = server.RunGame(persist, Script(ToQuest, new[] { "wait 6", "pause", "wait 1" }), "--timeout", "60");
				Assert.True(first.Contains("\nexit 0"), first);

				// The next start resumes it from the title: /quest/resume, the resume window, the game without a new
				// prepare, then the clear.
				string log = server.RunGame(persist, new[]
				{
					"waitview titleMain",
					"click TapLabel",
					"waitview titleResume",
					"wait 0.5",
					"click Btn_Yes",
					"waitscene game",
					"waitview gameMain",
					"click AutoBtn",
					"wait 45",
				}, "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "POST " + server.Url + "/quest/resume", "[View] titleResume (appTitleWindowView) main",
					"[View] gameMain (appGameMainView) gameclear", "POST " + server.Url + "/quest/finish");
				Assert.DoesNotContain("POST " + server.Url + "/quest/prepare", log);
				Assert.DoesNotContain("[Exception]", log);
			}
		}
	}
}

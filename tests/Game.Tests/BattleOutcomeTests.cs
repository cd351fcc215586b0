// Outcome: how a quest ends after the party is beaten — lost without a continue, cleared after one —
// run from the program's start with the runner and a script against the server stand-in.
using Xunit;
using static Game.Tests.BattleTests;

namespace Game.Tests
{
	public class BattleOutcomeTests
	{
		[Fact]
		public void GameOverWithoutContinue()
		{
			using( ServerProcess server = new ServerProcess("--data", "\"" + BossData(10000000, 10000000, null) + "\"") )
			{
				// Beaten at the boss; the continue window's "no", the retire confirm's yes, the tips, home.
				string log = server.RunGame(null, Script(ToBattleTutorialCleared(), new[]
				{
					"click AutoBtn", "waitview continue", "wait 1", "click CHNo",
					"waitview checkRetire", "click DoubleButtons/DoubleButtonLeft",
					"wait 3", "click btn_close", "waitscene home", "waitview homeMain",
				}), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] continue (appGameWindowView) main", "[View] gameMain (appGameMainView) gameover",
					"[View] homeMain (appHomeMainView) main");
				// No continue asked of the server; the quest ends as lost (a retire from the continue window is a
				// game over, as from the pause window).
				Assert.DoesNotContain("/quest/continue", server.Log);
				Seen(server.Log, "POST /quest/finish {", "\"status\":11,\"continue_cnt\":0");
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		[Fact]
		public void ClearAfterContinue()
		{
			// A boss that beats the party once but not twice: the party fights on after the continue and clears.
			using( ServerProcess server = new ServerProcess("--data", "\"" + BossData(6000, 5000, 0) + "\"") )
			{
				string log = server.RunGame(null, Script(ToBattleTutorialCleared(), new[]
				{
					"click AutoBtn", "waitview continue", "wait 1", "click CHYes", "waitview gameMain", "waitview result",
				}), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] gameMain (appGameMainView) dead", "[View] continue (appGameWindowView) main", "[View] gameMain (appGameMainView) gameclear");
				// One continue paid with orbs, counted in the finish.
				Seen(server.Log, "POST /quest/continue {\"user_quest_id\":", "\"continue_cnt\":1,\"use_free_continue\":false",
					"POST /quest/finish {", "\"status\":10,\"continue_cnt\":1");
				Assert.DoesNotContain("[Exception]", log);
			}
		}
	}
}

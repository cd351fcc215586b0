// Part "input" (issue 14): the battle played by the player's own touches and flicks (no auto mode) and the energy
// bomb, from the program's start with the runner; checks what the game logged and what the server received.
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class BattleInputTests
	{
		// BattleTests.ToQuest to the tutorial quest 61000101 (the first of the Normal list), to the battle's main
		// state without the auto mode; then flicks to the right: the party runs while a swipe lasts (its release
		// is an attack), so repeated swipes bring it up to the boss.
		static List<string> ToTutorialBattle()
		{
			List<string> lines = BattleTests.ToQuest.Take(BattleTests.ToQuest.Length - 1)
				.Select(l => l == "click Btn_Stage02" ? "click Btn_Stage01" : l).ToList();
			lines.Add("wait 1");
			for( int i = 0; i < 30; i++ ) lines.AddRange(new[] { "flick 300 320 700 320", "wait 0.2" });
			return lines;
		}

		static string Play(ServerProcess server, List<string> lines)
		{
			// The result's score page (it may show before the input ends: its main state then has passed).
			lines.Add("click Btn_ScoreBg");
			string log = server.RunGame(null, lines.ToArray(), "--timeout", "60");
			Assert.True(log.Contains("\nexit 0"), log);
			Assert.DoesNotContain("[Exception]", log);
			return log;
		}

		[Fact]
		public void J8_ClearedByTouches()
		{
			using( ServerProcess server = BattleTests.Server() )
			{
				// Taps on the screen: the party attacks (without input it stands and is beaten).
				List<string> lines = ToTutorialBattle();
				for( int i = 0; i < 30; i++ ) lines.AddRange(new[] { "touch 568 320", "wait 0.3" });
				string log = Play(server, lines);
				BattleTests.Seen(log, "[View] gameMain (appGameMainView) gameclear", "POST " + server.Url + "/quest/finish");
				BattleTests.Seen(server.Log, "\"auto_play\":false", "POST /quest/finish {", "\"status\":10", "\"kill_enemy_num\":2");
			}
		}

		[Fact]
		public void J8_EnergyBombFiredByFlick()
		{
			using( ServerProcess server = BattleTests.Server() )
			{
				// The tutorial quest fills the bomb when its boss appears; a quick flick upward fires it, taps fight on.
				List<string> lines = ToTutorialBattle();
				for( int i = 0; i < 30; i++ ) lines.AddRange(i % 10 == 5 ? new[] { "flick 568 200 568 500", "wait 0.3" } : new[] { "touch 568 320", "wait 0.3" });
				string log = Play(server, lines);
				// Fired once (the bomb charged afterwards is empty): counted in the security log of the finish.
				BattleTests.Seen(server.Log, "POST /quest/finish {", "\"status\":10", "\"num_energybomb\":1");
			}
		}
	}
}

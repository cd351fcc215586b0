// Input: the battle played by the player's own hand (no auto mode: held touches, taps, flicks),
// the energy bomb and the home's long press, from the program's start with the runner; checks what the game logged
// and what the server received.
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

		// A finger's fight: a slide to the right held for 2 s (the party runs on while it lasts), two taps (attacks), a
		// still hold (a charge, released as an attack); without input the party stands and is beaten.
		static readonly string[] ByHand = Enumerable.Repeat(new[] { "slide 300 320 700 320 2", "touch 568 320", "wait 0.3", "touch 568 320", "wait 0.3", "hold 568 320 1" }, 6)
			.SelectMany(l => l).ToArray();

		static string Play(ServerProcess server, List<string> lines, params string[] after)
		{
			// The result's score page (it may show before the input ends: its main state then has passed).
			lines.Add("click Btn_ScoreBg");
			lines.AddRange(after);
			string log = server.RunGame(null, lines.ToArray(), "--timeout", "60");
			Assert.True(log.Contains("\nexit 0"), log);
			Assert.DoesNotContain("[Exception]", log);
			return log;
		}

		[Fact]
		public void TutorialPagesReachedByHand()
		{
			using( ServerProcess server = BattleTests.Server() )
			{
				// The tutorial played (not skipped): a slide held to the right brings the party to the tutorial gimmick,
				// whose pages wait there (flicks never got so far), closed; then the fight by hand to the clear.
				List<string> lines = TutorialTests.ToTutorialQuest.Take(TutorialTests.ToTutorialQuest.Length - 1).ToList();
				lines.AddRange(new[] { "wait 1", "slide 300 320 700 320 6" });
				lines.AddRange(TutorialTests.ClosePages);
				lines.AddRange(ByHand);
				string log = Play(server, lines);
				BattleTests.Seen(log, "[View] tutorial (appGameTutorialView) main", "Panel_GameTutorial(Clone)/ButtonClose", "[View] gameMain (appGameMainView) gameclear");
				BattleTests.Seen(server.Log, "POST /quest/prepare {\"quest_id\":61000101", "\"auto_play\":false", "POST /quest/finish {", "\"status\":10");
			}
		}

		[Fact]
		public void NormalQuestClearedByHand_HomeLongPress()
		{
			using( ServerProcess server = new ServerProcess("--data", "\"" + BattleTests.TutorialCleared(ServerProcess.DataWithUnits()) + "\"") )
			{
				// The quest 10000101 by hand; back home, a still finger on the status panel opens nothing, on the units
				// (the flick area alone) it is the long press that opens the deck select.
				List<string> lines = BattleTests.ToBattleTutorialCleared().ToList();
				lines.Add("wait 1");
				lines.AddRange(ByHand);
				string log = Play(server, lines, "wait 1", "click Btn_RewardDetailNext", "waitscene home", "waitview homeMain",
					"hold 208 180 1", "log on the units", "hold 568 400 0.6", "waitview deckSelect");
				BattleTests.Seen(log, "[View] gameMain (appGameMainView) gameclear");
				BattleTests.Seen(server.Log, "POST /quest/prepare {\"quest_id\":10000101", "\"auto_play\":false", "POST /quest/finish {", "\"status\":10");
				int home = log.LastIndexOf("[View] homeMain (appHomeMainView) main"), units = log.IndexOf("[Script] on the units");
				Assert.DoesNotContain("[View] deckSelect", log.Substring(home, units - home));
				Assert.Contains("[View] deckSelect (appHomeDeckSelectView) main", log.Substring(units));
			}
		}

		[Fact]
		public void EnergyBombFiredByFlick()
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

		[Fact]
		public void SpecialFiredByHandIsCounted()
		{
			using( ServerProcess server = new ServerProcess("--data", "\"" + BattleTests.TutorialCleared(ServerProcess.DataWithUnits()) + "\"") )
			{
				// Button01 is member 3's special (Button04 the leader's): tapped once (its cut-in), then the fight by hand.
				List<string> lines = BattleTests.ToBattleTutorialCleared().ToList();
				lines.AddRange(new[] { "wait 1", "click Button01", "wait 3" });
				lines.AddRange(ByHand);
				BattleTests.Seen(Play(server, lines), "[View] cutin (appGameCutInView) main");
				BattleTests.Seen(server.Log, "POST /quest/finish {", "\"status\":10", "\"strikeshot_num_list\":[0,0,0,1]");
			}
		}
	}
}

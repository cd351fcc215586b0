// Tutorial: the tutorial quest 61000101 from the first start with the tutorial played (not
// skipped), its tutorial gimmick's pages in battle, closed, and the quest to its finish and result.
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class TutorialTests
	{
		// The party passes the tutorial gimmick in auto mode: its two pages, the next page, then close.
		internal static readonly string[] ClosePages = { "waitview appGameTutorialView", "click ButtonNext", "wait 1", "click ButtonClose" };

		// BattleTests' way to the quest, with the title's tutorial question answered "no" (play it) and the first quest of
		// the Normal list (the tutorial quest), whose in-game tutorial window is closed.
		internal static readonly string[] ToTutorialQuest = BattleTests.ToQuest
			.Select(l => l == "click Btn_Yes" ? "click Btn_No" : l == "click Btn_Stage02" ? "click Btn_Stage01" : l)
			.SelectMany(l => l == "waitscene game" ? new[] { l, "waitview tutorial", "click SingleButton/SingleButton" } : new[] { l }).ToArray();

		[Fact]
		public void TutorialQuest_GimmickPagesShownAndClosed()
		{
			using( ServerProcess server = BattleTests.Server() )
			{
				string log = server.RunGame(null, BattleTests.Script(ToTutorialQuest, ClosePages, new[] { "waitview result" }), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				BattleTests.Seen(log, "[Script] click appSystemWindow(Clone)/YesNo/Btn_No",
					"[View] tutorial (appGameTutorialView) main", "[View] tutorial (appGameTutorialView) changeend",
					"[Script] click UI/UI Root/Anchor2D/Panel_GameTutorial(Clone)/ButtonClose",
					"[View] gameMain (appGameMainView) gameclear", "[View] result (appGameResultWindowView) main");
				BattleTests.Seen(server.Log, "POST /quest/prepare {\"quest_id\":61000101", "POST /quest/finish {", "\"status\":10");
				Assert.DoesNotContain("[Exception]", log);
			}
		}
	}
}

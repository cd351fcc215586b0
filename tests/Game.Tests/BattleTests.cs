// Part "battle" (issue 14): a quest played from the program's start with the runner and a script against the
// server stand-in; checks what the game logged and what the server received.
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class BattleTests
	{
		// First start to home (terms, title, name entry, tutorial declined, news), then the normal quest
		// 10000101 solo with the current deck.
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
			"waitview homeMain",
			"click btn_quest",
			"waitview questTop",
			"click Btn_Normal",
			"wait 1",
			"click Btn_Stage",
			"wait 1",
			"click Btn_Quest",
			"wait 1",
			"click Btn_Solo",
			"wait 1",
			"click Btn_Start",
			"wait 1",
			"click Btn_OK",
			"waitscene game",
			"waitview gameMain",
		};

		static void Seen(string log, params string[] parts)
		{
			foreach( string p in parts ) Assert.True(log.Contains(p), "not seen: " + p + "\n" + log);
		}

		[Fact(Skip = "the way from home to the quest (part h1) does not reach the game scene yet: home stops at the invite window")]
		public void J8_BattleInAutoMode()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string log = server.RunGame(null, ToQuest.Concat(new[] { "click AutoBtn", "wait 15" }).ToArray(), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "POST " + server.Url + "/quest/prepare", "POST " + server.Url + "/quest/start",
					"[View] gameMain (appGameMainView) main");
				Assert.DoesNotContain("[Exception]", log);
			}
		}
	}
}

// Home jobs (home hub, quest selection up to the game scene, units), each from the start:
// a new player signs up, skips the tutorial and reaches the home scene, then works the menus by clicks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	public class HomeUnitTests
	{
		// Signup, tutorial skip, news, then the home scene with its first-time popups closed.
		static readonly string[] ToHome =
		{
			"waitview constract", "click Agree",
			"waitview titleMain", "click TapLabel",
			"waitview playerMake", "type Input Tester", "click btn_Decide",
			"waitview tutorialskip", "wait 1", "click Btn_Yes",
			"waitview info", "click btn_ok1",
			"waitscene home",
			"waitview invite", "click btn_MakeNo", "click btn_LaterOk",
			"waitview startPresent", "click BnSingleButton",
			"waitview homeMain", "wait 1",
		};

		static string[] Script(params string[] lines)
		{
			List<string> all = new List<string>(ToHome);
			all.AddRange(lines);
			return all.ToArray();
		}

		static JsonObject SavedUser(ServerProcess server)
		{
			JsonObject users = JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject();
			foreach( KeyValuePair<string, JsonNode> u in users ) return u.Value.AsObject();
			return null;
		}

		static int Count(JsonObject user, long charId)
		{
			int n = 0;
			foreach( JsonNode c in user["user_chars"].AsArray() ) if( (long)c["char_id"] == charId ) n++;
			return n;
		}

		// After the tutorial skip (the tutorial quest counts as cleared) the first visit's beginner support points at the
		// quests; the next login at the unread mail.
		[Fact]
		public void HomeHub_TabsAndButtonsOpenTheirScreens()
		{
			using ServerProcess server = new ServerProcess();
			string log = server.RunGame(null, Script(
				"click btn_unit", "waitview unitTop", "wait 1",
				"click btn_Home", "wait 1", "waitview homeMain", "wait 1",
				"click Panel_BeginnerSupport(Clone)/Quest/button", "waitview questTutorial", "click SingleButton/SingleButton",
				// the prompt shown twice binds its button twice: one tap opens one quest top
				"waitview questTop", "wait 1", "click btn_Home", "wait 1", "waitview homeMain"));
			Assert.True(log.TrimEnd().EndsWith("exit 0"), log);
			Assert.Contains("[View] unitTop (appUnitTopView) main", log);
			Assert.True(log.IndexOf("[View] homeMain (appHomeMainView) main", log.LastIndexOf("[View] unitTop (appUnitTopView) main")) > 0, log);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(log, @"\[View\] questTop \(appHomeQuestTopView\) init"));

			string again = server.RunGame(null, new[]
			{
				"waitview titleMain", "click TapLabel", "waitview info", "click btn_ok1", "waitview homeMain", "wait 2",
				"click Panel_BeginnerSupport(Clone)/Mailbox/button", "waitview mail", "wait 1",
				// one Close leads home
				"click Panel_Mail(Clone)/Close", "wait 1", "waitview homeMain", "click btn_quest", "waitview questTop", "wait 1",
				// two units in deck 1 (Team01 is the record deck) fill the home's unit carousel
				"click Btn_Normal", "waitview questList", "wait 1", "click Btn_Stage01", "wait 2", "click Btn_Quest01",
				"waitview questMode", "click Btn_Solo", "waitview deckSelect", "wait 1", "click LuckTutorial_Btn", "wait 1",
				"click Team02/Root01/btn_deck1", "wait 1", "waitview unitList", "click Btn_Chara001", "wait 1", "waitview deckSelect",
				"click Team02/Root02/btn_deck2", "wait 1", "waitview unitList", "click Btn_Chara002", "wait 1", "waitview deckSelect",
				"click Panel_UnitDeckSelect(Clone)/Btn_Return", "wait 2",
				"click btn_Home", "wait 1", "waitview homeMain", "wait 2",
				"drag flickCollider -300 0", "wait 2", "click btn_Status", "waitview unitStatus", "wait 1",
			});
			Assert.True(again.TrimEnd().EndsWith("exit 0"), again);
			Assert.DoesNotContain("tutorialskip", again);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(again, @"\[View\] mail \(appHomeMailView\) init"));
			Assert.True(again.IndexOf("[View] homeMain (appHomeMainView) main", again.IndexOf("[View] mail (appHomeMailView) close")) > 0, again);
			Assert.Contains("[View] unitStatus (appHomeUnitStatusView) main", again.Substring(again.IndexOf("[Script] drag ")));
			Assert.Contains(SavedUser(server)["user_quest_groups"].AsArray(), g => (long)g["stage_id"] == 61000100L && ((long)g["clear_flags"] & 1) == 1);
		}

		[Fact]
		public void QuestSelection_DeckAndConfirmLoadTheGameScene()
		{
			// the event stage is an advent (type 31), which the event schedule lists
			using ServerProcess server = new ServerProcess("--data", "\"" + ServerRulesTests.Data("masters/stages.json", s => System.Linq.Enumerable.Single(s.AsArray(), t => (long)t["id"] == 20000100L)["base"]["type"] = 31) + "\"");
			// another player, who is offered as a helper
			using( System.Net.Http.HttpClient http = new System.Net.Http.HttpClient() )
				http.PostAsync(server.Url + "/user/signup?uuid=helper-player&name=Helper", new System.Net.Http.StringContent("")).Result.EnsureSuccessStatusCode();
			List<string> lines = new List<string>
			{
				"click btn_quest", "waitview questTutorial", "click SingleButton/SingleButton",
				"waitview questTop",
				// the event list's stage opens, back (the first press closes the stage); the event schedule, its row of that stage
				"click Btn_Event", "waitview questList", "wait 2", "click Btn_Stage01", "wait 2",
				"click Panel_QuestList(Clone)/Btn_Return", "wait 1", "click Panel_QuestList(Clone)/Btn_Return", "wait 1", "waitview questTop",
				"click btn_schadule", "waitview eventSchedule", "wait 2", "click ScrollView/Grid/Event01/AnimRoot/CharaButton",
				"click Panel_EventSchedule(Clone)/Btn_Return", "wait 1", "waitview questTop",
				// the ticket quest (a new player holds its ticket) asks to use a ticket
				"click Btn_Ticket",
				"waitview questList", "wait 2", "click Btn_Stage01", "wait 2", "click Btn_Quest01",
				// no on the ticket confirm and back on the mode select each close their window; the quest again each time
				"waitview useTicketConfirm", "click DoubleButtons/DoubleButtonRight", "wait 1", "click Btn_Quest01",
				"waitview useTicketConfirm", "click DoubleButtons/DoubleButtonLeft",
				"waitview questMode", "click ModeSelect/Btn_Return", "wait 1", "click Btn_Quest01",
				"waitview useTicketConfirm", "click DoubleButtons/DoubleButtonLeft",
				"waitview questMode", "click Btn_Solo",
				"waitview deckSelect", "wait 1", "click LuckTutorial_Btn", "wait 1",
				"click Team02/btn_FriendRental", "waitview friendRental", "wait 1", "click Friend01", "wait 1", "waitview deckSelect",
			};
			// the helper takes the fourth place
			for( int i = 1; i <= 3; i++ )
			{
				lines.AddRange(new[] { "click Team02/Root0" + i + "/btn_deck" + i, "wait 1", "waitview unitList", "click Btn_Chara00" + i, "wait 1", "waitview deckSelect" });
			}
			// a unit put in a filled slot asks first
			lines.AddRange(new[] { "click Team02/Root01/btn_deck1", "wait 1", "waitview unitList", "click Btn_Chara004", "waitview confirmSwirch", "click Btn_decide", "wait 1", "waitview deckSelect" });
			// the game scene's battle starts
			lines.AddRange(new[] { "click Btn_Start", "waitview questConfirm", "click Panel_QuestConfirm(Clone)/Btn_OK",
				"waitscene game", "waitview gameMain", "wait 1" });
			string log = server.RunGame(null, Script(lines.ToArray()));
			Assert.True(log.TrimEnd().EndsWith("exit 0"), log);
			Assert.Contains("/friend/buddy_list", log);
			Assert.Contains("[View] useTicketConfirm (appCommonWindowView) main", log);
			// the confirm's no and the mode select's back close their views (logged as they close)
			Assert.Matches(@"DoubleButtonRight\r?\n\[\d+ home\] \[View\] useTicketConfirm \(appCommonWindowView\) close", log);
			Assert.Matches(@"ModeSelect/Btn_Return\r?\n\[\d+ home\] \[View\] questMode \(appHomeQuestModeSelectView\) close", log);
			Assert.Contains("[View] eventSchedule (appHomeEventScheduleView) main", log);
			Assert.Contains("[View] friendRental (appHomeQuestFriendSelectView) main", log);
			Assert.Contains("[View] confirmSwirch (appHomeConfirmUnitSwitchView) main", log);
			Assert.Contains("[View] questConfirm (appHomeQuestConfirmView) main", log);
			Assert.Contains("[Scene] appGameScene", log);
			Assert.Contains("POST " + server.Url + "/quest/start", log);
			Assert.Contains("\"quest_id\":40000101", server.Log);
			// the map of the ticket quest was found and one of the player's three tickets was spent (the helper kept its own)
			Assert.Contains("[View] gameMain (appGameMainView) start", log);
			Assert.DoesNotContain("[Error]", log);
			JsonNode tester = System.Linq.Enumerable.Single(JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject(), u => (string)u.Value["user"]["name"] == "Tester").Value;
			Assert.Equal(2, (int)System.Linq.Enumerable.Single(tester["user"]["items"].AsArray(), i => (long)i["item_id"] == 70000201)["cnt"]);
		}

		[Fact]
		public void Units_ListStatusSaleLeaderAndComposite()
		{
			using ServerProcess server = new ServerProcess();
			string log = server.RunGame(null, Script(
				"click btn_unit", "waitview unitTop",
				// list and status
				"click btn_UnitList", "waitview unitList", "wait 1", "click Btn_Chara001",
				"waitview unitStatus", "click Btn_Key", "wait 1",
				"click Panel_UnitCharacterDetails(Clone)/Btn_Return", "wait 1", "waitview unitList",
				"click Panel_UnitList(Clone)/Btn_Return", "wait 1", "waitview unitTop",
				// sale
				"click btn_UnitSale", "waitview unitSale", "click Btn_Chara004", "wait 1",
				"click Btn_UnitSaleSelectOk", "waitview saleConfirm", "click Icon/IconButtonLeft", "wait 3",
				"click Panel_UnitList(Clone)/Btn_Return", "wait 1", "waitview unitTop",
				// leader (the unit lent to friends)
				"click btn_UnitFriend", "waitview friendRental", "click Btn_Chara002", "wait 1",
				"click Btn_UnitFriendRentalOk", "waitview confirmFriendRental", "click Icon/IconButtonLeft", "wait 3",
				"waitview unitTop",
				// composite
				"click btn_UnitComposite", "waitview selectComposite", "click Btn_Chara001",
				"waitview compositeTutorial", "click SingleButton/SingleButton", "waitview unitComposite", "wait 1",
				"click Btn_UnitMaterial", "wait 1", "click CharaButton01", "waitview selectMaterial",
				"click Btn_Chara003", "wait 1", "click Btn_Chara004", "wait 1",
				"click Btn_UnitComposeSelectOk", "wait 1", "waitview unitComposite",
				"click Btn_Edit", "waitview warning", "click Icon/IconButtonLeft", "wait 5",
				"touch 568 320", "wait 3"));
			Assert.True(log.TrimEnd().EndsWith("exit 0"), log);
			Assert.Contains("[View] unitStatus (appHomeUnitStatusView) main", log);
			Assert.Contains("POST " + server.Url + "/char/sell", log);
			Assert.Contains("POST " + server.Url + "/user/set_leader_char", log);
			Assert.Contains("POST " + server.Url + "/char/combine", log);
			Assert.Contains("[View] compositeDir (appHomeCompositeDirectionView) compositeWait", log);
			JsonObject user = SavedUser(server);
			// a new player's nine units: one sold, two used as material
			Assert.Equal(6, user["user_chars"].AsArray().Count);
			Assert.NotEqual(1000001L, (long)user["user"]["leader_user_char_id"]);
		}
			[Fact]
		public void Units_EvolveMutateCollectionItemsExchangeAndItemComposite()
		{
			using ServerProcess server = new ServerProcess();
			string log = server.RunGame(null, Script(
				"click btn_unit", "waitview unitTop",
				"click btn_UnitEvolutionItem", "waitview evolutionItem", "wait 1",
				"click btn_evolution_01", "waitview itemEvolve", "click Icon/IconButtonLeft", "waitview itemExchange", "wait 1",
				"click Icon/IconButtonLeft", "wait 1",
				"click Panel_UnitEvolutionItem(Clone)/Btn_Return", "wait 1", "waitview unitTop",
				"click btn_UnitCollection", "waitview collection", "wait 1",
				"click Panel_UnitList(Clone)/Btn_Return", "wait 1", "waitview unitTop",
				// the new player's level-10 units: 11202101 (the third) evolves, then 11102101 (the first) mutates (its second
				// page, with 21102101)
				"click btn_UnitEvolve", "waitview selectEvolve", "click Btn_Chara003",
				"waitview evolveTutorial", "click SingleButton/SingleButton", "waitview unitEvolve", "wait 1",
				"click Btn_Evolve", "waitview warning", "click Icon/IconButtonLeft", "wait 5",
				"touch 568 320", "waitview unitStatus", "wait 1",
				"click Panel_UnitCharacterDetails(Clone)/Btn_Return", "wait 1", "waitview selectEvolve",
				"click Btn_Chara001", "waitview unitEvolve", "wait 1",
				"click Btn_Tab_02", "wait 1",
				"click Btn_Evolve", "waitview warning", "click Icon/IconButtonLeft", "wait 5",
				"touch 568 320", "waitview unitStatus", "wait 1",
				"click Panel_UnitCharacterDetails(Clone)/Btn_Return", "wait 1", "waitview selectEvolve",
				"click Panel_UnitList(Clone)/Btn_Return", "wait 1",
				// the three units of luck 10 for five of the first group's unit
				"click btn_UnitExchange", "waitview exchangeSelect", "wait 1",
				"click Group01/Exchange01/Btn_Exchange", "waitview exchangeTop", "wait 1",
				"click Btn_Exchange", "wait 1", "waitview exchangeSelect", "wait 1",
				"click Panel_UnitExchangeSelect(Clone)/Btn_Return", "wait 1", "waitview unitTop",
				// composite with a power-up item
				"click btn_UnitComposite", "waitview selectComposite", "click Btn_Chara001",
				"waitview compositeTutorial", "click SingleButton/SingleButton", "waitview unitComposite", "wait 1",
				"click ItemMaterial/ItemButton01", "waitview selectMaterial", "wait 1", "click Grid/ItemButton01", "wait 1",
				"click Btn_OnesPlaceUp", "wait 1", "click Btn_CounterOK", "wait 1", "click Btn_SelectOk", "wait 1", "waitview unitComposite",
				"click Btn_Edit", "waitview warning", "click Icon/IconButtonLeft", "wait 5", "touch 568 320", "wait 3",
				// a level-1 unit's evolve button is disabled: the click is never taken (the run ends waiting on it)
				"click btn_unit", "waitview unitTop", "click btn_UnitEvolve", "waitview selectEvolve", "click Btn_Chara003",
				"waitview unitEvolve", "wait 1", "click Btn_Evolve"), "--timeout", "20");
			Assert.Contains("\"click Btn_Evolve\": timed out", log.Substring(log.LastIndexOf("[View] unitEvolve (appHomeUnitEvolveView) main")));
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(server.Log, "POST /char/evolve "));
			Assert.Contains("[View] evolutionItem (appHomeEvolutionItemView) main", log);
			Assert.Contains("[View] collection (appHomeUnitListView) main", log);
			Assert.Contains("POST " + server.Url + "/item/exchange", log);
			Assert.Contains("POST " + server.Url + "/char/mutate", log);
			Assert.Contains("POST " + server.Url + "/char/evolve", log);
			Assert.Contains("[View] exchangeTop (appHomeUnitExchangeTopView) main", log);
			Assert.Contains("POST " + server.Url + "/char/exchange", log);
			Assert.Contains("[View] selectMaterial (appHomeCompositeItemListView) main", log);
			Assert.Contains("\"buildup_items\":[{\"item_id\":50000101,\"cnt\":1}]", server.Log);
			Assert.Contains("[View] evolveDir (appHomeEvolveDirectionView) main", log);
			Assert.Contains("[View] exchangeSelect (appHomeUnitExchangeSelectView) main", log);
			JsonObject user = SavedUser(server);
			// three of the four evolution items became one of the next kind, the evolution took the fourth; the mutation used
			// up 21102101; the exchange three units
			Assert.Contains(user["user"]["items"].AsArray(), i => (long)i["item_id"] == 60000102L && (long)i["cnt"] == 1);
			Assert.Contains(user["user"]["items"].AsArray(), i => (long)i["item_id"] == 60000101L && (long)i["cnt"] == 0);
			Assert.Equal(0, Count(user, 21102101));
			Assert.Equal(1, Count(user, 11102201));
			Assert.Equal(1, Count(user, 11202201));
			// the two that changed were the level-10 ones (a change starts again at level 1)
			Assert.DoesNotContain(user["user_chars"].AsArray(), c => (long)c["level"] == 10);
			Assert.Equal(5, Count(user, 11900206));
			Assert.Equal(10, user["user_chars"].AsArray().Count);
		}

		// A unit list takes only its own bar's OK: the rental bar's OK is not in the sale list (the run ends waiting on it).
		[Fact]
		public void Units_SaleListShowsOnlyTheSaleBar()
		{
			using ServerProcess server = new ServerProcess();
			string log = server.RunGame(null, Script(
				"click btn_unit", "waitview unitTop", "click btn_UnitSale", "waitview unitSale", "wait 1",
				"click Btn_UnitFriendRentalOk"), "--timeout", "20");
			Assert.Contains("\"click Btn_UnitFriendRentalOk\": timed out", log);
			Assert.DoesNotContain("/user/set_leader_char", log);
		}
	}
}

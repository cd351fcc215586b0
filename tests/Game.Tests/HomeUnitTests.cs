// Home jobs J6 (home hub), J7 (quest selection up to the game scene) and J12 (units), each from the start:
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

		static string DataWithUnits()
		{
			return ServerProcess.DataWithUnits();
		}

		static JsonObject SavedUser(ServerProcess server)
		{
			JsonObject users = JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject();
			foreach( KeyValuePair<string, JsonNode> u in users ) return u.Value.AsObject();
			return null;
		}

		[Fact]
		public void HomeHub_TabsAndButtonsOpenTheirScreens()
		{
			using ServerProcess server = new ServerProcess();
			string log = server.RunGame(null, Script(
				"click btn_quest", "waitview questTutorial", "click SingleButton/SingleButton",
				"waitview questTop", "wait 1",
				"click btn_Home", "wait 1", "waitview homeMain",
				"click btn_unit", "waitview unitTop", "wait 1",
				"click btn_Home", "wait 1", "waitview homeMain", "wait 1"));
			Assert.EndsWith("exit 0", log.TrimEnd());
			Assert.Contains("[View] questTop (appHomeQuestTopView) main", log);
			Assert.Contains("[View] unitTop (appUnitTopView) main", log);
			Assert.True(log.LastIndexOf("[View] homeMain (appHomeMainView) main") > log.LastIndexOf("[View] unitTop (appUnitTopView) main"), log);
		}

		[Fact]
		public void QuestSelection_DeckAndConfirmLoadTheGameScene()
		{
			using ServerProcess server = new ServerProcess("--data", "\"" + DataWithUnits() + "\"");
			List<string> lines = new List<string>
			{
				"click btn_quest", "waitview questTutorial", "click SingleButton/SingleButton",
				"waitview questTop", "click Btn_Normal",
				"waitview questList", "wait 1", "click Btn_Stage01", "wait 2", "click Btn_Quest01",
				"waitview questMode", "click Btn_Solo",
				"waitview deckSelect", "wait 1", "click LuckTutorial_Btn", "wait 1",
				"click Team01/btn_FriendRental", "wait 1", "waitview deckSelect",
			};
			for( int i = 1; i <= 4; i++ )
			{
				lines.AddRange(new[] { "click Team01/Root0" + i + "/btn_deck" + i, "wait 1", "waitview unitList", "click Btn_Chara00" + i, "wait 1", "waitview deckSelect" });
			}
			lines.AddRange(new[] { "click Btn_Start", "waitview questConfirm", "click Panel_QuestConfirm(Clone)/Btn_OK", "wait 3" });
			string log = server.RunGame(null, Script(lines.ToArray()));
			Assert.EndsWith("exit 0", log.TrimEnd());
			Assert.Contains("/friend/buddy_list", log);
			Assert.Contains("[View] questConfirm (appHomeQuestConfirmView) main", log);
			Assert.Contains("[Scene] appGameScene", log);
			Assert.Contains("POST " + server.Url + "/quest/start", log);
		}

		[Fact]
		public void Units_ListStatusSaleLeaderAndComposite()
		{
			using ServerProcess server = new ServerProcess("--data", "\"" + DataWithUnits() + "\"");
			string log = server.RunGame(null, Script(
				"click btn_unit", "waitview unitTop",
				// list and status
				"click btn_UnitList", "waitview unitList", "wait 1", "click Btn_Chara001",
				"waitview unitStatus", "click Btn_Key", "wait 1",
				"click Panel_UnitCharacterDetails(Clone)/Btn_Return", "wait 1", "waitview unitList",
				"click Panel_UnitList(Clone)/Btn_Return", "wait 1", "waitview unitTop",
				// sale
				"click btn_UnitSale", "waitview unitSale", "click Btn_Chara003", "wait 1",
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
			Assert.EndsWith("exit 0", log.TrimEnd());
			Assert.Contains("[View] unitStatus (appHomeUnitStatusView) main", log);
			Assert.Contains("POST " + server.Url + "/char/sell", log);
			Assert.Contains("POST " + server.Url + "/user/set_leader_char", log);
			Assert.Contains("POST " + server.Url + "/char/combine", log);
			Assert.Contains("[View] compositeDir (appHomeCompositeDirectionView) compositeWait", log);
			JsonObject user = SavedUser(server);
			// eight units: one sold, two used as material
			Assert.Equal(5, user["user_chars"].AsArray().Count);
			Assert.NotEqual(1000001L, (long)user["user"]["leader_user_char_id"]);
		}
			[Fact]
		public void Units_EvolveCollectionEvolutionItemsAndExchange()
		{
			using ServerProcess server = new ServerProcess("--data", "\"" + DataWithUnits() + "\"");
			string log = server.RunGame(null, Script(
				"click btn_unit", "waitview unitTop",
				"click btn_UnitEvolutionItem", "waitview evolutionItem", "wait 1",
				"click Panel_UnitEvolutionItem(Clone)/Btn_Return", "wait 1", "waitview unitTop",
				"click btn_UnitCollection", "waitview collection", "wait 1",
				"click Panel_UnitList(Clone)/Btn_Return", "wait 1", "waitview unitTop",
				"click btn_UnitEvolve", "waitview selectEvolve", "click Btn_Chara001",
				"waitview evolveTutorial", "click SingleButton/SingleButton", "waitview unitEvolve", "wait 1",
				"click Btn_Evolve", "waitview warning", "click Icon/IconButtonLeft", "wait 5",
				"touch 568 320", "waitview unitStatus", "wait 1",
				"click Panel_UnitCharacterDetails(Clone)/Btn_Return", "wait 1", "waitview selectEvolve",
				"click Panel_UnitList(Clone)/Btn_Return", "wait 1",
				"click btn_UnitExchange", "waitview exchangeSelect", "wait 1"));
			Assert.EndsWith("exit 0", log.TrimEnd());
			Assert.Contains("[View] evolutionItem (appHomeEvolutionItemView) main", log);
			Assert.Contains("[View] collection (appHomeUnitListView) main", log);
			Assert.Contains("POST " + server.Url + "/char/evolve", log);
			Assert.Contains("[View] evolveDir (appHomeEvolveDirectionView) main", log);
			Assert.Contains("[View] exchangeSelect (appHomeUnitExchangeSelectView) main", log);
			JsonObject user = SavedUser(server);
			// the first unit evolved into its next form
			Assert.Contains(user["user_chars"].AsArray(), c => (long)c["char_id"] == 11102201L || (long)c["char_id"] == 11202201L || (long)c["char_id"] == 11302201L);
		}
	}
}

// Part "drops" (issues 14, 21): an enemy's and the boss's drops in battle, drawn by the server at /quest/start, let out of their
// treasure boxes, counted in the finish, given by the server and opened on the result screen, from the program's start with the
// runner; checks what the game logged and what the server received and kept.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	public class BattleDropTests
	{
		[Fact]
		public void J8_DropsCountedInFinishAndOpenedInResult()
		{
			// A data copy where the normal quest's enemy always drops four treasure boxes: one evolution item of two (drawn by weight),
			// 50 coins, a unit the player never had and a buildup item; its boss drops 150 coins.
			string data = ServerProcess.DataWithUnits();
			string stage = Path.Combine(data, "stages", "10000100.json");
			JsonNode json = JsonNode.Parse(File.ReadAllText(stage));
			string box = "{\"type\":1,\"area\":0,\"rank\":0,\"prob\":1000,\"items\":[";
			foreach( JsonNode block in json["stage_blocks"].AsArray() )
			{
				foreach( JsonNode enemy in block["enemy"].AsArray() )
					enemy["boxes"] = JsonNode.Parse("[" + box + "{\"weight\":1,\"item_type\":6,\"item_id\":60000101,\"cnt\":1},"
						+ "{\"weight\":1,\"item_type\":6,\"item_id\":60000102,\"cnt\":1}]}," + box + "{\"weight\":1,\"item_type\":2,\"item_id\":0,\"cnt\":50}]},"
						+ box + "{\"weight\":1,\"item_type\":4,\"item_id\":11102201,\"cnt\":1}]}," + box + "{\"weight\":1,\"item_type\":5,\"item_id\":50000101,\"cnt\":1}]}]");
				foreach( JsonNode boss in block["boss"].AsArray() )
					boss["boxes"] = JsonNode.Parse("[" + box + "{\"weight\":1,\"item_type\":2,\"item_id\":0,\"cnt\":150}]}]");
			}
			File.WriteAllText(stage, json.ToJsonString());
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				// The result: the score, the rewards, whose unit crystal opens on the new-unit screen (closed by a touch), then home.
				string log = server.RunGame(null, BattleTests.Script(BattleTests.ToQuest, new[]
				{
					"waitview result", "wait 2", "click Btn_ScoreBg", "waitview newUnit", "wait 1", "touch 100 100",
					"click Btn_RewardDetailNext", "waitscene home", "waitview homeMain",
				}), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Assert.DoesNotContain("[Exception]", log);
				BattleTests.Seen(log, "[View] newUnit (appNewUnitView) endWait", "[View] result (appGameResultWindowView) end");
				Assert.Contains("[Scene] appHomeScene setup", log.Substring(log.IndexOf("[View] result (appGameResultWindowView) end")));
				// The evolution item the server drew for the enemy at /quest/start (kept with the play) is the one counted in the finish;
				// the coin boxes were opened (their coins counted in the wave's security log), the boss's after the clear's slow motion.
				JsonNode user = JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject().Single().Value;
				JsonNode drawn = user["plays"].AsObject().Single().Value["drops"][0];
				Assert.Equal("e1000010101_1", (string)drawn["guid"]);
				long itemId = (long)drawn["boxes"][0]["item"]["item_id"];
				BattleTests.Seen(server.Log, "POST /quest/finish {", "\"status\":10", "\"drop_items\":[{\"item_id\":" + itemId + ",\"item_type\":6,\"cnt\":1},{\"item_id\":0,\"item_type\":2,\"cnt\":50},"
					+ "{\"item_id\":11102201,\"item_type\":4,\"cnt\":1},{\"item_id\":50000101,\"item_type\":5,\"cnt\":1},{\"item_id\":0,\"item_type\":2,\"cnt\":150}]", "\"num_coin\":200");
				// The server gave the dropped item and unit to the player (a new player has four 60000101).
				Assert.Equal(itemId == 60000101 ? 5 : 1, (int)user["user"]["items"].AsArray().Single(i => (long)i["item_id"] == itemId)["cnt"]);
				Assert.Contains(user["user_chars"].AsArray(), c => (long)c["char_id"] == 11102201);
			}
		}
	}
}

// Part "drops" (issue 14): an enemy's drops in battle, drawn by the server at /quest/start, let out of their treasure boxes,
// counted in the finish and given by the server, from the program's start with the runner; checks what the server received and kept.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	public class BattleDropTests
	{
		[Fact]
		public void J8_EnemyDropCountedInFinish()
		{
			// A data copy where the normal quest's enemy always drops two treasure boxes: one evolution item of two (drawn by weight)
			// and 50 coins.
			string data = ServerProcess.DataWithUnits();
			string stage = Path.Combine(data, "stages", "10000100.json");
			JsonNode json = JsonNode.Parse(File.ReadAllText(stage));
			foreach( JsonNode block in json["stage_blocks"].AsArray() )
				foreach( JsonNode enemy in block["enemy"].AsArray() )
					enemy["boxes"] = JsonNode.Parse("[{\"type\":1,\"area\":0,\"rank\":0,\"prob\":1000,\"items\":[{\"weight\":1,\"item_type\":6,\"item_id\":60000101,\"cnt\":1},"
						+ "{\"weight\":1,\"item_type\":6,\"item_id\":60000102,\"cnt\":1}]},{\"type\":1,\"area\":0,\"rank\":0,\"prob\":1000,\"items\":[{\"weight\":1,\"item_type\":2,\"item_id\":0,\"cnt\":50}]}]");
			File.WriteAllText(stage, json.ToJsonString());
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string log = server.RunGame(null, BattleTests.Script(BattleTests.ToQuest, new[] { "waitview result" }), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Assert.DoesNotContain("[Exception]", log);
				// The evolution item the server drew for the enemy at /quest/start (kept with the play) is the one counted in the finish;
				// the coin box was opened (its coins counted in the wave's security log).
				JsonNode user = JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject().Single().Value;
				JsonNode drawn = user["plays"].AsObject().Single().Value["drops"][0];
				Assert.Equal("e1000010101_1", (string)drawn["guid"]);
				long itemId = (long)drawn["boxes"][0]["item"]["item_id"];
				BattleTests.Seen(server.Log, "POST /quest/finish {", "\"status\":10", "\"drop_items\":[{\"item_id\":" + itemId + ",\"item_type\":6,\"cnt\":1},{\"item_id\":0,\"item_type\":2,\"cnt\":50}]",
					"\"num_coin\":50");
				// The server gave the dropped item to the player (a new player has one 60000101).
				Assert.Equal(itemId == 60000101 ? 2 : 1, (int)user["user"]["items"].AsArray().Single(i => (long)i["item_id"] == itemId)["cnt"]);
			}
		}
	}
}

// Drops: an enemy's and the boss's drops in battle, drawn by the server at /quest/start, let out of their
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
		public void DropsCountedInFinishAndOpenedInResult()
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

		[Fact]
		public void GimmickBrokenForItsDropAndLauncherShootsParty()
		{
			// A player who cleared 10000101 plays 10000102 (now the list's first) on the stock map 1000010201: its gimmick 41000101
			// carries a power-up item, the launcher 42000101 shoots at the party. In the data copy the map's enemy is taken out and
			// the boss hits for at most a point or two (atk 0), so the party's lost life is the launcher's shots (about 100 each).
			using( ServerProcess server = new ServerProcess("--data", "\"" + LauncherData() + "\"") )
			{
				string log = server.RunGame(null, BattleTests.Script(BattleTests.ToQuest, new[] { "waitview result" }), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Assert.DoesNotContain("[Exception]", log);
				// The gimmick's box the server drew at /quest/start was let out and counted in the finish, and given.
				JsonNode state = JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject().Single().Value;
				Assert.Equal("g1000010201_1", (string)state["plays"].AsObject().Single().Value["drops"].AsArray().Single()["guid"]);
				BattleTests.Seen(server.Log, "POST /quest/prepare {\"quest_id\":10000102", "POST /quest/finish {", "\"status\":10",
					"\"drop_items\":[{\"item_id\":50000101,\"item_type\":5,\"cnt\":1}]", "\"map_id\":1000010201");
				Assert.Equal(4, (int)state["user"]["items"].AsArray().Single(i => (long)i["item_id"] == 50000101)["cnt"]);
				// The party's life at the wave's start and at the clear (the finish's security log): the launcher's shots took from it.
				System.Text.RegularExpressions.Match wave = System.Text.RegularExpressions.Regex.Match(server.Log, "\"start_hp\":([\\d.]+),\"end_hp\":([\\d.]+)");
				Assert.True(wave.Success && double.Parse(wave.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)
					- double.Parse(wave.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) > 50, wave.Value);
			}
		}

		[Fact]
		public void PauseWindowHoldsLauncherShot()
		{
			// The launcher's quest above played at once on two servers: straight through, and with the pause window opened 3.3 s
			// after the auto button, while the launcher's first shot flies (it leaves at about 3.1 s and lands at about 3.6 s),
			// for 3 s. The shot waits under the pause with the party, so it lands as it would have: the wave's life and damage
			// in both finishes are the same.
			string data = LauncherData();
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			using( ServerProcess pausing = new ServerProcess("--data", "\"" + data + "\"") )
			{
				var straight = server.RunGameAsync(null, null, BattleTests.Script(BattleTests.ToQuest, new[] { "waitview result" }), "--timeout", "60");
				var paused = pausing.RunGameAsync(null, null, BattleTests.Script(BattleTests.ToQuest, new[]
				{
					"wait 3.3", "click Pause", "waitview pause", "wait 3", "click PResume", "waitview result",
				}), "--timeout", "60");
				Assert.True(straight.Result.Contains("\nexit 0"), straight.Result);
				Assert.True(paused.Result.Contains("\nexit 0"), paused.Result);
				BattleTests.Seen(paused.Result, "[View] pause (appGameWindowView) main");
				System.Text.RegularExpressions.Regex wave = new System.Text.RegularExpressions.Regex("\"start_hp\".*?\"cheat_cnt\":\\d+");
				Assert.True(wave.IsMatch(server.Log), server.Log);
				Assert.Equal(wave.Match(server.Log).Value, wave.Match(pausing.Log).Value);
			}
		}

		// A player who cleared 10000101, so 10000102 is the list's first; its map's enemy taken out and the boss's atk 0.
		static string LauncherData()
		{
			string data = ServerRulesTests.Data("server/new_user.json", u => u["quest_groups"] = JsonNode.Parse("[{\"stage_id\":10000100,\"clear_flags\":1,\"best_clear_times\":[]}]"));
			ServerRulesTests.Data("stages/10000100.json", st => st["stage_blocks"].AsArray().Single(b => (string)b["id"] == "1000010201_1")["enemy"] = new JsonArray(), data);
			ServerRulesTests.Data("masters/bosses.json", b => { foreach( JsonNode lv in b.AsArray().SelectMany(c => c["levels"].AsArray()) ) lv["atk"] = 0; }, data);
			return data;
		}
	}
}

// Rules of the game server stand-in's answers that the jobs rest on: sessions, quest start, continue and finish,
// a guest's start, unit combine and the matching list; each posted to the server as the game posts it, as two players at once
// where it matters.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	public class ServerRulesTests
	{
		// A POST as the game makes it: a JSON body, the session (if any) in X-Session; the answer parsed.
		static JsonNode Post(ServerProcess server, string path, string body = "{}", string session = null)
		{
			using( HttpClient http = new HttpClient() )
			{
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, server.Url + path) { Content = new StringContent(body, Encoding.UTF8) };
				if( session != null ) req.Headers.Add("X-Session", session);
				HttpResponseMessage res = http.Send(req);
				res.EnsureSuccessStatusCode();
				return JsonNode.Parse(res.Content.ReadAsStringAsync().Result);
			}
		}

		// A new player: signup, then login; its session.
		static string Player(ServerProcess server, string uuid)
		{
			Post(server, "/user/signup", "{\"uuid\":\"" + uuid + "\",\"name\":\"" + uuid + "\"}");
			return (string)Post(server, "/user/login", "{\"uuid\":\"" + uuid + "\",\"device_token\":\"d\"}")["session_id"];
		}

		// /quest/prepare then /quest/start (extra fields added to the start's body, is_host true unless given); the start's answer.
		static JsonNode Start(ServerProcess server, string session, long questId, string extra = "")
		{
			long id = (long)Post(server, "/quest/prepare", "{\"quest_id\":" + questId + "}", session)["user_quest_id"];
			if( !extra.Contains("is_host") ) extra += ",\"is_host\":true";
			return Post(server, "/quest/start", "{\"user_quest_id\":" + id + ",\"quest_id\":" + questId + ",\"weather_type\":0" + extra + "}", session);
		}

		static int Result(JsonNode answer) { return (int)answer["result"]; }

		// A data copy with an edit of one of its JSON files (path under data/).
		internal static string Data(string file, Action<JsonNode> edit, string data = null)
		{
			data ??= ServerProcess.DataWithUnits();
			string path = Path.Combine(data, file);
			JsonNode json = JsonNode.Parse(File.ReadAllText(path));
			edit(json);
			File.WriteAllText(path, json.ToJsonString());
			return data;
		}

		static JsonNode Quest(JsonNode stages, long questId)
		{
			return stages.AsArray().SelectMany(s => s["quests"].AsArray()).Single(q => (long)q["quest_id"] == questId);
		}

		[Fact]
		public void Sessions_a_request_is_served_as_its_session_and_without_one_answers_no_session()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string first = Player(server, "rules-first"), second = Player(server, "rules-second");
				// The first player (not the last who logged in) acts as itself; without a session nobody is served.
				Assert.Equal("rules-first", (string)Post(server, "/user/get", "{}", first)["user"]["name"]);
				Assert.Equal(10006, Result(Post(server, "/user/get")));
				Assert.Equal(10006, Result(Post(server, "/quest/prepare", "{\"quest_id\":10000101}")));
				Assert.Equal("rules-second", (string)Post(server, "/user/get", "{}", second)["user"]["name"]);
			}
		}

		[Fact]
		public void QuestStart_spends_an_auto_play_and_refuses_stamina_the_user_does_not_have()
		{
			string data = Data("server/new_user.json", u => u["user"]["auto_play_count"] = 1);
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				// 10000102 costs 10 stamina of a new player's 21: an auto play (the one left), a play, then too little.
				string s = Player(server, "rules-stamina");
				JsonNode auto = Start(server, s, 10000102, ",\"auto_play\":true");
				Assert.Equal(10000, Result(auto));
				Assert.Equal(0, (int)auto["user"]["auto_play_count"]);
				Assert.Equal(10009, Result(Start(server, s, 10000102, ",\"auto_play\":true")));
				Assert.Equal(10000, Result(Start(server, s, 10000102)));
				JsonNode refused = Start(server, s, 10000102);
				Assert.Equal(40001, Result(refused));
				Assert.Equal((long)auto["user"]["stamina_recover_at"] + 3000, (long)refused["user"]["stamina_recover_at"]);
			}
		}

		[Fact]
		public void QuestFinish_gives_the_drawn_drops_only_and_ranks_the_clear_time()
		{
			// The normal quest's enemy always drops one evolution item; the quest's speed-clear times are S 60 and A 90.
			string data = Data("stages/10000100.json", st =>
			{
				foreach( JsonNode enemy in st["stage_blocks"].AsArray().SelectMany(b => b["enemy"].AsArray()) )
					enemy["boxes"] = JsonNode.Parse("[{\"type\":1,\"area\":0,\"rank\":0,\"prob\":1000,\"items\":[{\"weight\":1,\"item_type\":6,\"item_id\":60000102,\"cnt\":1}]}]");
			});
			Data("masters/stages.json", st => { JsonObject q = Quest(st, 10000101).AsObject(); q.Remove("spdbase"); q["spdbaseS"] = 60; q["spdbaseA"] = 90; }, data);
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string s = Player(server, "rules-finish");
				int[] ranks = new[] { 50, 80, 200 }.Select(time =>
				{
					JsonNode start = Start(server, s, 10000101);
					Assert.Equal(60000102, (long)start["drops"][0]["boxes"][0]["item"]["item_id"]);
					// The drawn item, and one more the client claims.
					JsonNode finish = Post(server, "/quest/finish", "{\"user_quest_id\":" + start["user_quest_id"] + ",\"status\":10,\"clear_time\":" + time
						+ ",\"drop_items\":[{\"item_id\":60000102,\"item_type\":6,\"cnt\":1},{\"item_id\":60000101,\"item_type\":6,\"cnt\":5}]}", s);
					Assert.Equal(10000, Result(finish));
					Assert.Equal(60000102, (long)finish["got_bonuses"]["drop"].AsArray().Single()["item_id"]);
					return (int)finish["speed_clear_rank"];
				}).ToArray();
				Assert.Equal(new[] { 2, 1, 0 }, ranks);
				JsonArray items = Post(server, "/user/get", "{}", s)["user"]["items"].AsArray();
				Assert.Equal(3, (int)items.Single(i => (long)i["item_id"] == 60000102)["cnt"]);
				Assert.Equal(4, (int)items.Single(i => (long)i["item_id"] == 60000101)["cnt"]);
			}
		}

		[Fact]
		public void Guest_takes_the_hosts_map_and_the_room_gets_the_contribution_bonus_of_its_rank()
		{
			// The tutorial quest (no stamina) with twenty maps.
			string data = Data("masters/stages.json", st =>
			{
				JsonArray maps = new JsonArray();
				for( int i = 0; i < 20; i++ ) maps.Add(new JsonObject { ["weight"] = 1, ["map_id"] = 610001011 + i * 10 });
				Quest(st, 61000101)["maps"] = maps;
			});
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string host = Player(server, "rules-host"), guest = Player(server, "rules-guest");
				long hostId = (long)Post(server, "/user/get", "{}", host)["user"]["id"], guestId = (long)Post(server, "/user/get", "{}", guest)["user"]["id"];
				JsonNode hostStart = null, guestStart = null;
				for( int room = 0; room < 2; room++ )
				{
					hostStart = Start(server, host, 61000101);
					guestStart = Start(server, guest, 61000101, ",\"is_host\":false,\"host_user_quest_id\":" + hostStart["user_quest_id"]);
					Assert.Equal((long)hostStart["map_id"], (long)guestStart["map_id"]);
				}
				// Both finish the last room: the host first (rank 1), the guest second; one who names a stranger as its partner gets none.
				string users = ",\"finish_users\":[" + hostId + "," + guestId + "]";
				JsonNode hostFinish = Post(server, "/quest/finish", "{\"user_quest_id\":" + hostStart["user_quest_id"] + ",\"status\":10,\"contribute_rank\":1" + users + "}", host);
				JsonNode guestFinish = Post(server, "/quest/finish", "{\"user_quest_id\":" + guestStart["user_quest_id"] + ",\"status\":10,\"contribute_rank\":2" + users + "}", guest);
				Assert.Equal(300, (int)hostFinish["got_bonuses"]["contribute"].AsArray().Single()["cnt"]);
				Assert.Equal(200, (int)guestFinish["got_bonuses"]["contribute"].AsArray().Single()["cnt"]);
				Assert.Equal((long)hostFinish["user"]["coin"] - 300 + 200, (long)guestFinish["user"]["coin"]);
				JsonNode alone = Start(server, host, 61000101);
				JsonNode aloneFinish = Post(server, "/quest/finish", "{\"user_quest_id\":" + alone["user_quest_id"] + ",\"status\":10,\"contribute_rank\":1,\"finish_users\":[" + hostId + ",999]}", host);
				Assert.Empty(aloneFinish["got_bonuses"]["contribute"].AsArray());
			}
		}

		[Fact]
		public void QuestContinue_is_free_only_when_the_start_answered_a_free_continue()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string s = Player(server, "rules-continue");
				JsonNode start = Start(server, s, 10000101);
				Assert.False((bool)start["free_continue"]);
				JsonNode free = Post(server, "/quest/continue", "{\"user_quest_id\":" + start["user_quest_id"] + ",\"continue_cnt\":1,\"use_free_continue\":true}", s);
				Assert.Equal(10011, Result(free));
				Assert.Equal((long)start["user"]["free_money"], (long)free["user"]["free_money"]);
			}
		}

		[Fact]
		public void CharCombine_draws_a_great_success_at_the_datas_rate()
		{
			string data = Data("server/rules.json", r => r["great_success_prob"] = 1000);
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string s = Player(server, "rules-combine");
				JsonArray chars = Post(server, "/char/list", "{}", s)["user_chars"].AsArray();
				JsonNode res = Post(server, "/char/combine", "{\"user_char_id\":" + chars[1]["id"] + ",\"material_user_char_ids\":[" + chars[2]["id"] + "],\"buildup_items\":[]}", s);
				Assert.Equal(10000, Result(res));
				Assert.Equal(1, (int)res["great_success"]);
			}
		}

		[Fact]
		public void MatchingList_puts_rooms_beyond_the_near_distance_in_the_far_list()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// Two hosts about 100 m and 10 km from the guest.
				foreach( (string uuid, string lat) in new[] { ("rules-near", "35.0009"), ("rules-far", "35.09") } )
					Post(server, "/matching/register", "{\"latitude\":" + lat + ",\"longitude\":139.0,\"hostname\":\"127.0.0.1:4530\",\"room_id\":\"" + uuid + "\",\"passcode\":\"\",\"quest_id\":10000101,\"user_char_id\":0,\"team_luck_user_char_id\":0}", Player(server, uuid));
				JsonNode list = Post(server, "/matching/list", "{\"latitude\":35.0,\"longitude\":139.0,\"passcode\":\"\"}", Player(server, "rules-guest"));
				Assert.Equal("rules-near", (string)list["matching_hosts"].AsArray().Single()["room_id"]);
				Assert.Equal("rules-far", (string)list["far_matching_hosts"].AsArray().Single()["room_id"]);
			}
		}

		[Fact]
		public void CharCombine_charges_the_games_cost_and_refuses_a_shortage_or_a_bad_material_changing_nothing()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// A new player's 10000 coins: three power-up items on a unit of luck 10 cost 10300, on the level-10 one less.
				string s = Player(server, "rules-combine-cost");
				JsonArray chars = Post(server, "/char/list", "{}", s)["user_chars"].AsArray();
				JsonNode lucky = chars.First(c => (int)c["luck"] == 10), top = chars.First(c => (int)c["level"] == 10);
				string items = ",\"material_user_char_ids\":[],\"buildup_items\":[{\"item_id\":50000101,\"cnt\":3}]}";
				Assert.Equal(40000, Result(Post(server, "/char/combine", "{\"user_char_id\":" + lucky["id"] + items, s)));
				// Refused too, the items kept: the leader (the first unit) as material, and more items than had in two entries.
				foreach( string bad in new[] { "[" + chars[0]["id"] + "],\"buildup_items\":[{\"item_id\":50000101,\"cnt\":1}]}", "[],\"buildup_items\":[{\"item_id\":50000101,\"cnt\":2},{\"item_id\":50000101,\"cnt\":2}]}" } )
					Assert.Equal(10009, Result(Post(server, "/char/combine", "{\"user_char_id\":" + top["id"] + ",\"material_user_char_ids\":" + bad, s)));
				JsonNode user = Post(server, "/user/get", "{}", s)["user"];
				Assert.Equal(10000, (int)user["coin"]);
				Assert.Equal(3, (int)user["items"].AsArray().Single(i => (long)i["item_id"] == 50000101)["cnt"]);
				JsonNode res = Post(server, "/char/combine", "{\"user_char_id\":" + top["id"] + items, s);
				appNetworkElement.DataChara game = new appNetworkElement.DataChara { level = (int)top["level"], luck = (int)top["luck"] };
				Assert.Equal(10000 - appUIUtil.GetCompCost(game, new[] { new appNetworkElement.DataSendBuildupItem(50000101, 3) }), (int)res["user"]["coin"]);
			}
		}

		[Fact]
		public void MailSetStatuses_leaves_a_deleted_mail_deleted_on_receive()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// The welcome mail deleted, then sent again in a receive-all.
				string s = Player(server, "rules-mail");
				string ids = "\"user_mail_ids\":[" + Post(server, "/mail/list", "{\"offset\":0}", s)["user_mails"][0]["id"] + "]";
				Post(server, "/mail/set_statuses", "{\"status\":2," + ids + "}", s);
				Assert.Equal(2, (int)Post(server, "/mail/set_statuses", "{\"status\":1," + ids + "}", s)["user_mails"][0]["status"]);
			}
		}

		[Fact]
		public void QuestStart_takes_the_stages_ticket_at_a_plays_first_start_and_refuses_without_one()
		{
			string data = Data("server/new_user.json", u => u["user"]["items"].AsArray().Single(i => (long)i["item_id"] == 70000201)["cnt"] = 1);
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				// The ticket quest 40000101 (ticket 70000201): the one ticket is taken, not again at the same play's next start;
				// a new play is refused as a stamina shortage is, and spends no stamina.
				string s = Player(server, "rules-ticket");
				JsonNode start = Start(server, s, 40000101);
				Assert.Equal(0, (int)start["user"]["items"].AsArray().Single(i => (long)i["item_id"] == 70000201)["cnt"]);
				Assert.Equal(10000, Result(Post(server, "/quest/start", "{\"user_quest_id\":" + start["user_quest_id"] + ",\"quest_id\":40000101,\"is_host\":true}", s)));
				JsonNode refused = Start(server, s, 40000101);
				Assert.Equal(40001, Result(refused));
				Assert.Equal((long)start["user"]["stamina_recover_at"], (long)refused["user"]["stamina_recover_at"]);
			}
		}

		[Fact]
		public void QuestFinish_gives_a_sent_drop_by_the_drawn_one_of_its_count()
		{
			// The normal quest's enemy always drops 40 coins, its boss 175; only the boss's box was picked up (sent twice).
			string data = Data("stages/10000100.json", st =>
			{
				string box = "[{\"type\":1,\"area\":0,\"rank\":0,\"prob\":1000,\"items\":[{\"weight\":1,\"item_type\":2,\"item_id\":0,\"cnt\":";
				foreach( JsonNode block in st["stage_blocks"].AsArray() )
				{
					foreach( JsonNode enemy in block["enemy"].AsArray() ) enemy["boxes"] = JsonNode.Parse(box + "40}]}]");
					foreach( JsonNode boss in block["boss"].AsArray() ) boss["boxes"] = JsonNode.Parse(box + "175}]}]");
				}
			});
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string s = Player(server, "rules-drop-count");
				JsonNode start = Start(server, s, 10000101);
				JsonNode finish = Post(server, "/quest/finish", "{\"user_quest_id\":" + start["user_quest_id"] + ",\"status\":10,\"drop_items\":["
					+ "{\"item_id\":0,\"item_type\":2,\"cnt\":175},{\"item_id\":0,\"item_type\":2,\"cnt\":175}]}", s);
				Assert.Equal(175, (int)finish["got_bonuses"]["drop"].AsArray().Single()["cnt"]);
				Assert.Equal((long)start["user"]["coin"] + 175, (long)finish["user"]["coin"]);
			}
		}

		[Fact]
		public void AchievementList_records_a_mission_once_its_count_is_reached_and_its_reward_is_given_once()
		{
			// A mission for two clears of 10000101, 100 coins.
			string data = Data("masters/achievements.json", a => a.AsArray().Add(JsonNode.Parse("{\"id\":2003,\"message_id\":2003,\"cond_type\":1,\"is_mission\":true,"
				+ "\"message_key\":\"Mission2002\",\"cond_values\":[10000101,2],\"rewards\":[{\"item_type\":2,\"item_id\":0,\"cnt\":100}],\"enabled\":true}")));
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string s = Player(server, "rules-mission");
				JsonArray[] lists = Enumerable.Range(0, 2).Select(_ =>
				{
					Post(server, "/quest/finish", "{\"user_quest_id\":" + Start(server, s, 10000101)["user_quest_id"] + ",\"status\":10}", s);
					return Post(server, "/achievement/list", "{}", s)["user_achievements"].AsArray();
				}).ToArray();
				// Nothing after one clear (nor for the stock mission of seven logins); achieved after the second.
				Assert.Empty(lists[0]);
				JsonNode achieved = lists[1].Single();
				Assert.Equal((2003, 0), ((int)achieved["achievement_id"], (int)achieved["state"]));
				long coin = (long)Post(server, "/user/get", "{}", s)["user"]["coin"];
				long[] coins = Enumerable.Range(0, 2).Select(_ => (long)Post(server, "/achievement/receive", "{\"user_achievement_id\":" + achieved["id"] + "}", s)["user"]["coin"]).ToArray();
				Assert.Equal(new[] { coin + 100, coin + 100 }, coins);
			}
		}

		[Fact]
		public void MigrationCheck_answers_failure_to_a_second_device_of_a_migrated_token()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// Two devices signed up, then each executes the old app's listed token; each checks after its execute.
				int[] statuses = new[] { "rules-mig-a", "rules-mig-b" }.Select(uuid =>
				{
					Player(server, uuid);
					Post(server, "/migration/execute", "{\"uuid\":\"" + uuid + "\",\"token\":\"old-app-account-0001\"}");
					return (int)Post(server, "/migration/check", "{\"token\":\"old-app-account-0001\"}")["status"];
				}).ToArray();
				Assert.Equal(new[] { 1, 2 }, statuses);
			}
		}
	}
}

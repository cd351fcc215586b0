// Battle: a quest played from the program's start with the runner and a script against the
// server stand-in; checks what the game logged and what the server received.
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class BattleTests
	{
		// First start to home (terms, title, name entry, tutorial skipped, news, the invite and start-gift windows),
		// then the normal quest 10000101 solo: the deck select's four slots filled from the eight units the data
		// copy gives a new player, the confirm (no in-game tutorial window: the skip cleared the tutorial quest), then
		// auto mode.
		internal static readonly string[] ToQuest = QuestScript();

		static string[] QuestScript()
		{
			System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>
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
				"click btn_quest", "waitview questTutorial", "click SingleButton/SingleButton",
				"waitview questTop", "click Btn_Normal",
				"waitview questList", "wait 1", "click Btn_Stage02", "wait 2", "click Btn_Quest01",
				"waitview questMode", "click Btn_Solo",
				"waitview deckSelect", "wait 1", "click LuckTutorial_Btn", "wait 1",
				"click Team02/btn_FriendRental", "wait 1", "waitview deckSelect",
			};
			for( int i = 1; i <= 4; i++ )
			{
				lines.AddRange(new[] { "click Team02/Root0" + i + "/btn_deck" + i, "wait 1", "waitview unitList", "click Btn_Chara00" + i, "wait 1", "waitview deckSelect" });
			}
			lines.AddRange(new[]
			{
				"click Btn_Start", "waitview questConfirm", "click Panel_QuestConfirm(Clone)/Btn_OK",
				"waitscene game", "waitview gameMain", "click AutoBtn",
			});
			return lines.ToArray();
		}

		// The result steps: score, rewards, then home.
		static readonly string[] ThroughResult =
		{
			"waitview result", "wait 2", "click Btn_ScoreBg", "wait 1", "click Btn_RewardDetailNext",
		};

		internal static ServerProcess Server()
		{
			return new ServerProcess("--data", "\"" + ServerProcess.DataWithUnits() + "\"");
		}

		internal static void Seen(string log, params string[] parts)
		{
			foreach( string p in parts ) Assert.True(log.Contains(p), "not seen: " + p + "\n" + log);
		}

		internal static string[] Script(params string[][] parts)
		{
			return parts.SelectMany(p => p).ToArray();
		}

		[Fact]
		public void BattleInAutoMode()
		{
			using( ServerProcess server = Server() )
			{
				// Two flicks up on the way: the party jumps and attacks in the air (the bomb is not charged yet).
				string log = server.RunGame(null, Script(ToQuest, new[] { "wait 1", "flick 568 200 568 500", "wait 1", "flick 568 200 568 500", "waitview result" }), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Assert.DoesNotContain("攻撃モーションが存在しません", log);
				Seen(log, "POST " + server.Url + "/quest/prepare", "POST " + server.Url + "/quest/start",
					"[View] gameMain (appGameMainView) main", "[View] gameMain (appGameMainView) gameclear",
					"POST " + server.Url + "/quest/finish");
				// The enemy and the boss were beaten (both counted in the wave's kills) and the clear was reported.
				Seen(server.Log, "POST /quest/finish {", "\"status\":10", "\"kill_enemy_num\":2");
				// The wave's security log: the party's life at the clear, the biggest hit by a unit and the smallest by an enemy.
				System.Text.RegularExpressions.Match wave = System.Text.RegularExpressions.Regex.Match(server.Log,
					"\"start_hp\":([\\d.]+),\"end_hp\":([\\d.]+),\"tota_recover_hp\":\\d+,\"max_damage\":([\\d.]+),\"min_damage\":([\\d.]+)");
				Assert.True(wave.Success, server.Log);
				double[] v = Enumerable.Range(1, 4).Select(i => double.Parse(wave.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				Assert.True(v[1] > 0 && v[1] <= v[0] && v[2] > 0 && v[3] < 100000000, wave.Value);
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		// The tutorial quest cleared in a data copy: the pause window's quit is on, a death costs a revive,
		// and neither the tutorial skip nor the in-game tutorial window shows.
		internal static string TutorialCleared(string data)
		{
			string newUser = Path.Combine(data, "server", "new_user.json");
			System.Text.Json.Nodes.JsonObject json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(newUser)).AsObject();
			json["quest_groups"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"stage_id\":61000100,\"clear_flags\":1,\"best_clear_times\":[]}]");
			File.WriteAllText(newUser, json.ToJsonString());
			return data;
		}

		// A data copy for a player who cleared the tutorial quest, with the boss of 10000101 set to these stats
		// (mov 0: it stays where it stands, so the party meets it at the area's end).
		internal static string BossData(int life, int atk, double? mov)
		{
			string data = TutorialCleared(ServerProcess.DataWithUnits());
			string bosses = Path.Combine(data, "masters", "bosses.json");
			System.Text.Json.Nodes.JsonNode list = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(bosses));
			foreach( System.Text.Json.Nodes.JsonNode c in list.AsArray().SelectMany(c => c["levels"].AsArray()) )
			{
				c["life"] = life;
				c["atk"] = atk;
				if( mov.HasValue ) c["mov"] = mov.Value;
			}
			File.WriteAllText(bosses, list.ToJsonString());
			return data;
		}

		// ToQuest for that player, to the battle's start (not in auto mode).
		internal static string[] ToBattleTutorialCleared()
		{
			System.Collections.Generic.List<string> lines = ToQuest.Take(ToQuest.Length - 2).ToList();
			lines.RemoveRange(lines.IndexOf("waitview tutorialskip"), 3);
			lines.Add("waitview gameMain");
			return lines.ToArray();
		}

		[Fact]
		public void RetireFromPause()
		{
			using( ServerProcess server = Server() )
			{
				// A new player who skipped the tutorial, in the same session (no auto mode): the pause button, the pause window's
				// quit, the retire confirm's yes.
				string log = server.RunGame(null, Script(ToQuest.Take(ToQuest.Length - 1).ToArray(), new[]
				{
					"wait 1", "click Pause", "waitview pause", "wait 0.5", "click PQuit",
					"waitview checkRetire", "click DoubleButtons/DoubleButtonLeft",
					// The tips shown after the finish, closed, then home.
					"wait 3", "click btn_close", "waitscene home", "waitview homeMain",
				}), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] pause (appGameWindowView) main", "[View] checkRetire (appCommonWindowView) main",
					"[View] gameMain (appGameMainView) gameover", "[View] homeMain (appHomeMainView) main");
				// A retire from the pause window ends the quest as lost (the retire status 12 is the back-home path).
				Seen(server.Log, "POST /quest/finish {", "\"status\":11", "\"continue_cnt\":0");
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		[Fact]
		public void ResultBackHome()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// The quest is the tutorial quest 61000101, the first of the Normal list; on the stock data the deck's first unit
				// is one of a new player's 11302101 of luck 10, so the clear gives the luck bonus.
				string[] toTutorialQuest = ToQuest.Select(l => l == "click Btn_Stage02" ? "click Btn_Stage01" : l == "click Btn_Chara001" ? "click Btn_Chara007" : l).ToArray();
				string log = server.RunGame(null, Script(toTutorialQuest, ThroughResult, new[] { "waitscene home" }), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(server.Log, "POST /quest/prepare {\"quest_id\":61000101", "\"status\":10", "\"map_id\":610001011");
				// The luck bonus's box (one crystal shard for the party's luck 13) came out and was opened.
				Assert.Matches("POST /quest/finish .*\"luck\":10.*\"num_crystalshard\":1", server.Log);
				Seen(log, "[View] result (appGameResultWindowView) score", "[View] result (appGameResultWindowView) rewardDetail",
					"[View] result (appGameResultWindowView) end");
				// Back home after the result: the home scene is set up a second time.
				int results = log.IndexOf("[View] result (appGameResultWindowView) end");
				Assert.Contains("[Scene] appHomeScene setup", log.Substring(results));
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		// A new player who may run auto-laps on 10000101: the crown ability AUTO_LAPS, auto-plays left and an S-rank
		// clear time on that quest; the quest costs 10 stamina (of 21), so the third lap needs an orb.
		static ServerProcess AutoLapServer()
		{
			string data = ServerProcess.DataWithUnits();
			string newUser = Path.Combine(data, "server", "new_user.json");
			System.Text.Json.Nodes.JsonObject json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(newUser)).AsObject();
			json["user"]["auto_play_count"] = 3;
			json["crown_abilities"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"ability_type\":1,\"ability_value\":1}]");
			json["quest_groups"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"stage_id\":10000100,\"clear_flags\":0,\"best_clear_times\":[{\"quest_id\":10000101,\"type\":0,\"clear_time\":30,\"speed_clear_rank\":0}]}]");
			File.WriteAllText(newUser, json.ToJsonString());
			string stages = Path.Combine(data, "masters", "stages.json");
			System.Text.Json.Nodes.JsonNode stageList = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(stages));
			foreach( System.Text.Json.Nodes.JsonNode q in stageList.AsArray().SelectMany(st => st["quests"].AsArray()) )
			{
				if( (long)q["quest_id"] == 10000101 ) q["stmn"] = 10;
			}
			File.WriteAllText(stages, stageList.ToJsonString());
			return new ServerProcess("--data", "\"" + data + "\"");
		}

		[Fact]
		public void AutoLaps()
		{
			// Each lap plays in auto mode (the three take about 130 s of game time).
			System.Collections.Generic.List<string> lines = ToAutoLaps();
			lines.AddRange(new[]
			{
				// The end of the laps, then home.
				"press End/Success/Btn_Home down", "wait 1", "press End/Success/Btn_Home up",
				"waitscene home", "waitview homeMain",
			});
			using( ServerProcess server = AutoLapServer() )
			{
				string log = server.RunGame(null, lines.ToArray(), "--timeout", "150");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] lapSetting (appHomeQuestLapSettingView) confirmMain", "[View] roundPlayResult (appGameRoundPlayResultView) continue",
					"GET " + server.Url + "/user/get", "[View] roundPlayResult (appGameRoundPlayResultView) end");
				// Three auto-play laps started and cleared: the second after /user/get, the third after /money/use.
				Assert.Equal(3, server.Log.Split("\"auto_play\":true").Length - 1);
				Assert.Equal(3, server.Log.Split("POST /quest/finish {").Length - 1);
				Seen(server.Log, "GET /user/get", "POST /money/use {\"shop_item_id\":");
				Assert.True(log.IndexOf("GET " + server.Url + "/user/get") < log.IndexOf("POST " + server.Url + "/money/use"), log);
				int end = log.IndexOf("[View] roundPlayResult (appGameRoundPlayResultView) end");
				Assert.Contains("[Scene] appHomeScene setup", log.Substring(end));
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		[Fact]
		public void ResumeSuspendedQuest()
		{
			using( ServerProcess server = Server() )
			{
				// The app leaves for another app in the middle of the battle and is then ended.
				string persist = Path.Combine(server.Folder, "persist");
				string first = server.RunGame(persist, Script(ToQuest, new[] { "wait 6", "pause", "wait 1" }), "--timeout", "60");
				Assert.True(first.Contains("\nexit 0"), first);

				// The next start resumes it from the title: /quest/resume, the resume window, the game without a new
				// prepare, then the clear (the auto mode comes back with the battle).
				string log = server.RunGame(persist, new[]
				{
					"waitview titleMain",
					"click TapLabel",
					"waitview titleResume",
					"wait 0.5",
					"click Btn_Yes",
					"waitscene game",
					"waitview gameMain",
					"waitview result",
				}, "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "POST " + server.Url + "/quest/resume", "[View] titleResume (appTitleWindowView) main",
					"[View] gameMain (appGameMainView) gameclear", "POST " + server.Url + "/quest/finish");
				Assert.DoesNotContain("POST " + server.Url + "/quest/prepare", log);
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		[Fact]
		public void DeclinedResumeNotOfferedAgain()
		{
			using( ServerProcess server = Server() )
			{
				// A quest suspended as in ResumeSuspendedQuest; the next start declines the resume offer and is ended before home.
				string persist = Path.Combine(server.Folder, "persist");
				string first = server.RunGame(persist, Script(ToQuest, new[] { "wait 6", "pause", "wait 1" }), "--timeout", "60");
				Assert.True(first.Contains("\nexit 0"), first);
				string declined = server.RunGame(persist, new[] { "waitview titleMain", "click TapLabel", "waitview titleResume", "wait 0.5", "click Btn_No", "wait 1" }, "--timeout", "60");
				Assert.True(declined.Contains("\nexit 0"), declined);

				// The start after it goes on to the news without asking the server to resume.
				string log = server.RunGame(persist, new[] { "waitview titleMain", "click TapLabel", "waitview info" }, "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Assert.DoesNotContain("/quest/resume", log);
				Assert.DoesNotContain("[Exception]", declined + log);
			}
		}

		[Fact]
		public void HardQuest_AfterTheHardIntroReachesTheBattle()
		{
			// A data copy whose new player is at the hard mode's rank (30) with the normal stage cleared.
			string data = ServerRulesTests.Data("server/new_user.json", u =>
			{
				u["user"]["rank"] = 30;
				u["quest_groups"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"stage_id\":10000100,\"clear_flags\":3,\"best_clear_times\":[]}]");
			});
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				// the normal list (two stages) lends out the stage UIs 01 and 02; the hard list's pivot takes 03 from the pool
				string[] hard = { "click btn_quest", "waitview questTop", "click Btn_Normal", "waitview hardTutorial",
					"click DoubleButtons/DoubleButtonLeft", "waitview questList", "wait 1", "click StagePivot01/Btn_Stage03", "wait 2",
					"click Btn_Quest01", "waitview questMode" };
				string log = server.RunGame(null, Script(ToQuest.TakeWhile(l => l != "click btn_quest").ToArray(), hard,
					ToQuest.SkipWhile(l => l != "click Btn_Solo").TakeWhile(l => l != "click AutoBtn").ToArray()), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] hardTutorial (appCommonWindowView) main", "[View] gameMain (appGameMainView) start");
				Assert.Contains("\"quest_id\":30000101", server.Log);
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		[Fact]
		public void CancelAtTheConfirmThenStart()
		{
			using( ServerProcess server = Server() )
			{
				// The confirm's cancel brings the deck select back to its main state (its arrows' in tween ends), where its start opens the confirm again.
				string log = server.RunGame(null, Script(ToQuest.TakeWhile(l => l != "click Panel_QuestConfirm(Clone)/Btn_OK").ToArray(),
					new[] { "click Panel_QuestConfirm(Clone)/Btn_Cancel", "waitview deckSelect" },
					ToQuest.SkipWhile(l => l != "click Btn_Start").TakeWhile(l => l != "click AutoBtn").ToArray()), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] deckSelect (appHomeDeckSelectView) confirmClose", "POST " + server.Url + "/quest/start");
				Assert.DoesNotContain("[Exception]", log);
			}
		}

		// To the quest's mode select as ToQuest goes, then auto-laps: the deck filled, three laps and one orb set
		// (not waiting for stamina to recover), started; to the first lap's game scene.
		static System.Collections.Generic.List<string> ToAutoLaps()
		{
			System.Collections.Generic.List<string> lines = ToQuest.TakeWhile(l => l != "waitview questMode").ToList();
			lines.AddRange(new[]
			{
				"waitview autoLapTutorial", "click SingleButton/SingleButton",
				"waitview questMode", "wait 1", "click Btn_AutoLaps",
				"waitview deckSelect", "wait 1", "click LuckTutorial_Btn", "wait 2",
			});
			for( int i = 1; i <= 4; i++ )
			{
				lines.AddRange(new[] { "click Team02/Root0" + i + "/btn_deck" + i, "wait 1", "waitview unitList", "click Btn_Chara00" + i, "wait 1", "waitview deckSelect" });
			}
			lines.AddRange(new[]
			{
				"click Btn_LapSetting", "waitview lapSetting", "wait 1", "click ChallengeCount/Btn_PlaceUp", "wait 0.5",
				"click ChallengeCount/Btn_PlaceUp", "wait 0.5", "click OrbChargeCount/Btn_PlaceUp", "wait 0.5",
				"click ButtonConfirm", "wait 1", "click ButtonQuestStart",
				"waitscene game",
			});
			return lines;
		}

		[Fact]
		public void RetireConfirmCancelledThenCancelOrRetire()
		{
			// The pause window's retire, the confirm's cancel back to the pause window (its buttons bound a second
			// time), then its cancel: the lap goes on; the same again with a retire: lost, the laps' result, home.
			string[] backAndForth = { "waitview gameMain", "click Pause", "wait 1", "click Pause/Btn_Retire", "wait 1",
				"click Retire/Pause/Btn_Cancel", "wait 1" };
			System.Collections.Generic.List<string> lines = ToAutoLaps();
			lines.AddRange(backAndForth.Concat(new[] { "click Pause/Btn_Cancel", "wait 2" }).Concat(backAndForth)
				.Concat(new[] { "click Pause/Btn_Retire", "wait 1", "click Retire/Pause/Btn_Retire",
				"press End/Success/Btn_Home down", "wait 1", "press End/Success/Btn_Home up", "waitscene home", "waitview homeMain" }));
			using( ServerProcess server = AutoLapServer() )
			{
				string log = server.RunGame(null, lines.ToArray(), "--timeout", "60");
				Assert.True(log.Contains("\nexit 0"), log);
				Seen(log, "[View] gameMain (appGameMainView) gameover", "[View] roundPlayResult (appGameRoundPlayResultView) end");
				Assert.Equal(1, server.Log.Split("POST /quest/finish {").Length - 1);
				Seen(server.Log, "\"status\":11");
				Assert.DoesNotContain("[Exception]", log);
			}
		}
	}
}

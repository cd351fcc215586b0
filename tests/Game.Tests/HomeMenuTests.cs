// Home menu jobs: each runs from the program's start through the title to home, then
// through its screens with the runner's script against the server stand-in, and checks what the game
// logged and what the server received.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	public class HomeMenuTests
	{
		// From the first start to the home screen: terms, title, name entry, tutorial skipped, news,
		// the invitation prompt declined, the start present.
		static readonly string[] ToHome =
		{
			"waitview constract",
			"click Panel_Constract(Clone)/Agree",
			"waitview titleMain",
			"click TapLabel",
			"waitview playerMake",
			"type Input Tester",
			"click btn_Decide",
			"waitview tutorialskip",
			"wait 1",
			"click YesNo/Btn_Yes",
			"waitview info",
			"click btn_ok1",
			"waitscene home",
			"waitview invite",
			"click MakeFriend/btn_MakeNo",
			"wait 1",
			"click EnableLater/btn_LaterOk",
			"waitview startPresent",
			"wait 1",
			"click Banner/BnSingleButton",
			"waitview homeMain",
		};

		static string Run(ServerProcess server, params string[] job)
		{
			string log = server.RunGame(null, ToHome.Concat(job).ToArray(), "--timeout", "30");
			Assert.True(log.Contains("\nexit 0"), log);
			return log;
		}

		// The server answered the API with success (10000).
		static void Answered(ServerProcess server, params string[] apis)
		{
			string[] lines = server.Log.Split('\n');
			foreach( string api in apis )
				Assert.True(lines.Any(l => l.StartsWith("POST " + api + " ") && l.Contains("-> 10000")), "no answered " + api + "\n" + server.Log);
		}

		// A call to the server as another player (its session), as the game makes them.
		static string Post(ServerProcess server, string path, string session = null)
		{
			using( HttpClient http = new HttpClient() )
			{
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, server.Url + path) { Content = new StringContent("") };
				if( session != null ) req.Headers.Add("X-Session", session);
				HttpResponseMessage res = http.Send(req);
				res.EnsureSuccessStatusCode();
				return res.Content.ReadAsStringAsync().Result;
			}
		}

		static void Seen(string log, params string[] parts)
		{
			foreach( string p in parts ) Assert.True(log.Contains(p), "not seen: " + p + "\n" + log);
		}

		// The errors that missing home data (message texts, mission progress, atlas sprites) logs.
		static void NoDataErrors(string log)
		{
			foreach( string e in new[] { "ミッション進捗データがnullか空", "messageArray がnull", "MessageSet がnull", "該当するアトラスがない" } ) Assert.DoesNotContain(e, log);
		}

		// A copy of data/ with one server/ file changed.
		static string DataWith(string file, Action<JsonObject> change)
		{
			string data = ServerProcess.DataWithUnits();
			string path = Path.Combine(data, "server", file);
			JsonObject json = JsonNode.Parse(File.ReadAllText(path)).AsObject();
			change(json);
			File.WriteAllText(path, json.ToJsonString());
			return data;
		}

		// A new player signed up and logged in: its session.
		static string Login(ServerProcess server, string uuid)
		{
			Post(server, "/user/signup?uuid=" + uuid + "&name=" + uuid);
			return JsonNode.Parse(Post(server, "/user/login?uuid=" + uuid))["session_id"].ToString();
		}

		[Fact]
		public void Gacha()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string log = Run(server,
					"click Toggles/btn_gacha",
					"waitview gachaTop",
					"click GachaMain/Btn_Detail",
					"waitview gachaDetail",
					"click Panel_GachaDetail(Clone)/Btn_OK",
					"wait 1",
					"click Gacha_MONEY/Buttons/Btn01",
					"waitview gachaConfirm",
					"click SingleButton/SingleButton",
					"waitview gachaDirection",
					"drag Curtain/CurtainLeft -400 0",
					"waitview newUnit",
					"wait 1",
					"touch 100 100",
					"wait 3");
				// The single draw's one unit, got for the first time: the result hands over to the new-unit screen.
				Seen(log, "/gacha/play", "gachaDirection (appHomeGachaDirectionView) dropCrystals", "gachaResult (appHomeGachaResultView) singleDirectionWait",
					"newUnit (appNewUnitView) endWait");
				Assert.Contains("gachaTop (appGachaTopView) main", log.Substring(log.LastIndexOf("newUnit (appNewUnitView) endWait")));
				Answered(server, "/gacha/play");
				NoDataErrors(log);
			}
		}

		[Fact]
		public void Shop()
		{
			// Under 16 may spend 100 a month here: the 120 product is refused; over 20 is not limited.
			string data = DataWith("rules.json", r => r["money_limits"] = JsonNode.Parse("{\"1\":100}"));
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string log = Run(server,
					"click Toggles/btn_shop",
					"waitview shopTop",
					"click btn_recoverStm",
					"waitview recoverConfirm",
					"click DoubleButtons/DoubleButtonLeft",
					"waitview staminaMax",
					"click SingleButton/SingleButton",
					"wait 1",
					"click btn_extendBox",
					"waitview extendConfirm",
					"click DoubleButtons/DoubleButtonLeft",
					"waitview extendSuccess",
					"click SingleButton/SingleButton",
					"wait 1",
					"click btn_buyTicket",
					"waitview buyTicket",
					"click Panel_ShopTicketSelect(Clone)/Btn_Return",
					"waitview shopTop",
					"click btn_buyOrb",
					"waitview ageVeification",
					"click Btn_AgeLess16",
					"wait 1",
					"click Btn_Product01",
					"waitview moneyLimit",
					"click SingleButton/SingleButton",
					"wait 1",
					"click Btn_AgeOver20",
					"wait 1",
					"click Btn_Product01",
					"wait 1");
				Seen(log, "/money/use", "extendSuccess (appCommonWindowView) main", "buyTicket (appHomeShopTicketSelectView) main",
					"store > 1 products, remaining 100", "purchase > over the remaining amount 100", "purchase > orb_5 : UNPAID");
				Assert.DoesNotContain("purchase > orb_5", log.Substring(0, log.IndexOf("Btn_AgeOver20")));
				Answered(server, "/money/use", "/money/remaining_amount");
				Seen(server.Log, "/money/remaining_amount {\"age\":1}", "/money/remaining_amount {\"age\":3}");
				// The age is kept: the next start checks pending purchases at the title.
				log = server.RunGame(null, new[] { "waitview titleMain", "click TapLabel", "waitview info" }, "--timeout", "30");
				Seen(log, "checkpurchase (appTitleCheckPurchaseView) main", "\nexit 0");
			}
		}

		[Fact]
		public void MoneyRemaining_LessThisMonthsPurchases()
		{
			// A player who bought for 3000 this month and 4000 last month.
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			string state = Path.Combine(Directory.CreateTempSubdirectory("game-state-").FullName, "state.json");
			File.WriteAllText(state, "{\"users\":{\"buyer\":{\"uuid\":\"buyer\",\"user\":{\"id\":100001,\"rank\":1},\"purchases\":[{\"price\":3000,\"at\":" + now
				+ "},{\"price\":4000,\"at\":" + (now - 40 * 86400) + "}]}}}");
			using( ServerProcess server = new ServerProcess("--state", "\"" + state + "\"") )
			{
				string session = JsonNode.Parse(Post(server, "/user/login?uuid=buyer"))["session_id"].ToString();
				JsonNode minor = JsonNode.Parse(Post(server, "/money/remaining_amount?age=1", session));
				JsonNode adult = JsonNode.Parse(Post(server, "/money/remaining_amount?age=3", session));
				Assert.True((bool)minor["limited"]);
				Assert.Equal(2000, (int)minor["remaining"]);
				Assert.False((bool)adult["limited"]);
			}
		}

		[Fact]
		public async Task Friends()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// Other players: Other (friend code 300100001), whose invite link this device came by; Fan (100002),
				// who applies to the game's player (100004) once it has logged in; Third (300100003) to find and apply to.
				Directory.CreateDirectory(Path.Combine(server.Folder, "persist"));
				File.WriteAllText(Path.Combine(server.Folder, "persist", "invitation.txt"), "300100001");
				Post(server, "/user/signup?uuid=other-player&name=Other");
				Post(server, "/user/signup?uuid=fan&name=Fan");
				Post(server, "/user/signup?uuid=third&name=Third");
				Task apply = Task.Run(() =>
				{
					for( int i = 0; i < 1200 && !server.Log.Contains("(user 100004)"); i++ ) Thread.Sleep(50);
					Post(server, "/friend/apply?target_user_id=100004", JsonNode.Parse(Post(server, "/user/login?uuid=fan"))["session_id"].ToString());
				});
				string log = Run(server,
					// The invite link: away to the redirect and back, the inviter joined and befriended (the first friend:
					// no longer a beginner, who may not search).
					"click Toggles/btn_other",
					"waitview otherTop",
					"click btn_invite",
					"waitview invite",
					"click MakeFriend/btn_MakeYes",
					"wait 1",
					"pause",
					"resume",
					"wait 2",
					"click BeFriend/btn_BeYes",
					"wait 2",
					"click Btn_Ok",
					"waitview otherTop",
					"click Toggles/btn_friend",
					"waitview friendTop",
					"click btn_search",
					"waitview friendSearch",
					// One's own code is refused before any request.
					"type Panel_FriendSearch(Clone)/Input 300100004",
					"click Btn_Search",
					"waitview searchResult",
					"click SingleButton/SingleButton",
					"wait 1",
					"type Panel_FriendSearch(Clone)/Input 300100003",
					"click Btn_Search",
					"waitview appHomeFriendSearchResultView",
					"click Btn_Prefer",
					"waitview friendRequest",
					"click SingleButton/SingleButton",
					"wait 1",
					"click Panel_FriendSearch(Clone)/Btn_Return",
					"waitview friendTop",
					"click btn_request",
					"waitview friendRequest",
					"wait 1",
					"click Btn_Accept",
					"wait 1",
					"click Panel_FriendList(Clone)/Close",
					"waitview friendTop",
					"click btn_list",
					"waitview friendList",
					"wait 1",
					"click Panel_FriendList(Clone)/Close",
					"waitview friendTop",
					"click btn_invite",
					"waitview friendInvite",
					"click Btn_Line",
					"wait 1");
				await apply;
				Seen(log, "returned from the invite link", "/invitation/join", "/friend/establish", "searchResult (appCommonWindowView) main", "/friend/find",
					"/friend/apply", "friend REQUEST > 1", "/friend/accept", "friend REQUEST > 0", "friend LIST > 2", "/invitation/generate", "invitation > ");
				Assert.DoesNotContain("/friend/find {\"friend_code\":300100004}", server.Log);
				Answered(server, "/friend/find", "/friend/apply", "/invitation/join", "/friend/establish", "/friend/accept", "/friend/list", "/invitation/generate");
				NoDataErrors(log);
			}
		}

		[Fact]
		public void InvitationJoin_MakesNoFriends()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				Login(server, "inviter");
				string session = Login(server, "invited");
				Post(server, "/invitation/join?friend_code=300100001", session);
				Assert.Empty(JsonNode.Parse(Post(server, "/friend/list", session))["friend_list"].AsArray());
				Post(server, "/friend/establish?friend_id=100001", session);
				Assert.Single(JsonNode.Parse(Post(server, "/friend/list", session))["friend_list"].AsArray());
			}
		}

		[Fact]
		public void Mail()
		{
			// Two start mails (5 orbs, 100 coins), one a page.
			string data = DataWith("rules.json", r => r["mail_page_size"] = 1);
			string newUser = Path.Combine(data, "server", "new_user.json");
			JsonObject def = JsonNode.Parse(File.ReadAllText(newUser)).AsObject();
			def["mails"].AsArray().Add(JsonNode.Parse("{\"title\":\"Coins\",\"message\":\"\",\"items\":[{\"item_type\":2,\"item_id\":0,\"cnt\":100}]}"));
			File.WriteAllText(newUser, def.ToJsonString());
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string log = Run(server,
					"click btn_mail",
					"waitview mail",
					"wait 1",
					"click Panel_Mail(Clone)/Btn_Next",
					"wait 1",
					"click Panel_Mail(Clone)/Btn_Receive",
					"wait 1",
					"click Panel_Mail(Clone)/Btn_Receive",
					"wait 1",
					"click Panel_Mail(Clone)/Btn_Delete",
					"wait 1",
					"click Panel_Mail(Clone)/Close",
					"wait 1");
				// The second page follows the first; each item is given once on receive, none on delete; the
				// screens show the user the answers return.
				Seen(log, "mail > 1 mails", "mail > 2 mails", "mail > RECEIVED > orbs 55, coins 10100", "mail > DELETED > orbs 55, coins 10100");
				Assert.DoesNotContain("orbs 60", log);
				Assert.Contains("homeMain (appHomeMainView) main", log.Substring(log.LastIndexOf("Panel_Mail(Clone)/Close")));
				Seen(server.Log, "/mail/list {\"offset\":1}");
				Answered(server, "/mail/list", "/mail/set_statuses");
				JsonNode user = JsonNode.Parse(File.ReadAllText(server.StateFile))["users"].AsObject().First().Value;
				Assert.Equal(55, (int)user["user"]["free_money"]);
				Assert.All(user["user_mails"].AsArray(), m => Assert.Equal(2, (int)m["status"]));
			}
		}

		[Fact]
		public void MissionsAndCrowns()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string log = Run(server,
					"click btn_mission",
					"waitview mission",
					"wait 1",
					// The first mission opens its URL; back in the app it is achieved, then its reward received.
					"click MissonDetail/Btn_Receive",
					"wait 1",
					"pause",
					"resume",
					"wait 2",
					"click MissonDetail/Btn_Receive",
					"waitview achievementReceived",
					"click SingleButton/SingleButton",
					"wait 1",
					"click Panel_MissionHome(Clone)/Close",
					"waitview homeMain",
					"click btn_crown",
					"waitview crownTutorial",
					"click SingleButton/SingleButton",
					"waitview crown",
					"wait 1",
					// Rank 1 reaches the first crown: received with its reward.
					"click btn_acquisition",
					"wait 3",
					"click btn_ok",
					"wait 1",
					"click Panel_Crown(Clone)/Close",
					"wait 1");
				Seen(log, "mission (appHomeMissionView) main", "Application.OpenURL: http://127.0.0.1/follow?invitation_id=", "mission (appHomeMissionView) callAPI",
					"/achievement/achieve", "/achievement/receive", "achievementReceived (appCommonWindowView) main",
					"crown (appHomeCrownView) main", "/crown/receive", "crown (appHomeCrownView) rewardMain");
				Assert.Contains("homeMain (appHomeMainView) main", log.Substring(log.LastIndexOf("Panel_Crown(Clone)/Close")));
				Answered(server, "/achievement/achieve", "/achievement/receive", "/crown/receive");
				Seen(File.ReadAllText(server.StateFile), "\"crown_reward_id\": 1");
				NoDataErrors(log);
			}
		}

		[Fact]
		public void MissionProgress_CountsClearsAndCollection()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string session = Login(server, "player");
				for( int i = 0; i < 2; i++ )
				{
					string play = JsonNode.Parse(Post(server, "/quest/prepare?quest_id=10000101", session))["user_quest_id"].ToString();
					Post(server, "/quest/start?user_quest_id=" + play, session);
					Post(server, "/quest/finish?status=10&user_quest_id=" + play, session);
				}
				string lost = JsonNode.Parse(Post(server, "/quest/prepare?quest_id=10000102", session))["user_quest_id"].ToString();
				Post(server, "/quest/start?user_quest_id=" + lost, session);
				Post(server, "/quest/finish?status=0&user_quest_id=" + lost, session);
				// Two clears of the first quest, none of the lost one; the four kinds of start unit opened in the collection.
				JsonArray rows = JsonNode.Parse(Post(server, "/achievement/list", session))["mission_progress"].AsArray();
				Assert.Equal(new[] { "1:10000101:2", "7::4" }, rows.Select(r => r["type"] + ":" + r["progress"]["quest_id"] + ":" + r["progress"]["count"]).ToArray());
			}
		}

		[Fact]
		public void News()
		{
			// A home telop that leads to the quests, and a quest banner.
			string data = ServerProcess.DataWithUnits();
			string infoFile = Path.Combine(data, "server", "information.json");
			JsonObject info = JsonNode.Parse(File.ReadAllText(infoFile)).AsObject();
			info["home_telops"] = JsonNode.Parse("[{\"type_id\":0,\"priority\":1,\"message\":\"Telop\",\"start_at\":0,\"end_at\":4102444800,\"move_dest\":\"3\",\"dest_val\":0}]");
			info["banners"] = JsonNode.Parse("[{\"id\":1,\"enabled\":true,\"start_at\":0,\"end_at\":4102444800,\"disp_id\":4,\"disp_cond\":0,\"priority\":1,\"move_dest\":2,\"asset\":\"atlas_banner\",\"banner\":\"banner_quest\"}]");
			File.WriteAllText(infoFile, info.ToJsonString());
			// quest banners show while an event stage is open
			string stagesFile = Path.Combine(data, "masters", "stages.json");
			JsonArray stages = JsonNode.Parse(File.ReadAllText(stagesFile)).AsArray();
			JsonNode eventStage = stages[1].DeepClone();
			eventStage["id"] = 20000100;
			eventStage["category"] = 1;
			foreach( JsonNode q in eventStage["quests"].AsArray() ) q["quest_id"] = 20000100 + (long)q["quest_id"] % 100;
			stages.Add(eventStage);
			File.WriteAllText(stagesFile, stages.ToJsonString());
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string log = Run(server,
					"click btn_info",
					"waitview info",
					"click InfoItem01/Btn",
					"waitview infoMsg",
					"wait 1",
					"click behindBack",
					"wait 1",
					"click Panel_Information(Clone)/btn_ok1",
					"wait 1",
					"click btn_telop",
					"waitview questTutorial",
					"click SingleButton/SingleButton",
					"waitview questTop",
					"wait 1",
					"click BannerPanel",
					"waitview shopTop",
					"wait 1",
					"click btn_Home",
					"waitview homeMain",
					"wait 1",
					"click btn_mail",
					"waitview mail");
				Seen(log, "/information/list", "info (appInfomationView) detail", "infoMsg (appInfomationMsgView) main");
				// Back on the list after the message, and home takes input again after OK.
				Assert.Contains("info (appInfomationView) main", log.Substring(log.LastIndexOf("behindBack")));
				// The telop leads to the quests; the quest banner (banner_quest from atlas_banner) shows and leads to the shop.
				Assert.Contains("questTop (appHomeQuestTopView) main", log.Substring(log.IndexOf("Telop/btn_telop")));
				int bannerClick = log.IndexOf("Banner/BannerPanel");
				Assert.DoesNotContain("m_ParamTbl invalid RequestLoad", log.Substring(0, bannerClick));
				Assert.Contains("shopTop (appShopTopView) main", log.Substring(bannerClick));
			}
		}

		// A notice whose text opens a banner tag and never closes it: the news still opens and leads home.
		[Fact]
		public void NewsWithAnUnclosedBannerTag()
		{
			string data = DataWith("information.json", info => info["event_messages"][0]["message"] = "See the [xb banner below.");
			using( ServerProcess server = new ServerProcess("--data", "\"" + data + "\"") )
			{
				string log = Run(server);
				Seen(log, "終端タグがない", "homeMain (appHomeMainView) main");
			}
		}

		[Fact]
		public void OtherMenu()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				string log = Run(server,
					"click Toggles/btn_other",
					"waitview otherTop",
					"click btn_option",
					"waitview option",
					"click Btn_NickName",
					"waitview nickName",
					"type NickNameWindow/Input RenamedPlayerNumber1",
					"submit NickNameWindow/Input",
					"waitview nameLimit",
					"click SingleButton/SingleButton",
					"wait 1",
					"click NickNameWindow/Btn_Decision",
					"waitview option",
					"click Btn_Sound",
					"waitview sound",
					"click SoundWindow/Btn_Decision",
					"waitview option",
					"click Btn_AutoLock",
					"waitview autoLock",
					"click AutoLockWindow/CheckBox",
					"click AutoLockWindow/Btn_Decision",
					"waitview option",
					"click Btn_SafeMode",
					"waitview safeMode",
					"click SafeModeWindow/CheckBox",
					"click SafeModeWindow/Btn_Decision",
					"waitview option",
					"click Panel_OtherOption(Clone)/Btn_Return",
					"waitview otherTop",
					"click btn_gameInfo",
					"waitview homeTips",
					"wait 1",
					"click Panel_TipsBack(Clone)/Btn_Next",
					"wait 1",
					"click Panel_TipsBack(Clone)/Btn_Return",
					"wait 1",
					"click btn_official",
					"waitview official",
					"click btn_officialSite",
					"click Panel_OtherOfficial(Clone)/Btn_Return",
					"waitview otherTop",
					"click btn_support",
					"waitview otherSuport",
					"click Btn_Inquiry",
					"click Panel_OtherSuport(Clone)/Btn_Return",
					"waitview otherTop",
					"click Panel_OtherTop(Clone)/btn_other",
					"waitview otherInOther",
					"click Btn_WartimeCareer",
					"waitview wartimeCareer",
					"click Btn_Title",
					"waitview playerTitle",
					"click Panel_PlayerTitle(Clone)/Btn_Return",
					"waitview wartimeCareer",
					"click Panel_WartimeCareer(Clone)/Btn_Return",
					"waitview otherInOther",
					"click Panel_OtherInOther(Clone)/Close",
					"waitview otherTop",
					"click btn_toTitle",
					"waitscene title",
					"waitview titleMain");
				Seen(log, "/user/update", "Application.OpenURL: http://127.0.0.1/", "Application.OpenURL: http://127.0.0.1/inquiry?friend_code=",
					"homeTips (appHomeOtherTipsView) main", "playerTitle (appHomePlayerTitleView) main");
				Answered(server, "/user/update");
				// The name above the limit (12) is cut to it on submit, and the limit window tells so.
				Seen(log, "nameLimit (appCommonWindowView) main");
				Seen(server.Log, "\"name\":\"RenamedPlaye\"}");
				// The tips of the other menu: the next one after the first.
				string tips = log.Substring(log.IndexOf("homeTips (appHomeOtherTipsView) init"));
				Assert.Equal(2, tips.Split('\n').Where(l => l.Contains("tips > Tip ")).Select(l => l.Substring(l.IndexOf("tips > "))).Distinct().Count());
				NoDataErrors(log);
			}
		}

		[Fact]
		public void OptionDownload()
		{
			// A new player downloads in parts: the stages left out at the title are fetched from the options.
			using( ServerProcess server = new ServerProcess() )
			{
				string log = Run(server,
					"click Toggles/btn_other",
					"waitview otherTop",
					"click btn_option",
					"waitview option",
					"click Btn_DownloadConfig",
					"waitview downloadOption",
					"click SplitDownload/Btn_isCheck",
					"waitview downloadConfirm",
					"click DoubleButtons/DoubleButtonLeft",
					"waitview downloadEnd",
					"click SingleButton/SingleButton",
					"waitview option");
				Seen(log, "download (appHomeDownloadView) main", "downloadOption (appHomeOtherWindowView) download", "downloadEnd (appCommonWindowView) main");
				// The rest (stages and resources that the split download left) came from the server.
				Seen(server.Log, "GET /download/stages/10000100 -> 200", "GET /download/resources/common/atlas_ingame -> 200");
			}
		}

		[Fact]
		public void SoundSliders()
		{
			// A drag on the BGM slider sets the volume; the decision saves it, and after a restart the slider goes on from it.
			using( ServerProcess server = new ServerProcess() )
			{
				string[] sound = { "click Toggles/btn_other", "waitview otherTop", "click btn_option", "waitview option", "click Btn_Sound", "waitview sound" };
				Run(server, sound.Concat(new[] { "drag SoundWindow/BGM/Slider -200 0", "click SoundWindow/Btn_Decision", "waitview option" }).ToArray());
				string prefs = Path.Combine(server.Folder, "persist", "PlayerPrefs.txt");
				Func<double> bgm = () => double.Parse(System.Text.RegularExpressions.Regex.Match(File.ReadAllText(prefs), "\"bgm\":([0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
				// 200 screen pixels (225 of the UI root's 720 high) over the 400 wide bar.
				Assert.Equal(0.4375, bgm(), 0.001);
				string log = server.RunGame(null, new[] { "waitview titleMain", "click TapLabel", "waitview info", "click btn_ok1", "waitview homeMain" }
					.Concat(sound).Concat(new[] { "drag SoundWindow/BGM/Slider 100 0", "click SoundWindow/Btn_Decision", "waitview option" }).ToArray(), "--timeout", "30");
				Assert.True(log.Contains("\nexit 0"), log);
				Assert.Equal(0.71875, bgm(), 0.001);
				Assert.DoesNotContain("[Exception]", log);
			}
		}
	

		[Fact]
		public void InviteAcceptedAtTheFirstStartLeavesTheMenuWorking()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// The first start came by the invite link of Other (300100001); its prompt accepted, then the top menu's friend tab.
				Directory.CreateDirectory(Path.Combine(server.Folder, "persist"));
				File.WriteAllText(Path.Combine(server.Folder, "persist", "invitation.txt"), "300100001");
				Post(server, "/user/signup?uuid=other-player&name=Other");
				string log = server.RunGame(null, ToHome.TakeWhile(l => l != "click MakeFriend/btn_MakeNo")
					.Concat(new[] { "click MakeFriend/btn_MakeYes", "wait 1", "pause", "resume", "wait 2", "click BeFriend/btn_BeYes", "wait 2", "click Btn_Ok" })
					.Concat(ToHome.SkipWhile(l => l != "waitview startPresent")).Concat(new[] { "click Toggles/btn_friend", "waitview friendTop" }).ToArray(), "--timeout", "30");
				Assert.True(log.Contains("\nexit 0"), log);
				Answered(server, "/invitation/join", "/friend/establish");
			}
		}

		[Fact]
		public void RequestAcceptedFromTheListLetsTheBeginnerSearch()
		{
			using( ServerProcess server = new ServerProcess() )
			{
				// The first start (user 100001, a beginner); then Pal applies to it; the second start accepts from the request list.
				Run(server);
				Post(server, "/friend/apply?target_user_id=100001", Login(server, "pal"));
				string log = server.RunGame(null, new[] { "waitview titleMain", "click TapLabel", "waitview info", "click btn_ok1", "waitview homeMain",
					"click Toggles/btn_friend", "waitview friendTop", "click btn_request", "waitview friendRequest", "wait 1", "click Btn_Accept", "wait 1",
					"click Panel_FriendList(Clone)/Close", "waitview friendTop", "click btn_search", "waitview friendSearch", "wait 1" }, "--timeout", "30");
				Seen(log, "friend REQUEST > 1", "/friend/accept", "friend REQUEST > 0", "\nexit 0");
				Assert.DoesNotContain("begnner", log);
			}
		}
	}
}

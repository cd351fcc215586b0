// Rules of the network layer's request building and reply handling (appNetworkElement.cs and the
// appNetElm_* that rest on it), driven in process: a reply body is handed to the element as appNetwork
// would, then OnParseResponse runs.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The game's statics (PlayerPrefs, singletons) are shared: the rules tests run one at a time, with their own data folder.</summary>
	[CollectionDefinition("RulesTests")]
	public sealed class RulesCollection { }

	static class RulesEnv
	{
		static readonly object s_Lock = new object();
		static bool s_Done;

		public static void Init()
		{
			lock( s_Lock )
			{
				if( !s_Done )
				{
					Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("rules-").FullName);
					s_Done = true;
				}
			}
			PlayerPrefs.DeleteAll();
		}

		/// <summary>A reply body: the common fields plus the given extra fields (",\"key\":value...").</summary>
		public static string Reply(int result, int maintenanceCount = 5, string notifies = "[]", string extra = "")
		{
			return "{\"result\":" + result + ",\"time\":1700000000,\"maintenance_count\":" + maintenanceCount
				+ ",\"next_maintenance_time\":0,\"notifies\":" + notifies + ",\"message\":\"\"" + extra + "}";
		}

		public const string User = ",\"user\":{\"id\":42,\"name\":\"n\",\"rank\":3}";

		public static bool Parse(sysNetworkElement elm, string body)
		{
			elm.SetConnecting();
			elm.SetResultSuccess(body);
			return elm.OnParseResponse();
		}
	}

	[Collection("RulesTests")]
	public class NetworkRulesTests
	{
		public NetworkRulesTests() { RulesEnv.Init(); }

		// result codes and their outcomes (10000 success, 10007 maintenance flag, others fail)
		[Theory]
		[InlineData(10000, true, false)]
		[InlineData(10007, false, true)]
		[InlineData(10001, false, false)]
		[InlineData(12345, false, false)]
		public void ResultCodeDecidesOutcomeAndMaintenanceFlag(int result, bool ok, bool maintenance)
		{
			appPlayerPrefs.isMaintenance = !maintenance;
			var elm = new appNetElm_UserGet();
			Assert.Equal(ok, RulesEnv.Parse(elm, RulesEnv.Reply(result, extra: RulesEnv.User)));
			Assert.Equal(result, elm.StatusCode);
			Assert.Equal(maintenance, appPlayerPrefs.isMaintenance);
			Assert.Equal(ok, elm.GetResponse<appNetElm_UserGet.Response>() != null);
			if( ok ) Assert.Equal(42, elm.GetResponse<appNetElm_UserGet.Response>().user.id);
		}

		// the maintenance counter: /master/version (Update) stores it; later successes compare with it
		[Theory]
		[InlineData(appNetworkElement.MaintenanceCountProc.Check, 5, true, 10000)]
		[InlineData(appNetworkElement.MaintenanceCountProc.Check, 6, false, 10008)]
		[InlineData(appNetworkElement.MaintenanceCountProc.PassClient, 6, false, 2000)]
		[InlineData(appNetworkElement.MaintenanceCountProc.Ignore, 6, true, 10000)]
		public void MaintenanceCounterStoredThenChecked(appNetworkElement.MaintenanceCountProc proc, int replyCount, bool ok, int status)
		{
			var version = new appNetElm_MasterVersion(new appNetElm_MasterVersion.Request());
			Assert.True(RulesEnv.Parse(version, RulesEnv.Reply(10000, 5)));

			var elm = new appNetElm_UserGet();
			elm.SetMaintenanceCountProc(proc);
			Assert.Equal(ok, RulesEnv.Parse(elm, RulesEnv.Reply(10000, replyCount, extra: RulesEnv.User)));
			Assert.Equal(status, elm.StatusCode);
		}

		// /quest/finish: a 10008 (already finished) reply still yields its parsed body; other failures do not
		[Theory]
		[InlineData(10008, true)]
		[InlineData(10001, false)]
		public void QuestFinishParsesBodyOn10008Only(int result, bool parsed)
		{
			var elm = new appNetElm_QuestFinish(new appNetElm_QuestFinish.Request { user_quest_id = 7, status = appNetElm_QuestFinish.Request.FinishStatus.CLEAR });
			string body = RulesEnv.Reply(result, extra: RulesEnv.User + ",\"experience\":120,\"user_quest_group\":{},\"got_bonuses\":{}");
			Assert.False(RulesEnv.Parse(elm, body));
			Assert.Equal(result, elm.StatusCode);
			var res = elm.GetResponse<appNetElm_QuestFinish.Response>();
			Assert.Equal(parsed, res != null);
			if( parsed ) Assert.Equal(120, res.experience);
		}

		// a drop kept for a resume (Encode, then Decode) comes back with its boxes' appeared flags, so no box is given twice
		[Fact]
		public void ResumedDropKeepsAppearedBoxes()
		{
			var drop = new appNetworkElement.DataDrop();
			drop.Parse(MiniJSONUtil.CreateDictionary("{\"block_id\":1,\"guid\":\"e1\",\"boxes\":[{\"type\":1,\"item\":{\"item_type\":2,\"cnt\":50}}]}"));
			drop.boxes[0].appeared = true;
			var resumed = new appNetworkElement.DataDrop();
			resumed.Decode(MiniJSONUtil.CreateDictionary(MiniJSONUtil.Encode(drop.Encode())));
			Assert.True(resumed.boxes[0].appeared);
		}

		// a body that is not JSON, or lacks a nested object the element parses, is UNKNOWN_RESPONSE
		[Theory]
		[InlineData("<html>502</html>")]
		[InlineData("{\"result\":10000,\"time\":1700000000,\"maintenance_count\":5}")]
		public void MalformedReplyIsUnknownResponse(string body)
		{
			var elm = new appNetElm_UserGet();
			Assert.False(RulesEnv.Parse(elm, body));
			Assert.Equal(appNetworkElement.UNKNOWN_RESPONSE, elm.ResultError);
		}

		// notifies on a success chain refresh requests in the server's order, errors ignored, unknown ids skipped;
		// none when the element turns notifies off or the reply failed
		[Fact]
		public void NotifiesChainRefreshRequests()
		{
			var update = new appNetElm_UserUpdate(new appNetElm_UserUpdate.Request());
			RulesEnv.Parse(update, RulesEnv.Reply(10000, notifies: "[3,99,4]"));
			var first = update.NextRequest;
			Assert.IsType<appNetElm_UserGet>(first);
			Assert.True(first.isIgnoreError);
			Assert.IsType<appNetElm_CharList>(first.NextRequest);
			Assert.Null(first.NextRequest.NextRequest);

			var failed = new appNetElm_UserUpdate(new appNetElm_UserUpdate.Request());
			RulesEnv.Parse(failed, RulesEnv.Reply(10001, notifies: "[3]"));
			Assert.Null(failed.NextRequest);

			var userGet = new appNetElm_UserGet();
			RulesEnv.Parse(userGet, RulesEnv.Reply(10000, notifies: "[3]", extra: RulesEnv.User));
			Assert.Null(userGet.NextRequest);
		}

		// server.md 1.2: GET puts ts=<tick><user id> and the fields raw in the query; POST sends a JSON object body
		[Fact]
		public void GetQueryAndPostBodyConstruction()
		{
			var get = new appNetElm_MasterVersion(new appNetElm_MasterVersion.Request { os = appNetElm_MasterVersion.OS.Android });
			Assert.Matches("^" + System.Text.RegularExpressions.Regex.Escape(appNetwork.HostApi) + "/master/version\\?ts=-?\\d+&os=1$", get.url);
			Assert.Null(get.postBytes);

			var post = new appNetElm_QuestFinish(new appNetElm_QuestFinish.Request { user_quest_id = 7, status = appNetElm_QuestFinish.Request.FinishStatus.RETIRE });
			Assert.Equal(appNetwork.HostApi + "/quest/finish", post.url);
			var body = MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(post.postBytes)) as System.Collections.IDictionary;
			Assert.NotNull(body);
			Assert.Equal(7L, Convert.ToInt64(body["user_quest_id"]));
			Assert.Equal(12L, Convert.ToInt64(body["status"]));
			Assert.Empty((System.Collections.IList)body["drop_items"]);
			Assert.False(body.Contains("parties"));
		}
	}
}

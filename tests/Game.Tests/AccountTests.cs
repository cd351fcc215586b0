// Account jobs from the start: migration from the old app, handoff by numeric id, backup from the Other menu,
// and the partner-app session, each on the plain stand-in of its service.
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each test starts its own ServerProcess over the shared data folder and runs the game with a
	/// script that begins with ToNameEntry. It then checks the order of the game's log lines with
	/// InOrder, and some tests also read the server's saved state file.
	/// </summary>
	public class AccountTests
	{
		// From the boot to the name entry of a new player.
		static readonly string[] ToNameEntry =
		{
			"waitscene title",
			"waitview appTitleConstractView",
			"click Panel_Constract(Clone)/Agree",
			"waitview appTitleMainView",
			"click Panel_Title(Clone)/TapLabel",
			"waitview appPlayerMakeView",
		};

		/// <summary>
		/// CallerFilePath fills file with this source file's path when the code is compiled. For
		/// tests/Game.Tests/AccountTests.cs, the directory is tests/Game.Tests, two steps up is the
		/// root, and the result is root/data.
		/// </summary>
		static string DataFolder([CallerFilePath] string file = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", "data"));
		}

		/// <summary>
		/// Puts the shared opening ahead of the test's own steps. With the six ToNameEntry lines
		/// and three given lines, the result has nine lines, and the test's steps start at index 6.
		/// </summary>
		static string[] Script(params string[] lines)
		{
			string[] all = new string[ToNameEntry.Length + lines.Length];
			ToNameEntry.CopyTo(all, 0);
			lines.CopyTo(all, ToNameEntry.Length);
			return all;
		}

		/// <summary>
		/// Each part is searched for, by ordinal comparison, from the end of the previous match.
		/// This means the parts must appear in the given order and must not overlap, and a repeated
		/// part needs a second occurrence. For example, with the log "a b a" and the parts "a" and
		/// "a", the first match is at 0, at becomes 1, and the second match is at 4.
		/// </summary>
		static void InOrder(string log, params string[] parts)
		{
			int at = 0;
			foreach( string part in parts )
			{
				int i = log.IndexOf(part, at, System.StringComparison.Ordinal);
				Assert.True(i >= 0, "not found after " + at + ": " + part + "\n" + log);
				at = i + part.Length;
			}
		}

		// The link the game opens the old app by (appTitleMigrateView's own constant).
		static readonly string MigrateUrl = (string)typeof(appTitleMigrateView).GetField("URL", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();

		/// <summary>A fresh persistent folder whose old app answers with this token.</summary>
		static string OldApp(ServerProcess server, string token)
		{
			// The folder is returned and passed as the first argument of RunGame. Tests that pass
			// null instead start without it, and the handoff test expects "IsExistOldBKS False" in
			// that case.
			string persist = Path.Combine(server.Folder, "persist");
			Directory.CreateDirectory(persist);
			// The old app on this device: its answer when the game opens it by its URL scheme.
			File.WriteAllText(Path.Combine(persist, "old_app.bks"), "token=" + token + "&username=Old%20Player&migRes=1&fid=123456789");
			// Only the token varies between tests. The user name is percent-encoded as a query
			// string.
			return persist;
		}

		[Fact]
		public void Migration_of_a_listed_old_app_account_reaches_home_as_that_user()
		{
			using ServerProcess server = new ServerProcess("--data", "\"" + DataFolder() + "\"");
			// The token data/server/old_app.json lists (README).
			string log = server.RunGame(OldApp(server, "old-app-account-0001"), Script(
				"click btn_Migrate",
				"waitview appSlideWindowView",
				"click SingleButton",
				"waitview appTitleMigrateView",
				"wait 1",
				"click Btn_Yes",		// confirm the migration
				"wait 2",
				"click Btn_Ok",			// the migration has ended
				"waitview appInfomationView",
				"click btn_ok1",
				"waitscene home"));

			// The account is first created by signup, then migrated with execute and check, and
			// only then logged in, before the home view opens and the game exits with 0.
			InOrder(log, "POST " + server.Url + "/user/signup", "POST " + server.Url + "/migration/execute", "POST " + server.Url + "/migration/check",
				"POST " + server.Url + "/user/login", "[View] homeMain (appHomeMainView) main", "\nexit 0");
			// The migrated account's tutorial is cleared: no tutorial question.
			Assert.DoesNotContain("appTitleTutorialSkipView", log);
			using JsonDocument state = JsonDocument.Parse(File.ReadAllText(server.StateFile));
			// If the state file holds no users, this loop asserts nothing. Every user found must
			// carry the listed token and the server's data for it, the name "Veteran" and four
			// characters, rather than the name "Old Player" from the old app's answer.
			foreach( JsonProperty u in state.RootElement.GetProperty("users").EnumerateObject() )
			{
				Assert.Equal("old-app-account-0001", u.Value.GetProperty("migration_token").GetString());
				Assert.Equal("Veteran", u.Value.GetProperty("user").GetProperty("name").GetString());
				Assert.Equal(4, u.Value.GetProperty("user_chars").GetArrayLength());
			}
		}

		[Fact]
		public void Migration_with_an_unlisted_token_fails_back_to_the_name_entry()
		{
			using ServerProcess server = new ServerProcess("--data", "\"" + DataFolder() + "\"");
			// This token is not one of those the server's data lists, so the migration check
			// fails.
			string persist = OldApp(server, "tok-123");

			string log = server.RunGame(persist, Script(
				"click btn_Migrate",
				"waitview appSlideWindowView",
				"click SingleButton",
				"waitview appTitleMigrateView",
				"wait 1",
				"click Btn_Yes",		// confirm the migration of Old Player
				"wait 2",
				"click Btn_Yes",		// the check answers failure: back (no retry)
				"wait 1",
				"click Btn_Ok",			// the cancel notice
				"waitview appPlayerMakeView"));

			// The log shows that the old app was found, opened by the game's own URL constant and
			// returned, before the same three requests ran and the migration view went to its
			// cancel state.
			InOrder(log, "IsExistOldBKS True", "OpenURL " + MigrateUrl, "old app returned to migrate",
				"POST " + server.Url + "/user/signup", "POST " + server.Url + "/migration/execute", "POST " + server.Url + "/migration/check",
				"migrate (appTitleMigrateView) migrateCancel", "playerMake (appPlayerMakeView) main", "\nexit 0");
			// The whole state file is checked as text, so no user anywhere may have kept a
			// migration token.
			Assert.DoesNotContain("migration_token", File.ReadAllText(server.StateFile));
		}

		[Fact]
		public void Handoff_without_a_games_sign_in_returns_to_the_name_entry()
		{
			using ServerProcess server = new ServerProcess("--data", "\"" + DataFolder() + "\"");
			// No old app folder is prepared, so the game reports none and offers the handoff by
			// numeric ID.
			string log = server.RunGame(null, Script(
				"click btn_Handoff",
				"wait 0.5",
				"click Btn_Yes",
				"waitview appTitleHandoffView",
				"type Panel_Handoff(Clone)/Input 123456789",
				"click Panel_Handoff(Clone)/btn_Decide",
				"waitview appPlayerMakeView"));

			InOrder(log, "IsExistOldBKS False", "handoff (appTitleHandoffView) main", "ID -> 123456789", "sign-in unavailable",
				"handoff (appTitleHandoffView) signin", "playerMake (appPlayerMakeView) main", "\nexit 0");
			// Without a sign-in, the game returns to the name entry before either restore request.
			// These are two separate checks because "/user/pre_restore" does not contain
			// "/user/restore".
			Assert.DoesNotContain("/user/pre_restore", log);
			Assert.DoesNotContain("/user/restore", log);
		}

		[Fact]
		public void Title_skips_the_partner_session_without_one()
		{
			using ServerProcess server = new ServerProcess("--data", "\"" + DataFolder() + "\"");
			// The pause and resume steps make the game look for the session a second time. The log
			// must show both lookups finding none.
			string log = server.RunGame(null, Script(
				"type Input Tester",
				"click btn_Decide",
				"waitview appTitleSetupParamView",
				"pause",
				"resume",
				"wait 0.5"));

			InOrder(log, "login (appTitleLoginView) main", "POST " + server.Url + "/user/login", "beldarix > no partner-app session",
				"download (appTitleDownloadView) init", "[Script] pause", "beldarix > resume: no partner-app session", "\nexit 0");
			// Without a session, neither the session view nor the token request may appear.
			Assert.DoesNotContain("appBELDARIXSessionView", log);
			Assert.DoesNotContain("/beldarix/token", log);
		}

		[Fact]
		public void Backup_from_the_other_menu_needs_a_signed_in_account()
		{
			using ServerProcess server = new ServerProcess("--data", "\"" + DataFolder() + "\"");
			// The script takes a new player through the tutorial skip, the home screen's first
			// popups and the Other menu before trying the backup.
			string log = server.RunGame(null, Script(
				"type Input Tester",
				"click btn_Decide",
				"waitview appTitleTutorialSkipView",
				"wait 1",
				"click Btn_Yes",
				"waitview appInfomationView",
				"click btn_ok1",
				"waitscene home",
				"waitview appHomeOtherInviteView",
				"click MakeFriend/btn_MakeNo",
				"wait 1",
				"click EnableLater/btn_LaterOk",
				"waitview startPresent",
				"wait 1",
				"click Banner/BnSingleButton",
				"waitview homeMain",
				"click Toggles/btn_other",
				"waitview appOtherTopView",
				"click btn_backup",
				"waitview appHomeOtherBackupView",
				"click Panel_OtherBackup(Clone)/Btn_Backup",
				"wait 1",
				"click Btn_Ok",
				"click Panel_OtherBackup(Clone)/Close",
				"waitview appOtherTopView"));

			// The backup view reports that no account is signed in and closes back to the Other
			// menu without sending a request.
			InOrder(log, "backup (appHomeOtherBackupView) main", "backup > no signed-in account", "otherTop (appOtherTopView) main", "\nexit 0");
			Assert.DoesNotContain("/user/backup", log);
		}
	}
}

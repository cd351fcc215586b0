// Rules of the device save (appPlayerPrefs): what signup and login store, the day change the home menus
// check, and the unit decks that must come back after the app restarts.
using Xunit;

namespace Game.Tests
{
	[Collection("RulesTests")]
	public class SaveRulesTests
	{
		public SaveRulesTests()
		{
			RulesEnv.Init();
			appPlayerPrefs.Initialize();
		}

		// signup stores the user id and uuid; a login keeps or switches the user, sets the session and the next day
		[Theory]
		[InlineData(42, 3600, false)]
		[InlineData(43, -1, true)]
		public void SignupThenLogin(long loginId, long nextDayFromNow, bool newDay)
		{
			var user = new appNetworkElement.DataUser { id = 42, name = "first" };
			appPlayerPrefs.SetSignupData(ref user, "uuid-1", false);
			Assert.Equal(42, appPlayerPrefs.GetLocalUserId());
			Assert.Equal("uuid-1", appPlayerPrefs.GetUuid());

			var res = new appNetElm_UserLogin.Response
			{
				user = new appNetworkElement.DataUser { id = loginId, name = "u" },
				session_id = "sid-" + loginId,
				next_day_at = appNetworkElement.GetCurrentTime() + nextDayFromNow,
			};
			appPlayerPrefs.SetupAtLogin(ref res, false);
			Assert.Equal(loginId, appPlayerPrefs.GetLocalUserId());
			Assert.Equal(loginId, appPlayerPrefs.GetUserId());
			Assert.Equal("sid-" + loginId, appNetwork.instance.SID);
			Assert.Equal("uuid-1", appPlayerPrefs.GetUuid());
			Assert.Equal(newDay, appPlayerPrefs.IsPassNewDay(true));
		}

		// the decks and the selected deck are saved with the player data and read back on the next start
		[Fact]
		public void DecksSurviveSaveAndLoad()
		{
			foreach( var d in appPlayerPrefs.ownDecks ) d.Clear();
			appPlayerPrefs.ownDecks[1].Add(0, 101, true);
			appPlayerPrefs.ownDecks[1].Add(1, 102);
			appPlayerPrefs.selectedDeckIndex = 1;
			appPlayerPrefs.SavePlayer();

			foreach( var d in appPlayerPrefs.ownDecks ) d.Clear();
			appPlayerPrefs.selectedDeckIndex = 0;
			appPlayerPrefs.LoadPlayer();

			var deck = appPlayerPrefs.CurrentDeck;
			Assert.Same(appPlayerPrefs.ownDecks[1], deck);
			Assert.Equal(2, deck.GetValidMemberCount());
			Assert.Equal(101, deck.GetLeaderParam().id);
			Assert.Equal(102, deck[1].id);
			Assert.Equal(0, appPlayerPrefs.ownDecks[0].GetValidMemberCount());
		}
	}
}

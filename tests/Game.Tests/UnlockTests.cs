using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Songs locked by level or by score goals, and unlock-all.</summary>
public class UnlockTests
{
	const string UserData = "getusersongdata.php";
	const string Conditions = "getconditions.php";
	const string Credits = "user_credits.php";

	// Song select with the test library, online against the test server, as a player comes to it from the title.
	static void Start()
	{
		PhoneGame.StartToSongSelect(TestGame.NewPersistentFolder(), TestGame.Data("songselect"));
		SongSelectScene.WaitForSongSelect();
	}

	// The player's data, as the login pulls it; it refreshes the unlocks.
	static void PullUserData()
	{
		Communications.instance.StartCoroutine(Communications.instance.GetUserSongData());
		EngineHost.RunFrames(10);
	}

	[Fact]
	public void SongLockedByLevelIsSelectableFromItsLevel()
	{
		int level = 4;
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			server.On(UserData, q => "12**0**0**0**0**" + level);
			server.On(Conditions, q => "0");
			Start();
			// The charts' locks are registered as the wheel loads: the unlock window lists DELTA's level and ECHO's goal.
			Assert.Equal(5, SongSelectGUI.instance.unlockItems[0].lockLevel);
			Assert.Equal("alpha", SongSelectGUI.instance.unlockItems[1].lockSong);
			Assert.DoesNotContain("DELTA", SongSelectScene.Wheel());

			PhoneGame.LogIn(PhoneGame.User, PhoneGame.Password);
			Assert.Equal(4, GlobalVars.playerLevel);
			Assert.DoesNotContain("DELTA", SongSelectScene.Wheel());

			level = 5;
			PullUserData();
			Assert.Equal(5, GlobalVars.playerLevel);
			Assert.Contains("DELTA", SongSelectScene.Wheel());
			Assert.DoesNotContain("ECHO", SongSelectScene.Wheel());
		}
	}

	[Fact]
	public void ScoreGoalMetUnlocksItsSong()
	{
		// The server answers "1": the player has 80% on ALPHA at level 5.
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			server.On(UserData, q => "12**0**0**0**0**0");
			server.On(Conditions, q => "1");
			Start();
			Assert.DoesNotContain("ECHO", SongSelectScene.Wheel());
			PhoneGame.LogIn(PhoneGame.User, PhoneGame.Password);
			Assert.Contains("ECHO", SongSelectScene.Wheel());
			Assert.DoesNotContain("DELTA", SongSelectScene.Wheel());
			Assert.Contains(server.Requests(Conditions), r => r.Contains("TITLE=alpha&PLAYER_ID=42&DIFFICULTY_E=5&PERCENT=0.8"));
		}
	}

	[Fact]
	public void UnlockAllIsAskedInItsPopupAndMakesEverySongSelectable()
	{
		// The player buys unlock-all with 125 of his 200 gold; the credit server takes them.
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			server.On(Credits, q => "{\"success\":true,\"user\":\"" + PhoneGame.User + "\",\"gold\":"
				+ (q["REQUEST_JSON"].Contains("\"type\":\"UNLOCK_ALL\"") ? 75 : 200) + ",\"silver\":0}");
			Start();
			Assert.Equal(20, SongSelect.instance.songTransforms.Count);
			PhoneGame.LogIn(PhoneGame.User, PhoneGame.Password);
			Assert.Equal(200, InGameCredits.GoldCredits);

			GlobalVars.instance.UnlockUserRequest();
			UIConfirmPopup popup = Scenes.GetField<UIConfirmPopup>(Scenes.confirmPopups, "multiBuy");
			Assert.True(popup.gameObject.activeSelf);
			Assert.Equal("125 <sprite=18>", popup.costText.text);
			popup.Accept();
			TestGame.RunUntil(() => HelperMethods.Decrypt(GlobalVars.playerUnlockAll), SongSelectScene.Minute, "unlock-all");
			EngineHost.RunFrame();
			Assert.Equal(30, SongSelect.instance.songTransforms.Count);
			Assert.Equal(new[] { "ALPHA", "BRAVO", "CHARLIE", "DELTA", "ECHO", "FOXTROT" }, SongSelectScene.Wheel().Distinct().OrderBy(t => t));
			Assert.Equal(75, InGameCredits.GoldCredits);
			Assert.Single(server.Requests(Credits), r => r.Contains("\"type\":\"UNLOCK_ALL\""));
		}
	}
}

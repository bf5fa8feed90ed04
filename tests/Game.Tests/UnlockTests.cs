using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 28: songs locked by level or by score goals, and unlock-all.</summary>
public class UnlockTests : System.IDisposable
{
	public void Dispose()
	{
		SongSelectScene.ResetTicketBoard();
	}

	const string UserData = "/access/unsecure/getusersongdata.php";
	const string Conditions = "/access/unsecure/getconditions.php";
	const string Credits = "/access/unsecure/user_credits.php";

	// The state a login leaves (player 42, whose name the credit server knows).
	static void LogIn()
	{
		GlobalVars.online = true;
		GlobalVars.playerLogin = true;
		GlobalVars.playerID = 42;
		SaveData.SetString("mobile-login-un", "tester");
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
		SongSelectScene.Start();
		// The charts' locks are registered as the wheel loads: the unlock window lists DELTA's level and ECHO's goal.
		Assert.Equal(5, SongSelectGUI.instance.unlockItems[0].lockLevel);
		Assert.Equal("alpha", SongSelectGUI.instance.unlockItems[1].lockSong);
		Assert.DoesNotContain("DELTA", SongSelectScene.Wheel());

		int level = 4;
		using (TestServer server = new TestServer(false))
		{
			server.On(UserData, q => "12**0**0**0**0**" + level);
			server.On(Conditions, q => "0");
			LogIn();
			PullUserData();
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
		SongSelectScene.Start();
		Assert.DoesNotContain("ECHO", SongSelectScene.Wheel());
		// The server answers "1": the player has 80% on ALPHA at level 5.
		using (TestServer server = new TestServer(false))
		{
			server.On(UserData, q => "12**0**0**0**0**0");
			server.On(Conditions, q => "1");
			LogIn();
			PullUserData();
			Assert.Contains("ECHO", SongSelectScene.Wheel());
			Assert.DoesNotContain("DELTA", SongSelectScene.Wheel());
			string asked = Assert.Single(server.Requests(Conditions));
			Assert.Contains("TITLE=alpha&PLAYER_ID=42&DIFFICULTY_E=5&PERCENT=0.8", asked);
		}
	}

	[Fact]
	public void UnlockAllMakesEverySongSelectable()
	{
		SongSelectScene.Start();
		Assert.Equal(20, SongSelect.instance.songTransforms.Count);
		// The player buys unlock-all with 125 of his 200 gold; the credit server takes them.
		using (TestServer server = new TestServer(false))
		{
			server.On(Credits, q => WWW.EscapeURL("{\"success\":true,\"user\":\"tester\",\"gold\":75,\"silver\":0}"));
			LogIn();
			InGameCredits.GoldCredits = 200;
			// The confirm popup's accept.
			GlobalVars.instance.AcceptUnlockUserRequest();
			TestGame.RunUntil(() => HelperMethods.Decrypt(GlobalVars.playerUnlockAll), SongSelectScene.Minute, "unlock-all");
			EngineHost.RunFrame();
			Assert.Equal(30, SongSelect.instance.songTransforms.Count);
			Assert.Equal(new[] { "ALPHA", "BRAVO", "CHARLIE", "DELTA", "ECHO", "FOXTROT" }, SongSelectScene.Wheel().Distinct().OrderBy(t => t));
			Assert.Equal(75, InGameCredits.GoldCredits);
			Assert.Contains("\"type\":\"UNLOCK_ALL\"", Assert.Single(server.Requests(Credits)));
		}
	}
}

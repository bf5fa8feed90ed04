using TapjoyUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Offers and rewarded videos (issue 25) against the ad stand-ins, which connect but never have an ad.</summary>
public class AdsTests
{
	const int Second = 60;

	[Fact]
	public void PlaySwitchesTheAdConnectionAndResultsAdsWithNothingToShowChangeNothing()
	{
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			server.On("user_credits.php", q => "{\"success\":true,\"user\":\"" + PhoneGame.User + "\",\"gold\":500,\"silver\":0}");
			// StreamingAssets with the ads test song.
			PhoneGame.StartToSongSelect(TestGame.NewPersistentFolder(), TestGame.Data("ads"));
			PhoneGame.LogIn(PhoneGame.User, PhoneGame.Password);
			GameObject tapjoy = GameObject.FindGameObjectWithTag("Tapjoy");

			// The ad connection is off while the song plays, and back on at the results.
			SongSelectScene.PlaySelectedSong(3);
			TestGame.RunUntil(() => RenderOptions.instance != null && RenderOptions.instance.ready, 60 * Second, "the song to start");
			Assert.False(tapjoy.activeSelf);
			EvaluationGUI results = EvaluationGUI.instance;
			TestGame.RunUntil(() => results.screenActiveTime != -1, 60 * Second, "the results");
			Assert.True(tapjoy.activeSelf);

			// The results' offer and video buttons answer once their delay is over.
			EngineHost.RunFrames((int)(results.adButtonActivationDelay + 1) * Second);
			Assert.Equal(HelperConsts.GAMEPLAY_SCENE, SceneManager.GetActiveScene().buildIndex);
			float volume = AudioListener.volume;
			int gold = InGameCredits.GoldCredits;
			int creditRequests = server.Requests("user_credits.php").Count;
			results.OnHitWatchVideo();
			results.OnHitShowOffers();
			Assert.True(Tapjoy.IsConnected);
			results.OnHitShowOffers();
			EngineHost.RunFrames(10);
			Assert.Equal(volume, AudioListener.volume);
			Assert.False(AdController.inDialogue);
			Assert.False(AdController.waitingForAdCredit);
			Assert.False(AdController.instance.waitingForConfirmationUpper.activeSelf);
			Assert.Equal(gold, InGameCredits.GoldCredits);
			Assert.Equal(creditRequests, server.Requests("user_credits.php").Count);

			// Play goes on: the results lead back to song select.
			TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE, 120 * Second, "song select");
		}
	}
}

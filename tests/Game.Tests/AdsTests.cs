using UnityEngine;
using Xunit;

/// <summary>Offers and rewarded videos: the ad connection during play.</summary>
public class AdsTests
{
	const int Second = 60;

	[Fact]
	public void PlaySwitchesTheAdConnectionOffAndTheResultsBackOn()
	{
		using (TestServer server = new TestServer())
		{
			// StreamingAssets with the ads test song.
			PhoneGame.StartToSongSelect(TestGame.NewPersistentFolder(), TestGame.Data("ads"));
			GameObject tapjoy = GameObject.FindGameObjectWithTag("Tapjoy");

			// The ad connection is off while the song plays, and back on at the results.
			SongSelectScene.PlaySelectedSong(3);
			TestGame.RunUntil(() => RenderOptions.instance != null && RenderOptions.instance.ready, 60 * Second, "the song to start");
			Assert.False(tapjoy.activeSelf);
			EvaluationGUI results = EvaluationGUI.instance;
			TestGame.RunUntil(() => results.screenActiveTime != -1, 60 * Second, "the results");
			Assert.True(tapjoy.activeSelf);
		}
	}
}

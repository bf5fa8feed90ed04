using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Choosing the difficulty, paying the credits and starting the game.</summary>
public class DifficultySelectTests
{
	[Fact]
	public void DifficultyListOfASongAndBackToTheWheel()
	{
		SongSelectScene.Start(() => SaveData.SetString("lastSelectedSongName", "bravo"));
		SongSelectScene.EnterSong();

		// BRAVO plays levels 3, 6 and 9, shown as 8, 16 and 24: first a beginner copy of the easiest at 3/5 of its
		// number, then each level in the category its number reaches in Notefield.difficultyThresholds, then PRO on
		// the hardest; the pattern repeats to fill the wheel.
		DifficultyItem[] items = SongSelect.instance.difficulties.Select(t => t.GetComponent<DifficultyItem>()).ToArray();
		Assert.Equal(30, items.Length);
		Assert.Equal(new[] { 3, 3, 6, 9, 9 }, items.Take(5).Select(d => d.difficultySetting));
		Assert.Equal(new[] { 4, 8, 16, 24, 24 }, items.Take(5).Select(d => d.difficultyDisplay));
		Assert.Equal(new[] { 0, 1, 2, 3, 7 }, items.Take(5).Select(d => d.difficultyCategory));
		Assert.Equal(new[] { "Beginner", "Easy", "Normal", "Hard", "Pro" }, items.Take(5).Select(d => d.difficultyName.text));
		Assert.Equal(new[] { "4", "8", "16", "24", "24" }, items.Take(5).Select(d => d.difficultyNumber.text));
		Assert.Equal(new[] { true, false, false, false, false }, items.Take(5).Select(d => d.beginnerMode));
		Assert.Equal(new[] { false, false, false, false, true }, items.Take(5).Select(d => d.proMode));
		Assert.True(items[5].beginnerMode && items[9].proMode);

		// Back leaves the difficulty select for the song wheel, on the same song.
		SongSelectScene.Press(8);
		TestGame.RunUntil(() => GlobalVars.playerstate == state.songselect && !SongSelect.instance.controlLock, SongSelectScene.Minute, "the song wheel");
		Assert.Empty(SongSelect.instance.difficulties);
		Assert.True(SongSelect.instance.songsContainer.activeSelf);
		Assert.Equal("BRAVO", SongSelectScene.Selected().shortTitle.ToString());
	}

	[Fact]
	public void FreePlayOpensAPricedSongsDifficultySelectWithoutCredits()
	{
		SongSelectScene.Start(() => SaveData.SetString("lastSelectedSongName", "foxtrot"));
		// Free play on, as the service menu sets it.
		GlobalVars.instance.freePlay = true;
		SongSelectScene.EnterSong();
		EngineHost.RunFrames(30);
		Assert.Equal(state.difficultyselect, GlobalVars.playerstate);
		Assert.True(SongSelect.instance.difficultyContainer.activeSelf);
	}

	[Fact]
	public void WithoutCreditsTheGameDoesNotStartAndWithThemItStartsAndTakesThem()
	{
		SongSelectScene.Start(() => SaveData.SetString("lastSelectedSongName", "foxtrot"));
		Assert.Equal("FOXTROT", SongSelectScene.Selected().shortTitle.ToString());
		Assert.False(GlobalVars.instance.freePlay);

		// FOXTROT costs two credits and there are none: enter keeps the wheel, and the bubble says what is needed.
		SongSelectScene.Press(9);
		EngineHost.RunFrames(30);
		Assert.Equal(state.songselect, GlobalVars.playerstate);
		Assert.True(SongSelectGUI.instance.textBubble.gameObject.activeSelf);
		Assert.Equal(Lang.Str("select_enterlogin"), SongSelectGUI.instance.textBubbleTitleMesh.text);
		Assert.Equal("2", SongSelectGUI.instance.mobileStandardECoins.text);
		Assert.Equal(2, GlobalVars.creditsNeeded);

		// A coin is a credit: one is still short.
		GlobalVars.instance.EnterCoin();
		SongSelectScene.Press(9);
		EngineHost.RunFrames(30);
		Assert.Equal(state.songselect, GlobalVars.playerstate);
		Assert.Equal(1, GlobalVars.creditsNeeded);

		// With two the difficulty select opens; down moves from the beginner item to level 3, shown as 9.
		GlobalVars.instance.EnterCoin();
		SongSelectScene.EnterSong();
		SongSelectScene.Press(7);
		SongSelectScene.EnterDifficulty();
		Assert.Equal(3, Notefield.currentDifficulty);
		Assert.Equal(9, Notefield.currentDifficultyDisplayed);
		Assert.False(Notefield.beginnerMode);
		Assert.False(Notefield.proMode);
		Assert.Equal("foxtrot", SaveData.GetString("lastSelectedSongName"));
		Assert.Equal("FOXTROT", Scenes.gameSettings.GetComponent<SongInfo>().shortTitle.ToString());

		// The game takes its two credits.
		TestGame.RunUntil(() => InGameCredits.ArcadeCredits == 0, SongSelectScene.Minute, "the game to take its credits");
		Assert.Equal(0, SaveData.GetInt("temp-credits"));
	}
}

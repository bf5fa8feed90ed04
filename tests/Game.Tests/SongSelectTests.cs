using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Song select (scene 2) started through the startup scene with the test library of data/songselect: six charts,
/// the first three in the offline list free (ALPHA, BRAVO, CHARLIE), FOXTROT at two credits, DELTA locked until
/// level 5 and ECHO until a score goal on ALPHA is met.
/// </summary>
public static class SongSelectScene
{
	public const int Minute = 60 * 60;

	/// <summary>A new player's folder with the test library; beforeStart may set saved data before the startup scene runs.</summary>
	public static string Start(Action beforeStart = null)
	{
		string folder = TestGame.NewPersistentFolder();
		Begin(folder, beforeStart);
		return folder;
	}

	/// <summary>Song select as it shows its songs to a player, started from the startup scene with folder as the persistent folder.</summary>
	public static void Begin(string folder, Action beforeStart)
	{
		TestGame.NewProcess();
		Scenes.Setup(folder);
		EngineHost.SetFolders(folder, TestGame.Data("songselect"), null, null);
		if (beforeStart != null)
			beforeStart();
		SaveData.Save();
		EngineHost.LoadScene(HelperConsts.STARTUP_SCENE);
		WaitForSongSelect();
	}

	/// <summary>Until song select shows its songs and the loading screen over them is gone (the controls answer).</summary>
	public static void WaitForSongSelect()
	{
		TestGame.RunUntil(() => Scenes.SongSelectReady() && !GlobalVars.loadingScreenShowing, 2 * Minute, "song select");
	}

	/// <summary>Reloads song select as the game does on leaving a game (the transition scene, then scene 2).</summary>
	public static void Reload()
	{
		SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
		SceneManager.LoadScene(HelperConsts.SELECT_SCENE);
		EngineHost.RunFrame();
		WaitForSongSelect();
	}

	/// <summary>Cabinet buttons (InputOptions.neonButtons: 6 up, 7 down, 8 back, 9 enter) pressed together through the
	/// touch input, held a frame, released, then frames for the press to take effect.</summary>
	public static void Press(params int[] buttons)
	{
		foreach (int b in buttons)
			InputOptions.instance.neonTouchButtons[b] = 1;
		EngineHost.RunFrames(2);
		foreach (int b in buttons)
			InputOptions.instance.neonTouchButtons[b] = 0;
		EngineHost.RunFrames(2);
	}

	public static SongInfo Info(Transform t) { return t.GetComponent<SongInfo>(); }

	/// <summary>The short titles on the wheel in order, repeats next to each other counted once.</summary>
	public static string[] Wheel()
	{
		List<string> titles = new List<string>();
		foreach (Transform t in SongSelect.instance.songTransforms)
		{
			string title = Info(t).shortTitle.ToString();
			if (titles.Count == 0 || titles[titles.Count - 1] != title)
				titles.Add(title);
		}
		return titles.ToArray();
	}

	public static SongInfo Selected()
	{
		return Info(SongSelect.instance.songTransforms[HelperMethods.Decrypt(SongSelect.instance.selectedID)]);
	}

	/// <summary>Waits until the controls answer again after a transition.</summary>
	public static void WaitForControls()
	{
		TestGame.RunUntil(() => !SongSelect.instance.controlLock, Minute, "the controls");
	}

	/// <summary>Enter on the selected song, then waits for its difficulty select.</summary>
	public static void EnterSong()
	{
		Press(9);
		TestGame.RunUntil(() => GlobalVars.playerstate == state.difficultyselect && !SongSelect.instance.controlLock && SongSelect.instance.selectedDifficulty != null, Minute, "the difficulty select");
	}

	/// <summary>Enter on the selected difficulty, then waits for the game's scene.</summary>
	public static void EnterDifficulty()
	{
		Press(9);
		TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.GAMEPLAY_SCENE, Minute, "the game");
	}

	/// <summary>The selected song played at its level (the difficulty item that is neither beginner nor pro), as the
	/// player chooses it: enter, down to the level, enter; returns once the game's scene is loaded.</summary>
	public static void PlaySelectedSong(int level)
	{
		TestGame.RunUntil(() => !GlobalVars.loadingScreenShowing && !SongSelect.instance.controlLock, Minute, "the controls");
		EnterSong();
		Func<bool> atLevel = () =>
		{
			DifficultyItem item = SongSelect.instance.selectedDifficulty.GetComponent<DifficultyItem>();
			return item.difficultySetting == level && !item.beginnerMode && !item.proMode;
		};
		for (int i = 0; i < SongSelect.instance.difficulties.Count && !atLevel(); i++)
			Press(7);
		Assert.True(atLevel(), "no difficulty item of level " + level);
		EnterDifficulty();
	}
}

/// <summary>The song library, the wheel, browsing and the song's information.</summary>
public class SongSelectTests
{
	[Fact]
	public void WheelHoldsTheSelectableSongsInEachSortOrder()
	{
		// The popularity list as the server last gave it (upper-case short titles, most popular first).
		SongSelectScene.Start(() => File.WriteAllLines(Path.Combine(Application.persistentDataPath, "popularSongs"), new[] { "CHARLIE", "ALPHA", "BRAVO" }));
		// Six charts: the four selectable ones, padded to 30 items (five of each), in category order (last category first;
		// BRAVO, in pump and jpop, once under pump).
		Assert.Equal(30, SongSelect.instance.originalSongTransforms.Count);
		Assert.Equal(20, SongSelect.instance.songTransforms.Count);
		Assert.Equal(new[] { "FOXTROT", "CHARLIE", "BRAVO", "ALPHA" }, SongSelectScene.Wheel());
		Assert.Equal("The Amber Arcade", GlobalVars.availableSongs["BRAVO"]);

		// Both arrows step to the next order: popularity (unranked first), difficulty (hardest first), alphabetical, and round.
		string[][] orders = {
			new[] { "FOXTROT", "CHARLIE", "ALPHA", "BRAVO" },
			new[] { "BRAVO", "CHARLIE", "FOXTROT", "ALPHA" },
			new[] { "FOXTROT", "ALPHA", "CHARLIE", "BRAVO" },
			new[] { "FOXTROT", "CHARLIE", "BRAVO", "ALPHA" } };
		for (int i = 0; i < orders.Length; i++)
		{
			string selected = SongSelectScene.Selected().shortTitle.ToString();
			SongSelectScene.Press(6, 7);
			SongSelectScene.WaitForControls();
			SongSortOrder expected = (SongSortOrder)((i + 1) % 4);
			Assert.Equal(expected, SongSelect.instance.currentSongOrder);
			Assert.Equal(orders[i], SongSelectScene.Wheel());
			Assert.Equal(20, SongSelect.instance.songTransforms.Count);
			// The selection follows its song to its new place.
			Assert.Equal(selected, SongSelectScene.Selected().shortTitle.ToString());
			Assert.True(SongSelectGUI.instance.smallSortObjects[(int)expected].activeSelf);
		}
	}

	[Fact]
	public void ButtonMovesTheSelectionAndChangesTitleAndPreview()
	{
		SongSelectScene.Start(() => SaveData.SetString("lastSelectedSongName", "bravo"));
		Assert.Equal("BRAVO", SongSelectScene.Selected().shortTitle.ToString());
		UISongView view = SongSelectGUI.instance.songViews[0];
		Assert.Equal("Amber Arcade", view.titleField.text);
		Assert.Equal("The", view.superTitleField.text);
		AudioSource preview = SoundManager.instance.musicPlayer[1];
		Assert.False(preview.isPlaying);

		// Up: the song before BRAVO in category order, CHARLIE; its sample plays after the pause between songs.
		SongSelectScene.Press(6);
		SongInfo charlie = SongSelectScene.Selected();
		Assert.Equal("CHARLIE", charlie.shortTitle.ToString());
		Assert.Equal("Silver Circuit", view.titleField.text);
		Assert.Equal("(Night Mix)", view.subTitleField.text);
		TestGame.RunUntil(() => preview.isPlaying, SongSelectScene.Minute, "the preview");
		Assert.NotNull(charlie.sample);
		Assert.Same(charlie.sample, preview.clip);
		Assert.Equal("charlie-sample", preview.clip.name);

		// Down: back to BRAVO, and the preview changes to BRAVO's.
		SongSelectScene.Press(7);
		Assert.Equal("Amber Arcade", view.titleField.text);
		TestGame.RunUntil(() => preview.clip != null && preview.clip.name == "bravo-sample", SongSelectScene.Minute, "BRAVO's preview");
	}

	[Fact]
	public void LocalHighScoreAfterAGameIsReadBackIntoTheBoard()
	{
		string folder = SongSelectScene.Start(() => SaveData.SetString("lastSelectedSongName", "alpha"));
		// The game that was just played leaves its score; song select puts it on ALPHA's board.
		SongOptions.instance.lastSong = "ALPHA";
		SongOptions.instance.lastName = "RITA";
		SongOptions.instance.lastScore = 4321.5f;
		SongOptions.instance.lastPercent = 0.875f;
		SongOptions.instance.lastPro = true;
		SongSelectScene.Reload();
		Assert.Equal("RITA", SongSelectScene.Selected().highScoreName[0]);

		// The board is written when the next game starts, and read back by the next song select.
		SongSelectScene.EnterSong();
		SongSelectScene.EnterDifficulty();
		string[] file = File.ReadAllLines(Path.Combine(folder, GlobalVars.instance.highScoreFileName));
		Assert.Contains("**RITA**4321.5000**87.500000**1", file);

		// The machine starts again.
		SongSelectScene.Begin(folder, null);
		SongInfo alpha = SongSelectScene.Selected();
		Assert.Equal("ALPHA", alpha.shortTitle.ToString());
		Assert.Equal(new[] { "RITA", GlobalVars.defaultHighScoreName }, alpha.highScoreName.Take(2));
		Assert.Equal(4321.5f, alpha.highScore[0]);
		Assert.Equal(87.5f, alpha.highScorePercent[0]);
		Assert.True(alpha.highProScore[0]);
		TestGame.RunUntil(() => SongSelectGUI.instance.highScoreNames[0].text.Contains("RITA"), SongSelectScene.Minute, "the board");
	}

	[Fact]
	public void StoreButtonOpensTheSongsLink()
	{
		SongSelectScene.Start(() => SaveData.SetString("lastSelectedSongName", "alpha"));
		Scenes.songInfoButton.onClick.Invoke();
		UISongInfoDisplay window = SongSelectGUI.instance.songInfoWindow;
		Assert.True(window.gameObject.activeSelf);
		UIMusicStoreButton[] stores = window.GetComponentsInChildren<UIMusicStoreButton>(true);
		// ALPHA links to two stores: the first buttons show them, the others are hidden.
		Assert.True(stores[0].gameObject.activeSelf && stores[1].gameObject.activeSelf);
		Assert.False(stores[2].gameObject.activeSelf);
		stores[0].GetComponentInChildren<UnityEngine.UI.Button>(true).onClick.Invoke();
		stores[1].GetComponentInChildren<UnityEngine.UI.Button>(true).onClick.Invoke();
		Assert.Equal(new[] { "https://itunes.apple.com/album/moonlit-mile/id100&app=itunes", "spotify:track:4alphaTrack" }, EngineHost.openedURLs);
	}
}

using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The test chart of data/gameplay (an offline StreamingAssets folder: 25 taps at levels 2 and 5, a hold in lane 4
/// from beat 5 to 6, effects by beat), chosen in song select as the player chooses it, and the player's touches on
/// its lanes. Frames are 1/64 s and the music is 512 Hz, so a press lands exactly on a note's time.
/// </summary>
public static class GameplaySong
{
	public const int Second = 64;

	public static RenderOptions Render { get { return RenderOptions.instance; } }

	/// <summary>The song time a press is judged at (InputOptions.HitGameplayButton).</summary>
	public static double Clock
	{
		get { return RenderOptions.secondsElapsed + Render.firstBeatInSeconds + GlobalVars.instance.inputOffset; }
	}

	/// <summary>
	/// A new player starts the game from the startup scene (having taken the first control option) and, in song
	/// select, after settings (the options a player or the service menu would set; offsets are 0), chooses the chart at
	/// its upper difficulty (level 5, shown as 45). Returns once the music plays.
	/// </summary>
	public static void Start(Action settings = null, string data = null)
	{
		GlobalVars.firstStartupValue = 1;
		TestGame.StartToSongSelect(data ?? TestGame.Data("gameplay"));
		EngineHost.frameStep = 1f / Second;
		GlobalVars.instance.inputOffset = 0;
		GlobalVars.instance.videoOffset = 0;
		if (settings != null)
			settings();
		SongSelectScene.PlaySelectedSong(5);
		TestGame.RunUntil(() => Render != null && Render.ready, 30 * Second, "the song to start");
	}

	/// <summary>A copy of data/gameplay whose chart keeps its hold and has no taps.</summary>
	public static string HoldOnly()
	{
		string source = TestGame.Data("gameplay"), copy = TestGame.NewPersistentFolder();
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(copy, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		string chart = Path.Combine(copy, "all_song_instructions.nfmbundle", "gameplaytest.sm.txt");
		File.WriteAllText(chart, Regex.Replace(File.ReadAllText(chart), "^[0-3]{5}", row => row.Value.Replace('1', '0'), RegexOptions.Multiline));
		return copy;
	}

	/// <summary>Runs frames until the judged song time reaches seconds.</summary>
	public static void RunTo(double seconds)
	{
		TestGame.RunUntil(() => Clock >= seconds - 1e-4, 20 * Second, "song time " + seconds);
	}

	/// <summary>A touch on a lane for one frame.</summary>
	public static void Tap(int lane)
	{
		Scenes.touchLanes5[lane].OnPointerEnter();
		EngineHost.RunFrame();
		Scenes.touchLanes5[lane].OnPointerExit();
	}

	public static Note Tap(int index, double early)
	{
		Note note = Notefield.noteInfo[index].com;
		RunTo(note.existOnSec - early);
		Tap(note.noteType);
		return note;
	}

	/// <summary>Touches the hold's lane at its first hold note and lets go at seconds.</summary>
	public static void Hold(double releaseAt)
	{
		Note first = Notefield.holdInfo[0].com;
		RunTo(first.existOnSec);
		Scenes.touchLanes5[first.noteType].OnPointerEnter();
		RunTo(releaseAt);
		Scenes.touchLanes5[first.noteType].OnPointerExit();
	}

	/// <summary>Taps every note on time, and holds the hold's lane from its first hold note (a tap's time in this
	/// chart) past its last.</summary>
	public static void PlayPerfectly()
	{
		Note first = Notefield.holdInfo[0].com;
		Note last = Notefield.holdInfo[Notefield.holdInfo.Count - 1].com;
		InputTouchLane holdLane = Scenes.touchLanes5[first.noteType];
		for (int i = 0; i < Notefield.noteInfo.Count; i++)
		{
			Note note = Notefield.noteInfo[i].com;
			RunTo(note.existOnSec);
			if (note.existOnSec == first.existOnSec)
				holdLane.OnPointerEnter();
			if (Clock > last.existOnSec && Clock < last.existOnSec + 0.5)
				holdLane.OnPointerExit();
			Tap(note.noteType);
		}
	}

	public static void RunToResults()
	{
		TestGame.RunUntil(() => Render.gameOver, 20 * Second, "the end of the song");
	}
}

/// <summary>Playing a song: judging, score, life and the difficulty drop, holds, and quitting.</summary>
public class GameplayTests
{
	[Fact]
	public void PerfectGameScoresTheMaximumAndKeepsLife()
	{
		GameplaySong.Start();
		RenderOptions r = GameplaySong.Render;
		// The life bar is full from the start, so the first notes count.
		Assert.Equal(GlobalVars.instance.lifeMaximum, r.life);
		GameplaySong.PlayPerfectly();
		GameplaySong.RunToResults();

		Assert.Equal(25, Evaluation.notesTruePerfect);
		Assert.Equal(0, Evaluation.notesMissed);
		Assert.Equal(5, Evaluation.holdsHit);
		Assert.Equal(25 * GlobalVars.instance.maxScore + 5 * GlobalVars.instance.holdScore, Evaluation.score);
		Assert.Equal(Evaluation.instance.bestScore, Evaluation.score);
		Assert.Equal(1f, Evaluation.scorePercent);
		Assert.Equal(30, Evaluation.maxCombo);
		Assert.Equal(GlobalVars.instance.lifeMaximum, r.life);
		Assert.Equal(0, Evaluation.instance.fails);
	}

	[Theory]
	[InlineData(true, 2, 10)]
	[InlineData(false, 5, 45)]
	public void HittingNothingEmptiesLifeAndLowersDifficulty(bool lowerDifficultyOnDeath, int difficulty, int shown)
	{
		GameplaySong.Start(() => GlobalVars.instance.lowerDifficultyOnDeath = lowerDifficultyOnDeath);
		RenderOptions r = GameplaySong.Render;
		float lowest = r.life;
		int missesToEmpty = -1;
		while (!r.gameOver && EngineHost.RunFrame())
		{
			if (r.life < lowest)
				lowest = r.life;
			if (missesToEmpty < 0 && Evaluation.instance.fails > 0)
				missesToEmpty = Evaluation.notesMissed;
		}

		// At the hardest band a miss takes a third of a life: five lives go in fifteen misses.
		Assert.True(lowest <= 0);
		Assert.Equal(15, missesToEmpty);
		Assert.Equal(1, Evaluation.instance.fails);
		Assert.Equal(0, Evaluation.notesHit);
		// Each note and hold note counts once in the totals, also the ones that exploded and passed the line.
		Assert.Equal(25, Evaluation.nonholdsTotal);
		Assert.Equal(5, Evaluation.holdsTotal);
		// With the option on the game drops to the lower difficulty; without (a phone's default), the notes only explode.
		Assert.Equal(difficulty, Notefield.currentDifficulty);
		Assert.Equal(shown, Notefield.currentDifficultyDisplayed);
		// Every note was missed or exploded, none is left.
		foreach (NoteInfo note in Notefield.noteInfo)
			Assert.True(note.com.missed || note.com.exploded, note.trans.name);
	}

	// (Held to its end, a hold scores all five ticks: PerfectGameScoresTheMaximumAndKeepsLife.)
	// Also in a chart of holds alone.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void HoldScoresTheTicksHeld(bool holdOnly)
	{
		GameplaySong.Start(null, holdOnly ? GameplaySong.HoldOnly() : null);
		// The hold shows on its way to the hit line.
		GameplaySong.RunTo(Notefield.holdInfo[0].com.existOnSec - 0.25);
		Assert.True(Notefield.holdInfo[0].trans.gameObject.activeSelf);
		// Let go between the second tick (2.625 s) and the third (2.75 s).
		GameplaySong.Hold(2.65);
		GameplaySong.RunTo(3.5);

		Assert.Equal(2, Evaluation.holdsHit);
		Assert.Equal(2 * GlobalVars.instance.holdScore, Evaluation.score);
		Assert.Equal(2, Notefield.holdInfo.FindAll(h => h.com.hit).Count);
	}

	// The miss window is 0.4 s and the windows are fractions of it, squared: true perfect within 0.02 s, perfect
	// 0.04 s, good 0.12 s, then early or late up to 0.4 s (a note is gone 0.3 s after its time). A frame is 1/64 s.
	// The last note (24) is judged late too, after it has passed the hit line.
	[Theory]
	[InlineData(0, 12, "early/late")]
	[InlineData(24, -12, "early/late")]
	[InlineData(0, 4, "good")]
	[InlineData(0, -2, "perfect")]
	[InlineData(0, 1, "true perfect")]
	public void PressIsJudgedByItsTiming(int index, int framesEarly, string judgement)
	{
		GameplaySong.Start();
		for (int i = 0; i < index; i++)
			GameplaySong.Tap(i, 0);
		int truePerfect = Evaluation.notesTruePerfect;
		Note note = GameplaySong.Tap(index, framesEarly / (double)GameplaySong.Second);
		EngineHost.RunFrame();

		Assert.True(note.hit);
		Assert.Equal(judgement == "early/late" ? 1 : 0, Evaluation.notesEarlyLate);
		Assert.Equal(judgement == "good" ? 1 : 0, Evaluation.notesGood);
		Assert.Equal(judgement == "perfect" ? 1 : 0, Evaluation.notesPerfect);
		Assert.Equal(judgement == "true perfect" ? 1 : 0, Evaluation.notesTruePerfect - truePerfect);
		// An early or late press is a hit that also counts as a miss, which costs life.
		Assert.Equal(judgement == "early/late", note.earlyLate);
		Assert.Equal(judgement == "early/late" ? 1 : 0, Evaluation.notesMissed);
		Assert.Equal(judgement == "early/late", GameplaySong.Render.life < GlobalVars.instance.lifeMaximum);
		// The judgement shown: 0 perfect (and true perfect), 1 good, 2 early or late.
		int shown = judgement == "early/late" ? 2 : judgement == "good" ? 1 : 0;
		Assert.True(Scenes.gameplayGUI.evalShowStartTimes[shown] > 0);
	}

	[Fact]
	public void HoldingBackQuitsTheSong()
	{
		GameplaySong.Start();
		GameplaySong.Tap(0, 0);
		EngineHost.PressKey(KeyCode.Escape);
		TestGame.RunUntil(() => GameplaySong.Render.aborted, 4 * GameplaySong.Second, "the quit");
		EngineHost.ReleaseKey(KeyCode.Escape);
		// Back was held for holdQuitTime (from the tap on the first note).
		Assert.True(GlobalVars.instance.holdQuitTime <= GameplaySong.Clock - Notefield.noteInfo[0].com.existOnSec);
		Assert.True(Evaluation.instance.quit);
		Assert.True(GameplaySong.Render.gameOver);

		// No results and no replay: back to song select.
		Assert.False(Scenes.evaluationGUI.playerResults.gameObject.activeInHierarchy);
		TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE, 10 * GameplaySong.Second, "song select");
		Assert.False(GlobalVars.replay);
		Assert.False(EngineHost.quitRequested);
		Assert.True(Communications.lastQuit);
		Assert.Equal(10f, Communications.lastScoreSet);
	}
}

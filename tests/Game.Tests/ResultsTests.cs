using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The results screen, the replay and saving the score, after a game of the test chart (data/gameplay)
/// that hits every tap on time except two and lets the hold go: 23 true perfects, 2 misses, 230 of 255 points.
/// </summary>
public class ResultsTests
{
	static readonly int[] Skipped = { 3, 10 };

	static void PlayAllButTwo()
	{
		for (int i = 0; i < Notefield.noteInfo.Count; i++)
			if (!Skipped.Contains(i))
				GameplaySong.Tap(i, 0);
		GameplaySong.RunToResults();
		TestGame.RunUntil(() => GlobalVars.replay, 5 * GameplaySong.Second, "the results");
	}

	static void Enter()
	{
		Assert.True(Scenes.touchSelect.gameObject.activeInHierarchy);
		Scenes.touchSelect.OnPointerEnter();
		EngineHost.RunFrame();
		Scenes.touchSelect.OnPointerExit();
		TestGame.RunUntil(Scenes.SongSelectReady, 30 * GameplaySong.Second, "song select");
	}

	static string Colored(TMPro.TextMeshProUGUI text, string value)
	{
		return HelperMethods.TextColor(value, text.color);
	}

	[Fact]
	public void ResultsShowTheGameThenEnterReturnsWithTheScoreKeptLocally()
	{
		GameplaySong.Start();
		PlayAllButTwo();

		EvaluationGUI e = Scenes.evaluationGUI;
		Assert.True(e.playerResults.gameObject.activeInHierarchy);
		Assert.Equal(Colored(e.countScore, "2300"), e.countScore.text);
		// 230 / 255 = 90.196 %
		Assert.Equal(Colored(e.countPercent, "90"), e.countPercent.text);
		Assert.Equal(Colored(e.countPercentDecimal, "20"), e.countPercentDecimal.text);
		Assert.Equal("A", e.countRank.text);
		Assert.Equal("23", e.countPerfect.text);
		Assert.Equal("23", e.countTruePerfect.text);
		Assert.Equal("0", e.countGood.text);
		Assert.Equal("0", e.countEarlyLate.text);
		Assert.Equal(Colored(e.countMiss, "2"), e.countMiss.text);
		Assert.Equal("0", e.countRolls.text);
		Assert.Equal(Lang.Str("eval_finaldifficulty", 45, e.GetDifficultyLabel()), e.difficulty.text);
		Assert.Equal(Lang.Str("eval_fails", "<color=#00FFFF>0</color>"), e.countFails.text);
		// The longest combo: the last 14 taps, less the one after the second miss, which the miss's late window
		// (0.2 s, before the note is gone at 0.3 s) breaks again.
		Assert.EndsWith(HelperMethods.TextColor("13", new Color(0, 1f, 1f)), e.sidebarCombo.text);
		// The life chart (y 0..1): full, down a third of a life (of five) at each miss, then full again.
		LineRenderer chart = GameplaySong.Render.chartLine;
		Assert.True(chart.positionCount > 50);
		Assert.Equal(1f, chart.GetPosition(0).y);
		Assert.Equal(1f, chart.GetPosition(chart.positionCount - 1).y);
		float lowest = Enumerable.Range(0, chart.positionCount).Min(i => chart.GetPosition(i).y);
		Assert.InRange(lowest, 0.9f, 0.95f);
		// The last game, kept for the next start.
		Assert.Equal(2300000, SaveData.GetInt("temp-lastscore"));
		Assert.Equal(901961, SaveData.GetInt("temp-lastpercent"));
		Assert.Equal("GameplayTest", SaveData.GetString("temp-lastsong"));

		// Behind the results the recorded presses play the song again, to the same points.
		TestGame.RunUntil(() => Notefield.noteInfo[24].com.hit, 10 * GameplaySong.Second, "the replay");
		Assert.Equal(23, InputOptions.instance.buttonLogNext);
		Assert.Equal(230f, Evaluation.score);
		for (int i = 0; i < Notefield.noteInfo.Count; i++)
			Assert.Equal(!Skipped.Contains(i), Notefield.noteInfo[i].com.hit);

		// Enter leaves for song select; offline, the score goes to the song's local high scores.
		int games = SaveData.GetInt("Games");
		Enter();
		Assert.False(GlobalVars.replay);
		TestGame.RunUntil(() => SaveData.GetInt("Games") == games + 1, 5 * GameplaySong.Second, "the game counted");
		SongInfo song = SongSelect.instance.songTransforms.Select(t => t.GetComponent<SongInfo>()).First(s => s.GetUniqueName() == "gameplaytest");
		Assert.Equal(230f, song.highScore[0]);
		Assert.Equal(230f / 255 * 100, song.highScorePercent[0], 3);
	}

	[Fact]
	public void ScoreRequestCarriesTheGameAndItsHash()
	{
		Dictionary<string, string> query = new Dictionary<string, string>();
		using (TestServer server = new TestServer())
		{
			// The server has the machine's games up to 4.
			server.On("save.php", q => q["READ"] == "true" ? "4" : "OK");
			GameplaySong.Start();
			PlayAllButTwo();
			Enter();
			TestGame.RunUntil(() => server.Requests("save.php").Count == 2, 5 * GameplaySong.Second, "the score");
			Assert.Contains("READ=true&MACHINE_ID=" + GlobalVars.machineID, server.Requests("save.php")[0]);
			foreach (string pair in server.Requests("save.php")[1].Split('?')[1].Split('&'))
				query[pair.Split('=')[0]] = pair.Split('=')[1];
		}

		Assert.Equal("GameplayTest", query["TITLE"]);
		Assert.Equal("230.0000", query["SCORE"]);
		Assert.Equal("0.901961", query["PERCENT"]);
		Assert.Equal("23", query["HIT"]);
		Assert.Equal("23", query["TRUEPERFECT"]);
		Assert.Equal("0", query["PERFECT"]);
		Assert.Equal("2", query["MISS"]);
		Assert.Equal("13", query["MAXCOMBO"]);
		Assert.Equal("45", query["DIFFICULTY_S"]);
		Assert.Equal("45", query["DIFFICULTY_E"]);
		Assert.Equal("0", query["FAILS"]);
		Assert.Equal("0", query["QUIT"]);
		Assert.Equal(GlobalVars.machineID.ToString(), query["MID"]);
		// The hash: MD5 of the machine, 0, the scores and counts as sent, the salt and the game's key.
		string signed = query["MID"] + "0" + query["SCORE"] + query["PERCENT"] + query["HIT"] + query["PERFECT"] + query["MISS"]
			+ query["MAXCOMBO"] + query["DIFFICULTY_S"] + query["DIFFICULTY_E"] + query["FAILS"] + query["SALT"] + "YOUR_SECRET_KEY";
		byte[] md5 = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(signed));
		Assert.Equal(System.Convert.ToHexString(md5).ToLowerInvariant(), query["HASH"]);
	}

	[Fact]
	public void AtTheLoadLimitEnterRestartsTheGameWhichResumesTheLastGame()
	{
		// Each load of a song counts; at loadsUntilReload (1 here) leaving the results restarts the game.
		GameplaySong.Start(() => GlobalVars.instance.loadsUntilReload = 1);
		string folder = Application.persistentDataPath;
		PlayAllButTwo();
		Scenes.touchSelect.OnPointerEnter();
		EngineHost.RunFrames(2);

		Assert.True(EngineHost.quitRequested);
		Assert.Contains("i\ttemp-restart\t1", System.IO.File.ReadAllLines(System.IO.Path.Combine(folder, "savedata.txt")));

		// The next start resumes as a scheduled reboot: silently, without the I/O test, with the last game's values.
		int difficulty = Notefield.lastDifficulty;
		TestGame.NewProcess();
		Scenes.Setup(folder);
		EngineHost.SetFolders(folder, TestGame.Data("gameplay"), null, null);
		EngineHost.LoadScene(HelperConsts.STARTUP_SCENE);
		TestGame.RunUntil(Scenes.SongSelectReady, 30 * GameplaySong.Second, "song select after the reboot");
		Assert.Equal(0, SaveData.GetInt("temp-restart"));
		Assert.Equal(230f, SongOptions.instance.lastScore, 4);
		Assert.Equal(0.901961f, SongOptions.instance.lastPercent, 6);
		Assert.Equal("GameplayTest", SongOptions.instance.lastSong);
		Assert.Equal(difficulty, Notefield.lastDifficulty);
		Assert.DoesNotContain(Lang.Str("startup_loadneonfm"), Scenes.startup.loadingLog.text);
		Assert.DoesNotContain(Lang.Str("startup_iotest"), Scenes.startup.loadingLog.text);
		Assert.DoesNotContain(Lang.Str("startup_complete"), Scenes.startup.loadingLog.text);
	}
}

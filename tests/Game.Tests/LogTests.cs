using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Logs, the FPS recorder and the developer keys.</summary>
public class LogTests
{
	/// <summary>
	/// 3600 frames, a minute at 60 frames a second.
	/// </summary>
	const int Minute = 60 * 60;

	[Fact]
	public void LoggedMessagesReachTheLogBox()
	{
		TestGame.Setup();
		EngineHost.LoadScene(HelperConsts.TRANSITION_SCENE);
		Text box = Scenes.root.transform.Find("logText").GetComponent<Text>();

		Debug.Log("first");
		Debug.LogWarning("second");
		Debug.LogError("third");
		Debug.Log("fourth");

		// The newest three, coloured by kind; an error with its stack trace.
		Assert.StartsWith("<color=yellow>second</color>\n<color=red>third\n", box.text);
		// The error's stack trace names this test method.
		Assert.Contains("LoggedMessagesReachTheLogBox", box.text);
		Assert.EndsWith("</color>\n<color=white>fourth</color>\n", box.text);
		Assert.DoesNotContain("first", box.text);
	}

	[Fact]
	public void SecretCodeTurnsItsModOn()
	{
		TestGame.StartToSongSelect();
		// The lanes on a keyboard (the Bluetooth controller setting): z s x d c.
		GlobalVars.instance.bluetoothController = true;
		KeyCode[] lanes = { KeyCode.Z, KeyCode.S, KeyCode.X, KeyCode.D, KeyCode.C };
		// The code as lane indices into lanes.
		int[] mini = { 0, 2, 1, 2, 3, 2, 4, 2 };

		// A pause of two seconds within the code breaks it.
		for (int i = 0; i < mini.Length; i++)
		{
			// 150 frames is 2.5 s at 60 a second, longer than the two-second pause that breaks the
			// code.
			if (i == 4)
				EngineHost.RunFrames(150);
			TestGame.Tap(lanes[mini[i]]);
		}
		Assert.False(GlobalVars.instance.miniMode);

		foreach (int lane in mini)
			TestGame.Tap(lanes[lane]);
		Assert.True(GlobalVars.instance.miniMode);
		Assert.True(GlobalVars.instance.mods[2].activeSelf);
	}

	[Fact]
	public void FpsRecorderKeyShowsFrameTimes()
	{
		TestGame.StartToSongSelect();
		ShowFPS fps = ShowFPS.instance;
		Assert.False(fps.parentGameObject.activeSelf);

		// Shift stays held for the whole P press.
		EngineHost.PressKey(KeyCode.LeftShift);
		TestGame.Tap(KeyCode.P);
		Assert.True(fps.parentGameObject.activeSelf);
		EngineHost.RunFrames(30);
		// A frame is 1/60 s.
		Assert.Equal("60", fps.avgFPStext.text);
		// 1000 ms / 60 = 16.67 ms.
		Assert.Equal("16.67", fps.thisMStext.text);

		TestGame.Tap(KeyCode.P);
		EngineHost.ReleaseKey(KeyCode.LeftShift);
		Assert.False(fps.parentGameObject.activeSelf);
	}

	[Fact]
	public void FinishedGameIsInTheLocalGameLogAndSent()
	{
		using (TestServer server = new TestServer())
		{
			TestGame.StartToSongSelect();
			string log = Path.Combine(Application.persistentDataPath, "logs", "games.txt");
			// A fresh data folder has no game log yet.
			Assert.False(File.Exists(log));

			// A game played to its end (no note pressed), through the results and the replay, back to song select.
			SongSelectScene.PlaySelectedSong(3);
			TestGame.RunUntil(() => RenderOptions.instance != null, Minute, "gameplay");
			// Five minutes of frames cover the song, the results and the replay.
			TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE, 5 * Minute, "the way back to song select");
			TestGame.RunUntil(() => File.Exists(log), Minute, "the game log");

			string[] lines = File.ReadAllLines(log);
			Assert.Single(lines);
			// The first game is numbered 0.
			Assert.StartsWith("0\tGAMENO=0&", lines[0]);
			Assert.Contains("&TITLE=Starter&", lines[0]);
			Assert.Contains("&MISS=" + Communications.lastNotesMissed + "&", lines[0]);
			Assert.Equal(1, SaveData.GetInt("Games"));
			// The same query reaches the server's save.php.
			TestGame.RunUntil(() => server.Requests("save.php").Exists(r => r.Contains("&TITLE=Starter&")), Minute, "the score request");
		}
	}

	[Fact]
	public void AutoplayKeyMakesGameplayJudgeTheNotes()
	{
		TestGame.StartToSongSelect();
		EngineHost.PressKey(KeyCode.LeftShift);
		TestGame.Tap(KeyCode.U);
		EngineHost.ReleaseKey(KeyCode.LeftShift);
		Assert.True(GlobalVars.autoplay);

		SongSelectScene.PlaySelectedSong(3);
		TestGame.RunUntil(() => RenderOptions.instance != null && RenderOptions.instance.ready, Minute, "the song to start");
		TestGame.RunUntil(() => EvaluationGUI.instance.screenActiveTime > 0, 2 * Minute, "the results");
		Assert.True(Communications.lastNotesHit > 0);
		Assert.Equal(0, Communications.lastNotesMissed);
	}
}

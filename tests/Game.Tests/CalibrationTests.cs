using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Calibration, scene 6: the audio rounds measure the taps, the results are kept, redone or saved.</summary>
public class CalibrationTests
{
	// 64 frames a second: a beat at 64 bpm is 60 frames and at 128 bpm 30, so taps land exactly where they are aimed.
	const float FrameStep = 1f / 64f;
	const int Minute = 64 * 60;
	// Taps 6/64 s (about 94 ms) after each beat.
	const double Late = 6.0 / 64.0;

	static Calibration Cal { get { return Scenes.calibration; } }

	static int Stage { get { return Cal.testStage; } }

	static bool InCalibration()
	{
		return SceneManager.GetActiveScene().buildIndex == HelperConsts.CALIBRATION_SCENE && Cal;
	}

	// A touch on the tap button: the pointer enters it, and leaves a frame later.
	static void Tap()
	{
		Cal.TapOnPointerEnter();
		EngineHost.RunFrame();
		Cal.TapOnPointerExit();
	}

	// Taps lateness(n) seconds after each beat of the round that is playing (a beat falls every 60/bpm s of
	// the track), after the first 3.5 s in which taps don't count, until the round ends or maxTaps are made.
	// Returns the number of taps made.
	static int TapRound(Func<int, double> lateness, int maxTaps)
	{
		int stage = Stage;
		double beat = 60.0 / Cal.bpm;
		int next = (int)Math.Ceiling(3.5 / beat);
		int taps = 0;
		while (Stage == stage && taps < maxTaps)
		{
			double at = next * beat + lateness(taps);
			TestGame.RunUntil(() => Cal.songSource.time >= at - 1e-4, Minute, "beat " + next);
			Tap();
			taps++;
			next++;
		}
		return taps;
	}

	static void Back()
	{
		TestGame.Tap(KeyCode.Escape);
	}

	static void ShowsDecision()
	{
		TestGame.RunUntil(() => Scenes.calibrationDecisionButtons[2].gameObject.activeInHierarchy, Minute, "the decision buttons");
	}

	// The first start with calibration accepted on the title: the startup scene then loads scene 6.
	static void StartCalibration(int savedInputOffset = 0, int savedVideoOffset = 0)
	{
		TestGame.Setup();
		if (savedInputOffset != 0)
		{
			// A returning player (the device's first-start defaults were applied long ago) with saved offsets.
			SaveData.SetInt("temp-initialsetup", 1);
			SaveData.SetInt("options-main-offsetinputint", savedInputOffset);
			SaveData.SetInt("options-main-offsetvideoint", savedVideoOffset);
			SaveData.Save();
		}
		EngineHost.frameStep = FrameStep;
		Startup.loadCalibration = true;
		EngineHost.LoadScene(HelperConsts.STARTUP_SCENE);
		TestGame.RunUntil(InCalibration, 2 * Minute, "the calibration scene");
		// Start runs in the first frame of the scene.
		EngineHost.RunFrame();
	}

	[Fact]
	public void TapsAfterEachBeatGiveThatOffsetAndSavingKeepsIt()
	{
		StartCalibration();
		Assert.False(GlobalVars.instance.autoOffset);
		Assert.Equal(0, SaveData.GetInt("first-time-playing"));
		float savedVideoOffset = GlobalVars.instance.videoOffset;

		// Round one (64 bpm) ends at the tenth consistent tap, round two (128 bpm) at the thirtieth.
		Assert.Equal(0, Stage);
		Assert.Equal(10, TapRound(n => Late, 100));
		Assert.Equal(1, Stage);
		Assert.Equal(128f, Cal.bpm);
		Assert.Equal(30, TapRound(n => Late, 100));
		Assert.Equal(2, Stage);
		// The video round shows its instructions.
		Assert.StartsWith(Lang.Str("mob_calibration_round3"), Cal.systemMessage.text);

		// The video round, by hand: from the saved video offset, two steps of +10 ms, then confirm.
		Assert.True(Scenes.videoOffsetUpButton.gameObject.activeInHierarchy);
		Scenes.videoOffsetUpButton.onClick.Invoke();
		Scenes.videoOffsetUpButton.onClick.Invoke();
		Scenes.confirmVideoOffsetButton.onClick.Invoke();
		Assert.Equal(3, Stage);
		Assert.Equal(((savedVideoOffset + 0.02f) * 1000).ToString("F0"), Cal.results[4].text);

		ShowsDecision();
		Scenes.calibrationDecisionButtons[2].onClick.Invoke();
		EngineHost.RunFrame();
		Assert.Equal(HelperConsts.SERVICE_SCENE, SceneManager.GetActiveScene().buildIndex);
		// Tapping late gives a negative offset; the game reads a tap at its frame's audio position, which its
		// time estimate keeps a frame ahead, so the offset is found to within a frame.
		Assert.Equal(-Late, GlobalVars.instance.inputOffset, 0.02);
		Assert.Equal(savedVideoOffset + 0.02, GlobalVars.instance.videoOffset, 0.001);
		Assert.Equal(Mathf.RoundToInt(GlobalVars.instance.inputOffset * 10000), SaveData.GetInt("options-main-offsetinputint"));
		Assert.Equal(Mathf.RoundToInt(GlobalVars.instance.videoOffset * 10000), SaveData.GetInt("options-main-offsetvideoint"));
		Assert.True(GlobalVars.instance.autoOffset);
	}

	[Fact]
	public void InconsistentTapsDontFinishTheRound()
	{
		StartCalibration();
		// 40 ms early and late by turns: each tap lies outside the ~31.6 ms band around their mean.
		TapRound(n => n % 2 == 0 ? 0.04 : -0.04, 24);
		Assert.Equal(0, Stage);
		Assert.False(Cal.resultsWindow.activeSelf);
	}

	[Fact]
	public void SkippingEachRoundKeepsTheSavedOffsets()
	{
		StartCalibration(-300, 500);
		Assert.Equal(-0.03f, GlobalVars.instance.inputOffset, 4);

		// Back skips round one, round two and the video round, then the results offer keep / redo / save.
		Back();
		Assert.Equal(1, Stage);
		// A consistent start of round two is dropped when that round is skipped too.
		TapRound(n => Late, 5);
		Back();
		Assert.Equal(2, Stage);
		Back();
		Assert.Equal(3, Stage);
		Assert.Equal("-30", Cal.results[5].text);
		Assert.Equal("50", Cal.results[4].text);

		// Redo starts again at round one.
		ShowsDecision();
		Scenes.calibrationDecisionButtons[1].onClick.Invoke();
		Assert.Equal(0, Stage);
		Assert.True(Cal.touchInput.activeSelf);
		Back();
		Back();
		Back();
		Assert.Equal(3, Stage);
		ShowsDecision();
		Scenes.calibrationDecisionButtons[2].onClick.Invoke();
		EngineHost.RunFrame();
		Assert.Equal(HelperConsts.SERVICE_SCENE, SceneManager.GetActiveScene().buildIndex);
		Assert.Equal(-300, SaveData.GetInt("options-main-offsetinputint"));
		Assert.Equal(500, SaveData.GetInt("options-main-offsetvideoint"));
	}
}

using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game as a new player would: a fresh persistent folder, the title scene, then the taps a
/// first-time player makes there (start, the first control option, no calibration). The game's own code goes
/// on through the startup scene to song select. Each text the game sets on screen is printed as it changes
/// (with PLAYER_LOG=1 in the environment, the game's log too).
/// </summary>
public static class Program
{
	// At 60 frames a second: each wait gives up after a minute.
	const int WaitFrames = 60 * 60;

	public static int Main(string[] args)
	{
		string persistent = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
		Scenes.Setup(persistent);
		EngineHost.logEcho = Environment.GetEnvironmentVariable("PLAYER_LOG") == "1";
		TextDisplay.onTextChanged = Show;
		try
		{
			EngineHost.LoadScene(HelperConsts.TITLE_SCENE);
			// The start button answers once the version check is ready, when it reads "start".
			if (!Wait("the start button", () => Scenes.title.startText.text == Lang.Str("title_start")))
				return 1;
			Tap(Scenes.startButton);
			if (!Wait("the control options", () => Scenes.controlOptionButtons[0].gameObject.activeInHierarchy))
				return 1;
			Tap(Scenes.controlOptionButtons[0]);
			if (!Wait("the calibration suggestion", () => Scenes.refuseCalibrationButton.gameObject.activeInHierarchy))
				return 1;
			Tap(Scenes.refuseCalibrationButton);
			if (!Wait("song select", Scenes.SongSelectReady))
				return 1;
			Console.WriteLine("Song select is showing its songs (" + string.Join(", ", GlobalVars.availableSongs.Values) + ") after " + Time.frameCount + " frames.");
			return 0;
		}
		finally
		{
			if (Directory.Exists(persistent))
				Directory.Delete(persistent, true);
		}
	}

	// A text on screen: one whose object is shown.
	static void Show(Component text, string value)
	{
		if (text.gameObject.activeInHierarchy)
			Console.WriteLine("[" + text.name + "] " + (value ?? "").Replace("\n", " | "));
	}

	static void Tap(UnityEngine.UI.Button button)
	{
		Console.WriteLine("(tap " + button.name + ")");
		button.onClick.Invoke();
	}

	static bool Wait(string what, Func<bool> condition)
	{
		if (EngineHost.RunUntil(condition, WaitFrames))
			return true;
		if (EngineHost.quitRequested)
			Console.WriteLine("The game quit while waiting for " + what + ".");
		else
			Console.WriteLine("Gave up waiting for " + what + " after " + Time.frameCount + " frames.");
		return false;
	}
}

using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Scene 6, calibration: Calibration with its texts, the tap button (touchInput), the results window with the
/// keep / redo / save buttons (MakeDecision 0, 1, 2), the manual video offset controls and the three calibration
/// tracks (64 bpm, 128 bpm, and 64 bpm for the video round).
/// </summary>
public static partial class Scenes
{
	public static Calibration calibration;
	/// <summary>Keep, redo and save (Calibration.MakeDecision 0, 1, 2), in the results window's decision row.</summary>
	public static Button[] calibrationDecisionButtons;
	/// <summary>The manual video offset: -10 ms, +10 ms (OnHitAdjustVideoOffset) and confirm (OnHitConfirmManualOffset).</summary>
	public static Button videoOffsetDownButton;
	public static Button videoOffsetUpButton;
	public static Button confirmVideoOffsetButton;
	/// <summary>Switches between the manual and the tap-along video round (OnHitVideoModeToggle).</summary>
	public static Button videoModeButton;

	// The tracks are a minute long, at the engine's usual rate.
	const int CalibrationTrackRate = 44100;
	const int CalibrationTrackSeconds = 60;

	static void BuildCalibration()
	{
		calibration = CreateUI<Calibration>("Calibration", null);
		calibration.gameObject.AddComponent<Canvas>();
		Transform t = calibration.transform;
		Calibration c = calibration;

		// The tap button: Start reads its Button, and the manual video round hides its Image.
		c.touchInput.AddComponent<Image>();
		c.touchInput.AddComponent<Button>();
		c.textItems = Parts<TextMeshProUGUI>("text", t, 5);
		c.tapTextTrans = c.textItems[1].transform;
		c.resultsLabels = Parts<TextMeshProUGUI>("resultLabel", c.resultsWindow.transform, 6);
		c.results = Parts<TextMeshProUGUI>("result", c.resultsWindow.transform, 6);
		c.systemMessageTrans = c.systemMessage.transform;

		c.songClip = new AudioClip[3];
		for (int i = 0; i < c.songClip.Length; i++)
			c.songClip[i] = AudioClip.Create("calibration" + i, CalibrationTrackRate * CalibrationTrackSeconds, 2, CalibrationTrackRate, false);

		calibrationDecisionButtons = new Button[3];
		for (int i = 0; i < 3; i++)
		{
			int choice = i;
			calibrationDecisionButtons[i] = CreateButton("Decision" + choice, c.resultsDecision.transform, () => calibration.MakeDecision(choice));
		}
		videoOffsetDownButton = CreateButton("VideoOffsetDown", c.manualVideoControls.transform, () => calibration.OnHitAdjustVideoOffset(-0.01f));
		videoOffsetUpButton = CreateButton("VideoOffsetUp", c.manualVideoControls.transform, () => calibration.OnHitAdjustVideoOffset(0.01f));
		confirmVideoOffsetButton = CreateButton("ConfirmVideoOffset", c.manualVideoControls.transform, c.OnHitConfirmManualOffset);
		videoModeButton = CreateButton("VideoMode", c.videoOffsetMode.transform, c.OnHitVideoModeToggle);
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 0, the title: titlescreen with its texts and windows, the on-screen buttons wired to its callbacks,
/// and BundleVersionCheck (whose Start checks the version in this scene only).
/// </summary>
public static partial class Scenes
{
	public static titlescreen title;
	/// <summary>Start (titlescreen.TouchStartButton).</summary>
	public static Button startButton;
	/// <summary>The first-start control options 1, 2 and 3 (titlescreen.ControlOptionSelect), in the control option window.</summary>
	public static Button[] controlOptionButtons;
	/// <summary>The calibration suggestion's answers (OnHitAcceptCalibrate / OnHitRefuseCalibrate), in the calibration window.</summary>
	public static Button acceptCalibrationButton;
	public static Button refuseCalibrationButton;
	/// <summary>The arcade QR login (OnHitArcadeLogin) and the arcade finder (OpenArcadeFinder).</summary>
	public static Button arcadeLoginButton;
	public static Button arcadeFinderButton;

	static void BuildTitle()
	{
		title = CreateUI<titlescreen>("Title", null);
		title.gameObject.AddComponent<Canvas>();
		Transform t = title.transform;
		title.defaultRegionTags = new string[] { "Feel the beat.", "Feel the beat, America.", "Feel the beat, Korea.", "Feel the beat, Britain." };
		title.commonRandomTags = new string[] { "Five lanes, one rhythm.", "Every note counts.", "Turn it up." };
		title.rareRandomTags = new string[] { "A rare line for a regular player." };
		// The white splash fades in over one second when the game starts, from a hidden start.
		title.fadeOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		title.whiteSplash.color = Color.white;
		title.whiteSplash.gameObject.SetActive(false);

		startButton = CreateButton("StartButton", t, title.TouchStartButton);
		title.startText.transform.SetParent(startButton.transform, false);

		controlOptionButtons = new Button[3];
		for (int i = 0; i < 3; i++)
		{
			int controlType = i + 1;
			controlOptionButtons[i] = CreateButton("ControlOption" + controlType, title.controlOptionWindow, () => title.ControlOptionSelect(controlType));
		}
		title.controlOptionImages = new Image[] { controlOptionButtons[0].GetComponent<Image>(), controlOptionButtons[1].GetComponent<Image>() };

		acceptCalibrationButton = CreateButton("AcceptCalibration", title.calibrationWindow, title.OnHitAcceptCalibrate);
		refuseCalibrationButton = CreateButton("RefuseCalibration", title.calibrationWindow, title.OnHitRefuseCalibrate);

		arcadeLoginButton = title.arcadeScannerButton;
		arcadeLoginButton.onClick.AddListener(title.OnHitArcadeLogin);
		arcadeFinderButton = CreateButton("ArcadeFinder", title.socialMediaWindow, title.OpenArcadeFinder);

		BundleVersionCheck check = CreateUI<BundleVersionCheck>("BundleVersionCheck", t);
		SetField(check, "localBundleVersion", "1.0.0");
	}
}

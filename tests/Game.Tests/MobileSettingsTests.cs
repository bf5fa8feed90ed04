using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The phone settings menus of scene 4, driven through Service's UI callbacks: the menus edit
/// working copies that SetSettings writes to GlobalVars and saves. Menus: 0 main, 1 list, 2 graphics,
/// 3 gameplay, 4 controls, 5 debug, 6 system.
/// </summary>
public class MobileSettingsTests
{
	[Fact]
	public void SavedOptionIsInGlobalVarsAndSavedWhileRestoreDropsAnUnsavedChange()
	{
		Service service = ServiceScene.Open();
		bool twoD = GlobalVars.instance.use2dNotes;

		// Graphics option 1, 2D notes: only the working copy changes until it is saved.
		ServiceScene.Menu(service, 2);
		service.MobileChangeOption(1);
		Assert.Equal(twoD, GlobalVars.instance.use2dNotes);
		service.MobileSaveSettings();
		Assert.Equal(!twoD, GlobalVars.instance.use2dNotes);
		Assert.Equal(twoD ? 0 : 1, SaveData.GetInt("options-quality-use2dNotes"));
		ServiceScene.Menu(service, 1);

		// Changed again and left without saving: the next save writes the stored value back.
		ServiceScene.Menu(service, 2);
		service.MobileChangeOption(1);
		service.MobileRestoreSettings();
		ServiceScene.Menu(service, 1);
		ServiceScene.Menu(service, 2);
		service.MobileSaveSettings();
		Assert.Equal(!twoD, GlobalVars.instance.use2dNotes);
		Assert.Equal(twoD ? 0 : 1, SaveData.GetInt("options-quality-use2dNotes"));
	}

	[Fact]
	public void InputAfterConfigButtonBecomesThatButton()
	{
		Service service = ServiceScene.OpenWithCabinetKeys();
		ServiceScene.Menu(service, 4);

		// Button 9 (enter) becomes Space, shown on label 6 while the menu waits for it.
		service.MobileConfigButton(9);
		Assert.True(service.mobileControlDisplays[3].activeSelf);
		TestGame.Tap(KeyCode.Space);
		Assert.False(service.mobileControlDisplays[3].activeSelf);
		Assert.Equal("Space", service.mobileControlLabels[6].text);

		// Button 6 (up) becomes a joystick axis pushed below zero.
		service.MobileConfigButton(6);
		EngineHost.SetAxis("JoyAxis3", -1f);
		EngineHost.RunFrames(10);
		EngineHost.SetAxis("JoyAxis3", 0f);
		// Each frame the axis was held started a capture; the first took it, the others end within 0.1 s.
		EngineHost.RunFrames(10);
		Assert.Equal("JoyAxis3-", service.mobileControlLabels[3].text);

		// A cancel before the input is taken keeps the old key.
		service.MobileConfigButton(7);
		EngineHost.PressKey(KeyCode.A);
		EngineHost.RunFrames(1);
		service.MobileConfigCancel();
		EngineHost.ReleaseKey(KeyCode.A);
		EngineHost.RunFrames(10);
		Assert.Equal("DownArrow", service.mobileControlLabels[4].text);

		service.MobileSaveSettings();
		Assert.Equal(KeyCode.Space, GlobalVars.instance.bluetoothKeys[9]);
		Assert.Equal(KeyCode.None, GlobalVars.instance.bluetoothKeys[6]);
		string[] saved = SaveData.GetString("options-devicesettings-bluetoothSettings").Split(',');
		Assert.Equal(new[] { "JoyAxis3-", "274", "92", "32" }, saved[6..10]);

		// Space and the axis now drive enter and up; Return no longer does.
		EngineHost.PressKey(KeyCode.Space);
		EngineHost.SetAxis("JoyAxis3", -1f);
		EngineHost.RunFrames(1);
		Assert.Equal(1f, InputOptions.instance.neonButtons[9]);
		Assert.Equal(1f, InputOptions.instance.neonButtons[6]);
		EngineHost.ReleaseKey(KeyCode.Space);
		EngineHost.SetAxis("JoyAxis3", 0f);
		EngineHost.PressKey(KeyCode.Return);
		EngineHost.RunFrames(1);
		Assert.Equal(0f, InputOptions.instance.neonButtons[9]);
		EngineHost.ReleaseKey(KeyCode.Return);
	}

	[Fact]
	public void OffsetsTypedInMillisecondsAreStoredInSeconds()
	{
		Service service = ServiceScene.Open();
		service.mobileMainOptionFields[0].text = "35";
		service.MobileSetOffsetVideo();
		service.mobileMainOptionFields[1].text = "-20";
		service.MobileSetOffsetInput();

		// Text that is not a number puts the value in hand back in the field.
		service.mobileMainOptionFields[0].text = "fast";
		service.MobileSetOffsetVideo();
		Assert.Equal("35", service.mobileMainOptionFields[0].text);

		// Saving on the main menu also leaves for song select.
		service.MobileSaveSettings();
		Assert.Equal(0.035f, GlobalVars.instance.videoOffset);
		Assert.Equal(-0.02f, GlobalVars.instance.inputOffset);
		Assert.Equal(350, SaveData.GetInt("options-main-offsetvideoint"));
		Assert.Equal(-200, SaveData.GetInt("options-main-offsetinputint"));
		TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE, 600, "song select");
	}

	[Fact]
	public void ResetDefaultsResetsTheMenuShownAndResetAllEveryMenu()
	{
		Service service = ServiceScene.Open();
		Assert.False(GlobalVars.instance.lowerDifficultyOnDeath);
		Assert.False(GlobalVars.instance.stereoAudio);
		ServiceScene.Menu(service, 3);
		service.MobileChangeOption(2);
		ServiceScene.Menu(service, 6);
		service.MobileChangeOption(3);

		ServiceScene.Menu(service, 3);
		service.MobileResetDefaults();
		service.MobileSaveSettings();
		Assert.False(GlobalVars.instance.lowerDifficultyOnDeath);
		Assert.True(GlobalVars.instance.stereoAudio);
		// Saving goes back to the list of menus.
		ServiceScene.Menu(service, 1);

		ServiceScene.Menu(service, 6);
		service.MobileResetDefaultsAll();
		service.MobileSaveSettings();
		Assert.False(GlobalVars.instance.stereoAudio);
	}

	[Fact]
	public void HoldingTheDebugTimerTwoSecondsOpensTheDebugMenu()
	{
		Service service = ServiceScene.Open();
		service.MobileStartDebugTimer();
		EngineHost.RunFrames(90);
		service.MobileResetDebugTimer();
		EngineHost.RunFrames(90);
		Assert.True(ServiceScene.Showing(service, 0));

		service.MobileStartDebugTimer();
		TestGame.RunUntil(() => ServiceScene.Showing(service, 5), 135, "the debug menu");
	}

	[Fact]
	public void BugReportMailsTheDebugText()
	{
		Service service = ServiceScene.Open();
		service.MobileSendBugReport();

		string mail = Assert.Single(EngineHost.openedURLs);
		Assert.StartsWith("mailto:bugs@rhythm-arcade.example?subject=Mobile%20bug%20report&body=I%27d%20like%20to%20report", mail);
		Assert.DoesNotContain("+", mail);
		string body = WWW.UnEscapeURL(mail.Substring(mail.IndexOf("&body=") + 6));
		Assert.Contains("======DEBUG DATA======", body);
		Assert.Contains("Loads since startup", body);
	}

	[Fact]
	public void CalibrationButtonAsksForTheCalibrationScene()
	{
		Service service = ServiceScene.Open();
		service.MobileCalibration();
		EngineHost.RunFrames(1);
		Assert.Equal(HelperConsts.CALIBRATION_SCENE, SceneManager.GetActiveScene().buildIndex);
	}
}

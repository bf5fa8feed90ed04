using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start: title to song select as a new player, and the startup scene's own rules.</summary>
public class StartupTests
{
	const int Minute = 60 * 60;

	static bool InSongSelect()
	{
		return SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE;
	}

	[Fact]
	public void NewPlayerGoesFromTitleToSongSelect()
	{
		TestGame.Setup();
		EngineHost.LoadScene(HelperConsts.TITLE_SCENE);
		TestGame.RunUntil(() => Scenes.title.startText.text == Lang.Str("title_start"), Minute, "the start button");
		Assert.False(BundleVersionCheck.serverContactSuccess);

		Scenes.startButton.onClick.Invoke();
		Assert.True(Scenes.controlOptionButtons[0].gameObject.activeInHierarchy);
		Scenes.controlOptionButtons[0].onClick.Invoke();
		TestGame.RunUntil(() => Scenes.refuseCalibrationButton.gameObject.activeInHierarchy, Minute, "the calibration suggestion");
		Scenes.refuseCalibrationButton.onClick.Invoke();
		TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.STARTUP_SCENE, Minute, "the startup scene");
		Assert.Equal(0, SaveData.GetInt("first-time-playing"));

		TestGame.RunUntil(Scenes.SongSelectReady, 2 * Minute, "song select");
		Assert.False(Startup.loadCalibration);
		Assert.False(GlobalVars.online);
		Assert.EndsWith(Lang.Str("startup_complete"), Scenes.startup.loadingLog.text);
		// The first control option: no on-screen controller, notes at the side, speed 1.
		Assert.False(GlobalVars.instance.onScreenController);
		Assert.Equal(1f, SongOptions.instance.speedNewMultiplier);
		// The root lives on; the offline list named the one song of StreamingAssets.
		Assert.True(Scenes.root);
		Assert.Equal("STARTER", SongInfo.freeSongList[0].ToString());
	}

	[Theory]
	[InlineData(1, false, 1f)]
	[InlineData(2, true, 1.5f)]
	[InlineData(3, true, -1.5f)]
	public void StartupScene(int preset, bool onScreenController, float speed)
	{
		// A first start with a stored I/O test value and the control preset chosen on the title.
		TestGame.Setup();
		SaveData.SetInt("test-io", 5);
		SaveData.Save();
		GlobalVars.firstStartupValue = preset;
		System.Collections.Generic.List<string> shown = new System.Collections.Generic.List<string>();
		TextDisplay.onTextChanged = (text, value) => { if (text == Scenes.startup.loadingLog) shown.Add(value); };
		try
		{
			EngineHost.LoadScene(HelperConsts.STARTUP_SCENE);
			TestGame.RunUntil(InSongSelect, 2 * Minute, "song select");
		}
		finally
		{
			TextDisplay.onTextChanged = null;
		}

		// The log keeps its last three lines; offline, they end with the service menu hint and the end of the start.
		Assert.All(shown, value => Assert.Equal(3, value.Split('\n').Length));
		Assert.Equal(new[] { Lang.Str("startup_offline"), Lang.Str("startup_serviceconnect"), Lang.Str("startup_complete") },
			Scenes.startup.loadingLog.text.Split('\n'));
		// The I/O test shows the stored value and a new one, 10 to 98, that it saves.
		int io = SaveData.GetInt("test-io");
		Assert.InRange(io, 10, 98);
		Assert.Contains(shown, value => value.EndsWith(Lang.Str("startup_iotest") + ": stored(5), new(" + io + ")"));
		Assert.Equal(onScreenController, GlobalVars.instance.onScreenController);
		Assert.Equal(onScreenController, GlobalVars.instance.centerNotes);
		Assert.Equal(speed, SongOptions.instance.speedNewMultiplier);
		Assert.Equal(speed, SongOptions.instance.speedCurrentMultiplier);
		Assert.Equal(0, GlobalVars.firstStartupValue);
		Assert.Equal(onScreenController ? 1 : 0, SaveData.GetInt("options-devicesettings-osc"));
	}
}

using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Settings, save data and the operator's preference files.</summary>
public class SettingsTests
{
	const int Minute = 60 * 60;

	// A start of the game (a new process) on this persistent folder, from the startup scene (which loads the settings)
	// to song select.
	static void Run(string persistent, string deviceModel)
	{
		TestGame.NewProcess();
		Scenes.Setup(persistent);
		EngineHost.deviceModel = deviceModel;
		EngineHost.LoadScene(HelperConsts.STARTUP_SCENE);
		TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE, 2 * Minute, "song select");
	}

	[Fact]
	public void SettingsSavedInOneRunComeBackInTheNext()
	{
		// The first run on a known phone takes its defaults.
		string first = TestGame.NewPersistentFolder();
		Run(first, "iPhone8,1");
		GlobalVars vars = GlobalVars.instance;
		Assert.Equal(-0.206f, vars.inputOffset, 4);
		Assert.Equal(1, vars.lodMin);
		Assert.True(vars.notePhysics);

		vars.videoOffset = 0.05f;
		vars.noTwoHits = true;
		vars.notePhysics = false;
		vars.redemptionTickets = 42;
		vars.networkSSID = "ArcadeNet";
		vars.networkMode = NetworkMode.offline;
		GlobalVars.playerNoteSpeed = 1.25f;
		vars.SaveSettings();

		// The next run reads the file that the first one left (in a new process nothing else is there).
		string second = TestGame.NewPersistentFolder();
		File.Copy(Path.Combine(first, "savedata.txt"), Path.Combine(second, "savedata.txt"));
		Run(second, "stand-in device");
		vars = GlobalVars.instance;
		Assert.Equal(-0.206f, vars.inputOffset, 4);
		Assert.Equal(0.05f, vars.videoOffset, 4);
		Assert.Equal(1, vars.lodMin);
		Assert.True(vars.noTwoHits);
		Assert.False(vars.notePhysics);
		Assert.Equal(42, vars.redemptionTickets);
		Assert.Equal("ArcadeNet", vars.networkSSID);
		Assert.Equal(1.25f, GlobalVars.playerNoteSpeed);
		Assert.Equal(1.25f, SongOptions.instance.speedNewMultiplier);
		// The network mode is stored but always starts wired.
		Assert.Equal(NetworkMode.wired, vars.networkMode);

		// Another program rewrites the store while the game runs and raises its flag: the game's next poll (every 5 s)
		// takes the change in and lowers the flag on disk.
		string store = Path.Combine(second, "savedata.txt");
		Assert.Equal(2, vars.redemptionSpins);
		string[] lines = File.ReadAllLines(store);
		for (int i = 0; i < lines.Length; i++)
			if (lines[i].StartsWith("i\toptions-coin-redemption-spins\t"))
				lines[i] = "i\toptions-coin-redemption-spins\t8";
			else if (lines[i].StartsWith("i\texternal-prefs-update\t"))
				lines[i] = "i\texternal-prefs-update\t1";
		File.WriteAllLines(store, lines);
		TestGame.RunUntil(() => vars.redemptionSpins == 8, 6 * 60, "the outside change");
		Assert.Contains("i\texternal-prefs-update\t0", File.ReadAllLines(store));
	}

	[Fact]
	public void PreferenceFilesApplyInOrderAndTheUpdateFileOnlyOnce()
	{
		string persistent = TestGame.NewPersistentFolder();
		// The files are read from the working folder.
		string work = Path.Combine(persistent, "work");
		Directory.CreateDirectory(work);
		File.WriteAllLines(Path.Combine(work, "prefs-defaults.txt"), new[] {
			"options-coin-redemption-tickets,11,int",
			"options-coin-redemption-spins,4,int",
			"options-network-SSID,DefaultNet,string" });
		File.WriteAllLines(Path.Combine(work, "prefs-installed.txt"), new[] {
			"options-coin-redemption-spins,5,int",
			"options-network-SSID,InstalledNet,string",
			"options-coin-redemption-skilllow,7",
			"custom-flag,1,bool" });
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(work);
		try
		{
			Run(persistent, "stand-in device");
			GlobalVars vars = GlobalVars.instance;

			// The operator's reset to arcade defaults applies the defaults file only.
			vars.LoadArcadeDefaults();
			Assert.Equal(11, vars.redemptionTickets);
			Assert.Equal(4, vars.redemptionSpins);
			Assert.Equal("DefaultNet", vars.networkSSID);
			Assert.Equal(5, vars.redemptionSkillLow);

			// An update pack's prefs.txt is applied, over the other two, when the machine is idle.
			File.WriteAllLines("prefs.txt", new[] {
				"options-network-SSID,UpdateNet,string",
				"options-coin-redemption-skillhigh,abc,int",
				"operator-note,hello,string" });
			vars.timeAttract = 2;
			TestGame.RunUntil(() => !File.Exists("prefs.txt"), Minute, "the update file to be applied");
			Assert.Equal(11, vars.redemptionTickets);
			Assert.Equal(5, vars.redemptionSpins);
			Assert.Equal("UpdateNet", vars.networkSSID);
			// A line without three fields is skipped, an unknown type sets nothing, a bad number is 0, a new key is added.
			Assert.Equal(5, vars.redemptionSkillLow);
			Assert.False(SaveData.HasKey("custom-flag"));
			Assert.Equal(0, vars.redemptionSkillHigh);
			Assert.Equal("hello", SaveData.GetString("operator-note"));
			Assert.True(File.Exists("prefs-defaults.txt") && File.Exists("prefs-installed.txt"));
			// And they are saved.
			Assert.Contains("UpdateNet", File.ReadAllText(Path.Combine(persistent, "savedata.txt")));
		}
		finally
		{
			Directory.SetCurrentDirectory(cwd);
		}
	}
}

/*
 * Runs the app's boot sequence as a Unity component. Awake sets up the UI and device settings,
 * then the Start coroutine restores values saved under "temp-" keys and loads settings. Start then
 * waits for communications setup, applies any first-startup preset, fades out and loads the next
 * scene. Progress is shown in a three-line loading log built by AddToLoadingLog. When a scheduled
 * reboot is flagged, most log lines and the IO test are skipped, and ResumeGame restores the last
 * song state from saved data.
 */
using System;

[Serializable]
public class Startup : UnityEngine.MonoBehaviour
{
	[NonSerialized]
	public static Startup instance;
	[NonSerialized]
	public static bool loadCalibration;
	public TMPro.TextMeshProUGUI loadingLog;
	public string loadText;
	public string streamingAssetsPath;
	public bool loadingNextLevel;
	/// <summary>
	/// The three visible log lines, oldest at index 0 and newest at index 2.
	/// </summary>
	private string[] logText;
	private UnityEngine.YieldInstruction endOfFrame;
	public UnityEngine.GameObject startupMessages;
	public UnityEngine.UI.RawImage testImage;
	public TMPro.TextMeshProUGUI testText;
	public Startup()
	{
		// Fixed at three entries because AddToLoadingLog reads and writes only indices 0 to 2.
		logText = new string[3];
		endOfFrame = new UnityEngine.WaitForEndOfFrame();
	}
	public virtual void Awake()
	{
		Startup.instance = this;
		((UnityEngine.Component)testImage).gameObject.SetActive(false);
		((UnityEngine.Component)testText).gameObject.SetActive(false);
		startupMessages.SetActive(true);
		GlobalVars.GetMachineID();
		CheckSignature.CheckSignatures();
		UnityEngine.Application.targetFrameRate = 60;
		// A value of -1 equals Unity's SleepTimeout.NeverSleep, so the screen does not dim while
		// the app runs.
		UnityEngine.Screen.sleepTimeout = -1;
		((TMPro.TMP_Text)loadingLog).fontSize = (float)30;
		UIMobilePurchaseWindow.HideWindow();
	}
	public virtual System.Collections.IEnumerator WhereIsStream()
	{
		string filePath = streamingAssetsPath;
		string result = filePath;
		// When the path has a URL scheme, the text fetched from it is logged instead of the path
		// itself.
		if (filePath.Contains("://"))
		{
			UnityEngine.WWW www = new UnityEngine.WWW(filePath);
			yield return www;
			result = www.text;
		}
		AddToLoadingLog(Boo.Lang.Runtime.RuntimeServices.op_Addition(Lang.Str("startup_streamlocation"), result));
	}
	public virtual void AddToLoadingLog(string newLogStatement, LogMode logMode)
	{
		// NewLine scrolls the lines up before writing, so lines A, B, C plus D become B, C, D.
		// Append adds to the newest line, giving A, B, CD. Any other mode overwrites the newest
		// line without scrolling.
		if (logMode == LogMode.NewLine)
		{
			logText[0] = logText[1];
			logText[1] = logText[2];
		}
		if (logMode == LogMode.Append)
			logText[2] = Boo.Lang.Runtime.RuntimeServices.op_Addition(logText[2], newLogStatement);
		else
			logText[2] = newLogStatement;
		((TMPro.TMP_Text)loadingLog).text = Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(logText[0], "\n"), logText[1]), "\n"), logText[2]);
	}
	/// <summary>
	/// Shorthand that always scrolls to a new line.
	/// </summary>
	public virtual void AddToLoadingLog(string newLogStatement)
	{
		AddToLoadingLog(newLogStatement, LogMode.NewLine);
	}
	public virtual System.Collections.IEnumerator Start()
	{
		StartCoroutine_Auto(GlobalVars.instance.ShowCompanyLogo());
		GlobalVars.instance.showVideos = false;
		// Credits and coins are restored from saved values, defaulting to 0 when the keys are
		// absent.
		InGameCredits.ArcadeCredits = SaveData.GetInt("temp-credits", 0);
		GlobalVars.coins = SaveData.GetInt("temp-coins", 0);
		if (SaveData.HasKey("temp-updatepending"))
		{
			SaveData.SetInt("temp-updatepending", 0);
			AddToLoadingLog(Lang.Str("startup_updateloaded"));
		}
		// A stored value of 1 marks a resume after restart; ResumeGame writes 0 back so the next
		// launch starts normally.
		if (SaveData.HasKey("temp-restart") && SaveData.GetInt("temp-restart") == 1)
			GlobalVars.scheduledReboot = true;
		if (!GlobalVars.scheduledReboot)
			AddToLoadingLog(Lang.Str("startup_loadneonfm"));
		if (!GlobalVars.scheduledReboot)
			TestUnityIO();
		if (!GlobalVars.scheduledReboot)
			AddToLoadingLog(Lang.Str("startup_loadingsettings"));
		GlobalVars.instance.LoadSettings();
		GlobalVars.instance.UpdateCounters();
		if (!GlobalVars.scheduledReboot)
			AddToLoadingLog(Lang.Str("startup_communications"));
		// Falls back to searching the scene when no instance has registered itself yet.
		if ((UnityEngine.Object)Communications.instance == (UnityEngine.Object)null)
			Communications.instance = (Communications)UnityEngine.Object.FindObjectOfType(typeof(Communications));
		// Setup must finish before the reboot resume or any later step runs.
		yield return StartCoroutine_Auto(Communications.instance.Setup());
		if (GlobalVars.scheduledReboot)
			ResumeGame();
		if (!GlobalVars.scheduledReboot)
			AddToLoadingLog(Lang.Str("startup_complete"));
		// Cleared here so later code does not treat this session as a resume.
		GlobalVars.scheduledReboot = false;
		if (GlobalVars.debugMode)
		{
			yield return new UnityEngine.WaitForSeconds((float)1);
			StartCoroutine_Auto(LoadTestImage());
			StartCoroutine_Auto(LoadTestText());
			yield return new UnityEngine.WaitForSeconds((float)3);
		}
		// Values 1 to 3 choose a control and speed preset. Any other positive value skips the
		// switch but still saves settings and resets the value to 0, so the preset is applied
		// once.
		if (GlobalVars.firstStartupValue > 0)
		{
			switch (GlobalVars.firstStartupValue)
			{
				case 1:
					GlobalVars.instance.onScreenController = false;
					GlobalVars.instance.centerNotes = false;
					SongOptions.instance.speedNewMultiplier = 1f;
					SongOptions.instance.speedCurrentMultiplier = 1f;
					break;
				case 2:
					GlobalVars.instance.onScreenController = true;
					GlobalVars.instance.centerNotes = true;
					SongOptions.instance.speedNewMultiplier = 1.5f;
					SongOptions.instance.speedCurrentMultiplier = 1.5f;
					break;
				case 3:
					GlobalVars.instance.onScreenController = true;
					GlobalVars.instance.centerNotes = true;
					SongOptions.instance.speedNewMultiplier = -1.5f;
					SongOptions.instance.speedCurrentMultiplier = -1.5f;
					break;
			}
			GlobalVars.instance.bluetoothController = false;
			GlobalVars.instance.SaveSettings();
			GlobalVars.firstStartupValue = 0;
		}
		startupMessages.SetActive(false);
		GlobalVars.instance.ShowLoadingScreen();
		Fader.instance.FadeOut();
		// Polls each frame until the fade is complete before changing scenes.
		while (Fader.instance.fadeAmount < 1)
			yield return null;
		// Both scene loads are requested in the same frame, transition scene first.
		UnityEngine.SceneManagement.SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
		UnityEngine.SceneManagement.SceneManager.LoadScene(!Startup.loadCalibration ? 2 : 6);
	}
	public virtual System.Collections.IEnumerator LoadTestImage()
	{
		// The URL is accessPath and streamingAssetsPath concatenated, with the file name joined
		// on.
		UnityEngine.WWW wwwTestImage = new UnityEngine.WWW(System.IO.Path.Combine(Boo.Lang.Runtime.RuntimeServices.op_Addition(GlobalVars.accessPath, GlobalVars.streamingAssetsPath), "testpicture.png"));
		yield return wwwTestImage;
		if ((object)wwwTestImage != null)
			((UnityEngine.Component)testImage).gameObject.SetActive(true);
		// The 256x256 size is only initial, because LoadImageIntoTexture resizes the texture to
		// the loaded image.
		UnityEngine.Texture2D testImageT2D = new UnityEngine.Texture2D(256, 256);
		wwwTestImage.LoadImageIntoTexture(testImageT2D);
		testImage.texture = (UnityEngine.Texture)testImageT2D;
	}
	public virtual System.Collections.IEnumerator LoadTestText()
	{
		UnityEngine.WWW wwwTestText = new UnityEngine.WWW(System.IO.Path.Combine(Boo.Lang.Runtime.RuntimeServices.op_Addition(GlobalVars.accessPath, GlobalVars.streamingAssetsPath), "testtext.txt"));
		yield return wwwTestText;
		if ((object)wwwTestText != null)
			((UnityEngine.Component)testText).gameObject.SetActive(true);
		((TMPro.TMP_Text)testText).text = wwwTestText.text;
	}
	/// <summary>
	/// Appends directly to the log text, bypassing logText, so the next AddToLoadingLog call
	/// replaces this output. The result reads like "stored(42), new(17)", or "stored(none), " on
	/// first run.
	/// </summary>
	public virtual void TestUnityIO()
	{
		((TMPro.TMP_Text)loadingLog).text = Boo.Lang.Runtime.RuntimeServices.op_Addition(((TMPro.TMP_Text)loadingLog).text, Boo.Lang.Runtime.RuntimeServices.op_Addition(Lang.Str("startup_iotest"), ": "));
		if (SaveData.HasKey("test-io"))
			((TMPro.TMP_Text)loadingLog).text = Boo.Lang.Runtime.RuntimeServices.op_Addition(((TMPro.TMP_Text)loadingLog).text, Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("stored(", (object)SaveData.GetInt("test-io")), "), "));
		else
			((TMPro.TMP_Text)loadingLog).text = Boo.Lang.Runtime.RuntimeServices.op_Addition(((TMPro.TMP_Text)loadingLog).text, "stored(none), ");
		// The integer overload excludes the upper bound, so stored values range from 10 to 98.
		int num = global::UnityEngine.Random.Range(10, 99);
		SaveData.SetInt("test-io", num);
		((TMPro.TMP_Text)loadingLog).text = Boo.Lang.Runtime.RuntimeServices.op_Addition(((TMPro.TMP_Text)loadingLog).text, Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("new(", (object)SaveData.GetInt("test-io")), ")"));
		SaveData.Save();
	}
	public virtual void ResumeGame()
	{
		SaveData.SetInt("temp-restart", 0);
		SaveData.Save();
		// Values are saved as scaled integers. A saved score of 1234567 becomes 123.4567, and a
		// saved percent of 987654 becomes 0.987654.
		SongOptions.instance.lastScore = global::UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("temp-lastscore")) / 10000f;
		SongOptions.instance.lastPercent = global::UnityScript.Lang.UnityBuiltins.parseFloat(SaveData.GetInt("temp-lastpercent")) / 1000000f;
		SongOptions.instance.lastSelectedSongName = SaveData.GetString("temp-lastselectedsongname");
		SongOptions.instance.lastSong = SaveData.GetString("temp-lastsong");
		SongOptions.instance.lastName = SaveData.GetString("temp-lastname");
		GlobalVars.gracesRemaining = SaveData.GetInt("temp-graces");
		Notefield.lastDifficulty = SaveData.GetInt("temp-lastdifficulty");
	}
}

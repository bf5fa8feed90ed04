using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The root that lives across scenes: one GameObject with the game's singletons (their Awake order is the
/// order of the components: GlobalVars before Software, whose Awake reads it), their UI under a canvas, and
/// "Game Settings" (the selected song and its evaluation, found by that name in scenes 2, 3 and 4).
/// It is made with scene 5, which the title loads just before the startup scene or the arcade login (7); on the
/// way through the arcade login Communications.Start cannot find "Startup", and Communications.Setup runs Start
/// again from the startup scene.
/// </summary>
public static partial class Scenes
{
	/// <summary>The root that lives across scenes (null until the first scene is built).</summary>
	public static GameObject root;

	/// <summary>"Game Settings": SongInfo (the selected song) and Evaluation.</summary>
	public static GameObject gameSettings;

	/// <summary>The phone store's coin window (its panel is GlobalVars.mobilePurchaseWindow).</summary>
	public static UIMobilePurchaseWindow purchaseWindow;

	/// <summary>The store's confirm popups (buy, buy for gold, unlock all, not enough gold).</summary>
	public static UIConfirmPopupController confirmPopups;

	static void BuildRoot()
	{
		root = Create("Root", null,
			typeof(PreciseTime), typeof(GlobalVars), typeof(SoundManager), typeof(InputOptions), typeof(SongOptions),
			typeof(Fader), typeof(Assets), typeof(AssetLoader), typeof(AssetBundleManager), typeof(Communications),
			typeof(Software), typeof(IAPController), typeof(AdController), typeof(UNETClient), typeof(UILog), typeof(ShowFPS),
			typeof(Lang), typeof(NoteObjectPools), typeof(Notefield), typeof(QRManager), typeof(UTF));
		Transform t = root.transform;
		// The ad SDK's object, which AdController finds by its tag and switches off during play.
		Create("Tapjoy", t).tag = "Tapjoy";
		Transform ui = Create("Canvas", t, typeof(RectTransform), typeof(Canvas)).transform;

		gameSettings = Create("Game Settings", t, typeof(SongInfo), typeof(Evaluation));
		SongInfo song = gameSettings.GetComponent<SongInfo>();
		gameSettings.GetComponent<Evaluation>().song = song;

		GlobalVars vars = root.GetComponent<GlobalVars>();
		vars.song = song;
		vars.majorVersion = "1";
		vars.gameVersion = "1.0.0";
		// The game restarts itself (RenderOptions.Reboot) after this many songs, so a session of several games plays on.
		vars.loadsUntilReload = 20;
		// The web host is the one the game's own addresses name; with no server there, the game runs offline.
		vars.webPrefixURL = "https://";
		vars.baseURL = "game-server.example/game";
		// The web password that logged addresses and the debug text hide (Helpers.ParseWWW, Service.StripPass).
		vars.gamePass = "game:pass@";
		vars.languageFonts = Blanks<TMP_FontAsset>("font", Enum.GetValues(typeof(Localization)).Length);
		vars.coinNameText = new string[] { "gen_cur_coin", "gen_cur_token", "gen_cur_tap", "gen_cur_swipe", "gen_cur_quarter", "gen_cur_dollar" };
		vars.unlitMaterial3D = Blanks<Material>("unlit3D", 1);
		vars.unlitMaterial2D = Blanks<Material>("unlit2D", 1);
		// Timing (fractions of the miss window) and life, per difficulty band of Notefield.difficultyThresholds.
		vars.timingPerfectTrue = 0.02f;
		vars.timingPerfect = 0.25f;
		vars.timingGood = 0.5f;
		vars.timingBad = 0.75f;
		vars.timingMiss = 1f;
		// The miss window in seconds (the windows above are fractions of it): the one the code gives for phones.
		vars.maxMiss = vars.maxMissHardMobile;
		vars.timingWindows = new float[5];
		vars.hitWindowMult = new float[] { 1.5f, 1.3f, 1.2f, 1.1f, 1f, 1f };
		vars.lifeLoss = new float[] { 8, 6, 5, 4, 3, 3, 3 };
		vars.lifeGain = new float[] { 20, 20, 20, 20, 20, 20, 20 };
		// The coin menu's texts sit in its panel (UpdateCoinMenu hides the panel through their parent).
		Transform coinMenu = Create("CoinMenu", ui, typeof(RectTransform)).transform;
		foreach (TextMeshProUGUI text in new TextMeshProUGUI[] { vars.coinMenuText, vars.coinMenuMinimumText, vars.coinMenuExtraText, vars.coinMenuSongText })
			text.transform.SetParent(coinMenu, false);
		vars.mobilePauseIcons = Parts("mobilePauseIcon", ui, 2);
		vars.playerGamescoreTextPlatforms = Parts<TextMeshProUGUI>("playerGamescoreText", ui, 2);
		vars.xpTextPlatforms = Parts<TextMeshProUGUI>("xpText", ui, 2);
		vars.medalImagePlatforms = Parts<Image>("medalImage", ui, 2);
		vars.medalTextPlatforms = Parts<TextMeshProUGUI>("medalText", ui, 2);
		vars.xpRemainingTextPlatforms = Parts<TextMeshProUGUI>("xpRemainingText", ui, 2);
		vars.mods = Parts("mod", ui, 5);
		foreach (GameObject mod in vars.mods)
			mod.AddComponent<Image>();
		vars.modsImages = Blanks<Sprite>("modImage", 5);
		vars.logoSplash = Parts<Image>("logoSplash", ui, 2);
		vars.pauseResumeText = Parts<TextMeshProUGUI>("pauseResumeText", ui, 2);
		vars.loadingObject = Parts<Image>("loadingObject", ui, 2);
		vars.comingSoonItems = Parts<Transform>("comingSoonItem", ui, 3);
		vars.comingSoonDates = Parts<TextMeshProUGUI>("comingSoonDate", ui, 3);
		vars.comingSoonGenres = Parts<TextMeshProUGUI>("comingSoonGenre", ui, 3);
		vars.comingSoonTitles = Parts<TextMeshProUGUI>("comingSoonTitle", ui, 3);
		vars.comingSoonArtists = Parts<TextMeshProUGUI>("comingSoonArtist", ui, 3);
		vars.comingSoonBanners = Parts<RawImage>("comingSoonBanner", ui, 3);

		// The phone store's windows on the canvas, hidden until opened: the coin window (its six coin packs, each
		// bonus and sale text on its badge, which the window hides through the text's parent)...
		vars.mobilePurchaseWindow.SetParent(ui, false);
		vars.mobileSongPacksWindow.SetParent(ui, false);
		purchaseWindow = CreateUI<UIMobilePurchaseWindow>("PurchaseWindow", ui);
		purchaseWindow.windowObject = vars.mobilePurchaseWindow.gameObject;
		Transform coins = vars.mobilePurchaseWindow;
		purchaseWindow.coinPurchaseTexts = Parts<TextMeshProUGUI>("coinPurchaseText", coins, 6);
		purchaseWindow.coinTokenTexts = Parts<TextMeshProUGUI>("coinTokenText", coins, 6);
		purchaseWindow.coinBonusTexts = new TextMeshProUGUI[6];
		purchaseWindow.coinSaleTexts = new TextMeshProUGUI[6];
		for (int i = 0; i < 6; i++)
		{
			purchaseWindow.coinBonusTexts[i] = CreateUI<TextMeshProUGUI>("coinBonusText", Create("coinBonus" + i, coins, typeof(RectTransform)).transform);
			purchaseWindow.coinSaleTexts[i] = CreateUI<TextMeshProUGUI>("coinSaleText", Create("coinSale" + i, coins, typeof(RectTransform)).transform);
		}
		// ...the song pack window, with a display prefab per pack size (the songs it shows)...
		UISongPackWindow packWindow = CreateUI<UISongPackWindow>("SongPackWindow", ui);
		SetField(packWindow, "window", vars.mobileSongPacksWindow.gameObject);
		Transform packList = Create("SongPacks", vars.mobileSongPacksWindow, typeof(RectTransform)).transform;
		SetField(packWindow, "songPackParent", packList);
		SetField(packWindow, "contentRect", packList);
		int[] packSongs = new int[] { 4, 6, 9, 12, 16 };
		GameObject[] packDisplays = Prefabs("SongPackDisplay", packSongs.Length, typeof(RectTransform), typeof(UISongPackDisplay), typeof(TransferScrollFocus));
		for (int i = 0; i < packSongs.Length; i++)
		{
			SetField(packDisplays[i].GetComponent<UISongPackDisplay>(), "bannerDisplays", Parts<UIBannerInfo>("banner", packDisplays[i].transform, packSongs[i]));
			SetField(packDisplays[i].GetComponent<UISongPackDisplay>(), "bannerChecks", Parts("bannerCheck", packDisplays[i].transform, packSongs[i]));
		}
		SetField(packWindow, "songPackDisplayPrefabs", packDisplays);
		vars.mobilePurchaseWindow.gameObject.SetActive(false);
		vars.mobileSongPacksWindow.gameObject.SetActive(false);
		// ...and the confirm popups, which the controller hides in its Start.
		confirmPopups = CreateUI<UIConfirmPopupController>("ConfirmPopups", ui);
		foreach (string popup in new string[] { "areYouSure", "buyProduct", "buyProductForCost", "multiBuy" })
			SetField(confirmPopups, popup, CreateUI<UIConfirmPopup>(popup, confirmPopups.transform));
		SetField(confirmPopups, "insufficientCredits", CreateUI<UIInsufficientPopup>("insufficientCredits", confirmPopups.transform));

		SoundManager sound = root.GetComponent<SoundManager>();
		sound.musicPlayer = Parts<AudioSource>("musicPlayer", t, 2);
		sound.sfxPlayer = Parts<AudioSource>("sfxPlayer", t, 3);
		sound.sfxBank = Blanks<AudioClip>("sfx", Enum.GetValues(typeof(sfxclip)).Length);
		sound.musicBank = Blanks<AudioClip>("music", Enum.GetValues(typeof(musicclip)).Length);

		// The gold each of IAPController's six coin packs buys.
		root.GetComponent<IAPController>().numGoldCreditsPurchase = new int[] { 100, 275, 600, 1300, 3500, 7500 };
		root.GetComponent<InputOptions>().song = song;
		root.GetComponent<Communications>().song = song;

		Assets assets = root.GetComponent<Assets>();
		assets.song = song;
		Color[] lanes = new Color[] { Color.red, Color.yellow, Color.green, Color.cyan, Color.blue };
		assets.noteColorsNeon = lanes;
		assets.noteColorsHero = lanes;
		assets.noteColorsPopn = lanes;
		assets.noteColorsBM = lanes;
		assets.noteColorsPump = lanes;
		assets.noteColorsO2 = lanes;
		assets.noteColorsNote = lanes;
		assets.noteColorsRainbow = lanes;
		assets.noteColorsExperiment = lanes;
		assets.noteColors = lanes;
		assets.tubeTimingColors = new Color[] { Color.white, Color.cyan, Color.red };
		assets.medalColors = new Color[] { Color.white, Color.cyan, Color.yellow, Color.magenta };
		assets.skinTextures = Blanks<Texture2D>("skin", assets.noteColorsMax + 1);
		assets.videoMaterial = Blanks<Material>("video", 3);
		assets.billboardMaterial = Blanks<Material>("billboard", 3);
		assets.worldMaterial = Blanks<Material>("world", 4);
		assets.difficultySprites = Blanks<Sprite>("difficulty", 8);
		assets.difficultyBanner = Blanks<Texture2D>("difficultyBanner", 8);
		assets.loadingScreens = Blanks<Sprite>("loadingScreen", 4);
		assets.categoryImage = Blanks<Sprite>("category", 8);
		assets.medalSprites = Blanks<Sprite>("medal", 5);
		// The song wheel's tags (new, free, popular, bought...), copied onto its items.
		assets.textItems = Prefabs("textItem", 7, typeof(TextMeshPro));

		// UILog's console is hidden, as in a release build.
		t.Find("logText").gameObject.SetActive(false);
		// The FPS recorder's texts are on its panel, which shows while it records.
		ShowFPS fps = root.GetComponent<ShowFPS>();
		foreach (TextMeshProUGUI text in new TextMeshProUGUI[] { fps.mainFPStext, fps.maxFPStext, fps.avgFPStext, fps.minFPStext, fps.maxMStext, fps.avgMStext, fps.minMStext, fps.thisMStext })
			text.transform.SetParent(fps.parentGameObject.transform, false);

		// Fader draws through a GUITexture on each of its two overlays.
		Fader fader = root.GetComponent<Fader>();
		fader.blackFade.AddComponent<GUITexture>();
		fader.flashFade.AddComponent<GUITexture>();
		fader.fadeColor = Color.black;
		fader.flashColor = Color.white;
	}
}

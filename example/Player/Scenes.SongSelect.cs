using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Scene 2, song select: SongSelect with its wheel prefabs (song, CD, difficulty, lobby player, ticket), cameras,
/// world and mobile option buttons, the chart reader TranslateSM, and SongSelectGUI on a canvas with the song views,
/// the song information window (with its music store buttons), the unlock window, the sort images, the high-score
/// board, the drag area of the wheel (InputDragSongs) and the touch options (InputTouch).
/// </summary>
public static partial class Scenes
{
	public static SongSelect songSelect;
	public static SongSelectGUI songSelectGUI;
	/// <summary>The on-screen buttons of song select: the song information window, the sort order, the free song,
	/// the unlock window, and the mobile options (note colour, speed, lanes).</summary>
	public static Button songInfoButton, sortOrderButton, freeSongButton, unlockWindowButton;
	public static Button colorOptionButton, speedOptionButton, laneOptionButton;

	static void BuildSongSelect()
	{
		songSelect = Create<SongSelect>("SongSelect", null);
		SongSelect s = songSelect;
		Transform t = s.transform;
		s.showCDCount = 7;
		s.showCDCountMobile = 5;
		s.showCDRange = new Vector3(20, 0, 10);
		s.CDposition = new Vector3(0, 0, 5);
		s.bannerOffset = new Vector3(0, -1.2f, 0);
		s.songSwitchTime = 10;
		s.viewableBanners = new Vector2(-4, 4);
		s.samplePlayDelay = 1;
		// The categories that the charts name (#CATEGORIES), in the order of the category sort; SongSelectGUI shows
		// their images in this order.
		s.allAvailableCategories = new System.Collections.Generic.List<string> { "original", "pump", "kpop", "jpop" };
		s.CD = Prefab("CD", typeof(MeshRenderer));
		Painted(s.CD.GetComponent<Renderer>());
		GameObject songItem = Prefab("SongItem", typeof(MeshRenderer), typeof(SongInfo), typeof(SongItem));
		Painted(songItem.GetComponent<Renderer>());
		// The engine never leaves a serialized class field null: the prefab's song has a level lock of level 0 (none),
		// which a chart's #LEVELLOCK replaces.
		songItem.GetComponent<SongInfo>().levelLock = new LevelUnlockCondition("", "", 0);
		songItem.GetComponent<SongItem>().possibleMultiIcons = Blanks<Sprite>("multiIcon", GlobalVars.multiIconThreshold.Length);
		s.songItem = songItem;
		s.difficultyItem = Prefab("DifficultyItem", typeof(DifficultyItem));
		Painted(s.difficultyItem.GetComponent<DifficultyItem>().bannerImage);
		// A lobby player: its difficulty tag shows one of nine tiles (category + 1), beside its avatar.
		MultiplayerItem player = Prefab("MultiplayerItem", typeof(MultiplayerItem)).GetComponent<MultiplayerItem>();
		GameObject tag = Prefab("difficultyTag", typeof(MeshRenderer), typeof(MultiUV));
		tag.transform.SetParent(player.transform, false);
		Painted(tag.GetComponent<Renderer>());
		player.difficultyTag = tag.GetComponent<MultiUV>();
		player.difficultyTag.columns = 3;
		player.difficultyTag.rows = 3;
		Painted(player.avatarObj.AddComponent<MeshRenderer>());
		s.multiItem = player.gameObject;
		GameObject ticket = Prefab("TicketItem", typeof(TicketItem));
		Painted(ticket.GetComponent<TicketItem>().background);
		ticket.GetComponent<TicketItem>().categoryColors = new Color[] { Color.white, Color.green, Color.cyan, Color.blue, Color.magenta, Color.yellow };
		s.ticketItem = ticket;
		s.mainCamera.gameObject.AddComponent<Camera>();
		s.guiCamera.gameObject.AddComponent<Camera>();
		s.cdCamera.gameObject.AddComponent<Camera>();
		s.mainCamOffset = s.mainCamera.gameObject.AddComponent<CameraOffsetPerspective>();
		s.guiCamOffset = s.guiCamera.gameObject.AddComponent<CameraOffsetPerspective>();
		s.cdCameraOffset = s.cdCamera.gameObject.AddComponent<CameraOffsetPerspective>();
		s.worldCamera.gameObject.AddComponent<Animation>();
		Painted(s.animateHowToPlayRenderer);
		s.worldTransform.gameObject.AddComponent<BillboardController>();
		s.mobileColorIcons = Blanks<Sprite>("colorIcon", root.GetComponent<Assets>().noteColorsMax + 1);
		s.mobileOptions = Parts<Image>("mobileOption", s.mobileOptionsWindow, 3);
		s.mobileLabels = Parts<TextMeshProUGUI>("mobileLabel", s.mobileOptionsWindow, 3);
		s.mobileLaneGraphics = Blanks<Sprite>("laneGraphic", 2);
		s.translate = Create<TranslateSM>("Translate", t);
		// The wheel's containers and selections are made by the code (LoadSongs, LoadDifficulties, LoadTickets, the
		// wheels): none in the scene.
		UnityEngine.Object.DestroyImmediate(s.songsContainer);
		UnityEngine.Object.DestroyImmediate(s.CDsContainer);
		UnityEngine.Object.DestroyImmediate(s.difficultyContainer);
		UnityEngine.Object.DestroyImmediate(s.ticketContainer);
		UnityEngine.Object.DestroyImmediate(s.selectedSong.gameObject);
		UnityEngine.Object.DestroyImmediate(s.selectedDifficulty.gameObject);
		UnityEngine.Object.DestroyImmediate(s.selectedTicket);
		s.songsContainer = s.CDsContainer = s.difficultyContainer = s.ticketContainer = s.selectedTicket = null;
		s.selectedSong = s.selectedDifficulty = null;

		InputTouch touch = CreateUI<InputTouch>("TouchOptions", s.mobileOptionsInputs.transform);
		colorOptionButton = CreateButton("ColorOption", touch.transform, touch.ChangeColor);
		speedOptionButton = CreateButton("SpeedOption", touch.transform, touch.ChangeSpeed);
		laneOptionButton = CreateButton("LaneOption", touch.transform, touch.ChangeLanes);

		songSelectGUI = CreateUI<SongSelectGUI>("SongSelectGUI", null);
		SongSelectGUI g = songSelectGUI;
		g.gameObject.AddComponent<Canvas>();
		Transform ui = g.transform;
		g.textColor = new Color[] { Color.white, Color.yellow, Color.cyan, Color.white, new Color(0.5f, 0.5f, 0.5f, 1f), Color.red };
		g.highScoreRanks = Parts<TextMeshProUGUI>("highScoreRank", g.highScoreCommon, GlobalVars.highScoreCount);
		g.highScoreNames = Parts<TextMeshProUGUI>("highScoreName", g.highScoreCommon, GlobalVars.highScoreCount);
		g.highScoreValues = Parts<TextMeshProUGUI>("highScoreValue", g.highScoreCommon, GlobalVars.highScoreCount);
		g.highScorePercentages = Parts<TextMeshProUGUI>("highScorePercentage", g.highScoreCommon, GlobalVars.highScoreCount);
		int sorts = Enum.GetValues(typeof(SongSortOrder)).Length;
		g.smallSortObjects = Parts("smallSort", g.smallSort.transform, sorts);
		g.largeSortObjects = Parts("largeSort", g.largeSort.transform, sorts);
		foreach (GameObject large in g.largeSortObjects)
			large.AddComponent<Image>();
		g.textMultiSkipPlatforms = Parts("textMultiSkip", ui, 2);
		g.textBubbleOriginalPosition = new Vector3[2];

		GameObject songView = Prefab("SongView", typeof(Canvas), typeof(UISongView));
		g.songViewPrefab = songView;

		GameObject unlockItem = Prefab("UnlockItem", typeof(RectTransform), typeof(UnlockItem));
		unlockItem.GetComponent<UnlockItem>().colorDifficulty = new Color[] { Color.green, Color.white, Color.cyan, Color.yellow, new Color(1f, 0.5f, 0f), Color.red, Color.magenta, Color.blue };
		g.unlockItemPrefab = unlockItem.GetComponent<UnlockItem>();
		g.unlockWindowContent.SetParent(g.unlockWindow.transform, false);

		UISongInfoDisplay info = CreateUI<UISongInfoDisplay>("SongInfoWindow", ui);
		g.songInfoWindow = info;
		g.songInfoWindowControl = info.gameObject.AddComponent<GenericWindow>();
		int stores = Enum.GetValues(typeof(UIMusicStoreButton.MusicStore)).Length - 1;
		UIMusicStoreButton[] storeButtons = Parts<UIMusicStoreButton>("StoreButton", info.transform, stores);
		foreach (UIMusicStoreButton store in storeButtons)
		{
			SetField(store, "storeIcons", Parts<Image>("storeIcon", store.transform, stores));
			GetField<Button>(store, "buttonControl").onClick.AddListener(store.OnHitStoreButton);
		}
		SetField(info, "storeButtons", storeButtons);

		BundleVersionCheck check = CreateUI<BundleVersionCheck>("BundleVersionCheck", ui);
		SetField(check, "localBundleVersion", "1.0.0");

		RectTransform wheel = Create("SongWheelDrag", ui, typeof(RectTransform), typeof(Image), typeof(InputDragSongs)).GetComponent<RectTransform>();
		wheel.sizeDelta = new Vector2(1080, 1200);

		songInfoButton = CreateButton("SongInfoButton", ui, g.ShowSongInfoWindow);
		sortOrderButton = CreateButton("SortOrderButton", ui, s.OnHitChangeSongWheelOrder);
		freeSongButton = CreateButton("FreeSongButton", g.freeSongButton, s.SelectFreeSongButtonHit);
		unlockWindowButton = CreateButton("UnlockWindowButton", g.unlockDisplay.transform, g.ShowUnlockWindowStart);
	}

	/// <summary>A renderer of the scene with its material.</summary>
	static void Painted(Renderer renderer)
	{
		renderer.sharedMaterial = new Material((Shader)null);
	}

	/// <summary>Song select shows its songs: its scene is loaded, the wheel too, and its panels are in (the loading
	/// screen over them then slides away; the controls answer once it is gone, GlobalVars.loadingScreenShowing).</summary>
	public static bool SongSelectReady()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE
			&& SongSelect.instance != null && SongSelect.instance.loadComplete && SongSelect.instance.allSongsLoaded;
	}
}

/*
 * Drives the song-select scene. Awake stores the home positions of the cameras and GUI panels,
 * picks camera offsets for whichever of three portrait aspect ratios is closest to the screen, and
 * parks everything off screen. The Start coroutine then loads settings, high scores, music and any
 * due redemption, waits until enough songs are loaded, and slides the panels and cameras back into
 * view before releasing controlLock. Networked lobby players each get a spawned item, tracked by
 * connection ID in a dictionary and ordered by join ID in a SortedList whose index drives the
 * wheel position and multiItemSelection.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine.Networking;
using UnityEngine.UI;

[System.Serializable]
public partial class SongSelect : MonoBehaviour {

	/// <summary>
	/// Set to this component in Awake, so other scripts and static helpers reach the running scene
	/// through it.
	/// </summary>
	[System.NonSerialized]
	public static SongSelect instance;

	public float showCDCount;
	public float showCDCountMobile;
	public Vector3 showCDRange;
	public GameObject CD;
	
	public AudioClip menuMusic;
	
	public List<Transform> songTransforms = new List<Transform>();
	public List<Transform> originalSongTransforms = new List<Transform>();
	public List<Transform> originalCdTransforms = new List<Transform>();
	public List<Transform> cdTransforms = new List<Transform>();
	public List<Transform> difficulties = new List<Transform>();
	public GameObject[] tickets = new GameObject[19];
	
	public GameObject songItem;
	public GameObject difficultyItem;
	public GameObject multiItem;
	public GameObject ticketItem;
	
	public ObscuredInt selectedID;
	public Transform selectedSong;
	public int selectedDifficultyID;
	public Transform selectedDifficulty;
	
	public int selectedTicketID;
	public int selectedTicketIndex;
	public GameObject selectedTicket;
	public Transform selectionBracket;
	public bool redemptionSpinning;

	public bool redemptionSpun;
	public Transform redemptionPrizeBox;
	bool prizeBoxDisplayed;
	
	public int wheelTopItem = -4;
	
	public Transform mainCamera;
	public CameraOffsetPerspective mainCamOffset;
	public Transform worldCamera;
	public Transform cdCamera;
	public Transform guiCamera;
	public CameraOffsetPerspective guiCamOffset;
	public Transform guiOtherInfo;
	
	Transform guiSongView;
	public Transform arcadeSongView;
	public Vector3 songPosition;
	public Vector3 bannerOffset;
	public float bannerSpace;
	public float songSwitchTime;
	public Vector2 viewableBanners;
	public Vector2 viewableCDAngle;
	
	public bool buttonDown;
	
	public bool allSongsLoaded;
	public bool selectSong;
	public bool playSong;
	public bool readyToLoad;
	
	public bool controlLock;
	
	public float videoPlayDelay = 2;
	public float videoPlayDelayRemaining;
	
	public int itemSelected = 5;
	
	public bool itemWrap = true;
	
	SongInfo song;
	
	public Dictionary<string,string[]> localHighscores = new Dictionary<string,string[]>();
	
	public Transform worldTransform;
	public BillboardController worldScreenController;
	public Material worldMaterial;
	public Material billboardMaterial;
	public Material mobileBillboardMaterial;
	
	public double beatsElapsed;
	public bool loadSongInfo;
	public bool enterGameplay;
	float changeTime;
	public int flip;
	public double nextSongTime;
	public float samplePlayDelay = 1;
	public float sampleFadeLength = 1;
	public double lastAudioTime;
	
	bool initialSongSelected = true;
	public bool loadComplete;
	public SongInfo selectedSongInfo;
	
	
	public Vector2 attractSeekFor = new Vector2(1f,3f);
	public float attractSeekTime;
	public bool attractSeekUp;
	public float attractTimeElapsed;
	public float attractSeekEach;
	public bool attractQueueAutoplay;
	
	public Transform CDaxis;
	public Vector3 CDposition;
	public int CDtravelDirection;
	public float CDtravelTime;
	public float CDtravelAmount;
	public float trackRequests;
	public float CDangle;
	public float CDlastAngle;
	public float CDturnTime;
	
	public bool loadSample;
	public bool playSample;
	public bool playSampleWhenReady;
	public bool playSampleComplete;
	public bool endSampleEarly;
	
	public float songChangeTimeRem;
	public float timeBetweenSongs;
	
	public bool startingNextLevel = false;
	public bool loadingNextLevel = false;
	
	[System.NonSerialized]
	public static float timeUntilMultiGame = 0;

	/// <summary>
	/// Counts SyncMenuMusic calls; on a server the repeated call is cancelled once this reaches
	/// syncSignalsMax (5).
	/// </summary>
	int syncSignals;
	int syncSignalsMax = 5;
	
	public FullScreenWaterfall waterfallEffect;
	public Sprite[] mobileColorIcons;
	/// <summary>
	/// Maps a network connection ID to its spawned lobby item; multiplayerItemList below must hold
	/// the same connection IDs, and MultiItemAdd, MultiItemRemove and MultiItemReset update both
	/// together.
	/// </summary>
	Dictionary<int,GameObject> multiplayerItemObject = new Dictionary<int,GameObject>();
	/// <summary>
	/// Keyed by join ID with the connection ID as value, so an entry's index is its slot on the
	/// wheel and the value that multiItemSelection points at.
	/// </summary>
	public SortedList<int,int> multiplayerItemList = new SortedList<int,int>();
	GameObject multiplayerItemContainer;
	/// <summary>
	/// Extra height added to every new lobby item's spawn position, on top of songPosition.y and
	/// the container's own y.
	/// </summary>
	float newMultiItemPosition = 200;
	public bool updateSongItemMulti;
	public int multiItemSelection;
	
	bool multiGameQueuing;
	public TextMeshProUGUI netLobbyHold;
	
	public GameObject netLobbyQuitArcade;
	public TextMeshProUGUI netLobbyQuitMobileWithHold;
	public TextMeshProUGUI netLobbyQuitMobile;
	public TextMeshProUGUI netLobbyAbandon;
	
	bool forceStartSingleGame;

	int nextTicketID;
	public TextMesh prizeBoxDisplay;
	
	Vector3 prizeBoxInitialPosition;
	Vector3 prizeBoxFinalPosition;
	double prizeBoxTimeStart;
	bool newHighScore;
	
	float transformElapsed;
	float transformDuration = 1;
	public float popout;
	
	public float WheelIIRCoefficient = 0.95f,
		CDSpinIIRCoefficient = 0.95f,
		CDspinSpeed = 2;
	
	List<float> CDSpinSpeeds = new List<float>();
	
	public float GlobalPositionIDIIR = 0,
		timeSpentOnCurrentCD;
	
	public int lastcd = 0;

	public button buttonType;
	
	StringBuilder netLobbyHelper = new StringBuilder(30);

	public GameObject mobileOptionsInputs;
	public Transform mobileOptionsWindow;
	public Image[] mobileOptions;
	public TextMeshProUGUI[] mobileLabels;
	public TextMeshProUGUI mobileSpeed;
	public Sprite[] mobileLaneGraphics;
	public TranslateSM translate;
	
	int prevSelectedID = -1;

	public GameObject ticketContainer;
	
	bool creditEntered,
		selectedOnce,
		forceSelect,
		transitioningState;
		
	button lastButtonType;
	int lastDifficultyID;
	int RMIPreset;

	public GameObject scoreAndMultiWindow;

	public Renderer animateHowToPlayRenderer;
	bool animateHowToPlayBorder;
	float howToPlayBorderProgress;
	
	string nextAttractTitle;
	bool inAttractMode;
	
	bool dontStartNetGame;
	
	int nextFreeSongCounter;

	public List<string> writeText = new List<string>(100);
	public StringBuilder lineHelper = new StringBuilder(30);
	
	int numSongsLoaded;
	int totalSongsToLoad;
	
	public GameObject songsContainer;
	public GameObject CDsContainer;
	
	public List<string> allAvailableCategories = new List<string>();
	public SongSortOrder currentSongOrder;
	List<int> orderList;
	Coroutine showSortImageCoroutine;

	public Transform attractBillboard;
	public bool attractBillboardShown;
	Vector3 attractBillboardInitialPosition;
	
	public GameObject difficultyContainer;
	float cdCount;
	
	/// <summary>
	/// One shared wait instruction that coroutines can yield on repeatedly without creating a new
	/// WaitForSeconds each time.
	/// </summary>
	[System.NonSerialized]
	public static YieldInstruction waitForSelect = new WaitForSeconds(0.5f);
	
	[System.NonSerialized]
	public static float REDEMPTION_WHEEL_SPEED = 1000;
	/// <summary>
	/// Wheel speed Start uses when song.bpm is still 0 after the redemption checks.
	/// </summary>
	[System.NonSerialized]
	public static float INITIAL_WHEEL_SPEED = 200;
	
	/// <summary>
	/// Must run before anything reads song or worldScreenController; Start calls it first.
	/// </summary>
	public virtual void LoadScripts()
	{
		GameObject settingsObject = GameObject.Find("Game Settings");
		song = settingsObject.GetComponent(typeof(SongInfo)) as SongInfo;
		worldScreenController = worldTransform.GetComponent(typeof(BillboardController)) as BillboardController;
		
		// Gap between songs when scrolling is the quick-select time plus six frames, e.g. 0.25 s
		// plus 6 × 1/60 s gives 0.35 s.
		timeBetweenSongs = (float)(InputOptions.instance.scrollQuickSelectTime + PreciseTime.deltaTime * 6);
	}

	/// <summary>
	/// inOrOut of -1 means out (50 units right of home) and 1 means in. With time 0 the camera
	/// snaps to home, or to the out position for -1; otherwise it tweens 50 units from where it is
	/// now, so it assumes the camera starts at the opposite end, and any other inOrOut value does
	/// nothing.
	/// </summary>
	public virtual void MoveMainCamera(int inOrOut, float time)
	{
		Vector3 targetCameraPosition = mainCameraInitialPosition;
		if (inOrOut == -1)
			targetCameraPosition.x += 50;
		
		if (time == 0)
			mainCamera.position = targetCameraPosition;
		else
		{
			if (inOrOut == 1)
				StartCoroutine(Helpers.TweenObjectX(mainCamera.transform, -50, time, this));
			else if (inOrOut == -1)
				StartCoroutine(Helpers.TweenObjectX(mainCamera.transform, 50, time, this));
		}
	}

	/// <summary>
	/// Home positions captured in Awake before the off-screen shifts; later slides and resets are
	/// measured from them.
	/// </summary>
	Vector3 guiOtherInfoInitialPosition, guiSongviewInitialPosition;
	Vector3 mainCameraInitialPosition, cdCameraInitialPosition;
	public CameraOffsetPerspective cdCameraOffset;
	
	public virtual void Awake()
	{
		// Later SongSelect components replace this reference.
		instance = this;
		
		// Keeps input disabled until Start has finished bringing the scene in.
		controlLock = true;
		
		guiOtherInfo.gameObject.SetActive(false);
		
		arcadeSongView.gameObject.SetActive(false);
		guiSongView = arcadeSongView;
		
		GlobalVars.ChangeState(state.songselect);
		GlobalVars.ChangeScreen(screen.songselect);

		// Captured before the off-screen moves below so PopulateSongWheelAndCDs can reset to exact
		// offsets from them.
		guiOtherInfoInitialPosition = guiOtherInfo.localPosition;
		guiSongviewInitialPosition = guiSongView.localPosition;
		attractBillboardInitialPosition = attractBillboard.position;
		mainCameraInitialPosition = mainCamera.position;
		cdCameraInitialPosition = cdCamera.position;
		prizeBoxInitialPosition = redemptionPrizeBox.localPosition;

		// Width over height, so portrait screens give values below 1. The nearest of 9:16, 2:3 and
		// 3:4 picks the camera home and CD offset, with ties going to the earlier branch. E.g.
		// 1080×2340 gives 0.4615, distances 0.101, 0.205 and 0.288, so the 9:16 branch runs. An
		// exact 9:16 match skips all of this and keeps the captured values.
		float screenAspectDecimal = (float)Screen.width / (float)Screen.height;
		float viewportDecimal = (float)9 / (float)16;
		
		if (screenAspectDecimal != viewportDecimal)
		{
			float viewport1 = Mathf.Abs(screenAspectDecimal - viewportDecimal),
				viewport2 = Mathf.Abs(screenAspectDecimal - (float)2 / (float)3),
				viewport3 = Mathf.Abs(screenAspectDecimal - (float)3 / (float)4);
			
			if (viewport1 <= viewport2 && viewport1 <= viewport3)
			{
				mainCameraInitialPosition.x = -29.4f;
				mainCameraInitialPosition.z = 1.2f;
				cdCameraOffset.offset.x = 3.45f;
				cdCameraOffset.offset.y = -8.76f;
			}
			else if (viewport2 <= viewport1 && viewport2 <= viewport3)
			{
				mainCameraInitialPosition.x = -25;
				mainCameraInitialPosition.z = 10;
				cdCameraOffset.offset.x = 4.08f;
				cdCameraOffset.offset.y = -8.9f;
			}
			else if (viewport3 <= viewport1 && viewport3 <= viewport2)
			{
				mainCameraInitialPosition.x = -22.5f;
				mainCameraInitialPosition.z = 14;
				cdCameraOffset.offset.x = 4.6f;
				cdCameraOffset.offset.y = -9;
			}
		}

		HidePanels(1);

		//Load off screen
		float xPos = guiOtherInfo.localPosition.x + 1200;
		// Moves the info panel 1200 units right; Start later tweens it by -1200 back to its home.
		Vector3 sPos = guiOtherInfo.localPosition;
		sPos.x = xPos;
		guiOtherInfo.localPosition = sPos;

		xPos = guiSongView.localPosition.x + 1200;
		sPos = guiSongView.localPosition;
		sPos.x = xPos;
		guiSongView.localPosition = sPos;

		// Snaps the main camera to the out position; MoveWorldAndWheelIn later tweens it 50 units
		// back in.
		MoveMainCamera(-1,0);
		
		// Pushes the world camera back 350 on z; MoveWorldAndWheelIn tweens it forward by the same
		// amount.
		float zPos = worldCamera.position.z - 350;
		sPos = worldCamera.position;
		sPos.z = zPos;
		worldCamera.position = sPos;

		// Raises the CD camera 50 on y even though the local is named zPos; Start tweens it down
		// by 50.
		zPos = cdCamera.position.y + 50;
		sPos = cdCamera.position;
		sPos.y = zPos;
		cdCamera.position = sPos;

		// The prize box home was captured earlier, and the shifted position 25 units right is
		// stored as its final position before the box is hidden.
		zPos = redemptionPrizeBox.localPosition.x + 25;
		sPos = redemptionPrizeBox.localPosition;
		sPos.x = zPos;
		redemptionPrizeBox.localPosition = sPos;
		prizeBoxFinalPosition = redemptionPrizeBox.localPosition;
		redemptionPrizeBox.gameObject.SetActive(false);
		
		// A sample plays on the first selection only if the flag asked for one; clearing the flag
		// makes that apply to one scene load only.
		initialSongSelected = !SongOptions.instance.playSampleOnSceneLoad;
		SongOptions.instance.playSampleOnSceneLoad = false;

		mobileOptionsWindow.gameObject.SetActive(true);
		mobileOptionsInputs.gameObject.SetActive(false);
	}

	/// <summary>
	/// CancelInvoke stops repeated invoking of this method: after the first call when not on a
	/// server, otherwise after the fifth.
	/// </summary>
	public virtual void SyncMenuMusic()
	{
		syncSignals++;
		StartCoroutine(SoundManager.instance.UpdateMenuMusicSync());
		if (!GlobalVars.onServer || syncSignals >= syncSignalsMax)
			CancelInvoke("SyncMenuMusic");
	}

	/// <summary>
	/// Offsets are set from the stored home positions rather than added, so repeated calls do not
	/// push the views further away.
	/// </summary>
	public virtual IEnumerator PopulateSongWheelAndCDs()
	{
		//Send to offscreen so that it doesn't populate the GUI too late
		cdCamera.position = cdCameraInitialPosition + new Vector3(0, 50, 0);
		guiOtherInfo.localPosition = guiOtherInfoInitialPosition + new Vector3(1200, 0, 0);
		guiSongView.localPosition = guiSongviewInitialPosition + new Vector3(1200, 0, 0);

		// The song list is initialised only after LoadSongs has finished, and this coroutine does
		// not wait for that initialisation.
		yield return StartCoroutine(LoadSongs());

		StartCoroutine(SongInfo.InitializeNewSongList());
	}

	public virtual int GetSongsNeededToLoad()
	{
		// Number of loaded songs Start waits for before it shows the panels.
		return 14;
	}

	/// <summary>
	/// Also true once allSongsLoaded is set, so a library with fewer than 14 songs still lets Start
	/// continue.
	/// </summary>
	public virtual bool EnoughSongsLoaded()
	{
		bool result = numSongsLoaded >= GetSongsNeededToLoad();
		
		if (!result)
			result = allSongsLoaded;

		return result;
	}

	public virtual void StopWaterfallEffect()
	{
		waterfallEffect.enabled = false;
	}

	public virtual IEnumerator Start()
	{
		loadComplete = false;
		GlobalVars.attractWaitElapsed = 0;
		
		LoadScripts();
		
		SoundManager.instance.RestoreEQ();
		
		// Hidden at this point because controlLock is still true from Awake.
		GlobalVars.instance.mobileSettingsButton.gameObject.SetActive(!instance.controlLock);

		// A negative speed multiplier selects the inverted screen.
		if (SongOptions.instance.speedNewMultiplier >= 0)
			GlobalVars.inverseScreen = false;
		else
			GlobalVars.inverseScreen = true;
			
		mobileBillboardMaterial.color = new Color(0.3f,0.3f,0.3f,1);
		
		Software.instance.ForceCheckViewports();
		
		Software.instance.SetupMobileUI();
		
		ReadHighscores();
		
		if (GlobalVars.pendingIPCheck)
			Communications.instance.ForceCheckIP();
			
		if (UNETClient.queuedConnection)
			StartCoroutine(UNETClient.instance.MakeConnection());
		else
			UNETClient.queuedConnection = false;
		
		SoundManager.instance.CheckVolume();

		// Spins owed from earlier are dropped when roulette is turned off.
		if (!GlobalVars.instance.redemptionRoulette)
			GlobalVars.redemptionSpinsDue = 0;

		// When the redemption check passes, a due prize takes priority over due spins. Either way
		// the scene enters the redemption state, hides the info and score windows and sets a bpm
		// of 1000 for the wheel.
		if (!GlobalVars.instance.CheckRedemptionError())
		{
			if (GlobalVars.instance.redemptionPrizeDue > 0)
			{
				GlobalVars.playerstate = state.redemption;
				song.bpm = 1000;
				redemptionPrizeBox.gameObject.SetActive(true);
				guiOtherInfo.gameObject.SetActive(false);
				scoreAndMultiWindow.SetActive(false);
				StartCoroutine(AwardPrize());
			}
			else if (GlobalVars.redemptionSpinsDue > 0)
			{
				GlobalVars.playerstate = state.redemption;
				GlobalVars.instance.CalculateProbabilities();
				LoadTickets();
				redemptionPrizeBox.gameObject.SetActive(true);
				guiOtherInfo.gameObject.SetActive(false);
				scoreAndMultiWindow.SetActive(false);
				StartCoroutine(SongSelectGUI.instance.SpinReady());
				song.bpm = 1000;
			}
		}
	
		song.credits = (ObscuredInt)InGameCredits.CreditDefault;
		
		StartCoroutine(SoundManager.instance.LoadMusic(menuMusic, 0));
		
		// In redemption, redemption music plays; otherwise menu music starts here only when not on
		// a server.
		if (GlobalVars.playerstate == state.redemption)
			StartCoroutine(PlayRedemptionMusic());
		else if (!GlobalVars.onServer)
			StartCoroutine(SoundManager.instance.PlayMusic(0, 0, true, true, true, false));

		StartCoroutine(SoundManager.instance.UpdateMenuMusicSync());

		Fader.instance.FadeIn();

		// Only a bpm still at 0 gets the initial speed, so the redemption value of 1000 is kept.
		if (song.bpm == 0)
			song.bpm = INITIAL_WHEEL_SPEED;
		
		Assets.instance.SetSkin();

		// Camera moves and song loading run side by side; the loop below waits on loading only.
		StartCoroutine(MoveWorldAndWheelIn(1f,0.2f));

		StartCoroutine(PopulateSongWheelAndCDs());

		// Polled once per frame until EnoughSongsLoaded returns true.
		while (!EnoughSongsLoaded())
			yield return null;
		
		CheckAllBannersForFreeSongs();
		
		ShowPanels();
		
		// Normal path: the unlock display moves up, the CD camera returns down 50, and both panels
		// slide 1200 left back to their homes. Each 0.4 s wait matches the length of the tweens it
		// follows. In redemption only the song view slides in.
		if (GlobalVars.playerstate != state.redemption)
		{
			StartCoroutine(Helpers.TweenObjectY(SongSelectGUI.instance.unlockDisplayArcade.transform, -200, 0.4f, this));
			
			StartCoroutine(Helpers.TweenObjectY(cdCamera, -50, 0.8f, this));
	
			guiOtherInfo.gameObject.SetActive(true);
			guiSongView.gameObject.SetActive(true);
			
			yield return new WaitForSeconds(0.4f);
	
			StartCoroutine(Helpers.TweenObjectX(guiOtherInfo, -1200, 0.4f, this));
			StartCoroutine(Helpers.TweenObjectX(guiSongView, -1200, 0.4f, this));
			
			yield return new WaitForSeconds(0.4f);
		}
		else
		{
			guiSongView.gameObject.SetActive(true);
			
			yield return new WaitForSeconds(0.4f);
			
			StartCoroutine(Helpers.TweenObjectX(guiSongView, -1200, 0.4f, this));
			
			yield return new WaitForSeconds(0.4f);
		}

		mobileOptionsInputs.gameObject.SetActive(true);

		// selectedID is stored obscured and decrypted for the GUI; -1 shows the redemption view
		// instead of a song.
		if (GlobalVars.playerstate != state.redemption)
			SongSelectGUI.instance.ShowSongInfo(HelperMethods.Decrypt(selectedID));
		else
		{
			SongSelectGUI.instance.redemptionView.SetActive(true);
			SongSelectGUI.instance.ShowSongInfo(-1);
		}
		SongSelectGUI.instance.ShowGUI();

		// The song view is hidden again once the slide has finished.
		guiSongView.gameObject.SetActive(false);
		// Input is released only after every panel is in place.
		controlLock = false;
		loadComplete = true;
		GlobalVars.instance.HideLoadingScreenCRT();
		
		UNETClient.instance.UpdateGameLobbyInfo();

		// Beginner mode lasts one visit: it is cleared here along with triple mode and the mod
		// icons.
		if (Notefield.beginnerMode)
		{
			Notefield.beginnerMode = false;
			GlobalVars.instance.tripleMode = false;
			GlobalVars.instance.ClearModIcons();
		}
		Notefield.proMode = false;
		
		if (!GlobalVars.playerPrefersPro)
			GlobalVars.instance.SetMod(mod.pro,false);

		if (GlobalVars.playerstate == state.redemption)
			ShowPanels();
		
		// The multiplier is shown ×4 with no decimals, e.g. 1.5 becomes "6".
		mobileSpeed.text = (SongOptions.instance.speedNewMultiplier * 4).ToString("F0");
		// Lane graphic 1 is used without triple mode and graphic 0 with it.
		if (!GlobalVars.instance.tripleMode)
			instance.mobileOptions[2].sprite = instance.mobileLaneGraphics[1];
		else
			instance.mobileOptions[2].sprite = instance.mobileLaneGraphics[0];

		if (HelperMethods.Decrypt(GlobalVars.playerLogin))
			StartCoroutine(InGameCredits.OnMobileLogin(GlobalVars.instance));
	}

	public virtual void ShowSongPackWindow()
	{
		UISongPackDisplay.Localize(Lang.Str("mob_buytrack_pack_item"), Lang.Str("gen_numoff_num"));
		UISongPackWindow.ShowWindow();
	}
	
	/// <summary>
	/// Tweens the world camera forward 350 over worldDelay, which undoes the Awake offset, then
	/// waits a further 0.5 s before sliding the main camera in. With Start's values that is 1 s, a
	/// 1.5 s wait, then 0.2 s.
	/// </summary>
	IEnumerator MoveWorldAndWheelIn(float worldDelay, float wheelDelay)
	{
		StartCoroutine(Helpers.TweenObject( worldCamera, new Vector3(0,0,350), worldDelay, true, true, this));

		yield return new WaitForSeconds(worldDelay + 0.5f);
		
		MoveMainCamera(1, wheelDelay);
	}

	/// <summary>
	/// newColors indexes mobileColorIcons directly, so it must be within that array.
	/// </summary>
	public virtual void SetSkin(int newColors)
	{
		mobileOptions[0].sprite = mobileColorIcons[newColors];
	}

	/// <summary>
	/// Spawns a lobby item for a new connection. A duplicate connection ID is ignored, and a
	/// duplicate join ID is logged and rejected before either collection changes.
	/// </summary>
	public virtual void MultiItemAdd(int netPlayerConnectionID, int playerJoinID)
	{
		MultiplayerItem targetItem;
		
		// The container is created on first use, and MultiItemReset first clears any entries left
		// from a destroyed container. Outside the net lobby it sits at y 200.
		if (multiplayerItemContainer == null)
		{
			MultiItemReset();
			multiplayerItemContainer = new GameObject("Multiplayer Items");
			if (GlobalVars.playerstate != state.netlobby)
				multiplayerItemContainer.transform.position = new Vector3(0,200,0);
		}

		Vector3 newItemPosition = songPosition;
		// Spawn height is songPosition.y plus the container's y plus 200, e.g. 0 + 200 + 200 = 400
		// outside the lobby.
		newItemPosition.y += multiplayerItemContainer.transform.position.y + newMultiItemPosition;

		if (!multiplayerItemObject.ContainsKey(netPlayerConnectionID))
		{
			if (multiplayerItemList.ContainsKey(playerJoinID))
			{
				Debug.Log("!ERROR! SongSelect | MultiItemAdd: multiplayerItemList has a pre-existing key for playerJoinID(" + playerJoinID + ")");
				return;
			}
			
			multiplayerItemList.Add(playerJoinID, netPlayerConnectionID);

			multiplayerItemObject.Add(netPlayerConnectionID, Instantiate(multiItem, newItemPosition, Quaternion.identity));
			// When the new item belongs to this client's own connection, the selection moves to
			// its sorted index.
			if (UNETClient.instance != null && !ReferenceEquals(UNETClient.instance.client, null) && !ReferenceEquals(UNETClient.instance.client.connection, null))
				if (UNETClient.instance.client.connection.connectionId == netPlayerConnectionID)
					multiItemSelection = multiplayerItemList.IndexOfValue(netPlayerConnectionID);

			
			multiplayerItemObject[netPlayerConnectionID].transform.parent = multiplayerItemContainer.transform;
			
			
			targetItem = multiplayerItemObject[netPlayerConnectionID].GetComponent(typeof(MultiplayerItem)) as MultiplayerItem;
		}
	}

	/// <summary>
	/// Removes the item and keeps the selection on the same player where possible. Removing an item
	/// above the selection shifts the selection down one; removing the selected item keeps its
	/// index unless that now runs past the end. E.g. three items with selection 2: removing index 2
	/// leaves selection 1, and removing index 0 also gives 1.
	/// </summary>
	public virtual void MultiItemRemove(int netPlayerConnectionID)
	{
		if (multiplayerItemObject.ContainsKey(netPlayerConnectionID))
		{
			Destroy(multiplayerItemObject[netPlayerConnectionID]);
			multiplayerItemObject.Remove(netPlayerConnectionID);
			int selectionIndex = multiplayerItemList.IndexOfValue(netPlayerConnectionID);
			if (selectionIndex != -1)
			{
				multiplayerItemList.RemoveAt(selectionIndex);
				if (multiItemSelection == selectionIndex)
				{
					if (multiItemSelection > multiplayerItemList.Count - 1)
						multiItemSelection -= 1;
				}
				else
					if (multiItemSelection > selectionIndex)
						multiItemSelection -= 1;
			}
		}
	}

	/// <summary>
	/// Destroying the container also removes every child item, then both collections are emptied
	/// and the selection goes back to the first slot.
	/// </summary>
	public virtual void MultiItemReset()
	{
		if (multiplayerItemContainer != null)
			Destroy(multiplayerItemContainer);
		
		multiplayerItemObject.Clear();
		multiplayerItemList.Clear();
		
		multiItemSelection = 0;
	}

	/// <summary>
	/// Applies a player's lobby data to their item, creating it if needed. Updates are dropped
	/// unless the current net game contains this player and lists playerID among its connected
	/// players.
	/// </summary>
	public virtual void MultiItemUpdate(int playerJoinID,
		int playerID,
		string playerUser,
		string playerName,
		string playerNameDisplay,
		int playerSongCount,
		float playerBestScore,
		float playerBestPercent,
		float playerGameScore,
		float playerNoteScore,
		int playerLevel,
		int playerDifficulty,
		int playerDifficultyCategory,
		int venueID,
		string venueUser,
		string venueName,
		string venuePlayer,
		bool playerAvatarCustom)
	{
		//First ensure that we're actually a part of this game
		if (GlobalVars.netGameCom != null && GlobalVars.netGameCom.containsPlayer)
		{
			bool pass = false;
			for (int i = 0; i < GlobalVars.netGameCom.connectedPlayers.Count; i++)
				if (GlobalVars.netGameCom.connectedPlayers[i].connectionID == playerID)
					pass = true;

			if (!pass)
				return;
		}
		else
			return;
			
		//If this connection ID isn't already a part of the list
		if (!multiplayerItemObject.ContainsKey(playerID))
			MultiItemAdd(playerID, playerJoinID);
		
		// Checked again because MultiItemAdd can refuse the item when the join ID is already
		// taken.
		if (!multiplayerItemObject.ContainsKey(playerID))
			return;
		
		MultiplayerItem targetItem = multiplayerItemObject[playerID].GetComponent(typeof(MultiplayerItem)) as MultiplayerItem;
		targetItem.netPlayerConnectionID = playerID;
		targetItem.playerUser = playerUser;
		targetItem.playerName = playerName;
		targetItem.playerNameDisplay = playerNameDisplay;
		targetItem.playerSongCount = playerSongCount;
		targetItem.playerBestScore = playerBestScore;
		targetItem.playerBestPercent = playerBestPercent;
		targetItem.playerGameScore = playerGameScore;
		targetItem.playerNoteScore = playerNoteScore;
		targetItem.playerLevel = playerLevel;
		targetItem.playerDifficulty = playerDifficulty;
		targetItem.playerDifficultyCategory = playerDifficultyCategory;
		targetItem.venueID = venueID;
		targetItem.venueUser = venueUser;
		targetItem.venueName = venueName;
		targetItem.venuePlayer = venuePlayer;
		targetItem.playerAvatarCustom = playerAvatarCustom;
		
		// The item's GameObject is named after the display name.
		multiplayerItemObject[playerID].name = playerNameDisplay;
			
		targetItem.Setup();
	}
	
	/// <summary>
	/// Each frame moves every item toward songPosition.y - bannerSpace × (index − selection), so
	/// the selected item sits at songPosition.y and later join IDs sit below it. E.g. bannerSpace
	/// 100, selection 1 and index 3 give songPosition.y − 200. Lerp by songSwitchTime × deltaTime
	/// eases the move instead of snapping.
	/// </summary>
	public virtual void MultiItemAnimate()
	{
		if (multiplayerItemList != null)
		{
			for (int mi = 0; mi < multiplayerItemList.Count; mi++)
			{
				if (multiplayerItemObject != null && multiplayerItemList.Values[mi] != null)
				{
					if (!multiplayerItemObject.ContainsKey(multiplayerItemList.Values[mi]))
						MultiItemRemove(multiplayerItemList.Values[mi]);
					
					int distanceFromSelection = mi - multiItemSelection;
					
					float newPosition = songPosition.y - bannerSpace * distanceFromSelection;
					
					GameObject currentMultiItemObject = multiplayerItemObject[multiplayerItemList.Values[mi]];
					
					if (currentMultiItemObject != null)
					{
						Transform currentMultiItemTransform = currentMultiItemObject.transform;
						
						if (currentMultiItemTransform != null)
						{
							currentMultiItemTransform.position = new Vector3( currentMultiItemTransform.position.x,
							                                                 Mathf.Lerp(currentMultiItemTransform.position.y,
							                                                            newPosition,
							                                                            (float)(songSwitchTime * PreciseTime.deltaTime)),
							                                                 currentMultiItemTransform.position.z);
						}
						else
							Debug.Log("currentMultiItemTransform is null");
					}
					else
						Debug.Log("currentMultiItemObject is null");
				}
				else
					Debug.Log((!ReferenceEquals(multiplayerItemObject, null) ? "multiplayerItemList.Values[mi]" : "multiplayerItemObject") + " is null.");
			}
		}
		else
			Debug.Log("multiplayerItemList is null");
	}
	
	/// <summary>
	/// An activity level above 1, other than 10001, marks the game as queuing and shows the
	/// hold-to-quit prompt on mobile; otherwise the plain quit prompt is shown. The arcade quit
	/// prompt and the abandon text are hidden in both cases.
	/// </summary>
	public virtual void UpdateMultiplayerWheel()
	{
		if (GlobalVars.netGameCom != null && GlobalVars.netGameCom.gameActivityLevel > 1 && GlobalVars.netGameCom.gameActivityLevel != 10001)
		{
			//Time to game
			multiGameQueuing = true;
			netLobbyQuitMobileWithHold.gameObject.SetActive(true);
			netLobbyQuitMobile.gameObject.SetActive(false);
			netLobbyQuitArcade.SetActive(false);
		}
		else
		{
			multiGameQueuing = false;
			netLobbyQuitMobileWithHold.gameObject.SetActive(false);
			netLobbyQuitMobile.gameObject.SetActive(true);
			netLobbyQuitArcade.SetActive(false);
		}
			
		netLobbyAbandon.gameObject.SetActive(false);
		
		// Lobby input is read only when controlLock is off, while the item animation runs every
		// call.
		if (!controlLock)
			UpdateNetLobbyInputs();

		MultiItemAnimate();
	}
	
	/// <summary>
	/// Selection moves by direction and is clamped without wrapping, and the wheel sound plays only
	/// if it actually moved. E.g. with three items at selection 2, moving by +1 stays at 2 and
	/// plays no sound.
	/// </summary>
	public virtual void SwitchMultiItemSelection(int direction)
	{
		int multiItemSelectionAnimateBuffer = multiItemSelection;
		multiItemSelection += direction;
		multiItemSelection = Mathf.Clamp(multiItemSelection, 0, multiplayerItemList.Count - 1);
		if (multiItemSelection != multiItemSelectionAnimateBuffer)
			SoundManager.instance.PlaySFX(1, sfxclip.wheel, 1, 0.7f);
	}
}

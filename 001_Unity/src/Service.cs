/*
 * Runs the service and settings screen in two forms. The first is a touch-driven mobile menu. Its
 * edits are staged in private fields and moved to and from GlobalVars.instance by GetSettings and
 * SetSettings. The second is a text menu that Update drives every frame through NavigateMenu and
 * the per-page Navigate*Menu methods, which edit GlobalVars directly. SwitchScreen builds
 * currentMenuLabels from a page's text array, WriteMenuOptions fills the matching values and
 * WriteMenuText renders both, so row indices in text arrays, option writers and handlers must
 * agree. Buttons come from InputOptions.instance: 9 selects or raises, 8 lowers or backs out, and
 * 6 and 7 move up and down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BooSystem = Boo.Lang.Runtime;
using RuntimeServices = Boo.Lang.Runtime.RuntimeServices;
using UnityBuiltins = UnityScript.Lang.UnityBuiltins;
using UnityRuntimeServices = UnityScript.Lang.UnityRuntimeServices;
using Extensions = UnityScript.Lang.Extensions;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// One component holds both menus and every page handler, and exposes itself through the static
/// instance.
/// </summary>
[Serializable]
public class Service : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only by the object that owns it. Update returns early
	/// while it is null, and Start initialises only when it is set.
	/// </summary>
	[NonSerialized]
	public static Service instance;

	/// <summary>
	/// Selected row of the text menu. Row 0 holds the page title, so navigation keeps this between
	/// 1 and menuSize. SwitchScreen resets it to 1, or to lastMainMenuItem on page 0.
	/// </summary>
	private int activeMenuItem;

	/// <summary>
	/// Page index dispatched by NavigateMenus: 0 main, 1 buttons, 2 coins, 3 tickets, 4 game
	/// options, 5 network, 6 debug, 7 video, 8 bookkeeping. It is static, and in this class only
	/// SwitchScreen changes it.
	/// </summary>
	[NonSerialized]
	public static int activeMenuPage;

	private bool activeMenuSelection;

	/// <summary>
	/// Index of the last row, which pages with an appended back row treat as "back". NavigateMenu
	/// recomputes it from currentMenuLabels every frame, and NavigateButtonMenu overwrites it from
	/// calibrationLabels.
	/// </summary>
	private int menuSize;

	/// <summary>
	/// One panel per mobile menu id. MobileChangeMenuLogic activates only the entry whose index
	/// equals the requested id, and MobileUpdateMenu ignores ids outside this array.
	/// </summary>
	[HeaderAttribute("Mobile Containers")]
	public GameObject[] mobileMenuScreens;

	public TextMeshProUGUI[] mobileMainLabels;

	public TextMeshProUGUI[] mobileMainOptionText;

	public InputField[] mobileMainOptionFields;

	public TextMeshProUGUI[] mobileMainOptionNumbers;

	public Image[] mobileMainOptions;

	public TextMeshProUGUI[] mobileGraphicsLabels;

	public Image[] mobileGraphicsOptions;

	public TextMeshProUGUI[] mobileGameplayLabels;

	public Image[] mobileGameplayOptions;

	public TextMeshProUGUI[] mobileControlLabels;

	public Image[] mobileControlOptions;

	public GameObject[] mobileControlDisplays;

	public TextMeshProUGUI[] mobileDebugLabels;

	public Image[] mobileDebugOptions;

	public Image[] mobileSystemOptions;

	/// <summary>
	/// Sprites picked by index. Entries 0 and 1 are the two states of each toggle, and entries 4 to
	/// 8 are used by the multi-step settings in MobileUpdateMenu.
	/// </summary>
	public Sprite[] mobileIcons;

	[HeaderAttribute("Mobile Settings")]
	private float offset;

	private float videoOffset;

	private bool use3dWheel = false;

	private bool use2dNotes = false;

	private bool spinningNotes = false;

	private bool notePhysics = false;

	private bool colorExplosions = false;

	private bool lowQuality = false;

	/// <summary>
	/// Level-of-detail floor. MobileChangeOption cycles it 1, 2, 3 and back to 1, and the quality
	/// presets set 1, 2 or 3.
	/// </summary>
	private int lodMin;

	private NotesOnScreenLevel maxNotesOnScreen = default(NotesOnScreenLevel);

	/// <summary>
	/// Takes 0, 0.5, 0.75 or 1 from the mobile controls. MobileUpdateMenu compares it exactly
	/// against those values and shows a separate icon for anything else.
	/// </summary>
	private float laneFlashAlpha;

	private bool lowerDifficultyOnDeath = false;

	/// <summary>
	/// MobileChangeOption lets noTwoHits stay true only while noThreeHits is also true.
	/// </summary>
	private bool noThreeHits = false;

	private bool noTwoHits = false;

	private bool miniMode = false;

	private bool centerNotes = false;

	private bool autoOffset = false;

	private bool onScreenController = false;

	private bool bluetoothController = false;

	/// <summary>
	/// Copy of GlobalVars.playerNoteSpeed. Its sign acts as the reverse flag: a negative value adds
	/// the reverse text and picks the reversed previews, and the controller cycle flips it by
	/// multiplying by -1.
	/// </summary>
	private float speedCurrent;

	/// <summary>
	/// Sixteen input names, with bluetoothKeys holding the matching KeyCode at the same index.
	/// GetSettings and SetSettings copy by this array's length, so the GlobalVars arrays need at
	/// least 16 entries.
	/// </summary>
	private string[] bluetoothSettings = new string[16];

	private KeyCode[] bluetoothKeys = new KeyCode[16];

	private bool debugRecordGameFPS = false;

	private bool debugShowTouchBoxes = false;

	private bool multiOnlineEnabled;

	private bool showMascots;

	private bool stereoAudio = false;

	/// <summary>
	/// Id of the mobile panel on screen. It selects the branch in MobileUpdateMenu,
	/// MobileChangeOption and MobileResetDefaults, and picks the exit taken by save and restore.
	/// </summary>
	private int mobileCurrentMenu = 0;

	/// <summary>
	/// Guards MobileChangeMenuLogic, so a request arriving during another switch's 0.1 s wait is
	/// dropped rather than queued.
	/// </summary>
	private bool mobileMenuSwitchInProgress = false;

	public Transform mobileResetConfirmation;

	/// <summary>
	/// Resting local position, captured in Start. Both reset-confirmation slide methods place the
	/// panel relative to it, so they must not run before Start.
	/// </summary>
	private Vector3 mobileResetConfirmationInitialPosition;

	public TextMeshProUGUI controllerLabel;

	public Image screenPreview;

	public Sprite[] screenPreviewImages;

	public GameObject oscPreview;

	/// <summary>
	/// Recomputed whenever MobileUpdateMenu draws menu 0, from bluetoothController,
	/// onScreenController, centerNotes and the sign of speedCurrent. MobileChangeOption reads it to
	/// choose the next controller layout.
	/// </summary>
	public ControllerMode controllerMode = default(ControllerMode);

	public GameObject oscPreviewMain;

	public Image screenPreviewMain;

	public TextMeshProUGUI controllerLabelMain;

	/// <summary>
	/// Index into bluetoothSettings and bluetoothKeys that the next captured input is written to.
	/// </summary>
	private int lastConfig;

	/// <summary>
	/// Name built by SeekInput: a KeyCode name, an axis name with a + or - suffix, or null when
	/// nothing was pressed.
	/// </summary>
	private string lastInput;

	/// <summary>
	/// While true, LateUpdate polls SeekInput each frame. MobileConfigButton sets it, and a
	/// completed capture or MobileConfigCancel clears it.
	/// </summary>
	private bool seekingInput = false;

	private KeyCode lastInputKey = KeyCode.None;

	[HeaderAttribute("New settings")]
	public GameObject[] menuScreens;

	public string[] mainMenuText;

	public string[] mainMenuDebugText;

	public string[] bookkeepingMenuText;

	public string[] videoMenuText;

	public string[] inputMenuText;

	public string[] coinMenuText;

	public string[] ticketMenuText;

	public string[] gameMenuText;

	public string[] networkMenuText;

	public string[] debugMenuText;

	/// <summary>
	/// Label keys of the page on screen, with row 0 as the title. SwitchScreen builds it, and
	/// WriteMenuText may blank entries in place for hidden rows.
	/// </summary>
	public string[] currentMenuLabels;

	/// <summary>
	/// Value strings aligned by index with currentMenuLabels. On page 5 this is the same array
	/// object as newNetworkMenuOptions, so a write through either name is seen by both.
	/// </summary>
	public string[] currentMenuOptions;

	public string[] genericText;

	public string[] instructionsText;

	public GameObject[] videoMenuImages;

	public TextMeshProUGUI menuTitle;

	public TextMeshProUGUI menuLabels;

	public TextMeshProUGUI menuOptions;

	public TextMeshProUGUI menuInstructions;

	public TextMeshProUGUI menuDebug;

	/// <summary>
	/// Indexed by role in WriteMenuText: 0 normal, 1 selected, 3 disabled, 4 last row, 5 skipped
	/// row, 6 non-numeric value.
	/// </summary>
	public Color[] menuColors;

	public AudioClip menuMusic;

	public GameObject[] buttonGraphics;

	public TextMesh[] buttonHardwareOffset;

	/// <summary>
	/// Milliseconds taken from InputOptions.instance.neonButtonsTime on each lane's tap in
	/// NavigateButtonMenu, printed as two digits.
	/// </summary>
	public int[] buttonHardwareOffsetValues;

	/// <summary>
	/// UV step used by SetTicketGraphics. The second column is shifted by half of x, and rows use
	/// 0, 1 or 2 times y.
	/// </summary>
	public Vector2 ticketDim = new Vector2(458, 170);

	public GameObject[] ticketObject;

	public TextMesh[] ticketValues;

	public TextMesh[] ticketChancesPercent;

	public TextMesh[] ticketChancesFraction;

	public TextMeshProUGUI debugText;

	[HeaderAttribute("Legacy settings")]
	public Camera[] menuCamera;

	public GameObject[] activeLabel;

	public GameObject[] activeOption;

	public GameObject mainMenuTitle;

	public GameObject[] mainMenuCategories;

	public GameObject[] mainMenuLabels;

	public GameObject[] mainMenuOptions;

	public TextMesh mainDebugVersion;

	public TextMesh mainDebugServer;

	public TextMesh mainDebugUpdate;

	public TextMesh mainDebugOnline;

	public TextMesh mainDebugMachineID;

	public TextMesh mainDebugVenueID;

	public GameObject coinHelpImages;

	public GameObject calibrationTitle;

	public GameObject[] calibrationLabels;

	public GameObject[] calibrationOptions;

	public TextMesh calibrationFPStext;

	public GameObject gameplayTitle;

	public GameObject[] gameplayLabels;

	public GameObject[] gameplayOptions;

	public GameObject coinTitle;

	public GameObject[] coinLabels;

	public GameObject[] coinOptions;

	public GameObject[] networkLabels;

	public GameObject[] networkOptions;

	public GameObject networkAvailable;

	public TextMesh networkReturnLabel;

	public TextMesh networkReturnOption;

	/// <summary>
	/// Count of parsed networks, capped at maxNetworks, and set to 0 when a scan's output has no
	/// records.
	/// </summary>
	public int networkEnum = 0;

	public TextMesh[] networkWireLabels;

	public TextMesh[] networkWireOptions;

	public Image[] networkWireSignal;

	public Sprite[] networkSignalTextures;

	/// <summary>
	/// networkSSID, networkMAC, networkSignal and networkEncryption are parallel arrays indexed by
	/// network number. They are reallocated on each scan that returns records.
	/// </summary>
	public string[] networkSSID;

	public string[] networkMAC;

	public int[] networkSignal;

	public int[] networkEncryption;

	/// <summary>
	/// True while a password is typed for a secured network. Update then skips NavigateMenu, so the
	/// up and down buttons change the character instead of the row.
	/// </summary>
	public bool networkPasswordMode = false;

	public string networkPassword;

	/// <summary>
	/// Index into passChars of the selected character. In NavigateNetworkMenu, index 0 leaves
	/// password mode, 1 submits, and every other index appends its character.
	/// </summary>
	public int networkCurrentChar = 0;

	public GameObject[] networkEnterButton;

	[NonSerialized]
	public string passChars = "   abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()-+=_\\|/?<>,.\"'`~1234567890";

	public int activeCamera = 0;

	public int activeReceptor = 0;

	public float sensitivityAdjustment = 0.05f;

	public float[] buttonSensitivity = new float[6];

	public float inactiveColor = 0.1f;

	public float activeColor = 1.0f;

	public float[] colorDim = new float[6];

	public bool[] changedCals = new bool[6];

	public GameObject[] activeSensors;

	public TextMeshProUGUI[] activeSensorText;

	public Image[] calibrationButtons;

	private float timeSinceLastCal = 0.0f;

	public string[] instructions;

	private Startup startup;

	public GameObject arcadeMenu;

	public GameObject mobileMenu;

	private bool startComplete = false;

	private double serviceStartTime = 0;

	private int fromScreen = 0;

	/// <summary>
	/// Asks WriteMenuText to re-measure the title, label and option widths before scaling. It is
	/// set on a page switch and on a language change.
	/// </summary>
	private bool newInitialScales = false;

	private Color thisColor;

	/// <summary>
	/// Preferred widths measured when newInitialScales was set: 0 for the title, 1 for labels, 2
	/// for options.
	/// </summary>
	private float[] initialScales = new float[3];

	public TMP_FontAsset defaultFont;

	/// <summary>
	/// Two-step arming for main-menu row 9. The first press only relabels the row, and the second
	/// loads the arcade defaults.
	/// </summary>
	private bool confirmDefault = false;

	/// <summary>
	/// Row restored when returning to page 0. NavigateMainMenu records it every frame.
	/// </summary>
	private int lastMainMenuItem = 1;

	/// <summary>
	/// Time of the last repeat step in HoldSet. It is shared by every held setting, so only one
	/// held value can step within each 0.05 s window.
	/// </summary>
	private double lastInc;

	public RectTransform bookkeepingScrollPanel;

	public TextMeshProUGUI bookkeepingText;

	/// <summary>
	/// Set when page 6 opens and cleared when NavigateDebugMenu leaves it.
	/// </summary>
	[NonSerialized]
	public static bool inDebugMenu = false;

	private float[] activeSensorArray = new float[16];

	/// <summary>
	/// Index of the test image shown on page 7. It wraps within 0 to the image count minus 2.
	/// </summary>
	private int currentVideoTest;

	/// <summary>
	/// While set, Update skips menu navigation and the network page accepts no new actions. It is
	/// held during a blocking connection attempt.
	/// </summary>
	private bool controlLock;

	/// <summary>
	/// activeMenuItem minus 5: the index into the network arrays for the selected row. It is
	/// negative on the fixed rows above the list.
	/// </summary>
	private int networkLine;

	/// <summary>
	/// Row label saved while that row shows the password prompt. TryPassword puts it back.
	/// </summary>
	private string tempSSID;

	/// <summary>
	/// Network page rows: the fixed rows of networkMenuText, then one row per scanned network,
	/// rebuilt by ListWirelessNetworks. newNetworkMenuOptions has two more entries than this array,
	/// so it still covers the blank and back rows that SwitchScreen appends.
	/// </summary>
	public string[] newNetworkMenuText;

	public string[] newNetworkMenuOptions;

	public int maxNetworks = 15;

	private bool firstRunLWN = true;

	/// <summary>
	/// Places the panel 2000 units right of its resting x, then starts Helpers.TweenObjectX with
	/// arguments -2000 and 0.2. The panel is activated in the same frame. This depends on
	/// mobileResetConfirmationInitialPosition being captured in Start.
	/// </summary>
	public void MobileShowResetConfirmation()
	{
		float x = mobileResetConfirmationInitialPosition.x + 2000f;
		Vector3 pos = mobileResetConfirmation.localPosition;
		pos.x = x;
		mobileResetConfirmation.localPosition = pos;
		StartCoroutine(Helpers.TweenObjectX(mobileResetConfirmation, -2000f, 0.2f, this));
		mobileResetConfirmation.gameObject.SetActive(true);
	}

	/// <summary>
	/// Runs the hide as a coroutine, so the panel is deactivated only after the tween completes.
	/// </summary>
	public void MobileHideResetConfirmation()
	{
		StartCoroutine(MobileHideResetConfirmationCoroutine());
	}

	public virtual IEnumerator MobileHideResetConfirmationCoroutine()
	{
		// Starts from the resting x and tweens with the same -2000 argument as the show path. The
		// yield keeps SetActive(false) waiting until the nested coroutine ends.
		float x = mobileResetConfirmationInitialPosition.x;
		Vector3 pos = mobileResetConfirmation.localPosition;
		pos.x = x;
		mobileResetConfirmation.localPosition = pos;
		yield return StartCoroutine(Helpers.TweenObjectX(mobileResetConfirmation, -2000f, 0.2f, this));
		mobileResetConfirmation.gameObject.SetActive(false);
	}

	/// <summary>
	/// Requests the transition scene and then the calibration scene in the same call, the same
	/// pattern ReturnToGame uses for the select scene.
	/// </summary>
	public void MobileCalibration()
	{
		SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
		SceneManager.LoadScene(HelperConsts.CALIBRATION_SCENE);
	}

	/// <summary>
	/// The identity check keeps a newer Service from losing the static reference when an older one
	/// is destroyed.
	/// </summary>
	public virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Entry point for UI buttons. The switch runs as a coroutine so that it can wait before
	/// swapping panels.
	/// </summary>
	public void MobileChangeMenu(int menuID)
	{
		StartCoroutine(MobileChangeMenuLogic(menuID));
	}

	/// <summary>
	/// Commits the staged mobile settings to GlobalVars and saves them before switching.
	/// MobileChangeMenu alone leaves edits staged.
	/// </summary>
	public void MobileSaveAndChangeMenu(int menuID)
	{
		MobileWriteSettings();
		MobileChangeMenu(menuID);
	}

	/// <summary>
	/// A call made while another switch is still waiting returns without doing anything.
	/// </summary>
	public virtual IEnumerator MobileChangeMenuLogic(int menuID)
	{
		if (!mobileMenuSwitchInProgress)
		{
			mobileMenuSwitchInProgress = true;
			// After the 0.1 s delay the id is stored and the panels are swapped. MobileUpdateMenu
			// runs once before the panels are toggled and once after.
			yield return new WaitForSeconds(0.1f);
			mobileCurrentMenu = menuID;
			MobileUpdateMenu();
			for (int i = 0; i < mobileMenuScreens.Length; i++)
			{
				if (i == menuID)
				{
					mobileMenuScreens[i].SetActive(true);
				}
				else
				{
					mobileMenuScreens[i].SetActive(false);
				}
			}
			// Hides the input-capture overlay that MobileConfigButton shows. seekingInput is left
			// unchanged here.
			mobileControlDisplays[3].SetActive(false);
			mobileMenuSwitchInProgress = false;
			MobileUpdateMenu();
		}
	}

	/// <summary>
	/// SetSettings must run before SaveSettings, or the save would store the values GlobalVars held
	/// before the edits.
	/// </summary>
	public void MobileWriteSettings()
	{
		SetSettings();
		GlobalVars.instance.SaveSettings();
	}

	/// <summary>
	/// Saves, then leaves: menu 0 quits to the game, menu 5 returns to menu 0, and any other menu
	/// returns to menu 1. MobileRestoreSettings uses the same exits after discarding edits.
	/// </summary>
	public void MobileSaveSettings()
	{
		MobileWriteSettings();
		switch (mobileCurrentMenu)
		{
			case 0:
				QuitToGame();
				break;
			case 5:
				MobileChangeMenu(0);
				break;
			default:
				MobileChangeMenu(1);
				break;
		}
	}

	/// <summary>
	/// Applies graphics preset qualityID to menu 2's fields, then writes every staged field to
	/// GlobalVars without saving to storage.
	/// </summary>
	public void MobileLoadDefaultsQuality(int qualityID)
	{
		MobileLoadDefaults(2, qualityID);
		SetSettings();
	}

	/// <summary>
	/// Resets one menu's fields, or every menu's fields when menuID is -1.
	/// </summary>
	public void MobileLoadDefaults(int menuID)
	{
		MobileLoadDefaults(menuID, -1);
	}

	/// <summary>
	/// Reads milliseconds from the input field and stores seconds, so text "25" gives 0.025. Text
	/// that does not parse is replaced by the current value in whole milliseconds, and the stored
	/// value is kept.
	/// </summary>
	public void MobileSetOffsetVideo()
	{
		// TryParse overwrites result with 0 on failure, so the else branch rewrites the field from
		// videoOffset rather than from result.
		float result = videoOffset;
		if (float.TryParse(mobileMainOptionFields[0].text, out result))
		{
			videoOffset = result / 1000f;
		}
		else
		{
			mobileMainOptionFields[0].text = (videoOffset * 1000f).ToString("F0");
		}
	}

	/// <summary>
	/// Same steps as MobileSetOffsetVideo, applied to the input offset and field 1.
	/// </summary>
	public void MobileSetOffsetInput()
	{
		float result = offset;
		if (float.TryParse(mobileMainOptionFields[1].text, out result))
		{
			offset = result / 1000f;
		}
		else
		{
			mobileMainOptionFields[1].text = (offset * 1000f).ToString("F0");
		}
	}

	/// <summary>
	/// Resets fields for one mobile menu. For menuID -1 every case ends in a goto to the next, so
	/// cases 0 to 6 all run in order. For menuID 0 to 6 only that case runs before breaking, and
	/// menu 1 has nothing of its own to reset.
	/// </summary>
	public void MobileLoadDefaults(int menuID, int qualityID)
	{
		// quality ends up equal to qualityID in both branches. The value -1 selects the GlobalVars
		// defaults in case 2.
		int quality = default(int);
		if (qualityID == -1)
		{
			quality = -1;
		}
		else
		{
			quality = qualityID;
		}
		switch (menuID)
		{
			case -1:
			case 0:
				// Loads the mobile defaults into GlobalVars with argument true, then takes only
				// the two offsets into the staged fields.
				GlobalVars.instance.LoadMobileDefaults(true);
				videoOffset = GlobalVars.instance.videoOffset;
				offset = GlobalVars.instance.inputOffset;
				if (menuID >= 0)
				{
					break;
				}
				goto case 1;
			case 1:
				if (menuID >= 0)
				{
					break;
				}
				goto case 2;
			case 2:
				// Quality -1 reloads the GlobalVars mobile defaults and pulls every field back
				// through GetSettings, replacing fields set by earlier cases as well. Quality 0
				// enables spinning notes, note physics and color explosions with lodMin 1. Quality
				// 1 keeps only color explosions, with lodMin 2. Any other value uses 2D notes with
				// lodMin 3.
				switch (quality)
				{
					case -1:
						GlobalVars.instance.LoadMobileDefaults();
						GetSettings();
						break;
					case 0:
						use3dWheel = false;
						use2dNotes = false;
						spinningNotes = true;
						notePhysics = true;
						colorExplosions = true;
						lowQuality = false;
						lodMin = 1;
						maxNotesOnScreen = NotesOnScreenLevel.High;
						break;
					case 1:
						use3dWheel = false;
						use2dNotes = false;
						spinningNotes = false;
						notePhysics = false;
						colorExplosions = true;
						lowQuality = true;
						lodMin = 2;
						maxNotesOnScreen = NotesOnScreenLevel.Medium;
						break;
					default:
						use3dWheel = false;
						use2dNotes = true;
						spinningNotes = false;
						notePhysics = false;
						colorExplosions = false;
						lowQuality = true;
						lodMin = 3;
						maxNotesOnScreen = NotesOnScreenLevel.Low;
						break;
				}
				if (menuID >= 0)
				{
					break;
				}
				goto case 3;
			case 3:
				// Gameplay defaults. 0.75 is one of the laneFlashAlpha values that
				// MobileChangeOption steps through.
				laneFlashAlpha = 0.75f;
				lowerDifficultyOnDeath = false;
				noThreeHits = true;
				noTwoHits = false;
				miniMode = false;
				centerNotes = false;
				autoOffset = true;
				if (menuID >= 0)
				{
					break;
				}
				goto case 4;
			case 4:
				onScreenController = false;
				bluetoothController = false;
				if (menuID >= 0)
				{
					break;
				}
				goto case 5;
			case 5:
				debugRecordGameFPS = false;
				debugShowTouchBoxes = false;
				if (menuID >= 0)
				{
					break;
				}
				goto case 6;
			// Last case, reached directly for menu 6 or by fall-through for -1; it always breaks.
			case 6:
				multiOnlineEnabled = true;
				showMascots = true;
				stereoAudio = false;
				break;
		}
	}

	/// <summary>
	/// Staged fields are not written back until a save, although case 0 and quality -1 load
	/// defaults into GlobalVars itself.
	/// </summary>
	public void MobileResetDefaults()
	{
		MobileLoadDefaults(mobileCurrentMenu);
		MobileUpdateMenu();
	}

	public void MobileResetDefaultsAll()
	{
		MobileLoadDefaults(-1);
		MobileUpdateMenu();
	}

	/// <summary>
	/// Discards staged edits by re-reading GlobalVars, then leaves the same way MobileSaveSettings
	/// does.
	/// </summary>
	public void MobileRestoreSettings()
	{
		GetSettings();
		switch (mobileCurrentMenu)
		{
			case 0:
				QuitToGame();
				break;
			case 5:
				MobileChangeMenu(0);
				break;
			default:
				MobileChangeMenu(1);
				break;
		}
	}

	/// <summary>
	/// Copies every mobile setting from GlobalVars into the staged fields. It also pushes the note
	/// speed into SongOptions.instance.speedNewMultiplier, so SongOptions.instance must exist when
	/// this runs.
	/// </summary>
	public virtual void GetSettings()
	{
		offset = GlobalVars.instance.inputOffset;
		videoOffset = GlobalVars.instance.videoOffset;
		use3dWheel = GlobalVars.instance.use3dWheel;
		use2dNotes = GlobalVars.instance.use2dNotes;
		spinningNotes = GlobalVars.instance.spinningNotes;
		notePhysics = GlobalVars.instance.notePhysics;
		colorExplosions = GlobalVars.instance.colorExplosions;
		lowQuality = GlobalVars.instance.lowQuality;
		lodMin = GlobalVars.instance.lodMin;
		maxNotesOnScreen = GlobalVars.instance.maxNotesOnScreen;
		multiOnlineEnabled = GlobalVars.instance.multiOnlineEnabled;
		showMascots = GlobalVars.instance.showMascots;
		noThreeHits = GlobalVars.instance.noThreeHits;
		noTwoHits = GlobalVars.instance.noTwoHits;
		miniMode = GlobalVars.instance.miniMode;
		centerNotes = GlobalVars.instance.centerNotes;
		stereoAudio = GlobalVars.instance.stereoAudio;
		onScreenController = GlobalVars.instance.onScreenController;
		bluetoothController = GlobalVars.instance.bluetoothController;
		// The two debug flags are static members of GlobalVars, not fields of its instance.
		debugShowTouchBoxes = GlobalVars.debugShowTouchBoxes;
		debugRecordGameFPS = GlobalVars.debugRecordGameFPS;
		for (int i = 0; i < Extensions.get_length(bluetoothSettings); i++)
		{
			bluetoothSettings[i] = GlobalVars.instance.bluetoothSettings[i];
			bluetoothKeys[i] = GlobalVars.instance.bluetoothKeys[i];
		}
		lowerDifficultyOnDeath = GlobalVars.instance.lowerDifficultyOnDeath;
		laneFlashAlpha = GlobalVars.instance.laneFlashAlpha;
		autoOffset = GlobalVars.instance.autoOffset;
		speedCurrent = GlobalVars.playerNoteSpeed;
		SongOptions.instance.speedNewMultiplier = GlobalVars.playerNoteSpeed;
	}

	/// <summary>
	/// Inverse of GetSettings: writes the staged fields to GlobalVars without saving. Beyond
	/// copying, it applies the touch hit-box flag through SetDebugTouchHitBoxes and calls
	/// ChangeQualityShaders after the graphics fields are written.
	/// </summary>
	public virtual void SetSettings()
	{
		GlobalVars.instance.inputOffset = offset;
		GlobalVars.instance.videoOffset = videoOffset;
		GlobalVars.instance.use3dWheel = use3dWheel;
		GlobalVars.instance.use2dNotes = use2dNotes;
		GlobalVars.instance.spinningNotes = spinningNotes;
		GlobalVars.instance.notePhysics = notePhysics;
		GlobalVars.instance.colorExplosions = colorExplosions;
		GlobalVars.instance.lowQuality = lowQuality;
		GlobalVars.instance.lodMin = lodMin;
		GlobalVars.instance.maxNotesOnScreen = maxNotesOnScreen;
		GlobalVars.instance.multiOnlineEnabled = multiOnlineEnabled;
		GlobalVars.instance.showMascots = showMascots;
		GlobalVars.instance.noThreeHits = noThreeHits;
		GlobalVars.instance.noTwoHits = noTwoHits;
		GlobalVars.instance.miniMode = miniMode;
		GlobalVars.instance.centerNotes = centerNotes;
		GlobalVars.instance.stereoAudio = stereoAudio;
		GlobalVars.instance.onScreenController = onScreenController;
		GlobalVars.instance.bluetoothController = bluetoothController;
		GlobalVars.debugShowTouchBoxes = debugShowTouchBoxes;
		GlobalVars.SetDebugTouchHitBoxes(GlobalVars.debugShowTouchBoxes);
		GlobalVars.debugRecordGameFPS = debugRecordGameFPS;
		for (int i = 0; i < Extensions.get_length(bluetoothSettings); i++)
		{
			GlobalVars.instance.bluetoothSettings[i] = bluetoothSettings[i];
			GlobalVars.instance.bluetoothKeys[i] = bluetoothKeys[i];
		}
		GlobalVars.instance.ChangeQualityShaders();
		GlobalVars.instance.lowerDifficultyOnDeath = lowerDifficultyOnDeath;
		GlobalVars.instance.laneFlashAlpha = laneFlashAlpha;
		GlobalVars.instance.autoOffset = autoOffset;
		// Unlike GetSettings, this does not update SongOptions.instance.speedNewMultiplier.
		GlobalVars.playerNoteSpeed = speedCurrent;
	}

	/// <summary>
	/// Redraws only the panel for mobileCurrentMenu from the staged fields. Menu 1 has no widgets
	/// to update, and out-of-range ids return early.
	/// </summary>
	public virtual void MobileUpdateMenu()
	{
		if (mobileCurrentMenu < 0 || mobileCurrentMenu >= mobileMenuScreens.Length)
		{
			return;
		}
		switch (mobileCurrentMenu)
		{
			case 0:
				// Offsets are shown as whole milliseconds, so 0.0254 s shows as "25".
				mobileMainOptionFields[0].text = (videoOffset * 1000f).ToString("F0");
				mobileMainOptionFields[1].text = (offset * 1000f).ToString("F0");
				// Picks the label and controllerMode from the two controller flags, centerNotes
				// and the sign of speedCurrent. Bluetooth takes precedence. On-screen needs
				// centerNotes for forward speed and no centerNotes for reverse. Unlisted
				// combinations, such as lanes with centered notes, fall to Custom.
				if (bluetoothController && !centerNotes && !(speedCurrent < 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_control_bluetooth");
					controllerMode = ControllerMode.Bluetooth;
				}
				else if (bluetoothController && !centerNotes && !(speedCurrent >= 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_control_bluetooth") + "\n" + Lang.Str("mob_speed_reverse");
					controllerMode = ControllerMode.Bluetooth;
				}
				else if (bluetoothController && centerNotes && !(speedCurrent < 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_control_bluetooth") + "\n" + Lang.Str("mob_control_custom");
					controllerMode = ControllerMode.Bluetooth;
				}
				else if (bluetoothController && centerNotes && !(speedCurrent >= 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_control_bluetooth") + "\n" + Lang.Str("mob_control_custom") + "\n" + Lang.Str("mob_speed_reverse");
					controllerMode = ControllerMode.Bluetooth;
				}
				else if (onScreenController && centerNotes && !(speedCurrent < 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_control_osc");
					controllerMode = ControllerMode.OSC;
				}
				else if (onScreenController && !centerNotes && !(speedCurrent >= 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_control_osc") + "\n" + Lang.Str("mob_speed_reverse");
					controllerMode = ControllerMode.OSCReverse;
				}
				else if (!onScreenController && !centerNotes && !(speedCurrent < 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_titlescreen_taplanes");
					controllerMode = ControllerMode.Lanes;
				}
				else if (!onScreenController && !centerNotes && !(speedCurrent >= 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_titlescreen_taplanes") + "\n" + Lang.Str("mob_speed_reverse");
					controllerMode = ControllerMode.LanesReverse;
				}
				else if (!(speedCurrent >= 0f))
				{
					controllerLabelMain.text = Lang.Str("mob_control_custom") + "\n" + Lang.Str("mob_speed_reverse");
					controllerMode = ControllerMode.Custom;
				}
				else
				{
					controllerLabelMain.text = Lang.Str("mob_control_custom");
					controllerMode = ControllerMode.Custom;
				}
				// Preview index: 0 forward lanes, 1 forward centered, 2 reverse lanes, 3 reverse
				// centered.
				if (!(speedCurrent < 0f))
				{
					if (!centerNotes)
					{
						screenPreviewMain.sprite = screenPreviewImages[0];
					}
					else
					{
						screenPreviewMain.sprite = screenPreviewImages[1];
					}
				}
				else if (!centerNotes)
				{
					screenPreviewMain.sprite = screenPreviewImages[2];
				}
				else
				{
					screenPreviewMain.sprite = screenPreviewImages[3];
				}
				if (!onScreenController)
				{
					oscPreviewMain.SetActive(false);
				}
				else
				{
					oscPreviewMain.SetActive(true);
				}
				break;
			case 1:
				break;
			case 2:
				// The icon meaning differs per toggle. use2dNotes and lowQuality show icon 0 when
				// true, while spinningNotes, notePhysics and colorExplosions show icon 1 when
				// true.
				mobileGraphicsOptions[1].sprite = (use2dNotes ? mobileIcons[0] : mobileIcons[1]);
				mobileGraphicsOptions[2].sprite = (!spinningNotes ? mobileIcons[0] : mobileIcons[1]);
				mobileGraphicsOptions[3].sprite = (!notePhysics ? mobileIcons[0] : mobileIcons[1]);
				mobileGraphicsOptions[4].sprite = (!colorExplosions ? mobileIcons[0] : mobileIcons[1]);
				mobileGraphicsOptions[5].sprite = (lowQuality ? mobileIcons[0] : mobileIcons[1]);
				// lodMin 0 to 3 map to icons 8 down to 5. Any other value leaves the sprite
				// unchanged.
				switch (lodMin)
				{
					case 0:
						mobileGraphicsOptions[6].sprite = mobileIcons[8];
						break;
					case 1:
						mobileGraphicsOptions[6].sprite = mobileIcons[7];
						break;
					case 2:
						mobileGraphicsOptions[6].sprite = mobileIcons[6];
						break;
					case 3:
						mobileGraphicsOptions[6].sprite = mobileIcons[5];
						break;
				}
				// High, Medium and Low map to icons 7, 6 and 5; any other value leaves the sprite
				// unchanged.
				switch (maxNotesOnScreen)
				{
					case NotesOnScreenLevel.High:
						mobileGraphicsOptions[7].sprite = mobileIcons[7];
						break;
					case NotesOnScreenLevel.Medium:
						mobileGraphicsOptions[7].sprite = mobileIcons[6];
						break;
					case NotesOnScreenLevel.Low:
						mobileGraphicsOptions[7].sprite = mobileIcons[5];
						break;
				}
				break;
			case 3:
				// Exact comparisons work because 0.5, 0.75 and 1 are exactly representable as
				// floats. Any other value, including 0, shows icon 4.
				if (laneFlashAlpha == 0.5f)
				{
					mobileGameplayOptions[1].sprite = mobileIcons[6];
				}
				else if (laneFlashAlpha == 0.75f)
				{
					mobileGameplayOptions[1].sprite = mobileIcons[7];
				}
				else if (laneFlashAlpha == 1f)
				{
					mobileGameplayOptions[1].sprite = mobileIcons[8];
				}
				else
				{
					mobileGameplayOptions[1].sprite = mobileIcons[4];
				}
				mobileGameplayOptions[2].sprite = (!lowerDifficultyOnDeath ? mobileIcons[0] : mobileIcons[1]);
				// noThreeHits and noTwoHits show icon 0 when true, the opposite of the other
				// toggles on this panel.
				mobileGameplayOptions[3].sprite = (noThreeHits ? mobileIcons[0] : mobileIcons[1]);
				mobileGameplayOptions[4].sprite = (noTwoHits ? mobileIcons[0] : mobileIcons[1]);
				mobileGameplayOptions[5].sprite = (!miniMode ? mobileIcons[0] : mobileIcons[1]);
				mobileGameplayOptions[6].sprite = (!centerNotes ? mobileIcons[0] : mobileIcons[1]);
				mobileGameplayOptions[7].sprite = (!autoOffset ? mobileIcons[0] : mobileIcons[1]);
				break;
			case 4:
				// Without Bluetooth, the screen preview and the lanes or on-screen label are
				// shown. With Bluetooth, the preview is hidden.
				if (!bluetoothController)
				{
					screenPreview.gameObject.SetActive(true);
					if (!(speedCurrent < 0f))
					{
						if (!centerNotes)
						{
							screenPreview.sprite = screenPreviewImages[0];
						}
						else
						{
							screenPreview.sprite = screenPreviewImages[1];
						}
					}
					else if (!centerNotes)
					{
						screenPreview.sprite = screenPreviewImages[2];
					}
					else
					{
						screenPreview.sprite = screenPreviewImages[3];
					}
					if (!onScreenController)
					{
						controllerLabel.text = Lang.Str("mob_titlescreen_taplanes");
						oscPreview.SetActive(false);
					}
					else
					{
						controllerLabel.text = Lang.Str("mob_control_osc");
						oscPreview.SetActive(true);
					}
				}
				else
				{
					screenPreview.gameObject.SetActive(false);
					controllerLabel.text = Lang.Str("mob_control_bluetooth");
				}
				// The key-binding panel shows only when Bluetooth is on and the on-screen
				// controller is off.
				GameObject and = mobileControlDisplays[2];
				bool arr = !onScreenController;
				if (arr)
				{
					arr = bluetoothController;
				}
				and.SetActive(arr);
				// Labels 3 to 6 show bindings 6 to 9, and labels 7 to 11 show bindings 0 to 4.
				// Other binding slots are not displayed here.
				mobileControlLabels[3].text = ShortBTNames(bluetoothSettings[6]);
				mobileControlLabels[4].text = ShortBTNames(bluetoothSettings[7]);
				mobileControlLabels[5].text = ShortBTNames(bluetoothSettings[8]);
				mobileControlLabels[6].text = ShortBTNames(bluetoothSettings[9]);
				mobileControlLabels[7].text = ShortBTNames(bluetoothSettings[0]);
				mobileControlLabels[8].text = ShortBTNames(bluetoothSettings[1]);
				mobileControlLabels[9].text = ShortBTNames(bluetoothSettings[2]);
				mobileControlLabels[10].text = ShortBTNames(bluetoothSettings[3]);
				mobileControlLabels[11].text = ShortBTNames(bluetoothSettings[4]);
				mobileControlOptions[2].sprite = (!centerNotes ? mobileIcons[0] : mobileIcons[1]);
				break;
			case 5:
				mobileDebugOptions[1].sprite = (!debugRecordGameFPS ? mobileIcons[0] : mobileIcons[1]);
				mobileDebugOptions[2].sprite = (!debugShowTouchBoxes ? mobileIcons[0] : mobileIcons[1]);
				break;
			case 6:
				mobileSystemOptions[1].sprite = (!multiOnlineEnabled ? mobileIcons[0] : mobileIcons[1]);
				mobileSystemOptions[2].sprite = (!showMascots ? mobileIcons[0] : mobileIcons[1]);
				mobileSystemOptions[3].sprite = (!stereoAudio ? mobileIcons[0] : mobileIcons[1]);
				break;
		}
	}

	/// <summary>
	/// Shortens KeyCode names for the labels, so "JoystickButton3" becomes "Joy3".
	/// </summary>
	public virtual string ShortBTNames(string input)
	{
		return input.Replace("JoystickButton", "Joy");
	}

	/// <summary>
	/// Applies one tap on option optionNum of the current mobile panel to the staged fields, then
	/// redraws. Nothing is written to GlobalVars here.
	/// </summary>
	public virtual void MobileChangeOption(int optionNum)
	{
		// t is always true, so each "^= t" flips its flag.
		bool t = true;
		switch (mobileCurrentMenu)
		{
			case 0:
				switch (optionNum)
				{
					// Cycles the layout from the last drawn mode: Custom to Lanes, Lanes to
					// LanesReverse, LanesReverse to OSC, OSC to OSCReverse, and OSCReverse back to
					// Lanes. In Bluetooth mode it only flips the speed sign. MobileUpdateMenu
					// derives the new mode from the flags set here.
					case 1:
						if (controllerMode == ControllerMode.Bluetooth)
						{
							speedCurrent *= -1f;
							centerNotes = false;
							onScreenController = false;
						}
						else if (controllerMode == ControllerMode.Custom)
						{
							if (!(speedCurrent >= 0f))
							{
								speedCurrent *= -1f;
							}
							centerNotes = false;
							onScreenController = false;
						}
						else if (controllerMode == ControllerMode.Lanes)
						{
							if (!(speedCurrent < 0f))
							{
								speedCurrent *= -1f;
							}
							centerNotes = false;
							onScreenController = false;
						}
						else if (controllerMode == ControllerMode.LanesReverse)
						{
							if (!(speedCurrent >= 0f))
							{
								speedCurrent *= -1f;
							}
							centerNotes = true;
							onScreenController = true;
						}
						else if (controllerMode == ControllerMode.OSC)
						{
							if (!(speedCurrent < 0f))
							{
								speedCurrent *= -1f;
							}
							centerNotes = false;
							onScreenController = true;
						}
						else if (controllerMode == ControllerMode.OSCReverse)
						{
							if (!(speedCurrent >= 0f))
							{
								speedCurrent *= -1f;
							}
							centerNotes = false;
							onScreenController = false;
						}
						break;
				}
				break;
			case 1:
				break;
			case 2:
				switch (optionNum)
				{
					case 1:
						use2dNotes ^= t;
						break;
					case 2:
						spinningNotes ^= t;
						break;
					case 3:
						notePhysics ^= t;
						break;
					case 4:
						colorExplosions ^= t;
						break;
					case 5:
						lowQuality ^= t;
						break;
					case 6:
						// Trace: 1 to 2 to 3, then 4 wraps to 0 and is lifted to 1. A stored 0
						// also becomes 1, so the cycle is 1, 2, 3.
						lodMin++;
						if (lodMin > 3)
						{
							lodMin = 0;
						}
						if (lodMin <= 0)
						{
							lodMin = 1;
						}
						break;
					case 7:
						// Steps the enum's underlying value down by one. Values above 2 become
						// Low, and values below 0 become High.
						maxNotesOnScreen--;
						if ((int)maxNotesOnScreen > 2)
						{
							maxNotesOnScreen = NotesOnScreenLevel.Low;
						}
						if ((int)maxNotesOnScreen < 0)
						{
							maxNotesOnScreen = NotesOnScreenLevel.High;
						}
						break;
				}
				break;
			case 3:
				switch (optionNum)
				{
					case 1:
						// Cycle traced: 0, 0.5, 0.75, 1, then 1.25, which exceeds 1 and becomes 0.
						// Any value below 0.5 jumps straight to 0.5.
						if (!(laneFlashAlpha >= 0.5f))
						{
							laneFlashAlpha = 0.5f;
						}
						else
						{
							laneFlashAlpha += 0.25f;
						}
						if (!(laneFlashAlpha <= 1f))
						{
							laneFlashAlpha = 0f;
						}
						break;
					case 2:
						lowerDifficultyOnDeath ^= t;
						break;
					case 3:
						// Turning noThreeHits off also clears noTwoHits, and turning noTwoHits on
						// also sets noThreeHits. As a result, noTwoHits never stays true without
						// noThreeHits.
						noThreeHits ^= t;
						if (!noThreeHits && noTwoHits)
						{
							noTwoHits = false;
						}
						break;
					case 4:
						noTwoHits ^= t;
						if (!noThreeHits && noTwoHits)
						{
							noThreeHits = true;
						}
						break;
					case 5:
						miniMode ^= t;
						break;
					case 6:
						centerNotes ^= t;
						break;
					case 7:
						autoOffset ^= t;
						break;
				}
				break;
			case 4:
				switch (optionNum)
				{
					case 1:
						// Cycle: lanes, then on-screen with centered notes, then Bluetooth, then
						// lanes again. centerNotes is cleared on every step except the on-screen
						// one.
						if (!onScreenController && !bluetoothController)
						{
							onScreenController = true;
							bluetoothController = false;
							centerNotes = true;
						}
						else if (onScreenController)
						{
							onScreenController = false;
							bluetoothController = true;
							centerNotes = false;
						}
						else if (bluetoothController)
						{
							onScreenController = false;
							bluetoothController = false;
							centerNotes = false;
						}
						break;
					case 2:
						centerNotes ^= t;
						break;
				}
				break;
			case 5:
				switch (optionNum)
				{
					case 1:
						debugRecordGameFPS ^= t;
						break;
					case 2:
						debugShowTouchBoxes ^= t;
						break;
					case 3:
						// Starts the asset bundle cache cleanup as a coroutine on this component,
						// so it stops if this object is destroyed.
						StartCoroutine(AssetBundleManager.instance.CleanCache());
						break;
				}
				break;
			case 6:
				switch (optionNum)
				{
					case 1:
						multiOnlineEnabled ^= t;
						break;
					case 2:
						showMascots ^= t;
						break;
					case 3:
						stereoAudio ^= t;
						break;
				}
				break;
		}
		MobileUpdateMenu();
	}

	/// <summary>
	/// If MobileResetDebugTimer is not called within 2 s, MobileEnterDebug runs and opens menu 5.
	/// </summary>
	public virtual void MobileStartDebugTimer()
	{
		Invoke("MobileEnterDebug", 2f);
	}

	/// <summary>
	/// Also cancels any other pending MobileEnterDebug invoke.
	/// </summary>
	public virtual void MobileEnterDebug()
	{
		MobileChangeMenu(5);
		MobileResetDebugTimer();
	}

	public virtual void MobileResetDebugTimer()
	{
		CancelInvoke("MobileEnterDebug");
	}

	/// <summary>
	/// Opens a mail link whose body holds the same text as the debug page. Subject and body are
	/// each escaped by CleanURL before they are joined into the link.
	/// </summary>
	public virtual void MobileSendBugReport()
	{
		MobileResetDebugTimer();
		string subject = CleanURL("Mobile bug report");
		string text = null;
		text = "I'd like to report the following bug:\n\n\n======DEBUG DATA======\n";
		// RuntimeServices.op_Addition joins its two operands as text, here and throughout this
		// class.
		text = RuntimeServices.op_Addition(text, GetDebugText());
		text = CleanURL(text);
		Application.OpenURL(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("mailto:bugs@rhythm-arcade.example?subject=", subject), "&body="), text));
	}

	/// <summary>
	/// Starts capturing a binding for slot butNum. LateUpdate polls SeekInput until a key or axis
	/// is seen, and the overlay stays up until then or until MobileConfigCancel.
	/// </summary>
	public virtual void MobileConfigButton(int butNum)
	{
		lastConfig = butNum;
		seekingInput = true;
		mobileControlDisplays[3].SetActive(true);
	}

	/// <summary>
	/// Waits 0.1 s before storing. LateUpdate keeps polling during the wait and may start more
	/// coroutines. Only one that finishes while seekingInput is still true writes, and the first to
	/// finish clears the flag.
	/// </summary>
	public virtual IEnumerator MobileConfigButtonComplete(string butName, KeyCode butKey)
	{
		yield return new WaitForSeconds(0.1f);
		if (seekingInput)
		{
			bluetoothSettings[lastConfig] = butName;
			bluetoothKeys[lastConfig] = butKey;
			seekingInput = false;
			mobileControlDisplays[3].SetActive(false);
			MobileUpdateMenu();
		}
	}

	public virtual void MobileConfigCancel()
	{
		seekingInput = false;
		mobileControlDisplays[3].SetActive(false);
		MobileUpdateMenu();
	}

	public virtual string CleanURL(string input)
	{
		return WWW.EscapeURL(input).Replace("+", "%20");
	}

	/// <summary>
	/// Reports the first input pressed this frame, checked in this order: every KeyCode, first
	/// match in enum order; then axes JoyAxis1 to JoyAxis20, positive before negative; then the
	/// MouseW axis. Each named axis must exist in the project's input settings, because
	/// Input.GetAxisRaw throws for unknown names. With no input it clears lastInput and returns
	/// false.
	/// </summary>
	public virtual bool SeekInput()
	{
		Array values = Enum.GetValues(typeof(KeyCode));
		foreach (KeyCode keyCode in values)
		{
			if (Input.GetKeyDown(keyCode))
			{
				lastInputKey = keyCode;
				lastInput = keyCode.ToString();
				return true;
			}
		}
		for (int j = 1; j <= 20; j++)
		{
			// Any nonzero reading counts, since no threshold is applied.
			if (!(Input.GetAxisRaw("JoyAxis" + j.ToString()) <= 0f))
			{
				lastInputKey = KeyCode.None;
				lastInput = "JoyAxis" + j.ToString() + "+";
				return true;
			}
			if (!(Input.GetAxisRaw("JoyAxis" + j.ToString()) >= 0f))
			{
				lastInputKey = KeyCode.None;
				lastInput = "JoyAxis" + j.ToString() + "-";
				return true;
			}
		}
		if (!(Input.GetAxisRaw("MouseW") <= 0f))
		{
			lastInputKey = KeyCode.None;
			lastInput = "MouseW+";
			return true;
		}
		if (!(Input.GetAxisRaw("MouseW") >= 0f))
		{
			lastInputKey = KeyCode.None;
			lastInput = "MouseW-";
			return true;
		}
		lastInputKey = KeyCode.None;
		lastInput = null;
		return false;
	}

	/// <summary>
	/// Captures run only while seekingInput is set. Each hit starts MobileConfigButtonComplete with
	/// the captured name and key.
	/// </summary>
	public virtual void LateUpdate()
	{
		if (seekingInput && SeekInput())
		{
			StartCoroutine(MobileConfigButtonComplete(lastInput, lastInputKey));
		}
	}

	/// <summary>
	/// Claims the static instance and hides the reset panel. The screen state changes only when the
	/// object is named exactly "Service Settings".
	/// </summary>
	public virtual void Awake()
	{
		instance = this;
		mobileResetConfirmation.gameObject.SetActive(false);
		if (((UnityEngine.Object)this.gameObject).name == "Service Settings")
		{
			GlobalVars.ChangeScreen(screen.options);
		}
	}

	/// <summary>
	/// Caches the Startup component on the same object. The field is null if there is none.
	/// </summary>
	public virtual void LoadScripts()
	{
		startup = (Startup)(object)this.gameObject.GetComponent(typeof(Startup));
	}

	/// <summary>
	/// Initialises only while instance is set, which Awake ensures unless OnDestroy has cleared it.
	/// </summary>
	public virtual void Start()
	{
		LoadScripts();
		GlobalVars.instance.HideCompanyLogoImmediate();
		RenderSettings.ambientLight = new Color(1f, 1f, 1f);
		if (instance != null)
		{
			// The staged mobile fields are read before GlobalVars.instance.LoadSettings runs
			// further down, so they hold GlobalVars' values as of this point.
			GetSettings();
			// Must be captured before either reset-confirmation method runs, because both place
			// the panel relative to it.
			mobileResetConfirmationInitialPosition = mobileResetConfirmation.localPosition;
			// The mobile panel is the one activated. SwitchScreen(0) below still builds the text
			// menu, and Update still drives it.
			arcadeMenu.SetActive(false);
			mobileMenu.SetActive(true);
			MobileChangeMenu(0);
			int num = 0;
			string[] array = instructionsText;
			// Turns each "___" in the instruction texts into a line break, so "A___B" becomes two
			// lines.
			for (int i = array.Length; num < i; num++)
			{
				array[num] = array[num].Replace("___", "\n");
			}
			Fader.instance.FadeIn();
			GlobalVars.instance.LoadSettings();
			SwitchScreen(0);
			GlobalVars.availableSongs.Clear();
			startComplete = true;
			InputOptions.serviceButtonPressed = false;
			serviceStartTime = PreciseTime.time;
		}
	}

	/// <summary>
	/// Shifts the texture of six ticket objects so each shows a different cell. Objects 0, 1 and 2
	/// get y offsets of 1, 2 and 0 times ticketDim.y with no x shift. Objects 3, 4 and 5 get the
	/// same rows plus half of ticketDim.x. With the default (458, 170), object 4 moves by (229,
	/// 340).
	/// </summary>
	public virtual void SetTicketGraphics()
	{
		float xOffset = 0;
		float yOffset = 0;
		yOffset = ticketDim.y * 1;
		ShiftUV(ticketObject[0], xOffset, yOffset);
		yOffset = ticketDim.y * 2;
		ShiftUV(ticketObject[1], xOffset, yOffset);
		yOffset = ticketDim.y * 0;
		ShiftUV(ticketObject[2], xOffset, yOffset);
		xOffset = ticketDim.x * 0.5f;
		yOffset = ticketDim.y * 1;
		ShiftUV(ticketObject[3], xOffset, yOffset);
		yOffset = ticketDim.y * 2;
		ShiftUV(ticketObject[4], xOffset, yOffset);
		yOffset = ticketDim.y * 0;
		ShiftUV(ticketObject[5], xOffset, yOffset);
	}

	/// <summary>
	/// Adds the offsets to every UV coordinate of the object's mesh. MeshFilter.mesh gives the
	/// object its own mesh instance, so others sharing the asset are unaffected, but repeated calls
	/// on one object accumulate.
	/// </summary>
	public virtual void ShiftUV(GameObject uvObject, float xOffset, float yOffset)
	{
		Vector2[] array = null;
		array = new Vector2[(uvObject.GetComponent(typeof(MeshFilter)) as MeshFilter).mesh.vertices.Length];
		array = (uvObject.GetComponent(typeof(MeshFilter)) as MeshFilter).mesh.uv;
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = new Vector2(array[i].x + xOffset, array[i].y + yOffset);
		}
		(uvObject.GetComponent(typeof(MeshFilter)) as MeshFilter).mesh.uv = array;
	}

	/// <summary>
	/// Scans for networks by running an external process and reading all of its standard output,
	/// which blocks the frame until the process exits. When GlobalVars.instance.showWireless is
	/// off, it only rebuilds the rows from the previous data.
	/// </summary>
	public virtual void QueryWirelessNetworkList()
	{
		if (!GlobalVars.instance.showWireless)
		{
			ListWirelessNetworks();
			return;
		}
		Process process = new Process();
		process.StartInfo.CreateNoWindow = true;
		process.StartInfo.UseShellExecute = false;
		process.StartInfo.RedirectStandardOutput = true;
		process.StartInfo.FileName = "D:/Python27/python";
		string scriptPath;
		// The script path is wrapped in quotes so a path containing spaces stays one argument.
		// When the script file is absent, no arguments are set and the process starts without any.
		if (File.Exists(RuntimeServices.op_Addition(Application.streamingAssetsPath, "/wifi-mock.py")))
		{
			scriptPath = RuntimeServices.op_Addition(RuntimeServices.op_Addition("\"", Application.streamingAssetsPath), "/wifi-mock.py\"");
			process.StartInfo.Arguments = RuntimeServices.op_Addition(scriptPath, " list");
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Service | QueryWirelessNetworkList(): Wifi-mock file exists, trying: '", process.StartInfo.Arguments), "'"));
		}
		else
		{
			Debug.Log(RuntimeServices.op_Addition("Service | QueryWirelessNetworkList(): No wifi-mock file exists: '", RuntimeServices.op_Addition(RuntimeServices.op_Addition(Application.streamingAssetsPath, "/wifi-mock.py"), "'")));
		}
		process.Start();
		string output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		// Output needs at least one "##" separator to count as results. Otherwise networkEnum
		// becomes 0 and the previous arrays remain.
		if (string.IsNullOrEmpty(output) || output.Length <= 1 || !output.Contains("##"))
		{
			networkEnum = 0;
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Service | QueryWirelessNetworkList(): No wireless networks found: '", output), "'"));
		}
		else
		{
			// Records are split on "###" first, then fields on "##". For example,
			// "Home##80##M1##1###Cafe##40" yields two networks. The first is Home: signal 80, MAC
			// "M1", encryption 1. The second is Cafe: signal 40, empty MAC, encryption 0. A
			// trailing "###" would add a record with an empty name.
			string[] separator = new string[1] { "###" };
			string[] separator2 = new string[1] { "##" };
			string[] networks = output.Split(separator, StringSplitOptions.None);
			// Records beyond maxNetworks are dropped, keeping the first ones in output order.
			if (Extensions.get_length(networks) > maxNetworks)
			{
				Array.Resize(ref networks, maxNetworks);
			}
			networkSSID = new string[Extensions.get_length(networks)];
			networkMAC = new string[Extensions.get_length(networks)];
			networkSignal = new int[Extensions.get_length(networks)];
			networkEncryption = new int[Extensions.get_length(networks)];
			networkEnum = networks.Length;
			for (int i = 0; i < Extensions.get_length(networks); i++)
			{
				string[] fields = networks[i].Split(separator2, StringSplitOptions.None);
				if (fields.Length >= 1)
				{
					networkSSID[i] = fields[0];
				}
				if (fields.Length >= 2)
				{
					// int.Parse throws on a non-numeric field, which ends the scan before
					// ListWirelessNetworks runs.
					networkSignal[i] = int.Parse(fields[1]);
				}
				if (fields.Length >= 3)
				{
					networkMAC[i] = fields[2];
				}
				else
				{
					networkMAC[i] = string.Empty;
				}
				if (fields.Length >= 4)
				{
					networkEncryption[i] = int.Parse(fields[3]);
				}
				else
				{
					networkEncryption[i] = 0;
				}
			}
		}
		ListWirelessNetworks();
	}

	/// <summary>
	/// Waits until the clip is loaded into music player 1 before starting its loop.
	/// </summary>
	public virtual IEnumerator PlayMenuMusic()
	{
		yield return StartCoroutine(SoundManager.instance.LoadMusic(menuMusic, 1));
		StartCoroutine(SoundManager.instance.PlayMusicLoop(1));
	}

	/// <summary>
	/// Flips the sign of player 1's stereo pan. NavigateMainMenu sets the pan to -1 and repeats
	/// this every 0.25 s, so the sound alternates sides until NavigateDebugMenu cancels it and
	/// re-centres.
	/// </summary>
	public virtual void PanMenuMusic()
	{
		SoundManager.instance.musicPlayer[1].panStereo = SoundManager.instance.musicPlayer[1].panStereo * -1;
	}

	/// <summary>
	/// Per-frame driver of the text menu. Row movement comes first, skipped while a password is
	/// typed because the same buttons pick characters. Then comes the page handler, then the coin
	/// display refresh, which runs even while controlLock is set.
	/// </summary>
	public virtual void Update()
	{
		if (instance == null)
		{
			return;
		}
		if (!controlLock)
		{
			if (!networkPasswordMode)
			{
				NavigateMenu();
			}
			NavigateMenus();
		}
		GlobalVars.instance.UpdateCoinMenu();
		// Pressing V sets GlobalVars.venueID to -1. After that, the rows tied to venues 9 and 12
		// on page 0 count as disabled.
		if (Input.GetKeyDown(KeyCode.V))
		{
			GlobalVars.venueID = -1;
		}
	}

	/// <summary>
	/// Calls the handler for activeMenuPage each frame. Page 5's handler is a coroutine, so a new
	/// one starts every frame. Any other page number does nothing.
	/// </summary>
	public virtual void NavigateMenus()
	{
		int num = activeMenuPage;
		if (num == 0)
		{
			NavigateMainMenu();
		}
		else if (num == 1)
		{
			NavigateButtonMenu();
		}
		else if (num == 2)
		{
			NavigateCoinMenu();
		}
		else if (num == 3)
		{
			NavigateTicketMenu();
		}
		else if (num == 4)
		{
			NavigateOptionsMenu();
		}
		else if (num == 5)
		{
			StartCoroutine(NavigateNetworkMenu());
		}
		else if (num == 6)
		{
			NavigateDebugMenu();
		}
		else if (num == 7)
		{
			NavigateVideoMenu();
		}
		else if (num == 8)
		{
			NavigateBookkeepingMenu();
		}
	}

	/// <summary>
	/// Shows page toScreen and rebuilds its rows. Switching to the page already shown, other than
	/// 0, keeps the selected row and panels but still rebuilds the labels and text, which the
	/// network page uses to refresh. Page 0 always resets the selection to lastMainMenuItem.
	/// </summary>
	public virtual void SwitchScreen(int toScreen)
	{
		// fromScreen records the page before the switch. The instruction line below is rewritten
		// only when it differs from toScreen or when going to page 0.
		fromScreen = activeMenuPage;
		int i;
		if (activeMenuPage != toScreen || toScreen == 0)
		{
			activeMenuPage = toScreen;
			if (toScreen == 0)
			{
				activeMenuItem = lastMainMenuItem;
			}
			else
			{
				activeMenuItem = 1;
			}
			for (i = 0; i < Extensions.get_length(menuScreens); i++)
			{
				menuScreens[i].SetActive(false);
			}
			menuScreens[toScreen].SetActive(true);
		}
		string[] pageText = null;
		bool skipBackRow = false;
		GlobalVars.instance.menuObject.SetActive(true);
		int page = toScreen;
		string[] labels;
		int j, k;
		// The camera rect's y is 0.1, or 0 when Software.menuAtTop is set, and its height is 0.9.
		// The SetCameraToAspectRatio component gets 0.1 and 0.9 on this path regardless.
		float cameraY = (!Software.menuAtTop) ? 0.1f : 0;
		Rect rect = Camera.main.rect;
		rect.y = cameraY;
		Camera.main.rect = rect;
		Rect rect3 = Camera.main.rect;
		rect3.height = 0.9f;
		Camera.main.rect = rect3;
		((SetCameraToAspectRatio)((Component)Camera.main).gameObject.GetComponent(typeof(SetCameraToAspectRatio))).yOffsetControl = 0.1f;
		((SetCameraToAspectRatio)((Component)Camera.main).gameObject.GetComponent(typeof(SetCameraToAspectRatio))).heightOffsetControl = 0.9f;
		// Pages 0, 1, 6, 7 and 8 supply their own last row. The others get a blank row and a back
		// row appended below.
		switch (page)
		{
			case 0:
				pageText = mainMenuText;
				skipBackRow = true;
				break;
			case 1:
				pageText = inputMenuText;
				skipBackRow = true;
				break;
			case 2:
				pageText = coinMenuText;
				break;
			case 3:
				pageText = ticketMenuText;
				break;
			case 4:
				pageText = gameMenuText;
				break;
			case 5:
				pageText = newNetworkMenuText;
				break;
			case 6:
				pageText = debugMenuText;
				skipBackRow = true;
				// Opening page 6 sets inDebugMenu, and NavigateDebugMenu clears it on leaving.
				inDebugMenu = true;
				break;
			case 7:
				{
					pageText = videoMenuText;
					skipBackRow = true;
					// The video test page hides the menu object and gives the camera the full
					// screen height.
					GlobalVars.instance.menuObject.SetActive(false);
					Rect rect5 = Camera.main.rect;
					rect5.y = 0f;
					Camera.main.rect = rect5;
					Rect rect7 = Camera.main.rect;
					rect7.height = 1f;
					Camera.main.rect = rect7;
					((SetCameraToAspectRatio)((Component)Camera.main).gameObject.GetComponent(typeof(SetCameraToAspectRatio))).yOffsetControl = 0;
					((SetCameraToAspectRatio)((Component)Camera.main).gameObject.GetComponent(typeof(SetCameraToAspectRatio))).heightOffsetControl = 1f;
					break;
				}
			case 8:
				pageText = bookkeepingMenuText;
				skipBackRow = true;
				// The coroutine fills the bookkeeping text a frame later, after the loading
				// message has been set.
				StartCoroutine(PopulateBookkeeping());
				break;
		}
		// Rows are copied into new arrays, so blanking done later in WriteMenuText changes
		// currentMenuLabels and not the page's text array.
		labels = new string[Extensions.get_length(pageText)];
		for (j = 0; j < Extensions.get_length(pageText); j++)
		{
			labels[j] = pageText[j];
		}
		// Pages without skipBackRow get an empty row and a back row from genericText[2] appended. Each
		// Navigate*Menu treats the last row (menuSize) as back.
		if (!skipBackRow)
		{
			Array.Resize(ref labels, labels.Length + 2);
			labels[labels.Length - 2] = string.Empty;
			labels[labels.Length - 1] = genericText[2];
		}
		currentMenuLabels = new string[Extensions.get_length(labels)];
		for (k = 0; k < Extensions.get_length(currentMenuLabels); k++)
		{
			currentMenuLabels[k] = labels[k];
		}
		if (fromScreen != toScreen || toScreen == 0)
		{
			// Sprites 93, 95, 91 and 92 fill the four placeholders of the localized instruction
			// text, in that order.
			menuInstructions.text = string.Format(Lang.Str(instructionsText[0]), "<sprite=93>", "<sprite=95>", "<sprite=91>", "<sprite=92>");
		}
		// Forces WriteMenuText to re-measure widths for the new rows. Options are written first
		// because WriteMenuText reads currentMenuOptions.
		newInitialScales = true;
		WriteMenuOptions();
		WriteMenuText();
	}

	/// <summary>
	/// Shows the two coin settings as "creditsPerCoin/coinsPerCredit", so 2 and 1 give "2/1".
	/// </summary>
	public virtual string CoinDisplay()
	{
		return RuntimeServices.op_Addition(RuntimeServices.op_Addition((object)GlobalVars.instance.creditsPerCoin, "/"), (object)GlobalVars.instance.coinsPerCredit);
	}

	/// <summary>
	/// Fills value strings at fixed row indices per page, so these indices must match the order of
	/// rows in that page's text array. Rows left unwritten stay null, and WriteMenuText prints
	/// nothing for them.
	/// </summary>
	public virtual void WriteMenuOptions()
	{
		currentMenuOptions = new string[Extensions.get_length(currentMenuLabels)];
		int num = activeMenuPage;
		NetworkMode networkMode;
		if (num == 0)
		{
			// Page 0 returns early. Its value rows are 11 language, 12 free play, 13 menu music,
			// 14 attract volume, 15 volume, 17 and 18 offsets, and 20 credits.
			currentMenuOptions[11] = Lang.Str("lang_name");
			currentMenuOptions[12] = YesNo(GlobalVars.instance.freePlay);
			currentMenuOptions[13] = YesNo(GlobalVars.instance.playMenuMusic);
			currentMenuOptions[14] = RuntimeServices.op_Addition((GlobalVars.instance.volumeAttract * 100f).ToString("F0"), "%");
			currentMenuOptions[15] = (GlobalVars.instance.volume * 100f).ToString("F0");
			if (GlobalVars.venueID != 9 && GlobalVars.venueID != 12)
			{
				currentMenuOptions[17] = string.Empty;
			}
			else
			{
				// Shows the video offset as a count of 0.0166666675 steps, the same step
				// NavigateMainMenu nudges it by, followed by milliseconds. For example, 0.05 gives
				// "(3f) 50.0ms".
				currentMenuOptions[17] = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("(", Mathf.RoundToInt(GlobalVars.instance.videoOffset / 0.0166666675f).ToString("F0")), "f) "), (GlobalVars.instance.videoOffset * 1000f).ToString("F1")), "ms");
			}
			if (GlobalVars.venueID != 9 && GlobalVars.venueID != 12)
			{
				currentMenuOptions[18] = string.Empty;
			}
			else
			{
				currentMenuOptions[18] = RuntimeServices.op_Addition((GlobalVars.instance.inputOffset * 1000f).ToString("F1"), "ms");
			}
			// The credit count is shown in parentheses, for example "(4)".
			currentMenuOptions[20] = RuntimeServices.op_Addition(RuntimeServices.op_Addition("(", InGameCredits.ArcadeCredits.ToString("F0")), ")");
			return;
		}
		switch (num)
		{
			case 2:
				currentMenuOptions[1] = CoinDisplay();
				// A creditExtra or creditMax of 0 or less shows "OFF".
				if (GlobalVars.instance.creditExtra > 0)
				{
					currentMenuOptions[2] = GlobalVars.instance.creditExtra.ToString("F0");
				}
				else
				{
					currentMenuOptions[2] = "OFF";
				}
				if (GlobalVars.creditMax > 0)
				{
					currentMenuOptions[3] = GlobalVars.creditMax.ToString("F0");
				}
				else
				{
					currentMenuOptions[3] = "OFF";
				}
				currentMenuOptions[5] = InGameCredits.PremiumCreditDefault.ToString();
				// Value per coin is printed after "$" with two decimals, so 0.25 gives "$0.25".
				currentMenuOptions[7] = RuntimeServices.op_Addition("$", GlobalVars.instance.valuePerCoin.ToString("F2"));
				currentMenuOptions[8] = GlobalVars.instance.GetCoinName(true);
				break;
			case 3:
				currentMenuOptions[1] = YesNo(GlobalVars.instance.redemptionEnabled);
				currentMenuOptions[2] = YesNo(GlobalVars.instance.redemptionInHardMode);
				currentMenuOptions[3] = YesNo(GlobalVars.instance.redemptionWinnerTakesAll);
				currentMenuOptions[4] = YesNo(GlobalVars.instance.redemptionRoulette);
				currentMenuOptions[7] = GlobalVars.instance.redemptionSpins.ToString("F0");
				currentMenuOptions[8] = GlobalVars.instance.redemptionTickets.ToString("F0");
				currentMenuOptions[9] = RuntimeServices.op_Addition("x", GlobalVars.instance.redemptionMult.ToString("F0"));
				currentMenuOptions[10] = GlobalVars.instance.redemptionJackpot.ToString("F0");
				currentMenuOptions[13] = GlobalVars.instance.redemptionSkillLow.ToString("F0");
				currentMenuOptions[14] = GlobalVars.instance.redemptionSkillHigh.ToString("F0");
				currentMenuOptions[20] = "N/A";
				break;
			case 4:
				currentMenuOptions[1] = YesNo(GlobalVars.instance.lowerDifficultyOnDeath);
				// Rows 2 and 3 pass the inverse of the stored flags, so YES means
				// noSkinChangeOnEasy or noSpeedChangeOnEasy is off.
				currentMenuOptions[2] = YesNo(!GlobalVars.instance.noSkinChangeOnEasy);
				currentMenuOptions[3] = YesNo(!GlobalVars.instance.noSpeedChangeOnEasy);
				currentMenuOptions[4] = YesNo(GlobalVars.instance.holdBackToQuit);
				// Row 5 shows "OFF" whenever gracesPerCredit is 0 or less, whatever
				// timeToFreeCancel holds.
				currentMenuOptions[5] = ((GlobalVars.gracesPerCredit <= 0) ? "OFF" : GlobalVars.instance.timeToFreeCancel.ToString("F0"));
				currentMenuOptions[6] = GlobalVars.gracesPerCredit.ToString("F0");
				if (GlobalVars.instance.quitAfterAbandonedFor > 0)
				{
					currentMenuOptions[7] = GlobalVars.instance.quitAfterAbandonedFor.ToString("F0");
				}
				else
				{
					currentMenuOptions[7] = "OFF";
				}
				currentMenuOptions[8] = YesNo(!GlobalVars.instance.disableControlsUntilPaid);
				currentMenuOptions[9] = ((GlobalVars.instance.timerSelect <= 0) ? "OFF" : GlobalVars.instance.timerSelect.ToString("F0"));
				currentMenuOptions[10] = ((GlobalVars.instance.timerEvaluation <= 0) ? "OFF" : GlobalVars.instance.timerEvaluation.ToString("F0"));
				currentMenuOptions[11] = YesNo(GlobalVars.instance.enableAttractSonglist);
				currentMenuOptions[12] = YesNo(GlobalVars.instance.showMascots);
				currentMenuOptions[13] = YesNo(GlobalVars.instance.unlockAllSongs);
				break;
			case 5:
				// Assigns the array itself, not a copy, so later writes here and in WriteMenuText
				// land in newNetworkMenuOptions too.
				currentMenuOptions = newNetworkMenuOptions;
				networkMode = GlobalVars.instance.networkMode;
				// Mode value 0 shows the offline text. The other two texts are chosen by matching
				// NetworkMode names.
				if ((int)networkMode == 0)
				{
					currentMenuOptions[1] = Lang.Str("serv_net_offline");
				}
				else if (networkMode == NetworkMode.wired)
				{
					currentMenuOptions[1] = Lang.Str("serv_net_wired");
				}
				else if (networkMode == NetworkMode.wireless)
				{
					currentMenuOptions[1] = Lang.Str("serv_net_wireless");
				}
				break;
			// Pages 1, 6 and 7 show no values. Page 8 has no case here and also leaves every
			// option null.
			case 1:
			case 6:
			case 7:
				break;
		}
	}

	/// <summary>
	/// Re-centres the menu music, saves settings, sets the state to song select and resets the
	/// SongInfo on the "Game Settings" object. That object must exist, since the component is read
	/// from the Find result directly. The scene change itself happens in ReturnToGame.
	/// </summary>
	public virtual void QuitToGame()
	{
		SoundManager.instance.musicPlayer[1].panStereo = 0f;
		GlobalVars.instance.SaveSettings();
		GlobalVars.ChangeState(state.songselect);
		((SongInfo)GameObject.Find("Game Settings").GetComponent(typeof(SongInfo))).Reset();
		StartCoroutine(ReturnToGame());
	}

	/// <summary>
	/// The sound system restart is started but not awaited. The loading screen coroutine is awaited
	/// before the scenes load.
	/// </summary>
	public virtual IEnumerator ReturnToGame()
	{
		SoundManager.instance.StopAllMusic();
		StartCoroutine(SoundManager.instance.RestartSoundSystem());
		yield return StartCoroutine(GlobalVars.instance.ShowLoadingScreen(LoadScreenType.Loading));
		SceneManager.LoadScene(HelperConsts.TRANSITION_SCENE);
		SceneManager.LoadScene(HelperConsts.SELECT_SCENE);
	}

	/// <summary>
	/// Renders rows 1 onward of currentMenuLabels and currentMenuOptions into two rich-text blocks,
	/// one line per row, then scales the title and labels horizontally. Row 0 becomes the title on
	/// every page except 6.
	/// </summary>
	public virtual void WriteMenuText()
	{
		menuLabels.text = string.Empty;
		menuOptions.text = string.Empty;
		if (activeMenuPage != 6)
		{
			menuTitle.text = Lang.Str(currentMenuLabels[0]);
		}
		TMP_FontAsset font = default(TMP_FontAsset);
		font = GlobalVars.instance.languageFonts[(int)Lang.GetCurrentLanguage()];
		menuLabels.text = RuntimeServices.op_Addition(menuLabels.text, "<line-height=64.4>");
		menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, "<line-height=64.4>");
		// Color order, with later rules overriding earlier ones: selected (1), last row (4) or
		// normal (0); then a nonzero skip result (5); then a disabled row (3).
		for (int i = 1; i < Extensions.get_length(currentMenuLabels); i++)
		{
			if (activeMenuItem == i)
			{
				thisColor = menuColors[1];
			}
			else if (i == Extensions.get_length(currentMenuLabels) - 1 && Extensions.get_length(currentMenuLabels) > 1)
			{
				thisColor = menuColors[4];
			}
			else
			{
				thisColor = menuColors[0];
			}
			// For labels that are neither empty nor starred, SkipMenuSpace tests the disabled
			// state of activeMenuItem, not of row i.
			if (SkipMenuSpace(currentMenuLabels[i]) > 0)
			{
				thisColor = menuColors[5];
			}
			if (DisabledFunction(i, activeMenuPage))
			{
				thisColor = menuColors[3];
			}
			// Always true inside the loop, since i stays below the label count.
			if (Extensions.get_length(currentMenuLabels) > i)
			{
				if (activeMenuPage == 0)
				{
					switch (i)
					{
						case 17:
						case 18:
							// On page 0, rows 17 and 18 are blanked outside venues 9 and 12. The
							// blanking edits currentMenuLabels, so they stay blank until
							// SwitchScreen rebuilds it.
							if (GlobalVars.venueID != 9 && GlobalVars.venueID != 12)
							{
								currentMenuLabels[i] = string.Empty;
							}
							break;
					}
				}
				if (activeMenuPage == 5)
				{
					switch (i)
					{
						case 2:
						case 4:
							// With wireless hidden, network rows 2 and 4 are blanked in both
							// arrays. On page 5 the options array is newNetworkMenuOptions.
							if (!GlobalVars.instance.showWireless)
							{
								currentMenuLabels[i] = string.Empty;
								currentMenuOptions[i] = string.Empty;
							}
							break;
					}
				}
				if (string.IsNullOrEmpty(currentMenuLabels[i]))
				{
					menuLabels.text = RuntimeServices.op_Addition(menuLabels.text, string.Empty);
				}
				else if (string.IsNullOrEmpty(MenuLang(currentMenuLabels[i])))
				{
					menuLabels.text = RuntimeServices.op_Addition(menuLabels.text, HelperMethods.TextColor(currentMenuLabels[i], thisColor));
				}
				else if (activeMenuPage == 5 && i > 4 && i < Extensions.get_length(currentMenuLabels) - 2)
				{
					menuLabels.text = RuntimeServices.op_Addition(menuLabels.text, HelperMethods.TextColor(currentMenuLabels[i], thisColor));
				}
				else
				{
					menuLabels.text = RuntimeServices.op_Addition(menuLabels.text, HelperMethods.TextColor(MenuLang(currentMenuLabels[i]), thisColor));
				}
			}
			if (Extensions.get_length(currentMenuOptions) > i)
			{
				string input = null;
				if (currentMenuOptions[i] != null)
				{
					// input keeps only the option's digits and decides its color when the row is
					// not selected. "50%" keeps "50" and gets menuColors[0]; "YES" keeps nothing
					// and gets menuColors[6].
					input = Regex.Replace(currentMenuOptions[i], "[^0-9]", string.Empty);
				}
				else
				{
					input = string.Empty;
				}
				// Right margins for particular rows: 40 px for the language row, a near-zero
				// margin for row 12, and 60 px for network rows.
				if (activeMenuPage == 0 && i == 11)
				{
					menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, "<margin-right=40px>");
				}
				else if (activeMenuPage == 0 && i == 12)
				{
					menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, "<margin-right=0.1px>");
				}
				else if (activeMenuPage == 5 && i > 4)
				{
					menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, "<margin-right=60px>");
				}
				if (string.IsNullOrEmpty(currentMenuOptions[i]))
				{
					menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, string.Empty);
				}
				else if (activeMenuItem == i)
				{
					menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, HelperMethods.TextColor(currentMenuOptions[i], thisColor));
				}
				else if (input.Length > 0)
				{
					menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, HelperMethods.TextColor(currentMenuOptions[i], menuColors[0]));
				}
				else
				{
					menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, HelperMethods.TextColor(currentMenuOptions[i], menuColors[6]));
				}
			}
			// Always true inside the loop, so every row, including the last, ends with a line
			// break in both blocks.
			if (Extensions.get_length(currentMenuLabels) > i - 1)
			{
				menuLabels.text = RuntimeServices.op_Addition(menuLabels.text, "\n");
				menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, "\n");
			}
		}
		menuLabels.text = RuntimeServices.op_Addition(menuLabels.text, "</line-height>");
		menuOptions.text = RuntimeServices.op_Addition(menuOptions.text, "</line-height>");
		// Widths are measured once per page switch or language change, so later value edits do not
		// change the scale.
		if (newInitialScales)
		{
			initialScales[0] = menuTitle.preferredWidth;
			initialScales[1] = menuLabels.preferredWidth;
			initialScales[2] = menuOptions.preferredWidth;
			newInitialScales = false;
		}
		int page = activeMenuPage;
		// The title and labels get x scales from Helpers.ScaleMultiple with limits 700 and 900 and
		// BoundsType.Constrain. The options block is not scaled.
		float xScale = Helpers.ScaleMultiple(initialScales[0], 700f, BoundsType.Constrain);
		Vector3 localScale = menuTitle.transform.localScale;
		localScale.x = xScale;
		menuTitle.transform.localScale = localScale;
		xScale = Helpers.ScaleMultiple(initialScales[1], 900f, BoundsType.Constrain);
		localScale = menuLabels.transform.localScale;
		localScale.x = xScale;
		menuLabels.transform.localScale = localScale;
		// Pages 1, 6, 7 and 8 replace the instruction line with their own text. Other pages keep
		// what SwitchScreen wrote.
		switch (page)
		{
			case 1:
				menuInstructions.text = string.Format(Lang.Str("serv_instructions_input"), "<sprite=91>", "<sprite=92>");
				break;
			case 6:
				menuInstructions.text = string.Format(Lang.Str("serv_instructions_redorblue"), "<sprite=91>", "<sprite=92>");
				break;
			case 7:
				menuInstructions.text = string.Format(Lang.Str("serv_instructions_input"), "<sprite=91>", "<sprite=92>");
				break;
			case 8:
				menuInstructions.text = string.Format(Lang.Str("serv_instructions_book"), "<sprite=93>", "<sprite=95>", "<sprite=91>", "<sprite=92>");
				break;
		}
	}

	/// <summary>
	/// Removes square brackets, the markers MenuLang puts around starred labels. Null becomes an
	/// empty string.
	/// </summary>
	public virtual string StripSpecialChars(string input)
	{
		if (input == (string)null)
		{
			input = string.Empty;
		}
		input = input.Replace("[", string.Empty);
		input = input.Replace("]", string.Empty);
		return input;
	}

	/// <summary>
	/// Moves the selected row with taps on button 6 (up) and 7 (down), wrapping at the ends and
	/// skipping rows where SkipMenuSpace is nonzero. Take labels [title, "a", "*h", "b", "", back].
	/// Down from row 1 skips starred row 2 and stops on 3. Down from row 3 skips empty row 4 and
	/// lands on 5, the back row, where the loop stops regardless.
	/// </summary>
	public virtual void NavigateMenu()
	{
		// menuSize is the index of the last row. Row 0 is the title and is not a target.
		menuSize = Extensions.get_length(currentMenuLabels) - 1;
		if (InputOptions.instance.neonButtonsTap[6] == 1)
		{
			do
			{
				activeMenuItem--;
				// Going up from row 1 wraps to the last row.
				if (activeMenuItem < 1)
				{
					activeMenuItem = menuSize;
				}
				if (activeMenuItem >= Extensions.get_length(currentMenuLabels))
				{
					activeMenuItem = Extensions.get_length(currentMenuLabels) - 1;
				}
				if (activeMenuItem >= Extensions.get_length(currentMenuLabels) - 1)
				{
					activeMenuItem = Extensions.get_length(currentMenuLabels) - 1;
				}
				if (activeMenuItem < 0)
				{
					activeMenuItem = 0;
				}
			}
			while (activeMenuItem >= 1 && SkipMenuSpace(currentMenuLabels[activeMenuItem]) != 0);
		}
		else if (InputOptions.instance.neonButtonsTap[7] == 1)
		{
			do
			{
				activeMenuItem++;
				// Going down past the last row wraps to row 1. The loop also stops on the last row
				// even if that row would be skipped.
				if (activeMenuItem > menuSize)
				{
					activeMenuItem = 1;
				}
				if (activeMenuItem >= Extensions.get_length(currentMenuLabels) - 1)
				{
					activeMenuItem = Extensions.get_length(currentMenuLabels) - 1;
				}
				if (activeMenuItem < 0)
				{
					activeMenuItem = 0;
				}
			}
			while (activeMenuItem < menuSize && SkipMenuSpace(currentMenuLabels[activeMenuItem]) != 0);
		}
	}

	/// <summary>
	/// Translates a label key. A key starting with "*" is translated without the star and wrapped
	/// in brackets, so "*key" gives "[" + Lang.Str("key") + "]". Empty or null input gives an empty
	/// string.
	/// </summary>
	public virtual string MenuLang(string input)
	{
		string result;
		if (string.IsNullOrEmpty(input))
		{
			result = string.Empty;
		}
		else
		{
			bool flag = false;
			if (string.Equals(input.Substring(0, 1), "*"))
			{
				flag = true;
				input = input.Substring(1);
			}
			string text = Lang.Str(input);
			result = ((!flag) ? text : RuntimeServices.op_Addition(RuntimeServices.op_Addition("[", text), "]"));
		}
		return result;
	}

	/// <summary>
	/// Returns 0 for a selectable row, 1 for a starred label, and 2 for an empty or disabled row.
	/// The disabled checks read activeMenuItem and activeMenuPage, not the row whose label is
	/// passed. In NavigateMenu these match, because the candidate row is stored in activeMenuItem
	/// before the call.
	/// </summary>
	public virtual int SkipMenuSpace(string menuitem)
	{
		int result;
		if (!string.IsNullOrEmpty(menuitem))
		{
			if (!string.Equals(menuitem.Substring(0, 1), "*"))
			{
				if (GlobalVars.instance.machineModel == Model.Welvovia && activeMenuItem == 5 && activeMenuPage == 0)
				{
					result = 2;
				}
				else
				{
					result = ((!DisabledFunction(activeMenuItem, activeMenuPage)) ? 0 : 2);
				}
			}
			else
			{
				result = 1;
			}
		}
		else
		{
			result = 2;
		}
		return result;
	}

	/// <summary>
	/// On page 0, row 5 is disabled on Welvovia machines, and rows 16 and 17 are disabled outside
	/// venue IDs 9 and 12.
	/// </summary>
	public virtual bool DisabledFunction(int item, int page)
	{
		// Both tests apply only on page 0; every row on every other page counts as enabled.
		if (page == 0)
		{
			if (item == 5 && GlobalVars.instance.machineModel == Model.Welvovia)
			{
				return true;
			}
			if ((item == 16 || item == 17) && GlobalVars.venueID != 9 && GlobalVars.venueID != 12)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Main page handler. Tapping 9 opens a page or raises a value, tapping 8 lowers it, and
	/// holding 9 or 8 repeats some steps through HoldSet. The volume clamps at the end run every
	/// frame.
	/// </summary>
	public virtual void NavigateMainMenu()
	{
		// Recorded every frame so that SwitchScreen(0) returns to this row.
		lastMainMenuItem = activeMenuItem;
		// Listener volume previews the selected volume row. Row 14 plays at volume times attract
		// volume, row 15 at volume, and every other row is silent.
		if (activeMenuItem == 14)
		{
			AudioListener.volume = GlobalVars.instance.volume * GlobalVars.instance.volumeAttract;
		}
		else if (activeMenuItem == 15)
		{
			AudioListener.volume = GlobalVars.instance.volume;
		}
		else
		{
			AudioListener.volume = 0f;
		}
		// Any button going down while 9 is not held disarms the reset on row 9.
		if (InputOptions.instance.buttonsDownAny && InputOptions.instance.neonButtons[9] == 0)
		{
			confirmDefault = false;
			currentMenuLabels[9] = mainMenuText[9];
		}
		if (InputOptions.instance.neonButtonsTap[9] != 0)
		{
			// Holding 8 while tapping 9 opens the debug page from any row and starts the
			// alternating pan test.
			if (InputOptions.instance.neonButtons[8] != 0)
			{
				SwitchScreen(6);
				SoundManager.instance.musicPlayer[1].panStereo = -1f;
				InvokeRepeating("PanMenuMusic", 0f, 0.25f);
			}
			else if (activeMenuItem == 1)
			{
				SwitchScreen(8);
			}
			else if (activeMenuItem == 2)
			{
				SwitchScreen(7);
			}
			else if (activeMenuItem == 3)
			{
				SwitchScreen(1);
			}
			else if (activeMenuItem == 4)
			{
				SwitchScreen(2);
			}
			else if (activeMenuItem == 5)
			{
				SwitchScreen(3);
			}
			else if (activeMenuItem == 6)
			{
				SwitchScreen(4);
			}
			else if (activeMenuItem == 7)
			{
				SwitchScreen(5);
			}
			else if (activeMenuItem == 9 && !confirmDefault)
			{
				confirmDefault = true;
				currentMenuLabels[9] = RuntimeServices.op_Addition(mainMenuText[9], "_confirm");
			}
			else if (activeMenuItem == 9 && confirmDefault)
			{
				confirmDefault = false;
				GlobalVars.instance.LoadArcadeDefaults();
				currentMenuLabels[9] = mainMenuText[9];
			}
			else if (activeMenuItem == 11)
			{
				newInitialScales = true;
				// Changing the language re-measures widths, rewrites the instruction line in the
				// new language, logs the player out and rebuilds the network rows.
				Lang.IncrementLanguage();
				menuInstructions.text = string.Format(Lang.Str(instructionsText[0]), "<sprite=93>", "<sprite=95>", "<sprite=91>", "<sprite=92>");
				GlobalVars.instance.Logout();
				ListWirelessNetworks();
			}
			else if (activeMenuItem == 12)
			{
				GlobalVars.instance.freePlay = !GlobalVars.instance.freePlay;
				GlobalVars.instance.UpdateCounters();
			}
			else if (activeMenuItem == 13)
			{
				GlobalVars.instance.playMenuMusic = !GlobalVars.instance.playMenuMusic;
			}
			else if (activeMenuItem == 14 && !(GlobalVars.instance.volumeAttract >= 1f))
			{
				// Attract volume steps by 0.1 while below 1, and volume by 0.01 while below 1. The
				// rounding further down snaps the attract volume back to one decimal.
				GlobalVars.instance.volumeAttract = GlobalVars.instance.volumeAttract + 0.1f;
			}
			else if (activeMenuItem == 15 && !(GlobalVars.instance.volume >= 1f))
			{
				GlobalVars.instance.volume = GlobalVars.instance.volume + 0.01f;
			}
			else if (activeMenuItem == 17)
			{
				if (GlobalVars.venueID == 9 || GlobalVars.venueID == 12)
				{
					// Only at venues 9 and 12: the video offset moves by 0.0166666675 s per tap,
					// and the input offset by 0.0001 s per tap or 0.001 s per held step.
					GlobalVars.instance.videoOffset = GlobalVars.instance.videoOffset + 0.0166666675f;
				}
			}
			else if (activeMenuItem == 18)
			{
				if (GlobalVars.venueID == 9 || GlobalVars.venueID == 12)
				{
					GlobalVars.instance.inputOffset = GlobalVars.instance.inputOffset + 0.0001f;
				}
			}
			else if (activeMenuItem == 20)
			{
				// Row 20 resets coins from either button.
				GlobalVars.ResetCoins();
			}
			else if (activeMenuItem == 22)
			{
				QuitToGame();
			}
		}
		else if (InputOptions.instance.neonButtonsTap[8] != 0)
		{
			// Once Start has completed, a tap value of 1 on button 8 always takes this branch and
			// leaves the mobile panels: menu 1 goes to menu 0, and any other menu restores
			// settings and exits. The row cases below run only for other nonzero tap values.
			if (InputOptions.instance.neonButtonsTap[8] == 1 && startComplete)
			{
				if (mobileCurrentMenu == 1)
				{
					MobileChangeMenu(0);
				}
				else
				{
					MobileRestoreSettings();
				}
			}
			else if (activeMenuItem == 12)
			{
				GlobalVars.instance.freePlay = !GlobalVars.instance.freePlay;
				GlobalVars.instance.UpdateCounters();
			}
			else if (activeMenuItem == 13)
			{
				GlobalVars.instance.playMenuMusic = !GlobalVars.instance.playMenuMusic;
			}
			else if (activeMenuItem == 14 && !(GlobalVars.instance.volumeAttract <= 0f))
			{
				GlobalVars.instance.volumeAttract = GlobalVars.instance.volumeAttract - 0.1f;
			}
			else if (activeMenuItem == 15 && !(GlobalVars.instance.volume <= 0f))
			{
				GlobalVars.instance.volume = GlobalVars.instance.volume - 0.01f;
			}
			else if (activeMenuItem == 17)
			{
				if (GlobalVars.venueID == 9 || GlobalVars.venueID == 12)
				{
					GlobalVars.instance.videoOffset = GlobalVars.instance.videoOffset - 0.0166666675f;
				}
			}
			else if (activeMenuItem == 18)
			{
				if (GlobalVars.venueID == 9 || GlobalVars.venueID == 12)
				{
					GlobalVars.instance.inputOffset = GlobalVars.instance.inputOffset - 0.0001f;
				}
			}
			else if (activeMenuItem == 20)
			{
				GlobalVars.ResetCoins();
			}
		}
		// Holding 9 or 8 steps rows 15, 17 and 18 through HoldSet. Counters and graces are
		// refreshed on every held frame, whatever row is selected.
		if (InputOptions.instance.neonButtons[9] != 0)
		{
			if (activeMenuItem == 15 && !(GlobalVars.instance.volume >= 1f))
			{
				GlobalVars.instance.volume = HoldSet(9, GlobalVars.instance.volume, 0.01f);
			}
			else if (activeMenuItem == 17)
			{
				if (GlobalVars.venueID == 9 || GlobalVars.venueID == 12)
				{
					GlobalVars.instance.videoOffset = HoldSet(9, GlobalVars.instance.videoOffset, 0.0166666675f);
				}
			}
			else if (activeMenuItem == 18 && (GlobalVars.venueID == 9 || GlobalVars.venueID == 12))
			{
				GlobalVars.instance.inputOffset = HoldSet(9, GlobalVars.instance.inputOffset, 0.001f);
			}
			GlobalVars.instance.UpdateCounters();
			UpdateCreditMisc();
		}
		else if (InputOptions.instance.neonButtons[8] != 0)
		{
			if (activeMenuItem == 15 && !(GlobalVars.instance.volume <= 0f))
			{
				GlobalVars.instance.volume = HoldSet(8, GlobalVars.instance.volume, -0.01f);
			}
			else if (activeMenuItem == 17)
			{
				if (GlobalVars.venueID == 9 || GlobalVars.venueID == 12)
				{
					GlobalVars.instance.videoOffset = HoldSet(8, GlobalVars.instance.videoOffset, -0.0166666675f);
				}
			}
			else if (activeMenuItem == 18 && (GlobalVars.venueID == 9 || GlobalVars.venueID == 12))
			{
				GlobalVars.instance.inputOffset = HoldSet(8, GlobalVars.instance.inputOffset, -0.001f);
			}
			GlobalVars.instance.UpdateCounters();
			UpdateCreditMisc();
		}
		// The float remainder is rarely exactly 0, so this usually re-rounds to one decimal each
		// frame; 0.30000001 becomes 0.3.
		if (GlobalVars.instance.volumeAttract % 0.1f != 0f)
		{
			GlobalVars.instance.volumeAttract = (float)Math.Round(GlobalVars.instance.volumeAttract, 1);
		}
		// Volume is kept between 0 and 1. Attract volume has only the tap guards above.
		if (!(GlobalVars.instance.volume <= 1f))
		{
			GlobalVars.instance.volume = 1f;
		}
		if (!(GlobalVars.instance.volume >= 0f))
		{
			GlobalVars.instance.volume = 0f;
		}
	}

	/// <summary>
	/// Clears the extra-credit counter and recomputes the remaining graces after a credit setting
	/// changes.
	/// </summary>
	public virtual void UpdateCreditMisc()
	{
		GlobalVars.extraCreditCounter = 0;
		GlobalVars.gracesRemaining = InGameCredits.CalcGracesRemaining();
	}

	/// <summary>
	/// Returns val + inc at most once per 0.05 s of PreciseTime.unscaledTime, and only while
	/// inputkey's held value is at least 0.5; otherwise it returns val. Holding 9 on volume 0.5
	/// therefore adds 0.01 per step, up to 20 steps per second. lastInc is shared, so any held
	/// setting restarts the window for all of them.
	/// </summary>
	public virtual float HoldSet(int inputkey, float val, float inc)
	{
		float result;
		if (!(InputOptions.instance.neonButtonsHeld[inputkey] >= 0.5f))
		{
			result = val;
		}
		else if (!(PreciseTime.unscaledTime >= lastInc + 0.05000000074505806f))
		{
			result = val;
		}
		else
		{
			lastInc = PreciseTime.unscaledTime;
			result = val + inc;
			// The step is dropped if any button was tapped this frame or inputkey is not down. A
			// tap handled earlier in the same frame therefore does not get a second step from the
			// hold.
			for (int i = 0; i < Extensions.get_length(InputOptions.instance.neonButtons); i++)
			{
				if (InputOptions.instance.neonButtonsTap[i] != 0 || InputOptions.instance.neonButtons[inputkey] == 0)
				{
					result = val;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Integer form: runs the float version and converts the result back with
	/// UnityBuiltins.parseInt.
	/// </summary>
	public virtual int HoldSet(int inputkey, int val, int inc)
	{
		return UnityBuiltins.parseInt(HoldSet(inputkey, (float)val, (float)inc));
	}

	/// <summary>
	/// Localized yes or no text from the serv_yes and serv_no keys.
	/// </summary>
	public virtual string YesNo(bool inputbool)
	{
		return (!inputbool) ? Lang.Str("serv_no") : Lang.Str("serv_yes");
	}

	/// <summary>
	/// Game options page. Both taps flip the boolean rows, numeric rows step up on 9 and down on 8,
	/// and the range rules below run every frame.
	/// </summary>
	public virtual void NavigateOptionsMenu()
	{
		// flag is always true, so each "^ flag" flips the setting.
		bool flag = true;
		if (InputOptions.instance.neonButtonsTap[9] != 0)
		{
			if (activeMenuItem == 1)
			{
				GlobalVars.instance.lowerDifficultyOnDeath = !GlobalVars.instance.lowerDifficultyOnDeath;
			}
			else if (activeMenuItem == 2)
			{
				GlobalVars.instance.noSkinChangeOnEasy = !GlobalVars.instance.noSkinChangeOnEasy;
			}
			else if (activeMenuItem == 3)
			{
				GlobalVars.instance.noSpeedChangeOnEasy = !GlobalVars.instance.noSpeedChangeOnEasy;
			}
			else if (activeMenuItem == 4)
			{
				GlobalVars.instance.holdBackToQuit = !GlobalVars.instance.holdBackToQuit;
			}
			else if (activeMenuItem == 5)
			{
				GlobalVars.instance.timeToFreeCancel += 5f;
			}
			else if (activeMenuItem == 6)
			{
				GlobalVars.gracesPerCredit = (int)((float)GlobalVars.gracesPerCredit + 1f);
			}
			else if (activeMenuItem == 7)
			{
				GlobalVars.instance.quitAfterAbandonedFor += 5f;
			}
			else if (activeMenuItem == 8)
			{
				GlobalVars.instance.disableControlsUntilPaid = GlobalVars.instance.disableControlsUntilPaid ^ flag;
			}
			else if (activeMenuItem == 9)
			{
				GlobalVars.instance.timerSelect += 5;
			}
			else if (activeMenuItem == 10)
			{
				GlobalVars.instance.timerEvaluation += 5;
			}
			else if (activeMenuItem == 11)
			{
				GlobalVars.instance.enableAttractSonglist = GlobalVars.instance.enableAttractSonglist ^ flag;
			}
			else if (activeMenuItem == 12)
			{
				GlobalVars.instance.showMascots = GlobalVars.instance.showMascots ^ flag;
			}
			else if (activeMenuItem == 13)
			{
				GlobalVars.instance.unlockAllSongs = GlobalVars.instance.unlockAllSongs ^ flag;
			}
			else if (activeMenuItem == menuSize)
			{
				SwitchScreen(0);
			}
		}
		else if (InputOptions.instance.neonButtonsTap[8] != 0)
		{
			if (activeMenuItem == 1)
			{
				GlobalVars.instance.lowerDifficultyOnDeath = !GlobalVars.instance.lowerDifficultyOnDeath;
			}
			else if (activeMenuItem == 2)
			{
				GlobalVars.instance.noSkinChangeOnEasy = !GlobalVars.instance.noSkinChangeOnEasy;
			}
			else if (activeMenuItem == 3)
			{
				GlobalVars.instance.noSpeedChangeOnEasy = !GlobalVars.instance.noSpeedChangeOnEasy;
			}
			else if (activeMenuItem == 4)
			{
				GlobalVars.instance.holdBackToQuit = !GlobalVars.instance.holdBackToQuit;
			}
			else if (activeMenuItem == 5)
			{
				GlobalVars.instance.timeToFreeCancel -= 5f;
			}
			else if (activeMenuItem == 6)
			{
				GlobalVars.gracesPerCredit = (int)((float)GlobalVars.gracesPerCredit - 1f);
			}
			else if (activeMenuItem == 7)
			{
				GlobalVars.instance.quitAfterAbandonedFor -= 5f;
			}
			else if (activeMenuItem == 8)
			{
				GlobalVars.instance.disableControlsUntilPaid = GlobalVars.instance.disableControlsUntilPaid ^ flag;
			}
			else if (activeMenuItem == 9)
			{
				GlobalVars.instance.timerSelect -= 5;
			}
			else if (activeMenuItem == 10)
			{
				GlobalVars.instance.timerEvaluation -= 5;
			}
			else if (activeMenuItem == 11)
			{
				GlobalVars.instance.enableAttractSonglist = GlobalVars.instance.enableAttractSonglist ^ flag;
			}
			else if (activeMenuItem == 12)
			{
				GlobalVars.instance.showMascots = GlobalVars.instance.showMascots ^ flag;
			}
			else if (activeMenuItem == 13)
			{
				GlobalVars.instance.unlockAllSongs = GlobalVars.instance.unlockAllSongs ^ flag;
			}
		}
		// timeToFreeCancel is kept between 0 and 30, and gracesPerCredit between 0 and 3.
		if (!(GlobalVars.instance.timeToFreeCancel <= 30f))
		{
			GlobalVars.instance.timeToFreeCancel = 30f;
		}
		else if (!(GlobalVars.instance.timeToFreeCancel >= 0f))
		{
			GlobalVars.instance.timeToFreeCancel = 0f;
		}
		if (GlobalVars.gracesPerCredit > 3)
		{
			GlobalVars.gracesPerCredit = 3;
		}
		else if (GlobalVars.gracesPerCredit < 0)
		{
			GlobalVars.gracesPerCredit = 0;
		}
		// quitAfterAbandonedFor is capped at 60. Outside Region.korea, values below 20 rise to 20,
		// so the range is 20 to 60. In Korea, 5 becomes 20 and anything else below 20 becomes 0:
		// upward the cycle is 0, 5 then 20, and downward 20, 15 then 0.
		if (!(GlobalVars.instance.quitAfterAbandonedFor <= 60f))
		{
			GlobalVars.instance.quitAfterAbandonedFor = 60f;
		}
		else if (!(GlobalVars.instance.quitAfterAbandonedFor >= 20f) && GlobalVars.instance.region != Region.korea)
		{
			GlobalVars.instance.quitAfterAbandonedFor = 20f;
		}
		else if (GlobalVars.instance.quitAfterAbandonedFor == 5f && GlobalVars.instance.region == Region.korea)
		{
			GlobalVars.instance.quitAfterAbandonedFor = 20f;
		}
		else if (!(GlobalVars.instance.quitAfterAbandonedFor >= 20f) && GlobalVars.instance.region == Region.korea)
		{
			GlobalVars.instance.quitAfterAbandonedFor = 0f;
		}
		// Select and evaluation timers must be multiples of 5; any other value resets to 0.
		if (GlobalVars.instance.timerSelect % 5 != 0)
		{
			GlobalVars.instance.timerSelect = 0;
		}
		if (GlobalVars.instance.timerEvaluation % 5 != 0)
		{
			GlobalVars.instance.timerEvaluation = 0;
		}
		// Only while row 9 is selected: above 60 wraps to 0, below 0 wraps to 60, and between 0
		// and 20 jumps to 20 on an increase or to 0 otherwise. Upward from 0: 5 becomes 20, then
		// 25 up to 60, then 65 becomes 0. Downward from 20: 15 becomes 0, then -5 becomes 60.
		if (activeMenuItem == 9)
		{
			if (!(GlobalVars.instance.timerSelect <= 60))
			{
				GlobalVars.instance.timerSelect = 0;
			}
			else if (!(GlobalVars.instance.timerSelect >= 0))
			{
				GlobalVars.instance.timerSelect = 60;
			}
			else if (!(GlobalVars.instance.timerSelect >= 20) && InputOptions.instance.neonButtonsTap[9] != 0)
			{
				GlobalVars.instance.timerSelect = 20;
			}
			else if (!(GlobalVars.instance.timerSelect >= 20))
			{
				GlobalVars.instance.timerSelect = 0;
			}
		}
		// Same rules for row 10, with 10 as the lowest nonzero value.
		if (activeMenuItem == 10)
		{
			if (!(GlobalVars.instance.timerEvaluation <= 60))
			{
				GlobalVars.instance.timerEvaluation = 0;
			}
			else if (!(GlobalVars.instance.timerEvaluation >= 0))
			{
				GlobalVars.instance.timerEvaluation = 60;
			}
			else if (!(GlobalVars.instance.timerEvaluation >= 10) && InputOptions.instance.neonButtonsTap[9] != 0)
			{
				GlobalVars.instance.timerEvaluation = 10;
			}
			else if (!(GlobalVars.instance.timerEvaluation >= 10))
			{
				GlobalVars.instance.timerEvaluation = 0;
			}
		}
	}

	/// <summary>
	/// Scrolls the report by 10 units per frame while 6 or 7 is held, between 0 and the panel's own
	/// height. A tap on 9 or 8 returns to page 0.
	/// </summary>
	public virtual void NavigateBookkeepingMenu()
	{
		float y;
		Vector2 vector;
		float num;
		Vector2 vector2;
		if (InputOptions.instance.neonButtons[6] != 0 && !(bookkeepingScrollPanel.anchoredPosition.y <= 0f))
		{
			y = bookkeepingScrollPanel.anchoredPosition.y - 10f;
			vector = bookkeepingScrollPanel.anchoredPosition;
			vector.y = y;
			bookkeepingScrollPanel.anchoredPosition = vector;
		}
		else if (InputOptions.instance.neonButtons[7] != 0 && !(bookkeepingScrollPanel.anchoredPosition.y >= bookkeepingScrollPanel.rect.height))
		{
			num = bookkeepingScrollPanel.anchoredPosition.y + 10f;
			vector2 = bookkeepingScrollPanel.anchoredPosition;
			vector2.y = num;
			bookkeepingScrollPanel.anchoredPosition = vector2;
		}
		if (InputOptions.instance.neonButtonsTap[9] != 0 || InputOptions.instance.neonButtonsTap[8] != 0)
		{
			SwitchScreen(0);
		}
	}

	/// <summary>
	/// Shows the loading text and waits one frame before the synchronous report build.
	/// </summary>
	public virtual IEnumerator PopulateBookkeeping()
	{
		bookkeepingText.text = Lang.Str("loading_default");
		yield return null;
		PopulateBookkeepingPost();
	}

	/// <summary>
	/// Builds the bookkeeping report from the coin log: a yellow totals block, then one block per
	/// month, newest first.
	/// </summary>
	public virtual void PopulateBookkeepingPost()
	{
		LogManager.CoinEntry[] entries = LogManager.GetCoinEntries();
		Dictionary<int, List<LogManager.CoinEntry>> sortedEntries = new Dictionary<int, List<LogManager.CoinEntry>>();
		LogManager.CoinEntry[] array = entries;
		foreach (LogManager.CoinEntry coinEntry in array)
		{
			// The key is year * 100 + month, so month 3 gives a key ending in "03" and keys sort
			// chronologically. The display below splits it with Substring(0, 4) and Substring(4,
			// 2), which assumes a four-digit year.
			int key = coinEntry.timeStamp.Year * 100 + coinEntry.timeStamp.Month;
			if (!sortedEntries.ContainsKey(key))
			{
				sortedEntries.Add(key, new List<LogManager.CoinEntry>());
			}
			sortedEntries[key].Add(coinEntry);
		}
		List<int> keys = sortedEntries.Keys.ToList();
		// Sorted ascending, then reversed, so the latest month comes first.
		keys.Sort();
		keys.Reverse();
		float totalingame = 0f;
		int totalcoin = 0;
		int totalservice = 0;
		float totalearnings = 0f;
		StringBuilder sb = new StringBuilder();
		foreach (int key2 in keys)
		{
			List<LogManager.CoinEntry> entriesMonth = sortedEntries[key2];
			float ingame = 0f;
			int coin = 0;
			int service = 0;
			float earnings = 0f;
			for (int i = 0; i < entriesMonth.Count; i++)
			{
				// A paid entry adds one coin, its creditsToCoins to the games count and its
				// monetaryValue to earnings. A service credit adds one service count and one game,
				// but no earnings.
				if (!entriesMonth[i].serviceCredit)
				{
					coin++;
					totalcoin++;
					ingame += 1f * entriesMonth[i].creditsToCoins;
					totalingame += 1f * entriesMonth[i].creditsToCoins;
					earnings += entriesMonth[i].monetaryValue;
					totalearnings += entriesMonth[i].monetaryValue;
				}
				else
				{
					service++;
					totalservice++;
					ingame += 1f;
					totalingame += 1f;
				}
			}
			sb.Append("\n");
			// The month name comes from a language key made of "serv_month" and the two-digit
			// month, for example "serv_month03".
			sb.Append(Lang.Str(RuntimeServices.op_Addition("serv_month", key2.ToString().Substring(4, 2))));
			sb.Append(" ");
			sb.Append(key2.ToString().Substring(0, 4));
			sb.Append("\n");
			// Games are summed as float and truncated to int for display.
			sb.Append(BuildBookkeepingBlock((int)ingame, coin, service, earnings));
			sb.Append("\n");
		}
		StringBuilder completesb = new StringBuilder();
		completesb.Append("<color=yellow>");
		completesb.Append(Lang.Str("serv_book_total"));
		completesb.Append("\n");
		completesb.Append(BuildBookkeepingBlock((int)totalingame, totalcoin, totalservice, totalearnings));
		completesb.Append("</color>");
		completesb.Append("\n");
		// The totals block comes first, followed by the monthly blocks.
		bookkeepingText.text = RuntimeServices.op_Addition(completesb.ToString(), sb.ToString());
	}

	/// <summary>
	/// Returns four rich-text lines (games, coins, service credits, earnings) with labels at 5% and
	/// values at 65% of the width, inside a 26-unit monospace run. Values are right-aligned by left
	/// padding: counts to 10 characters, earnings to 8 before the "$ " prefix.
	/// </summary>
	public virtual string BuildBookkeepingBlock(int games, int coins, int service, float earnings)
	{
		StringBuilder sb = new StringBuilder();
		int labelPosition = 5;
		int valuePosition = 65;
		float monospaceWidth = 26;
		sb.Append(RuntimeServices.op_Addition(RuntimeServices.op_Addition("<pos=", (object)labelPosition), "%>"));
		sb.Append(Lang.Str("serv_book_gamesplayed"));
		sb.Append(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("</pos><pos=", (object)valuePosition), "%><mspace="), (object)monospaceWidth), ">"));
		// Adds one space for each width slot above the digit count. 123 has 3 digits, so 7 spaces
		// are added to reach 10.
		for (int i = 10; i > 0; i--)
		{
			if (i <= Extensions.get_length(games.ToString("F0")))
			{
				break;
			}
			sb.Append(" ");
		}
		sb.Append(games.ToString("F0"));
		sb.Append("</mspace></pos>");
		sb.Append("\n");
		sb.Append(RuntimeServices.op_Addition(RuntimeServices.op_Addition("<pos=", (object)labelPosition), "%>"));
		sb.Append(Lang.Str("serv_book_coins"));
		sb.Append(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("</pos><pos=", (object)valuePosition), "%><mspace="), (object)monospaceWidth), ">"));
		for (int j = 10; j > 0; j--)
		{
			if (j <= Extensions.get_length(coins.ToString("F0")))
			{
				break;
			}
			sb.Append(" ");
		}
		sb.Append(coins.ToString("F0"));
		sb.Append("</mspace></pos>");
		sb.Append("\n");
		sb.Append(RuntimeServices.op_Addition(RuntimeServices.op_Addition("<pos=", (object)labelPosition), "%>"));
		sb.Append(Lang.Str("serv_book_service"));
		sb.Append(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("</pos><pos=", (object)valuePosition), "%><mspace="), (object)monospaceWidth), ">"));
		for (int k = 10; k > 0; k--)
		{
			if (k <= Extensions.get_length(service.ToString("F0")))
			{
				break;
			}
			sb.Append(" ");
		}
		sb.Append(service.ToString("F0"));
		sb.Append("</mspace></pos>");
		sb.Append("\n");
		sb.Append("<color=green>");
		sb.Append(RuntimeServices.op_Addition(RuntimeServices.op_Addition("<pos=", (object)labelPosition), "%>"));
		sb.Append(Lang.Str("serv_book_earnings"));
		sb.Append(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("</pos><pos=", (object)valuePosition), "%><mspace="), (object)monospaceWidth), ">"));
		// Earnings of 12.50 print as 5 characters, so 3 spaces precede "$ 12.50".
		for (int l = 8; l > 0; l--)
		{
			if (l <= Extensions.get_length(earnings.ToString("F2")))
			{
				break;
			}
			sb.Append(" ");
		}
		sb.Append("$");
		sb.Append(" ");
		sb.Append(earnings.ToString("F2"));
		sb.Append("</mspace></pos>");
		sb.Append("</color>");
		return sb.ToString();
	}

	/// <summary>
	/// Any tap on 9 or 8 returns to page 0, clears inDebugMenu and stops the pan alternation
	/// started on entry. The debug text is rebuilt every frame, so its values stay current.
	/// </summary>
	public virtual void NavigateDebugMenu()
	{
		if (InputOptions.instance.neonButtonsTap[9] != 0 || InputOptions.instance.neonButtonsTap[8] != 0)
		{
			SwitchScreen(0);
			inDebugMenu = false;
			CancelInvoke("PanMenuMusic");
			SoundManager.instance.musicPlayer[1].panStereo = 0f;
		}
		debugText.fontSize = 25f;
		debugText.text = GetDebugText();
	}

	/// <summary>
	/// Builds the diagnostics listing, one "Title: value" line per item, and masks the game
	/// password before returning. MobileSendBugReport reuses the same text.
	/// </summary>
	public virtual string GetDebugText()
	{
		string text = null;
		int dspbufferSize = default(int);
		int dspbufferSize2 = default(int);
		// Fills the DSP buffer length and buffer count, shown below as "length / count".
		AudioSettings.GetDSPBufferSize(out dspbufferSize, out dspbufferSize2);
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Unity Version"), Application.unityVersion));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Neon FM Version"), GlobalVars.numVersion));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(Title("Resolution"), (object)Screen.orientation), ", "), (object)Screen.currentResolution.width), " x "), (object)Screen.currentResolution.height));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(Title("Audio DSP Buffer Size"), (object)dspbufferSize), " / "), (object)dspbufferSize2));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Region"), (object)GlobalVars.instance.region));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Model"), GlobalVars.instance.machineModel.ToString()));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Total games"), SaveData.GetInt("Games").ToString("F0")));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Games since startup"), (object)GlobalVars.instance.gamesSinceStartup));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Loads since startup"), (object)GlobalVars.instance.loadsSinceStartup));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Video offset"), (object)GlobalVars.instance.videoOffset));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Input offset"), (object)GlobalVars.instance.inputOffset));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Music start offset"), (object)GlobalVars.instance.audioOffset));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Video footage offset"), (object)GlobalVars.instance.footageOffset));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Menu music sync rate"), (object)GlobalVars.instance.menuMusicSyncRate));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Menu music sync reps"), (object)GlobalVars.instance.menuMusicSyncReps));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("External IP"), Communications.instance.ipv4));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Internal IP"), GlobalVars.internalip));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(Title("Venue ID/user/name/player"), (object)GlobalVars.venueID), ", "), GlobalVars.venueUser), ", "), GlobalVars.venueName), ", "), GlobalVars.venuePlayer));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(Title("Machine ID/name"), GlobalVars.machineID.ToString("F0")), " ("), Environment.MachineName), ")"));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(Title("Player ID/user/name"), (object)GlobalVars.playerID), ", "), GlobalVars.playerUser), ", "), GlobalVars.playerName));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Available songs"), (object)GlobalVars.availableSongs.Count));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Device model"), SystemInfo.deviceModel));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("OS"), SystemInfo.operatingSystem));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("GFX device name"), SystemInfo.graphicsDeviceName));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("GFX device version"), SystemInfo.graphicsDeviceVersion));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("GFX shader level"), (object)SystemInfo.graphicsShaderLevel));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Platform"), (object)Application.platform));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Level count"), (object)SceneManager.sceneCountInBuildSettings));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(Title("Test I/O"), (object)SaveData.GetInt("test-io")));
		text = RuntimeServices.op_Addition(text, "\n");
		// Directions returns an empty string, so the key hints on these lines add nothing to the
		// text.
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(Title("Target frame rate"), (object)Application.targetFrameRate), Directions("^ KP0 KP1 KP2 KP3")));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(Title("VSync"), GetVsync()), Directions("^ KP/ KP*")));
		text = RuntimeServices.op_Addition(text, "\n");
		text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(Title("Note scroll method"), (object)GlobalVars.instance.noteMoveMethod), Directions("^ KP4 KP5 KP6")));
		text = RuntimeServices.op_Addition(text, "\n");
		// Every occurrence of the decrypted game password in the text is replaced by the mask.
		return StripPass(text);
	}

	public virtual string GetVsync()
	{
		return (QualitySettings.vSyncCount != 0) ? "enabled" : "disabled";
	}

	/// <summary>
	/// Wraps input in a TextMeshPro color tag built from menuColors[3], the color WriteMenuText
	/// uses for disabled rows.
	/// </summary>
	public virtual string Disable(string input)
	{
		input = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("<color=", (object)menuColors[3]), ">"), input), "</color>");
		return input;
	}

	public virtual string Title(string input)
	{
		input = RuntimeServices.op_Addition(input, ": ");
		return input;
	}

	public virtual string Directions(string input)
	{
		input = string.Empty;
		return input;
	}

	/// <summary>
	/// Decrypts GlobalVars.instance.gamePass on every call and replaces each occurrence in input
	/// with "___:___@".
	/// </summary>
	public virtual string StripPass(string input)
	{
		input = input.Replace(HelperMethods.Decrypt(GlobalVars.instance.gamePass), "___:___@");
		return input;
	}

	/// <summary>
	/// Redemption page. Taps step values within fixed bounds and holds repeat them through HoldSet.
	/// Then probabilities are recalculated, values are clamped against redemptionAmounts, and the
	/// six chance and value labels are redrawn every frame.
	/// </summary>
	public virtual void NavigateTicketMenu()
	{
		if (InputOptions.instance.neonButtonsTap[9] != 0)
		{
			if (activeMenuItem == 1)
			{
				GlobalVars.instance.redemptionEnabled = !GlobalVars.instance.redemptionEnabled;
			}
			else if (activeMenuItem == 2)
			{
				GlobalVars.instance.redemptionInHardMode = !GlobalVars.instance.redemptionInHardMode;
			}
			else if (activeMenuItem == 3)
			{
				GlobalVars.instance.redemptionWinnerTakesAll = !GlobalVars.instance.redemptionWinnerTakesAll;
			}
			else if (activeMenuItem == 4)
			{
				GlobalVars.instance.redemptionRoulette = !GlobalVars.instance.redemptionRoulette;
			}
			else if (activeMenuItem == 5)
			{
			}
			else if (activeMenuItem == 6)
			{
			}
			else if (activeMenuItem == 7 && GlobalVars.instance.redemptionSpins < 5)
			{
				GlobalVars.instance.redemptionSpins = GlobalVars.instance.redemptionSpins + 1;
			}
			else if (activeMenuItem == 8 && !(GlobalVars.instance.redemptionTickets >= GlobalVars.instance.redemptionJackpot))
			{
				GlobalVars.instance.redemptionTickets = GlobalVars.instance.redemptionTickets + 1;
			}
			else if (activeMenuItem == 9 && !(GlobalVars.instance.redemptionMult >= 100))
			{
				GlobalVars.instance.redemptionMult = GlobalVars.instance.redemptionMult + 1;
			}
			else if (activeMenuItem == 10 && !(GlobalVars.instance.redemptionJackpot >= 10000))
			{
				GlobalVars.instance.redemptionJackpot = GlobalVars.instance.redemptionJackpot + 10;
			}
			else if (activeMenuItem == 11)
			{
			}
			else if (activeMenuItem == 12)
			{
			}
			else if (activeMenuItem == 13 && GlobalVars.instance.redemptionSkillLow < 100)
			{
				GlobalVars.instance.redemptionSkillLow = GlobalVars.instance.redemptionSkillLow + 1;
			}
			else if (activeMenuItem == 14 && GlobalVars.instance.redemptionSkillHigh < 1000)
			{
				GlobalVars.instance.redemptionSkillHigh = GlobalVars.instance.redemptionSkillHigh + 1;
			}
			else if (activeMenuItem == menuSize)
			{
				SwitchScreen(0);
			}
		}
		else if (InputOptions.instance.neonButtonsTap[8] != 0)
		{
			if (activeMenuItem == 1)
			{
				GlobalVars.instance.redemptionEnabled = !GlobalVars.instance.redemptionEnabled;
			}
			else if (activeMenuItem == 2)
			{
				GlobalVars.instance.redemptionInHardMode = !GlobalVars.instance.redemptionInHardMode;
			}
			else if (activeMenuItem == 3)
			{
				GlobalVars.instance.redemptionWinnerTakesAll = !GlobalVars.instance.redemptionWinnerTakesAll;
			}
			else if (activeMenuItem == 4)
			{
				GlobalVars.instance.redemptionRoulette = !GlobalVars.instance.redemptionRoulette;
			}
			else if (activeMenuItem == 7 && GlobalVars.instance.redemptionSpins > 1)
			{
				GlobalVars.instance.redemptionSpins = GlobalVars.instance.redemptionSpins - 1;
			}
			else if (activeMenuItem == 8 && GlobalVars.instance.redemptionTickets > 1)
			{
				GlobalVars.instance.redemptionTickets = GlobalVars.instance.redemptionTickets - 1;
			}
			else if (activeMenuItem == 9 && !(GlobalVars.instance.redemptionMult <= 1))
			{
				GlobalVars.instance.redemptionMult = GlobalVars.instance.redemptionMult - 1;
			}
			else if (activeMenuItem == 10 && !(GlobalVars.instance.redemptionJackpot <= 10))
			{
				GlobalVars.instance.redemptionJackpot = GlobalVars.instance.redemptionJackpot - 10;
			}
			else if (activeMenuItem == 13 && GlobalVars.instance.redemptionSkillLow > 0)
			{
				GlobalVars.instance.redemptionSkillLow = GlobalVars.instance.redemptionSkillLow - 1;
			}
			else if (activeMenuItem == 14 && GlobalVars.instance.redemptionSkillHigh > 1)
			{
				GlobalVars.instance.redemptionSkillHigh = GlobalVars.instance.redemptionSkillHigh - 1;
			}
		}
		if (InputOptions.instance.neonButtons[9] != 0)
		{
			// Holding 9 on tickets repeats only while roulette is on. The held multiplier can
			// reach 1000, beyond the 100 a tap allows.
			if (activeMenuItem == 8 && GlobalVars.instance.redemptionRoulette && !(GlobalVars.instance.redemptionTickets >= GlobalVars.instance.redemptionJackpot))
			{
				GlobalVars.instance.redemptionTickets = HoldSet(9, GlobalVars.instance.redemptionTickets, 1);
			}
			else if (activeMenuItem == 9 && !(GlobalVars.instance.redemptionMult >= 1000))
			{
				GlobalVars.instance.redemptionMult = HoldSet(9, GlobalVars.instance.redemptionMult, 1f);
			}
			else if (activeMenuItem == 10 && !(GlobalVars.instance.redemptionJackpot >= 10000))
			{
				GlobalVars.instance.redemptionJackpot = HoldSet(9, GlobalVars.instance.redemptionJackpot, 10f);
			}
			else if (activeMenuItem == 13 && GlobalVars.instance.redemptionSkillLow < 100)
			{
				GlobalVars.instance.redemptionSkillLow = HoldSet(9, GlobalVars.instance.redemptionSkillLow, 1);
			}
			else if (activeMenuItem == 14 && GlobalVars.instance.redemptionSkillHigh < 1000)
			{
				GlobalVars.instance.redemptionSkillHigh = HoldSet(9, GlobalVars.instance.redemptionSkillHigh, 1);
			}
		}
		else if (InputOptions.instance.neonButtons[8] != 0)
		{
			if (activeMenuItem == 8 && GlobalVars.instance.redemptionTickets > 1)
			{
				GlobalVars.instance.redemptionTickets = HoldSet(8, GlobalVars.instance.redemptionTickets, -1);
			}
			else if (activeMenuItem == 9 && !(GlobalVars.instance.redemptionMult <= 1))
			{
				GlobalVars.instance.redemptionMult = HoldSet(8, GlobalVars.instance.redemptionMult, -1f);
			}
			else if (activeMenuItem == 10 && !(GlobalVars.instance.redemptionJackpot <= 10))
			{
				GlobalVars.instance.redemptionJackpot = HoldSet(8, GlobalVars.instance.redemptionJackpot, -10f);
			}
			else if (activeMenuItem == 13 && GlobalVars.instance.redemptionSkillLow > 0)
			{
				GlobalVars.instance.redemptionSkillLow = HoldSet(8, GlobalVars.instance.redemptionSkillLow, -1);
			}
			else if (activeMenuItem == 14 && GlobalVars.instance.redemptionSkillHigh > 1)
			{
				GlobalVars.instance.redemptionSkillHigh = HoldSet(8, GlobalVars.instance.redemptionSkillHigh, -1);
			}
		}
		// Probabilities are calculated before the clamps below, so a clamp affects the next
		// frame's calculation.
		GlobalVars.instance.CalculateProbabilities();
		// Tickets may not fall below redemptionAmounts[0], the jackpot may not fall below
		// redemptionAmounts[4], and low skill may not exceed high skill.
		if (GlobalVars.instance.redemptionTickets < GlobalVars.instance.redemptionAmounts[0])
		{
			GlobalVars.instance.redemptionTickets = GlobalVars.instance.redemptionAmounts[0];
		}
		if (!(GlobalVars.instance.redemptionJackpot >= GlobalVars.instance.redemptionAmounts[4]))
		{
			GlobalVars.instance.redemptionJackpot = GlobalVars.instance.redemptionAmounts[4];
		}
		if (GlobalVars.instance.redemptionSkillLow > GlobalVars.instance.redemptionSkillHigh)
		{
			GlobalVars.instance.redemptionSkillLow = GlobalVars.instance.redemptionSkillHigh;
		}
		// Shows each chance as a percent and as 1 : N, so 0.025 gives "2.50%" and "1 : 40". Slots
		// 0 to 4 show the amount times the multiplier, so 5 times 2 gives "10"; slot 5 shows the
		// jackpot instead. With redemption or roulette off, every slot shows dashes.
		for (int i = 0; i < 6; i++)
		{
			if (GlobalVars.instance.redemptionEnabled && GlobalVars.instance.redemptionRoulette)
			{
				ticketChancesPercent[i].text = RuntimeServices.op_Addition((GlobalVars.instance.redemptionChances[i] * 100f).ToString("F2"), "%");
				ticketChancesFraction[i].text = RuntimeServices.op_Addition("1 : ", (1 / GlobalVars.instance.redemptionChances[i]).ToString("F0"));
				if (i >= 5)
				{
					break;
				}
				ticketValues[i].text = ((float)GlobalVars.instance.redemptionAmounts[i] * GlobalVars.instance.redemptionMult).ToString("F0");
				continue;
			}
			ticketChancesPercent[i].text = "--.--%";
			ticketChancesFraction[i].text = "- : -";
			ticketValues[i].text = "--";
		}
		if (GlobalVars.instance.redemptionEnabled && GlobalVars.instance.redemptionRoulette)
		{
			ticketValues[5].text = GlobalVars.instance.redemptionJackpot.ToString("F0");
		}
		else
		{
			ticketValues[5].text = "--";
		}
	}

	/// <summary>
	/// Adjusts one coin setting by type. Type 0 raises creditsPerCoin and type 1 raises
	/// coinsPerCredit, each wrapping from 9 to 1; type 2 raises creditExtra and type 3 lowers it.
	/// Afterwards creditExtra is either 0 or between creditsPerCoin + 1 and 20. When coins are
	/// pending, held credits are folded back into coins with the old ratio and reissued with the
	/// new one.
	/// </summary>
	public virtual void ChangeCoins(int changeType)
	{
		float oldRatio = GlobalVars.instance.creditsPerCoin / GlobalVars.instance.coinsPerCredit;
		switch (changeType)
		{
			case 0:
				GlobalVars.instance.creditsPerCoin = GlobalVars.instance.creditsPerCoin + 1;
				if (GlobalVars.instance.creditsPerCoin > 9 || GlobalVars.instance.creditsPerCoin < 1)
				{
					GlobalVars.instance.creditsPerCoin = 1;
				}
				break;
			case 1:
				GlobalVars.instance.coinsPerCredit = GlobalVars.instance.coinsPerCredit + 1;
				if (GlobalVars.instance.coinsPerCredit > 9 || GlobalVars.instance.coinsPerCredit < 1)
				{
					GlobalVars.instance.coinsPerCredit = 1;
				}
				break;
			case 2:
				// With creditsPerCoin 2, raising from 0 jumps to 3, then 4. Lowering from 3 gives
				// 2, which is not above 2, so it turns off (0).
				if (GlobalVars.instance.creditExtra < GlobalVars.instance.creditsPerCoin)
				{
					GlobalVars.instance.creditExtra = GlobalVars.instance.creditsPerCoin + 1;
				}
				else
				{
					GlobalVars.instance.creditExtra = GlobalVars.instance.creditExtra + 1;
				}
				break;
			case 3:
				GlobalVars.instance.creditExtra = GlobalVars.instance.creditExtra - 1;
				if (GlobalVars.instance.creditExtra <= GlobalVars.instance.creditsPerCoin)
				{
					GlobalVars.instance.creditExtra = 0;
				}
				break;
		}
		if (GlobalVars.instance.creditExtra > 20)
		{
			GlobalVars.instance.creditExtra = 20;
		}
		if (GlobalVars.instance.creditExtra > 0 && GlobalVars.instance.creditExtra <= GlobalVars.instance.creditsPerCoin)
		{
			GlobalVars.instance.creditExtra = GlobalVars.instance.creditsPerCoin + 1;
		}
		// Runs only while coins are pending. A negative remainder left by the conversion is set to
		// 0.
		if (GlobalVars.coins > 0)
		{
			GlobalVars.coins = (int)((float)GlobalVars.coins + (float)InGameCredits.ArcadeCredits * oldRatio);
			InGameCredits.ArcadeCredits = 0;
			float newRatio = GlobalVars.instance.creditsPerCoin / GlobalVars.instance.coinsPerCredit;
			InGameCredits.ArcadeCredits = (int)((float)GlobalVars.coins * newRatio);
			GlobalVars.coins = (int)((float)GlobalVars.coins - (float)InGameCredits.ArcadeCredits * newRatio);
			if (GlobalVars.coins < 0)
			{
				GlobalVars.coins = 0;
			}
		}
	}

	/// <summary>
	/// Coin page. Row 1: tap 9 raises coinsPerCredit and tap 8 raises creditsPerCoin. Row 2: extra
	/// credit up or down. Row 3: credit maximum. Row 5: premium credit default, 1 to 9. Row 7:
	/// value per coin, 0.01 to 10. Row 8: coin name. Wrapping and limits are applied below every
	/// frame.
	/// </summary>
	public virtual void NavigateCoinMenu()
	{
		if (InputOptions.instance.neonButtonsTap[9] != 0)
		{
			if (activeMenuItem == 1)
			{
				ChangeCoins(1);
			}
			else if (activeMenuItem == 2)
			{
				ChangeCoins(2);
			}
			else if (activeMenuItem == 3)
			{
				GlobalVars.creditMax++;
			}
			else if (activeMenuItem == 5 && InGameCredits.PremiumCreditDefault < 9)
			{
				InGameCredits.PremiumCreditDefault++;
			}
			else if (activeMenuItem == 7 && !(GlobalVars.instance.valuePerCoin >= 10f))
			{
				GlobalVars.instance.valuePerCoin = GlobalVars.instance.valuePerCoin + 0.01f;
			}
			else if (activeMenuItem == 8)
			{
				GlobalVars.coinName++;
			}
			else if (activeMenuItem == menuSize)
			{
				SwitchScreen(0);
			}
			// A creditExtra of 1 is pushed to 2 after a raise and to 0 after a lowering.
			if (GlobalVars.instance.creditExtra == 1)
			{
				GlobalVars.instance.creditExtra = 2;
			}
		}
		else if (InputOptions.instance.neonButtonsTap[8] != 0)
		{
			if (activeMenuItem == 1)
			{
				ChangeCoins(0);
			}
			else if (activeMenuItem == 2)
			{
				ChangeCoins(3);
			}
			else if (activeMenuItem == 3)
			{
				GlobalVars.creditMax--;
			}
			else if (activeMenuItem == 5 && InGameCredits.PremiumCreditDefault > 1)
			{
				InGameCredits.PremiumCreditDefault--;
			}
			else if (activeMenuItem == 7 && !(GlobalVars.instance.valuePerCoin <= 0.01f))
			{
				GlobalVars.instance.valuePerCoin = GlobalVars.instance.valuePerCoin - 0.01f;
			}
			else if (activeMenuItem == 8)
			{
				GlobalVars.coinName--;
			}
			if (GlobalVars.instance.creditExtra == 1)
			{
				GlobalVars.instance.creditExtra = 0;
			}
		}
		if (InputOptions.instance.neonButtons[9] != 0)
		{
			if (activeMenuItem == 3 && GlobalVars.creditMax < 99)
			{
				GlobalVars.creditMax = HoldSet(9, GlobalVars.creditMax, 1);
			}
			if (activeMenuItem == 7 && !(GlobalVars.instance.valuePerCoin >= 10f))
			{
				GlobalVars.instance.valuePerCoin = HoldSet(9, GlobalVars.instance.valuePerCoin, 0.01f);
			}
		}
		else if (InputOptions.instance.neonButtons[8] != 0)
		{
			if (activeMenuItem == 3 && GlobalVars.creditMax > 1)
			{
				GlobalVars.creditMax = HoldSet(8, GlobalVars.creditMax, -1);
			}
			if (activeMenuItem == 7 && !(GlobalVars.instance.valuePerCoin <= 0.01f))
			{
				GlobalVars.instance.valuePerCoin = HoldSet(8, GlobalVars.instance.valuePerCoin, -0.01f);
			}
		}
		// coinName wraps through GlobalVars.instance.coinNameText in both directions.
		if (GlobalVars.coinName >= Extensions.get_length(GlobalVars.instance.coinNameText))
		{
			GlobalVars.coinName = 0;
		}
		else if (GlobalVars.coinName < 0)
		{
			GlobalVars.coinName = Extensions.get_length(GlobalVars.instance.coinNameText) - 1;
		}
		// creditMax wraps: below 0 becomes 99, and above 99 becomes 0, which shows as OFF. When
		// set, it also caps the current credits.
		if (GlobalVars.creditMax < 0)
		{
			GlobalVars.creditMax = 99;
		}
		else if (GlobalVars.creditMax > 99)
		{
			GlobalVars.creditMax = 0;
		}
		if (GlobalVars.creditMax > 0 && InGameCredits.ArcadeCredits > GlobalVars.creditMax)
		{
			InGameCredits.ArcadeCredits = GlobalVars.creditMax;
		}
		// The help images show only while row 1 is selected.
		if (activeMenuItem == 1)
		{
			coinHelpImages.SetActive(true);
		}
		else
		{
			coinHelpImages.SetActive(false);
		}
		GlobalVars.instance.UpdateCoinMenu();
		GlobalVars.instance.UpdateCounters();
	}

	/// <summary>
	/// Returns bit digitPlace of originalNumber, counting from 0 at the least significant bit. 6 is
	/// binary 110, so place 1 gives 1 and place 0 gives 0.
	/// </summary>
	public virtual int GetDigit(int originalNumber, int digitPlace)
	{
		return (originalNumber >> digitPlace) & 1;
	}

	/// <summary>
	/// Button test page. Lanes 0-4 light up, flash the cabinet light and record the press time in
	/// milliseconds. Button 8 shows red only while 11 is up. The coin input (10) is drawn only on
	/// machines other than Welvovia, and 11 is drawn only on Welvovia. Holding 8 and 9 together
	/// leaves the page.
	/// </summary>
	public virtual void NavigateButtonMenu()
	{
		// menuSize follows calibrationLabels on this page, not the page's label rows.
		menuSize = Extensions.get_length(calibrationLabels) - 1;
		for (int i = 0; i < Extensions.get_length(InputOptions.instance.neonButtons); i++)
		{
			if (i >= 0 && i <= 4)
			{
				if (InputOptions.instance.neonButtons[i] == 1)
				{
					// A pressed lane shows its note color at 40% with grey 0.4, and a released
					// lane 25% with grey 0.25. The press time is recorded only on the tap frame.
					buttonGraphics[i].GetComponent<Renderer>().materials[1].color = Color.Lerp(Color.black, Assets.instance.noteColors[i], 0.4f);
					buttonGraphics[i].GetComponent<Renderer>().materials[0].color = new Color(0.4f, 0.4f, 0.4f);
					Lights.instance.Flash(i);
					if (InputOptions.instance.neonButtonsTap[i] == 1)
					{
						// neonButtonsTime is multiplied by 1000 and truncated, so 0.0123 becomes
						// 12.
						buttonHardwareOffsetValues[i] = (int)(InputOptions.instance.neonButtonsTime[i] * 1000f);
					}
				}
				else
				{
					buttonGraphics[i].GetComponent<Renderer>().materials[1].color = Color.Lerp(Color.black, Assets.instance.noteColors[i], 0.25f);
					buttonGraphics[i].GetComponent<Renderer>().materials[0].color = new Color(0.25f, 0.25f, 0.25f);
				}
				buttonHardwareOffset[i].text = buttonHardwareOffsetValues[i].ToString("00");
				continue;
			}
			if (i == 8)
			{
				// Button 8 lights red only while button 11 is not held.
				if (InputOptions.instance.neonButtons[i] == 1 && InputOptions.instance.neonButtons[11] == 0)
				{
					((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = Color.red;
				}
				else
				{
					((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = new Color(0.25f, 0f, 0f);
				}
				continue;
			}
			if (i == 9)
			{
				if (InputOptions.instance.neonButtons[i] == 1)
				{
					((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = Color.blue;
				}
				else
				{
					((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = new Color(0f, 0f, 0.25f);
				}
				continue;
			}
			if (i == 10)
			{
				if (GlobalVars.instance.machineModel != Model.Welvovia)
				{
					((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = ((InputOptions.instance.neonButtons[i] != 1) ? new Color(0.25f, 0.25f, 0.25f) : Color.white);
					if (InputOptions.instance.neonButtons[i] == 1)
					{
						Debug.Log("good coin");
					}
				}
				else if (InputOptions.instance.neonButtons[i] == 1)
				{
					Debug.Log("bad coin");
				}
				continue;
			}
			if (i == 11)
			{
				if (GlobalVars.instance.machineModel != Model.Welvovia)
				{
					((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = Color.black;
				}
				else if (InputOptions.instance.neonButtons[i] == 1)
				{
					((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = Color.white;
				}
				else
				{
					((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = new Color(0.25f, 0.25f, 0.25f);
				}
				continue;
			}
			if (i == 12)
			{
				continue;
			}
			// Any other index lights white when pressed, provided a graphic exists at that index.
			// Index 12 is skipped above.
			if (Extensions.get_length(buttonGraphics) > i && buttonGraphics[i] != (UnityEngine.Object)null)
			{
				((Graphic)(Image)(object)buttonGraphics[i].GetComponent(typeof(Image))).color = ((InputOptions.instance.neonButtons[i] != 1) ? new Color(0.25f, 0.25f, 0.25f) : Color.white);
			}
		}
		if (InputOptions.instance.neonButtons[8] == 1 && InputOptions.instance.neonButtons[9] == 1)
		{
			SwitchScreen(0);
		}
		// Walks the first 15 of the 16 sensor values, stopping at the first missing sensor object.
		// Each positive value shows its sensor with the value times 100, so 0.42 shows "42".
		for (int j = 0; j < Extensions.get_length(activeSensorArray) - 1; j++)
		{
			if (Extensions.get_length(activeSensors) < j + 1)
			{
				break;
			}
			if (activeSensors[j] == null)
			{
				break;
			}
			if (!(activeSensorArray[j] <= 0f))
			{
				activeSensors[j].SetActive(true);
				if (Extensions.get_length(activeSensorText) < j + 1)
				{
					continue;
				}
				if (activeSensorText[j] == null)
				{
					continue;
				}
				activeSensorText[j].text = (activeSensorArray[j] * 100f).ToString("F0");
			}
			else
			{
				activeSensors[j].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Video test page. Every image but the last is a test pattern chosen by currentVideoTest, and
	/// the last image is also shown once the selection reaches the count minus 2. With 5 images the
	/// selection runs 0 to 3, and at 3 images 3 and 4 are both active.
	/// </summary>
	public virtual void NavigateVideoMenu()
	{
		for (int i = 0; i < Extensions.get_length(videoMenuImages); i++)
		{
			videoMenuImages[i].SetActive(false);
			if (currentVideoTest == i)
			{
				videoMenuImages[i].SetActive(true);
			}
			if (currentVideoTest >= Extensions.get_length(videoMenuImages) - 2)
			{
				videoMenuImages[Extensions.get_length(videoMenuImages) - 1].SetActive(true);
			}
		}
		// Input is applied after drawing, so a change shows on the next frame. Taps on 9 and 8
		// step forward and back with wraparound.
		if (InputOptions.instance.neonButtonsTap[9] != 0)
		{
			currentVideoTest++;
		}
		if (InputOptions.instance.neonButtonsTap[8] != 0)
		{
			currentVideoTest--;
		}
		if (currentVideoTest < 0)
		{
			currentVideoTest = Extensions.get_length(videoMenuImages) - 2;
		}
		if (currentVideoTest > Extensions.get_length(videoMenuImages) - 2)
		{
			currentVideoTest = 0;
		}
		// Holding 8 and 9 together resets to the first pattern and leaves the page.
		if (InputOptions.instance.neonButtons[8] == 1 && InputOptions.instance.neonButtons[9] == 1)
		{
			currentVideoTest = 0;
			SwitchScreen(0);
		}
	}

	/// <summary>
	/// Network page handler, started as a new coroutine every frame. Row 1 changes the network
	/// mode, row 2 scans, network rows connect or open the password editor, and the last row
	/// returns. A connection attempt yields one frame after setting the status text, then blocks
	/// with controlLock set until the external process finishes.
	/// </summary>
	public virtual IEnumerator NavigateNetworkMenu()
	{
		// Network rows start at row 5, so row 5 is network 0.
		networkLine = activeMenuItem - 5;
		if (InputOptions.instance.neonButtonsTap[9] != 0 && !controlLock)
		{
			if (activeMenuItem == 1)
			{
				// Button 9 cycles offline, wired, wireless and back to offline, skipping wireless
				// when it is hidden. Button 8 runs the cycle backwards.
				if (GlobalVars.instance.networkMode == NetworkMode.offline)
				{
					GlobalVars.instance.networkMode = NetworkMode.wired;
				}
				else if (GlobalVars.instance.networkMode == NetworkMode.wired && !GlobalVars.instance.showWireless)
				{
					GlobalVars.instance.networkMode = NetworkMode.offline;
				}
				else if (GlobalVars.instance.networkMode == NetworkMode.wired)
				{
					GlobalVars.instance.networkMode = NetworkMode.wireless;
				}
				else if (GlobalVars.instance.networkMode == NetworkMode.wireless)
				{
					GlobalVars.instance.networkMode = NetworkMode.offline;
				}
			}
			else if (activeMenuItem == 2)
			{
				QueryWirelessNetworkList();
			}
			else if (activeMenuItem > 4 && activeMenuItem < menuSize && !networkPasswordMode && GlobalVars.instance.showWireless)
			{
				// A secured network opens the password editor on its row, starting at passChars
				// index 3. An open network connects with an empty password right away.
				if (networkEncryption[networkLine] > 0)
				{
					networkPasswordMode = true;
					networkPassword = string.Empty;
					networkCurrentChar = 3;
					tempSSID = newNetworkMenuText[activeMenuItem];
					newNetworkMenuText[activeMenuItem] = Lang.Str("serv_net_password");
					SwitchScreen(5);
				}
				else
				{
					menuInstructions.text = Lang.Str(instructionsText[3]);
					yield return null;
					controlLock = true;
					bool trywifi = ConvertAndTryPassword(networkSSID[networkLine], networkMAC[networkLine], string.Empty);
					controlLock = false;
					SwitchScreen(5);
					ListWirelessNetworks();
				}
			}
			else if (activeMenuItem > 4 && activeMenuItem < menuSize && networkPasswordMode && GlobalVars.instance.showWireless)
			{
				// In the editor, 9 acts on the selected character. Index 0 leaves without
				// connecting, 1 submits the typed password, and any other index appends that
				// character; index 2 appends a space.
				if (networkCurrentChar == 0)
				{
					networkPasswordMode = false;
					networkWireSignal[networkLine].enabled = true;
					SwitchScreen(5);
					ListWirelessNetworks();
				}
				else if (networkCurrentChar == 1)
				{
					networkPasswordMode = false;
					menuInstructions.text = Lang.Str(instructionsText[3]);
					yield return null;
					controlLock = true;
					bool trywifipass = ConvertAndTryPassword(networkSSID[networkLine], networkMAC[networkLine], networkPassword);
					controlLock = false;
					SwitchScreen(5);
					ListWirelessNetworks();
				}
				else
				{
					networkPassword = RuntimeServices.op_Addition(networkPassword, (object)passChars[networkCurrentChar]);
				}
			}
			else if (activeMenuItem == menuSize)
			{
				SwitchScreen(0);
			}
		}
		else if (InputOptions.instance.neonButtonsTap[8] != 0 && !controlLock)
		{
			if (activeMenuItem == 1)
			{
				if (GlobalVars.instance.networkMode == NetworkMode.offline && !GlobalVars.instance.showWireless)
				{
					GlobalVars.instance.networkMode = NetworkMode.wired;
				}
				else if (GlobalVars.instance.networkMode == NetworkMode.offline)
				{
					GlobalVars.instance.networkMode = NetworkMode.wireless;
				}
				else if (GlobalVars.instance.networkMode == NetworkMode.wired)
				{
					GlobalVars.instance.networkMode = NetworkMode.offline;
				}
				else if (GlobalVars.instance.networkMode == NetworkMode.wireless)
				{
					GlobalVars.instance.networkMode = NetworkMode.wired;
				}
			}
			else if (activeMenuItem > 4 && activeMenuItem < menuSize && networkPasswordMode)
			{
				// Button 8 moves the selection to index 1, the submit entry, without submitting.
				networkCurrentChar = 1;
			}
		}
		// Moves the enter button over the selected row's signal icon. Indices 0 to 2 show the
		// button and hide the icon, and each of them activates a different set of the other enter
		// graphics.
		if (networkPasswordMode)
		{
			if (networkLine >= 0)
			{
				if (networkLine < networkWireSignal.Length)
				{
					networkEnterButton[0].transform.position = ((Component)networkWireSignal[networkLine]).transform.position;
					if (networkCurrentChar >= 0 && networkCurrentChar <= 2)
					{
						networkEnterButton[0].SetActive(true);
						networkWireSignal[networkLine].enabled = false;
					}
					else
					{
						networkEnterButton[0].SetActive(false);
						networkWireSignal[networkLine].enabled = true;
					}
					if (networkCurrentChar == 0)
					{
						networkEnterButton[1].SetActive(true);
						networkEnterButton[2].SetActive(true);
						networkEnterButton[3].SetActive(false);
						networkEnterButton[4].SetActive(false);
					}
					else if (networkCurrentChar == 1)
					{
						networkEnterButton[1].SetActive(true);
						networkEnterButton[2].SetActive(false);
						networkEnterButton[3].SetActive(true);
						networkEnterButton[4].SetActive(false);
					}
					else if (networkCurrentChar == 2)
					{
						networkEnterButton[1].SetActive(false);
						networkEnterButton[2].SetActive(false);
						networkEnterButton[3].SetActive(false);
						networkEnterButton[4].SetActive(true);
					}
				}
			}
		}
		else
		{
			networkEnterButton[0].SetActive(false);
		}
		if (networkPasswordMode)
		{
			NavigateNetPassword();
		}
	}

	/// <summary>
	/// Steps the selected character with taps on 6 and 7, repeating every 0.05 s after 0.25 s while
	/// held. Then it shows the text masked: every character but the selected one becomes "*", so
	/// "ab" with "c" selected shows "**c".
	/// </summary>
	public virtual void NavigateNetPassword()
	{
		if (InputOptions.instance.neonButtonsTap[6] != 0 && !controlLock)
		{
			PassUp();
		}
		else if (InputOptions.instance.neonButtonsTap[7] != 0 && !controlLock)
		{
			PassDown();
		}
		else if (InputOptions.instance.neonButtons[6] != 0 && !controlLock)
		{
			if (!IsInvoking("PassUp"))
			{
				InvokeRepeating("PassUp", 0.25f, 0.05f);
			}
		}
		else if (InputOptions.instance.neonButtons[7] != 0 && !controlLock && !IsInvoking("PassDown"))
		{
			InvokeRepeating("PassDown", 0.25f, 0.05f);
		}
		string typedPassword = networkPassword;
		// The preview appends the currently selected character, which is not yet part of
		// networkPassword.
		typedPassword = RuntimeServices.op_Addition(typedPassword, (object)passChars[networkCurrentChar]);
		if (Extensions.get_length(typedPassword) > 0)
		{
			string maskedPassword = string.Empty;
			for (int i = 0; i < Extensions.get_length(typedPassword) - 1; i++)
			{
				maskedPassword = RuntimeServices.op_Addition(maskedPassword, "*");
			}
			maskedPassword = RuntimeServices.op_Addition(maskedPassword, (object)typedPassword[Extensions.get_length(typedPassword) - 1]);
			// Beyond 21 characters the display becomes a count plus the tail. 30 characters give
			// "(29)..." (7 characters) followed by the last 14, keeping the text at 21.
			if (maskedPassword.Length > 21)
			{
				string fullMaskedPassword = maskedPassword;
				maskedPassword = RuntimeServices.op_Addition(RuntimeServices.op_Addition("(", (object)(Extensions.get_length(fullMaskedPassword) - 1)), ")");
				maskedPassword = RuntimeServices.op_Addition(maskedPassword, "...");
				maskedPassword = RuntimeServices.op_Addition(maskedPassword, fullMaskedPassword.Substring(Extensions.get_length(fullMaskedPassword) - 21 + Extensions.get_length(maskedPassword), 21 - Extensions.get_length(maskedPassword)));
			}
			newNetworkMenuOptions[activeMenuItem] = RuntimeServices.op_Addition(maskedPassword, "  \r");
		}
		menuInstructions.text = string.Format(Lang.Str(instructionsText[4]), "<sprite=93>", "<sprite=95>", "<sprite=91>", "<sprite=92>");
	}

	/// <summary>
	/// Escapes backslashes and then double quotes in the name and password, so they stay intact
	/// inside the quoted command-line arguments. The order matters: escaping quotes first would
	/// have their added backslashes doubled. A password a"b becomes a\"b. The MAC is passed without
	/// escaping.
	/// </summary>
	public virtual bool ConvertAndTryPassword(string netSSID, string netMAC, string netPass)
	{
		netPass = netPass.Replace("\\", "\\\\");
		netPass = netPass.Replace("\"", "\\\"");
		netSSID = netSSID.Replace("\\", "\\\\");
		netSSID = netSSID.Replace("\"", "\\\"");
		return TryPassword(netSSID, netMAC, netPass);
	}

	/// <summary>
	/// Runs the connect command and reports whether its output contains "connected", in any letter
	/// case. Before the blocking call it sets the row to the connecting text, restores the row's
	/// SSID label and hides the enter button.
	/// </summary>
	public virtual bool TryPassword(string netSSID, string netMAC, string netPass)
	{
		Process process = new Process();
		newNetworkMenuOptions[activeMenuItem] = RuntimeServices.op_Addition(Lang.Str(genericText[5]), "  \r");
		newNetworkMenuText[activeMenuItem] = tempSSID;
		networkEnterButton[0].SetActive(false);
		networkWireSignal[networkLine].enabled = true;
		process.StartInfo.CreateNoWindow = true;
		process.StartInfo.UseShellExecute = false;
		process.StartInfo.RedirectStandardOutput = true;
		string baseArguments = null;
		process.StartInfo.FileName = "D:\\Python27\\python";
		baseArguments = "D:\\wifi-mock.py connect";
		process.StartInfo.Arguments = baseArguments;
		bool triedByMAC = false;
		// A 17-character MAC, the length of colon-separated notation, is used instead of the SSID.
		// Any other length falls back to the SSID.
		if (!string.IsNullOrEmpty(netMAC) && netMAC.Length == 17)
		{
			process.StartInfo.Arguments = RuntimeServices.op_Addition(process.StartInfo.Arguments, RuntimeServices.op_Addition(RuntimeServices.op_Addition(" \"", netMAC), "\""));
			triedByMAC = true;
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Service | TryPassword(): Netpass trying: '", netMAC), "'"));
		}
		else
		{
			process.StartInfo.Arguments = RuntimeServices.op_Addition(process.StartInfo.Arguments, RuntimeServices.op_Addition(RuntimeServices.op_Addition(" \"", netSSID), "\""));
			triedByMAC = false;
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Service | TryPassword(): Netpass trying: '", netSSID), "'"));
		}
		// The password argument is added only when it is non-empty.
		if (!string.IsNullOrEmpty(netPass))
		{
			process.StartInfo.Arguments = RuntimeServices.op_Addition(process.StartInfo.Arguments, RuntimeServices.op_Addition(RuntimeServices.op_Addition(" \"", netPass), "\""));
		}
		process.Start();
		string output = process.StandardOutput.ReadToEnd();
		output = output.Replace("\n", string.Empty);
		process.WaitForExit();
		// If a lookup by MAC reports "unknown", the command is rerun by SSID. This time a password
		// argument is always passed, even an empty one.
		if (triedByMAC && output.ToLower().Contains("unknown"))
		{
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Service | TryPassword(): Connection result (MAC): '", output), "'"));
			process.StartInfo.Arguments = baseArguments;
			process.StartInfo.Arguments = RuntimeServices.op_Addition(process.StartInfo.Arguments, RuntimeServices.op_Addition(RuntimeServices.op_Addition(" \"", netSSID), "\""));
			process.StartInfo.Arguments = RuntimeServices.op_Addition(process.StartInfo.Arguments, RuntimeServices.op_Addition(RuntimeServices.op_Addition(" \"", netPass), "\""));
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Service | TryPassword(): Netpass trying: '", netSSID), "'"));
			process.Start();
			output = process.StandardOutput.ReadToEnd();
			output = output.Replace("\n", string.Empty);
			process.WaitForExit();
		}
		// The raw output, with line breaks removed, replaces the instruction line before success
		// or failure colors it.
		menuInstructions.text = output;
		Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Service | TryPassword(): Connection result: '", output), "'"));
		int connected;
		if (output.ToLower().Contains("connected"))
		{
			newNetworkMenuOptions[activeMenuItem] = RuntimeServices.op_Addition(Lang.Str(genericText[3]), "  \r");
			menuInstructions.text = HelperMethods.TextColor(menuInstructions.text, Color.cyan);
			// On success, the escaped name and password from ConvertAndTryPassword are stored in
			// GlobalVars together with the MAC, and an IP check is forced.
			GlobalVars.instance.networkMode = NetworkMode.wireless;
			GlobalVars.instance.networkSSID = netSSID;
			GlobalVars.instance.networkMAC = netMAC;
			GlobalVars.instance.networkPass = netPass;
			Communications.instance.ForceCheckIP();
			connected = 1;
		}
		else
		{
			newNetworkMenuOptions[activeMenuItem] = RuntimeServices.op_Addition(Lang.Str(genericText[4]), "  \r");
			menuInstructions.text = HelperMethods.TextColor(Lang.Str(instructionsText[5]), Color.red);
			connected = 0;
		}
		return connected != 0;
	}

	/// <summary>
	/// Repeat callback. Once button 6 is released it stops every invoke on this object; otherwise
	/// it advances one character with wraparound. CancelInvoke without a name also cancels
	/// PassDown, PanMenuMusic and MobileEnterDebug if they are pending.
	/// </summary>
	public virtual void PassUp()
	{
		if (InputOptions.instance.neonButtons[6] == 0)
		{
			CancelInvoke();
			return;
		}
		networkCurrentChar++;
		if (networkCurrentChar > passChars.Length - 1)
		{
			networkCurrentChar = 0;
		}
		// On the tap frame any repeat is cancelled right after stepping. The hold branch of
		// NavigateNetPassword restarts it on later frames while the button stays down.
		if (InputOptions.instance.neonButtonsTap[6] != 0)
		{
			CancelInvoke();
		}
	}

	/// <summary>
	/// Mirror of PassUp for button 7, stepping back and wrapping to the last character.
	/// </summary>
	public virtual void PassDown()
	{
		if (InputOptions.instance.neonButtons[7] == 0)
		{
			CancelInvoke();
			return;
		}
		networkCurrentChar--;
		if (networkCurrentChar < 0)
		{
			networkCurrentChar = passChars.Length - 1;
		}
		if (InputOptions.instance.neonButtonsTap[7] != 0)
		{
			CancelInvoke();
		}
	}

	/// <summary>
	/// Rebuilds the network page rows: the fixed rows of networkMenuText first, then one row per
	/// scanned network with its status text and signal icon. Icons for slots without a network are
	/// hidden.
	/// </summary>
	public virtual void ListWirelessNetworks()
	{
		int shownNetworks = Mathf.Min(networkEnum, maxNetworks);
		// Arrays are reallocated only when the row count changes. The options array gets two extra
		// slots for the blank and back rows that SwitchScreen appends.
		if (newNetworkMenuText.Length != Extensions.get_length(networkMenuText) + shownNetworks)
		{
			newNetworkMenuText = new string[Extensions.get_length(networkMenuText) + shownNetworks];
			newNetworkMenuOptions = new string[Extensions.get_length(newNetworkMenuText) + 2];
		}
		int i = 0;
		for (; i < Extensions.get_length(networkMenuText); i++)
		{
			newNetworkMenuText[i] = networkMenuText[i];
			// Fixed-row values are copied from whatever page is current. On page 5 that array is
			// newNetworkMenuOptions itself.
			if (currentMenuOptions.Length > i)
			{
				newNetworkMenuOptions[i] = currentMenuOptions[i];
			}
		}
		for (int j = 0; j < maxNetworks; j++)
		{
			if (j < networkEnum)
			{
				int row = i + j;
				bool isSavedNetwork = false;
				if (string.Equals(networkSSID[j], GlobalVars.instance.networkSSID) && string.Equals(networkMAC[j], GlobalVars.instance.networkMAC))
				{
					isSavedNetwork = true;
				}
				// Names over 30 characters are cut to 17 characters plus "...". An empty name
				// shows genericText[6].
				if (networkSSID[j].Length > 30)
				{
					newNetworkMenuText[row] = RuntimeServices.op_Addition(networkSSID[j].Substring(0, 17), "...");
				}
				else if (string.IsNullOrEmpty(networkSSID[j]))
				{
					newNetworkMenuText[row] = Lang.Str(genericText[6]);
				}
				else
				{
					newNetworkMenuText[row] = networkSSID[j];
				}
				if (networkEncryption[j] == 0)
				{
					newNetworkMenuOptions[row] = Lang.Str(genericText[7]);
				}
				else
				{
					newNetworkMenuOptions[row] = Lang.Str(genericText[8]);
				}
				// The saved network's status replaces the open or secured text and is shown in
				// yellow.
				if (isSavedNetwork)
				{
					newNetworkMenuOptions[row] = HelperMethods.TextColor(Lang.Str(genericText[9]), Color.yellow);
				}
				((Component)networkWireSignal[j]).gameObject.SetActive(true);
				// Signal icons: above 75 uses texture 3, above 50 texture 2, above 25 texture 1,
				// otherwise 0. A signal of 60 gives texture 2.
				if (networkSignal[j] > 75)
				{
					networkWireSignal[j].sprite = networkSignalTextures[3];
				}
				else if (networkSignal[j] > 50)
				{
					networkWireSignal[j].sprite = networkSignalTextures[2];
				}
				else if (networkSignal[j] > 25)
				{
					networkWireSignal[j].sprite = networkSignalTextures[1];
				}
				else
				{
					networkWireSignal[j].sprite = networkSignalTextures[0];
				}
			}
			else if (networkWireSignal.Length > j)
			{
				((Component)networkWireSignal[j]).gameObject.SetActive(false);
			}
		}
		for (int k = 0; k < Extensions.get_length(newNetworkMenuOptions); k++)
		{
			// Appends "  \r" to every option from the last fixed row onward. Each call appends
			// again to any entries it did not replace.
			if (k >= Extensions.get_length(networkMenuText) - 1)
			{
				newNetworkMenuOptions[k] = RuntimeServices.op_Addition(newNetworkMenuOptions[k], "  \r");
			}
		}
	}
}
